/*
 * Keeps a resource bar in step with the main actor's energy, money, diamond and stamina. Start
 * wires the taps: the stamina and energy bars call buy methods on the stored actor controller,
 * holding their number areas shows a tip until release, and the money and diamond bars open their
 * purchase screens. UpdateUI fetches the controllers, subscribes to changes of the four properties
 * and renders. It has to run before a stamina or energy tap, because it is what sets m_actorCtrl.
 * Each render compares against the last shown values, so only increases count up and play a sound.
 */
using System;
using UnityEngine;
public class XResourceBar : XUIBehaviour
{
	private XResourceBar()
	{
	}

	void Start()
	{
		try
		{
			NGUIEx.SetListener(xButton("StaminaBar"), delegate()
			{
				m_actorCtrl.BuyStamina();
			});

			// Press shows the tip and release closes it, so the tip is visible only while the area
			// is held.
			UIEventListener.Get(xSubObject("StaminaBar").FindSubObject("num_area")).onPress = delegate(GameObject go, bool isPressed)
			{
				if (isPressed)
				{
					UIStaminaTip.Show(UIMgr.GetTipPopPosition(UIWidget.Pivot.Bottom), "stamina");
				}
				else
				{
					UIStaminaTip.Close();
				}
			};

			NGUIEx.SetListener(xButton("EnergyBar"), delegate()
			{
				m_actorCtrl.BuyEnergy();
			});

			UIEventListener.Get(xSubObject("EnergyBar").FindSubObject("num_area")).onPress = delegate(GameObject go, bool isPressed)
			{
				if (isPressed)
				{
					UIStaminaTip.Show(UIMgr.GetTipPopPosition(UIWidget.Pivot.Bottom), "energy");
				}
				else
				{
					UIStaminaTip.Close();
				}
			};

			NGUIEx.SetListener(xButton("MoneyBar"), delegate()
				{
					UIBuyMoney.Show();
				});

			UIEventListener.Get(xSubObject("MoneyBar")).onPress = delegate(GameObject go, bool isPressed)
				{
					UIBuyMoney.Show();
				};

			UIEventListener.Get(xSubObject("DiamondBar")).onPress = delegate(GameObject go, bool isPressed)
				{
					UIRechargeShop.Show();
				};

			NGUIEx.SetListener(xButton("DiamondBar"), delegate()
				{
					UIRechargeShop.Show();
				});
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}

	public void UpdateUI()
	{
		try
		{
			m_psCtrl = GlobalManager.main_actor.GetPropController();
			m_actorCtrl = GlobalManager.main_actor.GetMainActorController();
			// A change to any of the four properties re-renders all four bars; SetResourceValue
			// compares each bar on its own, so unchanged bars just rewrite their text.
			m_psCtrl.SetPropertyChangeEventListener("energy", this, e => {
					UpdateInfo();								
				});

			m_psCtrl.SetPropertyChangeEventListener("money", this, e =>
				{
					UpdateInfo();							
				});
			
			m_psCtrl.SetPropertyChangeEventListener("diamond", this, e =>
				{
					UpdateInfo();							
				});
			
			m_psCtrl.SetPropertyChangeEventListener("stamina", this, e =>
				{
					UpdateInfo();							
				});

			MainActorController mac = GlobalManager.main_actor.GetMainActorController();

			// Seeding the last-shown values with the current ones makes the first UpdateInfo see
			// no change, so the labels are set directly, with no counting or sound.
			m_money = mac.money;
			m_diamond = mac.diamond;
			m_energy = mac.energy;
			m_stamina = mac.stamina;

			UpdateInfo();
		}
		catch(Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}

	private void UpdateInfo()
	{
		MainActorController mac = GlobalManager.main_actor.GetMainActorController();

		SetResourceValue("EnergyBar", ref m_energy, mac.energy, mac.maxEnergy);
		SetResourceValue("MoneyBar", ref m_money, mac.money);
		SetResourceValue("DiamondBar", ref m_diamond, mac.diamond);
		SetResourceValue("StaminaBar", ref m_stamina, mac.stamina, mac.maxStamina);
	}

	/// <summary>
	/// A maxValue at or below zero (default -1) means no "/max" suffix. With maxEnergy 120 and
	/// energy rising from 20 to 30, the counter runs from 20 to 30 over 0.5 s with "/120" appended
	/// and the energy sound plays. A drop to 15 writes "15/120" at once. In both cases the label's
	/// scale pulses.
	/// </summary>
	private void SetResourceValue(string uiwidgetName, ref int oldValue, int curValue, int maxValue = -1)
	{
		string after_string = string.Empty;

		if (maxValue > 0)
		{
			after_string = "/" + maxValue.ToString();
		}

		if (curValue != oldValue)
		{
			UIMgr.ShowUIWidgetScaleAnimation(xLabel(uiwidgetName).gameObject, 1.5f, 0.5f);
			XCounter counter = xWidget<XCounter>(uiwidgetName);

			if (curValue > oldValue)
			{
				counter.after_string = after_string;
				counter.StartCount(oldValue, curValue, 0.5f);

				if (uiwidgetName ==  "MoneyBar")
				{
					UIMgr.instance.PlaySound("sound/ui_coin_change");
				}
				else if (uiwidgetName == "DiamondBar")
				{
					UIMgr.instance.PlaySound("sound/ui_diamond_change");
				}
				else if (uiwidgetName == "StaminaBar")
				{
					UIMgr.instance.PlaySound("sound/ui_stamina_change");
				}
				else if (uiwidgetName == "EnergyBar")
				{
					UIMgr.instance.PlaySound("sound/ui_energy_change");
				}
			}
			else
			{
				xLabel(uiwidgetName).text = curValue.ToString() + after_string;
			}
		}
		else
		{
			xLabel(uiwidgetName).text = curValue.ToString() + after_string;
		}
		// Writing back through ref keeps the field equal to what is now displayed, which is the
		// baseline for the next comparison.
		oldValue = curValue;
	}

	/// <summary>
	/// Last values shown on each bar, used only to tell rises and drops apart.
	/// </summary>
	private int m_money;
	private int m_diamond;
	private int m_stamina;
	private int m_energy;

	private PropController m_psCtrl;
	private MainActorController m_actorCtrl;
}
