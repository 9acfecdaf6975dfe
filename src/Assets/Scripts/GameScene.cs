using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.Video;
using UnityEngine.Android;
using UnityEngine.Advertisements;
using System;
using System.Collections.Generic;
using System.IO;
#if UNITY_PURCHASING
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
#endif
#if DOTWEEN
using DG.Tweening;
#endif

public partial class GameScene : MyScene {
	public void playCastMagicAnimation(Vector2 pos, int zOffset, float scale=1f) {
		GameObject prefab = Resources.Load("Prefabs/anim_cast_magic_prefab", typeof(GameObject)) as GameObject;
		if (prefab != null) {
			GameObject anim = UnityEngine.Object.Instantiate(prefab) as GameObject;
			anim.transform.SetParent(effectLayer);
			anim.name = "cast magic animation";
			anim.transform.localScale = new Vector2(scale, scale);
			anim.transform.position = pos;

			int order = zOffset + 10;
			MyUtils.setSortingOrder(anim, order);
			
			Destroy(anim, 1.5f);
		}
	}

	public ItemMakerSprite getItemMakerSpriteByData(ItemMaker maker) {
		ItemMakerSprite ims = null;
		switch (maker.type) {
		case ItemMaker.Type.WeaponMaker:
			ims = weaponMaker;
			break;
		case ItemMaker.Type.ArmorMaker:
			ims = armorMaker;
			break;
		case ItemMaker.Type.PotionMaker:
			ims = potionMaker;
			break;
		}
		return ims;
	}

	public ItemMakerSprite getItemMakerSpriteByItemKind(Item.Kind kind) {
		ItemMakerSprite ims = null;
		switch (kind) {
		case Item.Kind.Weapon:
			ims = weaponMaker;
			break;
		case Item.Kind.Armor:
			ims = armorMaker;
			break;
		case Item.Kind.Potion:
			ims = potionMaker;
			break;
		}
		return ims;
	}

	public ItemMakerSprite getABuildingItemMaker() {
		List<ItemMakerSprite> makers = new List<ItemMakerSprite>();
		if (weaponMaker.isInBuilding()) {
			makers.Add(weaponMaker);
		}
		if (armorMaker.isInBuilding()) {
			makers.Add(armorMaker);
		}
		if (potionMaker.isInBuilding()) {
			makers.Add(potionMaker);
		}
		if (makers.Count > 0) {
			int idx = MyUtils.randomInt(makers.Count);
			return makers[idx];
		}
		return null;
	}

	public MonsterSprite getAWaitingForCheckoutMonster() {
		return getAWaitingMonster(Equipment.Type.CheckoutCounter);
	}

	public MonsterSprite getAWaitingForRepairMonster(bool bIncludeAdvance=false) {
		MonsterSprite ms = getAWaitingMonster(Equipment.Type.Repairer);
		if (ms == null && bIncludeAdvance) {
			ms = getAWaitingMonster(Equipment.Type.AdvanceRepairer);
		}
		return ms;
	}

	public MonsterSprite getAWaitingMonster(Equipment.Type targetEqType) {
		MonsterSprite targetMS = null;
		float tempRemainTime = 999999f;
		foreach (MonsterSprite ms in monsters) {
			if (ms.isWaitingResponse()) {
				EquipmentSprite targetEQ = ms.getTargetEquipment();
				if (targetEQ != null && targetEQ.dataobj.type == targetEqType) {
					float remainTime = ms.getWaitingRemainTime();
					if (remainTime < tempRemainTime) {
						tempRemainTime = remainTime;
						targetMS = ms;
					}
				}
			}
		}
		return targetMS;
	}

	public MonsterSprite getAPassingMonsterForSolicit(MonsterSprite worker) {
		MonsterSprite targetMS = null;
		float tempDist = 999999f;
		foreach (MonsterSprite ms in monsters) {
			Vector2 footPos = ms.getFootPos();
			if (!ms.isEmployee() && ms.isPassingBy() && !ms.dataobj.bVisistedShop && MyUtils.isPosInsideArea(footPos, solicitArea)) {
				float dist = worker.getDistance(ms);
				if (dist < tempDist) {
					tempDist = dist;
					targetMS = ms;
				}
			}
		}
		return targetMS;
	}

