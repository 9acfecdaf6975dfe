/*
 * Shows the materials an adventure brought home. show sets the factor label as a percentage and
 * the optional summary. updateDisplay then clears the panel and stacks one copy of the hidden
 * template per material, sizing the content to fit.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 冒險/旅行結果: the materials brought back, with the factor that weighed them
/// </summary>
public class AdventureResultDialog : MyDialog {
	public GameObject lblFactor;
	public GameObject lblSummary;

	protected override void Awake() {
		base.Awake();
		// The template stays hidden; only its activated clones are displayed.
		templateBlock.SetActive(false);
	}

	protected override void initText() {
		MyUtils.changeText(lblTitle, MyUtils.getString("S_ADVENTURE_RESULT"));
	}

	public bool show(float factor, Dictionary<ItemMaterial.Type, int> res, string summary = null) {
		if (base.show(AnimationMode.Slide, true)) {
			// For example, a factor of 0.4 shows as 40%.
			string txt = MyUtils.getString("S_RESULT_FACTOR") + ": " + Mathf.RoundToInt(factor * 100) + "%";
			MyUtils.changeText(lblFactor, txt);
			lblSummary.SetActive(!string.IsNullOrEmpty(summary));
			MyUtils.changeText(lblSummary, summary ?? string.Empty);
			displayPanel.transform.localPosition = Vector2.zero;
			updateDisplay(res);
			return true;
		}
		return false;
	}

	private void updateDisplay(Dictionary<ItemMaterial.Type, int> res) {
		MyUtils.removeAllChildren(displayPanel);
		if (res == null || res.Count == 0) {
			showEmptyMessage();
			return;
		}

		float gap = 6;
		float blockH = MyUtils.getBoundarySize(templateBlock).y;
		int index = 0;
		foreach (KeyValuePair<ItemMaterial.Type, int> pair in res) {
			GameObject block = Instantiate(templateBlock);
			block.name = pair.Key.ToString();
			block.transform.SetParent(displayPanel.transform);
			block.transform.localScale = Vector2.one;
			// Rows stack downward. With blockH 50 and gap 6, the third row sits at y = -112, and
			// three rows need 3 × 56 − 6 = 162 of height.
			block.transform.localPosition = new Vector2(0, -(blockH + gap) * index);
			block.SetActive(true);

			MyUtils.changeSprite(block.transform.Find("Icon"), ItemMaterial.getSpriteByType(pair.Key));
			MyUtils.changeText(block.transform.Find("Name"), ItemMaterial.getNameByType(pair.Key));
			MyUtils.changeText(block.transform.Find("Value"), "x " + pair.Value);
			index++;
		}
		setContentHeight(res.Count * (blockH + gap) - gap);
	}
}
