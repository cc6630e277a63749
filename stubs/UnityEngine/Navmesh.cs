// Stand-in of the Unity engine: the navmesh (kept build sources, SamplePosition, agents walking straight), written from what the game's scripts call.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshBuildSourceShape { Mesh, Terrain, Box, Sphere, Capsule, ModifierBox }
    public enum NavMeshObstacleShape { Capsule, Box }
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
    public enum ObstacleAvoidanceType { NoObstacleAvoidance, LowQualityObstacleAvoidance, MedQualityObstacleAvoidance, GoodQualityObstacleAvoidance, HighQualityObstacleAvoidance }

    public struct NavMeshBuildSource
    {
        public Matrix4x4 transform { get; set; }
        public Vector3 size { get; set; }
        public NavMeshBuildSourceShape shape { get; set; }
        public int area { get; set; }
    }

    public struct NavMeshBuildSettings
    {
        public int agentTypeID { get; set; }
        public float agentRadius { get; set; }
        public float agentHeight { get; set; }
        public float agentSlope { get; set; }
        public float agentClimb { get; set; }
        public bool overrideVoxelSize { get; set; }
        public float voxelSize { get; set; }
        public float minRegionArea { get; set; }
    }

    public class NavMeshData : Object
    {
        internal NavMeshBuildSource[] kaynak;
        internal NavMeshBuildSettings ayar;
        internal Bounds sinir;
    }

    public struct NavMeshDataInstance
    {
        internal NavMeshData d;
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public float distance { get; set; }
        public bool hit { get; set; }
    }

    /// <summary>
    /// BuildNavMeshData keeps only the sources, settings and bounds and ignores its position and
    /// rotation arguments, which Unity applies to place the built data. Nothing is voxelized, so
    /// agent radius, slope and climb never shape the walkable area as they do in a Unity bake.
    /// </summary>
    public static class NavMeshBuilder
    {
        /// <summary>Keeps the sources; the walkable surface is worked out from them at query time.</summary>
        public static NavMeshData BuildNavMeshData(NavMeshBuildSettings ayar, List<NavMeshBuildSource> kaynak, Bounds sinir, Vector3 konum, Quaternion don)
            => new NavMeshData { ayar = ayar, kaynak = kaynak.ToArray(), sinir = sinir };
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        /// <summary>
        /// Gives these humanoid-like values for any id, where Unity gives the settings registered
        /// for that agent type.
        /// </summary>
        public static NavMeshBuildSettings GetSettingsByID(int id) => new NavMeshBuildSettings
        {
            agentTypeID = id, agentRadius = 0.5f, agentHeight = 2f, agentSlope = 45f, agentClimb = 0.75f, voxelSize = 1f / 6f, minRegionArea = 2f
        };
        public static NavMeshDataInstance AddNavMeshData(NavMeshData d)
        {
            if (d == null) return default;
            Nav.Ekle(d);
            return new NavMeshDataInstance { d = d };
        }
        public static void RemoveNavMeshData(NavMeshDataInstance o) { if (o.d != null) Nav.Cikar(o.d); }
        /// <summary>The nearest point within r on the top of a walkable Box source, outside every not-walkable ModifierBox and inside no other source box.</summary>
        public static bool SamplePosition(Vector3 p, out NavMeshHit h, float r, int alanlar)
        {
            h = default;
            // Only Box and ModifierBox sources count here. Mesh, Terrain, Sphere and Capsule
            // sources, which Unity bakes into surface, are never sampled, and box tops are not
            // shrunk by the agent radius.
            if (!Nav.Ornek(p, r, alanlar, out var y)) return false;
            h = new NavMeshHit { position = y, distance = (y - p).magnitude, hit = true };
            return true;
        }
    }

    /// <summary>
    /// Nav reads only build sources, so an obstacle never blocks or carves here, unlike Unity's
    /// carving obstacles.
    /// </summary>
    public class NavMeshObstacle : Behaviour
    {
        public NavMeshObstacleShape shape { get; set; } = NavMeshObstacleShape.Box;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public Vector3 center { get; set; }
        public bool carving { get; set; }
    }

    /// <summary>Walks straight toward its destination at its speed, in the engine's agent phase of each frame.</summary>
    public class NavMeshAgent : Behaviour
    {
        static readonly List<NavMeshAgent> hepsi = new List<NavMeshAgent>();
        static NavMeshAgent() { Motor.Ajanlar += Yurut; }
        public NavMeshAgent() { hepsi.Add(this); }

        Vector3 hedef, hiz;
        bool yol;
        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        /// <summary>
        /// Adim never reads acceleration, autoBraking, radius, avoidancePriority or
        /// obstacleAvoidanceType. The agent starts at full speed and passes through other agents,
        /// where Unity accelerates, brakes and avoids.
        /// </summary>
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public bool autoBraking { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool isStopped { get; set; }
        public int avoidancePriority { get; set; } = 50;
        public ObstacleAvoidanceType obstacleAvoidanceType { get; set; } = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        /// <summary>
        /// pathPending is always false and pathStatus is always PathComplete, where Unity may
        /// compute a path over later frames and report partial or invalid paths.
        /// </summary>
        public bool pathPending => false;
        public bool hasPath => yol;
        public NavMeshPathStatus pathStatus => NavMeshPathStatus.PathComplete;
        public Vector3 destination { get => yol ? hedef : transform.position; set => SetDestination(value); }
        /// <summary>
        /// This is straight-line distance, where Unity measures along the path's corners.
        /// </summary>
        public float remainingDistance => yol ? (hedef - transform.position).magnitude : 0f;
        public Vector3 velocity { get => hiz; set => hiz = value; }
        public Vector3 desiredVelocity
        {
            get
            {
                if (!yol || isStopped) return Vector3.zero;
                var f = hedef - transform.position; float d = f.magnitude;
                return d > Math.Max(stoppingDistance, 1e-4f) ? f / d * speed : Vector3.zero;
            }
        }

        public bool SetDestination(Vector3 d)
        {
            if (!isActiveAndEnabled) return false;
            // Unity fails when the agent is off the navmesh or no path exists; here any
            // destination is accepted. It is snapped to a box top within the agent's height, or
            // else kept as given, and then walked straight, through walls.
            hedef = Nav.Ornek(d, height, NavMesh.AllAreas, out var y) ? y : d;
            yol = true;
            return true;
        }
        public void ResetPath() { yol = false; }
        public bool Warp(Vector3 p)
        {
            transform.position = p;
            yol = false; hiz = Vector3.zero;
            // Always true, even off the navmesh, where Unity's Warp returns false.
            return true;
        }

        static void Yurut()
        {
            hepsi.RemoveAll(a => a.yok);
            float dt = Time.deltaTime;
            foreach (var a in hepsi)
                if (a.gameObject != null && !a.gameObject.varlik && a.isActiveAndEnabled) a.Adim(dt);
        }

        void Adim(float dt)
        {
            if (!yol || isStopped || dt <= 0f) { if (dt > 0f) hiz = Vector3.zero; return; }
            var t = transform;
            var p = t.position; var f = hedef - p; float d = f.magnitude;
            if (d <= Math.Max(stoppingDistance, 1e-4f)) { hiz = Vector3.zero; return; }
            var y = p + f / d * Math.Min(speed * dt, d);
            t.position = y;
            hiz = (y - p) / dt;
            var yat = new Vector3(f.x, 0f, f.z);
            if (updateRotation && angularSpeed > 0f && yat.sqrMagnitude > 1e-8f)
                t.rotation = Quaternion.RotateTowards(t.rotation, Quaternion.LookRotation(yat), angularSpeed * dt);
        }
    }

    /// <summary>The kept source boxes in a grid of 10 m cells on x/z; SamplePosition works on the boxes' tops.</summary>
    static class Nav
    {
        sealed class Kutu
        {
            public Vector3 m, ex, ey, ez, yb, amin, amax;
            public bool yuru;
            public int alan, damga;
            public NavMeshData veri;
        }

        const float H = 10f, EPS = 1e-3f;
        static readonly Dictionary<long, List<Kutu>> izgara = new Dictionary<long, List<Kutu>>();
        static readonly List<Kutu> buyuk = new List<Kutu>();
        static int damga;

        static long Anahtar(int x, int z) => ((long)x << 32) | (uint)z;
        static int Hc(float v) => (int)Math.Floor(v / H);
        static Vector3 Mutlak(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));

        internal static void Ekle(NavMeshData d)
        {
            foreach (var s in d.kaynak)
            {
                if (s.shape != NavMeshBuildSourceShape.Box && s.shape != NavMeshBuildSourceShape.ModifierBox) continue;
                var t = s.transform;
                Vector3 ax = t.MultiplyVector(Vector3.right), ay = t.MultiplyVector(Vector3.up), az = t.MultiplyVector(Vector3.forward);
                var k = new Kutu
                {
                    m = t.MultiplyPoint3x4(Vector3.zero), ex = ax.normalized, ey = ay.normalized, ez = az.normalized,
                    yb = Mutlak(new Vector3(s.size.x * ax.magnitude, s.size.y * ay.magnitude, s.size.z * az.magnitude)) * 0.5f,
                    yuru = s.shape == NavMeshBuildSourceShape.Box, alan = s.area & 31, veri = d
                };
                if (k.ey.y < 0f) k.ey = -k.ey;
                var e = Mutlak(k.ex * k.yb.x) + Mutlak(k.ey * k.yb.y) + Mutlak(k.ez * k.yb.z);
                k.amin = k.m - e; k.amax = k.m + e;
                if (float.IsNaN(k.amin.x + k.amin.y + k.amin.z + k.amax.x + k.amax.y + k.amax.z)) continue;
                int x0 = Hc(k.amin.x), x1 = Hc(k.amax.x), z0 = Hc(k.amin.z), z1 = Hc(k.amax.z);
                if ((long)(x1 - x0 + 1) * (z1 - z0 + 1) > 400) { buyuk.Add(k); continue; }
                for (int x = x0; x <= x1; x++)
                    for (int z = z0; z <= z1; z++)
                    {
                        long a = Anahtar(x, z);
                        if (!izgara.TryGetValue(a, out var l)) izgara[a] = l = new List<Kutu>();
                        l.Add(k);
                    }
            }
        }

        internal static void Cikar(NavMeshData d)
        {
            buyuk.RemoveAll(k => k.veri == d);
            foreach (var l in izgara.Values) l.RemoveAll(k => k.veri == d);
        }

        static readonly List<Kutu> yakin = new List<Kutu>(), engel = new List<Kutu>();
        static void Topla(Vector3 a, Vector3 b)
        {
            damga++;
            yakin.Clear();
            void Al(Kutu k)
            {
                if (k.damga == damga) return;
                k.damga = damga;
                if (k.amax.x < a.x || k.amin.x > b.x || k.amax.y < a.y || k.amin.y > b.y || k.amax.z < a.z || k.amin.z > b.z) return;
                yakin.Add(k);
            }
            foreach (var k in buyuk) Al(k);
            int x0 = Hc(a.x), x1 = Hc(b.x), z0 = Hc(a.z), z1 = Hc(b.z);
            if ((long)(x1 - x0 + 1) * (z1 - z0 + 1) > 40000)
            {
                foreach (var l in izgara.Values) foreach (var k in l) Al(k);
                return;
            }
            for (int x = x0; x <= x1; x++)
                for (int z = z0; z <= z1; z++)
                    if (izgara.TryGetValue(Anahtar(x, z), out var l))
                        foreach (var k in l) Al(k);
        }

        static bool Icinde(Kutu k, Vector3 q)
        {
            var d = q - k.m;
            return Math.Abs(Vector3.Dot(d, k.ex)) < k.yb.x - EPS && Math.Abs(Vector3.Dot(d, k.ey)) < k.yb.y - EPS && Math.Abs(Vector3.Dot(d, k.ez)) < k.yb.z - EPS;
        }

        // yüzey düzlemi: ust + ex*u + ez*v
        static Kutu zW; static Vector3 zUst;
        static Vector3 Nokta(float u, float v) => zUst + zW.ex * u + zW.ez * v;
        static bool Gecerli(float u, float v, out Vector3 q)
        {
            q = Nokta(u, v);
            if (Math.Abs(u) > zW.yb.x + EPS || Math.Abs(v) > zW.yb.z + EPS) return false;
            var s = zW.veri.sinir; var mn = s.min; var mx = s.max;
            if (q.x < mn.x - EPS || q.x > mx.x + EPS || q.y < mn.y - EPS || q.y > mx.y + EPS || q.z < mn.z - EPS || q.z > mx.z + EPS) return false;
            foreach (var b in engel) if (Icinde(b, q)) return false;
            return true;
        }

        struct Aday { public float d; public float u, v; }
        static readonly List<Aday> aday = new List<Aday>();
        static readonly List<(float, float, float, float, int)> kenar = new List<(float, float, float, float, int)>();

        internal static bool Ornek(Vector3 p, float r, int maske, out Vector3 y)
        {
            y = p;
            if (!(r >= 0f) || float.IsNaN(p.x + p.y + p.z)) return false;
            var e = new Vector3(r, r, r);
            Topla(p - e, p + e);
            float en = r; bool bul = false;
            foreach (var w in yakin)
            {
                if (!w.yuru || (maske & (1 << w.alan)) == 0) continue;
                zW = w; zUst = w.m + w.ey * w.yb.y;
                float ty = zUst.y;
                engel.Clear();
                foreach (var b in yakin)
                {
                    if (ReferenceEquals(b, w) || b.amin.y > ty || b.amax.y < ty) continue;
                    if (b.yuru || b.alan == 1 || (maske & (1 << b.alan)) == 0) engel.Add(b);
                }
                var pd = p - zUst;
                float u0 = Vector3.Dot(pd, w.ex), v0 = Vector3.Dot(pd, w.ez);
                float u = Mathf.Clamp(u0, -w.yb.x, w.yb.x), v = Mathf.Clamp(v0, -w.yb.z, w.yb.z);
                var q = Nokta(u, v);
                float d = (q - p).magnitude;
                if (d > en) continue;
                if (Gecerli(u, v, out q)) { en = d; y = q; bul = true; continue; }

                // en yakın geçerli nokta bir kenarın üstünde, bir köşede ya da iki kenarın kesişiminde
                kenar.Clear();
                Dortgen(w.yb.x, w.yb.z, w, 0);
                for (int i = 0; i < engel.Count; i++) Dortgen(0, 0, engel[i], i + 1);
                aday.Clear();
                void Koy(float au, float av)
                {
                    float dd = (Nokta(au, av) - p).magnitude;
                    if (dd <= en) aday.Add(new Aday { d = dd, u = au, v = av });
                }
                for (int i = 0; i < kenar.Count; i++)
                {
                    var (au, av, bu, bv, ki) = kenar[i];
                    float fu = bu - au, fv = bv - av, l = fu * fu + fv * fv;
                    float t = l > 1e-12f ? Mathf.Clamp01(((u0 - au) * fu + (v0 - av) * fv) / l) : 0f;
                    Koy(au + fu * t, av + fv * t);
                    Koy(au, av);
                    for (int j = i + 1; j < kenar.Count; j++)
                    {
                        var (cu, cv, du, dv, kj) = kenar[j];
                        if (ki == kj) continue;
                        float gu = du - cu, gv = dv - cv, pay = fu * gv - fv * gu;
                        if (Math.Abs(pay) < 1e-9f) continue;
                        float s = ((cu - au) * gv - (cv - av) * gu) / pay, k = ((cu - au) * fv - (cv - av) * fu) / pay;
                        if (s < -1e-5f || s > 1 + 1e-5f || k < -1e-5f || k > 1 + 1e-5f) continue;
                        Koy(au + fu * s, av + fv * s);
                    }
                }
                aday.Sort((a, b) => a.d.CompareTo(b.d));
                foreach (var c in aday)
                {
                    if (c.d > en) break;
                    if (Gecerli(c.u, c.v, out q)) { en = c.d; y = q; bul = true; break; }
                }
            }
            zW = null;
            return bul;
        }

        /// <summary>The four edges of a box's outline on the current surface plane, in its (u, v) coordinates.</summary>
        static void Dortgen(float hu, float hv, Kutu b, int kim)
        {
            Span<float> cu = stackalloc float[4], cv = stackalloc float[4];
            if (kim == 0)
            {
                cu[0] = -hu; cv[0] = -hv; cu[1] = hu; cv[1] = -hv; cu[2] = hu; cv[2] = hv; cu[3] = -hu; cv[3] = hv;
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    float su = i == 1 || i == 2 ? 1f : -1f, sv = i >= 2 ? 1f : -1f;
                    var c = b.m + b.ex * (b.yb.x * su) + b.ez * (b.yb.z * sv) - zUst;
                    cu[i] = Vector3.Dot(c, zW.ex); cv[i] = Vector3.Dot(c, zW.ez);
                }
            }
            for (int i = 0; i < 4; i++) kenar.Add((cu[i], cv[i], cu[(i + 1) % 4], cv[(i + 1) % 4], kim));
        }
    }
}