	public bool confirmedUpgradeMaker(ItemMaker maker, ItemMaker.Attribute attr = ItemMaker.Attribute.Unknown) {
		itemMakerDlg.hide(MyDialog.AnimationMode.Unknown, true);
		upgradeMakerDlg.hide(MyDialog.AnimationMode.Unknown, true);
		bool ret = false;

		if (maker.upgrade(attr)) {
			showPlayerInfo(true);
			SoundManager.play("build_house", 0);

			float delay = 3f;
			float animScale = 1f;
			if (maker.level > 1 && maker.type == ItemMaker.Type.WeaponMaker) {
				animScale = 1.4f;
			}
			ItemMakerSprite ims = getItemMakerSpriteByData(maker);
			ims.bAnimating = true;

			GameObject anim = playRotatingSmokeAnimation(ims.transform.position, animScale);
			MyUtils.setSortingOrder(anim, MyUtils.getSortingOrder(ims) + 5);

			MyUtils.delayProcess(delay, delegate {
				UnityEngine.Object.Destroy(anim);
				ims.init();
				float offset = (ims == weaponMaker) ? 1.3f : 1f;
				updateItemMakerDisplay(ims);
				ims.bAnimating = false;
				if (maker.level > 1) {
					playCastMagicAnimation(ims.gameObject, offset);
					SoundManager.play("cast_magic_5", 0);
				}
			});
			ret = true;
		} else {
			hideMask();
			MyUtils.delayProcess(0.03f, delegate {
				alert("S_ALERT_MONEY_IS_NOT_ENOUGH");
				SoundManager.playError();
			});
		}
		return ret;
	}

	public bool isMonsterOnSpawnArea(MonsterSprite ms) {
		if (ms != null) {
			return isMonsterOnTheArea(ms, leftSpawnArea) || isMonsterOnTheArea(ms, rightSpawnArea);
		}
		return false;
	}

	public bool isMonsterOnOutsideArea(MonsterSprite ms) {
		if (ms != null) {
			GameObject area = doorOutsideArea;
			return isMonsterOnTheArea(ms, area);
		}
		return false;
	}

	public bool isMonsterOnTheArea(MonsterSprite ms, GameObject area) {
		if (ms != null && area != null) {
			Vector2 footPos = ms.getFootPos();
			return MyUtils.isPosInsideArea(footPos, area);
		}
		MyUtils.logWarning("monster sprite or area is null!");
		return false;
	}

	public bool isMonsterInsideShopArea(MonsterSprite ms) {
		return isMonsterOnTheArea(ms, shopArea);
	}

	public bool isAbleToTriggerEquipment(EquipmentSprite eqs) {
		if (indicatedTarget != null && eqs != null && indicatedTarget != eqs.gameObject) {
			showDisableUIMsg();
			return false;
		}
		if (triggeringEQ == null || triggeringEQ == eqs) {
			return true;
		}
		return false;
	}

	public void setSelectedEquipment(EquipmentSprite eqs) {
		selectedEQ = eqs;
	}

	public void setTriggeringEquipment(EquipmentSprite eqs) {
		if (triggeringEQ == null) {
			triggeringEQ = eqs;
		}

		MyUtils.delayProcess(GRID_SIZE, delegate {
			triggeringEQ = null;
		});
	}

	public void showEquippedItemInfo(Item it, Monster monster) {
		equippedItemInfoDlg.show(this, it, monster);
	}

	public void hideEquippedItemInfo() {
		equippedItemInfoDlg.hide(MyDialog.AnimationMode.Unknown, true);
	}

	public void onSelectItem(Item item, ItemInfoDialog.Mode mode) {
		GameObject target = EventSystem.current.currentSelectedGameObject;
		if (indicatedTarget != null && indicatedTarget != target) {
			showDisableUIMsg();
			return;
		}

		if (item.bPrototype) {
			itemPrototypeDlg.show(this, item);
		}
		else {
			showItemInfo(item, mode);
		}

		if (bTutorialEnabled) {
			clearIndicators();

			if (tutorial.state == (int) Tutorial.ItemInitialStateEnum.WaitForShowingItemInfo) {
				itemInfoDlg.disableGUI();
				MyUtils.delayProcess(GRID_SIZE, delegate {
					showTutorial((int) Tutorial.ItemInitialStateEnum.ShowingPriceAndEquipt);
				});
			}
		}
	}

