/*
 * Runs a hub scene where the player walks in from the right, the selected team walks into a
 * display row from the left, and heroes for joined challenges wander inside a hero area. Start
 * sizes the spawn areas from the world width and starts two asynchronous loads: friends, cached in
 * TempData, and the hero challenge list. It then reads TempData to maybe offer adding the friend
 * from the last challenge. Tent, register and toolbar clicks open dialogs, and those dialogs call
 * back into the public did* methods and readyToGo. The monsters list is the shared state:
 * sweepMonsters clears it and walks the old sprites out, and once removeMonster finds it empty,
 * generateAllMonsters rebuilds the row from dataList.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using DG.Tweening;
using LitJson;

public class ChallengeScene : MyScene {

    /// <summary>
    /// Percent values for MyUtils.chance; processHeroNextAction uses the 70 value as the odds that
    /// an idle hero walks somewhere instead of attacking.
    /// </summary>
    const int GENERATE_MONSTER_CHANCE_MIN	 						= 35;
    const int GENERATE_MONSTER_CHANCE_MAX	 						= 70;
    const int GENERATE_MULTIPLE_MONSTER_CHANCE	 					= 45;

    /// <summary>
    /// Walk speed given to team monsters both when they walk into the display row and when
    /// sweepMonsters sends them out.
    /// </summary>
    const float MONSTER_WALK_SPEED 									= 5f;

    /// <summary>
    /// Color values put into the rich-text color tag of the stamina label; updateStamina picks the
    /// PC one when GameManager reports a PC resolution.
    /// </summary>
    const string STAMINA_VALUE_COLOR								= "#2ff";
    const string STAMINA_VALUE_COLOR_PC								= "#18f";

    public GameObject background;
	public GameObject colliderPanel;

	/// <summary>
	/// Start places these one unit beyond the left and right screen edges, so sprites spawned there
	/// begin off screen; passArea is stretched to the full world width.
	/// </summary>
	public GameObject leftSpawnArea;
	public GameObject rightSpawnArea;
	public GameObject passArea;

	public GameObject btnBack;
	public GameObject btnFriends;
	public GameObject btnToken;
	public GameObject leaderPanel;
	public GameObject leaderImgPanel;

    /// <summary>
    /// playerTargetArea is where the player stops after walking in, monsterDisplayArea anchors the
    /// team row, and heroSpawnArea bounds both hero spawn points and their wandering targets.
    /// </summary>
    public GameObject playerTargetArea;
    public GameObject monsterDisplayArea;
    public GameObject heroSpawnArea;

    /// <summary>
    /// initObject gives tent and register their click callbacks, and gives the register a boss
    /// sprite; the tent also provides the "spot" child the player walks to in makePlayerMoveToTent.
    /// </summary>
    public GameObject tent;
    public GameObject register;
    public GameObject portal;

    public GameObject staminaPanel;
    public GameObject lblStamina;

    /// <summary>
    /// Badge with a "Text" child that shows how many friend requests are pending; updatePendingNum
    /// hides it when that count is zero.
    /// </summary>
    public GameObject pendingNumDisplay;

    /// <summary>
    /// Each dialog is passed to setupDialog in Awake, and getCurrVisibleDialogs reports it while
    /// visible.
    /// </summary>
    public HeroSummonDialog heroSummonDlg;
    public HeroListDialog heroListDlg;
    public HeroInfoDialog heroInfoDlg;
    public CompanionListDialog companionListDlg;
    public MonsterListDialog monsterListDlg;
    public FriendListDialog friendListDlg;
    public PendingFriendRequestDialog pendingFriendRequestDlg;

    public ChallengeRewardDialog rewardDlg;

    /// <summary>
    /// Sprites are split by data kind in generateMonster, so pause and resume can stop both lists;
    /// removeMonster and sweepMonsters only touch monsters.
    /// </summary>
    List<MonsterSprite> monsters 								= new List<MonsterSprite>();
	List<MonsterSprite> heros 									= new List<MonsterSprite>();

    /// <summary>
    /// Team last accepted by showMonsters; generateAllMonsters builds the row from it and readyToGo
    /// passes it to GameManager.prepareAdventure.
    /// </summary>
    List<Monster> dataList                                      = new List<Monster>();

    /// <summary>
    /// Set when makePlayerMoveToTent sends the player toward the tent.
    /// </summary>
    bool bWillEnter;

    /// <summary>
    /// Default size in units; on PC resolutions initByResolution replaces it and uses it as the
    /// width and height of the friend and token buttons and as their vertical step.
    /// </summary>
    float displayButtonWH                                       = 64;

    // -----------------------------------------------
    public static ChallengeScene instance 						= null;

    // -----------------------------------------------
    protected override void Awake () {
        base.Awake ();

        // set instance
        if (instance == null) {
            // The first scene to wake becomes the static instance; a different object waking later
            // destroys its own GameObject.
            instance = this;
        } else if (instance != this) {
            Destroy (this.gameObject);
        }

        showPlayerInfo (true);
        createBackgroundDirts (new Vector2(2.75f, 0));

        updateTokenButton ();

        // Dialogs are set up here in Awake, before Start or any click can show them.
        setupDialog (heroSummonDlg);
        setupDialog (heroListDlg);

        setupDialog (heroInfoDlg);
        setupDialog (companionListDlg);
        setupDialog (monsterListDlg);
        setupDialog (friendListDlg);
        setupDialog (pendingFriendRequestDlg);

        setupDialog (rewardDlg);

        // The back button starts fully transparent.
        MyUtils.setOpacity (btnBack.gameObject, 0);
    }

    // Use this for initialization
    protected override void Start () {
		// Start runs after Awake, so the dialogs are already set up and the base scene has filled
		// worldSize.
		base.Start ();

		playerInfoPanel.gameObject.SetActive (true);

		// setup sizes
        float xPos							= worldSize.x/2 + 1;
		rightSpawnArea.transform.position 	= new Vector2 (xPos, rightSpawnArea.transform.position.y);
		leftSpawnArea.transform.position 	= new Vector2 (-xPos, leftSpawnArea.transform.position.y);
		passArea.transform.localScale 		= new Vector2 (worldSize.x, passArea.transform.localScale.y);
        monsterDisplayArea.transform.position = new Vector2 (-worldSize.x/2 + 0.6f, monsterDisplayArea.transform.position.y);

        // Shows whatever pending list TempData already holds; loadFriends calls this again once
        // the server answers.
        updatePendingNum ();

        // load friends
        loadFriends ();

        // load heroes
        loadHeros ();

        // loadFriends and loadHeros only send requests, so Start carries on here before either
        // callback runs.
        initPlayer ();

        // The tent gets no boss because its type is Unknown; the register gets an Orc boss drawn
        // with style 2.
        initObject (tent, Monster.Type.Unknown, 1, onClickTent);
        initObject (register, Monster.Type.Orc, 2, onClickRegister);

        // get stamina
        GameData.instance.checkStamina ();
        // Passing false writes the stamina text without the text animation that readyToGo
        // triggers.
        updateStamina (false);

        // update leader image
        updateLeaderImage ();

        // With null, the team comes from GameData; because monsters is still empty here, any
        // non-empty team counts as changed and walks in at once.
        showMonsters (null);

        SoundManager.playBGM_Main ();

        // A stored current challenge may carry a selected friend; the challenge is cleared below
        // in either case, so the offer is made at most once per stored challenge.
        if (TempData.instance.currChallenge != null) {
            // show add friend
            var friend                              = TempData.instance.currChallenge.selectedFriend;
            if (friend != null && TempData.instance.friendList != null && TempData.instance.invitationUidList != null) {
                // Gathers every uid already linked to the player: friends, pending requests and
                // sent invitations.
                var uidList                         = new List<string> ();
                var friendList                      = TempData.instance.friendList;
                int num                             = friendList.Count;
                foreach (var f in friendList) {
                    uidList.Add (f.uid);
                }
                if (TempData.instance.pendingFriendUidList != null) {
                    uidList.AddRange (TempData.instance.pendingFriendUidList);
                }
                if (TempData.instance.invitationUidList != null) {
                    uidList.AddRange (TempData.instance.invitationUidList);
                }
                // The offer appears only under the 30-friend cap and when the uid is new; for
                // example 29 friends with an unknown uid prompts, while 30 friends never does.
                if (num < 30 && !uidList.Contains (friend.uid)) {
                    showAskAddFriendConfirm (friend);
                }
            }

            TempData.instance.currChallenge         = null;
        }
    }

    /// <summary>
    /// A null pending list counts as zero, which hides the badge.
    /// </summary>
    public void updatePendingNum () {
        int num                                     = 0;
        if (TempData.instance.pendingFriendUidList != null) {
            num                                     = TempData.instance.pendingFriendUidList.Count;
        }
        if (num > 0) {
            var lbl                                 = pendingNumDisplay.transform.Find ("Text");
            MyUtils.changeText (lbl, num.ToString ());
            pendingNumDisplay.SetActive (true);
        } else {
            pendingNumDisplay.SetActive (false);
        }
    }

    void updateTokenButton () {
        // The token button is enabled only while GameData reports more than zero tokens;
        // didCreateChallenge calls this again afterward.
        bool bEnable                                = (GameData.instance.getToken () > 0) ? true : false;
        if (!bEnable) {
            MyUtils.disableButton (btnToken);
        } else {
            MyUtils.enableButton (btnToken);
        }
    }

    void showAskAddFriendConfirm (Friend friend) {
        // Builds custom content for the confirm box: a 300 by 180 transparent panel holding the
        // friend's monster image and uid.
        Vector2 panelSize                           = new Vector2 (300, 180);

        GameObject worldPanel                       = MyUtils.createUIPanel (MyColor.transparent, null);
        worldPanel.name                             = "Cust Panel";

        worldPanel.transform.SetSize (panelSize);
        RectTransform panelRect                     = worldPanel.GetComponent<RectTransform> ();

        float wh                                    = 150;

        // add monster image
        GameObject img                              = Monster.createImageObjByType (friend.monster.type, 1, Color.white, wh);
        img.transform.SetParent (worldPanel.transform);
        img.transform.localScale                    = Vector2.one;
        panelRect                                   = img.GetComponent <RectTransform> ();
        // Local position (150, 120): centered horizontally and 30 units above the middle of the
        // 180-high panel.
        img.transform.localPosition                 = new Vector2 (panelSize.x / 2, panelSize.y / 2 + 30);

        // add uid
        string txt                                  = friend.uid;
        GameObject uidName                          = MyUtils.createUITextObject (txt, MyColor.textColor);
        uidName.transform.SetParent (worldPanel.transform);
        uidName.transform.localScale                = Vector2.one;
        panelRect                                   = uidName.GetComponent <RectTransform> ();
        // Anchored to the bottom edge with a bottom-left pivot and the panel's width, so at (0, 0)
        // the centered uid text spans the panel's bottom.
        panelRect.anchorMin                         = new Vector2 (0, 0);
        panelRect.anchorMax                         = new Vector2 (1, 0);
        panelRect.pivot                             = new Vector2 (0, 0);
        panelRect.SetWidth (panelSize.x);
        uidName.transform.localPosition             = new Vector2 (0, 0);
        // set text style
        Text textObj                                = uidName.GetComponent<Text> ();
        textObj.alignment                           = TextAnchor.MiddleCenter;

        // Only the accept action is given; confirmedAddFriend runs if the player accepts.
        confirm ("S_CONFIRM_ADD_FRIEND"
                 , (() => {
            confirmedAddFriend (friend);
        })
                 , null
                 , null, null, worldPanel, true);
    }

    void confirmedAddFriend (Friend friend) {
        // A null friend only logs a warning; with a friend, the request is sent only when the
        // stored user id, token and target uid all exist.
        if (friend != null) {
            // send add friend request
            var uid                                 = UserPref.getUserId ();
            var token                               = UserPref.getToken ();

            var targetUid                           = friend.uid;

            // The loading animation and mask cover the scene until the server callback hides them
            // on either outcome.
            if (uid != null && token != null && targetUid != null) {
                showLoadingAnim (1, true);
                showMask ();
                Singleton<ConnManager>.Instance.addFriend (uid, token, targetUid, (result, respCode, data) => {
                    hideLoadingAnim ();
                    hideMask ();
                    if (result) {
                        SoundManager.play ("okay");

                        // The response returns the friend's uid and monster data; the uid is put
                        // into invitationUidList, which Start checks before offering the same
                        // friend again.
                        var dic                     = data.AsObject;
                        var friendUid               = dic["uid"].AsString;

                        var monsterData             = dic["monster_data"];
                        var friendMonster           = Monster.getInstanceByJsonData (monsterData);

                        if (TempData.instance.friendList != null) {
                            TempData.instance.invitationUidList.Add (friendUid);
                        }
                    } else {
                        // Failure codes pick the alert: ReachesToMax formats the 30-friend cap
                        // into its message, Duplicated gets its own alert, and any other code a
                        // generic failure.
                        if (respCode == (int)WebData.DataStatus.ReachesToMax) {
                            string s                = MyUtils.getString ("S_ALERT_ADD_FRIEND_FAILED_REACHES_MAX", new object[]{30});
                            alert (s);
                            SoundManager.playError ();
                        } else if (respCode == (int)WebData.DataStatus.Duplicated) {
                            alert ("S_ALERT_DATA_IS_DUPLICATED");
                            SoundManager.playError ();
                        } else {
                            alert ("S_ALERT_ADD_FRIEND_FAILED");
                            SoundManager.playError ();
                        }
                    }
                });
            }
        } else {
            logWarning ("cannot get selected friend data!");
        }
    }

    void initPlayer () {
        // The player starts in the right spawn area, off screen, and walks to playerTargetArea
        // once activated.
        Vector2 pos                                 = rightSpawnArea.transform.position;
        createPlayer (pos);

        // Callbacks and scene are set before activate, so removal and clicks on the player go to
        // this scene from the start.
        assignMonsterWithCallbacks (player);
        player.setScene (this);

        player.activate ();

        Vector3 targetPos                           = playerTargetArea.transform.position;
        player.moveTo (targetPos);
    }

    protected override void initByResolution () {
        base.initByResolution ();

        Vector2 screenSize                          = MyUtils.getScreenSize ();

        // Only PC resolutions reposition the toolbar widgets; elsewhere the scene keeps its
        // authored layout and the default button size.
        if (GameManager.isResolutionForPC ()) {
            // update button size
            float toolbarH                          = GameManager.getGeneralToolbarHeight ();
            displayButtonWH                         = GameManager.getGeneralButtonSize ();
            Vector2 btnSize                         = new Vector2 (displayButtonWH, displayButtonWH);
            Vector2 pos                             = Vector2.zero;

            float hPadding                          = 5;

            // Widgets stack down from just under the toolbar with 5-unit gaps. Example: screen
            // height 720, toolbar 80, stamina panel 40, button 64 gives stamina at y 635, friends
            // at 590 and token at 521.
            float currY                             = screenSize.y - (toolbarH + hPadding);
            // set position
            pos                                     = staminaPanel.transform.position;
            pos.y                                   = currY;
            staminaPanel.transform.position         = pos;
            currY                                   -= (staminaPanel.GetHeight () + hPadding);

            // friend button
            pos                                     = btnFriends.transform.position;
            pos.y                                   = currY;
            btnFriends.transform.position           = pos;
            btnFriends.SetSize (btnSize);
            currY                                   -= (displayButtonWH + hPadding);

            // token button
            pos                                     = btnToken.transform.position;
            pos.y                                   = currY;
            btnToken.transform.position             = pos;
            btnToken.SetSize (btnSize);
            currY                                   -= (displayButtonWH + hPadding);

            // leader panel
            float timeViewH                         = gameTimeView.GetHeight ();
            pos                                     = leaderPanel.transform.position;
            // The leader panel is placed separately, just below the toolbar and the game time
            // view, not below the button stack.
            pos.y                                   = screenSize.y - toolbarH - timeViewH;
            leaderPanel.transform.position          = pos;


            // back btn
            btnBack.SetSize (new Vector2 (toolbarH, toolbarH));
            // A square back button as tall as the toolbar, centered so it sits in the bottom-right
            // corner.
            btnBack.transform.position              = new Vector2 (screenSize.x - toolbarH / 2, toolbarH / 2);
            Transform btnImage                      = btnBack.transform.Find ("Image");
            btnImage.SetSize (new Vector2 (toolbarH * 0.75f, toolbarH));

            // The shake distance is scaled against an 80-unit reference toolbar; a 60-unit toolbar
            // gives scale 0.75.
            var refToolbarH                         = 80;
            var scale                               = toolbarH / refToolbarH;
            var shaker                              = btnImage.GetComponent<MyShaker> ();
            shaker.distance                         *= scale;
        }
    }

    protected override void detectKeyCode () {
        base.detectKeyCode ();
    }

    public void displayTutorialMode () {
        // Turns tutorial mode on and hides the testing panel.
        bTutorialEnabled = true;
        testingPanel.gameObject.SetActive (false);
    }


    MonsterSprite initBoss(GameObject shopObj, Monster.Type mType, Vector2 pos, int aStyle = 1) {
        // Builds a decorative boss from the Monster prefab under the given object and names it
        // "Boss", the name getShopBoss looks for; it returns null if the object is null or the
        // type is Unknown.
        if (shopObj != null && mType != Monster.Type.Unknown) {
            var bossData                            = (Monster)null;

            bossData                                = Monster.getInstance (mType, 1);
            bossData.style                          = aStyle;

            if (bossData != null) {
                GameObject prefab                   = MyUtils.getPrefab ("Monster");
                if (prefab != null) {
                    GameObject obj                  = (GameObject)Instantiate (prefab, Vector3.zero, Quaternion.identity);
                    obj.name                        = "Boss";
                    obj.transform.SetParent (shopObj.transform);

                    var ms                          = obj.GetComponent<MonsterSprite> ();
                    ms.initWithData (bossData);
                    ms.changeDirection (true);

                    // destroy components
                    var collider                    = obj.GetComponent<BoxCollider2D> ();
                    if (collider != null) {
                        Destroy (collider);
                    }

                    var agent                       = obj.GetComponent<PolyNavAgent> ();
                    if (agent != null) {
                        Destroy (agent);
                    }

                    ms.transform.localPosition      = pos;

                    // Props are layered around the boss's sorting order; for order 100, the
                    // "front" child gets 105 and the "behind" child gets -200.
                    int sortingOrder                = ms.initSortingOrder (0);
                    // set front prop layer
                    var bLayer                      = shopObj.transform.Find ("front");
                    if (bLayer != null) {
                        bLayer.setSortingOrder (sortingOrder + 5);
                    }

                    // set behind prop layer
                    var fLayer                      = shopObj.transform.Find ("behind");
                    if (fLayer != null) {
                        fLayer.setSortingOrder (sortingOrder - 300);
                    }

                    // idle
                    ms.idle ();

                    return ms;
                }
            } else {
                MyUtils.logWarning ("cannot find boss object!");
            }
        } else {
            MyUtils.logWarning ("shopArea is null!");
        }
        return null;
    }

    protected override bool isShouldCountGameElaspedSeconds () {
        // Makes the base scene count elapsed game seconds while this scene runs.
        return true;
    }

    protected override void tick () {
        // Each tick while unpaused, every idle team monster turns to a random side with even odds;
        // heroes and the player are left alone.
        base.tick ();

        if (!bPaused) {
            foreach (var m in monsters) {
                if (m.dataobj.isMonster () && !m.bMoving) {
                    bool dir                        = MyUtils.chance (50) ? true : false;
                    m.changeDirection (dir);
                }
            }
        }
    }

    protected override void dialogDidHide (MyDialog dlg) {
        // The mask is removed only when no popup dialog is left and no loading animation is
        // showing, so a dialog closing over another dialog or a pending request keeps it.
        if (!isShowingPopupDlg () && !loadingAnim.isVisible ()) {
            hideMask ();
        }
    }

    MonsterSprite generateHero (Monster.Type aType, int level, bool bFadeEffect = false) {
        // Builds hero data of the given type and level and hands it to the Monster overload.
        Monster aMonster                            = Monster.getInstance (aType, level);
        aMonster.setAsHero ();
        return generateHero (aMonster, bFadeEffect);
    }

    MonsterSprite generateHero (Monster m, bool bFadeEffect = false) {
        // Data that is null or not a hero is rejected with a warning and null.
        if (m == null || !m.isHero ()) {
            logWarning ("monster data is invalid! m: " + m);
            return null;
        }
        MonsterSprite ms                            = generateMonster (m);
        ms.processNextActionCB                      = processHeroNextAction;
        // Replaces the left-spawn position that generateMonster chose with a random point in
        // heroSpawnArea; with the fade flag, the hero fades in over 1.
        Vector2 spawnPos                            = MyUtils.getRandomPosWithin (heroSpawnArea);
        ms.setFootPos (spawnPos);
        if (bFadeEffect) {
            ms.setOpacity (0);
            ms.fadeIn (1);
        }
        return ms;
    }

    public MonsterSprite generateMonster (Monster data = null, bool bExisted = false) {
        // Without data, GameManager supplies new monster data, and its shop speed and direction
        // are decided before the sprite is built.
        if (data == null) {
            data                                    = GameManager.createNewMonsterData ();
            if (data != null) {
                data.decideSpeedInShop ();
                data.decideDirection ();
            }
        }
        if (data != null) {
            GameObject prefab                       = MyUtils.getPrefab ("Monster");
            if (prefab != null) {
                GameObject obj                      = (GameObject)Instantiate (prefab, Vector3.zero, Quaternion.identity);
                obj.transform.SetParent (monsterLayer);
                obj.name                            = data.type.ToString ();

                var aMonster                        = obj.GetComponent<MonsterSprite> ();
                aMonster.initWithData (data);

                assignMonsterWithCallbacks (aMonster);

                aMonster.setScene (this);
                aMonster.bNPC                       = true;

                // Data that is a monster goes into monsters and a hero into heros, so hero sprites
                // never join the team list.
                if (aMonster.dataobj.isMonster ()) {
                    monsters.Add (aMonster);
                } else if (aMonster.dataobj.isHero ()) {
                    heros.Add (aMonster);
                }
                // calculate position
                GameObject spawnArea                = null;
                // bExisted spawns anywhere in passArea, which spans the world width; otherwise the
                // sprite starts in the off-screen left spawn area.
                if (bExisted) {
                    spawnArea                       = passArea;
                } else {
                    spawnArea                       = leftSpawnArea;
                }
                Vector2 spawnSize                   = MyUtils.getBoundarySize (spawnArea);

                // The range comes from the area's center and size; center (-11, -2) with size (2,
                // 4) gives x from -12 to -10 and y from -4 to 0.
                Vector3 wPos                        = spawnArea.transform.position;
                float bottomY                       = wPos.y - spawnSize.y / 2;
                float topY                          = wPos.y + spawnSize.y / 2;

                float leftX                         = wPos.x - spawnSize.x / 2;
                float rightX                        = wPos.x + spawnSize.x / 2;

                // Both coordinates are overwritten just below.
                Vector2 spawnPos                    = new Vector2 (-10, -10);
                spawnPos.x                          = MyUtils.randomWithin (leftX, rightX);
                spawnPos.y                          = MyUtils.randomWithin (bottomY, topY);

                // set position
                aMonster.setFootPos (spawnPos);

                aMonster.initSortingOrder ();

                aMonster.activate ();
                return aMonster;
            }

            MyUtils.logWarning ("cannot get the monster prefab!");
        } else {
            MyUtils.logWarning ("there is no monste data!");
        }
        return null;
    }

    public MonsterSprite findMonsterSpriteByData (Monster data) {
        // Matches by reference on the data object and looks only in monsters, not heros; null data
        // or no match returns null.
        if (data != null) {
            foreach (var m in monsters) {
                if (m.dataobj == data) {
                    return m;
                }
            }
        }
        return null;
    }

    public override bool isMonsterOnTheSpawnArea (MonsterSprite m) {
        // True when the sprite's foot is inside either off-screen spawn area.
        Vector2 pos                                 = m.getFootPos ();
        if (MyUtils.isPosInsideArea (pos, leftSpawnArea) || MyUtils.isPosInsideArea (pos, rightSpawnArea)) {
            return true;
        }
        return false;
    }

    void removeMonster (MonsterSprite ms) {
        // The sprite is destroyed even if it is no longer in the list, which happens for sprites
        // that sweepMonsters already dropped.
        monsters.Remove (ms);
        Destroy (ms.gameObject);

        // An empty list triggers generateAllMonsters, which builds the new team row from dataList.
        if (monsters.Count == 0) {
            onMonstersCleared ();
        }
    }

    void onMonstersCleared () {
        // create new monsters
        generateAllMonsters ();
    }

    /// <summary>
    /// Removal and click callbacks used by the player and every sprite from generateMonster.
    /// </summary>
    void assignMonsterWithCallbacks (MonsterSprite ms) {
        ms.onRemoveCB                               = removeMonster;
        ms.onClickCB                                = onClickMonster;
    }

    void onClickMonster (MyObject myobj) {
        // display monster info
        if (bPaused) {
            // Monster info opens only while the scene is paused, and never for the player.
            var m                                   = myobj as MonsterSprite;
            if (m == null) {
                return;
            }
            if (!m.isPlayer ()) {
                showMonsterInfo (m.dataobj, ItemInfoDialog.Mode.Unknown);
            }
        }
    }

    // pauser protocol ------------------------------------------------------------
    public override bool pause () {
        // Only when the base scene accepts the pause does every monster, hero and the player stop
        // and deactivate; bPaused then gates tick and onClickMonster.
        if (base.pause ()) {
            foreach (var m in monsters) {
                m.stop ();
                m.deactivate ();
            }
            foreach (var h in heros) {
                h.stop ();
                h.deactivate ();
            }
            player.stop ();
            player.deactivate ();

            bPaused = true;
            return true;
        }
        return false;
    }

    public override bool resume (bool bForce = false) {
        // Reactivates the same sprites when the base resume succeeds; they are not given new
        // destinations here.
        if (base.resume (bForce)) {
            foreach (var m in monsters) {
                m.activate ();
            }
            foreach (var h in heros) {
                h.activate ();
            }
            player.activate ();

            bPaused = false;
            return true;
        }
        return false;
    }
    // end of pauser protocol -----------------------------------------------------

    public void increaseMoney (int money) {
        // Adds the money in GameData, then refreshes the money display and plays the register
        // sound.
        GameData.instance.increaseMoney (money);
        playerInfoPanel.showPlayerMoney (true);
        SoundManager.play ("cash_register");
    }

    public void decreaseMoney (int money) {
        // The display and sound update only when GameData reports the deduction went through;
        // otherwise nothing happens.
        bool bDecreased                             = GameData.instance.decreaseMoney (money);
        if (bDecreased) {
            // update player info on UI
            playerInfoPanel.showPlayerMoney (true);
            SoundManager.play ("buy");
        }
    }

    public override List<MyDialog> getCurrVisibleDialogs () {
        // Adds each of this scene's eight dialogs that exists and is visible to the base list, in
        // the order checked.
        List<MyDialog> vDialogs                     = base.getCurrVisibleDialogs ();

        if (heroSummonDlg != null && heroSummonDlg.isVisible()) {
            vDialogs.Add (heroSummonDlg);
        }
        if (heroListDlg != null && heroListDlg.isVisible()) {
            vDialogs.Add (heroListDlg);
        }
        if (heroInfoDlg != null && heroInfoDlg.isVisible()) {
            vDialogs.Add (heroInfoDlg);
        }
        if (companionListDlg != null && companionListDlg.isVisible()) {
            vDialogs.Add (companionListDlg);
        }
        if (monsterListDlg != null && monsterListDlg.isVisible()) {
            vDialogs.Add (monsterListDlg);
        }
        if (friendListDlg != null && friendListDlg.isVisible()) {
            vDialogs.Add (friendListDlg);
        }
        if (pendingFriendRequestDlg != null && pendingFriendRequestDlg.isVisible()) {
            vDialogs.Add (pendingFriendRequestDlg);
        }
        if (rewardDlg != null && rewardDlg.isVisible()) {
            vDialogs.Add (rewardDlg);
        }
        return vDialogs;
    }

    bool isAbleToClickObject () {
        // Object clicks are refused while a popup dialog is open or the pointer is over GUI.
        bool bRet                                   = true;
        if (isShowingPopupDlg () || MyUtils.isClickingGUI ()) {
            bRet                                    = false;
        }
        return bRet;
    }

    GameObject findSpotInShop (GameObject parent) {
        // Returns the object's "spot" child, or null when that child is missing or the object is
        // null.
        if (parent != null) {
            var spot                                = parent.transform.FindChild ("spot");
            if (spot != null) {
                return spot.gameObject;
            }
        } else {
            MyUtils.logWarning ("shopArea is null!");
        }
        return null;
    }

    protected override void dialogWillHide (MyDialog dlg) {
        // Closing the hero list also closes hero info and rewards, closing the friend list closes
        // pending requests, and closing rewards lifts the mask that showGainRewardDlg put over the
        // hero list.
        base.dialogWillHide (dlg);

        if (dlg == heroListDlg) {
            // hide hero info
            if (heroInfoDlg.isVisible ()) {
                heroInfoDlg.hide (false);
            }
            if (rewardDlg.isVisible ()) {
                rewardDlg.hide (false);
            }
        } else if (dlg == friendListDlg) {
            // hide friend info
            if (pendingFriendRequestDlg.isVisible ()) {
                pendingFriendRequestDlg.hide (false);
            }
        } else if (dlg == rewardDlg) {
            // show hero list again
            if (heroListDlg.isVisible ()) {
                heroListDlg.hideMask ();
            }
        }
    }

    public override void doBack () {
        // bLeaving makes repeated back presses change scene only once.
        if (!bLeaving) {
            bLeaving                                = true;
            SoundManager.play ("beep");
            Singleton<GameManager>.Instance.changeScene ("MarketScene");
        }
    }

    MonsterSprite getShopBoss (GameObject shopObj) {
        // Finds the sprite that initBoss attached under the name "Boss".
        Transform iconTrans                         = shopObj.transform.Find ("Boss");
        if (iconTrans != null) {
            MonsterSprite boss                      = iconTrans.GetComponent<MonsterSprite> ();
            return boss;
        }
        return null;
    }

    public void alertReqLogin () {
        alert ("S_ALERT_REQ_LOGIN");
        SoundManager.playError ();
    }

    /// <summary>
    /// Order: refresh stamina with animation, reset customers, prepare the adventure from dataList,
    /// store a new land in TempData, close the hero list, walk the player to the tent, and switch
    /// to the adventure scene after 1 second.
    /// </summary>
    public void readyToGo () {
        // show stamina usage effect
        updateStamina ();
        // reset all customers
        GameData.instance.resetAllCustomers ();

        // Reads dataList, the team set by the latest accepted showMonsters.
        GameManager.prepareAdventure (dataList);
        TempData.instance.currLand              = generateLand ();

        heroListDlg.hide (MyDialog.AnimationMode.Unknown, true);

        // make player goes to the tent
        makePlayerMoveToTent ();

        SoundManager.play ("lets_go");

        // change scene
        MyUtils.delayProcess (1, () => {
            // Runs after a 1-second delay while the player is already walking toward the tent.
            Singleton<GameManager>.Instance.changeScene ("AdventureScene");
        }
                              , null);
    }

    Land generateLand () {
        // Land 1 with its type taken from MyUtils.randomInt(4) cast to Land.Type, one sector, and
        // a 300-second limit.
        int id = 1;
        var land = Land.getInstance (id);

        land.type                               = (Land.Type)MyUtils.randomInt (4);
        land.sectors                            = 1;
        land.limitTime                          = 5 * 60; // 5 mins
        return land;
    }

    public void makePlayerMoveToTent () {
        // Click moving is turned off so a tap cannot send the player elsewhere; the tent needs a
        // "spot" child because its transform is read directly.
        player.disableClickMoving ();

        GameObject spot                         = findSpotInShop (tent);
        Vector3 tentPos                         = spot.transform.position;
        player.moveTo (tentPos);

        bWillEnter                              = true;
    }

    void initObject (GameObject obj, Monster.Type bossType, int bossStyle, MyObject.OnClickDelegate callback) {
        MyObject myobj                          = null;

        // Unknown means no boss; otherwise the boss goes just below the object's origin at local
        // (0, -0.1).
        if (bossType != Monster.Type.Unknown) {
            // init the boss
            Vector2 bossPos                         = new Vector3 (0, -0.1f);

            initBoss (obj, bossType, bossPos, bossStyle);
        }

        // init sorting layer
        foreach (Transform childTrans in obj.transform) {
            // Each direct child that has a MyObject gets its sorting order set up.
            myobj                               = childTrans.GetComponent<MyObject> ();
            if (myobj != null) {
                myobj.initSortingOrder ();
            }
        }

        // Only the "area" child receives the click callback.
        var area                                = obj.transform.Find ("area");
        if (area != null) {
            myobj                               = area.GetComponent<MyObject> ();
            myobj.onClickCB                     = callback;
        }
    }

    void initPortal () {
        // Connects the portal's "sprite" child to onClickPortal when that child exists.
        var area                                = portal.transform.Find ("sprite");
        if (area != null) {
            var myobj                           = area.GetComponent<MyObject> ();
            myobj.onClickCB                     = onClickPortal;
        }
    }

    // ==========================
    void onClickTent (MyObject myobj) {
        // The player halts and idles on every tent click, even one that the checks below then
        // reject.
        player.stop ();
        player.idle ();

        if (!isAbleToClickObject ()) {
            return;
        }

        // The tent needs player level 30, then a stored user id, then a chosen leader, before the
        // hero list opens.
        if (player.dataobj.level < 30) {
            string s                            = MyUtils.getString ("S_ALERT_ARENA_FUNCTION_REQ_LEVEL", new object[]{30});
            alert (s);
            SoundManager.playError ();
            return;
        }

        var uid                                 = UserPref.getUserId ();
        if (uid != null) {
            // check leader
            var leader                          = GameData.instance.getLeaderMonster ();
            if (leader != null) {
                showHeroList ();
            } else {
                // alert user to choose leader first
                string chooseLeader             = MyUtils.getString ("S_CHALLENGE_LEADER");
                string s                        = MyUtils.getString ("S_ALERT_SOMETHING_IS_NOT_SET", new object[]{chooseLeader});
                alert (s);
                SoundManager.playError ();
            }
        } else {
            alertReqLogin ();
        }
    }

    void onClickRegister (MyObject myobj) {
        // Opens the companion list unless a popup or GUI click blocks it.
        if (!isAbleToClickObject ()) {
            return;
        }

        // show companion list
        showCompanionListDlg ();
    }

    void onClickPortal (MyObject myobj) {
        if (!isAbleToClickObject ()) {
            return;
        }

        // A portal click only plays the jump sound.
        SoundManager.playJump ();
    }

    // callbacks
    public void doChooseLeader () {
        // Opens the monster list in leader-choosing mode.
        SoundManager.playClickButton ();
        showMonsterListDlg ();
    }

    public void doShowFriends () {
        SoundManager.playClickButton ();
        showFriendListDlg ();
    }

    public void doClickToken () {
        SoundManager.playClickButton ();

        // Same level-30 gate as the tent, checked before the summon dialog opens.
        if (player.dataobj.level < 30) {
            string s                            = MyUtils.getString ("S_ALERT_ARENA_FUNCTION_REQ_LEVEL", new object[]{30});
            alert (s);
            SoundManager.playError ();
            return;
        }

        showHeroSummonDlg ();
    }

    public void didChooseLeader (Monster m) {
        // The leader changes on the server first; leaderGuid and the leader image change only
        // after a successful response.
        var uid                                 = UserPref.getUserId ();
        var token                               = UserPref.getToken ();

        // With a missing id, token or monster, nothing is sent and only a warning is logged.
        if (uid != null && token != null && m != null) {
            // show loading animation
            showLoadingAnim (1, true);
            showMask ();
            Singleton<ConnManager>.Instance.updateMonsterData (uid, token, m, (result, respCode, data) => {
                // hide loading animation
                hideLoadingAnim ();
                hideMask ();
                if (result) {
                    GameData.instance.leaderGuid    = m.guid;
                    updateLeaderImage ();

                    SoundManager.play ("okay");
                } else {
                    alert ("S_ALERT_CONNECTION_ERROR");
                    SoundManager.playError ();
                }
            });
        } else {
            logWarning ("parameters are wrong!");
        }
    }

    public void didCreateChallenge (Monster.Type heroType, int level) {
        // Spawns the new challenge's hero with a fade, then re-checks the token count for the
        // token button.
        generateHero (heroType, level, true);

        updateTokenButton ();
    }

    // for ChallengeScene only
    void processHeroNextAction (MonsterSprite ms) {
        // 70 percent of the time the hero walks to a random point in heroSpawnArea; otherwise it
        // attacks in place.
        if (MyUtils.chance (GENERATE_MONSTER_CHANCE_MAX)) {
            Vector2 targetPos                   = MyUtils.getRandomPosWithin (heroSpawnArea);
            ms.moveTo (targetPos);
        } else {
            ms.attack ();
        }
    }

    // ==============
    public void updateStamina (bool bAnimate = true) {
        // Reads stamina from GameData; Start calls GameData.checkStamina before the first call.
        int st                                      = GameData.instance.stamina;

        // {0} is the stamina value and {1} the color; stamina 12 on a non-PC resolution is shown
        // inside a color tag with STAMINA_VALUE_COLOR around "12".
        string origin                               = MyUtils.getString ("S_STAMINA") + ": <color='{1}'>{0}</color>";
        string color                                = STAMINA_VALUE_COLOR;
        if (GameManager.isResolutionForPC ()) {
            color                                   = STAMINA_VALUE_COLOR_PC;
        }
        string txt                                  = String.Format (origin, st, color);
        MyUtils.changeText (lblStamina, txt);

        if (bAnimate) {
            MyUtils.animateText (lblStamina);
        }
        lblStamina.SetActive (true);

        // The panel is widened to the label's measured width plus 20, so a 140-wide label gives a
        // 160-wide panel.
        var w                                       = MyUtils.getActualWidth (lblStamina);
        var panel                                   = lblStamina.transform.parent;
        w                                           += 20;
        panel.SetWidth (w);

        if (GameManager.isPlatformSteam ()) {
        }
    }

    public void updateLeaderImage () {
        // Old images are removed first so repeated calls leave at most one leader image.
        MyUtils.removeAllChildren (leaderImgPanel);

        // With no leader the panel stays empty; otherwise a 130-size image is centered in it.
        Monster leader                              = GameData.instance.getLeaderMonster ();
        if (leader != null) {
            var wh                                  = 130;
            GameObject img                          = leader.createImageObj (wh);
            img.transform.SetParent (leaderImgPanel.transform);
            img.transform.localPosition             = Vector2.zero;
            img.transform.localScale                = Vector2.one;
        }
    }

    public void showHeroSummonDlg () {
        // The dialog show helpers just open their dialog; the hero info and reward ones pass the
        // challenge along.
        heroSummonDlg.show (MyDialog.AnimationMode.Slide);
    }

    public void showHeroList () {
        heroListDlg.show (MyDialog.AnimationMode.Slide);
    }

    public void showHeroInfo (Challenge c) {
        heroInfoDlg.show (c);
    }

    public void showCompanionListDlg () {
        // Opens the companion list, passing 4.
        companionListDlg.show (4);
    }

    public void showMonsterListDlg () {
        monsterListDlg.setFunction (MonsterListDialog.Function.ChooseLeader);
        monsterListDlg.show (MyDialog.AnimationMode.Slide);
    }

    public void showFriendListDlg () {
        friendListDlg.show (MyDialog.AnimationMode.Slide);
    }

    public void showPendingFriendRequestDlg () {
        pendingFriendRequestDlg.show (MyDialog.AnimationMode.Slide);
    }

    public void showGainRewardDlg (Challenge c) {
        // Masks the hero list under the reward dialog; dialogWillHide lifts this mask when rewards
        // close.
        rewardDlg.show (c);

        heroListDlg.showMask ();
    }

    public void processRemoveFriend () {
        // Passes the friend removal on to the friend list dialog.
        friendListDlg.processRemoveFriend ();
    }

    public void didPickCompanions (List<Monster> list) {
        // Applies the picked companions as the team; the sound plays even when the team has not
        // changed.
        showMonsters (list);
        SoundManager.play ("flee");
    }

    void sweepMonsters () {
        // Each old sprite walks horizontally to the left spawn x at its own height; the list is
        // cleared at once, so these sprites no longer get pause or tick handling.
        var currPos                                 = leftSpawnArea.transform.position;
        foreach (var m in monsters) {
            currPos.y                               = m.transform.position.y;
            m.setWalkSpeed (MONSTER_WALK_SPEED);
            m.moveTo (currPos);
            m.assignDestinationPosition (currPos);
        }
        // The new row is not built here; it appears when removeMonster next finds the list empty.
        monsters.Clear ();
    }

    void showMonsters (List<Monster> list = null) {
        // With no list given, the team comes from GameData's selected team.
        if (list == null) {
            // get team monster from the storage
            int tIndex                              = GameData.instance.selectedTeamIndex;
            list                                    = GameData.instance.getTeamMonsterList (tIndex);
        }
        // A change is a different count, or a current sprite whose data is not in the new list;
        // rows A,B and list B,A count as unchanged, while list A,C counts as changed.
        var hasChanged                              = false;
        if (list != null) {
            if (list.Count != monsters.Count) {
                hasChanged                          = true;
            } else {
                foreach (var m in monsters) {
                    if (!list.Contains (m.dataobj)) {
                        hasChanged                  = true;
                        break;
                    }
                }
            }
        }

        // Existing sprites are swept out first and the new row waits for them; with none on
        // screen, the row is generated at once.
        if (hasChanged) {
            dataList                                = list;

            if (monsters.Count > 0) {
                sweepMonsters ();
            } else {
                generateAllMonsters ();
            }
        }
    }

    void generateAllMonsters () {
        // Sprite i starts at the left spawn x plus i minus 4, at the display row's height, and
        // heads to the display x plus i.
        if (dataList != null) {
            var displayPos                          = monsterDisplayArea.transform.position;
            var index                               = 0;

            foreach (var d in dataList) {
                var ms                              = generateMonster (d);
                // Example: left spawn x -11 and display x -9.4 send sprite 0 from -15 to -9.4 and
                // sprite 2 from -13 to -7.4.
                float space                         = index * 1f;

                var spawnPos                        = leftSpawnArea.transform.position;
                spawnPos.x                          += space - 4;
                spawnPos.y                          = displayPos.y;
                ms.setFootPos (spawnPos);

                displayPos.x                        = monsterDisplayArea.transform.position.x + space;

                ms.setWalkSpeed (MONSTER_WALK_SPEED);
                // The destination is assigned, not moved to directly as in sweepMonsters.
                ms.assignDestinationPosition (displayPos);

                index                               += 1;
            }
        } else {
            logWarning ("tmpComingMonsterList is null!");
        }
    }

    // =================
    void loadFriends () {
        // Friend data is cached in TempData for 300 seconds: 200 seconds since the last load skips
        // the request, and 301 reloads.
        var lastT                                   = TempData.instance.lastLoadFriendsTime;
        var sec                                     = MyUtils.getElapsedSeconds (lastT);

        // Start's add-friend check reads whatever lists TempData held before this request answers.
        if (TempData.instance.friendList == null || sec > 300) {
            var uid                                 = UserPref.getUserId ();
            Singleton<ConnManager>.Instance.getFriends (uid, (result, respCode, data) => {
                // A successful object response replaces the friend, pending and invitation lists
                // and stamps the load time; a failed one leaves the cached data as it was.
                if (result && data != null && data.IsObject) {
                    TempData.instance.friendList    = new List<Friend> ();
                    TempData.instance.lastLoadFriendsTime = MyUtils.getNowDate ();

                    var friendListData              = data["friends"];

                    var jsonList                    = friendListData.AsArray;
                    foreach (var jd in jsonList) {
                        var dic                     = jd.AsObject;
                        var friendUid               = dic["uid"].AsString;

                        var monsterData             = dic["monster_data"];
                        var friendMonster           = Monster.getInstanceByJsonData (monsterData);

                        var friend                  = Friend.getInstance (friendUid, friendMonster);
                        TempData.instance.friendList.Add (friend);
                    }

                    // Pending uids refresh the badge right after they are stored.
                    var pendingUidJsonList          = data["pending_uids"].AsArray;
                    TempData.instance.pendingFriendUidList = new List<string> ();
                    foreach (var jd in pendingUidJsonList) {
                        var friendUid               = jd.AsString;

                        TempData.instance.pendingFriendUidList.Add (friendUid);
                    }
                    updatePendingNum ();

                    // Invitations are the uids this player already asked; Start uses them to avoid
                    // offering those friends again.
                    var invitationUidList           = data["invitations"].AsArray;
                    TempData.instance.invitationUidList = new List<string> ();
                    foreach (var jd in invitationUidList) {
                        TempData.instance.invitationUidList.Add (jd.AsString);
                    }
                }
            });
        }
    }

    void loadHeros () {
        // Sends the keys of joined challenges and spawns a faded-in hero for each returned
        // challenge that has not ended.
        var pKeyList                                = GameData.instance.getJoinedChallengePkeyList ();
        Singleton<ConnManager>.Instance.loadHeroChallengeList (pKeyList, (result, respCode, data) => {
            if (data != null && data.IsArray) {
                var jsonList                        = data.AsArray;
                foreach (var jd in jsonList) {
                    var challenge                   = Challenge.getInstance (jd);

                    if (!challenge.isEnd ()) {
                        generateHero (challenge.heroType, challenge.level, true);
                    }
                }
            }
        });
    }

    // ----------------------------------------
    public void doTest () {
        // Saves game data and shows the saving mask on the current scene.
        MyUtils.log (">>> do test 1...");

        GameData.save ();

        Singleton<GameManager>.Instance.getCurrScene ().showSavingMask (true);
    }

    protected override void testing () {
        base.testing ();

        // When temporary challenge data exists, records a made-up result for it on the server and
        // joins it locally; friendHelpDic is cleared in any case.
        if (TempData.instance.tmpChallengeData != null) {
            var challenge                           = TempData.instance.tmpChallengeData;
            var uid                                 = UserPref.getUserId ();
            var token                               = UserPref.getToken ();

            // Gold 2000 to 10000, experience 0 to 300, and one reward monster of level 80 to 99.
            var gold                                = MyUtils.randomIntWithin (2000, 10000);
            var exp                                 = MyUtils.randomIntWithin (0, 300);
            var rewardList                          = new List<Monster> ();

            var rand1                               = MyUtils.randomIntWithin (80, 99);
            var monster1                            = Monster.getInstance (Monster.Type.Unknown, rand1);
            rewardList.Add (monster1);

            Singleton<ConnManager>.Instance.createChallengeRecord (uid, token, challenge.pkey, gold, exp, rewardList);

            GameData.instance.addJoinedChallenge (challenge.pkey, challenge);
        }

        GameData.instance.friendHelpDic.Clear ();
    }

    void testing2 () {
        // Creates a hero challenge on the server for a random human hero type.
        var uid                                     = UserPref.getUserId ();
        var token                                   = UserPref.getToken ();

        var heroType                                = Monster.getRandomHumanHeroType ();

        // Hero level is drawn between 30 and 300.
        var level                                   = MyUtils.randomIntWithin (30, 300);
        var m                                       = Monster.getInstance (heroType, level, false);

        Singleton<ConnManager>.Instance.createHeroChallenge (uid, token, m);
    }

    void testing3 () {
        var uid                                     = UserPref.getUserId ();
        var token                                   = UserPref.getToken ();

        // Sends three friend requests to fixed uids, with no callback for any response.
        var targetUid                               = "testplayer1";

        Singleton<ConnManager>.Instance.addFriend (uid, token, targetUid);

        targetUid                                   = "00000";

        Singleton<ConnManager>.Instance.addFriend (uid, token, targetUid);

        targetUid                                   = "testplayer2";

        Singleton<ConnManager>.Instance.addFriend (uid, token, targetUid);
    }
}
