using UnityEngine;

/// <summary>
/// Marks a spawn point of a level with the battle grid cell it stands on (set in the level).
/// </summary>
public class Grid : MonoBehaviour
{
	public int gridID;
}
