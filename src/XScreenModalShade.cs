/*
 * Puts a full-screen shade behind a UI object to catch taps and dim the screen. Show reuses a
 * child named ScreenModalShade under the UI if one exists, and only reactivates and resizes it.
 * Otherwise it clones the template found under the UI root and sets its depth, alpha and click
 * callback. When a shade is reused, isDark and cb are not applied, so the values from the first
 * Show remain. Both paths clear the circular highlight, and Hide only deactivates the shade.
 */
using UnityEngine;

public class XScreenModalShade : XUIBehaviour
{
    static GameObject m_screenModalShade = null;
    static public string screenModalShadeName = "ScreenModalShade";

    static private GameObject screenModalShadeSource
    {
        get
        {
            // The template is looked up once and kept in a static field shared by every caller.
            if(m_screenModalShade == null)
            {
                m_screenModalShade = GlobalManager.uiRoot.FindSubObject("ScreenModalShade");
            }
            return m_screenModalShade;
        }
    }


    public static void Show(GameObject ui, bool isDark, EventDelegate.Callback cb)
    {
		GameObject shade = ui.FindSubObjectRecursive(screenModalShadeName);
        if (shade != null)
        {
            shade.SetActive(true);
            UIWidget w = shade.GetComponent<UIWidget>();
            w.SetDimensions((int)UIMgr.desktopFullSize.x, (int)UIMgr.desktopFullSize.y);
        }
        else
        {
            shade = GameObject.Instantiate(screenModalShadeSource) as GameObject;
            shade.name = screenModalShadeName;
            shade.SetParent(ui);
            shade.SetActive(true);
            UIWidget w = shade.GetComponent<UIWidget>();
            w.SetDimensions((int)UIMgr.desktopFullSize.x, (int)UIMgr.desktopFullSize.y);
            // One below the UI's lowest widget depth, so the shade draws under all widgets of that
            // UI; for example, a minimum depth of 10 gives 9.
            w.depth = UIMgr.GetMinDepth(ui) - 1;

            if (isDark)
            {
                w.alpha = shade.GetComponent<XScreenModalShade>().darkAlpha;
            }
            else
            {
                w.alpha = 0.1f;
            }
				
            NGUIEx.SetListener(shade.GetComponent<UIButton>(), cb);
        }
        shade.GetComponent<XTextureWithScreenMask>().SetMaskCenter(Vector3.zero, 0, 0);
    }

    public static void Hide(GameObject ui)
    {
        GameObject shade = ui.FindSubObjectRecursive(screenModalShadeName);
        if (shade != null)
        {
            shade.SetActive(false);
        }
    }
	
	public void SetAreaHighlight(Vector2 center, int radius)
	{
		// Opens a see-through circle of the given radius at center, with a 30-unit soft edge.
		gameObject.GetComponent<XTextureWithScreenMask>().SetMaskCenter(center, radius, 30);
	}

    public float darkAlpha = 0.8f;
}
