/*
 * Shows the player's arena opponents, one block per opponent, each with a grid of monster
 * portraits, and lets the player pick one or give up the arena. show stores the list and starts
 * showNextData, which builds one block per step and restarts itself until the list is used up.
 * Each block stores its list index in its "Value" text, and doSelect parses that index back to
 * find the chosen opponent in dataList. The give-up path sends its request and hides the dialog
 * without waiting for the reply.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// 對戰資訊對話框
/// </summary>
public class ArenaOpponentDialog : MyDialog {
    private const float DLG_HEIGHT_LARGER_OFFSET = 220;

    /// <summary>
    /// 棄權按鈕空物件
    /// </summary>
    public GameObject btnGiveup;

    /// <summary>
    /// 怪物大頭照基本區塊GUI
    /// </summary>
    public GameObject monsterTemplateBlock;

    /// <summary>
    /// Opponent list passed to show; block indices written into "Value" texts index into this list.
    /// </summary>
    List<ArenaChallenge> dataList;
    /// <summary>
    /// Next dataList index that showNextData will build; show resets it to 0.
    /// </summary>
    int currIndex;
    ArenaChallenge.Category category;

    /// <summary>
    /// Height of the block most recently built by showNextData.
    /// </summary>
    float blockHeight;
    /// <summary>
    /// Running distance down the display panel where the next block goes: the sum of height plus
    /// gap for each block already placed.
    /// </summary>
    float contentOffset;
    /// <summary>
    /// Dialog height measured once in Awake, before any opponent blocks are added.
    /// </summary>
    float orgDlgHeight;

    /// <summary>
    /// Templates are hidden so that copies made by Instantiate start inactive and only appear after
    /// they are positioned.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        templateBlock.SetActive(false);
        monsterTemplateBlock.SetActive(false);
        orgDlgHeight = MyUtils.getBoundarySize(this).y;
    }

    protected override void Start() {
        base.Start();
        string title = MyUtils.getString("S_ARENA_OPPONENT_DLG_TITLE");
        MyUtils.changeText(lblTitle, title);
        Transform lblBtnGiveupText = btnGiveup.transform.Find("Text");
        MyUtils.changeText(lblBtnGiveupText, MyUtils.getString("S_GIVE_UP_ARENA"));
    }

    /// <summary>
    /// Returns false and leaves earlier contents untouched when the base dialog does not open. An
    /// empty list shows a centred no-data text instead of blocks and does not set the content
    /// height.
    /// </summary>
    public bool show(List<ArenaChallenge> opponentsList, ArenaChallenge.Category aCategory) {
        bool bOpen = base.show(AnimationMode.Slide, true);
        if (bOpen) {
            dataList = opponentsList;
            category = aCategory;
            MyUtils.removeAllChildren(displayPanel);
            currIndex = 0;
            contentOffset = 0;

            if (dataList.Count > 0) {
                StartCoroutine(showNextData());
            } else {
                Vector2 size = MyUtils.getBoundarySize(displayPanel.transform.parent);
                string noDataMsg = MyUtils.getString("S_NO_DATA");
                var oText = MyUtils.createTextGameObject(noDataMsg, MyColor.textColor, 32, TextAnchor.MiddleCenter);
                oText.SetSize(new Vector2(400, 50));
                oText.transform.SetParent(displayPanel.transform);
                oText.transform.localPosition = new Vector2(size.x / 2, -size.y / 2);
            }
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Builds one block per call, yields, then starts a new coroutine for the next index. When the
    /// index passes the end, it sets the content height. Example: three 200-high blocks with a gap
    /// of 10 give contentOffset 630 and a content height of 620.
    /// </summary>
    IEnumerator showNextData() {
        var cprt = displayPanel.GetComponent<RectTransform>();
        float gap = 10;

        if (currIndex < dataList.Count) {
            var data = dataList[currIndex];
            blockHeight = createBlock(currIndex, data, gap);
            // A null entry returns 0 and takes no space, but currIndex still advances, so later
            // blocks keep their true dataList index.
            if (blockHeight > 0) contentOffset += blockHeight + gap;
            currIndex++;
            yield return new WaitForSeconds(0f);
            StartCoroutine(showNextData());
        } else {
            // Removes the trailing gap; Max keeps the height at 0 when no block took space.
            float totalHeight = Mathf.Max(0, contentOffset - gap);
            setContentHeight(totalHeight);
        }
    }

    /// <summary>
    /// Places a copy of templateBlock at -contentOffset and returns its height, which showNextData
    /// adds to the offset.
    /// </summary>
    private float createBlock(int index, ArenaChallenge opponentData, float gap) {
        if (opponentData == null) {
            logWarning("opponentData is null!");
            return 0;
        }

        var block = Instantiate(templateBlock);
        block.name = "Opponent " + index;
        block.transform.SetParent(displayPanel.transform);
        block.transform.localScale = new Vector2(1, 1);

        // The taller block fits the five-column portrait layout that createMonsterBlocks uses for
        // more than four monsters.
        if (opponentData.monsters.Count > 4) {
            block.SetHeight(275);
        }

        var blockSize = block.GetSize();
        float blockHeight = blockSize.y;
        float px = 0;
        float py = -contentOffset;
        block.transform.localPosition = new Vector2(px, py);
        block.SetActive(true);

        var rt = block.GetComponent<RectTransform>();
        // Zeroing only the horizontal offsets stretches the block to the panel width and keeps its
        // vertical size.
        rt.offsetMin = new Vector2(0, rt.offsetMin.y);
        rt.offsetMax = new Vector2(0, rt.offsetMax.y);

        // 填入序號
        Transform tindex = block.transform.Find("Value");
        // doSelect parses this number back to find the opponent in dataList.
        MyUtils.changeText(tindex, index.ToString());

        // 填入名稱
        Transform tname = block.transform.Find("Title");
        MyUtils.changeText(tname, opponentData.getDisplayName());

        // 選擇按鈕文字
        Transform selectBtn = block.transform.Find("Select Button");
        Transform selectBtnText = selectBtn.transform.Find("Text");
        MyUtils.changeText(selectBtnText, MyUtils.getString("S_SELECT"));

        // 建立怪物頭像區塊
        createMonsterBlocks(block, opponentData.monsters);

        return blockHeight;
    }

    /// <summary>
    /// Lays portraits out left to right in rows with equal gaps. Example: a 600-wide panel with
    /// four 120-wide columns gives spacing (600-480)/5 = 24, so the third portrait starts at x = 24
    /// + 2*144 = 312.
    /// </summary>
    private void createMonsterBlocks(GameObject block, List<Monster> list) {
        if (list == null || list.Count == 0) {
            logWarning("list is empty!");
            return;
        }

        Transform parent = block.transform.Find("Monsters Panel");
        MyUtils.removeAllChildren(parent.gameObject);

        int i = 0;
        float width = parent.GetWidth();
        float height = parent.GetHeight();

        float bw = 120;
        int col = 4;
        float spacing = (width - bw * col) / (col + 1);

        // 根據怪物數量調整
        if (list.Count > 4) {
            bw = 96;
            col = 5;
            spacing = (width - bw * col) / (col + 1);
        }

        foreach (var e in list) {
            var monster = Instantiate(monsterTemplateBlock);
            monster.name = "Monster";
            monster.transform.SetParent(parent.transform);
            monster.SetActive(true);

            MonsterBlock mb = monster.GetComponent<MonsterBlock>();
            mb.dataobj = e;

            // i % col picks the column and integer i / col picks the row, each row being bw lower
            // than the one above.
            float bpx = spacing + (i % col) * (bw + spacing);
            float bpyy = -5 - (i / col) * bw;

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

            // 怪物等級
            Transform tlevel = monster.transform.Find("Level");
            if (tlevel != null) {
                MyUtils.changeText(tlevel, "Lv " + e.level);
                tlevel.gameObject.SetActive(true);
            } else {
                MyUtils.logWarning("cannot find level text object");
            }

            // 是否升級
            Transform _tstrongerIcon = monster.transform.Find("Stronger Icon");
            GameObject strongerIcon = _tstrongerIcon.gameObject;
            if (e.isStronger()) {
                strongerIcon.SetActive(true);
                // A super monster shows the super icon instead of the stronger icon.
                Sprite iconsp = e.isSuper() ? Monster.getSuperIconSprite() : Monster.getStrongerIconSprite();
                MyUtils.changeSprite(strongerIcon, iconsp);
            } else {
                strongerIcon.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Relies on the clicked monster block being the EventSystem's currently selected object.
    /// </summary>
    public void doClickMonsterBlock() {
        var go = EventSystem.current.currentSelectedGameObject;
        if (go != null) {
            var mb = go.GetComponent<MonsterBlock>();
            if (mb != null && mb.dataobj != null) {
                scene.showMonsterInfo(mb.dataobj, ItemInfoDialog.Mode.Unknown);
            }
        } else {
            MyUtils.logWarning("there is no selected game object");
        }
    }

    /// <summary>
    /// The clicked select button's parent is the opponent block, whose "Value" text holds the
    /// dataList index. An index out of range is ignored, and the dialog hides only when an
    /// ArenaScene instance exists to take the choice.
    /// </summary>
    public void doSelect() {
        var go = EventSystem.current.currentSelectedGameObject;

        if (go != null) {
            var block = go.transform.parent.gameObject;
            var tindex = block.transform.Find("Value").gameObject;
            Text lblTindex = tindex.GetComponent<Text>();

            int index = 0;
            if (int.TryParse(lblTindex.text, out index)) {
                if (index >= 0 && index < dataList.Count) {
                    ArenaChallenge aData = dataList[index];
                    // arena
                    if (ArenaScene.instance != null) {
                        ArenaScene.instance.didChooseOpponent(aData);
                        hide(AnimationMode.Unknown, true);
                    }
                }
            } else {
                MyUtils.logWarning("cannot parse text to number");
            }
        } else {
            MyUtils.logWarning("there is no selected game object");
        }
    }

    /// <summary>
    /// After the player confirms, sends an abandon request for the arena data kept in TempData, not
    /// for any listed opponent. The dialog hides right after sending. On success the arena scene
    /// drops its data; on failure an alert with the response code appears and the error sound
    /// plays.
    /// </summary>
    public void doGiveup() {
        // 確認是否要棄權
        scene.confirm("S_CONFIRM_ARENA_GIVEUP", () => {
            string uid = UserPref.getUserId();
            string token = UserPref.getToken();
            ArenaChallenge data = TempData.instance.arenaData;

            // 發送請求
            Singleton<ConnManager>.Instance.abandonArenaChallenge(uid, token, data, (result, respCode, jsonData) => {
                if (result) {
                    if (ArenaScene.instance != null) {
                        ArenaScene.instance.abandonArenaData();
                    }
                } else {
                    string amsg = MyUtils.getString("S_ALERT_ARENA_SEND_REQUEST_FAILED", new object[] { respCode });
                    scene.alert(amsg, null, null, null, true, -1);
                    SoundManager.playError();
                }
            });

            // 隱藏資訊板
            hide(AnimationMode.Unknown, true);
        });
    }
}
