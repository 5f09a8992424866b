/*
 * Popup that takes a task from the show params and looks up its config by "cur_task" to show the
 * name and rewards. Its ok button closes the popup and claims the reward. After the claim, the
 * daily task and achievement windows are told to refresh.
 */
using System;
using UnityEngine;

public class UITakeTaskReward : XUI
{
	string m_taskType;
	JsonTree m_task;

	UITakeTaskReward()
	{
	}

	protected override void OnStart()
	{
		base.OnStart();

		try
		{
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}

	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);
		
		try
		{
			m_task = e.ps.GetObject("task") as JsonTree;
			UpdateUI();
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}

	void UpdateUI()
	{
		JsonTree task = ConfigManager.GetConfig("task", m_task.GetString("cur_task"));

		NGUIEx.SetTextKey(xLabel("name"), task.GetString("name"));

		XLayout xReward = xWidget<XLayout>("reward_layout");
		xReward.Clear();
		xReward.auto_adjust_size = false;
		xReward.align = UIWidget.Pivot.Left;
		xReward.AddRewards(task);
		xReward.Layout();

		// The listener is set again on each UpdateUI, and its closure uses whatever task m_task
		// holds when clicked.
		NGUIEx.SetListener(xButton("ok"), delegate () {
			CloseUI();

			// The refresh events are sent from the callback TakeTaskReward receives, not right
			// after the click.
			GlobalManager.main_actor.GetTaskController().TakeTaskReward(m_task, delegate () {
				UIMgr.instance.OnEvent("DailyTaskUI", "UpdateUI", null);
				UIMgr.instance.OnEvent("AchievementUI", "UpdateUI", null);
			});
		});
    }

	public static void Show(JsonTree task)
	{
		UIMgr.instance.ShowUI("TakeTaskRewardUI", JsonTree.Create("task", task));
	}
}
