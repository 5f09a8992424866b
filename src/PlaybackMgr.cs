/*
 * Replays a recorded battle: two persistent actors are built from the report and a "playback"
 * battle starts with the report's seed. When the battle ends, the player goes back to the city and
 * the actors are destroyed.
 */
using UnityEngine;

public class PlaybackMgr
{
	GameObject m_aplayer = null;
	GameObject m_bplayer = null;
	public PlaybackMgr() {}

	static PlaybackMgr _instance = new PlaybackMgr();
	public static PlaybackMgr instance
	{
		get
		{
			return _instance;
		}
	}

	public void StartPlayback(JsonTree report)
	{
		// Destroys the actors from any earlier playback before new ones are made.
		ClearResource();
		JsonTree aJson = report.GetSubJsonTree("a_player");
		JsonTree bJson = report.GetSubJsonTree("b_player");

		m_aplayer = ObjectBuilder.CreateEmptyActor(ACTOR_LIFE.DONT_DELETE, aJson);
		m_bplayer = ObjectBuilder.CreateEmptyActor(ACTOR_LIFE.DONT_DELETE, bJson);

		GlobalManager.instance.StartBattle("playback",
		    JsonTree.Create( 
			  "a_player", m_aplayer, 
			  "b_player", m_bplayer,
			  "on_over", new XEventHandler(OnPlaybackOver),
		      "seed", (uint)report.GetInt("seed")
			));
	}

	void OnPlaybackOver(XEvent ev)
	{
		GameObject winner = ev.ps.GetObject("winner") as GameObject;

	    CityMgr.instance.EnterCity();
		ClearResource();
	}

	void ClearResource()
	{
		// Unity's bool check on GameObject is also false for objects that are already destroyed,
		// so calling this twice does no harm.
		if(m_aplayer)
			GameObject.Destroy(m_aplayer);
		if (m_bplayer)GameObject.Destroy(m_bplayer);
	}
}
