using UnityEngine;

/// <summary>
/// Keeps the camera on a moving point. FormationFollow follows the centre of the A side's living
/// units, FollowObject and Closeup follow "target". The pose comes from the "to" row of
/// "scene_camera" (an offset from the point), after an instant jump to the "from" row if one is
/// given; Closeup instead comes close in front of the target. "not_reset_look_at" keeps the current
/// camera rotation. The state completes ("on_complete") once the camera has arrived and, for
/// Closeup, held for "keep_time" seconds (default 1).
/// </summary>
public class CameraFollowState : CameraState
{
	private GameObject m_target;
	private Vector3 m_center;
	private Vector3 m_offset;
	private Quaternion m_rot;
	private float m_holdTime;

	public CameraFollowState(string name, CameraController ctrl)
		: base(name, ctrl)
	{
	}

	public override void Start(JsonTree cfg)
	{
		base.Start(cfg);
		m_target = m_ps.GetGameObject("target");
		m_center = m_camTransform.position;
		m_center = GetCenter();
		bool keepRot = m_ps.GetBool("not_reset_look_at");
		Vector3 pos;
		Quaternion rot;
		JsonTree from = m_ps.GetSubJsonTree("from");
		if (from != null)
		{
			GetPose(from, m_center, out pos, out rot);
			m_camTransform.position = pos;
			if (!keepRot)
			{
				m_camTransform.rotation = rot;
			}
		}
		JsonTree to = m_ps.GetSubJsonTree("to");
		float time = 1f;
		if (m_name == "Closeup" && m_target != null)
		{
			float distance = m_ps.GetFloat("distance", 3f);
			float height = m_ps.GetFloat("height", 1.5f);
			m_offset = m_target.transform.forward * distance + Vector3.up * height;
			m_rot = Quaternion.LookRotation(Vector3.up - m_offset);
		}
		else if (to != null)
		{
			GetPose(to, Vector3.zero, out m_offset, out m_rot);
			time = to.GetFloat("time", 1f);
		}
		else
		{
			m_offset = m_camTransform.position - m_center;
			m_rot = m_camTransform.rotation;
		}
		if (keepRot)
		{
			m_rot = m_camTransform.rotation;
		}
		m_holdTime = m_name == "Closeup" ? m_ps.GetFloat("keep_time", 1f) : 0f;
		MoveTo(time);
	}

	public override void Update()
	{
		m_center = GetCenter();
		if (UpdateMove(m_center + m_offset, m_rot) && !m_complete)
		{
			m_holdTime -= Time.deltaTime;
			if (m_holdTime <= 0f)
			{
				Complete();
			}
		}
	}

	/// <summary>
	/// The followed point; when the target or every unit is gone the camera stays on the last one.
	/// </summary>
	private Vector3 GetCenter()
	{
		if (m_target != null)
		{
			return m_target.GetPosition();
		}
		if (m_name != "FormationFollow" || GlobalManager.instance.currentBattleState == null)
		{
			return m_center;
		}
		FormationController formation = GlobalManager.instance.currentBattleState.aPlayerFormation;
		if (formation == null)
		{
			return m_center;
		}
		Vector3 sum = Vector3.zero;
		int count = 0;
		foreach (GameObject hero in formation)
		{
			if (!hero.IsDead())
			{
				sum += hero.GetPosition();
				count++;
			}
		}
		return count > 0 ? sum / count : m_center;
	}
}
