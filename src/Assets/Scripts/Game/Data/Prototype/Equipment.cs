/*
 * Describes one piece of shop equipment: its type and level, the prototype fields loaded from game
 * data, and its own placement and save state. getInstance sets the type and level, and then init
 * pulls prototype data for that type from GameManager through loadPrototypeData and a GUID is
 * assigned, so the type must be set before loading. Price, selling factor, required level and the
 * localized name and description are computed from the type, the level and the prototype fields. A
 * material timer lets equipment yield materials every four hours, up to a cap. toJSON and
 * parseJSON save and restore the per-instance state, but not the prototype fields.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

public class Equipment : MyJsonObject {

    /// <summary>
    /// toJSON saves these values as ints, so existing numbers must not change; isDecoration relies
    /// on the decoration values 9000 to 9004 being contiguous.
    /// </summary>
    public enum Type {
        Unknown				= 0,
        WeaponRack			= 1,
        ArmorRack			= 2,
        PotionRack			= 3,
        CheckoutCounter		= 4,
        Decomposer			= 5,
        Repairer			= 6,
        Enchanter			= 7,
        TrainingStation		= 8,
        Upgrader			= 9,
        Bookcase			= 10,
        Transformer			= 11,
        Duplicator			= 12,
        VendingMachine		= 13,
        AdvanceRepairer		= 14,
        OperatingTable		= 15,
        MaterialExchanger	= 16,
        WeaponTrainingRoom	= 17,
        ReincarnationPlatform = 18,
        Trashcan			= 19,
        Chest				= 20,

        // virtual Equipment
        Decoration_Vase		= 9000,
        Decoration_Sculpture= 9001,
        Decoration_Light	= 9002,
        Decoration_Painting	= 9003,
        Decoration_Carpet	= 9004,

        CustomizeMachine	= 10000,
    }

    public enum TargetType {
        All = 0,
        Vip = 1,
        Normal = 2,
    }

    /// <summary>
    /// getAllAvailableEquipments iterates types 1 through TOTAL_TYPE, so it covers WeaponRack
    /// through Chest and none of the decoration or CustomizeMachine values.
    /// </summary>
    public const int TOTAL_TYPE = 20;
    public const int TOTAL_RACK_TYPE = 4;
    public const int TOTAL_DECORATION_TYPE = 5;

    /// <summary>
    /// getSellingFactor adds this once per level above 1: level 3 gives 1 + 2 × 0.1 = 1.2.
    /// </summary>
    public const float CHECKOUT_COUNTER_SELLING_FACTOR_PER_LEVEL = 0.1f;

    /// <summary>
    /// This is 14400 seconds; getGeneratedMaterialCount yields one material per full interval, up
    /// to MAX_GENERATE_MATERIAL_COUNT.
    /// </summary>
    public const int GENERATE_MATERIAL_INTERVAL = 4 * 60 * 60; // 4hr
    public const int MAX_GENERATE_MATERIAL_COUNT = 3;

    public const int TRAINING_SUCCESS_CHANCE = 50;
    public const float TRAINING_EXP_MIN_PRECENT = 0.03f;
    public const float TRAINING_EXP_MAX_PRECENT = 0.07f;
    public const float TRAINING_WEAPON_MIN_PRECENT = 0.005f;
    public const float TRAINING_WEAPON_MAX_PRECENT = 0.01f;

    public const int MATERIAL_EXCHANGER_REQ_COUNT = 3;


    public string guid;

    public Type type;
    /// <summary>
    /// Price, required level and selling factor use level-1, while the sprite name and several
    /// string keys use the level number itself.
    /// </summary>
    public int level = 1;
    public int income;
    public int visitCount;

    public string filename;
    public int maxLevel;
    public int priceBase;
    /// <summary>
    /// These defaults stay in effect only if loadPrototypeData fails before it reaches the matching
    /// key.
    /// </summary>
    public int priceFactor = 10;
    public int priority;
    public int occupyRow;
    public int occupyCol;
    public int reqLevel = 99;
    public int reqLvGap = 20;
    public TargetType targetType;
    public Item.Quality acceptableItemQuality = Item.Quality.Normal;

    public float x;
    public float y;
    public bool bFlipX;
    public bool bStashed;
    /// <summary>
    /// Holds guids only, not Monster references; addBlacklist does not check for duplicates, and
    /// removeBlacklist drops one matching entry.
    /// </summary>
    public List<string> blacklistMonsterGuids = new List<string>(); // guid
    public ItemMaterial.Type chosenMaterialType;
    /// <summary>
    /// Start of the current material-generation interval; getGeneratedMaterialCount moves it
    /// forward as materials are counted.
    /// </summary>
    public DateTime lastGenerateMaterialTime = MyUtils.getNowDate();

    /// <summary>
    /// toJSON does not write this field, so it is not saved.
    /// </summary>
    public EquipmentSprite presentedSpriteObj;

    // factory
    public static Equipment getInstance(Type aType, int aLevel = 1) {

        Equipment instance	= new Equipment();
        instance.type		= aType;
        instance.level		= aLevel;

        // The type must already be set here, because init looks up the prototype data by type.
        instance._init();

        return instance;
    }

    public override string ToString() {
        return "[Equipment: " + type + "] filename: " + filename + ", level: " + level + ", priority: " + priority + ", visitCount: " + visitCount + ", income: " + income + ", bStashed: " + bStashed + ", (x, y) = (" + x + ", " + y + "), guid: " + guid;
    }

    /// <summary>
    /// Creates a GUID of 32 hex digits without dashes, and only when none is set, so a guid
    /// restored by parseJSON or assigned earlier is kept.
    /// </summary>
    public string generateGUID() {
        if(guid == null) {
            guid = Guid.NewGuid().ToString("N");
        }
        return guid;
    }


    /// <summary>
    /// Loads the prototype data, then assigns a GUID; a new instance has a null guid, so every
    /// instance made by the factory gets a fresh one.
    /// </summary>
    protected virtual void _init() {
        this.init();

        this.generateGUID();
    }

    /// <summary>
    /// If the lookup returns null, indexing it inside loadPrototypeData throws; the exception is
    /// caught and logged there, and the defaults stay.
    /// </summary>
    public virtual void init() {
        JsonData jsonobj = Singleton<GameManager>.Instance.getEquipmentBasicData(type);
        this.loadPrototypeData(jsonobj);
    }

    /// <summary>
    /// Clears the chosen material and restarts the material timer from now.
    /// </summary>
    public virtual void reset() {
        this.chosenMaterialType = ItemMaterial.Type.Unknown;
        this.lastGenerateMaterialTime = MyUtils.getNowDate();
    }

    /// <summary>
    /// Builds through getInstance, so the copy reloads its prototype data and receives its own new
    /// guid. Only position, target type and accepted quality are carried over; income, visit count,
    /// flip, stash state and blacklist keep their defaults.
    /// </summary>
    public virtual Equipment copy() {
        Equipment newObj = Equipment.getInstance(this.type, this.level);
        newObj.x = this.x;
        newObj.y = this.y;
        newObj.targetType = this.targetType;
        newObj.acceptableItemQuality = this.acceptableItemQuality;
        return newObj;
    }

    public bool isRack() {
        return isRack(this.type);
    }

    public bool isDecoration() {
        return isDecoration(this.type);
    }

    public bool isChest() {
        return (this.type == Type.Chest);
    }

    public bool isVendingMachine() {
        return (this.type == Type.VendingMachine);
    }

    /// <summary>
    /// Counts Chest and VendingMachine as racks, alongside the three item racks.
    /// </summary>
    public static bool isRack(Type aType) {
        if(aType == Type.WeaponRack ||
           aType == Type.ArmorRack ||
           aType == Type.PotionRack ||
           aType == Type.Chest ||
           aType == Type.VendingMachine) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Range check over the contiguous decoration values.
    /// </summary>
    public static bool isDecoration(Type aType) {
        if(aType >= Type.Decoration_Vase &&
           aType <= Type.Decoration_Carpet) {
            return true;
        }
        return false;
    }

    public bool isSellable() {
        return isSellable(this.type);
    }

    /// <summary>
    /// Every type except CustomizeMachine can be sold.
    /// </summary>
    public static bool isSellable(Type aType) {
        return (aType != Type.CustomizeMachine);
    }

    /// <summary>
    /// For example, filename "x" at level 2 gives "x_2", and a Transformer gives "x_2_static".
    /// </summary>
    public virtual string getSpriteName() {
        string result = this.filename + "_" + this.level;
        if(this.type == Type.Transformer) {
            result += "_static";
        }
        return result;
    }

    public virtual string getPrefabName() {
        return this.filename;
    }

    /// <summary>
    /// Looks the sprite up by that name in the store_atlas sheet.
    /// </summary>
    public virtual Sprite getSprite() {
        string name = this.getSpriteName();
        return MyUtils.getSpriteFromSheet(name, "store_atlas");
    }

    public virtual string getName() {
        return getNameByTypeAndLevel(this.type, this.level);
    }

    /// <summary>
    /// Racks fill a per-level template with the localized item kind, while Chest, CheckoutCounter
    /// and the decorations use a per-level key; types with no case, such as Unknown and
    /// CustomizeMachine, return null.
    /// </summary>
    public static string getNameByTypeAndLevel(Type aType, int aLevel) {

        string result = null;

        string typeName = string.Empty;

        switch(aType) {

            case Type.WeaponRack:
                typeName = MyUtils.getString("S_WEAPON");
                result = MyUtils.getString("S_EQ_RACK_NAME_LEVEL_" + aLevel, typeName);
                break;

            case Type.ArmorRack:
                typeName = MyUtils.getString("S_ARMOR");
                result = MyUtils.getString("S_EQ_RACK_NAME_LEVEL_" + aLevel, typeName);
                break;

            case Type.PotionRack:
                typeName = MyUtils.getString("S_POTION");
                result = MyUtils.getString("S_EQ_RACK_NAME_LEVEL_" + aLevel, typeName);
                break;

            case Type.Chest:
                result = MyUtils.getString("S_EQ_CHEST_NAME_LEVEL_" + aLevel);
                break;

            case Type.CheckoutCounter:
                result = MyUtils.getString("S_EQ_CHECKOUT_COUNTER_NAME_LEVEL_" + aLevel);
                break;

            case Type.Decomposer:
            case Type.Repairer:
            case Type.Enchanter:
            case Type.Upgrader:
            case Type.Bookcase:
            case Type.Transformer:
            case Type.Duplicator:
            case Type.Trashcan:
                // The key is built from the enum name, so Decomposer gives S_EQ_DECOMPOSER_NAME,
                // and renaming one of these enum members changes the key.
                string stringId1 = "S_EQ_" + aType.ToString().ToUpper() + "_NAME";
                result = MyUtils.getString(stringId1);
                break;

            case Type.TrainingStation:
                result = MyUtils.getString("S_EQ_TRANING_STATION_NAME");
                break;

            case Type.VendingMachine:
                result = MyUtils.getString("S_EQ_VENDING_MACHINE_NAME");
                break;

            case Type.AdvanceRepairer:
                result = MyUtils.getString("S_EQ_ADVANCE_REPAIRER_NAME");
                break;

            case Type.OperatingTable:
                result = MyUtils.getString("S_EQ_OPERATING_TABLE_NAME");
                break;

            case Type.MaterialExchanger:
                result = MyUtils.getString("S_EQ_MATERIAL_EXCHANGER_NAME");
                break;

            case Type.WeaponTrainingRoom:
                result = MyUtils.getString("S_EQ_WEAPON_TRAINING_ROOM_NAME");
                break;

            case Type.ReincarnationPlatform:
                result = MyUtils.getString("S_EQ_REINCARNATION_PLATFORM_NAME");
                break;

                // decoration
            case Type.Decoration_Vase:
                result = MyUtils.getString("S_DE_VASE_NAME_" + aLevel);
                break;
            case Type.Decoration_Painting:
                result = MyUtils.getString("S_DE_PAINTING_NAME_" + aLevel);
                break;
            case Type.Decoration_Sculpture:
                result = MyUtils.getString("S_DE_SCULPTURE_NAME_" + aLevel);
                break;
            case Type.Decoration_Light:
                result = MyUtils.getString("S_DE_LIGHT_NAME_" + aLevel);
                break;
            case Type.Decoration_Carpet:
                result = MyUtils.getString("S_DE_CARPET_NAME_" + aLevel);
                break;
        }

        return result;
    }

    /// <summary>
    /// Racks and VendingMachine return null, and so do types without a case.
    /// </summary>
    public virtual string getDesc() {
        string result = null;

        switch(this.type) {
            case Type.WeaponRack:
            case Type.ArmorRack:
            case Type.PotionRack:
            case Type.VendingMachine:
                break;

            case Type.CheckoutCounter:
                float sellingFactor = this.getSellingFactor();
                // Shows the selling factor as a whole percentage: level 3 gives 1.2, which is
                // shown as 120.
                result = MyUtils.getString("S_EQ_CHECKOUT_COUNTER_DESC", (sellingFactor*100).ToString("F0"));
                break;

            case Type.Decomposer:
            case Type.Repairer:
            case Type.Enchanter:
            case Type.Upgrader:
            case Type.Transformer:
            case Type.Trashcan:
                // Built from the enum name the same way as in getNameByTypeAndLevel, for example
                // S_EQ_REPAIRER_DESC.
                string stringId1 = "S_EQ_" + this.type.ToString().ToUpper() + "_DESC";
                result = MyUtils.getString(stringId1);
                break;

            case Type.Duplicator:
                int expDown = 4;
                result = MyUtils.getString("S_EQ_DUPLICATOR_DESC", expDown);
                break;

            case Type.TrainingStation:
                // Fixed whole-percent values for the text; they equal TRAINING_EXP_MIN_PRECENT and
                // TRAINING_EXP_MAX_PRECENT times 100.
                int minExp = 3;
                int maxExp = 7;
                result = MyUtils.getString("S_EQ_TRANING_STATION_DESC", TRAINING_SUCCESS_CHANCE, minExp, maxExp);
                break;
                
            case Type.Bookcase:
                result = MyUtils.getString("S_EQ_BOOKCASE_DESC", TRAINING_SUCCESS_CHANCE);
                break;
                
            case Type.AdvanceRepairer:
                result = MyUtils.getString("S_EQ_ADVANCE_REPAIRER_DESC");
                break;
                
            case Type.OperatingTable:
                result = MyUtils.getString("S_EQ_OPERATING_TABLE_DESC");
                break;
                
            case Type.MaterialExchanger:
                result = MyUtils.getString("S_EQ_MATERIAL_EXCHANGER_DESC", MATERIAL_EXCHANGER_REQ_COUNT);
                break;
                
            case Type.WeaponTrainingRoom:
                float toChance = 0.5f;
                float toMaxLevel = 1.0f;
                result = MyUtils.getString("S_EQ_WEAPON_TRAINING_ROOM_DESC", TRAINING_SUCCESS_CHANCE, toChance.ToString("F1"), toMaxLevel.ToString("F0"));
                break;
                
            case Type.ReincarnationPlatform:
                result = MyUtils.getString("S_EQ_REINCARNATION_PLATFORM_DESC");
                break;

        }
        
        return result;
    }

    /// <summary>
    /// Only CheckoutCounter scales with level; every other type returns 1.
    /// </summary>
    public float getSellingFactor() {
        if(this.type == Type.CheckoutCounter) {
            float result = 1 + (this.level-1) * CHECKOUT_COUNTER_SELLING_FACTOR_PER_LEVEL;
            return result;
        }
        return 1;
    }

    /// <summary>
    /// The price is priceBase × priceFactor^(level−1), rounded: base 100 with factor 10 at level 3
    /// gives 100 × 100 = 10000, and level 1 always costs priceBase.
    /// </summary>
    public virtual int getPrice() {
        float factor = Mathf.Pow(this.priceFactor, this.level-1);
        return Mathf.RoundToInt(this.priceBase * factor);
    }

    /// <summary>
    /// A quarter of the buy price, truncated by integer division: a price of 10003 sells for 2500.
    /// </summary>
    public int getSellingPrice() {
        int buyingPrice = this.getPrice();
        return buyingPrice/4;
    }

    /// <summary>
    /// The vector's x holds the column count and its y holds the row count.
    /// </summary>
    public Vector2 getOccupiedRowCol() {
        return new Vector2(this.occupyCol, this.occupyRow);
    }

    /// <summary>
    /// Number of footprint cells, columns × rows; for example 2 × 3 = 6.
    /// </summary>
    public int getOccupiedCount() {
        Vector2 v = this.getOccupiedRowCol();
        return (int)(v.x * v.y);
    }

    /// <summary>
    /// A value of zero or more advances the timer by that many seconds, which keeps any leftover
    /// partial interval; a negative value restarts it from now.
    /// </summary>
    public void resetGenerateMaterialTime(int seconds) {
        if(seconds >= 0) {
            TimeSpan ts = TimeSpan.FromSeconds(seconds);
            this.lastGenerateMaterialTime = this.lastGenerateMaterialTime.Add(ts);
        } else {
            this.lastGenerateMaterialTime = MyUtils.getNowDate();
        }
    }

    public int getElapsedSecondsFromLastGenerateMaterialTime() {
        return MyUtils.getElapsedSeconds(this.lastGenerateMaterialTime);
    }

    /// <summary>
    /// Counting uses up the result by moving the timer forward, so a second call right after
    /// returns 0 until another interval passes. With 9 hours elapsed, 32400/14400 = 2 and the timer
    /// advances 8 hours, keeping the remaining hour. With 20 hours, the count of 5 is capped to 3
    /// and the timer restarts from now, which drops the surplus.
    /// </summary>
    public int getGeneratedMaterialCount() {

        // When GameData reports a system time error, the timer restarts and nothing is produced.
        if(GameData.instance.isSystemTimeError()) {
            resetGenerateMaterialTime(-1);
            return 0;
        }

        int count = 0;

        int elaspedSeconds = getElapsedSecondsFromLastGenerateMaterialTime();
        count = elaspedSeconds/GENERATE_MATERIAL_INTERVAL;

        // if over max, reset
        if(count > MAX_GENERATE_MATERIAL_COUNT) {
            count = MAX_GENERATE_MATERIAL_COUNT;
            resetGenerateMaterialTime(-1);
        } else {
            int generatedSeconds = count * GENERATE_MATERIAL_INTERVAL;
            resetGenerateMaterialTime(generatedSeconds);
        }
        
        return count;
    }

    /// <summary>
    /// reqLevel plus reqLvGap for each level above 1: reqLevel 5 with a gap of 20 at level 3 gives
    /// 45.
    /// </summary>
    public int getRequiredLevel() {
        return (this.reqLevel + (this.level-1)*this.reqLvGap);
    }

    /// <summary>
    /// Creates one instance per type and level: three levels each for the three item racks and
    /// CheckoutCounter, four for Chest and one for each other type. That makes 31 instances in all,
    /// each loading its prototype and getting a new guid.
    /// </summary>
    public static List<Equipment> getAllAvailableEquipments() {

        List<Equipment> ary = new List<Equipment>();

        for(int i=0; i<TOTAL_TYPE; i++) {
            Type aType = (Equipment.Type)(1+i);

            // find out max level
            int maxLevel = 1;
            if(aType == Type.WeaponRack ||
                      aType == Type.ArmorRack ||
                      aType == Type.PotionRack ||
                      aType == Type.CheckoutCounter) {
                maxLevel = 3;
            } else if(aType == Type.Chest) {
                maxLevel = 4;
            }

            for(int j=0; j<maxLevel; j++) {
                int aLevel = 1 + j;
                
                Equipment equipment = Equipment.getInstance(aType, aLevel);
                ary.Add(equipment);
            }
        }

        return ary;
    }

    /// <summary>
    /// Counts type and level pairs whose required level the player has reached but that GameData
    /// has not marked as viewed; it rebuilds the full list on every call.
    /// </summary>
    public static int getUnviewedTypeCount() {

        int count = 0;

        List<Equipment> ary = Equipment.getAllAvailableEquipments();
        foreach(Equipment equipment in ary) {
            int playerLv = GameData.instance.playerData.level;
            int reqEquipmentLv = equipment.getRequiredLevel();
            if(playerLv >= reqEquipmentLv && !GameData.instance.isEquipmentTypeViewed(equipment.type, equipment.level)) {
                count++;
            }
        }

        return count;
    }

    public bool isAbleToBeWaited() {
        return isAbleToBeWaited(this.type);
    }

    public static bool isAbleToBeWaited(Type aType) {
        return (aType == Type.CheckoutCounter ||
                aType == Type.Enchanter ||
                aType == Type.Repairer ||
                aType == Type.Upgrader ||
                aType == Type.AdvanceRepairer);
    }

    public bool isAbleToBeOccupied() {
        return isAbleToBeOccupied(this.type);
    }

    public static bool isAbleToBeOccupied(Type aType) {
        return (aType == Type.Enchanter ||
                aType == Type.Repairer ||
                aType == Type.Upgrader ||
                aType == Type.TrainingStation ||
                aType == Type.WeaponTrainingRoom ||
                aType == Type.Bookcase ||
                aType == Type.AdvanceRepairer);
    }

    public bool isAbleToBeOperated() {
        return isAbleToBeOperated(this.type);
    }

    public static bool isAbleToBeOperated(Type aType) {
        return (aType == Type.TrainingStation ||
                aType == Type.WeaponTrainingRoom ||
                aType == Type.Bookcase);
    }

    public bool isAbleToBeVisited() {
        return isAbleToBeVisited(this.type);
    }

    public static bool isAbleToBeVisited(Type aType) {
        return (aType == Type.WeaponRack ||
                aType == Type.ArmorRack  ||
                aType == Type.PotionRack ||
                aType == Type.CheckoutCounter ||
                aType == Type.Repairer ||
                aType == Type.Enchanter ||
                aType == Type.TrainingStation ||
                aType == Type.WeaponTrainingRoom ||
                aType == Type.Upgrader ||
                aType == Type.Bookcase ||
                aType == Type.VendingMachine ||
                aType == Type.AdvanceRepairer);
    }

    // vip version only
    public bool isReqFullVersion() {
        return isReqFullVersion(this.type);
    }

    // vip version only
    public static bool isReqFullVersion(Type aType) {
        return (aType == Type.OperatingTable ||
                aType == Type.ReincarnationPlatform);

    }

    /// <summary>
    /// Reads max_level straight from the prototype data without creating an instance, and returns 0
    /// when the type has no data.
    /// </summary>
    public static int getMaxLevelByType(Type type) {
        JsonData jsonobj = Singleton<GameManager>.Instance.getEquipmentBasicData(type);
        if(jsonobj != null) {
            return jsonobj["max_level"].AsInt;
        }
        return 0;
    }



    public bool isContainBlacklist(Monster m) {
        return this.blacklistMonsterGuids.Contains(m.guid);
    }

    public void addBlacklist(Monster m) {
        this.blacklistMonsterGuids.Add(m.guid);
    }

    public void removeBlacklist(Monster m) {
        this.blacklistMonsterGuids.Remove(m.guid);
    }

    /// <summary>
    /// A null or empty list leaves the current blacklist unchanged rather than clearing it.
    /// </summary>
    public void setBlacklist(List<Monster> monsterList) {
        if(monsterList != null && monsterList.Count > 0) {
            this.blacklistMonsterGuids.Clear();

            foreach(Monster monster in monsterList) {
                this.blacklistMonsterGuids.Add(monster.guid);
            }
        }
    }

    /// <summary>
    /// Fields are assigned in order, so a missing key or null data is logged and returns false, and
    /// the fields after the failing one keep their previous values.
    /// </summary>
    public virtual bool loadPrototypeData(JsonData jsonobj) {
        try {
            this.filename		= jsonobj["filename"].AsString;
            this.maxLevel		= jsonobj["max_level"].AsInt;
            this.priceBase		= jsonobj["price_base"].AsInt;
            this.priceFactor	= jsonobj["price_factor"].AsInt;
            this.priority		= jsonobj["priority"].AsInt;
            this.occupyRow		= jsonobj["occupy_row"].AsInt;
            this.occupyCol		= jsonobj["occupy_col"].AsInt;
            this.reqLevel		= jsonobj["req_level"].AsInt;
            this.reqLvGap		= jsonobj["req_lv_gap"].AsInt;

            return true;
        } catch(System.Exception e) {
            MyUtils.logError("get exception: " + e);
        }
        
        return false;
    }

    /// <summary>
    /// Writes only per-instance state; prototype fields such as filename and prices are not
    /// written, because they come from loadPrototypeData.
    /// </summary>
    public override JsonData toJSON() {
        JsonData jsonObj				= new JsonData();
        jsonObj["guid"]	= new JsonData(this.guid);
        jsonObj["type"]	= new JsonData((int)this.type);
        jsonObj["level"]	= new JsonData(this.level);
        jsonObj["income"]	= new JsonData(this.income);
        jsonObj["visitCount"]	= new JsonData(this.visitCount);
        jsonObj["x"]		= new JsonData(this.x);
        jsonObj["y"]		= new JsonData(this.y);
        jsonObj["bFlipX"]= new JsonData(this.bFlipX);
        jsonObj["bStashed"]= new JsonData(this.bStashed);
        jsonObj["chosenMaterialType"]= new JsonData((int)this.chosenMaterialType);
        // Stored as a timestamp string, which parseJSON reads back with the yyyy-MM-dd HH:mm:ss
        // format.
        jsonObj["lastGenerateMaterialTime"]= new JsonData(MyUtils.getTimestamp(this.lastGenerateMaterialTime));
        jsonObj["targetType"]= new JsonData((int)this.targetType);
        jsonObj["acceptableItemQuality"]= new JsonData((int)this.acceptableItemQuality);

        jsonObj["blacklistMonsterGuids"] = List2JsonArray<string>(this.blacklistMonsterGuids);
        return jsonObj;
    }
    
    /// <summary>
    /// bFlipX, targetType, acceptableItemQuality and blacklistMonsterGuids are optional and keep
    /// their current values when absent. Every other key is required; a missing one is logged and
    /// returns false, with the earlier fields already overwritten. Prototype fields are not touched
    /// here.
    /// </summary>
    public override bool parseJSON(JsonData jsonData) {
        try {
            IDictionary<string, JsonData> jsonDict = jsonData.AsObject;
            this.guid					= jsonDict["guid"].AsString;
            this.type					= (Type)jsonDict["type"].AsInt;
            this.level					= jsonDict["level"].AsInt;
            this.income					= jsonDict["income"].AsInt;
            this.visitCount				= jsonDict["visitCount"].AsInt;
            this.x						= jsonDict["x"].AsFloat;
            this.y						= jsonDict["y"].AsFloat;
            if(jsonDict.ContainsKey("bFlipX")) {
                this.bFlipX                 = jsonDict["bFlipX"].AsBool;
            }
            this.bStashed               = jsonDict["bStashed"].AsBool;

            this.chosenMaterialType     = (ItemMaterial.Type)jsonDict["chosenMaterialType"].AsInt;
            this.lastGenerateMaterialTime   = MyUtils.parseTimestamp(jsonDict["lastGenerateMaterialTime"].ToString(), "yyyy-MM-dd HH:mm:ss");

            if(jsonDict.ContainsKey("targetType")) {
                this.targetType              = (TargetType)jsonDict["targetType"].AsInt;
            }
            if(jsonDict.ContainsKey("acceptableItemQuality")) {
                this.acceptableItemQuality   = (Item.Quality)jsonDict["acceptableItemQuality"].AsInt;
            }

            if(jsonDict.ContainsKey("blacklistMonsterGuids")) {
                // Replaces the list rather than merging into it.
                this.blacklistMonsterGuids = JsonArray2StringList(jsonDict["blacklistMonsterGuids"]);
            }

            return true;
        } catch(System.Exception e) {
            MyUtils.logError("get exception: " + e);
        }
        
        return false;
    }
}
