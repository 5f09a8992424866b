/*
 * Drives one dungeon entry in a UI list: icon, lock icon, name label, star progress bar and
 * perfect marker. Each is found as a named child and cached on first access. SetDungeon looks the
 * config up by ID or takes it directly, resets the entry with Clear, unlocks it, then fills the
 * icon sprite and the localized name; exceptions are logged rather than thrown. SetProcess shows
 * the progress bar with the star fraction and shows the perfect marker when all stars are earned.
 */
using UnityEngine;
using System;

public class XDungeon : XUIBehaviour
{
	GameObject  m_icon;
	public GameObject   icon
	{
		get
		{
			if(m_icon!=null)
			{
				return m_icon;
			}

			m_icon    = GameObjectEx.FindSubObjectRecursive(gameObject,"Icon");
			return m_icon;
		}
	}

	GameObject  m_lockIcon;
	public GameObject lockIcon
	{
		get
		{
			if(m_lockIcon!=null)
			{
				return m_lockIcon;
			}
			
			m_lockIcon = GameObjectEx.FindSubObjectRecursive(gameObject,"Lock");
			return m_lockIcon;
		}
	}

	GameObject m_nameLbl;
	public GameObject nameLbl
	{
		get
		{
			if(m_nameLbl!=null)
			{
				return m_nameLbl;
			}
			
			m_nameLbl = GameObjectEx.FindSubObjectRecursive(gameObject,"Name");
			return m_nameLbl;
		}
	}

	GameObject  m_processBar;
	public GameObject   processBar
	{
		get
		{
			if(m_processBar!=null)
			{
				return m_processBar;
			}
			
			m_processBar    = GameObjectEx.FindSubObjectRecursive(gameObject,"Process");
			return m_processBar;
		}
	}
	
	GameObject m_xPerfect;
	public GameObject xPerfect
	{
		get
		{
			if(m_xPerfect!=null)
			{
				return m_xPerfect;
			}
			
			// Unlike the other parts, Perfect is found with the non-recursive FindSubObject.
			m_xPerfect = GameObjectEx.FindSubObject(gameObject,"Perfect");
			return m_xPerfect;
		}
	}

	public void SetEnable(bool b)
	{
		gameObject.GetComponentInChildren<UIButton>().isEnabled = b;
	}

	public void SetGray(bool b)
	{ 
		icon.GetComponent<XTextureWithMask>().SetGray(b);
	}
	
	public void SetLock(bool b)
	{ 
		// The icon and the lock icon are shown exclusively of each other.
		icon.SetActive(!b);
		lockIcon.SetActive(b);
	}
	
	public void Clear()
	{
		SetGray(false);
		processBar.SetActive(false);
		xPerfect.SetActive(false);
		SetEnable(true);
	}

	public void SetDungeon(string dungeonID)
	{
		try{
			JsonTree dungeon    = ConfigManager.GetConfig("dungeons",dungeonID);
			SetDungeon(dungeon);
		}catch(Exception e){
			GlobalManager.LogException(e);
		}
	}

	public void SetDungeon(JsonTree dungeon)
	{
		try{
			// Resetting first means a reused entry does not keep the gray state, progress bar,
			// perfect marker or disabled button of a previous dungeon.
			Clear();
			SetLock (false);

			icon.GetComponent<XTextureWithMask>().SetTextureBySpriteName(dungeon.GetString("icon"));
			NGUIEx.SetTextKey(nameLbl.GetComponent<UILabel>(),dungeon.GetString("name")); 
		}catch(Exception e){
			GlobalManager.LogException(e);
		}
	}

	public void SetListener(JsonTree userdata,UIEventCallback cb)
	{
		// The closure captures userdata, so the callback receives the same JsonTree that was
		// passed in here.
		NGUIEx.SetListener(gameObject.GetComponentInChildren<UIButton>(),()=>{
			cb(userdata);
		});
	}

	public void SetProcess(int curStar, int countStar)
	{

		processBar.SetActive(true);
		// The float casts avoid integer division. For example, 2 of 3 stars gives 0.667 instead of
		// 0, and the text reads 2/3.
		processBar.GetComponent<XSmoothSlideBar>().SetTargetValue((float)curStar/(float)countStar);
		processBar.GetComponent<XSmoothSlideBar>().SetText(curStar+"/"+countStar);
		
		// The perfect marker is only turned on here. Clear is what hides it again.
		if(curStar == countStar)
		{
			xPerfect.SetActive(true);
		}
	}

}
