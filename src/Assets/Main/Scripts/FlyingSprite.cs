using UnityEngine;

// A sprite that rises by distance over duration seconds, growing (bGrow) and fading out (bFadeOut), then destroys itself.
public class FlyingSprite : MonoBehaviour
{
	public float duration = 1f;
	public float distance = 1f;
	public bool bGrow = false;
	public bool bFadeOut = true;

	Vector3 startPos;
	Vector3 startScale;
	float elapsed;

	void Start()
	{
		startPos = transform.position;
		startScale = transform.localScale;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		// f runs 0 to 1; e.g. duration 2 at 0.5 s gives f 0.25, a quarter of distance.
		float f = (duration > 0f) ? Mathf.Clamp01(elapsed / duration) : 1f;
		transform.position = startPos + new Vector3(0f, distance * f, 0f);
		if (bGrow) {
			// Ends at 1.5 times the start scale.
			transform.localScale = startScale * (1f + 0.5f * f);
		}
		if (bFadeOut) {
			MyUtils.setOpacity(gameObject, 1f - f);
		}
		if (f >= 1f) {
			enabled = false;
			Destroy(gameObject);
		}
	}
}
