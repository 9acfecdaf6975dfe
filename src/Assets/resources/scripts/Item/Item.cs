/*
 * Holds one item's numbers and everything derived from them. Prototype values loaded by
 * loadPrototypeData are scaled in place by feedAttributes from mainAttrFactor, extraFactor and the
 * level. Additional attributes in attrList are then added on top by adjustByAdditionalAttr.
 * Subclasses supply the type value, sprite, base price and maximum level through the virtual
 * members, and getType reaches them by testing for Weapon, Armor and Potion. Prices, costs and
 * experience grow with getBasePrice, the level and the quality, while toJSON and parseJSON keep
 * the computed values but not the prototype's materials. Monsters take an item's numbers through
 * affectMonster and affectMonsterBasicAttributes, and unaffectMonster takes back the part that
 * lasts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

// base of Weapon, Armor and Potion: prototype data, quality, factors, durability, prices and additional attributes
public class Item : MyJsonObject
{
	/// <summary>
	/// toJSON saves this as its integer value and parseJSON casts it back, so reordering the
	/// members changes what saved items load as.
	/// </summary>
	public enum Kind
	{
		Unknown = 0,
		Weapon,
		Armor,
		Potion,
	}

	/// <summary>
	/// Saved as an integer like Kind, and also compared by order: isEpic, affectByItemMaker,
	/// feedAttributes and getQualityExpFactor all rely on Dull &lt; Normal &lt; Magic &lt; Rare
	/// &lt; Epic &lt; Legend.
	/// </summary>
	public enum Quality
	{
		Unknown = 0,
		Dull,
		Normal,
		Magic,
		Rare,
		Epic,
		Legend,

		// aliases used by chests and jobs
		Average = Normal,
		/// <summary>
		/// Each alias has the same value as its target, so it compares, saves and prices exactly
		/// like it; Qlt1 means Normal, not Dull.
		/// </summary>
		Qlt1 = Normal,
		Qlt2 = Magic,
		Qlt3 = Rare,
		Qlt4 = Epic,
	}

	public const int DEFAULT_DURABILITY = 1000;	// also 100% for per-mille values
	/// <summary>
	/// Upper bound for maxDurability, enforced by verify and repairMaxDurability.
	/// </summary>
	public const int MAX_DURABILITY = 9990;
	/// <summary>
	/// getRemainedEnchantableCapacity subtracts the capacity used by attrList from this and floors
	/// the result at 0.
	/// </summary>
	public const int MAX_ENCHANT_CAPACITY = 10;
	/// <summary>
	/// The price level factor is this raised to level - 1: level 1 gives 1, level 3 gives 2.25.
	/// </summary>
	public const float PRICE_LEVEL_BASE = 1.5f;

	/// <summary>
	/// A fresh 32-hex-digit id per instance; parseJSON replaces it, and copyAttr leaves the
	/// target's own.
	/// </summary>
	public string guid = Guid.NewGuid().ToString("N");
	public Kind kind;
	/// <summary>
	/// verify counts Unknown as invalid unless bPrototype is set.
	/// </summary>
	public Quality quality = Quality.Unknown;
	/// <summary>
	/// verify, upgrade and assignLevelByOwner keep this within 1..getMaxLevel().
	/// </summary>
	public int level = 1;
	public string name;
	public string displayName;	// custom name given by the player
	public string filename;
	/// <summary>
	/// Written by evalPrice; getAcutalPrice multiplies this stored value, so it stays 0 until a
	/// price has been evaluated.
	/// </summary>
	public int price;

	/// <summary>
	/// At 0 the item is unavailable, and affectMonster and affectMonsterBasicAttributes then do
	/// nothing.
	/// </summary>
	public int durability = DEFAULT_DURABILITY;
	public int maxDurability = DEFAULT_DURABILITY;

	public float mainAttrFactor = 1f;	// main attributes (damage, ac, hp...)
	public float subAttrFactor = 1f;	// additional attributes
	/// <summary>
	/// Added to mainAttrFactor in feedAttributes and evalPrice and to subAttrFactor in
	/// getAttrFactor; it starts at 0 and only grows through the affectBy methods and
	/// increaseExtraAttr.
	/// </summary>
	public float extraFactor;			// from maker, skills, familiarity, transformer

	#region basic attributes
	/// <summary>
	/// After feedAttributes these hold scaled values, and feeding again multiplies whatever they
	/// currently hold.
	/// </summary>
	public int hp, mp;
	public int con, str, dex, inte;
	public int r_extraExp;
	#endregion

	public List<ItemAttr> attrList = new List<ItemAttr>();

	public int baseCraftedExp;
	public DateTime generatedTime = MyUtils.getNowDate();

	/// <summary>
	/// A prototype is exempt from the quality check in verify and never borrows materials in
	/// getMaterialsByLevel.
	/// </summary>
	public bool bPrototype;
	public bool bHasOwner;
	public bool bNotForSale;
	public bool bRecommended;
	public bool bTransformed;
	public bool bDisappear;

	/// <summary>
	/// owner and rack are also left out of toJSON, so a parsed item has neither until they are
	/// assigned.
	/// </summary>
	[NonSerialized]
	public Monster owner;
	[NonSerialized]
	public Rack rack;

	// prototype data
	protected int protoDurability = DEFAULT_DURABILITY;
	/// <summary>
	/// Filled only by loadPrototypeData and not saved by toJSON, so an item read back from JSON
	/// borrows these from its prototype in getMaterialsByLevel.
	/// </summary>
	protected Dictionary<ItemMaterial.Kind, int> materialNumbers = new Dictionary<ItemMaterial.Kind, int>();

	public Item() {}

	public override string ToString() {
		return "[Item: " + guid + "][" + kind + "][Lv" + level + "][" + name + "][" + quality + "][Dur: " + durability + "/" + maxDurability + "]";
	}

	#region kind helpers
	public bool isWeapon { get { return kind == Kind.Weapon; } }
	public bool isArmor { get { return kind == Kind.Armor; } }
	public bool isPotion { get { return kind == Kind.Potion; } }
	/// <summary>
	/// True for Epic and for Legend.
	/// </summary>
	public bool isEpic { get { return quality >= Quality.Epic; } }
	public bool isAvailable { get { return durability > 0; } }

	// the type value of the item within its kind (Weapon.Type, Armor.Type, Potion.Type)
	public static int getType(Item item) {
		// Any other Item yields 0, which reCalculateAttributes and getMaterialsByLevel treat as
		// having no prototype.
		if (item is Weapon) return (int)((Weapon)item).type;
		if (item is Armor) return (int)((Armor)item).type;
		if (item is Potion) return (int)((Potion)item).type;
		return 0;
	}

	public static Sprite getSpriteByTypeAndLevel(Kind aKind, int type, int aLevel) {
		switch (aKind) {
		case Kind.Weapon: return Weapon.getSpriteByTypeAndLevel((Weapon.Type)type, aLevel);
		case Kind.Armor: return Armor.getSpriteByTypeAndLevel((Armor.Type)type, aLevel);
		case Kind.Potion: return Potion.getSpriteByTypeAndLevel((Potion.Type)type, aLevel);
		}
		// An Unknown kind has no sprite.
		return null;
	}

	public static bool isLearnedPrototype(Kind aKind, int type, int aLevel) {
		switch (aKind) {
		case Kind.Weapon: return GameData.instance.isLearnedWeaponPrototype((Weapon.Type)type, aLevel);
		case Kind.Armor: return GameData.instance.isLearnedArmorPrototype((Armor.Type)type, aLevel);
		case Kind.Potion: return GameData.instance.isLearnedPotionPrototype((Potion.Type)type, aLevel);
		}
		return false;
	}

	public bool isLearnedPrototype() {
		return isLearnedPrototype(kind, getType(this), level);
	}
	#endregion

	#region quality
	public static Quality getRandomQuality() {
		// Thresholds are cumulative: r below 5 gives Epic, 5 to 14 Rare, 15 to 39 Magic, and
		// anything else Normal, so r = 20 gives Magic.
		int r = MyUtils.randomInt(100);
		if (r < 5) return Quality.Epic;
		if (r < 15) return Quality.Rare;
		if (r < 40) return Quality.Magic;
		return Quality.Normal;
	}

	public static Color getColorByQuality(Quality q) {
		switch (q) {
		case Quality.Dull: return new Color(0.6f, 0.6f, 0.6f);
		case Quality.Magic: return new Color(0.35f, 0.6f, 1f);
		case Quality.Rare: return new Color(1f, 0.85f, 0.2f);
		case Quality.Epic: return new Color(0.75f, 0.4f, 1f);
		case Quality.Legend: return new Color(1f, 0.5f, 0.1f);
		}
		return Color.white;
	}

	public Color getColorByQuality() {
		return getColorByQuality(quality);
	}

	// text color on a quality icon filled with getColorByQuality()
	public static Color getIconColorByQuality(Quality q) {
		// Black text goes on the white Normal and Unknown fills and the bright Rare fill; white
		// text goes on the rest.
		return (q == Quality.Rare || q == Quality.Normal || q == Quality.Unknown) ? Color.black : Color.white;
	}

	// name color by the number of additional attributes
	public Color getColorByAttrCount() {
		// Uses the quality colours as bands: 4 attributes give the Rare colour, 0 the Normal one.
		int cnt = attrList.Count;
		if (cnt >= 5) return getColorByQuality(Quality.Epic);
		if (cnt >= 3) return getColorByQuality(Quality.Rare);
		if (cnt >= 1) return getColorByQuality(Quality.Magic);
		return getColorByQuality(Quality.Normal);
	}

	public static string getQualityString(Quality q, Kind aKind) {
		string key = null;
		switch (q) {
		case Quality.Dull: key = "DULL"; break;
		case Quality.Normal: key = "NORMAL"; break;
		// A Magic potion is labelled S_QUALITY_SUPERIOR instead of S_QUALITY_MAGIC.
		case Quality.Magic: key = (aKind == Kind.Potion) ? "SUPERIOR" : "MAGIC"; break;
		case Quality.Rare: key = "RARE"; break;
		case Quality.Epic: key = "EPIC"; break;
		case Quality.Legend: key = "LEGEND"; break;
		// Unknown returns an empty string without any lookup.
		default: return string.Empty;
		}
		return MyUtils.getString("S_QUALITY_" + key);
	}

	public void decideQuality() {
		quality = getRandomQuality();
	}

	public void decideFactors() {
		// Each factor is redrawn between 0.8 and 1.2, so the same prototype can come out up to 20%
		// weaker or stronger.
		mainAttrFactor = MyUtils.randomWithin(0.8f, 1.2f);
		subAttrFactor = MyUtils.randomWithin(0.8f, 1.2f);
	}
	#endregion

	#region virtuals of each kind
	public virtual void initWithTypeValue(int typeVal) {}
	public virtual void init() {}
	public virtual string getDefaultName() { return name; }
	public virtual float getDisplayScale() { return 1f; }
	/// <summary>
	/// A filename of "sword" at level 3 gives "sword_3".
	/// </summary>
	public virtual string getSpriteFilename() { return filename + "_" + level; }
	public virtual Sprite getSprite() { return MyUtils.getSpriteFromSheet(getSpriteFilename(), "items_atlas"); }
	public virtual void affectByPlayerSkill() {}
	public virtual int getBasePrice() { return 100; }
	public virtual int getMaxLevel() { return 10; }
	/// <summary>
	/// Level 1 needs 0 and level 4 needs 30.
	/// </summary>
	public virtual int getRequiredLevel() { return (level - 1) * 10; }

	public virtual string generateName() {
		string baseName = getDefaultName();
		if (attrList.Count == 0) {
			return baseName;
		}
		// Only the first additional attribute picks the adjective, however many there are.
		ItemAttr.Type attrType = attrList[0].type;
		string adj = MyUtils.getString(ItemAttr.getRelatedAdjString(attrType));
		// Asian languages join the adjective to the name without a space.
		if (GameManager.isAsiaLanguage()) {
			return adj + baseName;
		}
		if (ItemAttr.isEnglishSuffixName(attrType)) {
			return baseName + " " + adj;
		}
		return adj + " " + baseName;
	}
	#endregion

	public string getName() {
		// An empty player-given name counts as none and falls back to name.
		return string.IsNullOrEmpty(displayName) ? name : displayName;
	}

	#region factors
	public void affectByItemMaker() {
		ItemMaker maker = null;
		switch (kind) {
		case Kind.Weapon: maker = GameData.instance.weaponMaker; break;
		case Kind.Armor: maker = GameData.instance.armorMaker; break;
		case Kind.Potion: maker = GameData.instance.potionMaker; break;
		}
		// The Epic roll only ever raises quality, so a Legend item is never lowered to Epic.
		if (maker != null) {
			extraFactor += maker.getExtraQualityFactor();
			// epic chance in per mille
			if (quality < Quality.Epic && MyUtils.randomInt(1000) < maker.getEpicItemChance()) {
				quality = Quality.Epic;
			}
		}
	}

	// the more the player crafted the prototype, the better
	public void affectByFamiliarity() {
		int familiar = GameData.instance.getPrototypeFamiliar(kind, getType(this), level);
		// A familiarity of 4 adds 0.2 to extraFactor.
		extraFactor += familiar * 0.05f;
	}

	public void increaseExtraAttr(float val) {
		extraFactor += val;
		// Attributes are rebuilt before pricing so that evalPrice prices the item with the new
		// extraFactor.
		reCalculateAttributes();
		evalPrice(true);
	}

	// bSubAttr: for the additional attributes, else for the main ones
	public float getLevelFactor(bool bSubAttr) {
		if (bSubAttr) {
			// The level raises additional attributes more gently than the main ones: at level 3
			// this gives 2, while the main factor is 3.
			return 1f + (level - 1) * 0.5f;
		}
		return level;
	}

	public float getAttrFactor() {
		// With subAttrFactor 1.0, extraFactor 0.2 and level 3 this gives (1.0 + 0.2) * 2 = 2.4.
		return (subAttrFactor + extraFactor) * getLevelFactor(true);
	}

	public float getPriceLevelFactor() {
		return getPriceLevelFactor(level);
	}

	private static float getPriceLevelFactor(int aLevel) {
		return Mathf.Pow(PRICE_LEVEL_BASE, aLevel - 1);
	}
	#endregion

	#region attributes
	protected virtual bool loadPrototypeData(JsonData jsonData) {
		if (jsonData == null) {
			return false;
		}
		try {
			IDictionary<string, JsonData> dic = jsonData.AsObject;
			// Every missing key falls back to null, 0 or DEFAULT_DURABILITY, so a sparse prototype
			// entry still loads.
			filename = dic.ContainsKey("filename") ? jsonData["filename"].AsString : null;
			hp = dic.ContainsKey("hp") ? jsonData["hp"].AsInt : 0;
			mp = dic.ContainsKey("mp") ? jsonData["mp"].AsInt : 0;
			con = dic.ContainsKey("con") ? jsonData["con"].AsInt : 0;
			str = dic.ContainsKey("str") ? jsonData["str"].AsInt : 0;
			dex = dic.ContainsKey("dex") ? jsonData["dex"].AsInt : 0;
			inte = dic.ContainsKey("inte") ? jsonData["inte"].AsInt : 0;
			r_extraExp = dic.ContainsKey("r_extraExp") ? jsonData["r_extraExp"].AsInt : 0;
			protoDurability = dic.ContainsKey("durability") ? jsonData["durability"].AsInt : DEFAULT_DURABILITY;

			// Cleared first so materials from an earlier prototype don't linger when the entry
			// lists none.
			materialNumbers.Clear();
			if (dic.ContainsKey("materials")) {
				foreach (KeyValuePair<string, JsonData> pair in jsonData["materials"].AsObject) {
					// Names match case-insensitively; an unknown name throws, which ends in the
					// catch and a false result while fields already set here keep their new
					// values.
					ItemMaterial.Kind mKind = (ItemMaterial.Kind)Enum.Parse(typeof(ItemMaterial.Kind), pair.Key, true);
					materialNumbers[mKind] = pair.Value.AsInt;
				}
			}
			return true;
		}
		catch (Exception e) {
			MyUtils.logError("get exception: " + e);
		}
		return false;
	}

	// bNotify: a new item (full durability, fresh attributes); bMultiMsg: consider the level; bFeedSubCategory: consider the quality
	public virtual void feedAttributes(bool bNotify, bool bMultiMsg, bool bFeedSubCategory) {
		if (bNotify) {
			// A new item starts at full prototype durability and with no additional attributes.
			durability = maxDurability = protoDurability;
			attrList.Clear();
		}
		// Without bMultiMsg the level is ignored and only the factors scale the values.
		float levelFactor = bMultiMsg ? getLevelFactor(false) : 1f;
		// With mainAttrFactor 1.1, extraFactor 0.1 and level 3, factor is 3.6, so a prototype hp
		// of 10 becomes 36.
		float factor = (mainAttrFactor + extraFactor) * levelFactor;
		hp = Mathf.RoundToInt(factor * hp);
		mp = Mathf.RoundToInt(factor * mp);
		con = Mathf.RoundToInt(factor * con);
		str = Mathf.RoundToInt(factor * str);
		dex = Mathf.RoundToInt(factor * dex);
		inte = Mathf.RoundToInt(factor * inte);
		// Extra experience scales with the factors but never with the level.
		r_extraExp = Mathf.RoundToInt((mainAttrFactor + extraFactor) * r_extraExp);

		// a magic equipment gets an extra attribute
		if (bFeedSubCategory && bNotify && !isPotion && quality >= Quality.Magic) {
			// Needs both bFeedSubCategory and bNotify, and adds a single attribute whatever the
			// quality is above Magic.
			feedExtraAttr();
		}
	}

	// reload the prototype and feed everything again, keeping the additional attributes
	public virtual void reCalculateAttributes() {
		// An item with no prototype type is left untouched.
		int typeVal = getType(this);
		if (typeVal != 0) {
			// Wear and raised maximums are saved around the reload so they survive whatever
			// initWithTypeValue sets.
			int dur = durability, maxDur = maxDurability;
			initWithTypeValue(typeVal);
			// Existing attrList entries are kept but not added back onto the stats here;
			// calculateAdditionalAttrs does that.
			feedAttributes(false, true, false);
			durability = dur;
			maxDurability = maxDur;
		}
	}

	public void feedOffensiveAttr() {
		// The attribute's strength follows getAttrFactor, so higher levels and factors roll
		// stronger attributes.
		attrList.Add(ItemAttr.getRandomOffensiveInstance(getAttrFactor()));
	}

	public void feedExtraAttr() {
		attrList.Add(ItemAttr.getRandomExtraInstance(getAttrFactor()));
	}

	// enchant: add an attribute and apply it at once
	public void feedNewAttr(ItemAttr.Type attrType) {
		// Unlike feedExtraAttr, the value is added to the stats at once, and the name is
		// regenerated; displayName is left as it is.
		ItemAttr attr = ItemAttr.getInstance(attrType, getAttrFactor());
		attrList.Add(attr);
		adjustByAdditionalAttr(attr);
		name = generateName();
	}

	public void calculateAdditionalAttrs() {
		// Adds onto the current stats, so running it twice over the same attributes counts them
		// twice.
		foreach (ItemAttr attr in attrList) {
			adjustByAdditionalAttr(attr);
		}
	}

	protected virtual void adjustByAdditionalAttr(ItemAttr attr) {
		// Types not listed here change nothing at this level.
		switch (attr.type) {
		case ItemAttr.Type.ExtraHp: hp += attr.value; break;
		case ItemAttr.Type.ExtraMp: mp += attr.value; break;
		case ItemAttr.Type.ExtraCon: con += attr.value; break;
		case ItemAttr.Type.ExtraStr: str += attr.value; break;
		case ItemAttr.Type.ExtraDex: dex += attr.value; break;
		case ItemAttr.Type.ExtraInt: inte += attr.value; break;
		case ItemAttr.Type.ExtraExp: r_extraExp += attr.value; break;
		}
	}

	public bool hasAttr(ItemAttr.Type attrType) {
		return attrList.Exists(a => a.type == attrType);
	}

	public Dictionary<ItemAttr.Type, int> getOverallAttrValueDic() {
		Dictionary<ItemAttr.Type, int> dic = new Dictionary<ItemAttr.Type, int>();
		foreach (ItemAttr attr in attrList) {
			int val;
			// A missing type leaves val at 0, so duplicates are summed: ExtraStr 3 and ExtraStr 4
			// give 7.
			dic.TryGetValue(attr.type, out val);
			dic[attr.type] = val + attr.value;
		}
		return dic;
	}

	public int getAttrConsumedCapacity() {
		int total = 0;
		foreach (ItemAttr attr in attrList) {
			total += attr.getConsumedEnchantCapacity();
		}
		return total;
	}

	public int getRemainedEnchantableCapacity() {
		// A consumed capacity of 12 gives 0, not -2.
		return Mathf.Max(0, MAX_ENCHANT_CAPACITY - getAttrConsumedCapacity());
	}

	protected void copyAttr(Item target) {
		target.name = name;
		target.displayName = displayName;
		target.filename = filename;
		target.price = price;
		target.durability = durability;
		target.maxDurability = maxDurability;
		target.mainAttrFactor = mainAttrFactor;
		target.subAttrFactor = subAttrFactor;
		target.extraFactor = extraFactor;
		target.hp = hp; target.mp = mp;
		target.con = con; target.str = str; target.dex = dex; target.inte = inte;
		target.r_extraExp = r_extraExp;
		target.baseCraftedExp = baseCraftedExp;
		target.generatedTime = generatedTime;
		target.bNotForSale = bNotForSale;
		target.bTransformed = bTransformed;
		// The target gets its own new attribute objects, so later changes to either list don't
		// reach the other; guid, kind, quality, level, bPrototype and bHasOwner are not copied.
		target.attrList = new List<ItemAttr>();
		foreach (ItemAttr attr in attrList) {
			target.attrList.Add(new ItemAttr { type = attr.type, factor = attr.factor, value = attr.value });
		}
	}

	// items for arena: the level follows the owner's level
	public void assignLevelByOwner() {
		if (owner != null) {
			// A level-35 owner gives weapons and armour level 4 (35 / 10 + 1) and potions level 2
			// (35 / 20 + 1), by integer division.
			int lv = owner.level / (isPotion ? 20 : 10) + 1;
			level = Mathf.Clamp(lv, 1, getMaxLevel());
			reCalculateAttributes();
		}
	}

	public bool verify(bool bAdjust) {
		bool bOk = true;
		int maxLv = getMaxLevel();
		// With bAdjust false the item is only checked and reported, never changed.
		if (level < 1 || level > maxLv) {
			bOk = false;
			if (bAdjust) level = Mathf.Clamp(level, 1, maxLv);
		}
		if (maxDurability <= 0 || maxDurability > MAX_DURABILITY) {
			bOk = false;
			if (bAdjust) maxDurability = Mathf.Clamp(maxDurability, 1, MAX_DURABILITY);
		}
		// This runs after maxDurability has been clamped, so durability is capped at the corrected
		// maximum.
		if (durability > maxDurability) {
			bOk = false;
			if (bAdjust) durability = maxDurability;
		}
		if (quality == Quality.Unknown && !bPrototype) {
			bOk = false;
			if (bAdjust) quality = Quality.Normal;
		}
		if (!bOk) {
			MyUtils.logWarning("item verification failed: " + this);
		}
		return bOk;
	}
	#endregion

	#region monster
	public void affectMonsterBasicAttributes(Monster monster) {
		// Equipment applies its basic attributes here; a potion applies them in affectPotionEffect
		// instead.
		if (monster != null && isAvailable) {
			monster.con += con;
			monster.str += str;
			monster.dex += dex;
			monster.inte += inte;
		}
	}

	public virtual bool affectMonster(Monster monster) {
		if (monster == null || !isAvailable) {
			return false;
		}
		if (isPotion) {
			// restore, and the potion's effect lasts until unaffectMonster
			monster.hp += hp;
			monster.mp += mp;
			affectPotionEffect(monster, 1);
		}
		else {
			// Equipment raises both the maximum and the current hp and mp.
			monster.maxHp += hp; monster.hp += hp;
			monster.maxMp += mp; monster.mp += mp;
		}
		monster.r_extraExp += r_extraExp;
		return true;
	}

	public void unaffectMonster(Monster monster) {
		if (monster != null) {
			// Only extra experience and potion effects are taken back; hp and mp given by
			// affectMonster stay.
			monster.r_extraExp -= r_extraExp;
			if (isPotion) {
				affectPotionEffect(monster, -1);
			}
		}
	}

	/// <summary>
	/// Only Potions change anything, and sign 1 adds the same amounts that sign -1 removes, so the
	/// potion's values must not change between the two calls.
	/// </summary>
	private void affectPotionEffect(Monster m, int sign) {
		Potion p = this as Potion;
		if (p == null) {
			return;
		}
		m.con += sign * con; m.str += sign * str; m.dex += sign * dex; m.inte += sign * inte;
		m.dmgMin += sign * p.dmg; m.dmgMax += sign * p.dmg;
		m.r_accuracy += sign * p.r_accuracy;
		m.r_criticalChance += sign * p.r_criticalChance;
		m.ac += sign * p.ac;
		m.r_dodgeChance += sign * p.r_dodgeChance;
		m.r_fireResist += sign * p.r_fireResist;
		m.r_iceResist += sign * p.r_iceResist;
		m.r_lightningResist += sign * p.r_lightningResist;
		m.r_poisonResist += sign * p.r_poisonResist;
		m.regenHp += sign * p.regenHp;
		m.regenMp += sign * p.regenMp;
	}

	// a consumed item: its effect begins / ends on the owner
	public void onStart() {
		// The item is marked to disappear even when affectMonster refuses because there is no
		// owner or no durability.
		bDisappear = true;
		affectMonster(owner);
	}

	public void onEnd() {
		unaffectMonster(owner);
	}

	public void decreaseDurability(int val) {
		// An Indestructible attribute makes wear do nothing.
		if (hasAttr(ItemAttr.Type.Indestructible)) {
			return;
		}
		// Floored at 0, which makes the item unavailable rather than negative.
		durability = Mathf.Max(0, durability - val);
	}

	public void repair() {
		durability = maxDurability;
	}

	public void repairMaxDurability() {
		// Each repair adds 100 to the maximum: 9950 becomes 9990, the cap.
		maxDurability = Mathf.Min(MAX_DURABILITY, maxDurability + DEFAULT_DURABILITY / 10);
		durability = maxDurability;
	}

	public int getElapsedSecondsFromGeneratedTime() {
		return MyUtils.getElapsedSeconds(generatedTime);
	}
	#endregion

	#region prices and costs
	private float getQualityPriceFactor() {
		switch (quality) {
		case Quality.Dull: return 0.5f;
		case Quality.Magic: return 1.5f;
		case Quality.Rare: return 2f;
		case Quality.Epic: return 3f;
		case Quality.Legend: return 5f;
		}
		return 1f;
	}

	// the value of the item; bUpdate: replace the price already evaluated
	public int evalPrice(bool bUpdate = true) {
		// Base 100, level 2 (1.5), factors 1.0 + 0 and Magic (1.5) give 225; a consumed capacity
		// of 2 makes it 270, and durability 600/1000 makes it 216.
		float val = getBasePrice() * getPriceLevelFactor() * (mainAttrFactor + extraFactor) * getQualityPriceFactor();
		val *= 1f + 0.1f * getAttrConsumedCapacity();
		if (!isPotion && maxDurability > 0) {
			// 0.5f * durability is a float before dividing, so the ratio isn't truncated; a broken
			// item still keeps half its value.
			val *= 0.5f + 0.5f * durability / maxDurability;
		}
		// Even a worthless item is valued at 1 at least.
		int result = Mathf.Max(1, Mathf.RoundToInt(val));
		// With bUpdate false the stored price is filled only when it is still 0.
		if (bUpdate || price == 0) {
			price = result;
		}
		return result;
	}

	// the shop sells with the best checkout counter's factor
	public float getSellingFactor() {
		if (GameScene.instance != null) {
			// Without a scene there is no counter, so items sell at their plain price.
			return GameScene.instance.getHighestSellingFactor();
		}
		return 1f;
	}

	// sold at a given checkout counter, else with the best one
	public int getAcutalPrice(Equipment counter = null) {
		float factor = (counter != null) ? counter.getSellingFactor() : getSellingFactor();
		// A price of 200 at a counter factor of 1.2 sells for 240.
		return Mathf.RoundToInt(price * factor);
	}

	protected int getCraftCost() {
		// Half the level-scaled base price: base 100 at level 2 costs 75.
		return Mathf.RoundToInt(getBasePrice() * getPriceLevelFactor() / 2);
	}

	public int getRepairCost() {
		int lost = maxDurability - durability;
		// Nothing to pay when nothing is lost, and a zero maximum is kept out of the division.
		if (lost <= 0 || maxDurability <= 0) {
			return 0;
		}
		// Base 100 at level 1 with 250 of 1000 lost gives 30 * 250 / 1000 = 7.5, rounded up to 8.
		return Mathf.CeilToInt(getBasePrice() * getPriceLevelFactor() * 0.3f * lost / maxDurability);
	}

	// bBottomPrice: what the shop pays, otherwise what the owner pays
	public int getAdvanceRepairCost(bool bBottomPrice = false) {
		int cost = Mathf.RoundToInt(getBasePrice() * getPriceLevelFactor() * 0.5f);
		// Integer division: 75 becomes 37 for the shop.
		return bBottomPrice ? cost / 2 : cost;
	}

	public int getUpgradeCost() {
		// Priced at the next level's factor: base 100 at level 1 costs 100 * 1.5 / 2 = 75.
		return Mathf.RoundToInt(getBasePrice() * getPriceLevelFactor(level + 1) / 2);
	}

	public int getEnchantCost(ItemAttr.Type attrType = ItemAttr.Type.Unknown) {
		// Each capacity already used makes enchanting dearer: base 100, level 1 and 2 used give
		// 60, then multiplied by the new attribute's capacity.
		float cost = getBasePrice() * getPriceLevelFactor() * 0.2f * (1 + getAttrConsumedCapacity());
		return Mathf.RoundToInt(cost * ItemAttr.getConsumedEnchantCapacity(attrType));
	}

	public int getEnchantMaterialNumber(ItemAttr.Type attrType) {
		// Integer division: 4 used capacity gives 1 + 1 = 2, times the attribute's capacity.
		return ItemAttr.getConsumedEnchantCapacity(attrType) * (1 + getAttrConsumedCapacity() / 3);
	}

	public void upgrade(int lv) {
		// The clamp keeps the level within 1..getMaxLevel() for negative steps too.
		level = Mathf.Clamp(level + lv, 1, getMaxLevel());
		reCalculateAttributes();
		evalPrice(true);
	}

	private float getQualityExpFactor() {
		// Each quality step above Normal adds 0.5: Epic gives 2.5, and Dull or Normal give 1.
		return 1f + Mathf.Max(0, (int)quality - (int)Quality.Normal) * 0.5f;
	}

	public int getCraftedExp() {
		// baseCraftedExp 40 at level 3 and Rare quality gives 40 * 2 * 1.5 = 120.
		return Mathf.RoundToInt(baseCraftedExp * getLevelFactor(true) * getQualityExpFactor());
	}

	public int getRepairExp() {
		// baseCraftedExp 20 at level 3 gives 6, and never less than 1.
		return Mathf.Max(1, Mathf.RoundToInt(baseCraftedExp * 0.1f * level));
	}

	public int getUpgradeExp() {
		return Mathf.RoundToInt(baseCraftedExp * 0.5f * getLevelFactor(true));
	}

	public int getEnchantedExp() {
		return Mathf.RoundToInt(baseCraftedExp * 0.3f * getLevelFactor(true));
	}
	#endregion

	#region materials
	private Dictionary<ItemMaterial.Type, int> getMaterialsByLevel(int aLevel) {
		// An item read back from JSON has no materials, so they are borrowed from its prototype.
		if (materialNumbers.Count == 0 && !bPrototype && getType(this) != 0) {
			// loaded from a record: take them from the prototype
			Item proto = GameManager.getPrototypeItem(this);
			if (proto != null && proto != this) {
				// After this both items hold the same dictionary object.
				materialNumbers = proto.materialNumbers;
			}
		}
		Dictionary<ItemMaterial.Type, int> dic = new Dictionary<ItemMaterial.Type, int>();
		foreach (KeyValuePair<ItemMaterial.Kind, int> pair in materialNumbers) {
			int typeBase = 0;
			int maxLv = ItemMaterial.TOTAL_LEVEL;
			switch (pair.Key) {
			case ItemMaterial.Kind.Wood: typeBase = (int)ItemMaterial.Type.Wood_1; break;
			case ItemMaterial.Kind.Ore: typeBase = (int)ItemMaterial.Type.Ore_1; break;
			case ItemMaterial.Kind.Herb: typeBase = (int)ItemMaterial.Type.Herb_1; maxLv = ItemMaterial.TOTAL_LEVEL_HERB; break;
			}
			if (typeBase > 0 && pair.Value > 0) {
				// The material tier follows the level, clamped to the kind's tier count: Wood at
				// level 3 gives Wood_1 + 2.
				dic[(ItemMaterial.Type)(typeBase + Mathf.Clamp(aLevel, 1, maxLv) - 1)] = pair.Value;
			}
		}
		return dic;
	}

	public Dictionary<ItemMaterial.Type, int> getMaterials() {
		return getMaterialsByLevel(level);
	}

	public Dictionary<ItemMaterial.Type, int> getMaterialsForUpgrade() {
		return getMaterialsByLevel(level + 1);
	}

	public Dictionary<ItemMaterial.Type, int> getMaterialsForDecompose() {
		Dictionary<ItemMaterial.Type, int> dic = getMaterials();
		List<ItemMaterial.Type> keys = new List<ItemMaterial.Type>(dic.Keys);
		foreach (ItemMaterial.Type t in keys) {
			// Halved with integer division but at least 1: 5 gives 2 and 1 stays 1.
			dic[t] = Mathf.Max(1, dic[t] / 2);
		}
		return dic;
	}

	// pay the crafting cost and the materials
	public bool consumeResource() {
		int cost = getCraftCost();
		// Money and every material are checked before anything is taken, so a failure leaves the
		// player's resources unchanged.
		if (GameData.instance.playerData.money < cost) {
			return false;
		}
		Dictionary<ItemMaterial.Type, int> mats = getMaterials();
		foreach (KeyValuePair<ItemMaterial.Type, int> pair in mats) {
			if (GameData.instance.getMaterialNumber(pair.Key) < pair.Value) {
				return false;
			}
		}
		foreach (KeyValuePair<ItemMaterial.Type, int> pair in mats) {
			GameData.instance.decreaseMaterial(pair.Key, pair.Value);
		}
		GameData.instance.decreaseMoney(cost, false);
		return true;
	}
	#endregion

	#region json
	public override JsonData toJSON() {
		JsonData jsonData = new JsonData();
		jsonData["guid"] = new JsonData(guid);
		jsonData["kind"] = new JsonData((int)kind);
		jsonData["quality"] = new JsonData((int)quality);
		jsonData["level"] = new JsonData(level);
		jsonData["name"] = new JsonData(name);
		// A null display name is left out, and parseJSON then reads back null.
		if (displayName != null) {
			jsonData["displayName"] = new JsonData(displayName);
		}
		jsonData["filename"] = new JsonData(filename);
		jsonData["price"] = new JsonData(price);
		jsonData["durability"] = new JsonData(durability);
		jsonData["maxDurability"] = new JsonData(maxDurability);
		jsonData["mainAttrFactor"] = new JsonData((double)mainAttrFactor);
		jsonData["subAttrFactor"] = new JsonData((double)subAttrFactor);
		jsonData["extraFactor"] = new JsonData((double)extraFactor);
		jsonData["hp"] = new JsonData(hp);
		jsonData["mp"] = new JsonData(mp);
		jsonData["con"] = new JsonData(con);
		jsonData["str"] = new JsonData(str);
		jsonData["dex"] = new JsonData(dex);
		jsonData["inte"] = new JsonData(inte);
		jsonData["r_extraExp"] = new JsonData(r_extraExp);
		jsonData["baseCraftedExp"] = new JsonData(baseCraftedExp);
		jsonData["generatedTime"] = new JsonData(MyUtils.getTimestamp(generatedTime));
		jsonData["bNotForSale"] = new JsonData(bNotForSale);
		jsonData["bTransformed"] = new JsonData(bTransformed);
		JsonData attrs = new JsonData();
		attrs.SetJsonType(JsonType.Array);
		foreach (ItemAttr attr in attrList) {
			attrs.Add(attr.toJSON());
		}
		jsonData["attrList"] = attrs;
		return jsonData;
	}

	public override bool parseJSON(JsonData jsonData) {
		try {
			IDictionary<string, JsonData> dic = jsonData.AsObject;
			// These keys are required: a missing one throws and ends in the catch, and fields
			// assigned before it keep their new values.
			guid = dic["guid"].AsString;
			kind = (Kind)dic["kind"].AsInt;
			quality = (Quality)dic["quality"].AsInt;
			level = dic["level"].AsInt;
			name = dic["name"].AsString;
			displayName = dic.ContainsKey("displayName") ? dic["displayName"].AsString : null;
			filename = dic["filename"].AsString;
			price = dic["price"].AsInt;
			durability = dic["durability"].AsInt;
			maxDurability = dic["maxDurability"].AsInt;
			mainAttrFactor = dic["mainAttrFactor"].AsFloat;
			subAttrFactor = dic["subAttrFactor"].AsFloat;
			extraFactor = dic["extraFactor"].AsFloat;
			hp = dic["hp"].AsInt;
			mp = dic["mp"].AsInt;
			con = dic["con"].AsInt;
			str = dic["str"].AsInt;
			dex = dic["dex"].AsInt;
			inte = dic["inte"].AsInt;
			r_extraExp = dic["r_extraExp"].AsInt;
			if (dic.ContainsKey("baseCraftedExp")) {
				baseCraftedExp = dic["baseCraftedExp"].AsInt;
			}
			if (dic.ContainsKey("generatedTime")) {
				// The JSON value's text is parsed as a "yyyy-MM-dd HH:mm:ss" timestamp.
				generatedTime = MyUtils.parseTimestamp(dic["generatedTime"].ToString(), "yyyy-MM-dd HH:mm:ss");
			}
			bNotForSale = dic.ContainsKey("bNotForSale") && dic["bNotForSale"].AsBool;
			bTransformed = dic.ContainsKey("bTransformed") && dic["bTransformed"].AsBool;
			// The list is replaced, not appended to, and entries whose parseJSON fails are
			// skipped.
			attrList = new List<ItemAttr>();
			if (dic.ContainsKey("attrList")) {
				foreach (JsonData attrData in dic["attrList"].AsArray) {
					ItemAttr attr = new ItemAttr();
					if (attr.parseJSON(attrData)) {
						attrList.Add(attr);
					}
				}
			}
			return true;
		}
		catch (Exception e) {
			MyUtils.logError("get exception: " + e);
		}
		return false;
	}
	#endregion
}
