/*
 * Models every creature in the game (monsters, human enemies, heroes, summoned creatures, the
 * Demon and Angel forms and the player) as one class that holds saved data, derived combat stats
 * and temporary shop or arena state. A creature is built either by getInstance (type, grow rates,
 * skill, optional elite type, then assignLevel) or by getInstanceByJsonData (parseJSON, verify,
 * init), and is written back by toJSON. Final stats come from one pipeline: feedAttr scales the
 * base attributes and applies effects, then calculateAttributes derives hp, damage, speeds and
 * resistances, lets equipment, talent, skill and MonsterCust add to them, and checkLimitation caps
 * them. The getActual* and calculate*Damage methods then layer the working potion and effectDic
 * entries on top at use time. After base attributes, items, talent, skill or the effects feedAttr
 * reads change, feedAttr must run again, and it refills hp and mp unless asked to keep them.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using LitJson;
using UnityEngine;
using DG.Tweening;
using InitScriptName;

/// <summary>
/// One object serves as both the persisted record (the toJSON and parseJSON overrides of
/// MyJsonObject) and the live runtime state. The fields below mix saved values, final stats that
/// feedAttr rebuilds from scratch, and shop or arena flags that reset, resetForAdventure and
/// restoreAttributesAndCondition clear.
/// </summary>
public class Monster : MyJsonObject {
    /// <summary>
    /// Values form numeric blocks. Each *_FINAL_TYPE member is an exclusive upper bound used by
    /// isMonsterType, isHumanType, isHeroType and isSummonedCreatureType. The *_TOTAL_TYPE
    /// constants must equal the size of each block, because type lists and random picks are built
    /// as first member plus an offset, e.g. Orc (1) plus 0..29 covers Orc through Succubus. Saves
    /// store the int value, so existing numbers must stay stable.
    /// </summary>
    public enum Type {
        Unknown = 0
        // Monster
        , Orc = 1
        , Skeleton = 2
        , Mummy = 3
        , Zombie = 4
        , Death_Knight = 5
        , Cyclops = 6
        , Stone_Golem = 7
        , Ogre = 8
        , Lich = 9
        , Troglodyte = 10
        , Harpy = 11
        , Centaur = 12
        , Gnoll = 13
        , Minotaur = 14
        , Werewolf = 15
        , Medusa = 16
        , Vampire = 17
        , Dark_Elf = 18
        , Mind_Flayer = 19
        , Night_Hag = 20
        , Hezrou = 21
        , Horned_Devil = 22
        , Naga = 23
        , Locathah = 24
        , Faun = 25
        , Rakshasa = 26
        , Bugbear = 27
        , Slaad = 28
        , Blackguard = 29
        , Succubus = 30
        , MONSTER_FINAL_TYPE = 31


        // Human
        , Swordman = 1001
        , Guard = 1002
        , Pikeman = 1003
        , Bowman = 1004
        , Knight = 1005
        , Wizard = 1006
        , Priest = 1007
        , Lord = 1008
        , King = 1009
        , HUMAN_FINAL_TYPE = 1010

        // Hero
        , Assassin = 1201
        , Boxer = 1202
        , Gladiator = 1203
        , Joker = 1204
        , Ranger = 1205
        , Swordmaster = 1206
        , HERO_FINAL_TYPE = 1207

        // Summoned
        , Bat = 2001
        , Imp = 2002
        , Hellhound = 2003
        , Dragon = 2004
        , SUMMON_FINAL_TYPE = 2005
        // Special
        , Demon = 6000
        , Angel = 7000
        // Unique character
        , Player = 8000
        , Employee = 8001
        // Undead soldiers (a fallen hero rises again)
        , GhostSoldier = 9001
        , SkeletonSoldier = 9002
    };

    /// <summary>
    /// Because Waiting is assigned Unknown, both are 0 and cannot be told apart by comparison, and
    /// Slept is pinned to 6 so it does not collide with Coming. reset puts status back to Unknown.
    /// </summary>
    public enum Status {
        Unknown = 0
        , Coming
        , Shopping
        , CheckOut
        , Leaving
        , Finished
        , Waiting = Unknown // going outside (a new customer passing by)
        , Slept = Finished + 1 // its own value (after Waiting = Unknown it was Coming)
    };

    /// <summary>
    /// decideCustomerType sets at most one of these per call, checking Thief, then Richman, then
    /// Pissed, and leaves Normal when none triggers.
    /// </summary>
    public enum CustomerType {
        Normal = 0
        , Thief             // can steal something
        , Richman           // will bring more money
        , Pissed            // will kick the furnitures
    };

    /// <summary>
    /// The numeric order is load-bearing. initWeaponFamiliar stores (level - 1) *
    /// WEAPON_FAMILIAR_LEVEL_GAP, getWeaponFamiliarLevel reads score / gap + 1, and the
    /// WeaponMastery skill adds one step. Since increaseWeaponFamiliar caps scores below three
    /// gaps, Expert is only reachable through that skill bonus.
    /// </summary>
    public enum WeaponFamiliarLevel {
        Unknown = 0
		, Terrible = 1
		, Normal = 2
		, Favorite = 3
		, Expert = 4
    };

    /// <summary>
    /// Order matches the index used by decreaseRandomGrowAttr and increaseRandomGrowAttr (0 Con, 1
    /// Str, 2 Dex, 3 Int), and TOTAL_BASIC_ATTR_TYPES is its member count.
    /// </summary>
    public enum BasicAttrType {
        Con = 0
        , Str
        , Dex
        , Int
    }

    /// <summary>
    /// Any value other than Normal makes a non-boss, non-hero creature elite (isElite).
    /// decideEnemyType can only pick Bomber plus 0..5, so Bomber through FireMaster; NeedleMaster
    /// and SoulHunter are only assigned by setAsBoss.
    /// </summary>
    public enum EnemyType {
        Normal              // default type
        , Bomber            // When dying, also causes damage.
        , LightningAura     // Hexes surrounding heroes with the chance of Weakness.
        , FrozenAura        // Reduce movement speed of surrounding heroes.
        , Charger           // Will occassionally charge to next fighting position to launch an attack.
        , Poisoner          // Will poison attack.
        , FireMaster        // Has higher chance of having fire magics.
        , NeedleMaster      // Attack will drop needles.
        , SoulHunter        // Has higher chance of casting Curse magic.
    }

    /// <summary>
    /// Block sizes for the Type enum; each must match the number of members between the block's
    /// first value and its *_FINAL_TYPE, or the loops in getAllMonsterTypes and similar will
    /// produce values outside the block.
    /// </summary>
    public const int TOTAL_TYPE = 30;
    public const int HUMAN_TOTAL_TYPE = 9;
    public const int HUMAN_HERO_TOTAL_TYPE = 6;
    public const int SPECIAL_TOTAL_TYPE = 2;
    public const int SUMMONED_TOTAL_TYPE = 4;

    /// <summary>
    /// getRandomStyle returns 1..TOTAL_STYLE and getHeadSpriteByType appends the style to the head
    /// sprite name; a style of 0 makes createImageObj hide head and body.
    /// </summary>
    public const int TOTAL_STYLE = 5;       // sprite numbers
    public const int TOTAL_BASIC_ATTR_TYPES = 4;

    /// <summary>
    /// MAX_LEVEL ends normal levelling; after that levelUp raises summitLv up to MAX_LEVEL_SUMMIT,
    /// and calculateReqExp adds SUMMIT_LEVEL_REQ_EXTRA_EXP for any level above 99.
    /// </summary>
    public const int MAX_LEVEL = 99;
    public const int MAX_LEVEL_SUMMIT = 99999;
    public const int SUMMIT_LEVEL_REQ_EXTRA_EXP = 100000;
    public const int MAX_ATTR_GROW_POINTS = 5;
    /// <summary>
    /// Checked by isAbleToCarryMorePotions; feedItem only exceeds the count by first dropping the
    /// last potion when the new one is recommended.
    /// </summary>
    public const int MAX_POTIONS = 8;    // max available potions in Monster and Arena (not really in Shop)

    /// <summary>
    /// Starting value for each base attribute and the constant term in calculateCurrAttr, so a
    /// level-0 growth contributes nothing beyond 3.
    /// </summary>
    public const int INIT_BASIC_ATTR = 3;
    /// <summary>
    /// Read as thousandths, so 500 means a 0.5 hit factor in getKeyAttrString; checkLimitation caps
    /// accuracy at 3000.
    /// </summary>
    public const int INIT_ACCURACY = 500;
    public const int MAX_ARMOR_CLASS = 999;

    public const float STANDARD_SPEED = 1.0f;
    public const float RUSH_SPEED = 3.0f;

    /// <summary>
    /// Caps in thousandths applied by checkLimitation (dodge, stun, critical, resistances);
    /// MAX_RESISTANCE also bounds getResistFactor and calculatePhysicalResist.
    /// </summary>
    public const int MAX_DODGE_RATE = 800;
    public const int MAX_MOVE_SPEED_RATE = 500;
    public const int MAX_STUN_RATE = 800;
    public const int MAX_CRITICAL_HIT = 800;
    /// <summary>
    /// With resistance capped at 950, getResistFactor never goes below 0.05, so at least 5% of a
    /// hit passes.
    /// </summary>
    public const int MAX_RESISTANCE = 950;

    /// <summary>
    /// THIEF_CHANCE is scaled by 10 and compared with a roll out of 1000 in decideCustomerType; the
    /// Richman, Pissed and Rush chances go straight into MyUtils.chance.
    /// </summary>
    public const int THIEF_CHANCE = 5;
    public const int RICHMAN_CHANCE = 10;
    public const int PISSED_CHANCE = 3;
    public const int RUSH_CHANCE = 7;

    /// <summary>
    /// generateMoney pays once per full interval of elapsed seconds and MAX_GENERATE_MONEY_COUNT
    /// caps how many intervals are paid at once.
    /// </summary>
    public const int GENERATE_MONEY_INTERVAL = 21600;   // 6 hr. (whole day consists of 4 intervals)
    public const int MAX_GENERATE_MONEY_COUNT = 8;      // 2 days, 8 times

    /// <summary>
    /// assignLevel makes level / 5 learning attempts, and attemptLearnMagic uses growInte * 100 / 5
    /// as its chance.
    /// </summary>
    public const int LEARNING_MAGIC_LEVEL_GAP = 5;      // per 5 levels, attempt to learn one magic
    /// <summary>
    /// learnMagic lets a magic at level L advance only when the creature's level is at least L *
    /// 20.
    /// </summary>
    public const int MAGIC_REQ_LEVEL_GAP = 20;          /// need 20 levels to improve magic level

    public const int FEED_SPECIFIC_SKILL_CHANCE = 25;
    public const int LEARN_NEW_MAGIC_CHANCE_WHEN_LEVELUP = 40;
    public const int LEARN_SPECIFIC_MAGIC_CHANCE = 50;

    public const float MAGICAL_SHIELD_ABSORB_DMG_FACTOR = 0.5f;
    public const int MAGICAL_SHILED_RECHARGE_INTERVAL = 45;

    public const int SPECIAL_ENEMY_CHANCE = 10;

    /// <summary>
    /// getPioneerCost multiplies the adventure cost by this factor, e.g. 100 becomes 500.
    /// </summary>
    public const int PIONEER_COST_FACTOR = 5;       // cost in pioneer is 5X adventure cost

    /// <summary>
    /// Base amounts for shop experience; the get*Exp methods multiply them by getExpLevelFactor and
    /// then 1.2.
    /// </summary>
    public const int BASE_SOLICIT_EXP = 20;
    public const int BASE_CHECKOUT_EXP = 7;
    public const int BASE_CATCH_THIEF_EXP = 100;
    public const int BASE_CATCH_PISSED_CUSTOMER_EXP = 30;

    /// <summary>
    /// One familiarity level spans this many points. Stored scores run from -1,000,000 (no
    /// familiarity) up to 2,999,999.
    /// </summary>
    public const int WEAPON_FAMILIAR_LEVEL_GAP = 1000000;
    public const int WEAPON_FAMILIAR_BASE_SCORE = 100;

    // --------------------------------------------------------
    public const float HUMAN_TYPE_OFFSET_FACTOR = 0.5f;         // Human offset
    /// <summary>
    /// Only used by decideLittleMoney as a level divisor, so level 20 gives a factor of 1 + 20 / 10
    /// = 3.
    /// </summary>
    public const float ATTR_GROW_MAX_VALUE = 10.0f;             // grow rate max value
    /// <summary>
    /// Used only in the getKeyAttrString DPS estimate, where a critical hit counts as three normal
    /// hits.
    /// </summary>
    public const float CRITICAL_HIT_FACTOR = 3.0f;              // hit -> x critical factor

    //// Basic attributes
    public string guid;             // Id
    /// <summary>
    /// Drives prototype data, names, sprites, difficulty scaling and which category checks pass;
    /// saved as its int value.
    /// </summary>
    public Type type;               // Monster type
    public string displayName;
    public bool hasCustImage;
    public string custModelName;
    public Color displayColor = Color.white;
    /// <summary>
    /// Sprite variant 1..TOTAL_STYLE; 0 hides the regular head and body in createImageObj.
    /// </summary>
    public int style = 1;           // For display sprite
    public int money;               // Total money monster has
    public int level;               // monster info. Level
    /// <summary>
    /// Levels earned past MAX_LEVEL. Each one grants a custom attribute point to non-player
    /// creatures in increaseSummitLevel, and resetCustAttrPoints rebuilds the pool from this value.
    /// </summary>
    public int summitLv;
    /// <summary>
    /// Anchor for generateMoney. It is advanced by the paid intervals so partial progress carries
    /// over, and it is reset to now when too many intervals have piled up.
    /// </summary>
    public DateTime lastGenerateMoneyTime = MyUtils.getNowDate();
    
    public int exp;                 // Total experiences monster has
    /// <summary>
    /// Per-level growth rates. calculateCurrAttr turns them into base values as round(3 + rate *
    /// level), getRandomGrowedAttrPoint rolls gains per level-up, and loadPrototypeData fills them
    /// from the prototype only when all four are near zero.
    /// </summary>
    public float growCon;           // Con increasing velocity which might be a decimal
    public float growStr;           // Str grow rate
    public float growDex;           // Dex grow rate
    public float growInte;          // Inte grow rate
    /// <summary>
    /// Base attributes before the scaling, talent and effects that feedAttr applies. assignLevel
    /// recomputes them, levelUp adds random growth, consumeCustAttrPoints adds spent points, and
    /// toJSON and parseJSON store them directly.
    /// </summary>
    private int baseCon;            // initial Con
    private int baseStr;
    private int baseDex;
    private int baseInte;

    /// <summary>
    /// Unspent custom attribute points, granted by increaseSummitLevel and spent through
    /// consumeCustAttrPoints.
    /// </summary>
    private int custAttrPoints;

    /// <summary>
    /// Filled from the prototype by loadPrototypeData while Unknown. initWeaponFamiliar derives the
    /// starting familiarity table from it, and feedHumanItems and getAWishedItem generate weapons
    /// of this type.
    /// </summary>
    public Weapon.Type dreamWeapon = Weapon.Type.Unknown;       // which weapon that the monster' favorite
    public Talent.Type talentType = Talent.Type.Unknown;        // specific profession
    public Skill.Type skillType = Skill.Type.Unknown;           // skill
    public int killCount;           // number of kill count
    public int deadCount;           // number of dead count
    public int stealCount;          // number of steal count

    //// Final attributes
    public int con;         // effective Constitution will be (con + talents)
    public int str;
    public int dex;
    public int inte;
    /// <summary>
    /// Current hp and mp. calculateAttributes resets them to their maximums, which is why feedAttr
    /// offers bRemainHpMp.
    /// </summary>
    public int hp;
    public int mp;
    public int maxHp;
    public int maxMp;
    public int dmgMin;
    public int dmgMax;

    // Attributes dependent on Basic attack
    public int r_accuracy;
    /// <summary>
    /// Fields prefixed r_ are rates in thousandths, e.g. r_attackSpeed 1000 means a factor of 1.0
    /// in getActualAttackSpeedFactor.
    /// </summary>
    public int r_attackSpeed;
    /// <summary>
    /// 1000 corresponds to a move speed factor of 1.0 in getBaseMoveSpeedFactor; calculateMoveSpeed
    /// adds 0.1 per dex.
    /// </summary>
    public int r_moveSpeed = 1000;
    public int fireDmg;
    public int iceDmg;
    public int lightningDmg;
    public int poisonDmg;
    public int maxAttackNumber = 1;
    public int attackRange;
    public int r_criticalChance;
    public int r_stunChance;
    public int r_fearChance;

    // Attributes dependent on Basic defense
    public int ac;      // from (con + str + dex)
    public int r_dodgeChance;
    public int r_fireResist;
    public int r_iceResist;
    public int r_lightningResist;
    public int r_poisonResist;
    public int r_stunResist;

    // Attributes dependent on Other
    public int r_extraExp;
    
    // Restoring attributes
    public int regenHp;
    public int regenMp;
    
    // Damage effect attributes
    public int lifeSteal; // HP recover rate
    
    /// <summary>
    /// These damage-effect values and the rest of this block are zeroed in calculateAttributes
    /// before equipment, talent and skill add to them, so repeated recalculation does not stack
    /// bonuses.
    /// </summary>
    public int absorbMp;
    public int absorbCon;
    public int absorbStr;
    public int absorbDex;
    public int absorbInt;
    public int breakArmorPts;
    /// <summary>
    /// Maximum shield points from the last recalculation; rechargeMagicalShield copies it into
    /// currMagicalShieldPts.
    /// </summary>
    public int magicalShieldPts;
    
    public int r_slowEffect;
    public int r_curseEffect;
    public int r_knockbackChance;
    
    public int r_physicalDmgReflection;
    public int r_magicDmgReflection;
    public int r_extraDestMagicPower;
    public int r_extraPosMagicPower;
    public int r_extraSumMagicPower;

    // Belongings
    public Weapon weapon;
    /// <summary>
    /// Keyed by armor slot type; setArmor overwrites a slot, so a creature holds at most one armor
    /// per type.
    /// </summary>
    public Dictionary<Armor.Type, Armor> armors = new Dictionary<Armor.Type, Armor>();
    // Drinking
    public List<Potion> potions = new List<Potion>();
    public List<Item> chosenItems = new List<Item>();    // wished items to get
    /// <summary>
    /// Magic type to learned level 1..5; learnMagic adds entries at level 1 and raises them one
    /// step at a time.
    /// </summary>
    public Dictionary<Magic.Type, int> magics = new Dictionary<Magic.Type, int>();     // magic types and its level
    /// <summary>
    /// Weapon type to familiarity score, filled once by initWeaponFamiliar and raised by
    /// increaseWeaponFamiliar.
    /// </summary>
    public Dictionary<Weapon.Type, int> wepFamiliarDic = new Dictionary<Weapon.Type, int>();   // each weapon familiar

    //// Temp data
    public float speed = STANDARD_SPEED;
    /// <summary>
    /// Starts at a far-off sentinel position; reset later sets it to Vector3.zero instead.
    /// </summary>
    public Vector3 shopPosition = new Vector3(-9999, -9999, -9999);
    public bool bCustomer;
    public bool bFavorite;
    public bool bNew;
    public bool bEmployee;
    public bool bTraveling;
    public bool bVisistedShop;
    public bool bDidShopping;
    public bool bDidGiveReview;
    public bool bRush;
    public CustomerType customerType = CustomerType.Normal;
    public bool bPresented;     // whether this monster is present in the shop
    public bool bDirectionRight;// face left or right
    public Status status = Status.Unknown;
    public Item stolenItem;
    /// <summary>
    /// Shop-time copy of money, set from money by resetForInShop, so shop spending can be computed
    /// without touching the saved balance.
    /// </summary>
    public int tmpMoney;        // use in shop (avoid to set heroes' money directly.
    /// <summary>
    /// At most one Effect per type; addEffect uses Dictionary.Add, which throws if that type is
    /// already present.
    /// </summary>
    private Dictionary<Effect.Type, Effect> effectDic = new Dictionary<Effect.Type, Effect>();
    public bool bWillResurrect;
    public bool bWaitingResurrect;

    /// <summary>
    /// Potion currently in effect; its positive bonuses are added in the getActual* readers and
    /// restoreAttributesAndCondition clears it.
    /// </summary>
    public Potion workingPotion;
    /// <summary>
    /// An alpha of 0 means no override; getDisplayColor returns this color only while its alpha is
    /// above 0.
    /// </summary>
    public Color tmpDisplayColor = new Color32(0, 0, 0, 0);
    
    // Arena
    public int currMagicalShieldPts;
    public EnemyType enemyType = EnemyType.Normal;
    /// <summary>
    /// Set only through setAsBoss and setAsHero and not written by toJSON or copied by copy, so a
    /// reloaded or copied creature starts without these flags.
    /// </summary>
    private bool bBoss = false;
    private bool bHero = false;
    
    // Shallow attached objects
    public Skill skill;
    public Talent talent;
    public Employee relatedEmployeeData = null;     // The employee data about this monster
    
    public bool bHasFeedItemsAndAttr = false;


    override public string ToString()
    {
        // Debug summary of the current final stats; it reads the name property, which may trigger
        // a localized string lookup.
        return "[Monster: " + guid + "][" + type + "][" + name + "][Lv" + level + "(" + summitLv + ")][" + hp + "/" + mp + "][" + con + "," + str + "," + dex + "," + inte + "] dmg: " + dmgMin + "~" + dmgMax + ", accuracy: " + r_accuracy + ", ac: " + ac + ", dodge:" + r_dodgeChance + ", elemental dmg: [" + fireDmg + "," + iceDmg + "," + lightningDmg + "," + poisonDmg + "], elemental resist: [" + r_fireResist + "," + r_iceResist + "," + r_lightningResist + "," + r_poisonResist + "], r_stunResist: " + r_stunResist + ", dream weapon: " + dreamWeapon;
    }

    public void log(string str)
    {
        // Prefixes each message with the creature's display name so log lines can be traced to one
        // creature; the two methods below do the same for warnings and errors.
        str = "[" + name + "] >>> " + str;
        MyUtils.log(str);
    }

    public void logWarning(string str)
    {
        str = "[" + name + "] >>> " + str;
        MyUtils.logWarning(str);
    }

    public void logError(string str)
    {
        str = "[" + name + "] >>> " + str;
        MyUtils.logError(str);
    }

    public string getKeyAttrString()
    {
        // Rough damage-per-second figure for debugging. Example: dmg 10~20 gives 15, accuracy 500
        // gives 0.5, critical 100 gives 0.1 * 3 + 0.9 = 1.2, no weapon gives 1 target, attack
        // speed 1000 gives a 1.0 interval, so DPS = 15 * 0.5 * 1.2 * 1 / 1 = 9.
        float totalDmg = (dmgMin + dmgMax) / 2.0f;
        float totalElmDmg = fireDmg + iceDmg + lightningDmg + poisonDmg;
        float acc = r_accuracy / 1000.0f;
        float criHitRate = r_criticalChance / 1000.0f;
        float criHitFactor = criHitRate * CRITICAL_HIT_FACTOR + (1 - criHitRate);
        // Averages the weapon's target count with 1 on the assumption of two enemies, e.g. a
        // weapon hitting 3 targets counts as 2.
        float targetNumber = (weapon != null ? (1 + weapon.targetNumber) / 2.0f : 1.0f);  // assume there will be 2 enemies
        float attInterval = 1000.0f / r_attackSpeed;
        float DPS = (totalDmg + totalElmDmg) * acc * criHitFactor * targetNumber / attInterval;

        return "[" + type + "][" + name + "][" + hp + "/" + mp + "][" + con + "," + str + "," + dex + "," + inte + "] dmg: " + dmgMin + "~" + dmgMax + ", accuracy: " + r_accuracy + ", criticalHit: " + criHitRate + ", ac: " + ac + ", dodge:" + r_dodgeChance + ">>>>>>>> DPS = " + DPS;
    }

    public string generateGUID()
    {
        // Generate a GUID for monster...
        if (this.guid == null) {
            // Only assigned while guid is null, so a guid loaded by parseJSON is kept; format "N"
            // gives 32 hex digits without hyphens, which also becomes part of the custom image
            // file name.
            this.guid = Guid.NewGuid().ToString("N");
        }

        return this.guid;
    }

    // Heroes data that have no change...
    static public string getDefaultName(Type type)
    {
        // Builds the localization key from the enum's int value, e.g. Orc gives
        // "S_MONSTER_NAME_1".
        string key = "S_MONSTER_NAME_" + (int)type;
        return MyUtils.getString(key);
    }

    public string name
    {
        get { return _getName (); }
    }

    private string _getName()
    {
        // A custom displayName wins over the localized default.
        if (!string.IsNullOrEmpty(this.displayName))
            return this.displayName;

        string kname = "S_MONSTER_NAME_" + (int)this.type;
        // Only true bosses get the "_BOSS" key variant; heroes use the plain key because isBoss is
        // called with false.
        if (this.isBoss(false)) {
            kname += "_BOSS";
        }
        return MyUtils.getString(kname);
    }

    public static string getClassName(Type aType)
    {
        string key = "S_MONSTER_CLASS_" + (int)aType;
        return MyUtils.getString(key);
    }

    public static Type getTypeByFilename(string filename)
    {
        // Matches the lowercase enum name exactly, so only plain monster and human names resolve;
        // heroes, summoned and special types, and names with a "_boss" or "-suffix" part, return
        // Unknown.
        for (int i = 0; i < TOTAL_TYPE; i++) {
            Type type = (Type)(Type.Orc + i);
            if (type.ToString().ToLower() == filename) {
                return type;
            }
        }

        for (int i = 0; i < HUMAN_TOTAL_TYPE; i++) {
            Type type = (Type)(Type.Swordman + i);
            if (type.ToString().ToLower() == filename) {
                return type;
            }
        }

        return Type.Unknown;
    }

    public string getFilename()
    {
        return Monster.getFilenameByType(this.type, null, this.bBoss);
    }

    public static string getFilenameByType(Type type, string suffix = null, bool bBoss = false)
    {
        // Lowercases the enum name and appends "_boss" and then "-suffix", e.g. Death_Knight as a
        // boss with suffix "walk_1" gives "death_knight_boss-walk_1".
        string filename = type.ToString().ToLower();
        if (bBoss) {
            filename += "_boss";
        }

        if (suffix != null) {
            filename += "-" + suffix;
        }

        return filename;
    }

    public static Type getRandomMonsterType()
    {
        // Adds the random offset to Orc (1), giving a value in Orc..Succubus as long as TOTAL_TYPE
        // matches the block size.
        int index = MyUtils.randomInt(TOTAL_TYPE) + (int)Type.Orc;
        return (Type)index;
    }

    public static List<Type> getMonsterTypeList()
    {
        List<Type> typeList = new List<Type>();
        for (int i = 0; i < TOTAL_TYPE; i++) {
            Type type = (Type)(Type.Orc + i);
            typeList.Add(type);
        }
        return typeList;
    }

    public static Type getRandomHumanType()
    {
        // Same offset scheme over the human block starting at Swordman.
        int index = MyUtils.randomInt(HUMAN_TOTAL_TYPE) + (int)Type.Swordman;
        return (Type)index;
    }
    
    public static Type getRandomHumanTypeFromList(List<Type> typeList)
    {
        // Cumulative thresholds out of 1000: the first list entry wins a roll of 0..299 (30%), the
        // second 300..499 (20%), then 10%, 10%, 10% and 5% each for the rest. With a shorter list
        // the loop ends on the last entry, which then takes every roll past the earlier
        // thresholds, e.g. with three types a roll of 750 picks the third.
        int[] chances = {300, 500, 600, 700, 800, 850, 900, 950, 1000};

        int total = 1000;
        int chance = MyUtils.randomInt(total);

        int chance0 = 0;
        int chance1 = 0;
        for (int i = 0; i < typeList.Count; i++) {
            chance1 = chances[i];
            chance0 = i;
            if (chance < chance1) {
                break;
            }
        }

        Type type = typeList[chance0];

        return type;
    }
    
    public static Type getRandomUnlockedMonsterType()
    {
        // Draws uniformly from the types GameData reports as unlocked and returns Unknown when
        // that list is empty.
        List<Type> unlockedTypes = GameData.instance.getUnlockedMonsterTypes();
        int totalCount = unlockedTypes.Count;
        if (totalCount > 0) {
            int index0 = MyUtils.randomInt(totalCount);
            Type type = unlockedTypes[index0];
            return type;
        }

        return Type.Unknown;
    }

    public static Type getRandomHumanHeroType()
    {
        // Offset from Assassin over HUMAN_HERO_TOTAL_TYPE values.
        int index = MyUtils.randomInt(HUMAN_HERO_TOTAL_TYPE) + (int)Type.Assassin;
        return (Type)index;
    }

    public static int getRandomStyle()
    {
        // The +1 shifts the range so style 0, which hides the regular sprites, is never picked.
        return MyUtils.randomInt(TOTAL_STYLE) + 1; // 1 ~ TOTAL_STYLE
    }

    public static Monster getInstance(Type type = Type.Unknown, int lv = 1, bool bRandomize = true, bool bDecideEnemyType = false)
    {
        // An Unknown type is replaced by a random monster type before initialisation.
        Monster monster = new Monster();

        if (type == Type.Unknown) {
            type = getRandomMonsterType();
        }

        monster.initWithType(type, bRandomize);

        // decide enemy type
        if (bDecideEnemyType) {
            // Runs before assignLevel so the elite flag is already set when assignLevel's feedAttr
            // reaches adjustAttributes and doubles an elite human's hp.
            monster.decideEnemyType(lv, SPECIAL_ENEMY_CHANCE);
        }

        // asign level
        monster.assignLevel(lv);

        return monster;
    }

    public static Monster getInstanceByJsonData(JsonData jsonData)
    {
        // Parsing restores saved base values, verify checks items and recalculates, and init(true)
        // loads prototype data and rebinds items without running feedAttr again.
        Monster monster = new Monster();
        monster.parseJSON(jsonData);
        monster.verify();
        monster.init(true);
        return monster;
    }

    public void initWithType(Type type, bool bRandomize = true)
    {
        // Set monster type & base attrs
        this.type = type;

        // Generate GUID
        this.generateGUID();

        // Match prototype basic attrs
        this.baseCon = this.baseStr = this.baseDex = this.baseInte = Monster.INIT_BASIC_ATTR;
        // The four base attributes are set to 3 just before this so the feedAttr at the end of
        // init has usable inputs; init also loads the prototype's dream weapon, talent and grow
        // rates.
        this.init();

        // Specific style
        this.initStyleAndColor();

        // Random grow attrs
        if (bRandomize && !this.isPlayer()) {
            // The player keeps the prototype grow rates exactly; other creatures get one 0.5 shift
            // between attributes.
            this.randomizeGrowAttr();
        }

        // For anything other than a monster the skill type is stored, but feedSkill returns early,
        // so no Skill object is created.
        this.feedRandomSkill();
    }

    private void initStyleAndColor()
    {
		// Monsters, humans, Angel, Demon and Employee get a random style and tint; heroes,
		// summoned creatures and the player keep style 1 and white.
		if (isMonster(false) || isHuman(false) || 
			type == Type.Angel || type == Type.Demon || type == Type.Employee) {
			this.style = getRandomStyle();
			int offset = MyUtils.randomInt(2);
			// offset is 0 or 1, giving grey 225 or pure white 255 on every channel.
			byte val = (byte)(225 + offset * 30);
			this.displayColor = new Color32(val, val, val, 255);
		}
    }

    //// Initial
    // type -> base attributes(4)
    public void init(bool bSkipFeedAttr = false)
    {
        // Reads the prototype JSON for this type from GameManager; loadPrototypeData only fills
        // values that are still unset, so saved or randomized data survives.
        JsonData jsonobj = Singleton<GameManager>.Instance.getMonsterBasicData(this.type);
        this.loadPrototypeData(jsonobj);
        // Must follow loadPrototypeData because the default familiarity table depends on
        // dreamWeapon.
        initWeaponFamiliar();

        // counter
        this.speed = Monster.STANDARD_SPEED;

        // working items
        if (weapon != null) {
            // Re-initialises each carried item and points its owner back at this creature, which
            // matters after parsing or copying, when items arrive without an owner link.
            this.weapon.init();
            this.weapon.owner = this;
        }

        foreach (var pair in armors) {
            Armor armor = (Armor)pair.Value;
            armor.init();
            armor.owner = this;
        }

        foreach (var potion in potions) {
            ((Potion)potion).init();
            ((Potion)potion).owner = this;
        }

        // final (basic, applied, weapon, buffs)
        if (!bSkipFeedAttr) {
            // getInstanceByJsonData passes true because verify has already recalculated the
            // attributes.
            this.feedAttr();
        }
    }

    // init WeaponFamiliar
    public void initWeaponFamiliar()
    {
        // Only builds the table when empty, so saved or copied familiarity scores are not
        // overwritten.
        if (this.wepFamiliarDic.Count == 0) {
            for (int i = 0; i < 8; i++) {
                Weapon.Type wepType = (Weapon.Type)(1 + i);
                Monster.WeaponFamiliarLevel level = getDefaultWeaponFamiliarLevel(this.dreamWeapon, wepType);
                // Score is (level - 1) * gap, e.g. with a Sword dream the Sword entry is Favorite
                // and stores 2,000,000, Axe is Normal with 1,000,000, Bow is Terrible with 0. A
                // dream of Unknown yields Unknown and stores -1,000,000, which
                // getWeaponFamiliarLevel maps back to Unknown.
                int score = ((int)level - 1) * Monster.WEAPON_FAMILIAR_LEVEL_GAP;
                this.wepFamiliarDic.Add(wepType, score);
            }
        }
    }
    
    /// <summary>
    /// Returns false when any equipped weapon, armor or potion fails its own verify; bAdjust is
    /// passed through to those item checks.
    /// </summary>
    public bool verify(bool bAdjust = false)
    {
        bool bOk = true;
        if (this.weapon != null && this.weapon.type != Weapon.Type.Unknown) {
            if (!this.weapon.verify(bAdjust)) {
                bOk = false;
            }
        }

        foreach (var pair in this.armors) {
            Armor.Type aType = pair.Key;
            Armor aItem = pair.Value;
            if (aItem.type != Armor.Type.Unknown) {
                if (!aItem.verify(bAdjust)) {
                    bOk = false;
                }
            } else if (aType != Armor.Type.Unknown) {
                this.log("######### reset buggy armor type! " + aItem);
                aItem.type = aType;
            }
        }

        List<Potion> removePotions = new List<Potion>();
        foreach (Potion aItem in this.potions) {
            if (aItem.type != Potion.Type.Unknown) {
                if (!aItem.verify(bAdjust)) {
                    bOk = false;
                }
            } else {
                removePotions.Add(aItem);
            }
        }

        // Ends with a full recalculation, which also refills hp and mp.
        this.feedAttr();
        return bOk;
    }

    public void setAsBoss()
    {
        // Boss setup only covers the nine human types; any other type keeps its enemy type and
        // passes Unknown to feedSkill, which just logs a warning.
        this.bBoss = true;

        Skill.Type skillType = Skill.Type.Unknown;

        switch (this.type) {
            case Type.Swordman:
                this.enemyType = EnemyType.Normal;
                skillType = Skill.Type.Berserk;
                break;
            case Type.Guard:
                this.enemyType = EnemyType.Bomber;          // type.Suicider
                skillType = Skill.Type.Anger;
                break;
            case Type.Pikeman:
                this.enemyType = EnemyType.LightningAura;
                skillType = Skill.Type.WarStomp;
                break;
            case Type.Bowman:
                this.enemyType = EnemyType.FrozenAura;
                skillType = Skill.Type.Invisible;
                break;
            case Type.Knight:
                this.enemyType = EnemyType.Charger;
                skillType = Skill.Type.Batter;
                break;
            case Type.Wizard:
                this.enemyType = EnemyType.FireMaster;
                skillType = Skill.Type.Warlock;
                break;
            case Type.Priest:
                this.enemyType = EnemyType.Poisoner;
                skillType = Skill.Type.Healer;
                break;
            case Type.Lord:
                this.enemyType = EnemyType.NeedleMaster;
                skillType = Skill.Type.Charm;
                break;
            case Type.King:
                this.enemyType = EnemyType.SoulHunter;
                skillType = Skill.Type.Illusion;
                break;
        }

        // bSkipCheck is needed because feedSkill otherwise refuses non-monster types, and all
        // bosses configured here are humans.
        this.feedSkill(skillType, true);

        // MonsterCust.apply runs last so it sees the boss flag, enemy type and skill set above.
        MonsterCust.apply(this);
    }

    /// <summary>
    /// Maps each hero type to its signature skill; any other type returns Unknown.
    /// </summary>
    public static Skill.Type getHeroSkillType(Type aType)
    {
        Skill.Type skillType = Skill.Type.Unknown;
        switch (aType) {
            case Monster.Type.Assassin:
                skillType = Skill.Type.ShadowClone;
                break;
            case Monster.Type.Boxer:
                skillType = Skill.Type.DragonFist;
                break;
            case Monster.Type.Gladiator:
                skillType = Skill.Type.ShockCry;
                break;
            case Monster.Type.Joker:
                skillType = Skill.Type.MassChaos;
                break;
            case Monster.Type.Ranger:
                skillType = Skill.Type.MultipleShoot;
                break;
            case Monster.Type.Swordmaster:
                skillType = Skill.Type.WhirlAttack;
                break;
        }
        return skillType;
    }

    public void setAsHero()
    {
        // Sets the hero flag and an enemy type per hero, then gives the hero its signature skill,
        // skipping the monster-only check.
        this.bHero = true;

        switch (this.type) {
            case Type.Assassin:
                // Lowest ATK and AC, highest dodge and crit.
                this.enemyType = EnemyType.Poisoner;
                break;
            case Type.Boxer:
                // Ressited all elemental magics
                this.enemyType = EnemyType.FrozenAura;
                break;
            case Type.Gladiator:
                // high DEF and ATK.
                this.enemyType = EnemyType.Charger;
                break;
            case Type.Ranger:
                // Highest dodge and crit.
                this.enemyType = EnemyType.Bomber;
                break;
            case Type.Joker:
                this.enemyType = EnemyType.FireMaster;
                break;
            case Type.Swordmaster:
                this.enemyType = EnemyType.LightningAura;
                break;
        }

        Skill.Type skillType = Monster.getHeroSkillType(this.type);
        this.feedSkill(skillType, true);

        MonsterCust.apply(this);
    }

    /// <summary>
    /// With bIncludeHero the check also covers creatures marked by setAsHero; the default false
    /// matches real bosses only.
    /// </summary>
    public bool isBoss(bool bIncludeHero = false)
    {
        if (bIncludeHero) {
            return this.bBoss || this.bHero;
        }
        return this.bBoss;
    }

    /// <summary>
    /// True only for ordinary enemies that were given a special enemy type.
    /// </summary>
    public bool isElite {
        get {
            return !this.bBoss && !this.bHero && this.enemyType != EnemyType.Normal;
        }
    }

    /// <summary>
    /// Bosses and heroes both use the larger sprite.
    /// </summary>
    public bool isSpriteLarger()
    {
        return this.bBoss || this.bHero;
    }

    public void adjustForArena(bool bResetItemLevel)
    {
        // Arena fights start with no money and every item at 500 durability; with bResetItemLevel,
        // items are re-levelled to the owner and magic levels are reset as below.
        this.money = 0;

        if (this.weapon != null) {
            this.weapon.durability = this.weapon.maxDurability = 500;
            if (bResetItemLevel) {
                this.weapon.assignLevelByOwner();
            }
        }

        foreach (var pair in this.armors) {
            Armor.Type aType = pair.Key;
            Armor aItem = pair.Value;
            aItem.durability = aItem.maxDurability = 500;
            if (bResetItemLevel) {
                aItem.assignLevelByOwner();
            }
        }

        foreach (Potion aItem in this.potions) {
            aItem.durability = aItem.maxDurability = 500;
            if (bResetItemLevel) {
                aItem.assignLevelByOwner();
            }
        }

        // Reset initial magic ?
        // Initial level = player's level / 20
        if (bResetItemLevel) {
            // Magic level is level / 20 + 1, capped by ceil(growInte) and by 5, e.g. level 45 with
            // growInte 2.3 gives 3, and every learned magic is set to that value.
            int magicLevel = this.level / 20 + 1;
            int inteMagicMaxLevel = Mathf.CeilToInt(this.growInte);
            if (magicLevel > inteMagicMaxLevel) {
                magicLevel = inteMagicMaxLevel;
            }
            if (magicLevel > 5) {
                magicLevel = 5;
            }

            List<Magic.Type> keyList = this.magics.Keys.ToList();
            foreach (Magic.Type mType in keyList) {
                this.magics[mType] = magicLevel;
            }
        }

        this.feedAttr();
    }
        
    public Monster copy(bool bDeep = false)
    {
        // Builds a new creature from the saved-style fields; guid, flags such as bBoss and bHero,
        // effects and shop state are not carried over, so guid stays null until generateGUID runs.
        Monster monster = new Monster();

        monster.type = this.type;

        // Display attributes
        monster.style = this.style;
        monster.displayColor = this.displayColor;
        monster.displayName = this.displayName;
        monster.hasCustImage = this.hasCustImage;
        monster.custModelName = this.custModelName;
        monster.enemyType = this.enemyType;

        // Basic attributes
        monster.money = this.money;
        monster.level = this.level;
        monster.summitLv = this.summitLv;
        monster.exp = this.exp;
        monster.growCon = this.growCon;
        monster.growStr = this.growStr;
        monster.growDex = this.growDex;
        monster.growInte = this.growInte;

        // Final attributes
        monster.baseCon = this.baseCon;
        monster.baseStr = this.baseStr;
        monster.baseDex = this.baseDex;
        monster.baseInte = this.baseInte;
        monster.dreamWeapon = this.dreamWeapon;
        // weapon init
        monster.feedTalent(this.talentType);
        monster.feedSkill(this.skillType, true);

        // A deep copy clones every item and both dictionaries so the copy can be changed
        // independently.
        if (bDeep) {
            if (this.weapon != null) {
                monster.weapon = this.weapon.copy();
            }

            monster.armors = new Dictionary<Armor.Type, Armor>();
            foreach (Armor item in this.armors.Values) {
                monster.armors.Add(item.type, item.copy());
            }

            monster.potions = new List<Potion>();
            foreach (Potion item in this.potions) {
                monster.potions.Add(item.copy());
            }

            monster.magics = new Dictionary<Magic.Type, int>(this.magics);
            monster.wepFamiliarDic = new Dictionary<Weapon.Type, int>(this.wepFamiliarDic);
        } else {
            // A shallow copy shares the same item objects and collections, so adding or removing
            // equipment on either creature changes both.
            monster.weapon = this.weapon;
            monster.armors = this.armors;
            monster.potions = this.potions;
            monster.magics = this.magics;
            monster.wepFamiliarDic = this.wepFamiliarDic;
        }

        // Recalculates the copy's final stats, which also sets its hp and mp to full.
        monster.feedAttr();

        return monster;
    }
    
    public static List<Monster.Type> getAllMonsterTypes()
    {
        // Builds the list by offset from Orc, so it relies on TOTAL_TYPE matching the monster
        // block; the similar methods below do the same for their blocks.
        List<Type> aAllTypeList = new List<Type>();
        for (int i = 0; i < Monster.TOTAL_TYPE; i++) {
            Monster.Type type = (Monster.Type)(Monster.Type.Orc + i);
            aAllTypeList.Add(type);
        }
        return aAllTypeList;
    }

    public static List<Monster.Type> getAllHumanTypes()
    {
        List<Type> aAllTypeList = new List<Type>();
        for (int i = 0; i < Monster.HUMAN_TOTAL_TYPE; i++) {
            Monster.Type type = (Monster.Type)(Monster.Type.Swordman + i);
            aAllTypeList.Add(type);
        }
        return aAllTypeList;
    }

    public static List<Monster.Type> getAllHeroTypes()
    {
        List<Type> aAllTypeList = new List<Type>();
        for (int i = 0; i < Monster.HUMAN_HERO_TOTAL_TYPE; i++) {
            Monster.Type type = (Monster.Type)(Monster.Type.Assassin + i);
            aAllTypeList.Add(type);
        }
        return aAllTypeList;
    }
    
    public static List<Monster.Type> getAllSpecialTypes()
    {
        List<Type> aAllTypeList = new List<Type>();
        aAllTypeList.Add(Monster.Type.Demon);
        aAllTypeList.Add(Monster.Type.Angel);
        return aAllTypeList;
    }
    
    public static List<Monster.Type> getAllSummonedTypes()
    {
        List<Type> aAllTypeList = new List<Type>();
        for (int i = 0; i < Monster.SUMMONED_TOTAL_TYPE; i++) {
            Monster.Type type = (Monster.Type)(Monster.Type.Bat + i);
            aAllTypeList.Add(type);
        }
        return aAllTypeList;
    }

    public static List<Type> getAllCreatureTypes(bool bIncludeHero = false)
    {
        // Order is monsters, humans, heroes only if requested, then Demon and Angel, then summoned
        // creatures; the player and employee types are never included.
        List<Type> aTypeList = new List<Type>();
        
        List<Monster.Type> aAllTypeList = Monster.getAllMonsterTypes();
        foreach (Monster.Type type in aAllTypeList) {
            aTypeList.Add(type);
        }
        
        aAllTypeList = Monster.getAllHumanTypes();
        foreach (Monster.Type type in aAllTypeList) {
            aTypeList.Add(type);
        }

        if (bIncludeHero) {
            aAllTypeList = Monster.getAllHeroTypes();
            foreach (Monster.Type type in aAllTypeList) {
                aTypeList.Add(type);
            }
        }
        
        aAllTypeList = Monster.getAllSpecialTypes();
        foreach (Monster.Type type in aAllTypeList) {
            aTypeList.Add(type);
        }
        
        aAllTypeList = Monster.getAllSummonedTypes();
        foreach (Monster.Type type in aAllTypeList) {
            aTypeList.Add(type);
        }
        
        return aTypeList;
    }
    
    public static List<Monster> getAllCreatures()
    {
        List<Monster> aMonsterList = new List<Monster>();
        
        List<Monster.Type> aAllTypeList = Monster.getAllCreatureTypes(false);
        foreach (Monster.Type type in aAllTypeList) {
            // Creates a level-1 sample of each type without randomized growth and resets style and
            // color so every sample looks like the default.
            Monster monster = Monster.getInstance(type, 1, false);
            monster.style = 1;
            monster.displayColor = Color.white;
            aMonsterList.Add(monster);
        }
        
        return aMonsterList;
    }

    public void assignLevel(int lv, bool bLearnMagic = true)
    {
        // Levels below 1 are raised to 1. Experience is set to exactly the threshold of the given
        // level, e.g. level 2 gets 129.
        if (lv < 1)
            lv = 1;

        this.level = lv;

        this.exp = Monster.calculateReqExp(lv);

        this.calculateBasicAttrByGrowAttr();

        // extra learn magics
        if (bLearnMagic) {
            // One learning attempt per 5 levels, e.g. level 23 gives 4 attempts, each succeeding
            // with the growInte-based chance.
            int extraTotalCheckCount = lv / Monster.LEARNING_MAGIC_LEVEL_GAP;
            for (int i = 0; i < extraTotalCheckCount; i++) {
                this.attemptLearnMagic();
            }
        }

        this.feedAttr();
    }
    
    public void calculateBasicAttrByGrowAttr()
    {
        // Overwrites the base values from grow rate and level, replacing any random level-up
        // growth or spent custom points held in them.
        this.baseCon = this.calculateCurrAttr(this.level, this.growCon);
        this.baseStr = this.calculateCurrAttr(this.level, this.growStr);
        this.baseDex = this.calculateCurrAttr(this.level, this.growDex);
        this.baseInte = this.calculateCurrAttr(this.level, this.growInte);
    }

    public void randomizeGrowAttr()
    {
        // decrease 0.5
        bool bDecreased = this.decreaseRandomGrowAttr();
        // A 0.5 point is only moved when the randomly picked attribute had at least 0.5 to give,
        // so the total grow rate stays the same; the receiving attribute may be the same one.
        if (bDecreased) {
            // increase 0.5
            this.increaseRandomGrowAttr();
        }
    }

    public bool decreaseRandomGrowAttr()
    {
        bool bDecreased = false;
        
        // Picks one attribute at random and lowers it by 0.5 only if that keeps it at or above 0;
        // the return value tells the caller whether anything changed.
        int index = MyUtils.randomInt(TOTAL_BASIC_ATTR_TYPES);
        switch (index) {
            case 0:
                if (this.growCon >= 0.5f) {
                    this.growCon -= 0.5f;
                    bDecreased = true;
                }
                break;
            case 1:
                if (this.growStr >= 0.5f) {
                    this.growStr -= 0.5f;
                    bDecreased = true;
                }
                break;
            case 2:
                if (this.growDex >= 0.5f) {
                    this.growDex -= 0.5f;
                    bDecreased = true;
                }
                break;
            case 3:
                if (this.growInte >= 0.5f) {
                    this.growInte -= 0.5f;
                    bDecreased = true;
                }
                break;
        }

        return bDecreased;
    }

    public void increaseRandomGrowAttr()
    {
        // Adds 0.5 to one randomly chosen grow rate without any upper limit.
        int index = MyUtils.randomInt(TOTAL_BASIC_ATTR_TYPES);
        switch (index) {
            case 0:
                this.growCon += 0.5f;
                break;
            case 1:
                this.growStr += 0.5f;
                break;
            case 2:
                this.growDex += 0.5f;
                break;
            case 3:
                this.growInte += 0.5f;
                break;
        }
    }

    private void increaseBaseAttr()
    {
        // Each base attribute gains a random amount derived from its grow rate, then values below
        // 3 are raised to 3 and final stats are recalculated.
        this.baseCon += Monster.getRandomGrowedAttrPoint(this.growCon);
        this.baseStr += Monster.getRandomGrowedAttrPoint(this.growStr);
        this.baseDex += Monster.getRandomGrowedAttrPoint(this.growDex);
        this.baseInte += Monster.getRandomGrowedAttrPoint(this.growInte);

        // Limit
        if (this.baseCon < 3) {
            this.baseCon = 3;
        }
        if (this.baseStr < 3) {
            this.baseStr = 3;
        }
        if (this.baseDex < 3) {
            this.baseDex = 3;
        }
        if (this.baseInte < 3) {
            this.baseInte = 3;
        }
        
        this.feedAttr();
    }

    public static int getRandomGrowedAttrPoint(float growRate)
    {
        // Rolls between min and max as given to randomIntWithin. A whole rate gives rate - 1 to
        // rate + 1, e.g. 2.0 gives 1..3; a fractional rate gives its integer part to the next
        // integer, e.g. 2.5 gives 2..3; a rate of 0 or below gives 0.
        if (growRate > 0) {
            int intVal = (int)growRate;
            bool bHas05 = (growRate - intVal) > 0;
            int min = intVal - (bHas05 ? 0 : 1);
            int max = intVal + 1;
            return MyUtils.randomIntWithin(min, max);
        }
        
        return 0;
    }

    public void feedAttr(float factor = 1.0f, bool bRemainHpMp = false)
    {
        // hp and mp are saved first because calculateAttributes resets them to their maximums.
        int preHp = this.hp;
        int preMp = this.mp;

        // stronger/angry attribute
        float extraFactor = 1.0f;
        // Anger and Giant add their working points as percentages to one shared multiplier for all
        // four attributes.
        Effect effect = this.getEffect(Effect.Type.Anger);
        if (effect != null) {
            extraFactor += effect.workingPoints / 100.0f;
        }
        effect = this.getEffect(Effect.Type.Giant);
        if (effect != null) {
            extraFactor += effect.workingPoints / 100.0f;
        }
        
        // Humans, including Angel, are scaled by the game's difficulty factor; every other type
        // uses 1.0.
        float difficultyFactor = this.getDifficultyFactor();

        // Basic attrs (con, str, dex, inte)
        this.con = Mathf.RoundToInt(this.baseCon * factor * extraFactor * difficultyFactor);
        this.str = Mathf.RoundToInt(this.baseStr * factor * extraFactor * difficultyFactor);
        this.dex = Mathf.RoundToInt(this.baseDex * factor * extraFactor * difficultyFactor);
        this.inte = Mathf.RoundToInt(this.baseInte * factor * extraFactor * difficultyFactor);

        // Update attributes by effect ...
        if (this.talent != null) {
            // The talent's first pass sees the scaled attributes before the flat increase and
            // decrease effects are applied.
            this.talent.affectMonster(true);
        }
        
        // Increase/decrease final attrs by effects
        effect = this.getEffect(Effect.Type.IncrCon);
        if (effect != null) {
            this.con += effect.workingPoints;
        }

        effect = this.getEffect(Effect.Type.IncrStr);
        if (effect != null) {
            this.str += effect.workingPoints;
        }

        effect = this.getEffect(Effect.Type.IncrDex);
        if (effect != null) {
            this.dex += effect.workingPoints;
        }

        effect = this.getEffect(Effect.Type.IncrInt);
        if (effect != null) {
            this.inte += effect.workingPoints;
        }

        effect = this.getEffect(Effect.Type.DecrCon);
        if (effect != null) {
            this.con -= effect.workingPoints;
        }
        
        effect = this.getEffect(Effect.Type.DecrStr);
        if (effect != null) {
            this.str -= effect.workingPoints;
        }

        effect = this.getEffect(Effect.Type.DecrDex);
        if (effect != null) {
            this.dex -= effect.workingPoints;
        }

        effect = this.getEffect(Effect.Type.DecrInt);
        if (effect != null) {
            this.inte -= effect.workingPoints;
        }

        // verify
        if (this.con < 0) {
            this.con = 0;
        }
        if (this.str < 0) {
            this.str = 0;
        }
        if (this.dex < 0) {
            this.dex = 0;
        }
        if (this.inte < 0) {
            this.inte = 0;
        }

        // Everything derived from the four attributes is rebuilt here, including hp and mp set to
        // their new maximums.
        this.calculateAttributes();

        // With bRemainHpMp the earlier current hp and mp are put back, so a mid-fight
        // recalculation does not heal.
        if (bRemainHpMp) {
            this.hp = preHp;
            this.mp = preMp;
        }
    }

    /// <summary>
    /// An Unknown talent type leaves the current talent and talentType unchanged.
    /// </summary>
    public void feedTalent(Talent.Type aTalentType)
    {
        if (aTalentType != Talent.Type.Unknown) {
            this.talentType = aTalentType;
            this.talent = Talent.getInstance(this.talentType, this);
        }
    }

    private Skill.Type getRandomSkillType()
    {
        Skill.Type skillType = Skill.Type.Unknown;

        // The four specialised skills are removed from the general pool so they come only from the
        // tough or wise branches below.
        List<Skill.Type> availableSkillList = Skill.getAllTypeList();
        // = Taunt, if (type in ToughList) 
        //		= Healer, Warlock or Sumonner, if (type in WiseList)	
        availableSkillList.Remove(Skill.Type.Taunt);
        availableSkillList.Remove(Skill.Type.Healer);
        availableSkillList.Remove(Skill.Type.Warlock);
        availableSkillList.Remove(Skill.Type.Summoner);

        // A tough creature (growCon strictly highest) has a 25% chance of Taunt; a wise one
        // (growInte strictly highest) a 25% chance of one of Healer, Warlock or Summoner. Ties
        // between grow rates count as neither.
        if (this.isToughMonster()) {
            if (MyUtils.chance(FEED_SPECIFIC_SKILL_CHANCE)) {
                skillType = Skill.Type.Taunt;
            }
        } else if (this.isWiseMonster()) {
            if (MyUtils.chance(FEED_SPECIFIC_SKILL_CHANCE)) {
                int index = MyUtils.randomInt(3);
                switch (index % 3) {
                    case 0:
                        skillType = Skill.Type.Healer;
                        break;
                    case 1:
                        skillType = Skill.Type.Warlock;
                        break;
                    case 2:
                        skillType = Skill.Type.Summoner;
                        break;
                }
            }
        }

        // non specific skill type
        if (skillType == Skill.Type.Unknown) {
            int index = MyUtils.randomInt(availableSkillList.Count);
            skillType = availableSkillList[index];
        }
        
        return skillType;
    }
    
    public void feedRandomSkill()
    {
        // The type is stored even when feedSkill then refuses to build the Skill object for a
        // non-monster.
        this.skillType = this.getRandomSkillType();
        this.feedSkill(this.skillType);
    }

    public void feedSkill(Skill.Type aSkillType, bool bSkipCheck = false)
    {
        // Without bSkipCheck only monster types get skills; bosses, heroes and copies pass true to
        // bypass this.
        if (!this.isMonster(false) && !bSkipCheck) {
            return;
        }

        if (aSkillType != Skill.Type.Unknown) {
            this.skillType = aSkillType;
            this.skill = Skill.getInstance(this.skillType, this);
        } else {
            // An Unknown type keeps the current skill and skillType.
            this.logWarning("aSkillType is unknown.");
        }
    }
    
    /// <summary>
    /// Hero types get ten times their hp and elite human enemies twice; the multiplied value
    /// becomes both hp and maxHp.
    /// </summary>
    private void adjustAttributes()
    {
        // Hp adjustment for human hero...
        if (this.isHero()) {
            this.hp = this.maxHp = this.maxHp * 10;
        } else if (this.isHuman(false) && !this.isBoss(true) && this.isElite) {
            this.hp = this.maxHp = this.maxHp * 2;
        }
    }

    /// <summary>
    /// Order matters: item base-attribute bonuses first, then derived stats, then reset of the
    /// accumulator fields, then hp multipliers, then item, talent and skill bonuses, then
    /// MonsterCust, then the caps.
    /// </summary>
    public void calculateAttributes()
    {
        // accumulate from belongings...
        if (this.weapon != null) {
            // Items change con, str, dex and inte before anything is derived from them, so their
            // attribute bonuses flow into hp, damage, AC and the rest.
            this.weapon.affectMonsterBasicAttributes(this);
        }

        foreach (Armor armor in this.armors.Values) {
            armor.affectMonsterBasicAttributes(this);
        }

        // hp = con * 10 + 2 * str + dex + 0.3 * inte
        this.hp = this.maxHp = Monster.calculateHp(this.con, this.str, this.dex, this.inte);

        // mp = inte * 2
        this.mp = this.maxMp = Monster.calculateMana(this.inte);

        // dmg = 1 + .5 * str
        this.dmgMin = this.dmgMax = Monster.calculateDamage(this.str);

        // accuracy
        this.r_accuracy = Monster.INIT_ACCURACY;
        // Starts from a base of 1000 thousandths and adds a dex-based bonus.
        this.calculateAttackSpeed(1000);

        this.r_moveSpeed = Monster.calculateMoveSpeed(this.dex);

        // elemental damage (weapon* + monster)
        this.fireDmg = this.iceDmg = this.lightningDmg = this.poisonDmg = 0;

        // This field and the ones below are reset to 0 so equipment, talent and skill can add to
        // them on each recalculation without piling up bonuses from earlier calls.
        this.attackRange = 0;

        // critical hit rate = (0.6dex + 0.2str)%
        this.r_criticalChance = this.calculateCriticalHitRate(this.dex);

        this.r_stunChance = 0;
        this.r_fearChance = 0;

        // AC = 0.08con+0.03str+0.15dex
        this.ac = this.calculateAC(this.con, this.str, this.dex);

        // Dodge rate = 0.5dex
        this.r_dodgeChance = this.calculateDodgeRate(this.dex);

        // element resist from inte
        this.r_fireResist = this.r_iceResist = this.r_lightningResist = this.r_poisonResist = Monster.calculateMagicResist(this.inte);

        this.r_stunResist = 0;

        this.r_extraExp = 0;

        // restore
        this.regenHp = 0;
        this.regenMp = 0;

        // damage effect attributes
        this.lifeSteal = 0; // HP recover rate

        this.absorbMp = 0;
        this.absorbCon = 0;
        this.absorbStr = 0;
        this.absorbDex = 0;
        this.absorbInt = 0;
        this.breakArmorPts = 0;
        this.magicalShieldPts = 0;

        this.r_slowEffect = 0;
        this.r_curseEffect = 0;
        this.r_knockbackChance = 0;

        this.r_physicalDmgReflection = 0;

        this.r_magicDmgReflection = 0;
        this.r_extraDestMagicPower = 0;
        this.r_extraPosMagicPower = 0;
        this.r_extraSumMagicPower = 0;

        // The hero and elite hp multipliers apply before item bonuses are added, so flat hp from
        // items is not multiplied.
        this.adjustAttributes();

        // Accumulate belongings...
        if (this.weapon != null) {
            // Second item pass: weapon and armor now add their effects to the derived stats.
            this.weapon.affectMonster(this);
        }
        foreach (Armor armor in this.armors.Values) {
            armor.affectMonster(this);
        }

        // Talent
        if (this.talent != null) {
            // Talent second pass (false) after items, complementing the earlier pass inside
            // feedAttr.
            this.talent.affectMonster(false);
        }

        // Skill
        if (this.skill != null) {
            // Skill bonuses are added after talent and before MonsterCust adjustments.
            this.skill.affectMonster();
        }

        // Per-creature adjustments run last before the caps, so the caps still bound anything it
        // adds.
        MonsterCust.applyAfterCalculateAttributes(this);
        
        // Caps are applied only here, after every bonus is in, so no source can exceed them.
        this.checkLimitation();
    }

    private void checkLimitation()
    {
        // Only upper limits are enforced here: accuracy 3000, critical and stun 800, dodge 800,
        // every resistance 950 and extra experience 3000. Values below 0 are left as they are.
        if (this.r_accuracy > 3 * 1000) {
            this.r_accuracy = 3 * 1000;
        }

        // Crit hit
        if (this.r_criticalChance > Monster.MAX_CRITICAL_HIT) {
            this.r_criticalChance = Monster.MAX_CRITICAL_HIT;
        }

        // Stun chance
        if (this.r_stunChance > Monster.MAX_STUN_RATE) {
            this.r_stunChance = Monster.MAX_STUN_RATE;
        }

        // Dodge
        if (this.r_dodgeChance > Monster.MAX_DODGE_RATE) {
            this.r_dodgeChance = Monster.MAX_DODGE_RATE;
        }

        // resist (fire/ice/lightning/poison)
        if (this.r_fireResist > Monster.MAX_RESISTANCE) {
            this.r_fireResist = Monster.MAX_RESISTANCE;
        }
        if (this.r_iceResist > Monster.MAX_RESISTANCE) {
            this.r_iceResist = Monster.MAX_RESISTANCE;
        }
        if (this.r_lightningResist > Monster.MAX_RESISTANCE) {
            this.r_lightningResist = Monster.MAX_RESISTANCE;
        }
        if (this.r_poisonResist > Monster.MAX_RESISTANCE) {
            this.r_poisonResist = Monster.MAX_RESISTANCE;
        }

        // Stun resist
        if (this.r_stunResist > Monster.MAX_RESISTANCE) {
            this.r_stunResist = Monster.MAX_RESISTANCE;
        }

        // extra exp
        if (this.r_extraExp > 3000) {
            this.r_extraExp = 3000;
        }
    }
    
    public float getDestructiveMagicFactor()
    {
        // Adds the stored power in thousandths to 1, e.g. 250 gives 1.25; the positive and summon
        // versions below work the same way.
        float factor = 1.0f + this.r_extraDestMagicPower / 1000.0f;
        return factor;
    }

    public float getPositiveeMagicFactor()
    {
        float factor = 1.0f + this.r_extraPosMagicPower / 1000.0f;
        return factor;
    }

    public float getSummonMagicFactor()
    {
        float factor = 1.0f + this.r_extraSumMagicPower / 1000.0f;
        return factor;
    }
    
    // Set individual customized feature
    public void feedHumanItems()
    {
        // Item level steps once per 10 levels up to 10, potion level once per 20 levels up to 5,
        // e.g. level 37 gives 4 and 2.
        int gap10 = this.level / 10 + 1;
        if (gap10 > 10) {
            gap10 = 10;
        }

        int gap20 = this.level / 20 + 1;
        if (gap20 > 5) {
            gap20 = 5;
        }

        // Defaults for types outside the switch: Normal quality, 20% armor chance per slot and 5%
        // potion chance per slot.
        Item.Quality quality = Item.Quality.Normal;

        // 需求 item/ 前備 item/magic (%) / 數量
        int magicChance = 20;                // 20%
        int potionChance = LEARNING_MAGIC_LEVEL_GAP;                                // 5%

        switch (this.type) {
            // 一般人類
            case Type.Swordman:
                magicChance = 20;
                potionChance = 5;
                break;
            case Type.Guard:
                magicChance = 50;
                potionChance = 5;
                break;
            case Type.Pikeman:
                magicChance = 20;
                potionChance = 5;
                break;
            case Type.Bowman:
                magicChance = 20;
                potionChance = 10;
                break;
            // 中級人類
            case Type.Knight:
                quality = Item.Quality.Magic;
                magicChance = 60;
                potionChance = 10;
                break;
            case Type.Wizard:
                quality = Item.Quality.Magic;
                magicChance = 40;
                potionChance = 15;
                break;
            case Type.Priest:
                quality = Item.Quality.Magic;
                magicChance = 40;
                potionChance = 20;
                break;
            // 上級人類
            case Type.Lord:
                quality = Item.Quality.Rare;
                magicChance = 80;
                potionChance = FEED_SPECIFIC_SKILL_CHANCE;
                break;
            case Type.King:
                quality = Item.Quality.Epic;
                magicChance = 100;
                potionChance = 30;
                break;
        }

        // Elite or special human enemies get Epic items, doubled chances and at least a 70% armor
        // chance, e.g. an elite Bowman goes from 20% to 40%, raised to 70%, with 20% potions.
        if (this.enemyType != EnemyType.Normal) {
            quality = Item.Quality.Epic;
            magicChance *= 2;
            potionChance *= 2;

            if (magicChance < 70) {
                magicChance = 70;
            }
        }

        // weapon
        Weapon weapon = Weapon.getInstance(this.dreamWeapon, gap10, quality, true);
        // Elite enemies also get a random 1.2..1.5 boost to the weapon's main and sub attribute
        // factors.
        if (this.enemyType != EnemyType.Normal) {
            float extraFactor = MyUtils.randomWithin(1.2f, 1.5f);
            weapon.mainAttrFactor = weapon.subAttrFactor = extraFactor;
        }
        // The weapon goes through feedItem, which only equips it if the creature meets the
        // required level or is a boss or hero.
        this.feedItem(weapon);

        // armor
        for (int i = 0; i < 8; i++) {
            // Each of the eight armor slot values 1..8 is rolled separately, and elite armor also
            // gains extra hp, hp regeneration and dodge attributes.
            if (MyUtils.chance(magicChance)) {
                Armor.Type aType = (Armor.Type)(1 + i);
                Armor armor = Armor.getInstance(aType, gap10, quality, true);
                if (this.enemyType != EnemyType.Normal) {
                    float extraFactor = MyUtils.randomWithin(1.2f, 1.5f);
                    armor.mainAttrFactor = armor.subAttrFactor = extraFactor;
                    armor.feedNewAttr(ItemAttr.Type.ExtraHp);
                    armor.feedNewAttr(ItemAttr.Type.RegenHp);
                    armor.feedNewAttr(ItemAttr.Type.DodgeChance);
                }
                this.feedItem(armor);
            }
        }

        // potions
        for (int i = 0; i < 8; i++) {
            // Each of eight potion rolls can add one random potion of level gap20 through
            // feedItem.
            if (MyUtils.chance(potionChance)) {
                Potion potion = Potion.getInstance(Potion.Type.Unknown, gap20, quality, false);
                this.feedItem(potion);
            }
        }
        
        // calculate attribute
        this.feedAttr();
    }

    // Check requirement level
    public bool isAbleToEquipItem(Item item)
    {
        // Bosses and heroes (isBoss(true)) ignore the required level.
        int reqLevel = item.getRequiredLevel();
        return this.level >= reqLevel || this.isBoss(true);
    }

    // Pick a random item that the monster wishes to get
    public Item getAWishedItem()
    {
        // Collects candidate upgrades and returns one at random, or null when nothing qualifies.
        List<Item> wishedItems = new List<Item>();

        int gap10 = this.level / 10 + 1;
        // A weapon is wanted when none is equipped, or the current one's level is below level / 10
        // + 1 and it is not Epic; the same rule is applied to each armor slot below.
        if (this.weapon == null || (this.weapon.level < gap10 && this.weapon.quality != Item.Quality.Epic)) {
            Weapon aWeapon = Weapon.getInstance(this.dreamWeapon, gap10, Item.Quality.Normal, false);
            if (this.isAbleToEquipItem(aWeapon)) {
                wishedItems.Add(aWeapon);
            }
        }

        for (int i = 0; i < 8; i++) {
            Armor.Type aType = (Armor.Type)(1 + i);
            Armor anArmor = this.getArmor(aType);
            if (anArmor == null || (anArmor.level < gap10 && anArmor.quality != Item.Quality.Epic)) {
                anArmor = Armor.getInstance(aType, gap10, Item.Quality.Normal, false);
                if (this.isAbleToEquipItem(anArmor)) {
                    wishedItems.Add(anArmor);
                }
            }
        }

        int gap20 = this.level / 20 + 1;
        for (int i = 0; i < 8; i++) {
            // Each empty slot among the first eight potion positions offers a new random potion.
            Potion potion = this.getPotion(i);
            if (potion == null) {
                potion = Potion.getInstance(Potion.Type.Unknown, gap20, Item.Quality.Normal, false);
                if (this.isAbleToEquipItem(potion)) {
                    wishedItems.Add(potion);
                }
            }
        }

        if (wishedItems.Count > 0) {
            // Shuffling and taking the first element gives a uniform random pick.
            MyUtils.shuffle(wishedItems);
            return wishedItems[0];
        }

        return null;
    }

    // Check item value for replacement
    public bool checkItemValue(Item item)
    {
        // Compares the offered item's price with the currently equipped one in the same slot and
        // returns true when the new one is worth at least as much; potions always pass.
        if (item == null) {
            this.logWarning("item is null!!");
            return false;
        }

        if (item.isPotion) {
            return true;
        }

        // Weapon prices are weighted by this creature's familiarity factor, e.g. a 1000-priced
        // weapon at Terrible (0.75) counts as 750 and loses to an equipped 800-priced weapon at
        // Normal (1.0).
        float currFamiliarFactor = 1.0f;
        if (item.isWeapon) {
            Weapon aWeapon = (Weapon)item;
            currFamiliarFactor = this.getWeaponFamiliarFactor(aWeapon);
        }

        int val2 = item.evalPrice(false);
        float effVal2 = val2 * currFamiliarFactor;

        float effVal1 = 0;
        if (item.isWeapon) {
            if (weapon != null) {
                currFamiliarFactor = this.getWeaponFamiliarFactor(weapon);
                int val1 = weapon.evalPrice(false);
                effVal1 = val1 * currFamiliarFactor;
            }
        } else if (item.isArmor) {
            Armor aArmor = (Armor)item;
            Armor aCurrArmor = this.getArmor(aArmor.type);
            if (aCurrArmor != null) {
                currFamiliarFactor = 1.0f;
                int val1 = aCurrArmor.evalPrice(false);
                effVal1 = val1 * currFamiliarFactor;
            }
        }

        // With nothing equipped in that slot the current value stays 0, so any new item with a
        // non-negative price is accepted.
        return effVal2 >= effVal1;
    }

    public void feedItem(Item item)
    {
        // Sets ownership before equipping: weapons replace the current weapon, armor replaces its
        // slot, potions go to the front of the list.
        if (item != null) {
            if (this.isAbleToEquipItem(item)) {
                item.bHasOwner = true;
                item.owner = this;
                if (item.isWeapon) {
                    Weapon aWeapon = (item as Weapon);
                    this.weapon = aWeapon;
                } else if (item.isArmor) {
                    Armor anArmor = (item as Armor);
                    this.setArmor(anArmor.type, anArmor);
                } else if (item.isPotion) {
                    // With room the potion is added at the front. When full, a recommended potion
                    // replaces the last one; otherwise it is refused with a log line.
                    if (this.isAbleToCarryMorePotions()) {
                        Potion potion = (item as Potion);
                        this.potions.Insert(0, potion);
                    } else if (item.bRecommended) {
                        // 強制更換
                        Potion potion = (item as Potion);
                        this.potions.RemoveAt(this.potions.Count - 1);
                        this.potions.Insert(0, potion);
                    } else {
                        this.log("monster's potions is already in maximum.");
                    }
                }
            } else {
                this.log("[" + this.name + "] the item level is too high... req lv: " + item.getRequiredLevel());
            }
        } else {
            this.logWarning("the item parameter is null!");
        }
    }

    public bool isLevelExceed()
    {
        // Levels above 99 count as exceeded, as does being at least 5 levels above the player,
        // e.g. level 15 against player level 10.
        if (this.level > Monster.MAX_LEVEL) {
            return true;
        }
        
        int playerLevel = GameData.instance.getPlayerLevel();
        return this.level - playerLevel >= 5;
    }

    public int increaseExp(int val)
    {
        // Humans and exceeded creatures gain nothing and 0 is returned; otherwise the value
        // actually added is returned.
        if (this.isLevelExceed() || this.isHuman(false)) {
            return 0;
        }

        // extra percentage
        if (this.r_extraExp > 0) {
            // Extra experience is a thousandths bonus, e.g. r_extraExp 200 turns 100 into 120; the
            // total is then capped at 99,999,999.
            float factor = 1 + this.r_extraExp / 1000.0f;
            val = Mathf.RoundToInt(val * factor);
        }

        this.exp += val;

        if (this.exp > 99999999) {
            this.exp = 99999999;
        }

        return val;
    }

    public float getExpLevelFactor()
    {
        // Grows 4% per level above 1, e.g. level 26 gives 1 + 0.04 * 25 = 2.0.
        float deltaLvFactor = 0.04f;
        return 1 + deltaLvFactor * (this.level - 1);
    }
    
    // Get solicit extra exp. The higher lv, the more exp.
    // Factor = 1 + (lv - 1) * 0.04 (<= 99), f(1) = 1
    public int getSolicitExp()
    {
        // Example at level 26: 20 * 2.0 * 1.2 = 48; the checkout version gives 7 * 2.4 = 16.8,
        // rounded to 17.
        float factor = this.getExpLevelFactor() * 1.2f;     // Solicit exp is higher than checkout exp
        int val = Mathf.RoundToInt(Monster.BASE_SOLICIT_EXP * factor);

        return val;
    }

    public int getCheckoutExp()
    {
        float factor = this.getExpLevelFactor() * 1.2f;
        int val = Mathf.RoundToInt(Monster.BASE_CHECKOUT_EXP * factor);

        return val;
    }

    public int getCatchThiefExp()
    {
        float factor = this.getExpLevelFactor() * 1.2f;
        int val = Mathf.RoundToInt(Monster.BASE_CATCH_THIEF_EXP * factor);

        return val;
    }
    
    public int getCatchPissedCustomerExp()
    {
        float factor = this.getExpLevelFactor() * 1.2f;
        int val = Mathf.RoundToInt(Monster.BASE_CATCH_PISSED_CUSTOMER_EXP * factor);

        return val;
    }

    public int getNextLvDiffExp()
    {
        // Experience still needed to reach the next level, e.g. a level-1 creature with 1 exp
        // needs 129 - 1 = 128.
        int currLvReqExp = Monster.calculateReqExp(this.level + 1);
        return (currLvReqExp - this.exp);
    }

    public int getTotalNextLvDiffExp()
    {
        // Width of the current level band, the difference of two calculateReqExp thresholds.
        int currLvReqExp = Monster.calculateReqExp(this.level);
        int nextLvReqExp = Monster.calculateReqExp(this.level + 1);
        return (nextLvReqExp - currLvReqExp);
    }

    public float getDifficultyFactor()
    {
        // Difficulty scaling applies to humans and Angel only.
        return Monster.isHumanType(this.type, true) ? GameManager.getDifficultyFactor() : 1.0f;
    }

    public bool levelUp()
    {
        // Advances at most one level per call, so a large experience gain needs repeated calls.
        int nextLvReqExp = Monster.calculateReqExp(this.level + 1);
        if (this.exp >= nextLvReqExp) {
            if (this.level < Monster.MAX_LEVEL) {
                this.level++;
                this.increaseBaseAttr();
            } else if (this.level == Monster.MAX_LEVEL && this.summitLv < Monster.MAX_LEVEL_SUMMIT) {
                // 升級為巔峰等級
                this.increaseSummitLevel(1);
                // At the summit, experience is set back to the level-99 threshold so each summit
                // level costs the same gap, calculateReqExp(100) - calculateReqExp(99), including
                // the extra 100,000.
                this.exp = Monster.calculateReqExp(Monster.MAX_LEVEL);
            }

            // Monsters get a 40% chance to try learning a magic on each successful level-up.
            if (this.isMonster(false)) {
                if (MyUtils.chance(LEARN_NEW_MAGIC_CHANCE_WHEN_LEVELUP)) {
                    this.attemptLearnMagic();
                }
            }

            return true;
        }

        return false;
    }

    public void increaseSummitLevel(int val = 1)
    {
        // Non-player creatures receive one custom attribute point per summit level gained.
        this.summitLv += val;

        if (!this.isPlayer()) {
            this.custAttrPoints += val;
        }
    }

    public bool isAbleToCarryMorePotions()
    {
        int count = this.potions.Count;
        return count < MAX_POTIONS;
    }

    public void removeWeapon()
    {
        this.weapon = null;
    }

    public void removeArmor(Armor.Type type)
    {
        this.armors.Remove(type);
    }

    public void clearArmors()
    {
        this.armors.Clear();
    }

    public void removePotion(int index)
    {
        this.potions.RemoveAt(index);
    }

    public void removePotion(Potion pt)
    {
        this.potions.Remove(pt);
    }

    public void clearPotions()
    {
        this.potions.Clear();
    }

    public void setArmor(Armor.Type type, Armor arm)
    {
        // Assigning by key replaces any armor already in that slot.
        this.armors[type] = arm;
    }

    public Armor getArmor(Armor.Type type)
    {
        Armor armor = null;
        // Returns null for an empty slot instead of throwing.
        if (this.armors.ContainsKey(type)) {
            armor = this.armors[type];
        }

        return armor;
    }

    public Potion getPotion(int index)
    {
        // Returns null past the end of the list; the index must not be negative, since the list
        // indexer would throw.
        if (index < this.potions.Count) {
            return this.potions[(int)index];
        }
        return null;
    }

	public float getTotalGrowlPoints()
	{
		return this.growCon + this.growStr + this.growDex + this.growInte;
	}
	
	public static Sprite getStrongerIconSprite()
	{
		return MyUtils.getSpriteFromSheet("icon_stronger");
	}
	
	public static Sprite getSuperIconSprite()
	{
		return MyUtils.getSpriteFromSheet("icon_super");
	}
	
	public bool isStronger()
	{
		float totalPoint = this.getTotalGrowlPoints();
		// Only monsters qualify, with total grow rate above 5; isSuper needs at least 6, e.g. a
		// total of 5.5 is stronger but not super.
		return this.isMonster(false) && totalPoint > Monster.MAX_ATTR_GROW_POINTS;
	}
	
	public bool isSuper()
	{
		float totalPoint = this.getTotalGrowlPoints();
		return this.isMonster(false) && totalPoint >= Monster.MAX_ATTR_GROW_POINTS + 1;
	}

    public bool isPlayer()
    {
        return this.type == Type.Player;
    }

    public bool isMonster(bool bIncludeTransformed = false)
    {
        return Monster.isMonsterType(this.type, bIncludeTransformed);
    }

    public static bool isMonsterType(Type aType, bool bIncludeTransformed = false)
    {
        // The monster range is Orc up to but excluding MONSTER_FINAL_TYPE; bIncludeTransformed
        // also admits Demon.
        if (aType >= Type.Orc && aType < Type.MONSTER_FINAL_TYPE) {
            return true;
        }
        
        if (bIncludeTransformed && aType == Type.Demon) {
            return true;
        }
        
        return false;
    }
    
    public bool isHuman(bool bIncludeTransformed = false)
    {
        return Monster.isHumanType(this.type, bIncludeTransformed);
    }
    
    public static bool isHumanType(Type aType, bool bIncludeTransformed = false)
    {
        // The human range is Swordman up to but excluding HUMAN_FINAL_TYPE; bIncludeTransformed
        // also admits Angel.
        if (aType >= Type.Swordman && aType < Type.HUMAN_FINAL_TYPE) {
            return true;
        }
        
        if (bIncludeTransformed && aType == Type.Angel) {
            return true;
        }
        
        return false;
    }
    
    public bool isHero()
    {
        return Monster.isHeroType(this.type);
    }
    
    public static bool isHeroType(Type aType)
    {
        if (aType >= Type.Assassin && aType < Type.HERO_FINAL_TYPE) {
            return true;
        }
        return false;
    }
    
    public bool isSummonedCreature()
    {
        return Monster.isSummonedCreatureType(this.type);
    }
    
    public static bool isSummonedCreatureType(Type aType)
    {
        return aType >= Type.Bat && aType < Type.SUMMON_FINAL_TYPE;
    }

    public bool isToughMonster()
    {
        // Strict comparisons, so a tie for the highest grow rate makes none of the four category
        // checks true.
        return this.growCon > this.growStr && this.growCon > this.growDex && this.growCon > this.growInte;
    }
    
    public bool isStrongMonster()
    {
        return this.growStr > this.growCon && this.growStr > this.growDex && this.growStr > this.growInte;
    }

    public bool isAgileMonster()
    {
        return this.growDex > this.growCon && this.growDex > this.growStr && this.growDex > this.growInte;
    }

    public bool isWiseMonster()
    {
        return this.growInte > this.growCon && this.growInte > this.growStr && this.growInte > this.growDex;
    }
    
    private int calculateCurrAttr(int lv, float growRate)
    {
        // Example: grow rate 2.5 at level 10 gives round(3 + 25) = 28.
        int val = Mathf.RoundToInt(Monster.INIT_BASIC_ATTR + growRate * lv);
        return val;
    }
    
    public static int calculateHp(int aCon, int aStr, int aDex, int aInte)
    {
        // Includes a flat 30 that the caller's formula note omits, e.g. all four attributes at 3
        // give 30 + 30 + 6 + 3 + 0.9 = 69.9, rounded to 70.
        int hp = Mathf.RoundToInt(30 + (aCon * 10 + aStr * 2 + aDex + aInte * 0.3f));
        return hp;
    }
    
    public static int calculateMana(int aInte)
    {
        // Two mana per point of intelligence, e.g. 10 gives 20.
        int mp = Mathf.RoundToInt(aInte * 2.0f);
        return mp;
    }

    public static int calculateDamage(int aStr)
    {
        // Example: str 10 gives 1 + 5 = 6; dmgMin and dmgMax both start at this value before items
        // widen them.
        int dmg = 1 + Mathf.RoundToInt(0.5f * aStr);
        return dmg;
    }

    public void calculateAttackSpeed(int baseAttackSpeed)
    {
        this.r_attackSpeed = Monster.calculateAttackSpeed(baseAttackSpeed, this.dex);
    }
    
    public static int calculateAttackSpeed(int baseAttackSpeed, int aDex)
    {
        // Each 500 dex adds 30% to the base, e.g. dex 100 with base 1000 gives 1000 * 1.06 = 1060.
        float factor = aDex / 500.0f;
        float percentage = 1 + (0.6f * 0.5f) * factor;
        int speed = Mathf.RoundToInt(baseAttackSpeed * percentage);
        return speed;
    }
    
    public static int calculateMoveSpeed(int aDex)
    {
        // Example: dex 100 gives 1010, a factor of 1.01 in getBaseMoveSpeedFactor.
        int speed = Mathf.RoundToInt(1000 + 0.1f * aDex);
        return speed;
    }

    // monster <= potions <= weapon <= effects
    private int calculateAC(int con, int str, int dex)
    {
        // Example: con, str and dex all 100 give 8 + 3 + 15 = 26.
        int val = Mathf.RoundToInt(0.08f * con + 0.03f * str + 0.15f * dex);

        return val;
    }

    // return a ‰
    private int calculateCriticalHitRate(int dex)
    {
        // Uses the dex argument together with the current str field, e.g. dex 100 and str 50 give
        // 70, a 7% chance; values over 1000 are cut here and checkLimitation later caps at 800.
        int val = Mathf.RoundToInt(0.6f * dex + 0.2f * str);

        // Limitation
        if (val > 1000) {
            val = 1000;
        }

        return val;
    }

    private int calculateDodgeRate(int dex)
    {
        // Half of dex in thousandths, e.g. dex 100 gives 50 (5%), later capped at 800 by
        // checkLimitation.
        int val = Mathf.RoundToInt(0.5f * dex);

        // Limitation
        if (val > 1000) {
        	val = 1000;
        }

        return val;
    }

    public static float getResistFactor(int resist)
    {
        // Turns a thousandths resistance into a damage multiplier after capping it at 950, e.g.
        // 300 gives 0.7 and 950 gives 0.05.
        if (resist > Monster.MAX_RESISTANCE) {
            resist = Monster.MAX_RESISTANCE;
        }
        float factor = 1.0f - resist / 1000.0f;
        if(factor < 0) {
            factor = 0.00001f; // Immunity!
        }
        return factor;
    }

    // 1 ~ 999
    public static int calculatePhysicalResist(int ac)
    {
        int val = 0;
        // Scales AC against 999, e.g. AC 300 gives 300.3, rounded to 300; AC 999 gives 1000,
        // capped to 950.
        float percentFromAc = ac / (float)Monster.MAX_ARMOR_CLASS;
        val = Mathf.RoundToInt(percentFromAc * (float)1000);

        if (val > Monster.MAX_RESISTANCE) {
        	val = Monster.MAX_RESISTANCE;
        }

        return val;
    }

    public static int calculateMagicResist(int inte)
    {
        // One thousandth of resistance per intelligence point, capped at 950.
        int val = 1 * inte;

        if (val > Monster.MAX_RESISTANCE) {
            val = Monster.MAX_RESISTANCE;
        }

        return val;
    }

    public int getRandomActualPhysicalDamage()
    {
        // Rolls between the effect-adjusted minimum and maximum damage.
        int finalPhyDmg = MyUtils.randomIntWithin(this.getActualMinDamage(), this.getActualMaxDamage());
        return finalPhyDmg;
    }

    public int getActualMinDamage()
    {
        return this.getActualDamage(this.dmgMin);
    }

    public int getActualMaxDamage()
    {
        return this.getActualDamage(this.dmgMax);
    }

    public int getActualDamage(int dmg)
    {
        // Adds a positive potion damage bonus first, then multiplies by 1 plus MightyAura, WarRoar
        // and Bloodlust percentages minus Curse; e.g. 20 + 5 with WarRoar 30 and Curse 10 gives 25
        // * 1.2 = 30. A negative result becomes 0.
        float val = dmg;
        float weight = 1.0f;

        // effective dmg
        if (this.workingPotion != null && this.workingPotion.dmg > 0) {
            val += this.workingPotion.dmg;
        }

        Effect effect = this.getEffect(Effect.Type.MightyAura);
        if (effect != null) {
            weight += effect.workingPoints / 100.0f;
        }

        effect = this.getEffect(Effect.Type.WarRoar);
        if (effect != null) {
            weight += effect.workingPoints / 100.0f;
        }

        effect = this.getEffect(Effect.Type.Bloodlust);
        if (effect != null) {
            weight += effect.workingPoints / 100.0f;
        }

        effect = this.getEffect(Effect.Type.Curse);
        if (effect != null) {
            weight -= effect.workingPoints / 100.0f;
        }

        val *= weight;

        if (val < 0) {
            val = 0;
        }

        return Mathf.RoundToInt(val);
    }

    public int getActualAccuracy()
    {
        // Only a positive potion bonus is added; this and the similar readers below do not cap the
        // result.
        int val = this.r_accuracy;

        // effective dmg
        if (this.workingPotion != null && this.workingPotion.r_accuracy > 0) {
            val += this.workingPotion.r_accuracy;
        }

        return val;
    }

    public int getActualCriticalChance()
    {
        // CriticalHitUp points are percentages converted to thousandths, e.g. 5 points add 50.
        int val = this.r_criticalChance;

        // effective dmg
        if (this.workingPotion != null && this.workingPotion.r_criticalChance > 0) {
            val += this.workingPotion.r_criticalChance;
        }

        Effect effect = this.getEffect(Effect.Type.CriticalHitUp);
        if (effect != null) {
            val += effect.workingPoints * 10;
        }

        return val;
    }

    public int getActualAC()
    {
        // The order is potion bonus, then Fragile as a percentage cut, then BreakArmor subtracted,
        // then ArmorClassUp added, then clamping to 0..999.
        int val = this.ac;

        // effective dmg
        if (this.workingPotion != null && this.workingPotion.ac > 0) {
            val += this.workingPotion.ac;
        }

        // Effect calculation
        // fragile => %
        // break armor => -n
        // armor class up => +n
        Effect effect = this.getEffect(Effect.Type.Fragile);
        // Example: AC 200 with Fragile 25 becomes 150, BreakArmor 20 takes it to 130, ArmorClassUp
        // 10 to 140.
        if (effect != null) {
            float percent = 1 - effect.workingPoints / 100.0f;
            val = Mathf.RoundToInt(val * percent);
        }
        effect = this.getEffect(Effect.Type.BreakArmor);
        if (effect != null) {
            val -= effect.workingPoints;
        }

        effect = this.getEffect(Effect.Type.ArmorClassUp);
        if (effect != null) {
            val += effect.workingPoints;
        }

        // Limitation
        if (val < 0) {
            val = 0;
        } else if (val > Monster.MAX_ARMOR_CLASS) {
            val = Monster.MAX_ARMOR_CLASS;
        }

        return val;
    }

    public int getActualDodge()
    {
        // DodgeAura and DodgeUp points are percentages converted to thousandths; the total is not
        // capped here.
        int val = this.r_dodgeChance;

        // effective dmg
        if (this.workingPotion != null && this.workingPotion.r_dodgeChance > 0) {
            val += this.workingPotion.r_dodgeChance;
        }

        Effect effect = this.getEffect(Effect.Type.DodgeAura);
        if (effect != null) {
            val += effect.workingPoints * 10;
        }

        effect = this.getEffect(Effect.Type.DodgeUp);
        if (effect != null) {
            val += effect.workingPoints * 10;
        }

        return val;
    }

    public int getActualRegenHp()
    {
        // Adds a positive potion regeneration bonus and the RestoreHp effect's flat points.
        int val = this.regenHp;

        // effective dmg
        if (this.workingPotion != null && this.workingPotion.regenHp > 0) {
            val += this.workingPotion.regenHp;
        }

        Effect effect = this.getEffect(Effect.Type.RestoreHp);
        if (effect != null) {
            val += effect.workingPoints;
        }

        return val;
    }

    public int getActualRegenMp()
    {
        int val = this.regenMp;

        // effective dmg
        if (this.workingPotion != null && this.workingPotion.regenMp > 0) {
            val += this.workingPotion.regenMp;
        }

        return val;
    }

    public int getActualFireResist()
    {
        // Resistance readers add only a positive potion bonus; the 950 cap is applied later by
        // getResistFactor when damage is computed.
        int val = this.r_fireResist;

        // effective dmg
        if (this.workingPotion != null && this.workingPotion.r_fireResist > 0) {
            val += this.workingPotion.r_fireResist;
        }

        return val;
    }

    public int getActualIceResist()
    {
        int val = this.r_iceResist;

        // effective dmg
        if (this.workingPotion != null && this.workingPotion.r_iceResist > 0) {
            val += this.workingPotion.r_iceResist;
        }

        return val;
    }

    public int getActualLightningResist()
    {
        int val = this.r_lightningResist;

        // effective dmg
        if (this.workingPotion != null && this.workingPotion.r_lightningResist > 0) {
            val += this.workingPotion.r_lightningResist;
        }

        return val;
    }

    public int getActualPoisonResist()
    {
        int val = this.r_poisonResist;

        // effective dmg
        if (this.workingPotion != null && this.workingPotion.r_poisonResist > 0) {
            val += this.workingPotion.r_poisonResist;
        }

        return val;
    }

    public int getActualAttackSpeed()
    {
        // AttackSpeedUp points are percentages converted to thousandths.
        int val = this.r_attackSpeed;

        Effect effect = this.getEffect(Effect.Type.AttackSpeedUp);
        if (effect != null) {
            val += effect.workingPoints * 10;
        }

        return val;
    }

    public float getActualAttackSpeedFactor()
    {
        // Turns thousandths into a factor and adds Berserk as a percentage, e.g. 1060 with Berserk
        // 20 gives 1.06 + 0.2 = 1.26.
        int val = this.getActualAttackSpeed();
        float percentage = val / 1000.0f;

        Effect effect = this.getEffect(Effect.Type.Berserk);
        if (effect != null) {
            percentage += effect.workingPoints / 100.0f;
        }

        return percentage;
    }

    public float getBaseMoveSpeedFactor()
    {   // 1 m/s
        // 100% = 1m/s
        int val = this.r_moveSpeed;

        // 1000 maps to a factor of 1.0.
        return val / 1000.0f;
    }

    public float getActualMoveSpeedFactor()
    {   // 1 m/s
        // Adds Berserk and SpeedAura percentages, a fixed 0.5 while Fear is active, and subtracts
        // Slow.
        float val = this.getBaseMoveSpeedFactor();

        float percentage = 0.0f;
        Effect effect = this.getEffect(Effect.Type.Berserk);
        if (effect != null) {
            percentage += effect.workingPoints / 100.0f;
        }

        effect = this.getEffect(Effect.Type.SpeedAura);
        if (effect != null) {
            percentage += effect.workingPoints / 100.0f;
        }

        effect = this.getEffect(Effect.Type.Fear);
        if (effect != null) {
            percentage += 0.5f;
        }

        effect = this.getEffect(Effect.Type.Slow);
        if (effect != null) {
            percentage -= effect.workingPoints / 100.0f;
        }

        // 移動速度最低為 0.1
        val = val + percentage;
        // The result never drops below 0.1, e.g. a base of 1.01 with Slow 150 gives -0.49, raised
        // to 0.1.
        if (val < 0.1f) {
            val = 0.1f;
        }

        return val;
    }

    public int calculatePhysicalDamage(Monster target)
    {
        // A null target yields 0.
        if (target == null) {
            return 0;
        }

        int val = this.getRandomActualPhysicalDamage();
        // The target's effect-adjusted AC becomes a resistance, e.g. a rolled 40 against AC 300
        // gives resistance 300 and 40 * 0.7 = 28.
        int resist = Monster.calculatePhysicalResist(target.getActualAC());

        // Damage reduced by resistance...
        if (val > 0 && resist > 0) {
            float factor = Monster.getResistFactor(resist);
            val = Mathf.RoundToInt(val * factor);
        }

        return val;
    }

    public int calculateOverallMagicDamage(Monster target)
    {
        if (target == null) {
            return 0;
        }

        // Sums the four elements separately, each reduced by the target's matching resistance.
        int fireMagicDmg = this.calculateMagicDamage(target, Const.ElementalType.Fire);
        int iceDmg = this.calculateMagicDamage(target, Const.ElementalType.Ice);
        int lightningDmg = this.calculateMagicDamage(target, Const.ElementalType.Lightning);
        int poisonDmg = this.calculateMagicDamage(target, Const.ElementalType.Poison);

        return fireMagicDmg + iceDmg + lightningDmg + poisonDmg;
    }
    
    public int calculateMagicDamage(Monster target, Const.ElementalType elmType)
    {
        if (target == null) {
            return 0;
        }

        int val = 0;
        int resist = 0;

        // An element outside these four leaves both damage and resistance at 0 and returns 0.
        switch (elmType) {
            case Const.ElementalType.Fire:
                val = this.fireDmg;
                resist = target.getActualFireResist();
                break;
            case Const.ElementalType.Ice:
                val = this.iceDmg;
                resist = target.getActualIceResist();
                break;
            case Const.ElementalType.Lightning:
                val = this.lightningDmg;
                resist = target.getActualLightningResist();
                break;
            case Const.ElementalType.Poison:
                val = this.poisonDmg;
                resist = target.getActualPoisonResist();
                break;
            default:
                break;
        }

        // Damage reduced by resistance...
        if (val > 0 && resist > 0) {
            // Resistance only applies when both damage and resistance are positive, e.g. 50 fire
            // damage against 400 fire resistance gives 30.
            float factor = Monster.getResistFactor(resist);
            val = Mathf.RoundToInt(val * factor);
        }

        return val;
    }
    
    public int getRandomIntelligencePoints()
    {
        // Rolls between half and one and a half times intelligence, e.g. inte 10 gives 5..15.
        int aInte = Mathf.RoundToInt(this.inte * 0.5f);
        int bInte = Mathf.RoundToInt(this.inte * 1.5f);
        int val = MyUtils.randomIntWithin(aInte, bInte);
        return val;
    }
    
    public Monster.WeaponFamiliarLevel getEquippedWeaponFamiliarLevel()
    {
        // An empty weapon slot resolves to Unknown.
        return this.getWeaponFamiliarLevel(this.weapon);
    }
    
    public float getEquippedWeaponFamiliarFactor()
    {
        Monster.WeaponFamiliarLevel aLevel = this.getEquippedWeaponFamiliarLevel();
        return Monster.getWeaponFamiliarFactor(aLevel);
    }

    public float getWeaponFamiliarFactor(Weapon wep)
    {
        Monster.WeaponFamiliarLevel aLevel = this.getWeaponFamiliarLevel(wep);
        return Monster.getWeaponFamiliarFactor(aLevel);
    }
    
    /// <summary>
    /// Maps a familiarity level to a damage multiplier; Unknown and any unlisted value give 0.
    /// </summary>
    public static float getWeaponFamiliarFactor(Monster.WeaponFamiliarLevel familiar)
    {
        float factor = 0;
        switch (familiar) {
            case Monster.WeaponFamiliarLevel.Terrible: // -25.0 %
                factor = 0.75f;
                break;
            case Monster.WeaponFamiliarLevel.Normal: // 0 %
                factor = 1.0f;
                break;
            case Monster.WeaponFamiliarLevel.Favorite: // +25 %
                factor = 1.25f;
                break;
            case Monster.WeaponFamiliarLevel.Expert: // +35 %
                factor = 1.35f;
                break;
            default:
                break;
        }
        return factor;
    }
    
    public Monster.WeaponFamiliarLevel getWeaponFamiliarLevel(Weapon wep)
    {
        if (wep != null) {
            return this.getWeaponFamiliarLevel(wep.type);
        }

        return this.getWeaponFamiliarLevel(Weapon.Type.Unknown);
    }
    
    public Monster.WeaponFamiliarLevel getWeaponFamiliarLevel(Weapon.Type wepType)
    {
        // Unknown weapon types and types absent from the table resolve to Unknown.
        if (wepType != Weapon.Type.Unknown && this.wepFamiliarDic.ContainsKey(wepType)) {
            int val = this.wepFamiliarDic[wepType];
            // Example: score 1,500,000 gives level 2 (Normal); the starting -1,000,000 gives 0
            // (Unknown).
            Monster.WeaponFamiliarLevel aLevel = (Monster.WeaponFamiliarLevel)(val / Monster.WEAPON_FAMILIAR_LEVEL_GAP + 1);

            // 決定武器熟悉度程度
            if (this.skillType == Skill.Type.WeaponMastery && aLevel != Monster.WeaponFamiliarLevel.Unknown) {
                // WeaponMastery raises any known level one step, e.g. Favorite becomes Expert.
                aLevel = aLevel + 1;
            }

            return aLevel;
        }

        return Monster.WeaponFamiliarLevel.Unknown;
    }

    public int getWeaponFamiliar(Weapon.Type wepType)
    {
        if (this.wepFamiliarDic.ContainsKey(wepType)) {
            return this.wepFamiliarDic[wepType];
        }
        
        return 0;
    }

    public float getWeaponFamiliarProgress(Weapon.Type wepType)
    {
        // Progress within the current level as a 0..1 fraction, e.g. 1,500,000 gives level 2,
        // threshold 1,000,000 and progress 0.5.
        int val = this.getWeaponFamiliar(wepType);
        int lv = val / Monster.WEAPON_FAMILIAR_LEVEL_GAP + 1;
        int reqVal = (lv - 1) * Monster.WEAPON_FAMILIAR_LEVEL_GAP;

        float percentage = (float)(val - reqVal) / 1000000.0f;
        if (percentage > 1.0f) {
            percentage = 1.0f;
        }

        return percentage;
    }

    public bool increaseWeaponFamiliar(Weapon.Type wepType, int val = -1)
    {
        // Only monsters (including Demon) with an existing entry for this weapon type gain
        // familiarity.
        if (this.isMonster(true) && this.wepFamiliarDic != null && this.wepFamiliarDic.ContainsKey(wepType)) {
            if (val < 0) {
                float aBasicAttSpeedFactor = Singleton<GameManager>.Instance.getWeaponBasicAttSpeedFactor(wepType);
                // The default gain is 100 divided by the weapon's basic attack-speed factor, e.g.
                // 0.5 gives 200 per call.
                val = Mathf.RoundToInt(Monster.WEAPON_FAMILIAR_BASE_SCORE / aBasicAttSpeedFactor);
            }
            this.wepFamiliarDic[wepType] += val;
            // Scores stop at 2,999,999, the top of the Favorite band, so only WeaponMastery can
            // show Expert.
            int maxVal = Monster.WEAPON_FAMILIAR_LEVEL_GAP * 3 - 1;
            if (this.wepFamiliarDic[wepType] > maxVal) {
                this.wepFamiliarDic[wepType] = maxVal;
            }
        }

        return false;
    }
    
    public static Monster.WeaponFamiliarLevel getDefaultWeaponFamiliarLevel(Weapon.Type dream, Weapon.Type wepType)
    {
        // Each dream weapon is Favorite for itself, Normal for two related types and Terrible for
        // the rest; an Unknown dream or weapon type returns Unknown.
        Monster.WeaponFamiliarLevel aLevel = Monster.WeaponFamiliarLevel.Unknown;

        if (wepType != Weapon.Type.Unknown) {
            switch (dream) {
                case Weapon.Type.Sword:
                    if (wepType == dream) {
                        aLevel = Monster.WeaponFamiliarLevel.Favorite;
                    } else if (wepType == Weapon.Type.Axe || wepType == Weapon.Type.Dagger) {
                        aLevel = Monster.WeaponFamiliarLevel.Normal;
                    } else {
                        aLevel = Monster.WeaponFamiliarLevel.Terrible;
                    }
                    break;
                case Weapon.Type.Axe:
                    if (wepType == dream) {
                        aLevel = Monster.WeaponFamiliarLevel.Favorite;
                    } else if (wepType == Weapon.Type.Sword || wepType == Weapon.Type.Dagger) {
                        aLevel = Monster.WeaponFamiliarLevel.Normal;
                    } else {
                        aLevel = Monster.WeaponFamiliarLevel.Terrible;
                    }
                    break;
                case Weapon.Type.Bow:
                    if (wepType == dream) {
                        aLevel = Monster.WeaponFamiliarLevel.Favorite;
                    } else if (wepType == Weapon.Type.Crossbow || wepType == Weapon.Type.Staff) {
                        aLevel = Monster.WeaponFamiliarLevel.Normal;
                    } else {
                        aLevel = Monster.WeaponFamiliarLevel.Terrible;
                    }
                    break;
                case Weapon.Type.Staff:
                    if (wepType == dream) {
                        aLevel = Monster.WeaponFamiliarLevel.Favorite;
                    } else if (wepType == Weapon.Type.Dagger || wepType == Weapon.Type.Crossbow) {
                        aLevel = Monster.WeaponFamiliarLevel.Normal;
                    } else {
                        aLevel = Monster.WeaponFamiliarLevel.Terrible;
                    }
                    break;
                case Weapon.Type.Maul:
                    if (wepType == dream) {
                        aLevel = Monster.WeaponFamiliarLevel.Favorite;
                    } else if (wepType == Weapon.Type.Spear || wepType == Weapon.Type.Axe) {
                        aLevel = Monster.WeaponFamiliarLevel.Normal;
                    } else {
                        aLevel = Monster.WeaponFamiliarLevel.Terrible;
                    }
                    break;
                case Weapon.Type.Spear:
                    if (wepType == dream) {
                        aLevel = Monster.WeaponFamiliarLevel.Favorite;
                    } else if (wepType == Weapon.Type.Bow || wepType == Weapon.Type.Crossbow) {
                        aLevel = Monster.WeaponFamiliarLevel.Normal;
                    } else {
                        aLevel = Monster.WeaponFamiliarLevel.Terrible;
                    }
                    break;
                case Weapon.Type.Dagger:
                    if (wepType == dream) {
                        aLevel = Monster.WeaponFamiliarLevel.Favorite;
                    } else if (wepType == Weapon.Type.Spear || wepType == Weapon.Type.Sword) {
                        aLevel = Monster.WeaponFamiliarLevel.Normal;
                    } else {
                        aLevel = Monster.WeaponFamiliarLevel.Terrible;
                    }
                    break;
                case Weapon.Type.Crossbow:
                    if (wepType == dream) {
                        aLevel = Monster.WeaponFamiliarLevel.Favorite;
                    } else if (wepType == Weapon.Type.Bow || wepType == Weapon.Type.Spear) {
                        aLevel = Monster.WeaponFamiliarLevel.Normal;
                    } else {
                        aLevel = Monster.WeaponFamiliarLevel.Terrible;
                    }
                    break;
                default:
                    break;
            }
        }

        return aLevel;
    }
    
    // To get human readable string
    public static string getWeaponFamiliarLevelText(Monster.WeaponFamiliarLevel familiar, out Color textColor)
    {
        // Set UI components status
        string text = null;
        // Gray is preset so unrecognised levels return a null text with a gray color.
        textColor = MyColor.gray;

        switch (familiar) {
            case WeaponFamiliarLevel.Unknown:
                text = MyUtils.getString("S_UNKNOWN");
                textColor = MyColor.gray;
                break;
            case WeaponFamiliarLevel.Terrible:
                text = MyUtils.getString("S_WEAPON_FAMILIAR_TERRIBLE");
                textColor = MyColor.red;
                break;
            case WeaponFamiliarLevel.Normal:
                text = MyUtils.getString("S_WEAPON_FAMILIAR_NORMAL");
                textColor = MyColor.yellow;
                break;
            case WeaponFamiliarLevel.Favorite:
                text = MyUtils.getString("S_WEAPON_FAMILIAR_FAVORITE");
                textColor = MyColor.green;
                break;
            case WeaponFamiliarLevel.Expert:
                text = MyUtils.getString("S_WEAPON_FAMILIAR_EXPERT");
                textColor = MyColor.purple;
                break;
            default:
                break;
        }
        
        return text;
    }

    public bool isShowingOrgSprite()
    {
        // Style 0 means the regular sprite is replaced by a custom image.
        return this.style > 0;
    }
    
    public GameObject createImageObj(float size = 100.0f, string name = null, bool bSkipStyleZero = false)
    {
        // Builds the image with this creature's type, style, tint and boss flag and then applies
        // creature-specific tweaks.
        GameObject aObj = Monster.createImageObjByType(this.type, this.style, this.displayColor, size, name, this.bBoss, false, bSkipStyleZero);
        if (aObj != null) {
            // With style 0 the regular head and body are hidden, unless bSkipStyleZero asked for
            // style 1 instead.
            if (!bSkipStyleZero && this.style == 0) {
                GameObject aHeadObj = aObj.transform.Find("Head").gameObject;
                GameObject aBodyObj = aObj.transform.Find("Body").gameObject;
                aHeadObj.SetActive(false);
                aBodyObj.SetActive(false);
            }
            
            // customization image ?
            Transform custTrans = aObj.transform.Find("Cust");
            // A "Cust" child, when the prefab has one, shows the custom sprite at the requested
            // size; it stays unchanged when no custom sprite loads.
            if (custTrans != null) {
                Sprite aCustSprite = this.getCustSprite();
                if (aCustSprite != null) {
                    custTrans.changeSprite(aCustSprite);
                    custTrans.SetSize(new Vector2(size, size));
                    custTrans.gameObject.SetActive(true);
                }
            }
        } else {
            logWarning("cannot create image object!");
        }

        return aObj;
    }

    public bool hasHeadImage()
    {
        // Bosses never show a separate head, even for types that normally have one.
        if (!Monster.hasHeadImage(this.type) || this.bBoss) {
            return false;
        }

        return true;
    }
    
    public static bool hasHeadImage(Monster.Type aType)
    {
        // Heroes, summoned creatures and the player are drawn without a separate head sprite.
        if (Monster.isHeroType(aType) || Monster.isSummonedCreatureType(aType) || aType == Monster.Type.Player) {
            return false;
        }
        
        return true;
    }
    
    public static GameObject createImageObjByType(Monster.Type aType)
    {
        // Default image: style 1, white, size 100, no boss variant.
        return createImageObjByType(aType, 1, Color.white, 100.0f, null, false, false, false);
    }
    
    public static GameObject createImageObjByType(Monster.Type aType, int aStyle, Color aDisplayColor, float size = 100.0f, string name = null, bool bBoss = false, bool bAdjustScale = false, bool bSkipStyleZero = false)
    {
        // With bSkipStyleZero, style 0 is treated as style 1 so the regular sprites are used.
        if (bSkipStyleZero && aStyle == 0) {
            aStyle = 1;
        }
        
        // Instantiates the "MonsterImage" prefab, which must have "Head" and "Body" children;
        // returns null when the prefab cannot be loaded.
        GameObject aPrefab = MyUtils.getPrefab("MonsterImage");
        if (aPrefab != null) {
            GameObject aObj = GameObject.Instantiate(aPrefab) as GameObject;
            if (name != null) {
                aObj.name = name;
            }

            GameObject aHeadObj = aObj.transform.Find("Head").gameObject;
            GameObject aBodyObj = aObj.transform.Find("Body").gameObject;

            // Without bAdjustScale the object and its parts are sized directly; with it the whole
            // object is scaled so its measured width matches size.
            if (!bAdjustScale) {
                aObj.SetSize (new Vector2 (size, size));
            } else {
                // adjust scale...
                float sourceSize = MyUtils.getBoundarySize(aObj).x;
                float factor = size / sourceSize;
                aObj.transform.localScale = new Vector2(factor, factor);			
            }

            // set body image
            var bodyFilename = getFilenameByType(aType, "walk_1", bBoss);
            // Body uses the first walking frame, e.g. "orc-walk_1" or "orc_boss-walk_1", from the
            // monsters atlas.
            var bodySprite = MyUtils.getSpriteFromSheet(bodyFilename, "monsters_atlas");
            aBodyObj.changeSprite(bodySprite);
            aBodyObj.setColor(aDisplayColor);
            if (!bAdjustScale) {
                aBodyObj.SetSize(new Vector2(size, size));
            }

            // set head image
            if (!Monster.hasHeadImage(aType) || bBoss) {
                // Types without heads and bosses hide the head; otherwise the style-specific head
                // sprite is tinted and shown.
                aHeadObj.SetActive(false);
            } else {
                var headSprite = Monster.getHeadSpriteByType(aType, aStyle, bBoss);
                aHeadObj.changeSprite(headSprite);
                aHeadObj.setColor(aDisplayColor);
                if (!bAdjustScale) {
                    aHeadObj.SetSize(new Vector2(size, size));
                }
                aHeadObj.SetActive(true);
            }

            return aObj;
        } else {
            MyUtils.logWarning("cannot get the monster image prefab!");
            return null;
        }
    }

    public string getCustImageFilePath()
    {
        // The file name is "m_" plus the guid, stored as a PNG in the user data directory.
        string filename = "m_" + this.guid;
        return GameData.getUserDataDirPath() + "/" + filename + ".png";
    }

    public Sprite getCustSprite()
    {
        // A user-made image takes precedence; otherwise a downloaded model named by custModelName
        // is loaded from the folder for this type, and null is returned when neither applies.
        if (this.hasCustImage) {
            string filePath = this.getCustImageFilePath();
            return MyUtils.loadPNG2Sprite(filePath);
        } else if (this.custModelName != null) {
            string filePath = this.getDownloadCustImageFilePath() + "/" + this.custModelName;
            return MyUtils.loadPNG2Sprite(filePath);
        }
        return null;
    }
    
    public string getDownloadCustImageFilePath()
    {
        return getDownloadCustImageFilePath(this.type);
    }
    
    public static string getDownloadCustImageFilePath(Monster.Type type)
    {
        // Downloaded images are grouped in a subfolder named after the type's int value.
        return GameData.getDownloadCustImageDirPath() + "/" + (int)type;
    }
    
    public Sprite getTshirtLogoSprite()
    {
        // Loads the static T-shirt drawing from the path GameManager provides.
        string filePath = GameManager.getStaticDrawingTshirtFilePath();
        return MyUtils.loadPNG2Sprite(filePath);
    }
    
    public Sprite getHeadSprite()
    {
        // Bosses and heroes use a single head sprite without the style suffix.
        bool bHasDiffStyle = !this.isBoss(true);
        return Monster.getHeadSpriteByType(this.type, this.style, this.bBoss, bHasDiffStyle);
    }
    
    public static Sprite getHeadSpriteByType(Monster.Type aType, int aStyle, bool bBoss = false, bool bHasDifferentStyle = true)
    {
        // Example: Orc style 2 gives "orc-head_2", while a boss gives "orc_boss-head".
        string filename = getFilenameByType(aType, "head", bBoss);
        if (bHasDifferentStyle) {
            filename += ("_" + aStyle);
        }
        return MyUtils.getSpriteFromSheet(filename, "monsters_atlas");
    }
    
    public Sprite getBodySprite()
    {
        return Monster.getBodySpriteByType(this.type, this.bBoss);
    }
    
    public static Sprite getBodySpriteByType(Monster.Type aType, bool bBoss = false)
    {
        return Monster.getSpriteByType(aType, "walk_1", bBoss);
    }
    
    public static Sprite getSpriteByType(Monster.Type aType, string suffix, bool bBoss = false)
    {
        string filename = getFilenameByType(aType, suffix, bBoss);
        return MyUtils.getSpriteFromSheet(filename, "monsters_atlas");
    }
    
    public Sprite getDeadFaceSprite()
    {
        return Monster.getDeadFaceSpriteByType(this.type, this.bBoss);
    }
    
    public static Sprite getDeadFaceSpriteByType(Monster.Type aType, bool bBoss = false)
    {
        string filename = getFilenameByType(aType, "dead", bBoss);
        return MyUtils.getSpriteFromSheet(filename, "monsters_atlas");
    }

    // gems + slots
    public int getRelevantGems()
    {
        // Super creatures are worth 200 gems, stronger ones 30, all others 5.
        var min = 5;

        if (this.isSuper()) {
            return 200;
        } else if (this.isStronger()) {
            return 30;
        }

        return min;
    }

    // required exp
    public static int calculateReqExp(int lv)
    {
        // Threshold experience for a level, e.g. level 1 needs 1 and level 2 needs 129; levels
        // above 99 add 100,000.
        float base0 = 150;

        // Each term is truncated separately: for level 2, 50 * 4.92 gives 246, 37.5 * 2.46 gives
        // 92 and 12.5 * 2 gives 25, so 246 - 92 - 25 = 129.
        int val = (int)(base0 / 3.0f * Mathf.Pow(lv, 2.3f)) - (int)(base0 / 4.0f * Mathf.Pow(lv, 1.3f)) - (int)(base0 / 12.0f * lv);

        // exceed 99 lv
        if (lv > Monster.MAX_LEVEL) {
            // The extra 100,000 makes summit levels, which compare against the level-100
            // threshold, far costlier than normal ones.
            val += Monster.SUMMIT_LEVEL_REQ_EXTRA_EXP;
        }

        return val;
    }
    
    public int calculateGetHurtedExp()
    {
        // Getting hurt is worth one fifteenth of the kill reward, e.g. 243 gives 16.
        int val = this.calculateDeadExp();
        return val / 15;
    }
    
    public int calculateCastMagicExp(float factor)
    {
        // The kill reward is scaled by the magic's factor and then divided by 10.
        int val = this.calculateDeadExp();
        val = Mathf.RoundToInt(val * factor);
        return val / 10;
    }

    public int calculateDeadExp()
    {
        // Starts from the level-based kill reward.
        int val = Monster.calculateDeadExp(this.level);

        if (this.isHuman(false)) {
            // Later human types are worth more, at 50% per step from Swordman, e.g. Knight is 4
            // steps and gets a factor of 3, times difficulty.
            int offset = (int)this.type - (int)Type.Swordman;
            float offsetFactor = 1.0f + offset * Monster.HUMAN_TYPE_OFFSET_FACTOR;
            float difficultyFactor = this.getDifficultyFactor();
            val = Mathf.RoundToInt(val * offsetFactor * difficultyFactor);
        }

        // Additional exp
        if (this.bBoss || this.isHero()) {
            // Bosses and hero types are worth 20 times and elites 5 times, e.g. level 10 gives
            // 243, so 4860 for a boss.
            val *= 20;
        } else if (this.isElite) {
            val *= 5;
        }
        
        return val;
    }

    // dead exp
    public static int calculateDeadExp(int lv)
    {
        // Example: level 10 gives 135 * 1.8 = 243, or 315.9 rounded to 316 on Steam.
        float base0 = 135;
        float factor = 1 + lv * 0.08f;
        // Steam builds grant 30% more experience.
        float steamExtraFactor = GameManager.isPlatformSteam() ? 1.3f : 1;
        return Mathf.RoundToInt(base0 * factor * steamExtraFactor);
    }
    
    public static int getAdventureCost(int aLevel)
    {
        // Adventure cost
        var factor = 1 + (aLevel - 1) * 0.05f;
        // Grows 5% per level above 1, e.g. level 21 gives 50 * 2 = 100.
        var discoverCost = Mathf.RoundToInt(50 * factor);
        return discoverCost;
    }
    
    public int getAdventureCost()
    {
        return Monster.getAdventureCost(this.level);
    }

    public int getPioneerCost()
    {
        // Example: level 21 gives 100 * 5 = 500.
        return Monster.getAdventureCost(this.level) * Monster.PIONEER_COST_FACTOR;
    }
    
    public int getTraningCost()
    {
        // Training costs half the adventure cost, weapon training the full cost, magic training
        // double.
        int cost = this.getAdventureCost() / 2;
        return cost;
    }

    public int getTraningWeapoonCost()
    {
        int cost = this.getAdventureCost();
        return cost;
    }

    public int getTraningMagicCost()
    {
        int cost = this.getAdventureCost() * 2;
        return cost;
    }

    public int getDeadReward()
    {
        return Monster.getDeadReward(this.level);
    }

    public static int getDeadReward(int aLevel)
    {
        // Half the adventure cost scaled by difficulty, e.g. level 21 gives 50 at difficulty 1.
        int val = Monster.getAdventureCost(aLevel) / 2;

        float diffFactor = GameManager.getDifficultyFactor();
        val = Mathf.RoundToInt(val * diffFactor);

        return val;
    }

    public void resetMoney()
    {
        // Normal customers carry 300 plus 10..50 per level; rich ones 300 plus 40..50 per level,
        // times 4.
        float factor = 1;

        int randGanNum = MyUtils.randomIntWithin(10, 50);

        if (this.customerType == CustomerType.Richman) {
            factor = 4;
            randGanNum = MyUtils.randomIntWithin(40, 50);
        }

        // Example: level 10 rolling 30 gives 600; a rich customer rolling 45 gives (300 + 450) * 4
        // = 3000.
        this.money = Mathf.RoundToInt((300 + randGanNum * this.level) * factor);
    }

    public int increaseMoney(int val)
    {
        // The total is capped at 99,999,999, but the requested value is returned even when the cap
        // cut it.
        this.money += val;

        if (this.money > 99999999) {
            this.money = 99999999;
        }

        return val;
    }

    public bool decreaseMoney(int val, bool bForce = false)
    {
        // Spends only when affordable unless bForce is set; a forced spend never leaves the
        // balance below 0.
        if (this.money >= val || bForce) {
            this.money -= val;
            if (this.money < 0) {
                this.money = 0;
            }
            return true;
        }

        return false;
    }

    // return true: success increase, false: nothing to do (full hp)
    public bool increaseHp(int val)
    {
        // Does nothing and returns false at full hp or for a non-positive amount; otherwise heals
        // up to maxHp.
        if (this.hp < this.maxHp && val > 0) {
            this.hp += val;
            if (this.hp > this.maxHp) {
                this.hp = this.maxHp;
            }
            return true;
        }

        return false;
    }

    public int decreaseHp(int val)
    {
        int realVal = 0;
        // Returns how much hp was actually removed, e.g. 30 damage against 20 hp returns 20 and
        // leaves 0.
        if (this.hp > 0 && val > 0) {
            if (this.hp > val) {
                realVal = val;
                this.hp -= val;
            } else {
                realVal = this.hp;
                this.hp = 0;
            }
        }

        return realVal;
    }

    // return true: success increase, false: nothing to do (full mp)
    public bool increaseMp(int val)
    {
        // Same rule as increaseHp, applied to mana.
        if (this.mp < this.maxMp && val > 0) {
            this.mp += val;
            if (this.mp > this.maxMp) {
                this.mp = this.maxMp;
            }
            return true;
        }

        return false;
    }

    public int decreaseMp(int val)
    {
        int realVal = 0;
        // Returns how much mana was actually removed, never more than was available.
        if (this.mp > 0 && val > 0) {
            if (this.mp > val) {
                realVal = val;
                this.mp -= val;
            } else {
                realVal = this.mp;
                this.mp = 0;
            }
        }

        return realVal;
    }
    
    public Magic.Type attemptLearnMagic()
    {
        // The chance is growInte * 20 percent, e.g. growInte 2.5 gives 50%; a success learns or
        // improves one random magic.
        int gap5 = Mathf.RoundToInt( this.growInte * 100.0f / Monster.LEARNING_MAGIC_LEVEL_GAP );
        
        if(MyUtils.chance(gap5)) {
            return this.learnRandomMagic();
        }

        return Magic.Type.Unknown;
    }

    public Magic.Type learnRandomMagic()
    {
        // 3 kinds of magics
        List<Magic.Type> availableTypeList = null;

        // Only human can learn specific kind of magic
        if (this.isHuman()) {
            // Humans pick from destructive and positive magics only; other creatures from all
            // types.
            availableTypeList = new List<Magic.Type>();
            availableTypeList.AddRange(Magic.getDestructiveTypes());
            availableTypeList.AddRange(Magic.getPositiveTypes());
        } else {
            availableTypeList = Magic.getAllTypes();
        }

        // Try to decide magic kind by skill...
        int index = 0;
        // Healer, Warlock and Summoner skills each have a 50% chance to narrow the pool to their
        // own magic kind.
        if (this.skill != null) {
            if (this.skill.type == Skill.Type.Healer) {
                if (MyUtils.chance(50)) {
                    availableTypeList = Magic.getPositiveTypes();
                }
            } else if (this.skill.type == Skill.Type.Warlock) {
                if (MyUtils.chance(50)) {
                    availableTypeList = Magic.getDestructiveTypes();
                }
            } else if (this.skill.type == Skill.Type.Summoner) {
                if (MyUtils.chance(50)) {
                    availableTypeList = Magic.getSummonTypes();
                }
            }
        }

        // The chosen magic may still not be learned if learnMagic's level or intelligence checks
        // fail, in which case Unknown comes back.
        index = MyUtils.randomInt(availableTypeList.Count);

        Magic.Type mType = availableTypeList[index];
        return this.learnMagic(mType);
    }
    
    // return learned type
    public Magic.Type learnMagic(Magic.Type magicType)
    {
        Magic.Type learnedType = Magic.Type.Unknown;

        // summoned creatures cannot learn magic
        if (this.isSummonedCreature()) {
            // Summoned creatures return Unknown and learn nothing.
            return learnedType;
        }
        
        // The intelligence cap is the grow rate rounded up, e.g. growInte 2.3 allows magic level
        // 3.
        int inteMagicMaxLevel = Mathf.CeilToInt(this.growInte);

        if (this.magics.ContainsKey(magicType)) {
            int magicLevel = this.magics[magicType];
            if (magicLevel < 5) {
                // Raising level L needs creature level at least L * 20 and an intelligence cap of
                // at least L + 1, e.g. level 2 to 3 needs level 40 and growInte above 2; level 5
                // is the ceiling.
                int reqMonsterLv = magicLevel * Monster.MAGIC_REQ_LEVEL_GAP;
                if (this.level >= reqMonsterLv) {
                    // 是否符合等級
                    if (inteMagicMaxLevel >= magicLevel + 1) {
                        // 是否符合ＩＮＴ
                        magicLevel++;
                        this.magics[magicType] = magicLevel; // Learn！
                        learnedType = magicType;
                    }
                }
            }
        } else {
            // New magic...
            if (inteMagicMaxLevel >= 1) {
                // A new magic starts at level 1 and only needs a positive intelligence grow rate.
                this.magics.Add(magicType, 1);
                learnedType = magicType;
            }
        }
        
        return learnedType;
    }
    
    public static Dictionary<string, float> getPrototypeAttr(Monster.Type aType)
    {
        // Reads the prototype's four attribute values, the same numbers loadPrototypeData uses as
        // grow rates.
        Dictionary<string, float> aDic = new Dictionary<string, float>();
        JsonData jsonobj = Singleton<GameManager>.Instance.getMonsterBasicData(aType);
        aDic.Add("con", jsonobj["con"].AsFloat);
        aDic.Add("str", jsonobj["str"].AsFloat);
        aDic.Add("dex", jsonobj["dex"].AsFloat);
        aDic.Add("inte", jsonobj["inte"].AsFloat);
        return aDic;
    }

    public bool loadPrototypeData(JsonData jsonobj)
    {
        try {
            // Fills dream weapon and talent only while they are Unknown, and grow rates only when
            // their total is under 0.1, so saved or randomized values are never replaced.
            if (this.dreamWeapon == Weapon.Type.Unknown) {
                this.dreamWeapon = (Weapon.Type)jsonobj["dreamWeapon"].AsInt;
            }
            if (this.talentType == Talent.Type.Unknown) {
                this.talentType = (Talent.Type)jsonobj["talent"].AsInt;
                this.feedTalent(this.talentType);
            }
            
            // from pedia
            float gPoints = this.getTotalGrowlPoints();
            if (gPoints < 0.1f) {
                this.growCon = jsonobj["con"].AsFloat;
                this.growStr = jsonobj["str"].AsFloat;
                this.growDex = jsonobj["dex"].AsFloat;
                this.growInte = jsonobj["inte"].AsFloat;
            }
            
            return true;
        } catch (Exception ex) {
            // Any parse error is logged and reported as false, leaving fields assigned before the
            // error in place.
            this.logError("get exception: " + ex);
        }

        return false;
    }

    public bool hasDestructiveMagic()
    {
        return this.hasMagicKind(Magic.Kind.Destructive);
    }

    public bool hasPostiveMagic()
    {
        return this.hasMagicKind(Magic.Kind.Postive);
    }

    public bool hasSummonMagic()
    {
        return this.hasMagicKind(Magic.Kind.Summon);
    }

    public bool hasActiveSkill()
    {
        // True only when a skill exists and is either active or special.
        return this.skill != null && (this.skill.isActive() ||
                this.skill.isSpecial());
    }

    public bool hasSkill(Skill.Type aSkillType)
    {
        return this.skill != null && this.skill.type == aSkillType;
    }

    public bool hasLearnedAllMagic()
    {
        bool bAllLearned = false;
        // Needs exactly 13 learned magics and none that could still be raised under learnMagic's
        // level and intelligence rules; fewer entries always return false.
        if (this.magics.Count == 13) {
            bAllLearned = true;

            int inteMagicMaxLevel = Mathf.CeilToInt(this.growInte);

            // all magics have been leanred.
            foreach (KeyValuePair<Magic.Type, int> pair in this.magics) {
                Magic.Type magicType = pair.Key; 
                int magicLevel = pair.Value;
                if (magicLevel < 5) {
                    int reqMonsterLv = magicLevel * Monster.MAGIC_REQ_LEVEL_GAP;
                    if (this.level >= reqMonsterLv) {
                        if (inteMagicMaxLevel >= magicLevel + 1) {
                            bAllLearned = false;
                            break;
                        }
                    }
                }
            }
        }

        return bAllLearned;
    }
    
    private bool hasMagicKind(Magic.Kind kind)
    {
        // Checks each learned magic's kind and stops at the first match.
        foreach (Magic.Type magicType in this.magics.Keys) {
            Magic.Kind aKind = Magic.getKindByType(magicType);
            if (aKind == kind) {
                return true;
            }
        }

        return false;
    }
    
    public bool hasMagic(Magic.Type magicType)
    {
        return this.magics.ContainsKey(magicType);
    }
    
    public int getMagicLevel(Magic.Type magicType)
    {
        if (this.magics.ContainsKey(magicType)) {
            return this.magics[magicType];
        }
        
        return 0;
    }
    
    public Magic.Type getARandomDestructiveMagic(List<Magic.Type> exceptList = null)
    {
        return this.getARandomLearnedMagic(Magic.Kind.Destructive, exceptList);
    }

    public Magic.Type getARandomPostiveMagic(List<Magic.Type> exceptList = null)
    {
        return this.getARandomLearnedMagic(Magic.Kind.Postive, exceptList);
    }
    
    public Magic.Type getARandomSummonMagic(List<Magic.Type> exceptList = null)
    {
        return this.getARandomLearnedMagic(Magic.Kind.Summon, exceptList);
    }
    
    public Magic.Type getARandomLearnedMagic(Magic.Kind kind = Magic.Kind.Unknown, List<Magic.Type> exceptList = null)
    {
        // Shuffles learned magics and returns the first that matches the kind (Unknown matches
        // any) and is not in exceptList; returns Unknown when nothing matches.
        if (this.magics.Count > 0) {
            List<Magic.Type> aRandTypeList = this.magics.Keys.ToList();
            MyUtils.shuffle(aRandTypeList);
            
            // With kind Unknown and no exclusions, the first shuffled magic is returned directly.
            if (kind == Magic.Kind.Unknown) {
                if (exceptList != null) {
                    foreach (Magic.Type magicType in aRandTypeList) {
                        if (!exceptList.Contains(magicType)) {
                            return magicType;
                        }
                    }
                } else {
                    return aRandTypeList[0];
                }
            } else {
                // For a specific kind, magics of other kinds are skipped before the exclusion
                // check.
                foreach (Magic.Type magicType in aRandTypeList) {
                    Magic.Kind aKind = Magic.getKindByType(magicType);
                    if (aKind == kind) {
                        if (exceptList != null) {
                            if (!exceptList.Contains(magicType)) {
                                return magicType;
                            }
                        } else {
                            return magicType;
                        }
                    }
                }
            }
        }
        
        return Magic.Type.Unknown;
    }

    public void reset()
    {
        // Clears effects without calling their unaffectMonster, and resets shop flags, speed,
        // status and position for a new visit.
        this.effectDic.Clear();
        this.tmpDisplayColor = new Color32(0, 0, 0, 0);

        this.speed = STANDARD_SPEED;

        this.bVisistedShop = false;
        this.bDidShopping = false;
        this.bDidGiveReview = false;

        this.bRush = false;

        this.bPresented = false;
        this.bDirectionRight = false;

        this.bWillResurrect = false;
        this.bWaitingResurrect = false;

        this.status = Status.Unknown;

        // After reset the shop position is the origin rather than the initial far-off sentinel.
        this.shopPosition = Vector3.zero;

        this.stolenItem = null;
    }

    public void restoreAttributesAndCondition(bool bRestoreHpMp = true)
    {
        // Clears the working potion, resurrection flags, effects and shield, then recalculates;
        // with bRestoreHpMp false the recalculation still refills hp and mp.
        if (bRestoreHpMp) {
            this.hp = this.maxHp;
            this.mp = this.maxMp;
        }

        this.workingPotion = null;

        this.bWillResurrect = false;
        this.bWaitingResurrect = false;
        this.effectDic.Clear();

        this.tmpDisplayColor = new Color32(0, 0, 0, 0);

        this.currMagicalShieldPts = 0;

        this.feedAttr();
    }

    public void resetForAdventure(bool bDead)
    {
        // Survivors are healed, get a full magical shield and a skill reset; dead creatures keep
        // their hp and mp, but effects are cleared either way.
        if (!bDead) {
            this.hp = this.maxHp;
            this.mp = this.maxMp;
            this.rechargeMagicalShield();

            if (this.skill != null) {
                this.skill.reset(false);
            }
        }

        this.effectDic.Clear();
        this.tmpDisplayColor = new Color32(0, 0, 0, 0);
    }

    public void resetForInShop()
    {
        // Heals fully and snapshots money into tmpMoney for the shop visit.
        this.hp = this.maxHp;
        this.mp = this.maxMp;
        this.tmpMoney = money;
        
        this.effectDic.Clear();
        this.tmpDisplayColor = new Color32(0, 0, 0, 0);
    }

    public void rechargeMagicalShield()
    {
        // Refills the shield to the maximum from the last recalculation.
        this.currMagicalShieldPts = this.magicalShieldPts;
    }
    
    public void decideSpeedInShop()
    {
        // Rush chance is 7%, doubled to 14% during a promotion.
        int chance = Monster.RUSH_CHANCE;
        if (TempData.instance.isInPromotion()) {
            chance *= 2;
        }
        
        this.bRush = MyUtils.chance(chance);
    }

    public void decideCustomerType()
    {
        // Starts as Normal, so before the tutorial is finished every customer stays Normal.
        this.customerType = CustomerType.Normal;

        // Checks are in order, and the first type that triggers ends the search.
        if (Tutorial.isFinishedAll()) {
            int playerLv = GameData.instance.playerData.level;

            bool bDecided = false;
    
            if (!bDecided && playerLv > 7) {
                // 小偷
                PlayerSkill.Type skillType = PlayerSkill.Type.Monitor;
                PlayerSkill pSkill = PlayerSkill.getInstance(skillType);
                float weight = 1.0f - pSkill.getEffectFactor(); // max -80%
                // Thief odds are in thousandths: base 50 times (1 - Monitor factor), e.g. a factor
                // of 0.5 gives 25, a 2.5% chance.
                int finalChance = Mathf.RoundToInt(Monster.THIEF_CHANCE * 10 * weight);
                int chance = MyUtils.randomInt(1000);
                if (chance < finalChance) {
                    this.customerType = CustomerType.Thief;
                    bDecided = true;
                }
            }
    
            // 不是熟客才會是有錢人
            if (!bDecided && playerLv > 14 && !this.bCustomer && MyUtils.chance(Monster.RICHMAN_CHANCE)) {
                // Only new customers can be rich, from player level 15 on, and their money is
                // rerolled with the rich formula.
                this.customerType = CustomerType.Richman;
                bDecided = true;
    
                // 比較多錢
                this.resetMoney();
            }

            // Pissed customers appear from player level 22 with a 3% chance.
            if (!bDecided && playerLv > 21 && MyUtils.chance(Monster.PISSED_CHANCE)) {
                this.customerType = CustomerType.Pissed;
                bDecided = true;
            }
        }
    }

    public void decideEnemyType(int level, int chanceNum = 10)
    {
        // Only creatures still Normal can become special, from level 16 and with the given percent
        // chance.
        if (this.enemyType == EnemyType.Normal) { // not boss
            if (level > 15 && MyUtils.chance(chanceNum)) {
                // Level / 10 capped at 6 sets how many special types are possible, e.g. level 35
                // gives 3: Bomber, LightningAura or FrozenAura.
                int index = level / 10;
                if (index > 6) {
                    index = 6;
                }

                index = MyUtils.randomInt(index);

                // Offsets from Bomber, so the highest reachable value is FireMaster.
                this.enemyType = (EnemyType)(EnemyType.Bomber + index);
            }
        }
    }

    public bool isThief()
    {
        return this.customerType == CustomerType.Thief;
    }

    public bool isRichman()
    {
        return this.customerType == CustomerType.Richman;
    }

    public bool isPissedCustomer()
    {
        return this.customerType == CustomerType.Pissed;
    }

    public void decideDirection()
    {
        // Faces right with a 50% chance.
        this.bDirectionRight = MyUtils.chance(LEARN_SPECIFIC_MAGIC_CHANCE);
    }

    public void onKillEnemy(Monster enemy)
    {
        this.killCount++;
    }

    public void onDead()
    {
        // Human deaths also update global counts: every human increases the total, and bosses or
        // elites increase their own counters.
        this.deadCount++;

        if (this.isHuman(false)) {
            GameData.instance.increaseTotalKilledEnemies();

            if (this.isBoss(false)) {
                GameData.instance.totalKilledHumanBosses++;
            } else if (this.isElite) {
                GameData.instance.totalKilledEliteEnemies++;
            }
        }
    }

    public int getEquipmentsCount()
    {
        // Counts filled armor slots plus one for a weapon; potions are not counted.
        var count = this.armors.Count();
        if (this.weapon != null) {
            ++count;
        }
        return count;
    }
    
    public bool hasEffect(Effect.Type eType)
    {
        return this.effectDic.ContainsKey(eType);
    }

    public Effect getEffect(Effect.Type eType)
    {
        // Returns null when the effect type is absent.
        if (this.effectDic != null && this.effectDic.ContainsKey(eType)) {
            return this.effectDic[eType];
        }

        return null;
    }
    
    public Dictionary<Effect.Type, Effect> getEffects()
    {
        return this.effectDic;
    }

    public Effect addEffect(Effect.Type eType, int remainTime, int workingPoints)
    {
        // Creates the effect and stores it under its type; a second effect of the same type
        // throws, so callers must check hasEffect or remove the old one first.
        var effect = Effect.getInstance(eType, remainTime, workingPoints);
        this.effectDic.Add(eType, effect);

        return effect;
    }
    
    public void removeEffect(Effect effect)
    {
        // Removes by the effect's type, so whichever effect is stored under that type is the one
        // removed.
        if (effect != null) {
            this.removeEffect(effect.type);
        }
    }

    public void removeEffect(Effect.Type eType)
    {
        // The entry is removed before unaffectMonster runs, so the effect is no longer listed when
        // it undoes itself.
        if (this.effectDic.ContainsKey(eType)) {
            Effect effect = this.effectDic[eType];
            if (effect != null) {
                this.effectDic.Remove(eType);
                effect.unaffectMonster();
            }
        }
    }

    public void removeAllEffectsFunction()
    {
        // Undoes every effect before clearing, unlike reset and restoreAttributesAndCondition,
        // which clear without undoing.
        foreach (Effect effect in this.effectDic.Values) {
            effect.unaffectMonster();
        }

        this.effectDic.Clear();
    }

    public Color getDisplayColor()
    {
        // A temporary tint with alpha above 0 overrides the normal display color.
        if (this.tmpDisplayColor.a > 0) {
            return this.tmpDisplayColor;
        }

        return this.displayColor;
    }
    
    public bool generateMoney()
    {
        // Pays one income per full 6-hour interval since the last payment and returns whether
        // anything was paid.
        bool bDidGenerate = false; // For avoiding the unnecessary signal reception...
        int elapsedSeconds = this.getElapsedSecondsFromLastGenerateMoneyTime();
        // Example: 50,000 elapsed seconds give 2 intervals, so the anchor moves forward 43,200
        // seconds and the other 6,800 count toward the next payment.
        int generateCount = elapsedSeconds / Monster.GENERATE_MONEY_INTERVAL;
        int totalGenerateMoney = 0;
        if (generateCount > 0) {
            // More than 8 intervals pay only 8, and the anchor jumps to now, dropping the rest.
            if (generateCount > Monster.MAX_GENERATE_MONEY_COUNT) {
                generateCount = Monster.MAX_GENERATE_MONEY_COUNT;
                this.resetLastGenerateMoneyTime(-1);
            } else {
                int leftSeconds = generateCount * Monster.GENERATE_MONEY_INTERVAL;
                this.resetLastGenerateMoneyTime(leftSeconds);
            }
            
            // Each interval pays a tenth of the adventure cost, e.g. level 21 gives 10.
            for (int i = 0; i < generateCount; i++) {
                int moneyVal = this.getAdventureCost() / 10;
                this.increaseMoney(moneyVal);
                totalGenerateMoney += moneyVal;
            }
            
            bDidGenerate = true;
        }
        return bDidGenerate;
    }

    // -1: reset all
    public void resetLastGenerateMoneyTime(int seconds)
    {
        // A non-negative value moves the anchor forward by that many seconds; -1 resets it to now.
        if (seconds >= 0) {
            TimeSpan aTs = TimeSpan.FromSeconds(seconds);
            this.lastGenerateMoneyTime = this.lastGenerateMoneyTime.Add(aTs);
        } else {
            this.lastGenerateMoneyTime = MyUtils.getNowDate();
        }
    }

    public int getElapsedSecondsFromLastGenerateMoneyTime()
    {
        // Elapsed time is measured against the anchor by MyUtils.getElapsedSeconds.
        return MyUtils.getElapsedSeconds(this.lastGenerateMoneyTime);
    }

    public void decreaseItemDurabilityWhenHurt(bool bCritical)
    {
        // 隨機找一件護具
        List<Item> availableItems = new List<Item>();
        // Only armor counts, and only pieces reporting themselves available; the weapon is never
        // worn down here.
        foreach (Armor item in this.armors.Values) {
            if (item.isAvailable) {
                availableItems.Add(item);
            }
        }

        if (availableItems.Count > 0) {
            int index = MyUtils.randomInt(availableItems.Count);
            Item item = availableItems[index];
            // Wear is 3..5 points, tripled on a critical hit.
            int aDur = MyUtils.randomIntWithin(3, 5);
            if (bCritical) {
                aDur = aDur * 3;
            }
            item.decreaseDurability(aDur);
        }
    }

    // 消耗品不會壞掉但會逾期
    public void checkPotionsDecayed()
    {
        // Potions whose computed durability is below 0 are collected first and removed afterwards,
        // because removing from a list while a foreach walks it throws.
        List<Potion> removablePotions = new List<Potion>();
        foreach (Potion potion in this.potions) {
            int curDurability = potion.calculateDurability();
            if (curDurability < 0) {
                removablePotions.Add(potion);
            }
        }

        foreach (Potion potion in removablePotions) {
            this.removePotion(potion);
        }
    }

    /// <summary>
    /// Rebuilds final attributes through feedAttr after an item breaks, which also refills hp and
    /// mp.
    /// </summary>
    public void equippedItemBroken(Item aItem)
    {
        // Recalculate final attr...
        this.feedAttr();
    }

    public void resetCustAttrPoints()
    {
        // Resets the unspent pool to one point per summit level, without taking back points
        // already added to base attributes.
        this.custAttrPoints = this.summitLv;
    }

    public int getCustAttrPoints()
    {
        return this.custAttrPoints;
    }

    public void setCustAttrPoints(int val)
    {
        this.custAttrPoints = val;
    }

    public bool consumeCustAttrPoints(Dictionary<string, int> consumedAttrDic)
    {
        // check total attr points is valid
        int totalPoints = 0;
        // The total of all requested points must fit in the pool, or nothing is spent and false is
        // returned.
        foreach (int aPoint in consumedAttrDic.Values) {
            totalPoints += aPoint;
        }

        if (this.custAttrPoints >= totalPoints) {
            this.custAttrPoints -= totalPoints;

            foreach (KeyValuePair<string, int> pair in consumedAttrDic) {
                string key = pair.Key;
                int point = pair.Value;
                // Keys are matched exactly as "Con", "Str", "Dex" and "Int"; other keys still
                // count toward the spent total but add nothing. Example: {"Con": 2, "Str": 1} with
                // 5 points leaves 2 and adds 2 and 1.
                if (key.CompareTo("Con") == 0) {
                    this.baseCon += point;
                } else if (key.CompareTo("Str") == 0) {
                    this.baseStr += point;
                } else if (key.CompareTo("Dex") == 0) {
                    this.baseDex += point;
                } else if (key.CompareTo("Int") == 0) {
                    this.baseInte += point;
                }
            }

            // Update...
            this.feedAttr();

            return true;
        }

        return false;
    }

    public List<Item> getAllWeaponAndArmors()
    {
        // Weapon
        List<Item> aItemList = new List<Item>();
        // The weapon comes first, then armors in dictionary order; potions are excluded.
        if (this.weapon != null) {
            aItemList.Add(this.weapon);
        }

        // Armors
        foreach (Armor anArmor in this.armors.Values) {
            aItemList.Add(anArmor);
        }

        return aItemList;
    }

    public List<Item> getDamagedItems(bool bSort = true)
    {
        // 50% 以上會顯示修理icon
        // 依照 weight 幅度決定優先等級

        List<Item> itemList = getAllWeaponAndArmors();
        List<Item> damagedItems = new List<Item>();
        foreach (Item item in itemList) {
            // An item counts as damaged when it has lost more than half its durability, e.g. 40 of
            // 100 left is 0.6 lost.
            int tmpVal = (item.maxDurability - item.durability);
            float tmpRate = (float)tmpVal / (float)item.maxDurability;
            if (tmpRate > 0.5f) {
                damagedItems.Add(item);
            }
        }

        if (damagedItems.Count > 0 && bSort) {
            // Sorts by lost durability, largest first.
            damagedItems.Sort(
                delegate (Item a, Item b) {
                    // Check lowest item
                    int tmp0 = a.maxDurability - a.durability;
                    int tmp1 = b.maxDurability - b.durability;
                    return tmp1 - tmp0;
                }
            );
        }

        return damagedItems;
    }

    public int getBasicAttr(Monster.BasicAttrType aType)
    {
        int val = 0;

        // Returns the base value before scaling and effects; unlisted values give 0.
        switch (aType) {
            case Monster.BasicAttrType.Con:
                val = this.baseCon;
                break;
            case Monster.BasicAttrType.Str:
                val = this.baseStr;
                break;
            case Monster.BasicAttrType.Dex:
                val = this.baseDex;
                break;
            case Monster.BasicAttrType.Int:
                val = this.baseInte;
                break;
        }

        return val;
    }
    
    public int decideLittleMoney(int baseValue = 5)
    {
        // Rolls within half to one and a half of the level-scaled base, e.g. base 5 at level 20
        // gives factor 3, so 8..22 after rounding.
        float levelFactor = 1.0f + this.level / Monster.ATTR_GROW_MAX_VALUE;
        int minVal = Mathf.RoundToInt(baseValue * 0.5f * levelFactor);
        int maxVal = Mathf.RoundToInt(baseValue * 1.5f * levelFactor);
        int val = MyUtils.randomIntWithin(minVal, maxVal);
        return val;
    }

    // Keep function or variable name
    // Monster will always write/rewrite all data when operate save/swith file...
    public override JsonData toJSON()
    {
        // Writes saved fields only; derived stats, effects and shop state are rebuilt after
        // loading, and the boss and hero flags are not stored.
        JsonData jsonData = new JsonData();

        // Monster type
        jsonData["guid"] = new JsonData(this.guid);
        jsonData["type"] = new JsonData((int)this.type);

        // Display attributes
        jsonData["style"] = new JsonData(this.style);
        // Only red, green and blue are stored; parseJSON restores alpha as 1.
        var tmpColor = new List<double>();
        tmpColor.Add(this.displayColor.r);
        tmpColor.Add(this.displayColor.g);
        tmpColor.Add(this.displayColor.b);
        jsonData["displayColor"] = MyJsonObject.List2JsonArray(tmpColor);
        if (this.displayName != null) {
            jsonData["displayName"] = new JsonData(this.displayName);
        }
        jsonData["hasCustImage"] = new JsonData(this.hasCustImage);
        if (this.custModelName != null) {
            jsonData["custModelName"] = new JsonData(this.custModelName);
        }

        // Basic attributes
        jsonData["money"] = new JsonData(this.money);
        jsonData["level"] = new JsonData(this.level);
        jsonData["summitLv"] = new JsonData(this.summitLv);
        jsonData["custAttrPoints"] = new JsonData(this.custAttrPoints);
        jsonData["exp"] = new JsonData(this.exp);
        jsonData["growCon"] = new JsonData(this.growCon);
        jsonData["growStr"] = new JsonData(this.growStr);
        jsonData["growDex"] = new JsonData(this.growDex);
        jsonData["growInte"] = new JsonData(this.growInte);

        jsonData["baseCon"] = new JsonData(this.baseCon);
        jsonData["baseStr"] = new JsonData(this.baseStr);
        jsonData["baseDex"] = new JsonData(this.baseDex);
        jsonData["baseInte"] = new JsonData(this.baseInte);

        // Stored as a timestamp string that parseJSON reads back with the "yyyy-MM-dd HH:mm:ss"
        // pattern.
        jsonData["lastGenerateMoneyTime"] = new JsonData(MyUtils.getTimestamp(this.lastGenerateMoneyTime));
        jsonData["dreamWeapon"] = new JsonData((int)this.dreamWeapon);

        jsonData["talentType"] = new JsonData((int)this.talentType);
        jsonData["skillType"] = new JsonData((int)this.skillType);

        jsonData["killCount"] = new JsonData(this.killCount);
        jsonData["deadCount"] = new JsonData(this.deadCount);
        jsonData["stealCount"] = new JsonData(this.stealCount);
        
        if (this.weapon != null) {
            jsonData["weapon"] = this.weapon.toJSON();
        }

        JsonData jsonDataArray = new JsonData();
        jsonDataArray.SetJsonType(JsonType.Object);
        // Armors are written as an object keyed by the slot's int value as a string, e.g. "1",
        // which parseJSON parses back into the slot type.
        foreach (var pair in this.armors) {
            Armor item = (Armor)pair.Value;
            jsonDataArray[((int)pair.Key).ToString()] = item.toJSON();
        }
        jsonData["armors"] = jsonDataArray;

        // Potions, magics, familiarity and wished items use the MyJsonObject helpers for lists and
        // dictionaries.
        jsonDataArray = MyJsonObject.List2JsonArray(this.potions);
        jsonData["potions"] = jsonDataArray;
        
        jsonDataArray = MyJsonObject.Dic2JsonObject(this.magics);
        jsonData["magics"] = jsonDataArray;

        jsonDataArray = MyJsonObject.Dic2JsonObject(this.wepFamiliarDic);
        jsonData["wepFamiliarDic"] = jsonDataArray;

        jsonDataArray = MyJsonObject.List2JsonArray(this.chosenItems);
        jsonData["chosenItems"] = jsonDataArray;
        
        // Only these four shop flags are saved; the rest are temporary.
        jsonData["bCustomer"] = new JsonData(this.bCustomer);
        jsonData["bFavorite"] = new JsonData(this.bFavorite);
        jsonData["bNew"] = new JsonData(this.bNew);
        jsonData["bTraveling"] = new JsonData(this.bTraveling);
        
        return jsonData;
    }
    
    public override bool parseJSON(JsonData data)
    {
        try {
            // Keys read without a ContainsKey check are required: an absent one throws, the catch
            // logs it and false is returned, with earlier fields already assigned.
            var dataMap = data.AsObject;
            
            // Monster type
            this.guid = dataMap["guid"].AsString;
            // The type is restored as its int value.
            this.type = (Monster.Type)dataMap["type"].AsInt;
            
            // Display attributes
            this.style = dataMap["style"].AsInt;
            // Rebuilds the color from the first three stored numbers with full alpha.
            var colorArray = MyJsonObject.JsonArray2DoubleList(dataMap["displayColor"]);
            this.displayColor = new Color((float)colorArray[0], (float)colorArray[1], (float)colorArray[2], 1.0f);
            // Optional keys keep the current value when absent.
            if (dataMap.ContainsKey("displayName")) {
                this.displayName = dataMap["displayName"].AsString;
            }
            if (dataMap.ContainsKey("hasCustImage")) {
                this.hasCustImage = dataMap["hasCustImage"].AsBool;
            }
            if (dataMap.ContainsKey("custModelName")) {
                this.custModelName = dataMap["custModelName"].AsString;
            }
            
            // Basic attributes
            this.money = dataMap["money"].AsInt;
            this.level = dataMap["level"].AsInt;
            if (dataMap.ContainsKey("summitLv")) {
                this.summitLv = dataMap["summitLv"].AsInt;
            }
            if (dataMap.ContainsKey("custAttrPoints")) {
                this.custAttrPoints = dataMap["custAttrPoints"].AsInt;
            }
            this.exp = dataMap["exp"].AsInt;
            this.growCon = dataMap["growCon"].AsFloat;
            this.growStr = dataMap["growStr"].AsFloat;
            this.growDex = dataMap["growDex"].AsFloat;
            this.growInte = dataMap["growInte"].AsFloat;

            // WHY: try to bypass assigning level (which may confict with special file param (monster -> summitLv > 1)
            this.baseCon = dataMap["baseCon"].AsInt;
            this.baseStr = dataMap["baseStr"].AsInt;
            this.baseDex = dataMap["baseDex"].AsInt;
            this.baseInte = dataMap["baseInte"].AsInt;

            // Parses the stored time string with the pattern toJSON's timestamp uses.
            this.lastGenerateMoneyTime = MyUtils.parseTimestamp(dataMap["lastGenerateMoneyTime"].ToString (), "yyyy-MM-dd HH:mm:ss");
            
            if (dataMap.ContainsKey("dreamWeapon")) {
                this.dreamWeapon = (Weapon.Type)dataMap["dreamWeapon"].AsInt;
            }
            
            if (dataMap.ContainsKey("talentType")) {
                this.talentType = (Talent.Type)dataMap["talentType"].AsInt;
            }
            // Recreates the Talent object; an Unknown talent leaves it unset.
            this.feedTalent(this.talentType);
            
            if (dataMap.ContainsKey("skillType")) {
                this.skillType = (Skill.Type)dataMap["skillType"].AsInt;
            }
            // Called without bSkipCheck, so only monster types get a Skill object here and other
            // types keep just the stored skillType.
            this.feedSkill(this.skillType);
            
            this.killCount = dataMap["killCount"].AsInt;
            this.deadCount = dataMap["deadCount"].AsInt;
            this.stealCount = dataMap["stealCount"].AsInt;
            
            // A weapon object is created and filled only when the key holds data.
            if (dataMap.ContainsKey("weapon")) {
                JsonData jsonObj = dataMap["weapon"];
                if (jsonObj != null) {
                    this.weapon = new Weapon();
                    this.weapon.parseJSON(jsonObj);
                }
            }

            if (dataMap.ContainsKey("armors")) {
                JsonData jArray = dataMap["armors"];
                // Only the object form keyed by slot number is read; any other shape leaves armors
                // as it was.
                if (jArray.IsObject) { // Original version: dictionary
                    var armorMap = jArray.AsObject;
                    foreach (string key in armorMap.Keys) {
                        int aTypeVal = 0;
                        // Keys that are not integers are skipped.
                        if (Int32.TryParse(key, out aTypeVal)) {
                            Armor.Type aType = (Armor.Type)aTypeVal;
                            JsonData jArmor = armorMap[key];
                            Armor anArmor = new Armor();
                            anArmor.parseJSON(jArmor);
                            armors.Add(aType, anArmor);
                        }
                    }
                }
            }

            if (dataMap.ContainsKey("potions")) {
                // Replaces the potion list outright with the parsed one.
                this.potions = MyJsonObject.JsonArray2List<Potion>(dataMap["potions"], false);
            }
            
            if (dataMap.ContainsKey("magics")) {
                this.magics = MyJsonObject.JsonObject2Dic<Magic.Type, int>(dataMap["magics"]);
            }

            if (dataMap.ContainsKey("wepFamiliarDic")) {
                this.wepFamiliarDic = MyJsonObject.JsonObject2Dic<Weapon.Type, int>(dataMap["wepFamiliarDic"]);
            }

            if (dataMap.ContainsKey("chosenItems")) {
                // Saved wished items are not restored to chosenItems but passed to GameData as
                // lost items, so the monster comes back with an empty wish list.
                List<Item> itemList = Singleton<GameManager>.Instance.parseItemListJson(dataMap["chosenItems"].AsArray);
                foreach (Item aItem in itemList) {
                    GameData.instance.addLostItem(aItem);
                }
            }
            
            // These flags are required keys, while bTraveling below is optional and keeps its
            // current value when absent.
            this.bCustomer = dataMap["bCustomer"].AsBool;
            this.bFavorite = dataMap["bFavorite"].AsBool;
            this.bNew = dataMap["bNew"].AsBool;

            if (dataMap.ContainsKey("bTraveling")) {
                this.bTraveling = dataMap["bTraveling"].AsBool;
            }
            
            return true;
        } catch(Exception ex) {
            // Logs the exception and returns false; the monster keeps whatever was assigned before
            // the failure.
            MyUtils.logError("get exception: " + ex);
        }
        
        return false;
    }
}
