/*
 * Attaches a Quest data object to a GameObject through a public field.
 */
using UnityEngine;

public class QuestObject : MonoBehaviour
{
	public Quest dataobj;
}
