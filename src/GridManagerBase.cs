/*
 * Defines a grid of 1.6 by 1.2 world-unit cells in the plane spanned by a reference object's right
 * and forward axes, with the world origin as the corner of cell (0,0). SetRefObject must run
 * first, because it sets those axes, snaps the reference object to a cell center and computes the
 * navigable bounds. Cell coordinates pack into one int id: x in the low 16 bits and z in the high
 * 16 bits, with negative values wrapped.
 */
using UnityEngine;

public class GridManagerBase : XSmartBehaviour
{
	public int fieldWidth { get { return m_fieldWidth; } }
	public int fieldLength { get { return m_fieldLength; } }

	[SerializeField]
	protected int m_fieldWidth = 5;
	[SerializeField]
	protected int m_fieldLength = 90;

	public const float GRID_SIZE_X = 1.6f;
	public const float GRID_SIZE_Z = 1.2f;

	protected Vector3 m_xdir;
	protected Vector3 m_zdir;
	protected Vector3 m_ydir;
	protected Transform m_transform;

	protected int m_refPosGX;
	protected int m_refPosGZ;

	protected int m_minX, m_minZ;
	protected int m_maxX, m_maxZ;

	protected readonly Vector3 m_origin = new Vector3(0f, 0f, 0f);

	public void SetRefObject(GameObject sp)
	{
		m_transform = sp.transform;

		// Zeroing pitch and roll keeps forward and right horizontal while keeping the yaw.
		Vector3 euler = m_transform.eulerAngles;
		euler.x = 0;
		euler.z = 0;
		m_transform.eulerAngles = euler;

		m_zdir = sp.transform.forward;
		m_xdir = sp.transform.right;
		m_ydir = sp.transform.up;

		// This moves the reference object itself onto the center of its cell.
		m_transform.position = GetGridCenter(m_transform.position);
		GetGridXZ(m_transform.position, out m_refPosGX, out m_refPosGZ);

		// A GridSetting on the reference object overrides the serialized field size.
		GridSetting setting = sp.GetComponent<GridSetting>();
		if (setting != null)
		{
			m_fieldLength = setting.fieldLength;
			m_fieldWidth = setting.fieldWidth;
		}

		// The field spans fieldWidth columns centered on the reference column and fieldLength rows
		// forward from it; both max bounds are inclusive, so exactly fieldWidth columns count as
		// navigable.
		m_minX = m_refPosGX - m_fieldWidth / 2;
		// Example: width 5 and reference column 10 give columns 8 to 12; rows start at the
		// reference row.
		m_minZ = m_refPosGZ;
		m_maxX = m_minX + m_fieldWidth - 1;
		m_maxZ = m_minZ + m_fieldLength - 1;
	}

	public int GetGridID(GameObject go)
	{
		Vector3 pos = go.GetPosition();

		return GetGridID(pos);
	}

	public int GetGridID(Vector3 pos)
	{
		Vector3 origin = m_origin;

		Vector3 world_xz = pos - origin;

		// Flooring makes negative offsets round down: a forward offset of -0.5 gives -0.5/1.2,
		// which floors to row -1 rather than 0.
		int z = Mathf.FloorToInt(Vector3.Dot(m_zdir, world_xz) / GRID_SIZE_Z);
		int x = Mathf.FloorToInt(Vector3.Dot(m_xdir, world_xz) / GRID_SIZE_X);

		return ComposeGridID(x, z);
	}

	public void GetGridXZ(Vector3 pos, out int x, out int z)
	{
		Vector3 origin = m_origin;

		Vector3 world_xz = pos - origin;

		z = Mathf.FloorToInt(Vector3.Dot(m_zdir, world_xz) / GRID_SIZE_Z);
		x = Mathf.FloorToInt(Vector3.Dot(m_xdir, world_xz) / GRID_SIZE_X);
	}

	public void GetGridXZ(GameObject go, out int x, out int z)
	{
		GetGridXZ(go.GetPosition(), out x, out z);
	}

	public void GetGridXZ(int grid_id, out int x, out int z)
	{
		// Values above 32767 stand for negatives. Example: x = -1 was stored as 65534, and 65534 -
		// 65535 = -1.
		x = grid_id & 0xFFFF;
		z = (int)(((uint)grid_id) >> 16);

		x = x <= 32767 ? x : x - 65535;
		z = z <= 32767 ? z : z - 65535;
	}

	public int ComposeGridID(int x, int z)
	{
		// Coordinates from -32767 to 32767 round-trip. Example: (-1, 2) becomes 65534 + (2 << 16)
		// = 196606.
		int gx = x >= 0 ? x : x + 65535;
		int gz = z >= 0 ? z : z + 65535;
		return gx + (gz << 16);
	}

