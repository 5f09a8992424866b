/*
 * Shows a battle tutorial line spoken by one hero. The config's camp chooses the own-side slot
 * ("1") or the enemy-side slot. The hero comes from hero_id, or else from the first filled
 * formation slot of that side, and its model, name and the words are shown. When
 * is_show_hero_intro is set, a tip card with name, quality, role, talent and description slides in
 * on the side opposite the speaker. The next button, or the next frame in test mode, closes the
 * dialog and then invokes the callback. If no hero can be found, the dialog closes at once.
 */
using UnityEngine;

public class UIGuideHeroDialog : XUI {
    JsonTree m_cfg;
    CsCallbackFunc m_cb;
    
    UIGuideHeroDialog()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        m_cfg = e.ps.GetSubJsonTree("cfg");
        m_cb = e.ps.GetObject("cb") as CsCallbackFunc;
        UpdateUI();

        if (TestManager.instance.isTesting)
        {
            GlobalManager.instance.NextFrame((XEvent xe) =>
            {
                ClickCallBack();
            });
        }
    }

    void UpdateUI()
    {
        string camp = m_cfg.GetString("camp");
        
        GameObject myPreview = gameObject.FindSubObjectRecursive("MyHero");
        GameObject myHeroName = gameObject.FindSubObjectRecursive("MyHeroName");
        GameObject enemyPreview = gameObject.FindSubObjectRecursive("EnemyHero");
        GameObject enemyHeroName = gameObject.FindSubObjectRecursive("EnemyHeroName");
        GameObject nexBtn = gameObject.FindSubObjectRecursive("NextBtn");
        nexBtn.SetListener(()=>
        {
            ClickCallBack();
        });

        // All four slots start hidden so only the chosen side's pair appears. Any camp value other
        // than "1", including an empty one, is treated as the enemy side.
        myPreview.SetActive(false);
        myHeroName.SetActive(false);
        enemyHeroName.SetActive(false);
        enemyPreview.SetActive(false);

        if (camp == "1")
        {
            UpdateHeroInfo(myPreview, myHeroName, camp);
        }
        else
        {
            UpdateHeroInfo(enemyPreview, enemyHeroName, camp);
        }

        gameObject.GetWidget<UILabel>("Words").SetTextKey(m_cfg.GetString("words"));
    }
    
    void UpdateHeroInfo(GameObject preview, GameObject heroName, string camp)
    {
        preview.SetActive(true);
        heroName.SetActive(true);
        BattleState bs = GlobalManager.instance.currentBattleState;
        string heroId = m_cfg.GetString("hero_id");
        // With no explicit hero_id, the hero is taken from the formation of the side that is
        // speaking.
        if (string.IsNullOrEmpty(heroId))
        {
            FormationController fc;
            if (camp == "1")
            {
                fc = bs.aPlayerFormation;
            }
            else
            {
                fc = bs.bPlayerFormation;
            }

            // Formation slots may be null. The first non-null slot supplies the id, so an empty
            // formation leaves heroId empty.
            foreach (GameObject go in fc)
            {
                if (go != null)
                {
                    heroId = go.GetPropController().GetString("id");
                    break;
                }
            }
        }

        if (string.IsNullOrEmpty(heroId))
        {
            // With no hero, the dialog closes and the callback fires right away; the return skips
            // the model and tip setup.
            ClickCallBack();
            return;
        }

        JsonTree heroCfg = ConfigManager.GetConfig("object").GetSubJsonTree(heroId);
        string resPath = heroCfg.GetString("res_path");
        preview.SetActive(true);
        XModelPreviewer previewer = preview.GetComponent<XModelPreviewer>();
        previewer.rttNo = 2;
        string heroAnimationId = m_cfg.GetString("action_id");
        // Without action_id, the previewer keeps whatever prefixAnimName it already had.
        if (!string.IsNullOrEmpty(heroAnimationId))
        {
            previewer.prefixAnimName = heroAnimationId;
        }
        
        previewer.PreviewModel(resPath, heroCfg.GetFloat("scale"));
        heroName.SetActive(true);
        heroName.GetComponentInChildren<UILabel>().SetTextKey(heroCfg.GetString("name"));
        
        ShowTipPanel(heroId, camp, m_cfg.GetBool("is_show_hero_intro"));
    }

    void ShowTipPanel(string heroID, string camp, bool isShow)
    {
        GameObject heroCardTip = gameObject.FindSubObjectRecursive("TipPanel");
        heroCardTip.SetActive(isShow);
        if (!isShow)
        {
            return;
        }

        JsonTree configHero = ConfigManager.GetConfig("object").GetSubJsonTree(heroID);
        // The static config is the starting point. For the own side, the player's owned hero
        // record replaces it when a hero controller exists, so quality and the other fields come
        // from that record.
        if (camp == "1")
        {
            GameObject player = GlobalManager.instance.currentBattleState.GetAPlayer();
            HeroController heroCtrl = player.GetHeroController();
            if (heroCtrl != null)
            {
                configHero = heroCtrl.GetHeroByID(heroID);
            }
        }
        
        string campType = Localization.Get("s_corps_tianzai");
        // The own-side camp label falls back to a localized text and is replaced by the main
        // actor's name when one exists.
        if (GlobalManager.main_actor != null)
        {
            campType = GlobalManager.main_actor.GetPropController().GetString("name");
        }
        string campEnemy = Localization.Get("s_corps_wangling");

        UILabel camp_ui = heroCardTip.GetWidget<UILabel>("name");
        int qualityLevel = 1;
        // A non-newbie hero record uses its quality field directly. Any other record maps
        // quality_level_show through QualityLevelToQuality and takes that tree's quality.
        if (configHero.GetString("type") == "hero" && !configHero.GetBool("newbie_flag"))
        {
            qualityLevel = configHero.GetInt("quality");
        }
        else
        {
            JsonTree quality = HeroController.QualityLevelToQuality(configHero.GetInt("quality_level_show"));
            qualityLevel = quality.GetInt("quality");;
        }
        Color color = XColorTable.QualityToColor(qualityLevel);
        string bbColor = XColorTable.ColorToBBCode(color);

        // bbColor opens a colour code and "[-]" closes it, so only the first name and the quality
        // text are tinted, not the "(name2)" suffix.
        string heroName = bbColor + Localization.Get(configHero.GetString("name")) + "[-]";
        string heroName2 = Localization.Get(configHero.GetString("name2"));
        camp_ui.text = heroName + "(" + heroName2 + ")";
        heroCardTip.GetWidget<UILabel>("HeroQuality").text = bbColor + HeroController.QualityToName(qualityLevel) + "[-]";
        heroCardTip.GetWidget<UILabel>("position_desc").SetTextKey(configHero.GetString("position_desc"));
        heroCardTip.GetWidget<UISprite>("icon_talent").SetSpriteName(HeroController.GetTalentSpriteName(configHero));
        heroCardTip.GetWidget<UILabel>("desc").SetTextKey(configHero.GetString("desc"));
        XViewBox vb = heroCardTip.GetWidget<XViewBox>("vb");
        vb.showTip = false;
        vb.SetHero(configHero);

        //移动插入动画//////////移动
        GameObject LeftTipPos = gameObject.FindSubObjectRecursive("LeftTipPos");
        GameObject RightTipPos = gameObject.FindSubObjectRecursive("RightTipPos");
       
        Vector3 endpos;
        UIMgr.UISlideType type;
        // The own-side card is placed at the right anchor and slides right to left; the enemy card
        // is placed at the left anchor and slides left to right. The camp label is filled to
        // match.
        if (camp == "1")
        {
            endpos = RightTipPos.GetPosition();
            type = UIMgr.UISlideType.RIGHT_TO_LEFT;
            heroCardTip.GetWidget<UILabel>("camp").text = campType;
        }
        else
        {
            endpos = LeftTipPos.GetPosition();
            type = UIMgr.UISlideType.LEFT_TO_RIGHT;
            heroCardTip.GetWidget<UILabel>("camp").text = campEnemy;
        }
        heroCardTip.SetPosition(endpos);
        // Nothing needs to happen when the slide finishes, so an empty completion is passed.
        UIMgr.SlideOutEffect(heroCardTip, type,()=>{});
    }

    void ClickCallBack()
    {
        CloseUI();
        if (m_cb != null)
        {
            m_cb.Invoke(XEvent.Empty);
        }
    }

    /// <summary>
    /// The payload keys "cfg" and "cb" are the ones OnShow reads back.
    /// </summary>
    public static void Say(JsonTree cfg, CsCallbackFunc cb)
    {
        UIMgr.instance.ShowUI("HeroDialogUI", JsonTree.Create("cfg", cfg, "cb", cb));
    }

    [ContextMenu("Test")]
    void Test()
    {
        // No camp is given, so camp is not "1" and the enemy-side slot shows hero 100.
        Say(JsonTree.Create("hero_id", "100", "words", "xxxx"), (XEvent e) => { Debug.Log("dialog finish"); });
    }
}
