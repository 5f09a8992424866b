/*
 * Adapts an Android SDK to the game. Login, pay and the Android call helpers come from
 * QuavenorSdkBridge. Social features are read from the server's "social_system" config block. A
 * small event-args type pairs a callback with JSON data.
 */
using System;
using System.Collections;
using UnityEngine;

//使用AndroidJavaClass类、AndroidJavaObject类、AndroidJavaProxy类和AndroidJavaRunnable类，可以来直接调用安卓原生类（Native Android）中继承的API，以达到在Unity 3D中调用安卓平台的API功能。

public class IxleroSdkAdapter : QuavenorSdkBridge, ISocialSystem
{
    private static IxleroSdkAdapter _instance = null;
    public static IxleroSdkAdapter Instance
    {
        get
        {
            // Created on first access by attaching the component to the shared SDK node, so every
            // caller gets that same component.
            if (_instance == null)
            {
                _instance = GlobalManager.sdk_node.CheckAddComponent<IxleroSdkAdapter>();
            }
            return _instance;
        }
    }

    public void OnLoginFB(JsonTree ps)
    {
    }
    JsonTree m_cfg;
    public IEnumerator StartInitSocial(JsonTree ps)
    {
        // Must complete before IsSupportShare or IsSupportInvite, which read m_cfg.
        m_cfg = ResourceManager.serverConfig.GetSubJsonTree("social_system");
        yield return null;
    }
    public IEnumerator Share(JsonTree info)
    {
        yield return null;
    }
    public IEnumerator Invite()
    {
        yield return null;
    }
    public bool IsSupportShare()
    {
        // Support means only that a matching config section exists.
        return m_cfg.GetSubJsonTree("share") != null;
    }
    public bool IsSupportInvite()
    {
        return m_cfg.GetSubJsonTree("invite") != null;
    }
    /// <summary>
    /// Skips the native exit call and goes straight to the game's own quit prompt.
    /// </summary>
    public override void exit()
    {
        onNo3rdExiterProvide("{}");
    }
}

public class StdEventArgs : EventArgs
{
    public StdCallbackFunc cb;
    /// <summary>
    /// Starts as JsonTree.Empty so data has a value when no JSON is supplied.
    /// </summary>
    public JsonTree data = JsonTree.Empty;
    public StdEventArgs(StdCallbackFunc cb, JsonTree data)
    {
        this.cb = cb;
        this.data = data;
    }
    public StdEventArgs()
    {
        this.data = JsonTree.Empty;
        this.cb = null;
    }
}
