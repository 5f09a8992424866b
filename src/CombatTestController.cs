/*
 * Drives combat tests for the actor this component is attached to. It can forward a command to the
 * server's /test/execCmd endpoint, and it can make each formation hero use its active skill once
 * its rage is full. It can also stage an arena battle against a clone of the actor. TestCombat
 * clones the actor's props with fresh uids, builds a defense team from a formation_test config
 * row, spawns the clone as the opponent, starts the battle, then polls until the city's main UI is
 * back. Start must run before AutoUseActiveSkill, which uses the cached FormationController.
 */
using UnityEngine; 
using System.Collections.Generic;
using System.Collections;

public partial class CombatTestController : TestControllerBase
{
	/// <summary>
	/// Cached in Start from the same GameObject and read by AutoUseActiveSkill.
	/// </summary>
	private FormationController m_formationCtrl;

	private void TestSkillParser()
	{
	}

	public void Start()
	{
		m_formationCtrl = GetComponent<FormationController> ();
	}

	public void ExecTestCmd(JsonTree cmd)
	{
		ExecTestCmd (cmd, null);
	}

	/// <summary>
	/// The callback is handed only the response tree, not the error string, and a null cb means the
	/// response is dropped.
	/// </summary>
	public void ExecTestCmd(JsonTree cmd, UIEventCallback cb)
	{
		// 直接发起请求要求服务器执行测试，测试完毕，服务会把结果发过来
		GlobalManager.requestMgr.Request ("/test/execCmd", cmd,
		                                  
		                                  (string url, JsonTree req, string error, JsonTree res) =>
		                                  {
			if (cb != null) {
				cb(res);
			}
		}, true);
	}

	public IEnumerator ExecTestCmdAsync(JsonTree cmd)
	{
		// Waiting on w.coroutine first makes sure w.Value holds the ReqResult before it is yielded
		// as this iterator's final value.
		Coroutine<ReqResult> w = this.StartCoroutine<ReqResult> (GlobalManager.requestMgr.RequestAsync (
					"/test/execCmd", cmd));
		yield return w.coroutine;

		yield return w.Value;
	}

	public void AutoUseActiveSkill()
	{
		List<GameObject> heros = m_formationCtrl.GetHeros ();

		foreach (GameObject go in heros) {
			// Each listener is registered with this controller as owner, and its lambda reads the
			// rage of the hero it was registered on.
			go.GetEventController().SetEventListener("property_change.rage",
				this,
				(XEvent e) => {
					// 怒气改变后， 检查怒气是否已满，如果已满，使用主动技能
					PropController ps = go.GetPropController();
					
					JsonTree combatProps = go.GetCombatController().GetCombatProps();

					// The skill fires only when rage equals max_rage exactly, for example 100 and
					// 100.
					if (ps.GetInt("rage") == combatProps.GetInt("max_rage"))
					{
						go.GetActiveSkillController().UseActiveSkill();
					}

					Debug.Log(go.name + "current rage is " 
						+ ps.GetInt("rage") 
						+ " max rage is :"
						+ combatProps.GetInt("max_rage"));
				}
			);
		}
	}

	/// <summary>
	/// Works on the tree returned by Clone of this actor's prop tree. It gives the result a new
	/// uid, appends "_clone" to its name, and sets its camp to a freshly generated uid, so the camp
	/// differs from the original's.
	/// </summary>
	private JsonTree CloneActorDate()
	{
		JsonTree cloned_ps = new JsonTree ();
		
		cloned_ps = gameObject.GetPropController ().__GetJsonTree ().Clone ();
		
		cloned_ps.SetString ("uid", LocalUIDGenerator.NextUID ());
		cloned_ps.SetString ("name", cloned_ps.GetString ("name") + "_clone");
		cloned_ps.SetString ("camp", LocalUIDGenerator.NextUID ());
		
		// 修改 Heros uid
		JsonTree heros = cloned_ps.GetSubJsonTree ("hero");
		JsonTree new_heros = new JsonTree ();
		
		// Each hero gets a newly generated uid, written both inside its data and as its key in the
		// rebuilt hero map, so the key and the inner uid agree.
		foreach (var item in heros) {
			JsonTree data = item.Value as JsonTree;
			string new_uid = LocalUIDGenerator.NextUID ();
			
			data.SetString ("uid", new_uid);
			
			new_heros.SetSubJsonTree (new_uid, data);
		}
		
		cloned_ps.SetSubJsonTree ("hero", new_heros);

		return cloned_ps;
	}

