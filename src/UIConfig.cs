/*
 * Helpers for scripting NGUI screens. ObjectScriptEx wraps a GameObject: it finds children by name
 * or index and wraps them in ObjectScriptEx in turn. It reads and writes the first button, label
 * or slider found in its children, and keeps per-object user data. NGUIEx adds extension methods
 * that install click, hover and press handlers. These handlers play UI sounds and log exceptions
 * instead of letting them escape. Other methods set localized or raw text, find widgets by name or
 * slash path, and move scroll views to a fraction of their content or to a given item through
 * SpringPanel.
 */
using UnityEngine;
using System;

public class ObjectScriptEx : MonoBehaviour{
    /// <summary>
    /// Per-component store behind SetUserData and GetUserData, keyed by name.
    /// </summary>
    private JsonTree m_ps = new JsonTree();

    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

    public GameObject FindSubObject(string name){
        return GameObjectEx.FindSubObjectRecursive(gameObject, name);
    }

    /// <summary>
    /// Returns null when no descendant has that name. Otherwise it returns the match passed through
    /// CheckAddComponent&lt;ObjectScriptEx&gt;, so calls can be chained on the child.
    /// </summary>
    public ObjectScriptEx FindSubObjectEx(string name) {
        GameObject go = FindSubObject(name);
        if (go == null) {
            return null;
        }

        return GameObjectComponentEx.CheckAddComponent<ObjectScriptEx>(go);
    }

    public void SetActive(bool a){
        gameObject.SetActive(a);
    }

    public bool IsActive() {
        return gameObject.activeSelf;
    }

    public int GetSubObjectCount() {
        return this.transform.childCount;
    }

    /// <summary>
    /// k must be a direct-child index from 0 to GetSubObjectCount() - 1. GetChild throws outside
    /// that range. The same holds for GetSubObjectEx.
    /// </summary>
    public GameObject GetSubObject(int k) {
        return this.transform.GetChild(k).gameObject;
    }

    public ObjectScriptEx GetSubObjectEx(int k) {
        return GameObjectComponentEx.CheckAddComponent<ObjectScriptEx>(this.transform.GetChild(k).gameObject);
    }

    /// <summary>
    /// Needs a PropController on this same object; the lookup does not search children.
    /// </summary>
    public JsonTree GetSubJsonTree(string name) {
        return GetComponent<PropController>().GetSubJsonTree(name);
    }

    /// <summary>
    /// This and the other button, label and slider helpers act on the first match of
    /// GetComponentInChildren. That search checks this object before its descendants. When no such
    /// component exists, the member access throws.
    /// </summary>
    public void SetButtonSprite(string name) {
        UIButton btn = gameObject.GetComponentInChildren<UIButton>();
        btn.normalSprite = name;
    }

    public void SetButtonEnable(bool e) {
        UIButton btn = gameObject.GetComponentInChildren<UIButton>();
        btn.isEnabled = e;
    }

    public bool IsButtonEnabled() {
        UIButton btn = gameObject.GetComponentInChildren<UIButton>();
        // Reads the isEnabled value written by SetButtonEnable.
        return btn.isEnabled;
    }

    public void SetUserData(string name, object value) {
        m_ps.SetObject(name, value);
    }

    public object GetUserData(string name) {
        return m_ps.GetObject(name);
    }

    public string GetLabelText() {
        UILabel lbl = gameObject.GetComponentInChildren<UILabel>();
        return lbl.text;
    }

    public void SetLabelText(string text) {
        UILabel lbl = gameObject.GetComponentInChildren<UILabel>();
        lbl.text = text;
    }

    public UILabel FindLabel() {
        UILabel lbl = gameObject.GetComponentInChildren<UILabel>();
        return lbl;
    }

    /// <summary>
    /// Targets the descendant named "Value" rather than the first label found. If it is missing,
    /// the method logs an error and returns, leaving all labels unchanged.
    /// </summary>
    public void SetXLabelText(string text) {
        GameObject go = GameObjectEx.FindSubObjectRecursive(gameObject,"Value");
        if (go == null) {
            Debug.LogError("XLabel cannot find the UILabel component name 'Value', please check your XLable ");
            return;
        }

        go.GetComponent<UILabel>().text = text;
    }

