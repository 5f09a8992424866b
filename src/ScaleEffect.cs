/*
 * Scales the master's avatar to a multiple of the x scale read at construction, so a scale of 1.5
 * on a base of 1.2 targets 1.8. Stop cancels by the uid Start stored and scales back to that base.
 */
using UnityEngine;

public class ScaleEffect : XObjectEffect
{
	private float m_baseScale;
	private float m_targetScale;
	private float m_speed;

	private string m_uid;

	public ScaleEffect(JsonTree prop)
		: base(prop)
	{
		m_baseScale = this.m_master.transform.localScale.x;
		m_targetScale = this.m_prop.GetFloat("scale") * m_baseScale;
		m_speed = this.m_prop.GetFloat("scale_speed", 1.0f);
	}

	public override bool Start()
	{
		base.Start();

		m_uid = this.m_master.GetAvatarController().Scale(m_targetScale, m_speed);

		return true;
	}

	public override void Stop()
	{
		base.Stop();
		this.m_master.GetAvatarController().CancelScale(m_uid);

		this.m_master.GetAvatarController().Scale(m_baseScale, m_speed);
	}
}
