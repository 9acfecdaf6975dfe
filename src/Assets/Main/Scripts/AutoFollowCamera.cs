using UnityEngine;

// Keeps the object at offset from the main camera, so that it stays at one place on the screen.
public class AutoFollowCamera : MonoBehaviour
{
	public Vector2 offset;

	void LateUpdate()
	{
		Camera cam = Camera.main;
		if (cam == null) {
			return;
		}
		Vector3 pos = cam.transform.position + (Vector3)offset;
		// Keeps its own z; the camera's z would put it in the camera's plane.
		pos.z = transform.position.z;
		transform.position = pos;
	}
}
