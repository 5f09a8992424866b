/*
 * Camera state that flies the camera to a building. Start finds the building's look_at and
 * camera_pos children and switches to high performance mode. Each Update then eases the camera
 * toward the anchor while it faces the target. Once the camera is closer than 0.1 units, the state
 * goes idle, drops to low performance mode and opens the building's UI; End stops the blur and
 * also returns to low performance mode.
 */
using UnityEngine;

public class CameraBuildingState : CameraState
{
	private enum CAM_STATE
	{
		IN,
		IDLE
	}

	private GameObject m_building;

	private GameObject m_target;

	private GameObject m_cameraAnchor;

	private CAM_STATE m_camState;

	private float m_followSpeed = 4f;

	public CameraBuildingState(string name, CameraController ctrl)
		: base(name, ctrl)
	{
	}

	public override void Start(JsonTree cfg)
	{
		base.Start(cfg);
		m_building = cfg.GetGameObject("building");
		m_target = m_building.FindSubObject("look_at");
		m_cameraAnchor = m_building.FindSubObject("camera_pos");
		m_camState = CAM_STATE.IN;
		BatteryMgr.instance.StartHighPerfMode();
	}

	public override void End()
	{
		GlobalManager.mainCamera.GetComponent<CameraController>().StopBlur();
		base.End();
		BatteryMgr.instance.StartLowPerfMode();
	}

	public override void Update()
	{
		UpdateCameraTransform();
	}

	private void UpdateCameraTransform()
	{
		if (!(m_target == null) && m_camState != CAM_STATE.IDLE)
		{
			// Lerps by deltaTime * 4 each frame; at 60 fps that covers about 6.7% of the remaining
			// distance per frame.
			m_camTransform.position = Vector3.Lerp(m_camTransform.position, m_cameraAnchor.transform.position, Time.deltaTime * m_followSpeed);
			m_camTransform.LookAt(m_target.transform);
			if (!(Vector3.Distance(m_camTransform.position, m_cameraAnchor.transform.position) >= 0.1f))
			{
				m_camState = CAM_STATE.IDLE;
				BatteryMgr.instance.StartLowPerfMode();
				CityBuildingController component = m_building.GetComponent<CityBuildingController>();
				component.OpenUI();
			}
		}
	}

	public override void OnDrawGizmos()
	{
	}
}
