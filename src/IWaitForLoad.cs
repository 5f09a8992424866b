/*
 * Base load request with a state that moves from UNLOADED through LOADING to LOADED or ERROR.
 * Subclasses set m_state and m_error. Callers can yield the object itself in a coroutine to wait
 * until it leaves the UNLOADED and LOADING states.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class IWaitForLoad 
{
    public enum STATE
    {
        UNLOADED,
        LOADING,
        LOADED,
        ERROR,
        WAITING,
    }
    protected STATE m_state;
    protected string m_error = "ok";



    
    public virtual IEnumerator GetEnumerator()
    {
        // WAITING ends the wait, just as LOADED and ERROR do.
        while (m_state == STATE.UNLOADED || m_state == STATE.LOADING)
            yield return null;
        yield return this;
    }
    
    public virtual IEnumerator StartLoad()
    {
        yield return 0;
    }

    // 读取进度， 0.0f ~ 1.0f
    public virtual float progress
    {
        get {
            float f = 0f;
            switch (m_state)
            {
                case STATE.UNLOADED:
                    f = 0;
                    break;
                // LOADING keeps the value 0 here, while WAITING, LOADED and ERROR all fall through
                // to 1.
                case STATE.LOADING:
                    break;
                default:
                    f = 1;
                    break;
            }
            return f;
        }
    }
    
    // 正在loading的描述
    public virtual string loading_desc
    {
        get {
            return System.Enum.GetName(typeof(STATE), m_state);
        }
    }
    
    public STATE state
    {
        get { return m_state; }
    }
    
    // 是否加载完成 包含出错情况
    public bool isLoadOver
    {
        // WAITING counts as not over here, even though it ends the enumerator's wait.
        get { return m_state == STATE.LOADED || m_state == STATE.ERROR; }
    }
    
    public string error
    {
        get { return m_error; }
    }
}
