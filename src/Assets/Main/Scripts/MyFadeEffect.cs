/*
 * Pulses the object's opacity along a sine wave between minOpacity and maxOpacity. For example,
 * min 0.2 and max 1 give a centre of 0.6 with an amplitude of 0.4. One full cycle takes 2π/speed
 * seconds.
 */
using UnityEngine;


public class MyFadeEffect : MonoBehaviour {
  public float speed = 1f;
  public float maxOpacity = 1f;
  public float minOpacity = 0f; //should >= 0
  public bool bStopped = false;
  private float elapsedTime;


	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
    if (bStopped) {
      return;
    }
    if (gameObject.activeInHierarchy) {
      float opacityRange = (maxOpacity - minOpacity)/2f;
      float sineVal = Mathf.Sin (elapsedTime*speed);
      float opacity = (minOpacity + maxOpacity)/2f + opacityRange*sineVal;
      MyUtils.setOpacity (gameObject, opacity);
      // Time only advances while the object is active and not stopped, so the pulse picks up where
      // it left off.
      elapsedTime += Time.deltaTime;
    }
  }
}
