/*
 * Controls one shop worker, which may be an employee or the player, on top of the MonsterSprite on
 * the same object. For employees, a coroutine wakes each PROCESS_ACTION_DELAY seconds and tries
 * jobs in a fixed order: checkout, then building, then repair, then soliciting, with a sleep roll
 * and a random wander when idle. Each job claims a machine or equipment by setting its
 * workingEmployee to this object and releases that claim when the job ends. periodCall counts down
 * the post-checkout, post-solicit and sleep timers. Progress steps arrive through processBuilding
 * and processCrafting, which move to the finish methods once progress reaches 1.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// Player-only paths never read dataobj: the ability checks and duration scalers return early for
/// the player. Employee paths, including sleep, attemptSleep and the scalers, dereference dataobj
/// without a null check.
/// </summary>
public class EmployeeSprite : MonoBehaviour
{
    /// <summary>
    /// All time values are in seconds. PROCESS_ACTION_DELAY is the wait between decisions in
    /// _processNextActionRoutine, and BUILDING_ITEM_INTERVAL is the base tool-animation interval
    /// before the speed and skill scaling.
    /// </summary>
    public const float PROCESS_ACTION_DELAY         = 1.0f;
    public const float BUILDING_ITEM_INTERVAL       = 0.5f;
    /// <summary>
    /// These are the random progress added per processBuilding or processCrafting step, as
    /// fractions of the 0 to 1 total. At 0.07 to 0.10 per step, one item needs about 10 to 15
    /// steps.
    /// </summary>
    public const float BUILDING_ITEM_PRECENTAGE_MIN = 0.07f;
    public const float BUILDING_ITEM_PRECENTAGE_MAX = 0.10f;
    public const float CRAFTING_ITEM_PRECENTAGE_MIN = 0.07f;
    public const float CRAFTING_ITEM_PRECENTAGE_MAX = 0.10f;
    public const float BUILDING_ITEM_POS_Y          = 2.15f;
    public const float BUILDING_ITEM_DELAY          = 0.1f;
    public const float SALARY_FACTOR                = 0.5f;
    public const float SOLICIT_DEFAULT_INTERVAL     = 3.0f;
    public const float CHECKOUT_DEFAULT_INTERVAL    = 1.0f;
    /// <summary>
    /// Sleep is rolled once every 20 counted decision loops, which is about 20 seconds of awake,
    /// unpaused time at the 1 s delay.
    /// </summary>
    public const int   SLEEP_CHECKING_LOOP          = 20;
    public const float SLEEP_DEFAULT_TIME           = 8.0f;
    /// <summary>
    /// These give the x range of the rectangle passed to moveRandom when the employee is idle. The
    /// y range is left effectively unbounded.
    /// </summary>
    public const float MOVE_RANDOM_MAX_X            = 2.0f;
    public const float MOVE_RANDOM_MIN_X            = -7.0f;
    
    [HideInInspector]
    public int payment = 0;
    [HideInInspector]
    public bool bBuildingItem = false;
    [HideInInspector]
    public bool bCraftingItem = false;
    [HideInInspector]
    public Employee dataobj = null;
    
    GameScene gameScene;                        // To save game scene instance
    /// <summary>
    /// The started enumerator is kept so stopAction can stop that exact coroutine instance.
    /// </summary>
    IEnumerator actionCoroutine = null;
    IEnumerator sleepCoroutine = null;
    MonsterSprite self;
    
    MonsterSprite targetMonster = null;         // the monster who waits for me to check out or repair.
    ItemMakerSprite operatingItemMaker = null;  // is making an item.
    EquipmentSprite operatingEqs = null;        // is processing a customer.
    /// <summary>
    /// Progress of the current enchant, upgrade or repair. It accumulates in processCrafting,
    /// finishes at 1 or more, and resets to 0 for each repair item in a queue.
    /// </summary>
    float craftingItemPercent = 0.0f;
    Item craftingItem = null;                   // just a point, not new a object. the crafting item needs to be copies in Prize stuff.
    Const.CraftingItemType craftingType = Const.CraftingItemType.Unknown;
    /// <summary>
    /// This is only forwarded to onFinishEnchatingItem and is cleared in stopCraftingItem.
    /// </summary>
    ItemAttr.Type enchantAttrType = ItemAttr.Type.Unknown;
    /// <summary>
    /// This holds the Zzz effect created in sleep so wakeUp can destroy it.
    /// </summary>
    GameObject zzzAnim = null;
    
    /// <summary>
    /// This is a private copy of the items still waiting to be repaired. startRepairingAll removes
    /// from the front, one item per repair cycle.
    /// </summary>
    List<Item> targetReparingItems = null;      // while repairing all
    
    /// <summary>
    /// This only counts iterations where the employee is awake, not player-controlled and not
    /// paused.
    /// </summary>
    int actionLoopCount = 0;                    // To check how long is possible to sleep
    float afterCheckoutWaitingTime = 0;         // how long will I wait after checked out
    float afterSolicitWaitingTime = 0;          // how long will I wait after solicit
    /// <summary>
    /// This is the seconds of sleep left, counted down in periodCall. It is set only by
    /// attemptSleep, so a sleep forced any other way has no timer here.
    /// </summary>
    float sleepRemainTime = 0;                  // how long is I wake? (sec)
    bool bWorking = false;                      // All employees has the same parameter
    bool bSoliciting = false;                   // waiting after solicit?
    /// <summary>
    /// While true, the decision loop skips its body but keeps looping.
    /// </summary>
    bool bActionPaused = false;                 // stop the action temporarily for showing some animations
    
    void Awake()
    {
        gameScene = GameScene.instance;
        self = GetComponent<MonsterSprite>();
    }

    /// <summary>
    /// The sorting order is refreshed while the sprite moves so it layers correctly against other
    /// objects as its position changes.
    /// </summary>
    void FixedUpdate()
    {
        if (self.bMoving) {
            self.initSortingOrder(0);
        }
    }

    public override string ToString()
    {
        return "[EmployeeSprite] >>> name: " + displayName + ", bWorking: " + bWorking + ", bSoliciting: " + bSoliciting;
    }

    public void log(string str) {
        str = "[" + displayName + "] >>> " + str;
        MyUtils.log(str);
    }

    public void logWarning(string str) {
        str = "[" + displayName + "] >>> " + str;
        MyUtils.logWarning(str);
    }

    public void logError(string str) {
        str = "[" + displayName + "] >>> " + str;
        MyUtils.logError(str);
    }

    public MonsterSprite getSelfMonster()
    {
        return self;
    }

    #region  Status

    /// <summary>
    /// The name comes from the employee data first, then from the sprite's own name, and is null if
    /// neither exists.
    /// </summary>
    public string displayName {
        get { 
            if (dataobj != null) return dataobj.name;
            if (self != null) return self.displayName;
            return null;
        }
    }

    public void resetWorking()
    {
        bWorking = false;
    }
    
    /// <summary>
    /// Only crafting (enchant, upgrade, repair) counts as busy. Building does not, so
    /// processMakingItem also checks bBuildingItem separately.
    /// </summary>
    public bool isBusy()                        // Busy? employee cannot be disturbed.
    {
        return bCraftingItem;
    }
    
    public bool isSoliciting()                  // is soliciting state?
    {
        return bSoliciting;
    }
    
    public bool isWorking()                     // is working for somthing?
    {
        return bWorking;
    }
    
    public bool isSleeping()                    // Sleeping!?
    {
        if (dataobj != null) 
            return dataobj.bSleeping;
        return false;
    }

    /// <summary>
    /// dataobj.job is a bitmask: 1 is checkout, 2 is craft, 4 is repair and 8 is solicit. For
    /// example, job = 5 allows checkout and repair only. The player passes every check.
    /// </summary>
    public bool isAbleToCheckout()
    {
        return (self.isPlayer() || (dataobj != null && (dataobj.job & 1) > 0));
    }

    public bool isAbleToCraft()
    {
        return (self.isPlayer() || (dataobj != null && (dataobj.job & 2) > 0));
    }

    public bool isAbleToRepair()
    {
        return (self.isPlayer() || (dataobj != null && (dataobj.job & 4) > 0));
    }

    public bool isAbleToSolicit()
    {
        // When the shop is closed, no one solicits, not even the player.
        bool shopclosed = TempData.instance.bShopClosed;
        if (shopclosed) return false;
        return (self.isPlayer() || (dataobj != null && (dataobj.job & 8) > 0));
    }
    
    #endregion  // Status
    
    #region  Action
    
    /// <summary>
    /// The decision coroutine starts first. Any building or crafting work that is still held is
    /// then resumed, with crafting taking priority. An employee whose data says it is asleep is
    /// forced back into the sleep visuals.
    /// </summary>
    public void startAction()
    {
        actionCoroutine = _processNextActionRoutine();
        StartCoroutine(actionCoroutine);
        
        bool bStartAction = false;
        if (!bStartAction && hasCraftingItem()) {
            bWorking = bStartAction = startCraftingItem(false);
        }
        else if (!bStartAction && hasBuildingItem()) {
            bWorking = bStartAction = startBuildingItem();
        }

        if (isSleeping()) {
            sleep (true);
        }
    }

    public void stopAction()
    {
        // This coroutine and the snore coroutine are stopped and set to null, so startAction and
        // sleep can create fresh ones later.
        if (actionCoroutine != null) {
            StopCoroutine(actionCoroutine);
            actionCoroutine = null;
        }
        
        if (sleepCoroutine != null) {
            StopCoroutine(sleepCoroutine);
            sleepCoroutine = null;
        }

        // Building is paused with its machine claim kept, so the machine stays reserved for this
        // worker.
        if (bBuildingItem) {
            pauseBuildingItem(false);
        }
        else if (!bCraftingItem && afterCheckoutWaitingTime <= 0 && afterSolicitWaitingTime <= 0) {
            bWorking = false;
            bSoliciting = false;
            bActionPaused = false;
        }

        // A sleeping worker is only made to stand.
        if (isSleeping()) {
            self.stand (true);
        }
    }

    /// <summary>
    /// Every frame called by GameScene.Update()
    /// </summary>
    public void periodCall(float interval)
    {
        // waiting after chcked-out
        if (afterCheckoutWaitingTime > 0) {
            // At the end of the post-checkout wait, the worker becomes free and releases the maker
            // and equipment only if it still holds them.
            afterCheckoutWaitingTime -= interval;
            if (afterCheckoutWaitingTime <= 0) {
                bWorking = false;
                if (operatingItemMaker != null && operatingItemMaker.workingEmployee == this)
                    operatingItemMaker.workingEmployee = null;
                if (operatingEqs != null && operatingEqs.workingEmployee == this)
                    operatingEqs.workingEmployee = null;
                operatingEqs = null;
            }
        }
        
        // waiting after solicited
        if (afterSolicitWaitingTime > 0) {
            // When the post-solicit wait ends, the worker may pick a new job in the next decision
            // loop.
            afterSolicitWaitingTime -= interval;
            if (afterSolicitWaitingTime <= 0) {
                bSoliciting = false;
                bWorking = false;
            }
        }
        
        // sleeping
        if (isSleeping() && sleepRemainTime > 0) {
            // The sleep timer only runs while asleep and with a positive time left, and reaching
            // zero wakes the worker.
            sleepRemainTime -= interval;
            if (sleepRemainTime <= 0) {
                wakeUp();
            }
        }
    }
    
    #endregion  // Action
    
    #region  Building something
    
    /// <summary>
    /// 직원이 고객의 요청에 따라 무언가 제작을 시작합니다.
    /// </summary>
    public bool startBuildingItem()
    {
        // Building needs the craft ability, an unpaused scene and a maker holding a building item.
        if (!isAbleToCraft()) return false;
        if (gameScene != null && !gameScene.isPaused()) {
            if (hasBuildingItem()) {
                ItemMakerSprite ims = operatingItemMaker;
                
                Vector2 myPos = self.getFootPos();
                Vector2 makingPos = new Vector2(-9999, -9999);
                makingPos = ims.getMakingPos();
                
                float dist = MyUtils.getDistance(myPos, makingPos);
                
                // The worker must stand within 0.5 units of the maker's making position. Otherwise
                // nothing starts and false is returned, so callers are expected to move the worker
                // there first.
                if (dist <= 0.5f) {
                    bBuildingItem = true;
                    ims.workingEmployee = this;
                    
                    gameScene.showCraftingItemPanel(ims);

                    BossItem.Type type = BossItem.Type.Unknown;
                    // Item kind picks the tool and facing: weapons use a hammer
                    // (changeDirection(false)), armor a knife with no turn, and potions a stick
                    // (changeDirection(true)). Any other kind leaves the tool Unknown and the
                    // start fails.
                    switch (ims.dataobj.buildingItem.kind) {
                    case Item.Kind.Weapon:
                        self.changeDirection(false);
                        type = BossItem.Type.Hammer;
                        break;
                    case Item.Kind.Armor:
                        type = BossItem.Type.Knife;
                        break;
                    case Item.Kind.Potion:
                        self.changeDirection(true);
                        type = BossItem.Type.Stick;
                        break;
                    }
                    
                    if (type != BossItem.Type.Unknown) {
                        // When something is already held, no new tool or animation is created, but
                        // the start still counts as a success.
                        if (!self.hasHoldingItem()) {
                            self.take();
                            self.createHoldingTool(type);

                            EquipmentProperty ep = ims.dataobj;
                            float speed = ep.getProductionSpeed();
                            float k = BUILDING_ITEM_INTERVAL;
                            // This is the animation interval. For example, 0.5 / speed 1.0 = 0.5,
                            // then scaled by getCraftItemDuration: with craft 5 that is 0.5 * 2.0
                            // = 1.0 s per swing. The player keeps 0.5.
                            k /= speed;
                            k = getCraftItemDuration(k);
                            
                            self.playHoldingWeaponAnim(k, false, BUILDING_ITEM_DELAY);
                        }
                        return true;
                    }
                    else {
                        logWarning("cannot find suitable tool.");
                    }
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// 직원이 고객의 요청에 따라 제작을 중단합니다.
    /// </summary>
    public void stopBuildingItem()
    {
        // The panel, the maker's progress and the spark are cleared and the maker reference is
        // dropped. The maker's workingEmployee is not cleared here; callers such as
        // cancelBuildingOrCrafting and finishBuildingItem do that.
        if (operatingItemMaker != null) {
            ItemMakerSprite ims = operatingItemMaker;
            string itemMakerGuid = ims.dataobj.guid;
            gameScene.hideCraftingItemPanel(itemMakerGuid);
            ims.reset();
            ims.hideSpark();
            operatingItemMaker = null;
        }
        
        bBuildingItem = false;
        self.stopHoldingWeaponAnim();
        self.idle();
    }
    
    /// <summary>
    /// 직원이 고객의 요청에 의한 행동을 잠시 멈춥니다.
    /// </summary>
    public void pauseBuildingItem(bool bClearOccupiedMonster = true)
    {
        // Unlike stopBuildingItem, the maker reference and its progress stay, so startBuildingItem
        // can pick up where it left off.
        bBuildingItem = false;
        
        ItemMakerSprite ims = operatingItemMaker;
        if (ims != null) {
            if (bClearOccupiedMonster && ims.workingEmployee == this)
                ims.workingEmployee = null;
            // Only the weapon maker shows a spark, so only that one needs hiding.
            if (ims.dataobj.type == ItemMaker.Type.WeaponMaker)
                ims.hideSpark();
        }
    }

    /// <summary>
    /// 직원 전용으로 작업을 위해 점유하고 있는 머신 조회 (플레이어 포함)
    /// </summary>
    public ItemMakerSprite getOperatingItemMaker()
    {
        return operatingItemMaker;
    }
    
    /// <summary>
    /// 직원 전용으로 작업을 위해 점유하고 있는 머신 설정 (플레이어 포함)
    /// </summary>
    public void setOperatingItemMaker(ItemMakerSprite ims)
    {
        // The claim on a previous, different maker is released before the new one is claimed.
        // Unlike setOperatingEquipment, ims must not be null here.
        if (operatingItemMaker != null && operatingItemMaker != ims && operatingItemMaker.workingEmployee == this)
            operatingItemMaker.workingEmployee = null;

        ims.workingEmployee = this;
        operatingItemMaker = ims;
    }

    /// <summary>
    /// 직원 전용으로 작업을 위해 점유하고 있는 머신 초기화 (플레이어 포함)
    /// </summary>
    public void clearOperatingItemMaker()
    {
        if (operatingItemMaker != null && operatingItemMaker.workingEmployee == this)
            operatingItemMaker.workingEmployee = null;
        
        operatingItemMaker = null;
    }

    /// <summary>
    /// 직원 전용으로 작업을 위해 점유하고 있는 머신 설정 (플레이어 포함)
    /// </summary>
    public void setOperatingEquipment(EquipmentSprite eqs)
    {
        // Passing null releases the current equipment (if this worker holds it) and clears the
        // reference.
        if (operatingEqs != null && operatingEqs != eqs && operatingEqs.workingEmployee == this)
            operatingEqs.workingEmployee = null;
        if (eqs != null)
            eqs.workingEmployee = this;
        operatingEqs = eqs;
    }

    /// <summary>
    /// 직원 전용으로 작업을 위해 점유하고 있는 머신 조회 (플레이어 포함)
    /// </summary>
    public EquipmentSprite getOperatingEquipment()
    {
        return operatingEqs;
    }
    
    /// <summary>
    /// Set current crafting item.
    /// </summary>
    public void setCraftingItem(Item aItem, Const.CraftingItemType aType, ItemAttr.Type attrType = ItemAttr.Type.Unknown)
    {
        // Only the reference is stored. Callers are expected to set operatingEqs as well, since
        // startCraftingItem needs both.
        craftingItem = aItem;
        craftingType = aType;
        enchantAttrType = attrType;
    }
    
    /// <summary>
    /// Get current crafting item.
    /// </summary>
    public Item getCraftingItem()
    {
        return craftingItem;
    }
    
    /// <summary>
    /// Return if there is an item which needs to be crafting..
    /// </summary>
    public bool hasCraftingItem()
    {
        // An item with no owner counts as no pending crafting work.
        if (craftingItem != null && craftingItem.owner != null) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Return if there is an item which needs to be building..
    /// </summary>
    public bool hasBuildingItem()
    {
        if (operatingItemMaker != null && operatingItemMaker.dataobj.buildingItem != null) {
            return true;
        }
        return false;
        
    }

    /// <summary>
    /// Return the item which is being built.
    /// </summary>
    public Item getBuildingItem()
    {
        if (operatingItemMaker != null) {
            return operatingItemMaker.dataobj.buildingItem;
        }
        return null;
    }
    
    /// <summary>
    /// (직원 전용) 아이템 제작 진행을 처리합니다.
    /// </summary>
    public void processBuilding()
    {
        // One building step adds 7 to 10 percent at random, or 14 to 20 percent for potions.
        // Progress is stored on the maker, whose increaseBuildingPercent returns the new total.
        Item item = operatingItemMaker.dataobj.buildingItem;
        float plus = MyUtils.randomWithin(BUILDING_ITEM_PRECENTAGE_MIN, BUILDING_ITEM_PRECENTAGE_MAX);
        if (item.kind == Item.Kind.Potion)
            plus *= 2;
        float percent = operatingItemMaker.increaseBuildingPercent(plus);

        // The panel is keyed by the guid of the maker that gameScene finds for this item's kind.
        ItemMakerSprite ims = gameScene.getTargetMakerByItem(item);
        string itemMakerGuid = ims.dataobj.guid;
        gameScene.updateCraftingItemPanelWithPercent(itemMakerGuid, percent);

        if (item.kind == Item.Kind.Weapon) {
            gameScene.weaponMaker.showSpark();
        }
        
        // Any step that reaches 1 or more completes the build.
        if (percent >= 1) {                         // Whole crafting process is completed.
            finishBuildingItem();
        }
    }
    
    /// <summary>
    /// Called when item building is completed.
    /// (madled as 'Complete')
    /// </summary>
    void finishBuildingItem()
    {
        if (hasBuildingItem() && gameScene != null) {
            // The maker is captured before stopBuildingItem clears operatingItemMaker, because the
            // batch count is read afterwards.
            ItemMakerSprite maker = operatingItemMaker;
            Item item = maker.dataobj.buildingItem;

            gameScene.onFinishBuildingItem(item, self, true);
            stopBuildingItem();

            // remainBuildNumber is the number of builds left in a batch. With 3, the first
            // completion leaves 2, so the next build starts after 0.03 s, and the count reaches 0
            // on the third.
            if (maker.dataobj.remainBuildNumber > 0)
                maker.dataobj.remainBuildNumber--;

            if (maker.dataobj.remainBuildNumber > 0) {
                self.delayProcess(0.03f, () => {
                    // The next build goes back through readyToMakeItem, so money and materials are
                    // checked again for each item and the batch stops once they run out.
                    bWorking = readyToMakeItem(maker.lastBuildingItem);
                });
            }
            else {
                // This is the last build, so the maker is fully released and its progress reset.
                bWorking = false;
                maker.workingEmployee = null;
                maker.dataobj.buildingItem = null;
                maker.dataobj.buildingPercent = 0;
            }
        }
        else {
            logWarning("there is no building item!");
        }
    }

    bool startRepairingAll()
    {
        if (targetReparingItems != null && targetReparingItems.Count > 0) {
            
            // The first queued item is removed before any check, so an item that fails the checks
            // is dropped from the queue rather than retried.
            Item item = targetReparingItems[0];
            targetReparingItems.RemoveAt(0);

            int cost = item.getRepairCost();
            // The owner must still be able to pay the repair cost from tmpMoney.
            if (item.owner != null && item.owner.tmpMoney >= cost) {
                MonsterSprite owner = gameScene.findMonsterSpriteByData(item.owner);
                if (owner != null) {
                    EquipmentSprite targetEqs = owner.getTargetEquipment();
                    if (targetEqs != null) {
                        // The owner's target equipment must be a Repairer or AdvanceRepairer. That
                        // equipment becomes this worker's operating equipment.
                        if (targetEqs.dataobj.type == Equipment.Type.Repairer || 
                            targetEqs.dataobj.type == Equipment.Type.AdvanceRepairer) {
                            
                            craftingItemPercent = 0;
                            setOperatingEquipment(targetEqs);
                            setCraftingItem(item, Const.CraftingItemType.RepairingItem);
                            
                            // If the scene is paused, the repair is only set up and still reports
                            // success. startAction can resume it later because hasCraftingItem is
                            // then true.
                            if (!gameScene.isPaused()) {
                                startCraftingItem(true);
                            }
                            return true;
                        }
                    }
                    logWarning("wrong target equipment!");
                }
                else {
                    logWarning("cannot find monster sprite!");
                }
            }
            else {
                int money = (item.owner != null) ? item.owner.tmpMoney : 0;
                logWarning("item owner is null or money is not enough! tmpMoney: " + money + ", cost: " + cost);
            }
        }
        else {
            logWarning("targetReparingItems is null or empty!");
        }
        return false;
    }
    
    #endregion  // Building something
    
    #region  Crafting something
    
    /// <summary>
    /// 직원이 손님의 요청에 따라 무언가를 인챈트/강화/수리하기 시작합니다.
    /// </summary>
    public bool startCraftingItem(bool bUpdateCraftingPanel = false) // bUpdateCraftingPanel: for repair while all
    {
        // Crafting needs both the item set by setCraftingItem and the equipment, usually set
        // together by startRepairingAll or an outside caller.
        if (craftingItem != null && operatingEqs != null) {
            self.face (operatingEqs.gameObject);

            Vector2 myPos = self.getFootPos();
            Vector2 eqsPos = operatingEqs.getOperatePos();
            float distance = MyUtils.getDistance(myPos, eqsPos);
            // When the worker is farther than 0.5 units from the operating position, the start
            // fails and the equipment claim is released.
            if (distance > 0.5f) {
                log("distance is too far... " + distance);
                bWorking = false;
                if (operatingEqs.workingEmployee == this)
                    operatingEqs.workingEmployee = null;
                return false;
            }

            bCraftingItem = true;
            
            Vector3 progressPanelPos = operatingEqs.transform.position;
            progressPanelPos.y += 0.2f;

            string equipmentGuid = operatingEqs.dataobj.guid;
            gameScene.showCraftingItemPanel(craftingItem, progressPanelPos, equipmentGuid, craftingType, operatingEqs.gameObject);
            // In a repair-all chain, the panel is refreshed with the current percent, which
            // startRepairingAll has just reset to 0.
            if (bUpdateCraftingPanel) {
                gameScene.updateCraftingItemPanelWithPercent(equipmentGuid, craftingItemPercent);
            }

            self.take();
            BossItem.Type type = BossItem.Type.Unknown;

            // The crafting type picks the tool: a wand for enchanting, pliers for repair and
            // max-durability, and an advanced hammer for upgrades. Any other type fails.
            if (craftingType == Const.CraftingItemType.EnchantingItem)
                type = BossItem.Type.Wand;
            else if (craftingType == Const.CraftingItemType.RepairingItem ||
                     craftingType == Const.CraftingItemType.IncrMaxDurItem)
                type = BossItem.Type.Pliers;
            else if (craftingType == Const.CraftingItemType.UpgradingItem)
                type = BossItem.Type.AdvanceHammer;
            
            if (type != BossItem.Type.Unknown) {
                if (self.getHoldingItem() == null) {
                    self.take();
                    self.createHoldingTool(type);
                    
                    float k = 0.5f;

                    // Repair-skill scaling applies only to the basic Repairer type.
                    // AdvanceRepairer keeps the plain 0.5 s interval.
                    if (operatingEqs != null && operatingEqs.dataobj.type == Equipment.Type.Repairer) {
                        k = getRepairItemDuration(k);
                    }
                    
                    self.playHoldingWeaponAnim(k, false, 0f);
                }
                return true;
            } else {
                logWarning("cannot find suitable tool.");
            }
        } else {
            logWarning("cannot get crafting item or operating equipment.");
        }
        
        return false;
    }
    
    /// <summary>
    /// 직원이 고객의 요청에 따라 무언가를 인챈트/강화/수리를 중단합니다.
    /// </summary>
    public void stopCraftingItem()
    {
        // The equipment's panel and claim are cleared, then every crafting field is reset, so
        // hasCraftingItem is false afterwards.
        if (operatingEqs != null) {
            string equipmentGuid = operatingEqs.dataobj.guid;
            gameScene.hideCraftingItemPanel(equipmentGuid);
            if (operatingEqs.workingEmployee == this)
                operatingEqs.workingEmployee = null;
        }

        bWorking = false;
        bCraftingItem = false;
        craftingItemPercent = 0;
        craftingItem = null;
        enchantAttrType = ItemAttr.Type.Unknown;
        self.stopHoldingWeaponAnim();
        operatingEqs = null;
        self.idle();
    }
    
    /// <summary>
    /// (직원 전용) 아이템 인챈팅/강화/수리 진행을 처리합니다.
    /// </summary>
    public void processCrafting()
    {
        // Unlike building, the step size here does not depend on item kind, so a craft takes about
        // 10 to 15 steps.
        float plus = MyUtils.randomWithin(CRAFTING_ITEM_PRECENTAGE_MIN, CRAFTING_ITEM_PRECENTAGE_MAX);
        craftingItemPercent += plus;

        if (operatingEqs != null) {
            string equipmentGuid = operatingEqs.dataobj.guid;
            GameObject target = gameScene.updateCraftingItemPanelWithPercent(equipmentGuid, craftingItemPercent);
            // Enchanting adds a magic effect over the panel target, sorted three layers above it
            // so it is drawn on top.
            if (target != null && craftingType == Const.CraftingItemType.EnchantingItem) {
                GameObject effectAnim = self.playCastMagicAnimation(0.4f);
                effectAnim.transform.position = target.transform.position;

                int targetOrder = MyUtils.getSortingOrder(target);
                MyUtils.setSortingOrder(effectAnim, targetOrder + 3);
            }
        }
        else {
            logWarning("operatingEqs is null.");
        }
        
        if (craftingItemPercent >= 1) {                         // Whole crafting process is completed.
            finishCraftingItem();
        }
    }
    
    /// <summary>
    /// Called when item crafting(enchanting/upgrading/repairing) is completed.
    /// (called as 'Complete')
    /// </summary>
    void finishCraftingItem()
    {
        // Each crafting type reports its result to gameScene before the state is cleared. Repair
        // is the only type that may continue instead of stopping.
        if (craftingType == Const.CraftingItemType.EnchantingItem) {
            gameScene.onFinishEnchatingItem(craftingItem, operatingEqs, enchantAttrType);
            stopCraftingItem();
        }
        else if (craftingType == Const.CraftingItemType.RepairingItem) {
            // bEnd tells gameScene this is the last item in the queue, because startRepairingAll
            // has already removed the current one.
            bool bEnd = (targetReparingItems.Count == 0);
            bool bIneffective = false;
            if (gameScene.onFinishRepairingItem(self, craftingItem, operatingEqs, bEnd, false, out bIneffective)) {
                // The worker moves on to the next queued item only when this repair succeeded and
                // had an effect. If the next start fails, the owner is told the action ended
                // without success.
                if (!bIneffective && targetReparingItems.Count > 0) {
                    if (!startRepairingAll()) {
                        MonsterSprite owner = gameScene.findMonsterSpriteByData(craftingItem.owner);
                        stopCraftingItem();
                        if (owner != null)
                            owner.notifyEquipmentActionDone(false);
                    }
                }
                else
                    stopCraftingItem();
            }
            else
                stopCraftingItem();
        }
        else if (craftingType == Const.CraftingItemType.IncrMaxDurItem) {
            bool bIneffective = false;
            gameScene.onFinishRepairingItem(self, craftingItem, operatingEqs, true, true, out bIneffective);
            stopCraftingItem();
        }
        else if (craftingType == Const.CraftingItemType.UpgradingItem) {
            gameScene.onFinishUpgradingItem(craftingItem, operatingEqs);
            stopCraftingItem();
        }
    }
    
    #endregion  // Crafting something
    
    #region  Action for Checkout, Craft item, Repair item
    
    /// <summary>
    /// (직원 전용) 목표 지점에 도착했다.
    /// 이후의 행동 개시
    /// </summary>
    public bool decideWhenArriveInShop()
    {
        // On arrival, the worker resumes its own crafting or building first. Only when neither
        // starts does it deal with targetMonster for checkout, repair or soliciting.
        bool isMadeAction = false;
        
        if (!isMadeAction && hasCraftingItem()) {           // 제작하려는 물건이 남아 있는가?
            bWorking = isMadeAction = startCraftingItem(false);
        }
        else if (!isMadeAction && hasBuildingItem()) {      // 작업해야할 머신이 있는가?
            // The worker builds only if the maker is unclaimed or already claimed by this worker.
            if ((operatingItemMaker != null && operatingItemMaker.workingEmployee == null) ||
                operatingItemMaker.workingEmployee == this) {

                bWorking = isMadeAction = startBuildingItem();
            }
            else {
                log("the occuiped monster is another guy. do nothing.");
            }
        }
        
        if (!isMadeAction && targetMonster != null && targetMonster.isValid) {
            float dist = 9999;
            // Reach is 0.5 units from the equipment's operating position when working at
            // equipment. Otherwise it is 1.2 units from the monster itself.
            float maxDist = 1.2f;
            if (operatingEqs != null) {
                maxDist = 0.5f;
                // If the equipment is occupied by a different monster than the one being served,
                // this worker drops the whole job.
                if (operatingEqs.occupiedMonster != null && operatingEqs.occupiedMonster != targetMonster) {
                    logWarning("WRONG! target monster is not the same as the operating equipment's occupied monster!");
                    clearCurrWorkingRoutine();
                    return false;
                }
                dist = self.getDistance(operatingEqs.getOperatePos());
            }
            else {
                dist = self.getDistance(targetMonster);
            }

            if (dist < maxDist) {                             // 손님에게 가깝게 도착했는가?
                self.face(targetMonster);
                // A soliciting worker invites a monster that is still passing by. Otherwise, a
                // monster waiting at equipment gets its response processed.
                if (bSoliciting && targetMonster.isPassingBy()) {               // 손님 호객 행위인지?
                    attemptSolicit (targetMonster);
                }
                else if (targetMonster.isWaitingResponse()) {        // AC 앞에서 손님이 기달리고 있었는지?
                    targetMonster.processResponse(self);
                }

                targetMonster = null;
                isMadeAction = true;
                
                // After serving at a checkout counter, a wait starts before the worker is free
                // again.
                afterCheckout();
            }
            else if (bSoliciting) {
                afterSolicitWaitingTime = 0;
                bSoliciting = false;
                bWorking = false;
            }
            else if (targetMonster.onResponse(self) == 0) {
                self.delayProcess(2, clearCurrWorkingRoutine);
            }
        }
        else if (!isMadeAction) {
            clearCurrWorkingRoutine();
        }
        
        return isMadeAction;
    }
    
    void afterCheckout()
    {
        if (operatingEqs != null && operatingEqs.dataobj.type == Equipment.Type.CheckoutCounter) {
            // The wait is getCheckoutInterval seconds. For an employee that is 1 * (3 - 0.2 *
            // cashier), so cashier 5 gives 2 s.
            afterCheckoutWaitingTime = getCheckoutInterval();
        }
    }

    /// <summary>
    /// The worker drops its target monster and equipment and resets the work flags. The equipment
    /// claim is released only if this worker holds it.
    /// </summary>
    void clearCurrWorkingRoutine()
    {
        targetMonster = null;
        bWorking = false;
        bSoliciting = false;
        bActionPaused = false;
        if (operatingEqs != null && operatingEqs.workingEmployee == this)
            operatingEqs.workingEmployee = null;
        operatingEqs = null;
    }
    
    public void attemptSolicit(MonsterSprite targetMs)
    {
        bool isAlreadyVisited = targetMs.dataobj.bVisistedShop;
        // Monsters that have already visited the shop are skipped, so no speech, chance roll or
        // wait happens for them.
        if (!isAlreadyVisited) {
            bSoliciting = true;
            self.face(targetMs);

            string speech = "S_SPEAK_INVITE_ENTER_SHOP_" + MyUtils.randomIntWithin(1, 10);
            self.speak(speech, 1.0f, true, 2.5f);

            targetMs.talking(() => {
                // The chance is a percentage: 50 plus the player's Speecher skill effect. For
                // example, with skill 10 that is 60, then scaled for employees by
                // getSolicitChance.
                int baseChance = 50;

                PlayerSkill.Type skillType = PlayerSkill.Type.Speecher;
                PlayerSkill skill = PlayerSkill.getInstance(skillType);
                int playerSkillLevel = skill.getEffectValue();
                baseChance += playerSkillLevel;

                int chance = getSolicitChance(baseChance);
                
                if (MyUtils.chance(chance)) {
                    targetMs.turnBack();
                    
                    int exp = targetMs.dataobj.getSolicitExp();
                    // Employees earn the player 30% of the experience, rounded, so an exp of 10
                    // becomes 3. The player earns the full amount.
                    if (!self.isPlayer())
                        exp = Mathf.RoundToInt(exp * 0.3f);     // EXP * 30%
                    
                    gameScene.getPlayer().increaseExp(exp);

                    GameData.instance.increaseTotalInvitedCustomers();
                    gameScene.updatePrizeCupDisplay();
                }
            }, true);

            // The wait starts right after the speech, before the talking callback rolls the
            // chance.
            afterSolicitWaitingTime = getSolicitInterval();
        }
    }
    
    #endregion  // Action for Checkout, Craft item, Repair ietm
    
    #region  Employee status change (dismiss, sleeping, done repairing)

    public void dismiss()
    {
        
    }

    /// <summary>
    /// Start sleeping...
    /// </summary>
    public void sleep(bool bForce = false)
    {
        // An already-sleeping worker is only put to sleep again when forced, which startAction
        // uses to restore the sleep visuals.
        if (!dataobj.bSleeping || bForce) {
            bWorking = false;
            bBuildingItem = false;
            bCraftingItem = false;
            craftingItem = null;
            dataobj.bSleeping = true;
            
            self.resetControllingFlag();

            if (operatingItemMaker != null && operatingItemMaker.workingEmployee == this)
                operatingItemMaker.workingEmployee = null;

            // A worker falling asleep at a Repairer tells the monster occupying it that the action
            // ended without success.
            if (operatingEqs != null && operatingEqs.workingEmployee == this) {
                operatingEqs.workingEmployee = null;
                if (operatingEqs.dataobj.type == Equipment.Type.Repairer && operatingEqs.occupiedMonster != null) {
                    operatingEqs.occupiedMonster.notifyEquipmentActionDone(false);
                }
            }
            
            self.stop ();
            self.stand (true);
            self.showDeadFace();
            zzzAnim = self.playZzzAnimation();
            
            // Only one snore coroutine runs at a time. wakeUp and stopAction null this field so it
            // can start again.
            if (sleepCoroutine == null) {
                sleepCoroutine = processSleeping ();
                StartCoroutine(sleepCoroutine);
            }
        }
    }
    
    // Stop sleeping...
    public void wakeUp()
    {
        // Waking is skipped when the worker is not asleep, so a second call does nothing.
        if (dataobj.bSleeping) {
            dataobj.bSleeping = false;
            self.restoreSprites ();
            self.idle ();
            
            if (zzzAnim != null) {
                Destroy(zzzAnim);
            }
            
            if (sleepCoroutine != null) {
                StopCoroutine(sleepCoroutine);
                sleepCoroutine = null;
            }
        }
    }

    /// <summary>
    /// Coroutine - 수면에서
    /// </summary>
    IEnumerator processSleeping()
    {
        // The snore sound replays every 3 seconds until this coroutine is stopped.
        while (true) {
            SoundManager.play("sleep", 0.0f, true);
            yield return new WaitForSeconds(3);         // Snore!
        }
    }
    
    public bool readyToMakeItem(Item item)
    {
        if (item != null) {
            int price = item.price;
            // The player's money must cover the item price. Only the player gets the growl and
            // error sound; employees fail silently.
            if (GameData.instance.playerData.money < price) {
                if (self.isPlayer()) {
                    gameScene.growl("S_GROWL_MONEY_IS_NOT_ENOUGH");
                    SoundManager.playError();
                }
                return false;
            }
            
            var mats = item.getMaterials();
            // Each material type must be held in at least the required count. The first shortage
            // ends the check.
            foreach (ItemMaterial.Type matType in mats.Keys) {
                int num = mats[matType];
                int curr = GameData.instance.getMaterialNumber(matType);
                
                if (curr < num) {
                    if (self.isPlayer()) {
                        gameScene.growl("S_GROWL_MATERIALS_ARE_NOT_ENOUGH");
                        SoundManager.playError();
                    }
                    return false;
                }
            }

            return processMakingItem(item);
        }
        else {
            logWarning("item parameter is null!");
        }
        
        return false;
    }
    
    bool processMakingItem(Item item)
    {
        bool bSuccess = false;
        // The maker matching the item's kind receives the item, which is also kept as
        // lastBuildingItem for batch rebuilds.
        ItemMakerSprite targetMaker = gameScene.getItemMakerSpriteByItemKind(item.kind);
        
        if (targetMaker != null) {
            gameScene.resume();
            
            targetMaker.dataobj.buildingItem = item;
            targetMaker.lastBuildingItem = item;

            // A free worker is assigned the maker and sent to it. A busy worker still counts as
            // successful because the item is queued on the maker.
            if (!isBusy() && !bBuildingItem) {
                self.setOperatingItemMaker(targetMaker);
                self.moveToItemMaker(targetMaker);
                self.setOperatingItemMaker(targetMaker);
            }
            
            bSuccess = true;
        }
        return bSuccess;
    }
    
    public bool readyToRepairItems(Item aTargetItem)
    {
        if (aTargetItem != null) {
            List<Item> list = new List<Item>();
            list.Add(aTargetItem);
            return readyToRepairItems(list, aTargetItem.owner);
        }
        logWarning("there is no target item!");
        
        return false;
    }
    
    public bool readyToRepairItems(List<Item> targetItems, Monster owner)
    {
        if (targetItems == null || owner == null) {
            logWarning("target items or owner is null!");
            return false;
        }

        // The list is copied so that startRepairingAll removing items does not change the caller's
        // list.
        targetReparingItems = new List<Item>(targetItems);

        bool bSuccess = startRepairingAll();
        if (!bSuccess) {
            logWarning("start repairing all items failed!");
            clearCurrWorkingRoutine();
            MonsterSprite monsterSprite = gameScene.findMonsterSpriteByData(owner);
            if (monsterSprite != null) {
                monsterSprite.notifyEquipmentActionDone(false);
            }
            else {
                logWarning("cannot find the monster sprite!");
            }
        }
        
        return bSuccess;
    }
    #endregion  // Employee status change (dismiss, sleeping, done repairing)
    
    // forcibly entering shop when the employee is sleeping or currently crafting item.
    public void forceEntering()
    {
        // A worker building an item is left alone. Otherwise it wakes, runs to the origin at speed
        // 4 and drops any crafting work.
        if (!hasBuildingItem()) {       // there is no item which is currently building.
            wakeUp();
            self.setWalkSpeed(4.0f);
            
            Vector2 randomPos = new Vector2(0, 0);
            self.controlMoveTo(randomPos);
            
            // After 1 s, normal walk speed and control are restored even if the worker has not
            // arrived.
            self.delayProcess(1.0f, () => {     // restore walk speed and force end moving.
                self.initWalkSpeed();
                self.resetControllingFlag();
            });
            cancelBuildingOrCrafting();
            bWorking = false;
        }
    }

    public void didClick()
    {
        // Clicks are ignored while paused or during the tutorial. During building or crafting, the
        // animation stops and a confirm dialog follows: OK cancels the work, Cancel resumes the
        // animation.
        if (gameScene != null && !gameScene.isPaused() && !gameScene.bTutorialEnabled) {
            if (bBuildingItem || bCraftingItem) {
                self.stopHoldingWeaponAnim();

                gameScene.confirm("S_CONFIRM_CANCEL_BUILDING_ITEM",
                                  new MyConfirmDialog.OnOkayDelegate(cancelBuildingOrCrafting), 
                                  new MyConfirmDialog.OnCancelDelegate(resumeBuildingOrCrafting));
            }
        }
    }
    
    void cancelBuildingOrCrafting()
    {
        // Cancelling a craft tells the item owner the action failed. Cancelling a build releases
        // the maker claim before stopping.
        if (hasCraftingItem()) {
            Item item = getCraftingItem();
            Monster owner = item.owner;
            MonsterSprite targetMonster = gameScene.findMonsterSpriteByData(owner);
            if (targetMonster != null) {
                targetMonster.notifyEquipmentActionDone(false);
            }
            else {
                logWarning("cannot find the monster sprite!");
            }
            stopCraftingItem();
            bWorking = false;
        }
        else if (hasBuildingItem()) { 
            if (operatingItemMaker.workingEmployee == this) {
                operatingItemMaker.workingEmployee = null;
            }
            stopBuildingItem();
            bWorking = false;
        }
    }
    
    void resumeBuildingOrCrafting()
    {
        // The animation restarts with the same interval formula used when building or crafting
        // started, but without the building start delay.
        float k = BUILDING_ITEM_INTERVAL;
        
        if (bBuildingItem && hasBuildingItem()) {

            float speed = operatingItemMaker.dataobj.getProductionSpeed();
            k /= speed;
            k = getCraftItemDuration(k);
            
            self.playHoldingWeaponAnim(k, false);
        }
        else if (bCraftingItem && hasCraftingItem()) {
            if (operatingEqs != null && operatingEqs.dataobj.type == Equipment.Type.Repairer) {
                k = getRepairItemDuration(k);
            }
            
            self.playHoldingWeaponAnim(k, false);
        }
    }
    
    public bool attemptSleep()
    {
        // This is the percentage chance to fall asleep, using integer division. For example,
        // stamina 3 gives (100 - 30) / 4 = 17, and stamina 10 or more gives 0 or less, so the
        // worker never sleeps.
        int sleepProbability = (100 - dataobj.stamina * 10) / 4;
        int num = MyUtils.randomInt(100);
        if (num < sleepProbability) {
            sleep();
            // The timer is set after sleep(). Stamina 3 gives 8 * (1 - 0.24) = 6.08 s.
            sleepRemainTime = SLEEP_DEFAULT_TIME * (1 - dataobj.stamina * 0.08f);
            return true;
        }
        return false;
    }

    public void updateData()
    {
        self.initWalkSpeed();
    }

    #region CALCULATING BOOST RATE

    public int getSolicitChance(int orgChanceNum)
    {
        if (!self.isPlayer()) {
            // The employee rate is 0.2 + 0.08 * solicit. For example, solicit 5 gives 0.6, so a
            // base of 60 becomes 36. The player keeps the base chance.
            float rate = 0.2f + (0.08f * dataobj.solicit);
            int result = Mathf.RoundToInt(orgChanceNum * rate);
            return result;
        }
        
        return orgChanceNum;
    }
    
    public float getSolicitInterval()
    {
        float interval = SOLICIT_DEFAULT_INTERVAL;
        if (!self.isPlayer()) {
            // For an employee, the interval is 3 * (3 - 0.2 * solicit), so solicit 5 gives 3 * 2 =
            // 6 s. The player waits 3 s.
            float factor = SOLICIT_DEFAULT_INTERVAL - (0.2f * dataobj.solicit);
            interval *= factor;
        }
        
        return interval;
    }
    
    public float getCheckoutInterval()
    {
        float interval = CHECKOUT_DEFAULT_INTERVAL;
        if (!self.isPlayer()) {
            // For an employee, the factor is 3 - 0.2 * cashier, multiplied by the 1 s base.
            float factor = SOLICIT_DEFAULT_INTERVAL - (0.2f * dataobj.cashier);
            interval *= factor;
        }
        
        return interval;
    }
    
    public float getCraftItemDuration(float orgDuration)
    {
        if (!self.isPlayer()) {
            // For an employee, the duration factor is 3 - 0.2 * craft. Craft 5 doubles the
            // duration, and craft 10 gives a factor of 1, the same as the player.
            float factor = 3.0f - (0.2f * dataobj.craft);
            float result = orgDuration * factor;
            return result;
        }
        return orgDuration;
    }
    
    public float getRepairItemDuration(float orgDuration)
    {
        if (!self.isPlayer()) {
            float factor = 3.0f - (0.2f * dataobj.repair);
            float result = orgDuration * factor;
            return result;
        }
        return orgDuration;
    }
    
    public float getActualWalkSpeed(float orgSpeed)
    {
        // The walk-speed factor is 0.5 + 0.1 * moveSpeed, so moveSpeed 5 gives the original speed.
        // Unlike the other scalers, this one has no player branch and always reads dataobj.
        float factor = 0.5f + (dataobj.moveSpeed * 0.1f);
        float result = orgSpeed * factor;
        return result;
    }

    private void stopActionTemporarily(float duration = 2.5f)
    {
        // The decision loop skips work for the given seconds, then resumes.
        bActionPaused = true;
        self.delayProcess(duration, () => {
            bActionPaused = false;
        });
    }
    #endregion  // Calculating boost rate

    public void onPickSalary(int money)
    {
        self.stop();
        self.idle();
        self.initWalkSpeed();
        self.hideMoneyEyes();
        self.resetControllingFlag();

        // The salary is added to the employee's earned total. If the employee has pending ability
        // points, the flag is cleared and a power-up with a thank-you line plays instead of the
        // happy emotion.
        dataobj.earnedSalary += money;
        
        self.take();
        SoundManager.play("oh_yes", 0.3f);
        if (dataobj.bHasIncrAbilityPts) {
            dataobj.bHasIncrAbilityPts = false;
            self.playPowerUpAnimation();
            self.speak("S_SPEAK_EMPLOYEE_THANK_BOSS", 1.0f, true, 2.5f);
        }
        else
            self.showEmotion(MonsterSprite.Emotion.Happy);
        
        stopActionTemporarily();
    }
    
    public void onMonsterContorlled(Vector2 targetPos)
    {
        bWorking = false;
    }

    // Used as Coroutine
    protected virtual IEnumerator _processNextActionRoutine()
    {
        // The player never runs this loop. For employees, it ends for good once the scene is
        // paused, until startAction creates a new one.
        if (! self.isPlayer()) {
            while (!gameScene.isPaused()) {
                yield return new WaitForSeconds (PROCESS_ACTION_DELAY);

                if (!isSleeping() && !self.isControlling() && !bActionPaused) {
                    // The counter wraps to 0, which is a multiple of 20, so the wrap also triggers
                    // a sleep roll.
                    if (actionLoopCount < 999999) {
                        actionLoopCount++;
                    }
                    else {
                        actionLoopCount = 0;
                    }

                    if (!bWorking && isAbleToCheckout()) {                      // Checkout
                        MonsterSprite waitingMonster = gameScene.getAWaitingForCheckoutMonster();
                        if (waitingMonster != null) {

                            // A response of 2 keeps the monster as targetMonster for
                            // decideWhenArriveInShop. A response of 1 counts as served at once and
                            // starts the checkout wait.
                            int response = waitingMonster.onResponse(self);
                            if (response == 2) {
                                bWorking = true;
                                targetMonster = waitingMonster;
                            }
                            else if (response == 1) {
                                bWorking = true;
                                afterCheckout();
                            }
                            else {
                                bWorking = false;
                            }
                        }
                    }

                    if (!bWorking && isAbleToCraft()) {                    // Crafting
                        ItemMakerSprite maker = gameScene.getABuildingItemMaker();
                        if (maker != null && maker.isInBuilding()) {

                            // The worker takes the job whenever the maker is free or its own, even
                            // if readyToMakeItem fails for lack of money or materials.
                            if (maker.workingEmployee == null || maker.workingEmployee == this) {
                                readyToMakeItem(maker.dataobj.buildingItem);
                                
                                bWorking = true;
                            }
                        }
                    }
                    
                    if (!bWorking && isAbleToRepair()) {
                        MonsterSprite waitingMonster = gameScene.getAWaitingForRepairMonster();
                        if (waitingMonster != null) {
                            // The repair path runs only for monsters that have damaged items. The
                            // response codes work as in the checkout path.
                            List<Item> targetItems = waitingMonster.dataobj.getDamagedItems();
                            if (targetItems.Count > 0) {
                                int response = waitingMonster.onResponse(self);
                                if (response == 2) {
                                    bWorking = true;
                                    targetMonster = waitingMonster;
                                }
                                else if (response == 1) {
                                    bWorking = true;
                                }
                                else {
                                    bWorking = false;
                                }
                            }
                        }
                    }

                    if (!bWorking && isAbleToSolicit()) {                       // Solicit somebody
                        MonsterSprite passingMonster = gameScene.getAPassingMonsterForSolicit(self);
                        // The worker walks to a talking position on the side it approaches from.
                        // decideWhenArriveInShop then solicits or gives up depending on the
                        // distance.
                        if (passingMonster != null && !bSoliciting) {
                            bWorking = true;
                            bSoliciting = true;

                            float distance = self.getDistance(passingMonster);
                            float maxDistance = 1.2f;
                            if (distance < maxDistance) {
                                attemptSolicit(passingMonster);
                            }
                            else {
                                targetMonster = passingMonster;

                                bool bFromLeft = (self.getFootPos().x < targetMonster.getFootPos().x);
                                self.moveTo(targetMonster.getTalkingPos(bFromLeft), null /* move until touch */, null, true);
                            }
                        }
                    }
                    
                    // Sleep is rolled even while working, and sleep() then clears the work flags.
                    if ((actionLoopCount % SLEEP_CHECKING_LOOP) == 0) {
                        attemptSleep();
                    }
                    
                    if (!bWorking && !isSleeping()) {
                        // An idle, awake worker wanders within the x bounds.
                        Rect boundary = Rect.MinMaxRect(MOVE_RANDOM_MIN_X, -9999, MOVE_RANDOM_MAX_X, 9999);
                        self.moveRandom(boundary, 0.2f, true);
                    }
                }
            }
        }
    }
}
