/*
 * Shows a title, a message and an input field. Okay plays a click and hands the dialog to
 * didOkayCB, which reads the text and decides whether to hide; cancel or ESC hides first and then
 * calls didCancelCB.
 */
using UnityEngine;
using UnityEngine.UI;

// a dialog with a title, a message and one text input; okay hands the dialog to didOkayCB
public class MyInputDialog : MyDialog {
	public delegate void DidOkayDelegate(MyInputDialog dlg);
	public delegate void DidCancelDelegate(MyInputDialog dlg);

	public DidOkayDelegate didOkayCB;
	public DidCancelDelegate didCancelCB;

	public Text lblMessage;
	public InputField inputField;
	public Text lblPlaceholder;
	public Button btnOkay;
	public Button btnCancel;

	protected override void Awake() {
		base.Awake();
		if (btnOkay != null) {
			btnOkay.onClick.AddListener(doOkay);
		}
		if (btnCancel != null) {
			btnCancel.onClick.AddListener(doCancel);
		}
	}

	public bool show(string title, string message, DidOkayDelegate okCB, DidCancelDelegate cancelCB = null) {
		if (lblTitle != null) {
			// The title and message are string keys looked up through MyUtils.getString; a null
			// message leaves the label empty.
			MyUtils.changeText(lblTitle, MyUtils.getString(title));
		}
		if (lblMessage != null) {
			lblMessage.text = message != null ? MyUtils.getString(message) : string.Empty;
		}
		didOkayCB = okCB;
		didCancelCB = cancelCB;
		// The field is cleared before showing, so text from the last use doesn't remain.
		clearInputtedText();
		return show(AnimationMode.Slide, true);
	}

	public string getInputtedText() {
		// Never null: a missing field or text gives an empty string.
		return inputField != null && inputField.text != null ? inputField.text : string.Empty;
	}

	public void setInputtedText(string txt) {
		if (inputField != null) {
			inputField.text = txt;
		}
	}

	public void clearInputtedText() {
		setInputtedText(string.Empty);
	}

	public void setPlaceholderText(string txt) {
		if (lblPlaceholder != null) {
			lblPlaceholder.text = txt;
		}
	}

	// the callback decides whether to hide the dialog
	public void doOkay() {
		SoundManager.playClickButton();
		if (didOkayCB != null) {
			didOkayCB(this);
		} else {
			hide();
		}
	}

	public void doCancel() {
		// The cancel callback runs only when the hide goes through.
		if (hide() && didCancelCB != null) {
			didCancelCB(this);
		}
	}

	public override bool processEscFunc() {
		doCancel();
		return true;
	}
}
