/*
 * A thrown trap that stuns the first monster it catches and then fades away. getInstance loads the
 * prefab, lifts it by half its height, parents it to the adventure scene's object layer and makes
 * it jump left or right. afterJump then arms it. Once armed, it fires either from collider
 * triggers through OnTrigger or, when self-detecting, from detect, which tests visible enemies'
 * foot positions against its area. Both paths go through process, which disarms, stuns, animates
 * and schedules the fade.
 */
using UnityEngine;
using System.Collections.Generic;

public class Trap : TriggerableObject {
	
	private const int WORKING_DURATION = 10;	// seconds
	private const int SORTING_ORDER_OFFSET = -300;

	// functions

	public static Trap getInstance (Vector2 pos, bool bJumpRight) {
		GameObject prefabObj = Resources.Load("Prefabs/Trap", typeof(GameObject)) as GameObject;
		if (prefabObj != null) {
			GameObject instanceObj = Instantiate(prefabObj) as GameObject;
			instanceObj.name = "Trap";

			Vector2 objSize = MyUtils.getBoundarySize(instanceObj);
			// The given position is treated as the ground point; lifting by half the bounding
			// height sets the trap's bottom on it.
			pos.y += objSize.y / 2f;
			instanceObj.transform.position = pos;
			Trap ret = instanceObj.GetComponent<Trap>();
			ret.adventureScene = AdventureScene.instance;
			ret.transform.SetParent(ret.adventureScene.getObjectLayer());
			ret.initSortingOrder(SORTING_ORDER_OFFSET);

			MyObject myObject = instanceObj.GetComponent<MyObject>();
			Const.Direction direction = bJumpRight ? Const.Direction.Right : Const.Direction.Left;
			myObject.jumpByDirection(direction, 1f);
			SoundManager.playJump();

			return ret;
		} else {
			logWarning("cannot get prefab!");
			return null;
		}
	}

	protected override void Update () {
		base.Update();
	}

	protected override bool detect () {
		if (base.detect()) {
			if (adventureScene != null) {
				List<MonsterSprite> visibles = adventureScene.getVisibleEnemies();
				Rect area = getResponsibleArea();
				foreach (MonsterSprite ms in visibles) {
					Vector2 pos = ms.getFootPos();
					if (area.Contains(pos)) {
						process(ms);
						// Only the first enemy found inside the area is processed in each scan.
						break;
					}
				}
			}

			return true;
		}
		return false;
	}

	protected override void afterJump () {
		base.afterJump();
		// Sorting is applied again after landing, since the jump moved the trap, and the trigger
		// flag is set true only here.
		initSortingOrder(SORTING_ORDER_OFFSET);

		setTriggerFlag(true);
	}

	public void playAnimation () {
		Animator an = GetComponent<Animator>();
		an.enabled = true;
		an.Play("Trap");
	}

	protected override void OnTrigger (GameObject trigger) {
		MonsterSprite ms = trigger.GetComponent<MonsterSprite>();
		process(ms);
	}

	private void process (MonsterSprite ms) {
		if (ms != null) {
			int stunDura = 11;
			if (ms.dataobj.isBoss(true)) {
				// Bosses are stunned for 11 / 5 = 2 by integer division, against 11 for other
				// monsters.
				stunDura /= 5;
			}
			ms.affectEffect(Effect.Type.Stunned, stunDura, 0, true);
			// Disarming at once stops later scans or collisions from stunning again while the trap
			// fades.
			setTriggerFlag(false);

			playAnimation();
			SoundManager.play("trap3");

			delayProcess(1f, delegate() {
				Fade.OutAndDestroy(gameObject, 1f);

				Transform shadowTrans = transform.Find("Shadow");
				if (shadowTrans != null) {
					Fade.Out(shadowTrans.gameObject, 1f);
				}
			});
			return;
		} else {
			logWarning("the trigger monster sprite is null!");
		}
	}

	// test

	private void testing () {
	}
}
