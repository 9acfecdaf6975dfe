/*
 * A static front over Unity PlayerPrefs, with one fixed key and a get/set pair for each setting.
 * Booleans are stored as 1 or 0, and each getter gives its own default when the key is missing.
 * Setters write only to PlayerPrefs' pending store; savePeference flushes it, and setLanguageCode
 * also saves at once and reloads the locale. Dialog positions use keys built from the dialog name
 * instead of a constant. The class inherits Singleton<UserPref>, but every member shown is static.
 */
using UnityEngine;
using System;

public class UserPref : Singleton<UserPref> {

	/// <summary>
	/// These strings are the stored key names. Renaming one leaves values saved under the old name
	/// unread.
	/// </summary>
	private const string PREF_DEVELOPER_MODE							= "DEVELOPER_MODE";
	private const string PREF_DEVICE_ID									= "DEVICE_ID";
	private const string PREF_CONNECTED_ACCOUNT							= "CONNECTED_ACCOUNT";
	private const string PREF_LANGUAGE_CODE								= "LANGUAGE_CODE";
	private const string PREF_BGM_MAIN_INDEX							= "BGM_MAIN_INDEX";
	private const string PREF_BGM_VOLUME								= "BGM_VOLUME";
	private const string PREF_SFX_VOLUME								= "SFX_VOLUME";
	private const string PREF_SHOW_TIP									= "SHOW_TIP";
	private const string PREF_UID										= "UID";
	private const string PREF_TOKEN										= "TOKEN";
	private const string PREF_EMAIL										= "EMAIL";
	private const string PREF_LAST_SAVE_DATA_TIME						= "LAST_SAVE_DATA_TIME";
	private const string PREF_LAST_LOAD_DATA_TIME						= "LAST_LOAD_DATA_TIME";
	private const string PREF_JOYSTICK_MODE								= "JOYSTICK_MODE";
	private const string PREF_MINIMAP_MODE								= "MINIMAP_MODE";
	private const string PREF_MONSTER_LIST_SORTING_MODE					= "MONSTER_LIST_SORTING_MODE";
	private const string PREF_ITEM_LIST_SORTING_MODE					= "ITEM_LIST_SORTING_MODE";
	private const string PREF_DISPLAY_STASH_EQUIPMENTS					= "DISPLAY_STASH_EQUIPMENTS";
	private const string PREF_RESOLUTION_VALUE 							= "RESOLUTION_VALUE";
	private const string PREF_FULLSCREEN								= "FULLSCREEN";
	private const string PREF_UI_OFFSET_Y								= "UI_OFFSET_Y";

	private const string PREF_CHALLENGE_HERO_LEVEL						= "CHALLENGE_HERO_LEVEL";

	private const string PREF_AUTO_HAULING								= "AUTO_HAULING";

	private const string PREF_RECOMMENDABLE								= "RECOMMENDABLE";
	private const string PREF_SOLICITABLE								= "SOLICITABLE";

	private const string PREF_CAMERA_FOLLOW								= "CAMERA_FOLLOW";

	private const string PREF_SHOW_DAMAGE_TEXT							= "SHOW_DAMAGE_TEXT";
	private const string PREF_SHOW_RESTORE_HP_TEXT						= "SHOW_RESTORE_HP_TEXT";
	private const string PREF_SHOW_RESTORE_MP_TEXT						= "SHOW_RESTORE_MP_TEXT";
	private const string PREF_SHOW_HURT_EFFECT							= "SHOW_HURT_EFFECT";
	private const string PREF_SHOW_OTHER_FLYING_TEXT					= "SHOW_OTHER_FLYING_TEXT";
	private const string PREF_SHOW_MINI_MAP								= "SHOW_MINI_MAP";

    public static void savePeference() {
		// This writes pending PlayerPrefs changes to disk.
		PlayerPrefs.Save ();
	}

	public static void reset() {
		Debug.Log ("clear all preferneces!");
		// This removes every key, including account fields and the per-dialog position keys.
		PlayerPrefs.DeleteAll ();
	}

	public static void setDeveloperMode(bool val) {
		PlayerPrefs.SetInt (PREF_DEVELOPER_MODE, val ? 1 : 0);
	}

	public static bool getDeveloperMode() {
		int val = PlayerPrefs.GetInt (PREF_DEVELOPER_MODE, 0);
		// Only an exact 1 counts as true, and any other stored int reads as false.
		return (val == 1);
	}

	public static void setDeviceId(string val) {
		PlayerPrefs.SetString (PREF_DEVICE_ID, val);
	}

