using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job27_SettingsTest : GameTest
{
	[Fact]
	public void settingsChooseMusicVolumeAndResolutionAndKeepThem()
	{
		MainScene main = startGame();
		main.doSettings();
		// time for the settings dialog to open before it is checked.
		run(1.5f);
		Assert.True(main.settingDlg.isVisible());

		// the music: a BGM block picked plays at once
		main.settingDlg.doShowBGMDialog();
		run(1.5f);
		click("BGM - 3");
		// the click picks block 3 and doSelectBlock applies it; the clip is checked at once, with
		// no run() in between.
		main.bgmDlg.doSelectBlock();
		Assert.Equal(3, UserPref.getBGMMainIndex());
		AudioSource music = SoundManager.Instance.musicSource;
		Assert.Equal("BGM_game3", music.clip.name);

		// the volume slider, slid
		main.settingDlg.sldBGMVolume.value = 0.25f;
		Assert.Equal(0.25f, UserPref.getBGMVolume());
		// no run() before these checks, so moving the slider alone must update both the stored
		// volume and the playing source.
		Assert.Equal(0.25f, music.volume);

		// the window size
		main.settingDlg.doShowResolutionDialog();
		run(1.5f);
		click("R1600x900");
		main.resolutionDlg.doSelectBlock();
		Assert.Equal(Const.ResolutionValue.R1600x900, UserPref.getResolutionValue());
		Assert.StartsWith("✔", Engine.FindActive("R1600x900/Text").GetComponent<Text>().text);

		// the adventure settings: a toggle turned off stays off
		main.settingDlg.doShowAdventureSettingsDialog();
		run(1.5f);
		// one click only, so the damage text must start on for the check after the reload to find
		// it off.
		Engine.Click(main.advSettingDlg.tglDamageText.gameObject);

		// all kept after a restart
		PlayerPrefs.Save();
		PlayerPrefs.Reload();
		Assert.Equal(3, UserPref.getBGMMainIndex());
		Assert.Equal(0.25f, UserPref.getBGMVolume());
		Assert.Equal(Const.ResolutionValue.R1600x900, UserPref.getResolutionValue());
		Assert.False(UserPref.getShowDamageText());
	}
}
