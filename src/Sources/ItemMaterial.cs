/*
 * Represents a collectable crafting material whose enum value encodes both its kind and its level:
 * wood, ore and herb types sit in blocks starting at 100, 200 and 300, and special types start at
 * 400. Static helpers classify a type by its range and derive its level, sprite name, localized
 * name, description, price and related item attributes, or pick random types. getInstance builds
 * the scene object from a prefab. When the object is collected, the count and the bookkeeping go
 * to GameData, split by whether it lives in an adventure scene or a game scene.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemMaterial : CollectableObject {
	/// <summary>
	/// Coarse category derived from Type by getKindByType; Unknown is kept for values outside every
	/// range.
	/// </summary>
	public enum Kind
	{
		Unknown,
		Wood,
		Ore,
		Herb,
		Special,
	}

	/// <summary>
	/// Values are grouped by TYPE_GAP so that a level is the offset from the block's first value
	/// plus one; e.g. Ore_3 is 202, giving level 3. Specials run consecutively from 400 to 427, and
	/// getSpecialMaterialTypeList and getRandomSpecialType both rely on that run being unbroken.
	/// </summary>
	public enum Type
	{
		Unknown,
		
		Wood_1 = 100,
		Wood_2, Wood_3, Wood_4, Wood_5,
		Wood_6, Wood_7, Wood_8, Wood_9,
		Wood_10,
		
		Ore_1 = 200,
		Ore_2, Ore_3, Ore_4, Ore_5,
		Ore_6, Ore_7, Ore_8, Ore_9,
		Ore_10,
		
		Herb_1 = 300,
		Herb_2, Herb_3, Herb_4, Herb_5,
		Herb_6, Herb_7, Herb_8, Herb_9,
		Herb_10, Herb_11,
		Herb_12,
		
		//special
		CrystalRed = 400,
		CrystalGreen,
		CrystalBlue,
		CrystalYellow,
		
		HeatOfTreeRed,
		HeatOfTreeGreen,
		HeatOfTreeBlue,
		HeatOfTreeYellow,
		
		FeatherGriffin,
		FeatherPhoenix,
		FeatherAngel,
		FeatherThunderBird,
		FeatherOwlbear,
		FeatherManticore,
		
		RuneStoneFehu,
		RuneStoneRaido,
		RuneStoneJera,
		RuneStoneAlgiz,
		RuneStoneMannaz,
		RuneStoneOthila,
		RuneStoneBerkana,
		
		MagicalDustOrange,
		MagicalDustPurple,
		MagicalDustGreen,
		MagicalDustRed,
		MagicalDustYellow,
		MagicalDustBlue,
		
		MagicalStoneLeo,
	}

	/// <summary>
	/// TOTAL_LEVEL and TOTAL_LEVEL_HERB are the level counts of the wood/ore blocks and the herb
	/// block; TOTAL_SPECIAL_TYPE matches the 28 values from CrystalRed to MagicalStoneLeo.
	/// </summary>
	public const int TOTAL_KIND = 4;
	public const int TOTAL_LEVEL = 10;
	public const int TOTAL_LEVEL_HERB = 12;
	public const int TOTAL_SPECIAL_TYPE = 28;
	/// <summary>
	/// Also serves as the range of the percentage roll in generate and getRandomType.
	/// </summary>
	public const int TYPE_GAP = 100;
	public const int BASE_PRICE = 10;
	public const int SPECIAL_BASE_PRICE = 200;

	public Type type;
	public Kind kind;

    /// <summary>
    /// Returns null with a warning when the prefab cannot be loaded; a missing sprite only logs a
    /// warning and leaves the prefab's own sprite in place. The prefab must carry an ItemMaterial
    /// component, whose type and kind are then set together so that they agree.
    /// </summary>
    public static ItemMaterial getInstance(Type type)
    {
        GameObject prefab = Resources.Load("Prefabs/ItemMaterial", typeof(GameObject)) as GameObject;
        if (prefab != null)
        {
			GameObject go = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			Sprite sprite = getSpriteByType(type);
			if (sprite != null)
			{
				go.changeSprite(sprite);
			}
			else
			{
				MyUtils.logWarning("cannot find sprite! type: " + type);	
			}

			ItemMaterial m = go.GetComponent<ItemMaterial>();
			m.type = type;
			m.kind = getKindByType(type);

			return m;
        }
        else
        {
			MyUtils.logWarning("cannot load prefab");	
			return null;
        }
    }

	/// <summary>
	/// Returns a category label only; Unknown falls through every branch and yields null.
	/// </summary>
	public string getDefaultName()
	{
		string desc = null;
		if (isWood())
		{
			desc = MyUtils.getString("S_MATERIAL_WOOD");
		}
		else if (isOre())
		{
			desc = MyUtils.getString("S_MATERIAL_ORE");
		}
		else if (isHerb())
		{
			desc = MyUtils.getString("S_MATERIAL_HERB");
		}
		else if (isSpecial())


		{
			desc = MyUtils.getString("S_MATERIAL_SPECIAL");
		}
		return desc;
	}

	/// <summary>
	/// Ranges are tested in the order wood, ore, herb, special; a value below Wood_1, such as
	/// Unknown, stays Kind.Unknown.
	/// </summary>
	public static Kind getKindByType(Type aType)
	{
		Kind kind = Kind.Unknown;
		if (isWood(aType))
		{
			kind = Kind.Wood;
		}
		else if (isOre(aType))
		{
			kind = Kind.Ore;
		}
		else if (isHerb(aType))
		{
			kind = Kind.Herb;
		}
		else if (isSpecial(aType))
		{
			kind = Kind.Special;
		}
		return kind;
	}
	public bool isWood()
	{
		return isWood(this.type);
	}
	/// <summary>
	/// Half-open range check: each leveled kind spans from its block start up to the next block's
	/// start.
	/// </summary>
	public static bool isWood(Type type)
	{
		return type >= Type.Wood_1 && type < Type.Ore_1;
	}
	public bool isOre()
	{
		return ItemMaterial.isOre(this.type);
	}
	public static bool isOre(Type type)
	{
		return type >= ItemMaterial.Type.Ore_1 && type < ItemMaterial.Type.Herb_1;
	}
	public bool isHerb()
	{
		return ItemMaterial.isHerb(this.type);
	}
	public static bool isHerb(Type type)
	{
		return type >= ItemMaterial.Type.Herb_1 && type < ItemMaterial.Type.CrystalRed;
	}
	public bool isSpecial()
	{
		return ItemMaterial.isSpecial(this.type);
	}
	/// <summary>
	/// Open-ended: any value at or above CrystalRed counts as special.
	/// </summary>
	public static bool isSpecial(Type type)
	{
		return type >= ItemMaterial.Type.CrystalRed;
	}
	/// <summary>
	/// Builds the list by casting each integer from CrystalRed through MagicalStoneLeo.
	/// </summary>
	public static List<Type> getSpecialMaterialTypeList()
	{
		List<Type> list = new List<Type>();
		for (int i = (int)Type.CrystalRed; i <= (int)Type.MagicalStoneLeo; i++)
		{
			Type type = (Type)i;
			list.Add(type);
		}
		return list;
	}
	public string getSpriteFilename()
	{
		return ItemMaterial.getSpriteFilenameByType(this.type);
	}
	/// <summary>
	/// Specials are looked up by name, while leveled kinds derive the number from the offset; e.g.
	/// Herb_12 is 311, giving level 12 and material_herb_12. Values below Wood_1 return null.
	/// </summary>
	public static string getSpriteFilenameByType(Type type)
	{
		string spriteFilename = null;

		if (type >= ItemMaterial.Type.CrystalRed)
		{
			switch (type)
			{
				case ItemMaterial.Type.CrystalRed:
				spriteFilename = "material_crystal_red";
				break;
				case ItemMaterial.Type.CrystalGreen:
				spriteFilename = "material_crystal_green";
				break;
				case ItemMaterial.Type.CrystalBlue:
				spriteFilename = "material_crystal_blue";
				break;
				case ItemMaterial.Type.CrystalYellow:
				spriteFilename = "material_crystal_yellow";
				break;
				case ItemMaterial.Type.HeatOfTreeRed:
				spriteFilename = "material_heart_of_tree_red";
				break;
				case ItemMaterial.Type.HeatOfTreeGreen:
				spriteFilename = "material_heart_of_tree_green";
				break;
				case ItemMaterial.Type.HeatOfTreeBlue:
				spriteFilename = "material_heart_of_tree_blue";
				break;
				case ItemMaterial.Type.HeatOfTreeYellow:
				spriteFilename = "material_heart_of_tree_yellow";
				break;
				case ItemMaterial.Type.FeatherGriffin:
				spriteFilename = "material_feather_griffin";
				break;
				case ItemMaterial.Type.FeatherPhoenix:
				spriteFilename = "material_feather_phoenix";
				break;
				case ItemMaterial.Type.FeatherAngel:
				spriteFilename = "material_feather_angel";
				break;
				case ItemMaterial.Type.FeatherThunderBird:
				spriteFilename = "material_feather_thunder_bird";
				break;
				case ItemMaterial.Type.FeatherOwlbear:
				spriteFilename = "material_feather_owlbear";
				break;
				case ItemMaterial.Type.FeatherManticore:
				spriteFilename = "material_feather_manticore";
				break;
				case ItemMaterial.Type.RuneStoneFehu:
				spriteFilename = "material_runestone_fehu";
				break;
				case ItemMaterial.Type.RuneStoneRaido:
				spriteFilename = "material_runestone_raido";
				break;
				case ItemMaterial.Type.RuneStoneJera:
				spriteFilename = "material_runestone_jera";
				break;
				case ItemMaterial.Type.RuneStoneAlgiz:
				spriteFilename = "material_runestone_algiz";
				break;
				case ItemMaterial.Type.RuneStoneMannaz:
				spriteFilename = "material_runestone_mannaz";
				break;
				case ItemMaterial.Type.RuneStoneOthila:
				spriteFilename = "material_runestone_othila";
				break;
				case ItemMaterial.Type.RuneStoneBerkana:
				spriteFilename = "material_runestone_berkana";
				break;
				case ItemMaterial.Type.MagicalDustOrange:
				spriteFilename = "material_magical_dust_orange";
				break;
				case ItemMaterial.Type.MagicalDustPurple:
				spriteFilename = "material_magical_dust_purple";
				break;
				case ItemMaterial.Type.MagicalDustGreen:
				spriteFilename = "material_magical_dust_green";
				break;
				case ItemMaterial.Type.MagicalDustRed:
				spriteFilename = "material_magical_dust_red";
				break;
				case ItemMaterial.Type.MagicalDustYellow:
				spriteFilename = "material_magical_dust_yellow";
				break;
				case ItemMaterial.Type.MagicalDustBlue:
				spriteFilename = "material_magical_dust_blue";
				break;
				case ItemMaterial.Type.MagicalStoneLeo:
				spriteFilename = "material_magical_stone_leo";
				break;
			}
		}
		else if (type >= ItemMaterial.Type.Herb_1)
		{
			int level = type - ItemMaterial.Type.Herb_1 + 1;
			spriteFilename = "material_herb_" + level;
		}
		else if (type >= ItemMaterial.Type.Ore_1)
		{
			int level = type - ItemMaterial.Type.Ore_1 + 1;
			spriteFilename = "material_ore_" + level;
		}
		else if (type >= ItemMaterial.Type.Wood_1)
		{
			int level = type - ItemMaterial.Type.Wood_1 + 1;
			spriteFilename = "material_wood_" + level;
		}
		return spriteFilename;
	}
	
	public Sprite getSprite()
    {
		return getSpriteByType(this.type);
    }

	/// <summary>
	/// The result depends on the sprite sheet holding an entry with the derived filename.
	/// </summary>
	public static Sprite getSpriteByType(Type type)
    {
		string spriteFilename = getSpriteFilenameByType(type);
		Sprite spr = MyUtils.getSpriteFromSheet(spriteFilename);
		return spr;
	}

	public string getName()
    {
		return getNameByType(this.type);
	}

	/// <summary>
	/// Builds a localization key the same way as the sprite filename; for values below Wood_1 the
	/// key stays null and is still passed to MyUtils.getString.
	/// </summary>
	public static string getNameByType(Type type)
    {
		string key = null;
		if (type >= ItemMaterial.Type.CrystalRed)
		{
			switch (type)
			{
				case ItemMaterial.Type.CrystalRed:
				key = "S_MATERIAL_CRYSTAL_RED";
				break;
				case ItemMaterial.Type.CrystalGreen:
				key = "S_MATERIAL_CRYSTAL_GREEN";
				break;
				case ItemMaterial.Type.CrystalBlue:
				key = "S_MATERIAL_CRYSTAL_BLUE";
				break;
				case ItemMaterial.Type.CrystalYellow:
				key = "S_MATERIAL_CRYSTAL_YELLOW";
				break;
				case ItemMaterial.Type.HeatOfTreeRed:
				key = "S_MATERIAL_HEART_OF_TREE_RED";
				break;
				case ItemMaterial.Type.HeatOfTreeGreen:
				key = "S_MATERIAL_HEART_OF_TREE_GREEN";
				break;
				case ItemMaterial.Type.HeatOfTreeBlue:
				key = "S_MATERIAL_HEART_OF_TREE_BLUE";
				break;
				case ItemMaterial.Type.HeatOfTreeYellow:
				key = "S_MATERIAL_HEART_OF_TREE_YELLOW";
				break;
				case ItemMaterial.Type.FeatherGriffin:
				key = "S_MATERIAL_FEATHER_GRIFFIN";
				break;
				case ItemMaterial.Type.FeatherPhoenix:
				key = "S_MATERIAL_FEATHER_PHOENIX";
				break;
				case ItemMaterial.Type.FeatherAngel:
				key = "S_MATERIAL_FEATHER_ANGEL";
				break;
				case ItemMaterial.Type.FeatherThunderBird:
				key = "S_MATERIAL_FEATHER_THUNDER_BIRD";
				break;
				case ItemMaterial.Type.FeatherOwlbear:
				key = "S_MATERIAL_FEATHER_OWLBEAR";
				break;
				case ItemMaterial.Type.FeatherManticore:
				key = "S_MATERIAL_FEATHER_MANTICORE";
				break;
				case ItemMaterial.Type.RuneStoneFehu:
				key = "S_MATERIAL_RUNESTONE_FEHU";
				break;
				case ItemMaterial.Type.RuneStoneRaido:
				key = "S_MATERIAL_RUNESTONE_RAIDO";
				break;
				case ItemMaterial.Type.RuneStoneJera:
				key = "S_MATERIAL_RUNESTONE_JERA";
				break;
				case ItemMaterial.Type.RuneStoneAlgiz:
				key = "S_MATERIAL_RUNESTONE_ALGIZ";
				break;
				case ItemMaterial.Type.RuneStoneMannaz:
				key = "S_MATERIAL_RUNESTONE_MANNAZ";
				break;
				case ItemMaterial.Type.RuneStoneOthila:
				key = "S_MATERIAL_RUNESTONE_OTHILA";
				break;
				case ItemMaterial.Type.RuneStoneBerkana:
				key = "S_MATERIAL_RUNESTONE_BERKANA";
				break;
				case ItemMaterial.Type.MagicalDustOrange:
				key = "S_MATERIAL_MAGICAL_DUST_ORANGE";
				break;
				case ItemMaterial.Type.MagicalDustPurple:
				key = "S_MATERIAL_MAGICAL_DUST_PURPLE";
				break;
				case ItemMaterial.Type.MagicalDustGreen:
				key = "S_MATERIAL_MAGICAL_DUST_GREEN";
				break;
				case ItemMaterial.Type.MagicalDustRed:
				key = "S_MATERIAL_MAGICAL_DUST_RED";
				break;
				case ItemMaterial.Type.MagicalDustYellow:
				key = "S_MATERIAL_MAGICAL_DUST_YELLOW";
				break;
				case ItemMaterial.Type.MagicalDustBlue:
				key = "S_MATERIAL_MAGICAL_DUST_BLUE";
				break;
				case ItemMaterial.Type.MagicalStoneLeo:
				key = "S_MATERIAL_MAGICAL_STONE_LEO";
				break;
			}
		}
		else if (type >= ItemMaterial.Type.Herb_1)
		{
			int level = type - ItemMaterial.Type.Herb_1 + 1;
			key = "S_MATERIAL_HERB_" + level;
		}
		else if (type >= ItemMaterial.Type.Ore_1)
		{
			int level = type - ItemMaterial.Type.Ore_1 + 1;
			key = "S_MATERIAL_ORE_" + level;
		}
		else if (type >= ItemMaterial.Type.Wood_1)
		{
			int level = type - ItemMaterial.Type.Wood_1 + 1;
			key = "S_MATERIAL_WOOD_" + level;
		}
		return MyUtils.getString(key);
	}

	/// <summary>
	/// Every kind uses a localized template with one argument, but only specials fill it, with
	/// their related attribute names joined by commas; e.g. FeatherGriffin gives the names of
	/// DodgeChance and ArmorClass. Other kinds pass an empty string.
	/// </summary>
	public static string getDescByType(Type type)
	{
		string key = null;
		string str = string.Empty;
		if (isSpecial(type))
		{
			key = "S_MATERIAL_DESC_SPECIAL";
			List<ItemAttr.Type> attrTypeList = getRelatedAttrType(type);
			{
				int i = 0;
				foreach (ItemAttr.Type itemattrtype in attrTypeList)
				{
					// The separator goes before every name except the first.
					if (i > 0)
					{
						str += ", ";
					}
					str += ItemAttr.getName(itemattrtype, false);
					i++;
				}
			}
		}
		else if (isHerb(type))
		{
			key = "S_MATERIAL_DESC_HERB";
		}
		else if (isOre(type))
		{
			key = "S_MATERIAL_DESC_ORE";
		}
		else if (isWood(type))
		{
			key = "S_MATERIAL_DESC_WOOD";
		}
		return MyUtils.getString(key, new object[]{str});
	}

	/// <summary>
	/// A roll below 33 picks wood, a roll from 33 to 66 picks ore, and anything higher picks herb.
	/// </summary>
	public static Type getRandomType()
	{
		int rand = MyUtils.randomInt(ItemMaterial.TYPE_GAP);
		if (rand < 33)
		{
			return getRandomWood();
		}
		if (rand < 67)
		{
			return getRandomOre();
		}
		return getRandomHerb();
	}
	
	/// <summary>
	/// Offsets CrystalRed by the roll, so a roll from 0 to 27 lands on the 28 consecutive special
	/// values.
	/// </summary>
	public static Type getRandomSpecialType()
	{
		int rand = MyUtils.randomInt(ItemMaterial.TOTAL_SPECIAL_TYPE);
		return ItemMaterial.Type.CrystalRed + rand;
	}
	
	/// <summary>
	/// Offsets the block start by the roll, so a roll of 0 to 9 gives Wood_1 to Wood_10; herbs use
	/// TOTAL_LEVEL_HERB to reach Herb_12.
	/// </summary>
	public static Type getRandomWood()
	{
		return (Type)(MyUtils.randomInt(ItemMaterial.TOTAL_LEVEL) + Type.Wood_1);
	}
	public static Type getRandomOre()
	{
		return (Type)(MyUtils.randomInt(ItemMaterial.TOTAL_LEVEL) + Type.Ore_1);
	}
	public static Type getRandomHerb()
	{
		return (Type)(MyUtils.randomInt(ItemMaterial.TOTAL_LEVEL_HERB) + Type.Herb_1);
	}

    /// <summary>
    /// Same three-way split as getRandomType, but returns a new instance, which is null if the
    /// prefab fails to load.
    /// </summary>
    public static ItemMaterial generate()
    {
		int rand = MyUtils.randomInt(ItemMaterial.TYPE_GAP);
		
		if (rand < 33)
        {
			return generateWood();
		}
		else if (rand < 67)
        {
			return generateOre();
		}
		return generateHerb();
	}

	public static ItemMaterial generateWood()
    {
		Type type = getRandomWood();
		return ItemMaterial.getInstance(type);
	}

	public static ItemMaterial generateOre()
    {
		Type type = getRandomOre();
		return ItemMaterial.getInstance(type);
	}

	public static ItemMaterial generateHerb()
    {
		Type type = getRandomHerb();
		return ItemMaterial.getInstance(type);
	}

	protected override void OnCollect(GameObject collector)
	{
		// Collecting yields one unit, plus up to two extra for herbs picked in an adventure scene.
		int number = 1;
		if (isHerb())
		{
			// The herb total in GameData grows once per collection, whatever the scene and before
			// any extras are rolled.
			GameData.instance.increaseTotalCollectedHerbs();
		}
		if (isHerb() && adventureScene != null)
		{
			int toolLevel = GameData.instance.getToolLevel(BossItem.Type.Glove);
			// Glove production speed above 1 becomes a percentage; e.g. a speed of 1.25 gives a 25
			// percent chance of an extra unit.
			int chance = (int)((BossItem.getProductionSpeed(toolLevel) - 1) * 100);
			if (MyUtils.chance(chance))
			{
				number++;
			}
			PlayerSkill.Type playerSkillType = PlayerSkill.Type.Herbalist;
			PlayerSkill s = PlayerSkill.getInstance(playerSkillType);
			// The herbalist skill's effect value is used directly as a second percentage chance.
			chance = s.getEffectValue();
			if (MyUtils.chance(chance))
			{
				number++;
			}
			// Each extra unit gets its own pick-up sound, at 0.1, 0.2 seconds and so on.
			for (int i = 0; i < number - 1; i++)
			{
				float delay = (i + 1) * 0.1f;
				MyUtils.delayProcess(delay, () => {
					SoundManager.playPickUp();
				});
			}
		}

		// In an adventure the units count as picked and the material is recorded as found on the
		// current land; in a game scene they go straight into stock and the material stops being
		// tracked as lost, both in GameData and in the scene. A collection in neither scene only
		// changes the herb total.
		if (adventureScene != null)
		{
			GameData.instance.increasePickedMaterial(this.type, number);
			Land land = adventureScene.getLand();
			if (land != null)
			{
				GameData.instance.addLandRevealedMaterial(land.index, this.type);
			}
		}
		else if (gameScene != null)
		{
			GameData.instance.increaseMaterial(this.type, number);
			GameData.instance.removeLostMaterial(this.type);
			gameScene.removeLostMaterial(this);
		}
	}

	public int getLevel()
	{
		return ItemMaterial.getLevelByType(type);
	}
	
	/// <summary>
	/// Level is the offset inside the kind's block plus one; specials and Unknown fall back to 1.
	/// </summary>
	public static int getLevelByType(Type aType)
	{
		int level = 1;
		if (isWood(aType))
		{
			level = (int)aType - (int)Type.Wood_1 + 1;
		}
		else if (isOre(aType))
		{
			level = (int)aType - (int)Type.Ore_1 + 1;
		}
		else if (isHerb(aType))
		{
			level = (int)aType - (int)Type.Herb_1 + 1;
		}
		return level;
	}

	/// <summary>
	/// Herbs top out at level 12, wood and ore at 10; specials report level 1, so they never count
	/// as max level.
	/// </summary>
	public static bool isMaxLevelType(Type aType)
	{
		int level = getLevelByType(aType);
		if (isHerb(aType))
		{
			return level == ItemMaterial.TOTAL_LEVEL_HERB;
		}
		return level == ItemMaterial.TOTAL_LEVEL;
	}

	public int evalPrice()
	{
		return evalPrice(this.type);
	}

	/// <summary>
	/// Price grows by half the base for each level above 1: a level 1 wood costs 10, a level 5 ore
	/// costs round(10 * 3) = 30, and a level 12 herb costs round(10 * 6.5) = 65. Specials are
	/// always level 1, so each costs 200.
	/// </summary>
	public static int evalPrice(Type aType)
	{
		int level = ItemMaterial.getLevelByType(aType);
		float lvRate = 1 + 0.5f * (level - 1);
		int base_price = isSpecial(aType) ? ItemMaterial.SPECIAL_BASE_PRICE : ItemMaterial.BASE_PRICE;
		int price = Mathf.RoundToInt(base_price * lvRate);
		return price;
	}

	/// <summary>
	/// Converts at 250 price per gem without rounding: a special at 200 gives 0.8, a level 1 wood
	/// gives 0.04.
	/// </summary>
	public static float evalGems(Type aType)
	{
		int price = evalPrice(aType);
		float gems = price / 250f;
		return gems;
	}

	/// <summary>
	/// Only a player-flagged monster that is actually a Player has the base detect distance
	/// multiplied by its pick radius; e.g. a pick radius of 1.5 turns a base of 2 into 3.
	/// </summary>
	public override float getDetectDistance(MonsterSprite ms)
	{
		float retDistance = this.detectDistance;
		if (ms.dataobj.isPlayer() && ms is Player)
		{
			Player p = ((Player)ms);
			float pickRadius = p.getPickRadius();
			retDistance = retDistance * pickRadius;
		}
		return retDistance;
	}

	public List<ItemAttr.Type> getRelatedAttrType()
	{
		return ItemMaterial.getRelatedAttrType(this.type);
	}

	/// <summary>
	/// Maps each special to its related item attributes: feathers give one or two, rune stones two,
	/// and crystals, hearts, dusts and the Leo stone one each. Non-special types get an empty list.
	/// </summary>
	public static List<ItemAttr.Type> getRelatedAttrType(Type aType)
	{
		List<ItemAttr.Type> list = new List<ItemAttr.Type>();
		switch (aType)
		{
			case Type.FeatherManticore:
			list.Add(ItemAttr.Type.CriticalChance);
			list.Add(ItemAttr.Type.ExtraDamage);
			break;
			case Type.FeatherOwlbear:
			list.Add(ItemAttr.Type.StunChance);
			break;
			case Type.FeatherThunderBird:
			list.Add(ItemAttr.Type.MoveSpeed);
			break;
			case Type.FeatherGriffin:
			list.Add(ItemAttr.Type.DodgeChance);
			list.Add(ItemAttr.Type.ArmorClass);
			break;
			case Type.FeatherAngel:
			list.Add(ItemAttr.Type.Accuracy);
			list.Add(ItemAttr.Type.AttackSpeed);
			break;
			case Type.FeatherPhoenix:
			list.Add(ItemAttr.Type.RegenHp);
			list.Add(ItemAttr.Type.RegenMp);
			break;
			case Type.CrystalRed:
			//Only one attribute for each kind of crystal
			list.Add(ItemAttr.Type.FireDmg);
			break;
			case Type.CrystalBlue:
			list.Add(ItemAttr.Type.IceDmg);
			break;
			case Type.CrystalYellow:
			list.Add(ItemAttr.Type.LightningDmg);
			break;
			case Type.CrystalGreen:
			list.Add(ItemAttr.Type.PoisonDmg);
			break;
			case Type.HeatOfTreeRed:
			list.Add(ItemAttr.Type.FireResist);
			break;
			case Type.HeatOfTreeBlue:
			list.Add(ItemAttr.Type.IceResist);
			break;
			case Type.HeatOfTreeYellow:
			list.Add(ItemAttr.Type.LightningResist);
			break;
			case Type.HeatOfTreeGreen:
			list.Add(ItemAttr.Type.PoisonResist);
			break;
			case Type.RuneStoneFehu:
			list.Add(ItemAttr.Type.ExtraCon);
			list.Add(ItemAttr.Type.Knockback);
			break;
			case Type.RuneStoneRaido:
			list.Add(ItemAttr.Type.ExtraStr);
			list.Add(ItemAttr.Type.MagicalShield);
			break;
			case Type.RuneStoneJera:
			list.Add(ItemAttr.Type.ExtraDex);
			list.Add(ItemAttr.Type.Curse);
			break;
			case Type.RuneStoneAlgiz:
			list.Add(ItemAttr.Type.ExtraInt);
			list.Add(ItemAttr.Type.PhysicalDamageReflection);
			break;
			case Type.RuneStoneMannaz:
			list.Add(ItemAttr.Type.ExtraHp);
			list.Add(ItemAttr.Type.BreakArmor);
			break;
			case Type.RuneStoneOthila:
			list.Add(ItemAttr.Type.ExtraMp);
			list.Add(ItemAttr.Type.Slow);
			break;
			case Type.RuneStoneBerkana:
			list.Add(ItemAttr.Type.ExtraExp);
			list.Add(ItemAttr.Type.MagicalDamageReflection);
			break;
			case Type.MagicalDustOrange:
			list.Add(ItemAttr.Type.LifeSteal);
			break;
			case Type.MagicalDustPurple:
			list.Add(ItemAttr.Type.AbsorbMP);
			break;
			case Type.MagicalDustGreen:
			list.Add(ItemAttr.Type.AbsorbCon);
			break;
			case Type.MagicalDustRed:
			list.Add(ItemAttr.Type.AbsorbStr);
			break;
			case Type.MagicalDustYellow:
			list.Add(ItemAttr.Type.AbsorbDex);
			break;
			case Type.MagicalDustBlue:
			list.Add(ItemAttr.Type.AbsorbInt);
			break;
			case Type.MagicalStoneLeo:
			list.Add(ItemAttr.Type.Indestructible);
			break;
		}
		return list;
	}
}
