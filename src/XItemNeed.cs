/*
 * Shows how many of a required item the main actor holds against the needed amount, written as
 * "(hold/need)" in white when there are enough and red otherwise. Pressing the widget shows the
 * item tip, and releasing closes it. Set item_id before need_count, because only need_count's
 * setter triggers the refresh.
 */
using UnityEngine;
using System.Text;


public class XItemNeed : XUIBehaviour
{
	private ItemController m_itemCtrl;
	private string m_itemId = null;
	private int m_needCount = 0;
	
	public void Start()
	{
		NGUIEx.SetPressListener(gameObject, (go, pressed) => {
			if(pressed)
			{
				var itemConfig = ConfigManager.GetConfig("item", m_itemId);
				if(itemConfig != null)
				{
					UITip.ShowItemTip(itemConfig, false);
				}
			}
			else{
				UITip.Close();
			}
		});
	}
	
	public string item_id
	{
		get
		{
			return m_itemId;
		}
		set
		{
			m_itemId = value;
		}
	}
	
	public int need_count
	{
		get
		{
			return m_needCount;
		}
		set
		{
			m_needCount = value;
			UpdateUI();
		}
	}
	
	void UpdateUI()
	{
		// Without a main actor the label is left as it was, and it is not redrawn until need_count
		// is set again.
		if(GlobalManager.main_actor == null)
		{
			return;
		}
		
		m_itemCtrl = GlobalManager.main_actor.GetItemController();
		JsonTree itemConfig = ConfigManager.GetConfig("item", m_itemId);

		var sb = new StringBuilder();

		int hold = m_itemCtrl.GetItemCount(item_id);

		sb.AppendFormat("({0}/{1})", hold, need_count);
		xLabel("value").text = sb.ToString();

		// For example, holding 3 of 5 needed shows "(3/5)" in red.
		xLabel("value").color = hold >= need_count ? Color.white : Color.red;
		var vb = xWidget<XViewBox>("vb");
		
		if(vb!=null)
			vb.SetItem(m_itemId);
	}
}
