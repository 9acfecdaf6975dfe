using UnityEngine;

// Turns the object to face the main camera every frame; reverseFace turns it the other way round.
public class CameraFacingBillboard : MonoBehaviour
{
	public bool reverseFace;

	void LateUpdate()
	{
		Camera cam = Camera.main;
		if (cam == null) {
			return;
		}
		Quaternion rot = cam.transform.rotation;
		if (reverseFace) {
			// Half a turn about y, so its back faces the camera.
			rot = rot * Quaternion.Euler(0f, 180f, 0f);
		}
		transform.rotation = rot;
	}
}
