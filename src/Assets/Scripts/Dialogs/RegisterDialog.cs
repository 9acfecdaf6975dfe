/*
 * Registers a new account from the four input fields. Showing the dialog clears the fields and
 * focuses the id field. Tab moves the focus on and Return submits. doRegister checks the id,
 * password and email in that order and stops at the first one that fails. It then sends the
 * account to ConnManager and waits. On success it stores the account in UserPref, refreshes the
 * main scene's user panel, hides and alerts; on failure it alerts with the response code.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Register Dialog, creates a new account on the game's server and connects this device with it
/// </summary>
public class RegisterDialog : MyDialog {

	// input areas
	public GameObject idField;
	public GameObject pwdField;
	public GameObject pwd2Field;
	public GameObject emailField;
	public InputField idInputer;
	public InputField pwdInputer;
	public InputField pwd2Inputer;
	public InputField emailInputer;
	public GameObject btnSubmit;
	public GameObject lblErrorMsg;

	private InputField focusedInputer = null;

	protected override void Update() {
		base.Update();
		if (Input.GetKeyUp(KeyCode.Tab)) {
			switchFocus();
		} else if (Input.GetKeyUp(KeyCode.Return)) {
			doRegister();
		}
	}

	// ------------------ move the focus to the next inputer
	public void switchFocus() {
		InputField[] inputers = { idInputer, pwdInputer, pwd2Inputer, emailInputer };
		// IndexOf gives -1 when nothing here is focused, so the next index is (-1 + 1) % 4 = 0,
		// the id field; from the email field, index 3 wraps back to 0.
		int idx = System.Array.IndexOf(inputers, focusedInputer);
		focusedInputer = inputers[(idx + 1) % inputers.Length];
		if (focusedInputer != null) {
			EventSystem.current.SetSelectedGameObject(focusedInputer.gameObject);
		}
	}

	public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
		if (base.show(mode, bPlaySoundEffect)) {
			idInputer.text = string.Empty;
			pwdInputer.text = string.Empty;
			pwd2Inputer.text = string.Empty;
			emailInputer.text = string.Empty;
			lblErrorMsg.SetActive(false);

			// Clearing the focus first makes the following switchFocus always land on the id
			// field.
			focusedInputer = null;
			switchFocus();
			return true;
		}
		return false;
	}

	// -------------- Initializing strings -----------------
	protected override void initText() {
		MyUtils.changeText(lblTitle, MyUtils.getString("S_REGISTER_DLG_TITLE"));
		MyUtils.changeText(idField, MyUtils.getString("S_PLAYER_ID"));
		MyUtils.changeText(pwdField, MyUtils.getString("S_PLAYER_PWD"));
		MyUtils.changeText(pwd2Field, MyUtils.getString("S_PLAYER_PWD_CONFIRM"));
		MyUtils.changeText(emailField, MyUtils.getString("S_ACCOUNT_EMAIL"));
		MyUtils.changeText(btnSubmit.transform.Find("Text"), MyUtils.getString("S_REGISTER"));
	}

	public void doRegister() {
		// The || stops at the first failing check, so only that check's message is shown.
		if (!checkUserId() || !checkPassword() || !checkEmail()) {
			SoundManager.playError();
			return;
		}

		// The id is lowercased before the token is made and stored, so "Alice" and "alice" give
		// the same account; the password goes in as typed.
		string userId = idInputer.text.ToLower();
		string token = GameManager.generatePlayerToken(userId, pwdInputer.text);
		string email = emailInputer.text;
		string deviceId = UserPref.getDeviceId();
		// The loading animation and the mask stay up until the server's callback hides them.
		scene.showLoadingAnim(2f, true);
		scene.showAlertMask();
		Singleton<ConnManager>.Instance.registerUser(userId, token, email, deviceId, GameManager.getPlatform(), MyUtils.getNow(), (result, respCode, data) => {
			scene.hideLoadingAnim();
			scene.hideAlertMask();
			if (result) {
				// The account, token and email are saved only after the server accepts them.
				UserPref.setConnectedAccount(userId);
				UserPref.setUserId(userId);
				UserPref.setToken(token);
				UserPref.setEmail(email);
				if (MainScene.instance != null) {
					MainScene.instance.updateUserPanel();
				}
				hide(AnimationMode.Unknown, true);
				// The success alert comes half a second after the hide begins.
				MyUtils.delayProcess(0.5f, () => {
					scene.alert("S_ALERT_REGISTER_SUCCESS");
				});
			} else {
				// Response code 301 has its own message; any other failure uses the general one,
				// with the code passed in as a format parameter.
				string key = (respCode == 301) ? "S_ALERT_REGISTER_FAILED_301" : "S_ALERT_REGISTER_FAILED";
				scene.alert(MyUtils.getString(key, respCode));
				SoundManager.playError();
			}
		});
	}

	// -------------- check id must be an alphanumeric --------------
	private bool checkUserId() {
		string id = idInputer.text;
		// The id must be 4 to 20 characters, all ASCII letters or digits.
		if (StringUtils.checkStringLength(id, 4, 20) && StringUtils.isAlphaNumber(id)) {
			return true;
		}
		showErrorMessage("S_ID_FORMAT_INVALID");
		return false;
	}

	private bool checkPassword() {
		string pwd = pwdInputer.text;
		if (!StringUtils.checkStringLength(pwd, 4, 20)) {
			showErrorMessage("S_PASSWORD_FORMAT_INVALID");
			return false;
		}
		// The two passwords are compared exactly, case included.
		if (pwd != pwd2Inputer.text) {
			showErrorMessage("S_PASSWORD_NOT_MATCHED");
			return false;
		}
		return true;
	}

	// the email is optional, used when the password is forgotten
	private bool checkEmail() {
		string email = emailInputer.text;
		// An empty email passes; one that was typed must match the address pattern.
		if (string.IsNullOrEmpty(email) || StringUtils.isValidEmail(email)) {
			return true;
		}
		showErrorMessage("S_EMAIL_FORMAT_INVALID");
		return false;
	}

	private void showErrorMessage(string key) {
		MyUtils.changeText(lblErrorMsg, MyUtils.getString(key));
		lblErrorMsg.SetActive(true);
	}

	public void doLogin() {
		hide(AnimationMode.Unknown, true);
		if (MainScene.instance != null) {
			MainScene.instance.showLoginDialog();
		}
	}
}
