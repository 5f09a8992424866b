using UnityEngine;

/// <summary>
/// Projectile: starts at src_object's src_bone (or src_pos), flies at "speed" (default 8) to
/// target_object's tgt_bone, or to tgt_pos when no target is given or the target is gone, then calls
/// on_hit once with userdata and target, spawns hit_fx and ends.
/// </summary>
public class FlyFxEffect : FxEffect
{
	protected float m_speed;
	protected GameObject m_target;
	protected GameObject m_targetBone;
	protected Vector3 m_targetPos;
	private CsCallbackFunc m_hit_call_back;
	private object m_userdata;
	private bool m_hit;

	public override void Init(JsonTree ps)
	{
		base.Init(ps);
		m_hit = false;
		m_hit_call_back = m_prop.GetEventCallback("on_hit");
		m_userdata = m_prop.GetObject("userdata");
		m_speed = m_prop.GetFloat("speed", 8f);
		GameObject src = m_prop.GetObject("src_object") as GameObject;
		if (src != null)
		{
			GameObject bone = src.GetAnimationController() != null ? src.GetAnimationController().CheckFindAttach(m_prop.GetString("src_bone", "Attach_HitPoint")) : src;
			base.transform.position = bone.transform.position;
		}
		else if (m_prop.GetObject("src_pos") is Vector3)
		{
			base.transform.position = (Vector3)m_prop.GetObject("src_pos");
		}
		m_target = m_prop.GetObject("target_object") as GameObject;
		m_targetBone = null;
		if (m_target != null)
		{
			m_targetBone = m_target.GetAnimationController() != null ? m_target.GetAnimationController().CheckFindAttach(m_prop.GetString("tgt_bone", "Attach_HitPoint")) : m_target;
			m_targetPos = m_targetBone.transform.position;
		}
		else if (m_prop.GetObject("tgt_pos") is Vector3)
		{
			m_targetPos = (Vector3)m_prop.GetObject("tgt_pos");
		}
		else
		{
			m_targetPos = base.transform.position;
		}
		m_fx = ResourceObjectPool.instance.Allocate(base.gameObject, res_path);
		LaterInit(ps);
	}

	protected override void OnFrameUpdate()
	{
		if (IsPaused() || m_hit)
			return;
		// A target that dies or disappears in flight leaves its last position as the goal.
		if (m_targetBone != null)
		{
			m_targetPos = m_targetBone.transform.position;
		}
		Vector3 next = Vector3.MoveTowards(base.transform.position, m_targetPos, m_speed * Time.deltaTime);
		if (next != base.transform.position)
		{
			base.transform.LookAt(next);
		}
		base.transform.position = next;
		if (Vector3.SqrMagnitude(next - m_targetPos) < 0.05f)
		{
			OnHit();
		}
	}

	private void OnHit()
	{
		m_hit = true;
		if (m_hit_call_back != null)
		{
			m_hit_call_back(XEvent.Create("on_hit", "userdata", m_userdata, "target", m_target));
		}
		string hitFx = m_prop.GetString("hit_fx");
		if (!string.IsNullOrEmpty(hitFx))
		{
			ObjectBuilder.CreateFxEffect(JsonTree.Create("sender", m_sender, "fx_id", hitFx, "src_pos", base.transform.position));
		}
		OnPlayOver();
	}
}
