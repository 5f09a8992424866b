using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the clips of a unit's model (the Animation found under this object) and runs animation
/// events: callbacks due a given number of seconds after they are added, counted on a clock that
/// stops while the controller is paused or the unit is frozen by a combat freeze. Attach points are
/// the model's bones by name (Attach_Top, Attach_Bottom, Attach_HitPoint...).
/// </summary>
public class AnimationController : MonoBehaviour
{
	private class AnimEvent
	{
		public float time;
		public CsCallbackFunc cb;
	}

	private Animation m_anim;
	private string m_curName;
	private bool m_paused;
	private bool m_frozen;
	private bool m_currentPaused;
	private float m_time;
	private List<AnimEvent> m_events = new List<AnimEvent>();

	// Height of an attach point that the model lacks, created under this object.
	private static readonly Dictionary<string, float> s_defaultAttachHeight = new Dictionary<string, float>
	{
		{ "Attach_Top", 2f },
		{ "Attach_HitPoint", 1f },
		{ "Attach_Bottom", 0f },
	};

	public GameObject attach_top
	{
		get { return CheckFindAttach("Attach_Top"); }
	}

	public GameObject attach_bottom
	{
		get { return CheckFindAttach("Attach_Bottom"); }
	}

	Animation anim
	{
		get
		{
			if (m_anim == null)
			{
				m_anim = GetComponentInChildren<Animation>();
			}
			return m_anim;
		}
	}

	void Start()
	{
		if (CombatFreezeController.instance != null)
		{
			CombatFreezeController.instance.SetListener(this, (e) =>
			{
				m_frozen = GlobalManager.instance.currentBattleState != null && CombatFreezeController.IsShouldBeFreeze(gameObject, null);
				ApplySpeed();
			});
		}
	}

	public void Play(string name)
	{
		Play(name, false, null);
	}

	public void Play(string name, JsonTree ps)
	{
		Play(name, false, ps);
	}

	/// <summary>
	/// Plays the clip; the clip already playing is restarted only when restart is true. ps may carry
	/// "sound", the audio played with the clip.
	/// </summary>
	public void Play(string name, bool restart, JsonTree ps)
	{
		if (string.IsNullOrEmpty(name))
			return;
		if (!restart && name == m_curName && anim != null && anim.IsPlaying(name))
			return;
		m_curName = name;
		if (anim != null)
		{
			anim.Play(name);
			ApplySpeed();
		}
		string sound = ps == null ? string.Empty : ps.GetString("sound");
		if (!string.IsNullOrEmpty(sound) && SettingMgr.sound_on)
		{
			AudioClip clip = GlobalManager.instance.LoadAudioClip(sound);
			if (clip != null)
			{
				AudioSource audio = gameObject.CheckAddComponent<AudioSource>();
				audio.clip = clip;
				audio.Play();
			}
		}
	}

	public bool HaveState(string name)
	{
		return anim != null && anim[name] != null;
	}

	public float GetAnimationLength(string name)
	{
		if (anim == null || anim[name] == null)
			return 0;
		return anim[name].length;
	}

	public void AddAnimationEvent(float time, CsCallbackFunc cb)
	{
		AnimEvent ev = new AnimEvent();
		ev.time = m_time + time;
		ev.cb = cb;
		// Kept in time order; an event goes after those due at the same time.
		int i = m_events.Count;
		while (i > 0 && m_events[i - 1].time > ev.time)
		{
			i--;
		}
		m_events.Insert(i, ev);
	}

	public void ClearAnimationEvent()
	{
		m_events.Clear();
	}

	public void Pause()
	{
		m_paused = true;
		ApplySpeed();
	}

	public void Resume()
	{
		m_paused = false;
		ApplySpeed();
	}

	/// <summary>
	/// Stops the current clip only; animation events keep running.
	/// </summary>
	public void PauseCurrentAnimation()
	{
		m_currentPaused = true;
		ApplySpeed();
	}

	public void ResumeCurrentAnimation()
	{
		m_currentPaused = false;
		ApplySpeed();
	}

	public bool IsCurrentStateEnable()
	{
		return !m_currentPaused;
	}

	/// <summary>
	/// Finds the attach point (bone) by name under this object; one that is missing is created as an
	/// empty child so effects always have somewhere to go.
	/// </summary>
	public GameObject CheckFindAttach(string name)
	{
		if (string.IsNullOrEmpty(name))
			return gameObject;
		GameObject bone = gameObject.FindSubObjectRecursive(name);
		if (bone == null)
		{
			bone = new GameObject(name);
			bone.transform.parent = transform;
			float h;
			if (!s_defaultAttachHeight.TryGetValue(name, out h))
			{
				h = 1f;
			}
			bone.transform.localPosition = new Vector3(0f, h, 0f);
		}
		return bone;
	}

	/// <summary>
	/// Adds the sounds played with this unit's clips (res_path + "_s_" + clip name) to the preload set.
	/// </summary>
	public void GetPreLoadResource(Dictionary<string, bool> preloads)
	{
		PropController prop = GetComponent<PropController>();
		if (prop == null || anim == null)
			return;
		string res = prop.GetString("res_path");
		foreach (AnimationState state in anim)
		{
			preloads[res + "_s_" + state.name.ToLower()] = true;
		}
	}

	void Update()
	{
		if (m_paused || m_frozen)
			return;
		m_time += Time.deltaTime;
		// One event at a time: a callback may add or clear events.
		while (m_events.Count > 0 && m_events[0].time <= m_time)
		{
			AnimEvent ev = m_events[0];
			m_events.RemoveAt(0);
			if (ev.cb != null)
			{
				ev.cb(XEvent.Empty);
			}
		}
	}

	void ApplySpeed()
	{
		if (anim == null || string.IsNullOrEmpty(m_curName) || anim[m_curName] == null)
			return;
		anim[m_curName].enabled = !(m_paused || m_frozen || m_currentPaused);
	}
}
