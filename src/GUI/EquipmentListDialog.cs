/*
 * Builds the shop list for one of three tabs (racks and chests, equipment, decorations) and
 * handles buying from it. updateDisplay clears the panel, recolours the tabs, rebuilds dataList
 * for the current category and starts showNextData, which builds one block per entry, yielding
 * once between blocks. Each block stores its dataList position in MyCustValue.num1, and
 * doSelectBlock reads that position back to find its Equipment. selectedEQ carries the choice from
 * doSelectBlock through the confirm dialog to confirmedPurchase, and it is cleared on cancel or
 * after a successful purchase. While the tutorial runs, only a weapon rack or a checkout counter
 * can be bought, and indicators guide the player.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SmartLocalization;

public class EquipmentListDialog : MyDialog
{
	/// <summary>
	/// doSelectCategory casts a tab button's MyCustValue.num1 to this enum, so the buttons must
	/// carry 0 for Rack, 1 for Equipment and 2 for Decoration.
	/// </summary>
	public enum Category
	{
		Rack = 0,
		Equipment,
		Decoration
	}

	public GameObject btnRackTab;
	public GameObject btnEquipmentTab;
	public GameObject btnDecorationTab;

	/// <summary>
	/// updateDisplay resets all three tabs to the normal colours first, then highlights only the
	/// tab that matches category.
	/// </summary>
	private Color32 NORMAL_TAB_COLOR = Color.white;
	private Color32 NORMAL_TAB_TEXT_COLOR = new Color32(50, 50, 50, 255);
	private Color32 SELECTED_TAB_COLOR = new Color32(28, 180, 255, 255);
	private Color32 SELECTED_TAB_TEXT_COLOR = Color.white;
	
	/// <summary>
	/// dataList is rebuilt on every updateDisplay. index is the next entry showNextData will build,
	/// and total counts the blocks already placed, which sets each new block's vertical offset.
	/// </summary>
	private List<Equipment> dataList;
	private int index;
	private int total;
	/// <summary>
	/// Chest sprites are treated as this square size before being fitted into the image panel.
	/// </summary>
	private float CHEST_DISPLAY_SIZE = 96f;

	private Category category;

	private Equipment selectedEQ;

	public bool bUpdateDisplay = true;

	protected override void Start()
	{
		base.Start();
		// Hiding the template keeps it out of the list, so only its clones are shown.
		templateBlock.SetActive(false);

		string text = MyUtils.getString("S_EQUIPMENT_LIST_DLG_TITLE");
		MyUtils.changeText(lblTitle, text);
	}

	protected override void initText()
	{
		base.initText();

		string text = null;

		text = MyUtils.getString("S_RACK") + "/" + MyUtils.getString("S_CHEST");
		MyUtils.changeText(btnRackTab.transform.Find("Text"), text);

		text = MyUtils.getString("S_EQUIPMENT");
		MyUtils.changeText(btnEquipmentTab.transform.Find("Text"), text);

		text = MyUtils.getString("S_DECORATION");
		MyUtils.changeText(btnDecorationTab.transform.Find("Text"), text);
	}

	/// <summary>
	/// Rebuilds the whole list for the current category. It must run after category changes,
	/// because blocks refer back to dataList by position.
	/// </summary>
	public void updateDisplay()
	{
		MyUtils.removeAllChildren(displayPanel);
		Vector2 position = new Vector2(0, 0);
		// Moves the content back to its origin, so a new list starts scrolled to the top.
		displayPanel.transform.localPosition = position;

		MyUtils.setColor(btnRackTab, NORMAL_TAB_COLOR);
		MyUtils.setColor(btnEquipmentTab, NORMAL_TAB_COLOR);
		MyUtils.setColor(btnDecorationTab, NORMAL_TAB_COLOR);

		GameObject rackTabText = btnRackTab.transform.Find("Text").gameObject;
		MyUtils.setColor(rackTabText, NORMAL_TAB_TEXT_COLOR);

		GameObject equipTabText = btnEquipmentTab.transform.Find("Text").gameObject;
		MyUtils.setColor(equipTabText, NORMAL_TAB_TEXT_COLOR);

		GameObject decoTabText = btnDecorationTab.transform.Find("Text").gameObject;
		MyUtils.setColor(decoTabText, NORMAL_TAB_TEXT_COLOR);

		switch (category)
		{
			case Category.Rack:
				MyUtils.setColor(btnRackTab, SELECTED_TAB_COLOR);
				MyUtils.setColor(rackTabText, SELECTED_TAB_TEXT_COLOR);
				break;

			case Category.Equipment:
				MyUtils.setColor(btnEquipmentTab, SELECTED_TAB_COLOR);
				MyUtils.setColor(equipTabText, SELECTED_TAB_TEXT_COLOR);
				break;

			case Category.Decoration:
				MyUtils.setColor(btnDecorationTab, SELECTED_TAB_COLOR);
				MyUtils.setColor(decoTabText, SELECTED_TAB_TEXT_COLOR);
				break;
		}

		dataList = new List<Equipment>();

		if (category == Category.Rack)
		{
			// The rack tab uses four groups: WeaponRack and the next two enum values, then Chest
			// in place of the fourth. Each group is added once per level from 1 to its maximum
			// level, so a maximum level of 3 adds levels 1, 2 and 3.
			int rackCategoryCount = 4;
			for (int i = 0; i < rackCategoryCount; i ++)
			{
				Equipment.Type type = (Equipment.Type) (Equipment.Type.WeaponRack + i);
				if (i == 3)
				{
					type = Equipment.Type.Chest;
				}

				int maxLevel = Equipment.getMaxLevelByType(type);
				for (int j = 0; j < maxLevel; j ++)
				{
					int level = j + 1;
					// Types that are not racks are logged and skipped, so they add nothing to the
					// list.
					if (Equipment.isRack(type))
					{
						dataList.Add(Rack.getInstance(type, level));
					}
					else
					{
						logWarning("it is not a rack!");
					}
				}
			}
		}
		else if (category == Category.Equipment)
		{
			// 읽을때는 배열로 읽어 들임(추후 소장 장비 추가 될 경우 대비)
			List<Equipment> equipmentList = new List<Equipment>();

			// Checkout counters are added at every level ahead of the sorted list, so they always
			// come first on this tab.
			Equipment.Type checkoutType = Equipment.Type.CheckoutCounter;
			int checkoutMaxLevel = Equipment.getMaxLevelByType(checkoutType);
			for (int j = 0; j < checkoutMaxLevel; j ++)
			{
				int level = j + 1;
				Equipment newEQ = Equipment.getInstance(checkoutType, level);
				dataList.Add(newEQ);
			}

			// Fifteen consecutive enum values starting at Decomposer are read, one instance each
			// with no level argument. Rack types go through Rack.getInstance.
			int categoryCount = 15;
			for (int i = 0; i < categoryCount; i ++)
			{
				Equipment.Type type = (Equipment.Type) (Equipment.Type.Decomposer + i);
				if (Equipment.isRack(type))
				{
					equipmentList.Add(Rack.getInstance(type));
				}
				else
				{
					equipmentList.Add(Equipment.getInstance(type));
				}
			}

			// The list is sorted by ascending reqLevel. List.Sort is not stable, so entries with
			// equal reqLevel may come out in any order.
			equipmentList.Sort((a, b) =>
			{
				return a.reqLevel.CompareTo(b.reqLevel);
			});

			dataList.AddRange(equipmentList);
		}
		else if (category == Category.Decoration)
		{
			List<Equipment> decoList = new List<Equipment>();
			
			// The five consecutive types starting at Decoration_Vase are listed at every level up
			// to each type's maximum.
			int categoryCount = 5;
			for (int i = 0; i < categoryCount; i ++)
			{
				Equipment.Type type = (Equipment.Type) (Equipment.Type.Decoration_Vase + i);
				int maxLevel = Equipment.getMaxLevelByType(type);
				for (int j = 0; j < maxLevel; j ++)
				{
					int level = j + 1;
					// For carpets, only levels above the owned carpetLevel are listed. With
					// carpetLevel 2 and a maximum of 4, only levels 3 and 4 appear, so bought
					// carpets drop out of the list.
					if (type == Equipment.Type.Decoration_Carpet)
					{
						if (level > GameData.instance.carpetLevel)
						{
							decoList.Add(Decoration.getInstance(type, level));
						}
					}
					else if (Equipment.isDecoration(type))
					{
						decoList.Add(Decoration.getInstance(type, level));
					}
					else
					{
						logWarning("it is not a decoration!");
					}
				}
			}

			dataList.AddRange(decoList);
		}
		
		
		// Both counters are reset before the coroutine starts, so blocks are placed from the top
		// and their num1 values match dataList positions.
		index = 0;
		total = 0;
		StartCoroutine(showNextData());
		
		if (GameScene.instance != null)
		{
			// The toolbar is refreshed after a 0.5 s delay, and only when a GameScene exists.
			MyUtils.delayProcess(0.5f, GameScene.instance.updateToolbar, null);
		}
	}
	
	public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true)
	{
		// The list is rebuilt only when the base dialog actually opens.
		if (base.show(mode, bPlaySoundEffect))
		{
			updateDisplay();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Handles one entry per call. After the block is placed, it yields once, starts a new run for
	/// the next entry, and then recomputes the content height from the current total. The chain
	/// stops when index reaches dataList.Count.
	/// </summary>
	IEnumerator showNextData()
	{
		RectTransform cprt = displayPanel.GetComponent<RectTransform>();
		
		if (dataList != null && index < dataList.Count)
		{
			// The post-increment is why the block's num1 is set to index - 1: that is this entry's
			// position in dataList.
			Equipment eq = dataList [index ++];
			
			bool bLocked = false;
			int playerLv = GameData.instance.playerData.level;
			int reqLv = eq.getRequiredLevel();
			// A locked entry, meaning the player's level is below the required level, gets
			// placeholder name, description and price texts, hides the price value and gold icon,
			// passes its image to fillColor, and is not marked as viewed.
			if (playerLv < reqLv)
			{
				// 아직 해금되지 않음
				bLocked = true;
			}

			GameObject gobj = GameObject.Instantiate(templateBlock);
			gobj.name = "Block";
			gobj.transform.SetParent(displayPanel.transform);
			gobj.SetActive(true);
			
			MyCustValue custVal = gobj.GetComponent<MyCustValue>();
			custVal.num1 = index - 1;
			
			if (GameManager.isEnglish())
			{
				// In English, blocks are made 40 units taller than the template.
				float blockH = gobj.GetHeight();
				blockH += 40;
				gobj.SetHeight(blockH);
			}

			GameObject imgPanelObj = gobj.transform.Find("Img Panel").gameObject;
			
			// 큰 이미지를 준비!
			Sprite sprite = eq.getSprite();
			if (sprite != null)
			{
				GameObject imgObj = MyUtils.createImageGameObject(sprite);
				if (imgObj != null)
				{
					imgObj.transform.SetParent(imgPanelObj.transform);
					imgObj.transform.SetAsFirstSibling();
					
					Vector2 panelSize = MyUtils.getBoundarySize(imgPanelObj);
					Vector2 imgSize = MyUtils.getSpriteActualSize(imgObj);
					if (eq.isChest())
					{
						imgSize = new Vector2(CHEST_DISPLAY_SIZE, CHEST_DISPLAY_SIZE);
					}
					// The image is fitted by keeping its ratio of height to width. If it is too
					// wide, the width is clamped to the panel and the height scaled; otherwise, if
					// it is too tall, the height is clamped. A 200x100 image in a 150x150 panel
					// has ratio 0.5 and becomes 150x75.
					float ratio = imgSize.y / imgSize.x;
					if (imgSize.x > panelSize.x)
					{
						imgSize.x = panelSize.x;
						imgSize.y = imgSize.x * ratio;
					}
					else if (imgSize.y > panelSize.y)
					{
						imgSize.y = panelSize.y;
						imgSize.x = imgSize.y / ratio;
					}
					
					RectTransform imgRt = imgObj.GetComponent<RectTransform>();
					imgRt.SetSize(imgSize);
					
					// The image is placed half the panel's size to the right and down from the
					// panel's origin.
					imgObj.transform.localPosition = new Vector2(panelSize.x / 2, -panelSize.y / 2);

					if (bLocked)
					{
						MyUtils.fillColor(imgObj);
					}
				}
			}
			else
			{
				string spriteName = eq.getSpriteName();
				logWarning("there is no sprite! " + spriteName);
			}

			GameObject fullVerObj = imgPanelObj.transform.Find("Full Version Block").gameObject;
			// The full-version notice shows only when the item needs the full version and the
			// platform is not Steam.
			if (eq.isReqFullVersion() && !GameManager.isPlatformSteam())
			{
				string text = MyUtils.getString("S_ONLY_FULL_VERSION");
				MyUtils.changeText(fullVerObj, text);
				fullVerObj.SetActive(true);
			}
			else
			{
				fullVerObj.SetActive(false);
			}

			GameObject panelObj = gobj.transform.Find("Info Panel").gameObject;
			
			GameObject fieldObj = null;
			GameObject valueObj = null;
			
			float fieldX = 0;
			float fieldW = 0;
			float valueGap = 10f;
			
			fieldObj = panelObj.transform.Find("Name").gameObject;
			if (bLocked)
			{
				MyUtils.changeText(fieldObj, "??????");
			}
			else
			{
				MyUtils.changeText(fieldObj, eq.getName());
			}
			
			GameObject descObj = panelObj.transform.Find("Desc").gameObject;
			if (bLocked)
			{
				MyUtils.changeText(descObj, "????????????");
			}
			else
			{
				MyUtils.changeText(descObj, eq.getDesc());

				// Outside Asian languages, the description text shrinks to fit, between sizes 12
				// and 20.
				if (!GameManager.isAsiaLanguage())
				{
					Text txt = descObj.GetComponent<Text>();
					txt.resizeTextForBestFit = true;
					txt.resizeTextMaxSize = 20;
					txt.resizeTextMinSize = 12;
				}
			}
			
			fieldObj = panelObj.transform.Find("Price Field").gameObject;
			valueObj = panelObj.transform.Find("Price Value").gameObject;
			GameObject iconObj = panelObj.transform.Find("Icon Gold").gameObject;
			if (bLocked)
			{
				MyUtils.changeText(fieldObj, "??????");
				valueObj.SetActive(false);
				iconObj.SetActive(false);
			}
			else
			{
				string text = MyUtils.getString("S_PRICE") + ":";
				MyUtils.changeText(fieldObj, text);
				
				text = eq.getPrice().ToString();
				MyUtils.changeText(valueObj, text);
				
				// The gold icon is placed valueGap to the right of the end of the price label, and
				// the value text follows after the 24-unit icon width. With fieldX 0 and fieldW
				// 60, the icon sits at 70 and the value at 94.
				fieldX = fieldObj.transform.localPosition.x;
				fieldW = MyUtils.getActualWidth(fieldObj);
				float iconW = 24f;
				// 값 위치를 바꾸어 준다!
				iconObj.transform.localPosition = new Vector2(fieldX + fieldW + valueGap,
				                                              iconObj.transform.localPosition.y);
				
				valueObj.transform.localPosition = new Vector2(fieldX + fieldW + valueGap + iconW,
				                                               valueObj.transform.localPosition.y);
			}
			
			// The anchors stretch across the parent's top edge, with the pivot at the top-left. A
			// sizeDelta.x of 0 therefore makes the block exactly as wide as the panel while
			// keeping its own height.
			RectTransform rt = gobj.GetComponent<RectTransform>();
			float height = rt.GetHeight();
			rt.sizeDelta = new Vector2(0, height);
			rt.transform.localScale = new Vector2(1, 1);
			rt.anchorMin = new Vector2(0, 1);
			rt.anchorMax = new Vector2(1, 1);
			rt.pivot = new Vector2(0, 1);
			
			float gap = 10f;
			// Blocks stack downward by height plus gap. With a height of 150, the third block
			// (total 2) sits at y = -320.
			float y = - total * (height + gap);
			rt.transform.localPosition = new Vector2(0, y);

			if (!bLocked)
			{
				GameData.instance.setEquipmentTypeAsViewed(eq.type, eq.level);
			}

			total ++;
			
			yield return new WaitForSeconds(0);
			StartCoroutine(showNextData());
			
			// With 3 blocks of height 150, the content height is 3*150 + 2*10 = 470.
			float totalHeight = total * height + (total - 1) * gap;
			setContentHeight(totalHeight);
		}
	}
	
	/// <summary>
	/// Reads the category from the pressed tab button's num1. See the Category enum.
	/// </summary>
	public void doSelectCategory()
	{
		GameObject btn = MyUtils.getSelectedGUI();
		MyCustValue custVal = btn.GetComponent<MyCustValue>();
		Category ct = (Category)custVal.num1;
		selectCategory(ct);
	}

	public void selectCategory(Category aCategory)
	{
		SoundManager.play("beep");

		// Choosing the tab that is already selected still rebuilds the list.
		category = aCategory;
		updateDisplay();

		GameScene gs = GameScene.instance;
		if (gs != null && gs.bTutorialEnabled)
		{
			// During the tutorial, the indicator points at the first block of the new list.
			showIndicatorAtBlock(0);
		}
	}

	public void showIndicatorAtBlock(int index)
	{
		if (isVisible())
		{
			// After 0.2 s, the old indicators are cleared and a new one is shown at the block. The
			// offset (150, -180) is scaled by the dialog's x scale, so a scale of 0.5 gives (75,
			// -90). getBlockAt returns null if that block does not exist.
			MyUtils.delayProcess(0.2f, () =>
			{
				scene.clearIndicators();
				
				Vector2 pos = new Vector2(150, -180);
				float scale = this.transform.localScale.x;
				pos.x *= scale;
				pos.y *= scale;
				
				GameObject block = getBlockAt(index);
				GameObject indi = scene.showIndicatorAtTarget(block, pos);
			}, null);
		}
	}

	public void doSelectBlock()
	{
		SoundManager.play("beep");

		GameObject obj = MyUtils.getSelectedGUI();

		MyCustValue custVal = obj.GetComponent<MyCustValue>();
		// num1 is the dataList position written in showNextData, so it only matches while the list
		// has not been rebuilt for another category.
		int index = custVal.num1;

		Equipment eq = dataList[index];
		string eqName = eq.getName();

		selectedEQ = eq;
		
		GameScene gs = GameScene.instance;
		if (gs != null && gs.bTutorialEnabled)
		{
			// 상점 가능한 장비들을 확인.
			List<Equipment> eqList = GameData.instance.getEquipments(Equipment.Type.Unknown);

			// 진열대가 아닌 건 구입할 수 없음.
			if (eq.type != Equipment.Type.WeaponRack && eq.type != Equipment.Type.CheckoutCounter)
			{
				// In the tutorial, any type other than weapon rack or checkout counter is refused
				// with the disabled-UI message.
				gs.showDisableUIMsg();
				return;
			}
			
			// 보유 중인 장비가 1개만 있어야 함...
			if (eq.type == Equipment.Type.WeaponRack)
			{
				// Buying is also refused once the player owns any equipment of the chosen type, so
				// at most one of each is bought during the tutorial.
				foreach (Equipment tmpEq in eqList)
				{
					if (tmpEq.type == Equipment.Type.WeaponRack)
					{
						gs.showDisableUIMsg();
						return;
					}
				}
			}
			else
			{
				foreach (Equipment tmpEq in eqList)
				{
					if (tmpEq.type == Equipment.Type.CheckoutCounter)
					{
						gs.showDisableUIMsg();
						return;
					}
				}
			}
		}

		// Locked entries are still listed and selectable, so the level requirement is checked
		// again before buying.
		int playerLv = GameData.instance.playerData.level;
		int reqLv = eq.getRequiredLevel();
		if (playerLv < reqLv)
		{
			// 아직 해금되지 않음
			string msg = MyUtils.getString("S_ALERT_UNLOCK_REQ_LEVEL", reqLv);
			scene.alert(msg);
			SoundManager.playError();
			return;
		}

		// The purchase check uses isFullVersion, while the list's notice uses isPlatformSteam.
		if (eq.isReqFullVersion() && !GameManager.isFullVersion())
		{
			// 풀버전에서만 구매가 가능함.
			string itemName = eq.getName();
			string msg = MyUtils.getString("S_CONFIRM_UPGRADE_FULL_VERSION_NOW", itemName);
			scene.confirm(msg, () =>
			{
				// 상점으로 가자!
				TempData.instance.bShowIAPDialog = true;
				GameManager m = GameManager.Instance;
				m.changeScene("MarketScene");
			});
		}
		else
		{
			// 구매하기
			string msg = MyUtils.getString("S_CONFIRM_PURCHASE_EQUIPMENT", eqName);
			// The confirm callback, confirmedPurchase, reads selectedEQ, and the cancel callback
			// clears it.
			scene.confirm(msg, confirmedPurchase,
			              () =>
			{
				// 구매 취소...
				selectedEQ = null;
			});
		}
	}

	/// <summary>
	/// Spends the price of selectedEQ and delivers it. A carpet raises carpetLevel, which is never
	/// lowered. Any other equipment is added as a stashed copy. Both cases count a new equipment
	/// and refresh the player info. If decreaseMoney fails, it alerts instead and leaves selectedEQ
	/// as it was.
	/// </summary>
	private void confirmedPurchase()
	{
		if (selectedEQ == null)
		{
			logWarning("selectedEQ is null!");
			return;
		}

		// A local copy is used because selectedEQ is cleared at the end of a successful purchase.
		Equipment eq = selectedEQ;		
		GameScene gs = GameScene.instance;
		int cost = eq.getPrice();
		if (GameData.instance.decreaseMoney(cost, false))
		{
			if (eq.type == Equipment.Type.Decoration_Carpet)
			{
				// 레벨 갱신!
				if (eq.level > GameData.instance.carpetLevel)
				{
					GameData.instance.carpetLevel = eq.level;
				}
				
				// 십중팔구 튜토리얼 중일 것으로 예상
				if (gs != null)
				{
					gs.didPurchaseCarpet();
					
					// 창을 바로 닫아준다!
					hide(AnimationMode.Immediately);
					gs.hideMask();
				}
			}
			else
			{
				// The purchase is stored as a copy, so the list's entry stays unchanged.
				Equipment newEq = eq.copy();
				newEq.bStashed = true;
				GameData.instance.addEquipment(newEq, true);
			}

			TempData.instance.newEquipmentNumber ++;
			
			scene.showPlayerInfo(true);
			SoundManager.play("buy");
			
			if (gs != null && gs.bTutorialEnabled)
			{
				if (eq.type == Equipment.Type.WeaponRack)
				{
					// After a tutorial weapon rack purchase, the indicator moves to the equipment
					// tab, offset 90 units below it, to lead the player to the checkout counter.
					scene.clearIndicators();
					Vector2 pos = new Vector2(0, -90);
					
					GameObject block = gs.eqListDlg.getBlockAt(0);
					GameObject indi = scene.showIndicatorAtTarget(btnEquipmentTab, pos);
				}

				// 가용한 장비 목록을 구해 온다.
				bool weaponRackExists = false;
				bool checkoutCounterExists = false;
				List<Equipment> eqList = GameData.instance.getEquipments(Equipment.Type.Unknown);
				foreach (Equipment tmpEq in eqList)
				{
					if (tmpEq.type == Equipment.Type.WeaponRack)
					{
						weaponRackExists = true;
					}
					else if (tmpEq.type == Equipment.Type.CheckoutCounter)
					{
						checkoutCounterExists = true;
					}
				}
				
				if (weaponRackExists && checkoutCounterExists)
				{
					scene.showTutorial(17);
				}
			}

			selectedEQ = null;
		}
		else
		{
			scene.alert("S_ALERT_MONEY_IS_NOT_ENOUGH");
			SoundManager.playError();
		}
	}

	/// <summary>
	/// Blocks are parented in dataList order, so a child's position matches its list position.
	/// Indexes past the child count log a warning and return null.
	/// </summary>
	public GameObject getBlockAt(int index)
	{
		if (displayPanel.transform.childCount > index)
		{
			return displayPanel.transform.GetChild(index).gameObject;
		}
		else
		{
			MyUtils.logWarning("the index exceeds the children count... index: " + index
			                   + ", children count: " + displayPanel.transform.childCount);
		}

		return null;
	}
}
