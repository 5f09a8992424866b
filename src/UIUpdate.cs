/*
 * Full-screen progress screen for an update. Show wraps an UpdateState object in the event tree,
 * and OnShow unpacks it. Unity's per-frame Update then copies its progress and description onto
 * the slider and the two labels.
 */
using UnityEngine;

public class UIUpdate : XUI
{
    private UpdateState m_updateState;
    private UISlider m_slider;
    private UILabel m_value;
    private UILabel m_updateDesc;

    private UIUpdate()
    {
        uiType = UI_TYPE.FULL_SCREEN;
    }

    protected override void OnStart()
    {
        base.OnStart();
        m_slider = this.xWidget<UISlider>("progress");
        m_value = xLabel("progress_value");
        m_updateDesc = xLabel("update_desc");
    }

    protected override void OnShow(XEvent xe)
    {
        try
        {
            base.OnShow(xe);

            // The state is held by reference, so progress made elsewhere appears on the next
            // frame.
            m_updateState = xe.ps.GetObject("update_state") as UpdateState;

            m_slider.value = 0;
            xLabel("core_version").text = VersionNo.core_version_string;
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    void Update()
    {
        m_slider.value = m_updateState.progress;
        // The percent is truncated, not rounded, so a progress of 0.999 shows as 99%.
        m_value.text = ((int)(m_updateState.progress*100)).ToString() + "%";
        m_updateDesc.text = m_updateState.update_desc;
    }

    public static void Show(UpdateState state)
    {
        UIMgr.instance.ShowUI("UpdateUI", JsonTree.Create(
            "update_state", state
        ));
    }
}
