/*
 * Keeps the sound setting in PlayerPrefs and applies it as master volume, 0.5 when on and 0 when
 * off.
 */
using UnityEngine;


public class SettingMgr {

	public SettingMgr ()
	{
	}

	static SettingMgr s_inst = new SettingMgr();
	public static SettingMgr instance
	{
		get
		{
			return s_inst;
		}
	}

	public void Start()
	{
		AudioListener.volume = sound_on ? 0.5f : 0.0f;
	}

	public static bool sound_on
	{
		get
		{
			// Stored as "sound_off", so a missing key, which reads as 0, means sound is on.
			return PlayerPrefs.GetInt("sound_off") == 0;
		}
		set
		{
			PlayerPrefs.SetInt("sound_off", value ? 0 : 1);
			AudioListener.volume = value ? 0.5f : 0.0f;
		}
	}

	public static void SwitchSounds()
	{
		if(sound_on)
		{
			sound_on = false;
		}
		else
		{
			sound_on = true;
		}
	}

	
}
