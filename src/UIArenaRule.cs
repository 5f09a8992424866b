/*
 * Fills the arena rules screen with three things: the current nobility tier's name, the reward in
 * that tier's daily mail template, and the weekly ranking reward table from the "weekly_reward"
 * config. Both reward displays turn a mail template into a horizontal row showing each non-zero
 * diamond, money and honor amount, plus any item list. Errors while filling are logged rather than
 * thrown out of OnShow.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIArenaRule : XUI
{
    private UIArenaRule()
    {
        isNeedGoBack = false;
        modal = XUI.MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        PropController ps = GlobalManager.main_actor.GetPropController();

        try
        {
            UpdateUI();
        }
        catch (System.Exception e1)
        {
            GlobalManager.LogException(e1);
        }
    }

    private void UpdateUI()
    {
        ArenaController ac = GlobalManager.main_actor.GetArenaController();

        xLabel("nobility_name").SetTextKey(ac.nobility.GetString("name"));

        UpdateNobilityReward();
        UpdateRewardList();
    }

    private void UpdateNobilityReward()
    {
        ArenaController ac = GlobalManager.main_actor.GetArenaController();
        XLayout rw = this.xWidget<XLayout>("nobility_rewards");
        rw.dir = XLayout.Direction.Horizontal;
        rw.Clear();

        string nbmail = ac.nobility.GetString("daily_mail_id");

        // A tier with no daily mail id gets a text note instead of rewards.
        if (string.IsNullOrEmpty(nbmail))
        {
            rw.AddTextKey("s_cur_nobility_not_reward");
        }
        else
        {
            JsonTree mail_tpl = ConfigManager.GetConfig("mail_template", nbmail);

            // Zero amounts and an empty item list are left out of the row; Layout runs once after
            // all entries are added.
            if (mail_tpl.GetInt("diamond") != 0)
            {
                rw.AddDiamond(mail_tpl.GetInt("diamond"));
            }

            if (mail_tpl.GetInt("money") != 0)
            {
                rw.AddMoney(mail_tpl.GetInt("money"));
            }

            if (mail_tpl.GetInt("honor") != 0)
            {
                rw.AddHonor(mail_tpl.GetInt("honor"));
            }

            List<string> item_list = mail_tpl.GetStringList("item_list");
            if (item_list.Count != 0)
            {
                rw.AddItemList(item_list);
            }
        }
        rw.Layout();
    }

    private void UpdateRewardList()
    {
        XList rank_reward_list = this.xWidget<XList>("reward_list");

        // The reward list is flat pairs of threshold and mail template id. The row count is
        // therefore half its length, and a trailing unpaired entry is ignored.
        List<string> ranks = ConfigManager.GetConfig("weekly_reward", "arena").GetStringList("reward");
        // low is the lower edge of the next percentage band and prev_no the last absolute rank
        // shown, used to print rank ranges.
        float low = 0.01f;
        int prev_no = 0;
        int rank_no = 0;

        rank_reward_list.Resize(ranks.Count / 2);

        for (int i = 0; i < ranks.Count - 1; i += 2)
        {
            UIWidget aItem = rank_reward_list[i / 2];
            GameObject xRankNoIcon = aItem.gameObject.FindSubObjectRecursive("RankNoIcon");
            xRankNoIcon.SetActive(false);

            float height = System.Convert.ToSingle(ranks[i]);

            // Thresholds of 1 or more are absolute ranks, except in the last pair, which is always
            // a percentage band. For thresholds 1, 2, 3, 10, 0.1 and 0.5 the rows read icons for
            // ranks 1 to 3, then "No.4-No.10", "1%-10%" and "10%-50%". A last threshold of 1.0
            // would read "10%-100%".
            if (height >= 1.0f && i != ranks.Count - 2)
            {
                rank_no = (int)height;

                if (rank_no <= 3)
                {
                    // Ranks 1 to 3 use the Rank_No sprite and clear the rank text.
                    xRankNoIcon.SetActive(true);
                    xRankNoIcon.GetComponent<UISprite>().SetSpriteName("Rank_No" + rank_no);
                    aItem.GetWidget<UILabel>("RankNo").text = string.Empty;
                }
                else if (rank_no != prev_no + 1)
                {
                    aItem.GetWidget<UILabel>("RankNo").text = "No." + (prev_no + 1) + "-No." + rank_no;
                }
                else
                {
                    aItem.GetWidget<UILabel>("RankNo").text = "No." + rank_no;
                }

                prev_no = rank_no;
            }
            else
            {
                aItem.GetWidget<UILabel>("RankNo").text = Mathf.RoundToInt(low * 100) + "%-" + Mathf.RoundToInt(height * 100) + "%";
                // Only the percentage branch moves low, so each band starts where the previous one
                // ended.
                low = height;
            }


            XLayout rw = aItem.GetWidget<XLayout>("rewards");
            rw.dir = XLayout.Direction.Horizontal;
            rw.Clear();

            string mailid = ranks[i + 1];
            JsonTree mail_tpl = ConfigManager.GetConfig("mail_template", mailid);
            if (mail_tpl.GetInt("diamond") != 0)
            {
                rw.AddDiamond(mail_tpl.GetInt("diamond"));
            }

            if (mail_tpl.GetInt("money") != 0)
            {
                rw.AddMoney(mail_tpl.GetInt("money"));
            }

            if (mail_tpl.GetInt("honor") != 0)
            {
                rw.AddHonor(mail_tpl.GetInt("honor"));
            }

            List<string> item_list = mail_tpl.GetStringList("item_list");
            if (item_list.Count != 0)
            {
                rw.AddItemList(item_list);
            }
            rw.Layout();
        }
    }
}
