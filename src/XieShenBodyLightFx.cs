/*
 * Each frame, stretches every LineRenderer under two named effect objects between a hand
 * attachment point and a weapon object, the left effects from one hand and the right effects from
 * the other. Start looks these objects up by name, switches the renderers to two world-space
 * vertices and then starts the per-frame update. OnFrameUpdate rewrites both endpoints every
 * frame.
 */
using UnityEngine;

public class XieShenBodyLightFx : XSmartBehaviour
{
	LineRenderer[] m_leftLineRenders;
	LineRenderer[] m_rightLineRenders;

	GameObject m_ball;
	GameObject m_leftHand;
	GameObject m_rightHand;

	void Start()
	{
		m_ball = gameObject.FindSubObjectRecursive("WuQi");
		m_leftHand = gameObject.FindSubObjectRecursive("AP_BCP_1");
		m_rightHand = gameObject.FindSubObjectRecursive("AP_BCP_2");

		GameObject left_fx = gameObject.FindSubObjectRecursive("xieshen_body_shandian_left");
		GameObject right_fx = gameObject.FindSubObjectRecursive("xieshen_body_shandian_right");

		m_leftLineRenders = left_fx.GetComponentsInChildren<LineRenderer>();
		foreach (LineRenderer linerender in m_leftLineRenders)
		{
			// Endpoints are set from world positions, so the renderer must not treat them as
			// relative to its own transform.
			linerender.useWorldSpace = true;
			linerender.SetVertexCount(2);
		}
		m_rightLineRenders = right_fx.GetComponentsInChildren<LineRenderer>();
		foreach (LineRenderer linerender in m_rightLineRenders)
		{
			linerender.useWorldSpace = true;
			linerender.SetVertexCount(2);
		}

		// Updates start last, so the renderer arrays and target objects are assigned before the
		// first frame update uses them.
		StartSmartUpdate();
	}

	protected override void OnFrameUpdate()
	{
		foreach (LineRenderer linerender in m_leftLineRenders)
		{
			linerender.SetPosition(0, m_leftHand.GetPosition());
			linerender.SetPosition(1, m_ball.GetPosition());
		}
		foreach (LineRenderer linerender in m_rightLineRenders)
		{
			linerender.SetPosition(0, m_rightHand.GetPosition());
			linerender.SetPosition(1, m_ball.GetPosition());
		}
	}
}
