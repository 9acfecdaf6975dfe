/*
 * Lets the player pick a team of up to maxCount monsters on top of the monster list dialog,
 * keeping the picks in tmpSelectedList as blocks are selected. Every selection change goes through
 * the overridden selectMonsterBlock and unselectMonsterBlock, so the list stays in step with the
 * block state. After each change the total force, the cost and the remaining-slot title are
 * computed again. When the list data finishes showing, blocks are selected again after a sort, or,
 * in MapScene and ChallengeScene, the saved team is loaded from GameData. doOkay hands a copy of
 * the picks to whichever scene is active, and hide() clears the pending picks and totals.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class CompanionListDialog : MonsterListDialog
{
    public GameObject lblTeam;
    public GameObject[] teamButtons;
    public GameObject lblCostField;
    public GameObject lblCostValue;
    public GameObject lblForceField;
    public GameObject lblForceValue;
    public GameObject btnOkay;

    /// <summary>
    /// Only MapScene and GameScene compute this; in other scenes it keeps its last value until
    /// hide() resets it.
    /// </summary>
    private int totalCost;
    private int totalForce;
    /// <summary>
    /// Team most recently applied by selectTeam; doOkay writes it back to GameData.
    /// </summary>
    private int selectedTeamIdx;
    private int maxCount;

    /// <summary>
    /// selectedList is replaced only when doOkay confirms, so closing without confirming leaves the
    /// previous team in place.
    /// </summary>
    private List<Monster> selectedList = new List<Monster>();
    private List<Monster> tmpSelectedList = new List<Monster>();

    protected override void Awake()
    {
        base.Awake();
    }

    public bool show(int aMaxCount=4)
    {
        maxCount = aMaxCount;
        func = Function.PickTeammate;
        if (base.show(AnimationMode.Slide, true))
        {
            // The tip is shown only on its first three counts; Steam uses a separate key with a
            // _PC suffix.
            string noteKey = "S_GROWL_LONG_PRESS_VIEW_MONSTER_INFO";
            if (GameManager.isPlatformSteam())
            {
                noteKey += "_PC";
            }
            int tryC = GameData.instance.increaseTipCount(noteKey);
            if (tryC <= 3)
            {
                scene.growl(noteKey);
            }

            // Until didFinishShowData selects blocks again, the title counts the last confirmed
            // team.
            updateTitle(selectedList.Count);

            if (lblTeam != null)
            {
                MyUtils.changeText(lblTeam, MyUtils.getString("S_TEAM") + ":");
                int tidx = GameData.instance.selectedTeamIndex;
                // Valid team indexes are 1 to 6, 1-based to match highlightTeamButton; anything
                // else is reset to 1 and saved.
                if (tidx < 1 || tidx > 6) {
                    tidx = GameData.instance.selectedTeamIndex = 1;
                }
            }
            if (lblForceField != null && lblForceValue != null)
            {
                string l_force = MyUtils.getString("S_FORCE") + ":";
                MyUtils.changeText(lblForceField, l_force);
                float forceW = MyUtils.getActualWidth(lblForceField);
                // The value label is placed 10 units right of the field label's rendered width, so
                // labels of any length do not overlap.
                float newX = lblForceField.transform.localPosition.x + forceW + 10f;
                Vector3 pos = lblForceValue.transform.localPosition;
                pos.x = newX;
                lblForceValue.transform.localPosition = pos;
                MyUtils.changeText(lblForceValue, totalForce.ToString());
            }
            if (lblCostField != null && lblCostValue != null)
            {
                string l_cost = MyUtils.getString("S_COMMISSION") + ":";
                MyUtils.changeText(lblCostField, l_cost);
                float costW = MyUtils.getActualWidth(lblCostField);
                float newX = lblCostField.transform.localPosition.x + costW + 10f;
                Vector3 pos = lblCostValue.transform.localPosition;
                pos.x = newX;
                lblCostValue.transform.localPosition = pos;
                MyUtils.changeText(lblCostValue, totalCost.ToString());
            }
            return true;
        }
        return false;
    }
    public override bool hide(AnimationMode mode = AnimationMode.Unknown, bool bPlaySoundEffect = true)
    {
        // Clears the pending picks and totals so the next opening starts fresh; selectedList is
        // kept.
        tmpSelectedList.Clear();
        totalForce = 0;
        totalCost = 0;
        return base.hide(mode, bPlaySoundEffect);
    }

    public void doOkay()
    {
        SoundManager.play("beep");
        // Scenes are checked in this order and the first live instance wins.
        if (MapScene.instance != null)
        {
            if(scene.bTutorialEnabled)
            {
                // While the tutorial runs, an empty pick cannot be confirmed.
                if (tmpSelectedList.Count > 0)
                {
                    scene.showTutorial(114);
                }
                else
                {
                    scene.alert("S_ALERT_TUTORIAL_MUST_CHOOSE_COMPANION");
                    SoundManager.playError();
                    return;
                }
            }
            // A copy is handed over, so later edits to tmpSelectedList do not change the scene's
            // list.
            selectedList = new List<Monster>(tmpSelectedList);
            MapScene.instance.didPickCompanions(selectedList, totalCost);
            GameData.instance.selectedTeamIndex = selectedTeamIdx;   // save current selected team
            List<string> guids = new List<string>();
            foreach (Monster m in selectedList)
            {
                guids.Add(m.guid);
            }
            // The picked guids are saved under the current team index, for the next selectTeam to
            // load.
            GameData.instance.setTeamData(GameData.instance.selectedTeamIndex, guids);
            hide();
        }
        else if (ChallengeScene.instance != null)
        {
            selectedList = new List<Monster>(tmpSelectedList);
            ChallengeScene.instance.didPickCompanions(selectedList);
            GameData.instance.selectedTeamIndex = selectedTeamIdx;   // save current selected team
            List<string> guids = new List<string>();
            foreach (Monster m in selectedList)
            {
                guids.Add(m.guid);
            }
            GameData.instance.setTeamData(GameData.instance.selectedTeamIndex, guids);
            hide();
        }
        else if (ArenaScene.instance != null)
        {
            // The arena needs exactly maxCount teammates.
            if (tmpSelectedList.Count != maxCount)
            {
                scene.alert("S_ALERT_TEAMMATE_NOT_ENOUGH");
                SoundManager.playError();
            }
            else
            {
                selectedList = new List<Monster>(tmpSelectedList);
                ArenaScene.instance.didChooseTeammate(selectedList);
                hide();
            }
        }
        else if (GameScene.instance != null)
        {
            // The game scene needs at least one teammate.
            if (tmpSelectedList.Count == 0)
            {
                scene.alert("S_ALERT_TEAMMATE_ZERO");
                SoundManager.playError();
            }
            else
            {
                selectedList = new List<Monster>(tmpSelectedList);
                GameScene.instance.didChooseTeammate(selectedList);
                hide();
            }
        }
    }

    protected override void didFinishShowData()
    {
        // A sort rebuilds the blocks, so the pending picks are selected again on the new blocks;
        // the Contains check in selectMonsterBlock keeps the list free of duplicates.
        if (bSorting)
        {
            bSorting = false;
            foreach (Monster m in tmpSelectedList)
            {
                GameObject gobj = getBlockByData(m);
                if (gobj != null)
                {
                    selectMonsterBlock(gobj);
                }
                else
                {
                    logWarning("cannot find monster block!");
                }
            }
        }
        else if (MapScene.instance != null || ChallengeScene.instance != null)
        {
            // Otherwise the saved team is applied in map and challenge scenes.
            selectTeam(GameData.instance.selectedTeamIndex);
        }
    }

    private void calculateForce()
    {
        totalForce = GameManager.calculateMonstersForce(tmpSelectedList);

        if (lblForceValue != null)
        {
            MyUtils.changeText(lblForceValue, totalForce.ToString());
        }
    }
    private void calculateCost()
    {
        // 取得目前的車資
        if (MapScene.instance != null)
        {
            totalCost = MapScene.instance.calculateCompanionsCost(tmpSelectedList);
        }
        else if (GameScene.instance != null)
        {
            totalCost = GameScene.instance.calculateCompanionsCost(tmpSelectedList);
        }

        if (lblCostValue != null)
        {
            MyUtils.changeText(lblCostValue, totalCost.ToString());
        }
    }

    public override void didLeftClickMonsterBlock(Transform t)
    {
        GameObject block = t.gameObject;
        MonsterBlock mb = t.GetComponent<MonsterBlock>();

        // A travelling monster cannot be picked or unpicked.
        if (mb.dataobj.bTraveling)
        {
            log("the monster is travelling...");
            SoundManager.playError();
            return;
        }
        if (!mb.bSelected)
        {
            // Adds only while slots remain; when the team is full a growl explains why.
            if (tmpSelectedList.Count < maxCount)
            {
                selectMonsterBlock(block);
                SoundManager.play("beep");
                if (scene.bTutorialEnabled)
                {
                    scene.showTutorial(112);
                }

                Monster m = mb.dataobj;
                if (m != null && m.isLevelExceed())
                {
                    // The level-exceed tip is shown only on its first five counts.
                    int tryC = GameData.instance.increaseTipCount("S_GROWL_MONSTER_LEVEL_EXCEED");
                    if (tryC <= 5)
                    {
                        scene.growl("S_GROWL_MONSTER_LEVEL_EXCEED");
                    }
                }
            }
            else
            {
                string key = (MapScene.instance != null) ? "S_GROWL_COMPANIONS_FULL" : "S_GROWL_TEAMMATES_FULL";
                scene.growl(key);
                SoundManager.playError();
            }
        }
        else
        {
            unselectMonsterBlock(block);
            SoundManager.play("beep");
        }

        // Title, force and cost are refreshed after every click, including a refused one.
        updateTitle(tmpSelectedList.Count);
        calculateForce();
        calculateCost();
    }

    private void updateTitle(int count)
    {
        // Example: maxCount 4 with 1 picked gives a remain of 3, which is formatted into the
        // title.
        int remain = maxCount - count;

        string key = "S_TEAMMATE_LIST_DLG_TITLE";
        string title = MyUtils.getString(key, remain);

        MyUtils.changeText(lblTitle, title);
    }

    protected override bool selectMonsterBlock(GameObject gobj)
    {
        if (base.selectMonsterBlock(gobj))
        {
            MonsterBlock mb = gobj.GetComponent<MonsterBlock>();
            Monster m = mb.dataobj;
            // Guards against adding the same monster twice when blocks are selected again.
            if (!tmpSelectedList.Contains(m))
            {
                tmpSelectedList.Add(m);
            }
            return true;
        }
        return false;
    }

    protected override bool unselectMonsterBlock(GameObject gobj)
    {
        if (base.unselectMonsterBlock(gobj))
        {
            MonsterBlock mb = gobj.GetComponent<MonsterBlock>();
            Monster m = mb.dataobj;
            if (tmpSelectedList.Contains(m))
            {
                tmpSelectedList.Remove(m);
            }
            return true;
        }
        return false;
    }

    protected override void unselectAllMonsterBlocks()
    {
        base.unselectAllMonsterBlocks();
        // The title is not refreshed here; selectTeam does that after loading a team.
        tmpSelectedList.Clear();
        calculateForce();
        calculateCost();
    }

    public void doChooseTeam()
    {
        GameObject obj = MyUtils.getSelectedGUI();
        if (obj != null)
        {
            MyObject mobj = obj.GetComponent<MyObject>();
            if (mobj != null)
            {
                // The team index comes from the clicked button's MyObject.custValue.
                int teamIdx = mobj.custValue;
                selectTeam(teamIdx);
            }
        }
        SoundManager.playClickButton();
    }

    private void selectTeam(int teamIdx)
    {
        // Clears the current picks first, so the team's members replace them and are not added to
        // them.
        this.unselectAllMonsterBlocks();

        unhighlightAllTeamButtons();
        highlightTeamButton(teamIdx);

        List<Monster> monsters = GameData.instance.getTeamMonsterList(teamIdx);
        foreach (Monster m in monsters)
        {
            // Travelling members are skipped, so the loaded team can have fewer monsters than were
            // saved.
            if (!m.bTraveling)
            {
                GameObject block = getBlockByData(m);
                if (block != null)
                {
                    selectMonsterBlock(block);
                }
                else
                {
                    logWarning("cannot find monster block!");
                }
            }
        }
        selectedTeamIdx = teamIdx;
        calculateForce();
        calculateCost();
        updateTitle(tmpSelectedList.Count);
    }

    private void highlightTeamButton(int teamIdx)
    {
        // Team indexes are 1-based: team 3 maps to teamButtons[2]; an index outside the array only
        // logs a warning.
        int idx = teamIdx - 1;
        if (idx >= 0 && idx < teamButtons.Length)
        {
            GameObject btn = teamButtons[idx];
            if (btn != null)
            {
                GameObject btnImg = btn.transform.Find("Image").gameObject;
                GameObject btnText = btn.transform.Find("Text").gameObject;
                MyUtils.setColor(btnImg, new Color32(255, 237, 0, 200));
                MyUtils.setColor(btnText, new Color32(32, 32, 32, 255));
            }
            else
            {
                logWarning("button object is null!");
            }
        }
        else
        {
            logWarning("index exceeds boundary!");
        }
    }
    private void unhighlightAllTeamButtons()
    {
        // Resets every button to the dark translucent look before one is highlighted again.
        foreach (GameObject btn in teamButtons)
        {
            GameObject btnImg = btn.transform.Find("Image").gameObject;
            GameObject btnText = btn.transform.Find("Text").gameObject;
            MyUtils.setColor(btnImg, new Color32(0, 0, 0, 160));
            MyUtils.setColor(btnText, MyColor.textColor);
        }
    }
}
