/*
 * Describes one player skill by its type and level, with a per-level effect amount (effectPoints)
 * loaded from GameManager's basic skill data. getInstance reads the level from GameData when it
 * exists, then init loads effectPoints. The effect value is effectPoints × level, and the required
 * player level adds LEVEL_GAP for each parent and grandparent in the skill tree. Names and
 * descriptions come from localized string ids built from the upper-cased enum name.
 */
using LitJson;
using UnityEngine;

public class PlayerSkill {

    /// <summary>
    /// Each tree starts at an explicit value and later members count up by one from it; e.g.
    /// Sword_Master is 204.
    /// </summary>
    public enum Type {
        Unknown = 0,

        // Friendship tree
        Fame = 101,
        Monitor,
        Calm,
        Speecher,
        Salesman,
        Weapon_Retailer,
        Armor_Retailer,
        Potion_Retailer,

        // Artisan
        Blacksmith = 201,
        Armorer,
        Alchemist,

        Sword_Master,
        Axe_Master,
        Bow_Master,
        Staff_Master,
        Maul_Master,
        Spear_Master,
        Dagger_Master,
        Crossbow_Master,

        Body_Master,
        Helm_Master,
        Pauldron_Master,
        Bracer_Master,
        Belt_Master,
        Pants_Master,
        Boots_Master,
        Shield_Master,
        Potion_Master,
        Repairer,

        // Archeology
        Archeology = 301,
        Friendship,

        Woodcutter,
        Miner,
        Herbalist,

        Luck,
        Adventurer,
        Picker,
    }

    public const int TOTAL_TYPE = 35;
    public const int MAX_LEVEL = 10;
    public const int LEVEL_GAP = 30;

    private Type type;
    private int level;

    // base effect point. it will be calculated by level.
    private int effectPoints;

    public PlayerSkill() {
    }

    public static PlayerSkill getInstance(Type aType) {
        // Falls back to level 0 when GameData is not yet available.
        int lv = 0;
        if ( GameData.instance != null )
            lv = GameData.instance.getSkillLevel(aType);

        return getInstance(aType, lv);
    }

    public static PlayerSkill getInstance(Type aType, int aLevel) {
        PlayerSkill newInst = new PlayerSkill();
        newInst.type = aType;
        newInst.level = aLevel;
        newInst.init();
        return newInst;
    }

    public void init() {
        // The Unknown type and missing prototype data both leave effectPoints at 0, which makes
        // every effect value 0.
        if ( (int)type != 0 ) {
            JsonData staticData = Singleton<GameManager>.Instance.getPlayerSkillBasicData(type);
            if ( staticData != null )
                loadPrototypeData(staticData);
            else
                MyUtils.logWarning("cannot get prototype data!");
        } else
            MyUtils.logWarning("unknown skill type.");
    }

    public override string ToString() {
        return "[Skill: " + type + "] level: " + level + ", effectPoints: " + effectPoints;
    }

    public static string getNameByType(Type type) {
        // e.g. Weapon_Retailer becomes "S_PLAYER_SKILL_WEAPON_RETAILER".
        string stringId = "S_PLAYER_SKILL_" + type.ToString().ToUpper();
        return MyUtils.getString(stringId);
    }

    // for popup UI's desc
    public string getName() {
        return getNameByType(type);
    }

    public string getDesc(bool bPreview) {
        string stringId = "S_PLAYER_SKILL_DESC_" + type.ToString().ToUpper();
        // A preview shows the per-level amount, while otherwise the total for the current level is
        // shown.
        int val = ( bPreview ) ? effectPoints : getEffectValue();

        string valStr = val.ToString();
        switch ( type ) {
        case Type.Blacksmith:
        case Type.Armorer:
        case Type.Alchemist:
            // These three skills store tenths, so a value of 25 is shown as "2.5".
            valStr = ( val / 10f ).ToString("F1");
            break;
        }

        string postStr = ( bPreview ) ? MyUtils.getString("S_PER_LEVEL") : string.Empty; // per level
        // Asian-language strings get the per-level suffix without a separating space.
        if ( bPreview && !GameManager.isAsiaLanguage() )
            postStr = " " + postStr;
        return MyUtils.getString(stringId, valStr, postStr);
    }

