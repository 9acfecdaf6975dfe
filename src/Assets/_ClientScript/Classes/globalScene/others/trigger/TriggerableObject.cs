/*
 * Base for objects that react when a MonsterSprite comes near. Collider enter and stay events call
 * trigger, optionally after a random delay. trigger checks triggerability, the TriggerType filter,
 * an optional guid and the distance from the collider centre before calling the subclass's
 * OnTrigger. bCanBeTriggered acts as a latch that blocks re-entry during a check and for 0.4 s
 * after a success. With bDetectBySelf, the triggerable state lives in _bTriggerable, and
 * FixedUpdate calls detect every DETECT_INTERVAL for subclasses that scan on their own.
 */
using UnityEngine;
using System.Collections;

abstract public class TriggerableObject : MyObject {

	protected const float DEFAULT_DETECT_DISTANCE = 1.5f;
	protected const float RESET_TRIGGER_DURATION = 7f;
	protected const float DETECT_INTERVAL = 0.05f;

	public enum TriggerType {	//  ＋物件觸發時，可以指定要誰去觸發
		Player 	= 0,
		Monster = 1,
		Human 	= 2,
		Employee = 3,
		All 	= 999,
	}

	[HideInInspector]
	public GameScene gameScene;	//  ＋物件觸發時，可以允許在庭院內被觸發
	[HideInInspector]
	public AdventureScene adventureScene; 	//  ＋物件觸發時，可以允許在冒險世界內被觸發
	[HideInInspector]
	public MyScene generalScene;
	public TriggerType triggerType; 		//  ＋物件觸發時，可以指定要誰去觸發
	public string targetMonsterGuid; 	//  ＋物件觸發時，可以指定只有 某 monster 可以觸發
	public bool bOnlyByEnter; 			//  ＋物件觸發時，可以選擇是否不須等到解鎖，用 enter 就立刻觸發
	public bool bDetectBySelf; 	//  ＋可以自己偵測範圍內的角色

	public bool bCanBeTriggered = true; // ＋可設定物件的被觸發功能
	public float detectDistance = DEFAULT_DETECT_DISTANCE;
	public float resetTriggerDuration = RESET_TRIGGER_DURATION;
	public float delayTriggerDuration = -1; //負數或0代表沒用delay

	protected float detectElaspedTime;
	protected bool _bTriggerable;

	// functions

	protected abstract void OnTrigger (GameObject trigger);

	protected override void FixedUpdate() {
		if (bDetectBySelf) {
			detectElaspedTime += Time.deltaTime;
			// The counter keeps growing while not triggerable and is reduced by one interval
			// rather than reset, so after a long disarmed spell detect runs once per step until
			// the backlog drains.
			if (_bTriggerable && detectElaspedTime > DETECT_INTERVAL) {
				detectElaspedTime -= DETECT_INTERVAL;
				detect();
			}
		}

		base.FixedUpdate();
	}

	/// <summary>
	/// The base only reports whether self-detection is armed; overrides call it first and scan only
	/// when it returns true.
	/// </summary>
	protected virtual bool detect () {
		if (_bTriggerable) {
			return true;
		}
		return false;
	}

	protected virtual void OnTriggerEnter2D(Collider2D other) {

		// Entering always reopens the latch, so a fresh entry can trigger even if an earlier check
		// left it closed.
		bCanBeTriggered = true;

		if(delayTriggerDuration > 0){
			StartCoroutine(delayTrigger(other));
		} else {
			trigger(other);
		}
	}

	protected virtual void OnTriggerStay2D(Collider2D other) {

		// Unless bOnlyByEnter is set, every stay callback retries; with a delay, each call starts
		// its own coroutine, so several delayed checks can be pending at once.
		if(bOnlyByEnter == false) {
			
			if(delayTriggerDuration > 0){
				StartCoroutine(delayTrigger(other));
			} else {
				trigger(other);
			}
		}
	}

	protected virtual void OnTriggerExit2D(Collider2D other) {
		bCanBeTriggered = true;
	}

	public virtual float getDetectDistance (MonsterSprite ms) {
		return detectDistance;
	}

	public void setTarget (TriggerType aTarget) {
		triggerType = aTarget;
	}

	private IEnumerator delayTrigger(Collider2D other){
		// The wait length comes from MyUtils.randomWithin(0, delayTriggerDuration), and all checks
		// still run in trigger after it.
		float randomDuration = MyUtils.randomWithin(0, delayTriggerDuration);
		yield return new WaitForSeconds(randomDuration);
		trigger(other);
	}

