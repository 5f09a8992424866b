using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// State machine of the main camera. States by name: Idle (holds still), City, Explore, Newbie
/// (fixed poses), CityBuilding (flies to a city building), FormationFollow, FollowObject and
/// Closeup (follow a point). The current state moves the camera in LateUpdate, after the scene.
/// </summary>
public class CameraController : MonoBehaviour
{
	private Dictionary<string, CameraState> m_states;
	private CameraState m_current;
	private bool m_immediately;
	private int m_blurCount;

	// True while the state being entered was asked to switch without a blend.
	internal bool immediately
	{
		get { return m_immediately; }
	}

	Dictionary<string, CameraState> states
	{
		get
		{
			if (m_states == null)
			{
				m_states = new Dictionary<string, CameraState>();
				AddState(new CameraState("Idle", this));
				AddState(new CameraPoseState("City", this, "city", null));
				AddState(new CameraPoseState("Explore", this, "explore", "exploreCameraOk"));
				AddState(new CameraPoseState("Newbie", this, "newbie", null));
				AddState(new CameraBuildingState("CityBuilding", this));
				AddState(new CameraFollowState("FormationFollow", this));
				AddState(new CameraFollowState("FollowObject", this));
				AddState(new CameraFollowState("Closeup", this));
			}
			return m_states;
		}
	}

	void AddState(CameraState state)
	{
		m_states[state.name] = state;
	}

	public void GotoState(string name)
	{
		GotoState(name, false, false, JsonTree.Empty);
	}

	public void GotoState(string name, JsonTree ps)
	{
		GotoState(name, false, false, ps);
	}

	/// <summary>
	/// force leaves a state that refuses to be left; immediately places the camera without a blend.
	/// Idle can always be entered.
	/// </summary>
	public void GotoState(string name, bool force, bool immediately, JsonTree ps)
	{
		CameraState next;
		if (!states.TryGetValue(name, out next))
		{
			Debug.LogError("unknown camera state " + name);
			return;
		}
		if (m_current != null)
		{
			if (!force && name != "Idle" && !m_current.CanTransfer())
			{
				return;
			}
			m_current.End();
		}
		m_current = next;
		m_immediately = immediately;
		next.Start(ps);
		m_immediately = false;
	}

	/// <summary>
	/// Blur of the scene behind modal screens, counted so nested screens pair up. Nothing is drawn
	/// here; the count is the state.
	/// </summary>
	public void StartBlur()
	{
		m_blurCount++;
	}

	public void StopBlur()
	{
		if (m_blurCount > 0)
		{
			m_blurCount--;
		}
	}

	void LateUpdate()
	{
		if (m_current != null)
		{
			m_current.Update();
		}
	}

	void OnDrawGizmos()
	{
		if (m_current != null)
		{
			m_current.OnDrawGizmos();
		}
	}
}
