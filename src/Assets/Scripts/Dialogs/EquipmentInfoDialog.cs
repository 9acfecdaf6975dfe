/*
 * Shows a sliding dialog with an equipment's icon and two labelled rows, visit count and income,
 * plus a settings button that opens the scene's equipment settings dialog. show opens the dialog,
 * stores the equipment and clears the panel, then builds the rows from the hidden template and
 * sizes the scroll content from their height.
 */
using UnityEngine;
using UnityEngine.UI;
using static MyUtils;

public class EquipmentInfoDialog : MyDialog {

	public GameObject btnSettings;

	/**
	 * Private member variables
	 */

	private Equipment equipment;

// -------------------------------------------
//  Overriding methods
// -------------------------------------------

	/**
	 * @brief Awake this instance.
	 */
	protected override void Awake() {
		base.Awake();

		// The template stays hidden; createFieldAndValue activates each clone.
		templateBlock.SetActive(false);
	}

	/**
	 * @brief Start this instance.
	 */
	protected override void Start() {
		base.Start();
	}

// -------------------------------------------
// Public methods (overriding)
// -------------------------------------------

	public bool show(Equipment aEq) {
		// The dialog is opened before the equipment is stored, so on failure the previous
		// equipment is kept.
		if (! base.show(MyDialog.AnimationMode.Slide, true)) {
			return false;
		}

		// save values
		equipment = aEq;

		// clear
		removeAllChildren(displayPanel);

		// set icon
		Sprite sprite = equipment.getSprite();
		changeSprite(icon, sprite);

		// adjust icon size
		adjustIconSize();

		// set title
		string title = getString("S_EQUIPMENT_INFO_DLG_TITLE");
		changeText(lblTitle, title);

		// set info
		float totalHeight = showInfo();

		setContentHeight(totalHeight);

		displayPanel.transform.localPosition = new Vector2(0, 0);

		return true;
	}

	private float showInfo() {
		// visit count
		string field = getString("S_EQUIPMENT_VISIT_COUNT") + ":";
		string value = equipment.visitCount.ToString();
		GameObject block = createFieldAndValue(field, value);
		block.transform.SetParent(displayPanel.transform);
		float mHeight = getBoundarySize(block).y;
		// Row k (starting at 0) gets bottom -mHeight*(k+1) and top mHeight*k, stacking rows
		// downward by their own height.
		setRTLeftRightBottomTop(block, 0, 0, -mHeight * 1, mHeight * 0);
		int index = 1;

		// income
		field = getString("S_EQUIPMENT_INCOME") + ":";
		value = equipment.income + " G";
		block = createFieldAndValue(field, value);
		block.transform.SetParent(displayPanel.transform);
		mHeight = getBoundarySize(block).y;
		// This row uses k = 1.
		setRTLeftRightBottomTop(block, 0, 0, -mHeight * (index + 1), mHeight * index);
		index++;

		// After two rows index is 2; e.g. mHeight 30 gives 2*30+7 = 67, using the last row's
		// height for both rows.
		float totalHeight = index * mHeight + 7;

		return totalHeight;

	}

	private GameObject createFieldAndValue(string fieldStr, string valueStr) {
		GameObject go = Instantiate(templateBlock);
		go.SetActive(true);

		// change the text
		GameObject fieldLabel = go.transform.Find("Field").gameObject;
		changeText(fieldLabel, fieldStr);

		GameObject valueLabel = go.transform.Find("Value").gameObject;
		changeText(valueLabel, valueStr);

		// adjust size
		repositionFieldAndValueLabel(fieldLabel, valueLabel, 10, false);

		return go;
	}

// -------------------------------------------
// Button click events
// -------------------------------------------

	public void doSettings() {
		// Does nothing when there is no GameScene instance.
		if (GameScene.instance != null) {
			GameScene.instance.showEquipmentSettingsDialog();
		}
	}

}
