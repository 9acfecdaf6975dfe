/*
 * Shows a travel mode's title and description, then one line per pioneer listing the names of that
 * pioneer's monsters, comma separated.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 旅行資訊: who is travelling and where; a mode's value is how many companions it takes
/// </summary>
public class TravelInfoDialog : MyDialog {
	public enum Mode {
		Unknown = 0,
		/// <summary>
		/// GoMarket's value, 4, is the companion count passed into its description text.
		/// </summary>
		GoMarket = 4,
	}

	public GameObject lblDesc;

	Mode mode = Mode.Unknown;

	public bool show(Mode aMode) {
		if (base.show(AnimationMode.Slide, true)) {
			mode = aMode;
			updateDisplay();
			return true;
		}
		return false;
	}

	public void updateDisplay() {
		MyUtils.changeText(lblTitle, MyUtils.getString("S_TRAVEL_" + mode.ToString().ToUpper()));

		// Keys come from the upper-cased mode name: GoMarket gives S_TRAVEL_GOMARKET_DESC,
		// formatted with 4.
		string txt = MyUtils.getString("S_TRAVEL_" + mode.ToString().ToUpper() + "_DESC", (int)mode);
		List<Pioneer> pioneers = GameData.instance.pioneers;
		foreach (Pioneer p in pioneers) {
			List<string> names = new List<string>();
			foreach (Monster m in p.getMonsters()) {
				names.Add(m.name);
			}
			txt += "\n" + string.Join(", ", names);
		}
		MyUtils.changeText(lblDesc, txt);
	}
}
