/*
 * Tracks who occupies one grid cell: a list of objects standing on it, each flagged as leaving or
 * not, and at most one object reserved as moving in. GridManager creates and recycles these by
 * cell id. SetMovingInMaster marks the mover as leaving in the cell stored in its "grid_id"
 * property, which frees that cell for others. CanComeIn lets an object in only when no other mover
 * holds the reservation and every other stander is leaving. The m_navigable flag is a cache that
 * GridManager fills.
 */
using UnityEngine;
using System.Collections.Generic;


struct GridMasterInfo
{
	public GameObject go;
	public bool isLeaving;

	public GridMasterInfo(GameObject go)
	{
		this.go = go;
		this.isLeaving = false;
	}

	public void Reset()
	{
		this.go = null;
		this.isLeaving = false;
	}
}

public class GridInfo
{
	List<GridMasterInfo>	m_standingList = new List<GridMasterInfo>();
	GameObject      m_moving_in_master;
	public bool     is_leaving;
	/// <summary>
	/// Null means navigability has not been computed yet; GridManager.IsGridCanComeIn fills it on
	/// first query and Reset clears it.
	/// </summary>
	public bool?    m_navigable;
	int             m_gridID;
    
	public GridInfo(int grid_id)
	{
		Reset(grid_id);
	}
  
	public void Reset(int grid_id)
	{
		m_moving_in_master = null;
		m_standingList.Clear();
		m_navigable = null;
		m_gridID = grid_id;
	}

	/// <summary>
	/// The first list entry, so the earliest-added stander that is still recorded.
	/// </summary>
	public GameObject standing_master
	{
		get
		{
			if (m_standingList.Count > 0)
				return m_standingList[0].go;
			else
				return null;
		}
	}

	public GameObject moving_in_master { get { return m_moving_in_master; } }

	public bool HaveStandMaster(bool includingLeaving)
	{
		for (int i = 0; i < m_standingList.Count; i++)
		{
			GridMasterInfo temp_info = m_standingList[i];
			GameObject go = temp_info.go;

			// Entries whose object is null or destroyed are skipped, because a destroyed Unity
			// object tests false.
			if (go)
			{
				if (!m_standingList[i].isLeaving || includingLeaving)
					return true;
			}
		}
		return false;
	}

	public bool HaveStandMaster(GameObject go)
	{
		for (int i = 0; i < m_standingList.Count; i++)
		{
			if (m_standingList[i].go == go)
				return true;
		}
		return false;
	}

	public void SetStandMaster(GameObject go)
	{
		for (int i = 0; i < m_standingList.Count; i++)
		{
			// GridMasterInfo is a struct, so the list hands back a copy; the change only sticks
			// because the copy is written back into the list.
			GridMasterInfo temp_list = m_standingList[i];
			if (temp_list.go == go)
			{
				temp_list.isLeaving = false;
				m_standingList[i] = temp_list;
				return;
			}
		}

		// Only a newly added stander gets its "grid_id" property written. One that is already
		// listed just has its leaving flag cleared.
		m_standingList.Add(new GridMasterInfo(go));

		go.GetPropController().SetInt("grid_id", m_gridID);
	}

	public void SetMovingInMaster(GameObject go)
	{
		// Only one mover may hold the reservation, though re-reserving by the same object is
		// allowed.
		GlobalManager.Assert(m_moving_in_master == null || m_moving_in_master == go);
		m_moving_in_master = go;

		int old_grid_id = go.GetPropController().GetInt("grid_id", -1);

		// The old cell is looked up without creating it, so an object with no recorded cell (-1)
		// skips the leaving step.
		GridInfo oldInfo = GridManager.instance.GetGridInfo(old_grid_id);
		if (oldInfo != null)
		{
			oldInfo.SetStandingMasterLeaving(go);
		}
	}

	public void SetStandingMasterLeaving(GameObject go)
	{
		for (int i = 0; i < m_standingList.Count; i++)
		{
			GridMasterInfo temp_list = m_standingList[i];
			if (temp_list.go == go)
			{
				temp_list.isLeaving = true;
				m_standingList[i] = temp_list;
				return;
			}
		}

		// Reached only when the object is not listed in this cell.
		GlobalManager.Assert(false);
	}

	public void ClearMovingInMaster(GameObject go)
	{
		if (m_moving_in_master == go)
			m_moving_in_master = null;
	}

	public void ClearStandMaster(GameObject go)
	{
		for (int i = 0; i < m_standingList.Count; i++)
		{
			if (m_standingList[i].go == go)
			{
				m_standingList.RemoveAt(i);
				break;
			}
		}

		// The property goes back to -1 even when the object was not found in the list.
		go.GetPropController().SetInt("grid_id", -1);
	}

	/// <summary>
	/// Example: if A is reserved as the mover, B is refused. If only C stands here and C is
	/// leaving, B is admitted. The object itself never blocks its own entry.
	/// </summary>
	public bool CanComeIn(GameObject go)
	{
		if (m_moving_in_master != null && m_moving_in_master != go)
			return false;

		for (int i = 0; i < m_standingList.Count; i++)
		{
			GridMasterInfo temp_info = m_standingList[i];
			if (temp_info.go != go && !temp_info.isLeaving)
				return false;
		}

		return true;
	}
}