    public int getLevel() {
        return level;
    }

    public int getEffectValue() {
        return effectPoints * level;
    }

    /// <summary>
    /// Treats the effect value as a percent; e.g. 3 points at level 4 gives 12, which returns 0.12.
    /// </summary>
    public float getEffectFactor() {
        int effectVal = getEffectValue();
        return ( (float)effectVal / 100 );
    }

    /// <summary>
    /// Root skills, and any type without a case here such as Repairer, return Unknown.
    /// </summary>
    public static Type getParentSkill(Type aType) {
        Type parentSkillType = Type.Unknown;

        switch ( aType ) {
        case Type.Archeology:
        case Type.Friendship:
            break;
        case Type.Woodcutter:
        case Type.Miner:
        case Type.Herbalist:
            parentSkillType = Type.Archeology;
            break;
        case Type.Luck:
            parentSkillType = Type.Friendship;
            break;
        case Type.Adventurer:
        case Type.Picker:
            parentSkillType = Type.Luck;
            break;

        // Artisan
        case Type.Blacksmith:
        case Type.Armorer:
        case Type.Alchemist:
            break;
        case Type.Sword_Master:
        case Type.Axe_Master:
        case Type.Bow_Master:
        case Type.Staff_Master:
        case Type.Maul_Master:
        case Type.Spear_Master:
        case Type.Dagger_Master:
        case Type.Crossbow_Master:
            parentSkillType = Type.Blacksmith;
            break;
        case Type.Body_Master:
        case Type.Helm_Master:
        case Type.Pauldron_Master:
        case Type.Bracer_Master:
        case Type.Belt_Master:
        case Type.Pants_Master:
        case Type.Boots_Master:
        case Type.Shield_Master:
            parentSkillType = Type.Armorer;
            break;
        case Type.Potion_Master:
            parentSkillType = Type.Alchemist;
            break;

        // Friendship
        case Type.Fame:
            break;
        case Type.Monitor:
            parentSkillType = Type.Fame;
            break;
        case Type.Calm:
            parentSkillType = Type.Monitor;
            break;
        case Type.Speecher:
            break;
        case Type.Salesman:
            parentSkillType = Type.Speecher;
            break;
        case Type.Weapon_Retailer:
        case Type.Armor_Retailer:
        case Type.Potion_Retailer:
            parentSkillType = Type.Salesman;
            break;
        }

        return parentSkillType;
    }

    public int getRequiredLevel() {
        return getRequiredLevel(type, level);
    }

    /// <summary>
    /// Only two ancestor steps are counted; e.g. Calm (parent Monitor, grandparent Fame) at level 2
    /// requires 30 + 30 + 2 = 62, while Luck at level 2 requires 32.
    /// </summary>
    public static int getRequiredLevel(Type aType, int aLevel) {
        int reqLevel = 0;

        int levelGap = LEVEL_GAP;

        Type parentSkill = getParentSkill(aType);
        if ( (int)parentSkill != 0 ) {
            reqLevel += levelGap;

            Type parentSkill2 = getParentSkill(parentSkill);
            if ( (int)parentSkill2 != 0 )
                reqLevel += levelGap;
        }
        reqLevel += aLevel;

        return reqLevel;
    }

    /// <summary>
    /// On a missing or non-integer field the exception is logged, false is returned and
    /// effectPoints keeps its previous value.
    /// </summary>
    public bool loadPrototypeData(JsonData jsonobj) {
        try {
            effectPoints = jsonobj["effectPoints"].AsInt;
            return true;
        } catch ( System.Exception e ) {
            MyUtils.logError("get exception: " + e);
        }
        return false;
    }

}
