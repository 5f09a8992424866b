/*
 * Two labels that redraw every frame from an assigned hero JsonTree. One shows the localized name2
 * with an optional quality suffix; the other shows only the quality. Both take their UILabel in
 * OnStart, do nothing until the label and the hero both exist, and colour the text by quality.
 * Changes to the hero data therefore show up on the next frame.
 */
using System.Text;
using UnityEngine;

public class XHeroNameLabel : XUIBehaviour
{
	JsonTree m_hero;
	UILabel m_label;
	
	bool m_showQuality = true;
	
	protected override void OnStart ()
	{
		base.OnStart ();
	
		m_label = GetComponent<UILabel>();
	}

	public bool showQuality
	{
		get
		{
			return m_showQuality;
		}
		
		set
		{
			m_showQuality = value;
		}
	}
	
	public JsonTree hero
	{
		get
		{
			return m_hero;
		}
		
		set
		{
			m_hero = value;
		}
	}
	
	void Update()
	{
		// Nothing is drawn until OnStart has found the label and a hero has been assigned.
		if(m_hero == null || m_label == null)
		{
			return;
		}
		
		int quality = m_hero.GetInt("quality");
		int subQuality = m_hero.GetInt("sub_quality");
		
		if(m_showQuality)
		{
			if(subQuality > 0)
			{
				// With sub_quality 2 this gives name(Q+2), where Q is HeroController.QualityToName
				// of the quality.
				m_label.text = string.Format("{0}({1}+{2})", Localization.Get(m_hero.GetString("name2")),
			                             HeroController.QualityToName(quality), subQuality);
			}
			else
			{
				// With a sub_quality of 0 or less the plus part is left off.
				m_label.text = string.Format("{0}({1})", Localization.Get(m_hero.GetString("name2")),
			                             HeroController.QualityToName(quality));
			}
		}
		else
		{
			m_label.text = Localization.Get(m_hero.GetString("name2"));
		}
		
		m_label.color = XColorTable.QualityToColor(m_hero.GetInt("quality"));
	}
}

/// <summary>
/// A label showing only the hero's quality, with the same per-frame redraw and quality colouring as
/// the name label above.
/// </summary>
public class XHeroQualityLabel : XUIBehaviour
{
	JsonTree m_hero;
	UILabel m_label;

	protected override void OnStart ()
	{
		base.OnStart ();
	
		m_label = GetComponent<UILabel>();
	}
	
	public JsonTree hero
	{
		get
		{
			return m_hero;
		}
		
		set
		{
			m_hero = value;
		}
	}
	
	void Update()
	{
		if(m_hero == null || m_label == null)
		{
			return;
		}
		
		int quality = m_hero.GetInt("quality");
		int subQuality = m_hero.GetInt("sub_quality");
		
		if(subQuality > 0)
		{
			// Same suffix as the name label, without the name or the brackets, for example Q+2.
			m_label.text = string.Format("{0}+{1}",
			                                 HeroController.QualityToName(quality), subQuality);
		}
		else
		{
			m_label.text = string.Format("{0}",
			                                 HeroController.QualityToName(quality));
		}
		
		m_label.color = XColorTable.QualityToColor(m_hero.GetInt("quality"));
	}
}
