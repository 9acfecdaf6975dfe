using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class Job02_LanguageTest : GameTest
{
	// a click on the language's name, then the block's button and the confirmation
	void choose(string locale, MyScene scene, MyDialog languageDlg)
	{
		click(locale + "/DisplayName");
		((LanguageDialog)languageDlg).doSelectLanguage();
		runUntil(() => scene.confirmDlg.isVisible(), 2f);
		// A second lets the confirmation finish showing before its button is clicked.
		run(1f);
		Engine.Click(scene.confirmDlg.btnOkay.gameObject);
	}

	[Fact]
	public void chosenAtFirstStartAndInTheSettings()
	{
		// a fresh install has no language: LoadingScene asks for one, then goes on
		SceneManager.LoadScene("LoadingScene");
		LoadingScene loading = LoadingScene.instance;
		// The wait is for three entries in the list, so that a name can be clicked.
		runUntil(() => loading.languageDlg.isVisible() && loading.languageDlg.displayPanel.transform.childCount == 3, 10f);
		choose("zh-TW", loading, loading.languageDlg);
		runUntil(() => MainScene.instance != null && Engine.FindActive("btnPlay") != null, 10f);
		run(1f);
		Assert.Equal("zh-TW", UserPref.getLanguageCode());
		Assert.Equal("zh-TW", Mgl.I18n.GetLocale());

		// MainScene: settings -> language; the scene's texts are set again
		MainScene scene = MainScene.instance;
		Text txtSetting = scene.btnSetting.transform.Find("Text").GetComponent<Text>();
		// The stale text shows whether the scene set its texts again after the change.
		txtSetting.text = "stale";
		scene.doSettings();
		run(1f);
		scene.settingDlg.doShowLanguageDialog();
		runUntil(() => scene.languageDlg.isVisible() && Engine.FindActive("en/DisplayName") != null, 5f);
		choose("en", scene, scene.languageDlg);
		runUntil(() => txtSetting.text != "stale", 3f);
		Assert.Equal("en", UserPref.getLanguageCode());
		Assert.Equal("en", Mgl.I18n.GetLocale());
		Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
		Assert.False(scene.languageDlg.isVisible());

		// the same language again is refused
		scene.settingDlg.doShowLanguageDialog();
		runUntil(() => scene.languageDlg.isVisible() && Engine.FindActive("en/DisplayName") != null, 5f);
		click("en/DisplayName");
		((LanguageDialog)scene.languageDlg).doSelectLanguage();
		run(1f);
		// A refusal comes as an alert, and no confirmation is asked.
		Assert.True(scene.alertDlg.isVisible());
		Assert.False(scene.confirmDlg.isVisible());
	}
}
