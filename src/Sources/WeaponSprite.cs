/*
 * Moves a held weapon sprite in a loop of strokes: startAnimation runs animate, which waits out
 * the delay, records the resting position and repeats wave until stopAnimation. Each wave either
 * swings the sprite around a hand anchor or shakes it sideways, then puts it back and calls
 * onAnimFinish. shoot picks a bullet type from the weapon and lets the owning MonsterSprite fire
 * it.
 */
using System.Collections;
using UnityEngine;

// a weapon (or a tool) held by a monster: waves or shakes, and shoots for ranged weapons
public class WeaponSprite : ItemSprite {

	public enum AnimationType {
		Unknown = 0,
		Waving,
		Shaking,
	}

	public delegate void OnAnimFinishDelegate(WeaponSprite ws);

	public AnimationType animType = AnimationType.Waving;
	public float waveAngle = 60f;
	public Vector2 waveAnchorOffset = new Vector2(0f, -0.15f);
	public int sortingOrderOffset;

	private OnAnimFinishDelegate onAnimFinishCB;
	private Coroutine animRoutine;
	private Vector3 origLocalPos;
	private bool bAnimating;

	public virtual void init(bool bFaceRight = false) {
		Weapon wep = dataobj as Weapon;
		// Ranged weapons shake, except staffs, which wave like everything else.
		animType = (wep != null && wep.isRangedWeapon() && !wep.isStaff) ? AnimationType.Shaking : AnimationType.Waving;
		initOffset(bFaceRight);
		initWaveAnchorOffset();
	}

	public virtual void initOffset(bool bFaceRight = false) {
		offsetX = -0.45f;
		offsetY = 0.6f;
	}

	public virtual void initWaveAnchorOffset() {
		waveAnchorOffset.x = 0f;
		waveAnchorOffset.y = -0.15f;
	}

	/// <summary>
	/// Any running animation is stopped first, so only one coroutine moves the sprite.
	/// </summary>
	public void startAnimation(float duration, OnAnimFinishDelegate cb, float delay = 0) {
		stopAnimation();
		onAnimFinishCB = cb;
		animRoutine = StartCoroutine(animate(duration, delay));
	}

	public void stopAnimation() {
		if (animRoutine != null) {
			StopCoroutine(animRoutine);
			animRoutine = null;
		}
		// The pose is reset only once animate has recorded origLocalPos, that is after its delay
		// has passed.
		if (bAnimating) {
			transform.localPosition = origLocalPos;
			transform.localRotation = Quaternion.identity;
			bAnimating = false;
		}
	}

	// waves again and again until stopped (a tool's every stroke drives the making), each wave starting and finishing
	IEnumerator animate(float duration, float delay) {
		if (delay > 0) {
			yield return new WaitForSeconds(delay);
		}
		// Recorded after the delay, so a move made during the delay becomes the resting position.
		origLocalPos = transform.localPosition;
		bAnimating = true;
		while (true) {
			yield return wave(duration);
		}
	}

	IEnumerator wave(float duration) {
		onAnimStart();
		float sign = (transform.localScale.x < 0) ? -1f : 1f;	// flipped when facing right
		float t = 0;
		do {
			t += Time.deltaTime;
			// k rises from 0 to 1 at mid-stroke and back to 0: with duration 0.4 at t = 0.2, k is
			// 1 and a wave reaches the full 60 degrees.
			float k = Mathf.Sin(Mathf.PI * Mathf.Clamp01(t / duration));
			if (animType == AnimationType.Waving) {
				// rotate around the anchor (the hand)
				float angle = sign * waveAngle * k;
				Quaternion rot = Quaternion.Euler(0, 0, angle);
				Vector3 anchor = new Vector3(waveAnchorOffset.x * sign, waveAnchorOffset.y, 0);
				transform.localRotation = rot;
				// Subtracting the rotated anchor keeps the hand point fixed while the blade swings
				// around it.
				transform.localPosition = origLocalPos + anchor - rot * anchor;
			}
			else {
				float shake = 0.05f * Mathf.Sin(t * 60f) * k;
				transform.localPosition = origLocalPos + new Vector3(shake, 0, 0);
			}
			yield return null;
		} while (t < duration);
		transform.localPosition = origLocalPos;
		transform.localRotation = Quaternion.identity;
		onAnimFinish();
	}

	protected virtual void onAnimStart() {}

	protected virtual void onAnimFinish() {
		if (onAnimFinishCB != null) {
			onAnimFinishCB(this);
		}
	}

	// a ranged weapon shoots its bullet (or lightning) at the target
	public void shoot(MonsterSprite target, bool bPlaySoundEffect) {
		MonsterSprite shooter = master != null ? master : GetComponentInParent<MonsterSprite>();
		Weapon wep = dataobj as Weapon;
		if (shooter == null || wep == null || target == null) {
			return;
		}
		Bullet.Type btype = Bullet.Type.Arrow;
		// Types not listed shoot an Arrow; a lightning staff casts instead and fires no bullet.
		switch (wep.type) {
		case Weapon.Type.Crossbow:
			btype = Bullet.Type.Crossbow_Arrow;
			break;
		case Weapon.Type.Staff:
			switch (wep.getPrimaryElementalType()) {
			case Const.ElementalType.Lightning:
				shooter.castLightning(target, this);
				return;
			case Const.ElementalType.Ice: btype = Bullet.Type.IceArrow; break;
			case Const.ElementalType.Poison: btype = Bullet.Type.PoisonCloud; break;
			default: btype = Bullet.Type.Fireball; break;
			}
			break;
		}
		shooter.shootBullet(btype, target, this, bPlaySoundEffect);
	}
}
