/*
 * Moves an object along x on every physics step: x decreases by speed times fixedDeltaTime, so a
 * negative speed moves it to the right, and nothing moves while bPaused is set. Its width is
 * measured on the first unpaused step. Once its x drops more than half that width below the left
 * screen edge, onResetPositionCB runs on every step until the owner moves or destroys it.
 */
using UnityEngine;

public class MyParallax : MonoBehaviour {

    public float speed = 1; // object speed
    public float marginX = 0; // add to right margin for appearing
    public float width = 0; // width of object

    public delegate void OnResetPosition(MyParallax para);
    public OnResetPosition onResetPositionCB;

    public bool bPaused = false;

    void Awake() {
        Camera cam = Camera.main;
        Vector3 pos = cam.ScreenToWorldPoint(new Vector3(0, 0, 0));
        pos.x = Mathf.Abs (pos.x) + marginX;

    }

	void FixedUpdate () {
        if (!bPaused) {
            Vector3 position = transform.position;
            position.x -= Time.fixedDeltaTime * speed;
            transform.position = position;

            if (width == 0) {
                Vector2 bound = MyUtils.getBoundarySize (gameObject);
                if (bound.x > 0) {
                    width = bound.x;
                } else {
                    width = MyUtils.getActualWidth(gameObject);
                    if (width == 0) {
                        width = GetComponent<Renderer> ().bounds.size.x;
                    }
                }
            }
            Camera cam = Camera.main;
            Vector2 camPos = cam.ScreenToWorldPoint (new Vector3(0, 0, 0));
            float border = width / 2;
            if (position.x < camPos.x - border) {
                onResetPositionCB (this);  
            }
        }
	}
}
