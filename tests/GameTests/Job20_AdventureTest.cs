using System.Linq;
using UnityEngine;
using Xunit;

public class Job20_AdventureTest : MapTest
{
	// land 1's info dialog, the orc picked as companion, off to the adventure
	AdventureScene startAdventure(int enemies)
	{
		// a fixed seed, so the random placing comes out the same each run
		UnityEngine.Random.InitState(32);
		MapScene map = openMap();
		click("land 1");
		run(1f);
		map.landInfoDlg.doPickCompanions();
		run(1f);
		Engine.Click(map.companionListDlg.getBlockByData(orc));
		map.companionListDlg.doOkay();
		run(1f);
		map.landInfoDlg.doAdventure();
		runUntil(() => AdventureScene.instance != null, 5f);
		AdventureScene.instance.getLand().enemyCount = enemies;	// before its Start places them
		// a tenth of a second is enough for Start to place the enemies
		run(0.1f);
		return AdventureScene.instance;
	}

	static void raiseShootingTotem(AdventureScene adv)
	{
		adv.doSwitchRuneStones();
		RuneStone[] stones = adv.runeStonePanel.GetComponentsInChildren<RuneStone>();	// in the order RuneStone#N counts them
		// the panel must hold at least three "rune_algiz" stones, or n passes the array's end and
		// the indexing throws
		for (int n = 0, clicked = 0; clicked < 3; n++) {
			if (stones[n].runeImg.GetComponent<UnityEngine.UI.Image>().sprite.name == "rune_algiz") {
				click("RuneStone#" + n);
				adv.doClickRuneStone();
				clicked++;
			}
		}
		Assert.NotNull(Engine.FindActive("Totem Shooting"));
	}

	[Fact]
	public void adventureFromTheMapFightsAndComesBackWithWhatWasPicked()
	{
		AdventureScene adv = startAdventure(2);
		// starting the adventure leaves stamina at 90
		Assert.Equal(90, GameData.instance.stamina);
		// the orc is in the party, following the player
		Assert.Contains(adv.getMonsters(), ms => ms.dataobj.guid == orc.guid && ms.boss == adv.getPlayer());
		Assert.NotEmpty(Object.FindObjectsOfType<Tree>());
		Assert.NotEmpty(Object.FindObjectsOfType<Rock>());

		// the totems' guide: a block a totem, a clicked block describes its totem
		adv.showTotemInfoDialog();
		run(1f);
		click("Totem (Healing)");
		adv.totemInfoDlg.doShowDescription();
		Assert.Equal("S_TOTEM_HEALING_DESC", adv.alertDlg.lblMessage.text);
		adv.totemInfoDlg.doClose();
		click("alertDlg/btnOkay");

		// three rune stones told by their picture (the Shooting totem's "rune_algiz"), clicked on the rune stone panel, raise
		// that totem
		raiseShootingTotem(adv);

		// the party meets the enemies: they fight, the totem's arrows fly at them (no made-up monster with them)
		runUntil(() => adv.getEnemies().Any(e => e.dataobj.hp < e.dataobj.maxHp), 10f);
		runUntil(() => Object.FindObjectsOfType<Bullet>().Length > 0, 5f);
		Assert.DoesNotContain(Object.FindObjectsOfType<MonsterSprite>(), ms => ms.dataobj == null);

		// the player clicks on the ground at a herb and walks onto it, then onto the exit and confirms: the herb is brought
		// home
		ItemMaterial herb = Engine.FindActive("ItemMaterial(Clone)").GetComponent<ItemMaterial>();
		// moved to a fixed point, so the walk onto it takes about the same time each run
		herb.transform.position = new Vector3(3f, 0f, 0f);
		int had = GameData.instance.getMaterialNumber(herb.type);
		click("ItemMaterial(Clone)");
		// a destroyed Unity object compares equal to null; here the herb has been picked up
		runUntil(() => herb == null, 5f);
		// and onto the hero challenges' token lying in the land
		GameObject token = Engine.FindActive("ChallengeToken(Clone)");
		click("ChallengeToken(Clone)");
		runUntil(() => token == null, 8f);
		click("exitArea");
		runUntil(() => adv.confirmDlg.isVisible(), 5f);
		run(0.5f);
		// read before the confirmation, which empties the picked materials, as the check further
		// down shows
		int picked = GameData.instance.getPickedMaterials()[herb.type];
		click("confirmDlg/btnOkay");
		runUntil(() => adv.resultDlg.isVisible(), 3f);
		Assert.NotNull(Engine.FindActive(herb.type.ToString()));
		Assert.Equal(had + picked, GameData.instance.getMaterialNumber(herb.type));
		Assert.DoesNotContain(GameData.instance.getPickedMaterials(), p => p.Value > 0);
		// the one token comes from the ChallengeToken picked up on the way
		Assert.Equal(1, GameData.instance.getToken());

		run(1f);
		adv.resultDlg.hide();
		runUntil(() => MapScene.instance != null, 5f);
	}

