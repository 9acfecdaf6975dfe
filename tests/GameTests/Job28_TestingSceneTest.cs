using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class Job28_TestingSceneTest : GameTest
{
	[Fact]
	public void testSceneWalksThePlayerWhereClickedAndShowsTheTestingDialog()
	{
		SceneManager.LoadScene("TestingScene");	// started on its own, as `dotnet run --project stubs/Player -- TestingScene`
		runUntil(() => TestingScene.instance != null, 5f);
		run(1f);
		Assert.Equal("TestingScene", SceneManager.GetActiveScene().name);
		Player player = TestingScene.instance.getPlayer();
		// read after the scene has settled, so it is the resting place.
		Vector2 start = player.getFootPos();

		// a click on the ground: the player walks there
		Vector2 target = Engine.FindActive("Dirt").transform.position;
		click("Dirt");
		run(5f);
		// the player need only have come more than one unit closer within 5 s, not reached the
		// spot exactly.
		Assert.True(Vector2.Distance(player.getFootPos(), target) < Vector2.Distance(start, target) - 1f,
			"player at " + player.getFootPos() + " from " + start + " to " + target);

		// F12 shows the developers' testing dialog in developer mode, Escape closes it
		UserPref.setDeveloperMode(true);
		Engine.PressKey(KeyCode.F12);
		run(1.5f);
		Assert.True(TestingScene.instance.testingSV.isVisible());
		Engine.PressKey(KeyCode.Escape);
		run(1.5f);
		Assert.False(TestingScene.instance.testingSV.isVisible());
	}
}
