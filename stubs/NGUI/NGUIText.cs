// Replacement for NGUI's NGUIText: the colour <-> "RRGGBB" hex used in [RRGGBB] label colour codes.
using UnityEngine;

public static class NGUIText
{
    public static string EncodeColor(Color c)
    {
        Color32 c32 = c;
        return c32.r.ToString("X2") + c32.g.ToString("X2") + c32.b.ToString("X2");
    }

    // Reads six hex digits at offset; alpha is 1.
    public static Color ParseColor(string text, int offset)
    {
        int r = System.Convert.ToInt32(text.Substring(offset, 2), 16);
        int g = System.Convert.ToInt32(text.Substring(offset + 2, 2), 16);
        int b = System.Convert.ToInt32(text.Substring(offset + 4, 2), 16);
        return new Color(r / 255f, g / 255f, b / 255f, 1f);
    }
}
