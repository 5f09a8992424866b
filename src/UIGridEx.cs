/*
 * Lays out the active child widgets of a widget in a table, or in one row or one column, inside
 * that parent widget. ResetPosition gathers each active child that has a UIWidget and hands the
 * list to the static TableLayout. TableLayout and RowLayout each work in two passes: first they
 * measure the largest size per row and per column, then they place each widget from a start corner
 * found from the parent's corners and the align pivot. Both share two static scratch arrays, so
 * every instance and both methods reuse the same buffers. Outside play mode, each widget and
 * transform they change is registered for undo.
 */
using UnityEngine;

#region

using System.Collections.Generic;

#endregion

[AddComponentMenu("NGUI/Interaction/GridEx")]
public class UIGridEx : UIWidgetContainer
{
    /// <summary>
    /// A value of zero or less puts all widgets in one row, because TableLayout then uses the
    /// widget count as the column count.
    /// </summary>
    public int m_columns;
    /// <summary>
    /// Pivot that places the whole block of cells inside the parent. It does not align widgets
    /// inside their own cells.
    /// </summary>
    public UIWidget.Pivot m_align = UIWidget.Pivot.Center;
    public int x_padding = 25;
    public int y_padding = 25;

    /// <summary>
    /// Static buffers that hold the largest height per row and width per column. They start with 10
    /// entries and are swapped for bigger arrays when a layout needs more. Each call clears and
    /// reads only its first rows or columns entries.
    /// </summary>
    private static float[] row_heights = new float[10];
    private static float[] col_widths = new float[10];

    protected virtual void Start()
    {
        // The component is switched off at once, so a layout happens only when Reposition is
        // called, whether from code or from the Execute context menu.
        enabled = false;
    }

    [ContextMenu("Execute")]
    public virtual void Reposition()
    {
        ResetPosition();
    }

    protected void ResetPosition()
    {
        // The parent must be a UIWidget on this same object. Without one, no layout is done.
        var parent = transform.GetComponent<UIWidget>();
        if (parent == null)
        {
            return;
        }
        var ws = new List<UIWidget>();
        for (int i = 0, c = transform.childCount; i < c; ++i)
        {
            Transform t = transform.GetChild(i);
            var w = t.GetComponent<UIWidget>();

            // activeSelf checks only the child's own flag, so a child that is hidden only by its
            // parents would still be laid out.
            if (w == null || !w.gameObject.activeSelf)
            {
                continue;
            }
            ws.Add(w);
        }
        UIGridEx.TableLayout(parent, ws, m_columns, x_padding, y_padding, m_align);
    }

    /// <summary>
    /// Returns true only outside play mode. Undo steps are therefore recorded only for editor
    /// edits.
    /// </summary>
    private static bool NeedRedo()
    {
        if (Application.isPlaying)
        {
            return false;
        }
        return true;
    }

    public static void TableLayout(UIWidget parent, List<UIWidget> ws, int columns, int x_padding, int y_padding, UIWidget.Pivot align)
    {
        TableLayout(parent, ws, columns, x_padding, y_padding, align, false);
    }

