/*
 * Shows a message with okay and cancel buttons, optional button labels and an optional extra
 * panel, and runs the okay or cancel callback only after the dialog has hidden. Button captions
 * read in Awake serve as defaults. A panel handed in by the caller is reparented under custPanel
 * and destroyed on the next show or on hide.
 */
using UnityEngine;
using UnityEngine.UI;

// a question with okay and cancel buttons; the scene shows it through MyScene.confirm
public class MyConfirmDialog : MyDialog {
	public delegate void OnOkayDelegate();
	public delegate void OnCancelDelegate();

	public Text lblMessage;
	public Button btnOkay;
	public Button btnCancel;
	public GameObject custPanel; //holder of a custom panel (icon + text, or a panel given by the caller)
	public Image custIcon;
	public Text lblCustText;

	private OnOkayDelegate okCB;
	private OnCancelDelegate cancelCB;
	private bool bOkay;
	/// <summary>
	/// The caller's panel, owned here once it is shown; clearCustPanel destroys it.
	/// </summary>
	private GameObject addedPanel;
	private string orgOkayText;
	private string orgCancelText;

	protected override void Awake() {
		base.Awake();
		if (btnOkay != null) {
			btnOkay.onClick.AddListener(doOkay);
			orgOkayText = getButtonText(btnOkay);
		}
		if (btnCancel != null) {
			btnCancel.onClick.AddListener(doCancel);
			orgCancelText = getButtonText(btnCancel);
		}
		if (custPanel != null) {
			custPanel.SetActive(false);
		}
	}

	public bool show(string msg, OnOkayDelegate aOkCB, OnCancelDelegate aCancelCB = null,
			string buttonOkayText = null, string buttonCancelText = null,
			GameObject aCustPanel = null, bool bPlaySoundEffect = true) {
		// If another animation blocks the zoom, it is finished and the dialog shows at once. False
		// comes back only when even that fails, and then the callbacks and texts stay as they
		// were.
		if (!show(AnimationMode.Zoom, bPlaySoundEffect)) {
			completeAnimation();
			if (!show(AnimationMode.Immediately, bPlaySoundEffect)) {
				return false;
			}
		}
		okCB = aOkCB;
		cancelCB = aCancelCB;
		// Cleared so an okay from an earlier showing can't carry over.
		bOkay = false;
		if (lblMessage != null) {
			lblMessage.text = msg;
		}
		setButtonText(btnOkay, buttonOkayText, orgOkayText, "S_OK");
		setButtonText(btnCancel, buttonCancelText, orgCancelText, "S_CANCEL");
		clearCustPanel();
		if (aCustPanel != null && custPanel != null) {
			aCustPanel.transform.SetParent(custPanel.transform);
			aCustPanel.transform.localPosition = Vector3.zero;
			aCustPanel.transform.localScale = Vector3.one;
			aCustPanel.SetActive(true);
			addedPanel = aCustPanel;
			custPanel.SetActive(true);
		}
		return true;
	}

	// show with an icon and a text under the message (e.g. the gems it costs)
	public bool showCust(string msg, OnOkayDelegate aOkCB, OnCancelDelegate aCancelCB,
			Sprite icon, string txt, float iconSize = 50f) {
		// show clears and hides custPanel first, so it is made active again below for the icon and
		// text.
		if (!show(msg, aOkCB, aCancelCB)) {
			return false;
		}
		if (custPanel != null) {
			custPanel.SetActive(true);
		}
		if (custIcon != null) {
			custIcon.sprite = icon;
			custIcon.gameObject.SetActive(icon != null);
			// A size of 0 or less keeps the icon's current size.
			if (iconSize > 0f) {
				custIcon.gameObject.SetSize(new Vector2(iconSize, iconSize));
			}
		}
		if (lblCustText != null) {
			lblCustText.text = txt;
		}
		return true;
	}

	public string getMessage() {
		return lblMessage != null ? lblMessage.text : null;
	}

	public void doOkay() {
		bOkay = true;
		if (!hide()) {
			// When hide refuses, the flag is reset so a later hide doesn't run the okay callback.
			bOkay = false;
		}
	}

	public void doCancel() {
		bOkay = false;
		hide();
	}

	// ESC works like the cancel button
	public override bool processEscFunc() {
		doCancel();
		return true;
	}

	private string getButtonText(Button btn) {
		Text t = btn.GetComponentInChildren<Text>();
		return t != null ? t.text : null;
	}

	private void setButtonText(Button btn, string txt, string orgText, string defaultKey) {
		if (btn == null) {
			return;
		}
		Text t = btn.GetComponentInChildren<Text>();
		if (t != null) {
			// A given text is looked up as a string key. Without one, the caption read in Awake is
			// used, and without that, the default key such as S_OK.
			t.text = string.IsNullOrEmpty(txt) ? (string.IsNullOrEmpty(orgText) ? MyUtils.getString(defaultKey) : orgText) : MyUtils.getString(txt);
		}
	}

	private void clearCustPanel() {
		if (addedPanel != null) {
			Destroy(addedPanel);
			addedPanel = null;
		}
		if (custPanel != null) {
			custPanel.SetActive(false);
		}
	}

	// the callbacks run once the dialog is gone, so they may show it again
	protected override void didHide() {
		base.didHide();
		clearCustPanel();
		// The callbacks are taken and cleared first, so one that calls show again installs new
		// ones that survive.
		OnOkayDelegate ok = okCB;
		OnCancelDelegate cancel = cancelCB;
		okCB = null;
		cancelCB = null;
		if (bOkay) {
			bOkay = false;
			if (ok != null) {
				ok();
			}
		} else if (cancel != null) {
			cancel();
		}
	}
}
