/*
 * Maps objects to grid cells through GridManagerBase and keeps one GridInfo per cell id, created
 * on demand. When Reset clears the map, these GridInfo objects are recycled through a free queue.
 * Movement code reserves target cells with SetWantGo and ClearWantGo, and records where an object
 * stands with SetStandPos and ClearStandPos. It then searches for free cells toward a target,
 * around an object, or in front of or behind it. The static instance is assigned in OnStart, so it
 * is null until then.
 */
using System.Collections.Generic;
using UnityEngine;

public struct FindGridResult
{
	/// <summary>
	/// Returned when FindEmptyGridToGo finds no cell that admits the object.
	/// </summary>
	public static FindGridResult EMPTY = new FindGridResult(FIND_GRID_RESULT.NO_SPACE, -1);

	public FIND_GRID_RESULT	result;
	public int grid_id;

	public FindGridResult(FIND_GRID_RESULT r, int grid_id)
	{
		result = r;
		this.grid_id = grid_id;
	}
}

public class GridManager : GridManagerBase
{
	public static GridManager instance
	{
		get { return _instance; }
	}

	private static GridManager _instance;

	Dictionary<int, GridInfo> m_grids = new Dictionary<int, GridInfo>();
	private Queue<GridInfo> m_freeGrids = new Queue<GridInfo>();

	protected override void OnStart()
	{
		base.OnStart();

		_instance = this;
	}

	public void SetWantGo(GameObject go, int grid_id)
	{
		GridInfo info = GetGridInfo(grid_id, true);
		// Creates the target cell's entry if needed. The reservation also marks the object as
		// leaving its current cell.
		info.SetMovingInMaster(go);
	}

	public void ClearWantGo(GameObject go, int grid_id)
	{
		GridInfo info = GetGridInfo(grid_id);

		if (info != null)
			info.ClearMovingInMaster(go);
	}

	/// <summary>
	/// Searches the column stored in the object's "init_x" property, starting at the row `distance`
	/// rows short of the target and moving back toward the object's own row. Example: object at
	/// z=3, target at z=10, distance 2: l = max(0, 7-2) = 5 and sign = +1, so rows 8, 7, 6, 5, 4, 3
	/// are tried in turn. The first cell that admits the object wins.
	/// </summary>
	public FindGridResult FindEmptyGridToGo(GameObject go, GameObject target, int distance)
	{
		int target_id = GetGridID(target);
		int goal_grid_x, goal_grid_z;
		GetGridXZ(target_id, out goal_grid_x, out goal_grid_z);
		int id = GetGridID(go);
		int moving_x, moving_z;
		GetGridXZ(id, out moving_x, out moving_z);

		int l = Mathf.Max(0, Mathf.Abs(goal_grid_z - moving_z) - distance);
		bool forward = moving_z < goal_grid_z;

		int sign = forward ? 1 : -1;

		int find = -1;

		int init_x = go.GetPropController().GetInt("init_x");

		int ref_gx = GetRefPosGX();

		int min_x = ref_gx - 2;
		// Only the reference column and the two columns on either side of it are eligible.
		int max_x = ref_gx + 2;

		// With only a zero offset, each row checks exactly one column.
		int[] x_offsets = { 
          0, 
        };

		int xx = init_x;
		for (int ll = l; ll >= 0; ll--)
		{
			int zz = moving_z + sign * ll;

			for (int i = 0; i < x_offsets.Length; i++)
			{
				xx = init_x + x_offsets[i];
				if (xx < min_x || xx > max_x)
					continue;

				if (IsGridCanComeIn(go, xx, zz))
				{
					find = ComposeGridID(xx, zz);

					// REACH means the object already stands in the found cell, within 0.1 units of
					// its center on the ground plane (squared distance 0.01). FOUND means it still
					// has to move.
					if (moving_x == xx && moving_z == zz)
					{
						Vector3 grid_pos = GetGridCenterXZ(find);
						if (SqrDistanceXZ(grid_pos, go.transform.position) < 0.01f)
							return new FindGridResult(FIND_GRID_RESULT.REACH, find);
						else
							return new FindGridResult(FIND_GRID_RESULT.FOUND, find);
					}
					else
						return new FindGridResult(FIND_GRID_RESULT.FOUND, find);
				}
			}
		}
		return FindGridResult.EMPTY;
	}

	public bool IsGridCanComeIn(GameObject go, int x, int z)
	{
		int grid_id = ComposeGridID(x, z);

		// Probing creates an entry for every queried cell, and the navigability result is cached
		// in it.
		GridInfo info = GetGridInfo(grid_id, true);

		if (!info.CanComeIn(go))
			return false;

		if (!info.m_navigable.HasValue)
			info.m_navigable = IsGridNavigable(grid_id);

		return info.m_navigable.Value;
	}

