using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class encapsulates common properties and utility functions for monster and player.
/// </summary>
public partial class MonsterSprite : MyObject {

	public enum AnimStatus {
		Stand,
		Idle,
		Walk,
		Take,
		Dead,
	};

	public enum Emotion {
		Happy,
		Talking,
		Surprise,
		Disappoint,
		Angry,
	};

	public enum Sign {
		VIP,
		Richman,
		Employee,
	};

	/// <summary>
	/// The callback delegate for getting the monsters.
	/// </summary>
	public delegate List<MonsterSprite> GetMonstersDelagte();

	/// <summary>
	/// Plays the power up animation.
	/// </summary>
	public void playPowerUpAnimation() {
		GameObject prefab = Resources.Load("Prefabs/anim_power_up_prefab", 
		                                   typeof(GameObject)) as GameObject;
		if(prefab != null) {
			GameObject go = Instantiate(prefab) as GameObject;
			Transform trans = null;
			if(adventureScene != null) {
				trans = adventureScene.getEffectLayer();
			} else if(arenaScene != null) {
				trans = arenaScene.getEffectLayer();
			}
			// If neither scene is set, trans is null and SetParent(null) places the animation at
			// the scene root.
			go.transform.SetParent(trans);
			go.name = "Power Up Animation";
			Vector3 vecPos = transform.position;
			// The animation is placed 0.97 units above this object's transform position.
			vecPos.y += 0.97f;
			go.transform.position = vecPos;
			int sortingOrder = getSortingOrder();
			// Drawn 5 above the sprite so the animation appears in front of it.
			MyUtils.setSortingOrder(go, sortingOrder + 5);
			
			SoundManager.play("power_up", 0f, false);

		} else {
			logWarning("cannot get the prefab data!");
		}
	}

	/// <summary>
	/// Summons the ghosts. This function is used by enchanter monster mainly.
	/// </summary>
	/// <returns>The ghosts.</returns>
	public List<MonsterSprite> summonGhosts() {
		if(adventureScene != null) {
			int duration = 20;
			List <MonsterSprite> hostiles = getHostileTargets();
			List <MonsterSprite> attackables = new List<MonsterSprite>();
			foreach(MonsterSprite one in hostiles) {
				if(one.isAlive(false) && !one.bFake && !one.bSummoned && !one.bTransform) {
					attackables.Add(one);
					// At most two hostiles are collected, in list order. Dead, fake, summoned and
					// transformed ones are skipped, so the list may hold zero or one.
					if(attackables.Count >= 2) {
						break;
					}
				}
			}
			return adventureScene.createGhosts(this, attackables, duration, true);
		}
		// Returns null outside the adventure scene, including the arena.
		return null;
	}

	/// <summary>
	/// Creates the tornado.
	/// </summary>
	/// <param name="target">Target.</param>
	/// <param name="damage">Damage.</param>
	/// <param name="duration">Duration.</param>
	public void createTornado(MonsterSprite target, int damage, float duration){
		if(adventureScene != null) {
			Vector2 fPos = getFootPos();
			Tornado tornado = adventureScene.createTornado(fPos);
			// The trigger type is set to the opposite side of the caster, so the tornado hits only
			// the caster's opponents.
			tornado.triggerType = bEnemy ? // triggered by the caster's opponents
				TriggerableObject.TriggerType.Monster : 
					TriggerableObject.TriggerType.Human;
			
			tornado.bShouldMoveRandom = false;
			tornado.lifeTime = duration;
			tornado.setSpeed(5f);
			tornado.assignDamage(damage);
			// When the tornado cannot move, it is redirected to a random friend of target (target
			// itself excluded). If there is none, it only logs.
			tornado.onCantMoveCB = ((NatureObject nobj) => {
				List<MonsterSprite> friends = target.getFriendlyTargets(true);
				if(friends.Count > 0) {
					int idx = MyUtils.randomInt(friends.Count);
					MonsterSprite one = friends[idx];
					tornado.moveTo(one);
				} else {
					logWarning("cannot find the other target!");
				}
			});
			
			// With a null target the tornado is created but given no destination.
			if(target != null) {
				tornado.moveTo(target);
			}
		}
	}

	/// <summary>
	/// Casts the ghosts. This function is used by enchanter monster mainly.
	/// </summary>
	/// <returns>The ghosts.</returns>
	/// <param name="count">Count.</param>
	/// <param name="hpFactor">Hp factor.</param>
	/// <param name="duration">Duration.</param>
	public List<MonsterSprite> castGhosts(int count, float hpFactor, int duration) {
		List<MonsterSprite> ref1 = new List<MonsterSprite>();
		for(int i = 0; i < count; i++) {
			// The same caster is added count times, so each ghost is made from this monster. A
			// count of zero or less gives an empty list.
			ref1.Add(this);
		}
		if(adventureScene != null) {
			return adventureScene.createGhosts(this, ref1, duration, false);
		}
		return null;
	}

