/*
 * A resource tree made of separate body and root sprites; sorting, fading and emptying act on each
 * part, and its size comes from inspector fields.
 */
using UnityEngine;

public class Tree : ResourceObject {

	public const int TOTAL_TYPE = 2;

	public GameObject body;
	public GameObject root;

	public float width;
	public float height;

	public bool bAutoSorting;
	public int sortingOffset;

	// functions

	protected override void Awake () {
		// Sorting is set at wake only when bAutoSorting is on; base Awake is not called here.
		if (bAutoSorting) {
			initSortingOrder();
		}
	}

	public void shake () {
		Vector3 pos = body.transform.localPosition;
		// Body x is reset to 0 before shaking so each shake starts from the centre.
		pos.x = 0f;
		body.transform.localPosition = pos;
		MyUtils.shakeObject(body);
	}

	public override void changeToEmptySprite () {
		body.SetActive(false);
	}

	public override Vector2 getSize () {
		return new Vector2(width, height);
	}

	public override int getSortingOrder () {
		return MyUtils.getSortingOrder(root);
	}

	public override void setSortingOrder (int z) {
		MyUtils.setSortingOrder(body, z + sortingOffset);
		// Root sits one order below the body, and both are shifted by sortingOffset; e.g. z 10 and
		// offset 2 give body 12 and root 11.
		MyUtils.setSortingOrder(root, z - 1 + sortingOffset);
	}

	public override void fadeOut () {
		base.fadeOut();
		Fade.Out(body, 0.5f);
		Fade.Out(root, 0.5f);
	}
}
