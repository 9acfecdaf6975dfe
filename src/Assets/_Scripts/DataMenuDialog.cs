/*
 * Offers save and load actions for game data, both locally and through the GameManager's server
 * calls, plus a full data reset. initText fills the title and the five button labels from
 * localized strings. Saving is refused while there is no GameData or the game is new, and clearing
 * runs only after the player confirms.
 */
using UnityEngine;
using UnityEngine.UI;

public class DataMenuDialog : MyDialog
{
    public Button btnSaveNow;
    public Button btnLoad;
    public Button btnSaveToServer;
    public Button btnLoadFromServer;
    public Button btnClearData;

    public DataMenuDialog()
    {
    }

    protected override void Awake() {
        base.Awake();
    }

    protected override void initText() {
        string text = MyUtils.getString("S_MAIN_MENU_DATA");
        MyUtils.changeText(lblTitle, text);

        // Clear
        text = MyUtils.getString("S_MAIN_MENU_CLEAR_DATA");
        GameObject textObj = btnClearData.transform.Find("Text").gameObject;
        MyUtils.changeText(textObj, text);

        // SAVE NOW
        text = MyUtils.getString("S_MAIN_MENU_DATA_SAVE_NOW");
        textObj = btnSaveNow.transform.Find("Text").gameObject;
        MyUtils.changeText(textObj, text);

        // LOAD
        text = MyUtils.getString("S_MAIN_MENU_DATA_LOAD");
        textObj = btnLoad.transform.Find("Text").gameObject;
        MyUtils.changeText(textObj, text);

        // SAVE TO SERVER
        text = MyUtils.getString("S_MAIN_MENU_DATA_SAVE_TO_SERVER");
        textObj = btnSaveToServer.transform.Find("Text").gameObject;
        MyUtils.changeText(textObj, text);

        // LOAD FROM SERVER
        text = MyUtils.getString("S_MAIN_MENU_DATA_LOAD_FROM_SERVER");
        textObj = btnLoadFromServer.transform.Find("Text").gameObject;
        MyUtils.changeText(textObj, text);
    }

    public void doSaveNow() {
        // No GameData, or a game still flagged as new, counts as having no record, so saving is
        // refused with an alert and an error sound.
        if (GameData.instance == null || (GameData.instance != null && GameData.instance.bNewGame)) {
            scene.alert("S_ALERT_NO_RECORD_YET");
            SoundManager.playError();
            return;
        }
        
        if (GameData.save()) {
            // Show loading
            scene.showSavingMask();
            MyUtils.delayProcess(0.2f, delegate {
                scene.hideMask();
                scene.alert("S_ALERT_SAVE_DATA_SUCCESS", null, null, null, true);
                SoundManager.play("okay");
            });
        }
        else {
            SoundManager.playError();
            scene.alert("S_ALERT_SAVE_DATA_FAILED", null, null, null, true);
        }
    }

    public void doLoadFromLocal() {
        if (MainScene.instance != null) {
            MainScene.instance.showRecordDialog();
        }
    }

    public void doSaveToServer() {
        Singleton<GameManager>.Instance.saveToServer();
    }

    public void doLoadFromServer() {
        Singleton<GameManager>.Instance.loadFromServer();
    }

    public void doClearData() {
        // The reset runs only through the confirm callback.
        scene.confirm("S_CONFIRM_RESET_GAME", confirmedClearData);
    }
    
    public void confirmedClearData() {
        // Stored data is cleared first, then the in-memory GameData and TempData are reset. After
        // that the dialog closes and, if present, the main scene redraws from the reset data.
        GameData.clearSavedData();
        GameData.reset();
        TempData.reset();
        hide();
        SoundManager.play("reset");
        
        if (MainScene.instance != null) {
            MainScene.instance.updateDisplay();
        }
    }
}
