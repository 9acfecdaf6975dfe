/*
 * Shows the player's friends as a grid of monster blocks, five per row, built from a copy of
 * TempData's friend list. show copies the list, draws the blocks and updates the title and the
 * pending-request badge; a null list is treated as a connection error. A left click remembers the
 * friend and opens its monster info. Removing the remembered friend calls the server, drops that
 * friend from TempData's list and reopens the friend list through the challenge scene.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;
using System.Collections.Generic;

public class FriendListDialog : MyDialog {

    /// <summary>
    /// Columns per grid row. Block positions and the final content height both divide by it.
    /// </summary>
    public const int NUMBER_PER_ROW = 5;

    public GameObject btnPendingRequest;

    private Friend selectedFriend = null;
    private GameObject selectedBlock = null;

    /// <summary>
    /// Copy of the friend list taken in show. Block indices point into this list, not into
    /// TempData's.
    /// </summary>
    private List<Friend> dataList = null;

    /// <summary>
    /// Number of friends copied in show, used for the title, the empty check and spotting the last
    /// block.
    /// </summary>
    private int total = 0;

    protected override void Awake() {

        base.Awake();

        templateBlock.SetActive(false);
    }

    // Use this for initialization
    protected override void Start() {

        //do not remove!
        base.Start();
    }

    public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {

        if (base.show(mode, bPlaySoundEffect)) {

            // Reset before copying, so reopening the dialog does not add to an earlier count.
            total = 0;

            dataList = new List<Friend>();

            if (TempData.instance.friendList != null) {
                foreach (Friend item in TempData.instance.friendList) {
                    dataList.Add(item);
                    total++;
                }

                updateBlocks();

                updateTitle();

                updatePendingRequestNumber();
            }
            else {

                //show an alert that the connection has error
                SoundManager.playError();
                alert("S_ALERT_CONNECTION_ERROR");

                showEmptyMessage();

                updatePendingRequestNumber();
            }

            return true;
        }

        return false;
    }

    private void updatePendingRequestNumber() {

        List<string> uidList = TempData.instance.pendingFriendUidList;
        // The badge shows how many pending request uids exist, and it is hidden when the list is
        // null or empty.
        if (uidList != null && uidList.Count > 0) {
            Transform lblNumber = btnPendingRequest.transform.Find("Number");
            MyUtils.changeText(lblNumber, uidList.Count.ToString());
            btnPendingRequest.SetActive(true);
        }
        else {
            btnPendingRequest.SetActive(false);
        }
    }

    private void updateTitle() {

        // The title receives the slots left out of 30: with 12 friends it shows 18.
        int remain = 30 - total;
        string str = MyUtils.getString("S_FRIEND_LIST_DLG_TITLE", remain);
        MyUtils.changeText(lblTitle, str);
    }

    /// <summary>
    /// Update display all friends
    /// </summary>
    public void updateBlocks() {

        //remove the old blocks
        MyUtils.removeAllChildren(displayPanel);

        //for each friend...
        if (total > 0) {
            int index = 0;
            foreach (Friend f in dataList) {
                createBlock(f, index++);
            }
        }
        else {
            showEmptyMessage();
        }
    }

    private void didFinishUpdateBlocks(float blockH, float padding) {

        // Rounds up to whole rows: 7 friends fill 1 row plus part of another, giving 2 rows and a
        // height of 2 block heights plus 1 padding.
        int totalRows = total / NUMBER_PER_ROW + (total % NUMBER_PER_ROW > 0 ? 1 : 0);
        float contentHeight = totalRows * blockH + (totalRows - 1) * padding;

        setContentHeight(contentHeight);
    }

    /// <summary>
    /// Create a friend block in the display panel
    /// </summary>
    /// <param name="f"></param>
    public void createBlock(Friend f, int index) {

        StartCoroutine(_createBlock(f, index));
    }

    /// <summary>
    /// Every block waits the same 0.05 s before building, so the blocks appear together rather than
    /// one after another.
    /// </summary>
    IEnumerator _createBlock(Friend f, int index) {

        yield return new WaitForSeconds(0.05f);

        Vector2 blockSize = templateBlock.GetSize();
        float padding = 5f;

        //line 1, from left to right
        GameObject theObj = Instantiate(templateBlock);
        theObj.name = "Friend " + (index + 1);
        theObj.transform.SetParent(displayPanel.transform);

        // Fills the grid left to right, then downward: index 7 is column 2 of row 1, at (2 *
        // (width + 5), -(height + 5)).
        float x = ((index % NUMBER_PER_ROW) * (blockSize.x + padding));
        float y = ((index / NUMBER_PER_ROW) * -(blockSize.y + padding));

        theObj.transform.SetParent(displayPanel.transform);

        theObj.transform.localScale = new Vector2(1f, 1f);
        theObj.transform.localPosition = new Vector2(x, y);

        //save the value into the block
        MyCustValue custVal = theObj.GetComponent<MyCustValue>();
        custVal.num1 = index;
        // A left click uses the index to select the friend in dataList; the uid is kept on the
        // block as well.
        custVal.str1 = f.uid;

        MonsterBlock mb = theObj.GetComponent<MonsterBlock>();
        // Right click and long press read the monster from this component rather than from
        // dataList.
        mb.dataobj = f.monster;

        //add image
        Transform imgPanel = theObj.transform.Find("Image Panel");
        MyUtils.removeAllChildren(imgPanel);
        GameObject imgobj = f.monster.createImageObj(100f, null, false);
        imgobj.transform.SetParent(imgPanel);

        float imgSize = imgobj.GetWidth();
        // Shifts the image right and down by half its width; a 100-wide image lands at (50, -50).
        imgobj.transform.localPosition = new Vector2(imgSize / 2f, -imgSize / 2f);

        //set the name
        //name section: with name and level
        Transform namePanel = theObj.transform.Find("Name Panel");
        Transform lblName = namePanel.transform.Find("Text");
        MyUtils.changeText(lblName, f.uid);

        Transform lblLevel = theObj.transform.Find("Level");
        MyUtils.changeText(lblLevel, "LV " + f.monster.level);

        theObj.SetActive(true);

        //if its the last iteration..
        if (index == total - 1) {
            // Only the block with the last index sets the scroll content height, after its own
            // delay.
            didFinishUpdateBlocks(blockSize.y, padding);
        }
    }

    #region METHOD handling input
    public void didLeftClickMonsterBlock(Transform t) {

        if (t != null) {

            selectedBlock = t.gameObject;

            MyCustValue custVal = selectedBlock.GetComponent<MyCustValue>();
            if (custVal != null) {

                // The stored index goes straight into dataList. The friend it selects is
                // remembered because processRemoveFriend later reads selectedFriend.
                int index = custVal.num1; //get the value
                                          //this is the index...

                selectedFriend = dataList[index];

                scene.showMonsterInfo(selectedFriend.monster, ItemInfoDialog.Mode.ViewFromFriendList);

            }
            else {
                MyUtils.logWarning("there is no text component");
            }
        }
        else {
            MyUtils.logWarning("there is no selected game object");
        }
    }

    public virtual void didRightClickMonsterBlock(Transform t) {

        // Right click opens the info only on Steam, while long press below does so on any
        // platform.
        if (GameManager.isPlatformSteam()) {

            MonsterBlock mb = t.GetComponent<MonsterBlock>();
            if (mb != null) {
                Monster m = mb.dataobj;
                if (m != null) {

                    scene.showMonsterInfo(m, ItemInfoDialog.Mode.Unknown);
                }
            }
        }
    }

    public virtual void didLongPressMonsterBlock(Transform t) {

        MonsterBlock mb = t.GetComponent<MonsterBlock>();
        if (mb != null) {
            Monster m = mb.dataobj;
            if (m != null) {
                scene.showMonsterInfo(m, ItemInfoDialog.Mode.Unknown);
            }
        }
    }
    #endregion

    #region SEND REQUEST to server
    public void processRemoveFriend() {

        string myUid = UserPref.getUserId();
        string token = UserPref.getToken();
        // Depends on selectedFriend having been set by an earlier left click.
        string targetUid = selectedFriend.uid;

        // Nothing is sent when the user id, token or target uid is missing.
        if (myUid != null && token != null && targetUid != null) {

            //show loading
            scene.showLoadingAnim(1f, true);
            // The loading animation and mask cover the dialog until the server callback runs,
            // which removes them first in either outcome.
            scene.showMask();

            Singleton<ConnManager>.Instance.removeFriend(myUid, token, targetUid, (result, respCode, data) => {

                scene.hideLoadingAnim();
                scene.hideMask();

                if (result) {

                    //find the firend index 
                    int index = 0;
                    // Finds the friend by uid. When no uid matches, index ends equal to Count and
                    // nothing is removed.
                    foreach (Friend f in TempData.instance.friendList) {
                        if (f.uid == targetUid) break;
                        index++;
                    }

                    if (index < TempData.instance.friendList.Count) {
                        //remove item from the list because the item has been removed in the server already...
                        TempData.instance.friendList.RemoveAt(index);
                    }

                    //reload the FriendListDlg
                    if (ChallengeScene.instance != null) {
                        // Reopens the friend list dialog through the challenge scene so it is
                        // rebuilt from the updated list, and this one is then hidden.
                        ChallengeScene.instance.showFriendListDlg();
                    }

                    //play sound
                    SoundManager.play("discard_item");

                    //close the dialog
                    hide(AnimationMode.Unknown, true);
                }
                else {
                    // On failure TempData's list is left unchanged and the response code is
                    // logged.
                    logWarning("remove friend failed! respCode: " + respCode);

                    SoundManager.playError();
                }
            });
        }
    }

    public void doShowPendingRequests() {
        log("waiting requests....");

        SoundManager.playClickButton();

        if (ChallengeScene.instance != null) {
            ChallengeScene.instance.showPendingFriendRequestDlg();
        }
    }

    #endregion
}
