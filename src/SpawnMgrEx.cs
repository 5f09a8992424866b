using UnityEngine;

public static class SpawnMgrEx
{
	// The wave_index-th wave (from 0) of a spawn config; the same as GetSpawnList.
	public static WaveConfig GetSpawnInfo(this SpawnMgr mgr, string spawn_id, int wave_index)
	{
		return mgr.GetSpawnList(spawn_id, wave_index);
	}

	// The spawn point object of that name (or path) in the loaded level.
	public static GameObject SpawnProp(this SpawnMgr mgr, string name)
	{
		return GameObject.Find(name);
	}
}
