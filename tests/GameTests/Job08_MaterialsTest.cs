using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class Job08_MaterialsTest : MarketTest
{
	readonly ITestOutputHelper o;
	public Job08_MaterialsTest(ITestOutputHelper o) { this.o = o; }

	[Fact]
	public void scratch()
	{
		GameScene gs = startShop();
		run(2f);
		gs.doShowMaterials();
		run(2f);
		o.WriteLine("list " + gs.materialListDlg.isVisible());
		var blocks = Engine.ActiveObjects().Where(g => g.name == "MaterialBlock").ToList();
		o.WriteLine("blocks " + blocks.Count);
		GameObject wood = blocks.First(b => b.GetComponent<ItemMaterial>().type == ItemMaterial.Type.Wood_1);
		Engine.Click(wood); Engine.Step();
		gs.materialListDlg.doSelectMaterial();
		run(1f);
		o.WriteLine("info " + gs.materialInfoDlg.isVisible() + " title " + MyUtils.getTextFromComponent(gs.materialInfoDlg.lblTitle.transform));
		GameObject locked = blocks.First(b => b.GetComponent<ItemMaterial>().type == ItemMaterial.Type.Wood_2);
		Engine.Click(locked); Engine.Step();
		gs.materialListDlg.doSelectMaterial();
		run(1f);
		o.WriteLine("alert " + gs.alertDlg.isVisible());
	}

	[Fact]
	public void scratch2()
	{
		MarketScene market = openMarket();
		GameData gd = GameData.instance;
		click("materialShop/area");
		run(2f);
		o.WriteLine("ex " + market.exMatDlg.isVisible() + " products " + gd.getMaterialProducts().Count + " gems " + gd.getGem());
		var p = gd.getMaterialProducts()[0];
		o.WriteLine("p " + p.type + " x" + p.amount + " gems " + p.gems + " have " + gd.getMaterialNumber(p.type));
		clickBlock("Product 1", market.exMatDlg);
		confirmOkay();
		o.WriteLine("alert " + market.alertDlg.isVisible() + " have " + gd.getMaterialNumber(p.type));
		click("alertDlg/btnOkay"); run(1f);
		gd.increaseGem(p.gems);
		clickBlock("Product 1", market.exMatDlg);
		confirmOkay();
		o.WriteLine("have " + gd.getMaterialNumber(p.type) + " gems " + gd.getGem() + " products " + gd.getMaterialProducts().Count);
	}
}
