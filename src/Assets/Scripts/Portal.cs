/*
 * A portal trigger. When a player who can currently click-move touches it, the scene pauses and
 * asks for confirmation, and confirming enters the secret world; isShouldPauseTrigger always
 * returns true.
 */
using UnityEngine;

public class Portal : TriggerableObject
{
	protected override void OnTrigger(GameObject trigger)
	{
		MonsterSprite ms = trigger.GetComponent<MonsterSprite>();
		if(ms.isPlayer())
		{
			Player myself = (Player)ms;
			if(myself.isAbleToClickMoving())
			{
				SoundManager.play("popup_dialog");
				adventureScene.pause();
				adventureScene.updatePauseButton(false);
				adventureScene.confirm("S_CONFIRM_ENTER_PORTAL", confirmedOk);
				
				if(adventureScene != null)
				{
					adventureScene.notifyObjectTriggered(this);
				}
			}
		}
	}
	
	void confirmedOk()
	{
		adventureScene.enterSecretWorld();
	}
	
	public override bool isShouldPauseTrigger()
	{
		return true;
	}
}
