using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class Job26_TheEndTest : GameTest
{
	[Fact]
	public void transmigrationRaisesTheDifficultyAndStartsOver()
	{
		MainScene main = startGame();
		GameData.instance.setBossKilled(Monster.Type.King);
		GameData.instance.increaseGem(5);
		main.updateDisplay();
		Assert.NotNull(Engine.FindActive("btnTransmigration"));
		int gems = GameManager.calculateGemsForCompensation();

		main.doTransmigration();
		run(1.5f);
		click("btnOkay");
		runUntil(() => SceneManager.GetActiveScene().name == "LoadingScene", 10f);
		runUntil(() => MainScene.instance != null && Engine.FindActive("btnPlay") != null, 10f);

		Assert.Equal(1, GameData.instance.getDifficultyLevel());
		Assert.Equal(gems, GameData.instance.getGem());
		Assert.False(GameData.instance.isFinalBossKilled());
		Assert.True(GameData.instance.isStoryTriggered(StoryView.Index.Begin));
	}

	[Fact]
	public void theEndPlaysItsCreditsAndAClickGoesBack()
	{
		MainScene main = startGame();
		GameData.instance.setBossKilled(Monster.Type.King);
		main.doCredit();
		runUntil(() => TheEndScene.instance != null, 5f);
		run(3f);
		Assert.Equal("TheEndScene", SceneManager.GetActiveScene().name);
		click("lblTouchScreen");
		runUntil(() => SceneManager.GetActiveScene().name == "MainScene", 5f);
	}
}