	public void showItemMakerDlg(ItemMakerSprite ims) {
		itemMakerDlg.show(ims.dataobj);
	}

	public void hideItemMakerDlg() {
		itemMakerDlg.hide(MyDialog.AnimationMode.Unknown, true);
	}

	public void showUpgradeMakerDlg(ItemMaker maker) {
		upgradeMakerDlg.show(maker);
	}

	public void hideUpgradeMakerDlg() {
		upgradeMakerDlg.hide(MyDialog.AnimationMode.Unknown, true);
	}

	public override void showMonsterInfo(Monster monster, ItemInfoDialog.Mode aMode=ItemInfoDialog.Mode.Unknown) {
		if (stashEqListDlg.isVisible()) {
			return;
		}
		if (monsterInfoDlg.isDifferentMonster(monster) && chooseModelDlg.isVisible()) {
			chooseModelDlg.hide(false);
		}
		base.showMonsterInfo(monster, aMode);
		// the shop waits while the user picks his item (dialogDidHide resumes it, and the goblin starts the work)
		if (monsterInfoDlg.isForOperating()) {
			pause();
		}
	}

	public override void showItemInfo(Item it, ItemInfoDialog.Mode mode=ItemInfoDialog.Mode.Unknown) {
		if (mode != ItemInfoDialog.Mode.PickForRecommend) {
			if (equippedItemInfoDlg.isVisible()) {
				equippedItemInfoDlg.hide(false);
			}
		}
		base.showItemInfo(it, mode);
	}

	public void showStashEqListDialog() {
		MyUtils.delayProcess(0.1f, delegate {
			if (itemListDlg.isVisible() || monsterInfoDlg.isVisible()) {
				return;
			}
			stashEqListDlg.show(MyDialog.AnimationMode.Slide, true);
		});
	}

	public void showItemListDlg(RackSprite rs) {
		if (monsterInfoDlg.isVisible() || stashEqListDlg.isVisible()) {
			return;
		}

		if (rs == null) {
			logWarning("rack sprite is null!");
			return;
		}
		Rack rack = rs.getData();
		showItemListDlg(rack);
	}

	public void showItemListDlg(Rack rack) {
		if (rack == null) {
			logWarning("rack is null!");
			return;
		}
		Item.Kind kind = rack.acceptableItemKind;
		List<Item> appearedItems = rack.getAppearedItems();
		string title = rack.getName();
		ItemInfoDialog.Mode mode = rack.isChest() ? ItemInfoDialog.Mode.Depository : ItemInfoDialog.Mode.Rack;
		itemListDlg.show(title, appearedItems, mode, rack);

		if (bTutorialEnabled) {
			clearIndicators();
			showTutorial((int) Tutorial.DisplaceTutorialState.ShowingItemList);
		}
	}

	public void showAllItemListDlg(ItemInfoDialog.Mode mode) {
		bool bAvailable = true;
		Item targetItem = null;
		bool bShowAll = false;
		string title = null;
		switch (mode) {
		case ItemInfoDialog.Mode.Trashcan:
			title = MyUtils.getString("S_TRASHCAN_ITEM_LIST_DLG_TITLE");
			break;
		case ItemInfoDialog.Mode.Decompose:
			title = MyUtils.getString("S_DECOMPOSER_ITEM_LIST_DLG_TITLE");
			if (tutorial.isDecomposerTutorial()) {
				showTutorial((int) Tutorial.DecomposerTutorialState.ShowingItemList);
			}
			break;
		case ItemInfoDialog.Mode.PickForRecommend:
			title = MyUtils.getString("S_RECOMMEND_ITEM_LIST_DLG_TITLE");
			break;
		case ItemInfoDialog.Mode.PickForTransformTarget:
			title = MyUtils.getString("S_CHOOSE");
			if (GameManager.isEnglish()) {
				title += " a ";
			}
			title += MyUtils.getString("S_TRANSFORMER_TARGET");
			bShowAll = true;
			break;
		case ItemInfoDialog.Mode.PickForTransformAdditive:
			title = MyUtils.getString("S_CHOOSE");
			if (GameManager.isEnglish()) {
				title += " ";
			}
			title += MyUtils.getString("S_TRANSFORMER_ADDITIVE");
			if (transformDlg.isVisible()) {
				targetItem = transformDlg.getTargetItem();
			}
			else {
				logWarning("transformDlg is not visible!");
			}
			break;
		}
		List<Item> appearedItems = GameData.instance.getAllShopItems(bAvailable, targetItem, bShowAll);
		itemListDlg.show(title, appearedItems, mode, null);
	}

