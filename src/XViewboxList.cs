using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of item boxes: one element of the child XList per item, each showing its XViewBox.
/// </summary>
public class XViewboxList : MonoBehaviour
{
	/// <summary>
	/// showCount shows each item's count on its box; columns > 0 sets the columns of the list.
	/// </summary>
	public void SetItemList(List<ID_Count> items, bool showCount, int columns)
	{
		XList list = GetComponentInChildren<XList>();
		if (list == null)
			return;
		if (columns > 0)
		{
			list.m_columns = columns;
		}
		list.Resize(items.Count);
		for (int i = 0; i < items.Count; ++i)
		{
			XViewBox box = list[i].GetComponentInChildren<XViewBox>();
			if (box == null)
				continue;
			if (showCount)
			{
				box.SetItem(items[i].id, items[i].count);
			}
			else
			{
				box.SetItem(items[i].id);
			}
		}
		list.Layout();
	}
}
