// Replaces the SimpleJSON plug-in (JSONNode, JSONClass, JSONArray in the global namespace) with the members src/DraviDex calls; parsing goes through System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONNode
{
    static readonly JsonSerializerOptions s_options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    // A missing key or index reads as a null node: Value "", numbers 0, and it equals null.
    public virtual JSONNode this[string key] { get { return new JSONData(null, JSONData.Kind.Null); } set { } }
    public virtual JSONNode this[int index] { get { return new JSONData(null, JSONData.Kind.Null); } }
    public virtual string Value { get { return string.Empty; } }
    public virtual int Count { get { return 0; } }

    public double AsDouble
    {
        get
        {
            double d;
            return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
        }
    }

    public int AsInt { get { return (int)AsDouble; } }
    public JSONArray AsArray { get { return this as JSONArray; } }

    internal virtual bool IsNull { get { return false; } }
    internal virtual void Write(StringBuilder sb) { }

    public override string ToString()
    {
        var sb = new StringBuilder();
        Write(sb);
        return sb.ToString();
    }

    internal static string Quote(string s)
    {
        return JsonSerializer.Serialize(s, s_options);
    }

    public static JSONNode Parse(string aJSON)
    {
        // Parsing is strict: malformed, empty or null text throws JsonException, whereas
        // SimpleJSON's own tokenizer also takes looser input such as unquoted values.
        using (JsonDocument doc = JsonDocument.Parse(aJSON ?? string.Empty))
            return Read(doc.RootElement);
    }

    static JSONNode Read(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                var c = new JSONClass();
                foreach (JsonProperty p in e.EnumerateObject())
                    c[p.Name] = Read(p.Value);
                return c;
            case JsonValueKind.Array:
                var a = new JSONArray();
                foreach (JsonElement x in e.EnumerateArray())
                    a.Add(Read(x));
                return a;
            case JsonValueKind.String:
                return new JSONData(e.GetString(), JSONData.Kind.String);
            case JsonValueKind.Number:
                return new JSONData(e.GetRawText(), JSONData.Kind.Number);
            case JsonValueKind.True:
            case JsonValueKind.False:
                return new JSONData(e.GetRawText(), JSONData.Kind.Bool);
            default:
                return new JSONData(null, JSONData.Kind.Null);
        }
    }

    public static implicit operator JSONNode(string s)
    {
        return s == null ? new JSONData(null, JSONData.Kind.Null) : new JSONData(s, JSONData.Kind.String);
    }

    public static implicit operator string(JSONNode d)
    {
        return ReferenceEquals(d, null) ? null : d.Value;
    }

    public static bool operator ==(JSONNode a, object b)
    {
        bool aNull = ReferenceEquals(a, null) || a.IsNull;
        if (b == null)
            return aNull;
        if (b is string s)
            return !aNull && a.Value == s;
        if (b is JSONNode n && n.IsNull)
            return aNull;
        return ReferenceEquals(a, b);
    }

    public static bool operator !=(JSONNode a, object b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return this == obj;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}

internal class JSONData : JSONNode
{
    internal enum Kind { String, Number, Bool, Null }
    readonly string m_value;
    readonly Kind m_kind;

    internal JSONData(string value, Kind kind)
    {
        m_value = value;
        m_kind = kind;
    }

    public override string Value { get { return m_value ?? string.Empty; } }
    internal override bool IsNull { get { return m_kind == Kind.Null; } }

    internal override void Write(StringBuilder sb)
    {
        if (m_kind == Kind.String)
            sb.Append(Quote(m_value));
        else
            sb.Append(m_kind == Kind.Null ? "null" : m_value);
    }
}

public class JSONClass : JSONNode
{
    readonly Dictionary<string, JSONNode> m_dict = new Dictionary<string, JSONNode>();

    public override JSONNode this[string key]
    {
        get
        {
            JSONNode n;
            return m_dict.TryGetValue(key, out n) ? n : base[key];
        }
        set { m_dict[key] = value ?? new JSONData(null, JSONData.Kind.Null); }
    }

    public override int Count { get { return m_dict.Count; } }

    internal override void Write(StringBuilder sb)
    {
        sb.Append('{');
        bool first = true;
        foreach (var kv in m_dict)
        {
            if (!first)
                sb.Append(',');
            first = false;
            sb.Append(Quote(kv.Key)).Append(':');
            kv.Value.Write(sb);
        }
        sb.Append('}');
    }
}

public class JSONArray : JSONNode
{
    readonly List<JSONNode> m_list = new List<JSONNode>();

    /// <summary>
    /// Read-only here, and Add below is internal, whereas SimpleJSON's JSONArray indexer also sets
    /// or appends and its Add is public.
    /// </summary>
    public override JSONNode this[int index]
    {
        get { return index >= 0 && index < m_list.Count ? m_list[index] : base[index]; }
    }

    public override int Count { get { return m_list.Count; } }

    internal void Add(JSONNode n)
    {
        m_list.Add(n);
    }

    internal override void Write(StringBuilder sb)
    {
        sb.Append('[');
        for (int i = 0; i < m_list.Count; i++)
        {
            if (i > 0)
                sb.Append(',');
            m_list[i].Write(sb);
        }
        sb.Append(']');
    }
}
