/*
 * A trigger object whose only reaction is to call onTriggerCB when one is set, so callers attach
 * behaviour without subclassing.
 */
using UnityEngine;

public class TriggerableArea : TriggerableObject {

	public delegate void OnTriggerDelegate ();

	public OnTriggerDelegate onTriggerCB;

	// functions

	protected override void OnTrigger (GameObject trigger) {
		if (onTriggerCB != null) {
			onTriggerCB();
		}
	}
}
