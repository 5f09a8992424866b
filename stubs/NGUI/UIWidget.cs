// Replacement for NGUI's UIWidget: a rectangle (width, height, pivot, depth, colour) placed at its transform.
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public delegate bool HitCheck(Vector3 worldPos);

    // Optional extra test of a world point (e.g. transparent parts); null accepts every point.
    public HitCheck hitCheck;
    public bool autoResizeBoxCollider = false;

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth = 0;

    public Color color { get { return mColor; } set { mColor = value; } }
    public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
    public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public virtual int minWidth { get { return 2; } }
    public virtual int minHeight { get { return 2; } }
    public int width { get { return mWidth; } set { mWidth = Mathf.Max(value, minWidth); } }
    public int height { get { return mHeight; } set { mHeight = Mathf.Max(value, minHeight); } }
    public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }
    public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

    // Nothing is drawn, so a widget never has a draw call.
    public UIDrawCall drawCall { get { return null; } }

    public virtual Texture mainTexture
    {
        get { return null; }
        set { throw new System.NotSupportedException(GetType().Name + " has no settable mainTexture"); }
    }

    public override float finalAlpha
    {
        get
        {
            UIPanel p = NGUITools.FindInParents<UIPanel>(gameObject);
            return p != null ? mColor.a * p.finalAlpha : mColor.a;
        }
    }

    public bool isVisible { get { return enabled && gameObject.activeInHierarchy && finalAlpha > 0.001f; } }

    public override Vector3[] localCorners
    {
        get
        {
            Vector2 po = pivotOffset;
            float x0 = -po.x * mWidth, y0 = -po.y * mHeight, x1 = x0 + mWidth, y1 = y0 + mHeight;
            return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
        }
    }

    public void SetDimensions(int w, int h)
    {
        width = w;
        height = h;
    }

    // Places the widget so that its bottom-left corner is at (x, y) in the parent's space.
    public void SetRect(float x, float y, int w, int h)
    {
        width = w;
        height = h;
        Vector2 po = pivotOffset;
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Round(x + po.x * mWidth), Mathf.Round(y + po.y * mHeight), p.z);
    }

    // Fits a BoxCollider on this object to the widget's rectangle.
    public void ResizeCollider()
    {
        BoxCollider bc = GetComponent<BoxCollider>();
        if (bc == null) return;
        Vector2 po = pivotOffset;
        bc.center = new Vector3((0.5f - po.x) * mWidth, (0.5f - po.y) * mHeight, bc.center.z);
        bc.size = new Vector3(mWidth, mHeight, bc.size.z);
    }

    // Sets the size from the content (sprite or texture); a plain widget has none.
    public virtual void MakePixelPerfect() { }

    int m_colliderW = -1, m_colliderH = -1;

    protected override void OnUpdate()
    {
        if (autoResizeBoxCollider && (m_colliderW != mWidth || m_colliderH != mHeight))
        {
            m_colliderW = mWidth;
            m_colliderH = mHeight;
            ResizeCollider();
        }
    }
}
