/*
 * Puts a tutorial click target over a button in another UI, or over a scene object found by path,
 * and passes the tap through to it. OnShow reads the step config and an optional callback, and
 * chooses a dark modal when is_force is set. UpdateUI places the click button and, if there are
 * words, a speech bubble beside it. A tap clears m_cancel, closes this UI and sends OnClick to the
 * real widget. OnClose reports cancel to the callback, so any other way of closing reports cancel
 * as true.
 */
using System;
using UnityEngine;

public class UIGuideClick : XUI {
    UIGuideClick() {
        modal = MODAL_TYPE.NONE;
    }
    
    GameObject m_sayArea = null;
    /// <summary>
    /// Found on first use and then cached, so later calls reuse the same child.
    /// </summary>
    GameObject sayArea
    {
        get
        {
            if (m_sayArea == null)
            {
                m_sayArea = gameObject.FindSubObjectRecursive("SayArea");
            }
            return m_sayArea;
        }
    }

    GameObject m_btn = null;
    GameObject clickBtn
    {
        get
        {
            if (m_btn == null)
            {
                m_btn = gameObject.FindSubObjectRecursive("Btn");
            }
            return m_btn;
        }
    }

    JsonTree m_cfg;
    UIEventCallback m_cb;
    /// <summary>
    /// Stays true unless the tap listener or the test shortcut closes the UI. It is reset on every
    /// show so an earlier tap does not carry over.
    /// </summary>
    bool m_cancel = true;
    
    
    protected override void OnShow(XEvent e)
    {
        m_cfg = e.ps.GetSubJsonTree("cfg");
        m_cb = e.ps.GetObject("cb") as UIEventCallback;

        // Set before base.OnShow(e) runs and before AdjustBtn checks it to decide whether to cut a
        // highlight hole in the shade.
        bool isForce = m_cfg.GetBool("is_force");
        if (isForce)
        {
            modal = MODAL_TYPE.MODAL_WITH_DARK;
        }
        else
        {
            modal = MODAL_TYPE.NONE;
        }
        
        m_cancel = true;
        base.OnShow(e);
        UpdateUI();

        // In test mode the next frame clears m_cancel and closes the UI. The callback then sees a
        // completion, but the target widget never gets OnClick.
        if (TestManager.instance.isTesting)
        {
            GlobalManager.instance.NextFrame((XEvent xe)=>
            {
                m_cancel = false;
                this.CloseUI();
            });
        }
    }

    void UpdateUI()
    {
        string uiName = m_cfg.GetString("ui");
        string widgetPath = m_cfg.GetString("widget_path");
        string words = m_cfg.GetString("words");

        // When FindUI gives null, AdjustBtn treats widgetPath as the path of a scene object
        // instead of a path inside a UI.
        GameObject go = UIMgr.instance.FindUI(uiName);
        AdjustBtn(go, widgetPath);
        
        if (!string.IsNullOrEmpty(words))
        {
            Say(words);
        }
        else
        {
            sayArea.SetActive(false);
        }
    }

    void AdjustBtn(GameObject ui, string widgetPath)
    {
        GameObject widget = null;
        if (ui != null)
        {
            widget = ui.FindSubObjectRecursiveByPath(widgetPath);
            if (widget == null)
            {
                // A missing target closes the guide at once. Because m_cancel is still true, the
                // callback receives cancel=true.
                CloseUI();
                return;
            }

            // Searches the widget and its children for a button. That button's object becomes the
            // forwarding target, and its bounds decide where the click button goes.
            UIButton btn = widget.GetComponentInChildren<UIButton>();
            if (btn == null)
            {
                CloseUI();
                return;
            }

            widget = btn.gameObject;
            Vector3[] corners = widget.GetComponent<UIWidget>().worldCorners;
            // worldCorners[0] and [2] are opposite corners, so their mean is the centre. For
            // example (0,0,0) and (2,1,0) give (1,0.5,0).
            Vector3 middle = (corners[2] + corners[0]) / 2;
            clickBtn.SetPosition(middle);
        }
        else
        {
            widget = GameObject.Find(widgetPath);
            if (widget == null)
            {
                CloseUI();
                return;
            }
            // A scene object's world position is converted into UI world space before the click
            // button is moved there.
            clickBtn.SetPosition(UIMgr.WorldPosToUIWorldPos(widget.GetPosition()));
        }

        clickBtn.SetListener(() =>
        {
            m_cancel = false;
            CloseUI();
            {
                // The guide closes first and then forwards OnClick to the captured widget.
                // DontRequireReceiver keeps the call quiet when nothing on that object handles it.
                widget.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
            }
        });


        XScreenModalShade modalShade = gameObject.GetComponentInChildren<XScreenModalShade>();
        if (modal == MODAL_TYPE.MODAL_WITH_DARK)
        {
            Vector3[] btnCorners = clickBtn.GetComponent<UIWidget>().worldCorners;
            Vector3 p1 = GlobalManager.uiCamera.WorldToScreenPoint(btnCorners[0]);
            Vector3 p2 = GlobalManager.uiCamera.WorldToScreenPoint(btnCorners[2]);
            // The highlight radius is half the click button's on-screen width. Corners at x=100
            // and x=180 give a radius of 40 pixels.
            float radius = (p2.x - p1.x) / 2;
            modalShade.SetAreaHighlight(clickBtn.GetPosition(), Convert.ToInt32(radius));
        }
    }

    protected override void OnClose(XEvent e)
    {
        base.OnClose(e);
        if (m_cb != null)
        {
            // The callback gets a tree whose only key is "cancel".
            m_cb.Invoke(JsonTree.Create("cancel", m_cancel));
        }
    }

    void Say(string words)
    {
        sayArea.SetActive(true);
        // Placed after AdjustBtn has moved the click button, so the bubble is positioned next to
        // the button's final spot.
        UIMgr.SetWidgetPosNearRef(sayArea.GetComponent<UIWidget>(), clickBtn.GetComponent<UIWidget>());
        sayArea.GetWidget<UILabel>("Words").SetTextKey(words);
    }

    public static void ShowGuideUI(JsonTree cfg, UIEventCallback cb = null)
    {
        UIMgr.instance.ShowUI("GuideClickUI", JsonTree.Create("cfg", cfg, "cb", cb));
    }

    [ContextMenu("Test")]
    void Test()
    {
        ShowGuideUI(JsonTree.Create("widget_path", "zhucheng_logic/fuben", "words", "xxxx", "hero_res_path", "bahamute"), (JsonTree e)=> { Debug.Log("finish"); });
    }
}
