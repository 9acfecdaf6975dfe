/*
 * Shows the rewards of a finished challenge one panel at a time and credits them to the player.
 * show calls handleResult, which finds the current user's damage, asks the challenge for the gem,
 * extra gem, gold and material amounts, adds them to GameData and creates one inactive panel for
 * each. showNextResult then reveals the panels in order, counting each number up before moving on
 * to the next. A click without dragging, or Escape, switches to fast mode, which reveals the rest
 * almost at once. The close button stays hidden and Escape cannot close the dialog until the last
 * panel is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class ChallengeRewardDialog : MyDialog {
    
    /// <summary>
    /// Pause after each panel's counting ends before the next panel appears.
    /// </summary>
    private const float SHOW_NEXT_RESULT_DELAY = 0.4f;
    /// <summary>
    /// How long a panel's number takes to count up from 0.
    /// </summary>
    private const float SHOW_RESULT_DURATION = 0.3f;
    
    private Challenge challenge;
    private List<GameObject> resultPanelList;
    /// <summary>
    /// Index of the next panel in resultPanelList to be revealed by showNextResult.
    /// </summary>
    private int index;

    /// <summary>
    /// Fast mode: panels appear 0.03 s apart with no counting. Set by a click or Escape, and reset
    /// on each show.
    /// </summary>
    public bool bFaster;
    private bool bScrolling;
    private float currPosY;

    /// <summary>
    /// True from show until the last panel has been revealed; isEscapable uses it to block Escape
    /// while panels are still coming in.
    /// </summary>
    private bool bUpdating;

    public ChallengeRewardDialog() {
    } // end ChallengeRewardDialog
    
    protected override void Awake() {
        base.Awake();

        resultPanelList = new List<GameObject>();

        templateBlock.SetActive(false);
    } // end Awake

    protected override void Update() {
        base.Update();

        // The y position when the press starts is saved so that the release can tell a drag from a
        // click.
        if (Input.GetButtonDown("Fire1")) {
            Transform transform = displayPanel.transform;
            currPosY = transform.localPosition.y;

            bScrolling = true;
        }

        if (Input.GetButtonUp("Fire1")) {
            Transform transform = displayPanel.transform;
            float newPosY = transform.localPosition.y;
            float diff = Mathf.Abs(newPosY - currPosY);
            // If the panel moved less than 0.1 units, the press counts as a click and switches to
            // fast mode.
            if (diff < 0.1f) {
                // treat as click, not dragging
                bFaster = true;
                bScrolling = false;
            }
        }

        if (Input.GetKeyUp(KeyCode.Escape)) {
            bFaster = true;
        }
    } // end Update

    protected override void initText() {
        string s = MyUtils.getString("S_REWARD");
        MyUtils.changeText(lblTitle, s);
    } // end initText

    public bool isScrolling() {
        return bScrolling;
    }
    
    public bool show(Challenge aChallenge) {
        bool result = base.show();
        if (result) {
            challenge = aChallenge;
            
            // reset status
            bFaster = false;
            bUpdating = true;

            // disable close button
            btnClose.SetActive(false);

            // remove old objects
            MyUtils.removeAllChildren(displayPanel);
            resultPanelList.Clear();
            
            // reset parameters
            index = 0;
            
            // Rewards are credited and the panels are created here, before any panel is shown.
            float totalH = handleResult();
            setContentHeight(totalH);
            displayPanel.transform.localPosition = new Vector2(0, 0);
            
            if (bFaster) {
                showNextResult();
            } else {
                MyUtils.delayProcess(0.5f, delegate() {
                    showNextResult();
                });
            }
            
            scene.showPlayerInfo(true);
        } // end if
        
        return result;
    } // end show

    private float handleResult() {
        // prepare general parameters
        float posX = 0;
        float posY = 0;
        float totalH = 0;
        
        float gap = 10;

        int damage = 0;
        List<ChallengeRecord> recordList = challenge.records;
        if (recordList != null) {
            string userId = UserPref.getUserId();
            foreach (ChallengeRecord record in recordList) {
                // The damage of the first record whose uid matches the current user is used; with
                // no matching record the damage is 0.
                if (record.uid == userId) {
                    damage = record.damage;
                    break;
                } // end if
            } // end foreach
        } // end if

        // calculate rewards
        Dictionary<string, int> dict = challenge.calculateReward(damage);
        int extra_gem = dict["extra_gem"];
        int gem = dict["gem"];
        int money = dict["money"];
        int material = dict["material"];

        // collect parts of gUI elements
        int count = 0;

        if (extra_gem > 0) {
            // create gem list panel
            GameObject panel = createResultPanel("icon_gem", extra_gem, count++);

            Transform txtComp = panel.transform.Find("Text");
            // The rich-text suffix means the text no longer parses as a number, so showNextResult
            // shows this panel without counting.
            string s = extra_gem + "<color=orange><size=30> (extra)</size></color>";
            MyUtils.changeText(txtComp, s);

            // give reward to user
            GameData.instance.increaseGem(extra_gem);
        } // end if

        if (gem > 0) {
            // create gem list panel
            createResultPanel("icon_gem", gem, count++);

            // give reward to user
            GameData.instance.increaseGem(gem);
        } // end if

        if (money > 0) {
            // create gold panel
            createResultPanel("icon_gold", money, count++);

            // give reward to user
            GameData.instance.increaseMoney(money);
        } // end if

        if (material > 0) {
            // spilt material, max type = 3
            Dictionary<ItemMaterial.Type, int> dict2 = new Dictionary<ItemMaterial.Type, int>();
            // The material total is split over at most three random special types.
            int k = 3;
            for (int i = 0; i < k; i++) {
                ItemMaterial.Type type = ItemMaterial.getRandomSpecialType();
                
                // prevent zero
                int amount = MyUtils.randomInt(material) + 1;
                
                // The last draw takes whatever is left, so the amounts add up to the original
                // total.
                if (i == k - 1) {
                // the last one, put rest of the material.
                    amount = material;
                } // end if

                material = material - amount;
                
                // store it to dictionary
                if (dict2.ContainsKey(type)) {
                    dict2[type] += amount;
                } else {
                    dict2.Add(type, amount);
                } // end if

                if (material <= 0) {
                    break;
                }
            } // end for

            List<ItemMaterial.Type> typeList = dict2.Keys.ToList();
            // Sorting by the enum's value gives the material panels a fixed order whatever order
            // the types were drawn in.
            typeList.Sort();

            foreach (ItemMaterial.Type type in typeList) {
                int amount = dict2[type];
                
                if (amount > 0) {
                    string spriteName = ItemMaterial.getSpriteFilenameByType(type);
                    
                    // create material panel
                    createResultPanel(spriteName, amount, count++);
                    
                    // give reward to user
                    GameData.instance.increaseMaterial(type, amount);
                } // end if
            } // end foreach
        } // end if

        return Mathf.Abs(totalH);
    } // end handleResult

    private GameObject createResultPanel(string spriteName, int number, int index) {
        
        Sprite sprite = MyUtils.getSpriteFromSheet(spriteName);
        if (sprite != null) {
            float padding = 10;

            GameObject gameobj = createResultPanel(sprite, number);
            float height = MyUtils.getBoundarySize(gameobj).y;
            
            float posX = 0;
            // Panels stack downward by their order of creation; with 60-high panels, the third
            // (index 2) sits at y -140.
            float posY = index * -(height + padding);
            
            gameobj.transform.localPosition = new Vector2(posX, posY);
            return gameobj;
        } else {
            MyUtils.logWarning("cannot get the sprite: " + spriteName);
        } // end if

        return null;
    } // end createResultPanel

    private GameObject createResultPanel(Sprite sprite, int number) {
        // Copies of the inactive template start inactive, so each panel stays hidden until
        // showNextResult activates it.
        GameObject result = GameObject.Instantiate(templateBlock);
        result.name = "Result Panel";
        result.transform.SetParent(displayPanel.transform);
        result.transform.localScale = new Vector2(1, 1);

        // The list keeps the creation order, which is the order in which the panels are revealed.
        resultPanelList.Add(result);

        GameObject icon = result.transform.FindChild("Icon").gameObject;
        MyUtils.changeSprite(icon, sprite);

        GameObject text = result.transform.FindChild("Text").gameObject;
        MyUtils.changeText(text, number.ToString());

        return result;
    } // end createResultPanel

    private IEnumerator processShowingNextResult(float delay = SHOW_NEXT_RESULT_DELAY) {
        yield return new WaitForSeconds(delay);

        showNextResult();
    } // end processShowingNextResult

    private void showNextResult() {
        if (index < resultPanelList.Count) {
            float duration = SHOW_RESULT_DURATION;

            GameObject panel = resultPanelList[index];
            GameObject textObj = panel.transform.FindChild("Text").gameObject;

            panel.SetActive(true);

            // In fast mode the number is shown as is, and the next panel follows after 0.03 s.
            if (bFaster) {
                // show directly
                StartCoroutine(processShowingNextResult(0.03f));

            } else {
                string text = textObj.GetComponent<Text>().text;
                int result = 0;
                if (int.TryParse(text, out result)) {
                    // if it's really number, use MyCountingText
                    int num = int.Parse(textObj.GetComponent<Text>().text);

                    // Counts the text from 0 up to the reward amount over SHOW_RESULT_DURATION,
                    // then waits SHOW_NEXT_RESULT_DELAY before showing the next panel.
                    MyCountingText mc = textObj.AddComponent<MyCountingText>();
                    mc.startCounting(0, num, duration, delegate() {
                        StartCoroutine(processShowingNextResult());
                    }, true);
                } else {
                    // cannot convert to number, just start next processing
                    StartCoroutine(processShowingNextResult());

                    SoundManager.play("counting");
                } // end if

            } // end if

            // Advanced right after scheduling, so the delayed call works on the next panel.
            index++;
        } else {
            // recover status
            bUpdating = false;

            // Once every panel is shown, the dialog can be closed again, both by the button and by
            // Escape.
            btnClose.SetActive(true);
        } // end if
    } // end showNextResult

    public override bool isEscapable() {
        return !bUpdating;
    } // end isEscapable

} // end ChallengeRewardDialog
