using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class Job06_ShopDayTest : GameTest
{
	[Fact]
	public void customersBuyFromTheRackAndTheDayEndsWithAReport()
	{
		MainScene main = startGame();
		// Unity's random is seeded after the start, so the same customers come and choose the same
		// items on every run.
		Random.InitState(2);
		GameData gd = GameData.instance;
		gd.setStoryTriggered(StoryView.Index.Begin);
		GameManager.setAsNonNewbie(true);
		Rack rack = Rack.getInstance(Equipment.Type.WeaponRack);
		for (int i = 0; i < 4; i++) {
			rack.addItem(Weapon.getInstance(Weapon.Type.Unknown, 1));
		}
		gd.addEquipment(rack);
		gd.addEquipment(Equipment.getInstance(Equipment.Type.CheckoutCounter));
		main.doPlay();
		runUntil(() => GameScene.instance != null, 10f);
		GameScene gs = GameScene.instance;
		int money = gd.getMoney();

		// customers come by, go in, take weapons and wait at the counter; the goblin serves one (a customer
		// may tire of waiting before he gets there: then the next)
		Equipment counter = null;
		List<Item> items = null;
		int price = 0;
		// One game second per step, for at most 600 s; the loop stops at the first sale, when the
		// money changes.
		for (float t = 0; t < 600f && gd.getMoney() == money; t += 1f) {
			MonsterSprite customer = gs.getAWaitingForCheckoutMonster();
			if (customer != null) {
				counter = customer.getTargetEquipment().dataobj;
				items = new List<Item>(customer.dataobj.chosenItems);
				price = items.Sum(it => it.getAcutalPrice(counter));
				// The rack started with 4 weapons, and what a customer carries has left it.
				Assert.True(rack.getItems().Count <= 4 - items.Count);
				Engine.Click(customer.gameObject);
			}
			run(1f);
		}
		// The price is that of the last customer clicked, the one whose sale ended the loop.
		Assert.Equal(money + price, gd.getMoney());
		Assert.Equal(items.Count, gd.totalSoldWeapons);
		Assert.NotEmpty(gd.getReviews());

		// the day ends: the daily report of that day shows
		gd.gameElapsedSeconds = 86400 - 5;
		runUntil(() => gs.alertDlg.isVisible(), 10f);
		Assert.Equal(1, gd.gameElapsedDays);
		DailyReport report = gd.getLatestReport();
		Assert.Equal(items.Count, report.soldCount);
		Assert.Equal(gd.getMoney(), report.income - report.cost);
		Assert.True(gs.isPaused());
	}
}
