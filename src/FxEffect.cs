using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the pooled effects built by ObjectBuilder.CreateFxEffect. Init takes the parameters (with
/// the "fx" config row as prototype); the effect ends through OnPlayOver, which hands the object back
/// to the pool. It keeps its own clock, which stops while paused or while the battle is frozen.
/// </summary>
public class FxEffect : MonoBehaviour
{
	protected JsonTree m_prop;
	protected GameObject m_sender;
	protected GameObject m_fx;
	protected float m_overTime;

	private float m_time;
	private float m_startTime;
	private float m_keepTime;
	private bool m_paused;
	private bool m_over = true;

	public string res_path
	{
		get { return m_prop.GetString("res_path"); }
	}

	/// <summary>
	/// Seconds the effect lives from Init. Zero keeps it alive until it is destroyed by its owner.
	/// </summary>
	public float keep_time
	{
		get { return m_keepTime; }
		set
		{
			m_keepTime = value;
			m_overTime = m_startTime + value;
		}
	}

	public bool isHitFx
	{
		get { return m_prop != null && m_prop.GetBool("is_hit"); }
	}

	public bool isScreenShakeFx
	{
		get { return m_prop != null && m_prop.GetString("type") == "screen_shake"; }
	}

	public virtual void Init(JsonTree ps)
	{
		m_prop = ps;
		m_sender = ps.GetObject("sender") as GameObject;
		m_over = false;
		m_paused = false;
		m_startTime = GetTime();
		// Without a keep_time in the parameters or the config the effect lives 2 seconds.
		keep_time = ps.GetFloat("keep_time", 2f);
	}

	/// <summary>
	/// Finishes the setup once the resource is in place: applies "scale" and restarts the
	/// particles and animations of the resource.
	/// </summary>
	public void LaterInit(JsonTree ps)
	{
		float scale = ps.GetFloat("scale", 1f);
		if (m_fx != null)
		{
			m_fx.transform.localScale = Vector3.one * scale;
			foreach (Animation anim in m_fx.GetComponentsInChildren<Animation>())
			{
				anim.Play();
			}
		}
	}

	public float GetTime()
	{
		return m_time;
	}

	public bool IsPaused()
	{
		return m_paused || IsFrozen();
	}

	public void Pause()
	{
		m_paused = true;
	}

	public void Resume()
	{
		m_paused = false;
	}

	public bool IsSelfDestroy()
	{
		return m_keepTime > 0;
	}

	void Update()
	{
		if (m_over)
			return;
		if (!IsPaused())
		{
			m_time += Time.deltaTime;
		}
		OnFrameUpdate();
	}

	protected virtual void OnFrameUpdate()
	{
		if (!IsPaused() && IsSelfDestroy() && GetTime() > m_overTime)
		{
			OnPlayOver();
		}
	}

	/// <summary>
	/// Ends the effect once; a second call (or one after Dispose) does nothing.
	/// </summary>
	protected virtual void OnPlayOver()
	{
		if (m_over)
			return;
		ObjectBuilder.DestroyFxEffect(this);
	}

	/// <summary>
	/// Called by ObjectBuilder.DestroyFxEffect before the object goes back to the pool.
	/// </summary>
	public void Dispose()
	{
		m_over = true;
		m_fx = null;
		m_sender = null;
	}

	bool IsFrozen()
	{
		// The sender's own active skill keeps its effects running during its freeze.
		return CombatFreezeController.instance != null && GlobalManager.instance.currentBattleState != null
			&& CombatFreezeController.IsShouldBeFreeze(m_sender, m_prop == null ? null : m_prop.GetString("belong_skill_id"));
	}

	/// <summary>
	/// Adds the resources of fx fx_id, and of the effects it spawns, to the preload set.
	/// </summary>
	public static void GetPreLoadResource(string fx_id, Dictionary<string, bool> preloads)
	{
		if (string.IsNullOrEmpty(fx_id))
			return;
		JsonTree cfg = ConfigManager.GetConfig("fx", fx_id);
		if (cfg == null)
			return;
		string path = cfg.GetString("res_path");
		if (!string.IsNullOrEmpty(path))
		{
			if (preloads.ContainsKey(path))
				return;
			preloads[path] = true;
		}
		GetPreLoadResource(cfg.GetString("hit_fx"), preloads);
		GetPreLoadResource(cfg.GetString("unit_fx_id"), preloads);
		if (cfg.GetString("type") == "fall")
		{
			GetPreLoadResource(cfg.GetString("fx_id"), preloads);
		}
	}
}
