/*
 * Shares reusable StringBuilder objects through a static pool whose reset action clears a builder
 * by zeroing its length.
 */
using System.Text;

public static class JsonTreeEx
{
    public static SimplePool2<StringBuilder> s_sbPool = new SimplePool2<StringBuilder>((sb) => { sb.Length = 0; });

    public static StringBuilder AllocateSB()
    {
        return s_sbPool.Allocate();
    }

    public static void FreeSB(StringBuilder sb)
    {
        s_sbPool.Free(sb);
    }
}