    // 计算占比
    public void SetProccessBar(float currentValue, float maxValue) {
       UISlider us = gameObject.GetComponentInChildren<UISlider>();
       // Example: currentValue 30 and maxValue 120 give 0.25. A maxValue of 0 makes the float
       // division yield infinity or NaN rather than throw.
       us.value = currentValue / maxValue;   
    }

    // 直接指定占比
    public void SetProccessBar(float f) {
        UISlider us = gameObject.GetComponentInChildren<UISlider>();
        us.value = f;
    }

    /// <summary>
    /// Wraps the object that carries the first UIButton found, which may be this object itself.
    /// </summary>
    public ObjectScriptEx FindButtonEx() {
        UIButton btn = gameObject.GetComponentInChildren<UIButton>();
        return GameObjectComponentEx.CheckAddComponent<ObjectScriptEx>(btn.gameObject);
    }

    public void RemoveAllChildren(){
        UIMgr.instance.RemoveAllChildren(gameObject);
    }
}

public static class NGUIEx{
    public static void SetListener(this UIButton btn,EventDelegate.Callback cb   ) {
        // Forwards to the GameObject overload, so the handler goes on the UIEventListener, not on
        // the button's onClick list.
        SetListener(btn.gameObject,cb);
    }

    public static void SetGuidePoint(this UIButton btn,bool b ) {
        SetGuidePoint(btn.gameObject, b);
    }

    /// <summary>
    /// Shows or hides a descendant named "point". Nothing happens when there is none.
    /// </summary>
    public static void SetGuidePoint(this GameObject go, bool b) {
        GameObject point = go.FindSubObject("point");
        if (point) {
            point.SetActive(b);
        }
    }
    
    public static void SetListener(this GameObject go, EventDelegate.Callback cb) {
        // Assigns rather than adds, so this replaces any earlier click handler set through
        // UIEventListener on this object.
        UIEventListener.Get(go).onClick = (GameObject go2) => {
            try {
                // UIButton.current is set to the clicked object's button so the callback can see
                // which button fired. It is reset after the callback returns.
                UIButton.current = go2.GetComponent<UIButton>();
                UIMgr.instance.PlaySound("sound/ui_button_click");
                cb.Invoke();
                UIButton.current = null;
            } catch (Exception ex) {
                GlobalManager.LogException(ex);
            }
        };

    }

    
    public static void SetHoverListener(this GameObject go, UIEventListener.BoolDelegate cb) {
        UIEventListener.Get(go).onHover = (GameObject go2, bool hover) => {
            try {
                cb(go2, hover);
            } catch (Exception ex) {
                GlobalManager.LogException(ex);
            }
        };
    }

    /// <summary>
    /// The sound plays before cb on every onPress call, whatever the pressed value.
    /// </summary>
    public static void SetPressListener(this GameObject go, UIEventListener.BoolDelegate cb) {
        UIEventListener.Get(go).onPress = (GameObject go2, bool pressed) => {
            try {
                UIMgr.instance.PlaySound("sound/ui_button_04");
                cb(go2, pressed);
            } catch (Exception ex) {
                GlobalManager.LogException(ex);
            }
        };
    }
    public static void ClearPressListener(this GameObject go) {
        UIEventListener.Get(go).onPress = null;
    }

    /// <summary>
    /// Clears only the button's own onClick list. Handlers installed by SetListener sit on
    /// UIEventListener and are left untouched.
    /// </summary>
    public static void ClearListener(this UIButton btn) {
        btn.onClick.Clear();
    }

    public static void SetTextKey(this UILabel label,string key) {
        // A null or empty key keeps the current text.
        if(string.IsNullOrEmpty(key) ) {
            return;
        }
        label.text = Localization.Get( key );
    }

