using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A totem that drops into the adventure scene, jumps into place and works for about 10 seconds.
/// Its type selects one of three things: shooting arrows at the nearest enemy, dropping meteors, or
/// applying stun, slow, buffs, healing or MP to monsters within range. getInstance sets type and
/// level and starts the jump. afterJump runs one immediate process and then starts a coroutine that
/// repeats process every getProcessInterval seconds until WORKING_DURATION of accumulated time has
/// passed. The totem then removes itself from the scene and fades out. pause and resume stop and
/// restart that coroutine without resetting the elapsed time.
/// </summary>
public class Totem : MyObject {

    public enum Type : int {
        Unknown = 0,
        Shooting = 1,
        Meteor = 2,
        Trap = 3,
        Slow = 4,
        CriticalHitUp = 5,
        AttackSpeedUp = 6,
        DodgeUp = 7,
        ArmorClassUp = 8,
        Healing = 9,
        RestoreMp = 10,
    }

    /// <summary>
    /// Counts the real types, which excludes Unknown; getRandomType depends on it.
    /// </summary>
    public const int TOTAL_TYPE = 10;
    public const int MIN_LEVEL = 1;
    public const int MAX_LEVEL = 10;

    /// <summary>
    /// Total seconds of ticks before the totem destroys itself, counted in whole intervals.
    /// </summary>
    private const float WORKING_DURATION = 10f;

    /// <summary>
    /// Radius used by the Shooting type to find a target.
    /// </summary>
    private const float DETECT_ENEMY_RANGE = 5f;
    private const float SHOOTING_INTERVAL = .5f;
    /// <summary>
    /// Default radius used by getFriends and getEnemies.
    /// </summary>
    private const float EFFECT_RANGE = 3f;

    // interval = pow(VALUE_OF_INTERVAL_LEVEL_FACTOR, level) * process_interval
    private const float INTERVAL_LEVEL_FACTOR = 0.8f;

    private const float ARROW_DAMAGE_FACTOR = 1f;

    private const float METEOR_DAMAGE_FACTOR = 1.2f;

    private const float HEALING_FACTOR = 0.5f;
    private const float RESTORE_MP_FACTOR = 0.1f;

    public GameObject particleEffectObj;
    public GameObject shootPoint;

    private AdventureScene scene;
    private Type type;
    /// <summary>
    /// Sum of completed intervals. It is kept across pause and resume, so a resumed totem only
    /// works out its remaining time.
    /// </summary>
    private float elapsedTime;
    private int level;
    /// <summary>
    /// Handle to the running tick coroutine, kept so it can be stopped before a new one starts.
    /// </summary>
    private IEnumerator periodCallCoroutine;

    public static Totem getInstance(Type aType, int aLevel, Vector2 pos, bool bJumpRight, Transform parentLayer) {
        Object objPrefab = Resources.Load("Prefabs/Totem", typeof(GameObject));
        if (objPrefab != null && AdventureScene.instance != null) {
            GameObject obj = Instantiate(objPrefab) as GameObject;
            obj.name = "Totem " + aType;
            obj.transform.SetParent(parentLayer);
            string spriteName = getSpriteNameByType(aType);
            Sprite sprite = MyUtils.getSpriteFromSheet(spriteName);
            MyUtils.changeSprite(obj, sprite);
            
            // set up position
            Vector2 bodySize = MyUtils.getBoundarySize(obj);
            // Raises the totem by half its height so pos marks its bottom edge.
            pos.y += bodySize.y / 2;
            obj.transform.position = pos;
            
            Totem myObj = obj.GetComponent<Totem>();
            myObj.scene = AdventureScene.instance;
            myObj.type = aType;
            myObj.level = aLevel;
            // Sorting is set before the jump and set again in afterJump once the totem has landed.
            myObj.initSortingOrder();

            // jump effect
            MyObject mo = obj.GetComponent<MyObject>();
            Const.Direction direction = bJumpRight ? Const.Direction.Right : Const.Direction.Left;
            mo.jumpByDirection(direction);
            SoundManager.playJump();

            return myObj;
        }
        logWarning("cannot get prefab or scene!");
        return null;
    }

