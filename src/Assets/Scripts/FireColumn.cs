/*
 * A fire trap placed in the adventure scene's object layer. A coroutine counts down about two
 * seconds of unpaused time in 0.1 s steps. It then shows the column, damages the player and
 * monsters near its base, plays a sound and destroys itself. startPeriodCall stops any earlier
 * countdown first, so only one runs at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FireColumn : MyObject {
    private const float PERIOD_CALL_INTERVAL = 0.1f;
    /// <summary>
    /// Countdown in seconds; it decreases only on ticks where the scene is not paused.
    /// </summary>
    private const float DEFAULT_REMAIN_TIME = 2;
    /// <summary>
    /// Damage is a random fraction of max HP between these bounds; maxHp 100 gives 20 to 40 before
    /// resistance.
    /// </summary>
    private const float MIN_DMG_FACTOR = 0.2f;
    private const float MAX_DMG_FACTOR = 0.4f;

    public GameObject column;
    public GameObject prompt;
    private float remainTime = DEFAULT_REMAIN_TIME;
    private AdventureScene scene = null;
    private IEnumerator periodCallCoroutine = null;

    public static FireColumn getInstance(Vector2 pos) {
        // Returns null if the prefab cannot be loaded; otherwise AdventureScene.instance must
        // already exist for the parenting below.
        GameObject go = Resources.Load("Prefabs/FireColumn", typeof(GameObject)) as GameObject;
        if (go != null) {
            GameObject nObj = GameObject.Instantiate(go);
            nObj.name = "FireColumn";
            FireColumn fc = nObj.GetComponent<FireColumn>();
            fc.scene = AdventureScene.instance;
            fc.transform.SetParent(fc.scene.getObjectLayer());
            fc.transform.position = pos;
            fc.init();
            return fc;
        }
        return null;
    }

    private void init() {
        initSortingOrder(0);

        remainTime = DEFAULT_REMAIN_TIME;
        startPeriodCall();

        SoundManager.play("fire_prompt");
    }

    public override void setSortingOrder(int z) {
        Transform tf = column.transform.Find("fire_column_1");
        Transform tf2 = column.transform.Find("fire_column_2");
        MyUtils.setSortingOrder(tf, z);
        // The second flame layer draws above the first, and the prompt draws 100 orders below
        // both.
        MyUtils.setSortingOrder(tf2, z + 1);

        MyUtils.setSortingOrder(prompt, z - 100);
    }

    public override Vector2 getSize() {
        Vector2 size = MyUtils.getBoundarySize(column);
        return size;
    }

    public void startPeriodCall(float interval = PERIOD_CALL_INTERVAL) {
        stopPeriodCall();
        periodCallCoroutine = processPeriodCall(interval);
        StartCoroutine(periodCallCoroutine);
    }

    public void stopPeriodCall() {
        if (periodCallCoroutine != null) {
            StopCoroutine(periodCallCoroutine);
            periodCallCoroutine = null;
        }
    }

    public IEnumerator processPeriodCall(float interval = PERIOD_CALL_INTERVAL) {
        while (true) {
            yield return new WaitForSeconds(interval);
            // Paused ticks are skipped, so with a 0.1 s interval it takes about 20 unpaused ticks
            // to run out the 2 s.
            if (scene != null && scene.isPaused() == false) {
                if (remainTime > 0) {
                    remainTime -= interval;
                }
                else {
                    column.SetActive(true);
                    // The column is visible for 0.5 s before damage lands and 0.5 s more before
                    // removal; these waits ignore pause.
                    yield return new WaitForSeconds(0.5f);
                    hurtMonsters();
                    SoundManager.play("flame");
                    yield return new WaitForSeconds(0.5f);
                    StopAllCoroutines();
                    Destroy(this.gameObject);
                }
            }
        }
    }

    public override int getSortingOrder() {
        return MyUtils.getSortingOrder(this);
    }

    public void hurtMonsters() {
        Vector2 srcPos = getCenterBottomPos();

        Player pl = scene.getPlayer();
        // Copies the monster list so adding the player does not alter the scene's own list.
        List<MonsterSprite> list = new List<MonsterSprite>(scene.getMonsters());
        list.Add(pl);
        // Keeps only targets within 0.5 of the bottom-center point.
        list = MonsterSprite.getTargetsWithinFromList(list, srcPos, 0.5f);
        foreach (MonsterSprite ms in list) {
            if (ms.isAttackable) {
                float factor = MyUtils.randomWithin(MIN_DMG_FACTOR, MAX_DMG_FACTOR);
                // For example, maxHp 200 with factor 0.3 gives 60, and a resist factor of 0.5 then
                // brings it to 30.
                int value = Mathf.RoundToInt(ms.dataobj.maxHp * factor);
                float resist = Monster.getResistFactor(ms.dataobj.r_fireResist);
                value = Mathf.RoundToInt(value * resist);
                ms.hurtByNature(value, 0.5f);
                SoundManager.play("attack_punch");
            }
        }
    }
}
