using UnityEngine;


/** 
//Sample code for creating a line using this class
GameObject lineObj = new GameObject ();
lineObj.AddComponent <MyDrawUILine> ();
*/
public class MyDrawUILine : MonoBehaviour {
  public Vector2 pointA = Vector2.zero; //set before using
  public Vector2 pointB = Vector2.zero; //set before using
  public float lineWidth = 3f;


  // Use this for initialization
  void Start () {
    // The points are read once here; changing them later does not move the line.
    Vector3 deltaVec = pointB - pointA;
    Sprite sprite = MyUtils.getSpriteFromSheet ("white_block");
    GameObject dotImgObj = MyUtils.createImageGameObject (sprite);
    RectTransform rt = dotImgObj.GetComponent <RectTransform> ();
    // The length is the distance between the points and the height is the line width, e.g. (0,0)
    // to (3,4) with width 3 gives 5 by 3.
    rt.sizeDelta = new Vector2 (deltaVec.magnitude, lineWidth);
    rt.pivot = new Vector2 (0f, 0.5f); //move pivot from (0.5, 0.5) to (0, 0.5)
	rt.position = pointA;
	// The angle of the segment in degrees: (0,0) to (0,1) gives 90.
	float zOffsetAngle = Mathf.Atan2 (deltaVec.y, deltaVec.x) * Mathf.Rad2Deg; //Quaternion.LookRotation: forward is z-axis, up is the y-axis
	rt.rotation = Quaternion.Euler (0, 0, zOffsetAngle);
    dotImgObj.transform.SetParent (transform);
    dotImgObj.transform.position = pointA;
  } //start
	
  
  // Update is called once per frame
  void Update () {
  }


  void OnGUI() {
  }
}
