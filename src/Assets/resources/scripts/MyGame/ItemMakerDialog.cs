/*
 * Shows an item maker's recipe list with its stats, and handles resetting, upgrading and changing
 * the minimum level of the listed recipes. show(ItemMaker) stores the maker, picks a title and a
 * prototype list by maker type, and hands them to the base list dialog. updateDisplay then fills
 * four label/value rows and the upgrade and reset buttons from the maker. The minimum display
 * level for each maker type is kept in GameData, so doSwitchDisplayLevel changes it there and
 * calls show again to rebuild the list.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class ItemMakerDialog : ItemListDialog  {
	//properties

	public GameObject infoPanel;
	public GameObject itemsPanelTitle;
	public GameObject lblDisplayLevel;
	public GameObject btnReset;

	//member variables
	private ItemMaker maker;

	//---------- user define functions section -----------

	protected override void Start () {
		base.Start ();
	}

	public void show(ItemMaker aMaker) {
		maker = aMaker;

		gameObject.SetActive(true);

		string title = null;
		List<Item> itemList = null;

		// Each maker type lists prototypes starting at its saved minimum display level. The last
		// argument is 10 for weapons and armor and 5 for potions, the same bounds that
		// doSwitchDisplayLevel wraps at. An unmatched type leaves both title and list null.
		switch (maker.type) {
		case ItemMaker.Type.WeaponMaker:
			title = MyUtils.getString("S_FORGE_MENU_TITLE");
			itemList = Weapon.getPrototypeList(true, GameData.instance.weaponMakerDisplayLevelMin, 10).ConvertAll(x => (Item)x);
			break;
		case ItemMaker.Type.ArmorMaker:
			title = MyUtils.getString("S_ARMOR_MENU_TITLE");
			itemList = Armor.getPrototypeList(true, GameData.instance.armorMakerDisplayLevelMin, 10).ConvertAll(x => (Item)x);
			break;
		case ItemMaker.Type.PotionMaker:
			title = MyUtils.getString("S_ALCHEMY_MENU_TITLE");
			itemList = Potion.getPrototypeList(true, GameData.instance.potionMakerDisplayLevelMin, 5).ConvertAll(x => (Item)x);
			break;
		}

		string makerName = maker.getName();
		MyUtils.changeText(itemsPanelTitle, title);

		// Familiarity display is switched on and sorting is reset on every open, before the base
		// show builds the list.
		bShowFamiliarity = true;
		sortingMode = SortingMode.Default;

		show(makerName, itemList, ItemInfoDialog.Mode.Unknown);
	}

	public override void updateDisplay() {
		base.updateDisplay();

		// Each of the four rows below follows one pattern: set the label and value text, measure
		// the label's rendered width, clamp it to the label's boundary width, then place the value
		// delta units past that edge. For example, a label at x=0 with text 80 wide in a 100-wide
		// box puts the value at x=90; text 120 wide is clamped to 100, which gives x=110.
		float actualWidth = 0f;
		float boundaryWidth = 0f;
		float delta = 10f;

		string fieldText = null;
		string valueText = null;
		GameObject field = null;
		GameObject value = null;

		showDisplayLevel();

		field = infoPanel.transform.Find("Level Field").gameObject;
		value = infoPanel.transform.Find("Level Value").gameObject;
		fieldText = MyUtils.getString("S_LEVEL");
		MyUtils.changeText(field, fieldText + ":");
		MyUtils.changeText(value, maker.level.ToString());
		boundaryWidth = MyUtils.getBoundarySize(field).x;
		actualWidth = MyUtils.getActualWidth(field);
		if (actualWidth > boundaryWidth) {
			actualWidth = boundaryWidth;
		}
		value.transform.localPosition = new Vector2(field.transform.localPosition.x + actualWidth + delta, value.transform.localPosition.y);

		field = infoPanel.transform.Find("Production Speed Field").gameObject;
		value = infoPanel.transform.Find("Production Speed Value").gameObject;
		fieldText = MyUtils.getString("S_PRODUCTION_SPEED");
		// A production speed factor of 1.5 shows as "150%".
		valueText = (maker.getProductionSpeed()*100f).ToString() + "%";
		MyUtils.changeText(field, fieldText + ":");
		MyUtils.changeText(value, valueText);
		boundaryWidth = MyUtils.getBoundarySize(field).x;
		actualWidth = MyUtils.getActualWidth(field);
		if (actualWidth > boundaryWidth) {
			actualWidth = boundaryWidth;
		}
		value.transform.localPosition = new Vector2(field.transform.localPosition.x + actualWidth + delta, value.transform.localPosition.y);

		field = infoPanel.transform.Find("Epic Item Chance Field").gameObject;
		value = infoPanel.transform.Find("Epic Item Chance Value").gameObject;
		if (maker.type == ItemMaker.Type.WeaponMaker) {
			fieldText = MyUtils.getString("S_EPIC_WEAPON_CHANCE");
		}
		else if (maker.type == ItemMaker.Type.ArmorMaker) {
			fieldText = MyUtils.getString("S_EPIC_ARMOR_CHANCE");
		}
		else if (maker.type == ItemMaker.Type.PotionMaker) {
			fieldText = MyUtils.getString("S_EPIC_POTION_CHANCE");
		}
		// The epic chance is read in tenths of a percent, so 120 becomes 12 and shows as "12%". F0
		// drops any decimals by rounding.
		valueText = (maker.getEpicItemChance()/10f).ToString("F0") + "%";
		MyUtils.changeText(field, fieldText + ":");
		MyUtils.changeText(value, valueText);
		boundaryWidth = MyUtils.getBoundarySize(field).x;
		actualWidth = MyUtils.getActualWidth(field);
		if (actualWidth > boundaryWidth) {
			actualWidth = boundaryWidth;
		}
		value.transform.localPosition = new Vector2(field.transform.localPosition.x + actualWidth + delta, value.transform.localPosition.y);

		field = infoPanel.transform.Find("Extra Quality Field").gameObject;
		value = infoPanel.transform.Find("Extra Quality Value").gameObject;
		if (maker.type == ItemMaker.Type.WeaponMaker) {
			fieldText = MyUtils.getString("S_EXTRA_WEAPON_QUALITY");
		}
		else if (maker.type == ItemMaker.Type.ArmorMaker) {
			fieldText = MyUtils.getString("S_EXTRA_ARMOR_QUALITY");
		}
		else if (maker.type == ItemMaker.Type.PotionMaker) {
			fieldText = MyUtils.getString("S_EXTRA_POTION_QUALITY");
		}
		valueText = (maker.getExtraQualityFactor()*100f).ToString() + "%";
		MyUtils.changeText(field, fieldText + ":");
		MyUtils.changeText(value, valueText);
		boundaryWidth = MyUtils.getBoundarySize(field).x;
		actualWidth = MyUtils.getActualWidth(field);
		if (actualWidth > boundaryWidth) {
			actualWidth = boundaryWidth;
		}
		value.transform.localPosition = new Vector2(field.transform.localPosition.x + actualWidth + delta, value.transform.localPosition.y);

		btnUpgrade.SetActive(true);
		// Upgrading stops at level 5. Below that, the button is enabled and made to shine only
		// when the player's level reaches what BossItem.getReqPlayerLevel returns for the current
		// maker level. doUpgrade repeats the same checks.
		if (maker.level < 5) {
			int reqLevel = BossItem.getReqPlayerLevel(maker.level);
			int curLevel = GameData.instance.playerData.level;
			if (curLevel < reqLevel) {
				MyUtils.disableButton(btnUpgrade);
			}
			else {
				MyUtils.enableButton(btnUpgrade);
				MyUtils.shineObject(btnUpgrade);
			}
		}
		else {
			MyUtils.disableButton(btnUpgrade);
		}

		btnReset.SetActive(true);
		// Level 1 is the floor, so reset is offered only above it.
		if (maker.level > 1) {
			MyUtils.enableButton(btnReset);
		} else {
			MyUtils.disableButton(btnReset);
		}
	}

	protected override void didFinishShowData () {
	}

	public override bool hide(AnimationMode mode = AnimationMode.Unknown, bool bPlaySoundEffect = true) {
		if (base.hide(mode, bPlaySoundEffect)) {
			return true;
		}
		else {
			return false;
		}
	}

	/// <summary>
	/// Asks the player to confirm a reset that costs 15 gems per level above 1; a level 4 maker
	/// costs 3 × 15 = 45 gems. Gems are taken only inside the confirm callback. If decreaseGem
	/// returns false, nothing is reset and a not-enough-gems alert is shown.
	/// </summary>
	public void doResetLevel() {
		if (maker.level > 1) {
			int levelNo = maker.level - 1;

			Sprite sprite = MyUtils.getSpriteFromSheet("icon_gem");
			int reqNumber = levelNo * 15;
			// Stops before a zero or negative price can reach the confirm dialog.
			if (reqNumber <= 0) {
				logWarning("should not happen this!");
				SoundManager.playError();
				return;
			}
			string desiredBalance = reqNumber.ToString();
			
			string makerName = maker.getName();
			string msg = MyUtils.getString ("S_CONFIRM_RESET_ITEM_MAKER", makerName);
			scene.confirmCust(msg,
			                  delegate() {
				if (GameData.instance.decreaseGem (reqNumber)) {
					// After the reset, this dialog, the player info and the game scene's display
					// of this maker are all redrawn from the reset maker.
					maker.reset();
					updateDisplay();
					
					scene.showPlayerInfo();
					if (GameScene.instance != null) {
						GameScene.instance.updateItemMakerDisplay(maker);
					}
					SoundManager.play("reset");
				}
				else {
					SoundManager.playError();
					scene.alert ("S_ALERT_GEM_IS_NOT_ENOUGH");
				}
			},
			                  null,
			                  sprite, desiredBalance,
			                  50
				);
		} else {
			scene.alert("cannot reset...");
			SoundManager.playError();
		}
	}

	public override void doUpgrade() {
		GameScene gameScene = GameScene.instance;
		// While the tutorial is running, upgrading is blocked and a message is shown instead.
		if (gameScene != null && gameScene.bTutorialEnabled) {
			gameScene.showDisableUIMsg ();
			return;
		}

		if (maker.level < 5) {
			int reqLevel = BossItem.getReqPlayerLevel(maker.level);
			int curLevel = GameData.instance.playerData.level;
			if (curLevel < reqLevel) {
				string msg = MyUtils.getString("S_ALERT_UPGRADE_TOOL_REQ_LEVEL", maker.getName(), reqLevel);
				scene.alert(msg);
			}
			else {
				if (GameScene.instance != null) {
					// The upgrade itself happens in the game scene's upgrade dialog, and only when
					// a scene instance exists.
					GameScene.instance.showUpgradeMakerDlg(maker);
				}
			}
		}
		else {
			SoundManager.playError();
			string msg = MyUtils.getString("S_GROWL_SOMETHING_LEVEL_REACHES_MAXIMUM", maker.getName());
			scene.growl(msg);
		}
	}

	/// <summary>
	/// Steps this maker type's saved minimum display level up by one. It wraps from 10 to 1 for
	/// weapons and armor and from 5 to 1 for potions, e.g. 10 → 11 → 1. Calling show(maker) again
	/// reloads the list from the new level.
	/// </summary>
	public void doSwitchDisplayLevel() {
		switch (maker.type) {
		case ItemMaker.Type.WeaponMaker:
			GameData.instance.weaponMakerDisplayLevelMin++;
			if (GameData.instance.weaponMakerDisplayLevelMin > 10) {
				GameData.instance.weaponMakerDisplayLevelMin = 1;
			}
			break;
		case ItemMaker.Type.ArmorMaker:
			GameData.instance.armorMakerDisplayLevelMin++;
			if (GameData.instance.armorMakerDisplayLevelMin > 10) {
				GameData.instance.armorMakerDisplayLevelMin = 1;
			}
			break;
		case ItemMaker.Type.PotionMaker:
			GameData.instance.potionMakerDisplayLevelMin++;
			if (GameData.instance.potionMakerDisplayLevelMin > 5) {
				GameData.instance.potionMakerDisplayLevelMin = 1;
			}
			break;
		}

		show(maker);
	}

	/// <summary>
	/// Shows the current minimum display level as "L" plus the number, e.g. "L3". An unmatched
	/// maker type shows "L0".
	/// </summary>
	public void showDisplayLevel() {
		int displayLevel = 0;
		switch (maker.type) {
		case ItemMaker.Type.WeaponMaker:
			displayLevel = GameData.instance.weaponMakerDisplayLevelMin;
			break;
		case ItemMaker.Type.ArmorMaker:
			displayLevel = GameData.instance.armorMakerDisplayLevelMin;
			break;
		case ItemMaker.Type.PotionMaker:
			displayLevel = GameData.instance.potionMakerDisplayLevelMin;
			break;
		}

		string text = "L"+displayLevel;
		MyUtils.changeText(lblDisplayLevel, text);
	}
}
