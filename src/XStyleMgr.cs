using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UI styles: style prefabs ("cssRoot/" + style name) instantiated as widgets, CSS rows of the
/// "css" config for XLayout, and the sprite atlases listed in the "atlas" config (row: res_path),
/// searched by sprite name.
/// </summary>
public class XStyleMgr
{
	private const string STYLE_ROOT = "cssRoot/";

	private static XStyleMgr s_instance = new XStyleMgr();

	private List<UIAtlas> m_atlases;
	private Dictionary<string, UIAtlas> m_spriteAtlas = new Dictionary<string, UIAtlas>();

	public static XStyleMgr instance
	{
		get { return s_instance; }
	}

	/// <summary>
	/// Instantiates the style under parent; null when the style has no prefab.
	/// </summary>
	public GameObject AddWidget(GameObject parent, string style)
	{
		if (string.IsNullOrEmpty(style))
			return null;
		GameObject go = GlobalManager.CreatePrefab(parent, STYLE_ROOT + style);
		if (go != null)
		{
			go.name = style;
			go.layer = parent.layer;
		}
		return go;
	}

	public T AddWidget<T>(GameObject parent, string style) where T : Component
	{
		GameObject go = AddWidget(parent, style);
		return go == null ? null : go.GetComponent<T>();
	}

	public void DestroyWidget(GameObject go)
	{
		if (go != null)
		{
			GameObject.Destroy(go);
		}
	}

	/// <summary>
	/// A copy of the CSS row, so the caller may chain it to another CSS through its prototype.
	/// </summary>
	public JsonTree GetCSS(string tag)
	{
		JsonTree css = ConfigManager.GetConfig("css", tag);
		return css == null ? null : css.Clone();
	}

	/// <summary>
	/// The atlas holding the sprite; the first atlas when none holds it.
	/// </summary>
	public UIAtlas GetAtlas(string spriteName)
	{
		UIAtlas atlas;
		if (spriteName != null && m_spriteAtlas.TryGetValue(spriteName, out atlas) && atlas != null)
			return atlas;
		atlas = null;
		foreach (UIAtlas a in atlases)
		{
			if (a.GetSprite(spriteName) != null)
			{
				atlas = a;
				break;
			}
		}
		if (atlas == null)
			return atlases.Count > 0 ? atlases[0] : null;
		m_spriteAtlas[spriteName] = atlas;
		return atlas;
	}

	public UISpriteData GetSprite(string spriteName)
	{
		UIAtlas atlas = GetAtlas(spriteName);
		return atlas == null ? null : atlas.GetSprite(spriteName);
	}

	List<UIAtlas> atlases
	{
		get
		{
			if (m_atlases == null)
			{
				m_atlases = new List<UIAtlas>();
				JsonTree cfg = ConfigManager.GetConfig("atlas");
				if (cfg != null)
				{
					foreach (KeyValuePair<string, object> kv in cfg)
					{
						JsonTree row = kv.Value as JsonTree;
						GameObject go = row == null ? null : ResourceManager.Load<GameObject>(row.GetString("res_path"));
						UIAtlas atlas = go == null ? null : go.GetComponent<UIAtlas>();
						if (atlas != null)
						{
							m_atlases.Add(atlas);
						}
					}
				}
			}
			return m_atlases;
		}
	}
}
