/*
 * Drives a summoned creature that has a single animated body sprite, layered on the shared monster
 * behaviour of its base class. After the base setup, init caches the body's Animator and
 * SpriteRenderer, and every later method relies on that cached renderer. Start then lines up the
 * body, canvas, collider and shadow from the measured sprite size, with small per-type nudges.
 * Attacking, dying, fading and freezing all work by swapping sprites, firing animator triggers or
 * running DOTween colour tweens on that renderer.
 */
using DG.Tweening;
using UnityEngine;

public class SummonedCreature : MonsterSprite {
    protected SpriteRenderer sRenderer;

    protected override void Awake() {
        base.Awake();
        // The health bar is shown as soon as the creature wakes; die hides it again.
        hideHealthBar(false);
    }

    /// <summary>
    /// Caches the components from the body child. The later size, sorting and fade methods read
    /// sRenderer, so this must run before them.
    /// </summary>
    protected override void init() {
        animator = body.GetComponent<Animator>();

        sRenderer = body.GetComponent<SpriteRenderer>();

        stand(true);

        changeAnimator(dataobj.getFilename());
    }

    protected override void Start() {
        base.Start();

        Vector3 localPos = body.transform.localPosition;
        Vector2 bodyBoundarySize = MyUtils.getBoundarySize(body);
        Vector2 spriteSize = getSpriteSize();

        // Raises the body by half its height so its bottom edge sits on the object's origin, e.g.
        // a 1.4 tall body is placed at y = 0.7.
        localPos.y = bodyBoundarySize.y / 2;
        if (dataobj.type == Monster.Type.Bat) {
            localPos.y += 0.2f;
        }
        body.transform.localPosition = localPos;

        localPos = canvas.transform.localPosition;
        if (dataobj.type == Monster.Type.Bat) {
            localPos.y += 0.2f;
        }
        canvas.transform.localPosition = localPos;

        BoxCollider2D boxCollider2D = GetComponent<BoxCollider2D>();
        // The collider is centred half a sprite height up so it covers the raised body; Imp and
        // Bat colliders sit a further 0.2 higher.
        float offsetY = spriteSize.y / 2;
        if (dataobj.type == Monster.Type.Imp || dataobj.type == Monster.Type.Bat) {
            offsetY += 0.2f;
        }
        boxCollider2D.offset = new Vector2(0, offsetY);
        boxCollider2D.size = spriteSize;

        Vector3 scale = shadow.transform.localScale;
        // Scales the shadow evenly from the sprite width, e.g. a width of 1.2 gives a scale of 2
        // on both axes.
        scale.x = spriteSize.x / 0.6f;
        scale.y = scale.x;
        shadow.transform.localScale = scale;
        shadow.transform.localPosition = new Vector2(0, 0.05f);
    }

    public override void setSortingOrder(int z) {
        base.setSortingOrder(z);

        // The body renderer is sorted separately because the base call does not reach it here.
        sRenderer.sortingOrder = z;
    }

    public override void take() {
        base.take();

        changeBodypartSprite(dataobj.getFilename() + "-attack_1");
    }

    public override void die(bool bChangeSortingOrder = true) {

        removeExtraDisplay(false);

        hideHealthBar(true);

        // Callers can pass false to keep the current sorting order, for example while the corpse
        // should stay in front.
        if (bChangeSortingOrder) {
            initSortingOrder(0);
        }

        changeBodypartSprite(dataobj.getFilename() + "-dead");

        // disable animator
        if (animator != null) {
            animator.enabled = false;
        }
    }

    protected override void playPunchAnim(float duration, bool bSimulate = false) {
        // Creatures with an attack animation reset the old triggers and fire "attack". The
        // animator is re-enabled because die and other paths may have turned it off. Others fall
        // back to the punch coroutine.
        if (bHaveAttackAnim && animator != null) {
            resetAnimatorTrigger();

            animator.SetTrigger("attack");
            animator.enabled = true;
        } else {
            punchCoroutine = startPunch(duration);
            StartCoroutine(punchCoroutine);
        }

        playSoundEffect(attackSoundName);

        // Damage is applied at once if the target is in reach; it does not wait for the animation.
        if (isWithinHurtTargetDistance()) {
            attemptHurtTarget(targetEnemy, null, false);
        }
    }

    public override void flash() {
        // Flashes only while bFlashed is false, so repeated calls during one flash do nothing.
        if (!bFlashed) {
            bFlashed = true;
            if (body != null) {
                flashObj(body);
            }
        }
    }

    public override Vector2 getBoundarySize() {
        Vector2 spriteSize = MyUtils.getBoundarySize(sRenderer);
        return spriteSize;
    }

    public override Vector2 getSpriteSize() {
        Vector2 size = MyUtils.getSpriteActualSize(body);
        // Trims the measured width per type: Dragon by 0.9 and Hellhound by 0.5. Imp and Bat are
        // trimmed by the inherited constants named here. The result feeds the collider, shadow and
        // frozen-effect sizing.
        if (dataobj.type == Monster.Type.Dragon) {
            size.x -= 0.9f;
        }
        else if (dataobj.type == Monster.Type.Hellhound) {
            size.x -= 0.5f;
        }
        else if (dataobj.type == Monster.Type.Imp) {
            size.x -= PERIOD_CALL_INTERVAL;
        }
        else if (dataobj.type == Monster.Type.Bat) {
            size.x -= TRACE_ENEMY_DELAY;
        }

        return size;
    }

    /// <summary>
    /// Left empty so summoned creatures show no dialogue.
    /// </summary>
    public override void showDialogue(Sprite sprite, float scale = 1.0f) {

    }

    public override void fadeIn(float duration = 1.0f) {
        opacity = 1f;
        // Tweens from the current colour to the data's display colour at full alpha over the
        // duration.
        Color color = dataobj.getDisplayColor();
        color.a = opacity;
        sRenderer.DOColor(color, duration);
    }

    public override void fadeOut(float duration = 1.0f, bool bDestroy = false) {
        opacity = 0f;
        Color color = dataobj.getDisplayColor();
        color.a = opacity;
        // The game object is destroyed only after the fade finishes, and only when bDestroy is
        // set.
        Tweener tweener = sRenderer.DOColor(color, duration)
            .OnComplete(()=>{
                if (bDestroy) {
                    Destroy(gameObject);
                }
            });

        if (shadow != null) {
            shadow.GetComponent<SpriteRenderer>().DOColor(color, duration);
        }

        if (deadShadow != null) {
            deadShadow.GetComponent<SpriteRenderer>().DOColor(color, duration);
        }
    }

    public override void playFrozenEffect() {
        GameObject effectObj = playEffectsPack("frozen_retain", 0, true);
        Vector2 spriteSize = getSpriteSize();
        // Multiplies the effect's own scale by the sprite width, e.g. a prefab scale of 1 and a
        // width of 0.8 give 0.8 on both axes.
        float scaleFactor = effectObj.transform.localScale.x * spriteSize.x;
        effectObj.transform.localScale = new Vector2(scaleFactor, scaleFactor);
    }

    /// <summary>
    /// Left empty so no held item is created for summoned creatures.
    /// </summary>
    public override void createHoldingItem(GameObject obj) {

    }
}
