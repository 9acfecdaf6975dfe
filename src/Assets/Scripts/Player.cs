/*
 * Player-controlled MonsterSprite that turns keyboard and mouse input into walking and into
 * actions on whatever object the player last targeted. Update collects input and calls moveTo. The
 * overridden periodCall advances the idle, flee and movement timers, and onMoving clears fog and
 * triggers enemies each time MOVE_DISTANCE of movement time builds up in the adventure scene.
 * targetObj is the shared state: moveToTargetObject, moveToTalk and moveToEquipment set it, and
 * the decideWhenArrive overrides read it on arrival to gather, open, talk, serve or trigger. Other
 * members handle money effects (hurt drops, bribe, salaries), skill-based speed and pick radius,
 * and level-up bookkeeping.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;

public class Player : MonsterSprite {

    /// <summary>
    /// Object the player is heading to or acting on. The arrival handlers and the gathering code
    /// read it, and a plain click-move clears it.
    /// </summary>
    private GameObject targetObj;
    /// <summary>
    /// Set by setClickingObj and cleared SOUND_EFFECT_OFFSET seconds later. While it is non-null,
    /// isAbleToClickMoving returns false, so the press that picked an object does not also start a
    /// plain click-move.
    /// </summary>
    private GameObject tmpClickingObj;
    /// <summary>
    /// When true, the next deferred Fire1 callback consumes the flag and skips its click-move.
    /// skipMoving sets it and a delayed callback resets it.
    /// </summary>
    private bool bSkipMoving;
    /// <summary>
    /// True while gathering a resource. startGatheringRes sets it, moveTo and stopGatheringResource
    /// clear it, and onWaveWeapon checks it before generating material.
    /// </summary>
    private bool bGatheringRes;
    /// <summary>
    /// Makes isMovable false while the player delivers the double-click complaint or runs the
    /// salary payout.
    /// </summary>
    private bool bSpeaking;
    /// <summary>
    /// Stops a second recommendation from starting and keeps isMovable false until the customer's
    /// talking callback resets it.
    /// </summary>
    private bool bRecommending;
    private bool bDisableClickMoving;
    /// <summary>
    /// Flee state. initWalkSpeed raises the speed factor while it is set, and periodCall clears it
    /// once fleeElaspedTime passes FLEE_DURATION.
    /// </summary>
    private bool bFlee;
    /// <summary>
    /// Latch so the power-up effect and sound in onWaveWeapon play once after clicking power
    /// exceeds 70, not on every swing.
    /// </summary>
    private bool bPowerUped;

    /// <summary>
    /// Kept so stopProcessRandomMoveRoutine can stop the exact enumerator that makeUncontrollable
    /// started.
    /// </summary>
    private IEnumerator randomMoveCoroutine;
    /// <summary>
    /// Handle of the pending clear, so a new setClickingObj restarts the timer instead of letting
    /// an older timer clear the newer object early.
    /// </summary>
    private Coroutine clearClickingObjectCoroutine;

    /// <summary>
    /// Created on the first showCursor call and reused afterwards.
    /// </summary>
    private GameObject cursor;

    protected override void Awake() {
        base.Awake();

        // isActionable and isMovable both read employee, so it must be assigned before either is
        // queried.
        employee = GetComponent<EmployeeSprite>();

        BoxCollider2D box2d = GetComponent<BoxCollider2D>();
        if (box2d != null) {
            // Saved as the unscaled base that initPickRadius multiplies, so repeated calls do not
            // compound the scaling.
            orgBox2dSize = box2d.size;
        }
    }

    protected override void Start() {
        base.Start();
        // Passing 1 second pushes movingElapsedTime straight past MOVE_DISTANCE (0 + 1 >= 0.2), so
        // fog is cleared and enemies are checked at the starting position right away in the
        // adventure scene.
        onMoving(1f);
    }

    protected override void Update() {
        base.Update();

        // Keyboard walking and the action key apply only in the adventure scene, and only when
        // GameManager's platform check passes.
        if (adventureScene != null) {
            bool bUseKeyboardToMove = false;
            if (GameManager.isPlatformSteam()) {
                bUseKeyboardToMove = true;
            }
            
            if (bUseKeyboardToMove) {
                // Each key press adds one MOVE_DISTANCE step on its axis. The offset persists
                // while the key is held, so the walk target is reissued every frame.
                if (Input.GetKeyDown(KeyCode.W)) {
                    moveOffset.y += MOVE_DISTANCE;
                }
                if (Input.GetKeyDown(KeyCode.S)) {
                    moveOffset.y -= MOVE_DISTANCE;
                }
                if (Input.GetKeyDown(KeyCode.A)) {
                    moveOffset.x -= MOVE_DISTANCE;
                }
                if (Input.GetKeyDown(KeyCode.D)) {
                    moveOffset.x += MOVE_DISTANCE;
                }

                // Keypad0 acts as the action key. It dismisses an open alert first. Otherwise it
                // acts on targetObj if that object is active and within MIN_TRIGGER_OBJ_DISTANCE
                // (1.2) of the feet, and failing that it asks the scene to trigger whatever is
                // nearby.
                if (Input.GetKeyDown(KeyCode.Keypad0) && adventureScene != null) {
                    if (adventureScene.isShowingAlert()) {
                        adventureScene.hideAlert();
                    } else if (targetObj != null && targetObj.activeInHierarchy) {
                        Vector2 footPos = getFootPos();
                        Vector2 targetObjPos = getTargetObjPosition();
                        float distance = MyUtils.getDistance(footPos, targetObjPos);
                        if (distance < MIN_TRIGGER_OBJ_DISTANCE) {
                            moveToTargetObject(targetObj);
                        } else {
                            adventureScene.triggerNearbyObject();
                        }
                    } else {
                        adventureScene.triggerNearbyObject();
                    }
                }

                // Release handling keeps opposite keys consistent. Example: press W (y = 0.2),
                // press S (y = 0), release W. Here y is not above 0, so y becomes -0.2 and the
                // still-held S keeps walking down. Releasing S then finds y < 0 and zeroes it.
                if (Input.GetKeyUp(KeyCode.W)) {
                    if (moveOffset.y > 0) {
                        moveOffset.y = 0;
                    } else {
                        moveOffset.y -= MOVE_DISTANCE;
                    }
                }

                if (Input.GetKeyUp(KeyCode.S)) {
                    if (moveOffset.y < 0) {
                        moveOffset.y = 0;
                    } else {
                        moveOffset.y += MOVE_DISTANCE;
                    }
                }

                if (Input.GetKeyUp(KeyCode.A)) {
                    if (moveOffset.x < 0) {
                        moveOffset.x = 0;
                    } else {
                        moveOffset.x += MOVE_DISTANCE;
                    }
                }

                if (Input.GetKeyUp(KeyCode.D)) {
                    if (moveOffset.x > 0) {
                        moveOffset.x = 0;
                    } else {
                        moveOffset.x -= MOVE_DISTANCE;
                    }
                }

                if (isAbleToClickMoving()) {
                    if (moveOffset.x != 0 || moveOffset.y != 0 ) {
                        // The target sits only one step ahead of the current position per axis, so
                        // the walk is renewed each frame while a key is held. moveTo ignores
                        // targets within 0.05 of its last accepted destination, so frames where
                        // the player has barely moved issue no new walk.
                        Vector3 offsetedPos = this.transform.position + (Vector3)moveOffset;
                        moveTo(offsetedPos, null, null, true);
                        // moveTo zeroes movingElapsedTime on success. Setting it back to
                        // MOVE_DISTANCE makes the next onMoving call reach the threshold and clear
                        // fog without waiting.
                        movingElapsedTime = MOVE_DISTANCE;
                    }
                }
            }
        }

        // Clicks are handled after a delay of PERIOD_CALL_INTERVAL in the shop scene, 0.03 s in
        // the adventure scene and 0 elsewhere. Any skipMoving or setClickingObj call made before
        // the delay ends is already visible when the callback decides whether to walk.
        if (bActive && Input.GetButtonDown("Fire1")) {
            if (myScene != null) {
                float delayTime = 0;
                if (gameScene != null) {
                    delayTime = PERIOD_CALL_INTERVAL;
                } else if (adventureScene != null) {
                    delayTime = 0.03f;
                }

                delayProcess(delayTime, () => {
                    if (bSkipMoving) {
                        bSkipMoving = false;

                    } else if (isAbleToClickMoving()) {
                        Vector3 endPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                        // The screen point is converted to world space, and z is copied from the
                        // player so the destination stays on the player's plane.
                        endPos.z = transform.position.z;

                        moveTo(endPos, null, null, true);
                        showCursor(endPos);

                        // A plain click-move drops any pending target, so arrival does not trigger
                        // the previously chosen object.
                        targetObj = null;
                        if (adventureScene != null) {
                            adventureScene.onPlayerMoving();
                        }
                    }
                });

            }
        }
    }

    public override void onAppLeaveFocus() {
        // Zeroing the keyboard offset on focus loss keeps keys whose release was not seen from
        // leaving the player walking.
        moveOffset = Vector2.zero;
    }

    private Vector2 orgBox2dSize = Vector2.zero;

    /// <summary>
    /// Player timers advance only when the base periodCall returns true, and that result is passed
    /// through unchanged.
    /// </summary>
    protected override bool periodCall(float interval) {
        if (base.periodCall(interval)) {

            idleElapsedTime += interval;

            if (bFlee) {
                fleeElaspedTime += interval;
                // Flee ends once elapsed time exceeds FLEE_DURATION (3 s). initWalkSpeed runs
                // after bFlee is cleared, so the extra +1 speed factor is dropped before running
                // stops.
                if (fleeElaspedTime > FLEE_DURATION) {
                    bFlee = false;
                    initWalkSpeed();
                    unRunning();
                }
            }

            if (bMoving) {
                onMoving(interval);
            }

            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Accumulates movement time. Each time it reaches MOVE_DISTANCE (0.2), it clears fog and
    /// triggers enemies in the adventure scene, then restarts from zero. With an interval of 0.1
    /// this fires on every second call.
    /// </summary>
    private void onMoving(float interval) {
        movingElapsedTime += interval;

        if (movingElapsedTime >= MOVE_DISTANCE) {
            if (adventureScene != null) {
                removeFog();
                adventureScene.triggerEnemies();
            }

            movingElapsedTime = 0F;
        }
    }

    /// <summary>
    /// Called both while walking (onMoving) and after landing a jump (afterJump). Fog is cleared
    /// around the actual center rather than the feet.
    /// </summary>
    private void removeFog() {
        if (adventureScene != null) {
            adventureScene.removeFogAt(getActualCenter());
        }
    }

    /// <summary>
    /// Recall starts only while the player is actionable. bRecalling then keeps the come-back line
    /// on screen, because hideDialogue ignores hide requests until stopRecall clears the flag.
    /// </summary>
    public override bool recall() {
        if (isActionable) {
            bRecalling = true;

            speak("S_SPEAK_COME_BACK", 3f, true, 5f);
            return true;
        } else {
            return false;
        }
    }

    public override bool stopRecall() {
        if (isActionable) {
            // The flag must be cleared before hideDialogue, otherwise the override below would
            // skip the hide.
            bRecalling = false;
            hideDialogue();
            return true;
        } else {
            return false;
        }
    }

    public override void hideDialogue() {
        if (!bRecalling) {
            base.hideDialogue();
        } else {
            log("skip hide dialog");
        }
    }

    /// <summary>
    /// Keyboard walking offset built from key presses and releases in Update. Each axis holds 0 or
    /// a signed MOVE_DISTANCE step.
    /// </summary>
    private Vector2 moveOffset = Vector2.zero;

    /// <summary>
    /// Timer that onMoving uses for fog and enemy checks. moveTo resets it, while
    /// moveToWithoutResetMovingElaspedTime preserves it.
    /// </summary>
    private float movingElapsedTime = 0.0f;
    /// <summary>
    /// Grows in periodCall and resets on accepted moves and weapon swings. tick starts idle chatter
    /// once it passes IDLE_CEHCK_DURATION.
    /// </summary>
    private float idleElapsedTime = 0.0f;
    private float fleeElaspedTime = 0.0f;

    /// <summary>
    /// Destination of the last accepted moveTo, used to drop repeat requests to nearly the same
    /// point.
    /// </summary>
    private Vector2 lastMovePos = Vector2.zero;

    /// <summary>
    /// Largest foot-to-target distance at which an arrival still acts on the target.
    /// interactWithMonster can widen it by 0.5.
    /// </summary>
    public const float MIN_TRIGGER_OBJ_DISTANCE = 1.2F;
    /// <summary>
    /// Used as a distance (keyboard step, random-move step) and also as a time threshold in
    /// onMoving and as a takeAndIdle duration.
    /// </summary>
    public const float MOVE_DISTANCE = 0.2F;

    public const float STANDARD_SPEED = 1.8F;
    public const float STANDARD_SPEED_ADVENTURE = 1.8f;

    public const int CHOP_MATERIAL_REQ_COUNT = 2;

    /// <summary>
    /// Upper bound on money lost per hit in hurt and per bribe.
    /// </summary>
    private const int MAX_DROP_MONEY = 500;

    private const float IDLE_CEHCK_DURATION = 10F;
    /// <summary>
    /// Serves as the distance under which gathering starts without walking, and as the value passed
    /// to GameManager.makeCameraFollow.
    /// </summary>
    private const float GATHERING_RESOURCE_AWAY_DISTANCE = 0.15f;

    private const float FLEE_DURATION = 3f;
    private const float GATHER_RES_INTERVAL = 0.5F;

    /// <summary>
    /// Shows the click marker at pos. The prefab instance is made once. Each call resets the scale,
    /// kills running DOTween tweens on it, then starts a shrink to 0.5 and a fade-out, so rapid
    /// clicks restart the animation cleanly.
    /// </summary>
    public void showCursor(Vector2 pos) {
        if (cursor == null) {
            GameObject cursorPrefab = Resources.Load("Prefabs/Cursor", typeof(GameObject)) as GameObject;
            if (cursorPrefab != null) {
                GameObject newObj = GameObject.Instantiate(cursorPrefab) as GameObject;
                newObj.name = "Cursor";
                newObj.SetActive(true);

                cursor = newObj;
            }
        }

        cursor.transform.localScale = new Vector2(SOUND_EFFECT_OFFSET, SOUND_EFFECT_OFFSET);
        cursor.transform.position = pos;
        cursor.transform.DOKill(false);
        cursor.transform.DOScale(0.5f, TRACE_ENEMY_DELAY);

        float duration = 0.5f;
        MyUtils.setOpacity(cursor, 1f);
        Fade.Out(cursor, duration);
    }

    public void makeCameraFollow(bool bSkipSetPosition = false) {
        GameManager.makeCameraFollow(gameObject, GATHERING_RESOURCE_AWAY_DISTANCE, bSkipSetPosition);
    }

    public void makeCameraFollow(Camera camera) {
        GameManager.makeCameraFollow(camera, gameObject, GATHERING_RESOURCE_AWAY_DISTANCE);
    }

    protected override void tick() {
        base.tick();

        // Idle chatter runs only in the shop scene with the tutorial off. idleElapsedTime is not
        // reset by speaking, so every tick keeps rolling until the player moves or swings.
        if (gameScene != null && !gameScene.bTutorialEnabled && idleElapsedTime > IDLE_CEHCK_DURATION) {
            if (isActionable && !bMoving) {
                // Skipped while a dialogue is visible, so idle lines never replace another line on
                // screen.
                if (dialogue == null || (dialogue != null && !dialogue.activeInHierarchy)) {
                    if (MyUtils.chance(15)) {
                        string customKey = "S_SPEAK_IDLE_" + MyUtils.randomIntWithin(1, 5);
                        speak(customKey, 0.5f, true, 6f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The base AI decision routines are replaced with empty coroutines, so they do not drive the
    /// player.
    /// </summary>
    protected override IEnumerator processDetectRoutine() {
        yield return null;
    }

    protected override IEnumerator _processNextActionInAdventureRoutine() {
        yield return null;
    }

    protected override IEnumerator _processNextActionInShopRoutine(float delay = 0f, bool bShouldChangeStatus = true, bool bShowLog = false) {
        yield return null;
    }

    protected override IEnumerator _processNextActionInGeneralSceneRoutine() {
        yield return null;
    }

    /// <summary>
    /// Loops until stopped, issuing a MOVE_DISTANCE random step every 0.5 s while the player is
    /// uncontrollable.
    /// </summary>
    private IEnumerator processRandomMove() {
        while (true) {
            moveRandom(MOVE_DISTANCE);
            yield return new WaitForSeconds(0.5f);
        }
    }

    private void stopProcessRandomMoveRoutine() {
        // Checking this first covers calls on a destroyed component, where Unity's overloaded null
        // comparison is true.
        if (this != null && gameObject != null) {
            if (randomMoveCoroutine != null) {
                StopCoroutine(randomMoveCoroutine);
                randomMoveCoroutine = null;
            }
        }
    }

    public override bool isActionable {
        get {
            // The player is also not actionable while its attached employee component reports
            // busy.
            return base.isActionable && !employee.isBusy();
        }
    }

    public override bool isMovable {
        get {
            // Talking to a customer as the employee, speaking, or recommending blocks movement on
            // top of the base rules.
            return base.isMovable && !employee.isSoliciting() && !bSpeaking && !bRecommending;
        }
    }

    /// <summary>
    /// Single gate for both keyboard and mouse walking. It is false while the pointer is over GUI,
    /// click moving is disabled, an object was just clicked, or the player is not actionable and
    /// movable.
    /// </summary>
    public bool isAbleToClickMoving() {
        return !MyUtils.isClickingGUI() && !bDisableClickMoving && tmpClickingObj == null && isActionable && isMovable;
    }

    /// <summary>
    /// In the shop scene below level 30, a double-click passes a chance roll of 15 and then drops a
    /// small gold amount with an annoyed line. bSpeaking blocks movement for 1 s meanwhile.
    /// </summary>
    protected override void didDoubleClick() {
        base.didDoubleClick();

        if (gameScene != null) {
            if (dataobj.level < 30) {
                if (MyUtils.chance(15)) {
                    if (isActionable) {
                        int value = dataobj.decideLittleMoney(5);
                        dropGold(value, 2f, 1f, 1f);

                        bSpeaking = true;
                        string customKey = "S_SPEAK_ANNOYED_" + MyUtils.randomIntWithin(1, 5);
                        speak(customKey, 1f, true, 2.5f);
                        delayProcess(1f, () => {
                            bSpeaking = false;
                        });
                    }
                }
            }
        }
    }

    protected override void onControl(Vector2 targetPos) {
        log("player do something........");
    }

    public void makeUncontrollable() {
        disableClickMoving();
        stopProcessRandomMoveRoutine();

        // Stopping the old routine first keeps at most one random-move coroutine running.
        randomMoveCoroutine = processRandomMove();
        StartCoroutine(randomMoveCoroutine);
    }

    /// <summary>
    /// Undoes makeUncontrollable: click moving is allowed again and random movement stops.
    /// </summary>
    public void makeControllable() {
        enableClickMoving();
        stopProcessRandomMoveRoutine();
    }

    public void disableClickMoving() {
        bDisableClickMoving = true;
    }

    public void enableClickMoving() {
        bDisableClickMoving = false;
    }

    public override void activate() {
        base.activate();
    }

    /// <summary>
    /// Transient flags are cleared so a reactivated player is not left unable to move or skipping
    /// its first click.
    /// </summary>
    public override void deactivate() {
        base.deactivate();

        bSkipMoving = false;
        bSpeaking = false;
        bRecommending = false;
    }

    public override bool checkDead(MonsterSprite killer) {
        // The global death count rises only when the base reports the player as dead.
        if (base.checkDead(killer)) {
            GameData.instance.totalDeadCount++;
            return true;
        } else {
            return false;
        }
    }

    public override void setFootPos(Vector2 pos) {
        if (this != null && transform != null) {
            // The foot position is written directly as the transform position, with z fixed at 1.
            transform.position = new Vector3(pos.x, pos.y, 1f);
        }
    }

    /// <summary>
    /// Returns the center-bottom of targetObj, using MyObject's own calculation when that component
    /// exists. With no target it returns the far-off point (-9999, -9999).
    /// </summary>
    private Vector2 getTargetObjPosition() {
        if (targetObj != null) {
            MyObject mo = targetObj.GetComponent<MyObject>();
            if (mo != null) {
                return mo.getCenterBottomPos();
            } else {
                return MyUtils.getCenterBottomPos(targetObj);
            }
        } else {
            return new Vector2(-9999f, -9999f);
        }
    }

    /// <summary>
    /// Acts on targetObj by its first matching component: resources start gathering, openables are
    /// opened, and monsters get a two-way talk. Targets farther than 1.2 are only logged.
    /// </summary>
    protected override void decideWhenArriveInAdventure() {
        base.decideWhenArriveInAdventure();

        if (targetObj != null) {
            Vector2 playerPos = getFootPos();
            Vector2 targetObjPos = getTargetObjPosition();

            float distance = MyUtils.getDistance(playerPos, targetObjPos);
            if (distance > MIN_TRIGGER_OBJ_DISTANCE) {
                logWarning("the distance is too far! it should not happen this... targetObj: " + targetObj + ", distance: " + distance);
            } else {
                ResourceObject ro = targetObj.GetComponent<ResourceObject>();
                OpenableObject oo = targetObj.GetComponent<OpenableObject>();
                MonsterSprite targetAlly = targetObj.GetComponent<MonsterSprite>();

                if (ro != null) {
                    int currSortingOrder = getSortingOrder();
                    // Keeps the player drawn at least 3 above the resource while gathering. With a
                    // resource order of 10, a player at 12 becomes 13, while a player at 15 stays
                    // at 15.
                    int tuckOffValue = ro.getSortingOrder() + 3;

                    if (tuckOffValue > currSortingOrder) {
                        setSortingOrder(tuckOffValue);
                    }
                    startGatheringRes(GATHER_RES_INTERVAL);

                } else if (oo != null) {
                    // The player turns toward the object before the take animation and the open
                    // call.
                    bool bRight = targetObjPos.x > playerPos.x;
                    changeDirection(bRight);
                    takeAndIdle(MOVE_DISTANCE);

                    if (oo != null) {
                        oo.open(true);
                    }
                    // Cleared so a later arrival does not reopen the same object.
                    targetObj = null;
                } else if (targetAlly != null) {
                    talkWith(targetAlly, Emotion.Talking);
                    // The ally answers after 1 s, and targetObj is cleared only then, so
                    // getTalkingMonster still returns the ally during the exchange.
                    delayProcess(1f, () => {
                        if (targetAlly != null) {
                            targetAlly.talkWith(this, Emotion.Happy);
                        } else {
                            log("targetAlly is null!");
                        }

                        targetObj = null;
                    });
                }
            }
        }
    }

    /// <summary>
    /// The employee component gets the first chance to act. The player handles targetObj only if
    /// the employee is not working afterwards. Monsters go to interactWithMonster, otherwise an
    /// EquipmentSprite is triggered, and the target is cleared either way.
    /// </summary>
    protected override void decideWhenArriveInShop() {
        // let employee decide first
        if (employee != null) {
            employee.decideWhenArriveInShop();
        }

        // if employee can finish the work, then player do not need to do the work.
        if (employee.isWorking()) {
            // skip judge player
        } else {
            if (targetObj != null) {
                MonsterSprite ms = targetObj.GetComponent<MonsterSprite>();
                if (ms != null) {
                    interactWithMonster(ms);
                } else {
                    EquipmentSprite eqs = targetObj.GetComponent<EquipmentSprite>();
                    if (eqs != null) {
                        eqs.onTrigger();
                    }
                }

                targetObj = null;
            }
        }
    }

    /// <summary>
    /// Picks one action for a shop monster within reach, in this order: employee, waiting for
    /// response, pissed, passing by, shopping. Reach is 1.2, widened to 1.7 when the monster waits
    /// at equipment whose data allows waiting.
    /// </summary>
    private void interactWithMonster(MonsterSprite ms) {
        if (ms != null) {
            float distance = getDistance(targetObj);

            float minDistance = MIN_TRIGGER_OBJ_DISTANCE;
            if (ms.isWaitingResponse()) {
                EquipmentSprite es = ms.getTargetEquipment();
                if (es != null && es.dataobj.isAbleToBeWaited()) {
                    minDistance += 0.5f;
                }
            }

            if (distance < minDistance) {
                face(ms);

                // Employees get a punch and shake, and after 0.21 s a blame line while their
                // employee component is woken.
                if (ms.isEmployee()) {
                    takeAndIdle(MOVE_DISTANCE);

                    playSoundEffect("attack_punch");
                    ms.shaking(3f);

                    delayProcess(0.21f, () => {
                        speak("S_SPEAK_BLAME_EMPLOYEE", 1f, true, 2.5f);
                        ms.employee.wakeUp();
                    });
                } else if (ms.isWaitingResponse()) {
                    ms.processResponse(this);
                } else if (ms.isPissed()) {
                    take();
                    speak("S_SPEAK_GET_OUT", 1f, true, 2.5f);
                    SoundManager.play("attack_punch");

                    if (ms.catchdPissed()) {
                        GameData.instance.increaseTotalCatchedPissedCustomers();
                        gameScene.updatePrizeCupDisplay();

                        ms.hideAngryIcon();
                        ms.dataobj.tmpDisplayColor = new Color32(0, 0, 0, 0);
                        ms.restoreSprites();

                        ms.forceLeaving();
                    }
                } else if (ms.isPassingBy()) {
                    if (!employee.isSoliciting() && gameScene.isSolicitable()) {
                        employee.attemptSolicit(ms);
                    }
                } else if (ms.isShopping()) {
                    bool bInsideShopArea = gameScene.isMonsterInsideShopArea(ms);
                    // Recommending needs no recommendation in progress, a customer inside the shop
                    // area, the scene's permission, and a customer not already waiting on or
                    // processing a response.
                    if (!bRecommending && bInsideShopArea && gameScene.isRecommendable() && !ms.isWaitingResponse() 
                        && !ms.isProcessingResponse()) {

                        bRecommending = true;
                        face(ms);
                        speak("S_SPEAK_RECOMMEND_ITEM", 1f, true, 2.5f);

                        ms.deactivate();
                        ms.face(this);
                        ms.hideThinkingBubble();

                        // Success uses a chance value of 40 plus the Salesman skill's effect
                        // value. A skill value of 15 gives chance(55).
                        int prob = 40;
                        PlayerSkill.Type type = PlayerSkill.Type.Salesman;
                        PlayerSkill skill = PlayerSkill.getInstance(type);
                        int addPoint = skill.getEffectValue();

                        prob += addPoint;

                        if (MyUtils.chance(prob)) {
                            // On success the customer is stored for the scene. One second after
                            // its OK line, the game pauses and the item list opens for picking,
                            // and bRecommending clears there.
                            gameScene.waitingRecommendMonster = ms;

                            // continue old transaction
                            ms.talking(() => {
                                ms.hideThinkingBubble();
                                ms.speak("S_SPEAK_OKAY", 1f, true, 1.2f);

                                delayProcess(1f, () => {
                                    gameScene.pause();
                                    gameScene.updatePauseLabel(true);
                                    gameScene.showAllItemListDlg(ItemInfoDialog.Mode.PickForRecommend);

                                    bRecommending = false;
                                });
                            }, false);
                        } else {
                            // start new transaction
                            ms.talking(() => {
                                ms.hideThinkingBubble();
                                string customKey = "S_SPEAK_COMPLAIN_" + MyUtils.randomIntWithin(1, 3);
                                ms.speak(customKey, 1f, true, 1.2f);

                                ms.activateAfter(1f);
                                bRecommending = false;
                            }, true);
                        }
                    }
                }
            } else {
                log("distance is too far! " + targetObj + ", distance: " + distance);
            }
        } else {
            logWarning("target monster is null!");
        }
    }

    /// <summary>
    /// Only in the mirror scene: opens an openable target within 1.2 after facing it. Unlike the
    /// adventure path, targetObj is not cleared here.
    /// </summary>
    protected override void decideWhenArriveInGeneralScene() {
        if (MirrorScene.instance != null) {
            if (targetObj != null) {
                Vector2 playerPos = getFootPos();
                Vector2 targetObjPos = getTargetObjPosition();

                float distance = MyUtils.getDistance(playerPos, targetObjPos);
                if (distance > MIN_TRIGGER_OBJ_DISTANCE) {
                    logWarning("the distance is too far! it should not happen this... targetObj: " + targetObj + ", distance: " + distance);
                } else {
                    OpenableObject oo = targetObj.GetComponent<OpenableObject>();
                    if (oo != null) {
                        bool bRight = targetObjPos.x > playerPos.x;
                        changeDirection(bRight);
                        takeAndIdle(MOVE_DISTANCE);

                        if (oo != null) {
                            oo.open(true);
                        }
                    }
                }
            } else {
                log("there is no target object!");
            }
        }
    }

    /// <summary>
    /// Returns the current target as a monster, or null when there is no target or it has no
    /// MonsterSprite.
    /// </summary>
    public MonsterSprite getTalkingMonster() {
        if (targetObj != null) {
            MonsterSprite ms = targetObj.GetComponent<MonsterSprite>();
            return ms;
        }

        return null;
    }

    public void skipMoving() {
        bSkipMoving = true;
        // The flag clears itself after SOUND_EFFECT_OFFSET seconds, so a skip that no click
        // consumes does not swallow a later click.
        delayProcess(SOUND_EFFECT_OFFSET, () => {
            bSkipMoving = false;
        });
    }

    public void clearTargetObj() {
        targetObj = null;
    }

    /// <summary>
    /// Each call restarts the clear timer, so tmpClickingObj lasts SOUND_EFFECT_OFFSET seconds
    /// after the most recent call.
    /// </summary>
    public void setClickingObj(GameObject aObj) {
        tmpClickingObj = aObj;

        if (clearClickingObjectCoroutine != null) {
            StopCoroutine(clearClickingObjectCoroutine);
        }
        clearClickingObjectCoroutine = StartCoroutine(clearClickingObject());
    }

    private IEnumerator clearClickingObject() {
        yield return new WaitForSeconds(SOUND_EFFECT_OFFSET);
        tmpClickingObj = null;
    }

    public bool hasClickingObj() {
        return tmpClickingObj != null;
    }

    public override bool moveToTalk(MonsterSprite ms, Vector2 targetPos) {
        // The monster becomes the target only if the base move succeeds. Failures are logged
        // unless the target is a player.
        if (base.moveToTalk(ms, targetPos)) {
            targetObj = ms.gameObject;

            setClickingObj(ms.gameObject);
            return true;
        } else {
            if (!ms.isPlayer()) {
                logWarning("player cannot move to talk with " + ms.displayName);
            }
            return false;
        }
    }

    public override Vector2 moveToEquipment(EquipmentSprite eqs, bool bOperate = false) {
        if (eqs != null) {
            // The base call always receives true for bOperate. The equipment is recorded as the
            // target for decideWhenArriveInShop, and a null argument returns the (-9999, -9999)
            // point.
            Vector2 movePos = base.moveToEquipment(eqs, true);
            targetObj = eqs.gameObject;

            setClickingObj(eqs.gameObject);
            return movePos;
        } else {
            logWarning("eqs is null!");
            return new Vector2(-9999f, -9999f);
        }
    }

    /// <summary>
    /// Entry point for acting on a clicked object. It records the object as the target and blocks
    /// the click-move, then walks to a position chosen by the first matching component: resource,
    /// openable, monster, item maker, equipment. Non-ally monsters are recorded but not approached.
    /// </summary>
    public void moveToTargetObject(GameObject obj) {
        if (!isActionable || !isMovable) {
            return;
        }

        targetObj = obj;
        setClickingObj(obj);

        Vector2 playerPos = getFootPos();
        if (targetObj != null) {
            ResourceObject ro = targetObj.GetComponent<ResourceObject>();
            OpenableObject oo = targetObj.GetComponent<OpenableObject>();
            MonsterSprite ms = targetObj.GetComponent<MonsterSprite>();

            ItemMakerSprite ims = targetObj.GetComponent<ItemMakerSprite>();
            EquipmentSprite eqs = targetObj.GetComponent<EquipmentSprite>();

            if (ro != null) {
                Vector2 targetObjPos = ro.getCenterBottomPos();
                bool bRight = playerPos.x < targetObjPos.x;

                Vector2 desPos = ro.getGatherPos(bRight);
                float distance = MyUtils.getDistance(playerPos, desPos);
                // A resource already within 0.15 of its gather spot on the player's side starts
                // gathering at once, unless it is huge. Otherwise the player walks there and
                // gathering starts on arrival.
                if (distance < GATHERING_RESOURCE_AWAY_DISTANCE) {
                    if (!ro.bHuge) {
                        startGatheringRes(GATHER_RES_INTERVAL);
                    }
                } else {
                    moveTo(desPos, null, null, true);
                }
            } else if (oo != null) {
                Vector2 targetObjPos = oo.getCenterBottomPos();
                bool bRight = playerPos.x < targetObjPos.x;

                Vector2 desPos = oo.getOpenPos(bRight);
                moveTo(desPos, null, null, true);
            } else if (ms != null) {
                if (ms.bAlly) {
                    moveToTalk(ms);
                }
            } else if (ims != null) {
                moveToItemMaker(ims);
            } else if (eqs != null) {
                moveToEquipment(eqs);
            } else {
                logWarning("cannot find any suitable type to process!");
            }

        } else {
            logWarning("target object is null!");
        }
    }

    public bool moveToWithoutResetMovingElaspedTime(Vector2 endPos) {
        // moveTo will reset movingElapsedTime, because this is something for original design.
        // This method will bypass the reset action.

        float orgMovingElapsedTime = movingElapsedTime;
        bool bResult = moveTo(endPos, null, null, true);
        movingElapsedTime = orgMovingElapsedTime;

        return bResult;
    }

    /// <summary>
    /// Drops requests closer than MOVE_DISTANCE/4 (0.05) to the last accepted destination. Clicking
    /// (1.00, 2.00) and then (1.03, 2.02) is about 0.036 apart, so the second click is ignored. An
    /// accepted move resets the idle and movement timers and ends gathering.
    /// </summary>
    public override bool moveTo(Vector2 endPos, TmpArriveDelegate callback = null, TmpCantMoveDelegate callback2 = null, bool bCheckSameMovePosition = true) {
        float distance = MyUtils.getDistance(endPos, lastMovePos);

        if (distance > MOVE_DISTANCE/4) {
            if (base.moveTo(endPos, callback, callback2, bCheckSameMovePosition)) {
                lastMovePos = endPos;

                idleElapsedTime = 0f;
                movingElapsedTime = 0f;
                if (bGatheringRes) {
                    bGatheringRes = false;
                }

                return true;
            }
        } else {
            // skip the same placed movement.
        }

        return false;
    }

    protected override void onWaveWeapon(WeaponSprite ws, bool bSimulate) {
        base.onWaveWeapon(ws, bSimulate);

        // A swing counts as activity, so idle chatter is postponed.
        idleElapsedTime = 0f;

        // Each weapon swing while gathering in the adventure scene produces material.
        if (adventureScene != null && bGatheringRes) {
            generateMatieral();

            if (targetObj != null) {
                ResourceObject ro = targetObj.GetComponent<ResourceObject>();
                if (ro != null && ro.bHuge) {
                    float clickingPower = adventureScene.getClickingPower();
                    if (clickingPower > 70f && !bPowerUped) {
                        bPowerUped = true;
                        playTransferEffect();
                        SoundManager.play("power_up3");
                    }

                    float clickingPowerFactor = adventureScene.getClickingPowerFactor();
                    // For huge resources the swing period follows the scene's clicking power. A
                    // factor of 2 gives 0.25 s per swing instead of 0.5, and the animation is
                    // restarted to apply it.
                    float interval = GATHER_RES_INTERVAL / clickingPowerFactor;

                    stopHoldingWeaponAnim();
                    playHoldingWeaponAnim(interval); 
                }
            }
        }
    }

    protected override void onMove() {
        base.onMove();
    }

    /// <summary>
    /// Shakes a tree or spouts a rock, then asks the resource for one unit. A chance roll with the
    /// Woodcutter or Miner effect value can raise that to two. Gathering stops when
    /// generateMaterial returns false.
    /// </summary>
    private void generateMatieral() {
        if (targetObj != null) {
            ResourceObject ro = targetObj.GetComponent<ResourceObject>();

            if (ro != null) {
                if (ro.type == ResourceObject.Type.Tree) {
                    Tree tree = (Tree)(ro);
                    tree.shake();
                } else if (ro.type == ResourceObject.Type.Rock) {
                    Rock rock = (Rock)(ro);
                    rock.spout();
                }

                int generateCount = 1;

                PlayerSkill.Type skillType = PlayerSkill.Type.Unknown;
                if (ro.type == ResourceObject.Type.Tree) {
                    skillType = PlayerSkill.Type.Woodcutter;
                } else if (ro.type == ResourceObject.Type.Rock) {
                    skillType = PlayerSkill.Type.Miner;
                }

                if (skillType != PlayerSkill.Type.Unknown) {
                    PlayerSkill skill = PlayerSkill.getInstance(skillType);
                    int effectValue = skill.getEffectValue();

                    if (MyUtils.chance(effectValue)) {
                        generateCount++;
                    }
                }

                if (!ro.generateMaterial(generateCount)) {
                    stopGatheringResource();
                }
            }
        }
    }

    /// <summary>
    /// Also reached from hurt and from generateMatieral when the resource runs dry. The tool is
    /// hidden only if one is held, but the player returns to idle in every case.
    /// </summary>
    public void stopGatheringResource() {
        bGatheringRes = false;
        if (holdingItem != null) {
            stopHoldingWeaponAnim();
            hideHoldingItem();
        }

        idle();
    }

    /// <summary>
    /// If gathering is already under way, a call yields material immediately, so a repeated
    /// in-range click from moveToTargetObject counts as a swing. A tool is created only when
    /// nothing is held: an axe for trees, a pickaxe for rocks.
    /// </summary>
    public void startGatheringRes(float interval = GATHER_RES_INTERVAL) {
        if (targetObj == null) {
            logWarning("there is no target object!");
            return;
        }

        face(targetObj);

        if (bGatheringRes) {
            generateMatieral();
        }

        ResourceObject ro = targetObj.GetComponent<ResourceObject>();

        if (ro != null && ro.amount > 0) {
            if (holdingItem == null) {
                ResourceObject.Type roType = ro.type;
                BossItem.Type toolType = BossItem.Type.Unknown;

                if (roType == ResourceObject.Type.Tree) {
                    toolType = BossItem.Type.Axe;
                } else if (roType == ResourceObject.Type.Rock) {
                    toolType = BossItem.Type.Pickaxe;
                }

                if (toolType != BossItem.Type.Unknown) {
                    take();

                    createHoldingTool(toolType);
                    playHoldingWeaponAnim(interval);
                }
            }

            bGatheringRes = true;
        } else {
            logWarning("there is not resource!");
            idle();
        }
    }

    public void flee() {
        // The flag is set before initWalkSpeed so the extra flee speed factor applies. periodCall
        // ends the state after 3 s.
        bFlee = true;
        fleeElaspedTime = 0f;

        initWalkSpeed();
        playSpeedUpEffect();

        running();

        affectEffect(Effect.Type.Invisible, 4);
    }

    /// <summary>
    /// The base speed is 1.8. In the adventure scene it is multiplied by the data's move speed
    /// factor, plus 1 while fleeing. A factor of 1.2 gives 2.16, or 3.96 while fleeing, before
    /// setWalkSpeed adds its bonuses.
    /// </summary>
    public override void initWalkSpeed() {
        if (isValid) {
            float speed = STANDARD_SPEED;
            if (adventureScene != null) {
                float playerMoveSpeedFactor = dataobj.getActualMoveSpeedFactor();

                if (bFlee) {
                    playerMoveSpeedFactor += 1f;
                }

                speed = STANDARD_SPEED * playerMoveSpeedFactor;
            }
            setWalkSpeed(speed);
        }
    }

    /// <summary>
    /// One plus the Picker skill's effect factor. A factor of 0.2 gives 1.2.
    /// </summary>
    public float getPickRadius() {
        float pickRadius = 1f;

        PlayerSkill.Type type = PlayerSkill.Type.Picker;
        PlayerSkill skill = PlayerSkill.getInstance(type);
        float effectFactor = skill.getEffectFactor();

        pickRadius = 1f + effectFactor;

        return pickRadius;
    }

    /// <summary>
    /// Scales the size saved in Awake, with height growing three times as fast as width. A factor
    /// of 0.2 turns a 1 x 1 box into 1.2 x 1.6.
    /// </summary>
    public void initPickRadius() {
        PlayerSkill.Type type = PlayerSkill.Type.Picker;
        PlayerSkill skill = PlayerSkill.getInstance(type);
        float effectFactor = skill.getEffectFactor();

        Vector2 newBox2dSize = orgBox2dSize;
        newBox2dSize.x *= (1f + effectFactor);
        newBox2dSize.y *= (1f + effectFactor*3f);

        BoxCollider2D box2d = GetComponent<BoxCollider2D>();
        if (box2d != null) {
            box2d.size = newBox2dSize;
        }
    }

    /// <summary>
    /// Adds the Adventurer skill's factor and, when a SpeedAura effect is present, workingPoints /
    /// 100. For example, 2.16 + 0.1 + 50 / 100 gives 2.76.
    /// </summary>
    public override void setWalkSpeed(float speed) {
        PlayerSkill.Type type = PlayerSkill.Type.Adventurer;
        PlayerSkill skill = PlayerSkill.getInstance(type);
        float effectFactor = skill.getEffectFactor();
        float newSpeed = speed + effectFactor;

        float addSpeed = 0;
        if (dataobj != null && dataobj.hasEffect(Effect.Type.SpeedAura)) {
            Effect effect = dataobj.getEffect(Effect.Type.SpeedAura);
            addSpeed = effect.workingPoints / 100f;
            newSpeed += addSpeed;
        }

        base.setWalkSpeed(newSpeed);
    }

    /// <summary>
    /// Stops and idles in every scene. The growl and error sound happen only in the shop scene.
    /// </summary>
    protected override void onCantMove() {
        stop();
        idle();

        if (gameScene != null) {
            gameScene.growl("S_GROWL_CANT_MOVE");
            SoundManager.playError();
        }
    }

    /// <summary>
    /// After 0.03 s, plays the level-up animation and spawns the anim_comprehend text above the
    /// head at two sorting orders over the player. The level-up callback finds that text by name
    /// under effectPanel and destroys it.
    /// </summary>
    public void comprehend() {
        delayProcess(0.03f, () => {
            playLevelUpAnim(() => {
                Transform anim = effectPanel.transform.Find("anim_comprehend");
                if (anim != null) {
                    Destroy(anim.gameObject);
                }
            });

            // text display
            SoundManager.play("comprehend_item");
            GameObject prefab = Resources.Load("Prefabs/anim_comprehend", typeof(GameObject)) as GameObject;
            if (prefab != null) {
                GameObject newObj = GameObject.Instantiate(prefab) as GameObject;
                newObj.name = "anim_comprehend";
                newObj.transform.SetParent(effectPanel.transform);
                newObj.transform.position = getHigherHeadPos();

                MyUtils.setSortingOrder(newObj, getSortingOrder() + 2);
            }

            if (gameScene != null) {
                gameScene.growl("S_GROWL_COMPREHEND_ITEM");
            }
        });
    }

    /// <summary>
    /// Has effect only in the adventure scene. Each hit also drops a random amount between 1% and
    /// 3% of current money, capped at 500. Money of 20000 gives bounds 200 and 600, and any result
    /// above 500 becomes 500. Money below 34 gives bounds 0 and 0, so nothing drops.
    /// </summary>
    public override void hurt(int physicalDmg, int magicalDmg, MonsterSprite attacker, bool bCritical = false, bool bReflection = false) {
        if (adventureScene == null) {
            return;
        }

        base.hurt(physicalDmg, magicalDmg, attacker, bCritical, bReflection);

        int money = GameData.instance.playerData.money;
        int dropMinMoney = (int)(money * 0.01f);
        int dropMaxMoney = (int)(money * 0.03f);
        int dropValue = MyUtils.randomIntWithin(dropMinMoney, dropMaxMoney);

        if (dropValue > MAX_DROP_MONEY) {
            dropValue = MAX_DROP_MONEY;
        }

        if (dropValue > 0) {
            GameData.instance.decreaseMoney(dropValue, false);
            adventureScene.showPlayerInfo(true);

            float jumpPower = 1.5f;
            float offsetXRange = SOUND_EFFECT_OFFSET;
            float offsetYRange = SOUND_EFFECT_OFFSET;
            Gold gold = dropGold(dropValue, jumpPower, offsetXRange, offsetYRange);
            if (gold != null) {
                // The dropped gold starts half transparent with its trigger flag off. Three
                // seconds later the flag turns on and the gold becomes opaque.
                gold.bAutoSetTriggerFlag = false;

                MyUtils.setOpacity(gold.gameObject, 0.5f);
                delayProcess(3f, () => {
                    gold.setTriggerFlag(true);
                    MyUtils.setOpacity(gold.gameObject, 1f);
                });
            }
        }

        // Taking damage interrupts gathering.
        stopGatheringResource();

        if (adventureScene != null) {
            // The blood mask is shown for PERIOD_CALL_INTERVAL and then hidden.
            adventureScene.bloodyMask.SetActive(true);
            MyUtils.delayProcess(PERIOD_CALL_INTERVAL, () => {
                adventureScene.bloodyMask.SetActive(false);
            });
        }
    }

    /// <summary>
    /// Takes 2% of money, capped at 500, and spawns it as bribe-sprite gold that jumps in the
    /// facing direction with trigger type Human. Money of 10000 gives 200. Returns null outside the
    /// adventure scene or when money is below 50, where the amount rounds down to 0.
    /// </summary>
    public Gold bribe() {
        if (adventureScene == null) {
            return null;
        }

        int money = GameData.instance.playerData.money;
        int bribeValue = (int)(money * 0.02f);
        if (bribeValue > MAX_DROP_MONEY) {
            bribeValue = MAX_DROP_MONEY;
        }

        if (bribeValue > 0) {
            GameData.instance.decreaseMoney(bribeValue, false);
            adventureScene.showPlayerInfo(true);

            Gold gold = Gold.getInstance(bribeValue);
            if (gold != null) {
                gold.setTriggerFlag(false);
                gold.adventureScene = adventureScene;
                gold.generalScene = adventureScene;

                gold.transform.SetParent(adventureScene.getObjectLayer());
                gold.transform.localScale = new Vector2(0.5f, 0.5f);

                Sprite sprite = MyUtils.getSpriteFromSheet("bribe");
                MyUtils.changeSprite(gold, sprite);

                Vector2 desPos = getFootPos();
                Vector2 boundarySize = MyUtils.getBoundarySize(gold);
                desPos.y += (boundarySize.y / 2);

                gold.transform.position = desPos;
                gold.initSortingOrder();

                int sortingOrder = getSortingOrder();
                MyUtils.setSortingOrder(gold, sortingOrder + 10);

                Const.Direction direction = bFaceRight ? Const.Direction.Right : Const.Direction.Left;
                gold.jumpByDirection(direction, 0.5f);

                gold.triggerType = TriggerableObject.TriggerType.Human;
                SoundManager.playJump();

                return gold;
            }
        }
        return null;
    }

    protected override Gold dropGold(int value, float jumpPower = 1.0f, float offsetXRange = 0.3f, float offsetYRange = 0.3f, bool bPlaySoundEffect = true) {
        Gold gold = base.dropGold(value, jumpPower, offsetXRange, offsetYRange, bPlaySoundEffect);
        if (gold != null) {
            // Gold dropped by the player is tagged through bFromPlayer.
            gold.bFromPlayer = true;

            return gold;
        }

        return null;
    }

    /// <summary>
    /// In the shop scene, totals salary times paySalaryCount per employee guid and resets each
    /// count to 0. It then deducts every amount at once and plays the payouts one after another.
    /// </summary>
    public void paySalary() {
        if (gameScene == null) {
            return;
        }

        Dictionary<string, int> dict = new Dictionary<string, int>();

        List<Employee> allEmployees = GameData.instance.getEmployees();
        foreach (Employee employee in allEmployees) {
            int cutCount = employee.paySalaryCount;
            employee.paySalaryCount = 0;

            // Salary 30 with a count of 3 gives 90. A count of 0 adds nothing, and an empty total
            // skips the whole payout.
            int realSalary = employee.salary * cutCount;

            if (realSalary > 0) {
                string key = employee.guid;
                // Employees sharing a guid have their amounts merged into one entry.
                if (!dict.ContainsKey(key)) {
                    dict.Add(key, realSalary);
                } else {
                    dict[key] += realSalary;
                }
            }
        }

        if (dict.Count > 0) {
            float delay = 1f;
            bSpeaking = true;

            stop();
            take();
            speak("S_SPEAK_PAY_SALARY", 1f, true, 2.5f);
            foreach (KeyValuePair<string, int> kvp in dict) {
                string employeeGuid = kvp.Key;
                int money = kvp.Value;

                // Money and the ability attempt happen immediately. Only the sound, the flying
                // amount and the employee's pickup are delayed, starting at 1 s and spaced
                // SOUND_EFFECT_OFFSET apart.
                GameData.instance.decreaseMoney(money, true);

                Employee data = GameData.instance.getEmployeeById(employeeGuid);
                if (data != null) {
                    data.attemptIncreaseAbility();
                }

                delayProcess(delay, () => {
                    SoundManager.play("cash_register");

                    Vector2 headPos = getHeadPos();                    
                    gameScene.showFlyingLostMoney(money, headPos);

                    EmployeeSprite es = gameScene.findEmployeeSpriteByData(data);
                    if (es != null) {
                        es.onPickSalary(money);
                    }
                });

                delay += SOUND_EFFECT_OFFSET;
            }

            gameScene.showPlayerInfo(true);

            // bSpeaking is released after the last scheduled payout, so the player cannot move
            // during the sequence.
            delayProcess(delay, () => {
                bSpeaking = false;
            });
        }
    }

    /// <summary>
    /// Spawns the payment as bribe-sprite gold of trigger type Employee, tagged with the employee
    /// guid. It jumps randomly, shows the flying lost-money amount, and the method returns null
    /// when the payment is not positive or there is no shop scene.
    /// </summary>
    private Gold createSalaryObject(int payment, string employeeGuid) {
        if (payment > 0 && gameScene != null) {
            Gold gold = Gold.getInstance(payment);
            if (gold != null) {
                gold.setTriggerFlag(false);
                gold.gameScene = gameScene;
                gold.generalScene = gameScene;

                gold.transform.SetParent(gameScene.getObjectLayer());
                gold.transform.localScale = new Vector2(0.5f, 0.5f);

                Sprite sprite = MyUtils.getSpriteFromSheet("bribe");
                MyUtils.changeSprite(gold, sprite);

                Vector2 desPos = getFootPos();
                Vector2 boundarySize = MyUtils.getBoundarySize(gold);
                desPos.y += (boundarySize.y / 2);

                gold.transform.position = desPos;
                gold.initSortingOrder();

                gold.triggerType = TriggerableObject.TriggerType.Employee;
                gold.targetMonsterGuid = employeeGuid;

                int sortingOrder = getSortingOrder();
                MyUtils.setSortingOrder(gold, sortingOrder + 10);

                gold.jumpRandomly(new Vector2(0 ,0), 3f);
                SoundManager.playJump();

                gameScene.showFlyingLostMoney(gold.value, desPos);

                return gold;
            }
        }

        return null;
    }

    public static string getSkillName(Skill skill) {
        return MyUtils.getString("S_PLAYER_SKILL_1");
    }

    public override int increaseExp(int val, bool bSaveNonUsedExp = false) {
        int res = base.increaseExp(val, bSaveNonUsedExp);

        // Refreshes the player info panel of whichever scene is active after the base adds
        // experience.
        if (adventureScene != null) {
            adventureScene.showPlayerInfo(true);
        } else if (gameScene != null) {
            gameScene.showPlayerInfo(true);
        }

        return res;
    }

    public override void levelUp() {
        // Each level grants skill points, refreshes the shop toolbar, and reports level, money,
        // gems, and customer and employee counts to analytics.
        base.levelUp();
        GameData.instance.increaseSkillPoints();

        if (gameScene != null) {
            gameScene.updateToolbar();
        }

        List<Monster> monsters = GameData.instance.getCustomers();
        List<Employee> employees = GameData.instance.getEmployees();
        int gem = GameData.instance.getGem();
        AnalyticsManager.OnLevelUp(dataobj.level, dataobj.money, gem, monsters.Count, employees.Count);
    }

    public bool isAbleToEnchant() {
        // Compares the player level with the reqLevel of a level-1 Enchanter equipment.
        Equipment mould = Equipment.getInstance(Equipment.Type.Enchanter, 1);
        return (dataobj.level >= mould.reqLevel);
    }

    /// <summary>
    /// Throws a stone at the detected enemy, and the bullet callback resolves the hit. Against a
    /// non-boss, randomInt(100) below 5 leads to a chance(50) roll between a 1-point stun and a
    /// 3-point taunt that makes the player its target.
    /// </summary>
    public void throwStone() {
        MonsterSprite ms = detectEnemy();
        if (ms != null) {
            Vector2 startPos = getHandPos();
            Vector2 endPos = ms.getHitPos();

            Bullet bullet = Bullet.getInstance(Bullet.Type.Stone, startPos, endPos, gameObject, ms, (Bullet aBullet) => {
                if (isValid) {
                    SoundManager.play("throw_stone");

                    MonsterSprite enemy = aBullet.target;
                    if (enemy != null && enemy.isAlive(false) && attemptHit(enemy)) {
                        enemy.hurt(1, 0, this);

                        SoundManager.play("attack_punch");

                        if (!enemy.dataobj.isBoss(true)) {
                            int rand = MyUtils.randomInt(100);
                            if (rand < 5) {
                                if (MyUtils.chance(50)) {
                                    enemy.affectEffect(Effect.Type.Stunned, 1);
                                } else {
                                    ms.affectEffect(Effect.Type.Taunt, 3);
                                    ms.targetEnemy = this;
                                }
                            }
                        }
                    }
                }
            });

            takeAndIdle(PERIOD_CALL_INTERVAL);
        }
    }

    /// <summary>
    /// Holds a hammer for IDLE_CEHCK_DURATION seconds in 0.5 s steps, then destroys it and resets
    /// elapsedOperatingTime for the next run.
    /// </summary>
    private IEnumerator testing_startOperating() {
        take();

        float interval = 0.5f;
        if (holdingItem == null) {
            createHoldingTool(BossItem.Type.Hammer);
            playHoldingWeaponAnim(interval);
        }

        while (elapsedOperatingTime < IDLE_CEHCK_DURATION) {
            yield return new WaitForSeconds(interval);
            elapsedOperatingTime += interval;
        }

        if (holdingItem != null) {
            Destroy(holdingItem);
            holdingItem = null;
        }

        elapsedOperatingTime = 0;

        yield return null;
    }

    protected override void afterJump() {
        base.afterJump();
        // Landing from a jump clears fog, just as walking does in onMoving.
        removeFog();
    }

    public Trap createTrap() {
        // Places a trap at the feet, oriented by the player's facing direction.
        Trap trap = Trap.getInstance(getFootPos(), bFaceRight);
        return trap;
    }

    public override void setSortingOrder(int z) {
        base.setSortingOrder(z);
    }

    protected override void testing() {
        base.testing();
    }
}