	/// <summary>
	/// Creates the illusions. This function is used by illusion monster mainly.
	/// </summary>
	/// <returns>The illusions.</returns>
	/// <param name="count">Count.</param>
	/// <param name="hpFactor">Hp factor.</param>
	/// <param name="duration">Duration.</param>
	public List<MonsterSprite> createIllusions(int count, float hpFactor, int duration) {
		if(adventureScene != null) {
			return adventureScene.createIllusions(this, count, hpFactor, duration);
		} else if(arenaScene != null) {
			return arenaScene.createIllusions(this, count, hpFactor, duration);
		}
		// Returns null when neither scene is set.
		return null;
	}

	/// <summary>
	/// Saves the position in shop. This position is used for organizing the monsters 
	/// during return back to the shop after a challenge.
	/// </summary>
	public void savePositionInShop() {
		// Only saves when the data object exists. The position is kept in dataobj so it outlives
		// this sprite.
		if(isValid && dataobj != null) {
			dataobj.shopPosition = transform.position;
		}
	}

	/// <summary>
	/// Loads the position in shop.
	/// </summary>
	public virtual void loadPositionInShop() {
		if(isValid && dataobj != null) {
			Vector3 pos = dataobj.shopPosition;
			// A coordinate at or below -9000 on any axis is treated as "no saved position", and
			// the transform is left where it is. Saving a real position that far out on any axis
			// would be ignored on load.
			if(pos.x > -9000 && pos.y > -9000 && pos.z > -9000) {
				transform.position = pos;
			}
		}
	}

	/// <summary>
	/// Determines whether is faceing the right.
	/// </summary>
	/// <returns><c>true</c> if is faceing the right; otherwise, <c>false</c>.</returns>
	public bool isFaceRight()
	{
		return bFaceRight;
	}

	/// <summary>
	/// Attracted by the money if it is not controlling.
	/// </summary>
	/// <param name="g">The gold.</param>
	public void attractByMoney(Gold g) {
		// bControlling blocks re-attraction until unattract() clears it. Only non-fake humans that
		// are actionable and pass the BRIBE_CHANCE roll are affected.
		if(g.isValid && !bControlling && dataobj.isHuman() && !bFake 
		   && isActionable && MyUtils.chance(BRIBE_CHANCE)) {
			showMoneyEyes();
			bControlling = true;

			// Move towards the gold.
			Vector3 gPos = g.transform.position;
			moveTo(gPos, null, null, true);
			enableCollider(true);
		}
	}

	/// <summary>
	/// Unattract the money.
	/// </summary>
	public void unattract() {
		if(bControlling && dataobj.isHuman() && !bFake) {
			hideMoneyEyes();
			bControlling = false;
			// Requests a fresh action decision now that the gold no longer drives movement.
			bReProcessAction = true;
			disableCollider();
		}
	}
	
	/// <summary>
	/// Play the eye animation.
	/// </summary>
	private IEnumerator playMoneyEyeAnimation(float duration) {
		while(true) {
			float delay = duration / 2;
			yield return new WaitForSeconds(delay);
			if(moneyEyes != null) {
				float scale = moneyEyes.transform.localScale.x;
				if(scale < MAX_TALKING_DISTANCE) {
					float targetScale = MAX_TALKING_DISTANCE;
					moneyEyes.transform.localScale = new Vector2(targetScale, targetScale);
				} else {
					float targetScale = 1;
					moneyEyes.transform.localScale = new Vector2(targetScale, targetScale);
				}
			}
		}
	}

	/// <summary>
	/// Gets the player.
	/// </summary>
	/// <returns>The player.</returns>
	public Player getPlayer() {
		return myScene.getPlayer();
	}
	
	/// <summary>
	/// Gets the hostile targets that alive. 
	/// The hostile is the user's enemy.
	/// </summary>
	/// <returns>The hostile targets.</returns>
	public List<MonsterSprite> getHostileTargets(bool bIncludePlayer = false) {
		// Returns null, not an empty list, when invalid or when either callback is missing.
		// Callers check for this.
		if(isValid && getEnemiesCB != null && getMonstersCB != null) {
			List<MonsterSprite> targets = null;
			List<MonsterSprite> monsters = getMonstersCB();
			List<MonsterSprite> enemies = getEnemiesCB();
			// With Chaos the sides swap. An enemy-side monster then targets the enemies list, so
			// it must remove itself from that copy. Copying the list also keeps Remove/Add from
			// touching the list the callback returned.
			if(dataobj.hasEffect(Effect.Type.Chaos)) {
				// If chaos happens, take the opposite target.
				targets = new List<MonsterSprite>(bEnemy ? enemies : monsters);
				targets.Remove(this);
				// Add player only while it is the player's enemy.
				if(bIncludePlayer && !bEnemy) {
					Player player = getPlayer();
					if(player != null) {
						targets.Add(player);
					}
				}
			} else {
				targets = new List<MonsterSprite>(bEnemy ? monsters : enemies);
				// Add player only while it is the enemy's enemy.
				if(bIncludePlayer && bEnemy) {
					Player player = getPlayer();
					if(player != null) {
						targets.Add(player);
					}
				}
			}
			
			return targets;
		} else {
			logWarning("object is invalid or callback function is null!");
			return null;
		}
	}
	
