using System.Collections;
using UnityEngine;

/// <summary>
/// Floating texts over a unit's HUD (damage, heal, buff names). Each text is a pooled copy of the
/// style prefab "cssRoot/" + template that rises for one second and goes back to the pool.
/// </summary>
public class FlowTextController : MonoBehaviour
{
	private const float FLOW_TIME = 1f;
	private const float FLOW_HEIGHT = 60f;

	public void AddText(string text, string template, string color, int font_size)
	{
		if (string.IsNullOrEmpty(template) || !gameObject.activeInHierarchy)
			return;
		GameObject go = ResourceObjectPool.instance.Allocate(gameObject, "cssRoot/" + template);
		if (go == null)
			return;
		UILabel label = go.GetComponentInChildren<UILabel>();
		if (label != null)
		{
			label.text = text;
			if (!string.IsNullOrEmpty(color))
			{
				label.color = XColorTable.NameToColor(color);
			}
			if (font_size > 0)
			{
				label.fontSize = font_size;
			}
		}
		StartCoroutine(Flow(go));
	}

	IEnumerator Flow(GameObject go)
	{
		Vector3 start = go.transform.localPosition;
		float t = 0f;
		while (t < FLOW_TIME && go != null)
		{
			t += Time.deltaTime;
			go.transform.localPosition = start + Vector3.up * (FLOW_HEIGHT * t / FLOW_TIME);
			yield return null;
		}
		if (go != null)
		{
			ResourceObjectPool.instance.Free(go);
		}
	}
}
