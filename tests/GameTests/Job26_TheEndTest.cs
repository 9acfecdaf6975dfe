/*
 * Three end-game tests each mark the King boss killed first. Transmigration resets to difficulty 1
 * with the compensation gems and the opening story marked seen. The credits scene returns to the
 * main scene on a click. Entering the shop after the kill shows the final story, then the credits,
 * then an Okay that transmigrates.
 */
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
		// Computed while the state set above still holds; the gem count after the restart must
		// equal it.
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

	[Fact]
	public void killingTheFinalBossTellsTheFinalStoryThenTheCreditsThenOffersTransmigration()
	{
		MainScene main = startGame();
		GameData.instance.setStoryTriggered(StoryView.Index.Begin);
		GameManager.setAsNonNewbie(true);
		GameData.instance.setBossKilled(Monster.Type.King);
		main.doPlay();
		runUntil(() => GameScene.instance != null, 10f);
		runUntil(() => GameScene.instance.storyView.isActiveAndEnabled, 5f);
		Assert.True(GameData.instance.isStoryTriggered(StoryView.Index.Final));

		click("storyView");
		runUntil(() => TheEndScene.instance != null, 5f);
		// Up to 90 seconds, for the credits to reach the touch prompt.
		runUntil(() => Engine.FindActive("lblTouchScreen") != null, 90f);
		click("lblTouchScreen");
		runUntil(() => GameScene.instance != null, 10f);
		run(2f);
		click("btnOkay");
		runUntil(() => MainScene.instance != null, 20f);
		// Being back at difficulty 1 shows that the Okay in the shop led to the transmigration.
		Assert.Equal(1, GameData.instance.getDifficultyLevel());
	}
}
