/*
 * Runs the market screen, where the player walks between clickable shops while NPC monsters wander
 * across. Awake hides the dialogs, hooks the IAP callbacks and binds each shop's "area" child to a
 * click handler. Start then places the player, puts a boss sprite in several shops, draws job
 * scrolls and material crates, and seeds a starting crowd. Each tick may spawn another walker, and
 * each click moves the player to the shop and opens its dialog. The monsters list, bPaused,
 * bLeaving and bTutorialEnabled are shared state that pause, resume, leaving and the tutorial read
 * to gate spawning, input and scene changes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class MarketScene : MyScene
{
    /// <summary>
    /// Singleton handle set in Awake, so other code can reach the live market scene through
    /// MarketScene.instance.
    /// </summary>
    public static MarketScene instance = null;

    public GameObject background;
    public GameObject colliderPanel;
    
    public GameObject gemShop;
    public GameObject materialShop;
    public GameObject pawnshop;
    public GameObject tavern;
    public GameObject hrCenter;
    public GameObject slotMachine;
    public GameObject stockMarket;
    public GameObject modelShop;
    public GameObject jobCenter;

    public GameObject passAreaBottom;
    public GameObject passAreaTop;
    public GameObject leftSpawnArea;
    public GameObject leftSpawnArea2;
    public GameObject rightSpawnArea;
    public GameObject rightSpawnArea2;

    public GameObject btnBack;
    public GameObject btnGoChallenge;


    /// <summary>
    /// Crate slots filled in order from the material product list; slots past the end of that list
    /// are hidden by showMaterialCrates.
    /// </summary>
    public GameObject[] materialCrates;

    public GameObject playerTargetArea;

    /// <summary>
    /// Wandering NPC sprites made by generateMonster. Shop bosses and the player are not added
    /// here, so pause, resume and findMonsterSpriteByData do not touch them.
    /// </summary>
    private List<MonsterSprite> monsters = new List<MonsterSprite>();
    
    public IAPDialog iapDlg;
    public ExchangeMaterialDialog exMatDlg;
    public ExchangeGoldDialog exGoldDlg;
    public TavernDialog tavernDlg;
    public EmployeeHrDialog employeeDlg;
    public SlotMachineDialog slotMachineDlg;
    public StockMarketDialog stockMarketDlg;
    public ModelListDialog modelListDlg;
    public JobListDialog jobListDlg;
    


    private IAPManager iapManager;

    /// <summary>
    /// Base spawn value used by tick; the per-tick value starts here and is scaled up by the number
    /// of unlocked monster types.
    /// </summary>
    const int GENERATE_MONSTER_CHANCE_MIN = 35;
    const int GENERATE_MONSTER_CHANCE_MAX = 70;
    const int GENERATE_MULTIPLE_MONSTER_CHANCE = 45;

    protected override void Awake()
    {
        base.Awake();

        // The first instance becomes the singleton; a later, different instance destroys its own
        // game object.
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }

        showPlayerInfo();


        // Passes the offset (2.75, 0) to the inherited dirt decoration routine.
        createBackgroundDirts(new Vector2(2.75f, 0f));

        // The dialogs start hidden and are shown only by the click handlers, Start's TempData
        // check or the show methods below.
        iapDlg.gameObject.SetActive(false);
        exMatDlg.gameObject.SetActive(false);
        exGoldDlg.gameObject.SetActive(false);
        tavernDlg.gameObject.SetActive(false);
        employeeDlg.gameObject.SetActive(false);
        slotMachineDlg.gameObject.SetActive(false);
        stockMarketDlg.gameObject.SetActive(false);
        modelListDlg.gameObject.SetActive(false);

        // Purchase init and purchase results from the IAP manager are sent straight to the gem
        // shop dialog.
        iapManager = IAPManager.getInstnace();
        iapManager.initCB = new IAPManager.InitCallback(iapDlg.didInitProducts);
        iapManager.purchaseCB = new IAPManager.PurchaseCallback(iapDlg.didPurchaseProduct);


        // Each shop has a child named "area" carrying a MyObject whose onClickCB routes the click
        // to that shop's handler; renaming or removing that child breaks the lookup.
        MyObject obj;

        obj = gemShop.transform.Find("area").GetComponent<MyObject>();
        obj.onClickCB = onClickGemShop;
        
        obj = materialShop.transform.Find("area").GetComponent<MyObject>();
        obj.onClickCB = onClickMaterialShop;
        
        obj = pawnshop.transform.Find("area").GetComponent<MyObject>();
        obj.onClickCB = onClickBank;
        
        obj = tavern.transform.Find("area").GetComponent<MyObject>();
        obj.onClickCB = onClickTavern;
        
        obj = hrCenter.transform.Find("area").GetComponent<MyObject>();
        obj.onClickCB = onClickHrCenter;

        obj = slotMachine.transform.Find("area").GetComponent<MyObject>();
        obj.onClickCB = onClickSlotMachine;

        obj = stockMarket.transform.Find("area").GetComponent<MyObject>();
        obj.onClickCB = onClickStockMarket;

        obj = modelShop.transform.Find("area").GetComponent<MyObject>();
        obj.onClickCB = onClickModelShop;

        obj = jobCenter.transform.Find("area").GetComponent<MyObject>();
        obj.onClickCB = onClickJobCenter;



        setupDialog(iapDlg);
        setupDialog(exMatDlg);
        setupDialog(exGoldDlg);
        setupDialog(tavernDlg);
        setupDialog(employeeDlg);
        setupDialog(slotMachineDlg);
        setupDialog(stockMarketDlg);
        setupDialog(modelListDlg);
        setupDialog(jobListDlg);


        // The back button starts fully transparent.
        MyUtils.setOpacity(btnBack.gameObject, 0f);
    }

    protected override void Start()
    {
        base.Start();
        // Shows the player info panel before the player and shops are built.
        playerInfoPanel.gameObject.SetActive(true);

        
        initPlayer();


        // Each boss is a Monster prefab parented to its shop. The vectors are local offsets inside
        // the shop, and the optional last argument is the style, 1 when left out.
        initBoss(gemShop, Monster.Type.Lich, new Vector2(0.016f, -1.1f));
        initBoss(materialShop, Monster.Type.Night_Hag, new Vector2(0.011f, -0.9f));
        initBoss(pawnshop, Monster.Type.Gnoll, new Vector2(0.006f, -0.845f));
        
        // The HR boss wears a dark gray (60, 60, 60) shirt with its logo hidden, the same look
        // showHiredEmployee gives hired staff.
        MonsterSprite m = initBoss(hrCenter, Monster.Type.Employee, new Vector2(0f, -0.9f), 4);
        m.tshirt.SetActive(true);
        m.tshirtLogo.SetActive(false);
        MyUtils.setColor(m.tshirt, new Color32(60, 60, 60, 255));

        m = initBoss(stockMarket, Monster.Type.Harpy, new Vector2(-0.55f, -0.85f), 1);
        // A local x scale of -1 mirrors the sprite so it faces the other way; the same is done for
        // the model shop boss.
        m.transform.localScale = new Vector2(-1, 1);

        m = initBoss(stockMarket, Monster.Type.Rakshasa, new Vector2(0.55f, -0.85f), 4);

        m = initBoss(modelShop, Monster.Type.Succubus, new Vector2(-0.55f, -1f), 4);
        m.transform.localScale = new Vector2(-1, 1);


        m = initBoss(jobCenter, Monster.Type.Faun, new Vector2(-0.3f, -0.75f), 4);

        showJobScrolls();


        // Refreshes the material products by time before the crates are drawn. showMaterialCrates
        // reads the material shop's boss, so it must run after initBoss(materialShop, ...).
        GameData.instance.checkLastRefreshMaterialProductsTime();
        showMaterialCrates();


        // Seeds between 4 and 6 walkers. bExisted = true places them in the pass lanes, so the
        // scene opens with a crowd already inside instead of everyone walking in from the edges.
        int monsterNum = MyUtils.randomIntWithin(4, 6);
        for (int i = 0; i < monsterNum; i ++)
        {
            generateMonster(null, true);
        }


        SoundManager.playBGM_Main();


        // At most one dialog opens on entry, and IAP wins if both flags are set. Each flag is
        // cleared first so a later visit to the scene does not reopen the dialog.
        if (TempData.instance.bShowIAPDialog)
        {
            TempData.instance.bShowIAPDialog = false;
            iapDlg.show(MyDialog.AnimationMode.Slide, true);
        }
        else if (TempData.instance.bShowExchangeGoldDialog)
        {
            TempData.instance.bShowExchangeGoldDialog = false;
            exGoldDlg.show(MyDialog.AnimationMode.Slide, true);
        }

        
        // Tutorial mode is turned on until the basic tutorial is finished; it blocks most shop
        // clicks and the back button.
        if (!Tutorial.isFinishedBasic())
        {
            displayTutorialMode();
        }
    }

    /// <summary>
    /// Builds the player at the right spawn area and walks it to playerTargetArea, so it enters the
    /// scene on foot.
    /// </summary>
    void initPlayer()
    {
        Vector2 pos = rightSpawnArea.transform.position;

        // On layouts other than PC the start point moves 3 units left.
        if (! GameManager.isResolutionForPC())
        {
            pos.x -= 3f;
        }

        createPlayer(pos);
        // Gives the player the same remove callback as the NPCs. The player is not in monsters, so
        // removeMonster only destroys its object.
        assignMonsterWithCallbacks(player);
        player.setScene(this);
        player.activate();

        Vector3 targetPos = playerTargetArea.transform.position;
        player.moveTo(targetPos);
        
        // Camera following is set up only for non-PC resolutions, with false passed as its
        // argument.
        if (GameManager.getResolutionType() != Const.ResolutionType.PC)
        {
            player.makeCameraFollow(false);
        }
    }

    protected override void initByResolution()
    {
        base.initByResolution();

        Vector2 screenSize = MyUtils.getScreenSize();
        float toolbarHeight = GameManager.getGeneralToolbarHeight();

        // On PC the back button becomes a square one toolbar high, centered half a toolbar in from
        // the right edge and from y zero.
        if (GameManager.isResolutionForPC())
        {
                RectTransformExtensions.SetSize(btnBack, new Vector2(toolbarHeight, toolbarHeight));
                btnBack.transform.position = new Vector2(
                    screenSize.x - toolbarHeight/2f,
                    toolbarHeight/2f);


                Transform tr = btnBack.transform.Find("Image");
                // The icon keeps the toolbar height but is 75% as wide.
                RectTransformExtensions.SetSize(tr, new Vector2(toolbarHeight * 0.75f, toolbarHeight));

                // Shake distance is scaled against an 80-unit toolbar: a 120-unit toolbar gives a
                // rate of 1.5 and a 1.5 times larger shake.
                float scaleRate = toolbarHeight / 80f;
                MyShaker shaker = tr.GetComponent<MyShaker>();
                shaker.distance *= scaleRate;

        }

    }

    protected override void detectKeyCode()
    {
        base.detectKeyCode();
    }

    protected override void OnApplicationPause(bool paused)
    {
        // When the app comes back to the foreground with the gem shop dialog open, the IAP manager
        // rechecks payment state before the base handling runs.
        if (! paused && iapDlg.isVisible())
        {
            iapManager.checkPaymentCondition();
        }

        base.OnApplicationPause(paused);
    }

    /// <summary>
    /// Enters tutorial mode: hides the testing panel and starts the tutorial at state 50.
    /// </summary>
    public void displayTutorialMode ()
    {
        bTutorialEnabled = true;
        testingPanel.gameObject.SetActive(false);
        tutorial.start(50);
    }


    /// <summary>
    /// Rebuilds the job center's scroll decorations, one scroll sprite per job from GameData. Old
    /// children are removed first so calls do not pile up duplicates.
    /// </summary>
    public void showJobScrolls()
    {
        
        GameObject areaObj = jobCenter.transform.Find("scrolls area").gameObject;
        MyUtils.removeAllChildren(areaObj);

        float xScale = areaObj.transform.localScale.x;
        float yScale = areaObj.transform.localScale.y;

        List<Job> list = GameData.instance.getJobs();
        foreach (Job job in list)
        {
            // If the sprite sheet lacks "icon_scroll", that job gets no scroll and the loop goes
            // on.
            Sprite aSprite = MyUtils.getSpriteFromSheet("icon_scroll");
            if (aSprite != null)
            {
                GameObject gameObj = MyUtils.createSpriteGameObject(aSprite);
                gameObj.transform.SetParent(areaObj.transform);
                // Divides by the parent's scale so each scroll ends up at 0.3 world scale: with a
                // parent scale of 0.5 the local scale is 0.6, and 0.6 × 0.5 = 0.3.
                gameObj.transform.localScale = new Vector2(0.3f/xScale, 0.3f/yScale);
                Vector2 pos = MyUtils.getRandomPosWithin(areaObj);
                gameObj.transform.position = pos;
                // Each scroll gets a random tilt between -5 and 5 degrees and a random spot inside
                // the area.
                int angle = MyUtils.randomIntWithin(-5, 5);
                gameObj.transform.rotation = Quaternion.Euler(0, 0, angle);

                MyObject obj = gameObj.AddComponent<MyObject> ();
                obj.initSortingOrder(0);
            }
        }
    }


    /// <summary>
    /// Shows one crate per material product, in list order, and hides crates with no product. Their
    /// sorting is layered on the material shop boss.
    /// </summary>
    public void showMaterialCrates ()
    {
        List<MaterialProduct> list = GameData.instance.getMaterialProducts();

        for (int i = 0; i < materialCrates.Length; i ++)
        {
            GameObject crateObj = materialCrates[i];

            GameObject paperObj = crateObj.transform.Find("paper").gameObject;
            GameObject materialObj = crateObj.transform.Find("material").gameObject;

            // Needs the "Boss" child made by initBoss; the boss is looked up again on each pass of
            // the loop.
            MonsterSprite ms = getShopBoss(materialShop);
            int orderInLayer = ms.getSortingOrder();

            // Crate, paper and material sit 10, 11 and 12 above the boss: with a boss order of 100
            // they become 110, 111 and 112, so the material icon draws on top.
            MyUtils.setSortingOrder(crateObj, orderInLayer + 10);
            MyUtils.setSortingOrder(paperObj, orderInLayer + 11);
            MyUtils.setSortingOrder(materialObj, orderInLayer + 12);

            if (i < list.Count)
            {
                MaterialProduct product = list[i];
                ItemMaterial.Type materialType = product.type;

                Sprite materialSprite = ItemMaterial.getSpriteByType(materialType);
                MyUtils.changeSprite(materialObj, materialSprite);

                crateObj.SetActive(true);
            }
            else
            {
                crateObj.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Places a decorative monster as a shop's boss and returns its sprite, or null when the shop,
    /// the monster data or the prefab is missing.
    /// </summary>
    MonsterSprite initBoss (GameObject shopObj, Monster.Type mType, Vector2 pos, int aStyle = 1)
    {
        if (shopObj != null)
        {
            Monster m = null;
            m = Monster.getInstance(mType, 1, true);
            m.style = aStyle;
            if (m != null)
            {
                GameObject prefabObj = MyUtils.getPrefab("Monster");
                if (prefabObj != null)
                {
                    GameObject monsterObj = Instantiate(prefabObj, Vector3.zero, Quaternion.identity) as GameObject;
                    // The name "Boss" is what getShopBoss later searches for under the shop.
                    monsterObj.name = "Boss";
                    monsterObj.transform.SetParent(shopObj.transform);

                    MonsterSprite ms = monsterObj.GetComponent<MonsterSprite>();
                    ms.initWithData(m);

                    // Bosses stand still, so their collider and navigation agent are removed; this
                    // leaves them out of clicks and pathfinding that rely on those components.
                    BoxCollider2D col = monsterObj.GetComponent<BoxCollider2D>();
                    if (col != null)
                    {
                        Destroy(col);
                    }

                    PolyNavAgent agent = monsterObj.GetComponent<PolyNavAgent>();
                    if (agent != null)
                    {
                        Destroy(agent);
                    }

                    ms.transform.localPosition = pos;
                    // The front layer is drawn 5 above the boss's sorting order and the behind
                    // layer 300 below it. A boss at 120 puts front at 125 and behind at -180.
                    int sortingOrder = ms.initSortingOrder(0);


                    Transform front = shopObj.transform.Find("front");
                    if (front != null)
                    {
                        MyUtils.setSortingOrder(front, sortingOrder + 5);
                    }


                    Transform behind = shopObj.transform.Find("behind");
                    if (behind != null)
                    {
                        MyUtils.setSortingOrder(behind, sortingOrder - 300);
                    }

                    ms.idle();

                    return ms;
                    
                }
            }
            else
            {
                MyUtils.logWarning("cannot find boss object!");
            }

        }
        else
        {
            MyUtils.logWarning("shopArea is null!");
        }

        return null;
    }

    /// <summary>
    /// Returning true turns on the base class's elapsed-seconds counting for this scene.
    /// </summary>
    protected override bool isShouldCountGameElaspedSeconds()
    {
        return true;
    }

    /// <summary>
    /// Each tick, while not paused, may spawn one walker, then runs the autosave routine whether
    /// paused or not.
    /// </summary>
    protected override void tick()
    {
        base.tick();


        if (! bPaused)
        {

            if (GameData.instance != null)
            {
                List<Monster.Type> monsterTypes = GameData.instance.getUnlockedMonsterTypes();
                int typeNum = monsterTypes.Count;

                // The value grows with the unlocked types: 0 types gives 35, 6 types gives 35 +
                // round(35 × 0.2) = 42, and 30 types gives 70.
                float rate = (typeNum / 30f);
                int minValue = GENERATE_MONSTER_CHANCE_MIN;
                int chance = minValue + Mathf.RoundToInt(minValue * rate);
                if (MyUtils.chance(chance))
                {
                    int randomValue = MyUtils.randomInt(100);

                    int monsterNum = 1;

                    for (int i = 0; i < monsterNum; i ++)
                    {
                        generateMonster();
                    }
                }
            }
        }


        processAutoSaveRoutine();

    }

    protected override void dialogDidHide(MyDialog dlg)
    {
        base.dialogDidHide(dlg);

        player.activate();
    }



    /// <summary>
    /// Makes an NPC walker and returns its sprite, or null. When data is null it creates new
    /// monster data, sets its shop speed and direction, and then places the sprite.
    /// </summary>
    public MonsterSprite generateMonster(
        Monster data = null, 
        bool bExisted = false)
    {
        if (data == null)
        {
            data = GameManager.createNewMonsterData(3);
            if (data != null)
            {
                data.decideSpeedInShop();
                data.decideDirection();
            }
            
        }

        if (data != null)
        {

            GameObject prefabObj = MyUtils.getPrefab("Monster");
            if (prefabObj != null)
            {
                GameObject monsterObj = Instantiate(prefabObj, Vector3.zero, Quaternion.identity) as GameObject;
                monsterObj.transform.SetParent(monsterLayer);
                monsterObj.name = data.type.ToString();

                MonsterSprite ms = monsterObj.GetComponent<MonsterSprite>();
                ms.initWithData(data);
                assignMonsterWithCallbacks(ms);

                ms.setScene(this);
                // Marks the sprite as an NPC, registers it in monsters so pause, resume and
                // removal reach it, and lets it think.
                ms.bNPC = true;
                monsters.Add(ms);
                ms.bShouldThink = true;

                GameObject spawnAreaObj = null;
                // Existing walkers start in a random pass lane. New ones start on the side they
                // walk away from: a monster facing right spawns in a left area, and each side has
                // two areas picked 50/50.
                if (bExisted)
                {
                    spawnAreaObj = (MyUtils.chance(50) ? passAreaTop : passAreaBottom);
                }
                else
                {
                    spawnAreaObj = ms.dataobj.bDirectionRight ? leftSpawnArea : rightSpawnArea;
                    if (MyUtils.chance(50))
                    {
                        spawnAreaObj = ms.dataobj.bDirectionRight ? leftSpawnArea2 : rightSpawnArea2;
                    }
                }

                Vector2 spawnSize = MyUtils.getBoundarySize(spawnAreaObj);
                Vector3 spawnCenter = spawnAreaObj.transform.position;

                // Bounds come from the area's center and size: a center of (2, 1) and size (4, 2)
                // give x in [0, 4] and y in [0, 2].
                float spawnMinY = spawnCenter.y - spawnSize.y / 2f;
                float spawnMaxY = spawnCenter.y + spawnSize.y / 2f;
                
                float spawnMinX = spawnCenter.x - spawnSize.x / 2f;
                float spawnMaxX = spawnCenter.x + spawnSize.x / 2f;


                Vector2 pos2 = new Vector2(-10, -10);
                pos2.x = MyUtils.randomWithin(spawnMinX, spawnMaxX);
                pos2.y = MyUtils.randomWithin(spawnMinY, spawnMaxY);
                


                ms.setFootPos(pos2);
                ms.initSortingOrder(0);
                ms.activate();

                // Sets where the walker should head, an area on the side it faces.
                monsterPassBy(ms);

                return ms;
            }
            else
            {
                MyUtils.logWarning("cannot get the monster prefab!");
            }

        }
        else
        {
            MyUtils.logWarning("there is no monste data!");
        }

        return null;
    }

    /// <summary>
    /// Linear scan that matches by the sprite's dataobj reference; it returns null for null data or
    /// when no walker in monsters holds that exact object.
    /// </summary>
    public MonsterSprite findMonsterSpriteByData(Monster data)
    {
        if (data != null)
        {
            foreach (MonsterSprite ms in monsters)
            {
                if (ms.dataobj == data)
                {
                    return ms;
                }
            }
        }

        return null;
    }


    /// <summary>
    /// Picks a destination in one of the two spawn areas on the side the monster faces, chosen
    /// 50/50, and passes 0.1 as the margin argument of getRandomPosWithin.
    /// </summary>
    public void monsterPassBy(MonsterSprite ms)
    {
        GameObject spawnArea = null;
        if (MyUtils.chance(50))
        {
            spawnArea = ms.dataobj.bDirectionRight ? rightSpawnArea2 : leftSpawnArea2;
        }
        else
        {
            spawnArea = ms.dataobj.bDirectionRight ? rightSpawnArea : leftSpawnArea;
        }


        Vector2 pos = MyUtils.getRandomPosWithin(spawnArea, 0.1f);
        ms.assignDestinationPosition(pos);
    }


    /// <summary>
    /// True when the monster's foot position lies inside any of the four spawn areas.
    /// </summary>
    public override bool isMonsterOnTheSpawnArea(MonsterSprite m)
    {
        Vector2 pos = m.getFootPos();

        if (MyUtils.isPosInsideArea(pos, leftSpawnArea)
            || MyUtils.isPosInsideArea(pos, rightSpawnArea)
            || MyUtils.isPosInsideArea(pos, leftSpawnArea2)
            || MyUtils.isPosInsideArea(pos, rightSpawnArea2)
        )
        {
            return true;
        }
        
        return false;

        
    }

    /// <summary>
    /// Used as onRemoveCB: drops the sprite from monsters and destroys its object.
    /// </summary>
    void removeMonster(MonsterSprite ms)
    {
        monsters.Remove(ms);
        Destroy(ms.gameObject);
    }

    void assignMonsterWithCallbacks(MonsterSprite ms)
    {
        ms.onRemoveCB = removeMonster;
    }




    


    /// <summary>
    /// Only when the base pause succeeds: stops and deactivates every walker and the player, and
    /// sets bPaused so tick spawns nothing.
    /// </summary>
    public override bool pause()
    {
        if (base.pause())
        {
            foreach (MonsterSprite ms in monsters)
            {
                ms.stop();
                ms.deactivate();
            }

            player.stop();
            player.deactivate();

            bPaused = true;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Mirrors pause: reactivates walkers and the player and clears bPaused, but only if the base
    /// resume succeeds.
    /// </summary>
    public override bool resume(bool bForce = false)
    {
        if (base.resume(bForce))
        {
            foreach (MonsterSprite ms in monsters)
            {
                ms.activate();
            }

            player.activate();

            bPaused = false;

            return true;

        }
        return false;
    }


    /// <summary>
    /// Adds money, refreshes the money display and plays the register sound.
    /// </summary>
    public void increaseMoney (int money)
    {
        GameData.instance.increaseMoney(money);
        playerInfoPanel.showPlayerMoney(true);

        SoundManager.play("cash_register");
    }
    public void decreaseMoney (int money)
    {
        // The display and sound update only when GameData reports that the money was taken.
        if (GameData.instance.decreaseMoney(money))
        {
            playerInfoPanel.showPlayerMoney(true);
            SoundManager.play("buy");
        }
    }
    


    /// <summary>
    /// Adds this scene's visible dialogs to the base list; a null dialog field is skipped.
    /// </summary>
    public override List<MyDialog> getCurrVisibleDialogs()
    {
        List<MyDialog> list = base.getCurrVisibleDialogs();

        if (iapDlg != null && iapDlg.isVisible())
        {
            list.Add(iapDlg);
        }

        if (exMatDlg != null && exMatDlg.isVisible())
        {
            list.Add(exMatDlg);
        }

        if (exGoldDlg != null && exGoldDlg.isVisible())
        {
            list.Add(exGoldDlg);
        }

        if (tavernDlg != null && tavernDlg.isVisible())
        {
            list.Add(tavernDlg);
        }

        if (employeeDlg != null && employeeDlg.isVisible())
        {
            list.Add(employeeDlg);
        }

        if (slotMachineDlg != null && slotMachineDlg.isVisible())
        {
            list.Add(slotMachineDlg);
        }

        if (stockMarketDlg != null && stockMarketDlg.isVisible())
        {
            list.Add(stockMarketDlg);
        }

        if (modelListDlg != null && modelListDlg.isVisible())
        {
            list.Add(modelListDlg);
        }

        if (jobListDlg != null && jobListDlg.isVisible())
        {
            list.Add(jobListDlg);
        }

        return list;
    }



    
    
    /// <summary>
    /// Shop clicks are ignored while a popup dialog is showing or when the click lands on GUI.
    /// </summary>
    private bool isAbleToClickObject ()
    {
        bool res = true;

        if (isShowingPopupDlg() || MyUtils.isClickingGUI())
        {
            res = false;
        }

        return res;
    }

    /// <summary>
    /// Returns the shop's "spot" child, the area the player walks to, or null when the shop or the
    /// child is missing.
    /// </summary>
    GameObject findSpotInShop (GameObject shopArea)
    {
        if (shopArea != null)
        {
            Transform stateTransform = shopArea.transform.FindChild("spot");
            if (stateTransform != null)
            {
                return stateTransform.gameObject;
            }
        }
        else
        {
            MyUtils.logWarning("shopArea is null!");
        }

        return null;
    }

    /// <summary>
    /// Each shop handler follows one pattern: block it during the tutorial with a message, ignore
    /// it when clicks are not allowed, walk the player to a random point in the shop's spot, then
    /// open the dialog.
    /// </summary>
    void onClickGemShop (MyObject myobj)
    {
        if (bTutorialEnabled)
        {
            showDisableUIMsg();
            return;
        }
        if (! isAbleToClickObject())
        {
            return;
        }

        GameObject spotObj = findSpotInShop(gemShop);

        Vector2 targetPos = MyUtils.getRandomPosWithin(spotObj);
        player.moveTo(targetPos);



        iapDlg.show(MyDialog.AnimationMode.Slide, true);
    }
    
    void onClickMaterialShop (MyObject myobj)
    {
        if (bTutorialEnabled)
        {
            showDisableUIMsg();
            return;
        }
        if (! isAbleToClickObject())
        {
            return;
        }
        
        GameObject spotObj = findSpotInShop(materialShop);
        
        Vector2 targetPos = MyUtils.getRandomPosWithin(spotObj);
        player.moveTo(targetPos);
        
        
        
        exMatDlg.show(MyDialog.AnimationMode.Slide, true);
    }



    void onClickBank (MyObject myobj)
    {
        if (bTutorialEnabled)
        {
            showDisableUIMsg();
            return;
        }
        if (! isAbleToClickObject())
        {
            return;
        }
        
        GameObject spotObj = findSpotInShop(pawnshop);
        
        Vector2 targetPos = MyUtils.getRandomPosWithin(spotObj);
        player.moveTo(targetPos);
        
        
        
        exGoldDlg.show(MyDialog.AnimationMode.Slide, true);
    }

    /// <summary>
    /// The tavern is the only shop open during the tutorial; after its dialog opens, the tutorial
    /// moves to state 52.
    /// </summary>
    void onClickTavern (MyObject myobj)
    {
        if (! isAbleToClickObject())
        {
            return;
        }


        GameObject spotObj = findSpotInShop(tavern);
        
        Vector2 targetPos = MyUtils.getRandomPosWithin(spotObj);
        player.moveTo(targetPos);
        
        
        tavernDlg.show(MyDialog.AnimationMode.Slide, true);

        if (bTutorialEnabled)
        {
            showTutorial(52);
        }
    }

    void onClickHrCenter (MyObject myobj)
    {
        if (bTutorialEnabled)
        {
            showDisableUIMsg();
            return;
        }
        if (! isAbleToClickObject())
        {
            return;
        }

        // The HR center needs player level 15; below that an alert with the level and an error
        // sound are shown and no dialog opens.
        int playerLevel = GameData.instance.getPlayerLevel();
        int minReqLevel = 15;
        if (playerLevel < minReqLevel)
        {
            string msg = MyUtils.getString("S_ALERT_CANNOT_HIRE_EMPLOYEE_NOW", minReqLevel);
            alert(msg);
            SoundManager.playError();
            return;
        }


        GameObject spotObj = findSpotInShop(hrCenter);
        
        Vector2 targetPos = MyUtils.getRandomPosWithin(spotObj);
        player.moveTo(targetPos);
        
        
        employeeDlg.show(MyDialog.AnimationMode.Slide, true);
    }


    void onClickSlotMachine (MyObject myobj)
    {
        if (bTutorialEnabled)
        {
            showDisableUIMsg();
            return;
        }
        if (! isAbleToClickObject())
        {
            return;
        }

        GameObject spotObj = findSpotInShop(slotMachine);
        
        Vector2 targetPos = MyUtils.getRandomPosWithin(spotObj);
        player.moveTo(targetPos);
        
        
        // The slot machine opens with a zoom animation, unlike the slide used by the other shops.
        slotMachineDlg.show(MyDialog.AnimationMode.Zoom, true);
    }


    void onClickStockMarket (MyObject myobj)
    {
        if (bTutorialEnabled)
        {
            showDisableUIMsg();
            return;
        }
        if (! isAbleToClickObject())
        {
            return;
        }

        GameObject spotObj = findSpotInShop(stockMarket);
        
        Vector2 targetPos = MyUtils.getRandomPosWithin(spotObj);
        player.moveTo(targetPos);
        
        
        stockMarketDlg.show(MyDialog.AnimationMode.Slide, true);
    }



    void onClickModelShop (MyObject myobj)
    {
        if (bTutorialEnabled)
        {
            showDisableUIMsg();
            return;
        }
        if (! isAbleToClickObject())
        {
            return;
        }


        GameObject spotObj = findSpotInShop(modelShop);
        
        Vector2 targetPos = MyUtils.getRandomPosWithin(spotObj);
        player.moveTo(targetPos);



        // The model list opens only when UserPref returns a user id; a null id shows an alert and
        // plays an error sound.
        string uid = UserPref.getUserId();
        if (uid != null)
        {
            modelListDlg.show(MyDialog.AnimationMode.Slide, true);
        }
        else
        {
            alert("S_ALERT_CANNOT_ACCESS_UID");
            SoundManager.playError();
        }
    }


    void onClickJobCenter (MyObject myobj)
    {
        if (bTutorialEnabled)
        {
            showDisableUIMsg();
            return;
        }
        
        if (! isAbleToClickObject())
        {
            return;
        }


        GameObject spotObj = findSpotInShop(jobCenter);
        
        Vector2 targetPos = MyUtils.getRandomPosWithin(spotObj);
        player.moveTo(targetPos);

        jobListDlg.show(MyDialog.AnimationMode.Slide, true);
    }


    protected override void dialogWillHide(MyDialog dlg)
    {
        base.dialogWillHide(dlg);

        // Refreshes the player info when the slot machine dialog starts closing.
        if (dlg == slotMachineDlg)
        {
            showPlayerInfo();
        }
        
    }


    /// <summary>
    /// In tutorial mode going back is blocked except at tutorial state 56, which saves state 57
    /// before leaving. bLeaving makes sure the scene change is requested only once.
    /// </summary>
    public override void doBack()
    {
        if (bTutorialEnabled)
        {
            if (tutorial.state != 56)
            {
                showDisableUIMsg();
                return;
            }
            else
            {
                Tutorial.save(57);
            }
        }

        if (! bLeaving)
        {
            bLeaving = true;
            SoundManager.play("beep");

            Singleton<GameManager>.Instance.changeScene("GameScene");
        }
    }

    /// <summary>
    /// Leaves for the challenge scene, guarded by bLeaving like doBack.
    /// </summary>
    public void doGoChallenge ()
    {
        if (! bLeaving)
        {
            bLeaving = true;
            SoundManager.play("beep");
            
            Singleton<GameManager>.Instance.changeScene("ChallengeScene");
        }
        
    }


    /// <summary>
    /// Shows a newly hired monster at the HR center's "invited area" wearing the staff shirt
    /// without its logo.
    /// </summary>
    public MonsterSprite showHiredEmployee (Monster monster)
    {
        GameObject unboardedArea = hrCenter.transform.Find("invited area").gameObject;

        MonsterSprite ms = showInvitedMonster(monster, unboardedArea);
        ms.name = "Hired Employee";

        ms.tshirt.SetActive(true);
        
        Transform tr = ms.tshirt.transform.Find("Logo");
        if (tr != null)
        {
            tr.gameObject.SetActive(false);
        }

        return ms;
    }

    public MonsterSprite showInvitedCustomer (Monster monster)
    {
        GameObject area = tavern.transform.Find("invited area").gameObject;
        return showInvitedMonster(monster, area);
    }

    /// <summary>
    /// Places a monster at the given area, fades it and its sign in over 1 second, shows a happy
    /// emotion at 1 second, and at 2 seconds lets it walk off toward the side it faces.
    /// </summary>
    public MonsterSprite showInvitedMonster (Monster monster, GameObject area)
    {
        monster.decideDirection();
        // bExisted = true first places it in a pass lane; the foot position is then moved to the
        // area. Deactivating it keeps it still until the 2-second callback.
        MonsterSprite ms = generateMonster(monster, true);
        ms.name = "Invited Monster";
        ms.deactivate();


        Vector3 pos = area.transform.position;
        ms.setFootPos(pos);
        ms.initSortingOrder(0);
        ms.idle();


        GameObject signObj = ms.showSign();

        ms.setOpacity(0f);
        ms.fadeIn(1.0f);
        if (signObj != null)
        {
            MyUtils.setOpacity(signObj, 0f);
            Fade.In(signObj, 1f, null);
        }

        MyUtils.delayProcess (1f, 
            () => {
                ms.showEmotion(MonsterSprite.Emotion.Happy);
            }
        );

        MyUtils.delayProcess (2f, 
            () => {
                ms.activate();
                monsterPassBy(ms);
            }
        );

        
        return ms;
    }

    /// <summary>
    /// Finds the shop's boss by the "Boss" child name that initBoss sets; returns null if none
    /// exists.
    /// </summary>
    MonsterSprite getShopBoss (GameObject shopObj)
    {
        Transform bossTransform = shopObj.transform.Find("Boss");
        if (bossTransform != null)
        {
            MonsterSprite ms = bossTransform.GetComponent<MonsterSprite>();
            return ms;
        }

        return null;
    }


    /// <summary>
    /// Plays an error sound and shows an alert whose callback leaves for the main menu.
    /// </summary>
    public void alertReqLoginAndEmail() {
        SoundManager.playError();
        
        alert("S_ALERT_REQ_LOGIN_AND_EMAIL", goToMainMenu);
    }


    /// <summary>
    /// Switches to the main scene and opens an external web page, once, guarded by bLeaving.
    /// </summary>
    void goToMainMenu() {
        if (! bLeaving)
        {
            bLeaving = true;
            Singleton<GameManager>.Instance.changeScene("MainScene");

            string url = "http://game.example/shop";
            MyUtils.openURL(url + "/player/");
        }
    }

    

    public void showIAPDialog() {

        iapDlg.show(MyDialog.AnimationMode.Slide, true);
    }

    public void showExGoldDialog() {

        exGoldDlg.show(MyDialog.AnimationMode.Slide, true);
    }

    
    /// <summary>
    /// Test helper: replaces the material products with 3 newly generated ones, redraws the crates,
    /// saves, and shows the saving mask of the current scene.
    /// </summary>
    public void doTest()
    {
        MyUtils.log(">>> do test 1...");
        
        GameData.instance.clearMaterialProducts();
        for (int i = 0; i < 3; i ++)
        {
            GameData.instance.generateMaterialProduct();
        }

        showMaterialCrates();


        GameData.save();
        Singleton<GameManager>.Instance.getCurrScene().showSavingMask();
    }

    /// <summary>
    /// Test helper that adds 30 gems and refreshes the gem display.
    /// </summary>
    public void doTest2 ()
    {
        MyUtils.log(">>> do test 2...");

        GameData.instance.increaseGem(30);
        playerInfoPanel.showPlayerGem();
    }
    
    public void doTest3 ()
    {
        MyUtils.log(">>> do test 3...");
        
    }

    protected override void testing()
    {
        base.testing();
    }


    /// <summary>
    /// Test helper that clears the purchased custom image dictionary and upgrades to the full
    /// version.
    /// </summary>
    void testing2 ()
    {
        GameData.instance.clearPurchasedCustImgDic();

        GameManager.upgradeFullVersion();
        growl("has upgraded to full version.");
    }



    /// <summary>
    /// Test helper that downgrades from the full version and shows a growl message.
    /// </summary>
    void testing3 ()
    {
        GameManager.downgradeFullVersion();
        growl("has downgraded.");
    }
}
