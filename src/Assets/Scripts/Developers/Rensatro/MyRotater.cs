/*
 * Rotates the object about z in fixed steps on a coroutine. After delay, every 0.03 s it turns by
 * speed degrees (negative when clockwise), around its own pivot or around anchorPoint, and reports
 * the angle to onUpdateCB. begin restarts the coroutine, stop ends the loop after its current
 * wait, and resume clears the flag and restarts, waiting the delay again.
 */
using UnityEngine;
using System.Collections;

//an utility to make a game object rotating
public class MyRotater : MonoBehaviour
{
    private const float INTERVAL = 0.03f;

    public delegate void OnUpdateCallback(float angle);

    public float speed = 1.0f;

    public bool bClockwise = true;

    public float delay = 0f;

    /// <summary>
    /// Sentinel value: the anchor is used only when both coordinates are above -9999.
    /// </summary>
    public Vector2 anchorPoint = new Vector2(-9999f, -9999f);

    public OnUpdateCallback onUpdateCB;

    private bool bStopped;

    float angle = 0f;

    IEnumerator theCoroutine;

    // Use this for initialization
    void Start()
    {
        begin();
    }

    public void begin()
    {
        if (theCoroutine != null) {
            StopCoroutine(theCoroutine);
            theCoroutine = null;
        }

        theCoroutine = process();
        StartCoroutine(theCoroutine);
    }

    IEnumerator process()
    {
        yield return new WaitForSeconds(delay);

        while (!bStopped)
        {
            // Gives at most one step per frame, roughly 33 steps per second, so speed 1 turns
            // about 33 degrees per second.
            yield return new WaitForSeconds(INTERVAL);

            if (anchorPoint.x > -9999f && anchorPoint.y > -9999f)
            {
                transform.RotateAround(anchorPoint, Vector3.forward, bClockwise ? -speed : speed);

                // Around an anchor, the angle is read back from eulerAngles and stays in 0..360;
                // otherwise it accumulates without wrapping.
                Vector3 ea = transform.eulerAngles;
                angle = ea.z;
            }
            else
            {
                angle += bClockwise ? -speed : speed;
                transform.rotation = Quaternion.Euler(0, 0, angle);
            }

            if (onUpdateCB != null)
            {
                onUpdateCB(angle);
            }
        }
    }

    public void stop()
    {
        bStopped = true;
    }

    public void resume()
    {
        bStopped = false;
        begin();
    }
}
