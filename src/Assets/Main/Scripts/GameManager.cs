using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;

// The game's manager, kept across scenes: scene changes, platform / resolution / language checks, the basic data
// tables, the full version, the server backup, tokens and the camera follow.
public class GameManager : Singleton<GameManager> {

	private const float DEFAULT_CAMERA_DAMP_TIME = 0.15f;
	private const int GAME_TIME_FACTOR = 72;			// game seconds per real second (a game day lasts 20 minutes)
	private const int BOSS_COUNT = 9;					// the human bosses Swordman (1001) ... King (1009)
	private const int INITIAL_MATERIAL_AMOUNT = 20;		// the tutorial's craft leaves 10 of each (below it, onFinishBuildingItem starts the advanced tutorial)
	private const int INITIAL_MONEY = 1500;				// the tutorial builds the weapon maker (1000) and buys a weapon rack (100) and a checkout counter (300)
	private const int GOLD_PER_GEM = 300;
	/// <summary>
	/// Gem prices of the gold products, at 300 gold a gem.
	/// </summary>
	private static readonly int[] GOLD_PRODUCT_GEMS = { 10, 50, 100, 300 };

	private MyScene currScene;

	// the saved game and the persistent and temporary data are there from the start
	void Awake() {
		TempData.reset();
		PersistentData.load();
		GameData.load();
	}

	#region scene
	public void changeScene(string sceneName, bool bShowLoading = false) {
		MyScene scene = getCurrScene();
		if (bShowLoading && scene != null) {
			// The loading animation is shown on the scene being left.
			scene.showLoadingAnim();
		}
		// Cleared so the next getCurrScene looks again instead of keeping the old scene.
		currScene = null;
		SceneManager.LoadScene(sceneName);
	}

	public void setCurrentScene(MyScene scene) {
		currScene = scene;
	}

	// the live scene (the one that registered, else the one found)
	public MyScene getCurrScene() {
		if (currScene == null) {
			// The found scene is kept until the next changeScene or setCurrentScene.
			currScene = FindObjectOfType<MyScene>();
		}
		return currScene;
	}

	/// <summary>
	/// With no scene the dialog is not tracked.
	/// </summary>
	public static void addVisibleDialog(MyDialog dlg) {
		MyScene scene = Instance.getCurrScene();
		if (scene != null) {
			scene.addVisibleDialog(dlg);
		}
	}

	public static void removeVisibleDialog(MyDialog dlg) {
		MyScene scene = Instance.getCurrScene();
		if (scene != null) {
			scene.removeVisibleDialog(dlg);
		}
	}

	public static void openAppURL() {
		if (isPlatformMobile()) {
			MyUtils.openURL("https://play.google.com/store/apps/details?id=me.nordetro.monstershop");
		} else {
			MyUtils.openURL("http://game.example/shop");
		}
	}
	#endregion

	#region platform & resolution
	// a desktop run is the PC version, but not the Steam store's (bought there, it is full version always)
	public static Const.Platform getPlatform() {
		if (MyUtils.isIOS()) {
			return Const.Platform.iOS;
		}
		if (MyUtils.isAndroid()) {
			return Const.Platform.Android;
		}
		// Anything but iOS and Android is Unknown here.
		return Const.Platform.Unknown;
	}

	public static bool isPlatformSteam() {
		return getPlatform() == Const.Platform.Steam;
	}

	public static bool isPlatformMobile() {
		Const.Platform pf = getPlatform();
		return (pf == Const.Platform.iOS || pf == Const.Platform.Android);
	}

	public static bool isUnityEditor() {
		return Application.isEditor;
	}

	// PC off the mobile platforms, else by the screen's aspect ratio
	public static Const.ResolutionType getResolutionType() {
		if (!isPlatformMobile()) {
			return Const.ResolutionType.PC;
		}
		// Long side over short side, so orientation does not matter: 2048x1536 gives 1.33
		// (Tablet), 1920x1080 1.78 (Mobile), 2436x1125 2.17 (MobileX); exactly 1.5 or 1.9 is
		// Mobile.
		float ratio = (float)Mathf.Max(Screen.width, Screen.height) / Mathf.Min(Screen.width, Screen.height);
		if (ratio < 1.5f) {
			return Const.ResolutionType.Tablet;
		}
		if (ratio > 1.9f) {
			return Const.ResolutionType.MobileX;
		}
		return Const.ResolutionType.Mobile;
	}

