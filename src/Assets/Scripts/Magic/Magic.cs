/*
 * Magic describes one spell: its kind, type, level and stats loaded from the game's JSON data,
 * plus static helpers over the type enum. getInstance builds a spell. It picks a random type when
 * given Unknown, takes kind and name from the type, then copies cost, range, effect and cooldown
 * values from GameManager's data into the fields. perform checks mana through isAbleToCast and
 * takes the level-scaled cost from non-player casters. It then hands the spell and the caster's
 * matching magic factor to magicSystem, which must be assigned first.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

using System;
using System.Xml.Serialization;




public class Magic
{
	private const bool SHOW_DEBUG_LOG = false;

	public const int MAX_LEVEL = 5;
	/// <summary>
	/// Equals the sum of the three per-kind counts below (5 + 4 + 4).
	/// </summary>
	public const int TOTAL_TYPE = 13;
	public const int TOTAL_DESTRUCTIVE_TYPE = 5;
	public const int TOTAL_POSTIVE_TYPE = 4;
	public const int TOTAL_SUMMON_TYPE = 4;

	public enum Kind {
		Unknown = 0,

		Destructive = 1,
		Postive,
		Summon,
	};

	/// <summary>
	/// Each kind has its own numeric block starting at 1, 101 and 201, with contiguous members. The
	/// list helpers and getRandomType build types as block start plus an offset, so members must
	/// stay contiguous and the TOTAL_ counts must match each block.
	/// </summary>
	public enum Type {
		Unknown = 0,

		Arrow_Rain = 1,
		Meteor,
		Icicle,
		Chain_Lightning,
		Swarm,

		Heal = 101,
		Cure_Chain,
		Rejuvenation,
		Resurrect,

		Summon_Bat = 201,
		Summon_Imp,
		Summon_Hellhound,
		Summon_Dragon,
	};

	/// <summary>
	/// getInstance does not set this, but perform calls into it for every listed type, so the owner
	/// must assign it before casting.
	/// </summary>
	public MagicSystem magicSystem;

	public Kind kind;
	public Type type;

	public string name;
	public string filename;
	public int level;
	/// <summary>
	/// This value stays at 9999 if loadPrototypeData fails before reading mana_cost, which makes
	/// such a spell very costly for non-player casters.
	/// </summary>
	public int manaCost = 9999;
	public int targetNumber;
	public float range;
	public float effectFactor;
	public int effectTime;

	public int cooldown;


	public Magic() {
	}

	/// <summary>
	/// Splits a roll from randomInt(100) into three bands: below 33 is destructive, 33 to 65 is
	/// positive, and the rest is summon. It then adds a random offset to the band's first enum
	/// value, so offset 2 in the positive band gives 101 + 2 = 103, Rejuvenation.
	/// </summary>
	public static Type getRandomType() {
		int number = MyUtils.randomInt( 100 );
		int result = 0;
		if ( number < 33 ) {
			result = MyUtils.randomInt( TOTAL_DESTRUCTIVE_TYPE ) + (int)Type.Arrow_Rain;
		}
		else if ( number < 66 ) {
			result = MyUtils.randomInt( TOTAL_POSTIVE_TYPE ) + (int)Type.Heal;
		}
		else {
			result = MyUtils.randomInt( TOTAL_SUMMON_TYPE ) + (int)Type.Summon_Bat;
		}
		return (Type)result;
	}

	/// <summary>
	/// Level is stored after initWithType and does not change the loaded stats. It only scales cost
	/// and effect later through the level factors, and the default level 1 gives a factor of 1.0.
	/// </summary>
	public static Magic getInstance( Type type, int aLevel = 1 ) {
		Magic magic = new Magic();
		if ( type == Type.Unknown ) {
			type = getRandomType();
		}
        magic.initWithType( type );
		magic.level = aLevel;
		return magic;
	}
	public static List<Type> getDestructiveTypes() {
		List<Type> types = new List<Type>();
		for ( int i = 0; i < TOTAL_DESTRUCTIVE_TYPE; i++ ) {
			Type type = (Type)( (int)Type.Arrow_Rain + i );
			types.Add( type );
		}
		return types;
	}
	public static List<Type> getPositiveTypes() {
		List<Type> types = new List<Type>();
		for ( int i = 0; i < TOTAL_POSTIVE_TYPE; i++ ) {
			Type type = (Type)( (int)Type.Heal + i );
			types.Add( type );
		}
		return types;
	}

	public static List<Type> getSummonTypes() {
		List<Type> types = new List<Type>();
		for ( int i = 0; i < TOTAL_SUMMON_TYPE; i++ ) {
			Type type = (Type)( (int)Type.Summon_Bat + i );
			types.Add( type );
		}
		return types;
	}

	/// <summary>
	/// Returns destructive, positive, then summon types, each in enum order, 13 entries in all.
	/// </summary>
	public static List<Type> getAllTypes() {
		List<Type> types = new List<Type>();
		types.AddRange( getDestructiveTypes() );
		types.AddRange( getPositiveTypes() );
		types.AddRange( getSummonTypes() );
		return types;
	}

	/// <summary>
	/// Kind and name come from the type alone, and the numeric stats come from GameManager's JSON
	/// record for that type. A failed load only logs, so the defaults stay in place.
	/// </summary>
	void initWithType( Type type ) {
		this.type = type;
		kind = Magic.getKindByType( type );
		name = Magic.getNameByType( type );

		JsonData data = GameManager.Instance.getMagicBasicData( this.type );
		loadPrototypeData( data );
	}

	public static void log( string str ) {
		MyUtils.log( str );
	}

	public static void logWarning( string str ) {
		MyUtils.logWarning( str );
	}

	public static void logError( string str ) {
		MyUtils.logError( str );
	}

	public override string ToString() {
		return "[Magic: " + type + "][" + kind + "] name: " + name + ", filename: " + filename + ", level: " + level + ", mana cost: " + manaCost + ", range: " + range
			+ ", targetNumber: " + targetNumber + ", effectFactor: " + effectFactor + ", effectTime: " + effectTime;
	}

	public static string getNameByType( Type aType ) {
		return MyUtils.getString( "S_MAGIC_" + (int)aType );
	}

	public string getDescription() {
		// Summons scale by 10% per level above 1, other spells by 50%.
		float levelFactor = ( kind == Kind.Summon ) ? this.getLevelFactorForSummon() : this.getLevelFactor();
		string key = "S_MAGIC_DESC_" + (int)type;
		string desc = null;
		// Chain spells pass the base effect and the level factor as separate percentages, so level
		// 2 adds 150 as an extra format argument. Other spells fold the level into one percentage:
		// effectFactor 0.4 at level 2 gives 0.4 × 1.5 × 100 = 60.
		if ( type == Type.Chain_Lightning || type == Type.Cure_Chain ) {
			int effectFactorInPercentage = Mathf.RoundToInt( effectFactor * 100 );
			int effectIncreasedInPercentage = Mathf.RoundToInt( levelFactor * 100 );
			desc = MyUtils.getString( key, targetNumber, range, effectFactorInPercentage, effectTime, effectIncreasedInPercentage );
		}
		else {
			int effectFactorInPercentage = Mathf.RoundToInt( effectFactor * levelFactor * 100 );
			desc = MyUtils.getString( key, targetNumber, range, effectFactorInPercentage, effectTime );
		}
		return desc;
	}

	/// <summary>
	/// The ranges are open-ended. 1 to 100 counts as destructive, 101 to 200 as positive and 201
	/// upward as summon, so values outside the enum still get a kind, and only 0 and negatives give
	/// Unknown.
	/// </summary>
	public static Kind getKindByType( Type type ) {
		if ( (int)type >= (int)Type.Arrow_Rain && (int)type < (int)Type.Heal ) {
			return Kind.Destructive;
		}
		else if ( (int)type >= (int)Type.Heal && (int)type < (int)Type.Summon_Bat ) {
			return Kind.Postive;
		}
		else if ( (int)type >= (int)Type.Summon_Bat ) {
			return Kind.Summon;
		}
		return Kind.Unknown;
	}

	public float getLevelFactor() {
		return getLevelFactor( level );
	}

	public static float getLevelFactor( int aLevel ) {
		// Level 1 gives 1.0 and each further level adds 0.5, so level 3 yields 2.0 and MAX_LEVEL 5
		// yields 3.0.
		return 1.0f + 0.5f * ( aLevel - 1 );
	}

	public float getLevelFactorForSummon() {
		// Level 3 gives 1.2 and level 5 gives 1.4.
		return 1.0f + 0.1f * ( level - 1 );
	}

	public int getActualManaCost() {
		// Cost grows 80% per level above 1, so manaCost 20 at level 3 gives 20 × 2.6 = 52 after
		// rounding.
		float factor = 1.0f + 0.8f * ( level - 1 );
		int result = Mathf.RoundToInt( manaCost * factor );
		return result;
	}

	public float getManaCostFactor() {
		// Divides the base cost by 30 and ignores level, so manaCost 45 gives 1.5.
		float result = manaCost / 30f;
		return result;
	}

	public string getIconName() {
		return "icon_magic_" + filename;
	}

	public bool isAbleToCast( MonsterSprite master ) {
		if ( master != null ) {
			// Player casters pass whatever their mp, while others need mp at least equal to the
			// level-scaled cost. A null caster always fails.
			if ( master.dataobj.mp >= getActualManaCost() || master.dataobj.type == Monster.Type.Player ) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Unlike getKindByType, these checks are bounded at both ends by the first and last member of
	/// each block.
	/// </summary>
	public static bool isDestructiveKind( Type type ) {
		return (int)type >= (int)Type.Arrow_Rain && (int)type <= (int)Type.Swarm;
	}
	public static bool isPositiveKind( Type type ) {
		return (int)type >= (int)Type.Heal && (int)type <= (int)Type.Resurrect;
	}
	public static bool isSummonKind( Type type ) {
		return (int)type >= (int)Type.Summon_Bat && (int)type <= (int)Type.Summon_Dragon;
	}

	public bool perform( MonsterSprite master, MonsterSprite target = null ) {
		if ( master == null ) {
			MyUtils.logWarning( "there is no master existed!" );
			return false;
		}
		if ( isAbleToCast( master ) ) {
			// Players cast for free, and for everyone else the mana is taken before the spell is
			// dispatched.
			if ( master.dataobj.type != Monster.Type.Player ) {
				int actualManaCost = getActualManaCost();
				master.dataobj.mp -= actualManaCost;
			}

			// All three factors are read on every cast, though only the one matching the spell's
			// kind is passed on.
			float destructiveMagicFactor = master.dataobj.getDestructiveMagicFactor();
			float positiveMagicFactor = master.dataobj.getPositiveeMagicFactor();
			float summonMagicFactor = master.dataobj.getSummonMagicFactor();

			switch ( type ) {
			case Type.Arrow_Rain:
				magicSystem.performArrowRain( master, this, destructiveMagicFactor );
				break;
			case Type.Meteor:
				magicSystem.performMeteor( master, this, destructiveMagicFactor );
				break;
			case Type.Icicle:
				magicSystem.performIcicle( master, this, destructiveMagicFactor );
				break;
			case Type.Chain_Lightning:
				magicSystem.performChainLightning( master, this, destructiveMagicFactor );
				break;
			case Type.Swarm:
				magicSystem.performSwarm( master, this, destructiveMagicFactor );
				break;

			// Only positive spells receive the optional target; destructive and summon handlers
			// get the caster alone.
			case Type.Heal:
				magicSystem.performHeal( master, target, this, positiveMagicFactor );
				break;
			case Type.Cure_Chain:
				magicSystem.performCureChain( master, target, this, positiveMagicFactor );
				break;
			case Type.Rejuvenation:
				magicSystem.performRejuvenation( master, target, this, positiveMagicFactor );
				break;
			case Type.Resurrect:
				magicSystem.performResurrect( master, target, this, positiveMagicFactor );
				break;

			case Type.Summon_Bat:
				magicSystem.performSummonBat( master, this, summonMagicFactor );
				break;
			case Type.Summon_Imp:
				magicSystem.performSummonImp( master, this, summonMagicFactor );
				break;
			case Type.Summon_Hellhound:
				magicSystem.performSummonHellhound( master, this, summonMagicFactor );
				break;
			case Type.Summon_Dragon:
				magicSystem.performSummonDragon( master, this, summonMagicFactor );
				break;
			}
			return true;
		}
		return false;
	}

	public static int getCooldown( Type aType ) {
		// Builds the whole attribute map from the JSON record just to read one entry.
		Dictionary<string, int> prototypeAttr = Magic.getPrototypeAttr( aType );
		return prototypeAttr[ "cooldown" ];
	}

	/// <summary>
	/// Every value here is read with AsInt, unlike loadPrototypeData, which reads range and
	/// effect_factor as floats.
	/// </summary>
	public static Dictionary<string, int> getPrototypeAttr( Type aType ) {
		Dictionary<string, int> prototypeAttr = new Dictionary<string, int>();

		JsonData data = GameManager.Instance.getMagicBasicData( aType );

		prototypeAttr.Add( "filename", data[ "filename" ].AsInt );
		prototypeAttr.Add( "mana_cost", data[ "mana_cost" ].AsInt );
		prototypeAttr.Add( "target_number", data[ "target_number" ].AsInt );
		prototypeAttr.Add( "range", data[ "range" ].AsInt );
		prototypeAttr.Add( "effect_factor", data[ "effect_factor" ].AsInt );
		prototypeAttr.Add( "effect_time", data[ "effect_time" ].AsInt );
		prototypeAttr.Add( "cooldown", data[ "cooldown" ].AsInt );

		return prototypeAttr;
	}

	/// <summary>
	/// Fields are assigned in order. If a read throws, earlier fields keep their new values and
	/// later ones keep their previous values, and false is returned after logging.
	/// </summary>
	public bool loadPrototypeData( JsonData jsonobj ) {
		try {
			this.filename = jsonobj[ "filename" ].AsString;
			this.manaCost = jsonobj[ "mana_cost" ].AsInt;
			this.targetNumber = jsonobj[ "target_number" ].AsInt;
			this.range = jsonobj[ "range" ].AsFloat;
			this.effectFactor = jsonobj[ "effect_factor" ].AsFloat;
			this.effectTime = jsonobj[ "effect_time" ].AsInt;
			this.cooldown = jsonobj[ "cooldown" ].AsInt;
			return true;
		}
		catch ( Exception e ) {
			MyUtils.logError( "get exception: " + e );
		}
		return false;
	}

}
