/*
 * Keeps the entire saved state of one game in a single static GameData.instance: the player,
 * currencies, timers, shop equipment, customers, jobs, unlock tables and achievement counters.
 * reset builds a fresh game from defaults. save turns the instance into JSON, encrypts it with AES
 * and writes a timestamped file, then prunes old files. load picks the newest file, decrypts it
 * and hands it through parseJsonString, parseJsonData and parseJSON, and only then calls init and
 * verify, because init clears the picked resources and refills empty stocks. Periodic features
 * (reward videos, quests, stamina, tavern, job centre, market materials) each keep a "last"
 * DateTime anchor. Their check methods turn the seconds elapsed since that anchor into whole
 * periods, then move the anchor forward by the seconds used so that leftover time carries over.
 * Most counters also copy their value into achievementDic, which getAchievementList reads.
 */
using System;
using System.IO;
using System.Linq;
using Common.Cryptography;
using System.Collections;
using System.Collections.Generic;

using LitJson;

using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Extends MyJsonObject; toJSON and parseJSON override its pair. The helpers it calls unqualified
/// (List2JsonArray, Dic2JsonObject, JsonArray2List, JsonObject2Dic, JsonArray2IntList, log)
/// therefore come from that base.
/// </summary>
public class GameData : MyJsonObject
{
    // constants...
    private const int MAX_FILES = 10; // max number of saved files.

    ////////////////////////////////////////////////////////

    #region member variables...

    // for persistent use...
    public Monster playerData;
    public string applicationVersion;
    /// <summary>
    /// Survives reset: reset reads it from the old instance before replacing it. On the Steam
    /// platform it is then forced to true.
    /// </summary>
    public bool bFullVersion;
    /// <summary>
    /// The report for the in-game day now running. archiveCurrReport stamps it with the day number,
    /// pushes it onto dailyReports and starts a new one. increaseMoney and decreaseMoney add to its
    /// income and cost.
    /// </summary>
    public DailyReport currReport = DailyReport.getInstance();
    /// <summary>
    /// The three makers are serialized unconditionally in toJSON. parseJSON therefore always
    /// replaces them with new ItemMaker objects, even when their keys are missing.
    /// </summary>
    public ItemMaker weaponMaker;
    public ItemMaker armorMaker;
    public ItemMaker potionMaker;
    public int weaponMakerDisplayLevelMin = 1; // 武器製作機顯示等級的起點
    public int armorMakerDisplayLevelMin = 1;  // 護具製作機顯示等級的起點
    public int potionMakerDisplayLevelMin = 1; // 魔法藥台顯示等級的起點

    /// <summary>
    /// Real play time in seconds. save adds the time since TempData.instance.lastSavePlayTime and
    /// then moves that mark to now, so each second is counted once.
    /// </summary>
    public float playElaspedSeconds = 0f;

    /// <summary>
    /// Stored as a "yyyy-MM-dd HH:mm:ss" style timestamp string in the save file and parsed back
    /// with that exact format.
    /// </summary>
    public DateTime startPlayingTime = MyUtils.getNowDate();

    /// <summary>
    /// Each last* field is the anchor of one periodic generator. The matching reset* method either
    /// moves it forward by the seconds already consumed (argument &gt;= 0) or snaps it to now
    /// (negative argument). The elapsed getters measure from it.
    /// </summary>
    public DateTime lastGenerateGarbageTime = MyUtils.getNowDate();
    public DateTime lastGenerateMaterialProductTime = MyUtils.getNowDate();
    public DateTime lastGenerateRewardVideoTime = MyUtils.getNowDate();
    public DateTime lastGenerateQuestTime = MyUtils.getNowDate();
    public DateTime lastRefreshTavernTime = MyUtils.getNowDate(); // 上一次重新整理角色卡的時間
    public DateTime lastRefreshHrCenterTime = MyUtils.getNowDate(); // 上一次重新整理求職中心的時間
    public DateTime lastLoginTime = MyUtils.getNowDate();
    public DateTime lastDailyRewardCheckedDate = MyUtils.getNowDate();
    public DateTime lastGenerateEventTime = MyUtils.getNowDate();
    public DateTime lastGenerateSpecialEventTime = MyUtils.getNowDate();
    public DateTime lastGenerateStaminaTime = MyUtils.getNowDate();
    public DateTime lastPaySalaryTime = MyUtils.getNowDate();
    public DateTime lastTriggerQuizTime = MyUtils.getNowDate();

    /// <summary>
    /// The in-game clock. increaseGameElapsedSeconds adds to gameElapsedSeconds and, past 86400,
    /// rolls one day into gameElapsedDays and passedDays. archiveCurrReport uses gameElapsedDays as
    /// the report day.
    /// </summary>
    public int gameElapsedDays = 0;
    public int gameElapsedSeconds = 0;
    public int passedDays = 0;

    /// <summary>
    /// Kept across reset like bFullVersion. increaseDifficultyLevel raises it by one up to 2, while
    /// setDifficultyLevel writes any value.
    /// </summary>
    private int difficultyLevel = 0; // 遊戲困難度

    /// <summary>
    /// increaseGem caps this at 999999. decreaseGem refuses to go below zero and returns false
    /// without changing it.
    /// </summary>
    private int gem = 0;
    /// <summary>
    /// increaseToken caps this at 1, so at most one token is ever held.
    /// </summary>
    private int token = 0;
    private int skillPoints = 0;

    /// <summary>
    /// The default map centre (-15, 15), which reset restores; getMapCenter and setMapCenter
    /// exchange it as a Vector2.
    /// </summary>
    private float mapCenterX = -15f; // map
    private float mapCenterY = 15f;

    /// <summary>
    /// updateRewardVideos grows this by one per full hour until it reaches 10.
    /// </summary>
    public int remainRewardVideo = MAX_FILES;
    /// <summary>
    /// A single saved index, separate from the unlockedLandIndexs list that addUnlockedLandIndex
    /// fills.
    /// </summary>
    public int unlockedLandIndex = 0; // 當前開啟的土地索引
    public bool bNewGame = false;
    /// <summary>
    /// The field starts at 0 but reset sets it to 1, so a freshly reset game and a bare constructed
    /// object differ here.
    /// </summary>
    public int tutorialState = 0;
    public int selectedTeamIndex = 1;
    /// <summary>
    /// Kept within 0..100 by increaseStamina and decreaseStamina. checkStamina regenerates one
    /// point per 180 seconds.
    /// </summary>
    public int stamina = 100;
    public int serialLoginDays = 0; // 連續登入遊戲的天數
    /// <summary>
    /// Seconds of clock offset. isSystemTimeError treats a magnitude above 600 as a clock error,
    /// and checkStamina then leaves its anchor alone.
    /// </summary>
    public int systemTimeAdjustment = 0;
    /// <summary>
    /// increaseCarriageCount stops at 2.
    /// </summary>
    public int carriageCount = 0;
    public int carpetLevel = 1;
    public string tshirtColor;
    public int slotMachineWinMoney = 0; // 遊戲機贏得的金錢數量

    /// <summary>
    /// A customer guid; getLeaderMonster resolves it through getCustomerById, so a guid not in
    /// customers yields null.
    /// </summary>
    public string leaderGuid = null;

    /// <summary>
    /// addJob keeps at most 10 offered jobs and acceptJob at most 3 accepted ones. Both lists count
    /// remainTime down in increaseGameElapsedSeconds.
    /// </summary>
    private List<Job> jobs = new List<Job>();
    private List<Job> acceptedJobs = new List<Job>(); // 已接受的委託

    /// <summary>
    /// addQuest allows at most 6, the same limit getNewQuestCount uses to cap new quests.
    /// </summary>
    private List<Quest> quests = new List<Quest>();
    /// <summary>
    /// Newest first. addReview drops the oldest once there are more than 30.
    /// </summary>
    private List<Review> reviews = new List<Review>();

    /// <summary>
    /// Holds plain Equipment plus its Rack and Decoration subtypes. parseJSON picks the subtype
    /// from each entry's "type", so the "as Rack" and "as Decoration" casts in getRacks, getChests
    /// and getDecorations find their objects.
    /// </summary>
    private List<Equipment> equipments = new List<Equipment>();
    /// <summary>
    /// addGarbage refuses an 11th entry unless forced.
    /// </summary>
    private List<Garbage> garbages = new List<Garbage>();
    private List<Item> stashItems = new List<Item>(); // 上架時 有超出店舗配置數量 的道具

    /// <summary>
    /// Items, gold amounts and materials kept for later pickup. lostMaterials stores the enum as
    /// int and getLostMaterials converts it back; removeLostGold and removeLostMaterial remove the
    /// first equal value only.
    /// </summary>
    private List<Item> lostItems = new List<Item>();
    private List<int> lostGolds = new List<int>(); // int
    private List<int> lostMaterials = new List<int>(); // ItemMaterial.Type

    /// <summary>
    /// The market's current material offers, built three at a time by generateMaterialProduct.
    /// </summary>
    private List<MaterialProduct> materialProducts = new List<MaterialProduct>();
    /// <summary>
    /// Land ids reached so far; addUnlockedLandIndex ignores ids &lt;= 0 and duplicates.
    /// checkAchievements uses its size for "explorer".
    /// </summary>
    private List<int> unlockedLandIndexs = new List<int>(); // 已開拓的土地id

    public List<string> matchedArenaUidList = new List<string>(); // 競技場使用的 沙包玩家uid 及過去使得過的沙包玩家uid

    private List<Monster> tavernMonsters = new List<Monster>(); // 轉職台上的角色卡
    private List<Employee> hrEmployees = new List<Employee>(); // 求職者中心上的怪物
    private List<Monster> customers = new List<Monster>();
    private List<Employee> employees = new List<Employee>();
    /// <summary>
    /// Each entry encodes an Equipment.Type and level as type * 1000 + level, e.g. type 3 at level
    /// 2 is 3002. A level of 1000 or more would clash with the next type.
    /// </summary>
    private List<int> viewedEquipments = new List<int>(); // 已看過的 Equipment.Type
    /// <summary>
    /// The ids 1..30 in shuffled order; land index n maps to element n - 1 as a Monster.Type.
    /// </summary>
    private List<int> landAssociatedMonsterTypes = new List<int>(); // 每塊土地 對應的 monster type
    private Dictionary<PlayerSkill.Type, int> skillDic = new Dictionary<PlayerSkill.Type, int>(); // key是 skillType
    private Dictionary<BossItem.Type, int> toolDic = new Dictionary<BossItem.Type, int>(); // key是 toolType, val是等級

    /// <summary>
    /// increaseGameElapsedSeconds counts down every pioneer's remaining time. clearPioneers
    /// releases their monsters before emptying the list.
    /// </summary>
    public List<Pioneer> pioneers = new List<Pioneer>(); // the pioneers of adventuring
    /// <summary>
    /// initStocks creates 15 stocks, indexes 0 to 14, only when the list is empty; init and
    /// parseJSON both call it.
    /// </summary>
    public List<Stock> stocks = new List<Stock>(); // 現有股票
    public List<DailyReport> dailyReports = new List<DailyReport>(); // 收支報表

    /// <summary>
    /// getSettingVal returns -1 for a missing key, so callers can't tell a stored -1 from an unset
    /// key.
    /// </summary>
    private Dictionary<string, int> settingDic = new Dictionary<string, int>(); // 設定值
    private Dictionary<ItemMaterial.Type, int> materials = new Dictionary<ItemMaterial.Type, int>();
    /// <summary>
    /// In both unlock tables only key presence counts; the value written is always 1.
    /// </summary>
    private Dictionary<Monster.Type, int> unlockedCreatureTypes = new Dictionary<Monster.Type, int>();
    private Dictionary<ItemAttr.Type, int> unlockedItemAttrTypes = new Dictionary<ItemAttr.Type, int>();
    /// <summary>
    /// Keyed by the sprite filename that Weapon, Armor or Potion.getSpriteFilenameByTypeAndLevel
    /// builds for a type and level. The learn and check methods must build the key the same way.
    /// </summary>
    private Dictionary<string, int> learnedWeaponPrototypes = new Dictionary<string, int>();
    private Dictionary<string, int> learnedArmorPrototypes = new Dictionary<string, int>();
    private Dictionary<string, int> learnedPotionPrototypes = new Dictionary<string, int>();
    /// <summary>
    /// achievementDic holds each achievement's progress value, achievementCondDic a condition
    /// counter. getAchievementList feeds both into Achievement objects, with 0 for missing keys.
    /// </summary>
    private Dictionary<string, int> achievementDic = new Dictionary<string, int>();
    private Dictionary<string, int> achievementCondDic = new Dictionary<string, int>(); // 成就條件
    /// <summary>
    /// Per land index, the material types already revealed there; no type appears twice in a list.
    /// </summary>
    private Dictionary<int, List<ItemMaterial.Type>> landRevealedMaterials = new Dictionary<int, List<ItemMaterial.Type>>();
    private Dictionary<string, int> tipCountDic = new Dictionary<string, int>();
    /// <summary>
    /// Keyed by the day number as a string ("1".."7"), with value 1 when claimed; any other value
    /// reads as unclaimed.
    /// </summary>
    private Dictionary<string, int> dailyRewardClaimedDic = new Dictionary<string, int>();
    /// <summary>
    /// Team index to a comma-joined list of customer guids, written by setTeamData and split by
    /// getTeamData.
    /// </summary>
    private Dictionary<int, string> teamDic = new Dictionary<int, string>();
    /// <summary>
    /// Keyed by the int value of StoryView.Index.
    /// </summary>
    private Dictionary<int, bool> storyDic = new Dictionary<int, bool>();
    private Dictionary<int, bool> shopLandDic = new Dictionary<int, bool>(); // 商店已解鎖地區
    private Dictionary<Monster.Type, bool> killBossDic = new Dictionary<Monster.Type, bool>(); 
    /// <summary>
    /// Keyed by "Kind_type_level" strings, e.g. "Weapon_3_5". increasePrototypeFamiliar counts up
    /// to 3, which checkPrototypeGrandmasterAchievements treats as mastered.
    /// </summary>
    private Dictionary<string, int> prototypeFamiliarDic = new Dictionary<string, int>();
    private Dictionary<string, int> redeemCodeDic = new Dictionary<string, int>(); // 兌換碼的使用狀況
    /// <summary>
    /// Slot index to a hex colour string from MyUtils.Color2Hex.
    /// </summary>
    private Dictionary<int, string> savedColorDic = new Dictionary<int, string>(); // 存放取色後的顏色
    /// <summary>
    /// Keyed by the category names "wall", "floor", "inner_floor", "door", "cabinet" and
    /// "depository"; _getShopDisplayColor supplies defaults for them.
    /// </summary>
    private Dictionary<string, string> shopColorDic = new Dictionary<string, string>(); // 商店顏色
    /// <summary>
    /// Friend uid to the MyUtils.getNow() string from the last help. getFriendHelpRemainTime parses
    /// it with "yyyy-MM-dd HH:mm:ss" to count down 8 hours.
    /// </summary>
    public Dictionary<string, string> friendHelpDic = new Dictionary<string, string>();
    private Dictionary<string, bool> purchasedCustImgDic = new Dictionary<string, bool>(); // 存放已花金幣購買的特殊畫像
    private Dictionary<int, bool> newsDic = new Dictionary<int, bool>(); // 存放已讀過的最新消息

    /// <summary>
    /// Challenge pkey to Challenge. getJoinedChallengePkeyList drops entries joined more than 3
    /// days ago.
    /// </summary>
    public Dictionary<int, Challenge> joinedChallengeDic = new Dictionary<int, Challenge>();

    // for temporary use...
    public int totalSoldWeapons = 0;
    /// <summary>
    /// Despite the heading, these total* counters are written by toJSON and read back by parseJSON.
    /// Most increaseTotal* methods also copy the new total into achievementDic.
    /// </summary>
    public int totalSoldArmors = 0;
    public int totalSoldPotions = 0;

    public int totalVisitedCustomers = 0; // 造訪客人總數
    public int totalInvitedCustomers = 0; // 招待客人總數
    public int totalRecommendItems = 0;   // 推薦商品總數
    public int totalCatchedThieves = 0;   // 小偷數量
    public int totalCatchedPissedCustomers = 0; // 超生氣客人
    public int totalEarnedMoney = 0;      // 獲得總金額

    public int totalMadeWeapons = 0;
    public int totalMadeArmors = 0;
    public int totalMadePotions = 0;
    public int totalMadeEpicItems = 0;

    public int totalEnchantCount = 0;
    public int totalRepairCount = 0;
    public int totalUpgradeCount = 0;

    public int totalCollectedGarbages = 0;
    public int totalCollectedGoldCoins = 0;
    public int totalCollectedItems = 0;
    public int totalCuttedTrees = 0;
    public int totalDugRocks = 0;
    public int totalCollectedHerbs = 0;

    public int totalInvitedTavernMonsters = 0;

    public int totalSlotMachineWinMoney = 0;
    public int totalStockEarnedMoney = 0;

    public int totalAdventures = 0;
    public int totalDeadCount = 0;
    public int totalKilledEnemies = 0;
    public int totalKilledEliteEnemies = 0;
    public int totalKilledHumanBosses = 0;

    public int totalOpenedNormalChests = 0;
    public int totalOpenedMagicChests = 0;
    public int totalOpenedRareChests = 0;
    public int totalOpenedEpicChests = 0;

    public int maxVillageWave = 0;

    // 暫時..
    private List<Item> pickedItems = new List<Item>();
    /// <summary>
    /// Resources picked up during an outing, held apart from the real wallet. They are saved, but
    /// init clears all of them, and init runs right after every successful parse.
    /// </summary>
    private int pickedMoney = 0;
    private int pickedGems = 0;
    private int pickedTokens = 0;
    private Dictionary<ItemMaterial.Type, int> pickedMaterials = new Dictionary<ItemMaterial.Type, int>();
    private List<Recipe> pickedRecipes = new List<Recipe>();

    #endregion

    ////////////////////////////////////////////////////////

    #region static functions...

    public static GameData instance = null;

