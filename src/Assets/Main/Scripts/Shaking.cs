using UnityEngine;

// Shakes the object around pivotPos (its local position) by up to range each frame.
public class Shaking : MonoBehaviour
{
	public Vector3 pivotPos;
	public float range = 0.02f;

	void Awake()
	{
		// The rest position is taken once; moving the object later needs pivotPos updated.
		pivotPos = transform.localPosition;
	}

	void Update()
	{
		Vector3 offset = new Vector3(Random.Range(-range, range), Random.Range(-range, range), 0f);
		transform.localPosition = pivotPos + offset;
	}
}
