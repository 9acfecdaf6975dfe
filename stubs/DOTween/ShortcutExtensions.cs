// Stands in for DOTween (DG.Tweening): the shortcut extension methods the game calls on Unity objects.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		// value at progress p; exactly the end value at p = 1
		static float lerp(float a, float b, float p) { return p >= 1f ? b : a + (b - a) * p; }
		static Vector3 lerp(Vector3 a, Vector3 b, float p) { return p >= 1f ? b : a + (b - a) * p; }
		static Color lerp(Color a, Color b, float p) { return p >= 1f ? b : a + (b - a) * p; }

		/// <summary>
		/// snapping is ignored here and in every other shortcut that takes it; in DOTween, true
		/// rounds the tweened values to whole numbers.
		/// </summary>
		public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) {
			Vector3 from = Vector3.zero;
			return Tweener.create(t, duration, () => from = t.position, p => t.position = lerp(from, endValue, p));
		}

		public static Tweener DOMoveX(this Transform t, float endValue, float duration, bool snapping = false) {
			float from = 0f;
			return Tweener.create(t, duration, () => from = t.position.x, p => {
				Vector3 v = t.position; v.x = lerp(from, endValue, p); t.position = v;
			});
		}

		public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false) {
			float from = 0f;
			return Tweener.create(t, duration, () => from = t.position.y, p => {
				Vector3 v = t.position; v.y = lerp(from, endValue, p); t.position = v;
			});
		}

		public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) {
			Vector3 from = Vector3.zero;
			return Tweener.create(t, duration, () => from = t.localPosition, p => t.localPosition = lerp(from, endValue, p));
		}

		public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) {
			float from = 0f;
			return Tweener.create(t, duration, () => from = t.localPosition.y, p => {
				Vector3 v = t.localPosition; v.y = lerp(from, endValue, p); t.localPosition = v;
			});
		}

		// jumps numJumps times (at least once), jumpPower high, while moving to endValue
		public static Tweener DOJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false) {
			Vector3 from = Vector3.zero;
			int n = numJumps < 1 ? 1 : numJumps;
			// DOJump returns a Tweener in this stub, whereas DOTween returns a Sequence.
			return Tweener.create(t, duration, () => from = t.position, p => {
				Vector3 v = lerp(from, endValue, p);
				float f = p * n - Mathf.Floor(p * n);
				if (p < 1f) v.y += jumpPower * 4f * f * (1f - f);
				t.position = v;
			});
		}

		// shakes around the start position, vibrato shakes a second, and comes back to it
		public static Tweener DOShakePosition(this Transform t, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true) {
			Vector3 from = Vector3.zero;
			return Tweener.create(t, duration, () => from = t.position, p => {
				// randomness is ignored, so the object only swings back and forth along strength
				// on a sine curve; DOTween shakes it in randomly varying directions.
				float s = p >= 1f ? 0f : Mathf.Sin(2f * Mathf.PI * vibrato * p * duration) * (fadeOut ? 1f - p : 1f);
				t.position = from + strength * s;
			});
		}

		public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) {
			Vector3 from = Vector3.zero;
			return Tweener.create(t, duration, () => from = t.localScale, p => t.localScale = lerp(from, endValue, p));
		}

		public static Tweener DOScale(this Transform t, float endValue, float duration) {
			return t.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener DOScaleX(this Transform t, float endValue, float duration) {
			float from = 0f;
			return Tweener.create(t, duration, () => from = t.localScale.x, p => {
				Vector3 v = t.localScale; v.x = lerp(from, endValue, p); t.localScale = v;
			});
		}

		public static Tweener DOScaleY(this Transform t, float endValue, float duration) {
			float from = 0f;
			return Tweener.create(t, duration, () => from = t.localScale.y, p => {
				Vector3 v = t.localScale; v.y = lerp(from, endValue, p); t.localScale = v;
			});
		}

		public static Tweener DOColor(this SpriteRenderer r, Color endValue, float duration) {
			Color from = Color.white;
			return Tweener.create(r, duration, () => from = r.color, p => r.color = lerp(from, endValue, p));
		}

		public static Tweener DOColor(this Image img, Color endValue, float duration) {
			Color from = Color.white;
			return Tweener.create(img, duration, () => from = img.color, p => img.color = lerp(from, endValue, p));
		}

		// kills the tweens of this target (completing them if complete); returns how many
		public static int DOKill(this Component target, bool complete = false) {
			return DOTween.kill(target, complete);
		}
	}
}
