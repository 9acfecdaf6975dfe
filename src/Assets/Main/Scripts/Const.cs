using UnityEngine;

// The game's shared enums and constants.
public static class Const {

	// the store the game runs for; sent to the server in lower case ("ios", "android", "steam")
	public enum Platform {
		Unknown = 0,
		iOS = 1,
		Android = 2,
		Steam = 3
	}

	public enum ResolutionType {
		PC,
		Tablet,
		Mobile,
		MobileX
	}

	// the window sizes on PC (UserPref keeps the value, 1 by default)
	public enum ResolutionValue {
		/// <summary>
		/// UserPref keeps these numbers, so renumbering changes a saved choice.
		/// </summary>
		R1024x576 = 0,
		R1280x720 = 1,
		R1600x900 = 2,
		R1920x1080 = 3
	}

	public enum Direction {
		None = 0,
		Up,
		Down,
		Left,
		Right,
		/// <summary>
		/// Unknown sits at 99, apart from the four directions, so adding one does not shift it.
		/// </summary>
		Unknown = 99
	}

	public enum HorizontalAlignment {
		None = 0,
		Left,
		Center,
		Right
	}

	public enum VerticalAlignment {
		None = 0,
		Top,
		Middle,
		Bottom
	}

	// Weapon picks one at random as (ElementalType)(randomInt(4) + 1)
	public enum ElementalType {
		/// <summary>
		/// Fire..Poison must stay 1..4 for the random pick to reach each one.
		/// </summary>
		Unknown = 0,
		Fire = 1,
		Ice = 2,
		Lightning = 3,
		Poison = 4
	}

	// what an employee is working on
	public enum CraftingItemType {
		Unknown = 0,
		BuildingItem,
		EnchantingItem,
		RepairingItem,
		IncrMaxDurItem,
		UpgradingItem
	}

	// the party's order in an adventure; TempData.switchCommand steps from Follow to Recall and back
	public enum Command {
		Follow = 0,
		Fight,
		Hold,
		Attack,
		Recall
	}

	// tutorial states named outside Tutorial's own numbering (1..115, FINISH_STATE 900, special ones from 1000)
	public enum TutorialState {
		/// <summary>
		/// 2000 keeps it clear of Tutorial's own numbers.
		/// </summary>
		PromptToPickEquipmentToUpgrade = 2000
	}

	// the shop's default colours (GameData.getShopColor falls back to them)
	public static readonly Color SHOP_WALL_COLOR = new Color32(214, 196, 170, 255);
	public static readonly Color SHOP_FLOOR_COLOR = new Color32(150, 111, 76, 255);
	public static readonly Color SHOP_INNER_FLOOR_COLOR = new Color32(181, 140, 99, 255);
	public static readonly Color SHOP_DOOR_COLOR = new Color32(120, 84, 56, 255);
	public static readonly Color SHOP_CABINET_COLOR = new Color32(166, 124, 82, 255);
	public static readonly Color SHOP_DEPOSITORY_COLOR = new Color32(138, 104, 72, 255);
}
