/*
 * Shows one block per totem type. Each block holds the totem icon, three rune stone slots drawn
 * with the rune sprite of the same type number, and the totem's name. show sets total and calls
 * updateBlocks, which starts one coroutine per type, and the block with the last index sizes the
 * scroll content. Each block stores its index and type in MyCustValue, and doShowDescription reads
 * the type back from the clicked block to show its description.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class TotemInfoDialog : MyDialog
{
	int total;

	#region Unity
	protected override void Awake() {
		base.Awake();
		templateBlock.SetActive(false);
	}
	protected override void initText() {
		base.initText();
		// title
		string strTitle = MyUtils.getString("S_TOTEM_INFO_DLG_TITLE");
		MyUtils.changeText(lblTitle, strTitle);
	}
	#endregion

	#region show / hide
	public override bool show(MyDialog.AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
		bool bShow = base.show(mode, bPlaySoundEffect);
		if (bShow) {
			// updateBlocks casts 1 + i, so type values 1 to 10 are shown.
			total = 10;
			updateBlocks();
		}
		return bShow;
	}
	#endregion

	public void updateBlocks() {
		MyUtils.removeAllChildren(displayPanel);

		for (int i=0; i<total; i++) {
			Totem.Type type = (Totem.Type)(1+i);
			createBlock(type, i);
		}
	}

	/// <summary>
	/// Content height is all block heights plus padding between them: ten 80 px blocks with 5 px
	/// padding give 800 + 45 = 845.
	/// </summary>
	private void didFinishUpdateBlocks(float padding) {
		Vector2 blockSize = templateBlock.GetSize();
		float height = total * blockSize.y + (total-1) * padding;
		setContentHeight(height);
	}

	#region create block
	public void createBlock(Totem.Type aType, int index) {
		StartCoroutine(_createBlock(aType, index));
	}

	/// <summary>
	/// Every block waits the same 0.05 s, then clones the template and stacks at x = 5, y = index *
	/// -(height + 5).
	/// </summary>
	private IEnumerator _createBlock(Totem.Type aType, int index) {
		yield return new WaitForSeconds(0.05f);

		Vector2 blockSize = templateBlock.GetSize();
		float padding = 5.0f;
		GameObject block = Instantiate(templateBlock) as GameObject;
		block.name = "Totem (" + aType.ToString() + ")";

		block.transform.SetParent(displayPanel.transform);
		float x = padding;
		float y = (float)index * -(blockSize.y + padding);

		block.transform.SetParent(displayPanel.transform);
		block.transform.localScale = new Vector2(1.0f, 1.0f);
		block.transform.localPosition = new Vector2(x, y);

		MyCustValue custVal = block.GetComponent<MyCustValue>();
		custVal.num1 = index;
		custVal.num2 = (int)aType;

		// image
		Transform imgObj = block.transform.Find("Icon");
		Sprite sprite = Totem.getSpriteByType(aType);
		MyUtils.changeSprite(imgObj, sprite);

		// rune stones
		Transform rsPanel = block.transform.Find("Rune Stone Panel");
		for (int i=0; i<3; ++i) {
			GameObject rsBlock = rsPanel.transform.Find("R" + (i+1)).gameObject;
			// The totem type's integer value is reused as a RuneStone.Type, so all three slots
			// show the same rune.
			Sprite rsSprite = RuneStone.getSpriteByType((RuneStone.Type)aType);
			rsBlock.changeChildImage(rsSprite, "Image");
		}

		// name
		GameObject lblName = block.transform.Find("Name").gameObject;
		MyUtils.changeText(lblName, Totem.getNameByType(aType));

		block.SetActive(true);

		if (index == total - 1) {
			didFinishUpdateBlocks(padding);
		}
	}
	#endregion

	public void doShowDescription() {
		GameObject selGui = MyUtils.getSelectedGUI();
		if (selGui != null) {
			// num2 holds the totem type set in _createBlock, so the selected object must be one of
			// those blocks.
			MyCustValue custVal = selGui.GetComponent<MyCustValue>();
			Totem.Type tType = (Totem.Type)custVal.num2;
			string strDesc = Totem.getDescByType(tType);
			scene.alert(strDesc);
		}
	}

	public void doShowInfo () {
		alert("S_TUTORIAL_TOTEM_COMMENT");
	}

}
