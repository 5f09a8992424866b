/*
 * Wraps a WWW request as a yield instruction that gives up after fifteen seconds of Time.time.
 * Once the deadline has passed, a call to IsDone disposes the request and sets a timeout flag that
 * stays set. From then on, error returns a fixed timeout key and text is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class WWWEx : CoroutineYieldInstruction
{
    static private float s_lifeTime = 15f;

	private WWW m_www;
	private float m_maxLifeTime;
	private bool m_timeOut;

	public WWWEx(string url)
    {
        m_www = new WWW(url);
		// The deadline is fixed here, so time that passes before the first IsDone call also counts
		// toward the limit.
		m_maxLifeTime = s_lifeTime + Time.time;
		m_timeOut = false;
	}

    public WWWEx(string url, byte[] postData, Dictionary<string, string> headers)
    {
        m_www = new WWW(url, postData, headers);
		m_maxLifeTime = s_lifeTime + Time.time;
		m_timeOut = false;
	}

	public WWW www
    {
        get
        {
            return m_www;
        }        
    }

	public string error
    {
        get
        {
			if (m_timeOut)
				return "s_error_www_timeout";

			return m_www.error;
        }    
    }

    public string text
    {
        get
        {
            return string.IsNullOrEmpty(error) ? m_www.text : string.Empty;
        }        
    }

	/// <summary>
	/// This property never checks the deadline, so it reports a timeout only after IsDone has set
	/// the flag.
	/// </summary>
	public bool isDone { get
		{
			if (m_timeOut)
            {
				return true;
            }

			return m_www.isDone;
		}
	}

	public override bool IsDone()
	{
		if (m_timeOut || m_www.isDone)
        {
			return true;
        }

		if (Time.time > m_maxLifeTime)
		{
			m_www.Dispose();
			m_timeOut = true;
			return true;
		}

		return false;
	}
}
