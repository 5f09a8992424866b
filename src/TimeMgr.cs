/*
 * Singleton that tracks how far the server clock is from the local one. SyncServerTime stores that
 * difference in milliseconds and in whole hours; serverTime adds it to DateTime.Now, and the two
 * converters subtract it back. GetServerLocalTime uses UTC offsets in minutes instead: the
 * server's offset, set from outside, minus the client's offset from the current time zone.
 */
using UnityEngine;
using System;

public class TimeMgr : XSmartBehaviour
{
    static protected TimeMgr s_instance;
    int m_utcOffsetServer = 0;
    /// <summary>
    /// Server time minus local time in ms, held as a float; positive when the server is ahead.
    /// </summary>
    float m_timeDelta ;

    int m_hoursDelta ;//ÂΩìÂâçÊó∂Èó¥ËäÇÁÇπÂ∑ÆÂì™Âá†‰∏™Êó∂Ëæπ
    static public TimeMgr instance
    {
        get
        {
            return s_instance;
        }
    }

    void Awake()
    {
        s_instance = this;
    }
	public int hoursOffset {
		get {
                        return  m_hoursDelta ;
		}
	}
    public DateTime serverTime
    {
        get
        {
            return DateTime.Now.AddMilliseconds(m_timeDelta);
        }
    }

    public int utcOffsetServer
    {
        get
        {
            return m_utcOffsetServer;
        }
        set
        {
            m_utcOffsetServer = value;
        }
    }

    public DateTime ServerTimeToLocalTime(DateTime svrTime)
    {
        return svrTime.AddMilliseconds(-m_timeDelta);
    }
    public DateTime ServerHoursToLocalHours(DateTime svrTime)
    {
        // Uses only the whole-hour part of the delta, so the minutes that ServerTimeToLocalTime
        // would subtract are dropped here.
        return svrTime.AddHours(-m_hoursDelta);
    }
    public void SyncServerTime(DateTime serverTime)
    {
        m_timeDelta = (float)(serverTime - DateTime.Now).TotalMilliseconds ;
        // Truncates toward zero: a delta of 5,400,000 ms (1.5 h) gives 1, and -5,400,000 gives -1.
        m_hoursDelta = (int)(m_timeDelta / 3600000) ;
    }

    /// <summary>
    /// Gets the server localtime.
    /// </summary>
    /// <returns>The server localtime.</returns>
    public DateTime GetServerLocalTime()
    {
        // With a server offset of +480 and a client offset of +60, this gives 420, so the result
        // is local now plus 7 hours.
        int minutes_diff =  utcOffsetServer - GetClientUtcOffset();
		DateTime serverLocalTime = DateTime.Now.AddMinutes(minutes_diff) ;
        return serverLocalTime;
    }
	
	/// <summary>
    /// Ëé∑ÂèñÂÆ¢Êà∑Á´Ø(Êú¨Âú∞)ÁöÑÊó∂Âå∫.
    /// ÂÖºÂÆπ:ÂÆÉÊòØÁ©∫Èó¥‰∏ä‰∏çÊòØÂÆåÂÖ®ÁªüËÆ°ÁöÑ,Âú®Ê∑±Âú≥‰∏éÈó®ÁΩóÊúâ2ÂàÜÈíüÁöÑÊó∂Â∑Æ(Èó®ÁΩó‰∏∫24:02,Ê∑±Âú≥‰∏∫24:00).
    /// </summary>
    /// <returns>The client utc offset.</returns>
    public int GetClientUtcOffset()
    {
        int client_zone = (int)(TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now)).TotalMinutes;
        return client_zone;
    }
}
