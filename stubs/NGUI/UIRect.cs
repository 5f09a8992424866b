// Replacement for NGUI's UIRect: base of widgets and panels (alpha, corners, the OnInit/OnStart/OnUpdate hooks).
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }
    // alpha multiplied by the alphas of the panels above.
    public abstract float finalAlpha { get; }
    // Corners in the object's own space: bottom-left, top-left, top-right, bottom-right.
    public abstract Vector3[] localCorners { get; }

    public Transform cachedTransform { get { return transform; } }

    public virtual Vector3[] worldCorners
    {
        get
        {
            Vector3[] c = localCorners;
            for (int i = 0; i < 4; ++i) c[i] = transform.TransformPoint(c[i]);
            return c;
        }
    }

    protected virtual void OnEnable() { OnInit(); }
    protected virtual void OnInit() { }
    protected virtual void Start() { OnStart(); }
    protected virtual void OnStart() { }
    protected virtual void Update() { OnUpdate(); }
    protected virtual void OnUpdate() { }
    protected virtual void OnDisable() { }
}
