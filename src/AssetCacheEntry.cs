/*
 * Holds one cached asset together with the time it was created; Dispose drops only this reference
 * to the asset.
 */
using System;
using UnityEngine;
using Object=UnityEngine.Object;

internal class AssetCacheEntry : IDisposable
{
    // assets
    public Object obj;
    public float touchTime;

    public AssetCacheEntry(UnityEngine.Object obj)
    {
        this.obj = obj;
        touchTime = Time.time;
    }

    public void Dispose()
    {
        obj = null;
    }

}
