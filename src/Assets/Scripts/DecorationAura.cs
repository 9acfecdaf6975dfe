/*
 * Holds a decoration's aura as a world-space rect taken from its SpriteRenderer bounds. It tests
 * points, and other auras, against the ellipse inscribed in that rect. orgPos keeps a position
 * recorded by updatePosition.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// embedded script of Prefabs/Decorations/Painting, etc...
/// </summary>
public class DecorationAura : MonoBehaviour {

    public SpriteRenderer sr;

    /// <summary>
    /// Zero until Start or updateRect fills it; after a move it is stale until updateRect runs
    /// again.
    /// </summary>
    [HideInInspector]
    public Rect rect = new Rect(0, 0, 0, 0);

    /// <summary>
    /// Holds −9999, −9999 until updatePosition stores the current position.
    /// </summary>
    [HideInInspector]
    public Vector2 orgPos = new Vector2(-9999, -9999);


	// Use this for initialization
	void Start () {

        updateRect();
	}
	
	public void updateRect() {
        if (sr != null) {
            this.rect = MyUtils.bounds2Rect(sr.bounds);
        }
    }

    public void log(string str) {
        MyUtils.log(str);
    }
    public void logWarning(string str) {
        MyUtils.logWarning(str);
    }

    public void logError(string str) {
        MyUtils.logError(str);
    }


    public bool isPointInside(Vector2 pos) {
        return MyUtils.isPosInsideEllipse(pos, this.rect);
    }

	/// <summary>
	/// Returns the given aura only if the rects overlap, the overlap area is at least 0.25, and the
	/// overlap's center lies inside this ellipse. An overlap of 0.4 × 0.5 = 0.2, for example, gives
	/// null. Every call is logged.
	/// </summary>
	public DecorationAura getOverlap (DecorationAura aura) {
		if (aura != null) {
			Rect overlap = MyUtils.getOverlapRect(this.rect, aura.rect);
            this.log("########### overlap: " + overlap + ", size = " + overlap.width * overlap.height);
            if (overlap.width <= 0 || overlap.height <= 0) {
                return null;
            }

            float size = overlap.width * overlap.height;
            if (size < 0.25f) {
                return null;
            }
			if (isPointInside(overlap.center) == false) {
				return null;
			}
			return aura;
		}
		return null;
	}


    public void updatePosition() {
        this.orgPos = this.transform.position;

    }

    public Vector2 getOrgPosition() {
        return this.orgPos;
    }
   


}
