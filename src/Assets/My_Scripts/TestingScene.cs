/*
 * Sets up a sandbox scene. Awake enforces a single instance and covers the area with dirt tiles.
 * Start creates a player that the main camera follows, and testing opens the testingSV dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestingScene : MyScene
{
    public const float MOVE_DISTANCE = 0.3f;

    #region private variables
    private Vector2 moveOffset = Vector2.zero;

    #endregion

    #region Editor properties
    public MyDialog testingSV;
    #endregion

    #region Static methods, properties, enums, events, delegates

    /// <summary>
    /// Awake keeps the first instance and destroys the GameObject of any duplicate.
    /// </summary>
    public static TestingScene instance = null;

    #endregion

    #region Unity lifecycle

    protected override void Awake()
    {
        base.Awake();

        if (instance == null)
            instance = this;
        else if (instance != this)
            Destroy(gameObject);

        // Lays out a grid of 10 columns by 18 rows spaced 0.6 apart, with x from -2.8 to 2.6 and y
        // from -5.25 to 4.95. If the "tile_dirt" prefab is not found, no tiles are placed.
        for (int x = 0; x < 10; x++)
        {
            for (int y = 0; y < 18; y++)
            {
                GameObject prefab = MyUtils.getPrefab("tile_dirt");
                if (prefab != null)
                {
                    GameObject go = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
                    go.name = "Dirt";
                    go.transform.SetParent(transform);
                    float posX = -2.8f + (0.6f * x);
                    float posY = -5.25f + (0.6f * y);
                    go.transform.position = new Vector2(posX, posY);
                }
            }

        }
    }

    protected override void Start()
    {
        base.Start();
        initPlayer();
    }

    protected override void Update()
    {
        base.Update();
    }

    #endregion

    #region private methods

    private void initPlayer()
    {
        createPlayer();

        // 設定鏡頭追蹤的目標
        var cft = player.gameObject.AddComponent<MyCameraFollower>();
        cft.targetCamera = GameObject.Find("MainCamera");

        player.resetForAdventure(false);
        player.initPickRadius();
        // Speed is set on both the data object and the walk speed, so both hold 1.8.
        player.dataobj.speed = 1.8f;
        player.setWalkSpeed(1.8f);
        player.activate();
    }

    #endregion

    #region public methods

    protected override void detectKeyCode()
    {
        base.detectKeyCode();
    }

    protected override void testing()
    {
        base.testing();

        // After the base test step, slides the testing dialog in.
        testingSV.show(MyDialog.AnimationMode.Slide);
    }

    #endregion

}
