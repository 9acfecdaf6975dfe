/*
 * Tests the monsters: inviting from the market's tavern, the monster's info and handbook pages,
 * the transformer's start rules, and an invitation refused for lack of gems. inviteFirst goes from
 * the shop to the market, opens the tavern, and confirms the first monster. It returns the
 * MarketScene, because leaving the market loads a new GameScene and any earlier reference goes
 * stale. pick drives one of the transformer's blocks through the item list and item info dialogs.
 * text reads a UI label.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job11_MonstersTest : GameTest
{
	// the market's tavern, its first monster clicked and the invitation confirmed
	static MarketScene inviteFirst(GameScene gs)
	{
		gs.doMarket();
		// The scene change is waited for for up to 10 s; the run after it lets the market finish
		// opening before its buildings are clicked.
		runUntil(() => MarketScene.instance != null, 10f);
		run(2f);
		MarketScene ms = MarketScene.instance;
		Engine.Click(ms.tavern.transform.Find("area").gameObject);
		run(2f);
		// The first block of the display panel; the first test relies on it being
		// getTavernMonsters()[0].
		Engine.Click(ms.tavernDlg.displayPanel.transform.GetChild(0).gameObject);
		ms.tavernDlg.doClickBlock();
		run(1.5f);
		click("confirmDlg/btnOkay");
		run(2f);
		return ms;
	}

	static string text(GameObject go)
	{
		// GetComponent returns null without a Text, so a label of another kind throws here.
		return go.GetComponent<Text>().text;
	}

	// a block of the transformer's dialog clicked, then the first item of the list it opens chosen
	static void pick(GameScene gs, GameObject block, System.Action setItem)
	{
		Engine.Click(block);
		// Engine.Click only points at the block; the handler passed in acts on it, so the list
		// opens for the right slot.
		setItem();
		run(1f);
		Engine.Click(Engine.FindActive("Item Block#0"));
		gs.itemListDlg.doSelectItem();
		run(1f);
		gs.itemInfoDlg.doChoose();
		run(1f);
	}

	[Fact]
	public void invitedMonsterIsACustomerWithItsInfoAndHandbookPage()
	{
		GameScene gs = startShop();
		GameData gd = GameData.instance;
		// 100 gems make the invitation affordable; the charge is checked against this number, for
		// example 100 - 30 = 70.
		gd.increaseGem(100);
		Monster m = gd.getTavernMonsters()[0];
		inviteFirst(gs).doBack();
		Assert.Contains(m, gd.getCustomers());
		Assert.DoesNotContain(m, gd.getTavernMonsters());
		Assert.Equal(100 - m.getRelevantGems(), gd.getGem());

		// doBack loads a new shop scene, so the test waits for an instance other than the old gs
		// and switches to it.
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
		// The handbook names the monster only when its creature type is unlocked, otherwise "???".
		Assert.Equal(gd.isUnlockedCreatureType(m.type) ? m.name : "???", text(gs.monsterHandbookDlg.lblName));
	}

	// the Transformer starts only with a target and both its additives alike; then it transforms the target
	[Fact]
	public void transformerStartsOnlyWithItsAdditives()
	{
		GameScene gs = startShop();
		run(2f);
		GameData gd = GameData.instance;
		Equipment transformer = Equipment.getInstance(Equipment.Type.Transformer);
		// Stashed, the transformer can be dragged in from the stash below; the rack is added as
		// placed, with the three axes on it.
		transformer.bStashed = true;
		gd.addEquipment(transformer);
		Rack rack = Rack.getInstance(Equipment.Type.WeaponRack);
		gd.addEquipment(rack);
		// Three alike axes: one target and two additives of the same type and level.
		Item[] axes = { Weapon.getInstance(Weapon.Type.Axe, 1), Weapon.getInstance(Weapon.Type.Axe, 1), Weapon.getInstance(Weapon.Type.Axe, 1) };
		foreach (Item axe in axes) {
			rack.addItem(axe);
		}
		rack.makeAllItemsAppeared();
		gs.doSwitchEditMode();
		run(1f);
		Engine.Drag(gs.getStashEquipment(0).gameObject, new Vector2(1.5f, -1.5f));
		run(1f);
		gs.doSwitchEditMode();
		// Edit mode is left before the hold, which opens the dialog as the player would.
		run(1f);

		// held, as the player opens it
		TransformDialog dlg = gs.transformDlg;
		Engine.Hold(gs.getTargetEquipmentSprite(Equipment.Type.Transformer).gameObject, 1f);
		runUntil(() => dlg.isVisible(), 10f);
		dlg.doStart();
		// Nothing set yet: the start is refused with this alert.
		Assert.Equal("S_ALERT_TRANSFORMER_START_FAILED", gs.alertDlg.getMessage());
		gs.alertDlg.hide();
		pick(gs, dlg.targetBlock, dlg.doSetTarget);
		pick(gs, dlg.additiveBlocks[0], dlg.doSetAdditive);
		dlg.doStart();
		// With only one additive the dialog stays open, because the start is still refused.
		Assert.True(dlg.isVisible());
		gs.alertDlg.hide();
		pick(gs, dlg.additiveBlocks[1], dlg.doSetAdditive);
		dlg.doStart();
		// The test expects the first axe to have been picked as the target.
		runUntil(() => axes[0].bTransformed, 10f);
		Assert.Empty(rack.getItems());	// the additives used up, the target dropped on the floor
	}

	[Fact]
	public void notEnoughGemsRefusesTheInvitation()
	{
		GameScene gs = startShop();
		GameData gd = GameData.instance;
		// No gems are given here, unlike the first test, so the invitation is refused.
		int customers = gd.getCustomers().Count;
		inviteFirst(gs);
		Assert.Equal(customers, gd.getCustomers().Count);
		// The refused monster stays, so the tavern still holds five.
		Assert.Equal(5, gd.getTavernMonsters().Count);
		// StartsWith allows more text after the key in the message.
		Assert.StartsWith("S_ALERT_GEM_IS_NOT_ENOUGH", text(Engine.FindActive("alertDlg/lblMessage")));
	}
}
