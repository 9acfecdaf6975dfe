/*
 * Handles the shop scene's player input: clicks on scene objects, toolbar buttons and mode
 * switches, which open dialogs, toggle persisted preferences, buy carriages and land, open or
 * close the shop door, drive item makers, or leave for another scene. Most object clicks go
 * through onClickObjectRoutine with a callback, and purchases go through confirm or confirmCust,
 * so the real change happens in a callback after the player agrees. While a tutorial is showing,
 * most actions are blocked with showDisableUIMsg unless the tutorial is at the one state that
 * expects them. Shared flags such as bLeaving, bEditMode, bDoorAnimating, bGoingToWakeEmployee,
 * bHasTriggerMaker and selectedLandIndex carry state between a click and its later callbacks.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Purchasing;
using GameStatistics;
using MiniJSON;
using UnityEngine.Advertisements;
using DG.Tweening;

#pragma warning disable 0219, 0414

public partial class GameScene : MyScene
{
	private void playEnterMirrorWorldAnimation() {
		// bLeaving makes the transition one-shot, so repeated triggers during the two-second
		// animation do not start a second tween or scene change.
		if(bLeaving) {
			return;
		}
		this.bLeaving = true;
		this.pause();
		SoundManager.play("enter_mirror_world");
		PolyNavAgent pa = player.GetComponent<PolyNavAgent>();
		// The navigation agent is removed so pathfinding no longer moves the player while the
		// DOTween move pulls it into the crystal ball.
		Destroy(pa);

		float duration = 2.0f;
		// The very high sorting order keeps the shrinking player drawn above the other scene
		// objects on the way to the ball.
		player.setSortingOrder(30000);
		player.rotate(30f);
		player.shrink(duration);

		Vector3 targetPos = crystalBall.transform.position;
		// The scene change runs only when the move tween completes, so the rotate, shrink and move
		// all share the same two-second duration.
		player.transform.DOMove(targetPos, duration).OnComplete(() => {
			Singleton<GameManager>.Instance.changeScene("MirrorScene", true);
		});
	}

	private void onClickPrizeCup(MyObject myobj) {
		onClickObjectRoutine(myobj, () => {
			achievementDlg.show();

		});
	}

	private void onClickHandbook(MyObject myobj) {
		onClickObjectRoutine(myobj, () => {
			showMonsterListDialog(MonsterListDialog.Function.Handbook);

		});
	}

	private void onClickGiftBox(MyObject myobj) {
		onClickObjectRoutine(myobj, () => {
			dailyRewardDlg.show();
		});
	}

	public void doArena() {
		if (isShowingTutorial()) {
			showDisableUIMsg();
			return;
		}
		// bLeaving is shared with the mirror-world transition, so only the first of several leave
		// requests changes scene.
		if (!bLeaving) {
			bLeaving = true;
			SoundManager.play("beep", 0);
			Singleton<GameManager>.Instance.changeScene("ArenaScene", false);
		}
	}

	public void showDailyReportDialog() {
		dailyReportDlg.show();
	}

	/// <summary>
	/// Pauses the game and shows the day's figures in an alert; closing the alert resumes play and
	/// pays employee salaries, so wages are paid only after the player has seen the report.
	/// </summary>
	public void showDailyReportAlert(DailyReport data) {
		pause();
		SoundManager.play("daily_report");

		string reportText = string.Empty;
		reportText += "<color='#c8c8c8ff'>✔ " + data.getDateString() + " " + MyUtils.getString("S_REPORT") + "</color>";
		reportText += "\n-------------------------";
		reportText += "\n" + buildDailyReportDataText("S_REPORT_VISITS", data.visits.ToString(), MyColor.parameterColor);
		reportText += "\n" + buildDailyReportDataText("S_REPORT_SOLD_COUNT", data.soldCount.ToString(), MyColor.parameterColor);
		reportText += "\n" + buildDailyReportDataText("S_REPORT_INCOME", data.income + " G", MyColor.parameterColor);
		reportText += "\n" + buildDailyReportDataText("S_REPORT_COST", data.cost + " G", MyColor.parameterColor);
		reportText += "\n-------------------------";

		// Net income picks the colour: with income 500 and cost 800, net is -300, shown as "-300
		// G" in light red; zero or more is light green.
		int net = data.income - data.cost;
		UnityEngine.Color netColor = (net >= 0) ? MyColor.lightGreen : MyColor.lightred;
		reportText += "\n" + buildDailyReportDataText("S_REPORT_NET_INCOME", net + " G", netColor);

		alert(reportText, TextAnchor.MiddleLeft, () => {
			resume(false);
			player.paySalary();
		}, null, null, true);
		// The alert cannot be closed for the first 2 seconds and hides itself after 10, which then
		// also runs the resume and salary callback.
		alertDlg.setClosableDelay(2f);
		alertDlg.autoHideDuration = 10f;
	}

	/// <summary>
	/// Builds one "label: value" line; the colour tag is applied while the {0} placeholder is still
	/// in the text, and string.Format then puts the value inside it.
	/// </summary>
	private string buildDailyReportDataText(string fieldKey, string valueStr, Color paramColor) {
		string text = MyUtils.getString(fieldKey) + ": {0}";
		text = StringUtils.appendColorTagForParameter(text, paramColor);
		text = string.Format(text, valueStr);
		return text;
	}

	public void doShowEquipmentListDialog() {
		if (isShowingTutorial()) {
			// During a tutorial the equipment list opens only when the tutorial is pointing at the
			// equipment button.
			if (indicatedTarget != btnEquipment) {
				showDisableUIMsg();
				return;
			}
		}

		// Hides the tutorial overlay so it does not cover the sliding dialog; the next tutorial
		// step is shown afterwards if the tutorial is on.
		if (this.tutorial.isActiveAndEnabled) {
			this.tutorial.gameObject.SetActive(false);
		}
		this.eqListDlg.show(MyDialog.AnimationMode.Slide);

		if (bTutorialEnabled) {
			clearIndicators();
			showTutorial(GENERATE_MONSTER_CHANCE_MIN);
		}
	}

	public void doShowSkillTreeDialog() {
		if (isShowingTutorial()) {
			showDisableUIMsg();
			return;
		}
		this.skillTreeDlg.show(MyDialog.AnimationMode.Slide);
		// The skill tree pauses the game and shows the paused label, unlike the analytics dialog,
		// which leaves time running.
		this.pause();
		updatePauseButton(false);
		this.lblPaused.SetActive(true);
	}

	public void doShowAnalyticsDialog() {
		if (isShowingTutorial()) {
			showDisableUIMsg();
			return;
		}
		this.analyticsDlg.show(MyDialog.AnimationMode.Slide);
	}

	public bool isInEditMode() {
		return this.bEditMode;
	}

	public void doSwitchEditMode() {
		doSwitchEditMode(null);
	}

	/// <summary>
	/// Toggles edit mode, where equipment can be rearranged on a grid and the normal shop UI is
	/// hidden; leaving edit mode restores that UI and resumes play.
	/// </summary>
	public void doSwitchEditMode(MyObject myobj) {
		if (isShowingTutorial()) {
			// Inside a tutorial, leaving edit mode is allowed only at state 22 and entering it
			// only at the state held in GRID_ROWS.
			if (this.bEditMode) {
				if (this.tutorial.state != 22) {
					showDisableUIMsg();
					return;
				}
			}
			else {
				if (this.tutorial.state != GRID_ROWS) {
					showDisableUIMsg();
					return;
				}
			}
		}

		SoundManager.play("beep");

		this.bEditMode = !this.bEditMode;
		if (this.bPaused) {
			this.lblPaused.SetActive(false);
		}
		// Any object being dragged is dropped so no drag carries across the mode change.
		this.draggingObj = null;

		for (int i = 0; i < this.equipments.Count; ++i) {
			var obj = this.equipments[i];
			// Equipment stops acting as a navigation obstacle in edit mode and becomes one again
			// when edit mode ends.
			obj.GetComponent<PolyNavObstacle>().enabled = !this.bEditMode;
		}

		if (this.bEditMode) {
			this.pause();
			hideAllMonsters();
			resetNewEquipmentNumber();

			this.playerInfoPanel.hide();
			this.lblPaused.SetActive(false);
			this.weaponMaker.hide();
			this.armorMaker.hide();
			this.potionMaker.hide();
			this.crystalBall.SetActive(false);
			this.prizeCup.SetActive(false);
			this.giftBox.SetActive(false);
			this.handbook.SetActive(false);
			this.storeSign.SetActive(false);
			this.reviewBoard.SetActive(false);
			this.adBoard.SetActive(false);
			this.toolbar.SetActive(false);
			this.drawingBoard.SetActive(false);
			this.btnMarketArea.SetActive(false);
			this.btnMapArea.SetActive(false);
			this.btnArenaArea.SetActive(false);
			this.eventArea.SetActive(false);
			this.funcArea.SetActive(false);
			this.gameTimeView.gameObject.SetActive(false);
			hideCarriages();

			bool bLeftUnlocked = GameData.instance.isShopLandUnlocked(1);
			bool bRightUnlocked = GameData.instance.isShopLandUnlocked(2);

			this.stashArea.SetActive(true);
			this.gridArea.SetActive(true);
			this.editModePanel.SetActive(true);

			// Camera shift buttons show only on non-PC resolutions, and only when camera follow is
			// on and no tutorial is running; on PC the camera methods below do nothing anyway.
			if (! GameManager.isResolutionForPC()) {
				bool b = this.bCameraFollow && !this.bTutorialEnabled;
				btnShiftCameraLeft.SetActive(b);
				btnShiftCameraRight.SetActive(b);
			}
			else {
				btnShiftCameraLeft.SetActive(false);
				btnShiftCameraRight.SetActive(false);
			}

			// The decoration-effect view always starts off in edit mode, and clearing
			// bDidCreateDecorationTextMesh makes its first switch-on build the display again.
			this.bShowDecorationEffect = false;
			this.bDidCreateDecorationTextMesh = false;
			updateSwitchDecorationEffectButton(this.bShowDecorationEffect);

			showStashEquipmentList(true);
			initOccupiedGrids(false);

			for (int i = 0; i < this.equipments.Count; ++i) {
				var obj = this.equipments[i];
				obj.onEnterEditMode();
			}

			// Objects on the garbage layer are hidden while editing and shown again when edit mode
			// ends.
			foreach (Transform child in garbageLayer) {
				child.gameObject.SetActive(false);
			}

			clearAllCraftingItemPanels();
			initDecorationEffects(false);

			if (bTutorialEnabled) {
				showTutorial(19);
			}
		}
		else {
			showAllMonsters();
			this.resume(false);
			this.playerInfoPanel.show(false);
			if (Tutorial.isFinishedBasic()) {
				makeCameraFollow();
			}
			updatePauseButton(true);
			destroyDecorationEffectDisplay();
			this.bShowDecorationEffect = false;
			this.bDidCreateDecorationTextMesh = false;

			this.weaponMaker.show();
			this.armorMaker.show();
			this.potionMaker.show();
			this.crystalBall.SetActive(true);
			this.prizeCup.SetActive(true);
			// The gift box is not re-shown on the Steam platform.
			if (! GameManager.isPlatformSteam()) {
				this.giftBox.SetActive(true);
			}
			this.handbook.SetActive(true);
			this.storeSign.SetActive(true);
			this.reviewBoard.SetActive(true);
			this.adBoard.SetActive(true);
			this.toolbar.SetActive(true);

			updateDrawingBoard();

			// Market, event, function and time areas come back only once the basic tutorial is
			// finished, and the map button only after the advanced tutorial.
			if (Tutorial.isFinishedBasic()) {
				btnMarketArea.SetActive(true);
				this.eventArea.SetActive(true);
				this.funcArea.SetActive(true);
				this.gameTimeView.gameObject.SetActive(true);
			}
			if (Tutorial.isFinishedAdvance()) {
				btnMapArea.SetActive(true);
			}

			updateEventArea();

			initCarriages();
			hideStashEquipments();

			this.stashArea.SetActive(false);
			this.gridArea.SetActive(false);
			this.editModePanel.SetActive(false);
			for (int i = 0; i < this.equipments.Count; ++i) {
				var obj = this.equipments[i];
				obj.onLeaveEditMode();
			}

			hideSpecialDecorationAura();

			foreach (Transform child in garbageLayer) {
				child.gameObject.SetActive(true);
			}

			updateToolbar();

			if (bTutorialEnabled) {
				showTutorial(23);
			}
			else {
				// Each equipment tutorial is tried in order, and the first one that reports it was
				// shown stops the chain, so at most one appears per exit from edit mode.
				bool bShown = showEquipmentTutorial(Equipment.Type.Decomposer);
				if (!bShown) {
					bShown = showEquipmentTutorial(Equipment.Type.Repairer);
				}
				if (!bShown) {
					bShown = showEquipmentTutorial(Equipment.Type.Enchanter);
				}
				if (!bShown) {
					bShown = showEquipmentTutorial(Equipment.Type.Transformer);
				}
				if (!bShown) {
					bShown = showEquipmentTutorial(Equipment.Type.OperatingTable);
				}
			}
		}
	}

	public bool isAutoHauling() {
		return this.bAutoHauling;
	}

	public bool isRecommendable() {
		return this.bRecommendable;
	}

	public bool isSolicitable() {
		return this.bSolicitable;
	}

	/// <summary>
	/// Camera follow is always reported off on PC resolutions, whatever the saved preference.
	/// </summary>
	public bool isCameraFollowing() {
		if (GameManager.isResolutionForPC()) {
			return false;
		}
		return this.bCameraFollow;
	}

	/// <summary>
	/// On PC resolutions camera moves are ignored; otherwise the base scene moves the camera.
	/// </summary>
	override public void moveCamera(UnityEngine.Vector2 endPos) {
		if (GameManager.isResolutionForPC()) {
			return;
		}
		base.moveCamera(endPos);
	}

	override public void setCameraPosition(UnityEngine.Vector2 endPos) {
		if (GameManager.isResolutionForPC()) {
			return;
		}
		base.setCameraPosition(endPos);
	}

	public void doShowTutorialPanel() {
		SoundManager.playClickButton();
		showTutorialPanel();
	}

	/// <summary>
	/// Each switch flips its flag, saves it to UserPref, retints its button and, only when turned
	/// on, shows a tip growl; the tip count check lets the tip show for counts 0 to 9, so ten times
	/// in all.
	/// </summary>
	public void doSwitchAutoHauling() {
		SoundManager.playClickButton();

		this.bAutoHauling = ! this.bAutoHauling;
		UserPref.setAutoHauling(this.bAutoHauling);
		updateFuntionalButtonDisplay(btnSwitchAutoHauling, bAutoHauling);

		if (this.bAutoHauling) {
			string tipKey = "S_GROWL_AUTO_HAULING_ENABLED";
			int count = GameData.instance.getTipCount(tipKey);
			if (count < 10) {
				GameData.instance.increaseTipCount(tipKey);
				growl(tipKey);
			}
		}
	}

	public void doSwitchRecommendItem() {
		SoundManager.playClickButton();

		bRecommendable = ! bRecommendable;
		UserPref.setRecommendable(bRecommendable);
		updateFuntionalButtonDisplay(btnSwitchRecommend, bRecommendable);

		if (bRecommendable) {
			string tipKey = "S_GROWL_RECOMMEND_ITEM_MODE_ENABLED";
			int count = GameData.instance.getTipCount(tipKey);
			if (count < 10) {
				GameData.instance.increaseTipCount(tipKey);
				growl(tipKey);
			}
		}
	}

	public void doSwitchSolicit() {
		SoundManager.playClickButton();

		bSolicitable = ! bSolicitable;
		UserPref.setSolicitable(bSolicitable);
		updateFuntionalButtonDisplay(btnSwitchSolicit, bSolicitable);

		if (bSolicitable) {
			string tipKey = "S_GROWL_SOLICIT_MODE_ENABLED";
			int count = GameData.instance.getTipCount(tipKey);
			if (count < 10) {
				GameData.instance.increaseTipCount(tipKey);
				growl(tipKey);
			}
		}
	}

	public void doSwitchCameraFollow() {
		SoundManager.playClickButton();

		bCameraFollow = ! bCameraFollow;
		UserPref.setCameraFollow(bCameraFollow);
		updateFuntionalButtonDisplay(btnSwitchCameraFollow, bCameraFollow);

		if (bCameraFollow) {
			// Turning follow on starts following at once, and turning it off stops it, so the
			// camera matches the saved flag.
			makeCameraFollow();

			string tipKey = "S_GROWL_CAMERA_FOLLOW_MODE_ENABLED";
			int count = GameData.instance.getTipCount(tipKey);
			if (count < 10) {
				GameData.instance.increaseTipCount(tipKey);
				growl(tipKey);
			}
		}
		else {
			stopCameraFollow();
		}
	}

	/// <summary>
	/// An enabled button's image is tinted (0,255,200) at alpha 200, and a disabled one plain white
	/// at alpha 64, so it looks faded.
	/// </summary>
	private void updateFuntionalButtonDisplay(GameObject btn, bool bEnabled) {
		GameObject imgObj = btn.transform.Find("Image").gameObject;
		UnityEngine.Color32 color = (bEnabled)?(new UnityEngine.Color32(0, 255, 200, 200)):(new UnityEngine.Color32(255, 255, 255, 64));
		MyUtils.setColor(imgObj, color);
	}

	public void doShiftRightDisplayPanel(MyObject myobj) {
		SoundManager.play("beep");

		GameObject displayPanel = this.stashArea.transform.Find("Display Panel").gameObject;
		var sc = displayPanel.GetComponent<Scrollable>();
		// Shifts are ignored while the panel is still animating a previous shift, so quick clicks
		// cannot stack.
		if (sc != null && ! sc.isAnimating()) {
			sc.shiftRight();
		}
	}

	public void doShiftLeftDisplayPanel(MyObject myobj) {
		SoundManager.play("beep");

		GameObject displayPanel = this.stashArea.transform.Find("Display Panel").gameObject;
		var sc = displayPanel.GetComponent<Scrollable>();
		if (sc != null && ! sc.isAnimating()) {
			sc.shiftLeft();
		}
	}

	public void doSwitchDisplayStashEquipments(MyObject myobj) {
		SoundManager.play("beep");

		// The preference is the source of truth here: it is read, inverted and saved, and the
		// shift buttons and stash list follow the new value.
		bool bEnabled = UserPref.getDisplayStashEquipments();
		bEnabled = ! bEnabled;
		UserPref.setDisplayStashEquipments(bEnabled);

		GameObject btn = this.stashArea.transform.Find("Switch View Button").gameObject;
		GameObject shiftLeftBtn = this.stashArea.transform.Find("Shift Left Button").gameObject;
		GameObject shiftRightBtn = this.stashArea.transform.Find("Shift Right Button").gameObject;
		GameObject switchBtnSprite = btn.transform.Find("Sprite").gameObject;
		if (bEnabled) {
			shiftLeftBtn.SetActive(true);
			shiftRightBtn.SetActive(true);
			showStashEquipmentList(true);

			MyUtils.setColor(switchBtnSprite, MyColor.skyblue);
		}
		else {
			shiftLeftBtn.SetActive(false);
			shiftRightBtn.SetActive(false);
			hideStashEquipments();

			MyUtils.setColor(switchBtnSprite, MyColor.white);
		}
	}

	public void doSwitchViewDecorationEffect(MyObject myobj) {
		SoundManager.play("beep");

		this.bShowDecorationEffect = ! this.bShowDecorationEffect;
		updateSwitchDecorationEffectButton(this.bShowDecorationEffect);

		// The decoration display is built on the first switch-on after entering or leaving edit
		// mode; later switches only show or hide what exists. This tip shows at most three times.
		if (! this.bDidCreateDecorationTextMesh && this.bShowDecorationEffect) {
			this.bDidCreateDecorationTextMesh = true;
			initDecorationEffects(false);
		}
		else {
			updateDecorationEffectDisplay(this.bShowDecorationEffect);
		}

		if (this.bShowDecorationEffect) {
			string tipKey = "S_GROWL_SWITCH_DECORATION_EFFECT";
			int count = GameData.instance.getTipCount(tipKey);
			if (count < 3) {
				GameData.instance.increaseTipCount(tipKey);
				growl(tipKey);
			}
		}
	}

	private void updateSwitchDecorationEffectButton(bool bEnabled) {
		Transform btnTr = this.stashArea.transform.Find("Switch Decoration Effect Button");
		GameObject shinyObj = btnTr.transform.Find("Shiny").gameObject;
		GameObject shiny2Obj = btnTr.transform.Find("Shiny2").gameObject;
		GameObject spriteObj = btnTr.transform.Find("Sprite").gameObject;
		UnityEngine.Color color = (bEnabled)?MyColor.white:MyColor.gray;
		MyUtils.setColor(spriteObj, color);
		MyUtils.setColor(shinyObj, color);
		MyUtils.setColor(shiny2Obj, color);
	}

	private void doDesignShop(MyObject myobj) {
		showDesignShopDialog();
	}

	public void doShowMaterials() {
		// During a tutorial the materials list is allowed only at state 5; the dialog's GUI is
		// then disabled and tutorial step 6 follows after a delay.
		if (isShowingTutorial() && this.tutorial.state != 5) {
			showDisableUIMsg();
			return;
		}
		showMaterialListDlg();

		if (bTutorialEnabled) {
			this.materialListDlg.disableGUI();
			clearIndicators();
			MyUtils.delayProcess(GRID_SIZE, ()=> {
				showTutorial(6);
			});
		}
	}

	public void doShowEmployees() {
		if (isShowingTutorial()) {
			showDisableUIMsg();
			return;
		}
		showEmployeeListDlg();
	}

	public void doShowCustomers() {
		if (isShowingTutorial()) {
			// During a tutorial the customer list opens only at state 60, and the indicators are
			// cleared before it does.
			if (this.tutorial.state != 60) {
				showDisableUIMsg();
				return;
			}
			clearIndicators();
		}
		showMonsterListDialog(MonsterListDialog.Function.Normal);
	}

	public void updateMonsterListDialog() {
		if (this.monsterListDlg.isVisible()) {
			this.monsterListDlg.updateDisplay();
		}
	}

	private void onClickAdPanel(MyObject myobj) {
		onClickObjectRoutine(myobj, () => {
			showStrategyDialog();

		});
	}

	private void onClickSign(MyObject myobj) {
		onClickObjectRoutine(myobj, () => {
			reviewListDlg.show(MyDialog.AnimationMode.Slide);

		});
	}

	private void onClickDrawingBoard(MyObject myobj) {
		onClickObjectRoutine(myobj, () => {
			showDrawBoardDialog();
			
		});
	}

	/// <summary>
	/// Buying a carriage: with none owned it needs level 25 and 100000 gold, with one owned level
	/// 50 and 300000 gold, and with two the click does nothing.
	/// </summary>
	private void onClickHay(MyObject myobj) {
		onClickObjectRoutine(myobj, () => {
			int currCount = GameData.instance.carriageCount;
			if (currCount >= 2) {// max count is 2.
				return;
			}

			int reqLv = 9999;
			int cost = 9999999;
			if (currCount < 1) {
				reqLv = 25;
				cost = 100000;
			}
			else if (currCount < 2) {
				reqLv = 50;
				cost = 300000;
			}

			int playerLv = GameData.instance.getPlayerLevel();
			int currMoney = GameData.instance.playerData.money;
			if (playerLv >= reqLv) {
				UnityEngine.Sprite icon = MyUtils.getSpriteFromSheet("icon_gold");
				string costStr = cost.ToString();
				confirmCust("S_CONFIRM_PURCHASE_CARRIAGE", ()=>{
					// Money is checked and taken only after the player confirms; if decreaseMoney
					// fails, nothing is bought and a not-enough-money alert shows.
					if (GameData.instance.decreaseMoney(cost)) {
						if (GameData.instance.increaseCarriageCount()) {
							SoundManager.play("buy");
							showPlayerInfo(true);
							// Carriages are rebuilt first so the new one is active, and the magic
							// effect plays only on carriages active in the hierarchy.
							initCarriages();

							GameObject carriage1 = carriagePanel.transform.Find("Carriage 1").gameObject;
							GameObject carriage2 = carriagePanel.transform.Find("Carriage 2").gameObject;
							if (carriage1.activeInHierarchy) {
								this.playCastMagicAnimation(carriage1, 2f);
							}
							if (carriage2.activeInHierarchy) {
								this.playCastMagicAnimation(carriage2, 2f);
							}
							SoundManager.play("cast_magic_5");
						}
						else {
							logWarning("increase carriage count failed!");
						}
					}
					else {
						alert("S_GROWL_MONEY_IS_NOT_ENOUGH");
						SoundManager.playError();
					}
				}, null, icon, costStr);
			}
			else {
				string msg = MyUtils.getString("S_ALERT_PLAYER_LEVEL_IS_NOT_ENOUGH_REQ_LEVEL", reqLv);
				alert(msg);
				SoundManager.playError();
			}

		});
	}

	private void onClickCarriage(MyObject myobj) {
		onClickObjectRoutine(myobj, () => {
			travelDlg.show(4);
		});
	}

	/// <summary>
	/// Land purchase is allowed while unpaused, or during the expand tutorial even if paused;
	/// custValue gives the land index, and values of zero or less are ignored.
	/// </summary>
	private void onClickLandSaleBoard(MyObject myobj) {
		if (! isPaused() || tutorial.isExpandTutorial()) {
			int index = myobj.custValue;
			if (index > 0) {
				// selectedLandIndex is kept in a field because confirmedPurchaseLand runs later as
				// the confirm callback and reads it from there.
				this.selectedLandIndex = index;
				int reqLv = 999;
				int cost = 99999999;
				// Land 1 needs level 25 and costs 200000, land 2 needs level 50 and costs 600000;
				// confirmedPurchaseLand repeats these costs, so both tables must be changed
				// together.
				if (this.selectedLandIndex == 1) {
					reqLv = 25;
					cost = 200000;
				}
				else if (this.selectedLandIndex == 2) {
					reqLv = 50;
					cost = 600000;
				}

				onClickObjectRoutine(myobj, () => {
					int playerLv = GameData.instance.getPlayerLevel();
					if (playerLv < reqLv) {
						string msg = MyUtils.getString("S_ALERT_PLAYER_LEVEL_IS_NOT_ENOUGH_REQ_LEVEL", reqLv);
						alert(msg);
						SoundManager.playError();
					}
					else {
						string buyMsg = MyUtils.getString("S_CONFIRM_PURCHASE_LAND");
						UnityEngine.Sprite costIcon = MyUtils.getSpriteFromSheet("icon_gold");
						string costStr = cost.ToString();
						confirmCust(buyMsg, this.confirmedPurchaseLand, this.cancelPurchaseLand, costIcon, costStr);
					}
				});
			}
		}
	}

	/// <summary>
	/// Cancelling during the expand tutorial moves it on to step 1704, the same step a confirmed
	/// purchase leads to.
	/// </summary>
	private void cancelPurchaseLand() {
		if (tutorial.isExpandTutorial()) {
			showTutorial(1704);
		}
	}

	private void confirmedPurchaseLand() {
		if (this.selectedLandIndex > 0) {
			int cost = 99999999;
			if (this.selectedLandIndex == 1) {
				cost = 200000;
			}
			else if (this.selectedLandIndex == 2) {
				cost = 600000;
			}

			// Money is taken before the land is unlocked; the shop display and occupied grids are
			// then rebuilt so the new land can be used.
			if (GameData.instance.decreaseMoney(cost)) {
				GameData.instance.unlockShopLand(this.selectedLandIndex);
				initShopDisplay();
				initOccupiedGrids(true);

				GameObject wildLandPanel = getWildLandPanel(this.selectedLandIndex);
				wildLandPanel.SetActive(false);

				// play animation.
				Transform boardTr = wildLandPanel.transform.Find("board");
				if (boardTr != null) {
					var pos = boardTr.position;
					// Plays a 5 by 3 grid of 15 magic effects around the sale board: x offsets run
					// -2.4 to 2.4 and y offsets -1.2 to 1.2 in 1.2 steps, at sorting order 30000.
					for (int i = 0; i < 5; ++i) {
						for (int j = 0; j < 3; ++j) {
							Vector3 mpos = pos;
							mpos.x += (i-2) * 1.2f;
							mpos.y += (j-1) * 1.2f;
							this.playCastMagicAnimation((Vector2)mpos, 30000, 1f);
						}
					}
				}
				SoundManager.play("cast_magic_5");
				showPlayerInfo(true);

				SoundManager.play("say_yes");
				player.showEmotion(MonsterSprite.Emotion.Happy);
			}
			else {
				alert("S_ALERT_MONEY_IS_NOT_ENOUGH");
				SoundManager.playError();
			}
		}
		else {
			logWarning("selectedLandIndex value is wrong: " + this.selectedLandIndex);
		}

		if (tutorial.isExpandTutorial()) {
			showTutorial(1704);
		}
	}

	private GameObject getWildLandPanel(int index) {
		return this.wildLandPanel.transform.Find("Panel " + index).gameObject;
	}


	private void onClickDoorSwitch(MyObject myobj) {
		// The door cannot be switched while it is still moving or in edit mode, which stops a
		// second switch from starting overlapping door tweens.
		if (this.bDoorAnimating || this.bEditMode) {
			growl("S_GROWL_DISABLE_UI_TEMPORARILY");
			return;
		}

		onClickObjectRoutine(myobj, () => {
			// The confirm text depends on the current state: a closed shop asks to open, an open
			// one asks to close.
			string confirmKey = (TempData.instance.bShopClosed)?"S_CONFIRM_OPEN_SHOP":"S_CONFIRM_CLOSE_SHOP";
			confirm(confirmKey, this.confirmedSwitcher);
		});

		if (tutorial.isCloseShopTutorial()) {
			tutorial.play(1407, false, 0f, false);
		}
	}

	/// <summary>
	/// Flips the shop's open state and runs the switch animation forward from the start when
	/// closing, or backward from the end when opening, both at speed 0.75.
	/// </summary>
	private void confirmedSwitcher() {
		TempData.instance.bShopClosed = ! TempData.instance.bShopClosed;
		bool doorClosed = TempData.instance.bShopClosed;
		Animator anim = doorSwitch.GetComponent<Animator>();
		anim.enabled = true;
		float speed = (doorClosed)?0.75f:(-0.75f);
		anim.SetFloat("Speed", speed);
		if(doorClosed) {
			anim.Play("door_switcher", -1, 0f);
		}
		else {
			anim.Play("door_switcher", -1, 1f);
		}
		this.updateDoorPos(true);

		SoundManager.play("machine2");

		if (doorClosed) { // ask visitors to be back tomorrow.
			// On closing, customers inside the shop are sent away and every employee is sent back
			// in.
			foreach (var m in this.monsters) {
				if (m.isInShop()) {
					m.forceLeaving();
				}
			}
			foreach (var e in this.employees) {
				e.forceEntering();
			}
		}
	}

	/// <summary>
	/// Places the two door halves at x ±0.43 when closed or ±1.2 when open, at y -3.147; they block
	/// navigation only while closed.
	/// </summary>
	private void updateDoorPos(bool bAnimation=false) {
		bool bDoorClosed = TempData.instance.bShopClosed;
		UnityEngine.Vector2 leftPos = (bDoorClosed)?(new UnityEngine.Vector2(-0.43f, -3.147f)):(new UnityEngine.Vector2(-1.2f, -3.147f));
		UnityEngine.Vector2 rightPos = (bDoorClosed)?(new UnityEngine.Vector2(0.43f, -3.147f)):(new UnityEngine.Vector2(1.2f, -3.147f));
		// When animated, the doors slide over 5 seconds with navigation blocking off, and
		// bDoorAnimating stays set until the delayed callback restores blocking to match the new
		// state.
		if (bAnimation) {
			this.bDoorAnimating = true;
			float duration = 5f;
			this.doorLeft.transform.DOMove(leftPos, duration).SetEase(Ease.Linear);
			this.doorRight.transform.DOMove(rightPos, duration).SetEase(Ease.Linear);

			this.doorLeft.GetComponent<PolyNavObstacle>().enabled = false;
			this.doorRight.GetComponent<PolyNavObstacle>().enabled = false;

			MyUtils.delayProcess(duration, ()=> {
				this.bDoorAnimating = false;
				this.doorLeft.GetComponent<PolyNavObstacle>().enabled = bDoorClosed;
				this.doorRight.GetComponent<PolyNavObstacle>().enabled = bDoorClosed;
			});
		}
		else {
			this.doorLeft.transform.position = leftPos;
			this.doorRight.transform.position = rightPos;

			this.doorLeft.GetComponent<PolyNavObstacle>().enabled = bDoorClosed;
			this.doorRight.GetComponent<PolyNavObstacle>().enabled = bDoorClosed;
		}
	}

	public bool isShopClosed() {
		return TempData.instance.bShopClosed;
	}

	/// <summary>
	/// Sets a short 0.1-second flag that onClickMaker's delayed callback checks, so a click that
	/// starts waking an employee does not also operate the item maker.
	/// </summary>
	public void onGoingToWakeEmployee(MonsterSprite ms) {
		this.bGoingToWakeEmployee = true;
		MyUtils.delayProcess(0.1f, () => {
			this.bGoingToWakeEmployee = false;
		});
	}

	private void onClickMaker(MyObject myobj) {
		if (this.bEditMode) {
			return;
		}
		var maker = myobj.GetComponent<ItemMakerSprite>();
		if (maker == null) {
			logWarning("cannot get the item maker sprite component!!!");
			return;
		}

		// A trigger on the maker has already opened the making dialog for this click, so the flag
		// is used once and cleared, and the click is dropped.
		if (this.bHasTriggerMaker) { // to prevent trigger maker(will show the item making dialog) and click maker(will make a item) twice.
			this.bHasTriggerMaker = false;
			return;
		}

		// During a tutorial only the weapon maker responds, and only at states 11, 24 or 28.
		if (isShowingTutorial()) {
			if (maker != weaponMaker) {
				showDisableUIMsg();
				return;
			}
			if (this.tutorial.state != 11 && 
				this.tutorial.state != 24 && 
				this.tutorial.state != 28) {
				showDisableUIMsg();
				return;
			}
		}

		if (maker.bAnimating) {
			log("maker is animating...");
			return;
		}

		// The small delay lets the wake-employee flag be set first if the same click also hit an
		// employee.
		MyUtils.delayProcess(0.03f, ()=> {
			onClickObjectRoutine(myobj, () => {
				if (this.bGoingToWakeEmployee) {
					return;
				}

				// An unbuilt maker asks to be built for its upgrade cost; confirmedUpgradeMaker
				// does the build.
				if (!maker.dataobj.isAlreadyBuilt()) {
					string msg = MyUtils.getString("S_CONFIRM_BUILD_ITEM_MAKER", maker.dataobj.getName());
					UnityEngine.Sprite costIcon = MyUtils.getSpriteFromSheet("icon_gold");
					string costStr = maker.dataobj.getUpgradeCost().ToString();
					confirmCust(msg, ()=>{
						confirmedUpgradeMaker(maker.dataobj);

						if (bTutorialEnabled) {
							showTutorial(12);
						}
					}, null, costIcon, costStr);
				}
				else if (maker.dataobj.buildingItem != null) {
					bool bCanContinue = false;
					if (maker.workingEmployee == null ||
						(maker.workingEmployee != null && maker.workingEmployee.getSelfMonster() == player)) {
						bCanContinue = true;
					}
					else if (maker.workingEmployee != null && maker.workingEmployee.bBuildingItem == false) {
						bCanContinue = true;
						var emplObj = maker.workingEmployee;
						emplObj.resetWorking();
						emplObj.clearOperatingItemMaker();
					}
					if (bCanContinue) {
						growl("S_GROWL_CONTINUE_BUILDING_ITEM");
						player.moveToTargetObject(maker.gameObject);
						player.setOperatingItemMaker(maker);
					}
					else {
						logWarning("the item maker is already occupied.");
						string msg = MyUtils.getString("S_GROWL_ITEM_MAKER_OCCUPIED", maker.dataobj.getName());
						growl(msg);
					}
				}
				else {
					// An idle built maker opens its making dialog after a further short delay, and
					// only when no other popup is showing.
					MyUtils.delayProcess(0.03f, ()=> {
						if (! isShowingPopupDlg()) {
							this.showItemMakerDlg(maker);

							if (bTutorialEnabled) {
								MyUtils.delayProcess(GRID_SIZE, ()=> {
									showTutorial(25);
								});
							}
						}
					});
				}
			}, true);
		});
	}

	/// <summary>
	/// Plays the effect at the object's world position and sorting order through the position-based
	/// overload.
	/// </summary>
	public void playCastMagicAnimation(GameObject gobj, float scale=1f) {
		playCastMagicAnimation((Vector2)gobj.transform.position, MyUtils.getSortingOrder(gobj), 1f);
	}
}
