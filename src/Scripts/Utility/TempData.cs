/*
 * Holds in-memory session state behind one shared instance. getInstance creates that instance
 * lazily, and reset swaps in a brand-new one. It collects presented employees and monsters,
 * per-monster kill counts and earned experience, arena ranking, history and reward pages, travel
 * and friend data, and the current strategy. Small helpers query the strategy and cycle the
 * follower command.
 */
using System.Collections.Generic;
using System;

public class TempData
{
	public List<Employee> presentedEmployees = new List<Employee>();
	public List<Monster> presentedMonsters = new List<Monster>();

	public Dictionary<Monster, int> killCountDic = new Dictionary<Monster, int>();
	public Dictionary<Monster, int> earnedExpDic = new Dictionary<Monster, int>();

	public DateTime lastShowADTime = new DateTime();
	
	///// ARENA PROPERTY /////
	public Dictionary<int, ArenaRanking> arenaRankingDic44 = new Dictionary<int, ArenaRanking> ();
	public Dictionary<int, ArenaRanking> arenaRankingDic88 = new Dictionary<int, ArenaRanking> ();
	public List<ArenaHistory> arenaHistoryActiveList = new List<ArenaHistory> ();
	public List<ArenaHistory> arenaHistoryPassiveList = new List<ArenaHistory> ();
	public List<ArenaReward> arenaRewardList = new List<ArenaReward> ();
	public int maxArenaRankPage = 999;
	public int maxArenaHistoryPage = 999;
	public int maxArenaRewardPage = 999;
	/////////////////////////

	public int autoSaveRemain = 180;	// seconds
	public int selectedBrushIndex = 1;
	public int slotMachineSelectedBetValue = 10;
	/// <summary>
	/// This is stamped when the object is built, so each reset restarts it at the current time.
	/// </summary>
	public DateTime lastSavePlayTime = MyUtils.getNowDate();
	public bool bPotionDrinkable = true;
	public DateTime lastLoadFriendsTime = MyUtils.getNowDate ();

	/***
	 * TEMP DATA MANAGERMENT FUNCTIONS 
	 */
    public bool TESTING_SHOW_LAND_MATERIAL;

	public bool bLoadServerInfo;
	public bool bLoadNews;
	public bool bSkipMouseEvent;
	public Land currLand;
	public List<Monster> companions;
	public List<Monster> travelCompanions;
	public List<Monster> finishedTravelCompanions;

	public int tipIndex = 0;

	public bool bCreditSkippable = false;

	public Const.Command command = Const.Command.Follow;

	public bool bShopClosed = false;
	public bool bShowIAPDialog = false;
	public bool bShowExchangeGoldDialog = false;

	public ArenaChallenge arenaData;
	public List<ArenaChallenge> arenaOpponentList;

	public MonsterSprite focusedMonster;
	public Strategy strategy;
	public int remainPromotionMonsterWaves = 0;
	public int slotMachineLastIndex = 0;
	public int newEquipmentNumber;
	public MyDialog currDraggingDlg;

	public int travelResultCount;
	public float travelResultFactor;
	public Dictionary<ItemMaterial.Type, int> travelResult;

	public Challenge currChallenge;

	public List<Friend> friendList;
	public List<string> invitationUidList;
	public List<string> pendingFriendUidList;

	public Challenge tmpChallengeData;

	/// <summary>
	/// The field is public, so code can replace it directly as well as through getInstance or
	/// reset.
	/// </summary>
	public static TempData instance = null;
	public static TempData getInstance(){
		if (instance == null) {
			instance = new TempData ();
		}
		return instance;
	}

	/// <summary>
	/// A fresh object already carries every field initializer, so the assignments below repeat
	/// those defaults. Anything holding the old instance keeps the old data, and fields not named
	/// here, such as friends and arena lists, return to their initial values too.
	/// </summary>
	public static void reset(){
		instance = new TempData ();
		instance.bSkipMouseEvent = false;
		instance.currLand = null;
		instance.companions = null;
		instance.travelCompanions = null;
		instance.tipIndex = 0;
		instance.presentedEmployees = new List<Employee> ();
		instance.presentedMonsters = new List<Monster> ();
		instance.killCountDic = new Dictionary<Monster, int> ();
		instance.earnedExpDic = new Dictionary<Monster, int> ();
		instance.bCreditSkippable = false;
		instance.command = Const.Command.Follow;
		instance.lastShowADTime = new DateTime();
		instance.bShopClosed = false;
		instance.bShowIAPDialog = false;
		instance.strategy = null;
		instance.remainPromotionMonsterWaves = 0;
		instance.autoSaveRemain = 180;
	}

	public void clearPresentedEmployees() {
		presentedEmployees.Clear ();
	}

	public void addPresentedEmployee(Employee e) {
		presentedEmployees.Add (e);
	}

	public void clearPresentedMonsters() {
		presentedMonsters.Clear ();
	}

	public void addPresentedMonster(Monster m) {
		presentedMonsters.Add (m);
	}

	public void removePresentedMonster(Monster m) {
		presentedMonsters.Remove (m);
	}

	/// <summary>
	/// A missing key starts at 0, so two calls with the default val give 2. A negative val lowers
	/// the count.
	/// </summary>
	public void increaseMonsterKillCount(Monster m, int val = 1) {
		int count = 0;
		if (killCountDic.ContainsKey (m)) {
			count = killCountDic [m];
		}
		count += val;
		killCountDic [m] = count;
	}

	public void clearKillCountDic() {
		killCountDic.Clear ();
	}

	/// <summary>
	/// This returns the live dictionary, so any change a caller makes alters the stored counts.
	/// </summary>
	public Dictionary<Monster, int> getKillCountDic() {
		return killCountDic;
	}

	/// <summary>
	/// Exp adds up per monster the same way as kill counts. Adding 30 and then 20 for one monster
	/// stores 50.
	/// </summary>
	public void increaseMonsterEarnedExp(Monster m, int exp) {
		int acc_exp = 0;
		if (earnedExpDic.ContainsKey (m)) {
			acc_exp = earnedExpDic [m];
		}
		acc_exp += exp;
		earnedExpDic [m] = acc_exp;
	}

	public void clearEarnedExpDic() {
		earnedExpDic.Clear ();
	}

	public Dictionary<Monster, int> getEarnedExpDic() {
		return earnedExpDic;
	}

	/// <summary>
	/// The command steps to the next enum value and wraps back to Follow once it passes Recall.
	/// </summary>
	public void switchCommand() {
		command += 1;
		if (command > Const.Command.Recall) {
			command = Const.Command.Follow;
		}
	}

	/// <summary>
	/// Until resetLastShowADTime is called, lastShowADTime is the default DateTime, so the elapsed
	/// time is very large.
	/// </summary>
	public int getElapsedSecondsFromLastShowADTime() {
		return MyUtils.getElapsedSeconds (lastShowADTime);
	}

	public void resetLastShowADTime() {
		lastShowADTime = MyUtils.getNowDate ();
	}

	public bool isProcessingStrategy() {
		return (strategy != null);
	}

	/// <summary>
	/// Both checks need a non-null strategy, so neither can be true when isProcessingStrategy is
	/// false.
	/// </summary>
	public bool isInPromotion() {
		return (strategy != null && strategy.type == Strategy.Type.Promotion);
	}

	public bool isHiringEmployee() {
		return (strategy != null && strategy.type == Strategy.Type.HireEmployee);
	}
}
