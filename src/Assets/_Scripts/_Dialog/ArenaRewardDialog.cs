/*
 * Shows the player's arena rewards in pages of 30, loads them from the server once, and lets the
 * player claim each one. show takes the reward list from TempData and calls
 * retrieveDataFromServer, which fetches only when that list is empty and then always ends in
 * updateDisplay. updateDisplay copies the current page into remainList and starts showNextData,
 * which builds one block per frame with createBlock and then sets the content height and the page
 * buttons. doClaimReward finds the reward from the text stored in the clicked block and, for gem
 * rewards, marks it claimed and credits the gems.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using LitJson;

public class ArenaRewardDialog : MyDialog {
    
    /// <summary>
    /// The page buttons are disabled on wake and while a page is being rebuilt; only
    /// updatePrevNextButton turns them back on.
    /// </summary>
    public GameObject btnNextPage;
    public GameObject btnPrevPage;

    /// <summary>
    /// After show this is the same List object as TempData's, so rewards added from the server
    /// response stay in TempData and later openings skip the request.
    /// </summary>
    private List<ArenaReward> dataList = new List<ArenaReward>();
    /// <summary>
    /// Rewards of the current page that have not been drawn yet; showNextData takes them from the
    /// front.
    /// </summary>
    private List<ArenaReward> remainList = new List<ArenaReward>();

    /// <summary>
    /// Zero-based position of the next block within the current page, not within dataList;
    /// doClaimReward adds page * 30 back to it.
    /// </summary>
    private int currIndex = 0;
    /// <summary>
    /// Zero-based page of up to 30 rewards each, so page 2 covers dataList entries 60 to 89.
    /// </summary>
    private int page = 0;
    /// <summary>
    /// Running vertical offset of the next block, reset by updateDisplay and grown by each block's
    /// height plus the gap.
    /// </summary>
    private float totalHeight = 0;

    public ArenaRewardDialog() {
    } // end ArenaRewardDialog

    protected override void Awake() {
        base.Awake();

        templateBlock.SetActive(false);

        MyUtils.disableButton(btnNextPage, false, null);
        MyUtils.disableButton(btnPrevPage, false, null);
    } // end Awake

    protected override void Start() {
        base.Start();

        string s = MyUtils.getString("S_ARENA_REWARD_DLG_TITLE");
        MyUtils.changeText(lblTitle, s);
    } // end Start

    public override bool show(MyDialog.AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
        bool result = base.show();
        if (result) {
            // The server request below only runs when this list is still empty.
            dataList = TempData.instance.arenaRewardList;

            retrieveDataFromServer();
        }
        return result;
    } // end show

    /// <summary>
    /// Draws the front reward of remainList and then restarts itself on the next frame until the
    /// queue is empty. For example, with a 100-high template the blocks go to y 0, -110 and -220,
    /// and the final content height is 330 - 10 = 320.
    /// </summary>
    private IEnumerator showNextData() {
        RectTransform cprt = displayPanel.GetComponent<RectTransform>();

        float gap = 10;

        if (remainList.Count > 0) {
            ArenaReward data = remainList[0];
            remainList.RemoveAt(0);
            
            // create block
            float height = createBlock(currIndex, data, gap, -totalHeight);
            totalHeight += height + gap;
            
            currIndex ++;

            // Waiting a frame between blocks spreads the building of a page over several frames.
            yield return new WaitForSeconds(0);
            StartCoroutine(showNextData());
        } else {
            Vector2 blockSize = templateBlock.GetSize();
            float height = blockSize.y;
            // Each block adds a trailing gap, so one gap is taken off after the last block.
            totalHeight -= gap;
            setContentHeight(totalHeight);

            // The page buttons are re-enabled only once the whole page has been drawn.
            updatePrevNextButton();
        }
    } // end showNextData

    /// <summary>
    /// Returns the template's height for the caller's layout; a null reward creates no block and
    /// returns 0.
    /// </summary>
    private float createBlock(int index, ArenaReward data, float gap, float offsetY) {
        if (data == null) {
            logWarning("rankingData is null!");
            return 0;
        }

        Vector2 templateSize = templateBlock.GetSize();
        float height = templateSize.y;

        // prepare general parameters
        float posX = 0;
        float posY = offsetY;
        
        // create block and set it's parent
        GameObject block = GameObject.Instantiate(templateBlock);
        block.name = "Data " + index;
        block.transform.SetParent(displayPanel.transform);
        block.transform.localScale = new Vector2(1, 1);
        block.transform.localPosition = new Vector2(posX, posY);
        block.SetActive(true);
        
        // adjust panel's size 
        RectTransform blockrt = block.GetComponent<RectTransform>();
        // Zeroing the horizontal offsets stretches the block to the panel's width while keeping
        // its vertical offsets.
        blockrt.offsetMin = new Vector2(0, blockrt.offsetMin.y);
        blockrt.offsetMax = new Vector2(0, blockrt.offsetMax.y);

        // set the index text
        Transform indexText = block.transform.Find("index");
        MyUtils.changeText(indexText, index.ToString());

        // set the data
        Transform pkeyText = block.transform.Find("pkey");
        // The block stores the reward's pkey as text; doClaimReward reads it back to tell the
        // server which reward to claim.
        MyUtils.changeText(pkeyText, data.pkey.ToString());

        // set the image of chest
        Transform image = block.transform.Find("Image");
        // Claimed rewards show the opened chest sprite and unclaimed ones the closed sprite.
        string spriteName = getChestSpriteNameByAmount(data.amount, data.status == ArenaReward.Status.CLAIMED);
        Sprite sprite = MyUtils.getSpriteFromSheet(spriteName);
        MyUtils.changeSprite(image, sprite);

        // set the message
        Transform msgText = block.transform.Find("Title");
        string s = data.generateTitle();
        MyUtils.changeText(msgText, s);

        // set the amount of gem
        Transform valueComp = block.transform.Find("Amount Panel").Find("Value Panel");
        Transform textComp = valueComp.Find("Text");
        MyUtils.changeText(textComp, data.amount.ToString());

        // set the time
        Transform timeText = block.transform.Find("Time Panel").Find("Time Value");
        s = MyUtils.getTimestamp(data.createdTime, "MM/dd");
        MyUtils.changeText(timeText, s);

        // set the button
        Transform claimBtn = block.transform.Find("Claim Button");
        textComp = claimBtn.Find("Text");
        s = MyUtils.getString("S_CLAIM");
        MyUtils.changeText(textComp, s);

        // set claimed text
        Transform claimedText = block.transform.Find("Claimed Text");
        s = MyUtils.getString("S_CLAIMED");
        MyUtils.changeText(claimedText, s);

        // The claim button and the "claimed" label are mutually exclusive; doClaimReward makes the
        // same switch after a successful claim.
        if (data.status == ArenaReward.Status.CLAIMED) {
            claimBtn.gameObject.SetActive(false);
            claimedText.gameObject.SetActive(true);
        } else {
            claimBtn.gameObject.SetActive(true);
            claimedText.gameObject.SetActive(false);
        }

        return height;
    } // end createBlock

    public void doNextPage() {
        int maxPage = TempData.instance.maxArenaRewardPage;

        // Moving past maxArenaRewardPage is ignored. Both buttons stay disabled until the new page
        // has finished drawing, so repeated clicks cannot start overlapping rebuilds.
        if (page < maxPage) {
            MyUtils.disableButton(btnNextPage, false, null);
            MyUtils.disableButton(btnPrevPage, false, null);

            page ++;
            updateDisplay();
        }
    } // end doNextPage

    public void doPrevPage() {
        if (page > 0) {
            MyUtils.disableButton(btnNextPage, false, null);
            MyUtils.disableButton(btnPrevPage, false, null);

            page --;
            updateDisplay();
        }
    } // end doPrevPage

    /// <summary>
    /// The previous button is enabled on every page but the first, and the next button only while
    /// page is below maxArenaRewardPage.
    /// </summary>
    private void updatePrevNextButton() {
        int maxPage = TempData.instance.maxArenaRewardPage;

        // show the previous button or not
        if (page == 0) {
            MyUtils.disableButton(btnPrevPage, false, null);
        } else {
            MyUtils.enableButton(btnPrevPage, false, null);
        }

        // show the next button or not
        if (page >= maxPage) {
            MyUtils.disableButton(btnNextPage, false, null);
        } else {
            MyUtils.enableButton(btnNextPage, false, null);
        }
    } // end updatePrevNextButton

    private void retrieveDataFromServer() {
        string uid = UserPref.getUserId();
        // Without a user id the method returns before updateDisplay, so nothing is drawn.
        if (uid == null) {
            logWarning("uid is null!");
            return;
        }

        if (dataList.Count == 0) {
            // The loading animation and the mask stay up until the callback, which hides them
            // whether the request succeeded or not.
            scene.showLoadingAnim(1f, true);
            scene.showMask();

            // get the reward from server
            Singleton<ConnManager>.Instance.getArenaRewardList(uid, delegate(bool result, int respCode, JsonData data) {
                scene.hideLoadingAnim();
                scene.hideMask();
                
                if (result) {
                    // Each element of the JSON array is parsed into one ArenaReward and appended,
                    // keeping the server's order.
                    if (data != null && data.Count > 0) {
                        List<JsonData> jsonList = data.AsArray;
                        
                        int i = 0;
                        foreach (JsonData jsonData in jsonList) {
                            ArenaReward rewardData = new ArenaReward();
                            
                            rewardData.parseJSON(jsonData);
                            this.dataList.Add(rewardData);
                            
                            i++;
                        } // end foreach
                    } else {
                        logWarning("no data!");
                    }
                } else {
                    // send data failed
                    logWarning("retrieve data failed! respCode: " + respCode);
                } // end if
                
                // Runs on success, failure and empty results alike; an empty list leads to the "no
                // data" text.
                updateDisplay();
            });
        } else {
            updateDisplay();
        }
    } // end retrieveDataFromServer

    private void updateDisplay() {
        // Old blocks and any queued rewards are cleared before the new page is queued.
        MyUtils.removeAllChildren(displayPanel);
        remainList.Clear();

        // update reward data
        totalHeight = 0;
        // Copies at most 30 rewards starting at page * 30; with 65 rewards, page 2 gets entries 60
        // to 64.
        for (int i = 0; i < 30; i++) {
            int index = page * 30 + i;
            if (index < dataList.Count) {
                remainList.Add(dataList[index]);
            }
        };

        if (remainList.Count > 0) {
            // update maxReviewPage.
            if (remainList.Count < 30) {
                // A partial page must be the last, so it becomes the maximum page; with 65
                // rewards, page 2 holds 5 and the maximum becomes 2.
                TempData.instance.maxArenaRewardPage = page;
            }
            
            // update display
            currIndex = 0;
            StartCoroutine(showNextData());
        } else {
            // An empty page means the previous page was the last. With exactly 60 rewards, page 2
            // is empty and the maximum becomes 1. On page 0 the maximum becomes -1, which keeps
            // the next button disabled.
            TempData.instance.maxArenaRewardPage = page - 1;
            
            Vector2 containerSize = MyUtils.getBoundarySize(displayPanel.transform.parent);

            string msg = MyUtils.getString("S_NO_DATA");
            GameObject noDataText = MyUtils.createTextGameObject(msg, MyColor.textColor, 32, TextAnchor.MiddleCenter);
            noDataText.SetSize(new Vector2(400, 50));
            noDataText.transform.SetParent(displayPanel.transform);
            // The "no data" text is centred in the panel's parent, given a top-left origin with y
            // going down.
            noDataText.transform.localPosition = new Vector2(containerSize.x / 2, -containerSize.y / 2);
            
            updatePrevNextButton();
        }
    } // end updateDisplay

    public void doClaimReward() {
        log("claim reward!");

        GameObject button = MyUtils.getSelectedGUI();
        if (button != null) {
            // The claim button sits directly under its block, so the parent is the block that
            // holds the pkey and index texts.
            Transform block = button.transform.parent;

            // retrieve which question need to claim
            Transform pkeyText = block.transform.Find("pkey");

            string pkeyStr = MyUtils.getTextFromComponent(pkeyText);
            int pkey = 0;
            // Nothing happens if the stored pkey text is not a number.
            if (int.TryParse(pkeyStr, out pkey)) {
                scene.showLoadingAnim(1f, true);
                scene.showMask();

                string uid = UserPref.getUserId();
                string token = UserPref.getToken();
                Singleton<ConnManager>.Instance.cliamArenaReward(uid, token, pkey, delegate(bool result, int respCode, JsonData data) {
                    scene.hideLoadingAnim();
                    scene.hideMask();
                    
                    if (result) {
                        // change button status
                        Transform claimBtn = block.transform.Find("Claim Button");
                        Transform claimedText = block.transform.Find("Claimed Text");

                        // The button switches to "claimed" on any successful response, before the
                        // reward type is checked.
                        claimBtn.gameObject.SetActive(false);
                        claimedText.gameObject.SetActive(true);

                        // change data
                        Transform indexText = block.transform.Find("index");
                        string indexStr = MyUtils.getTextFromComponent(indexText);
                        int index = -1;
                        if (int.TryParse(indexStr, out index)) {
                            // the block index is relative to the current page
                            index += page * 30;
                            if (dataList.Count > index) {
                                ArenaReward data2 = dataList[index];
                                // Only gem rewards change their status and credit the player here;
                                // for other types only the button changes.
                                if (data2.type == ArenaReward.Type.Gem) {
                                    data2.status = ArenaReward.Status.CLAIMED;

                                    // give reward to user
                                    GameData.instance.increaseGem(data2.amount);
                                    GameData.save();

                                    // show temporary save mask
                                    Singleton<GameManager>.Instance.getCurrScene().showSavingMask(true);

                                    int amount = data2.amount;
                                    // The number of flying gems grows more slowly than the amount:
                                    // 10 gems give (int)(10^0.7) = 5, 1 gem gives 1, and 0 gives
                                    // none.
                                    int count = (int)Mathf.Pow((float)amount, 0.7f);

                                    MyUtils.log("amount: " + amount + ", count: " + count);
                                    if (count > 0) {
                                        scene.playFlyingGemAnimation(count);
                                    } // end if

                                    // change the chest image
                                    Transform image = block.transform.Find("Image");
                                    string spriteName = getChestSpriteNameByAmount(amount, true);
                                    Sprite sprite = MyUtils.getSpriteFromSheet(spriteName);
                                    MyUtils.changeSprite(image, sprite);
                                } // end if
                            } else {
                                // cannot retrieve the data!
                                logWarning("cannot retrieve the data!");
                            } // end if
                        } // end if
                    } else {
                        SoundManager.playError();
                        string msg = MyUtils.getString("S_ALERT_CLAIM_REWARD_FAILED", respCode);
                        scene.alert(msg);
                    } // end if
                });
            } // end if
        } // end if
    } // end doClaimReward

    /// <summary>
    /// Picks the chest size by amount: below 5 is "a", 5 to 9 "b", 10 to 14 "c", 15 and up "d". The
    /// suffix is "2" when opened and "1" when closed, so 12 claimed gems give "chest_c_2".
    /// </summary>
    private string getChestSpriteNameByAmount(int amount, bool bOpened) {
        string spriteName = null;

        string mark = "a";
        if (amount >= 15) {
            mark = "d";
        } else if (amount >= 10) {
            mark = "c";
        } else if (amount >= 5) {
            mark = "b";
        } // end if

        spriteName = "chest_" + mark + "_" + (bOpened ? "2" : "1");

        return spriteName;
    } // end getChestSpriteNameByAmount

} // end ArenaRewardDialog
