/*
 * Shows what a star box gave: a row with the money and diamond amounts, each only when above zero,
 * and a list with one item cell per unit. Tapping the screen closes this window and OpenBoxUI
 * together.
 */
using System;
using System.Collections.Generic;

public class UIAreaStarBoxReward : XUI
{
    private UIAreaStarBoxReward()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        try
        {
            List<ID_Count> items = JsonTree.ToID_CountArray(e.ps.GetSubJsonTree("items"));
            int money = e.ps.GetInt("money");
            int diamonds = e.ps.GetInt("diamonds");
            XLayout layout = xWidget<XLayout>("Layout");
            layout.Clear();
            layout.auto_adjust_size = false;
            // Money and diamonds share one horizontal row, each in its own sub-row added only when
            // positive.
            XLayout row = layout.AddHorizontal();
            if (money > 0)
            {
                row.AddHorizontal().AddWidget("money_count", out UIWidget moneyWidget);
                moneyWidget.GetComponentInChildren<UILabel>().text = "X " + money;
            }
            if (diamonds > 0)
            {
                row.AddHorizontal().AddWidget("diamond_count", out UIWidget diamondWidget);
                diamondWidget.GetComponentInChildren<UILabel>().text = "X " + diamonds;
            }
            layout.Layout();
            List<string> itemIds = new List<string>();
            // Counts are expanded into single entries, so an item with count 3 fills three cells.
            foreach (ID_Count item in items)
            {
                for (int i = 0; i < item.count; i++)
                {
                    itemIds.Add(item.id);
                }
            }
            XList itemList = xWidget<XList>("ItemList");
            itemList.Resize(itemIds.Count);
            for (int j = 0; j < itemIds.Count; j++)
            {
                itemList[j].GetComponent<XViewBox>().SetItem(itemIds[j]);
            }
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    protected override void OnClickScreen()
    {
        base.OnClickScreen();
        UIMgr.instance.CloseUI("OpenBoxUI");
        CloseUI();
    }
}
