// Replacement for NGUI's EventDelegate: a callback kept in a List<EventDelegate> (onClick, onChange, onFinished…) and run by Execute.
using System.Collections.Generic;

public class EventDelegate
{
    public delegate void Callback();

    Callback m_callback;

    public EventDelegate(Callback call) { m_callback = call; }

    public bool Execute()
    {
        if (m_callback == null) return false;
        m_callback();
        return true;
    }

    // Runs every delegate of the list in order; a callback may change the list while it runs.
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count; ++i)
        {
            EventDelegate del = list[i];
            if (del != null) del.Execute();
        }
    }

    // Replaces the list's contents with the one callback.
    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        EventDelegate del = new EventDelegate(callback);
        list.Clear();
        list.Add(del);
        return del;
    }
}
