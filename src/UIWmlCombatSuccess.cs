/*
 * Shows the outcome of a WML fight. OnShow stores the result tree, and UpdateUI reads it together
 * with the WML controller: old ranks and TW come from the result, new ones from the controller. A
 * passed fight shows rank tips, the TW gain and extra lottery times; otherwise it shows a generic
 * tip and the TW added. Fragments are listed from add_fragments on a pass and from drop_fragments
 * otherwise.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UIWmlCombatSuccess : XUI
{
    private WmlController m_wmlCtrl;
    private JsonTree m_result;

    private UIWmlCombatSuccess()
    {
    }

    protected override void OnStart()
    {
        base.OnStart();

        NGUIEx.SetListener(xButton("Close"), ReturnCity);
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        GameObject master = GlobalManager.main_actor;
        m_wmlCtrl = master.GetWmlController();

        m_result = e.ps;
        UpdateUI();
    }

    void UpdateUI()
    {
        GameObject wmTwRankTip = gameObject.FindSubObjectRecursive("WmTwRankTip");
        GameObject fragmentRankTip = gameObject.FindSubObjectRecursive("FragmentRankTip");
        GameObject tip = gameObject.FindSubObjectRecursive("Tip");
        GameObject wmTwAdd = gameObject.FindSubObjectRecursive("WmTwAdd");
        GameObject fragments = gameObject.FindSubObjectRecursive("Fragments");
        GameObject emptyFragmentTip = gameObject.FindSubObjectRecursive("EmptyFragmentTip");
        GameObject lotteryTimes = gameObject.FindSubObjectRecursive("lotteryTimes");
        GameObject addNationPower = gameObject.FindSubObjectRecursive("addNationPower");

        bool pass = m_result.GetBool("pass");
        int addNationPowerValue = m_result.GetInt("add_nation_power");

        if (pass)
        {
            tip.SetActive(false);
            fragmentRankTip.SetActive(true);
            wmTwRankTip.SetActive(true);

            int oldFragmentRank = m_result.GetInt("old_yj_fragment_rank");
            string tipLabel = "";
            // A rank of 0 is first place and gets its own message. Any other rank shows old and
            // new one-based, so going from 6 to 2 shows 7 and 3.
            if (m_wmlCtrl.yjFragmentRank == 0)
            {
                tipLabel = Localization.Get("s_yj_fragment_rank_no_one");
            } 
            else
            {
                tipLabel = string.Format(Localization.Get("s_yj_fragment_rank_improve"),
                (oldFragmentRank + 1), (m_wmlCtrl.yjFragmentRank + 1));
            }
            fragmentRankTip.GetComponentInChildren<UILabel>().text = tipLabel;

            int oldRank = m_result.GetInt("old_wm_tw_rank");
            if (m_wmlCtrl.wmTwRank == 0)
            {
                tipLabel = Localization.Get("s_wm_tw_rank_no_one");
            } 
            else
            {
                tipLabel = string.Format(Localization.Get("s_wm_tw_rank_improve"),
                (oldRank + 1), (m_wmlCtrl.wmTwRank + 1));
            }
            wmTwRankTip.GetComponentInChildren<UILabel>().text = tipLabel;

            // The gain is the controller's current TW minus old_wm_tw: an old value of 1000 and a
            // current 1250 show an increase of 250.
            wmTwAdd.GetComponentInChildren<UILabel>().text = string.Format(Localization.Get("s_wm_tw_improve"),
                    LocalizationMgr.FormatNumber(m_result.GetFloat("old_wm_tw")),
                    LocalizationMgr.FormatNumber(m_wmlCtrl.wmTw),
                    LocalizationMgr.FormatNumber(m_wmlCtrl.wmTw - m_result.GetFloat("old_wm_tw")));
            lotteryTimes.GetComponentInChildren<UILabel>().text = string.Format(Localization.Get("s_add_lottery_times"), m_result.GetString("add_lottery_times"));
        }
        else
        {
            tip.SetActive(true);
            fragmentRankTip.SetActive(false);
            wmTwRankTip.SetActive(false);

            // When the fight did not pass, the result carries the added TW directly instead of old
            // and new values.
            wmTwAdd.GetComponentInChildren<UILabel>().text = LocalizationMgr.FormatNumber(m_result.GetInt("add_wm_tw"));
            lotteryTimes.GetComponentInChildren<UILabel>().text = "";
        }

        // With nothing added, the label text is blanked rather than its object hidden.
        if (addNationPowerValue > 0)
        {
            addNationPower.GetComponentInChildren<UILabel>().text = 
                string.Format(Localization.Get("s_wml_add_nation_power"), addNationPowerValue);
        } else
        {
            addNationPower.GetComponentInChildren<UILabel>().text = "";
        }

        JsonTree fragmentsObj = m_result.GetSubJsonTree("drop_fragments");
        if (pass)
        {
            fragmentsObj = m_result.GetSubJsonTree("add_fragments");
        }

        // The tree maps fragment ids to counts, and each unit gets its own cell: {A: 2, B: 1}
        // fills three cells, A, A, B. The list is sized from GetIDCountObjCount while the loop
        // writes one cell per unit, so that count has to equal the sum of the counts.
        int fragmentsCount = JsonTree.GetIDCountObjCount(fragmentsObj);
        if (fragmentsCount > 0)
        {
            emptyFragmentTip.SetActive(false);
            fragments.SetActive(true);
            XList list = fragments.GetComponent<XList>();
            list.Resize(fragmentsCount);
            int index = 0;
            foreach (KeyValuePair<string, object> pair in fragmentsObj)
            {
                string id = pair.Key;
                int times = Convert.ToInt32(pair.Value);
                for (int i = 0; i < times; i++)
                {
                    XViewBox itemView = list[index].GetComponent<XViewBox>();
                    itemView.SetItem(id);
                    index++;
                }
            }
        }
        else
        {
            fragments.SetActive(false);
            emptyFragmentTip.SetActive(true);
        }
    }
    
    void ReturnCity()
    {
        CloseUI();
        GlobalManager.instance.currentState.ReturnToLastUI();
    }

    public static void Show(JsonTree info)
    {
        UIMgr.instance.ShowUI("WmlCombatSuccessUI", info);
    }
}
