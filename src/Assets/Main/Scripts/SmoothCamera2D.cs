using UnityEngine;

// On the camera: follows target smoothly (about dampTime seconds behind), its x kept within minX..maxX.
public class SmoothCamera2D : MonoBehaviour
{
	public Transform target;
	public float dampTime = 0.15f;
	public float minX = float.MinValue;
	public float maxX = float.MaxValue;

	void LateUpdate()
	{
		if (target == null) {
			return;
		}
		Vector3 pos = transform.position;
		Vector3 dest = target.position;
		dest.x = Mathf.Clamp(dest.x, minX, maxX);
		dest.z = pos.z;
		// Moves this fraction of the way each frame; dampTime 0.15 at 60 fps gives t of about
		// 0.11.
		float t = (dampTime > 0f) ? Mathf.Min(1f, Time.deltaTime / dampTime) : 1f;
		transform.position = Vector3.Lerp(pos, dest, t);
	}
}