    protected override void Awake() {
        base.Awake();

        // The shoot point is only a position marker for arrows, so it is hidden.
        shootPoint.SetActive(false);
    }

    public static Type getRandomType() {
        // Adds one to skip Unknown (0), so a random value from 0 to TOTAL_TYPE - 1 maps to
        // Shooting through RestoreMp.
        return (Type)(1 + MyUtils.randomInt(TOTAL_TYPE));
    }

    public static string getSpriteNameByType(Type aType) {
        // Sprite names use the enum's number, e.g. Meteor gives "totem_2".
        string name = "totem_" + (int)aType;
        return name;
    }

    public static Sprite getSpriteByType(Type aType) {
        string name = getSpriteNameByType(aType);
        return MyUtils.getSpriteFromSheet(name);
    }

    public override int initSortingOrder(int offset = 0) {
        // The particle effect is placed one sorting step above the totem body.
        int z = base.initSortingOrder(offset);
        MyUtils.setSortingOrder(particleEffectObj, z + 1);
        return z;
    }

    public static string getTextKeyByType(Type aType) {
        string key = null;
        switch (aType) {
            case Type.Shooting:
                key = "S_TOTEM_SHOOTING";
                break;
            case Type.Meteor:
                key = "S_TOTEM_METEOR";
                break;
            case Type.Trap:
                key = "S_TOTEM_TRAP";
                break;
            case Type.Slow:
                key = "S_TOTEM_SLOW";
                break;
            case Type.CriticalHitUp:
                key = "S_TOTEM_CRITICAL_HIT_UP";
                break;
            case Type.AttackSpeedUp:
                key = "S_TOTEM_ATTACK_SPEED_UP";
                break;
            case Type.DodgeUp:
                key = "S_TOTEM_DODGE_UP";
                break;
            case Type.ArmorClassUp:
                key = "S_TOTEM_ARMOR_CLASS_UP";
                break;
            case Type.Healing:
                key = "S_TOTEM_HEALING";
                break;
            case Type.RestoreMp:
                key = "S_TOTEM_RESTORE_MP";
                break;
        }
        // Unknown or unlisted types give null.
        return key;
    }

    public static string getNameByType(Type aType) {
        string key = getTextKeyByType(aType);
        return MyUtils.getString(key);
    }

    public static string getDescByType(Type aType) {
        // The description key is the type key with "_DESC" appended. It is filled with the
        // interval and value at level 1 and at MAX_LEVEL. For Shooting the intervals print as "1"
        // and "0.13" (0.8^9 ≈ 0.134).
        string key = getTextKeyByType(aType) + "_DESC";
        float factorTime = getProcessInterval(aType, 1);
        float durationTime = getProcessInterval(aType, MAX_LEVEL);
        int factorValue = getEffectValue(aType, 1);
        int durationValue = getEffectValue(aType, MAX_LEVEL);
        return MyUtils.getString(key, factorTime.ToString("F0"), durationTime.ToString("F2"), factorValue, durationValue);
    }

    public void playParticleEffect() {
        if (isValid && hasParticleEffect()) {
            ParticleSystem particle = particleEffectObj.GetComponent<ParticleSystem>();
            if (particle != null) {
                // Tints the particles by type before showing them. Shooting and Meteor have no
                // particles.
                particle.startColor = getParticleEffectColor();
                particleEffectObj.SetActive(true);
            }
        }
    }

    public Color getParticleEffectColor() {
        // White is the default for types without their own colour.
        Color color = MyColor.white;
        switch (type) {
            case Type.Slow:
                color = MyColor.purple;
                break;
            case Type.CriticalHitUp:
                color = MyColor.pink;
                break;
            case Type.AttackSpeedUp:
                color = MyColor.yellow;
                break;
            case Type.DodgeUp:
                color = MyColor.teal;
                break;
            case Type.ArmorClassUp:
                color = MyColor.green;
                break;
            case Type.Healing:
                color = MyColor.red;
                break;
            case Type.RestoreMp:
                color = MyColor.skyblue;
                break;
            default:
                break;
        }
        return color;
    }


