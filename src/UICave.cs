/*
 * Full-screen cave list paged by a centering scroll view. OnShow loads the caves from the main
 * actor's cave controller and fills one XCave per cave, and the prev and next buttons step between
 * pages. The page listener hides the prev button on the first page and the next button on the
 * last, so a single page hides both. Activated caves open their level info when clicked and show a
 * countdown while on cooldown.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class UICave : XUI
{
	private System.Collections.Generic.List<JsonTree> m_caveList;
	private CaveController m_caveCtrl;
	private PropertyCDController m_propertyCdCtrl;

	private UICenterXListOnScrollView m_centerXlist;
	private GameObject preBtn;
	private GameObject nextBtn;

	private UICave()
	{
		isNeedGoBack = true;
		uiType = UI_TYPE.FULL_SCREEN;
		modal = MODAL_TYPE.MODAL_WITH_BLUR;
	}

	protected override void OnStart()
	{
		base.OnStart();   
		preBtn = xSubObject ("PreBtn");
		nextBtn = xSubObject ("NextBtn");
        
		// Both buttons do nothing until OnShow has found the scroll view.
		preBtn.GetComponent<UIButton>().SetListener(()=>{
			if(m_centerXlist != null)
				m_centerXlist.CenterPre();
		});
		nextBtn.GetComponent<UIButton>().SetListener(()=>{
			if(m_centerXlist != null)
				m_centerXlist.CenterNext();
		});
	}

	protected override void OnShow(XEvent e)
	{
		base.OnShow (e);
        UIMgr.instance.ShowUI("SystemBar");
		m_centerXlist =  this.xWidget<UICenterXListOnScrollView>("SubPanel");
		try{
			m_caveCtrl = GlobalManager.main_actor.GetCaveController();
            m_propertyCdCtrl = GlobalManager.main_actor.GetPropertyCDController();

            m_caveList = m_caveCtrl.GetCaveList();

            UpdateUI();

			m_centerXlist.SetListener((child,pageCount,pageIndex)=>{
				if(pageIndex == pageCount - 1)
				{
					nextBtn.SetActive(false);
				}else{
					nextBtn.SetActive(true);
				}

				if(pageIndex == 0)
				{
					preBtn.SetActive(false);
				}else{
					preBtn.SetActive(true);
				}

				});
			m_centerXlist.Recenter(-1);
		}catch(Exception ex)
		{
            GlobalManager.LogException(ex);
		}
	}

    /// <summary>
    /// Caves that are not activated get their display but no click listener or countdown. When a
    /// countdown ends, the whole list is rebuilt, but only while this screen is still active in the
    /// hierarchy.
    /// </summary>
    void UpdateUI () 
    {
        XList caveList = this.xWidget<XList>("CaveList");
        caveList.Resize(m_caveList.Count);

        for(int i = 0; i < m_caveList.Count; i++)
        {
            JsonTree cave = m_caveList[i];
            XCave xCaveItem = caveList[i].GetComponentInChildren<XCave>();
            xCaveItem.SetCave(cave);
              
            if(m_caveCtrl.IsCaveActivated(cave))
            {            
                xCaveItem.SetListener(null, o=>{
                        ShowCaveInfo(cave);
                    });

                // A CD of 0 or less means no cooldown, so no countdown starts.
                int CD = m_caveCtrl.GetCaveCD(cave);
                if(CD > 0)
                {
                    xCaveItem.StartCD(CD, XCountdown.MODE.M_S, () => {
                        if(gameObject.activeInHierarchy)
                            UpdateUI();
                    });
                }
            }
        }
    }

    private void ShowCaveInfo( JsonTree cave ) {
        UIMgr.instance.ShowUI("CaveLevelInfoUI", JsonTree.Create(new object[]
            { "cave", cave 
            } ));
    }
}
