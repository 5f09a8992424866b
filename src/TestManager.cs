/*
 * Singleton that runs a chain of self-tests from the editor context menu. TotalTest refuses to
 * start while a run is in progress. The __TotalTest coroutine sets the testing flag, hooks the log
 * callback, and runs the Test methods of core systems and of every XSmartBehaviour on the main
 * actor one after another. It then switches to the City state. HandleLog records the last
 * error-level message in m_testError, which starts as "ok"; that value is shown as the result once
 * the run ends and the hook is removed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class TestManager : XSmartBehaviour
{
    static protected TestManager s_instance;
    bool m_testing = false;
    float m_timeScale = 5f;
    string m_testError = null;

    public bool testing
    {
        get
        {
            return m_testing;
        }
        set
        {
            m_testing = value;
        }
    }

    void Awake()
    {
        s_instance = this;
    }

    //---------------------------------------------------
    static public TestManager instance
    {
        get
        {
            return s_instance;
        }
    }

    //---------------------------------------------------
    public float time_scale
    {
        get
        {
            return m_timeScale;
        }
        set
        {
            // Values of 0 or below are ignored, so the scale stays positive; setting -1 keeps the
            // previous value, which starts at 5.
            if (value > 0f)
            {
                m_timeScale = value;
            }
        }
    }

	//---------------------------------------------------
	protected override void OnStart ()
	{
		base.OnStart ();
	}

	//---------------------------------------------------
	public bool isTesting {
		// Read-only view of the same flag that testing exposes.
		get {
			return m_testing ;
		}
	}
	//-----------------------------------------
	[ContextMenu("Total Test")]
    public void TotalTest()
    {
        // Shows "testing" and returns instead of starting a second, overlapping run.
        if (m_testing)
        {
            UIMgr.instance.ShowMessage("testing");
            return;
        }
        StartCoroutine(__TotalTest());
    }

	//-----------------------------------------
	public void TestMainline ()
	{
		instance.testing = true ;
		MainlineController ctrl = GlobalManager.main_actor.GetMainlineController() ;
		StartCoroutine(ctrl.Test()) ;
		instance.testing = false ;
	}
	//-----------------------------------------
	IEnumerator __TotalTest()
    {
        m_testing = true;
        m_testError = "ok";
        Debug.Log("begin total test");
        UIMgr.instance.ShowMessage("begin total test");
        // Installed before any test so that errors from every stage reach HandleLog.
        Application.RegisterLogCallback(HandleLog);

        JsonTree.Test();
        XUtil.Test();
        // Each yield waits for that coroutine to finish, so the pool and builder tests run
        // strictly after the resource test.
        yield return StartCoroutine(ResourceManager.instance.Test());
        yield return StartCoroutine(ResourceObjectPool.instance.Test());
        yield return StartCoroutine(EmptyObjectPool.instance.Test());
        yield return StartCoroutine(ObjectBuilder.instance.Test());

        LocalizationMgr.instance.Test();

        Debug.Log("begin actor controller test");

        XSmartBehaviour[] ctrls = GlobalManager.main_actor.GetComponents<XSmartBehaviour>();
        foreach (XSmartBehaviour ctrl in ctrls)
        {
            UIMgr.instance.ShowMessage("begin test " + ctrl.GetType().Name);
            yield return StartCoroutine(ctrl.Test());
            // Resets the global time scale to 1 after each controller's test, so the next one
            // starts at normal speed.
            Time.timeScale = 1f;
        }
        yield return StartCoroutine(GlobalManager.instance.GotoStateAsync("City", null));

        m_testing = false;
        Application.RegisterLogCallback(null);
        Debug.Log("total test finish, result: " + m_testError);
        UIMgr.instance.ShowMessageBox("total test finish, result: " + m_testError);
    }

    void HandleLog(string logString, string stackTrace, LogType type)
    {
        // Assert and Error messages always overwrite the result. Exceptions are recorded the same
        // way, so their text replaces any earlier message.
        if (type == LogType.Exception || type == LogType.Assert || type == LogType.Error)
        {
            m_testError = logString;
        }
    }

    [ContextMenu("google test")]
    void GooglePlayTest()
    {
        // Sends an HTTP GET to the pay callback URL from the server config, with a fixed sample
        // purchase in the query. Only the error argument of the response is logged.
        string url = ResourceManager.serverConfig.GetString("pay_cb_url") + "/google-play?orderId=GPA.0000-0000-0000-00000&callbackInfo=CALLBACK_INFO_PLACEHOLDER&originalJson={\"orderId\":\"GPA.0000-0000-0000-00000\",\"packageName\":\"com.example.game\",\"productId\":\"103\",\"purchaseTime\":1434004590223,\"purchaseState\":0,\"developerPayload\":\"c-45498993-1\",\"purchaseToken\":\"PURCHASE_TOKEN_PLACEHOLDER\"}&sign=SIGNATURE_PLACEHOLDER";
        GlobalManager.instance.http.Get(url, (url2, error, text) =>
        {
            Debug.Log(error);
        });
    }
}
