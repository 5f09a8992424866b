using UnityEngine;

/// <summary>
/// Shakes the main camera for keep_time seconds: each frame the camera is pushed off its resting
/// position by up to "amplitude" (default 0.1) and put back when the shake ends.
/// </summary>
public class ScreenShakeFxEffect : FxEffect
{
	private Transform m_cam;
	private Vector3 m_offset;

	public override void Init(JsonTree ps)
	{
		base.Init(ps);
		m_cam = GlobalManager.mainCamera != null ? GlobalManager.mainCamera.transform : null;
		m_offset = Vector3.zero;
		if (m_cam == null)
		{
			OnPlayOver();
		}
	}

	protected override void OnFrameUpdate()
	{
		if (IsPaused())
			return;
		RestoreCamera();
		if (IsSelfDestroy() && GetTime() > m_overTime)
		{
			OnPlayOver();
			return;
		}
		float amplitude = m_prop.GetFloat("amplitude", 0.1f);
		m_offset = Random.insideUnitSphere * amplitude;
		m_cam.position += m_offset;
	}

	protected override void OnPlayOver()
	{
		RestoreCamera();
		m_cam = null;
		base.OnPlayOver();
	}

	void RestoreCamera()
	{
		if (m_cam != null)
		{
			m_cam.position -= m_offset;
		}
		m_offset = Vector3.zero;
	}
}
