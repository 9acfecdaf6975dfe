/*
 * Runs the ending credits: a credit panel scrolls upward while the goblin and sixteen clones of it
 * play out a timed routine. Awake stacks the credit items vertically, sizes the goblin for the
 * resolution, clones it into four rows of four and places every figure off screen. Each frame,
 * Update adds to elapsedTime and moves phase forward at fixed times. The steps are start tweens,
 * jumps, a circling coroutine and exits, mostly through DOTween, while animate swaps sprites and
 * facing based on the bFighting, bWalking and bTurning flags. After 85 s, reset rewinds and the
 * show loops. Fire1 leaves only once bReadyToLeave is set, which happens at Start for skippable
 * credits and otherwise at 80 s.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

public class TheEndScene : MyScene
{
    #region variables

    /// <summary>
    /// SHIFT_POS_Y is the credit scroll speed in units per second. JUMP_DISTANCE is the horizontal
    /// step of each hop. INTERVAL_FACTOR sets the sprite flip rate in animate, about 3.5 toggles
    /// per second.
    /// </summary>
    const float SHIFT_POS_Y = 50f;
    const float JUMP_DISTANCE = 50f;
    const float INTERVAL_FACTOR = 3.5f;
    const float PLAY_SPEED = 1f;

    public GameObject creditPanel;
    public GameObject lblText;
    public GameObject logoPanel;
    public GameObject studioLogo;
    public GameObject monstersPanel;
    public GameObject goblin;
    public GameObject lblTouchScreen;

    /// <summary>
    /// These are rows 0 to 3. Even rows start on the left and odd rows on the right, and walkCircle
    /// relies on each row holding four entries.
    /// </summary>
    List<GameObject> monsters1 = new List<GameObject>();
    List<GameObject> monsters2 = new List<GameObject>();
    List<GameObject> monsters3 = new List<GameObject>();
    List<GameObject> monsters4 = new List<GameObject>();
    Vector2 screenSize = Vector2.zero;

    float elapsedTime = 0f;
    /// <summary>
    /// This is the stacked height of the credit items, worked out in Awake; Update uses it to
    /// decide when the scroll wraps.
    /// </summary>
    float totalHeight = 0f;

    bool bWalking = false;
    bool bFighting = false;
    bool bTurning = false;
    bool bJumped = false;
    bool bReadyToLeave = false;

    /// <summary>
    /// Steps forward once per stage: 0→5 for the goblin and the four row entrances, then 6, 7, 8
    /// and 9 at 43, 50, 66 and 80 s. Only reset sets it back to 0.
    /// </summary>
    int phase = 0; // only for playing

    /// <summary>
    /// Taken after any small-resolution shift, so each row's y is measured from where the goblin
    /// actually stands.
    /// </summary>
    float beginGoblinY;

    #endregion

    #region init

    public TheEndScene() {}

    public static TheEndScene instance = null;

    protected override void Awake()
    {
        base.Awake();

        if (instance == null)
            instance = this;
        else if (instance != this)
            Destroy(this.gameObject);

        screenSize = MyUtils.getScreenSize();

        // Each item sits 150 below the bottom of the one before it. Example: lblText is 1000 high,
        // so logoPanel goes to y −1150; logoPanel is 200 high, so studioLogo goes to −1500;
        // studioLogo is 100 high, so ret is −1750 and totalHeight is 1750.
        float ss = 150f;
        float ret = 0f;
        Vector2 pos = Vector2.zero;

        // The label stays hidden until showTouchScreenText fades it in.
        lblTouchScreen.SetActive(false);
        Fade.Out(lblTouchScreen, 0.05f);

        float height = MyUtils.getActualHeight(lblText);
        ret -= height + ss;
        pos = logoPanel.transform.localPosition;
        pos.y = ret;
        logoPanel.transform.localPosition = pos;

        height = MyUtils.getBoundarySize(logoPanel).y;
        ret -= height + ss;
        pos = studioLogo.transform.localPosition;
        pos.y = ret;
        studioLogo.transform.localPosition = pos;

        height = MyUtils.getBoundarySize(studioLogo).y;
        ret -= height + ss;

        totalHeight = Mathf.Abs(ret);

        // The goblin is resized before the clones are made, so every monster copies its size.
        if (GameManager.isResolutionSmallForPC())
        {
            var gobjPos = goblin.transform.position;
            gobjPos.y += 30f;
            goblin.transform.position = gobjPos;

            var gobjSize = 180f;
            setGoblinSize(gobjSize);
        }
        else if (GameManager.isResolutionLargeForPC())
        {
            var gobjSize = 300f;
            setGoblinSize(gobjSize);
        }

        // Each entry is a clone of the goblin, named after its type so that changeChildImage can
        // build sprite names from it.
        monsters1.Add(createMonster(Monster.Type.Orc));
        monsters1.Add(createMonster(Monster.Type.Skeleton));
        monsters1.Add(createMonster(Monster.Type.Troglodyte));
        monsters1.Add(createMonster(Monster.Type.Minotaur));

        monsters2.Add(createMonster(Monster.Type.Gnoll));
        monsters2.Add(createMonster(Monster.Type.Cyclops));
        monsters2.Add(createMonster(Monster.Type.Vampire));
        monsters2.Add(createMonster(Monster.Type.Dark_Elf));

        monsters3.Add(createMonster(Monster.Type.Medusa));
        monsters3.Add(createMonster(Monster.Type.Mind_Flayer));
        monsters3.Add(createMonster(Monster.Type.Lich));
        monsters3.Add(createMonster(Monster.Type.Night_Hag));

        monsters4.Add(createMonster(Monster.Type.Swordman));
        monsters4.Add(createMonster(Monster.Type.Bowman));
        monsters4.Add(createMonster(Monster.Type.Knight));
        monsters4.Add(createMonster(Monster.Type.Wizard));

        beginGoblinY = goblin.transform.position.y;

        initMonstersPosition();
    }

    /// <summary>
    /// The root and its Body and Head children all get the same square size, for example 180×180 on
    /// small PC resolutions.
    /// </summary>
    void setGoblinSize(float wh)
    {
        var gobjSize = new Vector2(wh, wh);

        var bodyTrans = goblin.transform.Find("Body");
        var headTrans = goblin.transform.Find("Head");

        goblin.SetSize(gobjSize);
        bodyTrans.SetSize(gobjSize);
        headTrans.SetSize(gobjSize);
    }

    /// <summary>
    /// Gives one grid step, used for row spacing and for each circling move. On a 1920×1080 PC it
    /// is 300 × 190.08; the default is 150 × 220.
    /// </summary>
    Vector2 getMonsterOffset()
    {
        float x = 150f;
        float y = 220f;

        if (GameManager.isResolutionForTablet())
        {
            x = 180f;
            y = 190f;
        }
        else if (GameManager.isResolutionForPC())
        {
            x = screenSize.x * 0.15625f;
            y = screenSize.y * 0.176f;
        }

        return new Vector2(x, y);
    }

    /// <summary>
    /// The goblin starts at x −100, facing right. Each row spreads out away from the screen. With
    /// offset 150, row 0 stands at −100, −250, −400 and −550, and row 1 mirrors this at screen
    /// width +100, +250 and so on. Row i sits offsetY×(i+1) below the goblin.
    /// </summary>
    void initMonstersPosition()
    {
        float x = -100f;
        goblin.transform.position = new Vector3(x, beginGoblinY, 0f);
        turn(goblin, true);

        var offsetX = getMonsterOffset().x;
        var offsetY = getMonsterOffset().y;
        for (int i = 0; i < 4; ++i)
        {
            List<GameObject> items = null;
            if (i == 0)
                items = monsters1;
            else if (i == 1)
                items = monsters2;
            else if (i == 2)
                items = monsters3;
            else if (i == 3)
                items = monsters4;

            int cnt = 0;
            // Odd rows get a positive x scale, which both mirrors their x position to the right
            // side and flips their facing.
            float scaleX = i % 2 == 0 ? -1f : 1f;
            foreach (GameObject obj in items)
            {
                float _x = x - cnt * offsetX;
                if (scaleX > 0)
                    _x = screenSize.x - _x;

                float _y = beginGoblinY - offsetY * (i + 1);
                obj.transform.position = new Vector2(_x, _y);

                obj.transform.localScale = new Vector2(scaleX, 1f);
                ++cnt;
            }
        }
    }

    #endregion

    #region Unity

    /// <summary>
    /// Music starts with the scene; reset later calls resumeBGM to restart it.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        SoundManager.playBGM("BGM_the_end");

        creditPanel.transform.position = Vector2.zero;
        // If the credits can be skipped, the exit prompt and input are enabled at once instead of
        // at 80 s.
        if (TempData.instance.bCreditSkippable)
        {
            showTouchScreenText();
            bReadyToLeave = true;
        }
    }

    protected override void detectKeyCode()
    {
        base.detectKeyCode();
    }

    /// <summary>
    /// All timing is measured from elapsedTime against fixed thresholds, so each stage fires only
    /// once per loop, guarded by phase or bJumped.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        elapsedTime += Time.deltaTime;

        // Leaving returns straight away, so no more animation runs on that frame.
        if (Input.GetButtonUp("Fire1") && bReadyToLeave)
        {
            doBack();
            bReadyToLeave = false;
            return;
        }

        var pos = creditPanel.transform.position;
        pos.y += SHIFT_POS_Y * Time.deltaTime;
        // Once the panel passes the credits plus a screen height, it wraps to −100. Example: with
        // totalHeight 1750 and a screen height of 1080, it wraps above 2830.
        if (pos.y > totalHeight + screenSize.y)
            pos.y = -100f;
          
        creditPanel.transform.position = pos;

        var tempTime1 = 6f;
        var dTime = 4f;
        var tempTime2 = 30f;

        var gobjX = GameManager.isResolutionForTablet() ? 210f : 180f;
        var monObjXPos = GameManager.isResolutionForTablet() ? 750f : 640f;

        // PC widths are sorted into three ranges. A width of exactly 1900 fails both of the first
        // two tests and gets the widest settings, 400/1975.
        if (GameManager.isResolutionForPC())
        {
            var screenWidth = screenSize.x;
            if (screenWidth < 1900f)
            {
                gobjX = 250f;
                monObjXPos = 1035f;
            }
            else if (screenWidth > 1900f && screenWidth < 2500f)
            {
                gobjX = 350f;
                monObjXPos = 1505f;
            }
            else
            {
                gobjX = 400f;
                monObjXPos = 1975f;
            }
        }

        // From 6 s, entrances start every 4 s: the goblin at 6 s, then rows 0 to 3 at 10, 14, 18
        // and 22 s. Each one needs the phase before it, so they always run in order.
        if (elapsedTime > tempTime1 && elapsedTime < 30f && phase == 0)
        {
            ++phase;

            move(goblin, gobjX, 100f);

            bFighting = true;
        }

        if (elapsedTime > tempTime1 + dTime && elapsedTime < tempTime2 && phase == 1)
        {
            ++phase;

            foreach (GameObject monster in monsters1)
                move(monster, monObjXPos, 100f);
        }

        if (elapsedTime > tempTime1 + dTime * 2 && elapsedTime < tempTime2 && phase == 2)
        {
            ++phase;

            // The right-hand rows travel 10 further in the negative direction than the left-hand
            // rows travel forward.
            foreach (GameObject monster in monsters2)
                move(monster, -(monObjXPos + 10), 100f);
        }

        if (elapsedTime > tempTime1 + dTime * 3 && elapsedTime < tempTime2 && phase == 3)
        {
            ++phase;

            foreach (GameObject monster in monsters3)
                move(monster, monObjXPos, 100f);
        }

        if (elapsedTime > tempTime1 + dTime * 4 && elapsedTime < tempTime2 && phase == 4)
        {
            ++phase;

            foreach (GameObject monster in monsters4)
                move(monster, -(monObjXPos + 10), 100f);
        }

        // Once turned on, bTurning stays on until reset, so the figures keep flipping their facing
        // for the rest of the loop.
        tempTime1 = 30f;
        tempTime2 = 60f;
        if (elapsedTime > tempTime1 && elapsedTime < tempTime2)
            bTurning = true;
        
        tempTime1 = 40.7f;
        tempTime2 = 43f;
        // This is tied to bJumped rather than phase, so the jump fires once per loop at any phase.
        if (elapsedTime > tempTime1 && elapsedTime < tempTime2 && !bJumped)
        {
            bJumped = true;

            jump(goblin);

            for (int i = 0; i < 4; ++i)
            {
                List<GameObject> items = null;
                if (i == 0)
                    items = monsters1;
                else if (i == 1)
                    items = monsters2;
                else if (i == 2)
                    items = monsters3;
                else if (i == 3)
                    items = monsters4;

                foreach (GameObject obj in items)
                {
                    jump(obj);
                }
            }
        }

        tempTime1 = 43f;
        if (elapsedTime > tempTime1 && phase == 5)
        {
            ++phase;

            float dx = -250f;
            // The goblin moves right by a full screen width; all monsters move left by 250, at
            // half the speed factor of the entrances.
            move(goblin, screenSize.x, 50f);

            for (int i = 0; i < 4; ++i)
            {
                List<GameObject> items = null;
                if (i == 0)
                    items = monsters1;
                else if (i == 1)
                    items = monsters2;
                else if (i == 2)
                    items = monsters3;
                else if (i == 3)
                    items = monsters4;

                foreach (GameObject obj in items)
                {
                    move(obj, dx, 50f);
                }
            }
        }

        // The coroutine runs 10 steps, 1.55 s apart, which ends around 65.5 s, just before the
        // exits at 66 s.
        tempTime1 = 50f;
        if (elapsedTime > tempTime1 && phase == 6)
        {
            ++phase;

            StartCoroutine(startWalkingCircle());
        }

        tempTime1 = 66f;
        if (elapsedTime > tempTime1 && phase == 7)
        {
            ++phase;

            // Index 0 sends the goblin back to x −100. Monsters use their position within their
            // row, so sides alternate within each row rather than between rows.
            leave(goblin, 0, 100f);

            for (int i = 0; i < 4; ++i)
            {
                List<GameObject> items = null;
                if (i == 0)
                    items = monsters1;
                else if (i == 1)
                    items = monsters2;
                else if (i == 2)
                    items = monsters3;
                else if (i == 3)
                    items = monsters4;

                int cnt = 0;
                foreach (GameObject obj in items)
                {
                    leave(obj, cnt++, 50f);
                }
            }
        }

        tempTime1 = 80f;
        if (elapsedTime > tempTime1 && phase == 8)
        {
            ++phase;

            showTouchScreenText();
            bReadyToLeave = true;
        }

        tempTime1 = 85f;
        // Checked every frame, but reset sets elapsedTime to zero, so it fires only once per loop.
        if (elapsedTime > tempTime1)
        {
            reset();
        }

        animate(goblin);
        for (int i = 0; i < 4; ++i)
        {
            List<GameObject> items = null;
            if (i == 0)
                items = monsters1;
            else if (i == 1)
                items = monsters2;
            else if (i == 2)
                items = monsters3;
            else if (i == 3)
                items = monsters4;

            foreach (GameObject obj in items)
            {
                animate(obj);
            }
        }
    }

    /// <summary>
    /// cnt is floor(elapsedTime × 3.5). At 1.0 s cnt is 3, which is odd, so the walk frame shows;
    /// at 1.2 s cnt is 4, which is even, so the standing or take frame shows. bWalking takes
    /// priority over bFighting, while turning is applied separately.
    /// </summary>
    void animate(GameObject gobj)
    {
        if (bWalking)
        {
            int cnt = (int)(elapsedTime * INTERVAL_FACTOR);
            if (cnt % 2 == 0)
                stand(gobj);
            else
                walk(gobj);
        }
        else if (bFighting)
        {
            int cnt = (int)(elapsedTime * INTERVAL_FACTOR);
            if (cnt % 2 == 0)
                take(gobj);
            else
                walk(gobj);
        }

        if (bTurning)
        {
            bool bRight = false;
            int cnt = (int)(elapsedTime * INTERVAL_FACTOR);
            if (cnt % 2 == 0)
                bRight = true;

            turn(gobj, bRight);
        }
    }

    /// <summary>
    /// The clone copies the goblin's current size and components. The head is set to that type's
    /// "head_1" sprite and the body to its standing frame.
    /// </summary>
    GameObject createMonster(Monster.Type type)
    {
        GameObject newMonster = Instantiate(goblin, Vector3.zero, Quaternion.identity) as GameObject;
        newMonster.name = type.ToString();

        string nameMonster = Monster.getFilenameByType(type);
        changeHeadImage(newMonster, "head_1");
        stand(newMonster);

        newMonster.transform.SetParent(monstersPanel.transform);

        // The head is made fully opaque for every type except Player.
        if (type != Monster.Type.Player)
        {
            var headObj = newMonster.transform.Find("Head").gameObject;
            MyUtils.setOpacity(headObj, 1f);
        }

        return newMonster;
    }

    /// <summary>
    /// Also reached from Update. Skippable credits lead to MainScene; otherwise the game returns to
    /// GameScene.
    /// </summary>
    public override void doBack()
    {
        if (!bReadyToLeave)
            return;

        if (TempData.instance.bCreditSkippable)
            GameManager.Instance.changeScene("MainScene");
        else
            GameManager.Instance.changeScene("GameScene");
    }

    void reset()
    {
        // Pausing every tween stops moves still in flight, so they don't carry the figures away
        // from the positions reset is about to set. bReadyToLeave and the touch label are left as
        // they are.
        DOTween.PauseAll();

        elapsedTime = 0f;

        bWalking = false;
        bFighting = false;
        bTurning = false;
        bJumped = false;

        phase = 0;

        initMonstersPosition();

        SoundManager.resumeBGM();     
    }

    /// <summary>
    /// Opacity is set to zero before activation, so the fade starts from invisible.
    /// </summary>
    void showTouchScreenText()
    {
        MyUtils.setOpacity(lblTouchScreen, 0f);
        lblTouchScreen.SetActive(true);
        Fade.In(lblTouchScreen, 1f);
    }

    #endregion

    #region customize

    void stand(GameObject gobj)
    {
        changeMainImage(gobj, "walk_1");
    }

    void walk(GameObject gobj)
    {
        changeMainImage(gobj, "walk_2");
    }

    void take(GameObject gobj)
    {
        changeMainImage(gobj, "take");
    }

    void changeHeadImage(GameObject gobj, string newSpriteName)
    {
        changeChildImage(gobj, "Head", newSpriteName);
    }

    void changeMainImage(GameObject gobj, string newSpriteName)
    {
        changeChildImage(gobj, "Body", newSpriteName);
    }

    /// <summary>
    /// The sprite name is the object's lowercased name, a dash and the suffix, so Orc with "walk_2"
    /// becomes "orc-walk_2" in monsters_atlas. A missing child or null suffix does nothing.
    /// </summary>
    void changeChildImage(GameObject gobj, string childName, string spriteSuffix)
    {
        var childTrans = gobj.transform.Find(childName);

        if (childTrans != null && spriteSuffix != null)
        {
            string monsterPrefix = gobj.name.ToLower();
            string newSpriteName = monsterPrefix + "-" + spriteSuffix;

            Sprite sprite = MyUtils.getSpriteFromSheet(newSpriteName, "monsters_atlas");
            if (sprite != null)
                MyUtils.changeSprite(childTrans, sprite);
            else
                logWarning("sprite suffix is null! spriteSuffix: " + spriteSuffix);
        }
    }

    /// <summary>
    /// Larger screens divide the move durations by a bigger number, so figures move faster to cover
    /// the longer distances. A PC width of exactly 1900 gets 2.5.
    /// </summary>
    float getMoveDurationFactor()
    {
        float ret = 1f;

        if (GameManager.isResolutionForTablet())
            ret = 1.3f;
        else if (GameManager.isResolutionForPC())
        {
            if (screenSize.x < 1900)
                ret = 1.3f;
            else if (screenSize.x > 1900 && screenSize.x < 2500)
                ret = 2f;
            else
                ret = 2.5f;
        }

        return ret;
    }

    void move(GameObject gobj, float distance, float durFactor = 100f)
    {
        var pos = gobj.transform.position;
        pos.x += distance;
        // Duration is |distance| / durFactor / the resolution factor. Example: 640 at 100 on a
        // phone-sized screen takes 6.4 s; on a tablet, 750 at 100 takes 7.5 / 1.3 ≈ 5.77 s.
        var duration = Mathf.Abs(distance / durFactor / 1f);
        var factor = getMoveDurationFactor();
        duration /= factor;

        gobj.transform.DOMove(pos, duration, false).SetEase(Ease.Linear);
    }

    void moveVert(GameObject gobj, float distance, float durFactor = 100f)
    {
        var pos = gobj.transform.position;
        pos.y += distance;
        var offsetSize = getMonsterOffset();
        // Dividing by offsetY/offsetX makes a vertical step of offsetY last as long as a
        // horizontal step of offsetX. With the default 150×220, both take 1.5 s at durFactor 100.
        var diff = offsetSize.y / offsetSize.x;
        var duration = Mathf.Abs(distance / durFactor / 1f) / diff;
        var factor = getMoveDurationFactor();
        duration /= factor;

        gobj.transform.DOMove(pos, duration, false).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Moves one grid step. Unknown or any other direction matches no case, so the object stays
    /// where it is for that step.
    /// </summary>
    void moveByDirection(GameObject gobj, Const.Direction direction)
    {
        var offsetX = getMonsterOffset().x;
        var offsetY = getMonsterOffset().y;

        switch (direction)
        {
            case Const.Direction.Left:
                move(gobj, -offsetX);
                break;
            case Const.Direction.Right:
                move(gobj, offsetX);
                break;
            case Const.Direction.Down:
                moveVert(gobj, -offsetY);
                break;
            case Const.Direction.Up:
                moveVert(gobj, offsetY);
                break;
        }
    }

    /// <summary>
    /// The target x comes from index: even indexes go left to −(100 + index×offsetX) and odd
    /// indexes go right to screen width + 100 + index×offsetX. When the move ends, the figure is
    /// turned to face back toward the screen.
    /// </summary>
    void leave(GameObject gobj, int index, float durFactor = 50f)
    {
        var offsetSize = getMonsterOffset();
        var pos = gobj.transform.position;
        float scaleX = index % 2 == 0 ? -1f : 1f;
        float x = -(100f + index * offsetSize.x);
        if (scaleX > 0f)
            x = screenSize.x - x;

        // Speed is constant, so duration grows with how far the object is from its exit point.
        var distance = Mathf.Abs(pos.x - x);
        var duration = Mathf.Abs(distance / durFactor);
        var factor = getMoveDurationFactor();
        duration /= factor;
        pos.x = x;

        gobj.transform.DOMove(pos, duration, false).SetEase(Ease.Linear).OnComplete(() =>
        {
            bool bRight = scaleX < 0;
            turn(gobj, bRight);
        });
    }

    /// <summary>
    /// Five DOJump tweens start 0.25 s apart, each aimed 50 further right, up to posX + 200 at the
    /// last. Each lasts 0.55 s, so they overlap and each new one replaces the path of the one
    /// before.
    /// </summary>
    void jump(GameObject gobj)
    {
        var pos = gobj.transform.position;
        var posX = pos.x;
        var posY = pos.y;

        var distance = JUMP_DISTANCE;
        var power = 30f;
        var count = 4;

        var duration = 0.55f;

        for (int i = 0; i < 5; ++i)
        {
            float interval = 0.25f * i;
            // The loop index is copied into step so that each delayed lambda keeps its own value
            // instead of sharing the loop variable.
            int step = i;

            MyUtils.delayProcess(interval, () =>
            {
                float x = posX + distance * step;

                gobj.transform.DOJump(new Vector2(x, posY), power, count, duration, false).SetEase(Ease.Linear);
            });           
        }
    }

    void turn(GameObject gobj, bool bRight)
    {
        var scale = gobj.transform.localScale;
        scale.x = bRight ? -1f : 1f;
        gobj.transform.localScale = scale;
    }

    /// <summary>
    /// The first five steps go clockwise and the last five go the other way.
    /// </summary>
    IEnumerator startWalkingCircle()
    {
        log("startWalkingCircle...");

        float delayTime = 1.55f;

        for (int i = 0; i < 10; ++i)
        {
            walkCircle(i < 5);

            yield return new WaitForSeconds(delayTime);
        }
    }

    void walkCircle(bool bClockwise)
    {
        log("walkCircle...");

        // The outer ring holds twelve figures: all of rows 0 and 3 plus the first and last of rows
        // 1 and 2.
        var monstersIn1 = new List<GameObject>();
        monstersIn1.AddRange(monsters1);  //Orc, Skeleton, Troglodyte, Minotaur
        monstersIn1.Add(monsters2[0]);    //Gnoll
        monstersIn1.Add(monsters2[3]);    //Dark_Elf
        monstersIn1.Add(monsters3[0]);    //Medusa
        monstersIn1.Add(monsters3[3]);    //Night_Hag
        monstersIn1.AddRange(monsters4);

        // The inner ring holds the middle two of rows 1 and 2.
        var monstersIn2 = new List<GameObject>();
        monstersIn2.Add(monsters2[1]);  //Cyclops
        monstersIn2.Add(monsters2[2]);  //Vampire
        monstersIn2.Add(monsters3[1]);  //Mind_Flayer
        monstersIn2.Add(monsters3[2]);  //Lich

        // These bounds mark the outer loop. A figure above limitUpY runs along the top, one below
        // limitDownY runs along the bottom, and one beyond the side bounds runs up or down. A
        // figure inside all four bounds gets Unknown and does not move.
        float limitUpY = 800f;
        float limitDownY = 200f;
        float limitLeftX = 120f;
        float limitRightX = 500f;

        if (GameManager.isResolutionForTablet())
        {
            limitUpY = 700f;
            limitLeftX = 200f;
            limitRightX = 600f;
        }
        else if (GameManager.isResolutionForPC())
        {
            limitUpY = screenSize.y * 0.648f;
            limitLeftX = screenSize.x * 0.3125f;
            limitRightX = screenSize.x * 0.677f;
            limitDownY = screenSize.y * 0.278f;
        }

        foreach (GameObject gobj in monstersIn1)
        {
            var pos = gobj.transform.position;
            var posX = pos.x;
            var posY = pos.y;

            Const.Direction direction = Const.Direction.Unknown;
            // out of limit
            if (posY > limitUpY)
            {
                if (bClockwise)
                {
                    if (posX > limitRightX)
                        direction = Const.Direction.Down;
                    else
                        direction = Const.Direction.Right;
                }
                else
                {
                    if (posX < limitLeftX)
                        direction = Const.Direction.Down;
                    else
                        direction = Const.Direction.Left;
                }
            }
            else if (posY < limitDownY)
            {
                if (bClockwise)
                {
                    if (posX < limitLeftX)
                        direction = Const.Direction.Up;
                    else
                        direction = Const.Direction.Left;
                }
                else
                {
                    if (posX > limitRightX)
                        direction = Const.Direction.Up;
                    else
                        direction = Const.Direction.Right;
                }
            }
            else if (posX < limitLeftX)
            {
                direction = bClockwise ? Const.Direction.Down : Const.Direction.Up;
            }
            else if (posX > limitRightX)
            {
                direction = bClockwise ? Const.Direction.Up : Const.Direction.Down;
            }

            moveByDirection(gobj, direction);
        }

        // The inner four each check which quadrant they are in around one centre point and take
        // one step, turning one way for clockwise and the other way otherwise.
        foreach (GameObject gobj in monstersIn2)
        {
            var pos = gobj.transform.position;
            var posX = pos.x;
            var posY = pos.y;

            Const.Direction direction = Const.Direction.Unknown;

            // limitX is compared against y and limitY against x. On a 1920×1080 PC those values
            // are 500.04 and 950.4.
            float limitX = 500f;
            float limitY = 300f;
            if (GameManager.isResolutionForTablet())
            {
                limitY = 400f;
                limitX = 400f;
            }
            else if (GameManager.isResolutionForPC())
            {
                limitY = screenSize.x * 0.495f;
                limitX = screenSize.y * 0.463f;
            }

            if (posY > limitX)
            {
                if (posX > limitY)
                {
                    direction = bClockwise ? Const.Direction.Left : Const.Direction.Down;
                }
                else
                {
                    direction = bClockwise ? Const.Direction.Down : Const.Direction.Right;
                }
            }
            else 
            {
                if (posX > limitY)
                {
                    direction = bClockwise ? Const.Direction.Up : Const.Direction.Left;
                }
                else
                {
                    direction = bClockwise ? Const.Direction.Right : Const.Direction.Up;
                }
            }

            moveByDirection(gobj, direction);
        }
    }

    /// <summary>
    /// Runs every entrance at once with durFactor 500; for example, a 640 move takes 1.28 s before
    /// the resolution factor.
    /// </summary>
    void testing_allEnter()
    {
        var durFactor = 500f;
        move(goblin, 180f, durFactor);

        for (int i = 0; i < 4; ++i)
        {
            List<GameObject> items = null;
            if (i == 0)
                items = monsters1;
            else if (i == 1)
                items = monsters2;
            else if (i == 2)
                items = monsters3;
            else if (i == 3)
                items = monsters4;

            foreach (GameObject item in items)
            {
                float _x = i % 2 == 0 ? 640f : -650f;
                move(item, _x, durFactor);
            }
        }
    }

    #endregion

    #region debugging

    protected override void testing()
    {
        base.testing();
    }

    #endregion
}
