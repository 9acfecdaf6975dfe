/*
 * Pulses the object's scale between scale1 and scale2. If bSmooth is set at Start, two DOTween
 * tweens of interval seconds call each other endlessly; otherwise Update snaps between the two
 * values every interval seconds. bStopped only pauses the stepped mode.
 */
using UnityEngine;
using DG.Tweening;

//an utility to make a game object grow
public class MyScaleChanger : MonoBehaviour
{
    public float interval = 0.5f;

    public float scale1 = 1f;
    public float scale2 = 0.5f;

    public bool bStopped;

    public bool bSmooth;

    float elapsedTime = 0f;

    // Use this for initialization
    void Start()
    {
        if (bSmooth)
        {
            playScaleAnim1();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (bStopped)
        {
            return;
        }

        if (!bSmooth)
        {
            if (elapsedTime > interval)
            {
                float s = transform.localScale.x;
                // Uses an exact float compare, so a scale equal to neither value switches to
                // scale1 first.
                s = s == scale1 ? scale2 : scale1;


                transform.localScale = new Vector2(s, s);

                elapsedTime = 0f;
            }
            elapsedTime += Time.deltaTime;
        }
    }

    void playScaleAnim1()
    {
        transform
            .DOScale(new Vector2(scale1, scale1), interval)
            .SetEase(Ease.Linear)
            .OnComplete(playScaleAnim2)
        ;
    }
    void playScaleAnim2()
    {
        transform
            .DOScale(new Vector2(scale2, scale2), interval)
            .SetEase(Ease.Linear)
            .OnComplete(playScaleAnim1)
            ;
    }
}
