/*
 * Handles a monster's movement, its arrival logic in the shop and adventure scenes, its review
 * posting, and the sprite layering and tinting of its parts. Every move ends up in moveTo, which
 * records one-shot arrive and can't-move callbacks, turns the sprite toward the target and hands
 * the destination to the PolyNav agent. onArrive and onCantMove finish a move, run those callbacks
 * once, and then pick the next step for the current scene. A position of (-9999, -9999) means "no
 * position" across these methods, for pivotPos, follow targets and talk targets alike. Shared
 * flags such as bMoving, bWaitingResponse, bCharging and targetEquipment link the movement code to
 * the shop routine.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;
using UnityEngine.Advertisements;
using DG.Tweening;
using Poly_Nav;
using UnityEngine.Purchasing;
using System.Xml.Serialization;
using Mkey;

public partial class MonsterSprite : MyObject
{
    #region Review

    /// <summary>
    /// Builds a review from this monster's type, style and display colour, stores it in GameData
    /// and tells the shop scene to refresh. If the player can enchant and the score is Normal or
    /// better, a random roll may open the learn-item-attribute event. The threshold is
    /// RETRY_MOVE_TO_COUNT, cut to a third by integer division for Good, so a value of 10 becomes
    /// 3. Scores above Normal other than Good keep the full threshold.
    /// </summary>
    private void addReview(Review.Score score, string msg)
    {
        Review review = Review.getInstance(dataobj.type, dataobj.style, dataobj.getDisplayColor(), msg, score);
        GameData.instance.addReview(review);
        gameScene.notifyReviewDataChanged();

        Player player = getPlayer();
        if (player != null && player.isAbleToEnchant() && review.score >= Review.Score.Normal)
        {
            int randomPercent = MyUtils.randomInt(100);
            int percent = MonsterSprite.RETRY_MOVE_TO_COUNT;
            if (review.score == Review.Score.Good)
            {
                percent /= 3;
            }
            if (randomPercent < percent)
            {
                gameScene.showLearnItemAttrEvent(dataobj.type);
            }
        }
    }

    /// <summary>
    /// Turns the score and item into a review message. A null item only logs a warning, and no
    /// review is added.
    /// </summary>
    private void addReviewByItem(Review.Score score, Item item)
    {
        if (item != null)
        {
            string msg = Review.generateMessageByScoreAndItem(score, item);
            addReview(score, msg);
        }
        else
        {
            this.logWarning("item is null!");
        }
    }

    #endregion

    #region move

    /// <summary>
    /// Walks toward a random point inside the spawn area on the side given by bDirectionRight.
    /// Passing null callbacks clears any one-shot callbacks left from an earlier move.
    /// </summary>
    protected void leaving()
    {
        GameObject target = dataobj.bDirectionRight ? gameScene.rightSpawnArea : gameScene.leftSpawnArea;
        Vector2 targetPos = MyUtils.getRandomPosWithin(target);

        moveTo(targetPos, null, null);
    }

    /// <summary>
    /// Halts the shop routine and any movement, stays idle for 2.5 seconds, then runs the optional
    /// callback. After the callback it resumes the routine if bContinueAction is set, so the
    /// callback runs before the next shop action is scheduled.
    /// </summary>
    public void talking(MyUtils.MyCallback callback = null, bool bContinueAction = true)
    {
        stopNextActionInShopRoutine();
        stop();
        idle();

        float delay = 2.5f;
        delayProcess(delay, () =>
        {
            if (callback != null)
            {
                callback();
            }
            if (bContinueAction)
            {
                processNextActionInShopRoutine(PROCESS_ACTION_IN_SHOP_DELAY, false, false);
            }
        });
    }

    /// <summary>
    /// Acts only on a passer-by that has not yet visited. It sets the status to Coming and marks
    /// the shop as visited, so the monster turns toward the shop at most once.
    /// </summary>
    public void turnBack()
    {
        if (isPassingBy() && dataobj.bVisistedShop == false)
        {
            showEmotion(Emotion.Happy);
            playSoundEffect("happy");
            dataobj.status = Monster.Status.Coming;
            dataobj.bVisistedShop = true;
        }
    }

    /// <summary>
    /// Places a follower in one of eight slots around its boss, one unit away on each axis: the
    /// four diagonals for remainders 0 to 3, then up, right, down and left for 4 to 7. The index
    /// wraps modulo 8, so index 9 takes slot 1 at (+1, +1), and indexes 1 and 9 share a slot.
    /// </summary>
    public void initFollowOffset(int index)
    {
        followIndex = index;
        float dist = 1.0f;
        switch (index % 8)
        {
            case 0:
                followOffset.x = -dist;
                followOffset.y = dist;
                break;
            case 1:
                followOffset.x = dist;
                followOffset.y = dist;
                break;
            case 2:
                followOffset.x = dist;
                followOffset.y = -dist;
                break;
            case 3:
                followOffset.x = -dist;
                followOffset.y = -dist;
                break;
            case 4:
                followOffset.x = 0.0f;
                followOffset.y = dist;
                break;
            case 5:
                followOffset.x = dist;
                followOffset.y = 0.0f;
                break;
            case 6:
                followOffset.x = 0.0f;
                followOffset.y = -dist;
                break;
            case 7:
                followOffset.x = -dist;
                followOffset.y = 0.0f;
                break;
        }
    }

    /// <summary>
    /// Registers this monster as a companion and uses addCompanion's return value minus one as its
    /// slot index. When bSetPosition is set, the monster is placed at the boss position plus the
    /// offset scaled by distanceFactor, so a factor of 2 puts a diagonal follower at (±2, ±2).
    /// Passing null only clears boss.
    /// </summary>
    public void assignBoss(MonsterSprite aBoss, bool bSetPosition = true, float distanceFactor = 1.0f)
    {
        boss = aBoss;
        if (boss != null)
        {
             int index = boss.addCompanion(this) - 1;
             initFollowOffset(index);

            if (bSetPosition)
            {
                Vector2 p = (Vector2)boss.transform.position + (followOffset * distanceFactor);
                setFootPos(p);
            }
        }
    }

    /// <summary>
    /// Only a monster companion of the player in the adventure scene reacts. It follows only under
    /// the Attack command when it has no target, is not under direct control, and can act and move.
    /// The follow starts after PERIOD_CALL_INTERVAL with a small random jitter.
    /// </summary>
    public void onPlayerMoving()
    {
        Player player = getPlayer();
        if (adventureScene != null &&
            player != null &&
            dataobj.isMonster(true) &&
            boss == player)
        {
            Const.Command command = adventureScene.getCommand();
            if (command == Const.Command.Attack &&
                targetEnemy == null &&
                bControlling == false &&
                isActionable &&
                isMovable)
            {
                delayProcess(MonsterSprite.PERIOD_CALL_INTERVAL, () =>
                {
                    followBoss(0.02f);
                });
            }
        }
    }

    /// <summary>
    /// When the command switches to Hold, the current position becomes the pivot, so later random
    /// wandering stays around the spot where the monster was told to hold.
    /// </summary>
    public void onCommandChange()
    {
        if (adventureScene != null &&
            dataobj.isMonster(true))
        {
            Const.Command command = adventureScene.getCommand();
            if (command == Const.Command.Hold)
            {
                resetPivotPos();
            }
        }
    }

    public void resetPivotPos()
    {
        pivotPos = transform.position;
    }

    /// <summary>
    /// Returns the boss position plus this follower's slot offset. Without a boss it logs a warning
    /// and returns the (-9999, -9999) sentinel.
    /// </summary>
    Vector2 getFollowPos()
    {
        if (boss != null)
        {
            Vector2 dstPos = (Vector2)boss.transform.position + this.followOffset;
            return dstPos;
        }
        else
        {
            this.logWarning("there is no boss to follow!");
        }
        return new Vector2(-9999, -9999);
    }

    /// <summary>
    /// Stores the follow point as the pivot, then adds jitter before moving. Each axis gets an
    /// integer from randomIntWithin(-5, 5) times offsetFactor, so with 0.02 the point moves by
    /// about a tenth of a unit at most. Without a boss the pivot becomes the sentinel, which
    /// moveRandom treats as unset.
    /// </summary>
    void followBoss(float offsetFactor = 0.02f)
    {
        Vector2 dstPos = getFollowPos();
        pivotPos = dstPos;

        if (offsetFactor > 0.0f)
        {
            float offsetX = MyUtils.randomIntWithin(-5, 5) * offsetFactor;
            float offsetY = MyUtils.randomIntWithin(-5, 5) * offsetFactor;
            dstPos.x += offsetX;
            dstPos.y += offsetY;
        }

        moveTo(dstPos);
    }
    
    public bool isMoving()
    {
        return bMoving;
    }

    /// <summary>
    /// The ±9999 rectangle leaves random wandering practically unclamped.
    /// </summary>
    public void moveRandom(float factor = 0.2f, bool bForce = false)
    {
        Rect boundary = Rect.MinMaxRect(-9999, -9999, 9999, 9999);

        moveRandom(boundary, factor, bForce);
    }

    /// <summary>
    /// Does nothing while a move is in progress unless bForce is set. It wanders from the pivot
    /// when one is set and otherwise from the foot position. Each axis moves by an integer in [-5,
    /// 5] times factor, up to about ±1 unit with the default 0.2. The result is clamped to the
    /// boundary, so a point at x = 4.6 with xMax 4 becomes 4.
    /// </summary>
    public void moveRandom(Rect boundary, float factor = 0.2f, bool bForce = false)
    {
        if (!bMoving || bForce)
        {
            Vector2 pos = getFootPos();
            if (pivotPos.x > -9999 &&
                pivotPos.y > -9999)
            {
                pos = pivotPos;
            }
            Vector2 dstPos = Vector2.zero;

            float offsetX = MyUtils.randomIntWithin(-5, 5) * factor;
            float offsetY = MyUtils.randomIntWithin(-5, 5) * factor;
            dstPos.x = pos.x + offsetX;
            dstPos.y = pos.y + offsetY;

            if (dstPos.x < boundary.xMin)
            {
                dstPos.x = boundary.xMin;
            }
            else if (dstPos.x > boundary.xMax)
            {
                dstPos.x = boundary.xMax;
            }
            if (dstPos.y < boundary.yMin)
            {
                dstPos.y = boundary.yMin;
            }
            else if (dstPos.y > boundary.yMax)
            {
                dstPos.y = boundary.yMax;
            }

            moveTo(dstPos);
        }
    }

    /// <summary>
    /// Passes the sentinel so the talking spot is chosen next to the other monster.
    /// </summary>
    public bool moveToTalk(MonsterSprite ms)
    {
        return moveToTalk(ms, new Vector2(-9999, -9999));
    }

    /// <summary>
    /// Requires a shop or adventure scene and a different, valid monster. With the sentinel target,
    /// it asks that monster for its talking spot on the side facing this one: a monster to the left
    /// of ms asks with bRight true. Returns whatever moveTo returns.
    /// </summary>
    public virtual bool moveToTalk(MonsterSprite ms, Vector2 targetPos)
    {
        if (ms.isValid && ms != this)
        {
            bool bTalkable = false;
            if (gameScene != null ||
                adventureScene != null)
            {
                bTalkable = true;
            }
            
            if (bTalkable)
            {
                Vector2 myPos = transform.position;
                Vector2 yourPos = ms.transform.position;

                if (targetPos.x < -9000 && targetPos.y < -9000)
                {
                    bool bRight = (myPos.x < yourPos.x);
                    targetPos = ms.getTalkingPos(bRight);
                }

                return moveTo(targetPos);
            }
            else
            {
                this.logWarning("not proceeded...");
            }
        }

        return false;
    }

    /// <summary>
    /// Walks to the fixed arena centre (0, 1.3) only when more than 2 units away, and reports
    /// whether a move was started.
    /// </summary>
    public bool moveToArenaCenter()
    {
        bool bMove = false;
        Vector2 p1 = getFootPos();
        Vector2 p2 = new Vector2(0.0f, 1.3f);
        float distance = MyUtils.getDistance(p1, p2);
        if (distance > 2.0f)
        {
            moveTo(p2);
            bMove = true;
        }

        return bMove;
    }

    /// <summary>
    /// Picks a spot beside the target: 0.5 units short of it horizontally on this monster's side. A
    /// small random vertical shift, randomInt(10) steps of PERIOD_CALL_INTERVAL less 0.5, keeps
    /// several attackers from stacking. The result is limited to 1 unit from this monster: with the
    /// target at (3, 0) and this monster at (0, 0), the spot (2.5, y) is pulled back to the point 1
    /// unit along that line. Returns the sentinel if this monster is invalid or the target is null.
    /// </summary>
    protected Vector2 getTargetMonsterNearPos(MonsterSprite target)
    {
        Vector2 p = new Vector2(-9999, -9999);
        if (!isValid)
        {
            return p;
        }

        if (target == null)
        {
            this.logWarning("target monster is null!!");
            return p;
        }

        Vector2 myPos = getFootPos();
        p = target.getFootPos();
        if (p.x > myPos.x)
        {
            p.x -= 0.5f;
        }
        else
        {
            p.x += 0.5f;
        }

        // to avoid any overlapped positions
        float offsetY = (MyUtils.randomInt(10) * MonsterSprite.PERIOD_CALL_INTERVAL) - 0.5f;
        p.y += offsetY;

        float distance = MyUtils.getDistance(myPos, p);
        if (distance > 1.0f)
        {
            p = MyUtils.getPosBetween2PosByDistance(myPos, p, 1.0f);
        }

        return p;
    }

    /// <summary>
    /// Within 0.5 units of the making spot no move is issued, so arrival would never fire on its
    /// own. Stopping and calling onArrive directly runs the arrival logic at once.
    /// </summary>
    public virtual void moveToItemMaker(ItemMakerSprite ims)
    {
        Vector2 myPos = getFootPos();
        Vector2 dstPos = ims.getMakingPos();
        float distance = MyUtils.getDistance(myPos, dstPos);
        if (distance > 0.5f)
        {
            moveTo(dstPos);
        }
        else
        {
            stop();
            onArrive();
        }
    }

    /// <summary>
    /// Chooses the operating spot or the visiting spot. When already within 0.5 units it runs the
    /// shop arrival decision right away instead of moving. Returns the chosen spot, or the sentinel
    /// for a null equipment.
    /// </summary>
    public virtual Vector2 moveToEquipment(EquipmentSprite eqs, bool bOperate = false)
    {
        if (eqs == null)
        {
            this.logWarning("the passed equipment variable is null!");
            return new Vector2(-9999, -9999);
        }
        
        Vector2 dstPos = bOperate ? eqs.getOperatePos() : eqs.getVisitPos();
        Vector2 myPos = getFootPos();
        float distance = MyUtils.getDistance(myPos, dstPos);
        if (distance > 0.5f)
        {
            moveTo(dstPos);
        }
        else
        {
            decideWhenArriveInShop();
        }

        return dstPos;
    }
        
    /// <summary>
    /// Offsets from the transform position, not the foot position. The Vector3 is converted to
    /// Vector2 for moveTo, dropping z.
    /// </summary>
    public void moveByDistance(float dx, float dy)
    {
        Vector3 p = transform.position;
        p.x += dx;
        p.y += dy;

        moveTo(p);
    }

    public void moveTo(float x, float y)
    {
        moveTo(new Vector2(x, y));
    }

    /// <summary>
    /// Compares with the last requested destination. Unity's Vector2 equality treats nearly equal
    /// points as the same.
    /// </summary>
    bool isSameMovePosition(Vector2 endPos)
    {
        return (endPos == orgMovePos);
    }

    /// <summary>
    /// The callbacks are replaced before the actionable check, so a refused move still drops the
    /// callbacks of any earlier move. Asking for the same destination repeatedly raises
    /// sameMovePosCount: the fourth repeat in a row makes it exceed 3 and triggers onCantMove
    /// instead of moving. Any new destination resets the count. Returns true only when the agent
    /// accepts the destination.
    /// </summary>
    public virtual bool moveTo(Vector2 endPos, TmpArriveDelegate callback = null, TmpCantMoveDelegate callback2 = null, bool bCheckSameMovePosition = true)
    {
        movingDuration = 0.0f;
        tmpArriveCB = callback;
        tmpCantMoveCB = callback2;

        if (!isActionable ||
            !isMovable)
        {
            return false;
        }

        if (bCheckSameMovePosition)
        {
            if (isSameMovePosition(endPos))
            {
                sameMovePosCount += 1;
                if (sameMovePosCount > 3)
                {
                    onCantMove();
                    return false;
                }
            }
            else
            {
                sameMovePosCount = 0;
            }
        }

        // An employee pauses item building while it walks.
        if (employee != null)
        {
            employee.pauseBuildingItem();
        }

        Vector2 myPos = getFootPos();
        orgMovePos = endPos;
        bMoving = true;

        // Facing changes only when the target is at a different x, so purely vertical moves keep
        // the current facing.
        if (endPos.x != myPos.x)
        {
            changeDirection(endPos.x > myPos.x);
        }
        
        if (_agent != null)
        {
            _agent.Stop();
            if (_agent.SetDestination(endPos))
            {
                return true;
            }
        }
        else
        {
            this.logWarning("cannot get the PolyNavAgent object!!!");
        }

        return false;
    }

    /// <summary>
    /// Only a charging monster deals contact damage, and only to attackable monsters on the other
    /// side. The target's collider is turned off and restored after one second, so one overlap
    /// cannot hit the same target again right away. Damage is five times the normal physical
    /// damage, and the target is knocked back away from this monster's position.
    /// </summary>
    protected virtual void OnTriggerEnter2D(Collider2D other)
    {
        if (bCharging)
        {
            MonsterSprite target = other.GetComponent<MonsterSprite>();
            if (target != null &&
                target.bEnemy != bEnemy &&
                target.isAttackable)
            {
                target.disableCollider();
                target.restoreColliderAfter(1.0f);

                int totalDamage = dataobj.calculatePhysicalDamage(target.dataobj) * 5;
                target.hurt(totalDamage, 0, this);
                target.knockback(transform.position);

                SoundManager.play("hit2");
            }
        }
    }

    /// <summary>
    /// Playing the animation makes the sprite shine at DEFAULT_WALK_INTERVAL.
    /// </summary>
    public void becomeInvincible(bool bPlayAnim = false)
    {
        bInvincible = true;

        if (bPlayAnim)
        {
            shine(MonsterSprite.DEFAULT_WALK_INTERVAL);
        }
    }

    public void becomeNonInvincible(bool bPlayAnim = false)
    {
        bInvincible = false;

        if (bPlayAnim)
        {
            stopShine();
        }
    }

    /// <summary>
    /// Clears the moving and clicking flags and halts the agent. It does not call onArrive, so
    /// arrival callbacks stay pending.
    /// </summary>
    public virtual void stop()
    {
        bClicking = false;
        bMoving = false;

        if (_agent != null)
        {
            _agent.Stop();
        }
    }

    public void face(MonsterSprite another)
    {
        if (isValid &&
            another != null)
        {
            face(another.gameObject);
        }
    }

    /// <summary>
    /// Faces right only when the object is strictly to the right; at equal x the monster faces
    /// left.
    /// </summary>
    public void face(GameObject gobj)
    {
        if (isValid)
        {
            Vector3 myPos = transform.position;
            Vector3 yourPos = gobj.transform.position;

            bool bRight = (yourPos.x > myPos.x);
            changeDirection(bRight);
        }
    }

    /// <summary>
    /// Facing right is a 180-degree turn about the y axis, which mirrors every child. The dialogue
    /// message's local x is negated so its world position stays where it was before the turn. The
    /// held weapon recomputes its offset for the new side. Nothing happens when the facing is
    /// unchanged.
    /// </summary>
    public void changeDirection(bool bRight)
    {
        if (isValid &&
            bRight != bFaceRight)
        {
            bFaceRight = bRight;

            float yAngle = bFaceRight ? 180.0f : 0.0f;
            transform.rotation = Quaternion.Euler(0, yAngle, 0);

            if (dialogue != null &&
                dialogue.activeInHierarchy == true)
            {
                Transform tr = dialogue.transform.Find("Message");
                if (tr != null)
                {
                    Vector3 p = tr.localPosition;
                    p.x *= -1;
                    tr.localPosition = p;
                }
            }

            WeaponSprite weapon = this.getHoldingWeapon();
            if (weapon != null)
            {
                weapon.initOffset(bFaceRight);
            }
        }
    }

    /// <summary>
    /// Shop employees take their speed from the employee data, and rushing shop visitors walk at 3.
    /// A non-NPC in battle uses 1.5 times the move-speed factor, doubled for chargers or multiplied
    /// by 1.5 for bosses: a factor of 1.2 gives 1.8, or 3.6 for a charger. Every other case keeps
    /// 1.
    /// </summary>
    public virtual void initWalkSpeed()
    {
        if (isValid)
        {
            float walkSpeed = 1.0f;

            if (gameScene != null)
            {
                if (isEmployee())
                {
                    walkSpeed = employee.getActualWalkSpeed(walkSpeed);
                }
                else if (dataobj.bRush)
                {
                    walkSpeed *= 3.0f;
                }
            }
            else if (isInBattleScene() && !bNPC)
            {
                float f1 = dataobj.getActualMoveSpeedFactor();
                walkSpeed = 1.5f * f1;
                if (dataobj.enemyType == Monster.EnemyType.Charger)
                {
                    walkSpeed *= 2.0f;
                }
                else if (dataobj.isBoss(true))
                {
                    walkSpeed *= 1.5f;
                }
            }

            setWalkSpeed(walkSpeed);
        }
    }

    public virtual void setWalkSpeed(float speed)
    {
        if (isValid && _agent != null)
        {
            _agent.maxSpeed = speed;
        }
    }
   
    /// <summary>
    /// Faces toward the agent's next path point relative to the given position.
    /// </summary>
    protected virtual void onTurning(Vector2 pos)
    {
        if (isValid)
        {
            Vector2 nextPoint = _agent.nextPoint;
            bool bRight = nextPoint.x > pos.x;
            changeDirection(bRight);
        }
    }

    /// <summary>
    /// Plays the walk animation and keeps the sprite facing along the path toward the agent's next
    /// point.
    /// </summary>
    protected virtual void onMove()
    {
        walk();

        if (_agent != null)
        {
            Vector2 pos = _agent.position;
            Vector2 nextPoint = _agent.nextPoint;
            changeDirection(nextPoint.x > pos.x);
        }
    }

    /// <summary>
    /// Ends a charge by restoring invincibility, collider, path, walk speed and material. Ends
    /// direct control and sets bReProcessAction. In the adventure scene it reports a human that
    /// picked up a bribe, or shows the tutorial step for a monster.
    /// </summary>
    protected virtual void onArrive()
    {
        bMoving = false;

        if (bCharging)
        {
            bWillCharge = false;
            bCharging = false;
            becomeNonInvincible(true);
            disableCollider();
            removeChargePath();
            initWalkSpeed();
            resetMaterial();
        }

        if (bControlling)
        {
            bControlling = false;
            bReProcessAction = true;

            if (adventureScene != null)
            {
                if (dataobj.isHuman(false))
                {
                    adventureScene.onHumanPickedBribe();
                }
                else if (dataobj.isMonster(false) && adventureScene.bTutorialEnabled)
                {
                    adventureScene.clearIndicators();
                    adventureScene.showTutorial(158);
                }
            }
        }

        // Sorting is reset only after idle is set, and both happen before any callback runs.
        idle();
        initSortingOrder(0);

        // onArriveCB fires on every arrival. tmpArriveCB belongs to a single moveTo call and is
        // cleared after it runs once.
        if (onArriveCB != null)
        {
            onArriveCB(this);
        }

        if (tmpArriveCB != null)
        {
            tmpArriveCB(this);
            tmpArriveCB = null;
        }

        // Battle takes priority over the shop scene, and the general scene is checked last.
        if (isInBattleScene() && !bNPC)
        {
            decideWhenArriveInAdventure();
        }
        else if (gameScene != null)
        {
            decideWhenArriveInShop();
        }
        else if (myScene != null)
        {
            decideWhenArriveInGeneralScene();
        }
    }

    /// <summary>
    /// Empty hook that battle subclasses override.
    /// </summary>
    protected virtual void decideWhenArriveInAdventure()
    {
    }

    /// <summary>
    /// Returns at once while not actionable or while already waiting for a response. Employees hand
    /// the decision to their employee object. A shopping visitor at a visitable equipment waits a
    /// think time and then acts on it. A visitor in checkout status shows the checkout wait. If
    /// neither starts anything, bContinue stays false and the shop routine moves on.
    /// </summary>
    protected virtual void decideWhenArriveInShop()
    {
        if (!isActionable ||
            bWaitingResponse)
        {
            return;
        }
        
        if (employee != null)
        {
            employee.decideWhenArriveInShop();
            return;
        }

        bool bContinue = false;
        if (targetEquipment != null)
        {
            face(targetEquipment.gameObject);
        }

        if (isShopping())
        {
            if (targetEquipment != null &&
                targetEquipment.dataobj.isAbleToBeVisited())
            {
                face(targetEquipment.gameObject);

                // At a rack, a thinking bubble appears after 1 to 2 seconds and stays 2.5 seconds.
                // The total think time is (delay + 2.5), halved for a rush, plus 2 to 4 seconds,
                // and that sum is halved again for a rush. With a 1.5 delay and 3 extra seconds
                // this gives 7 seconds normally, and (4 / 2 + 3) / 2 = 2.5 when rushing.
                float think = MyUtils.randomWithin(MonsterSprite.PERIOD_CALL_INTERVAL, 0.3f);
                if (targetEquipment.isRack())
                {
                    think = MyUtils.randomWithin(1.0f, 2.0f);
                    delayProcess(think, () =>
                    {
                        thinkSerially(2.5f);
                    });

                    think += 2.5f;
                    if (dataobj.bRush)
                    {
                        think /= 2.0f;
                    }

                    think += MyUtils.randomWithin(2.0f, 4.0f);
                    if (dataobj.bRush)
                    {
                        think /= 2.0f;
                    }
                }

                // The delayed action is kept in arriveInShopDelayedCoroutine. Its body reads
                // targetEquipment when it runs, not when it was scheduled, so it checks for null
                // again.
                arriveInShopDelayedCoroutine = delayProcess(think, () =>
                {
                    hideThinkingBubble();
                    if (targetEquipment == null)
                    {
                        this.logWarning("should not happen this!!");
                        return;
                    }

                    if (!browsedEquipments.Contains(targetEquipment))
                    {
                        browsedEquipments.Add(targetEquipment);
                    }

                    // Thieves try to steal and pissed customers kick the rack; neither acts on
                    // vending machines. Other visitors browse the rack's items. An item bought
                    // from a vending machine is checked out at once and dropped from the chosen
                    // list, and the package is hidden when that list becomes empty.
                    if (targetEquipment.isRack())
                    {
                        RackSprite rs = (RackSprite)targetEquipment;
                        if (dataobj.isThief())
                        {
                            if (!targetEquipment.isVendingMachine())
                            {
                                bool bStealSuccessfully = stealItem(rs);
                                if (bStealSuccessfully)
                                {
                                    becomeThief();
                                }
                            }
                        }
                        else if (dataobj.isPissedCustomer())
                        {
                            if (!targetEquipment.isVendingMachine())
                            {
                                kickRack(rs);
                            }
                        }
                        else
                        {
                            // The rack's items are copied into a separate list, so addChosenItem
                            // removing the item from the rack does not change the list being
                            // browsed.
                            List<Item> items = new List<Item>(rs.getItems());
                            Item.Kind itemKind = rs.getAcceptableItemKind();
                            Item choosedItem = browseItems(items, itemKind);
                            if (choosedItem != null)
                            {
                                bool bAdded = addChosenItem(choosedItem);
                                if (bAdded)
                                {
                                    if (targetEquipment.isVendingMachine())
                                    {
                                        processCheckout(choosedItem);
                                        dataobj.chosenItems.Remove(choosedItem);
                                        if (dataobj.chosenItems.Count == 0)
                                        {
                                            hidePackage();
                                        }
                                        targetEquipment = null;
                                    }
                                    else
                                    {
                                        playSoundEffect("choose_item");
                                    }
                                }
                            }
                        }

                        // After any rack visit the target is cleared and the shop routine
                        // continues.
                        targetEquipment = null;
                        processNextActionInShopRoutine(PROCESS_ACTION_IN_SHOP_DELAY);
                    }
                    else if (targetEquipment.dataobj.isAbleToBeWaited())
                    {
                        // Waitable equipment shows an icon chosen by its type, with no icon for
                        // other types. The visitor is flagged as waiting only if the bubble was
                        // actually shown.
                        if (!bWaitingResponse &&
                            !bProcessingResponse)
                        {
                            Sprite sprite = null;
                            switch (targetEquipment.dataobj.type)
                            {
                                case (Equipment.Type.Enchanter):
                                    sprite = MyUtils.getSpriteFromSheet("icon_enchant_item");
                                    break;
                                case (Equipment.Type.Repairer):
                                case (Equipment.Type.AdvanceRepairer):
                                    sprite = MyUtils.getSpriteFromSheet("icon_repair_item");
                                    break;
                                case (Equipment.Type.Upgrader):
                                    sprite = MyUtils.getSpriteFromSheet("icon_upgrade_item");
                                    break;
                                case (Equipment.Type.OperatingTable):
                                    sprite = MyUtils.getSpriteFromSheet("icon_change_face");
                                    break;
                            }
                            bool bShowWaiting = showWaitingResponse(sprite);
                            if (bShowWaiting)
                            {
                                bWaitingResponse = true;
                            }
                        }
                        else
                        {
                            this.log("already waiting for response...");
                        }
                    }
                    else if (targetEquipment.dataobj.isAbleToBeOperated())
                    {
                        processOperating();
                    }
                });
                bContinue = true;
            }
        }
        else if (dataobj.status == Monster.Status.CheckOut)
        {
            if (!bWaitingResponse &&
                !bProcessingResponse)
            {
                bContinue = showWaitingCheckout();
                if (bContinue)
                {
                    bWaitingResponse = true;
                }
            }
            else
            {
                this.log("already waiting for checkout...");
            }
        }

        if (!bContinue)
        {
            processNextActionInShopRoutine(PROCESS_ACTION_IN_SHOP_DELAY);
        }
    }

    /// <summary>
    /// A monster that reaches a spawn area in a general scene asks to be removed through
    /// onRemoveCB.
    /// </summary>
    protected virtual void decideWhenArriveInGeneralScene()
    {
        if (myScene.isMonsterOnTheSpawnArea(this))
        {
            if (onRemoveCB != null)
            {
                onRemoveCB(this);
            }
        }
    }
    
    /// <summary>
    /// Needs the item to belong to a rack, and enough tmpMoney and level to afford it. The price
    /// comes out of tmpMoney: 100 money and a price of 30 leave 70. The rack sprite is looked up
    /// before item.rack is cleared, because the lookup uses that reference. The item is then
    /// removed from its rack, the rack display is refreshed, and the package is shown. Returns
    /// false, changing nothing, when a check fails.
    /// </summary>
    public bool addChosenItem(Item item)
    {
        if (item.rack == null)
        {
            this.logWarning("there is no parent rack object! item: " + item);
            return false;
        }

        int price = item.getAcutalPrice();
        int requiredLevel = item.getRequiredLevel();
        if (dataobj.tmpMoney >= price &&
            dataobj.level >= requiredLevel)
        {
            dataobj.tmpMoney -= price;
            dataobj.chosenItems.Add(item);
            dataobj.bDidShopping = true;
            RackSprite rs = gameScene.findRackSpriteByData(item.rack);
            item.rack.removeItem(item);
            item.rack = null;

            if (rs != null)
            {
                rs.updateDisplay();
            }

            showPackage();
            return true;
        }
        else
        {
            this.logWarning("money or level is not enough");
        }
        
        return false;
    }

    /// <summary>
    /// In the shop a monster gets three retries. Each says which equipment it cannot reach and
    /// makes it blink, then resumes the routine after 4.5 seconds. The fourth failure resets the
    /// counter, drops all chosen items, shows disappointment and sets Leaving. With that status the
    /// arrival decision falls through to the next shop action.
    /// </summary>
    protected virtual void onCantMove()
    {
        stop();
        idle();

        if (gameScene != null)
        {
            if (cantMoveRetry < 3)
            {
                cantMoveRetry++;

                if (targetEquipment != null)
                {
                    string es = targetEquipment.dataobj.getName();
                    string msg = MyUtils.getString("S_SPEAK_CANT_MOVE_TO", es);
                    speak(msg, 1.0f, true, 2.5f);
                    targetEquipment.blink();
                }
                else if (isEmployee())
                {
                    EquipmentSprite e = employee.getOperatingEquipment();
                    if (e != null)
                    {
                        string es = e.dataobj.getName();
                        string msg = MyUtils.getString("S_SPEAK_CANT_MOVE_TO", es);
                        speak(msg, 1.0f, true, 2.5f);
                        e.blink();
                    }
                    else
                    {
                        speak("S_SPEAK_CANT_MOVE_THERE", 1.0f, true, 2.5f);
                    }
                }

                float delay = 4.5f;
                delayProcess(delay, () =>
                {
                    processNextActionInShopRoutine(PROCESS_ACTION_IN_SHOP_DELAY, true, false);
                });
            }
            else
            {
                cantMoveRetry = 0;

                dropAllChosenItems();
                hidePackage();

                showEmotion(Emotion.Disappoint);
                SoundManager.play("disappoint");

                dataobj.status = Monster.Status.Leaving;
                decideWhenArriveInShop();
            }
        }
        else if (adventureScene != null)
        {
            // A blocked charge retries toward the midpoint between the current position and the
            // charge point, halving the distance each time. It returns early, so the can't-move
            // callback is not run.
            if (bCharging)
            {
                chargePos = MyUtils.getPosBetween2Pos(getFootPos(), chargePos, 0.5f);
                chargeTo(chargePos);
                return;
            }
        }

        // Like the arrive callback, the can't-move callback runs at most once per moveTo call.
        if (tmpCantMoveCB != null)
        {
            tmpCantMoveCB(this);
            tmpCantMoveCB = null;
        }
    }

    #endregion

    #region running

    public void running()
    {
        showRunningAnim();
    }

    public void unRunning()
    {
        if (runningAnim != null)
        {
            runningAnim.SetActive(false);
        }
    }

    #endregion

    #region update animation
    
    /// <summary>
    /// Defers to the base class but gives the default offset 1 instead of 0.
    /// </summary>
    public override int initSortingOrder(int offset = 1)
    {
        return base.initSortingOrder(offset);
    }

    /// <summary>
    /// Layers the parts relative to z. Head and running effect sit at z+1, head children and dead
    /// face at z+2, the custom object at z+3, the t-shirt and canvas at z+4, the logo at z+5 and
    /// money eyes at z+10. Shadows go far below, at z-100 and z-200.
    /// </summary>
    public override void setSortingOrder(int z)
    {
        // The old body order is read before the body is changed so that effect children keep their
        // own offset. An effect at 13 with the body at 10 has offset 3 and moves to 23 when z is
        // 20. Effects without a renderer use offset 5, and their children sit one above.
        int myZ = this.getSortingOrder();

        if (body != null)
        {
            MyUtils.setSortingOrder(body, z);
        }

        if (head != null)
        {
            MyUtils.setSortingOrder(head, z + 1);
        }

        if (moneyEyes != null)
        {
            MyUtils.setSortingOrder(moneyEyes, z + 10);
        }

        if (runningAnim != null)
        {
            MyUtils.setSortingOrder(runningAnim, z + 1);
        }

        if (deadFace != null)
        {
            MyUtils.setSortingOrder(deadFace, z + 2);
        }

        if (custobj != null)
        {
            MyUtils.setSortingOrder(custobj, z + 3);
        }

        if (tshirt != null)
        {
            MyUtils.setSortingOrder(tshirt, z + 4);
        }

        if (tshirtLogo != null)
        {
            MyUtils.setSortingOrder(tshirtLogo, z + 5);
        }

        if (shadow != null)
        {
            MyUtils.setSortingOrder(shadow, z - 100);
        }

        if (deadShadow != null)
        {
            MyUtils.setSortingOrder(deadShadow, z - 200);
        }

        if (head)
        {
            foreach (Transform item in head.transform)
            {
                MyUtils.setSortingOrder(item.gameObject, z + 2);
            }
        }

        if (canvas != null)
        {
            canvas.sortingOrder = z + 4;

            // dialogue, painAnim, redAlert, orangeAlert ..
            foreach(Transform tr in canvas.transform)
            {
                MyUtils.setSortingOrder(tr.gameObject, canvas.sortingOrder);
            }
        }

        if (specialIconsPanel != null)
        {
            foreach (Transform tr in specialIconsPanel.transform)
            {
                MyUtils.setSortingOrder(tr.gameObject, canvas.sortingOrder + 1);
            }
        }

        if (effectPanel != null)
        {
            foreach (Transform tr in effectPanel.transform)
            {
                int offset = 0;
                Renderer rd = tr.GetComponent<Renderer>();
                if (rd != null)
                {
                    offset = rd.sortingOrder - myZ;
                }
                else
                {
                    offset = 5;
                }
                MyUtils.setSortingOrder(tr.gameObject, z + offset);
                foreach (Transform tr2 in tr.transform)
                {
                    MyUtils.setSortingOrder(tr2.gameObject, z + offset + 1);
                }
            }
        }

        if (stuffPanel != null)
        {
            foreach (Transform tr in stuffPanel.transform)
            {
                // Read after the body was updated, so stuff items end up at z+1.
                MyUtils.setSortingOrder(tr.gameObject, this.getSortingOrder() + 1);
            }
        }

        if (magicalShield != null)
        {
            MyUtils.setSortingOrder(magicalShield, canvas.sortingOrder + 1);
        }
    }

    /// <summary>
    /// The body's order stands for the whole monster, with 0 when there is no body.
    /// </summary>
    public override int getSortingOrder()
    {
        if (body != null)
        {
            return MyUtils.getSortingOrder(body);
        }
        return 0;
    }

    public int getCanvasSortingOrder()
    {
        if (canvas != null)
        {
            return canvas.sortingOrder;
        }
        return 0;
    }

    /// <summary>
    /// Tints only the body, head, t-shirt and custom object; other parts such as the logo or
    /// shadows keep their colour.
    /// </summary>
    public void setColor(Color color)
    {
        if (body != null)
        {
            MyUtils.setColor(body, color);
        }
        if (head != null)
        {
            MyUtils.setColor(head, color);
        }
        if (tshirt != null)
        {
            MyUtils.setColor(tshirt, color);
        }
        if (custobj != null)
        {
            MyUtils.setColor(custobj, color);
        }
    }

    /// <summary>
    /// Sets the FX colour on the same four parts that setColor tints, and removeColorFx clears it
    /// from them.
    /// </summary>
    public void setColorFx(Color color)
    {
        if (body != null)
        {
            MyUtils.setFxColorRGB(body, color);
        }
        if (head != null)
        {
            MyUtils.setFxColorRGB(head, color);
        }
        if (tshirt != null)
        {
            MyUtils.setFxColorRGB(tshirt, color);
        }
        if (custobj != null)
        {
            MyUtils.setFxColorRGB(custobj, color);
        }
    }

    public void removeColorFx()
    {
        if (body != null)
        {
            MyUtils.removeFxColorRGB(body);
        }
        if (head != null)
        {
            MyUtils.removeFxColorRGB(head);
        }
        if (tshirt != null)
        {
            MyUtils.removeFxColorRGB(tshirt);
        }
        if (custobj != null)
        {
            MyUtils.removeFxColorRGB(custobj);
        }
    }

    /// <summary>
    /// Fake or invincible monsters ignore freezing. Each call adds one up to a cap of 8, and freeze
    /// runs exactly when the count reaches 8. Further calls then do nothing until resetFreezeCount.
    /// </summary>
    public void increaseFreezeCount()
    {
        if (!bFake &&
            !bInvincible &&
            freezeCount < 8)
        {
            freezeCount++;
            if (freezeCount >= 8)
            {
                freeze();
            }
        }
    }

    public void resetFreezeCount()
    {
        freezeCount = 0;
    }

    #endregion

    #region drink/eat/seize

    /// <summary>
    /// Refuses a timed potion while another potion is working. Potions with no effect time are
    /// always accepted, and the drinking coroutine is started.
    /// </summary>
    public bool drink(Potion pt)
    {
        if (pt.effectTime > 0 &&
            dataobj.workingPotion != null)
        {
            return false;
        }

        StartCoroutine(processDrinkRoutine(pt));

        return true;
    }

    #endregion
}
