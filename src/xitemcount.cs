using UnityEngine;

/// <summary>
/// x item count.
/// </summary>
public class XItemCount : XUIBehaviour
{

	/// <summary>
	/// Sets the item count.
	/// </summary>
	/// <param name="itemID">Item I.</param>
	/// <param name="count">Count.</param>
	public void SetItemCount(string itemID,int count)
	{
		JsonTree item = ConfigManager.GetConfig("item",itemID);
		// Unknown ids are logged and change nothing, so the widget keeps its earlier content.
		if(item == null)
		{
			Debug.LogError("cannot found the item config, itemID:" + itemID);
			return;
		}

		this.xWidget<XViewBox>("vb").SetItem(itemID,count);

		this.xWidget<UILabel>("value").text = " X "+count;

	}

	public void SetCount(int count)
	{
		this.xWidget<UILabel>("value").text = " X "+count;
	}
	
	public void Clear()
	{
		this.xWidget<XViewBox>("vb").Clear();
		this.xWidget<UILabel>("value").text = string.Empty;

	}
}