    /// <summary>
    /// Runs when the landing jump ends. The first process fires at once, and the repeating ticks
    /// only start when the scene is not paused.
    /// </summary>
    protected override void afterJump() {
        if (isValid) {
            playParticleEffect();
            initSortingOrder();
            
            if (!scene.isPaused()) {
                process();
                startPeriodCall();
            }
        }
    }

    public void pause() {
        if (isValid) {
            // Stops the ticks but keeps elapsedTime; resume restarts them with a fresh interval.
            stopPeriodCall();
        }
    }

    public void resume() {
        if (isValid) {
            startPeriodCall();
        }
    }

    public bool hasParticleEffect() {
        // Only Shooting and Meteor lack a particle aura; all other types, including Unknown,
        // report true.
        bool ret = true;
        switch (type) {
            case Type.Shooting:
            case Type.Meteor:
                ret = false;
                break;
            case Type.Trap:
            case Type.Slow:
            case Type.CriticalHitUp:
            case Type.AttackSpeedUp:
            case Type.DodgeUp:
            case Type.ArmorClassUp:
            case Type.Healing:
            case Type.RestoreMp:
                ret = true;
                break;
        }
        return ret;
    }

    public List<MonsterSprite> getFriends(float range = EFFECT_RANGE) {
        // Friends are the scene's monsters plus the player, filtered by distance from the totem.
        List<MonsterSprite> list = new List<MonsterSprite>(scene.getMonsters());
        list.Add(scene.getPlayer());

        return getTargetsWithin(list, range);
    }

    public List<MonsterSprite> getEnemies(float range = EFFECT_RANGE) {
        List<MonsterSprite> list = new List<MonsterSprite>(scene.getEnemies());

        return getTargetsWithin(list, range);
    }

    public List<MonsterSprite> getTargetsWithin(List<MonsterSprite> list, float range) {
        return MonsterSprite.getTargetsWithinFromList(list, transform.position, range);
    }

    public List<MonsterSprite> getAttackableTargetsWithin(float range) {
        List<MonsterSprite> list = getEnemies(range);
        return MonsterSprite.getTargetsAttackableFromList(list);
    }

    private void affectMonsters(List<MonsterSprite> list, Effect.Type effectType, int remainTime, int workPoints) {
        // Only the first valid, living target is asked to show the effect display, so one
        // application does not stack the same display on every monster.
        bool bHasShown = false;
        foreach (MonsterSprite target in list) {
            if (target.isValid && target.isAlive()) {
                target.affectEffect(effectType, remainTime, workPoints, !bHasShown);
                bHasShown = true;
            }
        }
    }

    private MonsterSprite detectEnemy() {
        MonsterSprite enemy = null;
        if (isValid) {
            Vector3 pos = transform.position;
            List<MonsterSprite> enemyList = getAttackableTargetsWithin(DETECT_ENEMY_RANGE);
            // Picks the closest attackable enemy within DETECT_ENEMY_RANGE, or null when there is
            // none.
            enemy = MonsterSprite.getClosestTargetFromList(enemyList, pos);
        }
        return enemy;
    }

    private void startPeriodCall() {
        float interval = getProcessInterval();
        startPeriodCall(interval);
    }

    private void startPeriodCall(float interval) {
        // Stops any earlier coroutine, so only one tick loop ever runs per totem.
        if (periodCallCoroutine != null) {
            StopCoroutine(periodCallCoroutine);
        }
        periodCallCoroutine = _processPeriodCall(interval);
        StartCoroutine(periodCallCoroutine);
    }
    
    private void stopPeriodCall() {
        if (periodCallCoroutine != null) {
            StopCoroutine(periodCallCoroutine);
            periodCallCoroutine = null;
        }
    }

