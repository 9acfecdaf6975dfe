using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class Job04_StoryTest : GameTest
{
	[Fact]
	public void newGamePlaysTheStoryToItsEndThenAClickOpensTheShop()
	{
		MainScene main = startGame();
		Assert.False(GameData.instance.isStoryTriggered(StoryView.Index.Begin));
		main.doPlay();
		runUntil(() => SceneManager.GetActiveScene().name == "StoryScene", 5f);
		run(1f);
		Assert.Null(Engine.FindActive("lblTouchScreen"));
		// The story counts as seen as soon as it starts, before it is played to its end.
		Assert.True(GameData.instance.isStoryTriggered(StoryView.Index.Begin));

		// the story runs through its states until "touch screen" shows
		runUntil(() => Engine.FindActive("lblTouchScreen") != null, 150f);
		run(1f);
		Assert.Equal("StoryScene", SceneManager.GetActiveScene().name);

		// a mouse click anywhere is Fire1: the story leaves for the shop
		click("lblTouchScreen");
		runUntil(() => GameScene.instance != null, 10f);
		Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
		run(3f);
		Assert.True(GameScene.instance.isShowingTutorial(), "a new game starts the tutorial");
	}

	// the tutorial is never saved, by the autosave neither: a new game quit in it starts again from the beginning
	[Fact]
	public void autosaveSkipsTheTutorial()
	{
		GameScene gs = startShop(true);
		// 200 s of game time run past the 3-minute autosave.
		run(200f);
		Assert.True(gs.isShowingTutorial());
		Assert.Null(GameData.getFileList());
	}
}
