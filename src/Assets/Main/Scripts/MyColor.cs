/*
 * Shared colour constants. Each Color32 becomes a Color with its channels divided by 255, so
 * gray's 150 becomes about 0.59.
 */
using UnityEngine;

// The game's palette: text, quality and parameter colours used across the dialogs and sprites.
public static class MyColor {
	public static readonly Color white = Color.white;
	public static readonly Color black = Color.black;
	/// <summary>
	/// White at zero alpha, so fading towards it changes only the opacity.
	/// </summary>
	public static readonly Color transparent = new Color(1f, 1f, 1f, 0f);
	public static readonly Color gray = new Color32(150, 150, 150, 255);
	public static readonly Color darkgray = new Color32(90, 90, 90, 255);
	public static readonly Color red = new Color32(220, 40, 40, 255);
	public static readonly Color lightred = new Color32(255, 110, 110, 255);
	public static readonly Color green = new Color32(40, 170, 60, 255);
	public static readonly Color lightGreen = new Color32(120, 230, 120, 255);
	public static readonly Color yellow = new Color32(255, 220, 40, 255);
	public static readonly Color gold = new Color32(255, 190, 0, 255);
	public static readonly Color orange = new Color32(255, 140, 0, 255);
	public static readonly Color pink = new Color32(255, 120, 190, 255);
	public static readonly Color purple = new Color32(170, 80, 220, 255);
	public static readonly Color skyblue = new Color32(90, 190, 255, 255);
	public static readonly Color teal = new Color32(0, 160, 160, 255);

	// text on the parchment dialogs
	public static readonly Color textColor = new Color32(84, 56, 36, 255);
	public static readonly Color textColorDark = new Color32(48, 30, 18, 255);
	// values inserted into report texts (StringUtils.appendColorTagForParameter)
	public static readonly Color parameterColor = new Color32(0, 110, 190, 255);
}
