/*
 * Small tip panel for "stamina" or "energy". It shows the time until the next restore, purchases
 * used against the maximum, and a description that changes once the value is full. Show and Close
 * are the static entry points, and Show passes the type and a screen position in the params. Any
 * other type skips the switch and only moves the panel.
 */
using System;
using UnityEngine;

public class UIStaminaTip : XUI
{
	string m_type;

    public UIStaminaTip()
    {
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent ev)
    {

        try
        {
            PropController propCtrl = GlobalManager.main_actor.GetPropController();

			MainActorController mainActorCtrl = GlobalManager.main_actor.GetMainActorController();

            base.OnShow(ev);

			m_type = ev.ps.GetString("type");
			// Show stores the position as a boxed Vector2. A value of another type makes this cast
			// throw, and the catch below logs it.
			Vector2 pos = (Vector2)ev.ps.GetObject("pos");

			switch (m_type)
			{
			case "stamina":
				{
					// The countdown reads the remaining seconds under the same key as the tip
					// type.
					NGUIEx.GetWidget<XCountdown>(xSubObject("restore_time"), "Value").StartCountdown(GlobalManager.main_actor.GetPropertyCDController().GetRemainingSeconds(m_type), XCountdown.MODE.M_S);
					NGUIEx.GetWidget<UILabel>(xSubObject("buy_times"), "Value").text = mainActorCtrl.buy_stamina_times + "/" + mainActorCtrl.max_buy_stamina_times;

					// The comparison uses ">=", so values above the maximum also get the full
					// description.
					if (mainActorCtrl.stamina >= mainActorCtrl.maxStamina)
					{
						xLabel("desc").text = Localization.Get("s_stamina_tip_full_desc");
					}
					else
					{
						xLabel("desc").text = Localization.Get("s_stamina_tip_desc");
					}
				}
				break;
			case "energy":
				{
					NGUIEx.GetWidget<XCountdown>(xSubObject("restore_time"), "Value").StartCountdown(GlobalManager.main_actor.GetPropertyCDController().GetRemainingSeconds(m_type), XCountdown.MODE.M_S);
					NGUIEx.GetWidget<UILabel>(xSubObject("buy_times"), "Value").text = mainActorCtrl.buy_energy_times + "/" + mainActorCtrl.max_buy_energy_times;

					if (mainActorCtrl.energy >= mainActorCtrl.maxEnergy)
					{
						xLabel("desc").text = Localization.Get("s_energy_tip_full_desc");
					}
					else
					{
						xLabel("desc").text = Localization.Get("s_energy_tip_desc");
					}
				}
				break;
			}

			// Runs after the switch, so the panel is placed even when the type matches no case.
			MoveTo(pos);
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

	public static void Show(Vector2 pos, string type)
	{
		UIMgr.instance.ShowUI("StaminaTipUI", JsonTree.Create("type", type, "pos", pos));
	}

	public static void Close()
	{
		UIMgr.instance.CloseUI("StaminaTipUI");
	}
}
