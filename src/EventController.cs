using System.Collections.Generic;
using UnityEngine;

// Events by name on one object (and the global ones on GlobalManager / UIMgr). Listeners are
// called in the order they were set. A listener is identified by its owner and its method (or,
// without an owner, by the delegate's target and method): setting it again replaces its callback
// instead of adding a second one. Listeners whose owner was destroyed are dropped, those whose
// owner is inactive skipped. Listeners added during a dispatch get the next event; those removed
// during a dispatch are not called.
public class EventController : MonoBehaviour
{
	class Listener
	{
		public MonoBehaviour owner;
		public bool hasOwner;
		public object key;
		public CsCallbackFunc cb;
		public bool removed;
	}

	Dictionary<string, List<Listener>> m_listeners = new Dictionary<string, List<Listener>>();

	public void SetEventListener(string name, MonoBehaviour owner, CsCallbackFunc cb)
	{
		List<Listener> list;
		if (!m_listeners.TryGetValue(name, out list))
		{
			list = new List<Listener>();
			m_listeners[name] = list;
		}
		object key = (owner != null) ? (object)owner : cb.Target;
		foreach (Listener l in list)
		{
			if (l.key == key && l.cb.Method == cb.Method)
			{
				l.cb = cb;
				return;
			}
		}
		Listener n = new Listener();
		n.owner = owner;
		n.hasOwner = ((object)owner != null);
		n.key = key;
		n.cb = cb;
		list.Add(n);
	}

	// Removes the listeners of this event with an equal callback; a null owner matches any owner.
	public void RemoveEventListener(string name, MonoBehaviour owner, CsCallbackFunc cb)
	{
		List<Listener> list;
		if (!m_listeners.TryGetValue(name, out list))
		{
			return;
		}
		for (int i = list.Count - 1; i >= 0; --i)
		{
			Listener l = list[i];
			if (l.cb == cb && ((object)owner == null || (object)l.owner == (object)owner))
			{
				l.removed = true;
				list.RemoveAt(i);
			}
		}
	}

	public void FireEvent(string name, JsonTree ps)
	{
		FireEvent(new XEvent(name, string.Empty, ps));
	}

	public void FireEvent(XEvent e)
	{
		List<Listener> list;
		if (!m_listeners.TryGetValue(e.name, out list) || list.Count == 0)
		{
			return;
		}
		Listener[] snapshot = list.ToArray();
		foreach (Listener l in snapshot)
		{
			if (l.removed)
			{
				continue;
			}
			if (l.hasOwner && l.owner == null)
			{
				l.removed = true;
				list.Remove(l);
				continue;
			}
			// A hidden owner (a screen not shown) hears nothing until it is shown again.
			if (l.hasOwner && !l.owner.gameObject.activeInHierarchy)
			{
				continue;
			}
			// One failing listener (e.g. a hidden screen's) must not stop the others.
			try { l.cb(e); } catch (System.Exception ex) { GlobalManager.LogException(ex); }
		}
	}

	// Fires prefix + "." + path for every entry of the tree, deepest first, then prefix itself with
	// the whole tree: {"n_cp": {"move_speed": 5}} under "property_change" fires
	// "property_change.n_cp.move_speed", "property_change.n_cp" and "property_change".
	public void FireEventTreeRecursive(JsonTree tree, string prefix)
	{
		foreach (KeyValuePair<string, object> kv in new List<KeyValuePair<string, object>>(tree))
		{
			string path = prefix + "." + kv.Key;
			JsonTree sub = kv.Value as JsonTree;
			if (sub != null)
			{
				FireEventTreeRecursive(sub, path);
			}
			else
			{
				FireEvent(path, JsonTree.Empty);
			}
		}
		FireEvent(prefix, tree);
	}
}
