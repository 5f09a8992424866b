// Replacement for NGUI's UIAtlas and UISpriteData: a texture and the named pixel rects of the sprites on it.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
    public Texture texture;
    public List<UISpriteData> spriteList = new List<UISpriteData>();

    public UISpriteData GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        for (int i = 0; i < spriteList.Count; ++i)
            if (spriteList[i] != null && spriteList[i].name == name) return spriteList[i];
        return null;
    }
}

[System.Serializable]
public class UISpriteData
{
    public string name = "Sprite";
    // Pixel rect on the atlas texture, measured from its top-left corner.
    public int x, y, width, height;
    public int borderLeft, borderRight, borderTop, borderBottom;

    public bool hasBorder { get { return (borderLeft | borderRight | borderTop | borderBottom) != 0; } }
}
