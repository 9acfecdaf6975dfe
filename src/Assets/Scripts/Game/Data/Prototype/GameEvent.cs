/*
 * Models a timed game event whose type falls into numeric ranges: competitions (101 to 104), a
 * notification (9001) and downloads (between 80000 and 82000). getInstance sets the type, and then
 * init sets the gem reward, picks a character type if none is set, and ends the event twelve hours
 * from now. Message and description texts are looked up by keys built from the numeric type.
 * toJSON and parseJSON save and restore the type, character, end time, money and gems.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class GameEvent : MyJsonObject {

    /// <summary>
    /// The range checks below depend on these numbers: each category ends at an exclusive _End
    /// value, so new members must sit inside their range.
    /// </summary>
    public enum Type {
        Unknown                 = 0,

        SP_CompetitonWeapon     = 101,
        SP_CompetitonArmor      = 102,
        SP_CompetitonPotion     = 103,
        SP_CompetitonFight      = 104,
        SP_End                  = 105,

        Notify_LearnItemAttr    = 9001,
        Notify_End              = 9002,

        DL_Begin                = 80000,
        DL_Legiondary           = 80001,
        DL_End                  = 82000,
    }

    public const int TOTAL_ORDER_TYPE       = 2;
    public const int TOTAL_COMPETITION_TYPE = 4;
    

    public const int DEFAULT_REWARD_GEM     = 1;

    private const float REWARD_FACTOR      = 1.5f;
    /// <summary>
    /// 43200 seconds; init sets endTime this far past the current time.
    /// </summary>
    private const int DURATION             = 12 * 60 * 60; // 12hr


    public Type type;
    public DateTime endTime = MyUtils.getNowDate();
    public int money;

    public int gems = DEFAULT_REWARD_GEM;

    // for unlock monster condition
    public Monster.Type characterType;
    public ItemAttr.Type targetItemAttrType;

    public string targetURL;


    // factory
    public static GameEvent getInstance(Type aType) {
        
        GameEvent instance  = new GameEvent();
        instance.type       = aType;
        
        instance.init();

        return instance;
    }


    public override string ToString() {
        return "[GameEvent: " + this.type + "], "
        + "endTime: " + MyUtils.getTimestamp(this.endTime) + ", "
        + "characterType: " + this.characterType;
    }

    /// <summary>
    /// Offsets from 101, the first competition value, by a random int bounded by
    /// TOTAL_COMPETITION_TYPE, so that bound must match the four competition members.
    /// </summary>
    public static Type getRandomCompetitionType() {
        return (Type)(101 + MyUtils.randomInt(TOTAL_COMPETITION_TYPE));
    }

    public bool isCompetition() {
        return isCompetition(this.type);
    }

    public static bool isCompetition(Type aType) {
        return (aType >= Type.SP_CompetitonWeapon && aType < Type.SP_End);
    }

    public bool isNotify() {
        return isNotify(this.type);
    }
    
    public static bool isNotify(Type aType) {
        return (aType >= Type.Notify_LearnItemAttr && aType < Type.Notify_End);
    }

    public bool isLearnSomething() {
        return isLearnSomething(this.type);
    }

    public static bool isLearnSomething(Type aType) {
        return (aType == Type.Notify_LearnItemAttr);
    }

    public bool isDownload() {
        return isDownload(this.type);
    }
    
    public static bool isDownload(Type aType) {
        // Both bounds are exclusive, so DL_Begin itself is not a download.
        return (aType > Type.DL_Begin && aType < Type.DL_End);
    }

    /// <summary>
    /// Adds one gem when GameManager.isPlatformSteam is true; this runs only from getInstance, so
    /// events restored by parseJSON keep their saved gems.
    /// </summary>
    private void init() {
        if(GameManager.isPlatformSteam()) {
            this.gems++;
        }
        if(this.characterType == Monster.Type.Unknown) {
            this.characterType = Monster.getRandomUnlockedMonsterType();
        }

        DateTime now = MyUtils.getNowDate();
        TimeSpan ts = TimeSpan.FromSeconds(DURATION);
        this.endTime = now.Add(ts);
    }

    /// <summary>
    /// Only DL_Legiondary has a name; other types return null.
    /// </summary>
    public String getGameName() {
        string result = null;

        switch(this.type) {
            case Type.DL_Legiondary:
                result = MyUtils.getString("S_EVENT_DOWNLOAD_LEGIONDARY");
                break;
        }

        return result;
    }

    /// <summary>
    /// For DL_Legiondary the link is chosen by device platform; other types return null.
    /// </summary>
    public String getDownloadUrl() {
        string result = null;
        
        switch(this.type) {
            case Type.DL_Legiondary:
                if(MyUtils.isIOS()) {
                    result = "https://itunes.apple.com/tw/app/id791092878";
                } else {
                    result = "https://play.google.com/store/apps/details?id=com.example.legion";
                }
                break;
        }

        return result;
    }

    public string getMessage() {
        
        string result = null;

        // For example, type 101 gives S_EVENT_101.
        string stringId = "S_EVENT_" + ((int)this.type);

        if(this.isCompetition()) {
            result = MyUtils.getString(stringId);
        } else if(this.type == Type.Notify_LearnItemAttr) {
            result = MyUtils.getString(stringId);
        } else if(isDownload(type)) {
            // Downloads use a fixed key, filled with the game name and a fixed second argument.
            result = MyUtils.getString("S_EVENT_80001", this.getGameName(), "哥布林萬歲");
        }

        return result;
    }

    public string getDescription() {
        
        string result = null;
        
        // For example, Notify_LearnItemAttr gives S_EVENT_DESC_9001, which is filled with the
        // attribute's name.
        string stringId = "S_EVENT_DESC_" + ((int)this.type);
        
        if(this.isCompetition()) {
            result = MyUtils.getString(stringId);
        } else if(this.type == Type.Notify_LearnItemAttr) {
            string itemAttrName = ItemAttr.getName(this.targetItemAttrType, true);
            result = MyUtils.getString(stringId, itemAttrName);
        } else if(isDownload(type)) {
        }
        
        return result;
    }

    private Item getRandomItem() {

        Item item = null;

        // Casts randomInt(3)+1 to a kind; a value that matches none of the three branches leaves
        // item null.
        Item.Kind kind = (Item.Kind)((int)MyUtils.randomInt(3)+1);
        if(kind == Item.Kind.Weapon) {
            // Player level 25 gives 25/10 + 1 = 3, which is lowered to 2 half the time; a level of
            // 1 is never lowered.
            int wLevel = GameData.instance.playerData.level / 10 + 1;
            if(wLevel > 1 && MyUtils.chance(50)) wLevel--; // -1
            item = Weapon.getInstance(Weapon.Type.Unknown, wLevel, Item.Quality.Unknown, true);
        } else if(kind == Item.Kind.Armor) {
            int aLevel = GameData.instance.playerData.level / 10 + 1;
            if(aLevel > 1 && MyUtils.chance(50)) aLevel--; // -1
            item = Armor.getInstance(Armor.Type.Unknown, aLevel, Item.Quality.Unknown, true);
        } else if(kind == Item.Kind.Potion) {
            // Potion level grows more slowly: player level 25 gives 25/20 + 1 = 2.
            int pLevel = GameData.instance.playerData.level / 20 + 1;
            if(pLevel > 1 && MyUtils.chance(50)) pLevel--; // -1
            item = Potion.getInstance(Potion.Type.Unknown, pLevel, Item.Quality.Unknown, true);
        }

        return item;
    }

    private ItemMaterial getRandomMaterial() {
        ItemMaterial.Type iType = ItemMaterial.Type.Unknown;

        // Uses the same level rule as weapons and armor: player level 25 gives 3, or 2 half the
        // time.
        int mLevel = GameData.instance.playerData.level / 10 + 1;
        if(mLevel > 1 && MyUtils.chance(50)) mLevel--; // -1

        int typeIdx = MyUtils.randomInt(3); // 3 types
        if(typeIdx == 0) {
            // 100
            iType = (ItemMaterial.Type)((int)(ItemMaterial.Type.Wood_1 + mLevel -1));
        } else if(typeIdx == 1) {
            // 200
            iType = (ItemMaterial.Type)((int)(ItemMaterial.Type.Ore_1 + mLevel -1));
        } else if(typeIdx == 2) {
            // 300
            iType = (ItemMaterial.Type)((int)(ItemMaterial.Type.Herb_1 + mLevel -1));
        }

        ItemMaterial instance = ItemMaterial.getInstance(iType);
        // The new material object is deactivated so it does not appear in the scene.
        instance.gameObject.SetActive(false);

        return instance;
    }

    /// <summary>
    /// targetItemAttrType and targetURL are not saved.
    /// </summary>
    public override JsonData toJSON() {
        JsonData jsonObj            = new JsonData();
        jsonObj["type"]   = new JsonData((int)this.type);
        jsonObj["characterType"]= new JsonData((int)this.characterType);
        jsonObj["endTime"] = new JsonData(MyUtils.getTimestamp(this.endTime));
        jsonObj["money"]  = new JsonData(this.money);
        jsonObj["gems"]   = new JsonData(this.gems);

        return jsonObj;
    }
    
    /// <summary>
    /// Every key is optional, and absent keys keep their current values.
    /// </summary>
    public override bool parseJSON(JsonData jsonData) {
        try {
            IDictionary<string, JsonData> jsonDict = jsonData.AsObject;
            if(jsonDict.ContainsKey("type")) {
                this.type       = (Type)jsonDict["type"].AsInt;
            }
            if(jsonDict.ContainsKey("characterType")) {
                this.characterType= (Monster.Type)jsonDict["characterType"].AsInt;
            }
            if(jsonDict.ContainsKey("endTime")) {
                this.endTime    = MyUtils.parseTimestamp(jsonDict["endTime"].ToString(), "yyyy-MM-dd HH:mm:ss");
            }
            if(jsonDict.ContainsKey("reward")) {
                // backward compatibility
                this.money      = jsonDict["reward"].AsInt;
            }
            // Read after reward, so money wins when both keys exist.
            if(jsonDict.ContainsKey("money")) {
                this.money      = jsonDict["money"].AsInt;
            }
            if(jsonDict.ContainsKey("gems")) {
                this.gems       = jsonDict["gems"].AsInt;
            }

            return true;
        } catch(System.Exception e) {
            MyUtils.logError("get exception: " + e);
        }
        
        return false;
    }
    

}
