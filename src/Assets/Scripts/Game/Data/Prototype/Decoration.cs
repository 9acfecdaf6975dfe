using UnityEngine;
using LitJson;

// a decoration raises the shop's attraction of the grids within its aura
public class Decoration : Equipment {

    public const int DEFAULT_EFFECT = 5;

    public int effectBase = DEFAULT_EFFECT;

    public static new Decoration getInstance(Type aType, int aLevel = 1) {
        Decoration instance = new Decoration();
        instance.type = aType;
        instance.level = aLevel;
        instance._init();
        return instance;
    }

    public static Color getDecorationTextColorByEffect(int effect) {
        if (effect >= 30) {
            return new Color(1f, 0.5f, 0.1f);
        } else if (effect >= 15) {
            return new Color(1f, 0.85f, 0.2f);
        } else if (effect > 0) {
            return new Color(0.5f, 1f, 0.5f);
        }
        return Color.white;
    }

    // effect points given to each grid within the aura
    public int getEffect() {
        return this.effectBase * this.level;
    }

    // a bought one is a copy of the list's: a decoration still
    public override Equipment copy() {
        Decoration deco = getInstance(this.type, this.level);
        deco.x = this.x;
        deco.y = this.y;
        return deco;
    }

    public override string getPrefabName() {
        return this.filename + "_" + this.level;
    }

    public override bool loadPrototypeData(JsonData jsonobj) {
        if (base.loadPrototypeData(jsonobj)) {
            this.effectBase = jsonobj.AsObject.ContainsKey("effect") ? jsonobj["effect"].AsInt : DEFAULT_EFFECT;
            return true;
        }
        return false;
    }
}
