using UnityEngine;

// While enabled, the object fades in and out again and again, once every period seconds.
public class MyBlink : MonoBehaviour
{
	public float period = 1f;
	public float minOpacity = 0f;
	public float maxOpacity = 1f;

	float elapsed;

	void OnEnable()
	{
		elapsed = 0f;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		// f runs 0→1→0 once per period. With period 1 the object reaches minOpacity at 0.5 s and
		// is back at maxOpacity at 1 s.
		float f = Mathf.PingPong(elapsed * 2f / period, 1f);
		MyUtils.setOpacity(gameObject, Mathf.Lerp(maxOpacity, minOpacity, f));
	}
}
