/*
 * Throws a stone in a 0.3 s hop, 3 units to the left or right of a start point. It lives on the
 * current scene's effect layer and fades out and destroys itself on landing.
 */
using UnityEngine;
using DG.Tweening;

public class FlyingStone : MyObject {
    public Vector2 fromPos = Vector2.zero;

    public static FlyingStone getInstance(Vector2 fromPos, bool bRight) {
        GameObject go = MyUtils.getPrefab("FlyingStone");
        if (go != null) {
            GameObject gd = GameObject.Instantiate(go, Vector3.zero, Quaternion.identity) as GameObject;
            MyScene ms = Singleton<GameManager>.Instance.getCurrScene();
            gd.transform.SetParent(ms.getEffectLayer());
            FlyingStone fs = gd.GetComponent<FlyingStone>();
            fs.fromPos = fromPos;
            fs.changeDirection(bRight);
            fs.move(fromPos, bRight);
            return fs;
        }
        else {
            MyUtils.log("cannot find prefab!");
        }
        return null;
    }

    protected void changeDirection(bool bRight) {
        if (bRight) {
            // A 180-degree turn around y mirrors the sprite to face right.
            transform.rotation = Quaternion.Euler(0, 180, 0);
        }
        else {
            transform.rotation = Quaternion.identity;
        }
    }

    public float move(Vector2 fromPos, bool bRight) {
        transform.position = fromPos;

        float distance = 3f;
        // From (1, 2) heading right, the target is (4, 2).
        Vector2 tgtPos = fromPos + (bRight ? new Vector2(distance, 0) : new Vector2(-distance, 0));
        float duration = 0.3f;
        transform.DOJump(tgtPos, 0.2f, 0, duration).SetEase(Ease.Linear)
            .OnComplete(onStopped);

        SoundManager.play("jump");

        // Returns the flight time so callers can schedule work around the landing.
        return duration;
    }

    private void onStopped() {
        Fade.OutAndDestroy(this.gameObject, 0.2f);
    }
}
