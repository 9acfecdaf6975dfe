/*
 * Models a potion item whose stats come from per-type JSON prototype data, are scaled by level and
 * quality, and whose effect can be applied to a monster sprite for a limited number of ticks.
 * getInstance and getPrototype both call initWithType first, because loadPrototypeData resets and
 * reloads the raw stat values that feedAttributes then multiplies in place. The effect runs in a
 * fixed order: affectEffectWithMonster records the host and starts the countdown,
 * decreseEffectRemainTime ticks it down, and removeEffectWithMonster reverses the changes and
 * clears the host. toJSON and parseJSON save and restore the already scaled values, using key
 * names that differ from the prototype format.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;


[System.Serializable]
public class Potion : Item
{
    /// <summary>
    /// getRandomType, getTypeList and getPrototypeList map 1 + index onto these values. The count
    /// after Unknown must therefore stay equal to TOTAL_TYPE. Saves store the numeric value, so
    /// reordering the enum changes what existing data means. Sprite filenames are built from the
    /// lowercased member name.
    /// </summary>
    public enum Type
    {
        Unknown = 0,
        Red, Blue, Green, Yellow, Orange, Purple, Pink, Teal,
        Red_Blue, Green_Purple, Green_Teal,
        Yellow_Orange, Yellow_Pink,
        White, Black, Giant,
        Revive, Energy
    }


    public Potion.Type type;

    // effect values
    public int effectTime;
    /// <summary>
    /// These effect values are loaded raw from prototype data and then multiplied by the combined
    /// factor in feedAttributes. The numbers held here are therefore already scaled for level and
    /// quality.
    /// </summary>
    public int dmg;
    public int r_accuracy;
    public int r_criticalChance;
    public int ac;
    public int r_dodgeChance;
    public int r_fireResist;
    public int r_iceResist;
    public int r_lightningResist;
    public int r_poisonResist;
    public int regenHp;
    public int regenMp;
    /// <summary>
    /// These flags are never scaled. They only trigger sprite-side effects when the potion is
    /// applied or removed.
    /// </summary>
    public bool bResurrect;
    public bool bTransform;
    public bool bGiant;

    /// <summary>
    /// This is the base for getRequiredLevel. It is read from the prototype key "req_level" but
    /// saved under "reqLv".
    /// </summary>
    public int reqLv;
    /// <summary>
    /// Comes only from the prototype key "basePrice" and is returned by getBasePrice for pricing.
    /// </summary>
    private int basePrice;


    /// <summary>
    /// Non-null only while an effect is active. removeEffectWithMonster uses it to decide whether
    /// there is anything to undo.
    /// </summary>
    [NonSerialized]
    private MonsterSprite host; // attach to a monster

    // about effect persistent time
    private int effectRemainTime;


    /// <summary>
    /// Must match the number of enum members after Unknown, because type indices are generated as 1
    /// through TOTAL_TYPE.
    /// </summary>
    public const int TOTAL_TYPE = 18;       // exclude 'Unknown' type
    public const int MAX_LEVEL = 5;
    public const int BASE_EXP = 20;
    public const float DISPLAY_SCALE = 0.35f;
    /// <summary>
    /// calculateDurability spreads a loss of 1000 durability points over this many elapsed seconds.
    /// </summary>
    public const int DECAY_DURATION = 259200;       // 3 days


    public Potion()
    {
    }

    /// <summary>
    /// Quality must be set before feedAttributes, which reads it to raise mainAttrFactor. Price is
    /// evaluated last so that it sees the final stats.
    /// </summary>
    public static Potion getInstance(Potion.Type type = Potion.Type.Unknown,
                                     int level = 1,
                                     Item.Quality quality = Item.Quality.Unknown,
                                     bool bRandomFactors = true)
    {
        // Clamps out-of-range levels, so 0 becomes 1 and 9 becomes MAX_LEVEL (5).
        if (level < 1) level = 1;
        else if (level > MAX_LEVEL) level = MAX_LEVEL;

        Potion p = new Potion();
        p.kind = Item.Kind.Potion;
        
        if (type == Potion.Type.Unknown) {
            type = Potion.getRandomType();
        }
        // Loads the unscaled prototype values that the later feedAttributes call will multiply.
        p.initWithType(type);

        p.level = level;
        
        if (quality == Item.Quality.Unknown) {
            p.decideQuality();
        }
        else {
            p.quality = quality;
        }
        
        if (bRandomFactors) {
            p.decideFactors();
        }

        p.feedAttributes(true, true, true);

        p.evalPrice(false);

        return p;
    }


    public override void initWithTypeValue(int typeVal)
    {
        initWithType((Potion.Type)typeVal);
    }
    
    /// <summary>
    /// For Unknown it only logs a warning, leaving every stat at its existing value and type
    /// unchanged.
    /// </summary>
    private void initWithType(Potion.Type type)
    {
        if (type != Potion.Type.Unknown) {
            this.type = type;
            JsonData data = Singleton<GameManager>.Instance.getPotionBasicData(type);
            this.loadPrototypeData(data);
            this.baseCraftedExp = Potion.BASE_EXP;
        }
        else {
            MyJsonObject.logWarning("type is unknown!");
        }
    }
    
    public override void init()
    {
        
    }
    
    public override string ToString()
    {
        return "[Potion: " + guid + "][" + type + "][Lv" + level + "][" +
            filename + "][" + name + "][Dur: " + durability + "/" + maxDurability + "][" +
            hp + "/" + mp + "][" +
            con + "," + str + "," + dex + "," + inte + "] dmg: " + dmg + ", accuracy: " + 
            r_accuracy+ ", elemental resist: [" + r_fireResist + "," + r_iceResist + "," +
            r_lightningResist + "," + r_poisonResist + "], \n" +
            "r_criticalChance: " + r_criticalChance;
    }
    
    /// <summary>
    /// Returns null for Unknown or any value not listed here, because the switch has no default.
    /// </summary>
    public static string getDefaultNameByType(Potion.Type type)
    {
        string name = null;

        switch (type) {
        case Potion.Type.Red:
            name = MyUtils.getString("S_POTION_NAME_RED");
            break;
            
        case Potion.Type.Blue:
            name = MyUtils.getString("S_POTION_NAME_BLUE");
            break;
            
        case Potion.Type.Green:
            name = MyUtils.getString("S_POTION_NAME_GREEN");
            break;
            
        case Potion.Type.Yellow:
            name = MyUtils.getString("S_POTION_NAME_YELLOW");
            break;
            
        case Potion.Type.Orange:
            name = MyUtils.getString("S_POTION_NAME_ORANGE");
            break;
            
        case Potion.Type.Purple:
            name = MyUtils.getString("S_POTION_NAME_PURPLE");
            break;
            
        case Potion.Type.Pink:
            name = MyUtils.getString("S_POTION_NAME_PINK");
            break;
            
        case Potion.Type.Teal:
            name = MyUtils.getString("S_POTION_NAME_TEAL");
            break;
            
        case Potion.Type.Red_Blue:
            name = MyUtils.getString("S_POTION_NAME_RED_BLUE");
            break;
            
        case Potion.Type.Green_Purple:
            name = MyUtils.getString("S_POTION_NAME_GREEN_PURPLE");
            break;
            
        case Potion.Type.Green_Teal:
            name = MyUtils.getString("S_POTION_NAME_GREEN_TEAL");
            break;

        case Potion.Type.Yellow_Orange:
            name = MyUtils.getString("S_POTION_NAME_YELLOW_ORANGE");
            break;

        case Potion.Type.Yellow_Pink:
            name = MyUtils.getString("S_POTION_NAME_YELLOW_PINK");
            break;
                
        case Potion.Type.White:
            name = MyUtils.getString("S_POTION_NAME_WHITE");
            break;
            
        case Potion.Type.Black:
            name = MyUtils.getString("S_POTION_NAME_BLACK");
            break;
            
        case Potion.Type.Giant:
            name = MyUtils.getString("S_POTION_NAME_GIANT");
            break;

        case Potion.Type.Revive:
            name = MyUtils.getString("S_POTION_NAME_REVIVE");
            break;

        case Potion.Type.Energy:
            name = MyUtils.getString("S_POTION_NAME_ENERGY");
            break;
        }
        
        return name;
    }
    
    public override string getDefaultName()
    {
        return Potion.getDefaultNameByType(type);
    }
    
    
    // get all potion prototypes
    public static List<Potion> getPrototypeList(bool bAll=false, int minLv = 1, int maxLv = MAX_LEVEL)
    {
        // Results are ordered by level and then by type. A prototype is only built for levels
        // inside minLv..maxLv, and when bAll is false only those learned in GameData are kept. For
        // example, minLv 2, maxLv 3 and bAll true gives 2 × 18 = 36 entries.
        List<Potion> plist = new List<Potion>();

        for (int level = 1; level <= MAX_LEVEL; ++level) {
            for (int i = 0; i < Potion.TOTAL_TYPE; ++i) {
                bool bTargetLv = (level >= minLv && level <= maxLv);
                if (bTargetLv) {
                    Potion.Type type = (Potion.Type)(1 + i);
                    Potion proto = Potion.getPrototype(type, level);
                    
                    bool bAdd = true;
                    if (!bAll) {
                        bool bLearned = GameData.instance.isLearnedPotionPrototype(type, level);
                        if (bLearned == false) {
                            bAdd = false;
                        }
                    }
                    if (bAdd) {
                        plist.Add(proto);
                    }
                }
            }
        }
        
        return plist;
    }
    
    /// <summary>
    /// Unlike getInstance, this does not clamp the level or randomize factors. The price is half
    /// the base price times the level factor, rounded, so a base price of 100 with a factor of 1.5
    /// gives 75.
    /// </summary>
    public static Potion getPrototype(Type type, int level)
    {
        Potion p = new Potion();
        p.bPrototype = true;

        p.kind = Item.Kind.Potion;
        p.initWithType(type);

        p.level = level;
        p.feedAttributes(true, true);
        p.price = Mathf.RoundToInt((float)p.getBasePrice() * p.getPriceLevelFactor() / 2.0f);
        return p;
    }
    
    public static Type getRandomType()
    {
        // The +1 skips Unknown so the index maps onto a real potion type.
        int val = MyUtils.randomInt(Potion.TOTAL_TYPE) + 1;
        return (Type)val;
    }
    
    public static List<Type> getTypeList()
    {
        List<Type> list = new List<Type>();
        for (int i = 0; i < Potion.TOTAL_TYPE; ++i) {
            Type type = (Type)(1 + i);
            list.Add(type);
        }
        return list;
    }

    public override float getDisplayScale()
    {
        return Potion.DISPLAY_SCALE;
    }


    /// <summary>
    /// getInstance is called without random factors, and then every potion field is overwritten
    /// from this instance. The copy therefore ends up with the source's stats, not recomputed ones.
    /// host is assigned directly, so both potions refer to the same monster sprite.
    /// </summary>
    public Potion copy()
    {
        Potion copied = Potion.getInstance(this.type, this.level, this.quality, false);
        this.copyAttr(copied);

        copied.effectTime = this.effectTime;
        copied.dmg = this.dmg;
        copied.r_accuracy = this.r_accuracy;
        copied.r_criticalChance = this.r_criticalChance;
        copied.ac = this.ac;
        copied.r_dodgeChance = this.r_dodgeChance;
        copied.r_fireResist = this.r_fireResist;
        copied.r_iceResist = this.r_iceResist;
        copied.r_lightningResist = this.r_lightningResist;
        copied.r_poisonResist = this.r_poisonResist;
        copied.regenHp = this.regenHp;
        copied.regenMp = this.regenMp;
        copied.bResurrect = this.bResurrect;
        copied.bTransform = this.bTransform;
        copied.bGiant = this.bGiant;
        copied.reqLv = this.reqLv;
        copied.basePrice = this.basePrice;
        copied.host = this.host;
        copied.effectRemainTime = this.effectRemainTime;

        return copied;
    }


    /// <summary>
    /// The prefix is chosen by quality: Epic, Rare or Magic each get a localized prefix, and other
    /// qualities get none. A space separates prefix and name except in Asian languages. If both
    /// strings are empty, the result is an empty string.
    /// </summary>
    public override string generateName()
    {
        string prefix = string.Empty;
        string name = string.Empty;

        if (this.quality == Item.Quality.Epic) {
            prefix = MyUtils.getString("S_POTION_EPIC_PREFIX");
        }
        else if (this.quality == Item.Quality.Rare) {
            prefix = MyUtils.getString("S_POTION_RARE_PREFIX");
        }
        else if (this.quality == Item.Quality.Magic) {
            prefix = MyUtils.getString("S_POTION_SUPERIOR_PREFIX");
        }

        // potion name
        name = this.getDefaultName();

        // concatenate prefix and name
        string full = string.Empty;
        if (!string.IsNullOrEmpty(prefix)) {
            full += prefix;
            if (!GameManager.isAsiaLanguage()) {
                full += " ";
            }
        }
        if (!string.IsNullOrEmpty(name)) {
            full += name;
        }

        return full;
    }

    public override void affectByPlayerSkill()
    {
        PlayerSkill.Type pskType = PlayerSkill.Type.Potion_Master;
        PlayerSkill psk = PlayerSkill.getInstance(pskType);
        // The skill value is treated as a percentage, so 20 adds 0.2 to extraFactor.
        int givenEffectFactor = psk.getEffectValue();
        extraFactor += givenEffectFactor / 100f;
    }

    /// <summary>
    /// The quality bonuses accumulate, so a quality passing all three thresholds adds 0.2 + 0.5 + 1
    /// = 1.7. The combined factor is (mainAttrFactor + extraFactor) × levelFactor. For example,
    /// with mainAttrFactor 1 before the call, Magic quality, extraFactor 0.2 and levelFactor 1.5,
    /// the factor is (1.2 + 0.2) × 1.5 = 2.1, so a dmg of 10 becomes 21.
    /// </summary>
    public override void feedAttributes(bool bNew, bool bConsiderLevel, bool bConsiderQuality=true)
    {
        // modify mainAttrFactor
        if (bConsiderQuality) {
            if (this.quality >= Item.Quality.Magic) {
                mainAttrFactor += 0.2f;
            }
            
            if (this.quality >= Item.Quality.Rare) {
                mainAttrFactor += 0.5f;
            }
            
            if (this.quality >= Item.Quality.Epic) {
                mainAttrFactor += 1f;
            }
        }
        
        float levelFactor = 1.0f;
        if (bConsiderLevel) {
            levelFactor = getLevelFactor(false);
        }

        // The factor is computed before base.feedAttributes runs, so anything that call changes
        // does not affect the multiplier used below.
        float factor = (mainAttrFactor + extraFactor) * levelFactor;

        base.feedAttributes(bNew, bConsiderLevel, true);

        // Only Black and Giant have their duration scaled; every other type keeps its prototype
        // effectTime.
        if (this.type == Potion.Type.Black || this.type == Potion.Type.Giant) {
            this.effectTime = Mathf.RoundToInt(factor * this.effectTime);
        }
        
        this.dmg          = Mathf.RoundToInt(factor * this.dmg);
        this.r_accuracy   = Mathf.RoundToInt(factor * this.r_accuracy);
        this.r_criticalChance = Mathf.RoundToInt(factor * this.r_criticalChance);
        
        this.ac           = Mathf.RoundToInt(factor * this.ac);
        this.r_dodgeChance = Mathf.RoundToInt(factor * this.r_dodgeChance);
        this.r_fireResist = Mathf.RoundToInt(factor * this.r_fireResist);
        this.r_iceResist  = Mathf.RoundToInt(factor * this.r_iceResist);
        this.r_lightningResist = Mathf.RoundToInt(factor * this.r_lightningResist);
        this.r_poisonResist = Mathf.RoundToInt(factor * this.r_poisonResist);
        
        this.regenHp      = Mathf.RoundToInt(factor * this.regenHp);
        this.regenMp      = Mathf.RoundToInt(factor * this.regenMp);


        // The name is regenerated last, because the quality prefix depends on the final quality.
        this.name = this.generateName();
    }

    public override int getBasePrice()
    {
        return this.basePrice;
    }
    
    public override int getMaxLevel()
    {
        return MAX_LEVEL;
    }

    public override int getRequiredLevel()
    {
        // Each level adds BASE_EXP (20) to the requirement, so reqLv 5 at level 3 gives 5 + 2 × 20
        // = 45.
        int rl = this.reqLv + (level-1)*Potion.BASE_EXP;
        return rl;
    }

    public override string getSpriteFilename()
    {
        return Potion.getSpriteFilenameByTypeAndLevel(this.type, level);
    }
    
    public static string getSpriteFilenameByTypeAndLevel(Potion.Type type, int level)
    {
        // For example, Red_Blue at level 2 gives "potion_red_blue_2".
        string filename = "potion_" + type.ToString().ToLower() + "_" + level;
        return filename;
    }
    
    public override Sprite getSprite()
    {
        return Potion.getSpriteByTypeAndLevel(type, level);
    }
    
    public static Sprite getSpriteByTypeAndLevel(Potion.Type type, int level)
    {
        string filename = Potion.getSpriteFilenameByTypeAndLevel(type, level);
        Sprite sprite = MyUtils.getSpriteFromSheet(filename, "items_atlas");
        return sprite;
    }

    
    public bool affectEffectWithMonster(MonsterSprite ms)
    {
        // The side effects below run only if affectMonster reports success; otherwise no host is
        // recorded and no countdown starts.
        Monster m = ms.dataobj;
        bool bAffected = affectMonster(m);
        if (bAffected) {
            host = ms;
            // The countdown restarts from effectTime, which for Black and Giant was already scaled
            // in feedAttributes.
            effectRemainTime = effectTime;

            if (this.bResurrect) {
                ms.dataobj.bWillResurrect = true;
                ms.playAngelGuardianAnim();
            }

            if (this.bTransform) {
                ms.changeShape();
            }

            if (this.bGiant) {
                // The giant duration uses the same effectTime as the countdown.
                ms.becomeGiant(effectTime, 1f);
            }

            // check hp, mp
            if (m.hp > m.maxHp) {
                m.hp = m.maxHp;
            }
            if (m.mp > m.maxMp) {
                m.mp = m.maxMp;
            }

            return true;
        }
        else {
            return false;
        }
    }
    
    /// <summary>
    /// Does nothing when no host is recorded. Clearing host at the end makes a second call
    /// harmless. The delay is passed only to the shape and size restore calls.
    /// </summary>
    public void removeEffectWithMonster(float delay = 1f)
    {
        if (host != null) {
            MyUtils.log("[" + name + "] remove effect from monster: " + host.displayName);
            Monster m = host.dataobj;
            unaffectMonster(m);

            if (this.bResurrect) {
                host.dataobj.bWillResurrect = false;
            }

            if (this.bTransform) {
                host.restoreShape(delay);
            }

            if (this.bGiant) {
                host.restoreNormalSize(delay);
            }

            host = null;
        }
    }

    public bool decreseEffectRemainTime()
    {
        // Decrements even when no effect is active, so the value can go below zero. Removal
        // happens only while a host is set.
        effectRemainTime -= 1;

        // With effectTime 3, the third call brings the value to 0 and removes the effect,
        // returning true. Later calls return false because host is now null.
        if (effectRemainTime <= 0 && host) {
            removeEffectWithMonster();
            return true;
        }

        return false;
    }

    public int getEffectRemainTime()
    {
        return effectRemainTime;
    }

    public void setEffectRemainTime(int val)
    {
        effectRemainTime = val;
    }

    public bool willPlayAnimation()
    {
        bool bPlay = false;
        // This is the same set of types that isExtendPotion reports.
        if (this.type == Potion.Type.White ||
            this.type == Potion.Type.Black ||
            this.type == Potion.Type.Giant) {
            bPlay = true;
        }
        return bPlay;
    }

    /// <summary>
    /// The category checks overlap: Red_Blue is both healing and mana, and Black and Giant are both
    /// power-up and extend. Revive falls in none of them.
    /// </summary>
    public bool isHealingPotion()
    {
        bool bHealing = false;
        switch (this.type) {
        case Potion.Type.Red:
        case Potion.Type.Red_Blue:
            bHealing = true;
            break;

        default:
            break;
        }

        return bHealing;
    }

    public bool isManaPotion()
    {
        bool bMana = false;
        switch (this.type) {
        case Potion.Type.Blue:
        case Potion.Type.Red_Blue:
        case Potion.Type.Energy:
            bMana = true;
            break;
            
        default:
            break;
        }
        
        return bMana;
    }

    public bool isPowerUpPotion()
    {
        bool bPowerUp = false;
        switch (this.type) {
        case Potion.Type.Yellow:
        case Potion.Type.Orange:
        case Potion.Type.Pink:
        case Potion.Type.Yellow_Orange:
        case Potion.Type.Yellow_Pink:
        case Potion.Type.Black:
        case Potion.Type.Giant:
            bPowerUp = true;
            break;

        default:
            break;
        }
        
        return bPowerUp;
    }

    public bool isDefenceUpPotion()
    {
        bool bDefence = false;
        switch (this.type) {
        case Potion.Type.Green:
        case Potion.Type.Purple:
        case Potion.Type.Teal:
        case Potion.Type.Green_Purple:
        case Potion.Type.Green_Teal:
            bDefence = true;
            break;
            
        default:
            break;
        }
        
        return bDefence;
    }

    public bool isExtendPotion()
    {
        bool bExtend = false;
        switch (this.type) {
        case Potion.Type.White:
        case Potion.Type.Black:
        case Potion.Type.Giant:
            bExtend = true;
            break;
            
        default:
            break;
        }
        
        return bExtend;
    }

    /// <summary>
    /// Also stores the result in durability. At half of DECAY_DURATION (129600 seconds), the ratio
    /// is 0.5 and the value is maxDurability minus 500.
    /// </summary>
    public int calculateDurability()
    {
        int elapsedSeconds = getElapsedSecondsFromGeneratedTime();
        float ratio = (float)elapsedSeconds / (float)Potion.DECAY_DURATION;
        durability = this.maxDurability - Mathf.RoundToInt(1000f * ratio);
        return durability;
    }


    protected override bool loadPrototypeData(JsonData jsonData)
    {
        // Reset first so that keys missing from the prototype read as 0 or false instead of
        // keeping values from an earlier type.
        this.effectTime = 0;
        this.dmg = 0;
        this.r_accuracy = 0;
        this.r_criticalChance = 0;
        this.ac = 0;
        this.r_dodgeChance = 0;
        this.r_fireResist = 0;
        this.r_iceResist = 0;
        this.r_lightningResist = 0;
        this.r_poisonResist = 0;
        this.regenHp = 0;
        this.regenMp = 0;
        this.bResurrect = false;
        this.bTransform = false;
        this.bGiant = false;
        this.reqLv = 0;
        
        try {
            // parent
            if (base.loadPrototypeData(jsonData)) {
                // Returns false when base loading fails or the data is not an object; the fields
                // then keep the zeros set above.
                IDictionary<string, JsonData> obj = jsonData.AsObject;
                
                if (obj != null) {
                    if (obj.ContainsKey("effectTime"))        this.effectTime = obj["effectTime"].AsInt;
                    if (obj.ContainsKey("dmg"))               this.dmg = obj["dmg"].AsInt;
                    if (obj.ContainsKey("r_accuracy"))        this.r_accuracy = obj["r_accuracy"].AsInt;
                    if (obj.ContainsKey("r_criticalChance"))  this.r_criticalChance = obj["r_criticalChance"].AsInt;
                    if (obj.ContainsKey("ac"))                this.ac = obj["ac"].AsInt;
                    if (obj.ContainsKey("r_dodgeChance"))     this.r_dodgeChance = obj["r_dodgeChance"].AsInt;
                    if (obj.ContainsKey("regenHp"))           this.regenHp = obj["regenHp"].AsInt;
                    if (obj.ContainsKey("regenMp"))           this.regenMp = obj["regenMp"].AsInt;
                    
                    if (obj.ContainsKey("req_level"))         this.reqLv = obj["req_level"].AsInt;
                    if (obj.ContainsKey("basePrice"))         this.basePrice = obj["basePrice"].AsInt;
                    
                    if (obj.ContainsKey("r_elementalResist")) {
                        List<JsonData> data = obj["r_elementalResist"].AsArray;
                        
                        // The array order is fire, ice, lightning, poison. An array shorter than
                        // four throws, which is logged and makes the method return false after
                        // earlier fields have already been assigned.
                        this.r_fireResist = data[0].AsInt;
                        this.r_iceResist = data[1].AsInt;
                        this.r_lightningResist = data[2].AsInt;
                        this.r_poisonResist = data[3].AsInt;
                    }
                    
                    // Prototype flags are stored as integers, and any value above 0 counts as
                    // true.
                    if (obj.ContainsKey("bResurrect"))
                        this.bResurrect = (obj["bResurrect"].AsInt > 0);
                    if (obj.ContainsKey("bTransform"))
                        this.bTransform = (obj["bTransform"].AsInt > 0);
                    if (obj.ContainsKey("bGiant"))
                        this.bGiant = (obj["bGiant"].AsInt > 0);
                    
                    return true;
                }
            }
        }
        catch (Exception e) {
            MyUtils.logError("get exception: " + e);
        }
        
        return false;
    }
    
    public override JsonData toJSON()
    {
        // The save format differs from the prototype format: the four resists are separate keys,
        // the flags are booleans, and the required level uses "reqLv".
        JsonData jsonData = base.toJSON();

        jsonData["type"] = new JsonData((int)this.type);
        jsonData["effectTime"] = new JsonData(this.effectTime);
        jsonData["dmg"] = new JsonData(this.dmg);
        jsonData["r_accuracy"] = new JsonData(this.r_accuracy);
        jsonData["r_criticalChance"] = new JsonData(this.r_criticalChance);
        jsonData["ac"] = new JsonData(this.ac);
        jsonData["r_dodgeChance"] = new JsonData(this.r_dodgeChance);
        jsonData["r_fireResist"] = new JsonData(this.r_fireResist);
        jsonData["r_iceResist"] = new JsonData(this.r_iceResist);
        jsonData["r_lightningResist"] = new JsonData(this.r_lightningResist);
        jsonData["r_poisonResist"] = new JsonData(this.r_poisonResist);
        jsonData["regenHp"] = new JsonData(this.regenHp);
        jsonData["regenMp"] = new JsonData(this.regenMp);

        jsonData["bResurrect"] = new JsonData(this.bResurrect);
        jsonData["bTransform"] = new JsonData(this.bTransform);
        jsonData["bGiant"] = new JsonData(this.bGiant);

        jsonData["reqLv"] = new JsonData(this.reqLv);

        return jsonData;
    }
    
    /// <summary>
    /// Reads the format written by toJSON. Every key except bGiant must be present; a missing
    /// bGiant keeps the current value. Any other missing key throws, which is logged and returns
    /// false, with earlier fields already assigned.
    /// </summary>
    public override bool parseJSON(JsonData jsonData)
    {
        try {
            if (base.parseJSON(jsonData)) {
                IDictionary<string, JsonData> obj = jsonData.AsObject;

                this.type        = (Potion.Type)(obj["type"].AsInt);
                this.effectTime  = obj["effectTime"].AsInt;
                this.dmg         = obj["dmg"].AsInt;
                this.r_accuracy  = obj["r_accuracy"].AsInt;
                this.r_criticalChance = obj["r_criticalChance"].AsInt;
                this.ac          = obj["ac"].AsInt;
                this.r_dodgeChance = obj["r_dodgeChance"].AsInt;
                this.r_fireResist = obj["r_fireResist"].AsInt;
                this.r_iceResist = obj["r_iceResist"].AsInt;
                this.r_lightningResist = obj["r_lightningResist"].AsInt;
                this.r_poisonResist = obj["r_poisonResist"].AsInt;
                this.regenHp     = obj["regenHp"].AsInt;
                this.regenMp     = obj["regenMp"].AsInt;
                
                this.bResurrect  = obj["bResurrect"].AsBool;
                this.bTransform  = obj["bTransform"].AsBool;
                if (obj.ContainsKey("bGiant"))
                    this.bGiant = obj["bGiant"].AsBool;
                
                this.reqLv = obj["reqLv"].AsInt;
                
                return true;
            }
        }
        catch (Exception e) {
            MyUtils.logError("get exception: " + e);
        }
        
        return false;
    }
}
