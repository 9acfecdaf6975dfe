/*
 * Tool sprite held by the boss character. Its Type picks the sprite, the animation style, the hand
 * and wave-anchor offsets, and the sound played when an animation finishes. init applies these in
 * a fixed order and gives the hammer a wider 80° swing. Static helpers give the item's display
 * name, production speed, build cost and required player level per level.
 */
using UnityEngine;
using UnityEngine.UI;

public class BossItem : WeaponSprite {
	const int UPGRADE_REQ_LEVEL_GAP = 20;

	public enum Type {
		Unknown		= 0,
		Depository	= 1,

		Hammer, Knife, Stick, Wand, Axe, Pickaxe, Glove, Pliers, AdvanceHammer
	}

	public const float PRODUCTION_FACTOR_PER_LEVEL = 0.25f;

	public const int STICK_SORTING_ORDER_OFFSET = 100;

	public Type type = Type.Unknown;

	public int level;
	
	/// <summary>
	/// Axe, pickaxe and glove sprites carry the level, so Axe at level 2 gives "boss_axe_2".
	/// AdvanceHammer maps to "boss_adv_hammer", and other types give names like "boss_hammer".
	/// </summary>
	public static Sprite getSpriteByTypeAndLevel(Type type, int level) {
		string basename = "boss_" + type.ToString().ToLower();
		if(type == Type.Axe || type == Type.Pickaxe || type == Type.Glove) {
			basename = basename + "_" + level;
		}
		else if(type == Type.AdvanceHammer) {
			basename = "boss_adv_hammer";
		}

		Sprite sprite = MyUtils.getSpriteFromSheet(basename);
		
		return sprite;
	}

	/// <summary>
	/// Only axe, pickaxe and glove have a name; every other type returns null.
	/// </summary>
	public static string getNameByType(Type type) {
		string name = null;
		switch(type) {
		case Type.Axe:
			name = MyUtils.getString("S_BOSS_ITEM_AXE_NAME");
			break;
		case Type.Pickaxe:
			name = MyUtils.getString("S_BOSS_ITEM_PICKAXE_NAME");
			break;
		case Type.Glove:
			name = MyUtils.getString("S_BOSS_ITEM_GLOVE_NAME");
			break;
		}
		return name;
	}

	public override void init(bool bFaceRight=false) {
		this.initAnimationType ();
		this.initOffset (bFaceRight);
		this.initWaveAnchorOffset ();
		this.initSprite ();
		
		if (this.type == Type.Hammer) {
			this.waveAngle = 80f;
		}
	}

	/// <summary>
	/// Unknown, Depository and Glove keep whatever animType was set before.
	/// </summary>
	void initAnimationType() {
		switch (type) {
		case Type.Hammer:
		case Type.Wand:
		case Type.Axe:
		case Type.Pickaxe:
		case Type.AdvanceHammer:
			animType = AnimationType.Waving;
			break;
		case Type.Knife:
		case Type.Stick:
		case Type.Pliers:
			animType = AnimationType.Shaking;
			break;
		}
	}

	/// <summary>
	/// The sprite changes only if the object has a SpriteRenderer or a UI Image and the sheet holds
	/// a matching sprite.
	/// </summary>
	public void initSprite() {
		//displayed image
		Sprite img = BossItem.getSpriteByTypeAndLevel (type, level);
		if (img != null) {
			SpriteRenderer sr = GetComponent<SpriteRenderer>();
			if(sr != null) {
				MyUtils.changeSprite(gameObject, img);
			}
			else{
				Image image = GetComponent<Image>();
				if(null != image) {
					MyUtils.changeSprite(gameObject, img);
				}
			}
		}
	}

	/// <summary>
	/// bFaceRight is not used here. Types without a case keep their current offsets.
	/// </summary>
	public override void initOffset(bool bFaceRight=false) {
		switch (this.type) {
		case Type.Hammer:
			this.offsetX = -0.45f;
			this.offsetY = 0.62f;
			break;
		case Type.Knife:
			this.offsetX = -0.45f;
			this.offsetY = 0.53f;
			break;
		case Type.Stick:
			this.offsetX = -0.45f;
			this.offsetY = 0.6f;
			break;
		case Type.Wand:
		case Type.Axe:
		case Type.AdvanceHammer:
			this.offsetX = -0.5f;
			this.offsetY = 0.7f;
			break;
		case Type.Pickaxe:
			this.offsetX = -0.44f;
			this.offsetY = 0.7f;
			break;
		case Type.Pliers:
			this.offsetX = -0.47f;
			this.offsetY = 0.52f;
			break;
		}
	}

	public override void initWaveAnchorOffset() {
		switch (type) {
		case Type.Hammer:
			waveAnchorOffset.x = 0f;
			waveAnchorOffset.y = -0.1f;
			break;
		case Type.Wand:
		case Type.Axe:
		case Type.AdvanceHammer:
			waveAnchorOffset.x = 0.06f;
			waveAnchorOffset.y = -0.18f;
			break;
		case Type.Pickaxe:
			waveAnchorOffset.x = -0.03f;
			waveAnchorOffset.y = -0.18f;
			break;
		}
	}
	
	protected override void onAnimStart() {
		base.onAnimStart();
		// Only the hammer hides the weapon maker's spark, and only when a GameScene exists.
		if(type == Type.Hammer && GameScene.instance != null) {
			GameScene.instance.weaponMaker.hideSpark();
		}
	}

	protected override void onAnimFinish() {
		string soundEffectName = null;
		switch (type) {
		case Type.Hammer:
			soundEffectName = "craft";
			break;
		case Type.Knife:
			soundEffectName = "making_armor";
			break;
		case Type.Stick:
			soundEffectName = "bubble";
			break;
		case Type.Axe:
			soundEffectName = "chop_wood";
			break;
		case Type.Pickaxe:
			soundEffectName = "metal_hit";
			break;
		case Type.Wand:
			soundEffectName = "enchanting";
			break;
		case Type.Pliers:
			soundEffectName = "pliers";
			break;
		case Type.AdvanceHammer:
			soundEffectName = "craft";
			break;
		}
		SoundManager.play (soundEffectName);
		
		base.onAnimFinish();
	}

	/// <summary>
	/// Each level above 1 adds 25% speed, so level 1 gives 1.0 and level 3 gives 1.5.
	/// </summary>
	public static float getProductionSpeed(int lv)
	{
		return 1 + (lv - 1) * PRODUCTION_FACTOR_PER_LEVEL;
	}

	public static int getBuildCost(int lv)
	{
		// Levels outside 1–5 cost 999999 gold.
		int gold = 999999;
		switch(lv) {

		case 1:
			gold = 1000;
			break;
		case 2:
			gold = 3000;
			break;
		case 3:
			gold = 10000;
			break;
		case 4:
			gold = 30000;
			break;
		case 5:
			gold = 100000;
			break;
		}

		return gold;
	}

	/// <summary>
	/// A multiple of 20, so level 3 needs player level 60.
	/// </summary>
	public static int getReqPlayerLevel(int level)
	{
		int gap = UPGRADE_REQ_LEVEL_GAP;
		int reqLevel = level * gap;
		return reqLevel;
	}

}
