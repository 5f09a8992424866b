/*
 * Manages the NGUI panels under the UI root through one shared instance. Start registers the
 * panels already under the root in a map keyed by name and hides them. ShowUI loads any missing
 * panel from a "UI/<name>" prefab, hides the full-screen or mutex rivals, animates the panel in,
 * and fires a "ui_show." or "ui_restore." event through the EventController once the panel's XUI
 * has finished starting. Before each show, a recently-used list destroys inactive panels once it
 * holds more than a cache count, which Start derives from the global cache interval. The remaining
 * members are static helpers for panel and widget depth, camera coordinate conversion, tween
 * effects, message boxes and currency checks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//UIManager描述对象
public class UIMgr
{
    /// <summary>
    /// The constructor does nothing, so the shared instance has no event service, no registered
    /// panels and the default cache count until Start is called.
    /// </summary>
    public UIMgr()
    {


    }

    public void Start()
    {
        // 设置固定尺寸
        UIRoot root = uiRoot.GetComponentInChildren<UIRoot>();
        // The float-to-int casts truncate any fraction, so with the default design size the root
        // is fixed at 1280 by 800 and NGUI scales layouts from that size.
        root.manualHeight = (int)desktopSize.y;
        root.manualWidth = (int)desktopSize.x;

        // 不允许休眠
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // 注册屏幕变化的回调函数
        UICamera.onScreenResize += ScreenSizeChanged;

        // Panels already under the root are registered by GameObject name and hidden. The camera,
        // HUD, resources and shade nodes stay out of the map, so full-screen hiding, mutex hiding
        // and trimming never touch them. Only the resources node is also hidden.
        IEnumerable<GameObject> subUIs = uiRoot.GetSubObjects();
        foreach (GameObject ui in subUIs) {
            if (ui.name != "Camera" && ui.name != "hudRoot" && ui.name != "Resources" && ui.name != "ScreenModalShade")
            {
                m_uiMap[ui.name] = ui;
                ui.SetActive(false);
            }
            if (ui.name == "Resources")
            {
                ui.SetActive(false);
            }
        }

        // The cache grows with the clear interval and is capped at 20. An interval of 0 gives 10,
        // an interval of 30 gives 10 × 1.25 = 12.5, truncated to 12, and 120 or more gives 20.
        s_uiCacheCount = (int)(10f * (1 + GlobalManager.defaultCacheClearInterval / 120f));
        if (s_uiCacheCount > 20)
            s_uiCacheCount = 20;
        Debug.Log("ui cache count " + s_uiCacheCount);
        // eventService is assigned only here, so ShowUI events and every message-box helper need
        // Start to have run first.
        eventService = uiRoot.CheckAddComponent<EventController>();
    }

    public bool IsUIActive(string name)
    {
        // The result is true only when the panel is registered and its own active flag is set.
        // Whether its parents are active is not checked.
        bool active = true;

        GameObject ui = FindUI(name);
        if (ui == null)
        {
            return false;
        }

        return ui.activeSelf == active;
    }

    /// <summary>
    /// start执行完之后才返回为true
    /// </summary>
    /// <param name="ui"></param>
    /// <returns></returns>
    public bool IsUIStarted(GameObject ui)
    {
        // This needs an XUI component on the panel, and a hidden panel reports false even if its
        // Start already ran.
        if (ui != null)
        {
            if (ui.activeSelf)
            {
                if (ui.GetComponent<XUI>().isStarted)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// 显示制定名字的UI面板
    /// </summary>
    /// <param name="name">面板名字</param>
    /// <returns></returns>
    public GameObject ShowUI(string name)
    {
        return this.ShowUI(name, JsonTree.Empty);
    }
    public GameObject ShowUI(string name, JsonTree ps)
    {
        return this.ShowUI(name, ps, false);
    }
    /// <summary>
    /// isRestore only chooses which event name is fired. Every other step is the same as for a
    /// first show.
    /// </summary>
    public GameObject ShowUI(string name, JsonTree ps, bool isRestore)
    {
        try 
        {
            // Trimming runs before the lookup, so a panel that is inactive and among the oldest
            // entries can be destroyed here and then rebuilt from its prefab a few lines below.
            this.FreeNotActivateUIResource();
            //1. 尝试获取已经创建的UI
            GameObject ui = FindUI(name);
            // NOTE：这里看起来会有无限创建的可能性，但由于UI本身有cache，所以应该不会
            if (ui == null)
            {
                ui = GlobalManager.CreatePrefab(uiRoot, "UI/" + name);
                if (!ui)
                {
                    Debug.LogError("fail to create ui " + name);
                    return null;
                }
                ui.name = name;
                // FindUI just returned null for this name, so the key is absent and Add cannot hit
                // a duplicate.
                m_uiMap.Add(name, ui);
            }
            // The panel is moved to the end of the list, so the end always holds the most recently
            // shown panel and trimming starts from index 0.
            this.AddUIRecentlyUse(ui);
            //2. 获取XUI组建
            XUI xui = ui.GetComponent<XUI>();
            // When XUI is missing, the panel stays registered and in the recent list but is never
            // activated.
            if (xui == null)
            {
                Debug.LogError("ui have no xui component, uiname:" + name);
                return null;
            }
            //3. 根据XUI的类型检查互斥UI，全屏界面自动隐藏所有UI
            if (xui.uiType == XUI.UI_TYPE.FULL_SCREEN || xui.uiType == XUI.UI_TYPE.FULL_SCREEN_TAB)
            {
				// Every other registered panel is hidden, whatever its own type. This includes
				// panels without an XUI, because SetActiveUI then falls back to a plain
				// deactivate.
				foreach (KeyValuePair<string, GameObject> pair in m_uiMap) {
					GameObject otherUI = pair.Value;
					XUI desc = otherUI.GetComponent<XUI>();

					if (otherUI != ui) 
					{
                        // 隐藏其他ui
                        // 这些隐藏的UI不会主动管理，他们的回退需要通过外界接口，比较危险
						SetActiveUI(otherUI, false);
					}
				}
			}
			else if( !string.IsNullOrEmpty(xui.mutexGroup))
			{
				// Only panels that share this panel's non-empty mutex group are hidden. Panels
				// without an XUI are skipped.
				foreach( var pair in m_uiMap )
				{
					GameObject other = pair.Value;
					XUI other_desc = other.GetComponent<XUI>();

					if( other_desc == null )
						continue;

					if (other_desc == xui )
						continue;

					if (xui.mutexGroup != other_desc.mutexGroup)
						continue;

                    SetActiveUI(other, false);
				}
			}

			// The panel is activated only after its rivals are hidden, so a full-screen panel
			// never ends up hidden by its own loop.
			SetActiveUI(ui, true);
			// The record stores the panel together with its parameters. CloseUI removes it, while
			// SystemCloseUI leaves it in place.
			if(xui.isNeedGoBack)
			{
				UIOpenRecordMgr.instance.AddUIRecord(ui, ps);
			}

			// Until the XUI reports init over, the event is deferred to its start callback, so
			// listeners always see a started panel. For example, showing "MessageBox" fires
			// "ui_show.MessageBox" with ps.
			if(!xui.IsInitOver())
			{
				if(isRestore)
				{
					xui.SetStartCallback(()=>
					{
						UIMgr.instance.eventService.FireEvent("ui_restore." + ui.name, ps);
					});
				}
				else
				{
					xui.SetStartCallback(()=>
					{
						UIMgr.instance.eventService.FireEvent("ui_show." + ui.name, ps);
					});
				}
			}
			else
			{
				if(isRestore)
				{
					UIMgr.instance.eventService.FireEvent("ui_restore." + ui.name, ps);
				}
				else
				{
					UIMgr.instance.eventService.FireEvent("ui_show." + ui.name, ps);
				}
			}

			return ui;
		} 
        catch (System.Exception ex) 
        {
			// Any failure is logged twice, first the original exception and then one that carries
			// the panel name, and the caller gets null.
			GlobalManager.LogException(ex);
            GlobalManager.LogException(new System.Exception("error , ui name:" + name));
            return null;
		}
    }

	/// <summary>
	/// The single-argument overload passes empty parameters and never restores.
	/// </summary>
	public IEnumerator ShowUIAsync(string name)
	{
		return ShowUIAsync(name, JsonTree.Empty);
	}

	/// <summary>
	/// This coroutine shows the panel, then polls every 0.1 seconds until its XUI finishes init. It
	/// ends early if the panel is destroyed or hidden, and at once if ShowUI returned null.
	/// </summary>
	public IEnumerator ShowUIAsync(string name, JsonTree ps, bool restore=false)
	{
		GameObject ui = this.ShowUI(name, ps, restore);
		if( ui != null)
		{
			GlobalManager.Assert(ui.activeSelf);
			while( ! ui.GetComponent<XUI>().IsInitOver() )
			{
				yield return new WaitForSeconds(0.1f);

				// Unity's overloaded equality makes a destroyed GameObject compare equal to null,
				// which is why this check catches panels freed while waiting.
				if(ui == null || !ui.activeSelf)
				{
					yield break;
				}
			}
		}
	}

	/// <summary>
	/// Animation is used only when the panel has an XUI with a topFrame. Otherwise, and for any
	/// mode other than SCALE or ALPHA, activation switches instantly.
	/// </summary>
	private void SetActiveUI(GameObject ui, bool active)
	{
		XUI desc = ui.GetComponent<XUI>();
		if(desc != null && desc.topFrame != null)
		{
			if(desc.animationMode == XUI.ANIMATION_MODE.SCALE)
			{
                var activeScale = Vector3.one;
                var deactiveScale = new Vector3(0.2f,0.2f);

				// On hide, the panel is deactivated only when the tween ends, so for 0.15 seconds
				// (0.3 in alpha mode) it still reports active to IsUIActive and the trimming pass.
				if ( active ) 
				{
					NGUITools.SetActive(ui, true);

					desc.topFrame.transform.localScale = deactiveScale;
					UITweener tweener = TweenScale.Begin(desc.topFrame, 0.15f, activeScale);
					// Begin reuses the tweener already on topFrame, so setting an empty finish
					// callback replaces a pending deactivate left by an interrupted hide.
					tweener.SetOnFinished(() => {});
				}
				else 
				{	
					UITweener tweener = TweenScale.Begin(desc.topFrame, 0.15f, deactiveScale);
					tweener.SetOnFinished(() => NGUITools.SetActive(ui, false));
				}
			}
			else if(desc.animationMode == XUI.ANIMATION_MODE.ALPHA)
			{
				if ( active ) 
				{
					NGUITools.SetActive(ui, true);
					// The fade-in runs from half alpha to full over 0.2 seconds, and the fade-out
					// drops to 0.002 over 0.3 seconds before deactivating.
					desc.GetComponent<UIPanel>().alpha = 0.5f;
					UITweener tweener = TweenAlpha.Begin(desc.gameObject, 0.2f, 1);
					tweener.SetOnFinished(() => {});
				}
				else 
				{	
					UITweener tweener = TweenAlpha.Begin(desc.gameObject, 0.3f, 0.002f);
					tweener.SetOnFinished(() => NGUITools.SetActive(ui, false));
				}
			}
			else
			{
				NGUITools.SetActive(ui, active);
			}
		}
		else
		{
			NGUITools.SetActive(ui, active);
		}
	}

	/// <summary>
	/// Hides the panel but, unlike CloseUI, keeps its go-back record in UIOpenRecordMgr.
	/// </summary>
	public void SystemCloseUI(string name)
	{
		GameObject ui = FindUI(name);
		if(ui == null)
		{
			return;
		}

		SetActiveUI(ui, false);
	}

    /// <summary>
    /// 隐藏指定的面板
    /// </summary>
    /// <param name="name">面板名字</param>
    public void CloseUI(string name)
    {

        GameObject ui = FindUI(name);
        if (ui == null)
        {
            return;
        }
		// The record is removed before the hide starts, so the panel is already gone from the
		// history while its close animation plays.
		UIOpenRecordMgr.instance.RemoveUIRecord(ui);

		SetActiveUI(ui, false);

	}

	public EventController eventService { get; private set; }

    /// <summary>
    /// Unknown panels and panels not active in the hierarchy are ignored. SendMessage calls
    /// eventName on every script on the panel's GameObject, and finding no receiver is not an
    /// error.
    /// </summary>
    public void OnEvent(string uiname, string eventName, object userdata = null)
    {
        GameObject ui = FindUI(uiname);
        if (ui == null || !ui.activeInHierarchy || !ui.activeInHierarchy)
            return;

        XUI xui = ui.GetComponent<XUI>();
        if (xui != null)
        {
            xui.SendMessage(eventName, userdata, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// The children are collected first so that destroying them does not change the transform list
    /// while it is being enumerated.
    /// </summary>
    public void RemoveAllChildren(GameObject go)
    {
        //获得要删除的子集列表
        List<GameObject> itemsForDelete = new List<GameObject>();
        foreach (Transform child in go.transform)
        {
            itemsForDelete.Add(child.gameObject);

        }
        // 遍历要删除的集合
        foreach (GameObject item in itemsForDelete)
        {
            NGUITools.Destroy(item);
        }
    }

    /// <summary>
    /// 按应用层逻辑分的根节点
    /// </summary>
    public static GameObject uiRoot
    {
        get
        {
            return GlobalManager.uiRoot;
        }
    }

    /// <summary>
    /// 查询指定名称的UI
    /// </summary>
    /// <param name="ui">UI名字</param>
    /// <returns>如果没有就返回null</returns>
    public GameObject FindUI(string ui)
    {
        // Unknown names give null. A name stays mapped until trimming or ResetAllUI removes it.
        if(m_uiMap.ContainsKey(ui))
        {
            return m_uiMap[ui];
        }

        return null;
    }

    /// <summary>
    /// @brief 让ui节点最后使用 
    /// @param ui UI面板
    /// @attention 当ui第一次被创建的时候，会被加入m_recentlyUseUIList列表中
    /// </summary>
	private void AddUIRecentlyUse(GameObject ui)
    {
       
        // A panel appears at most once in the list. Showing it again moves it to the end instead
        // of adding a duplicate.
        if(!m_recentlyUseUIList.Contains(ui))
        {
            m_recentlyUseUIList.Add(ui);
        }
        else
        {
            m_recentlyUseUIList.Remove(ui);
            m_recentlyUseUIList.Add(ui);
        }
       
    }

    /// <summary>
    /// 释放没有激活的UI
    /// </summary>
    private void FreeNotActivateUIResource()
    {
        // Nothing is freed while the list holds at most s_uiCacheCount panels. With 23 panels and
        // a cache of 20, count2Waste is 3.
        int count = m_recentlyUseUIList.Count;
        if (count <= s_uiCacheCount)
        {
            return;
        }
      
        int countWast = 0;
        int count2Waste = count - s_uiCacheCount;
        // The walk starts at the oldest entry, and the counter counts examined index positions,
        // not destroyed panels. Active panels therefore use up the budget too, and at most
        // count2Waste + 1 positions are examined.
        for(int i = 0; i < count; ++i)
        {
            GameObject ui = m_recentlyUseUIList[i];
            if (ui.activeSelf == false)
            {
                m_recentlyUseUIList.Remove(ui);
                if (m_uiMap.ContainsKey(ui.name))
                    m_uiMap.Remove(ui.name);
                // Destroy takes effect at the end of the frame. The panel has already left both
                // the list and the map, so the next ShowUI for it builds a new one.
                GameObject.Destroy(ui);
            }

            if (countWast >= count2Waste)
            {
                break;
            }
            countWast++;
        }  
    }

    /// <summary>
    /// 显示信息
    /// </summary>
    /// <param name="msg">文本</param>
    public void ShowMessage(string msg)
    {
        // msg is handed on unchanged. CheckHaveMoney, for example, passes a text key such as
        // "s_error_no_enough_money" rather than display text.
        this.ShowUI(
            "AutoHiddenMessageUI",
            JsonTree.Create(
                "msg", msg
                )
            );
    }

    /// <summary>
    /// A plain OK box with no callback. The mode, text, optional button texts and callback all
    /// travel to the panel inside the JsonTree parameters.
    /// </summary>
    public void ShowMessageBox(string message)
    {
        this.ShowUI(
            "MessageBox",
            JsonTree.Create(
                "mode", MessageBoxMode.OK, 
                "msg", message
                )
            );
    }

    public void ShowMessageBox(string message, MessageBoxMode mode, UIEventCallback cb)
    {
        this.ShowUI(
            "MessageBox",
            JsonTree.Create(
                "mode", mode, 
                "msg", message, 
                "callback", cb
                )
            );

    }

    public void ShowMessageBox(string message, MessageBoxMode mode, List<string> customTexts, UIEventCallback cb)
    {
        this.ShowUI(
            "MessageBox",
            JsonTree.Create(
                "mode", mode, 
                "msg", message, 
                "btnTexts", customTexts,
                "callback", cb
                )
            );
    }

    /// <summary>
    /// Button index 1 is OK. The callback runs only for that index and only when it is not null.
    /// </summary>
    public void ShowOKMessageBox(string msg, EventDelegate.Callback ok_cb)
    {
        this.ShowMessageBox(msg, MessageBoxMode.OK, (JsonTree sel) => 
            {
                int btn = sel.GetInt("btnIndex");
                if (btn == 1 && ok_cb != null)
                {
                    ok_cb();
                }
            }
        );
    }

    /// <summary>
    /// The coroutine yields null every frame until any button callback fires, then yields "ok" as
    /// its final Current for the caller to read.
    /// </summary>
    public IEnumerator ShowOKMessageBoxAsync(string msg)
    {
        string result = string.Empty;
        ShowMessageBox(msg, MessageBoxMode.OK, (JsonTree sel) => 
        {
            result = "ok";
        });
        while (string.IsNullOrEmpty(result) == true)
        {
            yield return null;
        }
        yield return result;
    }

    public void ShowOKCancelMessageBox(string msg, EventDelegate.Callback ok_cb, EventDelegate.Callback cancel_cb = null)
    {
        this.ShowMessageBox(msg, MessageBoxMode.OK_CANCEL, (JsonTree sel) => 
            {
                int btn = sel.GetInt("btnIndex");
                if (btn == 1)
                {
                    if (ok_cb != null)
                        ok_cb();
                }
                else
                {
                    if (cancel_cb != null)
                    {
                        cancel_cb();
                    }
                }
            }
            );
    }

    /// <summary>
    /// Button index 1 yields "ok" and every other index yields "cancel". The string is the last
    /// value yielded.
    /// </summary>
    public IEnumerator ShowOKCancelMessageBoxAsync(string msg)
    {
        string result = string.Empty;
        ShowMessageBox(msg, MessageBoxMode.OK_CANCEL, (JsonTree sel) => 
        {
            int btn = sel.GetInt("btnIndex");
            if (btn == 1)
            {
                result = "ok";
            }
            else
            {
                result = "cancel";
            }
        });
        while (string.IsNullOrEmpty(result) == true)
        {
            yield return null;
        }
        yield return result;
    }

	/// <summary>
	/// Gives Int32.MaxValue when the object has no widgets. Only widgets on active objects are
	/// found, because inactive children are skipped by this search.
	/// </summary>
	public static int GetMinDepth(GameObject go)
	{
		int min = System.Int32.MaxValue;
		
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>();
		
		for (int i = 0, imax = widgets.Length; i < imax; ++i)
			min = Mathf.Min(min, widgets[i].depth);
		
		return min;
	}

	/// <summary>
	/// The search starts at 0, so the result is 0 when there are no widgets or all depths are
	/// negative.
	/// </summary>
	public static int GetMaxDepth(GameObject go)
	{
		int max = 0;
		
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>();
		
		for (int i = 0, imax = widgets.Length; i < imax; ++i)
			max = Mathf.Max(max, widgets[i].depth);
		
		return max;
	}
    
    public void BringFront(XUIBehaviour ui)
    {
        // The limit is one above the deepest other panel under the UI root. If the others top out
        // at 12, this panel becomes 13 and its nested panels are renumbered 14, 15 and so on.
        int limit = UIMgr.GetPanelMaxDepth(UIMgr.uiRoot, NGUITools.FindInParents<UIPanel>(ui.transform)) + 1;
		UIPanel panel = NGUITools.FindInParents<UIPanel>(ui.transform);
		panel.depth = limit;

		UIMgr.AdjustDepthRecursive(panel.gameObject, false);
    }

    public void BringBack(XUIBehaviour xui)
    {

        try
        {
            // Exceptions are logged rather than thrown, for example when no UIPanel exists above
            // the behaviour.
            int initDepth = xui.initDepth;

            UIPanel panel = NGUITools.FindInParents<UIPanel>(xui.transform);
            panel.depth = initDepth;

            UIMgr.AdjustDepthRecursive(panel.gameObject, false);
        }
        catch(System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    /// <summary>
    /// Shifts the whole subtree by FRONT_DEPTH (10000). For example, depth 5 becomes 10005 and back
    /// again, so unshifted depths are assumed to stay below 10000.
    /// </summary>
    public void ToggleFront(GameObject ui)
    {
        int depth = GetDepth(ui);
        // GetDepth throws when the object has neither a UIPanel nor a UIWidget, and the depth is
        // read from that component alone, not from the whole subtree.
        if (depth >= FRONT_DEPTH)
        {
            NGUITools.AdjustDepth(ui, -FRONT_DEPTH);
        }
        else
        {
            NGUITools.AdjustDepth(ui, FRONT_DEPTH);
        }
    }

    /// <summary>
    /// Searches every active panel under the UI root. Depths at or below 0 never raise the result
    /// above its starting value of 0.
    /// </summary>
    public static int GetMaxPanelDepth(UIPanel exclude)
    {
        // Run through all existing panels and find the highest depth value
        UIPanel[] panels = UIMgr.uiRoot.GetComponentsInChildren<UIPanel>();

        int max = 0;

        for (int i = 0, imax = panels.Length; i < imax; ++i)
        {
            UIPanel p = panels[i];

            if (p != exclude && p.depth > max)
                max = p.depth;
        }
        return max;
    }

    /// <summary>
    /// Works like GetMaxPanelDepth but searches only under the given object, and BringFront passes
    /// the UI root here.
    /// </summary>
    public static int GetPanelMaxDepth(GameObject ui, UIPanel exclude)
    {
        // Run through all existing panels and find the highest depth value
        UIPanel[] panels = ui.GetComponentsInChildren<UIPanel>();

        int max = 0;

        for (int i = 0, imax = panels.Length; i < imax; ++i)
        {
            UIPanel p = panels[i];

            if (p != exclude && p.depth > max)
                max = p.depth;
        }
        return max;
    }

    public static int GetDepth(GameObject ui)
    {
        // A panel's depth wins over a widget's when an object has both.
        UIPanel panel = ui.GetComponent<UIPanel>();
        if (panel)
        {
            return panel.depth;
        }
        else
        {
            UIWidget widget = ui.GetComponent<UIWidget>();
            if (widget)
            {
                return widget.depth;
            }
            else
                throw new System.ArgumentException("not widget or panel!");
        }
    }


	/// <summary>
	/// 递归调整控件的深度
	/// </summary>
	/// <param name="go"> 需要调整深度的GameObject</param>
	/// <param name="refWidgetDepth"> widget的深度，如果为零，则自动搜索go的component</param>
	public static void AdjustDepthRecursive(GameObject go, bool adjustWidget, int refWidgetDepth=0)
	{
		// A leaf object has nothing to renumber, so the call returns without looking for a panel.
		if(go.transform.childCount == 0)
		{
			return;
		}

		int widget_depth = 0;
		UIWidget widget_component = go.GetComponent<UIWidget>();
		if(widget_component != null)
		{
			widget_depth = widget_component.depth;
		}

		// A non-zero refWidgetDepth overrides the object's own widget depth. Zero means the
		// object's widget depth is used, or 0 when it has no widget.
		if(refWidgetDepth != 0)
		{
			widget_depth = refWidgetDepth;
		}

		// FindInParents also checks the object itself, so numbering continues from the nearest
		// panel at or above go.
		UIPanel panel_component = NGUITools.FindInParents<UIPanel>(go);
		int panel_depth = panel_component.depth;

        // Take a panel at 10 with children panel A (which holds sub-panel S), widget B and panel
        // C. A becomes 11, S becomes 12 and C becomes 13, and with adjustWidget set, B gets the
        // widget depth plus 1.
        __AdjustDepthRecursive(go, ref panel_depth, ref widget_depth, adjustWidget);
	}


	/// <summary>
	/// panel_depth is passed by reference, so numbering runs depth-first across siblings and nested
	/// levels without reusing a value.
	/// </summary>
	private static void __AdjustDepthRecursive(GameObject go, ref int panel_depth, ref int widget_depth, bool adjustWidget)
	{
		int i = 0;
		int child_count = go.transform.childCount;
		while(i < child_count)
		{
			GameObject child = go.transform.GetChild(i).gameObject;
			UIPanel panel = child.GetComponent<UIPanel>();
			if(panel)
			{
                // 只demand panel的深度，其他控件的深度和panel的深度绑定
				panel.depth = ++panel_depth;
                // Widget numbering restarts inside each nested panel, so that panel's first widget
                // gets depth 1.
                int temp = 0;
                __AdjustDepthRecursive(child, ref panel_depth, ref temp, adjustWidget);
			}
			else
			{
                if (adjustWidget == true)
                {
                    UIWidget widget_component = child.GetComponent<UIWidget>();
                    // 递归widget子控件
                    if (widget_component != null)
                    {
                        // Widgets are renumbered only when adjustWidget is set. Their children are
                        // visited either way.
                        widget_component.depth = ++widget_depth;
                    }
                }
				__AdjustDepthRecursive(child, ref panel_depth, ref widget_depth, adjustWidget);
			}

			++i;
		}
	}

    /// <summary>
    /// 把世界坐标转换为NGUI UI UI世界坐标
    /// </summary>
    /// <param name="worldPos">世界坐标</param> 
    /// <returns>NGUI UI UI世界坐标</returns>
    public static Vector3 WorldPosToUIWorldPos(Vector3 worldPos)
    {
        // The point passes through viewport coordinates, so it lands at the same relative screen
        // spot under the UI camera. z is zeroed to keep it on the UI plane.
        Vector3 screenPos = GlobalManager.mainCamera.WorldToViewportPoint(worldPos);
        Vector3 uiWorldPos = GlobalManager.uiCamera.ViewportToWorldPoint(screenPos);
        uiWorldPos.z = 0.0f;
        return uiWorldPos;
    }

    /// <summary>
    /// 把世界坐标转换为UI桌面坐标
    /// </summary>
    /// <param name="worldPos">世界坐标</param> 
    /// <returns>UI桌面坐标</returns>
    public static Vector3 WorldPosToDesktopPos(Vector3 worldPos)
    {
        Vector3 screenPos = GlobalManager.mainCamera.WorldToViewportPoint(worldPos);
        Vector3 uiWorldPos = GlobalManager.uiCamera.ViewportToWorldPoint(screenPos);
        uiWorldPos.z = 0.0f;
        // The UI world point is turned into the root's local space, the coordinate space that
        // desktopSize and desktopFullSize describe.
        return UIMgr.uiRoot.transform.InverseTransformPoint(uiWorldPos);
    }

    /// <summary>
    /// 把NGUI UI世界坐标转换为世界坐标
    /// </summary>
    /// <param name="uiWorldPos">NGUI UI世界坐标</param> 
    /// <returns>世界坐标</returns>
    public static Vector3 UIWorldPosToWorldPos(Vector3 uiWorldPos)
    {
        // The viewport z is the distance from the UI camera, so the returned point lies that same
        // distance in front of the main camera.
        Vector3 screenPos = GlobalManager.uiCamera.WorldToViewportPoint(uiWorldPos);
        Vector3 worldPos = GlobalManager.mainCamera.ViewportToWorldPoint(screenPos);
        return worldPos;
    }

    /// <summary>
    /// 把UI世界坐标转换为UI桌面坐标
    /// </summary>
    /// <param name="uiWorldPos">UI世界坐标</param> 
    /// <returns>UI桌面坐标</returns>
    public static Vector3 UIWorldPosToDesktopPos(Vector3 uiWorldPos)
    {
        return UIMgr.uiRoot.transform.InverseTransformPoint(uiWorldPos);
    }

	/// <summary>
	/// Play the FX by using UITweener.
	/// When widget is with the color parameter like (0xFF,0xFF,0xFF,0x00),
	/// the FXRenderQueueModifier will throw an exception in Editor Mode!!
	/// </summary>
	/// <returns>The F.</returns>
	/// <param name="wg">Wg.</param>
	/// <param name="fx_name">Fx_name.</param>
	public GameObject PlayFX(UIWidget wg, string fx_name, float time = 0f, GameObject parent = null)
	{
		GameObject fx;
		// Without a parent, the effect is created under the scene root, not the UI root.
		if(parent != null)
		{
			fx = GlobalManager.CreatePrefab(parent, fx_name);
		}
		else
		{
		    fx = GlobalManager.CreatePrefab(
				GlobalManager.sceneRoot, fx_name 
		        );
		}
        if (fx == null)
        {
            return null;
        }

		// The effect takes the widget's world position once. It does not follow the widget
		// afterwards.
		fx.SetPosition(wg.transform.position);

        // 动态设置renderQueue
        UIFXRenderQueueModifier modifier = fx.CheckAddComponent<UIFXRenderQueueModifier>();
		
        // With the default time of 0, the effect is never destroyed here and the caller must
        // remove it.
        if (time > 0)
        {
            GameObject.Destroy(fx, time);
        }
        modifier.m_target = wg;
        return fx;
	}

	/// <summary>
	/// Returns null when the clip fails to load, otherwise the AudioSource that NGUITools played it
	/// on.
	/// </summary>
	public AudioSource PlaySound(string sound_name)
	{
		AudioClip clip = GlobalManager.instance.LoadAudioClip(sound_name);
		if (clip)
		{
			return NGUITools.PlaySound(clip);
		}
		else
		{
			return null;
		}
	}

    #region UI适配
    private void ScreenSizeChanged()
    {
        // The size is recomputed before panels are notified, so their handlers read the new
        // desktopFullSize.
        CalcRealScreenSize();

        foreach (KeyValuePair<string, GameObject> pair in m_uiMap)
        {
            GameObject go = pair.Value;
            // Only panels whose own active flag is set are told about the change. Hidden panels
            // get no call when shown later.
            if (go.activeSelf)
            {
                go.GetComponent<XUI>().ScreenSizeChanged();
            }
        }
    }

    /// <summary>
    /// 经试验，计算出的屏幕尺寸和GameObject的尺寸相等
    /// </summary>
    /// <returns></returns>
    private static Vector3 CalcRealScreenSize()
    {
        // 计算屏幕尺寸
        Vector3[] corners = GlobalManager.uiRoot.GetComponent<UIPanel>().localCorners;
        // Corner 0 is bottom-left and corner 2 is top-right, so the difference is the root panel's
        // width and height in root-local units. The result is cached for desktopFullSize.
        Vector3 diff = corners[2] - corners[0];
        s_desktopFullSize.x = diff.x;
        s_desktopFullSize.y = diff.y;

		return s_desktopFullSize;
    }
    #endregion

  
    #region UI工具函数
    // 获取UI的绘制队列限制
    public static int FindMaxRenderQueue(GameObject ui)
    {
        UIPanel panel = NGUITools.FindInParents<UIPanel>(ui);
        UIWidget[] array = ui.GetComponentsInChildren<UIWidget>();

        // 真实最大队列数量是从panel.startingRenderQueue开始，有drawcall的队列
        int max_queue = panel.startingRenderQueue;
        foreach (UIWidget wg in array)
        {
            UIDrawCall draw_call = wg.drawCall;
            if (draw_call != null && draw_call.renderQueue > max_queue)
                max_queue = draw_call.renderQueue;
        }

        return max_queue;
    }

    public static void EnsureUIInDesktop(GameObject ui)
    {
        Vector3 ui_pos = ui.transform.position;
        Vector3[] ui_corners = ui.GetComponent<UIWidget>().worldCorners;

        Vector3[] ui_camera_corners = NGUITools.GetWorldCorners(GlobalManager.uiCamera);

        float dx = 0;
        float dy = 0;
        // The right edge is checked before the left, so a widget wider than the screen ends up
        // aligned to the right edge. If its right edge is at 1.2 and the camera's is at 1.0, dx is
        // -0.2.
        if (ui_corners[2].x > ui_camera_corners[2].x)
        {
            dx = ui_camera_corners[2].x - ui_corners[2].x;
        }
        else if (ui_corners[0].x < ui_camera_corners[0].x)
        {
            dx = ui_camera_corners[0].x - ui_corners[0].x;
        }

        if (ui_corners[2].y > ui_camera_corners[2].y)
        {
            dy = ui_camera_corners[2].y - ui_corners[2].y;
        }
        else if (ui_corners[0].y < ui_camera_corners[0].y)
        {
            dy = ui_camera_corners[0].y - ui_corners[0].y;
        }

        ui_pos.x += dx;
        ui_pos.y += dy;

        ui.transform.position = ui_pos;
    }

    public static bool CheckHaveMoney(int count)
    {
        // A zero cost passes without reading the player's properties.
        if (count == 0)
        {
            return true;
        }

        PropController prop_controller = GlobalManager.main_actor.GetPropController();
        int money  = prop_controller.GetInt("money");
        // When short, this shows the text key as an auto-hiding message and returns false.
        if (money < count)
        {
            UIMgr.instance.ShowMessage("s_error_no_enough_money");
            return false;
        }
        return true;
    }

    public static bool CheckHaveDiamond(int count)
    {
        if (count == 0)
        {
            return true;
        }
        PropController prop_controller = GlobalManager.main_actor.GetPropController();
        int diamond = prop_controller.GetInt("diamond");
        if(diamond < count)
        {
            UIMgr.instance.ShowMessage("s_error_no_enough_diamond");
            return false;
        }
        return true;
    }

    /// <summary>
    /// 只显示其他子节点中名字为child_name节点，用于处理ui局部刷新
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="child_name"></param>
    /// <returns></returns>
    public static GameObject MutualActivate(GameObject parent, string child_name)
    {
        GameObject ret = null;

        // Every other child is hidden. If several children share the name, all of them are shown
        // and the last one is returned, and null comes back when none match.
        foreach(Transform child in parent.transform)
        {
            if(child.name == child_name)
            {
                child.gameObject.SetActive(true);
                ret = child.gameObject;
            }
            else
            {
                child.gameObject.SetActive(false);
            }
        }

        return ret;
    }

    /// <summary>
    /// 获取窗口的位置区域
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    private static UIWidget.Pivot GetPivotInScreenArea(Vector3 pos)
    {
        // Only the signs of x and y matter. A value of exactly 0 counts as left or bottom.
        if (pos.x > 0)
        {
            if (pos.y > 0)
            {
                return UIWidget.Pivot.TopRight;
            }
            else
            {
                return UIWidget.Pivot.BottomRight;
            }
        }
        else
        {
            if (pos.y > 0)
            {
                return UIWidget.Pivot.TopLeft;
            }
            else
            {
                return UIWidget.Pivot.BottomLeft;
            }
        }
    }

    /// <summary>
    /// widget节点会放在参考节点所在四分区外
    /// </summary>
    /// <param name="widget"></param>
    /// <param name="refWidget"></param>
    public static void SetWidgetPosNearRef(UIWidget widget, UIWidget refWidget)
    {
        Vector3[] corners = widget.worldCorners;

        // As written, width holds the vertical extent from corner 0 to corner 1, and height holds
        // the horizontal extent from corner 1 to corner 2.
        float width = corners[1].y - corners[0].y;
        float height = corners[2].x - corners[1].x;

        Vector3 pos_ref = refWidget.gameObject.GetPosition();

        Vector3[] ref_corners = refWidget.worldCorners;

        // 参考节点所在四分区
        UIWidget.Pivot pivot = GetPivotInScreenArea(pos_ref);

        Vector3 pos;
        // The widget goes past the reference corner that faces the screen centre, offset by half
        // its own extents. For a reference in the top-left, that is the bottom-right corner 3,
        // with the widget pushed right and down.
        if (pivot == UIWidget.Pivot.TopLeft)
        {
            pos = new Vector3(ref_corners[3].x + height / 2, ref_corners[3].y - width / 2);
        }
        else if (pivot == UIWidget.Pivot.TopRight)
        {
            pos = new Vector3(ref_corners[0].x - height / 2, ref_corners[0].y - width / 2);
        }
        else if (pivot == UIWidget.Pivot.BottomLeft)
        {
            pos = new Vector3(ref_corners[2].x + height / 2, ref_corners[2].y + width / 2);
        }
        else
        {
            pos = new Vector3(ref_corners[1].x - height / 2, ref_corners[1].y + width / 2);
        }

        widget.gameObject.SetPosition(pos);

        // After placement, the widget is shifted back inside the UI camera's view if it overflows
        // an edge.
        EnsureUIInDesktop(widget.gameObject);
    }

    /// <summary>
    /// 获取当前Widget在屏幕外部
    /// </summary>
    /// <param name="pivot"></param>
    /// <returns></returns>
    public static Vector2 GetTipPopPosition(UIWidget.Pivot pivot)
    {
        // Uses the object currently pressed in NGUI's current touch. If it has no widget, its
        // plain position is returned.
        GameObject go = UICamera.currentTouch.pressed;
        UIWidget wg = go.GetComponent<UIWidget>();
        if (wg == null)
            return go.transform.position;

        Vector3[] corners = wg.worldCorners;
        Vector3 lt = corners[0];
        Vector3 wh = corners[2] - corners[0];
        // The pivot offset runs from 0 to 1 on each axis from the bottom-left corner. With corner
        // 0 at (0,0), a size of (2,1) and Center (0.5,0.5), the result is (1,0.5).
        Vector2 relative_pos = NGUIMath.GetPivotOffset(pivot);

        Vector2 pos = Vector2.zero;
        pos.x = lt.x + wh.x * relative_pos.x;
        pos.y = lt.y + wh.y * relative_pos.y;
        return pos;
    }

    /// <summary>
    /// 根据货币类型获取对应的图标
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public static string GetResourceIcon(string type)
    {
        JsonTree currency_config = ConfigManager.GetConfig("currency");
        // The first currency entry whose "property" equals type supplies the icon. When nothing
        // matches, an empty string is returned.
        foreach (var item in currency_config)
        {
            JsonTree currency = item.Value as JsonTree;
            if (currency.GetString("property") == type)
            {
                return currency.GetString("icon");
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// 显示UIWidget的边框组抖动动画
    /// </summary>
    /// <param name="go"></param>
    /// <param name="scaleSize"></param>
    /// <param name="keepTime"></param>
    public static void ShowUIWidgetScaleAnimation(GameObject go, float scaleFactor, float keepTime)
    {
        Vector3 scaleSize = Vector3.one * scaleFactor;
        UITweenSequence sequence = go.CheckAddComponent<UITweenSequence>();
        // Clearing first drops any earlier queued tweens on the shared sequence. Each half gets
        // keepTime / 2, so 0.4 seconds scales out in 0.2 and back to one in 0.2.
        sequence.Clear();
        sequence.AddTweener(JsonTree.Create(
            "type", "scale", 
            "duration", keepTime / 2.0f,
            "scale", scaleSize
            ));
        sequence.AddTweener(JsonTree.Create(
            "type", "scale",
            "duration", keepTime / 2.0f,
            "scale", Vector3.one
            ));
        sequence.Begin();
    }


    public static void StampEffect(GameObject go, EventDelegate.Callback cb)
    {
        go.SetActive(true);
        // The object starts at five times its size and shrinks to normal over 0.3 seconds, then cb
        // runs.
        go.transform.localScale = Vector3.one * 5;
        UITweenSequence sequence = go.CheckAddComponent<UITweenSequence>();
        sequence.Clear();
        sequence.AddTweener(JsonTree.Create(
            "type", "scale",
            "duration", 0.3f,
            "scale", Vector3.one
            ));
        sequence.SetOnFinished(cb);
        sequence.Begin();
    }

    /// <summary>
    /// Each name gives the direction of motion. LEFT_TO_RIGHT starts beyond the left edge, and
    /// BOTTOM_TO_TOP starts below the screen.
    /// </summary>
    public enum UISlideType
    {
        LEFT_TO_RIGHT,
        RIGHT_TO_LEFT,
        TOP_TO_BOTTOM,
        BOTTOM_TO_TOP,
    }

    public static void SlideOutEffect(GameObject go, UISlideType type, EventDelegate.Callback cb)
    {
        go.SetActive(true);
        // Only the first UIWidget found in go is measured and tweened, while go itself is moved to
        // the start point.
        UIWidget widget = go.GetComponentInChildren<UIWidget>();

        // 计算figure大小
        Vector3[] widget_corners = widget.worldCorners;
        float width = widget_corners[2].x - widget_corners[1].x;
        float height = widget_corners[1].y - widget_corners[0].y;

        // 计算屏幕大小
        Vector3[] corners = NGUITools.GetWorldCorners(GlobalManager.uiCamera);
        float desk_width = corners[2].x - corners[1].x;
        float desk_height = corners[1].y - corners[0].y;

        // destination
        UIWidget.Pivot pivot = widget.pivot;
        // The current world position is the tween's end point. The other axis keeps that value, so
        // the motion is a straight slide along one axis.
        Vector3 dest_pos = widget.gameObject.GetPosition();
        Vector3 pos = dest_pos;

        int dir_x_factor = 1;
        int dir_y_factor = 1;

        if (type == UISlideType.LEFT_TO_RIGHT || type == UISlideType.RIGHT_TO_LEFT)
        {
            if (type == UISlideType.LEFT_TO_RIGHT)
            {
                dir_x_factor = -1;
            }
            else
            {
                dir_x_factor = 1;
            }
            if (pivot == UIWidget.Pivot.Left || pivot == UIWidget.Pivot.TopLeft || pivot == UIWidget.Pivot.BottomLeft)
            {
                // With a desk width of 2, a widget width of 0.5, a left pivot and LEFT_TO_RIGHT,
                // the start x is -(1 + 0.5) = -1.5, fully past the left edge.
                pos.x = (desk_width / 2 + width) * dir_x_factor;
            }
            else if (pivot == UIWidget.Pivot.Right || pivot == UIWidget.Pivot.TopRight || pivot == UIWidget.Pivot.BottomRight)
            {
                pos.x = (desk_width / 2) * dir_x_factor;
            }
            else
            {
                pos.x = (desk_width / 2 + width / 2) * dir_x_factor;
            }
        }
        else
        {
            if (type == UISlideType.BOTTOM_TO_TOP)
            {
                dir_y_factor = -1;
            }
            else
            {
                dir_y_factor = 1;
            }
            if (pivot == UIWidget.Pivot.Bottom || pivot == UIWidget.Pivot.BottomLeft || pivot == UIWidget.Pivot.BottomRight)
            {
                pos.y = (desk_height / 2 + height) * dir_y_factor;
            }
            else if (pivot == UIWidget.Pivot.Top || pivot == UIWidget.Pivot.TopRight || pivot == UIWidget.Pivot.TopLeft)
            {
                pos.y = (desk_height / 2) * dir_y_factor;
            }
            else
            {
                pos.y = (desk_height / 2 + height / 2) * dir_y_factor;
            }
        }

        go.SetPosition(pos);

        // The tween moves in world space to the saved position over 0.5 seconds and calls cb when
        // it finishes.
        UITweenSequence sequence = widget.gameObject.CheckAddComponent<UITweenSequence>();
        sequence.Clear();
        sequence.AddTweener(JsonTree.Create(
            "type", "position",
            "duration", 0.5f,
            "position", dest_pos,
            "world_space", true
            ));
        sequence.SetOnFinished(cb);
        sequence.Begin();
    }
 
#endregion


	/// <summary>
	/// 重置所有UI数据
	/// </summary>
	public void ResetAllUI()
	{
		// Every registered panel is destroyed at frame end and both collections are emptied, so
		// the next ShowUI rebuilds panels from their prefabs.
		m_recentlyUseUIList.Clear();

		foreach (KeyValuePair<string, GameObject> pair in m_uiMap) 
		{
			GameObject ui = pair.Value;
			GameObject.Destroy(ui);
		}

		m_uiMap.Clear();
	}

	#region 关闭和恢复触屏事件
	public void DisableInput()
	{
		Debug.Log("Disable Input");
		// Disabling the UICamera component stops NGUI touch and click handling until EnableInput
		// turns it back on.
		GlobalManager.uiCamera.GetComponent<UICamera>().enabled = false;
	}

	public void EnableInput()
	{
		Debug.Log("Enable Input");
		GlobalManager.uiCamera.GetComponent<UICamera>().enabled = true;
	}
	#endregion


    /******************** 成员变量 **********************/
    // 一次性的资源释放最大值
    private static int s_uiCacheCount = 10;

    /// <summary>
    /// 桌面设计尺寸
    /// </summary>
	public static Vector2 desktopSize = new Vector2(1280, 800);             

	/// <summary>
	/// 桌面最大尺寸（根据屏幕实时变化）
	/// </summary>
	private static Vector2 s_desktopFullSize = Vector2.zero;
	public static Vector2 desktopFullSize
	{
		get
		{
			// Zero means not yet computed, so the first read measures the root panel. After that
			// the cached value is used until a screen resize refreshes it.
			if(UIMgr.s_desktopFullSize != Vector2.zero)
			{
				return UIMgr.s_desktopFullSize;
			}

			return UIMgr.CalcRealScreenSize();
		}
	}

    // key为面板的名字，value是对应的GameObject
    Dictionary<string, GameObject> m_uiMap = new Dictionary<string, GameObject>();

    // 该队列从最近使用开始到最久使用
    List<GameObject> m_recentlyUseUIList = new List<GameObject>();

    // 全局单例
    private static UIMgr s_instance = new UIMgr();
    /// <summary>
    /// The instance is created when the class initialises. The lambdas in ShowUI and CheckHaveMoney
    /// reach it through this property.
    /// </summary>
    public static UIMgr instance { get { return UIMgr.s_instance; } }

    #region 调整UI深度
    // UI框架定义的特殊常量
    public const int FRONT_DEPTH = 10000;
    #endregion
}