    /// <summary>
    /// Replaces GameData.instance with a new game. Only bFullVersion and difficultyLevel carry over
    /// from the old instance; the user data directory is deleted and every field is set to its
    /// starting value. init runs twice. The first run, before playerData exists, is skipped by its
    /// null checks. The final run is needed because stocks is replaced with an empty list midway
    /// and initStocks refills it with 15 stocks.
    /// </summary>
    public static void reset()
    {
        MyUtils.log("reset game data...");
        bool bFullVersion = false;
        int savedDifficultyLevel = 0;
        if (instance != null)
        {
            bFullVersion = instance.bFullVersion;
            savedDifficultyLevel = instance.difficultyLevel;
        }

        // reset 遊戲資料...
        instance = new GameData();

        // ... 先執行 init(), 使職業, 且已升級至最大的 static image 可顯示出來
        instance.init();

        // A failure to delete the folder is only logged, with an error sound; the reset goes on.
        try
        {
            // 刪除使用者圖片資料夾
            string userDataDirPath = GameData.getUserDataDirPath();
            DirectoryInfo dirInfo = new DirectoryInfo(userDataDirPath);
            if (dirInfo != null && dirInfo.Exists)
            {
                MyUtils.deleteDir(userDataDirPath);
            }
        }
        catch(System.Exception e)
        {
            MyUtils.logError("get exception: " + e);
            SoundManager.playError();
        }

        // 新玩家卡 (所以用 男人卡)
        Monster menLv1MonData = Monster.getInstance(Monster.Type.Player, 1, true, false);
        // The new player is forced to level 1 with no money or experience, whatever getInstance
        // produced.
        menLv1MonData.money = 0;
        menLv1MonData.exp = 0;
        menLv1MonData.level = 1;

        // reset things we need...
        instance.playerData = menLv1MonData;
        instance.applicationVersion = UnityEngine.Application.version;
        instance.bFullVersion = bFullVersion; // for free version...
        // On the Steam platform the full version is forced on, whatever was carried over.
        if (GameManager.isPlatformSteam())
        {
            // for steam version, full version always...
            instance.bFullVersion = true;
        }
        
        instance.currReport = DailyReport.getInstance();
        instance.weaponMaker = ItemMaker.getInstance(ItemMaker.Type.WeaponMaker);
        instance.armorMaker = ItemMaker.getInstance(ItemMaker.Type.ArmorMaker);
        instance.potionMaker = ItemMaker.getInstance(ItemMaker.Type.PotionMaker);
        instance.weaponMakerDisplayLevelMin = 1; // 武器製作機顯示等級的起點
        instance.armorMakerDisplayLevelMin = 1;  // 護具製作機顯示等級的起點
        instance.potionMakerDisplayLevelMin = 1; // 魔法藥台顯示等級的起點

        instance.playElaspedSeconds = 0f;
        instance.gameElapsedDays = 0;
        instance.gameElapsedSeconds = 0;
        instance.passedDays = 0;

        instance.startPlayingTime = MyUtils.getNowDate();

        instance.lastGenerateGarbageTime = MyUtils.getNowDate();
        instance.lastGenerateMaterialProductTime = MyUtils.getNowDate();
        instance.lastGenerateRewardVideoTime = MyUtils.getNowDate();
        instance.lastGenerateQuestTime = MyUtils.getNowDate();
        instance.lastRefreshTavernTime = MyUtils.getNowDate();
        instance.lastRefreshHrCenterTime = MyUtils.getNowDate();
        instance.lastLoginTime = MyUtils.getNowDate();
        instance.lastDailyRewardCheckedDate = MyUtils.getNowDate();
        instance.lastGenerateEventTime = MyUtils.getNowDate();
        instance.lastGenerateSpecialEventTime = MyUtils.getNowDate();
        instance.lastGenerateStaminaTime = MyUtils.getNowDate();
        instance.lastPaySalaryTime = MyUtils.getNowDate();
        instance.lastTriggerQuizTime = MyUtils.getNowDate();

        instance.difficultyLevel = savedDifficultyLevel;
        instance.gem = 0;
        instance.token = 0;
        instance.skillPoints = 0;

        instance.unlockedLandIndex = 0;
        instance.mapCenterX = -15f;
        instance.mapCenterY = 15f;
        // Starts with 10 reward videos available, the same cap updateRewardVideos fills to.
        instance.remainRewardVideo = MAX_FILES;

        // Unlike the field default of 0, a reset game starts the tutorial at state 1.
        instance.tutorialState = 1;
        instance.serialLoginDays = 0;
        instance.selectedTeamIndex = 1;
        instance.stamina = 100;
        instance.systemTimeAdjustment = 0;

        instance.jobs = new List<Job>();
        instance.acceptedJobs = new List<Job>();

        instance.reviews = new List<Review>();
        instance.hrEmployees = new List<Employee>();

        instance.employees = new List<Employee>();

        instance.tavernMonsters = new List<Monster>();
        instance.customers = new List<Monster>();
        instance.equipments = new List<Equipment>();
        instance.garbages = new List<Garbage>();
        instance.stashItems = new List<Item>();

        instance.lostItems = new List<Item>();
        instance.lostGolds = new List<int>();
        instance.lostMaterials = new List<int>(); // ItemMaterial.Type

        instance.unlockedLandIndexs = new List<int>();

        instance.quests = new List<Quest>();

        instance.materialProducts = new List<MaterialProduct>();
        instance.viewedEquipments = new List<int>(); // Equipment.Type
        instance.matchedArenaUidList = new List<string>();

        // Draws a fresh shuffle, so each new game links its lands to monster types in a different
        // order.
        instance.initLandAssociatedMonsterTypes();

        instance.pioneers = new List<Pioneer>();
        instance.stocks = new List<Stock>();

        instance.dailyReports = new List<DailyReport>();

        instance.settingDic = new Dictionary<string, int>();

        instance.skillDic = new Dictionary<PlayerSkill.Type, int>();
        instance.toolDic = new Dictionary<BossItem.Type, int>();

        instance.materials = new Dictionary<ItemMaterial.Type, int>();
        instance.unlockedCreatureTypes = new Dictionary<Monster.Type, int>();
        instance.unlockedItemAttrTypes = new Dictionary<ItemAttr.Type, int>();
        instance.learnedWeaponPrototypes = new Dictionary<string, int>();
        instance.learnedArmorPrototypes = new Dictionary<string, int>();
        instance.learnedPotionPrototypes = new Dictionary<string, int>();

        instance.landRevealedMaterials = new Dictionary<int, List<ItemMaterial.Type>>();
        instance.tipCountDic = new Dictionary<string, int>();
        instance.achievementDic = new Dictionary<string, int>();
        instance.achievementCondDic = new Dictionary<string, int>();
        instance.dailyRewardClaimedDic = new Dictionary<string, int>();

        instance.teamDic = new Dictionary<int, string>();

        instance.storyDic = new Dictionary<int, bool>();

        instance.shopLandDic = new Dictionary<int, bool>();
        instance.killBossDic = new Dictionary<Monster.Type, bool>();

        instance.prototypeFamiliarDic = new Dictionary<string, int>();

        instance.redeemCodeDic = new Dictionary<string, int>();

        instance.savedColorDic = new Dictionary<int, string>();
        instance.shopColorDic = new Dictionary<string, string>();

        instance.purchasedCustImgDic = new Dictionary<string, bool>();

        instance.newsDic = new Dictionary<int, bool>();
        instance.joinedChallengeDic = new Dictionary<int, Challenge>();
        instance.friendHelpDic = new Dictionary<string, string>();

        // 以下僅暫時使用
        instance.pickedMoney = 0;
        instance.pickedGems = 0;
        instance.pickedTokens = 0;
        instance.pickedMaterials = new Dictionary<ItemMaterial.Type, int>();
        instance.pickedItems = new List<Item>();
        instance.pickedRecipes = new List<Recipe>();

        // 新玩家起始素材 只有前3種
        for (int i = 0; i < 3; ++i)
        {
            instance.generateMaterialProduct();
        }

        // initialize tools..
        instance.increaseToolLevel(BossItem.Type.Axe);
        instance.increaseToolLevel(BossItem.Type.Pickaxe);
        instance.increaseToolLevel(BossItem.Type.Glove);
        instance.increaseToolLevel(BossItem.Type.Depository);

        // default shop display...
        instance.setEquipmentTypeAsViewed(Equipment.Type.WeaponRack, 1);
        instance.setEquipmentTypeAsViewed(Equipment.Type.ArmorRack, 1);
        instance.setEquipmentTypeAsViewed(Equipment.Type.PotionRack, 1);
        instance.setEquipmentTypeAsViewed(Equipment.Type.CheckoutCounter, 1);

        // default unlocked creature & dynamic prices...
        instance.clearUnlockedCreatureTypes();
        instance.clearUnlockedItemAttrTypes();

        // learn basic prototypes...
        instance.learnBasicPrototypes();

        // unlock land index...
        instance.addUnlockedLandIndex(1);

        // at first, generate 求職中心's candidates...
        instance.generateHrEmployees();
        // Uses consumedGems 1, the lowest odds in generateTavernMonsters: a 20% chance of one
        // boost and 5% of two.
        instance.generateTavernMonsters(1);

        // check achievements...
        instance.checkPrototypeAchievements();
        instance.checkPrototypeGrandmasterAchievements();

        // Runs init again now that playerData, customers and equipment exist. This also refills
        // the stocks list emptied above.
        instance.init();

        // save reads this flag once to check for restorable purchases and clears it before
        // writing.
        instance.bNewGame = true;
    }

    /// <summary>
    /// All of these paths sit under Application.persistentDataPath.
    /// </summary>
    public static string getDirPath()
    {
        string dirPath = Application.persistentDataPath + "/SavedGames";
        return dirPath;
    }

    public static string getTempDataDirPath()
    {
        string dirPath = UnityEngine.Application.persistentDataPath + "/Temp";
        return dirPath;
    }

    public static string getUserDataDirPath()
    {
        string dirPath = UnityEngine.Application.persistentDataPath + "/UserData";
        return dirPath;
    }

    public static string getDownloadCustImageDirPath()
    {
        string dirPath = UnityEngine.Application.persistentDataPath + "/Download_Cust_Image";
        return dirPath;
    }

    /// <summary>
    /// A fixed, untimestamped save name, unlike getFilePath.
    /// </summary>
    public static string getFilePath_org()
    {
        string filePath = getDirPath() + "/Data_AutoSave.gd";
        return filePath;
    }

    /// <summary>
    /// The file name carries the time to the second ("yyyyMMddHHmmss"), so two saves in the same
    /// second produce the same path.
    /// </summary>
    public static string getFilePath()
    {
        string filePath = getDirPath() + "/Data_AutoSave_" + MyUtils.getNow("yyyyMMddHHmmss") + ".gd";
        return filePath;
    }

    /// <summary>
    /// Lists every file in the save directory, oldest or newest first by CreationTime. It returns
    /// null, not an empty array, when the directory is missing.
    /// </summary>
    public static FileInfo[] getFileList(bool bSortingByTimeDesc = false)
    {
        string dirPath = getDirPath();
        DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
        if (dirInfo != null && dirInfo.Exists)
        {
            FileInfo[] fileList = dirInfo.GetFiles();
            if (bSortingByTimeDesc)
            {
                fileList = (from f in fileList orderby f.CreationTime descending select f).ToArray<FileInfo>();
            }
            else
            {
                fileList = (from f in fileList orderby f.CreationTime select f).ToArray<FileInfo>();
            }
            return fileList;
        }
        else
        {
            MyUtils.logWarning("the directory is not existed!");
        }
        return null;
    }

    /// <summary>
    /// Counts every file in the directory, whatever its extension, and reads Length from
    /// getFileList's result directly.
    /// </summary>
    public static int getFileCount()
    {
        FileInfo[] fileList = getFileList();
        return fileList.Length;
    }

    /// <summary>
    /// With descending order, index 0 is the most recently created file; getOldestFile takes index
    /// 0 of the ascending order.
    /// </summary>
    public static FileInfo getLatestFile()
    {
        FileInfo[] fileList = getFileList(bSortingByTimeDesc: true);
        if (fileList != null && fileList.Length > 0)
        {
            return fileList[0];
        }
        return null;
    }

    public static FileInfo getOldestFile()
    {
        FileInfo[] fileList = getFileList(bSortingByTimeDesc: false);
        if (fileList != null && fileList.Length > 0)
        {
            return fileList[0];
        }
        return null;
    }

    /// <summary>
    /// Trims the directory down to MAX_FILES by deleting the oldest file once per surplus file,
    /// listing the directory again each time. With 12 files delCount is 2; with 10 or fewer it is 0
    /// or negative and nothing is deleted.
    /// </summary>
    public static void deleteOldFiles()
    {
        int currFileCount = getFileCount();
        int delCount = currFileCount - GameData.MAX_FILES;
        for (int i = 0; i < delCount; ++i)
        {
            FileInfo file = getOldestFile();
            if (file != null)
            {
                MyUtils.deleteFile(file.FullName);
            }
        }
    }

    /// <summary>
    /// A light check run after parsing. Every customer gets Monster.verify(false). Shop items get
    /// Item.verify(false) only when Item.getType returns a nonzero type.
    /// </summary>
    private void verify()
    {
        foreach (Monster m in customers)
        {
            m.verify(false);
        }

        // Passes false, so items marked bDisappear are checked too.
        List<Item> allShopItems = getAllShopItems(false);
        List<Item> jsonCheck = new List<Item>();
        foreach (Item item in allShopItems)
        {
            int t = Item.getType(item);
            if (t != 0)
            {
                item.verify(false);
            }
            else
            {
                jsonCheck.Add(item);
            }
        }
    }

    /// <summary>
    /// Serializes whatever GameData.instance currently is, not a given object.
    /// </summary>
    public static string getJsonString()
    {
        string jsonStr = GameData.instance.toJSON().ToJson();
        return jsonStr;
    }

    /// <summary>
    /// Returns false for text that isn't JSON or whose root isn't an object. Exceptions from
    /// JsonMapper or later parsing are logged and become false.
    /// </summary>
    public static bool parseJsonString(string content)
    {
        try
        {
            JsonData jsonObj = JsonMapper.ToObject(content);
            if (jsonObj != null && jsonObj.IsObject)
            {
                return parseJsonData(jsonObj);
            }
            return false;
        }
        catch (System.Exception e)
        {
            MyUtils.logError("get exception: " + e);
            return false;
        }
    }

    /// <summary>
    /// Sets GameData.instance to a new object before parsing. If parsing fails, instance is left
    /// pointing at that partly filled object; load saves and restores the previous instance for
    /// this reason.
    /// </summary>
    public static bool parseJsonData(JsonData jsonobj)
    {
        try
        {
            // init...
            GameData.instance = new GameData();
            bool bSuccess = GameData.instance.parseJSON(jsonobj);
            // init must follow parseJSON: it clears the picked resources just parsed and fills
            // stocks if the file had none. verify then checks the rebuilt customers and items.
            if (bSuccess)
            {
                // 要先 parseJson後 設定，否則會被覆蓋 清空
                GameData.instance.init();

                // simple verify...
                GameData.instance.verify();
            }
            return bSuccess;
        }
        catch (System.Exception e)
        {
            MyUtils.logError("get exception: " + e);
            return false;
        }
    }

    /// <summary>
    /// Writes the current instance to filePath, or to a new timestamped file when none is given. It
    /// returns true only after the write call has returned, and any exception is logged and yields
    /// false. Every successful save ends by pruning the directory to MAX_FILES.
    /// </summary>
    public static bool save(string filePath = null)
    {
        bool bSuccess = false;
        try
        {
            if (instance != null)
            {
                string dirPath = getDirPath();
                DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
                // Creates the save directory on first use, so later getFileList calls in
                // deleteOldFiles find it.
                if (dirInfo != null && !dirInfo.Exists)
                {
                    dirInfo.Create();
                }

                if (filePath == null)
                {
                    filePath = getFilePath();
                }

                // update play elapsed seconds...
                float elapsedSeconds = MyUtils.getElapsedSeconds(TempData.instance.lastSavePlayTime);
                // Accumulates real play time since the previous save into the saved total.
                instance.playElaspedSeconds += elapsedSeconds;

                // update the last save play time...
                TempData.instance.lastSavePlayTime = MyUtils.getNowDate();

                // Clears bNewGame before serializing, so the file written here and every later one
                // record false.
                if (instance.bNewGame)
                {
                    // 如果是新遊戲，上一次的紀錄無意義，但可以提示用戶是否有需要恢復未看過的 商品
                    instance.bNewGame = false;
                    List<IAPTransaction> transactions = GameManager.restorePurchasedTransactions();
                    // Lists each restorable purchase as "- name (amount)" in an alert shown on the
                    // current scene.
                    if (transactions.Count > 0)
                    {
                        string tempStr = string.Empty;
                        foreach (IAPTransaction t in transactions)
                        {
                            tempStr += "- " + t.productName + " (" + t.amount + ")\n";
                        }
                        string alertMsg = MyUtils.getString("S_ALERT_RESTORE_TRANSACTIONS", tempStr);
                        MyScene scene = Singleton<GameManager>.Instance.getCurrScene();
                        scene.hideMask();
                        scene.alert(alertMsg, null);
                    }
                }

                // convert jsonobj to string...
                string content = getJsonString();

                // encrypt the file...
                string key = "<SAVE_DATA_ENCRYPTION_KEY>";
                // Encrypts with a fixed key string; load decrypts with the same string, so the two
                // must always match.
                content = Common.Cryptography.AES.Encrypt(content, key);

                // write into file
                MyUtils.writeFile(filePath, content);
                bSuccess = true;

                MyUtils.log("save game data... filePath: " + filePath);

                // 檢查是否多餘維護數量，刪除舊的檔案...
                GameData.deleteOldFiles();
            }
            else
            {
                MyUtils.logWarning("there is no instance existed! can't save data...");
            }
        }
        catch (System.Exception e)
        {
            MyUtils.logWarning("get an exception: " + e);
        }
        return bSuccess;
    }

    /// <summary>
    /// Loads only when no instance exists or bForce is set; otherwise it returns the current
    /// instance untouched. With no filePath it takes the newest file. When no file exists (filePath
    /// stays null, so File.Exists is false) it calls reset and returns a new game.
    /// </summary>
    public static GameData load(string filePath = null, bool bForce = false)
    {
        if (GameData.instance == null || bForce)
        {
            try
            {
                if (filePath == null)
                {
                    FileInfo fileInfo = GameData.getLatestFile();
                    if (fileInfo != null)
                    {
                        filePath = fileInfo.FullName;
                    }
                }

                MyUtils.log("load game data... filePath: " + filePath);
                if (File.Exists(filePath))
                {
                    long fileLength = MyUtils.getFileSize(filePath);
                    fileLength = fileLength / 1024;

                    string content = MyUtils.readFile(filePath);

                    string key = "<SAVE_DATA_ENCRYPTION_KEY>";
                    // Must use the same key string as save.
                    string jsonStr = Common.Cryptography.AES.Decrypt(content, key);
                    GameData prevInstance = GameData.instance;
                    // On a parse failure the previous instance is put back and null is returned,
                    // so callers can tell failure from success.
                    if (!GameData.parseJsonString(jsonStr))
                    {
                        MyUtils.logWarning("failed to parse the game data file!");
                        GameData.instance = prevInstance;
                        return null;
                    }
                }
                else
                {
                    MyUtils.logWarning("cannot find the game data file!");
                    GameData.reset();
                }
            }
            catch (System.Exception e)
            {
                MyUtils.logWarning("get an exception: " + e);
            }
        }
        return GameData.instance;
    }

    /// <summary>
    /// Deletes every file in the save directory and then the directory itself, subdirectories
    /// included.
    /// </summary>
    public static void clearSavedData()
    {
        try
        {
            MyUtils.log("clear game data...");
            string dirPath = getDirPath();
            DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
            if (dirInfo != null && dirInfo.Exists)
            {
                FileInfo[] fileArray = dirInfo.GetFiles();
                foreach (FileInfo file in fileArray)
                {
                    file.Delete();
                }
                dirInfo.Delete(true);
            }
            else
            {
                MyUtils.logWarning("cannot find the game data file!");
            }
        }
        catch (System.Exception e)
        {
            MyUtils.logWarning("get an exception: " + e);
        }
    }

    #endregion

    ////////////////////////////////////////////////////////

    #region member functions...

    public void init()
    {
        if (playerData != null)
        {
            playerData.init(false);
        }

        if (tavernMonsters != null)
        {
            foreach (Monster m in tavernMonsters)
            {
                m.init(false);
            }
        }

        if (customers != null)
        {
            foreach (Monster m in customers)
            {
                m.init(true);
            }
        }

        if (equipments != null)
        {
            foreach (Equipment eq in equipments)
            {
                eq.init();
            }
        }

        clearPickedResource();
        initStocks();
    }

    /// <summary>
    /// Replaces all market offers with three new random ones.
    /// </summary>
    public void generateAllMaterialProducts()
    {
        materialProducts.Clear();
        for (int i = 0; i < 3; ++i)
        {
            generateMaterialProduct();
        }
    }

    /// <summary>
    /// Builds one random market offer. randomInt(100) % 4 picks the wood, ore, herb or red-crystal
    /// base type. The offset added to that base type's enum value sets the tier, so a family's
    /// tiers must be consecutive enum values. levelStep is the player level / 10, e.g. level 35
    /// gives 3.
    /// </summary>
    public void generateMaterialProduct()
    {
        int playerLevel = 1;
        if (playerData != null)
        {
            playerLevel = playerData.level;
        }
        int levelStep = playerLevel / 10;

        ItemMaterial.Type matType = ItemMaterial.Type.Unknown;
        int randVal = MyUtils.randomInt(100);
        switch (randVal % 4)
        {
            case 0:
                matType = ItemMaterial.Type.Wood_1;
                break;
            case 1:
                matType = ItemMaterial.Type.Ore_1;
                break;
            case 2:
                matType = ItemMaterial.Type.Herb_1;
                break;
            case 3:
                matType = ItemMaterial.Type.CrystalRed;
                break;
        }

        int amount = 0;
        // A type ItemMaterial.isSpecial accepts gets any of 28 offsets from randomInt(28) and an
        // amount of twice randomIntWithin(2, 5), so the amount is always even.
        if (ItemMaterial.isSpecial(matType))
        {
            int offset = MyUtils.randomInt(28);
            matType = (ItemMaterial.Type)((int)matType + offset);
            amount = MyUtils.randomIntWithin(2, 5) * 2;
        }
        else if (ItemMaterial.isHerb(matType))
        {
            // Herb tiers stay within two steps of levelStep, clamped to offsets 0..11. For level
            // 35 (step 3) that is offsets 1..5; for level 1 (step 0) it is 0..2.
            int minOffset = levelStep - 2;
            int maxOffset = levelStep + 2;
            if (minOffset < 0)
            {
                minOffset = 0;
            }
            if (maxOffset > 11)
            {
                maxOffset = 11;
            }
            int offset = MyUtils.randomIntWithin(minOffset, maxOffset);
            matType = (ItemMaterial.Type)((int)matType + offset);
            amount = MyUtils.randomIntWithin(70, 150);
        }
        else
        {
            // Other materials use the same window around levelStep but cap the offset at 9, with
            // larger amounts than special types.
            int minOffset = levelStep - 2;
            int maxOffset = levelStep + 2;
            if (minOffset < 0)
            {
                minOffset = 0;
            }
            if (maxOffset > 9)
            {
                maxOffset = 9;
            }
            int offset = MyUtils.randomIntWithin(minOffset, maxOffset);
            matType = (ItemMaterial.Type)((int)matType + offset);
            amount = MyUtils.randomIntWithin(50, 100);
        }

        MaterialProduct product = MaterialProduct.getInstance(matType, amount);
        materialProducts.Add(product);
    }

    public void clearMaterialProducts()
    {
        materialProducts.Clear();
    }

    public void removeMaterialProduct(MaterialProduct p)
    {
        materialProducts.Remove(p);
    }

    /// <summary>
    /// Adds one reward video per full hour since the anchor, up to 10. For 9000 seconds elapsed,
    /// count is 2, the anchor moves forward 7200 seconds and the remaining 1800 carry over. With 9
    /// videos left only one is added, though both hours are consumed.
    /// </summary>
    public void updateRewardVideos()
    {
        int elapsedSeconds = getElapsedSecondsFromLastGenerateRewardVideoTime();
        int count = elapsedSeconds / 3600; // 1 hour...
        // A negative count means the anchor lies in the future, for example after the clock was
        // set back. The anchor is then snapped to now without adding anything.
        if (count < 0)
        {
            MyUtils.logWarning("the reward video count is less than zero. lastGenerateRewardVideoTime: " + MyUtils.getTimestamp(lastGenerateRewardVideoTime));
            resetGenerateRewardVideoTime(-1);
            return;
        }

        int usedSeconds = 3600 * count;
        resetGenerateRewardVideoTime(usedSeconds);

        int maxAddCount = 10 - remainRewardVideo;
        if (count > maxAddCount)
        {
            count = maxAddCount;
        }
        remainRewardVideo += count;
        // Once full, the anchor snaps to now so that no credit builds up while the count can't
        // grow.
        if (remainRewardVideo >= 10)
        {
            resetGenerateRewardVideoTime(-1);
        }
    }

    /// <summary>
    /// Returns how many new quests are due but doesn't add them. One quest is due per full 10800
    /// seconds (3 hours), and the anchor moves forward by exactly the seconds used. With 5 quests
    /// and 7 hours elapsed, count is 2, the anchor moves 21600 seconds and the result is capped to
    /// 1. On the Steam platform it returns 0 and leaves the anchor alone.
    /// </summary>
    public int getNewQuestCount()
    {
        if (!GameManager.isPlatformSteam())
        {
            int elapsedSeconds = getElapsedSecondsFromLastGenerateQuestTime();
            int count = elapsedSeconds / 10800; // 3 hours...
            int usedSeconds = 10800 * count;
            resetGenerateQuestTime(usedSeconds);

            int maxAddCount = 6 - quests.Count;
            if (count > maxAddCount)
            {
                count = maxAddCount;
            }
            // With 6 quests already held the result is 0, and the anchor snaps to now so that
            // waiting while full earns nothing.
            if (quests.Count >= 6)
            {
                resetGenerateQuestTime(-1);
            }
            return count;
        }
        return 0;
    }

