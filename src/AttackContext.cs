using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One attack as the skill fired it: the attacker's stats at that moment, the skill, the targets or
/// spots, and the area points. Filled field by field (XSkillExecuteState) and passed by value to
/// the attack controllers.
/// </summary>
public struct AttackContext
{
	public string attackerUID;
	public string attackerID;
	public GameObject attacker;
	public int attackerLevel;
	public JsonTree attackerNakedNcp;
	public JsonTree effectEcp;
	public JsonTree effectEcpPercent;
	public JsonTree skillProp;
	public DAMAGE_TYPE damageType;
	public string camp;
	public List<GameObject> targets;
	public List<Vector3> spots;
	public Vector3 areaFront;
	public Vector3 areaCenter;
	public Vector3 areaFar;

	public DamageContext GetDamageContext()
	{
		return DamageObject.GetDamageContext(this);
	}

	public HealContext GetHealContext()
	{
		return HealObject.GetHealContext(this);
	}
}
