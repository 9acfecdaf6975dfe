/*
 * Models one item enchantment attribute as a type, a strength factor and an integer value derived
 * from the two, and saves or loads it through LitJson. Instances come from getInstance or the
 * getRandom*Instance helpers. Those helpers draw a type from one of the fixed category lists, and
 * the static calculateValue switch turns type and factor into value. The value is cached in a
 * field, so a later change to type or factor needs the instance calculateValue() to refresh it.
 * Static tables map each type to a localized name, adjective, crafting material, effect, enchant
 * capacity cost and display style, and getDescription combines several of these with an item's
 * factor into tooltip text. Lock state comes from GameData, whose unlocked list is compared
 * against types 1 through TOTAL_TYPE.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using LitJson;

/// <summary>
/// Every category list is built as a new List on each call, so a caller can change a returned list
/// without affecting later calls. Each is* check costs one allocation plus a linear scan.
/// </summary>
public class ItemAttr : MyJsonObject
{
    //---------------attribute global factors (table:b_item_attr)--------------------
    public const int TOTAL_TYPE = 40;

    /// <summary>
    /// Base for the four elemental damage types in calculateValue; factor 1.5 gives RoundToInt(6 *
    /// 1.5) = 9 points.
    /// </summary>
    public const int BASE_ELEMENTAL_DMG = 6;

    /// <summary>
    /// Base for the four elemental resist types. These are percentage types stored in tenths of a
    /// percent, so factor 1 gives 40, which getDescription shows as 4.0%.
    /// </summary>
    public const int BASE_ELEMENTAL_RESIST = 40;

    //-----------------------------------------------------------------------------------

    public enum Type
    {
        /// <summary>
        /// Unknown is 0 and belongs to no category list; calculateValue returns 0 for it, getName
        /// an empty string and getRelatedAdjString null. The other members run from 1 to 40 in
        /// declaration order, and that integer is what toJSON stores, so reordering or inserting
        /// members changes what saved data decodes to.
        /// </summary>
        Unknown = 0
        , CriticalChance    // 暴击
        , StunChance        // 震击
        , LifeSteal         // 吸生命
        , DodgeChance       // 迅捷
        , RegenHp           // HP回复
        , RegenMp           // MP回复
        , FireDmg           // 火焰伤害
        , IceDmg            // 寒冰伤害
        , LightningDmg      // 闪电伤害
        , PoisonDmg         // 毒性伤害
        , FireResist        // 火焰抗性
        , IceResist         // 寒冰抗性
        , LightningResist   // 闪电抗性
        , PoisonResist      // 毒性抗性
        , ExtraHp           // 额外HP
        , ExtraMp           // 额外MP
        , ExtraCon          // 额外体力
        , ExtraStr          // 额外力量
        , ExtraDex          // 额外敏捷
        , ExtraInt          // 额外智力
        , ExtraExp          // 额外经验
        , ExtraDamage       // 攻击力提升
        , Accuracy          // 攻击准确性
        , AttackSpeed       // 攻击速度
        , Knockback         // 击退
        , Curse             // 诅咒
        , Slow              // 减速
        , BreakArmor        // 破甲

        //防御
        , ArmorClass        // 防御力
        , MoveSpeed         // 移动速度
        , MagicalShield     // 魔法护盾
        , PhysicalDamageReflection  // 物理伤害反射
        , MagicalDamageReflection   // 魔法伤害反射
        
        //吸血吸能
        , AbsorbMP          // 吸法力
        , AbsorbCon         // 吸体力
        , AbsorbStr         // 吸力量
        , AbsorbDex         // 吸敏捷
        , AbsorbInt         // 吸智力
        
        , Indestructible    // 不灭
        , StunResist        // 震击抗性

    }

    public Type type;   // 属性种类

    public float factor; // 属性强化倍数

    /// <summary>
    /// Cached result of calculateValue(type, factor). toJSON saves it and parseJSON restores it
    /// exactly as stored, without recomputing.
    /// </summary>
    public int value;    // 属性大小

    /// <summary>
    /// Leaves type Unknown, factor 0 and value 0 until parseJSON or the public fields fill them in.
    /// </summary>
    public ItemAttr()
    {
    }

    public override string ToString()
    {
        // For example, CriticalChance with factor 1.5 prints its value as 30.
        return "[ItemAttr: " + type + "] factor: " + factor + ", value: " + value;
    }

    public static ItemAttr getInstance(Type aType, float aFactor)
    {
        // calculateValue reads the arguments rather than the new object's fields, so the order of
        // the initializer entries does not matter.
        return new ItemAttr
        {
            factor = aFactor
            , type = aType
            , value = calculateValue(aType, aFactor)
        };
    }

    public static ItemAttr getRandomOffensiveInstance(float factor)
    {
        // getRandomTypeByList gives each listed offensive type one index slot. The new attribute
        // keeps the factor unchanged and gets the value computed for the drawn type.
        Type aType = getRandomTypeByList(getOffensiveAttrTypeList());
        return getInstance(aType, factor);
    }

    public static ItemAttr getRandomDefensiveInstance(float factor)
    {
        // Same as the offensive variant, drawing from the 13 defensive types.
        Type aType = getRandomTypeByList(getDefensiveAttrTypeList());
        return getInstance(aType, factor);
    }

    public static ItemAttr getRandomElementalDamageInstance(float factor)
    {
        // Draws one of the four elemental damage types, so the value is always BASE_ELEMENTAL_DMG
        // times the factor, rounded.
        Type aType = getRandomTypeByList(getElementalDamageAttrTypeList());
        return getInstance(aType, factor);
    }

    public static ItemAttr getRandomElementalResistInstance(float factor)
    {
        // Draws one of the four elemental resist types, so the value is always
        // BASE_ELEMENTAL_RESIST times the factor, rounded.
        Type aType = getRandomTypeByList(getElementalResistAttrTypeList());
        return getInstance(aType, factor);
    }

    public static ItemAttr getRandomExtraInstance(float factor)
    {
        // Draws one of the seven Extra types, whose bases range from 3 for the stat attributes up
        // to 50 for ExtraHp and ExtraExp.
        Type aType = getRandomTypeByList(getExtraAttrTypeList());
        return getInstance(aType, factor);
    }

    public static ItemAttr getRandomSpecialInstance(float factor)
    {
        // The special list holds only Indestructible, so this always returns Indestructible with
        // value 999, whatever the factor.
        Type aType = getRandomTypeByList(getSpecialAttrTypeList());
        return getInstance(aType, factor);
    }

    public int calculateValue()
    {
        // Overwrites the cached value so that it matches the current type and factor. Call it
        // after changing either field or after parseJSON if the formulas may have changed.
        value = calculateValue(type, factor);
        return value;
    }

    // calculate attr's value
    public static int calculateValue(Type aType, float aFactor)
    {
        // All 40 named types have a case, so only Unknown, or an integer outside the enum cast to
        // Type, keeps this 0.
        int retVal = 0;
        switch (aType)
        {
        case Type.CriticalChance:
            // Percentage type stored in tenths of a percent: factor 1 gives 20, displayed as 2.0%.
            retVal = Mathf.RoundToInt(20f * aFactor);
            break;
        case Type.StunChance:
            // Factor 2 gives 20, displayed as 2.0% because StunChance is a percentage type.
            retVal = Mathf.RoundToInt(10f * aFactor);
            break;
        case Type.DodgeChance:
            retVal = Mathf.RoundToInt(10f * aFactor);
            break;
        case Type.RegenHp:
            // RegenHp is shown as plain points; factor 2.5 gives RoundToInt(5.0) = 5.
            retVal = Mathf.RoundToInt(2f * aFactor);
            break;
        case Type.RegenMp:
            // With a base of 1 the value is just the rounded factor, so a factor of 0.4 yields 0.
            retVal = Mathf.RoundToInt(1f * aFactor);
            break;
        case Type.FireDmg:
        case Type.IceDmg:
        case Type.LightningDmg:
        case Type.PoisonDmg:
            // One shared formula for all four elements, so they differ only in name, material and
            // adjective, not in amount.
            retVal = Mathf.RoundToInt(BASE_ELEMENTAL_DMG * aFactor);
            break;
        case Type.FireResist:
        case Type.IceResist:
        case Type.LightningResist:
        case Type.PoisonResist:
            retVal = Mathf.RoundToInt(BASE_ELEMENTAL_RESIST * aFactor);
            break;
        case Type.ExtraHp:
            // Point value: factor 1.2 gives 60 extra HP points.
            retVal = Mathf.RoundToInt(50f * aFactor);
            break;
        case Type.ExtraMp:
            retVal = Mathf.RoundToInt(12f * aFactor);
            break;
        case Type.ExtraCon:
        case Type.ExtraStr:
        case Type.ExtraDex:
        case Type.ExtraInt:
            // The same base of 3 applies to each of the four stat types; factor 2 gives 6 points
            // to the chosen stat.
            retVal = Mathf.RoundToInt(3f * aFactor);
            break;
        case Type.ExtraExp:
            // Percentage type: factor 1 gives 50 tenths, displayed as 5.0%.
            retVal = Mathf.RoundToInt(50f * aFactor);
            break;
        case Type.ExtraDamage:
            retVal = Mathf.RoundToInt(20f * aFactor);
            break;
        case Type.Accuracy:
            retVal = Mathf.RoundToInt(10f * aFactor);
            break;
        case Type.AttackSpeed:
            retVal = Mathf.RoundToInt(10f * aFactor);
            break;
        case Type.ArmorClass:
            // ArmorClass is a point value, so factor 2 gives 6 points.
            retVal = Mathf.RoundToInt(3f * aFactor);
            break;
        case Type.MoveSpeed:
            // Percentage type: factor 1 gives 20, displayed as 2.0%.
            retVal = Mathf.RoundToInt(20f * aFactor);
            break;
        case Type.MagicalShield:
            // getDescription replaces its whole text for MagicalShield, so this computed number
            // does not appear in that description.
            retVal = Mathf.RoundToInt(10f * aFactor);
            break;
        case Type.PhysicalDamageReflection:
            retVal = Mathf.RoundToInt(10f * aFactor);
            break;
        case Type.MagicalDamageReflection:
            retVal = Mathf.RoundToInt(10f * aFactor);
            break;
        case Type.Knockback:
            // Knockback and Slow both use base 30 and are percentage types, so factor 1 gives
            // 3.0%.
            retVal = Mathf.RoundToInt(30f * aFactor);
            break;
        case Type.Curse:
            retVal = Mathf.RoundToInt(20f * aFactor);
            break;
        case Type.Slow:
            retVal = Mathf.RoundToInt(30f * aFactor);
            break;
        case Type.BreakArmor:
            // Base 1, like RegenMp and the Absorb types, so the value tracks the rounded factor
            // directly.
            retVal = Mathf.RoundToInt(1f * aFactor);
            break;
        case Type.LifeSteal:
            // LifeSteal is not in the percentage list, so factor 1 shows as 3 points.
            retVal = Mathf.RoundToInt(3f * aFactor);
            break;
        //---吸属性血
        case Type.AbsorbMP:
            // The five Absorb types share base 1 and are shown as points.
            retVal = Mathf.RoundToInt(1f * aFactor);
            break;
        case Type.AbsorbCon:
            retVal = Mathf.RoundToInt(1f * aFactor);
            break;
        case Type.AbsorbStr:
            retVal = Mathf.RoundToInt(1f * aFactor);
            break;
        case Type.AbsorbDex:
            retVal = Mathf.RoundToInt(1f * aFactor);
            break;
        case Type.AbsorbInt:
            retVal = Mathf.RoundToInt(1f * aFactor);
            break;
        case Type.Indestructible:
            // Fixed amount that ignores the factor; isNoValue reports true for this type.
            retVal = 999;
            break;
        case Type.StunResist:
            // Percentage type: factor 2 gives 10, displayed as 1.0%.
            retVal = Mathf.RoundToInt(5f * aFactor);
            break;
        }
        return retVal;
    }

    // ------------------ the prefix or adjective string word ------------------ //

    public static string getRelatedAdjString(Type aType)
    {
        // Stays null for Unknown and for the eight elemental damage and resist types, which have
        // no adjective key. Null is returned as is rather than passed to MyUtils.getString.
        string retVal = null;
        switch (aType)
        {
        case Type.CriticalChance:
            retVal = "S_SUB_ADJ_CRITICAL";
            break;
        case Type.StunChance:
            retVal = "S_SUB_ADJ_STUN";
            break;
        case Type.DodgeChance:
            retVal = "S_SUB_ADJ_DODGE";
            break;
        case Type.RegenHp:
            retVal = "S_SUB_ADJ_REGEN_HP";
            break;
        case Type.RegenMp:
            retVal = "S_SUB_ADJ_REGEN_MP";
            break;
        case Type.FireDmg:
        case Type.IceDmg:
        case Type.LightningDmg:
        case Type.PoisonDmg:
            retVal = null;
            break;
        case Type.FireResist:
        case Type.IceResist:
        case Type.LightningResist:
        case Type.PoisonResist:
            retVal = null;
            break;
        case Type.ExtraHp:
            retVal = "S_SUB_ADJ_EXTRA_HP";
            break;
        case Type.ExtraMp:
            retVal = "S_SUB_ADJ_EXTRA_MP";
            break;
        case Type.ExtraCon:
            retVal = "S_SUB_ADJ_EXTRA_CON";
            break;
        case Type.ExtraStr:
            retVal = "S_SUB_ADJ_EXTRA_STR";
            break;
        case Type.ExtraDex:
            retVal = "S_SUB_ADJ_EXTRA_DEX";
            break;
        case Type.ExtraInt:
            retVal = "S_SUB_ADJ_EXTRA_INT";
            break;
        case Type.ExtraExp:
            retVal = "S_SUB_ADJ_EXTRA_EXP";
            break;
        case Type.ExtraDamage:
            retVal = "S_SUB_ADJ_EXTRA_DAMAGE";
            break;
        case Type.Accuracy:
            retVal = "S_SUB_ADJ_ACCURACY";
            break;
        case Type.AttackSpeed:
            retVal = "S_SUB_ADJ_ATTACK_SPEED";
            break;
        case Type.ArmorClass:
            retVal = "S_SUB_ADJ_ARMOR_CLASS";
            break;
        case Type.MoveSpeed:
            retVal = "S_SUB_ADJ_MOVE_SPEED";
            break;
        case Type.MagicalShield:
            retVal = "S_SUB_ADJ_MAGIC_SHIELD";
            break;
        case Type.PhysicalDamageReflection:
            retVal = "S_SUB_ADJ_PHY_DMG_REFLECTION";
            break;
        case Type.MagicalDamageReflection:
            retVal = "S_SUB_ADJ_MAG_DMG_REFLECTION";
            break;
        case Type.Knockback:
            retVal = "S_SUB_ADJ_KNOCKBACK";
            break;
        case Type.Curse:
            retVal = "S_SUB_ADJ_CURSE";
            break;
        case Type.Slow:
            retVal = "S_SUB_ADJ_SLOW";
            break;
        case Type.BreakArmor:
            retVal = "S_SUB_ADJ_BREAK_ARMOR";
            break;
        case Type.LifeSteal:
            retVal = "S_SUB_ADJ_LIFE_STEAL";
            break;
        //---吸属性血
        case Type.AbsorbMP:
            retVal = "S_SUB_ADJ_ABSORB_MP";
            break;
        case Type.AbsorbCon:
            retVal = "S_SUB_ADJ_ABSORB_CON";
            break;
        case Type.AbsorbStr:
            retVal = "S_SUB_ADJ_ABSORB_STR";
            break;
        case Type.AbsorbDex:
            retVal = "S_SUB_ADJ_ABSORB_DEX";
            break;
        case Type.AbsorbInt:
            retVal = "S_SUB_ADJ_ABSORB_INT";
            break;
        case Type.Indestructible:
            retVal = "S_SUB_ADJ_INDESTRUCTIBLE";
            break;
        case Type.StunResist:
            retVal = "S_SUB_ADJ_STUN_RESIST";
            break;
        }
        if (retVal != null)
        {
            return MyUtils.getString(retVal);
        }
        return retVal;
    }

    public static List<Type> getAllTypeList()
    {
        // Casts 1 through TOTAL_TYPE, so Unknown is excluded and the list runs from CriticalChance
        // to StunResist in enum order.
        List<Type> retVal = new List<Type>();
        for (int a = 0; a < TOTAL_TYPE; ++a)
        {
            Type t = (Type)(a + 1);
            retVal.Add(t);
        }
        return retVal;
    }

    public static List<Type> getOffensiveAttrTypeList()
    {
        // 19 types: elemental damage, hit modifiers, the on-hit effects, LifeSteal and all five
        // Absorb types. getRandomOffensiveInstance and isOffensive both read this list.
        List<Type> list = new List<Type>();
        list.Add(Type.FireDmg);
        list.Add(Type.IceDmg);
        list.Add(Type.LightningDmg);
        list.Add(Type.PoisonDmg);
        list.Add(Type.ExtraDamage);
        list.Add(Type.Accuracy);
        list.Add(Type.AttackSpeed);
        list.Add(Type.CriticalChance);
        list.Add(Type.StunChance);
        list.Add(Type.Knockback);
        list.Add(Type.Curse);
        list.Add(Type.Slow);
        list.Add(Type.BreakArmor);
        list.Add(Type.LifeSteal);
        list.Add(Type.AbsorbMP);
        list.Add(Type.AbsorbCon);
        list.Add(Type.AbsorbStr);
        list.Add(Type.AbsorbDex);
        list.Add(Type.AbsorbInt);
        return list;
    }

    public static List<Type> getDefensiveAttrTypeList()
    {
        // 13 types. The seven Extra types and Indestructible are in neither this list nor the
        // offensive one, so isOffensive and isDefensive are both false for them.
        List<Type> list = new List<Type>();
        list.Add(Type.FireResist);
        list.Add(Type.IceResist);
        list.Add(Type.LightningResist);
        list.Add(Type.PoisonResist);
        list.Add(Type.DodgeChance);
        list.Add(Type.RegenHp);
        list.Add(Type.RegenMp);
        list.Add(Type.ArmorClass);
        list.Add(Type.MoveSpeed);
        list.Add(Type.MagicalShield);
        list.Add(Type.MagicalDamageReflection);
        list.Add(Type.PhysicalDamageReflection);
        list.Add(Type.StunResist);
        return list;
    }

    public static List<Type> getElementalDamageAttrTypeList()
    {
        // A subset of the offensive list.
        List<Type> list = new List<Type>();
        list.Add(Type.FireDmg);
        list.Add(Type.IceDmg);
        list.Add(Type.LightningDmg);
        list.Add(Type.PoisonDmg);
        return list;
    }

    public static List<Type> getElementalResistAttrTypeList()
    {
        // A subset of the defensive list.
        List<Type> list = new List<Type>();
        list.Add(Type.FireResist);
        list.Add(Type.IceResist);
        list.Add(Type.LightningResist);
        list.Add(Type.PoisonResist);
        return list;
    }

    public static List<Type> getAbsorbAttrTypeList()
    {
        // Only the four stat Absorb types. AbsorbMP and LifeSteal are not here, so
        // isAbsorbAttributes is false for them: they cost enchant capacity 1 and do not enter the
        // absorb branch of getDescription.
        List<Type> list = new List<Type>();
        list.Add(Type.AbsorbCon);
        list.Add(Type.AbsorbStr);
        list.Add(Type.AbsorbDex);
        list.Add(Type.AbsorbInt);
        return list;
    }

    public static List<Type> getExtraAttrTypeList()
    {
        // The seven Extra types used by getRandomExtraInstance and isExtra; isAbleToAdjustItem
        // also returns true for each of them.
        List<Type> list = new List<Type>();
        list.Add(Type.ExtraCon);
        list.Add(Type.ExtraStr);
        list.Add(Type.ExtraDex);
        list.Add(Type.ExtraInt);
        list.Add(Type.ExtraHp);
        list.Add(Type.ExtraMp);
        list.Add(Type.ExtraExp);
        return list;
    }

    public static List<Type> getSpecialAttrTypeList()
    {
        // Single entry, so getRandomSpecialInstance has only one possible result.
        List<Type> list = new List<Type>();
        list.Add(Type.Indestructible);
        return list;
    }

    /// <summary>
    /// 取得鎖定屬性種類清單
    /// </summary>
    /// <returns></returns>
    public static List<Type> getLockedAttrTypeList()
    {
        // Returns, in enum order, every type from 1 to TOTAL_TYPE that is missing from the list
        // provided by GameData.instance.
        List<Type> list = new List<Type>();
        List<Type> unlockedAttrTypes = GameData.instance.getUnlockedItemAttrTypes();

        // The shortcut compares counts only: with 40 or more entries in the unlocked list the
        // result is empty, whichever values those entries hold.
        if (unlockedAttrTypes.Count < TOTAL_TYPE)
        {
            for (int i = 0; i < TOTAL_TYPE; i++)
            {
                Type t = (Type)(i + 1);
                // Linear Contains on the unlocked list for each of the 40 candidates.
                if (!unlockedAttrTypes.Contains(t))
                {
                    list.Add(t);
                }
            }
        }

        return list;
    }

    // 玩家還沒解鎖過的屬性列表內，隨機挑選一種(代表獎勵解鎖技能)
    public static Type getNewUnlockedAttrType()
    {
        // Remains Unknown when every type is already unlocked, so a caller can test for Unknown to
        // see that nothing is left to grant.
        Type retVal = Type.Unknown;

        List<Type> lockedAttrList = getLockedAttrTypeList();
        int amount = lockedAttrList.Count;
        if (amount > 0)
        {
            // The drawn index goes straight into the list, so this relies on
            // MyUtils.randomInt(amount) returning a value from 0 to amount - 1.
            int getIdx = MyUtils.randomInt(amount);
            retVal = lockedAttrList[getIdx];
        }

        return retVal;
    }

    public static Type getRandomTypeByList(List<Type> list)
    {
        // There is no check for an empty list. The callers in this class pass only the fixed
        // category lists, none of which is empty.
        int amount = list.Count;
        int getIdx = MyUtils.randomInt(amount);
        return list[getIdx];
    }

    public static bool isOffensive(Type aType)
    {
        // Each is* check rebuilds its category list and scans it, so membership always matches
        // what the corresponding get*List method returns.
        List<Type> list = getOffensiveAttrTypeList();
        return list.Contains(aType);
    }

    public static bool isDefensive(Type aType)
    {
        List<Type> list = getDefensiveAttrTypeList();
        return list.Contains(aType);
    }

    public static bool isElementalDamage(Type aType)
    {
        List<Type> list = getElementalDamageAttrTypeList();
        return list.Contains(aType);
    }

    public static bool isElementalResist(Type aType)
    {
        List<Type> list = getElementalResistAttrTypeList();
        return list.Contains(aType);
    }

    public static bool isExtra(Type aType)
    {
        List<Type> list = getExtraAttrTypeList();
        return list.Contains(aType);
    }
    
    public static bool isAbsorbAttributes(Type aType)
    {
        List<Type> list = getAbsorbAttrTypeList();
        return list.Contains(aType);
    }

    public static bool isSpecial(Type aType)
    {
        List<Type> list = getSpecialAttrTypeList();
        return list.Contains(aType);
    }

    public bool isValuePercentage()
    {
        // Instance form of the static check below, using this attribute's type.
        return isValuePercentage(type);
    }

    public static bool isValuePercentage(Type aType)
    {
        // 18 types display as a percentage. Their stored integer is in tenths of a percent, which
        // getDescription divides by 10. Every other type, Unknown included, displays as points.
        bool retVal = false;
        switch (aType)
        {
            case Type.ExtraExp:
            case Type.ExtraDamage:
            case Type.Accuracy:
            case Type.AttackSpeed:
            case Type.Knockback:
            case Type.Curse:
            case Type.Slow:
            case Type.MoveSpeed:
            case Type.PhysicalDamageReflection:
            case Type.MagicalDamageReflection:
            case Type.StunResist:

            case Type.CriticalChance:
            case Type.StunChance:
            case Type.DodgeChance:
            case Type.FireResist:
            case Type.IceResist:
            case Type.LightningResist:
            case Type.PoisonResist:
                retVal = true;
                break;
            default:
                break;
        }
        return retVal;
    }

    public bool isNoValue()
    {
        // Instance form of the static check below, using this attribute's type.
        return isNoValue(type);
    }

    public static bool isNoValue(Type aType)
    {
        // Only Indestructible is flagged; its calculateValue result is the fixed 999 rather than
        // an amount scaled by the factor.
        bool retVal = false;
        switch (aType)
        {
            case Type.Indestructible:
                retVal = true;
                break;
            default:
                break;
        }
        return retVal;
    }

    public static bool isAbleToAdjustItem(Type aType)
    {
        // True for 26 types in the three groups below (7 Extra, 9 attack, 10 defence). The absorb
        // group, the unadjustable group and Unknown all leave this false.
        bool retVal = false;
        switch (aType)
        {
            // 會增加所裝備道具「耐久性」的屬性:
            case Type.ExtraHp:
            case Type.ExtraMp:
            case Type.ExtraCon:
            case Type.ExtraStr:
            case Type.ExtraDex:
            case Type.ExtraInt:
            case Type.ExtraExp:
                retVal = true;
                break;

            // 會強化所裝備道具「攻擊系數」的屬性:
            case Type.CriticalChance: // 暴击
            case Type.StunChance: // 震击
            case Type.FireDmg:
            case Type.IceDmg:
            case Type.LightningDmg:
            case Type.PoisonDmg:
            case Type.ExtraDamage: // 攻击力提升
            case Type.Accuracy: // 攻击准确性
            case Type.AttackSpeed: // 攻击速度
                retVal = true;
                break;

            // 會強化所裝備道具「防禦系數」的屬性:
            case Type.DodgeChance: // 迅捷
            case Type.RegenHp: // HP回复
            case Type.RegenMp: // MP回复
            case Type.FireResist: // 火焰抗性
            case Type.IceResist: // 寒冰抗性
            case Type.LightningResist: // 闪电抗性
            case Type.PoisonResist: // 毒性抗性
            case Type.ArmorClass: // 防御力
            case Type.MoveSpeed: // 移动速度
            case Type.StunResist: // 震击抗性
                retVal = true;
                break;

            // 吸收類
            case Type.LifeSteal: // 吸生命
            case Type.AbsorbMP: // 吸法力
            case Type.AbsorbCon: // 吸体力
            case Type.AbsorbStr: // 吸力量
            case Type.AbsorbDex: // 吸敏捷
            case Type.AbsorbInt: // 吸智力
            // The absorb cases share this break with retVal still false, so they behave like the
            // unadjustable group.
            break;

            // 無法調整屬性類
            case Type.Knockback: // 击退
            case Type.Curse: // 诅咒
            case Type.Slow: // 减速
            case Type.BreakArmor: // 破甲
            case Type.MagicalShield: // 魔法护盾
            case Type.PhysicalDamageReflection: // 物理伤害反射
            case Type.MagicalDamageReflection: // 魔法伤害反射
            case Type.Indestructible: // 不灭
        break;
        }
        return retVal;
    }

    /// <summary>
    /// 是否為英文詞綴
    /// </summary>
    public static bool isEnglishSuffixName(Type aType)
    {
        // In getDescription, for Asian languages, these four types get a space put in front of the
        // value string.
        bool retVal = false;
        switch (aType)
        {
            case Type.RegenHp:
            case Type.RegenMp:
            case Type.ExtraHp:
            case Type.ExtraMp:
                retVal = true;
                break;
        }
        return retVal;
    }

    public ItemMaterial.Type getRequiredMaterialType()
    {
        // Instance form of the static lookup, using this attribute's type.
        return getRequiredMaterialType(type);
    }

    /// <summary>
    /// 生成此屬性所需的素材類型
    /// </summary>
    public static ItemMaterial.Type getRequiredMaterialType(Type aType)
    {
        // All 40 types have a case, so only Unknown returns ItemMaterial.Type.Unknown. Several
        // materials serve more than one type, for example FeatherManticore for both CriticalChance
        // and ExtraDamage, so a material does not identify a single attribute.
        ItemMaterial.Type retVal = ItemMaterial.Type.Unknown;
        switch (aType)
        {
        case Type.CriticalChance:
            retVal = ItemMaterial.Type.FeatherManticore;
            break;
        case Type.StunChance:
            retVal = ItemMaterial.Type.FeatherOwlbear;
            break;
        case Type.DodgeChance:
            retVal = ItemMaterial.Type.FeatherGriffin;
            break;
        case Type.RegenHp:
            retVal = ItemMaterial.Type.FeatherPhoenix;
            break;
        case Type.RegenMp:
            retVal = ItemMaterial.Type.FeatherPhoenix;
            break;

        case Type.FireDmg:
            retVal = ItemMaterial.Type.CrystalRed;
            break;
        case Type.IceDmg:
            retVal = ItemMaterial.Type.CrystalBlue;
            break;
        case Type.LightningDmg:
            retVal = ItemMaterial.Type.CrystalYellow;
            break;
        case Type.PoisonDmg:
            retVal = ItemMaterial.Type.CrystalGreen;
            break;

        case Type.FireResist:
            retVal = ItemMaterial.Type.HeatOfTreeRed;
            break;
        case Type.IceResist:
            retVal = ItemMaterial.Type.HeatOfTreeBlue;
            break;
        case Type.LightningResist:
            retVal = ItemMaterial.Type.HeatOfTreeYellow;
            break;
        case Type.PoisonResist:
            retVal = ItemMaterial.Type.HeatOfTreeGreen;
            break;

        case Type.ExtraCon:
            retVal = ItemMaterial.Type.RuneStoneFehu;
            break;
        case Type.ExtraStr:
            retVal = ItemMaterial.Type.RuneStoneRaido;
            break;
        case Type.ExtraDex:
            retVal = ItemMaterial.Type.RuneStoneJera;
            break;
        case Type.ExtraInt:
            retVal = ItemMaterial.Type.RuneStoneAlgiz;
            break;
        case Type.ExtraHp:
            retVal = ItemMaterial.Type.RuneStoneMannaz;
            break;
        case Type.ExtraMp:
            retVal = ItemMaterial.Type.RuneStoneOthila;
            break;
        case Type.ExtraExp:
            retVal = ItemMaterial.Type.RuneStoneBerkana;
            break;
        case Type.ExtraDamage:
            retVal = ItemMaterial.Type.FeatherManticore;
            break;
        case Type.Accuracy:
            retVal = ItemMaterial.Type.FeatherAngel;
            break;
        case Type.AttackSpeed:
            retVal = ItemMaterial.Type.FeatherAngel;
            break;

        case Type.ArmorClass:
            retVal = ItemMaterial.Type.FeatherGriffin;
            break;
        case Type.MoveSpeed:
            retVal = ItemMaterial.Type.FeatherThunderBird;
            break;
        case Type.MagicalShield:
            retVal = ItemMaterial.Type.RuneStoneRaido;
            break;
        case Type.PhysicalDamageReflection:
            retVal = ItemMaterial.Type.RuneStoneAlgiz;
            break;
        case Type.MagicalDamageReflection:
            retVal = ItemMaterial.Type.RuneStoneBerkana;
            break;

        case Type.Knockback:
            retVal = ItemMaterial.Type.RuneStoneFehu;
            break;
        case Type.Curse:
            retVal = ItemMaterial.Type.RuneStoneJera;
            break;
        case Type.Slow:
            retVal = ItemMaterial.Type.RuneStoneOthila;
            break;
        case Type.BreakArmor:
            retVal = ItemMaterial.Type.RuneStoneMannaz;
            break;

            //---吸属性血
        case Type.LifeSteal:
            retVal = ItemMaterial.Type.MagicalDustOrange;
            break;
        case Type.AbsorbMP:
            retVal = ItemMaterial.Type.MagicalDustPurple;
            break;
        case Type.AbsorbCon:
            retVal = ItemMaterial.Type.MagicalDustGreen;
            break;
        case Type.AbsorbStr:
            retVal = ItemMaterial.Type.MagicalDustRed;
            break;
        case Type.AbsorbDex:
            retVal = ItemMaterial.Type.MagicalDustYellow;
            break;
        case Type.AbsorbInt:
            retVal = ItemMaterial.Type.MagicalDustBlue;
            break;

        case Type.StunResist:
            retVal = ItemMaterial.Type.FeatherOwlbear;
            break;
        case Type.Indestructible:
            retVal = ItemMaterial.Type.MagicalStoneLeo;
            break;
        }
        return retVal;
    }

    public string getName()
    {
        // Plain form, without the increase prefix that bForEnchant adds to the Extra stat names.
        return getName(type, false);
    }

    private static string getPercentageValueStr(int val, int precise = 0)
    {
        // val is in tenths of a percent: val 125 with precise 1 gives 12.5%, and val 120 with the
        // default precision gives 12%.
        string format = "F" + precise;
        return ((float)val / 10f).ToString(format) + "%";
    }

    private static string getExtraPrefix()
    {
        // Non-Asian languages get a trailing space so the prefix is separated from the following
        // word; Asian scripts join without one.
        string retVal = MyUtils.getString("S_EXTRA");
        if (!GameManager.isAsiaLanguage())
        {
            retVal += " ";
        }
        return retVal;
    }

    public static string getName(Type aType, bool bForEnchant = false)
    {
        // Starts empty, so a type with no case, such as Unknown, returns an empty string. Cases
        // using += and cases using = produce the same result, because each case starts from this
        // empty string.
        string retVal = string.Empty;
        switch (aType)
        {
            case Type.CriticalChance:
                retVal += MyUtils.getString("S_ATTR_CRITICAL_HIT_CHANCE");
                break;
            case Type.StunChance:
                retVal += MyUtils.getString("S_ATTR_STUN_CHANCE");
                break;
            case Type.LifeSteal:
                retVal +=  MyUtils.getString("S_ATTR_LIFE_STEAL");
                break;
            case Type.DodgeChance:
                retVal += MyUtils.getString("S_ATTR_DODGE");
                break;
            case Type.RegenHp:
                retVal = MyUtils.getString("S_ATTR_REGEN_HP");
                break;
            case Type.RegenMp:
                retVal = MyUtils.getString("S_ATTR_REGEN_MP");
                break;

            // Elemental names join the element adjective and S_DAMAGE, with a space only outside
            // Asian languages; the four resist cases below build their names the same way with
            // S_RESIST.
            case Type.FireDmg:
                retVal += MyUtils.getString("S_ELEMENTAL_ADJ_FIRE");
                if (!GameManager.isAsiaLanguage())
                {
                    retVal += " ";
                }
                retVal += MyUtils.getString("S_DAMAGE");
                break;
            case Type.IceDmg:
                retVal += MyUtils.getString("S_ELEMENTAL_ADJ_ICE");
                if (!GameManager.isAsiaLanguage())
                {
                    retVal += " ";
                }
                retVal += MyUtils.getString("S_DAMAGE");
                break;
            case Type.LightningDmg:
                retVal += MyUtils.getString("S_ELEMENTAL_ADJ_LIGHTNING");
                if (!GameManager.isAsiaLanguage())
                {
                    retVal += " ";
                }
                retVal += MyUtils.getString("S_DAMAGE");
                break;
            case Type.PoisonDmg:
                retVal += MyUtils.getString("S_ELEMENTAL_ADJ_POISON");
                if (!GameManager.isAsiaLanguage())
                {
                    retVal += " ";
                }
                retVal += MyUtils.getString("S_DAMAGE");
                break;
            case Type.FireResist:
                retVal += MyUtils.getString("S_ELEMENTAL_ADJ_FIRE");
                if (!GameManager.isAsiaLanguage())
                {
                    retVal += " ";
                }
                retVal += MyUtils.getString("S_RESIST");
                break;
            case Type.IceResist:
                retVal += MyUtils.getString("S_ELEMENTAL_ADJ_ICE");
                if (!GameManager.isAsiaLanguage())
                {
                    retVal += " ";
                }
                retVal += MyUtils.getString("S_RESIST");
                break;
            case Type.LightningResist:
                retVal += MyUtils.getString("S_ELEMENTAL_ADJ_LIGHTNING");
                if (!GameManager.isAsiaLanguage())
                {
                    retVal += " ";
                }
                retVal += MyUtils.getString("S_RESIST");
                break;
            case Type.PoisonResist:
                retVal += MyUtils.getString("S_ELEMENTAL_ADJ_POISON");
                if (!GameManager.isAsiaLanguage())
                {
                    retVal += " ";
                }
                retVal += MyUtils.getString("S_RESIST");
                break;

            case Type.ExtraHp:
                // bForEnchant affects only the six Extra stat types (HP, MP and the four
                // attributes), adding the increase prefix to each. ExtraExp and all other types
                // ignore it.
                if (bForEnchant) retVal += getIncreasePrefix();
                retVal += MyUtils.getString("S_HP");
                break;
            case Type.ExtraMp:
                if (bForEnchant) retVal += getIncreasePrefix();
                retVal += MyUtils.getString("S_MP");
                break;
            case Type.ExtraCon:
                if (bForEnchant) retVal += getIncreasePrefix();
                retVal += MyUtils.getString("S_CON");
                break;
            case Type.ExtraStr:
                if (bForEnchant) retVal += getIncreasePrefix();
                retVal += MyUtils.getString("S_STR");
                break;
            case Type.ExtraDex:
                if (bForEnchant) retVal += getIncreasePrefix();
                retVal += MyUtils.getString("S_DEX");
                break;
            case Type.ExtraInt:
                if (bForEnchant) retVal += getIncreasePrefix();
                retVal += MyUtils.getString("S_INT");
                break;

            case Type.ExtraExp:
                // ExtraExp has its own full key and never gets the increase prefix.
                retVal = MyUtils.getString("S_ATTR_EXTRA_EXP");
                break;
            case Type.ExtraDamage:
                // These names always get getExtraPrefix, whatever the value of bForEnchant.
                retVal = getExtraPrefix() + MyUtils.getString("S_ATTR_WEAPON_DAMAGE");
                break;
            case Type.Accuracy:
                retVal = getExtraPrefix() + MyUtils.getString("S_ATTR_ACCURACY");
                break;
            case Type.AttackSpeed:
                retVal = getExtraPrefix() + MyUtils.getString("S_ATTR_ATTACK_SPEED");
                break;

            case Type.Knockback:
                retVal = MyUtils.getString("S_ATTR_KNOCKBACK");
                break;
            case Type.Curse:
                retVal = MyUtils.getString("S_ATTR_CURSE");
                break;
            case Type.Slow:
                retVal = MyUtils.getString("S_ATTR_SLOW");
                break;
            case Type.BreakArmor:
                retVal = MyUtils.getString("S_ATTR_BREAK_ARMOR");
                break;

            case Type.ArmorClass:
                retVal = getExtraPrefix() + MyUtils.getString("S_ATTR_ARMOR_CLASS");
                break;
            case Type.MoveSpeed:
                retVal = getExtraPrefix() + MyUtils.getString("S_ATTR_MOVE_SPEED");
                break;
            case Type.MagicalShield:
                retVal = MyUtils.getString("S_ATTR_MAGICAL_SHIELD");
                break;
            case Type.PhysicalDamageReflection:
                retVal = MyUtils.getString("S_ATTR_PHYSICAL_DAMAGE_REFLECTION");
                break;
            case Type.MagicalDamageReflection:
                retVal = MyUtils.getString("S_ATTR_MAGICAL_DAMAGE_REFLECTION");
                break;

            case Type.AbsorbMP:
                retVal =  MyUtils.getString("S_ATTR_ABSORB_MP");
                break;
            case Type.AbsorbCon:
                retVal =  MyUtils.getString("S_ATTR_ABSORB_CON");
                break;
            case Type.AbsorbStr:
                retVal =  MyUtils.getString("S_ATTR_ABSORB_STR");
                break;
            case Type.AbsorbDex:
                retVal =  MyUtils.getString("S_ATTR_ABSORB_DEX");
                break;
            case Type.AbsorbInt:
                retVal =  MyUtils.getString("S_ATTR_ABSORB_INT");
                break;
            case Type.Indestructible:
                retVal = MyUtils.getString("S_ATTR_INDESTRUCTIBLE");
                break;

            case Type.StunResist:
                retVal = MyUtils.getString("S_ATTR_STUN_RESIST_CHANCE");
                break;
        }
        return retVal;
    }

    public static string getDescription(Type aType, Item relatedItem)
    {
        // Builds tooltip text for an attribute type as it would appear on relatedItem, using the
        // plain name.
        string attrName = getName(aType, false);

        // The amount comes from the item's attribute factor, not from any ItemAttr instance, so
        // the text shows what this type would be worth on that item.
        float item_factor = relatedItem.getAttrFactor();
        int item_value = calculateValue(aType, item_factor);
        string valStr = string.Empty;
        if (isValuePercentage(aType))
        {
            // For example, CriticalChance at factor 2 gives 40 tenths, shown as 4.0%.
            valStr = ((float)item_value / 10f).ToString("F1") + "%";
        }
        else
        {
            // Point values are followed by the localized S_POINTS word, which receives item_value
            // as an argument; ExtraHp at factor 1 gives 50 followed by that word.
            valStr = item_value.ToString();
            if (!GameManager.isAsiaLanguage())
            {
                valStr += " ";
            }
            valStr += MyUtils.getString("S_POINTS", item_value);
        }

        // Asian languages otherwise get no spaces. The four English-suffix types get one in front
        // of the value, so the number stands apart from the name.
        if (GameManager.isAsiaLanguage() && isEnglishSuffixName(aType))
        {
            valStr = " " + valStr;
        }
        string retVal = MyUtils.getString("S_ENCHANT_ATTR_INFO", attrName, valStr);

        // Separator placed before each added sentence: empty for Asian languages, a single space
        // otherwise.
        string spaceStr = GameManager.isAsiaLanguage() ? string.Empty : " " ;  
        // CriticalChance and StunResist add a fixed sentence with no arguments; StunChance, Curse,
        // Slow, BreakArmor and the absorb types add one that carries a duration in seconds.
        if (aType == Type.CriticalChance)
        {
            retVal += spaceStr + MyUtils.getString("S_ENCHANT_ATTR_INFO_CRITICAL_HIT");
        }
        else if (aType == Type.StunChance)
        {
            // Durations come from the default of the linked Effect type, so the text follows the
            // Effect data rather than this attribute's value.
            int seconds = Effect.getDefaultDuration(getRelatedEffectType(aType));
            retVal += spaceStr + MyUtils.getString("S_ENCHANT_ATTR_INFO_STUN", seconds);
        }
        else if (aType == Type.Curse)
        {
            int seconds = Effect.getDefaultDuration(getRelatedEffectType(aType));
            retVal += spaceStr + MyUtils.getString("S_ENCHANT_ATTR_INFO_CURSE", seconds);
        }
        else if (aType == Type.Slow)
        {
            int seconds = Effect.getDefaultDuration(getRelatedEffectType(aType));
            retVal += spaceStr + MyUtils.getString("S_ENCHANT_ATTR_INFO_SLOW", seconds);
        }
        else if (aType == Type.BreakArmor)
        {
            int seconds = Effect.getDefaultDuration(getRelatedEffectType(aType));
            retVal += spaceStr + MyUtils.getString("S_ENCHANT_ATTR_INFO_BREAK_ARMOR", seconds);
        }
        else if (isAbsorbAttributes(aType))
        {
            // Only AbsorbCon, AbsorbStr, AbsorbDex and AbsorbInt reach this branch; their
            // durations come from the IncrCon, IncrStr, IncrDex and IncrInt effects named by
            // getRelatedEffectType.
            int seconds = Effect.getDefaultDuration(getRelatedEffectType(aType));
            retVal += spaceStr + MyUtils.getString("S_ENCHANT_ATTR_INFO_ABSORB_ATTRBIUTE", seconds);
        }
        else if (aType == Type.MagicalShield)
        {
            string percentageValueStr = 50f.ToString("F0");
            // MagicalShield and Indestructible replace the whole text, dropping the name-and-value
            // line built above.
            retVal = MyUtils.getString("S_ENCHANT_ATTR_INFO_MAGICAL_SHIELD", 45, percentageValueStr);
        }
        else if (aType == Type.Indestructible)
        {
            retVal = MyUtils.getString("S_ENCHANT_ATTR_INFO_INDESTRUCTIBLE");
        }
        else if (aType == Type.StunResist)
        {
            retVal += spaceStr + MyUtils.getString("S_ENCHANT_ATTR_INFO_STUN_RESIST");
        }

        // Runs after every branch, including the two that replace the text. Indestructible
        // therefore still gets the capacity note with 4, and the absorb and reflection types get
        // it with 2.
        int consumeCapacity = getConsumedEnchantCapacity(aType);
        if (consumeCapacity > 1)
        {
            retVal += "\n\n" + MyUtils.getString("S_ENCHANT_ATTR_INFO_CONSUME_ENCHANT_CAPACITY", consumeCapacity);
        }
        return retVal;
    }

    public static Effect.Type getRelatedEffectType(Type aType)
    {
        // Types without a linked effect, LifeSteal and AbsorbMP among them, return
        // Effect.Type.Unknown.
        Effect.Type retVal = Effect.Type.Unknown;
        switch (aType)
        {
            case Type.StunChance:
                retVal = Effect.Type.Stunned;
                break;
            case Type.Curse:
                retVal = Effect.Type.Curse;
                break;
            case Type.Slow:
                retVal = Effect.Type.Slow;
                break;
            case Type.BreakArmor:
                retVal = Effect.Type.BreakArmor;
                break;

            case Type.AbsorbCon:
                retVal = Effect.Type.IncrCon;
                break;
            case Type.AbsorbStr:
                retVal = Effect.Type.IncrStr;
                break;
            case Type.AbsorbDex:
                retVal = Effect.Type.IncrDex;
                break;
            case Type.AbsorbInt:
                retVal = Effect.Type.IncrInt;
                break;
        }
        return retVal;
    }

    public int getConsumedEnchantCapacity()
    {
        // Instance form of the static cost lookup, using this attribute's type.
        return getConsumedEnchantCapacity(type);
    }

    public static int getConsumedEnchantCapacity(Type aType)
    {
        // The default of 1 covers every type not named below, including Unknown. For example,
        // PhysicalDamageReflection costs 2 and Indestructible costs 4.
        int retVal = 1;
        if (isAbsorbAttributes(aType) || aType == Type.PhysicalDamageReflection 
            || aType == Type.MagicalDamageReflection)
        {
            retVal = 2;
        }
        else if (aType == Type.Indestructible)
        {
            retVal = 4;
        }
        return retVal;
    }

    private static string getIncreasePrefix(bool bShorter = false)
    {
        // bShorter selects the short key; the calls in getName all use the default long form.
        string strKey = bShorter ? "S_INCREASE_SHORT" : "S_INCREASE";
        // Unlike getExtraPrefix, which tests isAsiaLanguage, the trailing space here depends on
        // isEnglish alone.
        return MyUtils.getString(strKey) + (GameManager.isEnglish() ? " " : string.Empty);
    }

    // ----------------- JSON ----------------- //

    public override JsonData toJSON()
    {
        JsonData jd = new JsonData();
        // The type is saved as its integer, so saved data depends on the enum's declaration order.
        jd["type"] = new JsonData((int)this.type);
        // The float factor is widened to double for the JsonData constructor.
        jd["factor"] = new JsonData((double)this.factor);
        // The cached value is saved as it stands, not recomputed from type and factor.
        jd["value"] = new JsonData(this.value);
        return jd;
    }

    public override bool parseJSON(JsonData obj)
    {
        try
        {
            // Fields are assigned one at a time. If reading a later key throws, the earlier fields
            // have already changed by the time false is returned.
            this.type = (Type)obj["type"].AsInt;
            this.factor = obj["factor"].AsFloat;
            // The value is taken as stored; call calculateValue() to refresh it from type and
            // factor.
            this.value = obj["value"].AsInt;
            return true;
        }
        catch (System.Exception ex)
        {
            // Any exception is logged and turned into a false return instead of propagating to the
            // caller.
            MyUtils.logError("get exception: " + ex);
        }
        return false;
    }
}
