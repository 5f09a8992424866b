/*
 * Base for UI components, giving name-based lookups of child objects and widgets that return null
 * instead of throwing when something is absent. Plain names are searched recursively once and then
 * cached, while slash-separated paths are resolved again on each call.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


public class XUIBehaviour : XSmartBehaviour
{
    public delegate void BoolDelegate(bool state);
	
	public XUIBehaviour()
	{
		
	}
	
	protected int m_initDepth = 0;
	
	/// <summary>
	/// depth when created
	/// </summary>
	/// <value>
	/// The init depth.
	/// </value>
	public int initDepth
	{
		get { return m_initDepth; }
	}

    protected UILabel xLabel(string name)
    {
        UILabel _lbl = null;
        try
        {
            _lbl = xWidget<UILabel>(name);
        }
        catch
        {
            _lbl = null;
        }
        return _lbl;
    }

    protected UIButton xButton(string name)
    {
        UIButton _btn = null;
        try
        {
            _btn = xWidget<UIButton>(name);
        }
        catch
        {
            _btn = null;
        }
        return _btn;
    }

    protected T xWidget<T>(string name) where T : UnityEngine.Component
    {
        try
        {
            // GetComponentInChildren lets the component sit on the named object or on any of its
            // descendants.
            GameObject _go = xSubObject(name);
            if (_go)
            {
                return _go.GetComponentInChildren<T>();
            }
            else
            {
                return null;
            }
        }
        catch
        {
            return null;
        }
    }
	
	protected GameObject xSubObject(string name)
	{
		bool bHavePath	  = (name.IndexOf ("/") != -1);
		
		if (bHavePath == false)
		{
			GameObject go = null;
			m_objectCache.TryGetValue(name, out go);
			// Unity's null test also treats destroyed objects as null, so a missing or destroyed
			// cached entry triggers a fresh search.
			if (go == null)
			{
				go = this.gameObject.FindSubObjectRecursive(name);
				m_objectCache[name] = go;
			}
			return go;
		}
		else
		{
			// For "A/B/C", A is found anywhere below this object, then B must be a direct child of
			// A and C a direct child of B; any miss returns null.
			string [] objects = name.Split ("/"[0]);
			GameObject rootObject = this.gameObject.FindSubObjectRecursive (objects [0]);

			if (rootObject == null)
			{
				return null;
			}
			
			for (int i = 1; i < objects.Length; ++i)
			{
				rootObject = rootObject.FindSubObject (objects [i]);

				if (rootObject == null)
				{
					return null;
				}
			}
			
			return rootObject;
		}
	}

	/// <summary>
	/// Keyed by plain name only; path lookups bypass this cache.
	/// </summary>
	private Dictionary<string, GameObject> m_objectCache = new Dictionary<string, GameObject>();
}
