using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public abstract class MapTest : GameTest
{
	/// <summary>
	/// kept so the subclasses' tests can find this hero's block in their dialogs
	/// </summary>
	protected Monster orc;

	// the shop with its tutorial done and one hero among the customers, then the map as the shop's map button opens it
	protected MapScene openMap()
	{
		GameScene gs = startShop();
		gs.tutorial.finish();
		run(1f);
		orc = Monster.getInstance(Monster.Type.Orc, 5);
		GameData.instance.addCustomer(orc);
		gs.doMap();
		// waits for the scene's instance, not a fixed time, up to 5 seconds
		runUntil(() => MapScene.instance != null, 5f);
		return MapScene.instance;
	}
}

public class Job19_MapTest : MapTest
{
	[Fact]
	public void landInfoAndPioneersThatComeBackWithMaterials()
	{
		MapScene map = openMap();
		click("land 1");
		runUntil(() => map.landInfoDlg.isVisible(), 2f);
		map.doBack();
		runUntil(() => GameScene.instance != null, 5f);

		// the lower land bought at its board, a carriage at its hay; the carriage held opens the travel dialog, which picks
		// the pioneers, the map takes them to a land
		GameScene gs = GameScene.instance;
		run(1f);
		// the level and money let the land and the hay be bought
		GameData.instance.playerData.level = 25;
		GameData.instance.increaseMoney(300000);
		foreach (int tip in new[] { 1300, 1500, 1600, 1700 }) {
			GameData.instance.increaseTipCount(Tutorial.getTipKey(tip), 99);	// the level's tips seen
		}
		click("Panel 1/board");
		run(1f);
		click("confirmDlg/btnOkay");
		run(1f);
		Assert.True(GameData.instance.isShopLandUnlocked(1));
		// held for a second: the hay and the carriage answer a hold
		Engine.Hold(Engine.FindActive("Hay 1"), 1f);
		run(1f);
		click("confirmDlg/btnOkay");
		run(1f);
		Engine.Hold(Engine.FindActive("Carriage 1"), 1f);
		run(1f);
		Assert.True(gs.travelDlg.isVisible());
		Engine.Click(gs.travelDlg.getBlockByData(orc));
		gs.travelDlg.doOkay();
		runUntil(() => MapScene.instance != null, 5f);
		// read after the travel dialog and before the land click, so the check below measures the
		// pioneer cost alone
		int money = GameData.instance.playerData.money;
		map = MapScene.instance;
		click("land 1");
		run(1f);
		Assert.True(map.confirmDlg.isVisible());
		click("confirmDlg/btnOkay");
		run(1f);
		Pioneer p = Assert.Single(GameData.instance.pioneers);
		Assert.Equal(1, p.landIndex);
		Assert.True(orc.bTraveling);
		Assert.Equal(money - orc.getPioneerCost(), GameData.instance.playerData.money);
		click("alertDlg/btnOkay");
		runUntil(() => GameScene.instance != null, 5f);
		run(1f);

		// after the travel time the pioneer block brings them back with the land's materials
		typeof(Pioneer).GetField("startTime", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(p, DateTime.Now.AddHours(-3));
		// a sum over all types, so any material brought back counts
		int before = GameData.instance.getMaterials().Values.Sum();
		click("Pioneer Block(Clone)");
		Assert.Empty(GameData.instance.pioneers);
		Assert.False(orc.bTraveling);
		Assert.True(GameData.instance.getMaterials().Values.Sum() > before);
	}

	// the companions can be picked again on an ordinary land after the info of a tree-cutting or mining quest's land
	[Fact]
	public void ordinaryLandShowsCompanionsAfterQuestLand()
	{
		MapScene map = openMap();
		map.doBack();
		runUntil(() => GameScene.instance != null, 5f);
		run(1f);

		// lands won, a level that brings tree and mine quests, and a day away: the map places new quests as it opens (one
		// each 3 hours, 6 at most)
		GameData gd = GameData.instance;
		// lands 2 to 10 added to the unlocked ones
		for (int i = 2; i <= 10; i++) {
			gd.addUnlockedLandIndex(i);
		}
		gd.playerData.level = 20;
		// 24 hours back, at one quest each 3 hours, would make 8; the cap keeps it at 6
		gd.lastGenerateQuestTime = DateTime.Now.AddHours(-24);
		GameScene.instance.doMap();
		runUntil(() => MapScene.instance != null, 5f);
		map = MapScene.instance;
		run(1f);
		Quest quest = gd.getQuests().First(q => q.type == Quest.Type.Cut_Tree || q.type == Quest.Type.Dig_Mine);
		// with at most 6 quests on 10 lands, at least 4 lands have none, so First finds one
		int plain = Enumerable.Range(1, 10).First(i => !gd.getQuests().Any(q => q.belongLandIndex == i));

		click("land " + quest.belongLandIndex);
		run(1f);
		Assert.True(map.landInfoDlg.isVisible());
		Assert.False(map.landInfoDlg.btnPick.activeSelf);	// no companions on a quest of trees or rocks
		map.landInfoDlg.doClose();
		run(1f);

		// closed before the next click, so the visibility below comes from the ordinary land
		Assert.False(map.landInfoDlg.isVisible());
		click("land " + plain);
		run(1f);
		Assert.True(map.landInfoDlg.isVisible());
		Assert.True(map.landInfoDlg.btnPick.activeSelf);
		Assert.True(map.landInfoDlg.companionsPanel.activeSelf);
		Assert.True(map.landInfoDlg.lblCompanions.activeSelf);
	}
}
