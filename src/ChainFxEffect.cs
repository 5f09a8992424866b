/*
 * Draws a beam of line renderers from a source bone to a target bone and keeps it aimed while both
 * exist. Init resolves both bones and sets a deadline from keep_time. Each frame, OnFrameUpdate
 * rewrites the two world-space endpoints. It ends the beam when either bone is null or, for
 * self-destroying effects, when the deadline passes. ChainEnd reports on_hit with the target and
 * hands off to OnPlayOver, which collapses the lines. Exceptions in Init or OnFrameUpdate are
 * logged and end the beam.
 */
using System;
using UnityEngine;
public class ChainFxEffect : FxEffect
{
	private enum STATE
	{
		CHAIN = 0,
		END = 1
	}

	private STATE m_state;

	private LineRenderer[] m_lineRenders;

	private GameObject m_lockedTarget;

	private GameObject m_srcTarget;

	private GameObject m_target;

	private CsCallbackFunc m_hit_call_back;

	private object m_userdata;

	public override void Init(JsonTree ps)
	{
		base.Init(ps);
		// The callback is read first, so an early ChainEnd still reports to it.
		m_hit_call_back = m_prop.GetEventCallback("on_hit");
		m_userdata = m_prop.GetObject("userdata");
		try
		{
			GameObject srcObject = ps.GetObject("src_object") as GameObject;
			string srcBone = ps.GetString("src_bone");
			if (srcObject != null)
			{
				m_srcTarget = srcObject.GetAnimationController().CheckFindAttach(srcBone);
				base.gameObject.SyncTransform(m_srcTarget);
			}
			else
			{
				ChainEnd();
				return;
			}
			m_fx = ResourceObjectPool.instance.Allocate(base.gameObject, m_prop.GetString("res_path"), base.gameObject.GetPosition(), base.gameObject.GetOrientation());
			// Collects every LineRenderer under this object, including those in the just-allocated
			// effect; each one is given two points.
			m_lineRenders = base.GetComponentsInChildren<LineRenderer>();
			foreach (LineRenderer lineRenderer in m_lineRenders)
			{
				lineRenderer.useWorldSpace = true;
				lineRenderer.SetVertexCount(2);
				string color1Name = m_prop.GetString("color1");
				string color2Name = m_prop.GetString("color2");
				// Colours are set only when both color1 and color2 are named. Otherwise the
				// renderers' colours are left unchanged.
				if (color1Name != string.Empty && color2Name != string.Empty)
				{
					lineRenderer.SetColors(XColorTable.NameToColor(color1Name), XColorTable.NameToColor(color2Name));
				}
			}
			m_target = (ps.GetObject("target_object") as GameObject);
			string tgtBone = ps.GetString("tgt_bone", "Attach_HitPoint");
			if (m_target != null)
			{
				m_lockedTarget = m_target.GetAnimationController().CheckFindAttach(tgtBone);
			}
			else
			{
				ChainEnd();
				return;
			}
			// With the default keep_time of 2, a beam started at time 10 ends on the first update
			// after time 12.
			m_overTime = GetTime() + m_prop.GetFloat("keep_time", 2f);
			LaterInit(ps);
			m_state = STATE.CHAIN;
		}
		catch (Exception e)
		{
			GlobalManager.LogException(e);
			ChainEnd();
		}
	}

	protected override void OnFrameUpdate()
	{
		try
		{
			if (IsPaused() || m_state == STATE.END)
			{
				return;
			}
			if (m_lockedTarget == null || m_srcTarget == null)
			{
				ChainEnd();
			}
			else
			{
				foreach (LineRenderer lineRenderer in m_lineRenders)
				{
					lineRenderer.SetPosition(0, m_srcTarget.GetPosition());
					lineRenderer.SetPosition(1, m_lockedTarget.GetPosition());
				}
				if (IsSelfDestroy() && m_overTime < GetTime())
				{
					ChainEnd();
				}
			}
		}
		catch (Exception e)
		{
			GlobalManager.LogException(e);
			ChainEnd();
		}
	}

	protected override void OnPlayOver()
	{
		if (m_lineRenders != null)
		{
			foreach (LineRenderer lineRenderer in m_lineRenders)
			{
				// Putting both endpoints at the origin gives a zero-length line, so the beam
				// collapses.
				lineRenderer.SetPosition(0, Vector3.zero);
				lineRenderer.SetPosition(1, Vector3.zero);
			}
		}
		base.OnPlayOver();
	}

	private void ChainEnd()
	{
		// The state becomes END before the callback runs, so any later OnFrameUpdate returns at
		// once.
		m_state = STATE.END;
		if (m_hit_call_back != null)
		{
			m_hit_call_back(XEvent.Create("on_hit", "userdata", m_userdata, "target", m_target));
		}
		OnPlayOver();
	}
}
