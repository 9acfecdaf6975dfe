/*
 * Builds and wires the main shop scene, which acts as a singleton. Awake links the three
 * item-maker sprites to the shared game data, sets camera limits, hides helper areas, stacks
 * sorting orders and attaches click, long-press and right-click handlers to the shop's furniture.
 * Start then sizes the placement grids, creates the player, employees and monsters, shows stored
 * items and chooses the tutorial stage. The event column on the left is rebuilt from scratch by
 * updateEventArea. Each job or pioneer block keeps its index in its own list in MyCustValue.num1,
 * and the click handlers read that index back to find their data.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

public partial class GameScene : MyScene
{
	private const int GENERATE_MONSTER_CHANCE_MIN = 15;
	private const int GENERATE_MONSTER_CHANCE_MAX = 35;
	private const int GENERATE_MONSTER_FROM_VIP_CHANCE = 70;
	private const int NEW_MONSTER_EQUIP_ITEM_CHANCE = 40;
	private const int PORMOTION_BRING_MONSTER_COUNT = 5;

	private const bool TESTING_SHOW_GRID_EDGE = false;
	private const bool TESTING_SHOW_GRID_AXIS = false;

	/// <summary>
	/// The placement grid is 35 columns by 18 rows of 0.3-unit cells, so it covers 10.5 by 5.4
	/// world units.
	/// </summary>
	private const float GRID_SIZE = 0.3f;
	private const int GRID_COLUMNS = 35;
	private const int GRID_ROWS = 18;

	private Transform garbageLayer;

	public GameObject toolbar;
	public GameObject btnBack;
	public GameObject btnPause;
	public GameObject btnEmployee;
	public GameObject btnSkill;
	public GameObject btnAnalytics;
	public GameObject btnCustomer;
	public GameObject btnMaterial;
	public GameObject btnEquipment;
	public GameObject btnArrange;
	public GameObject btnSwitchAutoHauling;
	public GameObject btnSwitchRecommend;
	public GameObject btnSwitchSolicit;
	public GameObject btnSwitchCameraFollow;

	public GameObject btnShowTutorialPanel;

	public GameObject editModePanel;
	public GameObject btnShiftCameraLeft;
	public GameObject btnShiftCameraRight;

	public GameObject backgroundImg;
	public GameObject wallPanel;
	public GameObject depository;

	public ItemMakerSprite weaponMaker;
	public ItemMakerSprite armorMaker;
	public ItemMakerSprite potionMaker;
	public GameObject crystalBall;
	public GameObject prizeCup;
	public GameObject handbook;
	public GameObject doorSwitch;
	public GameObject giftBox;
	public DecorationSprite carpet;

	public GameObject shopArea;
	public GameObject gridArea;
	public GameObject stashArea;
	public GameObject doorOutsideArea;
	public GameObject doorInsideArea;
	public GameObject solicitArea;
	public GameObject leftSpawnArea;
	public GameObject rightSpawnArea;
	public GameObject craftingItemPanel;
	public GameObject finishedItemPanel;
	public GameObject reviewBoard;
	public GameObject storeSign;
	public GameObject adBoard;
	public GameObject strategyPaper;
	public GameObject drawingBoard;
	public GameObject cabinetLeft;
	public GameObject cabinetRight;
	public GameObject doorLeft;
	public GameObject doorRight;
	public GameObject lblReviewScore;

	public GameObject[] garbageAreas;

	public GameObject frontWallPanel;
	public GameObject behindWallPanel;
	public GameObject verticalWallPanel;
	public GameObject middleWallPanel;

	public GameObject btnMapArea;
	public GameObject btnArenaArea;
	public GameObject btnMarketArea;

	public EventView eventView;
	public QuizView quizView;

	public GameObject wildLandPanel;
	public GameObject extraLandBoard1;
	public GameObject extraLandBoard2;

	public GameObject floor;
	public GameObject innerFloor;
	public GameObject floorLB;
	public GameObject floorLT;

	public GameObject carriagePanel;
	public GameObject eventArea;
	public GameObject funcArea;

	public NightView nightView;

	public ItemMakerDialog itemMakerDlg;
	public UpgradeItemMakerDialog upgradeMakerDlg;
	public ItemListDialog itemListDlg;
	public MaterialListDialog materialListDlg;
	public MaterialInfoDialog materialInfoDlg;
	public MonsterListDialog monsterListDlg;
	public MonsterHandbookDialog monsterHandbookDlg;
	public EquipmentSettingsDialog eqSettingsDlg;
	public ReviewListDialog reviewListDlg;
	public EnchantItemDialog enchantItemDlg;
	public AchievementDialog achievementDlg;
	public DailyRewardDialog dailyRewardDlg;
	public DailyReportDialog dailyReportDlg;
	public EquipmentListDialog eqListDlg;
	public SkillTreeDialog skillTreeDlg;
	public AnalyticsDialog analyticsDlg;
	public JobInfoDialog jobInfoDlg;
	public ItemPrototypeDialog itemPrototypeDlg;
	public EquipmentInfoDialog eqInfoDlg;
	public TransformDialog transformDlg;
	public DrawBoardDialog drawBoardDlg;
	public DrawMonsterDialog drawMonsterDlg;
	public DrawTshirtDialog drawTshirtDlg;
	public StrategyDialog strategyDlg;
	public CompanionListDialog travelDlg;
	public AdventureResultDialog travelResultDlg;
	public EmployeeListDialog employeeListDlg;
	public EmployeeInfoDialog employeeInfoDlg;
	public ChooseModelDialog chooseModelDlg;
	public StashEquipmentListDialog stashEqListDlg;
	public DesignShopDialog designShopDlg;
	public EquippedItemInfoDialog equippedItemInfoDlg;

	private List<MonsterSprite> monsters = new List<MonsterSprite>();
	private List<EmployeeSprite> employees = new List<EmployeeSprite>();
	private List<EquipmentSprite> equipments = new List<EquipmentSprite>();
	private List<EquipmentSprite> stashEquipments = new List<EquipmentSprite>();
	private List<GarbageSprite> garbages = new List<GarbageSprite>();
	private List<CollectableItem> collectableItems = new List<CollectableItem>();
	private List<Gold> lostGolds = new List<Gold>();
	private List<ItemMaterial> lostMaterials = new List<ItemMaterial>();

	private float timeElapsed = 0;
	private int tickCount = 0;
	private EquipmentSprite selectedEQ = null;
	private EquipmentSprite triggeringEQ = null;

	[HideInInspector]
	public MonsterSprite selectedMonster = null;
	[HideInInspector]
	public MonsterSprite waitingRecommendMonster = null;

	private float totalStashEquipmentWidth = 0;

	// 0 for main land, 1 for first extra land, 2 for second extra land
	private int selectedLandIndex = 0;

	/// <summary>
	/// These 1x1 arrays only keep the fields non-null until Start replaces them with 35 by 18
	/// arrays, the same size as GRID_COLUMNS by GRID_ROWS.
	/// </summary>
	private string[,] gridMatrix = new string[1, 1];
	private int[,] gridDecMatrix = new int[1, 1];
	private GameObject[,] gridTextMatrix = new GameObject[1, 1];
	private const string MAXTRIX_ILLEGAL_SYMBOL = "x";

	private Texture2D gridAreaTex = null;

	private List<GameObject> craftingItemPanelList = new List<GameObject>();
	private Dictionary<string, bool> soldItemsDic = new Dictionary<string, bool>();

	/// <summary>
	/// Event blocks are displayButtonWH square and spaced displayButtonWH plus BUTTON_PADDING
	/// apart, which is 69 units. The block at position index 0 sits at y -69 and index 2 at y -207.
	/// </summary>
	private float displayButtonWH = 64;
	private const float BUTTON_PADDING = 5;

	/// <summary>
	/// Keyed by a Vector2 position, so each position holds at most one aura.
	/// </summary>
	private Dictionary<Vector2, DecorationAura> auraList = new Dictionary<Vector2, DecorationAura>();
	private List<GameObject> auraValueObjects = new List<GameObject>();
	private List<MonsterSprite> testingMonsterList = new List<MonsterSprite>();

	[HideInInspector]
	public GameObject draggingObj = null;

	private bool bEditMode = false;
	private bool bHasTriggerMaker = false;
	private bool bDoorAnimating = false;
	private bool bResponding = false;
	private bool bGoingToWakeEmployee = false;
	private bool bAutoHauling = false;
	private bool bRecommendable = false;
	private bool bSolicitable = false;
	private bool bCameraFollow = false;

	private bool bEnableMirrorWorld = false;
	private bool bShowDecorationEffect = false;
	private bool bDidCreateDecorationTextMesh = false;

	// Singleton instance.
	public static GameScene instance = null;

	protected override void Awake() {
		base.Awake();

		//Enforce the singleton pattern.
		if (instance == null) {
			instance = this;
		}
		else if (instance != this) {
			Destroy(this.gameObject);
		}
			
		// the item makers show the game's own
		weaponMaker.dataobj = GameData.instance.weaponMaker;
		armorMaker.dataobj = GameData.instance.armorMaker;
		potionMaker.dataobj = GameData.instance.potionMaker;

		// A new empty parent for garbage objects, placed at z 10.
		garbageLayer = new GameObject ("Garbage Layer").transform;
		garbageLayer.position = new Vector3 (0, 0, 10);

		initCamera();
		initShopDisplay();

		updateShopDesign();

		showPlayerInfo(true);
		GameData.instance.checkAchievements();  // check in the first time showPlayerInfo get called

		int sortingOrder = 0;

		// These are only made transparent, not deactivated, so they stay in the scene and can
		// still be hit.
		MyUtils.setOpacity(btnMapArea.gameObject, 0);
		MyUtils.setOpacity(btnArenaArea.gameObject, 0);
		MyUtils.setOpacity(btnMarketArea.gameObject, 0);

		MyUtils.setOpacity(shopArea, 0);

		eventView.gameObject.SetActive(false);
		quizView.gameObject.SetActive(false);
		editModePanel.SetActive(false);

		gridArea.SetActive(false);

		craftingItemPanel.SetActive(false);
		finishedItemPanel.SetActive(false);

		updateStrategyPaper();

		foreach(Transform child in wallPanel.transform)
		{
			MyUtils.setOpacity (child.gameObject, 0);
		}

		// The saved toggle states are loaded before the button visuals are updated, so each switch
		// shows the stored setting.
		bAutoHauling = UserPref.getAutoHauling();
		bRecommendable = UserPref.getRecommendable();
		bSolicitable = UserPref.getSolicitable();
		bCameraFollow = UserPref.getCameraFollow();

		updateFuntionalButtonDisplay(btnSwitchAutoHauling, bAutoHauling);
		updateFuntionalButtonDisplay(btnSwitchRecommend, bRecommendable);
		updateFuntionalButtonDisplay(btnSwitchSolicit, bSolicitable);
		updateFuntionalButtonDisplay(btnSwitchCameraFollow, bCameraFollow);

		if (GameManager.isPlatformSteam())
		{
			giftBox.SetActive(false);
		}

		// With a height of zero the mask area is empty until its size is changed.
		SpriteMask spriteMask = craftingItemPanel.GetComponent<SpriteMask>();
		spriteMask.size = new Vector2(1,0);

		initSortingOrder(weaponMaker.gameObject, 0);
		initSortingOrder(armorMaker.gameObject, 0);
		initSortingOrder(potionMaker.gameObject, 0);

		// initSortingOrder returns the order it set, and that value is used as a base. The inner
		// shadow goes one above the left cabinet. On the right cabinet the crystal ball and shelf
		// items go one above, and the crystal ball's children go two above, so the layers stack
		// cabinet, object, detail.
		sortingOrder = initSortingOrder(cabinetLeft, -10);
		Transform cabinetLeftInnerShadow = cabinetLeft.transform.Find("Inner Shadow");
		MyUtils.setSortingOrder(cabinetLeftInnerShadow, sortingOrder+1);

		sortingOrder = initSortingOrder(cabinetRight, -10);
		MyUtils.setSortingOrder(crystalBall, sortingOrder+1);
		foreach(Transform tr in crystalBall.transform)
		{
			MyUtils.setSortingOrder(tr.gameObject, sortingOrder+2);
		}

		MyUtils.setSortingOrder(prizeCup, sortingOrder+1);
		MyUtils.setSortingOrder(handbook, sortingOrder+1);
		MyUtils.setSortingOrder(depository, sortingOrder+1);
		MyUtils.setSortingOrder(giftBox, sortingOrder+1);

		// Every child of the review board is drawn one order above the board, and the strategy
		// paper one above the ad board.
		sortingOrder = MyUtils.getSortingOrder(reviewBoard);
		foreach(Transform tr in reviewBoard.transform)
		{
			MyUtils.setSortingOrder(tr.gameObject, sortingOrder+1);
		}
			
		sortingOrder = MyUtils.getSortingOrder(adBoard);
		MyUtils.setSortingOrder(strategyPaper, sortingOrder+1);
			
		initTutorialPanel ();
		initEquippedItemInfoDialog();

		// This runs after initEquippedItemInfoDialog has moved that dialog to the same index. Each
		// move pushes the item info dialog along, and in a UI canvas later siblings draw over
		// earlier ones, so the order of these moves decides which dialog covers which.
		int siblingIndex = itemInfoDlg.transform.GetSiblingIndex();
		enchantItemDlg.transform.SetSiblingIndex(siblingIndex);

		initMaker(weaponMaker, GameData.instance.weaponMaker);
		initMaker(armorMaker, GameData.instance.armorMaker);
		initMaker(potionMaker, GameData.instance.potionMaker);

		initStashArea();

		MyObject myObj = null;

		// The depository opens on a plain click, a long press or a right-click. The other
		// furniture below shares onMouseDownObjectRoutine for mouse-down.
		myObj = depository.GetComponent<MyObject>();
		myObj.onClickCB = onClickDepository;
		myObj.onLongPressCB = onClickDepository;
		myObj.onMouseDownCB = onMouseDownObjectRoutine;
		myObj.onRightClickCB = onClickDepository;
		myObj.setDetectClickingMethod(true);

		myObj = crystalBall.GetComponent<MyObject>();
		myObj.onClickCB = onClickCrystallBall;
		myObj.onMouseDownCB = onMouseDownObjectRoutine;

		myObj = prizeCup.GetComponent<MyObject>();
		myObj.onClickCB = onClickPrizeCup;
		myObj.onMouseDownCB = onMouseDownObjectRoutine;
		updatePrizeCupDisplay();

		myObj = handbook.GetComponent<MyObject>();
		myObj.onClickCB = onClickHandbook;
		myObj.onMouseDownCB = onMouseDownObjectRoutine;

		myObj = giftBox.GetComponent<MyObject>();
		myObj.onClickCB = onClickGiftBox;
		myObj.onMouseDownCB = onMouseDownObjectRoutine;

		// The ad board, store sign, door switch and drawing board get no plain-click handler. They
		// respond only to a long press or a right-click.
		myObj = adBoard.GetComponent<MyObject>();
		myObj.setDetectClickingMethod(true);
		myObj.onLongPressCB = new MyObject.OnLongPressedDelegate(onClickAdPanel);
		myObj.onRightClickCB = new MyObject.OnRightClickDelegate(onClickAdPanel);
		myObj.onMouseDownCB = onMouseDownObjectRoutine;

		myObj = storeSign.GetComponent<MyObject>();
		myObj.setDetectClickingMethod(true);
		myObj.onLongPressCB = new MyObject.OnLongPressedDelegate(onClickSign);
		myObj.onRightClickCB = new MyObject.OnRightClickDelegate(onClickSign);
		myObj.onMouseDownCB = onMouseDownObjectRoutine;

		myObj = doorSwitch.GetComponent<MyObject>();
		myObj.setDetectClickingMethod(true);
		myObj.onLongPressCB = new MyObject.OnLongPressedDelegate(onClickDoorSwitch);
		myObj.onRightClickCB = new MyObject.OnRightClickDelegate(onClickDoorSwitch);
		myObj.onMouseDownCB = onMouseDownObjectRoutine;

		myObj = drawingBoard.GetComponent<MyObject>();
		myObj.setDetectClickingMethod(true);
		myObj.onLongPressCB = new MyObject.OnLongPressedDelegate(onClickDrawingBoard);
		myObj.onRightClickCB = new MyObject.OnRightClickDelegate(onClickDrawingBoard);
		myObj.onMouseDownCB = onMouseDownObjectRoutine;

		updateDrawingBoard();

		// Two extra-land panels are looked up by name, "Panel 1" and "Panel 2". Only the board
		// child is checked for null; a panel itself must exist.
		for(int i=0;i<2;i++)
		{
			Transform panelTransform = wildLandPanel.transform.Find(("Panel "+(i+1)));
			Transform t = panelTransform.transform.Find ("board");
			if (t != null)
			{
				myObj = t.GetComponent<MyObject> ();
				myObj.onClickCB = onClickLandSaleBoard;
				myObj.onMouseDownCB = onMouseDownObjectRoutine;
				myObj.initSortingOrder(0);
			}

		}

		// Children named with "Hay" get sorting order -30 and the hay handler. Those named with
		// "Carriage" get order 0 and the carriage handler. Any other child gets order 0 and no
		// handlers.
		foreach(Transform tr in carriagePanel.transform)
		{
			myObj = tr.GetComponent<MyObject>();
			int so = 0;
			if(tr.name.StartsWith("Hay")){
				so = -Mathf.RoundToInt (30);
				myObj.setDetectClickingMethod(true);
				myObj.onLongPressCB = onClickHay;
				myObj.onRightClickCB = onClickHay;
			} else if(tr.name.StartsWith("Carriage")){
				myObj.setDetectClickingMethod(true);
				myObj.onLongPressCB = onClickCarriage;
				myObj.onRightClickCB = onClickCarriage;
			}
			myObj.initSortingOrder(so);
		}
			
		updateDoorPos (false);
	}

	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();

		playerInfoPanel.gameObject.SetActive(true);

		// The tick counters restart here, and everything below depends on Awake having already
		// bound the makers and dialogs.
		timeElapsed = 0;
		tickCount = 0;

		// Grid storage is allocated before any sprite is created, since creating sprites may
		// consult the grid.
		gridMatrix = new string[35, 18];
		gridDecMatrix = new int[35,18];
		gridTextMatrix = new GameObject[35, 18];

		// The player, employees and monsters are created first, then the maker displays, reviews
		// and stored objects. The toolbar and decoration effects are set up last.
		initPlayer();
		initEmployees();
		initMonsters();
		updateWeaponMakerDisplay();
		updateArmorMakerDisplay();
		updatePotionMakerDisplay();
		showReviewScores();
		showEquipments();
		showGarbages();
		showLostItems();
		showLostGolds();
		showLostMaterials();
		initTooblar();
		initDecorationEffects(true);

		SoundManager.playBGM_Main();

		// If the basic tutorial is unfinished, the game is paused and masked and the tutorial mode
		// is shown. If only the advanced tutorial is unfinished, the map and arena buttons are
		// deactivated outright. In that case tutorial step 100 is started, with 1.0 passed as the
		// delay argument, when materials are short.
		if (!Tutorial.isFinishedBasic ()) {
			pause ();
			showMask ();
			displayTutorialMode ();
		} else if (!Tutorial.isFinishedAdvance ()) {
			btnMapArea.SetActive (false);
			btnArenaArea.SetActive (false);

			if (!isMaterialsEnough ()) {
				tutorial.start(100,1.0f);
			}
		}

		// initRoutine runs only after every object above exists.
		initRoutine ();
	}

	/// <summary>
	/// Does nothing when there is no target tutorial panel. Otherwise it swaps the crystal-ball
	/// text and the comment text to their PC string IDs on Steam.
	/// </summary>
	private void initTutorialPanel() {
		GameObject tutorialPanel = getTargetTutorialPanel ();
		if (tutorialPanel != null)
		{
			Transform crystalBall = tutorialPanel.transform.Find ("Crystal Ball");
			Transform textTrans = crystalBall.transform.Find ("Text");
			string strID = GameManager.isPlatformSteam () ? "S_TUTORIAL_SHOP_SCENE_CRYSTAL_BALL_PC" : "S_TUTORIAL_SHOP_SCENE_CRYSTAL_BALL";
			MyUtils.changeText (textTrans, strID);

			Transform comment = tutorialPanel.transform.Find ("--------Comment--------");
			textTrans = comment.transform.Find ("Text");
			strID = GameManager.isPlatformSteam () ? "S_TUTORIAL_SHOP_SCENE_COMMENT_PC" : "S_TUTORIAL_SHOP_SCENE_COMMENT";
			MyUtils.changeText (textTrans, strID);
		}
	}

	/// <summary>
	/// The dialog is 600 by 420, or 600 by 440 on tablet resolutions. It is then moved to the item
	/// info dialog's sibling index.
	/// </summary>
	private void initEquippedItemInfoDialog()
	{
		float height = 420f;
		if (GameManager.isResolutionForTablet ()) {
			height = 440f;
		}

		equippedItemInfoDlg.SetSize (new Vector2 (600, height));

		int siblingIndex = itemInfoDlg.transform.GetSiblingIndex();
		equippedItemInfoDlg.transform.SetSiblingIndex(siblingIndex);
	}

	/// <summary>
	/// All old blocks are removed and the column is refilled with jobs, then pioneers, then at most
	/// one quiz block. guiIndex keeps counting across groups so the blocks stack without gaps,
	/// while dataIndex starts again at zero for each list. For example, two jobs, one pioneer and a
	/// quiz give jobs at positions 0 and 1 with data 0 and 1, the pioneer at position 2 with data
	/// 0, and the quiz at position 3.
	/// </summary>
	public void updateEventArea()
	{
		MyUtils.removeAllChildren(eventArea);

		int guiIndex = 0;
		int dataIndex = 0;
		List<Job> aJobs = GameData.instance.getAccpetedJobs ();
		if (aJobs != null)
		{
			dataIndex = 0;
			foreach (var j in aJobs)
			{
				createJobBlock(guiIndex++, dataIndex);
				dataIndex++;
			}
		}

		List<Pioneer> pioneers = GameData.instance.pioneers;
		dataIndex = 0;
		foreach (var p in pioneers) {
			createPioneerBlock(p, guiIndex++, dataIndex++);
		}
				
		if (GameData.instance.checkQuiz()) {
			createQuizBlock (guiIndex++);
		}
	}
	/// <summary>
	/// The prefab is loaded on every call. If it is missing, no block is made, but the caller has
	/// already used up posIndex, which leaves an empty slot in the column.
	/// </summary>
	private void createJobBlock(int posIndex, int dataIndex)
	{
		Vector2 size = MyUtils.getBoundarySize(eventArea);

		GameObject prefab = Resources.Load("Prefabs/Job Block", typeof(GameObject)) as GameObject;
		if (prefab != null)
		{
			GameObject slot = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			slot.transform.SetParent(eventArea.transform);
			slot.SetSize(new Vector2(displayButtonWH, displayButtonWH));
			float y = -(posIndex+1) * (displayButtonWH+BUTTON_PADDING);
			slot.transform.localPosition = new Vector2(0,y);
			MyUtils.addButtonFunc(slot, onClickJobBlock);

			// The shine is applied only when the prefab has an "Image" child.
			Transform imgTransform = slot.transform.Find ("Image");
			if(imgTransform != null){
				MyUtils.shineObject (imgTransform.gameObject, 0.01f, 3f);
			}

			// The block stores its index in the accepted-job list, and onClickJobBlock reads it
			// back from here.
			MyCustValue myCustVal = slot.GetComponent<MyCustValue> ();
			myCustVal.num1 = dataIndex;
		}
	}

	private void createPioneerBlock(Pioneer p, int posIndex, int dataIndex)
	{
		Vector2 size = MyUtils.getBoundarySize(eventArea);

		GameObject prefab = Resources.Load("Prefabs/Pioneer Block", typeof(GameObject)) as GameObject;
		if (prefab != null)
		{
			GameObject slot = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			slot.transform.SetParent(eventArea.transform);
			slot.SetSize(new Vector2(displayButtonWH, displayButtonWH));
			float y = -(posIndex+1) * (displayButtonWH+BUTTON_PADDING);
			slot.transform.localPosition = new Vector2(0,y);
			MyUtils.addButtonFunc(slot, onClickPioneerBlock);

			MyCustValue myCustVal = slot.GetComponent<MyCustValue> ();
			myCustVal.num1 = dataIndex;

			// The block is filled in at once, so it shows the pioneer's remaining time without
			// waiting for a refresh.
			updatePioneerBlock (slot, p.getActualRemainTime ());
		}
	}

	private void createQuizBlock(int posIndex)
	{
		Vector2 size = MyUtils.getBoundarySize(eventArea);

		GameObject prefab = Resources.Load("Prefabs/Quiz Block", typeof(GameObject)) as GameObject;
		if (prefab != null)
		{
			GameObject slot = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			slot.transform.SetParent(eventArea.transform);
			slot.SetSize(new Vector2(displayButtonWH, displayButtonWH));
			float y = -(posIndex+1) * (displayButtonWH+BUTTON_PADDING);
			slot.transform.localPosition = new Vector2(0,y);
			MyUtils.addButtonFunc(slot, onClickQuizBlock);
		}
	}
	/// <summary>
	/// Refreshes the time labels in place without rebuilding. Blocks are matched to pioneers by
	/// name prefix in child order, which assumes updateEventArea created them in list order. Any
	/// extra pioneer block beyond the list's count is skipped.
	/// </summary>
	private void updateAllPioneerBlocks() {
		List<Pioneer> pioneers = GameData.instance.pioneers;
		int cnt = 0;
		foreach(Transform tr in eventArea.transform) {
			if(tr.name.StartsWith("Pioneer Block") && cnt < pioneers.Count) {
				Pioneer p = pioneers [cnt];
				updatePioneerBlock (tr.gameObject, p.getActualRemainTime ());
				cnt++;
			}
		}
	}

	/// <summary>
	/// Labels with a positive remaining time show a duration, and zero or negative shows the
	/// returned text in orange.
	/// </summary>
	private void updatePioneerBlock(GameObject block, int remainTime) {
		GameObject lblTime = block.transform.Find ("Time").gameObject;
		if (remainTime > 0) {
			string str = null;
			if (GameManager.isPlatformSteam ()) {
				// On Steam the time is cut down to whole hours above 3600 seconds, and to whole
				// minutes otherwise. 7199 shows "1h", exactly 3600 shows "60m", and 59 shows "0m".
				if (remainTime > 3600) {
					int h = remainTime / 3600;
					str = h + "h";
				} else {
					int m = remainTime / 60;
					str = m + "m";
				}
			} else {
				str = MyUtils.getTimeStringShort (remainTime, false);
			}
			MyUtils.changeText (lblTime, str);
		} else {
			string strID = MyUtils.getString ("S_HAS_RETURNED");
			MyUtils.changeText (lblTime, strID);
			MyUtils.setColor (lblTime, MyColor.orange);
		}
	}

	public void onClickJobBlock()
	{
		SoundManager.play("beep");

		// The clicked block is found through the selected GUI object, and its num1 indexes the
		// accepted jobs.
		GameObject go = MyUtils.getSelectedGUI();
		MyCustValue myCustVal = go.GetComponent<MyCustValue> ();
		int dataIndex = myCustVal.num1;

		List<Job> aJobs = GameData.instance.getAccpetedJobs ();
		// Only the upper bound is checked, so the index must still match the list as it was when
		// the column was built.
		if(aJobs != null && dataIndex < aJobs.Count)
		{
			Job selectedJob = aJobs [dataIndex] ;
			if (selectedJob != null) {
				jobInfoDlg.show (selectedJob);
			} else {
				logWarning ("job is null!");
			}
		}
		else
		{
			logWarning("job list is null or index exceeds the maximum number.");
		}
	}
	public void onClickPioneerBlock()
	{
		SoundManager.play("beep");

		GameObject go = MyUtils.getSelectedGUI();
		MyCustValue myCustVal = go.GetComponent<MyCustValue> ();
		int dataIndex = myCustVal.num1;

		Pioneer p = null;
		List<Pioneer> pioneers = GameData.instance.pioneers;
		// An index past the end only logs a warning, and p stays null so nothing else happens.
		if (dataIndex < pioneers.Count) {
			p = pioneers [dataIndex] ;
		} else {
			logWarning ("pioneer index value wrong: " + dataIndex);
		}

		if (p != null) {
			int time = p.getActualRemainTime ();
			// A pioneer whose time has run out is finished, its result is shown, and it is
			// removed. The column and carriages are then rebuilt so the block and carriage
			// disappear.
			if (time <= 0) {
				p.finish (true);
				showTravelResult ();
				GameData.instance.pioneers.Remove (p);
				updateEventArea ();
				initCarriages();
			} else {
				// A pioneer still under way is cancelled only after confirmation. The lambda
				// captures p itself, so the object removed is the one that was clicked, not
				// whatever sits at that index later.
				confirm ("S_CONFIRM_CANCEL_PIONEER", 
					() => {
						p.cancel ();
						GameData.instance.pioneers.Remove (p);
						updateEventArea ();
						initCarriages();
						SoundManager.play("carriage");
					});

			}
		}
	}
	public void onClickQuizBlock()
	{
		SoundManager.play("beep");
		// The quiz trigger time is reset after the quiz is shown. The column is then rebuilt so
		// the quiz block follows checkQuiz's new answer.
		showQuiz (false);
		GameData.instance.resetLastTriggerQuizTime ();
		updateEventArea ();
	}

	/// <summary>
	/// Returns false and does nothing when TempData holds no travel result. Otherwise it animates,
	/// shows the dialog and clears the travel data, so a second call returns false.
	/// </summary>
	private bool showTravelResult() {
		Dictionary<ItemMaterial.Type, int> res = TempData.instance.travelResult;
		float factor = TempData.instance.travelResultFactor;

		if (res != null) {
			float duration = 0;

			foreach (var pair in res) {
				ItemMaterial.Type mType = pair.Key;
				int getAmount = pair.Value;

				// Each material flies as about one icon per 20 units, capped at 10. An amount of
				// 90 gives 4.5, which Mathf.RoundToInt rounds to the even 4, and 300 gives 15,
				// which is capped to 10.
				int count = Mathf.RoundToInt (getAmount/20f);
				if (count < 0) {
					count = 1;
				} else if (count > 10) {
					count = 10;
				}

				// The animations are staggered by 0.1 s per material type. With three types they
				// start at 0, 0.1 and 0.2 s.
				MyUtils.delayProcess(duration, () => {
					playFlyingMaterialAnimation(mType, count);
				});

				duration += 0.1f;
			}

			travelResultDlg.show (factor, res);
			travelResultDlg.autoHideDuration = 10;  // must be large enough to read and calculate
			SoundManager.play("carriage");

			// The result data is cleared after the dialog has been given it, so the dialog
			// receives the values before they are reset.
			TempData.instance.travelResultCount = 0;
			TempData.instance.travelResultFactor = 0;
			TempData.instance.travelResult = null;
			TempData.instance.finishedTravelCompanions = null;
			TempData.instance.clearKillCountDic ();
			TempData.instance.clearEarnedExpDic ();

			return true;
		}

		return false;
	}

	/// <summary>
	/// The main camera is found by its object name. Each resolution class gets its own horizontal
	/// scroll range: PC from -11.65 to 6.15, with the camera started at x -2.75; tablet from -9.31
	/// to 3.73; and mobile from -8.4 to 2.82. Any other resolution keeps the component's existing
	/// limits.
	/// </summary>
	private void initCamera() {
		GameObject mainCam = GameObject.Find ("MainCamera").gameObject;
		if (GameManager.isResolutionForPC ()) {
			Vector3 camPos = mainCam.transform.position;
			camPos.x = -2.75f;
			mainCam.transform.position = camPos;

			SmoothCamera2D sc = mainCam.GetComponent<SmoothCamera2D> ();
			sc.minX = -11.65f;
			sc.maxX = 6.15f;
		} else if (GameManager.isResolutionForTablet ()) {
			SmoothCamera2D sc = mainCam.GetComponent<SmoothCamera2D> ();
			sc.minX = -9.31f;
			sc.maxX = 3.73f;
		} else if (GameManager.isResolutionForMobile () || GameManager.isResolutionForMobileX ()) {
			SmoothCamera2D sc = mainCam.GetComponent<SmoothCamera2D> ();
			sc.minX = -8.4f;
			sc.maxX = 2.82f;
		}
	}
}
