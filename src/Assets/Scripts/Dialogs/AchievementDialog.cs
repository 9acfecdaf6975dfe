/*
 * Lists the game's achievements as rows cloned from a hidden template. Each row shows the current
 * grade out of GOAL_TOTAL, the next goal with progress toward it, and a button to claim that
 * grade's gems. Each button carries its row index in MyCustValue.num1. doClaimReward reads that
 * index back from the selected GUI object, looks the achievement up in dataList, raises its
 * condition, adds the gems and rebuilds the list. The index therefore refers to the list built by
 * the latest updateDisplay.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 成就列表: each achievement has three goals, a goal reached gives its gems once
/// </summary>
public class AchievementDialog : MyDialog {
	public const int GOAL_TOTAL = 3;

	List<Achievement> dataList;

	protected override void Awake() {
		base.Awake();
		// The template stays inactive so that only its clones appear in the list.
		templateBlock.SetActive(false);
	}

	protected override void initText() {
		MyUtils.changeText(lblTitle, MyUtils.getString("S_ACHIEVEMENT"));
	}

	public bool show() {
		if (base.show(AnimationMode.Slide, true)) {
			// Scrolls back to the top each time the dialog opens.
			displayPanel.transform.localPosition = Vector2.zero;
			updateDisplay();
			return true;
		}
		return false;
	}

	public void updateDisplay() {
		MyUtils.removeAllChildren(displayPanel);
		dataList = GameData.instance.getAchievementList();
		if (dataList == null || dataList.Count == 0) {
			showEmptyMessage();
			return;
		}

		float gap = 10;
		float blockH = MyUtils.getBoundarySize(templateBlock).y;
		for (int i = 0; i < dataList.Count; i++) {
			// Rows stack downward: with blockH 100 and gap 10, row 2 sits at y = -220.
			createBlock(i, dataList[i], -(blockH + gap) * i);
		}
		// No gap is counted after the last row: 3 rows of height 100 give 3*110-10 = 320.
		setContentHeight(dataList.Count * (blockH + gap) - gap);
	}

	private void createBlock(int index, Achievement ach, float posY) {
		GameObject block = Instantiate(templateBlock);
		block.name = ach.key;
		block.transform.SetParent(displayPanel.transform);
		block.transform.localScale = Vector2.one;
		block.transform.localPosition = new Vector2(0, posY);
		block.SetActive(true);

		int cond = ach.getCondition();
		string key = "S_ACHIEVEMENT_" + ach.key.ToUpper();
		MyUtils.changeText(block.transform.Find("Title"), MyUtils.getString(key) + " (" + cond + "/" + GOAL_TOTAL + ")");

		// goalArray[cond] is only read when the achievement is not won, that is when condition is
		// below GRADE_COUNT, so it indexes the next grade's goal.
		string desc = ach.isWon() ? MyUtils.getString("S_ACHIEVEMENT_COMPLETED") : MyUtils.getString(key + "_DESC", ach.goalArray[cond]) + " (" + ach.getValue() + "/" + ach.goalArray[cond] + ")";
		MyUtils.changeText(block.transform.Find("Desc"), desc);

		// claim the gems of the reached goal
		Transform btn = block.transform.Find("Button");
		MyCustValue cv = btn.GetComponent<MyCustValue>();
		cv.num1 = index;
		if (!ach.isWon()) {
			// A won achievement keeps whatever text the button already had.
			MyUtils.changeText(btn.Find("Text"), MyUtils.getString("S_GEMS", ach.getReward(cond)));
		}
		if (ach.isReachGoal() && !ach.isWon()) {
			MyUtils.enableButton(btn.gameObject);
		} else {
			MyUtils.disableButton(btn.gameObject);
		}
	}

	public void doClaimReward() {
		GameObject go = MyUtils.getSelectedGUI();
		if (go == null) {
			logWarning("there is no selected button!");
			return;
		}
		// num1 holds the row index that createBlock stored.
		int index = go.GetComponent<MyCustValue>().num1;
		Achievement ach = dataList[index];
		if (ach.isReachGoal() && !ach.isWon()) {
			// The reward is read before the condition is raised, because getReward takes the grade
			// being claimed.
			int gems = ach.getReward(ach.getCondition());
			GameData.instance.increaseAchievementCondition(ach.key);
			GameData.instance.increaseGem(gems);
			scene.playFlyingGemAnimation(gems);
			scene.showPlayerInfo(true);
			SoundManager.play("gain_gem");
			// Rebuilding shows the next grade, its progress and its button state.
			updateDisplay();
		} else {
			SoundManager.playError();
		}
	}
}
