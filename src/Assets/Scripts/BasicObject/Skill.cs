/*
 * Holds one skill of a monster: its type, the cooldown, duration and effectPoints loaded from
 * GameManager's prototype JSON, and the code that applies it. getInstance sets the type, replacing
 * Unknown with a random active or passive type, and init then loads the numbers. perform records
 * the caster's sprite, applies the effect to the caster, its friends or its enemies, and restarts
 * remainCooldown. Special types run as a coroutine on that sprite: a prepare phase, a wait of
 * SPECIAL_ACTION_DELAY, the effect, a shorter wait, and then the sprite's action routine resumes.
 * reset and stopSpecialAction cancel that coroutine and undo its tint, and affectMonster adds
 * passive bonuses straight onto the owning Monster.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class Skill {
	
	/// <summary>
	/// These counts must match the enum ranges: 8 active types at 1..8 and 13 passive types at
	/// 101..113. getAllTypeList and getRandomType build types from the counts by offset, so an enum
	/// value added without raising its count is never produced.
	/// </summary>
	public const int	TOTAL_ACTIVE_TYPE = 8;
	public const int 	TOTAL_PASSIVE_TYPE = 13;
	public const int 	TOTAL_SPECIAL_TYPE = 6;
	public const int	TOTAL_TYPE = TOTAL_ACTIVE_TYPE + TOTAL_PASSIVE_TYPE + TOTAL_SPECIAL_TYPE;

	/// <summary>
	/// Used as the duration of every aura effect in place of the loaded duration.
	/// </summary>
	public const int	AURA_DURATION = 3;
	/// <summary>
	/// Seconds _performSpecialAction waits before running a special's effect. Half of it is waited
	/// again afterwards.
	/// </summary>
	public const float	SPECIAL_ACTION_DELAY = 2.0f;
	/// <summary>
	/// Passed to the HurtAround effect and to createAffectableArea for WhirlAttack. SHOCK_CRY_RANGE
	/// plays the same role for ShockCry.
	/// </summary>
	public const float	WHIRL_ATTACK_RANGE = 1f;
	public const float	SHOCK_CRY_RANGE = 2f;
	
	/// <summary>
	/// Active_End, Passive_Begin, Passive_End, Special_Begin and Special_End are not skills. They
	/// are exclusive bounds for isActive, isPassive and isSpecial.
	/// </summary>
	public enum Type {
		Unknown 	= 0,
		// Active: 1~?
		Berserk		= 1,
		Invisible	= 2,
		Illusion	= 3,
		WarRoar		= 4,
		WarStomp	= 5,
		DragonShout	= 6,
		Taunt		= 7,
		Charm		= 8,
		Active_End	= 9,
		// Passive: 101~?
		Passive_Begin	= 100,
		WeaponMastery	= 101,
		ArmorMastery	= 102,
		Batter			= 103,
		Fear			= 104,
		AngelBless		= 105,
		Healer			= 106,
		Warlock			= 107,
		Summoner		= 108,
		MightyAura	 	= 109,
		DodgeAura 		= 110,
		SpeedAura		= 111,
		Anger			= 112,
		Bloodlust		= 113,
		Passive_End		= 114,
		// Special: 901~?
		Special_Begin	= 900,
		ShadowClone		= 901,
		DragonFist		= 902,
		ShockCry		= 903,
		MassChaos		= 904,
		MultipleShoot	= 905,
		WhirlAttack		= 906,
		Special_End		= 907
	};
	
	public Skill.Type				type;
	public int						cooldown;
	public int						duration;
	/// <summary>
	/// Its meaning depends on the type. It is a percentage divided by 100 for Illusion,
	/// ShadowClone, DragonFist and ShockCry, a chance for WarStomp, DragonShout and Charm, and a
	/// value multiplied by 10 in affectMonster.
	/// </summary>
	public int						effectPoints;
	
	/// <summary>
	/// Only affectMonster reads this, so a null owner is harmless until that call.
	/// </summary>
	public Monster					owner;
	
	/// <summary>
	/// Holds the running special-action coroutine so that stopSpecialAction can stop it. It runs on
	/// ownerSprite, not on this object.
	/// </summary>
	protected IEnumerator			specialActionCoroutine;
	/// <summary>
	/// Set to cooldown by a successful perform or by reset, and counted down by decrRemainCooldown.
	/// isAbleToPerform treats 0 or less as ready.
	/// </summary>
	public float					remainCooldown;
	/// <summary>
	/// Assigned at the start of perform. stopOwnerActionImmediately and the special coroutine need
	/// it to be non-null.
	/// </summary>
	public MonsterSprite			ownerSprite;
	/// <summary>
	/// True from the start of the special coroutine until it finishes, and cleared by reset.
	/// </summary>
	public bool						bGoingToPerform;
	
	//--------------------------------------------------
	public Skill() {
		
	}
	
	/// <summary>
	/// An Unknown type is replaced by a random active or passive type, never a special one. The
	/// numbers are loaded only after type is set, because init looks them up by type.
	/// </summary>
	public static Skill getInstance(Type aType, Monster aOwner = null) {
		Skill a = new Skill ();
		
		if (aType == Skill.Type.Unknown) {
			aType = Skill.getRandomType ();
		}
		
		a.type = aType;
		a.owner = aOwner;
		a.init ();
		
		return a;
	}
	////////////////////////////////////////////////////////////////
	// Class Methods
	////////////////////////////////////////////////////////////////
	public static List<Skill.Type> getAllTypeList() {
		// Yields active types 1..8 followed by passive types 101..113, 21 entries in all. Special
		// types are not included.
		List<Skill.Type> list = new List<Skill.Type> ();
		
		// active 
		for (int i = 0; i < TOTAL_ACTIVE_TYPE; i++) {
			Skill.Type aType = (Skill.Type)(1 + i);
			list.Add (aType);
		}
		
		// passive
		for (int i = 0; i < TOTAL_PASSIVE_TYPE; i++) {
			Skill.Type aType = (Skill.Type)(101 + i);
			list.Add (aType);
		}
		
		return list;
	}
	
	public static Skill.Type getRandomType() {
		Skill.Type aType = Skill.Type.Unknown;
		
		// Values below TOTAL_ACTIVE_TYPE map to active type 1+val. Larger values map to passive
		// type 101+(val-8); for example, val 10 gives 103 (Batter).
		int val = MyUtils.randomInt (TOTAL_ACTIVE_TYPE + TOTAL_PASSIVE_TYPE);
		if (val < TOTAL_ACTIVE_TYPE) {
			aType = (Skill.Type)(1 + val);
		} else {
			aType = (Skill.Type)(101 + (val - TOTAL_ACTIVE_TYPE));
		}
		
		return aType;
	}
	
	public static void	log(string str) { MyUtils.log(str); }
	public static void	logWarning(string str) { MyUtils.logWarning(str); }
	public static void	logError(string str) { MyUtils.logError(str); }
	////////////////////////////////////////////////////////////////
	// Instance Methods
	////////////////////////////////////////////////////////////////
	public void	init() {
		// An Unknown type or missing prototype data only logs a warning and leaves cooldown at 0,
		// so the skill counts as ready at all times.
		if (type != Skill.Type.Unknown) {
			JsonData jsonobj = Singleton<GameManager>.Instance.getSkillBasicData( type );
			if (jsonobj != null) {
				loadPrototypeData( jsonobj );
			} else {
				MyUtils.logWarning( "cannot get prototype data!" );
			}
		} else {
			MyUtils.logWarning( "unknown skill type." );
		}
	}
	
	public override string ToString () {
		return ("[Skill: "+type+"]");
	}
	
	/// <summary>
	/// With bClearCooldown the skill is ready at once; otherwise it must wait a full cooldown. The
	/// rest undoes what an interrupted special left behind. It restores the tint unless the sprite
	/// is summoned and stops the shine.
	/// </summary>
	public void reset(bool bClearCooldown = false) {
		remainCooldown = bClearCooldown ? 0 : cooldown;
		stopSpecialAction ();
		bGoingToPerform = false;
		
		if (ownerSprite != null) {
			if (!ownerSprite.bSummoned) {
				ownerSprite.setColor( MyColor.white );
			}
			ownerSprite.stopShine();
		}
	}
	
	/// <summary>
	/// Clamping at 0 keeps the value from drifting further negative on every tick once the skill is
	/// ready.
	/// </summary>
	public void decrRemainCooldown(float val) {
		remainCooldown -= val;
		if (remainCooldown < 0)
			remainCooldown = 0;
	}
	
	/// <summary>
	/// Called at the start of each special cast to cancel whatever the owner sprite was doing.
	/// ownerSprite must already be set.
	/// </summary>
	public void stopOwnerActionImmediately() {
		ownerSprite.stop ();
		ownerSprite.stand (true);
		ownerSprite.stopNextActionRoutine ();
		ownerSprite.unRunning();
	}
	
	
	/// <summary>
	/// Passive skills ignore the cooldown entirely.
	/// </summary>
	public bool isAbleToPerform() {
		if (isPassive () || remainCooldown <= 0) {
			return true;
		} else {
			return false;
		}
	}
	
	public bool isActive() {
		// Strict comparisons leave out the marker values, so Active_End and Unknown are not
		// active.
		return ( (int)type > (int)Skill.Type.Unknown && (int)type < (int)Skill.Type.Active_End);
	}
	
	public bool isPassive() {
		return ( (int)type > (int)Skill.Type.Passive_Begin && (int)type < (int)Skill.Type.Passive_End);
	}
	
	public bool isSpecial() {
		return ( (int)type > (int)Skill.Type.Special_Begin && (int)type < (int)Skill.Type.Special_End);
	}
	
	public bool isAura() {
		return (type == Skill.Type.MightyAura || type == Skill.Type.DodgeAura || type == Skill.Type.SpeedAura);
	}
	
	public bool isHasOwnAnimation() {
		return isSpecial ();
	}
	
	/// <summary>
	/// The localized key comes from the integer value; for example, WarRoar becomes "S_SKILL_4".
	/// </summary>
	public static string	getNameByType(Skill.Type type) {
		string str = "S_SKILL_"+(int)type;
		return MyUtils.getString( str );
	}
	
	public string	getName() {
		return getNameByType (type);
	}
	
	public string	getDesc() {
		string str = "S_SKILL_DESC_"+(int)type;
		// cooldown, duration and effectPoints are passed in that order as format arguments to the
		// description string.
		return MyUtils.getString( str, cooldown.ToString(), duration.ToString(), effectPoints.ToString() );
	}
	
	// passive skill
	public void affectMonster() {
		if (owner != null) {
			switch (type) {
			case Skill.Type.Warlock :
				owner.r_extraDestMagicPower += effectPoints * 10;
				break;
			case Skill.Type.Healer :
				owner.r_extraPosMagicPower += effectPoints * 10;
				break;
			case Skill.Type.Summoner :
				owner.r_extraSumMagicPower += effectPoints * 10;
				break;
			case Skill.Type.Fear :
				owner.r_fearChance += effectPoints * 10;
				break;
			}
		} else {
			MyUtils.logWarning( "owner is null!" );
		}
	}
	
	/// <summary>
	/// Returns true and restarts the cooldown for every type listed in the switch. Passive types
	/// without a case, such as WeaponMastery, and Unknown return false and leave the cooldown
	/// untouched. For special types, true is returned at once while the effect itself lands after
	/// the coroutine's delay.
	/// </summary>
	public bool perform(MonsterSprite master, List<MonsterSprite> friends, List<MonsterSprite> enemies) {
		bool bSuccess = false;
		
		ownerSprite = master;
		
		switch (type) {
		case Skill.Type.Berserk :
			ownerSprite.affectEffect( Effect.Type.Berserk, duration, effectPoints, true, 0f );
			bSuccess = true;
			break;
		case Skill.Type.Invisible :
			ownerSprite.affectEffect( Effect.Type.Invisible, duration, effectPoints, true, 0f );
			bSuccess = true;
			break;
		case Skill.Type.Illusion :
			// effectPoints is read as a percentage; for example, 40 becomes a rate of 0.4 for the
			// 3 illusions.
			float rate = (float)effectPoints / 100f;
			ownerSprite.createIllusions(3, rate, duration);
			bSuccess = true;
			break;
		case Skill.Type.WarRoar :
			SoundManager.play("war_roar", 0f, false);
			foreach (MonsterSprite friend in friends) {
				// Only friends that are both valid and actionable receive the effect. The same
				// filter is used for the enemy loops below.
				if ( friend.isValid && friend.isActionable ) {
					friend.affectEffect( Effect.Type.WarRoar, duration, effectPoints, true, 0f );
				}
			}
			bSuccess = true;
			break;
		case Skill.Type.WarStomp :
			SoundManager.play("war_stomp", 0f, false);
			foreach (MonsterSprite enemy in enemies) {
				if ( enemy.isValid && enemy.isActionable ) {
					enemy.jump( 0, 0, 0.2f );
					// Every eligible enemy is knocked up, but only those that pass the
					// effectPoints chance are stunned, with 0 effect points.
					if (MyUtils.chance(effectPoints)) {
						enemy.affectEffect( Effect.Type.Stunned, duration, 0, true, 0f );
					}
				}
			}
			bSuccess = true;
			break;
		case Skill.Type.DragonShout :
			SoundManager.play("dragon_shout", 0f, false);
			foreach (MonsterSprite enemy in enemies) {
				// Here effectPoints is used both as the chance of applying Fragile and as its
				// strength.
				if ( enemy.isValid && enemy.isActionable && MyUtils.chance(effectPoints) ) {
					enemy.affectEffect( Effect.Type.Fragile, duration, effectPoints, true, 0f );
				}
			}
			bSuccess = true;
			break;
		case Skill.Type.Taunt :
			SoundManager.play("taunt", 0f, false);
			foreach (MonsterSprite enemy in enemies) {
				if ( enemy.isValid && enemy.isActionable ) {
					enemy.affectEffect( Effect.Type.Taunt, duration, effectPoints, true, 0f );
					// Taunt points each enemy at the caster and stops its current action so that
					// it retargets.
					enemy.targetEnemy = ownerSprite;
					enemy.stop ();
				}
			}
			bSuccess = true;
			break;
		case Skill.Type.Charm :
			// Makes up to 3 random picks. The first enemy without Chaos receives it and the loop
			// ends. An enemy that already has Chaos is removed from the caller's list so it can't
			// be picked again, which means the passed list is modified. Perform still reports
			// success if no pick lands.
			for (int n = 0; n < 3; n++) {
				int t = MyUtils.randomInt( enemies.Count );
				if ( t < enemies.Count ) {
					MonsterSprite target = enemies[t];
					
					if ( !target.dataobj.hasEffect(Effect.Type.Chaos) ) {
						target.affectEffect( Effect.Type.Chaos, duration, effectPoints, true, 0f );
						break;
					} else { // remove monster
						enemies.RemoveAt( t );
					}
				} else {
					MyUtils.logWarning( "index exceeds list count" );
				}
			}
			bSuccess = true;
			break;
		case Skill.Type.MightyAura :
			foreach (MonsterSprite friend in friends) {
				if ( friend.isValid && friend.isActionable ) {
					// Auras use AURA_DURATION rather than the loaded duration.
					friend.affectEffect( Effect.Type.MightyAura, Skill.AURA_DURATION, effectPoints, true, 0f );
				}
			}
			bSuccess = true;
			break;
		case Skill.Type.DodgeAura :
			foreach (MonsterSprite friend in friends) {
				if ( friend.isValid && friend.isActionable ) {
					friend.affectEffect( Effect.Type.DodgeAura, Skill.AURA_DURATION, effectPoints, true, 0f );
				}
			}
			bSuccess = true;
			break;
		case Skill.Type.SpeedAura :
			foreach (MonsterSprite friend in friends) {
				if ( friend.isValid && friend.isActionable ) {
					friend.affectEffect( Effect.Type.SpeedAura, Skill.AURA_DURATION, effectPoints, true, 0f );
				}
			}
			bSuccess = true;
			break;
			
			
		case Skill.Type.ShadowClone :
			// After the delay, this casts 3 ghosts at the rate effectPoints/100, places each at
			// the caster's feet and makes it jump 2 units at a random angle. When a ghost lands,
			// it holds its routine for 0.5 s and then resumes it.
			performSpecialAction(delegate() {
				float rate2 = (float)effectPoints / 100f;
				List<MonsterSprite> ghosts = ownerSprite.castGhosts(3, rate2, duration);
				
				Vector2 srcPos = ownerSprite.getFootPos();
				ownerSprite.playSmokeAnimation(true);
				SoundManager.play("create_ghost_sound", 0f, false);
				
				foreach (MonsterSprite ghost in ghosts) {
					// Each iteration gets its own local, which the onJumpCB and delayProcess
					// closures capture.
					MonsterSprite ms = ghost;
					ms.stopNextActionRoutine();
					ms.setFootPos( srcPos );
					
					int ang = MyUtils.randomInt(360);
					Vector2 tarPos = MyUtils.getPosWithAngleFromPos( srcPos, ang, 2f );
					ms.onJumpCB = delegate(MyObject obj){
						ms.stopNextActionRoutine();
						ms.delayProcess ( 0.5f, delegate() {
							ms.reProcessNextActionRoutine(false);
						});
					}; 
					
					ms.jumpTo( tarPos, 1f );
				}
			}, null);
			bSuccess = true;
			break;
		case Skill.Type.DragonFist :
			performSpecialAction(delegate() {
				// The target is chosen when the callback runs, from the enemies list as it stands
				// then. Damage is a random physical roll scaled by effectPoints/100 and rounded;
				// for example, 50 at 150 points gives 75.
				if (enemies.Count > 0) {
					ownerSprite.playCastMagicAnimation( 0.2f );
					
					int n = MyUtils.randomInt( enemies.Count );
					ownerSprite.playCastMagicAnimation( 0.2f );
					
					MonsterSprite target = enemies[n];
					if ( target.isValid ) {
						int damage = ownerSprite.dataobj.getRandomActualPhysicalDamage();
						float rate3 = (float)effectPoints / 100f;
						damage = Mathf.RoundToInt( damage * rate3 );
						
						ownerSprite.createTornado(target, damage, duration);
						SoundManager.play("tornado", 0f, false);
					}
				}
			}, null);
			bSuccess = true;
			break;
		case Skill.Type.ShockCry :
			performSpecialAction(delegate() {
				float rate3 = (float)effectPoints / 100f;
				ownerSprite.shockCry( rate3, Skill.SHOCK_CRY_RANGE );
			}, delegate(){
				// The prepare callback shows the affected area during the wait, before the cry
				// itself.
				ownerSprite.createAffectableArea( Skill.SHOCK_CRY_RANGE );
			});
			bSuccess = true;
			break;
		case Skill.Type.MassChaos :
			performSpecialAction(delegate() {
				int n = 0;
				foreach (MonsterSprite enemy in enemies) {
					if ( enemy.isValid && enemy.isAttackable ) {
						// Passes true only for the first affected enemy, so the sound plays once.
						enemy.affectEffect( Effect.Type.Chaos, duration, effectPoints, n==0, 0f ); // play sound once
						n++;
					}
				}
			}, null);
			bSuccess = true;
			break;
		case Skill.Type.MultipleShoot :
			// The caster runs 5 units at a random angle with walk speed 10. Both the arrival
			// delegate and the cannot-move delegate go to multipleShootOnStopped, so the shot
			// happens either way.
			performSpecialAction(delegate() {
				Vector2 srcPos = ownerSprite.getFootPos();
				
				int ang = MyUtils.randomInt(360);
				float dist = 5;
				Vector2 tarPos = MyUtils.getPosWithAngleFromPos( srcPos, ang, dist );
				
				ownerSprite.setWalkSpeed(10f);
				ownerSprite.becomeInvincible(false);
				ownerSprite.running();
				
				ownerSprite.controlMoveTo( tarPos );
				ownerSprite.moveTo(tarPos, new MonsterSprite.TmpArriveDelegate(this.multipleShootOnStopped), new MonsterSprite.TmpCantMoveDelegate(this.multipleShootOnStopped), true);
			}, null);
			bSuccess = true;
			break;
		case Skill.Type.WhirlAttack :
			performSpecialAction(delegate() {
				ownerSprite.affectEffect( Effect.Type.HurtAround, duration, effectPoints, true, WHIRL_ATTACK_RANGE ); // sound once here
			}, delegate() {
				ownerSprite.createHoldingWeapon();
				ownerSprite.createAffectableArea( WHIRL_ATTACK_RANGE );
			});
			bSuccess = true;
			break;
		}
		
		// Only a handled type restarts the cooldown.
		if (bSuccess) {
			remainCooldown = cooldown;
		}
		
		return bSuccess;
	}
	
	/// <summary>
	/// Stopping first means one skill never runs two special coroutines at once. The IEnumerator is
	/// stored so it can be stopped later.
	/// </summary>
	private void performSpecialAction(MyUtils.MyCallback callback, MyUtils.MyCallback prepareCallback = null) {
		stopSpecialAction();
		
		specialActionCoroutine = _performSpecialAction(callback, prepareCallback);
		ownerSprite.StartCoroutine( specialActionCoroutine );
	}
	
	/// <summary>
	/// Stopping mid-wait leaves the red tint, the shine and bGoingToPerform in place. reset clears
	/// these after calling this method.
	/// </summary>
	public void stopSpecialAction() {
		if (specialActionCoroutine != null) {
			ownerSprite.StopCoroutine( specialActionCoroutine );
			specialActionCoroutine = null;
		}
	}
	
	/// <summary>
	/// Tints the caster red and runs prepareCallback, then waits SPECIAL_ACTION_DELAY, clears the
	/// tint and runs callback. It then waits half the delay, 1 s at 2.0, before handing control
	/// back to the action routine.
	/// </summary>
	private IEnumerator _performSpecialAction(MyUtils.MyCallback callback, MyUtils.MyCallback prepareCallback = null) {
		bGoingToPerform = true;
		
		stopOwnerActionImmediately();
		ownerSprite.take ();
		ownerSprite.playTransferEffect();
		ownerSprite.setColor( new Color32(255, 50, 50, 255) ); 
		
		ownerSprite.shine(0.2f);
		SoundManager.play("hero_perform_skill2", 0f, false);
		
		if (prepareCallback != null) {
			prepareCallback();
		}
		
		yield return new WaitForSeconds( SPECIAL_ACTION_DELAY );
		
		ownerSprite.setColor( MyColor.white );
		ownerSprite.stopShine();
		
		if (callback != null) {
			callback();
		}
		
		yield return new WaitForSeconds( SPECIAL_ACTION_DELAY/2f );
		
		ownerSprite.updateDisplayByEnemyType();
		ownerSprite.reProcessNextActionRoutine(false);
		
		bGoingToPerform = false;
	}
	
	/// <summary>
	/// Undoes the sprint set up in perform, fires the shots with effectPoints as the first
	/// argument, and resumes the action routine after 1 s.
	/// </summary>
	private void multipleShootOnStopped (MonsterSprite master) {
		if (ownerSprite != null) {
			ownerSprite.initWalkSpeed();
			ownerSprite.becomeNonInvincible (false);
			ownerSprite.unRunning();
			
			ownerSprite.shootMultiple( effectPoints, 1, 10 );
			
			ownerSprite.delayProcess( 1f, delegate() {
				ownerSprite.reProcessNextActionRoutine(false);
			});
		} else {
			logWarning ("ownerSprite is null!");
		}
	}
	////////////////////////////////////////////////////////////////
	// prototype loader
	////////////////////////////////////////////////////////////////
	public static Dictionary<string, int> getPrototypeAttr(Skill.Type aType) {
		Dictionary<string, int> dict = new Dictionary<string, int> ();
		
		JsonData jsonobj = Singleton<GameManager>.Instance.getSkillBasicData(aType);
		
		dict.Add ("cooldown", jsonobj ["cooldown"].AsInt);
		dict.Add ("duration", jsonobj ["duration"].AsInt);
		dict.Add ("effectPoints", jsonobj ["effectPoints"].AsInt);
		
		return dict;
	}
	
	/// <summary>
	/// A missing key or failed conversion is caught and logged, and the method returns false.
	/// Fields assigned before the failure keep their new values.
	/// </summary>
	public bool loadPrototypeData(JsonData jsonobj) {
		try {
			cooldown = jsonobj ["cooldown"].AsInt;
			duration = jsonobj ["duration"].AsInt;
			effectPoints = jsonobj ["effectPoints"].AsInt;
			
			return true;
		} catch (System.Exception e) {
			MyUtils.logError ("get exception: " + e);
		}
		return false;
	}
}
