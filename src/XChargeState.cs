/*
 * Charges the object toward the closest enemy near its reference target, then deals an area hit
 * when the charge ends. Start reads the charge config and allocates a pooled FindParam.
 * OnFrameUpdate moves the object each frame while in START. OnChargeOver damages and applies
 * effects to every enemy found in line, then hands control back through ResumeLastState. End frees
 * the FindParam, so Start and End must stay paired.
 */
using UnityEngine;
using System.Collections.Generic;

public class XChargeState: XBehaviorState {
	private float m_time;
	private float m_startTime;
	private Vector3 m_startPos;

	private enum STATE {START, END}
	/// <summary>
	/// Stays END until Start runs, so OnFrameUpdate does nothing before a charge begins or after it
	/// ends.
	/// </summary>
	private STATE m_state = STATE.END;
	private List<int> m_bvrDist;
	private JsonTree m_skillProp;
	private GameObject m_target;
	private DAMAGE_TYPE m_damageType;
	private float m_depth;
    private List<int> m_radius;
    private List<string> m_attachEffects;
	private string m_attackerCamp;
	private FindParam m_findParam;
	private float m_speed;

	public XChargeState(string name, BehaviorController ctrl) : base(name, ctrl) {}

	public override void Start (JsonTree cfg) {
		base.Start (cfg);
		m_skillProp = cfg.GetSubJsonTree("skill_prop");
		m_time = cfg.GetFloat("keep_time");
		m_radius = cfg.GetIntList("radius");
		m_depth = cfg.GetFloat("depth", 1f);
		m_damageType = cfg.GetEnum<DAMAGE_TYPE>("damage_type");
		m_attachEffects = cfg.GetStringList("attach_effect_id");
		// bvr_skill_distance needs at least two entries. Index 1 is the farthest allowed distance,
		// both for the target search and for the grid Z check.
		m_bvrDist = m_skillProp.GetIntList("bvr_skill_distance");
		m_startPos = gameObject.transform.position;
		m_startTime = GetTime();
		m_attackerCamp = gameObject.GetCombatController().camp;
		m_state = STATE.START;
		m_speed = cfg.GetFloat("speed");
		m_findParam = FindParam.Allocate();
	}

	public override void OnFrameUpdate() {
		if (m_state != STATE.START) {
			return;
		}

		m_target = FindChargeTarget();
		if (m_target == null) {
			OnChargeOver();
			return;
		}

		// Aims at the target's front grid position for argument 2; when that position is null, the
		// charge ends.
		Vector3? reachPos = m_target.GetFrontGridPosition(2);

		if (!reachPos.HasValue) {
			OnChargeOver();
			return;
		}

		int r = GridManager.instance.GetGridZDistance(gameObject.transform.position, reachPos.Value);
		if (r > m_bvrDist[1]) {
			OnChargeOver();
			return;
		}

		// MoveTowards never overshoots. With speed 10 and deltaTime 0.02, the object moves at most
		// 0.2 units this frame, or only as far as reachPos if it is closer.
		float dist = m_speed * Time.deltaTime;
		Vector3 curPos = Vector3.MoveTowards(gameObject.transform.position, reachPos.Value, dist);
		gameObject.transform.position = curPos;
		gameObject.transform.LookAt(m_target.transform.position);
		float sqrMag = Vector3.SqrMagnitude(curPos - reachPos.Value);
		// A squared distance under 0.001, which is within about 0.032 units, counts as arrival.
		if (sqrMag < 0.001f) {				
			OnChargeOver();
		}
	}

	UnityEngine.GameObject FindChargeTarget() {
		if (m_behaviorCtrl.refTarget == null) {
			return null;
		}
		Vector3 pos = gameObject.GetPosition();
		// The same pooled FindParam is reused every frame, so it is reset before being refilled.
		m_findParam.Reset();
		m_findParam.refPos = m_behaviorCtrl.refTarget.GetPosition();
		m_findParam.attackerPos = pos;
		m_findParam.num = 1;
		m_findParam.self = gameObject;
		m_findParam.includeSelf = false;
		m_findParam.attackerCamp = m_attackerCamp;
		m_findParam.targetCamp = TARGET_CAMP.ENEMY;
		// Asks for one enemy, the closest, between distance 1 and m_bvrDist[1] from the reference
		// target's position.
		m_findParam.near = 1;
		m_findParam.far = m_bvrDist[1];
		m_findParam.filter = TARGET_FILTER_TYPE.CLOSET;
		m_findParam.distanceType = FindParam.DISTANCES_TYPE.DIRECTION;
		List<GameObject> r = GlobalManager.instance.FindXObjects(m_findParam);
		if (r.Count == 0) {
			return null;
		}
		return r[0];
	}

