// Replaces the UniWebView plug-in's web view with what src calls: it keeps url, toolbar, insets and shown state and the pages loaded; no page is fetched, so it raises none of its events itself.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public string url;
    public bool toolBarShow;
    public bool bouncesEnable;
    // Holds the UniWebViewEdgeInsets that src sets (that class lives in src, which this assembly cannot see).
    public object insets;
    public bool shown;
    public bool loading;
    public readonly List<string> history = new List<string>();

    public event Action<UniWebView, string> OnLoadBegin;
    public event Action<UniWebView, bool, string> OnLoadComplete;
    public event Func<UniWebView, bool> OnWebViewShouldClose;

    public void Load()
    {
        history.Add(url);
        loading = true;
    }

    public void Stop()
    {
        loading = false;
    }

    public void GoBack()
    {
        if (history.Count < 2)
            return;
        history.RemoveAt(history.Count - 1);
        url = history[history.Count - 1];
    }

    public void Show()
    {
        shown = true;
    }

    public void Hide()
    {
        shown = false;
    }

    public void ShowToolBar(bool animate)
    {
        toolBarShow = true;
    }

    public void HideToolBar(bool animate)
    {
        toolBarShow = false;
    }
}
