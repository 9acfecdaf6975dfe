/*
 * Turns presses on this object into two callbacks: onKeepPressingCB repeats while the mouse is
 * held, and onMouseUpCB fires on release unless repeats already fired. A UI Button on the same
 * object reports the release through onClick instead of OnMouseUp.
 */
using UnityEngine;
using UnityEngine.UI;

// a button that reports the release and, while held down, repeats onKeepPressingCB
public class MyButton : MonoBehaviour {
	public delegate void OnMouseUpDelegate(MyButton btn);
	public delegate void OnKeepPressingDelegate(MyButton btn);

	/// <summary>
	/// After 0.5 s held, the first repeat fires at once, then one every 0.1 s, so a 1 s hold gives
	/// about six repeats.
	/// </summary>
	private const float KEEP_PRESSING_DELAY = 0.5f;
	private const float KEEP_PRESSING_INTERVAL = 0.1f;

	public OnMouseUpDelegate onMouseUpCB;
	public OnKeepPressingDelegate onKeepPressingCB;

	private bool bPressing = false;
	private bool bRepeated = false;
	private float pressedTime = 0f;
	private float repeatRemain = 0f;
	private bool bHasButton = false;

	void Awake() {
		Button btn = GetComponent<Button>();
		if (btn != null) {
			bHasButton = true;
			btn.onClick.AddListener(onClick);
		}
	}

	void Update() {
		if (!bPressing) {
			return;
		}
		// Update ends the press on its own when button 0 is up. bRepeated stays set so the release
		// handlers can still read it.
		if (!Input.GetMouseButton(0)) {
			bPressing = false;
			return;
		}
		pressedTime += Time.deltaTime;
		if (pressedTime >= KEEP_PRESSING_DELAY && onKeepPressingCB != null) {
			repeatRemain -= Time.deltaTime;
			if (repeatRemain <= 0f) {
				repeatRemain = KEEP_PRESSING_INTERVAL;
				bRepeated = true;
				onKeepPressingCB(this);
			}
		}
	}

	void OnMouseDown() {
		bPressing = true;
		bRepeated = false;
		pressedTime = 0f;
		repeatRemain = 0f;
	}

	void OnMouseUp() {
		bool bWasRepeating = bRepeated;
		bPressing = false;
		bRepeated = false;
		// a UI button reports the release through its onClick
		if (!bHasButton && !bWasRepeating && onMouseUpCB != null) {
			onMouseUpCB(this);
		}
	}

	private void onClick() {
		bool bWasRepeating = bRepeated;
		bPressing = false;
		bRepeated = false;
		if (!bWasRepeating && onMouseUpCB != null) {
			onMouseUpCB(this);
		}
	}
}