    public Vector2 getMapCenter()
    {
        return new Vector2(mapCenterX, mapCenterY);
    }

    public void setMapCenter(Vector2 pos)
    {
        mapCenterX = pos.x;
        mapCenterY = pos.y;
    }

    public List<MaterialProduct> getMaterialProducts()
    {
        return materialProducts;
    }

    /// <summary>
    /// The garbage cap of 10 here is the one addGarbage checks and logs.
    /// </summary>
    public bool isAbleToPutMoreGarbage()
    {
        return garbages.Count < 10;
    }

    /// <summary>
    /// Finds the best chest that is on display, has room, and accepts a quality no higher than the
    /// item's. Candidates are sorted by acceptableItemQuality, highest first. An item of quality
    /// rank 2 with chests accepting ranks 0, 1 and 3 goes to the rank-1 chest. It returns null for
    /// a null item or no fit.
    /// </summary>
    public Rack getASuitableChest(Item refItem)
    {
        if (refItem != null)
        {
            List<Rack> chests = getChests(true, true);
            List<Rack> list = new List<Rack>();
            foreach (Rack r in chests)
            {
                if ((int)r.acceptableItemQuality <= (int)refItem.quality)
                {
                    list.Add(r);
                }
            }
            list.Sort((p1, p2) => p2.acceptableItemQuality.CompareTo(p1.acceptableItemQuality));
            if (list.Count > 0)
            {
                return list[0];
            }
        }
        return null;
    }

    /// <summary>
    /// The same choice as getASuitableChest, but among racks, not chests. getRacks also counts
    /// racks whose acceptable kind is Unknown as matching any item kind.
    /// </summary>
    public Rack getASuitableRack(Item refItem)
    {
        if (refItem != null)
        {
            List<Rack> racks = getRacks(refItem.kind, true, true);
            List<Rack> list = new List<Rack>();
            foreach (Rack r in racks)
            {
                if ((int)r.acceptableItemQuality <= (int)refItem.quality)
                {
                    list.Add(r);
                }
            }
            list.Sort((p1, p2) => p2.acceptableItemQuality.CompareTo(p1.acceptableItemQuality));
            if (list.Count > 0)
            {
                return list[0];
            }
        }
        return null;
    }

    /// <summary>
    /// Collects the items of every chest, stashed or full ones included.
    /// </summary>
    public List<Item> getChestItems()
    {
        List<Item> items = new List<Item>();
        List<Rack> chests = getChests(true, false);
        if (chests != null && chests.Count > 0)
        {
            foreach (Rack r in chests)
            {
                items.AddRange(r.getItems());
            }
        }
        return items;
    }

    /// <summary>
    /// stashItems holds items that could not be placed on a rack. isShopItemExisted also searches
    /// it.
    /// </summary>
    public void ___temp_clearStashItems()
    {
        stashItems.Clear();
    }

    public List<Item> ___temp_getStashItems()
    {
        return stashItems;
    }

    public void addLostItem(Item it)
    {
        lostItems.Add(it);
    }

    public void clearLostItems()
    {
        lostItems.Clear();
    }

    public void removeLostItem(Item it)
    {
        lostItems.Remove(it);
    }

    public List<Item> getLostItems()
    {
        return lostItems;
    }

    public void addLostGold(int number)
    {
        lostGolds.Add(number);
    }

    public void clearLostGolds()
    {
        lostGolds.Clear();
    }

    public void removeLostGold(int number)
    {
        lostGolds.Remove(number);
    }

    public List<int> getLostGolds()
    {
        return lostGolds;
    }

    public void addLostMaterial(ItemMaterial.Type matType)
    {
        lostMaterials.Add((int)matType);
    }

    public void clearLostMaterials()
    {
        lostMaterials.Clear();
    }

    public void removeLostMaterial(ItemMaterial.Type matTyp)
    {
        lostMaterials.Remove((int)matTyp);
    }

    /// <summary>
    /// Returns a converted copy, so changes to the returned list don't reach lostMaterials.
    /// </summary>
    public List<ItemMaterial.Type> getLostMaterials()
    {
        List<ItemMaterial.Type> list = lostMaterials.ConvertAll<ItemMaterial.Type>(x => (ItemMaterial.Type)x);
        return list;
    }

    /// <summary>
    /// bForce bypasses the 10-item cap; returns whether the garbage was added.
    /// </summary>
    public bool addGarbage(Garbage g, bool bForce = false)
    {
        if (isAbleToPutMoreGarbage() || bForce)
        {
            garbages.Add(g);
            return true;
        }
        MyUtils.log("garbages number exceeds the maximum: " + 10);
        return false;
    }

    public void removeGarbage(Garbage g)
    {
        garbages.Remove(g);
    }

    public List<Garbage> getGarbages()
    {
        return garbages;
    }

    public void clearGarbages()
    {
        garbages.Clear();
    }

    /// <summary>
    /// With seconds &gt;= 0 the anchor moves forward by the seconds already turned into rewards,
    /// keeping the remainder. Any negative value snaps it to now. The other reset* methods below
    /// follow the same rule for their own anchors.
    /// </summary>
    public void resetGenerateGarbageTime(int seconds = -1)
    {
        if (seconds >= 0)
        {
            TimeSpan span = TimeSpan.FromSeconds(seconds);
            lastGenerateGarbageTime = lastGenerateGarbageTime.Add(span);
        }
        else
        {
            lastGenerateGarbageTime = MyUtils.getNowDate();
        }
    }

    public void resetGenerateMaterialProductTime(int seconds)
    {
        if (seconds >= 0)
        {
            TimeSpan span = TimeSpan.FromSeconds(seconds);
            lastGenerateMaterialProductTime = lastGenerateMaterialProductTime.Add(span);
        }
        else
        {
            lastGenerateMaterialProductTime = MyUtils.getNowDate();
        }
    }

    private void resetGenerateRewardVideoTime(int seconds)
    {
        if (seconds >= 0)
        {
            TimeSpan span = TimeSpan.FromSeconds(seconds);
            lastGenerateRewardVideoTime = lastGenerateRewardVideoTime.Add(span);
        }
        else
        {
            lastGenerateRewardVideoTime = MyUtils.getNowDate();
        }
    }

    private void resetGenerateQuestTime(int seconds)
    {
        if (seconds >= 0)
        {
            TimeSpan span = TimeSpan.FromSeconds(seconds);
            lastGenerateQuestTime = lastGenerateQuestTime.Add(span);
        }
        else
        {
            lastGenerateQuestTime = MyUtils.getNowDate();
        }
    }

    public void resetRefreshTavernTime(int seconds = -1)
    {
        if (seconds >= 0)
        {
            TimeSpan span = TimeSpan.FromSeconds(seconds);
            lastRefreshTavernTime = lastRefreshTavernTime.Add(span);
        }
        else
        {
            lastRefreshTavernTime = MyUtils.getNowDate();
        }
    }

    public void resetRefreshHrCenterTime(int seconds = -1)
    {
        if (seconds >= 0)
        {
            TimeSpan span = TimeSpan.FromSeconds(seconds);
            lastRefreshHrCenterTime = lastRefreshHrCenterTime.Add(span);
        }
        else
        {
            lastRefreshHrCenterTime = MyUtils.getNowDate();
        }
    }

    private void resetLastLoginTime()
    {
        lastLoginTime = MyUtils.getNowDate();
    }

    private void resetLastGenerateEventTime(int seconds = -1)
    {
        if (seconds >= 0)
        {
            TimeSpan span = TimeSpan.FromSeconds(seconds);
            lastGenerateEventTime = lastGenerateEventTime.Add(span);
        }
        else
        {
            lastGenerateEventTime = MyUtils.getNowDate();
        }
    }

    private void resetLastGenerateSpecialEventTime(int seconds = -1)
    {
        if (seconds >= 0)
        {
            TimeSpan span = TimeSpan.FromSeconds(seconds);
            lastGenerateSpecialEventTime = lastGenerateSpecialEventTime.Add(span);
        }
        else
        {
            lastGenerateSpecialEventTime = MyUtils.getNowDate();
        }
    }

    private void resetLastGenerateStaminaTime(int seconds = -1)
    {
        if (seconds >= 0)
        {
            TimeSpan span = TimeSpan.FromSeconds(seconds);
            lastGenerateStaminaTime = lastGenerateStaminaTime.Add(span);
        }
        else
        {
            lastGenerateStaminaTime = MyUtils.getNowDate();
        }
    }

    private void resetLastPaySalaryTime(int seconds = -1)
    {
        if (seconds >= 0)
        {
            TimeSpan span = TimeSpan.FromSeconds(seconds);
            lastPaySalaryTime = lastPaySalaryTime.Add(span);
        }
        else
        {
            lastPaySalaryTime = MyUtils.getNowDate();
        }
    }

    public void resetLastTriggerQuizTime()
    {
        lastTriggerQuizTime = MyUtils.getNowDate();
    }

    public void checkLastLoginTime()
    {
        resetLastLoginTime();
    }

    /// <summary>
    /// Regenerates one stamina point per 180 seconds since the anchor. For 1000 seconds that gives
    /// 5 points, moves the anchor 900 seconds and carries 100 seconds. Points beyond the cap of 100
    /// are lost in increaseStamina, but their time is still consumed.
    /// </summary>
    public void checkStamina()
    {
        int elapsedSeconds = getElapsedLastGenerateStaminaTime();
        if (elapsedSeconds > 0)
        {
            int secondsPerStamina = 180; // 3 minutes...
            int amount = elapsedSeconds / secondsPerStamina;
            if (amount > 0)
            {
                increaseStamina(amount);
                // With more than 100 points' worth of time elapsed, the anchor snaps to now
                // instead of keeping a remainder.
                if (amount > 100)
                {
                    resetLastGenerateStaminaTime(-1);
                }
                else
                {
                    int usedSeconds = amount * secondsPerStamina;
                    resetLastGenerateStaminaTime(usedSeconds);
                }
            }
        }
        else if (!isSystemTimeError())
        {
            resetLastGenerateStaminaTime(-1);
        }
    }

    /// <summary>
    /// Sets the streak to days and forgets every claimed day, so all days up to the new streak
    /// become claimable again.
    /// </summary>
    public void resetDailyReward(int days = 0)
    {
        serialLoginDays = days;
        dailyRewardClaimedDic.Clear();
        lastDailyRewardCheckedDate = MyUtils.getNowDate();
    }

    // 檢查是否有未領取的每日獎勵
    public bool checkDailyReward()
    {
        // Works in whole days. Both dates go through getTimestampDate and back, so times within
        // one day compare equal as long as that format keeps only the date. The streak rises on
        // the next day, restarts at 1 after day 7, and drops to 0 after a gap of two or more days
        // or a backwards clock. It then reports whether any day from 1 to the streak is still
        // unclaimed.
        bool bHasUnclaimed = false;
        DateTime now = MyUtils.getNowDate();
        string nowDateStr = MyUtils.getTimestampDate(now);
        string lastDateStr = MyUtils.getTimestampDate(lastDailyRewardCheckedDate);
        DateTime nowDate = MyUtils.parseTimestampDate(nowDateStr);
        DateTime lastDate = MyUtils.parseTimestampDate(lastDateStr);
        int diffSeconds = MyUtils.getDiffSeconds(lastDate, nowDate);
        // The next calendar day (86400 up to 172800 seconds apart) continues the streak. A streak
        // of 7 becomes 8, which resetDailyReward turns back into 1 with all claims cleared.
        if (diffSeconds >= 86400 && diffSeconds < 172800)
        {
            // 連續登入
            lastDailyRewardCheckedDate = MyUtils.getNowDate();
            serialLoginDays++;
            if (serialLoginDays > 7)
            {
                resetDailyReward(1);
            }
        }
        else if (diffSeconds < 0 || diffSeconds >= 172800)
        {
            // 中斷登入
            resetDailyReward(0);
        }

        // With streak 3 and days 1 and 2 claimed, day 3 is found unclaimed and the method returns
        // true; with streak 0 it always returns false.
        for (int i = 0; i < 7; ++i)
        {
            int day = i + 1;
            bool bClaimed = getDailyRewardClaimed(day);
            if (!bClaimed && day <= serialLoginDays)
            {
                bHasUnclaimed = true;
                break;
            }
        }
        return bHasUnclaimed;
    }

    public Dictionary<string, int> getDailyRewardClaimedDic()
    {
        return dailyRewardClaimedDic;
    }

    /// <summary>
    /// Returns the first accepted job, in acceptance order, that matches; the material and enemy
    /// versions below work the same way.
    /// </summary>
    public Job checkAcceptedJobsWithItem(Item item)
    {
        foreach (Job j in acceptedJobs)
        {
            if (j.isMatchedItem(item))
            {
                return j;
            }
        }
        return null;
    }

    public Job checkAcceptedJobsWithMaterial(ItemMaterial.Type matType)
    {
        foreach (Job j in acceptedJobs)
        {
            if (j.isMatchedMaterial(matType))
            {
                return j;
            }
        }
        return null;
    }

    public Job checkAcceptedJobsWithEnemy(Monster enemy)
    {
        foreach (Job j in acceptedJobs)
        {
            if (j.isMatchedEnemy(enemy))
            {
                return j;
            }
        }
        return null;
    }

    /// <summary>
    /// Lowers every accepted job's remainTime by elapsedSeconds and removes those at or below zero.
    /// Expired jobs are gathered first because removing from acceptedJobs while enumerating it with
    /// foreach would throw InvalidOperationException. Returns true when anything was removed.
    /// </summary>
    public bool checkExpiredAcceptedJobs(int elapsedSeconds = 1)
    {
        bool bRemoved = false;
        List<Job> expiredJobs = new List<Job>();
        foreach (Job j in acceptedJobs)
        {
            j.remainTime -= elapsedSeconds;
            if (j.remainTime <= 0)
            {
                MyJsonObject.log("an accepted job has expired!");
                expiredJobs.Add(j);
            }
        }

        foreach (Job j in expiredJobs)
        {
            acceptedJobs.Remove(j);
            bRemoved = true;
        }
        return bRemoved;
    }

    /// <summary>
    /// The same countdown and two-pass removal as checkExpiredAcceptedJobs, applied to the offered
    /// jobs.
    /// </summary>
    public bool checkExpiredJobs(int elapsedSeconds = 1)
    {
        bool bRemoved = false;
        List<Job> expiredJobs = new List<Job>();
        foreach (Job j in jobs)
        {
            j.remainTime -= elapsedSeconds;
            if (j.remainTime <= 0)
            {
                MyJsonObject.log("a job has expired!");
                expiredJobs.Add(j);
            }
        }

        foreach (Job j in expiredJobs)
        {
            jobs.Remove(j);
            bRemoved = true;
        }
        return bRemoved;
    }

    public void generateEvent()
    {
    }

    /// <summary>
    /// Creates a job of Job.Type.Unknown and returns it, or null when addJob refuses because 10
    /// jobs are already offered.
    /// </summary>
    public Job generateJob()
    {
        Job j = Job.getInstance(Job.Type.Unknown);
        if (addJob(j))
        {
            return j;
        }
        return null;
    }

    public void clearJobs()
    {
        jobs.Clear();
    }

    public List<Job> getJobs()
    {
        return jobs;
    }

    public bool addJob(Job j)
    {
        if (jobs.Count < 10)
        {
            jobs.Add(j);
            return true;
        }
        MyJsonObject.logWarning("job number has reached the maximum.");
        return false;
    }

    public void removeJob(Job j)
    {
        jobs.Remove(j);
    }

    public List<Job> getAccpetedJobs()
    {
        return acceptedJobs;
    }

    /// <summary>
    /// Allows at most 3 accepted jobs. It doesn't remove the job from the offered list; callers do
    /// that separately.
    /// </summary>
    public bool acceptJob(Job j)
    {
        if (acceptedJobs.Count < 3)
        {
            acceptedJobs.Add(j);
            return true;
        }
        return false;
    }

    public bool removeAcceptedJob(Job j)
    {
        return acceptedJobs.Remove(j);
    }

    public void clearAcceptedJobs()
    {
        acceptedJobs.Clear();
    }

    /// <summary>
    /// True at most once per calendar day for players of level 10 or more, until
    /// resetLastTriggerQuizTime marks today. Fixed-width "yyyyMMdd" strings compare in date order,
    /// so a later day wins. If the clock is set back before the stored day, the result stays false.
    /// </summary>
    public bool checkQuiz()
    {
        if (playerData != null && playerData.level >= 10)
        {
            string lastDateStr = MyUtils.getTimestamp(lastTriggerQuizTime, "yyyyMMdd");
            string nowDateStr = MyUtils.getTimestamp(MyUtils.getNowDate(), "yyyyMMdd");
            return nowDateStr.CompareTo(lastDateStr) > 0;
        }
        return false;
    }

    /// <summary>
    /// These getters measure seconds from their anchor with MyUtils.getElapsedSeconds. The check
    /// methods compare the result with their period.
    /// </summary>
    public int getElapsedSecondsFromLastGenerateGarbageTime()
    {
        return MyUtils.getElapsedSeconds(lastGenerateGarbageTime);
    }

    public int getElapsedSecondsFromLastGenerateMaterialProductTime()
    {
        return MyUtils.getElapsedSeconds(lastGenerateMaterialProductTime);
    }

    public int getElapsedSecondsFromLastGenerateRewardVideoTime()
    {
        return MyUtils.getElapsedSeconds(lastGenerateRewardVideoTime);
    }

    public int getElapsedSecondsFromLastGenerateQuestTime()
    {
        return MyUtils.getElapsedSeconds(lastGenerateQuestTime);
    }

    public int getElapsedSecondsFromLastRefreshHrCenterTime()
    {
        return MyUtils.getElapsedSeconds(lastRefreshHrCenterTime);
    }

    public int getElapsedSecondsFromLastRefreshTavernTime()
    {
        return MyUtils.getElapsedSeconds(lastRefreshTavernTime);
    }

    public int getElapsedSecondsFromLastLoginTime()
    {
        return MyUtils.getElapsedSeconds(lastLoginTime);
    }

    public int getElapsedLastGenerateEventTime()
    {
        return MyUtils.getElapsedSeconds(lastGenerateEventTime);
    }

    public int getElapsedLastGenerateSpecialEventTime()
    {
        return MyUtils.getElapsedSeconds(lastGenerateSpecialEventTime);
    }

    public int getElapsedLastGenerateStaminaTime()
    {
        return MyUtils.getElapsedSeconds(lastGenerateStaminaTime);
    }

    public int getElapsedLastPaySalaryTime()
    {
        return MyUtils.getElapsedSeconds(lastPaySalaryTime);
    }

    public void increaseSkillPoints()
    {
        skillPoints++;
    }

    /// <summary>
    /// Never goes below zero.
    /// </summary>
    public void decreaseSkillPoints()
    {
        if (skillPoints > 0)
        {
            skillPoints--;
        }
    }

    public void setSkillPoints(int val)
    {
        skillPoints = val;
    }

    public int getSkillPoints()
    {
        return skillPoints;
    }

    // picked resources...
    public void clearPickedResource()
    {
        pickedMoney = 0;
        pickedGems = 0;
        pickedTokens = 0;
        clearPickedMaterials();
        clearPickedItems();
        clearPickedRecipes();
    }

    /// <summary>
    /// Keeps 40% of picked money, gems and materials, rounded to the nearest integer, and loses
    /// tokens, items and recipes. For example 25 money becomes 10, and 3 of a material becomes 1. A
    /// lone material (0.4) rounds to 0 and its entry is removed.
    /// </summary>
    public void decreasePickedResource()
    {
        float factor = 0.4f;
        setPickedMoneyWithFactor(factor);
        setPickedGemsWithFactor(factor);
        pickedTokens = 0;
        setPickedMaterialsWithFactor(factor);
        clearPickedItems();
        clearPickedRecipes();
    }

    public void increasePickedMoney(int val)
    {
        pickedMoney += val;
    }

    public void setPickedMoneyWithFactor(float factor)
    {
        // Only positive values are scaled; zero or negative money is left as is. Mathf.RoundToInt
        // rounds .5 to the even neighbour.
        if (pickedMoney > 0)
        {
            pickedMoney = Mathf.RoundToInt(pickedMoney * factor);
        }
    }

    public int getPickedMoney()
    {
        return pickedMoney;
    }

    public void increasePickedGems(int val)
    {
        pickedGems += val;
    }

    /// <summary>
    /// Caps picked tokens at 1, matching increaseToken for the real balance.
    /// </summary>
    public void increasePickedToken()
    {
        pickedTokens++;
        if (pickedTokens > 1)
        {
            pickedTokens = 1;
        }
    }

    public int getPickedTokens()
    {
        return pickedTokens;
    }

    public void setPickedGemsWithFactor(float factor)
    {
        if (pickedGems > 0)
        {
            pickedGems = Mathf.RoundToInt(pickedGems * factor);
        }
    }

    public int getPickedGems()
    {
        return pickedGems;
    }

    /// <summary>
    /// Returns -1 when there is no player, which getMaxEmployeeNumber divides to 0.
    /// </summary>
    public int getPlayerLevel()
    {
        if (playerData != null)
        {
            return playerData.level;
        }
        return -1;
    }

    public void increasePickedMaterial(ItemMaterial.Type type, int amount)
    {
        if (!pickedMaterials.ContainsKey(type))
        {
            pickedMaterials.Add(type, 0);
        }
        pickedMaterials[type] += amount;
    }

