/*
 * Extends the NGUI sprite animation so that it stays stopped until Play is called, and hands each
 * newly shown frame index to a callback together with caller-supplied JSON data. Start runs its
 * body once, guarded by init, and clears active. Play runs Start if that has not happened yet and
 * then resets the base animation. Update advances frames only in play mode.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(UISprite))]
[AddComponentMenu("NGUI/UI/Sprite Animation Ex")]
public class UISpriteAnimationEx : UISpriteAnimation
{
    public delegate void OnAnimationCallBack(int frameIndex, JsonTree userdata);

    public OnAnimationCallBack animationCallBack;
    public JsonTree userdata;

    bool init = false;

    public bool active
    {
        get { return mActive; }
        set
        {
            mActive = value;
        }
    }

    protected override void Start()
    {
        if (!init)
        {
            active = false;
            base.Start();
            init = true;
        }
    }

    protected override void Update()
    {
        // Frames change only with at least two sprites and a positive FPS. At most one frame
        // advances per Update, and the leftover time stays in mDelta.
        if (mActive && mSpriteNames.Count > 1 && Application.isPlaying && mFPS > 0f)
        {
            mDelta += RealTime.deltaTime;
            float rate = 1f / mFPS;

            if (rate < mDelta)
            {
                mDelta = (rate > 0f) ? mDelta - rate : 0f;
                // On wrap-around the index returns to 0 and active takes the value of loop. A
                // non-looping animation therefore stops without showing frame 0 or calling the
                // callback again.
                if (++mIndex >= mSpriteNames.Count)
                {
                    mIndex = 0;
                    mActive = loop;
                }

                if (mActive)
                {
                    mSprite.spriteName = mSpriteNames[mIndex];
                    if (mSnap) mSprite.MakePixelPerfect();

                    if (animationCallBack != null)
                        animationCallBack(mIndex, userdata);
                }
            }
        }
    }

    public void SetListener(JsonTree data, OnAnimationCallBack cb)
    {
        userdata = data;
        animationCallBack = cb;
    }


    public void Play()
    {
        if (!init)
        {
            Start();
        }

        Reset();
    }


    /// <summary>
    /// Shows the first frame and sets the index to 0 without changing whether the animation is
    /// running.
    /// </summary>
    public void ResetSprite()
    {
        mIndex = 0;
        if (this.mSprite != null && this.mSpriteNames.Count > 0)
        {
            this.mSprite.spriteName = this.mSpriteNames[mIndex];
            if (this.mSnap) mSprite.MakePixelPerfect();
        }
    }
}
