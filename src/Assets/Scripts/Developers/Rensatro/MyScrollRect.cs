/*
 * A ScrollRect that can scroll its content upward on its own. It stops that as soon as the user
 * starts dragging, then notifies onBeginDragCB. startAutoScrolling acts only when the content is
 * taller than the view, and it restarts any scroll already running.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MyScrollRect : ScrollRect
{
    private Coroutine autoScrollingCoroutine;
    private float autoScrollingSpeed = 1f;

    public OnBeginDragDelegate onBeginDragCB;

    public delegate void OnBeginDragDelegate();

    public override void OnBeginDrag(PointerEventData data)
    {
        base.OnBeginDrag(data);
        stopAutoScrolling();

        if (onBeginDragCB != null)
        {
            onBeginDragCB();
        }
    }

    public void startAutoScrolling(float speed = 1f, float delay = 2f)
    {
        autoScrollingSpeed = speed;

        // Heights come from sizeDelta, which equals the real height only when the anchors are not
        // stretched vertically.
        RectTransform trans = content;
        Vector2 size =  trans.sizeDelta;
        float contentHeight = size.y;

        trans = GetComponent<RectTransform>();
        size = trans.sizeDelta;
        float selfHeight = size.y;

        if (contentHeight > selfHeight)
        {
            float distance = contentHeight - selfHeight;
            if (autoScrollingCoroutine != null)
            {
                StopCoroutine(autoScrollingCoroutine);
            }
            autoScrollingCoroutine = StartCoroutine(processAutoScrolling(delay, distance));
        }
    }

    /// <summary>
    /// After delay, every 0.1 s it moves the content up by the current autoScrollingSpeed until the
    /// total reaches distance. Content 500 in a view of 300 at speed 1 takes 200 steps, about 20 s.
    /// The last step can overshoot distance by less than one speed unit.
    /// </summary>
    public IEnumerator processAutoScrolling(float delay, float distance)
    {
        if (distance > 0f)
        {
            yield return new WaitForSeconds(delay);

            float offsetY = 0f;
            while (offsetY < distance)
            {
                yield return new WaitForSeconds(0.1f);

                Vector3 pos = content.transform.localPosition;
                pos.y += autoScrollingSpeed;
                offsetY += autoScrollingSpeed;

                content.transform.localPosition = pos;
            }
        }
    }

    public void stopAutoScrolling()
    {
        if (autoScrollingCoroutine != null)
        {
            StopCoroutine(autoScrollingCoroutine);
            autoScrollingCoroutine = null;
        }
    }
}