	public void hideItemListDlg() {
		itemListDlg.hide(MyDialog.AnimationMode.Unknown, true);
	}

	public void showMaterialListDlg(bool bForChoose = false, bool bForExchange=false) {
		materialListDlg.bForChoose = bForChoose;
		materialListDlg.bForExchange = bForExchange;
		materialListDlg.show();
	}

	public void showEquipmentInfo(Equipment eq) {
		eqInfoDlg.show(eq);
	}

	public void showTransformDialog() {
		transformDlg.show();
		if (tutorial.isTransformerTutorial()) {
			showTutorial((int) Tutorial.TransformerTutorialState.ShowingItemList);
		}
	}

	public void showDrawBoardDialog() {
		drawBoardDlg.show();
		pause();
		updatePauseButton(false);
		lblPaused.SetActive(true);
	}

	public void showDrawMonsterDialog(Monster m) {
		if (m.custModelName != null) {
			confirm("S_CONFIRM_HAS_CUST_MODEL_PROCEED", delegate {
				proceedShowMonsterDrawDialog(m);
			});
		}
		else {
			proceedShowMonsterDrawDialog(m);
		}
	}

	void proceedShowMonsterDrawDialog(Monster m) {
		drawMonsterDlg.show(m);
		pause();
		updatePauseButton(false);
		lblPaused.SetActive(true);

		if (tutorial.isOperatingTableTutorial()) {
			showTutorial((int) Tutorial.OperatingTableTutorialState.ShowOperatingTableDlg);
		}
	}

	public void showDrawMonsterDialog(Employee e) {
		drawMonsterDlg.show(e);
		pause();
		updatePauseButton(false);
		lblPaused.SetActive(true);
	}

	public void showDrawTshirtDialog() {
		drawTshirtDlg.show();
		pause();
		updatePauseButton(false);
		lblPaused.SetActive(true);
	}

	public void showStrategyDialog() {
		strategyDlg.show();
	}

	public void hideStrategyDialog() {
		strategyDlg.hide(MyDialog.AnimationMode.Unknown, true);
	}

	public void showTravelDialog() {
		travelDlg.show((int) TravelInfoDialog.Mode.GoMarket);
	}

	public void showEquipmentSettingsDialog() {
		if (selectedEQ != null) {
			eqSettingsDlg.show(selectedEQ.dataobj);
		}
		else {
			logWarning("there is no selected equipment!");
		}
	}

	public void updatePresentMonster(Monster m) {
		if (m != null) {
			MonsterSprite ms = findMonsterSpriteByData(m);
			if (ms != null) {
				ms.restoreSprites();
			}
		}
	}

	public void updateDrawingEmployee(Employee e) {
		if (e != null) {
			EmployeeSprite es = findEmployeeSpriteByData(e);
			if (es != null) {
				MonsterSprite ms = es.getSelfMonster();
				ms.dataobj.style = e.style;
				ms.restoreSprites();
			}
		}
	}

	public void updateEmployeeTshirt() {
		foreach (EmployeeSprite es in employees) {
			MonsterSprite ms = es.getSelfMonster();
			ms.restoreSprites();
		}
	}

	public void updateDrawingBoard() {
		drawingBoard.SetActive(true);

		MyUtils.removeAllChildren(drawingBoard);

		string filepath = GameManager.getStaticDrawingBoardFilePath();
		FileInfo fileInfo = new FileInfo(filepath);
		if (fileInfo.Exists) {
			Sprite sprite = MyUtils.loadPNG2Sprite(filepath);
			if (sprite != null) {
				GameObject pp = MyUtils.createSpriteGameObject(sprite);
				pp.transform.SetParent(drawingBoard.transform);
				pp.transform.localPosition = new Vector2(0f, 0f);
				pp.transform.localScale = new Vector2(1f, 1f);

				int order = MyUtils.getSortingOrder(drawingBoard);
				MyUtils.setSortingOrder(pp, order+1);
			}
		}
	}

