/*
 * Fills and shows a MyDialog that holds a message, an optional custom panel and a callback for
 * when it hides. Each show resets the message, the button label and the custom panel, so nothing
 * from an earlier alert is left behind. showCust builds on the plain show and then fills the icon
 * and text slots. didHide clears the custom panel and fires the stored callback once.
 */
using UnityEngine;
using UnityEngine.UI;

// an alert: a message with an okay button; the scene shows it through MyScene.alert
public class MyAlertDialog : MyDialog {
	public delegate void OnHideDelegate();

	public Text lblMessage;
	public Button btnOkay;
	public GameObject custPanel; //holder of a custom panel (icon + text, or a panel given by the caller)
	public Image custIcon;
	public Text lblCustText;

	private OnHideDelegate onHideCB;
	private GameObject addedPanel;
	/// <summary>
	/// The okay button's label as it was at Awake, put back when a show gives no button text.
	/// </summary>
	private string orgButtonText;

	protected override void Awake() {
		base.Awake();
		if (btnOkay != null) {
			btnOkay.onClick.AddListener(doOkay);
			Text t = btnOkay.GetComponentInChildren<Text>();
			if (t != null) {
				orgButtonText = t.text;
			}
		}
		if (custPanel != null) {
			custPanel.SetActive(false);
		}
	}

	// show a message only (used for tips)
	public bool show(string msg, TextAnchor alignment) {
		return show(msg, null, null, null, true, -1f, alignment);
	}

	public bool show(string msg, OnHideDelegate callback, string buttonText = null, GameObject aCustPanel = null,
			bool bPlaySoundEffect = true, float delayLeave = -1f, TextAnchor alignment = TextAnchor.MiddleCenter) {
		// If a zoom show is refused, the running animation is completed and an immediate show is
		// tried. False comes back only when that fails too, and then nothing on the dialog has
		// changed.
		if (!show(AnimationMode.Zoom, bPlaySoundEffect)) {
			completeAnimation();
			if (!show(AnimationMode.Immediately, bPlaySoundEffect)) {
				return false;
			}
		}
		onHideCB = callback;
		if (lblMessage != null) {
			lblMessage.text = msg;
			lblMessage.alignment = alignment;
		}
		// A non-empty buttonText is a string key, run through MyUtils.getString rather than shown
		// as it is.
		setButtonText(buttonText);
		clearCustPanel();
		if (aCustPanel != null && custPanel != null) {
			// The given panel is moved under custPanel and kept in addedPanel, so the next show or
			// the hide destroys it.
			aCustPanel.transform.SetParent(custPanel.transform);
			aCustPanel.transform.localPosition = Vector3.zero;
			aCustPanel.transform.localScale = Vector3.one;
			aCustPanel.SetActive(true);
			addedPanel = aCustPanel;
			custPanel.SetActive(true);
		}
		if (delayLeave > 0f) {
			setClosableDelay(delayLeave);
		}
		return true;
	}

	// show with an icon and a text under the message (e.g. the gold given)
	public bool showCust(string msg, Sprite icon, string txt, int fontSize, OnHideDelegate callback = null) {
		if (!show(msg, callback)) {
			return false;
		}
		if (custPanel != null) {
			custPanel.SetActive(true);
		}
		if (custIcon != null) {
			custIcon.sprite = icon;
			// A null icon hides the icon image, and a fontSize of 0 or below keeps the label's
			// current size.
			custIcon.gameObject.SetActive(icon != null);
		}
		if (lblCustText != null) {
			lblCustText.text = txt;
			if (fontSize > 0) {
				lblCustText.fontSize = fontSize;
			}
		}
		return true;
	}

	public string getMessage() {
		return lblMessage != null ? lblMessage.text : null;
	}

	public void doOkay() {
		hide();
	}

	private void setButtonText(string txt) {
		if (btnOkay == null) {
			return;
		}
		Text t = btnOkay.GetComponentInChildren<Text>();
		if (t != null) {
			t.text = string.IsNullOrEmpty(txt) ? (orgButtonText ?? MyUtils.getString("S_OK")) : MyUtils.getString(txt);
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

	protected override void didHide() {
		base.didHide();
		clearCustPanel();
		OnHideDelegate cb = onHideCB;
		// Cleared before the call, so a callback that shows the alert again keeps the new callback
		// it sets.
		onHideCB = null;
		if (cb != null) {
			cb();
		}
	}
}