	public static bool isResolutionForPC() {
		return getResolutionType() == Const.ResolutionType.PC;
	}

	public static bool isResolutionForTablet() {
		return getResolutionType() == Const.ResolutionType.Tablet;
	}

	public static bool isResolutionForMobile() {
		return getResolutionType() == Const.ResolutionType.Mobile;
	}

	public static bool isResolutionForMobileX() {
		return getResolutionType() == Const.ResolutionType.MobileX;
	}

	public static bool isResolutionLargeForPC() {
		return isResolutionForPC() && Screen.height >= 1080;
	}

	/// <summary>
	/// e.g. the 1024x576 window.
	/// </summary>
	public static bool isResolutionSmallForPC() {
		return isResolutionForPC() && Screen.height < 720;
	}

	// 80 at 720 lines on PC
	public static float getGeneralToolbarHeight() {
		if (isResolutionForPC()) {
			// A ninth of the screen height, e.g. 120 for 1080.
			return Mathf.Round(MyUtils.getScreenSize().y / 9f);
		}
		return 80f;
	}

	public static float getGeneralButtonSize() {
		// Three quarters of the toolbar: 60 for 80, 90 for 120.
		return Mathf.Round(getGeneralToolbarHeight() * 0.75f);
	}
	#endregion

	#region language
	public static bool isAsiaLanguage() {
		// Prefix match, so regional locales such as zh-TW count too.
		string locale = Mgl.I18n.GetLocale();
		return (locale.StartsWith("zh") || locale.StartsWith("ja") || locale.StartsWith("ko"));
	}

	public static bool isChinese() {
		return Mgl.I18n.GetLocale().StartsWith("zh");
	}

	public static bool isEnglish() {
		return Mgl.I18n.GetLocale().StartsWith("en");
	}

	public static string getTipString(int index) {
		return MyUtils.getString("S_TIP_" + index);
	}
	#endregion

	#region version
	// "1.2.10" > "1.2.9"; a missing version counts as 0
	public static bool isHigherVersion(string version, string refVersion) {
		return compareVersion(version, refVersion) > 0;
	}

	public static bool isLowerVersion(string version, string refVersion) {
		return compareVersion(version, refVersion) < 0;
	}

	/// <summary>
	/// Compares part by part as numbers, the shorter one padded with 0: "1.2" equals "1.2.0",
	/// "1.10" beats "1.9". A part that is not a number counts as 0, so "1.2-beta" equals "1.0".
	/// </summary>
	private static int compareVersion(string a, string b) {
		string[] pa = string.IsNullOrEmpty(a) ? new string[0] : a.Split('.');
		string[] pb = string.IsNullOrEmpty(b) ? new string[0] : b.Split('.');
		for (int i = 0; i < Mathf.Max(pa.Length, pb.Length); i++) {
			int va = 0, vb = 0;
			if (i < pa.Length) {
				int.TryParse(pa[i], out va);
			}
			if (i < pb.Length) {
				int.TryParse(pb[i], out vb);
			}
			if (va != vb) {
				return va.CompareTo(vb);
			}
		}
		return 0;
	}
	#endregion

	#region basic data
	// Tables: src/Assets/0main/Resources/Data/<table>.json, read as Resources.Load<TextAsset>("Data/<table>").
	// Each is a JSON object keyed by the enum value's name (type.ToString()), lands by id ("1", "2", ...);
	// achievements is a JSON array. Tables: monsters, weapons, armors, potions, magics, skills, talents, playerSkills,
	// equipments, lands, achievements.
	private Dictionary<string, JsonData> tables = new Dictionary<string, JsonData>();

