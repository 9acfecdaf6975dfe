/*
 * Represents a quest tied to a land by index and optionally by reference, holding its type and an
 * enemy level range. Both getInstance overloads call init, which picks a random type limited by
 * player level when none is given, then fills any unset level bounds around the player's level.
 * createLand builds a quest Land once and caches it, copying resource and enemy types from
 * belongLand when one is set. Only the type, land index and levels are saved to JSON; the Land
 * references are not.
 */
using System;
using LitJson;
using UnityEngine;


[Serializable]
public class Quest : MyJsonObject
{
    /// <summary>
    /// init draws 1 + randomInt(typeCount), so lower values become available at lower player
    /// levels. Reordering this enum changes which types unlock first and what saved values mean.
    /// </summary>
    public enum Type
    {
        Unknown = 0,
        Loot, Cut_Tree, Dig_Mine, Attack_Village, Challenge_Boss
    }


    public Type type;
    public int belongLandIndex;
    public int minLv;
    public int maxLv;

    /// <summary>
    /// Only the Land overload of getInstance sets this. createLand copies its enemy and resource
    /// types only when it is present.
    /// </summary>
    public Land belongLand;
    /// <summary>
    /// A cache: once set, createLand returns it instead of building a new Land.
    /// </summary>
    public Land generatedLand;


    public const int TOTAL_TYPE = 5;        // exclude 'Unknown' type
    public const int COLLECT_HUGE_RES_TIME = 15;
    /// <summary>
    /// Each full 10 player levels unlocks one more quest type for random selection.
    /// </summary>
    public const int TYPE_LEVEL_GAP = 10;


    public Quest()
    {
        
    }

    /// <summary>
    /// This leaves belongLand null, so a Land created later inherits no enemy or resource types.
    /// </summary>
    public static Quest getInstance(Quest.Type aType, int landIndex)
    {
        Quest q = new Quest();
        q.type = aType;
        q.init();
        q.belongLandIndex = landIndex;
        return q;
    }

    /// <summary>
    /// A null land leaves belongLandIndex at 0.
    /// </summary>
    public static Quest getInstance(Quest.Type aType, Land aLand)
    {
        Quest q = new Quest();
        q.type = aType;
        q.init();
        if (aLand != null) {
            q.belongLand = aLand;
            q.belongLandIndex = aLand.index;
        }
        return q;
    }

    public override string ToString()
    {
        return "[Quest: " + type + "] belong land index: " + belongLandIndex + ", lv: " + minLv + " ~ " + maxLv;
    }
    
    private void init()
    {
        // Player level 25 gives 25 / 10 + 1 = 3 candidate types (Loot, Cut_Tree, Dig_Mine). Level
        // 45 would give 5, which is also the cap.
        if (this.type == Type.Unknown) {
            int playerLv = GameData.instance.getPlayerLevel();
            int typeCount = playerLv / Quest.TYPE_LEVEL_GAP + 1;
            if (typeCount > Quest.TOTAL_TYPE) typeCount = Quest.TOTAL_TYPE;
            this.type = (Type)( MyUtils.randomInt(typeCount) + 1 );
        }
        this.decideEnemyLevel();
    }
    
    /// <summary>
    /// Only bounds still at 0 are filled. The range is the player level ±3, clamped to 1..99, so
    /// player level 2 gives 1..5.
    /// </summary>
    private void decideEnemyLevel()
    {
        int playerLv = GameData.instance.playerData.level;
        
        if (this.minLv == 0) {
            this.minLv = playerLv - 3;
            if (this.minLv < 1) this.minLv = 1;
        }
        if (this.maxLv == 0) {
            this.maxLv = playerLv + 3;
            if (this.maxLv > 99) this.maxLv = 99;
        }
    }

    /// <summary>
    /// Loot gets one sector and 4 + level / 7 enemies, so player level 15 gives 6. Cut_Tree,
    /// Dig_Mine and Challenge_Boss get 0 sectors. Attack_Village keeps the Land defaults.
    /// </summary>
    public Land createLand()
    {
        if (this.generatedLand != null) {
            return this.generatedLand;
        }

        int playerLv = GameData.instance.playerData.level;
        
        Land land = new Land();

        land.quest = this;
        land.bFromQuest = true;

        land.desc = this.getDescription();
        land.minMonsterLv = this.minLv;
        land.maxMonsterLv = this.maxLv;

        if (this.belongLand != null) {
            land.enemyTypes = this.belongLand.enemyTypes;
            land.woodTypes = this.belongLand.woodTypes;
            land.oreTypes = this.belongLand.oreTypes;
            land.herbTypes = this.belongLand.herbTypes;
        }
        
        switch (this.type) {
        case Quest.Type.Loot:
            int bonus = playerLv / 7;
            land.sectors = 1;
            land.enemyCount = 4 + bonus;
            break;
            
        case Quest.Type.Cut_Tree:
        case Quest.Type.Dig_Mine:
        case Quest.Type.Challenge_Boss:
            land.sectors = 0;
            break;

        default:
            break;
        }

        this.generatedLand = land;

        return land;
    }
    