	public void didChooseMaterial(ItemMaterial.Type matType) {
		materialListDlg.hide(MyDialog.AnimationMode.Unknown, true);

		if (selectedEQ != null) {
			if (selectedEQ.dataobj.type == Equipment.Type.Duplicator || selectedEQ.dataobj.type == Equipment.Type.MaterialExchanger) {
				selectedEQ.setChosenMaterial(matType);
			}
		}
	}

	void confirmedRecommendItem(MonsterSprite ms, Item item) {
		item.bRecommended = true;
		bool ret = ms.addChosenItem(item);
		if (ret) {
			hideItemListDlg();

			ms.talking(null, true);
			ms.speak("S_SPEAK_THANK_RECOMMEND", 1f, true, 2.5f);

			GameData.instance.increaseTotalRecommendItems();
			updatePrizeCupDisplay();
		}

		hideEquippedItemInfo();
		hideMonsterInfo();
	}


	public void didDumpItems(List<Item> itemList) {
		hideItemListDlg();
		List<Rack> racks = new List<Rack>();
		if (itemList != null) {
			foreach (Item item in itemList) {
				if (item.rack != null) {
					if (!racks.Contains(item.rack)) {
						racks.Add(item.rack);
					}
				}

				GameData.instance.removeShopItem(item);
			}

			foreach (Rack rack in racks) {
				RackSprite rs = findRackSpriteByData(rack);
				if (rs != null) {
					rs.updateDisplay();
				}
			}
		}
		else {
			logWarning("item list is null!");
		}

		SoundManager.play("discard_item", 0);
		resume();
	}

	public void didChooseDecomposeItems(List<Item> itemList) {
		hideItemListDlg();

		selectedEQ.setOtherItemList(itemList);

		SoundManager.play("something_dropped", 0);
		resume();
	}

	public void didChooseItem(Item item) {
		if (item == null) {
			logWarning("item is null!");
			return;
		}

		if (waitingRecommendMonster != null) {
			MonsterSprite ms = waitingRecommendMonster;
			bool bCanRecommend = false;
			int actualPrice = item.getAcutalPrice();
			int requiredLv = item.getRequiredLevel();
			if (ms.dataobj.tmpMoney >= actualPrice) {
				if (ms.dataobj.level >= requiredLv) {
					bCanRecommend = true;
				}
				else {
					alert("S_ALERT_MONSTER_CANNOT_EQUIP_ITEM");
					SoundManager.playError();
				}
			}
			else {
				log("the monster doesn't have enough money to purchase the item. tmpMoney: " + ms.dataobj.tmpMoney);
				alert("S_ALERT_MONSTER_CANNOT_AFFORD");
				SoundManager.playError();
			}

			if (bCanRecommend) {
				bool bShow = false;
				if (item.isWeapon) {
					if (ms.dataobj.weapon != null) {
						float origWeaponValue = ms.caluclateWeaponValue(ms.dataobj.weapon);
						float newWeaponValue = ms.caluclateWeaponValue((Weapon) item);
						bShow = (newWeaponValue < origWeaponValue);
					}
				}
				else if (item.isArmor) {
					Armor newBody = (Armor) (item);
					Armor oldBody = ms.dataobj.getArmor(newBody.type);
					if (oldBody != null) {
						float oldArmorValue = ms.caluclateArmorValue(oldBody);
						float newArmorValue = ms.caluclateArmorValue(newBody);
						bShow = (newArmorValue < oldArmorValue);
					}
				}

				if (bShow) {
					int idx = 1;
					if (MyUtils.randomInt(7) == 0) {
						idx++;
					}
					string key = "S_CONFIRM_RECOMMEND_ITEM_" + idx;
					confirm(key, delegate {
						confirmedRecommendItem(ms, item);
					});
				}
				else {
					confirmedRecommendItem(ms, item);
				}
			}
		}
		else if (selectedEQ != null && selectedEQ.dataobj.type == Equipment.Type.Transformer) {
			if (!item.bTransformed) {
				hideItemListDlg();
				SoundManager.play("something_dropped", 0);
				if (transformDlg.isVisible()) {
					transformDlg.didSelectItem(item);
				}
			}
			else {
				alert("S_ALERT_ITEM_ALREADY_TRANSFORMED");
				SoundManager.playError();
			}
		}
		else {
			logWarning("should not happen this!");
		}
	}

