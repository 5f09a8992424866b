/*
 * A UITexture that shows one sprite of an atlas: it points mainTexture at the atlas texture and
 * sets uvRect to the sprite's pixel rectangle converted into 0..1 texture coordinates.
 */
using UnityEngine;

public class XSpriteTexture : UITexture
{
	public void SetTexture(UISprite sprite)
	{
		Texture t = sprite.mainTexture;
		// A sprite without a texture leaves this widget unchanged.
		if (t == null)
		{
			return;
		}
		
		mainTexture = t;
		UISpriteData data = sprite.GetAtlasSprite();
		Rect r = new Rect(data.x, data.y, data.width, data.height);
		r = NGUIMath.ConvertToTexCoords(r, t.width, t.height);
		uvRect = r;
	}

	public void SetTextureBySpriteName(string name)
	{
		SetTextureBySpriteName(XStyleMgr.instance.GetAtlas(name), name);
	}

    string m_name;
    public void SetTextureBySpriteName(UIAtlas atlas, string name)
    {
        try
        {
            // The name is recorded before the lookup, so repeating the same name, even one that
            // failed, returns at once without redoing any work.
            if (m_name == name)
                return;
            m_name = name;
            mainTexture = atlas.texture;
            UISpriteData data = atlas.GetSprite(name);
            if (data == null)
            {
                // A name missing from the atlas clears the texture, so nothing is drawn.
                mainTexture = null;
                return;
            }
            Rect r = new Rect(data.x, data.y, data.width, data.height);
            r = NGUIMath.ConvertToTexCoords(r, mainTexture.width, mainTexture.height);
            uvRect = r;
        }
        catch(System.Exception ex)
        {
            GlobalManager.LogException(ex);
            GlobalManager.LogException(new System.Exception("sprite name is not in any atlas, name:" + name));
        }
    }

	public void SetTexture(string name)
	{		
		// Loads a standalone texture but leaves uvRect as it was, so the image may still be
		// cropped to an earlier sprite's region.
		mainTexture = ResourceManager.LoadTexture(name);
	}
}
