// Replacement for NGUI's UIRoot: scales the UI so that the screen is manualHeight units tall (2 world units, for a UI camera of orthographic size 1).
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public int manualWidth = 1280;
    public int manualHeight = 720;

    // Design height; taller when the screen is narrower than manualWidth x manualHeight, so the width fits.
    public int activeHeight
    {
        get
        {
            if (manualWidth > 0 && Screen.width > 0 && Screen.height > 0)
            {
                float aspect = (float)Screen.width / Screen.height;
                if (aspect < (float)manualWidth / manualHeight) return Mathf.RoundToInt(manualWidth / aspect);
            }
            return manualHeight;
        }
    }

    void Start() { Update(); }

    void Update()
    {
        int h = activeHeight;
        if (h <= 0) return;
        float s = 2f / h;
        Vector3 ls = transform.localScale;
        if (ls.x != s || ls.y != s || ls.z != s) transform.localScale = new Vector3(s, s, s);
    }
}
