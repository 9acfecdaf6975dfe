using UnityEngine;

// Lets the player drag a world object with the mouse.
// onDragCB when it is picked up (the callback may call stopDragging() to refuse), onDraggingCB(pos) while it moves, onDropCB when it is let go.
public class Draggable : MonoBehaviour
{
	public delegate void OnDragDelegate();
	public delegate void OnDraggingDelegate(Vector2 pos);
	public delegate void OnDropDelegate();

	public OnDragDelegate onDragCB;
	public OnDraggingDelegate onDraggingCB;
	public OnDropDelegate onDropCB;

	bool bDragging;
	Vector3 offset;		// from the mouse to the object, kept while dragging

	void OnMouseDown()
	{
		if (!enabled) {
			return;
		}
		bDragging = true;
		offset = transform.position - (Vector3)MyUtils.getMousePos();
		if (onDragCB != null) {
			onDragCB();
		}
	}

	void OnMouseDrag()
	{
		if (!enabled || !bDragging) {
			return;
		}
		Vector3 pos = (Vector3)MyUtils.getMousePos() + offset;
		pos.z = transform.position.z;
		transform.position = pos;
		if (onDraggingCB != null) {
			onDraggingCB(pos);
		}
	}

	void OnMouseUp()
	{
		if (!bDragging) {
			return;
		}
		bDragging = false;
		if (onDropCB != null) {
			onDropCB();
		}
	}

	public bool isDragging()
	{
		return bDragging;
	}

	// ends the drag without dropping
	public void stopDragging()
	{
		bDragging = false;
	}
}
