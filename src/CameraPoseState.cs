using UnityEngine;

/// <summary>
/// Moves the camera to a fixed pose, the "scene_camera" config row named by the state (City: "city",
/// Explore: "explore", Newbie: "newbie"), and stays there. On arrival it completes and fires its
/// arrive event, if it has one (Explore fires "exploreCameraOk"). A row that is missing, or "reset"
/// false in the parameters, leaves the camera where it is and arrives at once.
/// </summary>
public class CameraPoseState : CameraState
{
	private string m_poseName;
	private string m_arriveEvent;
	private bool m_moving;
	private Vector3 m_pos;
	private Quaternion m_rot;

	public CameraPoseState(string name, CameraController ctrl, string poseName, string arriveEvent)
		: base(name, ctrl)
	{
		m_poseName = poseName;
		m_arriveEvent = arriveEvent;
	}

	public override void Start(JsonTree cfg)
	{
		base.Start(cfg);
		JsonTree pose = ConfigManager.GetConfig("scene_camera", m_poseName);
		m_moving = pose != null && m_ps.GetBool("reset", true);
		if (m_moving)
		{
			GetPose(pose, Vector3.zero, out m_pos, out m_rot);
			MoveTo(pose.GetFloat("time", 1f));
		}
		else
		{
			Arrive();
		}
	}

	public override void Update()
	{
		if (m_moving && UpdateMove(m_pos, m_rot))
		{
			m_moving = false;
			Arrive();
		}
	}

	private void Arrive()
	{
		Complete();
		if (!string.IsNullOrEmpty(m_arriveEvent))
		{
			GlobalManager.instance.eventService.FireEvent(m_arriveEvent, JsonTree.Empty);
		}
	}
}
