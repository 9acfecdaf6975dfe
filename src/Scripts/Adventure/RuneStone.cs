/*
 * A rune tile placed on a grid inside a parent layer. getInstance clones a template, sets the type
 * and grid cell, and applies the rune sprite. setAxis turns a column and row into a local
 * position, with optional animation. Static helpers pick random or distinct types, and highlight
 * toggles a halo and tints the rune.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class RuneStone : MonoBehaviour
{
	public enum Type {
		Unknown = 0,
		Algiz,
		Berkana,
		Dagaz,
		Fehu,
		Gar,
		Jera,
		Mannaz,
		Othila,
		Peorth,
		Raido,
	}
	/// <summary>
	/// Equals the ten members after Unknown; the type helpers add 1 to indices so that Unknown = 0
	/// is left out.
	/// </summary>
	public const int TOTAL_TYPE = 10;

	public GameObject runeImg;
	public GameObject haloImg;
	public Type type;

	private int row;
	private int col;

	private bool bHighlighted;

	public static Color NORMAL_COLOR = new Color32 (140, 140, 140, 255);
	public static Color HIGHLIGHT_COLOR = new Color32 (40, 220, 255, 255);

	public const float PADDING_X = 8f;
	public const float PADDING_Y = 0f;
	public const float GAP = 0f;
	public const float SHIFT_ANIM_DURATION = 0.1f;

	public static void log(string str) {
		MyUtils.log(str);
	}
	public static void logWarning(string str) {
		MyUtils.logWarning(str);
	}
	public static void logError(string str) {
		MyUtils.logError(str);
	}

	public override string ToString ()
	{
		return "[RuneStone: " + type + "] axis: [" + col + "," + row + "]";
	}

	public static RuneStone getInstance(GameObject template, Type aType, int col, int row, Transform parentLayer, string name = null) {
		GameObject newObj = Instantiate(template);
		// name defaults to "RuneStone". Scale is set back to 1 after parenting, because SetParent
		// keeps the world scale by default.
		newObj.name = (name != null) ? name : "RuneStone";

		// Add into parent layer
		newObj.transform.SetParent(parentLayer);
		newObj.transform.localScale = new Vector2(1f, 1f);
		newObj.SetActive(true);
		RuneStone sp = newObj.GetComponent<RuneStone>();
		sp.type = aType;
		sp.setAxis(col, row);

		// Sprite and value
		Sprite sprite = getSpriteByType(aType);
		sp.runeImg.changeSprite(sprite);

		return sp;
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	public static Type getRandomType() {
		return (Type)(MyUtils.randomInt(TOTAL_TYPE)+1);
	}

	public static List<Type> getPickedTypeList(int max) {
		// Draws without replacement from all ten types, so the result has no duplicates. max is
		// capped at 10, and a max of zero or less gives an empty list. For example, max 3 yields
		// three distinct types in random order.
		if (max > TOTAL_TYPE) {
			max = TOTAL_TYPE;
		}
		List<Type> list = new List<Type>();
		for (var i=0;i<TOTAL_TYPE;i++) {
			Type type = (Type)(1 +i);
			list.Add(type);
		}

		List<Type> ret = new List<Type>();
		for (var i=0;i<max ;i++) {
			int index = MyUtils.randomInt(list.Count);
			Type type = list[index]; 
			ret.Add(type);
			list.RemoveAt(index);
		}
		return ret;
	}

	public static string getSpriteNameByType(Type type) {
		// Lower-cases the enum name, so Algiz gives rune_algiz.
		return "rune_" + type.ToString().ToLower();
	}

	public static Sprite getSpriteByType(Type type) {
		string spriteName = getSpriteNameByType(type);
		if (spriteName != null) {
			return MyUtils.getSpriteFromSheet(spriteName);
		}
		else {
			logWarning("spriteName is null! type: " + type);
			return null;
		}
	}

	public void highlight() {
		// Without a halo object, highlight and unhighlight do nothing, and bHighlighted keeps its
		// previous value.
		if (haloImg != null) {
			haloImg.SetActive(true);
			runeImg.setColor(HIGHLIGHT_COLOR);
			bHighlighted = true;
		}
	}
	public void unhighlight() {
		if (haloImg != null) {
			haloImg.SetActive(false);
			runeImg.setColor(NORMAL_COLOR);
			bHighlighted = false;
		}
	}
	public bool isHighlighted()
	{
		return bHighlighted;
	}


	// row or col start from 0
	public void setAxis(int aCol, int aRow, bool bAnim = false) {
		col = aCol;
		row = aRow;

		// calculate the local pos
		float width = this.GetSize().x;
		float refX = PADDING_X + width * col;
		float refY = PADDING_Y + width * row;

		Vector2 refPos = new Vector2 (refX, refY);

		if (bAnim) {
			transform.DOLocalMove(refPos, 0.1f);
		}
		else {
			transform.localPosition = refPos;
		}
	}

	public Vector2 getAxis()
	{
		// x holds the column and y the row.
		return new Vector2 (col, row);
	}
}
