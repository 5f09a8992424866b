/*
 * A string-keyed dictionary of JSON-style values, read and written through dotted paths such as
 * "a.b.0", with an optional prototype tree that reads fall back to when a value is missing or
 * null. Setters call CheckFrozen, then __ensurePath creates any missing intermediate JsonTree
 * nodes and returns the parent tree and final key, and the value is written there. Getters go
 * through __GetValue, which walks own members (nested dictionaries by key, List<object> by numeric
 * index) and then the prototype chain, converting the result with System.Convert. Trees can come
 * from a shared pool, where the frozen flag marks freed ones. SimpleJson handles parsing,
 * serialization and Clone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;


/// <summary>
/// jsontree
/// 这个的结构和JSON的一样，而且通过SimpleJson库 可以直接转成Json格式python才可以读取的格式
/// </summary>
public class JsonTree : IEnumerable, IDictionary<string, object>, IResetable
{
    /// <summary>
    /// Backs AllocateJsonTree and FreeJsonTree: trees handed out are unfrozen, and trees handed
    /// back are frozen.
    /// </summary>
    static SimplePool<JsonTree> s_jsonPool = new SimplePool<JsonTree>();
    /// <summary>
    /// When true, CheckFrozen throws, which blocks every mutator that calls it (setters, Add(key,
    /// value), Clear, Remove, the indexer setter).
    /// </summary>
    private bool m_frozen;

    public JsonTree()
    {

    }

    static JsonTree()
    {
        // A single shared instance, frozen at type initialisation so that writes through
        // CheckFrozen throw instead of changing what every user of Empty sees.
        Empty = new JsonTree();
        Empty.frozen = true;
    }

    /// <summary>
    /// 枚举同key
    /// </summary>
    /// <returns></returns>
    IEnumerator IEnumerable.GetEnumerator()
    {
        // Own members come first, then the prototype's direct members whose key has no non-null
        // own value; the prototype's own prototype is not enumerated. An own key mapped to null
        // does not shadow, so that key can appear twice.
        foreach (var o in m_members)
            yield return o;

        if (prototype != null)
        {
            IDictionary<string, object> prot_mems = prototype.m_members;
            foreach (var o in prot_mems)
            {
                if (HaveOwnValue(o.Key))
                    continue;

                yield return o;
            }
        }
    }

    //jsontree分配处
    public static JsonTree AllocateJsonTree()
    {
        // The pool may hand back a tree that was frozen in FreeJsonTree, so the flag is cleared
        // here before any setter runs.
        JsonTree jt = s_jsonPool.Allocate();
        jt.frozen = false;
        return jt;
    }

    public static void FreeJsonTree(JsonTree jt)
    {
        // A tree that is already frozen (Empty, or one freed twice) fails the assert; freezing
        // after Free makes later writes through a stale reference throw.
        GlobalManager.Assert(jt.frozen == false);
        s_jsonPool.Free(jt);
        jt.frozen = true;
    }

    public void Reset()
    {
        // Clear throws on a frozen tree and also drops the prototype.
        this.Clear();
    }

    /// <summary>
    /// Consulted only by reads; writes always land in own members. __GetValue, the indexer getter
    /// and ContainsKey follow the whole chain, while enumeration, GetKeys and Values look only one
    /// level down.
    /// </summary>
    public JsonTree prototype
    {
        get;
        set;
    }

    public bool frozen
    {
        get
        {
            return m_frozen;
        }
        set
        {
            m_frozen = value;
        }
    }

    public void CheckFrozen()
    {
        if (m_frozen)
        {
            throw new System.Exception("jsontree is frozen!");
        }
    }

    public bool SetJsonString(string jsonString)
    {
        try
        {
            // The whole member store is replaced by the deserialized tree, and the prototype is
            // kept. If parsing throws, the exception is logged and m_members stays as it was.
            m_members = SimpleJson.SimpleJson.DeserializeObject<JsonTree>(jsonString, new SimpleJson.PocoJsonSerializerStrategy());
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
            return false;
        }
        return true;
    }

    public override string ToString()
    {
        // Clone depends on this text round trip.
        return SimpleJson.SimpleJson.SerializeObject(this, EmptySerialzerStrategy.EMPTY);
    }

    public bool SetJsonString(string path, string jsonString)
    {
        if (m_frozen)
            throw new System.Exception("jsontree is frozen!");
        // Parsed without the JsonTree strategy, so nested objects here may not be JsonTree
        // instances, and GetSubJsonTree and __ensurePath cannot step into them. Text that parses
        // to null (such as "null") is rejected.
        object obj = SimpleJson.SimpleJson.DeserializeObject(jsonString);
        if (obj == null)
        {
            Debug.LogError("bad json string " + jsonString);
            return false;
        }
        string last;
        JsonTree target = __ensurePath(path, out last);
        if (target == null)
            return false;

        target[last] = obj;
        return true;
    }

    public string ToJsonString(string name)
    {
        // Looks at a single own key only: no path splitting and no prototype.
        if (!m_members.ContainsKey(name))
            return string.Empty;

        object obj = m_members[name];
        // For a nested JsonTree this gives JSON text; for other values it gives their plain
        // ToString.
        return obj.ToString();
    }

    public void SetString(string path, string value)
    {

        // Same pattern in every setter. For example, SetInt("a.b.c", 5) on an empty tree creates a
        // and a.b as JsonTree, then sets a.b["c"] = 5. If an intermediate segment holds a
        // non-JsonTree value, nothing is written. An intermediate found only in the prototype
        // resolves to the prototype's subtree, so the write lands there.
        CheckFrozen();

        string last;
        JsonTree target = __ensurePath(path, out last);
        if (target == null)
            return;

        target[last] = value;
    }

    public void SetStringList(string path, List<string> l)
    {
        CheckFrozen();
        string last;
        JsonTree target = __ensurePath(path, out last);
        if (target == null)
            return;

        // The caller's list object itself is stored, so later edits to l show through the tree.
        target[last] = l;
    }

    public void SetInt(string path, int value)
    {
        CheckFrozen();

        string last;
        JsonTree target = __ensurePath(path, out last);
        if (target == null)
            return;

        target[last] = value;
    }

    public void SetIntList(string path, List<int> l)
    {
        CheckFrozen();
        string last;
        JsonTree target = __ensurePath(path, out last);
        if (target == null)
            return;

        target[last] = l;
    }

    public void SetFloat(string path, float value)
    {
        CheckFrozen();

        string last;
        JsonTree target = __ensurePath(path, out last);
        if (target == null)
            return;

        target[last] = value;
    }

    public void SetTime(string path, DateTime value)
    {
        CheckFrozen();

        string last;
        JsonTree target = __ensurePath(path, out last);
        if (target == null)
            return;

        target[last] = value;
    }

    public void SetBool(string path, bool value)
    {
        CheckFrozen();

        string last;
        JsonTree target = __ensurePath(path, out last);
        if (target == null)
            return;

        target[last] = value;
    }

    public void SetSubJsonTree(string path, JsonTree value)
    {
        CheckFrozen();

        string last;
        JsonTree target = __ensurePath(path, out last);
        if (target == null)
            return;
        target[last] = value;
    }

    public void SetEventCallback(string path, CsCallbackFunc value)
    {
        // Stored as a plain object. GetEventCallback returns null if the value is missing or of
        // another type.
        SetObject(path, value);
    }

    public CsCallbackFunc GetEventCallback(string path)
    {
        return GetObject(path) as CsCallbackFunc;
    }

    public void SetObject(string path, object value)
    {
        CheckFrozen();

        string last;
        JsonTree target = __ensurePath(path, out last);
        if (target == null)
            return;

        target[last] = value;
    }

    public string GetString(string path)
    {
        // Missing or null values read as the empty string.
        return GetString(path, string.Empty);
    }

    public List<string> GetStringList(string path)
    {
        object obj = __GetValue(path);
        // Any IEnumerable qualifies, including a string: a stored "abc" reads as ["a", "b", "c"].
        IEnumerable stringsEnumerator = obj as IEnumerable;
        if (stringsEnumerator == null)
            return s_emptyStringList;

        return stringsEnumerator.Cast<object>().Select(e =>
        {
            // Each call builds a new list, so editing the result never changes the stored value.
            return Convert.ToString(e);
        })
            .ToList();
    }


    public string GetString(string path, string def)
    {
        object obj = __GetValue(path);
        if (obj == null)
            return def;

        // Numbers and other values are turned into text with Convert.ToString, so a stored 5 reads
        // as "5".
        return Convert.ToString(obj);
    }

    public bool GetBool(string path)
    {
        return GetBool(path, false);
    }

    public bool GetBool(string path, bool def)
    {
        object obj = __GetValue(path);
        if (obj == null)
            return def;

        // Strings must be "true" or "false" (any case), or Convert throws FormatException.
        // Non-zero numbers read as true.
        return Convert.ToBoolean(obj);
    }

    public int GetInt(string path)
    {
        return GetInt(path, 0);
    }

    public int GetInt(string path, int def)
    {
        object obj = __GetValue(path);
        if (obj == null)
            return def;

        // Fractional numbers round to even: 2.5 gives 2 and 3.5 gives 4. Unparsable strings throw.
        return Convert.ToInt32(obj);
    }
    public List<int> GetIntList(string path)
    {
        object obj = __GetValue(path);
        IEnumerable numbersEnumerator = obj as IEnumerable;
        if (numbersEnumerator == null)
            return s_emptyIntList;

        return numbersEnumerator.Cast<object>().Select(e =>
        {
            // When the value is a string, each element is a char, so "12" gives the character
            // codes [49, 50].
            return Convert.ToInt32(e);
        })
            .ToList();
    }

    public List<float> GetFloatList(string path)
    {
        object obj = __GetValue(path);
        IEnumerable numbersEnumerator = obj as IEnumerable;
        if (numbersEnumerator == null)
            return s_emptyFloatList;

        return numbersEnumerator.Cast<object>().Select(e =>
        {
            return Convert.ToSingle(e);
        })
            .ToList();
    }

    public float GetFloat(string path)
    {
        return GetFloat(path, 0);
    }

    public float GetFloat(string path, float def)
    {
        object obj = __GetValue(path);
        // An empty string counts as missing.
        if ((obj is string) && string.IsNullOrEmpty(obj as string))
            return def;
        if (obj == null)
            return def;

        float f;
        try
        {
            // Unlike GetInt and GetBool, a conversion failure here is logged and def is returned
            // instead of throwing.
            f = Convert.ToSingle(obj);
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
            f = def;
        }
        return f;
    }

    public T GetEnum<T>(string path) 
    {
        // The enum's zero value, which also serves as the fallback for missing keys.
        T def = (T)System.Enum.ToObject(typeof(T), 0);
        return GetEnum<T>(path, def);
    }

    public T GetEnum<T>(string path, T def) 
    {
        // GetInt returns 0 for a missing key, so a stored 0 and an absent key both give def. A
        // stored 3 gives (T)3 even when no member has that value, and a non-enum T makes
        // Enum.ToObject throw.
        int value = GetInt(path);
        if (value == 0)
            return def;

        T result = (T)System.Enum.ToObject(typeof(T), value);
        return result;
    }

    // Actor kind in "type", by name (e.g. "boss") or number; any other value is a plain monster (0).
    public ACTOR_TYPE type
    {
        get
        {
            ACTOR_TYPE t;
            // Matching ignores case, and numeric text is accepted even for undefined values, so
            // "99" gives (ACTOR_TYPE)99. A missing key reads as "", which fails to parse.
            return Enum.TryParse(GetString("type"), true, out t) ? t : 0;
        }
    }

    public DateTime GetTime(string path)
    {
        // The fallback is the clock time at the moment of the call.
        return GetTime(path, DateTime.Now);
    }

    public DateTime GetTime(string path, DateTime def)
    {
        object obj = __GetValue(path);
        if (obj == null)
            return def;

        if (obj is DateTime)
            return (DateTime)obj;

        DateTime t;
        // Strings are parsed with the current culture; values that are neither DateTime nor
        // parsable strings give def.
        if ((obj is string) && DateTime.TryParse(obj as string, out t))
            return t;

        return def;
    }

    public object GetObject(string path)
    {
        object obj = __GetValue(path);

        return obj;
    }

    public GameObject GetGameObject(string path)
    {
        return GetObject(path) as GameObject;
    }

    public string GetJson(string path)
    {
        JsonTree jt = GetSubJsonTree(path);
        return jt == null ? string.Empty : jt.ToString();
    }

    public JsonTree GetSubJsonTree(string path)
    {
        object obj = __GetValue(path);
        // A value stored as some other dictionary type (for example, from SetJsonString with a
        // path) is not a JsonTree and gives null.
        return (obj is JsonTree) ? (obj as JsonTree) : null;
    }

    public List<JsonTree> GetSubJsonTreeList(string path)
    {
        object obj = __GetValue(path);
        IEnumerable trees = obj as IEnumerable;
        if (trees == null)
            return s_emptyJsList;

        // Every element must be a JsonTree or null, or the cast throws InvalidCastException. Null
        // elements pass through as null.
        return trees.Cast<JsonTree>()
            .ToList();
    }


    public bool IsSubJsonTree(string path)
    {
        object obj = __GetValue(path);
        return (obj != null) && (obj is JsonTree);
    }

    // dictionary enumeration
    public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
    {
        // Same order and shadowing as the non-generic enumerator.
        foreach (var o in m_members)
            yield return o;

        if (prototype != null)
        {
            IDictionary<string, object> prot_mems = prototype.m_members;
            foreach (var o in prot_mems)
            {
                if (HaveOwnValue(o.Key))
                    continue;

                yield return o;
            }
        }
    }

    public float AddFloat(string path, float val)
    {
        CheckFrozen();

        // The read follows the prototype but the write is to own members, so a prototype hp of 10
        // after AddFloat("hp", 5) becomes an own hp of 15. The value is stored as a float even if
        // it was an int.
        float i = GetFloat(path);
        i = i + val;
        SetFloat(path, i);
        return i;
    }

    public int AddInt(string path, int val)
    {
        CheckFrozen();

        // Reads with GetInt, so a stored 2.5 counts as 2 before adding.
        int i = GetInt(path);
        i = i + val;
        SetInt(path, i);
        return i;
    }

    public void AddNumberic(JsonTree jt)
    {
        CheckFrozen();

        // Enumerating jt also yields its prototype's entries. Keys with dots are treated as paths
        // here, and results are stored as floats.
        foreach (var n in jt)
        {
            if (!n.Value.IsNumber())
                continue;
            AddFloat(n.Key, Convert.ToSingle(n.Value));
        }
    }

    //乘法方式进行数值增加
    public void mulNumberic(JsonTree jt)
    {
        CheckFrozen();

        foreach (var n in jt)
        {
            if (!n.Value.IsNumber())
                continue;
            // A key missing here reads as 0, so the product stored is 0. For example, atk missing
            // with factor 2 gives atk = 0.
            float x = GetFloat(n.Key);
            SetFloat(n.Key, x * Convert.ToSingle(n.Value));
        }
    }

    public void AddByPercent(JsonTree pers)
    {
        CheckFrozen();
        foreach (var n in pers)
        {
            if (!n.Value.IsNumber())
                continue;
            // The factor from pers is multiplied by this tree's value for the same key, and the
            // product is added.
            float x = GetFloat(n.Key);
            // For example, atk 200 with factor 0.25 adds 50, giving 250. A key missing here reads
            // as 0 and is written as 0.
            AddFloat(n.Key, Convert.ToSingle(n.Value) * x);
        }
    }

    //数字字段的增加
    public void AddByPercent(float val)
    {
        CheckFrozen();
        // The keys are copied first so that the writes below do not disturb the iteration.
        // Prototype keys are included, so their scaled values become own values. For example, val
        // 0.1 with hp 50 gives 55.
        List<string> keys = GetKeys();
        foreach (var k in keys)
        {
            object obj = this[k];
            if (!obj.IsNumber())
                continue;
            AddFloat(k, Convert.ToSingle(obj) * val);
        }
    }

    //数字字段的所有值乘以固定值
    public void EachMulNumber(float val)
    {
        CheckFrozen();
        // Works from a key snapshot, as in AddByPercent(float). For example, val 2 turns 3 into 6.
        List<string> keys = GetKeys();
        foreach (var k in keys)
        {
            object obj = this[k];
            if (!obj.IsNumber())
                continue;
            SetFloat(k, GetFloat(k) * val);
        }
    }

    //数字字段的所有值加上固定值
    public void EachAddNumber(float val)
    {
        CheckFrozen();
        // Every numeric key, including prototype keys, gets val added. For example, val 1 turns 4
        // into 5.
        List<string> keys = GetKeys();
        foreach (var k in keys)
        {
            object obj = this[k];
            if (!obj.IsNumber())
                continue;
            AddFloat(k, val);
        }
    }


    // get key/value inside tree
    object __GetValue(string path)
    {
        object outValue = __GetOwnerValue(path);
        // A null own value falls through to the prototype, so storing null cannot hide a prototype
        // value. The recursion follows the whole prototype chain.
        if (outValue == null && prototype != null)
            outValue = prototype.__GetValue(path);
        
        return outValue;
    }

    public bool HaveOwnValue(string path)
    {
        // An own key mapped to null counts as absent.
        return __GetOwnerValue(path) != null;
    }

    object __GetOwnerValue(string path)
    {
        object obj = null;
        // A plain key is a single lookup. A dotted path is walked segment by segment: a dictionary
        // step looks up the key, and a List<object> step parses the segment as an index. Anything
        // else ends the walk with null. For example, "items.1.name" reads
        // members["items"][1]["name"].
        if (path.IndexOf(".") == -1)
        {
            m_members.TryGetValue(path, out obj);
        }
        else
        {
            
            string[] paths = path.Split(new char[] { '.' });
            IDictionary<string, object> tree = m_members;
            List<object> ary = null;
            for (int i = 0; i < paths.Length; ++i)
            {
                
                obj = null;
                string sub_path = paths[i];
                if (tree != null)
                {
                    // Nested JsonTrees are reached through TryGetValue, which reads their own
                    // members only, so prototypes of nested trees are not consulted mid-path.
                    bool found = tree.TryGetValue(sub_path, out obj);
                    if (!found)
                        return null;
                    
                } else if (ary != null)
                {
                    int index;
                    if (!System.Int32.TryParse(sub_path, out index))
                        return null;

                    if ((index < 0) || (index >= ary.Count))
                        return null;

                    obj = ary[index];
                }
                else
                {
                    return null;
                }
                tree = obj as IDictionary<string, object>;
                if (tree == null)
                    ary = obj as List<object>;
            }
        }
        return obj;
    }

    // insure the path is reachable
    JsonTree __ensurePath(string path, out string last)
    {
        string[] paths = path.Split(new char[] { '.' });
        JsonTree tree = this;
        // Every segment but the last names a tree, created when missing. "a.b.c" returns the tree
        // at a.b with last = "c", and a path without dots returns this. Add checks each tree's
        // frozen flag.
        for (int i = 0; i < paths.Length - 1; ++i)
        {
            string sub_path = paths[i];
            // ContainsKey and the indexer both consult the prototype, so a segment present only
            // there resolves to the prototype's subtree.
            if (!tree.ContainsKey(sub_path))
            {
                tree.Add(sub_path, new JsonTree());
            }
            tree = tree[sub_path] as JsonTree;
            if (tree == null)
                break;
        }
        last = paths[paths.Length - 1];
        return tree;
    }

    public static string FirstPart(string path)
    {
        int index = path.IndexOf('.');
        // For example, "a.b.c" gives "a", and a path without a dot is returned whole.
        return path.Substring(0, (index != -1) ? index : path.Length);
    }

    public string[] GetKeysArray()
    {
        // Count covers own members only, so the array holds own keys only.
        int count = Count;
        string[] keys = new string[count];
        int i = 0;
        foreach (var it in m_members)
        {
            keys[i++] = it.Key;
        }
        return keys;
    }

    //用于new JsonTree 初始化处
    public static JsonTree Create(params object[] args)
    {
        JsonTree tree = AllocateJsonTree();
        // The arguments are read as key/value pairs, and keys may be dotted paths. For example,
        // Create("hp", 10, "name", "x") sets two values. An odd trailing argument is ignored. The
        // tree comes from the pool, so it can go back through FreeJsonTree.
        for (int i = 0; i < args.Length - 1; i += 2)
        {
            string key = args[i] as string;
            object value = args[i + 1];
            tree.SetObject(key, value);
        }
        return tree;
    }

    public bool IsEmpty()
    {
        if(m_members == null)
            return true;
        
        // Prototype members are ignored.
        return m_members.Count == 0;
    }

    internal static object GetAtIndex(IDictionary<string, object> obj, int index)
    {
        if (obj == null)
            throw new ArgumentNullException("obj");
        if (index >= obj.Count)
            throw new ArgumentOutOfRangeException("index");
        // Follows enumeration order. A negative index never matches and gives null.
        int i = 0;
        foreach (KeyValuePair<string, object> o in obj)
            if (i++ == index) return o.Value;
        return null;
    }

    #region System.Collection.Generic.IDictionary

    public int Count
    {
        // Own members only, even though enumeration also yields prototype entries.
        get { return m_members.Count; }
    }

    public bool IsReadOnly
    {
        get { return m_frozen; }
    }

    public void Add(KeyValuePair<string, object> item)
    {
        m_members.Add(item);
    }

    public void Clear()
    {
        CheckFrozen();
        m_members.Clear();
        prototype = null;
    }

    public bool Contains(KeyValuePair<string, object> item)
    {
        // The values are compared with == on object, which is reference equality, so a boxed 5
        // matches only the same box.
        return m_members.ContainsKey(item.Key) && m_members[item.Key] == item.Value;
    }

    public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
    {
        if (array == null) throw new ArgumentNullException("array");
        int remaining = Count;
        // Items are written in enumeration order until Count are copied; since own members come
        // first, that is the own members.
        foreach (KeyValuePair<string, object> item in this)
        {
            array[arrayIndex++] = item;
            if ((--remaining) <= 0)
                return;
        }
    }

    public bool Remove(KeyValuePair<string, object> item)
    {
        CheckFrozen();
        return m_members.Remove(item);
    }

    public ICollection<string> Keys
    {
        get
        {
            // A new list on every call.
            return GetKeys();
        }
    }

    /// <summary>
    /// Own keys first, then the direct prototype keys that have no non-null own value.
    /// </summary>
    public List<string> GetKeys()
    {
        List<string> items = new List<string>();
        items.AddRange(m_members.Keys);
        if (prototype != null)
        {
            IDictionary<string, object> prot_mems = prototype.m_members;
            foreach(var name in prot_mems.Keys)
            {
                if (HaveOwnValue(name))
                    continue;
                items.Add(name);
            }
        }
        return items;
    }

    public ICollection<object> Values
    {
        get
        {
            // Same order and shadowing as GetKeys.
            List<object> items = new List<object>();
            items.AddRange(m_members.Values);
            if (prototype != null)
            {
                IDictionary<string, object> prot_mems = prototype.m_members;
                foreach (var name in prot_mems.Keys)
                {
                    if (HaveOwnValue(name))
                        continue;
                    items.Add(prot_mems[name]);
                }
            }
            return items;
        }
    }

    public object this[string key]
    {
        get
        {
            object obj;
            // Plain key with no path splitting. An own key mapped to null returns null without
            // falling back, unlike __GetValue.
            if (m_members.TryGetValue(key, out obj))
                return obj;
            
            if (prototype != null)
                return prototype[key];

            return null;
        }
        set
        {
            CheckFrozen();
            // Always writes own members, never the prototype.
            m_members[key] = value;
        }
    }

    public void Add(string key, object value)
    {
        CheckFrozen();

        // A duplicate own key makes the dictionary throw.
        m_members.Add(key, value);
    }

    public bool ContainsKey(string key)
    {
        // A plain key, checked through the whole prototype chain.
        if (m_members.ContainsKey(key))
            return true;

        if (prototype != null)
            return prototype.ContainsKey(key);

        return false;
    }

    public bool Remove(string path)
    {
        CheckFrozen();

        string subPath;
        // Path-aware, but __ensurePath creates missing intermediates: Remove("a.b") on an empty
        // tree adds an empty "a" and returns false.
        JsonTree tree = __ensurePath(path, out subPath);
        if (tree == null)
            return false;

        return tree.m_members.Remove(subPath);
    }

    public JsonTree Clone()
    {
        // The copy is a new, unpooled, unfrozen tree with no prototype, holding whatever the JSON
        // text round trip reproduces.
        string jsonStr = ToString();
        JsonTree tree = new JsonTree();
        tree.SetJsonString(jsonStr);
        return tree;
    }
        
    //不断的将自己之外出现的数据，拷贝入自己的内部，当我去get一个值时，会优先得到自己内部值。
    public void Replace(JsonTree n)
    {
        // Entries of n, including its prototype's, are merged in. Where both sides hold a
        // JsonTree, the merge recurses: {s:{a:1}} merged with {s:{b:2}} gives {s:{a:1,b:2}}. Other
        // values overwrite, and n's subtrees are stored by reference.
        foreach (var it in n)
        {
            object old;
            if (m_members.TryGetValue(it.Key, out old) &&
                (old is JsonTree) && (it.Value is JsonTree))
            {
                ((JsonTree)old).Replace(it.Value as JsonTree);
            }
            else
            {
                if (old != null && old.Equals(it.Value))
                    continue;

                m_members[it.Key] = it.Value;
            }
        }
    }

    public bool TryGetValue(string key, out object value)
    {
        // Own members only, with no prototype fallback, unlike the indexer.
        return m_members.TryGetValue(key, out value);
    }

    #endregion

    public static List<float> ToFloatArray(string str)
    {
        List<float> ret = new List<float>();
        string[] s = str.Split(',');
        for (int i = 0; i < s.Length; ++i)
        {
            float id = 0;
            bool parseOk = float.TryParse(s[i], out id);
            // Parsing stops at the first bad item: "1,2,x,4" gives [1, 2]. An empty string gives
            // an empty list.
            if (!parseOk)
                break;
            ret.Add(id);
        }
        return ret;
    }

    public static List<int> ToIntArray(string str, char sep)
    {
        List<int> ret = new List<int>();
        string[] s = str.Split(sep);
        for (int i = 0; i < s.Length; ++i)
        {
            int id = 0;
            bool parseOk = int.TryParse(s[i], out id);
            // Stops at the first unparsable item, just as ToFloatArray does.
            if (!parseOk)
                break;
            ret.Add(id);
        }
        return ret;
    }

	public static List<int> ToIntArray(string str)
	{
		return ToIntArray(str, ',');
	}
    
    public static List<string> ToStringArray(string str)
    {
        List<string> ret = new List<string>();
        string[] ss = str.Split(',');
        for (int i = 0; i < ss.Length; ++i)
        {
            // Empty items are dropped but no spaces are trimmed: "a,, b," gives ["a", " b"].
            if (ss[i].Length > 0)
                ret.Add(ss[i]);
        }
        return ret;
    }

    public static List<ID_Count> ToID_CountArray(List<string> ss)
    {
        List<ID_Count> ret = new List<ID_Count>();
        // The items are read as id/count pairs, and an odd trailing item is ignored. A bad count
        // stops the scan: ["sword", "2", "gem", "x"] gives [(sword, 2)].
        for (int i = 0; i < ss.Count-1; i+=2)
        {
            ID_Count idCount;
            idCount.id = ss[i];
            int count = 0;
            bool countOk = int.TryParse(ss[i+1], out count);
            if (!countOk)
                break;
            idCount.count = count;
            ret.Add(idCount);
        }
        return ret;
    }

    public static List<ID_Count> ToID_CountArray(string str)
    {
        List<ID_Count> ret = new List<ID_Count>();
        string[] ss = str.Split(',');
        // For example, "101,3,102,1" gives [(101, 3), (102, 1)], with the same stopping rules as
        // the list overload.
        for (int i = 0; i < ss.Length-1; i += 2)
        {
            ID_Count idCount;
            idCount.id = ss[i];
            int count = 0;
            bool countOk = int.TryParse(ss[i + 1], out count);
            if (!countOk)
                break;
            idCount.count = count;
            ret.Add(idCount);
        }
        return ret;
    }

    //将内部的JsonTree转换成对应类型的列表
    public List<T> ValuesList<T>()
        where T : class
    {
        List<T> l = new List<T>();
        foreach(var val in this)
        {
            // Values that are not a T are added as null, so the list length equals the enumerated
            // count, prototype entries included.
            l.Add(val.Value as T);
        }
        return l;
    }

    //idCountObj 必须hash结构，一般都生成于python端，结构都是固定的，不然解析出来的对应c#也不对
    public static List<ID_Count> ToID_CountArray(JsonTree idCountObj)
    {
        List<ID_Count> ret = new List<ID_Count>();
        foreach (var n in idCountObj)
        {
            ID_Count idCount;
            idCount.id = n.Key;
            // Each key becomes an id; a value that cannot be converted to int throws.
            idCount.count = Convert.ToInt32(n.Value);
            ret.Add(idCount);
        }
        return ret;
    }

    public static int GetIDCountObjCount(JsonTree idCountObj)
    {
        if (idCountObj == null)
            return 0;
        int c = 0;
        foreach (var n in idCountObj)
        {
            // For example, {a:2, b:3} gives 5.
            c += (Convert.ToInt32(n.Value));
        }
        return c;
    }

    public static void Test()
    {
        // A self-check of copy semantics: ToList makes a separate list, so editing the array does
        // not reach the tree; GetStringList builds a new list per call, so editing its result does
        // not either; and the clone keeps the original values.
        JsonTree n = new JsonTree();
        n.SetString("camp", LocalUIDGenerator.NextUID());
        n.SetString("name", "test");
        string[] ss = new string[] { "1", "2", "3" };
        n.SetStringList("items",  ss.ToList());

        ss[0] = "100";
        GlobalManager.Assert(n.GetStringList("items")[0] != "100");

        JsonTree c = n.Clone();
        n.GetStringList("items")[1] = "200";

        GlobalManager.Assert(n.GetStringList("items")[1] == "2");
        GlobalManager.Assert(c.GetStringList("items")[1] == "2");
    }

    /// <summary>
    /// The own members. After SetJsonString this holds the deserialized JsonTree rather than a
    /// Dictionary.
    /// </summary>
    IDictionary<string, object> m_members = new Dictionary<string, object>();
    static List<JsonTree> s_emptyJsList = new List<JsonTree>();
    static List<string> s_emptyStringList = new List<string>();
    static List<int> s_emptyIntList = new List<int>();
    static List<float> s_emptyFloatList = new List<float>();
    public static JsonTree Empty;
}