	public void hideMaterialListDlg() {
		materialListDlg.hide(MyDialog.AnimationMode.Unknown, true);
	}

	public void showMaterialInfoDlg(ItemMaterial.Type matType, Vector2 refPos) {
		materialInfoDlg.show(matType, refPos);
	}

	public void hideMaterialInfoDlg() {
		materialInfoDlg.hide(MyDialog.AnimationMode.Unknown, true);
	}

	protected override void dialogWillShow(MyDialog dlg) {
		base.dialogWillShow(dlg);
	}

	protected override void dialogWillHide(MyDialog dlg) {
		base.dialogWillHide(dlg);

		if (dlg == monsterListDlg) {
			if (monsterInfoDlg.isVisible()) {
				monsterInfoDlg.hide(false);
			}
			if (monsterHandbookDlg.isVisible()) {
				monsterHandbookDlg.hide(false);
			}
			if (monsterEqDlg.isVisible()) {
				monsterEqDlg.hide(false);
			}
		}
		else if (dlg == monsterInfoDlg) {
			if (chooseModelDlg.isVisible()) {
				chooseModelDlg.hide(false);
			}
		}
		else if (dlg == monsterEqDlg) {
			if (enchantItemDlg.isVisible()) {
				enchantItemDlg.hide(false);
			}
		}
		else if (dlg == itemListDlg || dlg == itemMakerDlg) {
			if (itemInfoDlg.isVisible()) {
				itemInfoDlg.hide(false);
			}
			if (itemPrototypeDlg.isVisible()) {
				itemPrototypeDlg.hide(false);
			}
			if (eqSettingsDlg.isVisible()) {
				eqSettingsDlg.hide(false);
			}
			if (upgradeMakerDlg.isVisible()) {
				upgradeMakerDlg.hide(MyDialog.AnimationMode.Unknown, true);
			}

			if (itemListDlg.getMode() == ItemInfoDialog.Mode.PickForRecommend) {
				if (waitingRecommendMonster != null) {
					waitingRecommendMonster.resetProcessingResponseFlag();
					waitingRecommendMonster = null;
					resume();
				}
			}

			if (itemListDlg.relatedRack != null) {
				RackSprite rs = findRackSpriteByData(itemListDlg.relatedRack);
				if (rs != null) {
					rs.onCloseItemListDialog();
				}
			}
		}
		else if (dlg == materialListDlg) {
			if (materialInfoDlg.isVisible()) {
				materialInfoDlg.hide(false);
			}
		}
		else if (dlg == transformDlg) {
			if (itemListDlg.isVisible()) {
				itemListDlg.hide(false);
			}
		}
		else if (dlg == analyticsDlg) {
			if (dailyReportDlg.isVisible()) {
				dailyReportDlg.hide(false);
			}
		}
		else if (dlg == employeeListDlg) {
			if (employeeInfoDlg.isVisible()) {
				employeeInfoDlg.hide(false);
			}
			if (drawTshirtDlg.isVisible()) {
				drawTshirtDlg.hide(false);
			}
		}
		else if (dlg == employeeInfoDlg) {
			if (drawMonsterDlg.isVisible()) {
				drawMonsterDlg.hide(false);
			}
		}
		else if (dlg == itemInfoDlg) {
			if (equippedItemInfoDlg.isVisible()) {
				equippedItemInfoDlg.hide(false);
			}
		}
	}

	public void notifyReviewDataChanged() {
		showReviewScores();
		reviewListDlg.bUpdateDisplay = true;
	}

	void enableMirrorWorld() {
		if (GameManager.isPlatformSteam()) {
			enableCrystalBallBlink();
			bEnableMirrorWorld = true;
		}
		else {
			logWarning("it's not for Steam platform!");
		}
	}

	void enableCrystalBallBlink() {
		Transform halo = crystalBall.transform.Find("Halo");
		if (halo != null) {
			MyBlink blink = halo.GetComponent<MyBlink>();
			blink.enabled = true;
		}
	}

	void disableCrystalBallBlink() {
		Transform halo = crystalBall.transform.Find("Halo");
		if (halo != null) {
			halo.GetComponent<MyBlink>().enabled = false;
			MyUtils.setOpacity(halo.gameObject, 0f);
		}
	}

