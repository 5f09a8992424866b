/*
 * Fetches the CombatController component of a given game object.
 */
using UnityEngine;

public static class GameObjectComponentManager
{
	public static CombatController GetCombatController(GameObject go)
	{
		// Gives null when the object has no CombatController.
		return go.GetComponent<CombatController>();
	}
}
