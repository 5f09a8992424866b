/*
 * Base behaviour for panels opened and closed through UIMgr, keyed by the GameObject name. Start
 * subscribes to "ui_show.<name>" and "ui_restore.<name>", wires optional Close and BackToLastUI
 * buttons, and adds a collider to the top frame. It then calls OnStart, marks init as over and
 * runs any one-shot start callback. OnShow applies the modal shade and brings the panel to the
 * front. OnDisable runs OnClose only after init, and OnClose brings the panel back and stops any
 * blur. The class also keeps named groups of child objects, and SwitchUI shows one member of a
 * group while hiding the rest.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class XUI : XUIBehaviour
{
    /// <summary>
    /// Set only after OnStart returns inside Start. OnDisable checks it, so a panel that never
    /// finished starting never runs OnClose.
    /// </summary>
    private  bool m_initOver = false;

    protected string m_mutexGroup ;

    /// <summary>
    /// Event names and CloseUI both key on this, so renaming the GameObject changes which events
    /// reach the panel.
    /// </summary>
    public string uiName {
        get {
            return gameObject.name;
        }
    }

    /// <summary>
    /// The sort group. the group can not mutex each other, which run in one camera
    /// </summary>
    public string mutexGroup
    {
        get { return m_mutexGroup; }
        set { m_mutexGroup = value; }
    }

    private GameObject m_topFrame = null;

    /// <summary>
    /// Runs once right after OnStart and is then cleared. It is only consumed inside Start.
    /// </summary>
    private EventDelegate.Callback m_startCallback;

    /// <summary>
    /// Controls BringFront on show and restore, and BringBack on close.
    /// </summary>
    protected bool m_autoBringFront = true;

    public enum MODAL_TYPE
    {
        NONE,
        MODAL,
        MODAL_WITH_DARK,
        MODAL_WITH_BLUR
    }
    
    /// <summary>
    /// When false, the top frame gets a BoxCollider sized to its widget.
    /// </summary>
    protected bool m_clickThrough  =false;

    private MODAL_TYPE m_modal = MODAL_TYPE.NONE;

    public MODAL_TYPE modal
    {
        get
        {
            return m_modal;
        }
        protected set
        {
            m_modal = value;
        }
    }

    private bool m_isNeedGoBack = false;

    public bool isNeedGoBack
    {
        get
        {
            return m_isNeedGoBack;
        }
        protected set
        {
            m_isNeedGoBack = value;
        }
    }

    /// <summary>
    /// When false, a restore event is handled by OnShow instead of OnRestore.
    /// </summary>
    protected bool isSupportRestore = false;

    public enum UI_TYPE
    {
        POP,
        FULL_SCREEN,
        FULL_SCREEN_TAB
    }

    private UI_TYPE m_uiType = UI_TYPE.POP;

    public UI_TYPE uiType
    {
        get
        {
            return m_uiType;
        }
        protected set
        {
            m_uiType = value;
        }
    }


    public bool isFullScreenType
    {
        get
        {
            return uiType == UI_TYPE.FULL_SCREEN || uiType == UI_TYPE.FULL_SCREEN_TAB;
        }
    }

    private ANIMATION_MODE m_animationMode = ANIMATION_MODE.NONE;

    public ANIMATION_MODE animationMode
    {
        get
        {
            return m_animationMode;
        }
        protected set
        {
            m_animationMode = value;
        }
    }

    public enum ANIMATION_MODE
    {
        NONE,
        SCALE,
        ALPHA
    }
    /// <summary>
    /// Start this instance.
    /// </summary>
    public void Start()
    {
        // Any exception in this block is logged. In that case m_initOver stays false and the start
        // callback does not run.
        try{
            UIMgr.instance.eventService.SetEventListener("ui_show." + uiName, this, OnShow);
            UIMgr.instance.eventService.SetEventListener("ui_restore." + uiName, this, e => {
                if (!isSupportRestore) {
                    OnShow(e);
                }
                else {
                    OnRestore(e);
                }
            });

			// Stores the panel depth as it is when Start runs.
			m_initDepth = depth;
            UIButton closeBtn = xButton("Close");
            if (closeBtn != null) {
                NGUIEx.SetListener(closeBtn, () => {
                    CloseUI();
                });
            }

            UIButton backBtn = xButton("BackToLastUI");
            if (backBtn != null) {
                NGUIEx.SetListener(backBtn, () => {
                    GlobalManager.instance.currentState.ReturnToLastUI();
                });
            }

            // Runs before OnStart, so subclasses start with the top frame collider already in
            // place.
            CheckAndInitPopWindow();

            OnStart();
            m_initOver = true;
            if (m_startCallback != null) {
				m_startCallback();
                m_startCallback = null;
            }
        }catch (Exception e){
            GlobalManager.LogException(e);
        }
    }

    public void SetStartCallback(EventDelegate.Callback cb) {
        m_startCallback = cb;
    }

    protected override void OnStart()
    {

    }
    /// <summary>
    /// Dark modal shows a dark shade. Plain and blur modal show a shade without darkening. NONE
    /// hides the shade. Blur starts from the modal property, which both callers pass in, so the two
    /// agree.
    /// </summary>
    private void InitModalType(MODAL_TYPE modalType)
    {
        if (modalType == MODAL_TYPE.MODAL_WITH_DARK)
        {
            SetModeBoxCollider(true, true);
        }
        else if (modalType == MODAL_TYPE.MODAL || modalType == MODAL_TYPE.MODAL_WITH_BLUR)
        {
            SetModeBoxCollider(true, false);

            if (modal == MODAL_TYPE.MODAL_WITH_BLUR)
            {
                GlobalManager.mainCamera.GetComponent<CameraController>().StartBlur();
            }
        }
        else
        {
            SetModeBoxCollider(false, false);
        }
    }

    /// <summary>
    /// Sizes the collider to the widget's localSize, then turns on auto-resize so the collider
    /// follows later size changes.
    /// </summary>
    private void CheckAndInitPopWindow()
    {
        if (topFrame != null)
        {
            if (!m_clickThrough)
            {
                var bc = topFrame.CheckAddComponent<BoxCollider>();
                UIWidget w = topFrame.GetComponent<UIWidget>();
                bc.size = topFrame.GetComponent<UIWidget>().localSize;
                w.autoResizeBoxCollider=true;
                w.ResizeCollider();
            }
        }
    }

    protected void OnDisable()
    {
        if(m_initOver){
            OnClose(XEvent.Empty);
            base.OnDisable ();
        }
    }

    /// <summary>
    /// Ons the show.
    /// </summary>
    /// <param name="e">E.</param>
    protected virtual void OnShow(XEvent e)
    {
        InitModalType(modal);

        if (m_autoBringFront)
        {
            UIMgr.instance.BringFront(this);
        }
        
        // Full-screen panels show their sub UI unless the payload sets no_show_sub_ui. With a null
        // payload the sub UI is not shown.
        if(uiType == UI_TYPE.FULL_SCREEN || uiType == UI_TYPE.FULL_SCREEN_TAB)
        {
            if(e.ps != null && !e.ps.GetBool("no_show_sub_ui"))
            {
                UIOpenRecordMgr.instance.ShowSubUI(this.gameObject);
            }
        }
        
        
    }

    /// <summary>
    /// Ons the restore.
    /// </summary>
    /// <param name="e">E.</param>
    protected virtual void OnRestore(XEvent e)
    {
        if (m_autoBringFront)
        {
            UIMgr.instance.BringFront(this);
        }
        
        // Unlike OnShow, restore shows the sub UI with no payload check.
        if(uiType == UI_TYPE.FULL_SCREEN || uiType == UI_TYPE.FULL_SCREEN_TAB)
        {
            UIOpenRecordMgr.instance.ShowSubUI(this.gameObject);
        }
    }

    /// <summary>
    /// Ons the close.
    /// </summary>
    /// <param name="e">E.</param>
    protected virtual void OnClose(XEvent e)
    {
        // While the game is quitting, closing does nothing, so no BringBack or blur stop happens.
        if(GlobalManager.isQuitting)
            return;

        if (m_autoBringFront)
        {
            UIMgr.instance.BringBack(this);
        }            

        if (modal == MODAL_TYPE.MODAL_WITH_BLUR)
        {
            GlobalManager.mainCamera.GetComponent<CameraController>().StopBlur();
        }
    }

    public bool IsInitOver()
    {
        return m_initOver;
    }

    protected void CloseUI()
    {
        UIMgr.instance.CloseUI(uiName);
    }

    /// <summary>
    /// The modal shade routes screen clicks to OnClickScreen, which does nothing unless a subclass
    /// overrides it.
    /// </summary>
    protected void SetModeBoxCollider(bool isModal, bool isDark)
    {
        if (isModal)
        {
            XScreenModalShade.Show(gameObject, isDark, OnClickScreen);
        }
        else
        {
            XScreenModalShade.Hide(gameObject);
        }
    }

    /// <summary>
    /// Uses this object's UIPanel if present, otherwise the nearest UIPanel up the hierarchy.
    /// </summary>
    public int depth
    {
        get
        {
            UIPanel panel = GetComponent<UIPanel>();
            if (panel)
            {
                return panel.depth;
            }
            else
            {
                return NGUITools.FindInParents<UIPanel>(gameObject).depth;
            }
        }
    }

    Dictionary<string, List<string>> m_switchUIs = new Dictionary<string, List<string>>();

    public void SwitchUI(string group, string uiName)
    {
        SwitchUI(group, uiName, true);
    }

    /// <summary>
    /// Each name in the group is activated if it equals uiName and deactivated otherwise. An error
    /// is logged when the group is unknown or uiName is not in it. The two-argument overload
    /// switches instantly.
    /// </summary>
    public void SwitchUI(string group, string uiName, bool instant)
    {
        try
        {
            List<string> list;
            bool find = false;
            if (m_switchUIs.TryGetValue(group, out list))
            {
                foreach (var name in list)
                {
                    if(name == uiName)
                    {
                        find = true;
                        SetActiveUI(GameObjectEx.FindSubObjectRecursive(this.gameObject, name), true, instant);
                    }
                    else
                    {
                        SetActiveUI(GameObjectEx.FindSubObjectRecursive(this.gameObject, name), false, instant);
                    }
                }
            }
            if (!find)
            {
                Debug.LogError("can find ui, name:" + uiName);
            }
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    /// <summary>
    /// Without instant, showing activates the object and fades its first UIRect from 0 to 1 over
    /// 0.3 s. Hiding fades to 0 over 0.2 s and deactivates in the finish callback. Objects already
    /// inactive in the hierarchy are not touched when hiding.
    /// </summary>
    void SetActiveUI(GameObject go, bool active, bool instant)
    {
        try
        {
            if (instant)
            {
                NGUITools.SetActive(go, active);
            }
            else
            {
                if (active)
                {
                    NGUITools.SetActive(go, active);
                    var rect = go.GetComponentInChildren<UIRect>();
                    float alpha = 1;
                    rect.alpha = 0;
                    var tweenAlpha = TweenAlpha.Begin(go, 0.3f, alpha);
                    tweenAlpha.SetOnFinished(() =>
                        {

                        });
                }
                else
                {
                    if (go.activeInHierarchy)
                    {
                        var tweenAlpha = TweenAlpha.Begin(go, 0.2f, 0);
                        tweenAlpha.SetOnFinished(() =>
                            {
                                NGUITools.SetActive(go, active);
                            });
                    }
                }
            }
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    /// <summary>
    /// Creates the group list on first use. Duplicate names are appended again, and SwitchUI then
    /// handles them again.
    /// </summary>
    public void AddSwitchUI(string group, string uiName)
    {
        List<string> list;
        if (m_switchUIs.TryGetValue(group, out list))
        {
            list.Add(uiName);
        }
        else
        {
            List<string> newList = new List<string>();
            newList.Add(uiName);
            m_switchUIs.Add(group, newList);
        }
    }

    public bool IsActive() 
    {
        return gameObject.activeInHierarchy;
    }

    protected virtual void OnClickScreen()
    {
    }

    public void MoveTo(Vector3 pos)
    {
        if (topFrame != null)
        {
            topFrame.transform.position = pos;
        }
    }

    /// <summary>
    /// Cached once found. The lookup tries a sub object named "UI", then "ui", and searches again
    /// on each access while neither exists.
    /// </summary>
    public GameObject topFrame
    {
        get
        {
            if (m_topFrame == null)
            {
                m_topFrame = GameObjectEx.FindSubObject(this.gameObject, "UI");
                if (m_topFrame == null)
                {
                    m_topFrame = GameObjectEx.FindSubObject(this.gameObject, "ui");
                }
            }
            return m_topFrame;
        }
    }

    /// <summary>
    /// Rebuilds the modal shade for the new screen size.
    /// </summary>
    public virtual void ScreenSizeChanged()
    {
        InitModalType(modal);
    }
}
