// Game analytics events. Nothing is recorded or sent here.
public static class AnalyticsManager
{
	/// <summary>
	/// Both hooks are empty, so calling them has no effect.
	/// </summary>
	public static void OnLevelUp(int level, int money, int gem, int monsterCount, int employeeCount)
	{
	}

	public static void OnUnlockTerritory(int index, int playerLevel)
	{
	}
}
