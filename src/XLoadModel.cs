/*
 * Loads a prefab asynchronously through ObjectBuilder, scales it uniformly, creates a "shadow"
 * prefab as its child, then runs the callback and sets the state to LOADED. Cancel can be called
 * at any point. StartLoad checks the flag after each wait, destroys whatever that wait produced,
 * and moves to UNLOADED.
 */
using UnityEngine;

public class XLoadModel : IWaitForLoad
{
	string m_resPath;
	float m_scale;
	bool m_cancelled = false;
	EventDelegate.Callback m_cb;
	UnityResourceOwner<GameObject> m_object = new UnityResourceOwner<GameObject> ();

	public XLoadModel ()
	{
	}

	public XLoadModel (string res_path, float scale, EventDelegate.Callback cb)
	{
		m_resPath = res_path;
		m_scale = scale;
		m_cb = cb;
	}

	public GameObject value {
		get {
			return m_object.value;
		}
	}

	public void Cancel ()
	{
		m_cancelled = true;
		m_object.Dispose ();
	}

	public override System.Collections.IEnumerator StartLoad ()
	{
		m_state = IWaitForLoad.STATE.LOADING;
		var w = ObjectBuilder.instance.StartCoroutine<GameObject> (ObjectBuilder.instance.CreatePrefabAsync (null, m_resPath, Vector3.zero, Quaternion.identity));
		yield return w.coroutine;
		// The flag is checked only after the wait because the creation already in flight cannot be
		// stopped. The new object is not owned yet, so the Dispose inside Cancel does not reach it
		// and it must be destroyed here.
		if (m_cancelled) {
			m_state = IWaitForLoad.STATE.UNLOADED;
			Object.Destroy (w.Value);
			yield break;
		}
		m_object.Own (w.Value);
		if (m_object.value == null)
			yield break;
		m_object.value.SetScale (new Vector3 (m_scale, m_scale, m_scale));
		w = ObjectBuilder.instance.StartCoroutine<GameObject> (ObjectBuilder.instance.CreatePrefabAsync (m_object.value, "shadow", Vector3.zero, Quaternion.identity));
		yield return w.coroutine;
		if (m_cancelled) {
			m_state = IWaitForLoad.STATE.UNLOADED;
			Object.Destroy (w.Value);
			m_object.Dispose ();
			yield break;
		}
		if (m_cb != null)
			m_cb ();
		m_state = IWaitForLoad.STATE.LOADED;
		yield return 0;
	}
}
