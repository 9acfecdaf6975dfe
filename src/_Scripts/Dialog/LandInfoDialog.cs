/*
 * Shows details for a chosen land on the map and starts an adventure there. show(Land) fills the
 * title, type icon, enemy and new-monster icons, and either the quest description or a grid of
 * material icons, depending on whether the land comes from a quest. It then lists the selected
 * team's companions and totals the cost through didPickCompanions, which the companion picker can
 * also call with a new list. doAdventure checks money and stamina against that cost, charges the
 * player, pays each going companion, and after a one-second coroutine moves the map scene into the
 * adventure. The stored land, cost, companionPayment and goingMonsterList carry state from show to
 * doAdventure.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class LandInfoDialog : MyDialog
{
    private const bool TESTING_SHOW_LAND_INDEX = false;
    /// <summary>
    /// Material icons are 64 units square and also 64 apart on the grid.
    /// </summary>
    private const int MATERIAL_ICON_SIZE = 64;

    private MapScene mapScene = null;

    public LandInfoDialog()
    {

    }

    protected override void Start()
    {
        base.Start();

        templateBlock.SetActive(false);

        // The base scene is cast here, so this dialog must be placed in a MapScene.
        // doPickCompanions and doAdventure use this reference.
        mapScene = (MapScene) scene;
    }

    /// <summary>
    /// Each value label is placed just right of its localized field label by measured width plus a
    /// gap. For example, a field 120 units wide puts the enemy level value at x = 140.
    /// </summary>
    protected override void initText()
    {
        base.initText();

        string str = null;
        float width = 0;

        str = MyUtils.getString("S_TERRITORY_ENEMIES") + ":";
        MyUtils.changeText(lblEnemyLvField, str);
        width = MyUtils.getActualWidth(lblEnemyLvField);
        lblEnemyLv.transform.localPosition = new Vector2(width + 20, lblEnemyLv.transform.localPosition.y);

        str = MyUtils.getString("S_TERRITORY_RESOURCES") + ":";
        MyUtils.changeText(lblResourcesField, str);

        str = MyUtils.getString("S_TERRITORY_NEW_MONSTER") + ":";
        MyUtils.changeText(lblNewMonsterField, str);

        MyUtils.setColor(resourcesPanel, MyColor.transparent);
        MyUtils.setColor(enemiesPanel, MyColor.transparent);
        MyUtils.setColor(newMonsterPanel, MyColor.transparent);

        // 동료들 항목.
        str = MyUtils.getString("S_COMPANIONS");
        MyUtils.changeText(lblCompanions, str);
        width = MyUtils.getActualWidth(lblCompanions);
        btnPick.transform.localPosition = new Vector2(width + 40, btnPick.transform.localPosition.y);

        // 지출 비용 항목.
        str = MyUtils.getString("S_TOTAL_ADVENTURE_COST") + ":";
        MyUtils.changeText(lblCostField, str);
        width = MyUtils.getActualWidth(lblCostField);
        lblCost.transform.localPosition = new Vector2(width + 30, lblCost.transform.localPosition.y);

        // << 모험 시작
        str = MyUtils.getString("S_LETS_GO");
        GameObject txt = btnAdventure.transform.FindChild("Text").gameObject;
        MyUtils.changeText(txt, str);

        #region 스태미너 대치
        lblStaminaField.SetActive(true);
        str = MyUtils.getString("S_REQ_STAMINA") + ":";
        MyUtils.changeText(lblStaminaField, str);

        width = MyUtils.getActualWidth(lblStaminaField);
        lblStaminaValue.transform.localPosition = new Vector2(width + 30, lblStaminaValue.transform.localPosition.y);
        #endregion
    }

    public bool show(Land l)
    {
        // A null land is rejected before base.show, so the dialog never opens empty.
        if ( l == null)
        {
            MyUtils.logWarning("!!!!!!! there is no land object!");
            return false;
        }

        if ( !base.show() )
            return false;

        this.land = l;

        MyUtils.changeText(lblTitle, this.land.name);

        // Quest lands replace the land name with the quest's name in the title.
        if (GameManager.isLandFromQuest(this.land))
        {
            string str = MyUtils.getString("S_QUEST") + ": " + l.quest.getName();
            MyUtils.changeText(lblTitle, str);
        }

        #region 공통 처리
        string iconName = this.land.getTypeIconSpriteName();
        Sprite icon = MyUtils.getSpriteFromSheet(iconName);
        MyUtils.changeSprite(iconType, icon);
        #endregion

        // iconType 위치 조절
        float titleWidth = MyUtils.getActualWidth(lblTitle);
        Vector3 lblTitlePos = lblTitle.transform.localPosition;
        Vector3 iconTypePos = iconType.transform.localPosition;
        // The type icon follows the title's measured width, 20 units to its right.
        iconTypePos.x = lblTitlePos.x + titleWidth + 20;
        iconType.transform.localPosition = iconTypePos;

        // 몬스터 레벨
        string enemyLevels = "Lv " + land.minMonsterLv + " ~ " + land.maxMonsterLv;
        MyUtils.changeText(lblEnemyLv, enemyLevels);

        enemiesPanel.SetActive(true);
        MyUtils.removeAllChildren(enemiesPanel);

        int index = 0;
        // The index increases across enemy types so each icon takes the next grid slot.
        foreach (Monster.Type type in land.enemyTypes)
        {
            createMonsterIcon(type, index++, enemiesPanel);
        }

        // Quest lands never show a new-monster section. For other lands it shows only when
        // GameData links a monster type to this land's index.
        if ( GameManager.isLandFromQuest(this.land) )
        {
            lblNewMonsterField.SetActive(false);
            newMonsterPanel.SetActive(false);
        }
        else
        {
            lblNewMonsterField.SetActive(true);
            MyUtils.removeAllChildren(newMonsterPanel);

            Monster.Type type = GameData.instance.getLandAssociatedMonster(land.index);
            if (type != Monster.Type.Unknown)
            {
                createMonsterIcon(type, 0, newMonsterPanel);
                newMonsterPanel.SetActive(true);
            }
            else
            {
                newMonsterPanel.SetActive(false);
            }
        }

        // Tree-cutting and mining quests have no enemies, so the level reads as none and the enemy
        // icons are hidden.
        if ( GameManager.isLandFromQuest(this.land) == true)
        {
            // 몬스터 레벨 부분 없앤다.
            if (land.quest.type == Quest.Type.Cut_Tree || land.quest.type == Quest.Type.Dig_Mine)
            {
                MyUtils.changeText(lblEnemyLv, MyUtils.getString("S_NONE"));
                enemiesPanel.SetActive(false);
            }

            // 자원 영역 없앤다.
            lblResourcesField.SetActive(false);
            resourcesPanel.SetActive(false);

            iconType.SetActive(false);  // 독자적인 영역이므로 타입 정보를 없애준다.

            // 대신 퀘스트 내용을 표시해준다.
            string title = MyUtils.getString("S_QUEST_DESC") + ":";
            MyUtils.changeText(lblQuestField, title);
            lblQuestField.SetActive(true);

            cpQuestDesc.SetActive(true);
            svQuestDesc.SetActive(true);

            MyUtils.changeText(cpQuestDesc, land.desc);

            // 컨텐츠 크기 조정
            float contentHeight = MyUtils.getActualHeight(cpQuestDesc) + 5;
            
            RectTransform rt = cpQuestDesc.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, contentHeight);
            rt.SetLeftTopPosition(Vector2.zero);
            
            MyScrollRect sr = svQuestDesc.GetComponent<MyScrollRect>();
            if ( sr != null )
            {
                // This auto-scroll is stopped in hide.
                sr.startAutoScrolling(2, 2f);
            }
            
        }
        else
        {
            // 자원
            lblResourcesField.SetActive(true);
            resourcesPanel.SetActive(true);
            iconType.SetActive(true);

            // 대신 퀘스트는 안보여준다.
            lblQuestField.SetActive(false);
            cpQuestDesc.SetActive(false);

            MyUtils.removeAllChildren(resourcesPanel);

            // A single index runs through wood, ore and herb types, so all materials share one
            // grid in that order.
            List<ItemMaterial.Type> revealedMatList = GameData.instance.getRevealedMaterials(l.index);

            index = 0;
            foreach (ItemMaterial.Type type in land.woodTypes)              // 재료 산출 아이콘
            {
                createMaterialIcon(revealedMatList, type, index++, MATERIAL_ICON_SIZE);
            }

            foreach (ItemMaterial.Type type in land.oreTypes)               // 재료 산출 아이콘
            {
                createMaterialIcon(revealedMatList, type, index++, MATERIAL_ICON_SIZE);
            }

            foreach (ItemMaterial.Type type in land.herbTypes)               // 재료 산출 아이콘
            {
                createMaterialIcon(revealedMatList, type, index++, MATERIAL_ICON_SIZE);
            }
        }

        #region 비용
        // 동료들 목록   --> 스크롤뷰가 아닌 그냥 목록형태로 넘기자(스크롤뷰는 리스트-블럭 때문에 스크롤이 안먹힌다.)
        int teamIndex = GameData.instance.selectedTeamIndex;
        // The cost is computed for the currently selected team before any filtering.
        List<Monster> list = GameData.instance.getTeamMonsterList(teamIndex);

        // 실제 비용.
        int payment = MapScene.instance.calculateCompanionsCost(list);

        if ( GameManager.isLandFromQuest(this.land) )
        {
            // Gathering quests take no companions, so the list is emptied, the payment is zeroed
            // and the companion controls are hidden.
            if (land.quest.type == Quest.Type.Cut_Tree || land.quest.type == Quest.Type.Dig_Mine)
            {
                // 몬스터 정보를 무시한다.
                list.Clear();
                payment = 0;

                updateCompanionsInfo(false);
            }
            else
            {
                updateCompanionsInfo(true);
            }
        }
        else
        {
            updateCompanionsInfo(true);
        }

        // Computes cost and goingMonsterList from the list, the same way the companion picker does
        // after a new choice.
        didPickCompanions(list, payment);


        cost = this.land.getCost() + companionPayment;
        MyUtils.changeText(lblCost, cost.ToString());

        #endregion

        #region 스태미너
        // On Steam the stamina row is hidden. Elsewhere it shows the stamina the land requires.
        if (GameManager.isPlatformSteam())
        {
            lblStaminaField.SetActive(false);
            lblStaminaValue.SetActive(false);
        }
        else
        {
            lblStaminaField.SetActive(true);
            lblStaminaValue.SetActive(true);

            int reqStamina = GameManager.getReqStamina(land);
            MyUtils.changeText(lblStaminaValue, reqStamina.ToString());
        }
        #endregion

        adjustContentHeight();

        return true;
    }

    public override bool hide(AnimationMode mode = MyDialog.AnimationMode.Unknown, bool bPlaySoundEffect = true)
    {
        if ( base.hide(mode, bPlaySoundEffect) )
        {
            // Stops the quest description's auto-scroll started in show, and only if the base hide
            // succeeded.
            MyScrollRect sr = svQuestDesc.GetComponent<MyScrollRect>();
            if ( sr != null)
            {
                sr.stopAutoScrolling();
            }

            return true;
        }

        return false;
    }


    /// <summary>
    /// Places one material icon in the resources grid. Materials not yet revealed for this land
    /// show a question icon unless the test flag is on.
    /// </summary>
    void createMaterialIcon(List<ItemMaterial.Type> revealedMatList, ItemMaterial.Type type, int index, float size)
    {
        // 재료 획득한 것인지에 대한 여부
        string spriteName = null;
        if ( (revealedMatList != null && revealedMatList.Contains(type)) || TempData.instance.TESTING_SHOW_LAND_MATERIAL)
        {
            spriteName = ItemMaterial.getSpriteFilenameByType( type);
        }
        else
        { 
            spriteName = "icon_question";
        }

        GameObject obj = MyUtils.createImageGameObject(spriteName);
        
        if ( obj != null)
        { 
            float boundarySize = size;
            int dividingVal = 7;
            obj.name = type.ToString();
            obj.transform.SetParent(resourcesPanel.transform);
            obj.transform.localScale = new Vector2(1, 1);

            RectTransform rt = obj.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0, 1);
            rt.anchorMax = new Vector2(0, 1);

            // Seven icons fit per row. Index 9 lands in column 2, row 1, giving x = 32 + 128 = 160
            // and y = -32 - 64 = -96.
            float x = size / 2 + (index % dividingVal) * boundarySize;
            float y = -size / 2 - (index / dividingVal) * boundarySize;
            rt.localPosition = new Vector2(x, y);
            rt.sizeDelta = new Vector2(size, size);
        }
    }

    /// <summary>
    /// Places a monster icon in the given panel. Monsters the player has unlocked show their image,
    /// and others show a question icon raised 10 units higher.
    /// </summary>
    private void createMonsterIcon(Monster.Type type, int index, GameObject panel)
    {
        GameObject obj = null;
        float additionalRightMarigin = 0;

        // The icon size is the panel's height, while the grid step is a fixed 56 units.
        float boundarySize = MyUtils.getBoundarySize(panel).y;

        // 이 몬스터를 길러본 적이 있는지 여부.
        List<Monster.Type> creatureTypes = GameData.instance.getUnlockedCreatureTypes();
        if (creatureTypes.Contains(type) )
        {
            // 몬스터 모습 이미지.
            {
                obj = Monster.createImageObjByType(type, 1, MyColor.white, boundarySize);
            }
        }
        else
        {
            obj = MyUtils.createImageGameObject("icon_question");
            additionalRightMarigin = -10;
        }

        
        if ( obj != null)
        {
            float boundarySize2 = 56;
            int dividingVal = 9;

            obj.name = type.ToString();
            obj.transform.SetParent(panel.transform);
            obj.transform.localScale = new Vector2(1, 1);

            RectTransform rt = obj.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0, 1);
            rt.anchorMax = new Vector2(0, 1);

            // Nine icons fit per row. With a 48-unit panel, index 10 gives x = -16 + 24 + 56 = 64
            // and y = 8 - 24 - 56 = -72, or -82 for a question icon.
            float x = -16 + boundarySize / 2 + (index % dividingVal) * boundarySize2;
            float y = 8 + additionalRightMarigin - boundarySize / 2 - (index / dividingVal) * boundarySize2;
            rt.localPosition = new Vector2(x, y);
            rt.sizeDelta = new Vector2(boundarySize, boundarySize);
        }
        else
        {
            logWarning("cannot find sprite!");
        }
    }

    /// <summary>
    /// Left with an empty body, so the call at the end of show has no effect in this dialog.
    /// </summary>
    protected override void adjustContentHeight()
    {
        
    }
    
    public void doPickCompanions()
    {
        mapScene.showCompanionsDlg();

        if (mapScene.bTutorialEnabled)
        {
            // The tutorial step waits one slide animation, so it appears after the companion
            // dialog has slid in.
            MyUtils.delayProcess(MyDialog.ANIM_DURATION_SLIDE, () =>
            {
                mapScene.showTutorial(108);
            });
        }
    }

    private void updateCompanionsInfo(bool bVisible)
    {
        companionsPanel.SetActive(bVisible);
        lblCompanions.SetActive(bVisible);
        btnPick.SetActive(bVisible);
    }

    /// <summary>
    /// Sets the companion payment, recomputes cost as land cost plus payment, and rebuilds the
    /// companion row. goingMonsterList is rebuilt here, so it holds only the monsters that are not
    /// traveling.
    /// </summary>
    public void didPickCompanions(List<Monster> list, int payment)
    {
        // 비용
        companionPayment = payment;

        cost = this.land.getCost() + companionPayment;
        MyUtils.changeText(lblCost, cost.ToString());

        // 동료들
        MyUtils.removeAllChildren(companionsPanel.gameObject);

        int index = 0;

        float panelWidth = companionsPanel.GetWidth();
        float panelHeight = companionsPanel.GetHeight();

        float blockSize = 100;
        // The spacing assumes four blocks per row. A 500-unit panel gives margin (500 - 400) / 5 =
        // 20, so blocks start at x = 20, 140, 260 and 380.
        float margin = (panelWidth - (blockSize * 4)) / (4 + 1);

        this.goingMonsterList = new List<Monster>();

        foreach(Monster monst in list)
        {
            // Monsters already on a journey get no block and do not join goingMonsterList. The
            // payment passed in is still used unchanged.
            if ( monst.bTraveling )
                continue;

            this.goingMonsterList.Add(monst);

            GameObject obj = Instantiate(templateBlock) as GameObject;
            obj.name = "Monster";

            obj.transform.SetParent(companionsPanel.transform);
            obj.SetActive(true);

            float x = margin + index * (blockSize + margin);
            float y = 0;

            RectTransform rt = obj.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0, 1);
            rt.anchorMax = new Vector2(0, 1);
            rt.pivot = new Vector2(0, 1);
            rt.sizeDelta = new Vector2(blockSize, blockSize);
            rt.localScale = new Vector2(1, 1);
            rt.localPosition = new Vector2(x, y);

            MyUtils.log(rt.localPosition.ToString());

            index++;

            // Monster Image
            Transform imgPanel = obj.transform.Find("ImagePanel");
            if (imgPanel != null)
            {
                MyUtils.removeAllChildren(imgPanel);

                GameObject tmplImg = monst.createImageObj(100, null, false);
                tmplImg.transform.SetParent(imgPanel);
                tmplImg.transform.localPosition = Vector2.zero;
            }

            // Monster Level
            Transform lvObj = obj.transform.Find("Level");
            if (lvObj != null)
            {
                MyUtils.changeText(lvObj, "Lv " + monst.level);
                lvObj.gameObject.SetActive(true);
            }
            else
            {
                MyUtils.logWarning("cannot find level text object");
            }

            // Favorite icon
            Transform iconObj = obj.transform.Find("Favorite Icon");
            if (iconObj != null)
            {
                iconObj.gameObject.SetActive(monst.bFavorite);
            }
            else
            {
                MyUtils.logWarning("cannot find favorite icon object");
            }

            // Stronger icon
            GameObject strongIconObj = obj.transform.Find("Stronger Icon").gameObject;
            // Super monsters get the super icon, and other stronger monsters get the stronger
            // icon.
            if (monst.isStronger())
            {
                strongIconObj.SetActive(true);

                Sprite strongSprite = monst.isSuper() ? Monster.getSuperIconSprite() : Monster.getStrongerIconSprite();
                MyUtils.changeSprite(strongIconObj, strongSprite);
            }
            else
            {
                strongIconObj.SetActive(false);
            }

            // Max symbol
            Transform maxSymbol = obj.transform.Find("Max Symbol");
            if (maxSymbol != null)
            {
                maxSymbol.gameObject.SetActive(monst.isLevelExceed());
            }
        }
    }

    public void doViewLandTypeDesc()
    {
        // Ignores taps that were really drags. Quest lands show no type description.
        if ( this.isActuallyDragging())
        {
            return;
        }

        if ( this.land.quest == null )
        {
            string msg = this.land.getTypeDesc();
            scene.alert(msg);
        }
    }

    public void doAdventure()
    {
        // Runs only while buttons are clickable and no departure is pending, since bReadyToGo
        // blocks repeat launches.
        if ( this.isAbleToClickButton() && this.bReadyToGo == false )
        {
            // A land that already has a pioneer cannot be entered.
            if ( this.land.pioneer != null )
            {
                scene.alert("S_ALERT_ADVENTURE_WRONG_TERRITORY");
                SoundManager.playError();
                return;
            }

            bool result = false;

            // 갈 필요 경비를 충분히 가지고 있는지 확인

            if (cost >= 0)
            {
                int reqStamina = GameManager.getReqStamina(this.land);

                int money = GameData.instance.playerData.money;
                int stamina = GameData.instance.stamina;

                if (money >= cost)
                {
                    if (stamina >= reqStamina)
                    {
                        // The money is deducted before the stamina, and the map's stamina display
                        // is refreshed afterward.
                        GameData.instance.decreaseMoney(cost, false);
                        SoundManager.play("money_dropped", 0f, false);
                        GameData.instance.decreaseStamina(reqStamina);
                        if (mapScene != null)
                        {
                            mapScene.updateStamina();
                        }

                        #region 이동에 따르는 경비 

                        // 이동에 따르는 비용을 나누어 낸다
                        if (goingMonsterList != null)
                        {
                            int index = 0;

                            foreach (Monster monst in this.goingMonsterList)
                            {
                                // 모험 비용 처리
                                monst.increaseMoney(monst.getAdventureCost());

                                index++;
                            }
                        }
                        #endregion

                        result = true;
                    }
                    else
                    {
                        // 젬 사용을 권유하고 처리
                        // 리스토어 스테미나 생성.
                        const int reqNumber = 10;
                        Sprite sprite = MyUtils.getSpriteFromSheet("icon_gem");
                        scene.confirmCust("S_CONFIRM_RESTORE_STAMINA", () =>
                        {
                            // 젬 정보 확인
                            if (GameData.instance.decreaseGem(reqNumber) == true)
                            {
                                // 스태미나 회복 
                                GameData.instance.increaseStamina(100);

                                if ( this.mapScene != null)
                                {
                                    this.mapScene.showPlayerInfo(true);
                                    this.mapScene.updateStamina();
                                }

                                SoundManager.play("restore", 0f, false);
                            }
                            else
                            {
                                scene.alert("S_ALERT_GEM_IS_NOT_ENOUGH");
                                SoundManager.playError();
                            }
                        }, null, sprite, reqNumber.ToString(), 50);
                        // The error sound plays as soon as the offer opens, before the player
                        // answers.
                        SoundManager.playError();
                    }
                }
                else
                {
                    // 알림창 알림 : 돈이 부족합니다.
                    mapScene.alert("S_ALERT_MONEY_IS_NOT_ENOUGH");
                    SoundManager.playError();
                }
            }
            else
            {
                result = true;
            }

            // In the tutorial the launch proceeds even if the money or stamina check failed.
            if ( scene.bTutorialEnabled == true )
            {
                result = true;
            }

            if (result == true)
            {
                // Nothing in this class sets this flag back to false, so each dialog instance
                // launches once.
                this.bReadyToGo = true;

                this.mapScene.showPlayerInfo(true);

                // The companions in goingMonsterList are the ones prepared, so a gathering quest
                // prepares an empty list.
                GameManager.prepareAdventure(goingMonsterList);

                StartCoroutine(readyToGo());
            }
        }
        else
        {
            scene.showDisableUIMsg();
        }
    }

    /// <summary>
    /// Plays the departure sound and waits one second before the map scene moves into the adventure
    /// on the stored land.
    /// </summary>
    IEnumerator readyToGo()
    {
        SoundManager.play("lets_go");

        yield return new WaitForSeconds(1f);

        mapScene.goToAdventure(land);
    }

    private Land land = null;
    public GameObject iconType = null;
    public GameObject lblEnemyLvField = null; 
    public GameObject lblEnemyLv = null;
    public GameObject enemiesPanel = null;
    public GameObject lblResourcesField = null;
    public GameObject resourcesPanel = null;

    public GameObject lblNewMonsterField = null;
    public GameObject newMonsterPanel = null;

    public GameObject lblQuestField = null;
    public GameObject cpQuestDesc = null;
    public GameObject svQuestDesc = null;

    public GameObject lblCompanions = null;
    public GameObject companionsPanel = null;
    public GameObject lblCostField = null;
    public GameObject lblCost = null;
    public GameObject lblStaminaField = null;
    public GameObject lblStaminaValue = null; 
    public GameObject btnAdventure = null;
    public GameObject btnPick = null;

    private bool bReadyToGo = false;

    /// <summary>
    /// Land cost plus companion payment. It is set in show and didPickCompanions and checked
    /// against the player's money in doAdventure.
    /// </summary>
    private int cost = 0;
    private int companionPayment = 0;

    /// <summary>
    /// The companions who will actually depart, with traveling monsters left out. Null until
    /// didPickCompanions runs.
    /// </summary>
    private List<Monster> goingMonsterList;
}