	/// <summary>
	/// Each table is read once and kept, failures too: a table that could not be read stays null
	/// and is not read again.
	/// </summary>
	private JsonData getTable(string name) {
		JsonData table;
		if (!tables.TryGetValue(name, out table)) {
			try {
				TextAsset asset = Resources.Load<TextAsset>("Data/" + name);
				// A missing asset leaves asset null; the exception it raises lands in the catch.
				table = JsonMapper.ToObject(asset.text);
			} catch (Exception e) {
				MyUtils.logError("cannot read the data table " + name + ": " + e.Message);
				table = null;
			}
			tables[name] = table;
		}
		return table;
	}

	private JsonData getBasicData(string tableName, string key) {
		JsonData table = getTable(tableName);
		JsonData data;
		// A missing table, a table that is not an object or a missing key all give null after a
		// warning, so callers must check.
		if (table != null && table.IsObject && table.AsObject.TryGetValue(key, out data)) {
			return data;
		}
		MyUtils.logWarning("no basic data of " + key + " in " + tableName);
		return null;
	}

	public JsonData getMonsterBasicData(Monster.Type type) {
		// The key is the enum member's name, so renaming a member breaks its lookup.
		return getBasicData("monsters", type.ToString());
	}

	public JsonData getWeaponBasicData(Weapon.Type type) {
		return getBasicData("weapons", type.ToString());
	}

	public JsonData getArmorBasicData(Armor.Type type) {
		return getBasicData("armors", type.ToString());
	}

	public JsonData getPotionBasicData(Potion.Type type) {
		return getBasicData("potions", type.ToString());
	}

	public JsonData getMagicBasicData(Magic.Type type) {
		return getBasicData("magics", type.ToString());
	}

	public JsonData getSkillBasicData(Skill.Type type) {
		return getBasicData("skills", type.ToString());
	}

	public JsonData getTalentBasicData(Talent.Type type) {
		return getBasicData("talents", type.ToString());
	}

	public JsonData getPlayerSkillBasicData(PlayerSkill.Type type) {
		return getBasicData("playerSkills", type.ToString());
	}

	public JsonData getEquipmentBasicData(Equipment.Type type) {
		return getBasicData("equipments", type.ToString());
	}

	public JsonData getLandBasicData(int index) {
		// Lands are keyed by their index as a decimal string.
		return getBasicData("lands", index.ToString());
	}

	// the whole table: an array of { "key", "goal": [3], "reward": [3] }
	public JsonData getAchievementBasicDatas() {
		// Null when the table cannot be read.
		return getTable("achievements");
	}

	// the weapon's "r_attackSpeed" (1000 = one attack a second) as a factor of 1000
	public float getWeaponBasicAttSpeedFactor(Weapon.Type type) {
		JsonData data = getWeaponBasicData(type);
		JsonData speed;
		// A missing, zero or negative speed gives 1; e.g. 1500 gives 1.5.
		if (data != null && data.IsObject && data.AsObject.TryGetValue("r_attackSpeed", out speed) && speed.AsInt > 0) {
			return speed.AsInt / 1000f;
		}
		return 1f;
	}

	public List<GoldProduct> getGoldProducts() {
		List<GoldProduct> products = new List<GoldProduct>();
		for (int i = 0; i < GOLD_PRODUCT_GEMS.Length; i++) {
			int gems = GOLD_PRODUCT_GEMS[i];
			string title = MyUtils.getString("S_GOLD_PRODUCT_" + (i + 1));
			// e.g. 10, 50, 100, 300 gems give 3000, 15000, 30000, 90000 gold; titles are
			// S_GOLD_PRODUCT_1..4.
			products.Add(GoldProduct.getInstance(title, gems * GOLD_PER_GEM, gems));
		}
		return products;
	}
	#endregion

