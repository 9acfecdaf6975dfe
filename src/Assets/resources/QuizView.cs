/*
 * Runs a short quiz with a character who slides in, speaks through a typing text box, and then
 * asks up to three multiple-choice questions. show() resets the counters and builds the character.
 * Each question then flows through generateNewQuiz, speak, didSpeak (which builds the answer
 * dialog and picture), doAnswer/showResult and doProceed. After the third result, doProceed speaks
 * a rating based on correctNumber. When that rating has finished typing, didSpeak sets
 * bDidShowFinalReview, and the next click in Update calls hide(). On PC resolutions, the dialogs,
 * fonts and answer blocks are scaled by the scaleFactor computed in setupDialog.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class QuizView : MonoBehaviour
{
    //----------------------------------
    // constant
    //----------------------------------
	private const float CHARACTER_SIZE = 400f;
    /// <summary>
    /// Answer dialog position as fractions of the screen width and height, used by setupDialog.
    /// </summary>
    private const float PC_DIALOG_X_PERCENT = 0.46f;
    private const float PC_DIALOG_Y_PERCENT = 0.3f;
    /// <summary>
    /// Speak dialog width as a fraction of the screen width, used in initCharacter.
    /// </summary>
    private const float PC_SPEAK_DIALOG_SCALE_X = 0.4f;
    /// <summary>
    /// Answer dialog width as a fraction of the screen width; its height follows the dialog's own
    /// aspect ratio.
    /// </summary>
    private const float PC_DIALOG_SCALE_X = 0.4f;
    /// <summary>
    /// Height-to-width ratio applied to the PC speak dialog, so a 768-wide dialog comes out about
    /// 592 high.
    /// </summary>
    private const float SPEAK_DLG_RATIO = 0.7714f; //Sprite: 810x625
    private const float PIC_SIZE = 128f;
    /// <summary>
    /// questionIdx is compared against this limit; the rating switch in doProceed covers correct
    /// counts 0 to 3.
    /// </summary>
    private const int MAX_QUESTIONS = 3;

    //----------------------------------
    // define
    //----------------------------------
    public delegate void DidSpeakDelegate();

    //----------------------------------
    // attribute
    //----------------------------------
    private Vector2 ORG_CHARACTER_POS = new Vector2(320, -50);
    /// <summary>
    /// Callback passed to show(); didSpeak invokes it after each question's speech, but only while
    /// bProcessing is true.
    /// </summary>
    private DidSpeakDelegate didSpeakCB;
    private Vector2 orgCharacterPos = Vector2.zero;
    /// <summary>
    /// Stays at 1 unless setupDialog runs on PC, which makes every later multiplication by it a
    /// no-op on other resolutions.
    /// </summary>
    private float scaleFactor = 1f;

    public GameScene gameScene;
    public GameObject character;
    public GameObject speakDlg;
    public GameObject answerDlg;
    public GameObject picPanel;
    public GameObject answerBlockPanel;
    public GameObject answerBlockTemplate;
    public GameObject btnProceed;

    /// <summary>
    /// True from the end of the intro speech until the first click, which starts the first
    /// question.
    /// </summary>
    private bool bBeginning = false;
    /// <summary>
    /// Set by show() and cleared by hide(); this stops didSpeakCB from firing once hiding has
    /// begun.
    /// </summary>
    private bool bProcessing = false;
    /// <summary>
    /// Guards speak() against overlap; while it is true, any new speak request is silently dropped.
    /// Only didSpeak clears it.
    /// </summary>
    private bool bSpeaking = false;
    /// <summary>
    /// Lets generateNewQuiz speak only once the character is in place; during an immediate show(),
    /// show() speaks the first question itself.
    /// </summary>
    private bool characterDidShow = false;
    /// <summary>
    /// Set by showResult; it makes doAnswer ignore further clicks and lets doProceed advance.
    /// </summary>
    private bool bDidShowResult = false;
    private bool bDidShowFinalReview = false;
    private Quiz quizData;
    /// <summary>
    /// Counts from 0, and generateNewQuiz increments it before use, so the questions are numbered 1
    /// to 3 and 4 means the quiz is finished.
    /// </summary>
    private int questionIdx = 0;
    private int correctNumber = 0;

    //==================================
    // <MonoBehaviour> functions
    //==================================
    public static void log(string str)
    {
        MyUtils.log(str);
    }
    public static void logWarning(string str)
    {
        MyUtils.logWarning(str);
    }
    public static void logError(string str)
    {
        MyUtils.logError(str);
    }

	void Awake()
	{
        // Layout must be sized before the dialogs are hidden, because setupDialog measures the
        // answer dialog.
        initByResolution();
        speakDlg.SetActive(false);
        answerDlg.SetActive(false);
        picPanel.SetActive(false);
        answerBlockTemplate.SetActive(false);
	}
	
	// Use this for initialization
	void Start () 
	{
        string answerTxt = MyUtils.getString("S_QUIZ_ANSWER");
        Transform titleTran = answerDlg.transform.Find("Title");
        MyUtils.changeText(titleTran, answerTxt);
	}
	
	// Update is called once per frame
	protected void Update () 
	{
        // A click closing the final review is checked first, so it takes priority over starting
        // the quiz.
        if (Input.GetButtonDown("Fire1")) {
            if (bDidShowFinalReview)
            {
                bDidShowFinalReview = false;
                hide();
            }
            else if (bBeginning) {
                generateNewQuiz();
                bBeginning = false;
            }
        }
	}

    void initByResolution()
    {
        if (GameManager.isResolutionForPC()) {
            setupDialog(answerDlg); 
        }
    }
    private void setupDialog(GameObject dlg)
    {
        // Example: a 1920x1080 screen with a 500x400 dialog gives ratio 0.8, width 768, height 614
        // (614.4 rounded), and scaleFactor 1.536.
        Vector2 screenSize = MyUtils.getScreenSize();
        Vector2 boundSize = MyUtils.getBoundarySize(dlg);
        float ratio = boundSize.y/boundSize.x;
        float width = Mathf.RoundToInt(screenSize.x*PC_DIALOG_SCALE_X);
        float height = Mathf.RoundToInt(width * ratio);
        dlg.SetSize(new Vector2(width, height));
        scaleFactor = width / boundSize.x;

        // For the same 1920x1080 screen this gives (883, 324), set in world coordinates through
        // transform.position.
        float posX = Mathf.RoundToInt(screenSize.x * PC_DIALOG_X_PERCENT);
        float posY = Mathf.RoundToInt(screenSize.y * PC_DIALOG_Y_PERCENT);
        answerDlg.transform.position = new Vector2(posX, posY);
        Transform tranTitle = dlg.transform.Find("Title");
        // The title's height is scaled by the same factor and then pinned to the top edge by
        // setting its y to height minus titleHeight.
        float titleHeight =  MyUtils.getBoundarySize(tranTitle).y;
        titleHeight = Mathf.RoundToInt(titleHeight*scaleFactor);
        tranTitle.SetHeight(titleHeight);
        Vector3 titlePos = tranTitle.localPosition;
        titlePos.y = Mathf.RoundToInt(height - titleHeight);
        tranTitle.localPosition = titlePos;
        Text titleText = tranTitle.GetComponent<Text>();
        int titleOrgSize = titleText.resizeTextMaxSize;
        // The title's maximum font size is multiplied by scaleFactor, so a best-fit size of 40
        // becomes 61 at 1.536.
        titleText.resizeTextMaxSize = Mathf.RoundToInt(titleOrgSize*scaleFactor);
    }

    private void initCharacter()
    {        
        Vector2 screenSize = MyUtils.getScreenSize();
        character.SetActive(true);
        Transform tranImagePanel = character.transform.Find("Image Panel");
        // Removes the image left by an earlier show(), so repeated calls don't stack character
        // images.
        if (tranImagePanel != null) {
            Destroy(tranImagePanel.gameObject);
        }
        GameObject imageObj = null;
        float characterSize = getCharacterSize();
        imageObj = Monster.createImageObjByType(Monster.Type.Rakshasa, 1, Color.white, characterSize);
        imageObj.name = "Image Panel";
        imageObj.transform.SetParent(character.transform);
        RectTransform rpIO = imageObj.GetComponent<RectTransform>();
        // Anchors and pivot sit at the bottom-left corner, and SetAsFirstSibling draws the image
        // behind the character's other children.
        rpIO.anchorMax = rpIO.anchorMin = rpIO.pivot = Vector2.zero;
        imageObj.transform.localPosition = Vector2.zero;
        imageObj.transform.localScale = Vector2.one;
        imageObj.transform.SetAsFirstSibling();

        if (GameManager.isResolutionForPC())
        {
            // On PC the character size is half the screen height, so on a 1080-high screen the
            // size is 540 and the resting position is (486, -67.5).
            float portX = characterSize*0.9f;
            float portY = -characterSize*0.125f;  
            orgCharacterPos = new Vector2(portX, portY);
            portX = -Mathf.RoundToInt(screenSize.x*0.18f);
            portY = Mathf.RoundToInt(screenSize.y*0.365f);
            speakDlg.transform.localPosition = new Vector2(portX, portY);
        }
        else {
            orgCharacterPos = ORG_CHARACTER_POS;
        }

        // Starts the character off-screen to the left at minus its size, so the DOMoveX in show()
        // slides it in horizontally.
        Vector2 port_initialPos = new Vector2(-characterSize, orgCharacterPos.y);
        character.transform.position = port_initialPos;

        // The speak dialog's size is measured before it is resized below; speakDlgScaleFactor
        // depends on this pre-resize width.
        Vector2 speakDlgSize = MyUtils.getBoundarySize(speakDlg);
        if (GameManager.isResolutionForPC())
        {
            Sprite sp = MyUtils.getSpriteFromSheet("speak_dlg_2");
            MyUtils.changeSprite(speakDlg, sp);
            speakDlg.transform.localScale = Vector2.one;
            // The dialog is 40% of the screen width, with its height taken from SPEAK_DLG_RATIO;
            // on a 1920-wide screen this is 768 wide.
            float sdWidth = (float)(screenSize.x * PC_SPEAK_DIALOG_SCALE_X);
            float sdHeight = (float)(sdWidth * SPEAK_DLG_RATIO);
            speakDlg.SetSize(new Vector2(sdWidth, sdHeight));
            float speakDlgScaleFactor = sdWidth/speakDlgSize.x;
            Vector2 picSize = new Vector2(PIC_SIZE, PIC_SIZE);
            // The 128 picture size becomes 230.4 on large PC screens and 153.6 otherwise.
            float picRatio = GameManager.isResolutionLargeForPC() ? 1.8f : 1.2f;
            picSize = picSize*picRatio;
            picPanel.SetSize(picSize);

            Transform tranScrollView = speakDlg.transform.Find("Scroll View");
            // Mirrors the scroll view horizontally through a negative x scale.
            tranScrollView.localScale = new Vector2(-1, 1);
            // The margin is 9.5% of the dialog width (73 for 768), and the bottom margin is
            // doubled.
            float mgf = Mathf.RoundToInt(sdWidth * 0.095f);
            MyUtils.setRTLeftRightBottomTop(tranScrollView.gameObject, mgf, mgf, mgf + mgf, mgf);
            Transform viewport = tranScrollView.transform.Find("Viewport");
            Transform contentTran = viewport.transform.Find("Content");
            Text speakText = contentTran.GetComponent<Text>();
            int speakOrgSize = speakText.fontSize;
            speakText.fontSize = Mathf.RoundToInt(speakOrgSize*speakDlgScaleFactor);
        }                
    }
    private float getCharacterSize()
    {
        // 400 on non-PC resolutions, half the screen height on PC.
        float characterSize = CHARACTER_SIZE;
        if (GameManager.isResolutionForPC()) {
            characterSize = MyUtils.getScreenSize().y/2f;
        }
        return characterSize;
    }

    private bool generateNewQuiz()
    {
        btnProceed.SetActive(false);
        // The index is incremented before the limit check, so the call after the third question
        // returns false, which doProceed uses to detect the end.
        ++questionIdx;
        if (questionIdx <= MAX_QUESTIONS)
        {
            quizData = Quiz.getInstance(Quiz.Type.Unknown);
            bDidShowResult = false;
            answerDlg.SetActive(false);
            speakDlg.SetActive(false);
            picPanel.SetActive(false);
            // When the character has not finished appearing, as in the immediate path of show(),
            // speaking is left to the caller.
            if (characterDidShow)
            {
                speak(quizData.message);
            }
            return true;
        } 
        else
        {
            MyUtils.log("questionIdx exceeds the maximum.");
            return false;
        }
    }
    public void show(bool bImmediately = false, DidSpeakDelegate callback=null)
    {
        bProcessing = true;
        didSpeakCB = callback;
        gameObject.SetActive(true);
        // Resets the per-run counters so that show() can be called again after a finished quiz.
        questionIdx = 0;
        correctNumber = 0;
        bDidShowFinalReview = false;
        initCharacter();
        // The immediate path skips the intro speech and the slide, placing the character directly
        // and speaking the first question.
        if (bImmediately) {
            bBeginning = false;
            generateNewQuiz();
            character.transform.position = orgCharacterPos;
            characterDidShow = true;
            speak(quizData.message);
        }
        else {
            // Slides in over 0.5 s and then plays the intro. Its callback sets bBeginning before
            // calling didSpeak, so didSpeak only clears bSpeaking and returns.
            character.transform.DOMoveX(orgCharacterPos.x, 0.5f).OnComplete(() => {
                characterDidShow = true;
                speak("S_TUTORIAL_QUIZ_0", () => {
                        bBeginning = true;
                        didSpeak();
                });
            });
            MyUtils.delayProcess(0.1f, () => {
                SoundManager.play("person_show_up");
            });
        }
    }
    public void hide()
    {
        bProcessing = false;
        // Finishes any in-progress typing before the speak dialog is deactivated on the next line.
        displayFullMessage();
        speakDlg.SetActive(false);
        answerDlg.SetActive(false);
        // Slides the character off to x = -400, then deactivates this view and resumes the game
        // scene if one exists.
        character.transform.DOMoveX(-400f, 0.5f).OnComplete(() => {
            gameObject.SetActive(false);
            if (GameScene.instance != null) {
                GameScene.instance.resume(true);
            }
        });

        MyUtils.delayProcess(0.1f, () => {
            SoundManager.play("person_disappear");
        });
    }

    private void speak(string msgKey, MyUtils.MyCallback aCallback=null)
    {
		// A request made while text is still typing is dropped, so its message never appears.
		if (speakDlg != null && !bSpeaking)
		{
			bSpeaking = true;
			speakDlg.SetActive (true);
			Transform speakAreaTran = speakDlg.transform.Find ("Scroll View");
            Transform viewportTran = speakAreaTran.transform.Find("Viewport");
            Transform contentTran = viewportTran.transform.Find("Content");
			TextTyper textTyper = contentTran.GetComponent<TextTyper> ();
			string speakTxt = MyUtils.getString (msgKey);
            // Without a custom callback, the end of typing goes to didSpeak, which drives the next
            // step of the quiz.
            if (aCallback != null)
            {
                textTyper.onFinishCB = aCallback;
            }
            else {
                textTyper.onFinishCB = didSpeak;
            }
            // 0.03 is passed to TextTyper.begin as its speed argument.
            float speedRange = 0.03f;
			textTyper.begin (speakTxt, speedRange);
		}
    }
    private void didSpeak()
    {
        bSpeaking = false;
        if (bBeginning) {
            return;
        }
        // After the rating speech, questionIdx is 4, so this falls to the else branch and arms the
        // final-review click.
        if (questionIdx <= MAX_QUESTIONS && quizData != null)
        {
            showAnswerDialog();
            // The panel is measured before it is cleared, and the new target image is built at
            // that width.
            Vector2 picSize = MyUtils.getBoundarySize(picPanel);
            MyUtils.removeAllChildren(picPanel);
            var imgobj = quizData.createTargetObjectImage(picSize.x);
            if (imgobj != null) {
                imgobj.transform.SetParent(picPanel.transform);
                // Offsets the image by half the panel size to the left and upward within the
                // panel.
                imgobj.transform.localPosition = new Vector2(-picSize.x/2f, picSize.y/2f);
                picPanel.SetActive(true);
            }
            else {
                MyUtils.logWarning("imgobj is null!");
            }
            if (bProcessing && didSpeakCB != null) {
                didSpeakCB();
            }
        }
        else
        {
            bDidShowFinalReview = true;
        }
    }
    private void displayFullMessage()
    {
        if (speakDlg != null)
        {
            speakDlg.SetActive(true);
            Transform speakAreaTran = speakDlg.transform.Find("Scroll View");
            Transform viewportTran = speakAreaTran.transform.Find("Viewport");
            Transform contentTran = viewportTran.transform.Find("Content");
            TextTyper textTyper = contentTran.GetComponent<TextTyper>();
            textTyper.displayFull();
        }
    }
    private void showAnswerDialog()
    {        
        // Clears the previous question's blocks before building new ones.
        MyUtils.removeAllChildren(answerBlockPanel);
        answerDlg.SetActive(true);
        // The actual size is read after activation, because the layout is measured only once the
        // dialog is active.
        Vector2 actSize = MyUtils.getActualBoundarySize(answerDlg);
        float answerBlockHeight = 70f;
        // On PC the sizes scale with scaleFactor; at 1.536, the height 70 becomes 108 and the
        // margin 10 becomes 15.
        float blockMargin = GameManager.isResolutionForPC() ? 10f : 5f;
        if (GameManager.isResolutionForPC()) {
            answerBlockHeight = Mathf.RoundToInt(answerBlockHeight*scaleFactor);
            blockMargin = Mathf.RoundToInt(blockMargin*scaleFactor);
        }
        if (quizData != null) {
            GameObject titleObj = answerDlg.transform.Find("Title").gameObject;
            float titleHeight = MyUtils.getBoundarySize(titleObj).y;
            float marginH = 40;
            // The block panel's top margin pushes the blocks below the title, plus one block
            // margin.
            float marginTop = actSize.y - titleObj.transform.localPosition.y + titleHeight + blockMargin;
            MyUtils.setRTLeftRightBottomTop(answerBlockPanel, marginH, marginH, marginH, marginTop);
            List<string> itemList = quizData.answerStrList;
            // Builds one block per answer string from the template; the template itself stays
            // inactive.
            for (int i = 0; i < itemList.Count; ++i)
            {
                GameObject blockObj = (GameObject)GameObject.Instantiate(answerBlockTemplate);
                blockObj.name = "Answer " + (i+1);
                blockObj.transform.SetParent(answerBlockPanel.transform);
                Vector2 blockSize = MyUtils.getBoundarySize(blockObj);
                float sizeW = Mathf.RoundToInt(blockSize.x*scaleFactor);
                blockSize = new Vector2(sizeW, answerBlockHeight);
                blockObj.SetSize(blockSize);
                Vector3 blockPos = answerBlockTemplate.transform.localPosition;
                // Blocks stack downward, so at height 108 and margin 15 the third block (i = 2)
                // sits at y = -246.
                blockPos.y = -i*(answerBlockHeight+blockMargin);
                blockObj.transform.localPosition = blockPos;

                GameObject buttonObj = blockObj.transform.Find("Button").gameObject;
                Transform indexNumberTran = buttonObj.transform.Find("Index Number");
                MyUtils.changeText(indexNumberTran, (i+1).ToString());
                buttonObj.SetSize(new Vector2(answerBlockHeight, answerBlockHeight));
                // The index-number label is 20 smaller than the square button on each side.
                indexNumberTran.SetSize(new Vector2(answerBlockHeight-20f, answerBlockHeight-20f));
                MyCustValue buttonMcv = buttonObj.GetComponent<MyCustValue>();
                // Stores the 1-based choice number, which doAnswer and showResult compare with
                // quizData.answer.
                buttonMcv.num1 = i + 1;
                GameObject textObj = blockObj.transform.Find("Text").gameObject;
                GameObject imgObj = blockObj.transform.Find("Image").gameObject;

                if (quizData.answerType == Quiz.AnswerType.Text)
                {
                    string txt = itemList[i];            
                    MyUtils.changeText(textObj, txt);
                    float rw = blockSize.x - answerBlockHeight - blockMargin;
                    textObj.SetSize(new Vector2(rw, answerBlockHeight));
                    textObj.transform.localPosition = new Vector2(answerBlockHeight+blockMargin, 0f);
                    Text textComp = textObj.GetComponent<Text>();
                    int textOrgSize = textComp.resizeTextMaxSize;
                    // Scaling reads from the freshly cloned block, whose size matches the
                    // unmodified template, so the scaling does not accumulate across questions.
                    textComp.resizeTextMaxSize = Mathf.RoundToInt(textOrgSize*scaleFactor);
                    textObj.SetActive(true);
                    imgObj.SetActive(false);                    
                }
                else if (quizData.answerType == Quiz.AnswerType.Image) 
                {
                    string imgName = itemList[i];
                    // An empty image name is shown as the localized "all incorrect" text instead
                    // of a picture.
                    if (!string.IsNullOrEmpty(imgName)) {
                        Sprite sp = MyUtils.getSpriteFromSheet(imgName);
                        MyUtils.changeSprite(imgObj, sp);

                        imgObj.SetSize(new Vector2(answerBlockHeight, answerBlockHeight));
                        imgObj.transform.localPosition = new Vector2(answerBlockHeight+blockMargin, 0f);
                        textObj.SetActive(false);
                        imgObj.SetActive(true);
                    }
                    else {
                        string txt = MyUtils.getString("S_ANSWER_ALL_INCORRECT");
                        MyUtils.changeText(textObj, txt);
                        float rw = blockSize.x - answerBlockHeight - blockMargin;
                        textObj.SetSize(new Vector2(rw, answerBlockHeight));
                        textObj.transform.localPosition = new Vector2(answerBlockHeight+blockMargin, 0f);
                        Text textComp = textObj.GetComponent<Text>();
                        int textOrgSize = textComp.resizeTextMaxSize;
                        textComp.resizeTextMaxSize = Mathf.RoundToInt(textOrgSize*scaleFactor);
                        textObj.SetActive(true);
                        imgObj.SetActive(false);                    
                    }
                }

                GameObject resultIconObj = buttonObj.transform.Find("Result Icon").gameObject;
                // The result icon stays hidden until showResult reveals it.
                resultIconObj.SetActive(false);
                blockObj.SetActive(true);
            }
        }
        else
        {
            MyUtils.logWarning("quizData is null!");
        }
    }
    public void doAnswer()
    {
        // Only one answer is accepted per question.
        if (bDidShowResult) {
            return;
        }
        // The clicked button is found through the currently selected GUI object, whose MyCustValue
        // holds the choice number.
        GameObject selectedGO = MyUtils.getSelectedGUI();
        MyCustValue buttonMcv = selectedGO.GetComponent<MyCustValue>();
        int selectedNum = buttonMcv.num1;
        MyUtils.log("######## " + selectedNum + " <---> " + quizData.answer);
        // A correct answer awards one gem, plays the flying-gem animation and counts toward the
        // final rating.
        if (selectedNum == quizData.answer)
        {
            SoundManager.play("say_yes");
            GameData.instance.increaseGem(1);
            gameScene.playFlyingGemAnimation(1);
            ++correctNumber;
        }
        else {
            SoundManager.play("say_no");
        }
        showResult();
    }
    private void showResult()
    {
        bDidShowResult = true;
        // Every block gets a result icon: a green check on the correct choice and a red cross on
        // every other choice.
        foreach (Transform blockTran in answerBlockPanel.transform)
        {             
            GameObject buttonObj = blockTran.transform.Find("Button").gameObject;
            MyCustValue buttonMcv = buttonObj.GetComponent<MyCustValue>();
            int ansNum = buttonMcv.num1;
            Transform resultIconTran = buttonObj.transform.Find("Result Icon");
            if (resultIconTran != null) {
                resultIconTran.gameObject.SetActive(true);
                string iconName = ansNum == quizData.answer ? "icon_vvv" : "icon_xxx";
                Color iconColor = ansNum == quizData.answer ? MyColor.green : MyColor.red;
                Sprite sp = MyUtils.getSpriteFromSheet(iconName);
                MyUtils.changeSprite(resultIconTran, sp);
                MyUtils.setColor(resultIconTran.gameObject, iconColor);
            }
        }
        btnProceed.SetActive(true);
        // The proceed button reads "done" on the last question and "next" otherwise.
        string btnTextKey = (questionIdx == MAX_QUESTIONS) ? "S_DONE" : "S_NEXT";
        string btnText = MyUtils.getString(btnTextKey);
        Transform btnTextObj = btnProceed.transform.Find("Text");
        MyUtils.changeText(btnTextObj, btnText);
    }
    public void doProceed()
    {        
        // Thanks to short-circuiting, generateNewQuiz runs only after a result is shown. When it
        // succeeds, the next question has already started; when it fails, the quiz ends here.
        if (bDidShowResult && !generateNewQuiz()) {
            answerDlg.SetActive(false);
            MyUtils.removeAllChildren(picPanel);
            string resultKey = null;
            // Picks a rating key from the number of correct answers, 0 to 3.
            switch (correctNumber)
            {
                case 0:
                    resultKey = "S_QUIZ_RESULT_POOR";
                    break;
                case 1:
                    resultKey = "S_QUIZ_RESULT_NORMAL";
                    break;
                case 2:
                    resultKey = "S_QUIZ_RESULT_GOOD";
                    break;
                case 3:
                    resultKey = "S_QUIZ_RESULT_EXCELLENT";
                    break;
            }
            // The rating is spoken with the default callback, so didSpeak then sets
            // bDidShowFinalReview and the next click hides the view.
            speak(resultKey);
        }
    }
}