	void saveMonsterPosition() {
		if (player != null) {
			player.savePositionInShop();
		}
		TempData.instance.clearPresentedMonsters();
		foreach (MonsterSprite ms in monsters) {
			ms.savePositionInShop();
			TempData.instance.addPresentedMonster(ms.dataobj);
		}
	}

	protected override void OnApplicationPause(bool paused) {
		if (!bTutorialEnabled) {
			if (paused) {
				exitRoutine();
			}
			else if (!bEditMode && resume(false)) {
				initRoutine();
			}
			base.OnApplicationPause(paused);
		}
		else {
			MyUtils.log("it's in tutorial mode. so don't do anything.");
		}
	}

	public override void onExit() {
		if (!bTutorialEnabled) {
			exitRoutine();
			base.onExit();
		}
	}

	public override void doBack() {
		if (isShowingTutorial() || storyView.isActiveAndEnabled) {
			showDisableUIMsg();
			return;
		}
		if (!bLeaving) {
			bLeaving = true;
			SoundManager.play("beep", 0);
			Singleton<GameManager>.Instance.changeScene("MainScene", false);
		}
	}

	public override GameObject getPauseButton() {
		return btnPause;
	}

	public override void doSwitchPause() {
		if (isInEditMode()) {
			growl("S_GROWL_FUNCTION_DISABLED_TEMP", -1f);
			SoundManager.playError();
			return;
		}
		if (isShowingTutorial() && indicatedTarget != btnPause) {
			showDisableUIMsg();
			return;
		}
		if (tutorial.isDecomposerTutorial()) {
			showTutorial((int) Tutorial.DecomposerTutorialState.PausedGame);
		}
		else if (tutorial.isTransformerTutorial()) {
			showTutorial((int) Tutorial.TransformerTutorialState.PausedGame);
		}
		base.doSwitchPause();
	}

	public void doMap() {
		if (isShowingTutorial()) {
			showDisableUIMsg();
			return;
		}
		if (!bLeaving) {
			bLeaving = true;
			SoundManager.play("beep", 0);
			Singleton<GameManager>.Instance.changeScene("MapScene", false);
		}
	}

	public void doMarket() {
		if (isShowingTutorial() && tutorial.state != (int) Tutorial.MarketTutorialState.GoMarket) {
			showDisableUIMsg();
			return;
		}
		if (!bLeaving) {
			bLeaving = true;
			SoundManager.play("beep", 0);
			Singleton<GameManager>.Instance.changeScene("MarketScene", false);
		}
	}

	public void showEnchantItemDlg(Item item) {
		enchantItemDlg.show(item);
	}

	public ItemMakerSprite getTargetMakerByItem(Item it) {
		ItemMakerSprite ims = null;
		switch (it.kind) {
		case Item.Kind.Weapon:
			ims = weaponMaker;
			break;
		case Item.Kind.Armor:
			ims = armorMaker;
			break;
		case Item.Kind.Potion:
			ims = potionMaker;
			break;
		}
		return ims;
	}

	public GameObject playRotatingSmokeAnimation(Vector2 pos, float scale=1f) {
		GameObject prefab = Resources.Load("Prefabs/anim_rotating_smoke_prefab", typeof(GameObject)) as GameObject;
		if (prefab != null) {
			GameObject anim = UnityEngine.Object.Instantiate(prefab) as GameObject;
			anim.transform.SetParent(effectLayer);
			anim.name = "Smoke Plume Animation";
			anim.transform.position = pos;
			anim.transform.localScale = new Vector2(scale, scale);
			SoundManager.play("smoke_puff", 0);
			return anim;
		}
		return null;
	}

	public void showLearnItemAttrEvent(Monster.Type mType=Monster.Type.Unknown) {
		ItemAttr.Type attrType = ItemAttr.getNewUnlockedAttrType();
		if (attrType != ItemAttr.Type.Unknown) {
			if (mType == Monster.Type.Unknown) {
				mType = Monster.getRandomUnlockedMonsterType();
			}
			GameEvent ev = GameEvent.getInstance(GameEvent.Type.Notify_LearnItemAttr);
			ev.characterType = mType;
			ev.targetItemAttrType = attrType;
			showEvent(ev, delegate {
				SoundManager.play("learn_something", 0);
			});
			GameData.instance.unlockItemAttrType(attrType);
		}
		else {
			logWarning("the attr type is unknown!!");
		}
	}

	public void showDownloadEvent() {
	}
}
