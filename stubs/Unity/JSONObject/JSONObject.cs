// Replacement for the JSONObject library: parses with System.Text.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }
    public Type type;
    public float n;
    public string str;
    public bool b;
    public List<JSONObject> list;
    public List<string> keys;

    public JSONObject(string json)
    {
        try
        {
            using (JsonDocument d = JsonDocument.Parse(json)) Load(d.RootElement);
        }
        catch (Exception)
        {
            type = Type.NULL; list = null; keys = null;
        }
    }

    JSONObject(JsonElement e) { Load(e); }

    void Load(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.String: type = Type.STRING; str = e.GetString(); break;
            case JsonValueKind.Number: type = Type.NUMBER; n = (float)e.GetDouble(); break;
            case JsonValueKind.True:
            case JsonValueKind.False: type = Type.BOOL; b = e.GetBoolean(); break;
            case JsonValueKind.Array:
                type = Type.ARRAY; list = new List<JSONObject>();
                foreach (JsonElement x in e.EnumerateArray()) list.Add(new JSONObject(x));
                break;
            case JsonValueKind.Object:
                type = Type.OBJECT; list = new List<JSONObject>(); keys = new List<string>();
                foreach (JsonProperty p in e.EnumerateObject()) { keys.Add(p.Name); list.Add(new JSONObject(p.Value)); }
                break;
        }
    }

    public bool HasField(string name) { return keys != null && keys.Contains(name); }

    public JSONObject GetField(string name)
    {
        int i = keys == null ? -1 : keys.IndexOf(name);
        return i < 0 ? null : list[i];
    }

    public override string ToString()
    {
        MemoryStream m = new MemoryStream();
        using (Utf8JsonWriter w = new Utf8JsonWriter(m)) Write(w);
        return Encoding.UTF8.GetString(m.ToArray());
    }

    void Write(Utf8JsonWriter w)
    {
        switch (type)
        {
            case Type.STRING: w.WriteStringValue(str); break;
            case Type.NUMBER: if (float.IsFinite(n)) w.WriteNumberValue(n); else w.WriteNullValue(); break;
            case Type.BOOL: w.WriteBooleanValue(b); break;
            case Type.ARRAY:
                w.WriteStartArray();
                foreach (JSONObject x in list) x.Write(w);
                w.WriteEndArray();
                break;
            case Type.OBJECT:
                w.WriteStartObject();
                for (int i = 0; i < keys.Count; i++) { w.WritePropertyName(keys[i]); list[i].Write(w); }
                w.WriteEndObject();
                break;
            default: w.WriteNullValue(); break;
        }
    }
}
