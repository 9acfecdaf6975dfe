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
		SceneContent.size["DrawBoardDialog.drawingPanel"] = new Vector2(480, 360);
		SceneContent.count["DrawMonsterDialog.faceIndexBtns"] = 5;
	}
	#endregion
}
