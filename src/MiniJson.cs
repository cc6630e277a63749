/*
 * Turns a JSON string into nested values: objects become Dictionary<string, object>, arrays
 * List<object>, numbers double, plus string, bool and null. Parsing is recursive descent over one
 * index passed by ref, with Deger branching on the first non-space character. The lookup helpers
 * fall back to defaults when the dictionary or key is missing.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>Küçük JSON okuyucusu.</summary>
public static class MiniJson
{
    public static Dictionary<string, object> Nesne(string s)
    {
        // Input that makes parsing throw yields null. A valid top-level array also yields null
        // because of the `as` cast.
        try { int i = 0; return Deger(s, ref i) as Dictionary<string, object>; }
        catch (System.Exception) { return null; }
    }
    public static string Metin(Dictionary<string, object> d, string k)
    {
        // A missing key or a JSON null reads as an empty string.
        if (d == null || !d.TryGetValue(k, out object v) || v == null) return "";
        if (v is string t) return t;
        // Invariant culture keeps the dot, so 2.5 gives "2.5" under any locale.
        if (v is double sayi) return sayi.ToString(CultureInfo.InvariantCulture);
        return v.ToString();
    }
    /// <summary>
    /// Only a real boolean true counts; the string "true" gives false.
    /// </summary>
    public static bool Bool(Dictionary<string, object> d, string k) => d != null && d.TryGetValue(k, out object v) && v is bool b && b;
    public static double Sayi(Dictionary<string, object> d, string k, double v)
    {
        if (d != null && d.TryGetValue(k, out object o))
        {
            if (o is double dd) return dd;
            // Numeric strings are accepted too, so "3.5" gives 3.5; anything else returns the
            // default v.
            if (o is string s && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double x)) return x;
        }
        return v;
    }
    static void Bosluk(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
    static object Deger(string s, ref int i)
    {
        Bosluk(s, ref i);
        char c = s[i];
        if (c == '{')
        {
            var d = new Dictionary<string, object>();
            i++; Bosluk(s, ref i);
            if (s[i] == '}') { i++; return d; }
            while (true)
            {
                Bosluk(s, ref i); string k = MetinOku(s, ref i);
                // Skips the colon without checking it.
                Bosluk(s, ref i); i++;
                d[k] = Deger(s, ref i); Bosluk(s, ref i);
                // Any character other than a comma ends the object, and the following i++ skips it
                // as the closing brace.
                if (s[i] != ',') break; i++;
            }
            i++; return d;
        }
        if (c == '[')
        {
            var l = new List<object>();
            i++; Bosluk(s, ref i);
            if (s[i] == ']') { i++; return l; }
            while (true)
            {
                l.Add(Deger(s, ref i)); Bosluk(s, ref i);
                if (s[i] != ',') break; i++;
            }
            i++; return l;
        }
        if (c == '"') return MetinOku(s, ref i);
        if (s.Substring(i).StartsWith("true")) { i += 4; return true; }
        if (s.Substring(i).StartsWith("false")) { i += 5; return false; }
        if (s.Substring(i).StartsWith("null")) { i += 4; return null; }
        int a = i;
        while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
        return double.Parse(s.Substring(a, i - a), CultureInfo.InvariantCulture);
    }
    static string MetinOku(string s, ref int i)
    {
        var sb = new StringBuilder();
        i++;
        while (s[i] != '"')
        {
            char c = s[i++];
            if (c == '\\')
            {
                char e = s[i++];
                switch (e) { case 'n': sb.Append('\n'); break; case 't': sb.Append('\t'); break; case 'r': sb.Append('\r'); break;
                    case 'b': sb.Append('\b'); break; case 'f': sb.Append('\f'); break;
                    case 'u': sb.Append((char)System.Convert.ToInt32(s.Substring(i, 4), 16)); i += 4; break;
                    // Other escapes, such as \" \\ \/, append the escaped character itself.
                    default: sb.Append(e); break; }
            }
            else sb.Append(c);
        }
        i++;
        return sb.ToString();
    }
}
