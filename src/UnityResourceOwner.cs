/*
 * Holds at most one Unity object and destroys it on Dispose or when Own replaces it; UnOwn forgets
 * it without destroying it.
 */
using UnityEngine;
using System;

//通过这个类集中管理需要归其管理的资源(自动释放)
//比如一个资源池，通过这个类就可以在销毁或掉线时释放所有资源
public class UnityResourceOwner<T> : IDisposable where T : UnityEngine.Object {
    
    T m_resource;

    public T value {
        get { return m_resource; }
    }

    public virtual void Dispose() {
        // Unity's object truth test is false for null and for destroyed objects, so a repeat
        // Dispose does nothing.
        if(m_resource) {
            UnityEngine.Object.Destroy(m_resource);
            m_resource = null;
        }
    }

    public void Own(T res) {
        Dispose();
        m_resource = res;
    }

    public void UnOwn() {
        m_resource = null;
    }
}
