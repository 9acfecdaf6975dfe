/*
 * A debugging component. On each left click it casts a 3D physics ray from the main camera through
 * the mouse and logs what it hit; it also logs Unity's OnMouseDown callback.
 */
using UnityEngine;

public class TestObject : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        if (Input.GetMouseButtonDown(0)) {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            // Physics.Raycast only finds 3D colliders, so 2D colliders produce a miss here.
            bool isHit = Physics.Raycast(ray, out hit);
            MyUtils.log("============ click! " + this + ", hit? " + isHit);
            if (isHit) {
                MyUtils.log("Name = " + hit.collider.name);
                MyUtils.log("Tag = " + hit.collider.tag);
                MyUtils.log("Hit Point = " + hit.point);
                MyUtils.log("Object position = " + hit.collider.gameObject.transform.position);
                MyUtils.log("--------------");
            }
        }
	}

    void OnMouseDown() {
        MyUtils.log(">>> on mouse down..." + this);
    }
}
