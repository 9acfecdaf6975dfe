/*
 * Checks the game's basic data tables: every real value of each kind enum must have its basic data
 * entry, each weapon and potion kind must build a usable instance at tier 1, and the sword's price
 * must rise from tier 1 to tier 5.
 */
using System;
using System.Linq;
using Xunit;

// the basic data tables: every kind the game's enums name is built from its entry
public class Data_TablesTest : GameTest
{
	/// <summary>
	/// Values that are not real kinds are dropped by name: Unknown, any name containing FINAL, and
	/// range markers ending in _Begin or _End. For example, a value named Weapon_End would be
	/// skipped here.
	/// </summary>
	static Enum[] kinds(Type t)
	{
		return Enum.GetValues(t).Cast<Enum>().Where(v => {
			string n = v.ToString();
			return n != "Unknown" && !n.Contains("FINAL") && !n.EndsWith("_End") && !n.EndsWith("_Begin");
		}).ToArray();
	}

	[Fact]
	public void everyKindHasItsEntryAndBuildsFromIt()
	{
		GameManager gm = GameManager.Instance;
		foreach (Monster.Type t in kinds(typeof(Monster.Type))) Assert.True(gm.getMonsterBasicData(t) != null, t.ToString());
		foreach (Armor.Type t in kinds(typeof(Armor.Type))) Assert.True(gm.getArmorBasicData(t) != null, t.ToString());
		foreach (Magic.Type t in kinds(typeof(Magic.Type))) Assert.True(gm.getMagicBasicData(t) != null, t.ToString());
		foreach (Skill.Type t in kinds(typeof(Skill.Type))) Assert.True(gm.getSkillBasicData(t) != null, t.ToString());
		foreach (Talent.Type t in kinds(typeof(Talent.Type))) Assert.True(gm.getTalentBasicData(t) != null, t.ToString());
		foreach (PlayerSkill.Type t in kinds(typeof(PlayerSkill.Type))) Assert.True(gm.getPlayerSkillBasicData(t) != null, t.ToString());
		foreach (Equipment.Type t in kinds(typeof(Equipment.Type))) Assert.True(gm.getEquipmentBasicData(t) != null, t.ToString());
		// Lands are numbered from 1 to Land.TOTAL, both included, and not by an enum, so they get
		// their own loop.
		for (int i = 1; i <= Land.TOTAL; i++) Assert.True(gm.getLandBasicData(i) != null, "land " + i);
		Assert.True(gm.getAchievementBasicDatas().Count > 0);

		foreach (Weapon.Type t in kinds(typeof(Weapon.Type))) {
			Weapon w = Weapon.getInstance(t, 1);
			// Each weapon must report its own type, a positive attack speed and a damage range
			// whose top is not below its bottom.
			Assert.True(w.type == t && w.r_attackSpeed > 0 && w.dmgMax >= w.dmgMin, t.ToString());
		}
		foreach (Potion.Type t in kinds(typeof(Potion.Type))) {
			Assert.True(Potion.getInstance(t, 1).getBasePrice() > 0, t.ToString());
		}
		// prices rise with the tier
		Assert.True(Weapon.getInstance(Weapon.Type.Sword, 5).price > Weapon.getInstance(Weapon.Type.Sword, 1).price);
	}
}
