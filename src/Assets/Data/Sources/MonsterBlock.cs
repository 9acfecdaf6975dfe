/*
 * Holds a monster data object plus selected and locked flags.
 */
using UnityEngine;

public class MonsterBlock : MonoBehaviour {
	public Monster dataobj;
	public bool bSelected;
	public bool bLocked;
}
