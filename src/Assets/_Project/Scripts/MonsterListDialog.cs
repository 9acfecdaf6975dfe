/*
 * Shows a scrollable grid of monster blocks whose data source, title, header buttons and click
 * behaviour depend on the Function mode set through setFunction before show. show calls
 * updateDisplay, which picks the source list, copies it into remainList, sorts the copy by the
 * saved SortingMode and starts the showNextData coroutine. That coroutine builds one block from
 * the head of remainList, removes it, waits a frame and starts itself again until the list is
 * empty, growing the content height as it goes. The total field is the running block count these
 * steps share to place each block in its grid cell, and the click, long-press and view-info
 * handlers later find and restyle the built blocks by child name.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Blocks are clones of templateBlock placed under displayPanel, and many methods find their parts
/// by fixed child names such as "Level Panel", "Picture" or "Max Symbol", so renaming those in the
/// template breaks the lookups.
/// </summary>
public class MonsterListDialog : MyDialog
{
    /// <summary>
    /// Chooses where the list comes from and what a left click does; a mode with no case in show
    /// gets an empty title, and one with no case in didLeftClickMonsterBlock only records the
    /// selection and plays the click sound.
    /// </summary>
    public enum Function
    {
        Unknown,
        Normal,
        Handbook,
        PickTeammate,
        PickBlacklist,
        ForChest,
        Drawing,
        Reincarnation,
        Customize,
        ChooseLeader,

    }

    /// <summary>
    /// Order matters: doSorting steps through these values and wraps back to Default on reaching
    /// MAX, which serves only as the wrap marker.
    /// </summary>
    public enum SortingMode
    {
        Default,
        Favorite,
        GrowPts,
        Level,
        Race,

        MAX,

    }

    public GameObject btnViewInfo;
    public GameObject btnSorting;

    /// <summary>
    /// Current mode, read by show, updateDisplay, showNextData and the click handlers.
    /// </summary>
    protected Function func;
    protected Monster selectedMonster = null;
    protected MonsterBlock selectedBlock = null;

    protected List<Monster> dataList = null;  // data list before sorting and functiong mode
    protected List<Monster> remainList = null;  // data list for dynamic showing, it's a copy of dataList
    protected int total = 0;    // count of the data showing on this dialog
    protected bool bShowingInfo = false;
    /// <summary>
    /// Loaded from UserPref in Awake and saved on every doSorting, so the choice carries over
    /// between openings.
    /// </summary>
    protected SortingMode sortingMode = 0;
    /// <summary>
    /// Set by doSorting and cleared by didFinishShowData when showNextData finds remainList empty.
    /// </summary>
    protected bool bSorting = false;

    /// <summary>
    /// Equipment whose blacklist is read and edited in PickBlacklist mode; it has to be set before
    /// the dialog is shown in that mode, because showNextData calls it without a null check.
    /// </summary>
    public Equipment relatedEq = null;

    /// <summary>
    /// Dirty flag for the grid: setFunction sets it on a mode change, and show sets it and clears
    /// it once it has rebuilt.
    /// </summary>
    public bool bUpdateDisplay = true;
    /// <summary>
    /// Picture opacity that showNextData applies to each newly built block.
    /// </summary>
    protected float picOpacity = 1f;

    public MonsterListDialog() : base() { }

    protected override void Awake()
    {
        base.Awake();

        // The template stays hidden; only its clones are shown.
        templateBlock.SetActive(false);

        // The stored int is cast straight to the enum; a value outside the range falls into the
        // default case of both sorting switches and behaves like Default.
        sortingMode = (SortingMode)UserPref.getMonsterListSortingMode();
    }

    public void setFunction(Function aFunc)
    {
        // Only an actual change of mode marks the grid dirty.
        if (func != aFunc)
        {
            func = aFunc;
            bUpdateDisplay = true;
        }
    }

    public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true)
    {
        // The base call decides whether the dialog actually opens; when it returns false nothing
        // here runs and false is returned.
        if (base.show(mode, bPlaySoundEffect))
        {
            // Only Normal and Handbook restyle the background, buttons and icon; the other modes
            // keep whatever the previous show left.
            GameObject bg = this.transform.Find("BG").gameObject;
            if (func == Function.Normal)
            {
                MyUtils.setColor(bg, MyColor.teal);
                btnViewInfo.SetActive(true);
                btnSorting.SetActive(true);

                Sprite sprite = MyUtils.getSpriteFromSheet("btn_customers", null);
                MyUtils.changeSprite(this.icon, sprite);
                adjustIconSize();
            }
            else if (func == Function.Handbook)
            {
                MyUtils.setColor(bg, new Color32(166, 212, 157, 255));
                btnViewInfo.SetActive(false);
                btnSorting.SetActive(false);

                Sprite sprite = MyUtils.getSpriteFromSheet("store_handbook", "store_atlas");
                MyUtils.changeSprite(this.icon, sprite);
                adjustIconSize();
            }

            string title = string.Empty;
            int num = 0;
            switch (func)
            {
                case Function.Normal:
                    num = GameData.instance.getCustomers().Count;
                    title = MyUtils.getString("S_MONSTER_LIST_DLG_TITLE");
                    break;
                case Function.Handbook:
                    title = MyUtils.getString("S_MONSTER_LIST_DLG_TITLE_HANDBOOK");
                    break;

                case Function.PickBlacklist:
                case Function.ForChest:
                    title = MyUtils.getString("S_EQ_SETTINGS_DLG_TITLE");
                    break;

                case Function.Drawing:
                    title = MyUtils.getString("S_MONSTER_LIST_DLG_TITLE_DRAWING");
                    break;

                case Function.Reincarnation:
                    title = MyUtils.getString("S_MONSTER_LIST_DLG_TITLE_REINCARNATION");
                    break;

                case Function.Customize:
                    title = MyUtils.getString("S_MONSTER_LIST_DLG_TITLE_CUSTOMIZE");
                    break;

                case Function.ChooseLeader:
                    title = MyUtils.getString("S_MONSTER_LIST_DLG_TITLE_CHOOSE_LEADER", new string[]{ MyUtils.getString("S_CHALLENGE_LEADER") });
                    break;
            }

            float left = MyUtils.getRTLeft(lblTitle);
            // Handbook mode hides both header buttons and uses a smaller right inset, giving the
            // title more width; the current left inset is kept.
            float right = (func == Function.Handbook) ? 65f : 230f;
            MyUtils.setRTLeftRight(lblTitle, left, right);

            string fmt = title;
            MyUtils.changeText(lblTitle, fmt);

            // The flag is forced on here, so each show rebuilds the grid from fresh data and
            // starts in the stats view with a white info button.
            bUpdateDisplay = true;
            bShowingInfo = false;
            if (btnViewInfo != null)
            {
                MyUtils.setColor(btnViewInfo, MyColor.white);
            }
            if (bUpdateDisplay)
            {
                updateDisplay();
                updateSortingSymbol();
                bUpdateDisplay = false;
            }
            else if (remainList.Count > 0)
            {
                StartCoroutine(showNextData());
            }
            else
            {
                didFinishShowData();
            }

            // Moves the scroll content back to its origin after the rebuild starts.
            displayPanel.transform.localPosition = new Vector2(0, 0);

            return true;
        }
        return false;
    }

    public override void doClose(AnimationMode mode = AnimationMode.Unknown)
    {
        base.doClose(mode);

        // When tutorials are enabled, closing the dialog triggers a tutorial step.
        if (scene.bTutorialEnabled)
        {
            scene.showTutorial(61);
        }
    }

    public void updateDisplay()
    {
        // Old blocks are removed and any running showNextData chain is stopped first, so an
        // earlier build cannot keep adding blocks from its stale list.
        MyUtils.removeAllChildren(displayPanel);
        StopAllCoroutines();

        if (func == Function.Handbook)
        {
            // Handbook lists every creature, ForChest starts with an empty list, and every other
            // mode lists the player's customers.
            dataList = Monster.getAllCreatures();
        }
        else if (func == Function.ForChest)
        {
            dataList = new List<Monster>();
        }
        else
        {
            dataList = GameData.instance.getCustomers();
        }
        // remainList is a new list, so sorting it and removing entries as blocks are built leaves
        // dataList and its source untouched.
        remainList = new List<Monster>(dataList);

        total = 0;
        if (remainList.Count > 0)
        {
            // Handbook keeps the source order; sorting applies to every other mode.
            if (func != Function.Handbook)
            {
                switch (sortingMode)
                {
                    default:
                    case SortingMode.Default:
                        break;

                    case SortingMode.Favorite:
                        // Each comparer compares b to a, giving descending order: favourites
                        // first, then the highest grow points, highest level or highest race
                        // value. List.Sort is not stable, so ties need not keep their previous
                        // order.
                        remainList.Sort((a, b) => { int ai = a.bFavorite ? 1 : 0; int bi = b.bFavorite ? 1 : 0; return bi.CompareTo(ai); });
                        break;

                    case SortingMode.GrowPts:
                        remainList.Sort((a, b) => { float ap = a.getTotalGrowlPoints(); float bp = b.getTotalGrowlPoints(); return bp.CompareTo(ap); });
                        break;

                    case SortingMode.Level:
                        remainList.Sort((a, b) => { return b.level.CompareTo(a.level); });
                        break;

                    case SortingMode.Race:
                        remainList.Sort((a, b) => { return b.type.CompareTo(a.type); });
                        break;
                }
            }
            // Blocks are built one per frame by the coroutine rather than all at once.
            StartCoroutine(showNextData());
        }
        else
        {
            // With no data the empty message is shown and no coroutine runs, so didFinishShowData
            // is not called on this path.
            showEmptyMessage();
        }
    }

    private void updateSortingSymbol()
    {
        // Without a sorting button assigned there is nothing to update.
        if (btnSorting == null)
        {
            return;
        }

        GameObject imgSymbol = btnSorting.transform.Find("Image").gameObject;
        GameObject lbl = btnSorting.transform.Find("Text").gameObject;

        // The icon and the label are both hidden first, then exactly one of them is turned on for
        // the current mode.
        imgSymbol.SetActive(false);
        lbl.SetActive(false);

        switch (sortingMode)
        {
            // Default, together with any out-of-range value, shows a text label instead of an
            // icon.
            default:
            case SortingMode.Default:
                MyUtils.changeText(lbl, "Time");
                lbl.SetActive(true);
                break;

            case SortingMode.Favorite:
                {
                    Sprite sprite = MyUtils.getSpriteFromSheet("icon_favorite", null);
                    MyUtils.changeSprite(imgSymbol, sprite);
                    MyUtils.setColor(imgSymbol, MyColor.red);
                    imgSymbol.SetActive(true);
                }
                break;

            case SortingMode.GrowPts:
                {
                    Sprite sprite = MyUtils.getSpriteFromSheet("icon_star", null);
                    MyUtils.changeSprite(imgSymbol, sprite);
                    MyUtils.setColor(imgSymbol, MyColor.yellow);
                    imgSymbol.SetActive(true);
                }
                break;

            case SortingMode.Level:
                MyUtils.changeText(lbl, "LV");
                lbl.SetActive(true);
                break;

            case SortingMode.Race:
                MyUtils.changeText(lbl, "Race");
                lbl.SetActive(true);
                break;
        }
    }

    protected virtual IEnumerator showNextData()
    {
        RectTransform cprt = displayPanel.GetComponent<RectTransform>();
        float cw = cprt.sizeDelta.x;

        // Handbook uses four columns, the other modes five.
        int numberPerRow = 5;
        if (func == Function.Handbook)
        {
            numberPerRow = 4;
        }

        // Cells are square and sized by integer division of the panel width, and the leftover
        // pixels become gapX, shared among the gaps between columns. A panel 503 wide with five
        // columns gives width 100, a leftover of 3 and gapX 0.75.
        int width = ((int)cw / numberPerRow);
        int height = width;
        float gapX = (cw - (width * numberPerRow)) / (numberPerRow - 1);

        if (remainList != null && remainList.Count > 0)
        {
            // Each run builds only the head of remainList and removes it further down, so the list
            // shrinks by one entry per frame.
            Monster m = remainList[0];

            GameObject gobj = GameObject.Instantiate(templateBlock);
            gobj.name = "MonsterBlock";
            gobj.transform.SetParent(displayPanel.transform);
            gobj.SetActive(true);

            MonsterBlock block = gobj.GetComponent<MonsterBlock>();
            // The block keeps its Monster so that the click handlers and getBlockByData can get
            // back to the data.
            block.dataobj = m;

            float displaySize = width;
            // The picture is sized to the cell width and made the first child, so the block's
            // overlays draw on top of it.
            GameObject picture = m.createImageObj(displaySize, "Picture", false);
            if (picture != null)
            {
                picture.transform.SetParent(gobj.transform);
                picture.transform.SetAsFirstSibling();

                RectTransform rtImg = picture.GetComponent<RectTransform>();
                rtImg.localScale = new Vector2(1f, 1f);

                float padding = 3f;
                float offsetY = 10;
                // After a 3-unit inset on every side both edges move up by 10: the bottom sits 13
                // above the cell's bottom and the top 7 above its top.
                rtImg.offsetMin = new Vector2(padding, padding + offsetY);
                rtImg.offsetMax = new Vector2(-padding, -padding + offsetY);

                // In the handbook, a race that is not unlocked also has its block marked locked,
                // which the left-click handler turns into an error growl instead of opening the
                // handbook page.
                if (func == Function.Handbook && !GameData.instance.isUnlockedCreatureType(m.type))
                {
                    // Make a blank picture for the locked races.
                    MyUtils.fillColor(picture.transform.Find("Body").gameObject);
                    MyUtils.fillColor(picture.transform.Find("Head").gameObject);

                    block.bLocked = true;
                }

                GameObject lvPanel = gobj.transform.Find("Level Panel").gameObject;
                GameObject lblLv = lvPanel.transform.Find("Text").gameObject;
                if (lblLv != null)
                {
                    // Level and money panels are hidden in the handbook; in other modes their text
                    // shows only in the stats view.
                    if (func == Function.Handbook)
                    {
                        lvPanel.gameObject.SetActive(false);
                    }
                    else
                    {
                        string fmt = "Lv " + m.level;
                        MyUtils.changeText(lblLv, fmt);

                        lblLv.gameObject.SetActive(!bShowingInfo);
                    }
                }
                else
                {
                    MyUtils.logWarning("cannot find level text object");
                }

                GameObject moneyPanel = gobj.transform.Find("Money Panel").gameObject;
                GameObject lblMoney = moneyPanel.transform.Find("Text").gameObject;
                if (lblMoney != null)
                {
                    if (func == Function.Handbook)
                    {
                        moneyPanel.gameObject.SetActive(false);
                    }
                    else
                    {
                        string fmt = "" + m.money;
                        MyUtils.changeText(lblMoney, fmt);

                        lblMoney.gameObject.SetActive(!bShowingInfo);
                    }
                }
                else
                {
                    MyUtils.logWarning("cannot find level text object");
                }

                // Favorite symbol
                Transform iconFavorite = gobj.transform.Find("Favorite Icon");
                if (iconFavorite != null)
                {
                    if (func == Function.Handbook)
                    {
                        iconFavorite.gameObject.SetActive(false);
                    }
                    else
                    {
                        iconFavorite.gameObject.SetActive(m.bFavorite);
                    }
                }
                else
                {
                    MyUtils.logWarning("cannot find favorite icon object");
                }

                // Stronger symbol
                GameObject iconStronger = gobj.transform.Find("Stronger Icon").gameObject;
                // The super icon replaces the stronger icon when isSuper is also true.
                if (m.isStronger())
                {
                    iconStronger.SetActive(true);
                    Sprite sprite = m.isSuper() ? Monster.getSuperIconSprite() : Monster.getStrongerIconSprite();
                    MyUtils.changeSprite(iconStronger, sprite);
                }
                else
                {
                    iconStronger.SetActive(false);
                }

                // Leader icon
                if (func == Function.ChooseLeader)
                {
                    // In ChooseLeader mode the current leader's block starts highlighted and
                    // recorded as selectedBlock; every other block gets the transparent colour.
                    if (m.guid == GameData.instance.leaderGuid)
                    {
                        selectedBlock = block;
                        highlightMonsterBlock(gobj);
                    }
                    else
                    {
                        unhighlightMonsterBlock(gobj);
                    }
                }

                GameObject namePanel = gobj.transform.Find("Name Panel").gameObject;
                GameObject lblName = namePanel.transform.Find("Text").gameObject;

                // Name and weapon panels show only in the info view, the opposite of the level and
                // money texts.
                namePanel.SetActive(bShowingInfo);
                MyUtils.changeText(lblName, m.name);

                GameObject wepPanel = gobj.transform.Find("Weapon Panel").gameObject;
                wepPanel.SetActive(bShowingInfo);
                if (m.weapon != null)
                {
                    Sprite sprite = m.weapon.getSprite();
                    GameObject imgWeapon = wepPanel.transform.Find("Image").gameObject;
                    MyUtils.changeSprite(imgWeapon, sprite);

                    var panel = wepPanel.transform.Find("Panel").gameObject;
                    var txtobj = panel.transform.Find("Text").gameObject;
                    MyUtils.changeText(txtobj, m.weapon.getName());
                    MyUtils.setColor(txtobj, m.weapon.getColorByAttrCount());
                }

                RectTransform rt = gobj.GetComponent<RectTransform>();
                rt.sizeDelta = new Vector2(width, height);
                rt.localScale = new Vector2(1f, 1f);
                // Top-left anchors and pivot make positions count right and downward from the
                // panel's top-left corner, so y is zero or negative.
                rt.anchorMin = new Vector2(0, 1f);
                rt.anchorMax = new Vector2(0, 1f);
                rt.pivot = new Vector2(0, 1f);

                // The cell comes from the running count: with five columns the seventh block
                // (total 6) lands in row 1, col 1, giving x = width and y = -height.
                int col = total % numberPerRow;
                int row = total / numberPerRow;
                float x = col * width + (gapX * (col - 1));
                float y = -row * height;
                rt.localPosition = new Vector2(x, y);

                // total advances before the wait, so the next block gets the next cell.
                ++total;

                remainList.RemoveAt(0);

                // Only Normal mode shows the new marker, and the first left click clears it.
                if (func == Function.Normal && m.bNew)
                {
                    GameObject symbolNew = block.transform.Find("New Symbol").gameObject;
                    symbolNew.SetActive(true);
                }

                var symbolMax = gobj.transform.Find("Max Symbol");
                symbolMax.gameObject.SetActive(m.isLevelExceed());

                // Yields for a frame, then starts the next run of this coroutine. StartCoroutine
                // runs that run at once up to its own wait, so the next block is built before the
                // lines below set this block's opacity, travelling mark and blacklist icon.
                yield return new WaitForSeconds(0f);
                StartCoroutine(showNextData());

                updatePictureOpacity(gobj, picOpacity);
            }

            // A travelling monster's picture is dimmed and labelled; updateMonsterBlock later
            // leaves that dimming alone.
            if (m.bTraveling)
            {
                markAsTraveling(block);
            }

            // In PickBlacklist mode a monster already on relatedEq's blacklist starts with the
            // cross icon and selected, so the first click on it removes it from the blacklist.
            if (func == Function.PickBlacklist && relatedEq.isContainBlacklist(m))
            {
                showBlacklistMonsterBlock(gobj);
                block.bSelected = true;
            }
        }
        else
        {
            // With nothing left the chain ends and sorting is marked finished.
            didFinishShowData();
        }

        // Content height is the row count, rounded up, times the cell size: 7 blocks in five
        // columns make 2 rows, so 200 for cells 100 wide. It is set after every block, so the
        // scroll area grows as blocks appear.
        int rows = total / numberPerRow;
        if ((total % numberPerRow) > 0)
        {
            ++rows;
        }

        float totalHeight = rows * width;
        setContentHeight(totalHeight);
    }

    /// <summary>
    /// Called when showNextData runs out of data; the base version only clears the sorting flag,
    /// and overrides can add more.
    /// </summary>
    protected virtual void didFinishShowData()
    {
        if (bSorting)
        {
            bSorting = false;
        }
    }

    /// <summary>
    /// Indexes displayPanel's children in build order; an index at or past the child count logs a
    /// warning and returns null.
    /// </summary>
    public GameObject getBlockAt(int index)
    {
        if (displayPanel.transform.childCount > index)
        {
            return displayPanel.transform.GetChild(index).gameObject;
        }
        else
        {
            MyUtils.logWarning("the index exceeds the children count... index: " + index + ", children count: " + displayPanel.transform.childCount);
            return null;
        }
    }

    /// <summary>
    /// Linear search over the built blocks that compares each block's data to the argument with ==;
    /// children without a MonsterBlock are skipped, and null means no match.
    /// </summary>
    public GameObject getBlockByData(Monster data)
    {
        foreach (Transform t in displayPanel.transform)
        {
            MonsterBlock b = t.GetComponent<MonsterBlock>();
            if (b != null)
            {
                if (b.dataobj == data)
                {
                    return b.gameObject;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Orange tint; unhighlightMonsterBlock uses a fully transparent colour instead, so an
    /// unselected block shows no tint.
    /// </summary>
    protected void highlightMonsterBlock(GameObject block)
    {
        Color32 c = new Color32(255, 171, 88, 255);
        MyUtils.setColor(block, c);
    }

    protected void unhighlightMonsterBlock(GameObject block)
    {
        Color32 c = new Color32(43, 43, 43, 0);
        MyUtils.setColor(block, c);
    }

    /// <summary>
    /// The icon is created once per block and found again by its name on later calls, so toggling
    /// reuses it. It is a 64 by 64 half-transparent red cross, placed at the centre of the block by
    /// offsetting half its size from the block's top-left pivot.
    /// </summary>
    protected void showBlacklistMonsterBlock(GameObject block)
    {
        Transform iconTrans = block.transform.Find("Blacklist Icon");
        if (iconTrans == null)
        {
            Vector2 size = MyUtils.getBoundarySize(block);
            Sprite sprite = MyUtils.getSpriteFromSheet("icon_close_light", null);

            GameObject iconObj = MyUtils.createImageGameObject(sprite);
            iconObj.name = "Blacklist Icon";
            iconObj.SetSize(new Vector2(64, 64));
            MyUtils.setColor(iconObj, new Color32(255, 0, 0, 160));
            iconObj.transform.SetParent(block.transform);
            iconObj.transform.localPosition = new Vector2(size.x / 2f, -size.y / 2f);

            iconTrans = iconObj.transform;
        }
        iconTrans.gameObject.SetActive(true);
    }

    /// <summary>
    /// Only hides the icon, keeping it for a later show; a block without the icon only logs a
    /// warning.
    /// </summary>
    protected void hideBlacklistMonsterBlock(GameObject block)
    {
        Transform iconTrans = block.transform.Find("Blacklist Icon");
        if (iconTrans != null)
        {
            iconTrans.gameObject.SetActive(false);
        }
        else
        {
            logWarning("cannot find icon!");
        }
    }

    /// <summary>
    /// Switches between the stats view and the info view and restyles every built block; blocks
    /// built later read bShowingInfo themselves.
    /// </summary>
    public void doViewInfo()
    {
        SoundManager.playClickButton();

        bShowingInfo = !bShowingInfo;

        updateByShowingInfo();
    }

    /// <summary>
    /// Moves to the next sorting mode, wrapping after Race, saves it and rebuilds the whole grid in
    /// the new order.
    /// </summary>
    public void doSorting()
    {
        SoundManager.playClickButton();

        bSorting = true;
        ++sortingMode;
        if (sortingMode >= SortingMode.MAX)
        {
            sortingMode = SortingMode.Default;
        }

        UserPref.setMonsterListSortingMode((int)sortingMode);

        updateDisplay();
        updateSortingSymbol();
    }

    protected void updateByShowingInfo()
    {
        // The info button turns sky blue while the info view is on.
        Color c = bShowingInfo ? MyColor.skyblue : MyColor.white;
        if (btnViewInfo != null)
        {
            MyUtils.setColor(btnViewInfo, c);
        }

        foreach (Transform t in displayPanel.transform)
        {
            MonsterBlock block = t.GetComponent<MonsterBlock>();
            if (block != null)
            {
                updateMonsterBlock(block);
            }
        }
    }

    /// <summary>
    /// Restyles one block for the current view: the info view shows the name and weapon and hides
    /// the level, money and symbol overlays, and the stats view brings those back from the
    /// monster's current flags. The weapon panel is only touched when the monster has a weapon.
    /// Pictures dim to 0.2 in the info view, except for travelling monsters, which keep their own
    /// dimming.
    /// </summary>
    public virtual void updateMonsterBlock(MonsterBlock block, bool bForce = false)
    {
        Monster m = block.dataobj;
        GameObject blockObj = block.gameObject;
        GameObject lvPanel = blockObj.transform.Find("Level Panel").gameObject;
        GameObject moneyPanel = blockObj.transform.Find("Money Panel").gameObject;
        GameObject namePanel = blockObj.transform.Find("Name Panel").gameObject;
        GameObject wepPanel = blockObj.transform.Find("Weapon Panel").gameObject;
        GameObject symbolMax = blockObj.transform.Find("Max Symbol").gameObject;
        GameObject symbolStronger = blockObj.transform.Find("Stronger Icon").gameObject;
        GameObject symbolFavorite = blockObj.transform.Find("Favorite Icon").gameObject;

        namePanel.SetActive(bShowingInfo);
        if (m.weapon != null)
        {
            wepPanel.SetActive(bShowingInfo);
        }
        if (bShowingInfo)
        {
            lvPanel.SetActive(false);
            moneyPanel.SetActive(false);
            symbolMax.SetActive(false);
            symbolStronger.SetActive(false);
            symbolFavorite.SetActive(false);
        }
        else
        {
            lvPanel.SetActive(true);
            moneyPanel.SetActive(true);
            symbolMax.SetActive(m.isLevelExceed());
            symbolStronger.SetActive(m.isStronger());
            symbolFavorite.SetActive(m.bFavorite);
        }

        if (!m.bTraveling)
        {
            float opacity = bShowingInfo ? 0.2f : 1f;
            updatePictureOpacity(blockObj, opacity);
        }
    }

    /// <summary>
    /// Dims the picture to 0.2 and adds a centred travelling label that best-fits between sizes 6
    /// and 16; raycastTarget is off, so the label does not take clicks meant for the block.
    /// </summary>
    public virtual void markAsTraveling(MonsterBlock block)
    {
        float opacity = 0.2f;
        GameObject obj = block.gameObject;
        updatePictureOpacity(obj, opacity);

        Vector2 size = MyUtils.getActualBoundarySize(obj);

        string fmt = MyUtils.getString("S_TRAVELLING");
        GameObject gobj = MyUtils.createTextGameObject(fmt, MyColor.purple, 16, TextAnchor.MiddleCenter);
        gobj.transform.SetParent(obj.transform);
        gobj.transform.localPosition = new Vector2(size.x / 2f, -size.y / 2f);

        Text txt = gobj.GetComponent<Text>();
        txt.resizeTextForBestFit = true;
        txt.resizeTextMinSize = 6;
        txt.resizeTextMaxSize = 16;
        txt.raycastTarget = false;
    }

    /// <summary>
    /// Sets one opacity on each block's picture, level text, favourite, stronger and max symbols,
    /// and money icon and text; the name and weapon panels keep their opacity.
    /// </summary>
    public void updateAllBlocksOpacity(float opacity)
    {
        foreach (Transform t in displayPanel.transform)
        {
            GameObject obj = t.gameObject;
            MonsterBlock block = obj.GetComponent<MonsterBlock>();
            if (block != null)
            {
                this.updatePictureOpacity(obj, opacity);

                // Level
                GameObject lvPanel = t.Find("Level Panel").gameObject;
                GameObject lblLevel= lvPanel.transform.Find("Text").gameObject;
                MyUtils.setOpacity(lblLevel, opacity);

                // Favorite
                GameObject icnFavorite = t.Find("Favorite Icon").gameObject;
                MyUtils.setOpacity(icnFavorite, opacity);

                // Stronger
                GameObject icnStronger = t.Find("Stronger Icon").gameObject;
                MyUtils.setOpacity(icnStronger, opacity);

                // Max
                GameObject icnMax = t.Find("Max Symbol").gameObject;
                MyUtils.setOpacity(icnMax, opacity);

                // Money
                GameObject moneyPanel = t.Find("Money Panel").gameObject;
                GameObject icnMoney = moneyPanel.transform.Find("Icon").gameObject;
                MyUtils.setOpacity(icnMoney, opacity);
                GameObject txtMoney = moneyPanel.transform.Find("Text").gameObject;
                MyUtils.setOpacity(txtMoney, opacity);
            }
        }
    }

    /// <summary>
    /// Fades the head, body and Cust parts of the block's picture, so all three children must
    /// exist.
    /// </summary>
    public void updatePictureOpacity(GameObject block, float opacity)
    {
        GameObject pic = block.transform.Find("Picture").gameObject;
        GameObject cHead = pic.transform.Find("Head").gameObject;
        GameObject cBody = pic.transform.Find("Body").gameObject;
        GameObject cCust = pic.transform.Find("Cust").gameObject;

        MyUtils.setOpacity(cHead, opacity);
        MyUtils.setOpacity(cBody, opacity);
        MyUtils.setOpacity(cCust, opacity);
    }

    /// <summary>
    /// Refreshes the name label of the block that shows this monster; nothing happens when no built
    /// block holds it.
    /// </summary>
    public void updateMonsterBlockName(Monster monster)
    {
        GameObject block = getBlockByData(monster);
        if (block != null)
        {
            GameObject panel = block.transform.Find("Name Panel").gameObject;
            GameObject lbl = panel.transform.Find("Text").gameObject;
            MyUtils.changeText(lbl, monster.name);
        }
    }

    /// <summary>
    /// Records the clicked block and monster in every mode, plays the click sound, then acts by
    /// mode. Most modes open another dialog through GameScene and do nothing when there is no
    /// GameScene instance.
    /// </summary>
    public virtual void didLeftClickMonsterBlock(Transform t)
    {
        GameObject gobj = t.gameObject;
        MonsterBlock block = t.GetComponent<MonsterBlock>();
        Monster monster = block.dataobj;

        selectedBlock = block;
        selectedMonster = block.dataobj;

        SoundManager.playClickButton();
        switch (func)
        {
            case Function.Normal:
                // The first click clears the new marker and the flag, then refreshes the toolbar.
                if (selectedMonster.bNew)
                {
                    block.gameObject.transform.Find("New Symbol").gameObject.SetActive(false);
                    selectedMonster.bNew = false;

                    if (GameScene.instance != null)
                    {
                        GameScene.instance.updateToolbar();
                    }
                }

                scene.showMonsterInfo(selectedMonster, ItemInfoDialog.Mode.ViewFromList);
                break;

            case Function.Handbook:
                if (GameScene.instance != null)
                {
                    if (block.bLocked)
                    {
                        scene.growl("S_GROWL_MONSTER_IS_LOCKED", -1f);
                        SoundManager.play("error", 0f, false);
                    }
                    else
                    {
                        GameScene.instance.showMonsterHandbookDlg(selectedMonster);
                    }
                }
                break;

            case Function.PickBlacklist:
                if (GameScene.instance != null)
                {
                    // Each click flips the block's selection and keeps relatedEq's blacklist in
                    // step with the cross icon.
                    if (relatedEq != null)
                    {
                        block.bSelected = !block.bSelected;

                        if (block.bSelected)
                        {
                            showBlacklistMonsterBlock(gobj);
                            relatedEq.addBlacklist(monster);
                        }
                        else
                        {
                            hideBlacklistMonsterBlock(gobj);
                            relatedEq.removeBlacklist(monster);
                        }
                    }
                }
                break;

            case Function.Drawing:
                if (GameScene.instance != null)
                {
                    GameScene.instance.showDrawMonsterDialog(selectedMonster);
                }
                break;

            case Function.Reincarnation:
                if (GameScene.instance != null)
                {
                    GameScene.instance.showMonsterInfo(monster, ItemInfoDialog.Mode.Reincarnation);
                }
                break;

            case Function.Customize:
                if (GameScene.instance != null)
                {
                    GameScene.instance.showMonsterInfo(monster, ItemInfoDialog.Mode.CustomizeMonster);
                }
                break;

            case Function.ChooseLeader:
                if (ChallengeScene.instance != null)
                {
                    // Clicking the current leader does nothing; for any other monster a
                    // confirmation is shown, and only on confirm does the leader change and the
                    // dialog hide.
                    if (selectedMonster.guid != GameData.instance.leaderGuid)
                    {
                        string fmt = MyUtils.getString("S_CONFIRM_CHOOSE_LEADER", new string[]{ MyUtils.getString("S_CHALLENGE_LEADER") });
                        scene.confirm(fmt, () =>
                        {
                            ChallengeScene.instance.didChooseLeader(monster);
                            hide(AnimationMode.Unknown, true);
                        });
                    }
                }
                break;
        }
    }

    public virtual void didRightClickMonsterBlock(Transform t)
    {
        GameObject gobj = t.gameObject;
        // A right click opens the monster info only on the Steam platform; a long press does the
        // same on every platform.
        if (GameManager.isPlatformSteam())
        {
            showClickedMonsterInfo(gobj);
        }
    }

    public virtual void didLongPressMonsterBlock(Transform t)
    {
        GameObject gobj = t.gameObject;
        showClickedMonsterInfo(gobj);
    }

    /// <summary>
    /// Opens the info in Unknown mode after checking the object, its MonsterBlock and its data in
    /// turn, logging a warning at the first one that is missing.
    /// </summary>
    protected void showClickedMonsterInfo(GameObject gobj)
    {
        if (gobj != null)
        {
            MonsterBlock block = gobj.GetComponent<MonsterBlock>();
            if (block != null)
            {
                Monster monster = block.dataobj;
                if (monster != null)
                {
                    selectedMonster = monster;

                    scene.showMonsterInfo(monster, ItemInfoDialog.Mode.Unknown);
                }
                else
                {
                    logWarning("cannot get monster data!");
                }
            }
            else
            {
                logWarning("cannot find MonsterBlock component!");
            }
        }
        else
        {
            logWarning("currobj is null!");
        }
    }

    /// <summary>
    /// Marks the block selected and highlights it; returns false only for a null object.
    /// </summary>
    protected virtual bool selectMonsterBlock(GameObject gobj)
    {
        if (gobj == null)
        {
            logWarning("block is null!!");
            return false;
        }

        MonsterBlock block = gobj.GetComponent<MonsterBlock>();
        block.bSelected = true;

        highlightMonsterBlock(gobj);
        return true;
    }

    protected virtual bool unselectMonsterBlock(GameObject gobj)
    {
        if (gobj == null)
        {
            logWarning("block is null!!");
            return false;
        }

        MonsterBlock block = gobj.GetComponent<MonsterBlock>();
        block.bSelected = false;

        unhighlightMonsterBlock(gobj);
        return true;
    }

    /// <summary>
    /// Clears selection and tint on every block, using the same transparent colour as
    /// unhighlightMonsterBlock.
    /// </summary>
    protected virtual void unselectAllMonsterBlocks()
    {
        foreach (Transform t in displayPanel.transform)
        {
            GameObject gobj = t.gameObject;
            MonsterBlock block = gobj.GetComponent<MonsterBlock>();
            if (block != null)
            {
                block.bSelected = false;

                Color32 c = new Color32(43, 43, 43, 0);
                MyUtils.setColor(gobj, c);
            }
        }
    }

    /// <summary>
    /// Same lookup as getBlockAt: children in build order, with a warning and null past the end.
    /// </summary>
    public GameObject getMonsterBlockAt(int index)
    {
        if (displayPanel.transform.childCount > index)
        {
            return displayPanel.transform.GetChild(index).gameObject;
        }
        else
        {
            MyUtils.logWarning("the index exceeds the children count... index: " + index + ", children count: " + displayPanel.transform.childCount);
            return null;
        }
    }

    /// <summary>
    /// Destroys the named child if present; Unity destroys it at the end of the frame, so a Find in
    /// the same frame can still return it.
    /// </summary>
    private void removeIconOnMonsterBlock(GameObject gobj, string name)
    {
        Transform t = gobj.transform.Find(name);
        if (t != null)
        {
            GameObject.Destroy(t.gameObject);
        }
    }

    /// <summary>
    /// Adds a square icon of the given size to a monster block and returns it, or returns null
    /// without adding anything when the object, the sprite or the block's MonsterBlock is missing.
    /// Giving it a name lets removeIconOnMonsterBlock find and remove it later.
    /// </summary>
    protected GameObject showIconOnMonsterBlock(GameObject gobj, Sprite iconSprite, float size = 32f, string name = null)
    {
        if (gobj != null)
        {
            if (iconSprite != null)
            {
                MonsterBlock block = gobj.GetComponent<MonsterBlock>();
                if (block != null)
                {
                    GameObject myobj = MyUtils.createImageGameObject(iconSprite);
                    myobj.SetSize(new Vector2(size, size));
                    myobj.transform.SetParent(gobj.transform);

                    if (name != null)
                    {
                        myobj.name = name;
                    }

                    return myobj;
                }
            }
        }
        return null;
    }
}
