/*
 * Runs the world map: on wake it gives every land sprite under the map one shared Land record per
 * index, reapplies saved unlocks, and places quest icons, pioneer carriages and unkilled bosses.
 * On start it moves the camera to the saved center, trimmed to the map bounds. Each frame,
 * keyboard axes, a single-touch drag or a held right button produce a translation that OnDragging
 * trims through checkBoundary before moving the main camera. The zoom setting drives the scale of
 * this object and of the monster and object layers, and initBoundary is recomputed after each
 * scale change. Touching a land opens the land info dialog or, when companions are waiting to
 * travel, confirms a paid pioneer trip.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MapScene : MyScene {
	/// <summary>
	/// Static handle to the scene; the first MapScene to wake claims it.
	/// </summary>
	public static MapScene instance = null;
	private const bool TESTING_SHOW_INDEX = false;
	/// <summary>
	/// Settings key whose value 1 means zoomed in; any other value means the normal scale (see
	/// updateMapSpriteScale).
	/// </summary>
	private const string SETTING_ZOOM_IN_KEY = "map_scene_zoom_in";
	private const float ZOOM_IN_SCALE = 1.5f;
	/// <summary>
	/// On PC resolutions the normal scale is 1.2 instead of 1.0, and the zoomed scale is 1.8
	/// instead of 1.5.
	/// </summary>
	private const float PC_SCALE = 1.2f;
	private const float PC_ZOOM_IN_SCALE = 1.8f;
	/// <summary>
	/// Colors placed inside the rich-text color tag around the stamina number, chosen by
	/// resolution.
	/// </summary>
	private const string STAMINA_VALUE_COLOR = "#2ff";
	private const string STAMINA_VALUE_COLOR_PC = "#18f";

	public GameObject map;
	public LandInfoDialog landInfoDlg;
	public CompanionListDialog companionListDlg;
	public GameObject btnBack, btnZoomInOut, bottomPanel;
	public GameObject lblStamina;

	/// <summary>
	/// startTouchPos is the world point where the current touch began; lastClickPos is the mouse
	/// screen position from the previous frame of a right-button drag.
	/// </summary>
	private Vector2 startTouchPos, lastTouchPos, lastClickPos;
	/// <summary>
	/// Edges that the camera view must stay inside, set by initBoundary and read by checkBoundary
	/// and the percent conversions.
	/// </summary>
	private float leftBoundary, rightBoundary, bottomBoundary, topBoundary;
	/// <summary>
	/// True while input is moving the map. Keyboard and touch rely on resetDraggingFlag to clear it
	/// 0.1 seconds after their last movement, while releasing the right button clears it at once.
	/// </summary>
	private bool bDragging = false;
	private bool bClicking = false;
	/// <summary>
	/// Set in Start when companions are waiting to travel; it switches didTouchLand from opening
	/// dialogs to choosing a pioneer destination.
	/// </summary>
	private bool bForTravel = false;
	/// <summary>
	/// Last stamina value shown. It starts at 0, so a nonzero stored value is drawn on the first
	/// update, while a stored 0 leaves the label as it is.
	/// </summary>
	private int stamina = 0;

	/// <summary>
	/// Pending coroutine that clears bDragging, kept so that each new movement can stop the old
	/// timer before starting a fresh one.
	/// </summary>
	IEnumerator resetFlagCoroutine = null;
	/// <summary>
	/// One Land per land index, shared by every LandSprite with that index.
	/// </summary>
	Dictionary<int, Land> landDic;
	/// <summary>
	/// Display-only quest icon objects, tracked so doTest2 can destroy them.
	/// </summary>
	List<GameObject> questSprites;
	/// <summary>
	/// Land picked for travel in didTouchLand, read later by confirmedChooseLandForTravel.
	/// </summary>
	LandSprite selectedLand = null;

	// Awake is called before Start
	protected override void Awake() {
		base.Awake();

		if (instance == null) {
			instance = this;	
		} else if (instance != this) {
			Destroy(gameObject);
		}

		showPlayerInfo(true);
		// Scale is set before initBoundary reads the map's size and position, the same order
		// doSwitchZoomInOut uses.
		updateMapSpriteScale();
		updateZoomInOutButton();
		initBoundary();

		// keep the land data in memory
		landDic = new Dictionary<int, Land>();
		if (map != null) {
			// Several child sprites may share one index: the first one seen creates the Land
			// through Land.getInstance and later ones reuse it, so all parts of a land point at
			// the same data object.
			foreach (Transform tfLand in map.transform) {
				LandSprite landSprite = tfLand.GetComponent<LandSprite>();
				if (landDic.ContainsKey(landSprite.index)) {
					landSprite.dataobj = landDic[landSprite.index];
				} else {
					Land landData = Land.getInstance(landSprite.index);
					landSprite.dataobj = landData;
					landDic.Add(landSprite.index, landData);
				}
			}
		}

		// check unlocked lands
		List<int> list = GameData.instance.getUnlockedLandIndexs();
		// Reapplies each saved unlock, which also places the boss of any unlocked land whose boss
		// is not yet killed.
		foreach (int index in list) {
			unlockLand(index);
		}

		// initial quest icons
		questSprites = new List<GameObject>();

		// Quests and their icons only appear once every tutorial step is finished.
		if (Tutorial.isFinishedAll()) {
			List<Quest> quests = GameData.instance.getQuests();
			foreach (Quest quest in quests) {
				// A quest whose land index has no sprite on this map is skipped and stays unbound.
				List<LandSprite> mylist = getLandSpritesByIndex(quest.belongLandIndex);
				if (mylist.Count > 0) {
					LandSprite ls = mylist[0];
					Land land = ls.dataobj;

					// bind data together
					quest.belongLand = land;
					// Linking both directions lets getLandsWithoutQuest leave this land out when
					// random quests are picked.
					land.quest = quest;

					// create local quest sprite (not a really thing, just for display)
					createQuestSprite(ls, quest);
				}
			}

			// add new quest sprites if needed
			int newQuestCount = GameData.instance.getNewQuestCount();
			// Adds up to the stored count of new quests, stopping early once no free unlocked land
			// remains or GameData refuses another quest.
			for (int i = 0; i < newQuestCount; i++) {
				if (!createRandomQuest()) break;
			}
		}

		// create pioneers
		initPioneers();

		// setup dialog
		setupDialog(landInfoDlg);
		setupDialog(companionListDlg);
	}

	protected override void Start () {
		base.Start ();

		// set camera pos
		Vector2 pos = GameData.instance.getMapCenter();
		// The saved center is applied as an offset through Translate, after checkBoundary trims it
		// so that the view edges stay within the map bounds.
		pos = checkBoundary(pos);
		Camera.main.transform.Translate(pos);

		SoundManager.playBGM_Main();

		// check unlocked land and start animation
		int unlockedLandIndex = GameData.instance.unlockedLandIndex;
		// A pending unlock (an index above 0 that is not yet in the unlocked list) plays its
		// animation after a delay; processUnlockLand then records it.
		if (unlockedLandIndex > 0 && !GameData.instance.isUnlockedLandIndex(unlockedLandIndex)) {
			StartCoroutine(processUnlockLand());
		}

		// check game stamina
		GameData.instance.checkStamina();
		// The first stamina display is drawn without the text animation.
		updateStamina(false);

		// boss
		showBosses();

		// growl tips
		if ( TempData.instance.travelCompanions != null && TempData.instance.travelCompanions.Count > 0 ) {
			// Companions set aside before entering this scene mean this visit is for picking a
			// travel destination, and a growl prompts the player.
			bForTravel = true;
			growl("S_GROWL_TRAVEL_CHOOSE_TERRITORY", -1);
		}


		if (!Tutorial.isFinishedAdvance()) {
			displayTutorialMode();
		}
	}

	protected override void detectKeyCode() {
		base.detectKeyCode();
	}

	protected override void initByResolution() {
		base.initByResolution();

		// 80 is the base toolbar height. On PC it becomes the general toolbar height and scale
		// becomes its ratio to 80; a 120 toolbar, for example, gives 1.5, which later widens the
		// back button's shake.
		float toolbarHeight = 80;
		float scale = 1.0f;

		if ( GameManager.isResolutionForPC() ) {
			Vector2 screenSize = MyUtils.getScreenSize();
			toolbarHeight = GameManager.getGeneralToolbarHeight();

			RectTransform rt = bottomPanel.GetComponent<RectTransform>();
			// On PC the bottom panel is anchored along the top edge with a top-left pivot and
			// moved to the screen top, so it serves as a top toolbar.
			rt.anchorMin = new Vector2(0, 1);
			rt.anchorMax = new Vector2(1, 1);
			rt.pivot = new Vector2(0, 1);
			bottomPanel.transform.position = new Vector2(0, screenSize.y);

			MyUtils.setRTLeftRight(bottomPanel, screenSize.x / 2.0f, 0);
			float sizeX = MyUtils.getBoundarySize(bottomPanel).x;
			Sprite spBottomPanel = MyUtils.getSpriteFromSheet("bg_toolbar", "ui_atlas");
			MyUtils.changeSprite(bottomPanel, spBottomPanel);
			MyUtils.setColor(bottomPanel, MyColor.white);

			// hide top bar
			Transform tfTopbar = bottomPanel.transform.Find("top bar");
			if (tfTopbar != null) {
				tfTopbar.gameObject.SetActive(false);
			}

			RectTransformExtensions.SetHeight(bottomPanel, toolbarHeight);

			// zoom in/out button
			Vector2 buttonSize = MyUtils.getBoundarySize(btnZoomInOut);
			Vector3 pos = btnZoomInOut.transform.position;
			// The zoom button is placed 10 units below the toolbar.
			pos.y = screenSize.y - toolbarHeight - 10;
			btnZoomInOut.transform.position = pos;

			scale = toolbarHeight / 80.0f;
		}

		float size = GameManager.getGeneralButtonSize();
		Vector2 buttonSize2 = new Vector2(size, size);
		Transform tf = btnZoomInOut.transform.Find("Image");
		RectTransformExtensions.SetSize(tf, buttonSize2);
		// The zoom button's frame is 10 units larger than its image on each axis.
		RectTransformExtensions.SetSize(btnZoomInOut, new Vector2(size + 10, size + 10));

		// The back button is a square as tall as the toolbar and centered half a toolbar in from
		// the bottom-left corner. Its image keeps the full height but only 75% of the width.
		RectTransformExtensions.SetSize(btnBack, new Vector2(toolbarHeight, toolbarHeight));
		btnBack.transform.position = new Vector2(toolbarHeight/2, toolbarHeight/2);
		tf = btnBack.transform.Find("Image");
		RectTransformExtensions.SetSize(tf, new Vector2(toolbarHeight * 0.75f, toolbarHeight));

		MyShaker shaker = tf.GetComponent<MyShaker>();
		// The shake distance is multiplied by the toolbar ratio, so the shake grows with the
		// toolbar.
		shaker.distance *= scale;
	}

	/**
	 * create carriage and monster sprites of the pioneers, Prefabs/Carriage is the template
	 **/
	private void initPioneers() {
		// Each stored pioneer gets a carriage and monster sprites on the first sprite of its land.
		// The land is linked back to the pioneer so didTouchLand can reject it as a travel target.
		List<Pioneer> pioneers = GameData.instance.pioneers;
		foreach (Pioneer pioneer in pioneers) {
			List<LandSprite> list = getLandSpritesByIndex(pioneer.landIndex);
			LandSprite ls = list[0];
			Land land = ls.dataobj;
			land.pioneer = pioneer;

			GameObject pioneerPrefab = Resources.Load("Prefabs/Carriage", typeof(GameObject)) as GameObject;
			if (pioneerPrefab != null) {
				GameObject instance = Instantiate(pioneerPrefab);
				MyUtils.changeAnimator(instance, "carriage-anim");
				instance.transform.SetParent(objectLayer);
				// The negative x scale mirrors the carriage, and sorting order 30001 keeps it just
				// under the monsters at 30002.
				instance.transform.localScale = new Vector2(-0.3f, 0.3f);
				instance.transform.position = ls.transform.position;
				MyUtils.setSortingOrder(instance, 30001);
			}

			List<Monster> monsters = pioneer.getMonsters();
			int index = 0;
			foreach (Monster m in monsters) {
				// Monsters line up in 0.25 steps half a unit below the land: index 0 sits at
				// -0.35, 1 at -0.1, 2 at 0.15 and 3 at 0.4.
				float offsetX = (index - 2) * 0.25f + 0.15f;
				Vector2 offset = new Vector2(offsetX, -0.5f);
				createMonsterSprite(m, ls, offset, 0.3f);
				index++;
			}
		}
	}

	/// <summary>
	/// Builds a display-only monster from the Monster prefab, named after its type, on the monster
	/// layer at the land's world position plus offset. It uses a uniform scale (0.5 by default) and
	/// the idle animation, and creates nothing when the prefab is not found.
	/// </summary>
	private void createMonsterSprite(Monster m, LandSprite ls, Vector2 offset, float scale = 0.5f) {
		GameObject cirPrefab = Resources.Load("Prefabs/Monster", typeof(GameObject)) as GameObject;
		if (cirPrefab != null) {
			GameObject instance = Instantiate(cirPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			instance.name = m.type.ToString();
			MonsterSprite ms = instance.GetComponent<MonsterSprite>();
			ms.bOnlyForDisplay = true;
			ms.initWithData(m);
			ms.setSortingOrder(30002);

			Vector3 size = ls.transform.localScale;
			instance.transform.SetParent(monsterLayer);
			instance.transform.localScale = new Vector2(scale, scale);
			instance.transform.position = ls.transform.position + (Vector3)offset;

			// monster is alive, idle animiation
			ms.idle();
		}
	}

	public void updateStamina(bool bAnimate = true) {
		// Steam builds hide the stamina label. Elsewhere the label is rewritten only when
		// GameData's value differs from the last one shown.
		if (!GameManager.isPlatformSteam()) {
			int tempStamina = GameData.instance.stamina;
			if (tempStamina != stamina) {
				stamina = tempStamina;
				// Format slot 0 is the value and slot 1 the color; stamina 7 on PC, for example,
				// renders 7 inside a #18f color tag after the localized label.
				string str = MyUtils.getString("S_STAMINA") + ": <color='{1}'>{0}</color>";
				string color = GameManager.isResolutionForPC() ? STAMINA_VALUE_COLOR_PC : STAMINA_VALUE_COLOR;
				str = string.Format(str, tempStamina, color);
				MyUtils.changeText(lblStamina, str);
				if (bAnimate) {
					MyUtils.animateText(lblStamina);
				}
				lblStamina.SetActive(true);
			}
		} else {
			lblStamina.SetActive(false);
		}
	}

	/// <summary>
	/// Edges are the map's center plus or minus half its size. The top edge is raised by the
	/// toolbar height times the pixel ratio, and on non-PC resolutions the bottom edge is lowered
	/// by the same amount, so the view can scroll past the map under the toolbars.
	/// </summary>
	private void initBoundary() {
		Vector2 size = MyUtils.getBoundarySize(map);
		Vector3 pos = map.transform.position;

		float toolbarHeight = GameManager.getGeneralToolbarHeight();
		toolbarHeight *= MyUtils.getPixelRatio();

		leftBoundary = pos.x - size.x / 2;
		rightBoundary = pos.x + size.x / 2;
		bottomBoundary = pos.y - size.y / 2 - ( GameManager.isResolutionForPC() ? 0 : toolbarHeight ); // fit dev resolution for mobile
		topBoundary = pos.y + size.y / 2 + toolbarHeight;
	}

	/// <summary>
	/// Takes a proposed camera translation, not a position. It adds the translation to the current
	/// view center and, if the view would cross an edge, shrinks the move by the overshoot.
	/// Example: with a left edge of -10, a view half-width of 4, a center of 0 and a move of -7,
	/// the view's left side would reach -11, so 1 is added and the move becomes -6. If both edges
	/// on an axis are crossed, only the left or bottom one is corrected.
	/// </summary>
	private Vector2 checkBoundary(Vector2 pos) {
		Bounds camBounds = MyUtils.getCameraBounds();
		Vector2 cameraRealPos = (Vector2)camBounds.center + pos;
		if (cameraRealPos.x - camBounds.extents.x < leftBoundary) {
			float diff = leftBoundary - (cameraRealPos.x - camBounds.extents.x);
			pos.x += diff;
		} else if (cameraRealPos.x + camBounds.extents.x > rightBoundary){
			float diff = (cameraRealPos.x + camBounds.extents.x) - rightBoundary;
			pos.x -= diff;
		}

		if (cameraRealPos.y - camBounds.extents.y < bottomBoundary) {
			float diff = bottomBoundary - (cameraRealPos.y - camBounds.extents.y);
			pos.y += diff;
		} else if (cameraRealPos.y + camBounds.extents.y > topBoundary) {
			float diff = (cameraRealPos.y + camBounds.extents.y) - topBoundary;
			pos.y -= diff;
		}

		return pos;
	}

	/// <summary>
	/// Converts the camera position into a 0-to-1 fraction of how far the view's lower-left corner
	/// has travelled across the scrollable range (the bounds span minus the view size). A view at
	/// the left edge gives 0 and one touching the right edge gives 1; doSwitchZoomInOut reads this
	/// before rescaling.
	/// </summary>
	private Vector2 getCameraPosPercent() {
		Vector2 mapSize = MyUtils.getBoundarySize(map);
		Vector3 camSize = MyUtils.getCameraBounds().size;
		Vector3 camPos = Camera.main.transform.position;

		float percentX = (camPos.x - camSize.x / 2 - leftBoundary) / (rightBoundary - leftBoundary - camSize.x);
		float percentY = (camPos.y - camSize.y / 2 - bottomBoundary) / (topBoundary - bottomBoundary - camSize.y);
		return new Vector2(percentX, percentY);
	}

	/// <summary>
	/// Inverse of getCameraPosPercent against the current boundaries. Example: left -10, right 10,
	/// view width 8 and x fraction 0.5 give -10 + 0.5 * 12 + 4 = 0. Z is fixed at -10.
	/// </summary>
	private void updateCameraPos(Vector2 percentVect) {
		Vector2 mapSize = MyUtils.getBoundarySize(map);
		Vector3 mapPos = map.transform.position;
		Vector3 camSize = MyUtils.getCameraBounds().size;

		float percentX = percentVect.x, percentY = percentVect.y;
		float x = leftBoundary + percentX * (rightBoundary - leftBoundary - camSize.x) + camSize.x / 2;
		float y = bottomBoundary + percentY * (topBoundary - bottomBoundary - camSize.y ) + camSize.y / 2;
		Camera.main.transform.position = new Vector3(x, y, -10);
	}

	private void updateMapSpriteScale() {
		int value = GameData.instance.getSettingVal(SETTING_ZOOM_IN_KEY);
		float pcScale = 1.0f, zoomInScale = 1.0f;
		if (GameManager.isResolutionForPC()) {
			pcScale = PC_SCALE;
			zoomInScale = PC_ZOOM_IN_SCALE;
		} else {
			zoomInScale = ZOOM_IN_SCALE;
		}
		// A setting value of 1 chooses the zoom scale; anything else chooses the base scale (1.0
		// on mobile, 1.2 on PC). The monster and object layers get the same scale as this object
		// so they scale together.
		float scale = (value == 1 ? zoomInScale : pcScale);
		transform.localScale = new Vector2(scale, scale);
		monsterLayer.localScale = new Vector2(scale, scale);
		objectLayer.localScale = new Vector2(scale, scale);
	}

	private void updateZoomInOutButton() {
		int value = GameData.instance.getSettingVal(SETTING_ZOOM_IN_KEY);
		// The icon shows the action a press would take: zoom out while zoomed in, zoom in
		// otherwise.
		string spriteKey = (value == 1 ? "btn_zoom_out" : "btn_zoom_in");
		Transform tfImg = btnZoomInOut.transform.Find("Image");
		MyUtils.changeSprite(tfImg, MyUtils.getSpriteFromSheet(spriteKey));
	}

	private void displayTutorialMode() {
        bTutorialEnabled = true;
		testingPanel.gameObject.SetActive(false);
		tutorial.start(104);
	}

	// Update is called once per frame
	protected override void Update() {
		base.Update();

		Vector2 translation = Vector2.zero;
		// Raw axes are cast to int, so each is -1, 0 or 1, and the camera moves 10 units per
		// second along each pressed axis.
		int axisH = (int)Input.GetAxisRaw( "Horizontal" ), axisV = (int)Input.GetAxisRaw( "Vertical" );
		if (axisH != 0 || axisV != 0) {
			float speed = 10;
			translation = new Vector2(axisH * Time.deltaTime * speed, axisV * Time.deltaTime * speed);
			// Keyboard and touch have no release handling here, so the timer clears bDragging 0.1
			// seconds after the last movement. Restarting it on every moving frame keeps the flag
			// set while input continues.
			bDragging = true;
			if (resetFlagCoroutine != null) {
				StopCoroutine(resetFlagCoroutine);
			}
			resetFlagCoroutine = resetDraggingFlag();
			StartCoroutine(resetFlagCoroutine);
		}

		// touch controlled
		if (Input.touchCount == 1) {
			Touch touch = Input.GetTouch(0);
			if (touch.phase == TouchPhase.Began) {
				startTouchPos = getTouchPos();
			}

			if (touch.phase == TouchPhase.Moved) {
				lastTouchPos = getTouchPos();
				Vector2 diff = lastTouchPos - startTouchPos;
				// The camera moves opposite to the finger's world-space offset from where the
				// touch began.
				translation = new Vector2(-diff.x, -diff.y);
				bDragging = true;
				if (resetFlagCoroutine != null) {
					StopCoroutine(resetFlagCoroutine);
				}
				resetFlagCoroutine = resetDraggingFlag();
				StartCoroutine(resetFlagCoroutine);
			}
		}

		// Right Click
		if (Input.GetButtonDown("Fire2")) {
			// A held right button sets bClicking; each frame, the mouse's screen delta since the
			// previous frame, inverted and multiplied by the pixel ratio, becomes the move.
			lastClickPos = Input.mousePosition;
			bDragging = true;
			bClicking = true;
		} else if (Input.GetButtonUp("Fire2")) {
			bDragging = false;
			bClicking = false;
		}

		if (bClicking) {
			Vector2 clickPos = Input.mousePosition;
			Vector2 diff = clickPos - lastClickPos;
			translation = new Vector2(-diff.x, -diff.y) * MyUtils.getPixelRatio();
			lastClickPos = clickPos;
		}

		// Translation stays zero on frames with no movement, so a flag still set by the timer
		// moves nothing.
		if (bDragging) {
			OnDragging(translation);
		}
	}

	void OnDragging(Vector2 translation) {
		if (bDragging) {
			translation = checkBoundary(translation);
			Camera.main.transform.Translate(translation);
		}
	}
	
	protected override void OnApplicationPause(bool paused) {
		// Saves the camera's x and y as the map center, which Start applies on the next visit.
		if (paused) {
			Vector2 cameraCenter = Camera.main.transform.position;
			GameData.instance.setMapCenter(cameraCenter);
		}

		base.OnApplicationPause(paused);
	}

	public override void onExit() {
		// Same save as on pause, so leaving the scene also keeps the view.
		Vector2 cameraCenter = Camera.main.transform.position;
		GameData.instance.setMapCenter(cameraCenter);
		base.onExit();
	}

	/// <summary>
	/// Waits one second, then plays a short cast effect on each sprite of the pending land. It
	/// records the land as unlocked, clears the pending index so Start does not replay it, and
	/// unlocks the land's sprites.
	/// </summary>
	private IEnumerator processUnlockLand() {
		yield return new WaitForSeconds(1.0f);

		int index = GameData.instance.unlockedLandIndex;
		if (index > 0) {
			GameObject prefab = Resources.Load("Prefabs/anim_cast_magic_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null) {
				
				List<LandSprite> list = getLandSpritesByIndex(index);
				foreach (LandSprite ls in list) {
					GameObject instance = Instantiate(prefab);
					instance.transform.SetParent(map.transform);
			        instance.name = "cast magic animation";
			        float scale = 1.0f;
					instance.transform.localScale = new Vector2(scale, scale);
					Vector3 pos = ls.transform.localPosition;
					instance.transform.position = pos;

					// Each effect removes itself after 0.7 seconds.
					Destroy(instance, 0.7f);
				}
			}
	    	SoundManager.play("cast_magic");

			GameData.instance.addUnlockedLandIndex(index);
			GameData.instance.unlockedLandIndex = 0;
			unlockLand(index);

	        AnalyticsManager.OnUnlockTerritory(index, GameData.instance.getPlayerLevel());
		}
	}

	/// <summary>
	/// Scans only the map's direct children and returns every sprite with the index in child order,
	/// or an empty list when none match.
	/// </summary>
	public List<LandSprite> getLandSpritesByIndex(int index) {
		List<LandSprite> list = new List<LandSprite>();
		foreach (Transform tf in map.transform) {
			LandSprite ls = tf.GetComponent<LandSprite>();
			if (ls != null && ls.index == index) {
				list.Add(ls);
			}
		}
		return list;
	}

	public void unlockLand(int index) {
		// Unlocks every sprite of the index, then places the land's boss unless it is already
		// killed.
		List<LandSprite> list = getLandSpritesByIndex(index);
		foreach (LandSprite ls in list) {
			ls.unlock();
		}

		// boss
		Monster.Type bossType = GameManager.getBossTypeByIndex(index);
		bool bKilled = GameData.instance.isBossKilled(bossType);
		if (!bKilled) {
			showBossByLandIndex(index);
		}
	}

	/// <summary>
	/// Collects lands from the dictionary whose bLocked flag is false.
	/// </summary>
	private List<Land> getUnlockedLands() {
		List<Land> landList = new List<Land>();
		foreach (Land land in landDic.Values) {
			if (!land.bLocked) {
				landList.Add(land);
			}
		}
		return landList;
	}

	/// <summary>
	/// Unlocked lands with no quest attached are the candidates for createRandomQuest.
	/// </summary>
	private List<Land> getLandsWithoutQuest() {
		List<Land> landList = getUnlockedLands();
		List<Land> landWqList = new List<Land>();
		foreach (Land land in landList) {
			if (land.quest == null) {
				landWqList.Add(land);
			}
		}
		return landWqList;
	}

	/// <summary>
	/// Hiding cascades: closing land info also closes the companion list, and closing the companion
	/// list closes the monster info dialog.
	/// </summary>
	protected override void dialogWillHide(MyDialog dlg) {
		base.dialogWillHide(dlg);

		if (dlg.gameObject == landInfoDlg.gameObject) {
			if (companionListDlg.isVisible()) {
				companionListDlg.hide(false);
			}
		}

		if (dlg.gameObject == companionListDlg.gameObject) {
			if (monsterInfoDlg.isVisible()) {
				monsterInfoDlg.hide(false);
			}
		}
	}

	IEnumerator resetDraggingFlag() {
		yield return new WaitForSeconds(0.1f);
		bDragging = false;
	}

    public override void doBack() {
		// While a tutorial is showing, back is refused with a message. bLeaving blocks a second
		// scene change, and leaving drops any pending travel companions so the next map visit does
		// not start in travel mode.
		if (isShowingTutorial()) {
	        showDisableUIMsg();
			return;
		}

		if (!bLeaving) {
			bLeaving = true;
			TempData.instance.travelCompanions = null;
            SoundManager.play("beep");
			Singleton<GameManager>.Instance.changeScene("GameScene", false);
		}
    }

    public override List<MyDialog> getCurrVisibleDialogs() {
        List<MyDialog> dialogs = base.getCurrVisibleDialogs();
        // Adds this scene's own dialogs to the base list when they are visible.
        if (landInfoDlg != null && landInfoDlg.isVisible()) {
            dialogs.Add(landInfoDlg);
        }
        if (companionListDlg != null && companionListDlg.isVisible()) {
            dialogs.Add(companionListDlg);
        }
        return dialogs;
    }

    public bool isDraggingMap() {
        return bDragging;
    }

    public void showLandInfoDlgByQuest(Quest quest) {
        // quest.createLand may return null, in which case only a warning is logged and no dialog
        // opens.
        Land land = quest.createLand();
        if (land != null) {
            showLandInfoDlg(land);
        } else MyUtils.logWarning("there is no suitable land for adventeure!");
    }

    public void showLandInfoDlg(Land land) {
		bgMask.SetActive( true );
        landInfoDlg.show(land);
    }
    
	public void hideLandInfoDlg() {
        landInfoDlg.hide(MyDialog.AnimationMode.Unknown, true);
	}

	/// <summary>
	/// Sums the adventure costs of every companion except the first in the list: costs 5, 3 and 4
	/// give 7, and an empty or single-member list gives 0.
	/// </summary>
	public int calculateCompanionsCost(List<Monster> companions) {
		int totalCost = 0;
		int count = 0;
		foreach (Monster m in companions) {
			int cost = m.getAdventureCost();
			if (count > 0) {
				totalCost += cost;
			}
			count++;
		}

		return totalCost;
	}

    public void didPickCompanions(List<Monster> list, int payment) {
        landInfoDlg.didPickCompanions(list, payment);
	}

    public void showCompanionsDlg() {
		bgMask.SetActive( true );
        companionListDlg.show(4);
    }
    
	public void hideCompanionsDlg() {
        companionListDlg.hide(MyDialog.AnimationMode.Unknown, true);
	}

	public void goToAdventure(Land land) {
		if (!bLeaving) {
			bLeaving = true;

			// Resources are rolled only for lands not built from a quest, and the land reaches the
			// adventure scene through TempData.
			if (!land.bFromQuest) {
				land.initResourceAmount();
			}
			land.logData();
			TempData.instance.currLand = land;
			Singleton<GameManager>.Instance.changeScene("AdventureScene", true);
		}
	}

	private Vector2 getTouchPos() {
		Touch touch = Input.GetTouch(0);
		return Camera.main.ScreenToWorldPoint(touch.position);
	}

    /// <summary>
    /// Picks a random unlocked land without a quest and creates a quest for its first sprite's
    /// data. Only when GameData accepts the quest does it link the quest to the land and place its
    /// icon. It returns false when no land is free or the quest is refused, which ends the callers'
    /// loops.
    /// </summary>
    private bool createRandomQuest() {
        List<Land> emptyLands = getLandsWithoutQuest();
        if (emptyLands.Count > 0) {
            int rdIndex = MyUtils.randomInt(emptyLands.Count) + 1;
            Land land = emptyLands[rdIndex - 1];
            List<LandSprite> list = getLandSpritesByIndex(land.index);
            LandSprite ls = list[0];
            Quest quest = Quest.getInstance(Quest.Type.Unknown, ls.dataobj);
            if (GameData.instance.addQuest(quest)) {
                // bind data between quest and land
                land.quest = quest;

                // create local quest sprite (not a really thing, just for display)
                createQuestSprite(ls, quest);
                return true;
            } else MyUtils.log("cannot add more quest...");
        } else MyUtils.log("there is no suitable land...");
        return false;
    }

    /// <summary>
    /// Instantiates the quest's prefab at the land sprite's position on the object layer as a
    /// display-only icon. The navigation obstacle and box collider are removed and a QuestObject
    /// carrying the quest is added. When the prefab is not found it logs a warning and returns
    /// null.
    /// </summary>
    public GameObject createQuestSprite(LandSprite landSprite, Quest quest) {
        string prefabName = quest.getPrefabName();
        GameObject prefab = Resources.Load("Prefabs/" + prefabName, typeof(GameObject)) as GameObject;
        if (prefab != null) {
            Vector3 pos = landSprite.transform.position;
            GameObject instance = Instantiate(prefab, pos, Quaternion.identity) as GameObject;
            instance.transform.SetParent(objectLayer);

            instance.transform.localScale = quest.getDisplayScale();

            // for anim
            if (quest.type == Quest.Type.Attack_Village) {
                Transform tf = instance.transform.Find("Animation");
                if (tf != null) {
                    tf.gameObject.SetActive(true);
                }
            } else if (quest.type == Quest.Type.Cut_Tree || quest.type == Quest.Type.Dig_Mine) {
                instance.transform.localScale = new Vector2(0.25f, 0.25f);
            }

            // destory obstacle component in creating quest icon
            PolyNavObstacle pno = instance.GetComponent<PolyNavObstacle>();
            // Destroy is deferred to the end of the frame, so these components still exist for the
            // rest of this call.
            if (pno != null) Destroy(pno);
            BoxCollider2D box = instance.GetComponent<BoxCollider2D>();
            if (box != null) Destroy(box);

            // add quest component to obj directly
            QuestObject questObj = instance.AddComponent<QuestObject>();
            questObj.dataobj = quest;

            questSprites.Add(instance);
            return instance;
        } else {
            MyUtils.logWarning("cannot load the prefab! prefabName: " + prefabName);
        }
        return null;
    }

    public void didTouchLand(LandSprite ls) {
		// In travel mode, a land holding a quest or pioneer is rejected; any other land shows a
		// panel of 56-unit resource icons in a confirm dialog whose yes action is
		// confirmedChooseLandForTravel. Outside travel mode, a land with a quest opens the dialog
		// built from that quest.
		if (bForTravel) {
			// choose the land for travel
			selectedLand = ls;

			if (ls.dataobj.quest != null || ls.dataobj.pioneer != null) {
				alert("S_ALERT_TRAVEL_WRONG_TERRITORY");
				SoundManager.playError();
			} else {
				GameObject resPanel = createResPanel(ls.dataobj, 56);
				string msg = MyUtils.getString("S_CONFIRM_CHOOSE_TERRITORY_FOR_TRAVEL") + " " + MyUtils.getString("S_TERRITORY_RESOURCES") + ":";
				confirm(msg, confirmedChooseLandForTravel, null, null, null, resPanel, true);
			}
		} else {
			if (ls.dataobj.quest != null) {
				showLandInfoDlgByQuest(ls.dataobj.quest);
			} else {
				showLandInfoDlg(ls.dataobj);
			}

			// tutorial land info button
			if (bTutorialEnabled) {
				// The tutorial step appears 0.3 seconds later, after the dialog has opened.
				MyUtils.delayProcess(0.3f, () => {
					showTutorial(106);
				});
			}
		}
    }

	/// <summary>
	/// Charges the summed pioneer cost of every waiting companion. Only if decreaseMoney succeeds
	/// does it create the pioneer on the selected land, mark the companions as traveling, clear
	/// them, rebuild the pioneer sprites and go back after the alert. If money is short, only a
	/// warning is logged and the companions stay pending.
	/// </summary>
	private void confirmedChooseLandForTravel() {
		if (TempData.instance.travelCompanions != null) {
			int totalCost = 0;
			foreach (Monster m in TempData.instance.travelCompanions) {
				totalCost += m.getPioneerCost();
			}

			if (GameData.instance.decreaseMoney(totalCost)) {
				showPlayerInfo(true);

				int landIndex = selectedLand.index;
				Pioneer pioneer = Pioneer.getInstance(TempData.instance.travelCompanions, landIndex);
				GameData.instance.pioneers.Add(pioneer);

				foreach (Monster m in TempData.instance.travelCompanions) {
					m.bTraveling = true;
				}

				TempData.instance.travelCompanions = null;
				initPioneers();
				SoundManager.play("carriage");
				alert("S_ALERT_TRAVEL_GOING", () => {
					doBack();
				});
			} else {
				logWarning("money is not enough!");
			}
		} else {
			logWarning("travelCompanions is null!");
		}
	}

	private void showBosses() {
		// all bosses
		for (int i=0; i<9; i++) {
			// Boss types are the nine consecutive values starting at 1001; each unkilled boss
			// whose land is unlocked is drawn.
			Monster.Type bossType = (Monster.Type)(1001 + i);
			bool bKilled = GameData.instance.isBossKilled(bossType);
			if (!bKilled) {
				int landIdx = GameManager.getLandIndexByBossType(bossType);
				bool bUnlocked = GameData.instance.isUnlockedLandIndex(landIdx);
				if (bUnlocked) {
					showBossByLandIndex(landIdx);
				}
			}
		}
	}

	private void showBossByLandIndex(int landIdx) {
		Monster.Type bossType = GameManager.getBossTypeByIndex(landIdx);
		// Lands without a boss map to Unknown and are ignored. The boss is drawn at the default
		// 0.5 scale at the center of the land's first sprite.
		if (bossType != Monster.Type.Unknown) {
			List<LandSprite> list = getLandSpritesByIndex(landIdx);
			if (list.Count > 0) {
				Monster boss = Monster.getInstance(bossType);
				boss.setAsBoss();
				createMonsterSprite(boss, list[0], Vector2.zero);
			} else {
				logWarning("land list is empty!");
			}
		}
	}

	public void doSwitchZoomInOut() {
		// Order matters: the fraction is read against the old bounds, the setting flips between 0
		// and 1 (any positive value counts as zoomed in), scale and bounds are recomputed, and the
		// camera returns to the same fraction so the view keeps its relative place on the map.
		Vector2 oldPercent = getCameraPosPercent();

		int value = GameData.instance.getSettingVal(SETTING_ZOOM_IN_KEY);
		value = (value > 0 ? 0 : 1);
		GameData.instance.setSettingVal(SETTING_ZOOM_IN_KEY, value);

		updateMapSpriteScale();
		updateZoomInOutButton();
		initBoundary();

		updateCameraPos(oldPercent);
	}

	private GameObject createResPanel(Land land, float iconSize) {
		// The panel is 512 wide and one icon tall with a transparent fill. Wood, ore and herb
		// icons share one running index, so they follow each other in a single sequence.
		GameObject panel = MyUtils.createUIPanel(new Color32(255, 50, 50, 0), null);
		RectTransformExtensions.SetSize(panel, new Vector2(512, iconSize));

		List<ItemMaterial.Type> revealedMatList = GameData.instance.getRevealedMaterials(land.index);
		int index = 0;
		foreach (ItemMaterial.Type type in land.woodTypes) {
			createMaterialIcon(panel, revealedMatList, type, index++, iconSize);
		}

		foreach (ItemMaterial.Type type in land.oreTypes) {
			createMaterialIcon(panel, revealedMatList, type, index++, iconSize);
		}

		foreach (ItemMaterial.Type type in land.herbTypes) {
			createMaterialIcon(panel, revealedMatList, type, index++, iconSize);
		}

		return panel;
	}

	private void createMaterialIcon(GameObject resourcesPanel, List<ItemMaterial.Type> revealedMatList, ItemMaterial.Type type, int index, float size) {
		string spriteKey = null;
		// Revealed materials, or all materials when the testing flag is on, show their own sprite;
		// the others show a question mark icon.
		if (revealedMatList != null && revealedMatList.Contains(type) || TempData.instance.TESTING_SHOW_LAND_MATERIAL) {
			spriteKey = ItemMaterial.getSpriteFilenameByType(type);
		} else {
			spriteKey = "icon_question";
		}

		GameObject icon = MyUtils.createImageGameObject(spriteKey);
		if (icon != null) {
			Vector2 boundarySize = MyUtils.getBoundarySize(resourcesPanel);

			float itemSize = size;
			int itemsPerRow = 9; // num of map resources mostly won't more than 9
			icon.name = type.ToString();
			icon.transform.SetParent(resourcesPanel.transform);
			icon.transform.localScale = new Vector2(1, 1);
			RectTransform rt = icon.GetComponent<RectTransform>();
			rt.anchorMin = new Vector2(0, 1);
			rt.anchorMax = new Vector2(0, 1);
			// Icons fill rows of nine from the top-left. Index 10, for example, is column 1 of row
			// 1, so with size 56 its x is 84 and its y is the panel height minus 84.
			float posX = itemSize / 2 + (index % itemsPerRow) * itemSize;
			float posY = -itemSize / 2 - (index / itemsPerRow) * itemSize + boundarySize.y;
			rt.localPosition = new Vector2(posX, posY);
			rt.sizeDelta = new Vector2(itemSize, itemSize);
		}
	}

	protected override bool isShouldCountGameElaspedSeconds() {
		return true;
	}

	// test cases
	private void testing_unlockAllLands() {
		// Records land indices 1 through 44 as unlocked in GameData only; sprites on the current
		// map are not unlocked by this.
		int startIdx = 1;
		int totalCount = 44;

		for (int i=0; i<totalCount; i++) {
			int landIdx = i + startIdx;
			GameData.instance.addUnlockedLandIndex(landIdx);
		}
	}

	public void doTest() {
		// Logs how many unlocked lands lack a quest against the total land count, then tries to
		// add up to three random quests.
		List<Land> list = getLandsWithoutQuest();
		MyUtils.log("======================[" + list.Count + "/" + landDic.Count + "]===========================");

		for (int i=0; i<3; i++) {
			if(!createRandomQuest()) break;
		}
	}

	public void doTest2() {
		// Clears quests from GameData, unlinks them from every land and destroys their icons,
		// which leaves the lands free for createRandomQuest.
		GameData.instance.clearQuests();
		foreach (Land land in landDic.Values) {
			land.quest = null;
		}
		foreach (GameObject localQuest in questSprites) {
			Destroy(localQuest);
		}
		questSprites.Clear();
	}

	public void doTest3() {
		MyUtils.clearAllTempObjects();
	}

	protected override void testing() {
		base.testing();
	}
}
