/*
 * Shrinks the object linearly over duration seconds on a coroutine, after delay, and reports each
 * new scale to onUpdateCB. stop lets the loop end after its current wait. resume starts a new loop
 * only after the old one has ended; it waits the delay again and continues from the current scale.
 */
using UnityEngine;
using System.Collections;

//an utility to make a game object shrink
public class MyShrinker : MonoBehaviour
{
    private const float INTERVAL = 0.03f;

    public delegate void OnUpdateCallback(Vector2 scale);

    public float duration = 1;

    public float delay = 0f;

    public OnUpdateCallback onUpdateCB;

    private bool bStopped;

    private Coroutine routine;

    Vector2 scale = Vector2.one;

    float speedX = 1f;
    float speedY = 1f;

    // Use this for initialization
    void Start()
    {
        // The coroutine first yields on its delay, so the scale and speeds set below are ready
        // before the first step.
        routine = StartCoroutine(process());

        scale = transform.localScale;

        // Duration 1 gives round(1/0.03) = 33 steps, so a scale of 1 shrinks by about 0.0303 per
        // step.
        int totalFrames = Mathf.RoundToInt(duration / INTERVAL);
        speedX = scale.x / totalFrames;
        speedY = scale.y / totalFrames;
    }

    IEnumerator process()
    {
        yield return new WaitForSeconds(delay);

        while (!bStopped)
        {
            yield return new WaitForSeconds(INTERVAL);

            // Each axis is reduced only while it is positive; the loop keeps applying the scale
            // and calling back until stop.
            if (scale.x > 0)
            {
                scale.x -= speedX;
            }
            if (scale.y > 0)
            {
                scale.y -= speedY;
            }
            transform.localScale = scale;

            if (onUpdateCB != null)
            {
                onUpdateCB(scale);
            }
        }
        routine = null;
    }

    public void stop()
    {
        bStopped = true;
    }

    public void resume()
    {
        bStopped = false;
        if (routine == null)
        {
            routine = StartCoroutine(process());
        }
    }
}
