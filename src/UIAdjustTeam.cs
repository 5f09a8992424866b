/*
 * Lets the player pick up to five heroes for a team, from their own heroes and, when hiring is
 * allowed, from friends' heroes, and previews the picks as models on a formation grid. A static
 * entry point packs the team, optional hero states, hire data and callbacks into the show event,
 * and OnShow unpacks them. Each successful add or remove edits the shared static team tree, then
 * refreshes the combat power label, the grid preview and the tick on the hero's list cell. The
 * grid places heroes by formation row, moves crowded cells down a row, and gives each shown model
 * its own rttNo from 1 to 7. The static getters read the same team tree after the window closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIAdjustTeam : XUI
{
    /// <summary>
    /// Team being edited, keyed by hero uid with the full hero tree as value. It is static so
    /// GetTeam, GetMyTeam and GetFriendHeros can read it without the window, and each OnShow
    /// replaces it with the event's "team" tree.
    /// </summary>
    private static JsonTree s_team;

    /// <summary>
    /// Friends from the friend controller merged with the already hired friends; a hired entry with
    /// the same key replaces the friend entry because it is written second.
    /// </summary>
    private JsonTree m_friendList;

    /// <summary>
    /// Friends hired before this window opened; set to an empty tree when the event carries none,
    /// so Count and lookups never meet null.
    /// </summary>
    private JsonTree m_hiredFriends;

    /// <summary>
    /// Cap on hired friend heroes; zero hides the Friend tab.
    /// </summary>
    private int m_hireHeroLimit;

    private EventDelegate.Callback m_okCB;

    private EventDelegate.Callback m_goNextCB;

    private HeroController m_heroCtrl;

    private FriendController m_friendCtrl;

    private PropController m_propCtrl;

    /// <summary>
    /// Per-uid battle state with hp_percent, rage_percent and a death flag; null means no battle
    /// context, so every hero counts as alive and the hp and rage bars stay hidden.
    /// </summary>
    private JsonTree m_heroListState;

    /// <summary>
    /// Maps uid to list cell for the list currently drawn, so add and remove can update the tick on
    /// the cell that shows that hero.
    /// </summary>
    private Dictionary<string, XViewBox> m_heroUIDVbMap = new Dictionary<string, XViewBox>();

    /// <summary>
    /// Grid of FORMATION_LENGTH rows by 3 columns; the row index is the hero's formation_row minus
    /// one, and row*3+column names the matching child of my_team.
    /// </summary>
    private UIAdjustTeam.FormationPos[,] m_layout;

    /// <summary>
    /// Lineup filter for own heroes, set from the tab in UpdateMyHeroList; ignored while
    /// m_selectAll is true.
    /// </summary>
    private HERO_LINEUP_TYPE m_lineupType;

    private bool m_selectAll;

    private UIToggleEx m_heroFilterTab;

    private GameObject m_okBtn;

    private GameObject m_goNextBtn;

    private GameObject m_xMyteam;

    /// <summary>
    /// Found lazily: the lookup repeats until the named child exists and is then cached for the
    /// life of the window.
    /// </summary>
    private GameObject okBtn
    {
        get
        {
            if (m_okBtn == null)
            {
                m_okBtn = base.gameObject.FindSubObjectRecursive("OK");
            }
            return m_okBtn;
        }
    }

    private GameObject goNextBtn
    {
        get
        {
            if (m_goNextBtn == null)
            {
                m_goNextBtn = base.gameObject.FindSubObjectRecursive("GoNext");
            }
            return m_goNextBtn;
        }
    }

    private GameObject xMyteam
    {
        get
        {
            if (m_xMyteam == null)
            {
                m_xMyteam = base.gameObject.FindSubObjectRecursive("my_team");
            }
            return m_xMyteam;
        }
    }

    private UIAdjustTeam()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnStart()
    {
        base.OnStart();
        m_heroFilterTab = xWidget<UIToggleEx>("HeroFilterTab");
        // Changing the filter tab rebuilds the hero list.
        m_heroFilterTab.SetListener(delegate
        {
            UpdateHeroList();
        });
        goNextBtn.SetActive(true);
        okBtn.SetActive(true);
        okBtn.GetComponentInChildren<UIButton>().SetListener(delegate
        {
            if (m_okCB != null)
            {
                m_okCB();
            }
        });
        // Going on needs at least one hero in the team; with an empty team a message is shown
        // instead and the callback is not called.
        goNextBtn.GetComponentInChildren<UIButton>().SetListener(delegate
        {
            if (m_goNextCB != null)
            {
                if (s_team.Count == 0)
                {
                    UIMgr.instance.ShowMessage("s_at_last_select_a_hero");
                }
                else
                {
                    m_goNextCB();
                }
            }
        });
        // Every grid cell gets an object up front, so later code can call Clear and AddHero on any
        // cell without a null check.
        int formationLength = FormationController.FORMATION_LENGTH;
        m_layout = new UIAdjustTeam.FormationPos[formationLength, 3];
        for (int i = 0; i < formationLength; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                m_layout[i, j] = new UIAdjustTeam.FormationPos();
            }
        }
    }

    protected override void OnShow(XEvent xevent)
    {
        try
        {
            base.OnShow(xevent);
            m_heroCtrl = GlobalManager.main_actor.GetHeroController();
            m_friendCtrl = GlobalManager.main_actor.GetFriendController();
            m_propCtrl = GlobalManager.main_actor.GetPropController();
            JsonTree friendList = m_friendCtrl.GetFriendList();
            m_hiredFriends = xevent.ps.GetSubJsonTree("hiredFriends");
            if (m_hiredFriends == null)
            {
                m_hiredFriends = new JsonTree();
            }
            m_hireHeroLimit = xevent.ps.GetInt("hireHeroLimit");
            m_friendList = new JsonTree();
            // Copying into a new tree leaves the friend controller's list untouched while hired
            // friends are merged in below.
            foreach (KeyValuePair<string, object> friend in friendList)
            {
                m_friendList.SetSubJsonTree(friend.Key, friend.Value as JsonTree);
            }
            foreach (KeyValuePair<string, object> hiredFriend in m_hiredFriends)
            {
                m_friendList.SetSubJsonTree(hiredFriend.Key, hiredFriend.Value as JsonTree);
            }
            m_heroListState = xevent.ps.GetSubJsonTree("herosState");
            s_team = xevent.ps.GetSubJsonTree("team");
            m_okCB = xevent.ps.GetObject("okCB") as EventDelegate.Callback;
            m_goNextCB = xevent.ps.GetObject("goNextCB") as EventDelegate.Callback;
            // Each button is shown only when its callback was passed, so the window can act as a
            // confirm step, a step before the next screen, or both.
            bool hasOkCB = m_okCB != null;
            bool hasGoNextCB = m_goNextCB != null;
            goNextBtn.SetActive(hasGoNextCB);
            okBtn.SetActive(hasOkCB);
            UpdateMyTeamPreview();
            GameObject friendTab = base.gameObject.FindSubObjectRecursive("Friend");
            // ShowAdjustTeamUI passes a limit of zero, so the Friend tab is hidden on that path.
            if (m_hireHeroLimit == 0)
            {
                friendTab.SetActive(value: false);
            }
            else
            {
                friendTab.SetActive(value: true);
            }
            m_heroFilterTab.SetTab("All");
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    /// <summary>
    /// Refreshes both the hero list and the grid preview, logging rather than throwing on failure.
    /// </summary>
    private void UpdateUI()
    {
        try
        {
            UpdateHeroList();
            UpdateMyTeamPreview();
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    private void UpdateHeroList()
    {
        // Cleared first so the map holds only the cells of the list about to be drawn and Add
        // below does not collide with uids from the previous tab.
        m_heroUIDVbMap.Clear();
        // Only the tab named Friend shows friend heroes; every other tab filters own heroes.
        string tabName = m_heroFilterTab.currentTab.name;
        if (tabName == "Friend")
        {
            UpdateFriendHeroList();
        }
        else
        {
            UpdateMyHeroList();
        }
        xWidget<UILabel>("my_total_combat_power").text = GetTeamCombatPower().ToString();
    }

    private void UpdateMyHeroList()
    {
        try
        {
            GameObject friendHeroPanel = base.gameObject.FindSubObjectRecursive("FriendHero");
            friendHeroPanel.SetActive(value: false);
            string tabName = m_heroFilterTab.currentTab.name;
            m_selectAll = false;
            // Front, Middle and Back filter by lineup type; any other tab name, such as All, shows
            // every own hero.
            if (tabName == "Front")
            {
                m_lineupType = HERO_LINEUP_TYPE.FRONT;
            }
            else if (tabName == "Middle")
            {
                m_lineupType = HERO_LINEUP_TYPE.MIDDLE;
            }
            else if (tabName == "Back")
            {
                m_lineupType = HERO_LINEUP_TYPE.BACK;
            }
            else
            {
                m_selectAll = true;
            }
            List<JsonTree> ownHeros = m_heroCtrl.GetOwnHeros(IsHeroInFilter);
            // CompareOwnHeros puts living heroes before dead ones, then higher level first; alive
            // 10, dead 30 and alive 20 sort to alive 20, alive 10, dead 30.
            ownHeros.Sort(CompareOwnHeros);
            GameObject myHeroListObj = base.gameObject.FindSubObjectRecursive("MyHeroList");
            myHeroListObj.SetActive(value: true);
            XList myHeroList = myHeroListObj.GetComponent<XList>();
            myHeroList.Resize(ownHeros.Count);
            for (int i = 0; i < ownHeros.Count; i++)
            {
                JsonTree hero = ownHeros[i];
                XViewBox viewBox = myHeroList[i].GetComponentInChildren<XViewBox>();
                GameObject hpBar = myHeroList[i].gameObject.FindSubObject("hp");
                GameObject rageBar = myHeroList[i].gameObject.FindSubObject("rage");
                viewBox.showTip = false;
                viewBox.SetHero(hero);
                // Dictionary.Add throws on a uid already present; the catch below logs it and the
                // rest of the list is not filled.
                m_heroUIDVbMap.Add(hero.GetString("uid"), viewBox);
                // Dead heroes are grayed and labelled, and the tick is set only for living team
                // members.
                if (IsDeath(hero))
                {
                    viewBox.SetGray(true);
                    viewBox.SetMidText(Localization.Get("s_hero_death"));
                }
                else
                {
                    viewBox.SetMidText(string.Empty);
                    viewBox.SetGray(false);
                    if (IsInTeam(hero))
                    {
                        viewBox.SetTick(true);
                    }
                }
                // Bars appear only when battle state was given; a hero with no entry shows full hp
                // (default 1) and empty rage (default 0).
                if (m_heroListState != null)
                {
                    hpBar.SetActive(value: true);
                    rageBar.SetActive(value: true);
                    if (IsDeath(hero))
                    {
                        hpBar.GetComponentInChildren<XSmoothSlideBar>().SetTargetValue(0f);
                        rageBar.GetComponentInChildren<XSmoothSlideBar>().SetTargetValue(0f);
                    }
                    else
                    {
                        float hpPercent = m_heroListState.GetFloat(hero.GetString("uid") + ".hp_percent", 1f);
                        float ragePercent = m_heroListState.GetFloat(hero.GetString("uid") + ".rage_percent", 0f);
                        hpBar.GetComponentInChildren<XSmoothSlideBar>().SetTargetValue(hpPercent);
                        rageBar.GetComponentInChildren<XSmoothSlideBar>().SetTargetValue(ragePercent);
                    }
                }
                else
                {
                    hpBar.SetActive(value: false);
                    rageBar.SetActive(value: false);
                }
                // A click toggles membership: a team member is removed, anyone else must pass
                // IsCanFight; a dead hero fails with an empty error, so no message appears.
                viewBox.SetListener(null, delegate
                {
                    if (IsInTeam(hero))
                    {
                        RemoveHeroFromTeam(hero);
                    }
                    else
                    {
                        string error;
                        if (!IsCanFight(hero, out error))
                        {
                            if (!string.IsNullOrEmpty(error))
                            {
                                UIMgr.instance.ShowMessage(error);
                            }
                        }
                        else
                        {
                            AddHeroToTeam(hero);
                        }
                    }
                });
            }
            // Returns the scroll view to its start after the list was resized.
            xWidget<UIScrollView>("heros_panel").ResetPosition();
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    private void UpdateFriendHeroList()
    {
        try
        {
            GameObject myHeroListObj = base.gameObject.FindSubObjectRecursive("MyHeroList");
            myHeroListObj.SetActive(value: false);
            GameObject friendHeroPanel = base.gameObject.FindSubObjectRecursive("FriendHero");
            GameObject tip = base.gameObject.FindSubObjectRecursive("Tip");
            // With no friends at all only the tip is shown, and the friend list widgets are left
            // as they were.
            if (m_friendList.Count == 0)
            {
                tip.SetActive(value: true);
                friendHeroPanel.SetActive(value: false);
                return;
            }
            tip.SetActive(value: false);
            friendHeroPanel.SetActive(value: true);
            XList friendHeroList = friendHeroPanel.GetWidget<XList>("FriendHeroList");
            // Sized to the merged friend count so each sorted friend below takes the cell at its
            // index.
            friendHeroList.Resize(m_friendList.Count);
            List<JsonTree> friends = new List<JsonTree>();
            foreach (KeyValuePair<string, object> friend in m_friendList)
            {
                friends.Add(friend.Value as JsonTree);
            }
            // Strongest friend hero first by combat power; equal powers compare as 0, and
            // List.Sort is not stable, so their order can vary.
            friends.Sort(delegate(JsonTree a, JsonTree b)
            {
                JsonTree heroA = m_friendCtrl.GetFriendHero(a);
                JsonTree heroB = m_friendCtrl.GetFriendHero(b);
                int powerA = HeroController.GetCombatPower(heroA);
                int powerB = HeroController.GetCombatPower(heroB);
                if (powerA > powerB)
                {
                    return -1;
                }
                return (powerA < powerB) ? 1 : 0;
            });
            int index = 0;
            foreach (JsonTree friendItem in friends)
            {
                UIWidget itemWidget = friendHeroList[index];
                // The friend controller turns each friend entry into a hero tree; that hero's uid,
                // not the friend key, goes into the map and the team.
                JsonTree hero = m_friendCtrl.GetFriendHero(friendItem);
                XViewBox viewBox = itemWidget.GetComponentInChildren<XViewBox>();
                GameObject hpBar = friendHeroList[index].gameObject.FindSubObject("hp");
                GameObject rageBar = friendHeroList[index].gameObject.FindSubObject("rage");
                viewBox.SetHero(hero);
                viewBox.showTip = false;
                m_heroUIDVbMap.Add(hero.GetString("uid"), viewBox);
                if (IsDeath(hero))
                {
                    viewBox.SetGray(true);
                    viewBox.SetMidText(Localization.Get("s_hero_death"));
                }
                else
                {
                    viewBox.SetMidText(string.Empty);
                    viewBox.SetGray(false);
                    if (IsInTeam(hero))
                    {
                        viewBox.SetTick(true);
                    }
                }
                if (m_heroListState != null)
                {
                    hpBar.SetActive(value: true);
                    rageBar.SetActive(value: true);
                    if (IsDeath(hero))
                    {
                        hpBar.GetComponentInChildren<XSmoothSlideBar>().SetTargetValue(0f);
                        rageBar.GetComponentInChildren<XSmoothSlideBar>().SetTargetValue(0f);
                    }
                    else
                    {
                        // A friend hero with no state entry shows full hp and full rage (both
                        // default 1).
                        float hpPercent = m_heroListState.GetFloat(hero.GetString("uid") + ".hp_percent", 1f);
                        float ragePercent = m_heroListState.GetFloat(hero.GetString("uid") + ".rage_percent", 1f);
                        hpBar.GetComponentInChildren<XSmoothSlideBar>().SetTargetValue(hpPercent);
                        rageBar.GetComponentInChildren<XSmoothSlideBar>().SetTargetValue(ragePercent);
                    }
                }
                else
                {
                    hpBar.SetActive(value: false);
                    rageBar.SetActive(value: false);
                }
                // Friend heroes go through IsCanHire, which adds level and hire-count checks
                // before IsCanFight.
                viewBox.SetListener(null, delegate
                {
                    if (IsInTeam(hero))
                    {
                        RemoveHeroFromTeam(hero);
                    }
                    else
                    {
                        string error;
                        if (!IsCanHire(hero, out error))
                        {
                            if (!string.IsNullOrEmpty(error))
                            {
                                UIMgr.instance.ShowMessage(error);
                            }
                        }
                        else
                        {
                            AddHeroToTeam(hero);
                        }
                    }
                });
                // The cell label shows the name from the friend entry, not from the hero.
                itemWidget.GetWidget<UILabel>("ActorName").text = friendItem.GetString("name");
                index++;
            }
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    private void UpdateMyTeamPreview()
    {
        try
        {
            // GetTeamHeros returns the team in FormationController.SortHeros order, and that order
            // decides which column each hero takes.
            List<JsonTree> teamHeros = GetTeamHeros();
            int rowCount = m_layout.GetLength(0);
            int columnCount = m_layout.GetLength(1);
            // Clear empties each cell's list but keeps the list object, so the grid starts empty
            // on every refresh.
            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < columnCount; j++)
                {
                    UIAdjustTeam.FormationPos formationPos = m_layout[i, j];
                    formationPos.Clear();
                }
            }
            int formationLength = FormationController.FORMATION_LENGTH;
            int column = 0;
            int formation_row = 0;
            for (int k = 0; k < teamHeros.Count; k++)
            {
                JsonTree teamHero = teamHeros[k];
                formation_row = teamHero.GetInt("formation_row");
                // Rows are 1-based in the data; a value above FORMATION_LENGTH is clamped to the
                // last row before it becomes a 0-based index.
                if (formation_row > formationLength)
                {
                    formation_row = formationLength;
                }
                formation_row--;
                // Columns go round-robin over the whole team regardless of row; sorted heroes with
                // rows 1, 1, 2 land in cells (0,0), (0,1) and (1,2).
                UIAdjustTeam.FormationPos heroPos = m_layout[formation_row, column++ % 3];
                heroPos.AddHero(teamHero);
            }
            // Crowded cells spill down: while a cell holds more than one hero, its first hero
            // moves to the same column one row further. Four row-1 heroes take columns 0, 1, 2, 0,
            // so one of the two in (0,0) moves to (1,0). The last row is outside this loop, so
            // heroes that reach it stay stacked and only the first is drawn.
            formation_row = 0;
            for (; formation_row < formationLength - 1; formation_row++)
            {
                column = 0;
                for (; column < 3; column++)
                {
                    UIAdjustTeam.FormationPos crowdedPos;
                    while ((crowdedPos = m_layout[formation_row, column]).heroList != null && crowdedPos.heroList.Count > 1)
                    {
                        JsonTree movedHero = crowdedPos.heroList[0];
                        crowdedPos.heroList.RemoveAt(0);
                        UIAdjustTeam.FormationPos nextRowPos = m_layout[formation_row + 1, column];
                        nextRowPos.AddHero(movedHero);
                    }
                }
            }
            formation_row = 0;
            for (; formation_row < formationLength; formation_row++)
            {
                column = 0;
                for (; column < 3; column++)
                {
                    // Slot objects are named by flattened index, so row 1 column 2 is child "5" of
                    // my_team.
                    int slotIndex = formation_row * 3 + column;
                    GameObject slotObj = xMyteam.FindSubObject(slotIndex.ToString());
                    UIAdjustTeam.FormationPos slotPos = m_layout[formation_row, column];
                    // An emptied slot sets its previewer's rttNo to 0 before hiding, which frees
                    // that number for GetNotUseRttNo.
                    if (slotPos.heroList == null || slotPos.heroList.Count == 0)
                    {
                        if (slotObj.activeSelf)
                        {
                            XModelPreviewer oldPreviewer = slotObj.GetComponentInChildren<XModelPreviewer>();
                            if (oldPreviewer != null)
                            {
                                oldPreviewer.rttNo = 0;
                            }
                            slotObj.SetActive(value: false);
                        }
                        continue;
                    }
                    slotObj.SetActive(value: true);
                    JsonTree hero = slotPos.heroList[0];
                    // Clicking a model on the grid removes that hero from the team.
                    slotObj.SetListener(delegate
                    {
                        OnClickMyTeamHero(hero);
                    });
                    GameObject previewerObj = GetPreviewerObj(slotObj);
                    XModelPreviewer previewer = previewerObj.GetComponentInChildren<XModelPreviewer>();
                    // The slot is already active here, and GetNotUseRttNo keeps a number the slot
                    // holds or picks one not held by any other active slot.
                    previewer.rttNo = GetNotUseRttNo(slotObj);
                    previewer.isCanRotate = false;
                    previewer.PreviewModel("preview_formation", hero.GetString("res_path"), hero.GetFloat("scale"));
                }
            }
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    /// <summary>
    /// A slot with no child gets a myteam_model_previewer widget and its depths readjusted; later
    /// calls reuse the first child, so each slot creates its previewer once.
    /// </summary>
    private GameObject GetPreviewerObj(GameObject xHero)
    {
        GameObject result = null;
        int childCount = xHero.transform.childCount;
        if (childCount == 0)
        {
            result = XStyleMgr.instance.AddWidget(xHero, "myteam_model_previewer");
            UIMgr.AdjustDepthRecursive(xHero, false);
        }
        else
        {
            result = xHero.transform.GetChild(0).gameObject;
        }
        return result;
    }

    private int GetNotUseRttNo(GameObject go)
    {
        // A slot that already holds a nonzero rttNo keeps it, so a model that stays on screen
        // keeps its number across refreshes.
        XModelPreviewer previewer = go.GetComponentInChildren<XModelPreviewer>();
        if (previewer != null && previewer.rttNo != 0)
        {
            return previewer.rttNo;
        }
        // Otherwise the smallest number from 1 to 7 not held by any active slot is returned; with
        // 1 and 3 in use the result is 2. If all seven are taken it asserts and returns 0.
        int maxRttNo = 7;
        for (int i = 1; i <= maxRttNo; i++)
        {
            bool isFree = true;
            int slotCount = FormationController.FORMATION_LENGTH * 3;
            for (int j = 0; j < slotCount; j++)
            {
                GameObject slotObj = xMyteam.FindSubObject(j.ToString());
                if (slotObj.activeSelf)
                {
                    previewer = slotObj.GetComponentInChildren<XModelPreviewer>();
                    if (previewer != null && i == previewer.rttNo)
                    {
                        isFree = false;
                        break;
                    }
                }
            }
            if (isFree)
            {
                return i;
            }
        }
        GlobalManager.Assert(false);
        return 0;
    }

    private void OnClickMyTeamHero(JsonTree hero)
    {
        RemoveHeroFromTeam(hero);
    }

    private void AddHeroToTeam(JsonTree hero)
    {
        // The team holds at most five heroes; at the cap a tip is shown and nothing changes.
        if (s_team.Count >= 5)
        {
            ShowTeamMaxTip();
            return;
        }
        // Keyed by uid, so adding a uid already present replaces its entry instead of adding a
        // second.
        s_team.SetSubJsonTree(hero.GetString("uid"), hero);
        xWidget<UILabel>("my_total_combat_power").text = GetTeamCombatPower().ToString();
        UpdateMyTeamPreview();
        // Only a hero whose cell is in the current list gets its tick here; heroes from another
        // tab are ticked when that tab is drawn.
        if (m_heroUIDVbMap.TryGetValue(hero.GetString("uid"), out XViewBox viewBox))
        {
            viewBox.SetTick(true);
        }
    }

    private void RemoveHeroFromTeam(JsonTree hero)
    {
        // Reached both from the list cells and from clicking a model on the grid; refreshes the
        // same views as AddHeroToTeam.
        s_team.Remove(hero.GetString("uid"));
        xWidget<UILabel>("my_total_combat_power").text = GetTeamCombatPower().ToString();
        UpdateMyTeamPreview();
        if (m_heroUIDVbMap.TryGetValue(hero.GetString("uid"), out XViewBox viewBox))
        {
            viewBox.SetTick(false);
        }
    }

    private bool IsInTeam(JsonTree hero)
    {
        // Membership is by uid, so two heroes of the same kind with different uids count
        // separately here; IsCanFight is what blocks a repeated id.
        return s_team.GetSubJsonTree(hero.GetString("uid")) != null;
    }

    private bool IsDeath(JsonTree hero)
    {
        return GetHeroState(hero) == "death";
    }

    private bool IsCanFight(JsonTree hero)
    {
        return IsCanFight(hero, out string error);
    }

    private bool IsCanFight(JsonTree hero, out string error)
    {
        error = string.Empty;
        // Rejects a second hero of the same kind, matched by "id" rather than uid; a dead hero
        // then fails with error left empty, which callers treat as silent.
        string heroId = hero.GetString("id");
        foreach (KeyValuePair<string, object> member in s_team)
        {
            JsonTree teamHero = member.Value as JsonTree;
            if (teamHero.GetString("id") == heroId)
            {
                error = "s_error_can_not_use_same_hero";
                return false;
            }
        }
        string heroState = GetHeroState(hero);
        return heroState == "ok";
    }

    private bool IsCanHire(JsonTree friendHero, out string error)
    {
        string uid = friendHero.GetString("uid");
        error = string.Empty;
        // A friend hero above the player's level cannot be hired.
        if (friendHero.GetInt("level") > m_propCtrl.GetInt("level"))
        {
            error = "s_error_hire_level_limit";
            return false;
        }
        // newHireCount counts team members that are neither owned nor already hired, meaning
        // friends picked in this window.
        int newHireCount = 0;
        foreach (KeyValuePair<string, object> item in s_team)
        {
            if (!m_heroCtrl.IsOwnHeroByUID(item.Key) && !IsInHire(item.Key))
            {
                newHireCount++;
            }
        }
        // A hero not already hired is refused once earlier hires plus new picks reach the limit;
        // with limit 2, one earlier hire and one new pick give 1 + 1 >= 2. An already hired friend
        // always passes this check.
        if (!IsInHire(uid) && m_hiredFriends.Count + newHireCount >= m_hireHeroLimit)
        {
            error = string.Format(Localization.Get("s_error_hire_limit"), m_hireHeroLimit);
            return false;
        }
        // Passing the hire checks still requires IsCanFight, which overwrites error.
        return IsCanFight(friendHero, out error);
    }

    private void ShowTeamMaxTip()
    {
        UIMgr.instance.ShowMessage("s_team_max_tip");
    }

    private string GetHeroState(JsonTree hero)
    {
        // Only "ok" or "death" come back: with no state data or no entry for the uid the hero is
        // "ok", and a true death flag marks it dead.
        if (m_heroListState == null)
        {
            return "ok";
        }
        JsonTree heroState = m_heroListState.GetSubJsonTree(hero.GetString("uid"));
        if (heroState == null)
        {
            return "ok";
        }
        if (heroState.GetBool("death"))
        {
            return "death";
        }
        return "ok";
    }

    private bool IsInHire(string uid)
    {
        // A uid counts as hired when the friend controller finds it among the hired friends passed
        // to this window.
        return FriendController.GetHiredFriendHero(m_hiredFriends, uid) != null;
    }

    private int GetTeamCombatPower()
    {
        // Sums combat power over the whole team, own and friend heroes alike; an empty team gives
        // 0.
        int combatPower = 0;
        foreach (KeyValuePair<string, object> item in s_team)
        {
            JsonTree hero = item.Value as JsonTree;
            combatPower += HeroController.GetCombatPower(hero);
        }
        return combatPower;
    }

    public List<JsonTree> GetTeamHeros()
    {
        List<JsonTree> heros = new List<JsonTree>();
        // Returns an empty list before any team has been shown.
        if (s_team == null)
        {
            return heros;
        }
        foreach (KeyValuePair<string, object> item in s_team)
        {
            heros.Add(item.Value as JsonTree);
        }
        FormationController.SortHeros(heros);
        return heros;
    }

    public static JsonTree GetTeam()
    {
        // Keeps the team's uid keys but gives each an empty tree, so callers get only which heroes
        // were picked.
        JsonTree team = new JsonTree();
        foreach (KeyValuePair<string, object> item in s_team)
        {
            team.SetSubJsonTree(item.Key, new JsonTree());
        }
        return team;
    }

    public static JsonTree GetMyTeam()
    {
        // Own heroes only, keyed by uid; the friend_hero flag on each hero tree splits the team,
        // and GetFriendHeros returns the other part.
        JsonTree myTeam = new JsonTree();
        foreach (KeyValuePair<string, object> item in s_team)
        {
            JsonTree hero = item.Value as JsonTree;
            if (!hero.GetBool("friend_hero"))
            {
                myTeam.SetSubJsonTree(hero.GetString("uid"), hero);
            }
        }
        return myTeam;
    }

    public static JsonTree GetFriendHeros()
    {
        JsonTree friendHeros = new JsonTree();
        foreach (KeyValuePair<string, object> item in s_team)
        {
            JsonTree hero = item.Value as JsonTree;
            if (hero.GetBool("friend_hero"))
            {
                friendHeros.SetSubJsonTree(hero.GetString("uid"), hero);
            }
        }
        return friendHeros;
    }

    public static void ShowAdjustTeamUI(JsonTree team, EventDelegate.Callback okCB, EventDelegate.Callback goNextCB = null)
    {
        // Entry for a team of own heroes with no battle state; herosState is passed as null.
        ShowAdjustTeamUI(team, null, okCB, goNextCB);
    }

    public static void ShowAdjustTeamUI(JsonTree team, JsonTree herosState, EventDelegate.Callback okCB, EventDelegate.Callback goNextCB)
    {
        // Team keys are uids, each replaced by the hero tree from the hero controller; hiring is
        // off (no hired friends, limit 0).
        JsonTree heroList = new JsonTree();
        HeroController heroController = GlobalManager.main_actor.GetHeroController();
        foreach (KeyValuePair<string, object> item in team)
        {
            JsonTree heroByUID = heroController.GetHeroByUID(item.Key);
            heroList.SetSubJsonTree(item.Key, heroByUID);
        }
        ShowAdjustTeamUIByHeroList(heroList, herosState, null, 0, okCB, goNextCB);
    }

    public static void ShowAdjustTeamUIByHeroList(JsonTree heroList, JsonTree herosState, JsonTree hiredFriends, int hireHeroLimit, EventDelegate.Callback okCB, EventDelegate.Callback goNextCB)
    {
        // Packs every argument into the show event under the keys OnShow reads; a null
        // hiredFriends becomes an empty tree there.
        UIMgr.instance.ShowUI("AdjustTeamUI", JsonTree.Create("team", heroList, "herosState", herosState, "hireHeroLimit", hireHeroLimit, "hiredFriends", hiredFriends, "okCB", okCB, "goNextCB", goNextCB));
    }

    private bool IsHeroInFilter(JsonTree o)
    {
        if (m_selectAll || m_lineupType == HeroController.GetHeroLineUpType(o))
        {
            return true;
        }
        return false;
    }

    private int CompareOwnHeros(JsonTree e1, JsonTree e2)
    {
        if (IsDeath(e1) ^ IsDeath(e2))
        {
            return (!IsDeath(e1)) ? (-1) : 1;
        }
        int level1 = e1.GetInt("level");
        int level2 = e2.GetInt("level");
        return -level1.CompareTo(level2);
    }

    private int CompareFriendHeros(JsonTree a, JsonTree b)
    {
        // Orders friend entries by their hero's combat power, highest first.
        JsonTree heroA = m_friendCtrl.GetFriendHero(a);
        JsonTree heroB = m_friendCtrl.GetFriendHero(b);
        int powerA = HeroController.GetCombatPower(heroA);
        int powerB = HeroController.GetCombatPower(heroB);
        if (powerA > powerB)
        {
            return -1;
        }
        return (powerA < powerB) ? 1 : 0;
    }

    /// <summary>
    /// One grid cell; heroList is created on the first AddHero and stays null for cells never used,
    /// which is why readers check it for null before Count.
    /// </summary>
    private class FormationPos
    {
        public List<JsonTree> heroList;

        public void AddHero(JsonTree hero)
        {
            if (heroList == null)
            {
                heroList = new List<JsonTree>();
            }
            heroList.Add(hero);
        }

        public void Clear()
        {
            if (heroList != null)
            {
                heroList.Clear();
            }
        }
    }
}