    public static void SetInt(this UILabel label, int n) {
        label.text = n.ToString();
    }
    
    /// <summary>
    /// Treats text as a localization key. SetText below writes it unchanged.
    /// </summary>
    public static void SetTextKey(this UIButton btn, string text) {
        UILabel lbl = btn.GetComponentInChildren<UILabel>();
        if (lbl) {
            lbl.SetTextKey(text);
        }
    }

    public static void SetText(this UIButton btn, string text) {
        UILabel lbl = btn.GetComponentInChildren<UILabel>();
        if (lbl) {
            lbl.text = text;
        }
    }

    /// <summary>
    /// Any exception, for example from a null ui, yields null.
    /// </summary>
    public static T GetWidget<T>(this UIWidget ui, string name) where T : Component {
        T t;
        try {
            t = GetWidget<T>(ui.gameObject, name);
        } catch {
            t = null;
        }

        return t;
    }

    /// <summary>
    /// Without a slash, returns the first T in or under the first descendant with that name. With
    /// slashes, only the first segment is searched recursively, and each later segment is looked up
    /// from the previous match. For example, "Panel/Title" finds Panel anywhere below ui, then
    /// Title from Panel. A missing segment or any exception returns null.
    /// </summary>
    public static T GetWidget<T>(this GameObject ui, string name) where T : Component {
        try {
            bool has_path = name.IndexOf("/") != -1;
            if (!has_path) {
                GameObject go = GameObjectEx.FindSubObjectRecursive(ui, name);
                if (go) {
                    return go.GetComponentInChildren<T>();
                }

                return null;
            }

            string[] vs = name.Split('/');
            GameObject trans = GameObjectEx.FindSubObjectRecursive(ui, vs[0]);
            if (!trans) {
                return null;
            }

            for (int i = 1; i < vs.Length; ++i) {
                trans = trans.FindSubObject(vs[i]);
                if (!trans) {
                    return null;
                }
            }

            return trans.GetComponentInChildren<T>();
        } catch{
            return null;
        }
    }

    //平滑滑动scrollview
    public static void ScrollSmooth(this UIScrollView sc, float x, float y, bool instant) {
        UIPanel panel = sc.gameObject.GetComponent<UIPanel>();
        sc.DisableSpring();

        var bounds = sc.bounds;
        // Content with zero width or height has nothing to scroll.
        if (bounds.min.x == bounds.max.x || bounds.min.y == bounds.max.y) return;

        Vector4 clip = panel.finalClipRegion;
        float hw = clip.z * 0.5f;
        float hh = clip.w * 0.5f;
        // The range the clip centre can take while the view stays inside the content. Example:
        // bounds x from 0 to 1000 and clip width 400 give hw 200, left 200 and right 800.
        float left = bounds.min.x + hw;
        float right = bounds.max.x - hw;
        float bottom = bounds.min.y + hh;
        float top = bounds.max.y - hh;

        // Soft clipping widens the range by the softness on each side.
        if (panel.clipping == UIDrawCall.Clipping.SoftClip) {
            left -= panel.clipSoftness.x;
            right += panel.clipSoftness.x;
            bottom -= panel.clipSoftness.y;
            top += panel.clipSoftness.y;
        }

        Vector3 constraint = sc.transform.localPosition;
        if (sc.canMoveHorizontally) {
            // Both tests hold only when right <= clip.x <= left. That needs content no wider than
            // the view, and then nothing is scrolled.
            if (clip.x - left <= 0f && clip.x - right >= 0f) return;
            float tx = Mathf.Lerp(left, right, x);
            // Continuing the example, x 0.25 gives tx 350. With clip.x at 200, the panel moves by
            // -150 so the clip centre lands on 350.
            constraint.x += clip.x - tx;
        } else if (sc.canMoveVertically) {
            if (clip.y - top >= 0f && clip.y - bottom <= 0f) return;
            float ty = Mathf.Lerp(top, bottom, y);
            constraint.y += clip.y - ty;
        }

        // Begin receives 13, but the strength assigned right after replaces it. 1000 makes the
        // move near-instant, and 8 animates it.
        if (instant) {
            SpringPanel.Begin(panel.gameObject, constraint, 13f).strength = 1000;
        } else {
            SpringPanel.Begin(panel.gameObject, constraint, 13f).strength = 8;
        }
    }

