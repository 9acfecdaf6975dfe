/*
 * A building that keeps firing arrows at the nearest attackable enemy within 5 units and turns its
 * bow to face that enemy. periodCall drives the loop: while the held target stays valid and
 * attackable, it adds up the tick interval and shoots every half second. Otherwise it searches
 * again through detectEnemy, which filters the scene's enemies by range and then picks the
 * closest. Each arrow's callback runs attemptHurtTarget, which deals damage based on player level
 * and scaled by the monster's armour. Colour, opacity and sorting overrides also pass on to the
 * platform and bow children.
 */
using UnityEngine;
using System.Collections.Generic;

public class Tower : Building {

	private const float DETECT_ENEMY_RANGE = 5f;
	private const float SHOOTING_INTERVAL = 0.5f;
  
	public GameObject platform;
	public GameObject bow;
	public GameObject shootPoint;

	/// <summary>
	/// Captured in Awake as the bow's unflipped local position; changeDirection always mirrors from
	/// this stored value, so repeated flips never accumulate.
	/// </summary>
	private Vector2 bowPos = Vector2.zero;

	private MonsterSprite target;
	private bool bFaceRight;

	private float shootingElapsedTime;

	// functions

	protected override void Awake () {
		base.Awake();

		shootPoint.SetActive(false);
		bowPos = bow.transform.localPosition;
	}

	public override int initSortingOrder (int offset=0) {
		int ret = base.initSortingOrder(offset);
		// Platform and bow are placed one and two orders above the base sprite, so the bow draws
		// in front of the platform.
		MyUtils.setSortingOrder(platform, ret + 1);
		MyUtils.setSortingOrder(bow, ret + 2);
		return ret;
	}

	public void changeDirection (bool bRight) {
		// Acts only when the facing actually changes, so calling it every tick with the same
		// direction does nothing.
		if (isValid && bRight != bFaceRight) {
			bFaceRight = bRight;
			// Facing right is made by rotating the bow 180 degrees about Y and negating its x
			// offset, e.g. a stored offset of (0.3, 0.5) becomes (-0.3, 0.5).
			float rotateY = bFaceRight ? 180f : 0f;
			bow.transform.rotation = Quaternion.Euler(0f, rotateY, 0f);

			Vector2 newPos = bowPos;
			if (bFaceRight) {
				newPos.x *= -1f;
			}
			bow.transform.localPosition = newPos;
		}
	}

	private Vector2 getShootPos () {
		Vector3 pos = shootPoint.transform.position;
		if (bFaceRight) {
			// While facing right, the launch point sits 1.1 units right of the shoot point's world
			// position.
			pos.x += 1.1f;
		}
		return pos;
	}

	private MonsterSprite detectEnemy () {
		MonsterSprite ret = null;

		if (isValid) {
			Vector3 pos = transform.position;
			List<MonsterSprite> list = scene.getEnemies();
			// Range is measured from the tower's own position, not from the bow or the shoot
			// point.
			List<MonsterSprite> attackable = getAttackableTargetsWithinFromList(list, pos, DETECT_ENEMY_RANGE);
			ret = getClosestTargetFromList(attackable);
		}

		return ret;
	}

	/// <summary>
	/// Returns null, not an empty list, when the input list is null; null entries, entries without
	/// a transform and unattackable entries are skipped, and distance ignores z.
	/// </summary>
	public static List<MonsterSprite> getAttackableTargetsWithinFromList (List<MonsterSprite> list, Vector2 refPos, float range) {
		if (list != null) {
			List<MonsterSprite> ret = new List<MonsterSprite>();
			foreach (MonsterSprite ms in list) {
				if (ms != null && ms.transform != null && ms.isAttackable) {
					Vector3 msPos = ms.transform.position;
					float distance = Vector2.Distance(refPos, msPos);
					if (distance <= range) {
						ret.Add(ms);
					}
				}
			}

			return ret;
		} else {
			MyUtils.logWarning("the list is null!");
			return null;
		}
	}

	/// <summary>
	/// Linear scan that keeps only strictly smaller distances, so on ties the earlier entry wins
	/// and an empty list yields null; targets at 999999 units or more are never picked.
	/// </summary>
	public MonsterSprite getClosestTargetFromList (List<MonsterSprite> list) {
		MonsterSprite ret = null;
		if (isValid && list != null) {
			float minDistance = 999999;
			Vector2 pos = transform.position;
			foreach (MonsterSprite ms in list) {
				Vector2 msPos = ms.transform.position;
				float distance = Vector2.Distance(pos, msPos);
				if (distance < minDistance) {
					minDistance = distance;
					ret = ms;
				}
			}
		} else {
			logWarning("object is invalid or list is null!");
		}
		
		return ret;
	}

