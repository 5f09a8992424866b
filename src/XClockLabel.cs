using UnityEngine;

public class XClockLabel : MonoBehaviour {
   
    UILabel m_label;

    // Use this for initialization
    void Start () 
    {
        m_label = GetComponent<UILabel>();
    }

    // Update is called once per frame
    void Update () 
    {
        if (m_label != null)
        {
            System.DateTime dt = System.DateTime.Now;
            // Local time as hours, minutes and seconds, each two digits, e.g. 09:05:03.
            string text = string.Format("{0:D2}:{1:D2}:{2:D2}", dt.Hour, dt.Minute, dt.Second);
            m_label.text = text;
        }
    }
}
