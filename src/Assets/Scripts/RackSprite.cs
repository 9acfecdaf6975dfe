/*
 * Displays a store rack or chest and lays out sprites for the items its Rack data holds.
 * getInstance loads the prefab, binds the Rack and runs init, which removes or reskins the bar or
 * glass overlay by level. showItems chooses one of four layout routines by the rack's accepted
 * item kind. Each routine clears itemsPanel and rebuilds child sprites from the rack's appeared
 * items. The sprites are rebuilt when sorting is initialised, when the display updates and when
 * edit mode ends, and removed on entering edit mode. Chests show no item sprites; their open or
 * closed sprite depends on whether they hold items.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;

public class RackSprite : EquipmentSprite
{
    const float LONG_PRESS_DURATION = 0.4f;
    public GameObject itemsPanel;

	protected override void Awake() {
		base.Awake ();
		itemsPanel.setOpacity (0);
	}

    /// <summary>
    /// Loads Prefabs/&lt;rack prefab name&gt;, binds the Rack and then calls init. dataobj has to
    /// be set before init because init reads its type and level. On any failure it logs a warning
    /// and returns null.
    /// </summary>
    public static RackSprite getInstance(Rack aDataobj) {
        if (aDataobj != null) {
            string prefabName = aDataobj.getPrefabName();
            if (prefabName != null) {
                GameObject prefab = Resources.Load("Prefabs/" + prefabName, typeof(GameObject)) as GameObject;
                if (prefab != null) {
                    GameObject obj = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
                    RackSprite ret = obj.GetComponent<RackSprite>();
                    ret.dataobj = aDataobj;
                    ret.init();
                    return ret;
                }
                MyUtils.logWarning("cannot load prefab");
            }
            else {
                MyUtils.logWarning("cannot get prefab name.");
            }
        }
        else {
            MyUtils.logWarning("dataobj is null!");
        }
        return null;
    }

    /// <summary>
    /// Typed view of dataobj; it yields null when dataobj is not a Rack.
    /// </summary>
    private Rack _data { get { return dataobj as Rack; }}
    protected override void init() {
        base.init();
        // Weapon racks below level 2 lose their Bar child. From level 2 the bar takes the
        // store_atlas sprite named after the rack sprite plus "_bar". Potion racks below level 3
        // lose their Glass child.
        if (dataobj.type == Equipment.Type.WeaponRack) {
            Transform trBar = theSpriteObj.transform.Find("Bar");
            if (trBar != null) {
                if (dataobj.level < 2) {
                    Destroy(trBar.gameObject);
                }
                else {
					string spriteName = _data.getSpriteName() + "_bar";
					Sprite sprite = MyUtils.getSpriteFromSheet(spriteName, "store_atlas");
                    trBar.changeSprite(sprite);
                }
            }
        }
        else if (dataobj.type == Equipment.Type.PotionRack) {
            Transform trGlass = theSpriteObj.transform.Find("Glass");
            if (dataobj.level < 3 && trGlass != null) {
                Destroy(trGlass.gameObject);
            }
        }
    }

    public List<ItemSprite> getItemSprites()
    {
		List<ItemSprite> ret = new List<ItemSprite>();
		foreach(Transform tr in itemsPanel.transform) {
			ItemSprite weaponSp = tr.GetComponent<ItemSprite>();
			if (weaponSp != null) {
				ret.Add(weaponSp);
			}
		}
		return ret;
    }

	public List<Item> getItems()
	{
		return _data.getAppearedItems();
	}

	// If not found, return null.
	public ItemSprite getItemSpriteByData(Item item) 
	{
		// Compares each child's dataobj with item using == and returns the first match.
		List<ItemSprite> itemSps = getItemSprites();
		foreach(ItemSprite itemSp in itemSps) {
			if (itemSp.dataobj == item) {
				return itemSp;
			}
		}
		return null;
	}

	public bool isCapacityEnough() 
	{
		// With no data bound, these report no capacity and an Unknown kind and quality.
		if (dataobj != null) {
			return _data.isCapacityEnough();
		}
		return false;
	}

	public Item.Kind getAcceptableItemKind()
	{
		if (dataobj != null) {
			return _data.acceptableItemKind;
		}
		return Item.Kind.Unknown;
	}
	
	public Item.Quality getAcceptableItemQuality()
	{
		if (dataobj != null) {
			return _data.acceptableItemQuality;
		}
		return Item.Quality.Unknown;
	}


    public bool addItem(Item item) 
    {
		return _data.addItem(item);
    }

	public bool isEmpty()
	{
		return _data.getItems().Count == 0;
	}

    private void showItems() 
    {
        // Chests never get item sprites. Other racks get no layout in edit mode or without a
        // scene, and a kind outside the four cases leaves the current sprites as they are.
        if (dataobj.isChest()) {
            return ;
        }

        if (dataobj != null && gameScene != null && !gameScene.isInEditMode()) {
            switch (_data.acceptableItemKind) {
                    case Item.Kind.Weapon:
					showWeapons();
                    break;
                    case Item.Kind.Armor:
					showArmors();
                    break;
                    case Item.Kind.Potion:
					showPotions();
                    break;
                    case Item.Kind.Unknown:
					showInVM();
                    break;
            }
        }
    }

	public void clearItemsSprites()
	{
		itemsPanel.removeAllChildren();
	}

	/// <summary>
	/// Every child of itemsPanel is set one order above the rack. This replaces the per-slot orders
	/// that showInVM and showArmors assign until the next layout pass.
	/// </summary>
	public override void setSortingOrder(int z) {
		base.setSortingOrder(z);
		if (itemsPanel != null) {
			foreach(Transform item in itemsPanel.transform) {
				item.setSortingOrder(z +1);
			}
		}
	}

    /// <summary>
    /// Two-column grid for racks that accept any kind: counts 0 to 3 land at (-0.15,-0.15),
    /// (0.15,-0.15), (-0.15,0) and (0.15,0). Non-potions are shrunk to 70% of their display scale.
    /// Each higher row gets a lower sorting order (rackZ+2, then rackZ+1), so lower rows draw in
    /// front. Every item is given a WeaponSprite whatever its kind.
    /// </summary>
    private void showInVM() {
        Vector2 origin = new Vector2(-0.15f, -0.15f);
        int count = 0;
        clearItemsSprites();
		int rackZ = getSortingOrder();
		List<Item> appearedItems = _data.getAppearedItems();
		foreach(Item item in appearedItems) {
			string itemSpriteName = item.getSpriteFilename();
			Sprite itemSprite = MyUtils.getSpriteFromSheet(itemSpriteName, "items_atlas");
			if (itemSprite != null) {
				// new a GameObject
				GameObject itemObj = new GameObject(itemSpriteName);
				itemObj.transform.SetParent(itemsPanel.transform);
				float scale = item.getDisplayScale();
				if (!item.isPotion) {
	                scale = scale * 0.7f;
				}
				itemObj.transform.localScale = new Vector2(scale, scale);
				float newX = origin.x + (count%2) * 0.3f;
				float newY = origin.y + (count/2) * 0.15f;
				itemObj.transform.localPosition = new Vector2(newX, newY);

				var sr = itemObj.AddComponent<SpriteRenderer>();
				sr.sprite = itemSprite;
				itemObj.setSortingOrder(rackZ + 2- count/2);

				ItemSprite itemSp;

				WeaponSprite weaponSp = itemObj.AddComponent<WeaponSprite>();
				weaponSp.dataobj = item;
				itemSp = weaponSp;
				
				// glow effect
				if (item.quality == Item.Quality.Epic) {
					itemSp.shining();
				}

				// count advances only for items whose sprite was found, so a missing sprite leaves
				// no gap in the layout. displayNumber caps how many sprites are placed.
				count ++;
				if (count >= _data.displayNumber) {
					break;
				}
			}
		}
    }

    /// <summary>
    /// Places weapons in a single row, 0.5 apart, starting at x -0.74; the fourth weapon (count 3)
    /// sits at x 0.76. All of them sort at rackZ+1.
    /// </summary>
    private void showWeapons() {
        Vector2 origin = new Vector2(-0.74f, 0.0f);
        int count = 0;
        clearItemsSprites();
		int rackZ = getSortingOrder();
		List<Item> items = _data.getAppearedItems();
		foreach(Item item in items) {
			// get sprite name
			string weaponSpriteName = item.getSpriteFilename();
			Sprite weaponSprite = MyUtils.getSpriteFromSheet(weaponSpriteName, "items_atlas");
			if (weaponSprite != null) {
				// new a GameObject
				GameObject weaponObj = new GameObject(weaponSpriteName);
				weaponObj.transform.SetParent(itemsPanel.transform);
				float scale = item.getDisplayScale();
				weaponObj.transform.localScale = new Vector2(scale, scale);
				float newX = origin.x + count * 0.5f;
				float newY = origin.y;
				weaponObj.transform.localPosition = new Vector2(newX, newY);

				var sr = weaponObj.AddComponent<SpriteRenderer>();
				sr.sprite = weaponSprite;
				weaponObj.setSortingOrder(rackZ+ 1);

				ItemSprite itemSp;

				WeaponSprite weaponSp = weaponObj.AddComponent<WeaponSprite>();
				weaponSp.dataobj = item;
				itemSp = weaponSp;

				// glow effect
				if (item.quality == Item.Quality.Epic) {
					itemSp.shining();
				}

				count ++;
				if (count >= _data.displayNumber) {
					break;
				}
			}
		}
    }

    private void showArmors() {
        Vector2 origin = new Vector2(-0.64f, 0.25f);
        int count = 0;
        clearItemsSprites();
		int rackZ = getSortingOrder();
		List<Item> items = _data.getAppearedItems();
		foreach(Item item in items) {
			Armor armor = (Armor)item;
			string armorSpriteName = item.getSpriteFilename();
			Sprite weaponSprite = MyUtils.getSpriteFromSheet(armorSpriteName, "items_atlas");
			if (weaponSprite != null) {
				// new a GameObject
				GameObject armorObj = new GameObject(armorSpriteName);
				armorObj.transform.SetParent(itemsPanel.transform);
				// The four-slot pattern repeats every four items. At level 1 the slots run left to
				// right, with the last two pulled back 0.1: slot 2 is at -0.64+0.92-0.1 = 0.18.
				// Above level 1 the slots form a diamond (left, right, lower middle, upper
				// middle), and the second group of four shifts 0.8 to the right.
				int subIndex = count%4;
				float scale = item.getDisplayScale();
				armorObj.transform.localScale = new Vector2(scale, scale);
				float newX = origin.x + subIndex * 0.46f - (subIndex>=2?0.1f:0f);
				float newY = origin.y;
				if (dataobj.level > 1) {
					float horGap = 0.23f;
					float verGap = 0.2f;
					switch (subIndex) {
						case 0: newX = origin.x - 0.05f; newY = origin.y; break;
						case 1: newX = origin.x + horGap * 2 + 0.04f; newY = origin.y; break;
						case 2: newX = origin.x + horGap; newY = origin.y - verGap; break;
						case 3: newX = origin.x + horGap; newY = origin.y + verGap; break;
					}
					if ((count/4) > 0) {
						newX += 0.8f;
					}
				}
				armorObj.transform.localPosition = new Vector2(newX, newY);
				
				var sr = armorObj.AddComponent<SpriteRenderer>();
				sr.sprite = weaponSprite;
				armorObj.setSortingOrder(rackZ + 1);
				// In the diamond, the lower-middle piece draws in front at rackZ+2. The
				// upper-middle piece sorts at rackZ-3, below the rack's own order.
				if (dataobj.level > 1) {
					if (subIndex == 2) {
						armorObj.setSortingOrder(rackZ + 2);
					}
					if (subIndex == 3) {
						armorObj.setSortingOrder(rackZ - 3);
					}
				}
				
				ItemSprite itemSp;
				
				ArmorSprite armorSp = armorObj.AddComponent<ArmorSprite>();
				armorSp.dataobj = item;
				itemSp = armorSp;
				
				// glow effect
				if (item.quality == Item.Quality.Epic) {
					itemSp.shining();
				}

				count ++;
				if (count >= _data.displayNumber) {
					break;
				}
			}
		}
    }

    private void showPotions() {
        // Potions go in rows of three, 0.33 apart, each row 0.22 higher; from the seventh potion
        // the x positions shift 0.16 right. For count 7: x = -0.33+0.33+0.16 = 0.16 and y =
        // 0.02+2*0.22 = 0.46.
        Vector2 origin = new Vector2(-0.33f, 0.02f);
        int count = 0;
        clearItemsSprites();
		int sortingOrder = getSortingOrder();
		List<Item> items = _data.getAppearedItems();
		foreach(Item item in items) {
			string itemSpriteName = item.getSpriteFilename();
			Sprite sprite = MyUtils.getSpriteFromSheet(itemSpriteName, "items_atlas");
			if (sprite != null) {
				// new a GameObject
				GameObject obj = new GameObject(itemSpriteName);
				obj.transform.SetParent(itemsPanel.transform);
				float scale = item.getDisplayScale();
				obj.transform.localScale = new Vector2(scale, scale);
				float newX = origin.x + (count%3)*0.33f + (count>=6?0.16f:0f);
				float newY = origin.y + (count/3)*0.22f;
				obj.transform.localPosition = new Vector2(newX, newY);
				
				var sr = obj.AddComponent<SpriteRenderer>();
				sr.sprite = sprite;
				obj.setSortingOrder(sortingOrder + 1);
				
				ItemSprite itemSp;

				PotionSprite potionSp = obj.AddComponent<PotionSprite>();
				potionSp.dataobj = item;
				itemSp = potionSp;

				// glow effect
				if (item.quality == Item.Quality.Epic) {
					itemSp.shining();
				}

				count ++;
				if (count >= _data.displayNumber) {
					break;
				}
			}
		}
    }

    public override int initSortingOrder(int offset = 0) {
		// Items are laid out after the base call, so their orders derive from the rack's newly set
		// sorting order.
		int ret = base.initSortingOrder(offset);
        showItems();
		return ret;
    }

    public Rack getData() {
        return (Rack)dataobj;
    }

	public override void updateDisplay() {
		// 1. update flip x
		updateFlipX();

		// 2. update the items
		showItems();

		// 3. if rack is a chest
		if (dataobj.isChest()) {
			// A chest holding items shows the closed sprite; an empty chest shows the open one.
			List<Item> items = _data.getItems();
			if (items.Count > 0) {
				updateChestAsClosed();
			}
			else {
				updateChestAsOpened();
			}
		}
	}

    public override void onEnterEditMode() {
        base.onEnterEditMode();
        // Item sprites are cleared in edit mode and rebuilt on leaving it, in line with the
        // edit-mode check inside showItems.
        clearItemsSprites();
    }
    
    public override void onLeaveEditMode() {
        base.onLeaveEditMode();
        showItems();
    }

    public void shaking(float power = 1.0f) {
		// Shakes only horizontally for 0.2 s, with 10 vibrations and randomness 90. The amplitude
		// is 0.07 times power, so power 2 gives 0.14.
		float shakePower = 0.07f * power;
        transform.DOShakePosition(0.2f, new Vector3(shakePower, 0f, 0f), 10, 90, false);
    }
    
    public void dropSomeItems() {
        // Each item gets an independent MyUtils.chance(50) roll, so anything from none to all of
        // the items may drop.
        List<Item> pickedItems = new List<Item>();

        // First, pick the items that will be dropped
        List<Item> items = getItems();
        foreach(Item item in items) {
            if (MyUtils.chance(50)) {
                pickedItems.Add(item);
            }
        }

        // Then remove and drop the dropped items
        foreach(Item item in pickedItems) {
            // Removal happens in this separate loop so removeItem is never called while the item
            // list is being enumerated. Each dropped item is recorded as lost, spawned at the rack
            // as a collectable that cannot trigger yet, and thrown out from the rack.
            GameData.instance.addLostItem(item);

            CollectableItem gItem = gameScene.createCollectableItem(item);
            gItem.setTriggerFlag(false);
            gItem.transform.position = transform.position;
            gItem.jumpRandomly(new Vector2(0, -0.5f), 1.5f);
            _data.removeItem(item);
        }

        // Then update display
		updateDisplay();
    }

    public override void onTrigger() {
		// Does nothing if the scene refuses the trigger. Otherwise it marks this rack as
		// triggering and selected and opens the item list. Chests switch to the open sprite here,
		// and onCloseItemListDialog closes them again through updateDisplay if items remain.
		if (gameScene.isAbleToTriggerEquipment(this) == false) {
			return ;
		}
		gameScene.setTriggeringEquipment(this);
		gameScene.setSelectedEquipment(this);
        gameScene.showItemListDlg(this);

        // if rack is chest
        if (dataobj.isChest()) {
            updateChestAsOpened();
            SoundManager.play("open_chest");
        }
    }

    public void onCloseItemListDialog() {
        if (dataobj.isChest()) {
            updateDisplay();
        }
    }

	private void updateChestAsOpened() {
		if (dataobj.isChest()) {
			// The chest sprite name is built from the level: level 2 gives eq_chest_2_op when open
			// and eq_chest_2 when closed.
			string spriteName = "eq_chest_" + dataobj.level + "_op";
			Sprite sprite = MyUtils.getSpriteFromSheet(spriteName, "store_atlas");
            theSpriteObj.changeSprite(sprite);
		}
	}

	private void updateChestAsClosed() {
		if (dataobj.isChest()) {
			string spriteName = "eq_chest_" + dataobj.level;
			Sprite sprite = MyUtils.getSpriteFromSheet(spriteName, "store_atlas");
            theSpriteObj.changeSprite(sprite);
		}
	}

}