    public float getProcessInterval() {
        return getProcessInterval(type, level);
    }

    public static float getProcessInterval(Type aType, int aLevel) {
        // Most types tick every second. Meteor ticks every 3 seconds. Shooting, Healing and
        // RestoreMp speed up by a factor of 0.8 per level above 1, e.g. level 3 gives 0.8^2 = 0.64
        // s.
        float baseInterval = 1;
        bool bLevelDependent = false;
        switch (aType) {
            case Type.Shooting:
                bLevelDependent = true;
                break;

            case Type.Meteor:
                baseInterval = 3;
                break;
                
            case Type.Trap:
            case Type.Slow:
            case Type.CriticalHitUp:
            case Type.AttackSpeedUp:
            case Type.DodgeUp:
            case Type.ArmorClassUp:
                break;

            case Type.Healing:
            case Type.RestoreMp:
                bLevelDependent = true;
                break;
        }

        float factor = 1;
        if (bLevelDependent) {
            // The exponent is aLevel - 1, so level 1 keeps the base interval.
            factor = Mathf.Pow(INTERVAL_LEVEL_FACTOR, aLevel - 1);
        }
        float interval =  baseInterval * factor;

        return interval;
    }

    public int getEffectValue() {
        return getEffectValue(type, level);
    }

    public static int getEffectValue(Type aType, int aLevel) {
        // Shooting, Meteor, Healing and RestoreMp scale with the player's level, not the totem's.
        // The other types scale with aLevel.
        int level = GameData.instance.getPlayerLevel();
        int value = 0;
        switch (aType) {
            case Type.Shooting:
                int atk = Mathf.RoundToInt(level * ARROW_DAMAGE_FACTOR);
                value = atk;
                if (value < 1) {
                    value = 1;
                }
                break;

            case Type.Meteor:
                // Meteor damage grows 1.2 times per totem level, e.g. player level 7 at totem
                // level 3 gives round(7 × 1.44) = 10.
                int meteor = Mathf.RoundToInt(level * ARROW_DAMAGE_FACTOR);
                float factor2 = Mathf.Pow(METEOR_DAMAGE_FACTOR, aLevel - 1);
                value = Mathf.RoundToInt(meteor * factor2);
                if (value < 1) {
                    value = 1;
                }
                break;

            case Type.Trap:
                // The stun value is passed to MyUtils.chance on each tick, e.g. level 5 passes 10.
                value = aLevel * 2;
                break;

            case Type.Slow:
                value = aLevel * 9;
                break;

            case Type.CriticalHitUp:
                value = aLevel * 2;
                break;

            case Type.AttackSpeedUp:
                value = aLevel * 5;
                break;

            case Type.DodgeUp:
                value = aLevel * 2;
                break;

            case Type.ArmorClassUp:
                value = aLevel * 30;
                break;

            case Type.Healing:
                // Small player levels round down to zero (level 1 gives round(0.5) = 0), so the
                // result is clamped to 1.
                value = Mathf.RoundToInt(level * HEALING_FACTOR);
                if (value < 1) {
                    value = 1;
                }
                break;

            case Type.RestoreMp:
                // Player level 12 restores round(1.2) = 1 MP; levels below 5 round to 0 and are
                // clamped to 1.
                value = Mathf.RoundToInt(level * RESTORE_MP_FACTOR);
                if (value < 1) {
                    value = 1;
                }
                break;
        }
        return value;
    }

    private IEnumerator _processPeriodCall(float interval) {
        // Waits before each process, so ticks land at interval, 2 × interval and so on. The loop
        // checks before waiting, which allows one tick past 10 s. A Meteor totem therefore
        // processes at 3, 6, 9 and 12 s.
        while (elapsedTime < WORKING_DURATION) {
            if (isValid) {
                yield return new WaitForSeconds(interval);
                elapsedTime += interval;
                process();
            } else {
                // An invalid totem leaves the loop at once and still goes through destroySelf.
                break;
            }
        }
        destroySelf();
    }

