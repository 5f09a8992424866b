/*
 * Shows the result of a TWM fight: TW, rank and reward bonus before and after, plus the current
 * attack team. The reward tree passed to Show becomes m_reward in OnShow and drives UpdateUI.
 * UpdateUI also opens the rank prompt when the fight earned rank diamonds.
 */
using UnityEngine;

public class UITwmReward : XUI
{
	private JsonTree m_reward;
	private PropController m_psCtrl;
	private HeroController m_heroCtrl;
    private TwmController m_twmCtrl;
	
	private UITwmReward()
	{
		modal = MODAL_TYPE.MODAL_WITH_DARK;
	}
	
	protected override void OnStart()
	{
		base.OnStart();

        NGUIEx.SetListener(xButton("Back"), ReturnCity);
	}
	
	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);

		m_psCtrl = GlobalManager.main_actor.GetPropController();
		m_heroCtrl = GlobalManager.main_actor.GetHeroController();
        m_twmCtrl = GlobalManager.main_actor.GetTwmController();
		
		m_reward = e.ps;
		
		UpdateUI();
	}
	
	private void UpdateUI()
	{
        try
        {
            xLabel("tw_area/last_val").text = LocalizationMgr.FormatNumber(m_reward.GetInt("old_tw"));
            xLabel("tw_area/cur_val").text = LocalizationMgr.FormatNumber(m_reward.GetInt("tw"));
            // Ranks arrive zero-based and are shown one-based.
            xLabel("rank_area/last_val").text = (m_reward.GetInt("old_rank") + 1).ToString();
            xLabel("rank_area/cur_val").text = (m_reward.GetInt("rank") + 1).ToString();
            // Bonuses are fractions turned into whole percents, so 0.25 becomes "25%".
            xLabel("reward_area/last_val").text = (Mathf.RoundToInt(m_reward.GetFloat("old_bonus_add_p") * 100)).ToString() + "%";
            xLabel("reward_area/cur_val").text = (Mathf.RoundToInt(m_reward.GetFloat("bonus_add_p") * 100)).ToString() + "%";

			XHeroViewList list = xWidget<XHeroViewList>("hero_list");
			list.hero_list = m_twmCtrl.GetAttackTeamHeros();
            if (m_reward.GetInt("twm_rank_diamonds") > 0)
            {
                // The third argument is the number of places climbed, old_rank minus rank: going
                // from rank 9 to rank 4 passes 5. Best and current rank are passed one-based.
                UITwmRankPrompt.Show(m_reward.GetInt("best_rank") + 1, m_reward.GetInt("rank") + 1,
                        m_reward.GetInt("old_rank") - m_reward.GetInt("rank"),
                        m_reward.GetInt("twm_rank_diamonds"));
            }
        }
        catch (System.Exception exp)
        {
            GlobalManager.LogException(exp);
        }
    }

    private void ReturnCity()
    {
        GlobalManager.instance.currentState.ReturnToLastUI();
    }
    
    public static void Show(JsonTree reward)
    {
        UIMgr.instance.ShowUI("TwmRewardUI", reward);
    }
}
