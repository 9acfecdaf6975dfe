/*
 * Runs the in-scene object for one piece of shop equipment. getInstance builds it from an
 * Equipment data object and a prefab. It shows the sprite, opens type-specific dialogs on click,
 * right-click or long press, and supports drag-and-drop in edit mode through a Draggable component
 * and owner-supplied delegates. While not paused, Update adds up frame time, calls tick about once
 * a second, and advances operatingTime while bOperating is set. Each machine type's branch
 * animates masks and then calls finishOperating, which writes results to GameData and may start
 * the next cycle. chosenItem, otherItems and dataobj.chosenMaterialType hold the pending work that
 * resume uses to restart operation.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

///
/// the game object for furnitures.
///
public class EquipmentSprite : MyObject
{
    /// <summary>
    /// Hooks the owning scene supplies. isAbleToDragCB and notifyDraggingCB are invoked in onDrag,
    /// didRightClick and didLongPressed without a null check, so they must be assigned before input
    /// arrives. The other callbacks are checked for null before each call.
    /// </summary>
    public delegate bool IsAbleToDragDelegate(EquipmentSprite eqs);
    /// <summary>
    /// bTemporary is true from right-click and long-press, where no drag movement follows. onDrag
    /// uses the default false.
    /// </summary>
    public delegate void NotifyDraggingDelegate(EquipmentSprite eqs, bool bTemporary = false);
    public delegate void OnDragBeginDelegate(EquipmentSprite eqs);
    public delegate bool OnDraggingDelegate(EquipmentSprite eqs);
    public delegate bool OnPutDelegate(EquipmentSprite eqs);
    public delegate void OnRevertDelegate(EquipmentSprite eqs);
    public delegate void DidRevertDelegate(EquipmentSprite eqs);

    /// <summary>
    /// Cycle lengths in seconds, compared against operatingTime in Update. The Transformer branch
    /// uses a literal 5 seconds instead. The Duplicator branch has no time limit and keeps running
    /// until stopOperating clears bOperating.
    /// </summary>
    public const float DECOMPOSER_OPERATING_TIME = 5f;
    public const float MATERIAL_EXCHANGER_OPERATING_TIME = 3f;
    public const float CUSTOMIZE_MACHINE_OPERATING_TIME = 5f;

    public IsAbleToDragDelegate isAbleToDragCB;
    public NotifyDraggingDelegate notifyDraggingCB;
    public OnDragBeginDelegate onDragBeginCB;
    public OnDraggingDelegate onDraggingCB;
    public OnPutDelegate onPutCB;
    public OnRevertDelegate onRevertCB;
    public DidRevertDelegate didRevertCB;
    /// <summary>
    /// Child object that holds the visual. Most named parts ("Signal", "Sprite Mask", "Lightning",
    /// "Percent", "Consume Material n") are looked up under it. "tube panel" and "signal panel" are
    /// looked up under the root transform instead.
    /// </summary>
    public GameObject theSpriteObj;
    /// <summary>
    /// Added to the position by setPosition only. initPosition and updatePos work with the raw
    /// stored coordinates.
    /// </summary>
    public Vector2 basePosOffset = Vector2.zero;
    [HideInInspector]
    public GameScene gameScene;
    [HideInInspector]
    public MonsterSprite occupiedMonster;
    [HideInInspector]
    public EmployeeSprite workingEmployee;
    [HideInInspector]
    public Equipment dataobj;
    [HideInInspector]
    public Vector2 firstOccupiedAxis = new Vector2(-9999f, -9999f);
    /// <summary>
    /// While true, Update skips the second timer and all operating progress. didClick opens the
    /// equipment's dialog only in this state.
    /// </summary>
    private bool bPaused;
    /// <summary>
    /// Set by startOperating and cleared by stopOperating and finishOperating. startOperating
    /// checks it, so repeated starts do not replay the start sound.
    /// </summary>
    private bool bOperating;
    /// <summary>
    /// Fractional-second accumulator for tick. For example, 0.98 plus a 0.04 frame gives 1.02, so
    /// tick fires and 0.02 carries over.
    /// </summary>
    private float elapsedTime;
    /// <summary>
    /// Last settled world position. It is captured at drag start, by updatePos and by initPosition,
    /// and used both to tween back after a rejected drop and to snap back when operating ends.
    /// </summary>
    private Vector2 orgPos = Vector2.zero;
    /// <summary>
    /// Seconds into the current cycle. It is reset to 0 whenever new work is assigned or a cycle
    /// restarts.
    /// </summary>
    private float operatingTime;
    /// <summary>
    /// Item held by a Transformer. While held, its bDisappear flag is set so racks stop showing it.
    /// </summary>
    private Item chosenItem;
    /// <summary>
    /// Decomposer queue, processed head first, one item per cycle. The Transformer also stores
    /// extra items here, and they are consumed when the transform finishes.
    /// </summary>
    private List<Item> otherItems = new List<Item>();
    /// <summary>
    /// Start positions of the two Transformer signal strips. Update wraps each strip back to
    /// orgSignalPos2 once it scrolls past orgSignalPos.x plus signalWidth.
    /// </summary>
    private Vector2 orgSignalPos;
    private Vector2 orgSignalPos2;
    private float signalWidth;
    /// <summary>
    /// Prevents a second blink coroutine from starting while one is already running.
    /// </summary>
    private bool bBlink;
    /// <summary>
    /// Reset at drag start and set by any dragging movement. A long press in edit mode flips the
    /// equipment only when no movement followed the last drag start.
    /// </summary>
    protected bool bDidDrag;

    /// <summary>
    /// Per-monster distances keyed by Monster.guid. A missing key reads back as 999999.
    /// </summary>
    public Dictionary<string, float> tmpBetweenDistance = new Dictionary<string, float>();

    /// <summary>
    /// Loads "Prefabs/" plus the data's prefab name through Resources, instantiates it at the
    /// origin and activates it. It sets dataobj before init, because init reads it. It returns
    /// null, with a warning, when the data is null, the prefab name is null or the prefab cannot be
    /// loaded. The prefab is expected to carry an EquipmentSprite component.
    /// </summary>
    public static EquipmentSprite getInstance(Equipment aDataobj)
    {
        if (aDataobj != null)
        {
            string prefabName = aDataobj.getPrefabName();

            if (prefabName != null)
            {
                GameObject prefab = Resources.Load("Prefabs/" + prefabName, typeof(GameObject)) as GameObject;

                if (prefab != null)
                {
                    var obj = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;

                    obj.SetActive(true);

                    EquipmentSprite sprite = obj.GetComponent<EquipmentSprite>();

                    sprite.dataobj = aDataobj;
                    sprite.init();

                    return sprite;
                }
                else
                {
                    MyUtils.logWarning("cannot load prefab. type: " + aDataobj.type + ", prefabName: " + prefabName);
                }
            }
            else
            {
                MyUtils.logWarning("cannot get prefab name. type: " + aDataobj.type);
            }
        }
        else
        {
            MyUtils.logWarning("dataobj is null!");
        }

        return null;
    }

    /// <summary>
    /// Sets the sprite from the data, then hides each type's operating visuals (signals, lightning,
    /// percent text, masks, consumed materials) until an operation shows them. The transforms it
    /// looks up are expected to exist in that type's prefab. It ends with resume, so a restored
    /// machine that already has pending work starts operating at once.
    /// </summary>
    protected virtual void init()
    {
        // Initialize sprite for shop.
        Sprite sprData = dataobj.getSprite();

        if (sprData != null && theSpriteObj != null)
            MyUtils.changeSprite(theSpriteObj, sprData);
        else
            MyObject.logWarning("cannot get the sprite data!");

        if (dataobj.type == Equipment.Type.Transformer)
        {
            // save signal pos
            Transform signalObj1 = theSpriteObj.transform.Find("Signal");
            Transform signalObj2 = theSpriteObj.transform.Find("Signal 2");

            orgSignalPos = signalObj1.localPosition;
            orgSignalPos2 = signalObj2.localPosition;

            // Divides the measured signal width by the root's x scale so it can be compared with
            // local positions. For example, a measured width of 0.5 at scale 2 gives 0.25.
            float scale = transform.localScale.x;

            signalWidth = MyUtils.getBoundarySize(signalObj1.gameObject).x / scale;

            // hide signal
            signalObj1.gameObject.SetActive(false);
            signalObj2.gameObject.SetActive(false);

            hideSpriteMask();
        }
        else if (dataobj.type == Equipment.Type.Decomposer)
        {
            hideSpriteMask();
        }
        else if (dataobj.type == Equipment.Type.Duplicator)
        {
            Transform lightningObj = theSpriteObj.transform.Find("Lightning");
            lightningObj.gameObject.SetActive(false);

            Transform percentObj = theSpriteObj.transform.Find("Percent");
            percentObj.gameObject.SetActive(false);

            hideSpriteMask();
        }
        else if (dataobj.type == Equipment.Type.MaterialExchanger)
        {
            Transform lightningObj = theSpriteObj.transform.Find("Lightning");
            lightningObj.gameObject.SetActive(false);

            hideSpriteMask();

            hideConsumeMaterials();
        }

        // Clears bPaused and restarts operation if the current state holds pending work.
        resume();
    }

    public override string ToString()
    {
        return "EquipmentSprite >> " + dataobj.ToString();
    }

    protected override void Awake()
    {
        base.Awake();

        _bDetectClickingByCheckMousePos = true;
    }

    // Use this for initialization
    override protected void Start()
    {
        base.Start();
    }

    // Update is called once per frame
    override protected void Update()
    {
        base.Update();

        if (!bPaused)
        {
            // update timer
            elapsedTime += Time.deltaTime;

            // Strictly greater than 1, and at most one tick per frame. Subtracting 1 keeps the
            // remainder, so a long frame yields another tick on the next frame; for example, 2.5
            // becomes 1.5, which ticks again.
            if (elapsedTime > 1f)
            {
                elapsedTime -= 1f;

                tick();
            }

            if (dataobj.type == Equipment.Type.CustomizeMachine)
            {
                // Replays playAnimation on frames where elapsedTime in rounded hundredths is a
                // multiple of 10. For example, 0.302 gives 30 and plays, while 0.317 gives 32 and
                // does not. Whether it hits depends on frame timing, and each call reshuffles the
                // signal panel lights.
                int tmp = Mathf.RoundToInt(elapsedTime * 100f);

                if (tmp % 10 == 0)
                {
                    playAnimation(); // impossible to make animator play when the animation is finished. so set it to start explicitly.
                }
            }

            // update operation
            if (bOperating)
            {
                operatingTime += Time.deltaTime;

                if (dataobj != null)
                {
                    if (dataobj.type == Equipment.Type.Decomposer)
                    {
                        // Decomposer: the fraction runs from 0 to 1 and moves the masked sprite
                        // down by that many units. For example, 2.5 s gives 0.5, so y = -0.5.
                        if (operatingTime < DECOMPOSER_OPERATING_TIME)
                        {
                            float percent = operatingTime / DECOMPOSER_OPERATING_TIME;

                            // update mask
                            updateSpriteMaskChildPos(percent, Const.Direction.Down);
                        }
                        else
                        {
                            finishOperating();
                        }
                    }
                    else if (dataobj.type == Equipment.Type.Transformer)
                    {
                        if (operatingTime < 5f)
                        {
                            // Transformer: the fraction runs from -1 to 0, so the masked sprite
                            // starts at y = -1 and rises to 0. For example, 2.5 s gives -0.5.
                            float percent = -1f + operatingTime / 5f;

                            // update mask
                            updateSpriteMaskChildPos(percent, Const.Direction.Up);

                            // move signal
                            float moveDeltaX = 1f / 100f / 10f;
                            Transform signalObj1 = theSpriteObj.transform.Find("Signal");
                            Vector3 pos1 = signalObj1.localPosition;
                            pos1.x += moveDeltaX;

                            if (pos1.x > orgSignalPos.x + signalWidth)
                            {
                                pos1 = orgSignalPos2;
                            }
                            signalObj1.localPosition = pos1;

                            Transform signalObj2 = theSpriteObj.transform.Find("Signal 2");
                            Vector3 pos2 = signalObj2.localPosition;
                            pos2.x += moveDeltaX;

                            if (pos2.x > orgSignalPos.x + signalWidth)
                            {
                                pos2 = orgSignalPos2;
                            }
                            signalObj2.localPosition = pos2;
                        }
                        else
                        {
                            finishOperating();
                        }
                    }
                    else if (dataobj.type == Equipment.Type.Duplicator)
                    {
                        // Duplicator: on each frame, MyUtils.chance(10) decides whether the
                        // lightning shows. No branch ends this cycle, and materials are produced
                        // in tick instead.
                        Transform lightningObj = theSpriteObj.transform.Find("Lightning");

                        if (lightningObj != null)
                        {
                            bool onoff = MyUtils.chance(10);

                            lightningObj.gameObject.SetActive(onoff);
                        }
                    }
                    else if (dataobj.type == Equipment.Type.MaterialExchanger)
                    {
                        // MaterialExchanger: lightning flickers while the mask height and the
                        // three consumed-material sprites track the same 0 to 1 fraction. For
                        // example, 1.5 s of 3 gives 0.5.
                        if (operatingTime < MATERIAL_EXCHANGER_OPERATING_TIME)
                        {
                            // lightning
                            Transform lightningObj = theSpriteObj.transform.Find("Lightning");

                            if (lightningObj != null)
                            {
                                bool onoff = MyUtils.chance(10);

                                lightningObj.gameObject.SetActive(onoff);
                            }

                            // update mask
                            float percent = operatingTime / MATERIAL_EXCHANGER_OPERATING_TIME;

                            if (percent > 1f)
                            {
                                percent = 1f;
                            }

                            updateSpriteMask(percent);
                            updateConsumeMaterialsPercent(percent);
                        }
                        else
                        {
                            finishOperating();
                        }
                    }
                    else if (dataobj.type == Equipment.Type.CustomizeMachine)
                    {
                        // CustomizeMachine: on frames where operatingTime in rounded hundredths is
                        // a multiple of 5, each tube in "tube panel" is randomly given the halo
                        // sprite with MyUtils.chance(30).
                        if (operatingTime < CUSTOMIZE_MACHINE_OPERATING_TIME)
                        {
                            // update mask
                            int tmp = Mathf.RoundToInt(operatingTime * 100f);

                            if (tmp % 5 == 0)
                            {
                                Transform panel = transform.Find("tube panel");

                                foreach (Transform child in panel)
                                {
                                    bool covered = MyUtils.chance(30);
                                    string spriteName = (covered) ? "eq_customize_machine_vaccum_tube_with_halo" : "eq_customize_machine_vaccum_tube";
                                    Sprite spr = MyUtils.getSpriteFromSheet(spriteName, "store_atlas");
                                    MyUtils.changeSprite(child, spr);
                                }
                            }
                        }
                        else
                        {
                            finishOperating();
                        }
                    }

                }
            }
        }
    }

    /// <summary>
    /// Called about once a second by Update. For an operating Duplicator with a chosen material, it
    /// records getGeneratedMaterialCount materials in GameData at once, then spawns their visuals
    /// 0.2 s apart. For example, a count of 3 spawns at 0, 0.2 and 0.4 s. It then refreshes the
    /// percent text.
    /// </summary>
    private void tick()
    {
        if (dataobj != null)
        {
            // update material
            if (dataobj.type == Equipment.Type.Duplicator && bOperating)
            {
                ItemMaterial.Type chosenMaterialType = dataobj.chosenMaterialType;

                if (chosenMaterialType != ItemMaterial.Type.Unknown)
                {
                    int genCount = dataobj.getGeneratedMaterialCount();

                    for (int i = 0; i < genCount; i++)
                    {
                        GameData.instance.addLostMaterial(chosenMaterialType);

                        float delay = i * 0.2f;
                        StartCoroutine(createMaterial(chosenMaterialType, delay));
                    }
                }

                updatePercentText();
            }
        }
    }

    /// <summary>
    /// Leaves bOperating untouched so resume can restart the animation. It only stops the visuals
    /// and resets the sprite child's local position for Decomposer and Transformer.
    /// </summary>
    public void pause()
    {
        bPaused = true;

        if (bOperating)
        {
            stopAnimation();
        }

        if (dataobj.type == Equipment.Type.Decomposer || dataobj.type == Equipment.Type.Transformer)
        {
            theSpriteObj.transform.localPosition = Vector2.zero;
        }
    }

    /// <summary>
    /// Decomposer resumes if its queue is non-empty, Transformer if it holds an item, and
    /// Duplicator and MaterialExchanger if a material is chosen. If the machine was already
    /// operating, startOperating returns false and plays no sound, so repeated pause and resume
    /// cycles do not stack sounds.
    /// </summary>
    public void resume()
    {
        bPaused = false;

        if (bOperating)
        {
            playAnimation();
        }

        if (dataobj.type == Equipment.Type.Decomposer)
        {
            if (otherItems.Count > 0)
            {
                startOperating("machine");
            }
        }
        else if (dataobj.type == Equipment.Type.Transformer)
        {
            if (chosenItem != null)
            {
                startOperating("machine");
            }
        }
        else if (dataobj.type == Equipment.Type.Duplicator)
        {
            if (dataobj.chosenMaterialType != ItemMaterial.Type.Unknown)
            {
                startOperating(null);
            }
        }
        else if (dataobj.type == Equipment.Type.MaterialExchanger)
        {
            if (dataobj.chosenMaterialType != ItemMaterial.Type.Unknown)
            {
                startOperating(null);
            }
        }
    }

    public Vector2 getOrgPos()
    {
        return orgPos;
    }

    /// <summary>
    /// Only acts when the scene allows it. It marks this equipment as both triggering and selected
    /// before opening the type's dialog or list. A Duplicator with a material already chosen asks
    /// for confirmation, showing that material's sprite, before reopening the list. Non-rack
    /// equipment without a special type shows info if it can be occupied or is a checkout counter,
    /// and growls otherwise. Racks get no response here.
    /// </summary>
    public virtual void onTrigger()
    {
        if (gameScene.isAbleToTriggerEquipment(this))
        {
            gameScene.setTriggeringEquipment(this);
            gameScene.setSelectedEquipment(this);

            if (dataobj.type == Equipment.Type.Trashcan)
            {
                gameScene.showAllItemListDlg(ItemInfoDialog.Mode.Trashcan);
            }
            else if (dataobj.type == Equipment.Type.Decomposer)
            {
                gameScene.showAllItemListDlg(ItemInfoDialog.Mode.Decompose);
            }
            else if (dataobj.type == Equipment.Type.Transformer)
            {
                gameScene.showTransformDialog();
            }
            else if (dataobj.type == Equipment.Type.Duplicator)
            {
                if (dataobj.chosenMaterialType == ItemMaterial.Type.Unknown)
                {
                    gameScene.showMaterialListDlg(true);
                }
                else
                {
                    Sprite matSpr = ItemMaterial.getSpriteByType(dataobj.chosenMaterialType);

                    gameScene.confirmCust("S_CONFIRM_CHANGE_DUPLICATOR_MATERIAL", () =>
                    {
                        gameScene.showMaterialListDlg(true);
                    }, null, matSpr);
                }
            }
            else if (dataobj.type == Equipment.Type.MaterialExchanger)
            {
                gameScene.showMaterialListDlg(true, true);
            }
            else if (dataobj.type == Equipment.Type.OperatingTable)
            {
                gameScene.showMonsterListDialog(MonsterListDialog.Function.Drawing);
            }
            else if (dataobj.type == Equipment.Type.ReincarnationPlatform)
            {
                gameScene.showMonsterListDialog(MonsterListDialog.Function.Reincarnation);
            }
            else if (dataobj.type == Equipment.Type.CustomizeMachine)
            {
                gameScene.showMonsterListDialog(MonsterListDialog.Function.Customize);
            }
            else if (!dataobj.isRack())
            {
                if (dataobj.isAbleToBeOccupied() || dataobj.type == Equipment.Type.CheckoutCounter)
                    gameScene.showEquipmentInfo(dataobj);
                else
                    gameScene.growl("S_GROWL_NOTHING_HAPPENED");
            }
        }
    }

    /// <summary>
    /// Fires outside edit mode and outside a sudden tutorial, and only while bPaused is true.
    /// onTrigger runs 0.03 s later through MyUtils.delayProcess.
    /// </summary>
    override protected void didClick()
    {
        base.didClick();

        if (gameScene != null && !gameScene.isInEditMode() && !gameScene.isShowingSuddenTutorial())
        {
            if (bPaused)
            {
                MyUtils.delayProcess(0.03f, onTrigger);
            }
        }
    }

    /// <summary>
    /// Steam only. When dragging is allowed, it sends a temporary drag notice, then flips the
    /// equipment in edit mode or triggers it otherwise.
    /// </summary>
    override protected void didRightClick()
    {
        if (GameManager.isPlatformSteam())
        {
            base.didRightClick();

            if (gameScene != null && isAbleToDragCB(this))
            {
                notifyDraggingCB(this, true);

                if (gameScene.isInEditMode())
                {
                    dataobj.bFlipX = !dataobj.bFlipX;

                    updateFlipX();
                }
                else
                {
                    MyUtils.delayProcess(0.03f, onTrigger);
                }
            }
        }
    }

    /// <summary>
    /// Non-Steam counterpart of right-click. In edit mode it flips only when bDidDrag is false, so
    /// a long press that turned into a drag does not flip.
    /// </summary>
    override protected void didLongPressed()
    {
        if (!GameManager.isPlatformSteam())
        {
            base.didLongPressed();

            if (gameScene != null && isAbleToDragCB(this))
            {
                if (gameScene.isInEditMode())
                {
                    if (!bDidDrag)
                    {
                        notifyDraggingCB(this, true);

                        dataobj.bFlipX = !dataobj.bFlipX;

                        updateFlipX();
                    }
                }
                else
                {
                    notifyDraggingCB(this, true);

                    MyUtils.delayProcess(0.03f, onTrigger);
                }
            }
        }
    }

    /// <summary>
    /// Sets only the sign of theSpriteObj's x scale from bFlipX and keeps the magnitude. For
    /// example, 1.2 becomes -1.2 when flipped, and calling it twice gives the same result.
    /// </summary>
    public void updateFlipX()
    {
        bool bFlipX = dataobj.bFlipX;

        if (theSpriteObj != null)
        {
            Vector3 orgScale = theSpriteObj.transform.localScale;

            orgScale.x = Mathf.Abs(orgScale.x) * ((bFlipX) ? -1 : 1);

            theSpriteObj.transform.localScale = orgScale;
        }
    }

    /// <summary>
    /// The enable, disable and stop helpers do nothing when no Draggable component is attached.
    /// </summary>
    private void enableDraggable()
    {
        Draggable draggable = gameObject.GetComponent<Draggable>();

        if (draggable != null)
        {
            draggable.enabled = true;
        }
    }

    private void disableDraggable()
    {
        Draggable draggable = gameObject.GetComponent<Draggable>();

        if (draggable != null)
        {
            draggable.enabled = false;
        }
    }

    private void stopDraggable()
    {
        Draggable draggable = gameObject.GetComponent<Draggable>();

        if (draggable != null)
        {
            draggable.stopDragging();
        }
    }

    /// <summary>
    /// Adds the component once and wires its three callbacks. onEnterEditMode calls this, and
    /// onLeaveEditMode destroys the component again.
    /// </summary>
    public virtual void makeDraggable()
    {
        if (gameObject.GetComponent<Draggable>() == null)
        {
            gameObject.AddComponent<Draggable>();

            Draggable draggable = gameObject.GetComponent<Draggable>();
            draggable.onDragCB = onDrag;
            draggable.onDropCB = onDrop;
            draggable.onDraggingCB = onDragging;
        }
        else
        {
            logWarning("the game object has draggable component already.");
        }
    }

    public virtual void removeDraggable()
    {
        Draggable draggable = GetComponent<Draggable>();

        if (draggable != null)
        {
            Destroy(draggable);
        }
        else
        {
            logWarning("the game object doesn't have draggable component.");
        }
    }

    public bool isDraggable()
    {
        Draggable draggable = GetComponent<Draggable>();

        return (draggable != null);
    }

    public bool isRack()
    {
        return dataobj.isRack();
    }

    public bool isDecoration()
    {
        return dataobj.isDecoration();
    }

    public bool isVendingMachine()
    {
        return (dataobj.type == Equipment.Type.VendingMachine);
    }

    protected virtual void onDragging(Vector2 pos)
    {
        bDidDrag = true;

        if (onDraggingCB != null)
        {
            onDraggingCB(this);
        }
    }

    /// <summary>
    /// Drag start. If the owner refuses, the drag is stopped. Otherwise it resets bDidDrag, saves
    /// orgPos as the revert target, notifies the owner, and raises the sorting order to 32000 so
    /// the object draws above others while carried. The camera follows only when the scene is
    /// camera-following and the basic tutorial is finished.
    /// </summary>
    protected virtual void onDrag() // call when check draggble
    {
        bool bOkay = isAbleToDragCB(this);

        if (bOkay)
        {
            bDidDrag = false;                                   // set to false
            orgPos = transform.position;

            if (notifyDraggingCB != null)
            {
                notifyDraggingCB(this);
            }

            setSortingOrder(32000);

            if (gameScene != null && gameScene.isCameraFollowing() && Tutorial.isFinishedBasic())
            {
                GameManager.makeCameraFollow(gameObject, 0.75f, true);
            }

            if (onDragBeginCB != null)
            {
                onDragBeginCB(this);
            }
        }
        else
        {
            stopDraggable();
        }
    }

    /// <summary>
    /// Always stops the camera follow. With no onPutCB the drop is accepted: the position is
    /// written to dataobj and the normal sorting order is restored. On rejection, dragging is
    /// disabled for the 0.3 s tween back to orgPos so a new drag cannot start mid-tween.
    /// Afterwards, sorting is restored unless the item was stashed, dragging is re-enabled and
    /// didRevertCB runs.
    /// </summary>
    protected virtual void onDrop()
    {
        GameManager.stopCameraFollow();
        GameManager.resetCameraDampTime();

        bool bOkay = true;

        if (onPutCB != null)
        {
            bOkay = onPutCB(this);
        }

        if (bOkay)
        {
            SoundManager.play("something_dropped");

            updatePos();
            initSortingOrder();
        }
        else
        {
            SoundManager.playError();

            if (onRevertCB != null)
            {
                onRevertCB(this);
            }

            disableDraggable();

            transform.DOMove(orgPos, 0.3f).OnComplete(() =>
            {
                if (!dataobj.bStashed)
                {
                    initSortingOrder();
                }

                enableDraggable();

                if (didRevertCB != null)
                {
                    didRevertCB(this);
                }
            });
        }
    }

    /// <summary>
    /// Returns -1 with a warning when there is no sprite object.
    /// </summary>
    override public int getSortingOrder()
    {
        if (theSpriteObj != null)
        {
            return MyUtils.getSortingOrder(theSpriteObj);
        }
        else
        {
            logWarning("there is no sprite object!");

            return -1;
        }
    }

    /// <summary>
    /// Layers the pieces relative to z. The sprite object takes z; its children named Bar, Glass,
    /// Front, Device or Lightning take z+3; its other children take z+1 and their children z+2. The
    /// root's other children take z+1 and their children z+2. For example, at z=100, Front is 103,
    /// Sprite Mask is 101 and its Sprite is 102. Nothing deeper than two levels is touched.
    /// </summary>
    override public void setSortingOrder(int z)
    {
        if (theSpriteObj != null)
        {
            MyUtils.setSortingOrder(theSpriteObj, z);

            foreach (Transform tm in theSpriteObj.transform)
            {
                if (tm.name.CompareTo("Bar") == 0 || tm.name.CompareTo("Glass") == 0 || tm.name.CompareTo("Front") == 0 || tm.name.CompareTo("Device") == 0 || tm.name.CompareTo("Lightning") == 0)
                {
                    MyUtils.setSortingOrder(tm.gameObject, z + 3);
                }
                else
                {
                    MyUtils.setSortingOrder(tm.gameObject, z + 1);

                    foreach (Transform child in tm)
                    {
                        MyUtils.setSortingOrder(child.gameObject, z + 2);
                    }
                }
            }

            foreach (Transform tm in transform)
            {
                if (tm.gameObject != theSpriteObj)
                {
                    MyUtils.setSortingOrder(tm.gameObject, z + 1);

                    foreach (Transform child in tm)
                    {
                        MyUtils.setSortingOrder(child.gameObject, z + 2);
                    }
                }
            }
        }
        else
        {
            logWarning("there is no sprite object!");
        }
    }

    /// <summary>
    /// Commits the current world position to the data and to orgPos, so a later rejected drop
    /// tweens back to this new spot.
    /// </summary>
    protected void updatePos()
    {
        Vector3 pos = transform.position;
        dataobj.x = pos.x;
        dataobj.y = pos.y;

        orgPos = pos; // for incase of sudden drag
    }

    /// <summary>
    /// Reverse direction of updatePos: it moves the transform to the stored data position.
    /// basePosOffset is not applied here.
    /// </summary>
    public void initPosition()
    {
        Vector3 pos = getPosition();

        transform.position = pos;
        orgPos = pos;
    }

    public Vector2 getPosition()
    {
        return new Vector2(dataobj.x, dataobj.y);
    }

    public void setPosition(Vector2 pos)
    {
        transform.position = pos + basePosOffset;
    }

    /// <summary>
    /// Clamps only x, to [-2.4, 2.4]. The left edge widens to -8 once shop land 1 is unlocked, and
    /// y is unchanged. For example, x = -3 becomes -2.4, or stays -3 when that land is unlocked.
    /// </summary>
    private Vector2 checkBoundary(Vector2 pos)
    {
        float left = -2.4f;
        float right = 2.4f;

        if (GameData.instance.isShopLandUnlocked(1))
        {
            left = -8f;
        }

        if (pos.x > right)
        {
            pos.x = right;
        }
        else if (pos.x < left)
        {
            pos.x = left;
        }

        return pos;
    }

    /// <summary>
    /// Returns a random point near the center-bottom for a visitor, so each call differs.
    /// Counter-like types shift 0.4 to 0.6 left and 0.05 to 0.1 down. Bookcases shift 0.3 to 0.4
    /// left. Other types get ±0.3 horizontally and 0.15 to 0.4 below. The result is then clamped by
    /// checkBoundary.
    /// </summary>
    public Vector2 getVisitPos()
    {
        Vector2 pos = getCenterBottomPos();

        float dx = 0f;
        float dy = 0f;

        switch (dataobj.type)
        {
            case Equipment.Type.CheckoutCounter:
            case Equipment.Type.Repairer:
            case Equipment.Type.Enchanter:
            case Equipment.Type.TrainingStation:
            case Equipment.Type.Upgrader:
            case Equipment.Type.VendingMachine:
            case Equipment.Type.AdvanceRepairer:
            case Equipment.Type.OperatingTable:
            case Equipment.Type.WeaponTrainingRoom:
            case Equipment.Type.ReincarnationPlatform:
                dx -= MyUtils.randomWithin(0.4f, 0.6f);
                dy -= MyUtils.randomWithin(0.05f, 0.1f);
                break;
            case Equipment.Type.Bookcase:
                dx -= MyUtils.randomWithin(0.3f, 0.4f);
                dy -= MyUtils.randomWithin(0.05f, 0.1f);
                break;
            default:
                dx = MyUtils.randomWithin(-0.3f, 0.3f);
                dy = MyUtils.randomWithin(-0.4f, -0.15f);
                break;
        }

        pos.x += dx;
        pos.y += dy;
        pos = checkBoundary(pos);

        return pos;
    }

    /// <summary>
    /// Deterministic spot for the operator. The listed types shift 0.6 right and 0.1 down, and
    /// others shift 0.2 down. For example, a center-bottom of (1.0, -2.0) for a Repairer gives
    /// (1.6, -2.1) before clamping.
    /// </summary>
    public Vector2 getOperatePos()
    {
        Vector2 pos = getCenterBottomPos();

        float dx = 0f;
        float dy = 0f;

        switch (dataobj.type)
        {
            case Equipment.Type.CheckoutCounter:
            case Equipment.Type.Repairer:
            case Equipment.Type.Enchanter:
            case Equipment.Type.Upgrader:
            case Equipment.Type.AdvanceRepairer:
            case Equipment.Type.OperatingTable:
            case Equipment.Type.ReincarnationPlatform:
                dx += 0.6f;
                dy -= 0.1f;
                break;
            default:
                dy -= 0.2f;
                break;
        }

        pos.x += dx;
        pos.y += dy;
        pos = checkBoundary(pos);

        return pos;
    }

    public virtual void onEnterEditMode()
    {
        makeDraggable();
    }

    public virtual void onLeaveEditMode()
    {
        removeDraggable();
    }

    /// <summary>
    /// Rebuilds the visuals from the current state. The MaterialExchanger shows the next material
    /// type (the enum value plus one) in the mask and the chosen type in the three consumed slots,
    /// both at zero progress. The Decomposer shows its queue head, and the Transformer shows its
    /// held item.
    /// </summary>
    public virtual void updateDisplay()
    {
        updateFlipX();

        if (dataobj != null)
        {
            if (dataobj.type == Equipment.Type.Duplicator)
            {
                ItemMaterial.Type chosenMatType = dataobj.chosenMaterialType;

                if (chosenMatType != ItemMaterial.Type.Unknown)
                {
                    showMaterialSprite(chosenMatType);
                    updatePercentText();
                }
            }
            else if (dataobj.type == Equipment.Type.MaterialExchanger)
            {
                ItemMaterial.Type chosenMatType = dataobj.chosenMaterialType;

                if (chosenMatType != ItemMaterial.Type.Unknown)
                {
                    ItemMaterial.Type upperMatType = chosenMatType + 1;

                    showMaterialSprite(upperMatType);
                    updateSpriteMask(0f);

                    showConsumeMaterialSprites(chosenMatType);
                    updateConsumeMaterialsPercent(0f);
                }
            }
            else if (dataobj.type == Equipment.Type.Decomposer)
            {
                if (otherItems != null)
                {
                    if (otherItems.Count > 0)
                    {
                        Item otherItem = otherItems[0];

                        showItemSprite(otherItem);
                    }
                }
            }
            else if (dataobj.type == Equipment.Type.Transformer)
            {
                if (chosenItem != null)
                {
                    showItemSprite(chosenItem);
                }
            }
        }
    }

    /// <summary>
    /// Only the CustomizeMachine reacts. It starts operating, retires the monster's existing sprite
    /// (deactivates it, drops its items, removes it from the scene and fades it out over 1 s), and
    /// spawns a fresh sprite from the same data one unit below the machine at zero opacity. The new
    /// sprite fades in over 4 s. The resurrect animation rewinds after its first state's length. At
    /// 4 s the monster shows a happy emotion, and at 5 s it is reactivated unless the scene is
    /// paused. The machine itself finishes through Update after its 5 s cycle.
    /// </summary>
    public void setTriggeredMonster(Monster m)
    {
        if (m != null)
        {
            if (dataobj.type == Equipment.Type.CustomizeMachine)
            {
                startOperating("machine3");

                // remove monster sprite
                MonsterSprite origMs = gameScene.findMonsterSpriteByData(m);

                if (origMs != null)
                {
                    origMs.deactivate();
                    origMs.setAsGoingBeDestroyed();
                    origMs.dropAllChosenItems();
                    origMs.hidePackage();
                    gameScene.removeMonster(origMs);

                    origMs.fadeOut(1f, true);
                }

                // generate monster
                float delay = 4f;
                MonsterSprite ms = gameScene.generateMonster(m);

                if (ms != null)
                {
                    ms.deactivate();

                    Vector2 pos = getPosition();
                    pos.y -= 1;
                    ms.setFootPos(pos);
                    ms.setOpacity(0f);
                    ms.fadeIn(delay);

                    // Sets these flags on the monster data before the new sprite becomes active.
                    m.bVisistedShop = true;
                    m.bDidGiveReview = true;

                    GameObject anim = ms.playResurrectAnimation(false, false);

                    if (anim != null)
                    {
                        Animator animator = anim.GetComponent<Animator>();
                        float ss = animator.GetCurrentAnimatorStateInfo(0).length;

                        delayProcess(ss, () =>
                        {
                            animator.Play("rewind");
                            anim.AddComponent<AnimationAutoDestroy>();
                        });
                    }
                    else
                    {
                        logWarning("anim is null!");
                    }

                    ms.delayProcess(delay, () =>
                    {
                        ms.showEmotion(MonsterSprite.Emotion.Happy);
                        ms.playSoundEffect("happy");
                    });

                    ms.delayProcess(delay + 1f, () =>
                    {
                        ms.hideEmotion();

                        if (!gameScene.isPaused())
                        {
                            ms.activate();
                        }
                    });
                }
                else
                {
                    logWarning("cannot generate monster sprite!");
                }
            }
        }
        else
        {
            logWarning("the monster data is null!");
        }
    }

    /// <summary>
    /// Releases the previously held item back to the racks first. For a Transformer, the new item
    /// is hidden from racks and operation starts, and bDontUpdateDisplay lets the caller skip the
    /// redraw. operatingTime resets for any non-null item. Passing null only hides the mask and
    /// does not stop operating.
    /// </summary>
    public void setChosenItem(Item item, bool bDontUpdateDisplay = false)
    {
        if (chosenItem != null)
        {
            chosenItem.bDisappear = false;
        }

        chosenItem = item;

        if (item != null)
        {
            if (dataobj.type == Equipment.Type.Transformer)
            {
                item.bDisappear = true;

                gameScene.updateRackByItem(item);

                if (!bDontUpdateDisplay)
                {
                    updateDisplay();
                }

                startOperating();

                SoundManager.play("machine", 0f, true);
            }

            operatingTime = 0f;
        }
        else
        {
            hideSpriteMask();
        }
    }

    /// <summary>
    /// Acts only for a Transformer and ignores null. Added items are hidden from racks and are
    /// removed from the shop when the transform finishes.
    /// </summary>
    public void addOtherItem(Item item)
    {
        if (item != null)
        {
            if (dataobj.type == Equipment.Type.Transformer)
            {
                item.bDisappear = true;

                gameScene.updateRackByItem(item);

                otherItems.Add(item);
            }
        }
    }

    /// <summary>
    /// Decomposer only. It returns the old queue to the racks, then hides and queues each new item
    /// and restarts the timer. A null list leaves the queue empty and warns. An empty list still
    /// starts operating, and the finished cycle then finds nothing to decompose.
    /// </summary>
    public void setOtherItemList(List<Item> itemList)
    {
        if (dataobj.type == Equipment.Type.Decomposer)
        {
            foreach (Item ii in otherItems)
            {
                ii.bDisappear = false;

                gameScene.updateRackByItem(ii);
            }

            otherItems.Clear();

            if (itemList != null)
            {
                foreach (Item ii in itemList)
                {
                    ii.bDisappear = true;

                    gameScene.updateRackByItem(ii);

                    otherItems.Add(ii);
                }

                operatingTime = 0f;

                startOperating();

                updateDisplay();

                SoundManager.play("machine", 0f, true);
            }
            else
            {
                logWarning("itemList is null!");
            }
        }
    }

    /// <summary>
    /// Makes every queued item visible on its rack again before emptying the list.
    /// </summary>
    public void clearOtherItems()
    {
        foreach (Item ii in otherItems)
        {
            ii.bDisappear = false;

            gameScene.updateRackByItem(ii);
        }

        otherItems.Clear();
    }

    /// <summary>
    /// Idempotent start. It returns true only when it actually switched the machine on, and plays
    /// the sound only in that case and only for a non-empty name.
    /// </summary>
    public bool startOperating(string soundEffectName = null)
    {
        if (!bOperating)
        {
            bOperating = true;
            playAnimation();

            if (!string.IsNullOrEmpty(soundEffectName))
            {
                SoundManager.play(soundEffectName, 0f, true);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Cancels a cycle: snaps back to orgPos and stops the animation. For Decomposer and
    /// Transformer, the held item and all queued items go back to the racks and the mask is hidden.
    /// A material choice on other types is kept.
    /// </summary>
    public void stopOperating()
    {
        bOperating = false;

        transform.position = orgPos;

        stopAnimation();

        if (dataobj != null)
        {
            if (dataobj.type == Equipment.Type.Decomposer || dataobj.type == Equipment.Type.Transformer)
            {
                if (chosenItem != null)
                {
                    chosenItem.bDisappear = false;

                    gameScene.updateRackByItem(chosenItem);
                }

                clearOtherItems();

                hideSpriteMask();

                chosenItem = null;
            }
        }
        else
        {
            logWarning("dataobj is null!");
        }
    }

    /// <summary>
    /// Completes a cycle. Like stopOperating, it first clears bOperating, snaps to orgPos and stops
    /// the animation, then applies the type's result.
    /// </summary>
    private void finishOperating()
    {
        bOperating = false;

        transform.position = orgPos;

        stopAnimation();

        if (dataobj != null)
        {
            /// Decomposer

            if (dataobj.type == Equipment.Type.Decomposer)
            {
                // Consumes the queue head: it removes the item from shop data, adds each of its
                // decompose material counts to GameData and flies their icons out. If items
                // remain, the next one is displayed and a new 5 s cycle starts, so a queue of 3
                // takes three cycles.
                if (otherItems.Count > 0)
                {
                    Item otherItem = otherItems[0];

                    GameData.instance.removeShopItem(otherItem);
                    hideSpriteMask();

                    Dictionary<ItemMaterial.Type, int> matDict = otherItem.getMaterialsForDecompose();
                    List<ItemMaterial.Type> matKeys = matDict.Keys.ToList();

                    foreach (ItemMaterial.Type matType in matKeys)
                    {
                        int number = matDict[matType];

                        GameData.instance.increaseMaterial(matType, number);
                    }

                    Vector3 pos = transform.position;

                    gameScene.showFlyingMaterials(matKeys, pos);

                    // sound effect
                    SoundManager.play("something_dropped");

                    // start next operating
                    otherItems.RemoveAt(0);

                    if (otherItems.Count > 0)
                    {
                        updateDisplay();

                        operatingTime = 0f;

                        startOperating();

                        SoundManager.play("machine", 0f, true);
                    }
                }
            }

            /// Transformer

            else if (dataobj.type == Equipment.Type.Transformer)
            {
                // Removes the held item and every extra item from shop data. The held item gains a
                // random 0.05 to 0.3 extra-attribute rate, is marked transformed and is dropped
                // below the machine with a downward start speed. Clearing chosenItem keeps resume
                // from restarting it.
                if (chosenItem != null)
                {
                    GameData.instance.removeShopItem(chosenItem);

                    hideSpriteMask();

                    foreach (Item ii in otherItems)
                    {
                        GameData.instance.removeShopItem(ii);
                    }

                    otherItems.Clear();

                    float rate = MyUtils.randomWithin(0.05f, 0.3f);

                    chosenItem.increaseExtraAttr(rate);
                    chosenItem.bDisappear = false;
                    chosenItem.bTransformed = true;

                    Vector3 pos = transform.position;
                    Vector2 initSpeed = new Vector2(0f, -0.5f);

                    gameScene.dropItem(chosenItem, pos, initSpeed);

                    chosenItem = null;
                }
                else
                {
                    logWarning("item is null!");
                }
            }

            /// MaterialExchanger

            else if (dataobj.type == Equipment.Type.MaterialExchanger)
            {
                ItemMaterial.Type matType = dataobj.chosenMaterialType;

                if (matType != ItemMaterial.Type.Unknown)
                {
                    // Trades 3 of the chosen material for 1 of the next type. If at least 3
                    // remain, setChosenMaterial restarts silently; for example, 7 leaves 4 and
                    // continues. With 4, 1 is left: the choice stays set but no new cycle starts
                    // here. When decreaseMaterial reports failure, the choice is cleared.
                    bool bOkay = GameData.instance.decreaseMaterial(matType, 3);

                    if (bOkay)
                    {
                        ItemMaterial.Type upperMatType = matType + 1;
                        GameData.instance.increaseMaterial(upperMatType);

                        int count = GameData.instance.getMaterialNumber(matType);

                        // start next operating if there is enough material
                        if (count >= 3)
                        {
                            setChosenMaterial(matType, false);
                        }

                        Vector3 pos = transform.position;

                        gameScene.showFlyingMaterial(matType, pos);

                        // sound effect
                        SoundManager.play("something_dropped");
                    }
                    else
                    {
                        dataobj.chosenMaterialType = ItemMaterial.Type.Unknown;
                        dataobj.resetGenerateMaterialTime(-1);
                        hideSpriteMask();
                    }
                }
            }

            /// CustomizeMachine

            else if (dataobj.type == Equipment.Type.CustomizeMachine)
            {
                // reset
                operatingTime = 0f;

                Transform panel = transform.Find("tube panel");

                foreach (Transform child in panel.transform)
                {
                    string spriteName = "eq_customize_machine_vaccum_tube";
                    Sprite spr = MyUtils.getSpriteFromSheet(spriteName, "store_atlas");
                    MyUtils.changeSprite(child, spr);
                }
            }
        }
        else
        {
            logWarning("dataobj is null!");
        }
    }

    /// <summary>
    /// For a weapon training room, it shakes the "woodman" child by 5 in a random direction for 0.2
    /// s and plays the training sound.
    /// </summary>
    public void playAnimationWhenWeaponWave()
    {
        if (dataobj.type == Equipment.Type.WeaponTrainingRoom)
        {
            Transform t = theSpriteObj.transform.Find("woodman");

            if (t != null)
            {
                float angle = 5f * ((MyUtils.chance(50)) ? 1f : -1f);
                float dur = 0.2f;
                MyUtils.shakeObject(t.gameObject, angle, 0.03f, dur);

                // sound effect
                SoundManager.play("training_weapon");
            }
        }
    }

    /// <summary>
    /// Enables the Animator if one exists. The Transformer spins its gear at 0.5 and shows both
    /// signals. The CustomizeMachine turns each signal panel light on with MyUtils.chance(30), so
    /// every call reshuffles them.
    /// </summary>
    public void playAnimation()
    {
        Animator animator = theSpriteObj.GetComponent<Animator>();

        if (animator != null)
        {
            animator.enabled = true;
        }

        if (dataobj.type == Equipment.Type.Transformer)
        {
            Transform gear = theSpriteObj.transform.Find("Gear");
            MyRotater rotater = gear.GetComponent<MyRotater>();
            rotater.speed = 0.5f;

            Transform signal1 = theSpriteObj.transform.Find("Signal");
            Transform signal2 = theSpriteObj.transform.Find("Signal 2");
            signal1.gameObject.SetActive(true);
            signal2.gameObject.SetActive(true);
        }
        else if (dataobj.type == Equipment.Type.CustomizeMachine)
        {
            Transform panel = transform.Find("signal panel");

            foreach (Transform child in panel)
            {
                bool onoff = MyUtils.chance(30);
                child.gameObject.SetActive(onoff);
            }
        }
    }

    /// <summary>
    /// Mirror of playAnimation for the Animator and the Transformer parts. The CustomizeMachine's
    /// signal panel lights are left in their last state.
    /// </summary>
    private void stopAnimation()
    {
        Animator animator = theSpriteObj.GetComponent<Animator>();

        if (animator != null)
        {
            animator.enabled = false;
        }

        if (dataobj.type == Equipment.Type.Transformer)
        {
            Transform gear = theSpriteObj.transform.Find("Gear");
            MyRotater rotater = gear.GetComponent<MyRotater>();
            rotater.speed = 0f;

            Transform signal1 = theSpriteObj.transform.Find("Signal");
            Transform signal2 = theSpriteObj.transform.Find("Signal 2");
            signal1.gameObject.SetActive(false);
            signal2.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Places the object at one of two offsets from orgPos chosen by index mod 4. Even steps give
    /// (-d, -d/2) and odd steps give (d, d/2); for example, d = 0.02 alternates between (-0.02,
    /// -0.01) and (0.02, 0.01).
    /// </summary>
    private void shaking(int index, float distance)
    {
        int i = index % 4;

        float dx = (i == 0 || i == 2) ? -distance : distance;
        float dy = (i == 1 || i == 3) ? distance / 2f : -distance / 2f;

        Vector2 newPos = new Vector2(orgPos.x + dx, orgPos.y + dy);

        transform.position = newPos;
    }

    // return true if material is set successfully
    public bool setChosenMaterial(ItemMaterial.Type matType, bool bPlaySoundEffect = true)
    {
        if (dataobj.type == Equipment.Type.MaterialExchanger && ItemMaterial.isMaxLevelType(matType))
        {
            if (bPlaySoundEffect)
            {
                SoundManager.playError();
            }
            gameScene.hideMask();
            gameScene.alert("S_ALERT_MATERIAL_CANT_BE_EXCHANGED");
            return false;
        }

        dataobj.chosenMaterialType = matType;
        dataobj.resetGenerateMaterialTime(-1);

        operatingTime = 0f;

        startOperating();

        if (bPlaySoundEffect)
        {
            SoundManager.play("buy");
        }

        updateDisplay();

        return true;
    }

    /// <summary>
    /// Puts the item's sprite into the mask child at 1.6 times its display scale; for example, 0.5
    /// becomes 0.8. Each missing piece is reported with a warning and skipped.
    /// </summary>
    private void showItemSprite(Item item)
    {
        Sprite itemSprite = item.getSprite();

        if (itemSprite != null)
        {
            Transform maskTm = theSpriteObj.transform.Find("Sprite Mask");

            if (maskTm != null)
            {
                maskTm.gameObject.SetActive(true);

                Transform spriteTm = maskTm.Find("Sprite");

                if (spriteTm != null)
                {
                    SpriteRenderer sr = spriteTm.GetComponent<SpriteRenderer>();
                    sr.sprite = itemSprite;

                    float scale = item.getDisplayScale() * 1.6f;

                    spriteTm.localScale = new Vector2(scale, scale);
                }
                else
                {
                    logWarning("cannot find sprite object!");
                }
            }
            else
            {
                logWarning("cannot find mask object!");
            }
        }
        else
        {
            logWarning("cannot get sprte data! item: " + item);
        }
    }

    /// <summary>
    /// Hides the three slots "Consume Material 1" to "Consume Material 3". These lookups are not
    /// null-checked, so the prefab must contain them.
    /// </summary>
    private void hideConsumeMaterials()
    {
        for (int i = 0; i < 3; i++)
        {
            string name = "Consume Material " + (i + 1);
            Transform maskTm = theSpriteObj.transform.Find(name);
            maskTm.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Puts the same material sprite in all three consumed slots and shows each slot that has a
    /// "Sprite" child.
    /// </summary>
    private void showConsumeMaterialSprites(ItemMaterial.Type matType)
    {
        for (int i = 0; i < 3; i++)
        {
            Sprite matSprite = ItemMaterial.getSpriteByType(matType);

            if (matSprite != null)
            {
                string name = "Consume Material " + (i + 1);
                Transform maskTm = theSpriteObj.transform.Find(name);

                if (maskTm != null)
                {
                    Transform spriteTm = maskTm.Find("Sprite");

                    if (spriteTm != null)
                    {
                        SpriteRenderer sr = spriteTm.GetComponent<SpriteRenderer>();
                        sr.sprite = matSprite;

                        maskTm.gameObject.SetActive(true);
                    }
                    else
                    {
                        logWarning("cannot find sprite object!");
                    }
                }
                else
                {
                    logWarning("cannot find mask object!");
                }
            }
        }
    }

    private void showMaterialSprite(ItemMaterial.Type matType)
    {
        Sprite matSprite = ItemMaterial.getSpriteByType(matType);

        if (matSprite != null)
        {
            Transform maskTm = theSpriteObj.transform.Find("Sprite Mask");

            if (maskTm != null)
            {
                Transform spriteTm = maskTm.Find("Sprite");

                if (spriteTm != null)
                {
                    SpriteRenderer sr = spriteTm.GetComponent<SpriteRenderer>();
                    sr.sprite = matSprite;

                    maskTm.gameObject.SetActive(true);
                }
                else
                {
                    logWarning("cannot find sprite object!");
                }
            }
            else
            {
                logWarning("cannot find mask object!");
            }
        }
        else
        {
            logWarning("cannot get sprte data! matType: " + matType);
        }
    }

    // percent 0.0 ~ 1.0
    private void updateSpriteMask(float percent)
    {
        Transform spriteTm = theSpriteObj.transform.Find("Sprite Mask");

        if (spriteTm != null)
        {
            GameObject go = spriteTm.gameObject;
            SpriteMask sm = go.GetComponent<SpriteMask>();
            sm.size = new Vector2(1f, percent); // width: 1f, height: 0f ~ 1f.

            sm.updateSprites();
        }
        else
        {
            logWarning("cannot find sprite mask game object.");
        }
    }

    private void updateConsumeMaterialsPercent(float percent)
    {
        for (int i = 0; i < 3; i++)
        {
            string tm = "Consume Material " + (i + 1);

            updateSpriteMaskChildPos(percent, Const.Direction.Down, tm);
        }
    }

    /// <summary>
    /// Moves the target's "Sprite" child by percent units along the direction and zeroes the other
    /// axis. For example, Down with 0.3 gives (0, -0.3), and Up with -1 gives (0, -1).
    /// </summary>
    private void updateSpriteMaskChildPos(float percent, Const.Direction dir, string targetObjName = "Sprite Mask")
    {
        Transform tm = theSpriteObj.transform.Find(targetObjName);

        if (tm != null)
        {
            Transform spriteTm = tm.Find("Sprite");

            if (spriteTm != null)
            {
                Vector2 pos = Vector2.zero;

                switch (dir)
                {
                    case Const.Direction.Down:
                        pos.y = percent * -1f;
                        break;
                    case Const.Direction.Up:
                        pos.y = percent * 1f;
                        break;
                    case Const.Direction.Left:
                        pos.x = percent * -1f;
                        break;
                    case Const.Direction.Right:
                        pos.x = percent * 1f;
                        break;
                }

                spriteTm.localPosition = pos;
            }
            else
            {
                logWarning("cannot find sprite object!");
            }
        }
        else
        {
            logWarning("cannot find sprite mask game object.");
        }
    }

    private void showSpriteMask()
    {
        Transform spriteTm = theSpriteObj.transform.Find("Sprite Mask");

        if (spriteTm != null)
        {
            spriteTm.gameObject.SetActive(true);
        }
    }

    private void hideSpriteMask()
    {
        Transform spriteTm = theSpriteObj.transform.Find("Sprite Mask");

        if (spriteTm != null)
        {
            spriteTm.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the elapsed seconds since the last generation divided by 14400, capped at 100%. For
    /// example, 7200 s shows "50%". When flipped, the text's negative x scale cancels the parent's
    /// flip and it is moved to x = -1.3.
    /// </summary>
    private void updatePercentText()
    {
        Transform tm = theSpriteObj.transform.Find("Percent");

        if (tm != null)
        {
            tm.gameObject.SetActive(true);

            int elapsedSeconds = dataobj.getElapsedSecondsFromLastGenerateMaterialTime();
            float rate = (float)elapsedSeconds / 14400f;

            if (rate > 1f)
            {
                rate = 1f;
            }

            string txt = Mathf.RoundToInt(rate * 100f) + "%";

            MyUtils.changeText(tm, txt);

            // for equipment which has flip x
            bool bFlipX = dataobj.bFlipX;

            if (bFlipX)
            {
                Vector3 scale = tm.transform.localScale;
                scale.x = -Mathf.Abs(scale.x);
                tm.transform.localScale = scale;

                Vector3 pos = tm.transform.localPosition;
                pos.x = -1.3f;

                tm.transform.localPosition = pos;
            }
        }
    }

    // create lost material.
    private IEnumerator createMaterial(ItemMaterial.Type matType, float delay = 0f)
    {
        yield return new WaitForSeconds(delay);

        ItemMaterial im = gameScene.createLostMaterial(matType);

        // make the item pop up.
        Vector3 pos = transform.position;

        im.transform.position = pos;

        im.setTriggerFlag(false);
        im.jumpRandomly(new Vector2(0f, -0.5f), 1f);

        SoundManager.playJump();
    }

    public void blink()
    {
        if (!bBlink)
        {
            bBlink = true;

            StartCoroutine(processBlink());
        }
    }

    /// <summary>
    /// Alternates white and light red every 0.2 s for 2 s, starting with white, for 10 steps. It
    /// ends on white and clears bBlink so blink can run again.
    /// </summary>
    private IEnumerator processBlink(float duration = 2f)
    {
        float blnikElapsedTime = 0f;
        float interval = 0.2f;
        int index = 0;
        while (blnikElapsedTime < duration) 
        {
            Color col = MyColor.white;
            if (index % 2 == 1)
            {
                col = new Color32(255, 127, 127, 255);
            }

            MyUtils.setColor(gameObject, col);

            yield return new WaitForSeconds(interval);
            blnikElapsedTime += interval;
            index++;
        }

        MyUtils.setColor(gameObject, Color.white);

        bBlink = false;
    }

    /// <summary>
    /// Inserts or overwrites the monster's distance by guid.
    /// </summary>
    public void setBetweenDistance(Monster m, float distance)
    {
        string guid = m.guid;

        if (tmpBetweenDistance.ContainsKey(guid))
        {
            tmpBetweenDistance[guid] = distance;
        }
        else
        {
            tmpBetweenDistance.Add(guid, distance);
        }
    }

    public float getBetweenDistance(Monster m)
    {
        string guid = m.guid;

        if (tmpBetweenDistance.ContainsKey(guid))
        {
            return tmpBetweenDistance[guid];
        }
        else
        {
            return 999999f;
        }
    }

    /// <summary>
    /// Removing a guid that is not present leaves the dictionary unchanged.
    /// </summary>
    public void clearBetweenDistance(Monster m)
    {
        string guid = m.guid;

        tmpBetweenDistance.Remove(guid);
    }

    /// <summary>
    /// Uses the sprite object's bounds. It warns on a zero width or height but still returns that
    /// size, and falls back to the base size when there is no sprite object.
    /// </summary>
    override public Vector2 getSize()
    {
        if (theSpriteObj != null)
        {
            Vector2 sz = MyUtils.getBoundarySize(theSpriteObj);

            if (sz.x == 0f || sz.y == 0f)
            {
                MyObject.logWarning("the size is incorrect! " + this + ", size: " + sz);
            }

            return sz;
        }
        else
        {
            return base.getSize();
        }
    }
}
