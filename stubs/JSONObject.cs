// Stand-in for the JSONObject plug-in (global JSONObject): builds, prints and parses a flat JSON
// object of string, number and null fields.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject
{
    private readonly List<KeyValuePair<string, JSONObject>> m_fields = new List<KeyValuePair<string, JSONObject>>();
    private readonly bool m_isObject;
    private readonly bool m_isString;
    private double m_number;
    private string m_string;

    public JSONObject() { m_isObject = true; }

    /// <summary>Parses a JSON object; text that is not one gives an object without fields.</summary>
    public JSONObject(string json) : this()
    {
        json = json ?? "";
        try
        {
            int i = 0;
            ParseObject(json, ref i);
            SkipSpace(json, ref i);
            if (i != json.Length) throw new FormatException("text after the object");
        }
        catch (FormatException e)
        {
            m_fields.Clear();
            UnityEngine.Debug.Log("JSONObject: cannot parse (" + e.Message + ")");
        }
    }

    private JSONObject(double number) { m_number = number; }
    private JSONObject(string text, bool isString) { m_string = text; m_isString = isString; }

    /// <summary>The number value (0 for a string or object).</summary>
    public float n { get { return (float)m_number; } }

    /// <summary>The string value (null for a number, an object or a JSON null).</summary>
    public string str { get { return m_string; } }

    public void AddField(string name, int value) { m_fields.Add(new KeyValuePair<string, JSONObject>(name, new JSONObject((double)value))); }
    public void AddField(string name, string value) { m_fields.Add(new KeyValuePair<string, JSONObject>(name, new JSONObject(value, true))); }

    public bool HasField(string name) { return GetField(name) != null; }

    /// <summary>
    /// With a repeated name, the first field added or parsed under it is the one returned. HasField
    /// also finds its answer through this lookup.
    /// </summary>
    public JSONObject GetField(string name)
    {
        foreach (KeyValuePair<string, JSONObject> field in m_fields)
        {
            if (field.Key == name) return field.Value;
        }
        return null;
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        Print(sb);
        return sb.ToString();
    }

    private void Print(StringBuilder sb)
    {
        if (m_isObject)
        {
            sb.Append('{');
            for (int i = 0; i < m_fields.Count; i++)
            {
                if (i > 0) sb.Append(',');
                PrintString(sb, m_fields[i].Key);
                sb.Append(':');
                m_fields[i].Value.Print(sb);
            }
            sb.Append('}');
        }
        else if (m_isString && m_string == null) sb.Append("null");
        else if (m_isString) PrintString(sb, m_string);
        else sb.Append(m_number.ToString("R", CultureInfo.InvariantCulture));
    }

    private static void PrintString(StringBuilder sb, string text)
    {
        sb.Append('"');
        foreach (char c in text)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                default:
                    if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                    else sb.Append(c);
                    break;
            }
        }
        sb.Append('"');
    }

    private void ParseObject(string json, ref int i)
    {
        Expect(json, ref i, '{');
        SkipSpace(json, ref i);
        if (Peek(json, i) == '}') { i++; return; }
        while (true)
        {
            SkipSpace(json, ref i);
            string name = ParseString(json, ref i);
            Expect(json, ref i, ':');
            SkipSpace(json, ref i);
            // Only strings, numbers and null are accepted as values here. A boolean, an array or a
            // nested object throws, and the constructor then drops every field already read, so
            // the whole object comes out empty. The JSONObject plug-in parses all of those kinds.
            char c = Peek(json, i);
            JSONObject value;
            if (c == '"') value = new JSONObject(ParseString(json, ref i), true);
            else if (c == '-' || (c >= '0' && c <= '9')) value = new JSONObject(ParseNumber(json, ref i));
            else if (string.CompareOrdinal(json, i, "null", 0, 4) == 0) { value = new JSONObject(null, true); i += 4; }
            else throw new FormatException("unsupported value at " + i);
            m_fields.Add(new KeyValuePair<string, JSONObject>(name, value));
            SkipSpace(json, ref i);
            c = Peek(json, i++);
            if (c == '}') return;
            if (c != ',') throw new FormatException("',' or '}' expected at " + (i - 1));
        }
    }

    private static string ParseString(string json, ref int i)
    {
        Expect(json, ref i, '"');
        StringBuilder sb = new StringBuilder();
        while (true)
        {
            char c = Peek(json, i++);
            if (c == '"') return sb.ToString();
            if (c != '\\') { sb.Append(c); continue; }
            c = Peek(json, i++);
            switch (c)
            {
                case 'n': sb.Append('\n'); break;
                case 'r': sb.Append('\r'); break;
                case 't': sb.Append('\t'); break;
                case 'b': sb.Append('\b'); break;
                case 'f': sb.Append('\f'); break;
                case 'u':
                    if (i + 4 > json.Length) throw new FormatException("short \\u escape");
                    sb.Append((char)int.Parse(json.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                    i += 4;
                    break;
                default: sb.Append(c); break;
            }
        }
    }

    private static double ParseNumber(string json, ref int i)
    {
        int start = i;
        while (i < json.Length && "+-.eE0123456789".IndexOf(json[i]) >= 0) i++;
        double value;
        if (!double.TryParse(json.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            throw new FormatException("bad number at " + start);
        return value;
    }

    private static char Peek(string json, int i)
    {
        if (i >= json.Length) throw new FormatException("unexpected end");
        return json[i];
    }

    private static void Expect(string json, ref int i, char c)
    {
        SkipSpace(json, ref i);
        if (Peek(json, i) != c) throw new FormatException("'" + c + "' expected at " + i);
        i++;
    }

    private static void SkipSpace(string json, ref int i)
    {
        while (i < json.Length && char.IsWhiteSpace(json[i])) i++;
    }
}
