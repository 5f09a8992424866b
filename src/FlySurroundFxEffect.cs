using UnityEngine;

/// <summary>
/// Projectile that first circles its source for "surround_time" seconds (default 1) at
/// "surround_radius" (default 1), then flies to its target like FlyFxEffect.
/// </summary>
public class FlySurroundFxEffect : FlyFxEffect
{
	private Vector3 m_center;
	private float m_flyTime;

	public override void Init(JsonTree ps)
	{
		base.Init(ps);
		m_center = base.transform.position;
		m_flyTime = GetTime() + m_prop.GetFloat("surround_time", 1f);
	}

	protected override void OnFrameUpdate()
	{
		if (IsPaused())
			return;
		if (GetTime() < m_flyTime)
		{
			float radius = m_prop.GetFloat("surround_radius", 1f);
			float angle = GetTime() * m_speed / Mathf.Max(radius, 0.1f);
			base.transform.position = m_center + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * radius;
			return;
		}
		base.OnFrameUpdate();
	}
}
