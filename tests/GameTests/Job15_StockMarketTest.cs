/*
 * Tests the market's stock exchange. Prices are loaded when the dialog opens. A buy without money
 * is refused, a buy of 10 charges the rounded price, and a sale of 4 pays it back the same way.
 * typeAmount selects the amount field and then fills in its text, and each buy or sale goes
 * through confirmOkay.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class Job15_StockMarketTest : MarketTest
{
	// the amount typed into the control panel's inputer (selected by the click), which reports it
	static void typeAmount(StockMarketDialog dlg, int amount)
	{
		GameObject inputer = dlg.controlPanel.transform.Find("Amount Block/Inputer").gameObject;
		EventSystem.current.SetSelectedGameObject(inputer);
		inputer.GetComponent<InputField>().text = amount.ToString();
	}

	[Fact]
	public void pricesLoadAndStockIsBoughtAndSoldForMoney()
	{
		MarketScene market = openMarket();
		click("stockMarket/area");
		run(2f);
		StockMarketDialog dlg = market.stockMarketDlg;
		Assert.True(dlg.isVisible());
		Stock stock = GameData.instance.stocks[2];
		Assert.True(stock.price > 0f, "prices not loaded");

		GameData.instance.playerData.money = 0;
		clickBlock("Block - 2", dlg);
		typeAmount(dlg, 10);
		dlg.doBuyStock();
		run(1f);
		Assert.True(market.alertDlg.isVisible(), "bought without money");
		Assert.Equal(0, stock.ownNumber);
		click("alertDlg/btnOkay");
		run(1f);

		// The cost is rounded to whole money: for example, a price of 12.34 times 10 is 123.4,
		// which becomes 123; giving cost + 5 leaves exactly 5.
		int cost = Mathf.RoundToInt(10 * stock.price);
		GameData.instance.playerData.money = cost + 5;
		dlg.doBuyStock();
		confirmOkay();
		Assert.Equal(10, stock.ownNumber);
		Assert.Equal(5, GameData.instance.playerData.money);

		typeAmount(dlg, 4);
		dlg.doSellStock();
		confirmOkay();
		Assert.Equal(6, stock.ownNumber);
		// The sale pays round(4 × price) onto the 5 left.
		Assert.Equal(5 + Mathf.RoundToInt(4 * stock.price), GameData.instance.playerData.money);
	}
}
