/*
 * Armor is an equipment item with one slot Type and defensive stats, which it adds to a Monster in
 * affectMonster. getInstance and getPrototype both load the type's base stats from GameManager via
 * initWithType, set the level and call feedAttributes. feedAttributes scales those stats by level
 * and factors and adds random affixes by quality. Instances also get a random or given quality and
 * a price from evalPrice, while prototypes take their craft cost as price. Saved JSON uses flat
 * keys, but prototype data gives the four elemental resists as one array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class Armor : Item
{
	public enum Type
	{
		Unknown = 0,
		Helmet,
		BodyArmor,
		Gloves,
		Boots,
		Shield,
		Belt,
		Necklace,
		Ring,
	}

	/// <summary>
	/// Counts the enum values after Unknown, Helmet (1) to Ring (8). getRandomType and
	/// getPrototypeList rely on them being numbered 1 to TOTAL_TYPE.
	/// </summary>
	public const int TOTAL_TYPE = 8;
	public const int MAX_LEVEL = 10;
	public const int BASE_PRICE = 80;	//base Buying Price
	public const int BASE_EXP = 80;		//base Crafting Exp

	public const float DISPLAY_SCALE = 0.6f;

	public Type type;
	#region  attributes
	public int ac;
	public int r_dodgeChance;
	public int r_fireResist, r_iceResist, r_lightningResist, r_poisonResist;
	public int r_moveSpeed;
	public int regenHp, regenMp;
	public int r_stunResist;
	#endregion

	// constructor
	public Armor() {}

	/**
	 * To create an instance
	 *  type: if it is Unknown, then we will random generate a type for the new instance
	 *  level: it is clamped between 1 and MAX_LEVEL
	 *  quality: if it is Unknown, then we will random generate it
	 *  bMaterial: random factors of the material
	 */
	public static Armor getInstance(Type type = Type.Unknown, int level = 1, Quality quality = Quality.Unknown, bool bMaterial = true) {
		// Out-of-range levels are pulled in, so 0 becomes 1 and 15 becomes 10.
		level = Mathf.Clamp(level, 1, MAX_LEVEL);

		Armor armor = new Armor();
		armor.kind = Kind.Armor;

		if(type == Type.Unknown) {
			type = getRandomType();
		}

		armor.initWithType(type);
		armor.level = level;
		if(quality == Quality.Unknown) {
			armor.decideQuality();
		}
		else {
			armor.quality = quality;
		}

		if(bMaterial) {
			armor.decideFactors();
		}

		// initWithType must run first, because feedAttributes scales the prototype stats it
		// loaded. Quality must already be set, because feedAttributes picks affixes by it.
		armor.feedAttributes(true, true);
		armor.evalPrice(false);
		return armor;
	}

	// type implementation
	override public void initWithTypeValue(int typeVal) {
		initWithType((Type)typeVal);
	}
	/// <summary>
	/// For Unknown, the armor gets no base stats and only a warning is logged.
	/// </summary>
	private void initWithType(Type type) {
		if(type != Type.Unknown) {
			this.type = type;
			JsonData jsonData = Singleton<GameManager>.Instance.getArmorBasicData(type);
			loadPrototypeData(jsonData);
			baseCraftedExp = BASE_EXP;
		}
		else {
			MyJsonObject.logWarning("type is unknown!");
		}
	}
	override public string ToString() {
		return "[Armor: " + this.guid + "][" + type + "][" + filename + "][" + name + "][Dur: " + durability + "/" + maxDurability + "][" + hp + "/" + mp + "][" +
			con + "," + str + "," + dex + "," + inte + "] " +
			"ac: " + ac + ", dodge: " + r_dodgeChance + ", " +
			"elemental resist: [" + r_fireResist + "," + r_iceResist + "," + r_lightningResist + "," + r_poisonResist + "], " +
			"moveSpeed: " + r_moveSpeed + ", regen: " + regenHp + "/" + regenMp + ", stunResist: " + r_stunResist;
	}

	public static string getDefaultNameByType(Type type) {
		// For example, BodyArmor looks up S_ARMOR_NAME_BODYARMOR, and Unknown gives null.
		if(type == Type.Unknown) {
			return null;
		}
		return MyUtils.getString("S_ARMOR_NAME_" + type.ToString().ToUpper());
	}
	public override string getDefaultName() {
		return Armor.getDefaultNameByType(this.type);
	}

	public static List<Armor> getPrototypeList(bool bAll = false, int minLv = 1, int maxLv = MAX_LEVEL) {
		List<Armor> armorList = new List<Armor>();
		// The list is in level-major order, with all types of the lowest level first. With bAll
		// and levels 2 to 3 it holds 16 prototypes, and a minLv above maxLv gives an empty list.
		for(int level = Mathf.Max(1, minLv); level <= Mathf.Min(MAX_LEVEL, maxLv); ++level) {
			for(int i = 0; i < TOTAL_TYPE; ++i) {
				Type type = (Armor.Type) (1 + i);
				if(bAll || GameData.instance.isLearnedArmorPrototype(type, level)) {
					armorList.Add(Armor.getPrototype(type, level));
				}
			}
		}
		return armorList;
	}
	/*
	 * To create an instance as the prototype of an equipment, its level is specified by the caller
	 */
	public static Armor getPrototype(Armor.Type type, int level) {
		Armor armor = new Armor();
		armor.bPrototype = true;
		armor.kind = Item.Kind.Armor;

		armor.initWithType(type);
		armor.level = level;
		armor.feedAttributes(true, true);
		// Prototypes skip quality and material factors, and their price is the craft cost rather
		// than evalPrice.
		armor.price = armor.getCraftCost();
		return armor;
	}

	public static Armor.Type getRandomType() {
		// The +1 skips Unknown, which is 0.
		return (Armor.Type)(MyUtils.randomInt(Armor.TOTAL_TYPE) + 1);
	}

	override public float getDisplayScale() {
		return Armor.DISPLAY_SCALE;
	}

	public Armor copy() {
		// Passing false for bMaterial skips decideFactors. The assignments below then overwrite
		// the stats getInstance just generated, so the copy carries this armor's values.
		Armor copy = getInstance(type, level, quality, false);
		this.copyAttr(copy);
		copy.ac = this.ac;
		copy.r_dodgeChance = this.r_dodgeChance;
		copy.r_fireResist = this.r_fireResist;
		copy.r_iceResist = this.r_iceResist;
		copy.r_lightningResist = this.r_lightningResist;
		copy.r_poisonResist = this.r_poisonResist;
		copy.r_moveSpeed = this.r_moveSpeed;
		copy.regenHp = this.regenHp;
		copy.regenMp = this.regenMp;
		copy.r_stunResist = this.r_stunResist;
		return copy;
	}

	public override string getSpriteFilename() {
		return getSpriteFilenameByTypeAndLevel(this.type, this.level);
	}
	public static string getSpriteFilenameByTypeAndLevel(Armor.Type type, int level) {
		// For example, Boots (4) at level 3 gives armor_4_3.
		return "armor_" + (int)type + "_" + level;
	}
	override public Sprite getSprite() {
		return getSpriteByTypeAndLevel(type, level);
	}
	public static Sprite getSpriteByTypeAndLevel(Armor.Type type, int level) {
		return MyUtils.getSpriteFromSheet(getSpriteFilenameByTypeAndLevel(type, level), "items_atlas");
	}

	// feed attributes based on prototype, level, quality and other attributes within this instance
	override public void feedAttributes(bool bNew, bool bConsiderLevel, bool bConsiderQuality = true) {
		base.feedAttributes(bNew, bConsiderLevel, true);

		float levelFactor = bConsiderLevel ? this.getLevelFactor(false) : 1;
		// Armor class and regen scale with level as well, while chance and resist stats scale only
		// with the factors. For example, mainAttrFactor 1.2, extraFactor 0.1 and levelFactor 2
		// give attrFactor 2.6 and chanceFactor 1.3, so ac 10 becomes 26 and dodge 4 becomes 5.2,
		// rounded to 5.
		float attrFactor = (mainAttrFactor + this.extraFactor) * levelFactor;
		float chanceFactor = mainAttrFactor + this.extraFactor;
		// Fields are scaled in place, so they must hold the prototype values from
		// loadPrototypeData when this runs.
		ac = Mathf.RoundToInt(attrFactor * ac);
		regenHp = Mathf.RoundToInt(attrFactor * regenHp);
		regenMp = Mathf.RoundToInt(attrFactor * regenMp);
		r_dodgeChance = Mathf.RoundToInt(chanceFactor * r_dodgeChance);
		r_fireResist = Mathf.RoundToInt(chanceFactor * r_fireResist);
		r_iceResist = Mathf.RoundToInt(chanceFactor * r_iceResist);
		r_lightningResist = Mathf.RoundToInt(chanceFactor * r_lightningResist);
		r_poisonResist = Mathf.RoundToInt(chanceFactor * r_poisonResist);
		r_moveSpeed = Mathf.RoundToInt(chanceFactor * r_moveSpeed);
		r_stunResist = Mathf.RoundToInt(chanceFactor * r_stunResist);

		if(bConsiderQuality) {
			// The quality thresholds stack. Rare adds one defensive affix, Epic two defensive and
			// one extra, and Legend four defensive and two extra.
			if(quality >= Quality.Rare) {
				this.feedDefensiveAttr();
			}
			if(quality >= Quality.Epic) {
				this.feedDefensiveAttr();
				this.feedExtraAttr();
			}
			if(quality >= Quality.Legend) {
				for(int i = 0; i < 2; ++i) {
					this.feedDefensiveAttr();
				}
				this.feedExtraAttr();
			}
		}

		this.calculateAdditionalAttrs();
		this.name = this.generateName();
	}
	private void feedDefensiveAttr() {
		attrList.Add(ItemAttr.getRandomDefensiveInstance(getAttrFactor()));
	}
	protected override void adjustByAdditionalAttr(ItemAttr attr) {
		base.adjustByAdditionalAttr(attr);
		// Each listed affix adds its value to the matching stat, and other types are left to the
		// base class.
		switch(attr.type) {
		case ItemAttr.Type.ArmorClass: this.ac += attr.value; break;
		case ItemAttr.Type.DodgeChance: this.r_dodgeChance += attr.value; break;
		case ItemAttr.Type.FireResist: this.r_fireResist += attr.value; break;
		case ItemAttr.Type.IceResist: this.r_iceResist += attr.value; break;
		case ItemAttr.Type.LightningResist: this.r_lightningResist += attr.value; break;
		case ItemAttr.Type.PoisonResist: this.r_poisonResist += attr.value; break;
		case ItemAttr.Type.MoveSpeed: this.r_moveSpeed += attr.value; break;
		case ItemAttr.Type.RegenHp: this.regenHp += attr.value; break;
		case ItemAttr.Type.RegenMp: this.regenMp += attr.value; break;
		case ItemAttr.Type.StunResist: this.r_stunResist += attr.value; break;
		}
	}

	override public int getBasePrice() { return Armor.BASE_PRICE; }
	override public int getMaxLevel() { return Armor.MAX_LEVEL; }

	override public bool affectMonster(Monster monster) {
		// Stats are added only when the base class accepts the monster. Shield and reflection
		// affixes have no armor field, so they go straight to the monster.
		if(base.affectMonster(monster)) {
			monster.ac += ac;
			monster.r_dodgeChance += r_dodgeChance;
			monster.r_fireResist += r_fireResist;
			monster.r_iceResist += r_iceResist;
			monster.r_lightningResist += r_lightningResist;
			monster.r_poisonResist += r_poisonResist;
			monster.r_moveSpeed += r_moveSpeed;
			monster.regenHp += regenHp;
			monster.regenMp += regenMp;
			monster.r_stunResist += r_stunResist;
			foreach(ItemAttr attr in attrList) {
				switch(attr.type) {
				case ItemAttr.Type.MagicalShield:
					monster.magicalShieldPts += attr.value;
					break;
				case ItemAttr.Type.PhysicalDamageReflection:
					monster.r_physicalDmgReflection += attr.value;
					break;
				case ItemAttr.Type.MagicalDamageReflection:
					monster.r_magicDmgReflection += attr.value;
					break;
				}
			}
			return true;
		}
		return false;
	}

	override protected bool loadPrototypeData(JsonData jsonData) {
		// Zeroing first means a key missing from the JSON leaves 0 rather than an earlier type's
		// value.
		ac = 0;
		r_dodgeChance = 0;
		r_fireResist = r_iceResist = r_lightningResist = r_poisonResist = 0;
		r_moveSpeed = 0;
		regenHp = regenMp = 0;
		r_stunResist = 0;
		try {
			if(base.loadPrototypeData(jsonData)) {
				IDictionary<string, JsonData> dic = jsonData.AsObject;
				if(dic.ContainsKey("ac")) this.ac = jsonData["ac"].AsInt;
				if(dic.ContainsKey("r_dodgeChance")) this.r_dodgeChance = jsonData["r_dodgeChance"].AsInt;
				if(dic.ContainsKey("r_moveSpeed")) this.r_moveSpeed = jsonData["r_moveSpeed"].AsInt;
				if(dic.ContainsKey("regenHp")) this.regenHp = jsonData["regenHp"].AsInt;
				if(dic.ContainsKey("regenMp")) this.regenMp = jsonData["regenMp"].AsInt;
				if(dic.ContainsKey("r_stunResist")) this.r_stunResist = jsonData["r_stunResist"].AsInt;
				if(dic.ContainsKey("r_elementalResist")) {
					// The array is read as fire, ice, lightning, poison. Fewer than four entries
					// throws, which is logged and returns false, with the earlier stats already
					// set.
					List<JsonData> arr = jsonData["r_elementalResist"].AsArray;
					this.r_fireResist = arr[0].AsInt;
					this.r_iceResist = arr[1].AsInt;
					this.r_lightningResist = arr[2].AsInt;
					this.r_poisonResist = arr[3].AsInt;
				}
				return true;
			}
		}
		catch(Exception e) {
			MyUtils.logError("get exception: " + e);
		}
		return false;
	}

	// json methods
	override public JsonData toJSON() {
		JsonData jsonData = base.toJSON();
		// Unlike the prototype data, the four resists are written as separate keys, which
		// parseJSON reads back.
		jsonData["type"] = new JsonData((int)type);
		jsonData["ac"] = new JsonData(ac);
		jsonData["r_dodgeChance"] = new JsonData(r_dodgeChance);
		jsonData["r_fireResist"] = new JsonData(r_fireResist);
		jsonData["r_iceResist"] = new JsonData(r_iceResist);
		jsonData["r_lightningResist"] = new JsonData(r_lightningResist);
		jsonData["r_poisonResist"] = new JsonData(r_poisonResist);
		jsonData["r_moveSpeed"] = new JsonData(r_moveSpeed);
		jsonData["regenHp"] = new JsonData(regenHp);
		jsonData["regenMp"] = new JsonData(regenMp);
		jsonData["r_stunResist"] = new JsonData(r_stunResist);
		return jsonData;
	}
	override public bool parseJSON(JsonData obj) {
		try {
			if(base.parseJSON(obj)) {
				// Any exception thrown while reading is logged and false is returned, and fields
				// read before it keep their new values.
				type = (Type)obj["type"].AsInt;
				ac = obj["ac"].AsInt;
				r_dodgeChance = obj["r_dodgeChance"].AsInt;
				r_fireResist = obj["r_fireResist"].AsInt;
				r_iceResist = obj["r_iceResist"].AsInt;
				r_lightningResist = obj["r_lightningResist"].AsInt;
				r_poisonResist = obj["r_poisonResist"].AsInt;
				r_moveSpeed = obj["r_moveSpeed"].AsInt;
				regenHp = obj["regenHp"].AsInt;
				regenMp = obj["regenMp"].AsInt;
				r_stunResist = obj["r_stunResist"].AsInt;
				return true;
			}
		}
		catch(Exception e) {
			MyUtils.logError("get exception: " + e);
		}
		return false;
	}
}
