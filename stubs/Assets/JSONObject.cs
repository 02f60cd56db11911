// Stand-in for the JSONObject library: a JSON tree that System.Text.Json parses and prints.
// A Vector3 is kept as an object with x, y and z.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using UnityEngine;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }
    public enum JSONPretty { Pretty, NotPretty }

    public Type type = Type.NULL;
    public List<JSONObject> list = new List<JSONObject>();
    public List<string> keys = new List<string>();
    public string str;
    public double n;
    public bool b;

    public bool IsNull
    {
        get
        {
            return type == Type.NULL;
        }
    }

    public bool IsArray
    {
        get
        {
            return type == Type.ARRAY;
        }
    }

    public static JSONObject Create()
    {
        return Create(Type.OBJECT);
    }

    public static JSONObject Create(Type type)
    {
        return new JSONObject { type = type };
    }

    /// <summary>
    /// Text that is not JSON gives a NULL object.
    /// </summary>
    public static JSONObject Create(string text)
    {
        try
        {
            using (JsonDocument document = JsonDocument.Parse(text))
                return From(document.RootElement);
        }
        catch (JsonException)
        {
            return new JSONObject();
        }
    }

    static JSONObject From(JsonElement e)
    {
        var obj = new JSONObject();
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                obj.type = Type.OBJECT;
                foreach (JsonProperty p in e.EnumerateObject())
                    obj.AddField(p.Name, From(p.Value));
                break;
            case JsonValueKind.Array:
                obj.type = Type.ARRAY;
                obj.list.AddRange(e.EnumerateArray().Select(From));
                break;
            case JsonValueKind.String:
                obj.type = Type.STRING;
                obj.str = e.GetString();
                break;
            case JsonValueKind.Number:
                obj.type = Type.NUMBER;
                obj.n = e.GetDouble();
                break;
            case JsonValueKind.True:
            case JsonValueKind.False:
                obj.type = Type.BOOL;
                obj.b = e.GetBoolean();
                break;
        }
        return obj;
    }

    public bool HasField(string name)
    {
        return keys.Contains(name);
    }

    public JSONObject this[string name]
    {
        get
        {
            int index = keys.IndexOf(name);
            return index < 0 ? null : list[index];
        }
    }

    public void Add(JSONObject obj)
    {
        list.Add(obj);
    }

    public void AddField(string name, JSONObject obj)
    {
        keys.Add(name);
        list.Add(obj);
    }

    public void AddField(string name, string value)
    {
        AddField(name, new JSONObject { type = Type.STRING, str = value });
    }

    public void AddField(string name, float value)
    {
        AddField(name, new JSONObject { type = Type.NUMBER, n = value });
    }

    public void AddField(string name, Vector3 value)
    {
        JSONObject v = Create();
        v.AddField("x", value.x);
        v.AddField("y", value.y);
        v.AddField("z", value.z);
        AddField(name, v);
    }

    public string GetString(string name, string fallback)
    {
        JSONObject field = this[name];
        return field != null && field.type == Type.STRING ? field.str : fallback;
    }

    public int GetInt(string name, int fallback)
    {
        JSONObject field = this[name];
        return field != null && field.type == Type.NUMBER ? (int)field.n : fallback;
    }

    public Vector3 GetVector(string name, Vector3 fallback)
    {
        JSONObject field = this[name];
        if (field == null || field.type != Type.OBJECT)
            return fallback;
        return new Vector3((float)field.GetNumber("x"), (float)field.GetNumber("y"), (float)field.GetNumber("z"));
    }

    double GetNumber(string name)
    {
        JSONObject field = this[name];
        return field != null && field.type == Type.NUMBER ? field.n : 0;
    }

    public string Print(JSONPretty pretty = JSONPretty.NotPretty)
    {
        var stream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = pretty == JSONPretty.Pretty }))
            Write(writer);
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    /// <summary>
    /// A number that came from a float is printed as that float, so 0.1f stays 0.1.
    /// </summary>
    void Write(Utf8JsonWriter writer)
    {
        switch (type)
        {
            case Type.OBJECT:
                writer.WriteStartObject();
                for (int i = 0; i < list.Count; i++)
                {
                    writer.WritePropertyName(keys[i]);
                    list[i].Write(writer);
                }
                writer.WriteEndObject();
                break;
            case Type.ARRAY:
                writer.WriteStartArray();
                list.ForEach(item => item.Write(writer));
                writer.WriteEndArray();
                break;
            case Type.STRING:
                writer.WriteStringValue(str);
                break;
            case Type.NUMBER:
                if ((double)(float)n == n)
                    writer.WriteNumberValue((float)n);
                else
                    writer.WriteNumberValue(n);
                break;
            case Type.BOOL:
                writer.WriteBooleanValue(b);
                break;
            default:
                writer.WriteNullValue();
                break;
        }
    }
}
