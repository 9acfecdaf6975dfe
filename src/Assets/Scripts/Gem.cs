/*
 * A collectable gem holding a value. Collecting adds that value to one of two gem counters, then
 * shows a flying gem and player info when a general scene exists.
 */
using UnityEngine;

public class Gem : CollectableObject {
    public int value;
    /// <summary>
    /// When true, the value goes to the gem total; otherwise it counts as picked gems.
    /// </summary>
    public bool bFromPlayer = false;

    public static Gem getInstance(int val = 0) {
        GameObject go = Resources.Load("Prefabs/gem", typeof(GameObject)) as GameObject;
        if (go != null) {
            GameObject gd = GameObject.Instantiate(go, Vector3.zero, Quaternion.identity) as GameObject;
            Gem gm = gd.GetComponent<Gem>();
            gm.value = val;
            return gm;
        }
        else {
            MyUtils.logWarning("cannot load prefab");
        }
        return null;
    }

    protected override void OnCollect(GameObject collector) {
        if (bFromPlayer) {
            GameData.instance.increaseGem(value);
        }
        else {
            GameData.instance.increasePickedGems(value);
        }

        if (generalScene != null) {
            Vector2 lpos = transform.localPosition;
            generalScene.showFlyingGainedGem(lpos);
            generalScene.showPlayerInfo(true);
        }
    }
}
