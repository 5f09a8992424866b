using UnityEngine;

// Base of the controllers on a combat unit (avatar, behaviour, move, combat, effects).
public class XObjectBehaviour : XSmartBehaviour
{
	public CombatController GetCombatController()
	{
		return gameObject.GetCombatController();
	}
}
