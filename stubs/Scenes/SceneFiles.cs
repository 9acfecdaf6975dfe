// Stands for the game's scene and prefab files (Unity's .unity and .prefab assets, not written here): what they hold where
// the code needs more than a blank placeholder, in its plainest working form, with no art. The Unity stand-in applies it
// as it makes a scene's or a prefab's placeholders (UnityEngine.SceneContent), for the player and the tests alike.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

static class SceneFiles
{
	[ModuleInitializer]
	internal static void declare()
	{
		shop();
		map();
		market();
		dialogs();
	}

	// what a scene sets on a component of class T and below it
	static void on<T>(Action<T> content) where T : Component
	{
		SceneContent.component[typeof(T).Name] = c => content((T)c);
	}

	#region the shop: GameScene and its prefabs
	static void shop()
	{
		SceneContent.empty.Add("ItemMakerSprite.workingEmployee");
		SceneContent.count["GameScene.garbageAreas"] = 2;
		on<GameScene>(gs => {
			// the shop's grids (35 x 18 of 0.3, as initGridArea draws them) span (-5.25, -2.7) to (5.25, 2.7); those right of
			// x 0.15 and below y 0.9 are free before more land is bought; the door opens on them within 2 rows below (the
			// height offset of getDecorationEffectAtPosition), the street runs below it
			blankSprite(gs.gridArea, 35, 18, 32, new Vector2(9.6f, 9.6f));
			worldArea(gs.shopArea, 0, 0, 10.5f, 5.4f);
			worldArea(gs.doorOutsideArea, 2.7f, -3.1f, 1.2f, 0.4f);
			worldArea(gs.leftSpawnArea, -12, -3.6f, 2, 1);
			worldArea(gs.rightSpawnArea, 12, -3.6f, 2, 1);
			worldArea(gs.solicitArea, 0, -3.6f, 24, 1.2f);
			worldArea(gs.garbageAreas[0], 1.5f, -2, 2, 1);
			worldArea(gs.garbageAreas[1], 4, -2, 2, 1);
			// the depository on the right cabinet by the back wall, clicked where the mouse is (setDetectClickingMethod)
			blankSprite(gs.depository, 1, 1, 1, Vector2.one).transform.position = new Vector3(4.5f, 1.8f, 0);
			// the drawing board on the back wall, held down to draw on it (setDetectClickingMethod)
			blankSprite(gs.drawingBoard, 1, 1, 1, Vector2.one).transform.position = new Vector3(-1.5f, 1.8f, 0);
			// the ad board on the street left of the door, pressed long where the mouse is
			blankSprite(gs.adBoard, 1, 1, 1, Vector2.one).transform.position = new Vector3(1, -3.4f, 0);
			// the stash shown in edit mode: its panels are stretched to the screen's width as it opens
			blankSprite(childOf(gs.stashArea, "Background"), 1, 1, 1, new Vector2(1, 1.5f));
			blankSprite(childOf(gs.stashArea, "Display Panel"), 1, 1, 1, new Vector2(1, 1.5f)).AddComponent<Scrollable>();
			// the lands for sale left of the shop (Panel 1 the lower, Panel 2 the upper), each board clicked with its land's index
			for (int i = 1; i <= 2; i++) {
				GameObject board = blankSprite(childOf(childOf(gs.wildLandPanel, "Panel " + i), "board"), 1, 1, 1, Vector2.one);
				board.transform.position = new Vector3(-3.5f, i == 1 ? -1 : 1.5f, 0);
				board.AddComponent<MyObject>().custValue = i;
				if (i == 1) gs.extraLandBoard1 = board; else gs.extraLandBoard2 = board;
			}
			// the hay and the carriages on the lower land, pressed long where the mouse is
			foreach (string n in new[] { "Hay 1", "Hay 2", "Carriage 1", "Carriage 2" }) {
				GameObject go = blankSprite(childOf(gs.carriagePanel, n), 1, 1, 1, Vector2.one);
				go.transform.position = new Vector3(n.StartsWith("Hay") ? -4.5f : -3, n.EndsWith("1") ? -2 : -0.5f, 0);
				go.AddComponent<MyObject>();
			}
		});
		// the equipment list's tabs and the maker's upgrade blocks say which they are
		on<EquipmentListDialog>(d => {
			d.btnRackTab.AddComponent<MyCustValue>().num1 = (int)EquipmentListDialog.Category.Rack;
			d.btnEquipmentTab.AddComponent<MyCustValue>().num1 = (int)EquipmentListDialog.Category.Equipment;
			d.btnDecorationTab.AddComponent<MyCustValue>().num1 = (int)EquipmentListDialog.Category.Decoration;
		});
		on<UpgradeItemMakerDialog>(d => {
			makerBlock(d.content, "Left Block", ItemMaker.Attribute.ProductionSpeed);
			makerBlock(d.content, "Right Block", ItemMaker.Attribute.EpicItemChance);
			makerBlock(d.content, "Bottom Block", ItemMaker.Attribute.ExtraQuality);
		});
		// DesignShopDialog tells its panels by their names
		on<DesignShopDialog>(d => {
			d.wallPanel.name = "Wall Panel";
			d.floorPanel.name = "Floor Panel";
			d.innerFloorPanel.name = "Inner Floor Panel";
			d.doorPanel.name = "Door Panel";
			d.cabinetPanel.name = "Cabinet Panel";
			d.depositoryPanel.name = "Depository Panel";
		});
		// the racks' and the decorations' prefabs (Equipment.getPrefabName: a decoration's name ends with its level, max 6)
		foreach (string rack in new[] { "eq_weapon_rack", "eq_armor_rack", "eq_potion_rack", "eq_chest", "eq_vending_machine" }) {
			SceneContent.prefab[rack] = go => go.AddComponent<RackSprite>();
		}
		SceneContent.prefab["eq_transformer"] = go => go.AddComponent<EquipmentSprite>();
		// its dialog's additive blocks: two, the fewest its list's title allows ("Choose" + additives, no "a": GameScene.showAllItemListDlg)
		SceneContent.count["TransformDialog.additiveBlocks"] = 2;
		// garbage on the shop's floor is picked up by walking onto it
		SceneContent.prefab["Garbage"] = go => go.AddComponent<BoxCollider2D>().isTrigger = true;
		SceneContent.prefab["eq_trashcan"] = go => go.AddComponent<EquipmentSprite>();
		foreach (string deco in new[] { "de_vase", "de_sculpture", "de_light", "de_painting", "de_carpet" }) {
			for (int level = 1; level <= 6; level++) {
				SceneContent.prefab[deco + "_" + level] = go => go.AddComponent<DecorationSprite>();
			}
		}
	}

