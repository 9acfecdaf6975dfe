/*
 * Equips a human-type boss or hero with generated gear, and optionally magics, and sets its growth
 * rates, based on its Monster.Type and level. apply is the entry point: it rejects null and
 * non-boss monsters, marks the monster so a second call returns early, and derives item and potion
 * level tiers plus a strength factor from the level and hero or boss status. Its switch then
 * builds each type's weapon, eight armor pieces and four potions and hands each one to the monster
 * with feedItem; only Boxer gets no weapon. assignLevel then runs with the original level.
 * applyAfterCalculateAttributes is a separate hook that overwrites Boxer's stun resistance and
 * accuracy fields.
 */
using UnityEngine;
using static MyUtils;

/// <summary>
/// experimental customizations
/// </summary>
public class MonsterCust {
	/// <summary>
	/// have the ability to feed boss attributes and bring potions to battle
	/// </summary>
	const bool FEED_BOSS_POTIONS = true;


	/// <summary>
	/// Each wrapper qualifies the call as MyUtils.log and so on; an unqualified log inside this
	/// class would bind to this wrapper itself and recurse without end.
	/// </summary>
	public static void log(string str) {
		MyUtils.log (str);
	}
	/// <summary>
	/// Forwards to MyUtils.logWarning so calls in this class can use the short name, the same way
	/// log does.
	/// </summary>
	public static void logWarning(string str) {
		MyUtils.logWarning (str);
	}
	/// <summary>
	/// Forwards to MyUtils.logError; kept alongside log and logWarning, though apply itself calls
	/// only the other two.
	/// </summary>
	public static void logError(string str) {
		MyUtils.logError (str);
	}



