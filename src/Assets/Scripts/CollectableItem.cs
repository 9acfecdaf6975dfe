/*
 * A pickup that carries one Item, spawned with the item's atlas sprite. In an adventure scene,
 * collecting records the item in GameData and flies it off. In a game scene, the item is placed on
 * a fitting rack or chest and jumps there. If no place fits, it fades, hops aside and can be
 * collected again after five seconds. bHasCollected blocks repeat collection in between.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CollectableItem : CollectableObject {

    public Item item;
    public GameObject halo;

    private const float DID_TRIGGERED_DURATION = 5.0f;

    /// <summary>
    /// Set on the first collection; only the failed game-scene path clears it again.
    /// </summary>
    private bool bHasCollected;

	public CollectableItem() {

	}


	#region -------------- static functions ------------
    public static CollectableItem getInstance(Item item) {

		GameObject prefab = Resources.Load("Prefabs/CollectableItem", typeof(GameObject)) as GameObject;
		if(prefab != null) {
			GameObject sprObj = (GameObject)GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);

            string spriteFile = item.getSpriteFilename();
            // A null sprite filename leaves the prefab's own sprite in place.
            if (spriteFile != null) {
                Sprite newSpr = MyUtils.getSpriteFromSheet(spriteFile, "items_atlas");
                MyUtils.changeSprite(sprObj, newSpr);
            }

			CollectableItem spr = (CollectableItem)sprObj.GetComponent<CollectableItem>();
            spr.item = item;
			return spr;
		} else {
			MyUtils.logWarning("cannot load prefab");
		}
		return null;
	}


    public override int initSortingOrder(int offset = 0) {
        // Ignores offset and uses the shared collectable offset. The halo takes the item's order
        // and the shadow one below.
        int z = base.initSortingOrder(CollectableObject.SORTING_ORDER_OFFSET);
        MyUtils.setSortingOrder(halo, z);
        Transform shadow = this.transform.Find("Shadow");
        if (shadow != null) {
            MyUtils.setSortingOrder(shadow, z - 1);
        }
        return z;
    }

    override protected void OnTrigger(GameObject trigger) {
        // Replaces the base handler, so there is no immediate destroy or sound; OnCollect decides
        // both.
        OnCollect(trigger);
	}

    override protected void OnCollect(GameObject collector) {

        if (bHasCollected) {
            return;
        }
        bHasCollected = true;

        // With neither scene set, nothing happens and the flag stays set, so the item cannot be
        // collected again.
        if (this.adventureScene != null) {

            // 加進 picked_items
            GameData.instance.addPickedItem(item);
            GameData.instance.increaseTotalCollectedItems();

            Sprite spr = item.getSprite();
            Vector3 orgPos = this.transform.position;
            this.adventureScene.showFlyingSprite(spr, orgPos);

            SoundManager.playPickUp();

            Destroy(this.gameObject);



        } else if (this.gameScene != null) {
            

            bool bShowJumpAnimation = false;

            RackSprite targetRackSpr = null;
            // Racks are only considered with auto hauling on; a chest is always looked up.
            if (gameScene.isAutoHauling()) {
                targetRackSpr = this.gameScene.getASuitableRack(this.item);
            }

            RackSprite targetChestSpr = this.gameScene.getASuitableChest(this.item);

            
            // Items not for sale may only go to a chest; others prefer a rack and fall back to a
            // chest.
            if (this.item.bNotForSale) {
                if (targetChestSpr != null) {
                    bShowJumpAnimation = true;
                }
            } else {
                if (targetRackSpr != null || targetChestSpr != null) {
                    bShowJumpAnimation = true;
                }
            }


            if (bShowJumpAnimation) {

                // 適當的地點還有空位的話, jump to target

                GameData.instance.removeLostItem(this.item);

				gameScene.removeCollectableItem(this);

                Vector2 target = new Vector2();
                if (this.item.bNotForSale) {
                    if (targetChestSpr != null) {
                        targetChestSpr.addItem(this.item);

                        target = targetChestSpr.getPosition();
                    }
                }
                else {
                    if (targetRackSpr != null) {
                        targetRackSpr.addItem(this.item);

                        target = targetRackSpr.getPosition();
                    }
                    else if (targetChestSpr != null) {
                        targetChestSpr.addItem(this.item);

                        target = targetChestSpr.getPosition();
                    }
                }

                // The highest sorting order, so the item flies above everything else.
                MyUtils.setSortingOrder(this, 32767);

                // Ends at 1.2× its display scale, the same size displayAsRealSize gives.
                float factor = item.getDisplayScale() * 1.2f;
                float duration = 0.5f;
                this.transform.DOScale(new Vector2(factor, factor), duration);
                this.transform.DOMove(target, duration).OnComplete( 
                    ()=>{
                    Destroy(this.gameObject);

                    SoundManager.play("something_dropped");

                    if (targetRackSpr != null) {
                        targetRackSpr.updateDisplay();
                    }
                    else if (targetChestSpr != null) {
                        targetChestSpr.updateDisplay();
                    }

                });
            }

            else {
                // growl

                string msg = gameScene.isAutoHauling() ? "S_GROWL_NO_CAPACITY_FOR_ITEM" : "S_GROWL_AUTO_HAULING_DISABLED";
                // With auto hauling on, no place had room; with it off, racks were never tried and
                // no chest fitted.
                gameScene.growl(msg);


                // 只能讓其他東西撞開
                MyUtils.setOpacity(this.gameObject, 0.3f);
                Transform shadow = this.transform.Find("Shadow");
                if (shadow != null) {
                    MyUtils.setOpacity(shadow.gameObject, 0.15f);
                }

                // A random hop of up to 0.3 sideways and up to 0.3 upward moves it off the spot.
                float x = MyUtils.randomWithin(-0.3f, 0.3f);
                float y = MyUtils.random(0.3f);

                this.jump(x, y, 1f);
                SoundManager.playJump();

                // After 5 seconds, opacity returns to full (shadow to 0.5) and the flag clears,
                // allowing another attempt.
                MyUtils.delayProcess(DID_TRIGGERED_DURATION, () => {
                    if (this.gameObject != null) {
                        MyUtils.setOpacity(this.gameObject, 1f);
                        if (shadow != null) {
                            MyUtils.setOpacity(shadow.gameObject, 0.5f);
                        }
                    }
                    this.bHasCollected = false;
                });
            }
        }

    }
    


    public void showHalo() {
        halo.GetComponent<Animator>().enabled = true;
        halo.gameObject.SetActive(true);

    }

    public void hideHalo() {
        halo.GetComponent<Animator>().enabled = false;
        halo.gameObject.SetActive(false);

    }

    public override void setVisible(bool bShowIt) {
        base.setVisible(bShowIt);

        // Shows the halo only for Qlt3 and above, by enum order; hiding the item always hides the
        // halo.
        if (bShowIt && item != null && (int)item.quality >= (int)Item.Quality.Qlt3) {
            this.showHalo();
        }
        if (!bShowIt) {
            this.hideHalo();
        }
    }

    // for crafting panel display
    public void displayAsRealSize() {
        float factor = this.item.getDisplayScale() * 1.2f;
        this.transform.localScale = new Vector2(factor, factor);
    }

    override public float getDetectDistance(MonsterSprite ms) {

        float dis = this.detectDistance;

        // For the player, the detect range is scaled by pick radius; for example, base 1 with rate
        // 1.5 gives 1.5.
        if(ms.dataobj.isPlayer()) {
			Player p = (Player)ms;
			float rate = p.getPickRadius();
			dis *= rate;
        }
        return dis;
    }

}
#endregion
