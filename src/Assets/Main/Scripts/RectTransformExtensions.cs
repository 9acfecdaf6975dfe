/*
 * Sizes are read from rect, the rectangle as laid out. Setters change sizeDelta by the difference
 * between the wanted and the current size, so they work whatever the anchors are. The Component
 * overloads fetch the RectTransform with GetComponent. The GameObject overloads go through
 * transform, whose static type Transform resolves to the Component overloads.
 */
using UnityEngine;

// Size and position of UI objects, called on a RectTransform, on any of its components (a dialog, a Transform) or on its GameObject.
public static class RectTransformExtensions {
	public static Vector2 GetSize(this RectTransform rt) {
		return rt.rect.size;
	}

	public static float GetWidth(this RectTransform rt) {
		return rt.rect.width;
	}

	public static float GetHeight(this RectTransform rt) {
		return rt.rect.height;
	}

	public static void SetSize(this RectTransform rt, Vector2 size) {
		// Example: rect width 100, wanted 150, so sizeDelta.x grows by 50, whether or not the
		// anchors stretch.
		Vector2 delta = size - rt.rect.size;
		rt.sizeDelta += delta;
	}

	public static void SetWidth(this RectTransform rt, float width) {
		rt.SetSize(new Vector2(width, rt.rect.height));
	}

	public static void SetHeight(this RectTransform rt, float height) {
		rt.SetSize(new Vector2(rt.rect.width, height));
	}

	// places the left-top corner at pos (in the parent's space)
	public static void SetLeftTopPosition(this RectTransform rt, Vector2 pos) {
		Rect rc = rt.rect;
		// localPosition is where the pivot sits. With pivot (0.5, 0.5), size 100 x 40 and pos (10,
		// 20), the pivot goes to (60, 0).
		rt.localPosition = new Vector3(pos.x + rt.pivot.x * rc.width, pos.y - (1f - rt.pivot.y) * rc.height, rt.localPosition.z);
	}

	private static RectTransform rectOf(Component c) {
		return c.GetComponent<RectTransform>();
	}

	public static Vector2 GetSize(this Component c) {
		return rectOf(c).GetSize();
	}

	public static float GetWidth(this Component c) {
		return rectOf(c).GetWidth();
	}

	public static float GetHeight(this Component c) {
		return rectOf(c).GetHeight();
	}

	public static void SetSize(this Component c, Vector2 size) {
		rectOf(c).SetSize(size);
	}

	public static void SetWidth(this Component c, float width) {
		rectOf(c).SetWidth(width);
	}

	public static void SetHeight(this Component c, float height) {
		rectOf(c).SetHeight(height);
	}

	public static Vector2 GetSize(this GameObject go) {
		return go.transform.GetSize();
	}

	public static float GetWidth(this GameObject go) {
		return go.transform.GetWidth();
	}

	public static float GetHeight(this GameObject go) {
		return go.transform.GetHeight();
	}

	public static void SetSize(this GameObject go, Vector2 size) {
		go.transform.SetSize(size);
	}

	public static void SetWidth(this GameObject go, float width) {
		go.transform.SetWidth(width);
	}

	public static void SetHeight(this GameObject go, float height) {
		go.transform.SetHeight(height);
	}
}
