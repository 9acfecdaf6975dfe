/*
 * Builds a scrollable list of attribute types that a weapon or armor item can be enchanted with,
 * lets the player pick one, and hands the confirmed choice to the owning monster's Enchanter
 * equipment as a crafting job. show must run first, because it stores the item and fills attrList.
 * Each block's Index label holds that type's position in attrList. The click handlers read this
 * label back to look the type up, then check capacity, unlock state, money and materials before
 * the enchant is queued through the player's employee.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using static MyUtils;

public class EnchantItemDialog : MyDialog {

	/// <summary>
	/// Overwritten by each createAttrBlock call, so after the loop in show it holds the height down
	/// to the bottom of the last block; passed to setContentHeight.
	/// </summary>
	private float totalHeight;

	private Item item;
	private GameObject selectedBlock;
	/// <summary>
	/// Position in attrList of the last clicked block; kept as a field because the confirm
	/// callbacks take no arguments and confirmedEnchant reads it later.
	/// </summary>
	private int selectedIndex;
	private Color selectedBlockColor = MyColor.teal;
	private Color blockColor;
	/// <summary>
	/// Attribute types in display order (extra, then offensive or defensive, then special); rebuilt
	/// on every show.
	/// </summary>
	private List<ItemAttr.Type> attrList;

	/**
	 * @brief Awake this instance.
	 */
	protected override void Awake() {
		base.Awake();

		// The template stays hidden; only its clones are shown.
		templateBlock.SetActive(false);

	}

	/**
	 * @brief Show the Item enchanting dialog with specified item.
	 */
	public bool show(Item it) {
		if (it == null) {
			MyUtils.logWarning("!!!!!!! there is no item object!");
			return false;
		}

		// Only weapons and armor are accepted; anything else is refused before the dialog opens.
		if (it.isWeapon == false && it.isArmor == false) {
			MyUtils.log("wrong item kind... " + it.kind);
			return false;
		}

		item = it;
		// item is already stored at this point, even when the base dialog refuses to open.
		if (base.show(MyDialog.AnimationMode.Slide, true) == false) {
			return false;
		}

		int i = 0;
		List<ItemAttr.Type> attrTypes = null;
		attrList = new List<ItemAttr.Type>();

		// set title
		int capacity = 10 - item.getAttrConsumedCapacity();
		// The title shows the remaining capacity out of 10, e.g. 3 consumed gives 7; doSelectAttr
		// enforces the same limit of 10.
		string title = getString("S_UPGRADE_ITEM_DLG_TITLE", capacity);
		changeText(lblTitle, title);

		// clear
		removeAllChildren(displayPanel);

		// add extra attr types
		attrTypes = ItemAttr.getExtraAttrTypeList();
		attrList.AddRange(attrTypes);

		// Because of else-if, an item that is both weapon and armor gets only the offensive list.
		if (item.isWeapon) {
			// add offensive attr types
			attrTypes = ItemAttr.getOffensiveAttrTypeList();
			attrList.AddRange(attrTypes);
		} else if (item.isArmor) {
			// add defensive attr types
			attrTypes = ItemAttr.getDefensiveAttrTypeList();
			attrList.AddRange(attrTypes);
		}

		// add special attr types
		attrTypes = ItemAttr.getSpecialAttrTypeList();
		attrList.AddRange(attrTypes);


		List<ItemAttr.Type> unlockedAttrTypes = GameData.instance.getUnlockedItemAttrTypes();
		foreach (ItemAttr.Type attrType in attrList) {
			string text = ItemAttr.getName(attrType, true);
			bool locked = true;
			// Locked types still get a row, so block indices stay aligned with attrList.
			if (GameData.instance.isUnlockedItemAttrType(attrType)) {
				locked = false;
			}

			// i++ gives each block the position of its type in attrList, which doSelectAttr and
			// doInformation rely on.
			createAttrBlock(attrType, text, i++, locked);
		}

		setContentHeight(totalHeight);

		// Resets the scroll position to the top.
		displayPanel.transform.localPosition = new Vector2(0, 0);

		return true;
	}

	private GameObject createAttrBlock(ItemAttr.Type attrType, string text, int index, bool bLocked) {
		if (templateBlock != null) {
			Vector2 itemSize = templateBlock.GetSize();
			int bh = (int) itemSize.y;

			GameObject go = Instantiate(templateBlock);

			go.transform.SetParent(displayPanel.transform);
			go.transform.localScale = new Vector2(1.0f, 1.0f);

			float gapBlock = 10.0f;

			// set index
			Transform indexTransf = go.transform.Find("Index");
			if (indexTransf != null) {
				changeText(indexTransf, index.ToString());
			}

			// set name
			Transform nameTransf = go.transform.Find("Text");
			if (nameTransf != null) {
				if (bLocked) {
					// Locked attribute names are masked rather than omitted.
					text = "?????";
				}
				changeText(nameTransf.gameObject, text);
			}

			if (bLocked) {
				// hide add icon
				Transform addIconTransf = go.transform.Find("Add Icon");
				addIconTransf.gameObject.SetActive(false);

				// hide info button
				Transform infoButton = go.transform.Find("Info Button");
				infoButton.gameObject.SetActive(false);
			} else {
				ItemMaterial.Type reqType = ItemAttr.getRequiredMaterialType(attrType);
				int materialNumber = GameData.instance.getMaterialNumber(reqType);
				int enchantNumber = item.getEnchantMaterialNumber(attrType);
				// When the player lacks the required material, the add icon is swapped for the
				// improper icon, but the block stays clickable; confirmedEnchant checks the
				// materials again.
				if (materialNumber < enchantNumber) {
					// hide add icon
					Transform addIconTransf = go.transform.Find("Add Icon");
					addIconTransf.gameObject.SetActive(false);

					// show improper icon
					addIconTransf = go.transform.Find("Improper Icon");
					addIconTransf.gameObject.SetActive(true);
				}
			}

			// move
			float posY = index * -(bh + gapBlock);
			go.transform.localPosition = new Vector2(0f, posY);

			// adjust left and right
			RectTransform goRT = go.GetComponent<RectTransform>();
			// Zeroes the horizontal offsets and keeps the vertical ones.
			goRT.offsetMin = new Vector2(0.0f, goRT.offsetMin.y);
			goRT.offsetMax = new Vector2(0.0f, goRT.offsetMax.y);

			// show
			go.SetActive(true);

			// For the example above, the content height is 150 + 40 = 190; with no template
			// nothing is built and totalHeight is left unchanged.
			totalHeight = -posY + itemSize.y;

			return go;
		}

		return null;
	}

	public void doSelectAttr() {
		// Here the clicked object is the block itself, unlike doInformation, where it is a button
		// inside the block.
		GameObject obj = EventSystem.current.currentSelectedGameObject;
		if (obj != null) {
			int consumedEnchantCapacity = item.getAttrConsumedCapacity();
			// The same cap of 10 shown in the title; at or above it, no attribute can be added.
			if (consumedEnchantCapacity >= 10) {
				// can't add anymore
				scene.alert("S_ALERT_ITEM_CANNOT_BE_UPGRADED");
				SoundManager.playError();
				return;
			}

			selectedBlock = obj.gameObject;

			// get the index
			Transform transf = selectedBlock.transform.Find("Index");
			if (transf != null) {
				Text indexText = transf.GetComponent<Text>();
				// If the Index label is missing, selectedIndex keeps its previous value.
				selectedIndex = System.Int32.Parse(indexText.text);
			}

			ItemAttr.Type selectedType = attrList[selectedIndex];

			// Locked blocks still receive clicks, so the unlock state is checked here.
			if (GameData.instance.isUnlockedItemAttrType(selectedType) == false) {
				// attr is not unlocked!
				scene.alert("S_ALERT_ITEM_ATTR_LOCKED");
				SoundManager.playError();
				return;
			}

			// can the item be upgraded?
			int itemCapacity = item.getRemainedEnchantableCapacity();
			int reqCapacity = ItemAttr.getConsumedEnchantCapacity(selectedType);
			log("########### attr: " + selectedType + ", reqCapacity: " + reqCapacity +
				", remain: " + itemCapacity);
			// Compares the item's remaining capacity with this attribute's cost.
			if (itemCapacity < reqCapacity) {
				// so much item attrs!
				scene.alert("S_ALERT_ITEM_CANNOT_BE_ENCHANTED_WITH_ATTR");
				SoundManager.playError();
				return;
			}

			// ok confirmed
			string attrName = ItemAttr.getName(selectedType, true);
			string message = getString("S_CONFIRM_ENCHANT_ITEM", attrName);
			int number = item.getEnchantMaterialNumber(selectedType);
			ItemMaterial.Type materialType = ItemAttr.getRequiredMaterialType(selectedType);
			string materialFilename = ItemMaterial.getSpriteFilenameByType(materialType);
			Sprite materialSprite = getSpriteFromSheet(materialFilename);
			string numberText = number.ToString();
			// The confirm dialog shows the material sprite and the required count; OK leads to
			// confirmedEnchant, Cancel to cancelEnchant.
			scene.confirmCust(message,
				(MyConfirmDialog.OnOkayDelegate) confirmedEnchant,
				(MyConfirmDialog.OnCancelDelegate) cancelEnchant,
				materialSprite, numberText, 50
			);

		} else {
			MyUtils.logWarning("cannot find the selected button.");
		}
	}

	private void confirmedEnchant() {
		MyUtils.log("reform the item! selectedIndex: " + selectedIndex);

		// Cleared before any check, so a failed attempt also drops the selection.
		selectedBlock = null;

		if (item.owner != null) {
			// get attr
			ItemAttr.Type type = attrList[selectedIndex];

			// check the money
			int cost = item.getEnchantCost(type);
			if (item.owner.money >= cost) {

				// enough materials?
				ItemMaterial.Type materialType = ItemAttr.getRequiredMaterialType(type);
				int enchantMaterialNum = item.getEnchantMaterialNumber(type);
				int materialNumber = GameData.instance.getMaterialNumber(materialType);
				// Checked again here because show only marks shortages with an icon.
				if (materialNumber < enchantMaterialNum) {
					// not enough materials
					scene.alert("S_ALERT_MATERIALS_ARE_NOT_ENOUGH");
					SoundManager.playError();
					return;
				}

				// find monster sprite
				MonsterSprite sprite = GameScene.instance.findMonsterSpriteByData(item.owner);
				if (sprite != null) {
					EquipmentSprite targetEquipment = sprite.getTargetEquipment();
					// The enchant is only queued when the owner's target equipment is an
					// Enchanter; otherwise a warning is logged and nothing else changes.
					if (targetEquipment != null &&
						targetEquipment.dataobj.type == Equipment.Type.Enchanter) {
						// find player object
						Player player = scene.getPlayer();

						// set equipment
						player.employee.setOperatingEquipment(targetEquipment);

						// set crafting item
						player.employee.setCraftingItem(item, Const.CraftingItemType.EnchantingItem, type);

						// hide monster info dialog
						GameScene.instance.hideMonsterInfo();
					} else {
						logWarning("wrong target equipment!");
					}
				} else {
					logWarning("cannot find monster sprite!");
				}

			} else {
				// not enough money
				scene.alert("S_ALERT_MONSTER_CANNOT_AFFORD");
				SoundManager.playError();
			}
		} else {
			logWarning("cannot find item owner!");
		}
	}

	private void cancelEnchant() {
		selectedBlock = null;
	}

	public Item getItem() {
		return item;
	}

	public void doInformation() {
		GameObject obj = EventSystem.current.currentSelectedGameObject;
		if (obj != null) {
			// The info button is a child of the block, so the block's Index label is found through
			// the parent.
			GameObject block = obj.transform.parent.gameObject;

			// get the index
			Transform transf = block.transform.Find("Index");
			if (transf != null) {
				Text indexText = transf.GetComponent<Text>();
				// The parsed index is the type's position in attrList, as assigned in show.
				int index = System.Int32.Parse(indexText.text);
				ItemAttr.Type selectedType = attrList[index];

				// get the description from the attribute type
				string description = ItemAttr.getDescription(selectedType, item);

				scene.alert(description);
			} else {
				logWarning("cannot find Index game object!");
			}
		} else {
			logWarning("there is no selected game object!");
		}
	}
}
