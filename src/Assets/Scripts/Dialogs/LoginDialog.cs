/*
 * Collects a player ID and password, checks their format locally, and sends a login request with
 * the lower-cased ID, a token derived from ID and password, the device ID and the platform. Any
 * stored user ID and token are cleared first, so a failed or abandoned attempt leaves the player
 * logged out. On success, a device with no connected account must confirm the link. After that,
 * `confirmedConnected` stores the account, ID, token and email, refreshes the main scene's user
 * panel, hides the dialog and shows a success alert. `Update` maps Tab and Return to focus
 * switching and submission, and the register and can't-login buttons hand off to other MainScene
 * dialogs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Login Dialog, allows the user to login or go to registration
/// </summary>
public class LoginDialog : MyDialog {

    // input areas
	public GameObject idField;		// GameObject
	public GameObject pwdField;		// GameObject
	public InputField idInputer;
	public InputField pwdInputer;
	public GameObject btnSubmit;
	public GameObject btnRegister;
	public GameObject btnCantLogin;
	public GameObject lblConnected;
	public GameObject lblErrorMsg;

    /// <summary>
    /// Input field most recently focused by `switchFocus`; null makes the next `switchFocus` pick
    /// the ID field.
    /// </summary>
    private InputField focusedInputer = null;

    // -------------------------------------------------------------------
	public LoginDialog() {
	}

	// Unity methods ------------------------
	protected override void Awake() {
        base.Awake();
	}
	
	protected override void Update() {
		base.Update();
        // Keyboard shortcuts are checked every frame: Tab toggles between the fields and Return
        // submits.
        if(Input.GetKeyUp(KeyCode.Tab)) {
            this.switchFocus();
        }
        else if(Input.GetKeyUp(KeyCode.Return)) {
            this.doLogin();
        }
	}

	// ------------------ switch focus between two inputers
	public void switchFocus() {
        // Moves from the ID field to the password field; any other state, including null or the
        // password field, goes to the ID field.
        if(focusedInputer == idInputer) {
            focusedInputer = pwdInputer;
        }
        else {
            focusedInputer = idInputer;
        }
        if(focusedInputer != null) {
            // Moves the UI selection so typed input goes into the chosen field.
            EventSystem.current.SetSelectedGameObject(focusedInputer.gameObject);
        }
	}

	public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
		if(base.show(mode, bPlaySoundEffect)) {
			// Fields are cleared on each show, so earlier credentials are not left in place.
			this.idInputer.text = string.Empty;
			this.pwdInputer.text = string.Empty;
			this.lblErrorMsg.SetActive(false);
			
			// Resetting to null before `switchFocus` makes the ID field receive focus first.
			this.focusedInputer = null;
			this.switchFocus();

            string connectedAccount = UserPref.getConnectedAccount();
            // A device with no connected account is offered registration; otherwise the register
            // button is replaced by a notice that the device already has an account.
            if(string.IsNullOrEmpty(connectedAccount)) {
                this.btnRegister.SetActive(true);
                this.lblConnected.SetActive(false);
            }
            else {
                string text = MyUtils.getString("S_DEVICE_HAS_REGISTER_ACCOUNT");
                MyUtils.changeText(this.lblConnected, text);
                this.btnRegister.SetActive(false);
                this.lblConnected.SetActive(true);
            }
			
			return true;
		}
		return false;
	}

	// -------------- Initializing strings -----------------
	protected override void initText() {
		string text = MyUtils.getString("S_LOGIN_DLG_TITLE");
		MyUtils.changeText(this.lblTitle, text);

		text = MyUtils.getString("S_PLAYER_ID");
		MyUtils.changeText(this.idField, text);

		text = MyUtils.getString("S_PLAYER_PWD");
		MyUtils.changeText(this.pwdField, text);

		text = MyUtils.getString("S_LOGIN");
		Transform textTransform = this.btnSubmit.transform.Find("Text");
		MyUtils.changeText(textTransform, text);

        text = MyUtils.getString("S_REGISTER_NEW_USER");
        textTransform = this.btnRegister.transform.Find("Text");
        MyUtils.changeText(textTransform, text);

		text = MyUtils.getString("S_CANONOT_LOGIN");
		textTransform = this.btnCantLogin.transform.Find("Text");
		MyUtils.changeText(textTransform, text);
	}
	
	public void doLogin() {
        // remove old login data
        UserPref.setUserId(null);
        UserPref.setToken(null);
        if(MainScene.instance != null) {
            MainScene.instance.updateUserPanel();
        }

		hideErrorMessage();
		// The ID check runs first and its failure skips the password check, so only one alert
		// appears.
		if(checkUserId()) {
            if(checkPassword()) {
                // The ID is lower-cased before building both the token and the request, so "Abc"
                // and "abc" send identical data.
                string userId = idInputer.text.ToLower();
                string password = pwdInputer.text;
                scene.showLoadingAnim(2f, true);
                scene.showAlertMask();
                string date = MyUtils.getNow();
                // Only the derived token is sent and later stored; the raw password is not kept.
                string token = GameManager.generatePlayerToken(userId, password);
                string didToken = UserPref.getDeviceId();
                Const.Platform pt = GameManager.getPlatform();
                Singleton<ConnManager>.Instance.loginUser(userId, token, didToken, pt, (result, respCode, data) => {
                    scene.hideLoadingAnim();
                    scene.hideAlertMask();
                    if(result) {
                        // The email comes from the response data and is null when no data is
                        // returned.
                        string email = (data != null) ? data["email"].AsString : null;
                        string connectedAccount = UserPref.getConnectedAccount();
                        // The first login on a device without a connected account waits for the
                        // player's confirmation. If that confirmation never comes, nothing is
                        // stored and the player stays logged out.
                        if(string.IsNullOrEmpty(connectedAccount)) {
                            // need user to confirm that the device is connected with this account
                            scene.confirm("S_CONFIRM_CONNECT_WITH_ACCOUNT", () => {
                                this.confirmedConnected(userId, token, email);
                            });
                        }
                        else {
                            this.confirmedConnected(userId, token, email);
                        }
                    }
                    else {
                        string text = null;
                        // Codes 302 and 305 have dedicated messages; any other code is inserted
                        // into the generic failure message.
                        if(respCode == 302) {
                            text = MyUtils.getString("S_ALERT_LOGIN_FAILED_302");
                        }
                        else if(respCode == 305) {
                            text = MyUtils.getString("S_ALERT_LOGIN_FAILED_305");
                        }
                        else {
                            text = MyUtils.getString("S_ALERT_LOGIN_FAILED", respCode);
                        }
                        scene.alert(text);
                        SoundManager.playError();
                    }
                });
            }
            else {
                SoundManager.playError();
            }
        }
        else {
            SoundManager.playError();
        }
	}

    public void doRegister() {
        // The dialog is hidden first; the register dialog opens only when a MainScene exists.
        this.hide(AnimationMode.Unknown, true);
        if(MainScene.instance != null) {
            MainScene.instance.showRegisterDialog();
        }
    }

    private void confirmedConnected(string userId, string token, string email) {
        // The stored connected account is what `show` checks when deciding to hide the register
        // button.
        UserPref.setConnectedAccount(userId);
        UserPref.setUserId(userId);
        UserPref.setToken(token);
        UserPref.setEmail(email);
        if(MainScene.instance != null) {
            MainScene.instance.updateUserPanel();
        }
        this.hide(AnimationMode.Unknown, true);
        // The success alert appears half a second after the hide starts.
        MyUtils.delayProcess(0.5f, () => {
            string showText = MyUtils.getString("S_ALERT_LOGIN_SUCCESS") + "\n\n" + MyUtils.getString("S_DEVICE_CONNECTED");
            scene.alert(showText);
        });
    }

	// -------------- check id must be an alphanumeric --------------
    private bool checkUserId() {
        bool bChecked = false;
        InputField idInputer = this.idInputer;
        string id = idInputer.text;
        // The ID must be 4 to 20 characters and alphanumeric; both failures show the same format
        // alert.
        if(StringUtils.checkStringLength(id, 4, 20)) {
            if(StringUtils.isAlphaNumber(id)) {
                bChecked = true;
            }
            else {
                this.showErrorMessage("S_ID_FORMAT_INVALID");
            }
        }
        else {
            this.showErrorMessage("S_ID_FORMAT_INVALID");
        }
        return bChecked;
    }

    private bool checkPassword() {
        bool bChecked = false;
        InputField pwdInputer = this.pwdInputer;
        string pwd = pwdInputer.text;
        // The password is only length-checked (4 to 20 characters); any characters are accepted.
        if(StringUtils.checkStringLength(pwd, 4, 20)) {
            this.hideErrorMessage();
            bChecked = true;
        }
        else {
            this.showErrorMessage("S_PASSWORD_FORMAT_INVALID");
        }
        return bChecked;
    }

	private void showErrorMessage(string key) {
		// Errors are shown as a scene alert using the string key.
		this.scene.alert(key);
	}
	private void hideErrorMessage() {
		this.lblErrorMsg.SetActive(false);
	}

	public void doCannotLogin() {
		// Plays a beep, hides this dialog and opens the can't-login dialog when a MainScene
		// exists.
		SoundManager.play("beep", 0f, false);
		this.hide(AnimationMode.Unknown, true);
		if(MainScene.instance != null) {
            MainScene.instance.showCannotLoginDialog();
        }
	}
}
