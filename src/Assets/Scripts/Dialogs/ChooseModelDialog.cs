/*
 * Shows the downloaded custom model images for one monster in a three-column grid, and lets the
 * player pick one as the monster's look or delete image files. show() stores the monster, turns
 * remove mode off, reads the monster's download directory into dataList, and then updateDisplay
 * builds the grid. Each grid block is built by its own delayed coroutine: slot 0 is a restore
 * block and slots 1 to n hold the files. doClickBlock reads the clicked block's MyCustValue to set
 * the monster's style and model name, and it may offer to copy the image into the monster's own
 * custom image file. The trashcan button toggles remove buttons on the file blocks, and doRemove
 * deletes a file and rebuilds the grid.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;

public class ChooseModelDialog : MyDialog
{
    public const int NUMBER_PER_PAGE = 9;
    /// <summary>
    /// Column count of the grid: a block at index i goes to column i % 3 and row i / 3.
    /// </summary>
    public const int NUMBER_PER_ROW = 3;

    public GameObject btnTrashcan;

    private Color blockColor;

    /// <summary>
    /// Number of file blocks, not counting the restore block; _createBlock compares each block's
    /// index to it to find the last block.
    /// </summary>
    private int total;
    /// <summary>
    /// -1 means no block is selected.
    /// </summary>
    private int selectedIdx = -1;
    private GameObject selectedBlock;
    private List<GameObject> blocks = new List<GameObject>();

    private List<FileInfo> dataList;
    private Monster monster;
    /// <summary>
    /// Remove mode flag; each block reads it when it is created, so a rebuilt grid keeps the
    /// current mode.
    /// </summary>
    private bool bShowRemoveButton;

    protected override void Awake()
    {
        base.Awake();

        // The template is hidden so only its clones show; _createBlock turns each clone on.
        templateBlock.SetActive(false);
        blockColor = templateBlock.GetComponent<Image>().color;
    }
    protected override void Start()
    {
        base.Start();
    }

    protected override void initText()
    {
        base.initText();

        string title = MyUtils.getString("S_CHOOSE_MODEL_DLG_TITLE");
        MyUtils.changeText(lblTitle, title);
    }

    public bool show(Monster m)
    {
        if (base.show(AnimationMode.Slide, true))
        {
            monster = m;
            // Every opening starts with remove buttons hidden, and the trashcan tint is reset
            // before any block reads the flag.
            bShowRemoveButton = false;
            updateTrashcanButton();
            loadData();
            updateDisplay();
            return true;
        }
        return false;
    }

    private void loadData()
    {
        // The list is replaced on every call, so a missing directory leaves it empty rather than
        // stale, and updateDisplay then shows the no-data label.
        dataList = new List<FileInfo>();

        string path = monster.getDownloadCustImageFilePath();
        DirectoryInfo dir = new DirectoryInfo(path);
        if (dir.Exists)
        {
            // Every file in the directory is taken, with no filter on name or type.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo f in files)
            {
                dataList.Add(f);
            }
        }
    }

    /// <summary>
    /// interval staggers block creation: file block i waits i * interval seconds, so with the
    /// default 0.01 the fifth file appears after 0.05 s.
    /// </summary>
    public void updateDisplay(float interval=0.01f)
    {
        MyUtils.removeAllChildren(displayPanel);

        displayPanel.transform.localPosition = new Vector2(0, 0);

        blocks.Clear();

        total = 0;
        // The restore block is always created, even with no files. Its coroutine only resumes
        // after its first yield, and by then total already holds the file count, so the last-block
        // check in _createBlock fires on the last file block, or on this block when there are
        // none.
        createBlock(null, 0, 0);
        if (dataList != null && dataList.Count > 0)
        {
            total = dataList.Count;
            int i = 1;
            foreach (FileInfo f in dataList)
            {
                float delay = i * interval;
                createBlock(f, delay, i++);
            }
        }
        else
        {
            // The no-data label is centered in the parent's visible area; y is negative because
            // the panel's content grows downward from its top-left corner.
            Vector2 areaSize = MyUtils.getBoundarySize(displayPanel.transform.parent);
            string noData = MyUtils.getString("S_NO_DATA");
            GameObject noDataObj = MyUtils.createTextGameObject(
                noData, MyColor.textColor, 32, TextAnchor.MiddleCenter);
            noDataObj.SetSize(new Vector2(400f, 50f));
            noDataObj.transform.SetParent(displayPanel.transform);
            noDataObj.transform.localPosition = new Vector2(areaSize.x / 2f, -areaSize.y / 2f);
            noDataObj.transform.localScale = Vector2.one;
        }
    }

    private void didFinishUpdateBlocks(float blockH, float gap)
    {
        // count includes the restore block. Example: total 4 gives count 5, so row = 1 + 1 = 2 and
        // the height is 2 * blockH + gap.
        int count = total + 1;
        int row = count / NUMBER_PER_ROW + (count % NUMBER_PER_ROW > 0 ? 1 : 0);
        float cHeight = row * blockH + (row-1) * gap;
        setContentHeight(cHeight);
    }

    private void disableButton(GameObject btn)
    {
        // Grays each child of the button as well as disabling the button; enableButton undoes
        // both.
        MyUtils.disableButton(btn);
        foreach (Transform t in btn.transform)
        {
            MyUtils.grayscale(t);
        }
    }
    private void enableButton(GameObject btn)
    {
        MyUtils.enableButton(btn);
        foreach (Transform t in btn.transform)
        {
            MyUtils.resetMaterial(t.gameObject);
        }
    }

    //--------------------------------------

    public void createBlock(FileInfo f, float delay, int index)
    {
        // Position depends only on index, so the blocks can finish in any order and still land in
        // the right cells.
        StartCoroutine(_createBlock(f, delay, index));
    }
    private IEnumerator _createBlock(FileInfo f, float delay, int index)
    {
        yield return new WaitForSeconds(delay);

        Vector2 areaSize = MyUtils.getBoundarySize(displayPanel);
        float panelH = areaSize.y;

        Vector2 blockSize = MyUtils.getBoundarySize(templateBlock);
        float padding = 10f;
        Vector2 pos = Vector2.zero;
        GameObject block = Instantiate(templateBlock);
        block.name = "Block";
        block.transform.SetParent(displayPanel.transform);

        float pw = (blockSize.x + padding);
        float ph = -(blockSize.y + padding);

        // Example: index 4 gives column 1 and row 1, so x = pw and y = -(blockSize.y + 10).
        float x = (index % NUMBER_PER_ROW) * pw;
        float y = (index / NUMBER_PER_ROW) * ph;
        block.transform.SetParent(displayPanel.transform);
        block.transform.localScale = new Vector2(1f, 1f);
        block.transform.localPosition = new Vector2(x, y);

        block.SetActive(true);

        blocks.Add(block);

        if (f != null)
        {
            Sprite custSprite = MyUtils.loadPNG2Sprite(f.FullName);
            // The file name's first character is parsed as the model style, so "2_m_..." gives
            // style 2; a non-digit logs an error and leaves the style at 0.
            string firstChar = f.Name.Substring(0, 1);
            int monsterStyle = 0;
            try
            {
                monsterStyle = int.Parse(firstChar);
            }
            catch (Exception e)
            {
                MyUtils.logError("get exception: " + e);
            }
            MyCustValue custVal = block.GetComponent<MyCustValue>();
            // doClickBlock and doRemove read these back: num1 is the grid index, num2 is the style
            // and str1 is the file name.
            custVal.num1 = index;
            custVal.num2 = monsterStyle;
            custVal.str1 = f.Name; // file name

            GameObject picPanel = block.transform.Find("Picture Panel").gameObject;
            float panelSize = MyUtils.getBoundarySize(picPanel).x;

            GameObject custImgObj = picPanel.transform.Find("Cust Image").gameObject;
            float picSize = MyUtils.getBoundarySize(custImgObj).x;

            // With a style above 0, the monster's stock image is drawn under the custom image;
            // SetAsLastSibling keeps the custom image on top of it.
            if (monsterStyle > 0)
            {
                // show original image
                GameObject picObj = Monster.createImageObjByType(monster.type, monsterStyle, Color.white, picSize);
                picObj.transform.SetParent(picPanel.transform);
                picObj.transform.localPosition = new Vector2(panelSize / 2f, -panelSize / 2f);
            }

            MyUtils.changeSprite(custImgObj, custSprite);
            MyUtils.setOpacity(custImgObj, 1f);
            custImgObj.transform.SetAsLastSibling(); // show this image on top
        }
        else
        {
            GameObject picPanel = block.transform.Find("Picture Panel").gameObject;
            GameObject custImgObj = picPanel.transform.Find("Cust Image").gameObject;

            Sprite sprite = MyUtils.getSpriteFromSheet("icon_xxx", null);
            MyUtils.changeSprite(custImgObj, sprite);
            MyUtils.setColor(custImgObj, MyColor.red);
            MyUtils.setOpacity(custImgObj, 1f);

            // doSwitchRemoveButton uses this name to skip the restore block.
            block.name = "Restore Block";
        }

        GameObject btnRemove = block.transform.Find("Remove Button").gameObject;
        btnRemove.SetActive(bShowRemoveButton);

        // The content is resized after every block, so the scroll area grows while the blocks are
        // still appearing.
        float descH = MyUtils.getActualHeight(content);
        RectTransform cprt = content.GetComponent<RectTransform>();
        cprt.sizeDelta = new Vector2(cprt.sizeDelta.x, descH);
        cprt.SetLeftTopPosition(new Vector2(0, -3f));

        // Only the block whose index equals total sets the final content height.
        if (index == total)
        {
            didFinishUpdateBlocks(blockSize.y, padding);
        }
    }


    private GameObject getBlockByIndex(int index)
    {
        // Walks the panel's children in order; returns null when index is past the last child.
        int i = 0;
        foreach (Transform t in displayPanel.transform)
        {
            if (i == index)
            {
                return t.gameObject;
            }
            i++;
        }
        return null;
    }

    public override void doClickBlock()
    {
        base.doClickBlock();

        selectedIdx = -1;
        selectedBlock = null;
        GameObject selectedObj = EventSystem.current.currentSelectedGameObject;
        if (selectedObj != null)
        {
            // The selected object is the block's clickable child, so its parent is the block.
            GameObject block = selectedObj.transform.parent.gameObject;
            selectedBlock = block;
            MyCustValue custVal = block.GetComponent<MyCustValue>();
            selectedIdx = custVal.num1;
            monster.custModelName = custVal.str1;
            // The model name and hasCustImage are set from the block before the branch below
            // decides the style.
            monster.hasCustImage = false;

            if (selectedIdx == 0)
            {
                // For the restore block the current style is kept, unless it is 0.
                if (monster.style == 0)
                {
                    monster.style = 1;  // default type when no model
                }
            }
            else if (!string.IsNullOrEmpty(monster.custModelName))
            {
                monster.style = custVal.num2;   // the model type

                // The guid is cut out of the file name, and CompareTo returns 0 only when it
                // equals this monster's guid.
                string orgGuid = getOrgMonsterGuid(monster.custModelName);
                if (monster.guid.CompareTo(orgGuid) == 0)   // 表示是剛從亞空間下載回來的、還沒存成客製化圖片的的那一隻
                {
                    confirmCopyFile();
                }
            }

            SoundManager.play("cast_magic_5");
            // The dialog hides right away; any copy runs later in the confirm callback, which
            // still uses selectedBlock.
            hide();

            if (GameScene.instance != null)
            {
                GameScene.instance.updatePresentMonster(monster);
                GameScene.instance.monsterInfoDlg.updateDisplay();

                bool bVisible = GameScene.instance.monsterListDlg.isVisible();
                GameScene.instance.updateMonsterListDialogDisplay(bVisible);
            }
        }
        else
        {
            MyUtils.logWarning("there is no selected game object");
        }
    }

    // copy to cust modeling 
    private void confirmCopyFile()
    {
        if (selectedBlock != null)
        {
            // doCopyFile is passed as the callback for the confirmation.
            scene.confirm("S_CONFIRM_MODELING_SET_AS_CUST_IMAGE", doCopyFile);
        }
        else
        {
            logWarning("there is no selected block!");
        }
    }
    private void doCopyFile()
    {
        // Uses the sprite that _createBlock loaded from the file onto the block's Cust Image.
        GameObject picPanel = selectedBlock.transform.Find("Picture Panel").gameObject;
        GameObject custImgObj = picPanel.transform.Find("Cust Image").gameObject;
        Image image = custImgObj.GetComponent<Image>();
        saveCustImageFile(image.sprite);
    }

    private string getOrgMonsterGuid(string filename)
    {
        string ret = null;
        if (filename != null)
        {
            // example: 2_m_f2f164fe-2e05-467f-9a52-9b8141e89eca.png
            int mIdx = filename.IndexOf("m_") + 2;
            int eIdx = filename.IndexOf(".png");
            // Example: "2_m_abc.png" gives mIdx 2 + 2 = 4 and eIdx 7, so the result is "abc".
            ret = filename.Substring(mIdx, eIdx - mIdx);
        }
        return ret;
    }

    protected void saveCustImageFile(Sprite sprite)
    {
        // SAVE
        string dirPath = GameData.getUserDataDirPath();
        DirectoryInfo dir = new DirectoryInfo(dirPath);
        // Creates the user data directory first, so writing the file does not fail on a first
        // save.
        if (dir != null && !dir.Exists)
        {
            dir.Create();
        }
        Texture2D tex = MyUtils.readTextureFromSprite(sprite);
        byte[] imgData = tex.EncodeToPNG();
        // The temporary texture is destroyed as soon as its PNG bytes are in hand.
        Destroy(tex);
        string filePath = monster.getCustImageFilePath();
        if (filePath != null)
        {
            MyUtils.writeBinaryFile(filePath, imgData);
        }
        else
        {
            logWarning("filePath is null!");
        }
    }

    public void doRemove()
    {
        GameObject selectedObj = EventSystem.current.currentSelectedGameObject;
        if (selectedObj != null)
        {
            GameObject block = selectedObj.transform.parent.gameObject;
            // The block is captured by the delegate, so the file name is read only when the player
            // confirms.
            scene.confirm("S_CONFIRM_REMOVE_MODELING",
                delegate () {
                    MyCustValue custVal = block.GetComponent<MyCustValue>();
                    string filename = custVal.str1;

                    string dirPath = monster.getDownloadCustImageFilePath();
                    string filePath = dirPath + "/" + filename;
                    MyUtils.deleteFile(filePath);
                    SoundManager.play("drop_something");
                    // After the delete, the directory is read again and the grid rebuilt, and the
                    // selection is cleared because grid indexes may have shifted.
                    loadData();
                    updateDisplay();
                    selectedIdx = -1;
                    selectedBlock = null;
                });
        }
        else
        {
            logWarning("there is no selected block!");
        }
    }

    public void doSwitchRemoveButton()
    {
        SoundManager.playClickButton();
        bShowRemoveButton = !bShowRemoveButton;
        foreach (GameObject block in blocks)
        {
            if (block.name != "Restore Block")
            {
                GameObject btnRemove = block.transform.Find("Remove Button").gameObject;
                btnRemove.SetActive(bShowRemoveButton);
            }
        }
        updateTrashcanButton();
    }
    private void updateTrashcanButton()
    {
        GameObject img = btnTrashcan.transform.Find("Image").gameObject;
        // Blue tint while remove mode is on, white otherwise.
        Color col = bShowRemoveButton ? new Color32(90, 200, 255, 255) : new Color32(255, 255, 255, 255);
        MyUtils.setColor(img, col);
    }
}
