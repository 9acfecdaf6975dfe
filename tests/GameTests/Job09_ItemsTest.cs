using System.Linq;
using UnityEngine;
using Xunit;

public class Job09_ItemsTest : GameTest
{
	// a rack's item list opens the item's info; enchanting a customer's item is refused when the customer can't pay,
	// else the enchanting dialog lists the attributes, and an attribute is refused when its materials are short
	[Fact]
	public void rackItemInfoAndEnchantingRefusedWhenShort()
	{
		GameScene gs = startShop();
		run(2f);
		Rack rack = Rack.getInstance(Equipment.Type.WeaponRack);
		Item sword = GameManager.getPrototypeItem(Weapon.getPrototype(Weapon.Type.Sword, 1));
		// The sword is marked as a made sword, not the learned prototype.
		sword.bPrototype = false;
		rack.addItem(sword);
		// The rack's items are shown at once, so the list below has its block.
		rack.makeAllItemsAppeared();
		gs.showItemListDlg(rack);
		run(2f);
		Assert.True(gs.itemListDlg.isVisible());
		// Single: the rack holds only this sword.
		GameObject block = Engine.ActiveObjects().Single(g => g.name == "Item Block");
		Engine.Click(block); Engine.Step();
		gs.itemListDlg.doSelectItem();
		run(1f);
		Assert.True(gs.itemInfoDlg.isVisible() && gs.itemInfoDlg.isMode(ItemInfoDialog.Mode.Rack));

		Monster owner = Monster.getInstance(Monster.Type.Unknown, 1);
		sword.owner = owner;
		// Both amounts are zeroed, so the check refuses whichever of them it reads.
		owner.tmpMoney = owner.money = 0;
		gs.itemInfoDlg.doEnchant();
		run(1f);
		Assert.False(gs.enchantItemDlg.isVisible());
		Assert.Equal("S_ALERT_MONSTER_CANNOT_AFFORD", gs.alertDlg.getMessage());
		click("alertDlg/btnOkay");
		run(1f);

		// Both are set high, so the customer can pay for the enchanting.
		owner.tmpMoney = owner.money = 10000;
		gs.itemInfoDlg.doEnchant();
		run(1f);
		Assert.True(gs.enchantItemDlg.isVisible());
		// This is the first attribute listed; the shop's starting materials don't cover it.
		GameObject attr = gs.enchantItemDlg.displayPanel.transform.GetChild(0).gameObject;
		Engine.Click(attr); Engine.Step();
		gs.enchantItemDlg.doSelectAttr();
		run(1f);
		click("confirmDlg/btnOkay");
		run(1f);
		Assert.Equal("S_ALERT_MATERIALS_ARE_NOT_ENOUGH", gs.alertDlg.getMessage());
		// Refused, so the sword keeps no attribute.
		Assert.Empty(sword.attrList);
	}

	// the shop, and the info of a customer who carries an axe, shown in that mode
	GameScene showAxeCustomersInfo(ItemInfoDialog.Mode mode)
	{
		GameScene gs = startShop();
		run(2f);
		Monster m = Monster.getInstance(Monster.Type.Unknown, 1);
		m.feedItem(Weapon.getInstance(Weapon.Type.Axe, 1, Item.Quality.Unknown, true));
		gs.showMonsterInfo(m, mode);
		run(1f);
		return gs;
	}

	// a customer waiting at the enchanter: his info pauses the shop and lists his weapon and armours, the one picked
	// opens in enchant mode; closing his info resumes the shop (the goblin then starts the work)
	[Fact]
	public void customerAtEnchanterPicksHisItem()
	{
		GameScene gs = showAxeCustomersInfo(ItemInfoDialog.Mode.Enchant);
		// Enchant mode pauses the shop while his info is open.
		Assert.True(gs.isPaused());
		gs.monsterInfoDlg.doShowEquipmentsDialog();
		run(1f);
		click("Item Block");
		gs.monsterInfoDlg.chosenItemsDlg.doSelectItem();
		run(1f);
		Assert.True(gs.itemInfoDlg.isMode(ItemInfoDialog.Mode.Enchant));
		// Hiding his info is what resumes the shop.
		gs.hideMonsterInfo();
		run(1f);
		Assert.False(gs.isPaused());
	}

	// a customer's equipment opened from his info alone (not from the customers' list) closes with his info
	[Fact]
	public void customersEquipmentClosesWithHisInfo()
	{
		GameScene gs = showAxeCustomersInfo(ItemInfoDialog.Mode.Unknown);
		gs.monsterInfoDlg.doShowEquipmentsDialog();
		run(1f);
		Assert.True(gs.monsterEqDlg.isVisible());
		gs.monsterInfoDlg.doClose();
		run(1f);
		Assert.False(gs.monsterEqDlg.isVisible());
	}
}
