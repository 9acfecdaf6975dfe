/*
 * Models a piece of garbage with a type, a value and a position, and converts it to and from JSON.
 * getInstance picks a random type other than Unknown, then rolls a value that grows with the
 * player's level. Sprite names come from the type's number.
 */
using System;
using UnityEngine;
using LitJson;

public class Garbage : MyJsonObject {

	public enum Type {
		Unknown = 0,
		Food = 1,
		Wood = 2
	}

	/// <summary>
	/// Number of Type members after Unknown; getRandomType depends on this matching the enum.
	/// </summary>
	private const int MAX_TYPE = 2;
	private const int BASE_VALUE = 2;

	public Garbage.Type type = Type.Unknown;
	public int value;
	public float x;
	public float y;

	public Garbage() {
	}

	/*===================================================
	 * init
	 *===================================================*/
	public static Garbage getInstance() {
		Garbage a = new Garbage();
		a.decideType();
		a.decideValue();
		return a;
	}

	private void decideValue() {
		// 난이도 상승 보정치
		int level = GameData.instance.playerData.level;
		// Float division keeps partial steps: level 3 gives 1.3, and level 0 gives 1.0.
		float addRate = 1.0f + level / 10.0f;	// 1 레벨당 10%씩 올라감

		// 기본값
		const int minValue = 1;
		const int maxValue = 3;

		// 난이도 상승
		int addedMinValue = Mathf.RoundToInt(minValue * addRate);
		int addedMaxValue = Mathf.RoundToInt(maxValue * addRate);
		// At level 3 the bounds become round(1.3)=1 and round(3.9)=4 before the random pick.
		value = MyUtils.randomIntWithin(addedMinValue, addedMaxValue);
	}

	private void decideType() {
		type = getRandomType();
	}

	public static Garbage.Type getRandomType() {
		// The +1 moves the result past Unknown (0), so a 0 from randomInt becomes Food.
		int gap = MyUtils.randomInt(MAX_TYPE) + 1;
		return (Garbage.Type) gap;
	}

	/****************************************************
	 * 스프라이트 이미지 파일명 얻기
	 ****************************************************/
	public string getSpriteFilename() {
		return getSpriteFilenameByType(type);
	}

	public static string getSpriteFilenameByType(Garbage.Type type) {
		int index = (int) type;
		// Food gives "icon_garbage_1" and Wood gives "icon_garbage_2".
		return "icon_garbage_" + index;
	}

	public static Sprite getSpriteByType(Garbage.Type type) {
		string spritename = getSpriteFilenameByType(type);
		return MyUtils.getSpriteFromSheet(spritename, null);
	}

	/*===================================================
	 * others
	 *===================================================*/
	public override string ToString() {
		return "[Garbage: " + type +  "] value: " + value + ", pos: " + x + ", " + y;
	}

	/*===================================================
	 * serialize
	 *===================================================*/
	public override JsonData toJSON() {
		JsonData resultJson = new JsonData();
		resultJson["type"] = new JsonData((int)this.type);
		resultJson["value"] = new JsonData(this.value);
		resultJson["x"] = new JsonData((double)x);
		resultJson["y"] = new JsonData((double)y);
		return resultJson;
	}

	public override bool parseJSON(JsonData obj) {
		try {
			// A missing key or a bad value jumps to the catch, and fields set before that point
			// keep their new values.
			this.type = (Type) obj["type"].AsInt;
			this.value = obj["value"].AsInt;
			this.x = obj["x"].AsFloat;
			this.y = obj["y"].AsFloat;
			return true;
		} catch (Exception e) {
			MyUtils.logError("get exception: " + e);
		}
		return false;
	}
}
