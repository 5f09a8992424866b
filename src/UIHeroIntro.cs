/*
 * Introduces a hero the player has not activated yet: 3D model, name coloured by quality, position
 * texts, talent bars and collection progress for the hero's activation item. OnShow stores the
 * hero tree and runs the three update steps in order; UIHeroList opens this view through Show when
 * an unowned hero is tapped. Activation is offered only once the owned item count reaches the
 * required count, and any tap on the screen closes the view.
 */
using System;
using UnityEngine;

public class UIHeroIntro : XUI
{
    private JsonTree m_hero;
    private XModelPreviewer m_modelPreviewer;

    private UIHeroIntro()
    {
        animationMode = XUI.ANIMATION_MODE.NONE;
    }

    protected override void OnStart()
    {
        try
        {
            base.OnStart();

            m_modelPreviewer = xWidget<XModelPreviewer>("ModelPreviewer");
            m_modelPreviewer.rttNo = 1;
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    protected override void OnShow(XEvent e)
    {
        try
        {
            base.OnShow(e);

            m_hero = e.ps;

            UpdateName();
            UpdatePosition();
            UpdateStone();
        }
        catch (Exception ee)
        {
            GlobalManager.LogException(ee);
        }
    }

    private void UpdateName()
    {
        // The prefix animation name is set before PreviewModel is called; scale defaults to 1 when
        // the hero has none.
        m_modelPreviewer.prefixAnimName = "Win";
        m_modelPreviewer.PreviewModel(m_hero.GetString("res_path"), m_hero.GetFloat("scale", 1f));
        UILabel hero_name = xLabel("HeroName");
        NGUIEx.SetTextKey(hero_name, m_hero.GetString("name"));
        hero_name.color = XColorTable.QualityToColor(m_hero.GetInt("quality"));
    }

    private void UpdatePosition()
    {
        try
        {
            // 武将定位
            NGUIEx.SetTextKey(xLabel("position_desc"), m_hero.GetString("position_desc"));
            NGUIEx.SetTextKey(xLabel("hero_intro"), m_hero.GetString("desc"));

            xWidget<XSmoothSlideBar>("Magical").SetTargetValue(m_hero.GetFloat("magical_talent"));
            xWidget<XSmoothSlideBar>("Physical").SetTargetValue(m_hero.GetFloat("physical_talent"));
            xWidget<XSmoothSlideBar>("Life").SetTargetValue(m_hero.GetFloat("life_talent"));
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    private void UpdateStone()
    {
        // 收集进度
        ItemController itemCtrl = GlobalManager.main_actor.GetItemController();
        int stone_count = itemCtrl.GetItemCount(m_hero.GetString("activate_item_id"));
        int need_count = m_hero.GetInt("activate_item_count");
        xLabel("gather_progress").text = stone_count + "/" + need_count;
        // Float division gives the slider fill, so 15 of 30 stones fills it halfway; a required
        // count of zero gives Infinity or NaN rather than throwing.
        xWidget<UISlider>("gather_progress").value = (float)stone_count / (float)need_count;

        if (stone_count >= need_count)
        {
            UIButton activate_hero_btn = xButton("activate_hero");
            activate_hero_btn.isEnabled = true;

            NGUIEx.SetListener(activate_hero_btn, delegate()
                {
                    // Activation is requested through the hero controller and the view closes
                    // right after, without waiting for a result.
                    GlobalManager.main_actor.GetHeroController().ActivateHero(m_hero.GetString("id"));
                    CloseUI();
                }
            );
        }
        else
        {
            UIButton activate_hero_btn = xButton("activate_hero");
            activate_hero_btn.isEnabled = false;
        }

        // 获得的途径

        NGUIEx.SetListener(xButton("gather_method"),
            delegate()
            {
                // The gather-method button is wired regardless of progress and opens the output
                // sources of the activation item.
                UIItemOutput.ShowItemOutputUI(m_hero.GetString("activate_item_id"));
            }
        );
    }

    public static void Show(JsonTree hero)
    {
        UIMgr.instance.ShowUI("HeroIntroUI", hero);
    }

    protected override void OnClickScreen()
    {
        base.OnClickScreen();

        // Any click on the screen closes this view after the base handling runs.
        CloseUI();
    }
}