	void OnChargeOver() {
		// Setting END first stops later OnFrameUpdate calls from moving the object or ending the
		// charge again.
		m_state = STATE.END;
		CombatController combatCtrl = gameObject.GetComponent<CombatController>();
		// Targets are gathered in line mode around the object's final position using radius
		// entries 0 and 1, so radius needs two values.
		List<GameObject> results = GlobalManager.instance.FindXObjectsByLineMode(
			                           gameObject.GetCombatController().camp,
			                           TARGET_CAMP.ENEMY,
			                           gameObject.GetPosition(),
			                           m_radius[0],
			                           m_radius[1],
			                           null,
			                           0);
		string hitFx = state_ps.GetString("hit_fx_id");
		foreach (var go in results) {
			// The hit effect needs a non-empty hit_fx_id and a live target.
			if (!string.IsNullOrEmpty(hitFx) && go != null && (!go.IsDead())) {
				go.GetAvatarController().AddFX(gameObject, hitFx, m_skillProp.GetString("id"));
			}
			// The attacker data for the damage comes from state_ps, not from the cfg read in
			// Start. Only m_depth and m_attachEffects come from Start.
			string attackerID = state_ps.GetString("attacker_id");
			string attackerUID = state_ps.GetString("attacker_uid");
			GameObject sender = state_ps.GetObject("sender") as GameObject;
			JsonTree ackerNcp = state_ps.GetSubJsonTree("attacker_naked_ncp");
			string camp = state_ps.GetString("camp");
			int attackerLevel = state_ps.GetInt("attacker_level");
			JsonTree skillProp = state_ps.GetSubJsonTree("skill_prop");
			JsonTree attackerNcp = state_ps.GetSubJsonTree("attacker_naked_ncp");
			JsonTree attackerEcp = state_ps.GetSubJsonTree("effect_ecp");
			JsonTree attackerEcpPercent = state_ps.GetSubJsonTree("effect_ecp_p");
			DamageContext context = new DamageContext();
			context.attackerUID = attackerUID;
			context.attackerID = attackerID;
			context.attacker = sender;
			context.attackerLevel = attackerLevel;
			context.attackerNcp = attackerNcp;
			context.camp = camp;
			context.damageType = state_ps.GetEnum<DAMAGE_TYPE>("damage_type");
			context.attackerEcp = attackerEcp;
			context.attackerEcpPercent = attackerEcpPercent;
			context.skillProp = skillProp;
			context.directDmgValue = -1;
			// Each target takes the damage first and then each configured attach effect, with this
			// object as the effect source.
			CombatController.DoDamage(go, context, m_depth);
			if (m_attachEffects != null) {
                foreach(string eid in m_attachEffects)
				{
					EffectBuilder.AddXObjectEffect(gameObject, go, eid, skillProp, camp, attackerID, attackerUID, ackerNcp, attackerEcp, attackerEcpPercent, attackerLevel);
				}
			}
		}
		m_behaviorCtrl.ResumeLastState();
	}

	public override void End () {
		base.End();
		FindParam.Free(m_findParam);
	}

	public override bool IsTrackable() {return true;}
	public override bool CanTransferTo(string next_state, JsonTree ps) {return true;}
	public override bool IsCanUseActivateSkill() {return false;}

	public override void OnDrawGizmos() {
		if (m_target != null) {
			Gizmos.color = Color.yellow;

			Vector3? reachPos = m_target.GetFrontGridPosition(1);
			if (reachPos.HasValue) {
				Gizmos.DrawCube(reachPos.Value, new Vector3(0.25f, 1f, 0.25f));
			}
		}
	}
}
