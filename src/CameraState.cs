using UnityEngine;

/// <summary>
/// One state of the main camera's CameraController. The base state holds the camera still ("Idle");
/// subclasses move m_camTransform in Update, which the controller calls once per frame after the
/// scene has moved.
/// </summary>
public class CameraState
{
	protected string m_name;
	protected CameraController m_ctrl;
	protected Transform m_camTransform;
	protected JsonTree m_ps = JsonTree.Empty;
	protected bool m_complete;

	// Blend of the camera towards a pose (see MoveTo).
	private Vector3 m_fromPos;
	private Quaternion m_fromRot;
	private float m_blendTime;
	private float m_blendElapsed;
	private bool m_blending;

	public CameraState(string name, CameraController ctrl)
	{
		m_name = name;
		m_ctrl = ctrl;
		m_camTransform = ctrl.transform;
	}

	internal string name
	{
		get { return m_name; }
	}

	/// <summary>
	/// A state started with "can_transfer" false refuses to be left (unless forced) until it has
	/// completed.
	/// </summary>
	internal virtual bool CanTransfer()
	{
		return m_complete || m_ps.GetBool("can_transfer", true);
	}

	public virtual void Start(JsonTree cfg)
	{
		m_ps = cfg == null ? JsonTree.Empty : cfg;
		m_complete = false;
		m_blending = false;
	}

	public virtual void End()
	{
		m_blending = false;
	}

	public virtual void Update()
	{
	}

	public virtual void OnDrawGizmos()
	{
	}

	/// <summary>
	/// Starts moving the camera from where it is to pos/rot over time seconds (at once when the
	/// controller was told to switch immediately or time is 0).
	/// </summary>
	protected void MoveTo(float time)
	{
		m_fromPos = m_camTransform.position;
		m_fromRot = m_camTransform.rotation;
		m_blendTime = m_ctrl.immediately ? 0f : time;
		m_blendElapsed = 0f;
		m_blending = true;
	}

	/// <summary>
	/// Places the camera on the blend towards pos/rot; returns true once it has arrived.
	/// </summary>
	protected bool UpdateMove(Vector3 pos, Quaternion rot)
	{
		if (!m_blending)
		{
			m_camTransform.position = pos;
			m_camTransform.rotation = rot;
			return true;
		}
		m_blendElapsed += Time.deltaTime;
		float t = m_blendTime <= 0f ? 1f : Mathf.Clamp01(m_blendElapsed / m_blendTime);
		m_camTransform.position = Vector3.Lerp(m_fromPos, pos, t);
		m_camTransform.rotation = Quaternion.Slerp(m_fromRot, rot, t);
		if (t >= 1f)
		{
			m_blending = false;
		}
		return !m_blending;
	}

	/// <summary>
	/// Reads a pose row of the "scene_camera" config: "position" and "rotation" (euler) arrays; the
	/// position is an offset from origin.
	/// </summary>
	protected static void GetPose(JsonTree cfg, Vector3 origin, out Vector3 pos, out Quaternion rot)
	{
		pos = origin + ToVector3(cfg.GetFloatList("position"));
		rot = Quaternion.Euler(ToVector3(cfg.GetFloatList("rotation")));
	}

	static Vector3 ToVector3(System.Collections.Generic.List<float> l)
	{
		return new Vector3(l.Count > 0 ? l[0] : 0f, l.Count > 1 ? l[1] : 0f, l.Count > 2 ? l[2] : 0f);
	}

	/// <summary>
	/// Marks the state complete and calls the "on_complete" callback of its parameters once.
	/// </summary>
	protected void Complete()
	{
		if (m_complete)
			return;
		m_complete = true;
		CsCallbackFunc cb = m_ps.GetEventCallback("on_complete");
		if (cb != null)
		{
			cb(XEvent.Empty);
		}
	}
}
