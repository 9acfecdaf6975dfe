/*
 * Lists saved game records for the player to load: either local save files, or remote backups
 * passed in by the caller. Each show overload sets bRemoteData first so initText picks the right
 * title, then builds blocks from the template, stacked downward. A block's button text holds the
 * file path or the record key. doSelectRecord highlights the block, reads that text back and asks
 * for confirmation. The confirm callbacks then load the file from disk or fetch the record from
 * the server, reset cached data and refresh the main scene; cancelling or confirming restores the
 * block's colour.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class RecordDialog : MyDialog
{
    /// <summary>
    /// Record key parsed from the tapped block in remote mode and read by confirmedLoadFromServer.
    /// </summary>
    int selectedPkey;
    GameObject selectedBlock;
    /// <summary>
    /// The template's own colour, captured when blocks are built and used to restore a highlighted
    /// block.
    /// </summary>
    Color blockColor;
    Color selectedBlockColor = new Color32(58, 200, 212, 255);
    List<GameRecord> remoteRecordList;
    /// <summary>
    /// Decides the title, the block text and which confirm callback doSelectRecord uses.
    /// </summary>
    bool bRemoteData;
    /// <summary>
    /// Path taken from the tapped block in local mode and read by confirmedLoadFromLocal.
    /// </summary>
    string localFilePath;
    static MyUtils.MyCallback cachedCallback;

    public RecordDialog() : base()
    {
    }

    protected override void Awake()
    {
        base.Awake();
        
        templateBlock.SetActive(false);
    }

    public bool show()
    {
        // Reset here because a previous remote show leaves it true.
        bRemoteData = false;

        // initText runs before base.show, so the title matches the mode when the dialog appears.
        initText();

        if (base.show(AnimationMode.Slide))
        {
            initLocalRecords();
            return true;
        }

        return false;
    }

    public bool show(List<GameRecord> aRecordList)
    {
        // A null list opens nothing and returns false, leaving the mode unchanged.
        if (aRecordList != null)
        {
            remoteRecordList = aRecordList;
            bRemoteData = true;

            initText();

            if (base.show(AnimationMode.Slide))
            {
                initRemoteRecords();
                return true;
            }
        }

        return false;
    }

    protected override void initText()
    {
        string strId = bRemoteData ? "S_RECORD_DLG_TITLE_REMOTE" : "S_RECORD_DLG_TITLE";
        string titleStr = MyUtils.getString(strId);
        MyUtils.changeText(this.lblTitle, titleStr);
    }

    /// <summary>
    /// Creates the records.
    /// </summary>
    private void initLocalRecords()
    {
        float blockY = 0f;
        float padding = 10f;
        int i = 0;
        Vector2 blockSize = templateBlock.GetSize();
        Image img = templateBlock.GetComponent<Image>();
        blockColor = img.color;

        MyUtils.removeAllChildren(displayPanel);

        FileInfo[] files = GameData.getFileList(true);

        // A null file list is handled like an empty one: no blocks, and the empty message.
        if (files != null) 
        {
            foreach (FileInfo f in files)
            {
                float blockX = 0f;
                // Each row sits block height plus 10 below the previous one.
                float blockY1 = i * -(blockSize.y + padding);

                GameObject block = Instantiate(templateBlock) as GameObject;
                block.name = "Record " + i;
                block.transform.SetParent(displayPanel.transform);

                block.transform.localScale = new Vector2(1f, 1f);
                block.transform.localPosition = new Vector2(blockX, blockY1);

                // set recordCell left and right position
                RectTransform rt = block.GetComponent<RectTransform>();
                // Zeroing the horizontal offsets puts the block's left and right edges on its
                // anchors, so its width follows the anchors, not the template's offsets.
                rt.offsetMin = new Vector2(0, rt.offsetMin.y);
                rt.offsetMax = new Vector2(0, rt.offsetMax.y);

                block.SetActive(true);

                // update file name
                Transform content = block.transform.Find("Button");
                // The full path becomes the button text; doSelectRecord reads it back as
                // localFilePath.
                MyUtils.changeText(content, f.FullName);

                // update number
                Transform pkeyText = block.transform.Find("Title");
                string timeStr = MyUtils.getTimestamp(f.CreationTime);
                string displayStr = MyUtils.getString("S_SAVE_TIME", timeStr);
                MyUtils.changeText(pkeyText, displayStr);

                // After the loop this is the bottom edge of the last block: three blocks of 60
                // with padding 10 give 140+60 = 200.
                blockY = -blockY1 + blockSize.y;

                i++;
            }
        }

        if (i == 0)
        {
            // Shown after 0.1 seconds; in this case the content height stays 0.
            MyUtils.delayProcess(0.1f, showEmptyMessage);
        }

        setContentHeight(blockY);

        displayPanel.transform.localPosition = new Vector2(0f, 0f);
    }
    
    private void initRemoteRecords()
    {
        float blockY = 0f;
        float padding = 10f;
        int i = 0;
        Vector2 blockSize = templateBlock.GetSize();
        Image img = templateBlock.GetComponent<Image>();
        blockColor = img.color;

        MyUtils.removeAllChildren(displayPanel);

        List<GameRecord> records = remoteRecordList;

        foreach (GameRecord gr in records)
        {
            float blockX = 0f;
            float blockY1 = i * -(blockSize.y + padding);

            GameObject block = Instantiate(templateBlock) as GameObject;
            block.name = "Record " + i;
            block.transform.SetParent(displayPanel.transform);
            
            block.transform.localScale = new Vector2(1f, 1f);
            block.transform.localPosition = new Vector2(blockX, blockY1);

            // set recordCell left and right position
            RectTransform rt = block.GetComponent<RectTransform>();
            rt.offsetMin = new Vector2(0, rt.offsetMin.y);
            rt.offsetMax = new Vector2(0, rt.offsetMax.y);

            block.SetActive(true);

            // update file name
            Transform content = block.transform.Find("Button");
            // The record key becomes the button text and is parsed back with int.TryParse when a
            // block is selected.
            MyUtils.changeText(content, gr.pkey.ToString());

            // update number
            Transform txtPanel = block.transform.Find("Title");
            string timeStr = gr.getLocalCreatedTime();
            string displayStr = MyUtils.getString("S_BACKUP_TIME", timeStr);
            MyUtils.changeText(txtPanel, displayStr);

            // The same bottom-edge height as in the local list.
            blockY = -blockY1 + blockSize.y;

            i++;
        }

        if (i == 0)
        {
            MyUtils.delayProcess(0.1f, showEmptyMessage);
        }

        setContentHeight(blockY);

        displayPanel.transform.localPosition = new Vector2(0f, 0f);
    }

    public void doSelectRecord()
    {
        GameObject selectedObj = EventSystem.current.currentSelectedGameObject;

        if (selectedObj != null)
        {
            // reset previous selected block background color
            if (selectedBlock != null)
            {
                // Only one block is highlighted at a time: the previous one gets the template
                // colour back first.
                MyUtils.setColor(this.selectedBlock, blockColor);
            }

            // The selected object is the button; its parent is the block that holds the Title
            // text.
            GameObject block = selectedObj.transform.parent.gameObject;

            if (block)
            {
                selectedBlock = block;
                MyUtils.setColor(selectedBlock, selectedBlockColor);
            }

            Text txt = selectedObj.GetComponent<Text>();

            if (txt != null)
            {
                if (bRemoteData)
                {
                    int pkey = 0;
                    
                    // Button text that is not an integer logs a warning and opens no confirmation,
                    // and the block stays highlighted.
                    if (int.TryParse(txt.text, out pkey))
                    {
                        GameObject titleObject = selectedObj.transform.parent.Find("Title").gameObject;
                        string timeStr = titleObject.GetComponent<Text>().text;

                        this.selectedPkey = pkey;
                        // The title's line breaks are stripped before it is put into the
                        // confirmation text.
                        string msgStr = MyUtils.removeCRLF(timeStr);
                        string msgStr1 = MyUtils.getString("S_CONFIRM_LOAD_FROM_SERVER", msgStr);
                        this.scene.confirm(msgStr1, this.confirmedLoadFromServer, this.cancelSelection);
                    }
                    else
                    {
                        MyUtils.logWarning("cannot parse text to number");
                    }
                }
                else
                {
                    this.localFilePath = txt.text;

                    GameObject titleObject = selectedObj.transform.parent.Find("Title").gameObject;
                    string timeStr = titleObject.GetComponent<Text>().text;
                    string msgStr = MyUtils.removeCRLF(timeStr);
                    string msgStr1 = MyUtils.getString("S_CONFIRM_LOAD_FROM_LOCAL", msgStr);
                    this.scene.confirm(msgStr1, this.confirmedLoadFromLocal, this.cancelSelection);
                }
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
    
    private void confirmedLoadFromServer()
    {
        // The highlight is cleared first, so it is reset even if the credential check below
        // returns early.
        if (this.selectedBlock != null)
        {
            MyUtils.setColor(this.selectedBlock, blockColor);
            this.selectedBlock = null;
        }
    
        string uid = UserPref.getUserId();
        string token = UserPref.getToken();

        // Missing or empty credentials stop here with an alert, before any loading state is shown.
        if (string.IsNullOrEmpty(uid) || string.IsNullOrEmpty(token))
        {
            this.scene.alert("S_ALERT_CANNOT_ACCESS_UID");
            return;
        }

        this.scene.showLoadingAnim(2f);
        this.scene.showAlertMask();

        // hide data dialog
        if (MainScene.instance != null)
        {
            // The data dialog is hidden before the request goes out, whatever the outcome.
            MainScene.instance.hideDataDialog();
        }

        // load record data from server
        Singleton<ConnManager>.Instance.loadRecord(uid, token, this.selectedPkey, (result, respCode, data) =>
        {
            this.scene.hideLoadingAnim();
            this.scene.hideAlertMask();

            if (result && data != null)
            {
                // Parsing waits one slide-animation duration after the response arrives.
                MyUtils.delayProcess(ANIM_DURATION_SLIDE, () => {
                    // After a successful parse, these run in order: didLoadDataFromServer, save,
                    // last-load-time update, TempData reset, main display refresh.
                    if (GameData.parseJsonData(data))
                    {
                        this.scene.alert("S_ALERT_LOAD_DATA_SUCCESS");

                        MyUtils.delayProcess(0.1f, () => {
                            SoundManager.play("say_yes");
                        });

                        // global action
                        if (MainScene.instance != null)
                        {
                            MainScene.instance.didLoadDataFromServer();
                        }

                        GameData.save();
                        UserPref.updateLastLoadDataTime();

                        // reset temp data
                        TempData.reset();

                        // update main display
                        if (MainScene.instance != null)
                        {
                            MainScene.instance.updateDisplay();
                        }
                    }
                    else
                    {
                        // A parse failure reports the fixed code 9000, while a failed request
                        // below reports the server's response code.
                        string msgStr = MyUtils.getString("S_ALERT_LOAD_DATA_FAILED", 9000);
                        this.scene.alert(msgStr);
                        SoundManager.playError();
                    }
                });
            }
            else
            {
                string msgStr = MyUtils.getString("S_ALERT_LOAD_DATA_FAILED", respCode);
                this.scene.alert(msgStr);
                SoundManager.playError();
            }
        });
    }

    private void confirmedLoadFromLocal()
    {
        if (this.selectedBlock != null)
        {
            MyUtils.setColor(this.selectedBlock, blockColor);
            this.selectedBlock = null;
        }

        // hide data dialog
        if (MainScene.instance != null)
        {
            MainScene.instance.hideDataDialog();
        }

        log("########## localFilePath: " + localFilePath);
        
        if (localFilePath != null)
        {
            // A null result is treated as failure and reported with code -1.
            GameData gData = GameData.load(localFilePath, true);

            if (gData != null)
            {
                this.scene.hideMask();
                this.scene.alert("S_ALERT_LOAD_DATA_SUCCESS");

                MyUtils.delayProcess(0.1f, () => {
                    SoundManager.play("say_yes");
                });

                // reset temp data
                TempData.reset();

                // update main display
                if (MainScene.instance != null)
                {
                    MainScene.instance.updateDisplay();
                }
            }
            else
            {
                string msgStr = MyUtils.getString("S_ALERT_LOAD_DATA_FAILED", -1);
                this.scene.alert(msgStr);
                SoundManager.playError();
            }
        }
        else
        {
            logWarning("there is no file path!");
            return;
        }
    }

    private void cancelSelection()
    {
        // Called on the confirm dialog's cancel path; it restores the colour and clears the
        // selection so the next tap starts fresh.
        if (this.selectedBlock != null)
        {
            MyUtils.setColor(this.selectedBlock, blockColor);
            this.selectedBlock = null;
        }
    }
};
