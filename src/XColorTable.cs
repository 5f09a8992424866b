/*
 * Maps colour names, "r.g.b" or "r.g.b.a" strings and item quality levels 1–5 to Unity colours,
 * NGUI colour tags, letters and localized names. All tables are static and filled once by the
 * static constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class XColorTable{
    private static Dictionary<string, Color> s_clrTable = new Dictionary<string, Color>();
    private static List<Color> s_quality_colorTable = new List<Color>();
    public static Color purple = new Color32(163, 73, 164, 255);
    public static Color orange = new Color32(255, 128, 64, 255);
    public static Color quality_green = new Color32(50, 255, 0, 255);
    public static Color quality_orange = new Color32(255, 102, 0, 255);
    public static Color quality_blue = new Color32(0, 255, 255, 255);
    public static Color quality_purple = new Color32(255, 0, 255, 255);
    public static Color pink = new Color32(218, 96, 164, 255);

    /// <summary>
    /// Static field initializers run in textual order before this body, so s_quality_letters,
    /// declared further down, already exists when letters are added.
    /// </summary>
    static XColorTable()
    {
        s_clrTable["blue"] = Color.blue;
        s_clrTable["black"] = Color.black;
        s_clrTable["cyan"] = Color.cyan;
        s_clrTable["green"] = Color.green;
        s_clrTable["gray"] = Color.gray;
        s_clrTable["magenta"] = Color.magenta;
        s_clrTable["red"] = Color.red;
        s_clrTable["white"] = Color.white;
        s_clrTable["yellow"] = Color.yellow;

        s_clrTable["purple"] = purple;
        s_clrTable["orange"] = orange;
        s_clrTable["pink"] = pink;

        s_quality_colorTable.Add(Color.white);
        s_quality_colorTable.Add(quality_green);
        s_quality_colorTable.Add(quality_blue);
        s_quality_colorTable.Add(quality_purple);
        s_quality_colorTable.Add(quality_orange);
        s_quality_letters.Add("D");
        s_quality_letters.Add("C");
        s_quality_letters.Add("B");
        s_quality_letters.Add("A");
        s_quality_letters.Add("S");

    }

    /// <summary>
    /// Exact, case-sensitive table lookup comes first. Other strings must be 3 or 4 dot-separated
    /// decimals on a 0–255 scale: "255.128.0" gives (1, about 0.502, 0, 1). Any other piece count
    /// returns black. Non-numeric parts make Convert.ToInt32 throw.
    /// </summary>
    public static Color NameToColor(string name)
    {
        Color clr;
        if (s_clrTable.TryGetValue(name, out clr))
        {
            return clr;
        }

        string[] ss = name.Split('.');
        float alpha = 1;
        if (ss.Length < 3 || ss.Length > 4)
        {
            return Color.black;
        }

        if (ss.Length == 4)
        {
            alpha = Convert.ToInt32(ss[3]) / 255f;
        }

        return new Color(Convert.ToInt32(ss[0]) / 255f, Convert.ToInt32(ss[1]) / 255f, Convert.ToInt32(ss[2]) / 255f, alpha);
    }

    public static Color BBCodeToColor(string bbcode)
    {
        return NGUIText.ParseColor(bbcode, 0);
    }

    public static string NameToBBCode(string name)
    {
        Color clr = NameToColor(name);

        return ColorToBBCode(clr);
    }

    /// <summary>
    /// Wraps NGUI's colour encoding in square brackets to form an inline colour tag for label text.
    /// </summary>
    public static string ColorToBBCode(Color clr)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append("[");
        sb.Append(NGUIText.EncodeColor(clr));
        sb.Append("]");

        return sb.ToString();
    }

    public static Color GetRandomColor()
    {
        List<Color> colorList = s_clrTable.Values.ToList();
        int index = GlobalManager.GetRandomRangeInt(0, colorList.Count - 1);
        return colorList[index];
    }

    public static string GetRandomColorName()
    {
        List<string> colorList = s_clrTable.Keys.ToList();
        int index = GlobalManager.GetRandomRangeInt(0, colorList.Count - 1);
        return colorList[index];
    }

    /// <summary>
    /// Quality 1 to 5 maps to index 0 to 4: white, green, blue, purple, orange. Anything else gives
    /// white.
    /// </summary>
    public static Color QualityToColor(int q)
    {
        --q;
        if (q >= 0 && q < s_quality_colorTable.Count)
        {
            return s_quality_colorTable[q];
        }

        return Color.white;
    }
    
    private static List<string> s_quality_letters = new List<string>();
    /// <summary>
    /// 1 gives "D" and 5 gives "S". Out-of-range values fall back to "D".
    /// </summary>
    public static string QualityToLetter(int q)
    {
        --q;
        if (q >= 0 && q < s_quality_letters.Count)
        {
            return s_quality_letters[q];
        }

        return s_quality_letters[0];
    }

    public static string QualityToName(int q)
    {
        // Keys run from "s_quality_1" to "s_quality_5". Other values use key 1.
        if (q >= 1 && q <= 5)
            return Localization.Get("s_quality_" + q);
        else
            return Localization.Get("s_quality_1");
    }
}
