using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class Job25_MirrorWorldTest : GameTest
{
	// the crystal ball opens the mirror world on Steam only (GameScene.onClickCrystallBall); its door is the same call:
	// barrels show their gems, then hide them; a clicked barrel is opened by the player, the gem picked up, and when the
	// time is up the picked gems are the player's and the alert's button leads back to the shop
	[Fact]
	public void barrelGemIsKeptAndTheAlertLeadsBackToTheShop()
	{
		GameScene shop = startShop();
		runUntil(() => shop.player != null, 5f);
		// playEnterMirrorWorldAnimation is non-public and called by name, so renaming it breaks
		// this only at run time
		typeof(GameScene).GetMethod("playEnterMirrorWorldAnimation", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(shop, null);
		runUntil(() => MirrorScene.instance != null, 5f);
		MirrorScene mirror = MirrorScene.instance;
		mirror.doBack();
		runUntil(() => mirror.player != null, 6f);
		// the mirror world sets out 49 barrels
		Assert.Equal(49, Object.FindObjectsOfType<Barrel>().Length);

		Barrel barrel = Object.FindObjectsOfType<Barrel>().First(b => b.hasContent());
		Gem gem = barrel.getContents()[0].GetComponent<Gem>();
		click(barrel.name);
		run(2f);
		// a destroyed Unity object compares equal to null
		Assert.True(barrel == null, "the player opened the barrel");
		Assert.True(gem.gameObject.activeInHierarchy);
		Assert.Equal(0, GameData.instance.getPickedGems());
		click(gem.name);	// the player walks onto the gem
		runUntil(() => GameData.instance.getPickedGems() == 1, 3f);

		// up to 12 seconds for the time to run out
		runUntil(() => mirror.alertDlg.isVisible(), 12f);
		Assert.Equal(1, GameData.instance.getGem());
		// when the time is up, the picked gem moves to the player's gems and the picked count goes
		// back to 0
		Assert.Equal(0, GameData.instance.getPickedGems());
		run(1f);
		click("alertDlg/btnOkay");
		runUntil(() => GameScene.instance != null, 10f);
		Assert.Equal(1, GameData.instance.getGem());
	}
}
