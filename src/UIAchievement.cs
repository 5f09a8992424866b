/*
 * Shows the main actor's achievement tasks for one category tab, one list row per task, and marks
 * tabs that have pending guide hints. OnStart binds the category toggle so that switching tabs
 * reloads the list. OnShow selects tab "1", subscribes to guide events and calls UpdateUI, which
 * fills the list and then the tab markers. Each row takes its progress from the task tree and its
 * text, target and rewards from the config named by "cur_task". The row's button either goes to
 * the task or claims its reward, and a claim rebuilds the whole view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIAchievement : XUI
{
    /// <summary>
    /// Set in OnStart and read by OnShow and UpdateUI. The current tab's object name is the
    /// sub-category passed to the task controller.
    /// </summary>
    UIToggleEx m_categoryTab;

    private UIAchievement()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
        isNeedGoBack = true;
    }
  
    protected override void OnStart()
    {
        base.OnStart();
        try
        {
            m_categoryTab = xWidget<UIToggleEx>("category");
            m_categoryTab.SetListener(() =>
            {
                UpdateAchievements(m_categoryTab.currentTab.name);
            });
        }
        catch (Exception e) { GlobalManager.LogException(e); }
    }

    void UpdateGuidePointState()
    {
        var guideCtrl = GlobalManager.main_actor.GetGuideController();
        var tabs = m_categoryTab.gameObject.GetSubObjects();
        foreach (var tab in tabs)
        {
            // Each tab object's name is added to the "actor.achievement." prefix, so a tab named
            // "1" is checked as "actor.achievement.1".
            tab.SetGuidePoint(guideCtrl.IsNeedHandle("actor.achievement." + tab.name));
        }
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        m_categoryTab.SetTab("1", false);
        // Guide events under "actor.achievement" re-run only the marker refresh, not the list
        // rebuild.
        GlobalManager.main_actor.GetGuideController().SetEventListener("actor.achievement", this, xe => UpdateGuidePointState());
        UpdateUI();
    }

    private void UpdateUI()
    {
        UpdateAchievements(m_categoryTab.currentTab.name);
        UpdateGuidePointState();
    }

    void UpdateAchievements(string sub_category)
    {
        try
        {
            List<JsonTree> task_list = GameObjectComponentEx.GetTaskController(GlobalManager.main_actor).GetAchievements(sub_category);
            XList uiTaskList = xWidget<XList>("task_list");
            // The row count is matched to the task count so that the loop can index rows and tasks
            // together.
            uiTaskList.Resize(task_list.Count);
            for (int i = 0; i < uiTaskList.count; i++)
            {
                var item = uiTaskList[i];
                var task = task_list[i];
                var task_cfg = ConfigManager.GetConfig("task", task.GetString("cur_task"));
                NGUIEx.SetTextKey(item.GetWidget<UILabel>("name"), task_cfg.GetString("name"));
                item.GetWidget<UILabel>("desc").text = TaskController.FormatTaskDesc(task_cfg.GetString("desc"), task, task_cfg);
                item.GetWidget<XViewBox>("vb").SetReward(task_cfg);
                // The counter joins the raw strings, so value 3 and target_value 10 give "3/10".
                item.GetWidget<UILabel>("counter").text = task.GetString("value") + "/" + task_cfg.GetString("target_value");
                var xReward = NGUIEx.GetWidget<XLayout>(item, "reward_layout");
                // The row's reward layout is reused between rebuilds, so it is cleared before it
                // is set up as a fixed-size, left-aligned horizontal row and refilled.
                xReward.Clear();
                xReward.auto_adjust_size = false;
                xReward.SetCSSTag("daily_task");
                xReward.align = UIWidget.Pivot.Left;
                xReward.dir = XLayout.Direction.Horizontal;
                xReward.AddRewards(task_cfg);
                xReward.Layout();
                var uiBtn = NGUIEx.GetWidget<UIButton>(item, "action");
                // Finished means progress has reached the target: value 10 against target 10 is
                // finished, and 9 is not. The flag picks the button label and action and also
                // toggles the "finish" marker.
                bool finished = task.GetInt("value") >= task_cfg.GetInt("target_value");
                if (!finished)
                {
                    NGUIEx.SetTextKey(uiBtn, "s_goto");
                    NGUIEx.SetListener(uiBtn, () => TaskController.GotoTask(task, task_cfg));

                }
                else
                {
                    NGUIEx.SetTextKey(uiBtn, "s_take");
                    NGUIEx.SetListener(uiBtn, () =>
                    {
                        // task is declared inside the loop, so each button claims its own row's
                        // task. The completion callback rebuilds the list and the markers.
                        GlobalManager.main_actor.GetTaskController().TakeTaskReward(task, () => { UpdateUI(); });
                    });
                }
                item.gameObject.FindSubObject("finish").SetActive(finished);
            }
        }
        catch (Exception e) { GlobalManager.LogException(e); }
    }
}
