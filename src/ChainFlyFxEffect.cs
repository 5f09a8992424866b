/*
 * Flies one pooled effect along a list of targets in order, hitting each in turn. Init places the
 * effect at the source bone and calls Fly, which locks onto the bone of the next usable target.
 * OnFrameUpdate then alternates between FLY steps toward that bone and a HIT step. The HIT step
 * spawns hit_fx, reports the target through on_hit and moves to the next index. ChainFlyEnd runs
 * when the list is used up, the locked bone is null, or no usable target remains.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class ChainFlyFxEffect : FxEffect
{
	private enum STATE
	{
		FLY = 0,
		HIT = 1,
		END = 2
	}

	private float m_speed;

	private GameObject m_lockedTarget;

	private GameObject m_lockedBone;

	private string m_boneName;

	private List<GameObject> m_targets;

	private CsCallbackFunc m_hit_call_back;

	private object m_userdata;

	private int m_targetIdx;

	private STATE m_state;

	public override void Init(JsonTree ps)
	{
		base.Init(ps);
		m_targets = (ps.GetObject("targets") as List<GameObject>);
		m_hit_call_back = m_prop.GetEventCallback("on_hit");
		m_userdata = m_prop.GetObject("userdata");
		// A null or empty list still ends through ChainFlyEnd, so the callback is called with
		// "finish".
		if (m_targets == null || m_targets.Count == 0)
		{
			ChainFlyEnd();
			return;
		}
		m_targetIdx = 0;
		m_speed = m_prop.GetFloat("speed", 8f);
		m_boneName = m_prop.GetString("tgt_bone", "Attach_HitPoint");
		GameObject srcObject = m_prop.GetObject("src_object") as GameObject;
		string srcBone = m_prop.GetString("src_bone");
		if (srcObject != null)
		{
			GameObject srcAttach = srcObject.GetAnimationController().CheckFindAttach(srcBone);
			base.gameObject.SyncTransform(srcAttach);
		}
		m_fx = ResourceObjectPool.instance.Allocate(base.gameObject, m_prop.GetString("res_path"));
		LaterInit(ps);
		Fly();
	}

	protected override void OnFrameUpdate()
	{
		if (!IsPaused() && m_state != STATE.END)
		{
			switch (m_state)
			{
			case STATE.FLY:
				UpdateLockTarget();
				break;
			case STATE.HIT:
				OnHit();
				break;
			}
		}
	}

	private void UpdateLockTarget()
	{
		if (m_lockedBone == null)
		{
			ChainFlyEnd();
			return;
		}
		// The effect moves at most speed times frame time each frame. With the default speed 8 and
		// a 0.02 s frame that is 0.16 units, and MoveTowards never overshoots the bone.
		float stepDistance = m_speed * Time.deltaTime;
		base.gameObject.transform.position = Vector3.MoveTowards(base.transform.position, m_lockedBone.transform.position, stepDistance);
		base.gameObject.transform.LookAt(m_lockedBone.transform.position);
		float sqrDistanceToTarget = Vector3.SqrMagnitude(base.transform.position - m_lockedBone.transform.position);
		// 0.05 is a squared distance, so arrival means within about 0.22 units. The hit itself is
		// handled by the next frame's update.
		if (sqrDistanceToTarget < 0.05f)
		{
			m_state = STATE.HIT;
		}
	}

	private void OnHit()
	{
		string hitFxId = m_prop.GetString("hit_fx");
		if (hitFxId != string.Empty)
		{
			ObjectBuilder.CreateFxEffect(JsonTree.Create("sender", m_sender, "fx_id", hitFxId, "src_object", m_lockedTarget, "src_bone", m_prop.GetString("tgt_bone", "Attach_HitPoint")));
		}
		if (m_hit_call_back != null)
		{
			m_hit_call_back(XEvent.Create("on_hit", "userdata", m_userdata, "target", m_lockedTarget));
		}
		// The index moves past the target just hit. Fly then skips any later null or untrackable
		// entries through GetTarget.
		m_targetIdx++;
		if (m_targetIdx < m_targets.Count)
		{
			Fly();
		}
		else
		{
			ChainFlyEnd();
		}
	}

	private void Fly()
	{
		m_state = STATE.FLY;
		GameObject target = GetTarget();
		if (target != null)
		{
			m_lockedTarget = target;
			// If the bone cannot be found, this is null and the next UpdateLockTarget ends the
			// chain.
			m_lockedBone = target.GetAnimationController().CheckFindAttach(m_boneName);
		}
		else
		{
			ChainFlyEnd();
		}
	}

	private GameObject GetTarget()
	{
		GameObject result = null;
		// The search starts at the current index. On success it stores the found index, so OnHit
		// advances from the right entry.
		for (int i = m_targetIdx; i < m_targets.Count; i++)
		{
			// If no entry qualifies, result stays null.
			if (m_targets[i] != null && m_targets[i].IsTrackable())
			{
				result = m_targets[i];
				m_targetIdx = i;
				break;
			}
		}
		return result;
	}

	private void ChainFlyEnd()
	{
		if (m_hit_call_back != null)
		{
			m_hit_call_back(XEvent.Create("on_hit", "userdata", m_userdata, "finish", true));
		}
		m_state = STATE.END;
		OnPlayOver();
	}
}
