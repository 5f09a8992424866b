// Rules of dungeon battles (mainline and cave levels).
public static class DungeonBattleModel
{
	// A monster's level: the level's monster level moved by a step drawn from [minOffset,
	// maxOffset] (the wave's level section) with the combat random, at least 1.
	public static int CalcMonsterLevel(int levelBase, int minOffset, int maxOffset, object classType)
	{
		int span = maxOffset - minOffset + 1;
		int step = (span > 1) ? System.Math.Min((int)(GlobalManager.combatRandom.value * span), span - 1) : 0;
		return System.Math.Max(1, levelBase + minOffset + step);
	}
}
