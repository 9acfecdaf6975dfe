/*
 * Runs a scripted event encounter. A character slides in from the left and types a message into a
 * speech dialog. It then reveals the reward panels and an answer dialog chosen by the event kind.
 * At the end it slides back out and resumes the game scene. On PC resolutions, Awake rescales the
 * order, confirm and notify dialogs once, using a width ratio kept in scaleFactor. show stores the
 * event and callback that speak, didSpeak and the button handlers later read, so show must run
 * before any of them. hide clears bProcessing, so the callback is skipped if the view closes
 * before typing ends.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class EventView : MonoBehaviour {
    /// <summary>
    /// Character width and height outside PC layouts; on PC, getCharacterSize uses half the screen
    /// height instead.
    /// </summary>
    private const float CHARACTER_SIZE = 400;
    /// <summary>
    /// Fraction of screen width for a PC dialog's x position; with a 1920-wide screen, 1920 * 0.46
    /// = 883.2 rounds to 883.
    /// </summary>
    private const float PC_DIALOG_X_PERCENT = 0.46f;
    /// <summary>
    /// Fraction of screen height for a PC dialog's y position; with a 1080-high screen, 1080 * 0.30
    /// gives 324.
    /// </summary>
    private const float PC_DIALOG_Y_PERCENT = 0.30f;
    /// <summary>
    /// PC speech dialog width as a fraction of screen width; 1920 gives 768.
    /// </summary>
    private const float PC_SPEAK_DIALOG_SCALE_X = 0.4f;
    /// <summary>
    /// PC answer dialog width as a fraction of screen width; 1920 gives 960.
    /// </summary>
    private const float PC_DIALOG_SCALE_X = 0.5f;
    /// <summary>
    /// Height-to-width ratio for the PC speech dialog; a width of 768 gives an unrounded height of
    /// about 592.4.
    /// </summary>
    private const float SPEAK_DLG_RATIO = 0.7714f;

    public delegate void DidSpeakDelegate();
    /// <summary>
    /// Resting position outside PC layouts: its x is the slide-in target, and its y is kept while
    /// the character waits off screen.
    /// </summary>
    private Vector2 ORG_CHARACTER_POS = new Vector2(320f, -50f);
    /// <summary>
    /// Recomputed by initCharacter for each event; show tweens the character's x toward it.
    /// </summary>
    private Vector2 orgCharacterPos = Vector2.zero;
    /// <summary>
    /// Set by show and invoked by didSpeak only while bProcessing is still true.
    /// </summary>
    private DidSpeakDelegate didSpeakCB = null;
    /// <summary>
    /// Ratio of a dialog's new width to its original width. setupDialog overwrites it for each
    /// dialog, and the adjust helpers read it during that same call.
    /// </summary>
    private float scaleFactor = 1f;
    /// <summary>
    /// True from show until hide; gates the finish callback.
    /// </summary>
    private bool bProcessing = false;
    /// <summary>
    /// Blocks a second message from starting while one is being typed.
    /// </summary>
    private bool bSpeaking = false;
    private GameEvent eventData = null;

    public GameObject character;
    public GameObject speakDlg;
    public GameObject orderInfoPanel;
    public GameObject orderField;
    public GameObject orderIcon;
    public GameObject qualityIcon;
    public GameObject orderNumber;
    public GameObject rewardPanel;
    public GameObject rewardField;
    public GameObject rewardGem;
    public GameObject rewardGold;
    public GameObject orderDlg;
    public GameObject confirmDlg;
    public GameObject notifyDlg;
    public GameObject downloadDlg;
    #region Messages

    public static void log(string str) {
        MyUtils.log(str);
    }

    public static void logWarning(string str) {
        MyUtils.logWarning(str);
    }

    public static void logError(string str) {
        MyUtils.logError(str);
    }

    #endregion

    #region Unity Callback Methods

    // Use this for initialization
    void Awake() {
        // Scales the PC dialogs first, then hides every view until show is called.
        initByResolution();

        character.SetActive(false);
        speakDlg.SetActive(false);
        orderInfoPanel.SetActive(false);
        rewardPanel.SetActive(false);
        orderDlg.SetActive(false);
        confirmDlg.SetActive(false);
        notifyDlg.SetActive(false);
        downloadDlg.SetActive(false);
    }

    // Use this for initialization
    void Start() {
        // Applies localized labels once. Order and confirm dialogs share the title, accept and
        // deny strings, while notify and download have their own buttons. Every child name looked
        // up here must exist in the prefab hierarchy.
        string str = MyUtils.getString("S_YOUR_ANSWER");
        Transform tf = orderDlg.transform.Find("Title");
        MyUtils.changeText(tf, str);
        tf = confirmDlg.transform.Find("Title");
        MyUtils.changeText(tf, str);

        str = MyUtils.getString("S_ACCEPT");
        tf = orderDlg.transform.Find("Accept Button");
        Transform tf2 = tf.transform.Find("Text");
        MyUtils.changeText(tf2, str);
        tf = confirmDlg.transform.Find("Accept Button");
        tf2 = tf.transform.Find("Text");
        MyUtils.changeText(tf2, str);

        str = MyUtils.getString("S_DENY");
        tf = orderDlg.transform.Find("Deny Button");
        tf2 = tf.transform.Find("Text");
        MyUtils.changeText(tf2, str);
        tf = confirmDlg.transform.Find("Deny Button");
        tf2 = tf.transform.Find("Text");
        MyUtils.changeText(tf2, str);

        str = MyUtils.getString("S_OKAY");
        tf = notifyDlg.transform.Find("Okay Button");
        tf2 = tf.transform.Find("Text");
        MyUtils.changeText(tf2, str);

        str = MyUtils.getString("S_DOWNLOAD");
        tf = downloadDlg.transform.Find("Accept Button");
        tf2 = tf.transform.Find("Text");
        MyUtils.changeText(tf2, str);

        str = MyUtils.getString("S_NOT_NOW");
        tf = downloadDlg.transform.Find("Deny Button");
        tf2 = tf.transform.Find("Text");
        MyUtils.changeText(tf2, str);
    }

    // Update is called once per frame
    protected void Update() {
    }

    #endregion

    /// <summary>
    /// Only PC resolutions scale dialogs here; the speech dialog is sized per event in
    /// initCharacter, and the download dialog keeps its authored size.
    /// </summary>
    private void initByResolution() {
        if (GameManager.isResolutionForPC()) {
            setupDialog(orderDlg);
            setupDialog(confirmDlg);
            setupDialog(notifyDlg);
        }
    }

    /// <summary>
    /// Rebuilds the character image for each event and parks it one character width left of the
    /// origin so show can slide it in. On PC it also resizes the speech dialog and scales its
    /// margins and font to the new width.
    /// </summary>
    private void initCharacter() {
        Vector2 screen = MyUtils.getScreenSize();

        character.SetActive(true);
        Transform tf = character.transform.Find("Image Panel");
        // Removes the image from the previous event so repeated shows don't stack images; the name
        // set below is what lets the next call find it.
        if (tf != null) { Destroy(tf.gameObject); }
        GameObject goPanel = null;

        float csize = getCharacterSize();
        if (eventData.isCompetition()) {
            Sprite spr = MyUtils.getSpriteFromSheet("goblin_grandpa", null);
            goPanel = MyUtils.createImageGameObject(spr);
            // Only the competition sprite resizes the container; a monster image receives csize
            // directly.
            character.SetSize(new Vector2(csize, csize));
        }
        else {
            goPanel = Monster.createImageObjByType(eventData.characterType, 1, Color.white, csize);
        }
        goPanel.name = "Image Panel";
        goPanel.transform.SetParent(character.transform);
        RectTransform rt = goPanel.GetComponent<RectTransform>();
        rt.anchorMax = rt.anchorMin = rt.pivot = Vector2.zero;
        goPanel.transform.localPosition = Vector2.zero;
        goPanel.transform.localScale = Vector2.one;
        goPanel.transform.SetAsFirstSibling();

        if (GameManager.isResolutionForPC()) {
            // With csize 540 (a 1080-high screen), the resting position is (486, -67.5).
            orgCharacterPos = new Vector2(csize * 0.9f, -csize * 0.125f);
            // On a 1920x1080 screen, the speech dialog lands at (-346, 394) after rounding.
            float x = -Mathf.RoundToInt(screen.x * 0.18f);
            float y = Mathf.RoundToInt(screen.y * 0.365f);
            speakDlg.transform.localPosition = new Vector2(x, y);
        }
        else {
            orgCharacterPos = ORG_CHARACTER_POS;
        }
        // Starts at x = -csize so the whole character begins off screen to the left.
        Vector2 npos = new Vector2(-csize, orgCharacterPos.y);
        character.transform.position = npos;

        // Measured before SetSize, so rat compares the new width against the size the dialog had
        // before this call.
        Vector2 speakDlgSize = MyUtils.getBoundarySize(speakDlg);
        if (GameManager.isResolutionForPC()) {
            float wdt = screen.x * PC_SPEAK_DIALOG_SCALE_X;
            float hgt = wdt * SPEAK_DLG_RATIO;
            speakDlg.SetSize(new Vector2(wdt, hgt));
            // For example, an original width of 600 and a new width of 768 give rat 1.28, so a
            // font size of 20 becomes 26 (25.6 rounded).
            float rat = wdt / speakDlgSize.x;
            // adjust
            Transform scrollView = speakDlg.transform.Find("Scroll View");
            // The margin is about 9.5% of the width, and the bottom inset is doubled; a width of
            // 768 gives 73 on three sides and 146 at the bottom.
            float margin = Mathf.RoundToInt(wdt * 0.095f);
            float edge = margin * 2;
            MyUtils.setRTLeftRightBottomTop(scrollView.gameObject, margin, margin, edge, margin);
            Transform viewPort = scrollView.transform.Find("Viewport");
            Transform content = viewPort.transform.Find("Content");
            Text txt2 = content.GetComponent<Text>();
            int fsz = txt2.fontSize;
            txt2.fontSize = Mathf.RoundToInt(fsz * rat);
        }
    }

    /// <summary>
    /// Scales one dialog to half the screen width while keeping its aspect ratio, then places it.
    /// Its top panel, title and direct Button children are scaled by the same factor. For example,
    /// a 400x300 dialog on a 1920-wide screen becomes 960x720 with scaleFactor 2.4 and a margin of
    /// 36.
    /// </summary>
    private void setupDialog(GameObject dlg) {
        if (dlg == null) {
            return;
        }
        Vector2 screen = MyUtils.getScreenSize();
        Text txt = null;
        int fsz = 20;

        Vector2 size = MyUtils.getBoundarySize(dlg);
        float ratio = size.y / size.x;
        float wdt = Mathf.RoundToInt(screen.x * PC_DIALOG_SCALE_X);
        float hgt = Mathf.RoundToInt(wdt * ratio);
        dlg.SetSize(new Vector2(wdt, hgt));
        // Must be set before the adjust calls below, which all read it.
        scaleFactor = wdt / size.x;
        float margin = Mathf.RoundToInt(15 * scaleFactor);
        float posx = Mathf.RoundToInt(screen.x * PC_DIALOG_X_PERCENT);
        float posy = Mathf.RoundToInt(screen.y * PC_DIALOG_Y_PERCENT);
        dlg.transform.position = new Vector2(posx, posy);

        float heightStart = 0;
        Transform tp = dlg.transform.Find("Top Panel");
        if (tp != null) {
            Vector2 tpSz = MyUtils.getBoundarySize(tp);
            float hgt2 = tpSz.y;
            hgt2 = Mathf.RoundToInt(hgt2 * scaleFactor);
            tp.SetHeight(hgt2);
            heightStart = hgt2;
            Transform infoPanel = tp.transform.Find("Order Info Panel");
            if (infoPanel != null) {
                // The info and reward panels are scaled only if they sit under "Top Panel".
                adjustPanel(infoPanel.gameObject);
            }
            Transform rwdPanel = tp.transform.Find("Reward Panel");
            if (rwdPanel != null) {
                adjustPanel(rwdPanel.gameObject);
            }
        }
        // Every dialog passed in needs a "Title" child; its y position is scaled so it keeps its
        // relative place.
        Transform tf = dlg.transform.Find("Title");
        Vector2 bsz = MyUtils.getBoundarySize(tf);
        float hgt3 = bsz.y;
        hgt3 = Mathf.RoundToInt(hgt3 * scaleFactor);
        tf.SetHeight(hgt3);
        Vector3 pos2 = tf.localPosition;
        pos2.y = Mathf.RoundToInt(pos2.y * scaleFactor);
        tf.localPosition = pos2;
        txt = tf.GetComponent<Text>();
        // Scales the best-fit maximum rather than fontSize, so it only has an effect on text that
        // uses best fit.
        fsz = txt.resizeTextMaxSize;
        txt.resizeTextMaxSize = Mathf.RoundToInt(fsz * scaleFactor);

        // Only direct children are checked for a Button; nested buttons keep their size.
        foreach (Transform tf2 in dlg.transform) {
            Button btn = tf2.GetComponent<Button>();
            if (btn != null) {
                adjustObjectSize(btn.gameObject);
                Transform tfc = btn.transform.Find("Text");
                txt = tfc.GetComponent<Text>();
                fsz = txt.resizeTextMaxSize;
                txt.resizeTextMaxSize = Mathf.RoundToInt(fsz * scaleFactor);
                // Insets the button label by the scaled margin on all four sides.
                MyUtils.setRTLeftRightBottomTop(tfc.gameObject, margin, margin, margin, margin);
            }
        }
    }

    /// <summary>
    /// Scales both axes by the current scaleFactor, rounding each to a whole number.
    /// </summary>
    private void adjustObjectSize(GameObject obj) {
        Vector2 size = MyUtils.getBoundarySize(obj);
        size.x = Mathf.RoundToInt(size.x * scaleFactor);
        size.y = Mathf.RoundToInt(size.y * scaleFactor);
        obj.SetSize(size);
    }

    /// <summary>
    /// Scales the panel plus its children and grandchildren; anything deeper keeps its size and
    /// position.
    /// </summary>
    private void adjustPanel(GameObject panel) {
        adjustObjectSize(panel.gameObject);

        foreach (RectTransform lv1 in panel.transform) {
            adjustChildren(lv1);
            foreach (RectTransform tf in lv1) {
                adjustChildren(tf);
            }
        }
    }

    /// <summary>
    /// Scales the size, the local position and any best-fit text maximum by the same factor.
    /// </summary>
    private void adjustChildren(RectTransform rt) {
        adjustObjectSize(rt.gameObject);
        Vector3 pos = rt.localPosition;
        pos.x = Mathf.RoundToInt(pos.x * scaleFactor);
        pos.y = Mathf.RoundToInt(pos.y * scaleFactor);
        rt.localPosition = pos;

        Text txt = rt.GetComponent<Text>();
        if (txt != null) {
            int fsz = txt.resizeTextMaxSize;
            txt.resizeTextMaxSize = Mathf.RoundToInt(fsz * scaleFactor);
        }
    }

    /// <summary>
    /// On PC, a 1080-high screen gives 540.
    /// </summary>
    private float getCharacterSize() {
        float size = CHARACTER_SIZE;
        if (GameManager.isResolutionForPC()) {
            size = MyUtils.getScreenSize().y / 2;
        }
        return size;
    }

    #region Public Methods

    /// <summary>
    /// A null event only logs a warning, but bProcessing and the callback are still stored and
    /// eventData becomes null.
    /// </summary>
    public void show(GameEvent ev, DidSpeakDelegate callback = null) {
        bProcessing = true;
        didSpeakCB = callback;
        eventData = ev;

        if (eventData != null) {
            this.gameObject.SetActive(true);

            // Panels stay hidden until didSpeak, so the rewards appear only after the message.
            speakDlg.SetActive(false);
            orderInfoPanel.SetActive(false);
            rewardPanel.SetActive(false);

            initCharacter();

            string strRw = MyUtils.getString("S_REWARD_2") + ":";
            MyUtils.changeText(rewardField, strRw);

            MyUtils.changeText(rewardGem, eventData.gems.ToString());
            MyUtils.changeText(rewardGold, eventData.money.ToString());

            // After the 0.5 s slide along world x finishes, typing of the event message begins.
            character.transform.DOMoveX(orgCharacterPos.x, 0.5f)
                .OnComplete(() => {
                    speak(eventData.getMessage());
                });

            MyUtils.delayProcess(0.1f, () => {
                SoundManager.play("person_show_up");
            });
        }
        else {
            MyUtils.logWarning("event data is null!");
        }
    }

    /// <summary>
    /// Clears bProcessing first so the finish callback cannot fire. It then completes the typed
    /// text before closing every dialog, so anything left open is hidden by the lines that follow.
    /// </summary>
    public void hide() {
        bProcessing = false;

        displayFullMessage();
        speakDlg.SetActive(false);
        orderDlg.SetActive(false);
        confirmDlg.SetActive(false);
        notifyDlg.SetActive(false);
        downloadDlg.SetActive(false);

        float csize = getCharacterSize();
        // The view deactivates itself and the game scene resumes only after the 0.5 s slide-out to
        // x = -csize ends.
        character.transform.DOMoveX(-csize, 0.5f)
                .OnComplete(() => {
                    this.gameObject.SetActive(false);
                    if (GameScene.instance != null) {
                        GameScene.instance.resume(true);
                    }
                });

        MyUtils.delayProcess(0.1f, () => {
            SoundManager.play("person_disappear");
        });
    }

    private void speak(string msg) {
        // Does nothing but log if a message is already typing, speakDlg is null or the text is
        // empty. In those cases didSpeak is not reached from here, so the panels stay hidden.
        if (speakDlg != null && bSpeaking == false && string.IsNullOrEmpty(msg) == false) {
            bSpeaking = true;
            speakDlg.SetActive(true);
            Transform tf = speakDlg.transform.Find("Scroll View");
            Transform tf2 = tf.transform.Find("Viewport");
            Transform tf3 = tf2.transform.Find("Content");
            TextTyper typer = tf3.GetComponent<TextTyper>();
            // The finish handler is registered before typing starts.
            typer.onFinishCB = didSpeak;
            typer.begin(msg, 0.03f);
        }
        else {
            MyUtils.logWarning("message might be empty!");
        }
    }

    /// <summary>
    /// Shows the reward panels and at most one answer dialog, checking competition first, then
    /// notify, then download; any other kind shows only the panels.
    /// </summary>
    private void didSpeak() {
        bSpeaking = false;

        orderInfoPanel.SetActive(true);
        rewardPanel.SetActive(true);

        if (eventData.isCompetition()) {
            confirmDlg.SetActive(true);
        }
        else if (eventData.isNotify()) {
            Transform tf = notifyDlg.transform.Find("Title");
            string str = eventData.getDescription();
            MyUtils.changeText(tf, str);
            notifyDlg.SetActive(true);
        }
        else if (eventData.isDownload()) {
            Transform tf = downloadDlg.transform.Find("Title Panel").Find("Text");
            string str = eventData.getGameName();
            MyUtils.changeText(tf, str);
            Transform tf2 = downloadDlg.transform.Find("Reward Panel").Find("Number");
            // Displays 10, the same number of gems that doAcceptDownload grants.
            MyUtils.changeText(tf2, 10.ToString());
            downloadDlg.SetActive(true);
        }

        // Skipped when hide ran before typing finished.
        if (bProcessing && didSpeakCB != null) {
            didSpeakCB();
        }
    }

    /// <summary>
    /// Reactivates the speech dialog so its typer can show the whole message at once.
    /// </summary>
    private void displayFullMessage() {
        if (speakDlg != null) {
            speakDlg.SetActive(true);
            Transform tf = speakDlg.transform.Find("Scroll View");
            Transform tf2 = tf.transform.Find("Viewport");
            Transform tf3 = tf2.transform.Find("Content");
            TextTyper typer = tf3.GetComponent<TextTyper>();
            typer.displayFull();
        }
    }

    public void doAcceptOrder() {

    }

    public void doAcceptConfirm() {
        hide();
        if (eventData.isCompetition()) {
        }
    }

    public void doAcceptNotify() {
        hide();
    }

    /// <summary>
    /// Deny on any dialog just hides the view, which resumes the scene after the slide-out.
    /// </summary>
    public void doDeny() {
        hide();
    }

    /// <summary>
    /// Hides first; eventData is still readable afterwards because hide does not clear it.
    /// </summary>
    public void doAcceptDownload() {
        hide();
        string url = eventData.getDownloadUrl();
        // Only a non-null URL opens the link and grants 10 gems; the flying-gem animation follows
        // 0.5 s later.
        if (url != null) {
            MyUtils.openURL(url);

            int value = 10;
            GameData.instance.increaseGem(value);
            MyUtils.delayProcess(0.5f, () => {
                GameScene.instance.playFlyingGemAnimation(1);
            });
        }
        else {
            // Without a URL nothing is granted; only the event type is logged.
            MyUtils.logWarning("url is null! event type: " + eventData.type);
        }
    }
    #endregion
}
