/*
 * Displays one arena opponent. Assigning opponent refreshes the name, team combat power, a points
 * label, the nobility icon, and two click handlers. The start button buys challenge times when
 * none remain. Otherwise it opens team adjustment and, for a non-empty team, saves the team config
 * before starting combat against this opponent. Clicking the panel lists the opponent's heroes.
 */
using UnityEngine;
using System.Collections.Generic;

public class XOpponentPanel : XUIBehaviour
{
	JsonTree m_opponent;

	public XOpponentPanel ()
	{

	}

	public JsonTree opponent {
		set {
			m_opponent = value;
			UpdateUI ();
		}
		get {
			return m_opponent;
		}
	}

	protected override void OnStart ()
	{
		try {
		} catch (System.Exception err) {
			GlobalManager.LogException (err);
		}
	}

	/// <summary>
	/// Each key of "arena.defense_team" names an entry under "hero.". Missing prototypes are filled
	/// from the "object" config by hero id, which changes nodes of the passed tree. Without a
	/// defense team the list is empty.
	/// </summary>
	public static List<JsonTree> GetTeamHeros (JsonTree ps)
	{
		var teamlist = new List<JsonTree> ();
		var team = ps.GetSubJsonTree ("arena.defense_team");
		if (team == null)
			return teamlist;

		foreach (var tp in  team) {
			var hero = ps.GetSubJsonTree ("hero." + tp.Key);
			if (hero.prototype == null) {
				hero.prototype = ConfigManager.GetConfig ("object", hero.GetString ("id"));
			}
			teamlist.Add (hero);
		}
		return teamlist;
	}

	public JsonTree nobility {
		get { return ConfigManager.GetConfig ("nobility", m_opponent.GetString ("arena.nobility")); }
	}

	void UpdateUI ()
	{
		try {
			if (m_opponent != null) {
				xLabel ("name").text = m_opponent.GetString ("name");
				xLabel ("combat_power").text = HeroController.GetTeamCombatPower (GetTeamHeros (m_opponent)).ToString ();
				// The label sums two fields. For example, diff 3 and 2 reward stars show " X 5".
				var pointsPercent = m_opponent.GetInt ("diff") + m_opponent.GetInt ("reward_consec_wins_stars");
				xSubObject ("start_area").GetComponentInChildren<UILabel> ().text = " X " + pointsPercent;

				xButton ("start").isEnabled = true;
				// The handlers read m_opponent when clicked, not when registered, and return if it
				// has since been cleared.
				xButton ("start").SetListener (delegate {

					if (m_opponent == null)
						return;
					var arenaCtrl = GlobalManager.main_actor.GetArenaController();
					if (arenaCtrl.challenge_times <= 0)
					{
						arenaCtrl.BuyChallengeTimes();
						return;
					}
					UIAdjustTeam.ShowAdjustTeamUI(GlobalManager.main_actor.GetPropController().GetSubJsonTree("arena.team"), null, delegate {
						var team = UIAdjustTeam.GetTeam();
						if (team.Count == 0)
							return;
						//准备战斗
						arenaCtrl.UpdateTeamConfig(team.GetKeys(), delegate {
							//开始战斗
							arenaCtrl.StartCombat(m_opponent);
						});
					});
				});

				xWidget<UISprite> ("icon_nobility").SetSpriteName (nobility.GetString ("icon"));
				GetComponent<UIButton> ().isEnabled = true;
				GetComponent<UIButton> ().SetListener (delegate {
					if (m_opponent == null)
						return;
					UISimpleHeroList.ShowHeroListUI(gameObject, GetTeamHeros (m_opponent), true, true, 0);
				});
			}

		} catch (System.Exception err) {
			GlobalManager.LogException (err);
		}
	}

}