	public GridInfo GetGridInfo(int x, int z)
	{
		return GetGridInfo(ComposeGridID(x, z));
	}

	public GridInfo GetGridInfo(int grid_id)
	{
		return GetGridInfo(grid_id, false);
	}

	/// <summary>
	/// Without the create flag a missing cell gives null, and callers treat that as empty.
	/// </summary>
	public GridInfo GetGridInfo(int grid_id, bool createifnotexist)
	{
		if (m_grids.ContainsKey(grid_id))
		{
			return m_grids[grid_id];
		}
		else
		{
			if (createifnotexist)
			{
				GridInfo info = AllocateGrid(grid_id);
				m_grids[grid_id] = info;
				return info;
			}
			else
			{
				return null;
			}
		}
	}

	public int GetGridZDistance(Vector3 pos1, Vector3 pos2)
	{
		int p1x, p1z;
		GetGridXZ(pos1, out p1x, out p1z);
		int p2x, p2z;
		GetGridXZ(pos2, out p2x, out p2z);

		return Mathf.Abs(p1z - p2z);
	}

	public int GetGridDistance(Vector3 pos1, Vector3 pos2)
	{
		int grid_id = GetGridID(pos1);
		int target_grid_id = GetGridID(pos2);
		return GetGridDistance(grid_id, target_grid_id);
	}

	public int GetGridDistance(int g1, int g2)
	{
		// The result is truncated: a diagonal neighbour has squared distance 2 and gives 1.
		return (int)Mathf.Sqrt(GetGridDistanceSquare(g1, g2));
	}

	public int GetGridDistance(int x1, int z1, int x2, int z2)
	{
		return (int)Mathf.Sqrt(GetGridDistanceSquare(x1, z1, x2, z2));
	}

	public int GetGridDistanceSquare(Vector3 pos1, Vector3 pos2)
	{
		int grid_id = GetGridID(pos1);
		int target_grid_id = GetGridID(pos2);
		return GetGridDistanceSquare(grid_id, target_grid_id);
	}

	public int GetGridDistanceSquare(int g1, int g2)
	{
		int x1, z1, x2, z2;

		GetGridXZ(g1, out x1, out z1);
		GetGridXZ(g2, out x2, out z2);

		return (x2 - x1) * (x2 - x1) + (z2 - z1) * (z2 - z1);
	}

	public int GetGridDistanceSquare(int x1, int z1, int x2, int z2)
	{
		return (x2 - x1) * (x2 - x1) + (z2 - z1) * (z2 - z1);
	}
    
	GridInfo AllocateGrid(int grid_id)
	{
		// -1 is the "no cell" value of the "grid_id" property, so it must never get an entry.
		GlobalManager.Assert(grid_id != -1);

		if (m_freeGrids.Count > 0)
		{
			GridInfo info = m_freeGrids.Dequeue();
			info.Reset(grid_id);
			return info;
		}
		else
		{
			GridInfo info = new GridInfo(grid_id);
			return info;
		}
	}

	void FreeGridInfo(GridInfo info)
	{
		// A pooled entry carries id -1 and no occupants until AllocateGrid resets it with a real
		// id.
		info.Reset(-1);
		m_freeGrids.Enqueue(info);
	}

	public void Reset()
	{
		// If no object with this name exists, nothing is reset and the existing grid state stays.
		GameObject sp_go = GameObject.Find("HeroSpawnPoint");
		if (sp_go == null)
			return;

		Reset(sp_go);
	}

	/// <summary>
	/// Every entry returns to the pool before the map is cleared, and then the reference frame is
	/// rebuilt from the given object.
	/// </summary>
	public void Reset(GameObject sp)
	{
		foreach (var kv in m_grids)
		{
			FreeGridInfo(kv.Value);
		}
		m_grids.Clear();
		SetRefObject(sp);
	}

	public Vector3 GetForwardDirection()
	{
		return m_zdir;
	}

	public Vector3 GetRightDirection()
	{
		return m_xdir;
	}

	public Vector3 GetForwardDirection(GameObject go)
	{
		// Objects whose camp differs from the main combat actor's camp face the opposite way along
		// the field.
		if (go.GetPropController().GetString("camp") != GlobalManager.main_combat_actor.GetPropController().GetString("camp"))
			return -m_zdir;
		return m_zdir;
	}

	public Vector3 GetRightDirection(GameObject go)
	{
		if (go.GetPropController().GetString("camp") != GlobalManager.main_combat_actor.GetPropController().GetString("camp"))
			return -m_xdir;
		return m_xdir;
	}

