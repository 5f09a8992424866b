/*
 * Sprite texture drawn with a "Transparent Colored with Border" material that can blend a mask
 * texture. The material is created lazily, once, by Init. Init is called from OnStart and from
 * every public entry, so the setters work before the component has started. SimpleFill adds a
 * second UV set spanning 0..1 at the quad's four corners, so the mask covers the whole quad
 * regardless of uvRect.
 */
using UnityEngine;

[ExecuteInEditMode]
public class XTextureWithMask : XSpriteTexture
{
	private Texture m_maskTex;
	private bool	m_initFinish;

	protected override void OnStart()
	{
		base.OnStart();
		Init();
	}

	private void Init()
	{
		if(m_initFinish)
			return;
		m_initFinish = true;

		shader = Shader.Find("Transparent Colored with Border");
		material = new Material(shader);
	}

	public void SetMaskTexture(string name)
	{
		Init();

		m_maskTex = ResourceManager.LoadTexture(name);
		// A failed load keeps whatever mask was bound before.
		if(m_maskTex != null)
		{
			material.SetTexture("_MaskTex", m_maskTex);
		}
	}

	protected override void SimpleFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Vector2> uv2s, BetterList<Color32> cols)
	{
		base.SimpleFill(verts, uvs, uv2s, cols);
        GlobalManager.Assert(uv2s != null);
        if(uv2s != null)
        {
            uv2s.Add(new Vector2(0, 0));
            uv2s.Add(new Vector2(0, 1));
            uv2s.Add(new Vector2(1, 1));
            uv2s.Add(new Vector2(1, 0));
        }
	}
		
	public void SetGray(bool b)
	{
		Init();

        if (b)
        {
            // SetGray passes 1 for true and 0 for false as the shader's _EffectAmount.
            material.SetFloat("_EffectAmount", 1.0f);
        }
        else
        {
            material.SetFloat("_EffectAmount", 0.0f);
        }
	}
}
