/*
 * Scrolls an object horizontally each frame by speed * deltaTime and wraps it to the other side
 * once it has fully left the world width. Awake replaces offset with minus half the world size, so
 * the left edge sits at -width/2. onResetPositionCB fires just before each wrap and may change the
 * object, because position and size are read again afterward. bPaused freezes it.
 */
using UnityEngine;

// a utility to make a local background scroll horizontally

public class MyParallax : MonoBehaviour
{
    public delegate void OnResetPosition(MyParallax para);

    public float speed = 1.0f;

    public Vector2 offset = Vector2.zero;

    public float marginX = 0f;

    public bool bPaused;

    public OnResetPosition onResetPositionCB;

    protected void Awake()
    {
        Vector2 screenSize = MyUtils.getWorldSize();
        offset = new Vector2(-screenSize.x / 2, -screenSize.y / 2);
    }

    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// Prefers MyObject.getSize so subclass overrides apply; otherwise it uses the raw bounds.
    /// </summary>
    Vector2 getSize()
    {
        MyObject obj = GetComponent<MyObject>();
        if (obj != null)
        {
            return obj.getSize();
        }
        else
        {
            return MyUtils.getBoundarySize(gameObject);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (bPaused)
        {
            return;
        }

        float moveX = Time.deltaTime * speed;
        Vector3 currPos = transform.position;
        currPos.x += moveX;

        Vector2 currentSize = getSize();
        float halfWidthOfMe = currentSize.x / 2 + marginX;
        Vector2 clippedSize = MyUtils.getWorldSize();
        // Take world width 10 (offset.x -5), object width 4 and no margin. Moving left, it wraps
        // once x < -7 and lands at 2 + 0 - 5 + 10 = 7. Moving right, it wraps once x > 7 and lands
        // at -7. Speed 0 never wraps.
        if (speed < 0 && currPos.x < -halfWidthOfMe + offset.x)
        {
            if (onResetPositionCB != null)
            {
                onResetPositionCB(this);
            }

            currPos = transform.position;
            currentSize = getSize();
            halfWidthOfMe = currentSize.x / 2 + marginX + offset.x;
            currPos.x = halfWidthOfMe + clippedSize.x;
        }
        else if (speed > 0 && currPos.x > clippedSize.x + halfWidthOfMe + offset.x)
        {
            if (onResetPositionCB != null)
            {
                onResetPositionCB(this);
            }

            currPos = transform.position;
            currentSize = getSize();
            halfWidthOfMe = currentSize.x / 2 + marginX - offset.x;
            currPos.x = -halfWidthOfMe;
        }

        transform.position = currPos;
    }
}
