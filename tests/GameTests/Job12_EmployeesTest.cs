using System.Linq;
using UnityEngine;
using Xunit;

public class Job12_EmployeesTest : GameTest
{
	// the market's HR centre (it hires from level 15), its first candidate clicked and the hire confirmed
	static void hireFirst(GameScene gs, int money)
	{
		GameData gd = GameData.instance;
		// Below level 15 the centre doesn't hire.
		gd.playerData.level = 15;
		// This leaves exactly the money given.
		gd.decreaseMoney(gd.getMoney() - money, true);
		gs.doMarket();
		runUntil(() => MarketScene.instance != null, 10f);
		run(2f);
		MarketScene ms = MarketScene.instance;
		Engine.Click(ms.hrCenter.transform.Find("area").gameObject);
		run(2f);
		Engine.Click(ms.employeeDlg.displayPanel.transform.GetChild(0).Find("Index").gameObject);
		ms.employeeDlg.doClickBlock();
		run(1.5f);
		click("confirmDlg/btnOkay");
		run(2f);
	}

	[Fact]
	public void hiredEmployeeGetsAJobAbilityPointsAndSalary()
	{
		GameScene gs = startShop();
		GameData gd = GameData.instance;
		// Taken before the hire, which removes it from the centre's list.
		Employee e = gd.getHrEmployees()[0];
		hireFirst(gs, 100000);
		Assert.Same(e, Assert.Single(gd.getEmployees()));
		Assert.Equal(100000 - e.getHireCost(), gd.getMoney());

		MarketScene.instance.doBack();
		runUntil(() => GameScene.instance != null && GameScene.instance != gs, 10f);
		gs = GameScene.instance;
		run(2f);
		for (int i = 0; i < 5 && gs.isShowingTutorial(); i++) {	// the tips the new level brings: skipped
			gs.tutorial.doSkip();
			run(2f);
		}
		// The hired employee has a sprite in the new shop scene.
		Assert.NotNull(gs.findEmployeeSpriteByData(e));

		gs.doShowEmployees();
		run(2f);
		EmployeeInfoDialog info = gs.employeeInfoDlg;
		Engine.Click(gs.employeeListDlg.displayPanel.transform.GetChild(0).Find("Button").gameObject);
		gs.employeeListDlg.doClickBlock();
		run(1.5f);
		Assert.True(info.isVisible());

		GameObject cashier = info.jobControlPanel.transform.Find("Cashier Block/Button").gameObject;
		Engine.Click(cashier);
		info.doSwitchJob();
		// The job is kept as the enum's int.
		Assert.Equal((int)Employee.Job.Cashier, e.job);

		// One point, so the second increase below is refused.
		e.abilityPts = 1;
		int cashierPts = e.cashier, salary = e.salary;
		info.show(e);
		info.doEdit();
		info.doMoveDownSelectedBlock();
		info.doMoveDownSelectedBlock();	// stamina, move speed, cashier
		info.doIncrPoint();
		info.doIncrPoint();	// no point left: refused
		info.doFinishEdit();
		Assert.Equal(cashierPts + 1, e.cashier);
		Assert.Equal(0, e.abilityPts);
		// Each point raises the salary by half of SALARY_BASE.
		Assert.Equal(salary + Employee.SALARY_BASE / 2, e.salary);

		int money = gd.getMoney();
		// The worked days reach the pay period, so paySalary pays him.
		e.increaseWorkedDays(Employee.PAY_SALARY_DAYS);
		gs.player.paySalary();
		// One salary paid, at his raised rate.
		Assert.Equal(money - e.salary, gd.getMoney());
	}

	[Fact]
	public void notEnoughMoneyRefusesTheHire()
	{
		GameScene gs = startShop();
		hireFirst(gs, 10);
		Assert.Empty(GameData.instance.getEmployees());
		Assert.Equal(10, GameData.instance.getMoney());
		Assert.Equal("S_ALERT_MONEY_IS_NOT_ENOUGH", Engine.FindActive("alertDlg/lblMessage")?.GetComponent<UnityEngine.UI.Text>().text);
	}

	// the goblin works as an employee too: he walks up to a customer who by then waits at the repairer and takes the
	// order where he stands, too far to start; walked to the repairer (a click on the floor), he starts there and the job
	// finishes: the item repaired, the customer charged, the goblin free again
	[Fact]
	public void goblinWalkedToTheRepairerFinishesTheRepair()
	{
		MainScene main = startGame();
		GameData gd = GameData.instance;
		gd.setStoryTriggered(StoryView.Index.Begin);
		GameManager.setAsNonNewbie(true);
		gd.addEquipment(Equipment.getInstance(Equipment.Type.Repairer));
		main.doPlay();
		runUntil(() => GameScene.instance != null, 10f);
		GameScene gs = GameScene.instance;
		// Up to 300 s for a customer with a damaged item to wait at the repairer.
		runUntil(() => gs.getAWaitingForRepairMonster() != null, 300f);
		MonsterSprite customer = gs.getAWaitingForRepairMonster();
		// The first damaged item is the one repaired and checked below.
		Item item = customer.dataobj.getDamagedItems()[0];
		int money = gd.getMoney();

		// The goblin walks up and talks; his info opens on arrival.
		gs.player.moveToTalk(customer);
		runUntil(() => gs.monsterInfoDlg.isVisible(), 10f);
		gs.monsterInfoDlg.doShowEquipmentsDialog();
		run(1f);
		Engine.Click(Engine.ActiveObjects().First(g => g.name == "Item Block" && g.GetComponent<ItemBlock>().dataobj == item));
		// Step lets the click select the block before the dialog reads it.
		Engine.Step();
		gs.monsterInfoDlg.chosenItemsDlg.doSelectItem();
		run(1f);
		gs.itemInfoDlg.doRepair();
		run(2f);
		EmployeeSprite goblin = gs.player.employee;
		Assert.False(goblin.isBusy());	// too far from the repairer

		// This walks to the spot the repairer is worked from.
		gs.player.moveTo(customer.getTargetEquipment().getOperatePos());
		// Busy once he starts there, then free once the repair finishes.
		runUntil(() => goblin.isBusy(), 10f);
		runUntil(() => !goblin.isBusy(), 30f);
		Assert.Equal(item.maxDurability, item.durability);
		Assert.True(gd.getMoney() > money, "the repair is paid");
	}
}
