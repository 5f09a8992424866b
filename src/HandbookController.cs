/*
 * Keeps per-handbook guide flags in step with the actor's found items, and reports a handbook
 * whose first box can be claimed. OnStart computes the flags once and again on every change to the
 * "items" property.
 */
using UnityEngine;
using System.Collections.Generic;

public class HandbookController : XActorBehaviour
{
    ItemController m_itemController;
    GuideController m_guideCtrl;

    JsonTree m_handbookCfg;

	protected override void OnStart()
	{
		base.OnStart ();
		m_itemController = GlobalManager.main_actor.GetItemController();
        m_guideCtrl = GlobalManager.main_actor.GetGuideController();
		m_handbookCfg = ConfigManager.GetConfig("hand_book");

        gameObject.GetPropController().SetPropertyChangeEventListener("items", this, delegate(XEvent e)
        {
            CheckIsHandbookNeedHandle();
        });
        CheckIsHandbookNeedHandle();

	}

	/// <summary>
	/// For each handbook entry, sets "actor.handbook.box.&lt;type&gt;.&lt;id&gt;" true once the
	/// count of found items for that id reaches box_1_need_kinds.
	/// </summary>
	void CheckIsHandbookNeedHandle()
	{
        foreach (KeyValuePair<string, object> item in m_handbookCfg)
		{
			JsonTree cfg = item.Value as JsonTree;
			string id = item.Key;
			string type = cfg.GetString("type");
			int box1_need_kinds = cfg.GetInt("box_1_need_kinds");
            List<JsonTree> list = m_itemController.GetFindingList(id);
            int curCount = list.Count;
            m_guideCtrl.SetHandleState("actor.handbook.box." + type + "." + id, (curCount >= box1_need_kinds));
		}
	}

    /// <summary>
    /// Returns the type and id of the first entry, in config enumeration order, that meets the same
    /// threshold. If none does, it returns JsonTree.Empty.
    /// </summary>
    public JsonTree GetCanTakeHandbookInfo()
    {
        foreach (KeyValuePair<string, object> item in m_handbookCfg)
        {
            JsonTree cfg = item.Value as JsonTree;
            string id = item.Key;
            int box1_need_kinds = cfg.GetInt("box_1_need_kinds");
            List<JsonTree> list = m_itemController.GetFindingList(id);
            int curCount = list.Count;

            if (curCount >= box1_need_kinds)
            {
				return JsonTree.Create(
					"type", cfg.GetString("type"),
					"id", id
					);
            }
        }

        return JsonTree.Empty;
    }
}
