using UnityEngine;

/// <summary>
/// x icon count.
/// </summary>
public class XIconCount : XUIBehaviour
{

	/// <summary>
	/// Sets the icon count.
	/// </summary>
	/// <param name="spriteName">Sprite name.</param>
	/// <param name="count">Count.</param>
	public void SetIconCount(string spriteName,int count)
	{

		NGUIEx.SetSpriteName(this.xWidget<UISprite>("Icon"),spriteName);
		// Shows " X n", with the leading space kept.
		this.xWidget<UILabel>("Value").text = " X "+count;
	}

	/// <summary>
	/// Clears only the text, while the icon sprite stays.
	/// </summary>
	public void Clear()
	{
		this.xWidget<UILabel>("Value").text = string.Empty;
	}
}
