/*
 * Sets a title label and a value label, and can change the color of each. The title is always set
 * through SetTextKey, while the value can take either a key or raw text.
 */
using UnityEngine;

public class XTitleLable : XUIBehaviour
{
    void Start()
    {
        
    }

	public void SetTextKey(string text)
	{
        xWidget<UILabel>("Value").SetTextKey(text);
	}

	public void SetText(string text)
	{
		xWidget<UILabel>("Value").text = text;
	}

    public void SetTitle(string text)
    {
        xWidget<UILabel>("Title").SetTextKey(text);
    }

    public void SetTitleColor(Color c)
    {
        xWidget<UILabel>("Title").color = c;
    }

    public void SetValueColor(Color c)
    {
        xWidget<UILabel>("Value").color = c;
    }

}
