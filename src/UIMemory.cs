/*
 * A screen for activating a hero's next memory. It shows the current and next quality, growth bars
 * with the bonus that memory would add, and its item and money costs. OnShow stores the hero tree
 * and the controllers, then calls UpdateUI. UpdateUI runs again after a successful activation and
 * its money listener re-checks the costs when money changes. The activate button is enabled only
 * when a next memory exists and both costs are met.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIMemory : XUI
{
	/// <summary>
	/// Hero data taken from the show event's parameters.
	/// </summary>
	private JsonTree m_hero;
	private GameObject m_master;
	private HERO_QUALITY m_quality;
	private MemoryController m_memCtrl;

	/// <summary>
	/// The next memory to activate, recomputed on every UpdateUI. It is null when none remains, and
	/// the activate listener reads its id.
	/// </summary>
	private JsonTree m_memory;

	private UIButton m_activateBtn;

	private UIMemory()
	{
		mutexGroup = "Hero";
	}

	protected override void OnStart()
	{
		base.OnStart();
		try
		{
			m_activateBtn = xButton("activate");

			// After the controller's callback, this view is redrawn and HeroListUI is told to
			// update its hero view.
			m_activateBtn.SetListener(delegate()
			{
				m_master.GetMemoryController().ActivateMemory(m_hero, m_memory.GetString("id"), delegate()
				{
					UpdateUI();
					UIMgr.instance.OnEvent("HeroListUI", "UpdateHeroView");
				});
			});
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}

	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);
		m_hero = e.ps;
		m_quality = (HERO_QUALITY)m_hero.GetInt("quality");
		m_master = GlobalManager.main_actor;
		m_memCtrl = GlobalManager.main_actor.GetMemoryController();

		UpdateUI();
	}

	private void UpdateUI()
	{
		try
		{
			// 显示升星后的效果
			UpdateUpgradeInfo();

			// Fetched after UpdateUpgradeInfo, which does not depend on it.
			m_memory = MemoryController.GetNextMemoryNeedActivate(m_hero);

			// 显示成长增益
			UpdateGrowInfo(m_memory);

			// 显示升星消耗
			UpdateConsumeInfo(m_memory);

			// 钱变化时刷新
			m_master.GetPropController().SetPropertyChangeEventListener("money", this, delegate(XEvent e)
			{
				UpdateConsumeInfo(m_memory);
			});
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}

	private void UpdateUpgradeInfo()
	{
		// 升星前
		int cur_quality = m_hero.GetInt("quality");
		int cur_sub_quality = m_hero.GetInt("sub_quality");
		// A sub quality above 0 is shown as a suffix, so quality name plus sub quality 2 reads
		// "Name +2".
		if (cur_sub_quality > 0)
		{
			xLabel("lbl_cur_quality").text = string.Format("{0} +{1}",
				HeroController.QualityToName(cur_quality), cur_sub_quality);
		}
		else
		{
			xLabel("lbl_cur_quality").text = string.Format("{0}",
				HeroController.QualityToName(cur_quality));
		}
		xLabel("lbl_cur_quality").color = XColorTable.QualityToColor(cur_quality);

		XViewBox xcur = xWidget<XViewBox>("cur_quality");
		xcur.SetHero(m_hero);
		// The border comes from a quality serial number. The next border keeps cur_sn when
		// GetNextQuality returns true, and otherwise uses cur_sn + 1.
		int cur_sn = MemoryController.GetQualitySN(m_hero);
		xcur.SetBorder(XViewBox.GetHeroQualityBorder(cur_sn));

		// 升星后
		int next_quality, next_sub_quality;
		bool no_sub_quality = MemoryController.GetNextQuality(m_hero, out next_quality, out next_sub_quality);
		if (next_sub_quality > 0)
		{
			xLabel("lbl_next_quality").text = string.Format("{0} +{1}",
				HeroController.QualityToName(next_quality), next_sub_quality);
		}
		else
		{
			xLabel("lbl_next_quality").text = string.Format("{0}",
				HeroController.QualityToName(next_quality));
		}
		xLabel("lbl_next_quality").color = XColorTable.QualityToColor(next_quality);

		XViewBox xnext = xWidget<XViewBox>("next_quality");
		xnext.SetHero(m_hero);
		xnext.SetBorder(XViewBox.GetHeroQualityBorder(no_sub_quality ? cur_sn : (cur_sn + 1)));
	}

	/// <summary>
	/// Adds one row per property in the hero's n_cp_grow, skipping values of zero and properties
	/// whose config sets grow_hide. Each row has a name key "&lt;prop&gt;_grow" and a slider equal
	/// to the total growth at the current quality divided by grow_max (default 1). The label is ten
	/// times that, to one decimal. For a total of 3.2 and grow_max 8, the slider is 0.4 and the
	/// label reads "4.0".
	/// </summary>
	private void UpdateGrowInfo(JsonTree next_memory)
	{
		XLayout layout = xWidget<XLayout>("grow_info");
		layout.Clear();
		layout.auto_adjust_size = false;

		// 直接设置XLayout的CSS Tag, 在加载子UI时CSS tag会被全部继承
		layout.SetCSSTag("memory");

		// KEY:value格式的属性需要一行的长度
		XLayout line = layout.AddHorizontal().SetCSSTag("memory/header");

		// Null when there is no next memory. It is only read inside the next_memory != null
		// branch.
		JsonTree grow_tree = next_memory != null ? next_memory.GetSubJsonTree("n_cp_grow") : null;

		// 升星所需CP
		JsonTree original_grow = ConfigManager.GetConfig("object", m_hero.GetString("id")).GetSubJsonTree("n_cp_grow");

		// 当前英雄的成长数据
		JsonTree hero_grow = m_hero.GetSubJsonTree("n_cp_grow");

		// 获取当前品阶时的总成长数据，精度为浮点数2位小数
		JsonTree cur_quality_grow = MemoryController.GetQualityTotalGrow(m_hero, m_hero.GetInt("quality"), m_hero.GetInt("sub_quality"));

		foreach (KeyValuePair<string, object> pair in hero_grow)
		{
			JsonTree prop_desc = ConfigManager.GetConfig("property_desc", pair.Key);
			if (prop_desc == null) prop_desc = JsonTree.Empty;
			// 成长属性名称
			string grow_name = pair.Key + "_grow";
			// 取当前成长数值
			float cur_grow_value = Convert.ToSingle(pair.Value);
			if (cur_grow_value == 0)
			{
				continue;
			}

			// 滚动条不显示的属性
			if (prop_desc.GetBool("grow_hide", false)) continue;

			// 先给每行属性分配成固定一行高度的水平布局容器
			line = layout.AddHorizontal();

			line.AddHorizontal().SetCSSTag("memory/prop_name").AddTextKey(grow_name);

			// 成长进度条
			UIWidget item;
			line.AddHorizontal().AddWidget("progress_grow", out item);

			// SharedData.xml中设置grow_max
			float grow_rate = cur_quality_grow.GetFloat(pair.Key) / prop_desc.GetFloat("grow_max", 1);
			item.GetComponentInChildren<UISlider>().value = grow_rate;
			item.GetComponentInChildren<UILabel>().text = (grow_rate * 10).ToString("F1");

			// 详细数值展示, 记忆栏位
			if (next_memory != null)
			{
				line.BeginColor("green");
				
				// 得到2者乘积
				float grow_add = original_grow.GetFloat(pair.Key) * grow_tree.GetFloat(pair.Key);

				if (grow_add > 0.05f)
				{
					{
						// The figure in brackets scales the bonus by hero level: 0.2 at level 30
						// shows "(6.0)".
						float zero_all = grow_add * m_hero.GetInt("level");
						string zero_all_str = "(" + zero_all.ToString("F1") + ")";

						// Uses the same ×10/grow_max scale as the slider: 0.2 with grow_max 4
						// shows "0.5".
						string add_content = (grow_add * 10 / prop_desc.GetFloat("grow_max")).ToString("F1");

						// 显示格式
						line.AddText("  +  ");
						line.AddHorizontal().BeginColor("green").SetCSSTag("memory/prop_value").AddText(add_content)
							.AddSprite("prop_rank_up").AddText(zero_all_str);
					}
					
				}
			}
		}

		// 计算当前size
		layout.Layout();
	}

	private void UpdateConsumeInfo(JsonTree memory)
	{
		XLayout layout = xWidget<XLayout>("consume_info");
		layout.Clear();
		layout.auto_adjust_size = false;

		// 直接设置XLayout的CSS Tag, 其下的Item继承父XUI的CSS tag
		layout.SetCSSTag("memory/consume");

		XMoneyNeed moneyNeed = xWidget<XMoneyNeed>("activateNeedMoney");

		// With no memory left, the cost layout stays empty, the money shows 0 and the button is
		// disabled.
		if (memory == null)
		{
			moneyNeed.SetMoneyCount(0);
			m_activateBtn.isEnabled = false;
			return;
		}

		// 显示物品需求
		XLayout itemLayout = layout.AddHorizontal().SetCSSTag("memory/item_need");
		List<string> items = memory.GetStringList("need_item");

		// 物品灰态影响最终的按钮状态
		bool bCanActivate = true;
		// Without a need_item list, the item condition counts as met.
		if (items != null)
			bCanActivate = itemLayout.AddItemNeedList(items);

		// 显示金钱需求, 一行
		itemLayout = layout.AddHorizontal().SetCSSTag("memory/money_need");

		// 调整layout size
		layout.Layout();

		int need_money = memory.GetInt("need_money");
		// Compared against the current money, and re-evaluated by the money listener set in
		// UpdateUI.
		bool bEnough = GlobalManager.main_actor.GetPropController().GetInt("money") >= need_money;
		moneyNeed.SetMoneyCount(need_money);

		// 金钱影响最终的按钮状态
		// 1. 必须扣固定的钱
		// 2. 条件判断
		if (bCanActivate && bEnough)
		{
			m_activateBtn.isEnabled = true;
		}
		else
		{
			m_activateBtn.isEnabled = false;
		}
	}
}
