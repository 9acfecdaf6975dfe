using UnityEngine;

// On the followed object: keeps targetCamera centred on it.
public class MyCameraFollower : MonoBehaviour
{
	public GameObject targetCamera;

	void LateUpdate()
	{
		if (targetCamera == null) {
			return;
		}
		Vector3 pos = transform.position;
		// The camera keeps its own depth; only x and y follow the object.
		pos.z = targetCamera.transform.position.z;
		targetCamera.transform.position = pos;
	}
}
