// Replaces the iTween plug-in with what src calls: iTween.Hash and iTween.MoveTo (to "position" or along "path", by "time" or "speed", linear, "oncomplete" message) on simulated time.
using System.Collections;
using UnityEngine;

// Added to the moved object by MoveTo; moves it in world space each frame and removes itself at the end.
public class iTween : MonoBehaviour
{
    public enum EaseType { linear }

    Vector3[] m_points;
    float[] m_lengths;
    float m_time;
    float m_elapsed;
    string m_onComplete;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable h = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
            h[args[i]] = args[i + 1];
        return h;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        // A new move replaces one still running on the object.
        foreach (iTween old in target.GetComponents<iTween>())
        {
            old.enabled = false;
            Destroy(old);
        }

        Vector3 from = target.transform.position;
        Vector3[] pts;
        if (args["path"] is Vector3[] path)
        {
            pts = new Vector3[path.Length + 1];
            pts[0] = from;
            path.CopyTo(pts, 1);
        }
        else
            pts = new[] { from, args["position"] is Vector3 p ? p : from };

        iTween tw = target.AddComponent<iTween>();
        tw.m_points = pts;
        tw.m_lengths = new float[pts.Length];
        for (int i = 1; i < pts.Length; i++)
            tw.m_lengths[i] = tw.m_lengths[i - 1] + Vector3.Distance(pts[i - 1], pts[i]);
        float total = tw.m_lengths[pts.Length - 1];
        if (args.ContainsKey("speed"))
            tw.m_time = total / System.Convert.ToSingle(args["speed"]);
        else
            tw.m_time = args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : 1f;
        tw.m_onComplete = args["oncomplete"] as string;
    }

    void Update()
    {
        m_elapsed += Time.deltaTime;
        float t = m_time > 0f ? Mathf.Clamp01(m_elapsed / m_time) : 1f;
        float total = m_lengths[m_lengths.Length - 1];
        float d = t * total;
        int i = 1;
        while (i < m_points.Length - 1 && m_lengths[i] < d)
            i++;
        float seg = m_lengths[i] - m_lengths[i - 1];
        transform.position = Vector3.LerpUnclamped(m_points[i - 1], m_points[i], seg > 0f ? (d - m_lengths[i - 1]) / seg : 1f);
        if (t < 1f)
            return;
        Destroy(this);
        if (!string.IsNullOrEmpty(m_onComplete))
            gameObject.SendMessage(m_onComplete, SendMessageOptions.DontRequireReceiver);
    }
}
