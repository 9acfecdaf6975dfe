/*
 * Shows the saved music and effects volumes and the tip switch, and saves each change the player
 * makes. Its buttons open the language, music, resolution and adventure dialogs through MainScene.
 * show loads the saved values under a guard flag so the slider and toggle callbacks do not write
 * them back, then hides the resolution button on mobile platforms. doContact builds a mailto link
 * carrying the player's identifiers for a support message.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 設定: language, music and sound volume, tips, and the ways to the other setting dialogs
/// </summary>
public class SettingDialog : MyDialog {
	public const string CONTACT_EMAIL = "support@samplegame.com";

	public GameObject btnLanguage;
	public GameObject btnBGM;
	public GameObject btnResolution;
	public GameObject btnAdventureSettings;
	public GameObject btnContact;
	public GameObject lblBGMVolume;
	public GameObject lblSFXVolume;
	public Slider sldBGMVolume;
	public Slider sldSFXVolume;
	public Toggle tglTip;

	private bool bInitingValues;

	public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
		if (base.show(mode, bPlaySoundEffect)) {
			resetText();
			// Setting the sliders and toggle fires their change callbacks, and this flag makes
			// those callbacks return at once.
			bInitingValues = true;
			sldBGMVolume.value = UserPref.getBGMVolume();
			sldSFXVolume.value = UserPref.getSFXVolume();
			tglTip.isOn = UserPref.isTipOn();
			bInitingValues = false;
			// the resolution only matters where the window can change
			btnResolution.SetActive(!GameManager.isPlatformMobile());
			return true;
		}
		return false;
	}

	// texts change with the language
	public void resetText() {
		initText();
	}

	protected override void initText() {
		MyUtils.changeText(lblTitle, MyUtils.getString("S_MAIN_MENU_SETTING"));
		MyUtils.changeText(btnLanguage.transform.Find("Text"), MyUtils.getString("S_MAIN_MENU_SET_LANGUAGE"));
		MyUtils.changeText(btnBGM.transform.Find("Text"), MyUtils.getString("S_BGM"));
		MyUtils.changeText(btnResolution.transform.Find("Text"), MyUtils.getString("S_RESOLUTION"));
		MyUtils.changeText(btnAdventureSettings.transform.Find("Text"), MyUtils.getString("S_ADVENTURE_SETTINGS"));
		MyUtils.changeText(btnContact.transform.Find("Text"), MyUtils.getString("S_CONTACT_US"));
		MyUtils.changeText(lblBGMVolume, MyUtils.getString("S_BGM_VOLUME"));
		MyUtils.changeText(lblSFXVolume, MyUtils.getString("S_SFX_VOLUME"));
		MyUtils.changeText(tglTip.transform.Find("Label"), MyUtils.getString("S_SHOW_TIPS"));
	}

	public void doShowLanguageDialog() {
		SoundManager.playClickButton();
		// With no MainScene instance, the click only plays its sound.
		if (MainScene.instance != null) {
			MainScene.instance.languageDlg.show(AnimationMode.Slide, true);
		}
	}

	public void doShowBGMDialog() {
		SoundManager.playClickButton();
		if (MainScene.instance != null) {
			MainScene.instance.bgmDlg.show();
		}
	}

	public void doShowResolutionDialog() {
		SoundManager.playClickButton();
		if (MainScene.instance != null) {
			MainScene.instance.showResolutionDialog();
		}
	}

	public void doShowAdventureSettingsDialog() {
		SoundManager.playClickButton();
		if (MainScene.instance != null) {
			MainScene.instance.advSettingDlg.show(AnimationMode.Slide, true);
		}
	}

	public void onBGMVolumeChanged() {
		if (bInitingValues) return;
		// Music volume is saved and also passed to SoundManager right away. The effects volume is
		// only saved, followed by a sample beep.
		UserPref.setBGMVolume(sldBGMVolume.value);
		SoundManager.setBGMVolume(sldBGMVolume.value);
	}

	public void onSFXVolumeChanged() {
		if (bInitingValues) return;
		UserPref.setSFXVolume(sldSFXVolume.value);
		SoundManager.play("beep");
	}

	public void onTipToggled() {
		if (bInitingValues) return;
		UserPref.setTipOn(tglTip.isOn);
	}

	public void doContact() {
		// Callers with no argument get the general subject, key S_CONTACT_SUBJECT_0.
		doContact(0);
	}

	// write to the developers; the subject tells the kind of problem (1: account connected with another device)
	public void doContact(int type) {
		SoundManager.play("beep");
		string subject = MyUtils.getString("S_CONTACT_SUBJECT_" + type);
		string body = "uid: " + UserPref.getUserId() + "\ndevice: " + UserPref.getDeviceId()
			+ "\nplatform: " + GameManager.getPlatform() + "\nversion: " + MyUtils.getCurrVersion() + "\n\n";
		// EscapeDataString turns spaces into %20 and newlines into %0A, so the subject and the
		// multi-line body fit in the mailto query.
		string url = "mailto:" + CONTACT_EMAIL + "?subject=" + System.Uri.EscapeDataString(subject)
			+ "&body=" + System.Uri.EscapeDataString(body);
		MyUtils.openURL(url);
	}
}
