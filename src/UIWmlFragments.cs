/*
 * Lists the WML fragments the player holds. Show opens it with an id-to-count tree and does
 * nothing for null. UpdateUI writes the total into the tip and fills one cell per fragment with a
 * nonzero count.
 */
using UnityEngine;
using System;

public class UIWmlFragments : XUI
{
    private JsonTree m_fragments;

    private UIWmlFragments()
    {
        isNeedGoBack = true;
        modal = MODAL_TYPE.MODAL_WITH_BLUR;
    }
    
    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        m_fragments = e.ps;
        UpdateUI();
    }

    private void UpdateUI()
    {
        // Cells are sized for every entry, but items with count 0 are skipped, so the list is
        // trimmed to the filled cells afterwards.
        int times = m_fragments.Count;

        // Unlike the combat result list, which gives each unit its own cell, here each id gets a
        // single cell with its count shown: {A: 2, B: 0, C: 1} yields two cells.
        gameObject.GetWidget<UILabel>("Tip").text = string.Format(Localization.Get("s_has_yijie_fragments"), JsonTree.GetIDCountObjCount(m_fragments));

        XList list = gameObject.GetWidget<XList>("Items");
        list.Resize(times);
        int index = 0;
        foreach (var pair in m_fragments)
        {
            string yijieItemId = pair.Key;
            int count = Convert.ToInt32(pair.Value);

            if (count > 0)
            {
                XViewBox itemView = list[index].GetComponentInChildren<XViewBox>();
                itemView.showCount = true;
                itemView.SetItem(yijieItemId, count);
                index++;
            }
        }
        list.Resize(index);
    }

    public static void Show(JsonTree fragmentsIDCountObj)
    {
        if (fragmentsIDCountObj == null) return;
        UIMgr.instance.ShowUI("WmlFragmentsUI", fragmentsIDCountObj);
    }
}
