/*
 * Lets the player pick one target item and fill every additive slot with matching items, then
 * hands them all to the Transformer equipment sprite and resumes the game. doSetTarget and
 * doSetAdditive open the item picker in a given mode and remember the clicked slot in
 * selectedBlock. The picker's choice comes back through didSelectItem, which routes it to the
 * target or to an additive slot. Placed items get bDisappear set so racks hide them, and changing
 * the target or closing the dialog clears it again on every placed item.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TransformDialog : MyDialog
{
	public GameObject targetPanel;
	public GameObject additivePanel;
	public GameObject lblTargetTitle;
	public GameObject lblAdditiveTitle;
	public GameObject targetBlock;
	public GameObject[] additiveBlocks;
	public GameObject btnStart;

	/// <summary>
	/// Slot clicked last; didSelectItem compares it with targetBlock to decide where the chosen
	/// item goes.
	/// </summary>
	private GameObject selectedBlock;
	private Item targetItem;
	/// <summary>
	/// Additive items keyed by their slot's position in additiveBlocks, one item per slot.
	/// </summary>
	private Dictionary<int, Item> additiveItems = new Dictionary<int, Item>();

	#region Unity
	protected override void Awake() {
		base.Awake();
	}
	protected override void Start() {
		base.Start();
	}
	#endregion

	#region show / hide
	public override bool show(MyDialog.AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
		bool bShow = base.show(mode, bPlaySoundEffect);
		if (bShow) {
			// Forced so the reset runs even with no target: any items still placed return to their
			// racks, and the additive slots are disabled.
			setTargetItem(null, true);

			// title
			string strTitle = MyUtils.getString("S_TRANSFORM_DLG_TITLE");
			MyUtils.changeText(lblTitle, strTitle);

			// target title
			strTitle = MyUtils.getString("S_TRANSFORMER_TARGET");
			MyUtils.changeText(lblTargetTitle, strTitle);

			// additive title
			strTitle = MyUtils.getString("S_TRANSFORMER_ADDITIVE");
			MyUtils.changeText(lblAdditiveTitle, strTitle);

			// 시작 버튼
			string strText = MyUtils.getString("S_START");
			Transform txtObj = btnStart.transform.Find("Text");
			MyUtils.changeText(txtObj, strText);

			displayPanel.transform.localPosition = new Vector2(0, 0);
		}
		return bShow;
	}
	#endregion

	public void doSetTarget() {
		GameScene.instance.showAllItemListDlg(ItemInfoDialog.Mode.PickForTransformTarget);
		selectedBlock = MyUtils.getSelectedGUI();
	}

	public void doSetAdditive() {
		GameScene.instance.showAllItemListDlg(ItemInfoDialog.Mode.PickForTransformAdditive);
		selectedBlock = MyUtils.getSelectedGUI();
	}

	/// <summary>
	/// Shows the item's sprite in the slot. A temporary image is filled and drawn at 0.5 opacity as
	/// a hint and skips the quality badge. A real image resets its material and shows M, R or E for
	/// Magic, Rare or Epic, hiding the badge for Normal. A null item hides both the image and the
	/// badge.
	/// </summary>
	private void updateBlockImage(GameObject block, Item item, bool bTemporary = false) {
		GameObject imgObj = block.transform.Find("Image").gameObject;
		GameObject qualityIcon = block.transform.Find("Quality Icon").gameObject;
		if (item != null) {
			Sprite sprite = item.getSprite();
			MyUtils.changeSprite(imgObj, sprite);
			if (bTemporary) {
				imgObj.fillColor();
				imgObj.setOpacity(0.5f);

			} else {
				imgObj.resetMaterial();
				imgObj.setOpacity(1.0f);
			}
			imgObj.SetActive(true);

			if (qualityIcon != null && bTemporary == false) {
				GameObject textObj = qualityIcon.transform.Find("Text").gameObject;
				Color bgColor = Item.getColorByQuality(item.quality);
				Color fgColor = Item.getIconColorByQuality(item.quality);
				switch (item.quality) {
				case Item.Quality.Normal:
					qualityIcon.SetActive(false);
					break;
				case Item.Quality.Magic:
					qualityIcon.setColor(bgColor);
					textObj.setColor(fgColor);
					MyUtils.changeText(textObj, "M");
					qualityIcon.SetActive(true);
					break;
				case Item.Quality.Rare:
					qualityIcon.setColor(bgColor);
					textObj.setColor(fgColor);
					MyUtils.changeText(textObj, "R");
					qualityIcon.SetActive(true);
					break;
				case Item.Quality.Epic:
					qualityIcon.setColor(bgColor);
					textObj.setColor(fgColor);
					MyUtils.changeText(textObj, "E");
					qualityIcon.SetActive(true);
					break;
				}
			}
		} else {
			imgObj.SetActive(false);
			qualityIcon.SetActive(false);
		}
	}

	private int getAdditiveBlockIndex(GameObject aBlock) {
		for (int i=0; i<additiveBlocks.Length; i++) {
			GameObject bl = additiveBlocks[i];
			if (aBlock == bl) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Ignored unless a slot was clicked first. After the item is placed, its rack sprite is
	/// redrawn so the bDisappear change shows.
	/// </summary>
	public void didSelectItem(Item item) {
		if (item != null && selectedBlock != null) {
			if (selectedBlock == targetBlock) {
				setTargetItem(item);
			} else {
				setAdditiveItem(item);
			}
			if (item.rack != null) {
				RackSprite rs = GameScene.instance.findRackSpriteByData(item.rack);
				if (rs != null) {
					rs.updateDisplay();
				}
			}
		}
	}

	public Item getTargetItem() {
		return targetItem;
	}
	/// <summary>
	/// Runs only when the target changes or bForce is set. Every placed item returns to its rack
	/// and the additives are cleared, since they were matched to the old target. The additive slots
	/// then show the new target as a translucent hint and are enabled only while a target exists.
	/// </summary>
	private void setTargetItem(Item item, bool bForce = false) {
		if (targetItem != item || bForce) {
			if (targetItem != null) {
				targetItem.bDisappear = false;
				GameScene.instance.updateRackByItem(targetItem);
			}
			// additive items도 원래대근 표시 되도록 해야 함.
			foreach (Item it in additiveItems.Values) {
				it.bDisappear = false;
				GameScene.instance.updateRackByItem(it);
			}
			additiveItems.Clear();

			targetItem = item;
			if (targetItem != null) {
				targetItem.bDisappear = true;		// rack에서 지워지도록 함.
			}
			updateBlockImage(targetBlock, item);

			for (int i=0; i<additiveBlocks.Length; i++) {
				GameObject block = additiveBlocks[i];
				updateBlockImage (block, item, true);		// 적합한 아이템만 그림자처럼 표시 되도록 함.

				// 부적합 기호를 지워줌.
				GameObject improperIcon = block.transform.Find("Improper Icon").gameObject;
				if (targetItem != null) {
					MyUtils.enableButton(block);
					improperIcon.SetActive(false);
				} else {
					MyUtils.disableButton(block);
					improperIcon.SetActive(true);
				}
			}
		}
	}

	public Item getAdditiveItem(int index) {
		if (additiveItems.ContainsKey(index)) {
			return additiveItems[index];
		}
		return null;
	}
	private bool setAdditiveItem(Item item) {		// 블록 설정
		bool bOK = false;

		// An additive is accepted only when its kind, Item.getType and level all equal the
		// target's; with no target, nothing is accepted.
		if (item != null && targetItem != null && item.kind == targetItem.kind) {
			int t1 = Item.getType(item);
			int t2 = Item.getType(targetItem);
			if (t1 == t2 && item.level == targetItem.level) {
				bOK = true;
			}
		}

		if (bOK) {
			// Placing into an occupied slot releases the previous item before the new one is
			// stored.
			int idx = getAdditiveBlockIndex(selectedBlock);

			// 이전에 넣어 놓은 에드 아이템이 있으면 rack으로 돌려 보낸다.
			if (additiveItems.ContainsKey(idx) == true) {
				Item prev = additiveItems[idx];
				if (prev != null) {
					prev.bDisappear = false;
					additiveItems.Remove(idx);
				}
			}

			item.bDisappear = true;
			additiveItems.Add(idx, item);
			updateBlockImage(selectedBlock, item);

		} else {
			GameScene.instance.growl("S_GROWL_WRONG_ITEM");
			SoundManager.playError();
		}

		return (bOK);
	}

	// override
	public override void doClose(AnimationMode mode = AnimationMode.Unknown) {
		// Clearing the target after closing returns the target and every additive to their racks.
		base.doClose(mode);
		setTargetItem(null, true);
	}

	public void doStart() { 			// 시작
		// Keys are slot positions, so with three additive slots and only two filled, the count is
		// two and the failure alert is shown.
		if (additiveItems.Count == additiveBlocks.Length) {
			hide(AnimationMode.Unknown, true);

			// eq sprite에게 transform 정보를 넘겨준다.
			EquipmentSprite eqSprite = GameScene.instance.getTargetEquipmentSprite(Equipment.Type.Transformer);
			// The target becomes the chosen item, and the sprite's other-item list is rebuilt from
			// the additives.
			eqSprite.setChosenItem(targetItem, false);
			eqSprite.clearOtherItems();
			foreach(var item in additiveItems.Values) {
				eqSprite.addOtherItem(item);
			}

			GameScene.instance.resume(true);
		} else {
			scene.alert("S_ALERT_TRANSFORMER_START_FAILED");
			SoundManager.playError();
		}
	}

}
