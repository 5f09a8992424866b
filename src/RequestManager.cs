/*
 * Sends game requests to the server one at a time, encrypting each JSON body and decrypting each
 * reply. Callers add work through Request, which queues it, or RetryRequest, which pushes it on a
 * stack. RequestSendMainLoop serves the stack before the queue and waits for each __Request to
 * finish before starting the next. __Request adds session, node, message and actor ids, posts, and
 * then sends the reply to the caller's handler, a retry dialog, or session, node or sync handling.
 * m_needShowLoadingRequests holds the msg_uids still waiting, and CheckShowLoading shows or hides
 * the loading UI from its count.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RequestManager : MonoBehaviour {
	private enum NET_STATE {
		IDLE,
		CONNECT,
		NET_ERROR,
	}

	/// <summary>
	/// CONNECT while a post is outstanding, NET_ERROR while an error path waits on the user, IDLE
	/// otherwise; NET_ERROR freezes the loading UI in CheckShowLoading.
	/// </summary>
	private NET_STATE m_netState;
    private Queue<JsonTree> m_requestQueue = new Queue<JsonTree>();
    /// <summary>
    /// Retries are served before anything queued, so a failed request goes out again ahead of later
    /// traffic; among several retries the most recently pushed goes first.
    /// </summary>
    private Stack<JsonTree> m_retryRequstStack = new Stack<JsonTree>();
    /// <summary>
    /// Keyed by msg_uid; only the key count is read, the bool values never are.
    /// </summary>
    private Dictionary<string, bool> m_needShowLoadingRequests = new Dictionary<string, bool>();

    /// <summary>
    /// Chooses the body cipher in __Request and is also sent as the dataVer header: 1 uses DES, 2
    /// uses AES, any other value sends plain JSON.
    /// </summary>
    static int cipherVersion = 2;

    void Start() {
		m_netState = NET_STATE.IDLE;
		StartCoroutine(RequestSendMainLoop());
	}

	/// <summary>
	/// Passes isHandleError as true so failures reach the local callback rather than dialogs. It
	/// polls each fixed update until the callback fires, applies any change_set in the returned
	/// tree on "ok", and yields a ReqResult as its last value for the caller to read.
	/// </summary>
	public IEnumerator RequestAsync(string url, JsonTree req, bool showLoading = true) {
		bool over = false; 
		string ret_error = string.Empty;
		JsonTree ret_res = JsonTree.Empty;
		Request(url, req,
			(string _url, JsonTree _req, string error, JsonTree res) => {
				over = true;
				ret_error = error;
				ret_res = res;
			},
			showLoading,
			true);
		while (!over) {
			yield return new WaitForFixedUpdate();
		}

		// On a network error the callback gets a null result, so the tree is only read when the
		// code is "ok".
		if (ret_error == "ok") {
			JsonTree change_set = ret_res.GetSubJsonTree("change_set");
			if (change_set != null && GlobalManager.main_actor != null) {
				GlobalManager.main_actor.GetPropController().UpdatePropertySet(change_set);
			}
		}

		yield return new ReqResult(ret_error, ret_res);
	}

	/// <summary>
	/// msg_uid must not already be pending with showLoading set, since Dictionary.Add throws on a
	/// duplicate key.
	/// </summary>
	public void Request(JsonTree req) {
        GlobalManager.Assert(req != null);

        if (req.GetBool("showLoading")) {
            m_needShowLoadingRequests.Add(req.GetString("msg_uid"), true);
        }
        // Runs before queuing so the loading UI appears at once, even while the loop is still busy
        // with an earlier request.
        CheckShowLoading();

        m_requestQueue.Enqueue(req);
	}

    /// <summary>
    /// Resubmitting the same wrapper keeps its msg_uid; this is allowed because __Request removes
    /// that uid from the pending set before any error path calls back here.
    /// </summary>
    public void RetryRequest(JsonTree req) {
        GlobalManager.Assert(req != null);

        if (req.GetBool("showLoading")) {
            m_needShowLoadingRequests.Add(req.GetString("msg_uid"), true);
        }
        CheckShowLoading();

        m_retryRequstStack.Push(req);
    }

	/// <summary>
	/// The sync flag becomes showLoading, and each call gets a fresh msg_uid from
	/// LocalUIDGenerator.
	/// </summary>
	public void Request(string url, JsonTree req, Action<string,JsonTree,string,JsonTree> handler = null, bool sync = true, bool isHandleError = false) {
        Request(
            JsonTree.Create(
                "url", url,
                "req", req,
                "handler", handler,
                "showLoading", sync,
                "isHandleError", isHandleError,
                "msg_uid", LocalUIDGenerator.NextUID())
            );
    }

    public void RetryRequest(string url, JsonTree req, Action<string, JsonTree, string, JsonTree> handler, bool showLoading = true, bool isHandleError = false)
    {
        RetryRequest(
            JsonTree.Create(
                "url", url,
                "req", req,
                "handler", handler,
                "showLoading", showLoading,
                "isHandleError", isHandleError,
                "msg_uid", LocalUIDGenerator.NextUID())
            );
    }

    /// <summary>
    /// Runs one request to completion. over is set only on success or by the handleOverCb passed to
    /// the error handlers, so while a retry or error dialog is open this coroutine, and with it the
    /// send loop, stays blocked.
    /// </summary>
    IEnumerator __Request(JsonTree request) {
		m_netState = NET_STATE.CONNECT;
		string url = request.GetString("url");
		JsonTree req = request.GetObject("req") as JsonTree;
		Action<string,JsonTree,string,JsonTree> handler = request.GetObject("handler") as Action<string,JsonTree,string,JsonTree>;
		bool isShowLoading = request.GetBool("showLoading");
		bool isHandleError = request.GetBool("isHandleError");

		string session_id = GlobalManager.instance.globalProperties.GetString("session_id");
		// Written into the caller's own req tree, so the tree later given to the handler carries
		// these ids.
		req["session_id"] = session_id;

		string node_id = GlobalManager.instance.globalProperties.GetString("node_id");
		req["node_id"] = node_id;

        string msgUID = request.GetString("msg_uid");
        req["msg_uid"] = msgUID;

		if (GlobalManager.main_actor != null) {
			req["actor_uid"] = GlobalManager.main_actor.GetPropController().GetString("uid");
		}

		bool over = false;

        // The same key material decrypts the reply in the callback below.
        string desKey = "YOUR_DES";
        string aesKey = "YOUR_AES_KEY_PLACEHOLDER_32CHARS";
        string aesIv = "YOUR_AES_IV_16CH";
        string cipherReq = req.ToString();
        if (cipherVersion == 1) {
            cipherReq = XUtil.DesCipher(cipherReq, desKey, desKey);
        } else if (cipherVersion == 2) {
            cipherReq = XUtil.AesCipher(cipherReq, aesKey, aesIv);
        }

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers["dataVer"] = cipherVersion.ToString();

		GlobalManager.instance.http.Post(
            url,
            cipherReq,
            (url_, body, net_error, data) => {
                    // Null or empty data skips decryption, for example a failed transfer with no
                    // body.
                    if (!string.IsNullOrEmpty(data)) {
                        if (cipherVersion == 1) {
                            data = XUtil.DesDecipher(data, desKey, desKey);
                        } else if (cipherVersion == 2) {
                            data = XUtil.AesDecipher(data, aesKey, aesIv);
                        }
                    }

                    // Removed before error handling so a retry can add the same uid again.
                    if (m_needShowLoadingRequests.ContainsKey(msgUID)) {
                        m_needShowLoadingRequests.Remove(msgUID);
                    }
                    // The state is still CONNECT here, so the loading UI updates before an error
                    // path switches to NET_ERROR.
                    CheckShowLoading();

				    JsonTree rsp = new JsonTree();
				    if (string.IsNullOrEmpty(net_error)) {
					    net_error = "ok";
				    }

				    // A transport success whose body is not valid JSON counts as a network error,
				    // with the raw body used as the error text.
				    if ((net_error == "ok") && !rsp.SetJsonString(data)) {
					    net_error = data;
				    }

				    if (net_error != "ok") {
					    m_netState = NET_STATE.NET_ERROR;
					    HandleNetworkError(request, url_, req, net_error, data, () => {
						    over = true;
						    m_netState = NET_STATE.IDLE;
					    });
				    } else {
					    // The server's own status sits in the top-level errorCode, and the payload
					    // sits under body.
					    string error_code = rsp.GetString("errorCode");
					    if (error_code != "ok") {
						    m_netState = NET_STATE.NET_ERROR;
						    HandleServerLogicalError(request, rsp, url_, req, net_error, data, () => {
							    over = true;
							    m_netState = NET_STATE.IDLE;
						    });
					    } else {
						    // over is set before the handler runs, so the wait ends even if the
						    // handler throws.
						    over = true;
						    m_netState = NET_STATE.IDLE;

						    JsonTree change_set = rsp.GetSubJsonTree("body.change_set");
						    if (change_set != null && GlobalManager.main_actor != null) {
							    GlobalManager.main_actor.GetPropController().UpdatePropertySet(change_set);
						    }
							
						    if (handler != null) {
							    handler(url_, req, error_code, rsp.GetSubJsonTree("body"));
						    }
					    }
				    }
			    },
                headers
            );

		while (!over) {
			yield return new WaitForFixedUpdate();
		}
	}

    /// <summary>
    /// Cancels only queued requests, not the retry stack. Handlers that opted into error handling
    /// get the "s_error_cancal" code and a null body, and the rest are dropped. The whole
    /// pending-loading set is cleared, including uids of stacked retries.
    /// </summary>
    private void ClearAllRequest() {
        int count = m_requestQueue.Count;
        if (count != 0) {
            for (int i = 0; i < count; ++i) {
                JsonTree request = m_requestQueue.Dequeue();
                Action<string, JsonTree, string, JsonTree> handler = request.GetObject("handler") as Action<string, JsonTree, string, JsonTree>;
                bool isHandleError = request.GetBool("isHandleError");
                if (handler != null && isHandleError) {
                    handler(request.GetString("url"), request.GetSubJsonTree("req"), "s_error_cancal", null);
                }
            }
        }

        m_needShowLoadingRequests.Clear();
    }

	/// <summary>
	/// If the caller handles errors, the wait ends and the handler gets the error text with a null
	/// body. Otherwise a retry box is shown, and the request is pushed back only when the user
	/// confirms, with the send loop blocked until then.
	/// </summary>
	private void HandleNetworkError(JsonTree request, string url, JsonTree req, string netError, string data, EventDelegate.Callback handleOverCb) {

		Action<string,JsonTree,string,JsonTree> handler = request.GetObject("handler") as Action<string,JsonTree,string,JsonTree>;
		bool isShowLoading = request.GetBool("showLoading");
		bool isHandleError = request.GetBool("isHandleError");

		if (handler != null && isHandleError != false) {
			handleOverCb();
			handler(url, req, netError, null);
		} else {
			string message = Localization.Get("s_network_exception_try_again");
			List<string> btns = new List<string> { "s_retry" };
			UIMgr.instance.ShowMessageBox(message, MessageBoxMode.CUSTOM, btns, (o) => {
				handleOverCb();
				GlobalManager.requestMgr.RetryRequest(request);
			});
		}
	}

	/// <summary>
	/// Checks repeat_req first: it ends the wait without calling the handler and re-enters the city
	/// when in battle, City or Explore. Session expiry and login from another device clear the
	/// queue and go to login after OK. Node switch and sync-data reload actor data and resend the
	/// same request. Any other code goes to the current state or to the caller's handler.
	/// </summary>
	private void HandleServerLogicalError(JsonTree request, JsonTree resp, string url, JsonTree req, string netError, string data, EventDelegate.Callback handleOverCb) {

		bool isHandleError = request.GetBool("isHandleError");

		if (resp.GetBool("body.repeat_req")) {
			handleOverCb();

            if (GlobalManager.instance.currentBattleState != null ||
                GlobalManager.instance.currentState.name == "City" ||
                GlobalManager.instance.currentState.name == "Explore") {
                CityMgr.instance.EnterCity();
            }

			return;
		}

		string error_code = resp.GetString("errorCode");
		if (error_code == "s_error_session_expired") {
			// NET_ERROR holds until the user presses OK, when handleOverCb sets IDLE again.
			m_netState = NET_STATE.NET_ERROR;
            UIMgr.instance.ShowMessageBox("s_error_session_expired", MessageBoxMode.OK, (o) => {
                ClearAllRequest();
                handleOverCb();
				GlobalManager.instance.GotoState("UserPlatformLogin");
			});
		} else if (error_code == "s_error_login_by_other_devices") {
			m_netState = NET_STATE.NET_ERROR;
            UIMgr.instance.ShowMessageBox("s_error_login_by_other_devices", MessageBoxMode.OK, (o) => {
                ClearAllRequest();
                handleOverCb();
				GlobalManager.instance.GotoState("UserPlatformLogin");
			});
		} else if (error_code == "s_error_switch_node") {
			string newNode = resp.GetString("body.node_id");
			// __Request reads node_id on every send, so the retried request carries the new node.
			GlobalManager.instance.globalProperties.SetString("node_id", newNode, false);
            ClearAllRequest();
            handleOverCb();
			SyncData(resp.GetSubJsonTree("body"));
            this.RetryRequest(request);

		} else if (error_code == "s_error_sync_data") {
            ClearAllRequest();
            handleOverCb();
			SyncData(resp.GetSubJsonTree("body"));
            this.RetryRequest(request);

		} else if (!isHandleError) {
			handleOverCb();
            GlobalManager.instance.currentState.OnServerReturnError(error_code, resp);

		} else {
			handleOverCb();
			Action<string,JsonTree,string,JsonTree> handler = request.GetObject("handler") as Action<string,JsonTree,string,JsonTree>;
			if (handler != null) {
				handler(url, req, error_code, resp.GetSubJsonTree("body"));
			}

		}
	}

    /// <summary>
    /// Does nothing during NET_ERROR, so the overlay stays as it is while an error dialog is up.
    /// </summary>
    private void CheckShowLoading() {
        if (m_netState == NET_STATE.NET_ERROR) {
            return;
        }

        if (m_needShowLoadingRequests.Count > 0) {
            UIMgr.instance.ShowUI("NetworkLoadingUI");
        } else {
            UIMgr.instance.CloseUI("NetworkLoadingUI");
        }
    }

	/// <summary>
	/// Replaces the main actor's whole property tree with actor_data and resyncs the clock from
	/// server_time; it needs a body containing actor_data and a non-null main actor.
	/// </summary>
	private void SyncData(JsonTree data) {
		JsonTree actor_data = data.GetSubJsonTree("actor_data");
		GlobalManager.Assert(actor_data != null);
		GlobalManager.main_actor.GetPropController().__GetJsonTree().Replace(actor_data);

		DateTime serverTime = data.GetTime("server_time");
		TimeMgr.instance.SyncServerTime(serverTime);
	}
	
	/// <summary>
	/// Uses the retry stack so the sync goes out before queued requests; isHandleError is false, so
	/// failures take the dialog paths.
	/// </summary>
	public void SyncPlayerData() {
		JsonTree req = new JsonTree();
		RetryRequest(
			"/sync/syncActorData",
			req,
			(url, req_, e, data) => {
                this.SyncData(data);
			},
			true,
			false);
	}

	/// <summary>
	/// Yielding on StartCoroutine waits for the whole request, so at most one request is in flight;
	/// when both containers are empty it checks again each fixed update.
	/// </summary>
	private IEnumerator RequestSendMainLoop() {
        for (; ; ) {

            while (m_requestQueue.Count > 0 || m_retryRequstStack.Count > 0) {
                JsonTree request = null;
                if (m_retryRequstStack.Count > 0) {
                    request = m_retryRequstStack.Pop();
                } else {
                    request = m_requestQueue.Dequeue();
                }

                yield return StartCoroutine(__Request(request));
            }
            yield return new WaitForFixedUpdate();
        }
	}
}
