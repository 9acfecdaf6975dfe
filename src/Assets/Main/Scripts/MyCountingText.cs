/*
 * Counts the Text up or down from one integer to another over a duration, with a tick sound at
 * most every 0.1 s. At the end it shows the exact target and runs the callback once.
 */
using UnityEngine;
using UnityEngine.UI;

// counts the Text on this object from one number to another over a duration
public class MyCountingText : MonoBehaviour {
	public delegate void OnFinishDelegate();

	private const float SOUND_INTERVAL = 0.1f;

	private Text text;
	private int fromValue;
	private int toValue;
	private float duration;
	private float elapsed;
	private float soundRemain;
	private bool bCounting = false;
	private bool bPlaySoundEffect = true;
	private OnFinishDelegate onFinishCB;

	public void startCounting(int from, int to, float aDuration, OnFinishDelegate callback = null, bool bPlaySound = true) {
		text = GetComponent<Text>();
		fromValue = from;
		toValue = to;
		duration = aDuration;
		elapsed = 0f;
		soundRemain = 0f;
		onFinishCB = callback;
		bPlaySoundEffect = bPlaySound;
		bCounting = true;
		showValue(from);
		// A duration of 0 or less finishes at once, so the callback runs inside startCounting.
		if (duration <= 0f) {
			finish();
		}
	}

	void Update() {
		if (!bCounting) {
			return;
		}
		float dt = Time.deltaTime;
		elapsed += dt;
		if (elapsed >= duration) {
			finish();
			return;
		}
		// The count is linear: 0 to 100 over 2 s shows 25 at 0.5 s, from round(100 × 0.25).
		int val = fromValue + Mathf.RoundToInt((toValue - fromValue) * (elapsed / duration));
		showValue(val);
		if (bPlaySoundEffect) {
			soundRemain -= dt;
			if (soundRemain <= 0f) {
				soundRemain = SOUND_INTERVAL;
				SoundManager.play("counting");
			}
		}
	}

	private void finish() {
		bCounting = false;
		showValue(toValue);
		// Cleared before the call, so a callback that starts a new count keeps its own callback.
		OnFinishDelegate cb = onFinishCB;
		onFinishCB = null;
		if (cb != null) {
			cb();
		}
	}

	private void showValue(int val) {
		if (text != null) {
			text.text = val.ToString();
		}
	}
}
