/*
 * Shows the daily-task list. UpdateDailyTasks sizes task_list to the task count and fills each row
 * from the task state and from the "task" config named by cur_task. Each row gets its name,
 * description, reward box, counter text, reward layout and action button. The button shows "taken"
 * when the status is not "open", "goto" while value is below target, and "take" once the target is
 * reached. Taking a reward calls the task controller and rebuilds the list from its callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class UIDailyTask : XUI
{
    private UIDailyTask()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
        isNeedGoBack = true;
    }
    // Use this for initialization
    protected override void OnStart()
    {
        base.OnStart();

        try
        {
        }
        catch (Exception exec)
        {
            GlobalManager.LogException(exec);
        }
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        try
        {
            UpdateUI();
        }
        catch (Exception exec)
        {
            GlobalManager.LogException(exec);
        }
    }

    private void UpdateUI()
    {
        UpdateDailyTasks();
    }

    private void UpdateDailyTasks()
    {
        try
        {
            
            List<JsonTree> daily_tasks = GlobalManager.main_actor.GetTaskController().GetDailyTasks();

            XList itemList = this.xWidget<XList>("task_list");
            itemList.Resize(daily_tasks.Count);

            // Example: a task whose value is 3 and target is 5 shows "3/5" and a goto button.
            for (int i = 0; i < itemList.count; ++i)
            {
                UIWidget item = itemList[i] as UIWidget;
                JsonTree task = daily_tasks[i];

                JsonTree task_cfg = ConfigManager.GetConfig("task", task.GetString("cur_task"));

                item.name = task_cfg.GetString("id");
                NGUIEx.SetTextKey(NGUIEx.GetWidget<UILabel>(item, "name"), task_cfg.GetString("name"));
                NGUIEx.SetTextKey(NGUIEx.GetWidget<UILabel>(item, "desc"), task_cfg.GetString("desc"));

                NGUIEx.GetWidget<XViewBox>(item, "vb").SetReward(task_cfg);
                // Outside the task's time window, the counter shows s_not_right_time. Otherwise it
                // shows value/target when the target is above 0, avail/max times when max is above
                // 0, and nothing in any other case.
                if (!TaskController.IsRightTime(task_cfg))
                {
                    NGUIEx.SetTextKey(NGUIEx.GetWidget<UILabel>(item, "counter"), "s_not_right_time");
                }
                else
                {
                    int target_value = task_cfg.GetInt("target_value");
                    if (target_value > 0)
                    {
                        NGUIEx.GetWidget<UILabel>(item, "counter").text = (task.GetString("value") + "/" + task_cfg.GetString("target_value"));
                    }
                    else if (task.GetInt("max_avail_times") > 0)
                    {
                        NGUIEx.GetWidget<UILabel>(item, "counter").text = (task.GetInt("avail_times")+"/" +task.GetInt("max_avail_times"));
                    }
                    else
                    {
                        NGUIEx.GetWidget<UILabel>(item, "counter").text = string.Empty;
                    }
                }

                XLayout rewards = NGUIEx.GetWidget<XLayout>(item, "reward_layout");
                rewards.Clear();
                rewards.auto_adjust_size = false;
                rewards.SetCSSTag("daily_task");
                rewards.align = UIWidget.Pivot.Left;
                rewards.dir = XLayout.Direction.Horizontal;
                rewards.AddRewards(task_cfg);
                rewards.Layout();

                UIButton actionBtn = NGUIEx.GetWidget<UIButton>(item, "action");

                // Each row starts enabled, with the Button8 sprite and the finish marker hidden;
                // the branches below override this.
                actionBtn.isEnabled = true;
                NGUIEx.SetButtonSpriteName(actionBtn.GetComponent<UIButton>(), "Button8");
                item.gameObject.FindSubObject("finish").SetActive(false);
                if (task.GetString("status") != "open") //完成
                {
                    NGUIEx.SetTextKey(actionBtn, "s_taken");
                    actionBtn.isEnabled = false;
                    item.gameObject.FindSubObject("finish").SetActive(true);
                }
                else
                {
                    // A target_value of 0 makes any non-negative value count as reached.
                    bool task_can_be_taken = task.GetInt("value") >= task_cfg.GetInt("target_value");
                    if (!task_can_be_taken) //没达到
                    {
                        NGUIEx.SetTextKey(actionBtn, "s_goto");
                        NGUIEx.SetListener(actionBtn, delegate()
                            {
                                TaskController.GotoTask(task, task_cfg);
                            });
                    }
                    else //完成
                    {
                        NGUIEx.SetTextKey(actionBtn, "s_take");

                        bool is_right_time = TaskController.IsRightTime(task_cfg);
                        if (!is_right_time)
                        {
                            actionBtn.isEnabled = false;
                            // Skips the rest of this row, so it keeps the take text with the
                            // button disabled, the Button8 sprite, no finish marker and no
                            // listener.
                            continue;
                        }
                        NGUIEx.SetButtonSpriteName(actionBtn.GetComponent<UIButton>(), "Button7");
                        item.gameObject.FindSubObject("finish").SetActive(true);
                        NGUIEx.SetListener(actionBtn, delegate()
                        {
                            GlobalManager.main_actor.GetTaskController().TakeTaskReward(task, delegate()
                            {
                                // Rebuilds every row after a successful claim, so the claimed
                                // task's status is shown.
                                UpdateUI();
                            });
                        });
                    }
                }
            }
        }
        catch (Exception exec)
        {
            GlobalManager.LogException(exec);
        }
    }
}