	public Vector3 GetUpDirection()
	{
		return m_ydir;
	}

	public Vector3 GetRefPos()
	{
		return m_transform.position;
	}

	public Transform GetRefTransform()
	{
		return m_transform;
	}

	/// <summary>
	/// Does nothing while the object stays in its recorded cell. Otherwise it leaves the old cell
	/// and joins the new one, which updates its "grid_id".
	/// </summary>
	public void SetStandPos(GameObject go)
	{
		int old_grid_id = go.GetPropController().GetInt("grid_id", -1);
		int grid_id = GetGridID(go);

		if (old_grid_id == grid_id)
			return;

		GridInfo oldInfo = GetGridInfo(old_grid_id);
		if (oldInfo != null)
			oldInfo.ClearStandMaster(go);

		GridInfo curInfo = GetGridInfo(grid_id, true);

		curInfo.SetStandMaster(go);
	}

	public void ClearStandPos(GameObject go)
	{
		int grid_id = go.GetPropController().GetInt("grid_id", -1);

		GridInfo info = GetGridInfo(grid_id);

		if (info != null)
			info.ClearStandMaster(go);
	}

	/// <summary>
	/// Blue marks a reserved cell and green an occupied one, with a red marker at the stander. For
	/// an unoccupied cell, cyan or gray shows a cached navigable or blocked result.
	/// </summary>
	void DrawGridInfo()
	{
		foreach (KeyValuePair<int, GridInfo> kv in m_grids)
		{
			GridInfo info = kv.Value;

			if (info.moving_in_master != null)
			{
				Gizmos.color = Color.blue;
				Vector3 pos = instance.GetGridCenter(kv.Key);
				Gizmos.DrawCube(pos, new Vector3(0.2f, 0.2f, 0.2f));
			}

			if (info.standing_master != null)
			{
				Gizmos.color = Color.green;
				Vector3 pos = instance.GetGridCenter(kv.Key);
				Gizmos.DrawCube(pos, new Vector3(0.2f, 0.2f, 0.2f));

				Gizmos.color = Color.red;

				Gizmos.DrawCube(info.standing_master.GetPosition(), new Vector3(0.1f, 0.25f, 0.1f));
			}
			else
			{
				if (info.m_navigable != null)
				{
					Gizmos.color = info.m_navigable.Value ? Color.cyan : Color.gray;
					Vector3 pos = instance.GetGridCenter(kv.Key);
					Gizmos.DrawCube(pos, new Vector3(0.2f, 0.2f, 0.2f));
				}
			}
		}
	}

	/// <summary>
	/// Indexes come from XUtil.RandomSelect over a rectangle grid_width wide and grid_length long.
	/// Each index splits into a row (index / width) and a column (index % width), and the columns
	/// are centered on the base column. Example: width 3, index 5 gives row +1 (or -1 when not
	/// positive) and column base+1.
	/// </summary>
	public List<Vector3> GetRandomPoints(Vector3 basePos, bool positive, int grid_width, int grid_length, int count)
	{
		List<Vector3> r = new List<Vector3>();

		int grid_x, grid_z;
		this.GetGridXZ(basePos, out grid_x, out grid_z);
		grid_x -= grid_width / 2;

		int[] selected = XUtil.RandomSelect(grid_width * grid_length, count);
		for (int i = 0; i < selected.Length; i++)
		{
			int az = selected[i] / grid_width;
			if (!positive)
				az = -az;
			int cur_z = grid_z + az;
			int cur_x = grid_x + selected[i] % grid_width;
			r.Add(GetGridCenter(cur_x, cur_z));
		}

		return r;
	}

	public void GetGridAreaRange(string attackerCamp, Vector3 pos, int width, int length,
								 out int min_x, out int max_x, out int min_z, out int max_z)
	{
		GlobalManager.Assert(width >= 0);
		GlobalManager.Assert(length >= 0);

		int grid_x, grid_z;
		this.GetGridXZ(pos, out grid_x, out grid_z);

		// Example: width 4 gives (4-1)/2 = 1 cell on one side and 1+1 = 2 on the other, so 4 cells
		// in total. Width 0 gives 0 and -1, so the range is empty.
		int halfleft_w = Mathf.FloorToInt((width - 1) / 2);
		int halfright_w = Mathf.FloorToInt((width - 1) / 2) + (width - 1) % 2;

		int halfleft_l = Mathf.FloorToInt((length - 1) / 2);
		int halfright_l = Mathf.FloorToInt((length - 1) / 2) + (length - 1) % 2;

		int attackFactor = GlobalManager.GetCampAttackDirFactor(attackerCamp);
		// With attack factor 1 the longer half of the range lies toward higher z; otherwise it
		// lies toward lower z.
		if (attackFactor == 1)
		{
			min_z = grid_z - halfleft_l;
			max_z = grid_z + halfright_l;
		}
		else
		{
			min_z = grid_z - halfright_l;
			max_z = grid_z + halfleft_l;
		}

		// The longer half in x lies toward the lower column only when the cell is right of the
		// reference column; otherwise it lies toward the higher column.
		if (grid_x > m_refPosGX)
		{
			min_x = grid_x - halfright_w;
			max_x = grid_x + halfleft_w;
		}
		else
		{
			min_x = grid_x - halfleft_w;
			max_x = grid_x + halfright_w;
		}
	}

