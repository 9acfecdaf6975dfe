/*
 * Holds one timed status effect on a monster: its type, remaining duration, strength as a
 * percentage (workingPoints), its owner Monster and its owner MonsterSprite. affectMonster applies
 * the effect's visuals, sounds and stat changes when it starts, and unaffectMonster undoes them
 * when it ends; both need owner and ownerSprite set first and only log a warning if either is
 * null. decreseRemainTime counts the duration down and reports expiry. periodCall adds elapsed
 * time and lets HurtAround strike through perform. The static helpers classify a type: whether it
 * can affect a boss, whether it changes basic attributes, whether it can accumulate, and its
 * default duration.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class Effect {
	/// <summary>
	/// Member names become sprite keys through type.ToString() in updateOwnerDisplay and
	/// unaffectMonster, so renaming a member changes the key used to both create and remove its
	/// effect sprite.
	/// </summary>
	public enum Type {

		#region Positive Effect
		Unknown,
		RestoreHp,
		Berserk,
		Invisible,
		WarRoar,
		Fragile,	// Effect that can be switched off by buff: ex: physicial fragile, magic fragile,... etc.
		Taunt,	

		MightyAura,
		DodgeAura,	
		SpeedAura,	
		#endregion Positive Effect

		#region Negative Effect
		Anger,
		Bloodlust,

		Fear,
		Stunned,
		Chaos,		
		Curse,
		BreakArmor,	//	break the target armor, outputs the same DPS to the target.
		Slow,

		IncrCon,
		IncrStr,
		IncrDex,
		IncrInt,

		DecrCon,
		DecrStr,
		DecrDex,
		DecrInt,

		Frozen,
		Poison,

		Giant,

		HurtAround,

		CriticalHitUp,	// for Aura

		AttackSpeedUp,	// for Aura

		DodgeUp,		// for Aura

		ArmorClassUp,	// for Aura
		#endregion Negative Effect
	}

	public Effect.Type type;
	/// <summary>
	/// Counted down by one on each decreseRemainTime call, so it is measured in those calls rather
	/// than in seconds.
	/// </summary>
	public int remainTime;
	/// <summary>
	/// perform scales HurtAround damage by workingPoints/100, and affectMonster tints Anger and
	/// Bloodlust by 1 - workingPoints/50.
	/// </summary>
	public int workingPoints;	// 0-100, defines how much percentage of the influential factor is worked.

	public Monster owner;
	public MonsterSprite ownerSprite;
	/// <summary>
	/// Grows in periodCall and is set back to 0 by perform whenever perform actually deals damage.
	/// </summary>
	public float elaspedTime;	// for periodical effect such as parlysis, poison,... etc.
	/// <summary>
	/// Radius passed to getHostileTargetsWithin when HurtAround looks for targets.
	/// </summary>
	public float range;

	/// <summary>
	/// Only gates playSoundEffect; the HurtAround sounds go straight to SoundManager, so they play
	/// even when this is false.
	/// </summary>
	public bool bPlaySoundEffect = true;

	/// <summary>
	/// Used here as the default duration of Fear.
	/// </summary>
	public const int CHANGE_ATTR_DURATION = 3;

	public Effect() {
	}

	/// <summary>
	/// Leaves owner, ownerSprite and range at their defaults, so the caller must set them before
	/// affectMonster, perform or ToString.
	/// </summary>
	public static Effect getInstance(Effect.Type type, int remainTime, int workingPoints) {
		return new Effect () {
			type = type,
			remainTime = remainTime,
			workingPoints = workingPoints
		};
	}

	public override string ToString () {
		// Reads owner.name, so owner must be set before this is logged.
		return "[Effect: " + type + "] remainTime: " + remainTime + ", workingPoints: " + workingPoints + ", owner: " + owner.name;
	}

	public static void log(string str) {
		MyUtils.log (str);
	}

	public static void logWarning(string str) {
		MyUtils.logWarning (str);
	}

	public static void logError(string str) {
		MyUtils.logError (str);
	}

	/// <summary>
	/// Only Chaos and Fear are refused, and only for monsters where isBoss(true) is true; every
	/// other type and monster pair returns true.
	/// </summary>
	public static bool isAbleToAffect(Effect.Type aType, Monster m) {
		if (aType == Type.Chaos || aType == Type.Fear) {
			if (m.isBoss (true)) {
				MyUtils.log ("boss or hero won't be affected with chaos or fear.");
				return false;
			}
		}
		return true;
	}

	void playSoundEffect(string soundName, float pitchOffset=0f, bool bShouldCheck=false) {
		if (bPlaySoundEffect) {
			SoundManager.play (soundName, 0, false);
		}
	}

	// Stop action and prepare for next action
	public void stopOwnerActionImmediately () {
		ownerSprite.stop (); 
		ownerSprite.stand (true); 
		ownerSprite.unattract (); 
		ownerSprite.reProcessNextActionRoutine ();
	}

	public void updateOwnerDisplay() {
		// Needs the sprite to be active in the hierarchy. Types with no case below get no visual
		// change.
		if (owner != null && ownerSprite != null && ownerSprite.gameObject.activeInHierarchy) {
			switch (type) {
			case Type.Berserk:
				owner.tmpDisplayColor = new Color32 ((byte)255, (byte)90, (byte)32, (byte)255);
				// Berserk and Invisible set a temporary tint or opacity and then call
				// restoreSprites to redraw; unaffectMonster reverses both the same way.
				ownerSprite.restoreSprites ();
				break;
			case Type.Invisible:
				ownerSprite.setOpacity (0.3f);
				ownerSprite.restoreSprites ();
				break;
			case Type.WarRoar:
				ownerSprite.createEffect1Animation (type.ToString(), new Color32 ((byte)254, (byte)73, (byte)24, (byte)160) );
				ownerSprite.playAttackUpEffect ();
				break;
			case Type.MightyAura:
				ownerSprite.createAuraAnimation (type.ToString(), new Color32 ((byte)254, (byte)73, (byte)24, (byte)160) );
				break;
			case Type.DodgeAura:
				ownerSprite.createAuraAnimation (type.ToString(), new Color32 ((byte)24, (byte)254, (byte)254, (byte)160) );
				break;
			case Type.SpeedAura:
				ownerSprite.createAuraAnimation (type.ToString(), new Color32 ((byte)246, (byte)207, (byte)81, (byte)160) );
				break;
			case Type.Fear:
				ownerSprite.createFearAnimation (type.ToString() );
				break;
			case Type.Stunned:
				ownerSprite.createStunnedAnimation (type.ToString() );
				break;
			case Type.Chaos:
				ownerSprite.createChaosAnimation (type.ToString() );
				break;
			case Type.Fragile:
				ownerSprite.createFragileAnimation (type.ToString() );
				break;
			case Type.Taunt:
				ownerSprite.createTauntAnimation (type.ToString() );
				break;
			case Type.Curse:
				ownerSprite.createCurseAnimation (type.ToString() );
				break;
			case Type.Slow:
				ownerSprite.createSlowAnimation (type.ToString() );
				break;
			case Type.BreakArmor:
				// BreakArmor reuses the fragile animation, but it is keyed by its own type name,
				// so its removal targets only this sprite.
				ownerSprite.createFragileAnimation (type.ToString() );
				break;
			case Type.Frozen:
				ownerSprite.playFrozenEffect ();
				break;
			case Type.Poison:
				ownerSprite.playPoisionEffect ();
				break;
			}// end switch
		}// end if
		else {
			MyUtils.logWarning ("owner or ownerSprite is null!");
		}
	}

	/// <summary>
	/// Calls updateOwnerDisplay before the type-specific logic. Berserk, SpeedAura, Fear and Slow
	/// call initWalkSpeed here and again in unaffectMonster, so speed is recalculated both when the
	/// effect starts and when it ends.
	/// </summary>
	public void affectMonster () {
		if (owner != null && ownerSprite != null) {
			updateOwnerDisplay ();

			switch (type) {
			case Type.Berserk:
				ownerSprite.initWalkSpeed ();
				playSoundEffect ("berserk");
				break;
			case Type.Invisible:
				playSoundEffect ("become_invisible");
				break;
			case Type.SpeedAura:
				ownerSprite.initWalkSpeed ();
				break;

				// power up self attributes
			case Type.Anger:
				owner.feedAttr(1f, true);
				// Example: workingPoints 20 gives ratio 0.6, so the green and blue channels of
				// displayColor drop to 60% and red is left unchanged.
				float ratio = 1 - ((float)workingPoints/50);	// ex: 0.8*g, 0.8*b so display color is red. workingPoints more than 50 will feed display color negative!
				Color aColor = owner.displayColor;
				aColor.g *= ratio;
				aColor.b *= ratio;
				owner.tmpDisplayColor = aColor;
				ownerSprite.restoreSprites ();
				break;
			case Type.Giant:
				// Saves the hp and mp fractions before feedAttr changes the maxima, then restores
				// the same fractions. Example: hp 50 of maxHp 100 is 0.5; if maxHp becomes 150, hp
				// is set to 75.
				float hpPercent = (float)owner.hp / (float)owner.maxHp;
				float mpPercent = (float)owner.mp / (float)owner.maxMp;
				owner.feedAttr(1f, false);
				MyUtils.log ("hp percent: " + hpPercent + ", mp percent: " + mpPercent);
				owner.hp = Mathf.RoundToInt (owner.maxHp * hpPercent);
				owner.mp = Mathf.RoundToInt (owner.maxMp * mpPercent);
				break;
			case Type.Bloodlust:
				// Bloodlust uses the same tint formula as Anger but does not call feedAttr.
				ratio = 1 - ((float)workingPoints/50);	// ex: 0.8*g, 0.8*b so display color is red. workingPoints more than 50 will feed display color negative!
				Color bColor = owner.displayColor;
				bColor.g *= ratio;
				bColor.b *= ratio;
				owner.tmpDisplayColor = bColor;
				ownerSprite.restoreSprites ();
				break;

				// cause bad effect to monster
			case Type.Fear:
				stopOwnerActionImmediately ();
				ownerSprite.initWalkSpeed();
				playSoundEffect ("fear");
				// Only a Player sprite loses input control; other sprites are just stopped and
				// slowed.
				if (ownerSprite is Player) {
					Player player = (Player)ownerSprite;
					player.makeUncontrollable ();
				}
				break;
			case Type.Stunned:
				stopOwnerActionImmediately ();
				playSoundEffect ("stun");
				break;
			case Type.Frozen:
				stopOwnerActionImmediately ();
				playSoundEffect ("frozen", 0, true);
				break;
			case Type.Chaos:
				playSoundEffect ("chaos");
				if (ownerSprite is Player) {
					Player chaosPlayer = (Player)ownerSprite;
					chaosPlayer.makeUncontrollable ();
				}
				break;			
			case Type.Slow:
				ownerSprite.initWalkSpeed ();
				playSoundEffect ("slow");
				break;

			// perform(true) forces an immediate hit regardless of elaspedTime, and that hit resets
			// elaspedTime to 0.
			case Type.HurtAround:
				ownerSprite.createWhirlAttackAnimation ();
				SoundManager.play ("whirl_attack");
				perform (true);
				break;
			case Type.Poison:
				// protect from excuting default switch
				break;
			default:
				break;
			}
		}// end if
		else {
			MyUtils.logWarning ("owner or ownerSprite is null!");
		}
	}

	public void unaffectMonster () {
		if (owner != null && ownerSprite != null) {
			// Removes the sprite that updateOwnerDisplay created under the same type name, before
			// any type-specific undo runs.
			ownerSprite.removeEffectSprite (type.ToString ());

			switch (type) {
			case Type.Berserk:
				ownerSprite.initWalkSpeed ();
				// An all-zero Color32 clears the temporary tint set while the effect was active.
				owner.tmpDisplayColor = new Color32 (0, 0, 0, 0);
				ownerSprite.restoreSprites ();
				break;
			case Type.Invisible:
				ownerSprite.setOpacity (1f);
				ownerSprite.restoreSprites ();
				break;
			case Type.SpeedAura:
			case Type.Slow:
				ownerSprite.initWalkSpeed ();
				break;
			case Type.Anger:
				owner.feedAttr(1f, true);
				owner.tmpDisplayColor = new Color32 (0, 0, 0, 0);
				ownerSprite.restoreSprites ();
				break;
			case Type.Giant:
				float hpPercent = (float)owner.hp / (float)owner.maxHp;
				float mpPercent = (float)owner.mp / (float)owner.maxMp;
				owner.feedAttr(1f, false);
				MyUtils.log ("hp percent: " + hpPercent + ", mp percent: " + mpPercent);
				owner.hp = Mathf.RoundToInt (owner.maxHp * hpPercent);
				owner.mp = Mathf.RoundToInt (owner.maxMp * mpPercent);
				break;
			case Type.Bloodlust:
				owner.tmpDisplayColor = new Color32 (0, 0, 0, 0);
				ownerSprite.restoreSprites ();
				break;
			case Type.Fear:
				ownerSprite.initWalkSpeed ();
				if (ownerSprite is Player) {
					Player player = (Player)ownerSprite;
					player.makeControllable ();
				}
				break;
			case Type.Chaos:
				if (ownerSprite is Player) {
					Player chaosPlayer = (Player)ownerSprite;
					chaosPlayer.makeControllable ();
				}
				break;
				#region for daytime use
			// affectMonster has no case for these attribute types; only removal calls feedAttr for
			// them.
			case Type.IncrCon:
			case Type.IncrStr:
			case Type.IncrDex:
			case Type.IncrInt:
			case Type.DecrCon:
			case Type.DecrStr:
			case Type.DecrDex:
			case Type.DecrInt:
				owner.feedAttr (1f, true);
				break;
				#endregion

			case Type.Frozen:
				// On thaw the owner takes 5% to 10% of maxHp, scaled by its ice-resist factor and
				// passed as the second hurt argument. Example: maxHp 200 with dp 0.07 gives 14; a
				// factor of 0.5 brings it to 7.
				float dp = MyUtils.randomWithin (0.05f, 0.1f);
				int pDamage = Mathf.RoundToInt (owner.maxHp * dp);
				float factor = Monster.getResistFactor (owner.r_iceResist);
				pDamage = Mathf.RoundToInt (pDamage * factor);
				ownerSprite.hurt (0, pDamage);
				ownerSprite.resetFreezeCount ();
				break;

			case Type.Poison:
				ownerSprite.removePoisonEffect ();
				break;

			case Type.HurtAround:
				// Lets the owner choose its next action and removes the whirl animation created in
				// affectMonster.
				ownerSprite.reProcessNextActionRoutine ();
				ownerSprite.removeWhirlAttackAnimation ();
				break;

			default:
				break;
			}
		}// end if
		else {
			MyUtils.logWarning ("owner or ownerSprite is null!");
		}
	}
		
	/// <summary>
	/// Time accumulates for every type, but only HurtAround passes isAbleToPerfomPerPeriod.
	/// </summary>
	public void periodCall(float interval) {
		elaspedTime += interval;
		if (isAbleToPerfomPerPeriod ()) {
			perform ();
		}	
	}

	public bool isAbleToPerfomPerPeriod() {
		if (type == Effect.Type.HurtAround) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Perform specific effect if elaspedTime exceeed 0.3f
	/// </summary>
	/// <returns><c>true</c>, if performed, <c>false</c> otherwise.</returns>
	public bool perform(bool bForce=false) {
		// For HurtAround, each call turns the owner at random (50% chance) and shows its weapon,
		// but damage is dealt only once elaspedTime reaches 0.3 or bForce is true.
		bool res = false;	
		switch (type) {
		case Type.HurtAround:

			ownerSprite.changeDirection (MyUtils.chance (50));

			ownerSprite.take ();
			ownerSprite.createHoldingWeapon (owner.weapon);

			if (elaspedTime >= 0.3f || bForce) {
				// Example: a rolled damage of 40 with workingPoints 50 gives 20 to each attackable
				// hostile within range.
				int pDamage = ownerSprite.dataobj.getRandomActualPhysicalDamage ();
				float factor = workingPoints / 100f;
				pDamage = Mathf.RoundToInt (pDamage * factor);

				int sCount = 0;
				List<MonsterSprite> sprites = ownerSprite.getHostileTargetsWithin( range  , true);
				foreach (MonsterSprite sprite in sprites) {
					if (sprite.isAttackable) {
						if (sCount == 0) {
							// The slash sound plays once per strike, at the first attackable
							// target; if no target is attackable, no sound plays.
							SoundManager.play ("attack_slash");
						}
						sprite.hurt (pDamage, 0, ownerSprite, false);
						sprite.playBleedingEffect ();
						sCount++;
					}
				}
				// Set even when no target was hit, so the timer still resets to 0.
				res = true;
			}
			break;
		default:
			break;
		}
		if (res) {
			elaspedTime = 0;
		}
		return res;
	}

	/// <summary>
	/// Whether will affect monter's basic attrinbutes.
	/// </summary>
	public bool isWillAffectBasicAttribute() {
		return isWillAffectBasicAttribute (type);
	}

	/// <summary>
	/// True only for Anger and the eight Incr/Decr attribute types.
	/// </summary>
	public static bool isWillAffectBasicAttribute(Effect.Type aType) {
		bool res = false;
		switch (aType) {
		case Type.Anger:
		case Type.IncrCon:
		case Type.IncrStr:
		case Type.IncrDex:
		case Type.IncrInt:
		case Type.DecrCon:
		case Type.DecrStr:
		case Type.DecrDex:
		case Type.DecrInt:
			res = true;
			break;
		default:
			res = false;
			break;
		}// end Type switch
		return res;
	}

	public bool isAbleToAccumulate() {
		return isAbleToAccumulate (type);
	}

	/// <summary>
	/// True for Anger, Bloodlust, BreakArmor and the eight Incr/Decr types; this class does not
	/// decide what accumulating does.
	/// </summary>
	public static bool isAbleToAccumulate(Effect.Type aType) {
		bool res = false;
		switch (aType) {
		case Type.Anger:
		case Type.Bloodlust:
			res = true;
			break;

		case Type.BreakArmor:
			res = true;
			break;

		case Type.IncrCon:
		case Type.IncrStr:
		case Type.IncrDex:
		case Type.IncrInt:
		case Type.DecrCon:
		case Type.DecrStr:
		case Type.DecrDex:
		case Type.DecrInt:
			res = true;
			break;
		default:
			res = false;
			break;
		}// end Type switch
		return res;
	}

	/// <summary>
	/// Decrese the remain time.
	/// </summary>
	/// <returns><c>true</c>, if expired, <c>false</c> otherwise.</returns>
	public bool decreseRemainTime() {
		// Decrements before testing. Example: Frozen starting at 4 goes 3, 2, then 1, where the
		// disappear effect and sound play one call early, then 0, which returns true.
		remainTime--;

		if (remainTime <= 0) {
			return true;
		} else {
			if (remainTime == 1 && type == Type.Frozen) {
				ownerSprite.playFrozenDisappearEffect ();
				playSoundEffect ("frozen_disappear", 0, true);
			}
		}
		return false;
	}

	/// <summary>
	/// Gets the default duration.
	/// </summary>
	public int getDefaultDuration() {
		return getDefaultDuration (type);
	}

	/// <summary>
	/// Gets the default duration.
	/// </summary>
	/// <returns>The default duration.</returns>
	/// <param name="aType">Type.</param>
	public static int getDefaultDuration(Effect.Type aType) {
		// Returns 0 for any type without a case, including every positive effect and Chaos.
		int res = 0;
		switch (aType) {
		// Negative Effect
		case Type.Stunned:
			res = 2;
			break;

		// Negative Effect
		case Type.Fear:
			res = CHANGE_ATTR_DURATION;
			break;

		case Type.Curse:
			res = 5;
			break;

		case Type.BreakArmor:
			res = 5;
			break;

		case Type.Slow:
			res = 5;
			break;

		case Type.IncrCon:
		case Type.IncrStr:
		case Type.IncrDex:
		case Type.IncrInt:
		case Type.DecrCon:
		case Type.DecrStr:
		case Type.DecrDex:
		case Type.DecrInt:
			res = 3;
			break;

		case Type.Frozen:
			res = 4;
			break;

		case Type.Poison:
			res = 10;
			break;

		default:
			res = 0;
			break;
		}
		return res;
	}
}
