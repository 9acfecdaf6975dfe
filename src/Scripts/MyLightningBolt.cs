/*
 * Spawns a lightning bolt from a prefab that drifts around the adventure scene and ends on the
 * first trigger it touches. The coroutine started in init ticks every 0.2 seconds. Each tick moves
 * the bolt one small step in a direction fixed at spawn, or removes the bolt once its remaining
 * time is used up. Paused ticks neither move it nor use up time. Only an attackable monster sprite
 * takes damage from the hit.
 */
using UnityEngine;
using System.Collections;

public class MyLightningBolt : TriggerableObject {
	private const float PERIOD_CALL_INTERVAL = 0.2f;
	private const float DEFAULT_REMAIN_TIME = 5f;
	private const float MOVE_DISTANCE_FACTOR = 0.2f;
	private const int SORTING_ORDER_OFFSET = -300;
	private const float MIN_DMG_FACTOR = 0.03f;
	private const float MAX_DMG_FACTOR = 0.05f;
	
	private AdventureScene scene;
	private IEnumerator periodCallCoroutine;
	private float remainTime = DEFAULT_REMAIN_TIME;
	private Vector2 force = Vector2.zero;
	
	public static MyLightningBolt getInstance(Vector2 pos) {
		GameObject prefab = Resources.Load("Prefabs/MyLightningBoltPrefab", typeof(GameObject)) as GameObject;
		if(prefab != null) {
			GameObject obj = Instantiate(prefab) as GameObject;
			Vector2 boundarySize = MyUtils.getBoundarySize(obj);
			// Raises the spawn point by half the object's height, so the bolt's bottom edge, not
			// its center, sits at pos.
			pos.y += boundarySize.y / 2f;
			obj.transform.position = pos;
			MyLightningBolt ln = obj.GetComponent<MyLightningBolt>();
			ln.init();
			return ln;
		}
		else {
			logWarning("cannot get prefab!");
		}
		return null;
	}

	private void init() {
		scene = AdventureScene.instance;
		transform.SetParent(scene.getObjectLayer());
		initSortingOrder(SORTING_ORDER_OFFSET);
		remainTime = DEFAULT_REMAIN_TIME;
		// The signs of dx and dy are chosen once here, so every later step in moveRandom goes the
		// same way on its axis; for example, (-1, 1) drifts only left and up.
		int dx = MyUtils.chance(50) ? -1 : 1;
		int dy = MyUtils.chance(50) ? -1 : 1;
		force = new Vector2(dx, dy);
		startPeriodCall(PERIOD_CALL_INTERVAL);
	}
	
	#region Abstract Methods Implementation
	protected override void OnTrigger(GameObject trigger) {
		MonsterSprite ms = trigger.GetComponent<MonsterSprite>();
		if(ms != null && ms.isAttackable) {
			float dmgFactor = MyUtils.randomWithin(MIN_DMG_FACTOR, MAX_DMG_FACTOR);
			// Damage is 3 to 5 percent of max HP, then scaled by lightning resistance: maxHp 1000
			// at factor 0.04 gives 40, and a resist factor of 0.5 makes it 20. The amount goes in
			// hurt's second argument, and the first stays 0.
			int dmg = Mathf.RoundToInt(ms.dataobj.maxHp * dmgFactor);
			float factor = Monster.getResistFactor(ms.dataobj.r_lightningResist);
			dmg = Mathf.RoundToInt(dmg * factor);
			ms.hurt(0, dmg);
			SoundManager.play("lightning_bolt", 0f, true);
		}
		setTriggerFlag(false);
		SoundManager.play("lightning_bolt", 0f, false);
		destroySelf();
	}
	#endregion ---------------------- Abstract Methods Implementation

	public void destroySelf() {
		// Stops the tick loop first, so moveRandom and destroySelf are not called again while the
		// fade runs.
		StopAllCoroutines();
		Fade.OutAndDestroy(gameObject, 0.15f);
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
			
			if(scene != null && !scene.isPaused()) {				
				// With 5 seconds and a 0.2 interval this gives about 25 moves, and a later tick
				// removes the bolt.
				if(remainTime > 0f) {
					remainTime -= interval;
					moveRandom();
				}
				else {
					destroySelf();
				}
			}
		}
	}
	
	private void moveRandom() {
		Vector2 pos = transform.position;
		if(MyUtils.chance(50)) {
			pos.x += force.x * MOVE_DISTANCE_FACTOR;
		}
		else {
			pos.y += force.y * MOVE_DISTANCE_FACTOR;
		}
		transform.position = pos;
	}
	
	private void moveTo(Vector2 endPos) {
		PolyNavAgent agent = GetComponent<PolyNavAgent>();
		if(agent != null) {
			agent.Stop();
			agent.SetDestination(endPos);
		}
		else {
			logError("cannot get the PolyNavAgent object!!!");
		}
	}
}