	public static string getDeviceId() {
		// An empty string becomes null, so callers only need to check for null.
		string val = PlayerPrefs.GetString (PREF_DEVICE_ID, null);
		if (string.IsNullOrEmpty (val)) {
			return null;
		} else {
			return val;
		}
	}

    public static void setConnectedAccount(string val)
    {
        PlayerPrefs.SetString(PREF_CONNECTED_ACCOUNT, val);
    }

    public static string getConnectedAccount()
    {
        // Unlike the id and token getters, this does not turn an empty stored string into null.
        return PlayerPrefs.GetString(PREF_CONNECTED_ACCOUNT, null);
    }

	public static string getLanguageCode() {
		return PlayerPrefs.GetString (PREF_LANGUAGE_CODE, null);
	}

	public static void setLanguageCode(string langCode, bool bForce=false) {
		string oldLangCode = getLanguageCode ();
		// string.CompareTo(null) is positive, so the first setting always saves. A null langCode
		// gets past this only with bForce, because short-circuiting skips CompareTo.
		if (bForce || langCode.CompareTo (oldLangCode) != 0) {
			PlayerPrefs.SetString (PREF_LANGUAGE_CODE, langCode);
			// The value is saved before initLocale, so initLocale reads back the new code.
			PlayerPrefs.Save ();
			initLocale ();
		} else {
			MyUtils.log ("same language, no need to change...");
		}
	}

	public static bool initLocale() {
		// This may pass null to MyUtils.initLocale when no language was ever stored.
		string langCode = getLanguageCode ();
		MyUtils.initLocale (langCode);
		return true;
	}

	public static int getBGMMainIndex() {
		// The main BGM index defaults to 1 when nothing is stored.
		return PlayerPrefs.GetInt (PREF_BGM_MAIN_INDEX, 1);
	}

	public static void setBGMMainIndex(int val) {
		PlayerPrefs.SetInt (PREF_BGM_MAIN_INDEX, val);
	}

	public static float getSFXVolume() {
		// Both volumes default to 0.5, and the setters store the value as given, without clamping.
		return PlayerPrefs.GetFloat (PREF_SFX_VOLUME, 0.5f);
	}

	public static void setSFXVolume(float val) {
		PlayerPrefs.SetFloat (PREF_SFX_VOLUME, val);
	}

	public static float getBGMVolume() {
		return PlayerPrefs.GetFloat (PREF_BGM_VOLUME, 0.5f);
	}

	public static void setBGMVolume(float val) {
		PlayerPrefs.SetFloat (PREF_BGM_VOLUME, val);
	}

	public static bool isTipOn() {
		// Tips are on by default.
		int val = PlayerPrefs.GetInt (PREF_SHOW_TIP, 1);
		return (val == 1);
	}

	public static void setTipOn(bool val) {
		PlayerPrefs.SetInt (PREF_SHOW_TIP, val ? 1 : 0);
	}

	public static void setUserId(string val) {
		PlayerPrefs.SetString (PREF_UID, val);
	}

	public static string getUserId() {
		// An empty or missing uid comes back as null, like the device id.
		string val = PlayerPrefs.GetString (PREF_UID, null);
		if (string.IsNullOrEmpty (val)) {
			return null;
		} else {
			return val;
		}
	}

	public static void setToken(string val) {
		PlayerPrefs.SetString (PREF_TOKEN, val);
	}

	public static string getToken() {
		// The token follows the same empty-to-null rule.
		string val = PlayerPrefs.GetString (PREF_TOKEN, null);
		if (string.IsNullOrEmpty (val)) {
			return null;
		} else {
			return val;
		}
	}

	public static void setEmail(string val) {
		PlayerPrefs.SetString (PREF_EMAIL, val);
	}

	public static string getEmail() {
		// The email follows the same empty-to-null rule.
		string val = PlayerPrefs.GetString (PREF_EMAIL, null);
		if (string.IsNullOrEmpty (val)) {
			return null;
		} else {
			return val;
		}
	}

	public static void updateLastSaveDataTime() {
		// This stores the string from MyUtils.getNow, and the getter parses it with
		// MyUtils.parseTimestamp, so both formats must match.
		PlayerPrefs.SetString (PREF_LAST_SAVE_DATA_TIME, MyUtils.getNow());
	}

	public static void resetLastSaveDataTime() {
		// This writes a fixed past timestamp instead of clearing the key.
		PlayerPrefs.SetString (PREF_LAST_SAVE_DATA_TIME, "2017-09-17 00:00:00");
	}