	/// <summary>
	/// Gets the friendly targets that alive. 
	/// The friendly is the user's friend.
	/// </summary>
	/// <returns>The friendly targets.</returns>
	/// <param name="bExceptSelf">If set to <c>true</c> excluding self when normal status.</param>
	public List<MonsterSprite> getFriendlyTargets(bool bExceptSelf = true, bool bIncludePlayer = false) {
		if(isValid && getEnemiesCB != null && getMonstersCB != null) {
			List<MonsterSprite> monsters = getMonstersCB();
			List<MonsterSprite> enemies = getEnemiesCB();
			// Starts as a copy of this monster's own side. Chaos replaces it with a copy of the
			// other side.
			List<MonsterSprite> targets = new List<MonsterSprite>(bEnemy ? enemies : monsters);
			if(dataobj.hasEffect(Effect.Type.Chaos)) {
				// If chaos happens, take the opposite target.
				targets = new List<MonsterSprite>(bEnemy ? monsters : enemies);
			}
			if(bExceptSelf) {
				targets.Remove(this);
			}
			// Add player only while the monster is the enemy of player.
			if(bIncludePlayer && !bEnemy) {
				Player player = getPlayer();
				if(player != null) {
					targets.Add(player);
				}
			}
			
			return targets;
		} else {
			logWarning("object is invalid or callback function is null!");
			return null;
		}
	}

	/// <summary>
	/// Gets the hostile targets within.
	/// </summary>
	/// <returns>The hostile targets within.</returns>
	/// <param name="range">Range.</param>
	/// <param name="bIncludePlayer">If set to <c>true</c> b including player.
	/// The params bEnemy, bSummoned and bFake are used for restricting the monsters.</param>
	public List<MonsterSprite> getHostileTargetsWithin(float range, bool bIncludePlayer = false) {
		// For create summon purpose
		if(isValid) {
			List<MonsterSprite> targets = getHostileTargets(bIncludePlayer);
			return getTargetsWithinFromList(targets, range);
		} else {
			logWarning("object is invalid!");
			return null;
		}
	}

	/// <summary>
	/// Gets the friendly targets within.
	/// </summary>
	/// <returns>The friendly targets within.</returns>
	/// <param name="range">Range.</param>
	/// <param name="bExceptSelf">If set to <c>true</c> except self.</param>
	/// <param name="bIncludePlayer">If set to <c>true</c> b include player.
	/// The params bEnemy, bSummoned and bFake are used for restricting the monsters.</param>
	public List<MonsterSprite> getFriendlyTargetsWithin(float range, bool bExceptSelf = true, bool bIncludePlayer = false) {
		// For create summon purpose
		if(isValid) {
			List<MonsterSprite> targets = getFriendlyTargets(bExceptSelf, bIncludePlayer);
			return getTargetsWithinFromList(targets, range);
		} else {
			logWarning("object is invalid!");
			return null;
		}
	}

	/// <summary>
	/// Gets the friendly non summoned or fake targets within.
	/// </summary>
	/// <returns>The friendly non summoned or fake targets within.</returns>
	/// <param name="range">Range.</param>
	/// <param name="bExceptSelf">If set to <c>true</c> except self.</param>
	/// <param name="bIncludePlayer">If set to <c>true</c> b include player.
	/// The params bEnemy, bSummoned and bFake are used for restricting the monsters.</param>
	public List<MonsterSprite> getFriendlyNonSummonedFakeTargetsWithin(float range, bool bExceptSelf = true, bool bIncludePlayer = false) {
		if(isValid) {
			List<MonsterSprite> friends = getFriendlyTargets(bExceptSelf, bIncludePlayer);
			List<MonsterSprite> targets = new List<MonsterSprite>();
			// Summoned and fake friends are filtered out before the range test.
			if(friends != null) {
				foreach(MonsterSprite one in friends) {
					if((!one.bSummoned) && (!one.bFake)) {
						targets.Add(one);
					}
				}
				return getTargetsWithinFromList(targets, range);
			} else {
				logWarning("list is null!");
				return null;
			}
		} else {
			logWarning("object is invalid!");
			return null;
		}
	}

	/// <summary>
	/// Gets the closest target from list.
	/// </summary>
	/// <returns>The closest target from list.</returns>
	/// <param name="list">List.</param>
	public MonsterSprite getClosestTargetFromList(List<MonsterSprite> list) {
		if(isValid) {
			// The search is done from the foot position. It returns null when this object is not
			// valid.
			return getClosestTargetFromList(list, getFootPos());
		}
		return null;
	}
	
	/// <summary>
	/// Gets the closest target from list.
	/// </summary>
	/// <returns>The closest target from list.</returns>
	/// <param name="list">List.</param>
	/// <param name="refPos">Reference position.</param>
	public static MonsterSprite getClosestTargetFromList(List<MonsterSprite> list, Vector2 refPos) {
		MonsterSprite target = null;
		if(list != null) {
			// Any candidate farther than 999999 is never chosen. A null or empty list returns
			// null.
			float minDis = 999999;
			foreach(MonsterSprite one in list) {
				// Distance is measured to each candidate's transform position, not its foot
				// position.
				Vector2 pos = one.transform.position;
				float curDis = Vector2.Distance(refPos, pos);
				if(curDis < minDis) {
					minDis = curDis;
					target = one;
				}
			}
		} else {
			MyUtils.logWarning("list is null!");
		}
		
		return target;
	}
	
