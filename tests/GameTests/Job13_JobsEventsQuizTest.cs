/*
 * Tests commissions, events and the quiz. A job generated for the market is accepted there and
 * finished in the shop only once its target number is reached. Hunt and collect jobs count kills
 * and picked materials during an adventure and pay out in the shop. An event pauses the shop until
 * it is read, and a right quiz answer gives a gem. The class derives from MapTest for openMap,
 * which also adds the orc customer.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job13_JobsEventsQuizTest : MapTest
{
	[Fact]
	public void aCommissionTakenAtTheMarketIsFinishedInTheShopForItsReward()
	{
		startShop();
		GameData gd = GameData.instance;
		// The generated job is the only one in the list, so its first block is the one accepted
		// below.
		Job job = gd.generateJob();
		GameManager.Instance.changeScene("MarketScene");
		runUntil(() => MarketScene.instance != null, 10f);
		run(1f);
		MarketScene ms = MarketScene.instance;
		ms.jobListDlg.show();
		run(1.5f);
		Engine.Click(ms.jobListDlg.displayPanel.transform.GetChild(0).gameObject);
		ms.jobListDlg.doClickBlock();
		run(1.5f);
		click("btnOkay");
		run(1f);
		// Assert.Equal compares element by element, so the array matches a list holding just this
		// job.
		Assert.Equal(new[] { job }, gd.getAccpetedJobs());
		Assert.Empty(gd.getJobs());

		GameManager.Instance.changeScene("GameScene");
		runUntil(() => GameScene.instance != null, 10f);
		run(1f);
		GameScene gs = GameScene.instance;
		// The shop lists each accepted job as a "Job Block(Clone)"; clicking it opens the job's
		// info.
		click("Job Block(Clone)");
		run(1.5f);
		Assert.True(gs.jobInfoDlg.isVisible());
		int money = gd.getMoney(), gem = gd.getGem();
		gs.jobInfoDlg.doFinish();                  // not done yet: refused
		run(1f);
		Assert.True(gs.alertDlg.isVisible());
		Assert.Equal(money, gd.getMoney());
		click("btnOkay");
		run(1f);
		// Raising the finished number by the whole target completes the job, so the next doFinish
		// pays.
		job.increaseFinishedNumber(job.targetNumber);
		gs.jobInfoDlg.doFinish();
		run(1f);
		// The reward is added to the earlier amounts, for example 500 money and a job worth 200
		// give 700.
		Assert.Equal(money + job.money, gd.getMoney());
		Assert.Equal(gem + job.gems, gd.getGem());
		Assert.Empty(gd.getAccpetedJobs());
	}

	[Fact]
	public void huntAndCollectCommissionsCountInAnAdventureAndAreRewardedInTheShop()
	{
		MapScene map = openMap();
		GameData gd = GameData.instance;
		Job hunt = Job.getInstance(Job.Type.HuntHumen), collect = Job.getInstance(Job.Type.CollectMaterials);
		gd.acceptJob(hunt);		// as the market's list accepts them (the test above)
		gd.acceptJob(collect);
		click("land 1");
		run(1f);
		map.landInfoDlg.doAdventure();
		runUntil(() => AdventureScene.instance != null, 5f);
		AdventureScene adv = AdventureScene.instance;
		// Only the hunt's enemy type, exactly targetNumber of them, so killing them all finishes
		// the hunt without extra kills.
		adv.getLand().enemyTypes = new[] { hunt.targetEnemyType }.ToList();	// before its Start places them
		adv.getLand().enemyCount = hunt.targetNumber;
		// One short run lets the scene's Start place the enemies set above.
		run(0.1f);

		// ToList copies the enemies first, so deaths that change the scene's list cannot break the
		// loop.
		foreach (MonsterSprite enemy in adv.getEnemies().Where(e => e.dataobj.type == hunt.targetEnemyType).ToList()) {
			// Damage of hp + 1000 is more than the enemy has, so each one dies.
			enemy.hurt(enemy.dataobj.hp + 1000, 0, adv.getPlayer());
		}
		run(0.1f);
		Assert.True(hunt.isFinished());		// each death of its type counted one

		int had = gd.getMaterialNumber(collect.targetMaterialType);
		// Five more than the target, so some are left over for the stock, for example 10 + 5 = 15.
		gd.increasePickedMaterial(collect.targetMaterialType, collect.targetNumber + 5);
		click("exitArea");
		runUntil(() => adv.confirmDlg.isVisible(), 10f);
		run(0.5f);
		// This is read before the OK, after which the picks are settled.
		int picked = gd.getPickedMaterials()[collect.targetMaterialType];	// with what the party walked over
		click("confirmDlg/btnOkay");
		runUntil(() => adv.resultDlg.isVisible(), 3f);
		Assert.True(collect.isFinished());
		// The target number is taken for the job, and the rest joins the stock: for example, 3
		// had, 15 picked and a target of 10 give 8.
		Assert.Equal(had + picked - collect.targetNumber, gd.getMaterialNumber(collect.targetMaterialType));	// the rest goes to the stock

		run(1f);
		adv.resultDlg.hide();
		runUntil(() => MapScene.instance != null, 5f);
		MapScene.instance.doBack();
		runUntil(() => GameScene.instance != null, 5f);
		run(1f);
		int money = gd.getMoney(), gem = gd.getGem();
		// Each pass finishes one job; after the first, the click finds the other job's block.
		for (int i = 0; i < 2; i++) {
			click("Job Block(Clone)");
			run(1.5f);
			GameScene.instance.jobInfoDlg.doFinish();
			run(1f);
		}
		Assert.Empty(gd.getAccpetedJobs());
		Assert.Equal(money + hunt.money + collect.money, gd.getMoney());
		Assert.Equal(gem + hunt.gems + collect.gems, gd.getGem());
	}

	[Fact]
	public void anEventPausesTheShopUntilReadAndAQuizRewardsARightAnswer()
	{
		GameScene gs = startShop();
		GameData gd = GameData.instance;
		int unlocked = gd.getUnlockedItemAttrTypes().Count;
		gs.showLearnItemAttrEvent();
		// Five seconds let the event run up to its notify dialog.
		run(5f);
		Assert.True(gs.eventView.notifyDlg.activeSelf);
		Assert.True(gs.isPaused());
		// The event unlocks one item attribute type before it is read.
		Assert.Equal(unlocked + 1, gd.getUnlockedItemAttrTypes().Count);
		gs.eventView.doAcceptNotify();
		run(2f);
		Assert.False(gs.isProcessingEvent());
		Assert.False(gs.isPaused());

		int gem = gd.getGem();
		gs.showQuiz(true);
		run(5f);
		GameObject answer = gs.quizView.answerBlockPanel.transform.GetChild(0).Find("Button").gameObject;
		Engine.Click(answer);
		gs.quizView.doAnswer();
		run(1f);
		Assert.True(gs.quizView.btnProceed.activeSelf);
		// The first answer is taken whether right or not; the result icon's colour tells which,
		// and only green gives one gem.
		bool right = answer.transform.Find("Result Icon").GetComponent<Image>().color == MyColor.green;
		Assert.Equal(gem + (right ? 1 : 0), gd.getGem());
	}
}
