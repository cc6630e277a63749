// Stand-in of the Unity engine: Resources (the blank placeholders of src/Resources, copied beside the
// binaries) and Instantiate's copy of a whole hierarchy with its components.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> onbellek = new Dictionary<string, Object>();
        static string Kok => Path.Combine(AppContext.BaseDirectory, "Resources");

        static string Bul(string yol)
        {
            string d = Path.Combine(Kok, Path.GetDirectoryName(yol) ?? ""), ad = Path.GetFileName(yol);
            if (!Directory.Exists(d)) return null;
            return Directory.GetFiles(d).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == ad && !f.EndsWith(".meta"));
        }

        public static T Load<T>(string yol) where T : Object => (T)Load(yol, typeof(T));
        public static Object Load(string yol, Type t)
        {
            string k = t.Name + ":" + yol;
            if (onbellek.TryGetValue(k, out var o)) return o;
            string f = Bul(yol);
            return onbellek[k] = f == null ? null : Yap(f, t);
        }
        public static T[] LoadAll<T>(string yol) where T : Object
        {
            string d = Path.Combine(Kok, yol);
            if (!Directory.Exists(d)) return new T[0];
            return Directory.GetFiles(d).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Load<T>(Path.Combine(yol, Path.GetFileNameWithoutExtension(f)))).Where(x => x != null).ToArray();
        }

        /// <summary>
        /// Textures come back as a blank 4x4 Texture2D whatever the file holds, and an audio clip
        /// gets only the number in the file's text (1 when it does not parse), unlike Unity, which
        /// loads the real image and sound data; any other type is an empty instance made through
        /// its constructor, non-public ones included.
        /// </summary>
        static Object Yap(string f, Type t)
        {
            string ad = Path.GetFileNameWithoutExtension(f);
            Object o;
            if (t == typeof(GameObject)) o = Kaynak.Model(ad, File.ReadAllLines(f));
            else if (t == typeof(AudioClip))
                o = new AudioClip(ad, float.TryParse(File.ReadAllText(f).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float u) ? u : 1f);
            else if (t == typeof(Texture) || t == typeof(Texture2D)) o = new Texture2D(4, 4);
            else o = (Object)Activator.CreateInstance(t, true);
            o.name = ad;
            return o;
        }
    }

    static class Kaynak
    {
        internal static bool yukleniyor;
        static Dictionary<string, Type> turler;

        static Type Tur(string ad)
        {
            turler ??= typeof(Object).Assembly.GetTypes().Where(t => typeof(Component).IsAssignableFrom(t))
                .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
            return turler.TryGetValue(ad, out var t) ? t : throw new ArgumentException("bilesen yok: " + ad);
        }

        /// <summary>A model placeholder: one line a node, "path/to/node Kind Kind"; "." is the root.</summary>
        internal static GameObject Model(string ad, string[] satirlar)
        {
            yukleniyor = true;
            try
            {
                var kok = new GameObject(ad);
                foreach (var s in satirlar)
                {
                    var p = s.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (p.Length == 0 || p[0].StartsWith("#")) continue;
                    var t = kok.transform;
                    if (p[0] != ".")
                        foreach (var n in p[0].Split('/'))
                        {
                            var c = t.Find(n);
                            if (c == null) { c = new GameObject(n).transform; c.SetParent(t, false); }
                            t = c;
                        }
                    for (int i = 1; i < p.Length; i++)
                    {
                        // Each listed component is added with empty contents: a component with a
                        // writable sharedMesh gets a new empty Mesh named after its node, and
                        // every Renderer gets a fresh Material with no shader, where a real Unity
                        // model carries imported geometry and materials.
                        var b = t.gameObject.AddComponent(Tur(p[i]));
                        var m = b.GetType().GetProperty("sharedMesh");
                        if (m != null && m.CanWrite && m.GetValue(b) == null) m.SetValue(b, new Mesh { name = t.name });
                        if (b is Renderer r) r.sharedMaterial = new Material((Shader)null) { name = ad };
                    }
                }
                return kok;
            }
            finally { yukleniyor = false; }
        }

        /// <summary>Instantiate: a copy of an asset, of a GameObject's hierarchy or of a component's GameObject.</summary>
        internal static Object Al(Object o, Transform ust, bool dunyada)
        {
            GameObject g = o as GameObject ?? (o as Component)?.gameObject;
            if (g == null) return o.Klon();
            var harita = new Dictionary<Object, Object>();
            var yeni = new List<GameObject>();
            GameObject y;
            yukleniyor = true;
            try { y = Agac(g, harita, yeni); }
            finally { yukleniyor = false; }
            y.name = g.name + "(Clone)";
            foreach (var n in yeni)
                foreach (var c in n.bilesen)
                    foreach (var f in Alanlar(c.GetType()))
                    {
                        var v = f.GetValue(c);
                        if (v is Object r && harita.TryGetValue(r, out var r2)) f.SetValue(c, r2);
                        else if (v is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
                        {
                            var a2 = (Array)a.Clone();
                            for (int i = 0; i < a2.Length; i++)
                                if (a2.GetValue(i) is Object e && harita.TryGetValue(e, out var e2)) a2.SetValue(e2, i);
                            f.SetValue(c, a2);
                        }
                    }
            var t = y.transform;
            if (ust != null)
            {
                if (dunyada) { t.localPosition = g.transform.position; t.localRotation = g.transform.rotation; }
                t.SetParent(ust, dunyada);
            }
            else if (g.transform.parent != null)
            {
                t.localPosition = g.transform.position; t.localRotation = g.transform.rotation; t.localScale = g.transform.lossyScale;
            }
            foreach (var n in yeni) { n.varlik = false; Motor.nesneler.Add(n); }
            foreach (var n in yeni)
                foreach (var c in n.bilesen.ToArray())
                    if (c is MonoBehaviour m) { m.uyandi = m.basladi = false; Motor.Eklendi(m); }
            return o is GameObject ? y : harita[o];
        }

        static readonly Dictionary<Type, FieldInfo[]> alanlar = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] Alanlar(Type t)
        {
            if (alanlar.TryGetValue(t, out var a)) return a;
            var l = new List<FieldInfo>();
            for (var k = t; k != typeof(Component) && k != null; k = k.BaseType)
                foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!(k == typeof(Transform) && (f.Name == "ust" || f.Name == "cocuklar"))) l.Add(f);
            return alanlar[t] = l.ToArray();
        }

        static GameObject Agac(GameObject g, Dictionary<Object, Object> harita, List<GameObject> yeni)
        {
            var y = g.transform is RectTransform ? new GameObject(g.name, typeof(RectTransform)) : new GameObject(g.name);
            y.varlik = true;
            yeni.Add(y);
            harita[g] = y;
            y.layer = g.layer; y.tag = g.tag; y.acik = g.acik;
            foreach (var c in g.bilesen)
            {
                if (c.yok) continue;
                var k = c is Transform ? y.transform : y.AddComponent(c.GetType());
                // Every instance field, public or private, serialized or not, is copied by
                // reference, where Unity's Instantiate copies only serialized fields and gives
                // non-serialized ones their defaults; plain objects and lists are therefore shared
                // between the original and the clone here.
                foreach (var f in Alanlar(c.GetType())) f.SetValue(k, f.GetValue(c));
                harita[c] = k;
            }
            foreach (var t in g.transform.cocuklar)
            {
                var ct = Agac(t.gameObject, harita, yeni).transform;
                ct.ust = y.transform;
                y.transform.cocuklar.Add(ct);
            }
            return y;
        }
    }
}
