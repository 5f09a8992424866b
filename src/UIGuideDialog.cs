/*
 * A modal tutorial dialog that shows localized words in a speech area and waits for a tap on that
 * area. OnShow stores the config and the callback, then UpdateUI shows the words through Say.
 * BtnCallBack closes the UI and then invokes the callback with XEvent.Empty. In test mode
 * BtnCallBack runs on the next frame without any tap.
 */
using UnityEngine;

public class UIGuideDialog : XUI {
    public GameObject btnTemplate = null;
    
    UIGuideDialog() {
        modal = MODAL_TYPE.MODAL;
    }
    
    GameObject m_sayArea = null;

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
   
    JsonTree m_cfg;
    CsCallbackFunc m_cb;
    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        m_cfg = e.ps.GetSubJsonTree("cfg");
        m_cb = e.ps.GetObject("cb") as CsCallbackFunc;
        UpdateUI();

        if (TestManager.instance.isTesting)
        {
            GlobalManager.instance.NextFrame((XEvent xe) =>
            {
                BtnCallBack();
            });
        }
    }

    void UpdateUI()
    {
        sayArea.SetActive(false);

        string words = m_cfg.GetString("words");
        GameObject go = UIMgr.instance.FindUI(uiName);
        
        Say(words);
    }

    void Say(string words)
    {
        sayArea.SetActive(true);
        sayArea.GetWidget<UILabel>("Words").SetTextKey(words);
        // The whole speech area acts as the button; there is no separate confirm control.
        sayArea.SetListener(() =>
        {
            BtnCallBack();
        });
    }

    void BtnCallBack()
    {
        // Closing comes before the callback, so the callback runs with this dialog already closed.
        CloseUI();
        if (m_cb != null)
        {
            m_cb.Invoke(XEvent.Empty);
        }
    }

    /// <summary>
    /// cb may be null; BtnCallBack checks it before invoking.
    /// </summary>
    public static void ShowGuideDialog(JsonTree cfg, CsCallbackFunc cb)
    {
        UIMgr.instance.ShowUI("GuideDialogUI", JsonTree.Create("cfg", cfg, "cb", cb));
    }

    [ContextMenu("Test")]
    void Test()
    {
        ShowGuideDialog(JsonTree.Create("words", "xxxx"), (XEvent e) => { Debug.Log("finish"); });
    }
}
