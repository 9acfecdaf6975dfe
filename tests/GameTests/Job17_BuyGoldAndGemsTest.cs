/*
 * Tests buying with gems and real money. A gold product is refused when one gem short and bought
 * when the gems are just enough. An unpaid gem pack grants nothing, and a paid one grants its
 * gems. StandInStore.purchasesSucceed decides the store's answer, and the test sets it back to
 * false afterwards.
 */
using UnityEngine.Purchasing;
using Xunit;

public class Job17_BuyGoldAndGemsTest : MarketTest
{
	[Fact]
	public void gemsBuyGoldAndTooFewGemsAreRefused()
	{
		MarketScene market = openMarket();
		GoldProduct product = Singleton<GameManager>.Instance.getGoldProducts()[0];
		// Exactly one gem too few for the first gold product.
		GameData.instance.increaseGem(product.gems - 1);
		int money = GameData.instance.playerData.money;

		market.showExGoldDialog();
		run(1f);
		clickBlock("Product 1", market.exGoldDlg);
		confirmOkay();
		Assert.True(market.alertDlg.isVisible());
		Assert.Equal(money, GameData.instance.playerData.money);
		Assert.Equal(product.gems - 1, GameData.instance.getGem());
		click("alertDlg/btnOkay");
		run(1f);

		GameData.instance.increaseGem(1);
		clickBlock("Product 1", market.exGoldDlg);
		confirmOkay();
		Assert.Equal(money + product.amount, GameData.instance.playerData.money);
		// The product takes all the gems it needed, so none are left.
		Assert.Equal(0, GameData.instance.getGem());
	}

	[Fact]
	public void unpaidGemPackGrantsNothingAndPaidOneGrantsItsGems()
	{
		MarketScene market = openMarket();
		market.showIAPDialog();
		run(1f);
		clickBlock("Product Gem 1", market.iapDlg);
		confirmOkay();
		Assert.Equal(0, GameData.instance.getGem());
		Assert.True(market.alertDlg.isVisible());
		click("alertDlg/btnOkay");
		run(1f);

		StandInStore.purchasesSucceed = true;
		try {
			clickBlock("Product Gem 1", market.iapDlg);
			confirmOkay();
		} finally {
			StandInStore.purchasesSucceed = false;
		}
		// The first gem pack grants 30 gems.
		Assert.Equal(30, GameData.instance.getGem());
	}
}
