/*
 * When the player enters this area while able to click-move, the adventure scene is paused and
 * asked to confirm leaving. Confirming shows the result and may unlock the next territory.
 */
using UnityEngine;

public class ExitArea : TriggerableObject {

    protected override void OnTrigger(GameObject trigger) {
        MonsterSprite ms = trigger.GetComponent<MonsterSprite>();
        if (ms.isPlayer()) {
            Player pl = (Player)ms;
            if (pl.isAbleToClickMoving()) {
                SoundManager.play("popup_dialog");

                string msg = "S_CONFIRM_LEAVE_TERRITORY_NOT_CLEARED";
                // The softer prompt appears when the territory is cleared or the player came from
                // a quest.
                if (adventureScene.isAllEnemiesDead() || adventureScene.isFromQuest()) {
                    msg = "S_CONFIRM_LEAVE_TERRITORY";
                }

                adventureScene.pause();
                adventureScene.updatePauseButton(false);
                adventureScene.confirm(msg, confirmedOk);
                adventureScene.notifyObjectTriggered(this);
            }
        }
    }

    private void confirmedOk() {
        adventureScene.processShowResult();
        if (TempData.instance.currLand != null) {
            int idx = TempData.instance.currLand.index;
            // Unlocks only for a positive index after every enemy is dead, and only upward. For
            // index 3, an unlocked index of 3 becomes 4, while 5 stays 5.
            if (idx > 0 && adventureScene.isAllEnemiesDead() && idx + 1 > GameData.instance.unlockedLandIndex) {
                GameData.instance.unlockedLandIndex = idx + 1;
                log("unlock next territory: " + (idx + 1));
            }
            TempData.instance.currLand = null;
        }
    }

    public override bool isShouldPauseTrigger() {
        return true;
    }
}
