/*
 * Renders a row of stars from a prefab through an XList, filled up to the current level and
 * optionally showing empty slots beyond it. Setters only store values and raise m_changed, and the
 * next Update rebuilds, so several setter calls in one frame cost one rebuild. The animated
 * SetStarLevel rebuilds at once, then makes the filled stars reappear one by one through a
 * TimeSequence, each with its own tween.
 */
using System;
using UnityEngine;

public class XStarLevel : XUIBehaviour
{
	public XStar m_starPrefab;
	public int m_maxStarCount = 5;
	public int m_curStarLevel = 3;
	public float m_scale = 1.0f;
	public bool m_showSlot = true;
	public bool m_reverseOrder = false;
	
	private bool m_changed;

	private string m_animType;

	private string m_starSpriteName = string.Empty;

	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (m_changed)
		{
			UpdateUI();
		}
	}

	[ContextMenu("Execute")]
	private void ReGenerate()
	{
		UpdateUI();
	}
	
	public void UpdateUI()
	{
		m_changed = false;
		
		XList l = gameObject.CheckAddComponent<XList>();
		l.m_element = m_starPrefab.gameObject;
		// Caps the level at the number of stars, so level 7 with 5 stars shows 5.
		m_curStarLevel = Mathf.Min(m_maxStarCount, m_curStarLevel);

		l.Resize (m_maxStarCount);

		for (int i = 0; i < l.count; ++i)
		{
			// With reverse order, i still counts filled positions but picks entries from the end
			// of the list, so filling starts at the last star.
			int index = m_reverseOrder ? (l.count - 1 - i) : i;
			XStar star =  l[index].GetComponent<XStar>();

			if (star == null)
				continue;

			if (!string.IsNullOrEmpty(m_starSpriteName))
			{
				star.SetStarSpriteName(m_starSpriteName);
			}

			star.gameObject.SetScale(m_scale);

			// This tests i rather than index, so the first m_curStarLevel stars in display order
			// are the filled ones.
			if (i < m_curStarLevel)
			{
				star.ShowStar(true);
				star.ShowStarSlot(false);
			}
			else
			{
				star.ShowStar(false);
				star.ShowStarSlot(m_showSlot);
			}
		}
		
		l.Layout ();
	}

	public void SetMaxStarLevel(int n)
	{
		m_maxStarCount = n;
		m_changed = true;
	}
	
	public void SetStarLevel(int n)
	{
		m_curStarLevel = n;
		
		// This form clamps the level to the star count, whereas the animated form raises the count
		// to fit the level. With 5 stars and n 7, this form gives level 5, while the animated form
		// gives 7 stars.
		if (m_maxStarCount < m_curStarLevel)
		{
			m_curStarLevel = m_maxStarCount;
		}
		
		m_changed = true;
	}
	
	public void SetStarLevel(int n, string anim_type)
	{
		m_curStarLevel = n;
		if (m_maxStarCount < m_curStarLevel)
		{
			m_maxStarCount = m_curStarLevel;
		}
		
		m_changed = true;

		if(anim_type != System.String.Empty)
		{
			__StartAnimation(anim_type);
		}
	}

	public void SetStarSpriteName(string spriteName)
	{
		// Takes effect only at the next rebuild, because m_changed is not raised here.
		m_starSpriteName = spriteName;
	}

	public bool showSlot
	{
		get{return m_showSlot;}
		set{m_showSlot=value;m_changed=true;}
	}
	
	private void __StartAnimation(string type)
	{
		UpdateUI();
		    
		this.m_animType = type;
		
		TimeSequence seq = gameObject.CheckAddComponent<TimeSequence>();
		seq.Clear();
		
		float delta_time = 0.4f;
		
		XList l = gameObject.GetComponent<XList>();
		
		for (int i = 0; i < m_curStarLevel; ++i)
		{
			XStar star = l[i].GetComponent<XStar>();
			star.gameObject.SetActive(false);
			
			// Delays grow by 0.4 s per star, so at level 3 the stars reappear at 0, 0.4 and 0.8 s.
			seq.AddDelayedAction(delta_time * i, star, __callback);
		}
		
		seq.Begin();
	}
		
	private void __callback(object userdata, int k)
	{
		XStar star = userdata as XStar;
		star.gameObject.SetActive(true);
		
		UITweenSequence seq = star.gameObject.CheckAddComponent<UITweenSequence>();
		seq.Clear();

		// Type "1" snaps the star to four times its scale, then shrinks it back over 0.2 s; other
		// types only reactivate it.
		switch (m_animType)
		{
			case "1":
				Vector3 original_scale = star.transform.localScale;
				Vector3 end_scale = original_scale * 4.0f;

				seq.AddTweener(JsonTree.Create ("type"	 , "scale",
				                                "duration" , 0.0f,
				                                "scale", end_scale));

				seq.AddTweener (JsonTree.Create 
				                    ("type"	 , "scale",
				                     "duration" , 0.2f,
				                     "scale", original_scale));
				break;
		}
		
		seq.Begin();
	}
}
