/*
 * Shows the arena ranking for one category, ten ranks per page, with the player's search, paging,
 * and a pop-up party panel for a clicked entry. Entries are cached in a TempData dictionary keyed
 * by rank. retrieveDataFromServer asks the server only for a search or when a page's first rank is
 * missing, merges the reply into the cache, then calls updateDisplay. updateDisplay queues that
 * page's entries into remainList, and showNextData builds one block per step. page is the
 * requested page and shownPage the last displayed one; an empty or failed reply moves page back to
 * shownPage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using LitJson;

/// <summary>
/// 競技場排名表
/// </summary>
public class ArenaRankingDialog : MyDialog {
    /// <summary>
    /// 下一頁按鈕
    /// </summary>
    public GameObject btnNextPage;

    /// <summary>
    /// 上一頁按鈕
    /// </summary>
    public GameObject btnPrevPage;

    /// <summary>
    /// 搜尋按鈕
    /// </summary>
    public GameObject btnSearch;

    /// <summary>
    /// 切換公告/直購按鈕
    /// </summary>
    public GameObject btnSwitchCategory;

    /// <summary>
    /// 前三名基本GUI區塊
    /// </summary>
    public GameObject templateBlock2;

    /// <summary>
    /// 怪物大頭照基本區塊GUI
    /// </summary>
    public GameObject monsterTemplateBlock;

    /// <summary>
    /// 夥伴資訊顯示面板
    /// </summary>
    public MyDialog partyInfoPanel;

    /// <summary>
    /// Cache owned by TempData for the current category, keyed by rank, so entries survive closing
    /// the dialog.
    /// </summary>
    Dictionary<int, ArenaRanking> dataDic;

    /// <summary>
    /// Position of the next block within the current page; it is written into the block's "Value"
    /// text.
    /// </summary>
    int currIndex;
    /// <summary>
    /// Requested page, zero-based; page n covers ranks n*10+1 to n*10+10.
    /// </summary>
    int page;
    /// <summary>
    /// Page last drawn by updateDisplay; page falls back to it when a request brings nothing.
    /// </summary>
    int shownPage;
    /// <summary>
    /// Running y offset for the next block; the final value becomes the content height.
    /// </summary>
    float totalHeight;
    /// <summary>
    /// Chosen on the first show while still Unknown; later opens keep it.
    /// </summary>
    ArenaChallenge.Category currCategory;

    /// <summary>
    /// Block last clicked, used by showPartyInfoPanel to place the panel next to it.
    /// </summary>
    GameObject selectedBlock;

    /// <summary>
    /// Entries of the current page still waiting for showNextData to build them.
    /// </summary>
    List<ArenaRanking> remainList = new List<ArenaRanking>();

    protected override void Awake() {
        base.Awake();
        templateBlock.SetActive(false);
        templateBlock2.SetActive(false);
        monsterTemplateBlock.SetActive(false);
        // The page buttons stay disabled until a page is shown and updatePrevNextButton enables
        // them.
        MyUtils.disableButton(btnNextPage);
        MyUtils.disableButton(btnPrevPage);
    }

    protected override void Start() {
        base.Start();
        string title = MyUtils.getString("S_ARENA_RANKING");
        MyUtils.changeText(lblTitle, title);
    }

    /// <summary>
    /// Ignores its arguments and always opens with Slide and sound. The category comes from the
    /// player's arena data, or falls back to v44. For any other category, dataDic keeps its
    /// previous value.
    /// </summary>
    public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
        bool bOpen = base.show(AnimationMode.Slide, true);
        if (bOpen) {
            if (currCategory == ArenaChallenge.Category.Unknown) {
                if (TempData.instance.arenaData != null) {
                    currCategory = TempData.instance.arenaData.category;
                } else {
                    currCategory = ArenaChallenge.Category.v44;
                }
            }

            if (currCategory == ArenaChallenge.Category.v44) {
                dataDic = TempData.instance.arenaRankingDic44;
            } else if (currCategory == ArenaChallenge.Category.v88) {
                dataDic = TempData.instance.arenaRankingDic88;
            }

            updateSwitchCategoryButton();
            retrieveDataFromServer();

            // Search is offered only to a player with a user id and arena data.
            string uid = UserPref.getUserId();
            if (uid != null && TempData.instance.arenaData != null) {
                btnSearch.SetActive(true);
            } else {
                btnSearch.SetActive(false);
            }

            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Same one-block-per-step pattern as the opponent list. A null entry adds only the gap. After
    /// the last block it drops the trailing gap, sets the content height and refreshes the page
    /// buttons.
    /// </summary>
    IEnumerator showNextData() {
        var cprt = displayPanel.GetComponent<RectTransform>();
        float gap = 10;

        if (remainList.Count > 0) {
            var data = remainList[0];
            remainList.RemoveAt(0);

            float height1 = createBlock(currIndex, data, gap, -totalHeight);
            totalHeight += height1 + gap;
            currIndex++;

            yield return new WaitForSeconds(0f);
            StartCoroutine(showNextData());

        } else {
            Vector2 blockSize = templateBlock.GetSize();
            float height = blockSize.y;
            totalHeight -= gap;
            setContentHeight(totalHeight);
            updatePrevNextButton();
        }
    }

    /// <summary>
    /// Ranks 1 to 3 use templateBlock2 with a cup sprite and a tint chosen by rank; other ranks
    /// show the number as text. The returned height comes from the template, not the copy.
    /// </summary>
    private float createBlock(int index, ArenaRanking data, float gap, float offsetY) {
        if (data == null) {
            logWarning("rankingData is null!");
            return 0;
        }

        string dname = data.getDisplayName();
        int ranking = data.ranking;

        GameObject _sb = templateBlock;
        if (ranking <= 3) {
            _sb = templateBlock2;
        }

        var blockSize = _sb.GetSize();
        float height = blockSize.y;
        float px = 0;
        float py = offsetY;

        var block = Instantiate(_sb);
        block.name = "Data " + index;
        block.transform.SetParent(displayPanel.transform);
        block.transform.localScale = new Vector2(1, 1);
        block.transform.localPosition = new Vector2(px, py);
        block.SetActive(true);
        var rt = block.GetComponent<RectTransform>();
        rt.offsetMin = new Vector2(0, rt.offsetMin.y);
        rt.offsetMax = new Vector2(0, rt.offsetMax.y);

        // 寫入序號
        Transform tindex = block.transform.Find("Value");
        MyUtils.changeText(tindex, index.ToString());

        // 排名面板
        Transform rankingPanel = block.transform.Find("Ranking Panel");
        if (ranking <= 3) {
            Sprite cupsp = MyUtils.getSpriteFromSheet("icon_prize_cup_" + ranking);
            Transform timg = rankingPanel.transform.Find("Image");
            MyUtils.changeSprite(timg, cupsp);
            if (ranking == 1) {
                MyUtils.setColor(block, (Color)new Color32(216, 193, 8, 255));
            } else if (ranking == 2) {
                MyUtils.setColor(block, (Color)new Color32(176, 176, 176, 255));
            } else if (ranking == 3) {
                MyUtils.setColor(block, (Color)new Color32(214, 102, 41, 255));
            }
        } else {
            Transform trankingText = rankingPanel.transform.Find("Text");
            MyUtils.changeText(trankingText, ranking.ToString());
        }

        // 寫入UID
        Transform tuid = block.transform.Find("UID");
        MyUtils.changeText(tuid, data.uid);

        // 寫入pkey
        Transform tpkey = block.transform.Find("pkey");
        // doClickBlock parses this text back to fetch the entry's party.
        MyUtils.changeText(tpkey, data.pkey.ToString());

        // 寫入國家旗幟
        Transform tflag = block.transform.Find("Country");
        // A null or empty country code gives "flag_unknown"; otherwise the code is lowercased, so
        // "TW" becomes "flag_tw".
        string spriteName = "flag_unknown";
        if (!string.IsNullOrEmpty(data.countryCode)) {
            spriteName = "flag_" + data.countryCode.ToLower();
        }
        Sprite flagsp = MyUtils.getSpriteFromSheet(spriteName, "country_flag_atlas");
        MyUtils.changeSprite(tflag, flagsp);

        // 寫入名稱
        Transform tname = block.transform.Find("Name");
        MyUtils.changeText(tname, dname);

        // 寫入戰績
        Transform trecord = block.transform.Find("Record Panel");
        Transform twin = trecord.transform.Find("Win");
        MyUtils.changeText(twin, data.win.ToString());

        Transform tlose = trecord.transform.Find("Lose");
        MyUtils.changeText(tlose, data.lose.ToString());

        // 寫入總點數面板
        Transform tscore = block.transform.Find("Score Panel");
        Transform tfield = tscore.transform.Find("Field");
        MyUtils.changeText(tfield, MyUtils.getString("S_ARENA_SCORE"));

        Transform tvalue = tscore.transform.Find("Value");
        MyUtils.changeText(tvalue, data.score.ToString());

        string uid = UserPref.getUserId();
        // The player's own row is marked by a colour fade.
        if (data.uid == uid) {
            MyUtils.fadeColor(block, MyColor.yellow, new Color32(54, 139, 146, 255), 0.5f);
        }

        return height;
    }

    /// <summary>
    /// The panel is the monster grid height plus 20. It sits at world x 110, just below the clicked
    /// block. If that would put its bottom under y 0, the arrow flips and the panel moves above the
    /// block. Example: block y 300, block height 150 and panel 200 give 150 - 200 &lt; 0, so the
    /// panel y becomes 150 + 150 + 200 = 500.
    /// </summary>
    public void showPartyInfoPanel(List<Monster> list) {
        float height = createMonsterBlocks(list);
        float panelHeigt = height + 20;
        partyInfoPanel.SetHeight(panelHeigt);

        if (selectedBlock != null) {
            float selectedBlockHeight = MyUtils.getBoundarySize(selectedBlock).y;
            float panelx = 110;
            float panely = selectedBlock.transform.position.y - selectedBlockHeight;
            Transform _at = partyInfoPanel.transform.Find("Anchor");
            GameObject at = _at.gameObject;
            float arrowx = 120;
            if (panely - panelHeigt < 0) {
                at.transform.localScale = new Vector2(1, -1);
                at.transform.localPosition = new Vector2(arrowx, -panelHeigt - 10);
                panely += selectedBlockHeight + panelHeigt;
            } else {
                at.transform.localScale = new Vector2(1, 1);
                at.transform.localPosition = new Vector2(arrowx, 10);
            }
            partyInfoPanel.transform.position = new Vector2(panelx, panely);
        }

        partyInfoPanel.gameObject.SetActive(true);
        partyInfoPanel.show();
    }

    public void hidePartyInfoPanel() {
        partyInfoPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Uses four columns of 96 and sets the display height from Count / 4 in integer division.
    /// Example: eight monsters give 2 rows and height 192, and three monsters give 0.
    /// </summary>
    private float createMonsterBlocks(List<Monster> list) {
        if (list == null || list.Count == 0) {
            logWarning("list is empty!");
            return 0;
        }

        Transform display = partyInfoPanel.transform.Find("Display Panel");
        MyUtils.removeAllChildren(display.gameObject);

        int i = 0;
        int col = 4;
        float bw = 96;

        int row = list.Count / col;
        float width = display.GetWidth();
        float height = row * bw;
        display.SetHeight(height);

        float pgap = (width - bw * col) / (col + 1);

        foreach (var e in list) {
            var monster = Instantiate(monsterTemplateBlock);
            monster.name = "Monster";
            monster.transform.SetParent(display.transform);
            monster.SetActive(true);

            MonsterBlock mb = monster.GetComponent<MonsterBlock>();
            mb.dataobj = e;

            float bpx = pgap + (i % 4) * (bw + pgap);
            float bpyy = -5 - (i / 4) * bw;

            RectTransform rt = monster.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0, 1);
            rt.anchorMax = new Vector2(0, 1);
            rt.pivot = new Vector2(0, 1);
            rt.sizeDelta = new Vector2(bw, bw);
            rt.localScale = new Vector2(1, 1);
            rt.localPosition = new Vector2(bpx, bpyy);
            i++;

            // 建立怪物頭像
            Transform _t = monster.transform.Find("ImagePanel");
            if (_t != null) {
                MyUtils.removeAllChildren(_t);
                GameObject _o = e.createImageObj(bw);
                _o.transform.SetParent(_t);
                _o.transform.localPosition = Vector2.zero;
            }

            // 是否升級
            Transform _tstrongerIcon = monster.transform.Find("Stronger Icon");
            GameObject strongerIcon = _tstrongerIcon.gameObject;
            if (e.isStronger()) {
                strongerIcon.SetActive(true);
                Sprite iconsp = e.isSuper() ? Monster.getSuperIconSprite() : Monster.getStrongerIconSprite();
                MyUtils.changeSprite(strongerIcon, iconsp);
            } else {
                strongerIcon.SetActive(false);
            }
        }

        return height;
    }

    public void doRefresh() {
    }

    /// <summary>
    /// Always asks the server. The reply's first entry moves page to the page that entry falls on.
    /// </summary>
    public void doSearch() {
        retrieveDataFromServer(true);
    }

    public void resetPage() {
        page = 0;
    }

    /// <summary>
    /// Both buttons are disabled while the request runs; updatePrevNextButton or updateDisplay's
    /// chain turns them back on.
    /// </summary>
    public void doNextPage() {
        if (page < TempData.instance.maxArenaRankPage) {
            MyUtils.disableButton(btnNextPage);
            MyUtils.disableButton(btnPrevPage);
            page++;
            retrieveDataFromServer();
        }
    }

    public void doPrevPage() {
        if (page > 0) {
            MyUtils.disableButton(btnNextPage);
            MyUtils.disableButton(btnPrevPage);
            page--;
            retrieveDataFromServer();
        }
    }

    public void doSwitchCategory() {
    }

    /// <summary>
    /// Categories other than v44 and v88 leave the button image with a null sprite.
    /// </summary>
    private void updateSwitchCategoryButton() {
        Sprite sp = null;
        if (currCategory == ArenaChallenge.Category.v44) {
            sp = MyUtils.getSpriteFromSheet("icon_arena_category_v44");
        } else if (currCategory == ArenaChallenge.Category.v88) {
            sp = MyUtils.getSpriteFromSheet("icon_arena_category_v88");
        }

        Transform image = btnSwitchCategory.transform.Find("Image");
        MyUtils.changeSprite(image, sp);
    }

    /// <summary>
    /// Reads the rank entry's pkey from the clicked block and loads that entry's party.
    /// </summary>
    public override void doClickBlock() {
        base.doClickBlock();

        selectedBlock = MyUtils.getSelectedGUI();
        if (selectedBlock != null) {
            Transform _tpkey = selectedBlock.transform.Find("pkey");
            Text ltpkey = _tpkey.GetComponent<Text>();
            int pkey = 0;
            if (int.TryParse(ltpkey.text, out pkey)) {
                viewArenaChallenge(pkey);
            } else {
                logWarning("parse pkey error!");
            }
        } else {
            logWarning("no selected block!");
        }
    }

    /// <summary>
    /// Prev is off on page 0; Next is off once page reaches the last known page in TempData.
    /// </summary>
    private void updatePrevNextButton() {
        if (page == 0) {
            MyUtils.disableButton(btnPrevPage);
        } else {
            MyUtils.enableButton(btnPrevPage);
        }

        if (page >= TempData.instance.maxArenaRankPage) {
            MyUtils.disableButton(btnNextPage);
        } else {
            MyUtils.enableButton(btnNextPage);
        }
    }

    /// <summary>
    /// Outside search, the cache is checked by the page's first rank: page 2 needs rank 21. On
    /// success each entry replaces any cached one of the same rank, and the first entry sets page
    /// by rank / 10, so rank 37 gives page 3. A reply under ten entries marks that page as the
    /// last. The callback runs only for a non-empty reply.
    /// </summary>
    private void retrieveDataFromServer(bool bSearch = false, MyUtils.MyCallback callback = null) {
        bool bRetrieve = false;

        if (bSearch) {
            bRetrieve = true;
        } else {
            int ranking = page * 10 + 1;
            bRetrieve = (dataDic == null) || (dataDic != null && !dataDic.ContainsKey(ranking));
        }

        string uid = UserPref.getUserId();

        if (bRetrieve && uid != null) {
            scene.showLoadingAnim(1, true);
            scene.showMask();
            Singleton<ConnManager>.Instance.getRankingList(uid, currCategory, page, bSearch, (result, respCode, data) => {
                scene.hideLoadingAnim();
                scene.hideMask();

                if (result) {
                    if (data != null && data.Count > 0) {
                        List<JsonData> alist = data.AsArray;
                        var i = 0;
                        foreach (var jd in alist) {
                            ArenaRanking arData = new ArenaRanking();
                            arData.parseJSON(jd);

                            if (uid != null && i == 0) {
                                page = arData.ranking / 10;
                            }

                            if (dataDic.ContainsKey(arData.ranking)) {
                                dataDic.Remove(arData.ranking);
                            }
                            dataDic.Add(arData.ranking, arData);

                            i++;
                        }

                        if (alist.Count < 10) {
                            TempData.instance.maxArenaRankPage = page;
                        }

                        updateDisplay();

                        if (callback != null) {
                            callback();
                        }
                    } else {
                        // An empty reply on a later page caps the last page at the page already
                        // shown.
                        logWarning("no data!");
                        if (page > shownPage) {
                            TempData.instance.maxArenaRankPage = shownPage;
                        }
                        page = shownPage;
                        updatePrevNextButton();
                    }
                } else {
                    logWarning("retrieve data failed! respCode: " + respCode);
                    page = shownPage;
                    updatePrevNextButton();
                    // Response code 3 is also reported to the player as no data.
                    if (respCode == 3) {
                        scene.alert("S_NO_DATA");
                    }
                }
            });
        } else {
            // When the page is cached, or there is no user id, the cache is drawn without any
            // request.
            updateDisplay();
        }
    }

    /// <summary>
    /// Builds Monster objects from the reply's "party_data" array and shows them; a failed reply
    /// changes nothing on screen.
    /// </summary>
    private void viewArenaChallenge(int pkey) {
        scene.showLoadingAnim(1, true);
        scene.showMask();
        Singleton<ConnManager>.Instance.viewArenaChallenge(pkey, (result, respCode, data) => {
            scene.hideLoadingAnim();
            scene.hideMask();
            if (result && data != null) {
                List<JsonData> plist = data["party_data"].AsArray;
                List<Monster> mlist = new List<Monster>();
                foreach (var jd in plist) {
                    Monster m = new Monster();
                    m.parseJSON(jd);
                    mlist.Add(m);
                }
                showPartyInfoPanel(mlist);
            }
        });
    }

    /// <summary>
    /// Marks page as shown, clears old blocks and the party panel, then queues whichever of the
    /// page's ten ranks are cached; missing ranks leave no gap. Page 0 looks up ranks 1 to 10.
    /// </summary>
    void updateDisplay() {
        shownPage = page;
        MyUtils.removeAllChildren(displayPanel);
        remainList.Clear();
        totalHeight = 0;
        hidePartyInfoPanel();
        for (int i = 0; i < 10; i++) {
            int ranking = page * 10 + 1 + i;
            if (dataDic != null && dataDic.ContainsKey(ranking)) {
                remainList.Add(dataDic[ranking]);
            }
        }
        if (remainList.Count > 0) {
            currIndex = 0;
            StartCoroutine(showNextData());
        } else {
            Vector2 size = MyUtils.getBoundarySize(displayPanel.transform.parent);
            string noDataMsg = MyUtils.getString("S_NO_DATA");
            var oText = MyUtils.createTextGameObject(noDataMsg, MyColor.textColor, 32, TextAnchor.MiddleCenter);
            oText.SetSize(new Vector2(400, 50));
            oText.transform.SetParent(displayPanel.transform);
            oText.transform.localPosition = new Vector2(size.x / 2, -size.y / 2);
            updatePrevNextButton();
        }
    }
}
