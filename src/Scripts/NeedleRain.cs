/*
 * Runs a needle rain strike around a point. On spawn it plays a sound and asks the scene for two
 * waves of six needle animations, one second apart. It then hurts everything in range on a fixed
 * tick until its time runs out. Each tick picks monsters and the player within RANGE of the
 * effect's center bottom. The tick loop does not check whether the scene is paused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NeedleRain : MyObject {
	public const float DEFAULT_REMAIN_TIME = 2f;
	private const float PERIOD_CALL_INTERVAL = 0.15f;
	
	private const float MIN_DMG_FACTOR = 0.01f;
	private const float MAX_DMG_FACTOR = 0.02f;
	
	private const float RANGE = 4f;
	
	private AdventureScene scene;
	private IEnumerator periodCallCoroutine;
	private float remainTime = DEFAULT_REMAIN_TIME;
	
	public static NeedleRain getInstance(Vector2 pos) {
	
		GameObject prefab = Resources.Load("Prefabs/NeedleRain", typeof(GameObject)) as GameObject;
		if(prefab != null) {
			GameObject obj = Instantiate(prefab) as GameObject;
			obj.name = "NeedleRain";
			NeedleRain eff = obj.GetComponent<NeedleRain>();
			eff.scene = AdventureScene.instance;
			eff.transform.SetParent(eff.scene.getEffectLayer());
			eff.transform.position = pos;
			eff.initSortingOrder();
			eff.init();
			SoundManager.play("bullet_arrow", 0f, false);
			return eff;
		}
		return null;
	}
	
	private void init() {
		createAnimations();
		float delay = 1f;
		delayProcess(delay, createAnimations);
		startPeriodCall(PERIOD_CALL_INTERVAL);
	}
	
	private void createAnimations() {
		int count = 6;
		float scatter = 0.7f;
		for(int i = 0; i < count; i++) {
			float dx = (i % 2 == 0 ? -1f : 1f) * 2.5f + MyUtils.randomWithin(-scatter, scatter);
			// Even i go left by 2.5 and odd i go right by 2.5. dy steps by 2 from (0-3)*2 = -6 up
			// to (5-3)*2 = 4. Each offset gets up to 0.7 random scatter, so the six needles land
			// in two staggered columns.
			float dy = (i - count / 2) * 2f + MyUtils.randomWithin(-scatter, scatter);
			Vector2 offset = new Vector2(dx, dy);
			scene.playNeedleRain(offset);
		}
	}
	
	public void startPeriodCall(float interval = PERIOD_CALL_INTERVAL) {
		stopPeriodCall();
		periodCallCoroutine = processPeriodCall(interval);
		StartCoroutine(periodCallCoroutine);
	}
	
	public void stopPeriodCall() {
		if(periodCallCoroutine != null) {
			StopCoroutine(periodCallCoroutine);
			periodCallCoroutine = null;
		}		
	}
	
	public IEnumerator processPeriodCall(float interval = PERIOD_CALL_INTERVAL) {
		while(true) {
			yield return new WaitForSeconds(interval);
			
			if(scene != null) {				
				// At 2 seconds and 0.15 per tick this allows about 14 damage ticks, then the loop
				// waits 0.1 seconds before destroying the object.
				if(remainTime > 0f) {
					remainTime -= interval;
					hurtMonsters();
				}
				else {
					yield return new WaitForSeconds(0.1f);
					StopAllCoroutines();
					Destroy(gameObject);
				}
			}
		}
	}

	public void hurtMonsters() {
		Vector2 centerBottomPos = getCenterBottomPos();
		Player player = scene.getPlayer();
		List<MonsterSprite> all = new List<MonsterSprite>(scene.getMonsters());
		// The player is added to the candidates, so the rain can hurt it too.
		all.Add(player);
		all = MonsterSprite.getTargetsWithinFromList(all, centerBottomPos, RANGE);
		
		foreach(MonsterSprite ms in all) {
			if(ms.isAttackable) {
				float dmgFactor = MyUtils.randomWithin(MIN_DMG_FACTOR, MAX_DMG_FACTOR);
				// Damage is 1 to 2 percent of max HP, scaled by fire resistance and passed as
				// hurt's first argument; maxHp 500 at 0.02 gives 10.
				int dmg = Mathf.RoundToInt(ms.dataobj.maxHp * dmgFactor);
				float factor = Monster.getResistFactor(ms.dataobj.r_fireResist);
				dmg = Mathf.RoundToInt(dmg * factor);
				ms.hurt(dmg, 0);
				SoundManager.play("attack_punch", 0f, true);
			}
		}
	}
}
