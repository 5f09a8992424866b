using System;
using System.Collections.Generic;
using UnityEngine;

public class UIAdjustTeam : XUI
{
    private static JsonTree s_team;

    private JsonTree m_friendList;

    private JsonTree m_hiredFriends;

    private int m_hireHeroLimit;

    private EventDelegate.Callback m_okCB;

    private EventDelegate.Callback m_goNextCB;

    private HeroController m_heroCtrl;

    private FriendController m_friendCtrl;

    private PropController m_propCtrl;

    private JsonTree m_heroListState;

    private Dictionary<string, XViewBox> m_heroUIDVbMap = new Dictionary<string, XViewBox>();

    private UIAdjustTeam.FormationPos[,] m_layout;

    private HERO_LINEUP_TYPE m_lineupType;

    private bool m_selectAll;

    private UIToggleEx m_heroFilterTab;

    private GameObject m_okBtn;

    private GameObject m_goNextBtn;

    private GameObject m_xMyteam;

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
        int fORMATION_LENGTH = FormationController.FORMATION_LENGTH;
        m_layout = new UIAdjustTeam.FormationPos[fORMATION_LENGTH, 3];
        for (int i = 0; i < fORMATION_LENGTH; i++)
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
            foreach (KeyValuePair<string, object> item in friendList)
            {
                m_friendList.SetSubJsonTree(item.Key, item.Value as JsonTree);
            }
            foreach (KeyValuePair<string, object> item2 in m_hiredFriends)
            {
                m_friendList.SetSubJsonTree(item2.Key, item2.Value as JsonTree);
            }
            m_heroListState = xevent.ps.GetSubJsonTree("herosState");
            s_team = xevent.ps.GetSubJsonTree("team");
            m_okCB = xevent.ps.GetObject("okCB") as EventDelegate.Callback;
            m_goNextCB = xevent.ps.GetObject("goNextCB") as EventDelegate.Callback;
            bool flag = m_okCB != null;
            bool flag2 = m_goNextCB != null;
            goNextBtn.SetActive(flag2);
            okBtn.SetActive(flag);
            UpdateMyTeamPreview();
            GameObject gameObject = base.gameObject.FindSubObjectRecursive("Friend");
            if (m_hireHeroLimit == 0)
            {
                gameObject.SetActive(value: false);
            }
            else
            {
                gameObject.SetActive(value: true);
            }
            m_heroFilterTab.SetTab("All");
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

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
        m_heroUIDVbMap.Clear();
        string name = m_heroFilterTab.currentTab.name;
        if (name == "Friend")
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
            GameObject gameObject = base.gameObject.FindSubObjectRecursive("FriendHero");
            gameObject.SetActive(value: false);
            string name = m_heroFilterTab.currentTab.name;
            m_selectAll = false;
            if (name == "Front")
            {
                m_lineupType = HERO_LINEUP_TYPE.FRONT;
            }
            else if (name == "Middle")
            {
                m_lineupType = HERO_LINEUP_TYPE.MIDDLE;
            }
            else if (name == "Back")
            {
                m_lineupType = HERO_LINEUP_TYPE.BACK;
            }
            else
            {
                m_selectAll = true;
            }
            List<JsonTree> ownHeros = m_heroCtrl.GetOwnHeros(IsHeroInFilter);
            ownHeros.Sort(CompareOwnHeros);
            GameObject gameObject2 = base.gameObject.FindSubObjectRecursive("MyHeroList");
            gameObject2.SetActive(value: true);
            XList component = gameObject2.GetComponent<XList>();
            component.Resize(ownHeros.Count);
            for (int i = 0; i < ownHeros.Count; i++)
            {
                JsonTree hero = ownHeros[i];
                XViewBox componentInChildren = component[i].GetComponentInChildren<XViewBox>();
                GameObject gameObject3 = component[i].gameObject.FindSubObject("hp");
                GameObject gameObject4 = component[i].gameObject.FindSubObject("rage");
                componentInChildren.showTip = false;
                componentInChildren.SetHero(hero);
                m_heroUIDVbMap.Add(hero.GetString("uid"), componentInChildren);
                if (IsDeath(hero))
                {
                    componentInChildren.SetGray(true);
                    componentInChildren.SetMidText(Localization.Get("s_hero_death"));
                }
                else
                {
                    componentInChildren.SetMidText(string.Empty);
                    componentInChildren.SetGray(false);
                    if (IsInTeam(hero))
                    {
                        componentInChildren.SetTick(true);
                    }
                }
                if (m_heroListState != null)
                {
                    gameObject3.SetActive(value: true);
                    gameObject4.SetActive(value: true);
                    if (IsDeath(hero))
                    {
                        gameObject3.GetComponentInChildren<XSmoothSlideBar>().SetTargetValue(0f);
                        gameObject4.GetComponentInChildren<XSmoothSlideBar>().SetTargetValue(0f);
                    }
                    else
                    {
                        float @float = m_heroListState.GetFloat(hero.GetString("uid") + ".hp_percent", 1f);
                        float float2 = m_heroListState.GetFloat(hero.GetString("uid") + ".rage_percent", 0f);
                        gameObject3.GetComponentInChildren<XSmoothSlideBar>().SetTargetValue(@float);
                        gameObject4.GetComponentInChildren<XSmoothSlideBar>().SetTargetValue(float2);
                    }
                }
                else
                {
                    gameObject3.SetActive(value: false);
                    gameObject4.SetActive(value: false);
                }
                componentInChildren.SetListener(null, delegate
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
            GameObject gameObject = base.gameObject.FindSubObjectRecursive("MyHeroList");
            gameObject.SetActive(value: false);
            GameObject gameObject2 = base.gameObject.FindSubObjectRecursive("FriendHero");
            GameObject gameObject3 = base.gameObject.FindSubObjectRecursive("Tip");
            if (m_friendList.Count == 0)
            {
                gameObject3.SetActive(value: true);
                gameObject2.SetActive(value: false);
                return;
            }
            gameObject3.SetActive(value: false);
            gameObject2.SetActive(value: true);
            XList widget = gameObject2.GetWidget<XList>("FriendHeroList");
            widget.Resize(m_friendList.Count);
            List<JsonTree> list = new List<JsonTree>();
            foreach (KeyValuePair<string, object> friend in m_friendList)
            {
                list.Add(friend.Value as JsonTree);
            }
            list.Sort(delegate(JsonTree a, JsonTree b)
            {
                JsonTree friendHero = m_friendCtrl.GetFriendHero(a);
                JsonTree friendHero2 = m_friendCtrl.GetFriendHero(b);
                int combatPower = HeroController.GetCombatPower(friendHero);
                int combatPower2 = HeroController.GetCombatPower(friendHero2);
                if (combatPower > combatPower2)
                {
                    return -1;
                }
                return (combatPower < combatPower2) ? 1 : 0;
            });
            int num = 0;
            foreach (JsonTree friendItem2 in list)
            {
                UIWidget uIWidget = widget[num];
                JsonTree friendItem = friendItem2;
                JsonTree hero = m_friendCtrl.GetFriendHero(friendItem);
                XViewBox componentInChildren = uIWidget.GetComponentInChildren<XViewBox>();
                GameObject gameObject4 = widget[num].gameObject.FindSubObject("hp");
                GameObject gameObject5 = widget[num].gameObject.FindSubObject("rage");
                componentInChildren.SetHero(hero);
                componentInChildren.showTip = false;
                m_heroUIDVbMap.Add(hero.GetString("uid"), componentInChildren);
                if (IsDeath(hero))
                {
                    componentInChildren.SetGray(true);
                    componentInChildren.SetMidText(Localization.Get("s_hero_death"));
                }
                else
                {
                    componentInChildren.SetMidText(string.Empty);
                    componentInChildren.SetGray(false);
                    if (IsInTeam(hero))
                    {
                        componentInChildren.SetTick(true);
                    }
                }
                if (m_heroListState != null)
                {
                    gameObject4.SetActive(value: true);
                    gameObject5.SetActive(value: true);
                    if (IsDeath(hero))
                    {
                        gameObject4.GetComponentInChildren<XSmoothSlideBar>().SetTargetValue(0f);
                        gameObject5.GetComponentInChildren<XSmoothSlideBar>().SetTargetValue(0f);
                    }
                    else
                    {
                        float @float = m_heroListState.GetFloat(hero.GetString("uid") + ".hp_percent", 1f);
                        float float2 = m_heroListState.GetFloat(hero.GetString("uid") + ".rage_percent", 1f);
                        gameObject4.GetComponentInChildren<XSmoothSlideBar>().SetTargetValue(@float);
                        gameObject5.GetComponentInChildren<XSmoothSlideBar>().SetTargetValue(float2);
                    }
                }
                else
                {
                    gameObject4.SetActive(value: false);
                    gameObject5.SetActive(value: false);
                }
                componentInChildren.SetListener(null, delegate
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
                uIWidget.GetWidget<UILabel>("ActorName").text = friendItem.GetString("name");
                num++;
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
            List<JsonTree> teamHeros = GetTeamHeros();
            UIAdjustTeam.FormationPos[,] array = m_layout;
            int num = array.GetLength(0);
            int num2 = array.GetLength(1);
            for (int i = 0; i < num; i++)
            {
                for (int j = 0; j < num2; j++)
                {
                    UIAdjustTeam.FormationPos formationPos = array[i, j];
                    formationPos.Clear();
                }
            }
            int fORMATION_LENGTH = FormationController.FORMATION_LENGTH;
            int num3 = 0;
            int formation_row = 0;
            for (int k = 0; k < teamHeros.Count; k++)
            {
                JsonTree jsonTree = teamHeros[k];
                formation_row = jsonTree.GetInt("formation_row");
                if (formation_row > fORMATION_LENGTH)
                {
                    formation_row = fORMATION_LENGTH;
                }
                formation_row--;
                UIAdjustTeam.FormationPos formationPos2 = m_layout[formation_row, num3++ % 3];
                formationPos2.AddHero(jsonTree);
            }
            formation_row = 0;
            for (; formation_row < fORMATION_LENGTH - 1; formation_row++)
            {
                num3 = 0;
                for (; num3 < 3; num3++)
                {
                    UIAdjustTeam.FormationPos formationPos3;
                    while ((formationPos3 = m_layout[formation_row, num3]).heroList != null && formationPos3.heroList.Count > 1)
                    {
                        JsonTree item = formationPos3.heroList[0];
                        formationPos3.heroList.RemoveAt(0);
                        UIAdjustTeam.FormationPos formationPos4 = m_layout[formation_row + 1, num3];
                        formationPos4.AddHero(item);
                    }
                }
            }
            formation_row = 0;
            for (; formation_row < fORMATION_LENGTH; formation_row++)
            {
                num3 = 0;
                for (; num3 < 3; num3++)
                {
                    int num4 = formation_row * 3 + num3;
                    GameObject gameObject = xMyteam.FindSubObject(num4.ToString());
                    UIAdjustTeam.FormationPos formationPos5 = m_layout[formation_row, num3];
                    if (formationPos5.heroList == null || formationPos5.heroList.Count == 0)
                    {
                        if (gameObject.activeSelf)
                        {
                            XModelPreviewer componentInChildren = gameObject.GetComponentInChildren<XModelPreviewer>();
                            if (componentInChildren != null)
                            {
                                componentInChildren.rttNo = 0;
                            }
                            gameObject.SetActive(value: false);
                        }
                        continue;
                    }
                    gameObject.SetActive(value: true);
                    JsonTree hero = formationPos5.heroList[0];
                    string @string = hero.GetString("id");
                    gameObject.SetListener(delegate
                    {
                        OnClickMyTeamHero(hero);
                    });
                    GameObject previewerObj = GetPreviewerObj(gameObject);
                    XModelPreviewer componentInChildren2 = previewerObj.GetComponentInChildren<XModelPreviewer>();
                    componentInChildren2.rttNo = GetNotUseRttNo(gameObject);
                    componentInChildren2.isCanRotate = false;
                    componentInChildren2.PreviewModel("preview_formation", hero.GetString("res_path"), hero.GetFloat("scale"));
                }
            }
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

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
        XModelPreviewer componentInChildren = go.GetComponentInChildren<XModelPreviewer>();
        if (componentInChildren != null && componentInChildren.rttNo != 0)
        {
            return componentInChildren.rttNo;
        }
        int num = 7;
        for (int i = 1; i <= num; i++)
        {
            bool flag = true;
            int num2 = FormationController.FORMATION_LENGTH * 3;
            for (int j = 0; j < num2; j++)
            {
                GameObject gameObject = xMyteam.FindSubObject(j.ToString());
                if (gameObject.activeSelf)
                {
                    componentInChildren = gameObject.GetComponentInChildren<XModelPreviewer>();
                    if (componentInChildren != null && i == componentInChildren.rttNo)
                    {
                        flag = false;
                        break;
                    }
                }
            }
            if (flag)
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
        if (s_team.Count >= 5)
        {
            ShowTeamMaxTip();
            return;
        }
        s_team.SetSubJsonTree(hero.GetString("uid"), hero);
        xWidget<UILabel>("my_total_combat_power").text = GetTeamCombatPower().ToString();
        UpdateMyTeamPreview();
        if (m_heroUIDVbMap.TryGetValue(hero.GetString("uid"), out XViewBox value))
        {
            value.SetTick(true);
        }
    }

    private void RemoveHeroFromTeam(JsonTree hero)
    {
        s_team.Remove(hero.GetString("uid"));
        xWidget<UILabel>("my_total_combat_power").text = GetTeamCombatPower().ToString();
        UpdateMyTeamPreview();
        if (m_heroUIDVbMap.TryGetValue(hero.GetString("uid"), out XViewBox value))
        {
            value.SetTick(false);
        }
    }

    private bool IsInTeam(JsonTree hero)
    {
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
        string @string = hero.GetString("id");
        foreach (KeyValuePair<string, object> item in s_team)
        {
            JsonTree jsonTree = item.Value as JsonTree;
            if (jsonTree.GetString("id") == @string)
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
        string @string = friendHero.GetString("id");
        string string2 = friendHero.GetString("uid");
        error = string.Empty;
        if (friendHero.GetInt("level") > m_propCtrl.GetInt("level"))
        {
            error = "s_error_hire_level_limit";
            return false;
        }
        int num = 0;
        foreach (KeyValuePair<string, object> item in s_team)
        {
            if (!m_heroCtrl.IsOwnHeroByUID(item.Key) && !IsInHire(item.Key))
            {
                num++;
            }
        }
        if (!IsInHire(string2) && m_hiredFriends.Count + num >= m_hireHeroLimit)
        {
            error = string.Format(Localization.Get("s_error_hire_limit"), m_hireHeroLimit);
            return false;
        }
        return IsCanFight(friendHero, out error);
    }

    private void ShowTeamMaxTip()
    {
        UIMgr.instance.ShowMessage("s_team_max_tip");
    }

    private string GetHeroState(JsonTree hero)
    {
        if (m_heroListState == null)
        {
            return "ok";
        }
        JsonTree subJsonTree = m_heroListState.GetSubJsonTree(hero.GetString("uid"));
        if (subJsonTree == null)
        {
            return "ok";
        }
        if (subJsonTree.GetBool("death"))
        {
            return "death";
        }
        return "ok";
    }

    private bool IsInHire(string uid)
    {
        return FriendController.GetHiredFriendHero(m_hiredFriends, uid) != null;
    }

    private int GetTeamCombatPower()
    {
        int num = 0;
        foreach (KeyValuePair<string, object> item in s_team)
        {
            JsonTree jsonTree = item.Value as JsonTree;
            num += HeroController.GetCombatPower(jsonTree);
        }
        return num;
    }

    public List<JsonTree> GetTeamHeros()
    {
        List<JsonTree> list = new List<JsonTree>();
        if (s_team == null)
        {
            return list;
        }
        foreach (KeyValuePair<string, object> item in s_team)
        {
            list.Add(item.Value as JsonTree);
        }
        FormationController.SortHeros(list);
        return list;
    }

    public static JsonTree GetTeam()
    {
        JsonTree jsonTree = new JsonTree();
        foreach (KeyValuePair<string, object> item in s_team)
        {
            jsonTree.SetSubJsonTree(item.Key, new JsonTree());
        }
        return jsonTree;
    }

    public static JsonTree GetMyTeam()
    {
        JsonTree jsonTree = new JsonTree();
        foreach (KeyValuePair<string, object> item in s_team)
        {
            JsonTree jsonTree2 = item.Value as JsonTree;
            if (!jsonTree2.GetBool("friend_hero"))
            {
                jsonTree.SetSubJsonTree(jsonTree2.GetString("uid"), jsonTree2);
            }
        }
        return jsonTree;
    }

    public static JsonTree GetFriendHeros()
    {
        JsonTree jsonTree = new JsonTree();
        foreach (KeyValuePair<string, object> item in s_team)
        {
            JsonTree jsonTree2 = item.Value as JsonTree;
            if (jsonTree2.GetBool("friend_hero"))
            {
                jsonTree.SetSubJsonTree(jsonTree2.GetString("uid"), jsonTree2);
            }
        }
        return jsonTree;
    }

    public static void ShowAdjustTeamUI(JsonTree team, EventDelegate.Callback okCB, EventDelegate.Callback goNextCB = null)
    {
        ShowAdjustTeamUI(team, null, okCB, goNextCB);
    }

    public static void ShowAdjustTeamUI(JsonTree team, JsonTree herosState, EventDelegate.Callback okCB, EventDelegate.Callback goNextCB)
    {
        JsonTree jsonTree = new JsonTree();
        HeroController heroController = GlobalManager.main_actor.GetHeroController();
        foreach (KeyValuePair<string, object> item in team)
        {
            JsonTree heroByUID = heroController.GetHeroByUID(item.Key);
            jsonTree.SetSubJsonTree(item.Key, heroByUID);
        }
        ShowAdjustTeamUIByHeroList(jsonTree, herosState, null, 0, okCB, goNextCB);
    }

    public static void ShowAdjustTeamUIByHeroList(JsonTree heroList, JsonTree herosState, JsonTree hiredFriends, int hireHeroLimit, EventDelegate.Callback okCB, EventDelegate.Callback goNextCB)
    {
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
        int num = e1.GetInt("level");
        int num2 = e2.GetInt("level");
        return -num.CompareTo(num2);
    }

    private int CompareFriendHeros(JsonTree a, JsonTree b)
    {
        JsonTree friendHero = m_friendCtrl.GetFriendHero(a);
        JsonTree friendHero2 = m_friendCtrl.GetFriendHero(b);
        int combatPower = HeroController.GetCombatPower(friendHero);
        int combatPower2 = HeroController.GetCombatPower(friendHero2);
        if (combatPower > combatPower2)
        {
            return -1;
        }
        return (combatPower < combatPower2) ? 1 : 0;
    }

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