	#region items
	// each entry's "kind" (Item.Kind as int) decides the class it is parsed into
	public List<Item> parseItemListJson(List<JsonData> jsonList) {
		List<Item> items = new List<Item>();
		if (jsonList == null) {
			return items;
		}
		foreach (JsonData jd in jsonList) {
			JsonData kindData;
			// A null entry, one that is not an object or one with no kind is skipped, not fatal.
			if (jd == null || !jd.IsObject || !jd.AsObject.TryGetValue("kind", out kindData)) {
				MyUtils.logWarning("an item without kind!");
				continue;
			}
			Item item = null;
			// Only weapons, armors and potions are made; any other kind, or a failed parse, is
			// logged and dropped.
			switch ((Item.Kind)kindData.AsInt) {
				case Item.Kind.Weapon:
					item = new Weapon();
					break;
				case Item.Kind.Armor:
					item = new Armor();
					break;
				case Item.Kind.Potion:
					item = new Potion();
					break;
			}
			if (item != null && item.parseJSON(jd)) {
				items.Add(item);
			} else {
				MyUtils.logWarning("cannot parse the item: " + jd.ToJson());
			}
		}
		return items;
	}

	// a new item made after the prototype the maker used
	public static Item getPrototypeItem(Item refItem) {
		// refItem must not be null, and its kind must match its class or the cast throws; other
		// kinds give null.
		switch (refItem.kind) {
			case Item.Kind.Weapon:
				return ((Weapon)refItem).copy();
			case Item.Kind.Armor:
				return ((Armor)refItem).copy();
			case Item.Kind.Potion:
				return ((Potion)refItem).copy();
		}
		return null;
	}

	public static GameObject createQualityIcon(Item.Quality quality) {
		GameObject prefab = MyUtils.getPrefab("Quality Icon");
		// Without the prefab an empty object stands in; it has no Text child, so it gets no
		// letter.
		GameObject icon = (prefab != null) ? Instantiate(prefab) : new GameObject();
		icon.name = "Quality Icon";
		MyUtils.setColor(icon, Item.getColorByQuality(quality));

		string letter = string.Empty;
		// Only Magic, Rare and Epic get a letter; other qualities leave it empty.
		switch (quality) {
			case Item.Quality.Magic:
				letter = "M";
				break;
			case Item.Quality.Rare:
				letter = "R";
				break;
			case Item.Quality.Epic:
				letter = "E";
				break;
		}
		Transform txt = icon.transform.Find("Text");
		if (txt != null) {
			MyUtils.setColor(txt.gameObject, Item.getIconColorByQuality(quality));
			MyUtils.changeText(txt.gameObject, letter);
		}
		return icon;
	}
	#endregion

	#region monsters & lands
	// a random unlocked monster around the player's level (levelRange levels up or down)
	public static Monster createNewMonsterData(int levelRange = 3) {
		// Falls back to any monster type when none is unlocked.
		Monster.Type type = Monster.getRandomUnlockedMonsterType();
		if (type == Monster.Type.Unknown) {
			type = Monster.getRandomMonsterType();
		}
		int level = (GameData.instance != null) ? GameData.instance.getPlayerLevel() : 1;
		// Clamped to 1..99, so a level 2 player never gets a monster below level 1.
		level = Mathf.Clamp(level + MyUtils.randomIntWithin(-levelRange, levelRange), 1, 99);
		Monster m = Monster.getInstance(type, level);
		m.resetMoney(); // what a new customer brings to spend
		return m;
	}

	// each monster's health and defence times its damage per second
	public static int calculateMonstersForce(List<Monster> monsters) {
		float force = 0;
		if (monsters != null) {
			foreach (Monster m in monsters) {
				// A speed of 0 or less counts as one attack a second, as in
				// getWeaponBasicAttSpeedFactor.
				float attSpeed = (m.r_attackSpeed > 0) ? m.r_attackSpeed / 1000f : 1f;
				float dmg = (m.dmgMin + m.dmgMax) / 2f + m.fireDmg + m.iceDmg + m.lightningDmg + m.poisonDmg;
				// e.g. maxHp 100, ac 20, dmg 10..20, no elemental damage, speed 1000: 120 × 15 × 1
				// = 1800.
				force += (m.maxHp + m.ac) * dmg * attSpeed;
			}
		}
		return Mathf.RoundToInt(force);
	}

