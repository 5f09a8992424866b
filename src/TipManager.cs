/*
 * Picks a random tip. Tip categories are weighted by their "prob" value, and each category's
 * t_type maps to a pool of tip entries that Init builds. Awake sets the shared instance, and Init
 * must run before SelectOneTip, because the pools and the weight total are empty until then.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class TipManager : XSmartBehaviour {

    static TipManager s_instance = null;

    /// <summary>
    /// Sum of every tip_category "prob"; SelectOneTip draws its random number below this total.
    /// </summary>
    int m_totalProb = 0;

    /// <summary>
    /// Tip pools keyed by t_type. Pools "3" and "4" hold wrappers whose prototype is a config entry
    /// rather than a tip config.
    /// </summary>
    Dictionary<string, List<JsonTree>> m_tipMap = new Dictionary<string, List<JsonTree>>();

    void Awake() {
        s_instance = this;
    }

    public void Init() {
        m_tipMap.Clear();
        var cfg = ConfigManager.GetConfig("tip_category");
        m_totalProb = 0;
        foreach (var it in cfg) {
            var tc = it.Value as JsonTree;
            m_totalProb += tc.GetInt("prob");
        }
        var tip_cfgs = ConfigManager.GetConfig("tip");
        foreach (var it in tip_cfgs) {
            JsonTree tip = it.Value as JsonTree;
            string tt = tip.GetString("t_type");
            if (!m_tipMap.ContainsKey(tt)) {
                List<JsonTree> l = new List<JsonTree>();
                l.Add(tip);
                m_tipMap[tt] = l;
            } else {
                m_tipMap[tt].Add(tip);
            }
        }
        // Assigning a fresh list replaces any "tip" entries that had t_type "3", so this pool
        // holds one wrapper per soul_equip entry.
        m_tipMap["3"] = new List<JsonTree>();
        JsonTree equip_cfg = ConfigManager.GetConfig("soul_equip");
        foreach (var it in equip_cfg) {
            JsonTree tip_temp = JsonTree.Create("t_type", "3");
            tip_temp.prototype = it.Value as JsonTree;
            m_tipMap["3"].Add(tip_temp);
        }
        m_tipMap["4"] = new List<JsonTree>();
        JsonTree item_cfg = ConfigManager.GetConfig("item");
        foreach (var it in item_cfg) {
            JsonTree item = it.Value as JsonTree;
            string quality = item.GetString("quality");
            // Only items of these three qualities become tips.
            if (quality == ITEM_QUALITY.PURPLE4 || quality == ITEM_QUALITY.ORANGE6 || quality == ITEM_QUALITY.RED8) {
                JsonTree tip_temp = JsonTree.Create("t_type", "4");
                tip_temp.prototype = it.Value as JsonTree;
                m_tipMap["4"].Add(tip_temp);
            }
        }
    }

    public static TipManager instance {
        get {
            return s_instance;
        }
    }

    public JsonTree SelectOneTip() {
        var cfg = ConfigManager.GetConfig("tip_category");
        // Walks the cumulative weights: with probs 50, 30 and 20, a draw of 65 passes 50, then 65
        // < 80 selects the second category.
        int random = GlobalManager.GetRandomRangeInt(0, m_totalProb - 1);
        int temp = 0;
        JsonTree selected_cfg = null;
        foreach (var it in cfg) {
            var tc = it.Value as JsonTree;
            temp += tc.GetInt("prob");
            if (random < temp) {
                selected_cfg = tc;
                break;
            }
        }
        string t = selected_cfg.GetString("t_type");
        // A category whose t_type has no pool yields null.
        if (m_tipMap.ContainsKey(t)) {
            List<JsonTree> l = m_tipMap[t];
            JsonTree result = l[GlobalManager.GetRandomRangeInt(0, l.Count - 1)];
            return result;
        }
        return null;
    }
}
