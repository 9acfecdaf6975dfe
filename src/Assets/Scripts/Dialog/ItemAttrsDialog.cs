/*
 * Shows a sliding dialog that lists an item's attributes, one row per attribute cloned from a
 * hidden template block. show clears the panel and builds the rows in list order through
 * createAttrBlock. Each call stacks its row below the previous one and records the running content
 * height, which sizes the scroll area. Each row keeps its list position as visible text, which
 * doInformation reads back to find the attribute. show must succeed first, since it sets the item
 * and scene the handler uses.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

#pragma warning disable 0219

public class ItemAttrsDialog : MyDialog {
	float totalHeight;
	Item item;

	public ItemAttrsDialog() : base() {}

	protected override void Awake() {
		base.Awake();

		templateBlock.SetActive(false);
	}

	public bool show(MyScene aScene, Item it) {
		if (it == null) {
			MyUtils.logWarning("!!!!!!! there is no item object!");
			return false;
		}
		// If the base dialog refuses to open, the item and scene are left as they were.
		if (!base.show(AnimationMode.Slide)) {
			return false;
		}
		item = it;
		scene = aScene;

		int index = 0;
		List<ItemAttr> attrList = item.attrList;

		// title
		string title = MyUtils.getString("S_ITEM_ATTRS_DLG_TITLE");
		MyUtils.changeText(lblTitle, title);

		MyUtils.removeAllChildren(displayPanel);
		List<ItemAttr.Type> unlockAttrTypes = GameData.instance.getUnlockedItemAttrTypes();
		foreach (ItemAttr attr in attrList) {
			createAttrBlock(attr, index ++);
		}
		setContentHeight(totalHeight);
		displayPanel.transform.localPosition = new Vector2(0f, 0f);

		return true;
	}

	GameObject createAttrBlock(ItemAttr attr, int index) {
		if (templateBlock != null) {
			Vector2 size = templateBlock.GetSize();

			// Rows are spaced by the truncated height plus the gap: a 40-unit template puts rows
			// at y 0, -50 and -100.
			float height = (int)size.y;
    		GameObject block = GameObject.Instantiate(templateBlock);
    		block.transform.SetParent(displayPanel.transform);
    		block.transform.localScale = new Vector2(1f, 1f);

			float gap = 10f;

			// Index
			Transform tfObj = block.transform.Find("Index");
			if (tfObj != null) {
				MyUtils.changeText(tfObj, index.ToString());
			}

			// Text
			tfObj = block.transform.Find("Text");
			if (tfObj != null) {
				string t = ItemAttr.getName(attr.type);
				if (!attr.isNoValue()) {
					string strV = attr.value.ToString();
					if (attr.isValuePercentage()) {
						// The stored value is in tenths, so 125 shows as "12.5%".
						strV = (attr.value / 10f).ToString("F1") + "%";	// convert base 1/10 to percentage and show 1 decimals
					}
					t += ": " + strV;
				}
				MyUtils.changeText(tfObj.gameObject, t);
			}

 			// set position
			float yPos = index * -(height + gap);
    		block.transform.localPosition = new Vector2(0f, yPos);
 			RectTransform rt = block.GetComponent<RectTransform>();
			// Zeroing the horizontal offsets stretches each row to the panel's width.
			rt.offsetMin = new Vector2(0f, rt.offsetMin.y);
			rt.offsetMax = new Vector2(0f, rt.offsetMax.y);
    		block.SetActive(true);

    		// This is the bottom of the newest row: with three 40-unit rows, it is 100 + 40 = 140.
    		totalHeight = -yPos + size.y;

    		return block;
    	}
    	return null;
    }

    // Button events /////////////////////////
    // Information
    public void doInformation() {
    	GameObject btn = EventSystem.current.currentSelectedGameObject;
    	if (btn != null) {
    		GameObject blockObj = btn.transform.parent.gameObject;	// block object
			Transform tfObj = blockObj.transform.Find("Index");
			if (tfObj != null) {
				Text text = tfObj.GetComponent<Text>();
				// The row's index text maps straight back to a position in attrList.
				int index = int.Parse(text.text);
		        ItemAttr attr = item.attrList[index];
		        string desc = ItemAttr.getDescription(attr.type, item);
		        scene.alert(desc);
			}
			else {
				logWarning("cannot find Index game object!");
			}
    	}
    	else {
    		logWarning("there is no selected game object!");
    	}
    }
}
