using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class TaskController : XActorBehaviour {

    GuideController m_guideCtrl = null;
    JsonTree m_tasks = null;

    Dictionary<string, bool> m_tempAchievementFinishState = new Dictionary<string, bool>();	

    protected override void OnStart() {
        base.OnStart();
        m_tasks = GlobalManager.main_actor.GetPropController().GetSubJsonTree("tasks");
        m_guideCtrl = GlobalManager.main_actor.GetGuideController();
        gameObject.GetPropController().SetPropertyChangeEventListener("level", this, delegate(XEvent e) {
            CheckIsHasTaskFinish();
        });
		gameObject.GetPropController().SetPropertyChangeEventListener("tasks", this, delegate(XEvent e) {
            CheckIsHasTaskFinish();
        });
        CheckIsHasTaskFinish();
    }

    void CheckIsHasTaskFinish() {
        List<JsonTree> cur_tasks = GetTaskShowList(TASK_CATEGORY.DAILY_TASK, "1", false, false);
        bool is_has = false;
        foreach (JsonTree it in cur_tasks) {
            JsonTree task_cfg = ConfigManager.GetConfig("task", it.GetString("cur_task"));
            bool is_finish = it.GetInt("value") >= task_cfg.GetInt("target_value") && IsAvailTimesEnough(it) && IsRightTime(task_cfg);
            if (is_finish) {
                is_has = true;
                break;
            }
        }
        m_guideCtrl.SetHandleState("actor.daily", is_has);

        List<JsonTree> cur_tasks_achievement = GetTaskShowList(TASK_CATEGORY.ACHIEVEMENT, string.Empty, false, false);
        m_tempAchievementFinishState.Clear();
        foreach (JsonTree it in cur_tasks_achievement) {
            JsonTree task_cfg = ConfigManager.GetConfig("task", it.GetString("cur_task"));
            bool is_finish = it.GetInt("value") >= task_cfg.GetInt("target_value");
            string t = it.GetString("sub_category");
            bool ocs;
            if (m_tempAchievementFinishState.TryGetValue(t, out ocs)) {
                if (ocs == false) {
                    m_tempAchievementFinishState[t] = is_finish;
                }
            } else {
                m_tempAchievementFinishState.Add(t, is_finish);
            }
        }
        foreach(var it in m_tempAchievementFinishState) {
            m_guideCtrl.SetHandleState("actor.achievement." + it.Key, it.Value);
        }
    }

    public List<JsonTree> GetDailyTasks() {
        return GetTaskShowList(TASK_CATEGORY.DAILY_TASK, "1", true, true);
    }

    public List<JsonTree> GetTaskShowList(TASK_CATEGORY category, string sub_category, bool isSort, bool includeClosed) {
        List<JsonTree> l = new List<JsonTree>();
        int actor_level = GlobalManager.main_actor.GetPropController().GetInt("level");
        foreach (var it2 in m_tasks) {
            var it = it2.Value as JsonTree;
            if (it.prototype == null) {
                it.prototype = ConfigManager.GetConfig("task_type", it2.Key);
            }
            JsonTree task_cfg = ConfigManager.GetConfig("task", it.GetString("cur_task"));
            if (task_cfg == null) {
                #if UNITY_EDITOR
                Debug.LogError(string.Concat("no task_cfg id=", it.GetString("cur_task")));
                #endif
                continue;
            }
            if (it.GetEnum<TASK_CATEGORY>("category") != category) {
                continue;
            }
            if (!IsActorQualified(task_cfg)) {
                continue;
            }
            if (!includeClosed && it.GetString("status") != "open") {
                continue;
            }
            if (!string.IsNullOrEmpty(sub_category)) {
                if (it.GetString("sub_category") != sub_category) {
                    continue;
                }
            }
            if (!IsRightWeekDay(task_cfg)) {
                continue;
            }
            if (!IsRightShowTime(task_cfg)) {
                continue;
            }
            l.Add(it);
        }
        if (isSort) {
            SortTasks(l);
        }
        return l;
    }

    public static bool IsRightTime(JsonTree task_cfg) {
        List<int> open_time = task_cfg.GetIntList("open_time");
        if (open_time.Count == 2) {
            int startTime = open_time[0];
            int endTime = open_time[1];
            return (DateTime.Now.Hour >= startTime && DateTime.Now.Hour < endTime);
        }
        return true;
    }

    public static bool IsRightShowTime(JsonTree task_cfg) {
        List<int> open_time = task_cfg.GetIntList("open_time");
        if (open_time.Count == 2) {
            int startTime = open_time[0];
            int endTime = open_time[1];
            return (DateTime.Now.Hour >= startTime - 1 && DateTime.Now.Hour < endTime);
        }
        return true;
    }

    public bool IsAvailTimesEnough(JsonTree task) {
        JsonTree task_type_cfg = ConfigManager.GetConfig("task_type", task.GetString("type"));
        if (task_type_cfg.GetInt("max_avail_times") == 0)
            return true;
        return task.GetInt("avail_times") > 0;
    }

    public static bool IsRightWeekDay(JsonTree task_cfg) {
        List<int> open_week_day = task_cfg.GetIntList("open_week_day");
        List<int> l = task_cfg.GetIntList("open_week_day");
        if (l.Count != 0) {
            int curDay = DateTime.Now.GetWeekDay();
            for (int i = 0; i < l.Count; ++i) {
                if (curDay == l[i]) {
                    return true;
                }
            }
            return false;
        } else {
            return true;
        }
    }

    public List<JsonTree> GetAchievements(string sub_category) {
        return GetTaskShowList(TASK_CATEGORY.ACHIEVEMENT, sub_category, true, false);
    }

    static void SortTasks(List<JsonTree> l) {
        l.Sort(delegate(JsonTree t1, JsonTree t2) {
            JsonTree task_cfg1 = ConfigManager.GetConfig("task", t1.GetString("cur_task"));
            int v1 = t1.GetInt("value");
            if (t1.GetString("status") != "open") {
                v1 = Int32.MinValue;
            } else {
                if (v1 >= task_cfg1.GetInt("target_value")) {
                    v1 = Int32.MaxValue;
                } else {
                    v1 = t1.GetInt("show_order");
                }
            }
            JsonTree task_cfg2 = ConfigManager.GetConfig("task", t2.GetString("cur_task"));
            int v2 = t2.GetInt("value");
            if (t2.GetString("status") != "open") {
                v2 = Int32.MinValue;
            } else {
                if (v2 >= task_cfg2.GetInt("target_value")) {
                    v2 = Int32.MaxValue;
                } else {
                    v2 = t2.GetInt("show_order");
                }
            }
            return v2.CompareTo(v1);
        });
    }

    public static void GotoTask(JsonTree task, JsonTree task_cfg) {
        GlobalManager.main_actor.GetTaskController().StartCoroutine(GotoTaskAsync(task, task_cfg));
    }

    public static IEnumerator GotoTaskAsync(JsonTree task, JsonTree task_cfg) {
        string action_s = task.GetString("action_script");
        if (string.IsNullOrEmpty(action_s))
            yield break;
        JsonTree action = new JsonTree();
        action.SetJsonString(action_s);
        if (action.GetString("param_1") == string.Empty) {
            action.SetString("param_1", task_cfg.GetString("target_id", "0"));
            yield return GlobalManager.main_actor.GetTaskController().StartCoroutine(GlobalManager.main_actor.GetMainActorController().ExecuteActionAsync(action));
        } else {
            yield return GlobalManager.main_actor.GetTaskController().StartCoroutine(GlobalManager.main_actor.GetMainActorController().ExecuteActionAsync(action));
        }
    }

    public static string FormatTaskDesc(string desc, JsonTree task, JsonTree task_cfg) {
        string tt = task.GetString("type");
        switch (tt) {
            case "3":
                return string.Format(Localization.Get(desc), GetLevelName(task_cfg.GetString("target_id")), task_cfg.GetString("target_value")).ToString();
            case "1":
            case "7":
            case "8":
            case "9":
                return string.Format(Localization.Get(desc), GetLevelName(task_cfg.GetString("target_id"))).ToString();
            default:
                return string.Format(Localization.Get(desc), task_cfg.GetString("target_value")).ToString();
        }
    }

    static string GetLevelName(string level_id) {
        var level = ConfigManager.GetConfig("levels", level_id);
        string name = level.GetString("name");
        return Localization.Get(name);
    }

    [ContextMenu("Test")]
    void __Test() {
        StartCoroutine(Test());
    }

    public override IEnumerator Test() {
        yield return StartCoroutine(TestTakeReward());
        JsonTree tasks = GlobalManager.main_actor.GetPropController().GetSubJsonTree("tasks");
        foreach (var it in tasks) {
            JsonTree task = it.Value as JsonTree;
            JsonTree task_cfg = ConfigManager.GetConfig("task", task.GetString("cur_task"));
            Debug.Log("test " + task_cfg.GetString("id"));
            yield return StartCoroutine(GlobalManager.instance.GotoStateAsync("City"));
            Debug.Log("test 2");
            yield return StartCoroutine(GotoTaskAsync(task, task_cfg));
            Debug.Log("test 3");
        }
        yield return StartCoroutine(GlobalManager.instance.GotoStateAsync("City"));
    }

    IEnumerator TestTakeReward() {
        Debug.Log("test take reward");
        JsonTree tasks = GlobalManager.main_actor.GetPropController().GetSubJsonTree("tasks");
        foreach (var it in tasks) {
            JsonTree task = it.Value as JsonTree;
            TakeTaskReward(task, null);
            yield return new WaitForSeconds(0.1f);
        }
    }

    public bool IsCanTakeReward(string task_type) {
        var task = m_tasks.GetSubJsonTree(task_type);
        if (task == null) {
            return false;
        }
        if (task.prototype == null) {
            task.prototype = ConfigManager.GetConfig("task_type", task_type);
        }
        if (!IsTaskOpen(task_type)) {
            return false;
        }
        if (!IsAvailTimesEnough(task)) {
            return false;
        }
        var task_cfg = ConfigManager.GetConfig("task", task.GetString("cur_task"));
        if (task.GetInt("value") < task_cfg.GetInt("target_value")) {
            return false;
        }
        return true;
    }

    public bool IsTaskOpen(string task_type) {
        var task = m_tasks.GetSubJsonTree(task_type);
        if (task == null) {
            return false;
        }
        if (task.prototype == null) {
            task.prototype = ConfigManager.GetConfig("task_type", task_type);
        }
        var task_cfg = ConfigManager.GetConfig("task", task.GetString("cur_task"));
        if (!IsActorQualified(task_cfg)) {
            return false;
        }
        if (task.GetString("status") == "over") {
            return false;
        }
        if (!IsRightWeekDay(task_cfg)) {
            return false;
        }
        if (!IsRightTime(task_cfg)) {
            return false;
        }
        return true;
    }

    public static bool IsActorQualified(JsonTree task_cfg) {
        int actor_level = GlobalManager.main_actor.GetPropController().GetInt("level");
        if (task_cfg.GetInt("open_level") > actor_level) {
            return false;
        }
        int actor_vip_level = GlobalManager.main_actor.GetMainActorController().vip_level;
        List<int> vilRange = task_cfg.GetIntList("open_vip_level_range");
        if (vilRange.Count == 2) {
            if (actor_vip_level < vilRange[0] || actor_vip_level > vilRange[1]) {
                return false;
            }
        }
        return true;
    }

    public static bool IsTaskCanShow(JsonTree task) {
        var task_cfg = ConfigManager.GetConfig("task", task.GetString("cur_task"));
        if (!IsActorQualified(task_cfg)) {
            return false;
        }
        if (task.GetString("status") == "over") {
            return false;
        }
        if (!IsRightWeekDay(task_cfg)) {
            return false;
        }
        if (!IsRightShowTime(task_cfg)) {
            return false;
        }
        return true;
    }

    public void TakeTaskReward(JsonTree task, EventDelegate.Callback cb) {
        var task_cfg = ConfigManager.GetConfig("task", task.GetString("cur_task"));
        GlobalManager.requestMgr.Request("/task/takeReward", JsonTree.Create("task_type", task.GetString("type")), delegate(string url, JsonTree req, string error, JsonTree res) {
            if (task_cfg.GetInt("diamond") > 0) {
                AnalysisMgr.instance.OnRewardDiamond(task_cfg.GetInt("diamond"), "task_" + task_cfg.GetString("task_type"));
            }
            UIFlowTip.FlowGetRewards(Vector3.zero, task_cfg);
            if (cb != null) {
                cb();
            }
        });
    }
}
