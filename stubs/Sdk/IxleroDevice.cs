// Stand-in for the Android device with the Ixlero SDK (the Java side of UnityPlayer.currentActivity): runs runOnUiThread on the next frame and answers login/pay/logout/exit a few frames later through UnitySendMessage to /Root/Sdk.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class IxleroDevice
{
    // The account the SDK keeps signed in; made on the first login unless a test sets it.
    public static string userName;
    public static string uid;
    public static string token;  // a new one for each login
    public static string channelId = "ixlero";
    // Frames the SDK takes to answer.
    public static int answerFrames = 5;

    static readonly List<KeyValuePair<int, Action>> s_queue = new List<KeyValuePair<int, Action>>();
    static int s_frame;
    static Pump s_pump;

    // The device boots with the game's activity, which carries the SDK.
#pragma warning disable CA2255
    [ModuleInitializer]
    internal static void Boot()
    {
        var activity = new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
        activity.java = Activity;
        AndroidJavaObject.statics["com.unity3d.player.UnityPlayer.currentActivity"] = activity;
    }

    static object Activity(string method, object[] args)
    {
        string arg = args.Length > 0 ? args[0] as string : null;
        switch (method)
        {
            case "runOnUiThread":
                var run = (AndroidJavaRunnable)args[0];
                Post(1, () => run());
                break;
            case "login":
                if (string.IsNullOrEmpty(uid))
                {
                    uid = Guid.NewGuid().ToString("N").Substring(0, 16);
                    userName = "ix_" + uid.Substring(0, 8);
                }
                token = Guid.NewGuid().ToString("N");
                Answer("onLoginSuccess", "{\"user_name\":" + Str(userName) + ",\"uid\":" + Str(uid) + ",\"chanell_id\":" + Str(channelId) + ",\"token\":" + Str(token) + "}");
                break;
            case "pay":
                Answer("onPayFail", "{\"error\":\"unpaid\",\"order\":" + arg + "}");
                break;
            case "logout":
                Answer("onLogout", "{}");
                break;
            case "exit":
                Answer("onExit", "{}");
                break;
        }
        return null;
    }

    static string Str(string s) { return System.Text.Json.JsonSerializer.Serialize(s); }

    static void Answer(string method, string msg)
    {
        Post(answerFrames, () =>
        {
            var sdk = GameObject.Find("/Root/Sdk");
            if (sdk != null) sdk.SendMessage(method, msg);
        });
    }

    static void Post(int frames, Action action)
    {
        if (s_pump == null)
        {
            var go = new GameObject("IxleroDevice");
            UnityEngine.Object.DontDestroyOnLoad(go);
            s_pump = go.AddComponent<Pump>();
        }
        s_queue.Add(new KeyValuePair<int, Action>(s_frame + frames, action));
    }

    // Gives the device its frames.
    class Pump : MonoBehaviour
    {
        void Update()
        {
            s_frame++;
            var due = s_queue.FindAll(p => p.Key <= s_frame);
            s_queue.RemoveAll(p => p.Key <= s_frame);
            foreach (var p in due) p.Value();
        }
    }
}
