using System.Linq;
using UnityEngine;
using Xunit;

public class Job07_CraftTest : GameTest
{
	// the weapon maker is built with money, a learned prototype is crafted from materials by the player's strokes, and the
	// weapon made goes to the shop (dropped on the floor: no rack or chest yet); upgrading the maker asks level and money
	[Fact]
	public void buildTheWeaponMakerCraftASwordAndUpgradeTheMaker()
	{
		GameScene gs = startShop();
		GameData gd = GameData.instance;
		run(2f);
		click("weaponMaker");
		run(1f);
		click("confirmDlg/btnOkay");
		run(4f);
		Assert.Equal(1, gd.weaponMaker.level);
		// The maker's price is taken from the starting money.
		Assert.Equal(500, gd.getMoney());

		click("weaponMaker");
		run(2f);
		Assert.True(gs.itemMakerDlg.isVisible());
		GameObject sword = Engine.ActiveObjects().First(g => g.name == "Item Block" && g.GetComponent<ItemBlock>().dataobj.getDefaultName() == "S_WEAPON_NAME_SWORD");
		Engine.Click(sword); Engine.Step();
		gs.itemMakerDlg.doSelectItem();
		run(1f);
		Assert.True(gs.itemPrototypeDlg.isVisible());
		gs.itemPrototypeDlg.doBuild();
		runUntil(() => gd.getLostItems().Count == 1, 60f);
		Item made = gd.getLostItems()[0];
		Assert.True(made.isWeapon && !made.bPrototype);
		Assert.Equal(20 - 3, gd.getMaterialNumber(ItemMaterial.Type.Ore_1));	// a sword takes 3 ore and 1 wood
		Assert.Equal(20 - 1, gd.getMaterialNumber(ItemMaterial.Type.Wood_1));
		Assert.Null(gd.weaponMaker.buildingItem);
		int money = gd.getMoney();
		Assert.True(money < 500, "crafting costs gold");

		// upgrading needs the player's level 20, then 3000 gold
		click("weaponMaker");
		run(2f);
		gs.itemMakerDlg.doUpgrade();
		run(1f);
		// The player's level is too low, so no upgrade dialog opens; an alert opens instead.
		Assert.False(gs.upgradeMakerDlg.isVisible());
		click("alertDlg/btnOkay");
		gd.playerData.level = 20;
		gs.itemMakerDlg.doUpgrade();
		run(1f);
		Assert.True(gs.upgradeMakerDlg.isVisible());
		click("Left Block");	// production speed
		gs.upgradeMakerDlg.doSelectBlock();
		run(1f);
		click("confirmDlg/btnOkay");
		run(1f);
		// With the level now enough but the gold short, the maker stays at level 1 and an alert
		// shows.
		Assert.Equal(1, gd.weaponMaker.level);
		Assert.True(gs.alertDlg.isVisible());
		gd.increaseMoney(3000);
		// The dialog is reopened directly, since the refusal closed it.
		gs.showUpgradeMakerDlg(gd.weaponMaker);
		run(1f);
		click("Left Block");
		gs.upgradeMakerDlg.doSelectBlock();
		run(1f);
		click("confirmDlg/btnOkay");
		run(4f);
		Assert.Equal(2, gd.weaponMaker.level);
		// One production-speed upgrade gives 1.25.
		Assert.Equal(1.25f, gd.weaponMaker.getProductionSpeed());
		// The 3000 added is exactly the upgrade's price, so the money is back to what it was after
		// crafting.
		Assert.Equal(money, gd.getMoney());
	}
}
