using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// the market's jobs start in the shop with the tutorial done: GameScene doMarket -> MarketScene
public abstract class MarketTest : GameTest
{
	protected MarketScene openMarket()
	{
		MainScene main = startGame();
		// the tutorial marked finished directly, not played through
		GameData.instance.tutorialState = Tutorial.FINISH_STATE;
		GameData.save();	// as the tutorial's steps save a new game
		GameData.instance.setStoryTriggered(StoryView.Index.Begin);
		main.doPlay();
		// both must hold: the instance set and GameScene the active scene
		runUntil(() => GameScene.instance != null && SceneManager.GetActiveScene().name == "GameScene", 10f);
		run(1f);
		GameScene.instance.doMarket();
		runUntil(() => SceneManager.GetActiveScene().name == "MarketScene" && MarketScene.instance != null, 10f);
		// two seconds for the market to settle before its dialogs are used
		run(2f);
		return MarketScene.instance;
	}

	protected static ChallengeScene openChallenges(MarketScene market)
	{
		market.doGoChallenge();
		runUntil(() => SceneManager.GetActiveScene().name == "ChallengeScene" && ChallengeScene.instance != null, 5f);
		run(2f);
		return ChallengeScene.instance;
	}

	// a button of a dialog's list (a block, a product): selected by the click, then the handler the scene wires to it
	protected static void clickBlock(string name, MyDialog dlg)
	{
		click(name);
		dlg.doClickBlock();
		run(1f);
	}

	// an account on the server stand-in, made and kept on this device as RegisterDialog does
	protected static string registerAccount(string prefix)
	{
		// eight hex characters of a new Guid keep the uid unique per run; prefix "hero" gives a
		// 12-character uid
		string uid = prefix + System.Guid.NewGuid().ToString("N").Substring(0, 8);
		// derived from the uid and "secret" the same way as in loginAs, so the two tokens match
		string token = GameManager.generatePlayerToken(uid, "secret");
		bool ok = false;
		// ok is set inside the callback before serverCall's own callback ends the wait
		serverCall(cb => Singleton<ConnManager>.Instance.registerUser(uid, token, "", UserPref.getDeviceId(), GameManager.getPlatform(), MyUtils.getNow(), (r, c, d) => { ok = r; cb(r, c, d); }));
		Assert.True(ok, "register failed");
		loginAs(uid);
		return uid;
	}

	protected static void loginAs(string uid)
	{
		UserPref.setUserId(uid);
		UserPref.setToken(GameManager.generatePlayerToken(uid, "secret"));
	}

	// a ConnManager call, run until it answers; its data
	protected static LitJson.JsonData serverCall(System.Action<ConnManager.SendRequestCallback> call)
	{
		bool done = false;
		LitJson.JsonData res = null;
		call((r, c, d) => { done = true; res = d; });
		// gives up after 10 seconds; res stays null if no answer came
		runUntil(() => done, 10f);
		return res;
	}

	protected static void confirmOkay()
	{
		// a second before the click for the dialog to show, and one after for it to act
		run(1f);
		click("confirmDlg/btnOkay");
		run(1f);
	}
}

public class Job21_MarketTest : MarketTest
{
	[Fact]
	public void marketOpensItsShopsAndLeadsBackOrToChallenges()
	{
		MarketScene market = openMarket();

		click("gemShop/area");
		run(1f);
		Assert.True(market.iapDlg.isVisible());
		market.iapDlg.doClose();
		run(1f);
		click("pawnshop/area");
		run(1f);
		Assert.True(market.exGoldDlg.isVisible());
		market.exGoldDlg.doClose();
		run(1f);
		// the player info panel stays shown after both dialogs close
		Assert.True(Engine.FindActive("playerInfoPanel") != null, "player info hidden");

		market.doBack();
		runUntil(() => SceneManager.GetActiveScene().name == "GameScene" && GameScene.instance != null, 5f);

		GameScene.instance.doMarket();
		runUntil(() => SceneManager.GetActiveScene().name == "MarketScene", 5f);
		run(1f);
		MarketScene.instance.doGoChallenge();
		runUntil(() => SceneManager.GetActiveScene().name == "ChallengeScene", 5f);
	}
}
