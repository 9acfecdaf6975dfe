/*
 * Drives one creature's sprite through combat: undoing a whirl spin, spinning and shrinking around
 * an anchor point, and dying or being resurrected, with the exp, money and kill credit that a
 * death hands out. It also answers state questions such as alive, attackable or controllable,
 * fires bullets, lightning and staggered volleys, and tries skills, magic and potions in a fixed
 * order. Size changes, shape changes, the angel guardian effect and resurrection run as coroutines
 * that wrap their work in becomeInvincible, deactivate and stop, then end with becomeNonInvincible
 * and shouldReactivate. While transformed, dataobj holds the temporary form and orgDataobj the
 * original, and records are credited to orgDataobj when it is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public partial class MonsterSprite : MyObject {
	/// <summary>
	/// Cancels the whirl coroutine and puts the sprite back in its resting pose and display state.
	/// The pose is applied to characterPanel when it exists and to the main sprite object
	/// otherwise.
	/// </summary>
	public void stopWhirl() {
		if(whirlCoroutine != null) {
			StopCoroutine(whirlCoroutine);
			whirlCoroutine = null;
		}
		elapsedWhirlingTime = 0f;
		// Facing is expressed as a 180° turn around the Y axis, so this value goes into Euler's Y
		// argument and clears any Z tilt the whirl left behind.
		float rotateZ = bFaceRight ? 180f : 0f;
		GameObject spriteObj = null;
		if(characterPanel != null) {
			spriteObj = characterPanel;
		}
		else {
			spriteObj = getMainSpriteObject();
		}
		if(spriteObj != null) {
			spriteObj.transform.rotation = Quaternion.Euler(0f, rotateZ, 0f);
			spriteObj.transform.localPosition = new Vector2(0f, 1f);
		}
		activate();
		if(shadow != null) {
			shadow.SetActive(true);
		}
		updateDisplayByEffects();
		updateDisplayByEnemyType();
		enableCollider(false);
		// The exact-type check means subclasses of Player do not get the camera reset.
		if(GetType() == typeof(Player)) {
			Player player = (Player)this;
			player.makeCameraFollow(false);
			player.makeCameraFollow(GameObject.Find("MinimapCamera"));
		}
	}
	
	/// <summary>
	/// The shadow must exist, because unlike stopWhirl there is no null check here. The anchor is
	/// computed once. shrink keeps updating it while the sprite scales.
	/// </summary>
	public void rotate(float speed = 30f) {
		shadow.SetActive(false);
		Vector2 anchorPoint = calculateAnchorPoint();
		MyRotater rotater = gameObject.AddComponent<MyRotater>();
		rotater.speed = speed;
		rotater.anchorPoint = anchorPoint;
	}
	
	/// <summary>
	/// Takes the main sprite's bounds center and moves it 0.4 × scale.y toward the feet, along the
	/// body's current Z tilt. With scale.y = 1 and no tilt, diffX = 0 and diffY = -0.4, so the
	/// anchor sits 0.4 below the center. At 90° of tilt, diffY = 0 and diffX = -0.4 when facing
	/// right or +0.4 when facing left. The result is Vector2.zero when there is no main sprite.
	/// </summary>
	public Vector2 calculateAnchorPoint() {
		Vector2 footPos = getFootPos();
		Vector2 size = getSize();
		float r = transform.rotation.eulerAngles.z;
		float rAng = MyUtils.angle2Radian(r);
		float foot2CenterBound = -0.4f * transform.localScale.y;
		float signedFoot2CenterBound = bFaceRight ? foot2CenterBound : -foot2CenterBound;
		float diffX = signedFoot2CenterBound * Mathf.Sin(rAng);
		float diffY = foot2CenterBound * Mathf.Cos(rAng);
		GameObject mainSpriteObj = getMainSpriteObject();
		if(mainSpriteObj != null) {
			SpriteRenderer mainSprite = mainSpriteObj.GetComponent<SpriteRenderer>();
			Vector3 anchorBoundPos = mainSprite.bounds.center;
			anchorBoundPos.x += diffX;
			anchorBoundPos.y += diffY;
			return anchorBoundPos;
		}
		return Vector2.zero;
	}
	
	public void shrink(float aDuration = 3f) {
		MyShrinker shrinker = gameObject.AddComponent<MyShrinker>();
		shrinker.duration = aDuration;
		// Scaling moves the sprite bounds, so the rotation pivot is recomputed on every shrink
		// step. Without this the sprite would orbit its old center.
		shrinker.onUpdateCB = (scale) => {
			MyRotater rotater = GetComponent<MyRotater>();
			if(rotater != null) {
				rotater.anchorPoint = calculateAnchorPoint();
			}
		};
	}

	public void updateDisplayByEffects() {
		Dictionary<Effect.Type, Effect> effects = dataobj.getEffects();
		foreach(Effect effect in effects.Values) {
			effect.updateOwnerDisplay();
		}
	}
	
	/// <summary>
	/// A full clear empties the effect and icon panels, hides the health bar and resets the
	/// material. A partial clear removes only the first child named "cast magic animation". Both
	/// paths hide the dialogue, bubble, held item and shield, and an invalid object only logs a
	/// warning.
	/// </summary>
	public virtual void removeExtraDisplay(bool bComplete = false) {
		if(isValid) {
			stopHoldingWeaponAnim();
			if(bComplete) {
				stopShine();
				if(effectPanel != null) {
					MyUtils.removeAllChildren(effectPanel);
				}
				if(specialIconsPanel != null) {
					MyUtils.removeAllChildren(specialIconsPanel);
				}
				hideHealthBar(true);
				unRunning();
				resetMaterial();
			}
			else {
				if(effectPanel != null) {
					foreach(Transform ts in effectPanel.transform) {
						if(string.Compare("cast magic animation", ts.name) == 0) {
							Destroy(ts.gameObject);
							break;
						}
					}
				}
			}
			hideDialogue();
			hideThinkingBubble();
			hideHoldingItem();
			hideMagicalShield();
		}
		else {
			logWarning("the object or transform is null!!!");
		}
	}

	/// <summary>
	/// Magic cooldowns are wiped only for a living reset, so a creature that dies keeps its
	/// cooldown map.
	/// </summary>
	public void resetForAdventure(bool bDead = false) {
		dataobj.resetForAdventure(bDead);
		if(!bDead) {
			magicCdDic = new Dictionary<int, float>();
		}
	}
	
	public void resetDeadElapsedTime() {
		deadElaspedTime = 0f;
	}

	public bool isAbleToGainExp() {
		return isAlive() && dataobj.bCustomer && dataobj.isMonster(true) && !bFake;
	}

	/// <summary>
	/// Splits the totals equally among the eligible members using integer division, and any
	/// remainder is dropped. For example, 10 exp shared by 3 members gives each 3, and 1 is lost.
	/// hasExpLimit becomes true when any eligible member is below the level limit, and it is passed
	/// on as bSaveNonUsedExp. The return value adds up each share for which increaseExp reported
	/// nothing gained.
	/// </summary>
	private int shareExpMoneyToCompanions(List<MonsterSprite> list, int totalExp, int totalMoney) {
		int expLeft = 0;
		if(list != null) {
			int count = 0;
			bool hasExpLimit = false;
			foreach(MonsterSprite ms in list) {
				if(ms.isAbleToGainExp()) {
					count ++;
					if(!ms.dataobj.isLevelExceed()) {
						hasExpLimit = true;
					}
				}
			}
			if(count > 0) {
				int exp = totalExp / count;
				int money = totalMoney / count;
				foreach(MonsterSprite ms in list) {
					if(ms.isAbleToGainExp()) {
						int leftExp = ms.increaseExp(exp, hasExpLimit);
						ms.increaseMoney(money);
						if(leftExp == 0) {
							expLeft += exp;
						}
					}
				}
			}
		}
		return expLeft;
	}
	
	/// <summary>
	/// Returns false when a resurrection has been scheduled and true when the death is final.
	/// StopAllCoroutines runs before resurrect starts its own coroutine, so the revival is not
	/// cancelled.
	/// </summary>
	public virtual bool checkDead(MonsterSprite killer) {
		stop();
		StopAllCoroutines();
		becomeNonInvincible(false);
		resetForAdventure(true);
		restoreSprites();
		hideMoneyEyes();
		if(bSummoned) {
			removeSelf(1);
		}
		else {
			die(true);
		}
		List<MonsterSprite> followers = getFriendlyTargets(true, false);
		// Summoned creatures that belong to this one are removed along with it.
		foreach(MonsterSprite follower in followers) {
			if(follower.isValid && follower.bSummoned && follower.summoner == this) {
				follower.stop();
				follower.removeSelf(1);
			}
		}
		int restoreHP = 0;
		// Because of the else-if, a creature with AngelBless never falls back to a White potion,
		// even when its chance roll fails.
		if(dataobj.hasSkill(Skill.Type.AngelBless)) {
			int successRate = dataobj.skill.effectPoints;
			if(MyUtils.chance(successRate)) {
				dataobj.bWillResurrect = true;
				restoreHP = dataobj.maxHp;
			}
		}
		else if(dataobj.workingPotion != null && dataobj.workingPotion.type == Potion.Type.White) {
			dataobj.bWillResurrect = true;
			restoreHP = dataobj.workingPotion.hp;
		}
		// Moving the flag from bWillResurrect to bWaitingResurrect lets isAlive(true) treat the
		// body as alive until processResurrectRoutine clears it.
		if(dataobj.bWillResurrect) {
			dataobj.bWillResurrect = false;
			dataobj.bWaitingResurrect = true;
			resurrect(restoreHP, 2f);
			return false;
		}
		else {
			resetDeadElapsedTime();
			// start remove self process!!!
			if(dataobj.isHuman(false)) {
				startAutoDestroyRoutine();
			}
			if(dataobj.workingPotion != null) {
				dataobj.workingPotion.removeEffectWithMonster(1f);
				dataobj.workingPotion = null;
			}
			// check if there is a aftermath to be taken after this enemy has been killed
			if(bEnemy) {
				if(dataobj.enemyType == Monster.EnemyType.Bomber) {
					createBomb(1f, 0f);
				}
			}
			// Kills made by a summoned creature are credited to its summoner.
			MonsterSprite realKiller = killer;
			if(killer != null && killer.summoner != null) {
				realKiller = killer.summoner;
			}
			// save the information of killer and victim
			if(realKiller != null && realKiller.dataobj.isMonster(true)) {
				realKiller.dataobj.onKillEnemy(dataobj);
				if(adventureScene != null) {
					if(realKiller.orgDataobj != null) {
						TempData.instance.increaseMonsterKillCount(realKiller.orgDataobj, 1);
					} else {
						TempData.instance.increaseMonsterKillCount(realKiller.dataobj, 1);
					}
				}
			}
			// With totalExp 100, 30 exp and all the money go to the allies from getMonstersCB,
			// which leaves 70 exp and 0 money. The 70 is then split by damage share in hurtDic. If
			// A dealt 60 and B dealt 40, A gets RoundToInt(42) = 42 and B gets 28.
			if(hurtDic != null) {
				int totalExp = dataobj.calculateDeadExp();
				int totalMoney = dataobj.getDeadReward();
				int expLeft = 0;
				// reserve 30% of exp and all money for the companions
				int killerExp = Mathf.RoundToInt(totalExp * 0.3f);
				int killerMoney = totalMoney;
				totalExp -= killerExp;
				totalMoney -= killerMoney;
				
				// share them with the companions
				List<MonsterSprite> allies = getMonstersCB();
				expLeft = shareExpMoneyToCompanions(allies, killerExp, killerMoney);
				
				// share exp with the attackers
				int totalHurt = 0;
				foreach(KeyValuePair<MonsterSprite, int> pair in hurtDic) {
					int val = pair.Value;
					totalHurt += val;
				}
				// When no damage was recorded, the damage split is skipped and those 70 exp are
				// not handed out.
				if(totalHurt > 0) {
					bool hasExpLimit = false;
					foreach(MonsterSprite ms in allies) {
						if(ms.isAbleToGainExp() && !ms.dataobj.isLevelExceed()) {
							hasExpLimit = true;
							break;
						}
					}
					// Every entry in hurtDic receives its share. increaseExp itself passes over
					// creatures that are neither monsters nor the player.
					foreach(KeyValuePair<MonsterSprite, int> pair in hurtDic) {
						MonsterSprite ms = pair.Key;
						int val = pair.Value;
						float percent = (float)val / (float)totalHurt;
						int exp = Mathf.RoundToInt(totalExp * percent);
						// save and calculate the leftover exp
						int leftExp = ms.increaseExp(exp, hasExpLimit);
						if(leftExp == 0) {
							expLeft += exp;
						}
					}
				}
				
				// share the remained exp with all allies (to avoid nobody gets this exp)
				List<MonsterSprite> recipients = new List<MonsterSprite>();
				foreach(MonsterSprite ms in allies) {
					if(ms.isAbleToGainExp() && !ms.dataobj.isLevelExceed()) {
						recipients.Add(ms);
					}
				}
				// Only half of the exp that nobody could take is passed on, and only to allies
				// still below the level limit. For example, 28 left over gives 14.
				int remainderExp = Mathf.RoundToInt(expLeft * 0.5f);
				shareExpMoneyToCompanions(recipients, remainderExp, 0);
			}
			
			if(dataobj.isHuman(false)) {
				GameData.instance.unlockCreatureType(dataobj.type);
			}
			if(adventureScene != null && !bFake && dataobj.isBoss(false)) {
				if(!bSkipStory) {
					adventureScene.showStoryByBoss(dataobj.type, true);
				}
				else if(MyUtils.randomInt(100) < 20) {
					List<Item> randItemList = dataobj.getAllWeaponAndArmors();
					int r = MyUtils.randomInt(randItemList.Count);
					Item item = randItemList[r];
					dropItem(item, true);
				}
			}
			dataobj.onDead();
			// The death callback runs after a short delay rather than inside this call.
			delayProcess(0.03f, () => {
				if(onDeadCB != null) {
					onDeadCB(this);
				}
			});
			return true;
		}
	}
	
	/// <summary>
	/// The flying number appears only when the data layer reports that hp actually changed.
	/// </summary>
	public bool increaseHp(int val) {
		if(dataobj.increaseHp(val)) {
			showFlyingRestoredHp(val);
			return true;
		}
		return false;
	}
	
	public int decreaseHp(int val) {
		return dataobj.decreaseHp(val);
	}
	
	public bool increaseMp(int val) {
		if(dataobj.increaseMp(val)) {
			showFlyingRestoredMp(val);
			return true;
		}
		return false;
	}

	public void increaseMoney(int val) {
		if(val > 0 && dataobj.isMonster(true)) {
			int addedVal = dataobj.increaseMoney(val);
		}
	}

	/// <summary>
	/// While transformed, earned exp is recorded under the original form.
	/// </summary>
	private void saveMonsterEarnedExpRecord(int exp) {
		if(orgDataobj != null) {
			TempData.instance.increaseMonsterEarnedExp(orgDataobj, exp);
		} else {
			TempData.instance.increaseMonsterEarnedExp(dataobj, exp);
		}
	}
	
	/// <summary>
	/// Returns the exp the data layer actually added, and callers read 0 as "nothing gained, counts
	/// as leftover". It is always 0 during a hero challenge. When the creature cannot gain more exp
	/// and bSaveNonUsedExp is set in an adventure, half is still recorded, so 15 becomes
	/// RoundToInt(7.5) = 8.
	/// </summary>
	public virtual int increaseExp(int val, bool bSaveNonUsedExp = false) {
		if(adventureScene != null && adventureScene.isChallengeHero()) {
			return 0;
		}
		// player and monster need exp, employee and customer need money
		if(val > 0) {
			if(dataobj.isMonster(true) || dataobj.isPlayer()) {
				int addedExp = dataobj.increaseExp(val);
				if(addedExp > 0) {
					Vector2 headPos = getHeadPos();
					if(adventureScene != null) {
						saveMonsterEarnedExpRecord(addedExp);
					}
					else if(gameScene != null) {
						myScene.showFlyingGainedExp(addedExp, headPos);
					}
				}
				else {
					// the user's exp is full, save the user worked expense
					if(adventureScene != null && bSaveNonUsedExp) {
						// monster gain exp on the map (outside of the monster shop or training centre)
						// so deduct a portion of them (save half)
						int finalVal = Mathf.RoundToInt(val * 0.5f);
						saveMonsterEarnedExpRecord(finalVal);
					}
				}
				// The level-up check uses a strict hp > 0, so a body waiting to be resurrected
				// does not level up.
				if(isAlive(false)) {
					checkLevelUp();
				}
				return addedExp;
			}
		} 
		return 0;
	}
	
	/// <summary>
	/// The data object decides whether a level is gained. levelUp only plays the feedback.
	/// </summary>
	protected bool checkLevelUp() {
		if(dataobj.levelUp()) {
			levelUp();
			return true;
		}
		return false;
	}
	
	public virtual void levelUp() {
		log("level up!!!");
		stop();
		hideHealthBar(false);
		playSoundEffect("level_up", false);
		Vector2 pos = getHigherHeadPos();
		myScene.showFlyingLevelUp(pos);
		playLevelUpAnim();
	}

	/// <summary>
	/// Looks at enemies within 6 units, keeps the attackable ones, and picks the closest. The
	/// result is null when this sprite is not valid.
	/// </summary>
	protected MonsterSprite detectEnemy() {
		MonsterSprite enemySprite = null;
		if(isValid) {
			List<MonsterSprite> enemies = getHostileTargetsWithin(6f, true);
			List<MonsterSprite> attackableEnemies = getTargetsAttackableFromList(enemies);
			enemySprite = getClosestTargetFromList(attackableEnemies);
		}
		return enemySprite;
	}

	#region properties

	public bool isProcessingSpecialAction {
		get {
			return bWillCharge || bBombing || bPoisoning || bCallingFire || bCallingNeedle;
		}
	}

	public bool isInvisible {
		get {
			return dataobj.hasEffect(Effect.Type.Invisible);
		}
	}

	public bool isFrozen {
		get {
			return dataobj.hasEffect(Effect.Type.Frozen);
		}
	}

	/// <summary>
	/// Needs a valid, active and living sprite that is not invincible, invisible or frozen.
	/// </summary>
	public bool isAttackable {
		get {
			if(isValid && gameObject.activeInHierarchy && isAlive()) {
				if(bInvincible || isInvisible || isFrozen) {
					return false;
				}
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Allies are never actionable here, whatever their other flags say.
	/// </summary>
	public virtual bool isActionable {
		get {
			return gameObject.activeInHierarchy && isAlive() && bActive && !bThinking && !bAlly;
		}
	}

	public virtual bool isMovable {
		get {
			if(dataobj.hasEffect(Effect.Type.Stunned) || isFrozen) {
				return false;
			}
			return true;
		}
	}

	#endregion

	public bool isCustomer() {
		return dataobj != null && dataobj.bCustomer;
	}
	
	public virtual bool isBusy() {
		if(employee != null) {
			return employee.isBusy();
		}
		return false;
	}
	
	public void resetControllingFlag() {
		bControlling = false;
	}
	
	public bool isControlling() {
		return bControlling;
	}
	
	public virtual bool isControllable() {
		if(dataobj.isMonster(true) && isActionable && isMovable && !bFake && !dataobj.hasEffect(Effect.Type.Fear) && !dataobj.hasEffect(Effect.Type.Taunt)) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// With bCheckResurrect set, a dead body that is waiting to revive still counts as alive. A
	/// null dataobj counts as not alive.
	/// </summary>
	public bool isAlive(bool bCheckResurrect = false) {
		if(dataobj != null) {
			if(bCheckResurrect) {
				return dataobj.hp > 0 || dataobj.bWaitingResurrect;
			}
			return dataobj.hp > 0;
		}
		return false;
	}
	
	/// <summary>
	/// The check can trigger either way. With maxHp 200 and hp 50, hp is at 25% and the check is
	/// true. With maxHp 50 and hp 29, the absolute check (under 30) makes it true.
	/// </summary>
	public bool isDangerous() {
		if(isHpLower(0.3f) || dataobj.hp < 30) {
			return true;
		}
		return false;
	}
	
	public bool isHpLower(float percent) {
		float hpPercent = (float)dataobj.hp / (float)dataobj.maxHp;
		if(hpPercent < percent) {
			return true;
		}
		return false;
	}
	
	public bool isMpLower(float percent) {
		float mpPercent = (float)dataobj.mp / (float)dataobj.maxMp;
		if(mpPercent < percent) {
			return true;
		}
		return false;
	}
	
	public virtual bool isEmployee() {
		return dataobj != null && dataobj.bEmployee && employee != null;
	}
	
	public virtual bool isPlayer() {
		return dataobj.isPlayer();
	}
	
	public Employee getEmployeeData() {
		if(isEmployee()) {
			return employee.dataobj;
		}
		return null;
	}

	/// <summary>
	/// Shots start at the weapon sprite if one is given and at the hand otherwise. Staves use an
	/// extra offset. Arrow-like bullets aim DEFAULT_WALK_INTERVAL short of the target, toward the
	/// shooter. Damage is applied only when the bullet reports a hit. The method returns null when
	/// the target is missing or cannot be attacked.
	/// </summary>
	public Bullet shootBullet(Bullet.Type btype, MonsterSprite target, WeaponSprite ws = null, bool bPlaySoundEffect = true) {
		if(target != null && target.isAttackable) {
			Vector2 startPos = ws != null ? (Vector2)ws.transform.position : getHandPos();
			Vector2 destPos = target.getHitPos();
			if(dataobj.weapon != null && dataobj.weapon.isStaff) {
				startPos.x += bFaceRight ? 0.19f : -0.19f;
				startPos.y += 0.21f;
			}
			// apply some fix data for arrow start pos and target pos
			if(btype == Bullet.Type.Arrow || btype == Bullet.Type.Crossbow_Arrow || btype == Bullet.Type.Fireball || btype == Bullet.Type.IceArrow) {
				float fix = DEFAULT_WALK_INTERVAL;
				destPos.x += destPos.x < startPos.x ? fix : -fix;
			}
			Bullet bullet = Bullet.getInstance(btype, startPos, destPos, gameObject, target, (aBullet) => {
				if(aBullet.target != null) {
					attemptHurtTarget(aBullet.target);
				}
			});
			if(bullet != null && bPlaySoundEffect) {
				bullet.playSoundEffect();
			}
			return bullet;
		}
		return null;
	}
	
	/// <summary>
	/// Lightning starts at the weapon tip when a weapon sprite is given. Damage is applied at once,
	/// not when the animation ends.
	/// </summary>
	public void castLightning(MonsterSprite target, WeaponSprite ws = null) {
		if(target != null && target.isAttackable) {
			Vector2 startPos = getHandPos();
			
			if(ws != null) {
				startPos = ws.transform.position;
				startPos.x += bFaceRight ? 0.16f : -0.16f;
				startPos.y += 0.18f;
			}
			
			Vector2 destPos = target.getHitPos();
			if(adventureScene != null) {
				adventureScene.magicSystem.playLightningAnim(startPos, destPos);
			}
			else if(arenaScene != null) {
				arenaScene.magicSystem.playLightningAnim(startPos, destPos);
			}
			playSoundEffect("attack_lightning", false);
			attemptHurtTarget(target, null, false);
		}
	}
	
	/// <summary>
	/// Shot i waits i × PERIOD_CALL_INTERVAL, so the first shot fires without delay.
	/// </summary>
	public void shootMultiple(int count, int targetNum, int tmpAttackRange) {
		for(int i = 0; i < count; i ++) {
			float delayTime = i * PERIOD_CALL_INTERVAL;
			StartCoroutine(delayShoot(targetNum, delayTime, tmpAttackRange));
		}
	}
	
	/// <summary>
	/// The enemy list is copied and shuffled before the wait, and each target's validity is checked
	/// again afterwards. The weapon's attackRange is overridden only for this volley. Because no
	/// yield happens between the override and the restore, the original range is always put back in
	/// the same frame.
	/// </summary>
	IEnumerator delayShoot(int targetNum, float delayTime, int tmpAttackRange) {
		List<MonsterSprite> enemies = getHostileTargets();
		List<MonsterSprite> tmpList = new List<MonsterSprite>(enemies);
		MyUtils.shuffle<MonsterSprite>(tmpList);
		take();
		WeaponSprite ws = createHoldingWeapon(dataobj.weapon);
		if(ws != null) {
			yield return new WaitForSeconds(delayTime);
			Weapon wep = (Weapon)ws.dataobj;
			int orgAttackRange = wep.attackRange;
			wep.attackRange = tmpAttackRange;
			int count = 0;
			foreach(MonsterSprite ms in tmpList) {
				if(ms.isValid && ms.isAttackable) {
					// Only the first target turns the shooter and gets true as the second shoot
					// argument.
					if(count == 0) {
						face(ms);
					}
					ws.shoot(ms, count == 0);
					count ++;
					if(count >= targetNum) {
						break;
					}
				}
			}
			wep.attackRange = orgAttackRange;
		}
	}
	
	/// <summary>
	/// Summoned creatures never use skills. Unless bSkipCheckCondition is set, at least one
	/// attackable enemy within 6 units is required. A skill with no animation of its own gets the
	/// generic cast pose.
	/// </summary>
	public bool attemptPerformSkill(bool bSkipCheckCoolDown = false, bool bSkipCheckCondition = false) {
		if(!dataobj.isSummonedCreature() && dataobj.skill != null) {
			if(dataobj.skill.isAbleToPerform() || bSkipCheckCoolDown) {
				List<MonsterSprite> friendlies = getFriendlyTargetsWithin(6f, false, true);
				
				List<MonsterSprite> enemies = getHostileTargetsWithin(6f, true);
				enemies = getTargetsAttackableFromList(enemies);
				if(enemies.Count > 0 || bSkipCheckCondition) {
					if(dataobj.skill.perform(this, friendlies, enemies)) {
						if(!dataobj.skill.isHasOwnAnimation()) {
							stop();
							takeAndIdle(1.5f);
							playCastMagicAnimation(DEFAULT_WALK_INTERVAL);
						}
						return true;
					}
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Tries potions in a fixed priority and stops at the first successful drink: resurrect,
	/// healing, revive, mana, then power-up and defence-up. The potions that need an enemy only
	/// apply while targetEnemy is set.
	/// </summary>
	private bool attemptDrinkPotion() {
		bool ret = false;
		if(!ret && !dataobj.bWillResurrect && targetEnemy != null) {
			Potion potionObj = findResurrectPotion();
			
			if(potionObj != null) {
				ret = drink(potionObj);
			}
		}
		
		if(!ret && isDangerous()) {
			Potion potionObj = findHealingPotion();
			
			if(potionObj != null) {
				ret = drink(potionObj);
			}
		}
		
		if(!ret && isHpLower(PROCESS_ACTION_IN_SHOP_DELAY)) {
			Potion potionObj = findRevivePotion();
			
			if(potionObj != null) {
				ret = drink(potionObj);
			}
		}
		
		if(!ret && isMpLower(PROCESS_ACTION_IN_SHOP_DELAY)) {
			Potion potionObj = findManaPotion();
			
			if(potionObj != null) {
				ret = drink(potionObj);
			}
		}
		
		if(!ret && targetEnemy != null) {
			Potion potionObj = findPowerUpPotion();
			
			if(potionObj != null) {
				ret = drink(potionObj);
			}
		}

		if(!ret && targetEnemy != null) {
			Potion potionObj = findDefenceUpPotion();
			
			if(potionObj != null) {
				ret = drink(potionObj);
			}
		}
		
		return ret;
	}
	
	/// <summary>
	/// Magic needs a level above 0. When both scenes exist, the arena's magic system overrides the
	/// adventure one. On success the cooldown is set, and a monster gains exp scaled by the spell's
	/// mana cost factor.
	/// </summary>
	public bool attemptCastMagic(Magic.Type type, MonsterSprite target = null, bool bSkipCheckCoolDown = false) {
		if(type != Magic.Type.Unknown && !dataobj.isSummonedCreature()) {
			if(bSkipCheckCoolDown || isAbleToCastMagic(type)) {
				int magicLv = dataobj.getMagicLevel(type);
				if(magicLv > 0) {
					Magic magicObj = Magic.getInstance(type, magicLv);
					if(adventureScene != null) {
						magicObj.magicSystem = adventureScene.magicSystem;
					}
					if(arenaScene != null) {
						magicObj.magicSystem = arenaScene.magicSystem;
					}
					if(magicObj.perform(this, target)) {
						setMagicCD(type, magicObj.cooldown);
						takeAndIdle(1.5f);
						playCastMagicAnimation(DEFAULT_WALK_INTERVAL);
						if(dataobj.isMonster(true)) {
							// gain exp by casting magic
							float manaCostFactor = magicObj.getManaCostFactor();
							int exp = dataobj.calculateCastMagicExp(manaCostFactor);
							increaseExp(exp);
						}
						return true;
					}
				}
				else {
					logWarning("the magic: " + type + " level is 0!");
				}
			}
		}
		return false;
	}

	#region change monster size

	public void becomeGiant(int duration, float delay = 1f) {
		// Only the giant change applies an effect. becomeTiny only scales.
		affectEffect(Effect.Type.Giant, duration);
		StartCoroutine(processChangeSizeRoutine(1.5f, delay));
	}

	public void becomeTiny(int duration, float delay = 1f) {
		StartCoroutine(processChangeSizeRoutine(0.5f, delay));
	}

	public void restoreNormalSize(float delay = 1f) {
		// A dead creature is resized at once, with no delay.
		if(!isAlive(false)) {
			delay = 0f;
		}
		StartCoroutine(processChangeSizeRoutine(1f, delay));
	}

	/// <summary>
	/// Scales in 11 steps of 1/11 s each. diff = (target − current) / 6. Even steps move (i/2+1) ×
	/// diff and odd steps half that, which gives a wobble. From 1 to 1.5 the steps go 1.083, 1.042,
	/// 1.167, 1.083 … and end at exactly 1.5 on step 10.
	/// </summary>
	public IEnumerator processChangeSizeRoutine(float sizeFactor, float delay = 1f) {
		yield return new WaitForSeconds(delay);
		if(isValid) {
			becomeInvincible(false);
			deactivate();
			stop();
			int shakeCount = 11;
			Vector2 currPos = getFootPos();
			float displayFactor = transform.localScale.x / 1f;
			float diff = (sizeFactor - displayFactor) / (shakeCount / 2 + 1);
			float duration = 1f / shakeCount;
			for(int i = 0; i < shakeCount; i ++) {
				float f = displayFactor + (i / 2 + 1) * diff * (i % 2 == 0 ? 1f : 0.5f);
				float scale = 1f * f;
				transform.localScale = new Vector2(scale, scale);
				// refix my position
				Vector2 footPos = getFootPos();
				float diffY = footPos.y - currPos.y;
				Vector3 pos = transform.position;
				pos.y -= diffY;
				transform.position = pos;
		
				yield return new WaitForSeconds(duration);
			}
			if(isAlive(false)) {
				stand(true);
			}
			else {
				die(true);
			}
			initAnimator();
			initSortingOrder();
			becomeNonInvincible(false);
			shouldReactivate();
		}
	}

	#endregion
	#region change monster shape

	public void changeShape() {
		bTransform = true;
		StartCoroutine(processChangeShapeRoutine());
	}

	/// <summary>
	/// Works only once: a non-null orgDataobj marks the creature as already transformed. orgDataobj
	/// is set before the 0.5 s smoke wait, so a second call made during the smoke already takes the
	/// warning branch.
	/// </summary>
	public IEnumerator processChangeShapeRoutine(float delay = 1f) {
		if(orgDataobj == null) {
			yield return new WaitForSeconds(delay);
			becomeInvincible(false);
			deactivate();
			stop();
			orgDataobj = dataobj;
			playSmokeAnimation();
			yield return new WaitForSeconds(0.5f);
			// Humans and the Angel become GhostSoldier. Every other type becomes SkeletonSoldier.
			Monster.Type newType = (orgDataobj.isHuman(false) || orgDataobj.type == Monster.Type.Angel) ? Monster.Type.GhostSoldier : Monster.Type.SkeletonSoldier;
			dataobj = new Monster();
			dataobj.initWithType(newType);
			dataobj.assignLevel(orgDataobj.level);
			dataobj.workingPotion = orgDataobj.workingPotion;
			GameData.instance.unlockCreatureType(newType);
			// hp and mp carry over as proportions. For example, 30 of 120 hp (25%) becomes 50 of a
			// new 200 maxHp.
			float hpPercent = (float)orgDataobj.hp / (float)orgDataobj.maxHp;
			float mpPercent = (float)orgDataobj.mp / (float)orgDataobj.maxMp;
			dataobj.hp = Mathf.RoundToInt(dataobj.maxHp * hpPercent);
			dataobj.mp = Mathf.RoundToInt(dataobj.maxMp * mpPercent);
			restoreSprites();
			if(isAlive(false)) {
				stand(true);
			}
			else {
				die(true);
			}
			initAnimator();
			initSortingOrder();
			if(onTransformCB != null) {
				onTransformCB(this);
			}
			yield return new WaitForSeconds(1f);
			becomeNonInvincible(false);
			shouldReactivate();
		}
		else {
			logWarning("the monster has already been changed shape...");
		}
	}
	
	public void restoreShape(float delay = 1f) {
		bTransform = false;
		if(!isAlive(false)) {
			delay = 0f;
		}
		StartCoroutine(processRestoreShapeRoutine(delay));
	}

	public IEnumerator processRestoreShapeRoutine(float delay = 1f) {
		if(orgDataobj != null) {
			yield return new WaitForSeconds(delay);
			becomeInvincible(false);
			deactivate();
			stop();
			// Carries the current proportions back to the original form. For example, 100 of 200
			// hp becomes 60 of the original 120. Clearing orgDataobj makes exp and kill records go
			// to dataobj again.
			float hpPercent = (float)dataobj.hp / (float)dataobj.maxHp;
			float mpPercent = (float)dataobj.mp / (float)dataobj.maxMp;
			orgDataobj.hp = Mathf.RoundToInt(orgDataobj.maxHp * hpPercent);
			orgDataobj.mp = Mathf.RoundToInt(orgDataobj.maxMp * mpPercent);
			dataobj = orgDataobj;
			orgDataobj = null;
			playSmokeAnimation();
			restoreSprites();
			if(isAlive(false)) {
				stand(true);
			}
			else {
				die(true);
			}
			initAnimator();
			initSortingOrder();
			if(onTransformCB != null) {
				onTransformCB(this);
			}
			yield return new WaitForSeconds(1f);
			becomeNonInvincible(false);
			shouldReactivate();
		}
		else {
			logWarning("the monster has not been changed shape yet...");
		}
	}

	public void playAngelGuardianAnim() {
		StartCoroutine(processAngelGaurdianRoutine());
	}

	/// <summary>
	/// The wings sit four sorting orders below the creature, so they are drawn behind it.
	/// </summary>
	private IEnumerator processAngelGaurdianRoutine(float delay = 1f) {
		yield return new WaitForSeconds(delay);
		becomeInvincible(false);
		deactivate();
		stop();
		Sprite spr = MyUtils.getSpriteFromSheet("angel_wings", "main_atlas");
		Vector2 pos = getBodyPos();
		FlyingSprite fs = myScene.showFlyingSprite(spr, pos, 1f, false, true);
		if(fs != null) {
			int orgSortOrder = getSortingOrder();
			int newSortOrder = orgSortOrder - 4;
			MyUtils.setSortingOrder(fs.gameObject, newSortOrder);
		}
		playSoundEffect("angel_guardian", false);
		
		// wait for revive dash to finish
		yield return new WaitForSeconds(1f);
		becomeNonInvincible(false);
		shouldReactivate();
	}

	#endregion
	
	/// <summary>
	/// Stops the auto-destroy that checkDead starts for humans, so the body is not removed before
	/// it revives.
	/// </summary>
	public void resurrect(int restoreHP, float delay = 2f) {
		stopAutoDestroyRoutine();
		StartCoroutine(processResurrectRoutine(restoreHP, delay));
	}
	
	/// <summary>
	/// bWaitingResurrect is cleared even when the sprite is no longer valid. hp is set after
	/// restoreAttributesAndCondition, so restoreHP is the value that remains.
	/// </summary>
	private IEnumerator processResurrectRoutine(int restoreHP, float delay) {
		yield return new WaitForSeconds(delay);
		dataobj.bWaitingResurrect = false;
		if(restoreHP == 0) {
			logWarning("restoreHP is zero!");
		}
		if(isValid) {
			becomeInvincible(false);
			deactivate();
			stop();
			hideHealthBar(false);
			dataobj.restoreAttributesAndCondition(false);
			dataobj.hp = restoreHP;
			playResurrectAnimation();
			yield return new WaitForSeconds(0.3f);
			stand(true);
			initSortingOrder();
			updateDisplayByEnemyType();
			// wait for revive dash to finish
			yield return new WaitForSeconds(1f);
			becomeNonInvincible(false);
			shouldReactivate();
		}
	}
	
	/// <summary>
	/// Loads and spawns the prefab on every call, under the effect layer of whichever scene is
	/// active, 0.97 above the creature. With bAutoDestroy false, the auto-destroy component is
	/// removed, and the caller must destroy the returned object. The method returns null when the
	/// prefab cannot be loaded.
	/// </summary>
	public GameObject playResurrectAnimation(bool bPlaySoundEffect = true, bool bAutoDestroy = true) {
		GameObject prefab = Resources.Load("Prefabs/anim_resurrect_prefab", typeof(GameObject)) as GameObject;
		if(prefab != null) {
			GameObject anim = Instantiate(prefab);
			Transform parent = null;
			if(adventureScene != null) {
				parent = adventureScene.getEffectLayer();
			}
			else if(arenaScene != null) {
				parent = arenaScene.getEffectLayer();
			}
			anim.transform.SetParent(parent);
			anim.name = "Resurrect Animation";
			Vector3 pos = transform.position;
			pos.y += 0.97f;
			anim.transform.position = pos;
			// set depth for the animation prefab instance
			int depth = getSortingOrder() - SORTING_ORDER_OFFSET_DEAD + 100;
			MyUtils.setSortingOrder(anim, depth);
			if(bPlaySoundEffect) {
				SoundManager.play("resurrect", 0f, false);
			}
			if(!bAutoDestroy) {
				AnimationAutoDestroy aad = anim.GetComponent<AnimationAutoDestroy>();
				if(aad != null) {
					Destroy(aad);
				}
			}
			return anim;
		}
		logWarning("cannot get the prefab data!");
		return null;
	}
}
