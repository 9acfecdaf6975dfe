/*
 * Two accounts on one device befriend each other and then drop each other. Account a returns to
 * the challenges as if from a hero fight that b's monster helped in, and accepts the offer to
 * befriend b. b then accepts the pending request and sees a listed, and a sees only b. Finally a
 * removes b, which empties a's list and b's list on the server.
 */
using System.Linq;
using Xunit;

public class Job24_FriendsTest : MarketTest
{
	// the other account on this device, as a logout and a login leave it; back to the challenges to load its friends
	static ChallengeScene switchTo(string uid, ChallengeScene scene)
	{
		loginAs(uid);
		// Cleared so the friends shown next are loaded for the account just logged in, not the
		// previous one.
		TempData.instance.friendList = null;
		return reenter(scene);
	}

	static ChallengeScene reenter(ChallengeScene scene)
	{
		scene.doBack();
		runUntil(() => MarketScene.instance != null && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MarketScene", 5f);
		run(1f);
		return openChallenges(MarketScene.instance);
	}

	static void setLeader(string uid, Monster m)
	{
		serverCall(cb => Singleton<ConnManager>.Instance.updateMonsterData(uid, UserPref.getToken(), m, cb));
	}

	[Fact]
	public void aHelperIsInvitedAcceptsAndBothListEachOtherUntilRemoved()
	{
		MarketScene market = openMarket();
		string b = registerAccount("frb");
		Monster mb = Monster.getInstance(Monster.Type.Orc, 10);
		// Each setLeader runs right after its account's registerAccount, while that account's
		// token is the stored one.
		setLeader(b, mb);
		string a = registerAccount("fra");
		setLeader(a, Monster.getInstance(Monster.Type.Orc, 12));
		ChallengeScene scene = openChallenges(market);

		// back from a hero fight that b's monster helped in: the scene asks to befriend b
		TempData.instance.currChallenge = new Challenge { selectedFriend = Friend.getInstance(b, mb, 0) };
		scene = reenter(scene);
		Assert.True(scene.confirmDlg.isVisible());
		confirmOkay();
		run(1f);

		scene = switchTo(b, scene);
		scene.doShowFriends();
		run(1f);
		scene.friendListDlg.doShowPendingRequests();
		run(2f);
		click("Pending Friend 1/Name");
		scene.pendingFriendRequestDlg.doAccept();
		run(2f);
		Assert.Equal(a, UnityEngine.Engine.FindActive("Friend 1/Name Panel/Text").GetComponent<UnityEngine.UI.Text>().text);

		scene = switchTo(a, scene);
		Assert.Equal(new[] { b }, TempData.instance.friendList.Select(f => f.uid));
		scene.doShowFriends();
		run(1f);
		click("Friend 1");
		run(1f);
		scene.monsterInfoDlg.doRemoveFriend();
		confirmOkay();
		run(2f);
		Assert.Empty(TempData.instance.friendList);
		// Checks b's side on the server, so the removal holds for both accounts.
		Assert.Equal(0, serverCall(cb => Singleton<ConnManager>.Instance.getFriends(b, cb))["friends"].Count);
	}
}
