/*
 * Builds and runs the shop scene of GameScene. On entry it resets the wall panels, then hides
 * walls, floors and wild-land covers according to which of the two shop lands are unlocked, and
 * shows carriages that depend on pioneer counts. It lays out the toolbar for PC screens and spawns
 * the player and the employees. initRoutine then picks at most one opening prompt, in priority
 * order. Each tick counts down the active strategy, reports passed days, rolls for new customers,
 * starts tip tutorials and autosaves. Keyboard shortcuts and dialog-close handlers open or close
 * dialogs and resume play.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;

public partial class GameScene : MyScene
{
    #region shop state
    /// <summary>
    /// initWallPanel reactivates every wall child, so all the selective hiding below has to come
    /// after those four calls or it would be undone. The unlock state then picks one of four
    /// layouts: both lands, lower only, upper only, or neither.
    /// </summary>
    void initShopDisplay()
    {
        initWallPanel(behindWallPanel);
        initWallPanel(frontWallPanel);
        initWallPanel(verticalWallPanel);
        initWallPanel(middleWallPanel);

        // Panel 1 is paired with land 1 (lower) and panel 2 with land 2 (upper); a panel stays
        // visible only while its land is locked.
        GameObject panelLow = getWildLandPanel(1), panelHigh = getWildLandPanel(2);
        panelLow.SetActive(true);
        panelHigh.SetActive(true);
        floorLB.SetActive(false);
        floorLT.SetActive(false);

        bool unlockedLower = GameData.instance.isShopLandUnlocked(1);
        bool unlockedUpper = GameData.instance.isShopLandUnlocked(2);

        GameObject frontWall = behindWallPanel.transform.Find("Left").gameObject;
        GameObject backWall = frontWallPanel.transform.Find("Left 2").gameObject;
        GameObject verticalWall1 = verticalWallPanel.transform.Find("Left 1").gameObject;
        GameObject verticalWall2 = verticalWallPanel.transform.Find("Left 2").gameObject;
        GameObject middleWall = middleWallPanel.transform.Find("Left").gameObject;
        // With both lands open the dividing vertical and middle walls are removed, both wild-land
        // covers are hidden and both floors are shown.
        if (unlockedLower && unlockedUpper)
        {
            verticalWall1.SetActive(false);
            middleWall.SetActive(false);
            panelLow.SetActive(false);
            panelHigh.SetActive(false);

            floorLB.SetActive(true);
            floorLT.SetActive(true);
        }
        else if (unlockedLower)
        {
            // Lower land only: the front wall and the wall-sprite segments that face the lower
            // area are hidden, and the lower floor replaces the lower wild-land cover.
            frontWall.SetActive(false);

            verticalWall1.transform.Find("Wall Sprite Bottom").gameObject.SetActive(false);
            verticalWall2.transform.Find("Wall Sprite Top").gameObject.SetActive(false);
            verticalWall2.transform.Find("Wall Sprite Middle").gameObject.SetActive(false);
            panelLow.SetActive(false);

            floorLB.SetActive(true);
        }
        else if (unlockedUpper)
        {
            // Upper land only: this mirrors the lower case, hiding the back wall and the opposite
            // wall-sprite segments and showing the upper floor.
            backWall.SetActive(false);

            verticalWall1.transform.Find("Wall Sprite Top").gameObject.SetActive(false);
            verticalWall1.transform.Find("Wall Sprite Middle").gameObject.SetActive(false);
            verticalWall2.transform.Find("Wall Sprite Bottom").gameObject.SetActive(false);
            panelHigh.SetActive(false);

            floorLT.SetActive(true);
        }
        else
        {
            // Neither land open: both wild-land panels stay visible and both floors stay hidden,
            // as set above.
            frontWall.SetActive(false);
            backWall.SetActive(false);
            verticalWall2.SetActive(false);
            middleWall.SetActive(false);
        }

        // Carriages depend only on the lower land, so they are refreshed after the walls whatever
        // branch ran.
        initCarriages();
    }

    /// <summary>
    /// Hides both carriages and both hay objects unconditionally, while initCarriages decides from
    /// the saved state.
    /// </summary>
    void hideCarriages()
    {
        GameObject hay1 = carriagePanel.transform.Find("Hay 1").gameObject;
        GameObject hay2 = carriagePanel.transform.Find("Hay 2").gameObject;
        GameObject carriage1 = carriagePanel.transform.Find("Carriage 1").gameObject;
        GameObject carriage2 = carriagePanel.transform.Find("Carriage 2").gameObject;
        carriage1.SetActive(false);
        carriage2.SetActive(false);
        hay1.SetActive(false);
        hay2.SetActive(false);
    }

    /// <summary>
    /// Carriages and hay appear only when the lower shop land is unlocked; otherwise all four
    /// objects are hidden.
    /// </summary>
    void initCarriages()
    {
        GameObject hay1 = carriagePanel.transform.Find("Hay 1").gameObject;
        GameObject hay2 = carriagePanel.transform.Find("Hay 2").gameObject;
        GameObject carriage1 = carriagePanel.transform.Find("Carriage 1").gameObject;
        GameObject carriage2 = carriagePanel.transform.Find("Carriage 2").gameObject;
        bool unlockedLower = GameData.instance.isShopLandUnlocked(1);
        if (unlockedLower)
        {
            int pioneerCount = GameData.instance.pioneers.Count;
            // Empty carriages are carriageCount minus the pioneers already out. For example, 3
            // carriages with 2 pioneers gives 1, so only Carriage 1 shows. Zero or a negative
            // result shows none, and any value from 2 up shows both.
            int emptyCount = GameData.instance.carriageCount - pioneerCount;
            carriage1.SetActive(emptyCount > 0);
            carriage2.SetActive(emptyCount > 1);
            
            // Hay is shown whenever the lower land is unlocked, however many carriages are empty.
            hay1.SetActive(true);
            hay2.SetActive(true);
        }
        else
        {
            carriage1.SetActive(false);
            carriage2.SetActive(false);
            hay1.SetActive(false);
            hay2.SetActive(false);
        }
    }

    /// <summary>
    /// Activates each child of the panel and gives its grandchildren sorting orders relative to the
    /// last "Wall Sprite" seen under the same child. Doors go one below it, shadows five below and
    /// anything else one above. A door or shadow met before any wall sprite uses the start value 0,
    /// giving -1 or -5.
    /// </summary>
    void initWallPanel(GameObject wallPanel)
    {
        foreach (Transform childTf in wallPanel.transform)
        {
            childTf.gameObject.SetActive(true);

            int sortingOrder = 0;
            foreach (Transform childTf2 in childTf)
            {
                if (childTf2.name.StartsWith("Wall Sprite"))
                {
                    MyObject obj2 = childTf2.GetComponent<MyObject>();
                    int custValue = obj2.custValue;

                    // initSortingOrder receives the sprite's own custValue and returns the order
                    // it applied, which becomes the base for the following siblings.
                    sortingOrder = obj2.initSortingOrder(custValue);
                    childTf2.gameObject.SetActive(true);
                }
                else if (childTf2.name.StartsWith("Door"))
                {
                    MyUtils.setSortingOrder(childTf2, sortingOrder - 1);
                }
                else if (childTf2.name.StartsWith("Shadow"))
                {
                    MyUtils.setSortingOrder(childTf2, sortingOrder - 5);
                }
                else
                {
                    MyUtils.setSortingOrder(childTf2, sortingOrder + 1);
                }

                // On vertical wall panels fixed bands override the generic result: base 3200 under
                // "Left 2", otherwise 0, plus 30 for Bottom, 20 for Middle and 10 for Top. For
                // example, Wall Sprite Bottom under Left 2 gets 3230. The running sortingOrder is
                // reset to the band for every grandchild, so the next sibling's offset is taken
                // from it.
                if (wallPanel.name.StartsWith("Vertical Wall"))
                {
                    sortingOrder = childTf.name == "Left 2" ? 3200 : 0;
                    if (childTf2.name.EndsWith("Bottom"))
                    {
                        sortingOrder += 30;
                        MyUtils.setSortingOrder(childTf2, sortingOrder);
                    }
                    else if (childTf2.name.EndsWith("Middle"))
                    {
                        sortingOrder += 20;
                        MyUtils.setSortingOrder(childTf2, sortingOrder);
                    }
                    else if (childTf2.name.EndsWith("Top"))
                    {
                        sortingOrder += 10;
                        MyUtils.setSortingOrder(childTf2, sortingOrder);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tints only the "Wall Sprite" grandchildren, so doors, shadows and the other children keep
    /// their colors. Only two levels below the panel are visited.
    /// </summary>
    void updateWallPanelColor(GameObject wallPanel, Color color)
    {
        foreach (Transform childTf in wallPanel.transform)
        {
            foreach (Transform childTf2 in childTf)
            {
                if (childTf2.name.StartsWith("Wall Sprite"))
                {
                    MyUtils.setColor(childTf2.gameObject, color);
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// On mobile layouts, unlocking both lands disables the background dirt and hides the whole
    /// wild-land panel. On PC layouts the function buttons, the event and function areas and the
    /// map and market buttons are sized and placed from the general toolbar height.
    /// </summary>
    protected override void initByResolution()
    {
        base.initByResolution();

        Vector2 screenSize = MyUtils.getScreenSize();
        bool bCreateBackgroundDirts_ = true;
        if (GameManager.isResolutionForMobile() || GameManager.isResolutionForMobileX())
        {
            bool unlockedLower = GameData.instance.isShopLandUnlocked(1);
            bool unlockedUpper = GameData.instance.isShopLandUnlocked(2);
            if (unlockedLower && unlockedUpper)
            {
                bCreateBackgroundDirts_ = false;
                wildLandPanel.SetActive(false);
            }
        }
        else if (GameManager.isResolutionForPC())
        {
            float toolbarHeight = GameManager.getGeneralToolbarHeight();
            displayButtonWH = GameManager.getGeneralButtonSize();
            Vector2 areaButtonSize = new Vector2(displayButtonWH, displayButtonWH);

            Vector2 pos = Vector2.zero;
            // Children are visited in hierarchy order. The camera-follow button is hidden and its
            // position becomes the first slot, and each later child takes the current slot while
            // the slot moves down by one button size plus 5. Children listed before that button
            // are stacked from the origin instead. Every child, the hidden one included, is
            // resized.
            foreach (Transform childTf in funcArea.transform)
            {
                if (childTf.gameObject == btnSwitchCameraFollow)
                {
                    pos = childTf.localPosition;
                    childTf.gameObject.SetActive(false);
                }
                else
                {
                    childTf.localPosition = pos;
                    pos.y -= displayButtonWH + 5;
                }
                childTf.gameObject.SetSize(areaButtonSize);
            }

            pos = eventArea.transform.position;
            // Both areas hang 5 units below the toolbar, measured down from the screen top, and
            // the event area sits a further 35 lower.
            pos.y = screenSize.y - (toolbarHeight + 5) - 35;
            eventArea.transform.position = pos;

            pos = funcArea.transform.position;
            pos.y = screenSize.y - (toolbarHeight + 5);
            funcArea.transform.position = pos;

            btnMapArea.gameObject.SetSize(new Vector2(toolbarHeight, toolbarHeight));
            // The map button is centred half a toolbar height in from the bottom-right corner, and
            // the market button likewise from the bottom-left. Both are squares with toolbarHeight
            // sides.
            btnMapArea.transform.position = new Vector2(screenSize.x - (toolbarHeight / 2f), toolbarHeight / 2f);
            Transform imgTf = btnMapArea.transform.Find("Image");
            imgTf.SetSize(new Vector2(toolbarHeight * 0.75f, toolbarHeight));
            // The shake distance scales by toolbarHeight / 80; for example, a toolbar of 100 gives
            // 1.25 times the distance it had before this call.
            float scale = toolbarHeight / 80;
            MyShaker ms = imgTf.GetComponent<MyShaker>();
            ms.distance *= scale;

            btnMarketArea.gameObject.SetSize(new Vector2(toolbarHeight, toolbarHeight));
            btnMarketArea.transform.position = new Vector2((toolbarHeight / 2f), toolbarHeight / 2f);
            imgTf = btnMarketArea.transform.Find("Image");
            imgTf.SetSize(new Vector2(toolbarHeight * 0.75f, toolbarHeight));
            scale = toolbarHeight / 80;
            ms = imgTf.GetComponent<MyShaker>();
            ms.distance *= scale;
        }

        // Dirt is created on PC and other layouts always; on mobile layouts only while one of the
        // lands is still locked.
        if (bCreateBackgroundDirts_)
        {
            createBackgroundDirts();
        }
    }

    #region object generating
    /// <summary>
    /// Follows the player only when the follow mode is on; stopCameraFollow below stops
    /// unconditionally.
    /// </summary>
    void makeCameraFollow()
    {
        if (isCameraFollowing())
        {
            player.makeCameraFollow(true);
        }
    }

    void stopCameraFollow()
    {
        GameManager.stopCameraFollow();
    }

    /// <summary>
    /// The player is created at the origin, reset for the shop, wired to callbacks and bound to
    /// this scene. Only then is its saved shop position loaded, before it is activated and set
    /// idle.
    /// </summary>
    void initPlayer()
    {
        createPlayer(Vector2.zero);
        player.dataobj.resetForInShop();
        assignMonsterWithCallbacks(player);
        player.setScene(this);
        player.loadPositionInShop();
        player.activate();
        player.idle();
        makeCameraFollow();
    }

    /// <summary>
    /// presentedEmployees lasts with the TempData instance, so re-entering the shop spawns only
    /// employees not already shown, matched with List.Contains.
    /// </summary>
    void initEmployees()
    {
        List<Employee> ary = GameData.instance.getEmployees();
        foreach (Employee e in ary)
        {
            if (!TempData.instance.presentedEmployees.Contains(e))
            {
                generateEmployee(e);
                TempData.instance.presentedEmployees.Add(e);
            }
        }
    }
    #endregion

    /// <summary>
    /// Shows an interstitial only if the game is not the full version and the server flag allows
    /// it. It also needs more than 3600 seconds since the last one, or an elapsed value below the
    /// large negative bound. The mask and loading animation cover a one-second delay before the ad.
    /// Returns true once scheduled, so initRoutine treats the opening prompt as used.
    /// </summary>
    bool attemptShowInterstitialAD()
    {
        bool result = false;
        bool bPlayAD = true && !GameManager.isFullVersion() && Singleton<ServerInfo>.Instance.bPlayInterstitialAd;
        if (bPlayAD)
        {
            int seconds = TempData.instance.getElapsedSecondsFromLastShowADTime();
            if (seconds > 3600 || seconds < -200000000)
            {
                showMask();
                showLoadingAnim(1, false);
                MyUtils.delayProcess(1, delegate
                {
                    Singleton<ADManager>.Instance.showInterstitial();
                    hideMask();
                    hideLoadingAnim();
                });
                // The last-shown time is reset as soon as the ad is scheduled, not when the
                // delayed callback runs.
                TempData.instance.resetLastShowADTime();
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// Refreshes the remaining rewarded-video count first, then asks for confirmation showing that
    /// count. Accepting pauses the game and starts the video. A server-disabled flag and a zero
    /// count each give an alert with the error sound.
    /// </summary>
    bool attemptShowVideoAD()
    {
        bool result = false;
        bool bPlayAD = Singleton<ServerInfo>.Instance.bPlayRewardedVideoAd;
        if (bPlayAD)
        {
            GameData.instance.updateRewardVideos();
            int remainCount = GameData.instance.remainRewardVideo;
            if (remainCount > 0)
            {
                string msg = MyUtils.getString("S_CONFIRM_WATCH_VIDEO_AD", remainCount);
                confirm(msg, () =>
                {
                    pause();
                    Singleton<ADManager>.Instance.showVideo();
                    result = true;
                });
            }
            else
            {
                alert("S_ALERT_AD_REWARDED_VIDEO_ZERO");
                SoundManager.playError();
            }
        }
        else
        {
            alert("S_ALERT_AD_REWARDED_VIDEO_DISABLED");
            SoundManager.playError();
        }
        return result;
    }

    /// <summary>
    /// Shows at most one opening prompt. First comes the final story once the final boss is killed;
    /// after that, below difficulty 2, a one-time transmigration offer. Otherwise, once every
    /// tutorial is finished, it tries the decoration, quiz, employee and expand tutorials in order
    /// and stops at the first that shows. Then come an interstitial ad and the daily reward.
    /// </summary>
    void initRoutine()
    {
        GameData.instance.checkLastLoginTime();

        bool bShow ;
        
        bShow = false;
        if (GameData.instance.isFinalBossKilled())
        {
            if (!GameData.instance.isStoryTriggered(StoryView.Index.Final))
            {
                showStory(StoryView.Index.Final);
                bShow = true;
            }
            else
            {
                int level = GameData.instance.getDifficultyLevel();
                if (level < 2)
                {
                    string tipKey = "S_CONFIRM_RESET_GAME_DATA_TRANSMIGRATION";
                    // The offer appears only when this call returns 1, that is, on the first
                    // increment of this tip's count.
                    if (GameData.instance.increaseTipCount(tipKey) == 1)
                    {
                        Sprite icon = MyUtils.getSpriteFromSheet("icon_gem");
                        // The gem compensation is computed before the confirm, from data as it
                        // stands before any reset.
                        int gemAmount = GameManager.calculateGemsForCompensation();
                        // On acceptance the saved data is wiped and rebuilt for the next cycle:
                        // higher difficulty, the compensation gems, the Begin story marked as
                        // triggered, non-newbie status and a stashed customize machine. Monster
                        // coroutines are stopped and the list cleared before the exit animation
                        // starts.
                        confirmCust(tipKey, () =>
                        {
                            GameData.reset();
                            GameData.instance.bNewGame = false;
                            GameData.instance.increaseDifficultyLevel();
                            GameData.instance.increaseGem(gemAmount);
                            GameData.instance.setStoryTriggered(StoryView.Index.Begin);
                            GameManager.setAsNonNewbie(true);
                            Equipment eq = Equipment.getInstance(Equipment.Type.CustomizeMachine, 1);
                            eq.bStashed = true;
                            GameData.instance.addEquipment(eq);
                            foreach (MonsterSprite itm in monsters)
                            {
                                itm.StopAllCoroutines();
                            }
                            monsters.Clear();
                            processTransmigrationRoutine();
                        }, icon: icon, text2: gemAmount.ToString(), rightBlank: 50);
                        bShow = true;
                    }
                }
            }
        }

        if (!bShow)
        {
            if (Tutorial.isFinishedAll())
            {
                bool showedIndicator = false;
                if (!showedIndicator)
                {
                    showedIndicator = showDecorationTutorial();
                }
                if (!showedIndicator)
                {
                    showedIndicator = showQuizTutorial();
                }
                if (!showedIndicator)
                {
                    showedIndicator = showEmployeeTutorial();
                }
                if (!showedIndicator)
                {
                    showedIndicator = showExpandTutorial();
                }

                if (!showedIndicator)
                {
                    showedIndicator = attemptShowInterstitialAD();
                    // The daily reward is skipped on Steam and when an interstitial was just
                    // scheduled, so the two never stack.
                    if (!GameManager.isPlatformSteam() && !showedIndicator && GameData.instance.checkDailyReward())
                    {
                        showedIndicator = true;
                        dailyRewardDlg.show();
                    }
                    // The event area is refreshed whenever this last step is reached, whether or
                    // not a prompt was shown.
                    updateEventArea();
                }
            }
        }
    }

    /// <summary>
    /// Plays the transmigration exit. It pauses play, freezes and deactivates the player, hides
    /// every UI canvas child and fades in a white overlay over 5 seconds. Over the same 5 seconds a
    /// player image rises linearly, and its completion calls doBack.
    /// </summary>
    void processTransmigrationRoutine()
    {
        pause();
        lblPaused.SetActive(false);
        player.stand(true);
        player.StopAllCoroutines();
        player.deactivate();

        SoundManager.play("holy");

        float duration = 5f;
        foreach (Transform childTf in UICanvas.transform)
        {
            childTf.gameObject.SetActive(false);
        }

        RectTransform UICanvasRt = UICanvas.GetComponent<RectTransform>();
        GameObject coloredPanel = MyUtils.createUIColorfulPanel(UICanvasRt.rect, UICanvas);
        coloredPanel.transform.SetParent(UICanvas.transform);
        // The panel is offset by half of clh on each axis.
        coloredPanel.transform.localPosition = new Vector2(-clh.x / 2, -clh.y / 2);
        // The overlay starts white with zero alpha so Fade.In brings it up from invisible.
        MyUtils.setColor(coloredPanel, new Color32(255, 255, 255, 0));
        Fade.In(coloredPanel, duration);

        float bodyHeight = 256;
        GameObject playerImgObj = player.dataobj.createImageObj(bodyHeight);
        playerImgObj.transform.SetParent(UICanvas.transform);
        Vector2 headPos = player.getHeadPos();
        headPos = (Vector2)MyUtils.getCanvasPos(headPos);
        playerImgObj.transform.position = headPos;
        // The target Y is clh.y plus the body height, so the 256-unit image rises fully past the
        // top before doBack runs.
        playerImgObj.transform.DOMoveY(clh.y + bodyHeight, duration).SetEase(Ease.Linear).OnComplete(() =>
        {
            doBack();
        });
        GameObject bodyObj = playerImgObj.transform.Find("Body").gameObject;
        // The body starts at 0.7 opacity and fades out while the image rises.
        MyUtils.setOpacity(bodyObj, 0.7f);
        Fade.Out(bodyObj, duration);
    }

    /// <summary>
    /// Before leaving, play is paused and monster positions are saved. The decomposer and
    /// transformer stop working only if a sprite of that type exists.
    /// </summary>
    void exitRoutine()
    {
        pause();
        saveMonsterPosition();

        {
            var es = getTargetEquipmentSprite(Equipment.Type.Decomposer);
            if (es != null)
            {
                es.stopOperating();
            }
        }
        {
            var es = getTargetEquipmentSprite(Equipment.Type.Transformer);
            if (es != null)
            {
                es.stopOperating();
            }
        }
    }

    /// <summary>
    /// Registers every shop dialog with the base setup.
    /// </summary>
    protected override void initDialogs()
    {
        base.initDialogs();

        setupDialog(itemMakerDlg);
        setupDialog(upgradeMakerDlg);
        setupDialog(itemListDlg);
        setupDialog(materialListDlg);
        setupDialog(materialInfoDlg);
        setupDialog(monsterListDlg);
        setupDialog(monsterHandbookDlg);
        setupDialog(eqSettingsDlg);
        setupDialog(reviewListDlg);
        setupDialog(enchantItemDlg);
        setupDialog(achievementDlg);
        setupDialog(dailyRewardDlg);
        setupDialog(dailyReportDlg);
        setupDialog(eqListDlg);
        setupDialog(skillTreeDlg);
        setupDialog(analyticsDlg);
        setupDialog(jobInfoDlg);
        setupDialog(itemPrototypeDlg);
        setupDialog(eqInfoDlg);
        setupDialog(transformDlg);
        setupDialog(drawBoardDlg);
        setupDialog(drawMonsterDlg);
        setupDialog(drawTshirtDlg);
        setupDialog(strategyDlg);
        setupDialog(travelDlg);
        setupDialog(travelResultDlg);
        setupDialog(employeeListDlg);
        setupDialog(employeeInfoDlg);
        setupDialog(chooseModelDlg);
        setupDialog(stashEqListDlg);
        setupDialog(designShopDlg);
        setupDialog(equippedItemInfoDlg);

        if (monsterExtraInfoDlg != null && chooseModelDlg != null)
        {
            // Moving chooseModelDlg to monsterExtraInfoDlg's sibling index changes where it sits
            // among sibling UI objects, and later siblings draw on top. Both are null-checked.
            int sibIndex = monsterExtraInfoDlg.transform.GetSiblingIndex();
            chooseModelDlg.transform.SetSiblingIndex(sibIndex);
        }

        if (analyticsDlg != null)
        {
            analyticsDlg.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Sets the tutorial flag, stops camera follow, hides all navigation, toolbar, event and
    /// function UI, and starts the tutorial with arguments -1 and 1.
    /// </summary>
    void displayTutorialMode()
    {
        bTutorialEnabled = true;
        stopCameraFollow();

        testingPanel.gameObject.SetActive(false);
        btnBack.SetActive(false);
        btnMapArea.SetActive(false);
        btnArenaArea.SetActive(false);
        btnMarketArea.SetActive(false);
        btnPause.SetActive(false);
        btnEmployee.SetActive(false);
        btnSkill.SetActive(false);
        btnAnalytics.SetActive(false);
        btnCustomer.SetActive(false);
        btnMaterial.SetActive(false);
        btnEquipment.SetActive(false);
        btnArrange.SetActive(false);
        eventArea.SetActive(false);
        funcArea.SetActive(false);
        gameTimeView.gameObject.SetActive(false);
        tutorial.start(-1,1);
    }

    /// <summary>
    /// Reverses displayTutorialMode but leaves the map and arena buttons hidden. It also re-enables
    /// the GUI of the dialogs the tutorial had limited.
    /// </summary>
    public void finishBasicTutorial()
    {
        bTutorialEnabled = false;
        makeCameraFollow();

        testingPanel.gameObject.SetActive(false);
        btnBack.SetActive(true);
        btnMarketArea.SetActive(true);
        btnPause.SetActive(true);
        btnEmployee.SetActive(true);
        btnSkill.SetActive(true);
        btnAnalytics.SetActive(true);
        btnCustomer.SetActive(true);
        btnMaterial.SetActive(true);
        btnEquipment.SetActive(true);
        btnArrange.SetActive(true);
        eventArea.SetActive(true);
        funcArea.SetActive(true);
        gameTimeView.gameObject.SetActive(true);

        materialListDlg.enableGUI();
        itemListDlg.enableGUI();
        itemMakerDlg.enableGUI();
        itemInfoDlg.enableGUI();
        monsterInfoDlg.enableGUI();
        eqListDlg.enableGUI();
    }

    /// <summary>
    /// Accumulates frame time and calls regularUpdate about once a second. Subtracting 1 instead of
    /// zeroing keeps the remainder: 1.02 leaves 0.02 toward the next call.
    /// </summary>
    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        timeElapsed += Time.deltaTime;
        if(timeElapsed > 1)
        {
            timeElapsed -= 1;
            regularUpdate();
        }
    }

    void regularUpdate()
    {
    }

    /// <summary>
    /// The hotkey labels match the keys handled in detectKeyCode.
    /// </summary>
    protected override void showHotKeys()
    {
        base.showHotKeys();

        MyUtils.showHotKey(btnPause.gameObject, "Space", bShowingHotkey);
        MyUtils.showHotKey(btnEmployee.gameObject, "E", bShowingHotkey);
        MyUtils.showHotKey(btnSkill.gameObject, "S", bShowingHotkey);
        MyUtils.showHotKey(btnAnalytics.gameObject, "A", bShowingHotkey);
        MyUtils.showHotKey(btnCustomer.gameObject, "C", bShowingHotkey);
        MyUtils.showHotKey(btnMaterial.gameObject, "M", bShowingHotkey);
        MyUtils.showHotKey(btnEquipment.gameObject, "B", bShowingHotkey);
        MyUtils.showHotKey(btnArrange.gameObject, "R", bShowingHotkey);
    }

    /// <summary>
    /// Only on Steam and while no popup dialog is open. Each letter toggles its dialog, hiding it
    /// if visible and otherwise opening it. Space toggles pause and R toggles edit mode. The
    /// else-if chain handles at most one key per call.
    /// </summary>
    protected override void detectKeyCode()
    {
        base.detectKeyCode();

        if (GameManager.isPlatformSteam() && !isShowingPopupDlg())
        {
            if (Input.GetKeyUp(KeyCode.Space))
                doSwitchPause();
            else if (Input.GetKeyUp(KeyCode.E))
            {
                if (employeeListDlg.isVisible())
                {
                    employeeListDlg.hide(MyDialog.AnimationMode.Unknown, true);
                }
                else
                {
                    doShowEmployees();
                }
            }
            else if (Input.GetKeyUp(KeyCode.S))
            {
                if (skillTreeDlg.isVisible())
                {
                    skillTreeDlg.hide(MyDialog.AnimationMode.Unknown, true);
                }
                else
                {
                    doShowSkillTreeDialog();
                }
            }
            else if (Input.GetKeyUp(KeyCode.A))
            {
                if (analyticsDlg.isVisible())
                {
                    analyticsDlg.hide(MyDialog.AnimationMode.Unknown, true);
                }
                else
                {
                    doShowAnalyticsDialog();
                }
            }
            else if (Input.GetKeyUp(KeyCode.C))
            {
                if (monsterListDlg.isVisible())
                {
                    monsterListDlg.hide(MyDialog.AnimationMode.Unknown, true);
                }
                else
                {
                    doShowCustomers();
                }
            }
            else if (Input.GetKeyUp(KeyCode.M))
            {
                if (materialListDlg.isVisible())
                {
                    materialListDlg.hide(MyDialog.AnimationMode.Unknown, true);
                }
                else
                {
                    doShowMaterials();
                }
            }
            else if (Input.GetKeyUp(KeyCode.B))
            {
                if (eqListDlg.isVisible())
                {
                    eqListDlg.hide(MyDialog.AnimationMode.Unknown, true);
                }
                else
                {
                    doShowEquipmentListDialog();
                }
            }
            else if (Input.GetKeyUp(KeyCode.R))
            {
                doSwitchEditMode();
            }

        }
    }

    /// <summary>
    /// The paper is visible while a strategy is active. A Promotion gets the on-sale sprite, and
    /// any other type passes a null sprite to changeSprite.
    /// </summary>
    void updateStrategyPaper()
    {
        var st = TempData.instance.strategy;
        if (st != null)
        {
            strategyPaper.SetActive(true);
            Sprite sprt = null;
            if (st.type == Strategy.Type.Promotion)
            {
                sprt = MyUtils.getSpriteFromSheet("store_on_sale_paper", "store_atlas");
            }
            MyUtils.changeSprite(strategyPaper, sprt);
        }
        else
        {
            strategyPaper.SetActive(false);
        }
    }

    /// <summary>
    /// Returning true makes the base scene count elapsed game seconds while the shop is open.
    /// </summary>
    protected override bool isShouldCountGameElaspedSeconds()
    {
        return true;
    }

    /// <summary>
    /// While unpaused it counts down the strategy and clears it on expiry, and when days have
    /// passed it shows the latest daily report. It also updates travel results, the night view,
    /// pioneer blocks and the strategy paper. Customer rolls, tip tutorials and autosave run even
    /// when paused.
    /// </summary>
    protected override void tick()
    {
        base.tick();

        if (!bPaused)
        {
            if (TempData.instance.strategy != null && !TempData.instance.strategy.countdown())
            {
                TempData.instance.strategy = null;
            }

            if (GameData.instance.passedDays > 0)
            {
                // passedDays is zeroed before the report is shown, so one report is shown per
                // batch of passed days.
                GameData.instance.passedDays = 0;
                DailyReport r = GameData.instance.getLatestReport();
                if (r != null)
                {
                    showDailyReportAlert(r);
                }
                else
                {
                    logWarning("something is WRONG!! it should not happen!");
                }
                enableMirrorWorld();
            }

            if(!travelResultDlg.isVisible())
            {
                showTravelResult();
            }

            nightView.updateDisplay();

            updateAllPioneerBlocks();

            updateStrategyPaper();

            // Promotion waves fire on ticks where tickCount % 3 is 2, one tick in three, each
            // spawning 5 monsters and using up one wave.
            if (TempData.instance.remainPromotionMonsterWaves > 0 && (tickCount % 3) == 2)
            {
                for (int i = 0; i < 5; i++)
                {
                    generateMonster();
                }
                TempData.instance.remainPromotionMonsterWaves--;
            }
        }

        if (GameData.instance != null && Tutorial.isFinishedPreBasic())
        {
            int customerCount = GameData.instance.getCustomers().Count;
            float pOfIncreaseByCount = customerCount / 30f;
            int pOfIncreaseByFlag = 20;
            // The chance is the minimum plus round(20 × customers / 30), then 20 more during a
            // promotion and the Fame skill's effect value. For example, 15 customers gives +10 and
            // 45 gives +30. No upper bound is applied here.
            int maxProb = GENERATE_MONSTER_CHANCE_MIN + Mathf.RoundToInt(pOfIncreaseByFlag * pOfIncreaseByCount);
            if (TempData.instance.isInPromotion())
            {
                maxProb += 20;
            }

            var skillType = PlayerSkill.Type.Fame;
            var skill = PlayerSkill.getInstance(skillType);
            int val = skill.getEffectValue();
            maxProb += val;

            if (MyUtils.chance(maxProb))
            {
                generateMonster();
            }
        }

        // A focused Richman or Pissed customer whose foot x lies strictly between -2 and 2 starts
        // tutorial 1100 or 1200, only on the first increment of that tip's count.
        if (TempData.instance.focusedMonster != null)
        {
            MonsterSprite m = TempData.instance.focusedMonster;
            Vector2 pos = m.getFootPos();
            if (pos.x > -2 && pos.x < 2)
            {
                if (m.dataobj.customerType == Monster.CustomerType.Richman)
                {
                    string key = Tutorial.getTipKey(1100);
                    if (GameData.instance.increaseTipCount(key) == 1)
                    {
                        tutorial.start(1100, 0);
                    }
                }
                else if (m.dataobj.customerType == Monster.CustomerType.Pissed)
                {
                    string key = Tutorial.getTipKey(1200);
                    if (GameData.instance.increaseTipCount(key) == 1)
                    {
                        tutorial.start(1200, 0);
                    }
                }
            }
        }

        // tickCount is incremented last, so the modulo check above sees this tick's value before
        // the increment.
        processAutoSaveRoutine();

        tickCount++;
    }

    /// <summary>
    /// Reacts to closed dialogs. Closing the achievement dialog refreshes the cup halo, and closing
    /// the monster info dialog clears the selection. Closing the skill, equipment or monster lists
    /// refreshes the toolbar, and the skill tree also recomputes the player's walk speed.
    /// </summary>
    protected override void dialogDidHide(MyDialog dlg)
    {
        base.dialogDidHide(dlg);

        if (dlg == achievementDlg)
        {
            updatePrizeCupDisplay();
        }
        else if (dlg == monsterInfoDlg)
        {
            selectedMonster = null;
        }
        else if (dlg == skillTreeDlg || dlg == eqListDlg || dlg == monsterListDlg)
        {
            if (dlg == skillTreeDlg)
            {
                player.initWalkSpeed();
            }

            updateToolbar();
        }

        // These dialogs pause play, so closing them resumes it. Monster info does so only when it
        // was opened for operating.
        if (dlg == skillTreeDlg || dlg == drawBoardDlg || dlg == drawMonsterDlg || dlg == drawTshirtDlg || (dlg == monsterInfoDlg && monsterInfoDlg.isForOperating()))
        {
            resume(true);
        }

        // During the tutorial, closing the item list clears indicators and moves on to tutorial
        // step 38.
        if (dlg == itemListDlg && bTutorialEnabled)
        {
            clearIndicators();
            showTutorial(38);
        }
    }

    /// <summary>
    /// The halo is drawn one order above the cup and shown only once an achievement has been
    /// reached.
    /// </summary>
    public void updatePrizeCupDisplay()
    {
        int sortingOrder = MyUtils.getSortingOrder(prizeCup);
        GameObject haloObj = prizeCup.transform.Find("Halo").gameObject;

        MyUtils.setSortingOrder(haloObj, sortingOrder + 1);
        haloObj.SetActive(GameData.instance.isHaveReachedAchievement());
    }

    /// <summary>
    /// Refreshes the employee component only if a sprite is found and is flagged as an employee.
    /// </summary>
    public void updateEmployee(Employee e)
    {
        MonsterSprite ms = findMonsterSpriteByEmployee(e);
        if (ms != null && ms.isEmployee())
            ms.employee.updateData();
    }

    /// <summary>
    /// Adds an EmployeeSprite and links it to the data both ways, then registers it. Employees
    /// never rush, and walk speed and sprites are reinitialised after the flags are set.
    /// </summary>
    void setAsEmployee(MonsterSprite ms, Employee e)
    {
        ms.employee = ms.gameObject.AddComponent<EmployeeSprite>();
        ms.employee.dataobj = e;
        employees.Add(ms.employee);

        ms.gameObject.name = "Employee";
        ms.dataobj.bEmployee = true;
        ms.dataobj.relatedEmployeeData = e;
        ms.dataobj.bRush = false;
        ms.initWalkSpeed();
        ms.restoreSprites();
    }

    /// <summary>
    /// Spawns an employee as a level-1 Employee monster with the employee's style and name, at a
    /// random foot position within -2..2 on each axis. It is reactivated after 0.5 s only if the
    /// game is not paused then; otherwise it stays deactivated here.
    /// </summary>
    public void generateEmployee(Employee e)
    {
        var dataobj = Monster.getInstance(Monster.Type.Employee, 1, true);
        dataobj.style = e.style;
        dataobj.displayName = e.name;
        MonsterSprite t = generateMonster(dataobj);
        setAsEmployee(t, e);
        float x = MyUtils.randomWithin(-2, 2);
        float y = MyUtils.randomWithin(-2, 2);

        t.setFootPos(new Vector2(x, y));
        t.initSortingOrder();
        t.idle();
        t.deactivate();

        MyUtils.delayProcess(0.5f, () =>
        {
            if (!isPaused())
            {
                t.activate();
            }
        });
    }

    /// <summary>
    /// Only removes the sprite from the employees list; the game object is left in place.
    /// </summary>
    public void removeEmployee(EmployeeSprite aEmployee)
    {
        employees.Remove(aEmployee);
    }
}
