// Replacement for NGUI's UISpriteAnimation: cycles the UISprite on this object through the atlas sprites whose names start with mPrefix (sorted), at mFPS frames per second.
using System.Collections.Generic;
using UnityEngine;

public class UISpriteAnimation : MonoBehaviour
{
    [SerializeField] protected int mFPS = 30;
    [SerializeField] protected string mPrefix = "";
    [SerializeField] protected bool mLoop = true;
    [SerializeField] protected bool mSnap = true;

    protected UISprite mSprite;
    protected float mDelta = 0f;
    protected int mIndex = 0;
    protected bool mActive = true;
    protected List<string> mSpriteNames = new List<string>();

    public int frames { get { return mSpriteNames.Count; } }
    public bool loop { get { return mLoop; } set { mLoop = value; } }

    protected virtual void Start() { RebuildSpriteList(); }

    protected virtual void Update()
    {
        if (!mActive || mSpriteNames.Count < 2 || mFPS <= 0) return;
        mDelta += RealTime.deltaTime;
        float rate = 1f / mFPS;
        while (mActive && rate < mDelta)
        {
            mDelta -= rate;
            if (++mIndex >= mSpriteNames.Count)
            {
                mIndex = 0;
                mActive = mLoop;
            }
            if (mActive) ShowFrame();
        }
    }

    // Collects the prefixed sprite names of the sprite's atlas, sorted by name.
    public void RebuildSpriteList()
    {
        if (mSprite == null) mSprite = GetComponent<UISprite>();
        mSpriteNames.Clear();
        if (mSprite == null || mSprite.atlas == null) return;
        foreach (UISpriteData sd in mSprite.atlas.spriteList)
            if (sd != null && (string.IsNullOrEmpty(mPrefix) || sd.name.StartsWith(mPrefix))) mSpriteNames.Add(sd.name);
        mSpriteNames.Sort(System.StringComparer.Ordinal);
    }

    // Plays again from the first frame.
    public void Reset()
    {
        mActive = true;
        mIndex = 0;
        mDelta = 0f;
        if (mSprite != null && mSpriteNames.Count > 0) ShowFrame();
    }

    void ShowFrame()
    {
        mSprite.spriteName = mSpriteNames[mIndex];
        if (mSnap) mSprite.MakePixelPerfect();
    }
}
