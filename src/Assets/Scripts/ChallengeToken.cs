/*
 * A collectable token spawned from a prefab at the origin. Collecting it raises the picked-token
 * count in GameData and, in an adventure scene, plays a flying gain effect from where it lay.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ChallengeToken : CollectableObject {

    public GameObject shadow;

	public ChallengeToken() {

	}


	#region -------------- static functions ------------
	public static ChallengeToken getInstance() {

		GameObject prefab = Resources.Load("Prefabs/ChallengeToken", typeof(GameObject)) as GameObject;
		if(prefab != null) {
			GameObject sprObj = (GameObject)GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);
			ChallengeToken spr = (ChallengeToken)sprObj.GetComponent<ChallengeToken>();
			return spr;
		} else {
			MyUtils.logWarning("cannot load prefab");
		}
		return null;
	}

    override protected void OnCollect(GameObject collector) {
        GameData.instance.increasePickedToken();
        // The count is raised even without an adventure scene; only the flying effect needs one.
        if (adventureScene != null) {
            Vector3 pos = this.transform.localPosition;
            adventureScene.showFlyingGainedChallengeToken(pos);
        }
	}

    public override int initSortingOrder(int offset = 0)
    {
        int z = base.initSortingOrder(offset);
        // Keeps the shadow one sorting order below the token, so it draws beneath it.
        MyUtils.setSortingOrder(this.shadow, z - 1);
        return z;
    }
}
#endregion
