/*
 * Handles a purchase as a state machine: IDLE, then REQUEST while the platform pay adapter runs,
 * then polling the server for the order result. Polling alternates between POLL, where a query is
 * due, and POLL_WAIT, where a query is in flight. Polling starts when the adapter reports "ok" or
 * when a "pay_on_success" event arrives. SmartUpdate sends queries and drops any non-idle state
 * after MAX_TIME_OUT seconds. OnPollReturn retries failures up to MAX_POLL_TIMES times, spaced
 * RETRY_TIME seconds apart. On success it records the charge and shows the rewards.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class PayController : XActorBehaviour
{
	public const float RETRY_TIME = 4;
	public const int MAX_POLL_TIMES = 5;
	public const float MAX_TIME_OUT = 30;
	enum STATE
	{
		IDLE,
		REQUEST,
		POLL,
		POLL_WAIT
	}

	STATE m_state = STATE.IDLE;
	JsonTree m_curPayReq = null;
	float m_nextPollTime = 0;
	int m_retryTimes = 0;
	/// <summary>
	/// An absolute realtimeSinceStartup deadline. It is reset both when a request starts and when
	/// polling starts.
	/// </summary>
	float m_timeOut = 0;
	
	protected override void OnStart ()
	{
		StartSmartUpdate();

		GlobalManager.instance.eventService.SetEventListener("pay_on_success", this, 
		delegate(XEvent ev)
		{
			StartPoll();
		});
	}

	public void RequestPay(JsonTree sku)
	{
		if (UserPlatformMgr.instance.currentPayAdapter == null)
		{
			UIMgr.instance.ShowMessage("s_recharge_not_open");
			return;
		}
		StartCoroutine(__RequestPay(sku));
	}

	private IEnumerator __RequestPay(JsonTree sku)
	{
		PropController psCtrl = gameObject.GetPropController();

		// The client order id is the actor uid joined by "_" to a locally made uid, so each
		// attempt gets its own id.
		m_curPayReq = JsonTree.Create(
			 "userID", GlobalManager.instance.userInfo.GetString("userID"),
			 "recharge_id", sku.GetString("id"),
			 "actor_uid", psCtrl.GetString("uid"),
			 "actor_name", psCtrl.GetString("name"),
			 "price", sku.GetFloat("price"),
			 "diamond", sku.GetInt("diamond"),
			 "currency_type", sku.GetString("currency_type"),
			 "c_order_id", psCtrl.GetString("uid") + "_" + LocalUIDGenerator.NextUID()
		);
		AnalysisMgr.instance.OnChargeRequest(m_curPayReq);
				
		m_state = STATE.REQUEST;
		m_timeOut = Time.realtimeSinceStartup + MAX_TIME_OUT;
		Debug.Log("start purchase "+m_curPayReq.GetString("recharge_id"));
		var w = this.StartCoroutine<JsonTree>(UserPlatformMgr.instance.currentPayAdapter.StartPay(m_curPayReq));
		yield return w.coroutine;

		JsonTree res = w.Value;
		string error = res.GetString("error");
		Debug.Log("purchase over "+error);
		switch (error)
		{
		case "ok":
			StartPoll();
			break;
		case "purchase_cancelled":
			m_state = STATE.IDLE;
			break;
		// The state stays REQUEST here. It is cleared only by the timeout or by a later
		// "pay_on_success" event that starts polling.
		case "event_mode":
			break;
		default:
			m_state = STATE.IDLE;
			UIMgr.instance.ShowMessage(res.GetString("error"));
			break;
		}
		yield return null;
	}

	void StartPoll()
	{
		Debug.Log("start poll");
		m_state = STATE.POLL;
		// Setting the next poll to now makes the first query go out on the next SmartUpdate.
		m_nextPollTime = Time.realtimeSinceStartup;
		m_retryTimes = 0;
		m_timeOut = Time.realtimeSinceStartup + MAX_TIME_OUT;
	}

	protected override void SmartUpdate()
	{
		float now = Time.realtimeSinceStartup;
		// The timeout is checked before the state test, so a stuck REQUEST or POLL_WAIT also goes
		// back to IDLE.
		if (m_state != STATE.IDLE && now > m_timeOut)
		{
			Debug.Log("pay poll time out");
			m_state = STATE.IDLE;
			return;
		}

		if (m_state != STATE.POLL)
			return;

		if (now > m_nextPollTime)
		{
			// Moves to POLL_WAIT before sending, so later updates do not send a second query while
			// this one is in flight.
			m_state = STATE.POLL_WAIT;
			Debug.Log(" poll for pay result, times "+m_retryTimes);
			GlobalManager.requestMgr.Request("/pay/queryOrderResult",JsonTree.Create (), OnPollReturn, true, true);
		}
	}

	void OnPollReturn(string url, JsonTree req, string error, JsonTree res)
	{
		Debug.Log("pay poll return "+error);
		if (error != "ok")
		{
			// A failed reply that arrives after a timeout or a reset is ignored.
			if (m_state != STATE.POLL_WAIT)
				return;
			
			++m_retryTimes;
			// Because of the strict comparison, failures 1 to 5 each schedule another query 4
			// seconds later, and the 6th gives up. Within the 30-second limit the timeout may end
			// polling first.
			if (m_retryTimes > PayController.MAX_POLL_TIMES)
			{
				m_state = STATE.IDLE;
				return;
			}
			m_nextPollTime = Time.realtimeSinceStartup + PayController.RETRY_TIME;
			m_state = STATE.POLL;
		}
		else
		{
			if (m_curPayReq != null)
			{
				AnalysisMgr.instance.OnChargeSuccess(m_curPayReq);
			}
			m_state = STATE.IDLE;
			m_curPayReq = null;
			var rewards = res.GetSubJsonTreeList("rewards");
			if (rewards != null) {
				foreach (JsonTree rws in rewards) {
					UIFlowTip.FlowGetRewards(Vector3.zero, rws, null);
				}
			}
		}
	}

	/// <summary>
	/// Keeps only the SKUs of the current recharge shop and orders them by ascending integer price.
	/// </summary>
	public static List<JsonTree> GetActiveSkuList()
	{
		List<JsonTree> list = new List<JsonTree>();
		JsonTree skuMap = ConfigManager.GetConfig("recharge");
		string rechargeShoppingID = UserPlatformMgr.instance.curRechargeShopID;
		PropController psCtrl = GlobalManager.main_actor.GetPropController();
		foreach (KeyValuePair<string, object> pair in skuMap)
		{
			JsonTree sku = pair.Value as JsonTree;
			if(sku.GetString("recharge_shop_id") != rechargeShoppingID)
				continue;
			list.Add(sku);
		}

		list.Sort(delegate(JsonTree o1, JsonTree o2) {
			return o1.GetInt("price").CompareTo(o2.GetInt("price"));
		});

		return list;
	}

	/// <summary>
	/// Returns 0 when there is no gift_plan tree or no entry for this plan.
	/// </summary>
	public int GetGiftPlanRemainingDays(string gift_plan_id)
	{
		JsonTree giftPlanList = gameObject.GetPropController().
			GetSubJsonTree("gift_plan");
		if (giftPlanList == null)
			return 0;
		JsonTree giftPlan = giftPlanList.GetSubJsonTree(gift_plan_id);
		if (giftPlan == null)
			return 0;

		return giftPlan.GetInt("days");
	}
}