	protected virtual bool trigger (Collider2D other) {
		if (isValid && other != null && other.gameObject != null && other.transform != null) {
			//　（Monster 和其子體解開判定）
			MonsterSprite monsterSprite = other.GetComponent<MonsterSprite>();
			if (monsterSprite != null && isTriggerable() && bCanBeTriggered) {

				// Closed at once so that another callback cannot trigger again while this check is
				// in progress.
				bCanBeTriggered = false;

				// Monster matches non-enemy sprites, Human matches enemy sprites, and All skips
				// the filter.
				if ((triggerType == TriggerType.Player && monsterSprite.isPlayer()) ||
				    (triggerType == TriggerType.Monster && !monsterSprite.bEnemy) ||
				    (triggerType == TriggerType.Human && monsterSprite.bEnemy) ||
				    (triggerType == TriggerType.Employee && monsterSprite.isEmployee()) ||
				    triggerType == TriggerType.All) {

					// check guid of target or not
					bool bCheck = true;
					if (!string.IsNullOrEmpty(targetMonsterGuid)) {
						string otherGuid = monsterSprite.dataobj.guid;
						// For employees, the guid compared is the employee's own data guid rather
						// than the sprite's.
						if (triggerType == TriggerType.Employee && monsterSprite.isEmployee()) {
							otherGuid = monsterSprite.employee.dataobj.guid;
						}
						// string.CompareTo is a culture-aware comparison; only a result of 0
						// passes.
						bCheck = targetMonsterGuid.CompareTo(otherGuid) == 0;
					}
					if (bCheck) {
						// check trigger distance
						Collider2D c = GetComponent<Collider2D>();
						Bounds b = c.bounds;
						Vector2 bCenter = (Vector2) b.center;
						Vector2 otherPos = monsterSprite.getTriggerPos();
						// Distance runs from the monster's trigger position to the collider bounds
						// centre and must be strictly below getDetectDistance, 1.5 by default.
						float distance = Vector2.Distance(otherPos, bCenter);
						float triggerDistance = getDetectDistance(monsterSprite);
						if (distance < triggerDistance) {
							OnTrigger(other.gameObject);
							// On success the latch reopens after 0.4 s; on any failed check it
							// reopens right away below.
							delayProcess(0.4f, delegate {
								bCanBeTriggered = true;
							});
							return true;
						}
					}
				}

				// 1023 : 這樣寫是為了過場戲時的trigger
				bCanBeTriggered = true;
			}
		}
		return false;
	}

	public virtual bool isShouldPauseTrigger () {
		return false;
	}

	public void pauseTrigger () {
		SpriteRenderer sr = GetComponent<SpriteRenderer>();
		// Half alpha marks the paused state; resetTrigger restores full alpha and re-arms after
		// resetTriggerDuration, 7 s by default.
		sr.color = new Color(1f, 1f, 1f, 0.5f);
		setTriggerFlag(false);
		StartCoroutine(resetTrigger());
	}

	IEnumerator resetTrigger () {
		yield return new WaitForSeconds(resetTriggerDuration);
		SpriteRenderer sr = GetComponent<SpriteRenderer>();
		sr.color = new Color(1f, 1f, 1f, 1f);
		setTriggerFlag(true);
	}

	public override Rect getResponsibleArea (Vector2 posOffset, Vector2 sizeOffset) {
		Collider2D col = GetComponent<Collider2D>();
		if (col != null) {
			Vector2 center = col.bounds.center;
			Vector2 size = col.bounds.size;
			// The Rect origin is the bounds' bottom-left corner; e.g. centre (2,3) and size (1,2)
			// give origin (1.5,2), then both offsets are added.
			Vector2 origin = center + new Vector2(-size.x / 2f, -size.y / 2f);
			return new Rect(origin + posOffset, size + sizeOffset);
		} else {
			return base.getResponsibleArea(posOffset, sizeOffset);
		}
	}

	/// <summary>
	/// Self-detecting objects keep their own flag in _bTriggerable; all others defer to MyObject,
	/// and isTriggerable below reads from the same place.
	/// </summary>
	public override void setTriggerFlag (bool value) {
		if (bDetectBySelf) {
			_bTriggerable = value;
		} else {
			base.setTriggerFlag(value);
		}
	}

	public override bool isTriggerable () {
		if (bDetectBySelf) {
			return _bTriggerable;
		} else {
			return base.isTriggerable();
		}
	}
}
