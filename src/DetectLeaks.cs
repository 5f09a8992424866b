/*
 * Debug helper for looking for leaked Unity objects. Start loads and instantiates a test prefab
 * and loads an audio clip, and the first OnGUI call destroys that instance. Every OnGUI call then
 * counts all loaded objects by type and shows the counts on screen. A context menu entry unloads
 * unused assets, collects garbage, and logs every GameObject with its parent chain.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using System.Collections.Generic;

public class DetectLeaks : MonoBehaviour 
{
    GameObject m_go;

    public AudioClip m_clip;
	void Start () 
    {
         Object p = Resources.Load("bahamute");
         m_go = Object.Instantiate(p) as GameObject;

         m_clip = Resources.Load("bahamute_s_attack1") as AudioClip;
        
	}

    void OnGUI()
    {
        if(m_go != null)
        {
            Object.Destroy(m_go);
            m_go = null;
        }


        // The count is rebuilt on every OnGUI call, which Unity can invoke several times per
        // frame.
        Object[] all = Resources.FindObjectsOfTypeAll(typeof(Object));
        Dictionary<string, int> dict = new Dictionary<string, int>();
        foreach(var v in all)
        {
            string key = v.GetType().ToString();
            if(dict.ContainsKey(key))
            {
                dict[key] = dict[key]+1; 
            }
            else
            { 
                dict[key] = 1;
            }
        }
        List<KeyValuePair<string, int>> list = new List<KeyValuePair<string, int>>(dict);
        list.Sort(delegate(KeyValuePair<string, int> firstPair,
                           KeyValuePair<string, int> nextPair)
        { 
             // The arguments are compared in swapped order, so type names are listed in reverse
             // alphabetical order.
             return nextPair.Key.CompareTo(firstPair.Key); 
        }); 
        foreach(var v in  list)
        {
            GUILayout.Label(v.Key + ": " + v.Value);
        }
    }


    [ContextMenu("Print Mem")]
    void Print()
    {
        StartCoroutine(__Print());
    }

    IEnumerator __Print()
    {
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        // Objects are gathered only at the end of the frame in which the unload and the collection
        // were started.
        yield return new WaitForEndOfFrame();
        Object[] objects = Resources.FindObjectsOfTypeAll(typeof(Object));
        PrintMemory(objects);
    }

    static void PrintMemory(Object[] objs)
    {
        List<string> list = new List<string>();
        StringBuilder sb = new StringBuilder();
        foreach (var obj in objs)
        {
            // Components are skipped and only GameObjects are added to the list, so other object
            // types never appear in the log.
            if (obj is Component)
                continue;

            if (obj is GameObject)
            {
                var go = obj as GameObject;
                sb.Remove(0, sb.Length);
                sb.Append(go.name);
                // Appends each ancestor after the object's own name, so Hand under Arm under Body
                // is logged as Hand-Arm-Body.
                for (Transform t = go.transform.parent; t != null; t = t.parent)
                {
                    sb.Append("-");
                    sb.Append(t.name);
                }
                list.Add(sb.ToString());
                continue;
            }
        }

        list.Sort(delegate(string o1, string o2){
            return o1.CompareTo(o2);
        });

        foreach (var n in list)
        {
            Debug.Log(n);
        }
    }
}
