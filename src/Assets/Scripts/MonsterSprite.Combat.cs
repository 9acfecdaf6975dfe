/*
 * Monster combat: attacks, hit and damage resolution, damage taken, held items and the effect
 * animations that go with them. attack takes its interval from the attack speed factor, creates
 * the held weapon, then plays either the weapon swing or the punch. The swing's completion
 * callback, onWaveWeapon, and the punch both reach attemptHurtTarget. That method rolls hit,
 * critical and on-hit effects, then calls the target's hurt, which applies damage, reflection,
 * per-attacker tallies and death checks. Every held weapon, potion or tool shares the single
 * holdingItem slot, and most chance values are on a 0–1000 scale.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;


public partial class MonsterSprite : MyObject
{
	/// <summary>
	/// Continues only when the potion is available and the monster is actionable; otherwise the
	/// routine ends at once. The monster is invincible and deactivated while the potion is applied
	/// and shown, regains vulnerability after 0.5s and idles after a further 0.5s.
	/// </summary>
	private IEnumerator processDrinkRoutine(Potion pt)
	{
		if (pt != null && pt.isAvailable && isActionable)
		{
			becomeInvincible(false);

			deactivate();
			stop();

			// The effect is applied before the potion leaves the inventory; pt is still read
			// afterwards for hp, mp and effectTime.
			pt.affectEffectWithMonster(this);

			take();
			hideDialogue();
			
			
			PotionSprite ps = createHoldingPotion(pt);
			if (ps != null)
			{
				// Tilts the held bottle 30 degrees toward the side the monster faces.
				int angle = bFaceRight ? 30 : -30;
				ps.transform.Rotate(Vector3.forward * angle);
			}

			playSoundEffect("drink", false);

			if (pt.hp > 0)
			{
				showFlyingRestoredHp(pt.hp);
				showHealthBar(true);
			}
			
			if (pt.mp > 0)
			{
				// there is no healthbar for mp.
				showFlyingRestoredMp(pt.mp);
			}
			
			if (pt.effectTime > 0)
			{
				// A timed potion stays referenced as workingPotion even though removePotion takes
				// it out of the inventory on the next step.
				dataobj.workingPotion = pt;
			}
			
			dataobj.removePotion(pt);

			if (adventureScene != null)
			{
				adventureScene.showCompanionsInfoPanel();
			}
			else if (arenaScene != null)
			{
				arenaScene.showMonsterInfoPanel(bEnemy);
			}
			
			yield return new WaitForSeconds(0.5f);
			
			becomeNonInvincible(false);

			yield return new WaitForSeconds(0.5f);
			
			idle();

			// If the potion plays its own animation, the monster is left deactivated here.
			if (!pt.willPlayAnimation())
			{
				shouldReactivate();
			}
		}
	}

	
	/// <summary>
	/// Each flying-text method is gated by its own scene toggle and anchored at getHigherHeadPos.
	/// The critical and mp texts are shifted from that shared anchor (crit up 0.1; mp up 0.04 and
	/// right 0.3).
	/// </summary>
	public void showFlyingDamage(int val)
	{
		if (myScene != null && myScene.bShowDamageText)
		{
			Vector2 pos = getHigherHeadPos();
			myScene.showFlyingDamage(val, pos);
		}
	}
	
	public void showFlyingCriticalHit()
	{
		if (myScene != null && myScene.bShowOtherFlyingText)
		{
			Vector2 pos = getHigherHeadPos();
			pos.y += 0.1f;
			myScene.showFlyingCriticalHit(pos);
		}
	}
	
	public void showFlyingMiss()
	{
		if (myScene != null && myScene.bShowOtherFlyingText)
		{
			Vector2 pos = getHigherHeadPos();
			myScene.showFlyingMiss(pos);
		}
	}
	
	public void showFlyingRestoredHp(int val)
	{
		if (myScene != null && myScene.bShowRestoreHpText)
		{
			Vector2 pos = getHigherHeadPos();
			myScene.showFlyingRestoredHp(val, pos);
		}
	}
	
	public void showFlyingRestoredMp(int val)
	{
		if (myScene != null && myScene.bShowRestoreMpText)
		{
			Vector2 pos = getHigherHeadPos();
			pos.y += 0.04f;
			pos.x += 0.3f;
			myScene.showFlyingRestoredMp(val, pos);
		}
	}
	

	/// <summary>
	/// The interval is 1 second divided by the actual attack speed factor. For example, a factor of
	/// 2 gives 0.5s and 0.8 gives 1.25s.
	/// </summary>
	public float getAttackInterval()
	{
		float delay = 1.0f;
		
		float speedFactor = dataobj.getActualAttackSpeedFactor();
		delay /= speedFactor;
		
		return delay;
	}

	/// <summary>
	/// Attacks the current targetEnemy.
	/// </summary>
	public virtual float attack(bool bSimulate = false)
	{
		return attack(targetEnemy, bSimulate);
	}

	/// <summary>
	/// Returns the interval whether or not an attack happened, so callers can schedule the next
	/// attempt. Simulation animates even with no attackable target. bAttacking is set here and
	/// cleared by the weapon-swing callback or at the end of startPunch.
	/// </summary>
	public virtual float attack(MonsterSprite target, bool bSimulate)
	{
		float delay = getAttackInterval();

		if ((target != null && target.isAttackable) || bSimulate)
		{
			stop();

			face(target);
			take();
			hideDialogue();
			
			createHoldingWeapon(dataobj.weapon);

			bAttacking = true;
			
			// A created weapon becomes holdingItem and gets the weapon animation; with nothing
			// held, the punch is played instead.
			if (holdingItem != null)
			{
				playHoldingWeaponAnim(delay, bSimulate);
			}
			else
			{
				playPunchAnim(delay, bSimulate);
			}
		}
		else
		{
			// No attackable target and not simulating: any running weapon swing is halted.
			stopHoldingWeaponAnim();
		}

		return delay;
	}

	
	/// <summary>
	/// Damage with no attacker, so no experience, reflection or hurtDic credit follows. The monster
	/// is invincible and bTriggeredNature stays set for invincibleTime seconds, then both are
	/// cleared.
	/// </summary>
	public virtual void hurtByNature(int dmg, float invincibleTime = 0.5f)
	{
		hurt(dmg, 0, null, false, false);
		becomeInvincible(true);
		bTriggeredNature = true;
		
		delayProcess(invincibleTime, delegate() 
        {
        	becomeNonInvincible(true);
        	bTriggeredNature = false;
        });
	}

	/// <summary>
	/// Does nothing unless isAttackable. Arena scenes multiply both damage parts by an integer
	/// factor. The flying number and onHurtCB report totalDmg before the magical shield is
	/// subtracted.
	/// </summary>
	public virtual void hurt(int physicalDmg, int magicalDmg = 0, MonsterSprite attacker = null, bool bCritical = false, bool bReflection = false)
	{
		if (isAttackable)
		{			
			if (arenaScene != null)
			{
				int dmgFactor = arenaScene.getDamageFactor();
				physicalDmg *= dmgFactor;
				magicalDmg *= dmgFactor;
			}

			int totalDmg = physicalDmg + magicalDmg;

			if (bCritical)
			{
				showFlyingCriticalHit();
			}

			showFlyingDamage(totalDmg);

			int actualDmg = totalDmg;

			// The shield absorbs at most half the total, rounded. Total 15 with 20 shield points
			// gives a cap of 8, so hp loses 7 and the shield keeps 12. With only 3 points, all 3
			// are used and hp loses 12.
			if (dataobj.currMagicalShieldPts > 0)
			{
				int maxReducedPts = Mathf.RoundToInt(totalDmg * 0.5f);
				int reducedPts = dataobj.currMagicalShieldPts;
				if (reducedPts > maxReducedPts)
				{
					reducedPts = maxReducedPts;
				}
				actualDmg -= reducedPts;
				dataobj.currMagicalShieldPts -= reducedPts;
				showMagicalShield();
			}
			
			dataobj.hp -= actualDmg;
			if (dataobj.hp < 0)
			{
				dataobj.hp = 0;
			}
			
			// Only a monster with a known attacker gains experience, and the attacker's data
			// decides the amount.
			if (dataobj.isMonster(true) && attacker != null)
			{
				int earningExp = attacker.dataobj.calculateGetHurtedExp();
				increaseExp(earningExp, false);
			}

			if (dataobj.enemyType != Monster.EnemyType.Normal)
			{
				spEnergy++;
			}

			if (!bFake && !bSummoned)
			{
				dataobj.decreaseItemDurabilityWhenHurt(bCritical);
			}

			// Reflected damage is dealt with bReflection true and no attacker, so it never
			// reflects again; two reflecting monsters cannot bounce damage back and forth.
			if (!bReflection)
			{
				if (dataobj.enemyType == Monster.EnemyType.LightningAura)
				{
					createLightningBolts();
				}
				
				if (attacker != null)
				{
					int reflectionDamage = 0;
					int reflectionMagicDamage = 0;
					
					// Reflection rates are per mille and use the arena-scaled amounts before the
					// shield. A rate of 250 on 40 physical damage returns 10.
					if (dataobj.r_physicalDmgReflection > 0)
					{
						float reflectionPhysicalDamageFactor = (float)dataobj.r_physicalDmgReflection / 1000;
						reflectionDamage = Mathf.RoundToInt(physicalDmg * reflectionPhysicalDamageFactor);
					}
					
					if (dataobj.r_magicDmgReflection > 0)
					{
						float reflectionMagicDamageFactor = (float)dataobj.r_magicDmgReflection / 1000;
						reflectionMagicDamage = Mathf.RoundToInt(magicalDmg * reflectionMagicDamageFactor);
					}
					
					if (reflectionDamage > 0 || reflectionMagicDamage > 0)
					{
						attacker.hurt(reflectionDamage, reflectionMagicDamage, null, false, true);
					}
				}
			}
			
			// hurtDic accumulates pre-shield damage per attacker. Damage from a summoned creature
			// is credited to its summoner, and only attackers whose data is a monster are
			// recorded.
			if (hurtDic != null && attacker != null)
			{
				MonsterSprite realAttacker = attacker;
				if (attacker.bSummoned && attacker.summoner != null)
				{
					realAttacker = attacker.summoner;
				}
				
				if (realAttacker != null && realAttacker.dataobj.isMonster())
				{
					int val = 0;
					if (hurtDic.ContainsKey(realAttacker))
					{
						val = hurtDic[realAttacker];
					}
					val += totalDmg;
					hurtDic[realAttacker] = val;
				}
			}
			
			// At zero hp, checkDead decides death. Otherwise the monster gets hurt feedback, and
			// the Anger skill re-applies its effect on every surviving hit.
			if (dataobj.hp <= 0)
			{
				checkDead(attacker);
			}
			else
			{
				if (myScene != null && myScene.bShowHurtEffect)
				{
					flash();
				}

				shaking(1.0f);

				showHealthBar(true);
				
				if (dataobj.hasSkill(Skill.Type.Anger))
				{
					affectEffect(Effect.Type.Anger, dataobj.skill.duration, dataobj.skill.effectPoints, true);
				}
			}

			if (onHurtCB != null)
			{
				onHurtCB(this, totalDmg);
			}
		}
	}
	

	/// <summary>
	/// Restores the normal material on the four body parts that flash swaps out.
	/// </summary>
	public virtual void resetMaterial()
	{
		if (body != null)
		{
			MyUtils.resetSpriteMaterial(body);
		}

		if (head != null)
		{
			MyUtils.resetSpriteMaterial(head);
		}

		if (tshirt != null)
		{
			MyUtils.resetSpriteMaterial(tshirt);
		}

		if (custobj != null)
		{
			MyUtils.resetSpriteMaterial(custobj);
		}
	}

	/// <summary>
	/// Acts only while bFlashed is false and the monster is alive, so each flash needs bFlashed
	/// cleared before the next one shows.
	/// </summary>
	public virtual void flash()
	{
		if (!bFlashed && isAlive(false))
		{
			bFlashed = true;

			if (body != null)
			{
				flashObj(body);
			}

			if (head != null)
			{
				flashObj(head);
			}

			if (tshirt != null)
			{
				flashObj(tshirt);
			}

			if (custobj != null)
			{
				flashObj(custobj);
			}
		}
	}

	protected void flashObj(GameObject obj)
	{
		MyUtils.changeMaterial(obj, "FlashMaterial");
	}
	
	/// <summary>
	/// Restarts the loop so only one shine coroutine runs at a time.
	/// </summary>
	public virtual void shine(float interval = 0.2f)
	{
		stopShine();

		shineCoroutine = processShine(interval);
		StartCoroutine(shineCoroutine);
	}

	public virtual void stopShine()
	{
		if (shineCoroutine != null)
		{
			StopCoroutine(shineCoroutine);
			shineCoroutine = null;
		}
	}
	
	/// <summary>
	/// Loops until stopShine or StopAllCoroutines stops it; each pass calls flash, which itself is
	/// gated by bFlashed.
	/// </summary>
	IEnumerator processShine(float interval)
	{
		while (true)
		{
			yield return new WaitForSeconds(interval);
			flash();
		}
	}
	
	
	/// <summary>
	/// Players and bosses never shake. Others shake horizontally by 0.07×power for 0.2s with 10
	/// vibrations, 90 randomness and no snapping.
	/// </summary>
	public virtual void shaking(float power = 1.0f)
	{
		if (!dataobj.isPlayer() && !dataobj.isBoss(true))
		{
			float offset = 0.07f * power;
			transform.DOShakePosition(0.2f, new Vector3(offset, 0f, 0f), 10, 90f, false);
		}
	}


	/// <summary>
	/// The local dataobj here is the new BossItem and hides the monster's own field.
	/// </summary>
	public GameObject createHoldingTool(BossItem.Type type)
	{
		GameObject obj = new GameObject();
		obj.name = "Tool";
		obj.AddComponent<SpriteRenderer>();
		
		BossItem dataobj = obj.AddComponent<BossItem>();
		dataobj.type = type;
		dataobj.level = 1;
		dataobj.init(false);
		
		createHoldingItem(obj);
		
		// A stick is re-sorted 100 above the monster plus one, overriding the +1 order that
		// createHoldingItem set.
		if (type == BossItem.Type.Stick)
		{
			dataobj.sortingOrderOffset = 100;
			int sortingOrder = getSortingOrder() + 1 + dataobj.sortingOrderOffset;
			MyUtils.setSortingOrder(obj, sortingOrder);
		}
		
		return obj;
	}
	
	private WeaponSprite getHoldingWeapon()
	{
		if (holdingItem != null)
		{
			WeaponSprite ws = holdingItem.GetComponent<WeaponSprite>();
			return ws;
		}

		return null;
	}
	

	public virtual WeaponSprite createHoldingWeapon()
	{
		if (dataobj != null)
		{
			return createHoldingWeapon(dataobj.weapon);
		}
		
		return null;
	}

	/// <summary>
	/// Returns null when the weapon is missing or unavailable, or when its sprite cannot be
	/// created; in those cases holdingItem is left unchanged.
	/// </summary>
	public virtual WeaponSprite createHoldingWeapon(Weapon weapon)
	{
		if (weapon != null && weapon.isAvailable)
		{
			string spriteName = weapon.getSpriteFilename();
			GameObject obj = MyUtils.createSpriteGameObject(spriteName, "items_atlas");

			if (obj != null)
			{
				obj.name = "weapon";

				WeaponSprite ws = obj.AddComponent<WeaponSprite>();
				ws.dataobj = weapon;

				// The display scale set here is multiplied again by createHoldingItem.
				float displayScale = ws.dataobj.getDisplayScale();
				ws.transform.localScale = new Vector2(displayScale, displayScale);

				ws.init(bFaceRight);

				createHoldingItem(obj);

				return ws;
			}
			else
			{
				this.logWarning("cannot get sprite data!!! spriteName: " + spriteName);
			}
		}

		return null;
	}


	private PotionSprite getHoldingPotion()
	{
		if (holdingItem != null)
		{
			PotionSprite ps = holdingItem.GetComponent<PotionSprite>();
			return ps;
		}
		
		return null;
	}

	public virtual PotionSprite createHoldingPotion(Potion potion)
	{
		if (potion != null)
		{
			string spriteName = potion.getSpriteFilename();
			GameObject obj = MyUtils.createSpriteGameObject(spriteName, "items_atlas");

			if (obj != null)
			{
				obj.name = "potion";

				PotionSprite ps = obj.AddComponent<PotionSprite>();
				ps.dataobj = potion;

				float displayScale = ps.dataobj.getDisplayScale();
				ps.transform.localScale = new Vector2(displayScale, displayScale);

				ps.initOffset();
				
				createHoldingItem(obj);

				return ps;
			}
			else
			{
				this.logWarning("cannot get sprite data!!! spriteName: " + spriteName);
			}
		}
		
		return null;
	}


	/// <summary>
	/// Does nothing unless isValid. obj must carry an ItemSprite component, and any previously held
	/// item is destroyed. The item's offset is scaled by the monster's x scale, plus
	/// DEFAULT_WALK_INTERVAL for larger sprites. With scale 1.5, an offset of (0.3, 0.2) becomes
	/// (0.45, 0.3), and a waving weapon then gets +0.1 in y because 1.5 is above 1.4.
	/// </summary>
	public virtual void createHoldingItem(GameObject obj)
	{
		if (isValid)
		{
			if (holdingItem != null)
			{
				Destroy(holdingItem);
			}
			
			ItemSprite its = obj.GetComponent<ItemSprite>();
			its.master = this;

			float currScale = transform.localScale.x;
			float addScale = currScale;
			
			Vector2 currPos = transform.position;
			Vector2 offset = its.getOffset();
			
			if (dataobj.isSpriteLarger())
			{
				addScale += DEFAULT_WALK_INTERVAL;
			}
			
			offset.x *= addScale;
			offset.y *= addScale;

			if (its is WeaponSprite && addScale > 1.4f)
			{
				WeaponSprite ws = (WeaponSprite)its;
				if (ws.animType == WeaponSprite.AnimationType.Waving)
				{
					offset.y += 0.1f;
				}
			}
			
			currPos += offset;
			
			// The world position is set before parenting; SetParent keeps world position by
			// default, so the offset holds.
			obj.transform.position = (Vector3)currPos;
			obj.transform.SetParent(transform);
			
			MyUtils.setSortingOrder(obj, getSortingOrder() + 1);
			
			// Both axes take the absolute y scale, which discards any earlier flip; facing is then
			// restored by flipHorizontalAsRight.
			float scaleY = Mathf.Abs(obj.transform.localScale.y);
			scaleY *= addScale;
			obj.transform.localScale = new Vector2(scaleY, scaleY);

			if (bFaceRight)
			{
				its.flipHorizontalAsRight();
			}

			holdingItem = obj;
		}
	}

	public GameObject getHoldingItem()
	{
		return holdingItem;
	}

	public bool hasHoldingItem()
	{
		return holdingItem != null;
	}

	public virtual void hideHoldingItem()
	{
		if (holdingItem != null)
		{
			Destroy(holdingItem);
			holdingItem = null;
		}
	}
	

	/// <summary>
	/// When the swing completes, the callback runs onWaveWeapon and then clears bAttacking. With no
	/// held weapon, only a warning is logged.
	/// </summary>
	public void playHoldingWeaponAnim(float duration = 1, bool bSimulate = false, float delay = 0)
	{
		WeaponSprite ws = getHoldingWeapon();
		if (ws != null)
		{
			ws.startAnimation(duration, delegate(WeaponSprite aWeaponSprite) 
          	    {
      	            onWaveWeapon(aWeaponSprite, bSimulate);
      	            bAttacking = false;
          	    }, delay);
		}
		else
		{
			this.logWarning("there is no holding weapon.");
		}
	}

	public void stopHoldingWeaponAnim()
	{
		WeaponSprite ws = getHoldingWeapon();
		if (ws != null)
		{
			ws.stopAnimation();
		}
	}

	/// <summary>
	/// Melee reach: 1.5 units from this transform to the target's body position.
	/// </summary>
	protected bool isWithinHurtTargetDistance()
	{
		if (isValid && targetEnemy != null)
		{
			Vector2 mpos = transform.position;
			Vector2 otherpos = targetEnemy.getBodyPos();
			float distance = MyUtils.getDistance(mpos, otherpos);
			return distance <= 1.5f;
		}
		
		return false;
	}

	/// <summary>
	/// The weapon is re-sorted using its own sortingOrderOffset. An employee builds if it has a
	/// building item, otherwise crafts; combat is skipped for employees.
	/// </summary>
	protected virtual void onWaveWeapon(WeaponSprite ws, bool bSimulate)
	{
		int sortingOrder = getSortingOrder() + 1 + ws.sortingOrderOffset;
		MyUtils.setSortingOrder(ws, sortingOrder);

		if (employee != null)
		{
			if (employee.bBuildingItem && employee.hasBuildingItem())
			{
				employee.processBuilding();
			}
			else if (employee.bCraftingItem && employee.hasCraftingItem())
			{
				employee.processCrafting();
			}
		}
		else if (targetEnemy != null)
		{
			Weapon wep = (Weapon)ws.dataobj;

			if (wep != null)
			{
				// Ranged weapons deal no damage here but still lose durability below.
				if (!wep.isRangedWeapon() && isWithinHurtTargetDistance())
				{
					attemptHurtTarget(targetEnemy, wep.soundName);

					if (dataobj.maxAttackNumber > 1)
					{
						// Friendly is relative to the target, so these are the target's allies
						// within 0.5 of it. With maxAttackNumber 3, up to two of them are hit,
						// 0.1s and 0.2s later, limited to how many were found.
						List<MonsterSprite> extraTargets = targetEnemy.getFriendlyTargetsWithin(0.5f, true, false);
						int maxExtraAttackNumber = dataobj.maxAttackNumber - 1;
						for (int i = 0; i < maxExtraAttackNumber; i++)
						{
							float delay = (i + 1) * 0.1f;
							if (i < extraTargets.Count)
							{
								MonsterSprite extraTarget = extraTargets[i];
								
								this.delayProcess(delay, delegate() 
          	   					{
      	   						 	attemptHurtTarget(extraTarget, wep.soundName, true);
          	   					});
							}
						}
					}
				}

				// Simulated swings do not wear the weapon.
				if (!bSimulate)
				{
					wep.decreaseDurability(1);
				}
				
				if (adventureScene != null)
				{
					dataobj.increaseWeaponFamiliar(wep.type, -1);
				}
			}

			ws.stopAnimation();
		}
		else if (bSimulate)
		{
			playSoundEffect("attack_miss", false);

			if (targetEquipment != null)
			{
				targetEquipment.playAnimationWhenWeaponWave();
			}
		}
	}
	
	/// <summary>
	/// Only the first call acts, guarded by bWillRemove. StopAllCoroutines cancels drinking,
	/// punching, shining and level-up routines. Mode 1 plays smoke, mode 2 fades over 1s before
	/// onRemoveCB, and any other mode calls back with zero delay.
	/// </summary>
	public void removeSelf(int mode = 0)
	{
		if (!bWillRemove)
		{
			bWillRemove = true;

			StopAllCoroutines();
			
			float delay = 0.0f;
			
			if (mode == 1)
			{
				playSmokeAnimation(false);
			}
			else if (mode == 2)
			{
				delay = 1.0f;
				fadeOut(delay, false);
			}

			delayProcess(delay, delegate() 
             {
				if (onRemoveCB != null)
				{
					onRemoveCB(this);
				}
			});
		}
	}

	public virtual Vector2 getBoundarySize()
	{
		if (body != null)
		{
			return MyUtils.getBoundarySize(body);
		}
		
		return Vector2.zero;
	}


	/// <summary>
	/// Clears everything under effectPanel first, so the zzz replaces other effects there; it sits
	/// 1.7 above and 0.1 right of the foot.
	/// </summary>
	public GameObject playZzzAnimation()
	{
		MyUtils.removeAllChildren(effectPanel);

		GameObject prefab = MyUtils.getPrefab("zzz_animation", false);
		
		if (prefab != null)
		{
			GameObject anim = Instantiate(prefab);
			anim.transform.SetParent(effectPanel.transform);

			int sortingOrder = getSortingOrder() + 5;
			MyUtils.setSortingOrder(anim, sortingOrder);

			Vector2 foot = getFootPos();
			foot.x += 0.1f;
			foot.y += 1.7f;
			anim.transform.position = (Vector3)foot;
			
			return anim;
		}
		
		return null;
	}
	
	/// <summary>
	/// Scale is body width divided by 1.8, so a width of 0.9 gives 0.5. The smoke is lifted by half
	/// its height minus 0.1 so it rises from the feet. It is parented to the scene's effect layer
	/// or the monster's parent, not to the monster.
	/// </summary>
	public void playSmokeAnimation(bool bPlaySoundEffect = true)
	{
		float factor = 1.8f;

		Vector2 bodyBoundarySize = getBoundarySize();
		float w = bodyBoundarySize.x / factor;
		
		GameObject prefab = Resources.Load("Prefabs/anim_smoke_puff_prefab", typeof(GameObject)) as GameObject;
		if (prefab != null)
		{
			GameObject smokeObj = (GameObject)Instantiate(prefab);
			smokeObj.name = "Smoke Animation";

			Transform parent = adventureScene != null ? adventureScene.getEffectLayer()
				: transform.parent;
			smokeObj.transform.SetParent(parent);

			Vector2 pos = getFootPos();
			
			Vector2 smokeSpriteSize = MyUtils.getActualBoundarySize(smokeObj);
			pos.y += (smokeSpriteSize.y / 2) - 0.1f;
			
			smokeObj.transform.position = pos;
			
			smokeObj.transform.localScale = new Vector2(w, w);
			
			MyUtils.setSortingOrder(smokeObj, getSortingOrder() + 4);

			if (bPlaySoundEffect)
			{
				playSoundEffect("smoke_puff", false);
			}
		}
		else
		{
			this.logWarning("cannot get the prefab!");
		}
	}

	/// <summary>
	/// Returns null unless the monster is valid and has an effectPanel, though the shockwave itself
	/// is parented like the smoke.
	/// </summary>
	public GameObject playShockwaveAnimation(bool bPlaySoundEffect = true)
	{
		if (isValid && effectPanel != null)
		{
			GameObject prefab = Resources.Load("Prefabs/shockwave2_anim_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null)
			{
				GameObject obj = (GameObject)Instantiate(prefab);
				obj.name = "Shockwave";

				Transform parent = adventureScene != null ? adventureScene.getEffectLayer() : transform.parent;
				obj.transform.SetParent(parent);
				
				Vector2 pos = getFootPos();
				pos.y += 0.55f;
				obj.transform.position = pos;

				int sortingOrder = getSortingOrder() + 5;
				MyUtils.setSortingOrder(obj, sortingOrder);

				if (bPlaySoundEffect)
				{
					SoundManager.play("shout2", 0f);
				}
				
				return obj;
			}
			else
			{
				this.logWarning("cannot get the prefab: " + prefab);
			}
		}

		return null;
	}

	/// <summary>
	/// In simulation only the punch sound plays. Otherwise damage is applied immediately, at the
	/// start of the punch, and only when the target is in reach.
	/// </summary>
	protected virtual void playPunchAnim(float duration, bool bSimulate = false)
	{
		if (punchCoroutine != null)
		{
			StopCoroutine(punchCoroutine);
		}
		
		punchCoroutine = startPunch(duration);
		StartCoroutine(punchCoroutine);

		if (bSimulate)
		{
			playSoundEffect("attack_punch", false);
		}
		else if (isWithinHurtTargetDistance())
		{
			attemptHurtTarget(targetEnemy);
		}
	}

	/// <summary>
	/// Holds the take pose for half the duration and stands for the other half; a duration of 1
	/// gives 0.5s each. bAttacking is then cleared.
	/// </summary>
	protected IEnumerator startPunch(float duration)
	{
		take();
		float delay = duration / 2;
		yield return new WaitForSeconds(delay);
		
		stand(true);
		yield return new WaitForSeconds(delay);
		
		bAttacking = false;
	}

	/// <summary>
	/// Shares takeAnimCoroutine, so a new call cancels a running one. It uses a 0.03s delay and a
	/// 2s pose.
	/// </summary>
	public void playLevelUpAnim(MyUtils.MyCallback callback = null)
	{
		if (takeAnimCoroutine != null)
		{
			StopCoroutine(takeAnimCoroutine);
		}

		takeAnimCoroutine = processLevelUpAnim(0.03f, 2f, callback);
		StartCoroutine(takeAnimCoroutine);
	}


	IEnumerator processLevelUpAnim(float delay = 0f, float duration = 1.0f, MyUtils.MyCallback callback = null)
	{
		becomeInvincible(false);
		deactivate();

		yield return new WaitForSeconds(delay);
		
		take();
		yield return new WaitForSeconds(duration);
		
		idle();

		becomeNonInvincible(false);
		shouldReactivate();

		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Everything is per mille. Accuracy above 1000 lowers dodge by the excess: 1100 against 150
	/// dodge becomes 1000 against 50, a chance of 950. A player target adds its Luck effect value
	/// ×10 to dodge. The chance is compared against MyUtils.randomInt(1000).
	/// </summary>
	protected bool attemptHit(MonsterSprite target)
	{
		int accuracy = dataobj.getActualAccuracy();
		int dodge = target.dataobj.getActualDodge();

		if (accuracy > 1000)
		{
			int chanceFactor = accuracy - 1000;
			dodge -= chanceFactor;
			accuracy = 1000;
		}

		if (target.dataobj.isPlayer())
		{
			PlayerSkill.Type skillType = PlayerSkill.Type.Luck;
			PlayerSkill ps = PlayerSkill.getInstance(skillType);
			
			int effectValue = ps.getEffectValue();
			dodge += effectValue * 10;
		}

		int chanceToHit = accuracy * (1000 - dodge) / 1000;

		int val = MyUtils.randomInt(1000);

		return val < chanceToHit;
	}

	protected bool attemptCriticalHit()
	{
		int val = MyUtils.randomInt(1000);
		int chance = dataobj.getActualCriticalChance();
		
		return val < chance;
	}

	/// <summary>
	/// The threshold is stun chance minus the target's resist, so a resist at or above the chance
	/// leaves a threshold of zero or less.
	/// </summary>
	protected bool attemptStun(MonsterSprite target)
	{
		int val = MyUtils.randomInt(1000);
		int chance = dataobj.r_stunChance;
		int stunResist = target.dataobj.r_stunResist;
		
		return val < (chance - stunResist);
	}

	/// <summary>
	/// Returns dmg+magiDmg on a hit, or 0 on a miss, an invalid attacker or an unattackable target;
	/// 0 plays the miss sound. Each part is floored to 1, and a critical triples both. Extra
	/// attacks skip every on-hit effect but still deal damage.
	/// </summary>
	public int attemptHurtTarget(MonsterSprite target, string soundName = null, bool bExtraAttack = false)
	{
		int training = 0;

		if (isValid)
		{
			if (target != null && target.isAttackable)
			{
				if (attemptHit(target))
				{
					int dmg = dataobj.calculatePhysicalDamage(target.dataobj);
					int magiDmg = dataobj.calculateOverallMagicDamage(target.dataobj);
					
					if (dmg < 1)
					{
						dmg = 1;
					}
					
					if (magiDmg < 1)
					{
						magiDmg = 1;
					}
					
					bool bCritical = attemptCriticalHit();
					if (bCritical)
					{
						dmg = Mathf.RoundToInt(dmg * 3f);
						magiDmg = Mathf.RoundToInt(magiDmg * 3f);
					}
					
					training = (dmg + magiDmg);

					if (!bExtraAttack)
					{
						if (attemptStun(target))
						{
							target.stun(-1);
						}

						if (dataobj.lifeSteal > 0)
						{
							// Drains a flat lifeSteal amount outside hurt, so no shield or
							// reflection applies. The attacker heals by what was actually removed,
							// and a target left at zero is sent to checkDead directly.
							int actualDecreaseHpVal = target.dataobj.decreaseHp(dataobj.lifeSteal);
							
							if (actualDecreaseHpVal > 0)
							{
								increaseHp(actualDecreaseHpVal);
							
								target.showFlyingDamage(actualDecreaseHpVal);
								target.showHealthBar(true);
								
								if (target.dataobj.hp <= 0)
								{
									target.checkDead(this);
								}
							}
						}

						if (dataobj.absorbMp > 0)
						{
							int actualDecreaseMpVal = target.dataobj.decreaseMp(dataobj.absorbMp);
							increaseMp(actualDecreaseMpVal);
						}

						// Each stat transfer lasts 3 and needs the target's stat above zero. If
						// any occurred, feedAttr runs on both sides.
						int effectDuration = 3;
						bool bAbsorbed = false;

						if (dataobj.absorbCon > 0 && target.dataobj.con > 0)
						{
							affectEffect(Effect.Type.IncrCon, effectDuration, dataobj.absorbCon, true);
							target.affectEffect(Effect.Type.DecrCon, effectDuration, dataobj.absorbCon, true);
							bAbsorbed = true;
						}
						
						if (dataobj.absorbStr > 0 && target.dataobj.str > 0)
						{
							affectEffect(Effect.Type.IncrStr, effectDuration, dataobj.absorbStr, true);
							target.affectEffect(Effect.Type.DecrStr, effectDuration, dataobj.absorbStr, true);
							bAbsorbed = true;
						}
						
						if (dataobj.absorbDex > 0 && target.dataobj.dex > 0)
						{
							affectEffect(Effect.Type.IncrDex, effectDuration, dataobj.absorbDex, true);
							target.affectEffect(Effect.Type.DecrDex, effectDuration, dataobj.absorbDex, true);
							bAbsorbed = true;
						}
						
						if (dataobj.absorbInt > 0 && target.dataobj.inte > 0)
						{
							affectEffect(Effect.Type.IncrInt, effectDuration, dataobj.absorbInt, true);
							target.affectEffect(Effect.Type.DecrInt, effectDuration, dataobj.absorbInt, true);
							bAbsorbed = true;
						}
						
						if (bAbsorbed)
						{
							dataobj.feedAttr();
							target.dataobj.feedAttr();
						}

						if (dataobj.r_knockbackChance > 0)
						{
							int knockbackRandom = MyUtils.randomInt(1000);
							
							if (knockbackRandom < dataobj.r_knockbackChance)
							{
								target.knockbackBy(this, true, 1f);
							}
						}

						// Curse and slow values are divided by 10 in integer arithmetic: 25
						// becomes 2.
						if (dataobj.r_curseEffect > 0)
						{
							target.curse(dataobj.r_curseEffect / 10);
						}

						if (dataobj.r_slowEffect > 0)
						{
							target.slow(dataobj.r_slowEffect / 10);
						}

						if (dataobj.breakArmorPts > 0)
						{
							target.breakArmor(dataobj.breakArmorPts);
						}

						if (dataobj.hasSkill(Skill.Type.Bloodlust))
						{
							affectEffect(Effect.Type.Bloodlust, dataobj.skill.duration, dataobj.skill.effectPoints, true);
						}
					
						if (dataobj.r_fearChance > 0)
						{
							int fearRandom = MyUtils.randomInt(1000);
							
							if (fearRandom < dataobj.r_fearChance)
							{
								target.fear(dataobj.skill.duration);
							}
						}
					}

					// On-hit effects above are applied before the main damage lands.
					target.playBleedingEffect();
					target.hurt(dmg, magiDmg, this, bCritical, false);
				}
				else
				{
					target.showFlyingMiss();
				}

				// Rolled after hits and misses alike. A follow-up is itself an extra attack that
				// rolls Batter again, so chains can continue.
				if (dataobj.hasSkill(Skill.Type.Batter))
				{
					int percent = dataobj.skill.effectPoints;
					int random = MyUtils.randomInt(100);
					
					if (random < percent)
					{
						delayProcess(0.3f, delegate() 
         				 {
       					 	attemptHurtTarget(target, soundName, true);
       					 });
					}
				}
			}

			if (training > 0)
			{
				if (soundName != null)
				{
					playSoundEffect(soundName, false);
				}
				else
				{
					playSoundEffect("attack_punch", false);
				}
			}
			else
			{
				playSoundEffect("attack_miss", false);
			}
		}

		return training;
	}

	
	/// <summary>
	/// Larger sprites scale ×1.2 (0.2 becomes 0.24). The effect destroys itself after 1.5s.
	/// </summary>
	public GameObject playCastMagicAnimation(float scale = 0.2f)
	{
		GameObject prefab = Resources.Load("Prefabs/anim_cast_magic_prefab", typeof(GameObject)) as GameObject;
		if (prefab != null)
		{
			if (dataobj.isSpriteLarger())
			{
				scale *= 1.2f;
			}

			GameObject obj = Instantiate(prefab);
			obj.transform.SetParent(effectPanel.transform);
			obj.name = "cast magic animation";

			obj.transform.position = getHandPos();

			obj.transform.localScale = new Vector2(scale, scale);
			
			MyUtils.setSortingOrder(obj, getSortingOrder() + 1);

			Destroy(obj, 1.5f);
			
			return obj;
		}
		
		return null;
	}

	/// <summary>
	/// Centaurs get effects widened 1.5× in x and placed at local x 0.2.
	/// </summary>
	private void adjustEffectSpriteScaleAndPos(GameObject gobj)
	{
		if (gobj != null && dataobj != null)
		{
			if (dataobj.type == Monster.Type.Centaur)
			{
				Vector3 vec = gobj.transform.localScale;
				vec.x *= 1.5f;
				gobj.transform.localScale = vec;

				Vector3 vec2 = gobj.transform.localPosition;
				vec2.x = 0.2f;
				gobj.transform.localPosition = vec2;
			}
		}
	}

	/// <summary>
	/// One damage roll is shared by all targets: a roll of 40 with factor 1.5 gives 60. Only the
	/// first affected target gets true for knockbackBy's second argument, and every affected target
	/// is stunned for 3. The shockwave plays even when no target is hit.
	/// </summary>
	public void shockCry(float dmgFactor, float range)
	{
		int randomDamage = dataobj.getRandomActualPhysicalDamage();
		randomDamage = Mathf.RoundToInt(randomDamage * dmgFactor);

		int count = 0;
		List<MonsterSprite> targets = getHostileTargetsWithin(range, true);
		foreach (MonsterSprite monster in targets)
		{
			if (monster.isValid && monster.isAttackable)
			{
				monster.hurt(randomDamage, 0, this);
				monster.knockbackBy(this, count == 0, 4f);
				monster.stun(3);
				
				count++;
			}
		}
		
		playShockwaveAnimation();
	}
}
