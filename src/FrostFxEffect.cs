using UnityEngine;

/// <summary>
/// Ice that covers a frozen unit: the resource sits at the unit's feet and moves with it until the
/// owner removes it (XFrozenState sets keep_time to 0) or keep_time runs out.
/// </summary>
public class FrostFxEffect : FxEffect
{
	private GameObject m_master;

	public override void Init(JsonTree ps)
	{
		base.Init(ps);
		m_master = ps.GetObject("src_object") as GameObject;
		if (m_master == null)
		{
			OnPlayOver();
			return;
		}
		base.gameObject.SetParent(m_master);
		m_fx = ResourceObjectPool.instance.Allocate(base.gameObject, res_path);
		LaterInit(ps);
	}

	protected override void OnFrameUpdate()
	{
		if (m_master == null)
		{
			OnPlayOver();
			return;
		}
		base.OnFrameUpdate();
	}

	protected override void OnPlayOver()
	{
		if (m_master != null)
		{
			AvatarController avatar = m_master.GetComponent<AvatarController>();
			if (avatar != null)
			{
				avatar.OnAttachFxDestroyed(this);
			}
		}
		m_master = null;
		base.OnPlayOver();
	}
}