	// the party of the next adventure
	public static void prepareAdventure(List<Monster> monsters) {
		TempData tmp = TempData.getInstance();
		// A copy, so later changes to the caller's list do not alter the party.
		tmp.companions = (monsters != null) ? new List<Monster>(monsters) : new List<Monster>();
		tmp.killCountDic.Clear();
		tmp.clearEarnedExpDic();
		// Each adventure starts on Follow with empty kill and exp counts.
		tmp.command = Const.Command.Follow;
		if (GameData.instance != null) {
			GameData.instance.clearPickedResource();
		}
	}

	// no stamina on the PC version
	public static int getReqStamina(Land land) {
		if (isPlatformSteam() || land == null) {
			return 0;
		}
		// 10 plus one per two lands, at most 30: land 5 needs 12, land 40 and above 30.
		return Mathf.Min(10 + land.index / 2, 30);
	}

	public static bool isLandFromQuest(Land land) {
		return (land != null && land.bFromQuest && land.quest != null);
	}

	// the bosses stand on lands spread evenly up to the last one (King on Land.TOTAL)
	public static int getLandIndexByBossType(Monster.Type bossType) {
		// The boss types must stay consecutive from Swordman, as the offset is the boss index.
		int i = (int)bossType - (int)Monster.Type.Swordman;
		if (i < 0 || i >= BOSS_COUNT) {
			return 0;
		}
		// Integer division: the first boss gets TOTAL/9 rounded down, the ninth TOTAL; a type
		// outside the bosses gives 0.
		return Land.TOTAL * (i + 1) / BOSS_COUNT;
	}

	public static Monster.Type getBossTypeByIndex(int landIndex) {
		// A land with no boss gives Unknown.
		for (int i = 0; i < BOSS_COUNT; i++) {
			Monster.Type type = (Monster.Type)((int)Monster.Type.Swordman + i);
			if (getLandIndexByBossType(type) == landIndex) {
				return type;
			}
		}
		return Monster.Type.Unknown;
	}

	// a quest on an unlocked land that has none
	public static void createNewQuest() {
		GameData gd = GameData.instance;
		if (gd == null) {
			return;
		}
		// Works on a copy, so removing the lands taken leaves GameData's list as it is.
		List<int> lands = new List<int>(gd.getUnlockedLandIndexs());
		foreach (Quest q in gd.getQuests()) {
			lands.Remove(q.belongLandIndex);
		}
		// When every unlocked land holds a quest, nothing is added.
		if (lands.Count > 0) {
			int landIndex = lands[MyUtils.randomInt(lands.Count)];
			gd.addQuest(Quest.getInstance(Quest.Type.Unknown, landIndex));
		}
	}

	public static void clearAllQuests() {
		if (GameData.instance != null) {
			GameData.instance.clearQuests();
		}
	}
	#endregion

	#region game data
	public static int getGameTimeFactor() {
		return GAME_TIME_FACTOR;
	}

	// 1.0 / 1.5 / 2.0 by the difficulty level (0 ~ 2)
	public static float getDifficultyFactor() {
		int level = (GameData.instance != null) ? GameData.instance.getDifficultyLevel() : 0;
		return 1f + level * 0.5f;
	}

	public static string getDifficultyText() {
		int level = (GameData.instance != null) ? GameData.instance.getDifficultyLevel() : 0;
		// Keys are S_DIFFICULTY_0..2.
		return MyUtils.getString("S_DIFFICULTY_" + level);
	}

	public static string getDifficultyColorString() {
		int level = (GameData.instance != null) ? GameData.instance.getDifficultyLevel() : 0;
		// Hex colours without '#': level 1 orange, level 2 red, else white.
		switch (level) {
			case 1:
				return "FFA500";
			case 2:
				return "FF3030";
		}
		return "FFFFFF";
	}

	// for a reset game: the gems the player has, and 10 a player level
	public static int calculateGemsForCompensation() {
		GameData gd = GameData.instance;
		if (gd == null) {
			return 0;
		}
		// e.g. 50 gems at player level 12 gives 50 + 120 = 170.
		return gd.getGem() + gd.getPlayerLevel() * 10;
	}

