/*
 * Represents one job offered to the player: order items, collect materials or hunt humans.
 * getInstance fills in a random target and a reward scaled from the player's level and item
 * prices. Gameplay code then feeds deliveries or kills through the isMatched* checks and
 * increaseFinishedNumber. finish() pays the money and gems through GameData and removes the job
 * from the accepted list once the count is reached. toJSON and parseJSON carry the target, reward
 * and progress fields.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using LitJson;

public class Job : MyJsonObject {

    public enum Type {
        Unknown = 0,
        OrderItems,
        CollectMaterials,
        HuntHumen,
    }

    /// <summary>
    /// getRandomType draws from this many values, so it has to match the number of real entries in
    /// Type.
    /// </summary>
    public const int TOTAL_TYPE = 3;
    public const int DEFAULT_REWARD_GEM = 1;
    public const int HUNT_HUMAN_BASE_REWARD = 6;
    public const float REWARD_FACTOR = 1.5f;
    public const int DEFAULT_REMAIN_TIME = 1209600;// 14 days = 1209600

    public string guid;
    public Type type;                       // 任務種類
    public int remainTime = DEFAULT_REMAIN_TIME;
    public int money;                       // 任務獎勵
    public int gems = DEFAULT_REWARD_GEM;   // 任務獎勵
    public int targetNumber;                // 目標數量
    public Monster.Type characterType;      // 任務角色種類
    public int characterStyle = 1;          // 任務角色風格
    public int finishedNumber;              // 已完成數量

    // for order items job
    public Item.Kind targetItemKind;        // 目標道具種類
    public int targetItemType;              // 目標道具類型
    public int targetItemLv;                // 目標道具等級
    public Item.Quality targetQuality;      // 目標品質

    // for collect job
    public ItemMaterial.Type targetMaterialType;   // 目標素材種類
    
    // for hunt enemy job
    public Monster.Type targetEnemyType;    // 目標敵人種類
    public ItemAttr.Type targetItemAttrType;

    public Job() { }

    public override string ToString() {
        string text = "[Job: " + guid + "]" + 
            " type: " + type + 
            ", remainTime: " + remainTime +  
            ", money: " + money + 
            ", gems: " + gems +  
            ", targetNumber: " + targetNumber + 
            ", characterType: " + characterType;
        return text;
    }

    /// <summary>
    /// The +1 skips Unknown (0). When randomInt returns 0 to TOTAL_TYPE-1, the result lands on
    /// OrderItems through HuntHumen.
    /// </summary>
    public static Type getRandomType() {
        int type = MyUtils.randomInt(TOTAL_TYPE) + 1;
        return (Type)type;
    }

    public string generateGUID() {
        if (guid == null) {
            guid = Guid.NewGuid().ToString("N");
        }
        return guid;
    }

    /// <summary>
    /// Leaving the type as Unknown makes init() pick one at random.
    /// </summary>
    public static Job getInstance(Type aType = Type.Unknown) {
        Job obj = new Job();
        obj.type = aType;
        obj.init();

        return obj;
    }

    /// <summary>
    /// Each job type sets its target count, money and gem reward. The Steam bonus and the job
    /// character are applied after the switch, whatever type was picked.
    /// </summary>
    private void init() {
        if (type == Type.Unknown) {
            type = getRandomType();
        }

        Item item = null;
        switch (type) {
            case Type.OrderItems:
            {
                // Four rolls map onto the consecutive qualities from Normal upward, which the
                // switch lists as Normal, Magic, Rare and Epic.
                int n = MyUtils.randomInt(4);
                targetQuality = (Item.Quality)(((int)Item.Quality.Normal) + n);
                float priceFactor = 1.0f;
                switch (targetQuality) {
                    case Item.Quality.Normal:
                    targetNumber = MyUtils.randomIntWithin(5, 10);
                    priceFactor = 1.0f;
                    break;
                    
                    case Item.Quality.Magic:
                    targetNumber = MyUtils.randomIntWithin(3, 6);
                    priceFactor = REWARD_FACTOR;
                    break;
                    
                    case Item.Quality.Rare:
                    targetNumber = MyUtils.randomIntWithin(2, 4);
                    priceFactor = 3;
                    gems = 2;
                    break;

                    case Item.Quality.Epic:
                    targetNumber = MyUtils.randomIntWithin(1, 2);
                    priceFactor = 8;
                    gems = 2;
                    break;
                }

                // The quality branch has already set gems and targetNumber, so a null item leaves
                // a count but zero money.
                item = getRandomItem();
                if (item != null) {
                    targetItemKind = item.kind;
                    targetItemLv = item.level;
                    targetItemType = Item.getType(item);
                    if (targetItemKind == Item.Kind.Potion) {
                        // Potion orders ask for 1.5 times as many, so 6 becomes 9.
                        targetNumber = Mathf.RoundToInt(targetNumber * REWARD_FACTOR);
                    }

                    int basePrice = item.getBasePrice();
                    float factor = item.getPriceLevelFactor() * REWARD_FACTOR;
                    // The per-item price is rounded before it is multiplied by the count. For
                    // example, base 100, level factor 1.0, Magic quality: 100 * 1.5 * 1.5 = 225
                    // per item, and 4 items pay 900.
                    float pricePerItem = Mathf.RoundToInt(basePrice * factor * priceFactor);
                    money = Mathf.RoundToInt(pricePerItem * targetNumber);
                    log("########### targetItem kind: " + item.kind + ", basePrice: " + basePrice + ", factor: " + factor + ", priceFactor: " + priceFactor + ", pricePerItem: " + pricePerItem + ", targetNumber: " + targetNumber + ", reward: " + money);
                }
            }
            break;

            case Type.CollectMaterials:
            {
                // The material is created only to read its type and price. Its GameObject is
                // destroyed right after, once the reward is known.
                ItemMaterial material = getRandomMaterial();
                if (material != null) {
                    targetMaterialType = material.type;
                    targetNumber = MyUtils.randomIntWithin(40, 80);

                    float pricePerItem = material.evalPrice() * REWARD_FACTOR;
                    money = Mathf.RoundToInt(pricePerItem * targetNumber);

                    UnityEngine.Object.Destroy(material.gameObject);
                }
            }
            break;

            case Type.HuntHumen:
            {
                int playerLv = GameData.instance.getPlayerLevel();
                // Enemy types start at 1001. The roll widens by one type for each 10 player
                // levels, and anything past King is clamped to King.
                targetEnemyType = (Monster.Type)(MyUtils.randomInt(playerLv / 10) + 1001);
                if (targetEnemyType > Monster.Type.King) {
                    targetEnemyType = Monster.Type.King;
                }
                int index = (int)targetEnemyType - 1001;
                // Stronger targets need fewer kills: index 0 keeps the full count, and index 9
                // keeps 0.2 of it, so a roll of 45 becomes 9.
                float factor = 1.0f - 0.8f * (index / 9.0f);
                targetNumber = MyUtils.randomIntWithin(30, 60);
                targetNumber = Mathf.RoundToInt(targetNumber * factor);
                int baseReward = getBaseHumanHuntReward();
                float lvFactor = 1.0f + (playerLv * 0.08f);
                float price = (float)baseReward * lvFactor;
                // For example, index 2 gives a base reward of 12, and player level 25 gives
                // lvFactor 3.0, so 10 kills pay round(36 * 10) = 360.
                money = Mathf.RoundToInt(price * targetNumber);
                // This overwrites the default gem reward instead of adding to it. The Steam bonus
                // below is added afterwards.
                gems = (targetEnemyType >= Monster.Type.Wizard) ? 2 : 1;
            }
            break;
        }

        if (GameManager.isPlatformSteam()) {
            gems += 1;
        }

        // let job character
        if (characterType == Monster.Type.Unknown) {
            characterType = Monster.getRandomUnlockedMonsterType();
            characterStyle = Monster.getRandomStyle();
        }
    }

    public string getMessage() {
        string msg = null;
        // The key is built from the numeric type, so OrderItems reads "S_JOB_1". All four
        // arguments are passed for every type, and the format string uses the ones it needs.
        string formatCode = "S_JOB_" + (int)type;
        string targetName = getTargetName();
        string targetQualityDesc = Item.getQualityString(targetQuality, targetItemKind);

        msg = MyUtils.getString(formatCode, targetNumber, targetName, targetQualityDesc, targetItemLv.ToString());
        return msg;
    }

    /// <summary>
    /// Returns 0 unless the target is a human type. Otherwise the reward is 6 * (1 + 0.5 * index),
    /// so index 2 gives 12.
    /// </summary>
    public int getBaseHumanHuntReward() {
        int baseReward = 0;
        if (Monster.isHumanType(targetEnemyType, false)) {
            int index = (int)targetEnemyType - 1001;
            float factor = 1f + index * 0.5f;
            baseReward = Mathf.RoundToInt((float)HUNT_HUMAN_BASE_REWARD * factor);
        }
        return baseReward;
    }

    private Item getRandomItem() {
        Item item = null;
        Item.Kind kind = (Item.Kind)(MyUtils.randomInt(3) + 1);
        if (kind == Item.Kind.Weapon) {
            // Weapons and armor use one item level per 10 player levels, potions one per 20. There
            // is a 50% chance to drop one level but never below 1, so player level 35 gives weapon
            // level 4 or 3.
            int itemLv = GameData.instance.playerData.level  / 10 + 1;
            if (itemLv > 1 && MyUtils.chance(50)) {
                itemLv--;
            }
            item = Weapon.getInstance(Weapon.Type.Unknown, itemLv);
        } else if (kind == Item.Kind.Armor) {
            int itemLv = GameData.instance.playerData.level  / 10 + 1;
            if (itemLv > 1 && MyUtils.chance(50)) {
                itemLv--;
            }
            item = Armor.getInstance(Armor.Type.Unknown, itemLv);
        } else if (kind == Item.Kind.Potion) {
            int itemLv = GameData.instance.playerData.level  / 20 + 1;
            if (itemLv > 1 && MyUtils.chance(50)) {
                itemLv--;
            }
            item = Potion.getInstance(Potion.Type.Unknown, itemLv);
        }

        return item;
    }

    private ItemMaterial getRandomMaterial() {
        ItemMaterial.Type type = ItemMaterial.Type.Unknown;
        int targetLevel = GameData.instance.playerData.level  / 10 + 1;
        if (targetLevel > 1 && MyUtils.chance(50)) {
            targetLevel--;
        }
        // Material type codes are 100, 200 or 300 plus (level - 1), so subKind 1 at level 3 gives
        // 202.
        int subKind = MyUtils.randomInt(3);
        if (subKind == 0) {
            type = (ItemMaterial.Type)(100 + (targetLevel - 1));
        } else if (subKind == 1) {
            type = (ItemMaterial.Type)(200 + (targetLevel - 1));
        } else if (subKind == 2) {
            type = (ItemMaterial.Type)(300 + (targetLevel - 1));
        }

        ItemMaterial material = ItemMaterial.getInstance(type);
        // The object is hidden because it exists only to be inspected. init() destroys it
        // afterwards.
        material.gameObject.SetActive(false);
        return material;
    }

    /// <summary>
    /// Returns null after logging a warning when the job's target fields are still unset. For
    /// OrderItems, that means the kind, the type and the level must all be non-zero.
    /// </summary>
    public GameObject createTargetImage(float size = 80.0f) {
        GameObject imageObj = null;
        switch(type) {
            case Type.OrderItems:
            {
                if (targetItemKind != Item.Kind.Unknown && targetItemType != 0 && targetItemLv != 0) {
                    Sprite sprite = Item.getSpriteByTypeAndLevel(targetItemKind, targetItemType, targetItemLv);
                    imageObj = MyUtils.createImageGameObject(sprite);
                    imageObj.SetSize(new Vector2(size, size));
                    return imageObj;
                } else {
                    logWarning("targetItemKind is unknown or type is zero, or item level is zero!");
                }
            }
            break;

            case Type.CollectMaterials:
            {
                if (targetMaterialType != ItemMaterial.Type.Unknown) {
                    Sprite sprite = ItemMaterial.getSpriteByType(targetMaterialType);
                    imageObj = MyUtils.createImageGameObject(sprite);
                    imageObj.SetSize(new Vector2(size, size));
                    return imageObj;
                } else {
                    logWarning("targetMaterialType is unknown!");
                }
            }
            break;

            case Type.HuntHumen:
            {
                if (targetEnemyType != Monster.Type.Unknown) {
                    imageObj = Monster.createImageObjByType(targetEnemyType, 1, Color.white, size);
                    return imageObj;
                } else {
                    logWarning("targetEnemyType is unknown!");
                }
            }
            break;
        }

        return imageObj;
    }

    /// <summary>
    /// Returns null when the type is Unknown or its target fields are unset.
    /// </summary>
    public string getTargetName() {
        string name = null;
        switch(type) {
            case Type.OrderItems:
            {
                if (targetItemKind != Item.Kind.Unknown && targetItemType != 0 && targetItemLv != 0) {
                    switch (targetItemKind) {
                        case Item.Kind.Weapon:
                            name = Weapon.getDefaultNameByType((Weapon.Type)targetItemType);
                            break;
                            
                        case Item.Kind.Armor:
                            name = Armor.getDefaultNameByType((Armor.Type)targetItemType);
                            break;
                            
                        case Item.Kind.Potion:
                            name = Potion.getDefaultNameByType((Potion.Type)targetItemType);
                            break;
                    }
                }
            }
            break;
            
            case Type.CollectMaterials:
            {
                if (targetMaterialType != ItemMaterial.Type.Unknown) {
                    name = ItemMaterial.getNameByType(targetMaterialType);
                }
            }
            break;
            
            case Type.HuntHumen:
            {
                if (targetEnemyType != Monster.Type.Unknown) {
                    name = Monster.getDefaultName(targetEnemyType);
                }
            }
            break;
        }

        return name;
    }
    
    /// <summary>
    /// All of kind, type, level and quality must match, and a finished job rejects further items so
    /// extra deliveries are not counted. The other isMatched* methods follow the same rule.
    /// </summary>
    public bool isMatchedItem(Item item) {
        if (type == Type.OrderItems && item != null) {
            int itemType = Item.getType(item);
            if (item.kind == targetItemKind && itemType == targetItemType && item.level == targetItemLv && item.quality == targetQuality) {
                return !isFinished();
            }
        }
        return false;
    }

    public bool isMatchedMaterial(ItemMaterial.Type matType) {
        if (type == Type.CollectMaterials && matType == targetMaterialType) {
            return !isFinished();
        }
        return false;
    }

    public bool isMatchedEnemy(Monster enemy) {
        if (type == Type.HuntHumen && enemy != null && enemy.type == targetEnemyType) {
            return !isFinished();
        }
        return false;
    }

    public bool isFinished() {
        return finishedNumber >= targetNumber;
    }

    public int getLackedNumber() {
        int n = targetNumber - finishedNumber;
        if (n < 0) {
            n = 0;
        }
        return n;
    }

    /// <summary>
    /// The ratio is clamped to 0..1 for progress display, so 3 of 8 gives 0.375.
    /// </summary>
    public float getFinishPercent() {
        float percent = (float)finishedNumber / (float)targetNumber;
        percent = Mathf.Max(0f, percent);
        percent = Mathf.Min(1f, percent);
        return percent;
    }

    /// <summary>
    /// Progress is capped at the target: with a target of 10, 8 done and 5 added, the count becomes
    /// 10. A call on a finished job adds nothing and returns false.
    /// </summary>
    public bool increaseFinishedNumber(int number = 1) {
        if (!isFinished()) {
            finishedNumber += number;
            if (finishedNumber > targetNumber) {
                finishedNumber = targetNumber;
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Pays out only when the count is reached. It also removes this job from GameData's accepted
    /// list, so the caller should not keep using it as active.
    /// </summary>
    public bool finish() {
        bool ret = false;
        if (isFinished()) {
            ret = true;
            GameData.instance.increaseMoney(money);
            GameData.instance.increaseGem(gems);
            GameData.instance.removeAcceptedJob(this);
        }
        return ret;
    }

    /// <summary>
    /// guid is not written here and parseJSON does not read it, so a job loaded into a new instance
    /// has a null guid until generateGUID() is called.
    /// </summary>
    public override JsonData toJSON() {
        JsonData jsData = new JsonData();    
        jsData["type"] = new JsonData((int)type);
        jsData["characterType"] = new JsonData((int)characterType);
        jsData["characterStyle"] = new JsonData(characterStyle);
        jsData["remainTime"] = new JsonData(remainTime);

        jsData["money"] = new JsonData(money);
        jsData["gems"] = new JsonData(gems);
        jsData["targetNumber"] = new JsonData(targetNumber);

        jsData["targetItemKind"] = new JsonData((int)targetItemKind);
        jsData["targetItemType"] = new JsonData(targetItemType);
        jsData["targetItemLv"] = new JsonData(targetItemLv);
        jsData["targetQuality"] = new JsonData((int)targetQuality);

        jsData["targetMaterialType"] = new JsonData((int)targetMaterialType);

        jsData["targetEnemyType"] = new JsonData((int)targetEnemyType);

        jsData["finishedNumber"] = new JsonData(finishedNumber);

        return jsData;
    }

    /// <summary>
    /// A missing key throws, gets logged, and returns false. Fields read before that key keep their
    /// new values.
    /// </summary>
    public override bool parseJSON(JsonData jsonData) {
        try {
            IDictionary<string, JsonData> dict = jsonData.AsObject;
            this.type = (Type)(dict["type"].AsInt);

            this.characterType = (Monster.Type)(dict["characterType"].AsInt);
            this.characterStyle = dict["characterStyle"].AsInt;
            this.remainTime = dict["remainTime"].AsInt;

            this.money = dict["money"].AsInt;
            this.gems = dict["gems"].AsInt;
            this.targetNumber = dict["targetNumber"].AsInt;

            this.targetItemKind = (Item.Kind)(dict["targetItemKind"].AsInt);
            this.targetItemType = dict["targetItemType"].AsInt;
            this.targetItemLv = dict["targetItemLv"].AsInt;
            this.targetQuality = (Item.Quality)(dict["targetQuality"].AsInt);
            
            this.targetMaterialType = (ItemMaterial.Type)(dict["targetMaterialType"].AsInt);
            
            this.targetEnemyType = (Monster.Type)(dict["targetEnemyType"].AsInt);
            
            this.finishedNumber = dict["finishedNumber"].AsInt;
            
            return true;
        } catch (Exception e) {
            MyUtils.logError("get exception: " + e);
        }

        return false;
    }

}