	/// <summary>
	/// Gets the target from the list within the specified range.
	/// </summary>
	/// <returns>The target from list within.</returns>
	/// <param name="list">List.</param>
	/// <param name="range">Range.</param>
	public List<MonsterSprite> getTargetsWithinFromList(List<MonsterSprite> list, float range) {
		if(isValid && list != null) {
			// The range is measured from the transform position. Its z is dropped when converted
			// to Vector2.
			Vector3 pos = transform.position;
			return getTargetsWithinFromList(list, pos, range);
		}
		
		logWarning("object is invalid os list is null!");
		return null;
	}

	/// <summary>
	/// Gets the targets from list within.
	/// </summary>
	/// <returns>The targets from list within.</returns>
	/// <param name="list">List.</param>
	/// <param name="refPos">Reference position.</param>
	/// <param name="range">Range.</param>
	public static List<MonsterSprite> getTargetsWithinFromList(List<MonsterSprite> list, Vector2 refPos, float range) {
		if(list != null) {
			List<MonsterSprite> targets = new List<MonsterSprite>();
			foreach(MonsterSprite one in list) {
				// Null or destroyed entries are skipped. The range check is inclusive, so a
				// negative range returns an empty list.
				if(one != null && one.transform != null) {
					Vector3 pos = one.transform.position;
					float dis = Vector2.Distance(refPos, pos);
					if(dis <= range) {
						targets.Add(one);
					}
				}
			}
			return targets;
		}
		
		MyUtils.logWarning("the list is null!");
		return null;
	}

	/// <summary>
	/// Gets the targets from list by condition.
	/// </summary>
	/// <returns>The targets from list by condition.</returns>
	/// <param name="list">List.</param>
	/// <param name="condition">Condition.</param>
	public static List<MonsterSprite> getTargetsFromListByCondition(List<MonsterSprite> list, int condition) {
		if(list != null) {
			List<MonsterSprite> targets = new List<MonsterSprite>();
			foreach(MonsterSprite one in list) {
				// Entries that are not valid are left out whatever the condition.
				if(one.isValid) {
					bool bOk = false;
					// 0 selects alive and 1 selects attackable. Any other condition returns an
					// empty list.
					switch(condition){
					case 0:
						bOk = one.isAlive(false);
						break;
					case 1:
						bOk = one.isAttackable;
						break;
					}
					if(bOk) {
						targets.Add(one);
					}
				}
			}
			return targets;
		}
		
		MyUtils.logWarning("the list is null!");
		return null;
	}

	/// <summary>
	/// Gets the attackable targets from list.
	/// </summary>
	/// <returns>The attackable targets from list.</returns>
	/// <param name="list">List.</param>
	public static List<MonsterSprite> getTargetsAliveFromList(List<MonsterSprite> list) {
		return getTargetsFromListByCondition(list, 0);
	}

	/// <summary>
	/// Gets the attackable targets from list.
	/// </summary>
	/// <returns>The attackable targets from list.</returns>
	/// <param name="list">List.</param>
	public static List<MonsterSprite> getTargetsAttackableFromList(List<MonsterSprite> list) {
		return getTargetsFromListByCondition(list, 1);
	}

	/// <summary>
	/// Gets the targets except from list.
	/// </summary>
	/// <returns>The targets except from list.</returns>
	/// <param name="list">List.</param>
	/// <param name="exceptList">Except list.</param>
	public List<MonsterSprite> getTargetsExceptFromList(List<MonsterSprite> list, 
	                                                    List<MonsterSprite> exceptList) {
		if(list != null) {
			List<MonsterSprite> targets = new List<MonsterSprite>();
			foreach(MonsterSprite one in list) {
				if(one != null && one.transform != null) {
					// exceptList must not be null here. The callers below only pass it when it is
					// set.
					if(!exceptList.Contains(one)) {
						targets.Add(one);
					}
				}
			}
			return targets;
		}
		
		logWarning("the list is null!");
		return null;
	}
	
