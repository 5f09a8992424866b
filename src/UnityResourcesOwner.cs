/*
 * Collects any number of Unity objects and destroys every one on Dispose; UnOwn empties the list
 * so that later Dispose calls leave them alive.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//通过这个类集中管理需要归其管理的资源(自动释放)
//比如一个资源池，通过这个类就可以在销毁或掉线时释放所有资源
public class UnityResourcesOwner<T> : IDisposable where T : UnityEngine.Object {
    
    List<T> m_resources = new List<T>();

    public virtual void Dispose() {
        foreach(T x in m_resources) {
            GameObject.Destroy(x);
        }
        m_resources.Clear();
    }

    public void Own(T res) {
        m_resources.Add(res);
    }

    public void UnOwn() {
        m_resources.Clear();
    }
}
