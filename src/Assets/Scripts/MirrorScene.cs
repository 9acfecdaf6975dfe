/*
 * A timed memory mini-game: a 7x7 grid of barrels is built, gems are hidden in some, the contents
 * are shown enlarged during a short countdown, then hidden while the player gets a second
 * countdown to open barrels. Each tick drives both phases by decrementing remainTime. When it
 * reaches zero, the first switch calls startGame and the next calls gameOver. gameOver credits the
 * picked gems and returns to "GameScene" once its alert is dismissed. Start calls restart, which
 * rebuilds barrels and reveals them. Barrels call back into the scene for triggering, removal and
 * player lookup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class MirrorScene : MyScene
{
    public const float MOVE_DISTANCE = 0.3f;
    /// <summary>
    /// Side length of the barrel grid: 7 gives 49 barrels placed at -3..3 on both axes, one GAP
    /// apart.
    /// </summary>
    public const int ROCKS_DIMENSION = 7;
    
    const float BARREL_SCALE = 0.8f;
    const float GAP = 1f;

    /// <summary>
    /// Both durations are counted in ticks, since remainTime drops by one per tick.
    /// </summary>
    const int INIT_REMAIN_TIME = 3;
    const int PLAY_REMAIN_TIME = 10;
    const float GEM_SCALE = 0.3f;
    const float GEM_SCALE_BIG = 0.6f;
    
    /// <summary>
    /// MAX_GEMS is the gem budget across all barrels; GEM_CHANCE is the percent chance a new barrel
    /// gets one.
    /// </summary>
    const int MAX_GEMS = 10;
    const int GEM_CHANCE = 30;

    Vector2 moveOffset = Vector2.zero;

    public GameObject dirt;
    public GameObject starsPanel;

    public GameObject lblRemainTime;

    List<Barrel> barrels = new List<Barrel>();
    int remainTime = INIT_REMAIN_TIME;

    float elapsedTime;

    /// <summary>
    /// Decremented by feedBarrelWithGem; once it reaches zero, createBarrel stops adding gems.
    /// </summary>
    int remainGems = MAX_GEMS;
    /// <summary>
    /// Its parity decides which ticks spawn stars.
    /// </summary>
    int tickCount;
    /// <summary>
    /// Together these select the phase: countdown before play, play, then a finished game that
    /// ignores further zero ticks.
    /// </summary>
    bool bStartGame;
    bool bGameOver;
    public static MirrorScene instance = null;
    /// <summary>
    /// The first instance becomes the static instance; any later one destroys its own GameObject.
    /// </summary>
    protected override void Awake ()
    {
        base.Awake ();

        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }

        showPlayerInfo(true);
    }

    // Use this for initialization
    protected override void Start ()
    {
        base.Start ();

        SoundManager.playBGM("BGM_Mirror2");

        restart();
    }
    
    protected override void Update ()
    {
        base.Update ();
        
        elapsedTime += Time.deltaTime;
    }    
    
    public override bool isAbleToSaveData()
    {
        return false;
    }
    
    /// <summary>
    /// Back navigation is refused with a growl and an error sound.
    /// </summary>
    public override void doBack()
    {
        growl("S_GROWL_BACK_FUNCTION_DISABLED");
        SoundManager.playError();
    }

    /// <summary>
    /// Anchors the countdown label to the top-left below the general toolbar, with a 60 maximum
    /// font size on large PC resolutions.
    /// </summary>
    protected override void initByResolution()
    {
        base.initByResolution();
        
        Vector2 screenSize = MyUtils.getScreenSize();
        
        int lblFontSize = GEM_CHANCE;
        if (GameManager.isResolutionLargeForPC())
        {
            lblFontSize = 60;
        }
        else if (GameManager.isResolutionSmallForPC())
        {
        }
        
        Text lblText = lblRemainTime.GetComponent<Text>();
        lblText.resizeTextMaxSize = lblFontSize;
        
        float margin = 10;
        float y = GameManager.getGeneralToolbarHeight();
        lblRemainTime.transform.position = new Vector2(margin, screenSize.y - y - margin);
    }
    
    /// <summary>
    /// tickCount is tested before it is incremented, so stars spawn on ticks 0, 2, 4 and so on.
    /// With INIT_REMAIN_TIME 3, the label counts 2, 1, 0 on the first three ticks, and the fourth
    /// tick calls startGame.
    /// </summary>
    protected override void tick()
    {
        base.tick();
        
        if (tickCount % 2 == 0)
        {
            createRandomStars();
        }
        
        tickCount++;
        if (remainTime > 0)
        {
            remainTime--;
            updateRemainTime();
        } else
        {
            if (!bStartGame)
                startGame();
            else if (bStartGame)
                gameOver();
        }
    }
    
    /// <summary>
    /// Gems are scaled to 0.6 and sorted 100 above their barrel, and the barrel is faded to 0.2
    /// opacity, so contents show through. Null content entries are skipped.
    /// </summary>
    void revealBarrelContent()
    {
        foreach (Barrel barrel in barrels)
        {
            List<GameObject> contents = barrel.getContents();
            int fromSortingOrder = barrel.getSortingOrder();
            foreach (GameObject content in contents)
            {
                if (content != null)
                {
                    content.SetActive(true);
                    content.transform.localScale = new Vector2(GEM_SCALE_BIG, GEM_SCALE_BIG);
    
                    Gem gem = content.GetComponent<Gem>();
                    gem.initSortingOrder(fromSortingOrder + 100);
                }
            }
            MyUtils.setOpacity(barrel.gameObject, 0.2f);
        }
    }
    
    /// <summary>
    /// This reverses revealBarrelContent: gems are deactivated, scaled back to 0.3 and sorted 100
    /// below the barrel, and the barrel becomes opaque again.
    /// </summary>
    void hideBarrelContent()
    {
        foreach (Barrel barrel in barrels)
        {
            List<GameObject> contents = barrel.getContents();
            int fromSortingOrder = barrel.getSortingOrder();
            foreach (GameObject content in contents)
            {
                if (content != null)
                {
                    content.SetActive(false);
                    content.transform.localScale = new Vector2(GEM_SCALE, GEM_SCALE);
                    Gem gem = content.GetComponent<Gem>();
                    gem.initSortingOrder(fromSortingOrder - 100);
                }
            }
            MyUtils.setOpacity(barrel.gameObject, 1);
        }
    }
    
    /// <summary>
    /// Counters are reset before generateBarrels because createBarrel draws on remainGems. The old
    /// barrels and player are destroyed so startGame can spawn a fresh player.
    /// </summary>
    void restart()
    {
        elapsedTime = 0;
        
        remainTime = INIT_REMAIN_TIME;
        remainGems = MAX_GEMS;
        tickCount = 0;
        bStartGame = false;
        bGameOver = false;
        
        updateRemainTime();
        
        foreach (Barrel barrel in barrels)
        {
            Destroy(barrel.gameObject);
        }
        barrels.Clear();
        
        if (player != null)
        {
            Destroy(player.gameObject);
            player = null;
        }
        generateBarrels();
        revealBarrelContent();
    }
    
    void startGame()
    {
        bStartGame = true;
        remainTime = PLAY_REMAIN_TIME;
        updateRemainTime();
        
        hideBarrelContent();
        
        initPlayer();
    }
    
    /// <summary>
    /// The bGameOver guard makes later zero ticks do nothing. Picked gems are added to the total
    /// and cleared before the alert, whose callback leaves the scene.
    /// </summary>
    void gameOver()
    {
        if (!bGameOver)
        {
            bGameOver = true;
            
            player.deactivate();
            
            int pickedGems = GameData.instance.getPickedGems();
            
            string msg = MyUtils.getString("S_TOTAL_PICKED_GEMS", pickedGems);
            
            GameData.instance.increaseGem(pickedGems);
            GameData.instance.clearPickedResource();
            
            alert(msg, backToShop);
        }
    }
    
    void backToShop()
    {
        Singleton<GameManager>.Instance.changeScene("GameScene", true);
    }
    
    void updateRemainTime()
    {
        string txt = MyUtils.getString("S_REMAIN_TIME") + ": <color='#f55'>" + remainTime + "</color>";
        
        MyUtils.changeText(lblRemainTime, txt);
    }

    /// <summary>
    /// The player spawns at the origin, which is the grid's center.
    /// </summary>
    void initPlayer()
    {
        Vector2 playerPos = Vector2.zero;
        createPlayer(playerPos);
        
        player.setScene(this);

        player.dataobj.speed = 5;
        player.setWalkSpeed(5);
        
        player.activate();
        
        if (GameManager.getResolutionType() != Const.ResolutionType.PC)
        {
            player.makeCameraFollow(false);
        }
    }
    
    /// <summary>
    /// The grid pass places gems at 30% per barrel until the 10-gem budget runs out, so with 49
    /// barrels it usually places all of them.
    /// </summary>
    void generateBarrels()
    {
        for (int row = 0; row < ROCKS_DIMENSION; row++)
        {
            for (int col = 0; col < ROCKS_DIMENSION; col++)
            {
                createBarrel(row, col);
            }
        }
        
        // add remaining gems if needed
        int fallbackRemainGems = 5;
        int limit = 10;
        while (remainGems > fallbackRemainGems)
        {
            for (int i = 0, cnt = remainGems - fallbackRemainGems; i < cnt; i++)
            {
                int idx = MyUtils.randomInt(barrels.Count);
                Barrel theBarrel = barrels[idx];
                if (!theBarrel.hasContent())
                {
                    feedBarrelWithGem(theBarrel);
                }
            }
            
            limit--;
            if (limit == 0)
                break;
        }
    }
    
    /// <summary>
    /// Returns null and adds nothing when Barrel.getInstance yields null. Otherwise the barrel is
    /// positioned, wired to scene callbacks, possibly fed a gem, and tracked in barrels.
    /// </summary>
    Barrel createBarrel(int row, int col)
    {
        Barrel barrel = Barrel.getInstance(this);
        if (barrel != null)
        {
            barrel.transform.SetParent(objectLayer);
            barrel.name = "Barrel-(" + col + "," + row + ")";
            barrel.transform.localScale = new Vector2(BARREL_SCALE, BARREL_SCALE);

            float width = MyUtils.getActualBoundarySize(barrel).y;
            
            Vector2 barrelSize = MyUtils.getActualBoundarySize(barrel);
            
            // Column 0 maps to x = -3 and column 6 to x = 3; rows map the same way onto y.
            float offsetX = -3 + GAP * col;
            float offsetY = -3 + GAP * row;

            float offsetZ = -1;
            barrel.transform.position = new Vector3(offsetX, offsetY, offsetZ);
            
            PolyNavAgent agent = barrel.GetComponent<PolyNavAgent>();
            if (agent != null)
                Destroy(agent);
            
            barrel.initSortingOrder(0);
            
            barrel.triggerCB = onTriggerOpenableObject;
            barrel.removeCB = removeOpenableObj;
            barrel.getPlayerCB = getPlayer;
            
            if (remainGems > 0 && MyUtils.chance(GEM_CHANCE))
            {
                feedBarrelWithGem(barrel);
            }
            
            barrels.Add(barrel);
            
            return barrel;
        }
        return null;
    }
    
    /// <summary>
    /// Each call adds exactly one gem, forces the Normal type and spends one unit of the budget.
    /// </summary>
    void feedBarrelWithGem(Barrel b)
    {
        b.generateGems(1);
        b.setupContents();
        
        b.type = Barrel.Type.Normal;
        
        remainGems--;
    }
    
    void onTriggerOpenableObject(OpenableObject obj)
    {
        makePlayerGoToTarget(obj.gameObject);
    }
    
    void removeOpenableObj(OpenableObject obj)
    {
        // The cast holds because createBarrel is the only place shown that registers this
        // callback.
        barrels.Remove((Barrel)obj);
    }
    
    /// <summary>
    /// Each call makes 100 attempts at 50%, so about 50 stars appear at random positions within
    /// worldSize centered on the origin. Each star is delayed by MyUtils.random(2f).
    /// </summary>
    void createRandomStars()
    {
        Vector2 boundarySize = MyUtils.getBoundarySize(dirt);
        Vector2 leftBottomPos = new Vector2(-worldSize.x / 2, -worldSize.y / 2);
        for (int i = 0; i < 100; i++)
        {
            if (MyUtils.chance(50))
            {
                float x = MyUtils.randomWithin(0, worldSize.x) + leftBottomPos.x;
                float y = MyUtils.randomWithin(0, worldSize.y) + leftBottomPos.y;
                
                Vector2 pos = new Vector2(x, y);
                float delay = MyUtils.random(2f);
                StartCoroutine(processCreateStar(pos, delay));
            }
        }
    }
    
    IEnumerator processCreateStar(Vector2 pos, float delay)
    {
        yield return new WaitForSeconds(delay);
        
        createStar(pos);
        
        yield return null;
    }
    
    public void createStar(Vector2 pos)
    {
        // The prefab is loaded on every call. If it is missing, no star appears.
        GameObject starPrefab = Resources.Load("Prefabs/Shine Animation", typeof(GameObject)) as GameObject;
        if (starPrefab != null)
        {
            GameObject starObj = Instantiate(starPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            starObj.transform.SetParent(starsPanel.transform);
            starObj.transform.localPosition = pos;
            int sortingOrder = 1;
            MyUtils.setSortingOrder(starObj, sortingOrder);
        }
    }
    
    /// <summary>
    /// The player jumps from the barrel's bottom-center with stun(-1) applied.
    /// </summary>
    public void barrelExplode(Barrel b)
    {
        Vector2 pos = b.getCenterBottomPos();

        player.jumpFromPos(pos, 2f, 1f);
        player.stun(-1);
    }
}
