/*
 * Shows info for an item a monster has equipped. The base item dialog opens in list-view mode, and
 * this class hides the close button and disables the GUI. For a potion, the name panel is replaced
 * by a row of potion slots filled from monster.potions, and doSelectPotion shows the chosen
 * potion's description, moves the selector onto its slot and sizes the text area. Other items hide
 * the slots and the selector, and show durability when an item is present. monster must be set by
 * show before showPotions or doSelectPotion run.
 */
using UnityEngine;
using System.Collections.Generic;

public class EquippedItemInfoDialog : ItemInfoDialog
{
	public GameObject monsterIcon;
	public GameObject[] picPanelList;
	public GameObject selector;

	private Monster monster;
	private bool bShowingPotions;
	
	public bool show(MyScene aScene, Item it, Monster aMonster)
	{
		if (base.show(aScene, it, Mode.ViewFromList, false))
		{
			monster = aMonster;

			// 뒤로가기 버튼은 숨김
			btnClose.SetActive(false);
			disableGUI();

			// A potion selects slot 0 at once, so a description is shown when the dialog opens.
			if (it != null && it.isPotion)
			{
				bShowingPotions = true;
				showPotions(true);
				doSelectPotion(0);

				iconDurability.SetActive(false);
				lblDurability.SetActive(false);
			}
			else
			{
				bShowingPotions = false;
				showPotions(false);
				hideSelector();

				// Durability is shown only when the base dialog holds an item.
				if (item != null)
				{
					iconDurability.SetActive(true);
					lblDurability.SetActive(true);
				}
			}

			showMonsterIcon();

			return true;
		}
		
		return false;
	}

	public void showMonsterIcon()
	{
		if (monster != null)
		{
			Sprite sprite = monster.getHeadSprite();
			MyUtils.changeSprite(monsterIcon, sprite);
			monsterIcon.SetActive(true);
		}
		else
		{
			logWarning("monster is null!");
			monsterIcon.SetActive(false);
		}
	}
	
	public void showPotions(bool bVisible)
	{
		namePanel.SetActive(! bVisible);

		// Slot 0 stays active in both modes; only slots from 1 onward are toggled.
		for (int i = 1; i < picPanelList.Length; i ++)
		{
			picPanelList[i].SetActive(bVisible);
		}

		if (! bVisible)
		{
			return;
		}

		descPanel.SetActive(false);

		if (monster != null)
		{
			List<Potion> potList = monster.potions;
			// Up to eight slots are filled, limited by the panel array's length. Slots with no
			// potion get the "icon_xxx" sprite and no level. Filled slots show "L" plus the level,
			// such as "L3".
			for (int i = 0; i < 8; i ++)
			{
					if (i < picPanelList.Length)
					{
						GameObject panel = picPanelList[i];
						GameObject picObj = panel.transform.Find("Picture").gameObject;
						GameObject lvObj = panel.transform.Find("Level").gameObject;
						
						Potion pot = null;
						if (i < potList.Count)
						{
							pot = potList[i];
						}

						Sprite sprite = null;
						if (pot == null)
						{
							sprite = MyUtils.getSpriteFromSheet("icon_xxx");
							lvObj.SetActive(false);
						}
						else
						{
							sprite = pot.getSprite();
							string lvTxt = "L" + pot.level.ToString();
							MyUtils.changeText(lvObj, lvTxt);
							lvObj.SetActive(true);
						}

						MyUtils.changeSprite(picObj, sprite);
					}
			}
		}
		else
		{
			logWarning("monster is null!");
		}
	}
	
	public void doSelectPotion(int index)
	{
		if (bShowingPotions)
		{
			Potion pot = monster.getPotion(index);

			// If the slot holds no potion, the description and the selector are hidden.
			if (pot != null)
			{
				descPanel.SetActive(true);
				clearDescription();
				string itemDesc = showPotionDesc(pot);

				GameObject panel = picPanelList[index];
				highlightPicturePanel(panel);

				float additionalHeight = 0;
				// Extra height is added only when the description is longer than one character. It
				// is the text's actual height minus its y position.
				if (itemDesc.Length > 1)
				{
					additionalHeight = MyUtils.getActualHeight(descVal) - descVal.transform.localPosition.y;
				}
				adjustContentHeight(additionalHeight);
			}
			else
			{
				descPanel.SetActive(false);
				hideSelector();
			}
		}
	}

	private void highlightPicturePanel(GameObject panel)
	{
		selector.transform.localPosition = panel.transform.localPosition;
		selector.SetActive(true);
	}

	private void hideSelector()
	{
		selector.SetActive(false);
	}

	/// <summary>
	/// Gives both the description text and its content container the same height, keeping their
	/// current widths. It only logs if any of the three objects is missing.
	/// </summary>
	protected override void adjustContentHeight(float descH)
	{
		if (descVal != null && descPanel != null && descContent != null)
		{
			RectTransform rt = null;
			
			rt = descVal.GetComponent<RectTransform>();
			rt.sizeDelta = new Vector2(rt.sizeDelta.x, descH);
			
			rt = descContent.GetComponent<RectTransform>();
			rt.sizeDelta = new Vector2(rt.sizeDelta.x, descH);
		}
		else
		{
			MyUtils.log("some variables are missing");
		}
	}
}
