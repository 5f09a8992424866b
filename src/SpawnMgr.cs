/*
 * Turns "spawn" config entries into lists of WaveConfig per wave, cached by spawn id in a single
 * shared instance. Every instance lookup first calls __CheckInit, which reads wave_1, wave_2 and
 * so on until a wave's "_dist" is 0. Each wave's head grid is placed dist rows ahead of the grid
 * manager's reference position. Spawn ids with no config are not cached, so they are looked up
 * again on each call. The static helpers read the config directly and bypass the cache.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WaveConfig
{
	/// <summary>
	/// Stays -1 until __CheckInit sets it; hero_ids holds id and count pairs from
	/// "wave_&lt;n&gt;_heros".
	/// </summary>
	public int head_grid = -1;
	public List<ID_Count> hero_ids = new List<ID_Count>();
	public JsonTree monster_factor = null;
	// Heroes joining the wave (no spawn field lists any) and the wave's monster level offsets
	// [min, max] ("wave_<n>_level").
	public List<ID_Count> needHeros = new List<ID_Count>();
	public List<int> level = new List<int>();
}

public class SpawnMgr
{
    /// <summary>
    /// Entries are built once per spawn id and never rebuilt, so head grids reflect the grid
    /// reference position at first use.
    /// </summary>
    private Dictionary<string, List<WaveConfig>> m_spawns = new Dictionary<string, List<WaveConfig>>();

    private static SpawnMgr _instance = new SpawnMgr();

    public static SpawnMgr instance
    {
        get
        {
            return _instance;
        }
    }

    public int GetWaveCount(string spawn_id)
    {
        __CheckInit(spawn_id);
        List<WaveConfig> wave_list;
        if (m_spawns.TryGetValue(spawn_id, out wave_list))
        {
            return wave_list.Count;
        }
        return 0;
    }

    private void __CheckInit(string spawn_id)
    {
        List<WaveConfig> wave_list;
        if (m_spawns.TryGetValue(spawn_id, out wave_list))
        {
            return;
        }

        wave_list = new List<WaveConfig>();
        // The list is stored before the config lookup and removed again if the config is missing.
        m_spawns[spawn_id] = wave_list;

        int wave_index = 0;
        JsonTree spawn_config = ConfigManager.GetConfig("spawn", spawn_id);
        if (spawn_config == null)
        {
            m_spawns.Remove(spawn_id);
            return;
        }
        while(true)
        {
            WaveConfig wc = new WaveConfig();
            // Waves are numbered from 1 in config; a dist of 0 ends the list.
            int dist = spawn_config.GetInt("wave_" + (wave_index + 1) + "_dist");
            if (dist == 0)
            {
                break;
            }

            List<string> heros = spawn_config.GetStringList("wave_" + (wave_index + 1) + "_heros");

            int gx = GridManager.instance.GetRefPosGX();
            // Example: reference cell (gx 5, gz 2) with dist 10 gives a head grid at (5, 12).
            int lz = GridManager.instance.GetRefPosGZ() + dist;
            wc.head_grid = GridManager.instance.ComposeGridID(gx, lz);

            // The bound Count - 1 drops a trailing unpaired entry; for example, ["m1", "3", "m2"]
            // yields only m1 x 3.
            for (int i = 0; i < heros.Count - 1; i += 2)
            {
                wc.hero_ids.Add(new ID_Count(heros[i], int.Parse(heros[i + 1])));
            }

            wc.monster_factor = spawn_config.GetSubJsonTree("wave_" + (wave_index + 1) + "_monster_factor");
            wc.level = spawn_config.GetIntList("wave_" + (wave_index + 1) + "_level");
            wave_list.Add(wc);
            wave_index++;
        }
    }

    public WaveConfig GetSpawnList(string spawn_id, int wave_index)
    {
        __CheckInit(spawn_id);
        List<WaveConfig> wave_list;
        if (m_spawns.TryGetValue(spawn_id, out wave_list))
        {
            // wave_index is 0-based and not range-checked.
            return wave_list[wave_index];
        }
        return null;
    }

    /// <summary>
    /// Sums hero counts across all waves; for example, waves of m1 x 2 and m2 x 3 give 5.
    /// </summary>
    public int GetHeroCount(string spawn_id)
    {
        int result = 0;
        __CheckInit(spawn_id);
        List<WaveConfig> wave_list;
        if (m_spawns.TryGetValue(spawn_id, out wave_list))
        {
            foreach (WaveConfig wc in wave_list)
            {
                foreach (ID_Count ic in wc.hero_ids)
                {
                    result += ic.count;
                }
            }
        }
        return result;
    }

	public int GetWaveDistHeadGridZ(string spawn_id, int wave_index)
	{
		__CheckInit(spawn_id);
		List<WaveConfig> wave_list;
		if (m_spawns.TryGetValue(spawn_id, out wave_list))
		{
			// Returns only the z row of the wave's head grid, or -1 when the spawn has no config.
			int _, gz;
			GridManager.instance.GetGridXZ(wave_list[wave_index].head_grid, out _, out gz);
			return gz;
		}
		return -1;
	}

	// check it's player config or rule config
	public static bool IsSpawnNotConfigOrNull(string spawnID)
	{
		JsonTree spawnConfig = ConfigManager.GetConfig("spawn", spawnID);
		// True when the config is missing or its first wave lists no heroes.
		return spawnConfig == null || spawnConfig.GetStringList("wave_1_heros").Count == 0;
	}

	public static Dictionary<string, int> GetSpawnMonsterIDCountList(string spawnID)
	{
		Dictionary<string, int> monsterCountList = new Dictionary<string, int>();

		JsonTree spawnConfig = ConfigManager.GetConfig("spawn", spawnID);
		if (spawnConfig != null)
		{
			// Reads at most waves 1 to 9, stopping at the first empty hero list instead of a zero
			// dist. Counts are summed per ID, so wave 1 ["m1", "2"] and wave 2 ["m1", "3"] give
			// m1: 5.
			for (int i = 1; i < 10; i++)
			{
				List<string> monsterIDCountList = spawnConfig.GetStringList("wave_" + i + "_heros");
				if (monsterIDCountList.Count <= 0)
				{
					break; // done!
				}

				for (int j = 0; j < monsterIDCountList.Count; j += 2)
				{
					string monsterID = monsterIDCountList[j];
					int count = Convert.ToInt32(monsterIDCountList[j + 1]);

					if (monsterCountList.ContainsKey(monsterID))
					{
						monsterCountList[monsterID] += count;
					}
					else
					{
						monsterCountList.Add(monsterID, count);
					}
				}
			}
		}

		return monsterCountList;
	}
}
