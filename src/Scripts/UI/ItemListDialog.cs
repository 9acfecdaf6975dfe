/*
 * Shows a scrollable grid of item blocks in a sliding dialog and lets the player sort, inspect,
 * select and act on those items according to an ItemInfoDialog mode. show() stores the mode, sets
 * which buttons are visible and copies the item list, then updateDisplay() sorts a working copy
 * and starts a chain of coroutines that builds one block per frame from templateBlock. Each
 * block's ItemBlock carries its item and its lock, learned and selection flags, which selectItem
 * and the trash and decompose actions read later. Update() tracks how long the primary button is
 * held so a long press can open item info instead of toggling selection. selectedItems is the
 * shared selection that the trash and decompose confirmations pass on to GameScene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class ItemListDialog : MyDialog {
    /// <summary>
    /// Default column count. showNextData uses 3 instead in CustomerPicked mode, and block width is
    /// the panel width divided by this value.
    /// </summary>
    private const int NUMBER_PER_ROW = 5;
    /// <summary>
    /// Extra height added below the last row when the scroll content height is set, so the bottom
    /// row is not flush with the edge.
    /// </summary>
    private const float TOTAL_HEIGHT_OFFSET = 7f;
    private const int UPGRADE_REQ_LEVEL_GAP = 20;

    public GameObject btnUpgrade;
    public GameObject btnBlacklist;
    public GameObject btnTrashcan;
    public GameObject btnDecompose;
    public GameObject btnViewMonsterInfo;
    public GameObject btnAutoArrange1;
    public GameObject btnAutoArrange2;
    public GameObject btnSettings;

    // --- sorting
    public GameObject btnSorting;
    /// <summary>
    /// Order matters: doSorting steps through these values in declaration order and wraps back to
    /// Default on reaching MAX, and the integer value is what UserPref stores.
    /// </summary>
    public enum SortingMode {
        Default,
        ByType,
        QualityKind,
        QualityValue,
        Durability,
        ByPrice,
        MAX,
    }
    /// <summary>
    /// Loaded from UserPref in Awake and saved on every change in doSorting, so the chosen order
    /// carries over between openings of the dialog.
    /// </summary>
    protected SortingMode sortingMode;

    [HideInInspector]
    public Rack relatedRack = null;

    /// <summary>
    /// Only when true does showNextData light the familiarity icons on each block; nothing in this
    /// class sets it.
    /// </summary>
    protected bool bShowFamiliarity = false;


    /// <summary>
    /// The items exactly as passed to show, in the caller's order. It is never sorted, so every
    /// rebuild starts again from the original order.
    /// </summary>
    private List<Item> dataList;
    /// <summary>
    /// Sorted working copy that showNextData uses as a queue: the head item becomes a block and is
    /// then removed.
    /// </summary>
    private List<Item> remainList;
    /// <summary>
    /// Number of blocks placed so far. It sets each new block's grid cell and the number of rows
    /// used for the content height.
    /// </summary>
    private int total;
    private float totalHeight;

    // ---
    ItemInfoDialog.Mode mode;
    /// <summary>
    /// Seconds the primary button has been held. Update adds to it each frame while bPressed is set
    /// and clears it on release.
    /// </summary>
    protected float pressedTime = 0;
    protected bool bPressed = false;
    /// <summary>
    /// Set once the 0.5 second threshold fires, so didLongPressed runs only once per press.
    /// selectItem reads it to skip toggling a block after a long press.
    /// </summary>
    protected bool bLongPressTriggered = false;
    /// <summary>
    /// Items the player has marked in Trashcan or Decompose mode. It is cleared whenever the dialog
    /// opens or the sort changes, because the blocks are rebuilt without highlights.
    /// </summary>
    protected List<Item> selectedItems = new List<Item>();
    // ---

    //---- called from Unity engine
    protected override void Awake() {
        base.Awake();
        // The template stays hidden; showNextData clones it and activates each clone it uses.
        templateBlock.SetActive(false);
        sortingMode = (SortingMode)UserPref.getItemListSortingMode();
    }

    protected override void Update() {
        base.Update();
        // Timing runs before the button-down check, so the frame in which the press starts adds no
        // time. The threshold is measured from the next frame.
        if (bPressed) {
            pressedTime += Time.deltaTime;

            // For example, at 60 frames per second the threshold is crossed on about the 30th held
            // frame, and the flag keeps later frames from firing again.
            if (pressedTime >= 0.5f && !bLongPressTriggered) {
                bLongPressTriggered = true;
                didLongPressed();
            }
        }
        if (Input.GetButtonDown("Fire1")) {
            bPressed = true;

            // Pressing again clears the long-press flag, so a new hold can trigger. pressedTime is
            // cleared only on release.
            bLongPressTriggered = false;
        }
        if (Input.GetButtonUp("Fire1")) {
            bPressed = false;
            bLongPressTriggered = false;
            pressedTime = 0;
        }
    }

    //--------
    public void show(string title, List<Item> aItems, 
                     ItemInfoDialog.Mode aMode, Rack aRelatedRack = null)
    {
        // If the base dialog refuses to open, nothing here runs, and the mode, selection and list
        // stay as they were.
        if (!base.show(MyDialog.AnimationMode.Slide, true)) {
            return;
        }

        mode = aMode;
        relatedRack = aRelatedRack;
        // The previous selection refers to blocks from an earlier showing, so it is dropped before
        // the list is rebuilt.
        selectedItems.Clear();

        // Only in these two modes does a tap toggle selection, so a tip tells the player that a
        // long press (or a right click on Steam) opens item info instead.
        if (mode == ItemInfoDialog.Mode.Trashcan || 
            mode == ItemInfoDialog.Mode.Decompose) 
        {
            // - Why not use list mode or depository mode? 
            // - because the items which can be decomposed can be found anywhere

            string s_growl = "S_GROWL_LONG_PRESS_VIEW_ITEM_INFO";
            // Steam builds use a separate tip key with a "_PC" suffix, so that tip is counted
            // apart from the default one.
            if (GameManager.isPlatformSteam()) {
                s_growl += "_PC";
            }

            // The tip growls only while the count returned for this key is 3 or less, so it stops
            // after the first few openings.
            int tipCount = GameData.instance.increaseTipCount(s_growl);
            if (tipCount <= 3) {
                scene.growl(s_growl);
            }
        }

        if (lblTitle != null) {
            MyUtils.changeText(lblTitle, title);
        }

        // This only hides the upgrade button. doUpgrade is virtual and does nothing here.
        updateUpgradeButton();
        if (btnBlacklist != null) {
            btnBlacklist.SetActive(false);

            if (aMode == ItemInfoDialog.Mode.Rack) {
                btnBlacklist.SetActive(true);
            }
        }

        if (btnAutoArrange1 != null) {
            // Each action button is shown only in the mode it serves: stash-to-rack in Depository,
            // rack-to-stash in Rack, dump in Trashcan, decompose in Decompose.
            bool bEnabled = (mode == ItemInfoDialog.Mode.Depository);
            btnAutoArrange1.SetActive(bEnabled);
        }

        if (btnAutoArrange2 != null) {
            bool bEnabled = (mode == ItemInfoDialog.Mode.Rack);
            btnAutoArrange2.SetActive(bEnabled);
        }

        if (btnTrashcan != null) {
            bool bEnabled = (mode == ItemInfoDialog.Mode.Trashcan);
            btnTrashcan.SetActive(bEnabled);
        }

        if (btnDecompose != null) {
            bool bEnabled = (mode == ItemInfoDialog.Mode.Decompose);
            btnDecompose.SetActive(bEnabled);
        }

        if (btnSettings != null) {
            if (mode == ItemInfoDialog.Mode.ViewFromList ||
                mode == ItemInfoDialog.Mode.Rack ||
                mode == ItemInfoDialog.Mode.Depository) 
            {
                btnSettings.SetActive(true);
            } else {
                btnSettings.SetActive(false);
            }
        }

        if (btnViewMonsterInfo != null) {
            // The monster button appears only while picking an item to recommend, and its picture
            // is replaced by the waiting monster's head.
            bool bEnabled = (mode == ItemInfoDialog.Mode.PickForRecommend);
            btnViewMonsterInfo.SetActive(bEnabled);

            if (bEnabled) {
                changeViewEqButtonImage();
            }
        }

        // A new list is made from aItems, so adding or removing entries in the caller's list later
        // does not change what this dialog holds.
        dataList = new List<Item>(aItems);
        updateDisplay();
        updateSortingSymbol();

        // Scrolls the content back to the top-left each time the dialog is shown.
        displayPanel.transform.localPosition = new Vector2(0, 0);
    }

    public void updateUpgradeButton() {
        if (btnUpgrade != null) {
            btnUpgrade.SetActive(false);
        }
    }

    //--------
    public virtual void updateDisplay() {
        // Old blocks are removed and any fill still running is stopped before a new one starts, so
        // two coroutine chains never add blocks to the same panel at once.
        MyUtils.removeAllChildren(displayPanel);
        StopAllCoroutines();

        // Sorting a copy keeps dataList in the caller's order, so Default always shows that order
        // even after other modes were chosen.
        remainList = new List<Item>(dataList);
        total = 0;

        if (remainList.Count > 0) {

            // ByType sorts ascending by kind and then by type. Every other sort is descending
            // because it compares b to a. List.Sort is not stable, so items that tie may swap
            // places.
            switch (sortingMode) {
                case SortingMode.Default:
                break;

                case SortingMode.ByType:
                remainList.Sort((a, b) => {
                    if (a.kind != b.kind) {
                        return a.kind.CompareTo(b.kind);
                    }

                    int aType = Item.getType(a);
                    int bType = Item.getType(b);
                    return aType.CompareTo(bType);
                });
                break;

                case SortingMode.QualityKind:
                remainList.Sort((a, b) => {
                    return b.quality.CompareTo(a.quality);
                });
                break;

                case SortingMode.QualityValue:
                remainList.Sort((a, b) => {
                    // Ranks by the sum of the two factors, the same sum that showNextData shows as
                    // a percentage in this mode.
                    float aNum = a.mainAttrFactor + a.extraFactor;
                    return (b.mainAttrFactor + b.extraFactor).CompareTo(aNum);
                });
                break;

                case SortingMode.Durability:
                remainList.Sort((a, b) => {
                    return b.durability.CompareTo(a.durability);
                });
                break;

                case SortingMode.ByPrice:
                remainList.Sort((a, b) => {
                    return b.getAcutalPrice().CompareTo(a.getAcutalPrice());
                });
                break;
            }

            StartCoroutine(showNextData());

        } else {
            // With no items, a single "no items" label is placed half the parent's width across
            // and half its height down, instead of starting the block coroutine.
            Vector2 size = MyUtils.getBoundarySize(displayPanel.transform.parent);
            string s = MyUtils.getString("S_NO_ITEMS");

            GameObject lblobj = MyUtils.createTextGameObject(s, MyColor.textColor, 32);
            lblobj.SetSize(new Vector2(400, 50));
            lblobj.transform.SetParent(displayPanel.transform);
            lblobj.transform.localPosition = new Vector2(size.x / 2, -size.y / 2);
        }
    }

    /// <summary>
    /// Each call places at most one block (the head of remainList), removes it, waits a frame and
    /// then starts the next call, so blocks appear one by one. The content height is recomputed at
    /// the end of every call, so the scroll area grows as rows fill, and the call that finds the
    /// queue empty runs didFinishShowData.
    /// </summary>
    private IEnumerator showNextData() {
        RectTransform cprt = displayPanel.GetComponent<RectTransform>();
        int cw = (int) cprt.sizeDelta.x;

        // Blocks are square, and their side is the whole-number panel width divided by the column
        // count. For example, a panel 500 wide gives 100 with 5 columns and 166 with 3.
        int numberPerRow = (mode == ItemInfoDialog.Mode.CustomerPicked) ? 3 : NUMBER_PER_ROW;
        int width = cw / numberPerRow;
        int height = width;

        if (remainList != null && remainList.Count > 0) {
            Item item = remainList[0];

            string spriteName = item.getSpriteFilename();
            Sprite sprite = MyUtils.getSpriteFromSheet(spriteName, "items_atlas");
            GameObject block = Instantiate(templateBlock);

            // --- gfx
            if (sprite != null) {
                block.name = "Item Block";
                block.transform.SetParent(displayPanel.transform);
                block.SetActive(true);

                ItemBlock itb = block.GetComponent<ItemBlock>();
                itb.dataobj = item;

                GameObject imgObj = block.transform.Find("Item Image").gameObject;
                MyUtils.changeSprite(imgObj, sprite);

                RectTransform rt = block.GetComponent<RectTransform>();
                rt.sizeDelta = new Vector2(width, height);
                rt.localScale = new Vector2(1f, 1f);

                // Anchor and pivot at the top-left corner let the x and y below be measured from
                // the panel's top-left, with y going down as negative values.
                rt.anchorMin = new Vector2(0 , 1);
                rt.anchorMax = new Vector2(0, 1);
                rt.pivot     = new Vector2(0, 1);

                // Cell position from the running count. For example, with 5 columns of width 100,
                // the 8th block (total 7) goes to column 7 % 5 = 2 and row 7 / 5 = 1, so x = 200
                // and y = -100.
                float x = (total % numberPerRow) * width;
                float y = -(total / numberPerRow) * height;
                rt.localPosition = new Vector3(x, y);

                // --- icon
                {
                    Transform icon = block.transform.Find("Quality Icon");
                    if (icon != null) {
                        GameObject iconText = icon.transform.Find("Text").gameObject;

                        Color color = Item.getColorByQuality(item.quality);
                        Color textColor = Item.getIconColorByQuality(item.quality);

                        // Normal quality hides the badge. Magic, Rare and Epic show a badge
                        // coloured for that quality, with a single letter.
                        switch (item.quality) {
                            case Item.Quality.Normal:
                            icon.gameObject.SetActive(false);
                            break;

                            case Item.Quality.Magic:
                            MyUtils.setColor(icon.gameObject, color);
                            MyUtils.setColor(iconText, textColor);
                            MyUtils.changeText(iconText, "M");
                            break;

                            case Item.Quality.Rare:
                            MyUtils.setColor(icon.gameObject, color);
                            MyUtils.setColor(iconText, textColor);
                            MyUtils.changeText(iconText, "R");
                            break;

                            case Item.Quality.Epic:
                            MyUtils.setColor(icon.gameObject, color);
                            MyUtils.setColor(iconText, textColor);
                            MyUtils.changeText(iconText, "E");
                            break;
                        }
                    }
                }

                // --- not for sale icon
                {
                    Transform icon = block.transform.Find("Not For Sale Icon");
                    if (icon != null) {
                        icon.gameObject.SetActive(item.bNotForSale);
                    }
                }

                // --- custom text
                {
                    Transform custTextPanel = block.transform.Find("Cust Text Panel");
                    if (custTextPanel != null) {

                        Transform txtobj = custTextPanel.transform.Find("Text");

                        // The overlay shows the value the current sort uses. For example, factors
                        // 0.8 and 0.15 show "Q: 95%", and durability 95 shows "D: 10" because 9.5
                        // is rounded up. Modes without a value hide the panel.
                        if (sortingMode == SortingMode.QualityValue) {
                            float overallFactor = item.mainAttrFactor + item.extraFactor;
                            int percent = (int)Mathf.RoundToInt(overallFactor * 100);
                            MyUtils.changeText(txtobj, "Q: " + percent + "%");
                            custTextPanel.gameObject.SetActive(true);
                        } else if (sortingMode == SortingMode.Durability) {
                            int durVal = Mathf.CeilToInt(item.durability / 10f);
                            MyUtils.changeText(txtobj, "D: " + durVal);
                            custTextPanel.gameObject.SetActive(true);
                        } else if (sortingMode == SortingMode.ByPrice) {
                            int price = item.getAcutalPrice();
                            MyUtils.changeText(txtobj,  price + " G");
                            custTextPanel.gameObject.SetActive(true);
                        } else {
                            custTextPanel.gameObject.SetActive(false);
                        }
                    }
                }

                // --- transformed effect
                if (item.bTransformed) {
                    // The effect is placed at the item image's sibling index, which moves the
                    // image one place later, so the effect draws behind the item. raycastTarget is
                    // off so it does not take clicks meant for the block.
                    sprite = MyUtils.getSpriteFromSheet("transformed_effect");
                    GameObject effectObj = MyUtils.createImageGameObject(sprite);

                    // Centred in the block: half its width across and half down, because the block
                    // pivot is top-left.
                    float size = MyUtils.getBoundarySize(block).x; // x and y should be the same
                    effectObj.name = "Transformed Effect";
                    effectObj.transform.SetParent(block.transform);

                    int index = imgObj.transform.GetSiblingIndex();
                    effectObj.transform.SetSiblingIndex(index);
                    effectObj.transform.localPosition = new Vector2(size / 2, -size / 2);
                    effectObj.SetSize(new Vector2(size, size));

                    var imgobj = effectObj.GetComponent<Image>();
                    imgobj.raycastTarget = false;

                    var rotater = effectObj.AddComponent<MyRotater>();
                    rotater.speed = 1f;
                    rotater.bClockwise = false;
                }
                
				if (bShowFamiliarity) {
					Transform fpanel = block.transform.Find("Familiarity Panel");
					if (fpanel != null) {
						int itemType = Item.getType(item);
						int familiar = GameData.instance.getPrototypeFamiliar(item.kind, itemType, item.level);
						// Turns on one icon per familiarity point, named "Icon 1" up to "Icon n".
						// For familiarity 2, only Icon 1 and Icon 2 light. Names the block lacks
						// are skipped by the null check.
						for (int i = 0; i < familiar; i++) {
							Transform ficon = fpanel.Find("Icon " + (i + 1));
							if (ficon != null) {
								ficon.gameObject.SetActive(true);
							}
						}

						fpanel.gameObject.SetActive(true);
					}
                }


                GameScene gameScene = GameScene.instance;
                // - check is affordable
                if (mode == ItemInfoDialog.Mode.PickForRecommend &&
                    gameScene.waitingRecommendMonster != null) 
                {
                    bool bAffordable = false;
                    int cost = item.getAcutalPrice();
                    int reqLv = item.getRequiredLevel();
                    Monster mosnter = gameScene.waitingRecommendMonster.dataobj;
                    if (mosnter.tmpMoney >= cost &&
                        mosnter.level >= reqLv) 
                    {
                        bAffordable = true;
                    }

                    if (!bAffordable) {
                        var prefab = Resources.Load("Prefabs/Icon Improper", typeof(GameObject)) as GameObject;
                        if (prefab != null) {
                            GameObject iconX = Instantiate(prefab);
                            iconX.transform.SetParent(block.transform);

                            Vector2 blockSize = MyUtils.getBoundarySize(block);
                            // The marker sits at the block's vertical middle, 3 units left of its
                            // horizontal middle.
                            iconX.transform.localPosition = new Vector2(blockSize.x / 2 - 3, -blockSize.y / 2);
                        }
                    }
                }

                // - lock the prototype items which is not available but enabled
                if (item.bPrototype) {
                    int reqLevel = item.getRequiredLevel();
                    bool bLearned = item.isLearnedPrototype();

                    itb.bLearnedPrototype = bLearned;
                    itb.bLocked = true;

                    if (!bLearned) {
                        MyUtils.fillColor(imgObj);
                    } else {
                        int playerLv = GameData.instance.playerData.level;
                        bool bAvailable = playerLv >= reqLevel;
                        if (!bAvailable) {
                            MyUtils.grayscale(imgObj);
                        } else {
                            itb.bLocked = false;

                            bool bAffordable = true;
                            // This check uses item.price rather than getAcutalPrice, then checks
                            // each required material. For example, needing 3 of one material while
                            // holding 2 marks the block as not affordable.
                            int cost = item.price;
                            if (GameData.instance.playerData.money < cost) {
                                bAffordable = false;
                            }

                            if (bAffordable) {
                                var materials = item.getMaterials();
                                if (materials != null) {
                                    foreach (ItemMaterial.Type type in materials.Keys) {
                                        int reqNumber = materials[type];
                                        int number = GameData.instance.getMaterialNumber(type);
                                        if (number < reqNumber) {
                                            bAffordable = false;
                                            break;
                                        }
                                    }
                                } else {
                                    MyUtils.logWarning("cannot find the item's material data!");
                                }
                            }

                            if (!bAffordable) {
                                var prefab = Resources.Load("Prefabs/Icon Improper", typeof(GameObject)) as GameObject;
                                if (prefab != null) {
                                    GameObject iconX = Instantiate(prefab);
                                    iconX.transform.SetParent(block.transform);

                                    Vector2 blockSize = MyUtils.getBoundarySize(block);
                                    iconX.transform.localPosition = new Vector2(blockSize.x / 2 - 3, -blockSize.y / 2);
                                }
                            }
                        }
                    }
                }

                total ++;
                remainList.RemoveAt(0);

                // Waiting here spreads the blocks over frames. StartCoroutine then runs the next
                // call up to its own yield at once, so that call's block is placed before this
                // call goes on to the height step below.
                yield return new WaitForSeconds(0f);
                StartCoroutine(showNextData());
            } else {
                logWarning("cannot get sprite! spriteName: " + spriteName);
            }
        } else {
            didFinishShowData();
        }

        // ---
        int rows = total / numberPerRow;
        if (total % numberPerRow > 0) {
            rows ++;
        }
        totalHeight = rows * height + TOTAL_HEIGHT_OFFSET;
        setContentHeight(totalHeight);
    }

    /// <summary>
    /// Hook for subclasses. It runs once the queue is empty and every block from this rebuild has
    /// been placed.
    /// </summary>
    protected virtual void didFinishShowData() {}

    // ---- called from event
    public ItemInfoDialog.Mode getMode() {
        return mode;
    }

    public void doSelectItem() {
        SoundManager.play("beep");
        selectItem();
    }

    public void selectAllItems() {
        // Only children named "Item Block" are considered, so the "no items" label and other
        // children are skipped.
        foreach (Transform childTransform in displayPanel.transform) {
            if (childTransform.name == "Item Block") {
                ItemBlock itemBlock = childTransform.GetComponent<ItemBlock>();
                selectItemBlock(itemBlock);
            }
        }
    }

    /// <summary>
    /// Selects every block whose item has both the same kind and the same type as refItem, since a
    /// type number alone is compared only within its kind.
    /// </summary>
    public void selectAllSameTypeItems(Item refItem) {
        int type = Item.getType(refItem);

        foreach (Transform childTransform in displayPanel.transform) {
            if (childTransform.name == "Item Block") {
                ItemBlock itemBlock = childTransform.GetComponent<ItemBlock>();
                Item otherItem = itemBlock.dataobj;
                int otherItemType = Item.getType(otherItem);

                if (otherItem != null && otherItem.kind == refItem.kind && otherItemType == type) {
                    selectItemBlock(itemBlock);
                }
            }
        }
    }

    public void selectAllSameQualityKindItems(Item refItem) {
        Item.Quality q = refItem.quality;
        foreach (Transform childTransform in displayPanel.transform) {
            if (childTransform.name == "Item Block") {
                ItemBlock itemBlock = childTransform.GetComponent<ItemBlock>();
                Item otherItem = itemBlock.dataobj;

                if (otherItem != null && otherItem.quality == q) {
                    selectItemBlock(itemBlock);
                }
            }
        }
    }

    /// <summary>
    /// The clicked block is taken from the EventSystem's current selection, so this must run from
    /// that block's click event.
    /// </summary>
    public void selectItem() {
        GameScene gamescene = GameScene.instance;
        GameObject targetObj = EventSystem.current.currentSelectedGameObject;

        ItemBlock itemBlock = targetObj.GetComponent<ItemBlock>();
        Item item = itemBlock.dataobj;

        if (mode == ItemInfoDialog.Mode.Trashcan || mode == ItemInfoDialog.Mode.Decompose) {
            bool bMultiSelect = false;
            // On Steam, Ctrl, Alt and Shift select all items, all items of the same quality, or
            // all items of the same kind and type. These paths only add to the selection and never
            // unselect.
            if (GameManager.isPlatformSteam()) {
                if (scene.isCtrlKeyPressed()) {
                    bMultiSelect = true;
                    selectAllItems();
                } else if (scene.isAltKeyPressed()) {
                    bMultiSelect = true;
                    selectAllSameQualityKindItems(item);
                } else if (scene.isShiftKeyPressed()) {
                    bMultiSelect = true;
                    selectAllSameTypeItems(item);
                }
            }

            // A plain tap toggles the block. It is skipped after a long press (which opened item
            // info instead) and after a modifier selection.
            if (!bLongPressTriggered && !bMultiSelect) {
                if (!itemBlock.bSelected) {
                    selectItemBlock(itemBlock);
                } else {
                    unselectItemBlock(itemBlock);
                }
            }

        } else if (mode == ItemInfoDialog.Mode.PickForRecommend) {
            if (gamescene != null && gamescene.waitingRecommendMonster != null) {
                Monster monster = gamescene.waitingRecommendMonster.dataobj;
                // The info screen compares the item against what the monster already uses in that
                // slot: its weapon, the armor of the same armor type, or the potion itself.
                Item equippedItem = null;
                if (item.isWeapon) {
                    equippedItem = monster.weapon;
                } else if (item.isArmor) {
                    Armor.Type armorType = (Armor.Type) Item.getType(item);
                    equippedItem = monster.getArmor(armorType);
                } else if (item.isPotion) {
                    equippedItem = item;
                }

                gamescene.showEquippedItemInfo(equippedItem, monster);
                gamescene.showItemInfo(item, mode);
            } else {
                logWarning("waitingRecommendMonster is null!");
            }
        } else {
            // Unlocked blocks go to GameScene. Locked prototype blocks explain why with a growl
            // and an error sound instead.
            if (!itemBlock.bLocked) {
                if (gamescene != null) {
                    gamescene.onSelectItem(item, mode);
                }
            } else {
                if (scene != null) {
                    int playerLv = GameData.instance.playerData.level;
                    int izReqLv = item.getRequiredLevel();
                    bool bLearned = itemBlock.bLearnedPrototype;
                    string msg = null;

                    // The message is chosen by level and recipe. For example, player level 10,
                    // required level 15 and a learned recipe gives S_ALERT_ITEM_LOCKED_BY_LEVEL.
                    // Required level 5 with an unlearned recipe gives
                    // S_ALERT_ITEM_LOCKED_BY_RECIPE.
                    if (izReqLv > playerLv) {
                        if (!bLearned) {
                            msg = MyUtils.getString("S_ALERT_ITEM_LOCKED", izReqLv);
                        } else {
                            msg = MyUtils.getString("S_ALERT_ITEM_LOCKED_BY_LEVEL", izReqLv);
                        }
                    } else {
                        if (!bLearned) {
                            msg = MyUtils.getString("S_ALERT_ITEM_LOCKED_BY_RECIPE", izReqLv);
                        } else {
                            MyUtils.logWarning("should not happen this...");
                        }
                    }

                    if (msg != null) {
                        scene.growl(msg);
                        SoundManager.play("error");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Blocks are added in display order, so child index i is the i-th item after sorting, counting
    /// from the top-left across each row. Returns null when the index is too large.
    /// </summary>
    public GameObject getItemBlockAt(int index) {
        if (displayPanel.transform.childCount > index) {
            return displayPanel.transform.GetChild(index).gameObject;
        } else {
            MyUtils.logWarning("the index exceeds the children count... index: " + index + 
                               ", children count: " + displayPanel.transform.childCount);
        }

        return null;
    }

    public void showIndicatorAtBlock(int index) {
        if (isVisible()) {
            // Waits 0.2 seconds (0.02 × 10) so the block exists before the indicator is placed.
            // The offset is half the block's width across and -170 down, and both parts are
            // multiplied by the dialog's x scale.
            MyUtils.delayProcess(0.02f * 10, ()=>{
                scene.clearIndicators();

                GameObject blockObj = getItemBlockAt(index);
                Vector2 size = blockObj.GetSize();
                Vector2 offset = new Vector2(size.x / 2, -170);

                float scale = this.transform.localScale.x;
                offset.x *= scale;
                offset.y *= scale;

                scene.showIndicatorAtTarget(blockObj, offset);
            });
        }
    }

    public virtual void doUpgrade() {}

    public void doSettings() {
        if (GameScene.instance != null) {
            GameScene.instance.showEquipmentSettingsDialog();
        }
    }

    public void doSorting() {
        // Steps to the next mode. For example, ByPrice + 1 reaches MAX and wraps to Default.
        sortingMode ++;
        if (sortingMode >= SortingMode.MAX) {
            sortingMode = SortingMode.Default;
        }

        UserPref.setItemListSortingMode((int)sortingMode);
        // Blocks are rebuilt without highlights, so the selection is cleared to match what the
        // player sees.
        selectedItems.Clear();
        updateDisplay();
        updateSortingSymbol();
    }

    private void updateSortingSymbol() {
        if (btnSorting == null) {
            return;
        }
    
        GameObject imgobj = (GameObject) btnSorting.transform.Find("Image").gameObject;
        GameObject textobj = (GameObject) btnSorting.transform.Find("Text").gameObject;
        // Both the text and the image are hidden first, and each mode turns on just the one it
        // uses.
        imgobj.SetActive(false);
        textobj.SetActive(false);

        switch (sortingMode) {
            case SortingMode.Default:
            MyUtils.changeText(textobj, "Time");
            textobj.SetActive(true);
            break;

            case SortingMode.ByType:
            MyUtils.changeText(textobj, "Type");
            textobj.SetActive(true);
            break;

            case SortingMode.QualityKind:
            // The sprite variable declared in this case is shared by the whole switch, so the
            // later cases assign it without declaring it again.
            Sprite sprite = MyUtils.getSpriteFromSheet("icon_star");
            MyUtils.changeSprite(imgobj, sprite);
            MyUtils.setColor(imgobj, MyColor.white);
            imgobj.SetActive(true);
            break;
            
            case SortingMode.QualityValue:
            MyUtils.changeText(textobj, "QLT");
            textobj.SetActive(true);
            break;
            
            case SortingMode.Durability:
            sprite = MyUtils.getSpriteFromSheet("icon_durability");
            MyUtils.changeSprite(imgobj, sprite);
            MyUtils.setColor(imgobj, MyColor.orange);
            imgobj.SetActive(true);
            break;

            case SortingMode.ByPrice:
            sprite = MyUtils.getSpriteFromSheet("icon_gold");
            MyUtils.changeSprite(imgobj, sprite);
            MyUtils.setColor(imgobj, MyColor.white);
            imgobj.SetActive(true);
            break;
        }
    }

    protected virtual void didLongPressed() {
        // Opens info for the GUI object under the held press. showClickedItemInfo decides whether
        // that is allowed in the current mode.
        GameObject targetObj = MyUtils.getSelectedGUI();
        showClickedItemInfo(targetObj);
    }

    public virtual void didRightClickItemBlock(Transform t) {
        if (GameManager.isPlatformSteam()) {
            showClickedItemInfo(t.gameObject);
        }
    }

    protected void showClickedItemInfo(GameObject targetObj) {
        // Acts only in Trashcan and Decompose modes, where a tap toggles selection, so long press
        // or right click is the way to see item info there.
        if (mode == ItemInfoDialog.Mode.Trashcan || mode == ItemInfoDialog.Mode.Decompose) {
            if (targetObj != null) {
                ItemBlock itemBlock = targetObj.GetComponent<ItemBlock>();
                if (itemBlock != null) {
                    Item item = itemBlock.dataobj;
                    if (item != null) {
                        scene.showItemInfo(item);
                    } else {
                        logWarning("there is no item data!");
                    }
                } else {
                    logWarning("there is no ItemBlock component!");
                }
            } else {
                logWarning("targetObj is null!");
            }
        }
    }

    public void doTrashcan() {
        GameScene gamescene = GameScene.instance;
        // While the tutorial is on, the action is refused with a message before the selection is
        // checked.
        if (gamescene != null && gamescene.bTutorialEnabled) {
            gamescene.showDisableUIMsg();
            return;
        }

        if (selectedItems.Count == 0) {
            scene.alert("S_ALERT_DIDNT_SELECT_ANY_ITEM", null);
        } else {
            // The dump happens only through the confirmation callback, which passes the current
            // selectedItems to GameScene.
            scene.confirm("S_CONFIRM_DUMP_ITEMS", confirmedDumpItems);
        }
    }

    public void confirmedDumpItems() {
        GameScene gamescene = GameScene.instance;
        if (gamescene != null) {
            // selectedItems is the list this dialog keeps, not a new one, so it holds whatever is
            // selected when the player confirms.
            gamescene.didDumpItems(selectedItems);
        } else {
            MyUtils.logWarning("this is not in GameScene.");
            SoundManager.playError();
        }
    }

    public void doDecompose() {
        GameScene gamescene = GameScene.instance;
        if (gamescene != null && gamescene.bTutorialEnabled) {
            gamescene.showDisableUIMsg();
            return;
        }

        // Unlike doTrashcan, nothing is shown when there is no GameScene.
        if (gamescene != null) {
            if (selectedItems.Count == 0) {
                scene.alert("S_ALERT_DIDNT_SELECT_ANY_ITEM", null);
            } else {
                scene.confirm("S_CONFIRM_DECOMPOSE_ITEM", confirmedDecompose);
            }
        }
    }

    public void confirmedDecompose() {
        GameScene gamescene = GameScene.instance;
        if (gamescene != null) {
            gamescene.didChooseDecomposeItems(selectedItems);
        } else {
            MyUtils.logWarning("this is not in GameScene.");
            SoundManager.playError();
        }
    }

    public void doAutoArrangeIntoRack() {
        GameScene gamescene = GameScene.instance;
        // Works only in Depository mode with at least one item. The rack to reopen is read from
        // the first item before any item is moved.
        if (gamescene != null && dataList.Count > 0 && mode == ItemInfoDialog.Mode.Depository) {
            Rack relatedRack = dataList[0].rack;

            bool bAnyOneWasArranged = false;
            List<RackSprite> updateRackSpriteList = new List<RackSprite>();

            foreach (Item item in dataList) {
                // Items marked not for sale stay in the depository.
                if (!item.bNotForSale) {
                    bool bWasArranged = gamescene.arrangeItemIntoRack(item);
                    if (bWasArranged) {
                        bAnyOneWasArranged = true;

                        // Each rack sprite that received items is recorded once, even when several
                        // items land on it, so each is refreshed only once below.
                        RackSprite sprite = gamescene.findRackSpriteByData(item.rack);
                        if (sprite != null) {
                            if (!updateRackSpriteList.Contains(sprite)) {
                                updateRackSpriteList.Add(sprite);
                            }
                        }
                    }
                }
            }

            if (bAnyOneWasArranged) {
                // The list dialog is reopened for the rack read before arranging, which rebuilds
                // its contents after the moves.
                gamescene.showItemListDlg(relatedRack);
                foreach (RackSprite sprite in updateRackSpriteList) {
                    sprite.updateDisplay();
                }

                SoundManager.play("something_dropped");
            } else {
                scene.growl("S_GROWL_NO_SUITABLE_RACK_EXISTED");
                SoundManager.playError();
            }
        } else {
            scene.growl("S_GROWL_DEPOSITORY_OR_RACK_EMPTY");
            SoundManager.playError();
        }
    }

    public void doAutoArrangeIntoStash() {
        GameScene gamescene = GameScene.instance;
        if (gamescene != null && dataList.Count > 0 && mode == ItemInfoDialog.Mode.Rack) {
            // The rack sprite is looked up from the first item before anything moves. If it is
            // missing, the method stops with an error alert and no item is moved.
            RackSprite relatedRackSprite = gamescene.findRackSpriteByData(dataList[0].rack);
            if (relatedRackSprite == null) {
                logWarning("cannot find realated rack sprite!");
                scene.alert("S_ALERT_INTERNAL_ERROR_SHORT");
                SoundManager.playError();
                return;
            }

            bool bAnyOneWasArranged = false;

            // Unlike the depository path, every item is tried here, including those marked not for
            // sale.
            foreach (Item item in dataList) {
                bool bWasArranged = gamescene.arrangeItemIntoChest(item);
                if (bWasArranged) {
                    bAnyOneWasArranged = true;
                }
            }

            if (bAnyOneWasArranged) {
                gamescene.showItemListDlg(relatedRackSprite);
                relatedRackSprite.updateDisplay();

                SoundManager.play("something_dropped");
            } else {
                scene.growl("S_GROWL_NO_SUITABLE_CHEST_EXISTED");
                SoundManager.playError();
            }
        } else {
            scene.growl("S_GROWL_DEPOSITORY_OR_RACK_EMPTY");
            SoundManager.playError();
        }
    }

    public void doViewMonsterInfo() {
        SoundManager.playClickButton();

        GameScene gamescene = GameScene.instance;
        if (gamescene != null) {
            // Opens info for the monster waiting for a recommendation, the same one whose head is
            // on this button.
            MonsterSprite sprite = gamescene.waitingRecommendMonster;
            if (sprite != null) {
                gamescene.showMonsterInfo(sprite.dataobj);
            } else {
                logWarning("waitingRecommendMonster is null!");
            }
        }
    }

    //---- private
    private void changeViewEqButtonImage() {
        GameScene gamescene = GameScene.instance;
        if (gamescene != null) {
            MonsterSprite sprite = gamescene.waitingRecommendMonster;
            if (sprite != null) {
                GameObject imgobj = btnViewMonsterInfo.transform.Find("Image").gameObject;
                // The button shows the waiting monster's head, tinted with its display colour, and
                // shows the VIP mark only when the monster is a customer.
                Sprite mSprite = sprite.dataobj.getHeadSprite();
                MyUtils.changeSprite(imgobj, mSprite);
                MyUtils.setColor(imgobj, sprite.dataobj.displayColor);

                GameObject vipobj = btnViewMonsterInfo.transform.Find("VIP").gameObject;
                vipobj.gameObject.SetActive(sprite.dataobj.bCustomer);
            } else {
                logWarning("cannot find waiting recommend monster!");
            }
        }
    }

    private void selectItemBlock(ItemBlock block) {
        if (block == null) {
            logWarning("block is null!!");
            return;
        }

        Item item = block.dataobj;

        block.bSelected = true;
        // Checking Contains first keeps items unique when a modifier selection reaches blocks that
        // are already selected. For example, Ctrl-selecting all twice still lists each item once.
        if (!selectedItems.Contains(item)) {
            selectedItems.Add(item);
        }

        highlightBlock(block);
    }

    private void unselectItemBlock(ItemBlock block) {
        if (block == null) {
            logWarning("block is null!!");
        }

        Item item = block.dataobj;

        block.bSelected = false;
        // Removes the item from the shared list and clears the block's flag and highlight, so the
        // next dump or decompose leaves it out.
        if (selectedItems.Contains(item)) {
            selectedItems.Remove(item);
        }

        unhighlightBlock(block);
    }

    protected void highlightBlock(ItemBlock block) {
        // Fully opaque colour applied to the whole block while it is selected.
        Color32 color = new Color32(255, 171, 88, 255);
        MyUtils.setColor(block.gameObject, color);
    }

    protected void unhighlightBlock(ItemBlock block) {
        // Alpha 0, so the block background becomes transparent again.
        Color32 color = new Color32(43, 43, 43, 0);
        MyUtils.setColor(block.gameObject, color);
    }

    /// <summary>
    /// Returns the first child whose ItemBlock's dataobj == item, or null when there is none.
    /// </summary>
    private GameObject getBlockByData(Item item) {
        foreach (Transform child in displayPanel.transform) {
            ItemBlock block = child.GetComponent<ItemBlock>();
            if (block.dataobj == item) {
                return child.gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Refreshes only the not-for-sale icon of one item's block, without rebuilding the list.
    /// </summary>
    public void updateItemBlock(Item item) {
        GameObject blockObj = getBlockByData(item);
        if (blockObj != null) {
            Transform iconTS = blockObj.transform.Find("Not For Sale Icon");
            if (iconTS != null) {
                iconTS.gameObject.SetActive(item.bNotForSale);
            }
        } else {
            logWarning("cannot find the block game object!");
        }
    }
}
