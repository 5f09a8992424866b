/*
 * A panel showing the nation's name, current and next level badges, a power bar, and a numbered
 * list of level benefits. The nation_grow config is keyed by the level number as a string, and a
 * null subtree is treated as a missing level. The header always uses the actual nation level. The
 * prev and next buttons call UpdateContent again with a neighbouring level, so the player can
 * browse the benefits of other levels.
 */
using UnityEngine;

public class UINationDetail : XUI
{
	private NationController m_nationCtrl;

	public UINationDetail()
	{

	}

	protected override void OnStart()
	{
		base.OnStart();

		// 灰不到其他界面
		modal = MODAL_TYPE.MODAL;

		xButton("ruleBtn").SetListener(delegate()
			{
				UIMgr.instance.ShowUI("NationRuleUI");
			}
		);
	}

	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);

		m_nationCtrl = GlobalManager.main_actor.GetNationCotroller();

		// 更新
		Updata();
	}

	private void Updata()
	{
		// 更新头部
		UpdateHeader();

		// 等级
		int curLevel = m_nationCtrl.nationLevel;

		// 更新内容
		UpdateContent(curLevel);
	}

	private void UpdateHeader()
	{
		int nationLevel = m_nationCtrl.nationLevel;
		int nationPower = m_nationCtrl.nationPower;

		// 取配置
		JsonTree cfg = ConfigManager.GetConfig("nation_grow");
		JsonTree curCfg = cfg.GetSubJsonTree(nationLevel.ToString());
		// At the highest configured level this is null and the next badge is hidden.
		JsonTree nextCfg = cfg.GetSubJsonTree((nationLevel + 1).ToString());

		// 国家名
		xLabel("NationName").text = m_nationCtrl.nationName;

		// 当前等级框
		GameObject curNationLevel = gameObject.FindSubObjectRecursive("curNationLevel");
		curNationLevel.GetComponentInChildren<UILabel>().SetTextKey(curCfg.GetString("name"));
		curNationLevel.GetComponent<UISprite>().SetSpriteName(curCfg.GetString("icon"));
		curNationLevel.GetWidget<XStarLevel>("StarLevel").SetStarLevel(curCfg.GetInt("star_level"));

		// 下一等级框
		GameObject nextNationLevel = gameObject.FindSubObjectRecursive("nextNationLevel");
		if (nextCfg != null)
		{
			nextNationLevel.SetActive(true);
			nextNationLevel.GetComponent<UISprite>().SetSpriteName(nextCfg.GetString("icon"));
			nextNationLevel.GetComponentInChildren<UILabel>().SetTextKey(nextCfg.GetString("name"));
			nextNationLevel.GetWidget<XStarLevel>("StarLevel").SetStarLevel(nextCfg.GetInt("star_level"));
		}
		else
		{
			nextNationLevel.SetActive(false);
		}

		// 战力条
		int curMaxPower = curCfg.GetIntList("need_power")[1];

		// 得到进度
		XSmoothSlideBar slidebar = xWidget<XSmoothSlideBar>("ProcessBar");
		slidebar.SetTargetValue((float)nationPower / curMaxPower);
		slidebar.SetText(nationPower + "/" + curMaxPower);
	}

	/// <summary>
	/// Each call re-registers both listeners around the level it was given. At level 3, prev shows
	/// 2 and next shows 4, if those levels are configured.
	/// </summary>
	private void UpdateContent(int curNationLevel)
	{
		GameObject prevLevelBtn = gameObject.FindSubObjectRecursive("prevLevelBtn");
		GameObject nextLevelBtn = gameObject.FindSubObjectRecursive("nextLevelBtn");

		JsonTree cfg = ConfigManager.GetConfig("nation_grow");
		JsonTree curCfg = cfg.GetSubJsonTree(curNationLevel.ToString());
		JsonTree nextCfg = cfg.GetSubJsonTree((curNationLevel + 1).ToString());
		JsonTree prevCfg = cfg.GetSubJsonTree((curNationLevel - 1).ToString());

		// 显示等级
		xWidget<UILabel>("NationLevelTitle").text = string.Format(Localization.Get("s_cur_nation_level_benefit"),
			Localization.Get(curCfg.GetString("name")),
			curCfg.GetInt("star_level")
		);

		if (prevCfg != null)
		{
			prevLevelBtn.SetActive(true);
			prevLevelBtn.SetListener(delegate()
			{
				UpdateContent(curNationLevel - 1);
			});
		}
		else
		{
			prevLevelBtn.SetActive(false);
		}

		if (nextCfg != null)
		{
			nextLevelBtn.SetActive(true);
			nextLevelBtn.SetListener(delegate()
			{
				UpdateContent(curNationLevel + 1);
			});
		}
		else
		{
			nextLevelBtn.SetActive(false);
		}

		// Shows the benefits of the level being browsed, which need not be the actual nation
		// level.
		UpdateRule(curCfg);
	}

	private void UpdateRule(JsonTree cfg)
	{
		XLayout xlayout = xWidget<XLayout>("Layout");
		xlayout.auto_adjust_size = true;
		xlayout.Clear();

		// 编号
		int idx = 1;

		// 显示体力加成
		float addStamina = cfg.GetFloat("stamina");
		if (addStamina > 0)
		{
			// The "p" format renders a fraction as a percentage, so 0.1 is displayed as 10
			// percent.
			xlayout.AddVertical().SetCSSTag("nation_detail/lbl").AddText(string.Format(Localization.Get("s_nation_add_stamina"), idx, addStamina.ToString("p")));
			++idx;
		}

		// 显示精力加成
		float addEnergy = cfg.GetFloat("energy");
		if (addEnergy > 0)
		{
			xlayout.AddVertical().SetCSSTag("nation_detail/lbl").AddText(string.Format(Localization.Get("s_nation_add_energy"), idx, addEnergy.ToString("p")));
			++idx;
		}

		// 显示金币加成
		float addMoney = cfg.GetFloat("money");
		if (addMoney > 0)
		{
			xlayout.AddVertical().SetCSSTag("nation_detail/lbl").AddText(string.Format(Localization.Get("s_nation_add_money"), idx, addMoney.ToString("p")));
			++idx;
		}

		// 显示技能点加成
		float addSkillPoint = cfg.GetFloat("skill_points");
		if (addSkillPoint > 0)
		{
			xlayout.AddVertical().SetCSSTag("nation_detail/lbl").AddText(string.Format(Localization.Get("s_nation_add_skill_points"), idx, addSkillPoint.ToString("p")));
			++idx;
		}

		// 显示成就点加成
		float addNobilityHonor = cfg.GetFloat("nobility_honor");
		if (addNobilityHonor > 0)
		{
			xlayout.AddVertical().SetCSSTag("nation_detail/lbl").AddText(string.Format(Localization.Get("s_nation_add_nobility_honor"), idx, addNobilityHonor.ToString("p")));
			++idx;
		}

		// 显示爵位币加成
		float addNobilityMoney = cfg.GetFloat("nobility_money");
		if (addNobilityMoney > 0)
		{
			xlayout.AddVertical().SetCSSTag("nation_detail/lbl").AddText(string.Format(Localization.Get("s_nation_add_nobility_money"), idx, addNobilityMoney.ToString("p")));
			++idx;
		}

		// 计算
		xlayout.Layout();
	}
}
