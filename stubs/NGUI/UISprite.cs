// Replacement for NGUI's UISprite: a widget showing one named sprite of an atlas.
using UnityEngine;

public class UISprite : UIBasicSprite
{
    [SerializeField] UIAtlas mAtlas;
    [SerializeField] string mSpriteName;

    public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }

    public override Texture mainTexture { get { return mAtlas != null ? mAtlas.texture : null; } }

    public UISpriteData GetAtlasSprite() { return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null; }

    public override void MakePixelPerfect()
    {
        UISpriteData sd = GetAtlasSprite();
        // NGUI also adds the sprite's padding to these sizes; this stub uses the bare size.
        if (sd != null && mType != Type.Sliced && mType != Type.Tiled) SetDimensions(sd.width, sd.height);
    }
}
