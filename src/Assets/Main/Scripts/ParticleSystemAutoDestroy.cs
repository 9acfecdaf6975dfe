using UnityEngine;

// Destroys the particle effect's object after its remaining time; the time counts only while enabled.
public class ParticleSystemAutoDestroy : MonoBehaviour
{
	public float remainTime = 1f;

	public void setRemainTime(float seconds)
	{
		remainTime = seconds;
	}

	void Update()
	{
		remainTime -= Time.deltaTime;
		if (remainTime <= 0f) {
			// Destroy takes effect at frame end; disabling stops Update from running again until
			// then.
			enabled = false;
			Destroy(gameObject);
		}
	}
}
