/*
 * A collectable garbage item built from Garbage data, with its sprite taken from the main atlas.
 * Collecting it adds the item's value to money and zeroes that value. It then updates the game
 * scene's displays and removes the data from the saved garbage list.
 */
using UnityEngine;

public class GarbageSprite : CollectableObject {
    private Garbage dataobj;

    public static GarbageSprite getInstance(Garbage aDataobj) {
        GameObject go = Resources.Load("Prefabs/Garbage", typeof(GameObject)) as GameObject;
        if (go != null) {
            GameObject gd = GameObject.Instantiate(go, Vector3.zero, Quaternion.identity) as GameObject;
            GarbageSprite gs = gd.GetComponent<GarbageSprite>();
            gs.dataobj = aDataobj;
            Sprite spr = gs.getSprite();
            if (spr != null) {
                MyUtils.changeSprite(gd, spr);
            }
            else {
                MyUtils.logWarning("cannot find sprite!");
            }
            return gs;
        }
        else {
            MyUtils.logWarning("cannot load prefab");
        }
        return null;
    }

    public Sprite getSprite() {
        string filename = dataobj.getSpriteFilename();
        return MyUtils.getSpriteFromSheet(filename, "main_atlas");
    }

    protected override void OnCollect(GameObject collector) {
        MyUtils.log("collect garbage: " + dataobj.value);
        // The value is read before zeroing, so a repeated collect would add 0.
        int val = dataobj.value;
        GameData.instance.increaseMoney(val);
        dataobj.value = 0;
        SoundManager.playPickUp();

        if (GameScene.instance != null) {
            Vector3 pos = transform.position;
            GameScene.instance.showFlyingGainedMoney(val, new Vector2(pos.x, pos.y));
            GameScene.instance.showPlayerInfo(true);
            GameScene.instance.removeGarbage(this);
        }
        // The saved data is removed even when no game scene exists.
        GameData.instance.removeGarbage(dataobj);
        GameData.instance.increaseTotalCollectedGarbages();
    }

    /// <summary>
    /// For the player, the base detect distance is multiplied by the pick radius, so 1.5 with a
    /// radius of 2 gives 3; other collectors use the base distance.
    /// </summary>
    public override float getDetectDistance(MonsterSprite ms) {
        float dist = detectDistance;
        if (ms.dataobj.isPlayer()) {
            Player pl = (Player)ms;
            float rad = pl.getPickRadius();
            dist *= rad;
        }
        return dist;
    }
}
