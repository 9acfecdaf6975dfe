/*
 * Gold coin pickup. Static factories spawn the Gold prefab with a value scaled by monster level,
 * and OnCollect credits that value according to the active scene and trigger type. In an adventure
 * scene, a human collector reports a bribe pickup and anything else adds the coin to GameData
 * money. In the game scene, an employee takes the coin as salary; otherwise it is removed from the
 * lost gold and added to money. After its jump, the coin reports itself to the scene as a dropped
 * bribe or dropped salary.
 */
using UnityEngine;
using System;

public class Gold : CollectableObject
{
	public const int BASE_VALUE = 15;

	public int value;
	public bool bFromPlayer;

	public static Gold getInstanceByLv(int monsterLv, float extraFactor = 1.0f)
	{
		// The division is in floats, so the factor rises linearly from 1 at level 0 to 6 at level
		// 99. Level 33 gives 1 + 33/99*5, about 2.67.
		float factor = 1f + monsterLv / 99f * 5f;

		//base value = 10 - 20
		int minValue = 10;
		int maxValue = 20;
		int baseValue = MyUtils.randomIntWithin (minValue, maxValue);

		// With base 15, level 33 and extraFactor 1, the amount is round(15 * 2.667) = 40.
		int amount = Mathf.RoundToInt (baseValue * factor * extraFactor);

		return getInstance (amount);
	}

	public static Gold getInstance(int val)
	{
		// If the prefab cannot be loaded, this returns null, so callers must check the result.
		GameObject prefab = (GameObject)Resources.Load("Prefabs/Gold", typeof(GameObject));
		if (prefab != null) {
			GameObject newGo = (GameObject)UnityEngine.Object.Instantiate (prefab, Vector3.zero, Quaternion.identity);
			Gold com = newGo.GetComponent<Gold>();
			com.value = val;
			return com;
		} else {
			MyUtils.logWarning ("cannot load prefab");
			return null;
		}
	}

	public static int getAvgValueByLevel(int level)
	{
		float factor = 1f + level / 99f * 5f;

		// This uses the same level factor with a fixed base of 15, so level 0 gives 15 and level
		// 99 gives 90.
		int avgValue = Mathf.RoundToInt(BASE_VALUE * factor);

		return avgValue;
	}

	protected override void OnCollect (GameObject collector)
	{
		if (adventureScene != null) {
			if (triggerType == TriggerableObject.TriggerType.Human) {
				if (adventureScene != null) {
					adventureScene.onHumanPickedBribe ();
				} else {
					MyObject.logWarning ("there is no adventure scene!");
				}
			} else {
				// Player coins go straight to money. Other coins instead count toward picked money
				// and the total of collected coins.
				if (bFromPlayer) {
					GameData.instance.increaseMoney (value);
				} else {
					GameData.instance.increasePickedMoney (value);
					GameData.instance.increaseTotalCollectedGoldCoins (value);
				}

				if (generalScene != null) {
					Vector3 pos = this.transform.position;
					generalScene.showFlyingGainedMoney (value, pos);
					generalScene.showPlayerInfo (true);
				}
			}
		} else if (gameScene != null) {
			if (triggerType == TriggerableObject.TriggerType.Employee) {
				EmployeeSprite em = collector.GetComponent<EmployeeSprite> ();
				if (em != null) {
					em.onPickSalary (value);
				} else {
					MyObject.logWarning ("cannot get empolyee sprite component!");
				}
			} else {
				// The coin leaves the GameData lost-gold total and the scene's tracking before its
				// value is added to money.
				GameData.instance.removeLostGold (value);
				gameScene.removeLostGold (this);

				GameData.instance.increaseMoney (value);

				if (generalScene != null) {
					Vector3 pos = this.transform.position;
					// The popup is raised slightly above the coin's position.
					pos.y += 0.3f;
					generalScene.showFlyingGainedMoney (value, pos);
					generalScene.showPlayerInfo (true);
				}
			}
		}
	}

	protected override void afterJump ()
	{
		base.afterJump ();

		// A drop is reported only when the scene and trigger type match, so bribes go to the
		// adventure scene and salary goes to the game scene.
		if (adventureScene != null && triggerType == TriggerableObject.TriggerType.Human) {
			adventureScene.onBribeDropped (this);
		} else if (gameScene != null && triggerType == TriggerableObject.TriggerType.Employee) {
			gameScene.onSalaryDropped(this);
		}
	}
}
