/*
 * Describes one territory, derived mostly from its index. getInstance runs initWithIndex first,
 * which reads the land type from GameManager's prototype data and sets sectors, monster levels,
 * counts, enemy types and material tiers. It then runs initResourceAmount, which splits a resource
 * budget into trees, rocks and herbs according to that type. The order matters because the split
 * depends on type. Other methods give localized type text and icons, random resource picks, and an
 * enemy strength estimate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using Mgl;

public class Land{
    public enum Type:int {
        Plain = 0,
        Rocky = 1,
        Forest = 2,
        Swamp = 3,
        Total = 4
    }

    public const int TOTAL = 44;

    /// <summary>
    /// A land costs BASE_COST plus 10 per index, so index 5 costs 50.
    /// </summary>
    public const int BASE_COST = 0;
    public const int COST_PER_INDEX = 10;
    public const int BASE_RESORUCE_AMOUNT = 200;
    
    public int index;
    public Land.Type type;
    public string name;
    public string desc;
    public int sectors;
    public int minMonsterLv;
    public int maxMonsterLv;
    public int enemyCount;
    public int bossCount;
    public int allyCount;
    public int treeCount;
    public int rockCount;
    public int herbCount;
    public int chestCount;
    public int barrelCount;
    public int natureCount;
    public int natureChance;
    public Chest.Quality chestQuality;
    public int goldCount;
    /// <summary>
    /// The existing comment says -1 means no time limit.
    /// </summary>
    public int limitTime = -1; // 制限時間 (-1: 制限無し)
    
    public bool bLocked = true;
    
    public Quest quest;
    public Pioneer pioneer;
    public bool bSecretWorld;
    public bool bFromQuest;

    public List<ItemMaterial.Type> woodTypes = new List<ItemMaterial.Type>();
    public List<ItemMaterial.Type> oreTypes = new List<ItemMaterial.Type>();
    public List<ItemMaterial.Type> herbTypes = new List<ItemMaterial.Type>();

    public List<Monster.Type> enemyTypes = new List<Monster.Type>();

    public Land() { }

    public override string ToString() {
        string woodLogs = "[";
        int count = 0;
        foreach(ItemMaterial.Type type in woodTypes) {
            if(count > 0) {
                woodLogs += ", ";
            }
            woodLogs += (int)type;
            count++;
            
        }
        woodLogs += "]";
            
        string oreLogs = "[";
        count = 0;

        foreach(ItemMaterial.Type type in oreTypes) {
            if(count > 0) {
                oreLogs += ", ";
            }
            oreLogs += (int)type;
            count++;
            
        }
        oreLogs += "]";
            
        
        string herbLogs = "[";
        count = 0;
        foreach(ItemMaterial.Type type in herbTypes) {
            if(count > 0) {
                herbLogs += ", ";
            }
            herbLogs += (int)type;
            count++;
            
        }
        herbLogs += "]";
            
        
        // In this estimate, trees and rocks are weighted 7 each and herbs 1 each, the same weights
        // initResourceAmount uses.
        int costPerMaterial = 7;
        int totalres = treeCount * costPerMaterial + rockCount * costPerMaterial + herbCount;

        string rs = "[Land: " + index + "] sectors: " + sectors + ", res: " + totalres + "[" + treeCount + "/" + rockCount + "/" + herbCount + "]" + ", enemies: " + enemyCount + ", lv: " + minMonsterLv + " ~ " + maxMonsterLv + ", allys: " + allyCount + ", chests: " + chestCount + ", golds: " + goldCount + ", woodType: " + woodLogs + ", oreTypes: " + oreLogs + ", herbTypes: " + herbLogs + ", enemyTypes: " + enemyTypes;

        return rs;
    }

    public void logData() {
        int costPerMaterial = 7;
        int totalres = treeCount * costPerMaterial + rockCount * costPerMaterial + herbCount;

        MyUtils.log("[Land: " + index + "]" + "[" + type + "] sector: " + sectors + ", res: " + totalres +  "[" + treeCount + "/" + rockCount + "/" + herbCount + "]" + ", enemies: " + enemyCount + ", lv: " + minMonsterLv + " ~ " + maxMonsterLv + ", allys: " + allyCount + ", chests: " + chestCount + ", golds: " + goldCount + ", natureCounut: " + natureCount + ", natureChance: " + natureChance);
    }


    public static Land getInstance(int aIndex) {
        Land land = new Land();
        land.initWithIndex(aIndex);

        land.initResourceAmount();
        return land;
    }

    /// <summary>
    /// Must run before initResourceAmount, because this is where type is loaded.
    /// </summary>
    public void initWithIndex(int aIndex) {
        index = aIndex;
        name = MyUtils.getString("S_TERRITORY_NAME", index);

        JsonData jsData = Singleton<GameManager>.Instance.getLandBasicData(index);
        loadPrototypeData(jsData);

        // Sectors grow by 0.4 per index: index 1 has 10 and index 11 has 14.
        sectors = Mathf.RoundToInt(10 + (index - 1) * 0.4f);
        // Levels grow by 2.2 per index and are capped at 99. Index 10 gives 21 to 25, and index 44
        // gives 96 to 100, which is capped to 99.
        minMonsterLv = Mathf.RoundToInt(1 + (index - 1) * 2.2f);
        maxMonsterLv = Mathf.RoundToInt(5 + (index - 1) * 2.2f);
        if (minMonsterLv > 99) {
            minMonsterLv = 99;
        }
        if (maxMonsterLv > 99) {
            maxMonsterLv = 99;
        }

        enemyCount = 8 + (index - 1) * 4;
        // Integer division adds one ally and one chest every 7 indices, so index 15 gets 4 allies.
        allyCount = 2 + (index - 1)  / 7;
        chestCount = 6 + (index - 1) / 7;
        barrelCount = 16 + (index - 1) / 2;

        // Both values follow the top monster level: a maximum of 25 gives natureCount 1 and
        // natureChance 8.
        natureCount = maxMonsterLv / 13;
        natureChance = maxMonsterLv / 3;

        // firstMonsterIndex only shrinks the upper bound, and the loop below always starts at type
        // 1001. For index 20: first 5, last (20 - 5) >> 2 = 3, so types 1001 to 1004.
        int firstMonsterIndex = (index) >> 2;
        int lastMonsterIndex = ((index - firstMonsterIndex) >> 2);
        if (lastMonsterIndex > 8) {
            lastMonsterIndex = 8;
        }

        for (int i = 0; i <= lastMonsterIndex; i++) {
            Monster.Type enemyType = (Monster.Type)(1001 + i);
            enemyTypes.Add(enemyType);
        }

        // The shift rounds negative values down, so (1 - 7) >> 2 is -2, which is clamped to 0. For
        // index 20, tiers 3 to 5 add wood 103 to 105 and ore 203 to 205. For index 44, first 9 is
        // clamped to 8 and last 11 is clamped to 9.
        int firstMaterial = (index - 7) >> 2;
        int lastMaterial = (index) >> 2;
        if (firstMaterial < 0) {
            firstMaterial = 0;
        }
        if (lastMaterial < 0) {
            lastMaterial = 0;
        }
        if (firstMaterial > 8) {
            firstMaterial = 8;
        }
        if (lastMaterial > 9) {
            lastMaterial = 9;
        }

        for (int i = firstMaterial; i <= lastMaterial; i++) {
            ItemMaterial.Type type = (ItemMaterial.Type)(100 + i);
            woodTypes.Add(type);
            type = (ItemMaterial.Type)(200 + i);
            oreTypes.Add(type);
        }

        // Herb tiers use rounded quarters instead of shifts, with their own caps of 10 and 11.
        // Index 20 gives 303 to 305, and index 44 gives 309 to 311.
        firstMaterial = Mathf.RoundToInt((index - 7) * 0.25f);
        lastMaterial = Mathf.RoundToInt(index * 0.25f);
        if (firstMaterial < 0) {
            firstMaterial = 0;
        }
        if (lastMaterial < 0) {
            lastMaterial = 0;
        }
        if (firstMaterial > 10) {
            firstMaterial = 10;
        }
        if (lastMaterial > 11) {
            lastMaterial = 11;
        }

        for (int i = firstMaterial; i <= lastMaterial; i++) {
            ItemMaterial.Type type = (ItemMaterial.Type)(300 + i);
            herbTypes.Add(type);
        }
    }

    /// <summary>
    /// Each tree or rock uses 7 units of the budget and herbs take whatever is left. For a Plain
    /// land at index 1 with no random offset: budget 200, base count round(66 / 7) = 9 trees and 9
    /// rocks, so herbs get 200 - 63 - 63 = 74.
    /// </summary>
    public void initResourceAmount() {
        int totalRes = BASE_RESORUCE_AMOUNT + (index - 1) * COST_PER_INDEX;
        
        // common
        int resTreeRock = totalRes/3;
        float treeRockRandomRatio = 1.4f;
        int differRange = 2;
        int calPerMaterial = Mathf.RoundToInt(resTreeRock/7f);
        treeCount = calPerMaterial + MyUtils.randomIntWithin(-differRange, differRange);
        // Forest lands multiply trees by 1.4, Rocky and Swamp lands divide by 1.4, and Plain lands
        // keep the base count.
        if (type == Land.Type.Forest) {
            treeCount = Mathf.RoundToInt(treeCount*treeRockRandomRatio);
        } else if (type == Land.Type.Rocky || type == Land.Type.Swamp) {
            treeCount = Mathf.RoundToInt(treeCount/treeRockRandomRatio);
        } 
        if (treeCount < 0) {
            treeCount = 0;
        }
        
        totalRes -= treeCount*7;

        // Rocks start from the original third of the budget, not from what is left after the
        // trees.
        calPerMaterial = Mathf.RoundToInt(resTreeRock/7f);
        rockCount = calPerMaterial + MyUtils.randomIntWithin(-differRange, differRange);
        if (type == Land.Type.Rocky) {
            rockCount = Mathf.RoundToInt(rockCount*treeRockRandomRatio);
        } else if (type == Land.Type.Forest || type == Land.Type.Swamp) {
            rockCount = Mathf.RoundToInt(rockCount/treeRockRandomRatio);
        }
        
        if (rockCount < 0) {
            rockCount = 0;
        }

        totalRes -= rockCount*7;

        herbCount = totalRes;
        if (herbCount < 0) {
            herbCount = 0;
        }
    }// initResourceAmount()

    public int getRandomMonsterLevel() {
        return MyUtils.randomIntWithin(minMonsterLv, maxMonsterLv);
    }

    /// <summary>
    /// Integer average, so levels 21 and 25 give 23.
    /// </summary>
    public int getAvgMonsterLevel() {
        return (minMonsterLv + maxMonsterLv) / 2;
    }

    public int getCost() {
        int cost = BASE_COST + index * COST_PER_INDEX;
        return cost;
    }

    /// <summary>
    /// An unmatched type, such as Total, gives an empty string here and in the two methods below.
    /// </summary>
    public string getTypeName() {
        string name = string.Empty;

        switch (type) {
            case Land.Type.Plain:
            name = MyUtils.getString("S_TERRITORY_TYPE_PLAIN");
            break;
            case Land.Type.Rocky:
            name = MyUtils.getString("S_TERRITORY_TYPE_ROCKY");
            break;
            case Land.Type.Forest:
            name = MyUtils.getString("S_TERRITORY_TYPE_FOREST");
            break;
            case Land.Type.Swamp:
            name = MyUtils.getString("S_TERRITORY_TYPE_SWAMP");
            break;
        }
        return name;
    }

    public string getTypeDesc() {
        string desc = string.Empty;
        
        switch (type) {
            case Land.Type.Plain:
            desc = MyUtils.getString("S_TERRITORY_TYPE_PLAIN_DESC");
            break;
            case Land.Type.Rocky:
            desc = MyUtils.getString("S_TERRITORY_TYPE_ROCKY_DESC");
            break;
            case Land.Type.Forest:
            desc = MyUtils.getString("S_TERRITORY_TYPE_FOREST_DESC");
            break;
            case Land.Type.Swamp:
            desc = MyUtils.getString("S_TERRITORY_TYPE_SWAMP_DESC");
            break;
        }
        return desc;
    }

    public string getTypeIconSpriteName() {
        string spriteName = string.Empty;

        switch (type) {
            case Land.Type.Plain:
            spriteName = "icon_plain";
            break;
            case Land.Type.Rocky:
            spriteName = "icon_rocky";
            break;
            case Land.Type.Forest:
            spriteName = "icon_forest";
            break;
            case Land.Type.Swamp:
            spriteName = "icon_swamp";
            break;
        }

        return spriteName;
    }

    public ItemMaterial.Type getRandomWoodType() {
        return getRandomResType(woodTypes);
    }

    public ItemMaterial.Type getRandomOreType() {
        return getRandomResType(oreTypes);
    }

    public ItemMaterial.Type getRandomHerbType() {
        return getRandomResType(herbTypes);
    }

    /// <summary>
    /// Returns Unknown when the list is null or empty.
    /// </summary>
    public ItemMaterial.Type getRandomResType(List<ItemMaterial.Type> resTypeList) {
        if (resTypeList != null && resTypeList.Count > 0) {
            int n = MyUtils.randomInt(resTypeList.Count);
            return resTypeList[n];
        }

        return ItemMaterial.Type.Unknown;
    }

    /// <summary>
    /// Builds enemyCount throwaway monsters at the average level, with types drawn at random from
    /// enemyTypes. The result can differ between calls.
    /// </summary>
    public int calculateEnemyForce() {
        List<Monster> enemyList = new List<Monster>();
        int avgLv = getAvgMonsterLevel();
        for (int i = 0; i < enemyCount; i++) {
            Monster.Type type = Monster.getRandomHumanTypeFromList(enemyTypes);
            Monster monster = Monster.getInstance(type, avgLv);
            enemyList.Add(monster);
        }

        int force = GameManager.calculateMonstersForce(enemyList);
        return force;
    }

    /// <summary>
    /// A square root flattens growth: a force of 400 gives 20 * 75 = 1500.
    /// </summary>
    public int calculateReqForce() {
        int force = calculateEnemyForce();
        return Mathf.RoundToInt(Mathf.Sqrt(force) * 75f);
    }
 
    /// <summary>
    /// Copies only the index and the counts. Type, name, monster levels, material and enemy lists,
    /// and quest links are left at their defaults.
    /// </summary>
    public Land copy() {
        Land land = new Land();
        land.index = this.index;
        land.sectors = this.sectors;
        land.enemyCount = this.enemyCount;
        land.allyCount = this.allyCount;
        land.treeCount = this.treeCount;
        land.rockCount = this.rockCount;
        land.herbCount = this.herbCount;
        land.chestCount = this.chestCount;
        land.barrelCount = this.barrelCount;

        return land;
    }

    /// <summary>
    /// Reads only "type". If that fails, the error is logged and type is left unchanged, which is
    /// Plain on a new Land.
    /// </summary>
    public bool loadPrototypeData(JsonData jsonobj) {
        try {
            type = (Land.Type)jsonobj["type"].AsInt;
            
            return true;
        }
        catch(Exception e) {
            MyUtils.logError("get exception: " + e);
        }
        
        return false;
    }
}
