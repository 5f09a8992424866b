/*
 * Fills the TWM rule text by formatting one localized template with the player's TW, rank, reward
 * bonus percent, highest TW and best rank, all read from the TWM controller.
 */
using UnityEngine;

public class UITwmRule : XUI
{
	private TwmController m_twCtrl;
	
	private UITwmRule()
	{
		isNeedGoBack = false;
		modal = MODAL_TYPE.MODAL_WITH_DARK;
	}
	
	protected override void OnStart()
	{
		base.OnStart();
	}
	
	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);
		
		m_twCtrl = GlobalManager.main_actor.GetTwmController();
		
		PropController ps = GlobalManager.main_actor.GetPropController();
		
		try
		{
			UpdateUI();
		}
		catch(System.Exception exp)
		{
			GlobalManager.LogException(exp);
		}
	}
	
	private void UpdateUI()
	{
		string ruleText = Localization.Get("s_twm_rule_text");

		string rbpText = (Mathf.RoundToInt(m_twCtrl.bonus_add_percent * 100)).ToString() + "%";
		
		// The argument order must match placeholders {0} to {4} in s_twm_rule_text.
		xLabel("rule_text").text = string.Format(ruleText,
			LocalizationMgr.FormatNumber(m_twCtrl.tw), m_twCtrl.rank, rbpText,
			m_twCtrl.max_tw, m_twCtrl.best_rank);
	}
}
