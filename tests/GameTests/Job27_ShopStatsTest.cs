/*
 * A shop past the tutorial is opened through openShop. A weapon total set straight on GameData
 * appears in the analytics dialog. An achievement raised to its first goal pays its first reward
 * once, and a second claim adds nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job27_ShopStatsTest : GameTest
{
	// the shop of a player past the tutorial
	GameScene openShop()
	{
		MainScene main = startGame();
		GameData.instance.setStoryTriggered(StoryView.Index.Begin);
		GameManager.setAsNonNewbie(true);
		main.doPlay();
		runUntil(() => GameScene.instance != null, 10f);
		run(2f);
		return GameScene.instance;
	}

	[Fact]
	public void analyticsShowTheTotalsAndAReachedAchievementPaysItsGemsOnce()
	{
		GameScene gs = openShop();
		GameData.instance.totalSoldWeapons = 7;
		gs.doShowAnalyticsDialog();
		run(1.5f);
		Assert.True(gs.analyticsDlg.isVisible());
		Assert.Equal("7", Engine.FindActive("S_TOTAL_SOLD_WEAPONS/Value").GetComponent<Text>().text);
		gs.analyticsDlg.hide(MyDialog.AnimationMode.Unknown, true);
		run(1f);

		Achievement ach = GameData.instance.getAchievementList()[0];
		// Raising by exactly the first goal reaches grade 1 and no further, which the second claim
		// below relies on.
		GameData.instance.increaseAchievementValue(ach.key, ach.goalArray[0]);
		int gems = GameData.instance.getGem();
		gs.achievementDlg.show();
		run(1.5f);
		Assert.True(gs.achievementDlg.isVisible());
		// The click selects the block's button, and doClaimReward then acts on that selection.
		click(ach.key + "/Button");
		gs.achievementDlg.doClaimReward();
		Assert.Equal(gems + ach.rewardArray[0], GameData.instance.getGem());
		Assert.Equal(1, GameData.instance.getAchievementList()[0].getCondition());

		// the next grade is not reached: nothing more
		click(ach.key + "/Button");
		gs.achievementDlg.doClaimReward();
		Assert.Equal(gems + ach.rewardArray[0], GameData.instance.getGem());
	}
}
