/*
 * Turns repeated Fire1 presses into a power value from 0 to 100 that drains over time. The value
 * is shown as a pointer on a bar and exposed as a squared multiplier. Each frame, Update applies
 * decay, handles clicks and places the pointer. Every click also restarts a one-second idle
 * coroutine that zeros acceleration if no further click comes.
 */
using System.Collections.Generic;

using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


public class ClickingPowerPanel : MonoBehaviour {

    private const float MAX_POWER = 100f;
    private const float MAX_ACCELERATE = 10f;
    private const float POWER_DECREASE_FACTOR = 5f;
    private const float ACCELERATE_DECREASE_FACTOR = 0.85f;
    private const float ACCELERATE_INCR_PER_CLICK = 0.3f;

    private const float POINTER_OFFSET_X = 3f; // 靠近中心偏移的距离
    private const float POINTER_HALF_WIDTH = 32f/2f; // pointer寬度的一半

    private const float POWER_FACTOR_BASE = 40f;

    public GameObject progressBar;
    public GameObject pointer;

    private float power = 0f;
    private float accelerate = 0f;

    private IEnumerator idleCallCoroutine = null;
    


	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

        // Normal drain is 5 per second. Once accelerate/2 falls below that drain, the drain
        // becomes 0.85 × accelerate instead. For example, at dt 0.02 the drain is −0.1; with
        // accelerate at −1, −0.5 < −0.1, so power drops by 0.85 that frame.
        float powerD = -Time.deltaTime * POWER_DECREASE_FACTOR;
        if (accelerate / 2f < powerD) {
            powerD = accelerate * ACCELERATE_DECREASE_FACTOR;
        }
        power += powerD;
        if (power < 0) {
            power = 0;
            if (accelerate < 0) {
                accelerate = 0;
            }
        }

        
        // Acceleration sinks by 1 per second toward −10, so a click after a pause adds less power
        // or even subtracts it.
        if (accelerate > -MAX_ACCELERATE) {
            accelerate -= Time.deltaTime;
        }

		if (Input.GetButtonDown("Fire1")) {
            power += accelerate;
            accelerate += ACCELERATE_INCR_PER_CLICK;
            if (power > MAX_POWER)
            {
                power = MAX_POWER;
            }
            if (accelerate > MAX_ACCELERATE)
            {
                accelerate = MAX_ACCELERATE;
            }

            this.startCheckingIdle();
        }

        this.updatePointer();
	}

    private void updatePointer() {
        float factor = power / MAX_POWER;
        if (factor > 1f) {
            factor = 1f;
        }

        float progressWidth = MyUtils.getBoundarySize(progressBar).x;

        Vector3 pos = pointer.transform.localPosition;
        // Places the pointer's left edge so it sits slightly inward at both ends. Factor 0 gives x
        // = 3 − 16 = −13; factor 1 gives width − 19.
        pos.x = progressWidth * factor + (0.5f - factor) * 2f * POINTER_OFFSET_X - POINTER_HALF_WIDTH;
        pointer.transform.localPosition = pos;
    }

    public void reset() {
        power = 0f;
        accelerate = 0f;
    }

    public void startCheckingIdle() {

        this.stopCheckingIdle();
        idleCallCoroutine = this.processIdle();
        StartCoroutine(idleCallCoroutine);

    }

    public void stopCheckingIdle() {
        if (idleCallCoroutine != null) {
            this.StopCoroutine(idleCallCoroutine);
            idleCallCoroutine = null;
        }

    }

    public IEnumerator processIdle() {
        yield return new WaitForSeconds(1f);
        accelerate = 0f;
    }


    public float getPower () {
        return power;
    }

    public float getPowerFactor() {
        // A quadratic boost: power 0 gives 1, power 40 gives 2, and power 100 gives 1 + 2.5² =
        // 7.25.
        float factor = 1f + Mathf.Pow(power / POWER_FACTOR_BASE, 2);
        return factor;
    }
}
