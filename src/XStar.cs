/*
 * Turns a star's filled sprite and its empty slot on or off. The show methods ignore a missing
 * sprite, while changing the sprite name expects the "star" child to exist.
 */
using UnityEngine;

public class XStar : XUIBehaviour
{
	public void ShowStar(bool b)
	{
		UISprite w = xWidget<UISprite>("star");
		if (w)
		{
			w.enabled = b;
		}
	}

	public void ShowStarSlot(bool b)
	{
		UISprite w = xWidget<UISprite>("star_slot");
		if (w)
		{
			w.enabled = b;
		}
	}

	public void SetStarSpriteName(string name)
	{
		UISprite w = xWidget<UISprite> ("star");
		w.SetSpriteName(name);
	}
}