    public static void TableLayout(UIWidget parent, List<UIWidget> ws, int columns, int x_padding, int y_padding, UIWidget.Pivot align, bool adjustParentSize)
    {
        // The column count is clamped to 1..ws.Count. For example, with 5 widgets, asking for 0 or
        // 7 columns gives 5 columns in one row. An empty list ends here and, if asked, shrinks the
        // parent to 0 by 0.
        if (columns <= 0)
        {
            columns = ws.Count;
        }
        if (columns > ws.Count)
        {
            columns = ws.Count;
        }
        if (columns == 0)
        {
            if (adjustParentSize && parent != null)
            {
                parent.width = 0;
                parent.height = 0;
            }
            return;
        }

        // Ceiling division. For example, 7 widgets in 3 columns give (7+2)/3 = 3 rows, and the
        // last row holds one widget.
        int rows = (ws.Count + columns - 1) / columns;
        if (rows > row_heights.Length)
        {
            row_heights = new float[rows];
        }
        if (columns > col_widths.Length)
        {
            col_widths = new float[columns];
        }

        int col = 0;
        int row = 0;

        for (int r = 0; r < rows; ++r)
        {
            row_heights[r] = 0;
        }

        for (int c = 0; c < columns; ++c)
        {
            col_widths[c] = 0;
        }

        // Widget i falls in row i / columns and column i % columns. Its size is multiplied by its
        // local scale before it is compared.
        for (int i = 0; i < ws.Count; ++i)
        {
            UIWidget w = ws[i];
            // The compare and the stored value both use the scaled size.
            if (w.height * w.transform.localScale.y > row_heights[row])
            {
                row_heights[row] = w.height * w.transform.localScale.y;
            }
            if (w.width * w.transform.localScale.x > col_widths[col])
            {
                col_widths[col] = w.width * w.transform.localScale.x;
            }
            if (++col >= columns)
            {
                col = 0;
                ++row;
            }
        }

        // The total is the sum of the column widths plus the gaps between columns. For example,
        // columns of 100 and 80 with padding 25 give 205.
        float width = (columns - 1) * x_padding;
        for (int c = 0; c < columns; ++c)
        {
            float w = col_widths[c];
            width += w;
        }

        float height = (rows - 1) * y_padding;
        for (int r = 0; r < rows; ++r)
        {
            float h = row_heights[r];
            height += h;
        }

        // grid Parent widget size
        Vector3[] corners = parent.localCorners;
        if (adjustParentSize)
        {
            if (UIGridEx.NeedRedo())
            {
                NGUITools.RegisterUndo(parent, "gridex");
                NGUITools.RegisterUndo(parent.transform, "gridex");
            }

            // The parent size is rounded up to whole units. The corners are read again because
            // they depend on the new size.
            int iw = Mathf.CeilToInt(width);
            int ih = Mathf.CeilToInt(height);
            parent.width = iw;
            parent.height = ih;
            corners = parent.localCorners;
        }

        // The pivot offset runs from 0 to 1 from left to right and from bottom to top. Subtracting
        // 1 turns y into 0..-1, so the start is measured down from the top-left corner,
        // corners[1]. For example, Center gives (0.5, -0.5).
        Vector2 offset = NGUIMath.GetPivotOffset(align);
        offset.y -= 1f;

        // calculate the actual remained real parent width/height by transform's scale
        float pw = parent.width * parent.transform.localScale.x;
        float ph = parent.height * parent.transform.localScale.y;
        // Spare space times the offset sets the start. For example, a parent 300 wide at scale 1
        // with its left edge at -150 and content 205 wide under Center gives -150 + 95*0.5 =
        // -102.5, which the int cast truncates to -102.
        int startx = (int)(corners[0].x + (pw - width) * offset.x);
        int starty = (int)(corners[1].y + (ph - height) * offset.y);

        col = 0;
        row = 0;
        float x = startx;
        float y = starty;

        for (int i = 0; i < ws.Count; ++i)
        {
            UIWidget w = ws[i];

            if (UIGridEx.NeedRedo())
            {
                NGUITools.RegisterUndo(w, "gridex");
                NGUITools.RegisterUndo(w.transform, "gridex");
            }

            float cw = col_widths[col];
            float rh = row_heights[row];

            // scale offset
            float ox = x + (cw - w.width * w.transform.localScale.x) / 2;
            float oy = y - (rh - w.height * w.transform.localScale.y) / 2;

            Vector3 pos = w.transform.localPosition;
            Vector2 pivot = w.pivotOffset;

            // The widget is placed where its own pivot should fall, rounded to whole units. For
            // example, with a cell 100 wide at x = -102 and a widget 60 wide with pivot x 0.5, ox
            // = -82 and pos.x = round(-82 + 30) = -52.
            pos.x = Mathf.Round(Mathf.Lerp(ox, ox + w.width * w.transform.localScale.x, pivot.x));
            pos.y = Mathf.Round(Mathf.Lerp(oy - w.height * w.transform.localScale.y, oy, pivot.y));

            w.transform.localPosition = pos;
            // After the last column, x goes back to startx and y drops by the row height plus
            // y_padding. Otherwise x moves right by the column width plus x_padding.
            if (++col >= columns)
            {
                col = 0;
                ++row;
                x = startx;
                y -= rh + y_padding;
            }
            else
            {
                x += cw + x_padding;
            }
        }
    }