	public static DateTime getLastSaveDataTime() {
		string timestampValue = PlayerPrefs.GetString (PREF_LAST_SAVE_DATA_TIME, null);
		if (!string.IsNullOrEmpty (timestampValue)) {
			return MyUtils.parseTimestamp (timestampValue);
		} else {
			// The fallback for a missing key is a different fixed timestamp from the one
			// resetLastSaveDataTime writes.
			return MyUtils.parseTimestamp ("2017-10-01 00:00:00");
		}
	}

	public static void updateLastLoadDataTime() {
		PlayerPrefs.SetString (PREF_LAST_LOAD_DATA_TIME, MyUtils.getNow());
	}

	public static void resetLastLoadDataTime() {
		PlayerPrefs.SetString (PREF_LAST_LOAD_DATA_TIME, "2017-09-17 00:00:00");
	}

	public static DateTime getLastLoadDataTime() {
		string timestampValue = PlayerPrefs.GetString (PREF_LAST_LOAD_DATA_TIME, null);
		if (!string.IsNullOrEmpty (timestampValue)) {
			return MyUtils.parseTimestamp (timestampValue);
		} else {
			// For load time, the missing-key fallback and resetLastLoadDataTime use the same fixed
			// timestamp.
			return MyUtils.parseTimestamp ("2017-09-17 00:00:00");
		}
	}

	public static void setJoystickMode(int mode) {
		PlayerPrefs.SetInt (PREF_JOYSTICK_MODE, mode);
	}

	public static int getJoystickMode() {
		// The mode is a raw int defaulting to 0, and it is not interpreted here.
		return PlayerPrefs.GetInt (PREF_JOYSTICK_MODE, 0);
	}

	public static void setMinimapMode(bool bVisible) {
		PlayerPrefs.SetInt (PREF_MINIMAP_MODE, bVisible ? 1 : 0);
	}

	public static Boolean getMinimapMode() {
		// The minimap mode defaults to off, while getShowMiniMap uses its own key and defaults to
		// on.
		int val = PlayerPrefs.GetInt (PREF_MINIMAP_MODE, 0);
		return (val == 1);
	}

	public static void setMonsterListSortingMode(int mode) {
		PlayerPrefs.SetInt (PREF_MONSTER_LIST_SORTING_MODE, mode);
	}

	public static int getMonsterListSortingMode() {
		// Both sorting modes are raw ints defaulting to 0.
		return PlayerPrefs.GetInt (PREF_MONSTER_LIST_SORTING_MODE, 0);
	}

	public static void setItemListSortingMode(int mode) {
		PlayerPrefs.SetInt (PREF_ITEM_LIST_SORTING_MODE, mode);
	}

	public static int getItemListSortingMode() {
		return PlayerPrefs.GetInt (PREF_ITEM_LIST_SORTING_MODE, 0);
	}

	public static void setShowDamageText(bool value) {
		PlayerPrefs.SetInt (PREF_SHOW_DAMAGE_TEXT, value ? 1 : 0);
	}

	public static Boolean getShowDamageText() {
		// This and the other text and effect toggles below default to on when unset.
		int val = PlayerPrefs.GetInt (PREF_SHOW_DAMAGE_TEXT, 1);
		return (val == 1);
	}

	public static void setShowRestoreHpText(bool value) {
		PlayerPrefs.SetInt (PREF_SHOW_RESTORE_HP_TEXT, value ? 1 : 0);
	}

	public static Boolean getShowRestoreHpText() {
		int val = PlayerPrefs.GetInt (PREF_SHOW_RESTORE_HP_TEXT, 1);
		return (val == 1);
	}

	public static void setShowRestoreMpText(bool value) {
		PlayerPrefs.SetInt (PREF_SHOW_RESTORE_MP_TEXT, value ? 1 : 0);
	}

	public static Boolean getShowRestoreMpText() {
		int val = PlayerPrefs.GetInt (PREF_SHOW_RESTORE_MP_TEXT, 1);
		return (val == 1);
	}

	public static void setShowHurtEffect(bool value) {
		PlayerPrefs.SetInt (PREF_SHOW_HURT_EFFECT, value ? 1 : 0);
	}

	public static Boolean getShowHurtEffect() {
		int val = PlayerPrefs.GetInt (PREF_SHOW_HURT_EFFECT, 1);
		return (val == 1);
	}

	public static void setShowOtherFlyingText(bool value) {
		PlayerPrefs.SetInt (PREF_SHOW_OTHER_FLYING_TEXT, value ? 1 : 0);
	}

	public static Boolean getShowOtherFlyingText() {
		int val = PlayerPrefs.GetInt (PREF_SHOW_OTHER_FLYING_TEXT, 1);
		return (val == 1);
	}

