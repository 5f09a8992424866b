/*
 * A dark modal that lists the rewards of the arena controller's current nobility; a tap anywhere
 * closes it through OnClickScreen. OnShow caches the controller, and UpdateRewardInfo rebuilds the
 * reward layout. The layout has a title naming the nobility and up to three rows: max skill
 * points, diamonds and items, each added only when nonzero or non-empty.
 */
using UnityEngine;

public class UINobilityLevelup : XUI
{
    private ArenaController m_arenaCtrl;

    UINobilityLevelup()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
        m_clickThrough = true;
    }
    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        PropController temPropCtrl = GlobalManager.main_actor.GetPropController();
        // UpdateRewardInfo logs its own exceptions, so this catch covers only the controller
        // lookup.
        try
        {
            m_arenaCtrl = GlobalManager.main_actor.GetArenaController();
            UpdateRewardInfo();
        }
        catch (System.Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    protected override void OnClickScreen()
    {
        CloseUI();
    }

    private void UpdateRewardInfo()
    {
        try
        {
            XLayout info = this.xWidget<XLayout>("reward");
            info.SetCSSTag("arena_nobility_reward");
            info.auto_adjust_size = false;
            info.Clear();
            var newNobilityInfo = m_arenaCtrl.nobility;

            UILabel titleLabel = xLabel("nobility_reward");
            titleLabel.text = string.Format(Localization.Get("s_nobility_reward_title"), Localization.Get(newNobilityInfo.GetString("name"))).ToString();

            XLayout line = null;
            // A zero value skips the row, so a nobility with no rewards shows only the title.
            int rewardSkillPoints = newNobilityInfo.GetInt("reward_max_skill_points");
            if (rewardSkillPoints != 0)
            {
                line = info.AddHorizontal();
                line.AddMaxSkillPoints(rewardSkillPoints);
            }
            if (newNobilityInfo.GetInt("reward_diamonds") != 0)
            {
                line = info.AddHorizontal();
                line.AddHorizontal().AddTextKey("s_reward_diamonds");
                line.AddDiamond(newNobilityInfo.GetInt("reward_diamonds"));
            }
            var rewardItems = newNobilityInfo.GetStringList("reward_items");
            // An empty reward_items list adds no row.
            if (rewardItems.Count != 0)
            {
                line = info.AddHorizontal();
                line.AddHorizontal().AddTextKey("s_reward_items");
                line.AddItemList(rewardItems);
            }
            info.Layout();
        }
        catch (System.Exception ex)
        {
            GlobalManager.LogException(ex);
        }

    }

    public static void Show()
    {
        UIMgr.instance.ShowUI("NobilityLevelUpUI");
    }
}
