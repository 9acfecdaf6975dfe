/*
 * Shows the player's joined hero challenges as a scrolling list of blocks. Showing the dialog
 * fetches the challenges for the joined keys, orders them in dataList and rebuilds the blocks
 * through staggered coroutines. While blocks are being built, bUpdating pauses the once-a-second
 * countdown. The countdown pairs display children with dataList entries by position. Each block
 * stores its list index in MyCustValue.num1, so clicking a block or its claim button finds its
 * challenge. That challenge's full data is then fetched before hero info or the reward dialog is
 * shown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HeroListDialog : MyDialog {
    /// <summary>
    /// Receives the parsed challenge from loadDetailData, and is called only when the response
    /// parsed into a valid challenge.
    /// </summary>
    public delegate void LoadDetailDataCallback(Challenge c);

    private List<Challenge> dataList = new List<Challenge>();
    /// <summary>
    /// Block count of the current rebuild, used to spot the last block so ticking can resume.
    /// </summary>
    private int total;
    /// <summary>
    /// Seconds gathered since the last tick; reset to zero rather than reduced, so any surplus past
    /// one second is dropped.
    /// </summary>
    private float elapsedTime;
    /// <summary>
    /// True from the start of updateDisplay until the last block is built. While true, tick neither
    /// counts down nor refreshes labels.
    /// </summary>
    private bool bUpdating;

    public HeroListDialog()
    { //constructor
    }

    protected override void Awake()
    {
        base.Awake();
        // The template is only a clone source. Each copy is switched on in _createBlock, so the
        // original stays hidden.
        templateBlock.SetActive(false);
    }

    protected override void initText()
    {
        base.initText();

        string str = MyUtils.getString("S_HERO_LIST_DLG_TITLE");
        MyUtils.changeText(lblTitle, str);
    }

    // Update is called once per frame
    protected override void Update () {
        base.Update();
        elapsedTime += Time.deltaTime;
        // Runs tick about once per second of frame time, whatever the frame rate.
        if (elapsedTime > 1.0f) {
            elapsedTime = 0.0f;
            tick();
        }
    }

    private void tick() {
        // Skipped during a rebuild because updateAllRemainTime pairs display children with
        // dataList by position, and half-built lists would mismatch.
        if (!bUpdating) {
            //update all list data
            foreach (Challenge c in dataList) {
                // Stops at zero so remainTime never goes negative.
                if (c.remainTime > 0) {
                    c.remainTime--;
                }
            }

            updateAllRemainTime();
        }
    }

    public override bool show(MyDialog.AnimationMode mode = MyDialog.AnimationMode.Slide, bool bPlaySoundEffect = true)
    {
        bool bSuper = base.show(mode, bPlaySoundEffect);
        if (bSuper)
        {
            // Old blocks are cleared at once so stale entries aren't visible while the request is
            // pending.
            MyUtils.removeAllChildren(displayPanel);
            loadData();
        }

        return bSuper;
    }

    private void loadData()
    {
        scene.showLoadingAnim();
        // The mask blocks input until the server answers; the callback hides it whatever the
        // outcome.
        mask.SetActive(true);

        dataList.Clear();
        List<int> pkeyList = GameData.instance.getJoinedChallengePkeyList();
        ConnManager.SendRequestCallback callback = delegate (bool result, int respCode, JsonData data)
        {
            scene.hideLoadingAnim();
            mask.SetActive(false);

            // Success is judged only by the payload being a JSON array; result and respCode are
            // not read here.
            if (data != null && data.IsArray)
            {
                List<JsonData> l = data.AsArray;
                int joinedNum = 0;
                foreach (JsonData o in l)
                {
                    Challenge c = Challenge.getInstance(o);
                    if (c != null)
                    {
                        // Ordering rule: finished-but-unclaimed go to the front, ongoing go after
                        // the front group, and ended ones are appended. Example arrivals A
                        // ongoing, B unclaimed, C ended, D ongoing give [B, A, D, C].
                        if (c.isFinished() && !GameData.instance.hasCliamedChallengeReward(c.pkey))
                        {
                            // Inserting at 0 puts later unclaimed entries ahead of earlier ones,
                            // and joinedNum grows so ongoing inserts stay behind them.
                            dataList.Insert(0, c);
                            joinedNum++;
                        }
                        else if (c.isEnd())
                        {
                            dataList.Add(c); 
                        }
                        else
                        {
                            dataList.Insert(joinedNum, c);
                            joinedNum++;
                        }
                    }
                    else
                    {
                        logWarning("invalid challenge data!");
                    }
                }

                updateDisplay();
            }
            else
            {
                logWarning("wrong data format!");

                //show alert dlg
                this.alert("S_ALERT_CONNECTION_ERROR");
                SoundManager.playError();

                showEmptyMessage();
            }
        };
        Singleton<ConnManager>.Instance.loadHeroChallengeList(pkeyList, callback);
    }

    /// <summary>
    /// Rebuilds every block from dataList in its current order without re-sorting, so a later call
    /// keeps the order set by loadData.
    /// </summary>
    public void updateDisplay(float interval = 0.05f)
    {
        int index = 0;
        bUpdating = true;

        MyUtils.removeAllChildren(displayPanel);

        total = dataList.Count;
        if (total > 0)
        {
            foreach (Challenge c in dataList)
            {
                // Staggers block creation. With the default 0.05 s interval, block 3 appears after
                // 0.15 s, so coroutines finish in index order.
                float delay = index * interval;

                createBlock(c, delay, index);

                index++;
            }
        }
        else
        {
            showEmptyMessage();
        }
    }

    private void didFinishUpdateBlocks()
    {
        bUpdating = false;
    }

    public void createBlock(Challenge c, float delay, int index)
    {
        StartCoroutine(_createBlock(c, delay, index));
    }

    IEnumerator _createBlock(Challenge c, float delay, int index)
    {
        yield return new WaitForSeconds(delay);

        // Blocks stack downward with a 10-unit gap. With a block height of 200, index 2 sits at y
        // = -420.
        float padding = 10.0f;
        Vector2 blockSize = templateBlock.GetSize();
        float x = 0.0f;
        float y = index * -(blockSize.y + padding);
        GameObject block = Instantiate(templateBlock) as GameObject;
        block.name = "Hero " + (index + 1);
        block.transform.SetParent(displayPanel.transform);
        block.transform.localScale = new Vector2(1.0f, 1.0f);
        block.transform.localPosition = new Vector2(x, y);

        RectTransform rt = block.GetComponent<RectTransform>();
        // Zeroing the horizontal offsets stretches the block to the parent's full width while
        // keeping its vertical offsets.
        rt.offsetMin = new Vector2(0.0f, rt.offsetMin.y);
        rt.offsetMax = new Vector2(0.0f, rt.offsetMax.y);

        block.SetActive(true);

        MyCustValue custVal = block.GetComponent<MyCustValue>();
        // The stored index is the only link from a clicked block back to dataList, read by
        // doClickBlock and doClaimReward.
        custVal.num1 = index;

        Monster.Type type = c.heroType;
        int level = c.level;
        Transform dataPanel = block.transform.Find("Data Panel");
        Transform imgPanel = dataPanel.transform.Find("Image Panel");
        Transform imgObj = imgPanel.transform.Find("Image");
        Sprite sprite = Monster.getSpriteByType(type, "walk_1");
        MyUtils.changeSprite(imgObj, sprite);
        // Ended challenges keep the static walk_1 sprite; only live ones get the random looping
        // animation.
        if (!c.isEnd()) { //animation
            string filename = Monster.getFilenameByType(type);
            setupImageAnimation(imgObj.gameObject, filename, "monsters_atlas");
        }

        Transform lblLevel = dataPanel.transform.Find("Level");
        MyUtils.changeText(lblLevel, "L" + level);

        Transform infoPanel = dataPanel.transform.Find("Info Panel");
        Transform lblName = infoPanel.transform.Find("Name");
        Transform lblClass = infoPanel.transform.Find("Class");
        string name = Monster.getDefaultName(type);
        string className = Monster.getClassName(type);
        MyUtils.changeText(lblName, name);
        MyUtils.changeText(lblClass, MyUtils.getString("S_CLASS") + ": " + className);

        Transform attrPanel = dataPanel.transform.Find("Attr Panel");
        Transform fieldPanel = attrPanel.transform.Find("Field Panel");
        MyUtils.changeText(fieldPanel.transform.Find("CON"), MyUtils.getString("S_CON"));
        MyUtils.changeText(fieldPanel.transform.Find("STR"), MyUtils.getString("S_STR"));
        MyUtils.changeText(fieldPanel.transform.Find("DEX"), MyUtils.getString("S_DEX"));
        MyUtils.changeText(fieldPanel.transform.Find("INT"), MyUtils.getString("S_INT"));
        // Each bar's width is maxWidth times attribute / 10. An attribute of 10 fills the bar, 5
        // fills half, and values above 10 are not clamped.
        float baseValue = 10.0f;
        Transform barPanel = attrPanel.transform.Find("Bar Panel");
        float maxWidth = barPanel.GetWidth();
        Dictionary<string, float> attrDic = Monster.getPrototypeAttr(type);
        float attrFactor = attrDic["con"] / baseValue;
        Transform attrObj = barPanel.transform.Find("CON");
        attrObj.SetWidth(maxWidth * attrFactor);
        attrFactor = attrDic["str"] / baseValue;
        attrObj = barPanel.transform.Find("STR");
        attrObj.SetWidth(maxWidth * attrFactor);
        attrFactor = attrDic["dex"] / baseValue;
        attrObj = barPanel.transform.Find("DEX");
        attrObj.SetWidth(maxWidth * attrFactor);
        attrFactor = attrDic["inte"] / baseValue;
        attrObj = barPanel.transform.Find("INT");
        attrObj.SetWidth(maxWidth * attrFactor);

        Transform lblCreatorField = block.transform.Find("Creator Field");
        Transform lblCreatorValue = block.transform.Find("Creator Value");
        MyUtils.changeText(lblCreatorField, MyUtils.getString("S_CHALLENGE_CREATOR") + ":");
        MyUtils.changeText(lblCreatorValue, c.creator);

        Transform lblFighterNumber = block.transform.Find("Fighter Number");
        string text = MyUtils.getString("S_CHALLENGE_FIGHTER_NUMBER",
                new string[] { "<color=#F0F0F0>" + c.fighterNumber + "</color>" });
        MyUtils.changeText(lblFighterNumber, text);

        Transform bottomPanel = block.transform.Find("Bottom Panel");
        Transform hpBar = bottomPanel.transform.Find("HP Bar");
        Transform hpInnerBar = hpBar.transform.Find("Inner Bar");
        Transform lblHp = hpBar.transform.Find("HP Value");

        // HP fraction is capped at 1 so the inner bar never exceeds the outer one. Example: hp 30
        // of 120 on a 200-wide bar gives 50.
        float percent = (float)c.hp / (float)c.maxHp;
        if (percent > 1.0f) {
            percent = 1.0f;
        }
        float width = hpBar.GetWidth();
        int valueW = (int)Mathf.RoundToInt(width * percent);
        hpInnerBar.SetWidth(valueW);

        MyUtils.changeText(lblHp, c.hp.ToString());

        _updateRemainTime(c, block);

        bool isEnd = c.isEnd();
        GameObject finishedPanel = block.transform.Find("Finished Panel").gameObject;
        finishedPanel.SetActive(isEnd);
        if (isEnd)
        {
            // Removing the Button makes an ended block unclickable, so doClickBlock is not
            // triggered for it.
            Button buttonComp = block.GetComponent<Button>();
            UnityEngine.Object.Destroy(buttonComp);

            updateFinishedPanel(block, c);
        }

        // Only the last index ends the rebuild; this relies on its delay being the largest so it
        // finishes after the rest.
        if (index == total - 1)
        {
            didFinishUpdateBlocks();
        }

        // adjust display panel height
        float totalHeight = -block.transform.localPosition.y + blockSize.y;
        RectTransform dprt = displayPanel.GetComponent<RectTransform>();
        dprt.sizeDelta = new Vector2(dprt.sizeDelta.x, totalHeight);
        displayPanel.transform.localPosition = new Vector2(0, 0);
    }

    /// <summary>
    /// Finished challenges show the claim button while unclaimed, or green finished text once
    /// claimed. Unfinished ones hide the button and colour the text red.
    /// </summary>
    private void updateFinishedPanel(GameObject block, Challenge c)
    {
        GameObject finishedPanel = block.transform.Find("Finished Panel").gameObject;
        GameObject btnClaim = finishedPanel.transform.Find("Claim Button").gameObject;
        GameObject doneText = finishedPanel.transform.Find("Done Text").gameObject;

        bool bClaimed = GameData.instance.hasCliamedChallengeReward(c.pkey);

        if (c.isFinished())
        {
            btnClaim.SetActive(!bClaimed);
            doneText.SetActive(bClaimed);

            MyUtils.changeText(doneText, MyUtils.getString("S_FINISHED"));
            MyUtils.setColor(doneText, new Color32(127, 197, 100, 255));
        }
        else
        {
            btnClaim.SetActive(false);

            MyUtils.changeText(doneText, MyUtils.getString("S_UNFINISHED"));
            MyUtils.setColor(doneText, new Color32(133, 59, 59, 255));
        }
    }

    /// <summary>
    /// Fills the image's animation with a randomly chosen clip from the sprite sheet, using
    /// mainFilename as the prefix.
    /// </summary>
    private void setupImageAnimation(GameObject imgObj, 
                     string mainFilename, string spriteSheetName)
    {
        MyImageAnimation imgAnim = imgObj.GetComponent<MyImageAnimation>();
        if (imgAnim != null && mainFilename != null && spriteSheetName != null)
        {
            string filename = null;
            Sprite sprite = null;

            imgAnim.clearSpriteList();
            imgAnim.mainFilename = mainFilename;
            imgAnim.spriteSheetName = spriteSheetName;

            int rn = MyUtils.randomInt(6);
            // The cases cover 0 to 5, so idle is picked for three values, walk for two and take
            // for one.
            switch (rn)
            {
            case 0:
            case 3:
            case 4:
                filename = mainFilename + "-idle_1";
                sprite = MyUtils.getSpriteFromSheet(filename, spriteSheetName);
                imgAnim.addSprite(sprite);
                filename = mainFilename + "-idle_2";
                sprite = MyUtils.getSpriteFromSheet(filename, spriteSheetName);
                imgAnim.addSprite(sprite);
                filename = mainFilename + "-idle_3";
                sprite = MyUtils.getSpriteFromSheet(filename, spriteSheetName);
                imgAnim.addSprite(sprite);
                break;
            case 1:
                // Adds the same take frame three times so it lasts as long as the three-frame idle
                // clip.
                for (int i = 0; i < 3; i ++) {
                    filename = mainFilename + "-take";
                    sprite = MyUtils.getSpriteFromSheet(filename, spriteSheetName);
                    imgAnim.addSprite(sprite);
                }
                break;
            case 2:
            case 5:
                filename = mainFilename + "-walk_1";
                sprite = MyUtils.getSpriteFromSheet(filename, spriteSheetName);
                imgAnim.addSprite(sprite);
                filename = mainFilename + "-walk_2";
                sprite = MyUtils.getSpriteFromSheet(filename, spriteSheetName);
                imgAnim.addSprite(sprite);
                break;
            }

            // Registers this method as the finish callback so each finished clip picks a new
            // random one. It is set only once to avoid replacing an existing callback.
            if (imgAnim.onFinishCB == null) {
                imgAnim.onFinishCB = setupImageAnimation;
            }
        }
        else
        {
            logWarning("parameters are worng! imgAnim: " + imgAnim
                       + ", mainFilename: " + mainFilename + ", spriteSheetName: " + spriteSheetName);
        }
    }

    /// <summary>
    /// Assumes children appear in creation order, matching dataList indices. Any extra children
    /// beyond the list are only logged.
    /// </summary>
    private void updateAllRemainTime()
    {
        int index = 0;
        foreach (Transform child in displayPanel.transform)
        {
            if (index < dataList.Count)
            {
                Challenge c = dataList[index];
                _updateRemainTime(c, child.gameObject);

                index++;
            }
            else
            {
                logWarning("count exceeds data list length");
            }
        }
    }

    private void _updateRemainTime(Challenge c, GameObject block)
    {
        if (block != null)
        {
            Transform rtPanel = block.transform.Find("Remain Time Panel");
            Transform iconObj = rtPanel.transform.Find("Clock Icon");
            Transform lblObj = rtPanel.transform.Find("Remain Time Value");

            // Ended challenges hide the clock and value instead of showing a countdown.
            if (!c.isEnd())
            {
                string str = MyUtils.getTimeStringShort(c.remainTime);
                MyUtils.changeText(lblObj, str);
            }
            else
            {
                iconObj.gameObject.SetActive(false);
                lblObj.gameObject.SetActive(false);
            }
        }
    }

    public override void doClickBlock() {
        base.doClickBlock();

        //find the corresponding challenge data
        GameObject selectedObj = EventSystem.current.currentSelectedGameObject;
        if (selectedObj != null) {
            MyCustValue custVal = selectedObj.GetComponent<MyCustValue>();
            if (custVal != null) {
                int index = custVal.num1;
                if (index >= 0 && index < dataList.Count) {
                    Challenge c = dataList[index];
                    if (c != null) {
                        // Hero info is shown from freshly fetched detail data, not from the list
                        // entry.
                        loadDetailData(c.pkey, delegate (Challenge c1) {
                            if (ChallengeScene.instance != null) {
                                ChallengeScene.instance.showHeroInfo(c1);
                            }
                        });
                        // Set right away from the list entry, before the detail request answers.
                        TempData.instance.tmpChallengeData = c;
                    } else {
                        MyUtils.logWarning("cannot find the selected challenge");
                    }
                }
            } else {
                MyUtils.logWarning("there is no text component");
            }
        } else {
            MyUtils.logWarning("there is no selected game object");
        }
    }

    public void doClaimReward()
    {
        GameObject selectedObj = MyUtils.getSelectedGUI();
        // The claim button sits two levels under the block (button, Finished Panel, block), so
        // climbing twice reaches the block holding the index.
        GameObject block = selectedObj.transform.parent.transform.parent.gameObject;
        MyCustValue custVal = block.GetComponent<MyCustValue>();
        int index = custVal.num1;
        if (index >= 0 && index < dataList.Count) {
            Challenge c = dataList[index];
            loadDetailData(c.pkey, delegate (Challenge c1)
            {
                // Only when the claim is recorded is the list rebuilt, so the block's finished
                // panel switches from the claim button to done text.
                if (GameData.instance.updateJoinedChallengeAsClaimed(c1.pkey))
                {
                    updateDisplay();
                    SoundManager.play("pickup2");
                    if (ChallengeScene.instance != null)
                    {
                        ChallengeScene.instance.showGainRewardDlg(c1);
                    }
                }
                else
                {
                    this.logWarning("fail to claim reward!");
                    this.alert("S_ALERT_CONNECTION_ERROR");
                    SoundManager.playError();
                }
            });
        }
    }

    /// <summary>
    /// Shows the loading mask, requests one challenge for the current user and key, and calls
    /// callback only when the response is a JSON object that parses into a valid challenge. Other
    /// outcomes alert and play the error sound.
    /// </summary>
    private void loadDetailData(int pkey, LoadDetailDataCallback callback) {
        scene.showLoadingAnim();
        mask.SetActive(true);

        string userId = UserPref.getUserId();

        ConnManager.SendRequestCallback sendReqCallback = delegate (bool result, int respCode, JsonData data)
        {
            scene.hideLoadingAnim();
            mask.SetActive(false);

            if (data != null && data.IsObject) {
                Challenge c = Challenge.getInstance(data);
                if (c != null)
                {
                    callback(c);
                }
                else
                {
                    logWarning("invalid challenge data!");
                    SoundManager.playError();
                    this.alert("S_ALERT_DATA_FORMAT_WRONG");
                }
            } else {
                logWarning("data is null!");
                SoundManager.playError();
                this.alert("S_ALERT_CONNECTION_ERROR");
            }
        };
        Singleton<ConnManager>.Instance.loadHeroChallengeData(userId, pkey, sendReqCallback);
    }

    /// <summary>
    /// Removes the first entry whose pkey matches. The key must be present: otherwise index ends at
    /// dataList.Count and RemoveAt throws ArgumentOutOfRangeException.
    /// </summary>
    private void removeChallengeData(int pkey)
    {
        int index = 0;
        foreach (Challenge c in dataList)
        {
            if (c.pkey == pkey) {
                break;
            }

            index++;
        }

        dataList.RemoveAt(index);
    }

    /// <summary>
    /// Lets other code block or unblock input on this dialog directly, separate from the request
    /// flows.
    /// </summary>
    public void showMask()
    {
        mask.SetActive(true);
    }

    public void hideMask()
    {
        mask.SetActive(false);
    }
}
