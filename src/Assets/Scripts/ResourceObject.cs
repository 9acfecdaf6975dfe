/*
 * Base for gatherable scenery, such as trees and rocks, that holds a count of material. Tapping it
 * sends the player to it. Each gathering call either credits material straight to the game data
 * (huge objects) or spawns material pickups, then takes one from amount. When amount reaches zero,
 * the object loses its collider, switches to its empty sprite, leaves the scene, adds to the tree
 * or rock total, and fades out half a second later.
 */
using UnityEngine;
using DG.Tweening;

public abstract class ResourceObject : MyObject
{
    public enum Type {
        Unknown = 0,
        Tree,
        Rock,
    }

    public float gatherOffsetPosX = 0;
    public float gatherOffsetPosY = 0;

    public const int AMOUNT_DEFAULT = 7;

    public Type type;
    
    public ItemMaterial.Type matType;

    public int amount;

	public bool bHuge = false;

    public abstract void changeToEmptySprite();

    protected AdventureScene scene;

    public static ResourceObject getInstance(string prefabName, AdventureScene aScene = null)
    {
        // The instance is named after its prefab. scene stays null when aScene is omitted, and
        // tapping the object then does nothing.
        GameObject prefab = Resources.Load("Prefabs/" + prefabName, typeof(GameObject)) as GameObject;
        if (prefab != null) {
            GameObject newObj = Instantiate(prefab);
            newObj.name = prefabName;
            ResourceObject sp = newObj.GetComponent<ResourceObject>();
			sp.scene = aScene;
			return sp;
        }
        return null;
    }

    protected override void OnMouseUpAsButton()
    {
        base.OnMouseUpAsButton();

        if (scene != null) {
            scene.makePlayerGoToTarget(gameObject);
        }
    }

    public void decideAmount() {
        // An ordinary object draws a random amount from MyUtils.randomIntWithin(5, 9), that is 7 ±
        // 2. A huge object keeps the amount set earlier.
        if (!bHuge) {
            int margin = 2;
            int min = AMOUNT_DEFAULT - margin;
            int max = AMOUNT_DEFAULT + margin;
            if (min < 1) {
                min = 1;
            }
            amount = MyUtils.randomIntWithin(min, max);
        }
        else {
            log ("the amount of huge resource object is set already.");
        }
    }

    public Vector2 getGatherPos(bool bFromLeft) {
        // Starts at the bottom middle of the collider, raises it by gatherOffsetPosY, and pushes
        // it gatherOffsetPosX outward on the side the gatherer comes from.
        Vector2 ret = MyUtils.getColliderPosition(this);
        Vector2 size = MyUtils.getColliderSize(this);
        ret.y -= size.y / 2;
        ret.y += gatherOffsetPosY;
        ret.x += (bFromLeft ? -gatherOffsetPosX : gatherOffsetPosX);
        return ret;
    }

    public void initSortingOrder() {
        // Trees are placed 20 orders back and every other type 5.
        int offset = (type == Type.Tree) ? -20 : -5;
        base.initSortingOrder(offset);
    }

    // 返回false表示已经没有剩下素材可以挖了。
    public bool generateMaterial(int number, float power = 1.0f) {
        // amount drops by exactly one per call whatever number is. Huge objects add number to the
        // picked total at once. Others spawn number pickups 0.7 above the bottom; these cannot
        // trigger yet and jump out with the given power.
        if (bHuge) {
			GameData.instance.increasePickedMaterial(matType, number);
            // show something.
            Vector2 pos = getCenterBottomPos();
            scene.showFlyingMaterial(matType, pos, 0.5f);
        }
        else {
            Vector2 pos = getCenterBottomPos();
            pos.y += 0.7f;
            for (int i=0;i<number;i++) {
                ItemMaterial m = scene.createMaterial(matType, pos);
                m.setTriggerFlag(false);
                m.initSortingOrder(300);
				m.jumpRandomly(power);
                if (isValid) {
                    SoundManager.play("material_dropped", pos, 0f, -1f, false, 0.5f);
                }
            }
        }
        decreaseAmount();
        return (amount > 0);
    }

    public void decreaseAmount()
    {
        if (amount > 0) {
            amount --;
        }
        // The depletion steps run once amount is zero. The object leaves the scene at once but is
        // destroyed only after the 0.5 s delay plus the 0.5 s fade.
        if (amount == 0) {
            // 消除碰撞体
            removeCollider();
            changeToEmptySprite();
            // 场景中灭掉这个资源对象
            scene.removeResoruceObj(this);
            
			// count, achivement
			if (type == Type.Tree) {
				GameData.instance.increaseTotalCuttedTrees();
			}
			else if (type == Type.Rock) {
				GameData.instance.increaseTotalDugRocks();
			}

            // 延时淡出
            delayProcess(0.5f, () => {
                fadeOut();
            });
        }
    }

    virtual public void fadeOut() {
        Fade.OutAndDestroy(gameObject, 0.5f);
    }
}
