/*
 * Lists customer reviews under the average score. Each row shows a creature image, a row of stars,
 * the message and the time. Besides rebuilding on show, Update rebuilds while the dialog is
 * visible whenever bUpdateDisplay is set. updateDisplay clears that flag first, so a flag raised
 * elsewhere refreshes an open list exactly once.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 評價列表: what the customers said about the shop, newest first
/// </summary>
public class ReviewListDialog : MyDialog {
	public GameObject lblAvgScore;

	[HideInInspector]
	public bool bUpdateDisplay = true; // set when a review is added

	protected override void Awake() {
		base.Awake();
		templateBlock.SetActive(false);
	}

	protected override void initText() {
		MyUtils.changeText(lblTitle, MyUtils.getString("S_REVIEWS"));
	}

	public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
		if (base.show(mode, bPlaySoundEffect)) {
			displayPanel.transform.localPosition = Vector2.zero;
			updateDisplay();
			return true;
		}
		return false;
	}

	protected override void Update() {
		base.Update();
		if (bUpdateDisplay && isVisible()) {
			updateDisplay();
		}
	}

	public void updateDisplay() {
		// Cleared before rebuilding so that Update doesn't redo the work every frame.
		bUpdateDisplay = false;
		MyUtils.removeAllChildren(displayPanel);
		// The average is shown to one decimal place: 3.67 appears as 3.7. It is set even when
		// there are no reviews.
		MyUtils.changeText(lblAvgScore, GameData.instance.getAvgReviewScores().ToString("F1"));

		List<Review> list = GameData.instance.getReviews();
		if (list.Count == 0) {
			showEmptyMessage();
			return;
		}

		float gap = 10;
		float blockH = MyUtils.getBoundarySize(templateBlock).y;
		for (int i = 0; i < list.Count; i++) {
			Review r = list[i];
			GameObject block = Instantiate(templateBlock);
			block.name = "Review " + i;
			block.transform.SetParent(displayPanel.transform);
			block.transform.localScale = Vector2.one;
			block.transform.localPosition = new Vector2(0, -(blockH + gap) * i);
			block.SetActive(true);

			Transform imagePanel = block.transform.Find("ImagePanel");
			MyUtils.removeAllChildren(imagePanel);
			// The image is 80% of the row height so that it fits inside the row.
			GameObject img = Monster.createImageObjByType(r.monsterType, r.monsterStyle, r.monsterDisplayColor, blockH * 0.8f);
			img.transform.SetParent(imagePanel);
			img.transform.localPosition = Vector2.zero;

			// The score is truncated: 4.9 gives four stars, and there are no half stars.
			MyUtils.changeText(block.transform.Find("Score"), new string('★', (int)r.score));
			MyUtils.changeText(block.transform.Find("Message"), r.message);
			MyUtils.changeText(block.transform.Find("Time"), r.createdTime.ToString("yyyy-MM-dd HH:mm"));
		}
		setContentHeight(list.Count * (blockH + gap) - gap);
	}
}
