// Replacement for NGUI's NGUITools: helpers for children, widgets, depths, layers and UI sounds.
using UnityEngine;

public static class NGUITools
{
    static AudioSource s_audio;

    // Instantiates prefab under parent with a reset local transform and the parent's layer.
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab) as GameObject;
        if (go != null && parent != null) Attach(parent, go);
        return go;
    }

    public static T AddWidget<T>(GameObject go) where T : UIWidget
    {
        int depth = CalculateNextDepth(go);
        GameObject child = new GameObject(typeof(T).Name);
        Attach(go, child);
        T w = child.AddComponent<T>();
        w.depth = depth;
        return w;
    }

    public static UISprite AddSprite(GameObject go, UIAtlas atlas, string spriteName)
    {
        UISpriteData sd = atlas != null ? atlas.GetSprite(spriteName) : null;
        UISprite sprite = AddWidget<UISprite>(go);
        sprite.type = (sd != null && sd.hasBorder) ? UIBasicSprite.Type.Sliced : UIBasicSprite.Type.Simple;
        sprite.atlas = atlas;
        sprite.spriteName = spriteName;
        return sprite;
    }

    static void Attach(GameObject parent, GameObject go)
    {
        Transform t = go.transform;
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
    }

    // Shifts the depth of the panels below go (if go has a panel, returns 1) or else of its widgets (returns 2).
    public static int AdjustDepth(GameObject go, int adjustment)
    {
        if (go == null) return 0;
        if (go.GetComponent<UIPanel>() != null)
        {
            foreach (UIPanel p in go.GetComponentsInChildren<UIPanel>(true)) p.depth += adjustment;
            return 1;
        }
        foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true)) w.depth += adjustment;
        return 2;
    }

    // One above the highest widget depth under go (0 if there is none).
    public static int CalculateNextDepth(GameObject go)
    {
        int depth = -1;
        foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true)) depth = Mathf.Max(depth, w.depth);
        return depth + 1;
    }

    // go's widget depth, else the lowest depth of the widgets below it, else int.MaxValue.
    public static int CalculateRaycastDepth(GameObject go)
    {
        UIWidget w = go.GetComponent<UIWidget>();
        if (w != null) return w.depth;
        int depth = int.MaxValue;
        foreach (UIWidget c in go.GetComponentsInChildren<UIWidget>()) depth = Mathf.Min(depth, c.depth);
        return depth;
    }

    // Detaches a GameObject at once (so it no longer counts as a child) and destroys it at the end of the frame.
    public static void Destroy(Object obj)
    {
        if (obj == null) return;
        GameObject go = obj as GameObject;
        if (go != null) go.transform.parent = null;
        Object.Destroy(obj);
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        return go != null ? FindInParents<T>(go.transform) : null;
    }

    public static T FindInParents<T>(Transform trans) where T : Component
    {
        for (Transform t = trans; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    // The camera's view rectangle in world space, halfway between its clip planes: bottom-left, top-left, top-right, bottom-right.
    public static Vector3[] GetWorldCorners(Camera cam)
    {
        float z = Mathf.Lerp(cam.nearClipPlane, cam.farClipPlane, 0.5f);
        return new Vector3[]
        {
            cam.ViewportToWorldPoint(new Vector3(0f, 0f, z)), cam.ViewportToWorldPoint(new Vector3(0f, 1f, z)),
            cam.ViewportToWorldPoint(new Vector3(1f, 1f, z)), cam.ViewportToWorldPoint(new Vector3(1f, 0f, z)),
        };
    }

    // Plays the clip on a shared AudioSource and returns it.
    public static AudioSource PlaySound(AudioClip clip)
    {
        if (clip == null) return null;
        if (s_audio == null)
        {
            GameObject go = new GameObject("NGUI Sound");
            Object.DontDestroyOnLoad(go);
            s_audio = go.AddComponent<AudioSource>();
        }
        s_audio.clip = clip;
        s_audio.loop = false;
        s_audio.Play();
        return s_audio;
    }

    // Editor undo record: there is no editor, so nothing to record.
    public static void RegisterUndo(Object obj, string name) { }

    public static void SetActive(GameObject go, bool state)
    {
        if (go != null) go.SetActive(state);
    }

    public static void SetLayer(GameObject go, int layer)
    {
        go.layer = layer;
        Transform t = go.transform;
        for (int i = 0; i < t.childCount; ++i) SetLayer(t.GetChild(i).gameObject, layer);
    }
}
