/*
 * Shows the player's strength summary with a server-supplied range and lets the player request an
 * assessment. Show fetches the range from /twm/queryTwRange and opens AssessTwUI with the
 * response. OnShow keeps that response as m_range, then fills the header, hero count, total combat
 * power and the min~max range.
 */
using UnityEngine;

public class UIAssessTw : XUI
{
    #region 变量
    /// <summary>
    /// 战力管理
    /// </summary>
    private TwmController m_twCtrl;
    /// <summary>
    /// 计算战力的区间
    /// </summary>
    JsonTree m_range;

    #endregion

    private UIAssessTw()
    {
        modal = XUI.MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        m_twCtrl = GlobalManager.main_actor.GetTwmController();
        m_range = e.ps;
        UpdateUI();
    }

    private void UpdateUI()
    {

        MainActorController mac = GlobalManager.main_actor.GetMainActorController();
        this.xWidget<UILabel>("header/name").text = mac.name;
        this.xWidget<UILabel>("header/lbl_level/val").text = mac.level.ToString();
        this.xWidget<UILabel>("header/lbl_nobility/val").SetTextKey(mac.nobiltiy.GetString("name"));
        this.xWidget<UISprite>("header/icon_nobility").spriteName = mac.nobiltiy.GetString("icon");

        HeroController hc = GlobalManager.main_actor.GetHeroController();
        this.xWidget<UILabel>("hero_count").text = hc.hero_count.ToString();
        this.xWidget<UILabel>("total_combat_power").text = hc.GetAllHeroCombatPower().ToString();

        // Both ends come from the response that opened the screen, formatted for display.
        this.xWidget<UILabel>("assessed_tw").text = LocalizationMgr.FormatNumber(m_range.GetInt("min_tw")) + "~" + LocalizationMgr.FormatNumber(m_range.GetInt("max_tw"));

        NGUIEx.SetListener(this.xWidget<UIButton>("assess"), delegate()
        {
            // The screen closes only when AssessTw invokes its callback.
            m_twCtrl.AssessTw(delegate() { CloseUI(); });
        });

    }
    /// <summary>
    /// 展示主界面并请求数据
    /// </summary>
    public static void Show()
    {
        // Automatic result checking is off, so an error reaches the callback, which then does not
        // open the screen.
        GlobalManager.requestMgr.Request("/twm/queryTwRange", JsonTree.Create(), delegate(string url, JsonTree req, string error, JsonTree res)
        {
            if (error != "ok" || res == null)
                return;
            // The response tree becomes the event parameters that OnShow reads, so it carries
            // min_tw and max_tw.
            UIMgr.instance.ShowUI("AssessTwUI", res);
        }, true, true);
    }
}