    /// <summary>
    /// Fails without change when the type is missing or holds less than amount. A type spent down
    /// to zero stays in the dictionary.
    /// </summary>
    public bool decreasePickedMaterial(ItemMaterial.Type type, int amount)
    {
        if (pickedMaterials.ContainsKey(type) && pickedMaterials[type] >= amount)
        {
            pickedMaterials[type] -= amount;
            return true;
        }
        return false;
    }

    public Dictionary<ItemMaterial.Type, int> getPickedMaterials()
    {
        return pickedMaterials;
    }

    public void clearPickedMaterials()
    {
        if (pickedMaterials != null)
        {
            pickedMaterials.Clear();
        }
    }

    /// <summary>
    /// Iterates over a copied key list, because removing or replacing entries while enumerating
    /// pickedMaterials.Keys would throw. Amounts that round to zero are removed, not kept as 0.
    /// </summary>
    public void setPickedMaterialsWithFactor(float factor)
    {
        List<ItemMaterial.Type> keys = pickedMaterials.Keys.ToList();
        for (int i = 0; i < keys.Count; ++i)
        {
            ItemMaterial.Type type = keys[i];
            int amount = pickedMaterials[type];
            if (amount > 0)
            {
                amount = Mathf.RoundToInt(amount * factor);
                if (amount == 0)
                {
                    pickedMaterials.Remove(type);
                }
                else
                {
                    pickedMaterials[type] = amount;
                }
            }
        }
    }

    public void addPickedItem(Item item)
    {
        pickedItems.Add(item);
    }

    public List<Item> getPickedItems()
    {
        return pickedItems;
    }

    public void clearPickedItems()
    {
        if (pickedItems != null)
        {
            pickedItems.Clear();
        }
    }

    public void increasePickedRecipe(Recipe rp)
    {
        pickedRecipes.Add(rp);
    }

    public List<Recipe> getPickedRecipes()
    {
        return pickedRecipes;
    }

    public void clearPickedRecipes()
    {
        if (pickedRecipes != null)
        {
            pickedRecipes.Clear();
        }
    }

