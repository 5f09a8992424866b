using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loot shown on the HUD: a widget appears over the point in the scene where the loot dropped and
/// flies to a place on the screen (the money or item counter), then goes away and calls back.
/// Widgets are the style prefabs of XStyleMgr ("cssRoot/loot_money", "cssRoot/loot_item", or a given
/// template).
/// </summary>
public class HudMgr : MonoBehaviour
{
	private const float FLY_TIME = 0.8f;

	private static HudMgr s_instance;

	public static HudMgr instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = GlobalManager.root.CheckAddComponent<HudMgr>();
			}
			return s_instance;
		}
	}

	void Awake()
	{
		s_instance = this;
	}

	public void LootMoney(Vector3 worldPos, int money, Vector3 targetPos, EventDelegate.Callback cb)
	{
		GameObject go = CreateLoot(worldPos, "loot_money");
		if (go != null)
		{
			UILabel label = go.GetComponentInChildren<UILabel>();
			if (label != null)
			{
				label.text = "+" + money;
			}
		}
		StartCoroutine(Fly(go, targetPos, cb));
	}

	public void LootItem(Vector3 worldPos, string itemID, int count, Vector3 targetPos, EventDelegate.Callback cb)
	{
		JsonTree item = new JsonTree();
		item.SetInt("count", count);
		item.prototype = ConfigManager.GetConfig("item", itemID);
		LootItem(worldPos, item, targetPos, cb);
	}

	public void LootItem(Vector3 worldPos, JsonTree item, Vector3 targetPos, EventDelegate.Callback cb)
	{
		GameObject go = CreateLoot(worldPos, "loot_item");
		if (go != null)
		{
			XViewBox box = go.GetComponentInChildren<XViewBox>();
			if (box != null)
			{
				box.SetItem(item);
			}
		}
		StartCoroutine(Fly(go, targetPos, cb));
	}

	/// <summary>
	/// The widget is created before returning, so the caller can fill it in through root.
	/// </summary>
	public void LootWidget(Vector3 worldPos, Vector3 targetPos, string template, out GameObject root, EventDelegate.Callback cb)
	{
		root = CreateLoot(worldPos, template);
		StartCoroutine(Fly(root, targetPos, cb));
	}

	/// <summary>
	/// Throws the boxes out from where they are: countPerRing boxes per ring, spread angle degrees
	/// apart, each ring distance further out, each box landing after time seconds.
	/// </summary>
	public static void BatchThrow(List<GameObject> boxes, float angle, float distance, int countPerRing, float time)
	{
		int perRing = Mathf.Max(countPerRing, 1);
		for (int i = 0; i < boxes.Count; ++i)
		{
			if (boxes[i] == null)
				continue;
			int ring = i / perRing;
			int slot = i % perRing;
			float yaw = (slot - (perRing - 1) * 0.5f) * angle;
			Vector3 dir = Quaternion.Euler(0f, yaw, 0f) * boxes[i].transform.forward;
			instance.StartCoroutine(Throw(boxes[i], dir * distance * (ring + 1), time));
		}
	}

	public static void GetPreLoadResource(Dictionary<string, bool> preloads)
	{
		preloads["cssRoot/loot_money"] = true;
		preloads["cssRoot/loot_item"] = true;
		preloads["cssRoot/flow_tip"] = true;
	}

	GameObject CreateLoot(Vector3 worldPos, string template)
	{
		GameObject go = XStyleMgr.instance.AddWidget(GlobalManager.hudRoot, template);
		if (go != null)
		{
			go.transform.position = WorldToUI(worldPos);
		}
		return go;
	}

	static Vector3 WorldToUI(Vector3 worldPos)
	{
		Vector3 screen = GlobalManager.mainCamera.WorldToScreenPoint(worldPos);
		Vector3 ui = GlobalManager.uiCamera.ScreenToWorldPoint(screen);
		ui.z = 0f;
		return ui;
	}

	IEnumerator Fly(GameObject go, Vector3 targetPos, EventDelegate.Callback cb)
	{
		if (go != null)
		{
			Vector3 start = go.transform.position;
			float t = 0f;
			while (t < FLY_TIME && go != null)
			{
				t += Time.deltaTime;
				go.transform.position = Vector3.Lerp(start, targetPos, t / FLY_TIME);
				yield return null;
			}
			if (go != null)
			{
				XStyleMgr.instance.DestroyWidget(go);
			}
		}
		if (cb != null)
		{
			cb();
		}
	}

	static IEnumerator Throw(GameObject box, Vector3 offset, float time)
	{
		Vector3 start = box.transform.position;
		float height = offset.magnitude * 0.5f;
		float t = 0f;
		while (t < time && box != null)
		{
			t += Time.deltaTime;
			float k = Mathf.Clamp01(t / time);
			box.transform.position = start + offset * k + Vector3.up * (height * 4f * k * (1f - k));
			yield return null;
		}
	}
}
