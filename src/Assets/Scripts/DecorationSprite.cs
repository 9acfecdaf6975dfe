/*
 * Shows a placed decoration and its aura. getInstance loads the prefab named by the Decoration
 * data and runs init, which adds level-based animators and shifts the light sprite. updateDisplay
 * and the edit-mode hooks switch between the normal look (fire, light) and the edit look (aura
 * shown, effects hidden). isPosInsideAura tests positions against the aura's ellipse or area,
 * depending on type. setSortingOrder keeps the aura, fire and light layered around the body.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class DecorationSprite : EquipmentSprite {

    private const float LONG_PRESS_DURATION = 0.4f;
    private const float AURA_RANGE_X_FACTOR = 4;
    private const float AURA_RANGE_Y_FACTOR = 3;

    public DecorationAura aura;
    public GameObject fireObj;
    public GameObject lightObj;
    public Animator anim;

	public DecorationSprite() {

	}

    /// <summary>
    /// The aura starts hidden. It must be assigned on the prefab, because hideAura uses it
    /// unchecked.
    /// </summary>
    override protected void Awake() {
        base.Awake();
        this.hideAura();
    }

	#region -------------- static functions ------------
	public static DecorationSprite getInstance(Decoration aDataobj) {

        if (aDataobj != null) {
            string prefabName = aDataobj.getPrefabName();
            if(prefabName != null) {

                GameObject prefab = Resources.Load("Prefabs/"+ prefabName, typeof(GameObject)) as GameObject;
                if(prefab != null) {
				    GameObject sprObj = (GameObject)GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);
                    DecorationSprite spr = (DecorationSprite)sprObj.GetComponent<DecorationSprite>();
                    spr.dataobj = aDataobj;
                    spr.init();
                    return spr;
                } else {
                    MyUtils.logWarning("cannot load prefab: " + prefabName);
                }
            } else {
                MyUtils.logWarning("cannot get prefab name.");
            }
        } else {
            MyUtils.logWarning("dataobj is null!");
        }
        return null;
    }
    #endregion

    /// <summary>
    /// The as-cast gives null for non-Decoration data, whereas getData's direct cast throws
    /// instead.
    /// </summary>
    private Decoration _data {
        get {
            return this.dataobj as Decoration;
        }
    }

    public Decoration getData() {
        return (Decoration)this.dataobj;
    }




    public DecorationAura getAura() {
        return this.aura;
    }

    public bool isPosInsideAura(Vector2 pos) {
        bool bInside = false;


        // Vase, Light, Sculpture
        switch (this.dataobj.type) {
            case Equipment.Type.Decoration_Vase:
            case Equipment.Type.Decoration_Sculpture:
            // Rebuilds the ellipse around the aura's current position using only the rect's size,
            // so a stale rect position has no effect.
            case Equipment.Type.Decoration_Light: {
                float halfWidth = this.aura.rect.width / 2f;
                float halfHeight = this.aura.rect.height / 2f;
                Vector2 center = this.aura.transform.position;
                Rect rc = new Rect(center.x - halfWidth, center.y - halfHeight, halfWidth*2, halfHeight*2);
                bInside = MyUtils.isPosInsideEllipse(pos, rc);
            }
            break;
            // 以下两种不能用椭圆, 因为画面比较长, 只能用rc
            case Equipment.Type.Decoration_Painting:
            // Painting and carpet use the area check instead; any other type is never inside.
            case Equipment.Type.Decoration_Carpet: {
                bInside = MyUtils.isPosInsideArea(pos, aura.gameObject);

            }
            break;
            default:
                break;
        }
        return bInside;
    }

    public Vector2 getLeftBottomPosition() {
        // Uses the same center and size as the ellipse test, so this is the corner of that rect.
        Vector2 center = this.aura.transform.position;
        return new Vector2(center.x - this.aura.rect.width / 2, center.y - this.aura.rect.height / 2);
    }

	override protected void init () {
        base.init();

        this.setupAura();

        // Vase 5~6 級, 動態發光
        // Sculpture 不動
        // Tree 不動
        // Carpet 不動
        // Painting 不動
        // Light 4-5 級動態發光, 6 級 灑特效, 旋轉
        // Light 有2組 sprite. 依level, 決定是否要跳到2組底下, 以對齊中心點
        if (dataobj.type == Equipment.Type.Decoration_Vase) {

            // A vase from level 5, or a light from level 4, gets an added Animator whose
            // controller is named by type and level, e.g. decoration_light4-anim.
            if (this.dataobj.level >= 5) {
                Animator anim = this.gameObject.AddComponent<Animator>();
                MyUtils.changeAnimator(this.gameObject, "decoration_vase" + dataobj.level + "-anim");
            }

        }
        else if (dataobj.type == Equipment.Type.Decoration_Light) {
            Vector2 pos = this.lightObj.transform.localPosition;
            // Lights at level 3 and up move the light sprite 2 units down.
            pos = pos + this.getLightOffset();
            this.lightObj.transform.localPosition = pos;

            if (this.dataobj.level >= 4) {
                Animator anim = this.gameObject.AddComponent<Animator>();
                MyUtils.changeAnimator(this.gameObject, "decoration_light" + dataobj.level + "-anim");
            }

        }

    }

    private void setupAura () {
    }


    private Vector2 getLightOffset() {
        if (dataobj.level >= 3) {
            return new Vector2(0f, -2f);
        }
        return Vector2.zero;
    }

    public override int initSortingOrder(int offset = 0) {

        int z = base.initSortingOrder(offset);
        return z;
    }


    public override void updateDisplay () {

        this.updateFlipX();

        
        // Lights show fire only at level 1 and the light at every level; other types only update
        // their flip.
        if (dataobj.type == Equipment.Type.Decoration_Light) {
            // 火焰
            if (this.dataobj.level == 1) {
                // Fire
                this.showFire();
            }

            // 底部燈光
            this.showLight();
        }
    }

    override public void onEnterEditMode() {
        base.onEnterEditMode();
        // Effects stay hidden while editing; onLeaveEditMode brings them back through
        // updateDisplay.
        this.showAura();

        this.hideFire();
        this.hideLight();


    }

    override public void onLeaveEditMode() {
        base.onLeaveEditMode();
        this.hideAura();
        this.updateDisplay();
    }

    override public void onTrigger() {
    }

    override public void setSortingOrder(int z) {

        // The aura sits one below the body and the fire one above. The light gets 32767, the top
        // sorting order, so it draws over everything.
        base.setSortingOrder(z);
        if (this.aura != null) {
            MyUtils.setSortingOrder(aura.gameObject, z - 1);
        }

        if (fireObj != null) {
            MyUtils.setSortingOrder(fireObj, z + 1);
        }

        if (lightObj != null) {
            MyUtils.setSortingOrder(lightObj, 32767);
        }
    }


    public int getEffectPoints()
    {
        return _data.getEffect();
    }

    public void hideAura() {
        aura.gameObject.SetActive(false);
    }

    public void showAura() {
        aura.gameObject.SetActive(true);

    }

    public void showFire() {
        if (fireObj != null) {
            fireObj.SetActive(true);
        }
    }

    public void hideFire() {
        if (fireObj != null) {
            fireObj.SetActive(false);
        }
    }

    public void showLight() {
        if (lightObj != null) {
            lightObj.SetActive(true);
            // Expects a MyRotater on lightObj and starts it each time the light is shown.
            MyRotater rotaterCmp = lightObj.GetComponent<MyRotater>();
            rotaterCmp.begin();
        }
    }

    public void hideLight() {
        if (lightObj != null) {
            lightObj.SetActive(false);

        }
    }

}
