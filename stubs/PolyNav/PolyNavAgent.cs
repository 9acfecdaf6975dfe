// Stands in for the PolyNav plug-in: PolyNavAgent moves its transform straight toward its destination
// at maxSpeed with the frame loop and reports to the callbacks; PolyNavObstacle marks an obstacle.
using System;
using UnityEngine;

public class PolyNavAgent : MonoBehaviour
{
	public float maxSpeed = 3.5f;
	public float stoppingDistance = 0.1f;

	public event Action OnNavigationStarted;
	public event Action<Vector2> OnNavigationPointReached;   // a corner of the path reached (a straight path has none)
	public event Action OnDestinationReached;
	public event Action OnDestinationInvalid;

	bool hasPath;
	Vector2 goal;

	public Vector2 position { get { return transform.position; } }

	// the point it is heading for; its own position when it has no path
	public Vector2 nextPoint { get { return hasPath ? goal : position; } }

	// false (and OnDestinationInvalid) when the destination cannot be reached
	public bool SetDestination(Vector2 destination) {
		if (float.IsNaN(destination.x) || float.IsNaN(destination.y) || float.IsInfinity(destination.x) || float.IsInfinity(destination.y)) {
			hasPath = false;
			if (OnDestinationInvalid != null) OnDestinationInvalid();
			return false;
		}
		goal = destination;
		hasPath = true;
		if (OnNavigationStarted != null) OnNavigationStarted();
		return true;
	}

	public void Stop() {
		hasPath = false;
	}

	void Update() {
		if (!hasPath) return;
		Vector2 pos = Vector2.MoveTowards(position, goal, maxSpeed * Time.deltaTime);
		transform.position = new Vector3(pos.x, pos.y, transform.position.z);
		if ((goal - pos).magnitude <= stoppingDistance) {
			hasPath = false;
			if (OnDestinationReached != null) OnDestinationReached();
		}
	}
}

public class PolyNavObstacle : MonoBehaviour
{
}
