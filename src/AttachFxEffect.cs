/*
 * Attaches a pooled effect to a bone on a source object and reports on_hit once, as soon as the
 * effect is attached. Init looks up src_object and finds the src_bone attach point (default
 * Attach_HitPoint). It then parents this object under that bone and allocates the visual. A
 * missing object or bone is logged and ends the effect at once. OnPlayOver notifies the source's
 * AvatarController before the base cleanup runs.
 */
using System;
using UnityEngine;
public class AttachFxEffect : FxEffect
{
	private GameObject m_hero;

	public string attach_point
	{
		get
		{
			return m_prop.GetString("src_bone", "Attach_HitPoint");
		}
	}

	public GameObject parent
	{
		get
		{
			return m_prop.GetObject("src_object") as GameObject;
		}
	}

	public override void Init(JsonTree ps)
	{
		base.Init(ps);
		m_hero = (ps.GetObject("src_object") as GameObject);
		if (m_hero == null)
		{
			GlobalManager.LogException(new Exception("fail to find src_object ,fx id:" + ps.GetString("id")));
			OnPlayOver();
		}
		else
		{
			GameObject gameObject = m_hero.GetAnimationController().CheckFindAttach(attach_point);
			if (!gameObject)
			{
				GlobalManager.LogException(new Exception("fail to find bone " + attach_point + " fx id:" + ps.GetString("id")));
				OnPlayOver();
			}
			else
			{
				base.gameObject.SetParent(gameObject);
				m_fx = ResourceObjectPool.instance.Allocate(base.gameObject, res_path);
				CsCallbackFunc eventCallback = ps.GetEventCallback("on_hit");
				if (eventCallback != null)
				{
					eventCallback(XEvent.Create("on_hit", "userdata", ps.GetObject("userdata")));
				}
				LaterInit(ps);
			}
		}
	}

	protected override void OnPlayOver()
	{
		// The bool cast treats a destroyed Unity object as false, so a source destroyed before the
		// effect ends is skipped.
		if ((bool)m_hero)
		{
			AvatarController component = m_hero.GetComponent<AvatarController>();
			if ((bool)component)
			{
				component.OnAttachFxDestroyed(this);
			}
		}
		base.OnPlayOver();
	}
}
