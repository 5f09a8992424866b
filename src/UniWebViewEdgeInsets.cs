/*
 * Holds four integer margins and compares them by value, with == and != following Equals rather
 * than reference identity.
 */
using UnityEngine;

[System.Serializable]
public class UniWebViewEdgeInsets
{
    public int top;
    public int left;
    public int bottom;
    public int right;

    public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight)
    {
        top = aTop;
        left = aLeft;
        bottom = aBottom;
        right = aRight;
    }

    public override int GetHashCode()
    {
        // Sums the sides, so equal insets hash alike, while (1,0,0,0) and (0,1,0,0) also share
        // hash 1.
        return top + left + bottom + right;
    }

    public override bool Equals(object obj)
    {
        // Requires the exact same type, so a subclass instance never equals a base instance.
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        UniWebViewEdgeInsets o = (UniWebViewEdgeInsets)obj;
        return ((top == o.top)&&(left == o.left)&&(bottom == o.bottom)&&(right == o.right));
    }

    public static bool operator == (UniWebViewEdgeInsets inset1, UniWebViewEdgeInsets inset2)
    {
        // Checks the left side for null first so Equals is never called on null; two nulls count
        // as equal.
        if (ReferenceEquals(inset1, null))
        {
            return ReferenceEquals(inset2, null);
        }
        return inset1.Equals(inset2);
    }

    public static bool operator != (UniWebViewEdgeInsets inset1, UniWebViewEdgeInsets inset2)
    {
        return !(inset1 == inset2);
    }
}
