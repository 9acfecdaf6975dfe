/*
 * Base component for clickable scene objects. It turns mouse input into down, up, click,
 * double-click, right-click and long-press callbacks, and adds size and area helpers, depth
 * sorting by height, DOTween jumps, collider toggles and a registry of temporary coroutines. Input
 * arrives through one of two paths: Unity's collider mouse messages, or, when
 * _bDetectClickingByCheckMousePos is set, button polling in Update tested against
 * getResponsibleArea. Both paths share bPressed, bClicking and clickingCoroutine, so didMouseDown
 * must run before didMouseUp, and a second release within 0.3 s of a click becomes a double click.
 * Subclasses extend it by overriding the virtual did* hooks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class MyObject : MonoBehaviour
{
    public delegate void OnMouseDownDelegate(MyObject myobj);
    public delegate void OnMouseMoveDelegate(MyObject myobj);
    public delegate void OnMouseUpDelegate(MyObject myobj);
    public delegate void OnClickDelegate(MyObject myobj);
    public delegate void OnRightClickDelegate(MyObject myobj);
    public delegate void OnDoubleClickDelegate(MyObject myobj);
    public delegate void OnLongPressedDelegate(MyObject myobj);
    public delegate void OnJumpDelegate(MyObject myobj);
    
    /// <summary>
    /// Callbacks are optional: each hook that raises one checks it for null first, and a multicast
    /// delegate reaches every attached handler.
    /// </summary>
    public OnMouseDownDelegate onMouseDownCB;
    public OnMouseMoveDelegate onMouseMoveCB;
    public OnMouseUpDelegate onMouseUpCB;
    public OnClickDelegate onClickCB;
    public OnRightClickDelegate onRightClickCB;
    public OnDoubleClickDelegate onDoubleClickCB;
    public OnLongPressedDelegate onLongPressCB;
    public OnJumpDelegate onJumpCB;

    public int custValue;
    public string custStr;

    /// <summary>
    /// Seconds the button has been held. It grows only during a press while no AdventureScene
    /// instance exists, and didMouseUp resets it to 0.
    /// </summary>
    private float pressedTime = 0f;
    /// <summary>
    /// Selects the input path. False uses Unity's OnMouseDown, OnMouseUp and OnMouseUpAsButton
    /// messages, which need a collider. True polls buttons in Update and tests the pointer against
    /// getResponsibleArea.
    /// </summary>
    protected bool _bDetectClickingByCheckMousePos = false;
    /// <summary>
    /// Switch for the polled path in Update only; the collider messages below do not check it.
    /// </summary>
    protected bool _bDetectClickEvent = true;

    /// <summary>
    /// bClicking is true during the 0.3 s window after a click, bPressed between mouse down and up,
    /// and bLongPressTriggered limits the long press to once per press.
    /// </summary>
    protected bool bClicking;
    protected bool bPressed;
    protected bool bLongPressTriggered;
    /// <summary>
    /// Handle to the running clickingTimeout, so the next release can cancel it before choosing
    /// between click and double click.
    /// </summary>
    protected IEnumerator clickingCoroutine;

    protected virtual void Awake()
    {

    }

    protected virtual void Start()
    {

    }

    protected virtual void FixedUpdate()
    {
        
    }

    protected virtual void Update()
    {
        // While held, the long press fires once after 0.5 s of summed frame time, about 30 frames
        // at 60 fps. It is skipped entirely while an AdventureScene instance exists, but
        // didMouseMove still runs every frame.
        if (bPressed)
        {
            if (AdventureScene.instance == null)
            {
                pressedTime += Time.deltaTime;
                if (pressedTime >= 0.5f && !bLongPressTriggered)
                {
                    bLongPressTriggered = true;
                    didLongPressed();
                }
            }
            didMouseMove();
        }

        if (_bDetectClickEvent)
        {
            if (_bDetectClickingByCheckMousePos)
            {
                // A press counts only if it starts inside the area and not over GUI; the release
                // is accepted anywhere as long as this object recorded the press.
                if (Input.GetButtonDown("Fire1") && !MyUtils.isClickingGUI() && isMousePosInside())
                {
                    didMouseDown();
                }

                if (bPressed && Input.GetButtonUp("Fire1"))
                {
                    didMouseUp();

                    // Cancelling the timeout first keeps an old coroutine from clearing bClicking
                    // mid-decision. A first release reports a click and opens the 0.3 s window; a
                    // release inside that window reports a double click instead, so a double click
                    // yields a click followed by a double click.
                    stopClickingCoroutine();
                    if (!bClicking)
                    {
                        didClick();
                        bClicking = true;

                        startClickingCoroutine();
                    }
                    else
                    {
                        didDoubleClick();
                        bClicking = false;
                    }
                }
            }

            // The right button is handled only on Steam builds and only when polling. It shares
            // bPressed with the left button and produces mouse down, mouse up and right click,
            // with no click timing.
            if (GameManager.isPlatformSteam() && _bDetectClickingByCheckMousePos)
            {
                if (Input.GetMouseButtonDown(1) && !MyUtils.isClickingGUI() && isMousePosInside())
                {
                    didMouseDown();
                }

                if (bPressed && Input.GetMouseButtonUp(1))
                {
                    didMouseUp();
                    didRightClick();
                }
            }
        }
    }

    public bool isValid
    {
        // Unity overloads == so a destroyed object compares equal to null; this turns false once
        // the component or its GameObject is destroyed, even though the C# reference is still set.
        get { return this != null && gameObject != null && transform != null; }
    }

    /// <summary>
    /// Tests the pointer position from MyUtils.getMousePos against getResponsibleArea(), using
    /// Rect.Contains from the rect's min corner across its size.
    /// </summary>
    bool isMousePosInside()
    {
        Vector2 mousePos = MyUtils.getMousePos();
        Rect area = getResponsibleArea();
        return area.Contains(mousePos);
    }

    public void detectClickEvent(bool bEnable)
    {
        _bDetectClickEvent = bEnable;
    }

    /// <summary>
    /// Collider path: Unity sends this only when the pointer presses this object's collider. It is
    /// ignored in polling mode or while the GUI is being clicked.
    /// </summary>
    protected virtual void OnMouseDown()
    {
        if (!MyUtils.isClickingGUI() && !_bDetectClickingByCheckMousePos)
        {
            didMouseDown();
        }
    }

    /// <summary>
    /// A release is passed on only if a down was recorded, so a press that began on GUI produces no
    /// mouse up here.
    /// </summary>
    protected virtual void OnMouseUp()
    {
        if (!_bDetectClickingByCheckMousePos)
        {
            if (bPressed)
            {
                didMouseUp();
            }
        }
    }

    /// <summary>
    /// Unity calls this only when the button is released over the same collider that got the press.
    /// It uses the same click and double-click window as the polled path.
    /// </summary>
    protected virtual void OnMouseUpAsButton()
    {
        if (!MyUtils.isClickingGUI() && !_bDetectClickingByCheckMousePos)
        {
            stopClickingCoroutine();
            if (!bClicking)
            {
                didClick();
                bClicking = true;

                startClickingCoroutine();
            }
            else
            {
                didDoubleClick();
                bClicking = false;
            }
        }
    }

    protected virtual void didMouseDown()
    {
        // Resets long-press state so every new press can trigger it again.
        bPressed = true;
        bLongPressTriggered = false;

        if (onMouseDownCB != null)
        {
            onMouseDownCB(this);
        }
    }

    protected virtual void didMouseMove()
    {
        
    }

    protected virtual void didMouseUp()
    {
        // Clearing bPressed stops the long-press and move handling in Update, and pressedTime
        // restarts from 0 for the next press.
        bPressed = false;
        pressedTime = 0f;

        if (onMouseUpCB != null)
        {
            onMouseUpCB(this);
        }
    }

    protected virtual void didClick()
    {
        if (onClickCB != null)
        {
            onClickCB(this);
        }
    }

    protected virtual void didRightClick()
    {
        if (onRightClickCB != null)
        {
            onRightClickCB(this);
        }
    }

    protected virtual void didDoubleClick()
    {
        if (onDoubleClickCB != null)
        {
            onDoubleClickCB(this);
        }
    }

    protected virtual void didLongPressed()
    {
        if (onLongPressCB != null)
        {
            onLongPressCB(this);
        }
    }

    /// <summary>
    /// Coroutines cannot start on an inactive GameObject, so in that case the window closes at once
    /// and the next release is a plain click again.
    /// </summary>
    void startClickingCoroutine()
    {
        if (gameObject.activeInHierarchy)
        {
            clickingCoroutine = clickingTimeout();
            StartCoroutine(clickingCoroutine);
        }
        else
        {
            bClicking = false;
        }
    }

    void stopClickingCoroutine()
    {
        if (clickingCoroutine != null)
        {
            StopCoroutine(clickingCoroutine);
            clickingCoroutine = null;
        }
    }

    /// <summary>
    /// Closes the double-click window 0.3 s after a click, unless stopClickingCoroutine cancels it
    /// first.
    /// </summary>
    IEnumerator clickingTimeout()
    {
        yield return new WaitForSeconds(0.3f);

        bClicking = false;
    }

    public virtual bool isVisible
    {
        get { return isValid && gameObject.activeInHierarchy; }
    }

    public virtual Vector2 getSize()
    {
        // Warns on a zero width or height but still returns the value, so getResponsibleArea can
        // end up with an empty rect.
        Vector2 size = MyUtils.getBoundarySize(this);
        if (size.x == 0f || size.y == 0f)
        {
            logWarning("the size is incorrect! " + this + ", size: " + (Vector2)size);
        }
        return size;
    }

    //support for object which has different center points for sort in parallel 
    public virtual Vector2 getCenterBottomPos()
    {
        // Assumes the transform sits at the vertical middle of the bounds: position y 2 with
        // height 1 gives a bottom y of 1.5. Returns (0,0) once the object or its transform is
        // gone.
        Vector2 posBottom = Vector2.zero;
        if (this != null && transform != null)
        {
            posBottom = (Vector2)transform.position;
            float height = getSize().y;
            posBottom.y -= height / 2.0f;
        }

        return posBottom;
    }

    public virtual Vector2 getActualCenter()
    {
        // Moves the centre from the boundary box toward the sprite's own height. Boundary height 2
        // and sprite height 1 shift y by -1 + 0.5 = -0.5, giving the middle of a sprite that rests
        // on the box bottom.
        Vector2 pos = Vector2.zero;
        if (this != null && transform != null)
        {
            pos = (Vector2)transform.position;
            float y1 = getSize().y;
            float y2 = MyUtils.getSpriteActualSize(this).y;
            pos.y += -y1 / 2.0f + y2 / 2.0f;
        }

        return pos;
    }

    public virtual Rect getResponsibleArea()
    {
        return getResponsibleArea(Vector2.zero, Vector2.zero);
    }

    public virtual Rect getResponsibleArea(Vector2 posOffset, Vector2 sizeOffset)
    {
        // The rect's min corner is the bottom centre moved left by half the width. sizeOffset
        // grows the rect up and to the right, and posOffset shifts it. For example, bottom centre
        // (3,1) and size (2,4) give a rect from (2,1) to (4,5).
        Vector2 corner = getCenterBottomPos();
        Vector2 size = getSize() + sizeOffset;

        float posX = corner.x - size.x / 2.0f;
        float posY = corner.y;
        Vector2 pos = new Vector2(posX, posY) + posOffset;

        return new Rect(pos, size);
    }

    public virtual int initSortingOrder(int offset = 0)
    {
        // Lower objects get higher orders and draw in front: world height 10 and bottom y 2 give
        // (10-2)*300 = 2400. The cast truncates, so objects within 1/300 unit of each other can
        // share an order.
        Vector2 worldSize = MyUtils.getWorldSize();

        Vector2 posBottom = getCenterBottomPos();
        float y = posBottom.y;

        int newOrder = (int)((worldSize.y - y) * 300) + offset;
        setSortingOrder(newOrder);
        // A child named Shadow, as MySpriteShadow creates, is kept one order behind its owner.
        if (GetComponent<MySpriteShadow>() != null)
        {
            //find if has child "Shadow" then setSortingOrder for it
            Transform spriteTrans = transform.Find("Shadow");
            if (spriteTrans != null)
            {
                MyUtils.setSortingOrder(spriteTrans, newOrder - 1);
            }
        }

        return newOrder;
    }

    public virtual void setSortingOrder(int z)
    {
        MyUtils.setSortingOrder(this, z);
    }

    public virtual int getSortingOrder()
    {
        return MyUtils.getSortingOrder(this);
    }

    public bool chance(int successNum)
    {
        bool result = MyUtils.chance(successNum);
        return result;
    }

    public void jumpRandomly()
    {
        jumpRandomly(Vector2.zero, 1);
    }

    public void jumpRandomly(float power)
    {
        jumpRandomly(Vector2.zero, power);
    }

    public void jumpRandomly(Vector2 offset, float power = 1f)
    {
        jumpRandomly(offset, power, power);
    }

    public void jumpRandomly(Vector2 offset, float powerX, float powerY)
    {
        // Adds random horizontal drift in -0.5..0.5 and mostly downward vertical drift in
        // -0.5..0.2, each scaled per axis, plus the fixed offset. powerY also sets the arc height.
        float offsetX = MyUtils.randomWithin(-0.5f, 0.5f) * powerX;
        float offsetY = MyUtils.randomWithin(-0.5f, 0.2f) * powerY;
        offsetX += offset.x;
        offsetY += offset.y;

        jump(offsetX, offsetY, powerY);
    }

    public void jumpByDirection(Const.Direction dir = Const.Direction.None, float power = 1f)
    {
        // None picks left or right with a 50% chance. The jump moves power units sideways with an
        // arc height of 0.8*power.
        float random = 1f;
        if (dir == Const.Direction.None)
        {
            random = MyUtils.chance(50) ? 1 : -1;   //1 or -1
        }
        else if (dir == Const.Direction.Left)
        {
            random = -1;
        }
        else if (dir == Const.Direction.Right)
        {
            random = 1;
        }

        float offsetX = 1 * power * random;

        jump(offsetX, 0, power);
    }

    public void jumpFromPos(Vector2 fromPos, float distance = 1f, float power = 0.5f)
    {
        // The landing point lies distance away from the current position, along the angle from
        // fromPos to it, so the object hops away from fromPos.
        Vector2 p1 = transform.position;
        float angle = MyUtils.getAngle(fromPos, p1);
        Vector2 p2 = MyUtils.getPosWithAngleFromPos(p1, angle, distance);
        float offsetX = p2.x - p1.x;
        float offsetY = p2.y - p1.y;

        jump(offsetX, offsetY, power);
    }

    public void jump(float offsetX = 0f, float offsetY = 0f, float power = 1f)
    {
        if (isValid)
        {
            // Offsets are relative to the current world position. The endpoint is built in 2D, so
            // DOJump receives it with z = 0.
            Vector2 endPos = (Vector2)transform.position + new Vector2(offsetX, offsetY);
            jumpTo(endPos, power);
        }
    }

    public void jumpTo(Vector2 endPos, float power = 1f)
    {
        if (isValid)
        {
            // Makes one DOTween arc of height 0.8*power over 0.5 s at constant speed. afterJump
            // runs on completion, so onJumpCB fires only for jumps that finish.
            float height = 0.8f * power;
            int jumps = 1;
            float duration = 0.5f;
            transform
            .DOJump(endPos, height, jumps, duration, false)
            .SetEase(Ease.Linear)
            .OnComplete(afterJump);
        }
    }

    protected virtual void afterJump()
    {
        if (onJumpCB != null)
        {
            onJumpCB(this);
        }
    }

    public virtual void setVisible(bool bShowIt)
    {
        gameObject.SetActive(bShowIt);
    }

    public virtual void setTriggerFlag(bool value)
    {
        Collider2D col = GetComponent<Collider2D>();
         if (col != null)
         {
            col.isTrigger = value;
         }
    }

    public virtual bool isTriggerable()
    {
        Collider2D col = GetComponent<Collider2D>();
        if (col != null)
        {
            return col.isTrigger;
        }

        return false;
    }

    protected virtual void removeCollider()
    {
        Collider2D col = GetComponent<Collider2D>();
        if (col != null)
        {
            // Destroy takes effect at the end of the frame, so GetComponent can still find this
            // collider within the same frame.
            Destroy(col);
        }
    }

    public virtual void enableCollider()
    {
        Collider2D col = GetComponent<Collider2D>();
        if (col != null)
        {
            col.enabled = true;
        }
    }

    public void restoreColliderAfter(float delay)
    {
        // Re-enables the collider after delay seconds through MyUtils.delayProcess, run on this
        // object.
        delayProcess(delay, enableCollider);
    }

    public virtual void disableCollider()
    {
        Collider2D col = GetComponent<Collider2D>();
        if (col != null)
        {
            col.enabled = false;
        }
    }

    protected Coroutine delayProcess(float delay, MyUtils.MyCallback callback)
    {
        return MyUtils.delayProcess(delay, callback, this);
    }

    /// <summary>
    /// Coroutines stored under caller-chosen keys so they can be stopped together. The map is
    /// created lazily on the first add.
    /// </summary>
    protected Dictionary<string, Coroutine> tmpCoroutines;

    protected Dictionary<string, Coroutine> getTmpCoroutines()
    {
        return tmpCoroutines;
    }
        
    public void addTempCoroutine(string guid, Coroutine aCoroutine)
    {
        if (tmpCoroutines == null)
        {
            tmpCoroutines = new Dictionary<string, Coroutine>();
        }
        // Dictionary.Add throws on a duplicate key, so each guid can be registered only once until
        // it is removed.
        tmpCoroutines.Add(guid, aCoroutine);
    }

    public void removeTempCoroutine(string guid)
    {
        if (tmpCoroutines != null)
        {
            // Only forgets the entry; the coroutine itself keeps running.
            tmpCoroutines.Remove(guid);
        }
    }

    public void clearAllTempCoroutines()
    {
        if (tmpCoroutines != null)
        {
            // Null entries are skipped when stopping, then the map is emptied so old keys can be
            // reused.
            foreach (Coroutine aCoroutine in tmpCoroutines.Values)
            {
                if (aCoroutine != null)
                {
                    StopCoroutine(aCoroutine);
                }
            }
            tmpCoroutines.Clear();
        }
    }

    public void removeAllChildren()
    {
        MyUtils.removeAllChildren(gameObject);
    }

    public bool removeChild(GameObject parent, string childName)
    {
        return MyUtils.removeChild(parent, childName);
    }

    public void setDetectClickingMethod(bool bByMouse)
    {
        // True switches to polled clicking in Update; false uses the collider mouse messages.
        _bDetectClickingByCheckMousePos = bByMouse;
    }

	//=== convenient debug functions

	public static void log(string str)
	{
		MyUtils.log (str);
	}

	public static void logWarning(string str)
	{
		MyUtils.logWarning (str);
	}

	public static void logError(string str)
	{
		MyUtils.logError(str);
	}
}
