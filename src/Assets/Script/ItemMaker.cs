/*
 * Models one crafting building that makes weapons, armor or potions, with a building level and a
 * separate upgrade count for each of three bonus attributes. The getters turn those counts into
 * production speed, epic-item chance and extra-quality factor, and the cost table gives the price
 * of each level. upgrade() checks the player's money in GameData, takes the cost, then bumps the
 * chosen attribute and the level. toJSON and parseJSON save and restore the identity, type, level
 * and attribute counts.
 */
using UnityEngine;
using System.Collections;
using System;
using LitJson;
using System.Collections.Generic;

public class ItemMaker : MyJsonObject {

    public enum Type {
        Unknown = 0,

        WeaponMaker,
        ArmorMaker,
        PotionMaker,
    }

    public enum Attribute {
        Unknown = 0,
        ProductionSpeed,
        EpicItemChance,
        ExtraQuality,
    }

    /// <summary>
    /// Each attribute level adds 0.25 to a base speed of 1.0, so two levels give 1.5.
    /// </summary>
    public const float PRODUCTION_SPEED_PER_LEVEL = 0.25f;
    public const int BASE_EPIC_CHANCE = 50;
    public const int EPIC_CHANCE_PER_LEVEL = 10;
    public const float EXTRA_FACTOR_PER_LEVEL = 0.05f;
    public const float UPGRADE_DURATION = 3;

    public string guid;
    public Type type;
    public int level;
    /// <summary>
    /// A missing key means level 0; getAttrLevel and incraseAttrLevel both rely on this instead of
    /// pre-filling the dictionary.
    /// </summary>
    public Dictionary<Attribute, int> attrDic = new Dictionary<Attribute, int>();

    // building info
    public int lastBuildNumber = 1;
    public Item buildingItem;   
    public float buildingPercent;
    public int remainBuildNumber;

    public ItemMaker() { }

    /// <summary>
    /// The new maker is left at level 0, so isAlreadyBuilt() is false until the first upgrade()
    /// buys level 1.
    /// </summary>
    public static ItemMaker getInstance(Type aType) {
        ItemMaker obj = new ItemMaker();
        obj.type = aType;

        obj.generateGUID();
        return obj;
    }

    /// <summary>
    /// Creates the id only when none exists, so it stays stable after parseJSON sets it. The "N"
    /// format gives 32 hex digits with no hyphens.
    /// </summary>
    public string generateGUID() {
        if (guid == null) {
            guid = Guid.NewGuid().ToString("N");
        }
        return guid;
    }

    public override string ToString() {
        string nameText = getName();
        float productionSpeed = getProductionSpeed();
        int epicChance = getEpicItemChance();

        return "[ItemMaker: " + guid + "]" + "[" + type + "] level: " + level + ", production speed: " + productionSpeed + ", epicChance: " + epicChance;
    }

    public bool isAlreadyBuilt() {
        return level > 0;
    }

    public int getAttrLevel(Attribute attr) {
        if (attrDic.ContainsKey(attr)) {
            return attrDic[attr];
        }
        return 0;
    }

    public void incraseAttrLevel(Attribute attr) {
        if (attrDic.ContainsKey(attr)) {
            attrDic[attr]++;
        } else {
            attrDic[attr] = 1;
        }
    }

    public float getProductionSpeed() {
        int lv = getAttrLevel(Attribute.ProductionSpeed);
        return 1.0f + (lv * PRODUCTION_SPEED_PER_LEVEL);
    }

    public int getEpicItemChance() {
        int lv = getAttrLevel(Attribute.EpicItemChance);
        // The base is 50 and each level adds 10, so attribute level 3 gives 80.
        return BASE_EPIC_CHANCE + (lv * EPIC_CHANCE_PER_LEVEL);
    }

    public float getExtraQualityFactor() {
        int lv = getAttrLevel(Attribute.ExtraQuality);
        return lv * EXTRA_FACTOR_PER_LEVEL;
    }

    /// <summary>
    /// An Unknown type matches no case and returns an empty string; getSpriteName does the same.
    /// </summary>
    public string getName() {
        string name = string.Empty;

        switch (type) {
            case Type.WeaponMaker:
            name = MyUtils.getString("S_WEAPON_MAKER_NAME");
            break;
            
            case Type.ArmorMaker:
            name = MyUtils.getString("S_ARMOR_MAKER_NAME");
            break;
            
            case Type.PotionMaker:
            name = MyUtils.getString("S_POTION_MAKER_NAME");
            break;
        }

        return name;
    }

    public string getSpriteName() {
        string nameText = string.Empty;

        switch (type) {
            case Type.WeaponMaker:
            nameText = "store_weapon_maker";
            break;
            
            case Type.ArmorMaker:
            nameText = "store_armor_maker";
            break;
            
            case Type.PotionMaker:
            nameText = "store_potion_maker";
            break;
        }

        return nameText;
    }

    /// <summary>
    /// Prices the next level: a level-0 maker pays getBuildCost(1) = 1000 to be built.
    /// </summary>
    public int getUpgradeCost() {
        return getBuildCost(level + 1);
    }

    /// <summary>
    /// Only levels 1 to 5 have real prices; any other value, such as 0 or 6, falls through to
    /// 999999.
    /// </summary>
    public static int getBuildCost(int lv) {
        int cost = 999999;

        switch (lv) {
            case 1:
            cost = 1000;
            break;

            case 2:
            cost = 3000;
            break;

            case 3:
            cost = 10000;
            break;
        
            case 4:
            cost = 30000;
            break;
        
            case 5:
            cost = 100000;
            break;
        }

        return cost;
    }

    /// <summary>
    /// Returns to level 1 rather than 0, so the maker still counts as built but loses every
    /// attribute bonus.
    /// </summary>
    public void reset() {
        level = 1;
        attrDic.Clear();
    }

    /// <summary>
    /// Both the level cap of 5 and the money are checked before anything is charged, so a failed
    /// call changes nothing. The cost is read before level++ so that the player pays for the level
    /// being bought. Passing Unknown raises only the level, as when the maker is first built.
    /// </summary>
    public bool upgrade(Attribute attr) {
        bool bSucceed = false;

        int money =  GameData.instance.playerData.money;
        int cost = getUpgradeCost();
        if (level < 5 && money >= cost) {
            GameData.instance.decreaseMoney(cost, false);
            if (attr != Attribute.Unknown) {
                incraseAttrLevel(attr);
            }
            level++;
            bSucceed = true;
        }

        return bSucceed;
    }

    public override JsonData toJSON() {
        JsonData jsData = new JsonData();    
        jsData["guid"] = new JsonData(guid);
        jsData["type"] = new JsonData((int)type);
        jsData["level"] = new JsonData(level);
        jsData["attrDic"] = Dic2JsonObject(attrDic);

        return jsData;
    }

    /// <summary>
    /// A missing key throws, gets logged, and returns false. Any fields assigned before the failing
    /// key keep their new values.
    /// </summary>
    public override bool parseJSON(JsonData data) {
        try {
            IDictionary<string, JsonData> dict = data.AsObject;

            guid = dict["guid"].AsString;
            type = (Type)(dict["type"].AsInt);
            level = dict["level"].AsInt;
            attrDic = JsonObject2Dic<Attribute, int>(dict["attrDic"]);

            return true;
        } catch (Exception e) {
            MyUtils.logError("get exception: " + e);
        }

        return false;
    }
}