	public int FindEmptyGridNearby(GameObject go)
	{
		return FindEmptyGridNearby(go, true);
	}

	public int FindEmptyGridNearby(GameObject go, bool front_to_behind)
	{
		int x, z;
		GetGridXZ(go, out x, out z);

		return FindEmptyGridNearby(go, x, z, front_to_behind);
	}

	/// <summary>
	/// Tries the eight neighbours clockwise, starting with the one one row along z (its z offsets
	/// multiplied by sign). The first cell with no entry, or with no stander that is staying, is
	/// returned. If all eight are taken, it falls back to (init_x, init_z + 1) without sign
	/// applied.
	/// </summary>
	public int FindEmptyGridNearby(GameObject go, int init_x, int init_z, bool front_to_behind)
	{
		// found nearby grid
		int[] offsets = {
                         0, 1,
                      1, 1,
                      1, 0,
                      1, -1,
                      0, -1,
                      -1, -1,
                      -1, 0,
                      -1, 1,
                    };

		// Example: a positive attack direction with front_to_behind true gives false XOR, so sign
		// is +1 and the first probe is z+1. With front_to_behind false, the first probe is z-1.
		int sign = (GlobalManager.IsPositiveAttackDirection(go) ^ front_to_behind) ? -1 : 1;

		for (int i = 0; i < offsets.Length; i += 2)
		{
			int new_x = init_x + offsets[i];
			int new_z = init_z + offsets[i + 1] * sign;

			GridInfo info = GetGridInfo(new_x, new_z);

			if (info == null)
				return ComposeGridID(new_x, new_z);

			if (!info.HaveStandMaster(false))
				return ComposeGridID(new_x, new_z);
		}

		return ComposeGridID(init_x + offsets[0], init_z + offsets[1]);
	}

	/// <summary>
	/// Walks from d rows ahead back toward the object in the same column and returns the farthest
	/// navigable cell. The object's own row is never checked, so -1 comes back when none of rows
	/// 1..d is navigable or when d is 0 or less.
	/// </summary>
	public int GetFrontGrid(GameObject hero, int d)
	{
		int x, z;
		GetGridXZ(hero, out x, out z);

		int cur_x = x;
		int cur_z = z;

		int sign = (GlobalManager.IsPositiveAttackDirection(hero)) ? 1 : -1;
		int i;
		for (i = d; i > 0; i--)
		{
			cur_z = z + i * sign;
			if (IsGridNavigable(cur_x, cur_z)) break;
		}
		if (i == 0)
		{
			return -1;
		}

		return ComposeGridID(cur_x, cur_z);
	}

	public int GetRearGrid(GameObject go, int d)
	{
		int x, z;
		GetGridXZ(go, out x, out z);

		int cur_x = x;
		int cur_z = z;

		// Same search as GetFrontGrid with the direction reversed.
		int sign = (GlobalManager.IsPositiveAttackDirection(go)) ? -1 : 1;
		int i;
		for (i = d; i > 0; i--)
		{
			cur_z = z + i * sign;
			if (IsGridNavigable(cur_x, cur_z)) break;
		}
		if (i == 0)
		{
			return -1;
		}

		return ComposeGridID(cur_x, cur_z);
	}

	/// <summary>
	/// Height is ignored, so points at different y on the same spot give 0.
	/// </summary>
	public static float SqrDistanceXZ(Vector3 p1, Vector3 p2)
	{
		return (p1.x - p2.x) * (p1.x - p2.x) + (p1.z - p2.z) * (p1.z - p2.z);
	}

	public static float DistanceXZ(Vector3 p1, Vector3 p2)
	{
		return Mathf.Sqrt((p1.x - p2.x) * (p1.x - p2.x) + (p1.z - p2.z) * (p1.z - p2.z));
	}

	void OnDrawGizmos()
	{
		// Drawing happens only when the global "show_grid" property is true.
		if (GlobalManager.instance.globalProperties != null &&
							GlobalManager.instance.globalProperties.GetBool("show_grid"))
		{
			DrawGrid();
			DrawGridInfo();
		}
	}
}
