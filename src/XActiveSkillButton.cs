/*
 * Drives a skill button made of a view box, an HP bar and a circular rage bar. Each part is looked
 * up by type or name on first access and then cached. The skill can be used only when the last
 * SetRageBar value was exactly 1 and SetCanUseSkill is called with true. In that case the view box
 * is enabled and a rage-full effect is shown; the effect is created once and reused until
 * OnDisable destroys it. XBattleTimeCountDown supplies the remaining battle time to a countdown.
 */
using UnityEngine;


public class XActiveSkillButton : XUIBehaviour
{
    private GameObject m_rageFullFxObj = null;
    private XViewBox m_viewbox = null;
    private XMultiSmoothSlideBar m_hpBar = null;
    private GameObject m_rage = null;
    private bool m_rageFullState = false;
    private bool m_lowHpState = false;
    private GameObject m_heroObj = null;

    private XViewBox viewbox
    {
        get
        {
            // The cache is checked for null, so a failed lookup is tried again on every access.
            if (m_viewbox != null)
            {
                return m_viewbox;
            }
            m_viewbox = gameObject.GetComponentInChildren<XViewBox>();
            return m_viewbox;
        }
    }

    private XMultiSmoothSlideBar hpBar
    {
        get
        {
            if (m_hpBar != null)
            {
                return m_hpBar;
            }
            m_hpBar = this.xWidget<XMultiSmoothSlideBar>("HpBar");
            return m_hpBar;
        }
    }

    private GameObject rage
    {
        get
        {
            if (m_rage != null)
            {
                return m_rage;
            }
            m_rage = GameObjectEx.FindSubObjectRecursive(gameObject, "Rage");
            return m_rage;
        }
    }

    void Start()
    {

    }

    private void SetRageFullState(bool b)
    {
        m_rageFullState = b;
    }

    private void SetLowHpState(bool b)
    {
        m_lowHpState = b;
        if (b)
        {
            // Low HP is shown only through the view box border; an empty string clears the border.
            viewbox.SetBorder("low_hp");
        }
        else
        {
            viewbox.SetBorder(string.Empty);
        }
    }

    private void Clear()
    {
        viewbox.Clear();
        SetLowHpState(false);
        SetRageFullState(false);
    }

    public void SetSkill(JsonTree hero)
    {
        Clear();
        viewbox.SetHeroCircle(hero);
        viewbox.showTip = false;
    }

    public void SetHpBar(float f) 
    {
        this.SetHpBar(f, true);   
    }

    public void SetHpBar(float f, bool anim)
    {
        hpBar.SetTargetValue(f, anim);
    }


    public void SetRageBar(float f)
    {
        this.SetRageBar(f, true);
    }

    public void SetRageBar(float f, bool anim)
    {
        if (!rage.activeSelf)
        {
            rage.SetActive(true);
        }
        rage.GetComponent<XSmoothCircleSliderBar>().SetTargetValue(f, anim);
        // Exact equality is used, so a value such as 0.999 leaves the rage-full state off.
        if (f == 1f)
        {
            SetRageFullState(true);
        }
        else
        {
            SetRageFullState(false);
        }
    }

    public void SetCanUseSkill(bool b)
    {
        // This reads the state set by SetRageBar, so SetRageBar must be called first for a value
        // of 1 to count.
        bool isCanUse = m_rageFullState && b;
        this.SetEnable(isCanUse);
        if (isCanUse)
        {
            ShowRageFullFx(true);
        }
        else
        {
            ShowRageFullFx(false);
        }

    }

    private void ShowRageFullFx(bool b)
    {
        if (b)
        {
            if (m_rageFullFxObj == null)
            {
                // The effect is made on the first show, on the rage widget, and is only hidden and
                // shown after that.
                m_rageFullFxObj = UIMgr.instance.PlayFX(rage.GetComponent<UIWidget>(), "ui/ui_fx_nuqi01", 0, null);
            }
            m_rageFullFxObj.SetActive(true);
        }
        else
        {
            if (m_rageFullFxObj != null)
            {
                m_rageFullFxObj.SetActive(false);
            }
        }
    }

    public void SetGray()
    {
        viewbox.SetEnable(false);
        viewbox.SetGray(true);
        // Clearing rage-full here keeps a later SetCanUseSkill(true) from enabling the button
        // until SetRageBar(1) is called again.
        this.SetRageFullState(false);
    }

    public void SetEnable(bool b)
    {
        viewbox.SetEnable(b);
    }

    public void SetListener(JsonTree userdata, UIEventCallback cb)
    {
        // userdata is passed on to the view box.
        viewbox.SetListener(userdata, cb);
    }

    public void SetHeroObj(GameObject heroObj)
    {
        m_heroObj = heroObj;
    }

    public object GetHeroObj()
    {
        return m_heroObj;
    }

    void OnDisable()
    {
        if (m_rageFullFxObj != null)
        {
            // The effect is destroyed, not hidden, so the next show creates a new one.
            Object.Destroy(m_rageFullFxObj);
            m_rageFullFxObj = null;
        }
    }
}




public class XBattleTimeCountDown : XCountdown
{
    override protected int GetRemainingSeconds()
    {
        // Returns 0 when there is no current battle state.
        BattleState bs = GlobalManager.instance.currentBattleState;
        if (bs != null)
        {
            return bs.remainingBattleTime;
        }
        return 0;
    }
}
