/*
 * Shows the list of available languages and lets the user switch the UI locale, downloading a
 * language's text when needed. `show` records the current locale and builds the list from the
 * server list that `loadFromServer` fetches. It uses `Language.getDefaultLanguageList` instead
 * when offline, when server loading is off, or when the fetch fails or returns nothing.
 * `initSelections` clones `templateBlock` once per language and writes the locale into the block's
 * name and the version into its Version label. `doSelectLanguage` reads both back from the clicked
 * button's parent block. After a confirm prompt, `confirmedSelection` switches to a local language
 * and `confirmDownload` fetches, saves and then switches. Both hide the dialog and, after a short
 * delay, refresh MainScene text or advance LoadingScene.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Mgl;

public class LanguageDialog : MyDialog {
    /// <summary>
    /// Locale code of a list entry that `initSelections` skips, so it never gets a block.
    /// </summary>
    private const string NEW_TEXT_LOCALE = "new_text";
    /// <summary>
    /// Locale active when the dialog was shown; used to highlight the matching block and to refuse
    /// choosing the same language again.
    /// </summary>
    private string currLocale;
    /// <summary>
    /// Locale of the last clicked block; the parameterless confirm callbacks `confirmedSelection`
    /// and `confirmDownload` read it from here.
    /// </summary>
    private string selectedLocale;
    private GameObject selectedBlock;
    /// <summary>
    /// Colour the last highlighted block had before `highlightBlock` overwrote it; `restoreBlock`
    /// writes this single saved colour back.
    /// </summary>
    private Color blockColor;
    
    private Color selectedBlockColor = new Color32(219, 138, 94, 255);

    /// <summary>
    /// When true and the network is reachable, `show` asks the server for the language list instead
    /// of using the default list.
    /// </summary>
    public bool bLoadFromServer = true;

    public LanguageDialog() {
    }

    protected override void Awake() {
        base.Awake();
        // The template only serves as the source for `Instantiate`; it stays inactive and each
        // clone is activated in `initSelections`.
        templateBlock.SetActive(false);
    }

    public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
        // The title is set before `base.show`, so it is updated whether or not showing succeeds.
        this.initText();
        if(base.show(mode, bPlaySoundEffect)) {
            // The locale is read again on every show, because an earlier selection may have
            // changed it.
            this.currLocale = UserPref.getLanguageCode();
            
            if(this.bLoadFromServer && MyUtils.isNetworkAvailable()) {
                // Asynchronous: the list is rebuilt only in the request callback, so blocks from
                // an earlier show stay until the response arrives.
                this.loadFromServer();
            }
            else {
                List<Language> langList = Language.getDefaultLanguageList();
                initSelections(langList);
            }

            // When the dialog is shown from the loading scene, the close button is hidden, so it
            // cannot be dismissed that way.
            if(LoadingScene.instance != null) {
                this.btnClose.SetActive(false);
            }

            return true;
        }
        return false;
    }

    protected override void initText() {
        string title = "Language";
        // The title stays the literal English word unless the active locale is one of the default
        // languages, in which case the localised string is used.
        string locale = I18n.GetLocale();
        if(Language.isDefault(locale)) {
            title = MyUtils.getString("S_MAIN_MENU_SET_LANGUAGE");
        }

        MyUtils.changeText(this.lblTitle, title);
    }

    public void initSelections(List<Language> list) {
        // Blocks are stacked downward in steps of block height plus `gapY`; for example, with a
        // 60-unit block, `idx` 2 sits at y = 2 × -(60 + 10) = -140.
        float totalHeight = 0f;
        float gapY = 10f;
        int idx = 0;
        Vector2 blockSize = this.templateBlock.GetSize();
        // Clears blocks from any earlier build, since both `show` and the server callback can call
        // this method.
        MyUtils.removeAllChildren(this.displayPanel);

        foreach(Language lang in list) {
            // Skipped entries do not advance `idx`, so they leave no gap in the column.
            if(lang.locale.CompareTo(NEW_TEXT_LOCALE) == 0) {
                // ignore this language
                continue;
            }

            float posX = 0;
            float posY = idx * -(blockSize.y + gapY);
            
            GameObject block = (GameObject)Instantiate(this.templateBlock);
            // The block name carries the locale; `doSelectLanguage` reads it back as the chosen
            // locale.
            block.name = lang.locale;
            block.transform.SetParent(this.displayPanel.transform);
            block.transform.localScale = new Vector2(1, 1);
            block.transform.localPosition = new Vector2(posX, posY);
            // Stretches the block across the panel width with zero left and right margins.
            MyUtils.setRTLeftRight(block, 0, 0);

            block.SetActive(true);

            GameObject displayNameObj = block.transform.Find("DisplayName").gameObject;
            MyUtils.changeText(displayNameObj, lang.displayName);

            GameObject versionObj = block.transform.Find("Version").gameObject;
            // The numeric version is kept as plain text in the Version child, so
            // `doSelectLanguage` can parse it as the remote version.
            MyUtils.changeText(versionObj, lang.version.ToString());

            GameObject displayVersionObj = block.transform.Find("DisplayVersion").gameObject;
            // Default languages show the word "default" in a fixed colour instead of "v." followed
            // by the version.
            if(lang.isDefault()) {
                MyUtils.changeText(displayVersionObj, "default");
                MyUtils.setColor(displayVersionObj, new Color32(255, 60, 64, 255));
            }
            else {
                string ver = "v." + lang.version;
                MyUtils.changeText(displayVersionObj, ver);
            }

            // Only the block whose locale equals `currLocale` is highlighted; if none matches, no
            // block is highlighted.
            if(this.currLocale.CompareTo(lang.locale) == 0) {
                this.highlightBlock(block);
            }

            // The height comes from the last placed block: with 60-unit blocks, a gap of 10 and
            // three blocks, the last posY is -140, so totalHeight = 140 + 60 = 200. It stays 0 if
            // every entry is skipped.
            totalHeight = -posY + blockSize.y;
            ++idx;
        }
        this.setContentHeight(totalHeight);
        // Scrolls the content back to the top after a rebuild.
        this.displayPanel.transform.localPosition = new Vector2(0, 0);
    }

    public void highlightBlock(GameObject block) {
        if(block) {
            Image img = block.GetComponent<Image>();
            // The block's current colour is saved before it is overwritten, so each call replaces
            // whatever colour an earlier call saved.
            this.blockColor = img.color;
            img.color = this.selectedBlockColor;
        }
    }

    public void restoreBlock(GameObject block) {
        if(block != null) {
            Image img = block.GetComponent<Image>();
            // Writes back the colour saved by the most recent `highlightBlock` call.
            img.color = this.blockColor;
        }
    }

    public void doSelectLanguage() {
        // The clicked object is a button inside a language block, so its parent is the block whose
        // name holds the locale.
        GameObject selObj = EventSystem.current.currentSelectedGameObject;
        if(selObj != null) {
            GameObject block = selObj.transform.parent.gameObject;
            this.selectedBlock = block;
            string locale = this.selectedLocale = block.name;
            GameObject displayNameObj = block.transform.Find("DisplayName").gameObject;
            string displayName = displayNameObj.GetComponent<Text>().text;
            GameObject versionObj = block.transform.Find("Version").gameObject;
            int remoteVersion = 0;
            // A failed parse leaves `remoteVersion` at 0, which is then compared against the
            // stored version below.
            int.TryParse(versionObj.GetComponent<Text>().text, out remoteVersion);
            
            // Default languages need no file, so they go straight to the same-language check and
            // the change confirmation.
            if(Language.isDefault(locale)) {
                // the language is default, change it directly
                this.willChangeLanguage(locale, displayName);
            }
            else {
                // check if file is exists
                string filePath = Language.getFilePath(locale);
                // A non-default language can be switched to locally only if its file already
                // exists at this path.
                FileInfo fileInfo = new FileInfo(filePath);
                if(fileInfo != null && fileInfo.Exists) {
                    int currentVersion = PersistentData.instance.getLanguageVersion(locale);
                    // A re-download is offered only when the list reports a newer version than the
                    // one recorded for the file. For example, remote 3 against stored 2 prompts,
                    // while 2 against 2 switches to the existing file.
                    if(remoteVersion > currentVersion) {
                        string text = MyUtils.getString("S_CONFIRM_DOWNLOAD_LANGUAGE_NEW_VERSION", remoteVersion);
                        // Confirming runs `confirmDownload`, which both fetches and applies the
                        // language; cancelling does nothing.
                        scene.confirm(text, this.confirmDownload, this.cancelSelection);
                    }
                    else {
                        this.willChangeLanguage(locale, displayName);
                    }
                }
                else {
                    // the language is not default, confirm to download
                    string text = MyUtils.getString("S_CONFIRM_DOWNLOAD_LANGUAGE");
                    // With no file on disk, the language must be downloaded before it can be used.
                    scene.confirm(text, this.confirmDownload, this.cancelSelection);
                }
            }
        }
        else {
            MyUtils.logWarning("there is no selected game object");
        }
    }

    private void willChangeLanguage(string locale, string displayName) {
        // Choosing the locale that is already active only shows an alert.
        if(this.currLocale.CompareTo(locale) == 0) {
            scene.alert("S_ALERT_SAME_LANGUAGE");
        }
        else {
            string text = MyUtils.getString("S_CONFIRM_CHANGE_LANGUAGE", displayName);
            // On confirm, `confirmedSelection` applies `selectedLocale`.
            scene.confirm(text, this.confirmedSelection, this.cancelSelection);
        }
    }

    private void confirmedSelection() {
        this.hide(AnimationMode.Unknown, true);
        // Repeats the same-locale guard from `willChangeLanguage` before switching.
        if(this.currLocale.CompareTo(this.selectedLocale) != 0) {
            float duration = 0.7f;
            scene.showLoadingAnim(duration, false);
            // The locale is saved and the text refreshed only after the delay, which matches the
            // loading animation's duration. MainScene resets its text in place; otherwise
            // LoadingScene moves on to its next scene.
            MyUtils.delayProcess(duration, () => {
                scene.hideLoadingAnim();
                UserPref.setLanguageCode(this.selectedLocale, false);
                if(MainScene.instance != null) {
                    MainScene.instance.resetText();
                }
                else if(LoadingScene.instance != null) {
                    LoadingScene.instance.goNextScene();
                }
            });
        }
        else {
            MyUtils.log("it's the same language, no need to change.");
        }
    }

    private void confirmDownload() {
        // The loading animation and alert mask stay up for the whole request. They are removed at
        // once on failure, or after the delay on success.
        scene.showLoadingAnim(1f, true);
        scene.showAlertMask();
        Singleton<ConnManager>.Instance.getLanguageData(selectedLocale, (result, respCode, data) => {
            bool ret = false;
            if(result) {
                if(data != null) {
                    // The response is an object with locale, text and version. The file is written
                    // before the version is recorded and the locale applied, and the locale used
                    // is the one from the response, not `selectedLocale`.
                    IDictionary<string, LitJson.JsonData> respObj = data.AsObject;
                    string locale = respObj["locale"].AsString;
                    string text = respObj["text"].AsString;
                    int version = respObj["version"].AsInt;
                    Language.createLanguageFile(locale, text);
                    PersistentData.instance.setLanguageVersion(locale, version);
                    UserPref.setLanguageCode(locale, true);
                    this.hide(AnimationMode.Unknown, true);
                    ret = true;

                    const float waitDuration = 0.7f;
                    MyUtils.delayProcess(waitDuration, () => {
                        scene.hideLoadingAnim();
                        scene.hideAlertMask();
                        if(MainScene.instance != null) {
                            MainScene.instance.resetText();
                        }
                        else if(LoadingScene.instance != null) {
                            LoadingScene.instance.goNextScene();
                        }
                    });
                }
            }

            // Covers both a failed request and a successful one that returned no data.
            if(!ret) {
                scene.hideLoadingAnim();
                scene.hideAlertMask();
                logWarning("download language failed! respCode: " + respCode);
                scene.alert("S_ALERT_CONNECTION_ERROR");
            }
        });
    }

    private void cancelSelection() {
    }

    public void doHelpTranslating() {
        string URL = "http://game-site.example/goblinxshop";
        string translationUrl = URL + "/game_text";
        MyUtils.openURL(translationUrl);
    }

    public void loadFromServer() {
        scene.showLoadingAnim(1f, true);
        scene.showAlertMask();
        Singleton<ConnManager>.Instance.getLanguageList((result, respCode, data) => {
            bool ret = false;
            
            // The loading indicators are removed as soon as the response arrives, before any
            // parsing.
            scene.hideLoadingAnim();
            scene.hideAlertMask();
            if(result) {
                if(data != null && data.Count > 0) {
                    List<Language> langList = new List<Language>();
                    List<LitJson.JsonData> dataArray = data.AsArray;
                    // Each array entry must provide locale, name, version and priority fields.
                    foreach(LitJson.JsonData lang in dataArray) {
                        IDictionary<string, LitJson.JsonData> source = lang.AsObject;
                        string locale = source["locale"].AsString;
                        string name = source["name"].AsString;
                        int version = source["version"].AsInt;
                        int priority = source["priority"].AsInt;
                   
                        // The server's version and priority overwrite those on the instance
                        // returned by `getInstance`.
                        Language langInfo = Language.getInstance(locale, name);
                        langInfo.version = version;
                        langInfo.priority = priority;
                        langList.Add(langInfo);
                    }

                    // Blocks are laid out in the order the server sent; priority is stored but not
                    // used for sorting here.
                    initSelections(langList);
                    ret = true;
                }
                else {
                    logWarning("no data!");
                }
            }
            else {
                logWarning("retrieve data failed! respCode: " + respCode);
            }

            // Any failure falls back to the default list, so a list is still shown on a server
            // error or empty reply.
            if(!ret) {
                List<Language> defLangList = Language.getDefaultLanguageList();
                this.initSelections(defLangList);
            }
        });
    }
}
