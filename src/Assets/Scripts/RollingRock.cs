/*
 * A hazard rock that rolls in a straight line past a target monster, spinning its body in the
 * direction of travel. It hurts, knocks aside and stuns the monsters passed to process. The
 * movement itself comes from NatureObject; this class aims it, starts and stops the spin, and
 * fades the body and shadow after arrival.
 */
using UnityEngine;

public class RollingRock : NatureObject
{
	public GameObject body;
	public GameObject shadow;
    
    // dmg = maxHp * randomWithin(MIN_DMG_FACTOR, MAX_DMG_FACTOR)
    private const float MIN_DMG_FACTOR = 0.1f;
    private const float MAX_DMG_FACTOR = 0.2f;

    private const float MOVE_DISTANCE = 8.0f;

    private const int STUN_DURATION = 3;

    public static RollingRock getInstance()
    {
		// The prefab name is the enum member's name, so the prefab must be named RollingRock. The
		// scene comes from the static AdventureScene instance.
		string prefabName = NatureObject.Type.RollingRock.ToString();
        GameObject prefab = Resources.Load("Prefabs/" + prefabName, typeof(GameObject)) as GameObject;
        if (prefab != null) {
            GameObject obj = Instantiate(prefab);
			obj.SetActive(true);
            obj.name = prefabName;
            RollingRock ret = obj.GetComponent<RollingRock>();
			ret.scene = AdventureScene.instance;
            return ret;
        }
        return null;
    }

    public override void setSortingOrder(int z)
    {
        base.setSortingOrder(z);
		body.setSortingOrder(z);
		// The shadow sorts 100 orders below the rock so it draws well behind the body.
		shadow.setSortingOrder(z - 100);
    }

    public bool moveTo(MonsterSprite refMonster) {
        // Aims from the rock's bottom centre toward the monster's feet and targets a point 8 units
        // along that angle, so the rock rolls through the monster's position rather than stopping
        // on it. Returns false if the rock is not valid or active, or if no monster is given.
        if (isValid && gameObject.activeInHierarchy && refMonster != null) {
            // calculate angle, then endPos
            Vector2 rollingRockPos = getCenterBottomPos();
            Vector2 refereMonsterPos = refMonster.getFootPos();
            float angle = MyUtils.getAngle(rollingRockPos, refereMonsterPos);
            Vector2 endPos = MyUtils.getPosWithAngleFromPos(rollingRockPos, angle, MOVE_DISTANCE);
            return moveTo(endPos);
        }
        return false;
    }


    public override bool moveTo(Vector2 endPos) {
        if (base.moveTo(endPos)) {
            // start rotating
            Vector3 curPos = transform.position;
            // The rock spins clockwise when moving right and counter-clockwise otherwise.
            bool bClockwise = endPos.x > curPos.x;
            startRotating(bClockwise);
            
            // play sound
            SoundManager.play("rolling_rock2");
            
            return true;
        }
        return false;
    }

    public override void process(MonsterSprite ms) {
        // Knocks the monster 0.5 to the left or right with a random vertical offset within ±0.25.
        // It then deals 10–20% of the monster's max HP: maxHp 200 with a factor of 0.15 gives 30.
        // Finally it stuns the monster for STUN_DURATION, which is 3.
        if (ms.isValid && ms.isAttackable) {
            // 1. Jump the monster to its one of 2 sides
            float jumpPower = 0.5f;
            float distance = 0.5f;
            float newX = MyUtils.chance(50) ? distance : -distance;
            float newY = MyUtils.randomWithin(-distance/2, distance/2);
            ms.jump(newX, newY, jumpPower);
            // 2. Hurt, get dmg
            float dmgFactor = MyUtils.randomWithin(MIN_DMG_FACTOR, MAX_DMG_FACTOR);
            int dmg = Mathf.RoundToInt(ms.dataobj.maxHp * dmgFactor);
            ms.hurtByNature(dmg, 0.5f);
            // 3. Play sound
            SoundManager.play("hit2");
            // 4. Stun
            ms.stun(STUN_DURATION);
            
            // Save the victim. Remove it when disappear. Avoid dead loop.
            victims.Add(ms);
        }
    }
    
    protected override void onArrive() {
        // Stops the spin on arrival and fades the rock half a second later.
        stopRotating();
        delayProcess(0.5f, fadeOut);
    }

    public void startRotating(bool bClockwise) {
        if (isValid && body != null && body.gameObject != null) {
            var rotater = body.GetComponent<MyRotater>();
            rotater.bClockwise = bClockwise;
            rotater.resume();
        }
    }

    public void stopRotating() {
        if (isValid && body != null && body.gameObject != null) {
            var rotater = body.GetComponent<MyRotater>();
            rotater.stop();
        }
    }

    public override void fadeOut() {
        base.fadeOut();
        Fade.Out(body, 0.5f);
        Fade.Out(shadow, 0.5f);
    }

    public override void stop() {
        // Stopping also halts the spin, so the body does not keep turning in place.
        base.stop();
        stopRotating();
    }
}
