/*
 * Tests skills and strategies. A level-up gives one skill point, which the skill tree spends on
 * Fame. The tree pauses the shop while it is open. A promotion started from the ad board costs its
 * price and turns the promotion on, and a second strategy is refused while that one runs.
 */
using UnityEngine;
using Xunit;

public class Job14_SkillsStrategyTest : GameTest
{
	[Fact]
	public void aLevelUpGivesAPointThatLearnsASkill()
	{
		GameScene gs = startShop();
		GameData gd = GameData.instance;
		run(1f);
		// Starting from no points, one level-up gives exactly one.
		gs.getPlayer().levelUp();
		Assert.Equal(1, gd.getSkillPoints());

		gs.doShowSkillTreeDialog();
		run(1.5f);
		Assert.True(gs.isPaused());
		GameObject fame = Engine.FindActive("Fame");
		Engine.Click(fame);
		gs.skillTreeDlg.doSelectBlock();            // the first click shows the skill
		Engine.Click(fame);
		gs.skillTreeDlg.doSelectBlock();            // the second learns it
		Engine.Click(fame);
		gs.skillTreeDlg.doSelectBlock();            // no point left: refused
		gs.skillTreeDlg.doOkay();
		run(1.5f);
		// One learn only: the refused third click left the level at 1.
		Assert.Equal(1, PlayerSkill.getInstance(PlayerSkill.Type.Fame).getLevel());
		Assert.Equal(0, gd.getSkillPoints());
		Assert.False(gs.skillTreeDlg.isVisible());
		Assert.False(gs.isPaused());
	}

	[Fact]
	public void aPromotionCostsMoneyAndOnlyOneStrategyRunsAtATime()
	{
		GameScene gs = startShop();
		GameData gd = GameData.instance;
		int money = gd.getMoney();
		Engine.Hold(gs.adBoard, 1f);                // a long press on the ad board
		run(1.5f);
		click("Promotion Block");
		gs.strategyDlg.doSelectBlock();
		run(1.5f);
		click("btnOkay");
		run(1.5f);
		// Strategy.getPromotionCost() is taken from the money counted before the hold.
		Assert.Equal(money - Strategy.getPromotionCost(), gd.getMoney());
		Assert.True(TempData.instance.isInPromotion());
		Assert.False(gs.strategyDlg.isVisible());

		Engine.Hold(gs.adBoard, 1f);                // one strategy at a time
		run(1f);
		Assert.True(gs.alertDlg.isVisible());
		Assert.False(gs.strategyDlg.isVisible());
	}
}
