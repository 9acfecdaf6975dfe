using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Fades a game object (its sprite, text or image, and its children) in or out over a duration.
// A new fade or Set on an object stops the one running on it.
public static class Fade
{
	private const float DEFAULT_DURATION = 1f;

	// runs the fades, one per scene
	private class FadeRunner : MonoBehaviour { }

	private static FadeRunner runner;
	/// <summary>
	/// The running fade per object; the entry goes when the fade ends, is stopped or its object is
	/// destroyed.
	/// </summary>
	private static Dictionary<GameObject, Coroutine> fadings = new Dictionary<GameObject, Coroutine>();

	public static void In(GameObject go, float duration = DEFAULT_DURATION, MyUtils.MyCallback callback = null) {
		fade(go, 0f, 1f, duration, callback);
	}

	public static void Out(GameObject go, float duration = DEFAULT_DURATION, MyUtils.MyCallback callback = null) {
		if (go != null) {
			fade(go, MyUtils.getColor(go).a, 0f, duration, callback);
		}
	}

	public static void OutAndDestroy(GameObject go, float duration = DEFAULT_DURATION) {
		Out(go, duration, () => {
			if (go != null) {
				Object.Destroy(go);
			}
		});
	}

	public static void Set(GameObject go, float alpha) {
		if (go != null) {
			stop(go);
			MyUtils.setOpacity(go, alpha);
		}
	}

	private static void fade(GameObject go, float from, float to, float duration, MyUtils.MyCallback callback) {
		if (go == null) {
			return;
		}
		stop(go);
		if (runner == null) {
			fadings.Clear();	// the fades of the last scene ended with it
			// The runner object is made in the active scene, so a scene change destroys it and the
			// next fade makes another.
			runner = new GameObject("Fade").AddComponent<FadeRunner>();
		}
		// The start alpha is set at once, so the object never shows its old alpha while waiting
		// for the first frame.
		MyUtils.setOpacity(go, from);
		fadings[go] = runner.StartCoroutine(fadeRoutine(go, from, to, duration, callback));
	}

	private static void stop(GameObject go) {
		Coroutine c;
		if (fadings.TryGetValue(go, out c)) {
			fadings.Remove(go);
			if (runner != null) {
				runner.StopCoroutine(c);
			}
		}
	}

	private static IEnumerator fadeRoutine(GameObject go, float from, float to, float duration, MyUtils.MyCallback callback) {
		float time = 0f;
		do {
			// Waits a frame first, so the callback never runs inside the call that started the
			// fade.
			yield return null;
			// A destroyed object ends the fade without calling the callback.
			if (go == null) {
				fadings.Remove(go);
				yield break;
			}
			time += Time.deltaTime;
			// A duration of 0 or less jumps to the end alpha; e.g. fading 0 to 1 over 1 s gives
			// 0.25 at 0.25 s.
			MyUtils.setOpacity(go, (duration > 0f) ? Mathf.Lerp(from, to, time / duration) : to);
		} while (time < duration);
		fadings.Remove(go);
		MyUtils.setOpacity(go, to);
		if (callback != null) {
			callback();
		}
	}
}
