/*
 * Loads LoadingScene with English already chosen, then checks that the game moves on by itself to
 * MainScene with its data made and the play button active.
 */
using UnityEngine.SceneManagement;
using Xunit;

public class Job01_StartTest : GameTest
{
	[Fact]
	public void loadingSceneGoesOnToMainScenesMenu()
	{
		UserPref.setLanguageCode("en", true);
		SceneManager.LoadScene("LoadingScene");
		Assert.NotNull(LoadingScene.instance);

		runUntil(() => MainScene.instance != null, 10f);
		run(2f);

		Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
		Assert.NotNull(GameData.instance);
		Assert.NotNull(UnityEngine.Engine.FindActive("btnPlay"));
	}
}
