/*
 * Runs a monster sprite's decisions as coroutines. The battle loop picks, each pass, between a
 * special ability, a potion, a skill, a spell, an attack, a chase or idle movement. A
 * general-scene loop and a shop loop also exist, and the shop loop moves a customer through
 * Waiting, Coming/Shopping, CheckOut, Leaving and Finished, acting on each status.
 * stopNextActionRoutine and reProcessNextActionRoutine choose among these loops in the same
 * priority order. A watchdog coroutine counts seconds without activity and seconds of
 * invincibility, and recovers the sprite when either runs too long, which is why the battle loop
 * resets its counter whenever it acts. Spell cooldowns, effects, equipment targeting and thief
 * behaviour all read and write the shared dataobj.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public partial class MonsterSprite : MyObject {

    // adventure actions

    virtual protected IEnumerator _processNextActionInAdventureRoutine() {
        // Waits one polling interval before the first pass, then makes one decision per pass until
        // isActionable turns false; each branch yields for the length of what it started, so the
        // next pass does not cut it short.
        yield return new WaitForSeconds(PERIOD_CALL_INTERVAL);

        while (isActionable) {
            // While either scene is paused, or the sprite is controlled, recalled or mid special
            // action, the loop only polls at PERIOD_CALL_INTERVAL and decides nothing; && binds
            // tighter than ||, so each scene test is null-guarded on its own.
            if (adventureScene != null && adventureScene.isPaused()
                || arenaScene != null && arenaScene.isPaused()
                || bControlling || bRecalling || isProcessingSpecialAction) {

                yield return new WaitForSeconds(PERIOD_CALL_INTERVAL);
                continue;
            }

            // Without an adventure scene (as in the arena) the command stays Fight; the command
            // later decides whether a monster may attack or chase far from its pivot and how it
            // moves when idle.
            Const.Command command = Const.Command.Fight;
            if (adventureScene != null) {
                command = adventureScene.getCommand();
            }

            // bDidAction marks the pass as used: every later branch except the fake and fear
            // checks is skipped once it is true, so at most one of special action, potion, skill,
            // spell, attack or chase runs per pass.
            bool bDidAction = false;

            // if you can't move, just stand and stay there
            if (!isMovable) {
                // An immobile sprite stands for a second and uses up its pass, but the fake and
                // fear checks below still run in the same pass.
                stand(true);
                bDidAction = true;
                resetDetectNoActionCount();
                yield return new WaitForSeconds(1.0f);
            }

            // if fake, follow boss
            if (bFake) {
                // Fake clones never fight, cast or chase; they only trail the boss and jump to the
                // next pass with continue.
                followBoss(0.3f);
                resetDetectNoActionCount();
                yield return new WaitForSeconds(1.0f);
                continue;
            }   // end if

            // if effected by fear, just run around
            if (dataobj.hasEffect(Effect.Type.Fear)) {
                // Under Fear the sprite wanders randomly, and because isAbleToPerformSpecialAction
                // also returns false under Fear, none of the potion, skill or spell blocks run
                // either.
                moveRandom(DEFAULT_WALK_INTERVAL, false);
                resetDetectNoActionCount();
                yield return new WaitForSeconds(1.0f);
                bDidAction = true;
            }   // end if

            // check special action
            if (!bDidAction && !bFake) {
                // processSpecialAction returns how long the started ability takes, or 0 when
                // nothing started; a positive value is waited out so the ability finishes before
                // the next decision.
                float spActionDuration = processSpecialAction();
                if (spActionDuration > 0) {
                    yield return new WaitForSeconds(spActionDuration);
                    bDidAction = true;
                }
            }

            // Potions, skills and spells are only open to sprites that are not fake or summoned
            // and are free of Chaos and Fear; each also needs its own chance roll, so a sprite
            // able to act may still fall through to fighting.
            if (isAbleToPerformSpecialAction()) {
                // check potion
                if (!bDidAction && chance(80)) {
                    // decide whether using potion based on game mode
                    if (adventureScene.isPotionDrinkable()) {
                        // The drink is only tried when the adventure scene allows potions; after a
                        // successful drink the sprite pauses one second and then stops.
                        bool bDrank = attemptDrinkPotion();
                        if (bDrank) {
                            resetDetectNoActionCount();
                            yield return new WaitForSeconds(1.0f);
                            stop();
                            bDidAction = true;
                        }
                    }
                }   // end if

                // check skill
                if (!bDidAction && dataobj.hasActiveSkill() && chance(90)) {
                    // A failed skill attempt leaves bDidAction false, so the spell checks below
                    // still get their own rolls in the same pass.
                    bool bDid = attemptPerformSkill();
                    if (bDid) {
                        bDidAction = true;
                    }
                }   // end if

                // check postive magic
                if (!bDidAction && dataobj.hasPostiveMagic() && chance(90)) {
                    // Friends within 3 units are shuffled so the ally helped first is random. Dead
                    // allies other than this sprite are candidates for Resurrect; living ones
                    // below 70% HP get one random positive spell other than Resurrect. The loop
                    // stops at the first successful cast.
                    List<MonsterSprite> monsterList = getFriendlyNonSummonedFakeTargetsWithin(3.0f, false, true);
                    MyUtils.shuffle(monsterList);
                    foreach (MonsterSprite ms in monsterList) {
                        if (!ms.isAlive(false)
                            && ms != this) {

                            // resurrect a monster who is dead
                            if (dataobj.hasMagic(Magic.Type.Resurrect)
                                && attemptCastMagic(Magic.Type.Resurrect, ms, false)) {
                                stop();
                                bDidAction = true;
                                break;
                            }
                        } else if (ms.isHpLower(0.7f)) {
                            // Rejuvenation is skipped for a target that already has RestoreHp, so
                            // it is not cast on top of a running heal; any other picked spell goes
                            // ahead.
                            bool bGoAhead = true;

                            // choose one kind of postive magic excluding resurrection
                            List<Magic.Type> exceptList = new List<Magic.Type>() {
                                                                Magic.Type.Resurrect
                                                            };
                            // Unknown comes back when no positive spell other than Resurrect is
                            // available, and then this ally is passed over.
                            Magic.Type magicType = dataobj.getARandomPostiveMagic(exceptList);
                            if (magicType != Magic.Type.Unknown) {
                                // rejection condition
                                if (magicType == Magic.Type.Rejuvenation
                                    && ms.dataobj.hasEffect(Effect.Type.RestoreHp)) {
                                    bGoAhead = false;
                                }

                                // attempt go ahead
                                if (bGoAhead && attemptCastMagic(magicType, ms, false)) {
                                    stop();
                                    bDidAction = true;
                                    break;
                                }
                            }
                        }
                    }   // end foreach

                    // idle to see effects
                    if (bDidAction) {
                        // The 1.5 second pause only follows a successful cast, letting the spell's
                        // effect play before the next decision.
                        resetDetectNoActionCount();
                        yield return new WaitForSeconds(1.5f);
                    }
                }   // end if

                // check destructive magic
                if (!bDidAction && dataobj.hasDestructiveMagic() && chance(90)) {
                    // Only attackable hostiles within 4 units count. Three or more always justify
                    // the spell; one or two only when regenMp is above 3; none means no cast. For
                    // example, two targets with regenMp 2 skip the cast, while two targets with
                    // regenMp 4 go ahead.
                    List<MonsterSprite> monsterList = getHostileTargetsWithin(4.0f, false);
                    monsterList = getTargetsAttackableFromList(monsterList);
                    bool bProceed = false;
                    if (monsterList.Count >= 3) {
                        bProceed = true;
                    } else if (monsterList.Count > 0) {
                        if (dataobj.regenMp > 3) {
                            bProceed = true;
                        }
                    }
                    if (bProceed) {
                        Magic.Type magicType = dataobj.getARandomDestructiveMagic();
                        // Destructive and summon spells are cast with a null target, unlike the
                        // positive spells above, which name an ally.
                        if (attemptCastMagic(magicType, null, false)) {
                            resetDetectNoActionCount();
                            yield return new WaitForSeconds(1.5f);
                            stop();
                            bDidAction = true;
                        }
                    }
                }   // end if

                // check summon magic
                if (!bDidAction && dataobj.hasSummonMagic() && chance(90)) {
                    // A summon is only tried when some attackable hostile is within 5 units.
                    MonsterSprite target = getARandomAttackableHostileTargetWithin(5.0f);
                    if (target != null) {
                        Magic.Type magicType = dataobj.getARandomSummonMagic();
                        if (attemptCastMagic(magicType, null, false)) {
                            resetDetectNoActionCount();
                            yield return new WaitForSeconds(1.5f);
                            stop();
                            bDidAction = true;
                        }
                    }
                }   // end if

            }   // end if

            // check enemy
            if (!bDidAction) {
                // Under Taunt an existing target is kept even if detectEnemy would pick another;
                // otherwise the target is re-detected every pass and may become null.
                if (dataobj.hasEffect(Effect.Type.Taunt) && targetEnemy != null) {
                    // continously processing when effected by taunt.
                } else {
                    targetEnemy = detectEnemy();
                }

                // refresh target enemy if exist
                if (targetEnemy != null) {
                    if (adventureScene != null) {
                        // show story in battle scene
                        if (!bFake && dataobj.isBoss(false) && !bSkipStory) {
                            // A boss that is not a fake triggers its story in the adventure scene
                            // unless bSkipStory is set.
                            adventureScene.showStoryByBoss(dataobj.type);
                        }
                    }

                    // processs when found new enemy
                    if (!bSurprised) {
                        // The first pass that sees an enemy after seeing none shows surprise and
                        // waits TRACE_ENEMY_DELAY before reacting; bSurprised is only cleared on a
                        // pass that finds no target.
                        bSurprised = true;
                        stand(true);
                        stop();
                        showEmotion(Emotion.Surprise);
                        resetDetectNoActionCount();
                        yield return new WaitForSeconds(TRACE_ENEMY_DELAY);
                    }   // end if

                    // enemy may disappeared due to exception

                    if (targetEnemy != null) {
                        Vector2 currPos = getFootPos();
                        Vector2 enemyPos = targetEnemy.getFootPos();

                        // Reach is 1 unit plus attackRange scaled by ATTACK_RANGE_FACTOR. The
                        // vertical tolerance stays 0.5 unless attackRange is 2 or more, when it
                        // becomes half of attackRange: attackRange 4 gives rangeY 2, while 1.5
                        // keeps 0.5. Both the straight distance and the vertical gap must be
                        // within these limits to attack.
                        float range = 1.0f;
                        float rangeY = 0.5f;

                        // attack
                        float attackRange = dataobj.attackRange;

                        // normal monster has Y-range 0.5
                        if (attackRange >= 2f) {
                            rangeY = attackRange / 2f;
                        }
                        range += attackRange * ATTACK_RANGE_FACTOR;

                        float distance = Vector2.Distance(currPos, enemyPos);
                        float diffY = Mathf.Abs(enemyPos.y - currPos.y);

                        // attack!!
                        if (distance <= range && diffY <= rangeY) {
                            bool bAttackTarget = true;

                            // monster can be stopped if target is too far
                            if (dataobj.isMonster(true) && command == Const.Command.Follow) {
                                // Under Follow, a monster more than 6 units from its follow
                                // position holds its attack even with an enemy in reach, and falls
                                // through to the idle movement below.
                                Vector2 followPos = getFollowPos();
                                distance = MyUtils.getDistance(followPos, currPos);
                                if (distance > 6.0f) {
                                    bAttackTarget = false;
                                }
                            }   // end if

                            if (bAttackTarget) {
                                face(targetEnemy);
                                resetDetectNoActionCount();
                                // The sprite turns to the target and waits 0.15 seconds before
                                // attacking; attack() returns a duration that is waited out before
                                // the next pass.
                                yield return new WaitForSeconds(0.15f);
                                float duration = attack();
                                yield return new WaitForSeconds(duration);
                                bDidAction = true;
                            }
                        } else {
                            // Out of reach: monsters under Follow first move their pivot to the
                            // follow position, and under Follow or Hold they refuse to chase an
                            // enemy more than 6 units from that pivot. Under Fight, and for
                            // non-monster sprites, the chase always happens. With Hold and pivot
                            // (0,0), an enemy at (7,0) is ignored and the idle branch returns the
                            // sprite to its pivot.
                            bool bMoveToTarget = true;
                            if (dataobj.isMonster(true)) {
                                if (command == Const.Command.Follow) {
                                    pivotPos = getFollowPos();
                                }

                                if (command == Const.Command.Follow || command == Const.Command.Hold) {
                                    // monster can be stopped if target is too far
                                    distance = MyUtils.getDistance(pivotPos, enemyPos);
                                    if (distance > 6.0f) {
                                        bMoveToTarget = false;
                                    }
                                }   // end if
                            }   // end if

                            if (bMoveToTarget) {
                                Vector2 targetPos = getTargetMonsterNearPos(targetEnemy);
                                moveTo(targetPos);
                                bDidAction = true;
                            }

                            // Whether or not it chased, a pass with a target in sight only waits
                            // one polling interval so the distance is checked again quickly.
                            resetDetectNoActionCount();
                            yield return new WaitForSeconds(PERIOD_CALL_INTERVAL);
                        }
                    }
                } else {
                    // Clearing bSurprised lets the next enemy that comes into sight trigger the
                    // surprise reaction again.
                    bSurprised = false;
                }
            }

            // move or take action if you didn't
            if (!bDidAction) {
                // select move order if you are monster
                if (dataobj.isMonster(true)) {
                    // When nothing else happened: in the arena a monster heads for the center and
                    // wanders if moveToArenaCenter returns false; elsewhere its command decides.
                    // Follow and Fight both follow the boss with different arguments, Hold idles
                    // and walks back to pivotPos, and without a boss the monster wanders.
                    if (arenaScene != null) {
                        if (!moveToArenaCenter()) {
                            moveRandom(DEFAULT_WALK_INTERVAL, false);
                        }
                    } else {
                        switch (command) {
                            case Const.Command.Follow:
                                if (boss != null) {
                                    followBoss(0.02f);
                                } else {
                                    moveRandom(DEFAULT_WALK_INTERVAL, false);
                                }
                                break;

                            case Const.Command.Fight:
                                if (boss != null) {
                                    followBoss(0.3f);
                                } else {
                                    moveRandom(DEFAULT_WALK_INTERVAL, false);
                                }
                                break;

                            case Const.Command.Hold:
                                idle();
                                moveTo(pivotPos);
                                break;
                        }
                    } // end if
                } // end if

                // summoned monster move like monster
                else if (dataobj.isSummonedCreature()) {
                    // Summoned creatures trail the boss; any other kind of sprite just wanders.
                    followBoss(0.3f);
                } else {
                    moveRandom(DEFAULT_WALK_INTERVAL, false);
                }

                // The idle move counts as activity for the watchdog and is given one second before
                // the next decision.
                resetDetectNoActionCount();
                yield return new WaitForSeconds(1.0f);
            }

            // A short wait at the end of every pass, so the loop always yields even when every
            // branch was skipped.
            yield return new WaitForSeconds(0.05f);
        }

        // while isActionable

        yield return new WaitForSeconds(2.0f);
    } // end _processNextActionInAdventureRoutine

    /// <summary>
    /// Only human sprites have special abilities, chosen by enemyType. Each needs a
    /// MyUtils.chance(4) roll, and most also need their own in-progress flag to be clear;
    /// NeedleMaster and SoulHunter also spend 50 spEnergy, so they need at least 50 stored. The
    /// returned 2.5 to 5 seconds is how long the battle loop waits, and 0 means nothing started.
    /// </summary>
    virtual protected float processSpecialAction() {
        float duration = 0;

        if (dataobj.isHuman(false)) {
            switch (dataobj.enemyType) {
                case Monster.EnemyType.Charger:
                    if (!bWillCharge && MyUtils.chance(4)) {
                        Player plr = getPlayer();
                        // With no player to charge at, nothing starts and the duration stays 0.
                        if (plr != null) {
                            charge(plr);
                            duration = 3f;
                        }
                    }
                    break;

                case Monster.EnemyType.Bomber:
                    if (!bBombing && MyUtils.chance(4)) {
                        throwBombs();
                        duration = 3f;
                    }
                    break;

                case Monster.EnemyType.Poisoner:
                    if (!bPoisoning && MyUtils.chance(4)) {
                        releaseGas();
                        duration = 5f;
                    }
                    break;

                case Monster.EnemyType.FireMaster:
                    if (!bCallingFire && MyUtils.chance(4)) {
                        callFireColumns();
                        duration = 4f;
                    }
                    break;

                case Monster.EnemyType.NeedleMaster:
                    if (!bCallingNeedle
                        && spEnergy >= 50
                        && MyUtils.chance(4)) {
                        // Energy is taken before the rain starts; for example, 70 spEnergy leaves
                        // 20, too little for another rain until it rises to 50 again.
                        spEnergy -= 50;
                        callNeedleRain();
                        duration = 3f;
                    }
                    break;

                case Monster.EnemyType.SoulHunter:
                    if (spEnergy >= 50
                        && MyUtils.chance(4)) {
                        spEnergy -= 50;
                        summonGhosts();
                        duration = 2.5f;
                    }
                    break;
            }
        }

        return duration;
    } // end function

    //////////////////////////////// general actions ////////////////////////////////////


    protected virtual void processNextActionGeneralRoutine() {
        // Only a valid sprite starts the general-scene loop; the coroutine handle is kept so the
        // loop can be stopped later.
        if (isValid) {
            nextActionInGeneralSceneCoroutine = _processNextActionInGeneralSceneRoutine();
            StartCoroutine(nextActionInGeneralSceneCoroutine);
        }
    } // end function

    protected virtual IEnumerator _processNextActionInGeneralSceneRoutine() {
        // The loop ends for good once the scene is paused or the sprite stops being actionable; it
        // does not wait out a pause, so it only runs again if processNextActionGeneralRoutine is
        // called again.
        yield return new WaitForSeconds(PERIOD_CALL_INTERVAL);

        while (isActionable && !myScene.isPaused()) {
            // process next event
            if (processNextActionCB != null) {
                // With a callback, the callback decides the action after a random 0.05 to 0.3
                // second offset, which keeps sprites from acting in lockstep; without one, the
                // sprite keeps walking toward destinationPos.
                float beginingDelay = MyUtils.randomWithin(0.05f, 0.3f);
                yield return new WaitForSeconds(beginingDelay);
                processNextActionCB(this);
            } else {
                moveTo(destinationPos, null, null, false);
            }

            // Every pass ends with a random 0.5 to 1.5 second pause.
            float delay = MyUtils.randomWithin(0.5f, 1.5f);
            yield return new WaitForSeconds(delay);
        }   // end while
    } // end generator

    ///////////////////////////////// shop scene actions //////////////////////////////////

    private bool willEnterShop() {
        // Decides with one chance roll whether a passer-by enters; a closed shop always refuses.
        if (GameScene.instance.isShopClosed()) {
            return false;
        }

        // calulate chance by game data
        int enterProb = 20;

        // chance by visitor count
        int visitorCount = GameData.instance.getReviews().Count;
        if (visitorCount > 10) {
            float underScore = 3.0f;
            float visitScore = GameData.instance.getAvgReviewScores();
            if (visitScore > 0) {
                float diffScore = visitScore - underScore;
                enterProb += (int)(diffScore * 8.0f);
            }
        }

        // chance by information
        if (TempData.instance.isInPromotion()) {
            enterProb += 5;
        }

        if (dataobj.isThief() || dataobj.isPissedCustomer()) {
            enterProb += 20;
        }
        return chance(enterProb);
    } // end function

    /// <summary>
    /// Advances the shop status by one step. Waiting becomes Leaving unless the sprite is in the
    /// outside area and willEnterShop succeeds; then it becomes Coming, is flagged as visited and
    /// counts toward the total and daily visit figures.
    /// </summary>
    public void changeStatusInShop() {
        if (dataobj.status == Monster.Status.Waiting) {
            // waiting is going outside
            dataobj.status = Monster.Status.Leaving;

            // you may go into shop while you are waiting in waiting area
            if (gameScene.isMonsterOnOutsideArea(this)) {
                if (willEnterShop()) {
                    dataobj.status = Monster.Status.Coming;
                    dataobj.bVisistedShop = true;
                    GameData.instance.increaseTotalVisitedCustomers();
                    GameData.instance.increaseDailyReportVisits();
                }
            } // end if
        } else if (dataobj.status == Monster.Status.Coming || dataobj.status == Monster.Status.Shopping) {
            // chance base on wonder score
            Vector2 pos = getFootPos();

            // Decoration around the sprite's feet raises the odds of staying to shop: chance = 20
            // + round(effect / 50 * 60), so effect 0 gives 20, 25 gives 50 and 50 gives 80. When
            // the roll fails, the status becomes CheckOut.
            int effect = gameScene.getDecorationEffectAtPosition(pos);
            float wonderScore = (float)effect / 50.0f;
            int shoppingChance = 20 + Mathf.RoundToInt(wonderScore * 60f);

            // shopping or checkout
            if (chance(shoppingChance)) {
                dataobj.status = Monster.Status.Shopping;
            } else if (dataobj.chosenItems.Count >= 0) {
                dataobj.status = Monster.Status.CheckOut;
            } else {
                dataobj.status = Monster.Status.Leaving;
            }
        } else if (dataobj.status == Monster.Status.CheckOut) {
            // CheckOut only moves on to Leaving once the customer holds no chosen items.
            if (dataobj.chosenItems.Count == 0) {
                dataobj.status = Monster.Status.Leaving;
            }
        } else if (dataobj.status == Monster.Status.Leaving) {
            // Leaving turns into Finished once the sprite reaches the spawn area; Finished has no
            // further transition here.
            if (gameScene.isMonsterOnSpawnArea(this)) {
                dataobj.status = Monster.Status.Finished;
            }
        } else if (dataobj.status == Monster.Status.Finished) {
            // leavd and finished
        }
    } // end function

    /// <summary>
    /// Restarts the action loop after delay seconds through delayProcess, or immediately when delay
    /// is zero or negative; it always uses the non-init restart, so in the shop the status is
    /// advanced first.
    /// </summary>
    public void delayReProcessNextActionRoutine(float delay = 0.1f) {
        if (delay > 0) {
            delayProcess(delay, () => {
                reProcessNextActionRoutine(false);

            });
        } else {
            reProcessNextActionRoutine(false);
        }
    } // end function

    /// <summary>
    /// Stops the current loop, checking in the same order reProcessNextActionRoutine uses to start
    /// one: the targeted routine first, then the battle loop for non-NPC sprites in a battle scene,
    /// then the shop loop when gameScene is set, then the general loop.
    /// </summary>
    public void stopNextActionRoutine() {
        // targeted coroutine has a top priority
        if (targetNextActionCoroutine != null) {
            stopTargetNextActionCoroutine();
        } else if (isInBattleScene() && !bNPC) {
            stopNextActionInAdventureRoutine();
        } else if (gameScene != null) {
            stopNextActionInShopRoutine();
        } else if (myScene != null) {
            stopNextActionGeneralRoutine();
        }
    }

    /// <summary>
    /// Stops and restarts the current loop, using the same priority as stopNextActionRoutine so
    /// that the loop stopped is the one restarted. In the shop, bInit starts immediately with no
    /// status change; otherwise the loop waits PROCESS_ACTION_IN_SHOP_DELAY and advances the status
    /// first.
    /// </summary>
    public void reProcessNextActionRoutine(bool bInit = false) {
        // targeted coroutine has a top priority
        if (targetNextActionCoroutine != null) {
            stopTargetNextActionCoroutine();
            processTargetNextActionCoroutine();
        } else if (isInBattleScene() && !bNPC) {
            stopNextActionInAdventureRoutine();
            processNextActionInAdventureRoutine();
        } else if (gameScene != null) {
            stopNextActionInShopRoutine();
            if (bInit) {
                processNextActionInShopRoutine(0, false);
            } else {
                processNextActionInShopRoutine(PROCESS_ACTION_IN_SHOP_DELAY, true);
            }
        } else if (myScene != null) {
            stopNextActionGeneralRoutine();
            processNextActionGeneralRoutine();
        }
    }

    //
    // shop scene
    //

    virtual protected void processNextActionInShopRoutine(float delay = PROCESS_ACTION_IN_SHOP_DELAY, bool bShouldChangeStatus = true, bool bShowLog = false) {
        // Employees and invalid sprites never get a shop loop; the handle is kept so the loop can
        // be stopped later.
        if (isValid && !isEmployee()) {
            nextActionInShopCoroutine
                = _processNextActionInShopRoutine(delay, bShouldChangeStatus, bShowLog);
            StartCoroutine(nextActionInShopCoroutine);
        }
    }

    virtual protected IEnumerator _processNextActionInShopRoutine(float delay = PROCESS_ACTION_IN_SHOP_DELAY, bool bShouldChangeStatus = true, bool bShowLog = false) {
        if (bShowLog) {
            this.log("[" + "_processNextActionInShopRoutine" + "] "
                     + "bShouldChangeStatus: " + bShouldChangeStatus);
        }

        // The status step runs before the wait, and the status is read once right after it; the
        // action after the wait follows that captured value even if dataobj.status changes during
        // the wait.
        if (bShouldChangeStatus) {
            changeStatusInShop();
        }

        Monster.Status status = dataobj.status;
        yield return new WaitForSeconds(delay);
        if (bShowLog) {
            this.log("[_processNextActionInShopRoutine] status: " + status
                + ", actionable: " + isActionable
                + ", puased: " + gameScene.isPaused()
                + ", bWaitingResponse: " + bWaitingResponse);
        }

        // One run performs a single action for the captured status and has no loop of its own; a
        // non-actionable sprite or paused shop does nothing but still ends with the trailing wait.
        if (isActionable && !gameScene.isPaused()) {
            if (status == Monster.Status.Waiting) {
                // waiting status means you will go outside.
                goOutsideArea();
            } else if (status == Monster.Status.Coming || status == Monster.Status.Shopping) {
                // recall
                if (targetEquipment != null) {
                    // Coming and Shopping go to an equipment that is already chosen, or let
                    // goShopping pick one.
                    moveToEquipment(targetEquipment);
                } else {
                    goShopping();
                }
            } else if (status == Monster.Status.CheckOut) {
                readyToCheckout();
            } else if (status == Monster.Status.Leaving) {
                // under scoring
                if (!dataobj.bDidGiveReview && dataobj.bVisistedShop
                    && !dataobj.bDidShopping && !dataobj.isThief()) {

                    // A poor review is considered once, for a customer who entered, bought nothing
                    // and is not a thief; bDidGiveReview is set before the roll, so a failed roll
                    // uses up the chance. Only rushed customers post it, with randNum below 30:
                    // below 15 gives Poor and 15 to 29 gives Bad. The sprite then shows
                    // disappointment and waits before leaving.
                    dataobj.bDidGiveReview = true;
                    int chanceNum = 30;
                    int randNum = MyUtils.randomInt(100);

                    if (dataobj.bRush && randNum < chanceNum) {
                        Review.Score score
                            = randNum < chanceNum / 2 ? Review.Score.Poor : Review.Score.Bad;
                        string msg = Review.generateMessageByNoPurchaseScore(score);
                        addReview(score, msg);

                        showEmotion(Emotion.Disappoint);
                        SoundManager.play("disappoint");
                        stop();

                        yield return new WaitForSeconds(PROCESS_ACTION_IN_SHOP_DELAY);
                    }   // end if
                }   // end if
                leaving();
            } else if (status == Monster.Status.Finished) {
                // finish shopping
                // drop all chosen items agaian for exceptional cases
                if (!dataobj.isThief()) {
                    // Finished: non-thieves drop any items they still hold, then onRemoveCB, if
                    // set, receives the sprite.
                    dropAllChosenItems();
                }

                if (onRemoveCB != null) {
                    onRemoveCB(this);
                }
            }
        }   // end if

        yield return new WaitForSeconds(PROCESS_ACTION_IN_SHOP_DELAY);
    }   // end _processNextActionInShopRoutine

    public EquipmentSprite getTargetEquipment() {
        return targetEquipment;
    } // end function

    /// <summary>
    /// The battle loop calls this whenever it acts, so processDetectRoutine does not treat the
    /// sprite as stuck.
    /// </summary>
    void resetDetectNoActionCount() {
        detectNoActionCount = 0;
    } // end function

    void resetDetectInvincibleCount() {
        detectInvincibleCount = 0;
    } // end function

    /// <summary>
    /// Runs without end, one tick per second. An actionable sprite whose counter is not reset for
    /// six ticks in a row loses invincibility and is deactivated and activated again. Separately, a
    /// sprite invincible for six counted ticks is made non-invincible; that counter is only reset
    /// here or through resetDetectInvincibleCount.
    /// </summary>
    virtual protected IEnumerator processDetectRoutine() {
        while (true) {
            yield return new WaitForSeconds(1.0f);

            if (isActionable) {
                ++detectNoActionCount;
                if (detectNoActionCount > 5) {
                    becomeNonInvincible(true);
                    detectNoActionCount = 0;

                    // reactivate monster to resolve error
                    deactivate();
                    activate();
                }
            }   // end if

            // detect abnormal invincible
            if (bInvincible) {
                ++detectInvincibleCount;
                if (detectInvincibleCount > 5) {
                    this.log("is invincible!!!!!!!!!");

                    // recover invincible monster
                    becomeNonInvincible(true);
                    detectInvincibleCount = 0;
                }
            }   // end if
        }   // end while
    } // end detect routine

    /// <summary>
    /// Fakes, summons, and sprites under Chaos or Fear cannot use potions, skills or spells.
    /// </summary>
    public bool isAbleToPerformSpecialAction() {
        // clone monsters
        if (bFake || bSummoned) {
            return false;
        }

        // when you are in chaos condition, you can't perform
        if (dataobj.hasEffect(Effect.Type.Chaos)) {
            return false;
        }

        // afraid mode can't perform
        if (dataobj.hasEffect(Effect.Type.Fear)) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// For non-bosses every summon spell shares SUMMON_MAGIC_CD_KEY and every destructive spell
    /// shares DESTRUCTIVE_MAGIC_CD_KEY, so one cast puts the whole group on cooldown; bosses, and
    /// other spell kinds, are keyed by their own type value.
    /// </summary>
    private int getMagicCDKey(Magic.Type magicType) {
        int magicTypeInt = (int)magicType;
        if (!dataobj.isBoss(true)) {
            if (Magic.isSummonKind(magicType)) {
                magicTypeInt = SUMMON_MAGIC_CD_KEY;
            } else if (Magic.isDestructiveKind(magicType)) {
                magicTypeInt = DESTRUCTIVE_MAGIC_CD_KEY;
            }
        } // end if

        return magicTypeInt;
    } // end function

    /// <summary>
    /// A spell can be cast only when its key is absent from magicCdDic; with no dictionary, no
    /// spell can be cast.
    /// </summary>
    private bool isAbleToCastMagic(Magic.Type magicType) {
        if (magicCdDic != null) {
            int cdKey = getMagicCDKey(magicType);

            return !magicCdDic.ContainsKey(cdKey);
        }

        return false;
    }

    /// <summary>
    /// Starts a cooldown and returns true only when none is running for that key; a running
    /// cooldown is neither extended nor shortened.
    /// </summary>
    private bool setMagicCD(Magic.Type magicType, int seconds) {
        if (magicCdDic != null) {
            int cdKey = getMagicCDKey(magicType);

            if (!magicCdDic.ContainsKey(cdKey)) {
                magicCdDic.Add(cdKey, seconds);
                return true;
            }
        } else {
            this.logWarning("there is no magic CD dictionary!");
        }

        return false;
    } // end function

    // think animation

    protected IEnumerator processThinkRoutine(MyUtils.MyCallback callback) {
        // bThinking stays set for 2.5 seconds while the sprite stands idle; the callback runs
        // right after idle(), and afterwards the sprite walks back to orgMovePos and
        // willThinkCoroutine is cleared.
        bThinking = true;
        stop();

        // stand and show thinking icon
        idle();

        if (callback != null) {
            callback();
        }

        yield return new WaitForSeconds(2.5f);

        bThinking = false;
        moveTo(orgMovePos);
        willThinkCoroutine = null;
    }

    public Effect affectEffect(Effect.Type eType, int remainTime, int aWorkingPoints = 0, bool bPlaySoundEffect = true, float range = 0) {
        // check whether monster is able to be animated
        if (!Effect.isAbleToAffect(eType, dataobj)) {
            return null;
        }

        // Returns null when the effect cannot apply to this monster. A new effect is added with
        // its owner, sprite and sound flag, applied once, and given the range. A repeated effect
        // has its remaining time replaced rather than extended, and its range is left as it was.
        Effect effect = dataobj.getEffect(eType);
        if (effect == null) {
            // new effect
            effect = dataobj.addEffect(eType, remainTime, aWorkingPoints);
            effect.owner = dataobj;
            effect.ownerSprite = this;
            effect.bPlaySoundEffect = bPlaySoundEffect;
            effect.affectMonster();
            effect.range = range;
        } else {
            // already animated effect
            effect.remainTime = remainTime;

            // accumulate working points?
            if (effect.isAbleToAccumulate()) {
                // Accumulating effects add the new points and are applied again; Anger and
                // Bloodlust stop at 50, so 40 + 20 becomes 50. Other effects keep the larger of
                // the old and new points and are not applied again.
                effect.workingPoints += aWorkingPoints;

                // too high
                if (eType == Effect.Type.Anger || eType == Effect.Type.Bloodlust) {
                    if (effect.workingPoints > 50) {
                        effect.workingPoints = 50;
                    }
                }

                effect.affectMonster();
            } else {
                if (aWorkingPoints > effect.workingPoints) {
                    effect.workingPoints = aWorkingPoints;
                }
            }
        }

        return effect;
    } // end function


    // action

    protected void goOutsideArea() {
        // Walks to a random point inside the door's outside-area object; without a game scene
        // nothing happens.
        if (gameScene != null) {
            GameObject ABGO = gameScene.doorOutsideArea;
            Vector2 destinationPos = MyUtils.getRandomPosWithin(ABGO, 0);
            moveTo(destinationPos);
        }
    } // end function

    protected void goShopping() {
        if (gameScene == null) {
            this.logWarning("gameScene is null!");
            return;
        }

        // Candidates are every rack, plus the upgrader, training station, weapon training room and
        // bookcase types this monster can use; an already chosen target skips the search.
        if (targetEquipment == null) {
            // equipment type whether this monster can use
            List<EquipmentSprite> equipmentList = new List<EquipmentSprite>();
            List<EquipmentSprite> temporaryList = null;

            // check racks whether they have item what monster wants.
            List<RackSprite> tmpRacks = gameScene.getRacks();
            foreach (RackSprite rs in tmpRacks) {
                equipmentList.Add((EquipmentSprite)rs);
            }   // end foreach

            // check upgrader
            if (isAbleToUpgrade()) {
                temporaryList = gameScene.getEquipmentSprites(Equipment.Type.Upgrader);
                equipmentList.AddRange(temporaryList);
            }   // end if

            // check training station
            if (isAbleToTraining()) {
                temporaryList = gameScene.getEquipmentSprites(Equipment.Type.TrainingStation);
                equipmentList.AddRange(temporaryList);
            }   // end if

            // check training weapon room
            if (isAbleToTrainingWeapon()) {
                temporaryList = gameScene.getEquipmentSprites(Equipment.Type.WeaponTrainingRoom);
                equipmentList.AddRange(temporaryList);
            }   // end if

            // check book case
            if (isAbleToReadBook()) {
                temporaryList = gameScene.getEquipmentSprites(Equipment.Type.Bookcase);
                equipmentList.AddRange(temporaryList);
            }   // end if

            // have one equipment, at least.
            if (equipmentList.Count > 0) {
                // Only this first group is shuffled; enchanters and repairers are appended
                // afterward in the order the scene returns them.
                MyUtils.shuffle(equipmentList);
            }

            // check enchanter
            if (isAbleToEnchant()) {
                temporaryList = gameScene.getEquipmentSprites(Equipment.Type.Enchanter);
                equipmentList.AddRange(temporaryList);
            }

            // check repairer
            if (isAbleToRepair()) {
                temporaryList = gameScene.getEquipmentSprites(Equipment.Type.Repairer);
                equipmentList.AddRange(temporaryList);
                temporaryList = gameScene.getEquipmentSprites(Equipment.Type.AdvanceRepairer);
                equipmentList.AddRange(temporaryList);
            }   // end if

            // remove browsed equipments in last try
            foreach (EquipmentSprite tmp in browsedEquipments) {
                // Equipment browsed on an earlier attempt is dropped so it is not picked again,
                // and the filter below then removes what this monster may not use.
                equipmentList.Remove(tmp);
            }

            // remove equipments not for this kind of monster
            checkAvailableEquipmentFromList(equipmentList);

            // choose target equipment
            if (equipmentList.Count > 0) {
                // A Coming customer takes either the highest-priority equipment (descending sort)
                // or a random one, at even odds. A Shopping customer takes the one whose visit
                // position is nearest; the distances are stored on each equipment per monster only
                // for the sort comparator and cleared right after.
                if (dataobj.status == Monster.Status.Coming) {
                    if (MyUtils.chance(50)) {
                        // select most priority equipment
                        equipmentList.Sort((eqs1, eqs2)
                            => eqs2.dataobj.priority.CompareTo(eqs1.dataobj.priority));

                        targetEquipment = equipmentList[0];
                    } else {
                        int randowmIndex = MyUtils.randomInt(equipmentList.Count);
                        targetEquipment = equipmentList[randowmIndex];
                    }
                } else {
                    // set target equipment to closiest one
                    Vector2 currPos = getFootPos();
                    foreach (EquipmentSprite aeqs in equipmentList) {
                        float distance = MyUtils.getDistance(currPos, aeqs.getVisitPos());

                        aeqs.setBetweenDistance(dataobj, distance);
                    }   // end foreach
                    equipmentList.Sort((eqs1, eqs2) =>
                        eqs1.getBetweenDistance(dataobj).CompareTo(eqs2.getBetweenDistance(dataobj)));
                    targetEquipment = equipmentList[0];

                    foreach (EquipmentSprite aeqs in equipmentList) {
                        aeqs.clearBetweenDistance(dataobj);
                    }
                }   // end if
            } else {
                // go back to checkout
            }   // end if
        } else {
            // target rack is already decided
        }   // end if

        // Equipment that can be occupied records this sprite as occupant and counts a visit, and
        // equipment that can be operated restarts elapsedOperatingTime. With no candidate left,
        // the status becomes CheckOut and readyToCheckout runs.
        if (targetEquipment != null) {
            moveToEquipment(targetEquipment);

            // occupy target equipment is able to be occupied
            if (targetEquipment.dataobj.isAbleToBeOccupied()) {
                targetEquipment.occupiedMonster = this;
                ++targetEquipment.dataobj.visitCount;
            }

            // reset elapsed operating time
            if (targetEquipment.dataobj.isAbleToBeOperated()) {
                elapsedOperatingTime = 0;
            }
        } else {
            // can't find any target pos and have no choice to do, go back to checkout.
            dataobj.status = Monster.Status.CheckOut;
            readyToCheckout();
        }

    }   // end function

    /// <summary>
    /// Removes blacklisted equipment; keeps VIP equipment only for bCustomer sprites and Normal
    /// equipment only for non-customers; leaves other target types in place. Removal happens after
    /// the scan because a List cannot be changed while foreach walks it.
    /// </summary>
    void checkAvailableEquipmentFromList(List<EquipmentSprite> list) {
        // remove impossible equipment type
        List<EquipmentSprite> removeEquipmentList = new List<EquipmentSprite>();
        // remove unable rack type
        foreach (EquipmentSprite aeqs in list) {
            if (aeqs.dataobj.isContainBlacklist(dataobj)) {
                removeEquipmentList.Add(aeqs);
            } else if (aeqs.dataobj.targetType == Equipment.TargetType.Vip) {
                // only customer for vip equipment
                if (!dataobj.bCustomer) {
                    removeEquipmentList.Add(aeqs);
                }
            } else if (aeqs.dataobj.targetType == Equipment.TargetType.Normal) {
                // only visitor for normal equipment
                if (dataobj.bCustomer) {
                    removeEquipmentList.Add(aeqs);
                }
            } else {

            } // end if
        }   // end foreach

        // after iterating, if remove elements
        foreach (EquipmentSprite aeqs in removeEquipmentList) {
            list.Remove(aeqs);
        }
    }   // end function

    /////////////////////////////// thief actions /////////////////////////////////

    public void becomeThief() {
        // Needs stolenItem to be set already, which stealItem does. The thief gets its icon, walk
        // speed 2 and Leaving status so it exits without shopping, its steal count rises, and the
        // scene shows the thief tutorial.
        if (dataobj.stolenItem != null) {
            // animaton effects
            changeZpos(-2);
            showThiefIcon();
            setWalkSpeed(2f);

            // just leave, do not come to shopping
            dataobj.status = Monster.Status.Leaving;

            // record history
            ++dataobj.stealCount;

            gameScene.showThiefTutorial();
        } else {
            this.logWarning("there is no stolen item!");
        }
    }   // end function

    /// <summary>
    /// Sets bPissed, gives the sprite a reddish tint through tmpDisplayColor and restoreSprites,
    /// shows the angry icon and sets walk speed 1.
    /// </summary>
    public void becomePissedCustomer() {
        // animaton effects
        changeZpos(-2);

        bPissed = true;
        dataobj.tmpDisplayColor = new Color32(200, 100, 100, 255);
        restoreSprites();

        showAngryIcon();

        setWalkSpeed(1f);
    }   // end function

    /// <summary>
    /// Returns false and changes nothing when the sprite is not actionable. Otherwise the rack
    /// shakes and drops some items, the sprite pauses, and the status becomes Leaving.
    /// </summary>
    protected bool kickRack(RackSprite rs) {
        if (isActionable) {
            rs.shaking(2);
            rs.dropSomeItems();

            takeAndIdle(DEFAULT_WALK_INTERVAL);

            SoundManager.play("hit2");

            // move to exit area
            dataobj.status = Monster.Status.Leaving;

            return true;
        }

        return false;
    } // end function

    protected bool stealItem(RackSprite rs) {
        this.log("is going to steal items.");
        if (isActionable) {
            // Picks a random item from the rack, records it as stolenItem, removes it from the
            // item's own rack and clears that link, then refreshes rs and shows the package. An
            // empty rack or a non-actionable sprite returns false with nothing changed.
            List<Item> items = rs.getItems();
            if (items.Count > 0) {
                int randowmIndex = MyUtils.randomInt(items.Count);
                Item stolenItem = items[randowmIndex];
                dataobj.stolenItem = stolenItem;

                stolenItem.rack.removeItem(stolenItem);
                stolenItem.rack = null;

                rs.updateDisplay();

                showPackage();

                SoundManager.play("thief");

                return true;
            } // end if
        } // end if

        return false;
    } // end function

    /////////////////////// upgrade ///////////////////////////////////////

    public float caluclateWeaponValue(Weapon wep) {
        // The evaluated price is truncated to an int and then scaled by this monster's weapon
        // familiarity factor; for example, 120.9 becomes 120, and with a factor of 1.5 the value
        // is 180.
        Monster.WeaponFamiliarLevel wfl = dataobj.getWeaponFamiliarLevel(wep);
        float levelFactor = Monster.getWeaponFamiliarFactor(wfl);
        int origPrice = (int)wep.evalPrice();

        // increase rate by weapon familiar level
        float newPrice = (float)origPrice * levelFactor;

        return newPrice;
    }   // end function

    public float caluclateArmorValue(Armor arm) {
        // Armor value is the evaluated price truncated to an int, with no familiarity factor.
        int origPrice = (int)arm.evalPrice();

        int newPrice = origPrice;
        return newPrice;
    }   // end function
}
