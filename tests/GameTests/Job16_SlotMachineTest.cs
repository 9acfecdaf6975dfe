/*
 * Tests the slot machine: nine bets of 10 are taken, a tenth is refused, and the win is 10 times
 * the odds of the stopped block. The win is then transferred to the player's money.
 */
using UnityEngine;
using Xunit;

public class Job16_SlotMachineTest : MarketTest
{
	/// <summary>
	/// Indexed by the stopped block's type minus one.
	/// </summary>
	static readonly int[] ODDS = { 2, 5, 10, 15, 20, 20, 30, 50, 100 };

	[Fact]
	public void aSpinCostsTheBetsAndPaysTheBetTimesTheOddsOfWhereItStops()
	{
		MarketScene market = openMarket();
		SlotMachineDialog dlg = market.slotMachineDlg;
		GameData.instance.playerData.money = 95;
		click("slotMachine/area");
		run(2f);
		Assert.True(dlg.isVisible());

		for (int t = 1; t <= 9; t++) {	// the bet value is 10
			click("Bet " + t);
			dlg.doBet();
		}
		click("Bet 1");
		dlg.doBet();	// 5 left: refused
		// A fixed seed makes the spin stop on the same block each run.
		Random.InitState(3);
		dlg.doStart();
		Assert.Equal(5, GameData.instance.playerData.money);
		runUntil(() => dlg.isEscapable(), 60f);

		int type = Engine.FindActive("Block - " + TempData.instance.slotMachineLastIndex).GetComponent<MyObject>().custValue;
		Assert.True(type <= 9, "stopped on one more time");
		// For example, type 3 pays 10 × 10 = 100.
		int win = 10 * ODDS[type - 1];
		Assert.Equal(win, GameData.instance.slotMachineWinMoney);
		run(2f);
		dlg.doTransfer();
		run(2f);
		Assert.Equal(5 + win, GameData.instance.playerData.money);
		Assert.Equal(0, GameData.instance.slotMachineWinMoney);
	}
}
