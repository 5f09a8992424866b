/*
 * Shows the post-combat victory screen as a timed reveal. Callers use one of the static
 * ShowCombatLevelSuccessUI overloads, which pack the level type, reward tree and team heroes into
 * the parameters that OnShow reads back. OnShow caches them and calls StartAnimation.
 * StartAnimation hides every content section, shows the success banner at once and runs UpdateUI
 * 0.3 s later. UpdateUI queues delayed actions on a shared TimeSequence that reveal the star
 * level, then experience and money, then each hero, then each dropped item, then the Back and
 * Retry buttons. The child objects are found by name and cached by the lazy properties near the
 * end.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class UILevelCombatSuccess : XUI {

    /// <summary>
    /// Reward tree from the show parameters; read for star_level, actor_exp, money, drop_items and
    /// level_up_heros.
    /// </summary>
    JsonTree m_rewards;
    /// <summary>
    /// Hero trees in display order; UpdateUI makes one hero widget per entry.
    /// </summary>
    List<JsonTree> m_team;
    PropController m_psCtrl;
    HeroController m_heroCtrl;
    FriendController m_friendCtrl;
    SoulEquipController m_soulEquipCtrl;

    GameObject m_result;
    GameObject m_content;
    /// <summary>
    /// Level type string; only "mainline" shows the Retry button, while OnRetry also handles
    /// "cave".
    /// </summary>
    string m_type;

    private UILevelCombatSuccess()
    {
        modal = MODAL_TYPE.MODAL;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }
   
    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        m_result = gameObject.FindSubObjectRecursive("Result");
        m_content = gameObject.FindSubObjectRecursive("Content");

        m_rewards = e.ps.GetSubJsonTree("rewards");
        m_team = e.ps.GetSubJsonTreeList("team");

        m_psCtrl = GlobalManager.main_actor.GetPropController();
        m_heroCtrl = GlobalManager.main_actor.GetHeroController();
        m_friendCtrl = GlobalManager.main_actor.GetFriendController();
        m_soulEquipCtrl = GlobalManager.main_actor.GetSoulEquipController();
        m_type = e.ps.GetString("type");

        // The result banner stays hidden until ShowResult activates it in StartAnimation.
        m_result.SetActive(false);
        JsonTree dropItems = m_rewards.GetSubJsonTree("drop_items");
        StartAnimation();
    }

    void UpdateUI()
    {
        try
        {
            // Gets the same TimeSequence component that StartAnimation used and clears it before
            // queuing the reward steps.
            var tm = this.gameObject.CheckAddComponent<TimeSequence>();
            tm.Clear();

            // Running start time, in seconds, for later steps; each section adds its own duration
            // so the sections play one after another.
            float total_time = 0.0f;

            int star_level = m_rewards.GetInt("star_level");
            // When stars are shown, every later step starts 0.3 s later; with no stars the star
            // widget stays hidden and the steps start at 0.
            if (star_level > 0)
            {
                xStarLevel.SetActive(true);
                var sl = xStarLevel.GetComponent<XStarLevel>();
                sl.SetStarLevel(m_rewards.GetInt("star_level"), "1");
                total_time += 0.3f;
            }

            tm.AddDelayedAction(total_time, null, (userdata, __no) => {
                expAndMoneyArea.gameObject.SetActive(true);

                int actorExpAdded = m_rewards.GetInt("actor_exp");
                xActorExpAddValue.SetActive(true);
                xActorExpAddValue.GetComponent<UILabel>().color = XColorTable.NameToColor("yellow");
                var counter = xActorExpAddValue.GetComponent<XCounter>();
                counter.before_string = "+ ";
                // Counts up from 0 to the gained amount over one second; the money counter below
                // does the same.
                counter.StartCount(0, actorExpAdded, 1.0f);

                xMoneyValue.SetActive(true);
                xMoneyValue.GetComponent<UILabel>().color = XColorTable.NameToColor("yellow");
                counter = xMoneyValue.GetComponent<XCounter>();
                counter.before_string = "+ ";
                counter.StartCount(0, m_rewards.GetInt("money"), 1.0f);
            });

            // Leaves 0.6 s for the experience and money counters before heroes start, so with
            // stars the heroes begin after 0.9 s.
            total_time += 0.6f;

            xHeroList.gameObject.SetActive(true);
            XList heroList = xHeroList.GetComponent<XList>();
            // Sizes the list to the team; every widget is hidden here and becomes active only when
            // its AddHero step runs.
            heroList.Resize(m_team.Count);

            foreach (var widget in heroList)
            {
                widget.gameObject.SetActive(false);
            }

            int index = 0;
            foreach (var hero in m_team)
            {               
                UIWidget xHero = heroList[index];
                // Copied to a loop-local so each delayed lambda keeps its own hero.
                var localHero = hero;
                // Heroes appear 0.2 s apart, the first one 0.2 s after total_time; three heroes
                // with stars appear at 1.1, 1.3 and 1.5 s.
                tm.AddDelayedAction((0.2f * (index + 1)) + total_time, null, (userdata, __no) =>
                {
                    AddHero(xHero, localHero);
                });
                index++;
            }

            // Moves total_time to the last hero's time, which is 1.5 s in the three-hero example.
            total_time += 0.2f * index;

            JsonTree dropItemTree = m_rewards.GetSubJsonTree("drop_items");

            List<ID_Count> itemList = JsonTree.ToID_CountArray(dropItemTree);

            // Total of all counts, because each single unit gets its own widget; drops of 2 and 3
            // give five widgets.
            int itemCount = 0;
            foreach (var item in itemList)
            {
                itemCount += item.count;
            }

            xItemList.gameObject.SetActive(true);
            XList items = xItemList.GetComponent<XList>();
            items.Resize(itemCount);
            // Returns the scroll view to its start position before any item is added.
            itemListScrollView.GetComponentInChildren<UIScrollView>().ResetPosition();

            foreach (var widget in items)
            {
                widget.gameObject.SetActive(false);
            }

            index = 0;
            foreach (var item in itemList)
            {
                int tmp = item.count;

                for (int i = 0; i < tmp; i++)
                {
                    // Each of the count copies gets the same ID_Count, so AddItem passes the whole
                    // group's count to SetItem.
                    var localItem = item;
                    UIWidget xItem = items[index];
                    // index keeps counting across groups, so items appear 0.2 s apart in one
                    // sequence, the first one 0.2 s after the last hero.
                    tm.AddDelayedAction((0.2f * (index + 1)) + total_time, null, (userdata, __no) =>
                    {
                        AddItem(xItem, localItem);
                     });
                    index ++;
                }
            }
           

            // The buttons use total_time, which does not include the item steps; in the three-hero
            // example they appear at 1.7 s, together with the first item.
            tm.AddDelayedAction((0.2f) + total_time, null, (userdata, __no) =>
            {
                xFuncBtns.SetActive(true); 
                NGUIEx.SetListener(NGUIEx.GetWidget<UIButton>(xFuncBtns, "Back"), () => { RetureCity(); });
                // Retry is offered only for mainline levels and is hidden for every other type.
                if (m_type == "mainline")
                {
                    GameObjectEx.FindSubObjectRecursive(xFuncBtns, "Retry").SetActive(true);
                    NGUIEx.SetListener(NGUIEx.GetWidget<UIButton>(xFuncBtns, "Retry"), () => { OnRetry(); });
                }
                else {
                    GameObjectEx.FindSubObjectRecursive(xFuncBtns, "Retry").SetActive(false);
                }
            });

            tm.Begin();
        }
        catch (System.Exception ex)
        {

            // A failure while building the sequence is logged, and no steps after the failing one
            // are queued.
            GlobalManager.LogException(ex);
        }

    }

    /// <summary>
    /// Activates one hero widget and fills it with the portrait, an experience bar toward the next
    /// level, a full-experience note and a level-up tip.
    /// </summary>
    void AddHero(UIWidget xHero, JsonTree hero)
    {
        xHero.gameObject.SetActive(true);
        var viewbox = xHero.GetComponentInChildren<XViewBox>();
        viewbox.SetHero(hero);

        int heroExp = hero.GetInt("exp");
        int heroLevelupNeedExp = HeroController.GetHeroLevelupNeedExp(hero.GetInt("level"));
        // The bar target is the fraction of the experience needed for this level; 150 of 300 gives
        // 0.5 and the text "150/300".
        xHero.GetComponentInChildren<XSmoothSlideBar>().SetTargetValue(((float)heroExp) / heroLevelupNeedExp);
        xHero.GetComponentInChildren<XSmoothSlideBar>().SetText(heroExp.ToString() + "/" + heroLevelupNeedExp.ToString());
        // The full-experience text appears only when exp exactly equals the requirement.
        if (heroLevelupNeedExp == heroExp)
        {
            viewbox.SetMidText(Localization.Get("s_exp_full"));
        }

        GameObject xLevelUpTip = xHero.gameObject.FindSubObject("LevelUpTip");
        JsonTree level_up_heros = m_rewards.GetSubJsonTree("level_up_heros");
        // level_up_heros maps hero uid to a flag; the tip shows only when the tree exists and this
        // hero's flag is true, and is hidden otherwise.
        if (level_up_heros != null && level_up_heros.GetBool(hero.GetString("uid")))
        {
            xLevelUpTip.SetActive(true);
        }
        else
        {
            xLevelUpTip.SetActive(false);
        }
    }

    /// <summary>
    /// Reveals one drop widget; the first item to appear also activates the items title.
    /// </summary>
    void AddItem(UIWidget xItem, ID_Count item)
    {
        if (!xItemTitle.activeSelf)
        {
            xItemTitle.SetActive(true);
        }
        xItem.gameObject.SetActive(true);
        var viewbox = xItem.GetComponentInChildren<XViewBox>();
        viewbox.showCanUseHero = true;
        viewbox.SetItem(item.id, item.count);
        // Scrolls the item list so the new widget is in view.
        NGUIEx.SetGameObjectOnView(itemListScrollView.GetComponentInChildren<UIScrollView>(), xItem.gameObject);
        // On the next frame the icon is set to twice its scale and tweened back to the original
        // scale over 0.2 s, which makes it pop.
        NextFrame(o =>
        {
            Vector3 tmp = viewbox.transform.localScale;
            var tv = tmp * 2;
            viewbox.transform.localScale = tv;
            TweenScale.Begin(viewbox.gameObject, 0.2f, tmp);
        });
    }
    /// <summary>
    /// Target of the Back button: closes this UI, then asks the current state to return to the
    /// previous UI.
    /// </summary>
    void RetureCity()
    {
        CloseUI();
        GlobalManager.instance.currentState.ReturnToLastUI();
    }

    /// <summary>
    /// Starts the reveal from a blank state: sections hidden, the success banner shown at once, and
    /// the rewards built 0.3 s later.
    /// </summary>
    void StartAnimation()
    {
        ClearContent();

        var tm = this.gameObject.CheckAddComponent<TimeSequence>();
        ShowResult();
        tm.AddDelayedAction(0.3f, null, (userdata, __no) => {
            // If the UI is no longer active in the hierarchy after those 0.3 s, the reward content
            // is not built.
            if (!this.gameObject.activeInHierarchy)
            {
                return;
            }
            ShowContent();
        });
        tm.Begin();
    }

    /// <summary>
    /// Shows the banner variant that matches the reward: the star version when star_level is above
    /// 0, else the plain one, and hides the other.
    /// </summary>
    void ShowResult()
    {
        m_result.SetActive(true);
        GameObject xLs = m_result.FindSubObject("SuccessWithStarLevel");
        GameObject xLs2 = m_result.FindSubObject("SuccessWithoutStarLevel");

        int star_level = m_rewards.GetInt("star_level");
        GameObject xObj = null;
        if (star_level > 0)
        {
            xLs.SetActive(true);
            xLs2.SetActive(false);
            xObj = xLs;
        }
        else
        {
            xLs.SetActive(false);
            xLs2.SetActive(true);
            xObj = xLs2;
        }
    }

    void ShowContent()
    {
        UpdateUI();     
    }

    /// <summary>
    /// Hides every section that UpdateUI reveals, so each one reappears only when its delayed step
    /// runs.
    /// </summary>
    void ClearContent()
    {
        xStarLevel.SetActive(false);
        xActorExpAddValue.SetActive(false);
        xMoneyValue.SetActive(false);
        expAndMoneyArea.gameObject.SetActive(false);
        xHeroList.SetActive(false);
        xItemTitle.SetActive(false);
        xItemList.SetActive(false);
        xFuncBtns.SetActive(false);
    }

    /// <summary>
    /// Re-enters the level just played: mainline through the mainline controller's levelInfo, cave
    /// through the cave controller's curlevelInfo; any other type does nothing.
    /// </summary>
    void OnRetry()
    {
        if (m_type == "mainline")
        {
            var maincnt = GlobalManager.main_actor.GetMainlineController();
            maincnt.EnterMainlineLevel(maincnt.levelInfo);
        }
        else if (m_type == "cave")
        {
            var cv = GlobalManager.main_actor.GetCaveController();
            cv.EnterCaveLevel(cv.curlevelInfo);
        }
    }
    #region X
    /// <summary>
    /// Child objects are looked up by name on first use and cached; the null check also repeats the
    /// lookup once a cached object is destroyed, because destroyed Unity objects compare equal to
    /// null.
    /// </summary>
    GameObject m_xStarLevel;
    GameObject xStarLevel
    {
        get
        {
            if (m_xStarLevel == null)
            {
                m_xStarLevel = gameObject.FindSubObjectRecursive("StarLevel");
            }
            return m_xStarLevel;
        }
    }

    GameObject m_xActorExpAddValue;
    GameObject xActorExpAddValue
    {
        get
        {
            if (m_xActorExpAddValue == null)
            {
                m_xActorExpAddValue = gameObject.FindSubObjectRecursive("ActorExpAddValue");
            }
            return m_xActorExpAddValue;
        }
    }

    GameObject m_xMoneyValue;
    GameObject xMoneyValue
    {
        get
        {
            if (m_xMoneyValue == null)
            {
                m_xMoneyValue = gameObject.FindSubObjectRecursive("MoneyValue");
            }
            return m_xMoneyValue;
        }
    }

    GameObject m_xHeroList;
    GameObject xHeroList
    {
        get
        {
            if (m_xHeroList == null)
            {
                m_xHeroList = gameObject.FindSubObjectRecursive("HeroList");
            }
            return m_xHeroList;
        }
    }

    GameObject m_xItemList;
    GameObject xItemList
    {
        get
        {
            if (m_xItemList == null)
            {
                m_xItemList = gameObject.FindSubObjectRecursive("ItemList");
            }
            return m_xItemList;
        }
    }

    GameObject m_expAndMoneyArea;
    GameObject expAndMoneyArea
    {
        get
        {
            if (m_expAndMoneyArea == null)
            {
                m_expAndMoneyArea = gameObject.FindSubObjectRecursive("ExpAndMoney");
            }
            return m_expAndMoneyArea;
        }
    }

    GameObject m_itemListScrollView;
    GameObject itemListScrollView
    {
        get
        {
            if (m_itemListScrollView == null)
            {
                m_itemListScrollView = gameObject.FindSubObjectRecursive("ItemListScrollView");
            }
            return m_itemListScrollView;
        }
    }

    GameObject m_itemTitle;
    GameObject xItemTitle
    {
        get
        {
            if (m_itemTitle == null)
            {
                m_itemTitle = gameObject.FindSubObjectRecursive("ItemTitle");
            }
            return m_itemTitle;
        }
    }


    GameObject m_xFuncBtns;
    GameObject xFuncBtns
    {
        get
        {
            if (m_xFuncBtns == null)
            {
                m_xFuncBtns = gameObject.FindSubObjectRecursive("FuncBtns");
            }
            return m_xFuncBtns;
        }
    }

    #endregion

    /// <summary>
    /// Builds the hero list from a team tree whose keys are hero uids, resolving each uid through
    /// the hero controller, then shows the screen.
    /// </summary>
    public static void ShowCombatLevelSuccessUI(string type, JsonTree rewards, JsonTree team)
    {
        List<JsonTree> list = new List<JsonTree>();
        HeroController hc = GlobalManager.main_actor.GetHeroController();
        foreach (var item in team)
        {
            JsonTree hero = hc.GetHeroByUID(item.Key);
            list.Add(hero);
        }

        ShowCombatLevelSuccessUI(type, rewards, list);
    }

    public static void ShowCombatLevelSuccessUI(string type, JsonTree rewards, List<JsonTree> heroList)
    {

        // The keys match those that OnShow reads: type, rewards and team.
        JsonTree ps = JsonTree.Create("type", type, "rewards", rewards, "team", heroList);
        UIMgr.instance.ShowUI("LevelCombatSuccessUI", ps);
    }
}
