/*
 * Sprite texture drawn with the MaskScreenCircle shader, whose material is created once on demand.
 * SetMaskCenter converts a world point to viewport coordinates through the UI camera and packs x,
 * y, radius and fade radius into the _Ps vector.
 */
using UnityEngine;

[ExecuteInEditMode]
public class XTextureWithScreenMask : XSpriteTexture
{
	private bool m_initFinish;
	private Vector4	m_ps = Vector4.zero;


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

		shader = Shader.Find("MaskScreenCircle");
		material = new Material(shader);
	}

	public  void SetMaskCenter(Vector2 center, int radius, int fadeRadius)
	{
		Init();

		Vector3 p = GlobalManager.uiCamera.WorldToViewportPoint(center);
		m_ps.x = p.x;
		m_ps.y = p.y;
		m_ps.z = radius;
		m_ps.w = fadeRadius;

		material.SetVector("_Ps", m_ps);
	}

    [ContextMenu("Test")]
    void __Test()
    {
        Init();
        SetTextureBySpriteName("ScreenFlash");
        // Context-menu check that shows ScreenFlash with a circle of radius 30 fading over 120.
        SetMaskCenter(new Vector2(-0.5f, 0f), 30, 120);
    }
}
