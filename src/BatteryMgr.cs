/*
 * Sets the application frame rate from misc config in LateInit, halves it while the city state is
 * entered and restores the full rate on leaving. _inst is set in Awake.
 */
using UnityEngine;


public class BatteryMgr : XSmartBehaviour
{
	private static BatteryMgr _inst;
	private int m_maxFps = 30;
	
	void Awake()
	{
		_inst = this;
	}
	
	public void LateInit() 
	{
		DebugInfo.isShowFps = ConfigManager.misc.GetBool( "show_fps", false);
		m_maxFps = ConfigManager.misc.GetInt( "max_frame_rate", 30);
		
		Application.targetFrameRate = m_maxFps;
		
		GlobalManager.instance.eventService.SetEventListener( "enter_City_state", this, delegate(XEvent e) {
			OnEnterCity( true);
		});
		
		GlobalManager.instance.eventService.SetEventListener( "leave_City_state", this, delegate(XEvent e) {
			OnEnterCity( false);
		});
		
	}
	
	public static BatteryMgr instance { get { return _inst; } }
	
	private void OnEnterCity( bool enter)
	{
		if ( enter) {
			StartLowPerfMode();
		} else {
			StartHighPerfMode();
		}
	}
	
	public void StartHighPerfMode()
	{
		Application.targetFrameRate = m_maxFps;
	}
	
	public void StartLowPerfMode()
	{
		// Integer halving: 30 gives 15, and 45 gives 22.
		Application.targetFrameRate = m_maxFps / 2;
	}
	
}
