/*
 * One hero challenge is followed from summon to reward, using two accounts that registerAccount
 * makes on this device. The helper publishes a level-300 Orc. The second account, at level 30 with
 * one token, summons the first hero, which must appear on the server list as an Assassin, and a
 * second summon must be refused while the first is open. The fight uses the helper's monster and
 * one overkill blow ends it. The test then checks the server record, the joined challenge and the
 * level-30 rewards, and the server entry mine carries max_hp and pkey through those later checks.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using Xunit;

public class Job23_HeroChallengeTest : MarketTest
{
	[Fact]
	public void aSummonedHeroIsOnTheServerAndItsDefeatPaysTheReward()
	{
		MarketScene market = openMarket();
		string helper = registerAccount("help");
		// Sent with the helper's token, which registerAccount has just stored, before the next
		// registration replaces it.
		serverCall(cb => Singleton<ConnManager>.Instance.updateMonsterData(helper, UserPref.getToken(), Monster.getInstance(Monster.Type.Orc, 300), cb));
		string uid = registerAccount("hero");
		// Level 30 is the level the reward checks at the end are computed for.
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

		// the fight: the hero chosen in the list, a player's monster to help, to AdventureScene
		scene.showHeroList();
		run(3f);
		clickBlock("Hero 1", scene.heroListDlg);
		run(2f);
		// The helper's monster is the panel entry whose str1 holds the helper's uid; First fails
		// if none does.
		Engine.Click(scene.heroInfoDlg.monsterDisplayPanel.GetComponentsInChildren<MyCustValue>().First(v => v.str1 == helper).gameObject);
		scene.heroInfoDlg.doFight();
		runUntil(() => AdventureScene.instance != null, 5f);
		run(1f);
		AdventureScene adv = AdventureScene.instance;
		MonsterSprite hero = adv.getEnemies().Single();
		Assert.Equal(Monster.Type.Assassin, hero.dataobj.type);
		Assert.Equal(mine["max_hp"].AsInt, hero.dataobj.maxHp);
		Assert.Contains(adv.getMonsters(), ms => ms.dataobj.level == 300);

		// the player's final blow: the damage goes to the server, the challenge is joined, back to ask to befriend the helper
		hero.hurt(hero.dataobj.hp + 1000, 0, adv.getPlayer());
		runUntil(() => adv.resultDlg.isVisible(), 5f);
		run(1f);
		adv.resultDlg.hide();
		// The scene is loaded again, so the wait needs an instance other than the old one.
		runUntil(() => ChallengeScene.instance != null && ChallengeScene.instance != scene, 5f);
		run(2f);
		scene = ChallengeScene.instance;
		Assert.True(scene.confirmDlg.isVisible());
		scene.confirmDlg.hide();
		int pkey = mine["pkey"].AsInt;
		Assert.True(GameData.instance.joinedChallengeDic.ContainsKey(pkey));
		JsonData fought = serverCall(cb => Singleton<ConnManager>.Instance.loadHeroChallengeData(uid, pkey, cb));
		Assert.Equal(0, fought["hp"].AsInt);
		Assert.Equal(mine["max_hp"].AsInt, fought["records"][0]["damage"].AsInt);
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
