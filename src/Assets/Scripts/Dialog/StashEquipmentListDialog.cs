/*
 * Shows the stash's equipment as a wrapping grid of sprite blocks and lets the player sell one by
 * tapping it. updateDisplay copies the stash list and starts a chain of coroutines that places one
 * block per frame. A new row starts when the next block would pass the panel width, and the
 * content height is reset after each placement. Selecting a block finds its equipment by stored
 * index in dataList and asks for confirmation, then confirmedSell removes the item, pays its price
 * and rebuilds the whole display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class StashEquipmentListDialog : MyDialog 
{
	const float TOTAL_HEIGHT_OFFSET = 7f;
    const float BLOCK_HEIGHT = 100f;
	const float BLOCK_PADDING = 10f;
	
	List<Equipment> dataList = null;
	List<Equipment> remainList = null;
	int total = 0;
	int totalRows = 0;
	float totalHeight = 0f;
	Equipment selectedEQ = null;
	float lastBlockX, lastBlockY;

    protected override void Start()
	{
		base.Start();
		
		templateBlock.SetActive(false);

        string title = MyUtils.getString("S_EQUIPMENT_LIST_DLG_TITLE_STASH");
		MyUtils.changeText(lblTitle, title);
	}
	
	#region UI
	public override bool show (AnimationMode mode =  AnimationMode.Slide, bool bPlaySoundEffect = true)
	{
		if (base.show (mode, bPlaySoundEffect))
		{
			updateDisplay();
            displayPanel.transform.localPosition = new Vector2(0, 0);
			return true;
		}
		return false;
	}
	
	public virtual void updateDisplay()
	{
		MyUtils.removeAllChildren(displayPanel);
		
		// Stops any placement chain from an earlier build so two chains never add blocks at once.
		StopAllCoroutines();
		
		dataList = GameData.instance.getStashEquipments();
		// The copy is used up, leaving dataList intact for doSelectBlock's index lookups.
		remainList = new List<Equipment>(dataList);
		total = 0;
		totalRows = 0;
		lastBlockX = lastBlockY = 0;
		
		if (remainList.Count > 0)
		{
			StartCoroutine(showNextData());
		}
		else
		{
			// show message
			showEmptyMessage();
		}
	}
	
	private IEnumerator showNextData()
	{
		RectTransform crt = displayPanel.GetComponent<RectTransform>();
		int cw = (int)(crt.sizeDelta.x);

		if (remainList != null && remainList.Count > 0)
		{
			// enumerate until empty
			
			Equipment eq = remainList[0];
			
			Sprite sprite = eq.getSprite();
			
			GameObject block = Instantiate(templateBlock);
			
			if (sprite != null)
			{
				block.name = "Block";
				block.transform.SetParent(displayPanel.transform);
				block.SetActive(true);

				// set data index
				MyCustValue custVal = block.GetComponent<MyCustValue>();
				// total counts every processed item, including ones dropped for lacking a sprite,
				// so num1 matches the item's index in dataList.
				custVal.num1 = total;
				
				// set sprite
				GameObject imgObj = block.transform.Find("Image").gameObject;
				MyUtils.changeSprite(imgObj, sprite);
				
				// resize
				Vector2 spriteSize = MyUtils.getSpriteActualSize(imgObj);
				// Blocks are 100 high with width following the sprite's aspect: a 200 x 100 sprite
				// gives ratio 0.5 and width 200.
				float ratio = (spriteSize.y/spriteSize.x);
				
				float height = BLOCK_HEIGHT;
				float width = height / ratio;				
				
				RectTransform rt = block.GetComponent<RectTransform>();
				rt.sizeDelta = new Vector2(width, height);
				rt.localScale = new Vector2(1, 1);
				rt.anchorMin = new Vector2(0,1);
				rt.anchorMax = new Vector2(0,1);
				rt.pivot  = new Vector2(0,1);
				
				// 超出範圍
				if (lastBlockX + width > cw)
				{
					// Start the next row at the left edge, 110 below the previous one.
					lastBlockX = 0;
					lastBlockY -= (BLOCK_HEIGHT + BLOCK_PADDING);
					totalRows++;
				}
				
				float x = lastBlockX;
				float y = lastBlockY;
				
				// position
				rt.localPosition = new Vector2(x, y);
				
				// update positions
				lastBlockX += (width + BLOCK_PADDING);
			}
			else
			{
				// can not get sprite
				logWarning("cannot get sprite!");
				Destroy(block);
			}

			total++;
			
			remainList.RemoveAt(0);

			// recursive call next
			yield return new WaitForSeconds(0f);
			// Each item is handled by a new coroutine started a frame later; the chain ends when
			// the list is empty.
			StartCoroutine(showNextData());
		}
		else
		{
			didFinishShowData();
		}
		
		// Recomputed on every call, e.g. after two wraps: 2 * 110 + 100 + 7 = 327.
		totalHeight = (totalRows * (BLOCK_HEIGHT + BLOCK_PADDING) + BLOCK_HEIGHT + TOTAL_HEIGHT_OFFSET);
		
		setContentHeight(totalHeight);
	}
	
	protected virtual void didFinishShowData()
	{
		
	}
	#endregion

	public void doSelectBlock()
	{
		GameObject button = EventSystem.current.currentSelectedGameObject;
		
		MyCustValue custVal = button.GetComponent<MyCustValue>();
		
		int dataIdx = custVal.num1;
		
		if (dataIdx >= 0 && dataIdx < dataList.Count)
		{
			// Kept so the confirmation callback knows which item to sell.
			Equipment eq = selectedEQ = (dataList[dataIdx]);
			
			// 判斷能否出售
			if (eq.isSellable())
			{
				int money = eq.getSellingPrice();
				string msg = MyUtils.getString("S_CONFIRM_SELL_EQUIPMENT", eq.getName());
				Sprite sprite = MyUtils.getSpriteFromSheet("icon_gold");
				string suffix = money.ToString();
                scene.confirmCust(msg, confirmedSell, null, sprite, suffix);
            }
			else
			{
                scene.alert("S_ALERT_THE_EQUIPMENT_IS_NOT_FOR_SALE");
				SoundManager.playError();
			}
		}
	}

	private void confirmedSell()
	{
		if (selectedEQ != null)
		{
			GameData.instance.removeEquipment(selectedEQ);

			// reward money
			int money = selectedEQ.getSellingPrice();
			GameData.instance.increaseMoney(money);
			scene.showPlayerInfo(true);

			SoundManager.play("sell");

			selectedEQ = null;

			// Rebuild from GameData so block indices match the stash without the sold item.
			updateDisplay();
		}
		else
		{
			logWarning("selectedEQ is null!");
		}
	}
}
