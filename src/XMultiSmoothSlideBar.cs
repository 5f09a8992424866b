/*
 * Implements a stacked progress bar: a value f in 0..1 is spread over barCount logical bars, drawn
 * with the child objects of "Bar", each holding ForeBar and BackBar sliders. SetTargetValue either
 * jumps to the value or starts a slide, which Update advances every frame and ends by sending a
 * "progress" event to the listener. SetBar draws the bar holding the current value at the fore
 * depth, fills the one beneath it at the back depth, and hides the rest. Every entry point calls
 * Init first.
 */
using UnityEngine;
using System.Collections.Generic;

public class XMultiSmoothSlideBar  : XUIBehaviour
{
	enum STATE
	{
		START_SLIDE,
		STOP_SLIDE
	}

	List<GameObject> m_foreBarList = new List<GameObject> ();
	List<GameObject> m_backBarList = new List<GameObject> ();
	List<GameObject> m_barObjList = new List<GameObject> ();
	List<int> m_barIdxs = new List<int> ();
	
	STATE m_state = STATE.STOP_SLIDE;
	
	public float speed = 1;
	int m_barCount;
	/// <summary>
	/// Maps each logical bar to a visual object. Indices count up and, once past the last object,
	/// wrap to min(count - 1, 1), so neighbours differ after the first bar. With 3 objects and
	/// count 5 this gives 0,1,2,1,2; with one object every entry is 0.
	/// </summary>
	int barCount {
		set {
			if (m_barCount != value) {
				Init ();
				m_barCount = value;
				m_barIdxs.Clear ();
				int tempIdx = 0;
				for (int i = 0; i < m_barCount; ++i) { //calc wich bar should be display
					if (tempIdx > m_barObjList.Count - 1)
						tempIdx = Mathf.Min (m_barObjList.Count - 1, 1);
					m_barIdxs.Add (tempIdx);
					++tempIdx;
				}
			}
		}
		get {
			return m_barCount;
		}
	}
	
	float m_targetRelativeValue;
	float m_targetRealValue;
	float m_curRealValue;
	GameObject m_barInfo;
	
	int m_foreBarObjDepth = 0;
	int m_backBarObjDepth = 0;
	
	public bool doubleDeck = true;
	
	bool m_anim;
	bool m_init;
	CsCallbackFunc m_cb ;

	void Start ()
	{
		Init ();
	}
	
	/// <summary>
	/// The back depth comes from the first object read; the fore depth comes from a later one once
	/// the back depth is positive, or falls back to back depth + 1.
	/// </summary>
	void Init ()
	{
		if (m_init)
			return;
		m_barInfo = GameObjectEx.FindSubObjectRecursive (gameObject, "BarInfo");
		if (m_barInfo != null)
			m_barInfo.SetActive (false);

		var objs = GameObjectEx.FindSubObjectRecursive (gameObject, "Bar").GetSubObjects ();
		foreach (var obj in objs) {
			GameObject foreBarObj = GameObjectEx.FindSubObjectRecursive (obj, "ForeBar");
			GameObject backBarObj = GameObjectEx.FindSubObjectRecursive (obj, "BackBar");
				
			m_foreBarList.Add (foreBarObj);
			m_backBarList.Add (backBarObj);
			m_barObjList.Add (obj);
			obj.SetActive (false);
			if (m_backBarObjDepth <= 0) {
				m_backBarObjDepth = UIMgr.GetDepth (obj);
			} else if (m_foreBarObjDepth <= 0) {
				m_foreBarObjDepth = UIMgr.GetDepth (obj);
			}
		}
		if (m_foreBarObjDepth <= 0)
			m_foreBarObjDepth = m_backBarObjDepth + 1;
		m_init = true;
		m_cb = null;
	}
	
	void Update ()
	{
		if (m_state == STATE.STOP_SLIDE)
			return;
			
		var from = m_curRealValue;
		
		var diff = Mathf.Abs (m_targetRealValue - from);
		if (diff < 0.00001f) {
			m_state = STATE.STOP_SLIDE;
			if (m_cb != null)
				m_cb (XEvent.Create ("progress", "value", m_targetRealValue));
			return;
		}
		
		// Dividing by diff makes each frame's step a constant speed * deltaTime / barCount,
		// independent of distance. For example, speed 1, dt 0.02 and 5 bars move 0.004 per frame,
		// one bar (0.2) per second.
		var t = speed * Time.deltaTime / diff / barCount;
		m_curRealValue = Mathf.Lerp (from, m_targetRealValue, t);
		SetBar (m_curRealValue);
		if (m_barInfo != null && m_barInfo.activeSelf) {
			SetBarInfo ();
		}
	}
	
	public void SetTargetValue (float f, bool animation = false)
	{
		SetTargetValue (f, animation, 1);
	}

	public void SetTargetValue (float f, bool animation, int count)
	{
		Init ();
		
		m_anim = animation;
		m_targetRealValue = f;
		barCount = count;
		m_targetRelativeValue = m_targetRealValue * barCount;

		if (m_anim) {
			m_state = STATE.START_SLIDE;
		} else {
			m_curRealValue = f;
			SetBar (f);
		}
	}
	
