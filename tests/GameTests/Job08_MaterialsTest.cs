using System.Linq;
using UnityEngine;
using Xunit;

public class Job08_MaterialsTest : MarketTest
{
	static GameObject materialBlock(ItemMaterial.Type type)
	{
		// First throws if no block of that type is shown.
		return Engine.ActiveObjects().First(g => g.name == "MaterialBlock" && g.GetComponent<ItemMaterial>().type == type);
	}

	// the material list shows every material; one the player has opens its info, one not had yet is refused
	[Fact]
	public void materialListShowsInfoOfOwnedMaterials()
	{
		GameScene gs = startShop();
		run(2f);
		gs.doShowMaterials();
		run(2f);
		Assert.True(gs.materialListDlg.isVisible());
		// There are 60 blocks, one per material, whether owned or not.
		Assert.Equal(60, Engine.ActiveObjects().Count(g => g.name == "MaterialBlock"));

		// The shop starts without Wood_2, so it is refused. Step lets the click select the block
		// before the dialog reads it.
		Engine.Click(materialBlock(ItemMaterial.Type.Wood_2)); Engine.Step();
		gs.materialListDlg.doSelectMaterial();
		run(1f);
		Assert.False(gs.materialInfoDlg.isVisible());
		Assert.True(gs.alertDlg.isVisible());
		click("alertDlg/btnOkay");
		run(1f);

		// The shop starts with Wood_1, so its info opens.
		Engine.Click(materialBlock(ItemMaterial.Type.Wood_1)); Engine.Step();
		gs.materialListDlg.doSelectMaterial();
		run(1f);
		Assert.True(gs.materialInfoDlg.isVisible());
		Assert.Equal(ItemMaterial.getNameByType(ItemMaterial.Type.Wood_1), MyUtils.getTextFromComponent(gs.materialInfoDlg.lblTitle.transform));
	}

	// the market's material shop exchanges gems for a material product: refused without the gems
	[Fact]
	public void materialShopExchangesGemsForMaterials()
	{
		MarketScene market = openMarket();
		GameData gd = GameData.instance;
		click("materialShop/area");
		run(2f);
		Assert.True(market.exMatDlg.isVisible());
		int count = gd.getMaterialProducts().Count;
		MaterialProduct p = gd.getMaterialProducts()[0];
		int had = gd.getMaterialNumber(p.type);

		// With no gems, the exchange is refused and the stock is unchanged.
		clickBlock("Product 1", market.exMatDlg);
		confirmOkay();
		Assert.True(market.alertDlg.isVisible());
		Assert.Equal(had, gd.getMaterialNumber(p.type));
		click("alertDlg/btnOkay");

		// Exactly the product's gems are added, so none are left after the exchange.
		gd.increaseGem(p.gems);
		market.showPlayerInfo();
		clickBlock("Product 1", market.exMatDlg);
		confirmOkay();
		Assert.Equal(had + p.amount, gd.getMaterialNumber(p.type));
		Assert.Equal(0, gd.getGem());
		Assert.Equal("0", MyUtils.getTextFromComponent(market.playerInfoPanel.lblGem.transform));	// the panel shows the gems left
		// The product bought leaves the list.
		Assert.Equal(count - 1, gd.getMaterialProducts().Count);
	}

	// a product bought while the shop's new list is still appearing: the list then holds each product once
	[Fact]
	public void materialShopListHasNoDuplicatesAfterBuyingWhileAppearing()
	{
		MarketScene market = openMarket();
		GameData gd = GameData.instance;
		gd.increaseGem(1000);
		// Moving the last refresh 2.5 hours back makes the next opening generate a new list.
		gd.lastGenerateMaterialProductTime = System.DateTime.Now.AddHours(-2.5);	// the shop's refresh time passed
		click("materialShop/area");	// new products, one appearing each 0.5 s
		// At 0.1 s only the first product has appeared.
		run(0.1f);
		click("Product 1");
		market.exMatDlg.doClickBlock();
		// The purchase is confirmed while the rest of the list is still appearing.
		run(0.2f);
		Assert.Null(Engine.FindActive("Product 3"));	// still to appear
		click("confirmDlg/btnOkay");
		run(3f);

		int count = gd.getMaterialProducts().Count;
		Assert.Equal(2, count);
		// The names are sorted and must be exactly Product 1 to Product count, with no gap and no
		// duplicate.
		string[] blocks = market.exMatDlg.displayPanel.transform.Cast<Transform>().Select(t => t.name).Where(n => n.StartsWith("Product ")).OrderBy(n => n).ToArray();
		Assert.Equal(Enumerable.Range(1, count).Select(i => "Product " + i).ToArray(), blocks);
	}
}
