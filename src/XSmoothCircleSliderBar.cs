/*
 * Reuses XSmoothSlideBar's easing but reads and writes the Foreground sprite's fillAmount instead
 * of a slider value, so the easing drives a filled sprite. The sprite is looked up once and
 * cached.
 */
using UnityEngine;

public class XSmoothCircleSliderBar : XSmoothSlideBar
{
    UISprite m_circleSliderBar = null;

    UISprite circleSliderBar
	{
		get
		{
			if (m_circleSliderBar == null)
			{
				m_circleSliderBar = gameObject.GetWidget<UISprite>("Foreground");
			}
			return m_circleSliderBar;
		}
	}

	// Use this for initialization
	void Start () {
		base.Start();
	}

    protected override void SetSlideValue(float value)
    {
		circleSliderBar.fillAmount = value;
	}

	protected override float GetSlideValue()
	{
		return circleSliderBar.fillAmount;
	}

}
