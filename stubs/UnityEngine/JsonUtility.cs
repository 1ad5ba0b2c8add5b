// Stands in for the Unity engine: JsonUtility (public fields of [Serializable] types, lists and arrays; no properties, no dictionaries).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        sealed class Num { public string Text; }

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            if (!IsRecord(obj.GetType(), true)) return "{}";
            var sb = new StringBuilder();
            WriteRecord(sb, obj, prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            if (!IsRecord(typeof(T), true)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + typeof(T).Name + ".'");
            int i = 0;
            var root = Parse(json, ref i) as Dictionary<string, object>;
            Skip(json, ref i);
            if (root == null || i != json.Length) throw new ArgumentException("JSON parse error: the document root must be a single object.");
            return (T)Fill(New(typeof(T)), root, 0);
        }

        // --- What is serialized ---------------------------------------------------

        static bool IsScalar(Type t) { return t.IsPrimitive && t != typeof(char) && t != typeof(IntPtr) && t != typeof(UIntPtr) || t.IsEnum || t == typeof(string); }

        /// <summary>
        /// A type derived from UnityEngine.Object is never a record here, and fields of such a type
        /// are left out of the output entirely, whereas Unity writes such a reference as an object
        /// holding its instance ID.
        /// </summary>
        static bool IsEngineObject(Type t)
        {
            for (; t != null; t = t.BaseType) if (t.FullName == "UnityEngine.Object") return true;
            return false;
        }

        static bool IsRecord(Type t, bool top)
        {
            if (IsScalar(t) || t.IsArray || t.IsAbstract || t.IsInterface || typeof(IEnumerable).IsAssignableFrom(t) || IsEngineObject(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsValueType && t.Namespace == "UnityEngine") return true;
            return top || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static Type ElementOf(Type t)
        {
            Type e = t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
            return e != null && (IsScalar(e) || IsRecord(e, false)) ? e : null;
        }

        static bool Serialized(Type t) { return IsScalar(t) || IsRecord(t, false) || ElementOf(t) != null; }

        /// <summary>
        /// Only public instance fields are collected, so private fields marked [SerializeField],
        /// which Unity's JsonUtility writes and reads, are skipped by this stub.
        /// </summary>
        static List<FieldInfo> Fields(Type t)
        {
            var chain = new List<Type>();
            for (; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            var list = new List<FieldInfo>();
            foreach (Type c in chain)
                foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && Serialized(f.FieldType)) list.Add(f);
            return list;
        }

        static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return FormatterServices.GetUninitializedObject(t); }
        }

        // --- Writing ----------------------------------------------------------------

        static void Line(StringBuilder sb, bool pretty, int depth)
        {
            if (pretty) sb.Append('\n').Append(' ', depth * 4);
        }

        static void WriteRecord(StringBuilder sb, object obj, bool pretty, int depth)
        {
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                if (depth >= MaxDepth && !IsScalar(f.FieldType) && !f.FieldType.IsValueType) continue;
                if (!first) sb.Append(',');
                first = false;
                Line(sb, pretty, depth + 1);
                WriteString(sb, f.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, depth + 1);
            }
            if (!first) Line(sb, pretty, depth);
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int depth)
        {
            if (t == typeof(string)) WriteString(sb, (string)v ?? "");
            else if (t == typeof(bool)) sb.Append((bool)v ? "true" : "false");
            else if (t == typeof(float)) sb.Append(Real((float)v));
            else if (t == typeof(double)) sb.Append(Real((double)v));
            else if (t.IsEnum) sb.Append(Convert.ToInt64(v, Inv).ToString(Inv));
            else if (t.IsPrimitive) sb.Append(Convert.ToString(v, Inv));
            else if (IsRecord(t, false)) WriteRecord(sb, v ?? New(t), pretty, depth);
            else
            {
                Type e = ElementOf(t);
                sb.Append('[');
                int n = 0;
                if (v != null)
                    foreach (object item in (IEnumerable)v)
                    {
                        if (n++ > 0) sb.Append(',');
                        Line(sb, pretty, depth + 1);
                        WriteValue(sb, item, e, pretty, depth + 1);
                    }
                if (n > 0) Line(sb, pretty, depth);
                sb.Append(']');
            }
        }

        static string Real(float f)
        {
            string s = f.ToString("R", Inv);
            if (float.Parse(s, Inv) != f && !float.IsNaN(f)) s = f.ToString("G9", Inv);
            return s.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) < 0 ? s + ".0" : s;
        }

        static string Real(double d)
        {
            string s = d.ToString("R", Inv);
            if (double.Parse(s, Inv) != d && !double.IsNaN(d)) s = d.ToString("G17", Inv);
            return s.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) < 0 ? s + ".0" : s;
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
                        break;
                }
            sb.Append('"');
        }

        // --- Reading ----------------------------------------------------------------

        static object Fill(object target, Dictionary<string, object> d, int depth)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                object v;
                if (d.TryGetValue(f.Name, out v) && (depth < MaxDepth || IsScalar(f.FieldType) || f.FieldType.IsValueType))
                    f.SetValue(target, Read(v, f.FieldType, f.GetValue(target), depth + 1));
            }
            return target;
        }

        static object Read(object v, Type t, object current, int depth)
        {
            var num = v as Num;
            try
            {
                if (t == typeof(string)) return v is string ? v : current;
                if (t == typeof(bool)) return v is bool ? v : current;
                if (num != null && t.IsEnum) return Enum.ToObject(t, long.Parse(num.Text, NumberStyles.Float, Inv));
                if (num != null && (t == typeof(float) || t == typeof(double))) return Convert.ChangeType(double.Parse(num.Text, Inv), t, Inv);
                if (num != null && t.IsPrimitive)
                {
                    decimal m;
                    return decimal.TryParse(num.Text, NumberStyles.Float, Inv, out m) ? Convert.ChangeType(decimal.Truncate(m), t, Inv) : current;
                }
                var obj = v as Dictionary<string, object>;
                if (obj != null && IsRecord(t, false)) return Fill(current ?? New(t), obj, depth);
                var arr = v as List<object>;
                Type e = ElementOf(t);
                if (arr != null && e != null)
                {
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(e));
                    foreach (object item in arr) list.Add(Read(item, e, e.IsValueType ? Activator.CreateInstance(e) : null, depth));
                    if (!t.IsArray) return list;
                    var a = Array.CreateInstance(e, list.Count);
                    list.CopyTo(a, 0);
                    return a;
                }
            }
            catch (OverflowException) { }
            catch (FormatException) { }
            return current;
        }

        static void Skip(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

        static Exception Error(int i) { return new ArgumentException("JSON parse error: invalid value at offset " + i + "."); }

        static object Parse(string s, ref int i)
        {
            Skip(s, ref i);
            if (i >= s.Length) throw Error(i);
            char c = s[i];
            if (c == '{')
            {
                var d = new Dictionary<string, object>();
                i++; Skip(s, ref i);
                if (i < s.Length && s[i] == '}') { i++; return d; }
                while (true)
                {
                    Skip(s, ref i);
                    if (i >= s.Length || s[i] != '"') throw Error(i);
                    string key = ParseString(s, ref i);
                    Skip(s, ref i);
                    if (i >= s.Length || s[i++] != ':') throw Error(i);
                    d[key] = Parse(s, ref i);
                    Skip(s, ref i);
                    if (i < s.Length && s[i] == ',') { i++; continue; }
                    if (i < s.Length && s[i] == '}') { i++; return d; }
                    throw Error(i);
                }
            }
            if (c == '[')
            {
                var l = new List<object>();
                i++; Skip(s, ref i);
                if (i < s.Length && s[i] == ']') { i++; return l; }
                while (true)
                {
                    l.Add(Parse(s, ref i));
                    Skip(s, ref i);
                    if (i < s.Length && s[i] == ',') { i++; continue; }
                    if (i < s.Length && s[i] == ']') { i++; return l; }
                    throw Error(i);
                }
            }
            if (c == '"') return ParseString(s, ref i);
            foreach (string w in new[] { "true", "false", "null", "NaN", "Infinity", "-Infinity" })
                if (string.CompareOrdinal(s, i, w, 0, w.Length) == 0)
                {
                    i += w.Length;
                    return w == "true" ? true : w == "false" ? false : w == "null" ? null : (object)new Num { Text = w };
                }
            int start = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            double ignored;
            string text = s.Substring(start, i - start);
            if (!double.TryParse(text, NumberStyles.Float, Inv, out ignored)) throw Error(start);
            return new Num { Text = text };
        }

        static string ParseString(string s, ref int i)
        {
            var sb = new StringBuilder();
            i++;
            while (i < s.Length)
            {
                char c = s[i++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                if (i >= s.Length) break;
                char e = s[i++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        int code;
                        if (i + 4 > s.Length || !int.TryParse(s.Substring(i, 4), NumberStyles.HexNumber, Inv, out code)) throw Error(i);
                        sb.Append((char)code); i += 4; break;
                    default: sb.Append(e); break;
                }
            }
            throw Error(i);
        }
    }
}
