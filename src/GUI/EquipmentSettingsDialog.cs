/*
 * Lets the player configure one piece of equipment, relatedEq, on top of the monster list dialog:
 * which target type it serves, and, for racks, the lowest item quality it accepts. show sets
 * relatedEq and func before the base dialog opens. Chests get the ForChest function, with the
 * target controls and info button disabled; other equipment gets PickBlacklist. Switching the
 * target writes straight into relatedEq.targetType, and the Normal target dims every monster
 * picture to 0.2 opacity. That opacity is reapplied after each block update and after the base
 * finishes showing data.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class EquipmentSettingsDialog : MonsterListDialog
{
	public GameObject targetPanel;
	public GameObject acceptablePanel;
	public GameObject monsterListPanel;
	public GameObject lblBlacklist;
	
	protected override void initText()
	{
		GameObject targetField = targetPanel.transform.Find("Field").gameObject;
		string msg = MyUtils.getString("S_EQUIPMENT_TARGET_FIELD") + ":";
		MyUtils.changeText(targetField, msg);
		
		GameObject acceptableField = acceptablePanel.transform.Find("Field").gameObject;
		msg = MyUtils.getString("S_EQUIPMENT_ACCEPTABLE_FIELD") + ":";
		MyUtils.changeText(acceptableField, msg);
		
		msg = MyUtils.getString("S_BLACKLIST") + ":";
		MyUtils.changeText(lblBlacklist, msg);
	}
	
	public bool show(Equipment aEquipment)
	{
		relatedEq = aEquipment;
		// relatedEq and func are assigned before base.show(), so both are in place when it runs.
		func = aEquipment.isChest() ? MonsterListDialog.Function.ForChest : MonsterListDialog.Function.PickBlacklist;
		if (base.show())
		{
			Sprite sprite = relatedEq.getSprite();
			MyUtils.changeSprite(icon, sprite);

			adjustIconSize();
			
			if (relatedEq.isChest())
			{
				// 보물 상자라면 대상을 정하는 문구를 숨김..
				Button btn = targetPanel.GetComponent<Button>();
				btn.enabled = false;
				
				GameObject txtObj = targetPanel.transform.Find("Value").gameObject;
				txtObj.SetActive(false);
				
				MyUtils.disableButton(btnViewInfo, true);
				
				updateAcceptableText();
			}
			else
			{
				Button btn = targetPanel.GetComponent<Button>();
				btn.enabled = true;
				
				GameObject txtObj = targetPanel.transform.Find("Value").gameObject;
				txtObj.SetActive(true);
				
				MyUtils.enableButton(btnViewInfo, true);
				
				string key = "S_GROWL_LONG_PRESS_VIEW_MONSTER_INFO";
				// On Steam, the tip key gets a "_PC" suffix, so PC players see their own text.
				if (GameManager.isPlatformSteam())
				{
					key = key + "_PC";
				}
				
				int bLimit = GameData.instance.increaseTipCount(key, 99);
				// The tip growls only while the count returned by increaseTipCount is 3 or less.
				if (bLimit <= 3)
				{
					scene.growl(key);
				}
				
				updateTargetText();
				updateAcceptableText();
				
				// picOpacity uses the same rule as the block updates: 0.2 for the Normal target,
				// 1.0 otherwise.
				picOpacity = (relatedEq.targetType == Equipment.TargetType.Normal) ? 0.2f : 1.0f;
			}
			
			return true;
		}
		
		return false;
	}
	
	protected override void didFinishShowData()
	{
		base.didFinishShowData();
		
		// Reapplies opacity once all blocks exist, because blocks built by the base do not carry
		// it otherwise.
		updateMonstersOpacity();
	}

	private void updateTargetText()
	{
		if (relatedEq != null)
		{
			string msg = null;
			switch (relatedEq.targetType)
			{
				case Equipment.TargetType.All:
					msg = MyUtils.getString("S_EQUIPMENT_TARGET_ALL");
					break;
				case Equipment.TargetType.Vip:
					msg = MyUtils.getString("S_EQUIPMENT_TARGET_VIP");
					break;
				case Equipment.TargetType.Normal:
					msg = MyUtils.getString("S_EQUIPMENT_TARGET_NORMAL");
					break;
			}
			
			GameObject valObj = targetPanel.transform.Find("Value").gameObject;
			Transform txtObj = valObj.transform.Find("Text");
			MyUtils.changeText(txtObj, msg);
		}
	}

	public void doSwitchTarget()
	{
		if (relatedEq != null)
		{
			// The target is advanced to the next enum value and wraps to All once it passes
			// Normal. The pictures' opacity is then refreshed to match.
			relatedEq.targetType ++;
			if (relatedEq.targetType > Equipment.TargetType.Normal)
			{
				relatedEq.targetType = Equipment.TargetType.All;
			}
			updateTargetText();
			SoundManager.play("beep");
			
			updateMonstersOpacity();
		}
	}

	public override void updateMonsterBlock(MonsterBlock block, bool bForce = false)
	{
		// The base update is always forced, whatever bForce is passed, and the target-based
		// opacity is applied afterwards.
		base.updateMonsterBlock(block, true);
		
		float opacity = (relatedEq.targetType == Equipment.TargetType.Normal) ? 0.2f : 1.0f;
		updatePictureOpacity(block.gameObject, opacity);
	}

	/// <summary>
	/// A negative opacity, the default, means the value is taken from the target type: 0.2 for
	/// Normal, 1.0 otherwise.
	/// </summary>
	private void updateMonstersOpacity(float opacity = -1)
	{
		if (opacity >= 0)
		{
			updateAllBlocksOpacity(opacity);
		}
		else
		{
			if (relatedEq.targetType == Equipment.TargetType.Normal)
			{
				updateAllBlocksOpacity(0.2f);
			}
			else
			{
				updateAllBlocksOpacity(1.0f);
			}
		}
	}

	private void updateAcceptableText()
	{
		if (relatedEq != null)
		{
			string msg = string.Empty;

			Transform valTr = acceptablePanel.transform.Find("Value");
			GameObject iconObj = valTr.transform.Find("Quality Icon").gameObject;

			// Only racks show the acceptable panel. Magic quality or higher shows "  +" next to a
			// tinted quality icon; below that, the text says all items are accepted.
			if (relatedEq.isRack())
			{
				if (relatedEq.acceptableItemQuality >= Item.Quality.Magic)
				{
					msg = "  +";
					showQualityIcon(iconObj, relatedEq.acceptableItemQuality);
					iconObj.SetActive(true);
				}
				else
				{
					msg = MyUtils.getString("S_EQUIPMENT_ACCEPTABLE_ALL");
					iconObj.SetActive(false);
				}
				acceptablePanel.SetActive(true);
			}
			else
			{
				acceptablePanel.SetActive(false);
			}

			// The text is written even when the panel is hidden. For non-racks, it is left empty.
			Transform txtTr = valTr.transform.Find("Text");
			MyUtils.changeText(txtTr, msg);
		}
	}

	private void showQualityIcon(GameObject icon, Item.Quality quality)
	{
		if (icon != null)
		{
			GameObject textObj = icon.transform.Find("Text").gameObject;
			
			Color col = Item.getColorByQuality(quality);
			Color iconCol = Item.getIconColorByQuality(quality);
			// Normal hides the icon. Magic, Rare and Epic tint the icon and its text by quality
			// and show the letter M, R or E.
			switch (quality)
			{
				case Item.Quality.Normal:
				{
					icon.gameObject.SetActive(false);
				}
				break;
				case Item.Quality.Magic:
				{
					MyUtils.setColor(icon.gameObject, col);
					MyUtils.setColor(textObj, iconCol);
					MyUtils.changeText(textObj, "M");
				}
				break;
				case Item.Quality.Rare:
				{
					MyUtils.setColor(icon.gameObject, col);
					MyUtils.setColor(textObj, iconCol);
					MyUtils.changeText(textObj, "R");
				}
				break;
				case Item.Quality.Epic:
				{
					MyUtils.setColor(icon.gameObject, col);
					MyUtils.setColor(textObj, iconCol);
					MyUtils.changeText(textObj, "E");
				}
				break;
			}
		}
	}

	public void doSwitchAcceptable()
	{
		if (relatedEq != null)
		{
			if (relatedEq.isRack())
			{
				// For racks, the accepted quality moves to the next enum value and wraps to Normal
				// after Epic. Other equipment only plays the error sound.
				relatedEq.acceptableItemQuality ++;
				if (relatedEq.acceptableItemQuality > Item.Quality.Epic)
				{
					relatedEq.acceptableItemQuality = Item.Quality.Normal;
				}
				updateAcceptableText();
				SoundManager.play("beep");
			}
			else
			{
				SoundManager.playError();
			}
		}
	}

	/// <summary>
	/// This empty override stops blocks in this dialog from being marked as traveling.
	/// </summary>
	public override void markAsTraveling(MonsterBlock block)
	{
	}
}
