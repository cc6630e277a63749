// Stand-in of the Unity engine (rendering): meshes, renderers, LOD groups, materials, shaders, lights and render settings, written from what the game's scripts call.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's mesh, renderer, LOD group, shader, material, light and render-setting
    /// classes with plain in-memory data. Meshes and materials keep copies of what is set on them.
    /// Renderer bounds come from mesh or local bounds carried into world space. Primitives built
    /// through Motor get geometry generated here. Nothing is drawn.
    /// </summary>
    public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }
    public enum LightType { Spot, Directional, Point, Rectangle, Disc }
    public enum LightShadows { None, Hard, Soft }
    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

    public sealed class Mesh : Object
    {
        Vector3[] v = new Vector3[0], n = new Vector3[0];
        Vector4[] tg = new Vector4[0];
        Vector2[] u0 = new Vector2[0], u1 = new Vector2[0];
        Color[] rk = new Color[0];
        int[][] alt = { new int[0] };
        Bounds sinir;
        bool okunur = true;

        public Mesh() { }
        internal override Object Klon()
        {
            var m = (Mesh)base.Klon();
            m.v = (Vector3[])v.Clone(); m.n = (Vector3[])n.Clone(); m.tg = (Vector4[])tg.Clone();
            m.u0 = (Vector2[])u0.Clone(); m.u1 = (Vector2[])u1.Clone(); m.rk = (Color[])rk.Clone();
            m.alt = Array.ConvertAll(alt, a => (int[])a.Clone());
            m.okunur = true;
            return m;
        }

        public IndexFormat indexFormat { get; set; }
        public bool isReadable => okunur;
        public int vertexCount => v.Length;
        public int subMeshCount
        {
            get => alt.Length;
            set { int e = alt.Length; Array.Resize(ref alt, Math.Max(1, value)); for (int i = e; i < alt.Length; i++) alt[i] = new int[0]; }
        }
        public Bounds bounds { get => sinir; set => sinir = value; }
        public Vector3[] vertices { get => (Vector3[])v.Clone(); set => v = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])n.Clone(); set => n = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        public Vector4[] tangents { get => (Vector4[])tg.Clone(); set => tg = value == null ? new Vector4[0] : (Vector4[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])u0.Clone(); set => u0 = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        public Vector2[] uv2 { get => (Vector2[])u1.Clone(); set => u1 = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        public Color[] colors { get => (Color[])rk.Clone(); set => rk = value == null ? new Color[0] : (Color[])value.Clone(); }
        public Color32[] colors32
        {
            get => Array.ConvertAll(rk, c => (Color32)c);
            set => rk = value == null ? new Color[0] : Array.ConvertAll(value, c => (Color)c);
        }
        public int[] triangles
        {
            get => (int[])alt[0].Clone();
            set { alt = new[] { value == null ? new int[0] : (int[])value.Clone() }; RecalculateBounds(); }
        }

        public void SetVertices(List<Vector3> l) => v = l.ToArray();
        public void SetVertices(Vector3[] a) => vertices = a;
        public void SetNormals(List<Vector3> l) => n = l.ToArray();
        public void SetNormals(Vector3[] a) => normals = a;
        public void SetColors(List<Color> l) => rk = l.ToArray();
        public void SetColors(List<Color32> l) => rk = l.ConvertAll(c => (Color)c).ToArray();
        public void SetColors(Color[] a) => colors = a;
        public void SetUVs(int k, List<Vector2> l) { if (k == 0) u0 = l.ToArray(); else if (k == 1) u1 = l.ToArray(); }
        public void SetUVs(int k, Vector2[] a) { if (k == 0) uv = a; else if (k == 1) uv2 = a; }
        public void SetTriangles(List<int> l, int s) => SetTriangles(l.ToArray(), s);
        /// <summary>
        /// A submesh index past the end grows subMeshCount here, and the indices are not checked
        /// against the vertex count. Unity instead reports an out-of-bounds error in both cases.
        /// </summary>
        public void SetTriangles(int[] a, int s, bool sinirlar = true)
        {
            if (s >= alt.Length) subMeshCount = s + 1;
            alt[s] = (int[])a.Clone();
            if (sinirlar) RecalculateBounds();
        }
        /// <summary>
        /// After UploadMeshData(true) only isReadable turns false, and the getters still hand back
        /// the data. Unity refuses script access to the arrays of a mesh that is not readable.
        /// </summary>
        public void UploadMeshData(bool birak) { if (birak) okunur = false; }

        public void RecalculateBounds()
        {
            if (v.Length == 0) { sinir = default; return; }
            Vector3 a = v[0], b = v[0];
            foreach (var p in v)
            {
                a = new Vector3(Math.Min(a.x, p.x), Math.Min(a.y, p.y), Math.Min(a.z, p.z));
                b = new Vector3(Math.Max(b.x, p.x), Math.Max(b.y, p.y), Math.Max(b.z, p.z));
            }
            sinir = new Bounds((a + b) * 0.5f, b - a);
        }

        public void RecalculateNormals()
        {
            var t = new Vector3[v.Length];
            foreach (var s in alt)
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    int a = s[i], b = s[i + 1], c = s[i + 2];
                    var f = Vector3.Cross(v[b] - v[a], v[c] - v[a]);
                    t[a] += f; t[b] += f; t[c] += f;
                }
            for (int i = 0; i < t.Length; i++) t[i] = t[i].normalized;
            n = t;
        }

        public void RecalculateTangents()
        {
            int k = v.Length;
            var s1 = new Vector3[k]; var s2 = new Vector3[k];
            if (u0.Length == k)
                foreach (var s in alt)
                    for (int i = 0; i + 2 < s.Length; i += 3)
                    {
                        int a = s[i], b = s[i + 1], c = s[i + 2];
                        Vector3 e1 = v[b] - v[a], e2 = v[c] - v[a];
                        Vector2 d1 = u0[b] - u0[a], d2 = u0[c] - u0[a];
                        float r = d1.x * d2.y - d2.x * d1.y;
                        if (Math.Abs(r) < 1e-12f) continue;
                        r = 1f / r;
                        var sd = (e1 * d2.y - e2 * d1.y) * r;
                        var td = (e2 * d1.x - e1 * d2.x) * r;
                        s1[a] += sd; s1[b] += sd; s1[c] += sd;
                        s2[a] += td; s2[b] += td; s2[c] += td;
                    }
            tg = new Vector4[k];
            for (int i = 0; i < k; i++)
            {
                Vector3 no = i < n.Length ? n[i] : Vector3.up, t = s1[i];
                t = (t - no * Vector3.Dot(no, t)).normalized;
                if (t == Vector3.zero) t = Vector3.Cross(no, Math.Abs(no.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
                float w = Vector3.Dot(Vector3.Cross(no, t), s2[i]) < 0f ? -1f : 1f;
                tg[i] = new Vector4(t.x, t.y, t.z, w);
            }
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        Material[] mz = new Material[0];
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        /// <summary>
        /// Always false in this stub, since nothing is rendered. In Unity it is true while some
        /// camera sees the renderer.
        /// </summary>
        public bool isVisible => false;
        public Material sharedMaterial
        {
            get => mz.Length > 0 ? mz[0] : null;
            set { mz = mz.Length > 0 ? (Material[])mz.Clone() : new Material[1]; mz[0] = value; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])mz.Clone();
            set => mz = value == null ? new Material[0] : (Material[])value.Clone();
        }
        internal virtual Bounds Yerel => default;
        /// <summary>World bounds: the local bounds carried through the transform.</summary>
        public Bounds bounds => Cizim.Dunyaya(Yerel, transform);
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds Yerel { get { var f = GetComponent<MeshFilter>(); return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : default; } }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        Transform[] kemik = new Transform[0];
        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        public Transform[] bones { get => (Transform[])kemik.Clone(); set => kemik = value == null ? new Transform[0] : (Transform[])value.Clone(); }
        public Bounds localBounds { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public SkinQuality quality { get; set; }
        public bool skinnedMotionVectors { get; set; } = true;
        internal override Bounds Yerel => localBounds;
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight, fadeTransitionWidth;
        public Renderer[] renderers;
        public LOD(float h, Renderer[] r) { screenRelativeTransitionHeight = h; renderers = r; fadeTransitionWidth = 0f; }
    }

    public class LODGroup : Component
    {
        LOD[] kd = new LOD[0];
        public bool enabled { get; set; } = true;
        public float size { get; set; } = 1f;
        public Vector3 localReferencePoint { get; set; }
        public void SetLODs(LOD[] l) => kd = Array.ConvertAll(l, x => new LOD(x.screenRelativeTransitionHeight, x.renderers == null ? new Renderer[0] : (Renderer[])x.renderers.Clone()) { fadeTransitionWidth = x.fadeTransitionWidth });
        /// <summary>Reference point and size from the bounds of the listed renderers, as the engine does.</summary>
        public void RecalculateBounds()
        {
            bool ilk = true; Bounds b = default;
            foreach (var l in kd)
                foreach (var r in l.renderers)
                {
                    if (r == null) continue;
                    if (ilk) { b = r.bounds; ilk = false; } else b.Encapsulate(r.bounds);
                }
            if (ilk) return;
            localReferencePoint = transform.InverseTransformPoint(b.center);
            var s = transform.lossyScale;
            float o = Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            var z = b.size;
            size = Mathf.Max(z.x, Mathf.Max(z.y, z.z)) / (o > 0f ? o : 1f);
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> bulunan = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> kimlik = new Dictionary<string, int>();
        static readonly Dictionary<int, object> genel = new Dictionary<int, object>();

        Shader() { }
        internal Shader(string ad) { name = ad; }

        /// <summary>
        /// Every shader reports queue 2000 here. In Unity the value comes from the shader's own
        /// queue.
        /// </summary>
        public int renderQueue => 2000;

        /// <summary>A shader of that name (the same one for each name).</summary>
        public static Shader Find(string ad)
        {
            if (ad == null) return null;
            // A name not seen before yields a new shader rather than null, which Unity returns for
            // a shader it cannot find.
            if (!bulunan.TryGetValue(ad, out var s) || s == null) bulunan[ad] = s = new Shader(ad);
            return s;
        }
        public static int PropertyToID(string ad)
        {
            if (!kimlik.TryGetValue(ad, out int i)) kimlik[ad] = i = kimlik.Count + 1;
            return i;
        }

        public static void SetGlobalFloat(string a, float f) => genel[PropertyToID(a)] = f;
        public static void SetGlobalFloat(int a, float f) => genel[a] = f;
        public static void SetGlobalVector(string a, Vector4 f) => genel[PropertyToID(a)] = f;
        public static void SetGlobalVector(int a, Vector4 f) => genel[a] = f;
        public static void SetGlobalTexture(string a, Texture f) => genel[PropertyToID(a)] = f;
        public static void SetGlobalTexture(int a, Texture f) => genel[a] = f;
    }

    public class Material : Object
    {
        Dictionary<int, float> sayi = new Dictionary<int, float>();
        Dictionary<int, Vector4> vek = new Dictionary<int, Vector4>();
        Dictionary<int, Texture> doku = new Dictionary<int, Texture>();
        HashSet<string> anahtar = new HashSet<string>();
        int kuyruk = -1;

        public Material(Shader s) { shader = s; }
        public Material(Material m)
        {
            shader = m.shader; name = m.name; kuyruk = m.kuyruk; enableInstancing = m.enableInstancing;
            sayi = new Dictionary<int, float>(m.sayi); vek = new Dictionary<int, Vector4>(m.vek);
            doku = new Dictionary<int, Texture>(m.doku); anahtar = new HashSet<string>(m.anahtar);
        }
        internal override Object Klon()
        {
            var k = (Material)base.Klon();
            k.sayi = new Dictionary<int, float>(sayi); k.vek = new Dictionary<int, Vector4>(vek);
            k.doku = new Dictionary<int, Texture>(doku); k.anahtar = new HashSet<string>(anahtar);
            return k;
        }

        public Shader shader { get; set; }
        public bool enableInstancing { get; set; }
        public int renderQueue { get => kuyruk >= 0 ? kuyruk : shader != null ? shader.renderQueue : 2000; set => kuyruk = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        static int K(string a) => Shader.PropertyToID(a);
        public void SetFloat(string a, float f) => sayi[K(a)] = f;
        public void SetFloat(int a, float f) => sayi[a] = f;
        public float GetFloat(string a) => GetFloat(K(a));
        public float GetFloat(int a) => sayi.TryGetValue(a, out float f) ? f : 0f;
        public void SetColor(string a, Color c) => vek[K(a)] = c;
        public void SetColor(int a, Color c) => vek[a] = c;
        public Color GetColor(string a) => GetColor(K(a));
        public Color GetColor(int a) => vek.TryGetValue(a, out var v) ? (Color)v : Color.clear;
        public void SetVector(string a, Vector4 v) => vek[K(a)] = v;
        public void SetVector(int a, Vector4 v) => vek[a] = v;
        public Vector4 GetVector(string a) => GetVector(K(a));
        public Vector4 GetVector(int a) => vek.TryGetValue(a, out var v) ? v : Vector4.zero;
        public void SetTexture(string a, Texture t) => doku[K(a)] = t;
        public void SetTexture(int a, Texture t) => doku[a] = t;
        public Texture GetTexture(string a) => GetTexture(K(a));
        public Texture GetTexture(int a) => doku.TryGetValue(a, out var t) ? t : null;
        public void EnableKeyword(string k) => anahtar.Add(k);
        public void DisableKeyword(string k) => anahtar.Remove(k);
        public bool IsKeywordEnabled(string k) => anahtar.Contains(k);
    }

    public struct RenderParams
    {
        public Material material;
        public Bounds worldBounds;
        public ShadowCastingMode shadowCastingMode;
        public bool receiveShadows;
        public int layer;
        public Camera camera;
        public RenderParams(Material mat) { material = mat; worldBounds = default; shadowCastingMode = ShadowCastingMode.On; receiveShadows = true; layer = 0; camera = null; }
    }

    /// <summary>Draw calls: nothing is drawn.</summary>
    public static class Graphics
    {
        public static void RenderMeshInstanced<T>(in RenderParams p, Mesh m, int alt, T[] veri, int adet = -1, int bas = 0) where T : unmanaged { }
        public static void RenderMeshInstanced<T>(in RenderParams p, Mesh m, int alt, List<T> veri, int adet = -1, int bas = 0) where T : unmanaged { }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public float shadowBias { get; set; } = 0.05f;
        public float shadowNormalBias { get; set; } = 0.4f;
    }

    public static class RenderSettings
    {
        public static Light sun { get; set; }
        public static Material skybox { get; set; }
        public static AmbientMode ambientMode { get; set; }
        public static SphericalHarmonicsL2 ambientProbe { get; set; }
        public static DefaultReflectionMode defaultReflectionMode { get; set; }
        public static float reflectionIntensity { get; set; } = 1f;
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f);
        public static float fogDensity { get; set; } = 0.01f;
    }

    public class ReflectionProbe : Behaviour
    {
        static int sayac;
        public ReflectionProbeMode mode { get; set; }
        public ReflectionProbeRefreshMode refreshMode { get; set; }
        public ReflectionProbeTimeSlicingMode timeSlicingMode { get; set; }
        public Vector3 size { get; set; } = new Vector3(10, 10, 10);
        public int resolution { get; set; } = 128;
        public bool hdr { get; set; } = true;
        public float intensity { get; set; } = 1f;
        public int cullingMask { get; set; } = -1;
        public int importance { get; set; } = 1;
        /// <summary>
        /// Only counts calls and renders nothing. Unity starts a real probe render and returns its
        /// id.
        /// </summary>
        public int RenderProbe() => ++sayac;
    }

    public struct FrameTiming
    {
        public double cpuFrameTime, cpuMainThreadFrameTime, cpuRenderThreadFrameTime, gpuFrameTime;
    }

    /// <summary>No GPU here, so no timings are ever captured.</summary>
    public static class FrameTimingManager
    {
        public static void CaptureFrameTimings() { }
        public static uint GetLatestTimings(uint n, FrameTiming[] t) => 0;
    }

    static class Cizim
    {
        internal static Bounds Dunyaya(Bounds b, Transform t)
        {
            if (t == null) return b;
            var m = t.localToWorldMatrix;
            Vector3 e = b.extents, c = m.MultiplyPoint3x4(b.center);
            Vector3 x = m.MultiplyVector(new Vector3(e.x, 0, 0)), y = m.MultiplyVector(new Vector3(0, e.y, 0)), z = m.MultiplyVector(new Vector3(0, 0, e.z));
            var k = new Vector3(Math.Abs(x.x) + Math.Abs(y.x) + Math.Abs(z.x), Math.Abs(x.y) + Math.Abs(y.y) + Math.Abs(z.y), Math.Abs(x.z) + Math.Abs(y.z) + Math.Abs(z.z));
            return new Bounds(c, k * 2f);
        }

#pragma warning disable CA2255
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Kur() => Motor.ilkel += Ilkel;
#pragma warning restore CA2255

        static readonly Dictionary<PrimitiveType, Mesh> ilkelMesh = new Dictionary<PrimitiveType, Mesh>();

        /// <summary>CreatePrimitive: the built-in mesh with a MeshFilter and a MeshRenderer.</summary>
        static void Ilkel(GameObject g, PrimitiveType p)
        {
            if (!ilkelMesh.TryGetValue(p, out var m) || m == null) ilkelMesh[p] = m = IlkelMesh(p);
            g.AddComponent<MeshFilter>().sharedMesh = m;
            g.AddComponent<MeshRenderer>().sharedMaterial = varsayilan ??= new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Default-Material" };
        }
        static Material varsayilan;

        /// <summary>
        /// Geometry is generated here at its own resolution, for the sphere 13 rings of 25
        /// vertices, so vertex counts differ from Unity's built-in meshes.
        /// </summary>
        static Mesh IlkelMesh(PrimitiveType p)
        {
            var v = new List<Vector3>(); var uv = new List<Vector2>(); var t = new List<int>();
            void Dortgen(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
            {
                int i = v.Count;
                v.Add(a); v.Add(b); v.Add(c); v.Add(d);
                uv.Add(new Vector2(0, 0)); uv.Add(new Vector2(1, 0)); uv.Add(new Vector2(1, 1)); uv.Add(new Vector2(0, 1));
                t.AddRange(new[] { i, i + 2, i + 1, i, i + 3, i + 2 });
            }
            // Dönel yüzey: (yarıçap, y) profili y ekseni çevresinde
            void Donel(Func<float, Vector2> prof, int halka, int dilim)
            {
                int i0 = v.Count;
                for (int j = 0; j <= halka; j++)
                {
                    var ry = prof((float)j / halka);
                    for (int i = 0; i <= dilim; i++)
                    {
                        float a = 2f * Mathf.PI * i / dilim;
                        v.Add(new Vector3(ry.x * Mathf.Cos(a), ry.y, ry.x * Mathf.Sin(a)));
                        uv.Add(new Vector2((float)i / dilim, (float)j / halka));
                    }
                }
                for (int j = 0; j < halka; j++)
                    for (int i = 0; i < dilim; i++)
                    {
                        int a = i0 + j * (dilim + 1) + i, b = a + dilim + 1;
                        t.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
                    }
            }
            switch (p)
            {
                case PrimitiveType.Cube:
                    for (int k = 0; k < 6; k++)
                    {
                        var q = Quaternion.LookRotation(k < 4 ? Quaternion.Euler(0, 90 * k, 0) * Vector3.forward : k == 4 ? Vector3.up : Vector3.down,
                                                        k < 4 ? Vector3.up : Vector3.forward);
                        Vector3 n = q * new Vector3(0, 0, 0.5f), r = q * new Vector3(0.5f, 0, 0), u = q * new Vector3(0, 0.5f, 0);
                        Dortgen(n + r - u, n - r - u, n - r + u, n + r + u);
                    }
                    break;
                case PrimitiveType.Plane:
                    // A single quad of 4 vertices spanning 10 units. Unity's built-in plane is
                    // subdivided into a 10 by 10 grid.
                    Dortgen(new Vector3(5, 0, -5), new Vector3(-5, 0, -5), new Vector3(-5, 0, 5), new Vector3(5, 0, 5));
                    break;
                case PrimitiveType.Quad:
                    Dortgen(new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(-0.5f, 0.5f, 0));
                    break;
                case PrimitiveType.Sphere:
                    Donel(s => new Vector2(0.5f * Mathf.Sin(s * Mathf.PI), -0.5f * Mathf.Cos(s * Mathf.PI)), 12, 24);
                    break;
                case PrimitiveType.Capsule:
                    Donel(s => s < 0.5f
                        ? new Vector2(0.5f * Mathf.Sin(s * Mathf.PI), -0.5f - 0.5f * Mathf.Cos(s * Mathf.PI))
                        : new Vector2(0.5f * Mathf.Sin(s * Mathf.PI), 0.5f - 0.5f * Mathf.Cos(s * Mathf.PI)), 13, 24);
                    break;
                case PrimitiveType.Cylinder:
                    Donel(s => s < 0.25f ? new Vector2(s * 2f, -1f) : s < 0.75f ? new Vector2(0.5f, (s - 0.5f) * 4f) : new Vector2((1f - s) * 2f, 1f), 4, 24);
                    break;
            }
            var m = new Mesh { name = p.ToString() };
            m.SetVertices(v); m.SetUVs(0, uv); m.SetTriangles(t, 0);
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }
    }
}
