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
            List<ID_Count> list = JsonTree.ToID_CountArray(e.ps.GetSubJsonTree("items"));
            int @int = e.ps.GetInt("money");
            int int2 = e.ps.GetInt("diamonds");
            XLayout layout = xWidget<XLayout>("Layout");
            layout.Clear();
            layout.auto_adjust_size = false;
            XLayout xLayout = layout.AddHorizontal();
            if (@int > 0)
            {
                xLayout.AddHorizontal().AddWidget("money_count", out UIWidget widget);
                widget.GetComponentInChildren<UILabel>().text = "X " + @int;
            }
            if (int2 > 0)
            {
                xLayout.AddHorizontal().AddWidget("diamond_count", out UIWidget widget2);
                widget2.GetComponentInChildren<UILabel>().text = "X " + int2;
            }
            layout.Layout();
            List<string> list2 = new List<string>();
            foreach (ID_Count item in list)
            {
                ID_Count iD_Count = item;
                for (int i = 0; i < iD_Count.count; i++)
                {
                    list2.Add(iD_Count.id);
                }
            }
            XList xList = xWidget<XList>("ItemList");
            xList.Resize(list2.Count);
            for (int j = 0; j < list2.Count; j++)
            {
                UIWidget widget3 = xList[j];
                widget3.GetComponent<XViewBox>().SetItem(list2[j]);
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
