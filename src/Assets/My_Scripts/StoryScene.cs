/*
 * Plays a scripted intro cutscene as a numbered state machine, then switches to "GameScene". Start
 * builds the scene, places two humans and schedules state 0. Each state in playAnimByState
 * advances in one of four ways: after a speech callback, after a timed delay, when the player
 * arrives from a walk (OnPlayerArrived), or, in state 2, through a distance check in FixedUpdate.
 * Every transition adds one to state and calls playAnimByState, so states run strictly in order.
 * Once the last state sets bReadyToLeave, a Fire1 press calls exit.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoryScene : MainScene
{
    /// <summary>
    /// Used for the two long walks (states 7 and 19), for placing the new parallax layer and for
    /// shifting the camera in state 8, so the walk and the view both move the same 15 units left.
    /// </summary>
    private const float SHIFT_X_DISTANCE = -15f;

    #region Editor properties
    public GameObject lblTouchScreen;
    public GameObject btnSkip;
    #endregion

    #region Public variables
    /// <summary>
    /// Awake keeps the first instance here and destroys the GameObject of any later duplicate.
    /// </summary>
    public static StoryScene theInstance = null;
    #endregion

    #region Private variables
    /// <summary>
    /// Selects the case in playAnimByState; set to -1 in Start so the first gotoNextState lands on
    /// 0.
    /// </summary>
    private int state; // 故事情景的狀態
    /// <summary>
    /// Set only in state 19; Update clears it before calling exit, so extra presses do nothing.
    /// </summary>
    private bool bReadyToLeave; // 可以離開
    #endregion

    #region Unity lifecycle

    protected override void Awake()
    {
        base.Awake();

        if (theInstance == null)
            theInstance = this;
        else if (theInstance != this)
            Destroy(gameObject);
    }

    protected override void updateUIs()
    {
    }

    protected override void Start()
    {
        Singleton<GameManager>.Instance.setCurrentScene(this);

        // 先關閉文字，文字出現時會有漸淡效果
        lblTouchScreen.SetActive(false);
        // Starts the label faded out so showTouchScreenText can fade it in when the story ends.
        Fade.Out(lblTouchScreen, 0.05f);

        // 播放背景音樂
        SoundManager.playBGM_Main();

        // 產生場景物件
        createDirts(Vector2.zero);
        createClouds();
        createPlayer();

        // 產生人類
        for (int i = 0; i < 2; i++)
        {
            // Human 0 ends at (1.2 + half world width, -4.5) and human 1 at (1.7 + half world
            // width, -3.5); FixedUpdate measures against human 1 in state 2.
            var human = createHuman();
            human.dataobj.feedHumanItems();
            var footPos = human.getFootPos();
            float worldMinusX = worldSize.x / 2f;
            footPos.x = (i == 0 ? 1.2f : 1.7f) + worldMinusX;
            footPos.y = (i == 0 ? -4.5f : -3.5f);
            human.setFootPos(footPos);
            human.initSortingOrder(0);
        }

        pauseParallaxObjects(false);
        player.changeDirection(true);
        player.idle();

        // With the default delay, state becomes 0 about 2.5 s after Start.
        state = -1;
        gotoNextState(2.5f);
    }

    protected override void Update()
    {
        // Detect if the Trigger button pressed.
        var dt = Time.deltaTime;
        // Keeps elapsedTime within 0 to 1 by removing a whole second each time it passes 1.
        elapsedTime += dt;
        if (elapsedTime > 1f)
            elapsedTime -= 1f;

        if (Input.GetButtonDown("Fire1"))
        {
            // Presses before state 19 are ignored.
            if (bReadyToLeave)
            {
                bReadyToLeave = false;
                exit();
            }
        }
    }

    protected override void FixedUpdate()
    {
        // State 2 has no timed transition; it advances only when the player's foot comes within 2
        // units of humans[1]'s foot, which needs the two humans Start creates.
        if (state == 2)
        {
            // 主角碰到第一個人
            var playerPos = player.getFootPos();
            var humanPos = humans[1].getFootPos();
            var distanceBetweenPlayerAndHuman = MyUtils.getDistance(playerPos, humanPos);
            if (distanceBetweenPlayerAndHuman < (2f))
            {
                state++;
                playAnimByState();
            }
        }
    }

    #endregion

    protected override void initToolbar()
    {
    }

    protected override void initByResolution()
    {
    }

    public void exit()
    {
        // The bLeaving guard makes the scene change requested at most once, even if exit is called
        // again.
        if (!bLeaving)
        {
            bLeaving = true;
            Singleton<GameManager>.Instance.changeScene("GameScene");
        }
    }

    private void gotoNextState(float delay = 2.5f)
    {
        // Each delayed callback advances exactly one state, by default 2.5 s later.
        MyUtils.delayProcess(delay, () =>
        {
            // 狀態 +1，並播放該狀態動畫
            state++;
            playAnimByState();
        });
    }

    private void playAnimByState()
    {
        log(">>> state: " + state);

        // Captured once on entry; states 5, 7 and 19 derive their move targets from it.
        var playerPos = player.getFootPos();

        switch (state)
        {
        case 0:
            pauseParallaxObjects();
            player.changeDirection(true);
            player.idle();
            playerSpeak("S_STORY_BEGIN_1", onPlayerFinishSpeak);
            break;
        case 1:
            pauseParallaxObjects();
            player.idle();
            playerSpeak("S_STORY_BEGIN_2", onPlayerFinishSpeak);
            break;
        case 2:
            resumeParallaxObjects();
            break;
        case 3:
            pauseParallaxObjects();
            player.idle();
            // No speech here, so the next state simply follows after the default 2.5 s.
            player.showEmotion(MonsterSprite.Emotion.Surprise);
            gotoNextState();
            break;
        case 4:
            pauseParallaxObjects();
            player.idle();
            playerSpeak("S_STORY_BEGIN_3", onPlayerFinishSpeak);
            break;
        case 5:
            pauseParallaxObjects();
            player.hideDialogue();
            // Turns happen at 0, 0.5, 1.0, 1.5 and 2.0 s, ending facing false; timeDelay reaches
            // 2.5 s, so state 6 starts half a second after the last turn.
            float durationPerMove = 0.5f;
            float timeDelay = 0f;
            player.changeDirection(false);
            timeDelay += durationPerMove;
            MyUtils.delayProcess(timeDelay, () =>
            {
                player.changeDirection(true);
            });
            timeDelay += durationPerMove;
            MyUtils.delayProcess(timeDelay, () =>
            {
                player.changeDirection(false);
            });
            timeDelay += durationPerMove;
            MyUtils.delayProcess(timeDelay, () =>
            {
                player.changeDirection(true);
            });
            timeDelay += durationPerMove;
            MyUtils.delayProcess(timeDelay, () =>
            {
                player.changeDirection(false);
            });
            timeDelay += durationPerMove;
            gotoNextState(timeDelay);
            int i = 0;
            // Both humans are activated, aimed at the player and sent beside it: human 0 to (+0.3,
            // -0.3), human 1 to (+0.5, +0.3); OnHumanArrived makes each attack on arrival.
            foreach (var ms in humans)
            {
                ms.activate();
                ms.targetEnemy = player;
                var toMovePos = playerPos;
                toMovePos.x += (i == 0 ? 0.3f : 0.5f);
                toMovePos.y += (i == 0 ? -0.3f : 0.3f);
                ms.moveTo(toMovePos);
                i++;
            }
            break;
        case 6:
            pauseParallaxObjects();
            player.idle();
            playerSpeak("S_STORY_BEGIN_4", onPlayerFinishSpeak);
            break;
        case 7:
            // A fast walk of 15 units left; arrival fires OnPlayerArrived, which moves to state 8
            // after 0.1 s.
            var toMovePos7 = playerPos;
            toMovePos7.x += SHIFT_X_DISTANCE;
            player.setWalkSpeed(7);
            player.moveTo(toMovePos7);
            foreach (var ms in humans)
            {
                ms.idle();
            }
            pauseParallaxObjects(true);
            break;
        case 8:
            // The copied layer sits at x = -15 and the camera moves by the same amount, so the
            // background continues where the player stopped.
            createParallaxObjects(SHIFT_X_DISTANCE);
            shiftCamera(new Vector2(SHIFT_X_DISTANCE, 0));
            gotoNextState();
            break;
        case 9:
        case 10:
        case 11:
        case 12:
            pauseParallaxObjects();
            player.idle();
            // Dialogue keys are offset by 4 from the state: state 9 speaks S_STORY_BEGIN_5 and
            // state 18 speaks S_STORY_BEGIN_14.
            var textKey9 = "S_STORY_BEGIN_" + (state - 4);
            playerSpeak(textKey9, onPlayerFinishSpeak);
            break;
        case 13:
            pauseParallaxObjects();
            // Same as its neighbours except the player is turned with changeDirection(true) before
            // speaking.
            player.changeDirection(true);
            player.idle();
            var textKey13 = "S_STORY_BEGIN_" + (state - 4);
            playerSpeak(textKey13, onPlayerFinishSpeak);
            break;
        case 14:
        case 15:
        case 16:
        case 17:
        case 18:
            pauseParallaxObjects();
            player.idle();
            var textKey14 = "S_STORY_BEGIN_" + (state - 4);
            playerSpeak(textKey14, onPlayerFinishSpeak);
            break;
        case 19:
            MyUtils.log("story finished...");
            var toMovePos19 = playerPos;
            toMovePos19.x += SHIFT_X_DISTANCE;
            // Final slow walk while the touch-screen prompt fades in; leaving is allowed from
            // here.
            player.setWalkSpeed(1);
            player.moveTo(toMovePos19);
            showTouchScreenText();
            bReadyToLeave = true;
            break;
        default:
            MyUtils.log("unknow state: " + state);
            break;
        }
    }

    protected override void OnHumanArrived(MonsterSprite ms)
    {
        // Each human attacks as soon as it reaches the target set in state 5.
        ms.attack();
    }

    private void onPlayerFinishSpeak()
    {
        MyUtils.log("player finished speaking...");
        // Every speaking state advances through this callback, 2.5 s after its line finishes.
        gotoNextState();
    }

    protected override void OnPlayerArrived(MonsterSprite ms)
    {
        MyUtils.log("player arrived...");
        // Any completed player moveTo advances the story after a short 0.1 s delay.
        gotoNextState(0.1f);
    }

    private void showTouchScreenText()
    {
        lblTouchScreen.SetActive(true);
        Fade.In(lblTouchScreen);
    }

    private void playerSpeak(string key, MyUtils.MyCallback callback = null)
    {
        // All story lines use the same speak arguments; only the key and the completion callback
        // vary.
        player.speak(key, 1, false, -1, callback);
    }

    private void createParallaxObjects(float offsetX = 0f)
    {
        // Copies the inherited parallaxLayer, parents it under this scene and places it at x =
        // offsetX, y = 0.
        var newParallaxLayer = Instantiate(parallaxLayer) as GameObject;
        newParallaxLayer.transform.SetParent(transform);
        newParallaxLayer.transform.position = new Vector2(offsetX, 0);
    }

    public override void doTest()
    {
        testing();
    }

    protected override void testing()
    {
        base.testing();
        MyUtils.log("testing...");

        // Pauses the background and the scene, then alternates by testingIndex parity between a
        // zh-TW and an en sample, setting the language code before the sample text is passed to
        // playerSpeak.
        pauseParallaxObjects(true);
        pause();

        if (testingIndex % 2 == 0)
        {
            UserPref.setLanguageCode("zh-TW", false);
            var testText = "大江東去，浪淘盡，千古風流人物。故壘西邊，人道是，三國周郎赤壁。亂石崩雲，驚濤裂岸，捲起千堆雪。";
            playerSpeak(testText, onPlayerFinishSpeak);
        }
        else
        {
            UserPref.setLanguageCode("en", false);
            var testText = "Many of his plays were published in editions of varying quality and accuracy during his lifetime.";
            playerSpeak(testText, onPlayerFinishSpeak);
        }
        return;
    }

}
