using UnityEngine;

/// <summary>
/// Plays its resource at a fixed place in the scene: src_pos, or where src_object stands, for
/// keep_time seconds.
/// </summary>
public class SceneFxEffect : FxEffect
{
	public override void Init(JsonTree ps)
	{
		base.Init(ps);
		GameObject src = ps.GetObject("src_object") as GameObject;
		object pos = ps.GetObject("src_pos");
		if (pos is Vector3)
		{
			base.transform.position = (Vector3)pos;
		}
		else if (src != null)
		{
			base.transform.position = src.GetPosition();
			base.transform.rotation = src.transform.rotation;
		}
		m_fx = ResourceObjectPool.instance.Allocate(base.gameObject, res_path);
		LaterInit(ps);
	}
}
