/*
 * Offers two ways out when the player cannot log in: report being connected on another device, or
 * recover a forgotten account or password. initText labels the title and both buttons. Each
 * handler plays a beep, closes this dialog and then opens the matching page on the main scene,
 * doing nothing further when no main scene exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CannotLoginDialog : MyDialog {

    public GameObject btnConnectedError;
    public GameObject btnForget;

    public CannotLoginDialog() {
    } // end CannotLoginDialog

    protected override void initText() {
        string s = MyUtils.getString("S_CANNOT_LOGIN_DLG_TITLE");
        MyUtils.changeText(lblTitle, s);

        // the first button
        s = MyUtils.getString("S_CONNECTED_WITH_OTHER_DEVICE_ERROR");
        Transform txtComp = btnConnectedError.transform.Find("Text");
        MyUtils.changeText(txtComp, s);

        // the second button
        s = MyUtils.getString("S_FORGET_ACCOUNT_OR_PASSWORD");
        txtComp = btnForget.transform.Find("Text");
        MyUtils.changeText(txtComp, s);
    } // end initText

    public void doConnectedError() {
        SoundManager.play("beep");

        hide();
        MainScene mainSc = MainScene.instance;
        if (mainSc != null) {
            // Opens the settings dialog's contact form with 1 as the argument of doContact.
            mainSc.settingDlg.doContact(1);
        } // end if
    } // end doConnectedError

    public void doForget() {
        SoundManager.play("beep");

        hide();
        MainScene mainSc = MainScene.instance;
        if (mainSc != null) {
            mainSc.showInputEmailDialog();
        } // end if
    } // end doForget

} // end CannotLoginDialog
