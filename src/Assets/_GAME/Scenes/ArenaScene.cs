/*
 * Runs the arena scene. It loads the player's registered party from the server through ConnManager
 * and lets the player register a party by choosing a rule and companions. It then fetches
 * opponents and plays the chosen fight locally between two lists of MonsterSprite. Each server
 * call shows a loading animation and a mask, and hides both in its callback before acting on the
 * result. The party and the opponent list live in TempData.instance, where the dialogs can reach
 * them. bFighting gates the buttons, Back and the timer. A fight ends when one side has no real
 * monster alive, and the result goes back to the server with the battle time.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// The arena: the player registers a party on the game's server under a rule, picks one of the opponents
/// the server offers, and the two parties fight here; the result goes back to the server.
/// </summary>
public class ArenaScene : MyScene {
    /// <summary>
    /// Seconds per step of getDamageFactor.
    /// </summary>
    const float DAMAGE_FACTOR_INTERVAL                          = 60f;  // the damage grows each minute of a battle

    public GameObject leftTeamArea;
    public GameObject rightTeamArea;
    public GameObject btnBack;
    public GameObject btnFight;
    public GameObject btnRanking;
    public GameObject btnReward;
    public GameObject btnGiveup;
    public GameObject lblPartyInfo;
    public GameObject lblBattleTime;
    public GameObject monsterInfoPanel;

    public ArenaRuleDialog ruleDlg;
    public ArenaOpponentDialog opponentDlg;
    public ArenaRankingDialog rankingDlg;
    public ArenaRewardDialog rewardDlg;
    public CompanionListDialog companionListDlg;

    public MagicSystem magicSystem;

    /// <summary>
    /// Both lists also hold illusions and summons, which isAnyAlive and showMonsterInfoPanel skip.
    /// </summary>
    List<MonsterSprite> monsters                                = new List<MonsterSprite>();   // the player's party
    List<MonsterSprite> enemies                                 = new List<MonsterSprite>();

    /// <summary>
    /// Kept from didSelectRule until didChooseTeammate builds the party.
    /// </summary>
    ArenaChallenge.Rule selectedRule;
    /// <summary>
    /// The opponent of the current fight, sent along with the result in endBattle.
    /// </summary>
    ArenaChallenge opponentData;
    bool bFighting;
    /// <summary>
    /// Seconds of the current fight, counted only while the game is not paused.
    /// </summary>
    float battleTime;

    // -----------------------------------------------
    public static ArenaScene instance                           = null;

    // -----------------------------------------------
    protected override void Awake () {
        base.Awake ();

        // A second ArenaScene destroys its own GameObject and leaves the first one as instance.
        if (instance == null) {
            instance = this;
        } else if (instance != this) {
            Destroy (this.gameObject);
        }

        setupDialog (ruleDlg);
        setupDialog (opponentDlg);
        setupDialog (rankingDlg);
        setupDialog (rewardDlg);
        setupDialog (companionListDlg);

        // The info panel stays hidden until showMonsterInfoPanel is called.
        monsterInfoPanel.SetActive (false);
    }

    protected override void Start () {
        base.Start ();

        showPlayerInfo (true);
        SoundManager.playBGM ("BGM_arena");
        updateButtons ();

        // Without a login, the alert's callback returns to GameScene and loadArenaData is not
        // called.
        if (!isLoggedIn ()) {
            alert ("S_ALERT_REQ_LOGIN", () => {
                doBack ();
            });
            SoundManager.playError ();
            return;
        }

        loadArenaData ();
    }

    protected override void Update () {
        base.Update ();

        if (bFighting && !bPaused) {
            // The label is rewritten only when the whole-second count changes, not every frame.
            int before                                  = (int)battleTime;
            battleTime                                  += Time.deltaTime;
            if ((int)battleTime != before) {
                MyUtils.changeText (lblBattleTime, MyUtils.getString ("S_BATTLE_TIME") + ": " + (int)battleTime);
            }
        }
    }

    protected override bool isShouldCountGameElaspedSeconds () {
        return true;
    }

    bool isLoggedIn () {
        // Both the user id and the token must be non-empty.
        return !string.IsNullOrEmpty (UserPref.getUserId ()) && !string.IsNullOrEmpty (UserPref.getToken ());
    }

    // the server keeps the player's registered party -------------------------------
    void loadArenaData () {
        showLoadingAnim (1, true);
        showMask ();
        Singleton<ConnManager>.Instance.loadArenaChallenge (UserPref.getUserId (), UserPref.getToken (), 0, (result, respCode, data) => {
            hideLoadingAnim ();
            hideMask ();
            // A failed request, or a reply that is not a non-empty object, counts as having no
            // party.
            if (result && data != null && data.IsObject && data.Count > 0) {
                ArenaChallenge challenge                = new ArenaChallenge ();
                challenge.parseJSON (data);
                TempData.instance.arenaData             = challenge;
            } else {
                TempData.instance.arenaData             = null;
            }
            updateButtons ();

            // With no party, the rule dialog opens to start registration.
            if (TempData.instance.arenaData == null) {
                // no party yet: choose a rule first
                ruleDlg.show (MyDialog.AnimationMode.Slide, true);
            }
        });
    }

    void updateButtons () {
        bool bHasParty                                  = TempData.instance.arenaData != null;
        // Fight and Give up need a party and no fight running. During a fight, Ranking and Reward
        // are hidden and the battle timer is shown instead.
        btnFight.SetActive (bHasParty && !bFighting);
        btnGiveup.SetActive (bHasParty && !bFighting);
        btnRanking.SetActive (!bFighting);
        btnReward.SetActive (!bFighting);
        lblBattleTime.SetActive (bFighting);

        string txt                                      = string.Empty;
        if (bHasParty) {
            ArenaChallenge data                         = TempData.instance.arenaData;
            // The text is the rule name with the category in brackets, followed by one "name Lv
            // level" line per monster.
            txt                                         = ArenaChallenge.getRuleName (data.rule) + " (" + data.category + ")";
            foreach (Monster m in data.monsters) {
                txt                                     += "\n" + m.name + " Lv " + m.level;
            }
        }
        MyUtils.changeText (lblPartyInfo, txt);
    }

    int getTeamSize (ArenaChallenge.Category category) {
        // v88 teams have eight members; every other category has four.
        return (category == ArenaChallenge.Category.v88) ? 8 : 4;
    }

    // ArenaRuleDialog: the rule of the party to register
    public void didSelectRule (ArenaChallenge.Rule rule) {
        selectedRule                                    = rule;
        ruleDlg.hide (MyDialog.AnimationMode.Unknown, true);
        // The companion picker is asked for the v44 size, which is 4.
        companionListDlg.show (getTeamSize (ArenaChallenge.Category.v44));
    }

    // CompanionListDialog: the party is chosen, register it
    public void didChooseTeammate (List<Monster> list) {
        ArenaChallenge challenge                        = new ArenaChallenge ();
        challenge.rule                                  = selectedRule;
        // More than four chosen monsters make the party v88; four or fewer make it v44.
        challenge.category                              = (list.Count > 4) ? ArenaChallenge.Category.v88 : ArenaChallenge.Category.v44;
        challenge.monsters                              = list;

        showLoadingAnim (1, true);
        showMask ();
        Singleton<ConnManager>.Instance.registerArenaParty (UserPref.getUserId (), UserPref.getToken (), challenge, (result, respCode, data) => {
            hideLoadingAnim ();
            hideMask ();
            if (result) {
                SoundManager.play ("lets_go");
                // Reloading puts the server's copy of the party into TempData and refreshes the
                // buttons.
                loadArenaData ();
            } else {
                alert (MyUtils.getString ("S_ALERT_ARENA_SEND_REQUEST_FAILED", new object[] { respCode }));
                SoundManager.playError ();
            }
        });
    }

    // ArenaOpponentDialog: the registered party is given up
    public void abandonArenaData () {
        // Clears local state only; this method makes no server call.
        TempData.instance.arenaData                     = null;
        TempData.instance.arenaOpponentList             = null;
        clearField ();
        updateButtons ();
        ruleDlg.show (MyDialog.AnimationMode.Slide, true);
    }

    // buttons ------------------------------------------------------------------------
    public void doFight () {
        ArenaChallenge data                             = TempData.instance.arenaData;
        if (data == null || bFighting) {
            SoundManager.playError ();
            return;
        }
        showLoadingAnim (1, true);
        showMask ();
        Singleton<ConnManager>.Instance.loadArenaOpponents (UserPref.getUserId (), UserPref.getToken (), data, (result, respCode, jdata) => {
            hideLoadingAnim ();
            hideMask ();
            if (result) {
                List<ArenaChallenge> list               = new List<ArenaChallenge> ();
                // A reply that is not an array gives an empty opponent list, which is still stored
                // and shown.
                if (jdata != null && jdata.IsArray) {
                    foreach (JsonData jd in jdata.AsArray) {
                        ArenaChallenge c                = new ArenaChallenge ();
                        c.parseJSON (jd);
                        list.Add (c);
                    }
                }
                TempData.instance.arenaOpponentList     = list;
                opponentDlg.show (list, data.category);
            } else {
                alert (MyUtils.getString ("S_ALERT_ARENA_SEND_REQUEST_FAILED", new object[] { respCode }));
                SoundManager.playError ();
            }
        });
    }

    public void doGiveup () {
        if (TempData.instance.arenaData != null && !bFighting) {
            // Ignored without a party or during a fight; otherwise the opponent dialog handles
            // giving up.
            opponentDlg.doGiveup ();
        }
    }

    public void doShowRanking () {
        rankingDlg.show (MyDialog.AnimationMode.Slide, true);
    }

    public void doShowReward () {
        rewardDlg.show (MyDialog.AnimationMode.Slide, true);
    }

    public void doShowRule () {
        if (!bFighting) {
            ruleDlg.show (MyDialog.AnimationMode.Slide, true);
        }
    }

    public override void doBack () {
        // Leaving is refused during a fight, with a growl and an error sound.
        if (bFighting) {
            growl ("S_GROWL_DISABLE_UI_TEMPORARILY");
            SoundManager.playError ();
            return;
        }
        // bLeaving keeps repeated Back presses from changing the scene more than once.
        if (!bLeaving) {
            bLeaving                                    = true;
            SoundManager.play ("beep");
            Singleton<GameManager>.Instance.changeScene ("GameScene", true);
        }
    }

    public override List<MyDialog> getCurrVisibleDialogs () {
        List<MyDialog> dialogs                          = base.getCurrVisibleDialogs ();
        // Adds this scene's own dialogs to the base list when they are visible; null entries are
        // skipped.
        foreach (MyDialog dlg in new MyDialog[] { ruleDlg, opponentDlg, rankingDlg, rewardDlg, companionListDlg }) {
            if (dlg != null && dlg.isVisible ()) {
                dialogs.Add (dlg);
            }
        }
        return dialogs;
    }

    // the battle ---------------------------------------------------------------------
    // ArenaOpponentDialog: the opponent is chosen, the server opens the fight
    public void didChooseOpponent (ArenaChallenge aData) {
        // Both the player's party and the chosen opponent are sent to the server, and the local
        // battle starts only if the request succeeds.
        ArenaChallenge data                             = TempData.instance.arenaData;
        showLoadingAnim (1, true);
        showMask ();
        Singleton<ConnManager>.Instance.beginArenaFight (UserPref.getUserId (), UserPref.getToken (), data, aData, (result, respCode, jdata) => {
            hideLoadingAnim ();
            hideMask ();
            if (result) {
                startBattle (aData);
            } else {
                alert (MyUtils.getString ("S_ALERT_ARENA_SEND_REQUEST_FAILED", new object[] { respCode }));
                SoundManager.playError ();
            }
        });
    }

    void startBattle (ArenaChallenge aData) {
        // Removes any sprites left from a previous fight first.
        clearField ();
        opponentData                                    = aData;
        foreach (Monster m in TempData.instance.arenaData.monsters) {
            // The player's party goes on the left and the opponents on the right, each at a random
            // spot within its area.
            createMonsterSprite (m.copy (), false, MyUtils.getRandomPosWithin (leftTeamArea));
        }
        foreach (Monster m in aData.monsters) {
            createMonsterSprite (m.copy (), true, MyUtils.getRandomPosWithin (rightTeamArea));
        }

        // The timer is reset and bFighting is set before updateButtons, so the buttons switch to
        // fight mode.
        battleTime                                      = 0;
        bFighting                                       = true;
        updateButtons ();
        SoundManager.play ("lets_go");

        // Activation happens only after both sides have been created.
        foreach (MonsterSprite ms in allSprites ()) {
            ms.activate ();
        }
    }

    MonsterSprite createMonsterSprite (Monster m, bool bEnemy, Vector2 pos) {
        GameObject prefab                               = MyUtils.getPrefab ("Monster");
        GameObject obj                                  = (GameObject)Instantiate (prefab, Vector3.zero, Quaternion.identity);
        obj.transform.SetParent (monsterLayer);
        obj.name                                        = m.type.ToString ();

        MonsterSprite ms                                = obj.GetComponent<MonsterSprite> ();
        ms.bEnemy                                       = bEnemy;
        ms.initWithData (m);
        ms.setScene (this);
        // These callbacks connect the sprite to this scene's lists and to its death and removal
        // handling.
        ms.getMonstersCB                                = getMonsters;
        ms.getEnemiesCB                                 = getEnemies;
        ms.onDeadCB                                     = onMonsterDead;
        ms.onRemoveCB                                   = removeMonster;
        ms.setFootPos (pos);
        ms.changeDirection (bEnemy);
        ms.initSortingOrder ();

        // The side decides which list the sprite joins.
        if (bEnemy) {
            enemies.Add (ms);
        } else {
            monsters.Add (ms);
        }
        return ms;
    }

    public List<MonsterSprite> getMonsters () {
        return monsters;
    }

    public List<MonsterSprite> getEnemies () {
        return enemies;
    }

    List<MonsterSprite> allSprites () {
        // A new list combining both sides, so callers can loop over it while monsters and enemies
        // change.
        List<MonsterSprite> list                        = new List<MonsterSprite> (monsters);
        list.AddRange (enemies);
        return list;
    }

    // long battles hit harder
    public int getDamageFactor () {
        // The factor rises in integer steps: 0-59 seconds gives 1, 60-119 gives 2, and 125 gives
        // 3.
        return 1 + (int)(battleTime / DAMAGE_FACTOR_INTERVAL);
    }

    // illusions of the caster follow him with part of his hp
    public List<MonsterSprite> createIllusions (MonsterSprite caster, int count, float hpFactor, int duration) {
        List<MonsterSprite> list                        = new List<MonsterSprite> ();
        for (int i = 0; i < count; i++) {
            Monster data                                = caster.dataobj.copy ();
            // An hpFactor of 0.3 on a maxHp of 500 gives 150; the result is never below 1.
            data.maxHp                                  = Mathf.Max (1, Mathf.RoundToInt (data.maxHp * hpFactor));
            data.hp                                     = data.maxHp;
            // Each illusion is placed up to one unit away from the caster in each direction.
            Vector2 pos                                 = (Vector2)caster.transform.position + new Vector2 (MyUtils.randomWithin (-1f, 1f), MyUtils.randomWithin (-1f, 1f));
            MonsterSprite ms                            = createMonsterSprite (data, caster.bEnemy, pos);
            // bFake keeps illusions out of isAnyAlive and out of the info panel.
            ms.bFake                                    = true;
            ms.boss                                     = caster;
            ms.activate ();
            // After duration, the illusion is removed unless it is already gone or no longer
            // valid.
            MyUtils.delayProcess (duration, () => {
                if (ms != null && ms.isValid) {
                    removeMonster (ms);
                }
            });
            list.Add (ms);
        }
        return list;
    }

    // a tap on a monster shows how its party is doing
    public void showMonsterInfoPanel (bool bEnemy) {
        string txt                                      = string.Empty;
        foreach (MonsterSprite ms in (bEnemy ? enemies : monsters)) {
            // Illusions and summoned monsters are left out of the list.
            if (ms.bFake || ms.bSummoned) continue;
            Monster m                                   = ms.dataobj;
            txt                                         += m.name + " Lv " + m.level + "  HP " + m.hp + "/" + m.maxHp + "\n";
        }
        MyUtils.changeText (monsterInfoPanel.transform.Find ("Text"), txt);
        monsterInfoPanel.SetActive (true);
    }

    void onMonsterDead (MonsterSprite ms) {
        // Deaths after the fight has ended are ignored, so endBattle runs once per fight.
        if (!bFighting) return;
        // Enemies are checked first, so if both sides fall together the fight counts as a victory.
        if (!isAnyAlive (enemies)) {
            endBattle (true);
        } else if (!isAnyAlive (monsters)) {
            endBattle (false);
        }
    }

    bool isAnyAlive (List<MonsterSprite> list) {
        foreach (MonsterSprite ms in list) {
            // Only real monsters count; illusions and summons don't keep a side in the fight.
            if (!ms.bFake && !ms.bSummoned && ms.isAlive (false)) {
                return true;
            }
        }
        return false;
    }

    void removeMonster (MonsterSprite ms) {
        // The sprite is removed from both lists, since only one of them holds it.
        monsters.Remove (ms);
        enemies.Remove (ms);
        Destroy (ms.gameObject);
    }

    // the result is recorded on the server, which ranks and rewards
    void endBattle (bool bVictory) {
        // Cleared first so that onMonsterDead ignores further deaths and Update stops the timer.
        bFighting                                       = false;
        foreach (MonsterSprite ms in allSprites ()) {
            ms.stop ();
            ms.deactivate ();
        }
        SoundManager.play (bVictory ? "victory" : "lose");

        // The whole seconds of the fight go to the server together with both parties.
        Singleton<ConnManager>.Instance.createArenaRecord (UserPref.getUserId (), UserPref.getToken (), bVictory, (int)battleTime,
                                                           TempData.instance.arenaData, opponentData, (result, respCode, data) => {
            string key                                  = bVictory ? "S_ALERT_ARENA_VICTORY" : "S_ALERT_ARENA_DEFEAT";
            if (!result) {
                // A failed upload shows the failure message instead of the victory or defeat
                // message.
                key                                     = "S_ALERT_ARENA_SEND_REQUEST_FAILED";
            }
            // The field is cleared only after the player closes the alert, so the final positions
            // stay visible until then.
            alert (MyUtils.getString (key, new object[] { respCode }), () => {
                clearField ();
                updateButtons ();
            });
        });
    }

    void clearField () {
        foreach (MonsterSprite ms in allSprites ()) {
            Destroy (ms.gameObject);
        }
        // The lists are emptied after their sprites are destroyed.
        monsters.Clear ();
        enemies.Clear ();
        monsterInfoPanel.SetActive (false);
    }

    public void didFinishTutorial () {
        // Turns off the tutorial flag inherited from MyScene.
        bTutorialEnabled                                = false;
    }
}
