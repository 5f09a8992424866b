/*
 * Lists what selling an item gives back: coin, diamond, stamina and energy amounts, an item reward
 * and random-box items, with the amounts and the item count multiplied by the quantity. SetPrice
 * stores the item and quantity and rebuilds the layout from scratch, clearing it before adding
 * widgets and calling Layout at the end.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class XItemPricePanel : XUIBehaviour
{
	ItemController m_itemCtrl;
	JsonTree m_item;
	int m_num = 1;

	void UpdateUI()
	{
		XLayout layout = this.xWidget<XLayout>("CanGetPanel");
		layout.Clear();
		int sale_get_money = m_item.GetInt("sale_get_money");
		int sale_get_diamond = m_item.GetInt("sale_get_diamond");
		int sale_get_stamina = m_item.GetInt("sale_get_stamina");
		int sale_get_energy = m_item.GetInt("sale_get_energy");
		// All reward widgets go into one horizontal row. Each currency appears only when its
		// configured amount is positive.
		var item =  layout.AddHorizontal().SetCSSTag("item_price");
		UIWidget widget;
		if(sale_get_money > 0)
		{
			item.AddWidget("Icon_value", out widget);
			// For example, sale_get_money 50 with quantity 4 shows " X 200".
			widget.GetComponentInChildren<XIconCount>().SetIconCount("Icon_coin", sale_get_money * m_num);
		}
		if(sale_get_diamond > 0)
		{
			item.AddWidget("Icon_value", out widget);
			widget.GetComponentInChildren<XIconCount>().SetIconCount("Icon_diamond", sale_get_diamond * m_num);
		}
		if(sale_get_stamina > 0)
		{
			item.AddWidget("Icon_value", out widget);
			widget.GetComponentInChildren<XIconCount>().SetIconCount("Icon_stamina", sale_get_stamina * m_num);
		}
		if(sale_get_energy > 0)
		{
			item.AddWidget("Icon_value", out widget);
			widget.GetComponentInChildren<XIconCount>().SetIconCount("icon_energy", sale_get_energy * m_num);
		}
		List<string> sale_get_item = m_item.GetStringList("sale_get_item");
		// sale_get_item is read as a pair of item ID and count; any other length is skipped. For
		// example, a count of "2" with quantity 3 shows 6.
		if(sale_get_item.Count == 2)
		{
			item.AddWidget("item_count", out widget);
			widget.GetComponentInChildren<XItemCount>().SetItemCount(sale_get_item[0], Convert.ToInt32(sale_get_item[1]) * m_num);
		}
		// The random-box list is flat, in groups of three entries. Only the first entry of each
		// group is used, as the item ID.
		List<string> random_box_item_list = m_item.GetStringList("random_box_item_list");
		if(random_box_item_list.Count > 0)
		{
			item.AddWidget("random_box_item_list", out widget);
			XList xlist = widget.GetComponentInChildren<XList>();
			// The cell count is entries/3, capped at 5. For example, 9 entries give 3 cells, and
			// the loop below stops after the fifth cell.
			xlist.Resize(Math.Min(random_box_item_list.Count / 3, 5));
			int xlist_index = 0;
			for(int i = 0; i < random_box_item_list.Count; i += 3)
			{
				string t = random_box_item_list[i];
				
				xlist[xlist_index].GetComponentInChildren<XViewBox>().SetItem(t);
				xlist_index ++;
				if(xlist_index > 4)
				{
					break;
				}
			}
		}
		
		layout.Layout();
	}
	
	public void SetPrice(JsonTree item, int num)
	{
		m_num = num;
		m_item = item;
		UpdateUI();
	}
	
	public void SetPrice(JsonTree item)
	{
		SetPrice(item, 1);
	}
}
