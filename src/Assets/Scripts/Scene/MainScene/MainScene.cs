/*
 * Runs the main menu screen. Start checks the storage permission, migrates saved data according to
 * the version it was last stored with, then requests server settings and news. Meanwhile it builds
 * a scrolling backdrop of ground tiles, clouds, trees and rocks, and reveals the menu buttons one
 * by one, each with a hammer-and-spark effect. Update and OnPlayerArrived share the humans and
 * monsters lists to loop a short skit: two humans spawn, the scenery pauses when one nears the
 * player, the player steps back, four monsters appear and the humans run off. MyParallax reset
 * callbacks route back here to recycle or remove scrolling objects.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using LitJson;

public class MainScene : MyScene {

    /// <summary>
    /// Upper bound handed to MyUtils.randomInt when OnResetCloudPosition picks a cloud sprite; one
    /// is added to the result before it is appended to "cloud_".
    /// </summary>
    private const int CLOUD_TYPES = 6;

    // parallax objects
    protected Vector2 paraOffset = Vector2.zero;
    /// <summary>
    /// Every ground tile made by createDirt is appended here.
    /// </summary>
    protected List<GameObject> dirtList = new List<GameObject>();

    // monsters and humans
    protected List<MonsterSprite> monsters = new List<MonsterSprite>();
    /// <summary>
    /// humans holds the swordsmen from createHuman and monsters holds those from createMonster.
    /// Update removes humans that run past the right edge, OnHumanArrived removes them on arrival,
    /// and onResetMonsterPosition removes monsters. Update spawns a new pair of humans only when
    /// both lists are empty.
    /// </summary>
    protected List<MonsterSprite> humans = new List<MonsterSprite>();

    // menu
    public GameObject logoPanel;
    public GameObject toolbar;
    /// <summary>
    /// Each child of this panel is one menu button; showMenu, hideMenu, initByResolution and the
    /// show/hide coroutines all iterate its children in sibling order.
    /// </summary>
    public MyDialog menuPanel;
    public MyDialog languageDlg;
    public BGMDialog bgmDlg;
    public DataMenuDialog dataDlg;
    public AdventureSettingsDialog advSettingDlg;
    public MyInputDialog redeemCodeDlg;
    public RegisterDialog registerDlg;
    public LoginDialog loginDlg;
    public CannotLoginDialog cannotLoginDlg;
    public SettingDialog settingDlg;
    public ResolutionDialog resolutionDlg;
    public RecordDialog recordDlg;
    public MyInputDialog inputEmailDlg;
    public Button btnRedeem;
    public Button btnFacebook;
    public Button btnSwitchTip;
    public Button btnPlay;
    public Button btnSetting;
    public Button btnCredit;
    public Button btnBackup;
    public Button btnExit;
    public Button btnTransmigration;
    public Button btnNextTip;
    public Button btnDisableTip;

    public GameObject tmpDirtArea;
    public GameObject hammer;
    public GameObject spark;
    public MyAlertDialog tipDlg;
    public MyDialog creditDlg;
    public GameObject lblVersion;
    public GameObject difficultyPanel;
    public GameObject userPanel;
    public GameObject reqPermissionDlg;
    public GameObject lblCopyright;
    public GameObject lblEmailDlgTitle;

    /// <summary>
    /// Hammer position captured in updateUIs before any button animation moves it, so showMenu can
    /// put the hammer back once the last button has appeared.
    /// </summary>
    private Vector2 orgHammerPos = Vector2.zero;

    /// <summary>
    /// Frame time accumulates here; Update runs its skit logic once each time the total passes one
    /// second, then keeps the remainder.
    /// </summary>
    protected float elapsedTime = 0;
    public GameObject parallaxLayer;
    public GameObject paraCloud;
    /// <summary>
    /// True while the scenery and humans are held still; it makes pauseParallaxObjects and
    /// resumeParallaxObjects act only on a real change unless forced.
    /// </summary>
    protected bool bParallaxPaused = false;

    // states
    private bool bMenuPresented = false;
    /// <summary>
    /// bMenuPresented records whether the menu is shown or being shown; bMenuAnimating blocks a new
    /// show or animated hide until the running one's timer has finished.
    /// </summary>
    private bool bMenuAnimating = false;

    /// <summary>
    /// Set once a startup prompt (upgrade or register) has been queued, so the register prompt and
    /// the random tip are not stacked on top of it.
    /// </summary>
    private bool bHasShownAlert = false;
    /// <summary>
    /// Remembers that the user chose "never ask again", so a later checkPermission shows the
    /// settings variant of the request dialog instead of a request button.
    /// </summary>
    private bool bHasDenyPermissionNeverAsk = false;

    private int triggerSecretCount = 0;

    public static MainScene instance = null;

    /// <summary>
    /// A second MainScene destroys its own GameObject, but the rest of this method still runs for
    /// it within the same call.
    /// </summary>
    protected override void Awake() {
        base.Awake ();

        if (instance == null) {
            instance = this;
        } else if (instance != this) {
            Destroy (gameObject);
        }

        // Shifts coordinates computed from 0..worldSize so they are centred on the origin. For
        // example, with worldSize (20, 10) this gives (-10, -5), so createPlayer's x of
        // worldSize.x / 2 + paraOffset.x becomes 0.
        paraOffset = new Vector2 (-worldSize.x / 2, -worldSize.y / 2);

        // The cloud object serves only as a template; createCloud clones it and activates each
        // clone, so the template itself stays hidden.
        if (paraCloud != null) {
            paraCloud.SetActive (false);
        }

        updateUIs ();
    }

    /// <summary>
    /// Prepares the scene before anything is shown. It lays out the toolbar, records the hammer's
    /// home position, and sets up each dialog with setupDialog. It also wires the two input
    /// dialogs' OK callbacks and hides the credits and permission panels. Awake calls it, so it
    /// runs before Start.
    /// </summary>
    protected virtual void updateUIs() {
        initToolbar ();

        if (hammer != null) {
            orgHammerPos = hammer.transform.position;
        }

        if (lblVersion != null) {
            MyUtils.changeText (lblVersion, ("v" + MyUtils.getCurrVersion ()));
        }

        if (spark != null) {
            spark.SetActive (false);
        }

        // The panel stays active at full scale while every button under it is hidden, so the
        // showButton coroutines can reveal the buttons one at a time.
        if (menuPanel != null) {
            menuPanel.gameObject.SetActive (true);
            float a = 1;
            menuPanel.transform.localScale = new Vector2 (a, a);
            MyUtils.hideAllChildren (menuPanel.gameObject);
        }

        updateDiffiuclty ();

        if (lblCopyright != null) {
            string year = MyUtils.getNow ("yyyy");
            string sCopyright = "Copyright(c) " + year + " Sample Games";
            MyUtils.changeText (lblCopyright, sCopyright);
        }

        if (settingDlg != null) {
            setupDialog (settingDlg);
        }

        if (resolutionDlg != null) {
            setupDialog (resolutionDlg);
        }

        if (advSettingDlg != null) {
            setupDialog (advSettingDlg);
        }

        if (bgmDlg != null) {
            setupDialog (bgmDlg);
        }

        if (languageDlg != null) {
            setupDialog (languageDlg);
        }

        if (dataDlg != null) {
            setupDialog (dataDlg);
        }

        if (registerDlg != null) {
            setupDialog (registerDlg);
        }

        if (loginDlg != null) {
            setupDialog (loginDlg);
        }

        if (cannotLoginDlg != null) {
            setupDialog (cannotLoginDlg);
        }

        if (recordDlg != null) {
            setupDialog (recordDlg);
        }

        if (tipDlg != null && alertMask != null) {
            // make sure the index of tipDialog is next to the mask for alert dialog
            int siblingIndex = alertMask.transform.GetSiblingIndex();
            tipDlg.transform.SetSiblingIndex(siblingIndex);
        }

        if (redeemCodeDlg != null) {
            setupDialog (redeemCodeDlg);
            // When OK is pressed, the dialog hands itself to didInputRedeemCode, which reads and
            // handles the typed code.
            redeemCodeDlg.didOkayCB = didInputRedeemCode;
        }

        if (inputEmailDlg != null) {
            setupDialog (inputEmailDlg);
            // When OK is pressed, the dialog hands itself to didInputEmail, which validates the
            // address and sends it.
            inputEmailDlg.didOkayCB = didInputEmail;
        }

        if (reqPermissionDlg != null) {
            reqPermissionDlg.SetActive (false);
        }

        if (creditDlg != null) {
            creditDlg.hide (MyDialog.AnimationMode.Immediately, true);
        }

        updateUserPanel ();
    }

    /// <summary>
    /// Public refresh for the difficulty widgets and the Play button label, for use after game data
    /// changes.
    /// </summary>
    public void updateDisplay() {
        updateDiffiuclty ();
        updatePlayButton ();
    }

    /// <summary>
    /// The transmigration button appears only when the difficulty level is 0 or 1 and the final
    /// boss has been killed, which matches the level check in doTransmigration. The difficulty
    /// label appears only above level 0; its value is wrapped in a rich-text color tag built from
    /// the hex string returned by getDifficultyColorString.
    /// </summary>
    private void updateDiffiuclty() {
        if (btnTransmigration != null) {
            int diffLevel = GameData.instance.getDifficultyLevel();
            bool bActive = (diffLevel < 2) && GameData.instance.isFinalBossKilled();
            btnTransmigration.gameObject.SetActive (bActive);
        }

        if (difficultyPanel != null) {
            int diffLevel = GameData.instance.getDifficultyLevel();
            if (diffLevel > 0) {
                Transform lblDiff = difficultyPanel.transform.Find ("Text");
                if (lblDiff != null) {
                    string colorTxt = GameManager.getDifficultyColorString();
                    string txt = MyUtils.getString ("S_DIFFICULTY") + ": <color=#" + colorTxt + ">" + GameManager.getDifficultyText() + "</color>";
                    // use RichText
                    MyUtils.changeText (lblDiff, txt);
                }
                difficultyPanel.SetActive (true);
            } else {
                difficultyPanel.SetActive (false);
            }
        }
    }

    /// <summary>
    /// Checks whether write access to external storage is granted. If it is not, the request dialog
    /// is shown (the settings variant if "never ask again" was chosen earlier). If it is, any open
    /// request dialog is hidden. Start uses the result to decide whether to load and migrate data,
    /// and OnApplicationPause calls this again on resume.
    /// </summary>
    private bool checkPermission() {
        bool permitted = true;

        permitted = UniAndroidPermission.IsPermitted (AndroidPermission.WRITE_EXTERNAL_STORAGE);
        if (!permitted) {
            showReqPermissionDialog (bHasDenyPermissionNeverAsk);
        } else {
            if (reqPermissionDlg != null) {
                reqPermissionDlg.SetActive (false);
            }
        }

        return permitted;
    }

    /// <summary>
    /// Only PC resolutions get this layout. Every toolbar child becomes a square of the toolbar
    /// height. Columns 0 to 2 are placed leftward from the right edge, and later columns restart
    /// from the left margin. For example, with height 60, margin 10 and width 1000, columns 0 to 2
    /// land at x 930, 860 and 790, and columns 3 and 4 at 10 and 80.
    /// </summary>
    protected virtual void initToolbar() {
        if (GameManager.getResolutionType() == Const.ResolutionType.PC) {
            Vector2 size = MyUtils.getScreenSize ();
            bool bLarge = GameManager.isResolutionLargeForPC ();
            float tbh = GameManager.getGeneralToolbarHeight ();
            Vector2 tbbs = MyUtils.getBoundarySize (btnFacebook);
            float tbbh = tbbs.y; // all the same
            // The ratio is taken from btnFacebook before the loop resizes it; measured afterwards
            // it would come out as 1 and the inner images would not scale.
            float scale = tbh / tbbh;

            int col = 0;
            float minMargin = bLarge ? 20 : 10;
            foreach (Transform child in toolbar.transform) {
                GameObject tb = child.gameObject;
                tb.SetSize(new Vector2 (tbh, tbh));

                Vector2 vc = child.position;
                // This x is the distance from the edge the button is placed against: from the
                // right edge for the first three columns, or from the left edge once it is reduced
                // by three column widths.
                float x = minMargin + col * (tbh + minMargin);
                int tbRightCol = 3;
                if (col < tbRightCol) {
                    x = size.x - x - tbh;
                } else {
                    x -= tbRightCol * (tbh + minMargin);
                }
                vc.x = x;
                child.position = vc;
                    
                bool hasGraphic = false;
                Image graphic = tb.GetComponent<Image> ();
                if (graphic != null && graphic.enabled) {
                    hasGraphic = true;
                }

                // Only buttons with an enabled Image component have their child "Image" rescaled,
                // multiplying its current size by the toolbar-to-button height ratio.
                if (hasGraphic) {
                    // image
                    Transform imgTransform = child.Find ("Image");
                    // change the image size proportionally
                    Vector2 ibs = MyUtils.getBoundarySize (imgTransform);
                    ibs *= scale;
                    imgTransform.SetSize (ibs);
                }

                ++col;
            }
        }
    }

    /// <summary>
    /// Adjusts the layout for PC resolutions only. The menu is pinned to the top-left corner and
    /// offset into the screen. Logo, hammer, version label and user panel are sized and stacked by
    /// whether the resolution counts as large. The text-input and login dialogs are centred
    /// vertically.
    /// </summary>
    protected override void initByResolution ()
    {
        base.initByResolution ();

        Vector2 size = MyUtils.getScreenSize ();

        if (GameManager.getResolutionType() == Const.ResolutionType.PC) {
            // scale menu button
            bool bLarge = GameManager.isResolutionLargeForPC();
            float minMargin = bLarge ? 20 : 10;
            float x = 0;
            float y = 0;
            float menuX = 0;
            float menuY = 0;

            // menu
            RectTransform rt = menuPanel.GetComponent<RectTransform> ();
            // fix the position
            rt.anchorMin = new Vector2(0, 1);
            rt.anchorMax = new Vector2(0, 1);
            rt.pivot = new Vector2 (0, 1);
            menuX = size.x * 0.2f;
            menuY = size.y * -0.25f;
            MyUtils.shiftObject (menuPanel.gameObject, new Vector2(menuX, menuY));

            // Above 2500 pixels wide, the buttons are restacked top-down at 400x128 with 10-pixel
            // gaps, and the panel height is fitted to them. For example, 6 buttons give 6 * 138 -
            // 10 = 818.
            if (size.x > 2500) {
                // scale the menu because the resolution too high
                float buttonWidth = 400;
                float buttonHeight = 128;
                float buttonMargin = 10f;
                int buttonCount = 0;
                y = 0;
                foreach (Transform child in menuPanel.transform) {
                    GameObject mb = child.gameObject;
                    mb.SetSize (new Vector2 (buttonWidth, buttonHeight));
                    child.localPosition = new Vector2 (0, y);
                    y -= buttonHeight + buttonMargin;

                    Transform text = child.Find ("Text");
                    float fontSize = 50;
                    // scale by set max size
                    text.GetComponent<Text>().resizeTextMaxSize = (int)fontSize;
                    ++buttonCount;
                }
                float menuHeight = buttonCount * (buttonHeight + buttonMargin) - buttonMargin;
                menuPanel.SetSize (new Vector2 (buttonWidth, menuHeight));
            }

            // Large PC screens double the logo's scale and move it down 140 units, making room for
            // its larger size.
            float hs = bLarge ? 2 : 1;
            logoPanel.transform.localScale = new Vector2(hs, hs);
            y = bLarge ? -140 : 0;
            MyUtils.shiftObject (logoPanel, new Vector2(0, y));

            float hammerSize = bLarge ? 300 : 200;
            hammer.SetSize (new Vector2 (hammerSize, hammerSize));
            if (bLarge) {
                x = size.x * 0.05f;
                MyUtils.shiftObject (hammer, new Vector2 (x, 0));
            }

            float gh = GameManager.getGeneralToolbarHeight ();
            Vector2 lvs = MyUtils.getBoundarySize (lblVersion);
            // The version label goes two margins below the toolbar, measured from the top, and the
            // user panel goes one label height plus a margin lower. For example, height 1080,
            // toolbar 60 and margin 20 put the label at y 980.
            y = size.y - gh - minMargin * 2;
            lblVersion.transform.position = new Vector2 (15, y);
            y -= (lvs.y + minMargin);
            userPanel.transform.position = new Vector2 (15, y);

            if (bLarge) {
                userPanel.SetWidth (300);
                Transform greeting = userPanel.transform.Find ("Greeting");
                greeting.GetComponent<Text>().resizeTextMaxSize = 40;

                Vector2 buttonSize = new Vector2(240, 80);

                Transform loginButton = userPanel.transform.Find ("Login Button");
                loginButton.SetSize (buttonSize);
                Transform loginButtonText = loginButton.transform.Find ("Text");
                loginButtonText.GetComponent<Text>().resizeTextMaxSize = 40;

                Transform logoutButton = userPanel.transform.Find ("Logout Button");
                logoutButton.SetSize (buttonSize);
                loginButtonText = logoutButton.transform.Find ("Text");
                loginButtonText.GetComponent<Text>().resizeTextMaxSize = 40;
            }

            redeemCodeDlg.verticalAlignment = Const.VerticalAlignment.Middle;
            loginDlg.verticalAlignment = Const.VerticalAlignment.Middle;
            registerDlg.verticalAlignment = Const.VerticalAlignment.Middle;
            cannotLoginDlg.verticalAlignment = Const.VerticalAlignment.Middle;
            inputEmailDlg.verticalAlignment = Const.VerticalAlignment.Middle;
        }
    }

    /// <summary>
    /// Asks Android for the storage permission; exactly one of the three callbacks below handles
    /// the user's answer.
    /// </summary>
    public void doRequestPermission() {
        UniAndroidPermission.RequestPermission (AndroidPermission.WRITE_EXTERNAL_STORAGE, OnAllow, OnDeny, OnDenyAndNeverAskAgain);
    }

    /// <summary>
    /// Granting clears the "never ask" memory, so a later denial shows the plain request variant
    /// again.
    /// </summary>
    private void OnAllow() {
        reqPermissionDlg.SetActive (false);
        bHasDenyPermissionNeverAsk = false;
    }

    private void OnDeny() {
        showReqPermissionDialog (false);
    }

    /// <summary>
    /// The flag is kept so that checkPermission, which runs again on resume, keeps showing the
    /// settings variant of the dialog.
    /// </summary>
    private void OnDenyAndNeverAskAgain() {
        showReqPermissionDialog (true);
        bHasDenyPermissionNeverAsk = true;
    }

    /// <summary>
    /// Fills in the permission panel's texts by child name. In the plain variant only the request
    /// button is visible. In the settings variant (bGoSetting) that button is hidden and exit and
    /// go-to-settings buttons are shown, because after "never ask again" only the system settings
    /// page can grant access.
    /// </summary>
    private void showReqPermissionDialog(bool bGoSetting) {
        Transform title = reqPermissionDlg.transform.Find ("Title");
        MyUtils.changeText (title, MyUtils.getString ("S_GRANT_ACCESS"));
        Transform desc = reqPermissionDlg.transform.Find ("Desc");
        MyUtils.changeText (desc, MyUtils.getString (bGoSetting ? "S_GRANT_ACCESS_DESC_GO_SETTINGS" : "S_GRANT_ACCESS_DESC"));
        Transform dgText = reqPermissionDlg.transform.Find ("Character").Find ("Dialog").Find ("Text");
        MyUtils.changeText (dgText, MyUtils.getString ("S_PLEASE"));

        GameObject reqBtn = reqPermissionDlg.transform.Find ("Request Button").gameObject;
        GameObject exitBtn = reqPermissionDlg.transform.Find ("Exit Button").gameObject;
        GameObject settingsBtn = reqPermissionDlg.transform.Find ("Settings Button").gameObject;
        reqBtn.SetActive (!bGoSetting);
        exitBtn.SetActive (bGoSetting);
        settingsBtn.SetActive (bGoSetting);
        if (!bGoSetting) {
            Transform bText = reqBtn.transform.Find("Text");
            MyUtils.changeText (bText, MyUtils.getString ("S_REQUEST_PERMISSION"));
        } else {
            Transform bText = exitBtn.transform.Find("Text");
            MyUtils.changeText (bText, MyUtils.getString ("S_EXIT_APP"));
            bText = settingsBtn.transform.Find("Text");
            MyUtils.changeText (bText, MyUtils.getString ("S_GO_SETTINGS"));
        }

        reqPermissionDlg.SetActive (true);
    }

    /// <summary>
    /// Clears every learned skill and refunds the player's level minus one as points; for example,
    /// level 10 gives 9 points.
    /// </summary>
    private void resetPlayerSkillFree() {
        int skillPoint = GameData.instance.playerData.level;
        GameData.instance.clearSkillData ();
        GameData.instance.setSkillPoints (skillPoint - 1); // reserve one for the base damage
        SoundManager.play ("reset");
    }

    /// <summary>
    /// Order matters here. When the permission is granted and data exists, migration runs first.
    /// The normal server and news flow runs only if migration did not raise its own dialog. The
    /// backdrop, player, tip button and menu are set up whether or not permission was granted.
    /// </summary>
    protected override void Start() {
        base.Start ();

        // check permission
        bool bPermitted = checkPermission ();
        if (bPermitted) {
            if (GameData.instance == null) {
                alert ("S_ALERT_GAME_DATA_ERROR");
                SoundManager.playError ();
            } else {
                if (processCheckVersionFlow ()) {
                    // normal flow
                    processNormalFlow ();
                }
            }
        }

        GameManager.generateDeviceId();

        SoundManager.playBGM_Main ();
        createDirts ();
        createClouds ();
        createTreesAndRocks ();
        createPlayer ();

        // this is due to the moving methods (cannot be overrided)
        player.walk ();

        updateTipButton ();

        // The menu buttons begin their staggered reveal half a second after the scene starts.
        MyUtils.delayProcess (0.5f, () => {
            showMenu ();
        });
    }

    /// <summary>
    /// Runs the version migration again after data has been replaced from the server. Its result is
    /// ignored so the normal flow is not started a second time.
    /// </summary>
    public void didLoadDataFromServer() {
        // like version checking, etc ...
        processCheckVersionFlow();
    }

    /// <summary>
    /// Compares the stored applicationVersion with each threshold in ascending order, so very old
    /// data goes through every later step as well. It returns false when the 1.2.0 reset prompt or
    /// the achievement compensation alert is raised, which makes Start skip the normal flow.
    /// Finally it stamps the current version into GameData so these steps no longer apply once that
    /// data is saved.
    /// </summary>
    private bool processCheckVersionFlow() {
        bool bKeepFlow = true;

        // check version
        string appVersion = null;
        if (GameData.instance != null) {
            appVersion = GameData.instance.applicationVersion;
        }
        string currVersion = MyUtils.getCurrVersion ();
        log("############ appVersion: " + appVersion + ", currVersion: " + currVersion);
        // Data older than 1.1.2 is read from the file at getFilePath_org. If it parses, it is
        // written back through GameData.save and the Play label is refreshed; a missing file is
        // only logged.
        if (GameManager.isLowerVersion(appVersion, "1.1.2")) {
            log("!!!!!!!!!!!!!!!!!!!!!!!!!! Version is lower than 1.1.2 -> DO GAME DATA ENCRYPTION !!!!!!!!!!!!!!!!!!!!!!!!!!");
            string orgFilePath = GameData.getFilePath_org ();
            if (File.Exists (orgFilePath)) {
                string content = MyUtils.readFile (orgFilePath);
                if (GameData.parseJsonString (content)) {
                    log ("######### load game data successfully!");
                    updatePlayButton ();
                    GameData.save ();
                }
            } else {
                MyUtils.log ("cannot find the file! " + orgFilePath);
            }
        }
        // Below 1.2.0: players at level 21 or higher first get the item attribute types unlocked.
        // Then a confirmation offers to clear the data in exchange for gems. The gem amount is
        // computed before the confirmation, so it reflects progress from before confirmedClearData
        // wipes it.
        if (GameManager.isLowerVersion(appVersion, "1.2.0")) {
            bKeepFlow = false;
            log("######## version is lower than 1.2.0!");
            if (GameData.instance != null) {
                // unlock the item attributes for high level players
                int playerLevel = GameData.instance.getPlayerLevel ();
                if (playerLevel >= 21) {
                    // This loop depends on the ItemAttr.Type values from CriticalChance to
                    // ExtraExp being contiguous and in order; every type in that range, both ends
                    // included, is unlocked.
                    for (ItemAttr.Type attrType = ItemAttr.Type.CriticalChance; attrType <= ItemAttr.Type.ExtraExp; attrType++) {
                        GameData.instance.unlockItemAttrType (attrType);
                    }
                }

                // reset the game data with compensation
                Sprite iconGem = MyUtils.getSpriteFromSheet ("icon_gem");
                int gemAmount = GameManager.calculateGemsForCompensation ();
                confirmCust ("S_CONFIRM_RESET_GAME_DATA_SPECIAL", () => {
                    dataDlg.confirmedClearData ();
                    GameData.instance.increaseGem (gemAmount);
                    GameData.instance.bNewGame = false;
                    GameData.save ();
                }, null, iconGem, gemAmount.ToString (), 50);
            }
        }
        // Below 1.3.7: the depository is reduced to level 1 and its build costs are refunded as
        // gold. Stash items are moved into the lost items, then an alert shows the refund. This
        // step leaves bKeepFlow unchanged, so the normal flow still runs after it.
        if (GameManager.isLowerVersion(appVersion, "1.3.7")) {
            log("######## version is lower than 1.3.7!");
            if (GameData.instance != null) {
                int gold = 0;

                // process depository
                int lv = GameData.instance.getToolLevel (BossItem.Type.Depository);
                // Sums the build cost of every level from the current one down to 2, so level 1 is
                // never refunded. For example, level 4 refunds getBuildCost(4) + getBuildCost(3) +
                // getBuildCost(2).
                for (int _lv = lv; _lv > 1; _lv--) {
                    int cost = BossItem.getBuildCost (_lv);
                    log("########### depository level: " + _lv + ", cost = " + cost);
                    gold += cost;
                }
                GameData.instance.setToolLevel (BossItem.Type.Depository, 1);

                // give gold
                GameData.instance.increaseMoney (gold);

                // process stash items
                List<Item> stashItems = GameData.instance.___temp_getStashItems ();
                log("######### stash items: " + stashItems.Count);
                foreach (Item item in stashItems) {
                    log("####### item: " + item);
                    GameData.instance.addLostItem (item);
                }
                GameData.instance.___temp_clearStashItems ();

                // give explanation
                Sprite iconGold = MyUtils.getSpriteFromSheet ("icon_gold");
                string txtGold = gold.ToString ();
                alertCust ("S_V137_DEPOSITORY_REMOVED", icon: iconGold, txt: txtGold, fontSize: 50);
            }
        }
        // Below 1.4.3: pioneers and daily reports are cleared, a refresh check of the HR center is
        // forced, and every employee's salary is halved with integer division (75 becomes 37).
        // Stash equipment display is switched on.
        if (GameManager.isLowerVersion(appVersion, "1.4.3")) {
            // clear the daily reports and ...
            log("################# clear daily report and pioneers!");
            GameData.instance.clearPioneers ();
            GameData.instance.clearDailyReports ();
            GameData.instance.checkLastRefreshHrCenterTime (true);

            log("################# halve all employee salary!");
            List<Employee> emps = GameData.instance.getEmployees ();
            foreach (Employee emp in emps) {
                emp.salary /= 2;
            }

            // also set display stash equipment flags
            UserPref.setDisplayStashEquipments (true);

            // check achievements
            if (GameManager.isPlatformSteam ()) {
                // reward gems for all achievements already done.
                List<Achievement> arr = GameData.instance.getAchievementList ();
                int compensation = 0;
                foreach (Achievement achieve in arr) {
                    int maxLevel = achieve.getCondition ();
                    if (maxLevel > 0) {
                        log (achieve.ToString ());

                        for (int i = 0, size = achieve.getCondition(); i < size; i++) {
                            int gem = achieve.getReward (i);
                            compensation += (gem / 2); // halve
                        }

                    }
                }
                // Gems are added before the alert; the second alert naming the amount appears only
                // after the first one is dismissed.
                if (compensation > 0) {
                    GameData.instance.increaseGem (compensation);
                    bKeepFlow = false;
                    alert ("S_V143_ACHIEVEMENT_REWARD_CHANGED_STEAM", () => {
                        string txtGems = MyUtils.getString ("S_GEMS", compensation);
                        string txt = MyUtils.getString ("S_ALERT_OBTAIN_SOMETHING", txtGems);
                        alert (txt);
                        SoundManager.play ("gain_gem");
                    });
                }
            }
        }

        // update current version
        if (GameData.instance != null) {
            GameData.instance.applicationVersion = currVersion;
        }

        return bKeepFlow;
    }

    /// <summary>
    /// Requests server settings only once per TempData lifetime, under a loading mask. Each key is
    /// optional, and flags count as on only when their value is exactly 1. A system-time error
    /// resets partial data. Otherwise a newer server version queues the upgrade prompt.
    /// Unregistered players with saved progress may then be asked to register. Half a second later,
    /// news or a random tip follows.
    /// </summary>
    private void processNormalFlow() {
        // load server info
        if (!TempData.instance.bLoadServerInfo) {
            // set this flag as loaded anyway to let the request its executing once only
            TempData.instance.bLoadServerInfo = true;
            
            // show waiting mark
            showLoadingAnim (1f);
            showMask ();

            // The service endpoint is chosen by the lowercased name of the platform enum.
            string serverUrl = GameManager.getPlatform ().ToString ().ToLower ();
            ConnManager.Instance.loadServiceInfo (serverUrl, (bool result, int respCode, JsonData data) => {
                hideLoadingAnim ();
                hideMask ();

                if (result && data != null && data.IsObject) {
                    IDictionary<string, JsonData> dict = data.AsObject;

                    // version
                    if (dict.ContainsKey ("version")) {
                        ServerInfo.Instance.version = dict ["version"].AsString;
                    }

                    // force_update
                    if (dict.ContainsKey ("force_update")) {
                        ServerInfo.Instance.bForceUpdate = dict ["force_update"].AsInt == 1;
                    }

                    // ad_rewarded_video
                    if (dict.ContainsKey ("ad_rewarded_video")) {
                        ServerInfo.Instance.bPlayRewardedVideoAd = dict ["ad_rewarded_video"].AsInt == 1;
                    }

                    // ad_interstitial
                    if (dict.ContainsKey ("ad_interstitial")) {
                        ServerInfo.Instance.bPlayInterstitialAd = dict ["ad_interstitial"].AsInt == 1;
                    }

                    // ad_banner
                    if (dict.ContainsKey ("ad_banner")) {
                        ServerInfo.Instance.bPlayBanerAd = dict ["ad_banner"].AsInt == 1;
                    }

                    ServerInfo.Instance.Info ();

                    if (GameData.instance != null) {
                        GameData.instance.systemTimeAdjustment = MyUtils.getElapsedSeconds (ServerInfo.Instance.systemTime);
                    }
                    // A detected system-time error takes priority over the upgrade prompt; the
                    // upgrade check runs only when no such error is found.
                    if (GameData.instance != null && GameData.instance.isSystemTimeError()) {
                        GameData.instance.resetPartialDataByErrorSystemTime ();

                        // show tips
                        alert ("S_ALERT_SYSTEM_TIME_ERROR");
                    } else {
                        // check for version
                        if (ServerInfo.Instance.version != null) {
                            string cv = MyUtils.getCurrVersion ();
                            bool bNeedUpgrade = GameManager.isHigherVersion (ServerInfo.Instance.version, cv);
                            if (bNeedUpgrade) {
                                bHasShownAlert = true; // no more tips
                                MyUtils.delayProcess (0.5f, () => {
                                    processUpgradeAppFlow ();
                                });
                            }
                        }
                    }

                    string userId = UserPref.getUserId ();
                    if (GameData.instance != null && !GameData.instance.bNewGame) {
                        if (string.IsNullOrEmpty (userId) && !bHasShownAlert) {
                            string key = "S_CONFIRM_REGISTER_USER_ID";
                            // The register prompt is offered only while the count returned for
                            // this key is 3 or less, and only when no other prompt has been
                            // queued.
                            int c = GameData.instance.increaseTipCount (key);
                            if (c <= 3) {
                                bHasShownAlert = true; // no more tips
                                confirm (key, () => {
                                    showRegisterDialog ();
                                });
                            }
                        }
                    }
                } else {
                    logWarning ("load service info failed! respCode: " + respCode);
                }
            });
        }

        // loadNews returns true on its first call, when it starts the request. No tip is shown
        // then, even if the server has no news. On later calls it returns false, and a random tip
        // appears when tips are on and no prompt is pending.
        MyUtils.delayProcess (0.5f, () => {
            if (!loadNews ()) {
                if (UserPref.isTipOn () && !bHasShownAlert) {
                    // showTipAlert advances this index before displaying, and wraps anything above
                    // 29 back to 1.
                    TempData.instance.tipIndex = MyUtils.randomInt (29);
                    showTipAlert ();
                }
            }
        });
    }

    /// <summary>
    /// Fetches news once per TempData lifetime and returns whether the request was started. Each
    /// news entry is identified by pkey and marked read before it is shown, so it appears only
    /// once. Chinese locales prefer message_zh and fall back to message; an empty text counts as
    /// absent.
    /// </summary>
    private bool loadNews() {
        if (!TempData.instance.bLoadNews) {
            TempData.instance.bLoadNews = true;

            string serverUrl = GameManager.getPlatform ().ToString ().ToLower ();
            ConnManager.Instance.loadNews (serverUrl, (bool result, int respCode, JsonData data) => {
                if (result && data != null && data.IsObject) {
                    IDictionary<string, JsonData> dict = data.AsObject;

                    if (dict.ContainsKey("pkey")) {
                        int pkey = dict["pkey"].AsInt;
                        if (!GameData.instance.isNewsRead(pkey)) {
                            GameData.instance.setNewsRead(pkey);

                            bool found = false;
                            if (!found && GameManager.isChinese()) {

                                if (!found && dict.ContainsKey ("message_zh")) {
                                    string txt = dict["message_zh"].AsString;
                                    if (!string.IsNullOrEmpty(txt)) {
                                        alert (txt);
                                        found = true;
                                    }
                                }
                            }

                            if (!found && dict.ContainsKey("message")) {
                                string txt = dict["message"].AsString;
                                if (!string.IsNullOrEmpty(txt)) {
                                    alert (txt);
                                    found = true;
                                }
                            }

                            if (!found) {
                                logWarning ("there is no message key!");
                            }
                        } else {
                            log ("already read the news. pkey: " + pkey);
                        }
                    } else {
                        logWarning ("there is no pkey!");
                    }
                } else {
                    if (respCode != 3) { // no news
                        logWarning ("load news failed! respCode: " + respCode);
                    }
                }
            });

            return true;
        } else {
            return false; // no news
        }
    }

    /// <summary>
    /// After the player confirms, it waits a quarter second, uploads the save to the server, and
    /// opens the store page only in the save's completion callback, so progress is kept before the
    /// app is left.
    /// </summary>
    private void processUpgradeAppFlow() {
        string txt = MyUtils.getString ("S_CONFIRM_NEW_APP_VERSION", ServerInfo.Instance.version);
        confirm (txt, () => {
            MyUtils.delayProcess(0.25f, () => {
                GameManager.Instance.saveToServer(() => {
                    GameManager.openAppURL();
                });
            });
        });
    }

    /// <summary>
    /// Closing a parent dialog also closes its children: login closes cannot-login, data closes the
    /// record list, and settings closes its language, advanced, music and resolution sub-dialogs.
    /// </summary>
    protected override void dialogWillHide(MyDialog dlg) {
        base.dialogWillHide (dlg);

        if (dlg == loginDlg && cannotLoginDlg.isVisible()) {
            cannotLoginDlg.hide (MyDialog.AnimationMode.Slide, false);
        }

        if (dlg == dataDlg && recordDlg.isVisible()) {
            recordDlg.hide (MyDialog.AnimationMode.Slide, false);
        }

        if (dlg == settingDlg) {
            if (languageDlg.isVisible()) {
                languageDlg.hide (MyDialog.AnimationMode.Unknown, true);
            }
            if (advSettingDlg.isVisible()) {
                advSettingDlg.hide (MyDialog.AnimationMode.Unknown, true);
            }
            if (bgmDlg.isVisible()) {
                bgmDlg.hide (MyDialog.AnimationMode.Unknown, true);
            }
            if (resolutionDlg.isVisible()) {
                resolutionDlg.hide (MyDialog.AnimationMode.Unknown, true);
            }
        }
    }

    protected override void dialogDidHide(MyDialog dlg) {
        base.dialogDidHide (dlg);
    }

    protected override void detectKeyCode ()
    {
        base.detectKeyCode();
    }

    /// <summary>
    /// Preferences are written after the base exit handling has run.
    /// </summary>
    public override void onExit ()
    {
        base.onExit ();

        UserPref.savePeference ();
    }

    /// <summary>
    /// Reapplies localized texts to this scene and to the settings dialog, whose own labels are not
    /// covered by initText.
    /// </summary>
    public void resetText() {
        initText();
        settingDlg.resetText ();
    }

    /// <summary>
    /// Sets the localized labels of the menu, tip and login/logout buttons. The Play label is
    /// refreshed last because its wording depends on both the language and whether a game exists.
    /// </summary>
    protected override void initText() {
        base.initText ();

        string txt = string.Empty;
        GameObject txtObj = null;

        txt = MyUtils.getString ("S_MAIN_MENU_SETTING");
        txtObj = btnSetting.transform.Find ("Text").gameObject;
        MyUtils.changeText (txtObj, txt);

        txt = MyUtils.getString ("S_EXIT_APP");
        txtObj = btnExit.transform.Find ("Text").gameObject;
        MyUtils.changeText (txtObj, txt);

        txt = MyUtils.getString ("S_MAIN_MENU_DATA");
        txtObj = btnBackup.transform.Find ("Text").gameObject;
        MyUtils.changeText (txtObj, txt);

        txt = MyUtils.getString ("S_MAIN_MENU_SETTING");
        MyUtils.changeText (settingDlg.lblTitle, txt);

        // tips
        txt = MyUtils.getString ("S_NEXT_TIP");
        txtObj = btnNextTip.transform.Find ("Text").gameObject;
        MyUtils.changeText (txtObj, txt);

        txt = MyUtils.getString ("S_DISABLE_TIP");
        txtObj = btnDisableTip.transform.Find ("Text").gameObject;
        MyUtils.changeText (txtObj, txt);

        if (userPanel != null) {
            Transform loginButton = userPanel.transform.Find ("Login Button");
            Transform logoutButton = userPanel.transform.Find ("Logout Button");

            // login / logout
            txt = MyUtils.getString ("S_LOGIN");
            txtObj = loginButton.transform.Find ("Text").gameObject;
            MyUtils.changeText (txtObj, txt);

            txt = MyUtils.getString ("S_LOGOUT");
            txtObj = logoutButton.transform.Find ("Text").gameObject;
            MyUtils.changeText (txtObj, txt);
        }

        updatePlayButton ();
    }

    /// <summary>
    /// Once per second, unless paused, it walks the humans list. A human past worldSize.x + 2 whose
    /// parallax speed is negative is destroyed. While there are no monsters, any human whose x is
    /// within 2 of the player's pauses the scenery and makes the player step back. When both lists
    /// are empty, two new humans spawn.
    /// </summary>
    protected override void Update() {
        base.Update ();

        // parallax
        float dt = Time.deltaTime;

        elapsedTime += dt;
        if (elapsedTime > 1) {
            elapsedTime -= 1;
            if (!bParallaxPaused) {
                for (int i = 0; i < humans.Count; ++i) {
                    MonsterSprite human = humans [i];
                    Vector2 playerPos = (player != null) ? player.getFootPos () : Vector2.zero;
                    Vector2 pos = human.getFootPos ();
                    MyParallax para = human.GetComponent<MyParallax> ();
                    if (pos.x > worldSize.x + 2 && para.speed < 0) {
                        Destroy (human.gameObject);
                        humans.RemoveAt (i);
                        // The index is decremented after RemoveAt so the element that shifted into
                        // this slot is not skipped.
                        --i;
                    } else {
                        if (monsters.Count == 0) {
                            // inspect where is the character
                            // if the character come to near,
                            // pause all parallax objects, then move the character back slightly.
                            float d = pos.x - playerPos.x;
                            if (d < 2) {
                                pauseParallaxObjects ();
                                if (player != null) {
                                    // face to fight
                                    player.idle ();
                                    player.showEmotion (MonsterSprite.Emotion.Surprise);
                                    MyUtils.delayProcess (0.4f, () => {
                                        // move back slightly
                                        player.setWalkSpeed (3);
                                        // The retreat target is 1.5 left of paraOffset.x, for
                                        // example -11.5 when paraOffset.x is -10. Arriving there
                                        // triggers the monster-spawning branch of OnPlayerArrived,
                                        // which needs an x below paraOffset.x.
                                        playerPos.x = -1.5f + paraOffset.x;
                                        player.moveTo(playerPos);
                                    });
                                }
                            }
                        }
                    }
                }
            }

            // create enemy
            if (humans.Count == 0 && monsters.Count == 0) {
                // create humans
                for (int i = 0, size = 2; i < size; ++i) {
                    createHuman ();
                }
            }
        }
    }

    /// <summary>
    /// The back key asks for confirmation, then saves game data before quitting.
    /// </summary>
    public override void doBack ()
    {
        confirm ("S_CONFIRM_EXIT_APP", () => {
            GameData.save();
            Application.Quit();
        });
    }

    /// <summary>
    /// On resume the permission is checked again, so the request dialog closes once access has been
    /// granted in system settings.
    /// </summary>
    protected override void OnApplicationPause(bool paused) {
        if (!paused) {
            // check permission
            checkPermission ();
        }

        base.OnApplicationPause (paused);
    }

    // parallax
    protected void pauseParallaxObjects(bool bForce=false) {
        if (!bParallaxPaused || bForce) {
            foreach (Transform child in parallaxLayer.transform) {
                MyParallax para = child.GetComponent<MyParallax> ();
                if (para != null) {
                    para.bPaused = true;
                }
            }
            foreach (MonsterSprite human in humans) {
                MyParallax para = human.GetComponent<MyParallax>();
                if (para != null) {
                    para.bPaused = true;
                }
            }
            bParallaxPaused = true;
        }
    }

    /// <summary>
    /// Undoes pauseParallaxObjects and also sets the player walking again, since the skit leaves
    /// the player idle while paused.
    /// </summary>
    protected void resumeParallaxObjects(bool bForce=false) {
        if (bParallaxPaused || bForce) {
            foreach (Transform child in parallaxLayer.transform) {
                MyParallax para = child.GetComponent<MyParallax> ();
                if (para != null) {
                    para.bPaused = false;
                }
            }
            foreach (MonsterSprite human in humans) {
                MyParallax para = human.GetComponent<MyParallax>();
                if (para != null) {
                    para.bPaused = false;
                }
            }

            player.walk ();
            bParallaxPaused = false;
        }
    }

    /// <summary>
    /// Clones the hidden cloud template into the scrolling layer. Its reset callback is applied
    /// once right away to choose a height and sprite. It then gets a random x within half the world
    /// width of the centre, plus offsetX.
    /// </summary>
    protected void createCloud(float offsetX=0) {
        GameObject obj = Instantiate (paraCloud);
        obj.transform.SetParent (parallaxLayer.transform);
        obj.SetActive (true);
        MyParallax para = obj.GetComponent<MyParallax> ();
        para.onResetPositionCB = OnResetCloudPosition;
        OnResetCloudPosition (para);
        float width = worldSize.x / 2;
        Vector3 vc = obj.transform.position;
        vc.x = MyUtils.randomWithin (-width, width) + offsetX;
        obj.transform.position = vc;
    }

    /// <summary>
    /// Reset handler for clouds. It keeps the object and x position, rolls a new height of
    /// random(2) plus 8 (shifted by paraOffset.y), and picks a new cloud sprite from the parallax
    /// atlas.
    /// </summary>
    private void OnResetCloudPosition(MyParallax para) {
        Vector3 pc = para.transform.position;
        pc.y = MyUtils.random (2) + 8 + paraOffset.y;
        para.transform.position = pc;

        int type = MyUtils.randomInt (CLOUD_TYPES) + 1;
        string id = "cloud_" + type;
        Sprite sprite = MyUtils.getSpriteFromSheet (id, "parallax_atlas");
        MyUtils.changeSprite (para, sprite);
    }

    /// <summary>
    /// Takes one of two tree types from ResourceObject and gives it a scrolling component. It
    /// starts 3 to 5 units beyond the right world edge, at a random height, with sorting order -10
    /// so it draws behind the characters.
    /// </summary>
    protected GameObject createTree() {
        int type = MyUtils.randomInt (2) + 1;
        string id = "tree_" + type;
        ResourceObject obj = ResourceObject.getInstance (id);
        if (obj != null) {
            obj.transform.SetParent (parallaxLayer.transform);
            MyParallax para = obj.gameObject.AddComponent<MyParallax> ();
            para.marginX = 1;
            para.speed = -1;
            para.onResetPositionCB = onResetPositionTree;
            Vector3 vc = obj.transform.position;
            vc.x = worldSize.x + MyUtils.randomWithin (3, 5) + paraOffset.x;
            vc.y = MyUtils.random (2.5f) + 2 + paraOffset.y;
            obj.transform.position = vc;
            obj.initSortingOrder (-10);
        }
        return obj.gameObject;
    }

    /// <summary>
    /// Same as createTree but for rocks: it starts 1 to 3 units beyond the right edge, at a random
    /// height from 0.7 up (shifted by paraOffset.y).
    /// </summary>
    protected GameObject createRock() {
        int type = MyUtils.randomInt (2) + 1;
        string id = "rock_" + type;
        ResourceObject obj = ResourceObject.getInstance (id);
        if (obj != null) {
            obj.transform.SetParent (parallaxLayer.transform);
            MyParallax para = obj.gameObject.AddComponent<MyParallax> ();
            para.marginX = 1;
            para.speed = -1;
            para.onResetPositionCB = onResetPositionRock;
            Vector3 vc = obj.transform.position;
            vc.x = worldSize.x + MyUtils.randomWithin (1, 3) + paraOffset.x;
            vc.y = MyUtils.random (2.8f) + 0.7f + paraOffset.y;
            obj.transform.position = vc;
            obj.initSortingOrder (-10);
        }
        return obj.gameObject;
    }

    /// <summary>
    /// Each reset destroys the tree and creates a fresh one at the right edge, so the number of
    /// trees stays constant.
    /// </summary>
    private void onResetPositionTree(MyParallax para) {
        Destroy (para.gameObject);
        createTree ();
    }

    private void onResetPositionRock(MyParallax para) {
        Destroy (para.gameObject);
        createRock ();
    }

    /// <summary>
    /// Places one scaled ground tile in the scrolling layer with sorting order -999, behind trees
    /// (-10) and characters (0). It is added to dirtList. A missing prefab logs a warning and
    /// returns null.
    /// </summary>
    protected GameObject createDirt(Vector2 pos, float scale=1.1f, bool bPaused=false) {
        GameObject dirtPrefab = MyUtils.getPrefab ("tile_dirt");
        if (dirtPrefab != null) {
            GameObject obj = Instantiate (dirtPrefab) as GameObject;
            obj.transform.SetParent (parallaxLayer.transform);
            obj.transform.localScale = new Vector2 (scale, scale);
            obj.transform.position = pos;
            MyUtils.setSortingOrder (obj, -999);

            Vector2 size = MyUtils.getBoundarySize (obj);

            MyParallax para = obj.AddComponent<MyParallax> ();
            para.marginX = 0.95f;
            para.speed = -1;
            para.bPaused = bPaused;
            dirtList.Add (obj);

            return obj;
        }
        MyUtils.logWarning ("cannot find the prefab!");
        return null;
    }

    protected void createDirts() {
        createDirts(Vector2.zero, false, 4);
    }

    /// <summary>
    /// Fills a grid four rows high. Columns are the world width divided by the tile scale, rounded
    /// up, plus columnsOffset; for example, width 20 gives ceil(18.18) + 4 = 23 columns, or 92
    /// tiles. Tiles sit on integer steps, so at scale 1.1 they overlap slightly.
    /// </summary>
    protected void createDirts(Vector2 offset, bool bPaused=false, int columnsOffset=4) {
        // move with player
        float scale = 1.1f;
        int columns = Mathf.CeilToInt (worldSize.x / scale) + columnsOffset; // add offset for preventing floating
        for (int i = 0; i < columns; ++i) {
            for (int j = 0; j < 4; ++j) {
                Vector2 pos = new Vector2 (i, j) + offset + paraOffset;
                createDirt (pos, scale, bPaused);
            }
        }
    }

    protected void createClouds(float offsetX=0) {
        // create cloud
        for (int i = 0; i < 10; ++i) {
            createCloud (offsetX);
        }
    }

    /// <summary>
    /// Makes two trees and two rocks. Their x is overridden to randomInt(4) * 2 without paraOffset,
    /// replacing the start position beyond the right edge that createTree and createRock set.
    /// </summary>
    protected void createTreesAndRocks() {
        // create tree and rock
        for (int i = 0; i < 2; ++i)
        {
            GameObject tree = createTree ();
            Vector3 vc = tree.transform.position;
            vc.x = MyUtils.randomInt(4) * 2;
            tree.transform.position = vc;
            GameObject rock = createRock ();
            vc = rock.transform.position;
            vc.x = MyUtils.randomInt(4) * 2;
            rock.transform.position = vc;
        }
    }

	/// <summary>
	/// The player stands at x worldSize.x / 2 + paraOffset.x (the centre, 0) and y 0.8 +
	/// paraOffset.y. Click moving is disabled, and OnPlayerArrived drives the skit whenever a move
	/// ends.
	/// </summary>
	protected void createPlayer() {
        // create character
        Vector2 pos = new Vector2 (worldSize.x / 2, 0.8f) + paraOffset;
        base.createPlayer(pos);

        player.disableClickMoving ();
        player.changeDirection (true);
        player.stand (true);
        player.initSortingOrder (0);
        player.onArriveCB = OnPlayerArrived;
        player.activate ();
    }

    /// <summary>
    /// The arrival x picks the next step. Left of paraOffset.x, the player walks back slowly to x 0
    /// and four monsters spawn. Beyond paraOffset.x + 2, the scenery resumes, the humans flee and
    /// the monsters hold still for 3 seconds. Arrivals between the two bounds do nothing.
    /// </summary>
    protected virtual void OnPlayerArrived(MonsterSprite ms) {
        Vector2 pos = player.getFootPos ();

        if (pos.x < paraOffset.x) {
            player.setWalkSpeed (1);
            pos.x = 0;
            player.moveTo (pos);

            // generate monster
            for (int i = 0, size = 4; i < size; ++i) {
                MonsterSprite monster = createMonster ();
                monster.walk ();
                monster.changeDirection (true);
            }
        } else if (pos.x > paraOffset.x + 2) {
            resumeParallaxObjects();

            foreach (MonsterSprite human in humans) {
                MyParallax para = human.GetComponent<MyParallax>();
                if (para != null) {
                    // Removing the human's scrolling component lets it be driven by moveTo alone.
                    // Its arrival then goes to OnHumanArrived, which removes and destroys it.
                    Destroy (para);

                    // run away
                    human.activate ();
                    Vector2 p = human.getFootPos ();
                    p.x = worldSize.x / 2 + 2;
                    human.moveTo (p);
                }
            }

            foreach (MonsterSprite monster in monsters) {
                MyParallax para = monster.GetComponent<MyParallax> ();
                if (para != null) {
                    para.bPaused = true;
                }
            }

            // prepare to fight
            MyUtils.delayProcess (3, () => {
                foreach (MonsterSprite monster in monsters)
                {
                    MyParallax para = monster.GetComponent<MyParallax> ();
                    if (para != null) {
                        para.speed = -0.2f;
                        para.bPaused = false;
                    }
                }
                foreach (MonsterSprite human in humans)
                {
                    // change speed for making parallax effect
                    MyParallax para = human.GetComponent<MyParallax>();
                    if (para != null) {
                        para.speed = -1;
                        human.idle();
                        human.changeDirection(false);
                    }
                }
            });
        }
    }

    /// <summary>
    /// Loads the monster prefab and adds the new monster to the list at once; from then on Update
    /// skips its approach check. It is placed behind the player by an offset from randomWithin(-2,
    /// -0.3), with a vertical offset from -0.6 to 1.2. When it scrolls off to the left, it is
    /// removed and destroyed.
    /// </summary>
    protected MonsterSprite createMonster() {
        GameObject mpObj = Resources.Load("Prefabs/monster", typeof(GameObject)) as GameObject;
        if (mpObj != null) {
            GameObject obj = Instantiate (mpObj, Vector3.zero, Quaternion.identity) as GameObject;
            obj.transform.SetParent (monsterLayer);
            MonsterSprite ms = obj.GetComponent<MonsterSprite>();
            Monster.Type type = Monster.Type.Unknown;
            ms.initWithType (type);
            ms.name = ms.dataobj.type.ToString();

            monsters.Add (ms);

            MyParallax para = ms.gameObject.AddComponent<MyParallax> ();
            para.marginX = 1;
            para.speed = 1;
            para.onResetPositionCB = onResetMonsterPosition;
            // random x offset
            Vector2 pc = player.getFootPos();
            float d = MyUtils.randomWithin (-2, -.3f) + pc.x;
            // random y offset
            float h = MyUtils.randomWithin(-0.6f, 1.2f) + pc.y;
            Vector2 vc = new Vector2(d, h);
            ms.setFootPos (vc);

            ms.initSortingOrder (0);

            return ms;
        }
        return null;
    }

    /// <summary>
    /// Creates an enemy swordsman in idle pose with a scrolling speed of -1. It starts 1 to 3 units
    /// beyond the right world edge, at a height set by the reset handler. Unlike a monster, a
    /// human's reset only re-rolls its height and is not destroyed.
    /// </summary>
    protected MonsterSprite createHuman() {
        GameObject mpObj = Resources.Load("Prefabs/Monster", typeof(GameObject)) as GameObject;
        if (mpObj != null) {
            GameObject obj = Instantiate (mpObj, Vector3.zero, Quaternion.identity) as GameObject;
            obj.transform.SetParent (monsterLayer);
            MonsterSprite ms = obj.GetComponent<MonsterSprite>();
            Monster.Type type = Monster.Type.Swordman;
            ms.initWithType (type);
            ms.bEnemy = true;
            ms.onArriveCB = OnHumanArrived;
            ms.name = ms.dataobj.type.ToString();

            ms.idle ();
            humans.Add (ms);

            MyParallax para = ms.gameObject.AddComponent<MyParallax> ();
            para.speed = -1;
            para.onResetPositionCB = onResetHumanPosition;
            onResetHumanPosition (para);
            // random x offset
            Vector2 vc = ms.getFootPos();
            vc.x = worldSize.x + MyUtils.randomWithin (1, 3) + paraOffset.x;
            ms.setFootPos (vc);

            ms.initSortingOrder (0);

            return ms;
        }
        return null;
    }

    /// <summary>
    /// Called when a fleeing human reaches its target; it is removed from the list and destroyed,
    /// which lets Update spawn a new pair once the monsters are gone as well.
    /// </summary>
    protected virtual void OnHumanArrived(MonsterSprite ms) {
        if (ms != null) {
            humans.Remove (ms);
            Destroy (ms.gameObject);
        }
    }

    /// <summary>
    /// Monsters are not recycled: leaving the left edge removes them from the list and destroys
    /// them.
    /// </summary>
    private void onResetMonsterPosition(MyParallax para) {
        MonsterSprite ms = para.GetComponent<MonsterSprite> ();
        if (ms != null) {
            monsters.Remove (ms);
            Destroy (ms.gameObject);
        }
    }

    private void onResetHumanPosition(MyParallax para) {
        MonsterSprite ms = para.GetComponent<MonsterSprite> ();
        if (ms != null) {
            // random y offset
            Vector2 vc = ms.getFootPos();
            vc.y = MyUtils.random(2.5f) + paraOffset.y;
            ms.setFootPos (vc);

            ms.initSortingOrder (0);
        }
    }

    /// <summary>
    /// The literal default is always replaced: "Continue" text when data exists and is not a new
    /// game, otherwise the localized new-game text.
    /// </summary>
    private void updatePlayButton() {
        string txt = "New Game";

        if (GameData.instance != null && !GameData.instance.bNewGame) {
            txt = MyUtils.getString ("S_MAIN_MENU_CONTINUE");
        } else {
            txt = MyUtils.getString ("S_MAIN_MENU_NEW_GAME");
        }

        Transform tr = btnPlay.transform.Find("Text");
        MyUtils.changeText (tr, txt);
    }

    /// <summary>
    /// After the delay, the button is shown and the hammer is struck at a point offset from it by
    /// its width minus 100 and by its height.
    /// </summary>
    private IEnumerator showButton(GameObject btn, float delay) {
        yield return new WaitForSeconds (delay);
        btn.SetActive (true);

        Vector3 pos = btn.transform.position;
        Vector2 size = MyUtils.getBoundarySize (btn);
        pos.x += size.x - 100;
        pos.y += size.y;
        animateHammer (pos);
    }

    /// <summary>
    /// Slides the button one screen width off to the side, left for even sibling indexes and right
    /// for odd ones. When the slide completes, the button is hidden and returned to its original
    /// position, so showButton can reveal it in place again.
    /// </summary>
    private IEnumerator hideButton(GameObject btn, float delay, float duration) {
        yield return new WaitForSeconds (delay);
        float screenW = MyUtils.getScreenSize ().x;
        int index = btn.transform.GetSiblingIndex ();
        Vector3 orgPos = btn.transform.position;
        float posX = orgPos.x + (index % 2 == 0 ? -screenW : screenW);
        btn.transform.DOMoveX (posX, duration)
            .SetEase(Ease.Linear)
            .OnComplete(() => {
                btn.SetActive(false);
                btn.transform.position = orgPos;
            });
    }

    /// <summary>
    /// Tilts the hammer 60 degrees around a point offset (60, -60) from it and shows the spark at
    /// (-50, -150). After 0.1 s, the rotation and position are restored and the spark is hidden.
    /// </summary>
    private void animateHammer(Vector2 pos) {
        hammer.transform.position = pos;
        Vector2 posHammerCenter = pos + new Vector2 (60, -60);
        hammer.transform.RotateAround (posHammerCenter, Vector3.forward, 60);

        Vector2 posSparkCenter = pos + new Vector2 (-50, -150);
        spark.transform.position = posSparkCenter;
        spark.SetActive (true);

        SoundManager.play ("metal_hit");

        MyUtils.delayProcess (0.1f, () => {
            hammer.transform.rotation = Quaternion.Euler(0, 0, 0);
            hammer.transform.position = pos;
            spark.SetActive (false);
        });
    }

    /// <summary>
    /// Starts one reveal coroutine per button, 0.2 s apart. Once the last delay has passed, the
    /// hammer goes home and the lock is released. For example, 6 buttons are revealed at 0 to 1.0 s
    /// and released at 1.2 s.
    /// </summary>
    public void showMenu() {
        if (!bMenuPresented && !bMenuAnimating) {
            bMenuPresented = true;
            bMenuAnimating = true;
            float delay = 0;
            foreach (Transform child in menuPanel.transform) {
                StartCoroutine (showButton (child.gameObject, delay));
                delay += 0.2f;
            }

            MyUtils.delayProcess (delay, () => {
                hammer.transform.position = orgHammerPos;
                bMenuAnimating = false;
            });
        }
    }

    /// <summary>
    /// The animated path staggers the slides 0.03 s apart and holds the lock until the last one's
    /// 0.4 s slide ends; it does nothing while another animation runs. The non-animated path hides
    /// the buttons at once, even during an animation.
    /// </summary>
    public void hideMenu(bool bAnimate=true) {
        if (bMenuPresented) {
            if (bAnimate) {
                if (!bMenuAnimating) {
                    bMenuPresented = false;
                    bMenuAnimating = true;
                    SoundManager.play ("dialog_hide");
                    float delay = 0;
                    float dr = 0.4f;
                    foreach (Transform child in menuPanel.transform) {
                        StartCoroutine(hideButton (child.gameObject, delay, dr));
                        delay += 0.03f;
                    }

                    MyUtils.delayProcess (delay + dr, () => {
                        bMenuAnimating = false;
                    });
                }
            } else {
                bMenuPresented = false;
                MyUtils.hideAllChildren (menuPanel.gameObject);
            }
        }
    }

    /// <summary>
    /// Requires game data. At difficulty 0, a user id of "tester" or "testerpc" calls
    /// setAsNonNewbie(false). bLeaving prevents a second scene change. The first play marks the
    /// opening story as triggered before loading the story scene, so later plays go straight to the
    /// game scene.
    /// </summary>
    public void doPlay() {
        SoundManager.play ("beep");
        

        if (GameData.instance != null) {
            int difficultyLevel = GameData.instance.getDifficultyLevel ();
            if (difficultyLevel > 0) {
                // forbid developer hack after playing difficult game
            } else {
                string userId = UserPref.getUserId ();
                if (userId != null) {
                    userId = userId.ToLower ();
                    if (userId == "tester" || userId == "testerpc") {
                        GameManager.setAsNonNewbie(false);
                    }
                }
            }

            if (!bLeaving) {
                bLeaving = true;

                if (!GameData.instance.isStoryTriggered (StoryView.Index.Begin)) {
                    GameData.instance.setStoryTriggered (StoryView.Index.Begin);
                    // play story
                    GameManager.Instance.changeScene ("StoryScene");
                } else {
                    GameManager.Instance.changeScene ("GameScene");
                }
            }
        } else {
            alert ("S_ALERT_CANNOT_PLAY");
            SoundManager.playError ();
        }
    }

    /// <summary>
    /// Appends this scene's dialogs that are currently visible to the base class list; the tip
    /// dialog is not included.
    /// </summary>
    public override List<MyDialog> getCurrVisibleDialogs() {
        List<MyDialog> visibleDialogs = base.getCurrVisibleDialogs ();

        if (settingDlg != null && settingDlg.isVisible()) {
            visibleDialogs.Add (settingDlg);
        }
        if (resolutionDlg != null && resolutionDlg.isVisible()) {
            visibleDialogs.Add (resolutionDlg);
        }
        if (advSettingDlg != null && advSettingDlg.isVisible()) {
            visibleDialogs.Add (advSettingDlg);
        }
        if (bgmDlg != null && bgmDlg.isVisible()) {
            visibleDialogs.Add (bgmDlg);
        }
        if (languageDlg != null && languageDlg.isVisible()) {
            visibleDialogs.Add (languageDlg);
        }
        if (dataDlg != null && dataDlg.isVisible()) {
            visibleDialogs.Add (dataDlg);
        }
        if (redeemCodeDlg != null && redeemCodeDlg.isVisible()) {
            visibleDialogs.Add (redeemCodeDlg);
        }
        if (inputEmailDlg != null && inputEmailDlg.isVisible()) {
            visibleDialogs.Add (inputEmailDlg);
        }
        if (registerDlg != null && registerDlg.isVisible()) {
            visibleDialogs.Add (registerDlg);
        }
        if (loginDlg != null && loginDlg.isVisible()) {
            visibleDialogs.Add (loginDlg);
        }
        if (cannotLoginDlg != null && cannotLoginDlg.isVisible()) {
            visibleDialogs.Add (cannotLoginDlg);
        }
        if (recordDlg != null && recordDlg.isVisible()) {
            visibleDialogs.Add (recordDlg);
        }
        if (creditDlg != null && creditDlg.isVisible()) {
            visibleDialogs.Add (creditDlg);
        }

        return visibleDialogs;
    }

    public void doSwitchMenu() {
        if (bMenuPresented) {
            hideMenu ();
        } else {
            showMenu ();
        }
    }

    public void doFacebook() {
        SoundManager.play ("beep");
        MyUtils.openURL ("http://facebook.com/samplegamepage");
    }

    public void doTwitter() {
        SoundManager.play ("beep");
        MyUtils.openURL ("http://twitter.com/samplegamepage");
    }

    /// <summary>
    /// The title, placeholder and typed text are reset on every open, so an earlier code is never
    /// shown again.
    /// </summary>
    public void doShowRedeemCodeDlg() {
        MyUtils.changeText (redeemCodeDlg.lblTitle, MyUtils.getString ("S_REDEEM_CODE_DLG_TITLE"));
        redeemCodeDlg.setPlaceholderText (MyUtils.getString ("S_CODE"));
        redeemCodeDlg.clearInputtedText ();
        redeemCodeDlg.show (MyDialog.AnimationMode.Slide, true);
    }

    public void doShowDataDialog() {
        dataDlg.show(MyDialog.AnimationMode.Slide, true);
    }

    public void doSettings() {
        settingDlg.show (MyDialog.AnimationMode.Slide, true);
    }

    /// <summary>
    /// Status values read from the server's redeem response. Only Available and Forever grant a
    /// gift; any other value is logged, and the code is still saved as used.
    /// </summary>
    public enum RedeemCodeStatus {
        Available = 0, // default
        Received = 1,
        Forever = 99,
    }

    /// <summary>
    /// The type is compared against single values in didInputRedeemCode, so a combined value such
    /// as 6 falls to the default case and grants nothing.
    /// </summary>
    public enum RedeemCodeType {
        Unknown = 0,
        FullVersion = 1,
        GainGems = 2,
        GainMoney = 4,
    }

    /// <summary>
    /// After the final boss is killed, this shows the ending scene with skipping allowed. Otherwise
    /// it shows the credits dialog, sized to the measured text height plus 30.
    /// </summary>
    public void doCredit() {
        if (GameData.instance.isFinalBossKilled ()) {
            TempData.instance.bCreditSkippable = true;
            GameManager.Instance.changeScene("TheEndScene");
        } else {
            SoundManager.play ("beep");

            creditDlg.show(MyDialog.AnimationMode.Zoom, true);

            Transform content = creditDlg.displayPanel.transform.Find("Text");
            float ch = MyUtils.getActualHeight (content.gameObject) + 30;
            creditDlg.setContentHeight (ch);

            // reset the position of the back panel
            creditDlg.displayPanel.transform.localPosition = new Vector2(0, 0);
        }
    }

    /// <summary>
    /// Available only below difficulty level 2. The gem compensation is computed before the
    /// confirmation, so it reflects progress from before GameData.reset. After reset, the story is
    /// pre-marked and a stashed customize machine is granted. A white overlay then fades in over 5
    /// seconds before the loading scene starts.
    /// </summary>
    public void doTransmigration() {
        SoundManager.playClickButton ();

        int diffLevel = GameData.instance.getDifficultyLevel ();
        if (diffLevel < 2) {
            Sprite iconGem = MyUtils.getSpriteFromSheet ("icon_gem");
            int gemAmount = GameManager.calculateGemsForCompensation ();
            string txtKey = "S_CONFIRM_RESET_GAME_DATA_TRANSMIGRATION";
            confirmCust (txtKey, () => {
                GameData.reset ();
                GameData.instance.bNewGame = false;
                GameData.instance.increaseDifficultyLevel ();
                GameData.instance.increaseGem (gemAmount);
                GameData.instance.setStoryTriggered (StoryView.Index.Begin);
                GameManager.setAsNonNewbie (true);

                Equipment equ = Equipment.getInstance (Equipment.Type.CustomizeMachine, 1);
                equ.bStashed = true;
                GameData.instance.addEquipment (equ, true);
                
                SoundManager.play ("holy");
                
                // fade in / fade out
                float dr = 5;

                RectTransform rt = UICanvas.GetComponent<RectTransform> ();
                GameObject ccp = MyUtils.createUIColorfulPanel (rt.rect, UICanvas); // full screen
                ccp.transform.SetParent (UICanvas.transform);
                ccp.transform.localPosition = new Vector2 (-clh.x / 2, -clh.y / 2);
                // fade in
                MyUtils.setColor (ccp, new Color32 (255, 255, 255, 0));

                Fade.In (ccp, dr, () => {
                    GameManager.Instance.changeScene ("LoadingScene");
                });
            }, null, iconGem, gemAmount.ToString (), 50);
        } else {
            // no more difficulty level!
        }
    }

    public void doLogin() {
        showLoginDialog ();
    }

    /// <summary>
    /// Requires both a stored user id and a token. Response code 300 is treated like success: the
    /// local id, token and email are cleared together with the cached challenge and friend list.
    /// Any other failure shows an alert with the code.
    /// </summary>
    public void doLogout() {
        string userId = UserPref.getUserId ();
        string token = UserPref.getToken ();
        string deviceId = UserPref.getDeviceId ();

        if (string.IsNullOrEmpty (userId) || string.IsNullOrEmpty (token)) {
            alert ("S_ALERT_CANNOT_ACCESS_UID");
            SoundManager.playError ();
            return;
        }

        ConnManager.Instance.logoutUser (userId, token, deviceId, (bool result, int respCode, JsonData data) => {
            if (result || respCode == 300) {
                UserPref.setUserId (null);
                UserPref.setToken (null);
                UserPref.setEmail (null);

                // clear challenge and all friends' datas
                TempData.instance.currChallenge = null;
                TempData.instance.friendList = null;

                updateUserPanel ();
            } else {
                string txt = MyUtils.getString ("S_ALERT_LOGOUT_FAILED", respCode);
                alert (txt);
                SoundManager.playError ();
            }
        });
    }

    public void showResolutionDialog() {
        resolutionDlg.show (MyDialog.AnimationMode.Slide, true);
    }

    public void hideDataDialog() {
        dataDlg.hide (MyDialog.AnimationMode.Unknown, true);
    }

    /// <summary>
    /// Without a list, the record dialog is opened by its own parameterless show.
    /// </summary>
    public void showRecordDialog(List<GameRecord> aRecordList = null) {
        if (aRecordList != null) {
            recordDlg.show (aRecordList);
        } else {
            recordDlg.show ();
        }
    }

    public void showRegisterDialog() {
        registerDlg.show (MyDialog.AnimationMode.Slide, true);
    }

    public void showLoginDialog() {
        loginDlg.show (MyDialog.AnimationMode.Slide, true);
    }

    public void showCannotLoginDialog() {
        cannotLoginDlg.show (MyDialog.AnimationMode.Slide, true);
    }

    public void showInputEmailDialog() {
        inputEmailDlg.clearInputtedText ();
        inputEmailDlg.show (MyDialog.AnimationMode.Slide, true);
        string txt = MyUtils.getString ("S_ACCOUNT_EMAIL");
        MyUtils.changeText (lblEmailDlgTitle, txt);
    }

    /// <summary>
    /// Hides the dialog, then trims and lowercases the code. Two keywords act locally without the
    /// server. Other codes are checked against the local used list, sent to the server, and marked
    /// used before any gift is given. If marking fails, an internal error is shown and nothing is
    /// granted.
    /// </summary>
    public void didInputRedeemCode(MyInputDialog dlg) {
        dlg.hide(MyDialog.AnimationMode.Unknown, true);

        string code = dlg.getInputtedText().Trim().ToLower();
        if (string.IsNullOrEmpty(code)) {
            log("code is empty!!!");
            return;
        }

        if (code == "downgrade") {
            GameManager.downgradeFullVersion ();
            SoundManager.play ("reset");

        } else if (code == "resetpref") {
            hideMask ();
            confirm ("S_CONFIRM_RESET_PREFERENCE", () => {
                UserPref.reset ();
                SoundManager.play ("reset");
            });

        } else {
            if (!GameData.instance.isRedeemCodeUsed (code)) {
                showLoadingAnim (1f);
                showMask ();
                ConnManager.Instance.sendRedeemCode (code, (bool result, int respCode, JsonData data) => {
                    hideLoadingAnim ();
                    hideMask ();

                    if (result) {
                        if (GameData.instance != null) {
                            // This returns false when the code cannot be recorded; nothing is
                            // granted then and an internal error is shown.
                            if (GameData.instance.setRedeemCodeAsUsed (code)) {
                                RedeemCodeStatus status = (RedeemCodeStatus)data ["status"].AsInt;
                                string retcode = data ["code"].AsString;
                                RedeemCodeType type = (RedeemCodeType)data ["type"].AsInt;
                                int amount = data ["amount"].AsInt;

                                log ("######### status: " + status + ", retcode: " + retcode + ", type: " + type + ", amount: " + amount);

                                string txtGift = string.Empty;
                                if (status == RedeemCodeStatus.Available ||
                                    status == RedeemCodeStatus.Forever) {
                                    switch (type) {
                                    case RedeemCodeType.FullVersion:
                                        GameManager.upgradeFullVersion ();
                                        txtGift += "\n- " + MyUtils.getString ("S_IAP_PRODUCT_FULL_VERSION");
                                        break;
                                    case RedeemCodeType.GainGems:
                                         GameData.instance.increaseGem (amount);
                                         txtGift += "\n- " + MyUtils.getString("S_GEMS", amount);
                                        break;
                                    case RedeemCodeType.GainMoney:
                                        GameData.instance.increaseMoney (amount);
                                        txtGift += "\n- " + MyUtils.getString ("S_GOLD_COINS", amount);
                                        break;
                                    default:
                                        logWarning ("Unknown type: " + type);
                                        break;
                                    }
                                } else {
                                    // wrong status!?
                                    logWarning("wrong status... status: " + status);
                                }

                                // The save, saving mask, success alert and fireworks run even when
                                // the status granted nothing; the gift list is then empty.
                                GameData.save ();

                                GameManager.Instance.getCurrScene ().showSavingMask (true);

                                MyScene scene = GameManager.Instance.getCurrScene ();
                                if (scene != null) {
                                    string txt = MyUtils.getString ("S_ALERT_REDEEM_CODE_SUCCESSFULLY", txtGift);
                                    scene.alert(txt);
                                }
                                SoundManager.play ("gain_epic_item");
                                playFireworks (4);
                            } else {
                                logWarning("the code has been used.");
                                alert("S_ALERT_INTERNAL_ERROR");
                                SoundManager.playError ();
                            }
                        } else {
                            logWarning("there is no GameData instance!!");
                            alert("S_ALERT_INTERNAL_ERROR");
                            SoundManager.playError ();
                        }
                    } else {
                        // v1.3.0 remove failed dialog caused by failed animation
                        MyUtils.delayProcess (0.3f, () => {
                            alert("S_ALERT_REDEEM_CODE_FAILED");
                            SoundManager.playError ();
                        });
                    }
                });
            } else {
                logWarning("the code has been redeemded.");
                alert("S_ALERT_REDEEM_CODE_USED");
                SoundManager.playError ();
            }
        }
    }

    /// <summary>
    /// The address is trimmed and validated before anything is sent. A bad format clears the mask
    /// and shows an alert. Otherwise the request runs under the loading mask and an alert reports
    /// the result.
    /// </summary>
    public void didInputEmail(MyInputDialog dlg) {
        dlg.hide(MyDialog.AnimationMode.Unknown, true);

        string email = dlg.getInputtedText().Trim();
        if (!StringUtils.isValidEmail (email)) {
            // invalid format
            hideMask ();
            alert("S_ALERT_EMAIL_FORMAT_INVALID");
            return;
        }

        showLoadingAnim (1f);
        showMask ();
        ConnManager.Instance.sendForgetLoginEmail (email, (bool result, int respCode, JsonData data) => {
            hideLoadingAnim ();
            hideMask ();

            if (result) {
                alert ("S_ALERT_SEND_ACC_EMAIL_OKAY");
            } else {
                alert ("S_ALERT_SEND_ACC_EMAIL_FAILED");
            }
        });
    }

    /// <summary>
    /// The tip button icon is grayed out while tips are off and gets its material back when they
    /// are on.
    /// </summary>
    private void updateTipButton() {
        GameObject img = btnSwitchTip.transform.Find ("Image").gameObject;
        if (UserPref.isTipOn ()) {
            MyUtils.changeMaterial (img);
        } else {
            MyUtils.grayscale (img);
        }
    }

    /// <summary>
    /// Flips the stored tip setting and shows a tip immediately when it is switched on.
    /// </summary>
    public void doSwitchTip() {
        SoundManager.play ("beep");
        bool bOn = UserPref.isTipOn ();
        bOn = !bOn;
        UserPref.setTipOn (bOn);

        updateTipButton ();

        // show the tip
        if (bOn) {
            showTipAlert ();
        }
    }

    public void doDisableTip() {
        UserPref.setTipOn (false);
        tipDlg.hide (MyDialog.AnimationMode.Unknown, true);

        updateTipButton ();
    }

    /// <summary>
    /// Tips appear only after a game has started, so a new game never shows them. The index wraps
    /// within 1 to 29 in both directions: going forward from 29 gives 1, and going back from 1
    /// gives 29.
    /// </summary>
    private void showTipAlert(bool bNext=true) {
        if (tipDlg != null && GameData.instance != null && !GameData.instance.bNewGame) {
            if (bNext) {
                ++TempData.instance.tipIndex;
                if (TempData.instance.tipIndex > 29) {
                    TempData.instance.tipIndex = 1;
                }
            } else {
                --TempData.instance.tipIndex;
                if (TempData.instance.tipIndex < 1) {
                    TempData.instance.tipIndex = 29;
                }
            }
            string txt = GameManager.getTipString (TempData.instance.tipIndex);
            tipDlg.show (txt, TextAnchor.MiddleCenter);
        } else {
            MyUtils.logWarning ("cannot find tip dialog object or not start game yet.");
        }
    }

    /// <summary>
    /// A tap on the alert mask also closes an open tip.
    /// </summary>
    public override void onClickAlertMask ()
    {
        base.onClickAlertMask ();

        // hide tip
        if (tipDlg.isVisible ()) {
            tipDlg.hide (MyDialog.AnimationMode.Unknown, true);
        }
    }

    public void doClickCopyright() {
        triggerSecretCount++;
        if (triggerSecretCount >= 7) {
            triggerSecretCount = 0;
            doShowRedeemCodeDlg ();
        }
    }

    /// <summary>
    /// Shows the greeting and logout button only when a user id is stored, otherwise only the login
    /// button. Nothing changes if any of the three child objects is missing.
    /// </summary>
    public void updateUserPanel() {
        if (userPanel != null) {
            Transform greeting = userPanel.transform.Find ("Greeting");
            Transform loginButton = userPanel.transform.Find ("Login Button");
            Transform logoutButton = userPanel.transform.Find ("Logout Button");

            if (greeting != null && loginButton != null && logoutButton != null) {
                string userId = UserPref.getUserId ();
                bool bLogin = !string.IsNullOrEmpty (userId);

                string txt = "Hello! " + userId;
                MyUtils.changeText (greeting, txt);
                greeting.gameObject.SetActive (bLogin);

                loginButton.gameObject.SetActive (!bLogin);

                logoutButton.gameObject.SetActive (bLogin);
            }
        }
    }

    /// <summary>
    /// Through JNI, it gets the current activity's package name and builds an application-details
    /// settings intent for it, then starts that intent. Any exception from these calls is logged
    /// instead of being thrown.
    /// </summary>
    public void doGoAndroidSettings() {
        try {
            using (AndroidJavaClass UnityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {
                using (AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject> ("currentActivity")) {
                    //Application package name
                    string packageName = currentActivity.Call<string> ("getPackageName");
                    using (AndroidJavaClass uriClass = new AndroidJavaClass ("android.net.Uri"))
                    using (AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject> ("fromParts", "package", packageName, null))
                    using (AndroidJavaObject intentObject = new AndroidJavaObject ("android.content.Intent", "android.settings.APPLICATION_DETAILS_SETTINGS", uriObject)) {
                        intentObject.Call<AndroidJavaObject>("addCategory", "android.intent.category.DEFAULT");
                        intentObject.Call<AndroidJavaObject>("setFlags", 0x10000000);
                        currentActivity.Call ("startActivity", intentObject);
                    }
                }
            }
        } catch (System.Exception ex) {
            Debug.LogException (ex);
        }
    }

    /// <summary>
    /// The factor is shown as a whole percentage, truncated; for example, 1.5 shows as 150 and
    /// 0.255 as 25.
    /// </summary>
    public void doShowDifficultyDescription() {
        float factor = GameManager.getDifficultyFactor ();
        int p = (int)(factor * 100);
        string txt = MyUtils.getString ("S_DIFFICULTY_DESC", p);
        alert (txt);
    }

    public void testing_doDisableDeveloperMode() {
        UserPref.setDeveloperMode (false);
        testingPanel.hide (MyDialog.AnimationMode.Immediately, false);
    }

    /// <summary>
    /// Writes the tutorial state, saves, and shows the saving mask right away.
    /// </summary>
    public void testing_doSkipTutorial() {
        GameData.instance.tutorialState = 999;
        GameData.save();
        GameManager.Instance.getCurrScene ().showSavingMask (true);
    }

    public void testing_doBattle() {
        if (!bLeaving) {
            bLeaving = true;

            // load current battle
            TempData.instance.currLand = null;

            GameManager.Instance.changeScene("AdventureScene", true);
        }
    }

    /// <summary>
    /// Opens the adventure scene with a generated land, guarded by bLeaving against repeated scene
    /// changes.
    /// </summary>
    public void testing_doVillage() {
        if (!bLeaving) {
            bLeaving = true;

            // to village
            TempData.instance.currLand = AdventureScene.testing_generateFakeLand(true);

            GameManager.Instance.changeScene("AdventureScene", true);
        }
    }

    public void testing_goLoadingScene() {
        GameManager.Instance.changeScene ("LoadingScene");
    }

    /// <summary>
    /// Resets game data, preferences and persistent data, then deletes the directory of stored
    /// language files.
    /// </summary>
    public void testing_clearData() {
        GameData.reset ();
        UserPref.reset ();
        PersistentData.reset ();

        // remove all image of learned language
        string path = Language.getDirPath();
        MyUtils.deleteDir (path);
    }

    #region testing

    public virtual void doTest() {
        MyUtils.log ("test...");
    }

    /// <summary>
    /// On top of the base testing hook, it clears the last load and save times, blanks the
    /// connected account, and empties the redeem code record, so codes pass the local used check
    /// again.
    /// </summary>
    protected override void testing()
    {
        base.testing ();

        UserPref.resetLastLoadDataTime ();
        UserPref.resetLastSaveDataTime ();
        UserPref.setConnectedAccount (string.Empty);
        GameData.instance.clearRedeemCodeDic ();
    }

    private void testing2() {
    }

    /// <summary>
    /// Drops the difficulty back to 0 and refreshes the widgets that depend on it.
    /// </summary>
    private void testing3() {
        GameData.instance.setDifficultyLevel (0);
        updateDiffiuclty ();
    }

    #endregion
}
