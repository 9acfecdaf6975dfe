/*
 * Tests the shop's furnishing. Buying from the equipment list charges the item's price and puts it
 * in the stash. In edit mode, drags move the item from the stash onto the shop's grids and then
 * between spots, and a drop on land not yet bought is refused. A purchase without enough money is
 * refused with an alert, and the design shop's wall colour is written to the game data. buyFirst
 * and drag follow each dialog call with run, so every show or move has played out before the next
 * click or assertion.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class Job10_FurnishTest : GameTest
{
	// the buy buttons of the equipment list, as the player clicks one and confirms
	static void buyFirst(GameScene gs, string tab)
	{
		// The list has to be fully shown before the tab click can find its button.
		gs.doShowEquipmentListDialog();
		run(1.5f);
		click(tab);
		gs.eqListDlg.doSelectCategory();
		run(1f);
		// First throws if the chosen category lists no active "Block", so the test fails there
		// rather than buying nothing; the first block found is the one bought.
		Engine.Click(Engine.ActiveObjects().First(g => g.name == "Block"));
		gs.eqListDlg.doSelectBlock();
		run(1.5f);
		click("confirmDlg/btnOkay");
		run(1f);
		gs.eqListDlg.hide();
		run(1f);
	}

	// a drag in edit mode: pressed, the mouse moved to pos, let go
	static void drag(EquipmentSprite eqs, Vector2 pos)
	{
		Engine.Drag(eqs.gameObject, pos);
		run(1f);
	}

	[Fact]
	public void boughtRackGoesToStashThenOnFreeGridsAndMoves()
	{
		GameScene gs = startShop();
		GameData gd = GameData.instance;
		int money = gd.getMoney();
		buyFirst(gs, "btnRackTab");

		Equipment rack = Assert.Single(gd.getStashEquipments());
		Assert.Equal(Equipment.Type.WeaponRack, rack.type);
		// The money falls by exactly the rack's price: for example, 1000 with a price of 300
		// leaves 700.
		Assert.Equal(money - rack.getPrice(), gd.getMoney());

		gs.doSwitchEditMode();
		run(1f);
		Assert.True(gs.isInEditMode());
		// The rack is the only stashed equipment, so index 0 is its sprite.
		drag(gs.getStashEquipment(0), new Vector2(1.5f, -1.5f));	// free grids of the shop
		Assert.False(rack.bStashed);
		Assert.Empty(gd.getStashEquipments());
		EquipmentSprite placed = Assert.Single(gs.getEquipmentSprites());

		drag(placed, new Vector2(3f, -1.5f));
		// The precision 1 compares to one decimal place: let go at x 3, the rack is kept at x 3.3,
		// so the stored position is not simply the mouse's.
		Assert.Equal(3.3f, rack.x, 1);
		drag(placed, new Vector2(-3f, 0f));	// land not yet bought: refused, it goes back
		run(1f);
		Assert.Equal(3.3f, rack.x, 1);
		// Refused, both the data and the sprite's transform stay on the earlier spot.
		Assert.Equal(new Vector2(rack.x, rack.y), (Vector2)placed.transform.position);

		gs.doSwitchEditMode();
		run(1f);
		Assert.False(gs.isInEditMode());
	}

	[Fact]
	public void boughtDecorationIsPlacedFromTheStash()
	{
		GameScene gs = startShop();
		GameData.instance.playerData.level = 5;	// the vase's level
		buyFirst(gs, "btnDecorationTab");
		Decoration vase = Assert.IsType<Decoration>(Assert.Single(GameData.instance.getStashEquipments()));
		// The loop skips at most five tips, so a tip that keeps coming back cannot hold the test
		// forever.
		for (int i = 0; i < 5 && gs.isShowingTutorial(); i++) {	// the decorations' tips: skipped
			gs.tutorial.doSkip();
			run(2f);
		}
		gs.doSwitchEditMode();
		run(1f);
		drag(gs.getStashEquipment(0), new Vector2(3.3f, 0f));
		Assert.False(vase.bStashed);
	}

	[Fact]
	public void notEnoughMoneyRefusesThePurchase()
	{
		GameScene gs = startShop();
		GameData gd = GameData.instance;
		// Taking away all but 10 leaves exactly 10 money, which the assertions below compare
		// against.
		gd.decreaseMoney(gd.getMoney() - 10, true);
		buyFirst(gs, "btnEquipmentTab");
		Assert.Empty(gd.getEquipments());
		Assert.Equal(10, gd.getMoney());
		// With ?. a missing alert makes the value null, so the assert fails instead of throwing.
		Assert.Equal("S_ALERT_MONEY_IS_NOT_ENOUGH", Engine.FindActive("alertDlg/lblMessage")?.GetComponent<UnityEngine.UI.Text>().text);
	}

	[Fact]
	public void designedWallColourIsKept()
	{
		GameScene gs = startShop();
		gs.showDesignShopDialog();
		run(1.5f);
		DesignShopDialog dlg = gs.designShopDlg;
		Engine.Click(dlg.wallPanel);
		dlg.doSelectPanel();
		// The colour is set on the indicator directly; doOkay then carries it to the game data.
		dlg.colorIndicator.setColor(Color.red);
		dlg.doOkay();
		Assert.Equal(Color.red, GameData.instance.getWallColor());
	}
}
