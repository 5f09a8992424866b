/*
 * Shows an experience-style bar whose total value spans several levels, each with its own capacity
 * taken from a level-to-capacity dictionary. SetTargetValue, AddValue and ReduceValue change the
 * total and start sliding. Update either jumps straight to the total or eases the displayed total
 * toward it. GetSlideBarValue walks the levels to find the current level and the remainder,
 * reports level changes, updates the cur/max label and returns the fill within that level.
 */
using UnityEngine;
using System.Collections.Generic;

public class XGrowSlideBar : XUIBehaviour
{

	Dictionary<int,int> m_growList;
	int m_targetValue = 0;
	int m_initLevel = 0;
	int m_maxLevel= int.MaxValue;

	float m_curValue = 0;
	int m_curLevel = 0;

	UISlider m_sliderBar = null;
	bool m_anim = false;
	
	UIEventCallback m_levelChangeCb;
	GameObject m_label;
	
	enum STATE
	{
		START_SLIDE,
		STOP_SLIDE,
	}
	
	STATE m_state = STATE.STOP_SLIDE;
	public float speed = 30f;
	
	GameObject labelObj
	{
		get
		{
			if(m_label!=null)
			{
				return m_label;
			}
			
			m_label    = GameObjectEx.FindSubObjectRecursive(gameObject,"Label");
			return m_label;
		}
	}

	void Start()
	{
		base.Start();

		m_sliderBar = gameObject.GetComponentInChildren<UISlider>();
	}
	
	void Update()
	{
		if(m_state == STATE.STOP_SLIDE)
		{
			return;
		}

		if(!m_anim)
		{
			// Without animation, the bar jumps to the target in a single frame and stops.
			m_curValue = m_targetValue;
			m_sliderBar.value = GetSlideBarValue(m_curValue,m_initLevel,m_maxLevel);
			m_state = STATE.STOP_SLIDE;
			return;
		}

		float curValue = m_curValue;
		float durationInDistance = Mathf.Abs(curValue - m_targetValue);
		
		if(durationInDistance <= 0.0001f)
		{
			m_state = STATE.STOP_SLIDE;
			return;
		}

		// This t is not scaled by distance, so the motion eases out. Speed 30 at 60 fps gives t =
		// 0.5, halving the gap each frame until it is under 0.0001.
		float percentInDistance = speed * Time.deltaTime;

		m_curValue = Mathf.Lerp(curValue, m_targetValue, percentInDistance);

		float value = GetSlideBarValue(m_curValue,m_initLevel,m_maxLevel);
		m_sliderBar.value = value;
	}

	void SetBarInfo(int val ,int maxValue)
	{
		labelObj.GetComponent<UILabel>().text = val.ToString() + "/" + maxValue.ToString();
	}
	
	float GetSlideBarValue(float val, int level, int maxLevel)
	{
		// Worked example: with capacities {1:100, 2:200}, starting level 1 and total 250, level 1
		// takes 100 and leaves 150 at level 2. Since 150 < 200 the loop stops, the label shows
		// 150/200 and 0.75 is returned.
		for(int l=level;l<=maxLevel;l++)
		{	
			int curMaxValue = m_growList[l];
			// Once the walk reaches maxLevel, the remainder is capped at that level's capacity and
			// sliding stops.
			if(val>=curMaxValue && level==maxLevel){
				val = curMaxValue;
				m_state = STATE.STOP_SLIDE;
				break;
			}
			
			if(val < curMaxValue)
			{
				break;
			}
			
			val       -= curMaxValue;
			++level;
		}

		// Fires whenever the computed level differs from the last call, including the first call,
		// because m_curLevel starts at 0.
		if(m_curLevel!=level && m_levelChangeCb!=null)
		{
			m_levelChangeCb(JsonTree.Create(new object[]{"level",level}));
		}

		m_curLevel = level;

		if(labelObj!=null && labelObj.activeSelf)
		{
			SetBarInfo((int)val,m_growList[level]);
		}

	    // growList must hold every level from the starting one to the one reached; the Dictionary
	    // indexer throws KeyNotFoundException for a missing level.
	    return val / m_growList[level];	
	}
	
	public void SetTargetValue(int val, int level, int maxLevel,Dictionary<int,int> growList)
	{
		SetTargetValue(val,level, false, maxLevel, growList);
	}

	public void SetTargetValue(int value,int level, bool anim,int maxLevel, Dictionary<int,int> growList)
	{
		m_growList = growList;
		m_targetValue = value;
		m_initLevel = level;
		m_maxLevel = maxLevel;
		m_anim     = anim;		

		m_state = STATE.START_SLIDE;
	}

	public void SetLevelChangeCallback(UIEventCallback cb)
	{
		m_levelChangeCb = cb;
	}

	public void AddValue(int value,bool anim)
	{
		m_anim = anim;
		m_targetValue += value;
		m_state = STATE.START_SLIDE;
	}

	public void ReduceValue(int value,bool anim)
	{
		m_anim = anim;
		m_targetValue -= value;
		// The total is clamped at zero here. The upper limit is enforced only by the maxLevel cap
		// in GetSlideBarValue.
		if(m_targetValue<0)
		{
			m_targetValue=0;
		}
		m_state = STATE.START_SLIDE;
	}

	public void SetTextKey(string text)
	{
		GameObject obj = GameObjectEx.FindSubObjectRecursive(gameObject,"Label");
		// Activating the label also makes GetSlideBarValue overwrite it with cur/max on the next
		// bar update.
		obj.SetActive(true);
		NGUIEx.SetTextKey(obj.GetComponent<UILabel>(),text); 
	}
	
	public void SetText(string text)
	{
		GameObject obj = GameObjectEx.FindSubObjectRecursive(gameObject,"Label");
		obj.SetActive(true);
		obj.GetComponent<UILabel>().text =text; 
	}
	
	public void SetBarColor(string colorName)
	{
		NGUIEx.SetSpriteName(GameObjectEx.FindSubObject(gameObject,"Foreground").GetComponent<UISprite>(),"Bar_"+colorName);
	}
	
	public int curLevel
	{
		get
		{
			return m_curLevel;
		}
	}
}
