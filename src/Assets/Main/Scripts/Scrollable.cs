using DG.Tweening;
using UnityEngine;

// A panel of world objects that scrolls: dragged with the mouse while enabled, or shifted a page by shiftLeft/shiftRight.
// Its offset from where it started (getOverallDiffPos) stays within the content size given by reset;
// onShift gets the distance of each shift once the panel has moved.
public class Scrollable : MonoBehaviour
{
	public delegate void OnShiftDelegate(Vector2 distance);

	public OnShiftDelegate onShift;
	public float shiftDuration = 0.3f;

	Vector2 overallDiffPos;
	Vector2 contentSize;
	bool bAnimating;
	bool bPressed;
	Vector2 lastMousePos;

	public void enable()
	{
		enabled = true;
	}

	public bool isAnimating()
	{
		return bAnimating;
	}

	public Vector2 getOverallDiffPos()
	{
		return overallDiffPos;
	}

	public void resetOverallDiffPos()
	{
		transform.localPosition -= (Vector3)overallDiffPos;
		overallDiffPos = Vector2.zero;
	}

	// the size of the content (its width and height from the panel's start)
	public void reset(float width, float height)
	{
		contentSize = new Vector2(width, height);
	}

	// the next page to the right comes in
	public void shiftRight()
	{
		shift(new Vector2(-getViewSize().x, 0f), true);
	}

	// the page to the left comes back
	public void shiftLeft()
	{
		shift(new Vector2(getViewSize().x, 0f), true);
	}

	public void shift(Vector2 distance, bool bAnimated)
	{
		Vector2 view = getViewSize();
		Vector2 target = overallDiffPos + distance;
		// The offset stays between view - content (everything scrolled past) and 0, and content
		// smaller than the view allows only 0. For example, view 10 and content 30 keep x in
		// -20..0.
		target.x = Mathf.Clamp(target.x, Mathf.Min(0f, view.x - contentSize.x), 0f);
		target.y = Mathf.Clamp(target.y, Mathf.Min(0f, view.y - contentSize.y), 0f);
		// onShift gets this clamped distance, not the one asked for, so it can be zero.
		Vector2 moved = target - overallDiffPos;
		overallDiffPos = target;

		// Any running tween jumps to its end first, so the new position builds on the previous
		// target.
		transform.DOKill(true);
		Vector3 pos = transform.localPosition + (Vector3)moved;
		if (bAnimated) {
			bAnimating = true;
			transform.DOLocalMove(pos, shiftDuration).OnComplete(() => {
				bAnimating = false;
				didShift(moved);
			});
		} else {
			transform.localPosition = pos;
			didShift(moved);
		}
	}

	void didShift(Vector2 moved)
	{
		if (onShift != null) {
			onShift(moved);
		}
	}

	// the visible area: the panel's size, else the screen's
	Vector2 getViewSize()
	{
		Vector2 size = MyUtils.getActualBoundarySize(gameObject);
		if (size.x <= 0f || size.y <= 0f) {
			Camera cam = Camera.main;
			// The screen height in world units for an orthographic camera; the width follows the
			// screen's aspect.
			float h = (cam != null) ? cam.orthographicSize * 2f : 0f;
			size = new Vector2(h * Screen.width / Screen.height, h);
		}
		return size;
	}

	void OnMouseDown()
	{
		bPressed = true;
		lastMousePos = MyUtils.getMousePos();
	}

	void OnMouseDrag()
	{
		// A drag is ignored while a page tween runs.
		if (!bPressed || bAnimating) {
			return;
		}
		Vector2 mousePos = MyUtils.getMousePos();
		// Only horizontal and not animated, so onShift fires on every drag frame.
		shift(new Vector2(mousePos.x - lastMousePos.x, 0f), false);
		lastMousePos = mousePos;
	}

	void OnMouseUp()
	{
		bPressed = false;
	}
}
