using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A roaming tornado that catches monsters, spins them and drags them along as it moves. Catching
/// happens in process. Each periodCall then carries victims by the tornado's own displacement,
/// wanders randomly once per second, and throws off any victim that has whirled for more than 3
/// seconds. The victims list and lastPos are shared between moveTo, periodCall and release, and
/// releaseAll empties the list before the object is destroyed.
/// </summary>
public class Tornado : NatureObject {
    
    private const float PERIOD_CALL_INTERVAL = 1f;

    private const float MIN_DMG_FACTOR = 0.1f;
    private const float MAX_DMG_FACTOR = 0.2f;

    private const float MOVE_DISTANCE = 8f;
    private const float SET_MONSTER_POS_OFFSET_Y = 0.2f;

    public GameObject body;
    public GameObject ground;
    /// <summary>
    /// Time accumulated towards the next random move; it is reduced by PERIOD_CALL_INTERVAL each
    /// time a move fires.
    /// </summary>
    private float moveElpasedTime;
    /// <summary>
    /// A positive value is fixed release damage; zero or less switches release to damage based on a
    /// share of the victim's maximum HP.
    /// </summary>
    public int damage;
    /// <summary>
    /// Last position at which the tornado was sampled; periodCall moves victims by the difference
    /// from it.
    /// </summary>
    private Vector2 lastPos = Vector2.zero;

    public static Tornado getInstance() {
        string type = NatureObject.Type.Tornado.ToString();
        // The prefab path comes from the enum name, so the prefab must be named after
        // NatureObject.Type.Tornado.
        Object objPrefab = Resources.Load("Prefabs/" + type, typeof(GameObject));
        if (objPrefab != null) {
            GameObject go = GameObject.Instantiate(objPrefab) as GameObject;
            go.SetActive(true);
            go.name = type;
            Tornado natureObj = go.GetComponent<Tornado>();
            natureObj.scene = AdventureScene.instance;
            return natureObj;
        }
        return null;
    }

    public override void setSortingOrder(int z) {
        base.setSortingOrder(z);

        MyUtils.setSortingOrder(body, z);
        // Ground is sorted one above the body so it draws in front.
        MyUtils.setSortingOrder(ground, z + 1);
    }

    public override void destroySelf(float delay = .03f) {
        // Victims are freed and damaged before the base destroy runs, so none are left stuck in
        // the whirl state.
        releaseAll();
        base.destroySelf(delay);
    }

    public void releaseAll() {
        // Iterates over a copy because release removes entries from victims.
        List<MonsterSprite> list = new List<MonsterSprite>(victims);
        foreach (MonsterSprite ms in list) {
            if (ms.isValid && ms.gameObject.activeInHierarchy) {
                release(ms);
            }
        }
    }

    public void release(MonsterSprite ms) {
        if (ms.isValid) {
            victims.Remove(ms);

            ms.stopWhirl();

            // jump
            float duration = 0.5f;
            float jumpHeight = 2.5f;
            // Throws the victim 2.5 units left or right at even odds, with a vertical offset
            // between -1.25 and 1.25, over 0.5 seconds.
            float xOffset = MyUtils.chance(50)? jumpHeight : -jumpHeight;
            float yOffset = MyUtils.randomWithin(-jumpHeight / 2, jumpHeight / 2);
            ms.jump(xOffset, yOffset, duration);

            // hurt
            int dmg = damage;
            // Falls back to 10–20% of maximum HP, e.g. a 200 HP victim takes 20 to 40.
            if (dmg <= 0) {
                float factor = MyUtils.randomWithin(MIN_DMG_FACTOR, MAX_DMG_FACTOR);
                dmg = Mathf.RoundToInt(ms.dataobj.maxHp * factor);
            }
            ms.hurtByNature(dmg, duration);
            SoundManager.play("hit2", 0f, true);
        }
    }

    public override void periodCall(float interval) {

        base.periodCall(interval);

        // move victims
        if (bMoving) {
            Vector3 pos = transform.position;
            // The offset is how far the tornado moved since the last call, so victims keep their
            // place relative to it.
            float xOffset = pos.x - lastPos.x;
            float yOffset = pos.y - lastPos.y;
            lastPos = pos;
            foreach (MonsterSprite ms in victims) {
                if (ms.isValid) {
                    ms.transform.position += new Vector3(xOffset, yOffset);
                }
            }
        }

        // move
        moveElpasedTime += interval;
        // Subtracting, rather than resetting, keeps the remainder: with 0.3 s ticks a move fires
        // at 1.2 s and 0.2 s carries over.
        if (moveElpasedTime >= PERIOD_CALL_INTERVAL) {
            // Each random move covers 8 / 16 = 0.5 units.
            moveRandom(MOVE_DISTANCE / 16);
            moveElpasedTime -= PERIOD_CALL_INTERVAL;
        }

        // release Victims
        List<MonsterSprite> toRemove = new List<MonsterSprite>();
        foreach (MonsterSprite ms in victims) {
            if (ms.isValid && ms.gameObject.activeInHierarchy) {
                ms.elapsedWhirlingTime += interval;
                // Releases a victim once its whirl time passes 3 seconds. Only active, valid
                // victims accumulate whirl time.
                if (ms.elapsedWhirlingTime > 3) {
                    toRemove.Add(ms);
                }
            }
        }

        foreach (MonsterSprite ms in toRemove) {
            if (ms.isValid && ms.gameObject.activeInHierarchy) {
                release(ms);
            }
        }
    }

    public bool moveTo(MonsterSprite refMonster) {
        if (isValid && gameObject.activeInHierarchy && refMonster != null) {
            Vector2 pos = getCenterBottomPos();
            Vector2 targetPos  = refMonster.getFootPos();
            float angle = MyUtils.getAngle(pos, targetPos);
            // The end point lies 8 units away along the line towards the monster, so the tornado
            // can pass through and beyond it.
            Vector2 endPos = MyUtils.getPosWithAngleFromPos(pos, angle, MOVE_DISTANCE);
            return moveTo(endPos);
        }

        return false;
    }

    public override bool moveTo(Vector2 endPos) {
        // Resetting lastPos here means the first victim offset in periodCall starts from the
        // position the move begins at.
        lastPos = transform.position;
        if (base.moveTo(endPos)) {
            return true;
        }

        return false;
    }

    public override void process(MonsterSprite ms) {
        // Duplicates are skipped, so a monster already whirling is not repositioned or added
        // twice.
        if (ms.isValid && ms.isAttackable && !victims.Contains(ms)) {
            Vector2 posOffset = getCenterBottomPos();
            float temp = MIN_DMG_FACTOR;
            // Places the victim at the tornado's bottom centre, jittered by up to ±0.1 on each
            // axis and lifted 0.2.
            float xOffsetFromCenter = MyUtils.randomWithin(-temp, temp);
            float yOffsetFromCenter = MyUtils.randomWithin(-temp, temp) + SET_MONSTER_POS_OFFSET_Y;
            posOffset += new Vector2(xOffsetFromCenter, yOffsetFromCenter);
            ms.setFootPos(posOffset);
            ms.bTriggeredNature = true;
            ms.whirl();
            SoundManager.play("tornado", 0f, true);
            victims.Add(ms);
        }
    }

    public void assignDamage(int val) {
        damage = val;
    }
}