    //一次性平滑滑动scrollview到某gameobject所在的位置
    //假如这个gameobject本身已经可见，则什么也不做
    public static void SetGameObjectOnView(this UIScrollView sc, GameObject go, bool instant = false) {
        UIPanel panel = sc.gameObject.GetComponent<UIPanel>();

        Vector3[] view_corners = sc.panel.worldCorners;

        // Index 0 is taken as the minimum corner and index 2 as the maximum, for both the view and
        // the item.
        Vector3 view_center = ( view_corners[2] + view_corners[0]) *0.5f;
        float view_x_min = view_corners[0].x;
        float view_x_max = view_corners[2].x;
        float view_y_min = view_corners[0].y;
        float view_y_max = view_corners[2].y;

        float view_width_half = (view_x_max - view_x_min) * 0.5f;
        float view_height_half = (view_y_max - view_y_min) * 0.5f;

        UIWidget item_widget = go.GetComponent<UIWidget>();
        if (item_widget == null) {
            return;
        }

        Vector3[] item_corners = item_widget.worldCorners;
        Vector3 item_center = (item_corners[2] + item_corners[0]) * 0.5f;
        float item_x_min = item_corners[0].x;
        float item_x_max = item_corners[2].x;
        float item_y_min = item_corners[0].y;
        float item_y_max = item_corners[2].y;

        //判断ITEM是否已经在可视区域内
        Vector3 pos_compensate = sc.transform.position;
        if (sc.canMoveHorizontally) {
            if (item_x_min >= view_x_min && item_x_max <= view_x_max) {
                return;
            }

            //计算x方向的补偿坐标
            float dx = 0;
            if (item_center.x <= view_center.x) {
                // Aligns the item's left edge with the view's left edge: view_center.x -
                // view_width_half is view_x_min. Example: view 0–400 and item -100 to -20 give dx
                // 100, so the item then spans 0–80.
                dx = view_center.x - item_x_min - view_width_half;
            } else {
                // An item right of centre instead has its right edge aligned with view_x_max.
                dx = view_center.x - item_x_max + view_width_half;
            }

            pos_compensate.x += dx;
        } else if (sc.canMoveVertically) {
            if (item_y_min >= view_y_min && item_y_max <= view_y_max) {
                return;
            }

            //计算y方向的补偿坐标
            float dy = 0;
            if (item_center.y <= view_center.y) {
                dy = view_center.y - item_y_min - view_height_half;
            } else {
                dy = view_center.y - item_y_max + view_height_half;
            }

            pos_compensate.y += dy;
        }

        // Shifts are computed in world space, then converted into the panel parent's local space,
        // which is what SpringPanel targets.
        pos_compensate = panel.gameObject.transform.parent.InverseTransformPoint(pos_compensate);

        if (instant) {
            SpringPanel.Begin(panel.gameObject, pos_compensate, 13f).strength = 1000;
        } else {
            SpringPanel.Begin(panel.gameObject, pos_compensate, 13f).strength = 8;
        }
    }

    public static void SetSpriteName(this UISprite sprite, string name) {
        // The atlas is looked up from the sprite name and set before the name is assigned, so the
        // name resolves in the right atlas.
        sprite.atlas = XStyleMgr.instance.GetAtlas(name);
        sprite.spriteName = name;
    }

    public static void SetButtonSpriteName(this UIButton button, string name) {
        // Needs a UISprite on the button's own object, not in its children.
        button.GetComponent<UISprite>().atlas = XStyleMgr.instance.GetAtlas(name);
        button.normalSprite = name;
    }

    public static GameObject MutualActivate(this GameObject parent, string child_name) {
        return UIMgr.MutualActivate(parent, child_name);
    }
}