	/// <summary>
	/// Gets a random target from list.
	/// </summary>
	/// <returns>The random target from list.</returns>
	/// <param name="list">List.</param>
	public static MonsterSprite getARandomTargetFromList(List<MonsterSprite> list) {
		if(list != null) {
			int count = list.Count;
			// A null or empty list returns null.
			if(count > 0) {
				int idx = MyUtils.randomInt(count);
				return list[idx];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Gets a random attackable hostile target within the range.
	/// </summary>
	/// <returns>The a random attackable hostile target within.</returns>
	/// <param name="range">Range.</param>
	/// <param name="exceptList">Except list.</param>
	public MonsterSprite getARandomAttackableHostileTargetWithin(float range, 
	                                                             List<MonsterSprite> exceptList = null) {
		// The player is never a candidate here.
		List<MonsterSprite> targets = getHostileTargetsWithin(range, false);
		if(targets != null) {
			List<MonsterSprite> attackableTargets = getTargetsAttackableFromList(targets);
			if(attackableTargets != null) {
				List<MonsterSprite> usedTargets = (exceptList != null) ? 
					getTargetsExceptFromList(attackableTargets, exceptList) : attackableTargets;
				return getARandomTargetFromList(usedTargets);
			}
		}
		return null;
	}

	/// <summary>
	/// Gets a random attackable friendly target within the range.
	/// </summary>
	/// <returns>The a random attackable hostile target within.</returns>
	/// <param name="range">Range.</param>
	/// <param name="exceptList">Except list.</param>
	public MonsterSprite getARandomAttackableFriendlyTargetWithin(float range, 
	                                                              List<MonsterSprite> exceptList = null) {
		// The defaults exclude self and the player.
		List<MonsterSprite> targets = getFriendlyTargetsWithin(range);
		if(targets != null) {
			List<MonsterSprite> attackableTargets = getTargetsAttackableFromList(targets);
			if(attackableTargets != null) {
				List<MonsterSprite> usedTargets = (exceptList != null) ? 
					getTargetsExceptFromList(attackableTargets, exceptList) : attackableTargets;
				return getARandomTargetFromList(usedTargets);
			}
		}
		return null;
	}
	
	/// <summary>
	/// Gets a random alive hostile target within the range.
	/// </summary>
	/// <returns>The a random alive hostile target within.</returns>
	/// <param name="range">Range.</param>
	/// <param name="exceptList">Except list.</param>
	public MonsterSprite getARandomAliveHostileTargetWithin(float range, 
	                                                        List<MonsterSprite> exceptList = null) {
		List<MonsterSprite> targets = getHostileTargetsWithin(range, false);
		if(targets != null) {
			List<MonsterSprite> aliveTargets = getTargetsAliveFromList(targets);
			if(aliveTargets != null) {
				List<MonsterSprite> usedTargets = (exceptList != null) ? 
					getTargetsExceptFromList(aliveTargets, exceptList) : aliveTargets;
				return getARandomTargetFromList(usedTargets);
			}
		}
		return null;
	}
	
	/// <summary>
	/// Gets a random alive friendly target within the range.
	/// </summary>
	/// <returns>The a random alive friendly target within.</returns>
	/// <param name="range">Range.</param>
	/// <param name="exceptList">Except list.</param>
	public MonsterSprite getARandomAliveFriendlyTargetWithin(float range, 
	                                                         List<MonsterSprite> exceptList = null) {
		List<MonsterSprite> targets = getFriendlyTargetsWithin(range);
		if(targets != null) {
			List<MonsterSprite> aliveTargets = getTargetsAliveFromList(targets);
			if(aliveTargets != null) {
				List<MonsterSprite> usedTargets = (exceptList != null) ? 
					getTargetsExceptFromList(aliveTargets, exceptList) : aliveTargets;
				return getARandomTargetFromList(usedTargets);
			}
		}
		return null;
	}

	/// <summary>
	/// Creates the charge path. It is for assisting player to target an enemy.
	/// </summary>
	/// <param name="beginPos">Begin position.</param>
	/// <param name="endPos">End position.</param>
	public void createChargePath(Vector2 beginPos, Vector2 endPos) {
		GameObject prefab = MyUtils.getPrefab("Charge Path", false);
		if(prefab != null) {
			GameObject go = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			go.transform.SetParent(adventureScene.getEffectLayer());
			// 32767 is the top of Unity's 16-bit sorting order range, so the path draws above
			// every other renderer in its sorting layer.
			MyUtils.setSortingOrder(go, 32767);
			float distX = endPos.x - beginPos.x;
			float distY = endPos.y - beginPos.y;
			float dist = MyUtils.getDistance(endPos, beginPos);
			// The length scales with distance. For example, a distance of 8 gives an x scale of 2
			// with a fixed y scale of 0.5.
			go.transform.localScale = new Vector2(dist / 4, 0.5f);
			
			float angle = MyUtils.getAngle(beginPos, endPos);
			float radian = MyUtils.angle2Radian(angle);
			go.transform.rotation = Quaternion.Euler(0, 0, angle);
			
			Vector2 size = MyUtils.getBoundarySize(go);
			
			// Adjust the position.
			float xailiyi = distX / 2;
			float yailiyi = distY / 2;
			
			// The object is centred on the midpoint so that, once rotated, it spans both ends. For
			// example, begin (0,0) and end (6,2) give (3,1).
			go.transform.position = new Vector2(beginPos.x + xailiyi, beginPos.y + yailiyi);
			
			chargePath = go;
		} else {
			logWarning("cannot get the prefab!");
		}
	}

	/// <summary>
	/// Removes the charge path.
	/// </summary>
	public void removeChargePath() {
		if(chargePath != null) {
			Destroy(chargePath);
			chargePath = null;
		}
	}

	/// <summary>
	/// Charge towards the refered monster.
	/// </summary>
	/// <param name="refMonster">Reference monster.</param>
	public bool charge(MonsterSprite refMonster) {
		// Requires an active object and a non-null reference, and returns false otherwise without
		// changing any state.
		if(isValid && gameObject.activeInHierarchy && isActionable && refMonster != null) {
			// Any earlier path is removed, so at most one charge path exists at a time.
			removeChargePath();
			stop();
			idle();
			bWillCharge = true;
			// The monster stays invincible while preparing the charge, with spRemainTime set to 2.
			becomeInvincible(true);
			spRemainTime = 2;
			// Cannot get the position from position property, that will be 0.
			Vector2 from = getFootPos();
			Vector2 pos = refMonster.getFootPos();
			
			// Calculate the charging position.
			float angle = MyUtils.getAngle(from, pos);
			// The charge point is always 7 units from this monster along the direction to
			// refMonster. It does not depend on how far away refMonster actually is.
			chargePos = MyUtils.getPosWithAngleFromPos(from, angle, 7f);

			// Start to create the charage path, because create an object cost some time, 
			// this way can help us show something when player challenging the monster.
			createChargePath(getFootPos(), chargePos);
			
			return true;
		}
		
		return false;
	}
		
	/// <summary>
	/// Charge towards the refered position.
	/// </summary>
	private bool chargeTo(Vector2 endPos) {
		if(!isActionable) {
			logWarning("unable to charge!");
			return false;
		}
		
		// Cannot get the position from position property, that will be 0.
		Vector2 myPos = getFootPos();
		
		orgMovePos = endPos;
		bMoving = true;
		bCharging = true;
		// Open Collider for on the way.
		enableCollider(true);
		
		setWalkSpeed(9f);
		
		// Change direction before walking.
		if(endPos.x != myPos.x) {
			// If both x values are equal, the facing is left unchanged.
			changeDirection((endPos.x > myPos.x));
		}
		
		// Play the walking animation.
		running();
		
		// Any running path is stopped before the new destination is set. bMoving, bCharging, the
		// speed and the collider are already set even when this returns false.
		if(_agent != null) {
			// Set the way to go.
			_agent.Stop();
			// Set the endPos as destination
			if(_agent.SetDestination(endPos)) {
				return true;
			}
		} else {
			logWarning("cannot get the PolyNavAgent object!!!");
		}
		
		return false;
	}

	/// <summary>
	/// Creates the holding bomb.
	/// </summary>
	public void createHoldingBomb() {
		GameObject prefab = MyUtils.getPrefab("static_bomb", false);
		if(prefab != null) {
			Transform parentTrans = null;
			if(head != null) {
				parentTrans = head.transform;
			} else if(stuffPanel != null) {
				parentTrans = stuffPanel.transform;
			}
			if(parentTrans != null) {
				GameObject go = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
				go.transform.SetParent(parentTrans);
				go.transform.position = getHandPosLeft();
				go.transform.localScale = new Vector2(0.5f, 0.5f);
				go.name = "static_bomb";
				int sortingOrder = getSortingOrder();
				MyUtils.setSortingOrder(go, sortingOrder + 5);
				// This loop covers direct children only. Deeper descendants are not visited here.
				foreach(Transform tr1 in go.transform) {
					MyUtils.setSortingOrder(tr1, sortingOrder + 5);
				}
			}
		} else {
			logWarning("cannot find the prefab");
		}
	}

	/// <summary>
	/// Creates the holding poison.
	/// </summary>
	public void createHoldingPoison() {
		GameObject prefab = MyUtils.getPrefab("poison_potion", false);
		if(prefab != null) {
			Transform parentTrans = null;
			if(head != null) {
				parentTrans = head.transform;
			} else if(stuffPanel != null) {
				parentTrans = stuffPanel.transform;
			}
			if(parentTrans != null) {
				GameObject go = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
				go.transform.SetParent(parentTrans);
				go.transform.position = getHandPosLeft();
				go.transform.localScale = new Vector2(0.5f, 0.5f);
				go.name = "poison_potion";
				int sortingOrder = getSortingOrder();
				MyUtils.setSortingOrder(go, sortingOrder + 5);
				foreach(Transform tr1 in go.transform) {
					MyUtils.setSortingOrder(tr1, sortingOrder + 5);
				}
			}
		} else {
			logWarning("cannot find the prefab");
		}
	}
	
	/// <summary>
	/// Creates the lightning bolts above every walkable monster.
	/// </summary>
	public void createLightningBolts() {
		// Attack all monsters with lightning bolt in random, 3 - 5 times
		Vector2 fromPos = getFootPos();
		int count = MyUtils.randomIntWithin(3, 5);
		for (int i = 0; i < count; i++) {
			float wait = MyUtils.randomWithin(0, DEFAULT_WALK_INTERVAL);
			// Every bolt starts from the foot position captured at cast time, even if the caster
			// moves during the random delay of up to DEFAULT_WALK_INTERVAL.
			delayProcess(wait, () => {
				MyLightningBolt.getInstance(fromPos);
			});
		}
		
		SoundManager.play("cast_lightning_bolt", 0f);
	}

	/// <summary>
	/// Releases the gas. Throw the bombs periodly.
	/// </summary>
	public void releaseGas() {
		// This only sets state: poisoning with a countdown of 4. The fog animation starts
		// immediately.
		stop();
		take();
		bPoisoning = true;
		spRemainTime = 4;
		// Play the poison fog animation at once.
		playPoisionFog();
		
		SoundManager.play("smoke_puff2", 0f, false);
	}

	/// <summary>
	/// Throws the bombs.
	/// </summary>
	public void throwBombs() {
		// This sets the bombing state with a countdown of 2. The bombs themselves come from
		// createBomb.
		stop();
		stand(true);
		bBombing = true;
		spRemainTime = 2;
	}
	
	/// <summary>
	/// Creates the bomb in random position.
	/// </summary>
	/// <returns>The bomb.</returns>
	/// <param name="sizeFactor">Size factor.</param>
	/// <param name="distance">Distance.</param>
	public Bomb createBomb(float sizeFactor = -1f, float distance = -1f) {
		Vector2 fromPos = getFootPos();
		// Only a negative value triggers the random default, so an explicit 0 keeps the bomb at
		// the foot position.
		if(distance < 0) {
			distance = MyUtils.randomWithin(0.5f, 2f);
		}
		int angle = MyUtils.randomInt(360);
		Vector2 targetPos = MyUtils.getPosWithAngleFromPos(fromPos, angle, distance);
		// Likewise, a sizeFactor of 0 is kept as is. Only negatives are replaced by a random value
		// in 0.5..1.
		if(sizeFactor < 0) {
			sizeFactor = MyUtils.randomWithin(0.5f, 1);
		}
		Bomb bomb = Bomb.getInstance(fromPos, targetPos, sizeFactor, true, true);
		return bomb;
	}

	/// <summary>
	/// Calls the fire columns.
	/// </summary>
	public void callFireColumns() {
		// This sets the fire-calling state with a countdown of 3. The columns come from
		// createFireColumn.
		stop();
		stand(true);
		bCallingFire = true;
		spRemainTime = 3;
	}

	/// <summary>
	/// Creates the fire column in random position.
	/// </summary>
	/// <returns>The fire column.</returns>
	/// <param name="distance">Distance.</param>
	public FireColumn createFireColumn(float distance = -1f) {
		Vector2 fromPos = getFootPos();
		// A negative distance is replaced by a random one in 1..3. Zero places the column at the
		// foot position.
		if(distance < 0) {
			distance = MyUtils.randomWithin(1, 3);
		}
		int angle = MyUtils.randomInt(360);
		Vector2 targetPos = MyUtils.getPosWithAngleFromPos(fromPos, angle, distance);
		FireColumn fireColumn = FireColumn.getInstance(targetPos);
		return fireColumn;
	}

	/// <summary>
	/// Calls the needle rain.
	/// </summary>
	public NeedleRain callNeedleRain() {
		// Unlike bombs and fire, the needle rain instance is created immediately and returned.
		stop();
		take();
		bCallingNeedle = true;
		spRemainTime = 2f;
		return NeedleRain.getInstance(getFootPos());
	}
	
	/// <summary>
	/// Plays the bleeding effect for BE_BLOOD_SUCKING.
	/// </summary>
	public void playBleedingEffect() {
		// When an effect with this name is already on the panel, that existing object is the one
		// repositioned.
		GameObject gameObj = playEffectsPack("MyBleedingAnim", 0, false);
		gameObj.transform.position = getBodyPos();
	}

	/// <summary>
	/// Plays the transfer effect.
	/// </summary>
	public void playTransferEffect() {
		playEffectsPack("transfer");
	}

	/// <summary>
	/// Plays the speed up effect for BE_HASTE.
	/// </summary>
	public void playSpeedUpEffect() {
		playEffectsPack("speed_up");
	}

	/// <summary>
	/// Plays the attack up effect for BE_ATTACKUP.
	/// </summary>
	public void playAttackUpEffect() {
		playEffectsPack("attack_up");
	}

	/// <summary>
	/// Plays the frozen effect.
	/// </summary>
	public virtual void playFrozenEffect() {
		playEffectsPack("frozen_retain");
	}

	/// <summary>
	/// Plays the frozen disappear effect.
	/// </summary>
	public void playFrozenDisappearEffect() {
		playEffectsPack("frozen_disappear");

		// Remove the frozen effect after a certain time, the duration is empirical. Such as the 
		// duration of disappering animation.
		delayProcess(0.5f, removeFrozenEffect);
	}

	/// <summary>
	/// Removes the frozen effect.
	/// </summary>
	public void removeFrozenEffect() {
		removeEffectSprite("frozen_retain");
	}
	
	/// <summary>
	/// Plays the poison fog animation.
	/// </summary>
	public void playPoisionFog() {
		playEffectsPack("poisonous_fog__appear");
		// The retain animation is started after TRACE_ENEMY_DELAY.
		delayProcess(TRACE_ENEMY_DELAY, () => {
			// Need to show again after the first animation.
			playEffectsPack("poisonous_fog__retain");
		});
	}
	
	/// <summary>
	/// Removes the poison fog effect.
	/// </summary>
	public void removePoisonFog() {
		removeEffectSprite("poisonous_fog__retain");
	}
	
	/// <summary>
	/// Plays the poison effect.
	/// </summary>
	public void playPoisionEffect() {
		playEffectsPack("poisoning_retain");
	}
	
	/// <summary>
	/// Removes the poison effect.
	/// </summary>
	public void removePoisonEffect() {
		removeEffectSprite("poisoning_retain");
	}
	
	/// <summary>
	/// Plays the bubble attack animation.
	/// </summary>
	public virtual void playBubbleAttackEffect() {
		playEffectsPack("bubble_attack");
	}

	/// <summary>
	/// Plays the treatment animatioin.
	/// </summary>
	public virtual void playTreatmentEffect() {
		playEffectsPack("treatment");
	}
	
	/// <summary>
	/// Plays the divine arrow effect.
	/// </summary>
	public virtual void playDivineArrowEffect() {
		playEffectsPack("divine_arrow");
	}

	/// <summary>
	/// Plays the blast.
	/// </summary>
	/// <param name="bOrg">If set to <c>true</c>.</param>
	public virtual void playBlast(bool bOrg = false) {
		GameObject gameObj = null;
		int sortOffset = 100;
		if(bOrg) {
			gameObj = playEffectsPack("blast", sortOffset);
		} else {
			gameObj = playEffectsPack("MyBlast", sortOffset, false);
		}
		// Change the parent for the sorting order.
		gameObj.transform.SetParent(adventureScene.getEffectLayer());
		// Adjust the y axis, otherwise it will appear above the bomb stuff.
		Vector3 pos = gameObj.transform.position;
		// The blast is lowered by PERIOD_CALL_INTERVAL units on y.
		pos.y -= PERIOD_CALL_INTERVAL;
		gameObj.transform.position = pos;
	}

	/// <summary>
	/// Plays the effects pack.
	/// </summary>
	/// <returns>The effects pack.</returns>
	/// <param name="objectName">Object name.</param>
	/// <param name="sortingOffset">Sorting offset.</param>
	/// <param name="bFromEffectsPackDir">If set to <c>true</c> b from effects pack dir.</param>
	public GameObject playEffectsPack(string objectName, int sortingOffset = 0, bool bFromEffectsPackDir = true){
		// Find out first to avoid duplications.
		Transform tmpTrans = effectPanel.transform.Find(objectName);
		if(tmpTrans != null) {
			return tmpTrans.gameObject;
		}
		
		GameObject prefab = MyUtils.getPrefab(objectName, bFromEffectsPackDir);
		if(prefab != null) {
			GameObject go = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			go.transform.SetParent(effectPanel.transform);
			// A zero local position places the effect exactly at effectPanel's origin.
			go.transform.localPosition = Vector2.zero;
			go.name = objectName;
			int sortingOrder = getSortingOrder();
			MyUtils.setSortingOrder(go, sortingOrder + 5 + sortingOffset);
			// Children get the same order as the root, 5 above this sprite plus the offset, so the
			// effect draws over the sprite.
			foreach(Transform tr1 in go.transform) {
				MyUtils.setSortingOrder(tr1, sortingOrder + 5 + sortingOffset);
			}
			
			return go;
		}
		
		logWarning("cannot find the prefab!");
		return null;
	}

	/// <summary>
	/// Stops the build item.
	/// </summary>
	public void stopBuildingItem() {
		if(employee != null) {
			employee.stopBuildingItem();
		} else {
			logWarning("there is no employee sprite component!");
		}
	}

	/// <summary>
	/// Sets the operating item maker.
	/// </summary>
	/// <param name="ims">Ims.</param>
	public void setOperatingItemMaker(ItemMakerSprite ims) {
		// A null ims also leads to this warning.
		if(employee != null && ims != null) {
			employee.setOperatingItemMaker(ims);
		} else {
			logWarning("there is no employee sprite component!");
		}
	}

	/// <summary>
	/// Testing_shows the key position.
	/// </summary>
	public void testing_showKeyPos() {
		take();
		// Earlier check points are cleared first, so only the current set of seven stays visible.
		MyUtils.clearAllTempObjects();
		MyUtils.createCheckPoint(getHeadPos());
		MyUtils.createCheckPoint(getBodyPos());
		MyUtils.createCheckPoint(getHandPos());
		MyUtils.createCheckPoint(getHandPosLeft());
		MyUtils.createCheckPoint(getFootPos());
		MyUtils.createCheckPoint(getTriggerPos());
		MyUtils.createCheckPoint(getTalkingPos());
	}

	/// <summary>
	/// Testing the drink potion.
	/// </summary>
	protected void testing_drinkPotion() {
		if(dataobj.isMonster() && (!bFake) && (!bTransform)) {
			// Remove the effect from the old potion.
			if(dataobj.workingPotion != null) {
				dataobj.workingPotion.removeEffectWithMonster();
				// The slot is cleared so drink() starts from an empty workingPotion.
				dataobj.workingPotion = null;
			}
			
			Potion.Type type = Potion.Type.Green_Purple;
			Potion potion = Potion.getInstance(type, 1);
			drink(potion);
		}
	}

	/// <summary>
	/// A certain scene, for testing, testing index plus 1.
	/// </summary>
	protected virtual void testing() {
		testingIndex++;
	}
	
	public delegate void DelayProcessDelegate(MonsterSprite ms);
	public delegate void TmpArriveDelegate(MonsterSprite m);
	public delegate void TmpCantMoveDelegate(MonsterSprite m);
	public delegate void OnArriveDelegate(MonsterSprite m);
	public delegate void OnDeadDelegate(MonsterSprite m);
	public delegate void OnHurtDelegate(MonsterSprite m, int dmg);
	public delegate void OnJoinDelegate(MonsterSprite m);
	public delegate void OnRemoveDelegate(MonsterSprite m);
	public delegate void OnTransformDelegate(MonsterSprite m);
	public delegate void ProcessNextActionDelegate(MonsterSprite ms);
}
