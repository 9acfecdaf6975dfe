/*
 * Two private routines that reset or change saved game data, then rebuild the matching on-screen
 * objects so data and display agree.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Xml.Serialization;
using System.Collections.Generic;

public partial class GameScene : MyScene {

	public enum GridMode {
		Clear,
		Occupied,
	}

	private void testing2() {
		GameManager.clearAllQuests();

		GameData.instance.carpetLevel = 0;
		carpet.gameObject.SetActive(false);

		Garbage item = generateGarbage();
		GameData.instance.addGarbage(item, false);

		// The new sprite sits at the record's own x and y, under the garbage layer.
		GarbageSprite gs = GarbageSprite.getInstance(item);
		gs.transform.SetParent(garbageLayer);
		gs.transform.position = new Vector2(item.x, item.y);
		garbages.Add(gs);

		List<Item> items = GameData.instance.getAllShopItems();
		foreach (Item it in items) {
		}
	}

	private void testing3() {
		List<Item> items = GameData.instance.getAllShopItems();
		foreach (Item it in items) {
			it.increaseExtraAttr(0.1f);
		}

		showItems();

		GameData.instance.clearUnlockedShopLands();
		GameData.instance.carriageCount = 0;
		GameData.instance.clearPioneers();
		// Shop lands and pioneers are cleared first so the shop display rebuilds from emptied
		// data.
		initShopDisplay();

		GameData.instance.carriageCount = 0;
		initCarriages();

		GameData.instance.clearTipCount();
		Tutorial.setAllTipTriggered();
	}
}
