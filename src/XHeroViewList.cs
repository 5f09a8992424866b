/*
 * Fills the XViewBox cells of an XList on the same object from a list of hero JsonTrees, and
 * redraws whenever hero_list is assigned. Cells past the end of the list are cleared. Filled cells
 * get the hero or an unknown placeholder, an optional click listener and, when showArenaCD is set,
 * an arena cooldown countdown. Errors are logged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class XHeroViewList : XUIBehaviour
{
	UIEventCallback m_viewboxCB;

	List<JsonTree> m_hero_list = new List<JsonTree>();

	public bool reverseShow = false;
	public bool showTips = true;
	public bool showLevel = true;
	public int hiddenHeroCount = 0;

	XHeroViewList()
	{
		showArenaCD = false;
	}

	public UIEventCallback  viewbox_cb
	{
		get
		{
			return m_viewboxCB;
		}
		set
		{
			m_viewboxCB = value;
		}
	}

	public bool showArenaCD { get; set; } //是否需要显示竞技场cd

	public List<JsonTree> hero_list
	{
		get{
			return m_hero_list;
		}
		set{
			m_hero_list = value;
			// Only assignment triggers a redraw; changing the returned list in place does not.
			UpdateUI();
		}
	}

	void UpdateUI()
	{
		try{
			XList xlist = GetComponent<XList>();
			int heros_count = m_hero_list.Count;
			for(int i=0;i<xlist.count;i++)
			{
				XViewBox viewbox;
				if(reverseShow){
					// With reverseShow set, hero 0 goes into the last cell and the rest fill
					// backwards.
					viewbox = xlist[xlist.count-i-1].GetComponent<XViewBox>();
				}else{
					viewbox = xlist[i].GetComponent<XViewBox>();
				}
				viewbox.showTip = showTips;
				if(i<heros_count){
					JsonTree hero            = m_hero_list[i];
					viewbox.showLevel = showLevel;
					// The test uses the cell count, not the hero count. For example, with 5 cells
					// and hiddenHeroCount 2, i = 3 and i = 4 give values below 1 and show the
					// unknown hero.
					if(xlist.count - hiddenHeroCount - i < 1){
						viewbox.SetUnknownHero();
					}else {
						viewbox.SetHero(hero);
					}
					if(m_viewboxCB != null){

						viewbox.SetListener(hero,m_viewboxCB);

					}

					if(showArenaCD)
					{
						int seconds = GlobalManager.main_actor.GetArenaController().GetHeroCD(hero);

						if(seconds>0)
						{
							// The cooldown is shown as minutes:seconds.
							viewbox.StartCD(seconds,XCountdown.MODE.M_S);
						}
						else
						{
							viewbox.EndCD();
						}
					}
				}else{
					viewbox.Clear();
				}
			}

		}catch(Exception e){
			GlobalManager.LogException(e);
		}
	}

}
