// Stands in for the UniAndroidPermission plug-in: on this platform every permission is granted.
// (permission: the game's AndroidPermission value)
using System;
using UnityEngine;

public class UniAndroidPermission : MonoBehaviour
{
	public static bool IsPermitted(object permission) {
		return true;
	}

	// granted at once: onAllow is called
	public static void RequestPermission(object permission, Action onAllow = null, Action onDeny = null, Action onDenyAndNeverAskAgain = null) {
		if (onAllow != null) onAllow();
	}
}