	protected override bool periodCall(float interval) {
		if (base.periodCall(interval)) {
			// A target that died or became unattackable falls to the else branch, which re-detects
			// instead of shooting this tick.
			if (target != null && target.isValid && target.isAttackable) {
				// Time builds up only while a target is held; with an interval of 0.2 the third
				// tick reaches 0.6 >= 0.5, fires, and resets to 0, dropping the 0.1 overshoot.
				shootingElapsedTime += interval;
				if (shootingElapsedTime >= SHOOTING_INTERVAL) {
					shootBullet(target);
					shootingElapsedTime = 0f;
				}
			} else {
				target = detectEnemy();
			}

			// Facing is updated after either branch, so a newly detected target turns the bow in
			// the same tick.
			if (target != null) {
				bool bRight = target.transform.position.x > transform.position.x;
				changeDirection(bRight);
			}

			return true;
		}
		return false;
	}

	public Bullet shootBullet (MonsterSprite target) {
		if (target != null && target.isAttackable) {
			Vector2 pos = getShootPos();
			Vector2 targetPos = target.getHitPos();
			float offset = 0.2f;
			// The aim point is pulled 0.2 units back toward the shooter: x rises if the target is
			// left of the launch point, and falls otherwise.
			targetPos.x += targetPos.x < pos.x ? offset : -offset;
			// No damage is dealt here; the delegate hurts the bullet's target when the bullet
			// invokes it.
			Bullet ret = Bullet.getInstance(Bullet.Type.Arrow, pos, targetPos, this.gameObject, target, delegate(Bullet aBullet) {
				attemptHurtTarget(aBullet.target);
			});
			if (ret != null) {
				ret.playSoundEffect();
			}
			return ret;
		} else {
			return null;
		}
	}

	/// <summary>
	/// Damage equals the player level, e.g. level 7 gives 7.
	/// </summary>
	private int decideDamage () {
		int ret = 0;
		int pLv = GameData.instance.getPlayerLevel();
		ret = pLv * 1;
		return ret;
	}

	private void attemptHurtTarget (MonsterSprite ms) {
		if (ms != null) {
			// Damage is applied only when MyUtils.chance(70) succeeds; otherwise hurt is not
			// called at all.
			if (MyUtils.chance(70)) {
				int dmg = decideDamage ();
				int acResist = Monster.calculatePhysicalResist(ms.dataobj.getActualAC());
				// Armour scaling is applied only when both damage and resistance are positive, and
				// the product is rounded to the nearest integer.
				if (dmg > 0 && acResist > 0) {
					float factor = Monster.getResistFactor(acResist);
					dmg = Mathf.RoundToInt(dmg * factor);
				}
				ms.hurt(dmg, 0, null, false, false);
			}
		}
  	}

	protected override void destroySelf (bool bPlaySoundEffect) {
		base.destroySelf(bPlaySoundEffect);
		return;
	}

	public override void setColor (Color color) {
		base.setColor(color);
		MyUtils.setColor(platform, color);
		MyUtils.setColor(bow, color);
	}

	public override void setOpacity (float val) {
		base.setOpacity(val);
		MyUtils.setOpacity(platform, val);
		MyUtils.setOpacity(bow, val);
	}

	public override Color getTempColor () {
		return new Color32(17, 127, 255, 160);
	}

	public override Color getPresentColor () {
		return MyColor.white;
	}

	public override void initHp () {
		int pLv = GameData.instance.getPlayerLevel();
		// HP is twice the player level, e.g. level 5 gives 10.
		hp = 2 * pLv;
	}

	public override Dictionary<ItemMaterial.Kind, int> getReqMaterails () {
		Dictionary<ItemMaterial.Kind, int> ret = new Dictionary<ItemMaterial.Kind, int>();
		ret.Add(ItemMaterial.Kind.Wood, 10);
		ret.Add(ItemMaterial.Kind.Ore, 2);
		ret.Add(ItemMaterial.Kind.Herb, 4);
		return ret;
	}

	public override void showGrowlMessage () {
		// The counts are read back from getReqMaterails so the message matches the cost table; all
		// three keys must exist or the indexer throws KeyNotFoundException.
		Dictionary<ItemMaterial.Kind, int> reqMap = getReqMaterails();
		int wood = reqMap[ItemMaterial.Kind.Wood];
		int ore = reqMap[ItemMaterial.Kind.Ore];
		int herb = reqMap[ItemMaterial.Kind.Herb];
		string text = MyUtils.getString("S_GROWL_BUILDING_TOWER_REQ_MATERIALS", wood, ore, herb);
		scene.growl(text);
	}

	public override float getWorkingDuration () {
		return 30f;
	}

	public override GameObject getPrimaryObject () {
		return platform;
	}
}
