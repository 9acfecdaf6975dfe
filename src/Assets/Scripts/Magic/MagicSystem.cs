/*
 * Carries out monsters' magics, each given the caster, the magic and a strength factor. Power
 * comes from the caster's inte, the magic's effectFactor and level, and factor. Attack magics hurt
 * up to targetNumber hostile targets within range. Chain lightning also draws bolts from target to
 * target. The healing magics raise friends' hp, all at once or spread over seconds by a coroutine.
 * Resurrection restores a share of maxHp, and the summons only log a warning.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// performs the magics cast by monsters in an adventure or the arena
public class MagicSystem : MonoBehaviour {

	public const float LIGHTNING_DURATION = 0.3f;

	List<MonsterSprite> pickTargets(List<MonsterSprite> list, int number) {
		List<MonsterSprite> targets = new List<MonsterSprite>();
		foreach (MonsterSprite ms in list) {
			// The list is taken in order, skipping null or invalid entries. At most max(1, number)
			// are kept, so a number of 0 still picks one; number 3 on five valid monsters keeps
			// the first three.
			if (ms != null && ms.isValid && targets.Count < Mathf.Max(1, number)) {
				targets.Add(ms);
			}
		}
		return targets;
	}

	int getPower(MonsterSprite master, Magic magic, float factor) {
		// Example: inte 20, effectFactor 1.5, factor 1, level 3 gives 20 * 1.5 * 1 * 1.2 = 36.
		// Each level above 1 adds 10%, and the result is at least 1.
		return Mathf.Max(1, Mathf.RoundToInt(master.dataobj.inte * magic.effectFactor * factor * (1 + 0.1f * (magic.level - 1))));
	}

	void damageTargets(MonsterSprite master, Magic magic, float factor) {
		if (master == null || master.dataobj == null) {
			return;
		}
		int dmg = getPower(master, magic, factor);
		// A range below 1 is raised to 1.
		List<MonsterSprite> enemies = master.getHostileTargetsWithin(Mathf.Max(magic.range, 1f));
		foreach (MonsterSprite target in pickTargets(enemies, magic.targetNumber)) {
			if (target.isAttackable) {
				target.hurt(0, dmg, master);
			}
		}
	}

	public void performArrowRain(MonsterSprite master, Magic magic, float factor) { damageTargets(master, magic, factor); }
	public void performMeteor(MonsterSprite master, Magic magic, float factor) { damageTargets(master, magic, factor); }
	public void performIcicle(MonsterSprite master, Magic magic, float factor) { damageTargets(master, magic, factor); }
	public void performSwarm(MonsterSprite master, Magic magic, float factor) { damageTargets(master, magic, factor); }

	public void performChainLightning(MonsterSprite master, Magic magic, float factor) {
		if (master == null || master.dataobj == null) {
			return;
		}
		int dmg = getPower(master, magic, factor);
		// The first bolt starts at the caster. Each later one starts at the previous attackable
		// target, since from moves on only after a hit.
		Vector2 from = master.getHitPos();
		List<MonsterSprite> enemies = master.getHostileTargetsWithin(Mathf.Max(magic.range, 1f));
		foreach (MonsterSprite target in pickTargets(enemies, magic.targetNumber)) {
			if (target.isAttackable) {
				Vector2 to = target.getHitPos();
				playLightningAnim(from, to);
				target.hurt(0, dmg, master);
				from = to;
			}
		}
	}

	public void performHeal(MonsterSprite master, MonsterSprite target, Magic magic, float factor) {
		// The master only feeds the power; the target must still be valid.
		if (master != null && target != null && target.isValid) {
			target.increaseHp(getPower(master, magic, factor));
		}
	}

	public void performCureChain(MonsterSprite master, MonsterSprite target, Magic magic, float factor) {
		if (master == null) {
			return;
		}
		int val = getPower(master, magic, factor);
		List<MonsterSprite> list = new List<MonsterSprite>();
		// The given target goes first, so it is picked before the friends found around the caster,
		// who skip it so it is not healed twice.
		if (target != null) {
			list.Add(target);
		}
		foreach (MonsterSprite friend in master.getFriendlyTargetsWithin(Mathf.Max(magic.range, 1f), false)) {
			if (friend != target) {
				list.Add(friend);
			}
		}
		foreach (MonsterSprite ms in pickTargets(list, magic.targetNumber)) {
			ms.increaseHp(val);
		}
	}

	// heals a little every second during the effect time
	public void performRejuvenation(MonsterSprite master, MonsterSprite target, Magic magic, float factor) {
		if (master != null && target != null) {
			// Power is split over effectTime seconds by integer division. Power 50 over 4 seconds
			// gives 12 per second, 48 in all; each tick is at least 1.
			int seconds = Mathf.Max(1, magic.effectTime);
			StartCoroutine(rejuvenate(target, Mathf.Max(1, getPower(master, magic, factor) / seconds), seconds));
		}
	}

	IEnumerator rejuvenate(MonsterSprite target, int valPerSecond, int seconds) {
		// The first heal comes at once, then one each second. The loop ends early once the target
		// is gone or no longer valid.
		for (int i = 0; i < seconds && target != null && target.isValid; ++i) {
			target.increaseHp(valPerSecond);
			yield return new WaitForSeconds(1f);
		}
	}

	public void performResurrect(MonsterSprite master, MonsterSprite target, Magic magic, float factor) {
		if (target != null && target.dataobj != null) {
			// effectFactor * factor, clamped to 0..1, is the share of maxHp restored. Example:
			// maxHp 200 and 0.3 give 60, and the result is at least 1.
			int hp = Mathf.Max(1, Mathf.RoundToInt(target.dataobj.maxHp * Mathf.Clamp01(magic.effectFactor * factor)));
			target.resurrect(hp);
		}
	}

	// summoned creatures need the scene's spawning: only the summoner's own monsters are supported
	public void performSummonBat(MonsterSprite master, Magic magic, float factor) { summon(master, magic); }
	public void performSummonImp(MonsterSprite master, Magic magic, float factor) { summon(master, magic); }
	public void performSummonHellhound(MonsterSprite master, Magic magic, float factor) { summon(master, magic); }
	public void performSummonDragon(MonsterSprite master, Magic magic, float factor) { summon(master, magic); }

	void summon(MonsterSprite master, Magic magic) {
		// No monster is created; the call only logs the magic's type.
		MyUtils.logWarning("summon magic is not supported here: " + magic.type);
	}

	// a lightning bolt between the two points
	public void playLightningAnim(Vector2 from, Vector2 to) {
		GameObject prefab = Resources.Load("Prefabs/Lightning", typeof(GameObject)) as GameObject;
		if (prefab != null) {
			// The bolt is placed at the midpoint, turned to the from-to direction and stretched
			// along x to the distance. It is removed after LIGHTNING_DURATION seconds; if the
			// prefab does not load, nothing is drawn.
			GameObject go = Instantiate(prefab, (Vector3)((from + to) / 2), Quaternion.identity) as GameObject;
			Vector2 diff = to - from;
			go.transform.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg);
			go.transform.localScale = new Vector3(diff.magnitude, 1, 1);
			Destroy(go, LIGHTNING_DURATION);
		}
	}
}
