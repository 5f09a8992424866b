// Stand-in for UnityEngine.YieldInstruction, Coroutine, WaitForSeconds/FixedUpdate/EndOfFrame, AsyncOperation, ResourceRequest (Unity engine); Engine resumes them.
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal string m_methodName;
        internal object m_wait;
        internal float m_resumeAt;
        internal int m_frame;
        internal bool m_done;
        internal Coroutine m_waiter;
        internal Coroutine() { }
        internal void Stop() { m_done = true; m_waiter = null; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_done;
        internal float m_progress;
        public bool isDone { get { return m_done; } }
        public float progress { get { return m_done ? 1f : m_progress; } }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        internal void Done() { m_done = true; m_progress = 1f; }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_asset;
        public Object asset { get { return m_asset; } }
    }
}
