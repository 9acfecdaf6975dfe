/*
 * Lists every Const.ResolutionValue as a clickable row and marks the saved one with a check. A
 * click saves the choice and resizes the window through apply. The window size comes from the
 * WIDTHxHEIGHT digits in the value's name. The fullscreen toggle is saved in UserPref and applied
 * with that same size. While show loads the saved state, the guard flag keeps the toggle's change
 * callback silent.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using UnityEngine.UI;

/// <summary>
/// 解析度: the window sizes (named WIDTHxHEIGHT) and full screen
/// </summary>
public class ResolutionDialog : MyDialog {
	public Toggle tglFullscreen;

	private bool bInitingValues;

	protected override void Awake() {
		base.Awake();
		// updateDisplay only clones the template, so the template itself stays hidden.
		templateBlock.SetActive(false);
	}

	protected override void initText() {
		MyUtils.changeText(lblTitle, MyUtils.getString("S_RESOLUTION"));
		MyUtils.changeText(tglFullscreen.transform.Find("Label"), MyUtils.getString("S_FULLSCREEN"));
	}

	public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
		if (base.show(mode, bPlaySoundEffect)) {
			bInitingValues = true;
			tglFullscreen.isOn = UserPref.getFullscreen();
			bInitingValues = false;
			displayPanel.transform.localPosition = Vector2.zero;
			updateDisplay();
			return true;
		}
		return false;
	}

	public void updateDisplay() {
		MyUtils.removeAllChildren(displayPanel);
		Array values = Enum.GetValues(typeof(Const.ResolutionValue));
		Const.ResolutionValue curr = UserPref.getResolutionValue();
		float gap = 10;
		float blockH = MyUtils.getBoundarySize(templateBlock).y;
		int index = 0;
		foreach (Const.ResolutionValue val in values) {
			GameObject block = Instantiate(templateBlock);
			block.name = val.ToString();
			block.transform.SetParent(displayPanel.transform);
			block.transform.localScale = Vector2.one;
			// Rows stack downward. With a block 40 high and gap 10, rows sit at 0, -50 and -100,
			// and three rows give a content height of 3*50-10 = 140.
			block.transform.localPosition = new Vector2(0, -(blockH + gap) * index);
			block.SetActive(true);

			MyCustValue cv = block.GetComponent<MyCustValue>();
			// The enum's integer lets doSelectBlock cast the clicked row back to its value.
			cv.num1 = (int)val;
			Vector2 size = getSize(val);
			string txt = size.x > 0 ? size.x + " x " + size.y : val.ToString();
			MyUtils.changeText(block.transform.Find("Text"), (val == curr ? "✔ " : "") + txt);
			index++;
		}
		setContentHeight(values.Length * (blockH + gap) - gap);
	}

	// the width and height in the value's name, zero when it has none
	public static Vector2 getSize(Const.ResolutionValue val) {
		Match m = Regex.Match(val.ToString(), @"(\d+)x(\d+)");
		if (m.Success) {
			return new Vector2(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
		}
		return Vector2.zero;
	}

	public static void apply() {
		Vector2 size = getSize(UserPref.getResolutionValue());
		// A value without digits in its name gives zero size, so nothing is resized, even when
		// only the fullscreen flag changed.
		if (size.x > 0) {
			Screen.SetResolution((int)size.x, (int)size.y, UserPref.getFullscreen());
		}
	}

	public void doSelectBlock() {
		GameObject go = MyUtils.getSelectedGUI();
		if (go == null) {
			logWarning("there is no selected button!");
			return;
		}
		SoundManager.playClickButton();
		UserPref.setResolutionValue((Const.ResolutionValue)go.GetComponent<MyCustValue>().num1);
		apply();
		updateDisplay();
	}

	public void onFullscreenToggled() {
		if (bInitingValues) return;
		UserPref.setFullscreen(tglFullscreen.isOn);
		apply();
	}
}
