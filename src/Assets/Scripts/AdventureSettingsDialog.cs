/*
 * Lets the player turn six battle display options on and off, each a Toggle backed by a UserPref
 * value. initText puts localized captions on the title and on each toggle's child Label. show
 * loads the stored values into the toggles. Any later change writes all six values back at once.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 冒險設定: which flying texts and effects the battles show
/// </summary>
public class AdventureSettingsDialog : MyDialog {
	public Toggle tglDamageText;
	public Toggle tglRestoreHpText;
	public Toggle tglRestoreMpText;
	public Toggle tglOtherFlyingText;
	public Toggle tglHurtEffect;
	public Toggle tglMiniMap;

	/// <summary>
	/// Set while show writes the stored values into the toggles, so that onToggleChanged can tell
	/// those assignments apart from the player's own clicks.
	/// </summary>
	private bool bInitingValues;

	protected override void initText() {
		MyUtils.changeText(lblTitle, MyUtils.getString("S_ADVENTURE_SETTINGS"));
		setLabel(tglDamageText, "S_SHOW_DAMAGE_TEXT");
		setLabel(tglRestoreHpText, "S_SHOW_RESTORE_HP_TEXT");
		setLabel(tglRestoreMpText, "S_SHOW_RESTORE_MP_TEXT");
		setLabel(tglOtherFlyingText, "S_SHOW_OTHER_FLYING_TEXT");
		setLabel(tglHurtEffect, "S_SHOW_HURT_EFFECT");
		setLabel(tglMiniMap, "S_SHOW_MINIMAP");
	}

	private void setLabel(Toggle tgl, string key) {
		// The caption text sits in a child object named exactly "Label" under each toggle.
		MyUtils.changeText(tgl.transform.Find("Label"), MyUtils.getString(key));
	}

	public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
		if (base.show(mode, bPlaySoundEffect)) {
			// Setting isOn raises a Toggle's onValueChanged event when the value actually changes.
			// The flag makes any onToggleChanged call caused by this loading return early, so no
			// click sound plays and no preferences are written back mid-load.
			bInitingValues = true;
			tglDamageText.isOn = UserPref.getShowDamageText();
			tglRestoreHpText.isOn = UserPref.getShowRestoreHpText();
			tglRestoreMpText.isOn = UserPref.getShowRestoreMpText();
			tglOtherFlyingText.isOn = UserPref.getShowOtherFlyingText();
			tglHurtEffect.isOn = UserPref.getShowHurtEffect();
			tglMiniMap.isOn = UserPref.getShowMiniMap();
			bInitingValues = false;
			return true;
		}
		return false;
	}

	// any toggle changed: keep them all
	public void onToggleChanged() {
		// All six values are written, not just the one that changed, so a single handler can serve
		// every toggle.
		if (bInitingValues) return;
		SoundManager.playClickButton();
		UserPref.setShowDamageText(tglDamageText.isOn);
		UserPref.setShowRestoreHpText(tglRestoreHpText.isOn);
		UserPref.setShowRestoreMpText(tglRestoreMpText.isOn);
		UserPref.setShowOtherFlyingText(tglOtherFlyingText.isOn);
		UserPref.setShowHurtEffect(tglHurtEffect.isOn);
		UserPref.setShowMiniMap(tglMiniMap.isOn);
	}
}
