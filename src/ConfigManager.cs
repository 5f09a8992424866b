/*
 * Loads JSON config scripts by name from text assets and caches the parsed trees in a static
 * dictionary. Each script is loaded on its first request. GetConfig marks whatever it returns as
 * frozen. A load that throws stores JsonTree.Empty under the name, so later lookups do not retry
 * it. ReloadConfig removes that marker before loading again. A reload of a script already cached
 * calls Replace on the existing tree rather than swapping the dictionary entry, so the cached
 * object stays the same. Awake only publishes the instance; the cache and accessors are static.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Engine/ConfigManager")]
public class ConfigManager : MonoBehaviour 
{
    private static ConfigManager _instane;
    public static ConfigManager instance{get{return _instane;}}

    private void Awake()
    {
        _instane = this;
    }




    private static Dictionary<string, JsonTree> m_scripts = new Dictionary<string, JsonTree>();

    /// <summary>
    /// Loads a fixed set of scripts up front. Scripts that are already cached are skipped.
    /// </summary>
    public void Preload()
    {
        __CheckLoad("levels"); 
        __CheckLoad("object"); 
        __CheckLoad("soul_equip_star_level"); 
        __CheckLoad("item"); 
        __CheckLoad("skill");
        __CheckLoad("memory");
        __CheckLoad("effect_flow_tip");
    }

    static JsonTree m_misc;
    static JsonTree m_formula;

    /// <summary>
    /// misc and formula are fetched once and then held in static fields. currency is looked up on
    /// every access.
    /// </summary>
    static public JsonTree misc
    {
        get
        {
            if (m_misc == null)
                m_misc = ConfigManager.GetConfig("misc");
            return m_misc;
        }
    }

    static public JsonTree formula
    {
        get
        {
            if (m_formula == null)
                m_formula = ConfigManager.GetConfig("formula");
            return m_formula;
        }
    }

    static public JsonTree currency
    {
        get
        {
            return ConfigManager.GetConfig("currency");
        }
    }

    static public void ReloadConfig(string scriptName)
    {
        JsonTree old;
        // Only the Empty failure marker is removed. A tree that loaded well stays cached, so
        // LoadJsonScript refreshes it in place through Replace.
        if (m_scripts.TryGetValue(scriptName, out old) && old == JsonTree.Empty)
            m_scripts.Remove(scriptName);
        LoadJsonScript(scriptName);
    }

    static public JsonTree GetConfig(string scriptName, int key)
    {
        // Integer keys are looked up as strings, so 1001 becomes "1001".
        return GetConfig(scriptName, key.ToString());
    }  
    static public JsonTree GetConfig(string scriptName, string key)
    {
        __CheckLoad(scriptName);
        JsonTree _retValue;
        if (m_scripts.TryGetValue(scriptName, out _retValue))
        {
            // Returns null when the script is not cached or the key is missing.
            JsonTree _subTree = _retValue.GetSubJsonTree(key);
            if (_subTree != null)
                _subTree.frozen = true;
            return _subTree;
        }

        return null;
	}

    static public JsonTree GetConfig(string scriptName)
    {
        __CheckLoad(scriptName);
        JsonTree _retValue;
        if (m_scripts.TryGetValue(scriptName, out _retValue) == true)
        {
            if (_retValue != null)
                _retValue.frozen = true;
            return _retValue;
        }

        return null;
    }

    static private void __CheckLoad(string name)
    {
        if (m_scripts.ContainsKey(name))
            return;

        LoadJsonScript(name);
    }

    static public bool LoadJsonScript(string _name)
    {
        string name = string.Empty;
        try
        {
            // Directory and extension are stripped, so "configs/skill.json" becomes "skill".
            name = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileName(_name));
			// The cached TextAsset is discarded first, so a reload reads the asset again.
			ResourceManager.DestroyAssetCache<TextAsset>(name);
            var txt = ResourceManager.LoadTextAsset(name);
			
			
            JsonTree _tree = new JsonTree();
            // A parse failure returns false without caching anything, so the next request tries to
            // load again.
            if (_tree.SetJsonString(txt) == false)
            {
                Debug.LogError("fail to parse json " + name);
                return false;
            }

            JsonTree old = null;
            if (m_scripts.TryGetValue(name, out old))
            {
                old.Replace(_tree);
                Debug.Log("reload script " + name);
            }
            else
                m_scripts[name] = _tree;
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
            // A throwing load is remembered as Empty, which __CheckLoad treats as already loaded.
            m_scripts[name] = JsonTree.Empty;

            return false;
        }

        return true;
    }
}
