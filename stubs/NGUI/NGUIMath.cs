// Replacement for NGUI's NGUIMath: pixel rect to UV rect, and pivot to relative offset.
using UnityEngine;

public static class NGUIMath
{
    // Pixel rect measured from the texture's top-left corner -> UV rect (0..1, origin bottom-left).
    public static Rect ConvertToTexCoords(Rect rect, int width, int height)
    {
        if (width == 0 || height == 0) return rect;
        return new Rect(rect.x / width, 1f - (rect.y + rect.height) / height, rect.width / width, rect.height / height);
    }

    // Left/Bottom = 0, Center = 0.5, Right/Top = 1.
    public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
    {
        Vector2 v = Vector2.zero;
        if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom) v.x = 0.5f;
        else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;
        if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right) v.y = 0.5f;
        else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
        return v;
    }
}
