/*
 * Runs one adventure on the land in TempData.currLand. Awake and Start build the player,
 * companions, enemies or a challenge hero, resources, objects and rune stones, and Update handles
 * clicking power, the time limit and the camera. Each monster sprite gets callbacks from
 * assignMonsterWithCallbacks: it reads the monsters and enemies lists and reports deaths to
 * onMonsterDead and removals to removeMonster. Running out of time, the exit, fleeing, the
 * player's death and the challenge hero's death all end in finish, which pauses, banks the picked
 * resources into GameData and shows resultDlg. Hiding that dialog calls leave, which clears
 * TempData and changes scene.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The adventure on a territory (TempData.currLand): the player and the companions against its enemies,
/// among its trees, rocks, herbs, chests and nature objects, until they leave by the exit.
/// </summary>
public class AdventureScene : MyScene {
	/// <summary>
	/// Set by the first scene to wake; a second one destroys its own game object.
	/// </summary>
	public static AdventureScene instance = null;
	private const int MAX_NATURE_OBJECTS = 20;
	private const int PORTAL_CHANCE = 30;
	/// <summary>
	/// removeFogAt hides fog pieces closer than this to the given position.
	/// </summary>
	private const float FOG_RADIUS = 3.5f;
	/// <summary>
	/// Also the spawn offset of a challenge hero. randomOffset(5) places it up to 5 away on each
	/// axis, so it can land about 7.07 away diagonally.
	/// </summary>
	private const float TRIGGER_ENEMY_DISTANCE = 5f;
	private const float NEARBY_OBJECT_DISTANCE = 3f;
	private const float BRIBE_CALM_DURATION = 15f;
	/// <summary>
	/// In finish this is only the factor shown in resultDlg, 40% after a flee or a fall. The picked
	/// amounts themselves go through GameData.decreasePickedResource.
	/// </summary>
	private const float FLEE_FACTOR = 0.4f;	// what is kept of the picked resources after fleeing or falling
	private const float CLICKING_POWER_PER_CLICK = 8f;
	/// <summary>
	/// Each click adds 8, up to 100, and the value falls 25 a second. Four clicks a second still
	/// gain 7 a second, and a full 100 drains to 0 after 4 seconds without clicks.
	/// </summary>
	private const float CLICKING_POWER_DECAY = 25f;	// per second
	private const int RUNE_STONE_COLUMNS = 8;
	private const int RUNE_STONE_KINDS = 4;
	/// <summary>
	/// The panel shows 8 stones drawn from 4 kinds, picked at the start of each adventure.
	/// </summary>
	private const int RUNE_STONES_A_TOTEM = 3;		// three stones of a kind raise its totem

	public GameObject map;				// the ground; everything is placed within it
	public GameObject playerSpawnArea;
	public GameObject fogLayer;			// fog pieces, removed around the player
	public GameObject bloodyMask;		// flashes when the player is hurt
	public GameObject companionsInfoPanel;
	public GameObject lblCommand;
	public GameObject lblRemainTime;
	public Button btnBribe;
	public Button btnFlee;
	public Button btnRuneStone;
	public Button btnCommand;
	public GameObject runeStonePanel;
	public RuneStone runeStoneTemplate;
	public ExitArea exitArea;
	public Portal portal;
	public MagicSystem magicSystem;
	public AdventureResultDialog resultDlg;
	public TotemInfoDialog totemInfoDlg;

	Land land;
	/// <summary>
	/// Whether a sprite sits here or in enemies decides what getMonsters and getEnemies hand to the
	/// sprites. allSprites adds the player separately.
	/// </summary>
	List<MonsterSprite> monsters = new List<MonsterSprite>();	// companions (and their summons)
	List<MonsterSprite> enemies = new List<MonsterSprite>();
	List<NatureObject> natureObjects = new List<NatureObject>();
	List<ResourceObject> resourceObjects = new List<ResourceObject>();
	List<Chest> chests = new List<Chest>();
	List<Totem> totems = new List<Totem>();
	/// <summary>
	/// Boss types whose story was already shown; showStoryByBoss skips them unless forced.
	/// </summary>
	HashSet<Monster.Type> shownBossStories = new HashSet<Monster.Type>();
	List<RuneStone> runeStones = new List<RuneStone>();
	List<RuneStone.Type> runeStoneKinds;

	float clickingPower = 0;
	/// <summary>
	/// Stays -1 until Start sets land.limitTime. Update counts down only while it is above 0, so a
	/// limit of 0 or less means no timer and a hidden label.
	/// </summary>
	float remainTime = -1;
	/// <summary>
	/// Set once by finish. It stops Update, makes doFlee refuse and makes a second finish return at
	/// once.
	/// </summary>
	bool bShowingResult = false;
	/// <summary>
	/// True for BRIBE_CALM_DURATION seconds after a bribe is taken; triggerEnemies wakes no one
	/// while it is set.
	/// </summary>
	bool bCalmed = false;
	MonsterSprite challengeHero;		// the hero of TempData.currChallenge
	/// <summary>
	/// The hero's hp when it was spawned; sendChallengeRecord measures the damage from it.
	/// </summary>
	int challengeHeroStartHp;
	float startTime;

	#region ---------- scene ----------
	protected override void Awake() {
		base.Awake();

		if (instance == null) {
			instance = this;
		} else if (instance != this) {
			Destroy(gameObject);
		}

		// A scene opened with no land gets a made-up one. It is stored back so that code reading
		// TempData sees the same land.
		land = TempData.instance.currLand;
		if (land == null) {
			land = testing_generateFakeLand(false);
			TempData.instance.currLand = land;
		}

		// The exit and the portal call back into this scene when stepped on, so they need both
		// references before anything can trigger.
		foreach (TriggerableObject obj in new TriggerableObject[] { exitArea, portal }) {
			obj.adventureScene = this;
			obj.generalScene = this;
		}
		bloodyMask.SetActive(false);
		companionsInfoPanel.SetActive(false);
		runeStonePanel.SetActive(false);
		runeStoneTemplate.gameObject.SetActive(false);

		setupDialog(resultDlg);
		setupDialog(totemInfoDlg);
	}

	protected override void Start() {
		base.Start();

		showPlayerInfo(true);
		SoundManager.playBGM("BGM_adventure");
		GameData.instance.increaseTotalAdventures();

		remainTime = land.limitTime;
		updateRemainTime();
		updateCommandLabel();

		// The player is created first, because companions and a challenge's hero and friend are
		// placed around its position.
		initPlayer();
		initCompanions();
		initEnemies();
		initResources();
		initObjects();
		initRuneStones();

		// the secret world has no way further
		portal.gameObject.SetActive(!land.bSecretWorld && !isChallengeHero() && MyUtils.chance(PORTAL_CHANCE));
		startTime = Time.time;

		// Clears the fog at the spawn point before the first move.
		removeFogAt(player.transform.position);

		// the map's tutorial ends (115) as it leads here; this one finishes them all
		if (!Tutorial.isFinishedAll()) {
			// The command button stays hidden until didFinishTutorial brings it back.
			bTutorialEnabled = true;
			btnCommand.gameObject.SetActive(false);
			tutorial.start(150);
		}
	}

	protected override void Update() {
		base.Update();

		// While paused or showing the result, clicks, the timer and the camera all stand still.
		if (bPaused || bShowingResult) {
			return;
		}

		// clicking power: fast clicks make gathering stronger
		if (Input.GetButtonDown("Fire1")) {
			clickingPower = Mathf.Min(100f, clickingPower + CLICKING_POWER_PER_CLICK);
		}
		clickingPower = Mathf.Max(0f, clickingPower - CLICKING_POWER_DECAY * Time.deltaTime);

		// limited time
		if (remainTime > 0) {
			// The label is redrawn only when the rounded-up second changes. Going from 60.01 to
			// 59.99 turns 61 into 60 and redraws, while 59.9 to 59.8 does not.
			int before = Mathf.CeilToInt(remainTime);
			remainTime -= Time.deltaTime;
			if (Mathf.CeilToInt(remainTime) != before) {
				updateRemainTime();
			}
			if (remainTime <= 0) {
				// Running out of time goes through processShowResult, so it counts as a safe
				// return with the full factor.
				growl("S_GROWL_TIME_UP");
				processShowResult();
				return;
			}
		}

		// the camera follows the player
		if (player != null) {
			Vector3 pos = player.transform.position;
			Camera.main.transform.position = new Vector3(pos.x, pos.y, Camera.main.transform.position.z);
		}
	}

	protected override bool isShouldCountGameElaspedSeconds() {
		return true;
	}

	public override List<MyDialog> getCurrVisibleDialogs() {
		List<MyDialog> dialogs = base.getCurrVisibleDialogs();
		if (resultDlg != null && resultDlg.isVisible()) {
			dialogs.Add(resultDlg);
		}
		if (totemInfoDlg != null && totemInfoDlg.isVisible()) {
			dialogs.Add(totemInfoDlg);
		}
		return dialogs;
	}

	/// <summary>
	/// Closing the result dialog is what leaves the scene.
	/// </summary>
	protected override void dialogDidHide(MyDialog dlg) {
		base.dialogDidHide(dlg);
		if (dlg == resultDlg) {
			leave();
		}
	}

	/// <summary>
	/// Back asks the same flee confirm as the flee button.
	/// </summary>
	public override void doBack() {
		doFlee();
	}
	#endregion

	#region ---------- creating ----------
	private void initPlayer() {
		createPlayer(MyUtils.getRandomPosWithin(playerSpawnArea));
		assignMonsterWithCallbacks(player);
		player.setScene(this);
		player.activate();
	}

	private void initCompanions() {
		List<Monster> companions = TempData.instance.companions;
		// No list means no companions. Each companion spawns within 1.5 of the player on each axis
		// and follows the player as its boss.
		if (companions == null) return;
		foreach (Monster m in companions) {
			Vector2 pos = (Vector2)player.transform.position + randomOffset(1.5f);
			MonsterSprite ms = createMonsterSprite(m, false, pos);
			ms.assignBoss(player);
			ms.activate();
		}
	}

	private void initEnemies() {
		if (isChallengeHero()) {
			initChallenge();
			return;
		}
		// Stops at once if the land has no enemy types. Each enemy gets a random type, level and
		// place on the map, and stays inactive until triggerEnemies wakes it.
		for (int i = 0; i < land.enemyCount && land.enemyTypes.Count > 0; i++) {
			Monster.Type type = land.enemyTypes[MyUtils.randomInt(land.enemyTypes.Count)];
			createEnemy(type, land.getRandomMonsterLevel(), MyUtils.getRandomPosWithin(map));
		}

		// the territory's boss, until it is killed
		Monster.Type bossType = GameManager.getBossTypeByIndex(land.index);
		// The land's boss appears only if its index maps to a boss and GameData has not recorded
		// that boss as killed.
		if (bossType != Monster.Type.Unknown && !GameData.instance.isBossKilled(bossType)) {
			Monster boss = Monster.getInstance(bossType, land.getRandomMonsterLevel());
			boss.setAsBoss();
			createMonsterSprite(boss, true, MyUtils.getRandomPosWithin(map));
		}
	}

	// a hero challenge: the helping friend's monster comes along; the hero, with what is left of its hp, is the only enemy
	private void initChallenge() {
		Challenge c = TempData.instance.currChallenge;
		if (c.selectedFriend != null && c.selectedFriend.monster != null) {
			MonsterSprite ms = createMonsterSprite(c.selectedFriend.monster.copy(), false, (Vector2)player.transform.position + randomOffset(1.5f));
			ms.assignBoss(player);
			ms.activate();
		}
		Monster hero = (c.hero != null) ? c.hero.copy() : Monster.getInstance(c.heroType, c.level, false);
		hero.setAsHero();
		hero.maxHp = c.maxHp;
		hero.hp = c.hp;
		challengeHeroStartHp = hero.hp;
		// Unlike land enemies, the hero is activated at once, near the player.
		challengeHero = createMonsterSprite(hero, true, (Vector2)player.transform.position + randomOffset(TRIGGER_ENEMY_DISTANCE));
		challengeHero.activate();
	}

	// the fight's end: the damage caused goes to the server, the challenge is joined
	private void sendChallengeRecord() {
		Challenge c = TempData.instance.currChallenge;
		// For example, a start of 500 and an end hp of 320 gives 180. A hero beaten to -20 counts
		// as 0 hp, giving 500. A hero healed above its start gives 0 rather than a negative
		// number.
		int causedDmg = Mathf.Max(0, challengeHeroStartHp - Mathf.Max(0, challengeHero.dataobj.hp));
		int battleTime = Mathf.RoundToInt(Time.time - startTime);
		List<Monster> party = TempData.instance.companions ?? new List<Monster>();
		// The challenge is recorded as joined and saved only when the server call reports success;
		// a failure leaves GameData unchanged.
		Singleton<ConnManager>.Instance.createChallengeRecord(UserPref.getUserId(), UserPref.getToken(), c.pkey, causedDmg, battleTime, party, (result, respCode, data) => {
			if (result) {
				GameData.instance.addJoinedChallenge(c.pkey, c);
				GameData.save();
			}
		});
	}

	private MonsterSprite createEnemy(Monster.Type type, int level, Vector2 pos) {
		Monster m = Monster.getInstance(type, level, true, true);
		return createMonsterSprite(m, true, pos);
	}

	/// <summary>
	/// Sprites are not activated here; each caller decides when they start acting.
	/// </summary>
	private MonsterSprite createMonsterSprite(Monster m, bool bEnemy, Vector2 pos) {
		GameObject prefab = MyUtils.getPrefab("Monster");
		GameObject obj = Instantiate(prefab, Vector3.zero, Quaternion.identity);
		obj.transform.SetParent(monsterLayer);
		obj.name = m.type.ToString();

		MonsterSprite ms = obj.GetComponent<MonsterSprite>();
		ms.bEnemy = bEnemy;
		ms.initWithData(m);
		ms.setScene(this);
		assignMonsterWithCallbacks(ms);
		ms.setFootPos(pos);
		ms.initSortingOrder();

		if (bEnemy) {
			enemies.Add(ms);
		} else {
			monsters.Add(ms);
		}
		return ms;
	}

	private void assignMonsterWithCallbacks(MonsterSprite ms) {
		ms.getMonstersCB = getMonsters;
		ms.getEnemiesCB = getEnemies;
		ms.onDeadCB = onMonsterDead;
		ms.onRemoveCB = removeMonster;
	}

	/// <summary>
	/// Trees and rocks become ResourceObjects, tracked for triggerNearbyObject. Herbs are loose
	/// materials that are not tracked.
	/// </summary>
	private void initResources() {
		createResourceObjects("Tree", land.treeCount, land.woodTypes);
		createResourceObjects("Rock", land.rockCount, land.oreTypes);
		for (int i = 0; i < land.herbCount && land.herbTypes.Count > 0; i++) {
			ItemMaterial m = createMaterial(land.getRandomHerbType(), MyUtils.getRandomPosWithin(map));
			m.initSortingOrder(0);
		}
	}

	private void createResourceObjects(string prefabName, int count, List<ItemMaterial.Type> types) {
		for (int i = 0; i < count && types.Count > 0; i++) {
			ResourceObject ro = ResourceObject.getInstance(prefabName, this);
			// A null instance is skipped, so fewer objects than count can appear.
			if (ro == null) continue;
			ro.matType = land.getRandomResType(types);
			ro.decideAmount();
			ro.transform.SetParent(objectLayer);
			ro.transform.position = MyUtils.getRandomPosWithin(map);
			ro.initSortingOrder();
			resourceObjects.Add(ro);
		}
	}

	private void initObjects() {
		// Chests are tracked for triggerNearbyObject and chestDidOpen; barrels and gold are only
		// placed.
		for (int i = 0; i < land.chestCount; i++) {
			Chest chest = Chest.getInstance(this, land.chestQuality);
			placeObject(chest);
			chests.Add(chest);
		}
		for (int i = 0; i < land.barrelCount; i++) {
			placeObject(Barrel.getInstance(this));
		}
		for (int i = 0; i < land.goldCount; i++) {
			Gold gold = Gold.getInstanceByLv(land.getAvgMonsterLevel());
			gold.adventureScene = this;
			gold.generalScene = this;
			placeObject(gold);
		}
		// a hero challenge's token lies somewhere in the land (ChallengeScene's summon takes it)
		ChallengeToken token = ChallengeToken.getInstance();
		// One token is placed per adventure.
		token.adventureScene = this;
		placeObject(token);
		for (int i = 0; i < land.natureCount; i++) {
			// Each of the natureCount tries rolls natureChance, and createBuringFire stops at
			// MAX_NATURE_OBJECTS.
			if (MyUtils.chance(land.natureChance)) {
				createBuringFire(MyUtils.getRandomPosWithin(map), 0);
			}
		}
	}

	private void placeObject(MyObject obj) {
		// A null instance is ignored.
		if (obj == null) return;
		obj.transform.SetParent(objectLayer);
		obj.transform.position = MyUtils.getRandomPosWithin(map);
		obj.initSortingOrder();
	}

	public ItemMaterial createMaterial(ItemMaterial.Type matType, Vector2 pos) {
		ItemMaterial m = ItemMaterial.getInstance(matType);
		m.adventureScene = this;
		m.generalScene = this;
		m.transform.SetParent(objectLayer);
		m.transform.position = pos;
		return m;
	}

	public override CollectableItem createCollectableItem(Item item) {
		CollectableItem ci = CollectableItem.getInstance(item);
		ci.adventureScene = this;
		ci.generalScene = this;
		ci.transform.SetParent(objectLayer);
		return ci;
	}

	public Tornado createTornado(Vector2 pos) {
		Tornado tornado = Tornado.getInstance();
		tornado.transform.SetParent(objectLayer);
		tornado.transform.position = pos;
		tornado.initSortingOrder();
		// Tornadoes count toward MAX_NATURE_OBJECTS through natureObjects.
		natureObjects.Add(tornado);
		return tornado;
	}

	public void createBuringFire(Vector2 pos, float elapsedTime) {
		// At the cap no fire is created; removeNatureObject frees a slot.
		if (!isAbleToCreateNatureObjects()) return;
		BurningFire fire = BurningFire.getInstance(elapsedTime);
		fire.transform.SetParent(objectLayer);
		fire.transform.position = pos;
		fire.initSortingOrder();
		natureObjects.Add(fire);
	}

	public bool isAbleToCreateNatureObjects() {
		return natureObjects.Count < MAX_NATURE_OBJECTS;
	}

	// the arrows of a needle rain falling at an offset from its centre
	public void playNeedleRain(Vector2 offset) {
		GameObject prefab = MyUtils.getPrefab("anim_needle_rain");
		GameObject obj = Instantiate(prefab);
		obj.transform.SetParent(getEffectLayer());
		obj.transform.position = (Vector2)Camera.main.transform.position + offset;
		// The effect object is destroyed after one second.
		Destroy(obj, 1f);
	}

	// ghosts fight for the caster: copies of the targets (bFromTargets) or of the caster himself
	public List<MonsterSprite> createGhosts(MonsterSprite caster, List<MonsterSprite> targets, int duration, bool bFromTargets) {
		List<MonsterSprite> ghosts = new List<MonsterSprite>();
		foreach (MonsterSprite target in targets) {
			// Makes one ghost per target, placed near that target and on the caster's side.
			// bSummoned keeps it out of isAllEnemiesDead and the kill bookkeeping, and removeAfter
			// takes it away after duration.
			Monster data = (bFromTargets ? target : caster).dataobj.copy();
			Vector2 pos = (Vector2)target.transform.position + randomOffset(1f);
			MonsterSprite ghost = createMonsterSprite(data, caster.bEnemy, pos);
			ghost.bSummoned = true;
			ghost.setOpacity(0.6f);
			ghost.activate();
			removeAfter(ghost, duration);
			ghosts.Add(ghost);
		}
		return ghosts;
	}

	// illusions follow the caster and share his look, with part of his hp
	public List<MonsterSprite> createIllusions(MonsterSprite caster, int count, float hpFactor, int duration) {
		List<MonsterSprite> list = new List<MonsterSprite>();
		for (int i = 0; i < count; i++) {
			Monster data = caster.dataobj.copy();
			// For example, maxHp 250 at 0.3 gives 75. maxHp 2 at 0.1 rounds to 0 and is raised to
			// 1, so an illusion starts with at least 1 hp.
			data.maxHp = Mathf.Max(1, Mathf.RoundToInt(data.maxHp * hpFactor));
			data.hp = data.maxHp;
			Vector2 pos = (Vector2)caster.transform.position + randomOffset(1f);
			MonsterSprite ms = createMonsterSprite(data, caster.bEnemy, pos);
			// bFake keeps illusions out of isAllEnemiesDead, the companions panel and the death
			// counts.
			ms.bFake = true;
			ms.boss = caster;
			ms.activate();
			removeAfter(ms, duration);
			list.Add(ms);
		}
		return list;
	}

	private static Vector2 randomOffset(float r) {
		return new Vector2(MyUtils.randomWithin(-r, r), MyUtils.randomWithin(-r, r));
	}

	private void removeAfter(MonsterSprite ms, float duration) {
		MyUtils.delayProcess(duration, () => {
			// The sprite may already be dead and removed by then, so only a still-valid one is
			// removed.
			if (ms != null && ms.isValid) {
				removeMonster(ms);
			}
		});
	}
	#endregion

	#region ---------- objects call these ----------
	public Land getLand() {
		return land;
	}

	public bool isFromQuest() {
		return land.bFromQuest;
	}

	public bool isChallengeHero() {
		return TempData.instance.currChallenge != null;
	}

	public Const.Command getCommand() {
		return TempData.instance.command;
	}

	public List<MonsterSprite> getMonsters() {
		return monsters;
	}

	public List<MonsterSprite> getEnemies() {
		return enemies;
	}

	public List<MonsterSprite> getVisibleEnemies() {
		Bounds camBounds = MyUtils.getCameraBounds();
		List<MonsterSprite> list = new List<MonsterSprite>();
		foreach (MonsterSprite ms in enemies) {
			Vector3 pos = ms.transform.position;
			// The z is set to the bounds' centre, so only x and y decide visibility; dead enemies
			// are left out.
			if (ms.isAlive(false) && camBounds.Contains(new Vector3(pos.x, pos.y, camBounds.center.z))) {
				list.Add(ms);
			}
		}
		return list;
	}

	public MonsterSprite getRandomMonster() {
		List<MonsterSprite> alive = MonsterSprite.getTargetsAliveFromList(monsters);
		return alive.Count > 0 ? alive[MyUtils.randomInt(alive.Count)] : null;
	}

	public MonsterSprite findMonsterSpriteByData(Monster data) {
		foreach (MonsterSprite ms in monsters) {
			if (ms.dataobj == data) return ms;
		}
		foreach (MonsterSprite ms in enemies) {
			if (ms.dataobj == data) return ms;
		}
		return null;
	}

	public bool isAllEnemiesDead() {
		foreach (MonsterSprite ms in enemies) {
			// Summons and illusions don't count, and an empty enemy list counts as all dead.
			if (!ms.bSummoned && !ms.bFake && ms.isAlive(false)) {
				return false;
			}
		}
		return true;
	}

	public float getClickingPower() {
		return clickingPower;
	}

	// 1 (no clicking) to 2 (clicking as fast as one can)
	public float getClickingPowerFactor() {
		return 1f + clickingPower / 100f;
	}

	// enemies near the player wake up
	public void triggerEnemies() {
		// Nothing wakes while the party is calmed by a bribe.
		if (player == null || bCalmed) return;
		Vector2 pos = player.transform.position;
		foreach (MonsterSprite ms in enemies) {
			// Only sleeping, living enemies within TRIGGER_ENEMY_DISTANCE are woken; active ones
			// are left as they are.
			if (!ms.bActive && ms.isAlive(false) && Vector2.Distance(pos, ms.transform.position) < TRIGGER_ENEMY_DISTANCE) {
				ms.activate();
			}
		}
	}

	// the player goes to the nearest resource or chest (keyboard play)
	public void triggerNearbyObject() {
		if (player == null) return;
		Vector2 pos = player.transform.position;
		GameObject nearest = null;
		// Because the search starts at NEARBY_OBJECT_DISTANCE, only objects closer than 3 can win.
		float minDist = NEARBY_OBJECT_DISTANCE;
		List<MyObject> objs = new List<MyObject>(resourceObjects);
		objs.AddRange(chests);
		foreach (MyObject obj in objs) {
			if (obj == null || !obj.isValid) continue;
			float dist = Vector2.Distance(pos, obj.transform.position);
			if (dist < minDist) {
				minDist = dist;
				nearest = obj.gameObject;
			}
		}
		if (nearest != null) {
			makePlayerGoToTarget(nearest);
		}
	}

	public void onPlayerMoving() {
		// the tutorial asks to walk: the pointer has done its job
		if (bTutorialEnabled) {
			clearIndicators();
		}
	}

	public void removeFogAt(Vector2 pos) {
		foreach (Transform tf in fogLayer.transform) {
			if (tf.gameObject.activeSelf && Vector2.Distance(pos, tf.position) < FOG_RADIUS) {
				tf.gameObject.SetActive(false);
			}
		}
	}

	public void removeNatureObject(NatureObject obj) {
		natureObjects.Remove(obj);
	}

	public void removeResoruceObj(ResourceObject obj) {
		resourceObjects.Remove(obj);
	}

	public void removeTotem(Totem totem) {
		totems.Remove(totem);
	}

	public void chestDidOpen(Chest chest) {
		// Dropping the chest from the list keeps triggerNearbyObject from leading the player back
		// to it.
		chests.Remove(chest);
		SoundManager.play("open_chest");
	}

	// an exit or a portal was stepped on: it waits until the confirm is answered
	public void notifyObjectTriggered(TriggerableObject obj) {
		if (obj.isShouldPauseTrigger()) {
			obj.pauseTrigger();
		}
	}

	public bool isShowingAlert() {
		return alertDlg != null && alertDlg.isVisible();
	}

	public void hideAlert() {
		if (isShowingAlert()) {
			alertDlg.hide(MyDialog.AnimationMode.Unknown, true);
		}
	}

	public void showFlyingGainedChallengeToken(Vector3 pos) {
		showFlyingSprite(MyUtils.getSpriteFromSheet("icon_token"), pos);
		SoundManager.play("gain_gem");
	}

	public void showUnlockedItemPrototype(string words, string filename) {
		SoundManager.play("holy");
		alertCust(words, icon: MyUtils.getSpriteFromSheet(filename), txt: null, fontSize: 32);
	}

	public void showUnlockMonsterAlert(Monster.Type type) {
		SoundManager.play("holy");
		alert(MyUtils.getString("S_ALERT_UNLOCK_MONSTER", Monster.getDefaultName(type)));
	}

	// what a boss says when it meets the party, once an adventure
	public void showStoryByBoss(Monster.Type type, bool bForce = false) {
		// bForce shows the story again even after it was shown.
		if (!bForce && shownBossStories.Contains(type)) return;
		shownBossStories.Add(type);
		// The game stays paused until the alert is closed.
		pause();
		updatePauseButton(false);
		alert(MyUtils.getString("S_STORY_BOSS_" + (int)type), () => {
			resume(false);
			updatePauseButton(true);
		});
	}

	public void showCompanionsInfoPanel() {
		string txt = string.Empty;
		foreach (MonsterSprite ms in monsters) {
			if (ms.bSummoned || ms.bFake) continue;
			Monster m = ms.dataobj;
			txt += m.name + " Lv" + m.level + "  HP " + m.hp + "/" + m.maxHp + "\n";
		}
		MyUtils.changeText(companionsInfoPanel.transform.Find("Text"), txt);
		// The text is rebuilt on each call, even when hiding, and then the panel toggles. Summons
		// and illusions are left out.
		companionsInfoPanel.SetActive(!companionsInfoPanel.activeSelf);
	}

	public void didFinishTutorial() {
		bTutorialEnabled = false;
		btnCommand.gameObject.SetActive(true);
		resume(true);	// paused since the command button was shown (158)
		updatePauseButton(true);
	}
	#endregion

	#region ---------- bribe ----------
	public void doBribe() {
		if (isShowingTutorial()) {
			showDisableUIMsg();
			return;
		}
		// A null gold means the player had nothing to pay with.
		Gold gold = getPlayer().bribe();
		if (gold == null) {
			growl("S_GROWL_NO_MONEY_TO_BRIBE");
			SoundManager.playError();
		}
	}

	// the bribe lies on the ground: the nearest awake human goes for it
	public void onBribeDropped(Gold gold) {
		gold.triggerType = TriggerableObject.TriggerType.Human;
		// The gold becomes triggerable, with its trigger type set to Human.
		gold.setTriggerFlag(true);

		MonsterSprite nearest = null;
		float minDist = float.MaxValue;
		foreach (MonsterSprite ms in enemies) {
			// Only awake, living humans qualify. If none is found, the gold just lies there.
			if (ms.bActive && ms.isAlive(false) && !ms.dataobj.isMonster()) {
				float dist = Vector2.Distance(gold.transform.position, ms.transform.position);
				if (dist < minDist) {
					minDist = dist;
					nearest = ms;
				}
			}
		}
		if (nearest != null) {
			nearest.moveTo(gold.transform.position);
		}
	}

	// the humans took the money and leave the party alone for a while
	public void onHumanPickedBribe() {
		bCalmed = true;
		growl("S_GROWL_BRIBE_ACCEPTED");
		foreach (MonsterSprite ms in enemies) {
			// Every human enemy is put to sleep, awake or not, while monsters keep fighting.
			if (!ms.dataobj.isMonster()) {
				ms.deactivate();
			}
		}
		// After 15 seconds the calm ends and enemies near the player are woken again, unless the
		// game is paused or the result is showing.
		MyUtils.delayProcess(BRIBE_CALM_DURATION, () => {
			bCalmed = false;
			if (!bPaused && !bShowingResult) {
				triggerEnemies();
			}
		});
	}
	#endregion

	#region ---------- buttons ----------
	public void doCommand() {
		// During the tutorial, only the indicated command button works.
		if (isShowingTutorial() && indicatedTarget != btnCommand.gameObject) {
			showDisableUIMsg();
			return;
		}
		TempData.instance.switchCommand();
		updateCommandLabel();
		SoundManager.playClickButton();
		if (bTutorialEnabled) {
			clearIndicators();
			// Tutorial step 159 shows now, and step 160 follows two seconds later.
			showTutorial(159);
			// the teacher goes on once the companions are seen to obey
			MyUtils.delayProcess(2f, () => showTutorial(160));
		}
	}

	private void updateCommandLabel() {
		// The key is S_COMMAND_ plus the command's enum name in upper case.
		MyUtils.changeText(lblCommand, MyUtils.getString("S_COMMAND_" + TempData.instance.command.ToString().ToUpper()));
	}

	private void updateRemainTime() {
		lblRemainTime.SetActive(remainTime > 0);
		if (remainTime > 0) {
			int sec = Mathf.CeilToInt(remainTime);
			// For example, 125.3 seconds rounds up to 126 and shows as 2:06.
			MyUtils.changeText(lblRemainTime, MyUtils.getString("S_REMAIN_TIME") + ": " + (sec / 60) + ":" + (sec % 60).ToString("00"));
		}
	}

	public void doSwitchRuneStones() {
		if (isShowingTutorial()) {
			showDisableUIMsg();
			return;
		}
		SoundManager.playClickButton();
		runeStonePanel.SetActive(!runeStonePanel.activeSelf);
	}

	// the totems' guide: each totem, its rune stones and its description
	public void showTotemInfoDialog() {
		SoundManager.playClickButton();
		totemInfoDlg.show();
	}
	#endregion

	#region ---------- rune stones and totems ----------
	private void initRuneStones() {
		// The kinds are fixed once per adventure, and each new stone draws from them.
		runeStoneKinds = RuneStone.getPickedTypeList(RUNE_STONE_KINDS);
		for (int i = 0; i < RUNE_STONE_COLUMNS; i++) {
			runeStones.Add(createRuneStone(i));
		}
	}

	private RuneStone createRuneStone(int col) {
		RuneStone.Type type = runeStoneKinds[MyUtils.randomInt(runeStoneKinds.Count)];
		RuneStone rs = RuneStone.getInstance(runeStoneTemplate.gameObject, type, col, 0, runeStonePanel.transform);
		rs.unhighlight();
		return rs;
	}

	// a rune stone button of the panel
	public void doClickRuneStone() {
		GameObject go = MyUtils.getSelectedGUI();
		RuneStone rs = (go != null) ? go.GetComponentInParent<RuneStone>() : null;
		if (rs != null) {
			// A stone that is not in the list gives index -1, which doSelectRuneStone rejects with
			// the error sound.
			doSelectRuneStone(runeStones.IndexOf(rs));
		}
	}

	// stones of one kind are picked in turn; the third raises the totem of that kind
	public void doSelectRuneStone(int index) {
		if (bPaused || index < 0 || index >= runeStones.Count) {
			SoundManager.playError();
			return;
		}
		RuneStone rs = runeStones[index];
		if (rs.isHighlighted()) {
			rs.unhighlight();
			return;
		}
		foreach (RuneStone other in runeStones) {
			// Picking a stone of another kind drops the earlier picks, so the highlighted stones
			// are always of one kind.
			if (other.isHighlighted() && other.type != rs.type) {
				other.unhighlight();
			}
		}
		rs.highlight();
		SoundManager.playClickButton();

		List<RuneStone> picked = runeStones.FindAll(one => one.isHighlighted());
		if (picked.Count >= RUNE_STONES_A_TOTEM) {
			// Totem.Type is taken from RuneStone.Type by number, so both enums must list their
			// kinds in the same order.
			createTotem((Totem.Type)(int)rs.type);
			foreach (RuneStone one in picked) {
				runeStones.Remove(one);
				Destroy(one.gameObject);
			}
			// the others shift left, new stones come in at the right
			for (int i = 0; i < runeStones.Count; i++) {
				// For example, picking columns 1, 4 and 6 of 8 leaves five stones, which move to
				// columns 0 to 4, and three new stones fill columns 5 to 7.
				runeStones[i].setAxis(i, 0, true);
			}
			while (runeStones.Count < RUNE_STONE_COLUMNS) {
				runeStones.Add(createRuneStone(runeStones.Count));
			}
		}
	}

	private Totem createTotem(Totem.Type type) {
		// An average monster level of 37 gives 37 / 10 + 1 = 4, clamped into the totem's level
		// range.
		int level = Mathf.Clamp(land.getAvgMonsterLevel() / 10 + 1, Totem.MIN_LEVEL, Totem.MAX_LEVEL);
		Vector2 pos = player.getFootPos();
		Totem totem = Totem.getInstance(type, level, pos, MyUtils.chance(50), objectLayer);
		if (totem != null) {
			totems.Add(totem);
			SoundManager.play("cast_magic");
		}
		return totem;
	}
	#endregion

	#region ---------- flee ----------
	public void doFlee() {
		if (isShowingTutorial() || bShowingResult) {
			showDisableUIMsg();
			return;
		}
		pause();
		updatePauseButton(false);
		// Yes ends the adventure as a flee with the reduced factor; no resumes the game.
		confirm("S_CONFIRM_FLEE", () => {
			finish(false);
		}, () => {
			resume(false);
			updatePauseButton(true);
		});
	}
	#endregion

	#region ---------- pauser protocol ----------
	public override bool pause() {
		if (base.pause()) {
			// Every sprite stops and sleeps, enemies included.
			foreach (MonsterSprite ms in allSprites()) {
				ms.stop();
				ms.deactivate();
			}
			foreach (Totem totem in totems) {
				totem.pause();
			}
			bPaused = true;
			return true;
		}
		return false;
	}

	public override bool resume(bool bForce = false) {
		if (base.resume(bForce)) {
			bPaused = false;
			// Only the player and companions wake here. Enemies come back through triggerEnemies,
			// so only those near the player wake, and only when the party is not calmed.
			player.activate();
			foreach (MonsterSprite ms in monsters) {
				ms.activate();
			}
			foreach (Totem totem in totems) {
				totem.resume();
			}
			triggerEnemies();
			return true;
		}
		return false;
	}

	private List<MonsterSprite> allSprites() {
		List<MonsterSprite> list = new List<MonsterSprite>(monsters);
		list.AddRange(enemies);
		if (player != null) list.Add(player);
		return list;
	}
	#endregion

	#region ---------- deaths and the end ----------
	private void onMonsterDead(MonsterSprite ms) {
		// The player's fall ends the adventure as unsafe after 1.5 seconds.
		if (ms == player) {
			growl("S_GROWL_PLAYER_DEAD");
			MyUtils.delayProcess(1.5f, () => {
				finish(false);
			});
		} else if (ms.bEnemy) {
			// Summons and illusions leave no job, boss or victory record.
			if (ms.bSummoned || ms.bFake) return;
			Job job = GameData.instance.checkAcceptedJobsWithEnemy(ms.dataobj);
			if (job != null) job.increaseFinishedNumber(1);
			if (ms.dataobj.isBoss(false)) {
				GameData.instance.setBossKilled(ms.dataobj.type);
			}
			if (isAllEnemiesDead()) {
				growl("S_GROWL_ALL_ENEMIES_DEAD");
				SoundManager.play("victory");
			}
			// Killing the challenge hero ends the adventure safely after 1.5 seconds.
			if (ms == challengeHero) {
				MyUtils.delayProcess(1.5f, () => {
					finish(true);
				});
			}
		} else if (!ms.bSummoned && !ms.bFake) {
			// Only real companions count toward totalDeadCount.
			GameData.instance.totalDeadCount++;
		}
	}

	private void removeMonster(MonsterSprite ms) {
		monsters.Remove(ms);
		enemies.Remove(ms);
		// The player's object is kept; other sprites are destroyed.
		if (ms != player) {
			Destroy(ms.gameObject);
		}
	}

	// ExitArea: the party leaves with everything it picked
	public void processShowResult() {
		finish(true);
	}

	private void finish(bool bSafe) {
		// A second call, such as the time running out while a death is waiting, returns here.
		if (bShowingResult) return;
		bShowingResult = true;
		pause();
		// The challenge record is sent before banking, using the hero's current hp.
		if (isChallengeHero()) {
			sendChallengeRecord();
		}

		float factor = bSafe ? 1f : FLEE_FACTOR;
		if (!bSafe) {
			// The reduction happens before anything is read, so all amounts below are the reduced
			// ones.
			GameData.instance.decreasePickedResource();
		}

		// bring home what was picked
		GameData gd = GameData.instance;
		// Made a new dictionary so that the amounts shown in the result dialog don't depend on
		// what clearPickedResource does to the picked store.
		Dictionary<ItemMaterial.Type, int> mats = new Dictionary<ItemMaterial.Type, int>(gd.getPickedMaterials());
		foreach (KeyValuePair<ItemMaterial.Type, int> pair in mats) {
			// a commission to collect this material takes what it lacks; the rest goes to the stock
			Job job = gd.checkAcceptedJobsWithMaterial(pair.Key);
			// For example, 12 picked with a job lacking 5 sends 5 to the job and 7 to the stock.
			// With the job lacking 20, all 12 go to the job.
			int forJob = (job != null) ? Mathf.Min(pair.Value, job.getLackedNumber()) : 0;
			if (job != null) job.increaseFinishedNumber(forJob);
			gd.increaseMaterial(pair.Key, pair.Value - forJob);
		}
		int money = gd.getPickedMoney();
		int gems = gd.getPickedGems();
		gd.increaseMoney(money);
		gd.increaseGem(gems);
		// Any number of picked tokens leads to a single increaseToken call.
		if (gd.getPickedTokens() > 0) {
			gd.increaseToken();
		}
		foreach (Item it in gd.getPickedItems()) {
			gd.addLostItem(it);	// waits in front of the shop
		}
		foreach (Recipe rp in gd.getPickedRecipes()) {
			rp.process();
		}
		string summary = MyUtils.getString("S_MONEY") + ": " + money + "   " + MyUtils.getString("S_GEMS", gems);
		gd.clearPickedResource();
		showPlayerInfo(true);

		// The dialog lists the materials as picked, including those given to jobs.
		resultDlg.show(factor, mats, summary);
	}

	// back where the adventure came from
	private void leave() {
		// bLeaving keeps a second hide, or the portal, from changing scene twice.
		if (bLeaving) return;
		bLeaving = true;
		TempData.instance.currLand = null;
		TempData.instance.companions = null;
		// currChallenge is not cleared above, so this still tells a challenge apart from a map
		// adventure.
		string sceneName = isChallengeHero() ? "ChallengeScene" : "MapScene";
		Singleton<GameManager>.Instance.changeScene(sceneName, true);
	}

	// Portal: the same party goes on in the territory's secret world
	public void enterSecretWorld() {
		if (bLeaving) return;
		bLeaving = true;
		// Only the land is replaced. The companions stay in TempData for the next scene, and Start
		// hides the portal there.
		Land secret = land.copy();
		secret.bSecretWorld = true;
		TempData.instance.currLand = secret;
		Singleton<GameManager>.Instance.changeScene("AdventureScene", true);
	}
	#endregion

	#region ---------- testing ----------
	// a territory made up for the developers' buttons (MainScene testing_doBattle / testing_doVillage)
	public static Land testing_generateFakeLand(bool bVillage) {
		// Awake calls this with false when no land was set. The village form leaves Swordman as
		// the only enemy type.
		Land land = Land.getInstance(MyUtils.randomInt(Land.TOTAL) + 1);
		land.initResourceAmount();
		if (bVillage) {
			land.enemyTypes.Clear();
			land.enemyTypes.Add(Monster.Type.Swordman);
		}
		return land;
	}
	#endregion
}
