using System.Collections.Generic;
using System.Linq;
using LitJson;
using Xunit;

public class Job23_HeroChallengeTest : MarketTest
{
	[Fact]
	public void aSummonedHeroIsOnTheServerAndItsDefeatPaysTheReward()
	{
		MarketScene market = openMarket();
		string uid = registerAccount("hero");
		GameData.instance.playerData.level = 30;
		GameData.instance.increaseToken();
		ChallengeScene scene = openChallenges(market);

		scene.doClickToken();
		run(1f);
		HeroSummonDialog summon = scene.heroSummonDlg;
		Assert.True(summon.isVisible());
		clickBlock("Hero 1", summon);
		summon.doSubmit();
		confirmOkay();
		run(2f);
		Assert.Equal(0, GameData.instance.getToken());
		JsonData mine = serverCall(cb => Singleton<ConnManager>.Instance.loadHeroChallengeList(new List<int>(), cb))
			.AsArray.First(c => c["uid"].AsString == uid);
		Assert.Equal((int)Monster.Type.Assassin, mine["hero_type"].AsInt);

		// a second one while the first is open is refused
		GameData.instance.increaseToken();
		scene.doClickToken();
		run(1f);
		clickBlock("Hero 1", summon);
		summon.doSubmit();
		confirmOkay();
		run(2f);
		Assert.Equal("S_ALERT_YOUR_CHALLENGE_ALREADY_EXISTS", scene.alertDlg.lblMessage.text);
		click("alertDlg/btnOkay");
		run(1f);

		// the fight's end (AdventureScene does not send it yet): all its hp as this player's damage, the challenge joined
		int pkey = mine["pkey"].AsInt;
		serverCall(cb => Singleton<ConnManager>.Instance.createChallengeRecord(uid, UserPref.getToken(), pkey, mine["max_hp"].AsInt, 60, new List<Monster>(), cb));
		Challenge joined = Challenge.getInstance(serverCall(cb => Singleton<ConnManager>.Instance.loadHeroChallengeData(uid, pkey, cb)));
		GameData.instance.addJoinedChallenge(pkey, joined);
		int gems = GameData.instance.getGem(), money = GameData.instance.playerData.money;

		scene.showHeroList();
		run(3f);
		click("Hero 1/Finished Panel/Claim Button");
		scene.heroListDlg.doClaimReward();
		run(8f);
		Assert.True(scene.rewardDlg.isVisible());
		Assert.True(GameData.instance.hasCliamedChallengeReward(pkey));
		Assert.Equal(gems + Challenge.getRewardExtraGem(30) + Challenge.getRewardGem(30), GameData.instance.getGem());
		Assert.Equal(money + Challenge.getRewardMoney(30), GameData.instance.playerData.money);
	}
}
