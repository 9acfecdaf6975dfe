/*
 * Shows a fixed list of lifetime counters from GameData as label-and-value rows cloned from a
 * hidden template. getFigures pairs each localization key with its current number. updateDisplay
 * rebuilds every row from those pairs, and show calls it on each opening, so the figures are the
 * ones current when the dialog opens.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 統計資料: the shop's running totals, one row a figure
/// </summary>
public class AnalyticsDialog : MyDialog {

	protected override void Awake() {
		base.Awake();
		// The template stays inactive so that only its clones appear.
		templateBlock.SetActive(false);
	}

	protected override void initText() {
		MyUtils.changeText(lblTitle, MyUtils.getString("S_ANALYTICS"));
	}

	public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
		if (base.show(mode, bPlaySoundEffect)) {
			// Scrolls back to the top each time the dialog opens.
			displayPanel.transform.localPosition = Vector2.zero;
			updateDisplay();
			return true;
		}
		return false;
	}

	/// <summary>
	/// The order of this list is the order of the rows on screen. Each key serves both as the row's
	/// caption key and as its GameObject name.
	/// </summary>
	private List<KeyValuePair<string, int>> getFigures() {
		GameData d = GameData.instance;
		// The chest row sums the four rarities: 3 normal, 2 magic, 1 rare and 0 epic chests show
		// as 6.
		return new List<KeyValuePair<string, int>> {
			new KeyValuePair<string, int>("S_TOTAL_EARNED_MONEY", d.totalEarnedMoney),
			new KeyValuePair<string, int>("S_TOTAL_VISITED_CUSTOMERS", d.totalVisitedCustomers),
			new KeyValuePair<string, int>("S_TOTAL_INVITED_CUSTOMERS", d.totalInvitedCustomers),
			new KeyValuePair<string, int>("S_TOTAL_RECOMMEND_ITEMS", d.totalRecommendItems),
			new KeyValuePair<string, int>("S_TOTAL_SOLD_WEAPONS", d.totalSoldWeapons),
			new KeyValuePair<string, int>("S_TOTAL_SOLD_ARMORS", d.totalSoldArmors),
			new KeyValuePair<string, int>("S_TOTAL_SOLD_POTIONS", d.totalSoldPotions),
			new KeyValuePair<string, int>("S_TOTAL_MADE_WEAPONS", d.totalMadeWeapons),
			new KeyValuePair<string, int>("S_TOTAL_MADE_ARMORS", d.totalMadeArmors),
			new KeyValuePair<string, int>("S_TOTAL_MADE_POTIONS", d.totalMadePotions),
			new KeyValuePair<string, int>("S_TOTAL_MADE_EPIC_ITEMS", d.totalMadeEpicItems),
			new KeyValuePair<string, int>("S_TOTAL_ENCHANT_COUNT", d.totalEnchantCount),
			new KeyValuePair<string, int>("S_TOTAL_REPAIR_COUNT", d.totalRepairCount),
			new KeyValuePair<string, int>("S_TOTAL_UPGRADE_COUNT", d.totalUpgradeCount),
			new KeyValuePair<string, int>("S_TOTAL_CATCHED_THIEVES", d.totalCatchedThieves),
			new KeyValuePair<string, int>("S_TOTAL_COLLECTED_GARBAGES", d.totalCollectedGarbages),
			new KeyValuePair<string, int>("S_TOTAL_COLLECTED_GOLD_COINS", d.totalCollectedGoldCoins),
			new KeyValuePair<string, int>("S_TOTAL_CUTTED_TREES", d.totalCuttedTrees),
			new KeyValuePair<string, int>("S_TOTAL_DUG_ROCKS", d.totalDugRocks),
			new KeyValuePair<string, int>("S_TOTAL_COLLECTED_HERBS", d.totalCollectedHerbs),
			new KeyValuePair<string, int>("S_TOTAL_ADVENTURES", d.totalAdventures),
			new KeyValuePair<string, int>("S_TOTAL_KILLED_ENEMIES", d.totalKilledEnemies),
			new KeyValuePair<string, int>("S_TOTAL_DEAD_COUNT", d.totalDeadCount),
			new KeyValuePair<string, int>("S_TOTAL_OPENED_CHESTS", d.totalOpenedNormalChests + d.totalOpenedMagicChests + d.totalOpenedRareChests + d.totalOpenedEpicChests),
			new KeyValuePair<string, int>("S_TOTAL_SLOT_MACHINE_WIN_MONEY", d.totalSlotMachineWinMoney),
			new KeyValuePair<string, int>("S_TOTAL_STOCK_EARNED_MONEY", d.totalStockEarnedMoney),
		};
	}

	public void updateDisplay() {
		// Existing children are removed before new rows are added, so repeated opens don't stack
		// duplicate rows.
		MyUtils.removeAllChildren(displayPanel);
		List<KeyValuePair<string, int>> figures = getFigures();
		float gap = 4;
		float blockH = MyUtils.getBoundarySize(templateBlock).y;
		int index = 0;
		foreach (KeyValuePair<string, int> kv in figures) {
			GameObject block = Instantiate(templateBlock);
			block.name = kv.Key;
			block.transform.SetParent(displayPanel.transform);
			block.transform.localScale = Vector2.one;
			// With gap 4 and blockH 40, row i sits at y = -44*i.
			block.transform.localPosition = new Vector2(0, -(blockH + gap) * index);
			block.SetActive(true);
			MyUtils.changeText(block.transform.Find("Field"), MyUtils.getString(kv.Key));
			// Values are printed as plain integers with no digit grouping.
			MyUtils.changeText(block.transform.Find("Value"), kv.Value.ToString());
			index++;
		}
		// 26 rows of height 40 give 26*44-4 = 1140, with no gap after the last row.
		setContentHeight(figures.Count * (blockH + gap) - gap);
	}
}
