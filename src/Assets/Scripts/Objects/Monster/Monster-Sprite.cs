/*
 * Handles the player-facing behaviour of a monster sprite: input, activation, visual effects and
 * status effects. A mouse press schedules a dragging arrow, moving the mouse redraws it from the
 * monster's feet to the cursor, and releasing far enough away issues a move command through
 * onControl. activate and deactivate are paired switches guarded by bActive; they start and stop
 * the collider, periodic calls, ticks, detection and action routines that the monster runs while
 * live. Visual helpers create child sprites on demand, cache them in fields and reuse or toggle
 * them on later calls. Status helpers fill in a default duration and pass the effect to
 * affectEffect.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public partial class MonsterSprite : MyObject
{
    #region Player Input controls
    /// <summary>
    /// Starts a drag only when isAbleToDraggingArrow allows it. Any pending arrow-creation
    /// coroutine is stopped before a new one starts, so at most one is waiting. mouseDownPos is
    /// kept so the release can measure how far the pointer travelled.
    /// </summary>
    protected override void didMouseDown()
    {
        base.didMouseDown();
        if (isAbleToDraggingArrow())
        {
            mouseDownPos = MyUtils.getMousePos();

            if (willCreateDraggingArrowCoroutine != null)
            {
                StopCoroutine(willCreateDraggingArrowCoroutine);
            }
            willCreateDraggingArrowCoroutine = willCreateDraggingArrow(PERIOD_CALL_INTERVAL);
            StartCoroutine(willCreateDraggingArrowCoroutine);
        }
    }

    protected override void didMouseMove()
    {
        base.didMouseMove();

        if (isAbleToDraggingArrow())
        {
            // The arrow is anchored at the monster's foot position, not its transform origin, and
            // follows the cursor on every move.
            Vector2 pos1 = getFootPos();
            Vector3 pos2 = MyUtils.getMousePos();
            myScene.updateDraggingArrow(pos1, pos2);
        }
    }

    protected override void didMouseUp()
    {
        base.didMouseUp();
        if (isAbleToDraggingArrow())
        {
            // Cancelling the pending coroutine here means a quick click never produces an arrow,
            // because the arrow is only created after the delay.
            if (willCreateDraggingArrowCoroutine != null)
            {
                StopCoroutine(willCreateDraggingArrowCoroutine);
                willCreateDraggingArrowCoroutine = null;
            }

            if (myScene.isDraggingArrowExisted())
            {
                Vector3 mouseUpPos = MyUtils.getMousePos();
                float dist = MyUtils.getDistance(mouseDownPos, mouseUpPos);
                // A release close to the press point is not treated as a command. For example,
                // with a threshold of 0.5, pressing at (0,0) and releasing at (0.3,0.3) gives
                // about 0.42, so no move is issued. The arrow is still removed either way.
                if (dist > PERIOD_CALL_INTERVAL)
                {
                    onControl(mouseUpPos);
                }

                myScene.removeDraggingArrow();
            }
        }
    }
    #endregion

    /// <summary>
    /// Recall puts the monster under player control and makes it follow the boss. Both flags are
    /// set before followBoss runs. Returns false and changes nothing when the monster is not
    /// actionable or not controllable.
    /// </summary>
    public virtual bool recall()
    {
        if (isActionable && isControllable())
        {
            bControlling = true;
            bRecalling = true;
            followBoss(0.02f);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Releases player control and schedules the normal action routine again after
    /// PERIOD_CALL_INTERVAL, rather than restarting it immediately.
    /// </summary>
    public virtual bool stopRecall()
    {
        if (isActionable && isControllable())
        {
            bControlling = false;
            bRecalling = false;

            delayReProcessNextActionRoutine(PERIOD_CALL_INTERVAL);
            return true;
        }
        return false;
    }

    public void controlMoveTo(Vector2 targetPos)
    {
        onControl(targetPos);
    }

    /// <summary>
    /// Notifies the employee first, then marks the monster as controlled before moving. Under the
    /// Hold command, the target also becomes the new pivot, so the monster holds position at the
    /// spot the player chose.
    /// </summary>
    protected virtual void onControl(Vector2 targetPos)
    {
        if (employee != null)
        {
            employee.onMonsterContorlled(targetPos);
        }
        bControlling = true;

        moveTo(targetPos);

        if (adventureScene != null)
        {
            Const.Command cmd = adventureScene.getCommand();
            if (cmd == Const.Command.Hold)
            {
                pivotPos = targetPos;
            }
        }
    }

    protected override void didClick()
    {
        base.didClick();
        if (employee != null)
        {
            employee.didClick();
        }
    }

    protected override void didDoubleClick()
    {
        base.didDoubleClick();
    }

    /// <summary>
    /// The list is created lazily on first add. The same companion can be added twice, because
    /// List.Add does not check for duplicates. Returns the count after adding.
    /// </summary>
    public int addCompanion(MonsterSprite ms)
    {
        if (companions == null)
        {
            companions = new List<MonsterSprite>();
        }
        companions.Add(ms);
        return companions.Count;
    }

    /// <summary>
    /// Remove drops only the first matching entry. When no list has ever been created, nothing is
    /// removed and 0 is returned.
    /// </summary>
    public int removeCompanion(MonsterSprite ms)
    {
        if (companions != null)
        {
            companions.Remove(ms);
            return companions.Count;
        }
        return 0;
    }

    public void playSoundEffect(string soundName, bool bOffset = false)
    {
        if (isValid)
        {
            // With bOffset set, the sound is started 0.3 seconds into the clip; otherwise it plays
            // from the start.
            float offset = bOffset ? 0.3f : 0f;
            SoundManager.play(soundName, transform.position, offset);
        }
    }

    public MonsterSprite getTargetEnemy()
    {
        return targetEnemy;
    }

    protected override void afterJump()
    {
        base.afterJump();

        initSortingOrder(0);
    }

    /// <summary>
    /// Checks the scene references in a fixed order: adventure, arena, game, then the generic
    /// scene. The first one that is present and not paused triggers activate. The adventure scene
    /// also requires that no popup dialog is showing. If a scene is paused, the check falls through
    /// to the next reference instead of returning false straight away.
    /// </summary>
    private bool shouldReactivate()
    {
        if (adventureScene != null)
        {
            if (!adventureScene.isPaused() && !adventureScene.isShowingPopupDlg())
            {
                activate();
                return true;
            }
        }
        if (arenaScene != null)
        {
            if (!arenaScene.isPaused())
            {
                activate();
                return true;
            }
        }
        if (gameScene != null)
        {
            if (!gameScene.isPaused())
            {
                activate();
                return true;
            }
        }
        if (myScene != null)
        {
            if (!myScene.isPaused())
            {
                activate();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// StartCoroutine cannot run on an inactive GameObject, so null is returned in that case and
    /// the callback never fires. Callers must handle a null Coroutine.
    /// </summary>
    public Coroutine delayProcess(float delay, MyUtils.MyCallback callback)
    {
        if (gameObject.activeInHierarchy)
        {
        return StartCoroutine(delayRoutine(delay, callback));
        }
        return null;
    }

    /// <summary>
    /// Waits in scaled game time, so a zero time scale postpones the callback. A null callback is
    /// tolerated.
    /// </summary>
    IEnumerator delayRoutine(float delay, MyUtils.MyCallback callback)
    {
        yield return new WaitForSeconds(delay);
        if (callback != null)
        {
            callback();
        }
    }

    public Coroutine delayProcess2(float delay, DelayProcessDelegate callback)
    {
        if (gameObject.activeInHierarchy)
        {
        return StartCoroutine(delayRoutine2(delay, callback));
        }
        return null;
    }

    /// <summary>
    /// Same as delayRoutine, but the callback receives this monster as its argument.
    /// </summary>
    IEnumerator delayRoutine2(float delay, DelayProcessDelegate callback)
    {
        yield return new WaitForSeconds(delay);
        if (callback != null)
        {
            callback((MonsterSprite)this);
        }
    }

    /// <summary>
    /// Fake monsters never get a collider. Non-human monsters always get one. Human monsters only
    /// get one when bForce is passed.
    /// </summary>
    public void enableCollider(bool bForce = false)
    {
        if (bFake) { return; }

        bool bf = bForce;
        if (!bf)
        {
            if (!dataobj.isHuman(true))
            {
                bf = true;
            }
        }

        if (bf)
        {
            base.enableCollider();
        }
    }

    public virtual void activateAfter(float delay)
    {
        delayProcess(delay, new MyUtils.MyCallback(this.activate));
    }
    
    /// <summary>
    /// Does nothing on an invalid sprite or one already marked for destruction. bActive makes
    /// repeated calls harmless, so the startup sequence runs only once per deactivate/activate
    /// cycle.
    /// </summary>
    public virtual void activate()
    {
        if (!isValid)
        {
            logWarning("invalid!!!!!!!!");
            return;
        }

        if (bWillBeDestroyed)
        {
            log(" will be destroyed..........");
            return;
        }

        if (bActive == false)
        {
            bActive = true;

            if (employee != null)
            {
                employee.startAction();
            }

            enableCollider();
            // Sorting order is set again 0.03 seconds later, not straight away.
            delayProcess(0.03f, new MyUtils.MyCallback(() =>
            {
                initSortingOrder(0);
            }));

            // The periodic call is only started while active in the hierarchy, but ticking is
            // started regardless.
            if (gameObject.activeInHierarchy)
            {
                startPeriodCall();
            }
            startTick();

            // Detection runs only in battle scenes and never for NPCs. An existing coroutine
            // object is reused rather than replaced.
            if (isInBattleScene() && !bNPC && gameObject.activeInHierarchy)
            {
                if (detectRoutineCoroutine == null)
                {
                    detectRoutineCoroutine = processDetectRoutine();
                }
                StartCoroutine(detectRoutineCoroutine);
            }

            // A monster that was under player control resumes its move to orgMovePos; otherwise
            // its next action is worked out again from scratch.
            if (bControlling)
            {
                moveTo(orgMovePos);
            }
            else
            {
                reProcessNextActionRoutine(true);
            }
        }
    }

    public virtual void deactivateAfter(float delay)
    {
        delayProcess(delay, new MyUtils.MyCallback(this.deactivate));
    }

    /// <summary>
    /// Undoes activate: it stops movement, shows the idle state, clears transient flags, disables
    /// the collider and stops every routine it tracks. Invincibility survives only when bWillCharge
    /// is set. A skill that was about to be performed is reset so it does not fire after
    /// reactivation.
    /// </summary>
    public virtual void deactivate()
    {
        if (!isValid) { return; }

        if (bActive)
        {
            bActive = false;
            stop();
            idle();
            removeExtraDisplay(false);

            resetDetectNoActionCount();

            if (employee != null)
            {
                employee.stopAction();
            }

            bWaitingResponse = false;

            bThinking = false;

            disableCollider();

            if (bInvincible)
            {
                bInvincible = bWillCharge;
            }
            if (dataobj.skill != null && dataobj.skill.bGoingToPerform)
            {
                dataobj.skill.reset();
            }

            if (this != null && gameObject != null)
            {
                stopCanelWaitingRoutine();
                stopNextActionInAdventureRoutine();
                stopNextActionInShopRoutine();
                stopNextActionGeneralRoutine();
                stopPeriodCall();

                stopTick();

                // Each tracked coroutine field is set to null after stopping, so later null checks
                // see it as not running.
                if (detectRoutineCoroutine != null)
                {
                    StopCoroutine(detectRoutineCoroutine);
                    detectRoutineCoroutine = null;
                }

                if (operatingCoroutine != null)
                {
                    StopCoroutine(operatingCoroutine);
                    operatingCoroutine = null;
                }

                if (willCreateDraggingArrowCoroutine != null)
                {
                    StopCoroutine(willCreateDraggingArrowCoroutine);
                    willCreateDraggingArrowCoroutine = null;
                }

                if (arriveInShopDelayedCoroutine != null)
                {
                    StopCoroutine(arriveInShopDelayedCoroutine);
                    arriveInShopDelayedCoroutine = null;
                }

                clearAllTempCoroutines();
            }
        }
    }

    /// <summary>
    /// Destroys the navigation agent component and clears the reference, so repeated calls do
    /// nothing.
    /// </summary>
    public virtual void disablePolynav()
    {
        if (_agent!=null)
        {
            Destroy(_agent);
            _agent = null;
        }
    }

    /// <summary>
    /// Once set, activate refuses to run for this monster.
    /// </summary>
    public virtual void setAsGoingBeDestroyed()
    {
        bWillBeDestroyed = true;
    }

    /// <summary>
    /// The bar's x scale is hp/maxHp clamped to 0–1. For example, hp 30 and maxHp 120 give 0.25, hp
    /// 150 and maxHp 100 give 1, and hp -5 gives 0. Each call restarts the three-second hide timer,
    /// so repeated hits keep the bar visible.
    /// </summary>
    public void showHealthBar(bool bFade = true)
    {
        if (isValid)
        {
            if (gameObject.activeInHierarchy)
            {
                float maxHp = dataobj.maxHp;

                float percent = (float)dataobj.hp / maxHp;
                if (percent < 0)
                {
                    percent = 0;
                }
                else if (percent > 1)
                {
                    percent = 1;
                }

                if (healthBar != null)
                {
                    healthBar.SetActive(true);
                    healthBar.transform.localScale = new Vector3(percent, healthBar.transform.localScale.y, healthBar.transform.localScale.z);

                    if (bFade)
                    {
                        Fade.In(healthBar, 0.3f);
                    }
                    else
                    {
                        Fade.Set(healthBar, 1f);
                    }
                }

                if (hideHpbarCoroutine != null)
                {
                    StopCoroutine(hideHpbarCoroutine);
                }
                hideHpbarCoroutine = willHideHealthbar();
                StartCoroutine(hideHpbarCoroutine);
            }
        }
        else
        {
            logWarning("the monster " + displayName + " is invalid.");
        }
    }

    /// <summary>
    /// Stores the colour on the data object and then calls restoreSprites, so the colour is read
    /// back from dataobj rather than applied here directly.
    /// </summary>
    public void changeDisplayColor(Color color)
    {
        dataobj.displayColor = color;
        restoreSprites();
    }

    /// <summary>
    /// Sets opacity on the body, head, dead face, running animation, shirt, logo and custom object,
    /// but not on the shadows.
    /// </summary>
    public void setOpacity(float aOpacity)
    {
        opacity = aOpacity;
        if (body != null)
        {
            MyUtils.setOpacity(body, opacity);
        }
        if (head != null)
        {
            MyUtils.setOpacity(head, opacity);
        }
        if (deadFace != null)
        {
            MyUtils.setOpacity(deadFace, opacity);
        }
        if (runningAnim != null)
        {
            MyUtils.setOpacity(runningAnim, opacity);
        }
        if (tshirt != null)
        {
            MyUtils.setOpacity(tshirt, opacity);
        }
        if (tshirtLogo != null)
        {
            MyUtils.setOpacity(tshirtLogo, opacity);
        }
        if (custobj != null)
        {
            MyUtils.setOpacity(custobj, opacity);
        }
    }

    /// <summary>
    /// Tweens the character parts to the display colour at full alpha. Both shadows go to white at
    /// alpha 96 out of 255 instead, so they stay semi-transparent.
    /// </summary>
    public virtual void fadeIn(float duration = 1f)
    {
        opacity = 1;
        Color fc = dataobj.getDisplayColor();
        fc.a = opacity;
        Color sc = new Color32(255, 255, 255, 96);

        if (body != null)
        {
            body.GetComponent<SpriteRenderer>().DOColor(fc, duration);
        }

        if (head != null)
        {
            head.GetComponent<SpriteRenderer>().DOColor(fc, duration);
        }

        if (deadFace != null)
        {
            deadFace.GetComponent<SpriteRenderer>().DOColor(fc, duration);
        }

        if (shadow != null)
        {
            shadow.GetComponent<SpriteRenderer>().DOColor(sc, duration);
        }
        if (deadShadow != null)
        {
            deadShadow.GetComponent<SpriteRenderer>().DOColor(sc, duration);
        }

        if (runningAnim != null)
        {
            runningAnim.GetComponent<SpriteRenderer>().DOColor(fc, duration);
        }

        if (tshirt != null)
        {
            tshirt.GetComponent<SpriteRenderer>().DOColor(fc, duration);
        }
        if (tshirtLogo != null)
        {
            tshirtLogo.GetComponent<SpriteRenderer>().DOColor(fc, duration);
        }

        if (custobj != null)
        {
            custobj.GetComponent<SpriteRenderer>().DOColor(fc, duration);
        }
    }

    /// <summary>
    /// Tweens every part, including the shadows, sign icon and dialogue children, to the display
    /// colour with zero alpha. Destruction is tied only to the head tween's completion, so with
    /// bDestroy set but no head, the object is not destroyed here.
    /// </summary>
    public virtual void fadeOut(float duration = 1, bool bDestroy = false)
    {
        opacity = 0;
        Color fc = dataobj.getDisplayColor();
        fc.a = opacity;

        if (head != null)
        {
            head.GetComponent<SpriteRenderer>().DOColor(fc, duration).OnComplete(() =>
            {
                if (bDestroy)
                {
                    Destroy(gameObject);
                }
            });
        }

        if (body != null)
        {
            body.GetComponent<SpriteRenderer>().DOColor(fc, duration);
        }

        if (deadFace != null)
        {
            deadFace.GetComponent<SpriteRenderer>().DOColor(fc, duration);
        }

        if (shadow != null)
        {
            shadow.GetComponent<SpriteRenderer>().DOColor(fc, duration);
        }
        if (deadShadow != null)
        {
            deadShadow.GetComponent<SpriteRenderer>().DOColor(fc, duration);
        }

        if (runningAnim != null)
        {
            runningAnim.GetComponent<SpriteRenderer>().DOColor(fc, duration);
        }

        if (tshirt != null)
        {
            tshirt.GetComponent<SpriteRenderer>().DOColor(fc, duration);
        }
        if (tshirtLogo != null)
        {
            tshirtLogo.GetComponent<SpriteRenderer>().DOColor(fc, duration);
        }

        if (custobj != null)
        {
            custobj.GetComponent<SpriteRenderer>().DOColor(fc, duration);
        }

        if (signIcon != null)
        {
            signIcon.GetComponent<Image>().DOColor(fc, duration);
        }
        if (dialogue != null)
        {
            dialogue.GetComponent<SpriteRenderer>().DOColor(fc, duration);
            // Only direct children of the dialogue that have a SpriteRenderer are faded; deeper
            // descendants are left untouched.
            foreach (Transform child in dialogue.transform)
            {
                SpriteRenderer sr = child.GetComponent<SpriteRenderer>();
                if (sr != null)
                {
                    sr.DOColor(fc, duration);
                }
            }
        }
    }

    /// <summary>
    /// Hides with a fade three seconds after being started, unless showHealthBar restarts it first.
    /// </summary>
    IEnumerator willHideHealthbar()
    {
        yield return new WaitForSeconds(3f);
        if (isValid)
        {
            hideHealthBar(true);
        }
    }

    public void hideHealthBar(bool bFade = true)
    {
        if (!isValid)
        {
            return;
        }

        if (healthBar != null)
        {
            if (bFade)
            {
                // The bar is deactivated only after the 0.3 second fade finishes. The non-fade
                // path zeroes its alpha and deactivates it immediately.
                Fade.Out(healthBar, 0.3f, delegate()
                 {
                     healthBar.SetActive(false);
                 });
            }
            else
            {
                Fade.Set(healthBar, 0);
                healthBar.SetActive(false);
            }
        }
    }

    public void assignDestinationPosition(Vector2 pos)
    {
        destinationPos = pos;
    }

    /// <summary>
    /// The sweat icon slides down to a local y of -0.7 over half a second and then destroys itself.
    /// The returned reference becomes invalid after that.
    /// </summary>
    public GameObject showSweatIcon()
    {
        GameObject icon = showSpecialIcon("icon_sweat", effectPanel, 0.5f);
        if (icon != null)
        {
            icon.transform.localPosition = new Vector2(0.25f, -0.4f);
            icon.transform.DOLocalMoveY(-0.7f, 0.5f).OnComplete(() =>
            {
                Destroy(icon);
            });
        }
        return icon;
    }

    public GameObject showAngryIcon()
    {
        // The angry icon is parented to the head and drawn one above the head's sorting order, so
        // it stays in front of the face. It pulses between scale 1 and 1.3.
        GameObject icon = showSpecialIcon("icon_angry", head, 0.75f);
        if (icon!= null)
        {
            int so = MyUtils.getSortingOrder(head);
            MyUtils.setSortingOrder(icon, so + 1);

            icon.transform.localPosition = new Vector2(0.7f, 0.7f);

            MyScaleChanger changer = icon.AddComponent<MyScaleChanger>();
            changer.scale1 = 1;
            changer.scale2 = 1.3f;
            changer.interval = 0.3f;
        }

        return icon;
    }

    /// <summary>
    /// Looks the icon up by name under the head. This works because showSpecialIcon names the icon
    /// after its sprite.
    /// </summary>
    public void hideAngryIcon()
    {
        string spriteName = "icon_angry";
        Transform child = head.transform.Find(spriteName);
        if (child != null)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Any existing thief icon is removed first. Without that, showSpecialIcon would return the
    /// existing child and the colour and shaker would be added to it a second time.
    /// </summary>
    public GameObject showThiefIcon()
    {
        hideThiefIcon();

        GameObject icon = showSpecialIcon("icon_thief", specialIconsPanel, 1.3f);

        if (icon != null)
        {
            MyUtils.setColor(icon, new Color32(32, 32, 32, 255));

            MyShaker shaker = icon.AddComponent<MyShaker>();
            shaker.direction = MyShaker.Direction.Vertical;
            shaker.speed = 30;
            shaker.distance = 0.5f;
        }
        else
        {
            logWarning("cannot create sprite object...");
        }

        return icon;
    }
    bool hideThiefIcon()
    {
        return hideSpecialIcon("icon_thief");
    }
    /// <summary>
    /// Reports true only when a child named icon_thief exists under specialIconsPanel and is active
    /// in the hierarchy.
    /// </summary>
    public bool isThiefIconExist()
    {
        GameObject icon = MyUtils.getChild(specialIconsPanel, "icon_thief");
        if (icon != null)
        {
            return icon.activeInHierarchy;
        }
        return false;
    }

    /// <summary>
    /// Returns an existing child of that name instead of creating a duplicate. A new icon's scale
    /// is multiplied by the monster's own x scale and mirrored when it faces right. For example,
    /// scale 0.5 with localScale.x 2 gives 1, and facing right gives an x scale of -1. The icon is
    /// drawn one above the canvas sorting order.
    /// </summary>
    public GameObject showSpecialIcon(string spriteName, GameObject parentObj, float scale = 1f)
    {
        if (isValid)
        {
            if (spriteName != null && canvas != null)
            {
                Transform iconTrans;
                iconTrans = parentObj.transform.Find(spriteName);
                if (iconTrans != null)
                {
                    return iconTrans.gameObject;
                }

                GameObject icon = MyUtils.createSpriteGameObject(spriteName);
                if (icon != null)
                {
                    icon.name = spriteName;
                    icon.transform.SetParent(parentObj.transform);

                    scale *= transform.localScale.x;

                    float scalex = (bFaceRight ? -scale : scale);
                    icon.transform.localScale = new Vector2(scalex, scale);
                    icon.transform.localPosition = new Vector2(0, 0);

                    int so = getCanvasSortingOrder();
                    MyUtils.setSortingOrder(icon, so + 1);
                }
                else
                {
                    logWarning("create sprite object failed! spriteName: " + spriteName);
                }
                return icon;
            }
            else
            {
                logWarning("spriteName is null!");
            }
        }
        return null;
    }
    /// <summary>
    /// Only searches specialIconsPanel, so icons placed under the head or effect panel are not
    /// found here.
    /// </summary>
    public GameObject getSpecialIcon(string spriteName)
    {
        if (isValid && specialIconsPanel != null)
        {
            Transform iconTrans;
            iconTrans = specialIconsPanel.transform.Find(spriteName);
            if (iconTrans != null)
            {
                return iconTrans.gameObject;
            }
        }
        return null;
    }
    public bool hideSpecialIcon(string spriteName)
    {
        return removeChild(specialIconsPanel, spriteName);
    }

    /// <summary>
    /// Clears bThinkingSerially even when no bubble exists.
    /// </summary>
    public void hideThinkingBubble()
    {
        if (thinkingBubble != null)
        {
            Destroy(thinkingBubble);
            thinkingBubble = null;
        }
        bThinkingSerially = false;
    }

    /// <summary>
    /// At most one shield exists at a time. A new one fades in, and one second later fades out and
    /// is destroyed. The sound plays on every call, including when a shield is already showing.
    /// </summary>
    public void showMagicalShield()
    {
        if (magicalShield == null)
        {
            GameObject prefab = Resources.Load("Prefabs/MagicalShield", typeof(GameObject)) as GameObject;
            if (prefab != null)
            {
                float fadeDuration = 0.5f;
                GameObject shield = (GameObject)GameObject.Instantiate(prefab);
                shield.name = "MagicShield";
                shield.transform.SetParent(effectPanel.transform);
                shield.transform.localPosition = new Vector2(0f, 0.8f);

                MyUtils.setSortingOrder(shield, getCanvasSortingOrder());
                MyUtils.setOpacity(shield, 0);
                Fade.In(shield, fadeDuration);

                magicalShield = shield;

                delayProcess(1f, new MyUtils.MyCallback(() =>
                {
                    if (magicalShield != null)
                    {
                        Fade.OutAndDestroy(magicalShield, fadeDuration);
                        magicalShield = null;
                    }
                }));
            }
            else
            {
                logWarning("the prefab is null! prefab: " + prefab);
            }
        }
        SoundManager.play("magical_shield", 0f, true);
    }
    public void hideMagicalShield()
    {
        if (magicalShield != null)
        {
            Destroy(magicalShield);
            magicalShield = null;
        }
    }

    /// <summary>
    /// The jump distance scales with power: 0.5 at power 1, 1.0 at power 2. The jump starts from
    /// the attacker's foot position.
    /// </summary>
    public void knockbackBy(MonsterSprite ms, bool bPlaySoundEffect = true, float power = 1.0f)
    {
        Vector2 srcPos = ms.getFootPos();
        float offset = 0.5f * power;
        jumpFromPos(srcPos, offset, 0.5f);
        if (bPlaySoundEffect)
        {
            SoundManager.play("knockback", 0f, false);
        }
    }

    public void knockback(Vector2 fromPos, bool bPlaySoundEffect = true)
    {
        jumpFromPos(fromPos, 0.5f, 0.5f);
        if (bPlaySoundEffect)
        {
            SoundManager.play("knockback", 0f, false);
        }
    }

    /// <summary>
    /// Curse and slow always use the default duration for their type; effectVal is passed through
    /// as the effect's strength.
    /// </summary>
    public void curse(int effectVal)
    {
        Effect.Type type = Effect.Type.Curse;
        int duration = Effect.getDefaultDuration(type);
        affectEffect(type, duration, effectVal);
    }

    public void slow(int effectVal)
    {
        Effect.Type type = Effect.Type.Slow;
        int duration = Effect.getDefaultDuration(type);
        affectEffect(type, duration, effectVal);
    }

    /// <summary>
    /// Any negative duration, including the default -1, is replaced with the type's default
    /// duration.
    /// </summary>
    public void stun(int duration = -1)
    {
        Effect.Type type = Effect.Type.Stunned;
        if (duration < 0)
        {
            duration = Effect.getDefaultDuration(type);
        }
        affectEffect(type, duration);
    }

    public void fear(int duration = -1)
    {
        Effect.Type type = Effect.Type.Fear;
        if (duration < 0)
        {
            duration = Effect.getDefaultDuration(type);
        }
        affectEffect(type, duration);
        // Fear also flags that the current action must be worked out again.
        bReProcessAction = true;
    }

    public void freeze()
    {
        Effect.Type type = Effect.Type.Frozen;
        int duration = Effect.getDefaultDuration(type);
        affectEffect(type, duration);
    }

    public bool isPoisoned
    {
        get { return dataobj.hasEffect(Effect.Type.Poison); }
    }

    /// <summary>
    /// Damage per application is a random 2–4% of maxHp, scaled by the poison resistance factor.
    /// For example, maxHp 500 with factor 0.03 gives 15, and a resist factor of 0.5 then gives
    /// RoundToInt(7.5) = 8.
    /// </summary>
    public void poison(int duration = -1)
    {
        float bottom = 0.02f;
        float top = 0.04f;
        float factor = MyUtils.randomWithin(bottom, top);
        int poisonDmg = Mathf.RoundToInt(dataobj.maxHp * factor);

        float resistF = Monster.getResistFactor(dataobj.r_poisonResist);
        poisonDmg = Mathf.RoundToInt(poisonDmg * resistF);

        if (duration < 0)
        {
            duration = Effect.getDefaultDuration(Effect.Type.Poison);
        }
        poison(poisonDmg, duration);
    }

    /// <summary>
    /// Fake monsters ignore poison entirely.
    /// </summary>
    public void poison(int dmg, int duration)
    {
        if (!bFake)
        {
            Effect.Type type = Effect.Type.Poison;
            affectEffect(type, duration, dmg);
        }
    }

    public void breakArmor(int points)
    {
        Effect.Type type = Effect.Type.BreakArmor;
        int duration = Effect.getDefaultDuration(type);
        affectEffect(type, duration, points);
    }

    /// <summary>
    /// The dead face sprite comes from orgDataobj when it is set, but its colour comes from the
    /// current dataobj. It is created once and reactivated on later calls.
    /// </summary>
    public virtual void showDeadFace()
    {
        if (deadFace == null)
        {
            Sprite sp;
            if (orgDataobj != null)
            {
                sp = orgDataobj.getDeadFaceSprite();
            }
            else
            {
                sp = dataobj.getDeadFaceSprite();
            }
            if (sp != null)
            {
                deadFace = MyUtils.createSpriteGameObject(sp);
                if (deadFace != null)
                {
                    deadFace.name = "Dead Face";
                    deadFace.transform.SetParent(characterPanel.transform);
                    deadFace.transform.localScale = Vector2.one;
                    deadFace.transform.localRotation = Quaternion.Euler(0, 0, 0);
                    deadFace.transform.localPosition = new Vector2(0, 0);

                    MyUtils.setColor(deadFace, dataobj.displayColor);
                }
            }
        }
        else
        {
            deadFace.SetActive(true);
        }

        initSortingOrder(0);
    }

    /// <summary>
    /// The shadow is built once from the monster atlas and reused; later calls only reactivate it
    /// and reset sorting order.
    /// </summary>
    public virtual void showDeadShadow()
    {
        if (deadShadow == null)
        {
            Sprite sp = MyUtils.getSpriteFromSheet("monster_shadow", "monsters_atlas");
            deadShadow = MyUtils.createSpriteGameObject(sp);
            deadShadow.name = "Dead Shadow";
            deadShadow.transform.SetParent(characterPanel.transform);
            deadShadow.transform.localScale = new Vector2(0.3f, 7f);
            deadShadow.transform.localRotation = Quaternion.Euler(0, 0, 0);
            deadShadow.transform.localPosition = new Vector2(0, -0.38f);

            MyUtils.setOpacity(deadShadow, 0.3f);
        }
        deadShadow.SetActive(true);

        initSortingOrder(0);
    }

    public virtual void showMoneyEyes()
    {
        if (moneyEyes == null)
        {
            Sprite sp = MyUtils.getSpriteFromSheet("monster_money_eyes", "monsters_atlas");
            moneyEyes = MyUtils.createSpriteGameObject(sp);
            moneyEyes.name = "Money Eyes";
            moneyEyes.transform.SetParent(head.transform);
            moneyEyes.transform.localScale = Vector2.one;
            moneyEyes.transform.localRotation = Quaternion.Euler(0, 0, 0);
            // Larger sprites get the eyes raised by 0.15 so they sit on the face.
            float yOffset = dataobj.isSpriteLarger() ? 0.15f : 0f;
            moneyEyes.transform.localPosition = new Vector2(-0.06f, 0.04f + yOffset);
        }
        moneyEyes.SetActive(true);

        initSortingOrder(0);

        // The eye animation coroutine is restarted on every call, so only one instance runs.
        if (moneyEyesCoroutine != null)
        {
            StopCoroutine(moneyEyesCoroutine);
        }
        moneyEyesCoroutine = playMoneyEyeAnimation(0.3f);
        StartCoroutine(moneyEyesCoroutine);
    }

    /// <summary>
    /// The animation coroutine is only stopped when the eyes object exists.
    /// </summary>
    public void hideMoneyEyes()
    {
        if (moneyEyes != null)
        {
            Destroy(moneyEyes);
            moneyEyes = null;

            if (moneyEyesCoroutine != null)
            {
                StopCoroutine(moneyEyesCoroutine);
            }
        }
    }

    public void hideDeadFace()
    {
        if (deadFace != null)
        {
            deadFace.SetActive(false);
        }
    }

    /// <summary>
    /// The running animation prefab is loaded and placed under the character panel on first use,
    /// and only reactivated afterwards.
    /// </summary>
    public void showRunningAnim()
    {
        if (runningAnim == null)
        {
            GameObject prefab = Resources.Load("Prefabs/anim_running", typeof(GameObject)) as GameObject;
            if (prefab != null)
            {
                GameObject anim = (GameObject)GameObject.Instantiate(prefab);
                anim.name = "Running Animation";
                anim.transform.SetParent(characterPanel.transform);
                anim.transform.localPosition = new Vector2(-0.02f, -0.91f);
                MyUtils.setSortingOrder(anim, getCanvasSortingOrder());

                runningAnim = anim;
            }
            else
            {
                logWarning("the prefab is null! prefab: " + prefab);
            }
        }
        runningAnim.SetActive(true);
    }
}
