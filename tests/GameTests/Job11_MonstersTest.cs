using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job11_MonstersTest : GameTest
{
	// the market's tavern, its first monster clicked and the invitation confirmed
	static MarketScene inviteFirst(GameScene gs)
	{
		gs.doMarket();
		runUntil(() => MarketScene.instance != null, 10f);
		run(2f);
		MarketScene ms = MarketScene.instance;
		Engine.Click(ms.tavern.transform.Find("area").gameObject);
		run(2f);
		Engine.Click(ms.tavernDlg.displayPanel.transform.GetChild(0).gameObject);
		ms.tavernDlg.doClickBlock();
		run(1.5f);
		click("confirmDlg/btnOkay");
		run(2f);
		return ms;
	}

	static string text(GameObject go)
	{
		return go.GetComponent<Text>().text;
	}

	[Fact]
	public void invitedMonsterIsACustomerWithItsInfoAndHandbookPage()
	{
		GameScene gs = startShop();
		GameData gd = GameData.instance;
		gd.increaseGem(100);
		Monster m = gd.getTavernMonsters()[0];
		inviteFirst(gs).doBack();
		Assert.Contains(m, gd.getCustomers());
		Assert.DoesNotContain(m, gd.getTavernMonsters());
		Assert.Equal(100 - m.getRelevantGems(), gd.getGem());

		runUntil(() => GameScene.instance != null && GameScene.instance != gs, 10f);
		gs = GameScene.instance;
		run(2f);
		gs.doShowCustomers();
		run(2f);
		GameObject block = gs.monsterListDlg.getBlockByData(m);
		Assert.NotNull(block);
		Engine.Click(block);
		run(1.5f);
		Assert.True(gs.monsterInfoDlg.isVisible());
		Assert.Equal(m.name, text(gs.monsterInfoDlg.lblName));
		gs.monsterInfoDlg.hide();
		gs.monsterListDlg.hide();
		run(1f);

		gs.showMonsterHandbookDlg(m);
		run(1.5f);
		Assert.True(gs.monsterHandbookDlg.isVisible());
		Assert.Equal(gd.isUnlockedCreatureType(m.type) ? m.name : "???", text(gs.monsterHandbookDlg.lblName));
	}

	[Fact]
	public void notEnoughGemsRefusesTheInvitation()
	{
		GameScene gs = startShop();
		GameData gd = GameData.instance;
		int customers = gd.getCustomers().Count;
		inviteFirst(gs);
		Assert.Equal(customers, gd.getCustomers().Count);
		Assert.Equal(5, gd.getTavernMonsters().Count);
		Assert.StartsWith("S_ALERT_GEM_IS_NOT_ENOUGH", text(Engine.FindActive("alertDlg/lblMessage")));
	}
}
