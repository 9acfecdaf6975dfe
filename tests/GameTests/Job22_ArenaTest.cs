/*
 * Two arena tests start from the shop. Without an account the arena shows a login alert whose Okay
 * returns to the shop. With one, a rival party of four level-1 Skeletons is put on the server, and
 * a second account with four level-60 Orcs picks the first rule and every active companion. It
 * then fights the only listed opponent and must lead the ranking with one win and gain one gem
 * from the first reward.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job22_ArenaTest : GameTest
{
	// a block's button pressed: the scene's button handler reads the selected object
	static void press(string name)
	{
		GameObject go = Engine.FindActive(name);
		// The assertion names the missing object, so a wrong path shows up in the failure message.
		Assert.True(go != null, "no active object named " + name);
		Engine.Click(go);
	}

	static string text(GameObject block, string path)
	{
		// Transform.Find takes a path under the block, so a missing child makes this throw rather
		// than return an empty string.
		return block.transform.Find(path).GetComponent<Text>().text;
	}

	[Fact]
	public void withoutAccountTheArenaSendsBackToTheShop()
	{
		startShop().doArena();
		runUntil(() => ArenaScene.instance != null, 10f);
		run(2f);
		Assert.True(ArenaScene.instance.alertDlg.isVisible());
		Assert.Equal("S_ALERT_REQ_LOGIN", ArenaScene.instance.alertDlg.lblMessage.text);
		click("alertDlg/btnOkay");
		runUntil(() => GameScene.instance != null, 10f);
	}

	[Fact]
	public void registeredPartyBeatsAnotherPlayersPartyAndIsRankedAndRewarded()
	{
		GameScene shop = startShop();
		// a second player's party, registered as ArenaScene.didChooseTeammate registers one
		register("rival22");
		ArenaChallenge rivalParty = new ArenaChallenge();
		for (int i = 0; i < 4; i++) rivalParty.monsters.Add(Monster.getInstance(Monster.Type.Skeleton, 1));
		bool? ok = null;
		Singleton<ConnManager>.Instance.registerArenaParty("rival22", UserPref.getToken(), rivalParty, (r, c, d) => ok = r);
		// ok stays null until the callback runs, so the wait also ends when the registration
		// fails.
		runUntil(() => ok != null, 10f);
		register("hero22");
		for (int i = 0; i < 4; i++) GameData.instance.addCustomer(Monster.getInstance(Monster.Type.Orc, 60));

		shop.doArena();
		runUntil(() => ArenaScene.instance != null && ArenaScene.instance.ruleDlg.isVisible(), 10f);
		ArenaScene arena = ArenaScene.instance;
		run(1f);
		press("Rule 1");
		arena.ruleDlg.doClickBlock();
		run(1.5f);
		// ToList takes the active blocks before any click, and each of them is clicked; the count
		// check below expects that to give exactly four party members.
		foreach (MonsterBlock b in Object.FindObjectsOfType<MonsterBlock>().Where(b => b.gameObject.activeInHierarchy).ToList()) {
			arena.companionListDlg.didLeftClickMonsterBlock(b.transform);
		}
		arena.companionListDlg.doOkay();
		runUntil(() => TempData.instance.arenaData != null, 10f);
		Assert.Equal(4, TempData.instance.arenaData.monsters.Count);

		arena.doFight();
		runUntil(() => arena.opponentDlg.isVisible(), 10f);
		run(1f);
		// Single fails unless the list holds exactly one opponent, the rival party.
		Assert.Equal("rival22", TempData.instance.arenaOpponentList.Single().uid);
		press("Opponent 0/Select Button");
		arena.opponentDlg.doSelect();
		runUntil(() => arena.getEnemies().Count == 4, 10f);
		runUntil(() => arena.alertDlg.isVisible(), 180f);
		Assert.Equal("S_ALERT_ARENA_VICTORY", arena.alertDlg.lblMessage.text);
		run(1f);
		click("alertDlg/btnOkay");

		arena.doShowRanking();
		run(2f);
		GameObject first = Engine.FindActive("Data 0");
		Assert.Equal("hero22", text(first, "UID"));
		Assert.Equal("1", text(first, "Record Panel/Win"));
		arena.rankingDlg.hide();
		run(1f);

		// Read before claiming, so the check below sees exactly one gem added.
		int gem = GameData.instance.getGem();
		arena.doShowReward();
		run(2f);
		press("Data 0/Claim Button");
		arena.rewardDlg.doClaimReward();
		run(2f);
		Assert.Equal(gem + 1, GameData.instance.getGem());
	}
}
