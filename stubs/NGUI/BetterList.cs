// Replacement for NGUI's BetterList<T>: a growable array whose buffer and size the caller reads directly.
using System;

public class BetterList<T>
{
    public T[] buffer;
    public int size = 0;

    public T this[int i]
    {
        get { return buffer[i]; }
        set { buffer[i] = value; }
    }

    public void Add(T item)
    {
        if (buffer == null) buffer = new T[8];
        else if (size == buffer.Length) Array.Resize(ref buffer, size * 2);
        buffer[size++] = item;
    }

    public void Clear() { size = 0; }

    public void Sort(Comparison<T> comparer)
    {
        if (size > 1) Array.Sort(buffer, 0, size, System.Collections.Generic.Comparer<T>.Create(comparer));
    }
}
