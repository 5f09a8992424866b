/*
 * Creates monsters in batches. ReqContext holds one creation request, with its props, the
 * coroutine once one has started, and the result. WaitForCreateMonsters reuses the batch loader
 * but starts CreateMonsterAsync on every entry at the same time. It then polls once per frame
 * until every request has finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ReqContext {
	public JsonTree ps;
	public GameObject xo;
	public Coroutine<GameObject> wait;

	public ReqContext(JsonTree ps, Coroutine<GameObject> w) {
		this.ps = ps;
		this.wait = w;
	}

	// A request not started yet; WaitForCreateXObjects creates it for its "owner".
	public bool isMonster;

	public static ReqContext CreateMonsterReqContext(JsonTree ps) {
		ReqContext ctx = new ReqContext(ps, null);
		ctx.isMonster = true;
		return ctx;
	}

	// The overrides (uid, owner...) lie over the hero's props, which stay their prototype.
	public static ReqContext CreateHeroReqContext(JsonTree ps, JsonTree overrides) {
		overrides.prototype = ps;
		return new ReqContext(overrides, null);
	}
}

public class WaitForCreateMonsters : WaitForCreateXObjects {

    public WaitForCreateMonsters(GameObject master, List<JsonTree> pss) : base(master, pss) {
    }

	/// <summary>
	/// Starts all monster creations at once on ObjectBuilder's instance, so the requests run side
	/// by side. It polls once per frame until the finished count matches, then sets LOADED and
	/// yields itself.
	/// </summary>
	public override IEnumerator StartLoad()
	{
		m_state = STATE.LOADING;

		foreach (JsonTree ps in m_xoDatas)
		{
			Coroutine<GameObject> w = ObjectBuilder.instance.StartCoroutine<GameObject>(
				ObjectBuilder.instance.CreateMonsterAsync(m_master, ps));
			m_deps.Add(new ReqContext(ps, w));
		}

		m_finished = GetDepsFinishedCount();
		while (m_finished != m_deps.Count)
		{
			yield return null;

			m_finished = GetDepsFinishedCount();
		}

		m_state = STATE.LOADED;

		yield return this;
	}
}
