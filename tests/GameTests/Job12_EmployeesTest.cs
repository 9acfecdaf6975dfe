using System.Linq;
using UnityEngine;
using Xunit;

public class Job12_EmployeesTest : GameTest
{
	// the market's HR centre (it hires from level 15), its first candidate clicked and the hire confirmed
	static void hireFirst(GameScene gs, int money)
	{
		GameData gd = GameData.instance;
		gd.playerData.level = 15;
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
		Assert.Equal((int)Employee.Job.Cashier, e.job);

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
		Assert.Equal(salary + Employee.SALARY_BASE / 2, e.salary);

		int money = gd.getMoney();
		e.increaseWorkedDays(Employee.PAY_SALARY_DAYS);
		gs.player.paySalary();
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
}
