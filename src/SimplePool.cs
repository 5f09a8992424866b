/*
 * Two stack-based pools for plain classes that reuse freed objects last in, first out, and build
 * new ones with the default constructor when empty. SimplePool resets objects through
 * IResetable.Reset on Free and runs its optional init action on every Allocate. SimplePool2 runs
 * its one optional action on both Allocate and Free.
 */
using System;
using System.Collections.Generic;

public class SimplePool<T> where T : class, IResetable, new() {
    Stack<T> m_cache;
    Action<T> m_initAction;

    public SimplePool(Action<T> initAction) {
        m_cache = new Stack<T>();
        m_initAction = initAction;
    }

    public SimplePool() {
        m_cache = new Stack<T>();
    }

    public T Allocate() {
        if (m_cache.Count > 0) {
            T t = m_cache.Pop();
            if (m_initAction != null) {
                m_initAction(t);
            }
            return t;
        }

        T newT = new T();
        if (m_initAction != null) {
            m_initAction(newT);
        }
        return newT;
    }

    /// <summary>
    /// Reset runs before stacking, and the init action runs again when the object is allocated
    /// again.
    /// </summary>
    public void Free(T obj) {
        obj.Reset();
        m_cache.Push(obj);
    }
}

public class SimplePool2<T> where T : class, new() {
    Stack<T> m_cache;
    Action<T> m_resetAction;

    public SimplePool2(Action<T> resetAction) {
        m_cache = new Stack<T>();
        m_resetAction = resetAction;
    }

    public SimplePool2() {
        m_cache = new Stack<T>();
    }

    public T Allocate() {
        if (m_cache.Count > 0) {
            T t = m_cache.Pop();
            if (m_resetAction != null) {
                m_resetAction(t);
            }
            return t;
        }

        T newT = new T();
        if (m_resetAction != null) {
            m_resetAction(newT);
        }
        return newT;
    }

    /// <summary>
    /// With an action set, a reused object goes through it twice: once here and again in Allocate.
    /// </summary>
    public void Free(T obj) {
        if (m_resetAction != null) {
            m_resetAction(obj);
        }
        m_cache.Push(obj);
    }
}
