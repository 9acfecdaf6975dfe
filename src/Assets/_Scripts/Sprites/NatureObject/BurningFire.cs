/*
 * Spreading fire that damages monsters and ages on the base class's timer. Every 3 s of
 * accumulated time it rolls once and either burns out, spawns a new fire next to itself, or jumps
 * to a neighboring spot. Older fires burn out more often and spread less. process hurts a monster
 * by 5–10% of its max HP, scaled by fire resist, and adds it to victims.
 */
using UnityEngine;
using System;

public class BurningFire : NatureObject {

	const float PERIOD_CALL_INTERVAL = 3f;

	const float MIN_DMG_FACTOR = 0.05f;
	const float MAX_DMG_FACTOR = 0.1f;
	const int BASIC_DISAPPEAR_CHANCE = 10;
	const int REPRODUCE_CHANCE = 20;

	public const float OFFSET_DISTANCE = 0.4f;

	public GameObject shadow;
	
	/// <summary>
	/// Total age. New fires start from the parent's age, so a spreading fire dies out over
	/// generations.
	/// </summary>
	float elpasedTime = 0;

	float periodCallElaspedTime = 0;

	public static BurningFire getInstance(float aElpasedTime=0) {
		string typeName = NatureObject.Type.BurningFire.ToString();
		GameObject prefab = Resources.Load ("Prefabs/" + typeName, typeof(GameObject)) as GameObject;
		if (prefab != null) {
			GameObject obj = GameObject.Instantiate(prefab) as GameObject;
			obj.SetActive(true);
			obj.name = typeName;
			BurningFire bf = obj.GetComponent<BurningFire>();
			bf.scene = AdventureScene.instance;
			bf.elpasedTime = aElpasedTime;
			
			return bf;
		}
		return null;
	}

	public override void setSortingOrder(int z)
	{
		base.setSortingOrder (z);
		MyUtils.setSortingOrder (shadow, z - 1);
	}

	public override void periodCall (float interval)
	{
		base.periodCall (interval);
		
		elpasedTime += interval;
		periodCallElaspedTime += interval;
		if (periodCallElaspedTime >= PERIOD_CALL_INTERVAL) {
			periodCallElaspedTime = 0;
			int env = MyUtils.randomInt(100);
			// Age in 3 s steps shifts the odds. At 30 s, factor 10 gives a 20% burn-out chance and
			// a 10% spread chance, with the remaining rolls moving the fire. From 60 s on the
			// spread chance is zero or less, so the fire never spreads.
			int factor = (int)Mathf.Round(elpasedTime / PERIOD_CALL_INTERVAL);
			int disappearChance = BASIC_DISAPPEAR_CHANCE + factor;
			int reproduceChance = REPRODUCE_CHANCE - factor;
			if(env < disappearChance) {
				destroySelf(0.03f);
			}
			else if(env < disappearChance + reproduceChance){
				// Spreading is skipped when the scene refuses new nature objects, and that roll
				// then does nothing.
				if(scene.isAbleToCreateNatureObjects()) {
					delayProcess(0.07f, ()=>{
						Vector2 newPos = getNearbyRandomPos();
						scene.createBuringFire(newPos, elpasedTime);
					});
				}
			}
			else {
				moveRandom();
			}
		}
	}

	/// <summary>
	/// Each axis offset is randomIntWithin(-1, 1) times 0.4. When both come out zero, x is pushed
	/// by 1 so the new spot never matches the current one.
	/// </summary>
	public Vector2 getNearbyRandomPos()
	{
		float OFFSET_DISTANCE = BurningFire.OFFSET_DISTANCE;
		Vector2 pos = getCenterBottomPos ();
		Vector2 newPos = Vector2.zero;
		float offsetX = MyUtils.randomIntWithin (-1, 1) * OFFSET_DISTANCE;
		float offsetY = MyUtils.randomIntWithin (-1, 1) * OFFSET_DISTANCE;
		if(0 == offsetX && 0 == offsetY) {
			offsetX = 1;
		}
		newPos.x = pos.x + offsetX;
		newPos.y = pos.y + offsetY;
		
		return newPos;
	}

	public override void moveRandom (float maxDistance = 0.5f)
	{
		if (isValid) {
			Vector2 endPos = getNearbyRandomPos ();
			moveTo (endPos);
		}
	}

	/// <summary>
	/// Teleports instead of walking, so resumeMove has nothing to resume.
	/// </summary>
	public override bool moveTo (Vector2 endPos)
	{
		setPosition (endPos);
		return true;
	}

	public override void resumeMove ()
	{

	}

	public override void process (MonsterSprite ms)
	{
		if (ms.isValid && ms.isAttackable) {
			float factor = MyUtils.randomWithin(MIN_DMG_FACTOR, MAX_DMG_FACTOR);
			int dmg = (int)Mathf.Round(ms.dataobj.maxHp * factor);
			//factor the fire resist
			float resist = Monster.getResistFactor(ms.dataobj.r_fireResist);
			dmg = (int)Mathf.Round(dmg * resist);
			ms.hurtByNature(dmg, 0.5f);
			SoundManager.play("hit2");
			victims.Add (ms);
		}
	}
}
