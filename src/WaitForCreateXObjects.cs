/*
 * Starts a batch of asynchronous XObject and monster creations on ObjectBuilder and waits until
 * every one has produced a GameObject. Requests from AddRequestContexts start first, then one
 * request per constructor prop tree is appended to the same list. StartLoad checks that list every
 * frame, and progress and GetResults read from it. AddRequestContexts must be called before
 * StartLoad for those requests to be started.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 等待一组XObject异步创建完成
/// </summary>
public class WaitForCreateXObjects : IWaitForLoad
{
	protected GameObject m_master;
	protected List<JsonTree> m_xoDatas;
	protected int m_finished;
	/// <summary>
	/// Holds every request, however it was added. Once loading ends, each ctx.xo holds its created
	/// object.
	/// </summary>
	protected List<ReqContext> m_deps = new List<ReqContext> ();

	public WaitForCreateXObjects (GameObject master, List<JsonTree> pss)
	{
		m_master = master;
		m_xoDatas = pss;
		m_state = IWaitForLoad.STATE.UNLOADED;
	}

	public WaitForCreateXObjects () : this (null, new List<JsonTree> ())
	{
	}

	public void AddRequestContexts (List<ReqContext> ctxs)
	{
		m_deps.AddRange (ctxs);
	}

	public override IEnumerator StartLoad ()
	{
		m_state = IWaitForLoad.STATE.LOADING;

		// Added requests: a hero without "owner" belongs to the battle's A side.
		foreach (ReqContext ctx in m_deps)
		{
			GameObject owner = ctx.ps.GetGameObject ("owner");
			// Monsters are created with the owner exactly as given. Other objects fall back to the
			// main combat actor when there is no owner.
			ctx.wait = ObjectBuilder.instance.StartCoroutine<GameObject> (ctx.isMonster ?
				ObjectBuilder.instance.CreateMonsterAsync (owner, ctx.ps) :
				ObjectBuilder.instance.CreateXObjectAsync (owner ?? GlobalManager.main_combat_actor, ctx.ps));
		}

		foreach (JsonTree ps in m_xoDatas)
		{
			Coroutine<GameObject> w = ObjectBuilder.instance.StartCoroutine<GameObject> (
				ObjectBuilder.instance.CreateXObjectAsync (m_master, ps));
			m_deps.Add (new ReqContext (ps, w));
		}

		while (true)
		{
			m_finished = GetDepsFinishedCount ();

			// Loops until every request has a result, so it never ends if one creation never
			// yields a GameObject.
			if (m_finished == m_deps.Count)
				break;

			yield return null;
		}

		m_state = IWaitForLoad.STATE.LOADED;
		// The final yielded value is this object, so callers can read the results from it.
		yield return this;
	}

	public int GetDepsFinishedCount ()
	{
		int finishedCount = 0;

		foreach (ReqContext ctx in m_deps)
		{
			// Unity's object-to-bool test treats null or destroyed objects as unfinished. Caching
			// the result in ctx.xo lets later checks skip the wait.
			if (ctx.xo) {
				finishedCount++;
			}
			else if (ctx.wait.Value) {
				ctx.xo = ctx.wait.Value;
				finishedCount++;
			}
		}

		return finishedCount;
	}

	public override float progress
	{
		get
		{
			float value = 0f;

			switch (m_state)
			{
			case IWaitForLoad.STATE.UNLOADED:
				value = 0f;
				break;
			case IWaitForLoad.STATE.LOADING:
				if (count != 0) {
					// For example, 3 finished of 4 gives 0.75, and a count of 0 leaves 0.
					value = (float)m_finished / (float)count;
				}
				break;
			default:
				value = 1f;
				break;
			}

			return value;
		}
	}

	public int finished
	{
		get { return m_finished; }
	}

	public int count
	{
		get { return m_deps.Count; }
	}

	public List<ReqContext> GetResults ()
	{
		return m_deps;
	}
}