    public static int decideNextWaveEnemyCount(int wave)
    {
        // Wave 0 gives 6, and wave 3 gives 6 + round(7.2) = 13.
        int count = 6 + Mathf.RoundToInt(wave * 2.4f);
        return count;
    }
    
    public string getPrefabName()
    {
        // Returns null for Unknown, because no case matches it.
        string name = null;
        switch (this.type) {
        case Quest.Type.Loot:
            name = "Carriage";
            break;
            
        case Quest.Type.Cut_Tree:
            name = "tree_huge";
            break;
            
        case Quest.Type.Dig_Mine:
            name = "rock_huge";
            break;
            
        case Quest.Type.Attack_Village:
            name = "Village";
            break;
            
        case Quest.Type.Challenge_Boss:
            name = "SummonGate";
            break;
        }
        return name;
    }
    
    public Vector2 getDisplayScale()
    {
        float scale = 1f;
        switch (this.type) {
        case Quest.Type.Loot:
            scale = 0.3f;
            break;
            
        case Quest.Type.Cut_Tree:
            scale = 1f;
            break;
            
        case Quest.Type.Dig_Mine:
            scale = 1f;
            break;
            
        case Quest.Type.Attack_Village:
            scale = 0.15f;
            break;
            
        case Quest.Type.Challenge_Boss:
            scale = 0.3f;
            break;
        }
        return new Vector2(scale, scale);
    }
    
    public string getName()
    {
        string name = null;
        switch (this.type) {
        case Quest.Type.Loot:
            name = MyUtils.getString("S_QUEST_LOOT_CARRIAGE_NAME");
            break;
            
        case Quest.Type.Cut_Tree:
            name = MyUtils.getString("S_QUEST_GREAT_TREE_NAME");
            break;
            
        case Quest.Type.Dig_Mine:
            name = MyUtils.getString("S_QUEST_GREAT_ROCK_NAME");
            break;
            
        case Quest.Type.Attack_Village:
            name = MyUtils.getString("S_QUEST_ATTACK_VILLAGE_NAME");
            break;

        case Quest.Type.Challenge_Boss:
            name = MyUtils.getString("S_QUEST_CHALLENGE_BOSS_NAME");
            break;
        }
        return name;
    }
    
    public string getDescription()
    {
        string desc = null;
        switch (this.type) {
        case Quest.Type.Loot:
            desc = MyUtils.getString("S_QUEST_LOOT_CARRIAGE_DESC");
            break;
            
        case Quest.Type.Cut_Tree:
            desc = MyUtils.getString("S_QUEST_GREAT_TREE_DESC");
            break;
            
        case Quest.Type.Dig_Mine:
            desc = MyUtils.getString("S_QUEST_GREAT_ROCK_DESC");
            break;
            
        case Quest.Type.Attack_Village:
            desc = MyUtils.getString("S_QUEST_ATTACK_VILLAGE_DESC");
            break;
                
        case Quest.Type.Challenge_Boss:
            desc = MyUtils.getString("S_QUEST_CHALLENGE_BOSS_DESC");
            break;
        }
        return desc;
    }

    public override JsonData toJSON()
    {
        // A fresh object is built here instead of extending base.toJSON, so only these four fields
        // are saved.
        JsonData jdata = new JsonData();

        jdata["type"] = new JsonData((int)this.type);
        jdata["belongLandIndex"] = new JsonData(this.belongLandIndex);
        jdata["minLv"] = new JsonData(this.minLv);
        jdata["maxLv"] = new JsonData(this.maxLv);

        return jdata;
    }

    public override bool parseJSON(JsonData obj)
    {
        // A missing or malformed key throws, which is logged and returns false, with earlier
        // fields already assigned.
        try {
            this.type = (Type)(obj["type"].AsInt);
            this.belongLandIndex = obj["belongLandIndex"].AsInt;
            this.minLv = obj["minLv"].AsInt;
            this.maxLv = obj["maxLv"].AsInt;

            return true;
        }
        catch (Exception e) {
            MyUtils.logError("get exception: " + e);
        }

        return false;
    }
}
