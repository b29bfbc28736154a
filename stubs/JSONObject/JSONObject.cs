// Stands in for the JSONObject plug-in (Defective Studios, float build): a JSON tree with keys in insertion order;
// parsing and writing are handed to System.Text.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONObject
{
    /// <summary>
    /// The plug-in's Type enum also has a BAKED member, which holds text kept as already-written
    /// JSON. This stub has no such member, so no node here is ever baked.
    /// </summary>
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    public List<JSONObject> list;
    public List<string> keys;
    public string str;
    public float n;
    public bool b;
    // Integers keep their exact value for writing.
    long m_Long;
    bool m_UseInt;

    public JSONObject() { }

    public JSONObject(Type t)
    {
        type = t;
        if (t == Type.ARRAY || t == Type.OBJECT)
            list = new List<JSONObject>();
        if (t == Type.OBJECT)
            keys = new List<string>();
    }

    /// <summary>
    /// This stub never reads maxDepth, storeExcessLevels or strict, unlike the plug-in, which uses
    /// them to cap nesting and, when strict, to refuse text that does not start with [ or {. Here,
    /// text that is malformed or nested past 100 levels fails the whole parse and leaves this node
    /// NULL.
    /// </summary>
    public JSONObject(string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
    {
        if (string.IsNullOrWhiteSpace(str))
            return;
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(str, new JsonDocumentOptions { MaxDepth = 100 }))
                Read(doc.RootElement);
        }
        catch (JsonException)
        {
            type = Type.NULL;
            UnityEngine.Debug.LogWarning("improper JSON formatting:" + str);
        }
    }

    static JSONObject From(JsonElement e)
    {
        var o = new JSONObject();
        o.Read(e);
        return o;
    }

    void Read(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                type = Type.OBJECT;
                keys = new List<string>();
                list = new List<JSONObject>();
                foreach (JsonProperty p in e.EnumerateObject())
                {
                    keys.Add(p.Name);
                    list.Add(From(p.Value));
                }
                break;
            case JsonValueKind.Array:
                type = Type.ARRAY;
                list = new List<JSONObject>();
                foreach (JsonElement item in e.EnumerateArray())
                    list.Add(From(item));
                break;
            case JsonValueKind.String:
                type = Type.STRING;
                str = e.GetString();
                break;
            case JsonValueKind.Number:
                type = Type.NUMBER;
                m_UseInt = e.TryGetInt64(out m_Long);
                n = m_UseInt ? m_Long : (float)e.GetDouble();
                break;
            case JsonValueKind.True:
            case JsonValueKind.False:
                type = Type.BOOL;
                b = e.ValueKind == JsonValueKind.True;
                break;
            default:
                type = Type.NULL;
                break;
        }
    }

    public bool IsNumber { get { return type == Type.NUMBER; } }
    public bool IsString { get { return type == Type.STRING; } }
    public bool IsArray { get { return type == Type.ARRAY; } }
    bool IsObject { get { return type == Type.OBJECT; } }
    public bool isContainer { get { return type == Type.ARRAY || type == Type.OBJECT; } }
    public int Count { get { return list == null ? -1 : list.Count; } }

    public JSONObject this[int index]
    {
        get { return list.Count > index ? list[index] : null; }
    }

    public JSONObject this[string index]
    {
        get { return GetField(index); }
    }

    // Adding to something that is not an array makes it one.
    public void Add(string str)
    {
        if (type != Type.ARRAY)
        {
            type = Type.ARRAY;
            if (list == null)
                list = new List<JSONObject>();
        }
        list.Add(new JSONObject { type = Type.STRING, str = str });
    }

    public void AddField(string name, string val) { AddField(name, new JSONObject { type = Type.STRING, str = val }); }
    public void AddField(string name, int val) { AddField(name, new JSONObject { type = Type.NUMBER, n = val, m_Long = val, m_UseInt = true }); }
    public void AddField(string name, bool val) { AddField(name, new JSONObject { type = Type.BOOL, b = val }); }

    // Adding a field to something that is not an object makes it one (an array's items get their indexes as keys).
    public void AddField(string name, JSONObject obj)
    {
        if (obj == null)
            return;
        if (type != Type.OBJECT)
        {
            if (keys == null)
                keys = new List<string>();
            if (type == Type.ARRAY)
                for (int i = 0; i < list.Count; i++)
                    keys.Add(i.ToString());
            else if (list == null)
                list = new List<JSONObject>();
            type = Type.OBJECT;
        }
        keys.Add(name);
        list.Add(obj);
    }

    public JSONObject GetField(string name)
    {
        if (IsObject)
            for (int i = 0; i < keys.Count; i++)
                if (keys[i] == name)
                    return list[i];
        return null;
    }

    public bool GetField(ref int field, string name)
    {
        if (IsObject)
        {
            int index = keys.IndexOf(name);
            if (index >= 0)
            {
                field = (int)list[index].n;
                return true;
            }
        }
        return false;
    }

    public bool HasField(string name) { return IsObject && keys.Contains(name); }

    // Compact JSON; strings are escaped where JSON needs it, other characters go as they are (as the plug-in
    // writes them), a string without a value is written "".
    public override string ToString()
    {
        using (var stream = new MemoryStream())
        {
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                Write(writer);
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }

    void Write(Utf8JsonWriter w)
    {
        switch (type)
        {
            case Type.OBJECT:
                w.WriteStartObject();
                for (int i = 0; i < list.Count; i++)
                {
                    w.WritePropertyName(keys[i]);
                    list[i].Write(w);
                }
                w.WriteEndObject();
                break;
            case Type.ARRAY:
                w.WriteStartArray();
                foreach (JSONObject item in list)
                    item.Write(w);
                w.WriteEndArray();
                break;
            case Type.STRING:
                w.WriteStringValue(str ?? "");
                break;
            case Type.NUMBER:
                if (m_UseInt)
                    w.WriteNumberValue(m_Long);
                else if (float.IsNaN(n) || float.IsInfinity(n))
                    w.WriteStringValue(float.IsNaN(n) ? "NaN" : n > 0 ? "INFINITY" : "NEGINFINITY");
                else
                    w.WriteNumberValue(n);
                break;
            case Type.BOOL:
                w.WriteBooleanValue(b);
                break;
            default:
                w.WriteNullValue();
                break;
        }
    }

    public static implicit operator bool(JSONObject o) { return !ReferenceEquals(o, null); }
}
