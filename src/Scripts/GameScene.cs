/*
 * Extends the shop scene with several features: gating for modal events, quizzes and one-off
 * tutorials; moving items between racks and chests; decoration grid effects; companion selection;
 * salary pickup; sold-item tracking; and a set of debug helpers. Nearly every show method first
 * checks isProcessingEvent and isShowingTutorial, so only one overlay runs at a time, and event
 * and quiz display also pause the game and switch the pause button and label. One-off tutorials
 * share a pattern: the tip key for a numeric tip type is read from GameData, a count of zero
 * allows the tutorial, and raising the count by 99 keeps the same check from passing again.
 * Decoration effects work on shared grid matrices that are zeroed and then rebuilt from every
 * decoration plus the carpet. The testing helpers fill GameData and the scene with generated
 * money, materials, items, reviews, customers and showcase sprites.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class GameScene : MyScene
{
    #region Event and Tutorial
    /// <summary>
    /// Shows an event of the given type whose character is a random unlocked monster type. Returns
    /// false without changing anything when another overlay or tutorial is active, otherwise true.
    /// </summary>
    public bool showDownloadEvent(GameEvent.Type aType)
    {
        if (isProcessingEvent() || isShowingTutorial()) {
            return false;
        }

        Monster.Type monType = Monster.getRandomUnlockedMonsterType();
        GameEvent ev = GameEvent.getInstance(aType);
        ev.characterType = monType;
        showEvent(ev);

        return true;
    }

    /// <summary>
    /// Pauses the game and opens the event view, passing the optional callback through to it. A
    /// null event still returns true but leaves the game unpaused and shows nothing, so true only
    /// means that no overlay blocked the call.
    /// </summary>
    public bool showEvent(GameEvent ev, EventView.DidSpeakDelegate callback=null)
    {
        if (isProcessingEvent() || isShowingTutorial()) {
            return false;
        }

        if (ev != null) {
            pause();
            updatePauseButton(false);
            lblPaused.SetActive(true);

            eventView.show(ev, callback);
        }

        return true;
    }

    /// <summary>
    /// Uses the same blocking and pausing steps as showEvent, then opens the quiz view;
    /// bImmediately is handed to quizView.show unchanged.
    /// </summary>
    public bool showQuiz(bool bImmediately=false)
    {
        if (isProcessingEvent() || isShowingTutorial()) {
            return false;
        }

        pause();
        updatePauseButton(false);
        lblPaused.SetActive(true);
        quizView.show(bImmediately);

        return true;
    }

    /// <summary>
    /// True while the event view, the quiz view or the tutorial object is active in the hierarchy.
    /// This is the shared guard that keeps these overlays from stacking on each other.
    /// </summary>
    public bool isProcessingEvent()
    {
        return eventView.gameObject.activeInHierarchy ||
            quizView.gameObject.activeInHierarchy ||
            tutorial.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Esc handling is allowed only when the base scene allows it and none of the event, quiz or
    /// tutorial overlays is on screen.
    /// </summary>
    protected override bool isEscapable()
    {
        if (base.isEscapable() && !isProcessingEvent()) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// In edit mode, Esc first closes the design shop dialog through the base handler when that
    /// dialog is visible; only with the dialog hidden does Esc leave edit mode. Outside edit mode
    /// the base handler runs.
    /// </summary>
    protected override void doEscFunction()
    {
        if (isInEditMode()) {
            if (designShopDlg.isVisible()) {
                base.doEscFunction();
            } else {
                doSwitchEditMode();
            }
        } else {
            base.doEscFunction();
        }
    }

    #endregion Tuturial and Event

    #region Sudden Customer Tutorial
    /// <summary>
    /// Returns false when no tutorial object exists, so callers need no null check of their own.
    /// </summary>
    public bool isShowingThiefTutorial()
    {
        return tutorial != null && tutorial.isThiefTutorial();
    }

    /// <summary>
    /// The thief tutorial for tip type 1000 may start only after all main tutorials are finished
    /// and while its stored tip count is zero. The count is raised by 99 before starting, so later
    /// calls see a nonzero count and return false. Unlike the other starters here, this one passes
    /// 1 as the second argument to tutorial.start.
    /// </summary>
    public bool showThiefTutorial()
    {
        if (isProcessingEvent() || isShowingTutorial()) {
            return false;
        }

        if (Tutorial.isFinishedAll() && !tutorial.isThiefTutorial()) {
            int tipType = 1000;
            string tipKey = Tutorial.getTipKey(tipType);
            int count = GameData.instance.getTipCount(tipKey);
            if (count == 0) {
                GameData.instance.increaseTipCount(tipKey, 99);
                tutorial.start(tipType, 1);
                return true;
            }
        }

        return false;
    }

    public bool isShowingRichmanTutorial()
    {
        return tutorial != null && tutorial.isRichmanTutorial();
    }

    /// <summary>
    /// Query only: reports whether the richman tutorial (tip type 1100) is due. It neither raises
    /// the tip count nor starts anything; both are left to the caller that acts on true.
    /// </summary>
    public bool shouldShowRichmanTutorial()
    {
        if (isProcessingEvent() || isShowingTutorial()) {
            return false;
        }

        if (Tutorial.isFinishedAll() && !tutorial.isRichmanTutorial()) {
            int tipType = 1100;
            string tipKey = Tutorial.getTipKey(tipType);
            int count = GameData.instance.getTipCount(tipKey);
            if (count == 0) {
                return true;
            }
        }

        return false;
    }

    public bool isShowingPissedCustomerTutorial()
    {
        return tutorial != null && tutorial.isPissedCustomerTutorial();
    }

    /// <summary>
    /// Performs the same query-only check as shouldShowRichmanTutorial, for tip type 1200.
    /// </summary>
    public bool shouldShowPissedCustomerTutorial()
    {
        if (isProcessingEvent() || isShowingTutorial()) {
            return false;
        }

        if (Tutorial.isFinishedAll() && !tutorial.isPissedCustomerTutorial()) {
            int tipType = 1200;
            string tipKey = Tutorial.getTipKey(tipType);
            int count = GameData.instance.getTipCount(tipKey);
            if (count == 0) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when the tutorial object is running any one of the thief, richman or pissed-customer
    /// tutorials.
    /// </summary>
    public bool isShowingSuddenTutorial()
    {
        return isShowingThiefTutorial() ||
                isShowingRichmanTutorial() ||
                isShowingPissedCustomerTutorial();
    }

    /// <summary>
    /// Maps each equipment type that has its own tutorial to a tutorial state; for example,
    /// Repairer gives 7200. Every other type falls through to 0.
    /// </summary>
    private int getEquipmentTutorialState(Equipment.Type eqType)
    {
        int state = 0;
        switch (eqType) {
            case Equipment.Type.Decomposer: state = 7100; break;
            case Equipment.Type.Repairer: state = 7200; break;
            case Equipment.Type.Enchanter: state = 7300; break;
            case Equipment.Type.Transformer: state = 7400; break;
            case Equipment.Type.OperatingTable: state = 7500; break;
        }

        return state;
    }

    /// <summary>
    /// Starts the tutorial for one piece of equipment at most while its tip count stays nonzero
    /// afterwards. It also requires that a sprite for that equipment type is found in the scene and
    /// that eqType is not the zero enum value. The state from getEquipmentTutorialState is used
    /// both to build the tip key and as the tutorial start state.
    /// </summary>
    public bool showEquipmentTutorial(Equipment.Type eqType)
    {
        if (isProcessingEvent() || isShowingTutorial()) {
            return false;
        }

        var eqSprite = getTargetEquipmentSprite(eqType);
        if (Tutorial.isFinishedAll() && eqType != 0 &&
            eqSprite != null) {
            int state = getEquipmentTutorialState(eqType);
            string tipKey = Tutorial.getTipKey(state);
            int count = GameData.instance.getTipCount(tipKey);
            if (count == 0) {
                GameData.instance.increaseTipCount(tipKey, 99);
                tutorial.start(state, 0);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Starts the one-off decoration tutorial for tip type 1300, gated on player level 5 or above.
    /// A level 4 player gets false and the tip count stays 0, so a later call can still start it.
    /// </summary>
    public bool showDecorationTutorial()
    {
        if (isProcessingEvent() || isShowingTutorial()) {
            return false;
        }

        if (Tutorial.isFinishedAll() && !tutorial.isDecorationTutorial()) {
            int level = GameData.instance.getPlayerLevel();
            int tipType = 1300;
            string tipKey = Tutorial.getTipKey(tipType);
            int count = GameData.instance.getTipCount(tipKey);
            if (count == 0 && level >= 5) {
                GameData.instance.increaseTipCount(tipKey, 99);
                tutorial.start(tipType, 0);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Always returns false, so the close-shop tutorial is never started from here.
    /// </summary>
    public bool showCloseShopTutorial()
    {
        return false;
    }

    /// <summary>
    /// Starts the one-off quiz tutorial for tip type 1500 from player level 10 upward. Besides
    /// starting it, this resets the last quiz trigger time and refreshes the event area.
    /// </summary>
    public bool showQuizTutorial()
    {
        if (isProcessingEvent() || isShowingTutorial()) {
            return false;
        }

        if (Tutorial.isFinishedAll() && !tutorial.isQuizTutorial()) {
            int level = GameData.instance.getPlayerLevel();
            int tipType = 1500;
            string tipKey = Tutorial.getTipKey(tipType);
            int count = GameData.instance.getTipCount(tipKey);
            if (count == 0 && level >= 10) {
                GameData.instance.increaseTipCount(tipKey, 99);
                tutorial.start(tipType, 0);
                GameData.instance.resetLastTriggerQuizTime();
                updateEventArea();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// bForce skips the finished-all and already-running checks. The tutorial still needs a zero
    /// tip count and player level 15 or above, so a forced call after the first showing returns
    /// false.
    /// </summary>
    public bool showEmployeeTutorial(bool bForce=false)
    {
        if (isProcessingEvent() || isShowingTutorial()) {
            return false;
        }

        if ((Tutorial.isFinishedAll() && !tutorial.isEmployeeTutorial()) || bForce) {
            int level = GameData.instance.getPlayerLevel();
            int tipType = 1600;
            string tipKey = Tutorial.getTipKey(tipType);
            int count = GameData.instance.getTipCount(tipKey);
            if (count == 0 && level >= 15) {
                GameData.instance.increaseTipCount(tipKey, 99);
                tutorial.start(tipType, 0);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Here bForce also overrides the tip count, so a forced call at level 25 or above starts the
    /// expand tutorial again even after it was shown, raising the count by another 99 each time.
    /// Below level 25 nothing starts, forced or not.
    /// </summary>
    public bool showExpandTutorial(bool bForce=false)
    {
        if (isProcessingEvent() || isShowingTutorial()) {
            return false;
        }

        if ((Tutorial.isFinishedAll() && !tutorial.isExpandTutorial()) || bForce) {
            int level = GameData.instance.getPlayerLevel();
            int tipType = 1700;
            string tipKey = Tutorial.getTipKey(tipType);
            int count = GameData.instance.getTipCount(tipKey);
            if (count == 0 || bForce) {
                if (level >= 25) {
                    GameData.instance.increaseTipCount(tipKey, 99);
                    tutorial.start(tipType, 0);
                    return true;
                }
            }
        }

        return false;
    }
    #endregion Tutorial and Event

    #region Item arrangement and manipulation
    /// <summary>
    /// Moves an item that currently sits in a rack into a suitable chest. Returns true only when
    /// the move happens; a null item, an item with no rack, or no suitable chest all give false.
    /// </summary>
    public bool arrangeItemIntoChest(Item item, bool bNotify=false)
    {
        bool bSuccessful = false;

        if (item != null && item.rack != null) {
            RackSprite targetRS = getASuitableChest(item);
            if (targetRS != null) {
                // The source rack sprite is looked up before item.rack is cleared, because after
                // the next two lines item.rack no longer refers to that rack.
                RackSprite oriRS = findRackSpriteByData(item.rack);

                // The item is detached from its old rack and its back reference cleared before it
                // is added to the chest, so it is not held by two containers at the same time.
                item.rack.removeItem(item);
                item.rack = null;

                targetRS.addItem(item);
                targetRS.updateDisplay();

                // With bNotify set, the old rack's display is refreshed, its item list dialog is
                // reopened to show the removal, and a drop sound plays.
                if (bNotify) {
                    if (oriRS != null) {
                        oriRS.updateDisplay();
                        showItemListDlg(oriRS);
                    }

                    SoundManager.play("something_dropped");
                }
                bSuccessful = true;
            } else {
                // unable to put this item back into any chests or storages.
                if (bNotify) {
                    SoundManager.playError();
                }

                // The growl is shown whether or not bNotify is set; only the error sound depends
                // on it.
                growl("S_GROWL_NO_SUITABLE_CHEST_EXISTED");
            }
        } else {
            logWarning("cannot move item from a container!");
            if (bNotify) {
                SoundManager.playError();
            }
        }

        return bSuccessful;
    }

    /// <summary>
    /// Moves an item into a suitable rack. The return value is true whenever a target rack is
    /// found, including the case where the item has no parent rack and only a warning is logged.
    /// </summary>
    public bool arrangeItemIntoRack(Item item, bool bNotify = false)
    {
        RackSprite targetRS = getASuitableRack(item);
        if (targetRS != null) {
            Rack oriRack = item.rack;
            if (oriRack != null) {
                oriRack.removeItem(item);
                targetRS.addItem(item);
                // Unlike arrangeItemIntoChest, the target display refresh here also depends on
                // bNotify, and the item list dialog is opened with the Rack data rather than a
                // rack sprite.
                if (bNotify) {
                    targetRS.updateDisplay();
                    showItemListDlg(oriRack);
                    SoundManager.play("something_dropped");
                }
            } else {
                logWarning("there is no parent rack object!");
            }
            return true;
        } else {
            if (bNotify) {
                growl("S_GROWL_NO_SUITABLE_RACK_EXISTED");
                SoundManager.playError();
            }
        }
        return false;
    }
    #endregion Item

    #region Camera
    /// <summary>
    /// Moves the camera 5.6 units left along x only; the right shift below uses SHIFT_CAMERA_X.
    /// </summary>
    public void doShiftCameraLeft()
    {
        shiftCamera(new Vector2(-5.6f, 0));
    }

    public void doShiftCameraRight()
    {
        shiftCamera(new Vector2(SHIFT_CAMERA_X, 0));
    }
    #endregion Camera

    #region Pioneer Party
    /// <summary>
    /// Callback from the companion picker. When the player's money covers the summed pioneer cost,
    /// the selection goes into TempData and the scene switches to MapScene; this method itself
    /// deducts nothing. Otherwise the mask is hidden and a not-enough-money alert plays with an
    /// error sound, leaving the scene as it is.
    /// </summary>
    public void didChooseTeammate(List<Monster> selectedList)
    {
        int cost = calculateCompanionsCost(selectedList);
        int playerMoney = GameData.instance.playerData.money;

        if (playerMoney >= cost) {
            TempData.instance.travelCompanions = selectedList;
            // no need to clean data here
            // data is still needed for other scenes.
            Singleton<GameManager>.Instance.changeScene("MapScene", false);
        } else {
            hideMask();
            alert("S_ALERT_MONEY_IS_NOT_ENOUGH");
            SoundManager.playError();
        }
    }

    /// <summary>
    /// Sums getPioneerCost over the companions, so an empty list costs 0; for example, costs of
    /// 120, 80 and 50 give 250.
    /// </summary>
    public int calculateCompanionsCost(List<Monster> companions)
    {
        int cost = 0;
        int num = 0;
        foreach (Monster mon in companions) {
            int pcost = mon.getPioneerCost();
            cost += pcost;
            num++;
        }

        return cost;
    }
    #endregion Pioneer Party

    #region Salary
    /// <summary>
    /// Handles a dropped salary coin addressed to an employee. The coin's target guid is resolved
    /// to employee data, then to that employee's scene sprite, and the sprite is sent walking to
    /// the coin. Each missing link (guid, employee or sprite) logs its own warning and ends the
    /// handling.
    /// </summary>
    public void onSalaryDropped(Gold g)
    {
        string targetGuid = g.targetMonsterGuid;
        if (targetGuid != null) {
            Employee target = GameData.instance.getEmployeeById(targetGuid);
            if (target != null) {
                MonsterSprite ms = findMonsterSpriteByEmployee(target);
                if (ms != null) {
                    // A sleeping employee is woken first, and its current movement is stopped
                    // before the new move, so the walk to the coin replaces whatever the sprite
                    // was doing.
                    EmployeeSprite esp = ms.GetComponent<EmployeeSprite>();
                    if (esp.isSleeping())
                        esp.wakeUp();
                    ms.stop();
                    // Walk speed 3 and the money-eyes look are set for this trip; this method does
                    // not restore them.
                    ms.setWalkSpeed(3);
                    ms.showMoneyEyes();
                    ms.controlMoveTo(g.transform.position);
                } else {
                    logWarning("cannot find target monster sprite!");
                }
            } else {
                logWarning("cannot find target employee data!");
            }
        } else {
            logWarning("there is no target monster guid.");
        }
    }

    #endregion Salary

    /// <summary>
    /// Records an item as sold, keyed by its guid. A second call with the same guid only logs a
    /// warning, so each guid is stored once.
    /// </summary>
    public void addSoldItem(Item item)
    {
        if (item != null) {
            if (!soldItemsDic.ContainsKey(item.guid)) {
                soldItemsDic.Add(item.guid, true);
            } else {
                logWarning("got duplicated item!");
            }
        } else {
            logWarning("item is null!");
        }
    }

    /// <summary>
    /// Looks the guid up in the sold-items dictionary; a null item logs a warning and counts as not
    /// sold.
    /// </summary>
    public bool isItemAlreadySold(Item item)
    {
        if (item != null) {
            return soldItemsDic.ContainsKey(item.guid);
        } else {
            logWarning("item is null!");
        }
        return false;
    }

    #region Decoration
    /// <summary>
    /// Shows the carpet only when the saved carpet level is above 0 and the carpet object exists.
    /// Its data object is created on first use and otherwise has its level updated in place. The
    /// aura and grid effect are then applied and the sprite is swapped for that level; for example,
    /// level 3 loads de_carpet_3 from store_atlas.
    /// </summary>
    private void setupCarpet(bool bAuraVisible = false)
    {
        int level = GameData.instance.carpetLevel;
        if (level > 0 && carpet != null) {
            if (carpet.dataobj == null) {
                carpet.dataobj = Decoration.getInstance(Equipment.Type.Decoration_Carpet, level);
            } else {
                carpet.dataobj.level = level;
            }
            setupDecoration(carpet, bAuraVisible);
            Sprite spr = MyUtils.getSpriteFromSheet("de_carpet_" + level, "store_atlas");
            Transform trSprite = carpet.transform.Find("sprite");
            MyUtils.changeSprite(trSprite, spr);
            carpet.gameObject.SetActive(true);
        } else {
            carpet.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds all decoration effects with auras hidden. It then plays three magic-cast animations
    /// stacked vertically over the carpet centre at y offsets of (1 - i) * 1.2, that is +1.2, 0 and
    /// -1.2, using the carpet's sorting order.
    /// </summary>
    public void didPurchaseCarpet()
    {
        initDecorationEffects(true);
        Vector2 carpetCenterPos = carpet.gameObject.transform.position;
        int sortingOrder = MyUtils.getSortingOrder(carpet.gameObject);
        float step = 1.2f;
        for (int i = 0; i < 3; i++) {
            playCastMagicAnimation(carpetCenterPos + new Vector2(0, (1 - i) * step),
                sortingOrder, step);
        }
        SoundManager.play("cast_magic_5");
    }

    /// <summary>
    /// Hides only the carpet's aura; other decorations are untouched.
    /// </summary>
    private void hideSpecialDecorationAura()
    {
        if (carpet != null) {
            carpet.hideAura();
        }
    }

    /// <summary>
    /// Sets aura visibility, refreshes the aura's rectangle and position, then applies the
    /// decoration to the grid matrix through affectGridsWithDecoration. A null sprite only logs a
    /// warning.
    /// </summary>
    private void setupDecoration(DecorationSprite ds, bool bAuraVisible)
    {
        if (ds != null) {
            if (bAuraVisible) {
                ds.showAura();
            } else {
                ds.hideAura();
            }
            ds.aura.updateRect();
            ds.aura.updatePosition();
            affectGridsWithDecoration(ds);
        } else {
            logWarning("ds is null!");
        }
    }

    /// <summary>
    /// Rebuilds gridDecMatrix from scratch: every cell in the 35 columns by GRID_ROWS rows is
    /// zeroed, then each decoration from getDecorations and finally the carpet are applied again.
    /// This way the matrix reflects only the decorations present now. bBeginning set to true hides
    /// all auras; false shows them.
    /// </summary>
    private void initDecorationEffects(bool bBeginning = false)
    {
        // reset gridEffect matrix
        for (int col = 0; col < 35; col++) {
            for (int row = 0; row < GRID_ROWS; row++) {
                gridDecMatrix[col, row] = 0;
            }
        }

        // update indicator with decoration
        List<DecorationSprite> decSpList = getDecorations();
        bool bAuraVisible = !bBeginning;
        foreach (DecorationSprite ds in decSpList) {
            setupDecoration(ds, bAuraVisible);
        }

        setupCarpet(bAuraVisible);
    }

    /// <summary>
    /// Shows or hides the existing per-cell text objects without creating or destroying any; empty
    /// cells are skipped.
    /// </summary>
    private void updateDecorationEffectDisplay(bool bVisible)
    {
        for (int col = 0; col < 35; col++) {
            for (int row = 0; row < GRID_ROWS; row++) {
                GameObject tgo = gridTextMatrix[col, row];
                if (tgo != null) {
                    tgo.SetActive(bVisible);
                }
            }
        }
    }

    /// <summary>
    /// Destroys every per-cell text object and clears its slot to null, so a later
    /// updateDecorationEffectDisplay skips those cells.
    /// </summary>
    private void destroyDecorationEffectDisplay()
    {
        for (int col = 0; col < 35; col++) {
            for (int row = 0; row < GRID_ROWS; row++) {
                GameObject tgo = gridTextMatrix[col, row];
                if (tgo != null) {
                    UnityEngine.Object.Destroy(tgo);
                    gridTextMatrix[col, row] = null;
                }
            }
        }
    }

    /// <summary>
    /// Finds the overlapping regions between every pair of auras in dic; the dic keys themselves
    /// are not used. Each aura is removed from remainList before being compared with what is left,
    /// so each unordered pair is tested once: for A, B and C the tests are A-B, A-C, then B-C.
    /// Overlaps are keyed by the exact centre of their rectangle, so two overlaps with the same
    /// centre are kept once. onDecorationAuraOverlap is called once per new centre with the given
    /// value.
    /// </summary>
    private Dictionary<Vector2, DecorationAura> checkAuraOverlap
        (Dictionary<Vector2, DecorationAura> dic, int value)
    {
        List<DecorationAura> list = new List<DecorationAura>(dic.Values);
        List<DecorationAura> remainList = new List<DecorationAura>(list);
        Dictionary<Vector2, DecorationAura> overlapDic = new Dictionary<Vector2, DecorationAura>();
        foreach (DecorationAura aura in list) {
            remainList.Remove(aura);
            foreach (DecorationAura remainAura in remainList) {
                DecorationAura overlap = aura.getOverlap(remainAura);
                if (overlap != null) {
                    var center = overlap.rect.center;
                    if (!overlapDic.ContainsKey(center)) {
                        // 重合区域
                        onDecorationAuraOverlap(overlap, value);
                        overlapDic.Add(center, overlap);
                    }
                }
            }
        }

        return overlapDic;
    }

    public void onDecorationAuraOverlap(DecorationAura aura, int value)
    {
        if (aura != null) {
        } else {
            logWarning("aura is null!");
        }
    }

    #endregion Decoration

    #region Testing
    private void testing_resetDataForPlayer()
    {
    }

    /// <summary>
    /// Debug grant: adds 100000 money and 300 gems and raises a range of materials. It then saves
    /// monster positions and refreshes the player info display.
    /// </summary>
    public void doTest()
    {
        Debug.Log("test...");

        increaseMoney(100000);
        GameData.instance.increaseGem(300);

        // increase number of materials
        int number = 30;
        // Material types are built by casting consecutive integers to the enum: 100-109 and
        // 200-209 here, then 300-311 and 400-427 in the next loops, at 30 units each.
        for (int i = 0; i < 10; i++) {
            ItemMaterial.Type type = (ItemMaterial.Type)(100+i);
            GameData.instance.increaseMaterial(type, number);
            type = (ItemMaterial.Type)(200 + i);
            GameData.instance.increaseMaterial(type, number);
        }
        for (int i = 0; i < 12; i++) {
            ItemMaterial.Type type = (ItemMaterial.Type)(300 + i);
            GameData.instance.increaseMaterial(type, number);
        }
        for (int i = 0; i < 28; i++) {
            ItemMaterial.Type type = (ItemMaterial.Type)(400 + i);
            GameData.instance.increaseMaterial(type, number);
        }

        saveMonsterPosition();
        showPlayerInfo(true);
    }

    /// <summary>
    /// Generates batches of random items for testing: one set by default, 4 with Alt, or 12 with
    /// Shift. Shift is checked last, so it wins when both keys are held. Each set is a weapon, an
    /// armor and a potion, each with extra attributes raised by a random 0.1 to 0.5.
    /// </summary>
    public void doTest2()
    {
        int generateNum = 1;
        if (bAltPressed) {
            generateNum = 4;
        }

        if (bShiftPressed) {
            generateNum = 12;
        }

        for (int i = 0; i < generateNum; i++) {
            // weapon
            Weapon.Type type = Weapon.getRandomType();
            // Weapon level is the player level divided by 10, plus an offset from
            // randomIntWithin(-1, 1), clamped to 1..10. For example, player level 7 gives 0 plus
            // the offset, which the lower clamp lifts to 1 whenever the sum is below 1.
            int level = player.dataobj.level / 10 + MyUtils.randomIntWithin(-1, 1);
            if (level > 10) {
                level = 10;
            } else if (level < 1) {
                level = 1;
            }
            Weapon wea = Weapon.getInstance(type, level);
            float rand = MyUtils.randomWithin(0.1f, 0.5f);
            wea.increaseExtraAttr(rand);
            var targetRS = getASuitableRack(wea);
            var targetChestRS = getASuitableChest(wea);
            // Weapons go to a suitable rack first and fall back to a chest. Armor and potions
            // below try racks only and are just logged when none fits.
            if (targetRS != null) {
                targetRS.addItem(wea);
            } else if (targetChestRS != null) {
                targetChestRS.addItem(wea);
            } else {
                log("there is no capable weapon rack...");
            }

            // armor
            Armor.Type aType = Armor.getRandomType();
            // Armor level is the player level / 10 plus randomIntWithin(1, 2), capped at 10 with
            // no lower clamp. The potion level below uses / 20 instead, with a cap of 5.
            int aLevel = player.dataobj.level / 10 + MyUtils.randomIntWithin(1, 2);
            if (aLevel > 10) {
                aLevel = 10;
            }
            Armor arm = Armor.getInstance(aType, aLevel);
            rand = MyUtils.randomWithin(0.1f, 0.5f);
            arm.increaseExtraAttr(rand);
            // Every generated armor also has a StunResist attribute fed to it.
            arm.feedNewAttr(ItemAttr.Type.StunResist);
            var targetARS = getASuitableRack(arm);
            if (targetARS != null) {
                targetARS.addItem(arm);
            } else {
                log("there is no capable armor rack...");
            }

            // potion
            Potion.Type pType = Potion.getRandomType();
            int pLevel = player.dataobj.level / 20 + MyUtils.randomIntWithin(1, 2);
            if (pLevel > 5) {
                pLevel = 5;
            }
            Potion potion = Potion.getInstance(pType, pLevel);
            rand = MyUtils.randomWithin(0.1f, 0.5f);
            potion.increaseExtraAttr(rand);
            var targetPRS = getASuitableRack(potion);
            if (targetPRS != null) {
                targetPRS.addItem(potion);
            } else {
                log("there is no capable potion rack...");
            }
        }

        // Item displays are refreshed once, after all sets are placed.
        showItems();
    }

    /// <summary>
    /// Adds 10 random reviews to GameData. Each one pairs a score cast from randomIntWithin(1, 5)
    /// with a message generated for a new weapon, armor or potion. The item kind is chosen by
    /// randomInt(100): below 33, below 66, or otherwise.
    /// </summary>
    public void doTest3()
    {
        int scoreNum = 0;
        for (int i = 0; i < 10; i++) {
            Review.Score score = (Review.Score)MyUtils.randomIntWithin(1, 5);
            scoreNum = MyUtils.randomInt(100);
            Item item = null;
            if (scoreNum < 33) {
                item = Weapon.getInstance();
            } else if (scoreNum < 66) {
                item = Armor.getInstance();
            } else {
                item = Potion.getInstance();
            }
            string message = Review.generateMessageByScoreAndItem(score, item);

            Monster.Type mType = Monster.getRandomMonsterType();
            // Each colour channel is drawn from randomIntWithin(160, 255) with full alpha, keeping
            // every channel in the upper part of the byte range.
            Color32 cl = new Color32(
                (byte)MyUtils.randomIntWithin(160, 255),
                (byte)MyUtils.randomIntWithin(160, 255),
                (byte)MyUtils.randomIntWithin(160, 255),
                255);
            Review review = Review.getInstance(mType, 1, cl, message, score);

            GameData.instance.addReview(review);
        }

        // After all reviews are added, listeners are notified once, and temporary objects,
        // indicators and the targeted mask are cleared.
        notifyReviewDataChanged();
        MyUtils.clearAllTempObjects();
        clearIndicators();
        hideTargetedMask();
    }

    /// <summary>
    /// Spawns number test customers at the player's level, each with the given money, a random
    /// summit level and generated Epic equipment, then registers them in GameData.
    /// </summary>
    private void testing_generateCustomers(int number=1, int money=100000)
    {
        for (int i = 0; i < number; i++) {
            Monster.Type type = Monster.Type.Unknown;
            Monster dobj = Monster.getInstance(type, GameData.instance.playerData.level, true);
            dobj.increaseMoney(money);
            dobj.decideCustomerType();
            dobj.decideSpeedInShop();
            MonsterSprite cus = generateMonster(dobj);
            if (cus != null) {
                Vector2 footPos = cus.getFootPos();
                // Only x of the foot position is overwritten, placing the customer at x = 2 while
                // keeping its y.
                footPos.x = 2;
                cus.setFootPos(footPos);
                int level = MyUtils.randomInt(5);
                dobj.increaseSummitLevel(level);

                bool bWeaArmPorEnabled = true;
                if (bWeaArmPorEnabled) {
                    float rand = 0;
                    if (MyUtils.chance(NEW_MONSTER_EQUIP_ITEM_CHANCE)) {
                        // weapon
                        int level1 = cus.dataobj.level;
                        // Item level is the customer level / 10 minus randomInt(2), clamped to at
                        // least 1. For example, level 25 gives 2 minus that random value, while
                        // level 9 starts at 0 and the clamp lifts it to 1.
                        int level2 = level1 / 10 - MyUtils.randomInt(2);
                        if (level2 < 1) {
                            level2 = 1;
                        }

                        var wType = Weapon.Type.Unknown;
                        var wQua = Item.Quality.Epic;
                        Weapon wea = Weapon.getInstance(wType, level2, wQua, true);
                        rand = MyUtils.randomWithin(0.3f, 1.0f);
                        wea.increaseExtraAttr(rand);
                        wea.bTransformed = MyUtils.chance(50);
                        cus.dataobj.feedItem(wea);
                    }

                    // armor
                    for (int j = 0; j < 8; j++) {
                        // Armor types are tried for enum values 1 to 8 through j + 1, each with a
                        // 90 percent chance. Each piece loses up to randomInt(1000) durability and
                        // has a 50 percent chance to be marked transformed.
                        if (MyUtils.chance(90)) {
                            int level1 = cus.dataobj.level;
                            int level2 = level1 / 10 - MyUtils.randomInt(2);
                            if (level2 < 1) {
                                level2 = 1;
                            }
                            Armor.Type aType = (Armor.Type)(j + 1);
                            var aQua = Item.Quality.Epic;
                            Armor arm = Armor.getInstance(aType, level2, aQua, true);
                            arm.durability = arm.maxDurability - MyUtils.randomInt(1000);
                            rand = MyUtils.randomWithin(0.3f, 1.0f);
                            arm.increaseExtraAttr(rand);
                            arm.bTransformed = MyUtils.chance(50);
                            cus.dataobj.feedItem(arm);
                        }
                    }

                    // potion
                    for (int j = 0; j < 8; j++) {
                        // Potions use the customer level / 20 minus randomInt(2), clamped to 1,
                        // and pass Unknown for both type and quality to getInstance.
                        int level1 = cus.dataobj.level;
                        int level2 = level1 / 20 - MyUtils.randomInt(2);
                        if (level2 < 1) {
                            level2 = 1;
                        }

                        if (MyUtils.chance(100)) {
                            Potion potion = Potion.getInstance(Potion.Type.Unknown, level2, Item.Quality.Unknown, true);
                            rand = MyUtils.randomWithin(0.3f, 1.0f);
                            potion.increaseExtraAttr(rand);
                            cus.dataobj.feedItem(potion);
                        }
                    }
                }

                // Once the items are fed, attributes are fed, the customer is added to GameData
                // and shows its sign. The monster list dialog is refreshed after each customer,
                // not once at the end.
                cus.dataobj.feedAttr(1);
                GameData.instance.addCustomer(cus.dataobj);
                cus.showSign();

                ////// update monster list
                updateMonsterListDialogDisplay(false);
            }
        }
    }
    #endregion Testing

    #region Item testing
    /// <summary>
    /// Opens the item info dialog for the first shop item, if there is one, with the player as
    /// owner and a temporary money of 999999. testingIndex % 5 picks the dialog mode; for example,
    /// index 7 gives 2, GeneralRepair.
    /// </summary>
    private void testing_showItemInfoDlg()
    {
        var shopItems = GameData.instance.getAllShopItems();
        if (shopItems.Count > 0) {
            Item it = shopItems[0];
            player.dataobj.tmpMoney = 999999;
            it.owner = player.dataobj;
            ItemInfoDialog.Mode mode = ItemInfoDialog.Mode.Unknown;
            switch (testingIndex % 5) {
                case 0: mode = ItemInfoDialog.Mode.Rack; break;
                case 1: mode = ItemInfoDialog.Mode.AdvanceRepair; break;
                case 2: mode = ItemInfoDialog.Mode.GeneralRepair; break;
                case 3: mode = ItemInfoDialog.Mode.Enchant; break;
                case 4: mode = ItemInfoDialog.Mode.Upgrade; break;
                default: break;
            }
            showItemInfo(it, mode);
        }
    }

    /// <summary>
    /// Creates a default weapon or armor with equal chance, owned by the player, logs its level and
    /// opens the enchant dialog for it.
    /// </summary>
    private void testing_showEnchantDlg()
    {
        Item it = null;
        if (MyUtils.chance(50)) {
            it = Weapon.getInstance();
        } else {
            it = Armor.getInstance();
        }
        it.owner = player.dataobj;
        log("######### tarItem: " + it + ", level: " + it.level);
        showEnchantItemDlg(it);
    }

    /// <summary>
    /// On the first call only, builds a grid showcase of monster sprites in front of a grey mask.
    /// On every call, it switches all of them to one animation chosen by testingIndex % 5. The game
    /// is paused and the UI canvas and toolbar are hidden first.
    /// </summary>
    private void testing_MonsterAnimation(bool bCloser=false)
    {
        pause();
        UICanvas.SetActive(false);
        toolbar.gameObject.SetActive(false);

        // The mask sits at sorting order 30000 and every showcased sprite at 30001, so the sprites
        // draw above the mask.
        int sortingOrder = 30000 + 0;

        // testingMonsterList doubles as a built-once flag: once it is filled, later calls skip
        // creation and only change animations.
        if (testingMonsterList.Count == 0) {
            var sp = MyUtils.getSpriteFromSheet("white_block");
            GameObject tmpMask = MyUtils.createSpriteGameObject(sp);
            tmpMask.name = "Temp Mask";
            // A white block scaled 30 by 30 and tinted grey serves as the backdrop.
            tmpMask.transform.localScale = new Vector2(30, 30);
            MyUtils.setColor(tmpMask, new Color32(150, 150, 150, 255));
            MyUtils.setSortingOrder(tmpMask, sortingOrder);

            float dis = 1f;
            // Sprites are laid out five per row, with x = beginX + (i % 5) * dis and y = beginY +
            // (i / 5) * dis2. Rows are 1.8 apart, or 1 when bCloser is set.
            float dis2 = bCloser ? 1f : 1.8f;
            float beginX = -2f;
            float beginY = -5f;

            int num = 0;
            int num2 = 0;

            num = 30;
            for (int i = 0; i < num; i++) {
                Monster.Type mType = (Monster.Type)(i + 1);
                Monster dobj = Monster.getInstance(mType, 1, true);
                MonsterSprite ms = generateMonster(dobj);
                Destroy(ms.GetComponent<PolyNavAgent>());
                float xx = beginX + (i % 5) * dis;
                float yy = beginY + (i / 5) * dis2;
                ms.transform.position = new Vector2(xx, yy);
                ms.deactivate();

                testingMonsterList.Add(ms);
            }

            // After each group, num2 is the number of rows it used, ceil(num / 5), and beginY
            // moves past those rows plus a 0.5 gap. For 30 sprites that is 6 rows, so with bCloser
            // off beginY goes from -5 to -5 + 6 * 1.8 + 0.5 = 6.3.
            num2 = num / 5 + (num % 5 == 0 ? 0 : 1);
            beginY = beginY + (num2) * dis2 + 0.5f;

            num = 9;
            for (int i = 0; i < num; i++) {
                Monster.Type mType = (Monster.Type)(i + 1001);
                Monster dobj = Monster.getInstance(mType, 1, true);
                MonsterSprite ms = generateMonster(dobj);
                Destroy(ms.GetComponent<PolyNavAgent>());
                float xx = beginX + (i % 5) * dis;
                float yy = beginY + (i / 5) * dis2;
                ms.transform.position = new Vector2(xx, yy);
                ms.deactivate();

                testingMonsterList.Add(ms);
            }

            // A group of 9 uses 2 rows: 9 / 5 = 1, plus 1 for the remainder; with bCloser off
            // beginY then moves from 6.3 to 10.4.
            num2 = num / 5 + (num % 5 == 0 ? 0 : 1);
            beginY = beginY + (num2) * dis2 + 0.5f;

            num = 9;
            for (int i = 0; i < num; i++) {
                Monster.Type mType = (Monster.Type)(i + 1001);
                Monster dobj = Monster.getInstance(mType, 1, true);
                // This group reuses the same type values as the previous one but marks each
                // monster as a boss.
                dobj.setAsBoss();
                MonsterSprite ms = generateMonster(dobj);
                Destroy(ms.GetComponent<PolyNavAgent>());
                float xx = beginX + (i % 5) * dis;
                float yy = beginY + (i / 5) * dis2;
                ms.transform.position = new Vector2(xx, yy);
                ms.deactivate();

                testingMonsterList.Add(ms);
            }

            num2 = num / 5 + (num % 5 == 0 ? 0 : 1);
            beginY = beginY + (num2) * dis2 + 0.5f;

            num = 6;
            for (int i = 0; i < num; i++) {
                Monster.Type mType = (Monster.Type)(i + 1201);
                Monster dobj = Monster.getInstance(mType, 1, true);
                // This group casts i + 1201 and marks each monster as a hero.
                dobj.setAsHero();
                MonsterSprite ms = generateMonster(dobj);
                Destroy(ms.GetComponent<PolyNavAgent>());
                float xx = beginX + (i % 5) * dis;
                float yy = beginY + (i / 5) * dis2;
                ms.transform.position = new Vector2(xx, yy);
                ms.deactivate();

                testingMonsterList.Add(ms);
            }

            num2 = num / 5 + (num % 5 == 0 ? 0 : 1);
            beginY = beginY + (num2) * dis2 + 0.5f;

            num = 2;
            for (int i = 0; i < num; i++) {
                // Even i uses type value 6000 and odd i uses 7000; these two sprites are spaced
                // dis + 0.5 apart horizontally.
                Monster.Type mType = (Monster.Type)(i % 2 == 0 ? 6000 : 7000);
                Monster dobj = Monster.getInstance(mType, 1, true);
                MonsterSprite ms = generateMonster(dobj);
                Destroy(ms.GetComponent<PolyNavAgent>());
                float xx = beginX + (i % 5) * (dis + 0.5f);
                float yy = beginY + (i / 5) * dis2;
                ms.transform.position = new Vector2(xx, yy);
                ms.deactivate();

                testingMonsterList.Add(ms);
            }

            num2 = num / 5 + (num % 5 == 0 ? 0 : 1);
            beginY = beginY + (num2) * dis2 + 0.5f;

            num = 4;
            for (int i = 0; i < num; i++) {
                Monster.Type mType = (Monster.Type)(i + 2001);
                Monster dobj = Monster.getInstance(mType, 1, true);
                MonsterSprite ms = generateMonster(dobj);
                Destroy(ms.GetComponent<PolyNavAgent>());
                // This group uses a fixed horizontal spacing of 1.5 instead of dis.
                float xx = beginX + (i % 5) * 1.5f;
                float yy = beginY + (i / 5) * dis2;
                ms.transform.position = new Vector2(xx, yy);
                ms.deactivate();

                testingMonsterList.Add(ms);
            }

            num2 = num / 5 + (num % 5 == 0 ? 0 : 1);
            beginY = beginY + (num2) * dis2 + 0.5f;

            // re-calculate the sortingOrder
            MyUtils.delayProcess(0.1f, () => {
                foreach (MonsterSprite ms in testingMonsterList) {
                    ms.setSortingOrder(sortingOrder + 1);
                }
            });
        }

        // The animation follows testingIndex % 5: 0 take; 1 walk; 2 idle, with the package shown
        // for monster data; 3 stand, then die(false), with the package hidden; 4 stand. The
        // sorting order is reapplied after each change.
        foreach (MonsterSprite ms in testingMonsterList) {
            switch (testingIndex % 5) {
                case 0: ms.take(); break;
                case 1: ms.walk(); break;
                case 2:
                    ms.idle();
                    if (ms.dataobj.isMonster()) {
                        ms.showPackage();
                    }
                    break;
                case 3:
                    ms.stand(true);
                    ms.die(false);
                    ms.hidePackage();
                    break;
                case 4: ms.stand(true); break;
                default: break;
            }

            ms.setSortingOrder(sortingOrder + 1);
        }
    }
    #endregion Item testing

    /// <summary>
    /// Debug hook. After the base testing step it clears temp objects and the stored strategy, then
    /// unlocks a random creature type. It also learns a random weapon and armor prototype with
    /// counts from randomIntWithin(2, 10), and a potion prototype with randomIntWithin(2, 5).
    /// </summary>
    protected override void testing()
    {
        base.testing();
        MyUtils.clearAllTempObjects();

        TempData.instance.strategy = null;

        var monType = Monster.getRandomMonsterType();
        GameData.instance.unlockCreatureType(monType);

        var weaType = Weapon.getRandomType();
        int wtn = MyUtils.randomIntWithin(2, 10);
        GameData.instance.learnWeaponPrototype(weaType, wtn);

        var armType = Armor.getRandomType();
        int atn = MyUtils.randomIntWithin(2, 10);
        GameData.instance.learnArmorPrototype(armType, atn);

        var porType = Potion.getRandomType();
        int ptn = MyUtils.randomIntWithin(2, 5);
        GameData.instance.learnPotionPrototype(porType, ptn);
    }
};