	/// <summary>
	/// applies the monster's attributes and items with small adjustments
	/// </summary>
	public static void apply(Monster m) {
		// A null monster only produces a warning and returns; nothing is marked or fed.
		if (m == null) {
			logWarning("monster data is null!");
			return;
		}

		// isBoss(true) decides whether the monster is eligible at all; if it is not, apply logs a
		// warning and returns without setting bHasFeedItemsAndAttr, so a later call runs the check
		// again. An eligible monster whose bHasFeedItemsAndAttr is already true is skipped, so
		// items and attributes are never fed twice.
		if (m.isBoss (true)) {
			// the boss(the type of human) has been applied
			if (m.bHasFeedItemsAndAttr) {
				log ("########### the monster has already been feed attr and items");
				return;
			}
		} else {
			// not human type
			logWarning ("the monster is not a human boss or hero! m: " + m);
			return;
		}

		// apply the human type monster
		m.bHasFeedItemsAndAttr = true;

		// The flag was set just above, before any item is built, so even a type that matches no
		// case below counts as applied and still reaches assignLevel at the end. Level and name
		// are read once here and reused by every branch.
		int bossLv = m.level;
		string bossName = m.name;

		// equipment's quality and level
		int itmQualLv = bossLv / 10 + 1;
		// Item level tier is one step per ten levels, starting at 1 and capped at 10: level 35
		// gives 35 / 10 + 1 = 4, and level 120 gives 13, which is clamped to 10.
		if (itmQualLv > 10)
			itmQualLv = 10;

		// Potion level tier is one step per twenty levels, starting at 1 and capped at 5: level 35
		// gives 35 / 20 + 1 = 2, and level 95 gives 5.
		int potQualLv = bossLv / 20 + 1;
		if (potQualLv > 5)
			potQualLv = 5;


		// Every branch that builds a weapon uses this monster-chosen weapon type, so the weapon
		// kind comes from the monster rather than from the case.
		Weapon.Type dreamWpnType = m.dreamWeapon;

		// value that indicates how strong these equipments are
		float equipStrFactor = 1;

		// a hero equipment is designed to be stronger, since it has to defeat 3 bosses before it battles with the player
		if (m.isHero ())
			equipStrFactor = 3;
		else if (m.isBoss (false)) {
			// the higher speed of the boss is comparatively more important, since it stands for the potential of the boss
			int diffBossSpeedBase = ((int)m.type) - 1001 + 1;
			// The factor grows by 0.17 per step of the type's numeric value above 1000. A type
			// whose enum value is 1001 gives 1 and a factor of 1.17; one at 1003 gives 3 and a
			// factor of 1.51. A hero takes the fixed factor 3 first, and any monster that is
			// neither keeps 1.
			equipStrFactor = 1 + diffBossSpeedBase * 0.17f;
		}


		// Switch sections share one scope in C#, so each case gives its quality and weapon locals
		// distinct names. armor and armorType sit inside each for block, so they can repeat. A
		// type with no case here gets no gear, growth changes or magic changes.
		switch (m.type) {
		// Swordman gets Rare gear. Later types use Epic and end with four potions; Swordman gets
		// three.
		case Monster.Type.Swordman:
			/********************************* Swordman **************************************/
			Item.Quality quality = Item.Quality.Rare;
			// Growth rates are written directly onto the monster. Only the cases that assign them
			// change them, and assignLevel at the end of apply uses the level read earlier.
			m.growCon = 5;
			m.growStr = 2.5f;
			m.growDex = 2.5f;
			m.growInte = 0;

			// weapon
			Weapon weapon= Weapon.getInstance (dreamWpnType, itmQualLv, Item.Quality.Normal);
			// The weapon is created at Normal quality and then given a fixed list of attributes.
			// Repeating a type, as FireDmg is here, calls feedNewAttr once per listing.
			weapon.feedNewAttr (ItemAttr.Type.LifeSteal);
			weapon.feedNewAttr (ItemAttr.Type.CriticalChance);
			weapon.feedNewAttr (ItemAttr.Type.FireDmg);
			weapon.feedNewAttr (ItemAttr.Type.FireDmg);

			// Quality and both attribute factors are set after the attributes are fed but before
			// reCalculateAttributes, so the recalculation sees the final Rare quality and the
			// strength factor.
			weapon.quality = quality;
			weapon.mainAttrFactor = weapon.subAttrFactor = equipStrFactor;

			// Recalculation comes before the name and durability lines, so getDefaultName and
			// maxDurability are read from the recalculated item.
			weapon.reCalculateAttributes ();
			// The display name joins the boss name, the localized string for key S_SOMEONE_S and
			// the item's default name. getString resolves through the static MyUtils import.
			weapon.name = bossName + getString ("S_SOMEONE_S") + weapon.getDefaultName ();
			// Durability starts at half of the maximum that the recalculation produced.
			weapon.durability = weapon.maxDurability / 2;	// make it a little vulnerable

			// The finished weapon goes to the monster only after every field is set, so feedItem
			// receives the item in its final state.
			m.feedItem (weapon);

			// armors
			for (int i = 0; i < 8; ++i) {
				// i runs 0 to 7, so the cast yields Armor.Type values 1 through 8, giving one
				// armor piece for each of those eight values. Each piece follows the same feed,
				// quality, recalculate, name, durability and hand-over order as the weapon.
				Armor.Type armorType = (Armor.Type)(i + 1);
				Armor armor = Armor.getInstance (armorType, itmQualLv, Item.Quality.Normal);
				// Every Swordman armor piece gets the same four attributes, with FireResist listed
				// twice.
				armor.feedNewAttr (ItemAttr.Type.DodgeChance);
				armor.feedNewAttr (ItemAttr.Type.ExtraStr);
				armor.feedNewAttr (ItemAttr.Type.FireResist);
				armor.feedNewAttr (ItemAttr.Type.FireResist);

				armor.quality = quality;
				armor.mainAttrFactor = armor.subAttrFactor = equipStrFactor;

				armor.reCalculateAttributes ();
				armor.name = bossName + getString ("S_SOMEONE_S") + armor.getDefaultName ();
				armor.durability = armor.maxDurability / 2;	// make it a little vulnerable

				m.feedItem (armor);
			}

			// potions
			m.feedItem (Potion.getInstance (Potion.Type.Red_Blue, potQualLv, quality));
			// Potions are created directly at the potion tier and the case's quality, with no
			// recalculation or renaming. Red_Blue, Revive and Pink are fed once each.
			m.feedItem (Potion.getInstance (Potion.Type.Revive, potQualLv, quality));
			m.feedItem (Potion.getInstance (Potion.Type.Pink, potQualLv, quality));

			// Without this break the section would not compile, since C# does not let a switch
			// section fall into the next.
			break;

		// Guard follows the Swordman pattern with Rare quality, heavier Con growth and ice-themed
		// attributes.
		case Monster.Type.Guard:
			/********************************* Guard **************************************/
			Item.Quality qualityGuard = Item.Quality.Rare;
			// Guard's growth values: Con 7, Str 2, Dex 2, Int 0.
			m.growCon = 7;
			m.growStr = 2;
			m.growDex = 2;
			m.growInte = 0;

			// weapon
			Weapon weaponGuard= Weapon.getInstance (dreamWpnType, itmQualLv, Item.Quality.Normal);
			// StunChance and IceDmg are each fed twice on the Guard weapon.
			weaponGuard.feedNewAttr (ItemAttr.Type.LifeSteal);
			weaponGuard.feedNewAttr (ItemAttr.Type.StunChance);
			weaponGuard.feedNewAttr (ItemAttr.Type.StunChance);
			weaponGuard.feedNewAttr (ItemAttr.Type.IceDmg);
			weaponGuard.feedNewAttr (ItemAttr.Type.IceDmg);

			weaponGuard.quality = qualityGuard;
			weaponGuard.mainAttrFactor = weaponGuard.subAttrFactor = equipStrFactor;

			weaponGuard.reCalculateAttributes ();
			weaponGuard.name = bossName + getString ("S_SOMEONE_S") + weaponGuard.getDefaultName ();
			weaponGuard.durability = weaponGuard.maxDurability / 2;	// make it a little vulnerable

			m.feedItem (weaponGuard);

			// armors
			for (int i = 0; i < 8; ++i) {
				Armor.Type armorType = (Armor.Type)(i + 1);
				Armor armor = Armor.getInstance (armorType, itmQualLv, Item.Quality.Normal);
				// Each Guard armor piece gets RegenHp once and ExtraCon and IceResist twice each.
				armor.feedNewAttr (ItemAttr.Type.RegenHp);
				armor.feedNewAttr (ItemAttr.Type.ExtraCon);
				armor.feedNewAttr (ItemAttr.Type.ExtraCon);
				armor.feedNewAttr (ItemAttr.Type.IceResist);
				armor.feedNewAttr (ItemAttr.Type.IceResist);

				armor.quality = qualityGuard;
				armor.mainAttrFactor = armor.subAttrFactor = equipStrFactor;

				armor.reCalculateAttributes ();
				armor.name = bossName + getString ("S_SOMEONE_S") + armor.getDefaultName ();
				armor.durability = armor.maxDurability/2;	// make it a little vulnerable

				m.feedItem (armor);
			}

			// potions
			m.feedItem (Potion.getInstance (Potion.Type.Red_Blue, potQualLv, qualityGuard));
			// Guard gets one Red_Blue, one Revive and two Green_Teal potions.
			m.feedItem (Potion.getInstance (Potion.Type.Revive, potQualLv, qualityGuard));
			m.feedItem (Potion.getInstance (Potion.Type.Green_Teal, potQualLv, qualityGuard));
			m.feedItem (Potion.getInstance (Potion.Type.Green_Teal, potQualLv, qualityGuard));

			break;

		// Pikeman uses Rare quality and balanced Str and Dex growth of 3 each, with
		// lightning-themed attributes.
		case Monster.Type.Pikeman:
			/********************************* Pikeman **************************************/
			Item.Quality qualityPike = Item.Quality.Rare;
			m.growCon = 6;
			m.growStr = 3;
			m.growDex = 3;
			m.growInte = 0;

			// weapon
			Weapon weaponPike= Weapon.getInstance (dreamWpnType, itmQualLv, Item.Quality.Normal);
			// The Pikeman weapon mixes LifeSteal, StunChance and CriticalChance with two
			// LightningDmg entries.
			weaponPike.feedNewAttr (ItemAttr.Type.LifeSteal);
			weaponPike.feedNewAttr (ItemAttr.Type.StunChance);
			weaponPike.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponPike.feedNewAttr (ItemAttr.Type.LightningDmg);
			weaponPike.feedNewAttr (ItemAttr.Type.LightningDmg);

			weaponPike.quality = qualityPike;
			weaponPike.mainAttrFactor = weaponPike.subAttrFactor = equipStrFactor;

			weaponPike.reCalculateAttributes ();
			weaponPike.name = bossName + getString ("S_SOMEONE_S") + weaponPike.getDefaultName ();
			weaponPike.durability = weaponPike.maxDurability / 2;	// make it a little vulnerable

			m.feedItem (weaponPike);

			// armors
			for (int i = 0; i < 8; ++i) {
				Armor.Type armorType = (Armor.Type)(i + 1);
				Armor armor = Armor.getInstance (armorType, itmQualLv, Item.Quality.Normal);
				// Each Pikeman armor piece gets RegenHp, DodgeChance, ExtraStr and two
				// LightningResist.
				armor.feedNewAttr (ItemAttr.Type.RegenHp);
				armor.feedNewAttr (ItemAttr.Type.DodgeChance);
				armor.feedNewAttr (ItemAttr.Type.ExtraStr);
				armor.feedNewAttr (ItemAttr.Type.LightningResist);
				armor.feedNewAttr (ItemAttr.Type.LightningResist);

				armor.quality = qualityPike;
				armor.mainAttrFactor = armor.subAttrFactor = equipStrFactor;

				armor.reCalculateAttributes ();
				armor.name = bossName + getString ("S_SOMEONE_S") + armor.getDefaultName ();
				armor.durability = armor.maxDurability/2;	// make it a little vulnerable

				m.feedItem(armor);
			}

			// potions
			m.feedItem (Potion.getInstance (Potion.Type.Red_Blue, potQualLv, qualityPike));
			// Pikeman carries two Red_Blue potions plus one Yellow_Pink and one Green_Teal.
			m.feedItem (Potion.getInstance (Potion.Type.Red_Blue, potQualLv, qualityPike));
			m.feedItem (Potion.getInstance (Potion.Type.Yellow_Pink, potQualLv, qualityPike));
			m.feedItem (Potion.getInstance (Potion.Type.Green_Teal, potQualLv, qualityPike));
			break;

		// Bowman is the first type to use Epic quality; every case after it also uses Epic.
		case Monster.Type.Bowman:
			/********************************* Bowman **************************************/
			Item.Quality qualityBow = Item.Quality.Epic;
			// Bowman leans on Dex growth, 5 against Str 2.
			m.growCon = 6;
			m.growStr = 2;
			m.growDex = 5;
			m.growInte = 0;

			// weapon
			Weapon weaponBow= Weapon.getInstance (dreamWpnType, itmQualLv, Item.Quality.Normal);
			// Every attribute on the Bowman weapon is listed exactly twice: LifeSteal,
			// CriticalChance and PoisonDmg.
			weaponBow.feedNewAttr (ItemAttr.Type.LifeSteal);
			weaponBow.feedNewAttr (ItemAttr.Type.LifeSteal);
			weaponBow.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponBow.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponBow.feedNewAttr (ItemAttr.Type.PoisonDmg);
			weaponBow.feedNewAttr (ItemAttr.Type.PoisonDmg);

			weaponBow.quality = qualityBow;
			weaponBow.mainAttrFactor = weaponBow.subAttrFactor = equipStrFactor;

			weaponBow.reCalculateAttributes ();
			weaponBow.name = bossName + getString ("S_SOMEONE_S") + weaponBow.getDefaultName ();
			weaponBow.durability = weaponBow.maxDurability / 2;	// make it a little vulnerable

			m.feedItem (weaponBow);

			// armors
			for (int i = 0; i < 8; ++i) {
				Armor.Type armorType = (Armor.Type)(i + 1);
				Armor armor = Armor.getInstance (armorType, itmQualLv, Item.Quality.Normal);
				// Armor also gets each attribute twice: DodgeChance, ExtraDex and PoisonResist.
				armor.feedNewAttr (ItemAttr.Type.DodgeChance);
				armor.feedNewAttr (ItemAttr.Type.DodgeChance);
				armor.feedNewAttr (ItemAttr.Type.ExtraDex);
				armor.feedNewAttr (ItemAttr.Type.ExtraDex);
				armor.feedNewAttr (ItemAttr.Type.PoisonResist);
				armor.feedNewAttr (ItemAttr.Type.PoisonResist);

				armor.quality = qualityBow;
				armor.mainAttrFactor = armor.subAttrFactor = equipStrFactor;

				armor.reCalculateAttributes ();
				armor.name = bossName + getString ("S_SOMEONE_S") + armor.getDefaultName ();
				armor.durability = armor.maxDurability/2;	// make it a little vulnerable

				m.feedItem (armor);
			}

			// potions
			m.feedItem (Potion.getInstance (Potion.Type.Red_Blue, potQualLv, qualityBow));
			// Bowman's potions are two Red_Blue and two Yellow_Pink.
			m.feedItem (Potion.getInstance (Potion.Type.Red_Blue, potQualLv, qualityBow));
			m.feedItem (Potion.getInstance (Potion.Type.Yellow_Pink, potQualLv, qualityBow));
			m.feedItem (Potion.getInstance (Potion.Type.Yellow_Pink, potQualLv, qualityBow));
			break;

		// Knight gets Epic gear, broad growth rates and mixed elemental attributes, with no magic
		// changes.
		case Monster.Type.Knight:
			/********************************* Knight **************************************/
			Item.Quality qualityKnight = Item.Quality.Epic;
			// Knight is the first case so far to give Int growth above zero, at 2.
			m.growCon = 6;
			m.growStr = 5;
			m.growDex = 4;
			m.growInte = 2;

			// weapon
			Weapon weaponKnight= Weapon.getInstance (dreamWpnType, itmQualLv, Item.Quality.Normal);
			// Seven attributes go onto the Knight weapon, doubling LifeSteal and CriticalChance.
			weaponKnight.feedNewAttr (ItemAttr.Type.LifeSteal);
			weaponKnight.feedNewAttr (ItemAttr.Type.LifeSteal);
			weaponKnight.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponKnight.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponKnight.feedNewAttr (ItemAttr.Type.StunChance);
			weaponKnight.feedNewAttr (ItemAttr.Type.FireDmg);
			weaponKnight.feedNewAttr (ItemAttr.Type.IceDmg);

			weaponKnight.quality = qualityKnight;
			weaponKnight.mainAttrFactor = weaponKnight.subAttrFactor = equipStrFactor;

			weaponKnight.reCalculateAttributes ();
			weaponKnight.name = bossName + getString ("S_SOMEONE_S") + weaponKnight.getDefaultName ();
			weaponKnight.durability = weaponKnight.maxDurability / 2;	// make it a little vulnerable

			m.feedItem (weaponKnight);

			// armors
			for (int i = 0; i < 8; ++i) {
				Armor.Type armorType = (Armor.Type)(i + 1);
				Armor armor = Armor.getInstance (armorType, itmQualLv, Item.Quality.Normal);
				// Knight armor carries one each of seven attributes, covering all three extra
				// stats and fire and ice resistance.
				armor.feedNewAttr (ItemAttr.Type.RegenHp);
				armor.feedNewAttr (ItemAttr.Type.DodgeChance);
				armor.feedNewAttr (ItemAttr.Type.ExtraCon);
				armor.feedNewAttr (ItemAttr.Type.ExtraStr);
				armor.feedNewAttr (ItemAttr.Type.ExtraDex);
				armor.feedNewAttr (ItemAttr.Type.FireResist);
				armor.feedNewAttr (ItemAttr.Type.IceResist);

				armor.quality = qualityKnight;
				armor.mainAttrFactor = armor.subAttrFactor = equipStrFactor;

				armor.reCalculateAttributes ();
				armor.name = bossName + getString ("S_SOMEONE_S") + armor.getDefaultName ();
				armor.durability = armor.maxDurability/2;	// make it a little vulnerable

				m.feedItem (armor);
			}

			// potions
			m.feedItem (Potion.getInstance (Potion.Type.Red_Blue, potQualLv, qualityKnight));
			// Knight potions include White and Giant, which the earlier cases do not use.
			m.feedItem (Potion.getInstance (Potion.Type.Yellow_Pink, potQualLv, qualityKnight));
			m.feedItem (Potion.getInstance (Potion.Type.White, potQualLv, qualityKnight));
			m.feedItem (Potion.getInstance (Potion.Type.Giant, potQualLv, qualityKnight));

			break;

		// Wizard is the first case to replace the monster's magic list, and it has the highest Int
		// growth at 8 with Str 0.
		case Monster.Type.Wizard:
			/********************************* Wizard **************************************/
			Item.Quality qualityWizard = Item.Quality.Epic;
			m.growCon = 4;
			m.growStr = 0;
			m.growDex = 3;
			m.growInte = 8;

			// re-define magics
			m.magics.Clear ();
			// The list is cleared just above so only the magics below remain. Each of the ten
			// magics is passed to learnMagic five times, once per loop pass, in this order on
			// every pass.
			for (int i = 0; i < 5; ++i) {
				m.learnMagic (Magic.Type.Arrow_Rain);
				m.learnMagic (Magic.Type.Meteor);
				m.learnMagic (Magic.Type.Icicle);
				m.learnMagic (Magic.Type.Swarm);
				m.learnMagic (Magic.Type.Chain_Lightning);
				m.learnMagic (Magic.Type.Cure_Chain);
				m.learnMagic (Magic.Type.Summon_Bat);
				m.learnMagic (Magic.Type.Summon_Imp);
				m.learnMagic (Magic.Type.Summon_Hellhound);
				m.learnMagic (Magic.Type.Summon_Dragon);
			}

			// weapon
			Weapon weaponWizard= Weapon.getInstance (dreamWpnType, itmQualLv, Item.Quality.Normal);
			// The Wizard weapon takes one of each elemental damage type plus LifeSteal, StunChance
			// and two CriticalChance.
			weaponWizard.feedNewAttr (ItemAttr.Type.LifeSteal);
			weaponWizard.feedNewAttr (ItemAttr.Type.StunChance);
			weaponWizard.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponWizard.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponWizard.feedNewAttr (ItemAttr.Type.FireDmg);
			weaponWizard.feedNewAttr (ItemAttr.Type.IceDmg);
			weaponWizard.feedNewAttr (ItemAttr.Type.LightningDmg);
			weaponWizard.feedNewAttr (ItemAttr.Type.PoisonDmg);

			weaponWizard.quality = qualityWizard;
			weaponWizard.mainAttrFactor = weaponWizard.subAttrFactor = equipStrFactor;

			weaponWizard.reCalculateAttributes ();
			weaponWizard.name = bossName + getString ("S_SOMEONE_S") + weaponWizard.getDefaultName ();
			weaponWizard.durability = weaponWizard.maxDurability / 2;	// make it a little vulnerable

			m.feedItem (weaponWizard);

			// armors
			for (int i = 0; i < 8; ++i) {
				Armor.Type armorType = (Armor.Type)(i + 1);
				Armor armor = Armor.getInstance (armorType, itmQualLv, Item.Quality.Normal);
				// Wizard armor adds RegenMp and ExtraInt and one resistance for each of the four
				// elements.
				armor.feedNewAttr (ItemAttr.Type.RegenHp);
				armor.feedNewAttr (ItemAttr.Type.RegenMp);
				armor.feedNewAttr (ItemAttr.Type.DodgeChance);
				armor.feedNewAttr (ItemAttr.Type.ExtraInt);
				armor.feedNewAttr (ItemAttr.Type.FireResist);
				armor.feedNewAttr (ItemAttr.Type.IceResist);
				armor.feedNewAttr (ItemAttr.Type.LightningResist);
				armor.feedNewAttr (ItemAttr.Type.PoisonResist);

				armor.quality = qualityWizard;
				armor.mainAttrFactor = armor.subAttrFactor = equipStrFactor;

				armor.reCalculateAttributes ();
				armor.name = bossName + getString ("S_SOMEONE_S") + armor.getDefaultName ();
				armor.durability = armor.maxDurability / 2;	// make it a little vulnerable

				m.feedItem (armor);
			}

			// potions
			m.feedItem (Potion.getInstance (Potion.Type.Red_Blue, potQualLv, qualityWizard));
			// Two Red_Blue, one White and one Revive potion are fed after the armor loop.
			m.feedItem (Potion.getInstance (Potion.Type.Red_Blue, potQualLv, qualityWizard));
			m.feedItem (Potion.getInstance (Potion.Type.White, potQualLv, qualityWizard));
			m.feedItem (Potion.getInstance (Potion.Type.Revive, potQualLv, qualityWizard));
			break;

		// Priest mirrors Wizard's structure with a healing-oriented magic list and Int growth of
		// 7.
		case Monster.Type.Priest:
			/********************************* Priest **************************************/
			Item.Quality qualityPriest = Item.Quality.Epic;
			m.growCon = 6;
			m.growStr = 0.5f;
			m.growDex = 2.5f;
			m.growInte = 7;

			// re-define magics
			m.magics.Clear ();
			// Six magics are learned, five passes each, after the previous list was cleared.
			for (int i = 0; i < 5; ++i) {
				m.learnMagic (Magic.Type.Arrow_Rain);
				m.learnMagic (Magic.Type.Heal);
				m.learnMagic (Magic.Type.Cure_Chain);
				m.learnMagic (Magic.Type.Rejuvenation);
				m.learnMagic (Magic.Type.Resurrect);
				m.learnMagic (Magic.Type.Summon_Imp);
			}

			// weapon
			Weapon weaponPriest= Weapon.getInstance (dreamWpnType, itmQualLv, Item.Quality.Normal);
			// LifeSteal is fed three times on the Priest weapon, and each elemental damage type
			// once.
			weaponPriest.feedNewAttr (ItemAttr.Type.LifeSteal);
			weaponPriest.feedNewAttr (ItemAttr.Type.LifeSteal);
			weaponPriest.feedNewAttr (ItemAttr.Type.LifeSteal);
			weaponPriest.feedNewAttr (ItemAttr.Type.StunChance);
			weaponPriest.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponPriest.feedNewAttr (ItemAttr.Type.FireDmg);
			weaponPriest.feedNewAttr (ItemAttr.Type.IceDmg);
			weaponPriest.feedNewAttr (ItemAttr.Type.LightningDmg);
			weaponPriest.feedNewAttr (ItemAttr.Type.PoisonDmg);

			weaponPriest.quality = qualityPriest;
			weaponPriest.mainAttrFactor = weaponPriest.subAttrFactor = equipStrFactor;

			weaponPriest.reCalculateAttributes ();
			weaponPriest.name = bossName + getString ("S_SOMEONE_S") + weaponPriest.getDefaultName ();
			weaponPriest.durability = weaponPriest.maxDurability / 2;	// make it a little vulnerable

			m.feedItem (weaponPriest);

			// armors
			for (int i = 0; i < 8; ++i) {
				Armor.Type armorType = (Armor.Type)(i + 1);
				Armor armor = Armor.getInstance (armorType, itmQualLv, Item.Quality.Normal);
				// Priest armor gets RegenHp twice and one of each elemental resistance.
				armor.feedNewAttr (ItemAttr.Type.RegenHp);
				armor.feedNewAttr (ItemAttr.Type.RegenHp);
				armor.feedNewAttr (ItemAttr.Type.RegenMp);
				armor.feedNewAttr (ItemAttr.Type.DodgeChance);
				armor.feedNewAttr (ItemAttr.Type.ExtraInt);
				armor.feedNewAttr (ItemAttr.Type.FireResist);
				armor.feedNewAttr (ItemAttr.Type.IceResist);
				armor.feedNewAttr (ItemAttr.Type.LightningResist);
				armor.feedNewAttr (ItemAttr.Type.PoisonResist);

				armor.quality = qualityPriest;
				armor.mainAttrFactor = armor.subAttrFactor = equipStrFactor;

				armor.reCalculateAttributes ();
				armor.name = bossName + getString ("S_SOMEONE_S") + armor.getDefaultName ();
				armor.durability = armor.maxDurability / 2;	// make it a little vulnerable

				m.feedItem (armor);
			}
			// potions
			m.feedItem (Potion.getInstance (Potion.Type.Red_Blue, potQualLv, qualityPriest));
			// Priest carries two White potions between one Red_Blue and one Revive.
			m.feedItem (Potion.getInstance (Potion.Type.White, potQualLv, qualityPriest));
			m.feedItem (Potion.getInstance (Potion.Type.White, potQualLv, qualityPriest));
			m.feedItem (Potion.getInstance (Potion.Type.Revive, potQualLv, qualityPriest));
			break;

		// Lord gets Epic gear, high Con, Str and Dex growth and a three-magic list.
		case Monster.Type.Lord:
			/********************************* Lord **************************************/
			Item.Quality qualityLord = Item.Quality.Epic;
			m.growCon = 7;
			m.growStr = 5;
			m.growDex = 6;
			m.growInte = 2;

			// re-define magics
			m.magics.Clear ();
			// Swarm, Heal and Summon_Hellhound are each learned five times on a cleared list.
			for (int i = 0; i < 5; ++i) {
				m.learnMagic (Magic.Type.Swarm);
				m.learnMagic (Magic.Type.Heal);
				m.learnMagic (Magic.Type.Summon_Hellhound);
			}

			// weapon
			Weapon weaponLord= Weapon.getInstance (dreamWpnType, itmQualLv, Item.Quality.Normal);
			// StunChance is fed five times, CriticalChance twice and IceDmg and PoisonDmg once
			// each.
			weaponLord.feedNewAttr (ItemAttr.Type.StunChance);
			weaponLord.feedNewAttr (ItemAttr.Type.StunChance);
			weaponLord.feedNewAttr (ItemAttr.Type.StunChance);
			weaponLord.feedNewAttr (ItemAttr.Type.StunChance);
			weaponLord.feedNewAttr (ItemAttr.Type.StunChance);
			weaponLord.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponLord.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponLord.feedNewAttr (ItemAttr.Type.IceDmg);
			weaponLord.feedNewAttr (ItemAttr.Type.PoisonDmg);

			weaponLord.quality = qualityLord;
			weaponLord.mainAttrFactor = weaponLord.subAttrFactor = equipStrFactor;

			weaponLord.reCalculateAttributes ();
			weaponLord.name = bossName + getString ("S_SOMEONE_S") + weaponLord.getDefaultName ();
			weaponLord.durability = weaponLord.maxDurability / 2;	// make it a little vulnerable

			m.feedItem (weaponLord);

			// armors
			for (int i = 0; i < 8; ++i) {
				Armor.Type armorType = (Armor.Type)(i + 1);
				Armor armor = Armor.getInstance (armorType, itmQualLv, Item.Quality.Normal);
				// Lord armor has nine attributes: both regens, DodgeChance, ExtraCon, ExtraDex and
				// all four resistances.
				armor.feedNewAttr (ItemAttr.Type.RegenHp);
				armor.feedNewAttr (ItemAttr.Type.RegenMp);
				armor.feedNewAttr (ItemAttr.Type.DodgeChance);
				armor.feedNewAttr (ItemAttr.Type.ExtraCon);
				armor.feedNewAttr (ItemAttr.Type.ExtraDex);
				armor.feedNewAttr (ItemAttr.Type.FireResist);
				armor.feedNewAttr (ItemAttr.Type.IceResist);
				armor.feedNewAttr (ItemAttr.Type.LightningResist);
				armor.feedNewAttr (ItemAttr.Type.PoisonResist);

				armor.quality = qualityLord;
				armor.mainAttrFactor = armor.subAttrFactor = equipStrFactor;

				armor.reCalculateAttributes ();
				armor.name = bossName + getString ("S_SOMEONE_S") + armor.getDefaultName ();
				armor.durability = armor.maxDurability / 2;	// make it a little vulnerable

				m.feedItem (armor);
			}

			// potions
			m.feedItem (Potion.getInstance (Potion.Type.Red_Blue, potQualLv, qualityLord));
			// Lord's second potion is Yellow_Orange, a type no other case feeds.
			m.feedItem (Potion.getInstance (Potion.Type.Yellow_Orange, potQualLv, qualityLord));
			m.feedItem (Potion.getInstance (Potion.Type.White, potQualLv, qualityLord));
			m.feedItem (Potion.getInstance (Potion.Type.Giant, potQualLv, qualityLord));
			break;

		// King has the largest growth values in the file and the largest attribute lists.
		case Monster.Type.King:
			/********************************* King **************************************/
			Item.Quality qualityKing = Item.Quality.Epic;
			m.growCon = 8;
			m.growStr = 6;
			m.growDex = 6;
			m.growInte = 3;

			// re-define magics
			m.magics.Clear ();
			// Four magics, including Summon_Dragon, are learned five times each on a cleared list.
			for (int i = 0; i < 5; ++i) {
				m.learnMagic (Magic.Type.Arrow_Rain);
				m.learnMagic (Magic.Type.Heal);
				m.learnMagic (Magic.Type.Rejuvenation);
				m.learnMagic (Magic.Type.Summon_Dragon);
			}

			// weapon
			Weapon weaponKing= Weapon.getInstance (dreamWpnType, itmQualLv, Item.Quality.Normal);
			// Ten weapon attributes: CriticalChance, LifeSteal and StunChance twice each, plus
			// each elemental damage once.
			weaponKing.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponKing.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponKing.feedNewAttr (ItemAttr.Type.LifeSteal);
			weaponKing.feedNewAttr (ItemAttr.Type.LifeSteal);
			weaponKing.feedNewAttr (ItemAttr.Type.StunChance);
			weaponKing.feedNewAttr (ItemAttr.Type.StunChance);
			weaponKing.feedNewAttr (ItemAttr.Type.FireDmg);
			weaponKing.feedNewAttr (ItemAttr.Type.IceDmg);
			weaponKing.feedNewAttr (ItemAttr.Type.LightningDmg);
			weaponKing.feedNewAttr (ItemAttr.Type.PoisonDmg);

			weaponKing.quality = qualityKing;
			weaponKing.mainAttrFactor = weaponKing.subAttrFactor = equipStrFactor;

			weaponKing.reCalculateAttributes ();
			weaponKing.name = bossName + getString ("S_SOMEONE_S") + weaponKing.getDefaultName ();
			weaponKing.durability = weaponKing.maxDurability / 2;	// make it a little vulnerable

			m.feedItem (weaponKing);

			// armors
			for (int i = 0; i < 8; ++i) {
				Armor.Type armorType = (Armor.Type)(i + 1);
				Armor armor = Armor.getInstance (armorType, itmQualLv, Item.Quality.Normal);
				// King armor holds ten attributes per piece, one of every listed kind.
				armor.feedNewAttr (ItemAttr.Type.RegenHp);
				armor.feedNewAttr (ItemAttr.Type.RegenMp);
				armor.feedNewAttr (ItemAttr.Type.ExtraCon);
				armor.feedNewAttr (ItemAttr.Type.ExtraStr);
				armor.feedNewAttr (ItemAttr.Type.ExtraDex);
				armor.feedNewAttr (ItemAttr.Type.DodgeChance);
				armor.feedNewAttr (ItemAttr.Type.FireResist);
				armor.feedNewAttr (ItemAttr.Type.IceResist);
				armor.feedNewAttr (ItemAttr.Type.LightningResist);
				armor.feedNewAttr (ItemAttr.Type.PoisonResist);

				armor.quality = qualityKing;
				armor.mainAttrFactor = armor.subAttrFactor = equipStrFactor;

				armor.reCalculateAttributes ();
				armor.name = bossName + getString ("S_SOMEONE_S") + armor.getDefaultName ();
				armor.durability = armor.maxDurability / 2;	// make it a little vulnerable

				m.feedItem (armor);
			}

			// potions
			m.feedItem (Potion.getInstance (Potion.Type.Red_Blue, potQualLv, qualityKing));
			// King's potions are Red_Blue, Green_Teal, White and Giant, one each.
			m.feedItem (Potion.getInstance (Potion.Type.Green_Teal, potQualLv, qualityKing));
			m.feedItem (Potion.getInstance (Potion.Type.White, potQualLv, qualityKing));
			m.feedItem (Potion.getInstance (Potion.Type.Giant, potQualLv, qualityKing));

			break;

		// From Assassin on, the cases never assign growth values, so the monster keeps whatever
		// growth rates it already had.
		case Monster.Type.Assassin:
			/********************************* Assassin **************************************/
			Item.Quality qualityAssassin = Item.Quality.Epic;

			// re-define magics
			m.magics.Clear ();
			// The magic list is cleared and Swarm alone is learned, five times.
			for (int i = 0; i < 5; ++i) {
				m.learnMagic (Magic.Type.Swarm);
			}

			// weapon
			Weapon weaponAssassin= Weapon.getInstance (dreamWpnType, itmQualLv, Item.Quality.Normal);
			// Loops feed four CriticalChance and four AttackSpeed, followed by two PoisonDmg.
			for (int i = 0; i < 4 ; ++i) weaponAssassin.feedNewAttr (ItemAttr.Type.CriticalChance);
			for (int i = 0; i < 4 ; ++i) weaponAssassin.feedNewAttr (ItemAttr.Type.AttackSpeed);
			weaponAssassin.feedNewAttr (ItemAttr.Type.PoisonDmg);
			weaponAssassin.feedNewAttr (ItemAttr.Type.PoisonDmg);

			weaponAssassin.quality = qualityAssassin;
			weaponAssassin.mainAttrFactor = weaponAssassin.subAttrFactor = equipStrFactor;

			weaponAssassin.reCalculateAttributes ();
			weaponAssassin.name = bossName + getString ("S_SOMEONE_S") + weaponAssassin.getDefaultName ();
			weaponAssassin.durability = weaponAssassin.maxDurability / 2;	// make it a little vulnerable

			m.feedItem (weaponAssassin);

			// armors
			for (int i = 0; i < 8; ++i) {
				Armor.Type armorType = (Armor.Type)(i + 1);
				Armor armor = Armor.getInstance (armorType, itmQualLv, Item.Quality.Normal);
				// Four StunResist per armor piece come first, then DodgeChance twice and one
				// resistance per element.
				for (int j = 0; j < 4 ; ++j) armor.feedNewAttr (ItemAttr.Type.StunResist);

				armor.feedNewAttr (ItemAttr.Type.DodgeChance);
				armor.feedNewAttr (ItemAttr.Type.DodgeChance);
				armor.feedNewAttr (ItemAttr.Type.FireResist);
				armor.feedNewAttr (ItemAttr.Type.IceResist);
				armor.feedNewAttr (ItemAttr.Type.LightningResist);
				armor.feedNewAttr (ItemAttr.Type.PoisonResist);

				armor.quality = qualityAssassin;
				armor.mainAttrFactor = armor.subAttrFactor = equipStrFactor;

				armor.reCalculateAttributes ();
				armor.name = bossName + getString ("S_SOMEONE_S") + armor.getDefaultName ();
				armor.durability = armor.maxDurability / 2;	// make it a little vulnerable

				m.feedItem (armor);
			}

			// potions
			m.feedItem (Potion.getInstance (Potion.Type.Orange, potQualLv, qualityAssassin));
			// This case and every later one feed two Orange and two Pink potions.
			m.feedItem (Potion.getInstance (Potion.Type.Orange, potQualLv, qualityAssassin));
			m.feedItem (Potion.getInstance (Potion.Type.Pink, potQualLv, qualityAssassin));
			m.feedItem (Potion.getInstance (Potion.Type.Pink, potQualLv, qualityAssassin));
			break;

		// Boxer builds no weapon and leaves the magic list and growth values unchanged; only the
		// eight armor pieces and potions are fed.
		case Monster.Type.Boxer:
			/********************************* Boxer **************************************/
			Item.Quality qualityBoxer = Item.Quality.Epic;

			// armors
			for (int i = 0; i < 8; ++i) {
				Armor.Type armorType = (Armor.Type)(i + 1);
				Armor armor = Armor.getInstance (armorType, itmQualLv, Item.Quality.Normal);
				// Each Boxer armor piece takes four StunResist, five ExtraCon and one DodgeChance.
				for (int j = 0; j < 4 ; ++j) armor.feedNewAttr (ItemAttr.Type.StunResist);
				for (int j = 0; j < 5 ; ++j) armor.feedNewAttr (ItemAttr.Type.ExtraCon);

				armor.feedNewAttr (ItemAttr.Type.DodgeChance);

				armor.quality = qualityBoxer;
				armor.mainAttrFactor = armor.subAttrFactor = equipStrFactor;

				armor.reCalculateAttributes ();
				armor.name = bossName + getString ("S_SOMEONE_S") + armor.getDefaultName ();
				armor.durability = armor.maxDurability / 2;	// make it a little vulnerable

				m.feedItem (armor);
			}

			// potions
			m.feedItem (Potion.getInstance (Potion.Type.Orange, potQualLv, qualityBoxer));
			// Same two Orange and two Pink potions as the surrounding cases.
			m.feedItem (Potion.getInstance (Potion.Type.Orange, potQualLv, qualityBoxer));
			m.feedItem (Potion.getInstance (Potion.Type.Pink, potQualLv, qualityBoxer));
			m.feedItem (Potion.getInstance (Potion.Type.Pink, potQualLv, qualityBoxer));
			break;

		// Gladiator keeps the existing magic list and growth values, and its weapon attributes
		// match the Assassin weapon's.
		case Monster.Type.Gladiator:
			/********************************* Gladiator **************************************/
			Item.Quality qualityGladiator = Item.Quality.Epic;

			// weapon
			Weapon weaponGladiator= Weapon.getInstance (dreamWpnType, itmQualLv, Item.Quality.Normal);
			// Four CriticalChance, four AttackSpeed and two PoisonDmg, written out rather than
			// looped.
			weaponGladiator.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponGladiator.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponGladiator.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponGladiator.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponGladiator.feedNewAttr (ItemAttr.Type.AttackSpeed);
			weaponGladiator.feedNewAttr (ItemAttr.Type.AttackSpeed);
			weaponGladiator.feedNewAttr (ItemAttr.Type.AttackSpeed);
			weaponGladiator.feedNewAttr (ItemAttr.Type.AttackSpeed);
			weaponGladiator.feedNewAttr (ItemAttr.Type.PoisonDmg);
			weaponGladiator.feedNewAttr (ItemAttr.Type.PoisonDmg);

			weaponGladiator.quality = qualityGladiator;
			weaponGladiator.mainAttrFactor = weaponGladiator.subAttrFactor = equipStrFactor;

			weaponGladiator.reCalculateAttributes ();
			weaponGladiator.name = bossName + getString ("S_SOMEONE_S") + weaponGladiator.getDefaultName ();
			weaponGladiator.durability = weaponGladiator.maxDurability / 2;	// make it a little vulnerable

			m.feedItem (weaponGladiator);

			// armors
			for (int i = 0; i < 8; ++i) {
				Armor.Type armorType = (Armor.Type)(i + 1);
				Armor armor = Armor.getInstance (armorType, itmQualLv, Item.Quality.Normal);
				// Gladiator armor matches Assassin armor: four StunResist, two DodgeChance and one
				// resistance per element.
				for (int j = 0; j < 4 ; ++j) armor.feedNewAttr (ItemAttr.Type.StunResist);

				armor.feedNewAttr (ItemAttr.Type.DodgeChance);
				armor.feedNewAttr (ItemAttr.Type.DodgeChance);
				armor.feedNewAttr (ItemAttr.Type.FireResist);
				armor.feedNewAttr (ItemAttr.Type.IceResist);
				armor.feedNewAttr (ItemAttr.Type.LightningResist);
				armor.feedNewAttr (ItemAttr.Type.PoisonResist);

				armor.quality = qualityGladiator;
				armor.mainAttrFactor = armor.subAttrFactor = equipStrFactor;

				armor.reCalculateAttributes ();
				armor.name = bossName + getString ("S_SOMEONE_S") + armor.getDefaultName ();
				armor.durability = armor.maxDurability / 2;	// make it a little vulnerable

				m.feedItem (armor);
			}

			// potions
			m.feedItem (Potion.getInstance (Potion.Type.Orange, potQualLv, qualityGladiator));
			// Two Orange and two Pink potions again.
			m.feedItem (Potion.getInstance (Potion.Type.Orange, potQualLv, qualityGladiator));
			m.feedItem (Potion.getInstance (Potion.Type.Pink, potQualLv, qualityGladiator));
			m.feedItem (Potion.getInstance (Potion.Type.Pink, potQualLv, qualityGladiator));
			break;

		// Joker combines the Wizard magic list without Cure_Chain with the Gladiator-style weapon.
		case Monster.Type.Joker:
			/********************************* Joker **************************************/
			Item.Quality qualityJoker = Item.Quality.Epic;

			// re-define magics
			m.magics.Clear ();
			// Nine magics are learned five times each after the list was cleared.
			for (int i = 0; i < 5; ++i) {
				m.learnMagic (Magic.Type.Arrow_Rain);
				m.learnMagic (Magic.Type.Meteor);
				m.learnMagic (Magic.Type.Icicle);
				m.learnMagic (Magic.Type.Swarm);
				m.learnMagic (Magic.Type.Chain_Lightning);
				m.learnMagic (Magic.Type.Summon_Bat);
				m.learnMagic (Magic.Type.Summon_Imp);
				m.learnMagic (Magic.Type.Summon_Hellhound);
				m.learnMagic (Magic.Type.Summon_Dragon);
			}

			// weapon
			Weapon weaponJoker= Weapon.getInstance (dreamWpnType, itmQualLv, Item.Quality.Normal);
			// Weapon attributes repeat the Gladiator set exactly.
			weaponJoker.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponJoker.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponJoker.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponJoker.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponJoker.feedNewAttr (ItemAttr.Type.AttackSpeed);
			weaponJoker.feedNewAttr (ItemAttr.Type.AttackSpeed);
			weaponJoker.feedNewAttr (ItemAttr.Type.AttackSpeed);
			weaponJoker.feedNewAttr (ItemAttr.Type.AttackSpeed);
			weaponJoker.feedNewAttr (ItemAttr.Type.PoisonDmg);
			weaponJoker.feedNewAttr (ItemAttr.Type.PoisonDmg);

			weaponJoker.quality = qualityJoker;
			weaponJoker.mainAttrFactor = weaponJoker.subAttrFactor = equipStrFactor;

			weaponJoker.reCalculateAttributes ();
			weaponJoker.name = bossName + getString ("S_SOMEONE_S") + weaponJoker.getDefaultName ();
			weaponJoker.durability = weaponJoker.maxDurability / 2;	// make it a little vulnerable

			m.feedItem (weaponJoker);

			// armors
			for (int i = 0; i < 8; ++i) {
				Armor.Type armorType = (Armor.Type)(i + 1);
				Armor armor = Armor.getInstance (armorType, itmQualLv, Item.Quality.Normal);
				// Joker armor has four StunResist and one resistance per element, with no
				// DodgeChance.
				for (int j = 0; j < 4 ; ++j) armor.feedNewAttr (ItemAttr.Type.StunResist);

				armor.feedNewAttr (ItemAttr.Type.FireResist);
				armor.feedNewAttr (ItemAttr.Type.IceResist);
				armor.feedNewAttr (ItemAttr.Type.LightningResist);
				armor.feedNewAttr (ItemAttr.Type.PoisonResist);

				armor.quality = qualityJoker;
				armor.mainAttrFactor = armor.subAttrFactor = equipStrFactor;

				armor.reCalculateAttributes ();
				armor.name = bossName + getString ("S_SOMEONE_S") + armor.getDefaultName ();
				armor.durability = armor.maxDurability / 2;	// make it a little vulnerable

				m.feedItem (armor);
			}

			// potions
			m.feedItem (Potion.getInstance (Potion.Type.Orange, potQualLv, qualityJoker));
			// Two Orange and two Pink potions.
			m.feedItem (Potion.getInstance (Potion.Type.Orange, potQualLv, qualityJoker));
			m.feedItem (Potion.getInstance (Potion.Type.Pink, potQualLv, qualityJoker));
			m.feedItem (Potion.getInstance (Potion.Type.Pink, potQualLv, qualityJoker));
			break;

		// Ranger's magic list is cleared and holds only Arrow_Rain.
		case Monster.Type.Ranger:
			/********************************* Ranger **************************************/
			Item.Quality qualityRanger = Item.Quality.Epic;

			// re-define magics
			m.magics.Clear ();
			// Arrow_Rain is passed to learnMagic five times.
			for (int i = 0; i < 5; ++i) {
				m.learnMagic (Magic.Type.Arrow_Rain);
			}

			// weapon
			Weapon weaponRanger= Weapon.getInstance (dreamWpnType, itmQualLv, Item.Quality.Normal);
			// Weapon attributes are the same ten as Gladiator and Joker.
			weaponRanger.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponRanger.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponRanger.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponRanger.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponRanger.feedNewAttr (ItemAttr.Type.AttackSpeed);
			weaponRanger.feedNewAttr (ItemAttr.Type.AttackSpeed);
			weaponRanger.feedNewAttr (ItemAttr.Type.AttackSpeed);
			weaponRanger.feedNewAttr (ItemAttr.Type.AttackSpeed);
			weaponRanger.feedNewAttr (ItemAttr.Type.PoisonDmg);
			weaponRanger.feedNewAttr (ItemAttr.Type.PoisonDmg);

			weaponRanger.quality = qualityRanger;
			weaponRanger.mainAttrFactor = weaponRanger.subAttrFactor = equipStrFactor;

			weaponRanger.reCalculateAttributes ();
			weaponRanger.name = bossName + getString ("S_SOMEONE_S") + weaponRanger.getDefaultName ();
			weaponRanger.durability = weaponRanger.maxDurability / 2;	// make it a little vulnerable

			m.feedItem (weaponRanger);

			// armors
			for (int i = 0; i < 8; ++i) {
				Armor.Type armorType = (Armor.Type)(i + 1);
				Armor armor = Armor.getInstance (armorType, itmQualLv, Item.Quality.Normal);
				// Armor matches Joker's: four StunResist plus one resistance per element.
				for (int j = 0; j < 4 ; ++j) armor.feedNewAttr (ItemAttr.Type.StunResist);

				armor.feedNewAttr (ItemAttr.Type.FireResist);
				armor.feedNewAttr (ItemAttr.Type.IceResist);
				armor.feedNewAttr (ItemAttr.Type.LightningResist);
				armor.feedNewAttr (ItemAttr.Type.PoisonResist);

				armor.quality = qualityRanger;
				armor.mainAttrFactor = armor.subAttrFactor = equipStrFactor;

				armor.reCalculateAttributes ();
				armor.name = bossName + getString ("S_SOMEONE_S") + armor.getDefaultName ();
				armor.durability = armor.maxDurability / 2;	// make it a little vulnerable

				m.feedItem (armor);
			}

			// potions
			m.feedItem (Potion.getInstance (Potion.Type.Orange, potQualLv, qualityRanger));
			// Two Orange and two Pink potions.
			m.feedItem (Potion.getInstance (Potion.Type.Orange, potQualLv, qualityRanger));
			m.feedItem (Potion.getInstance (Potion.Type.Pink, potQualLv, qualityRanger));
			m.feedItem (Potion.getInstance (Potion.Type.Pink, potQualLv, qualityRanger));
			break;

		// Swordmaster leaves the magic list and growth values as they were and uses the shared
		// ten-attribute weapon.
		case Monster.Type.Swordmaster:
			/********************************* Swordmaster **************************************/
			Item.Quality qualitySwdmas = Item.Quality.Epic;

			// weapon
			Weapon weaponSwdmas= Weapon.getInstance (dreamWpnType, itmQualLv, Item.Quality.Normal);
			// Four CriticalChance, four AttackSpeed and two PoisonDmg.
			weaponSwdmas.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponSwdmas.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponSwdmas.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponSwdmas.feedNewAttr (ItemAttr.Type.CriticalChance);
			weaponSwdmas.feedNewAttr (ItemAttr.Type.AttackSpeed);
			weaponSwdmas.feedNewAttr (ItemAttr.Type.AttackSpeed);
			weaponSwdmas.feedNewAttr (ItemAttr.Type.AttackSpeed);
			weaponSwdmas.feedNewAttr (ItemAttr.Type.AttackSpeed);
			weaponSwdmas.feedNewAttr (ItemAttr.Type.PoisonDmg);
			weaponSwdmas.feedNewAttr (ItemAttr.Type.PoisonDmg);

			weaponSwdmas.quality = qualitySwdmas;
			weaponSwdmas.mainAttrFactor = weaponSwdmas.subAttrFactor = equipStrFactor;

			weaponSwdmas.reCalculateAttributes ();
			weaponSwdmas.name = bossName + getString ("S_SOMEONE_S") + weaponSwdmas.getDefaultName ();
			weaponSwdmas.durability = weaponSwdmas.maxDurability / 2;	// make it a little vulnerable

			m.feedItem (weaponSwdmas);

			// armors
			for (int i = 0; i < 8; ++i) {
				Armor.Type armorType = (Armor.Type)(i + 1);
				Armor armor = Armor.getInstance (armorType, itmQualLv, Item.Quality.Normal);

				// Armor gets four StunResist and one resistance per element, as in Joker and
				// Ranger.
				for (int j = 0; j < 4 ; ++j) armor.feedNewAttr (ItemAttr.Type.StunResist);

				armor.feedNewAttr (ItemAttr.Type.FireResist);
				armor.feedNewAttr (ItemAttr.Type.IceResist);
				armor.feedNewAttr (ItemAttr.Type.LightningResist);
				armor.feedNewAttr (ItemAttr.Type.PoisonResist);

				armor.quality = qualitySwdmas;
				armor.mainAttrFactor = armor.subAttrFactor = equipStrFactor;

				armor.reCalculateAttributes ();
				armor.name = bossName + getString ("S_SOMEONE_S") + armor.getDefaultName ();
				armor.durability = armor.maxDurability / 2;	// make it a little vulnerable

				m.feedItem (armor);
			}

			// potions
			m.feedItem (Potion.getInstance (Potion.Type.Orange, potQualLv, qualitySwdmas));
			// Two Orange and two Pink potions.
			m.feedItem (Potion.getInstance (Potion.Type.Orange, potQualLv, qualitySwdmas));
			m.feedItem (Potion.getInstance (Potion.Type.Pink, potQualLv, qualitySwdmas));
			m.feedItem (Potion.getInstance (Potion.Type.Pink, potQualLv, qualitySwdmas));
			// After the switch, every path that reached it, including types with no case, calls
			// assignLevel with the level read at the start.
			break;
		}

		// calculate lv. attrs.
		m.assignLevel (bossLv);
	}

	/// <summary>
	/// apply attributes defined to be tweaked after calculating attributes in the monster object
	/// </summary>
	public static void applyAfterCalculateAttributes(Monster m) {
		// The only step here is a switch on m.type, so m must not be null. Every type except Boxer
		// passes through unchanged.
		Monster.Type type = m.type;

		// Values are written straight into the r_ fields, with no recalculation step in this
		// method.
		switch(type){
		case Monster.Type.Boxer:
			// extremely hard to get stunned
			// nearly perfect accuracy (because some equipment may have accuracy-reduced attributes)
			m.r_stunChance = 500;
			// Boxer's stun resistance field becomes 500 and its accuracy field 990. Both replace
			// whatever values the fields held before this call.
			m.r_accuracy = 990;
			break;
		}

	}

}