    /// <summary>
    /// Rebuilds all three market offers once the 2-hour period (7200 seconds) has passed. If less
    /// than 14400 seconds extra have gone by, the anchor moves forward one period, so 8000 seconds
    /// elapsed leaves 800 counted toward the next refresh. Beyond that (elapsed over 21600 seconds)
    /// the anchor snaps to now. Returns true when it refreshed.
    /// </summary>
    public bool checkLastRefreshMaterialProductsTime()
    {
        int elapsedSeconds = getElapsedSecondsFromLastGenerateMaterialProductTime();
        int remainSeconds = 7200 - elapsedSeconds; // 2 hours...
        if (remainSeconds <= 0)
        {
            // need to regenerate it...
            generateAllMaterialProducts();
            if (remainSeconds < -14400)
            {
                resetGenerateMaterialProductTime(-1);
            }
            else
            {
                resetGenerateMaterialProductTime(7200);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Refreshes the tavern every 14400 seconds (4 hours), with the same catch-up rule as the
    /// market offers. On the Steam platform it passes 3 as consumedGems, giving 60% and 15% boost
    /// odds instead of 20% and 5%.
    /// </summary>
    public bool checkLastRefreshTavernTime()
    {
        int elapsedSeconds = getElapsedSecondsFromLastRefreshTavernTime();
        int remainSeconds = 14400 - elapsedSeconds; // 4 hours...
        if (remainSeconds <= 0)
        {
            // need to regenerate it...
            int consumedGems = GameManager.isPlatformSteam() ? 3 : 1;
            generateTavernMonsters(consumedGems);
            if (remainSeconds < -14400)
            {
                resetRefreshTavernTime(-1);
            }
            else
            {
                resetRefreshTavernTime(14400);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Replaces the tavern with 5 new monsters. Each draw of randRate below 20 * consumedGems adds
    /// one growth boost, and a draw below 5 * consumedGems adds a second. With consumedGems 1, a
    /// roll of 3 gives two boosts, 12 gives one and 40 none.
    /// </summary>
    public void generateTavernMonsters(int consumedGems = 1)
    {
        tavernMonsters.Clear();

        bool bBoosted = false;
        for (int i = 0; i < 5; ++i)
        {
            Monster m = GameManager.createNewMonsterData(0);

            // 有機率提升成長參數，機率隨 consumedGems 增加
            if (!bBoosted)
            {
                int randRate = MyUtils.randomInt(100); // 0 ~ 99
                int rateOnce = 20 * consumedGems;
                int rateTwice = 5 * consumedGems;
                if (randRate < rateOnce)
                {
                    m.increaseRandomGrowAttr();
                    if (randRate < rateTwice)
                    {
                        m.increaseRandomGrowAttr();
                    }
                    // After the first boost, later monsters are not boosted, except on the Steam
                    // platform once the tutorial is finished, where each monster rolls.
                    if (!GameManager.isPlatformSteam() || !Tutorial.isFinishedAll())
                    {
                        bBoosted = true;
                    }
                }
            }

            m.assignLevel(m.level, true);
            tavernMonsters.Add(m);
        }
        // The shuffle hides which position got the boost, since boosts can only go to the first
        // monster that rolls well.
        MyUtils.shuffle<Monster>(tavernMonsters);
    }

    public List<Monster> getTavernMonsters()
    {
        return tavernMonsters;
    }

    public void removeTavernMonsterAt(int index)
    {
        tavernMonsters.RemoveAt(index);
    }

    /// <summary>
    /// Refreshes the job centre every 4 hours, or at once when bForce is set. A forced refresh
    /// before the period ends still moves the anchor forward a full 14400 seconds, which pushes the
    /// next automatic refresh back.
    /// </summary>
    public bool checkLastRefreshHrCenterTime(bool bForce = false)
    {
        int elapsedSeconds = getElapsedSecondsFromLastRefreshHrCenterTime();
        int remainSeconds = 14400 - elapsedSeconds; // 4 hours...
        if (remainSeconds <= 0 || bForce)
        {
            // need to regenerate it...
            generateHrEmployees();
            if (remainSeconds < -14400)
            {
                resetRefreshHrCenterTime(-1);
            }
            else
            {
                resetRefreshHrCenterTime(14400);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Always leaves exactly three fresh candidates.
    /// </summary>
    public void generateHrEmployees()
    {
        hrEmployees.Clear();

        for (int i = 0; i < 3; ++i)
        {
            Employee e = Employee.getInstance();
            hrEmployees.Add(e);
        }
    }

    public List<Employee> getHrEmployees()
    {
        return hrEmployees;
    }

    public void removeHrEmployeeAt(int index)
    {
        hrEmployees.RemoveAt(index);
    }

    /// <summary>
    /// Restores every customer and the player with restoreAttributesAndCondition(true).
    /// </summary>
    public void resetAllCustomers()
    {
        foreach (Monster m in customers)
        {
            m.restoreAttributesAndCondition(true);
        }

        if (playerData != null)
        {
            playerData.restoreAttributesAndCondition(true);
        }
    }

    /// <summary>
    /// Refuses a monster already in the list and caps customers at 30.
    /// </summary>
    public bool isAbleToAddCustomer(Monster m)
    {
        if(customers.Contains(m))
        {
            return false;
        }
        return customers.Count < 30;
    }

    public Monster getLeaderMonster()
    {
        Monster m = getCustomerById(leaderGuid);
        return m;
    }

    /// <summary>
    /// A null guid returns null without searching; otherwise it returns the first customer whose
    /// guid compares equal.
    /// </summary>
    public Monster getCustomerById(string guid)
    {
        if (guid != null)
        {
            foreach (Monster m in customers)
            {
                if (m.guid.CompareTo(guid) == 0)
                {
                    return m;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Only objects that isMonster(false) accepts are added. New customers go to the front of the
    /// list and get bCustomer set.
    /// </summary>
    public bool addCustomer(Monster m)
    {
        if (m != null && m.isMonster(false))
        {
            if (isAbleToAddCustomer(m))
            {
                m.bCustomer = true;
                customers.Insert(0, m);
                return true;
            }
            else
            {
                MyUtils.log("the customer number reaches the maximum!");
            }
        }
        else
        {
            MyUtils.logWarning("the monster object is null or not a monster!");
        }
        return false;
    }

    /// <summary>
    /// Besides leaving the list, a removed customer loses bCustomer, and its custom image file is
    /// deleted when hasCustImage is set.
    /// </summary>
    public bool removeCustomer(Monster m)
    {
        if (m != null && m.isMonster(false))
        {
            if (customers.Remove(m))
            {
                m.bCustomer = false;

                // 移除他的自訂圖片
                if (m.hasCustImage)
                {
                    string filePath = m.getCustImageFilePath();
                    MyUtils.deleteFile(filePath);
                }

                return true;
            }
            else
            {
                MyUtils.logWarning("the monster is not in the customer list.");
            }
        }
        else
        {
            MyUtils.logWarning("the monster object is null or not a monster!");
        }
        return false;
    }

    public void clearCustomers()
    {
        customers.Clear();
    }
        
    /// <summary>
    /// Remove then Insert(0) puts m first. A monster that wasn't in the list is inserted as well.
    /// </summary>
    public void moveCustomerIndexToHead(Monster m)
    {
        if (m != null)
        {
            customers.Remove(m);
            customers.Insert(0, m);
        }
        else
        {
            MyUtils.logWarning("the monster object is null!");
        }
    }

    public List<Monster> getCustomers()
    {
        return customers;
    }

    public List<Monster> getFavoriteCustomers()
    {
        List<Monster> list = new List<Monster>();
        foreach (Monster m in customers)
        {
            if (m.bFavorite)
            {
                list.Add(m);
            }
        }
        return list;
    }

    public Employee getEmployeeById(string guid)
    {
        foreach (Employee e in employees)
        {
            if (e.guid.CompareTo(guid) == 0)
            {
                return e;
            }
        }
        return null;
    }

    /// <summary>
    /// One employee slot per 15 player levels, at most 5: level 14 allows 0, level 30 allows 2, and
    /// level 90 would give 6 but is capped to 5.
    /// </summary>
    public int getMaxEmployeeNumber()
    {
        // 每15級可多雇用1人，最多5名
        int num = getPlayerLevel() / 15;
        if (num > 5)
        {
            num = 5;
        }
        return num;
    }

    /// <summary>
    /// Rejects an employee already hired and enforces the level-based maximum from
    /// getMaxEmployeeNumber.
    /// </summary>
    public bool isAbleToAddEmployee(Employee e)
    {
        int maxNum = getMaxEmployeeNumber();
        if (employees.Contains(e))
        {
            return false;
        }
        return employees.Count < maxNum;
    }

    public bool addEmployee(Employee e)
    {
        if (e != null)
        {
            if (isAbleToAddEmployee(e))
            {
                employees.Insert(0, e);
                return true;
            }
            else
            {
                MyUtils.log("the employee number reaches the maximum!");
            }
        }
        else
        {
            MyUtils.logWarning("the employee object is null or not a monster!");
        }
        return false;
    }

    public bool removeEmployee(Employee e)
    {
        if (e != null)
        {
            if (employees.Remove(e))
            {
                return true;
            }
            else
            {
                MyUtils.logWarning("it doesn't exist in the employee list.");
            }
        }
        else
        {
            MyUtils.logWarning("the employee object is null or not a monster!");
        }
        return false;
    }

    public void clearEmployees()
    {
        employees.Clear();
    }

    public List<Employee> getEmployees()
    {
        return employees;
    }

    /// <summary>
    /// New equipment goes to the front unless bFromHead is false.
    /// </summary>
    public void addEquipment(Equipment eq, bool bFromHead = true)
    {
        if (bFromHead)
        {
            equipments.Insert(0, eq);
        }
        else
        {
            equipments.Add(eq);
        }
    }

    public void moveEquipmentToTail(Equipment eq)
    {
        if (equipments.Contains(eq))
        {
            equipments.Remove(eq);
            equipments.Add(eq);
        }
    }

    public void removeEquipment(Equipment eq)
    {
        equipments.Remove(eq);
    }

    public void clearEquipments()
    {
        equipments.Clear();
    }

    /// <summary>
    /// Equipment.Type.Unknown returns the live list itself, so changes to it affect the saved
    /// equipment. Any other type returns a new filtered list.
    /// </summary>
    public List<Equipment> getEquipments(Equipment.Type targetType = Equipment.Type.Unknown)
    {
        if (targetType == Equipment.Type.Unknown)
        {
            return equipments;
        }
        else
        {
            List<Equipment> list = new List<Equipment>();
            foreach (Equipment e in equipments)
            {
                if (e.type == targetType)
                {
                    list.Add(e);
                }
            }
            return list;
        }
    }

    public List<Equipment> getStashEquipments()
    {
        List<Equipment> list = new List<Equipment>();
        foreach (Equipment e in equipments)
        {
            if (e.bStashed)
            {
                list.Add(e);
            }
        }
        return list;
    }

    public List<Equipment> getPresentedEquipments()
    {
        List<Equipment> list = new List<Equipment>();
        foreach (Equipment e in equipments)
        {
            if (e.bStashed == false)
            {
                list.Add(e);
            }
        }
        return list;
    }

    /// <summary>
    /// With bPresented true, stashed decorations are left out; otherwise all are returned.
    /// </summary>
    public List<Decoration> getDecorations(bool bPresented = false)
    {
        List<Decoration> list = new List<Decoration>();
        foreach (Equipment item in equipments)
        {
            if (item.isDecoration())
            {
                Decoration decItem = item as Decoration;
                if (decItem != null)
                {
                    if (!bPresented || (bPresented && !decItem.bStashed))
                    {
                        list.Add(decItem);
                    }
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Returns racks other than chests. A rack matches when targetKind is Unknown, when the rack
    /// accepts Unknown, or when its kind equals targetKind. bPresented drops stashed racks and
    /// bCheckCapable drops racks whose isCapacityEnough is false.
    /// </summary>
    public List<Rack> getRacks(Item.Kind targetKind = Item.Kind.Unknown, bool bPresented = false, bool bCheckCapable = false)
    {
        List<Rack> list = new List<Rack>();
        foreach (Equipment item in equipments)
        {
            if (item.isRack() && !item.isChest())
            {
                Rack rackItem = item as Rack;
                if (rackItem != null)
                {
                    if (targetKind == Item.Kind.Unknown || rackItem.acceptableItemKind == Item.Kind.Unknown || rackItem.acceptableItemKind == targetKind)
                    {
                        if (!bPresented || (bPresented && !rackItem.bStashed))
                        {
                            if (!bCheckCapable || (bCheckCapable && rackItem.isCapacityEnough()))
                            {
                                list.Add(rackItem);
                            }
                        }
                    }
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Like getRacks but only chests, and with no kind filter.
    /// </summary>
    public List<Rack> getChests(bool bPresented = false, bool bCheckCapable = false)
    {
        List<Rack> list = new List<Rack>();
        foreach (Equipment item in equipments)
        {
            if (item.isChest())
            {
                Rack enhanceItem = item as Rack;
                if (enhanceItem != null)
                {
                    if (!bPresented || (bPresented && !enhanceItem.bStashed))
                    {
                        if (!bCheckCapable || (bCheckCapable && enhanceItem.isCapacityEnough()))
                        {
                            list.Add(enhanceItem);
                        }
                    }
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Looks in stashItems first and then asks every rack, chests included, whether it holds the
    /// item.
    /// </summary>
    public bool isShopItemExisted(Item item)
    {
        bool bExisted = false;

        if (!bExisted)
        {
            bExisted = stashItems.Contains(item); // 包含在 沒上架的商品裡
        }

        if (!bExisted)
        {
            foreach (Equipment eq in equipments)
            {
                if (eq.isRack())
                {
                    Rack rack = (Rack)eq;
                    if (rack.isContainItem(item))
                    {
                        bExisted = true;
                        break;
                    }
                }
            }
        }
        return bExisted;
    }

    public List<Item> getShopWeapons()
    {
        return getShopItems(Item.Kind.Weapon);
    }

    public List<Item> getShopArmors()
    {
        return getShopItems(Item.Kind.Armor);
    }

    public List<Item> getShopPotions()
    {
        return getShopItems(Item.Kind.Potion);
    }

    /// <summary>
    /// Includes stashed racks, since getRacks is called with its default bPresented false.
    /// </summary>
    public List<Item> getShopItems(Item.Kind itemKind)
    {
        List<Item> items = new List<Item>();
        List<Rack> racks = getRacks(itemKind); // get all racks regardless of being presented...
        foreach (Rack r in racks)
        {
            items.AddRange(r.getItems());
        }
        return items;
    }

    /// <summary>
    /// Gathers items from all non-chest racks (Kind.Unknown matches every rack) and from all
    /// chests, then applies up to three filters in turn. Disappearing items are dropped when
    /// bSkipDisappear is set. With refItem, only items of the same kind, level and type remain.
    /// Potions are dropped when bSkipPotion is set.
    /// </summary>
    public List<Item> getAllShopItems(bool bSkipDisappear = false, Item refItem = null, bool bSkipPotion = false)
    {
        List<Item> allItems = new List<Item>();

        // for NPC find item...
        List<Item> unknownItems = this.getShopItems(Item.Kind.Unknown); // get all rack items...
        List<Item> chestItems = this.getChestItems(); // get only chest items...
        allItems.AddRange(unknownItems);
        allItems.AddRange(chestItems);

        if (bSkipDisappear)
        {
            List<Item> items = new List<Item>();
            foreach (Item item in allItems)
            {
                if (!item.bDisappear) // exclude any disappear item..
                {
                    items.Add(item);
                }
            }
            allItems = items;
        }

        // 轉職台歸零時，會生成新怪物 並貼上 預設裝備，因此要找出預設開始裝備的 matPoint 道具
        if (refItem != null)
        {
            List<Item> items = new List<Item>();
            Item.Kind kind = refItem.kind;
            int type = Item.getType(refItem);
            int level = refItem.level;
            foreach (Item item in allItems)
            {
                if (item.kind == kind && item.level == level)
                {
                    int itemType = Item.getType(item);
                    if (itemType == type)
                    {
                        items.Add(item);
                    }
                }
            }
            allItems = items;
        }

        if (bSkipPotion) // 略過藥水
        {
            List<Item> items = new List<Item>();
            foreach (Item item in allItems)
            {
                if (item.kind == Item.Kind.Potion)
                {
                    continue;
                }
                items.Add(item);
            }
            allItems = items;
        }
        return allItems;
    }

    /// <summary>
    /// Detaches the item from its rack and clears the item's rack link; items without a rack only
    /// get a warning.
    /// </summary>
    public void removeShopItem(Item item)
    {
        if (item != null)
        {
            if (item.rack != null)
            {
                item.rack.removeItem(item);
                item.rack = null;
            }
            else
            {
                MyJsonObject.logWarning("there is no parent rack object!");
            }
        }
        else
        {
            MyJsonObject.logWarning("item is null!");
        }
    }

    public int getMoney()
    {
        if (playerData != null)
        {
            return playerData.money;
        }
        return 0;
    }

    /// <summary>
    /// Records the income on GameData.instance's current report, which is this object only when
    /// called on the singleton. increaseDailyReportIncome ignores values of zero or less.
    /// </summary>
    public void increaseMoney(int val)
    {
        if (playerData != null)
        {
            playerData.increaseMoney(val);
        }
        instance.increaseDailyReportIncome(val);
    }

    /// <summary>
    /// The cost is recorded only when the player's own decreaseMoney reports success; with no
    /// player it returns false.
    /// </summary>
    public bool decreaseMoney(int val, bool bForce = false)
    {
        if (playerData != null)
        {
            if (playerData.decreaseMoney(val, bForce))
            {
                instance.increaseDailyReportCost(val);
                return true;
            }
        }
        return false;
    }

    public int getGem()
    {
        return gem;
    }

    public void increaseGem(int val)
    {
        gem += val;
        if (gem > 999999)
        {
            gem = 999999;
        }
    }

    public bool decreaseGem(int val)
    {
        if (gem >= val)
        {
            gem -= val;
            return true;
        }
        else
        {
            return false;
        }
    }
    
    public void increaseToken()
    {
        token++;
        if (token > 1)
        {
            token = 1;
        }
    }

    public bool decreaseToken()
    {
        if (token >= 1)
        {
            token--;
            return true;
        }
        else
        {
            return false;
        }
    }

    public int getToken()
    {
        return token;
    }
    
    public void increaseStamina(int val)
    {
        stamina += val;
        if (stamina > 100)
        {
            stamina = 100;
        }
    }

    public bool decreaseStamina(int val)
    {
        if (stamina >= val)
        {
            stamina -= val;
            return true;
        }
        else
        {
            return false;
        }
    }

    public List<Review> getReviews()
    {
        return reviews;
    }

    /// <summary>
    /// The plain mean of each review's score as an int, e.g. scores 3, 4 and 5 give 4.0; 0 with no
    /// reviews.
    /// </summary>
    public float getAvgReviewScores()
    {
        if (reviews.Count > 0)
        {
            int totalCount = reviews.Count;
            int totalScore = 0;

            int scoreLevel = 0;
            foreach (Review r in reviews)
            {
                scoreLevel = (int)r.score;
                totalScore += scoreLevel;
            }
            float val = (float)totalScore / (float)totalCount;
            return val;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// With 31 entries after the insert, the one at index 30 (the oldest) is dropped, keeping 30.
    /// </summary>
    public void addReview(Review r)
    {
        reviews.Insert(0, r); // 插入到索引為0處(最前面的index)
        int maxLines = 30;
        if (reviews.Count > maxLines)
        {
            reviews.RemoveAt(maxLines); // 最後的評價移除
        }
    }

    public void clearReviews()
    {
        reviews.Clear();
    }

    /// <summary>
    /// Clearing always leaves Orc unlocked, so the list is never empty.
    /// </summary>
    public void clearUnlockedCreatureTypes()
    {
        unlockedCreatureTypes.Clear();
        unlockCreatureType(Monster.Type.Orc);
    }

    public List<Monster.Type> getUnlockedCreatureTypes()
    {
        return MyUtils.getKeyList<Monster.Type, int>(unlockedCreatureTypes);
    }

    /// <summary>
    /// Filters the unlocked creatures down to the types Monster.isMonsterType(..., false) accepts.
    /// </summary>
    public List<Monster.Type> getUnlockedMonsterTypes()
    {
        List<Monster.Type> tempList = MyUtils.getKeyList<Monster.Type, int>(unlockedCreatureTypes);
        List<Monster.Type> list = new List<Monster.Type>();
        foreach (Monster.Type mType in tempList)
        {
            if (Monster.isMonsterType(mType, false))
            {
                list.Add(mType);
            }
        }
        return list;
    }

    public bool unlockCreatureType(Monster.Type mType)
    {
        if (!unlockedCreatureTypes.ContainsKey(mType))
        {
            unlockedCreatureTypes.Add(mType, 1);
            return true;
        }
        return false;
    }

    public bool isUnlockedCreatureType(Monster.Type mType)
    {
        return unlockedCreatureTypes.ContainsKey(mType);
    }

    /// <summary>
    /// Resets the unlocks to the four Extra stat attributes.
    /// </summary>
    public void clearUnlockedItemAttrTypes()
    {
        unlockedItemAttrTypes.Clear();
        unlockItemAttrType(ItemAttr.Type.ExtraCon);
        unlockItemAttrType(ItemAttr.Type.ExtraStr);
        unlockItemAttrType(ItemAttr.Type.ExtraDex);
        unlockItemAttrType(ItemAttr.Type.ExtraInt);
    }

    /// <summary>
    /// Type values 1..8 are the weapon and armor types assumed here; the same ranges appear in the
    /// unlearned lists and the achievement checks.
    /// </summary>
    public void learnBasicPrototypes()
    {
        // learn weapon prototypes...
        for (int type = 0; type < 8; ++type)
        {
            Weapon.Type wType = (Weapon.Type)(1 + type);
            learnWeaponPrototype(wType, 1);
        }

        // learn armor prototypes...
        for (int type = 0; type < 8; ++type)
        {
            Armor.Type aType = (Armor.Type)(1 + type);
            learnArmorPrototype(aType, 1);
        }

        // leanr potion prototypes...
        learnPotionPrototype(Potion.Type.Red, 1);
        learnPotionPrototype(Potion.Type.Blue, 1);
    }

    public List<ItemAttr.Type> getUnlockedItemAttrTypes()
    {
        return MyUtils.getKeyList<ItemAttr.Type, int>(unlockedItemAttrTypes);
    }

    public bool unlockItemAttrType(ItemAttr.Type attrType)
    {
        if (!unlockedItemAttrTypes.ContainsKey(attrType))
        {
            unlockedItemAttrTypes.Add(attrType, 1);
            return true;
        }
        return false;
    }

    public bool isUnlockedItemAttrType(ItemAttr.Type attrType)
    {
        return unlockedItemAttrTypes.ContainsKey(attrType);
    }

    public Dictionary<string, int> getLearnedWeaponPrototypes()
    {
        return learnedWeaponPrototypes;
    }

    public List<string> getLearnedWeaponPrototypeList()
    {
        return learnedWeaponPrototypes.Keys.ToList();
    }

    /// <summary>
    /// Returns the weapon types 1..8 with no learned prototype at the given level.
    /// </summary>
    public List<Weapon.Type> getUnlearnedWeaponPrototypeList(int level)
    {
        List<Weapon.Type> list = new List<Weapon.Type>();

        for (int type = 0; type < 8; ++type)
        {
            Weapon.Type wType = (Weapon.Type)(1 + type);
            bool bLearned = isLearnedWeaponPrototype(wType, level);
            if (!bLearned)
            {
                list.Add(wType);
            }
        }
        return list;
    }

    public bool isLearnedWeaponPrototype(Weapon.Type type, int level)
    {
        string keyName = Weapon.getSpriteFilenameByTypeAndLevel(type, level);
        return learnedWeaponPrototypes.ContainsKey(keyName);
    }

    public void learnWeaponPrototype(Weapon.Type type, int level)
    {
        string keyName = Weapon.getSpriteFilenameByTypeAndLevel(type, level);
        if (!learnedWeaponPrototypes.ContainsKey(keyName))
        {
            learnedWeaponPrototypes.Add(keyName, 1);
        }
    }

    public void clearWeaponPrototypes()
    {
        learnedWeaponPrototypes.Clear();
    }

    public Dictionary<string, int> getLearnedArmorPrototypes()
    {
        return learnedArmorPrototypes;
    }

    public List<string> getLearnedArmorPrototypeList()
    {
        return learnedArmorPrototypes.Keys.ToList();
    }

    public List<Armor.Type> getUnlearnedArmorPrototypeList(int level)
    {
        List<Armor.Type> list = new List<Armor.Type>();

        for (int type = 0; type < 8; ++type)
        {
            Armor.Type aType = (Armor.Type)(1 + type);
            bool bLearned = isLearnedArmorPrototype(aType, level);
            if (!bLearned)
            {
                list.Add(aType);
            }
        }
        return list;
    }

    public bool isLearnedArmorPrototype(Armor.Type type, int level)
    {
        string keyName = Armor.getSpriteFilenameByTypeAndLevel(type, level);
        return learnedArmorPrototypes.ContainsKey(keyName);
    }

    public void learnArmorPrototype(Armor.Type type, int level)
    {
        string keyName = Armor.getSpriteFilenameByTypeAndLevel(type, level);
        if (!learnedArmorPrototypes.ContainsKey(keyName))
        {
            learnedArmorPrototypes.Add(keyName, 1);
        }
    }

    public void clearArmorPrototypes()
    {
        learnedArmorPrototypes.Clear();
    }

    /// <summary>
    /// Releases each pioneer's monsters before dropping the pioneers.
    /// </summary>
    public void clearPioneers()
    {
        foreach (Pioneer p in pioneers)
        {
            p.releaseMonsters();
        }
        pioneers.Clear();
    }

    // 在亂數遊戲開始後 對整個遊戲進行更新的流程
    //   - 可透過設定 bRealTime 為 true，來決定實際行時之效果
    public void increaseGameElapsedSeconds(int seconds = 1, bool bRealTime = false)
    {
        int _secondsToAdd = seconds;
        if (bRealTime)
        {
            int timeFactor = GameManager.getGameTimeFactor();
            _secondsToAdd *= timeFactor;
        }

        gameElapsedSeconds += _secondsToAdd;
        
        // decrease timer for pioneers...
        foreach (Pioneer p in pioneers)
        {
            p.decreaseRemainTime(_secondsToAdd);
        }

        // call this every seconds...
        if (checkExpiredAcceptedJobs(_secondsToAdd))
        {
            if (GameScene.instance != null)
            {
                GameScene.instance.updateEventArea();
            }
        }
        // call this every seconds...
        if (checkExpiredJobs(_secondsToAdd))
        {
            if (MarketScene.instance != null)
            {
                MarketScene.instance.showJobScrolls();
            }
        }

        // Only one day rolls over per call. Adding 1000 seconds at 86000 leaves 600 and counts one
        // day. A remainder still above 86400 rolls over on later calls.
        if (gameElapsedSeconds > 86400) // 1 day = 86400 sec...
        {
            gameElapsedSeconds -= 86400;
            gameElapsedDays += 1;

            passedDays += 1;

            // every day to increase worked days...
            foreach (Employee employee in this.getEmployees())
            {
                employee.increaseWorkedDays(1);
            }

            // archive ...
            archiveCurrReport();

            // to generate new job each day...
            int jobAmount = MyUtils.randomInt(3);
            bool bGenerateJob = false;
            for (int i = 0; i < jobAmount; ++i)
            {
                Job j = generateJob();
                if (j != null)
                {
                    bGenerateJob = true;
                }
            }

            if (bGenerateJob)
            {
                if (MarketScene.instance != null)
                {
                    MarketScene.instance.showJobScrolls();
                }
            }

            // for steam
            if (GameManager.isPlatformSteam())
            {
                TimeSpan reduceTime = TimeSpan.FromSeconds(-14400);

                // 強制讓求職者列表更新...
                lastRefreshHrCenterTime = MyUtils.getNowDate();
                lastRefreshHrCenterTime = lastRefreshHrCenterTime.Add(reduceTime);

                // 強制讓轉職台上的怪物更新...
                lastRefreshTavernTime = MyUtils.getNowDate();
                lastRefreshTavernTime = lastRefreshTavernTime.Add(reduceTime);

                // 強制讓市場上的素材更新...
                lastGenerateMaterialProductTime = MyUtils.getNowDate();
                reduceTime = TimeSpan.FromSeconds(-7200);
                lastGenerateMaterialProductTime = lastGenerateMaterialProductTime.Add(reduceTime);

                // new quest...
                GameManager.createNewQuest();
            }
        }
    }

    // for PlayerState...
    public void clearSkillData()
    {
        skillDic.Clear();
    }

    /// <summary>
    /// Clears spent skills and refunds one point per level beyond the first, counting summitLv:
    /// level 20 with summitLv 5 gives 24 points.
    /// </summary>
    public void resetSkillData()
    {
        if (playerData != null)
        {
            int playerLv = playerData.level + playerData.summitLv;
            clearSkillData(); // 清除已點過的點數...
            setSkillPoints(playerLv - 1); // 重設為所有等級加總的分數
        }
    }

    public Dictionary<PlayerSkill.Type, int> getSkillData()
    {
        return skillDic;
    }

    /// <summary>
    /// Stores the given dictionary itself; null is rejected with a warning and the old data kept.
    /// </summary>
    public void setSkillData(Dictionary<PlayerSkill.Type, int> aDic)
    {
        if (aDic != null)
        {
            skillDic = aDic;
        }
        else
        {
            MyJsonObject.logWarning("the data is null!");
        }
    }

    public int getSkillLevel(PlayerSkill.Type skillType)
    {
        if (skillDic != null && skillDic.ContainsKey(skillType))
        {
            return skillDic[skillType];
        }
        return 0;
    }

    public void setSettingVal(string key, int val)
    {
        if (settingDic != null)
        {
            settingDic[key] = val;
        }
    }

    public int getSettingVal(string key)
    {
        if (settingDic != null && settingDic.ContainsKey(key))
        {
            return settingDic[key];
        }
        return -1;
    }
    // end  -------

    // --------

    public Dictionary<BossItem.Type, int> getToolData()
    {
        return toolDic;
    }

    public int getToolLevel(BossItem.Type type)
    {
        if (toolDic.ContainsKey(type))
        {
            return toolDic[type];
        }
        return 0;
    }

    /// <summary>
    /// Creates the tool at level 1 on first use, otherwise adds one, and returns the new level.
    /// </summary>
    public int increaseToolLevel(BossItem.Type type)
    {
        if (toolDic.ContainsKey(type))
        {
            toolDic[type]++;
        }
        else
        {
            toolDic[type] = 1;
        }
        return toolDic[type];
    }

    public void setToolLevel(BossItem.Type type, int level)
    {
        toolDic[type] = level;
    }

    // --------

    public Dictionary<string, int> getLearnedPotionPrototypes()
    {
        return learnedPotionPrototypes;
    }

    public List<string> getLearnedPotionPrototypeList()
    {
        return learnedPotionPrototypes.Keys.ToList();
    }

    public bool isLearnedPotionPrototype(Potion.Type type, int level)
    {
        string keyName = Potion.getSpriteFilenameByTypeAndLevel(type, level);
        return learnedPotionPrototypes.ContainsKey(keyName);
    }

    /// <summary>
    /// Covers potion types 1..18, unlike the 8 weapon and armor types.
    /// </summary>
    public List<Potion.Type> getUnlearnedPotionPrototypeList(int level)
    {
        List<Potion.Type> list = new List<Potion.Type>();

        for (int i = 0; i < 18; ++i)
        {
            Potion.Type pType = (Potion.Type)(1 + i);
            bool bLearned = isLearnedPotionPrototype(pType, level);
            if (!bLearned)
            {
                list.Add(pType);
            }
        }
        return list;
    }

    public void learnPotionPrototype(Potion.Type type, int level)
    {
        string keyName = Potion.getSpriteFilenameByTypeAndLevel(type, level);
        if (!learnedPotionPrototypes.ContainsKey(keyName))
        {
            learnedPotionPrototypes.Add(keyName, 1);
        }
    }

    public void clearPotionPrototypes()
    {
        learnedPotionPrototypes.Clear();
    }

    public Dictionary<ItemMaterial.Type, int> getMaterials()
    {
        return materials;
    }

    public void clearMaterials()
    {
        materials.Clear();
    }

    public int getMaterialNumber(ItemMaterial.Type type)
    {
        if(materials.ContainsKey(type))
        {
            return materials[type];
        }
        return 0;
    }

    /// <summary>
    /// Creates the entry with amount when the type is new.
    /// </summary>
    public void increaseMaterial(ItemMaterial.Type type, int amount = 1)
    {
        if (materials.ContainsKey(type))
        {
            materials[type] += amount;
        }
        else
        {
            materials.Add(type, amount);
        }
    }

    /// <summary>
    /// Fails without change when the type is missing or short. A type used up to zero keeps its
    /// entry, which still counts toward unlock_material in checkAchievements.
    /// </summary>
    public bool decreaseMaterial(ItemMaterial.Type type, int amount)
    {
        if (materials.ContainsKey(type))
        {
            int curAmount = materials[type];
            if (curAmount >= amount)
            {
                materials[type] -= amount;
                return true;
            }
        }
        return false;
    }
        
    public void logMaterials()
    {
        MyUtils.log("=====================[log materials]======================");
        foreach (ItemMaterial.Type type in materials.Keys)
        {
            int amount = materials[type];
            MyUtils.log("[" + type + "] = " + amount);
        }
    }

    /// <summary>
    /// Fills the list with 1..30 and shuffles it, giving each land index a random but fixed monster
    /// type.
    /// </summary>
    private void initLandAssociatedMonsterTypes()
    {
        landAssociatedMonsterTypes = new List<int>();
        for (int i = 0; i < 30; ++i)
        {
            int monTmpId = 1 + i;
            landAssociatedMonsterTypes.Add(monTmpId);
        }
        MyUtils.shuffle<int>(landAssociatedMonsterTypes);
    }

    /// <summary>
    /// Accepts land indexes 1 up to the list size and reads element index - 1, so land 3 uses
    /// element 2. Other indexes return Monster.Type.Unknown.
    /// </summary>
    public Monster.Type getLandAssociatedMonster(int landIndex)
    {
        if (landIndex - 1 < landAssociatedMonsterTypes.Count && landIndex > 0)
        {
            Monster.Type monsterType = (Monster.Type)landAssociatedMonsterTypes[landIndex - 1];
            return monsterType;
        }
        return Monster.Type.Unknown;
    }

    /// <summary>
    /// Creates the land's list on first use and skips materials already listed.
    /// </summary>
    public void addLandRevealedMaterial(int landIndex, ItemMaterial.Type matType)
    {
        List<ItemMaterial.Type> matTypeList = null;
        if (landRevealedMaterials.ContainsKey(landIndex))
        {
            matTypeList = landRevealedMaterials[landIndex];
        }
        else
        {
            matTypeList = new List<ItemMaterial.Type>();
            landRevealedMaterials[landIndex] = matTypeList;
            MyUtils.log("create new material list....");
        }

        if (matTypeList != null)
        {
            if (!matTypeList.Contains(matType))
            {
                matTypeList.Add(matType);
            }
        }
    }

    /// <summary>
    /// Returns null, not an empty list, for a land with nothing revealed.
    /// </summary>
    public List<ItemMaterial.Type> getRevealedMaterials(int landIndex)
    {
        if (landRevealedMaterials.ContainsKey(landIndex))
        {
            return landRevealedMaterials[landIndex];
        }
        return null;
    }

    public void addUnlockedLandIndex(int index)
    {
        if (index > 0 && !unlockedLandIndexs.Contains(index))
        {
            unlockedLandIndexs.Add(index);
        }
    }

    public List<int> getUnlockedLandIndexs()
    {
        return unlockedLandIndexs;
    }

    public bool isUnlockedLandIndex(int index)
    {
        return unlockedLandIndexs.Contains(index);
    }

    public void clearUnlockedLandIndex()
    {
        unlockedLandIndexs.Clear();
    }

    /// <summary>
    /// Uses the type * 1000 + level code; marking the same type and level twice adds nothing.
    /// </summary>
    public void setEquipmentTypeAsViewed(Equipment.Type type, int level)
    {
        if (!isEquipmentTypeViewed(type, level))
        {
            int val = (int)type * 1000 + level;
            viewedEquipments.Add(val);
        }
    }

    public bool isEquipmentTypeViewed(Equipment.Type type, int level)
    {
        int val = (int)type * 1000 + level;
        return viewedEquipments.Contains(val);
    }

    public List<Quest> getQuests()
    {
        return quests;
    }

    /// <summary>
    /// Refuses a seventh quest and returns false.
    /// </summary>
    public bool addQuest(Quest q)
    {
        if (quests.Count < 6)
        {
            quests.Add(q);
            return true;
        }
        return false;
    }

    public void removeQuest(Quest q)
    {
        quests.Remove(q);
    }

    public void clearQuests()
    {
        quests.Clear();
    }

    // for testing...
    public void testing_setRandomValue()
    {
        playerData.money = MyUtils.randomInt(77777) + 10000;
        playerData.exp = MyUtils.randomInt(77777) + 10000;
        gem = MyUtils.randomInt(77777) + 10000;
        token = 1;
    }

    // achievement kit ...
    public List<Achievement> getAchievementList()
    {
        JsonData jsonData = Singleton<GameManager>.Instance.getAchievementBasicDatas();
        if (jsonData != null && jsonData.IsArray)
        {
            List<JsonData> list = jsonData.AsArray;
            List<Achievement> achList = new List<Achievement>();
            foreach (JsonData item in list)
            {
                Achievement ach = new Achievement();

                ach.key = item["key"].AsString;
                List<JsonData> goalData = item["goal"].AsArray;
                for (int i = 0; i < 3; ++i)
                {
                    ach.goalArray[i] = goalData[i].AsInt;
                }
                List<JsonData> rewardData = item["reward"].AsArray;
                for (int i = 0; i < 3; i++)
                {
                    ach.rewardArray[i] = rewardData[i].AsInt;
                }

                if (this.achievementCondDic.ContainsKey(ach.key))
                {
                    int cond = this.achievementCondDic[ach.key];
                    ach.setCondition(cond);
                }
                else
                {
                    ach.setCondition(0);
                }

                if (this.achievementDic.ContainsKey(ach.key))
                {
                    int val = this.achievementDic[ach.key];
                    ach.setValue(val);
                }
                else
                {
                    ach.setValue(0);
                }
                achList.Add(ach);
            }
            return achList;
        }
        return null;
    }

    public void clearAchievementConditions()
    {
        achievementCondDic.Clear();
    }

    /// <summary>
    /// Adds to the stored progress, starting from 0 for a new key; increaseAchievementCondition
    /// counts up by one the same way.
    /// </summary>
    public void increaseAchievementValue(string key, int value)
    {
        if (!achievementDic.ContainsKey(key))
        {
            achievementDic[key] = 0;
        }
        achievementDic[key] += value;
    }

    public void increaseAchievementCondition(string key)
    {
        if (!achievementCondDic.ContainsKey(key))
        {
            achievementCondDic[key] = 0;
        }
        achievementCondDic[key] += 1;
    }

    /// <summary>
    /// Counts the item under its kind and sets "merchant" to the sum of all three totals. An item
    /// of any other kind adds to no total but still counts as sold in the daily report.
    /// </summary>
    public void increaseTotalSoldItems(Item item)
    {
        if (item != null)
        {
            switch (item.kind)
            {
                case Item.Kind.Weapon:
                    totalSoldWeapons += 1;
                    break;
                case Item.Kind.Armor:
                    totalSoldArmors += 1;
                    break;
                case Item.Kind.Potion:
                    totalSoldPotions += 1;
                    break;
            }
            
            achievementDic["merchant"] = totalSoldWeapons + totalSoldArmors + totalSoldPotions;
            
            increaseDailyReportSoldCount();
        }
        else
        {
            MyJsonObject.logWarning("the item is null!");
        }
    }

    // tip ...
    public Dictionary<string, int> getTipCountDic()
    {
        return tipCountDic;
    }

    /// <summary>
    /// Counts up to max (99 by default) and then stops, returning the current count.
    /// </summary>
    public int increaseTipCount(string key, int max = 99)
    {
        if (!tipCountDic.ContainsKey(key))
        {
            tipCountDic[key] = 0;
        }

        if (tipCountDic[key] < max)
        {
            tipCountDic[key] += 1;
        }
        return tipCountDic[key];
    }

    /// <summary>
    /// Only updates keys already present; unknown keys get a warning and are not created.
    /// </summary>
    public void setTipCount(string key, int val)
    {
        if (tipCountDic.ContainsKey(key))
        {
            tipCountDic[key] = val;
        }
        else
        {
            MyJsonObject.logWarning(key + " doesn't exist.");
        }
    }

    public int getTipCount(string key)
    {
        if (tipCountDic.ContainsKey(key))
        {
            return tipCountDic[key];
        }
        return 0;
    }

    public void clearTipCount()
    {
        tipCountDic.Clear();
    }

    // for daily reward
    public void setDailyRewardClaimed(int day, bool bClaimed)
    {
        string key = day.ToString();
        dailyRewardClaimedDic[key] = (bClaimed ? 1 : 0);
    }

    // 是否已領取某日獎勵
    public bool getDailyRewardClaimed(int day)
    {
        string key = day.ToString();
        if (dailyRewardClaimedDic.ContainsKey(key))
        {
            int val = dailyRewardClaimedDic[key];
            return (val == 1 ? true : false);
        }
        return false;
    }

    /// <summary>
    /// Joins the guids with commas, e.g. ["a", "b"] becomes "a,b". A null list leaves the team
    /// unchanged, and an empty list is stored as an empty string.
    /// </summary>
    public void setTeamData(int index, List<string> monsterIds)
    {
        if (monsterIds == null)
        {
            return;
        }

        string val = string.Empty;
        int i = 0;
        foreach (string guid in monsterIds)
        {
            if (i > 0)
            {
                val += ",";
            }
            val += guid;
            i++;
        }
        teamDic[index] = val;
    }

    /// <summary>
    /// Splits the stored string back on commas. A stored empty string splits into one empty entry,
    /// and a missing index gives an empty list.
    /// </summary>
    public List<string> getTeamData(int index)
    {
        List<string> list = new List<string>();
        if (teamDic.ContainsKey(index))
        {
            string val = teamDic[index];
            if (val != null)
            {
                string[] guidArray = val.Split(',');
                foreach (string guid in guidArray)
                {
                    list.Add(guid);
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Resolves each guid through getCustomerById; guids that no longer match a customer are
    /// skipped with a warning.
    /// </summary>
    public List<Monster> getTeamMonsterList(int index)
    {
        List<Monster> list = new List<Monster>();
        List<string> guidList = getTeamData(index);
        foreach (string guid in guidList)
        {
            Monster m = getCustomerById(guid);
            if (m != null)
            {
                list.Add(m);
            }
            else
            {
                MyJsonObject.logWarning("cannot get the monster data by id: " + guid);
            }
        }
        return list;
    }

    // story ...
    public void clearStoryTrigged()
    {
        storyDic.Clear();
    }

    public bool isStoryTriggered(StoryView.Index index)
    {
        int val = (int)index;
        if (storyDic.ContainsKey(val))
        {
            return storyDic[val];
        }
        return false;
    }

    public void setStoryTriggered(StoryView.Index index)
    {
        int val = (int)index;
        storyDic[val] = true;
    }

    public void clearNews()
    {
        newsDic.Clear();
    }

    public bool isNewsRead(int pkey)
    {
        return newsDic != null && newsDic.ContainsKey(pkey);
    }

    public void setNewsRead(int pkey)
    {
        if (newsDic != null && !newsDic.ContainsKey(pkey))
        {
            newsDic.Add(pkey, true);
        }
    }

    // redeem code ...
    public void clearRedeemCodeDic()
    {
        redeemCodeDic.Clear();
    }
        
    public bool isRedeemCodeUsed(string code)
    {
        return redeemCodeDic.ContainsKey(code);
    }

    public bool setRedeemCodeAsUsed(string code)
    {
        if (!redeemCodeDic.ContainsKey(code))
        {
            redeemCodeDic.Add(code, 1);
            return true;
        }
        return false;
    }

    // shop lands...
    public void clearUnlockedShopLands()
    {
        shopLandDic.Clear();
    }

    public void unlockShopLand(int index)
    {
        if (!shopLandDic.ContainsKey(index))
        {
            shopLandDic.Add(index, true);
        }
    }

    /// <summary>
    /// Unlocked only when the entry exists and holds true.
    /// </summary>
    public bool isShopLandUnlocked(int index)
    {
        bool unlocked = true;
        return shopLandDic.ContainsKey(index) && shopLandDic[index] == unlocked;
    }

    public Dictionary<int, bool> getShopLandDic()
    {
        return shopLandDic;
    }

    // kill boss ...
    public Dictionary<Monster.Type, bool> getKillBossDic()
    {
        return killBossDic;
    }

    public void clearKillBossDic()
    {
        killBossDic.Clear();
    }

    /// <summary>
    /// The final boss is the one of type Monster.Type.King.
    /// </summary>
    public bool isFinalBossKilled()
    {
        return isBossKilled(Monster.Type.King);
    }

    public bool isBossKilled(Monster.Type mType)
    {
        if (killBossDic.ContainsKey(mType))
        {
            return killBossDic[mType];
        }
        return false;
    }

    public void setBossKilled(Monster.Type mType)
    {
        killBossDic[mType] = true;
    }

    // prototype familiar ...
    public void clearPrototypeFamiliarDic()
    {
        prototypeFamiliarDic.Clear();
    }

    /// <summary>
    /// Builds the key as "Kind_type_level" and raises the count by one, up to 3.
    /// </summary>
    public void increasePrototypeFamiliar(Item.Kind kind, int type, int level)
    {
        string key = kind.ToString() + "_" + type + "_" + level;
        if (prototypeFamiliarDic.ContainsKey(key))
        {
            int val = prototypeFamiliarDic[key];
            if (val < 3)
            {
                prototypeFamiliarDic[key] = val + 1;
            }
        }
        else
        {
            prototypeFamiliarDic.Add(key, 1);
        }
    }

    public int getPrototypeFamiliar(Item.Kind kind, int type, int level)
    {
        string key = kind.ToString() + "_" + type + "_" + level;
        if (prototypeFamiliarDic.ContainsKey(key))
        {
            return prototypeFamiliarDic[key];
        }
        return 0;
    }

    // --------

    public void increaseTotalVisitedCustomers()
    {
        totalVisitedCustomers += 1;
        achievementDic["popular_shop"] = totalVisitedCustomers;
    }

    public void increaseTotalInvitedCustomers()
    {
        totalInvitedCustomers += 1;
        achievementDic["speecher"] = totalInvitedCustomers;
    }

    public void increaseTotalRecommendItems()
    {
        totalRecommendItems += 1;
        achievementDic["salesman"] = totalRecommendItems;
    }

    public void increaseTotalCatchedThieves()
    {
        totalCatchedThieves += 1;
        achievementDic["thief_catcher"] = totalCatchedThieves;
    }

    public void increaseTotalCatchedPissedCustomers()
    {
        totalCatchedPissedCustomers += 1;
        achievementDic["pissed_customer_catcher"] = totalCatchedPissedCustomers;
    }

    /// <summary>
    /// Unlike its neighbours, this total has no achievement key.
    /// </summary>
    public void increaseTotalEarnedMoney(int number)
    {
        totalEarnedMoney += number;
    }

    // --------

    public void increaseTotalSlotMachineWinMoney(int number)
    {
        totalSlotMachineWinMoney += number;
        achievementDic["gambler"] = totalSlotMachineWinMoney;
    }

    public void increaseTotalStockEarnedMoney(int number)
    {
        totalStockEarnedMoney += number;
        achievementDic["stock_broker"] = totalStockEarnedMoney;
    }

    // --------

    public void increaseTotalMadeWeapons()
    {
        totalMadeWeapons += 1;
        achievementDic["weapon_maker"] = totalMadeWeapons;
    }

    public void increaseTotalMadeArmors()
    {
        totalMadeArmors += 1;
        achievementDic["armor_maker"] = totalMadeArmors;
    }

    public void increaseTotalMadePotions()
    {
        totalMadePotions += 1;
        achievementDic["potion_maker"] = totalMadePotions;
    }

    public void increaseTotalMadeEpicItems()
    {
        totalMadeEpicItems += 1;
        achievementDic["epic_item_maker"] = totalMadeEpicItems;
    }

    // --------

    public void increaseTotalEnchantCount()
    {
        totalEnchantCount += 1;
        achievementDic["enchanter"] = totalEnchantCount;
    }

    public void increaseTotalRepairCount()
    {
        totalRepairCount += 1;
        achievementDic["repairer"] = totalRepairCount;
    }

    public void increaseTotalUpgradeCount()
    {
        totalUpgradeCount += 1;
        achievementDic["upgrader"] = totalUpgradeCount;
    }

    // --------

    public void increaseTotalAdventures()
    {
        totalAdventures += 1;
        achievementDic["adventurer"] = totalAdventures;
    }

    // --------

    public void increaseTotalCollectedGarbages()
    {
        totalCollectedGarbages += 1;
        achievementDic["scavenger"] = totalCollectedGarbages;
    }

    public void increaseTotalCollectedGoldCoins(int value)
    {
        totalCollectedGoldCoins += value;
        achievementDic["gold_collector"] = totalCollectedGoldCoins;
    }

    public void increaseTotalCollectedItems()
    {
        totalCollectedItems += 1;
        achievementDic["item_collector"] = totalCollectedItems;
    }

    public void increaseTotalCuttedTrees()
    {
        totalCuttedTrees += 1;
        achievementDic["woodcutter"] = totalCuttedTrees;
    }

    public void increaseTotalDugRocks()
    {
        totalDugRocks += 1;
        achievementDic["miner"] = totalDugRocks;
    }

    public void increaseTotalCollectedHerbs()
    {
        totalCollectedHerbs += 1;
        achievementDic["gatherer"] = totalCollectedHerbs;
    }

    // --------

    public void increaseTotalKilledEnemies()
    {
        totalKilledEnemies += 1;
        achievementDic["killer"] = totalKilledEnemies;
    }

    // --------

    public void increaseTotalInvitedTavernMonsters()
    {
        totalInvitedTavernMonsters += 1;
        achievementDic["headhunter"] = totalInvitedTavernMonsters;
    }

    // --------

    public void setMaxVillageWave(int wave)
    {
        if (wave > maxVillageWave)
        {
            maxVillageWave = wave;
            achievementDic["village_assaulter"] = maxVillageWave;
        }
    }

    // --------

    public bool isSystemTimeError() // 超過10分鐘
    {
        bool bError = System.Math.Abs(systemTimeAdjustment) > 600; // 600 = seconds (10 minutes) ...
        return bError;
    }

    /// <summary>
    /// Snaps every piece of equipment's material timer to now, so time gained from a changed clock
    /// can't produce materials.
    /// </summary>
    public void resetPartialDataByErrorSystemTime()
    {
        // 清除 物品的生產時間...
        List<Equipment> eqList = getEquipments(Equipment.Type.Unknown);
        foreach (Equipment eq in eqList)
        {
            eq.resetGenerateMaterialTime(-1);
        }
    }

    /// <summary>
    /// Does nothing when stocks already exist, so calling it from both init and parseJSON is
    /// harmless.
    /// </summary>
    public void initStocks()
    {
        if (stocks.Count == 0)
        {
            for (int i = 0; i < 15; ++i)
            {
                Stock st = Stock.getInstance(i);
                stocks.Add(st);
            }
        }
    }

    public void clearStocks()
    {
        stocks.Clear();
    }

    /// <summary>
    /// Allows at most 2 carriages; returns false at the limit.
    /// </summary>
    public bool increaseCarriageCount()
    {
        if (carriageCount < 2)
        {
            carriageCount++;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Counts learned prototypes over the full grids: weapon and armor types 1..8 at levels 1..10
    /// (up to 80 each) and potion types 1..18 at levels 1..5 (up to 90). The counts replace any
    /// stored values.
    /// </summary>
    public void checkPrototypeAchievements()
    {
        int count = 0;
        for (int type = 0; type < 8; ++type)
        {
            for (int level = 0; level < 10; ++level)
            {
                Weapon.Type weaType = (Weapon.Type)(1 + type);
                int itemLevel = 1 + level;
                if (isLearnedWeaponPrototype(weaType, itemLevel))
                {
                    count++;
                }
            }
        }
        achievementDic["weapon_master"] = count;

        count = 0;
        for (int i = 0; i < 8; ++i)
        {
            for (int j = 0; j < 10; ++j)
            {
                Armor.Type arType = (Armor.Type)(1 + i);
                int itemLevel = 1 + j;
                if (isLearnedArmorPrototype(arType, itemLevel))
                {
                    count++;
                }
            }
        }
        achievementDic["armor_master"] = count;

        count = 0;
        for (int i = 0; i < 18; ++i)
        {
            for (int j = 0; j < 5; ++j)
            {
                Potion.Type potType = (Potion.Type)(1 + i);
                int itemLevel = 1 + j;
                if (isLearnedPotionPrototype(potType, itemLevel))
                {
                    count++;
                }
            }
        }
        achievementDic["potion_master"] = count;
    }

    /// <summary>
    /// Counts type/level pairs whose familiarity has reached 3, the cap in
    /// increasePrototypeFamiliar, over the same grids as checkPrototypeAchievements.
    /// </summary>
    public void checkPrototypeGrandmasterAchievements()
    {
        int count = 0;
        for (int type = 0; type < 8; ++type)
        {
            for (int level = 0; level < 10; ++level)
            {
                Weapon.Type weaType = (Weapon.Type)(1 + type);
                int itemLevel = 1 + level;
                int familiarVal = getPrototypeFamiliar(Item.Kind.Weapon, (int)weaType, itemLevel);
                if (familiarVal >= 3)
                {
                    count++;
                }
            }
        }
        achievementDic["weapon_grandmaster"] = count;

        count = 0;
        for (int type = 0; type < 8; ++type)
        {
            for (int level = 0; level < 10; ++level)
            {
                Armor.Type armType = (Armor.Type)(1 + type);
                int itemLevel = 1 + level;
                int familiarVal = getPrototypeFamiliar(Item.Kind.Armor, (int)armType, itemLevel);
                if (familiarVal >= 3)
                {
                    count++;
                }
            }
        }
        achievementDic["armor_grandmaster"] = count;

        count = 0;
        for (int type = 0; type < 18; ++type)
        {
            for (int level = 0; level < 5; ++level)
            {
                Potion.Type potType = (Potion.Type)(1 + type);
                int itemLevel = 1 + level;
                int familiarVal = getPrototypeFamiliar(Item.Kind.Potion, (int)potType, itemLevel);
                if (familiarVal >= 3)
                {
                    count++;
                }
            }
        }
        achievementDic["potion_grandmaster"] = count;
    }

    /// <summary>
    /// Copies current snapshots into achievementDic: lands, money, gems, unlocked creatures and
    /// material types. Rating counts only with more than 20 reviews, as the average times 10, so
    /// 4.27 becomes 43.
    /// </summary>
    public void checkAchievements()
    {
        if (unlockedLandIndexs != null)
        {
            achievementDic["explorer"] = unlockedLandIndexs.Count;
        }

        achievementDic["richman"] = getMoney();
        achievementDic["jeweler"] = gem;

        if (reviews.Count > 20)
        {
            achievementDic["good_rating"] = Mathf.RoundToInt(getAvgReviewScores() * 10);
        }

        achievementDic["unlock_creature"] = unlockedCreatureTypes.Count;
        achievementDic["unlock_material"] = materials.Count;
        achievementDic["headhunter"] = totalInvitedTavernMonsters;
    }

    /// <summary>
    /// True when some achievement has reached its goal but has not yet been won.
    /// </summary>
    public bool isHaveReachedAchievement()
    {
        List<Achievement> list = getAchievementList();
        foreach (Achievement ach in list)
        {
            if (ach.isReachGoal() && !ach.isWon())
            {
                return true;
            }
        }
        return false;
    }

    public void unlockAllCreatureTypes()
    {
        List<Monster.Type> list = Monster.getAllCreatureTypes(false);
        foreach (Monster.Type mType in list)
        {
            if (!unlockedCreatureTypes.ContainsKey(mType))
            {
                unlockedCreatureTypes.Add(mType, 1);
            }
        }
    }
        
    public void unlockAllItemAttrTypes()
    {
        List<ItemAttr.Type> list = ItemAttr.getAllTypeList();
        foreach (ItemAttr.Type aType in list)
        {
            if (!unlockedItemAttrTypes.ContainsKey(aType))
            {
                unlockedItemAttrTypes.Add(aType, 1);
            }
        }
    }

    /// <summary>
    /// Stores the colour as a hex string, overwriting any colour already saved in that slot.
    /// </summary>
    public void saveColor(int index, Color color)
    {
        string hexColorStr = MyUtils.Color2Hex(color);
        if (savedColorDic.ContainsKey(index))
        {
            savedColorDic[index] = hexColorStr;
        }
        else
        {
            savedColorDic.Add(index, hexColorStr);
        }
    }

    /// <summary>
    /// Returns Color.clear for a slot never saved.
    /// </summary>
    public Color getSavedColor(int index)
    {
        if (savedColorDic.ContainsKey(index))
        {
            string hexColorStr = savedColorDic[index];
            Color color =  MyUtils.Hex2Color(hexColorStr);
            return color;
        }
        return Color.clear;
    }

    public void setWallColor(Color color)
    {
        _setShopDisplayColor("wall", color);
    }

    public void setFloorColor(Color color)
    {
        _setShopDisplayColor("floor", color);
    }

    public void setInnerFloorColor(Color color)
    {
        _setShopDisplayColor("inner_floor", color);
    }

    public void setDoorColor(Color color)
    {
        _setShopDisplayColor("door", color);
    }

    public void setCabinetColor(Color color)
    {
        _setShopDisplayColor("cabinet", color);
    }

    public void setDepositoryColor(Color color)
    {
        _setShopDisplayColor("depository", color);
    }

    /// <summary>
    /// Stores a shop colour as a hex string under its category name.
    /// </summary>
    private void _setShopDisplayColor(string category, Color color)
    {
        string hexColorStr = MyUtils.Color2Hex(color);
        if (shopColorDic.ContainsKey(category))
        {
            shopColorDic[category] = hexColorStr;
        }
        else
        {
            shopColorDic.Add(category, hexColorStr);
        }
    }

    public Color getWallColor()
    {
        return _getShopDisplayColor("wall");
    }

    public Color getFloorColor()
    {
        return _getShopDisplayColor("floor");
    }

    public Color getInnerFloorColor()
    {
        return _getShopDisplayColor("inner_floor");
    }

    public Color getDoorColor()
    {
        return _getShopDisplayColor("door");
    }

    public Color getCabinetColor()
    {
        return _getShopDisplayColor("cabinet");
    }

    public Color getDepositoryColor()
    {
        return _getShopDisplayColor("depository");
    }

    /// <summary>
    /// Saved colours win; otherwise each known category falls back to its Const default and any
    /// other name to white.
    /// </summary>
    private Color _getShopDisplayColor(string category)
    {
        if (shopColorDic.ContainsKey(category))
        {
            string hexColorStr = shopColorDic[category];
            Color color = MyUtils.Hex2Color(hexColorStr);
            return color;
        }

        // default color ...
        if (category == "wall")
        {
            return Const.SHOP_WALL_COLOR;
        }
        else if (category == "floor")
        {
            return Const.SHOP_FLOOR_COLOR;
        }
        else if (category == "inner_floor")
        {
            return Const.SHOP_INNER_FLOOR_COLOR;
        }
        else if (category == "door")
        {
            return Const.SHOP_DOOR_COLOR;
        }
        else if (category == "cabinet")
        {
            return Const.SHOP_CABINET_COLOR;
        }
        else if (category == "depository")
        {
            return Const.SHOP_DEPOSITORY_COLOR;
        }
        else
        {
            return MyColor.white;
        }
    }

    public void savePurchasedCustImg(string key)
    {
        if (!purchasedCustImgDic.ContainsKey(key))
        {
            purchasedCustImgDic.Add(key, true);
        }
    }

    public bool isPurchasedCustImgExisted(string key)
    {
        return purchasedCustImgDic.ContainsKey(key);
    }

    public void clearPurchasedCustImgDic()
    {
        purchasedCustImgDic.Clear();
    }

    public void clearSavedColor()
    {
        savedColorDic.Clear();
    }

    public void setTshirtColor(Color color)
    {
        tshirtColor = MyUtils.Color2Hex(color);
    }

    /// <summary>
    /// Returns white when no shirt colour is stored.
    /// </summary>
    public Color getTshirtColor()
    {
        if (tshirtColor != null)
        {
            return MyUtils.Hex2Color(tshirtColor);
        }
        return Color.white;
    }

    public void clearTshirtColor()
    {
        tshirtColor = null;
    }

    // 每天的收支報表...
    public void increaseDailyReportCost(int value)
    {
        if (value > 0 && currReport != null)
        {
            currReport.cost += value;
        }
    }

    public void increaseDailyReportIncome(int value)
    {
        if (value > 0 && currReport != null)
        {
            currReport.income += value;
        }
    }

    public void increaseDailyReportVisits()
    {
        if (currReport != null)
        {
            currReport.visits++;
        }
    }

    public void increaseDailyReportSoldCount()
    {
        if (currReport != null)
        {
            currReport.soldCount++;
        }
    }

    /// <summary>
    /// Index 0 is the most recently archived report.
    /// </summary>
    public DailyReport getLatestReport()
    {
        if (dailyReports.Count > 0)
        {
            return dailyReports[0];
        }
        return null;
    }

    /// <summary>
    /// Archives the running report once a day has passed, i.e. gameElapsedDays is nonzero and at
    /// least the report's day. It keeps 14 reports: with 14 stored, delCount is 1 and the oldest is
    /// removed before the new one goes in front. The next report's day is gameElapsedDays + 1.
    /// Returns the archived report, or null when nothing happened.
    /// </summary>
    public DailyReport archiveCurrReport()
    {
        if (gameElapsedDays != 0 && gameElapsedDays >= currReport.day)
        {
            int delCount = dailyReports.Count - 14 +1;
            for (int i = 0; i < delCount; ++i)
            {
                dailyReports.RemoveAt(dailyReports.Count - 1);
            }

            DailyReport  report = currReport;
            report.day = gameElapsedDays;

            currReport = DailyReport.getInstance();
            currReport.day = gameElapsedDays + 1;
            
            if (report != null)
            {
                dailyReports.Insert(0, report);
            }
            return report;
        }
        return null;
    }

    public void clearDailyReports()
    {
        dailyReports.Clear();
    }

    public int getDifficultyLevel()
    {
        return difficultyLevel;
    }

    public void setDifficultyLevel(int val)
    {
        difficultyLevel = val;
    }

    /// <summary>
    /// Stops at 2.
    /// </summary>
    public void increaseDifficultyLevel()
    {
        if (difficultyLevel < 2)
        {
            difficultyLevel += 1;
        }
    }
    
    /// <summary>
    /// Drops challenges joined more than 259200 seconds (3 days) ago, then returns the remaining
    /// keys. The expired keys are collected first because removing during enumeration of
    /// joinedChallengeDic.Keys would throw.
    /// </summary>
    public List<int> getJoinedChallengePkeyList()
    {
        // 移除過期的活動 (與登入API的流程相同)
        List<int> removeKeys = new List<int>();
        foreach (int pkey in joinedChallengeDic.Keys)
        {
            Challenge c = joinedChallengeDic[pkey];
            int elapsedSeconds = c.getElaspedSeconds(); // 從 參加時開始的秒數...

            // 過期者移除
            if (elapsedSeconds > 259200) //  3days = 259200 seconds...
            {
                removeKeys.Add(pkey);
                MyJsonObject.log("############## pkey-[" + pkey + "] has expired!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
            }
        }

        // 真正移除...
        foreach (int pkey in removeKeys)
        {
            joinedChallengeDic.Remove(pkey);
        }

        return joinedChallengeDic.Keys.ToList();
    }

    /// <summary>
    /// Adding a pkey already present replaces its challenge.
    /// </summary>
    public void addJoinedChallenge(int pkey, Challenge c)
    {
        string nowStr = MyUtils.getNow();
        if (joinedChallengeDic.ContainsKey(pkey))
        {
            joinedChallengeDic[pkey] = c;
        }
        else
        {
            joinedChallengeDic.Add(pkey, c);
        }
    }

    public bool updateJoinedChallengeAsClaimed(int pkey)
    {
        if (joinedChallengeDic.ContainsKey(pkey))
        {
            Challenge c = joinedChallengeDic[pkey];
            c.status = Challenge.Status.HasClaimedReward;
            joinedChallengeDic[pkey] = c;
            return true;
        }
        return false;
    }

    public bool removeJoinedChallenge(int pkey)
    {
        if (joinedChallengeDic.ContainsKey(pkey))
        {
            joinedChallengeDic.Remove(pkey);
            return true;
        }
        return false;
    }

    public bool hasCliamedChallengeReward(int pkey)
    {
        if (joinedChallengeDic.ContainsKey(pkey))
        {
            Challenge c = joinedChallengeDic[pkey];
            return (c.status == Challenge.Status.HasClaimedReward);
        }
        return false;
    }

    /// <summary>
    /// Seconds left in the 8-hour (28800 s) wait since the last help, e.g. 3 hours after help gives
    /// 18000. It goes negative once the wait has passed and is 0 for a friend never helped.
    /// </summary>
    public int getFriendHelpRemainTime(string friendUid)
    {
        if (friendHelpDic.ContainsKey(friendUid))
        {
            string nowStr = friendHelpDic[friendUid];
            DateTime d = MyUtils.parseTimestamp(nowStr, "yyyy-MM-dd HH:mm:ss");
            int elapsed = MyUtils.getElapsedSeconds(d);
            return 28800 - elapsed;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Removes any old entry before adding, which records the current time for the friend.
    /// </summary>
    public void markFriendHelp(string friendUid)
    {
        if (friendHelpDic.ContainsKey(friendUid))
        {
            friendHelpDic.Remove(friendUid);
        }
        friendHelpDic.Add(friendUid, MyUtils.getNow());
    }

    public void unmarkFriendHelp(string friendUid)
    {
        if (friendHelpDic.ContainsKey(friendUid))
        {
            friendHelpDic.Remove(friendUid);
        }
    }

    #endregion

    ////////////////////////////////////////////////////////

    #region Implement MyJsonObject

    public override JsonData toJSON()
    {
        JsonData jsonData = new JsonData();
        jsonData.SetJsonType(JsonType.Object);

        if (playerData != null)
        {
            jsonData["playerData"] = playerData.toJSON();
        }

        if (applicationVersion != null)
        {
            jsonData["applicationVersion"] = new JsonData(applicationVersion);
        }
        jsonData["bFullVersion"] = new JsonData(bFullVersion);

        // currReport and the three makers are written without a null check.
        jsonData["currReport"] = currReport.toJSON();

        jsonData["weaponMaker"] = weaponMaker.toJSON();
        jsonData["armorMaker"] = armorMaker.toJSON();
        jsonData["potionMaker"] = potionMaker.toJSON();

        jsonData["weaponMakerDisplayLevelMin"] = new JsonData(weaponMakerDisplayLevelMin);
        jsonData["armorMakerDisplayLevelMin"] = new JsonData(armorMakerDisplayLevelMin);
        jsonData["potionMakerDisplayLevelMin"] = new JsonData(potionMakerDisplayLevelMin);
            
        jsonData["playElaspedSeconds"] = new JsonData(playElaspedSeconds);

        jsonData["gameElapsedDays"] = new JsonData(gameElapsedDays);
        jsonData["gameElapsedSeconds"] = new JsonData(gameElapsedSeconds);
        jsonData["passedDays"] = new JsonData(passedDays);
        jsonData["bNewGame"] = new JsonData(bNewGame);

        jsonData["startPlayingTime"] = new JsonData(MyUtils.getTimestamp(startPlayingTime));

        jsonData["lastGenerateGarbageTime"] = new JsonData(MyUtils.getTimestamp(lastGenerateGarbageTime));
        jsonData["lastGenerateMaterialProductTime"] = new JsonData(MyUtils.getTimestamp(lastGenerateMaterialProductTime));
        jsonData["lastGenerateRewardVideoTime"] = new JsonData(MyUtils.getTimestamp(lastGenerateRewardVideoTime));
        jsonData["lastGenerateQuestTime"] = new JsonData(MyUtils.getTimestamp(lastGenerateQuestTime));
        jsonData["lastRefreshTavernTime"] = new JsonData(MyUtils.getTimestamp(lastRefreshTavernTime));
        jsonData["lastRefreshHrCenterTime"] = new JsonData(MyUtils.getTimestamp(lastRefreshHrCenterTime));
        jsonData["lastLoginTime"] = new JsonData(MyUtils.getTimestamp(lastLoginTime));
        jsonData["lastDailyRewardCheckedDate"] = new JsonData(MyUtils.getTimestamp(lastDailyRewardCheckedDate));
        jsonData["lastGenerateEventTime"] = new JsonData(MyUtils.getTimestamp(lastGenerateEventTime));
        jsonData["lastGenerateSpecialEventTime"] = new JsonData(MyUtils.getTimestamp(lastGenerateSpecialEventTime));
        jsonData["lastGenerateStaminaTime"] = new JsonData(MyUtils.getTimestamp(lastGenerateStaminaTime));
        jsonData["lastPaySalaryTime"] = new JsonData(MyUtils.getTimestamp(lastPaySalaryTime));
        jsonData["lastTriggerQuizTime"] = new JsonData(MyUtils.getTimestamp(lastTriggerQuizTime));

        jsonData["difficultyLevel"] = new JsonData(difficultyLevel);
        jsonData["gem"] = new JsonData(gem);
        jsonData["token"] = new JsonData(token);
        jsonData["skillPoints"] = new JsonData(skillPoints);

        jsonData["unlockedLandIndex"] = new JsonData(unlockedLandIndex);
        jsonData["mapCenterX"] = new JsonData(mapCenterX);
        jsonData["mapCenterY"] = new JsonData(mapCenterY);
        jsonData["remainRewardVideo"] = new JsonData(remainRewardVideo);

        jsonData["tutorialState"] = new JsonData(tutorialState);
        jsonData["serialLoginDays"] = new JsonData(serialLoginDays);
        jsonData["selectedTeamIndex"] = new JsonData(selectedTeamIndex);
        jsonData["stamina"] = new JsonData(stamina);
        jsonData["systemTimeAdjustment"] = new JsonData(systemTimeAdjustment);
        jsonData["carriageCount"] = new JsonData(carriageCount);
        jsonData["carpetLevel"] = new JsonData(carpetLevel);
        if (tshirtColor != null)
        {
            jsonData["tshirtColor"] = new JsonData(tshirtColor);
        }
        jsonData["slotMachineWinMoney"] = new JsonData(slotMachineWinMoney);

        if (leaderGuid != null)
        {
            jsonData["leaderGuid"] = new JsonData(leaderGuid);
        }

        jsonData["jobs"] = List2JsonArray<Job>(jobs);
        jsonData["acceptedJobs"] = List2JsonArray<Job>(acceptedJobs);
        jsonData["quests"] = List2JsonArray<Quest>(quests);
        jsonData["reviews"] = List2JsonArray<Review>(reviews);
        jsonData["equipments"] = List2JsonArray<Equipment>(equipments);
        jsonData["garbages"] = List2JsonArray<Garbage>(garbages);
        jsonData["stashItems"] = List2JsonArray<Item>(stashItems);

        jsonData["lostItems"] = List2JsonArray<Item>(lostItems);
        jsonData["lostGolds"] = List2JsonArray<int>(lostGolds);
        jsonData["lostMaterials"] = List2JsonArray<int>(lostMaterials); // enum

        jsonData["materialProducts"] = List2JsonArray<MaterialProduct>(materialProducts);
        jsonData["unlockedLandIndexs"] = List2JsonArray<int>(unlockedLandIndexs);
        jsonData["hrEmployees"] = List2JsonArray<Employee>(hrEmployees);
        jsonData["employees"] = List2JsonArray<Employee>(employees);
        jsonData["tavernMonsters"] = List2JsonArray<Monster>(tavernMonsters);
        jsonData["customers"] = List2JsonArray<Monster>(customers);
        jsonData["viewedEquipments"] = List2JsonArray<int>(viewedEquipments);
        jsonData["matchedArenaUidList"] = List2JsonArray<string>(matchedArenaUidList);
        jsonData["landAssociatedMonsterTypes"] = List2JsonArray<int>(landAssociatedMonsterTypes);
        jsonData["pioneers"] = List2JsonArray<Pioneer>(pioneers);
        jsonData["stocks"] = List2JsonArray<Stock>(stocks);

        jsonData["dailyReports"] = List2JsonArray<DailyReport>(dailyReports);

        jsonData["settingDic"] = Dic2JsonObject<string, int>(settingDic);
        jsonData["skillDic"] = Dic2JsonObject<PlayerSkill.Type, int>(skillDic);
        jsonData["toolDic"] = Dic2JsonObject<BossItem.Type, int>(toolDic);
        jsonData["materials"] = Dic2JsonObject<ItemMaterial.Type, int>(materials);
        jsonData["unlockedCreatureTypes"] = Dic2JsonObject<Monster.Type, int>(unlockedCreatureTypes);
        jsonData["unlockedItemAttrTypes"] = Dic2JsonObject<ItemAttr.Type, int>(unlockedItemAttrTypes);
        jsonData["learnedWeaponPrototypes"] = Dic2JsonObject<string, int>(learnedWeaponPrototypes);
        jsonData["learnedArmorPrototypes"] = Dic2JsonObject<string, int>(learnedArmorPrototypes);
        jsonData["learnedPotionPrototypes"] = Dic2JsonObject<string, int>(learnedPotionPrototypes);

        jsonData["achievementDic"] = Dic2JsonObject<string, int>(achievementDic);
        jsonData["achievementCondDic"] = Dic2JsonObject<string, int>(achievementCondDic);
        jsonData["tipCountDic"] = Dic2JsonObject<string, int>(tipCountDic);
        jsonData["dailyRewardClaimedDic"] = Dic2JsonObject<string, int>(dailyRewardClaimedDic);
        jsonData["teamDic"] = Dic2JsonObject<int, string>(teamDic);
        jsonData["storyDic"] = Dic2JsonObject<int, bool>(storyDic);
        jsonData["shopLandDic"] = Dic2JsonObject<int, bool>(shopLandDic);
        jsonData["killBossDic"] = Dic2JsonObject<Monster.Type, bool>(killBossDic);
        jsonData["prototypeFamiliarDic"] = Dic2JsonObject<string, int>(prototypeFamiliarDic);
        jsonData["redeemCodeDic"] = Dic2JsonObject<string, int>(redeemCodeDic);
        jsonData["savedColorDic"] = Dic2JsonObject<int, string>(savedColorDic); // 20170726 自訂盆栽顏色
        jsonData["shopColorDic"] = Dic2JsonObject<string, string>(shopColorDic); // 20170726 自訂店面顏色
        jsonData["purchasedCustImgDic"] = Dic2JsonObject<string, bool>(purchasedCustImgDic); // 20170730 自訂角色列表
        jsonData["newsDic"] = Dic2JsonObject<int, bool>(newsDic); // 20180221
        jsonData["joinedChallengeDic"] = Dic2JsonObject<int, Challenge>(joinedChallengeDic); // 20180222
        jsonData["friendHelpDic"] = Dic2JsonObject<string, string>(friendHelpDic);
        {
            // JSON object keys are strings, so each land index is written with ToString and parsed
            // back with Int32.TryParse.
            JsonData landRevealedMatJson = new JsonData();
            landRevealedMatJson.SetJsonType(JsonType.Object);
            foreach (int landIndex in landRevealedMaterials.Keys)
            {
                List<ItemMaterial.Type> matTypeList = landRevealedMaterials[landIndex];
                JsonData jd = List2JsonArray<ItemMaterial.Type>(matTypeList);
                landRevealedMatJson[landIndex.ToString()] = jd;
            }
            jsonData["landRevealedMaterials"] = landRevealedMatJson;
        }
            
        jsonData["pickedMoney"] = new JsonData(pickedMoney);
        jsonData["pickedGems"] = new JsonData(pickedGems);
        jsonData["pickedTokens"] = new JsonData(pickedTokens);
        jsonData["pickedMaterials"] = Dic2JsonObject<ItemMaterial.Type, int>(pickedMaterials);
        jsonData["pickedItems"] = List2JsonArray<Item>(pickedItems);
        jsonData["pickedRecipes"] = List2JsonArray<Recipe>(pickedRecipes);

        jsonData["totalSoldWeapons"] = new JsonData(totalSoldWeapons);
        jsonData["totalSoldArmors"] = new JsonData(totalSoldArmors);
        jsonData["totalSoldPotions"] = new JsonData(totalSoldPotions);
        jsonData["totalVisitedCustomers"] = new JsonData(totalVisitedCustomers);
        jsonData["totalInvitedCustomers"] = new JsonData(totalInvitedCustomers);
        jsonData["totalRecommendItems"] = new JsonData(totalRecommendItems);
        jsonData["totalCatchedThieves"] = new JsonData(totalCatchedThieves);
        jsonData["totalCatchedPissedCustomers"] = new JsonData(totalCatchedPissedCustomers);
        jsonData["totalEarnedMoney"] = new JsonData(totalEarnedMoney);

        jsonData["totalMadeWeapons"] = new JsonData(totalMadeWeapons);
        jsonData["totalMadeArmors"] = new JsonData(totalMadeArmors);
        jsonData["totalMadePotions"] = new JsonData(totalMadePotions);
        jsonData["totalMadeEpicItems"] = new JsonData(totalMadeEpicItems);

        jsonData["totalEnchantCount"] = new JsonData(totalEnchantCount);
        jsonData["totalRepairCount"] = new JsonData(totalRepairCount);
        jsonData["totalUpgradeCount"] = new JsonData(totalUpgradeCount);
        
        jsonData["totalCollectedGarbages"] = new JsonData(totalCollectedGarbages);
        jsonData["totalCollectedGoldCoins"] = new JsonData(totalCollectedGoldCoins);
        jsonData["totalCollectedItems"] = new JsonData(totalCollectedItems);
        jsonData["totalCuttedTrees"] = new JsonData(totalCuttedTrees);
        jsonData["totalDugRocks"] = new JsonData(totalDugRocks);
        jsonData["totalCollectedHerbs"] = new JsonData(totalCollectedHerbs);

        jsonData["totalInvitedTavernMonsters"] = new JsonData(totalInvitedTavernMonsters);

        jsonData["totalSlotMachineWinMoney"] = new JsonData(totalSlotMachineWinMoney);
        jsonData["totalStockEarnedMoney"] = new JsonData(totalStockEarnedMoney);

        jsonData["totalAdventures"] = new JsonData(totalAdventures);
        jsonData["totalDeadCount"] = new JsonData(totalDeadCount);
        jsonData["totalKilledEnemies"] = new JsonData(totalKilledEnemies);
        jsonData["totalKilledEliteEnemies"] = new JsonData(totalKilledEliteEnemies);
        jsonData["totalKilledHumanBosses"] = new JsonData(totalKilledHumanBosses);

        jsonData["totalOpenedNormalChests"] = new JsonData(totalOpenedNormalChests);
        jsonData["totalOpenedMagicChests"] = new JsonData(totalOpenedMagicChests);
        jsonData["totalOpenedRareChests"] = new JsonData(totalOpenedRareChests);
        jsonData["totalOpenedEpicChests"] = new JsonData(totalOpenedEpicChests);

        jsonData["maxVillageWave"] = new JsonData(maxVillageWave);

        return jsonData;
    }

    /// <summary>
    /// Fills this object from a save. playerData is read without a ContainsKey check, and any
    /// exception is logged and turns into false. Every other key is optional and keeps the field's
    /// default when missing. It expects a freshly constructed object, as parseJsonData provides.
    /// </summary>
    public override bool parseJSON(JsonData jsonData)
    {
        try
        {
            IDictionary<string, JsonData> jsonObj = jsonData.AsObject;

            playerData = new Monster();
            playerData.parseJSON(jsonObj["playerData"]);

            if (jsonObj.ContainsKey("applicationVersion"))
            {
                applicationVersion = jsonObj["applicationVersion"].AsString;
            }
        
            if (jsonObj.ContainsKey("bFullVersion"))
            {
                bFullVersion = jsonObj["bFullVersion"].AsBool;
            }

            // The report and the makers are always replaced, with defaults when their keys are
            // absent.
            currReport = DailyReport.getInstance();
            if (jsonObj.ContainsKey("currReport"))
            {
                currReport.parseJSON(jsonObj["currReport"]);
            }

            weaponMaker = new ItemMaker();
            if (jsonObj.ContainsKey("weaponMaker"))
            {
                weaponMaker.parseJSON(jsonObj["weaponMaker"]);
            }

            armorMaker = new ItemMaker();
            if (jsonObj.ContainsKey("armorMaker"))
            {
                armorMaker.parseJSON(jsonObj["armorMaker"]);
            }

            potionMaker = new ItemMaker();
            if (jsonObj.ContainsKey("potionMaker"))
            {
                potionMaker.parseJSON(jsonObj["potionMaker"]);
            }

            if (jsonObj.ContainsKey("weaponMakerDisplayLevelMin"))
            {
                weaponMakerDisplayLevelMin = jsonObj["weaponMakerDisplayLevelMin"].AsInt;
            }
            if (jsonObj.ContainsKey("armorMakerDisplayLevelMin"))
            {
                armorMakerDisplayLevelMin = jsonObj["armorMakerDisplayLevelMin"].AsInt;
            }
            if (jsonObj.ContainsKey("potionMakerDisplayLevelMin"))
            {
                potionMakerDisplayLevelMin = jsonObj["potionMakerDisplayLevelMin"].AsInt;
            }

            if (jsonObj.ContainsKey("playElaspedSeconds"))
            {
                playElaspedSeconds = jsonObj["playElaspedSeconds"].AsFloat;
            }

            if (jsonObj.ContainsKey("gameElapsedDays"))
            {
                gameElapsedDays = jsonObj["gameElapsedDays"].AsInt;
            }
            if (jsonObj.ContainsKey("gameElapsedSeconds"))
            {
                gameElapsedSeconds = jsonObj["gameElapsedSeconds"].AsInt;
            }
            if (jsonObj.ContainsKey("passedDays"))
            {
                passedDays = jsonObj["passedDays"].AsInt;
            }

            if (jsonObj.ContainsKey("bNewGame"))
            {
                bNewGame = jsonObj["bNewGame"].AsBool;
            }

            if (jsonObj.ContainsKey("startPlayingTime"))
            {
                // Uses the same fixed format for every timestamp below.
                startPlayingTime = MyUtils.parseTimestamp(jsonObj["startPlayingTime"].ToString(), "yyyy-MM-dd HH:mm:ss");
            }

            if (jsonObj.ContainsKey("lastGenerateGarbageTime"))
            {
                lastGenerateGarbageTime = MyUtils.parseTimestamp(jsonObj["lastGenerateGarbageTime"].ToString(), "yyyy-MM-dd HH:mm:ss");
            }
            if (jsonObj.ContainsKey("lastGenerateMaterialProductTime"))
            {
                lastGenerateMaterialProductTime = MyUtils.parseTimestamp(jsonObj["lastGenerateMaterialProductTime"].ToString(), "yyyy-MM-dd HH:mm:ss");
            }
            if (jsonObj.ContainsKey("lastGenerateRewardVideoTime"))
            {
                lastGenerateRewardVideoTime = MyUtils.parseTimestamp(jsonObj["lastGenerateRewardVideoTime"].ToString(), "yyyy-MM-dd HH:mm:ss");
            }
            if (jsonObj.ContainsKey("lastGenerateQuestTime"))
            {
                lastGenerateQuestTime = MyUtils.parseTimestamp(jsonObj["lastGenerateQuestTime"].ToString(), "yyyy-MM-dd HH:mm:ss");
            }
            if (jsonObj.ContainsKey("lastRefreshTavernTime"))
            {
                lastRefreshTavernTime = MyUtils.parseTimestamp(jsonObj["lastRefreshTavernTime"].ToString(), "yyyy-MM-dd HH:mm:ss");
            }
            if (jsonObj.ContainsKey("lastRefreshHrCenterTime"))
            {
                lastRefreshHrCenterTime = MyUtils.parseTimestamp(jsonObj["lastRefreshHrCenterTime"].ToString(), "yyyy-MM-dd HH:mm:ss");
            }
            if (jsonObj.ContainsKey("lastLoginTime"))
            {
                lastLoginTime = MyUtils.parseTimestamp(jsonObj["lastLoginTime"].ToString(), "yyyy-MM-dd HH:mm:ss");
            }
            if (jsonObj.ContainsKey("lastDailyRewardCheckedDate"))
            {
                lastDailyRewardCheckedDate = MyUtils.parseTimestamp(jsonObj["lastDailyRewardCheckedDate"].ToString(), "yyyy-MM-dd HH:mm:ss");
            }
            if (jsonObj.ContainsKey("lastGenerateEventTime"))
            {
                lastGenerateEventTime = MyUtils.parseTimestamp(jsonObj["lastGenerateEventTime"].ToString(), "yyyy-MM-dd HH:mm:ss");
            }
            if (jsonObj.ContainsKey("lastGenerateSpecialEventTime"))
            {
                lastGenerateSpecialEventTime = MyUtils.parseTimestamp(jsonObj["lastGenerateSpecialEventTime"].ToString(), "yyyy-MM-dd HH:mm:ss");
            }
            if (jsonObj.ContainsKey("lastGenerateStaminaTime"))
            {
                lastGenerateStaminaTime = MyUtils.parseTimestamp(jsonObj["lastGenerateStaminaTime"].ToString(), "yyyy-MM-dd HH:mm:ss");
            }
            if (jsonObj.ContainsKey("lastPaySalaryTime"))
            {
                lastPaySalaryTime = MyUtils.parseTimestamp(jsonObj["lastPaySalaryTime"].ToString(), "yyyy-MM-dd HH:mm:ss");
            }
            if (jsonObj.ContainsKey("lastTriggerQuizTime"))
            {
                lastTriggerQuizTime = MyUtils.parseTimestamp(jsonObj["lastTriggerQuizTime"].ToString(), "yyyy-MM-dd HH:mm:ss");
            }

            if (jsonObj.ContainsKey("difficultyLevel"))
            {
                difficultyLevel = jsonObj["difficultyLevel"].AsInt;
            }
            if (jsonObj.ContainsKey("gem"))
            {
                gem = jsonObj["gem"].AsInt;
            }
            if (jsonObj.ContainsKey("token"))
            {
                token = jsonObj["token"].AsInt;
            }
            if (jsonObj.ContainsKey("skillPoints"))
            {
                skillPoints = jsonObj["skillPoints"].AsInt;
            }

            if (jsonObj.ContainsKey("unlockedLandIndex"))
            {
                unlockedLandIndex = jsonObj["unlockedLandIndex"].AsInt;
            }

            if (jsonObj.ContainsKey("mapCenterX"))
            {
                mapCenterX = jsonObj["mapCenterX"].AsFloat;
            }
            if (jsonObj.ContainsKey("mapCenterY"))
            {
                mapCenterY = jsonObj["mapCenterY"].AsFloat;
            }
            if (jsonObj.ContainsKey("remainRewardVideo"))
            {
                remainRewardVideo = jsonObj["remainRewardVideo"].AsInt;
            }

            if (jsonObj.ContainsKey("tutorialState"))
            {
                tutorialState = jsonObj["tutorialState"].AsInt;
            }
            if (jsonObj.ContainsKey("serialLoginDays"))
            {
                serialLoginDays = jsonObj["serialLoginDays"].AsInt;
            }
            if (jsonObj.ContainsKey("selectedTeamIndex"))
            {
                selectedTeamIndex = jsonObj["selectedTeamIndex"].AsInt;
            }
            if (jsonObj.ContainsKey("stamina"))
            {
                stamina = jsonObj["stamina"].AsInt;
            }
            if (jsonObj.ContainsKey("systemTimeAdjustment"))
            {
                systemTimeAdjustment = jsonObj["systemTimeAdjustment"].AsInt;
            }
            if (jsonObj.ContainsKey("carriageCount"))
            {
                carriageCount = jsonObj["carriageCount"].AsInt;
            }
            if (jsonObj.ContainsKey("carpetLevel"))
            {
                carpetLevel = jsonObj["carpetLevel"].AsInt;
            }
            if (jsonObj.ContainsKey("tshirtColor") && jsonObj["tshirtColor"] != null)
            {
                tshirtColor = jsonObj["tshirtColor"].AsString;
            }
            if (jsonObj.ContainsKey("slotMachineWinMoney"))
            {
                slotMachineWinMoney = jsonObj["slotMachineWinMoney"].AsInt;
            }

            if (jsonObj.ContainsKey("leaderGuid") && jsonObj["leaderGuid"] != null)
            {
                leaderGuid = jsonObj["leaderGuid"].AsString;
            }

            if (jsonObj.ContainsKey("jobs"))
            {
                jobs = JsonArray2List<Job>(jsonObj["jobs"]);
            }
            if (jsonObj.ContainsKey("acceptedJobs"))
            {
                acceptedJobs = JsonArray2List<Job>(jsonObj["acceptedJobs"]);
            }
            if (jsonObj.ContainsKey("quests"))
            {
                quests = JsonArray2List<Quest>(jsonObj["quests"]);
            }
            if (jsonObj.ContainsKey("reviews"))
            {
                reviews = JsonArray2List<Review>(jsonObj["reviews"]);
            }
            if (jsonObj.ContainsKey("garbages"))
            {
                garbages = JsonArray2List<Garbage>(jsonObj["garbages"]);
            }
            if (jsonObj.ContainsKey("stashItems"))
            {
                // Item lists go through GameManager.parseItemListJson, presumably because their
                // entries may be different Item subclasses; a null result becomes an empty list.
                stashItems = Singleton<GameManager>.Instance.parseItemListJson(jsonObj["stashItems"].AsArray);
            }
            if (stashItems == null)
            {
                stashItems = new List<Item>();
            }

            if (jsonObj.ContainsKey("lostItems"))
            {
                lostItems = Singleton<GameManager>.Instance.parseItemListJson(jsonObj["lostItems"].AsArray);
            }
            if (jsonObj.ContainsKey("lostGolds"))
            {
                lostGolds = JsonArray2IntList(jsonObj["lostGolds"]);
            }
            if (jsonObj.ContainsKey("lostMaterials"))
            {
                lostMaterials = JsonArray2IntList(jsonObj["lostMaterials"]);
            }

            if (jsonObj.ContainsKey("materialProducts"))
            {
                materialProducts = JsonArray2List<MaterialProduct>(jsonObj["materialProducts"]);
            }
            if (jsonObj.ContainsKey("unlockedLandIndexs"))
            {
                unlockedLandIndexs = JsonArray2IntList(jsonObj["unlockedLandIndexs"]);
            }
            if (jsonObj.ContainsKey("hrEmployees"))
            {
                hrEmployees = JsonArray2List<Employee>(jsonObj["hrEmployees"]);
            }
            if (jsonObj.ContainsKey("employees"))
            {
                employees = JsonArray2List<Employee>(jsonObj["employees"]);
            }
            if (jsonObj.ContainsKey("tavernMonsters"))
            {
                tavernMonsters = JsonArray2List<Monster>(jsonObj["tavernMonsters"]);
            }
            if (jsonObj.ContainsKey("customers"))
            {
                customers = JsonArray2List<Monster>(jsonObj["customers"]);
            }
            if (jsonObj.ContainsKey("viewedEquipments"))
            {
                viewedEquipments = JsonArray2IntList(jsonObj["viewedEquipments"]);
            }
            if (jsonObj.ContainsKey("matchedArenaUidList"))
            {
                matchedArenaUidList = JsonArray2StringList(jsonObj["matchedArenaUidList"]);
            }
            if (jsonObj.ContainsKey("landAssociatedMonsterTypes"))
            {
                landAssociatedMonsterTypes = JsonArray2IntList(jsonObj["landAssociatedMonsterTypes"]);
            }
            if (jsonObj.ContainsKey("pioneers"))
            {
                pioneers = JsonArray2List<Pioneer>(jsonObj["pioneers"]);
            }
            if (jsonObj.ContainsKey("stocks"))
            {
                stocks = JsonArray2List<Stock>(jsonObj["stocks"]);
            }
            // A save with no stocks gets the default 15.
            if (stocks.Count == 0)
            {
                this.initStocks();
            }
            if (jsonObj.ContainsKey("dailyReports"))
            {
                dailyReports = JsonArray2List<DailyReport>(jsonObj["dailyReports"]);
            }

            if (jsonObj.ContainsKey("settingDic"))
            {
                settingDic = JsonObject2Dic(jsonObj["settingDic"]);
            }
            if (jsonObj.ContainsKey("skillDic"))
            {
                skillDic = JsonObject2Dic<PlayerSkill.Type, int>(jsonObj["skillDic"]);
            }
            if (jsonObj.ContainsKey("toolDic"))
            {
                toolDic = JsonObject2Dic<BossItem.Type, int>(jsonObj["toolDic"]);
            }
            if (jsonObj.ContainsKey("materials"))
            {
                materials = JsonObject2Dic<ItemMaterial.Type, int>(jsonObj["materials"]);
            }
            if (jsonObj.ContainsKey("unlockedCreatureTypes"))
            {
                unlockedCreatureTypes = JsonObject2Dic<Monster.Type, int>(jsonObj["unlockedCreatureTypes"]);
            }
            if (jsonObj.ContainsKey("unlockedItemAttrTypes"))
            {
                unlockedItemAttrTypes = JsonObject2Dic<ItemAttr.Type, int>(jsonObj["unlockedItemAttrTypes"]);
            }
            if (jsonObj.ContainsKey("learnedWeaponPrototypes"))
            {
                learnedWeaponPrototypes = JsonObject2Dic(jsonObj["learnedWeaponPrototypes"]);
            }
            if (jsonObj.ContainsKey("learnedArmorPrototypes"))
            {
                learnedArmorPrototypes = JsonObject2Dic(jsonObj["learnedArmorPrototypes"]);
            }
            if (jsonObj.ContainsKey("learnedPotionPrototypes"))
            {
                learnedPotionPrototypes = JsonObject2Dic(jsonObj["learnedPotionPrototypes"]);
            }

            if (jsonObj.ContainsKey("achievementDic"))
            {
                achievementDic = JsonObject2Dic(jsonObj["achievementDic"]);
            }
            if (jsonObj.ContainsKey("achievementCondDic"))
            {
                achievementCondDic = JsonObject2Dic(jsonObj["achievementCondDic"]);
            }
            if (jsonObj.ContainsKey("tipCountDic"))
            {
                tipCountDic = JsonObject2Dic(jsonObj["tipCountDic"]);
            }
            if (jsonObj.ContainsKey("dailyRewardClaimedDic"))
            {
                dailyRewardClaimedDic = JsonObject2Dic(jsonObj["dailyRewardClaimedDic"]);
            }
            if (jsonObj.ContainsKey("teamDic"))
            {
                teamDic = JsonObject2Dic<int, string>(jsonObj["teamDic"]);
            }
            if (jsonObj.ContainsKey("storyDic"))
            {
                storyDic = JsonObject2Dic<int, bool>(jsonObj["storyDic"]);
            }
            if (jsonObj.ContainsKey("shopLandDic"))
            {
                shopLandDic = JsonObject2Dic<int, bool>(jsonObj["shopLandDic"]);
            }
            if (jsonObj.ContainsKey("killBossDic"))
            {
                killBossDic = JsonObject2Dic<Monster.Type, bool>(jsonObj["killBossDic"]);
            }
            if (jsonObj.ContainsKey("prototypeFamiliarDic"))
            {
                prototypeFamiliarDic = JsonObject2Dic(jsonObj["prototypeFamiliarDic"]);
            }
            if (jsonObj.ContainsKey("redeemCodeDic"))
            {
                redeemCodeDic = JsonObject2Dic(jsonObj["redeemCodeDic"]);
            }
            if (jsonObj.ContainsKey("savedColorDic"))
            {
                savedColorDic = JsonObject2Dic<int, string>(jsonObj["savedColorDic"]);
            }
            if (jsonObj.ContainsKey("shopColorDic"))
            {
                shopColorDic = JsonObject2Dic<string, string>(jsonObj["shopColorDic"]);
            }
            if (jsonObj.ContainsKey("purchasedCustImgDic"))
            {
                purchasedCustImgDic = JsonObject2Dic<string, bool>(jsonObj["purchasedCustImgDic"]);
            }

            if (jsonObj.ContainsKey("newsDic"))
            {
                newsDic = JsonObject2Dic<int, bool>(jsonObj["newsDic"]);
            }
            if (jsonObj.ContainsKey("joinedChallengeDic"))
            {
                joinedChallengeDic = JsonObject2Dic<int, Challenge>(jsonObj["joinedChallengeDic"]);
            }
            if (jsonObj.ContainsKey("friendHelpDic"))
            {
                friendHelpDic = JsonObject2Dic<string, string>(jsonObj["friendHelpDic"]);
            }
            
            // An old or empty mapping is replaced by a fresh shuffle, so such saves get a new
            // land-to-monster order.
            if (landAssociatedMonsterTypes == null || landAssociatedMonsterTypes.Count == 0)
            {
                initLandAssociatedMonsterTypes();
            }

            // Each entry's "type" decides whether it becomes a Rack, a Decoration or a plain
            // Equipment, so the rack and chest queries can cast it. Entries that are not objects
            // or have no "type" are skipped.
            equipments = new List<Equipment>();
            if (jsonObj.ContainsKey("equipments"))
            {
                JsonData array = jsonObj["equipments"];
                if (array.IsArray)
                {
                    List<JsonData> eqJsonList = array.AsArray;
                    foreach (JsonData item in eqJsonList)
                    {
                        if (item.IsObject)
                        {
                            IDictionary<string, JsonData> eqJsonObj = item.AsObject;
                            if (eqJsonObj.ContainsKey("type"))
                            {
                                Equipment.Type eqType = (Equipment.Type)eqJsonObj["type"].AsInt;
                                if (Equipment.isRack(eqType))
                                {
                                    Rack eq = new Rack();
                                    eq.parseJSON(item);
                                    equipments.Add(eq);
                                }
                                else if (Equipment.isDecoration(eqType))
                                {
                                    Decoration eq = new Decoration();
                                    eq.parseJSON(item);
                                    equipments.Add(eq);
                                }
                                else
                                {
                                    Equipment eq = new Equipment();
                                    eq.parseJSON(item);
                                    equipments.Add(eq);
                                }
                            }
                        }
                    }
                }
            }

            landRevealedMaterials = new Dictionary<int, List<ItemMaterial.Type>>();
            if (jsonObj.ContainsKey("landRevealedMaterials"))
            {
                JsonData landRevealedMatJson = jsonObj["landRevealedMaterials"];
                if (landRevealedMatJson.IsObject)
                {
                    IDictionary<string, JsonData> jsonObj2 = landRevealedMatJson.AsObject;
                    foreach (string key in jsonObj2.Keys)
                    {
                        // Keys that aren't numbers are skipped; the rest become int land indexes.
                        int landIndex = 0;
                        if (Int32.TryParse(key, out landIndex))
                        {
                            JsonData jd = jsonObj2[key];
                            List<ItemMaterial.Type> matTypeList = JsonArray2EnumList<ItemMaterial.Type>(jd);
                            landRevealedMaterials.Add(landIndex, matTypeList);
                        }
                    }
                }
            }

            // 目前僅暫時放置，稍晚會有其他的流程進入
            if (jsonObj.ContainsKey("pickedMoney"))
            {
                pickedMoney = jsonObj["pickedMoney"].AsInt;
            }
            if (jsonObj.ContainsKey("pickedGems"))
            {
                pickedGems = jsonObj["pickedGems"].AsInt;
            }
            if (jsonObj.ContainsKey("pickedTokens"))
            {
                pickedTokens = jsonObj["pickedTokens"].AsInt;
            }
            if (jsonObj.ContainsKey("pickedMaterials"))
            {
                pickedMaterials = JsonObject2Dic<ItemMaterial.Type, int>(jsonObj["pickedMaterials"]);
            }
            if (jsonObj.ContainsKey("pickedItems"))
            {
                pickedItems = Singleton<GameManager>.Instance.parseItemListJson(jsonObj["pickedItems"].AsArray);
            }
            if (jsonObj.ContainsKey("pickedRecipes"))
            {
                pickedRecipes = JsonArray2List<Recipe>(jsonObj["pickedRecipes"]);
            }

            if (jsonObj.ContainsKey("totalSoldWeapons"))
            {
                totalSoldWeapons = jsonObj["totalSoldWeapons"].AsInt;
            }
            if (jsonObj.ContainsKey("totalSoldArmors"))
            {
                totalSoldArmors = jsonObj["totalSoldArmors"].AsInt;
            }
            if (jsonObj.ContainsKey("totalSoldPotions"))
            {
                totalSoldPotions = jsonObj["totalSoldPotions"].AsInt;
            }
            if (jsonObj.ContainsKey("totalVisitedCustomers"))
            {
                totalVisitedCustomers = jsonObj["totalVisitedCustomers"].AsInt;
            }
            if (jsonObj.ContainsKey("totalInvitedCustomers"))
            {
                totalInvitedCustomers = jsonObj["totalInvitedCustomers"].AsInt;
            }
            if (jsonObj.ContainsKey("totalRecommendItems"))
            {
                totalRecommendItems = jsonObj["totalRecommendItems"].AsInt;
            }
            if (jsonObj.ContainsKey("totalCatchedThieves"))
            {
                totalCatchedThieves = jsonObj["totalCatchedThieves"].AsInt;
            }
            if (jsonObj.ContainsKey("totalCatchedPissedCustomers"))
            {
                totalCatchedPissedCustomers = jsonObj["totalCatchedPissedCustomers"].AsInt;
            }
            if (jsonObj.ContainsKey("totalEarnedMoney"))
            {
                totalEarnedMoney = jsonObj["totalEarnedMoney"].AsInt;
            }

            if (jsonObj.ContainsKey("totalMadeWeapons"))
            {
                totalMadeWeapons = jsonObj["totalMadeWeapons"].AsInt;
            }
            if (jsonObj.ContainsKey("totalMadeArmors"))
            {
                totalMadeArmors = jsonObj["totalMadeArmors"].AsInt;
            }
            if (jsonObj.ContainsKey("totalMadePotions"))
            {
                totalMadePotions = jsonObj["totalMadePotions"].AsInt;
            }
            if (jsonObj.ContainsKey("totalMadeEpicItems"))
            {
                totalMadeEpicItems = jsonObj["totalMadeEpicItems"].AsInt;
            }

            if (jsonObj.ContainsKey("totalEnchantCount"))
            {
                totalEnchantCount = jsonObj["totalEnchantCount"].AsInt;
            }
            if (jsonObj.ContainsKey("totalRepairCount"))
            {
                totalRepairCount = jsonObj["totalRepairCount"].AsInt;
            }
            if (jsonObj.ContainsKey("totalUpgradeCount"))
            {
                totalUpgradeCount = jsonObj["totalUpgradeCount"].AsInt;
            }

            if (jsonObj.ContainsKey("totalCollectedGarbages"))
            {
                totalCollectedGarbages = jsonObj["totalCollectedGarbages"].AsInt;
            }
            if (jsonObj.ContainsKey("totalCollectedGoldCoins"))
            {
                totalCollectedGoldCoins = jsonObj["totalCollectedGoldCoins"].AsInt;
            }
            if (jsonObj.ContainsKey("totalCollectedItems"))
            {
                totalCollectedItems = jsonObj["totalCollectedItems"].AsInt;
            }
            if (jsonObj.ContainsKey("totalCuttedTrees"))
            {
                totalCuttedTrees = jsonObj["totalCuttedTrees"].AsInt;
            }
            if (jsonObj.ContainsKey("totalDugRocks"))
            {
                totalDugRocks = jsonObj["totalDugRocks"].AsInt;
            }
            if (jsonObj.ContainsKey("totalCollectedHerbs"))
            {
                totalCollectedHerbs = jsonObj["totalCollectedHerbs"].AsInt;
            }
            if (jsonObj.ContainsKey("totalInvitedTavernMonsters"))
            {
                totalInvitedTavernMonsters = jsonObj["totalInvitedTavernMonsters"].AsInt;
            }

            if (jsonObj.ContainsKey("totalSlotMachineWinMoney"))
            {
                totalSlotMachineWinMoney = jsonObj["totalSlotMachineWinMoney"].AsInt;
            }
            if (jsonObj.ContainsKey("totalStockEarnedMoney"))
            {
                totalStockEarnedMoney = jsonObj["totalStockEarnedMoney"].AsInt;
            }

            if (jsonObj.ContainsKey("totalAdventures"))
            {
                totalAdventures = jsonObj["totalAdventures"].AsInt;
            }
            if (jsonObj.ContainsKey("totalDeadCount"))
            {
                totalDeadCount = jsonObj["totalDeadCount"].AsInt;
            }
            if (jsonObj.ContainsKey("totalKilledEnemies"))
            {
                totalKilledEnemies = jsonObj["totalKilledEnemies"].AsInt;
            }
            if (jsonObj.ContainsKey("totalKilledEliteEnemies"))
            {
                totalKilledEliteEnemies = jsonObj["totalKilledEliteEnemies"].AsInt;
            }
            if (jsonObj.ContainsKey("totalKilledHumanBosses"))
            {
                totalKilledHumanBosses = jsonObj["totalKilledHumanBosses"].AsInt;
            }

            if (jsonObj.ContainsKey("totalOpenedNormalChests"))
            {
                totalOpenedNormalChests = jsonObj["totalOpenedNormalChests"].AsInt;
            }
            if (jsonObj.ContainsKey("totalOpenedMagicChests"))
            {
                totalOpenedMagicChests = jsonObj["totalOpenedMagicChests"].AsInt;
            }
            if (jsonObj.ContainsKey("totalOpenedRareChests"))
            {
                totalOpenedRareChests = jsonObj["totalOpenedRareChests"].AsInt;
            }
            if (jsonObj.ContainsKey("totalOpenedEpicChests"))
            {
                totalOpenedEpicChests = jsonObj["totalOpenedEpicChests"].AsInt;
            }

            if (jsonObj.ContainsKey("maxVillageWave"))
            {
                maxVillageWave = jsonObj["maxVillageWave"].AsInt;
            }

            return true;
        }
        catch (System.Exception e)
        {
            MyUtils.logError("get exception: " + e);
        }
        return false;
    }

    #endregion
}