	public IEnumerator TestCombat(string target_formation_id)
	{
		JsonTree cloned_ps = CloneActorDate ();

		// Slots hero_1 to hero_5 are read in order and the loop stops at the first empty one. So
		// hero_1 set and hero_2 empty gives a one-hero team, even when hero_3 is set.
		JsonTree fcfg = ConfigManager.GetConfig ("formation_test", target_formation_id);
		JsonTree def_team = JsonTree.Create ();
		for (int k = 0; k < 5; k++)
		{
			string hero_id = fcfg.GetString ("hero_" + (k + 1));
			
			if (string.IsNullOrEmpty (hero_id))
				break;

			JsonTree found_hero = null;
			// Finds the clone's first hero whose "id" equals the slot's config id.
			foreach (var pair in cloned_ps.GetSubJsonTree ("hero")) {
				JsonTree hero = pair.Value as JsonTree;
				if (hero.GetString ("id") == hero_id)
				{
					found_hero = hero;
					break;
				}
			}
			
			// The defense team is keyed by the clone's new hero uid and stores that hero's full
			// data.
			def_team.SetSubJsonTree (found_hero.GetString ("uid"), found_hero);

		}

		cloned_ps.SetSubJsonTree ("arena.defense_team", def_team);

		GameObject target_actor = ObjectBuilder.CreateEmptyActor (ACTOR_LIFE.DONT_DELETE, cloned_ps);

		// Side a is this actor and side b is the clone. The on_over handler destroys the clone
		// itself, because it was created as DONT_DELETE.
		JsonTree combat_cfg = JsonTree.Create (
			"a_player", gameObject,
			"b_player", target_actor,
			"on_over", new XEventHandler(
				(XEvent ev) =>
				{
					Destroy (target_actor);

					CityMgr.instance.EnterCity ();

				})
			);

		
		GlobalManager.instance.StartBattle ("arena", combat_cfg);

		// Checks once per fixed update and finishes only when MainUI is active and the state is
		// named "City", then shows UITest.
		while (true) {
			yield return new WaitForFixedUpdate ();

			if (UIMgr.instance.IsUIActive ("MainUI") &&
				GlobalManager.instance.currentState.name == "City") {
					UITest.Show ();
					yield break;
				}
		}
	}

	/// <summary>
	/// Uses the same slot and id lookup as TestCombat, but stores an empty tree under each found
	/// hero's uid and writes the team under the given key of ps.
	/// </summary>
	private void __SetTeam(JsonTree ps, string name, JsonTree fcfg)
	{
		JsonTree team = JsonTree.Create ();
		for (int k = 0; k < 5; k++)
		{
			string hero_id = fcfg.GetString ("hero_" + (k + 1));
			
			if (string.IsNullOrEmpty (hero_id))
				break;
			
			JsonTree found_hero = null;
			foreach (var pair in ps.GetSubJsonTree ("hero")) {
				JsonTree hero = pair.Value as JsonTree;
				if (hero.GetString ("id") == hero_id)
				{
					found_hero = hero;
					break;
				}
			}
			
			team.SetSubJsonTree (found_hero.GetString ("uid"), JsonTree.Create ());
			
		}
		
		ps.SetSubJsonTree (name, team);
	}

	public static void Log (string txt)
	{
		Debug.Log(txt);
	}

	/// <summary>
	/// Runs one combat against formation_test row "10" and waits through the return to the city.
	/// </summary>
	public override IEnumerator Test()
	{
		yield return StartCoroutine (TestCombat ("10"));
	}
}
