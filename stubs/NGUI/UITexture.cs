// Replacement for NGUI's UITexture: a widget showing a texture (or the uvRect part of it) with an optional material/shader.
using UnityEngine;

public class UITexture : UIBasicSprite
{
    [SerializeField] Texture mTexture;
    [SerializeField] Material mMat;
    [SerializeField] Shader mShader;
    [SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);

    public override Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
    public Material material { get { return mMat; } set { mMat = value; } }
    public Shader shader { get { return mShader; } set { mShader = value; } }
    public Rect uvRect { get { return mRect; } set { mRect = value; } }

    public override void MakePixelPerfect()
    {
        if (mTexture != null) SetDimensions(Mathf.RoundToInt(mTexture.width * mRect.width), Mathf.RoundToInt(mTexture.height * mRect.height));
    }

    // One quad: the four corners, their UVs from uvRect and the widget colour; uv2s is for subclasses.
    protected virtual void SimpleFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Vector2> uv2s, BetterList<Color32> cols)
    {
        Vector3[] c = localCorners;
        Color32 col = color;
        for (int i = 0; i < 4; ++i) { verts.Add(c[i]); cols.Add(col); }
        uvs.Add(new Vector2(mRect.xMin, mRect.yMin));
        uvs.Add(new Vector2(mRect.xMin, mRect.yMax));
        uvs.Add(new Vector2(mRect.xMax, mRect.yMax));
        uvs.Add(new Vector2(mRect.xMax, mRect.yMin));
    }
}