	// the first boss land's boss stands among its enemies at the land's level
	[Fact]
	public void aBossLandsBossStandsAtItsLevelUntilItIsKilled()
	{
		MapScene map = openMap();
		Land land = Land.getInstance(GameManager.getLandIndexByBossType(Monster.Type.Swordman));
		// no ordinary enemies, so Single below finds only the boss
		land.enemyCount = 0;
		map.goToAdventure(land);
		runUntil(() => AdventureScene.instance != null, 5f);
		run(0.1f);
		AdventureScene adv = AdventureScene.instance;
		MonsterSprite boss = adv.getEnemies().Single(e => e.dataobj.isBoss());
		Assert.Equal(Monster.Type.Swordman, boss.dataobj.type);
		Assert.InRange(boss.dataobj.level, land.minMonsterLv, land.maxMonsterLv);

		// killed, it is recorded with its story told, and the land has it no more
		boss.hurt(boss.dataobj.hp + 100000, 0, adv.getPlayer());
		runUntil(() => GameData.instance.isBossKilled(Monster.Type.Swordman), 10f);
		Assert.Equal("S_STORY_BOSS_1001", adv.alertDlg.lblMessage.text);
		run(1f);
		click("alertDlg/btnOkay");
		run(1f);
		// the player is killed next, which ends the adventure with the result dialog
		adv.getPlayer().hurt(adv.getPlayer().dataobj.hp + 1000, 0, boss);
		runUntil(() => adv.resultDlg.isVisible(), 5f);
		run(1f);
		adv.resultDlg.hide();
		runUntil(() => MapScene.instance != null, 5f);
		MapScene.instance.goToAdventure(land);
		runUntil(() => AdventureScene.instance != null, 5f);
		run(0.1f);
		// the same Land object, its enemyCount still 0: on a second visit no boss is placed again
		Assert.Empty(AdventureScene.instance.getEnemies());
	}

	// the adventure paused (the flight asked), its totem shoots no more; resumed, it shoots again
	[Fact]
	public void aPausedAdventuresTotemWaitsForItsResume()
	{
		AdventureScene adv = startAdventure(2);
		raiseShootingTotem(adv);
		runUntil(() => Object.FindObjectsOfType<Bullet>().Length > 0, 10f);
		adv.doFlee();
		runUntil(() => Object.FindObjectsOfType<Bullet>().Length == 0, 2f);	// the arrow in flight lands
		// a snapshot of the enemies' hp taken once the arrows are gone
		int[] hps = adv.getEnemies().Select(e => e.dataobj.hp).ToArray();
		// stepped frame by frame for 3 seconds of game time; every frame must be free of bullets
		for (float t = 0f; t < 3f; t += Time.deltaTime) {
			Engine.Step();
			Assert.Empty(Object.FindObjectsOfType<Bullet>());
		}
		Assert.Equal(hps, adv.getEnemies().Select(e => e.dataobj.hp).ToArray());
		// cancelling the flight resumes the adventure
		click("confirmDlg/btnCancel");
		runUntil(() => Object.FindObjectsOfType<Bullet>().Length > 0, 5f);
	}

	[Fact]
	public void adventureTutorialPointsTheDragAtACompanion()
	{
		AdventureScene adv = startAdventure(2);
		// tutorial step 156
		adv.tutorial.start(156);
		run(1.5f);
		Assert.Contains(adv.getMonsters(), ms => ms.gameObject == adv.indicatedTarget);
	}

	[Fact]
	public void deadEnemyIsRemovedAndADefeatedPartyKeepsPartOfItsPicks()
	{
		AdventureScene adv = startAdventure(1);
		MonsterSprite enemy = adv.getEnemies()[0];
		// a bomber's bomb burns its fuse and goes off
		Bomb bomb = enemy.createBomb();
		runUntil(() => bomb == null, 5f);
		enemy.hurt(enemy.dataobj.hp + 1000, 0, adv.getPlayer());
		Assert.False(enemy.isAlive(false));
		runUntil(() => !adv.getEnemies().Contains(enemy), 10f);	// the corpse goes after a while
		Assert.Equal(1, GameData.instance.totalKilledEnemies);	// counted once

		ItemMaterial.Type ore = adv.getLand().oreTypes[0];
		int had = GameData.instance.getMaterialNumber(ore);
		// 10 picked of the ore; the defeat keeps 4 of them, so the count ends at had + 4
		GameData.instance.increasePickedMaterial(ore, 10);
		adv.getPlayer().hurt(adv.getPlayer().dataobj.hp + 1000, 0, enemy);
		runUntil(() => adv.resultDlg.isVisible(), 5f);
		Assert.Equal(had + 4, GameData.instance.getMaterialNumber(ore));
	}
}