	public void ShowBarInfo (bool b)
	{
		m_barInfo.SetActive (b);
		SetBarInfo ();
	}
	
	public void SetListenter (CsCallbackFunc cb)
	{
		Init ();
		m_cb = cb;
	}

	public void SetBarForegroundSprite(string spriteName)
	{
		Init ();
		GameObjectEx.FindSubObject(m_foreBarList[0], "Foreground").GetComponent<UISprite>().SetSpriteName(spriteName);
	}

	void SetBarInfo ()
	{
		Init ();
		// Counts the bars that are not empty. For example, 0.45 with 5 bars gives ceil(2.25) = 3.
		var actPer = Mathf.Ceil (m_curRealValue / (1f / barCount));
		m_barInfo.GetComponent<UILabel> ().text = actPer.ToString ();
	}
	
	void SetBar (float curRealVal)
	{
		float curRelativeVal = curRealVal * barCount;
		
		// Clamping keeps a full value in the last bar. For example, 1.0 * 5 = 5 becomes index 4.
		int valIdx = Mathf.Min (Mathf.FloorToInt (curRelativeVal), m_barIdxs.Count - 1);
		
		float curVal; 
		curVal = GetRealVal (curRelativeVal);
		
		float targetVal = 0;
		// When the target lies above this bar the fore slider fills completely, and when it lies
		// below it empties. Only a target inside this bar shows its fraction.
		if (m_targetRelativeValue > valIdx + 1)
			targetVal = 1;
		else if (m_targetRelativeValue < valIdx)
			targetVal = 0;
		else
			targetVal = GetRealVal (m_targetRelativeValue);
		
		int objIdx = GetBarObjIdx (valIdx);
		GameObject foreBar = m_foreBarList [objIdx];
		GameObject backBar = m_backBarList [objIdx];

		AdjustBar (valIdx);

		if (!doubleDeck) {
			foreBar.GetComponent<UISlider> ().value = curVal;
			backBar.GetComponent<UISlider> ().value = curVal;	
		} else {
			// While decreasing, the fore slider shows the target and the back slider the current
			// value, so the drained part stays visible. For example, current 0.5 and target 0.3
			// with 5 bars give fore 0 and back 0.5.
			if (m_curRealValue > m_targetRealValue) {
				foreBar.GetComponent<UISlider> ().value = targetVal;
				backBar.GetComponent<UISlider> ().value = curVal;
			} else {
				foreBar.GetComponent<UISlider> ().value = curVal;
				backBar.GetComponent<UISlider> ().value = curVal;	
			}
		}
	}
	
	/// <summary>
	/// Returns the fractional part, except that exact whole numbers map to 1 when positive. So 5.0
	/// shows a full bar, while 0 stays empty.
	/// </summary>
	float  GetRealVal (float relativeVal)
	{
		var decVal = relativeVal % 1f;
		if (decVal == 0f) {
			return relativeVal > 0f ? 1f : 0f;
		} else {
			return decVal;
		}
	}
	
	int GetBarObjIdx (int valIdx)
	{
		return m_barIdxs [valIdx];
	}
	
	void AdjustBar (int valIdx)
	{
		int idx = GetBarObjIdx (valIdx);
		for (int i = 0; i < m_barObjList.Count; ++i) {
			if (idx == i) {
				ShowBar (m_foreBarObjDepth, m_barObjList [i]);
			} else {
				m_barObjList [i].SetActive (false);
			}
		}

		// The bar beneath is shown full at the back depth so that it appears behind the partly
		// filled current bar.
		if (valIdx > 0) {
			int idx1 = GetBarObjIdx (valIdx - 1);
			ShowBar (m_backBarObjDepth, m_barObjList [idx1]);
			var backBar = m_backBarList [idx1];
			backBar.GetComponent<UISlider> ().value = 1;
			var foreBar = m_foreBarList [idx1];
			foreBar.GetComponent<UISlider> ().value = 1;
		}

	}
	
	void ShowBar (int depth, GameObject go)
	{
		if (depth != UIMgr.GetDepth (go)) {
			go.GetComponent<UIWidget> ().depth = depth;
			UIMgr.AdjustDepthRecursive (go, true, depth);
		}
		go.SetActive (true);
	}
	
	//test
	[ContextMenu("test_to_1")]
	void __Test1 ()
	{
		SetTargetValue (1f, true, 5);
	}
	
	[ContextMenu("test_to_0")]
	void __Test2 ()
	{
		SetTargetValue (0f, true, 5);
	}
	
	[ContextMenu("test_to_0.9")]
	void __Test3 ()
	{
		SetTargetValue (0.9f, true, 5);
	}
	
	[ContextMenu("test_to_0.98")]
	void __Test4 ()
	{
		SetTargetValue (0.98f, true, 5);
	}

	[ContextMenu("test_to_0.95")]
	void __Test5 ()
	{
		SetTargetValue (0.95f, true, 5);
	}
	
}
