/*
 * A rock resource whose visuals live on a child body object. It remembers the body's starting
 * sprite so it can swap to the matching "_ex" sprite when emptied. It passes sorting orders to the
 * body with a per-rock offset, and it can throw small stone sprites out as a surface effect.
 */
using UnityEngine;
using DG.Tweening;

public class Rock : ResourceObject
{
	public const int TOTAL_TYPE = 2;
	
	
	public GameObject body;

    private string originSpriteName;
    
    public int sortingOffset;

    protected override void Start()
    {
        base.Start();

        // record the origin sprite name
        SpriteRenderer bodySR = body.GetComponent<SpriteRenderer>();
        if (bodySR != null && bodySR.sprite != null) {
            originSpriteName = bodySR.sprite.name;
        }
        else {
            logWarning("cannot get the sprite name!");
        }
    }

    public override void changeToEmptySprite() {
        if (originSpriteName != null) {
            string spriteName = originSpriteName + "_ex";
            Sprite sprite = MyUtils.getSpriteFromSheet(spriteName, "main_atlas");
            if (sprite != null) {
                MyUtils.changeSprite(body, sprite);
            }
        }
    }

	public override void setSortingOrder(int z)
	{
		// Only the body is sorted, shifted by sortingOffset; the base version is not called.
		body.setSortingOrder(z + sortingOffset);
	}

    public override Vector2 getSize()
    {
        Vector2 ret = body.getBoundarySize();
        if (ret.x == 0 || ret.y == 0) {
            logWarning("the size is incorrect! " + this + ", size: " + ret);
        }
        return ret;
    }

    // Exploded some little stone on surface
    public void spout()
    {
        // Four small stones each jump once from the rock to a random point within ±1.5
        // horizontally and ±1 vertically over 0.5 s, then fade for 1 s and are destroyed. They are
        // parented to the rock.
        int numberOfStone = 4;

        int z = MyUtils.getSortingOrder(this);
        for (var i=0;i<numberOfStone;i++) {
            GameObject gobj = MyUtils.createSpriteGameObject("dirt_stone_1", null);
            gobj.transform.SetParent(transform);
            gobj.transform.position = transform.position;
            gobj.transform.localScale = new Vector2(0.2f, 0.2f);
            gobj.setSortingOrder(z+1);
            Vector2 endPos = (Vector2)(transform.position);
            endPos.x += MyUtils.randomWithin(-1.5f, 1.5f);
            endPos.y += MyUtils.randomWithin(-1f, 1f);
            float jumpPower = 0.8f;
            int jumpTimes = 1;
            float duration = 0.5f;
            var tweener = gobj.transform.DOJump(endPos, jumpPower, 
                                                jumpTimes, duration).SetEase(Ease.Linear);
            tweener.OnComplete(()=>{
                Fade.OutAndDestroy(gobj, 1f);
            });
        }
    }

    public override void fadeOut() {
        // Fades the body as well as running the base fade-and-destroy of the whole object.
        base.fadeOut();
        Fade.Out(body, 0.5f);
    }
}