	public Vector3 GetGridCenter(int x, int z)
	{
		Vector3 origin = m_origin;

		origin += m_xdir * (x * GRID_SIZE_X + GRID_SIZE_X * 0.5f);
		origin += m_zdir * (z * GRID_SIZE_Z + GRID_SIZE_Z * 0.5f);

		// Height comes from the terrain lookup; GetGridCenterXZ sets y to 0 instead.
		origin.y = GlobalManager.GetHeight(origin.x, origin.z);

		return origin;
	}

	public Vector3 GetGridCenter(int grid_id)
	{
		int x, z;

		GetGridXZ(grid_id, out x, out z);

		Vector3 origin = m_origin;

		origin += m_xdir * (x * GRID_SIZE_X + GRID_SIZE_X * 0.5f);
		origin += m_zdir * (z * GRID_SIZE_Z + GRID_SIZE_Z * 0.5f);

		origin.y = GlobalManager.GetHeight(origin.x, origin.z);
		return origin;
	}

	public Vector3 GetGridCenterXZ(int grid_id)
	{
		int x, z;

		GetGridXZ(grid_id, out x, out z);

		Vector3 origin = m_origin;

		origin += m_xdir * (x * GRID_SIZE_X + GRID_SIZE_X * 0.5f);
		origin += m_zdir * (z * GRID_SIZE_Z + GRID_SIZE_Z * 0.5f);

		// The flat center can be compared with positions through SqrDistanceXZ.
		origin.y = 0;
		return origin;
	}

	public Vector3 GetGridCenter(Vector3 pos)
	{
		return GetGridCenter(GetGridID(pos));
	}

	public Vector3 GetGridLeftBottom(int grid_id)
	{
		int x, z;

		GetGridXZ(grid_id, out x, out z);

		Vector3 origin = m_origin;

		origin += m_xdir * (x * GRID_SIZE_X);
		origin += m_zdir * (z * GRID_SIZE_Z);

		origin.y = GlobalManager.GetHeight(origin.x, origin.z);

		return origin;
	}

	public int GetRefPosGX()
	{
		return m_refPosGX;
	}

	public int GetRefPosGZ()
	{
		return m_refPosGZ;
	}

	/// <summary>
	/// All four bounds are inclusive.
	/// </summary>
	public bool IsGridNavigable(int x, int z)
	{
		if (x < m_minX ||
		x > m_maxX ||
		z < m_minZ ||
		z > m_maxZ)
			return false;

		return true;
	}

	public bool IsGridNavigable(int grid_id)
	{
		int x, z;

		GetGridXZ(grid_id, out x, out z);

		return IsGridNavigable(x, z);
	}

	/// <summary>
	/// Clamps the cell coordinates into the field and returns the clamped cell's center, so even a
	/// position already inside the field is snapped to a center.
	/// </summary>
	public Vector3 ClipPositionInGrid(Vector3 pos)
	{
		int gx, gz;
		GetGridXZ(pos, out gx, out gz);

		if (gx < m_minX)
			gx = m_minX;

		if (gx > m_maxX)
			gx = m_maxX;

		if (gz < m_minZ)
			gz = m_minZ;

		if (gz > m_maxZ)
			gz = m_maxZ;

		pos = GetGridCenter(gx, gz);

		return pos;
	}

	protected void DrawGrid()
	{
		if (m_transform == null)
			return;

		int refPosGX;

		// Despite its name, this variable holds the reference cell's full id, not its column.
		refPosGX = GetGridID(m_transform.position);

		Vector3 origin = GetGridLeftBottom(ComposeGridID(m_minX, m_minZ));

		origin.y += 0.5f;

		Gizmos.color = Color.red;
		Vector3 ref_pos = GetGridCenter(refPosGX);

		Gizmos.DrawCube(ref_pos, new Vector3(0.2f, 0.2f, 0.2f));

		Gizmos.color = Color.green;

		Vector3 cur = origin;

		int width = m_maxX - m_minX + 1;
		int length = m_maxZ - m_minZ + 1;
		// length + 1 lines are drawn so that the far edge of the last row is closed; the column
		// loop below does the same.
		for (int i = 0; i <= length; i++)
		{
			Vector3 end = cur + m_xdir * width * GRID_SIZE_X;
			Gizmos.DrawLine(cur, end);
			cur += m_zdir * GRID_SIZE_Z;
		}

		cur = origin;

		for (int i = 0; i <= width; i++)
		{
			Vector3 end = cur + m_zdir * length * GRID_SIZE_Z;
			Gizmos.DrawLine(cur, end);
			cur += m_xdir * GRID_SIZE_X;
		}
	}
}


/// <summary>
/// Carries only the inherited serialized width and length, which SetRefObject reads when this
/// component is on the reference object.
/// </summary>
[ExecuteInEditMode]
public class GridSetting : GridManagerBase
{
}
