/*
 * Base for pickups. On trigger it plays the pickup sound, lets the subclass act in OnCollect, then
 * destroys itself. When a jump lands, it restores the sorting order and re-arms its trigger.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public abstract class CollectableObject : TriggerableObject {
    public static int SORTING_ORDER_OFFSET = -200;

    public bool bAutoSetTriggerFlag = true;

    #region No static
    protected override void OnTrigger(GameObject trigger)
    {
        SoundManager.playPickUp();

        OnCollect(trigger);
        Destroy(this.gameObject);
     }

    abstract protected void OnCollect (GameObject collector);

    #endregion


    /// <summary>
    /// The offset argument is ignored; the shared −200 is always used.
    /// </summary>
    public override int initSortingOrder(int offset = 0) {
        return base.initSortingOrder(CollectableObject.SORTING_ORDER_OFFSET);
    }

    protected override void afterJump() {

        base.afterJump();

        this.initSortingOrder();
        // Subclasses can clear bAutoSetTriggerFlag to stay inert after landing.
        if (bAutoSetTriggerFlag) {
            this.setTriggerFlag(true);
        }


    }
}
