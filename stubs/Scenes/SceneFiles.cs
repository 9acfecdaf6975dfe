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
		foreach (string rack in new[] { "eq_weapon_rack", "eq_armor_rack", "eq_potion_rack", "eq_chest", "eq_vending_machine" }) {
			SceneContent.prefabComponent[rack] = "RackSprite";
		}
		foreach (string deco in new[] { "de_vase", "de_sculpture", "de_light", "de_painting", "de_carpet" }) {
			SceneContent.prefabComponent[deco] = "DecorationSprite";
		}
	}
	#endregion

	#region the map, the adventure and the developers' TestingScene
	static void map()
	{
	}
	#endregion

	#region the market's slot machine, the skill tree and the strategy board
	static void market()
	{
	}
	#endregion

	#region the dialogs
	static void dialogs()
	{
		SceneContent.size["ItemPrototypeDialog.prototypePanel"] = new Vector2(600, 300);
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
		on<EmployeeInfoDialog>(d => {
			pointSamples(d.abilityPanel.transform);
			foreach (Employee.Job job in new[] { Employee.Job.Cashier, Employee.Job.Craft, Employee.Job.Repair, Employee.Job.Solicit }) {
				d.jobControlPanel.transform.Find(job + " Block/Button").gameObject.AddComponent<MyObject>().custValue = (int)job;
			}
		});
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
	}

	static void drawingArea(DrawBoardDialog d, int scale)
	{
		Vector2 size = d.getOutputImageSize() * scale;
		d.displayPanel.GetComponent<RectTransform>().sizeDelta = size;
		d.drawingPanel.GetComponent<RectTransform>().sizeDelta = size;
	}

	static void pointSamples(Transform abilityPanel)
	{
		Transform panel = abilityPanel.Find("Point Sample Panel");
		foreach (Color c in new[] { Color.red, Color.yellow, Color.green, Color.cyan, Color.blue, Color.magenta }) {
			GameObject sample = new GameObject("Sample");
			sample.AddComponent<UnityEngine.UI.Image>().color = c;
			sample.transform.SetParent(panel, false);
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