    private bool process() {
        bool ret = false;
        int effectValue = getEffectValue();
        switch (type) {
            case Type.Shooting:
                MonsterSprite target = detectEnemy();
                if (target != null && target.isValid && target.isAttackable) {
                    shoot(target);
                }
                break;

            case Type.Meteor:
                castMeteor();
                break;

            case Type.Trap:
                // Each attackable enemy in range gets its own independent stun roll per tick.
                List<MonsterSprite> enemies = getEnemies();
                foreach (MonsterSprite enemy in enemies) {
                    if (enemy.isAttackable) {
                        if (MyUtils.chance(effectValue)) {
                            enemy.stun();
                        }
                    }
                }
                break;

            case Type.Slow:
                List<MonsterSprite> preys = getEnemies(EFFECT_RANGE);
                // Slow, and the buffs below, are applied with a remaining time of 2 on each tick,
                // so the effect keeps being refreshed while targets stay in range.
                affectMonsters(preys, Effect.Type.Slow, 2, effectValue);
                break;

            case Type.CriticalHitUp:
                affectMonsters(getFriends(), Effect.Type.CriticalHitUp, 2, effectValue);
                break;

            case Type.AttackSpeedUp:
                affectMonsters(getFriends(), Effect.Type.AttackSpeedUp, 2, effectValue);
                break;

            case Type.DodgeUp:
                affectMonsters(getFriends(), Effect.Type.DodgeUp, 2, effectValue);
                break;

            case Type.ArmorClassUp:
                affectMonsters(getFriends(), Effect.Type.ArmorClassUp, 2, effectValue);
                break;

            case Type.Healing:
                int healingValue = effectValue;
                if (healingValue < 1) {
                    healingValue = 1;
                }
                List<MonsterSprite> healedFriends = getFriends();
                foreach (MonsterSprite friend in healedFriends) {
                    if (friend.isAlive()) {
                        friend.increaseHp(healingValue);

                        Vector2 localOffset = new Vector2(0, .2f);
                        Color pColor = getParticleEffectColor();
                        GameObject ob = friend.createParticleEffect1(type.ToString(), localOffset, pColor);
                        ParticleSystemAutoDestroy psa = ob.GetComponent<ParticleSystemAutoDestroy>();
                        // The particle lives 0.1 s longer than the tick interval, so it overlaps
                        // the next tick's particle instead of leaving a gap.
                        float period = getProcessInterval() + RESTORE_MP_FACTOR;
                        psa.setRemainTime(period);
                        psa.enabled = true;
                    }
                }
                break;

            case Type.RestoreMp:
                int mpValue = effectValue;
                if (mpValue < 1) {
                    mpValue = 1;
                }
                List<MonsterSprite> mpRestoredFriends = getFriends();
                foreach (MonsterSprite friend in mpRestoredFriends) {
                    if (friend.isAlive()) {
                        friend.increaseMp(mpValue);

                        Vector2 localOffset = new Vector2(0, .2f);
                        Color pColor = getParticleEffectColor();
                        GameObject ob = friend.createParticleEffect1(type.ToString(), localOffset, pColor);
                        ParticleSystemAutoDestroy psa = ob.GetComponent<ParticleSystemAutoDestroy>();
                        float period = getProcessInterval() + RESTORE_MP_FACTOR;
                        psa.setRemainTime(period);
                        psa.enabled = true;
                    }
                }
                break;
        }

        return ret;
    }

    private void destroySelf() {
        // Unregisters from the scene first, then stops every coroutine, including the tick loop
        // that may have called this, before fading out.
        scene.removeTotem(this);
        StopAllCoroutines();
        Fade.OutAndDestroy(gameObject);
    }

