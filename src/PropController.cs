/*
 * Stores an object's properties in a JsonTree and announces changes through the EventController on
 * the same GameObject, using event names of the form property_change.<path>. The typed setters
 * write only when the value differs and then, unless told not to, fire the event for that path.
 * UpdatePropertySet applies a batch without events and then fires one recursive event for the
 * whole batch. Listeners register on the same names, or on property_change alone when the path is
 * empty. Getters read straight from the tree, and GetHero fills in a missing prototype from
 * config.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("Engine/PropController")]
public class PropController : XSmartBehaviour
{
    EventController m_eventCtrl;
    /// <summary>
    /// Starts as an empty tree so getters and setters work before SetJson is called; SetJson
    /// replaces this reference with the tree it is given.
    /// </summary>
    JsonTree m_jsonTree = new JsonTree();

    override protected void OnStart()
    {
        base.OnStart();
        m_eventCtrl = gameObject.GetComponent<EventController>();
    }

    override protected void OnFrameUpdate()
    {
        base.OnFrameUpdate();
    }

    public void SetJson(JsonTree cfg)
    {
        m_jsonTree = cfg;
    }

    public JsonTree __GetJsonTree()
    {
        return m_jsonTree;
    }
    
    // fire event when value change, default not, because..., 
    // it's better to create several interface to handle the problem.
    public void SetString(string path, string value, bool fireEvent = true)
    {
        // The write and the event happen only on a change, so setting a property to its current
        // value fires nothing.
        string old = m_jsonTree.GetString(path);
        if( old != value )
        {
            m_jsonTree.SetString(path, value);
            if(fireEvent) FirePropertyChangeEvent(path); 
        }
    }
    
    public void SetInt(string path, int value, bool fireEvent = true)
    {
        int old = m_jsonTree.GetInt(path);
        if( old != value )
        {
            m_jsonTree.SetInt(path, value);
            if(fireEvent) FirePropertyChangeEvent(path); 
        }
    }

    public void SetFloat(string path, float value, bool fireEvent = true)
    {
        float old = m_jsonTree.GetFloat(path);
        if( old != value )
        {
            m_jsonTree.SetFloat(path, value);
            if(fireEvent) FirePropertyChangeEvent(path); 
        }
    }

    public void SetBool(string path, bool value, bool fireEvent = true)
    {
        bool old = m_jsonTree.GetBool(path);
        if( old != value )
        {
            m_jsonTree.SetBool(path, value);
            if(fireEvent) FirePropertyChangeEvent(path); 
        }
    }

    /// <summary>
    /// Unlike the typed setters, this method and SetJson(path, value, fireEvent) write and fire
    /// without comparing to the old value, and fireEvent has no default here.
    /// </summary>
    public void SetTime(string path, DateTime value, bool fireEvent)
    {
        m_jsonTree.SetTime(path, value);
        if(fireEvent) FirePropertyChangeEvent(path); 
    }

    public void SetJson(string path, string value, bool fireEvent)
    {
        m_jsonTree.SetJsonString(path, value);
        if(fireEvent) FirePropertyChangeEvent(path); 
    }

    public void SetObject(string path, object value, bool fireEvent)
    {
        // The != operator on object compares references, so equal numbers boxed separately count
        // as a change and are rewritten, while passing the same instance again does not.
        object old = m_jsonTree.GetObject(path);
        if( old != value )
        {
            m_jsonTree.SetObject(path, value);
            if(fireEvent) FirePropertyChangeEvent(path); 
        }
    }
    
    public void SetSubJsonTree(string path, JsonTree value, bool fireEvent)
    {
        JsonTree old = m_jsonTree.GetSubJsonTree(path);
        if (old != value )
        {
            m_jsonTree.SetSubJsonTree(path, value);
            if(fireEvent) FirePropertyChangeEvent(path);
        }
    }
    
    public void SetPrototype(JsonTree proto)
    {
        m_jsonTree.prototype = proto;
    }
    

    // assign a path will fire an event...
    public void FirePropertyChangeEvent(string path)
    {
        // if we dont' care more details... don't send any params.. just return empty JsonTree....
        string eventName = "property_change." + path;
        // A value set before OnStart (ObjectBuilder sets "camp" at once) still finds the controller.
        if (m_eventCtrl == null) m_eventCtrl = gameObject.GetComponent<EventController>();
        m_eventCtrl.FireEvent(eventName, JsonTree.Empty); 
    }

    // add a set => {old_value => new_value}
    public void FirePropertyChangeEvent(JsonTree  events)
    {
        // Uses m_eventCtrl as set in OnStart or by the single-path overload, and expands the
        // change tree recursively under the property_change prefix.
        m_eventCtrl.FireEventTreeRecursive(events, "property_change"); 
    }


    public void FirePropertyChangeEvent(string path, JsonTree p)
    {
        string eventName = "property_change." + path;
        m_eventCtrl.FireEvent(eventName, p);
    }

    public void SetPropertyChangeEventListener(string path, MonoBehaviour b, CsCallbackFunc func)
    {
        string eventName = "property_change";
        // An empty path listens on property_change alone, while the path hp listens on
        // property_change.hp.
        if (path != string.Empty)
            eventName = eventName + "." + path;
        
        
        // Registers through gameObject.GetEventController() rather than through the cached
        // m_eventCtrl.
        gameObject.GetEventController().SetEventListener(eventName, b, func);

    }

    public string GetString(string path)
    {
        return m_jsonTree.GetString(path);
    }
    
    public string GetString(string path, string def)
    {
        return m_jsonTree.GetString(path, def);
    }
    
    public int GetInt(string path)
    {
        return m_jsonTree.GetInt(path);
    }
    public int GetInt(string path, int def)
    {
        return m_jsonTree.GetInt(path, def);
    }

    public float GetFloat(string path)
    {
        return m_jsonTree.GetFloat(path);
    }
    
    public float GetFloat(string path, float def)
    {
        return m_jsonTree.GetFloat(path, def);
    }

    public bool GetBool(string path)
    {
        return m_jsonTree.GetBool(path);
    }

    public bool GetBool(string path, bool def)
    {
        return m_jsonTree.GetBool(path, def);
    }
    
    public System.DateTime GetTime(string path)
    {
        return m_jsonTree.GetTime(path);
    }
    
    public string GetJson(string path)
    {
        return m_jsonTree.GetJson(path);
    }

    public object GetObject(string path)
    {
        return m_jsonTree.GetObject(path);
    }
    
    public JsonTree GetSubJsonTree(string path)
    {
        return m_jsonTree.GetSubJsonTree(path);
    }

    // 更新多个值， 如果value == null 则相当于删除，然后一次性抛出property整体修改事件。
    public void UpdatePropertySet(JsonTree change_set)
    {
        if (change_set == null)
            return;
        
        JsonTree changed = new JsonTree();
        
        List<string> removed = new List<string>();
        // Each pair is handled on its own: a non-null value is written with events off, a null
        // value is queued for removal, and every key goes into changed with its new value, null
        // included. For {hp: 10, buff: null}, hp is set, buff is removed after the loop, and one
        // event carries both keys.
        foreach (var v in change_set)
        {
            if (v.Value == null)
                removed.Add(v.Key);
            else
                SetObject(v.Key, v.Value, false);
            
            changed.SetObject(v.Key, v.Value);
        }

        foreach (var k in removed)
            m_jsonTree.Remove(k);
        FirePropertyChangeEvent(changed);
    }

    public JsonTree GetHero(string uid)
    {
        JsonTree ht = GetSubJsonTree("hero." + uid);
        // A hero entry with no prototype gets one from the object config, keyed by the entry's own
        // id field; for example, uid 42 reads hero.42 and looks up that entry's id.
        if (ht.prototype == null)
        {
            // try to reset prototype..
            ht.prototype = ConfigManager.GetConfig("object", ht.GetString("id"));
        }
        return ht;
    }

    // true => mainActor is opposite to other
    public bool IsEnemyHero(GameObject hero)
    {
        // Two heroes count as enemies whenever their camp strings differ.
        return this.GetString("camp") != hero.GetPropController().GetString("camp");
    }

    [ContextMenu("Show JsonTree")]
    void ShowJsonTree()
    {
        Debug.Log(m_jsonTree.ToString());
    }

    [ContextMenu("Is MainActor Hero")]
    void TestShowCamp()
    {
        // Logs both player camps of the current battle next to this object's camp so they can be
        // compared by eye.
        Debug.Log(GlobalManager.instance.currentBattleState.aPlayerCamp);
        Debug.Log(GlobalManager.instance.currentBattleState.bPlayerCamp);
        Debug.Log(GetString("camp"));
    }
}