	// what the tutorial would give (its step 8)
	public static void giveInitialResource(bool bSave) {
		GameData gd = GameData.instance;
		if (gd == null) {
			return;
		}
		gd.increaseMaterial(ItemMaterial.Type.Wood_1, INITIAL_MATERIAL_AMOUNT);
		gd.increaseMaterial(ItemMaterial.Type.Ore_1, INITIAL_MATERIAL_AMOUNT);
		gd.increaseMaterial(ItemMaterial.Type.Herb_1, INITIAL_MATERIAL_AMOUNT);
		gd.increaseMoney(INITIAL_MONEY);
		// setAsNonNewbie passes false and leaves saving to its caller.
		if (bSave) {
			GameData.save();
		}
	}

	// skips the tutorial; bGiveInitialResource: also give what it would have given
	public static void setAsNonNewbie(bool bGiveInitialResource) {
		if (GameData.instance == null) {
			return;
		}
		GameData.instance.tutorialState = Tutorial.FINISH_STATE;
		if (bGiveInitialResource) {
			giveInitialResource(false);
		}
	}

	public static string getStaticDrawingBoardFilePath() {
		return GameData.getUserDataDirPath() + "/drawing_board.png";
	}

	public static string getStaticDrawingTshirtFilePath() {
		return GameData.getUserDataDirPath() + "/drawing_tshirt.png";
	}
	#endregion

	#region full version
	// the state is GameData.bFullVersion; only a purchase, a redeem code or a restored purchase upgrades
	public static bool isFullVersion() {
		// False while GameData is not loaded.
		return (GameData.instance != null && GameData.instance.bFullVersion);
	}

	public static void upgradeFullVersion() {
		if (GameData.instance != null) {
			GameData.instance.bFullVersion = true;
		}
	}

	public static void downgradeFullVersion() {
		if (GameData.instance != null) {
			GameData.instance.bFullVersion = false;
		}
	}

	// a new game gets back what was bought before (PersistentData keeps the purchases)
	public static List<IAPTransaction> restorePurchasedTransactions() {
		List<IAPTransaction> restored = new List<IAPTransaction>();
		PersistentData pd = PersistentData.load();
		if (pd == null || GameData.instance == null) {
			return restored;
		}
		foreach (IAPTransaction t in pd.getTransactions()) {
			// createdTime and startPlayingTime must be on the same clock; a purchase at the start
			// time itself counts as this game's.
			if (t.createdTime >= GameData.instance.startPlayingTime) {
				continue;	// bought in this game: it has it already
			}
			// One transaction can both upgrade the version and add gems.
			if (IAPManager.isFullVersionProduct(t.productId)) {
				upgradeFullVersion();
			}
			if (t.amount > 0) {
				GameData.instance.increaseGem(t.amount);
			}
			restored.Add(t);
		}
		return restored;
	}
	#endregion

	#region server
	public void saveToServer(MyUtils.MyCallback callback = null) {
		MyScene scene = getCurrScene();
		string uid = UserPref.getUserId();
		string token = UserPref.getToken();
		// Without an account nothing is sent, but the callback still runs, so callers can go on.
		if (string.IsNullOrEmpty(uid) || string.IsNullOrEmpty(token)) {
			alertFailure(scene, "S_ALERT_CANNOT_ACCESS_UID");
			if (callback != null) {
				callback();
			}
			return;
		}

		if (scene != null) {
			scene.showLoadingAnim(1f);
			scene.showAlertMask();
		}
		Singleton<ConnManager>.Instance.saveRecord(uid, token, (result, respCode, data) => {
			if (scene != null) {
				// Loading and mask come off before any alert, on success and failure alike.
				scene.hideLoadingAnim();
				scene.hideAlertMask();
			}
			if (result) {
				// The last save time moves only on success.
				UserPref.updateLastSaveDataTime();
				if (scene != null) {
					scene.alert("S_ALERT_SAVE_DATA_SUCCESS");
				}
				SoundManager.play("okay");
			} else {
				alertFailure(scene, MyUtils.getString("S_ALERT_SAVE_DATA_FAILED", respCode));
			}
			if (callback != null) {
				callback();
			}
		});
	}

