/*
 * Shows the skill window for one hero: a skill point bar with a restore countdown, and a list with
 * one panel per skill. OnShow takes the hero from the event parameters, caches the main actor's
 * controllers, clears the per-skill click counter and re-renders skill points whenever properties
 * change. Each skill row shows the upgrade panel if the skill is active, with its costs or soul
 * equip requirement, or else the activation panel, where points are added one at a time. After
 * three single adds on one skill, a bulk-add button can appear. A finished upgrade redraws the
 * whole window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class UISkill : XUI
{
    UISkill()
    {
        mutexGroup = "Hero";
    }
    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        m_hero = e.ps;
        m_master = GlobalManager.main_actor;
        m_psCtrl = GlobalManager.main_actor.GetPropController();
        m_skillCtrl = m_master.GetSkillController();
        // Click counts last only for this opening, so after a reopen the bulk-add button needs
        // three new single adds.
        m_skillBtnClickCount.Clear();
        // Property changes refresh only the point display; the skill list is not rebuilt here.
        m_psCtrl.SetPropertyChangeEventListener("refresh", this, (ev) =>
        {
            UpdateSkillPoints();
        });
        UpdateUI();
    }
    void UpdateUI()
    {
        try
        {
            UpdateSkillPoints();
            UpdateSkillsPanel();
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }
    void UpdateSkillPoints()
    {
        var skillPoint = m_psCtrl.GetInt("skill_points");
        var maxSkillPoint = m_psCtrl.GetInt("max_skill_points");
        xLabel("skill_points").text = skillPoint + "/" + maxSkillPoint;
        // Float division gives the bar's fill; for example, 30 of 120 points fills a quarter.
        xWidget<UISlider>("skill_points_progress").value = (float)skillPoint / maxSkillPoint;
        var seconds = m_master.GetPropertyCDController().GetRemainingSeconds("skill_points");
        // The countdown restarts with the remaining restore time on every refresh and is shown as
        // minutes and seconds.
        xWidget<XCountdown>("restore_time").StartCountdown(seconds, XCountdown.MODE.M_S);
    }
    void UpdateSkillsPanel()
    {
        var List = xWidget<XList>("skill_list");
        var skills = m_skillCtrl.GetSkillList(m_hero);
        List.Resize(skills.Count);
        // Rows are reused, so the name colour and both activation panels are set on every pass.
        for (int i = 0; i < List.count; ++i)
        {
            var item = List[i];
            var skill = skills[i];
            var level = skill.GetInt("level");
            var viewBox = item.GetWidget<XViewBox>("skill_vb");
            viewBox.SetSkill(skill);
            var hadActivate = skill.GetBool("usable");
            viewBox.SetGray(!hadActivate);
            var label = item.GetWidget<UILabel>("name");
            string name = Localization.Get(skill.GetString("name"));
            var skillAttr = skill.GetEnum<SKILL_ATTRIBUTE>("skill_attr");
            if (skillAttr == SKILL_ATTRIBUTE.MAGICAL)
            {
                name += Localization.Get("s_skill_attr_magical");
            }
            else if (skillAttr == SKILL_ATTRIBUTE.PHYSICAL)
            {
                name += Localization.Get("s_skill_attr_physical");
            }
            else
            {
                // An unknown attribute is logged, but the row still shows the name without a
                // suffix.
                GlobalManager.LogException(new Exception("unknown skill attr skill id:" + skill.GetString("id")));
            }
            label.text = name;
            if (hadActivate)
            {
                var skillQualityConfig = SkillController.GetSkillQualityConfig(skill);
                label.color = XColorTable.QualityToColor(skillQualityConfig.GetInt("quality"));
            }
            else
            {
                label.color = XColorTable.NameToColor("gray");
            }
            var hadActivatePanel = item.gameObject.FindSubObject("HadActivate");
            var notActivatePanel = item.gameObject.FindSubObject("NotActivate");
            hadActivatePanel.SetActive(hadActivate);
            notActivatePanel.SetActive(!hadActivate);                
            if (hadActivate)
            {
                UpdateHadActivatePanel(skill, hadActivatePanel);
            }
            else
            {
                UpdateNotActivatePanel(skill, notActivatePanel);
            }
        }
    }
    void UpdateHadActivatePanel(JsonTree skill, GameObject panel)
    {
        var seCtrl = GlobalManager.main_actor.GetSoulEquipController();
        var skillQualityCfg = SkillController.GetSkillQualityConfig(skill);
        var index = skill.GetInt("level");
        // The displayed level counts from the start of the quality tier, so level 12 in a tier
        // starting at 10 shows Lv.3.
        var showLv = index - skillQualityCfg.GetInt("start_level") + 1;
        panel.GetWidget<UILabel>("level").text = "Lv." + showLv;
        bool reachMaxLevel = false;
        bool seCanUpgrade = false;
        // reachMaxLevel means the last level of the current quality tier, which is not necessarily
        // the skill's final level.
        reachMaxLevel = index == skillQualityCfg.GetInt("end_level");
        // show can upgrade panel or not
        var canAddObj = panel.FindSubObject("CanAdd");
        var canNotAddObj = panel.FindSubObject("CanNotAdd");
        if (reachMaxLevel)
        {
            var nextSkillQualityCfg = SkillController.GetSkillNextQualityCfg(skill);
            // When there is no next tier, only the max-level tip shows and no costs are set.
            if (nextSkillQualityCfg == null)
            {
                canNotAddObj.SetActive(true);
                canNotAddObj.FindSubObject("UpgradeSoulEquipQuality").SetActive(false);
                canNotAddObj.FindSubObject("MaxLevelTips").SetActive(true);
                canAddObj.SetActive(false);
                return;
            }
            var seInfo = m_skillCtrl.GetUpgradeNeededSoulEquipInfo(m_hero, skill);
            var seId = seInfo.GetString("soul_equip_id");
            var needSeLv = seInfo.GetInt("star_level");
            // An empty soul equip id means the next tier needs no soul equip.
            if (string.IsNullOrEmpty(seId))
            {
                seCanUpgrade = true;
            }
            else
            {
                var se = SoulEquipController.GetSoulEquip(m_hero, seId);
                seCanUpgrade = SoulEquipController.GetSoulEquipStarLevel(se) >= needSeLv;
            }
            if (!seCanUpgrade)
            {
                canAddObj.SetActive(false);
                canNotAddObj.SetActive(true);
                canNotAddObj.FindSubObject("MaxLevelTips").SetActive(false);
                var seObj = SoulEquipController.GetSoulEquip(m_hero, seId);
                var upgradePanel = canNotAddObj.FindSubObject("UpgradeSoulEquipQuality");
                upgradePanel.SetActive(true);
                var viewBox = upgradePanel.GetComponentInChildren<XViewBox>();
                viewBox.showTip = true;
                viewBox.SetSoulEquip(seObj, false, needSeLv);
                viewBox.SetSoulEquipStarLevel(needSeLv);
                upgradePanel.GetWidget<UILabel>("title").text = string.Format(Localization.Get("s_skill_upgrade_need"), XColorTable.QualityToName(nextSkillQualityCfg.GetInt("quality")));
                return;
            }
        }
        // Reached when the level is below the tier's end level or when the soul equip requirement
        // is met.
        canNotAddObj.SetActive(false);
        canAddObj.SetActive(true);
        // Costs come from the skill_levelup config keyed by the current level.
        var levelUpCfg = ConfigManager.GetConfig("skill_levelup", index);
        int needMoney = levelUpCfg.GetInt("need_money");
        int needSkillPoints = levelUpCfg.GetInt("need_skill_points");
        var needMoneyWidget = canAddObj.GetWidget<XMoneyNeed>("need_money");
        needMoneyWidget.SetMoneyCount(needMoney);
        var needSkillPointsWidget = canAddObj.GetWidget<XMoneyNeed>("need_skill_points");
        needSkillPointsWidget.SetMoneyCount("skill_points", needSkillPoints);
        canAddObj.FindSubObject("level_up").SetActive(true);
        var levelUpBtn = panel.GetWidget<UIButton>("level_up");
        levelUpBtn.SetListener(() =>
        {
            // At click time, the live money and points are checked against costs captured when the
            // panel was built. A money shortage is handled before a point shortage.
            if (m_psCtrl.GetInt("money") < needMoney)
            {
                UIMgr.instance.ShowMessageBox("s_not_enough_money_make_sure_buy_money", MessageBoxMode.OK_CANCEL, data =>
                {
                    // Only btnIndex 1 opens the money purchase.
                    if (data.GetInt("btnIndex") == 1)
                    {
                        UIBuyMoney.Show();
                    }
                });
            }
            else if (m_psCtrl.GetInt("skill_points") < needSkillPoints)
            {
                m_skillCtrl.BuySkillPoints();
            }
            else
            {
                m_skillCtrl.UpgradeSkill(m_hero.GetString("uid"), skill.GetString("id"), () =>
                {
                    UIFlowTip.FlowTip(panel.transform.position, TagParser.instance.ParseSkillDesc(skill, Localization.Get(skill.GetString("levelup_desc"))), "flow_tip", "sound/ui_skill_upgrade");
                    // The window may have closed while the upgrade was pending, so it is redrawn
                    // only if still active.
                    if (IsActive())
                    {
                        UpdateUI();
                    }
                });
            }
        });
    }
    void UpdateNotActivatePanel(JsonTree skill, GameObject panel)
    {
        var skillID = skill.GetString("id");
        GameObject canAddObj = panel.FindSubObject("CanAdd");
        GameObject canNotAddObj = panel.FindSubObject("CanNotAdd");
        var needLevel = skill.GetInt("activate_level");
        var needPoints = skill.GetInt("activate_need_point");
        var canAddActivatePoint = m_skillCtrl.IsSkillCanAddActivatePoint(m_hero, skill);
        canAddObj.SetActive(canAddActivatePoint);
        canNotAddObj.SetActive(!canAddActivatePoint);
        if (canAddActivatePoint)
        {
            var addPoints = skill.GetInt("activate_skill_point");
            var slideBar = canAddObj.GetComponentInChildren<XSmoothSlideBar>();
            // The bar shows progress toward activation; for example, 3 of 10 points gives 0.3.
            slideBar.SetTargetValue((float)addPoints / needPoints);
            slideBar.SetText(addPoints.ToString() + "/" + needPoints.ToString());
            var addPointBtn = canAddObj.FindSubObject("AddPoint");
            addPointBtn.SetListener(() =>
            {
                // With no skill points left, a click starts a point purchase instead of adding.
                if (m_psCtrl.GetInt("skill_points") < 1)
                {
                    m_skillCtrl.BuySkillPoints();
                }
                else
                {
                    m_skillCtrl.AddActivateSkillPoint(m_hero, skill, 1);
                    // Counts single adds per skill id. The count is read only when this panel is
                    // built again through UpdateActivateSkillPointMaxBtn.
                    m_skillBtnClickCount.AddInt(skillID, 1);
                }
            });
            UpdateActivateSkillPointMaxBtn(canAddObj, skill);
        }
        else
        {
            var labelTips = canNotAddObj.GetWidget<UILabel>("Tips");
            // A level shortfall takes priority; otherwise the s_activate_last_skill text is shown.
            if (needLevel > m_hero.GetInt("level"))
            {
                labelTips.text = string.Format(Localization.Get("s_n_level_can_activate_skill"), needLevel);
            }
            else
            {
                labelTips.SetTextKey("s_activate_last_skill");
            }
        }
    }
    void UpdateActivateSkillPointMaxBtn(GameObject panel, JsonTree skill)
    {
        var maxBtn = panel.FindSubObject("AddPointMax");
        var skillId = skill.GetString("id");
        var clickCount = m_skillBtnClickCount.GetInt(skillId);
        // The button stays hidden until this skill has had at least three single adds.
        if (clickCount < 3)
        {
            maxBtn.SetActive(false);
            return;
        }
        var needPoints = skill.GetInt("activate_need_point");
        var curPoints = skill.GetInt("activate_skill_point");
        var hadSkillPoint = m_psCtrl.GetInt("skill_points");
        // The amount is the smaller of the points owned and the points still missing, so owning 5
        // with 7 of 10 added gives 3. Below 2 the button stays hidden.
        var canAddSkillPoint = Mathf.Min(hadSkillPoint, needPoints - curPoints);
        if (canAddSkillPoint < 2)
        {
            maxBtn.SetActive(false);
            return;
        }
        maxBtn.SetActive(true);
        maxBtn.SetListener(() =>
        {
            UIMgr.instance.ShowOKCancelMessageBox(string.Format(Localization.Get("s_add_activate_skill_point_prompt"), canAddSkillPoint), () =>
            {
                // canAddSkillPoint was fixed when the button was set up and is not recomputed on
                // confirm.
                m_skillCtrl.AddActivateSkillPoint(m_hero, skill, canAddSkillPoint);
            }, null);
        });
    }
    JsonTree m_hero;
    GameObject m_master;
    PropController m_psCtrl;
    SkillController m_skillCtrl;
    /// <summary>
    /// Maps each skill id to its number of single adds during this opening.
    /// </summary>
    JsonTree m_skillBtnClickCount = new JsonTree();
}
