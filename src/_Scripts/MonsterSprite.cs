/*
 * Gives a monster on screen its speech and thought bubbles, emotion and status icons, waiting
 * timeouts, anchor points and potion lookups. The dialogue bubble, thinking bubble and sign icon
 * are single objects that are created once or held in fields and then reused, so each show call
 * resets their children, transform, colour and sorting order before drawing. Timed hiding and
 * waiting cancellation run as coroutines kept in fields, and each setter stops the previous handle
 * first so an older timer cannot hide or cancel newer content. Most choices, such as sign type,
 * thought icon and wait time, are read from dataobj.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Advertisements;

using System;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;
using MyCommonTypes;



public partial class MonsterSprite: MyObject
{
    //////////////////////////// Methods
    public virtual void showDialogue(Sprite displaySprite = null, float displaySpriteScale = 1.0f)
    {
        // Does nothing at all while the sprite is invalid, so callers such as speak must not
        // assume dialogue exists afterwards.
        if( isValid)
        {
            // The bubble is built lazily on first use and parented to this sprite, so it moves and
            // flips with the monster; later calls only reactivate it.
            if( dialogue == null)
            {
                Sprite sprite = MyUtils.getSpriteFromSheet("speak_dlg");
                dialogue = MyUtils.createSpriteGameObject( sprite);
                dialogue.name = "Dialogue";
                dialogue.transform.SetParent(transform);
            }else{
                dialogue.SetActive(true);
            }

            if( dialogue != null)
            {
                // Every call starts from a clean bubble, so any emotion icon or message text from
                // an earlier call is removed before anything new is added.
                MyUtils.removeAllChildren( dialogue);
                dialogue.transform.localScale = Vector2.one;
                dialogue.transform.localRotation = Quaternion.Euler( 0, 0, 0);
                dialogue.transform.localPosition = new Vector2( -0.15f, 1.73f);
                // The colour goes back to white here, so callers that want another tint, as
                // showWaitingCheckout does, must set it after this call.
                MyUtils.setColor( dialogue, MyColor.white);
                dialogue.SetActive(true);
                MyUtils.setSortingOrder( dialogue, getCanvasSortingOrder());

                if( displaySprite != null)
                {
                    GameObject displayObj = MyUtils.createSpriteGameObject( displaySprite);
                    if( displayObj != null)
                    {
                        displayObj.name = "Sprite";
                        displayObj.transform.SetParent( dialogue.transform);
                        displayObj.transform.localScale = new Vector2( displaySpriteScale, displaySpriteScale);
                        displayObj.transform.localPosition = new Vector2( 0, 0.06f);
                        SpriteRenderer sr = displayObj.GetComponent< SpriteRenderer>();
                        // The icon takes the bubble's sorting layer and sits one order above it,
                        // so it is drawn on top of the bubble and not hidden behind it.
                        sr.sortingLayerName = dialogue.GetComponent< SpriteRenderer>().sortingLayerName;
                        sr.sortingOrder = dialogue.GetComponent< SpriteRenderer>().sortingOrder + 1;
                    }else{
                        this.logWarning("create sprite object failed! sprite: " + displaySprite);
                    }
                }
            }else{
                this.logWarning("dialogue or sprite is null!");
            }
        }
    }

    public virtual void hideDialogue()
    {
        if( dialogue != null)
        {
            dialogue.SetActive(false);
        }
    }

    public void showEmotion( Emotion type)
    {
		if( isValid)
        {
            // Each listed emotion maps to its own sheet sprite; any other value leaves the name
            // null and only logs a warning.
            string spriteName = null;
            switch( type)
            {
            case Emotion.Happy:
                spriteName = "emotion_happy";
                break;
            case Emotion.Talking:
                spriteName = "emotion_talking";
                break;
            case Emotion.Surprise:
                spriteName = "emotion_surprise";
                break;
            case Emotion.Disappoint:
                spriteName = "emotion_disappoint";
                break;
            case Emotion.Angry:
                spriteName = "emotion_angry";
                break;
            }
            if( spriteName != null)
            {
                Sprite sprite = MyUtils.getSpriteFromSheet( spriteName);
                // The icon scale follows this sprite's x scale, e.g. a localScale.x of 1.25 gives
                // 1.25 * 0.8 = 1.0.
                float displaySpriteScale = transform.localScale.x * 0.8f;
                showDialogue( sprite, displaySpriteScale);
            }else{
                this.logWarning("spriteName is null!");
            }
        }
    }

    public void hideEmotion()
    {
        hideDialogue();
    }

    public void speak( string key, float speed = 1.0f, bool bSpeedUp = true, float duration = 2.5f, MyUtils.MyCallback callback = null)
    {
		if( isValid)
        {
            string message = MyUtils.getString( key);
            // showDialogue sets the emotion-sized bubble transform, and the lines below override
            // it with the larger speech layout.
            showDialogue();
            MyUtils.removeAllChildren( dialogue);
            dialogue.transform.localScale = new Vector2( 2.0f, 2.0f);
            dialogue.transform.localRotation = Quaternion.Euler( 0, 0, 0);
            dialogue.transform.localPosition = new Vector2( -0.25f, 2.2f);
            MyUtils.setSortingOrder( dialogue, getCanvasSortingOrder());

            // The text is shifted toward the side the monster faces, 0.45 one way or the other.
            float xOffset = bFaceRight ? 0.45f : -0.45f;
            Vector2 textPos = new Vector2( xOffset, 0.32f);
            int fontSize = GameManager.isEnglish() ? 72 : 78;
            float characterSize = 0.02f;
            // The text starts empty because TextTyper fills it in step by step once begin is
            // called.
            GameObject textObj = MyUtils.createTextMeshGameObject( System.String.Empty, textPos, MyColor.black,
                fontSize, characterSize);
            textObj.name = "Message";
            textObj.transform.SetParent( dialogue.transform);
            textObj.transform.localPosition = textPos;
            textObj.transform.localScale = new Vector2( 0.7f, 0.7f);
            MyUtils.setSortingOrder( textObj, getCanvasSortingOrder() + 1);

            CameraFacingBillboard billboard_comp = textObj.AddComponent< CameraFacingBillboard>();
            billboard_comp.reverseFace = true;

            TextMesh textMesh = textObj.GetComponent< TextMesh>();
            textMesh.alignment = TextAlignment.Left;
            TextTyper typer_comp = textObj.AddComponent< TextTyper>();
            typer_comp.bSpeedUp = bSpeedUp;
            // Asian-language text is split per character, other languages are not, so line
            // wrapping within maxWidth and maxHeight can happen at any character.
            typer_comp.bSeperatedByChar = GameManager.isAsiaLanguage();
            typer_comp.maxWidth = 1.8f;
            typer_comp.maxHeight = 1.1f;
            typer_comp.onFinishCB = callback;
            // A higher speed shortens each typing step, e.g. speed 2 gives 0.03 / 2 = 0.015
            // seconds.
            float interval = 0.03f/speed;   // seconds
            typer_comp.begin( message, interval);

            // The coroutine will hide the dialogue
            if( autoHideSpeakCoroutine != null)
            {
                // A running hide timer from an earlier speak call is stopped, otherwise it could
                // hide this new message too early.
                StopCoroutine( autoHideSpeakCoroutine);
                autoHideSpeakCoroutine = null;
            }
            // A duration of zero or less schedules no hide, so the bubble stays up until
            // hideDialogue is called.
            if( duration > 0)
            {
                autoHideSpeakCoroutine = delayProcess( duration, () => {
                    hideDialogue();
                });
            }
        }
    }

    public GameObject showSign()
    {
        // Employees are checked first and get no sign from here, even when other flags are also
        // set.
        if( dataobj.bEmployee)
        {
            return null;
        }else if( dataobj.bCustomer){
            GameObject gObj = showSign( Sign.VIP);

            if( dataobj.bFavorite)
            {
                // A favourite customer's VIP icon is moved 10 units left, leaving room for the
                // favourite icon shown beside it.
                gObj.transform.localPosition = new Vector2( -10, 0);
                showFavoriteIcon();
            }
            return gObj;
       }
		// Non-customers get the richman sign only when isRichman holds; otherwise no sign is
		// shown.
		if( dataobj.isRichman())
        {
			return showSign( Sign.Richman);
        }
        return null;
    }

    public GameObject showSign( Sign sign)
    {
        // Without a sign icon object nothing can be shown, and null is returned.
        if( signIcon == null){
            return null;
        }

		string spriteName = null;
        Color color = MyColor.transparent;
        bool bBlink = false;
        // 32 by 32 with an outline is the default; only the employee sign changes the size and
        // drops the outline.
        float width = 32;
        float height = 32;
        bool bOutline = true;
        switch( sign)
        {
        case Sign.VIP:
            spriteName = "sign_vip";
            color = MyColor.skyblue;
            break;
        case Sign.Richman:
            spriteName = "sign_richman";
            color = MyColor.gold;
            bBlink = true;
            break;
        case Sign.Employee:
            spriteName = "sign_employee";
            color = new Color32( 90, 225, 80, 255);
            width = 28;
            height = 28;
            bOutline = false;
            break;
        }
        if( spriteName != null)
        {
            Sprite sprite = MyUtils.getSpriteFromSheet( spriteName);
            // All signs share one signIcon object, so showing one sign replaces whichever was
            // shown before.
            MyUtils.changeSprite( signIcon, sprite);
            MyUtils.setColor( signIcon, color);
            signIcon.SetSize( new Vector2( width, height));
            signIcon.SetActive(true);
            Outline outlineComp = signIcon.GetComponent< Outline>();
            outlineComp.enabled = bOutline;

            if( bBlink)
            {
                // Only the richman sign blinks.
                MyUtils.blink( signIcon);
            }

            return signIcon;
        }else{
            this.logWarning("there is no icon name!");
        }
        return null;
    }

    public void hideSign()
    {
        if( signIcon != null)
        {
            signIcon.SetActive(false);
        }
    }

    public void showFavoriteIcon()
    {
        favoriteIcon.SetActive(true);
    }

    public void hideFavoriteIcon()
    {
        favoriteIcon.SetActive(false);
    }

    public bool showWaitingResponse( Sprite sprite)
    {
        showDialogue( sprite, ATTACK_RANGE_FACTOR);
        playSoundEffect( "cough");

        // Any earlier cancel timer is stopped first, so only one timeout runs at a time; here the
        // timeout adds no extra cleanup.
        stopCanelWaitingRoutine();
        willCancelWaitingResponseCoroutine = scheduleCancelWaiting( ()=>{});
        StartCoroutine( willCancelWaitingResponseCoroutine);

        return true;
    }

    public bool showWaitingCheckout()
    {
        // Checking out with no chosen items makes no sense, so it returns false and shows no
        // bubble and no timer.
        if( dataobj.chosenItems.Count <= 0)
        {
            this.logWarning("there is no chosen items!");
            return false;
        }

        playSoundEffect( "cough");
        Sprite sprite = MyUtils.getSpriteFromSheet("icon_checkout");
        float scale = 0.5f;
        showDialogue( sprite, scale);
        // The tint must come after showDialogue, which resets the bubble colour to white.
        MyUtils.setColor( dialogue, CHECKOUT_DIALOG_COLOR);

        stopCanelWaitingRoutine();
        // If the wait runs out, the customer drops every chosen item and its package is hidden,
        // after the common cancel steps in scheduleCancelWaiting.
        willCancelWaitingResponseCoroutine = scheduleCancelWaiting( () => {
            dropAllChosenItems();
            hidePackage();
        });
        StartCoroutine( willCancelWaitingResponseCoroutine);

        return true;
    }
    
    public void thinkSerially( float duration)
    {
        bThinkingSerially = true;
        float mindelay = 0.3f;
        float interval = 0.3f;
        // The count of follow-up thoughts, e.g. duration 2.0 gives round((2.0 - 0.3) / 0.3) =
        // round(5.67) = 6 thoughts, queued at 0.3, 0.6 ... 1.8 seconds. A duration under 0.3 gives
        // zero or a negative count, and no loop runs.
        int randTimes = Mathf.RoundToInt( (duration - mindelay)/interval);
        float delay = mindelay;

        // The first thought uses a random category; each queued one shows a wished item (category
        // 2) for one interval.
        think( duration);
        for( int index = 0; index < randTimes; index++)
        {
            delayProcess( delay, ()=>{
                // The flag is read when each callback runs, so clearing bThinkingSerially cancels
                // the thoughts still queued.
                if( bThinkingSerially)
                {
                    think( interval, 2);
                }
            });
            delay += interval;
        }
    }

    public void think( float duration, int category = -1) // category == 0 gold, 1 gem, 2 dream items
    {
        Sprite sprite = null;
        float scale = 0;
        float offsetY = MonsterSprite.PERIOD_CALL_INTERVAL;

        // A negative category picks one at random with rVal % 3, giving 0, 1 or 2 for non-negative
        // results.
        if( category < 0)
        {
            int rVal = MyUtils.randomInt( 100);
            category = rVal % 3;
        }
        switch( category)
        {
        case 0:
            {
                string spriteName = "icon_gold";
                sprite = MyUtils.getSpriteFromSheet( spriteName, "main_atlas");
                scale = TRACE_ENEMY_DELAY;
            }
            break;
        case 1:
            {
                string spriteName = "icon_gem";
                sprite = MyUtils.getSpriteFromSheet( spriteName, "main_atlas");
                scale = MonsterSprite.TRACE_ENEMY_DELAY;
            }
            break;
        case 2:
            {
                // wish items
                Item item = dataobj.getAWishedItem();
                if( item == null)
                {
                    // With no wished item, a dream weapon is built at a level from the monster's
                    // level by integer division, e.g. level 25 gives 25 / 10 + 1 = 3.
                    int level = dataobj.level/10 + 1;

                    item = Weapon.getInstance( dataobj.dreamWeapon, level, Item.Quality.Unknown);
                }
                string spriteName = item.getSpriteFilename();
                sprite = MyUtils.getSpriteFromSheet( spriteName, "items_atlas");
                scale = 0.5f;
            }
            break;
        }

        // A category outside 0 to 2 leaves sprite null, so only a warning is logged and no bubble
        // is shown.
        if( sprite != null)
        {
            think( duration, sprite, scale, offsetY);
        }else{
            this.logWarning("sprite is null!");
        }
    }

    public void think( float duration, Item item)
    {
        string spriteName = item.getSpriteFilename();
        Sprite sprite = MyUtils.getSpriteFromSheet( spriteName, "items_atlas");
        // A missing sprite is only logged; the call goes ahead and still opens the bubble and its
        // hide timer with no icon.
        if( sprite == null)
        {
            this.logWarning("sprite is null! spriteName: " + spriteName);
        }

        think( duration, sprite, 0.5f, PERIOD_CALL_INTERVAL);
    }

    public void think( float duration, Sprite sprite, float scale = 1.0f, float offsetY = 0f)
    {
        // Inactive monsters show no thoughts and schedule no hide timer.
        if( !bActive)
        {
            return;
        }
        if( autoHideThinkCoroutine != null)
        {
            // Stopping the old hide timer means repeated calls extend the bubble's life and are
            // not cut short by an earlier duration.
            StopCoroutine( autoHideThinkCoroutine);
            autoHideThinkCoroutine = null;
        }
        if( thinkingBubble == null)
        {
            // The animated bubble is built once from a Resources prefab and reused; if loading
            // fails a warning is logged and only the hide timer is scheduled.
            GameObject prefab = Resources.Load( "Prefabs/anim_thinking_bubble_prefab", typeof(GameObject)) as GameObject;
            if( prefab != null)
            {
                GameObject gobj = GameObject.Instantiate( prefab);
                gobj.name = "thinking bubble";
                gobj.transform.SetParent( this.transform);
                float xOffset = bFaceRight ? PERIOD_CALL_INTERVAL : -0.1f;
                gobj.transform.localPosition = new Vector2( xOffset, 1.8f);
                MyUtils.setSortingOrder( gobj, getCanvasSortingOrder());
                thinkingBubble = gobj;
            }else{
                this.logWarning("the prefab is null! prefab: " + prefab);
            }
        }

        if( sprite != null && thinkingBubble != null)
        {
            GameObject bubbleObj = thinkingBubble;
            MyUtils.removeAllChildren( bubbleObj);
            GameObject childObj = MyUtils.createSpriteGameObject( sprite);
            childObj.name = "Sprite";
            childObj.transform.SetParent( bubbleObj.transform);
            // The requested scale is multiplied by this sprite's x scale, so the icon keeps the
            // same size relative to the monster.
            scale *= transform.localScale.x;
            childObj.transform.localScale = new Vector2( scale, scale);
            childObj.transform.localPosition = new Vector2( 0, offsetY);
            SpriteRenderer sr = childObj.GetComponent< SpriteRenderer>();
            sr.sortingLayerName = bubbleObj.GetComponent< SpriteRenderer>().sortingLayerName;
            sr.sortingOrder = bubbleObj.GetComponent< SpriteRenderer>().sortingOrder + 1;

            // calculates the current normalized time
            Animator animation = bubbleObj.GetComponent< Animator>();
            AnimatorStateInfo stateInfo = animation.GetCurrentAnimatorStateInfo(0);
            float length = stateInfo.length;
            float passedTime = stateInfo.normalizedTime;

            // The icon stays hidden until the bubble animation reaches its middle, e.g. a length
            // of 1.0 at normalized time 0.2 gives 0.3 seconds of waiting; past that point it shows
            // at once.
            float halfWait = length/2 - passedTime;
            bool bMiddleFrame = passedTime > length/2;
            if( halfWait > 0)
            {
                childObj.SetActive(false);
                delayProcess( halfWait, () => {
                    // The check guards against the icon having been removed, for instance by a
                    // later think call, before the delay ends.
                    if( childObj != null)
                    {
                        childObj.SetActive(true);
                    }
                });
            }else{
                childObj.SetActive(true);
            }
        }else{
            this.logWarning("the sprite is null!");
        }
        // The hide timer is scheduled even when no icon could be added, so a bubble opened earlier
        // still closes.
        autoHideThinkCoroutine = delayProcess( duration, () => {
            hideThinkingBubble();
        });
    }

    /// <summary>
    /// Stops and forgets the pending wait timeout so that a new one can take its place.
    /// </summary>
    void stopCanelWaitingRoutine()
    {
        if( willCancelWaitingResponseCoroutine != null)
        {
            StopCoroutine( willCancelWaitingResponseCoroutine);
            willCancelWaitingResponseCoroutine = null;
        }
    }

    public float getWaitingRemainTime()
    {
		// For example, if the base wait were 10 seconds: a rush halves it to 5, a Calm effect
		// factor of 0.2 raises it to 5 * 1.2 = 6, and 1.5 seconds already waited leaves 4.5. The
		// result can drop to zero or below once elapsedWaitingTime is large enough.
		float delay = WAIT_RESPONSE_TIME;
		if( dataobj.bRush)
		{
			delay /= 2f;
		}
		
		// calculate PlayerSkill effect
		PlayerSkill.Type type = PlayerSkill.Type.Calm;
		PlayerSkill playerSkill = PlayerSkill.getInstance( type);
		float skillFactor = 1f + playerSkill.getEffectFactor();
		delay *= skillFactor;
		
		delay -= elapsedWaitingTime;

        return delay;
    }

    /// <summary>
    /// Calling this only builds the enumerator; nothing runs until it is passed to StartCoroutine,
    /// as both waiting methods do.
    /// </summary>
    IEnumerator scheduleCancelWaiting( MyUtils.MyCallback callback = null)
    {
        float delay = getWaitingRemainTime();
        yield return new WaitForSeconds( delay);

        // Waiting state is cleared before the reaction, so later checks of isWaitingResponse see
        // the customer as no longer waiting.
        bWaitingResponse = false;
        elapsedWaitingTime = 0f;

		showEmotion( Emotion.Disappoint);
        SoundManager.play( "disappoint", 0.0f);

        if( targetEquipment != null)
        {
            // The equipment is released only if this monster still holds it, so another monster's
            // claim is left alone.
            if( targetEquipment.occupiedMonster == this)
            {
                targetEquipment.occupiedMonster = null;
            }
            targetEquipment = null;
        }

		// A timeout earns a Bad review, or Poor for a rushed customer.
		Review.Score score = Review.Score.Bad;
		if( dataobj.bRush)
		{
			score = Review.Score.Poor;
		}
		string msg = Review.generateMessageByNoCheckoutScore( score);
		addReview( score, msg);

        // The one-second pause lets the disappointment show before the callback's cleanup and the
        // next shop action run.
        yield return new WaitForSeconds( 1.0f);

        if( callback != null)
        {
            callback();
        }

        processNextActionInShopRoutine( PROCESS_ACTION_IN_SHOP_DELAY, true, false);
    }

    public bool isShopping()
    {
        return ( dataobj.status == Monster.Status.Coming || dataobj.status == Monster.Status.Shopping);
    }

    public bool isInShop()
    {
        // Unlike isShopping, this also counts customers at checkout.
        return ( dataobj.status == Monster.Status.Coming || dataobj.status == Monster.Status.Shopping ||
               dataobj.status == Monster.Status.CheckOut);
    }

    public bool isPassingBy()
    {
        return ( dataobj.status == Monster.Status.Unknown || dataobj.status == Monster.Status.Leaving);
    }

    public bool isWaitingResponse()
    {
        return bWaitingResponse;
    }

    public bool isProcessingResponse()
    {
        return bProcessingResponse;
    }

    public bool isStealing()
    {
        return (dataobj.stolenItem != null);
    }

    public bool isPissed()
    {
        return bPissed;
    }

    public void createAffectableArea( float radius)
    {
        Sprite sprite = MyUtils.getSpriteFromSheet("white_circle");
        GameObject gObj = MyUtils.createSpriteGameObject( sprite);
        gObj.name = "Affectable Area";
        gObj.transform.SetParent( effectPanel.transform);
        // The area is an ellipse 2r wide and 1.5r tall, e.g. radius 2 gives 4 by 3, placed at the
        // foot position in world space.
        gObj.transform.localScale = new Vector2( radius * 2, radius * 1.5f);
        gObj.transform.position = getFootPos();
        MyUtils.setColor( gObj, new Color32( 255, 0, 0, 96));

        // The area fades out and is destroyed through Fade.OutAndDestroy, so removeAffectableArea
        // is only needed to take it down sooner.
        Fade.OutAndDestroy( gObj, 7f);
    }

    public void removeAffectableArea()
    {
        MyUtils.removeChild( effectPanel, "Affectable Area");
    }

    public GameObject createEffectSprite( string spriteName, Vector2 offset)
    {
		if( isValid)
        {
            // Effect sprites are keyed by child name, so a repeated call returns the existing
            // object and does not make a duplicate; the offset is applied only when it is first
            // created.
            Transform trans = effectPanel.transform.Find( spriteName);
            if( trans == null)
            {
                GameObject gObj = MyUtils.createSpriteGameObject( spriteName, (string)null);
                if( gObj != null)
                {
                    gObj.name = spriteName;
                    gObj.transform.SetParent( effectPanel.transform);
                    gObj.transform.localPosition = offset;
                    MyUtils.setSortingOrder( gObj, canvas.sortingOrder);
                    return gObj;
                }else{
                    this.logWarning("cannot create sprite object! spriteName: " + spriteName);
                }
            }else{
                return trans.gameObject;
            }
        }
        return null;
    }

    public bool removeEffectSprite( string spriteName)
    {
		if( isValid && effectPanel != null)
        {
            // Returns true only when a child with this name was found and destroyed.
            Transform trans = effectPanel.transform.Find( spriteName);
            if( trans != null)
            {
                Destroy( trans.gameObject);
                return true;
            }
        }
        return false;
    }

    /////////////////////////////////// override methods
    #region Override/Overwrite methods
    override public Vector2 getSize()
    {
        return new Vector2( 1f, 1.5625f);
    }

    override public Vector2 getActualCenter()
    {
        Vector2 pos = Vector2.zero;
		if( isValid)
        {
            pos = getFootPos();

            // The centre is half the estimated sprite height above the feet.
            float height = getSpriteSize().y;
            float offsetY = height/2;
            pos.y += offsetY;
        }
        return pos;
    }

    public virtual Vector2 getSpriteSize()
    {
		if( isValid)
        {
            float width = 0;
            float height = 0;
            Vector2 headSize = Vector2.zero;
            Vector2 bodySize = Vector2.zero;
            if( head != null)
            {
                headSize = MyUtils.getSpriteActualSize(head);
            }
            if( body != null)
            {
                bodySize = MyUtils.getSpriteActualSize(body);
            }
            // Width is the wider of head and body, height is their sum; e.g. head 1.0 by 0.8 and
            // body 1.2 by 1.0 at scale 1 give 1.2 * 0.891 ≈ 1.07 by 1.8 * 0.8434 ≈ 1.52. Without a
            // head or body that part counts as zero.
            width = headSize.x > bodySize.x ? headSize.x : bodySize.x;
            height = headSize.y + bodySize.y;

            // Test with "human_1" data
            float widthFactor = 0.891f; // = 1.5565f/1.7466f
            float heightFactor = 0.8434f;
            float scale = transform.localScale.x;
            return new Vector2( width * scale * widthFactor, height * scale * heightFactor);
        }
        return Vector2.zero;
    }

    override public Vector2 getCenterBottomPos()
    {
        return getFootPos();
    }
	#endregion


    public Vector2 getFootPos()
    {
        Vector2 pos = Vector2.zero;
		if( isValid)
        {
            pos = transform.position;
        }
        return pos;
    }

    public virtual void setFootPos( Vector2 pos)
    {
		if( isValid)
        {
            // Depth is fixed here: 7 for the hero, -1 for everyone else.
            float zPos = dataobj.isHero() ? 7 : -1;
            transform.position = new Vector3( pos.x, pos.y, zPos);
        }
    }
    
    public virtual void changeZpos( int val)
    {
        // Only z changes, so the monster keeps its x and y while its depth changes.
        Vector3 current_pos = transform.position;
        current_pos.z = val;
        transform.position = current_pos;
    }

    public Vector2 getTalkingPos( bool bFromLeft = false)
    {
        Vector2 pos = Vector2.zero;
		if( isValid)
        {
            float scale = transform.localScale.y; // x may be a flipping number
            pos = getFootPos();
			float width = getSpriteSize().x;
            float margin = 0.3f;
            // The talking spot sits half the sprite width plus a 0.3 margin to one side, e.g.
            // width 1.0 at scale 1 gives 0.8; bFromLeft picks the left side, and a small random
            // vertical jitter is added.
            float offsetX = (width/2 + margin) * scale;
            float rYOffset = MyUtils.randomWithin( -PERIOD_CALL_INTERVAL, PERIOD_CALL_INTERVAL);
            pos.x += bFromLeft ? -offsetX : offsetX;
            pos.y += rYOffset;
        }
        return pos;
    }

    public Vector2 getTriggerPos()
    {
        Vector2 pos = Vector2.zero;
		if( isValid)
        {
            float scale = transform.localScale.y; // x may be a flipping number
            pos = getFootPos();
            pos.y += PERIOD_CALL_INTERVAL * scale;
        }
        return pos;
    }

    public Vector2 getBodyPos()
    {
        Vector2 pos = Vector2.zero;
		if( isValid)
        {
            pos = getFootPos();
            // Larger sprites get slightly higher anchors here and in the head positions, scaled by
            // the y scale.
            float offsetY = dataobj.isSpriteLarger() ? 0.45f : 0.42f;
            float scale = transform.localScale.y;
            pos.y += offsetY * scale;
        }
        return pos;
    }

    public Vector2 getHitPos()
    {
        Vector2 pos = getBodyPos();
        // Hit points are spread randomly around the body position so that repeated hits do not all
        // land on one spot.
        float offsetX = MyUtils.randomWithin( -0.2f, DEFAULT_WALK_INTERVAL);
        float offsetY = MyUtils.randomWithin( -0.3f, 0.3f);
        pos.x += offsetX;
        pos.y += offsetY;
        return pos;
    }

    public Vector2 getHeadPos()
    {
        Vector2 pos = Vector2.zero;
        if( isValid)
        {
            pos = getFootPos();
            float offsetY = dataobj.isSpriteLarger() ? 1.7f : 1.5f;
            float scale = transform.localScale.y;
            pos.y += offsetY * scale;
        }
        return pos;
    }

    public Vector2 getHigherHeadPos()
    {
        Vector2 pos = getHeadPos();
        // Adds a small extra lift above getHeadPos, also larger for bigger sprites.
        float offsetY = dataobj.isSpriteLarger() ? 0.17f : 0.15f;
        float scale = transform.localScale.y;
        pos.y += offsetY * scale;
        return pos;
    }

    public Vector2 getHandPos()
    {
        Vector2 pos = Vector2.zero;
        if( isValid)
        {
            // Unlike the other anchors, this one scales by the x scale; the side comes from
            // bFaceRight, 0.45 or 0.58 out from the feet depending on sprite size.
            float scale = transform.localScale.x;
            float horzOffset = dataobj.isSpriteLarger() ? 0.58f : 0.45f;
            float vertOffset = dataobj.isSpriteLarger() ? 0.65f : 0.54f;
            pos = getFootPos();
            pos.x += (bFaceRight ? horzOffset : -horzOffset) * scale;
            pos.y += vertOffset * scale;
        }
        return pos;
    }

    public Vector2 getHandPosLeft()
    {
        Vector2 pos = Vector2.zero;
        if( isValid)
        {
            float scale = transform.localScale.y;
            float horzOffset = 0.3f;
            float vertOffset = 0.3f;
            pos = getFootPos();
            // The off hand sits 0.3 to the side opposite the facing direction.
            pos.x += (bFaceRight ? -horzOffset : horzOffset) * scale;
            pos.y += vertOffset * scale;
        }
        return pos;
    }

    protected Potion findHealingPotion()
    {
        // Each finder returns the first match in the potions list order, or null when there is no
        // data, the list is empty, or nothing matches.
        if( this != null && dataobj != null && dataobj.potions.Count > 0)
        {
            foreach( Potion potion in dataobj.potions)
            {
                if( potion.isHealingPotion())
                {
                    return potion;
                }
            }
        }
        return null;
    }

    protected Potion findManaPotion()
    {
        if( this != null && dataobj != null && dataobj.potions.Count > 0)
        {
            foreach( Potion potion in dataobj.potions)
            {
                if( potion.isManaPotion())
                {
                    return potion;
                }
            }
        }
        return null;
    }

    protected Potion findResurrectPotion()
    {
        // Resurrect potions are the ones of type White.
        return findPotion( Potion.Type.White);
    }

    protected Potion findRevivePotion()
    {
        return findPotion( Potion.Type.Revive);
    }

    protected Potion findPowerUpPotion()
    {
        if( this != null && dataobj != null && dataobj.potions.Count > 0)
        {
            foreach( Potion potion in dataobj.potions)
            {
                if( potion.isPowerUpPotion())
                {
                    return potion;
                }
            }
        }
        return null;
    }

    protected Potion findDefenceUpPotion()
    {
        if( this != null && dataobj != null && dataobj.potions.Count > 0)
        {
            foreach( Potion potion in dataobj.potions)
            {
                if( potion.isDefenceUpPotion())
                {
                    return potion;
                }
            }
        }
        return null;
    }

    protected Potion findPotion( Potion.Type type)
    {
        if( this != null && dataobj != null && dataobj.potions.Count > 0)
        {
            foreach( Potion potion in dataobj.potions)
            {
                if( potion.type == type)
                {
                    return potion;
                }
            }
        }
        return null;
    }

	public void assignTargetNextActionCoroutin( IEnumerator aCoroutine = null)
    {
        // A null argument is ignored, so the stored coroutine stays as it was.
        if( aCoroutine != null)
        {
            targetNextActionCoroutine = aCoroutine;
        }
    }

    public void clearTargetNextActionCoroutin()
    {
        if( isValid && targetNextActionCoroutine != null)
        {
            StopCoroutine( targetNextActionCoroutine);
            targetNextActionCoroutine = null;
        }
    }


    void stopTargetNextActionCoroutine()
    {
        // Unlike clearTargetNextActionCoroutin, this keeps the reference, so
        // processTargetNextActionCoroutine can start the same enumerator again.
        if( isValid && targetNextActionCoroutine != null)
        {
            StopCoroutine( targetNextActionCoroutine);
        }
    }

    void processTargetNextActionCoroutine()
    {
        if( isValid && targetNextActionCoroutine != null)
        {
            StartCoroutine( targetNextActionCoroutine);
        }
    }


    void stopNextActionInAdventureRoutine()
    {
        if( isValid && nextActionInAdventureCoroutine != null)
        {
            StopCoroutine( nextActionInAdventureCoroutine);
            nextActionInAdventureCoroutine = null;
        }
    }

    void stopNextActionInShopRoutine()
    {
        if( isValid && nextActionInShopCoroutine != null)
        {
            StopCoroutine( nextActionInShopCoroutine);
            nextActionInShopCoroutine = null;
        }
    }

    void stopNextActionGeneralRoutine()
    {
        if( isValid && nextActionInGeneralSceneCoroutine != null)
        {
            StopCoroutine( nextActionInGeneralSceneCoroutine);
            nextActionInGeneralSceneCoroutine = null;
        }
    }

    protected virtual void processNextActionInAdventureRoutine()
    {
        if( isValid)
        {
            // A fresh enumerator is created on each call and stored, so
            // stopNextActionInAdventureRoutine can stop the latest one.
            nextActionInAdventureCoroutine = _processNextActionInAdventureRoutine();
            StartCoroutine( nextActionInAdventureCoroutine);
        }
    }
}
