/*
 * Shows the player's level-up summary, with before and after values for player level, hero level
 * cap, stamina cap and stamina. The values come from the lastLevel and curLevel show parameters,
 * their actor_grow configs and the player's current stamina. The panel closes on any screen click.
 */
using UnityEngine;
using System;

public class UILevelUp : XUI
{
    private UILevelUp()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
        m_clickThrough = true;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
		UIMgr.instance.PlaySound("sound/ui_actor_level_up");
		
        base.OnShow(e);
        PropController pc = GlobalManager.main_actor.GetPropController();
        try
        {
            int lastLevel = e.ps.GetInt("lastLevel");
            int curLevel = e.ps.GetInt("curLevel");
            setTextInfo(gameObject.FindSubObjectRecursive("ActorLevel"), lastLevel.ToString(), curLevel.ToString());

            JsonTree lastGrowCfg = ConfigManager.GetConfig("actor_grow", lastLevel);
            JsonTree curGrowCfg = ConfigManager.GetConfig("actor_grow", curLevel);
            
            string lastHeroLLimit = lastGrowCfg.GetString("max_hero_level");
            string curHeroLLimit = curGrowCfg.GetString("max_hero_level");
            setTextInfo(gameObject.FindSubObjectRecursive("HeroLevelLimit"), lastHeroLLimit, curHeroLLimit);

            string lastStaminaLimit = lastGrowCfg.GetString("max_stamina");
            string curStaminaLimit = curGrowCfg.GetString("max_stamina");
            setTextInfo(gameObject.FindSubObjectRecursive("StaminaLimit"), lastStaminaLimit, curStaminaLimit);

            int curStamina = pc.GetInt("stamina");
            // The earlier stamina is found by subtracting the last level's stamina_recover from
            // the current stamina; 80 with a recover of 20 shows 60 to 80.
            int lastStamina = curStamina - lastGrowCfg.GetInt("stamina_recover");
            setTextInfo(gameObject.FindSubObjectRecursive("Stamina"), lastStamina.ToString(), curStamina.ToString());
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
       
	}

    /// <summary>
    /// Each group needs children named lastValue and curValue that carry UILabels.
    /// </summary>
    void setTextInfo(GameObject group, string lastValue, string curValue)
    {
        group.FindSubObject("lastValue").GetComponent<UILabel>().text = lastValue;
        group.FindSubObject("curValue").GetComponent<UILabel>().text = curValue;
    }

    protected override void OnClickScreen()
    {
        CloseUI();
    }
}