	// an area of the world: its position and its collider's size
	static void worldArea(GameObject go, float x, float y, float w, float h)
	{
		go.transform.position = new Vector3(x, y, 0);
		go.AddComponent<BoxCollider2D>().size = new Vector2(w, h);
	}

	// a blank world sprite of w x h pixels, ppu of them a unit, at that scale
	static GameObject blankSprite(GameObject go, int w, int h, float ppu, Vector2 scale)
	{
		go.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(w, h), new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), ppu);
		go.transform.localScale = scale;
		return go;
	}

	static GameObject childOf(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	static void makerBlock(GameObject content, string name, ItemMaker.Attribute attr)
	{
		GameObject b = new GameObject(name, typeof(RectTransform));	// a UI block
		b.transform.SetParent(content.transform, false);
		b.AddComponent<MyCustValue>().num1 = (int)attr;
	}
	#endregion

	#region the map, the adventure and the developers' TestingScene
	static void map()
	{
		// the map's lands, eleven a row, each taking the touch
		on<MapScene>(s => {
			for (int i = 1; i <= Land.TOTAL; i++) {
				GameObject land = childOf(s.map, "land " + i);
				land.transform.position = new Vector2((i - 1) % 11 * 2 - 10, (i - 1) / 11 * 2 - 3);
				land.AddComponent<BoxCollider2D>();
				land.AddComponent<LandSprite>().index = i;
			}
		});
		// the adventure's ground, the player's spawn on its left (sprites: a collider there would meet every trigger), the
		// exit on its right, the portal above
		on<AdventureScene>(s => {
			blankSprite(s.map, 16, 10, 1, Vector2.one);
			blankSprite(s.playerSpawnArea, 2, 2, 1, Vector2.one).transform.position = new Vector2(-6, 0);
			s.exitArea.transform.position = new Vector2(7, 0);
			s.exitArea.GetComponent<BoxCollider2D>().isTrigger = true;
			s.portal.transform.position = new Vector2(0, 4);
			s.portal.GetComponent<BoxCollider2D>().isTrigger = true;
		});
		// a rune stone is a button of the rune stone panel (AdventureScene.doClickRuneStone)
		on<RuneStone>(rs => rs.gameObject.AddComponent<UnityEngine.UI.Button>());
		// an arrow's shooter and target are the scene's, set as it is shot: the prefab holds none
		SceneContent.empty.Add("Bullet.shooter");
		SceneContent.empty.Add("Bullet.target");
		// the bomb's spark, at the burning end of its fuse (0.2 high, MAX_MASK_SIZE_Y): six points down to the bomb's top,
		// one a sixth of its time (getSparkPosition)
		on<Bomb>(b => b.sparkAxis = new[] { new Vector2(0, 0.7f), new Vector2(0, 0.66f), new Vector2(0, 0.62f), new Vector2(0, 0.58f), new Vector2(0, 0.54f), new Vector2(0, 0.5f) });
		// a herb on the ground is picked up by walking onto it
		SceneContent.prefab["ItemMaterial"] = go => go.AddComponent<BoxCollider2D>().isTrigger = true;
		SceneContent.prefab["ChallengeToken"] = go => go.AddComponent<BoxCollider2D>().isTrigger = true;
		// TestingScene's ground tile
		SceneContent.prefab["tile_dirt"] = go => go.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.6f);
	}
	#endregion

	#region the market's slot machine, the skill tree and the strategy board
	static void market()
	{
		// the nine bet blocks (type t at betBlocks[{8,0,7,6,5,1,2,3,4}[t-1]], as getBetBlockByType reads them) and the bet values
		on<SlotMachineDialog>(d => {
			int[] at = { 8, 0, 7, 6, 5, 1, 2, 3, 4 };
			d.betBlocks = new GameObject[at.Length];
			for (int t = 1; t <= at.Length; t++) {
				d.betBlocks[at[t - 1]] = valued(d.gameObject, "Bet " + t, t);
			}
			d.betValueButtons = new[] { valued(d.gameObject, "Bet Value 1", 1), valued(d.gameObject, "Bet Value 10", 10), valued(d.gameObject, "Bet Value 100", 100) };
		});
		// the stock amount's inputer reports its typing
		on<StockMarketDialog>(d => d.controlPanel.transform.Find("Amount Block/Inputer").GetComponent<UnityEngine.UI.InputField>().onValueChanged.AddListener(_ => d.onAmountValueChanged()));
		// a row of skill blocks a tree (Fame 101..., Blacksmith 201..., Archeology 301...)
		on<SkillTreeDialog>(d => {
			GameObject row = null;
			foreach (PlayerSkill.Type type in Enum.GetValues(typeof(PlayerSkill.Type))) {
				if (type == PlayerSkill.Type.Unknown) continue;
				if (row == null || row.name != "Row " + (int)type / 100) row = childOf(d.displayPanel, "Row " + (int)type / 100);
				GameObject block = childOf(row, type.ToString());
				block.AddComponent<UnityEngine.UI.Image>();
				block.AddComponent<SkillBlock>().skillType = type;
			}
		});
		on<StrategyDialog>(d => {
			childOf(d.displayPanel, "Promotion Block").AddComponent<MyCustValue>().num1 = (int)Strategy.Type.Promotion;
			childOf(d.displayPanel, "Hire Block").AddComponent<MyCustValue>().num1 = (int)Strategy.Type.HireEmployee;
		});
	}

	static GameObject valued(GameObject parent, string name, int value)
	{
		GameObject go = childOf(parent, name);
		go.AddComponent<MyObject>().custValue = value;
		return go;
	}
	#endregion

	#region the dialogs
	static void dialogs()
	{
		SceneContent.size["ItemPrototypeDialog.prototypePanel"] = new Vector2(600, 300);
		// the build number's slider reports its sliding
		on<ItemPrototypeDialog>(d => d.numberSlider.onValueChanged.AddListener(_ => d.onChangeBuildNumber()));
		// the drawing area: its display panel and the drawing on it, a whole number of screen pixels a pixel of the picture
		on<DrawBoardDialog>(d => drawingArea(d, 5));
		on<DrawTshirtDialog>(d => drawingArea(d, 15));
		SceneContent.count["DrawMonsterDialog.faceIndexBtns"] = Monster.TOTAL_STYLE;
		on<DrawMonsterDialog>(d => {
			drawingArea(d, 5);
			for (int i = 0; i < d.faceIndexBtns.Length; i++) {
				d.faceIndexBtns[i].AddComponent<MyCustValue>().num1 = i + 1;	// the style (head sprite) it picks
			}
		});
		// the ability points' colour samples, one for each ability, in the order the dialogs list them
		on<EmployeeHrDialog>(d => pointSamples(d.templateBlock.transform.Find("Ability Panel")));
		// an employee's block is clicked on its button (doClickBlock takes the block as the button's parent)
		on<EmployeeListDialog>(d => childOf(d.templateBlock, "Button").AddComponent<UnityEngine.UI.Button>());
		on<EmployeeInfoDialog>(d => {
			pointSamples(d.abilityPanel.transform);
			foreach (Employee.Job job in new[] { Employee.Job.Cashier, Employee.Job.Craft, Employee.Job.Repair, Employee.Job.Solicit }) {
				d.jobControlPanel.transform.Find(job + " Block/Button").gameObject.AddComponent<MyObject>().custValue = (int)job;
			}
		});
		// the settings' sliders and toggles report their changes
		on<SettingDialog>(d => {
			d.sldBGMVolume.onValueChanged.AddListener(_ => d.onBGMVolumeChanged());
			d.sldSFXVolume.onValueChanged.AddListener(_ => d.onSFXVolumeChanged());
			d.tglTip.onValueChanged.AddListener(_ => d.onTipToggled());
		});
		on<AdventureSettingsDialog>(d => {
			foreach (UnityEngine.UI.Toggle t in new[] { d.tglDamageText, d.tglRestoreHpText, d.tglRestoreMpText, d.tglOtherFlyingText, d.tglHurtEffect, d.tglMiniMap }) {
				t.onValueChanged.AddListener(_ => d.onToggleChanged());
			}
		});
		on<ResolutionDialog>(d => d.tglFullscreen.onValueChanged.AddListener(_ => d.onFullscreenToggled()));
		// the list blocks' values and their clicks, sent with the block
		on<HeroInfoDialog>(d => {
			d.templateMonsterBlock.AddComponent<MyCustValue>();
			clicks(d.templateMonsterBlock, d.didLeftClickFriend, d.didRightClickFriend, d.didLongPressFriend);
		});
		on<FriendListDialog>(d => {
			d.templateBlock.AddComponent<MyCustValue>();
			d.templateBlock.AddComponent<MonsterBlock>();
			clicks(d.templateBlock, d.didLeftClickMonsterBlock, d.didRightClickMonsterBlock, d.didLongPressMonsterBlock);
		});
		on<MonsterListDialog>(monsterBlock);
		on<CompanionListDialog>(monsterBlock);
		on<EquipmentSettingsDialog>(monsterBlock);
	}

	static void monsterBlock(MonsterListDialog d)
	{
		d.templateBlock.AddComponent<MonsterBlock>();
		clicks(d.templateBlock, d.didLeftClickMonsterBlock, d.didRightClickMonsterBlock, d.didLongPressMonsterBlock);
	}

	static void drawingArea(DrawBoardDialog d, int scale)
	{
		Vector2 size = d.getOutputImageSize() * scale;
		foreach (GameObject panel in new[] { d.displayPanel, d.drawingPanel }) {
			RectTransform rt = panel.GetComponent<RectTransform>();
			rt.sizeDelta = size;
			rt.pivot = Vector2.zero;	// at its lower left corner, where getDrawPoint counts from
		}
		// the colour drawn with, black at first as selectedColor, and the panel's eight buttons a colour is saved to
		d.colorIndicator.gameObject.AddComponent<UnityEngine.UI.Image>().color = Color.black;
		for (int i = 1; i <= 8; i++) {
			childOf(d.colorPanel, "Color " + i).AddComponent<UnityEngine.UI.Image>();
		}
	}

	static void pointSamples(Transform abilityPanel)
	{
		Transform panel = abilityPanel.Find("Point Sample Panel");
		foreach (Color c in new[] { Color.red, Color.yellow, Color.green, Color.cyan, Color.blue, Color.magenta }) {
			childOf(panel.gameObject, "Sample").AddComponent<UnityEngine.UI.Image>().color = c;
		}
	}

	static void clicks(GameObject block, Action<Transform> left, Action<Transform> right, Action<Transform> longPress)
	{
		MyMouseClickHandler h = block.AddComponent<MyMouseClickHandler>();
		h.onLeftClick.AddListener(t => left(t));
		h.onRightClick.AddListener(t => right(t));
		h.onLongPress.AddListener(t => longPress(t));
	}
	#endregion
}
