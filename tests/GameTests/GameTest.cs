// What every test starts from: a clean world of the Unity stand-in, the game's statics cleared, its saved data in a
// new folder, and the game's server stand-in running on this machine (ConnManager finds it through GAME_SERVER_URL).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
	static string serverUrl;

	protected GameTest()
	{
		// serverUrl is static, so the server starts once per test run and every later test reuses
		// it.
		if (serverUrl == null) {
			// Port 0 lets the system pick a free port; the probe is stopped at once so the server
			// can bind that port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Environment.SetEnvironmentVariable("GAME_REDEEM_CODES", "GEMS50:GainGems:50");	// what its operator issues
			// A background thread never keeps the test process alive after the tests end.
			new Thread(() => Program.Main(new[] { port.ToString() })) { IsBackground = true }.Start();
			serverUrl = "http://127.0.0.1:" + port;
		}
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", serverUrl);
		// Each test gets a new folder, so no save from an earlier test is found.
		string dir = Path.Combine(Path.GetTempPath(), "goblin-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
		// Prefs are read again and the singletons cleared, so each test starts as a first launch.
		PlayerPrefs.Reload();
		Engine.Reset();
		// A fixed seed makes the game's random rolls the same on every run.
		UnityEngine.Random.InitState(1);
		GameData.instance = null;
		PersistentData.instance = null;
		TempData.instance = null;
	}

	public void Dispose()
	{
		Engine.Reset();
	}

	// the game as the player starts it, with English chosen before, run until MainScene shows its menu
	protected MainScene startGame()
	{
		UserPref.setLanguageCode("en", true);
		SceneManager.LoadScene("LoadingScene");
		runUntil(() => MainScene.instance != null && Engine.FindActive("btnPlay") != null, 10f);
		return MainScene.instance;
	}

	// a new game with its story seen (and, unless a newbie, past the tutorial, as the game makes its testers),
	// run until the shop (GameScene) is open
	protected GameScene startShop(bool newbie = false)
	{
		MainScene main = startGame();
		GameData.instance.setStoryTriggered(StoryView.Index.Begin);
		if (!newbie) {
			GameManager.setAsNonNewbie(true);
		}
		main.doPlay();
		runUntil(() => GameScene.instance != null, 10f);
		return GameScene.instance;
	}

	// an account made as RegisterDialog.doRegister makes it, logged in
	protected static void register(string id)
	{
		string token = GameManager.generatePlayerToken(id, "secret1");
		bool? ok = null;
		Singleton<ConnManager>.Instance.registerUser(id, token, id + "@example.com", UserPref.getDeviceId(), GameManager.getPlatform(), MyUtils.getNow(), (result, code, data) => ok = result);
		runUntil(() => ok != null, 10f);
		Assert.True(ok);
		UserPref.setConnectedAccount(id);
		UserPref.setUserId(id);
		UserPref.setToken(token);
	}

	protected static void run(float seconds)
	{
		Engine.Run(seconds);
	}

	protected static void runUntil(Func<bool> done, float seconds)
	{
		// The limit counts game time, Time.deltaTime per step. done is checked once more after the
		// loop, so a timeout fails with its message.
		for (float t = 0f; t < seconds && !done(); t += Time.deltaTime) {
			Engine.Step();
		}
		Assert.True(done(), "not reached within " + seconds + " s");
	}

	protected static void click(string name)
	{
		GameObject go = Engine.FindActive(name);
		Assert.True(go != null, "no active object named " + name);
		Engine.Click(go);
		Engine.Step();
	}
}
