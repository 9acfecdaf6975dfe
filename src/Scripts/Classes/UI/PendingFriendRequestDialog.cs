/*
 * Shows incoming friend requests fetched from the server and lets the player accept or deny each
 * one. show calls loadData, which turns each server entry into a Friend in dataList. updateBlocks
 * then starts one delayed coroutine per entry to build its block, and the last block sets the
 * scroll height. Each block's MyCustValue holds its list index and requester uid: doClickBlock
 * uses the index to open monster info, while doAccept and doDeny read the uid from the pressed
 * button's parent, call the server, drop the entry and rebuild the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LitJson;

public class PendingFriendRequestDialog : MyDialog
{
    GameObject selectedBlock;
    /// <summary>
    /// Filled by loadData and trimmed by doAccept and doDeny; the indexes stored in the blocks
    /// point into this list and hold only until the next rebuild.
    /// </summary>
    List<Friend> dataList;
    /// <summary>
    /// Count of blocks requested by updateBlocks; _createBlock compares against it to find the last
    /// block.
    /// </summary>
    int total;

    public PendingFriendRequestDialog() : base()
    {
    }

    protected override void Awake()
    {
        base.Awake();
        
        templateBlock.SetActive(false);
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void initText()
    {
        base.initText();

        string titleStr = MyUtils.getString("S_PENDING_FRIEND_REQUEST_LIST_DLG_TITLE");
        MyUtils.changeText(this.lblTitle, titleStr);
    }

    public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true)
    {
        if (base.show(mode, bPlaySoundEffect))
        {
            // Data is fetched only when the dialog actually opened.
            loadData();
            return true;
        }
        
        return false;
    }

    // load record data from server
    private void loadData()
    {
        string uid = UserPref.getUserId();

        if (uid != null)
        {
            // The loading animation and mask cover the dialog until the callback hides them, on
            // success or failure.
            scene.showLoadingAnim(1f);
            scene.showMask();

            Singleton<ConnManager>.Instance.getPendingFriends(uid, (result, respCode, data) =>
            {
                scene.hideLoadingAnim();
                scene.hideMask();

                // Only a successful array response replaces dataList; on failure the old list and
                // blocks stay.
                if (result && data != null && data.IsArray)
                {
                    dataList = new List<Friend>();
                    List<JsonData> temp = data.AsArray;

                    foreach (JsonData friendData in temp)
                    {
                        string fuid = friendData["uid"].AsString;
                        JsonData monsterData = friendData["monster_data"];
                        Monster m = Monster.getInstanceByJsonData(monsterData);
                        
                        // Pending entries are built with 0 as the third argument; doAccept builds
                        // the accepted friend with 1.
                        Friend f = Friend.getInstance(fuid, m, 0);
                        dataList.Add(f);
                    }

                    updateBlocks();
                }
                else
                {
                    logWarning("load pending friends failed! respCode: " + respCode);
                    SoundManager.playError();
                }
            });
        }
        else
        {
            logWarning("there is no userId!");
            SoundManager.playError();
        }
    }
    
    public void updateBlocks()
    {
        MyUtils.removeAllChildren(displayPanel);

        if (dataList != null)
        {
            // total reaches the list size when this loop ends, before any coroutine gets past its
            // delay.
            total = 0;

            foreach (Friend f in dataList)
            {
                createBlock(f, total++);
            }

            // An empty list shows the empty message and never reaches didFinishUpdateBlocks, so
            // the content height is left unchanged.
            if (total == 0)
            {
                this.showEmptyMessage();
            }
        }
    }

    private void didFinishUpdateBlocks(float blockH, float padding)
    {
        int temp = total;
        // n blocks with n-1 gaps: 4 blocks of 100 with padding 5 give 400+15 = 415.
        float totalH = temp * blockH + (temp - 1) * padding;
        setContentHeight(totalH);
    }

    public void createBlock(Friend f, int index)
    {
        StartCoroutine(_createBlock(f, index));
    }

    IEnumerator _createBlock(Friend f, int index)
    {
        // Because of this wait, the last-index check below runs after updateBlocks has set total
        // to its final value.
        yield return new WaitForSeconds(0.05f);

        Vector2 blockSize = templateBlock.GetSize();
        float padding = 5f;

        GameObject block = Instantiate(templateBlock) as GameObject;
        block.name = "Pending Friend " + (index + 1);
        block.transform.SetParent(displayPanel.transform);

        float x = 0f;
        // Rows step downward by block height plus padding, matching the formula in
        // didFinishUpdateBlocks.
        float y = index * -(blockSize.y + padding);

        block.transform.SetParent(displayPanel.transform);
        block.transform.localScale = new Vector2(1f, 1f);
        block.transform.localPosition = new Vector2(x, y);

        // update cust value
        MyCustValue custVal = block.GetComponent<MyCustValue>();
        // num1 is the index into dataList for doClickBlock; str1 is the uid for doAccept and
        // doDeny.
        custVal.num1 = index;
        custVal.str1 = f.uid;

        // update image
        Transform imgPanel = block.transform.Find("Image Panel");
        MyUtils.removeAllChildren(imgPanel);
        GameObject imgobj = f.monster.createImageObj(90f, null);
        imgobj.transform.SetParent(imgPanel);

        float imgSize = imgobj.GetWidth();
        // Shifting by half the width right and down puts the image's position half its size in
        // from the panel origin on both axes.
        imgobj.transform.localPosition = new Vector2(imgSize / 2, -imgSize / 2);

        // update name
        Transform lblName = block.transform.Find("Name");
        MyUtils.changeText(lblName, f.uid);

        block.SetActive(true);

        // if last index
        if (index == total - 1)
        {
            // Only the block whose index equals total-1 sets the content height.
            didFinishUpdateBlocks(blockSize.y, padding);
        }
    }

    public override void doClickBlock()
    {
        base.doClickBlock();

        GameObject selectedObj = EventSystem.current.currentSelectedGameObject;

        if (selectedObj != null)
        {
            this.selectedBlock = selectedObj;

            MyCustValue custVal = selectedObj.GetComponent<MyCustValue>();

            if (custVal != null)
            {
                // The stored index matches dataList only while the list is unchanged since the
                // last updateBlocks.
                int index = (int)custVal.num1;
                Friend f = dataList[index];

                scene.showMonsterInfo(f.monster);
            }
            else
            {
                MyUtils.logWarning("there is no text component");
            }
        }
        else
        {
            MyUtils.logWarning("there is no selected game object");
        }
    }

    public void doAccept()
    {
        SoundManager.playClickButton();

        string uid = UserPref.getUserId();
        string token = UserPref.getToken();
        GameObject selectedObj = MyUtils.getSelectedGUI();
        // The pressed button sits inside the block, so the uid is read from its parent's
        // MyCustValue.
        Transform parent = selectedObj.transform.parent;
        MyCustValue custVal = parent.GetComponent<MyCustValue>();
        string targetUid = custVal.str1;

        // Without a user id, token or target uid, nothing is sent and no feedback is given.
        if (uid != null && token != null && targetUid != null)
        {
            scene.showLoadingAnim(1f);
            scene.showMask();

            Singleton<ConnManager>.Instance.acceptFriend(uid, token, targetUid, (result, respCode, data) =>
            {
                scene.hideLoadingAnim();
                scene.hideMask();

                if (result)
                {
                    // remove from dataList
                    int index = 0;
                    
                    // Finds the position of targetUid; if it is absent the loop runs to the end,
                    // index equals Count and nothing is removed.
                    foreach (Friend f in dataList) 
                    {
                        if (f.uid == targetUid) 
                        {
                            break;
                        }

                        index++;
                    }

                    if (index < dataList.Count) 
                    {
                        dataList.RemoveAt(index);
                    }

                    // update data
                    IDictionary<string, JsonData> friendData = data.AsObject;
                    string fuid = friendData["uid"].AsString;
                    JsonData monsterData = friendData["monster_data"];
                    Monster m = Monster.getInstanceByJsonData(monsterData);
                                
                    Friend f1 = Friend.getInstance(fuid, m, 1);
                    TempData.instance.friendList.Add(f1);
                    TempData.instance.pendingFriendUidList.Remove(targetUid);

                    updateBlocks();

                    // update friend list of challenge scene
                    if (ChallengeScene.instance != null)
                    {
                        // Refreshes the challenge scene's friend dialog and pending count, but
                        // only when that scene exists.
                        ChallengeScene.instance.showFriendListDlg();
                        ChallengeScene.instance.updatePendingNum();
                    }

                    SoundManager.play("okay");
                }
                else if (respCode == 5)
                {
                    // Response code 5 gets the max-reached alert, with 30 passed into the message.
                    const int maxCount = 30;
                    string msg = MyUtils.getString("S_ALERT_ADD_FRIEND_FAILED_REACHES_MAX", maxCount);
                    scene.alert(msg);
                    SoundManager.playError();
                }
                else
                {
                    logWarning("remove friend failed! respCode: " + respCode);
                    scene.alert("S_ALERT_ADD_FRIEND_FAILED");
                    SoundManager.playError();
                }
            });
        }
    }

    public void doDeny()
    {
        SoundManager.playClickButton();

        string uid = UserPref.getUserId();
        string token = UserPref.getToken();
        GameObject selectedObj = MyUtils.getSelectedGUI();
        Transform parent = selectedObj.transform.parent;
        MyCustValue custVal = parent.GetComponent<MyCustValue>();
        string targetUid = custVal.str1;

        if (uid != null && token != null && targetUid != null)
        {
            scene.showLoadingAnim(1f);
            scene.showMask();

            // Denying sends the friend-removal request, then repeats doAccept's local cleanup
            // without adding anyone to the friend list.
            Singleton<ConnManager>.Instance.removeFriend(uid, token, targetUid, (result, respCode, data) =>
            {
                scene.hideLoadingAnim();
                scene.hideMask();

                if (result)
                {
                    // remove from dataList
                    int index = 0;
                    
                    foreach (Friend f in dataList) 
                    {
                        if (f.uid == targetUid) 
                        {
                            break;
                        }

                        index++;
                    }

                    if (index < dataList.Count) 
                    {
                        dataList.RemoveAt(index);
                    }
                    
                    TempData.instance.pendingFriendUidList.Remove(targetUid);

                    updateBlocks();

                    // update friend list of challenge scene
                    if (ChallengeScene.instance != null)
                    {
                        ChallengeScene.instance.showFriendListDlg();
                        ChallengeScene.instance.updatePendingNum();
                    }

                    SoundManager.play("discard_item");
                }
                else
                {
                    logWarning("remove friend failed! respCode: " + respCode);
                    SoundManager.playError();
                }
            });
        }
    }
}
