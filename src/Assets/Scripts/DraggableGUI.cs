using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

// Lets the player move a UI panel up and down by dragging it, until finish() is called.
// Like Unity's SendMessage, it tells the other components of its object: onBeginAdjustPos, onAdjustingPos, onEndAdjustPos.
public class DraggableGUI : MonoBehaviour, IBeginDragHandler, IDragHandler
{
	bool bAdjusting;

	public void OnBeginDrag(PointerEventData eventData)
	{
		if (!bAdjusting) {
			bAdjusting = true;
			sendMessage("onBeginAdjustPos");
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		Vector3 pos = transform.position;
		pos.y += eventData.delta.y;
		transform.position = pos;
		sendMessage("onAdjustingPos");
	}

	// the player is done: the panel stays where it is
	public void finish()
	{
		bAdjusting = false;
		sendMessage("onEndAdjustPos");
	}

	void sendMessage(string methodName)
	{
		foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>()) {
			if (mb == this) {
				continue;
			}
			MethodInfo mi = mb.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
			if (mi != null) {
				mi.Invoke(mb, null);
			}
		}
	}
}