    //
    // behavior
    //
    private Bullet shoot(MonsterSprite target) {
        if (target != null && target.isAttackable) {
            Vector2 startPoint = shootPoint.transform.position;
            Vector2 hitPoint = target.getHitPos();
            float xOffset = 0.2f;
            // Moves the aim point 0.2 back towards the shooter, so the arrow stops just short of
            // the target's centre.
            hitPoint.x += (hitPoint.x < startPoint.x)? xOffset : -xOffset;

            // Damage is dealt in the bullet's callback, so a target is only hurt once the arrow
            // arrives.
            Bullet bullet = Bullet.getInstance(Bullet.Type.Arrow, startPoint, hitPoint, gameObject, target, (Bullet aBullet) => {
                attemptHurtTarget(target);
            });

            if (bullet != null) {
                bullet.playSoundEffect();
            }
            return bullet;
        }

        return null;
    }
    
    private void attemptHurtTarget(MonsterSprite ms) {
        if (ms != null) {
            int dmg1 = getEffectValue();
            int dmg2 = dmg1;
            int resist = Monster.calculatePhysicalResist(ms.dataobj.getActualAC());
            // Scales damage by physical resistance from the target's AC only when both are
            // positive, otherwise the raw value is used.
            if (dmg1 > 0 && resist > 0) {
                float factor = Monster.getResistFactor(resist);
                dmg2 = Mathf.RoundToInt(dmg1 * factor);
            }
            ms.hurt(dmg2);
        }
    }

    private void castMeteor() {
        Vector2 toPos = transform.position;
        Vector2 fromPos = toPos;
        // The meteor starts 5 units left of and 5 units above the totem and falls diagonally onto
        // it.
        fromPos.x -= 5;
        fromPos.y += 5;

        GameObject obj = MyUtils.createSpriteGameObject("meteor");
        obj.name = "Meteor";
        obj.transform.SetParent(scene.getEffectLayer());
        obj.transform.position = fromPos;
        
        Vector2 size = MyUtils.getBoundarySize(obj);
        // Offsets the landing point by the sprite's half-size with fixed corrections, to line the
        // meteor's head up with the totem.
        toPos.x -= size.x / 2 - .6f;
        toPos.y += size.y / 2 - .42f;
        
        MyUtils.setSortingOrder(obj, getSortingOrder() + 10);
        
        // move and explosion
        float duration = 0.5f;
        // The damage and the explosion both happen when the 0.5 s linear fall completes.
        obj.transform.DOMove(toPos, duration).SetEase(Ease.Linear).OnComplete(()=>{
            GameObject ob = MyUtils.getPrefab("explosion_prefab");
            if (ob != null) {
                GameObject explosion = Instantiate(ob, Vector3.zero, Quaternion.identity) as GameObject;
                explosion.transform.SetParent(obj.transform.parent);
                Vector2 size2 = MyUtils.getBoundarySize(explosion);
                Vector2 toPos2 = toPos;
                // Drops the explosion so its bottom lines up with the meteor's bottom, plus 0.1.
                toPos2.y += -size.y/2 + size2.y/2 + RESTORE_MP_FACTOR;
                explosion.transform.position = toPos2;
                MyUtils.setSortingOrder(explosion, getSortingOrder() + 10);
            }

            // attack monsters
            List<MonsterSprite> targets = getAttackableTargetsWithin(1f);
            if (targets != null) {
                int maxTargets = 10;
                int count = 0;
                int effectValue = getEffectValue();
                foreach (MonsterSprite ms in targets) {
                    if (ms.isAttackable) {
                        // Meteor damage is scaled by each target's fire resistance and passed as
                        // the second argument to hurt, unlike arrows.
                        int resist = ms.dataobj.r_fireResist;
                        float factor = Monster.getResistFactor(resist);
                        int dmg = Mathf.RoundToInt(effectValue * factor);
                        ms.hurt(0, dmg);
                    }
                    count++;
                    if (count >= maxTargets) {
                        break;
                    }
                }
            }

            // The meteor sprite is removed 0.1 s after impact.
            Destroy(obj, RESTORE_MP_FACTOR);
        });
        
        SoundManager.play("meteor");
    }
}
