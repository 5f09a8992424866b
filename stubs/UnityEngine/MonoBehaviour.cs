// Stand-in for UnityEngine.MonoBehaviour (Unity engine): scripts; coroutines and Invoke are run by Engine each frame.
using System;
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {

        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.FindMethod(GetType(), methodName, value == null ? 0 : 1) ?? Engine.FindMethod(GetType(), methodName, 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var e = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }) as IEnumerator;
            return Engine.StartCoroutine(this, e, methodName);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.m_owner == this) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in Engine.CoroutinesOf(this)) if (c.m_routine == routine) c.Stop(); }
        public void StopCoroutine(string methodName) { foreach (var c in Engine.CoroutinesOf(this)) if (c.m_methodName == methodName) c.Stop(); }
        public void StopAllCoroutines() { foreach (var c in Engine.CoroutinesOf(this)) c.Stop(); }

        public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { Engine.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }
        public bool IsInvoking() { return Engine.IsInvoking(this, null); }
        public bool IsInvoking(string methodName) { return Engine.IsInvoking(this, methodName); }
    }
}
