/*
 * Base component for a scene. Awake measures the camera's world size and the canvas, wires the
 * built-in dialogs, hides masks and panels and registers the scene with GameManager; Update then
 * handles keys, a once-a-second tick, the delayed loading animation and the tutorial panel.
 * Dialogs report showing and hiding through the callbacks from setupDialog into visibleDialogs,
 * which drives ESC handling and the alert mask. The rest are helpers called on the current scene:
 * alerts and confirms, flying texts and icons, indicators and masks, camera moves and saves.
 * Subclasses extend it through the virtual init, tick, dialog and ESC hooks.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

// the base of every scene: dialogs and the visible-dialog stack, alerts, masks, pause, keys,
// the player and its info panel, flying texts and icons, indicators, camera, auto-save and tutorial hooks
public class MyScene : MonoBehaviour {

	public const float SHIFT_CAMERA_X = 5.6f;
	private const float CAMERA_MOVE_DURATION = 0.5f;
	private const float GROWL_DURATION = 2f;
	private const float FLYING_TEXT_DURATION = 1f;
	/// <summary>
	/// Reset value for TempData.autoSaveRemain, which processAutoSaveRoutine lowers by one per
	/// call.
	/// </summary>
	private const int AUTO_SAVE_INTERVAL = 180; // seconds
	/// <summary>
	/// Upper bound on the icons one flying animation spawns; playFlyingIconAnimation clamps the
	/// count to 1..10.
	/// </summary>
	private const int MAX_FLYING_ICONS = 10;

	#region scene content
	public GameObject UICanvas;
	public Transform objectLayer;
	public Transform monsterLayer;
	public Transform effectLayer;
	public Transform uiLayer;

	public MyAlertDialog alertDlg;
	public MyConfirmDialog confirmDlg;
	public GameObject alertMask;
	public GameObject mask;
	public GameObject bgMask;
	public GameObject savingMask;
	public MyDialog loadingAnim;
	public MyDialog testingPanel;
	public GameObject lblPaused;
	public GameObject tutorialPanel;

	public PlayerInfoPanel playerInfoPanel;
	public GameTimeView gameTimeView;
	public Tutorial tutorial;
	public StoryView storyView;

	public ItemInfoDialog itemInfoDlg;
	public ItemAttrsDialog itemAttrsDlg;
	public MonsterInfoDialog monsterInfoDlg;
	public EquippedItemInfoDialog monsterEqDlg;
	public MonsterMagicDialog monsterMagicDlg;
	public MyDialog monsterExtraInfoDlg;
	public MyDialog monsterFamiliarityDlg;
	#endregion

	#region states
	[HideInInspector] public Player player;
	[HideInInspector] public bool bLeaving = false;
	[HideInInspector] public bool bPaused = false;
	[HideInInspector] public bool bTutorialEnabled = false;
	[HideInInspector] public bool bShowDamageText = true;
	[HideInInspector] public bool bShowHurtEffect = true;
	[HideInInspector] public bool bShowOtherFlyingText = true;
	[HideInInspector] public bool bShowRestoreHpText = true;
	[HideInInspector] public bool bShowRestoreMpText = true;

	protected Vector2 worldSize = Vector2.zero; // world units the camera shows
	protected Vector2 clh = Vector2.zero;       // size of the UI canvas
	protected bool bShowingHotkey = false;
	protected int testingIndex = 0;
	protected readonly object lockThis = new object();

	// dialogs shown in this scene, the latest last
	protected List<MyDialog> visibleDialogs = new List<MyDialog>();

	private GameObject _indicatedTarget;
	private List<GameObject> indicators = new List<GameObject>();
	private GameObject draggingArrow;
	private GameObject targetedMask;
	private GameObject growlObj;
	/// <summary>
	/// Starts at 1, so the first tick comes one second after the scene starts updating.
	/// </summary>
	private float tickRemain = 1f;
	/// <summary>
	/// Seconds left before a click may hide the tutorial panel.
	/// </summary>
	private float tutorialPanelRemain = 0f;
	/// <summary>
	/// Set while the loading animation is wanted, even before its delay has passed; it also blocks
	/// ESC.
	/// </summary>
	private bool bLoadingRequested = false;
	/// <summary>
	/// Remembers that showLoadingAnim raised the mask, so hideLoadingAnim lowers it.
	/// </summary>
	private bool bLoadingBlocked = false;
	private float loadingDelay = 0f;
	private float loadingAutoHide = 0f;
	/// <summary>
	/// The running auto-hide of the saving mask, kept so that a new showSavingMask can stop and
	/// restart it.
	/// </summary>
	private Coroutine savingMaskRoutine;
	#endregion

	#region monobehaviour
	protected virtual void Awake() {
		Camera cam = Camera.main;
		if (cam != null) {
			// With an orthographic camera, size 5 and aspect 16:9 give 10 units high and about
			// 17.8 units wide.
			float h = cam.orthographicSize * 2f;
			worldSize = new Vector2(h * cam.aspect, h);
		} else {
			Vector2 ss = MyUtils.getScreenSize();
			// Without a camera, 100 screen pixels count as one world unit.
			worldSize = ss / 100f;
		}
		clh = MyUtils.getScreenSize();
		if (UICanvas != null) {
			RectTransform rt = UICanvas.GetComponent<RectTransform>();
			// The canvas size replaces the screen size only once the canvas has a laid-out width.
			if (rt != null && rt.rect.width > 0f) {
				clh = new Vector2(rt.rect.width, rt.rect.height);
			}
		}

		if (alertDlg != null) {
			setupDialog(alertDlg);
		}
		if (confirmDlg != null) {
			setupDialog(confirmDlg);
		}
		foreach (MyDialog dlg in new MyDialog[] { itemInfoDlg, itemAttrsDlg, monsterInfoDlg, monsterEqDlg,
					monsterMagicDlg, monsterExtraInfoDlg, monsterFamiliarityDlg }) {
			if (dlg != null) {
				setupDialog(dlg);
			}
		}
		// Runs after the shared dialogs are set up, so subclasses can wire their own dialogs here.
		initDialogs();

		setActive(alertMask, false);
		setActive(mask, false);
		setActive(savingMask, false);
		setActive(lblPaused, false);
		setActive(tutorialPanel, false);
		if (alertMask != null) {
			Button btn = alertMask.GetComponent<Button>();
			if (btn != null) {
				// A click on the mask behind an alert or confirm goes to onClickAlertMask, which
				// does nothing unless a subclass overrides it.
				btn.onClick.AddListener(onClickAlertMask);
			}
		}
		if (loadingAnim != null) {
			loadingAnim.gameObject.SetActive(false);
		}
		if (tutorial != null) {
			tutorial.scene = this;
			tutorial.hide();
		}
		if (storyView != null) {
			storyView.gameObject.SetActive(false);
		}
		if (testingPanel != null && !UserPref.getDeveloperMode()) {
			testingPanel.gameObject.SetActive(false);
		}

		GameManager.Instance.setCurrentScene(this);
	}

	protected virtual void Start() {
		GameManager.Instance.setCurrentScene(this);
		initText();
		initByResolution();
	}

	protected virtual void Update() {
		detectKeyCode();

		float dt = Time.deltaTime;
		tickRemain -= dt;
		if (tickRemain <= 0f) {
			// Adding 1 instead of resetting keeps the overshoot: at −0.02 the next tick comes in
			// 0.98 s. A frame longer than a second still gives only one tick.
			tickRemain += 1f;
			tick();
		}

		// loading animation
		if (bLoadingRequested && loadingDelay > 0f) {
			// The delay runs down only while the request stands; hideLoadingAnim clears it.
			loadingDelay -= dt;
			if (loadingDelay <= 0f) {
				setLoadingAnimVisible(true);
			}
		}
		// The auto-hide countdown runs apart from the request and hides through hideLoadingAnim,
		// mask included.
		if (loadingAutoHide > 0f) {
			loadingAutoHide -= dt;
			if (loadingAutoHide <= 0f) {
				hideLoadingAnim();
			}
		}

		// the tutorial panel goes away on a click once it was read
		if (tutorialPanelRemain > 0f) {
			// While time remains, clicks leave the panel up; afterwards the first press of button
			// 0 hides it.
			tutorialPanelRemain -= dt;
		} else if (tutorialPanel != null && tutorialPanel.activeSelf && Input.GetMouseButtonDown(0)) {
			tutorialPanel.SetActive(false);
		}
	}

	protected virtual void FixedUpdate() {
	}

	protected virtual void OnApplicationPause(bool paused) {
		if (paused && isAbleToSaveData()) {
			GameData.save();
		}
	}

	void OnApplicationQuit() {
		onExit();
	}
	#endregion

	#region overridables
	protected virtual void initText() {
	}

	protected virtual void initByResolution() {
	}

	protected virtual void initDialogs() {
	}

	// called once a second
	protected virtual void tick() {
		// Game time counts only when a subclass opts in through isShouldCountGameElaspedSeconds
		// and the game isn't paused.
		if (!bPaused && isShouldCountGameElaspedSeconds() && GameData.instance != null) {
			GameData.instance.increaseGameElapsedSeconds(1, true);
		}
	}

	protected virtual bool isShouldCountGameElaspedSeconds() {
		return false;
	}

	public virtual bool isAbleToSaveData() {
		return GameData.instance != null;
	}

	public virtual bool isMonsterOnTheSpawnArea(MonsterSprite m) {
		return false;
	}

	public virtual void onExit() {
		if (isAbleToSaveData()) {
			GameData.save();
		}
	}

	public virtual void doBack() {
	}

	protected virtual void testing() {
		log("testing: " + testingIndex);
		testingIndex++;
	}
	#endregion

	#region dialogs
	// connect a dialog to this scene so that its showing and hiding are tracked
	public void setupDialog(MyDialog dlg) {
		if (dlg == null) {
			return;
		}
		// A scene already set on the dialog is kept, but the four callbacks are always replaced by
		// this scene's.
		if (dlg.scene == null) {
			dlg.scene = this;
		}
		// These callbacks feed visibleDialogs and the subclass hooks dialogWillShow,
		// dialogWillHide and dialogDidHide.
		dlg.willShowCB = onDialogWillShow;
		dlg.didShowCB = onDialogDidShow;
		dlg.willHideCB = onDialogWillHide;
		dlg.didHideCB = onDialogDidHide;
	}

	// MyDialog.show/hide report here (through GameManager) for every dialog, set up or not
	public void addVisibleDialog(MyDialog dlg) {
		if (dlg != null) {
			// Remove then Add moves a dialog that is shown again to the end, so the list holds it
			// once, latest last.
			visibleDialogs.Remove(dlg);
			visibleDialogs.Add(dlg);
		}
	}

	public void removeVisibleDialog(MyDialog dlg) {
		visibleDialogs.Remove(dlg);
	}

	private void onDialogWillShow(MyDialog dlg) {
		addVisibleDialog(dlg);
		dialogWillShow(dlg);
	}

	private void onDialogDidShow(MyDialog dlg) {
		// shown immediately: no will-show was sent
		if (!visibleDialogs.Contains(dlg)) {
			addVisibleDialog(dlg);
			dialogWillShow(dlg);
		}
	}

	private void onDialogWillHide(MyDialog dlg) {
		removeVisibleDialog(dlg);
		dialogWillHide(dlg);
	}

	private void onDialogDidHide(MyDialog dlg) {
		// If the will-hide report never came, the dialog is removed and dialogWillHide runs now,
		// so subclasses still see dialogWillHide before dialogDidHide.
		if (visibleDialogs.Contains(dlg)) {
			removeVisibleDialog(dlg);
			dialogWillHide(dlg);
		}
		dialogDidHide(dlg);
	}

	protected virtual void dialogWillShow(MyDialog dlg) {
	}

	protected virtual void dialogWillHide(MyDialog dlg) {
		// the equipment dialog opened from the info has no close button of its own: it closes with the info
		if (dlg == monsterInfoDlg && monsterEqDlg != null && monsterEqDlg.isVisible()) {
			monsterEqDlg.hide(false);
		}
	}

	protected virtual void dialogDidHide(MyDialog dlg) {
		if (dlg == alertDlg || dlg == confirmDlg) {
			// Alert and confirm share one mask, which goes away only when neither of them is
			// visible.
			if (!isShowingAlertOrConfirm()) {
				hideAlertMask();
			}
		}
	}

	// the visible dialogs this scene knows of; subclasses add their own
	public virtual List<MyDialog> getCurrVisibleDialogs() {
		List<MyDialog> list = new List<MyDialog>();
		foreach (MyDialog dlg in visibleDialogs) {
			// Hidden or destroyed entries are skipped, and the order is kept.
			if (dlg != null && dlg.isVisible() && !list.Contains(dlg)) {
				list.Add(dlg);
			}
		}
		return list;
	}

	public bool isShowingPopupDlg() {
		// True when any dialog the scene knows of is visible, including any that subclasses add.
		return getCurrVisibleDialogs().Count > 0;
	}

	public bool isShowingAlertOrConfirm() {
		return (alertDlg != null && alertDlg.isVisible()) || (confirmDlg != null && confirmDlg.isVisible());
	}

	public MyAlertDialog alert(string key, MyAlertDialog.OnHideDelegate callback = null,
			string buttonText = null, GameObject custPanel = null,
			bool bPlaySoundEffect = true, float delayLeave = -1f) {
		return alert(key, TextAnchor.MiddleCenter, callback, buttonText, custPanel, bPlaySoundEffect, delayLeave);
	}

	public MyAlertDialog alert(string key, TextAnchor alignment, MyAlertDialog.OnHideDelegate callback = null,
			string buttonText = null, GameObject custPanel = null,
			bool bPlaySoundEffect = true, float delayLeave = -1f) {
		string msg = MyUtils.getString(key);
		log("[alert] " + msg);
		if (alertDlg == null) {
			logWarning("there is no alert dialog!");
			return null;
		}
		// The mask is moved last among its siblings first and the dialog after it, so the dialog
		// draws above the mask.
		showAlertMask();
		alertDlg.transform.SetAsLastSibling();
		if (!alertDlg.show(msg, callback, buttonText, custPanel, bPlaySoundEffect, delayLeave, alignment)) {
			// If the alert couldn't show, the mask just raised is dropped again unless another
			// alert or confirm is still up.
			updateAlertMask();
		}
		return alertDlg;
	}

	public MyAlertDialog alertCust(string key, Sprite icon = null, string txt = null, int fontSize = 0,
			MyAlertDialog.OnHideDelegate callback = null) {
		string msg = MyUtils.getString(key);
		log("[alert] " + msg + " " + txt);
		if (alertDlg == null) {
			logWarning("there is no alert dialog!");
			return null;
		}
		showAlertMask();
		alertDlg.transform.SetAsLastSibling();
		if (!alertDlg.showCust(msg, icon, txt, fontSize, callback)) {
			updateAlertMask();
		}
		return alertDlg;
	}

	public MyConfirmDialog confirm(string key, MyConfirmDialog.OnOkayDelegate okCB = null,
			MyConfirmDialog.OnCancelDelegate cancelCB = null,
			string buttonOkayText = null, string buttonCancelText = null,
			GameObject custPanel = null, bool bPlaySoundEffect = true) {
		string msg = MyUtils.getString(key);
		log("[confirm] " + msg);
		if (confirmDlg == null) {
			logWarning("there is no confirm dialog!");
			return null;
		}
		showAlertMask();
		// The confirm shows above the shared mask in the same way as the alert.
		confirmDlg.transform.SetAsLastSibling();
		if (!confirmDlg.show(msg, okCB, cancelCB, buttonOkayText, buttonCancelText, custPanel, bPlaySoundEffect)) {
			updateAlertMask();
		}
		return confirmDlg;
	}

	// a confirm with an icon and a text (e.g. the price) under the message
	public MyConfirmDialog confirmCust(string key, MyConfirmDialog.OnOkayDelegate okCB,
			MyConfirmDialog.OnCancelDelegate cancelCB, Sprite aCustIcon, string aCustText = null, float custPanelH = 50f) {
		string msg = MyUtils.getString(key);
		log("[confirm] " + msg + " " + aCustText);
		if (confirmDlg == null) {
			logWarning("there is no confirm dialog!");
			return null;
		}
		showAlertMask();
		confirmDlg.transform.SetAsLastSibling();
		if (!confirmDlg.showCust(msg, okCB, cancelCB, aCustIcon, aCustText, custPanelH)) {
			updateAlertMask();
		}
		return confirmDlg;
	}

	public MyConfirmDialog confirmCust(string key, MyConfirmDialog.OnOkayDelegate okCB,
			Sprite icon, string tag, float iconSize) {
		return confirmCust(key, okCB, null, icon, tag, iconSize);
	}

	public MyConfirmDialog confirmCust(string key, MyConfirmDialog.OnOkayDelegate okCB,
			Sprite icon, string text2, int rightBlank) {
		return confirmCust(key, okCB, null, icon, text2, (float)rightBlank);
	}

	public void showAlertMask() {
		if (alertMask != null) {
			alertMask.SetActive(true);
			alertMask.transform.SetAsLastSibling();
		}
	}

	public void hideAlertMask() {
		setActive(alertMask, false);
	}

	private void updateAlertMask() {
		if (!isShowingAlertOrConfirm()) {
			hideAlertMask();
		}
	}

	public virtual void onClickAlertMask() {
	}

	// a short message that goes away by itself
	public void growl(string key, float duration = -1f) {
		string msg = MyUtils.getString(key);
		log("[growl] " + msg);
		// Zero or a negative value means the default of 2 seconds.
		if (duration <= 0f) {
			duration = GROWL_DURATION;
		}
		// Only one growl shows at a time: a new one replaces the old one at once.
		if (growlObj != null) {
			Destroy(growlObj);
		}
		growlObj = MyUtils.createTextGameObject(msg, Color.white, 32, TextAnchor.MiddleCenter);
		growlObj.name = "Growl";
		Transform parent = UICanvas != null ? UICanvas.transform : transform;
		growlObj.transform.SetParent(parent);
		growlObj.transform.localScale = Vector3.one;
		Vector2 ss = MyUtils.getScreenSize();
		// Positioned in screen pixels, centred horizontally and 80% up the screen.
		growlObj.transform.position = new Vector2(ss.x / 2f, ss.y * 0.8f);
		growlObj.transform.SetAsLastSibling();
		// The text is destroyed after duration seconds, with no fade.
		Destroy(growlObj, duration);
	}

	public void showDisableUIMsg() {
		growl("S_GROWL_DISABLE_UI_TEMPORARILY");
		SoundManager.playError();
	}
	#endregion

	#region item and monster dialogs
	public virtual void showItemInfo(Item it, ItemInfoDialog.Mode mode = ItemInfoDialog.Mode.Unknown) {
		if (itemInfoDlg != null) {
			itemInfoDlg.show(this, it, mode);
		}
	}

	public void hideItemInfo() {
		if (itemInfoDlg != null && itemInfoDlg.isVisible()) {
			itemInfoDlg.hide();
		}
	}

	public void showItemAttrsDlg(Item it) {
		if (itemAttrsDlg != null) {
			itemAttrsDlg.show(this, it);
		}
	}

	public virtual void showMonsterInfo(Monster monster, ItemInfoDialog.Mode aMode = ItemInfoDialog.Mode.Unknown) {
		if (monsterInfoDlg != null) {
			monsterInfoDlg.show(this, monster, aMode);
		}
	}

	public void hideMonsterInfo() {
		if (monsterInfoDlg != null && monsterInfoDlg.isVisible()) {
			monsterInfoDlg.hide();
		}
	}

	public void showMonsterEquipmentDlg(Monster m, ItemInfoDialog.Mode mode) {
		// at an enchanter or a repairer: his weapon and armours listed, the one picked opens in that mode
		if (m != null && monsterInfoDlg != null && monsterInfoDlg.isForOperating()) {
			monsterInfoDlg.chosenItemsDlg.show("", m.getAllWeaponAndArmors(), mode);
		}
		else if (monsterEqDlg != null && m != null) {
			monsterEqDlg.show(this, m.weapon, m);
		}
	}

	public void showMonsterMagicDlg(Monster m) {
		if (monsterMagicDlg != null) {
			monsterMagicDlg.show(m, this);
		}
	}

	public void showMonsterExtraInfoDlg(Monster m) {
		showMonsterDialog(monsterExtraInfoDlg, m);
	}

	public void showMonsterFamiliarityDlg(Monster m) {
		showMonsterDialog(monsterFamiliarityDlg, m);
	}

	private void showMonsterDialog(MyDialog dlg, Monster m) {
		if (dlg != null && m != null) {
			if (dlg.lblTitle != null) {
				// The dialog's title becomes the monster's name before it shows.
				MyUtils.changeText(dlg.lblTitle, m.name);
			}
			dlg.show();
		}
	}
	#endregion

	#region masks and loading
	public void showMask() {
		if (mask != null) {
			mask.SetActive(true);
			// Moved last so it covers the UI shown before it.
			mask.transform.SetAsLastSibling();
		}
	}

	public void hideMask() {
		setActive(mask, false);
	}

	// the animation appears after the delay (so quick answers don't flash it); isBlock also masks the screen
	public void showLoadingAnim(float delay = 0f, bool isBlock = false) {
		bLoadingRequested = true;
		// A new request cancels a pending auto-hide.
		loadingAutoHide = 0f;
		if (isBlock) {
			bLoadingBlocked = true;
			showMask();
		}
		// With a delay of 0.5, the animation appears only if the request still stands half a
		// second later.
		loadingDelay = delay;
		if (delay <= 0f) {
			setLoadingAnimVisible(true);
		}
	}

	public void hideLoadingAnim() {
		bLoadingRequested = false;
		loadingDelay = 0f;
		loadingAutoHide = 0f;
		setLoadingAnimVisible(false);
		// The mask is lowered only if this loading raised it.
		if (bLoadingBlocked) {
			bLoadingBlocked = false;
			hideMask();
		}
	}

	public void autoHideLoading(float duration) {
		// Counted down in Update, which then calls hideLoadingAnim; a duration of 0 or less sets
		// no timer.
		loadingAutoHide = duration;
	}

	private void setLoadingAnimVisible(bool bVisible) {
		if (loadingAnim != null) {
			loadingAnim.gameObject.SetActive(bVisible);
			if (bVisible) {
				// Reset to full size and moved to the top so it shows over any dialog.
				loadingAnim.transform.localScale = Vector3.one;
				loadingAnim.transform.SetAsLastSibling();
			}
		}
	}

	public void showSavingMask(bool bAutoHide = true) {
		if (savingMask == null) {
			return;
		}
		savingMask.SetActive(true);
		savingMask.transform.SetAsLastSibling();
		// Stopping the old timer lets a second save keep the mask up for a full second from now.
		// With bAutoHide false, nothing here hides it.
		if (savingMaskRoutine != null) {
			StopCoroutine(savingMaskRoutine);
			savingMaskRoutine = null;
		}
		if (bAutoHide) {
			savingMaskRoutine = StartCoroutine(hideSavingMaskRoutine(1f));
		}
	}

	private IEnumerator hideSavingMaskRoutine(float delay) {
		yield return new WaitForSeconds(delay);
		// Cleared before hiding, so showSavingMask won't try to stop a finished routine.
		savingMaskRoutine = null;
		setActive(savingMask, false);
	}
	#endregion

	#region pause and keys
	public bool isPaused() {
		return bPaused;
	}

	public virtual bool pause() {
		// Returns whether the state changed, so pausing twice does nothing.
		if (bPaused) {
			return false;
		}
		bPaused = true;
		return true;
	}

	public virtual bool resume(bool bForce = false) {
		// bForce clears the flag and returns true even when the game isn't paused.
		if (!bPaused && !bForce) {
			return false;
		}
		bPaused = false;
		return true;
	}

	public virtual void doSwitchPause() {
		SoundManager.playClickButton();
		if (bPaused) {
			if (resume(false)) {
				// After resuming, the button offers to pause again and the Paused label hides;
				// after pausing, the reverse.
				updatePauseButton(true);
				updatePauseLabel(false);
			}
		} else if (pause()) {
			updatePauseButton(false);
			updatePauseLabel(true);
		}
	}

	public virtual GameObject getPauseButton() {
		return null;
	}

	// bPlaying: the game runs, so the button offers to pause
	public void updatePauseButton(bool bPlaying) {
		GameObject btn = getPauseButton();
		if (btn != null) {
			// bPlaying picks the pause icon, otherwise the play icon; a missing sprite leaves the
			// button unchanged.
			Sprite spr = MyUtils.getSpriteFromSheet(bPlaying ? "icon_pause" : "icon_play");
			if (spr != null) {
				MyUtils.changeSprite(btn.transform, spr);
			}
		}
	}

	public void updatePauseLabel(bool bShow) {
		setActive(lblPaused, bShow);
	}

	public bool bAltPressed {
		get { return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt); }
	}

	public bool bShiftPressed {
		get { return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift); }
	}

	public bool isAltKeyPressed() {
		return bAltPressed;
	}

	public bool isShiftKeyPressed() {
		return bShiftPressed;
	}

	public bool isCtrlKeyPressed() {
		return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
	}

	protected virtual void detectKeyCode() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			if (isEscapable()) {
				doEscFunction();
			}
		}
		// hot keys are shown while alt is held
		if (Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyUp(KeyCode.LeftAlt)) {
			// Both press and release toggle bShowingHotkey, so starting from off it is on only
			// while left Alt is held.
			showHotKeys();
		}
		if (UserPref.getDeveloperMode() && Input.GetKeyDown(KeyCode.F12)) {
			testing();
		}
	}

	protected virtual bool isEscapable() {
		// No ESC while leaving, or while loading is requested, even before the animation appears.
		return !bLeaving && !bLoadingRequested;
	}

	// ESC closes the latest dialog, or goes back when none is open
	protected virtual void doEscFunction() {
		List<MyDialog> dlgs = getCurrVisibleDialogs();
		if (dlgs.Count > 0) {
			// The last returned dialog is the default top. The loop prefers the one latest in
			// visibleDialogs, since the returned list may also hold dialogs that subclasses add.
			MyDialog top = dlgs[dlgs.Count - 1];
			for (int i = visibleDialogs.Count - 1; i >= 0; i--) {
				if (dlgs.Contains(visibleDialogs[i])) {
					top = visibleDialogs[i];
					break;
				}
			}
			// processEscFunc returns true when it handled ESC itself; otherwise the dialog is
			// closed.
			if (top.isEscapable() && !top.processEscFunc()) {
				top.doClose();
			}
		} else {
			doBack();
		}
	}

	protected virtual void showHotKeys() {
		bShowingHotkey = !bShowingHotkey;
	}
	#endregion

	#region player and objects
	public void createPlayer() {
		createPlayer(Vector2.zero);
	}

	public void createPlayer(Vector2 pos) {
		GameObject obj = null;
		// Falls back to an empty object when the prefab is missing.
		GameObject prefab = Resources.Load("Prefabs/Player", typeof(GameObject)) as GameObject;
		if (prefab != null) {
			obj = Instantiate(prefab) as GameObject;
		} else {
			obj = new GameObject();
		}
		obj.name = "Player";
		if (monsterLayer != null) {
			obj.transform.SetParent(monsterLayer);
		}
		// TryGetComponent also fills player when the prefab already carries the component.
		if (!obj.TryGetComponent<Player>(out player)) {
			// the player's prefab: the player, who also works as the shop's employee
			obj.SetActive(false);
			obj.AddComponent<EmployeeSprite>();
			player = obj.AddComponent<Player>();
			obj.SetActive(true);
		}
		if (GameData.instance != null && GameData.instance.playerData != null) {
			// Saved player data wins; otherwise a fresh player of type Player is made.
			player.initWithData(GameData.instance.playerData);
		} else {
			player.initWithType(Monster.Type.Player);
		}
		player.setScene(this);
		player.setFootPos(pos);
	}

	public Player getPlayer() {
		return player;
	}

	public void makePlayerGoToTarget(GameObject target) {
		if (player != null && target != null) {
			player.moveToTargetObject(target);
		}
	}

	public Transform getEffectLayer() {
		return effectLayer;
	}

	public Transform getObjectLayer() {
		return objectLayer;
	}

	public virtual CollectableItem createCollectableItem(Item item) {
		return createCollectableItem(item, objectLayer);
	}

	public CollectableItem createCollectableItem(Item item, Transform parent) {
		CollectableItem cit = CollectableItem.getInstance(item);
		if (cit != null) {
			cit.transform.SetParent(parent);
			cit.initSortingOrder();
		}
		return cit;
	}

	// a clicked object of the scene does its job unless a dialog or the tutorial is in the way
	public void onClickObjectRoutine(MyObject myobj, Action callback, bool bPending = false) {
		// Clicks on objects under an open dialog, or on the GUI, are ignored entirely.
		if (isShowingPopupDlg() || MyUtils.isClickingGUI()) {
			return;
		}
		// During a tutorial only the indicated object answers; the others get the disabled message
		// and an error sound.
		if (isShowingTutorial() && indicatedTarget != myobj.gameObject) {
			showDisableUIMsg();
			return;
		}
		SoundManager.playClickButton();
		// bPending sends the player walking to the object, but the callback still runs at once,
		// not on arrival.
		if (bPending) {
			makePlayerGoToTarget(myobj.gameObject);
		}
		if (callback != null) {
			callback();
		}
	}

	// a press on an object under an open dialog must not reach it
	public void onMouseDownObjectRoutine(MyObject myobj) {
		if (TempData.instance != null) {
			// Set on every press, so it is cleared again once nothing covers the object.
			TempData.instance.bSkipMouseEvent = isShowingPopupDlg() || MyUtils.isClickingGUI();
		}
	}

	public void createBackgroundDirts() {
		createBackgroundDirts(Vector2.zero);
	}

	// cover the visible world with dirt tiles behind everything
	public void createBackgroundDirts(Vector2 offset) {
		GameObject prefab = MyUtils.getPrefab("tile_dirt");
		if (prefab == null) {
			logWarning("cannot find the dirt prefab!");
			return;
		}
		Transform parent = objectLayer != null ? objectLayer : transform;
		float size = 1.1f;
		// Two extra columns and rows reach past the right and top edges: a view of 17.8 × 10 units
		// at 1.1 units per tile gives 19 × 12 = 228 tiles.
		int cols = Mathf.CeilToInt(worldSize.x / size) + 2;
		int rows = Mathf.CeilToInt(worldSize.y / size) + 2;
		// The grid starts at the bottom-left of a view centred on the origin, moved by offset.
		Vector2 leftBottom = new Vector2(-worldSize.x / 2f, -worldSize.y / 2f) + offset;
		for (int i = 0; i < cols; i++) {
			for (int j = 0; j < rows; j++) {
				GameObject obj = Instantiate(prefab) as GameObject;
				obj.name = "Dirt";
				obj.transform.SetParent(parent);
				obj.transform.localScale = new Vector2(size, size);
				obj.transform.position = leftBottom + new Vector2(i * size, j * size);
				// Sorting order −999 keeps the dirt behind the other sprites.
				MyUtils.setSortingOrder(obj, -999);
			}
		}
	}
	#endregion

	#region player info
	public void showPlayerInfo(bool bUpdateTime = false) {
		if (playerInfoPanel != null) {
			playerInfoPanel.showPlayerLevel(true);
			playerInfoPanel.showPlayerMoney(true);
			playerInfoPanel.showPlayerGem(true);
		}
		if (bUpdateTime && gameTimeView != null) {
			gameTimeView.updateDisplay();
		}
	}
	#endregion

	#region flying animations
	public void showFlyingText(string text, Vector2 pos, int fontSize, Color color, bool bGrow = false) {
		GameObject obj = MyUtils.createTextGameObject(text, color, fontSize, TextAnchor.MiddleCenter);
		obj.name = "FlyingText";
		obj.transform.SetParent(effectLayer != null ? effectLayer : transform);
		obj.transform.position = pos;
		// Growing text starts at half size and tweens to 1.2 during the same second it rises.
		obj.transform.localScale = bGrow ? Vector3.one * 0.5f : Vector3.one;
		MyUtils.setSortingOrder(obj, 9999);
		if (bGrow) {
			obj.transform.DOScale(Vector3.one * 1.2f, FLYING_TEXT_DURATION);
		}
		// The text rises one world unit in one second, and then the object is destroyed.
		obj.transform.DOMoveY(pos.y + 1f, FLYING_TEXT_DURATION).OnComplete(() => {
			Destroy(obj);
		});
	}

	public void showFlyingGainedMoney(int val, Vector3 pos) {
		showFlyingText("+" + val + " G", pos, 36, MyColor.gold);
	}

	public void showFlyingLostMoney(int val, Vector2 pos) {
		showFlyingText("-" + val + " G", pos, 36, MyColor.red);
	}

	public void showFlyingGainedGem(Vector2 pos) {
		showFlyingText("+1 " + MyUtils.getString("S_GEM"), pos, 36, MyColor.skyblue);
	}

	public void showFlyingGainedExp(int val, Vector2 pos) {
		showFlyingText("+" + val + " EXP", pos, 32, MyColor.lightGreen);
	}

	public void showFlyingLevelUp(Vector2 pos) {
		showFlyingText("LEVEL UP!", pos, 40, MyColor.yellow, true);
	}

	public void showFlyingDamage(int val, Vector2 pos) {
		showFlyingText(val.ToString(), pos, 36, MyColor.red);
	}

	public void showFlyingCriticalHit(Vector2 pos) {
		showFlyingText(MyUtils.getString("S_CRITICAL_HIT"), pos, 40, MyColor.orange, true);
	}

	public void showFlyingMiss(Vector2 pos) {
		showFlyingText(MyUtils.getString("S_MISS"), pos, 32, MyColor.white);
	}

	public void showFlyingRestoredHp(int val, Vector2 pos) {
		showFlyingText("+" + val + " HP", pos, 32, MyColor.green);
	}

	public void showFlyingRestoredMp(int val, Vector2 pos) {
		showFlyingText("+" + val + " MP", pos, 32, MyColor.skyblue);
	}

	// a sprite that rises from pos and fades
	public FlyingSprite showFlyingSprite(Sprite sprite, Vector2 pos, float duration = 1f, bool bGrow = false, bool bFadeOut = true) {
		GameObject obj = new GameObject("FlyingSprite");
		obj.transform.SetParent(effectLayer != null ? effectLayer : transform);
		obj.transform.position = pos;
		SpriteRenderer sr = obj.AddComponent<SpriteRenderer>();
		sr.sprite = sprite;
		sr.sortingOrder = 9999;
		// FlyingSprite does the motion and fading with the settings below.
		FlyingSprite fs = obj.AddComponent<FlyingSprite>();
		fs.duration = duration;
		fs.bGrow = bGrow;
		fs.bFadeOut = bFadeOut;
		return fs;
	}

	public void showFlyingMaterial(ItemMaterial.Type type, Vector3 pos, float startOffsetY = 0f) {
		Vector2 p = new Vector2(pos.x, pos.y + startOffsetY);
		showFlyingSprite(ItemMaterial.getSpriteByType(type), p);
		showFlyingText("+1 " + ItemMaterial.getNameByType(type), p, 28, MyColor.white);
	}

	public void showFlyingMaterials(List<ItemMaterial.Type> types, Vector3 pos, float startOffsetY = 0f) {
		StartCoroutine(showFlyingMaterialsRoutine(types, pos, startOffsetY));
	}

	private IEnumerator showFlyingMaterialsRoutine(List<ItemMaterial.Type> types, Vector3 pos, float startOffsetY) {
		foreach (ItemMaterial.Type t in types) {
			// One material every 0.2 s; the coroutine stops if this component is disabled or
			// destroyed.
			showFlyingMaterial(t, pos, startOffsetY);
			yield return new WaitForSeconds(0.2f);
		}
	}

	// icons fly from the middle of the screen to the player info panel
	public void playFlyingGoldAnimation(int count) {
		Vector2 target = getPanelPosition(playerInfoPanel != null ? playerInfoPanel.panelMoney : null);
		// The sound and the money refresh run once, when the last icon lands.
		playFlyingIconAnimation(MyUtils.getSpriteFromSheet("icon_gold"), count, target, () => {
			SoundManager.play("cash_register");
			if (playerInfoPanel != null) {
				playerInfoPanel.showPlayerMoney(true);
			}
		});
	}

	public void playFlyingGemAnimation(int count) {
		Vector2 target = getPanelPosition(playerInfoPanel != null ? playerInfoPanel.panelGem : null);
		playFlyingIconAnimation(MyUtils.getSpriteFromSheet("icon_gem"), count, target, () => {
			SoundManager.play("gain_gem");
			if (playerInfoPanel != null) {
				playerInfoPanel.showPlayerGem(true);
			}
		});
	}

	public void playFlyingMaterialAnimation(ItemMaterial.Type type, int count) {
		Vector2 ss = MyUtils.getScreenSize();
		// Materials fly to the bottom centre of the screen and have no arrival action.
		playFlyingIconAnimation(ItemMaterial.getSpriteByType(type), count, new Vector2(ss.x / 2f, 0f), null);
	}

	private Vector2 getPanelPosition(GameObject panel) {
		if (panel != null) {
			return panel.transform.position;
		}
		Vector2 ss = MyUtils.getScreenSize();
		// Without a panel, the icons fly to the top centre of the screen.
		return new Vector2(ss.x / 2f, ss.y);
	}

	private void playFlyingIconAnimation(Sprite sprite, int count, Vector2 target, Action onArrived) {
		// The count is clamped, so 0 still sends one icon and 25 sends 10.
		StartCoroutine(playFlyingIconRoutine(sprite, Mathf.Clamp(count, 1, MAX_FLYING_ICONS), target, onArrived));
	}

	private IEnumerator playFlyingIconRoutine(Sprite sprite, int n, Vector2 target, Action onArrived) {
		Vector2 ss = MyUtils.getScreenSize();
		Transform parent = UICanvas != null ? UICanvas.transform : transform;
		for (int i = 0; i < n; i++) {
			GameObject obj = new GameObject("FlyingIcon");
			obj.transform.SetParent(parent);
			obj.transform.localScale = Vector3.one;
			Image img = obj.AddComponent<Image>();
			img.sprite = sprite;
			// Icons ignore raycasts, so they don't block clicks while flying.
			img.raycastTarget = false;
			// Each icon starts up to 100 pixels from the screen centre on each axis, one every
			// 0.05 s, and takes 0.6 s to arrive.
			obj.transform.position = new Vector2(ss.x / 2f + MyUtils.randomWithin(-100f, 100f), ss.y / 2f + MyUtils.randomWithin(-100f, 100f));
			// Held per loop turn, so only the last icon's tween calls onArrived.
			bool bLast = (i == n - 1);
			obj.transform.DOMove(target, 0.6f).OnComplete(() => {
				Destroy(obj);
				if (bLast && onArrived != null) {
					onArrived();
				}
			});
			yield return new WaitForSeconds(0.05f);
		}
	}

	public void playFireworks(int count) {
		// Without the prefab, empty objects are still created and removed on the same schedule.
		GameObject prefab = MyUtils.getPrefab("fireworks");
		Transform parent = effectLayer != null ? effectLayer : transform;
		Vector3 center = Camera.main != null ? Camera.main.transform.position : Vector3.zero;
		for (int i = 0; i < count; i++) {
			GameObject obj = prefab != null ? Instantiate(prefab) as GameObject : new GameObject();
			obj.name = "Fireworks";
			obj.transform.SetParent(parent);
			// Placed within a third of the view width either side of the camera's centre, and up
			// to a third of the height above it.
			obj.transform.position = new Vector2(center.x + MyUtils.randomWithin(-worldSize.x / 3f, worldSize.x / 3f),
					center.y + MyUtils.randomWithin(0f, worldSize.y / 3f));
			// Removal is staggered: 2 s, 2.3 s, 2.6 s and so on.
			Destroy(obj, 2f + i * 0.3f);
		}
	}
	#endregion

	#region indicators and dragging arrow
	public GameObject indicatedTarget {
		get { return _indicatedTarget; }
	}

	public void setIndicatedTarget(GameObject target) {
		_indicatedTarget = target;
	}

	// an arrow pointing at a target; direction flips the arrow, bWorldObject places it in the world
	public GameObject showIndicatorAtTarget(GameObject target, Vector2 offset) {
		return showIndicatorAtTarget(target, offset, Vector2.one);
	}

	public GameObject showIndicatorAtTarget(GameObject target, Vector2 offset, Vector2 direction,
			bool bBlink = false, bool bShowMask = false, bool bWorldObject = false, bool bKeepTarget = false) {
		if (target == null) {
			logWarning("indicator target is null!");
			return null;
		}
		GameObject obj = createIndicator(bWorldObject);
		Vector2 pos = target.transform.position;
		if (bWorldObject) {
			// The offset is given in UI pixels; for a world indicator it is divided by 100, so
			// (50, 100) becomes (0.5, 1) units.
			offset /= 100f;
		}
		obj.transform.position = pos + offset;
		// direction works as a scale: (−1, 1) mirrors the arrow and (1, −1) turns it upside down.
		obj.transform.localScale = new Vector3(direction.x, direction.y, 1f);
		if (bBlink) {
			// Blinking is a scale tween to 1.2× that loops forever until clearIndicators kills it.
			obj.transform.DOScale(new Vector3(direction.x * 1.2f, direction.y * 1.2f, 1f), 0.5f).SetLoops(-1);
		}
		if (bShowMask) {
			showTargetedMask(pos, 2f);
		}
		// bKeepTarget keeps an existing indicated target, so a second arrow doesn't change which
		// object onClickObjectRoutine lets through during the tutorial.
		if (!bKeepTarget || _indicatedTarget == null) {
			_indicatedTarget = target;
		}
		return obj;
	}

	// an arrow in the middle of the screen pointing in a direction
	public void showIndicator(Vector3 dir) {
		GameObject obj = createIndicator(false);
		Vector2 ss = MyUtils.getScreenSize();
		obj.transform.position = new Vector2(ss.x / 2f, ss.y / 2f);
		// The angle comes from the direction: (0, 1) gives 90° and (−1, 0) gives 180°.
		float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
		obj.transform.rotation = Quaternion.Euler(0f, 0f, angle);
	}

	private GameObject createIndicator(bool bWorldObject) {
		GameObject obj;
		Sprite spr = MyUtils.getSpriteFromSheet("indicator");
		if (bWorldObject) {
			obj = new GameObject("Indicator");
			obj.transform.SetParent(effectLayer != null ? effectLayer : transform);
			SpriteRenderer sr = obj.AddComponent<SpriteRenderer>();
			sr.sprite = spr;
			sr.sortingOrder = 9999;
		} else {
			obj = new GameObject("Indicator");
			obj.transform.SetParent(UICanvas != null ? UICanvas.transform : transform);
			Image img = obj.AddComponent<Image>();
			img.sprite = spr;
			img.raycastTarget = false;
		}
		// Tracked so that clearIndicators removes every arrow.
		indicators.Add(obj);
		return obj;
	}

	public void clearIndicators() {
		foreach (GameObject obj in indicators) {
			if (obj != null) {
				// The tweens are killed first so the looping blink stops before its transform is
				// destroyed.
				obj.transform.DOKill();
				Destroy(obj);
			}
		}
		indicators.Clear();
		_indicatedTarget = null;
	}

	// a dark mask with a hole around a world position
	public void showTargetedMask(Vector2 pos, float radius) {
		// Created once and reused; later calls only move and scale it.
		if (targetedMask == null) {
			targetedMask = new GameObject("TargetedMask");
			targetedMask.transform.SetParent(effectLayer != null ? effectLayer : transform);
			SpriteRenderer sr = targetedMask.AddComponent<SpriteRenderer>();
			sr.sprite = MyUtils.getSpriteFromSheet("targeted_mask");
			sr.sortingOrder = 9000;
		}
		targetedMask.transform.position = pos;
		// The radius is used directly as the scale.
		targetedMask.transform.localScale = new Vector3(radius, radius, 1f);
		targetedMask.SetActive(true);
	}

	public void hideTargetedMask() {
		setActive(targetedMask, false);
	}

	public void createDraggingArrow(Color color) {
		// Only one arrow exists; a new one replaces the old.
		removeDraggingArrow();
		draggingArrow = new GameObject("DraggingArrow");
		draggingArrow.transform.SetParent(effectLayer != null ? effectLayer : transform);
		SpriteRenderer sr = draggingArrow.AddComponent<SpriteRenderer>();
		sr.sprite = MyUtils.getSpriteFromSheet("dragging_arrow");
		sr.color = color;
		sr.sortingOrder = 9999;
	}

	// stretch the arrow from one point to another
	public void updateDraggingArrow(Vector2 from, Vector3 to) {
		if (draggingArrow == null) {
			return;
		}
		Vector2 d = new Vector2(to.x - from.x, to.y - from.y);
		// Position, angle and x scale come from the segment: (0, 0) to (3, 4) gives position (1.5,
		// 2), about 53.1° and scale 5. The z of to is ignored.
		draggingArrow.transform.position = from + d / 2f;
		draggingArrow.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
		draggingArrow.transform.localScale = new Vector3(d.magnitude, 1f, 1f);
	}

	public void removeDraggingArrow() {
		if (draggingArrow != null) {
			Destroy(draggingArrow);
			draggingArrow = null;
		}
	}

	public bool isDraggingArrowExisted() {
		return draggingArrow != null;
	}
	#endregion

	#region camera
	public virtual void moveCamera(Vector2 endPos) {
		Camera cam = Camera.main;
		if (cam != null) {
			Vector3 p = new Vector3(endPos.x, endPos.y, cam.transform.position.z);
			// The running tween is killed first, so a new move starts from where the camera is
			// now.
			cam.transform.DOKill();
			cam.transform.DOMove(p, CAMERA_MOVE_DURATION);
		}
	}

	public virtual void setCameraPosition(Vector2 endPos) {
		Camera cam = Camera.main;
		if (cam != null) {
			cam.transform.DOKill();
			// z is kept so the camera stays at its depth.
			cam.transform.position = new Vector3(endPos.x, endPos.y, cam.transform.position.z);
		}
	}

	public void shiftCamera(Vector2 offset) {
		Camera cam = Camera.main;
		if (cam != null) {
			// Shifts from the current position, not from the end of a move that is still running.
			Vector2 p = cam.transform.position;
			moveCamera(p + offset);
		}
	}
	#endregion

	#region tutorial and story
	public bool isShowingTutorial() {
		return tutorial != null && tutorial.gameObject.activeSelf;
	}

	public int getTutorialState() {
		return tutorial != null ? tutorial.state : 0;
	}

	public void showTutorial(int state) {
		if (tutorial == null) {
			logWarning("there is no tutorial!");
			return;
		}
		// goes on only from the state before it; the tutorial shows and hides itself
		tutorial.play(state);
	}

	public GameObject getTargetTutorialPanel() {
		return tutorialPanel;
	}

	public void showTutorialPanel() {
		showTutorialPanel(2f);
	}

	// the panel stays at least aRemainTime, then a click hides it
	public void showTutorialPanel(float aRemainTime) {
		if (tutorialPanel != null) {
			tutorialPanelRemain = aRemainTime;
			tutorialPanel.SetActive(true);
			tutorialPanel.transform.SetAsLastSibling();
		}
	}

	public void showStory(StoryView.Index index) {
		if (GameData.instance != null) {
			// The story is marked as triggered even when there is no story view.
			GameData.instance.setStoryTriggered(index);
		}
		if (storyView != null) {
			// The game is paused before the story shows; nothing here resumes it.
			pause();
			storyView.index = index;
			storyView.gameObject.SetActive(true);
		}
	}
	#endregion

	#region auto save
	// called each second by tick(): save every AUTO_SAVE_INTERVAL seconds
	public void processAutoSaveRoutine() {
		TempData td = TempData.instance;
		if (td == null) {
			return;
		}
		// Counts down even when saving isn't allowed, and restarts at 180 each time it reaches 0.
		td.autoSaveRemain--;
		if (td.autoSaveRemain <= 0) {
			td.autoSaveRemain = AUTO_SAVE_INTERVAL;
			// as the scene's own saves: none in tutorial mode
			if (isAbleToSaveData() && !bTutorialEnabled) {
				GameData.save();
				showSavingMask(true);
			}
		}
	}
	#endregion

	#region log
	public void log(string str) {
		MyUtils.log(str);
	}

	public void logWarning(string str) {
		MyUtils.logWarning(str);
	}

	public void logError(string str) {
		MyUtils.logError(str);
	}

	/// <summary>
	/// SetActive that does nothing for a null object, used for the optional scene objects.
	/// </summary>
	private static void setActive(GameObject obj, bool bActive) {
		if (obj != null) {
			obj.SetActive(bActive);
		}
	}
	#endregion
}
