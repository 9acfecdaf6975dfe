/*
 * Places a timed bomb in the adventure scene, counts its fuse down, then explodes and damages
 * nearby creatures. getInstance loads the prefab, scales it by sizeFactor, parents it to the
 * scene's object layer and can make it jump toward a target. afterJump resets the fuse and starts
 * a coroutine that ticks every 0.1 s while the scene is not paused. Each tick shortens the fuse
 * mask and moves the spark. Once remainTime has run out, explode spawns the blast effect and hurts
 * monsters and the player near the bomb, and the object is destroyed one tick later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using System.Resources;

public class Bomb : MyObject
{
	/// <summary>
	/// Fuse tick length. 3 s of fuse at 0.1 s per tick is roughly 30 updates before the explosion.
	/// </summary>
	private const float PERIOD_CALL_INTERVAL = 0.1f;

	private const float DEFAULT_REMAIN_TIME = 3f;

	private const float MAX_MASK_SIZE_Y = 0.2f;

	private const float MIN_DMG_FACTOR = 0.2f;

	private const float MAX_DMG_FACTOR = 0.4f;

	public GameObject image;

	public GameObject	trigger;

	public GameObject spark;

	public SpriteMask mask;

	/// <summary>
	/// Six spark positions, from a full fuse (index 0) to a spent one (index 5). getSparkPosition
	/// reads indexes 0 to 5, so the array needs at least six entries.
	/// </summary>
	public Vector2[] sparkAxis;

	/// <summary>
	/// Multiplies both the visual scale and the explosion damage.
	/// </summary>
	public float sizeFactor = 1f;

	private float remainTime = DEFAULT_REMAIN_TIME;

	AdventureScene scene;

	IEnumerator periodCallCoroutine = null;

	/// <summary>
	/// Returns null when the prefab cannot be loaded. AdventureScene.instance must already exist,
	/// because the bomb is parented to its object layer.
	/// </summary>
	public static Bomb getInstance(Vector2 startPos, Vector2 endPos, float sizeFactor=1, bool bJump=true, bool bPlaySoundEffect=true)
	{
		GameObject prefab = Resources.Load("Prefabs/Bomb", typeof(GameObject)) as GameObject;
		if(prefab != null) {
			GameObject obj = GameObject.Instantiate(prefab) as GameObject;
			obj.name = "Bomb";
			Bomb bomb = obj.GetComponent<Bomb>();
			bomb.scene = AdventureScene.instance;
			bomb.sizeFactor = sizeFactor;
			bomb.transform.localScale = new Vector2(sizeFactor, sizeFactor);
			bomb.transform.SetParent(bomb.scene.getObjectLayer());
			bomb.transform.position = startPos;
			bomb.initSortingOrder();
			if(bJump){
				bomb.jumpTo(endPos);
			}
			if(bPlaySoundEffect) {
				SoundManager.playJump();
			}
			return bomb;
		}
		return null;
	}

	/// <summary>
	/// Stacks the parts so the fuse trigger draws over the body and the spark over both.
	/// </summary>
	public override void setSortingOrder(int z)
	{
		MyUtils.setSortingOrder(image, z);
		MyUtils.setSortingOrder(trigger, z + 1);
		MyUtils.setSortingOrder(spark, z + 2);
	}
	
	public override Vector2 getSize()
	{
		Vector2 size = MyUtils.getBoundarySize(this.image);
		if(size.x == 0 || size.y == 0) {
			logWarning("the size is incorrect! " + this + ", size: " + size);
		}
		return size;
	}

	/// <summary>
	/// Restarts the fuse from the full 3 s, so a bomb that jumps again gets a fresh countdown.
	/// </summary>
	protected override void afterJump() {
		base.afterJump();

		this.initSortingOrder(0);

		this.remainTime = DEFAULT_REMAIN_TIME;
		this.startPeriodCall(PERIOD_CALL_INTERVAL);

		SoundManager.play("bomb_trigger");
	}

	/// <summary>
	/// Maps the fuse fraction to one of six spark slots. For example, percent 1 gives 5.9998, which
	/// truncates to 5, so index 0. Percent 0.5 gives 2.99, so 2, so index 3. A small negative
	/// percent after the last tick truncates to 0, so index 5. Values above 1 are clamped to index
	/// 0.
	/// </summary>
	private Vector2 getSparkPosition(float percent) {
		Vector2 point = Vector2.zero;
		int index = 5 - (int)(percent / 0.16667f);
		if(index < 0) {
			index = 0;
		}
		if(index >= 0 && index <= 5) {
			point = sparkAxis[index];
		}
		return point;
	}

	/// <summary>
	/// Any running countdown is stopped first, so only one timer coroutine drives the fuse.
	/// </summary>
	public void startPeriodCall(float interval=PERIOD_CALL_INTERVAL)
	{
		this.stopPeriodCall();
		this.periodCallCoroutine = processPeriodCall(interval);
		StartCoroutine(periodCallCoroutine);
	}
	
	public void stopPeriodCall()
	{
		if(periodCallCoroutine != null) {
			StopCoroutine(periodCallCoroutine);
			periodCallCoroutine = null;
		}
	}
	
	public IEnumerator processPeriodCall(float interval=PERIOD_CALL_INTERVAL) {
		while(true) {
			yield return new WaitForSeconds(interval);
			// Time does not advance while the scene is paused, so the fuse freezes with it.
			if(scene != null && !scene.isPaused()) {
				if(remainTime > 0) {
					// remainTime can drop slightly below zero on the last subtraction. The
					// explosion then happens on the following tick.
					remainTime -= interval;
					float percent = remainTime / DEFAULT_REMAIN_TIME;
					updateDisplay(percent);
				}
				else{
					explode();
					// Waits one more tick before removing the bomb.
					yield return new WaitForSeconds(PERIOD_CALL_INTERVAL);
					StopAllCoroutines();
					Destroy(gameObject);
				}
			}
		}
	}

	public void updateDisplay(float percent) {
		// The mask height shrinks linearly from 0.2 at a full fuse to 0 when it is spent.
		float v = MAX_MASK_SIZE_Y * percent;
		mask.size = new Vector2(1f, v);
		Vector2 p = getSparkPosition(percent);
		spark.transform.localPosition = p;
	}

	public override int getSortingOrder() {
		return MyUtils.getSortingOrder(image);
	}

	public void explode()
	{
		//create explosion
		GameObject prefab = MyUtils.getPrefab("explosion3_prefab");
		if(prefab != null) {
			GameObject obj = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			obj.transform.SetParent(this.transform.parent);
			obj.transform.position = this.transform.position;
			int z = getSortingOrder();
			MyUtils.setSortingOrder(obj, z + 1);
		}
		SoundManager.play("explosion");

		//damage monsters and traps
		Vector2 pos = getCenterBottomPos();
		Player player = scene.getPlayer();
		// The list is copied so that adding the player does not change the scene's monster list.
		// The player can therefore be hit by the blast too.
		List<MonsterSprite> triggers = new List<MonsterSprite>(scene.getMonsters());
		triggers.Add(player);
		// Only targets within 1 unit of the bomb's center-bottom point are kept.
		triggers = MonsterSprite.getTargetsWithinFromList(triggers, pos, 1f);
		foreach(MonsterSprite s in triggers) {
			if(s.isAttackable) {
				float factor = MyUtils.randomWithin(MIN_DMG_FACTOR, MAX_DMG_FACTOR);
				// Damage is 20–40% of the target's max HP, times sizeFactor, then times the fire
				// resist factor. For example, maxHp 100, factor 0.3 and sizeFactor 1 give 30; a
				// resist factor of 0.5 makes it 15.
				int dmg = (int)Mathf.Round(s.dataobj.maxHp * factor * sizeFactor);
				//factor the fire resist
				float resist = Monster.getResistFactor(s.dataobj.r_fireResist);
				dmg = (int)Mathf.Round(dmg * resist);
				s.hurtByNature(dmg, 0.5f);

				// Every damaged target is also knocked away from the blast point.
				s.jumpFromPos(pos, 2f);
			}
		}
	}
}
