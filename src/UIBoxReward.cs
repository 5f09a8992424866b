/*
 * Shows a box or lottery reward screen. OnShow reads the item list, resource reward, userdata,
 * type and close callback from the event parameters and fills every item slot at once. It then
 * hides the slots and reveals them one by one on a TimeSequence. Heroes, hero stones and finding
 * items add a step that pauses the sequence and opens another screen, and NotifyResumeAnimation
 * resumes it. The top bar and the two function buttons depend on the type, "explore" or "lottery",
 * and the buttons stay hidden until the last timed step; OnClose calls the stored callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIBoxReward : XUI
{
    /// <summary>
    /// Found lazily through itemScrollPanel; the scroll view under it is reset before each reveal
    /// run.
    /// </summary>
    GameObject m_itemScrollPanel;
    /// <summary>
    /// World position every item starts from before it tweens back to its slot; it is read again on
    /// each OnShow.
    /// </summary>
    Vector3 m_itemDisplayPos;

    /// <summary>
    /// Drives the reveal. StartItemAnimation clears and refills it, hero and finding steps pause
    /// it, and NotifyResumeAnimation resumes it.
    /// </summary>
    TimeSequence m_timeSeq;

    JsonTree m_resourceReward;
    /// <summary>
    /// One entry per shown slot, in display order; StartItemAnimation reads it by the same index as
    /// the ItemList widgets.
    /// </summary>
    List<JsonTree> m_itemIDList;
    JsonTree m_userdata;
    string m_type;
    /// <summary>
    /// Called from OnClose, only when not null.
    /// </summary>
    EventDelegate.Callback m_cb;

    UIBoxReward():base()
    {
        m_clickThrough = true;
        modal = MODAL_TYPE.MODAL_WITH_DARK;
    }

    /// <summary>
    /// Looks the panel up once and caches it, so later reads reuse the same object.
    /// </summary>
    GameObject itemScrollPanel
    {
        get{
            if(m_itemScrollPanel == null)
            {
                m_itemScrollPanel = gameObject.FindSubObjectRecursive("ItemScrollPanel");
            }
            return m_itemScrollPanel;
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    /// <summary>
    /// Hides both top-bar areas so UpdateTopBar shows only the one that matches m_type; for any
    /// other type both stay hidden.
    /// </summary>
    void ClearUI()
    {
        gameObject.FindSubObjectRecursive("GiftItems").SetActive(false);
        gameObject.FindSubObjectRecursive("ResourceReward").SetActive(false);
    }

    protected override void OnShow(XEvent ev)
    {
        try{
            base.OnShow(ev);
            m_itemIDList = ev.ps.GetObject("itemIDList") as List<JsonTree>;
            m_resourceReward = ev.ps.GetSubJsonTree("resourceReward"); 
            m_userdata = ev.ps.GetSubJsonTree("userdata");
            m_type = ev.ps.GetString("type");
            m_cb = ev.ps.GetObject("cb") as EventDelegate.Callback;

            // Must be read before StartAnimation, since ShowItem moves each viewbox to this
            // position.
            m_itemDisplayPos = gameObject.FindSubObjectRecursive("ItemDisplayPos").transform.position;

            ClearUI();
           
            StartAnimation();
        }catch(Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    /// <summary>
    /// Fills the top bar and all slots first and configures the buttons. It then hides the button
    /// node, so the node appears only when StartItemAnimation runs finishCB after the last step.
    /// </summary>
    void StartAnimation()
    {
        UpdateTopBar();
        XList xl = xWidget<XList>("ItemList");
        xl.Resize(m_itemIDList.Count);
        for (int i = 0; i < m_itemIDList.Count; ++i)
        {
            SetItem(m_itemIDList[i], xl[i]);
        }
        
        GameObject functionNode = gameObject.FindSubObjectRecursive("FuncBtn");
        UpdateFuncBtns();
        // UpdateFuncBtns activates FuncBtn, so it is hidden again here after its listeners are
        // set.
        functionNode.SetActive(false);

        StartItemAnimation(xl, (userdata,no)=>{
            functionNode.SetActive(true);
        }
        );
    }

    /// <summary>
    /// Builds the timeline. Each slot is revealed at time t, a hero, hero stone or finding item
    /// adds a pausing step 0.1 later, and t grows by 0.3 per item. Example with a plain item then a
    /// hero: reveal 0 at 0 and t becomes 0.3; reveal 1 at 0.3, the hero step at 0.4, and t becomes
    /// 0.7; finishCB is scheduled at 0.7.
    /// </summary>
    void StartItemAnimation(XList xl, TimeSequenceCallBack finishCB)
    {
        // SetItem left every slot and Info label active; they are hidden here and shown again by
        // ShowItem.
        foreach (UIWidget xItemPanel in xl)
        {
            xItemPanel.gameObject.SetActive(false);
            xItemPanel.gameObject.FindSubObject("Info").SetActive(false);
        }
        // The component is reused between shows, so Clear drops actions left over from a previous
        // run.
        m_timeSeq = gameObject.CheckAddComponent<TimeSequence>();
        m_timeSeq.Clear();
        int idx = 0;
        float t = 0f;
        itemScrollPanel.GetComponentInChildren<UIScrollView>().ResetPosition();
        foreach (UIWidget xItemPanel in xl)
        {
            // Per-iteration copy so each delayed delegate keeps its own panel; older C# compilers
            // share one foreach variable across all iterations.
            UIWidget l_xItemPanel = xItemPanel;
            m_timeSeq.AddDelayedAction (t, null, delegate(object userdata, int __no) {
                ShowItem (l_xItemPanel, 0.1f);
            });
            // idx walks m_itemIDList in step with xl, which StartAnimation resized to the same
            // count.
            JsonTree item = m_itemIDList[idx];
            string type = item.GetString("type");
            bool isHero = type == "hero";
            bool isHeroStone = type == ("hero_stone");
            if(isHero || isHeroStone)
            {
                // 如果是包裹，则是英雄注入界面，依然有动画
                string hero_id = item.GetString("id");
                t += 0.1f;
                m_timeSeq.AddDelayedAction(t, null, delegate(object userdata, int __no)
                    {
                        // Pausing holds the remaining reveals and the finish step until
                        // NotifyResumeAnimation is called.
                        m_timeSeq.Pause();
                        ShowGetHeroUI(item);
                    } 
                );
            }else{
                // 发现道具
                JsonTree itemCfg = ConfigManager.GetConfig("item", item.GetString("id"));
                // Only items whose config type is FINDING get the pausing step; other items just
                // advance t by 0.3.
                if(itemCfg.GetInt("type") == (int)ITEM_TYPE.FINDING)
                {
                    t += 0.1f;
                    m_timeSeq.AddDelayedAction(t, null, delegate(object userdata, int __no)
                        {
                            m_timeSeq.Pause();
                            ShowFindingUI(itemCfg);
                        } 
                    );
                }
            }

            // 间隔，主要与发现动画有关
            t += 0.3f;

            ++idx;
        }
        // Added after every item so it is scheduled last; StartAnimation passes the callback that
        // shows the button node.
        m_timeSeq.AddDelayedAction (t, null, finishCB);
        m_timeSeq.Begin();
    }

    /// <summary>
    /// Places the viewbox at m_itemDisplayPos, turned -180 degrees about the z axis. On the next
    /// frame it shrinks it to 0.2 and, over time seconds, tweens position back to its slot, scale
    /// to 1 and rotation to 0. The Info label is shown when the position tween ends.
    /// </summary>
    void ShowItem(UIWidget xItemPanel, float time)
    {
        xItemPanel.gameObject.SetActive(true);
        GameObject xItem = xItemPanel.gameObject.FindSubObject("viewbox");
        Vector3 oldPos = xItem.transform.position;
        xItem.transform.position = m_itemDisplayPos;
        xItem.transform.localRotation = Quaternion.AngleAxis(-180, Vector3.forward);
        NextFrame (delegate(XEvent o) {
            xItem.transform.localScale = 0.2f * Vector3.one;
            // oldPos is a world position, so the tween is started in world space.
            TweenPosition tp = TweenPosition.Begin (xItem.gameObject, time, oldPos, true); 
            tp.SetOnFinished(()=>{
                xItemPanel.gameObject.FindSubObject("Info").SetActive(true);
            });
            TweenScale.Begin (xItem.gameObject, time, Vector3.one); 
            TweenRotation.Begin (xItem.gameObject, time, Quaternion.AngleAxis(0, Vector3.forward));
        });
    }

    void ShowFindingUI(JsonTree item)
    {
        UIMgr.instance.ShowUI("FindingUI", item);
    }

    void ShowGetHeroUI(JsonTree item)
    {
        UIGetHero.Show(item);
    }

    /// <summary>
    /// Resumes the sequence paused by a hero or finding step.
    /// </summary>
    void NotifyResumeAnimation()
    {
        m_timeSeq.Resume();
    }

    /// <summary>
    /// Fills one slot. A hero uses its object config; a hero stone shows the first two
    /// decompose_item entries as item id and count; any other item uses its item config and count.
    /// Heroes and hero stones are always highlighted. Other items are highlighted only when quality
    /// is above 3 or type is HERO_MEMORY or FINDING; quality 4 highlights, quality 3 does not.
    /// </summary>
    void SetItem(JsonTree item, UIWidget xItemPanel)
    {
        bool isHero = item.GetString("type") == ("hero");
        bool isHeroStone = item.GetString("type") == ("hero_stone");

        xItemPanel.gameObject.SetActive(true);
        xItemPanel.gameObject.FindSubObject("Info").SetActive(true);
        JsonTree cfg;
        XViewBox vb = xItemPanel.GetComponentInChildren<XViewBox>();
        vb.showCount = true;
        if (isHero)
        {
            // 抽卡
            string hero_id = item.GetString("id");
            cfg = ConfigManager.GetConfig("object",hero_id);
            vb.SetHero(cfg);
        }else if(isHeroStone){
            // 英雄包裹
            List<string> dec = item.GetStringList("decompose_item");
            // decompose_item is read as [item id, count], and the count string is parsed with
            // Convert.ToInt32.
            cfg = ConfigManager.GetConfig("item",dec[0]);
            vb.SetItem(dec[0], Convert.ToInt32(dec[1]));            
        }else{
            // 物品
            string item_id = item.GetString("id");
            cfg = ConfigManager.GetConfig("item",item_id);
            int count = item.GetInt("count");
            vb.SetItem(item_id,count);
        }
        xItemPanel.GetWidget<UILabel>("Info").SetTextKey(cfg.GetString("name"));

        if (isHero || isHeroStone)
        {
            xItemPanel.gameObject.FindSubObjectRecursive("Highlight").SetActive(true);
        }else {
            // 是否高亮
            ITEM_TYPE itemType = (ITEM_TYPE) cfg.GetInt("type");
            if(cfg.GetInt("quality") > 3 || itemType == ITEM_TYPE.HERO_MEMORY || itemType == ITEM_TYPE.FINDING)
            {
                xItemPanel.gameObject.FindSubObjectRecursive("Highlight").SetActive(true);
            }else{
                xItemPanel.gameObject.FindSubObjectRecursive("Highlight").SetActive(false);
            }
        }
    }

    /// <summary>
    /// For "explore" it shows the resource reward. For "lottery" it shows the userdata gifts list,
    /// one viewbox per gift with its id and count.
    /// </summary>
    void UpdateTopBar()
    {
        if(m_type == "explore")
        {
            UpdateResourceRewardInfo();
        }else if(m_type == "lottery") {
            List<JsonTree> itemList = m_userdata.GetSubJsonTreeList("gifts");
            GameObject giftItemsPanel = gameObject.FindSubObjectRecursive("GiftItems");
            giftItemsPanel.SetActive(true);
            XList xl = giftItemsPanel.GetWidget<XList>("GiftItemList");
            xl.Resize(itemList.Count);
            for (int i = 0; i < itemList.Count; ++i) {
                XViewBox vb = xl[i].GetComponentInChildren<XViewBox> ();
                vb.showCount = true;
                JsonTree item = itemList [i];
                vb.SetItem (item.GetString("id"), item.GetInt("count"));
            }          
        }
    }
    void UpdateResourceRewardInfo()
    {
        // 更新资源显示
        gameObject.FindSubObjectRecursive("ResourceReward").SetActive(true);
        // GetInt decides visibility and GetString supplies the text, so a medal of 0 hides
        // AddMedal and 25 shows "+ 25".
        SetResourceItem("AddMedal", m_resourceReward.GetInt("medal"), "+ " + m_resourceReward.GetString("medal"));
        SetResourceItem("AddActorExp", m_resourceReward.GetInt("actor_exp"), "+ " + m_resourceReward.GetString("actor_exp"));
    }

    void SetResourceItem(string objName, int value, string str)
    {
        GameObject g = gameObject.FindSubObjectRecursive(objName);
        if(value>0)
        {
            g.gameObject.SetActive(true);
            g.GetWidget<UILabel>("Value").text = str;
        }else{
            g.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sets the title, cost and listeners by m_type; other types leave the buttons untouched.
    /// </summary>
    void UpdateFuncBtns()
    {
        GameObject funcBtn = gameObject.FindSubObjectRecursive("FuncBtn");
        funcBtn.SetActive(true);
        GameObject icon = funcBtn.FindSubObject("CostResource");
        if(m_type == "explore")
        {
            xLabel("Title").SetTextKey("s_explore_big_box");
            icon.GetWidget<UISprite>("Icon").SetSpriteName("icon_energy");
            icon.GetWidget<UILabel>("Value").text = m_userdata.GetString("need_energy");
            funcBtn.GetWidget<UILabel>("TryAgain").SetTextKey("s_retry_explore");
            funcBtn.GetWidget<UIButton>("OK").SetListener(()=>{
                CloseUI();
                // Both explore buttons close this screen and the box screen; TryAgain then also
                // sends StartExplore to ExploreUI.
                UIOpenBox.CloseBox();
            });
            funcBtn.GetWidget<UIButton>("TryAgain").SetListener(()=>{
				CloseUI();
                UIOpenBox.CloseBox();
                UIMgr.instance.OnEvent("ExploreUI", "StartExplore");
            });
        }else if(m_type == "lottery"){
            string lotteryID = m_userdata.GetString("lottery_id");
            bool consecTen = m_userdata.GetBool("consec_ten");
            if(consecTen){
                funcBtn.GetWidget<UILabel>("TryAgain").SetTextKey("s_retry_buy_ten");
            }else{
                funcBtn.GetWidget<UILabel>("TryAgain").SetTextKey("s_retry_buy_once");
            }
            JsonTree cfg = ConfigManager.GetConfig("lottery", lotteryID);
            xLabel("Title").SetTextKey(cfg.GetString("name"));
            // Currency 1 shows the coin icon and any other value the diamond icon; the cost rule
            // is the same in both branches.
            if( 1 == cfg.GetInt("currency") ) {
                int cost = cfg.GetInt("need_currency");
                if(consecTen) {
                    // Ten draws cost 10 times need_currency scaled by consec_discount, rounded;
                    // 100 with a discount of 0.9 gives 900.
                    cost = Mathf.RoundToInt( 10 * cfg.GetFloat("consec_discount") * cost);
                }                     
                icon.GetWidget<UISprite>("Icon").SetSpriteName("Icon_coin");   
                icon.GetWidget<UILabel>("Value").text = cost.ToString();
            } else {
                int cost = cfg.GetInt("need_currency");
                if(consecTen) {
                    cost = Mathf.RoundToInt( 10 * cfg.GetFloat("consec_discount") * cost);
                }                   
                icon.GetWidget<UISprite>("Icon").SetSpriteName("Icon_diamond");   
                icon.GetWidget<UILabel>("Value").text = cost.ToString();
            }
            
            funcBtn.GetWidget<UIButton>("OK").SetListener(()=>{
                CloseUI();
            });
            // Retry closes this screen and starts the same lottery with the same single or
            // ten-draw choice.
            funcBtn.GetWidget<UIButton>("TryAgain").SetListener(()=>{
				CloseUI();
                LotteryController lc = GlobalManager.main_actor.GetLotteryController();
                lc.StartLottery( lotteryID, consecTen );
            });
        }
    }

    protected override void OnClose (XEvent e)
    {
        // The callback runs after base close handling, and only if one was passed.
        base.OnClose (e);
        if (m_cb != null) {
            m_cb ();    
        }
    }

    /// <summary>
    /// Expands each ID_Count into that many entries of count 1, so 2 of one id and 1 of another
    /// give three slots. It shuffles their order before showing.
    /// </summary>
    public static void OpenBoxRewardUI(string type, List<ID_Count> itemIDCountList, JsonTree resourceReward, JsonTree userdata, EventDelegate.Callback cb = null)
    {
        List<JsonTree> itemIDList = new List<JsonTree>();
        foreach (ID_Count idc in itemIDCountList) {
            for (int j = 0; j < idc.count; j++) {
                itemIDList.Add(JsonTree.Create(new object[] {
                        "id", idc.id,
                        "count", 1,
                    }
                ));
            }
        }
        XUtil.Shuffle(itemIDList);
        OpenBoxRewardUI(type, itemIDList, resourceReward, userdata, cb);
    }

    /// <summary>
    /// Packs all arguments into the parameters OnShow reads; cb is optional and may be null.
    /// </summary>
    public static void OpenBoxRewardUI(string type, List<JsonTree> itemIDList, JsonTree resourceReward, JsonTree userdata, EventDelegate.Callback cb = null)
    {
        UIMgr.instance.ShowUI("BoxRewardUI", JsonTree.Create( new object[]{
            "type", type,
            "itemIDList", itemIDList,
            "resourceReward", resourceReward,
            "userdata", userdata,
            "cb", cb
            }) );
    }
}
