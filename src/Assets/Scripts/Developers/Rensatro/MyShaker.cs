using UnityEngine;

//an utility to make a game object fluctuating in one of the directions: vertical, horizontal
public class MyShaker : MonoBehaviour
{
    private const float FRAME_RATE = 60f;   // distance is the step of a frame at this rate

    public enum Direction
    {
        Horizontal,
        Vertical
    };

    public float speed = 5f;
    public float distance = 1f;
    public float delay;

    public Direction direction;

    public GameObject boundary;     //the object size will limit the moving of the obj base on it

    public bool bStopped;

    float elapsedTime = 0f;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (bStopped)
        {
            return;
        }

        // axis is always 1.
        float axis = 1f;

        // The sine gives an oscillating velocity. Multiplying by deltaTime * 60 keeps the
        // per-second motion independent of frame rate. delay shifts the phase rather than waiting.
        // The period is 2π / speed, about 1.26 s for speed 5.
        float f = Mathf.Sin((elapsedTime + delay) * speed) * Time.deltaTime * FRAME_RATE;
        float x = transform.position.x;
        float y = transform.position.y;

        float offset = f * distance * axis;
        RectTransform rectTransform = GetComponent<RectTransform>();
        // Objects without a RectTransform move a hundredth as far for the same distance.
        if (rectTransform == null)
        {
            offset = offset/ 100f;
        }

        if (direction == Direction.Horizontal)
        {
            x += offset;
        }
        else
        {
            y += offset;
        }

        // Clamps only along the moving axis. pleft and ptop are the lower limits, pright and pbot
        // the upper ones, each inset by half the object's size.
        if (boundary != null)
        {
            Vector2 mySize = MyUtils.getBoundarySize(this);
            Vector2 parentSize = MyUtils.getBoundarySize(boundary);
            if (direction == Direction.Horizontal)
            {
                float w = mySize.x;
                float pw = parentSize.x;
                float pleft = boundary.transform.position.x - pw / 2;
                float pright = boundary.transform.position.x + pw / 2;
                if (x < pleft + w / 2)
                {
                    x = pleft + w / 2;
                }
                else if (x > pright - w / 2)
                {
                    x = pright - w / 2;
                }
            }
            else
            {
                float h = mySize.y;
                float ph = parentSize.y;
                float ptop = boundary.transform.position.y - ph / 2;
                float pbot = boundary.transform.position.y + ph / 2;
                if (y < ptop + h / 2)
                {
                    y = ptop + h / 2;
                }
                else if (y > pbot - h / 2)
                {
                    y = pbot - h / 2;
                }
            }
        }

        // Assigning a Vector2 sets z to 0.
        transform.position = new Vector2(x, y);

        elapsedTime += Time.deltaTime;

    }

}