	public static void setShowMiniMap(bool value) {
		PlayerPrefs.SetInt (PREF_SHOW_MINI_MAP, value ? 1 : 0);
	}

	public static Boolean getShowMiniMap() {
		int val = PlayerPrefs.GetInt (PREF_SHOW_MINI_MAP, 1);
		return (val == 1);
	}

	public static void setAutoHauling(bool value) {
		PlayerPrefs.SetInt (PREF_AUTO_HAULING, value ? 1 : 0);
	}

	public static Boolean getAutoHauling() {
		// Auto hauling, recommendable, solicitable and camera follow all default to on.
		int val = PlayerPrefs.GetInt (PREF_AUTO_HAULING, 1);
		return (val == 1);
	}

	public static void setRecommendable(bool value) {
		PlayerPrefs.SetInt (PREF_RECOMMENDABLE, value ? 1 : 0);
	}

	public static Boolean getRecommendable() {
		int val = PlayerPrefs.GetInt (PREF_RECOMMENDABLE, 1);
		return (val == 1);
	}

	public static void setSolicitable(bool value) {
		PlayerPrefs.SetInt (PREF_SOLICITABLE, value ? 1 : 0);
	}

	public static Boolean getSolicitable() {
		int val = PlayerPrefs.GetInt (PREF_SOLICITABLE, 1);
		return (val == 1);
	}

	public static void setCameraFollow(bool value) {
		PlayerPrefs.SetInt (PREF_CAMERA_FOLLOW, value ? 1 : 0);
	}

	public static Boolean getCameraFollow() {
		int val = PlayerPrefs.GetInt (PREF_CAMERA_FOLLOW, 1);
		return (val == 1);
	}

	public static void setDisplayStashEquipments(bool value) {
		PlayerPrefs.SetInt (PREF_DISPLAY_STASH_EQUIPMENTS, value ? 1 : 0);
	}

	public static Boolean getDisplayStashEquipments() {
		// Showing stash equipment defaults to on.
		int val = PlayerPrefs.GetInt (PREF_DISPLAY_STASH_EQUIPMENTS, 1);
		return (val == 1);
	}

	public static void setResolutionValue(Const.ResolutionValue val) {
		PlayerPrefs.SetInt (PREF_RESOLUTION_VALUE, (int)val);
	}

	public static Const.ResolutionValue getResolutionValue() {
		// The default is raw 1, and any stored int is cast to the enum without checking that it
		// names a member.
		int val = PlayerPrefs.GetInt (PREF_RESOLUTION_VALUE, 1);
		return (Const.ResolutionValue)val;
	}

	public static void setFullscreen(bool value) {
		PlayerPrefs.SetInt (PREF_FULLSCREEN, value ? 1 : 0);
	}

	public static Boolean getFullscreen() {
		// Fullscreen defaults to off.
		int val = PlayerPrefs.GetInt (PREF_FULLSCREEN, 0);
		return (val == 1);
	}

	public static void setUIOffsetY(float value) {
		PlayerPrefs.SetFloat (PREF_UI_OFFSET_Y, value);
	}

	public static float getUIOffsetY() {
		// The UI Y offset defaults to 0.
		return PlayerPrefs.GetFloat (PREF_UI_OFFSET_Y, 0);
	}

	public static void setDialogPosX(string dlgName, float x) {
		// Each dialog gets its own key from its name plus a suffix, so a renamed dialog loses its
		// saved position.
		string key = dlgName + "_pos_x";
		PlayerPrefs.SetFloat (key, x);
	}

	public static void setDialogPosY(string dlgName, float y) {
		string key = dlgName + "_pos_y";
		PlayerPrefs.SetFloat (key, y);
	}

	public static float getDialogPosX(string dlgName) {
		string key = dlgName + "_pos_x";
		// An unsaved position reads as -9999, which callers can test for to tell it from a real
		// coordinate.
		return PlayerPrefs.GetFloat (key, -9999f);
	}

	public static float getDialogPosY(string dlgName) {
		string key = dlgName + "_pos_y";
		return PlayerPrefs.GetFloat (key, -9999f);
	}

	public static void setChallengeHeroLevel(int value) {
		PlayerPrefs.SetInt (PREF_CHALLENGE_HERO_LEVEL, value);
	}

	public static int getChallengeHeroLevel() {
		// The hero level defaults to 30 when none has been stored.
		return PlayerPrefs.GetInt (PREF_CHALLENGE_HERO_LEVEL, 30);
	}
}
