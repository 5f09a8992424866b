/*
 * Reads an opponent actor's arena data from its PropController: the defense team, nobility config
 * and team combat power. Heroes come from "hero.<uid>" entries; a hero without a prototype gets
 * one from the "object" config by its id.
 */
using UnityEngine;
using System.Collections.Generic;

public class OpponentArenaController : XSmartBehaviour
{
	protected override void OnStart ()
	{
		base.OnStart ();
	}

	public List<JsonTree> GetTeamHeros()
	{
		List<JsonTree> heros = new List<JsonTree>();
		
		JsonTree team = gameObject.GetPropController().GetSubJsonTree("arena.defense_team");
		if(team == null)
			return heros;
		
		foreach(KeyValuePair<string, object> o in team)
		{
			heros.Add(GetHero(o.Key));
		}
		
		return heros;
	}

	public JsonTree nobility
	{
		get { return ConfigManager.GetConfig("nobility", gameObject.GetPropController().GetString("arena.nobility")); }
	}

	public JsonTree GetHero(string uid)
	{
		JsonTree hero = gameObject.GetPropController().GetSubJsonTree("hero."+uid);
		if(hero.prototype == null) {
			hero.prototype = ConfigManager.GetConfig("object", hero.GetString("id"));
		}
		return hero;
	}

	/// <summary>
	/// The total is computed by HeroController from the defense-team heroes returned by
	/// GetTeamHeros.
	/// </summary>
	public int GetTeamCombatPower()
	{
		List<JsonTree> jts = GetTeamHeros ();
		return HeroController.GetTeamCombatPower (jts);
	}
}
