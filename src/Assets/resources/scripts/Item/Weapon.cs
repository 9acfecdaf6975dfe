/*
 * Builds weapon items from per-type basic JSON data, scales their damage and chances by level,
 * quality and player skill, and adds them to a Monster's stats when equipped. Creation through
 * getInstance or getPrototype follows a fixed order. initWithType resets the weapon fields and
 * reads the type's data, then the level is set, then feedAttributes scales the values, turns a
 * staff's physical damage into one element, adds quality rolls and applies caps. toJSON and
 * parseJSON keep the rolled numbers on top of the base Item data, while init reloads the sound
 * name and target number from the basic data. Prototypes carry bPrototype, skip the staff element
 * roll and take half the base price times the level factor as their price.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class Weapon : Item
{
	public enum Type
	{
		/// <summary>
		/// The numeric values matter: Unknown is 0 and Sword through Crossbow are 1 to 8. Loops
		/// build types as 1 + i, and sprite names use the number.
		/// </summary>
		Unknown = 0,
		Sword,
		Axe,
		Bow,
		Staff,
		Maul,
		Spear,
		Dagger,
		Crossbow,
	}
	
	/// <summary>
	/// Must equal the count of members after Unknown, because loops and getRandomType turn
	/// 1..TOTAL_TYPE into types.
	/// </summary>
	public const int TOTAL_TYPE = 8;
	public const int MAX_LEVEL = 10;
	public const int BASE_PRICE = 100;	//base Buying Price
	public const int BASE_EXP = 100;	//base Crafting Exp

	public const float DISPLAY_SCALE = 0.7f;
	public const int SPEAR_MAX_TARGETS = 2;
	
	public Type type;
	public string soundName;
	#region  attributes
	public int dmgMin, dmgMax;
	public int r_accuracy = 0;
	public int r_attackSpeed;
	public int fireDmg, iceDmg, lightningDmg, poisonDmg;
	public int attackRange;
	public int r_criticalChance, r_stunChance;
	#endregion
	/// <summary>
	/// The default of 1 holds when the basic data has no target_number.
	/// </summary>
	public int targetNumber = 1;

	// constructor
	public Weapon() {}

	/**
	 * To create an instance
	 *  type: if it is Unknown, then we will random generate a type for the new instance
	 *  level: it is clamped between 1 and MAX_LEVEL
	 *  quality: if it is Unknown, then it means no specific quality, we will random generate it
	 */
	public static Weapon getInstance(Type type = Type.Unknown, int level = 1, Quality quality = Quality.Unknown, bool bRandomFactors = true) {
		// The level is clamped into 1..MAX_LEVEL: for example 0 becomes 1 and 15 becomes 10.
		if(level < 1) {
			level = 1;
		}
		else if(level > MAX_LEVEL) {
			level = MAX_LEVEL;
		}

		Weapon weapon = new Weapon();
		weapon.kind = Kind.Weapon;
		
		if(type == Type.Unknown) {
			type = getRandomType();
		}
		
		// The type data is loaded before the level and quality are set, because loadPrototypeData
		// resets the weapon fields that feedAttributes scales afterwards.
		weapon.initWithType(type);
		weapon.level = level;
		if(quality == Quality.Unknown) {
			weapon.decideQuality();
		}
		else {
			weapon.quality = quality;
		}

		if(bRandomFactors) {
			weapon.decideFactors();
		}
		
		// Attributes are fed after quality and factors are decided. Price is worked out last, once
		// the attributes are final.
		weapon.feedAttributes(true, true);
		weapon.evalPrice(false);
		return weapon;
	}

	// type implementation
	override public void initWithTypeValue(int typeVal) {
		initWithType((Type)typeVal);
	}
	private void initWithType(Type type) {
		// For Unknown, only a warning is logged and no field is changed.
		if(type != Type.Unknown) {
			this.type = type;
			
			JsonData jsonData = Singleton<GameManager>.Instance.getWeaponBasicData(type);
			loadPrototypeData(jsonData);
			
			baseCraftedExp = BASE_EXP;

			// If the data gives no attack speed, the problem is logged and r_attackSpeed is set to
			// DEFAULT_DURABILITY.
			if(r_attackSpeed == 0) {
				MyUtils.logWarning("the weapon's attack speed is zero! weapon: " + this);
				r_attackSpeed = DEFAULT_DURABILITY;
			}
		}
		else {
			MyJsonObject.logWarning("type is unknown!");
		}
	}
	override public void init() {
		// soundName and targetNumber are not written by toJSON. For a weapon whose type is known,
		// this is where they come back from the basic data.
		if(this.type != Type.Unknown) {
			JsonData jsonData = Singleton<GameManager>.Instance.getWeaponBasicData(type);
			soundName = jsonData["soundName"].AsString;
			targetNumber = jsonData["target_number"].AsInt;
		}
	}
	override public string ToString() {
		return "[Weapon: " + this.guid + "][" + type + "][" + filename + "][" + name + "][Dur: " + durability + "/" + maxDurability + "][" + hp + "/" + mp + "][" + 
			con + "," + str + "," + dex + "," + inte + 
			"] " +  
			"dmg: " + this.dmgMin + "~" + this.dmgMax + ", " + 
			"accuracy: " + this.r_accuracy + ", " + 
			"r_attackSpeed: " + this.r_attackSpeed + ", " + 
			"elemental dmg: [" + this.fireDmg + "," + this.iceDmg + "," + this.lightningDmg + "," + this.poisonDmg + "], " + 
			"attackRange: " + this.attackRange + ", \n" + 
			"r_criticalChance: " + this.r_criticalChance + ", " + 
			"r_stunChance: " + this.r_stunChance;
	}
	public static string getDefaultNameByType(Type type) {
		// Unknown, or any value outside the eight cases, returns null.
		string name = null;
		switch(type) {
		case Type.Sword:
			name = MyUtils.getString("S_WEAPON_NAME_SWORD");
			break;
		case Type.Axe:
			name = MyUtils.getString("S_WEAPON_NAME_AXE");
			break;
		case Type.Bow:
			name = MyUtils.getString("S_WEAPON_NAME_BOW");
			break;
		case Type.Staff:
			name = MyUtils.getString("S_WEAPON_NAME_STAFF");
			break;
		case Type.Maul:
			name = MyUtils.getString("S_WEAPON_NAME_MAUL");
			break;
		case Type.Spear:
			name = MyUtils.getString("S_WEAPON_NAME_SPEAR");
			break;
		case Type.Dagger:
			name = MyUtils.getString("S_WEAPON_NAME_DAGGER");
			break;
		case Type.Crossbow:
			name = MyUtils.getString("S_WEAPON_NAME_CROSSBOW");
			break;
		}
		return name;
	}
	public override string getDefaultName() {
		return Weapon.getDefaultNameByType(this.type);
	}

	public static List<Weapon> getPrototypeList(bool bAll = false, int minLv = 1, int maxLv = MAX_LEVEL) {
		List<Weapon> weaponList = new List<Weapon>();
		// Results are ordered by level first and then by type. With bAll set and levels 2 to 3,
		// the list holds 16 prototypes. With bAll unset, each prototype is kept only if
		// GameData.instance marks that type and level as learned.
		for(int level = 1; level <= MAX_LEVEL; ++level) {
			bool bConditionMatches = (level >= minLv && level <= maxLv);
			if(bConditionMatches) {
				for(int i = 0; i < TOTAL_TYPE; ++i) {
					Type type = (Weapon.Type) (1 + i);
					Weapon proto = Weapon.getPrototype(type, level);
					bool bIncluded = true;
					if(!bAll) {
						bool bLearned = GameData.instance.isLearnedWeaponPrototype(type, level);
						if(!bLearned) {
							bIncluded = false;
						}
					}
					if(bIncluded) {
						weaponList.Add(proto);
					}
				}
			}
		}
		return weaponList;
	}
	/*
	 * To create an instance as the prototype of an equipment, its level is specified by the caller
	 */
	public static Weapon getPrototype(Weapon.Type type, int level) {
		Weapon weapon = new Weapon();
		weapon.bPrototype = true;
		weapon.kind = Item.Kind.Weapon;

		weapon.initWithType(type);
		weapon.level = level;
		weapon.feedAttributes(true, true);

		// For example, if the price level factor is 3, the price is 100 * 3 / 2 = 150.
		int price = Mathf.RoundToInt(weapon.getBasePrice() * weapon.getPriceLevelFactor() / 2);
		weapon.price = price;

		return weapon;
	}

	public static Weapon.Type getRandomType() {
		// Adding 1 skips Unknown, which is 0.
		int realVal = MyUtils.randomInt(Weapon.TOTAL_TYPE) + 1;
		return (Weapon.Type)realVal;
	}
	public static List<Weapon.Type> getTypeList() {
		List<Weapon.Type> typeList = new List<Type>();
		for(int i = 0; i < Weapon.TOTAL_TYPE; ++i) {
			Type type = (Weapon.Type) (1 + i);
			typeList.Add(type);
		}
		return typeList;
	}

	override public float getDisplayScale() {
		return Weapon.DISPLAY_SCALE;
	}

	public Weapon copy() {
		// Passing false for bRandomFactors skips decideFactors. feedAttributes still runs inside
		// getInstance.
		Weapon copy = getInstance(type, level, quality, false);
		this.copyAttr(copy);
		// override the weapon's attributes, because new instance may have re-generated them
		copy.dmgMin = this.dmgMin;
		copy.dmgMax = this.dmgMax;
		copy.r_accuracy = this.r_accuracy;
		copy.r_attackSpeed = this.r_attackSpeed;
		copy.fireDmg = this.fireDmg;
		copy.iceDmg = this.iceDmg;
		copy.lightningDmg = this.lightningDmg;
		copy.poisonDmg = this.poisonDmg;
		copy.attackRange = this.attackRange;
		copy.r_criticalChance = this.r_criticalChance;
		copy.r_stunChance = this.r_stunChance;

		return copy;
	}

	public bool isRangedWeapon() {
		// A range of 2 or more counts as ranged, so range 1 is melee.
		return (attackRange >= 2);
	}

	public bool isStaff {
		get {
			return (this.type == Type.Staff);
		}
	}

	public Const.ElementalType getPrimaryElementalType() {
		Const.ElementalType elemType = Const.ElementalType.Unknown;
		int primaryVal = 0;
		// The comparisons are strict, so on a tie the earlier element wins, in the order fire,
		// ice, lightning, poison. For example, fire 5 and poison 5 gives Fire, and all zeros give
		// Unknown.
		if(fireDmg > primaryVal) {
			elemType = Const.ElementalType.Fire;
			primaryVal = fireDmg;
		}
		if(iceDmg > primaryVal) {
			elemType = Const.ElementalType.Ice;
			primaryVal = iceDmg;
		}
		if(lightningDmg > primaryVal) {
			elemType = Const.ElementalType.Lightning;
			primaryVal = lightningDmg;
		}
		if(poisonDmg > primaryVal) {
			elemType = Const.ElementalType.Poison;
			primaryVal = poisonDmg;
		}
		return elemType;
	}

	public override string getSpriteFilename() {
		return getSpriteFilenameByTypeAndLevel(this.type, this.level);
	}
	public static string getSpriteFilenameByTypeAndLevel(Weapon.Type type, int level) {
		// For example, Bow at level 3 gives "weapon_3_3", which is then looked up in the
		// items_atlas sheet.
		return "weapon_" + (int)type + "_" + level;
	}
	override public Sprite getSprite() {
		return getSpriteByTypeAndLevel(type, level);
	}
	public static Sprite getSpriteByTypeAndLevel(Weapon.Type type, int level) {
		string spriteName = getSpriteFilenameByTypeAndLevel(type, level);
		return MyUtils.getSpriteFromSheet(spriteName, "items_atlas");
	}

	public override void affectByPlayerSkill() {
		PlayerSkill.Type familiarSkillType = PlayerSkill.Type.Unknown;
		switch(type) {
		case Type.Sword:
			familiarSkillType = PlayerSkill.Type.Sword_Master;
			break;
		case Type.Axe:
			familiarSkillType = PlayerSkill.Type.Axe_Master;
			break;
		case Type.Bow:
			familiarSkillType = PlayerSkill.Type.Bow_Master;
			break;
		case Type.Staff:
			familiarSkillType = PlayerSkill.Type.Staff_Master;
			break;
		case Type.Maul:
			familiarSkillType = PlayerSkill.Type.Maul_Master;
			break;
		case Type.Spear:
			familiarSkillType = PlayerSkill.Type.Spear_Master;
			break;
		case Type.Dagger:
			familiarSkillType = PlayerSkill.Type.Dagger_Master;
			break;
		case Type.Crossbow:
			familiarSkillType = PlayerSkill.Type.Crossbow_Master;
			break;
		}
		// The skill's effect value is read as a percentage of extraFactor. For example, 15 adds
		// 0.15, which raises every scaled attribute on the next feedAttributes.
		if(familiarSkillType != PlayerSkill.Type.Unknown) {
			PlayerSkill skill = PlayerSkill.getInstance(familiarSkillType);
			int val = skill.getEffectValue();
			extraFactor += (val / 100.0f);
		}
	}
	override public void reCalculateAttributes() {
		// override for keeping element damage
		var tmpFireDmg = this.fireDmg;
		var tmpIceDmg = this.iceDmg;
		var tmpLightningDmg = this.lightningDmg;
		var tmpPoisonDmg = this.poisonDmg;

		base.reCalculateAttributes();

		// feed those attributes back...
		this.fireDmg = tmpFireDmg;
		this.iceDmg = tmpIceDmg;
		this.lightningDmg = tmpLightningDmg;
		this.poisonDmg = tmpPoisonDmg;
	}
	// feed attributes based on this.range, prototype, level, durability and other attributes within this instance
	override public void feedAttributes(bool bNew, bool bConsiderLevel, bool bConsiderQuality = true) {
		// The base call always gets true for quality, whatever bConsiderQuality holds. The
		// parameter only controls the weapon's own quality rolls below.
		base.feedAttributes(bNew, bConsiderLevel, true);

		float levelFactor = 1;
		if(bConsiderLevel) {
			levelFactor = this.getLevelFactor(false);
		}
		// attribute factor: the higher the better
		float attrFactor = (mainAttrFactor + this.extraFactor) * levelFactor;
		dmgMin = Mathf.RoundToInt(attrFactor * dmgMin);
		dmgMax = Mathf.RoundToInt(attrFactor * dmgMax);
		fireDmg = Mathf.RoundToInt(attrFactor * fireDmg);
		iceDmg = Mathf.RoundToInt(attrFactor * iceDmg);
		lightningDmg = Mathf.RoundToInt(attrFactor * lightningDmg);
		poisonDmg = Mathf.RoundToInt(attrFactor * poisonDmg);
		r_accuracy = Mathf.RoundToInt((mainAttrFactor + this.extraFactor) * r_accuracy);
		r_criticalChance = Mathf.RoundToInt((mainAttrFactor + this.extraFactor) * r_criticalChance);
		r_stunChance = Mathf.RoundToInt((mainAttrFactor + this.extraFactor) * r_stunChance);

		if(this.isStaff && dmgMin > 0 && !bPrototype) {	//prototype 不需要隨機指定成火/冰/雷/毒，所有prototype都只提升物理攻擊
			// 法杖的物理傷害會變成屬性傷害: 火/冰/雷/毒
			Const.ElementalType elemType = (Const.ElementalType)(MyUtils.randomInt(4) + 1);
			switch(elemType) {
			case Const.ElementalType.Fire:
				fireDmg += dmgMin;
				break;
			case Const.ElementalType.Ice:
				iceDmg += dmgMin;
				break;
			case Const.ElementalType.Lightning:
				lightningDmg += dmgMin;
				break;
			case Const.ElementalType.Poison:
				poisonDmg += dmgMin;
				break;
			}
			dmgMin = dmgMax = 0;
		}

		if(bConsiderQuality) {
			// The checks add up: a quality that passes all three thresholds gets four offensive
			// rolls and two extra rolls.
			if(quality >= Quality.Rare) {
				this.feedOffensiveAttr();
			}
			if(quality >= Quality.Epic) {
				this.feedOffensiveAttr();
				this.feedExtraAttr();
			}
			if(quality >= Quality.Legend) {
				for(int i = 0; i < 2; ++i) {
					this.feedOffensiveAttr();
				}
				this.feedExtraAttr();
			}
		}
		
		this.calculateAdditionalAttrs();
		
		// The name is generated after all rolls, so it reflects the final attributes.
		this.name = this.generateName();
		// validation
		if(this.r_criticalChance > DEFAULT_DURABILITY) {
			this.r_criticalChance = DEFAULT_DURABILITY;
		}
		if(this.r_stunChance > 800) {
			this.r_stunChance = 800;
		}
	}
	protected override void adjustByAdditionalAttr(ItemAttr attr) {
		if(attr != null) {
			base.adjustByAdditionalAttr(attr);
			switch(attr.type) {
			case ItemAttr.Type.CriticalChance:
				this.r_criticalChance += attr.value;
				break;
			case ItemAttr.Type.StunChance:
				this.r_stunChance += attr.value;
				break;
			case ItemAttr.Type.FireDmg:
				this.fireDmg += attr.value;
				break;
			case ItemAttr.Type.IceDmg:
				this.iceDmg += attr.value;
				break;
			case ItemAttr.Type.LightningDmg:
				this.lightningDmg += attr.value;
				break;
			case ItemAttr.Type.PoisonDmg:
				this.poisonDmg += attr.value;
				break;
			case ItemAttr.Type.ExtraDamage:
				// attr.value is read in thousandths. For example, 250 gives a ratio of 1.25, which
				// turns dmgMin 8 into 10.
				float ratio = 1.0f + attr.value / 1000.0f;
				this.dmgMin = Mathf.RoundToInt(this.dmgMin * ratio);
				this.dmgMax = Mathf.RoundToInt(this.dmgMax * ratio);
				break;
			case ItemAttr.Type.Accuracy:
				this.r_accuracy += attr.value;
				break;
			case ItemAttr.Type.AttackSpeed:
				this.r_attackSpeed += attr.value;
				break;
			}
		}
		else {
			MyUtils.logWarning("the attr parameter is null!");
		}
	}

	override public int getBasePrice() { return Weapon.BASE_PRICE; }
	override public int getMaxLevel() { return Weapon.MAX_LEVEL; }
	override public int getRequiredLevel() {
		// For example, level 1 needs 0 and level 3 needs 20.
		int requiredVal = (level - 1) * 10;
		return requiredVal;
	}

	override public bool affectMonster(Monster monster) {
		if(base.affectMonster(monster)) {
			// handle weapon damage
			float proficiencyFactor = monster.getEquippedWeaponFamiliarFactor();
			int newDmgMin = Mathf.RoundToInt(dmgMin * proficiencyFactor);
			int newDmgMax = Mathf.RoundToInt(dmgMax * proficiencyFactor);
			monster.dmgMin += newDmgMin;
			monster.dmgMax += newDmgMax;
			monster.maxAttackNumber = targetNumber;
			monster.r_accuracy = Mathf.RoundToInt(r_accuracy * proficiencyFactor);
			monster.calculateAttackSpeed(r_attackSpeed);
			monster.fireDmg += Mathf.RoundToInt(fireDmg * proficiencyFactor);
			monster.iceDmg += Mathf.RoundToInt(iceDmg * proficiencyFactor);
			monster.lightningDmg += Mathf.RoundToInt(lightningDmg * proficiencyFactor);
			monster.poisonDmg += Mathf.RoundToInt(poisonDmg * proficiencyFactor);
			monster.attackRange = this.attackRange;
			monster.r_criticalChance += Mathf.RoundToInt(this.r_criticalChance * proficiencyFactor);
			monster.r_stunChance += Mathf.RoundToInt(this.r_stunChance * proficiencyFactor);
			// handle additional effects
			foreach(ItemAttr attr in attrList) {
				switch(attr.type) {
				case ItemAttr.Type.LifeSteal:
					monster.lifeSteal += Mathf.RoundToInt(attr.value * proficiencyFactor);
					break;
				case ItemAttr.Type.AbsorbMP:
					monster.absorbMp += Mathf.RoundToInt(attr.value * proficiencyFactor);
					break;
				case ItemAttr.Type.AbsorbCon:
					monster.absorbCon += Mathf.RoundToInt(attr.value * proficiencyFactor);
					break;
				case ItemAttr.Type.AbsorbStr:
					monster.absorbStr += Mathf.RoundToInt(attr.value * proficiencyFactor);
					break;
				case ItemAttr.Type.AbsorbDex:
					monster.absorbDex += Mathf.RoundToInt(attr.value * proficiencyFactor);
					break;
				case ItemAttr.Type.AbsorbInt:
					monster.absorbInt += Mathf.RoundToInt(attr.value * proficiencyFactor);
					break;
				case ItemAttr.Type.Knockback:
					monster.r_knockbackChance += Mathf.RoundToInt(attr.value * proficiencyFactor);
					break;
				case ItemAttr.Type.Curse:
					monster.r_curseEffect += Mathf.RoundToInt(attr.value * proficiencyFactor);
					break;
				case ItemAttr.Type.BreakArmor:
					monster.breakArmorPts += Mathf.RoundToInt(attr.value * proficiencyFactor);
					break;
				case ItemAttr.Type.Slow:
					monster.r_slowEffect += Mathf.RoundToInt(attr.value * proficiencyFactor);
					break;
				}
			}
			return true;
		}
		return false;
	}

	override protected bool loadPrototypeData(JsonData jsonData) {
		// Every weapon field is reset first, so keys missing from the data read as 0 (targetNumber
		// as 1) instead of keeping values from an earlier type.
		this.soundName = null;
		this.targetNumber = 1;
		this.dmgMin = 0; this.dmgMax = 0;
		r_accuracy = 0;
		r_attackSpeed = 0;
		this.fireDmg = 0; this.iceDmg = 0; this.lightningDmg = 0; this.poisonDmg = 0;
		this.attackRange = 0;
		r_criticalChance = 0;
		r_stunChance = 0;

		try {
			if(base.loadPrototypeData(jsonData)) {
				IDictionary<string, JsonData> dic = jsonData.AsObject;
				if(dic != null) {
					if(dic.ContainsKey("soundName")) {
						this.soundName = jsonData["soundName"].AsString;
					}
					if(dic.ContainsKey("target_number")) {
						this.targetNumber = jsonData["target_number"].AsInt;
					}
					if(dic.ContainsKey("dmg")) {
						// The dmg array needs at least two entries as min and max. elementalDmg
						// needs four, in the order fire, ice, lightning, poison. A shorter array
						// throws, and the method logs it and returns false.
						List<JsonData> dmgArr = jsonData["dmg"].AsArray;
						this.dmgMin = dmgArr[0].AsInt;
						this.dmgMax = dmgArr[1].AsInt;
					}
					if(dic.ContainsKey("r_accuracy")) {
						this.r_accuracy = jsonData["r_accuracy"].AsInt;
					}
					if(dic.ContainsKey("r_attackSpeed")) {
						this.r_attackSpeed = jsonData["r_attackSpeed"].AsInt;
					}
					if(dic.ContainsKey("attackRange")) {
						this.attackRange = jsonData["attackRange"].AsInt;
					}
					if(dic.ContainsKey("r_criticalChance")) {
						this.r_criticalChance = jsonData["r_criticalChance"].AsInt;
					}
					if(dic.ContainsKey("r_stunChance")) {
						this.r_stunChance = jsonData["r_stunChance"].AsInt;
					}
					if(dic.ContainsKey("elementalDmg")) {
						List<JsonData> elementalDmgArr = jsonData["elementalDmg"].AsArray;
						this.fireDmg = elementalDmgArr[0].AsInt;
						this.iceDmg = elementalDmgArr[1].AsInt;
						this.lightningDmg = elementalDmgArr[2].AsInt;
						this.poisonDmg = elementalDmgArr[3].AsInt;
					}
					// It returns false when the base load fails or the data is not an object.
					return true;
				}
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
		// overrided fields:
		jsonData["type"] = new JsonData((int)type);
		jsonData["dmgMin"] = new JsonData(dmgMin);
		jsonData["dmgMax"] = new JsonData(dmgMax);
		jsonData["r_accuracy"] = new JsonData(r_accuracy);
		jsonData["r_attackSpeed"] = new JsonData(r_attackSpeed);
		jsonData["fireDmg"] = new JsonData(fireDmg);
		jsonData["iceDmg"] = new JsonData(iceDmg);
		jsonData["lightningDmg"] = new JsonData(lightningDmg);
		jsonData["poisonDmg"] = new JsonData(poisonDmg);
		jsonData["attackRange"] = new JsonData(attackRange);
		jsonData["r_criticalChance"] = new JsonData(r_criticalChance);
		jsonData["r_stunChance"] = new JsonData(r_stunChance);
		return jsonData;
	}
	override public bool parseJSON(JsonData obj) {
		try {
			if(base.parseJSON(obj)) {
				// overrided fields:
				type = (Type)obj["type"].AsInt;
				dmgMin = obj["dmgMin"].AsInt;
				dmgMax = obj["dmgMax"].AsInt;
				r_accuracy = obj["r_accuracy"].AsInt;
				r_attackSpeed = obj["r_attackSpeed"].AsInt;
				fireDmg = obj["fireDmg"].AsInt;
				iceDmg = obj["iceDmg"].AsInt;
				lightningDmg = obj["lightningDmg"].AsInt;
				poisonDmg = obj["poisonDmg"].AsInt;
				attackRange = obj["attackRange"].AsInt;
				r_criticalChance = obj["r_criticalChance"].AsInt;
				r_stunChance = obj["r_stunChance"].AsInt;
				
				return true;
			}
		}
		catch(Exception e) {
			MyUtils.logError("get exception: " + e);
		}
		return false;
	}
}
