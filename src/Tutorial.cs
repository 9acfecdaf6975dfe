/*
 * Runs a numbered, step-by-step tutorial overlay. Each integer state is one case in process, which
 * slides a teacher or student character in, types a speech balloon, points indicators at buttons
 * or objects, and pauses or resumes the scene. start sets _state one below the target and calls
 * play; play only advances to _state + 1 unless bSkipChecking is set, then runs process now or
 * after a delay. Player taps reach doShowNextTutorial, which first completes a message still being
 * typed and otherwise advances by one. Progress is kept in _state, written to
 * GameData.tutorialState by save, and the static helpers compare that saved value with milestone
 * states.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using DG.Tweening;

public class Tutorial : MonoBehaviour {
	/// <summary>
	/// Seconds after start during which doShowNextTutorial ignores taps. start resets skipRemain to
	/// this and Update counts it down by frame time.
	/// </summary>
	private const float DEFAULT_SKIP_REMAIN = 1.0f;
	/// <summary>
	/// Seconds for the DOMove slide of a character between its off-screen x and its rest position.
	/// hideAllUIs waits the same 0.5 s before deactivating the overlay.
	/// </summary>
	private const float ANIM_DURATION = 0.5f;

	/// <summary>
	/// Side length of both characters on non-PC resolutions; getCharacterSize uses half the screen
	/// height instead when GameManager.isResolutionForPC() is true.
	/// </summary>
	private const float CHARACTER_SIZE = 400.0f;
	private const float PC_DIALOG_X_PERCENT = 0.46f;
	/// <summary>
	/// Fraction of screen width given to the speech balloon on PC resolutions, so a 1920-wide
	/// screen gets a 768-wide balloon in initCharacter.
	/// </summary>
	private const float PC_SPEAK_DIALOG_SCALE_X = 0.4f;
	private const float PC_DIALOG_SCALE_X = 0.5f;
	

	/// <summary>
	/// Main tutorial states run from BEGIN_STATE through 67, the advanced part from 100 to 115 and
	/// the adventure part from 150 to 163, all below FINISH_STATE.
	/// </summary>
	public const int BEGIN_STATE = 1;
	/// <summary>
	/// Marks that no tutorial step is running. isSkippable and doSkip act only at or above this
	/// value, so the tip blocks numbered above it can be skipped while main-tutorial states cannot.
	/// </summary>
	public const int FINISH_STATE = 900;
	/// <summary>
	/// Each tip block uses its base as step +0 and counts upward (thief steps are 1000 to 1004);
	/// getAllTipState lists these bases and getTipKey turns them into tip-count keys.
	/// </summary>
	public const int THIEF_TUTORIAL_STATE = 1000;
	public const int RICHMAN_TUTORIAL_STATE = 1100;
	public const int PISSED_CUSTOMER_TUTORIAL_STATE = 1200;
	/// <summary>
	/// Arena steps are this base + 0 through + 16. Because the base is negative it sits below
	/// FINISH_STATE, so isSkippable returns false and doSkip returns early during the arena
	/// tutorial.
	/// </summary>
	public const int ARENA_TUTORIAL_STATE = -999999;
	public const int DECORATION_TUTORIAL_STATE = 1300;
	public const int CLOSE_SHOP_TUTORIAL_STATE = 1400;
	public const int QUIZ_TUTORIAL_STATE = 1500;
	public const int EMPLOYEE_TUTORIAL_STATE = 1600;
	public const int EXPAND_TUTORIAL_STATE = 1700;

	/// <summary>
	/// Equipment tutorials; each case in process is written as base + step, for example
	/// DECOMPOSER_TUTORIAL_STATE + 3 is 7103.
	/// </summary>
	public const int DECOMPOSER_TUTORIAL_STATE = 7100;
	public const int REPAIRER_TUTORIAL_STATE = 7200;
	public const int ENCHANTER_TUTORIAL_STATE = 7300;
	public const int TRANSFORMER_TUTORIAL_STATE = 7400;
	public const int OPERATING_TABLE_TUTORIAL_STATE = 7500;

	/// <summary>
	/// Operation-tip blocks for the adventure scene. OP_TUTORIAL_STATE_END is a shared exit case
	/// that clears indicators, resumes the game and finishes locally.
	/// </summary>
	public const int OP_BRIBE_TUTORIAL_STATE = 90000;
	public const int OP_FLEE_TUTORIAL_STATE = 90100;
	public const int OP_RUNE_STONE_TUTORIAL_STATE = 90200;
	public const int OP_TUTORIAL_STATE_END = 92000;

	// the states that the scenes wait for
	public enum DisplaceTutorialState { ShowingItemList = 36 }
	public enum ItemInitialStateEnum { WaitForShowingItemInfo = 26, ShowingPriceAndEquipt = 27 }
	public enum MarketTutorialState { GoMarket = 41 }
	/// <summary>
	/// The second member takes the next integer implicitly, so PausedGame is 7104 and
	/// ShowingItemList is 7105.
	/// </summary>
	public enum DecomposerTutorialState { PausedGame = DECOMPOSER_TUTORIAL_STATE + 4, ShowingItemList }
	public enum TransformerTutorialState { PausedGame = TRANSFORMER_TUTORIAL_STATE + 4, ShowingItemList }
	/// <summary>
	/// Resolves to 7504, the operating-table step that shows the operating table indicator again.
	/// </summary>
	public enum OperatingTableTutorialState { ShowOperatingTableDlg = OPERATING_TABLE_TUTORIAL_STATE + 4 }

	/// <summary>
	/// Scene whose pause, resume, indicator and mask methods process calls; only resumeGame and
	/// pauseGame check it for null.
	/// </summary>
	public MyScene scene;
	public GameObject teacher;
	public GameObject student;
	/// <summary>
	/// start null-checks this before setting its visibility, but doSkip calls SetActive on it
	/// directly.
	/// </summary>
	public GameObject btnSkip;
	
	/// <summary>
	/// Character whose balloon was last started by speak; displayFullMessage and stop act on this
	/// one.
	/// </summary>
	private GameObject speaker = null;
	/// <summary>
	/// True from the moment speak starts typing until TextTyper calls didSpeak or
	/// doShowNextTutorial forces the full text. While it is true, further speak calls do nothing.
	/// </summary>
	private bool speaking = false;
	
	/// <summary>
	/// Current step. init loads it from GameData, start sets it to one below the target, play sets
	/// the target, and resetStateAsFinish sets FINISH_STATE without saving.
	/// </summary>
	private int _state = 0;
	/// <summary>
	/// Off-screen x positions where the characters start their slide in and end their slide out;
	/// initCharacter sets them to -cSize and screen width + cSize.
	/// </summary>
	private float beginXTeacher = 0.0f;
	private float beginXStudent = 0.0f;
	/// <summary>
	/// On-screen rest positions that initCharacter computes and showTeacher/showStudent slide to.
	/// </summary>
	private Vector2 orgTeacherPos = Vector2.zero;
	private Vector2 orgStudentPos = Vector2.zero;
    private float skipRemain = DEFAULT_SKIP_REMAIN;

	/// <summary>
	/// Stretches the overlay to the full screen size before any character layout happens.
	/// </summary>
	protected void Awake() {
		Vector2 ssize = MyUtils.getScreenSize();
		this.SetSize(ssize);
	}

	/// <summary>
	/// Only counts skipRemain down; doShowNextTutorial reads it to reject early taps. With the 1 s
	/// default it lasts about 60 frames at 60 fps.
	/// </summary>
	protected void Update () {			
		if (skipRemain > 0.0f) {
			skipRemain -= Time.deltaTime;
		}
    }

	public void reset () {
	}

	/// <summary>
	/// Copies the saved step into _state; if GameData.instance is null, _state keeps its current
	/// value (0 on a fresh object).
	/// </summary>
	public void init() {
		if (GameData.instance != null) {
			_state = GameData.instance.tutorialState;
		}
	}

	public int state {
		get { return _state; }
	}

	/// <summary>
	/// Builds the tip-count key from a block base, for example 1000 gives "TUTORIAL_1000".
	/// </summary>
	public static string getTipKey(int state) {
		return "TUTORIAL_" + state;
	}

	/// <summary>
	/// Changes only the in-memory state; unlike finish it does not call save, so
	/// GameData.tutorialState keeps whatever was saved last.
	/// </summary>
	public void resetStateAsFinish() {
		_state = FINISH_STATE;
	}

	/// <summary>
	/// Replaces every child of the teacher's PicPanel with a monster image sized to the panel width
	/// and centred at half that width. It does nothing for Monster.Type.Unknown or a style of 0 or
	/// less.
	/// </summary>
	private void changeTeacherPicture(Monster.Type mType, int style) {
		if (mType != Monster.Type.Unknown && style > 0) {
			Transform image = teacher.transform.Find("PicPanel");
			MyUtils.removeAllChildren(image);
			float boundary = MyUtils.getBoundarySize(image).x;
			var sprite = Monster.createImageObjByType(mType, style, MyColor.white, boundary, null, false);
			sprite.transform.SetParent(image);
			sprite.transform.localPosition = new Vector2(boundary/2, boundary/2);
			sprite.transform.localScale = Vector2.one;
		}
	}
    
	/// <summary>
	/// Two-tap behaviour: a tap while a message is typing shows the whole text and clears speaking,
	/// and the next tap calls play(_state + 1), which passes play's check because the target is
	/// exactly one ahead.
	/// </summary>
	public void doShowNextTutorial() {
		if (skipRemain > 0.0f) {
			log("cannot be skipped right now... skipDelay: " + skipRemain);
			return;
		}
		if (speaking) {
			displayFullMessage();
			speaking = false;
		} else {
			play(_state + 1);
		}
	}

	/// <summary>
	/// aState of -1 resumes from GameData.tutorialState, which needs GameData.instance to be
	/// non-null. _state is set one below so play accepts the target. For example, start(1000) sets
	/// _state to 999, and play(1000) runs the thief intro after delayTime (1 s by default).
	/// </summary>
	public void start(int aState = -1, float delayTime = DEFAULT_SKIP_REMAIN) {
		speaking = false;
		skipRemain = DEFAULT_SKIP_REMAIN;
		// Characters are laid out again on every start, which resets their positions and speech
		// balloons for the current screen size.
		initCharacter(teacher, true);
		initCharacter(student, false);
		
		int state = (aState == -1) ? GameData.instance.tutorialState : aState;
		
		
		_state = state - 1;
		play(state, true, delayTime);

		// update skip button state
		if (btnSkip != null)
			btnSkip.SetActive(isSkippable());
	}

	/// <summary>
	/// Computes the size and positions of one character and, on PC, its balloon. On non-PC, cSize
	/// is 400, x is 320 and y is -50. The teacher rests at (320, -50) and starts its slide at x =
	/// -400; the student rests at (screenW - 320, -50) and is placed at screenW + 400. On PC, cSize
	/// is half the screen height and x is 0.9 of that.
	/// </summary>
	private float initCharacter(GameObject character, bool bTeacher) {
		Vector2 sSize = MyUtils.getScreenSize();
		character.SetActive(true);
		
		GameObject speakDlg = character.transform.Find("SpeakDlg").gameObject;
		speakDlg.SetActive(false);
		float cSize = getCharacterSize();
		character.SetSize(new Vector2(cSize, cSize));
		float x = cSize * (GameManager.isResolutionForPC() ? 0.9f : 0.8f);
		float y = -cSize * 0.125f;
		Vector2 orgPos;
		if (bTeacher) {
			orgPos = new Vector2(x, y);
			orgTeacherPos = orgPos;
			character.transform.position = orgTeacherPos;
			beginXTeacher = -cSize;
		}
		else {
			orgPos = new Vector2(sSize.x - x, y);
			orgStudentPos = orgPos;
			character.transform.position = new Vector2(sSize.x + cSize, y);
			beginXStudent = sSize.x + cSize;
		}
		// Mirrors the teacher horizontally with a -1 x scale so the two characters face each
		// other.
		character.transform.localScale = bTeacher ? new Vector2(-1.0f, 1.0f) : Vector2.one;
		
		// speech balloon
		if (GameManager.isResolutionForPC()) {
			// Places the balloon up and to the left of the character, in whole pixels: on
			// 1920x1080 this is (-346, 394).
			x = -Mathf.RoundToInt(sSize.x * 0.18f);
			y = Mathf.RoundToInt(sSize.y * 0.365f);
			speakDlg.transform.localPosition = new Vector2(x, y);
		}

		Vector2 dlgBoundary = MyUtils.getBoundarySize(speakDlg);
		if (GameManager.isResolutionForPC()) {
			// Keeps the balloon's authored aspect ratio while setting its width to
			// PC_SPEAK_DIALOG_SCALE_X of the screen width.
			float dlgComparedRatio = dlgBoundary.y / dlgBoundary.x;

			float widthTobe = sSize.x * PC_SPEAK_DIALOG_SCALE_X;
			float heightTobe = widthTobe * dlgComparedRatio;
			speakDlg.SetSize(new Vector2(widthTobe, heightTobe));

			float dlgScaleRatioAfterResize = widthTobe / dlgBoundary.x;
			var scroll = speakDlg.transform.Find("Scroll View");
			// The scroll view is inset by 9.5% of the new balloon width on each side, and its
			// third argument gets twice that margin.
			float dlgMargin = Mathf.RoundToInt(widthTobe * 0.095f);
			float dlgMarginRight = dlgMargin * 2.0f;
			scroll.gameObject.setRTLeftRightBottomTop(dlgMargin, dlgMargin, dlgMarginRight, dlgMargin);
			
			var viewport = scroll.transform.Find("Viewport");
			var content = viewport.transform.Find("Content");
			Text text = content.GetComponent<Text>();
			var orgFontSize = text.fontSize;

			// Scales the font by the same ratio as the balloon width. For example, a balloon
			// authored 500 wide on a 1920 screen becomes 768 wide, a ratio of 1.536, so font size
			// 20 becomes 31.
			text.fontSize = Mathf.RoundToInt(orgFontSize * dlgScaleRatioAfterResize);
		}
		return cSize;
	}

	/// <summary>
	/// Resumes the scene and sets its pause button with the flag true; logs a warning instead when
	/// no scene is assigned.
	/// </summary>
	private void resumeGame() {
		if (scene != null) {
			scene.resume(true);
			scene.updatePauseButton(true);
		} else {
			logWarning("scene is null!");
		}
	}
	
	/// <summary>
	/// Counterpart of resumeGame; the tip intros call it so the world stops while dialogue is
	/// shown.
	/// </summary>
	private void pauseGame() {
		if (scene != null) {
			scene.pause();
			scene.updatePauseButton(false);
		} else {
			logWarning("scene is null!");
		}
	}
    
	// play next tutorial state
	public bool play(int aState, bool bJustStarted = false, float delayTime = 0.0f, bool bSkipChecking = false) {
		// Rejects any target that is not exactly one past _state unless bSkipChecking is set;
		// skipStates uses that flag to jump ahead.
		if (_state != (aState - 1) && bSkipChecking == false) {
			MyUtils.logWarning("wrong state! current state: " + state + ", target state: " + aState);
			return false;
		}
		// Set before any delay so the state property and further play calls see the new step at
		// once, even while process is still pending.
		_state = aState;
		
		if (delayTime > 0.0f) {
			MyUtils.delayProcess(delayTime, () => {
				process(bJustStarted);
			});
		}
		else {
			process(bJustStarted);
		}
		// Returns true once the state is accepted, even if process later finds no case for it.
		return true;
	}

	/// <summary>
	/// On PC this returns half the screen height, for example 540 on a 1080-high screen; otherwise
	/// it returns CHARACTER_SIZE.
	/// </summary>
	float getCharacterSize() {
		float cSize = CHARACTER_SIZE;
		if (GameManager.isResolutionForPC()) {
			cSize = MyUtils.getScreenSize().y / 2.0f;
		}
		return cSize;
	}

	public void show() {
		gameObject.SetActive(true);
	}

	public void hide() {
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Advances by count with no delay, ignoring play's one-step check. For example, at state 32
	/// skipStates(2) processes state 34 directly, and 33 is never processed on that path.
	/// </summary>
	void skipStates(int count) {
		play(_state + count, false, 0.0f, true);
	}

	/// <summary>
	/// Runs the actions for the current _state and returns false only for states with no case.
	/// Scene singletons are read once here and are null when their scene is not loaded. Many cases
	/// use gameScene, advScene, mapScene or arenaScene without a null check, so those states must
	/// only be reached while that scene is active.
	/// </summary>
	bool process(bool bJustStarted = false) {
		bool bProcessed = true;
		string key = null;

		GameScene gameScene = GameScene.instance;
		MarketScene marketScene = MarketScene.instance;
		MapScene mapScene = MapScene.instance;
		AdventureScene advScene = AdventureScene.instance;
		ArenaScene arenaScene = ArenaScene.instance;

		// Shared vertical offset that places an indicator below a button.
		float indicatorOffsetY = -130.0f;

		switch (_state) {
			//////////////////////////////////////
			// operation tips
			//////////////////////////////////////
			#region operation tips
			case OP_BRIBE_TUTORIAL_STATE + 0:
				// Operation tips start with the game paused and the teacher shown; the following
				// step hides the overlay and points at the relevant adventure button.
				showOperationTutorial ("S_TUTORIAL_OP_BRIBE_1");
				break;
			case OP_BRIBE_TUTORIAL_STATE + 1:
				speak ("S_TUTORIAL_OP_BRIBE_2");
				break;
			case OP_BRIBE_TUTORIAL_STATE + 2:
				showIndicatorAtButton (advScene.btnBribe.gameObject);
				break;

			case OP_FLEE_TUTORIAL_STATE + 0:
				showOperationTutorial ("S_TUTORIAL_OP_FLEE");
				break;
			case OP_FLEE_TUTORIAL_STATE + 1:
				showIndicatorAtButton (advScene.btnFlee.gameObject);
				break;

			case OP_RUNE_STONE_TUTORIAL_STATE + 0:
				showOperationTutorial ("S_TUTORIAL_OP_RUNE_STONE_1");
				break;
			case OP_RUNE_STONE_TUTORIAL_STATE + 1:
				showIndicatorAtButton (advScene.btnRuneStone.gameObject);
				break;
			case OP_RUNE_STONE_TUTORIAL_STATE + 2:
				scene.clearIndicators();
				speak ("S_TUTORIAL_OP_RUNE_STONE_2");
				break;
			case OP_RUNE_STONE_TUTORIAL_STATE + 3:
				speak ("S_TUTORIAL_OP_RUNE_STONE_3");
				break;
			// Rune-stone ending: hides every UI element, resumes the game and sets FINISH_STATE
			// locally without saving.
			case OP_RUNE_STONE_TUTORIAL_STATE + 4:
				hideAllUIs();
				resumeGame();
				resetStateAsFinish();
				break;
			// Shared exit for the operation tips: it has no case of its own in any block, and play
			// reaches it only from 91999 or with bSkipChecking.
			case OP_TUTORIAL_STATE_END:
				scene.clearIndicators();
				resumeGame();
				resetStateAsFinish();
				break;
			#endregion

			//////////////////////////////////////
			// Tutorial Tips
			//////////////////////////////////////
			#region tutorial tips
			///////////////////////////////
			// * thief
			///////////////////////////////
			#region * Thief
			case THIEF_TUTORIAL_STATE + 0:
				// Tip intro pattern: pause, show the overlay, then slide the teacher in; the
				// teacher speaks once the slide completes.
				pauseGame();
				show(); 
				showTeacher("S_TUTORIAL_THIEF_1");

				if (gameScene != null) {
					MonsterSprite thief = gameScene.getThiefMonster();
					if (thief != null) {
						// Stops camera following so the camera stays on the thief's feet; the
						// final thief step turns following back on through the player.
						GameManager.stopCameraFollow();
						gameScene.moveCamera(thief.getFootPos());
					}
				}
				
				break;
			case THIEF_TUTORIAL_STATE + 1:
				speak ("S_TUTORIAL_THIEF_2");
				break;
			case THIEF_TUTORIAL_STATE + 2:
				speak ("S_TUTORIAL_THIEF_3");
				break;
			case THIEF_TUTORIAL_STATE + 3:
				// Hides the whole overlay so the player can tap the monster the indicator points
				// at.
				hideStudent();
				hideTeacher();
				hide();

				if (gameScene != null) {
					MonsterSprite thief = gameScene.getThiefMonster();
					if (thief != null) {
						// The indicator is placed 100 px below the screen point of a spot 0.2
						// world units above the monster's body. For example, a screen point of
						// (640, 400) puts the indicator at (640, 300). The mask is centred on the
						// monster with a radius argument of 2.
						Vector2 monsterPos = thief.getBodyPos() + new Vector2(0.0f, 0.2f);
						Vector3 offset = new Vector3(0.0f, -100.0f, 0.0f);
						Vector3 dir = Camera.main.WorldToScreenPoint(monsterPos) + offset;
						gameScene.showIndicator(dir);
						gameScene.setIndicatedTarget(thief.gameObject);
						gameScene.showTargetedMask(monsterPos, 2.0f);
					} else {
						logWarning("cannot get the thief monster!");
					}
				}
				break;
			case THIEF_TUTORIAL_STATE + 4:
				// Ending step: clears the indicator and mask, resumes, finishes locally and makes
				// the camera follow the player again.
				scene.clearIndicators();
				scene.hideTargetedMask();
				resumeGame();
				resetStateAsFinish();
				
				Player playerThief = scene.getPlayer();
				playerThief.makeCameraFollow(false);
				break;
			#endregion			

			///////////////////////////////
			// * richman
			///////////////////////////////
			#region * Richman
			case RICHMAN_TUTORIAL_STATE + 0:
				pauseGame();
				show(); 
				showTeacher("S_TUTORIAL_RICHMAN_1");
				
				if (gameScene != null) {
					MonsterSprite richman = gameScene.getRichmanMonster();
					if (richman != null) {
						GameManager.stopCameraFollow();
						gameScene.moveCamera(richman.getFootPos());
					}
				}
				break;
			
			case RICHMAN_TUTORIAL_STATE + 1:
				hideStudent();
				hideTeacher();
				hide();
				
				if (gameScene != null) {
					// Uses TempData.focusedMonster rather than looking the monster up, and clears
					// it after reading so it is not used for a later step.
					MonsterSprite richman = TempData.instance.focusedMonster;
					if (richman != null) {
						TempData.instance.focusedMonster = null;
						Vector2 monsterPos = richman.getBodyPos() + new Vector2(0.0f, 0.2f);
						Vector3 offset = new Vector3(0.0f, -100.0f, 0.0f);
						Vector3 dir = Camera.main.WorldToScreenPoint(monsterPos) + offset;
						gameScene.showIndicator(dir);
						gameScene.setIndicatedTarget(richman.gameObject);
						gameScene.showTargetedMask(monsterPos, 2.0f);
					} else {
						logWarning("cannot get the richman monster!");
					}
				}
				break;
			case RICHMAN_TUTORIAL_STATE + 2:
				scene.clearIndicators();
				scene.hideTargetedMask();
				resumeGame();
				resetStateAsFinish();
				
				Player playerRichman = scene.getPlayer();
				playerRichman.makeCameraFollow(false);
				break;
			#endregion
			
			///////////////////////////////
			// * pissed customer
			///////////////////////////////
			#region * Pissed customer
			case PISSED_CUSTOMER_TUTORIAL_STATE + 0:
				pauseGame();
				show(); 
				showTeacher("S_TUTORIAL_PISSED_CUSTOMER_1");
				
				if (gameScene != null) {
					MonsterSprite monster = gameScene.getPissedMonster();
					if (monster != null) {
						GameManager.stopCameraFollow();
						gameScene.moveCamera(monster.getFootPos());
					}
				}
				break;
			case PISSED_CUSTOMER_TUTORIAL_STATE + 1:
				speak ("S_TUTORIAL_PISSED_CUSTOMER_2");
				break;
			case PISSED_CUSTOMER_TUTORIAL_STATE + 2:
				speak ("S_TUTORIAL_PISSED_CUSTOMER_3");
				break;
			case PISSED_CUSTOMER_TUTORIAL_STATE + 3:
				hideStudent();
				hideTeacher();
				hide();
				
				if (gameScene != null) {
					MonsterSprite monster = gameScene.getPissedMonster();
					if (monster != null) {
						Vector2 monsterPos = monster.getBodyPos() + new Vector2(0.0f, 0.2f);
						Vector3 offset = new Vector3(0.0f, -100.0f, 0.0f);
						Vector3 dir = Camera.main.WorldToScreenPoint(monsterPos) + offset;
						gameScene.showIndicator(dir);
						gameScene.setIndicatedTarget(monster.gameObject);
						gameScene.showTargetedMask(monsterPos, 2.0f);
					} else {
						logWarning("cannot get the thief monster!");
					}
				}
				break;
			case PISSED_CUSTOMER_TUTORIAL_STATE + 4:
				scene.clearIndicators();
				scene.hideTargetedMask();
				resumeGame();
				resetStateAsFinish();
				
				Player playerPissed = scene.getPlayer();
				playerPissed.makeCameraFollow(false);
				break;
			#endregion	

			///////////////////////////////
			// * decoration
			///////////////////////////////
			#region * Decoration
			case DECORATION_TUTORIAL_STATE + 0:
				pauseGame();
				show(); 
				showTeacher("S_TUTORIAL_DECORATION_1");
				break;
			case DECORATION_TUTORIAL_STATE + 1:
				// Alternating dialogue: silent hides the other character's balloon before the next
				// one speaks. speak does nothing while a message is still marked as speaking.
				silent(teacher);
				showStudent("S_TUTORIAL_DECORATION_2");
				break;
			case DECORATION_TUTORIAL_STATE + 2:
				silent (student);
				speak ("S_TUTORIAL_DECORATION_3");
				break;
			case DECORATION_TUTORIAL_STATE + 3:
				speak ("S_TUTORIAL_DECORATION_4");
				break;
			case DECORATION_TUTORIAL_STATE + 4:
				speak ("S_TUTORIAL_DECORATION_5");
				break;
			case DECORATION_TUTORIAL_STATE + 5:
				speak ("S_TUTORIAL_DECORATION_6");
				break;
			case DECORATION_TUTORIAL_STATE + 6:
				silent(teacher);
				speak ("S_TUTORIAL_DECORATION_7", student);
				break;
			case DECORATION_TUTORIAL_STATE + 7:
				hideAllUIs();
				resumeGame();
				resetStateAsFinish();
				break;
			#endregion

			///////////////////////////////
			// * close shop
			///////////////////////////////
			#region * Close Shop
			case CLOSE_SHOP_TUTORIAL_STATE + 0:
				pauseGame();
				show(); 
				showTeacher("S_TUTORIAL_CLOSE_SHOP_1");
				break;
			case CLOSE_SHOP_TUTORIAL_STATE + 1:
				silent(teacher);
				showStudent("S_TUTORIAL_CLOSE_SHOP_2");
				break;
			case CLOSE_SHOP_TUTORIAL_STATE + 2:
				silent (student);
				speak ("S_TUTORIAL_CLOSE_SHOP_3");
				break;
			case CLOSE_SHOP_TUTORIAL_STATE + 3:
				// Picks a separate message key when GameManager.isPlatformSteam() is true.
				string key4 = (GameManager.isPlatformSteam()) ? "S_TUTORIAL_CLOSE_SHOP_4_PC" : "S_TUTORIAL_CLOSE_SHOP_4";
				speak (key4);
				break;
			case CLOSE_SHOP_TUTORIAL_STATE + 4:
				speak ("S_TUTORIAL_CLOSE_SHOP_5");
				break;
			case CLOSE_SHOP_TUTORIAL_STATE + 5:
				speak ("S_TUTORIAL_CLOSE_SHOP_6");
				break;
			case CLOSE_SHOP_TUTORIAL_STATE + 6:
				// Hides the overlay and points at the door switch with a small rightward offset so
				// the player can close the shop.
				hideStudent();
				hideTeacher();
				hide();
				if (gameScene != null) {
					Vector2 offset = new Vector2(20.0f, -130.0f);
					GameObject indicator = scene.showIndicatorAtTarget(gameScene.doorSwitch, offset);
				}
				break;
			case CLOSE_SHOP_TUTORIAL_STATE + 7:
				hideAllUIs();
				resumeGame();
				resetStateAsFinish();
				break;
			#endregion

			///////////////////////////////
			// * quiz
			///////////////////////////////
			#region * quiz
			case QUIZ_TUTORIAL_STATE + 0:
				pauseGame();
				show(); 
				// Swaps the teacher's picture for this tutorial only; other tips keep whatever
				// picture the PicPanel currently holds.
				changeTeacherPicture(Monster.Type.Rakshasa, 2);
				showTeacher("S_TUTORIAL_QUIZ_1");
				break;
			case QUIZ_TUTORIAL_STATE + 1:
				speak ("S_TUTORIAL_QUIZ_2");
				break;
			case QUIZ_TUTORIAL_STATE + 2:
				silent(teacher);
				showStudent("S_TUTORIAL_QUIZ_3");
				break;
			case QUIZ_TUTORIAL_STATE + 3:
				silent (student);
				speak ("S_TUTORIAL_QUIZ_4");
				break;
			case QUIZ_TUTORIAL_STATE + 4:
				speak ("S_TUTORIAL_QUIZ_5");
				break;
			case QUIZ_TUTORIAL_STATE + 5:
				// Ends without calling resumeGame and opens the quiz directly. isSkippable returns
				// false throughout the quiz range.
				hideStudent();
				hideTeacher();
				hide();
				resetStateAsFinish();
				gameScene.showQuiz(true);
				break;
			#endregion

			///////////////////////////////
			// * employee
			///////////////////////////////
			#region * employee
			case EMPLOYEE_TUTORIAL_STATE + 0:
				pauseGame();
				show(); 
				showTeacher("S_TUTORIAL_EMPLOYEE_1");
				break;
			case EMPLOYEE_TUTORIAL_STATE + 1:
				speak ("S_TUTORIAL_EMPLOYEE_2");
				break;
			case EMPLOYEE_TUTORIAL_STATE + 2:
				speak ("S_TUTORIAL_EMPLOYEE_3");
				break;
			case EMPLOYEE_TUTORIAL_STATE + 3:
				speak ("S_TUTORIAL_EMPLOYEE_4");
				break;
			case EMPLOYEE_TUTORIAL_STATE + 4:
				// MyUtils.getString formats the extra arguments (15 and 5) into the message before
				// speak receives it.
				string key4_4 = MyUtils.getString("S_TUTORIAL_EMPLOYEE_5", 15, 5);
				speak (key4_4);
				break;
			case EMPLOYEE_TUTORIAL_STATE + 5:
				string key4_5 = MyUtils.getString("S_TUTORIAL_EMPLOYEE_6", 30);
				speak (key4_5);
				break;
			case EMPLOYEE_TUTORIAL_STATE + 6:
				speak ("S_TUTORIAL_EMPLOYEE_7");
				break;
			case EMPLOYEE_TUTORIAL_STATE + 7:
				hideAllUIs();
				resumeGame();
				resetStateAsFinish();
				break;
			#endregion
			///////////////////////////////
			// * expand
			///////////////////////////////
			#region * expand
			case EXPAND_TUTORIAL_STATE + 0:
				pauseGame();
				show(); 
				showTeacher("S_TUTORIAL_EXPAND_1");
				break;
			case EXPAND_TUTORIAL_STATE + 1:
				silent (teacher);
				showStudent("S_TUTORIAL_EXPAND_2");
				break;
			case EXPAND_TUTORIAL_STATE + 2:
				silent (student);
				speak ("S_TUTORIAL_EXPAND_3");
				break;
			case EXPAND_TUTORIAL_STATE + 3:
				// Hides the dialogue, moves the camera to the first extra land board and points at
				// it: at once on PC resolutions, after 0.5 s otherwise.
				hideAllUIs();
				hide();
				scene.clearIndicators();
				if (gameScene != null) {
					GameObject extraLand1 = gameScene.extraLandBoard1;
					if (extraLand1 != null) {
						GameManager.stopCameraFollow();
						gameScene.moveCamera(extraLand1.transform.position);
						float delay = (GameManager.isResolutionForPC()) ? 0.0f : 0.5f;
						MyUtils.delayProcess(delay, () => {
							Vector3 dir = new Vector3(0.0f, -120.0f, 0.0f);
							gameScene.showIndicatorAtTarget(extraLand1, dir);
						});
					}
				}
				break;
			case EXPAND_TUTORIAL_STATE + 4:
				// Brings the overlay back after the expansion step and has the teacher speak
				// again.
				scene.clearIndicators();
				scene.hideTargetedMask();
				show();
				showTeacher("S_TUTORIAL_EXPAND_4");
				break;
			case EXPAND_TUTORIAL_STATE + 5:
				speak ("S_TUTORIAL_EXPAND_5");
				break;
			case EXPAND_TUTORIAL_STATE + 6:
				silent(teacher);
				showStudent("S_TUTORIAL_EXPAND_6");
				break;
			case EXPAND_TUTORIAL_STATE + 7:
				hideAllUIs();
				resumeGame();
				resetStateAsFinish();
				break;
			#endregion
			///////////////////////////////
			// * decomposer
			///////////////////////////////
			#region * decom
			case DECOMPOSER_TUTORIAL_STATE + 0:
				pauseGame();
				show();
				// Message text includes the level-1 decomposer name, which getString formats into
				// the localized string.
				string decomposerName = Equipment.getNameByTypeAndLevel(Equipment.Type.Decomposer, 1);
				string msgKey = MyUtils.getString("S_TUTORIAL_DECOMPOSER_1", decomposerName);
				showTeacher(msgKey);
				break;
			case DECOMPOSER_TUTORIAL_STATE + 1:
				string key1 = "S_TUTORIAL_DECOMPOSER_2";
				if (GameManager.isPlatformSteam()) {
					key1 += "_PC";
				}
				string decomposerName1 = Equipment.getNameByTypeAndLevel(Equipment.Type.Decomposer, 1);
				string msgKey1 = MyUtils.getString(key1, decomposerName1);
				speak (msgKey1);
				break;
			case DECOMPOSER_TUTORIAL_STATE + 2:
				string key2 = "S_TUTORIAL_DECOMPOSER_3";
				if (GameManager.isPlatformSteam()) {
					key2 += "_PC";
				}
				speak (key2);
				break;
			case DECOMPOSER_TUTORIAL_STATE + 3:
				hideAllUIs();
				hide();
				resumeGame();
				// When GameManager.isPlatformSteam() is true, the pause-button step is skipped and
				// state +4 runs at once; otherwise the pause button is shown and pointed at.
				if (GameManager.isPlatformSteam()) {
					skipStates(1);
				}
				else {
					gameScene.btnPause.SetActive(true);
					
					scene.clearIndicators();
					Vector2 offset1 = new Vector2(50.0f, indicatorOffsetY);
					gameScene.showIndicatorAtTarget(gameScene.btnPause, offset1);
				}
				break;
			case DECOMPOSER_TUTORIAL_STATE + 4:
				scene.clearIndicators();
				if (gameScene != null) {
					// Moves the camera straight to the decomposer and points 120 px below it; logs
					// a warning if none is placed.
					EquipmentSprite decomposer = gameScene.getTargetEquipmentSprite(Equipment.Type.Decomposer);
					if (decomposer != null) {
						GameManager.stopCameraFollow();
						gameScene.setCameraPosition(decomposer.transform.position);
						Vector3 offset2 = new Vector3(0.0f, -120.0f, 0.0f);
						gameScene.showIndicatorAtTarget(decomposer.gameObject, offset2);
					} else {
						logWarning("cannot get the equipment!");
					}
				}
				break;
			// Ends without calling resumeGame and turns camera following back on.
			// isDecomposerTutorial covers only 7100 to 7104, so this step is outside its range.
			case DECOMPOSER_TUTORIAL_STATE + 5:
				scene.clearIndicators();
				scene.hideTargetedMask();
				resetStateAsFinish();
				
				Player playerDecomposer = scene.getPlayer();
				playerDecomposer.makeCameraFollow(false);
				break;
			#endregion	
			///////////////////////////////
			// * repairer
			///////////////////////////////
			#region * repairer
			case REPAIRER_TUTORIAL_STATE + 0:
				pauseGame();
				show();
				string repairerName = Equipment.getNameByTypeAndLevel(Equipment.Type.Repairer, 1);
				string msgKeyRepairer = MyUtils.getString("S_TUTORIAL_REPAIRER_1", repairerName);
				showTeacher(msgKeyRepairer);
				break;
			case REPAIRER_TUTORIAL_STATE + 1:
				string repairerName1 = Equipment.getNameByTypeAndLevel(Equipment.Type.Repairer, 1);
				string msgKey1Repairer = MyUtils.getString("S_TUTORIAL_REPAIRER_2", repairerName1);
				speak (msgKey1Repairer);
				break;
			case REPAIRER_TUTORIAL_STATE + 2:
				speak ("S_TUTORIAL_REPAIRER_3");
				break;
			case REPAIRER_TUTORIAL_STATE + 3:
				speak ("S_TUTORIAL_REPAIRER_4");
				break;
			case REPAIRER_TUTORIAL_STATE + 4:
				hideAllUIs();
				resumeGame();
				resetStateAsFinish();
				break;
			#endregion	
			///////////////////////////////
			// * enchanter
			///////////////////////////////
			#region * enchanter
			case ENCHANTER_TUTORIAL_STATE + 0:
				pauseGame();
				show(); 
				string enchanterName = Equipment.getNameByTypeAndLevel(Equipment.Type.Enchanter, 1);
				string msgKeyEnchanter = MyUtils.getString("S_TUTORIAL_ENCHANTER_1", enchanterName);
				showTeacher(msgKeyEnchanter);
				break;
			case ENCHANTER_TUTORIAL_STATE + 1:
				silent(teacher);
				showStudent("S_TUTORIAL_ENCHANTER_2");
				break;
			case ENCHANTER_TUTORIAL_STATE + 2:
				silent (student);
				string enchanterName1 = Equipment.getNameByTypeAndLevel(Equipment.Type.Enchanter, 1);
				string msgKey1Enchanter = MyUtils.getString("S_TUTORIAL_ENCHANTER_3", enchanterName1);
				speak (msgKey1Enchanter);
				break;
			case ENCHANTER_TUTORIAL_STATE + 3:
				speak ("S_TUTORIAL_ENCHANTER_4");
				break;
			case ENCHANTER_TUTORIAL_STATE + 4:
				speak ("S_TUTORIAL_ENCHANTER_5");
				break;
			case ENCHANTER_TUTORIAL_STATE + 5:
				speak ("S_TUTORIAL_ENCHANTER_6");
				break;
			case ENCHANTER_TUTORIAL_STATE + 6:
				silent(teacher);
				speak ("S_TUTORIAL_ENCHANTER_7", student);
				break;
			case ENCHANTER_TUTORIAL_STATE + 7:
				hideAllUIs();
				resumeGame();
				resetStateAsFinish();
				break;
			#endregion	
			///////////////////////////////
			// * transformer
			///////////////////////////////
			#region * transformer
			case TRANSFORMER_TUTORIAL_STATE + 0:
				pauseGame();
				show(); 
				string transformerName = Equipment.getNameByTypeAndLevel(Equipment.Type.Transformer, 1);
				string msgKeyTransformer = MyUtils.getString("S_TUTORIAL_TRANSFORMER_1", transformerName);
				showTeacher(msgKeyTransformer);
				break;
			case TRANSFORMER_TUTORIAL_STATE + 1:
				silent(teacher);
				showStudent("S_TUTORIAL_TRANSFORMER_2");
				break;
			case TRANSFORMER_TUTORIAL_STATE + 2:
				silent (student);
				string keyTransformer3 = "S_TUTORIAL_TRANSFORMER_3";
				if (GameManager.isPlatformSteam()) {
					keyTransformer3 += "_PC";
				}
				string transformerName1 = Equipment.getNameByTypeAndLevel(Equipment.Type.Transformer, 1);
				string msgKey1Transformer = MyUtils.getString(keyTransformer3, transformerName1);
				speak (msgKey1Transformer);
				break;
			case TRANSFORMER_TUTORIAL_STATE + 3:
				hide();
				resumeGame();
				if (GameManager.isPlatformSteam()) {
					skipStates(1);
				}
				else {
					gameScene.btnPause.SetActive(true);
					
					scene.clearIndicators();
					Vector2 offset1 = new Vector2(50.0f, indicatorOffsetY);
					gameScene.showIndicatorAtTarget(gameScene.btnPause, offset1);
				}
				break;
			case TRANSFORMER_TUTORIAL_STATE + 4:
				scene.clearIndicators();
				if (gameScene != null) {
					EquipmentSprite equip = gameScene.getTargetEquipmentSprite(Equipment.Type.Transformer);
					if (equip != null) {
						GameManager.stopCameraFollow();
						gameScene.setCameraPosition(equip.transform.position);
						Vector3 offset2 = new Vector3(0.0f, -120.0f, 0.0f);
						gameScene.showIndicatorAtTarget(equip.gameObject, offset2);
					} else {
						logWarning("cannot get the equipment!");
					}
				}
				break;
			// After the player reaches the transformer, the teacher speaks again; speak calls
			// show() itself, so the overlay reappears.
			case TRANSFORMER_TUTORIAL_STATE + 5:
				scene.clearIndicators();
				scene.hideTargetedMask();
				speak ("S_TUTORIAL_TRANSFORMER_4");
				
				Player playerTransformer = scene.getPlayer();
				playerTransformer.makeCameraFollow(false);
				break;
			case TRANSFORMER_TUTORIAL_STATE + 6:
				speak ("S_TUTORIAL_TRANSFORMER_5");
				break;
			case TRANSFORMER_TUTORIAL_STATE + 7:
				speak ("S_TUTORIAL_TRANSFORMER_6");
				break;
			case TRANSFORMER_TUTORIAL_STATE + 8:
				silent(teacher);
				speak ("S_TUTORIAL_TRANSFORMER_7", student);
				break;
			// Ends without calling resumeGame.
			case TRANSFORMER_TUTORIAL_STATE + 9:
				hideAllUIs();
				resetStateAsFinish();
				break;
			#endregion	

			///////////////////////////////
			// * operating table
			///////////////////////////////
			#region * operating table
			case OPERATING_TABLE_TUTORIAL_STATE + 0:
				pauseGame();
				show(); 
				string key0 = "S_TUTORIAL_OPERATING_TABLE_1";
				if (GameManager.isPlatformSteam()) {
					key0 += "_PC";
				}
				string operatingTableName = Equipment.getNameByTypeAndLevel(Equipment.Type.OperatingTable, 1);
				string msgKeyOperatingTable = MyUtils.getString(key0, operatingTableName);
				showTeacher(msgKeyOperatingTable);
				break;
			case OPERATING_TABLE_TUTORIAL_STATE + 1:
				hide();
				scene.clearIndicators();
				if (gameScene != null) {
					EquipmentSprite equip = gameScene.getTargetEquipmentSprite(Equipment.Type.OperatingTable);
					if (equip != null) {
						GameManager.stopCameraFollow();
						gameScene.setCameraPosition(equip.transform.position);
						Vector3 offset2 = new Vector3(0.0f, -120.0f, 0.0f);
						gameScene.showIndicatorAtTarget(equip.gameObject, offset2);
					} else {
						logWarning("cannot get the equipment!");
					}
				}
				break;
			case OPERATING_TABLE_TUTORIAL_STATE + 2:
				show();
				speak ("S_TUTORIAL_OPERATING_TABLE_2");
				break;
			case OPERATING_TABLE_TUTORIAL_STATE + 3:
				hide();
				scene.clearIndicators();
				if (gameScene != null) {
					// Points at the first monster block, offset by half its width, and locks the
					// list GUI so no other block can be picked. If there is no block, it warns and
					// moves on to step +4.
					GameObject monster = gameScene.monsterListDlg.getMonsterBlockAt(0);
					if (monster != null) {
						Vector2 ssize = monster.GetSize();
						Vector2 offset = new Vector2(ssize.x / 2.0f, -160.0f);
						scene.showIndicatorAtTarget(monster, offset);
						gameScene.monsterListDlg.disableGUI();
					} else {
						logWarning("cannot get the monster!");
						skipStates(1);
					}
				}
				break;
			case OPERATING_TABLE_TUTORIAL_STATE + 4:
				show();
				speak ("S_TUTORIAL_OPERATING_TABLE_3");
				scene.clearIndicators();
				break;
			case OPERATING_TABLE_TUTORIAL_STATE + 5:
				// Unlocks the monster list again and points at the upload button.
				gameScene.monsterListDlg.enableGUI();
				speak ("S_TUTORIAL_OPERATING_TABLE_4");
				scene.clearIndicators();
				if (gameScene != null) {
					Vector2 offset1 = new Vector2(40.0f, indicatorOffsetY);
					gameScene.showIndicatorAtTarget(gameScene.drawMonsterDlg.btnUpload, offset1);
				}
				break;
			case OPERATING_TABLE_TUTORIAL_STATE + 6:
				hideAllUIs();
				resumeGame();
				resetStateAsFinish();
				break;
			#endregion

			#endregion

			///////////////////////////////
			// * arena
			///////////////////////////////
			#region * arena
			case ARENA_TUTORIAL_STATE + 0:
				// The arena intro shows the overlay without pausing the game.
				show(); 
				
				showTeacher("S_TUTORIAL_ARENA_1");
				break;
			case ARENA_TUTORIAL_STATE + 1:
				silent(teacher);
				showStudent("S_TUTORIAL_ARENA_2");
				break;
			case ARENA_TUTORIAL_STATE + 2:
				silent (student);
				speak ("S_TUTORIAL_ARENA_3");
				break;
			case ARENA_TUTORIAL_STATE + 3:
				silent(teacher);
				speak ("S_TUTORIAL_ARENA_4", student);
				break;
			case ARENA_TUTORIAL_STATE + 4:
				silent(student);
				speak ("S_TUTORIAL_ARENA_5");
				break;
			case ARENA_TUTORIAL_STATE + 5:
				speak ("S_TUTORIAL_ARENA_6");
				break;
			case ARENA_TUTORIAL_STATE + 6:
				speak ("S_TUTORIAL_ARENA_7");
				break;
			case ARENA_TUTORIAL_STATE + 7:
				speak ("S_TUTORIAL_ARENA_8");
				break;
			case ARENA_TUTORIAL_STATE + 8:
				speak ("S_TUTORIAL_ARENA_9");
				break;
			case ARENA_TUTORIAL_STATE + 9:
				speak ("S_TUTORIAL_ARENA_10");
				break;
			case ARENA_TUTORIAL_STATE + 10:
				speak ("S_TUTORIAL_ARENA_11");
				break;
			case ARENA_TUTORIAL_STATE + 11:
				speak ("S_TUTORIAL_ARENA_12");
				break;
			case ARENA_TUTORIAL_STATE + 12:
				speak ("S_TUTORIAL_ARENA_13");
				break;
			case ARENA_TUTORIAL_STATE + 13:
				speak ("S_TUTORIAL_ARENA_14");
				break;
			case ARENA_TUTORIAL_STATE + 14:
				silent (teacher);
				speak ("S_TUTORIAL_ARENA_15", student);
				break;
			case ARENA_TUTORIAL_STATE + 15:
				silent (student);
				speak ("S_TUTORIAL_ARENA_16");
				break;

			case ARENA_TUTORIAL_STATE + 16:
				// Arena ending: clears indicators and mask, slides both characters out, hides the
				// overlay after 0.5 s and tells the arena scene the tutorial is over.
				arenaScene.clearIndicators();
				arenaScene.hideTargetedMask();
				hideTeacher(false);
				hideStudent(false);
				MyUtils.delayProcess(0.5f, () => {
					hide();
				});
				resetStateAsFinish();

				arenaScene.didFinishTutorial();
				break;
			#endregion
				
			//////////////////////////////////////
			// Main Tutorial
			//////////////////////////////////////
			#region main tutorial
			case BEGIN_STATE:
				// Unlike the tip intros, the first main step hides the mask and resumes the game
				// rather than pausing it.
				gameScene.hideMask();
				resumeGame();
				show(); 
				
				showTeacher("S_TUTORIAL_1");
				break;
			
			case 2:
				silent(teacher);
				showStudent("S_TUTORIAL_2");
				break;
				
			case 3:
				silent (student);
				speak ("S_TUTORIAL_3");
				break;
				
			case 4:
				silent (student);
				speak ("S_TUTORIAL_4");
				// Reveals the material button before pointing the indicator at it.
				gameScene.btnMaterial.SetActive(true);
				Vector2 offsetMaterial = new Vector2(50.0f, indicatorOffsetY);
				GameObject indicatorMaterial = scene.showIndicatorAtTarget(gameScene.btnMaterial, offsetMaterial);
				break;
				
			case 5:
				// Hides both characters and the overlay; the tutorial then waits at this state
				// until the next play call.
				silent (student);
				hideStudent();
				hideTeacher();
				hide();
				break;
				
			case 6:
				speak ("S_TUTORIAL_5");
				break;
				
			case 7:
				speak ("S_TUTORIAL_6");
				break;
				
			case 8:
				// Gives the starting resources, then plays flying wood, ore and herb animations at
				// 0, 0.1 and 0.2 s alongside a gold animation.
				GameManager.giveInitialResource(false);
				
				// effect
				scene.playFlyingMaterialAnimation(ItemMaterial.Type.Wood_1, 1);
				MyUtils.delayProcess(0.1f, () => {
					scene.playFlyingMaterialAnimation(ItemMaterial.Type.Ore_1, 1);
				});
				MyUtils.delayProcess(0.2f, () => {
					scene.playFlyingMaterialAnimation(ItemMaterial.Type.Herb_1, 1);
				});
				scene.playFlyingGoldAnimation(1);
				// show player's info delayed
				MyUtils.delayProcess(1.0f, () => {
					// Checked inside the 1 s delay so the material list opens only if the tutorial
					// is still at step 8; player info is shown in both cases.
					if (state == 8) {
						gameScene.showMaterialListDlg(false, false);	// do not gave initial resource inside method
					}
					gameScene.showPlayerInfo(true);
				});
				break;
				
			case 9:
				// Re-enables the material list GUI and hides the list before the next line of
				// dialogue.
				gameScene.materialListDlg.enableGUI();
				gameScene.hideMaterialListDlg();
				speak ("S_TUTORIAL_7");
				break;
			
			case 10:
				speak ("S_TUTORIAL_8");
				break;
				
			case 11:
				hide();
				gameScene.hideMaterialListDlg();
				Vector2 offset11 = new Vector2(0.0f, -120.0f);
				// Points at the weapon maker with the overlay hidden so the player can tap it.
				scene.showIndicatorAtTarget(gameScene.weaponMaker.gameObject, offset11);
				break;
				
			case 12:
				hide();
				scene.clearIndicators();
				scene.hideTargetedMask();
				// Speaks after 3 s with the overlay already hidden; speak calls show() itself.
				MyUtils.delayProcess(3.0f, () => {
					speak ("S_TUTORIAL_9");
				});
				break;
				
			case 13:
				speak ("S_TUTORIAL_10");
				gameScene.hideMask();
				// Reveals the equipment button and points at it.
				gameScene.btnEquipment.SetActive(true);
				Vector2 offset13 = new Vector2(50.0f, indicatorOffsetY);
				GameObject indicator13 = scene.showIndicatorAtTarget(gameScene.btnEquipment, offset13);
				// to close existing dlg and show the new dlg as a new way - animation can someday be dead if the other dlg is not closed
				gameScene.eqListDlg.disableGUI();
				break;
				
			case 14:
				hide();
				break;
				
			case 15:
				key = "S_TUTORIAL_11";
				// The message is formatted with the level-1 names of the weapon rack and the
				// checkout counter, and the indicator goes to the first block of the equipment
				// list.
				string wrName = Equipment.getNameByTypeAndLevel(Equipment.Type.WeaponRack, 1);
				string ccName = Equipment.getNameByTypeAndLevel(Equipment.Type.CheckoutCounter, 1);
				string text15 = MyUtils.getString(key, wrName, ccName);
				speak (text15);
				gameScene.eqListDlg.showIndicatorAtBlock(0);
				break;
			
			case 16:
				hide();
				break;
				
			case 17:
				// Closes the equipment list without its usual animation and unlocks its GUI before
				// pointing at the arrange button.
				gameScene.eqListDlg.hide(MyDialog.AnimationMode.Unknown, true);
				gameScene.eqListDlg.enableGUI();
				speak ("S_TUTORIAL_12");
				gameScene.clearIndicators();
				gameScene.btnArrange.SetActive(true);
				Vector2 offset17 = new Vector2(50.0f, indicatorOffsetY);
				GameObject indicator17 = scene.showIndicatorAtTarget(gameScene.btnArrange, offset17);
				break;
				
			case 18:
				hide();
				break;
				
			case 19:
				gameScene.clearIndicators();
				speak ("S_TUTORIAL_13");
				// btn arrange
				gameScene.btnArrange.SetActive(true);
				// Points at the first stash equipment, then loops the indicator toward the screen
				// centre over 2 s forever (SetLoops(-1)). On 1920x1080 the centre is (960, 540).
				EquipmentSprite stashEq = gameScene.getStashEquipment(0);
				Vector2 offset19 = new Vector2(50.0f, -50.0f);
				GameObject indicator19 = scene.showIndicatorAtTarget(stashEq.gameObject, offset19, Vector2.one, false, false, false, true);
				// move indicator
				Vector2 ssize19 = MyUtils.getScreenSize();
				Vector2 center = new Vector2(ssize19.x / 2.0f, ssize19.y / 2.0f);
				indicator19.transform.DOMove(center, 2.0f).SetEase(Ease.Linear).SetLoops(-1);
				break;
				
			case 20:
				hide();
				break;
				
			case 21:
				speak ("S_TUTORIAL_14");
				// Looks up a child named "Done Button" under the stash area; the indicator is
				// shown only if it exists.
				var doneBtn = gameScene.stashArea.transform.Find("Done Button");
				if (doneBtn != null) {
					Vector2 offset21 = new Vector2(0.0f, indicatorOffsetY);
					GameObject indicator21 = scene.showIndicatorAtTarget(doneBtn.gameObject, offset21);
				}
				break;
				
			case 22:
				hide();
				break;
				
			case 23:
				gameScene.clearIndicators();
				gameScene.hideTargetedMask();
				speak ("S_TUTORIAL_15");
				Vector2 offset23 = new Vector2(0.0f, -120.0f);
				scene.showIndicatorAtTarget(gameScene.weaponMaker.gameObject, offset23);
				break;
				
			case 24:
				hide();
				break;
				
			case 25:
				gameScene.clearIndicators();
				speak ("S_TUTORIAL_16");
				// Uses the second item block (index 1); the x offset is half its width, so a
				// 200-wide block is pointed at 100 px in. The maker and info dialogs are locked
				// until step 29.
				GameObject itemProto = gameScene.itemMakerDlg.getItemBlockAt(1);
				Vector2 ssize2 = itemProto.GetSize();
				Vector2 offset25 = new Vector2(ssize2.x / 2.0f, -160.0f);
				scene.showIndicatorAtTarget(itemProto, offset25);
				// don't let selecting other one
				gameScene.itemMakerDlg.disableGUI();
				gameScene.itemInfoDlg.disableGUI();
				break;
				
			case 26:
				hide();
				break;
				
			case 27:
				speak ("S_TUTORIAL_17");
				scene.clearIndicators();
				Vector2 offset27 = new Vector2(0.0f, -110.0f);
				gameScene.showIndicatorAtTarget(gameScene.itemPrototypeDlg.btnBuild, offset27);
				break;
				
			case 28:
				hide();
				// Resumes the game so building can progress while the overlay is hidden.
				resumeGame();
				break;
				
			case 29:
				// Unlocks the dialogs locked at step 25.
				gameScene.itemMakerDlg.enableGUI();
				gameScene.itemInfoDlg.enableGUI();
				speak ("S_TUTORIAL_18");
				break;
				
			case 30:
				speak ("S_TUTORIAL_19");
				break;
				
			case 31:
				speak ("S_TUTORIAL_20");
				break;
				
			case 32:		// have to wait for built completely
				skipStates(2);
				break;
				
			case 33:		// skip
				// nothing
				break;
				
			case 34:
				// The "_PC" key variant is used when GameManager.isPlatformSteam() is true; the
				// indicator and mask go to a random rack if one exists.
				key = "S_TUTORIAL_22";
				if (GameManager.isPlatformSteam())
					key += "_PC";
				speak (key);
				scene.clearIndicators();
				Vector2 offset34 = new Vector2(0.0f, -110.0f);
				RackSprite rack34 = gameScene.getARandomRack();
				if (rack34 != null) {
					gameScene.showIndicatorAtTarget(rack34.gameObject, offset34);
					gameScene.showTargetedMask(rack34.gameObject.transform.position, 2.0f);
				} else {
					logWarning("cannot find a rack!");
				}
				break;
				
			case 35:
				hide();
				break;
				
			case 36:
				speak ("S_TUTORIAL_23");
				// Removes the rack mask and unlocks the item list and info dialogs, then points at
				// the first item block.
				gameScene.hideTargetedMask();
				gameScene.itemListDlg.enableGUI();
				gameScene.itemInfoDlg.enableGUI();
				gameScene.itemListDlg.showIndicatorAtBlock(0);
				break;
				
			case 37:
				hide();
				break;
				
			case 38:
				speak ("S_TUTORIAL_24");
				break;
				
			case 39:
				// Hides the mask, resumes the game and reveals the main buttons.
				if (gameScene != null) {
					gameScene.hideMask();
					resumeGame();
					speak ("S_TUTORIAL_25");
					gameScene.btnPause.SetActive(true);
					gameScene.btnMaterial.SetActive(true);
					gameScene.btnEquipment.SetActive(true);
					gameScene.btnArrange.SetActive(true);
				}
				
				// save here to indicate that the player is in the basic tutorial, not countinuing main story
				if (!bJustStarted) {
					save(_state);
				}
				break;

			case 40:
				speak ("S_TUTORIAL_26");
				// Reveals the market-area button and shows the indicator flipped vertically above
				// it (scale y of -1).
				gameScene.btnMarketArea.SetActive(true);
				Vector2 offset40 = new Vector2(20.0f, 90.0f);
				GameObject indicator40 = gameScene.showIndicatorAtTarget(gameScene.btnMarketArea, offset40, new Vector2(1.0f, -1.0f));
				break;

			case 41:
				hide();
				break;
			#endregion
				
			#region market tutorial
			case 50:
				if (marketScene != null) {
					speak ("S_TUTORIAL_50");
					// Points at the tavern with a fixed offset of -150 px on both axes.
					marketScene.showIndicatorAtTarget(marketScene.tavern, new Vector2(-150f, -150f), Vector2.one, false, false, true);
				}
				break;
			case 51:
				hide();
				break;	
				
			case 52:
				if (marketScene != null) {
					marketScene.clearIndicators();
					speak ("S_TUTORIAL_51");
				}
				break;

			case 53:
				if (marketScene != null) {
					speak ("S_TUTORIAL_52");
					// give gem
					GameData.instance.increaseGem(40);
					scene.playFlyingGemAnimation(1);
					MyUtils.delayProcess(1.0f, () => {
						marketScene.showPlayerInfo(true);
					});
				}
				break;

			case 54:
				hide();
				break;

			case 55:
				if (marketScene != null) {
					speak ("S_TUTORIAL_53");
					
					// show button
					marketScene.btnBack.SetActive(true);

					// show indicator
					Vector2 offset55 = new Vector2(-20.0f, 90.0f);
					GameObject indicator55 = marketScene.showIndicatorAtTarget(marketScene.btnBack, offset55, new Vector2(1.0f, -1.0f));
				}
				break;

			case 56:
				// In the market this step hides and saves. In the game scene it advances at once
				// through doShowNextTutorial, so the skipRemain and speaking checks apply.
				if (marketScene != null) {
					hide();
					if (!bJustStarted) {
						save(_state);
					}
				} else if (gameScene != null) {
					doShowNextTutorial();
				}
				break;
			#endregion
				
			#region advanced tutorial
			case 57:
				if (gameScene != null) {
					// Advanced part in the game scene: resumes, reveals the shop buttons and
					// spawns a monster before speaking.
					gameScene.hideMask();
					resumeGame();
					
					gameScene.btnMaterial.SetActive(true);
					gameScene.btnEquipment.SetActive(true);
					gameScene.btnArrange.SetActive(true);
					gameScene.btnMarketArea.SetActive(true);
				
					gameScene.generateMonster();

					// speech
					speak ("S_TUTORIAL_54");
				}
				break;
			case 58:
				speak ("S_TUTORIAL_55");
				break;
			case 59:
				speak ("S_TUTORIAL_56");

				// Reveals the customer button and points at it.
				gameScene.btnCustomer.SetActive(true);
				Vector2 offset59 = new Vector2(50.0f, indicatorOffsetY);
				gameScene.showIndicatorAtTarget(gameScene.btnCustomer, offset59);
				break;
			case 60:
				hide();
				break;
			// Message numbers lag the state by 4, so 61 uses "S_TUTORIAL_57" and 63 uses
			// "S_TUTORIAL_59".
			case 61:
			case 62:
			case 63:
				key = "S_TUTORIAL_" + (state - 4);
				speak(key);
				break;
			case 64:
			case 65:
				// When GameManager.isPlatformSteam() is true, states 64 and 65 are passed through
				// without speaking; otherwise they speak "S_TUTORIAL_60" and "S_TUTORIAL_61".
				if (GameManager.isPlatformSteam()) {
					doShowNextTutorial();
				} else {
					key = "S_TUTORIAL_" + (state - 4);
					speak(key);
				}
				break;
			case 66:
				key = "S_TUTORIAL_" + (state - 4);
				speak(key);
				break;

			#endregion

			#region close tutorial
			case 67:
				// finished basic tutorial
				gameScene.finishBasicTutorial();
				gameScene.showTutorialPanel(2.0f);

				if (!bJustStarted) {		
					save(_state);
				}

				hideAllUIs();
				resumeGame();
				break; 
			#endregion
				
			//////////////////////////////////////
			// Advanced Tutorial
			//////////////////////////////////////
			#region advanced tutorial
			case 100:
				if (gameScene != null) {
					// Stops any item the player is building before the advanced dialogue begins.
					Player player = gameScene.getPlayer();
					player.stopBuildingItem();
				}
				
				show(); 
				
				showTeacher("S_TUTORIAL_100");
				break;
				
			case 101:
				speak ("S_TUTORIAL_101");
				break;
				
			case 102:
				speak ("S_TUTORIAL_102");
				// Reveals the map-area button and shows the flipped indicator above it.
				gameScene.btnMapArea.SetActive(true);
				Vector2 offsetMapArea = new Vector2(-20.0f, 90.0f);
				GameObject indicatorMapArea = gameScene.showIndicatorAtTarget(gameScene.btnMapArea, offsetMapArea, new Vector2(1.0f, -1.0f));
				break;
				
			case 103:
				hide();
				
				// save here to indicate that the player is in the advanced tutorial, not countinuing main story
				if (!bJustStarted) {
					save(_state);
				}
				break;
				
			case 104:
				if (mapScene != null) {
					speak ("S_TUTORIAL_103");
					hideStudent();
					// Points at the first land sprite returned for index 1; the list is indexed
					// without a size check.
					List<LandSprite> lList = mapScene.getLandSpritesByIndex(1);
					LandSprite ls = lList[0];
					Vector2 offset = new Vector2(20.0f, -120.0f);
					GameObject ss = mapScene.showIndicatorAtTarget(ls.gameObject, offset);
				}
				break;
				
			case 105:
				hide();
				break;
				
			case 106:
				speak ("S_TUTORIAL_104");
				scene.clearIndicators();
				Vector2 offset106 = new Vector2(30.0f, -80.0f);
				// Points at the pick button and locks the land info dialog until step 114 unlocks
				// it.
				mapScene.showIndicatorAtTarget(mapScene.landInfoDlg.btnPick, offset106);
				
				mapScene.landInfoDlg.disableGUI();
				break;
				
			case 107:
				hide();
				break;
				
			case 108:
				scene.clearIndicators();
				speak ("S_TUTORIAL_105");
				break;
				
			case 109:
				speak ("S_TUTORIAL_106");
				break;
				
			case 110:
				speak ("S_TUTORIAL_107");
				scene.clearIndicators();
				Vector2 offset3 = new Vector2(40.0f, -160.0f);
				// Points at the first companion block and locks the list; logs a warning if there
				// is none.
				GameObject compObj = mapScene.companionListDlg.getBlockAt(0);
				if (compObj != null) {
					mapScene.showIndicatorAtTarget(compObj, offset3);
					mapScene.companionListDlg.disableGUI();
				} else {
					logWarning("should not happen this!");
				}
				break;
				
			case 111:
				hide();
				break;
				
			case 112:
				speak ("S_TUTORIAL_108");

				scene.clearIndicators();
				Vector2 offset4 = new Vector2(-10.0f, 90.0f);
				// Points at the companion list's OK button with the indicator flipped above it.
				GameObject indicator4 = mapScene.showIndicatorAtTarget(mapScene.companionListDlg.btnOkay, offset4, new Vector2(1.0f, -1.0f));
				break;
				
			case 113:
				hide();
				break;
				
			case 114:
				speak ("S_TUTORIAL_109");
				scene.clearIndicators();
				Vector2 offset5 = new Vector2(200.0f, -110.0f);
				// Unlocks the land info dialog and points at its adventure button with a large
				// rightward offset.
				GameObject indicator5 = mapScene.showIndicatorAtTarget(mapScene.landInfoDlg.btnAdventure, offset5);
				mapScene.landInfoDlg.enableGUI();
				break;
				
			case 115:
				hide();
				
				// save here to indicate that the player is in the advanced tutorial, not countinuing main story
				if (!bJustStarted) {
					save(_state);
				}
				break;
			#endregion
				
			#region adventure tutorial
			case 150:
				// Adventure steps 150 to 155 build the key from the state number, for example 152
				// gives "S_TUTORIAL_152"; only 150 pauses the game.
				if (AdventureScene.instance != null) {
					pauseGame();
					speak ("S_TUTORIAL_" + _state);
				}
				break;
				
			case 151:
			case 152:
			case 153:
			case 154:
			case 155:
				speak ("S_TUTORIAL_" + _state);
				break;
				
			case 156:
				speak ("S_TUTORIAL_156");
				scene.clearIndicators();
				// Points at a random monster and loops the indicator 300 px right and 50 px up
				// over 2 s, repeating.
				MonsterSprite randMonsterSprite = advScene.getRandomMonster();
				if (randMonsterSprite != null) {
					Vector2 offset = new Vector2(0.0f, -50.0f);
					GameObject indicator = advScene.showIndicatorAtTarget(randMonsterSprite.gameObject, offset, Vector2.one, false, false, true);
					Vector2 ssize = MyUtils.getScreenSize();
					Vector3 targetPos = indicator.transform.position;
					targetPos.x += 300.0f;
					targetPos.y += 50.0f;
					indicator.transform.DOMove(targetPos, 2.0f).SetEase(Ease.Linear).SetLoops(-1);
				}
				break;
				
			case 157:
				// Hides the overlay and resumes so the player can act on the monster.
				hide();
				resumeGame();
				break;
				
			case 158:
				// From here message numbers lag the state by 1: 158 speaks "S_TUTORIAL_157". The
				// command button is revealed and pointed at.
				pauseGame();
				speak ("S_TUTORIAL_157");
				advScene.btnCommand.gameObject.SetActive(true);
				scene.clearIndicators();
				Vector2 offset158 = new Vector2(20.0f, indicatorOffsetY);
				advScene.showIndicatorAtTarget(advScene.btnCommand.gameObject, offset158);
				break;
				
			case 159:
				hide();
				break;
				
			case 160:
				speak ("S_TUTORIAL_158");
				break;
				
			case 161:
				speak ("S_TUTORIAL_159");
				break;
				
			case 162:
				speak ("S_TUTORIAL_160");
				break;
				
			case 163:
				// Saves FINISH_STATE through finish before the adventure scene is told the
				// tutorial is over and shows its panel after 2 s.
				finish();

				advScene.didFinishTutorial();
				advScene.showTutorialPanel(2.0f);
				break;
			#endregion
				
			default:
				// Unknown states fall through with no visible change; play has already stored the
				// state and returned true.
				bProcessed = false;
				break;
		}
		
		return bProcessed;
	}

	/// <summary>
	/// Writes the state to GameData, persists it and shows the current scene's saving mask; logs a
	/// warning when there is no GameData.
	/// </summary>
	public static void save(int aState) {
		// save state
		if (GameData.instance != null) {
			GameData.instance.tutorialState = aState;
			GameData.save();

			// set saving flag
			Singleton<GameManager>.Instance.getCurrScene().showSavingMask(true);
		} else {
			MyUtils.logWarning("there is no game data!");
		}
	}

	/// <summary>
	/// Shared intro for the operation tips: pause, show the overlay and slide the teacher in with
	/// the message.
	/// </summary>
	void showOperationTutorial(string msgkey) {
		pauseGame();
		show();
		showTeacher(msgkey);
	}

	/// <summary>
	/// Hides the teacher and the overlay, then leaves a single indicator at the button, by default
	/// 40 px right and 130 px below.
	/// </summary>
	void showIndicatorAtButton(GameObject btn, float offsetX = 40.0f, float offsetY = -130.0f) {
		hideTeacher();
		hide();
		scene.clearIndicators();
		scene.showIndicatorAtTarget(btn.gameObject, new Vector2(offsetX, offsetY));
	}

	/// <summary>
	/// Milestone checks compare the saved state, not _state. FINISH_STATE (900) and every tip base
	/// satisfy all the &gt;= thresholds, while the negative arena base satisfies none.
	/// </summary>
	public static bool isFinishedPreBasic() {
		return (GameData.instance != null && GameData.instance.tutorialState >= 56);
	}

	public static bool isFinishedBasic() {
		return (GameData.instance != null && GameData.instance.tutorialState >= 67);
	}
	
	public static bool isStartedAdvance() {
		return (GameData.instance != null && GameData.instance.tutorialState >= 100);
	}
	
	public static bool isFinishedAdvance() {
		return (GameData.instance != null && GameData.instance.tutorialState >= 115);
	}
	
	/// <summary>
	/// Uses equality, so a saved tip state such as 1000 does not count as all finished even though
	/// it passes the other milestones.
	/// </summary>
	public static bool isFinishedAll() {
		return (GameData.instance != null && GameData.instance.tutorialState == FINISH_STATE);
	}

	////////////////
	// operation tips
	////////////////
	public bool isThiefTutorial() {
		// Ranges are inclusive from the block base: thief covers 1000 to 1010, even though only
		// steps up to 1004 have cases.
		return (_state >= THIEF_TUTORIAL_STATE && _state <= (THIEF_TUTORIAL_STATE + 10));
	}
	public bool isRichmanTutorial() {
		return (_state >= RICHMAN_TUTORIAL_STATE && _state <= (RICHMAN_TUTORIAL_STATE + 10));
	}
	public bool isPissedCustomerTutorial() {
		return (_state >= PISSED_CUSTOMER_TUTORIAL_STATE && _state <= (PISSED_CUSTOMER_TUTORIAL_STATE + 10));
	}
	public bool isBribeTutorial() {
		return (_state >= OP_BRIBE_TUTORIAL_STATE && _state <= (OP_BRIBE_TUTORIAL_STATE + 10));
	}
	public bool isFleeTutorial() {
		return (_state >= OP_FLEE_TUTORIAL_STATE && _state <= (OP_FLEE_TUTORIAL_STATE + 10));
	}
	public bool isRuneStoneTutorial() {
		return (_state >= OP_RUNE_STONE_TUTORIAL_STATE && _state <= (OP_RUNE_STONE_TUTORIAL_STATE + 10));
	}
	public bool isDecomposerTutorial() {
		// Covers only 7100 to 7104; the same narrower +4 limit applies to the enchanter, repairer
		// and operating-table checks, and the transformer check stops at +9.
		return (_state >= DECOMPOSER_TUTORIAL_STATE && _state <= (DECOMPOSER_TUTORIAL_STATE + 4));
	}
	public bool isEnchanterTutorial() {
		return (_state >= ENCHANTER_TUTORIAL_STATE && _state <= (ENCHANTER_TUTORIAL_STATE + 4));
	}
	public bool isRepairerTutorial() {
		return (_state >= REPAIRER_TUTORIAL_STATE && _state <= (REPAIRER_TUTORIAL_STATE + 4));
	}
	public bool isTransformerTutorial() {
		return (_state >= TRANSFORMER_TUTORIAL_STATE && _state <= (TRANSFORMER_TUTORIAL_STATE + 9));
	}
	public bool isOperatingTableTutorial() {
		return (_state >= OPERATING_TABLE_TUTORIAL_STATE && _state <= (OPERATING_TABLE_TUTORIAL_STATE + 4));
	}
	public bool isDecorationTutorial() {
		return (_state >= DECORATION_TUTORIAL_STATE && _state <= (DECORATION_TUTORIAL_STATE + 10));
	}
	public bool isCloseShopTutorial() {
		return (_state >= CLOSE_SHOP_TUTORIAL_STATE && _state <= (CLOSE_SHOP_TUTORIAL_STATE + 10));
	}
	public bool isQuizTutorial() {
		return (_state >= QUIZ_TUTORIAL_STATE && _state <= (QUIZ_TUTORIAL_STATE + 10));
	}
	public bool isEmployeeTutorial() {
		return (_state >= EMPLOYEE_TUTORIAL_STATE && _state <= (EMPLOYEE_TUTORIAL_STATE + 10));
	}
	public bool isExpandTutorial() {
		return (_state >= EXPAND_TUTORIAL_STATE && _state <= (EXPAND_TUTORIAL_STATE + 10));
	}
	public bool isArenaTutorial() {
		// Spans ARENA_TUTORIAL_STATE + 0 to + 16, matching the arena cases in process.
		return (_state >= ARENA_TUTORIAL_STATE && _state <= (ARENA_TUTORIAL_STATE + 16));
	}

	/// <summary>
	/// Clears indicators and mask, closes both balloons and slides both characters out. The overlay
	/// is deactivated after 0.5 s, the same as ANIM_DURATION, so the slides finish before it goes.
	/// </summary>
	void hideAllUIs() {
		scene.clearIndicators();
		scene.hideTargetedMask();
		silent (teacher);
		silent (student);
		hideTeacher(false);
		hideStudent(false);
		MyUtils.delayProcess(0.5f, () => {
			hide();
		});
	}

	/// <summary>
	/// Unlike resetStateAsFinish, this persists FINISH_STATE and shows the saving mask. It leaves
	/// _state unchanged.
	/// </summary>
	public void finish() {
		MyUtils.log("!!!!!!!!!!!!! did finish all tutorial !!!!!!!!!!!!!!!");
		save(FINISH_STATE);
		hideAllUIs();
	}
	
	/// <summary>
	/// Static variant that only saves FINISH_STATE, without touching any overlay.
	/// </summary>
	public static void setAsFinalState() {
		save(FINISH_STATE);
	}
	
	/// <summary>
	/// Starts the teacher at its off-screen x, slides it to its rest position and speaks only if it
	/// is still active when the slide ends, so hiding it mid-slide cancels the message. The sound
	/// plays 0.2 s after the slide starts.
	/// </summary>
	void showTeacher(string msgKey) {
		// change x only
		Vector2 beginPos = new Vector2(beginXTeacher, orgTeacherPos.y);
		teacher.transform.position = beginPos;
		teacher.SetActive(true);
		teacher.transform.DOMove(orgTeacherPos, ANIM_DURATION).OnComplete(() => {
			if (teacher.activeInHierarchy) {
				speak (msgKey);
			}
		});
		// play open sound
		MyUtils.delayProcess(0.2f, () => {
			SoundManager.play("person_show_up");
		});
	}
	
	/// <summary>
	/// By default the teacher is deactivated at once; with false it slides back to its off-screen x
	/// first. Nothing happens when the overlay or the teacher is already inactive.
	/// </summary>
	void hideTeacher(bool bImmediately = true) {
		if (gameObject.activeInHierarchy && teacher.activeInHierarchy) {
			if (bImmediately) {
				teacher.SetActive(false);
			} else {
				Vector2 beginPos = new Vector2(beginXTeacher, orgTeacherPos.y);
				teacher.transform.DOMove(beginPos, ANIM_DURATION).OnComplete(() => {
					teacher.SetActive(false);
				});
				SoundManager.play("person_disappear");
			}
		} else {
			MyUtils.log("teacher is already invisible...");
		}
	}
	
	/// <summary>
	/// Same slide-in as showTeacher, with the message spoken by the student.
	/// </summary>
	void showStudent(string msgKey) {
		// change x only
		Vector2 beginPos = new Vector2(beginXStudent, orgStudentPos.y);
		student.transform.position = beginPos;
		student.SetActive(true);
		student.transform.DOMove(orgStudentPos, ANIM_DURATION).OnComplete(() => {
			if (student.activeInHierarchy) {
				speak (msgKey, student);
			}
		});
		// play open sound
		MyUtils.delayProcess(0.2f, () => {
			SoundManager.play("person_show_up");
		});
	}
	
	/// <summary>
	/// Mirrors hideTeacher for the student.
	/// </summary>
	void hideStudent(bool bImmediately = true) {
		if (gameObject.activeInHierarchy && student.activeInHierarchy) {
			if (bImmediately) {
				student.SetActive(false);
			} else {
				Vector2 beginPos = new Vector2(beginXStudent, orgStudentPos.y);
				student.transform.DOMove(beginPos, ANIM_DURATION).OnComplete(() => {
					student.SetActive(false);
				});
				SoundManager.play("person_disappear");
			}
		} else {
			MyUtils.log("student is already invisible...");
		}
	}
	/// <summary>
	/// Defaults the speaker to the teacher.
	/// </summary>
	void speak(string msgKey) {
		speak (msgKey, teacher);
	}
	/// <summary>
	/// Ignored while a message is still marked as speaking. Otherwise it shows the overlay, records
	/// the speaker, opens its balloon and starts TextTyper with a 0.03 argument. The text always
	/// goes through MyUtils.getString, even when a caller passes text it already built with
	/// getString.
	/// </summary>
	void speak(string msgKey, GameObject target) {
		if (!speaking) {
			show();
			speaking = true;
			speaker = target;
			speaker.SetActive(true);
			// message ballon
			GameObject speakDlg = speaker.transform.Find("SpeakDlg").gameObject;
			speakDlg.SetActive(true);
			
			var scroll = speakDlg.transform.Find("Scroll View");
			var viewport = scroll.transform.Find("Viewport");
			var content = viewport.transform.Find("Content");
			TextTyper typer = content.GetComponent<TextTyper>();
			string str = MyUtils.getString(msgKey);
			// TextTyper calls didSpeak when typing ends, which clears speaking so the next tap
			// advances instead of completing text.
			typer.onFinishCB = didSpeak;
			typer.begin(str, 0.03f);
		}
	}

	/// <summary>
	/// Makes the current speaker's TextTyper show the whole message at once, reopening its balloon
	/// first.
	/// </summary>
	void displayFullMessage() {
		if (speaker != null) {
			// message ballon
			GameObject speakDlg = speaker.transform.Find("SpeakDlg").gameObject;
			speakDlg.SetActive(true);
			
			var scroll = speakDlg.transform.Find("Scroll View");
			var viewport = scroll.transform.Find("Viewport");
			var content = viewport.transform.Find("Content");
			TextTyper typer = content.GetComponent<TextTyper>();
			typer.displayFull();
		}
	}

	/// <summary>
	/// Stops the current speaker's TextTyper; speaking is not cleared here.
	/// </summary>
	public void stop() {
		if (speaker != null) {

			// message ballon
			GameObject speakDlg = speaker.transform.Find("SpeakDlg").gameObject;
			speakDlg.SetActive(true);
			
			var scroll = speakDlg.transform.Find("Scroll View");
			var viewport = scroll.transform.Find("Viewport");
			var content = viewport.transform.Find("Content");
			TextTyper typer = content.GetComponent<TextTyper>();
			typer.stop();
		}
	}
	
	/// <summary>
	/// Closes only the balloon; the character stays where it is.
	/// </summary>
	void silent(GameObject target) {
		// message ballon
		GameObject speakDlg = target.transform.Find("SpeakDlg").gameObject;
		speakDlg.SetActive(false);
	}

	void didSpeak() {
		speaking = false;
	}

	public void log(string str) {
		MyUtils.log(str);
	}
	public void logWarning(string str) {
		MyUtils.logWarning(str);
	}
	public void logError(string str) {
		MyUtils.logError(str);
	}


	/// <summary>
	/// Returns the 16 tip-block bases: 8 shop tips, 5 equipment tips and 3 operation tips. The
	/// arena base is not included.
	/// </summary>
	public static List<int> getAllTipState() {
		List<int> stateList = new List<int>();
		stateList.Add(THIEF_TUTORIAL_STATE);
		stateList.Add(RICHMAN_TUTORIAL_STATE);
		stateList.Add(PISSED_CUSTOMER_TUTORIAL_STATE);
		stateList.Add(DECORATION_TUTORIAL_STATE);
		stateList.Add(CLOSE_SHOP_TUTORIAL_STATE);
		stateList.Add(QUIZ_TUTORIAL_STATE);
		stateList.Add(EMPLOYEE_TUTORIAL_STATE);
		stateList.Add(EXPAND_TUTORIAL_STATE);
		
		stateList.Add(DECOMPOSER_TUTORIAL_STATE);
		stateList.Add(REPAIRER_TUTORIAL_STATE);
		stateList.Add(ENCHANTER_TUTORIAL_STATE);
		stateList.Add(TRANSFORMER_TUTORIAL_STATE);
		stateList.Add(OPERATING_TABLE_TUTORIAL_STATE);
		
		stateList.Add(OP_BRIBE_TUTORIAL_STATE);
		stateList.Add(OP_FLEE_TUTORIAL_STATE);
		stateList.Add(OP_RUNE_STONE_TUTORIAL_STATE);

		return stateList;
	}

	/// <summary>
	/// Adds 99 to the tip count of every listed block and to two extra keys, the DL_Legiondary
	/// event name and "MonsterInfoTip", so they all count as triggered. Needs GameData.instance to
	/// be non-null.
	/// </summary>
	public static void setAllTipTriggered() {
		List<int> stateList = getAllTipState();
		for (int i = 0; i < stateList.Count; i++) {
			int state = stateList[i];
			GameData.instance.increaseTipCount(getTipKey(state), 99);
		}

		GameData.instance.increaseTipCount(GameEvent.Type.DL_Legiondary.ToString(), 99);		// Special Tip
		GameData.instance.increaseTipCount("MonsterInfoTip", 99);						// Monster Info Tip
	}

	////////////
	// skipping
	////////////
	private bool isSkippable() {
		if (_state < FINISH_STATE) {
			return false;
		}

		if (isQuizTutorial()) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Finds the block that _state belongs to and marks its tip as seen before ending. The second
	/// chain runs independently and overwrites finalState when it matches. For example, at 1203 the
	/// first chain gives 1200, the second finds nothing, and "TUTORIAL_1200" gains 99. The quiz
	/// range matches neither chain, so finalState stays 0 and no tip count changes.
	/// </summary>
	public void doSkip() {
		if (_state < FINISH_STATE) {
			return;
		}
		
		int finalState = 0;		// same meaning as 'targetState'
		if (isThiefTutorial()) {
			finalState = THIEF_TUTORIAL_STATE;
		} else if (isRichmanTutorial()) {
			finalState = RICHMAN_TUTORIAL_STATE;
		} else if (isPissedCustomerTutorial()) {
			finalState = PISSED_CUSTOMER_TUTORIAL_STATE;
		} else if (isBribeTutorial()) {
			finalState = OP_BRIBE_TUTORIAL_STATE;
		} else if (isFleeTutorial()) {
			finalState = OP_FLEE_TUTORIAL_STATE;
		} else if (isRuneStoneTutorial()) {
			finalState = OP_RUNE_STONE_TUTORIAL_STATE;
		} else if (isDecomposerTutorial()) {
			finalState = DECOMPOSER_TUTORIAL_STATE;
		}
		
		if (isEnchanterTutorial()) {
			finalState = ENCHANTER_TUTORIAL_STATE;
		} else if (isRepairerTutorial()) {
			finalState = REPAIRER_TUTORIAL_STATE;
		} else if (isTransformerTutorial()) {
			finalState = TRANSFORMER_TUTORIAL_STATE;
		} else if (isOperatingTableTutorial()) {
			finalState = OPERATING_TABLE_TUTORIAL_STATE;
			GameScene.instance.monsterListDlg.enableGUI();			// in case of skip monster target selecting
		}else if (isDecorationTutorial()) {
			finalState = DECORATION_TUTORIAL_STATE;
		} else if (isCloseShopTutorial()) {
			finalState = CLOSE_SHOP_TUTORIAL_STATE;
		} else if (isEmployeeTutorial()) {
			finalState = EMPLOYEE_TUTORIAL_STATE;
		} else if (isExpandTutorial()) {
			finalState = EXPAND_TUTORIAL_STATE;
		}
		
		log("########## targetState: " + finalState);

		// A finalState of 0 means no block matched, so no tip count is touched.
		if (finalState > 0) {
			string key = getTipKey(finalState);
			GameData.instance.increaseTipCount(key, 99);
		}
		
		// Ends locally: hides the skip button, sets FINISH_STATE without saving, slides everything
		// out and resumes the scene.
		btnSkip.SetActive(false);

		resetStateAsFinish();
		hideAllUIs();
		resumeGame();
	}
}