    /// <summary>
    /// A variant that makes one row when horizontal, or else one column. It measures unscaled
    /// sizes, uses the same padding in both directions, and keeps margin free on every side of the
    /// parent before aligning. A horizontal call with no widgets returns without touching the
    /// parent.
    /// </summary>
    public static void RowLayout(UIWidget parent, List<UIWidget> ws, bool horizontal, int padding, int margin, UIWidget.Pivot align, bool adjustParentSize)
    {
        int columns = 0;
        if (horizontal)
        {
            columns = ws.Count;
        }
        else
        {
            columns = 1;
        }
        if (columns == 0)
        {
            return;
        }

        int rows = (ws.Count + columns - 1) / columns;
        if (rows > row_heights.Length)
        {
            row_heights = new float[rows];
        }
        if (columns > col_widths.Length)
        {
            col_widths = new float[columns];
        }

        int col = 0;
        int row = 0;

        for (int r = 0; r < rows; ++r)
        {
            row_heights[r] = 0;
        }

        for (int c = 0; c < columns; ++c)
        {
            col_widths[c] = 0;
        }

        for (int i = 0; i < ws.Count; ++i)
        {
            UIWidget w = ws[i];
            if (w.height > row_heights[row])
            {
                row_heights[row] = w.height;
            }
            if (w.width > col_widths[col])
            {
                col_widths[col] = w.width;
            }
            if (++col >= columns)
            {
                col = 0;
                ++row;
            }
        }

        float width = (columns - 1) * padding;
        for (int c = 0; c < columns; ++c)
        {
            float w = col_widths[c];
            width += w;
        }

        float height = (rows - 1) * padding;
        for (int r = 0; r < rows; ++r)
        {
            float h = row_heights[r];
            height += h;
        }

        // grid Parent widget size
        Vector3[] corners = parent.localCorners;
        if (adjustParentSize)
        {
            if (UIGridEx.NeedRedo())
            {
                NGUITools.RegisterUndo(parent, "gridex");
                NGUITools.RegisterUndo(parent.transform, "gridex");
            }
            int iw = Mathf.CeilToInt(width);
            int ih = Mathf.CeilToInt(height);
            parent.width = iw;
            parent.height = ih;
            corners = parent.localCorners;
        }

        Vector2 offset = NGUIMath.GetPivotOffset(align);
        offset.y -= 1f;

        // The margin is taken off both sides and then added back at the near edge. For example, a
        // parent 300 wide with content 205, margin 10 and Center gives an x of left + (300 - 205 -
        // 20) * 0.5 + 10, which is left + 47.5.
        int startx = (int)(corners[0].x + (parent.width - width - 2 * margin) * offset.x + margin);
        int starty = (int)(corners[1].y + (parent.height - height - 2 * margin) * offset.y - margin);

        col = 0;
        row = 0;
        float x = startx;
        float y = starty;

        for (int i = 0; i < ws.Count; ++i)
        {
            UIWidget w = ws[i];

            if (UIGridEx.NeedRedo())
            {
                NGUITools.RegisterUndo(w, "gridex");
                NGUITools.RegisterUndo(w.transform, "gridex");
            }

            float cw = col_widths[col];
            float rh = row_heights[row];

            // Unlike TableLayout, each widget is aligned inside its cell by the same align pivot.
            // SetRect takes the bottom-left corner, hence posy - w.height.
            float posx = x + (cw - w.width) * offset.x;
            float posy = y + (rh - w.height) * offset.y;
            w.SetRect(posx, posy - w.height, w.width, w.height);
            if (++col >= columns)
            {
                col = 0;
                ++row;
                x = startx;
                y -= rh + padding;
            }
            else
            {
                x += cw + padding;
            }
        }
    }
}
