/*
 * Shows a required amount of some currency. Each frame it colours the "value" label red while the
 * main actor's property named by moneyType is below needCount, and white otherwise. SetMoneyCount
 * sets the type and amount and writes the amount into the first child label.
 */
using UnityEngine;

public class XMoneyNeed : XUIBehaviour
{
	int m_needCount = 0;
	string m_moneyType = "money";

	public XMoneyNeed ()
	{
	}

	protected override void OnStart ()
	{
		base.OnStart ();   
	}

	public string moneyType {
		get {
			return m_moneyType;
		}
		set {
			m_moneyType = value;
		}
	}

	public int needCount {
		get { return m_needCount; }
		set { m_needCount = value; }
	}

	void Update ()
	{
		// Nothing is coloured until a main actor exists.
		if (GlobalManager.main_actor == null)
			return;

		PropController prop_ctrl = GlobalManager.main_actor.GetPropController ();

		var playCount = prop_ctrl.GetInt (moneyType); //is money type
		if (playCount < needCount) {
			xLabel ("value").color = Color.red;
		} else {
			xLabel ("value").color = Color.white;
		}
	}

	/// <summary>
	/// This form always resets the type to "money".
	/// </summary>
	public void SetMoneyCount(int money)
	{
		moneyType = "money";
		m_needCount = money;
		GetComponentInChildren<UILabel>().text = m_needCount.ToString();
	}

	public void SetMoneyCount(string type, int money)
	{
		moneyType = type;
		m_needCount = money;
		GetComponentInChildren<UILabel>().text = m_needCount.ToString();
	}
}
