/*
 * On Start, adds a child named Shadow that copies the sprite in black, one sorting order behind
 * it. MyObject.initSortingOrder later keeps that child one order behind its owner.
 */
using UnityEngine;

//an utility to apply drop shadow to a sprite game object
public class MySpriteShadow : MonoBehaviour
{
    public enum Mode
    {
        Default,   //resolve the shadow
        TopDown,  // make the sprite looks like a top
    }

    public Mode mode;
    public float distance = 0.03f;
    public float topDownScale = 1.05f;

    // Use this for initialization
    void Start()
    {
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            GameObject go = new GameObject();
            go.name = "Shadow";
            SpriteRenderer sp = go.AddComponent<SpriteRenderer>();
            sp.sprite = sr.sprite;
            // Alpha 128 of 255 makes the copy half-transparent black.
            sp.color = new Color32(0, 0, 0, 128);
            sp.sortingOrder = sr.sortingOrder - 1;
            go.transform.SetParent(transform);
            go.transform.localScale = new Vector2(1, 1);
            go.transform.localRotation = Quaternion.Euler(0, 0, 0);

            if (mode == Mode.Default)
            {
                // Offsets the shadow in local space against the parent's z rotation, so it lands
                // distance below the sprite in world space: (0,-distance) at 0 degrees and
                // (-distance,0) locally at 90 degrees.
                float angle = transform.rotation.eulerAngles.z;
                float radian = MyUtils.angle2Radian(angle);
                float offsetX = -distance * Mathf.Sin(radian);
                float offsetY = -distance * Mathf.Cos(radian);
                go.transform.localPosition = new Vector2(offsetX, offsetY);
            }
            else {
                // TopDown centres an enlarged copy, so a dark rim shows around the sprite.
                go.transform.localScale = new Vector2(topDownScale, topDownScale);
                go.transform.localPosition = new Vector2(0, 0);
            }
        }
    }
}
