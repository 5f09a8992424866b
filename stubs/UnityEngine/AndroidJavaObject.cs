// Stand-in for UnityEngine.AndroidJavaObject (Unity's Android bridge): records every call into Java; only a device stand-in that fills `java` or `statics` answers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        // Every call made into Java, in order: "<class>.<method>(<args>)".
        public static readonly List<string> calls = new List<string>();
        // Static fields of Java classes by "<class>.<field>"; a device stand-in fills them.
        public static readonly Dictionary<string, object> statics = new Dictionary<string, object>();

        public readonly string className;
        // The Java side of this object (set by a device stand-in): answers its method calls; null answers nothing.
        public Func<string, object[], object> java;

        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        public void Call(string methodName, params object[] args) { Invoke(methodName, args); }
        public T Call<T>(string methodName, params object[] args)
        {
            object r = Invoke(methodName, args);
            return r is T ? (T)r : default(T);
        }
        public void CallStatic(string methodName, params object[] args) { Invoke(methodName, args); }
        public T GetStatic<T>(string fieldName)
        {
            object v;
            statics.TryGetValue(className + "." + fieldName, out v);
            return v is T ? (T)v : default(T);
        }
        public void Dispose() { }

        object Invoke(string methodName, object[] args)
        {
            calls.Add(className + "." + methodName + "(" + string.Join(", ", args ?? new object[0]) + ")");
            return java != null ? java(methodName, args) : null;
        }
    }
}