	// the records kept on the server, to pick one in MainScene's record dialog
	public void loadFromServer() {
		MyScene scene = getCurrScene();
		string uid = UserPref.getUserId();
		string token = UserPref.getToken();
		if (string.IsNullOrEmpty(uid) || string.IsNullOrEmpty(token)) {
			alertFailure(scene, "S_ALERT_CANNOT_ACCESS_UID");
			return;
		}

		if (scene != null) {
			scene.showLoadingAnim(1f);
			scene.showAlertMask();
		}
		Singleton<ConnManager>.Instance.loadRecordList(uid, token, (result, respCode, data) => {
			if (scene != null) {
				scene.hideLoadingAnim();
				scene.hideAlertMask();
			}
			if (result) {
				List<GameRecord> records = MyJsonObject.JsonArray2List<GameRecord>(data);
				// An empty list, or no MainScene to show it, is reported as RESP_CODE_NO_DATA.
				if (records.Count > 0 && MainScene.instance != null) {
					MainScene.instance.showRecordDialog(records);
					return;
				}
				respCode = ConnManager.RESP_CODE_NO_DATA;
			}
			// Reached on a failed request and on the no-data case above.
			alertFailure(scene, MyUtils.getString("S_ALERT_LOAD_DATA_FAILED", respCode));
		});
	}

	private static void alertFailure(MyScene scene, string msg) {
		if (scene != null) {
			scene.alert(msg);
		}
		// The error sound plays even without a scene.
		SoundManager.playError();
	}
	#endregion

	#region tokens
	// the device's id: made once, kept in the preferences
	public static void generateDeviceId() {
		if (UserPref.getDeviceId() == null) {
			// Format "N": 32 hex digits without hyphens; made only when none is stored.
			UserPref.setDeviceId(Guid.NewGuid().ToString("N"));
			UserPref.savePeference();
		}
	}

	// the token kept for the account: sha256 hex of "uid:password"
	public static string generatePlayerToken(string userId, string password) {
		return sha256(userId + ":" + password);
	}

	// sent with each request: sha256 hex of "uid:token"
	public static string generateAccessToken(string userId, string token) {
		return sha256(userId + ":" + token);
	}

	private static string sha256(string str) {
		using (SHA256 sha = SHA256.Create()) {
			// UTF-8 bytes; each hash byte becomes two lower-case hex digits, 64 characters in all.
			byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(str));
			StringBuilder sb = new StringBuilder();
			foreach (byte b in hash) {
				sb.Append(b.ToString("x2"));
			}
			return sb.ToString();
		}
	}
	#endregion

	#region camera
	// the main camera's SmoothCamera2D follows the target (dampTime: its smoothing time)
	public static void makeCameraFollow(GameObject target, float dampTime, bool bSkipSetPosition = false) {
		Camera cam = Camera.main;
		if (cam == null || target == null) {
			return;
		}
		// Jumps the camera onto the target first, keeping its z, so following starts without a
		// glide.
		if (!bSkipSetPosition) {
			Vector3 pos = target.transform.position;
			pos.z = cam.transform.position.z;
			cam.transform.position = pos;
		}
		makeCameraFollow(cam, target, dampTime);
	}

	public static void makeCameraFollow(Camera camera, GameObject target, float dampTime) {
		SmoothCamera2D sc = (camera != null) ? camera.GetComponent<SmoothCamera2D>() : null;
		// Without a SmoothCamera2D on the camera nothing changes.
		if (sc != null && target != null) {
			sc.target = target.transform;
			sc.dampTime = dampTime;
		}
	}

	public static void stopCameraFollow() {
		SmoothCamera2D sc = getCameraFollower();
		if (sc != null) {
			sc.target = null;
		}
	}

	public static void resetCameraDampTime() {
		SmoothCamera2D sc = getCameraFollower();
		if (sc != null) {
			// Back to 0.15 after a custom dampTime.
			sc.dampTime = DEFAULT_CAMERA_DAMP_TIME;
		}
	}

	private static SmoothCamera2D getCameraFollower() {
		Camera cam = Camera.main;
		return (cam != null) ? cam.GetComponent<SmoothCamera2D>() : null;
	}
	#endregion
}
