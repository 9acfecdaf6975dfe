/*
 * A monster talent of one of 39 types, whose baseEffect is loaded from GameManager's prototype
 * JSON. Its level comes from the owner's level in steps of LEVEL_GAP_FACTOR, capped at MAX_LEVEL,
 * and its effect is baseEffect times that level. affectMonster applies the effect to the owner in
 * one of two passes chosen by bBasicAttr: a percentage multiplier on the four base stats, or
 * additive bonuses on everything else. Name and description strings are keyed by the type's
 * integer value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class Talent {

	/// <summary>
	/// Must equal the highest enum value, since getTypeList and getRandomType produce types
	/// 1..TOTAL_TYPE by offset.
	/// </summary>
	public const int	TOTAL_TYPE = 39;
	/// <summary>
	/// Owner levels per talent level.
	/// </summary>
	public const int	LEVEL_GAP_FACTOR = 20;
	public const int	MAX_LEVEL = 5;

	public enum Type {
		// stat
		Unknown				= 0,
		Constitution		= 1,
		Strength			= 2,
		Dexterity			= 3,
		Intelligence		= 4,
		// Elemental damage
		FireDamage			= 5,
		IceDamage			= 6,
		LightningDamage		= 7,
		PoisonDamage		= 8,
		// Magic resist
		FireResist			= 9,
		IceResist			= 10,
		LightningResist		= 11,
		PoisonResist		= 12,
		MagicResist			= 13,
		// Magic type
		DestructiveMagic	= 14,
		PositiveMagic		= 15,
		SummonMagic			= 16,
		// Life steal & Absorb
		LifeSteal			= 17,
		AbsorbMp			= 18,
		AbsorbCon			= 19,
		AbsorbStr			= 20,
		AbsorbDex			= 21,
		AbsorbInt			= 22,
		// Chance
		Accuracy			= 23,
		AttackSpeed			= 24,
		CriticalHit			= 25,
		Stun				= 26,
		Curse				= 27,
		Slow				= 28,
		Fear				= 29,
		BreakArmor			= 30,
		Knockback			= 31,
		// Defence
		ArmorClass			= 32,
		Dodge				= 33,
		MoveSpeed			= 34,
		RegenHp				= 35,
		RegenMp				= 36,
		PhyDmgReflection	= 37,
		MagDmgReflection	= 38,
		MagicalShield		= 39
	};

	public Talent.Type		type;
	public int				baseEffect;
	public Monster			owner;

	//--------------------------------------------------
	public Talent() {
		
	}
	
	public static Talent getInstance(Talent.Type aType, Monster aOwner) {
		Talent a = new Talent ();
		a.type = aType;
		a.owner = aOwner;
		a.init ();
		
		return a;
	}
	////////////////////////////////////////////////////////////////
	/// 
	/// Class Method
	/// 
	////////////////////////////////////////////////////////////////
	public static List<Talent.Type> getTypeList () {
		List<Talent.Type> list = new List<Talent.Type> ();
		for (int i = 0; i < TOTAL_TYPE; i++) {
			Talent.Type aType = (Talent.Type)(1+i);
			list.Add( aType );
		}
		
		return list;
	}
	
	public static Talent.Type getRandomType () {
		Talent.Type aType = Talent.Type.Unknown;
		int val = MyUtils.randomInt ( TOTAL_TYPE );
		// Adds 1 to skip Unknown, so val 0 gives Constitution.
		aType = (Talent.Type)(1+val);
		
		return aType;
	}
	
	public void	init() {
		// An Unknown type or missing data only logs a warning and leaves baseEffect at 0, so the
		// effect is 0.
		if (type != Talent.Type.Unknown) {
			JsonData jsonobj = Singleton<GameManager>.Instance.getTalentBasicData( type );
			if (jsonobj != null) {
				loadPrototypeData( jsonobj );
			} else {
				MyUtils.logWarning( "cannot get prototype data!" );
			}
		} else {
			MyUtils.logWarning( "unknown Talent type." );
		}
	}

	public override string ToString () {
		return ("[Talent: "+type+"] name: "+getName()+", base effect: "+baseEffect);
	}
	
	public static string getNameByType(Talent.Type type, int level = 0) {
		if (type != Talent.Type.Unknown) {
			// The key is built from the integer value. A level above 0 appends a space and
			// MyUtils.getRomanNumberString(level), and Unknown falls back to "S_NONE".
			string key = "S_TALENT_" + (int)type; 
			string ret = MyUtils.getString(key);
			
			if (level > 0) {
				ret += " "+ MyUtils.getRomanNumberString(level);
			}
			return ret;
		} else {
			return MyUtils.getString("S_NONE");
		}
	}
	
	public string	getName() {
		int level_ = getLevel ();
		return getNameByType (type, level_);
	}
	
	public string	getDesc() {
		if (type != Talent.Type.Unknown) {
			string key = "S_TALENT_DESC_" + (int)type; 
			int eff = getEffect();
			// The current effect, not baseEffect, fills the description.
			return MyUtils.getString(key, eff );
		} else {
			return MyUtils.getString("S_NONE");
		}
	}
	
	public int getLevel() {
		int level_ = 0;
		
		if (owner != null) {
			// Integer division puts owner levels 0–19 at talent level 1 and 45 at level 3. Level
			// 80 reaches 5, and 100 and above (100/20+1=6) are capped at 5. With no owner the
			// level is 0, so the effect is 0.
			level_ = owner.level / LEVEL_GAP_FACTOR + 1; 
		}
		if (level_ > MAX_LEVEL) {
			level_ = MAX_LEVEL;
		}
		
		return level_;
	}
	
	public int getEffect() {
		int level_ = getLevel ();
		// For example, a baseEffect of 2 at level 3 gives 6.
		int eff = (baseEffect * level_);
		return eff;
	}
	
	/// <summary>
	/// Each talent type acts in only one pass, so a caller needs both passes to apply every type.
	/// Both passes accumulate: the multiplier compounds on the stat's current value and the
	/// additions stack, so repeating a pass applies it again.
	/// </summary>
	public void	affectMonster(bool bBasicAttr) {
		if (owner != null) {
			int eff = getEffect();
			
			if (bBasicAttr) {
				// The effect is a percentage; for example, eff 6 makes the rate 1.06, turning str
				// 50 into 53.
				float rate = 1.0f + (float)eff / 100f;
				switch (type) {
				case Talent.Type.Constitution : owner.con = Mathf.RoundToInt( owner.con * rate ); break;
				case Talent.Type.Strength : owner.str = Mathf.RoundToInt( owner.str * rate ); break;
				case Talent.Type.Dexterity : owner.dex = Mathf.RoundToInt( owner.dex * rate ); break;
				case Talent.Type.Intelligence : owner.inte = Mathf.RoundToInt( owner.inte * rate ); break;
				}
			} else {
				// Fields prefixed r_ receive eff*10 and the others receive eff unscaled.
				switch (type) {
				case Talent.Type.FireDamage : owner.fireDmg += eff; break;
				case Talent.Type.IceDamage : owner.iceDmg += eff; break;
				case Talent.Type.LightningDamage : owner.lightningDmg += eff; break;
				case Talent.Type.PoisonDamage : owner.poisonDmg += eff; break;
				
				case Talent.Type.FireResist : owner.r_fireResist += eff*10; break;
				case Talent.Type.IceResist : owner.r_iceResist += eff*10; break;
				case Talent.Type.LightningResist : owner.r_lightningResist += eff*10; break;
				case Talent.Type.PoisonResist : owner.r_poisonResist += eff*10; break;
				// MagicResist adds the same amount to all four elemental resists.
				case Talent.Type.MagicResist :
					owner.r_fireResist += eff*10;
					owner.r_iceResist += eff*10;
					owner.r_lightningResist += eff*10;
					owner.r_poisonResist += eff*10;
					break;
				
				case Talent.Type.DestructiveMagic : owner.r_extraDestMagicPower += eff*10; break;
				case Talent.Type.PositiveMagic : owner.r_extraPosMagicPower += eff*10; break;
				case Talent.Type.SummonMagic : owner.r_extraSumMagicPower += eff*10; break;
				
				case Talent.Type.LifeSteal : owner.lifeSteal += eff; break;
				case Talent.Type.AbsorbMp : owner.absorbMp += eff; break;
				case Talent.Type.AbsorbCon : owner.absorbCon += eff; break;
				case Talent.Type.AbsorbStr : owner.absorbStr += eff; break;
				case Talent.Type.AbsorbDex : owner.absorbDex += eff; break;
				case Talent.Type.AbsorbInt : owner.absorbInt += eff; break;
	
				case Talent.Type.Accuracy : owner.r_accuracy += eff*10; break;
				case Talent.Type.AttackSpeed : owner.r_attackSpeed += eff*10; break;
				case Talent.Type.CriticalHit : owner.r_criticalChance += eff*10; break;
				case Talent.Type.Stun : owner.r_stunChance += eff*10; break;
				case Talent.Type.Curse : owner.r_curseEffect += eff*10; break;
				case Talent.Type.Slow : owner.r_slowEffect += eff*10; break;
				case Talent.Type.Fear : owner.r_fearChance += eff*10; break;
				case Talent.Type.BreakArmor : owner.breakArmorPts += eff; break;
				case Talent.Type.Knockback : owner.r_knockbackChance += eff*10; break;
				
				case Talent.Type.ArmorClass : owner.ac += eff; break;
				case Talent.Type.Dodge : owner.r_dodgeChance += eff*10; break;
				case Talent.Type.MoveSpeed : owner.r_moveSpeed += eff*10; break;
				case Talent.Type.RegenHp : owner.regenHp += eff; break;
				case Talent.Type.RegenMp : owner.regenMp += eff; break;
				case Talent.Type.PhyDmgReflection : owner.r_physicalDmgReflection += eff*10; break;
				case Talent.Type.MagDmgReflection : owner.r_magicDmgReflection += eff*10; break;
				case Talent.Type.MagicalShield : owner.magicalShieldPts += eff; break;
				}
			}
		} else {
			MyUtils.logWarning( "owner is null!" );
		}
	}
	////////////////////////////////////////////////////////////////
	/// 
	/// Prototype loader
	/// 
	////////////////////////////////////////////////////////////////
	public bool loadPrototypeData(JsonData jsonobj) {
		try {
			// Only the "effect" key is read. A missing key is caught, logged, and returns false.
			baseEffect = jsonobj ["effect"].AsInt;
			return true;
		} catch (Exception e) {
			MyUtils.logError ("get exception: " + e);
		}
		return false;
	}
}
