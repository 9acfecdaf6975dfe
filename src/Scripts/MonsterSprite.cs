/*
 * Runs one character sprite for several scene types, driven by its Monster data object and the
 * scene set through setScene. Awake wires the optional PolyNavAgent's navigation events and body
 * animation-event callbacks that bob the head, stuff panel and tshirt. Start trims the child
 * objects that the role and scene do not use, and init binds the data and prepares the display.
 * Two repeating coroutines then do the work: a 0.1 s period call handles cooldowns, the fading of
 * the waiting dialog, timed special enemy actions and enemy detection, and a 1 s tick handles
 * regeneration, poison, effect expiry, summon lifetime, auras and idle thinking. A separate loop
 * removes the corpse some seconds after death in an adventure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public partial class MonsterSprite : MyObject
{
    /// <summary>
    /// Step of processPeriodCall in seconds. It is also the delay used for re-processing actions
    /// and for the corpse loop. The modulo pacing in periodCall depends on it: with 0.1 s, "% 2"
    /// means every 0.2 s and "% 6" every 0.6 s.
    /// </summary>
    public const float PERIOD_CALL_INTERVAL = 0.1f;

    public const float STANDARD_SPEED = 1f;
    public const float STANDARD_SPEED_ADVENTURE = 1.5f;

    public const bool ENABLE_DRAGGING_ARROW = true;
    public const bool SHOW_CHECK_POINT = false;

    public const float DEFAULT_SCALE = 1f;

    public const int SORTING_ORDER_OFFSET = 1;
    public const int SORTING_ORDER_OFFSET_DEAD = -300;

    public const float PROCESS_ACTION_DELAY = 2f;
    public const float PROCESS_ACTION_IN_SHOP_DELAY = 0.7f;

    public const float WALK_DELAY = 1.0f;
    public const float DRINK_DELAY = 1.0f;
    public const float CAST_MAGIC_DELAY = 1.5f;
    public const float TRACE_ENEMY_DELAY = 0.4f;
    /// <summary>
    /// Period of the tick coroutine. The counters in tick are in these units, so "tickCount % 5"
    /// gives one extra MP every 5 s and "% 45" a shield recharge every 45 s.
    /// </summary>
    public const float ATTACK_INTERVAL = 1.0f;

    /// <summary>
    /// Full waiting time that periodCall divides the remaining time by, to work out how far the
    /// waiting dialog has faded.
    /// </summary>
    public const float WAIT_RESPONSE_TIME = 20f;
    public const float THINKING_WAIT_TIME = 4;

    public const int RETRY_MOVE_TO_COUNT = 12;

    public const float RUSH_FACTOR = 2;

    public const float DETECT_ENEMY_RANGE = 6f;
    public const float DETECT_NEARBY_RANGE = 0.5f;
    public const float POISON_NEARBY_RANGE = 1.0f;
    public const float FROZEN_NEARBY_RANGE = 2.0f;
    public const float CAST_POSITIVE_MAGIC_DETECT_RANGE = 3.0f;
    public const float CAST_DESTRUCTIVE_MAGIC_DETECT_RANGE = 4.0f;
    public const float CAST_DESTRUCTIVE_MAGIC_DETECT_ENEMY_COUNT = 3;

    public const float SOUND_EFFECT_OFFSET = 0.3f;
    public const float THINK_DURATION = 2.5f;

    public const float MAX_TALKING_DISTANCE = 1.2f;
    public const float MAX_MOVE_DISTANCE = 1f;

    public const float CHARGE_DISTANCE = 7f;

    public const float SPEAKING_DEFAULT_DURATION = 2.5f;
    public const float TAKE_ANIMATION_DURATION = 2.0f;

    private const float CHARACTER_OFFSET_Y = 1.0f;

    private const float ATTACK_RANGE_FACTOR = 0.6f;
    private const float EXP_SHARE_FACTOR = 0.3f;
    private const float NONUSED_EXP_SHARE_FACTOR = 0.5f;

    public const float EQUIPMENT_AWAY_DISANCE = 0.5f;

    /// <summary>
    /// Seconds a dead body stays before processAutoDestroyRoutine removes it. Time is counted only
    /// while the adventure scene is not paused.
    /// </summary>
    public const float AUTO_DESTROY_CORPSE_DURATION = 7.0f;

    private const float DEFAULT_WALK_INTERVAL = 0.2f;

    private const int BRIBE_CHANCE = 70;
    private const int PROCESS_SPECIAL_ACTION_CHANCE = 4;

    private const int DESTRUCTIVE_MAGIC_CD_KEY = 2005;
    private const int POSITIVE_MAGIC_CD_KEY = 2006;
    private const int SUMMON_MAGIC_CD_KEY = 2007;

    [HideInInspector]
    public Vector2 pivotPos = new Vector2(-9999f, -9999f);

    protected Vector2 destinationPos = Vector2.zero;
    protected float opacity = 1f;
    protected Vector2 followOffset = Vector2.zero;

    /// <summary>
    /// Resting local position of the tshirt. The body's animation callback adds a 1/32 unit
    /// downward step on top of it.
    /// </summary>
    private Vector2 TSHIRT_OFFSET = new Vector2(-0.0155f, -0.609f);

    protected Vector2 mouseDownPos = Vector2.zero;
    protected Vector2 orgMovePos = Vector2.zero;
    protected Vector2 chargePos = Vector2.zero;

    /// <summary>
    /// Starting color of the waiting dialog. periodCall fades its green and blue channels toward 64
    /// as the waiting time runs out.
    /// </summary>
    private Color32 CHECKOUT_DIALOG_COLOR = new Color32(255, 230, 107, 255);

    protected float walkInterval = DEFAULT_WALK_INTERVAL;
    protected int cantMoveRetry = 0;

    public GetMonstersDelagte getMonstersCB = null;
    public GetMonstersDelagte getEnemiesCB = null;

    public OnJoinDelegate onJoinCB = null;
    public OnHurtDelegate onHurtCB = null;
    public OnDeadDelegate onDeadCB = null;
    public OnTransformDelegate onTransformCB = null;
    public OnRemoveDelegate onRemoveCB = null;
    public OnArriveDelegate onArriveCB = null;
    public TmpArriveDelegate tmpArriveCB = null;
    public TmpCantMoveDelegate tmpCantMoveCB = null;
    public ProcessNextActionDelegate processNextActionCB = null;

    [HideInInspector]
    public MyScene myScene;
    protected GameScene gameScene;
    protected AdventureScene adventureScene;
    protected ArenaScene arenaScene;

    public Canvas canvas;

    [HideInInspector]
    public GameObject dialogue;
    public GameObject signIcon;
    public GameObject favoriteIcon;
    public GameObject specialIconsPanel;
    public GameObject effectPanel;
    public GameObject stuffPanel;
    public GameObject healthBar;

    [HideInInspector]
    public GameObject thinkingBubble;

    [HideInInspector]
    public GameObject magicalShield;

    public GameObject characterPanel;
    public GameObject body;
    public GameObject head;
    public GameObject tshirt;
    public GameObject tshirtLogo;
    public GameObject custobj;
    public GameObject shadow;

    [HideInInspector]
    public GameObject deadFace;
    [HideInInspector]
    public GameObject deadShadow;
    [HideInInspector]
    public GameObject runningAnim;
    [HideInInspector]
    public GameObject moneyEyes;

    [HideInInspector]
    public MonsterSprite boss = null;
    [HideInInspector]
    public MonsterSprite summoner = null;

    [HideInInspector]
    public Monster dataobj;

    [HideInInspector]
    public int summonedRemainTime = 0;
    [HideInInspector]
    public string attackSoundName = null;
    [HideInInspector]
    public MonsterSprite targetEnemy = null;
    [HideInInspector]
    public Dictionary<MonsterSprite, int> hurtDic = null;
    [HideInInspector]
    public float deadElaspedTime;
    [HideInInspector]
    public int followIndex;
    [HideInInspector]
    public bool bSkipStory = false;
    [HideInInspector]
    public float elapsedWhirlingTime = 0f;
    [HideInInspector]
    public bool bTriggeredNature = false;
    [HideInInspector]
    public EmployeeSprite employee;

    [HideInInspector]
    public bool bNPC;
    [HideInInspector]
    public bool bActive = false;
    [HideInInspector]
    public bool bEnemy = false;
    [HideInInspector]
    public bool bAlly = false;
    [HideInInspector]
    public bool bSummoned = false;
    [HideInInspector]
    public bool bFake = false;
    [HideInInspector]
    public bool bTransform = false;
    [HideInInspector]
    public bool bInvincible = false;

    [HideInInspector]
    protected bool bFaceRight = false;
    [HideInInspector]
    public bool bMoving;
    [HideInInspector]
    public bool bAttacking;
    [HideInInspector]
    public bool bOnlyForDisplay = false;
    public bool bShouldThink;
    protected bool bThinking = false;
    protected bool bSurprised = false;
    protected bool bWaitingResponse = false;
    protected bool bProcessingResponse = false;
    protected bool bControlling = false;
    protected bool bRecalling = false;
    protected bool bReProcessAction = false;
    protected bool bThinkingSerially = false;
    protected bool bOperating;
    protected bool bWillRemove = false;
    protected bool bFlashed = false;
    protected bool bPissed = false;
    protected bool bHaveAttackAnim = false;
    protected bool bWillBeDestroyed = false;

    protected bool bWillCharge = false;
    protected bool bCharging = false;
    protected bool bBombing = false;
    protected bool bPoisoning = false;
    protected bool bCallingFire = false;
    protected bool bCallingNeedle = false;

    protected PolyNavAgent _agent = null;
    protected Animator animator = null;

    /// <summary>
    /// Handles to running routines are kept so that each one can be stopped with StopCoroutine. The
    /// start methods stop any previous instance before starting a new one, so the same routine
    /// never runs twice.
    /// </summary>
    protected IEnumerator targetNextActionCoroutine = null;
    protected IEnumerator nextActionInAdventureCoroutine = null;
    protected IEnumerator nextActionInShopCoroutine = null;
    protected IEnumerator nextActionInGeneralSceneCoroutine = null;
    protected IEnumerator tickCoroutine = null;
    protected IEnumerator periodCallCoroutine = null;
    protected IEnumerator autoDestroyCoroutine = null;
    protected IEnumerator detectRoutineCoroutine = null;
    protected IEnumerator hideHpbarCoroutine = null;
    protected IEnumerator punchCoroutine = null;
    protected IEnumerator takeAnimCoroutine = null;
    protected IEnumerator willCancelWaitingResponseCoroutine = null;
    protected IEnumerator willThinkCoroutine = null;
    protected IEnumerator operatingCoroutine = null;
    protected IEnumerator willCreateDraggingArrowCoroutine = null;
    protected IEnumerator moneyEyesCoroutine = null;
    protected IEnumerator whirlCoroutine = null;
    protected IEnumerator shineCoroutine = null;

    protected Coroutine arriveInShopDelayedCoroutine = null;

    protected GameObject holdingItem;

    protected Monster orgDataobj;

    protected float movingDuration = 0f;
    protected float detectEnemyDuration = 0f;
    /// <summary>
    /// Counts period calls only while the scene is not paused. The bombing and fire pacing
    /// therefore freezes during a pause instead of skipping ahead.
    /// </summary>
    protected int periodicCallCount = 0;
    protected int tickCount = 0;

    /// <summary>
    /// Remaining cooldown seconds, stored under integer keys. An entry is removed as soon as it
    /// reaches zero, so a missing key means no cooldown. The dictionary may also stay null.
    /// </summary>
    protected Dictionary<int, float> magicCdDic = null;

    protected List<EquipmentSprite> browsedEquipments;

    protected Coroutine autoHideThinkCoroutine = null;
    protected Coroutine autoHideSpeakCoroutine = null;

    protected float elapsedWaitingTime = 0f;
    protected float elapsedOperatingTime = 0f;

    protected EquipmentSprite targetEquipment = null;

    protected List<MonsterSprite> companions = null;

    protected int detectNoActionCount = 0;
    protected int detectInvincibleCount = 0;

    protected GameObject chargePath;
    protected int freezeCount = 0;

    /// <summary>
    /// Seconds left in the current timed special action, or in the wait before a charge. periodCall
    /// counts it down by one interval per call.
    /// </summary>
    protected float spRemainTime;
    protected int spEnergy;

    protected int sameMovePosCount = 0;

    private const int MAX_CANT_MOVE_RETRY = 3;
    private const int CHARGE_DAMAGE_FACTOR = 5;
    private const int FROZEN_COUNT = 8;

    public const float CHARGE_DELAY = 2.0f;
    public const float THROW_BOMBS_DELAY = 2.0f;
    public const float RELEASE_GAS_DELAY = 4.0f;
    public const float CALL_FIRE_COLUMN_DELAY = 3.0f;
    public const float CALL_NEEDLE_RAIN_DELAY = 2.0f;

    private const int DEFAULT_Z_VALUE = -1;
    private const int SPECIAL_CUSTOMER_Z_VALUE = -2;

    private const int BOSS_DROP_ITEM_CHANCCE = 20;
    private const int ENTER_SHOP_CHANCE = 20;
    private const int CONTINUE_SHOPPING_CHANCE_BASE = 20;
    private const int CONTINUE_SHOPPING_CHANCE_MAX = 80;
    private const int THINKING_CHANCE = 7;
    private const int DRINK_POTION_CHANCE = 80;
    private const int CAST_SKILL_CHANCE = 90;
    private const int CAST_MAGIC_CHANCE = 90;

    private AnimStatus animStatus;
    private int animState = 0;
    private IEnumerator currAnimCoroutine;

    protected int testingIndex;

    protected override void Awake()
    {
        base.Awake();

        _bDetectClickingByCheckMousePos = true;

        _agent = GetComponent<PolyNavAgent>();
        // The navigation agent is optional. When it is present, its start, arrival, waypoint and
        // invalid-destination events are routed to this sprite's handlers.
        if (_agent != null)
        {
            _agent.OnNavigationStarted += onMove;
            _agent.OnDestinationReached += onArrive;
            _agent.OnNavigationPointReached += onTurning;
            _agent.OnDestinationInvalid += onCantMove;
        }

        // The body must carry a MyAnimationEventTrigger, because the result is used without a null
        // check. Its three callbacks are fired by animation events: the first lowers the head by
        // 1/32 unit, the second lowers the stuff panel and tshirt by the same amount, and the
        // third puts all three back.
        MyAnimationEventTrigger metMonsterAET = body.GetComponent<MyAnimationEventTrigger>();
        metMonsterAET.callback1 = delegate
        {
            // The null checks are needed because initSpriteObjects may already have destroyed
            // these parts and cleared their fields.
            if (head != null)
                head.transform.localPosition = new Vector2(0f, -0.03125f);
        };

        metMonsterAET.callback2 = delegate
        {
            if (stuffPanel != null)
                stuffPanel.transform.localPosition = new Vector2(0f, -0.03125f);
            if (tshirt != null)
                tshirt.transform.localPosition = TSHIRT_OFFSET + new Vector2(0f, -0.03125f);
        };
        metMonsterAET.callback3 = delegate
        {
            if (head != null)
                head.transform.localPosition = Vector2.zero;
            if (stuffPanel != null)
                stuffPanel.transform.localPosition = Vector2.zero;
            if (tshirt != null)
                tshirt.transform.localPosition = TSHIRT_OFFSET;
        };

        // Health bar and sign start hidden. They are shown later as needed.
        hideHealthBar(false);
        hideSign();
    }

    private void initSpriteObjects()
    {
        // Each Destroy is followed by clearing the field. The null checks elsewhere, such as in
        // the animation callbacks, then skip the removed part.
        if (isCustomer() == false && isEmployee() == false && !bFake)
        { // only customer, employee and fake monster can have a decoration custom object
            Destroy(custobj);
            custobj = null;
        }

        // A tshirt is kept either for an employee or for data of type Employee. Both checks must
        // fail before it is removed.
        if (isEmployee() == false && dataobj.type != Monster.Type.Employee)
        { // only employee and others which changed job can have an uniform
            Destroy(tshirt);
            Destroy(tshirtLogo);
            tshirt = null;
            tshirtLogo = null;
        }

        // Shop-related icons and the stuff panel are removed in adventure and challenge scenes,
        // and for employees.
        if (adventureScene != null || ChallengeScene.instance != null || isEmployee())
        {
            Destroy(signIcon);
            Destroy(favoriteIcon);
            Destroy(specialIconsPanel);
            Destroy(stuffPanel);

            signIcon = null;
            favoriteIcon = null;
            specialIconsPanel = null;
            stuffPanel = null;
        }
    }

    protected override void Start()
    {
        base.Start();

        // initSpriteObjects reads dataobj.type without a null check, so data must be bound through
        // init before Start runs. This holds even though the later steps do check dataobj for
        // null.
        initSpriteObjects();

        if (bOnlyForDisplay == false)
        {
            // Display-only sprites never get a sorting order. For the others, it is set after a
            // 0.03 s delay rather than at once.
            delayProcess(0.03f, delegate
            {
                initSortingOrder(0);
            });
        }

        if (dataobj != null)
        {
            dataobj.workingPotion = null;
        }

        browsedEquipments = new List<EquipmentSprite>();

        if (dataobj != null)
        {
            // Centaurs get a shadow stretched 1.8 times wider and moved to x = 0.2.
            if (dataobj.type == Monster.Type.Centaur && shadow != null)
            {
                Vector3 scale = shadow.transform.localScale;
                scale.x *= 1.8f;
                shadow.transform.localScale = scale;

                Vector3 pos = shadow.transform.localPosition;
                pos.x = 0.2f;
                shadow.transform.localPosition = pos;
            }
        }

        if (dataobj != null)
        {
            // A package is shown at start only when the data already has chosen items.
            if (dataobj.chosenItems.Count > 0)
            {
                showPackage();
            }
        }
    }

    public override string ToString()
    {
        // Falls back to a fixed message when no data is bound, so the method works before init.
        return (dataobj != null) ? dataobj.ToString() : "[MonsterSprite] there is no dataobj...";
    }

    public string displayName
    {
        get
        {
            return (dataobj != null) ? dataobj.name : null;
        }
    }

    public void log(string str)
    {
        // When data is bound, the message is prefixed with the name, as in "[Name] >>> text".
        // Without data it is logged unchanged. The two methods below use the same rule.
        if (dataobj != null)
            str = "[" + displayName + "] >>> " + str;

        MyUtils.log(str);
    }

    public void logWarning(string str)
    {
        if (dataobj != null)
            str = "[" + displayName + "] >>> " + str;

        MyUtils.logWarning(str);
    }

    public void logError(string str)
    {
        if (dataobj != null)
            str = "[" + displayName + "] >>> " + str;

        MyUtils.logError(str);
    }

    /// <summary>
    /// initWithType and initWithEnemy differ only in the fourth argument passed to
    /// Monster.getInstance, which is true for enemies. Both then run init.
    /// </summary>
    public void initWithType(Monster.Type type, int level = 1)
    {
        dataobj = Monster.getInstance(type, level, true, false);
        init();
    }

    public void initWithEnemy(Monster.Type type, int level = 1)
    {
        dataobj = Monster.getInstance(type, level, true, true);
        init();
    }

    public bool isInBattleScene()
    {
        // Only adventure and arena scenes count as battle scenes. A game scene, a mirror scene or
        // a challenge scene alone do not.
        return (adventureScene != null || arenaScene != null);
    }

    /// <summary>
    /// Only a null scene clears all three typed fields. Any other call sets just the matching field
    /// and leaves the others as they were. The matching uses exact types, so a subclass of these
    /// scenes sets none of them.
    /// </summary>
    public void setScene(MyScene aScene)
    {
        myScene = aScene;
        if (aScene == null)
        {
            gameScene = null;
            adventureScene = null;
            arenaScene = null;
        }
        else if (aScene.GetType() == typeof(GameScene))
        {
            gameScene = (GameScene)aScene;
        }
        else if (aScene.GetType() == typeof(AdventureScene))
        {
            adventureScene = (AdventureScene)aScene;
        }
        else if (aScene.GetType() == typeof(ArenaScene))
        {
            arenaScene = (ArenaScene)aScene;
        }
    }

    public void initWithData(Monster data)
    {
        dataobj = data;
        init();
    }

    /// <summary>
    /// The animator is fetched only when the body exists and the data shows its original sprite;
    /// otherwise it stays as it was. The order matters: sprites are restored before the animator
    /// and walk speed are set, and the enemy-type visuals are added last.
    /// </summary>
    protected virtual void init()
    {
        if (body != null && dataobj.isShowingOrgSprite())
        {
            animator = body.GetComponent<Animator>();
        }

        hideHealthBar(false);
        restoreSprites();
        initAnimator();
        initWalkSpeed();

        updateDisplayByEnemyType();
    }

    public void updateDisplayByEnemyType()
    {
        // Enemy-type visuals are applied only in an adventure scene, and not for Normal enemies.
        // Each type gets its own prop or aura. FireMaster gets nothing here.
        if (adventureScene != null && dataobj != null && dataobj.enemyType != Monster.EnemyType.Normal)
        {
            if (dataobj.enemyType == Monster.EnemyType.Charger)
            {
                running();
            }
            else if (dataobj.enemyType == Monster.EnemyType.Bomber)
            {
                createHoldingBomb();
            }
            else if (dataobj.enemyType == Monster.EnemyType.LightningAura)
            {
                createLightningAura("lightning_aura");
            }
            else if (dataobj.enemyType == Monster.EnemyType.FrozenAura)
            {
                createFrozenAura("frozen_aura");
            }
            else if (dataobj.enemyType == Monster.EnemyType.Poisoner)
            {
                createHoldingPoison();
            }
            else if (dataobj.enemyType == Monster.EnemyType.FireMaster)
            {
            }
        }
    }

    public void startPeriodCall()
    {
        // Stopping first guarantees that only one period loop is running.
        stopPeriodCall();
        periodCallCoroutine = processPeriodCall(PERIOD_CALL_INTERVAL);
        StartCoroutine(periodCallCoroutine);
    }

    public void stopPeriodCall()
    {
        if (periodCallCoroutine != null)
        {
            StopCoroutine(periodCallCoroutine);
            periodCallCoroutine = null;
        }
    }

    private IEnumerator processPeriodCall(float interval)
    {
        while (true)
        {
            // The wait comes before the call, so the first period call happens one interval after
            // the start. Calls are skipped while the sprite is not actionable, but the loop keeps
            // running.
            yield return new WaitForSeconds(interval);
            if (isActionable)
                periodCall(interval);
        }
    }

    protected override void Update()
    {
        bool bDoUpdate = true;
        // In an adventure scene, the base Update runs only while the scene is paused or when
        // dataobj.isMonster() is true. In every other scene it always runs.
        if (adventureScene != null)
        {
            bDoUpdate = false;
            if (adventureScene.isPaused() || dataobj.isMonster() == true)
            {
                bDoUpdate = true;
            }
        }

        if (bDoUpdate)
        {
            base.Update();
        }
    }

    public virtual void onAppLeaveFocus()
    {

    }

    /// <summary>
    /// Returns false when the sprite is invalid, or when it wraps an employee that is not the
    /// player; in both cases the call stops early. The employee's own period call is forwarded
    /// before that check.
    /// </summary>
    protected virtual bool periodCall(float interval)
    {
        if (isValid == false)
            return false;

        if (employee != null)
        {
            employee.periodCall(interval);

            if (isPlayer() == false)
                return false;
        }

        // Magic and skill cooldowns are reduced on every valid call, before any scene-pause check.
        decreaseMagicCD(interval);

        if (dataobj.skill != null)
        {
            dataobj.skill.decrRemainCooldown(interval);
        }

        // A flash lasts until the next period call, at most one interval, and then the material is
        // reset.
        if (bFlashed)
        {
            bFlashed = false;
            resetMaterial();
        }

        if (gameScene != null && gameScene.isPaused() == false)
        {
            if (bWaitingResponse)
            {
                elapsedWaitingTime += interval;

                if (dialogue != null && dialogue.activeInHierarchy == true)
                {
                    float remainTime = getWaitingRemainTime();
                    // Worked example: the base is 64, green is 230 and blue is 107. At half the
                    // time left (0.5), green becomes round(166 × 0.5) + 64 = 147 and blue round(43
                    // × 0.5) + 64 = 86 (Mathf.RoundToInt rounds 21.5 to 22). The color is only
                    // changed once the fraction is below 1.
                    float percentRemainTime = remainTime / WAIT_RESPONSE_TIME;
                    if (percentRemainTime < 1.0f)
                    {
                        Color32 colorRed = CHECKOUT_DIALOG_COLOR;

                        int baseNum = 64;

                        byte newGreen = (byte)(Mathf.RoundToInt((colorRed.g - baseNum) * percentRemainTime) + baseNum);
                        byte newBlue = (byte)(Mathf.RoundToInt((colorRed.b - baseNum) * percentRemainTime) + baseNum);

                        colorRed = new Color32(255, newGreen, newBlue, 255);

                        MyUtils.setColor(dialogue, colorRed);
                    }
                }
            }
        }

        // This flag is used once. When it is set, this call only schedules re-processing of the
        // next action and skips the movement and battle steps until the next call.
        if (bReProcessAction)
        {
            bReProcessAction = false;

            {
                delayReProcessNextActionRoutine(PERIOD_CALL_INTERVAL);
            }
        }
        else
        {
            if (bMoving)
            {
                // While the sprite is moving, the time spent moving is added up and the sorting
                // order is refreshed on every call.
                movingDuration += interval;

                initSortingOrder(0);
            }

            // Only non-NPC sprites in battle scenes reach this branch. Effects receive their
            // period call first. After that, at most one of the branches below runs per call, in
            // this order: a pending charge, bombing, poisoning, calling fire, calling needles, and
            // otherwise enemy detection.
            if (isInBattleScene() && bNPC == false)
            {
                Dictionary<Effect.Type, Effect> _effects = dataobj.getEffects();
                foreach (Effect _effect in _effects.Values)
                {
                    _effect.periodCall(interval);

                }

                if (bWillCharge)
                {
                    // Counts down the wait before a charge. Once it has run out, chargeTo is
                    // called with the stored chargePos.
                    if (spRemainTime > 0f)
                    {
                        spRemainTime -= interval;
                    }
                    else
                    {
                        chargeTo(this.chargePos);
                    }
                }
                else if (bBombing)
                {
                    if (spRemainTime > 0f)
                    {
                        spRemainTime -= interval;

                        // A bomb is thrown on every second call, which is every 0.2 s. A 2 s
                        // window would therefore give about ten bombs.
                        if (periodicCallCount % 2 == 0)
                        {
                            takeAndIdle(PERIOD_CALL_INTERVAL);
                            createBomb(0.5f, -1f);
                        }
                    }
                    else
                    {
                        bBombing = false;
                    }
                }
                else if (bPoisoning)
                {
                    if (spRemainTime > 0f)
                    {
                        spRemainTime -= interval;

                        // Every call poisons each hostile target within 1.0 that is not already
                        // poisoned. The sound plays once for each newly poisoned target, and the
                        // fog is removed when the time runs out.
                        List<MonsterSprite> foundTargets = getHostileTargetsWithin(POISON_NEARBY_RANGE);
                        foreach (MonsterSprite foundTarget in foundTargets)
                        {
                            if (foundTarget.isPoisoned == false)
                            {
                                foundTarget.poison(-1);
                                SoundManager.play("poisoned", 0f, true);
                            }
                        }
                    }
                    else
                    {
                        bPoisoning = false;
                        removePoisonFog();
                    }
                }
                else if (bCallingFire)
                {
                    if (spRemainTime > 0)
                    {
                        spRemainTime -= interval;

                        // A fire column is created on every sixth call, which is every 0.6 s.
                        if (periodicCallCount % 6 == 0)
                        {
                            takeAndIdle(0.3f);
                            createFireColumn(-1f);
                        }
                    }
                    else
                    {
                        bCallingFire = false;
                    }
                }
                else if (bCallingNeedle)
                {
                    // The needle action only has its time counted down here.
                    if (spRemainTime > 0)
                    {
                        spRemainTime -= interval;
                    }
                    else
                    {
                        bCallingNeedle = false;
                    }
                }
                else if (bControlling == false && (isProcessingSpecialAction == false))
                {
                    detectEnemyDuration += interval;

                    // Subtracting the threshold instead of resetting to zero keeps the leftover
                    // time, so detection runs roughly every 0.4–0.5 s at 0.1 s steps. A search
                    // happens only when there is no current target. When one is found, movement
                    // stops and the next action is re-planned.
                    if (detectEnemyDuration > TRACE_ENEMY_DELAY)
                    {
                        detectEnemyDuration -= TRACE_ENEMY_DELAY;

                        if (targetEnemy == null)
                        {
                            targetEnemy = detectEnemy();
                            if (targetEnemy != null)
                            {
                                stop();
                                delayReProcessNextActionRoutine(PERIOD_CALL_INTERVAL);
                            }
                        }
                    }
                }
            }
        }

        // The counter is not advanced on the early returns above, and not while the scene is
        // paused.
        if (myScene != null && !myScene.isPaused())
        {
            periodicCallCount++;
        }
        return true;
    }

    public int getMagicCDRemainTime(Magic.Type magicType)
    {
        if (magicCdDic != null)
        {
            int key = getMagicCDKey(magicType);
            if (magicCdDic.ContainsKey(key))
            {
                // The stored seconds are rounded to the nearest whole number. For example, 1.4
                // gives 1, and 2.5 gives 2 because Mathf.RoundToInt rounds halves to even. A key
                // that is not stored gives 0.
                float remainCd = magicCdDic[key];
                return Mathf.RoundToInt(remainCd);
            }
        }

        return 0;
    }

    private void decreaseMagicCD(float val)
    {
        if (magicCdDic != null)
        {
            // The loop runs over a copy of the keys, because assigning through the indexer while
            // enumerating the dictionary would invalidate the enumerator. Expired keys are
            // collected and removed in a second pass. For example, 0.05 minus 0.1 gives -0.05, and
            // that entry is removed.
            List<int> removeList = new List<int>();

            List<int> keys = new List<int>(magicCdDic.Keys);
            foreach (int eachKey in keys)
            {
                magicCdDic[eachKey] -= val;

                if (magicCdDic[eachKey] <= 0.0f)
                    removeList.Add(eachKey);
            }

            foreach (int removeKey in removeList)
            {
                magicCdDic.Remove(removeKey);
            }
        }
    }

    public void startTick()
    {
        stopTick();
        tickCoroutine = processTickRoutine();
        StartCoroutine(tickCoroutine);
    }

    public void stopTick()
    {
        if (tickCoroutine != null)
        {
            StopCoroutine(tickCoroutine);
            tickCoroutine = null;
        }
    }

    protected virtual IEnumerator processTickRoutine()
    {
        while (true)
        {
            // tickCount is increased on every loop, even when the sprite is not actionable. The
            // modulo schedules in tick therefore follow elapsed seconds.
            yield return new WaitForSeconds(ATTACK_INTERVAL);
            if (isActionable)
                tick();
            tickCount++;
        }
    }

    protected virtual void tick()
    {
        if (isValid == false)
            return;

        // Employees skip all of tick, including thinking.
        if (isEmployee())
        {
            return;
        }

        if (bNPC == false)
        {
            bool processHp = false;
            if (adventureScene != null)
            {
                if (adventureScene.isPaused() == false)
                    processHp = true;
            }

            // HP and MP are processed only for non-NPC sprites, and only while an adventure, arena
            // or mirror scene is running unpaused. The shop game scene never processes them here.
            if (!processHp && ((arenaScene != null && arenaScene.isPaused() == false) || (MirrorScene.instance != null && MirrorScene.instance.isPaused() == false)))
                processHp = true;

            if (processHp)
            {
                int regenHp = dataobj.getActualRegenHp();
                int regenMp = dataobj.getActualRegenMp();
                int poisonHp = 0;

                // The working potion is cleared on the tick in which its remaining time reports
                // that it has ended.
                if (dataobj.workingPotion != null && dataobj.workingPotion.decreseEffectRemainTime() == true)
                {
                    dataobj.workingPotion = null;
                }

                Dictionary<Effect.Type, Effect> _effects = dataobj.getEffects();

                List<Effect.Type> removeList = new List<Effect.Type>();

                // Poison damage from all poison effects is added up before expired effects are
                // removed, so an effect still deals its last tick of damage. Removal is deferred
                // until after the loop, because removing entries during enumeration is not
                // allowed.
                foreach (Effect _effect in _effects.Values)
                {
                    if (_effect.type == Effect.Type.Poison)
                    {
                        poisonHp += _effect.workingPoints;
                    }

                    if (_effect.decreseRemainTime())
                    {
                        removeList.Add(_effect.type);
                    }
                }

                foreach (Effect.Type removeType in removeList)
                {
                    dataobj.removeEffect(removeType);
                }

                // Fake sprites skip all HP and MP changes and the shield recharge, but their
                // effects still run out.
                if (bFake == false)
                {
                    if (regenHp > 0)
                    {
                        increaseHp(regenHp);
                    }
                    if (regenMp > 0)
                    {
                        increaseMp(regenMp);
                    }
                    if (poisonHp > 0)
                    {
                        // decreaseHp returns the damage actually dealt. Only a positive result
                        // shows numbers and the health bar, and it can trigger the death check. No
                        // attacker is passed to that check.
                        int damage = decreaseHp(poisonHp);
                        if (damage > 0)
                        {
                            showFlyingDamage(damage);

                            showHealthBar(true);
                            if (dataobj.hp <= 0)
                            {
                                checkDead(null);
                            }
                        }
                    }

                    // tickCount starts at 0 and is increased after tick, so the first processed
                    // tick already gives one MP and recharges the shield.
                    if (tickCount % 5 == 0)
                    {
                        increaseMp(1);
                    }

                    if (tickCount % 45 == 0)
                    {
                        dataobj.rechargeMagicalShield();
                    }
                }

                if (bSummoned)
                {
                    // The summon lifetime is counted in processed ticks, so it only runs down
                    // while a battle scene is unpaused. The sprite is removed when the lifetime
                    // reaches zero.
                    summonedRemainTime--;
                    if (summonedRemainTime <= 0)
                    {
                        removeSelf(1);
                    }
                }

                Skill _skill = dataobj.skill;
                if (_skill != null)
                { // for aura skills
                    if (_skill.isAura())
                    {
                        // Aura skills are applied to friendly targets within 5 units on every
                        // processed tick.
                        List<MonsterSprite> friendlyTargets = getFriendlyTargetsWithin(5f, false, true);
                        if (friendlyTargets != null)
                        {
                            _skill.perform(this, friendlyTargets, null);
                        }
                    }
                }

                // A frozen-aura enemy raises the freeze count of each hostile target within 2.0,
                // once per tick.
                if (dataobj.enemyType == Monster.EnemyType.FrozenAura)
                {
                    List<MonsterSprite> foundTargets = getHostileTargetsWithin(FROZEN_NEARBY_RANGE);
                    if (foundTargets != null)
                    {
                        foreach (MonsterSprite foundTarget in foundTargets)
                        {
                            foundTarget.increaseFreezeCount();
                        }
                    }
                }
            }
        }

        if (bShouldThink)
        {
            if (dataobj.isMonster() && bWaitingResponse == false)
            {
                bool frequentChance = false;
                int category = -1;

                // In an unpaused game scene, only sleeping monsters may think: they roll
                // THINKING_CHANCE and use category 2. In any other unpaused scene, the roll is
                // chance(3) and the category stays -1.
                if (gameScene != null && gameScene.isPaused() == false)
                {
                    if (dataobj.status == Monster.Status.Slept)
                    {
                        frequentChance = MyUtils.chance(THINKING_CHANCE);
                        category = 2;
                    }
                }
                else if (myScene != null && myScene.isPaused() == false)
                {
                    frequentChance = MyUtils.chance(3);
                }

                // willThinkCoroutine acts as a guard, so only one delayed thought can be pending.
                // The category is captured by the delegate when the coroutine is created.
                if (bThinking == false && frequentChance && willThinkCoroutine == null)
                {
                    willThinkCoroutine = processThinkRoutine(delegate
                    {
                        think(THINK_DURATION, category);
                    });
                    StartCoroutine(willThinkCoroutine);
                }
            }
        }
    }

    public void startAutoDestroyRoutine()
    {
        // The period call is stopped so the corpse no longer acts. A coroutine cannot be started
        // on an inactive GameObject, so an inactive sprite is removed at once instead.
        if (this.gameObject.activeInHierarchy == true)
        {
            stopPeriodCall();
            autoDestroyCoroutine = processAutoDestroyRoutine(PERIOD_CALL_INTERVAL);
            StartCoroutine(autoDestroyCoroutine);
        }
        else
        {
            removeSelf(0);
        }
    }

    public void stopAutoDestroyRoutine()
    {
        if (autoDestroyCoroutine != null)
        {
            StopCoroutine(autoDestroyCoroutine);
            autoDestroyCoroutine = null;
        }
    }

    private IEnumerator processAutoDestroyRoutine(float interval)
    {
        while (true)
        {
            yield return new WaitForSeconds(interval);

            // The loop ends when the sprite becomes invalid. Dead time is counted only in an
            // unpaused adventure scene, so removal comes after more than 7 s of that, about 70
            // steps of 0.1 s.
            if (isValid == false)
                break;

            if (adventureScene != null && adventureScene.isPaused() == false)
            {
                if (isAlive() == false)
                {
                    deadElaspedTime += interval;

                    if (deadElaspedTime > AUTO_DESTROY_CORPSE_DURATION)
                    {
                        removeSelf(2);
                        break;
                    }
                }
            }
        }
    }

    public override Rect getResponsibleArea()
    {
        Vector2 wideToDialogMargin = Vector2.zero;
        // While waiting for a response, the clickable area gets a margin of (0.4, 0.6). Otherwise
        // the margin is zero.
        if (bWaitingResponse)
        {
            wideToDialogMargin = new Vector2(TRACE_ENEMY_DELAY, ATTACK_RANGE_FACTOR);
        }
        return getResponsibleArea(Vector2.zero, wideToDialogMargin);
    }

    private IEnumerator willCreateDraggingArrow(float delay = 0f)
    {
        yield return new WaitForSeconds(delay);

        // The handle is cleared as soon as the delay ends, so another arrow can be scheduled even
        // if none is created this time.
        willCreateDraggingArrowCoroutine = null;

        if (myScene.isPaused() == false)
        {
            // An arrow is created only in an unpaused scene, for a sprite where
            // dataobj.isMonster(true) is true or for an employee that is not busy. Its color is
            // blue at about half opacity. A player who is not busy is then stopped and set idle.
            if (dataobj.isMonster(true) || (isEmployee() && employee.isBusy() == false))
            {
                Color color = new Color32(44, 180, 243, 128);
                myScene.createDraggingArrow(color);

                Player player = getPlayer();
                if (player != null && player.isBusy() == false)
                {
                    player.stop();
                    player.idle();
                }
            }
        }
    }

    private bool isAbleToDraggingArrow()
    {
        // Dragging is allowed for a controllable sprite in an adventure scene, or for an employee
        // who is not sleeping in the game scene. Every other case returns false.
        if ((adventureScene != null && isControllable()) ||
            (gameScene != null && isEmployee() && employee.isSleeping() == false))
            return true;

        return false;
    }
}
