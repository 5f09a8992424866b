// Replacement for NGUI's UILabel: a widget holding a text and its font size and style.
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Effect { None, Shadow, Outline }
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

    [SerializeField] string mText = "";
    [SerializeField] int mFontSize = 16;
    [SerializeField] Effect mEffectStyle = Effect.None;
    [SerializeField] Overflow mOverflow = Overflow.ShrinkContent;

    public string text { get { return mText; } set { mText = value ?? ""; } }
    public int fontSize { get { return mFontSize; } set { mFontSize = value; } }
    public Effect effectStyle { get { return mEffectStyle; } set { mEffectStyle = value; } }
    public Overflow overflowMethod { get { return mOverflow; } set { mOverflow = value; } }
}
