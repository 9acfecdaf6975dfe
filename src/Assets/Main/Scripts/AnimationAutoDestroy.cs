using UnityEngine;

// Destroys the object when the animation its Animator plays has ended (after delay more seconds).
// Removing this component keeps the object.
public class AnimationAutoDestroy : MonoBehaviour
{
	public float delay = 0f;

	float remainTime;

	void Start()
	{
		Animator animator = GetComponent<Animator>();
		// The length of layer 0's current state at Start; with no Animator only delay counts, e.g.
		// delay 0.5 gives 0.5 s.
		remainTime = ((animator != null) ? animator.GetCurrentAnimatorStateInfo(0).length : 0f) + delay;
	}

	void Update()
	{
		remainTime -= Time.deltaTime;
		if (remainTime <= 0f) {
			enabled = false;
			Destroy(gameObject);
		}
	}
}
