/*
 * Shows the reward box a handbook offers and lets the player exchange collected findings for it.
 * Exchange opens the view with a handbook id and a box type, OnShow stores both, and UpdateUI
 * reads the "hand_book" and "hand_book_box" configs to fill in the name, icon, required count and
 * reward rows. Every per-box value is read from the handbook entry under a key built as "box_" +
 * box type + suffix. The exchange button is enabled only when the player's finding list for that
 * handbook is long enough, and clicking it sends the exchange request.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIHandbookExchange : XUI
{
    private string m_box_type;					// 宝箱的类型。
    private string m_hand_book_id;				// 图鉴Id。

    private UIHandbookExchange() { }

    protected override void OnStart()
    {
        base.OnStart();
        try
        {
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    protected override void OnShow(XEvent e)
    {
        try
        {
            base.OnShow(e);

            // Both ids must be stored before UpdateUI runs, because every config lookup and key is
            // built from them.
            m_hand_book_id = e.ps.GetString("hand_book_id");
            m_box_type = e.ps.GetString("box_type");

            UpdateUI();
        }
        catch (System.Exception ee)
        {
            GlobalManager.LogException(ee);
        }
    }

    private void UpdateUI()
    {
        JsonTree handbook_config = ConfigManager.GetConfig("hand_book", m_hand_book_id);
        JsonTree hand_book_box = ConfigManager.GetConfig("hand_book_box", m_box_type);

        NGUIEx.SetTextKey(xLabel("name"), hand_book_box.GetString("name"));
        NGUIEx.SetSpriteName(xWidget<UISprite>("icon_box"), hand_book_box.GetString("icon"));

        UILabel need_findings = xLabel("need_findings");
        // With box type "2" this reads "box_2_need_kinds"; the same count is read again below to
        // decide whether the exchange button is enabled.
        need_findings.text = " X " + handbook_config.GetInt("box_" + m_box_type + "_need_kinds");

        XLayout reward_layout = xWidget<XLayout>("reward_layout");
        reward_layout.Clear();
        reward_layout.auto_adjust_size = false;
        reward_layout.align = UIWidget.Pivot.Left;

        // Currency rewards share one row and each is added only when its amount is nonzero, so a
        // box with no money, diamond or medal leaves this row empty.
        XLayout line = reward_layout.AddHorizontal();
        int money = handbook_config.GetInt("box_" + m_box_type + "_money");
        if (money != 0)
        {
            line.AddMoney(money);
        }

        int silver = handbook_config.GetInt("box_" + m_box_type + "_diamond");
        if (silver != 0)
        {
            line.AddDiamond(silver);
        }

        int reputation = handbook_config.GetInt("box_" + m_box_type + "_e_medal");
        if (reputation != 0)
        {
            line.AddEMedal(reputation);
        }

        List<string> item_list = handbook_config.GetStringList("box_" + m_box_type + "_item_list");
        // Items get their own row after a 12-unit gap; neither the gap nor the row appears when
        // the item list is empty.
        if (item_list.Count != 0)
        {
            reward_layout.AddEmptyRow(12);

            line = reward_layout.AddHorizontal();
            line.AddItemList(item_list);
        }

        reward_layout.Layout();

        int need_kinds = handbook_config.GetInt("box_" + m_box_type + "_need_kinds");
        List<JsonTree> my_findings_list = GlobalManager.main_actor.GetItemController().GetFindingList(m_hand_book_id);
        if (my_findings_list.Count < need_kinds)
        {
            xButton("exchange").isEnabled = false;
        }
        else
        {
            xButton("exchange").isEnabled = true;

            NGUIEx.SetListener(xButton("exchange"), delegate()
            {
                // The view closes before the request is sent; the callback then shows the
                // "rewards" subtree as floating tips and sends "UpdateUI" to "HandbookUI" so that
                // view refreshes.
                CloseUI();

                GlobalManager.requestMgr.Request(
                    "/hand_book/exchange",
                    JsonTree.Create("hand_book_id", m_hand_book_id, "box_type", m_box_type),
                    delegate(string url, JsonTree req, string error, JsonTree res)
                    {
                        UIFlowTip.FlowGetRewards(Vector3.zero, res.GetSubJsonTree("rewards"));
                        UIMgr.instance.OnEvent("HandbookUI", "UpdateUI");
                    }
                );
            });
        }
    }

    public static void Exchange(string hand_book_id, string box_type)
    {
        UIMgr.instance.ShowUI("ExchangeUI", JsonTree.Create("hand_book_id", hand_book_id, "box_type", box_type));
    }
}
