/*
 * Eases a slider toward a target value. SetTargetValue either jumps straight there or switches to
 * sliding, after which Update moves the value each frame until it is within 0.0001 of the target.
 * Value access goes through two virtual methods, so subclasses can drive something other than a
 * UISlider. The label and bar-color helpers act on children named Label and Foreground.
 */
using UnityEngine;

public class XSmoothSlideBar : XUIBehaviour
{
	private float m_targetValue;
    UISlider m_sliderBar;
	public float speed = 1.0f;
	
	enum STATE
	{
	    START_SLIDE = 0,
		STOP_SLIDE  = 1,
	}
    STATE m_state = STATE.STOP_SLIDE;
    UISlider slideBar
    {
        get
        {
            if (m_sliderBar == null)
			{
            	m_sliderBar = gameObject.GetComponentInChildren<UISlider>();
			}
            return m_sliderBar;
        }
    }
    float m_currentTime;

    bool m_anim;

    // Update is called once per frame
    void Update () {

        if(m_state == STATE.STOP_SLIDE)
            return;
        
        float current = GetSlideValue();
        float deltaValue = Mathf.Abs(m_targetValue - current);
        if (deltaValue < 0.0001f)
        {
            m_state = STATE.STOP_SLIDE;
            return;
        }
        
        // Dividing by the remaining gap makes each Lerp step equal speed*deltaTime, a constant
        // rate. For example, speed 1 at 60 fps with a gap of 0.5 moves about 0.0167 per frame and
        // finishes in about 30 frames. Once t reaches 1, Lerp lands exactly on the target.
        float t = speed * Time.deltaTime / deltaValue;

        float newValue = Mathf.Lerp(current, m_targetValue, t);
        SetSlideValue(newValue);
    }

    protected virtual void SetSlideValue(float value)
    {
        slideBar.value = value;
    }

    protected virtual float GetSlideValue()
    {
        return slideBar.value;
    }

	public void SetTargetValue(float f)
	{
		SetTargetValue(f, false);
	}

	public void SetTargetValue(float f, bool anim)
	{
		m_targetValue = f;
		m_anim = anim;
        m_state = STATE.START_SLIDE;
        if(anim == false)
        {
            SetSlideValue(m_targetValue);
            m_state = STATE.STOP_SLIDE;
        }
	}

    public void SetTextKey(string text)
    {
        GameObject lbl = gameObject.FindSubObjectRecursive("Label");
        lbl.SetActive(true);
        lbl.GetComponent<UILabel>().SetTextKey(text);
    }

	public void SetText(string text)
	{
		GameObject lbl = gameObject.FindSubObjectRecursive("Label");
		lbl.SetActive(true);
		lbl.GetComponent<UILabel>().text = text;
	}

	public float GetTargetValue()
	{
		return m_targetValue;
	}

	public void SetBarColor(string colorName)
	{
		// The sprite name becomes "Bar_" plus colorName, so "red" gives "Bar_red".
		gameObject.FindSubObject("Foreground").GetComponent<UISprite>().SetSpriteName("Bar_" + colorName);
	}
}
