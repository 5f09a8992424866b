/*
 * Shows floating tips that rise and fade one after another: plain text, resource amounts, critical
 * resource amounts and items. Static helpers build a JsonTree message, append it to the static
 * queue s_msgList and ask UIMgr to show "FlowTipUI". OnShow drains that queue into AddFlow, so
 * tips requested before the view exists are still shown. AddFlow either starts a message at once
 * or schedules it on the DynamicTimeSequence, so that starts are spaced by the flow delay.
 * StartFlow builds the widget through CreateWidget and tweens it; each finished tween leaves
 * m_flowList, and when nothing is left flowing the message's "cb" and the shared s_cb are fired.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 414
#pragma warning disable 219

/// <summary>
/// commander统一提示界面
/// </summary>
public class UIFlowTip : XUI
{
	/// <summary>
	/// 创建基类
	/// </summary>
	UIFlowTip()
	{
		this.m_clickThrough = true;
	}
	
	/// <summary>
	/// 飘浮高度
	/// </summary>
	private const int FLOW_HEIGHT = 80;
	/// <summary>
	/// 等待队列时间
	/// </summary>
	private const float FLOW_DELAY = 0.8f;
	/// <summary>
	/// 消息飘动时间
	/// </summary>
	private const float FLOW_TIME = 1.5f;
	/// <summary>
	/// 飘动高度
	/// </summary>
	private float m_flowHeight;
	/// <summary>
	/// 飘动间隔时间
	/// </summary>
	private float m_flowDelay;
	/// <summary>
	/// 飘动总时间
	/// </summary>
	private float m_flowTime;
	/// <summary>
	/// 动画效果依次执行
	/// </summary>
	private DynamicTimeSequence m_waitingList;
	/// <summary>
	/// 飘动列表
	/// </summary>
	private List<UITweenMonitor> m_flowList = new List<UITweenMonitor>();
	/// <summary>
	/// 最近一次飘动时间
	/// </summary>
	private float m_lastFlowTime;
	/// <summary>
	/// 临时待飘动消息队列
	/// </summary>
	private static List<JsonTree> s_msgList = new List<JsonTree>();
	/// <summary>
	/// 回调函数
	/// </summary>
	private static EventDelegate.Callback s_cb = null;
	/// <summary>
	/// agent
	/// </summary>
	void Awake()
	{
		// The timed-action sequence that AddFlow uses to hold back messages arriving too close to
		// the previous one.
		this.m_waitingList = gameObject.CheckAddComponent<DynamicTimeSequence>();
	}
	/// <summary>
	/// 当界面显示
	/// </summary>
	/// <param name="e">e.</param>
	protected override void OnShow(XEvent ev)
	{
		try
		{			
			base.OnShow(ev);
			//这个可能会为0
			foreach (JsonTree msg in s_msgList)
			{
				// Messages queued by the static helpers go first, in the order they were added.
				this.AddFlow(msg);
			}
			// Cleared after the loop rather than inside it, because changing a List during foreach
			// throws.
			s_msgList.Clear();
			
			// The show event's own parameters count as one more message when they are not empty.
			if (ev.ps != null && ev.ps.Count != 0)
			{
				this.AddFlow(ev.ps);
			}
		}
		catch (Exception e)
		{
			// Exceptions are logged, not rethrown, so a bad message ends this batch without
			// reaching the caller.
			GlobalManager.LogException(e);
		}
	}	
	/// <summary>
	/// 当关闭界面时
	/// </summary>
	/// <param name="e">e.</param>
	protected override void OnClose(XEvent ev)
	{
		base.OnClose(ev);
	}
	/// <summary>
	/// 添加消息记录
	/// </summary>
	/// <param name="xwidget">Xwidget.</param>
	/// <param name="tip">Tip.</param>
	private void AddFlow(JsonTree msg)
	{
		
		float flowDelay = msg.GetFloat("flow_delay");
		// Each setting falls back to its constant when the message omits it or gives zero or less;
		// e.g. flow_delay 0 gives 0.8 seconds. The results are kept in fields that StartFlow
		// reads.
		this.m_flowDelay = (flowDelay > 0)? flowDelay:FLOW_DELAY;
		float flowHeight = msg.GetFloat("flow_height");
		this.m_flowHeight = (flowHeight > 0)?flowHeight:FLOW_HEIGHT;
		float flowTime = msg.GetFloat("flow_time");
		this.m_flowTime = (flowTime > 0)?flowTime:FLOW_TIME;
		
		// When messages are already waiting, the new one is scheduled one delay after the last
		// queued entry, so order is kept; e.g. a last entry at 12.4 with delay 0.8 gives 13.2.
		if (this.m_waitingList.count > 0)
			this.m_waitingList.AddTimedAction((this.m_waitingList[this.m_waitingList.count - 1]).time + this.m_flowDelay, msg, delegate(object o){
				this.StartFlow(msg);});
		else if (Time.time - this.m_lastFlowTime < this.m_flowDelay)
			this.m_waitingList.AddTimedAction(this.m_flowDelay + this.m_lastFlowTime,msg, delegate(object o) {
				this.StartFlow(msg);});
		else
			this.StartFlow(msg);
		
		
	}
	/// <summary>
	/// 开始飘动
	/// </summary>
	/// <param name="msg">Message.</param>
	private void StartFlow(JsonTree msg)
	{
		// The widget is created as a child of this view, from the message's "template".
		GameObject ui = CreateWidget(this.gameObject,msg);
		//飘动动画
		Vector3 pos = ui.transform.localPosition;
		// The target is the start position raised by m_flowHeight; e.g. local y 120 with height 80
		// ends at 200.
		pos.y = pos.y + this.m_flowHeight;
		// The animation is a "group" holding a position move and an alpha change, both lasting
		// m_flowTime.
		JsonTree anim = JsonTree.Create("type","group");
		anim.SetSubJsonTree("value", JsonTree.Create("1", JsonTree.Create("type", "position", "duration", this.m_flowTime,"position",pos),
		                                             "2", JsonTree.Create("type","alpha","duration", this.m_flowTime)));
		
		var tweenMonitor = new UITweenMonitor();
		// Tracked in m_flowList so the finish handler can tell when the last active tip has ended.
		this.m_flowList.Add(tweenMonitor);
		tweenMonitor.Start(ui,anim, () =>
		           {
			this.m_flowList.Remove(tweenMonitor);
			UnityEngine.Object.Destroy(tweenMonitor.gameObject);
			// The message's own "cb" runs only when this tip is the last one still flowing.
			if (this.m_flowList.Count == 0)
			{
				EventDelegate.Callback cb = msg.GetObject("cb") as EventDelegate.Callback;
				if (cb != null) cb();
				
			}	
			
			// s_cb, set by FlowGetRewards, runs once the static queue is empty and nothing is
			// flowing. It is then cleared so that it fires a single time.
			if (s_msgList.Count == 0 && 
			    this.m_flowList.Count == 0 && 
			    UIFlowTip.s_cb != null)
			{
				UIFlowTip.s_cb();
				UIFlowTip.s_cb = null;
			}
			
		});
		
		string sound = msg.GetString("sound");
		if(!string.IsNullOrEmpty(sound))
		{
			UIMgr.instance.PlaySound(sound);
		}
		// Recorded as the start time for AddFlow's spacing check.
		this.m_lastFlowTime = Time.time;
	}	
	
	/// <summary>
	/// 飘资源
	/// </summary>
	/// <param name="resType">Res type.</param>
	/// <param name="pos">Position.</param>
	/// <param name="count">Count.</param>
	public static void FlowGetRewards(Vector3 pos, JsonTree rewards, EventDelegate.Callback cb = null)
	{
		try
		{
			// Stored before the null check, so a call with null rewards still replaces any pending
			// callback.
			s_cb = cb;
			if (rewards == null) return;
			// Each top-level key that has a resource icon floats as a resource tip. "item_list"
			// and keys without an icon are skipped.
			foreach (var kv in rewards)
			{
				if (kv.Key == "item_list") continue;
				if (string.IsNullOrEmpty(UIMgr.GetResourceIcon(kv.Key)))
				{
					continue;
				}
				FlowGetResourceTip (kv.Key, pos, Convert.ToInt32(kv.Value));
			}
			
			List<string> itemPairs = rewards.GetStringList("item_list");
			if (itemPairs.Count != 0)
			{
				// When "item_list" is a flat string list, it is read as id,count pairs; e.g. four
				// entries give two items, and a trailing unpaired id is ignored.
				for(int i = 0; i < itemPairs.Count - 1; i+=2)
				{
					string itemId = itemPairs[i];
					string itemCount = itemPairs[i+1];
					JsonTree item = JsonTree.Create("id", itemId, "count", itemCount);
					item.prototype = ConfigManager.GetConfig("item", itemId);
					FlowItem(pos, item, "flow_item"); //先飘一格，因为不知道掉落了哪些装备
				}
			}
			
			// When "item_list" is a map of id to count, or "items" if that is absent, one item tip
			// floats per entry.
			JsonTree itemMap = rewards.GetSubJsonTree("item_list");
			if(itemMap == null)
			{
				itemMap = rewards.GetSubJsonTree("items");
			}
			if(itemMap != null && itemMap.Count != 0)
			{
				foreach (var kv in itemMap)
				{
					string itemId = kv.Key;
					int itemCount = Convert.ToInt32(kv.Value);
					JsonTree item  = JsonTree.Create("id", itemId, "count", itemCount);
					item.prototype = ConfigManager.GetConfig("item", itemId);
					FlowItem(pos, item, "flow_item"); //先飘一格，因为不知道掉落了哪些装备
				}
			}
		}
		catch (Exception e)
		{
			GlobalManager.LogException(e);
		}
	}
	
	/// <summary>
	/// 飘动资源提示
	/// </summary>
	/// <param name="type">Type.</param>
	/// <param name="pos">Position.</param>
	/// <param name="count">Count.</param>
	public static void FlowGetResourceTip(string type, Vector3 pos, int count)
	{	
		//由于可能会在ui加载之前就需要飘tip，所以需要把要飘的转起来		
		JsonTree msg = JsonTree.Create("count", count, "type", type, "pos", pos, "template", "flow_resource_tip");
		s_msgList.Add(msg);
		// The queued message is drained by OnShow.
		UIMgr.instance.ShowUI("FlowTipUI");
	}
	/// <summary>
	/// 飘动资源提示
	/// </summary>
	/// <param name="type">Type.</param>
	/// <param name="pos">Position.</param>
	/// <param name="count">Count.</param>
	public static void FlowGetResourceTip(string type, Vector3 pos, int count, int multi)
	{	
		//由于可能会在ui加载之前就需要飘tip，所以需要把要飘的转起来		
		JsonTree msg = JsonTree.Create("count", count, "type", type, "pos", pos, "multi", multi, "template", "flow_resource_tip_critical");
		s_msgList.Add(msg);
		UIMgr.instance.ShowUI("FlowTipUI");
	}
	/// <summary>
	/// 提示
	/// </summary>
	/// <param name="pos">Position.</param>
	/// <param name="tip">Tip.</param>
	public static void FlowTip(Vector3 pos, string tip, string template = "flow_tip", string sound = "")
	{	
		//由于可能会在ui加载之前就需要飘tip，所以需要把要飘的转起来		
		JsonTree msg = JsonTree.Create("tip", tip, "pos", pos, "template", template, "sound", sound);
		// The sound travels with the message; StartFlow plays it only if it is non-empty.
		s_msgList.Add(msg);
		UIMgr.instance.ShowUI("FlowTipUI");
	}	
	/// <summary>
	/// 飘动物品提示
	/// </summary>
	/// <param name="pos">Position.</param>
	/// <param name="itemID">Item I.</param>
	public static void FlowItem(Vector3 pos, JsonTree item, string template = "flow_item", string sound = "")
	{	
		//由于可能会在ui加载之前就需要飘tip，所以需要把要飘的转起来		
		JsonTree msg = JsonTree.Create("item", item, "pos", pos, "template", template, "sound", sound);
		s_msgList.Add(msg);
		UIMgr.instance.ShowUI("FlowTipUI");
	}
	
	/// <summary>
	/// 根据ID生成相应的widget
	/// </summary>
	/// <param name="gameObject">Game object.</param>
	/// <param name="id">Identifier.</param>
	private static GameObject CreateWidget(GameObject gameObject, JsonTree msg)
	{
		// The template name picks both the widget prefab and how it is filled. Any template not
		// listed leaves ui null.
		string template = msg.GetString("template");
		GameObject ui = null;
		
		switch(template)
		{
		case "flow_tip":
			ui = XStyleMgr.instance.AddWidget(gameObject,template);
			UILabel tip = ui.GetWidget<UILabel>("tip");
			tip.text = msg.GetString("tip");
			break;
			
		case "flow_resource_tip":
			ui = XStyleMgr.instance.AddWidget(gameObject,template);
			GameObject resource = ui.FindSubObject("money_count");
			resource.GetWidget<UILabel>("value").text = msg.GetString("count");
			// The icon is looked up from the resource type stored under "type".
			resource.GetWidget<UISprite>("icon").SetSpriteName(UIMgr.GetResourceIcon(msg.GetString("type")));
			break;
		
		case "flow_resource_tip_critical":
			ui = XStyleMgr.instance.AddWidget(gameObject,template);
			GameObject resource2 = ui.FindSubObject("money_count");
			resource2.GetWidget<UILabel>("value").text = msg.GetString("count");
			resource2.GetWidget<UISprite>("icon").SetSpriteName(UIMgr.GetResourceIcon(msg.GetString("type")));
			// The critical variant adds a multiplier label; e.g. multi 2 shows "X 2".
			ui.GetWidget<UILabel>("multi").text = "X " + msg.GetString("multi");
			break;
		
		case "flow_item":
			ui = XStyleMgr.instance.AddWidget(gameObject,template);
			var viewBox = ui.GetComponentInChildren<XViewBox>();
			JsonTree item = msg.GetSubJsonTree("item");
			viewBox.SetItem(item);
			var nameLabel = ui.FindSubObject("name").GetComponent<UILabel>();
			// The name is localized and suffixed with the count, which defaults to 1; e.g. count 3
			// gives "<name> X 3". The colour comes from the item's quality.
			string nameText = Localization.Get(item.GetString("name")) + " X " + item.GetInt("count",1);
			nameLabel.text = nameText;
			nameLabel.color = XColorTable.QualityToColor(item.GetInt("quality"));
			break;
		}
		
		
		return ui;
		
	}
}
