/*
 * Builds a whole city level once, from a fixed grid of street centre lines (SX, SZ) and half
 * widths (SXG, SZG). Kur fills each cell between streets with a block of buildings, walls and
 * props, wraps the grid in an outer ring of apartments and boundary walls, and paints road
 * markings. It then builds a navmesh and a table of cover points. Every solid object goes through
 * KutuEkle, which records an oriented box in kutular, adds a BoxCollider and a non-walkable
 * navmesh source. Dolu reads those boxes to avoid overlaps, and SiperKur turns them into cover
 * points that SiperBul later queries through a 10 m spatial grid. Placement draws from seeded
 * System.Random streams, so Kur must run before any query and repeats the same layout for the same
 * assets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public static class SehirDunya
{
    // ============================== Veri ==============================
    public struct Kutu { public Vector2 m, u; public float a, b, h; }
    /// <summary>
    /// p is the hide point and g is the peek point, both snapped onto the navmesh. h is the
    /// obstacle height, or 0 for corner cover taken beside tall boxes.
    /// </summary>
    public struct Siper { public Vector3 p, g; public float h; }
    public static readonly List<Kutu> kutular = new List<Kutu>();
    public static readonly List<Siper> siperler = new List<Siper>();
    /// <summary>
    /// Maps a Hucre key of a 10 m cell to indices into siperler. SiperEkle fills it and SiperBul
    /// rebuilds the same key inline, so the two formulas must stay identical.
    /// </summary>
    static readonly Dictionary<int, List<int>> siperIzgara = new Dictionary<int, List<int>>();
    public static readonly List<Vector3> kavsaklar = new List<Vector3>();
    public static readonly List<Vector3> avlular = new List<Vector3>();
    /// <summary>
    /// The two base positions sit on the first and last east–west street lines (SZ[0] = -132, SZ[6]
    /// = 138).
    /// </summary>
    public static readonly Vector3[] us = new Vector3[] { new Vector3(0, 0, -132f), new Vector3(0, 0, 138f) };
    /// <summary>
    /// One slot per cover point, allocated at the end of SiperKur so its length matches siperler.
    /// SiperBul treats 0 as unclaimed and skips any slot held by a different id.
    /// </summary>
    public static int[] siperSahip;
    /// <summary>
    /// Street grid bounds plus margin. It sets the navmesh build volume and is used to reject cover
    /// points outside the city.
    /// </summary>
    public static Bounds alan;

    static Dunya D;
    static Transform kok;
    static System.Random rn;
    static Yuzey yKald, yAvlu, yMeydan, yToprak;
    /// <summary>
    /// Navmesh build inputs: area 0 boxes are walkable ground, block slabs and the outer curbs.
    /// Area 1 (the built-in not-walkable area) modifier boxes cover every obstacle and the
    /// boundary.
    /// </summary>
    static readonly List<NavMeshBuildSource> kaynak = new List<NavMeshBuildSource>();
    /// <summary>
    /// Curb top height. Sec also reuses this value as the chance of choosing a house inside the
    /// core.
    /// </summary>
    public const float KALDIRIM = 0.14f;
    /// <summary>
    /// SX holds the x positions of north–south street centre lines and SXG their half widths, so
    /// the street at x = 0 is 14 m wide. Kur derives minX = -106 - 4 = -110 and maxX = 100 + 4 =
    /// 104 from the end entries.
    /// </summary>
    static readonly float[] SX = { -106f, -62f, 0f, 50f, 100f };
    static readonly float[] SXG = { 4f, 4.5f, 7f, 4.5f, 4f };
    /// <summary>
    /// The z positions and half widths of the east–west streets. They give minZ = -136 and maxZ =
    /// 142.
    /// </summary>
    static readonly float[] SZ = { -132f, -88f, -40f, 6f, 52f, 98f, 138f };
    static readonly float[] SZG = { 4f, 4.5f, 4f, 6f, 4f, 4.5f, 4f };

    // ============================== Yüzey ağı ==============================
    class Yuzey
    {
        /// <summary>
        /// Accumulates vertices, normals, UVs, colours and indices across many quads until Yap
        /// bakes them into one mesh object.
        /// </summary>
        readonly List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
        readonly List<Vector2> u = new List<Vector2>();
        readonly List<Color> c = new List<Color>();
        readonly List<int> ix = new List<int>();

        /// <summary>
        /// Adds quad a-b-d-e as triangles (a,b,d) and (a,d,e) with one flat normal from cross(b-a,
        /// e-a). Faces with |normal.y| &gt; 0.5 get world XZ UVs, and walls get (x+z, y) so
        /// textures run on across neighbouring quads. The value ton becomes a grey vertex colour.
        /// </summary>
        public void Dort(Vector3 a, Vector3 b, Vector3 d, Vector3 e, float ton = 1f)
        {
            int s = v.Count;
            v.Add(a); v.Add(b); v.Add(d); v.Add(e);
            var nor = Vector3.Cross(b - a, e - a).normalized;
            bool yatay = Mathf.Abs(nor.y) > 0.5f;
            foreach (var p in new Vector3[] { a, b, d, e })
            {
                n.Add(nor); c.Add(new Color(ton, ton, ton, 1f));
                u.Add(yatay ? new Vector2(p.x, p.z) : new Vector2(p.x + p.z, p.y));
            }
            ix.Add(s); ix.Add(s + 1); ix.Add(s + 2); ix.Add(s); ix.Add(s + 2); ix.Add(s + 3);
        }

        /// <summary>
        /// Horizontal quad at height y. With x0 &lt; x1 and z0 &lt; z1, b-a = (0,0,dz) and e-a =
        /// (dx,0,0), so the cross product points up (0,1,0).
        /// </summary>
        public void Ust(float x0, float x1, float z0, float z1, float y, float ton = 1f)
        {
            Dort(new Vector3(x0, y, z0), new Vector3(x0, y, z1), new Vector3(x1, y, z1), new Vector3(x1, y, z0), ton);
        }

        // Üst yüz + dört yan yüz (yanlar biraz koyu)
        public void Kutu(float x0, float x1, float z0, float z1, float y0, float y1, float ton = 1f)
        {
            // There is no bottom face. The side quads use 86% of the top's tone, and callers pass
            // a y0 below ground (-0.30) so curb sides reach under the asphalt.
            Ust(x0, x1, z0, z1, y1, ton);
            float yan = ton * 0.86f;
            Dort(new Vector3(x0, y0, z0), new Vector3(x0, y1, z0), new Vector3(x1, y1, z0), new Vector3(x1, y0, z0), yan);
            Dort(new Vector3(x1, y0, z1), new Vector3(x1, y1, z1), new Vector3(x0, y1, z1), new Vector3(x0, y0, z1), yan);
            Dort(new Vector3(x0, y0, z1), new Vector3(x0, y1, z1), new Vector3(x0, y1, z0), new Vector3(x0, y0, z0), yan);
            Dort(new Vector3(x1, y0, z0), new Vector3(x1, y1, z0), new Vector3(x1, y1, z1), new Vector3(x1, y0, z1), yan);
        }

        /// <summary>
        /// Does nothing when no quad was added. Otherwise it makes a child of kok, so Kur must have
        /// set kok first. UInt32 indices let one combined surface exceed 65,535 vertices.
        /// </summary>
        public void Yap(string ad, Material m, bool golge)
        {
            if (v.Count == 0) return;
            var mesh = new Mesh { indexFormat = UnityEngine.Rendering.IndexFormat.UInt32, name = ad };
            mesh.SetVertices(v); mesh.SetNormals(n); mesh.SetUVs(0, u); mesh.SetColors(c); mesh.SetTriangles(ix, 0);
            mesh.RecalculateTangents(); mesh.RecalculateBounds();
            var go = new GameObject(ad); go.transform.SetParent(kok);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = m;
            mr.shadowCastingMode = golge ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }

    // ============================== Yardımcı ==============================
    static float R(float a, float b) { return a + (float)rn.NextDouble() * (b - a); }
    /// <summary>
    /// True with probability p, drawn from the current rn.
    /// </summary>
    static bool Sans(float p) { return rn.NextDouble() < p; }

    /// <summary>
    /// The angle aci is a Y rotation in degrees; a and b are half extents, so the collider and
    /// modifier sizes double them. Both sit centred at y0 + h/2. The navmesh modifier is 3 m taller
    /// than the box and uses area 1, which cuts the obstacle out of the walkable surface.
    /// </summary>
    static void KutuEkle(float x, float z, float aci, float a, float b, float h, float y0 = 0f)
    {
        float c = aci * Mathf.Deg2Rad;
        kutular.Add(new Kutu { m = new Vector2(x, z), u = new Vector2(Mathf.Cos(c), -Mathf.Sin(c)), a = a, b = b, h = h });
        var co = new GameObject("k"); co.transform.SetParent(kok);
        co.transform.SetPositionAndRotation(new Vector3(x, y0 + h * 0.5f, z), Quaternion.Euler(0, aci, 0));
        co.AddComponent<BoxCollider>().size = new Vector3(a * 2, h, b * 2);
        kaynak.Add(new NavMeshBuildSource
        {
            shape = NavMeshBuildSourceShape.ModifierBox, size = new Vector3(a * 2, h + 3f, b * 2),
            transform = Matrix4x4.TRS(new Vector3(x, y0 + h * 0.5f, z), Quaternion.Euler(0, aci, 0), Vector3.one), area = 1
        });
    }

    /// <summary>
    /// Tests a point grown by r against every recorded box, one by one, by projecting the offset
    /// into the box frame and comparing each axis with the half extent plus r. This grows the
    /// rectangle, not a circle. Example: a box at the origin with u = (1,0), a = 2, b = 1, tested
    /// at (2.5, 0) with r = 0.6, gives 2.5 &lt; 2.6 and 0 &lt; 1.6, so the spot counts as occupied.
    /// </summary>
    static bool Dolu(float x, float z, float r)
    {
        foreach (var b in kutular)
        {
            float dx = x - b.m.x, dz = z - b.m.y;
            if (Mathf.Abs(dx * b.u.x + dz * b.u.y) < b.a + r && Mathf.Abs(-dx * b.u.y + dz * b.u.x) < b.b + r) return true;
        }
        return false;
    }

    /// <summary>
    /// W is the frontage along the street, D the depth, h the height and batik how far the model is
    /// sunk. The lod flag makes Bina also look for an "_l1" model.
    /// </summary>
    struct Tip { public string ad; public float W, D, h, batik; public bool lod; }
    static readonly Tip[] APT = {
        new Tip { ad = "apt_a", W = 15f, D = 10f, h = 13.9f, lod = true },   new Tip { ad = "apt_b", W = 18f, D = 11f, h = 16.9f, lod = true },
        new Tip { ad = "apt_c", W = 12f, D = 11f, h = 10.9f, lod = true },   new Tip { ad = "apt_d", W = 21f, D = 10f, h = 10.9f, lod = true },
        new Tip { ad = "apt_e", W = 11f, D = 10f, h = 19.9f, lod = true },   new Tip { ad = "apt_g", W = 13f, D = 10f, h = 13.9f, lod = true },
        new Tip { ad = "apt_h", W = 9f, D = 9f, h = 10.9f, lod = true },
    };
    static readonly Tip DEPO = new Tip { ad = "apt_f", W = 16f, D = 12f, h = 7.9f, lod = true };
    static readonly Tip[] EV = {
        new Tip { ad = "ev_a", W = 9f, D = 7f, h = 7.3f, batik = 0.3f },    new Tip { ad = "ev_g", W = 10f, D = 7f, h = 7.3f, batik = 0.3f },
        new Tip { ad = "ev_c", W = 11f, D = 8f, h = 7.3f, batik = 0.3f },   new Tip { ad = "ev_f", W = 8f, D = 7.5f, h = 7.4f, batik = 0.3f },
        new Tip { ad = "ev_b", W = 7f, D = 6f, h = 4.3f, batik = 0.3f },    new Tip { ad = "ev_e", W = 12f, D = 7f, h = 4.4f, batik = 0.3f },
    };
    /// <summary>
    /// Name of the previous pick, so Sec avoids the same type twice in a row. Kur resets it.
    /// </summary>
    static string sonTip = "";
    /// <summary>
    /// Makes up to 24 draws. Away from the core (|x| &gt; 72 or |z| &gt; 104) houses have a 55%
    /// chance, inside it 14%, and apartments the rest, unless yalnizApt forces apartments. A draw
    /// is taken when it fits enW and differs from sonTip, and after draw 16 a repeat is allowed.
    /// When nothing fits it returns default, whose ad is null, and Sira checks for that.
    /// </summary>
    static Tip Sec(float x, float z, float enW, bool yalnizApt = false)
    {
        bool dis = Mathf.Abs(x) > 72f || Mathf.Abs(z) > 104f;
        for (int d = 0; d < 24; d++)
        {
            var havuz = yalnizApt ? APT : (Sans(dis ? 0.55f : KALDIRIM) ? EV : APT);
            var t = havuz[rn.Next(havuz.Length)];
            if (t.W <= enW && (t.ad != sonTip || d > 16)) { sonTip = t.ad; return t; }
        }
        return default;
    }

    static void Bina(Tip t, float x, float z, float aci, float y = KALDIRIM)
    {
        // The container is sunk by batik while the collision box below starts at the unsunk y. If
        // no model comes back, the empty container stays and no box is added.
        var konum = new Vector3(x, y - t.batik, z);
        var kap = new GameObject(t.ad);
        kap.transform.SetParent(kok);
        kap.transform.SetPositionAndRotation(konum, Quaternion.Euler(0f, aci, 0f));
        var h = D.KoyDis(t.ad, konum, aci, 1f);
        if (!h) return;
        h.transform.SetParent(kap.transform, true);
        // The full model is LOD0 down to 20% of screen height, the "_l1" model is LOD1 down to
        // 0.2%, and below that the building is culled.
        if (t.lod)
        {
            var u = D.KoyDis(t.ad + "_l1", konum, aci, 1f);
            if (u)
            {
                u.transform.SetParent(kap.transform, true);
                var g = kap.AddComponent<LODGroup>();
                g.SetLODs(new LOD[] { new LOD(0.2f, h.GetComponentsInChildren<Renderer>()), new LOD(0.002f, u.GetComponentsInChildren<Renderer>()) });
                g.RecalculateBounds();
            }
        }
        // The box is padded 0.12 m on each side of the footprint.
        KutuEkle(x, z, aci, t.W / 2f + 0.12f, t.D / 2f + 0.12f, t.h, y);
    }

    // Eşya koy + (istenirse) çarpma kutusu ekle
    static GameObject Esya(string ad, float x, float z, float aci, float a, float b, float h, float y = 0f, float olcek = 1f, float batik = 0f)
    {
        // Only items taller than 0.25 m get a box, so lower ones are invisible to Dolu, the
        // navmesh and cover generation.
        Vector3 nokta = new Vector3(x, y - batik, z);
        var o = D.KoyDis(ad, nokta, aci, olcek);
        if (h > 0.25f) KutuEkle(x, z, aci, a, b, h, y);
        return o;
    }

    // Sıra: arkası sokağa dönük daire. Döndürür: en derin kısım (uzaklık)
    static float Sira(float a0, float a1, float sabit, int yon, bool gecit, float y = KALDIRIM, bool yalnizApt = false)
    {
        // The value yon picks the layout. With 0 the row runs along x and buildings extend +z from
        // sabit, facing 180. With 1 they extend -z, with 2 the row runs along z and extends +x,
        // and with 3 it extends -x. Stretches shorter than 7 m get no buildings.
        float len = a1 - a0;
        if (len < 7f) return 0f;
        var tipler = new List<Tip>(); var bosluk = new List<float>();
        float miktar = 0f;
        // The stretch midpoint is used only for Sec's core versus outskirts test.
        float mx = (yon < 2) ? (a0 + a1) / 2 : sabit;
        float mz = (yon < 2) ? sabit : (a0 + a1) / 2;
        // Up to 40 picks. When gecit is set, each building after the first may get a 3.2–4.2 m gap
        // in front of it (38%). Filling stops once less than 7 m remains.
        for (int say = 0; say < 40; say++)
        {
            float gb = (gecit && tipler.Count > 0 && Sans(0.38f)) ? R(3.2f, 4.2f) : 0f;
            var t = Sec(mx, mz, len - miktar - gb, yalnizApt);
            if (t.ad == null) { if (len - miktar < 7f) break; continue; }   // bu kı́sa kenara sı́ğmadı, dene
            tipler.Add(t); bosluk.Add(gb); miktar += gb + t.W;
            if (len - miktar < 7f) break;
        }
        if (tipler.Count == 0) return 0f;
        // The value artan is the unused length left after filling.
        float artan = len - miktar; bool varGecit = false;
        foreach (var g in bosluk) if (g > 0f) varGecit = true;
        float bas = 0f;
        // Example: len 40 filled by 15 m + 12 m with no gap gives artan = 13. That whole 13 m
        // becomes one gap before a random building from index 1 on, and the row starts flush at
        // a0.
        if (gecit && !varGecit && tipler.Count > 1 && artan >= 2.6f)   // tek büyük boşluğu rastgele bir iç yerine
        {
            bosluk[1 + rn.Next(tipler.Count - 1)] = artan;
        }
        else if (gecit && tipler.Count > 1)
        {
            // Otherwise the remainder is split over the inner gaps. A share goes to gaps that
            // already exist, or to every gap when the share exceeds 1.2 m. What is left after that
            // centres the row.
            float pay = artan / (tipler.Count - 1);
            for (int jj = 1; jj < tipler.Count; jj++) if (bosluk[jj] > 0f || pay > 1.2f) { bosluk[jj] += pay; artan -= pay; }
            bas = artan / 2f;
        }
        else bas = artan / 2f;
        // The value c walks along the axis and m is each building's centre. The returned depth
        // lets callers place the next row or a courtyard behind this one.
        float c = a0 + bas, derin = 0f;
        for (int i = 0; i < tipler.Count; i++)
        {
            var t = tipler[i]; c += bosluk[i];
            float m = c + t.W / 2f; c += t.W; derin = Mathf.Max(derin, t.D);
            switch (yon)
            {
                case 0: Bina(t, m, sabit + t.D / 2f, 180f, y); break;
                case 1: Bina(t, m, sabit - t.D / 2f, 0f,   y); break;
                case 2: Bina(t, sabit + t.D / 2f, m, -90f, y); break;
                default: Bina(t, sabit - t.D / 2f, m, 90f,  y); break;
            }
        }
        return derin;
    }

    // Duvar sırası: bir uçta geçit payı bırakılır
    static void DuvarSira(float a0, float a1, float sabit, bool xBoyunca, float gecit)
    {
        // Wall pieces are 6 m apart, and each box half length is 3.05, so neighbours overlap
        // slightly. Example: a 30 m side with a 4 m gap gives n = 4, 24 m of wall, and a 6 m
        // opening at whichever end the run does not start from.
        int n = Mathf.FloorToInt((a1 - a0 - gecit) / 6f);
        if (n <= 0) return;
        float bas = Sans(0.5f) ? a0 : a1 - n * 6;
        for (int i = 0; i < n; i++)
        {
            float m = bas + 3f + i * 6;
            string s = Sans(0.2f) ? "sduvar_k" : "sduvar";
            if (xBoyunca) Esya(s, m, sabit, 0f, 3.05f, 0.22f, 2.3f, KALDIRIM);
            else Esya(s, sabit, m, 90f, 3.05f, 0.22f, 2.3f, KALDIRIM);
        }
    }

    // Küçük eşya: sandık, varil, koli vb. İlk beşi çarpma kutusu alır, sandıklar bazen üst üste konur.
    static readonly string[] KUCUK = { "ph_askersandik", "ph_sandik1", "ph_sandik2", "ph_varil1", "ph_varil2", "ph_copkutu", "ph_koli", "ph_lastik", "ph_bidon", "ph_cimento", "ph_tup", "ph_fici" };
    static void Kucuk(float x, float z, float y)
    {
        // Indices 0–2 use half size 0.55 and height 0.75, indices 3–4 use 0.32 and 0.95, and the
        // rest use 0.30 with height 0, so Esya gives them no box. The spot is skipped when Dolu
        // finds anything within h + 0.30.
        int tur = rn.Next(KUCUK.Length);
        float h = tur < 3 ? 0.55f : tur < 5 ? 0.32f : 0.30f, yK = tur < 3 ? 0.75f : tur < 5 ? 0.95f : 0.50f;
        if (Dolu(x, z, h + 0.30f)) return;
        Esya(KUCUK[tur], x, z, R(0, 360), h, h, tur < 5 ? yK : 0f, y);
        // Half of the first three kinds get a second copy stacked on top, jittered by up to 0.1 m,
        // with no extra box.
        if (tur < 3 && Sans(0.5f)) D.KoyDis(KUCUK[tur], new Vector3(x + R(-.1f, .1f), y + (tur == 0 ? 0.46f : 0.5f), z + R(-.1f, .1f)), R(0, 360), 1);
    }

    // Geçilebilir siper varyosu (yollarda/avluda)
    static void SiperEsya(float x, float z, float aci, float y, int tur = -1)
    {
        // Every kind first checks its own clearance with Dolu and is silently skipped when
        // blocked. Box heights of 0.9–1.3 fall in SiperKur's low-cover range, while the car (1.4)
        // is too high for it and too low for corner cover, so it yields no cover points.
        if (tur < 0) tur = rn.Next(7);
        float r = aci * Mathf.Deg2Rad;
        switch (tur)
        {
            case 0:                                                         // 2 bariyer, aralarından geçilir
                if (Dolu(x, z, 2.2f)) break;
                for (int j = 0; j < 2; j++)
                {
                    float of = (j - 0.5f) * 1.72f;
                    // The offset (cos r, -sin r) matches KutuEkle's facing vector, so the two
                    // barriers sit 1.72 m apart along the box's long side, which covers both.
                    D.KoyDis("ph_bariyer", new Vector3(x + Mathf.Cos(r) * of, y - .02f, z - Mathf.Sin(r) * of), aci + R(-5, 5), 1.12f);
                }
                KutuEkle(x, z, aci, 1.75f, 0.34f, 0.95f, y); break;
            case 1: if (Dolu(x, z, 2.6f)) break; Esya("ph_arabaortu", x, z, aci + 90, 1f, 2.25f, 1.4f, y, 1f, 0.02f); break;
            case 2: if (Dolu(x, z, 2f)) break; Esya("kumtorbasi", x, z, aci, 1.65f, 0.34f, 0.9f, y, 1f, 0.05f); break;
            case 3: if (Dolu(x, z, 2.2f)) break; Esya("kumtorbasi_b", x, z, aci, 1.9f, 0.34f, 0.9f, y, 1f, 0.05f); break;
            case 4: if (Dolu(x, z, 1.6f)) break; Esya("kumtorbasi_c", x, z, aci, 1.15f, 0.34f, 0.9f, y, 1f, 0.05f); break;
            case 5: if (Dolu(x, z, 2f)) break; Esya("hesco", x, z, aci, 1.7f, 0.6f, 1.3f, y, 1f, 0.05f); break;
            default: if (Dolu(x, z, 2.2f)) break; Esya("tasduvar_b", x, z, aci, 1.75f, 0.36f, 1.2f, y, 1f, 0.1f); break;
        }
    }

    // Blok: kaldırımlı ada. tur: 0 sıra, 1 meydan, 2 avlu, 3 yarı yıkık, 4 depo
    static void Blok(float x0, float x1, float z0, float z1, int tur,
                     float iB = 2.2f, float iD = 2.2f, float iG = 2.2f, float iK = 2.2f)
    {
        // Raises the block as a curb slab from -0.30 to KALDIRIM. A walkable 1 m thick collider
        // and navmesh box is centred 0.5 m lower, so its top meets the slab top. The inset iB, iD,
        // iG and iK are sidewalk widths on the x0, x1, z0 and z1 sides, and split blocks pass 0.5
        // on the side facing the new lane.
        float y = KALDIRIM;
        yKald.Kutu(x0, x1, z0, z1, -0.30f, KALDIRIM, R(0.93f, 1.04f));
        var tikKutu = new GameObject("blok"); tikKutu.transform.SetParent(kok);
        tikKutu.transform.position = new Vector3((x0 + x1) / 2f, y - 0.5f, (z0 + z1) / 2f);
        tikKutu.AddComponent<BoxCollider>().size = new Vector3(x1 - x0, 1f, z1 - z0);
        kaynak.Add(new NavMeshBuildSource { shape = NavMeshBuildSourceShape.Box, size = new Vector3(x1 - x0, 1, z1 - z0), transform = Matrix4x4.TRS(tikKutu.transform.position, Quaternion.identity, Vector3.one), area = 0 });

        float ic0 = x0 + iB, ic1 = x1 - iD, iz0 = z0 + iG, iz1 = z1 - iK;
        float mx = (x0 + x1) / 2f, mz = (z0 + z1) / 2f;
        // The square has a tower at the centre and four trees on the ±10.5 m diagonals, each
        // flanked by two wall pieces and a bench. Fixed cover pieces ring the tower, props are
        // scattered, and one courtyard marker is added.
        if (tur == 1)                                               // kuleli meydan
        {
            yMeydan.Ust(x0 + 1.2f, x1 - 1.2f, z0 + 1.2f, z1 - 1.2f, KALDIRIM + 0.012f, 1);
            Esya("kule", mx, mz, 0, 3.2f, 3.2f, 12f, KALDIRIM, 1f, 0.4f);
            foreach (var o in new Vector2[] { new Vector2(-1f, -1f), new Vector2(1f, -1f), new Vector2(-1f, 1f), new Vector2(1f, 1f) })
            {
                float px = mx + o.x * 10.5f, pz = mz + o.y * 10.5f;
                Esya("cinar", px, pz, R(0, 360), 0.45f, 0.45f, 3f, KALDIRIM, R(0.72f, 0.85f), .15f);
                Esya("tasduvar_b", px, pz - o.y * 2.6f, 0, 1.75f, 0.36f, 1.2f, KALDIRIM, 1f, .1f);
                Esya("tasduvar_b", px - o.x * 2.6f, pz, 90, 1.75f, 0.36f, 1.2f, KALDIRIM, 1f, .1f);
                D.KoyDis("ph_bank", new Vector3(px + o.x * 1.5f, KALDIRIM, pz + o.y * 2.2f), o.x > 0 ? 90 : -90, 1f);
            }
            SiperEsya(mx - 6f, mz, 90, KALDIRIM, 2); SiperEsya(mx + 6f, mz, 90, KALDIRIM, 3);
            SiperEsya(mx, mz - 7f, 0, KALDIRIM, 0); SiperEsya(mx, mz + 7f, 0, KALDIRIM, 0);
            SiperEsya(x0 + 5f, z0 + 5f, 45, KALDIRIM, 5); SiperEsya(x1 - 5f, z1 - 5f, 45, KALDIRIM, 5);
            for (int i = 0; i < 10; i++) Kucuk(R(x0 + 3, x1 - 3), R(z0 + 3, z1 - 3), KALDIRIM);
            avlular.Add(new Vector3(mx - 9f, KALDIRIM, mz + 4));
        }
        else if (tur == 2)                                           // arkada sıra, önde araçlı avlu
        {
            // Builds an apartment row along the back edge, then two lines of cars 9.5 m apart and
            // 4.2 m apart along the line, each kept with 58% chance. For the cell it serves (x
            // -57.5 to -7), say = floor(42.5 / 4.2) = 10. Props stay in front of the row's depth.
            float ic = Sira(ic0, ic1, iz1, 1, true, KALDIRIM); int say = Mathf.FloorToInt((x1 - x0 - 8f) / 4.2f);
            for (int cift = 0; cift < 2; cift++) for (int sira = 0; sira < say; sira++) if (!Sans(0.42f)) SiperEsya(x0 + 5f + sira * 4.2f, z0 + 6f + cift * 9.5f, 90f + R(-4, 4), KALDIRIM, 1);
            SiperEsya(mx, z0 + 10.8f, 0, KALDIRIM, 0); SiperEsya(x0 + 4f, z0 + 10.8f, 90, KALDIRIM, 0); SiperEsya(x1 - 4f, z0 + 10.8f, 90, KALDIRIM, 0);
            for (int i = 0; i < 8; i++) Kucuk(R(x0 + 2f, x1 - 2f), R(z0 + 2f, iz1 - ic - 2f), KALDIRIM);
            avlular.Add(new Vector3(mx, KALDIRIM, z0 + 10.8f));
        }
        else if (tur == 3)                                           // yarı yıkık evler
        {
            // A dirt surface with three bare house shells, one small house, rubble, stone-wall
            // cover and props.
            yToprak.Ust(x0 + 1f, x1 - 1f, z0 + 1f, z1 - 1f, KALDIRIM + 0.012f, 1);
            var iskelet = new Tip { ad = "ev_d", W = 8f, D = 6.5f, h = 3.5f, batik = 0.3f };
            Bina(iskelet, ic0 + 6f, iz0 + 5f, 180f, KALDIRIM); Bina(iskelet, ic1 - 6f, iz1 - 5f, 0f, KALDIRIM);
            Bina(iskelet, ic0 + 6f, iz1 - 6f, -90f, KALDIRIM);
            Bina(EV[4], ic1 - 5f, iz0 + 4.5f, 180f, KALDIRIM);
            for (int i = 0; i < 9; i++) { float a = R(x0 + 4, x1 - 4), b = R(z0 + 4, z1 - 4); if (Dolu(a, b, 2)) continue; if (i % 2 == 0) Esya("moloz_a", a, b, R(0, 360), 1.5f, 1.5f, 0.9f, KALDIRIM, 1, .05f); else Esya("moloz_b", a, b, R(0, 360), 1, 1, 0.7f, KALDIRIM, 1, .06f); }
            for (int i = 0; i < 4; i++) SiperEsya(R(x0 + 5, x1 - 5), R(z0 + 5, z1 - 5), R(0, 180), KALDIRIM, 6);
            for (int i = 0; i < 6; i++) Kucuk(R(x0 + 3, x1 - 3), R(z0 + 3, z1 - 3), KALDIRIM);
            avlular.Add(new Vector3(mx, KALDIRIM, mz));
        }
        else if (tur == 4)                                           // depo: duvarla çevrili
        {
            // Two depots at opposite corners. The z-facing walls leave a 19.4 m opening and the
            // x-facing walls a 4 m one.
            Bina(DEPO, ic0 + 9f, iz1 - 6.5f, 180f, KALDIRIM); Bina(DEPO, ic1 - 9f, iz0 + 6.5f, 0f, KALDIRIM);
            DuvarSira(ic0, ic1, iz0 + 0.3f, true, 19.4f); DuvarSira(ic0, ic1, iz1 - 0.3f, true, 19.4f);
            DuvarSira(iz0, iz1, ic0 + 0.3f, false, 4f); DuvarSira(iz0, iz1, ic1 - 0.3f, false, 4f);
            for (int i = 0; i < 26; i++) Kucuk(R(ic0 + 2f, ic1 - 2f), R(iz0 + 2f, iz1 - 2f), KALDIRIM);
            for (int i = 0; i < 5; i++) SiperEsya(R(ic0 + 4, ic1 - 4), R(iz0 + 4, iz1 - 4), (i % 2) * 90, KALDIRIM, i % 2 == 0 ? 5 : 2);
            avlular.Add(new Vector3(mx, KALDIRIM, mz));
        }
        else                                                         // çift sıra dış + ortada avlu
        {
            // Front and back rows face outward, and the strip between them, minus 1.4 m margins,
            // is the inner yard. Side rows are added only when that strip is at least 9 m deep and
            // the inner width exceeds 26 m, and a side with no row gets a wall with a 3.2 m gap.
            float ic = Sira(ic0, ic1, iz0, 0, true, KALDIRIM), ig = Sira(ic0, ic1, iz1, 1, true, KALDIRIM);
            float ai0 = iz0 + ic + 1.4f, ai1 = iz1 - ig - 1.4f;
            float bi = 0f, bo = 0f;
            if (ai1 - ai0 >= 9f && ic1 - ic0 > 26f)
            {
                bi = Sira(ai0, ai1, ic0, 2, false, KALDIRIM); bo = Sira(ai0, ai1, ic1, 3, false, KALDIRIM);
            }
            if (bi == 0f && ai1 - ai0 > 6.5f) DuvarSira(ai0, ai1, ic0 + 0.3f, false, 3.2f);
            if (bo == 0f && ai1 - ai0 > 6.5f) DuvarSira(ai0, ai1, ic1 - 0.3f, false, 3.2f);
            // The courtyard is the inner area left after subtracting row depths, with 1.2 m
            // margins in x and 1 m in z.
            float ar0 = ic0 + bi + 1.2f, ar1 = ic1 - bo - 1.2f, az0 = iz0 + ic + 1f, az1 = iz1 - ig - 1f;
            if (ar1 - ar0 > 5 && az1 - az0 > 4)
            {
                yAvlu.Ust(ar0, ar1, az0, az1, KALDIRIM + 0.012f, R(0.92f, 1.05f));
                avlular.Add(new Vector3((ar0 + ar1) / 2, KALDIRIM, (az0 + az1) / 2));
                if (ar1 - ar0 > 9 && Sans(0.7f))
                {
                    float zx = R(ar0 + 2.5f, ar1 - 2.5f), zz = R(az0 + 1.5f, az1 - 1.5f);
                    if (!Dolu(zx, zz, 1.5f)) Esya("zeytin", zx, zz, R(0, 360), 0.4f, 0.4f, 3, KALDIRIM, R(0.9f, 1.3f), .12f);
                }
                // Cover count grows with courtyard area: 20 × 12 = 240 m² gives 240 / 60 = 4,
                // clamped to 1–5.
                int kum = Mathf.Clamp((int)((ar1 - ar0) * (az1 - az0) / 60f), 1, 5);
                // The kind list holds 6 twice, so stone walls come up twice as often as the other
                // kinds.
                for (int i = 0; i < kum; i++) SiperEsya(R(ar0 + 2f, ar1 - 2f), R(az0 + 1.5f, az1 - 1.5f), Sans(0.5f) ? 0 : 90, KALDIRIM, new int[] { 1, 6, 4, 2, 6 }[rn.Next(5)]);
                for (int i = 0; i < kum + 2; i++) Kucuk(R(ar0 + 1f, ar1 - 1f), R(az0 + 1f, az1 - 1f), KALDIRIM);
                if (ar1 - ar0 > 8f && Sans(0.5f))
                {
                    var cm = D.KoyDis("camasir", new Vector3(R(ar0 + 4f, ar1 - 4f), KALDIRIM + 0.5f, R(az0 + 1f, az1 - 1f)), 90f + R(-12f, 12f), 1f);
                    if (cm) cm.transform.localScale = new Vector3(0.62f, 1f, 1f);
                }
            }
        }
    }

    // ============================== Dış ==============================
    public static void Kur(Dunya d)
    {
        // The fixed seed makes the layout repeatable. All static lists, the cover grid and sonTip
        // are cleared so a repeated call starts clean, and D and kok must be set before any
        // surface is baked or model placed.
        D = d; kok = d.transform; rn = new System.Random(2026);
        kutular.Clear(); siperler.Clear(); kavsaklar.Clear(); avlular.Clear(); kaynak.Clear(); siperIzgara.Clear(); sonTip = "";
        yKald = new Yuzey(); yAvlu = new Yuzey(); yMeydan = new Yuzey(); yToprak = new Yuzey();
        // With the tables above this gives x -110 to 104 and z -136 to 142, so alan is centred at
        // (-3, 5, 3) with size (219, 30, 283).
        float minX = SX[0] - SXG[0], maxX = SX[SX.Length - 1] + SXG[SX.Length - 1];
        float minZ = SZ[0] - SZG[0], maxZ = SZ[SZ.Length - 1] + SZG[SZ.Length - 1];
        alan = new Bounds(new Vector3((minX + maxX) / 2, 5f, (minZ + maxZ) / 2), new Vector3(maxX - minX + 5f, 30f, maxZ - minZ + 5f));

        // Zemin
        var az = new Yuzey(); az.Ust(-420, 420, -440, 440, 0.0f, 1f);
        // The asphalt quad spans 840 × 880 m and casts no shadows. The 900 m collider's top is at
        // y 0, but the walkable navmesh box covers only the street grid plus 2.2 m per side.
        az.Yap("asfalt", d.MalzAl("asfalt"), false);
        var zemin = new GameObject("zemin"); zemin.transform.SetParent(kok); zemin.transform.position = new Vector3(0, -1f, 0);
        zemin.AddComponent<BoxCollider>().size = new Vector3(900, 2, 900);
        kaynak.Add(new NavMeshBuildSource { shape = NavMeshBuildSourceShape.Box, size = new Vector3(maxX - minX + 4.4f, 1, maxZ - minZ + 4.4f), transform = Matrix4x4.TRS(new Vector3((minX + maxX) / 2, -.5f, (minZ + maxZ) / 2), Quaternion.identity, Vector3.one), area = 0 });

        // The 5 × 7 street crossings give 35 intersections, and each split block adds one more
        // below.
        for (int x2 = 0; x2 < SX.Length; x2++) for (int z2 = 0; z2 < SZ.Length; z2++) kavsaklar.Add(new Vector3(SX[x2], 0, SZ[z2]));

        // Bloklar: sokaklar arasındaki her hücre; büyük hücreler bazen ara sokakla ikiye bölünür
        for (int ix = 0; ix < SX.Length - 1; ix++) for (int iz = 0; iz < SZ.Length - 1; iz++)
        {
            // Cell edges are the street edges. Example ix = 0: -106 + 4 = -102 to -62 - 4.5 =
            // -66.5, which is 35.5 m wide.
            float gx0 = SX[ix] + SXG[ix], gx1 = SX[ix + 1] - SXG[ix + 1];
            float gz0 = SZ[iz] + SZG[iz], gz1 = SZ[iz + 1] - SZG[iz + 1];
            // Four fixed cells get the square, car yard, ruins and depot. Every other cell gets
            // the row-and-courtyard layout.
            int tur = (ix == 2 && iz == 3) ? 1 : (ix == 1 && iz == 2) ? 2 : (ix == 0 && iz == 4) ? 3 : (ix == 3 && iz == 1) ? 4 : 0;
            // Cells wider than 40 m split 45% of the time with a 4 m lane near the middle. Those
            // narrower but deeper than 37 m split across z 35% of the time.
            if (tur == 0 && gx1 - gx0 > 40f && Sans(0.45f))
            {
                float mx = (gx0 + gx1) / 2 + R(-3f, 3f);
                Blok(gx0, mx - 2, gz0, gz1, 0, 2.2f, 0.5f, 2.2f, 2.2f);
                Blok(mx + 2, gx1, gz0, gz1, 0, 0.5f, 2.2f, 2.2f, 2.2f);
                kavsaklar.Add(new Vector3(mx, 0, (gz0 + gz1) / 2));
            }
            else if (tur == 0 && gz1 - gz0 > 37f && Sans(0.35f))
            {
                float mz = (gz0 + gz1) / 2 + R(-2f, 2f);
                Blok(gx0, gx1, gz0, mz - 2, 0, 2.2f, 2.2f, 2.2f, 0.5f);
                Blok(gx0, gx1, mz + 2, gz1, 0, 2.2f, 2.2f, 0.5f, 2.2f);
                kavsaklar.Add(new Vector3((gx0 + gx1) / 2, 0, mz));
            }
            else Blok(gx0, gx1, gz0, gz1, tur);
        }

        // Dış çevre: kaldırım, dış apartman sıraları, sınır duvarları; ardından sokak siperleri
        {
            // The value b is how far beyond the grid edge the outer rows start.
            float b = 2.2f;
            {
                // Four 16 m curb slabs frame the grid, overlapping at the corners.
                yKald.Kutu(minX - 16, minX, minZ - 16, maxZ + 16, -0.30f, KALDIRIM, 1f);
                yKald.Kutu(maxX, maxX + 16, minZ - 16, maxZ + 16, -0.30f, KALDIRIM, 1f);
                yKald.Kutu(minX, maxX, minZ - 16, minZ, -0.30f, KALDIRIM, 1f);
                yKald.Kutu(minX, maxX, maxZ, maxZ + 16, -0.30f, KALDIRIM, 1f);
                // Each Vector4 is (x, z, size x, size z), where an x or z of 0 means centred on
                // the grid. Each box is centred at -0.36 and 1 m thick, so its top is at 0.14,
                // level with KALDIRIM.
                foreach (var lv in new Vector4[] { new Vector4(minX - 8, 0, 16, maxZ - minZ + 32), new Vector4(maxX + 8, 0, 16, maxZ - minZ + 32),
                         new Vector4(0, minZ - 8, maxX - minX, 16), new Vector4(0, maxZ + 8, maxX - minX, 16) })
                {
                    var k = new GameObject("dis"); k.transform.SetParent(kok);
                    k.transform.position = new Vector3(lv.x == 0 ? (minX + maxX) / 2 : lv.x, -.36f, lv.y == 0 ? (minZ + maxZ) / 2 : lv.y);
                    k.AddComponent<BoxCollider>().size = new Vector3(lv.z, 1, lv.w);
                    kaynak.Add(new NavMeshBuildSource { shape = NavMeshBuildSourceShape.Box, size = new Vector3(lv.z, 1, lv.w), transform = Matrix4x4.TRS(k.transform.position, Quaternion.identity, Vector3.one), area = 0 });
                }
                // Outer rows use apartments only, and their yon values extend away from the grid.
                Sira(minX - 13, maxX + 13, minZ - b, 1, false, KALDIRIM, true);
                Sira(minX - 13, maxX + 13, maxZ + b, 0, false, KALDIRIM, true);
                Sira(minZ - 1, maxZ + 1, minX - b, 3, false, KALDIRIM, true);
                Sira(minZ - 1, maxZ + 1, maxX + b, 2, false, KALDIRIM, true);
                // The boundary colliders sit 4.5 m outside the grid and are 40 m tall. Their
                // modifier boxes are 14 m wider and shifted 7 m outward so nothing past them is
                // walkable. Layer 2 is the built-in Ignore Raycast layer, and the queries here use
                // mask 1, so these walls never block them.
                foreach (var lv in new Vector4[] { new Vector4(minX - 4.5f, 0, 1, 400), new Vector4(maxX + 4.5f, 0, 1, 400),
                         new Vector4(0, minZ - 4.5f, 400, 1), new Vector4(0, maxZ + 4.5f, 400, 1) })
                {
                    var sn = new GameObject("sinir"); sn.transform.SetParent(kok);
                    sn.transform.position = new Vector3(lv.x, 10f, lv.y);
                    sn.AddComponent<BoxCollider>().size = new Vector3(lv.z, 40, lv.w);
                    kaynak.Add(new NavMeshBuildSource { shape = NavMeshBuildSourceShape.ModifierBox, size = new Vector3(lv.z + 14, 60, lv.w + 14), transform = Matrix4x4.TRS(sn.transform.position + new Vector3(lv.x < 0 ? -7 : lv.x > 0 ? 7 : 0, 0, lv.y < 0 ? -7 : lv.y > 0 ? 7 : 0), Quaternion.identity, Vector3.one), area = 1 });
                    sn.layer = 2;
                }
                // Cover is placed along north–south streets, with each segment between crossings
                // trimmed 3 m at both ends. Streets with half width over 5 m get 4 pieces and the
                // rest 2. The side alternates by index parity, cars hug the curb at gen - 1.25,
                // and other kinds sit 0.9 to gen - 2.1 from the centre line.
                for (int i = 0; i < SX.Length; i++) for (int z3 = 0; z3 < SZ.Length - 1; z3++)
                {
                    float gz0 = SZ[z3] + SZG[z3] + 3f, gz1 = SZ[z3 + 1] - SZG[z3 + 1] - 3f;
                    float gen = SXG[i];
                    int say = gen > 5f ? 4 : 2;
                    for (int j = 0; j < say; j++)
                    {
                        float z4 = Mathf.Lerp(gz0, gz1, (j + R(0.2f, 0.8f)) / say);
                        int yan = (j + i + z3) % 2 == 0 ? 1 : -1;
                        int tur2 = rn.Next(7);
                        if (tur2 == 1) SiperEsya(SX[i] + yan * (gen - 1.25f), z4, 90, 0f, 1);
                        else SiperEsya(SX[i] + yan * R(0.9f, gen - 2.1f), z4, R(-6f, 6f), 0f, tur2);
                    }
                    if (Sans(.5f)) Kucuk(SX[i] + (Sans(.5f) ? 1 : -1) * (gen - 0.7f), R(gz0, gz1), 0f);
                }
                // East–west streets work the same way but get 3 pieces on the wide street.
                for (int z5 = 0; z5 < SZ.Length; z5++) for (int i = 0; i < SX.Length - 1; i++)
                {
                    float gx0 = SX[i] + SXG[i] + 3f, gx1 = SX[i + 1] - SXG[i + 1] - 3f;
                    float gen = SZG[z5];
                    int say = gen > 5f ? 3 : 2;
                    for (int j = 0; j < say; j++)
                    {
                        float x5 = Mathf.Lerp(gx0, gx1, (j + R(0.2f, 0.8f)) / say);
                        int yan = (j + i + z5) % 2 == 0 ? 1 : -1;
                        int tur2 = rn.Next(7);
                        if (tur2 == 1) SiperEsya(x5, SZ[z5] + yan * (gen - 1.25f), 0, 0f, 1);
                        else SiperEsya(x5, SZ[z5] + yan * R(0.9f, gen - 2.1f), 90 + R(-6, 6), 0f, tur2);
                    }
                    if (Sans(.5f)) Kucuk(R(gx0, gx1), SZ[z5] + (Sans(.5f) ? 1 : -1) * (gen - 0.7f), 0f);
                }

                // Üslerin önünde hesco hattı ve dağınık eşya
                for (int ui = 0; ui < 2; ui++)
                {
                    float uz = us[ui].z, taraf = ui == 0 ? 1 : -1;
                    for (int k2 = -2; k2 <= 2; k2++) if (k2 != 0) SiperEsya(k2 * 4.6f, uz + taraf * 9f, 0, 0f, 5);
                    for (int k2 = 0; k2 < 14; k2++) Kucuk(R(-30f, 30f), uz + R(-2.5f, 2.5f), 0f);
                }

                // Sokak direkleri
                for (int i = 0; i < SX.Length; i++) for (float dz = minZ + 14; dz < maxZ - 8; dz += 31f)
                {
                    float dx = SX[i] - SXG[i] + 0.5f;
                    if (!Dolu(dx, dz, 1f)) Esya("direk", dx, dz, 90, 0.2f, 0.2f, 6f, 0f, 1f, 0.1f);
                }
            }
        }

        // Yol ayrıntısı: şerit çizgileri, bordür, yamalar, rögarlar, yaya geçitleri; sonra yol kenarı eşyası
        {
            // Road detail uses its own seed, so the number of detail draws does not shift the main
            // layout. The helper ica draws a range from that stream. The helpers dzd and dxd are
            // true when a coordinate lies within an east–west or north–south street's half width
            // plus pay, which marks crossing bands.
            var czY = new Yuzey(); var r2 = new System.Random(77);
            System.Func<float, float, float> ica = (p, q) => p + (float)r2.NextDouble() * (q - p);
            System.Func<float, float, bool> dzd = (z, pay) => { for (int jj = 0; jj < SZ.Length; jj++) if (Mathf.Abs(z - SZ[jj]) < SZG[jj] + pay) return true; return false; };
            System.Func<float, float, bool> dxd = (x, pay) => { for (int jj = 0; jj < SX.Length; jj++) if (Mathf.Abs(x - SX[jj]) < SXG[jj] + pay) return true; return false; };
            for (int i = 0; i < SX.Length; i++)
            {
                float x = SX[i], gen = SXG[i];
                for (float z6 = minZ + 1; z6 < maxZ - 3; z6 += 5.5f)
                {
                    // Centre dashes 2.6 m long every 5.5 m appear only on streets with half width
                    // over 4.2. They stay 3.4 m clear of crossings and each is kept 80% of the
                    // time.
                    if (gen > 4.2f && !dzd(z6, 3.4f) && !dzd(z6 + 2.6f, 3.4f) && r2.NextDouble() < .8) czY.Ust(x - 0.07f, x + 0.07f, z6, z6 + 2.6f, 0.012f, ica(1.13f, 1.27f));
                }
                for (float z6 = minZ; z6 < maxZ; z6 += 4f)
                {
                    // Darker edge strips 0.35–0.65 m wide run along both curbs in 4 m pieces,
                    // skipped across crossings.
                    if (!dzd(z6 + 2f, 0)) { czY.Ust(x - gen, x - gen + ica(.35f, .65f), z6, z6 + 4, 0.010f, ica(.5f, .66f)); czY.Ust(x + gen - ica(.35f, .65f), x + gen, z6, z6 + 4, 0.010f, ica(.5f, .66f)); }
                }
                for (float z6 = minZ + 6; z6 < maxZ - 8; z6 += ica(9f, 20f))
                {
                    if (!dzd(z6, 1f)) { float gl = ica(1.2f, 3.2f), ga = ica(1.5f, 5f); float gx = x + ica(-gen + 0.8f, gen - 0.8f - gl); czY.Ust(gx, gx + gl, z6, z6 + ga, 0.008f, ica(0.74f, .88f)); }
                }
                // Manhole covers are 0.44 × 0.78 m and switch side with the parity of int(z6 /
                // 26).
                for (float z6 = minZ + 11; z6 < maxZ - 6; z6 += 26f)
                { if (!dzd(z6, .5f)) { float kap = (int)(z6 / 26f) % 2 == 0 ? x - gen + 0.08f : x + gen - 0.52f; czY.Ust(kap, kap + 0.44f, z6, z6 + 0.78f, 0.014f, 0.3f); } }
                // Crosswalk stripes are 0.5 m wide, one per metre across the street, covering 0.9
                // to 3.1 m past each crossing edge. Each is kept 70% of the time, and those that
                // would leave the grid are dropped.
                for (int z7 = 0; z7 < SZ.Length; z7++) for (int yan = -1; yan <= 1; yan += 2)
                    { float cz = SZ[z7] + yan * (SZG[z7] + 0.9f), giris = cz + yan * 2.2f; if (giris < minZ || giris > maxZ) continue; for (float x6 = x - gen + 0.55f; x6 < x + gen - 1; x6++) if (r2.NextDouble() > .3) czY.Ust(x6, x6 + .5f, Mathf.Min(cz, giris), Mathf.Max(cz, giris), 0.012f, ica(1.12f, 1.26f)); }
            }
            for (int z8 = 0; z8 < SZ.Length; z8++)
            {
                float z = SZ[z8], gen = SZG[z8];
                for (float x6 = minX + 1; x6 < maxX - 3; x6 += 5.5f) if (gen > 4.2f && !dxd(x6, 3.4f) && !dxd(x6 + 2.6f, 3.4f) && r2.NextDouble() < .8) czY.Ust(x6, x6 + 2.6f, z - 0.07f, z + 0.07f, 0.012f, ica(1.13f, 1.27f));
                for (float x6 = minX; x6 < maxX; x6 += 4f) if (!dxd(x6 + 2f, 0)) { czY.Ust(x6, x6 + 4, z - gen, z - gen + ica(.35f, .65f), 0.010f, ica(.5f, .66f)); czY.Ust(x6, x6 + 4, z + gen - ica(.35f, .65f), z + gen, 0.010f, ica(.5f, .66f)); }
                for (float x6 = minX + 6; x6 < maxX - 8; x6 += ica(9f, 20f)) if (!dxd(x6, 1f)) { float gl = ica(1.5f, 5f), ga = ica(1.2f, 3.2f); float gz = z + ica(-gen + 0.8f, gen - 0.8f - ga); czY.Ust(x6, x6 + gl, gz, gz + ga, 0.008f, ica(0.74f, .88f)); }
                for (int x7 = 0; x7 < SX.Length; x7++) for (int yan = -1; yan <= 1; yan += 2)
                    { float cx = SX[x7] + yan * (SXG[x7] + 0.9f), giris = cx + yan * 2.2f; if (giris < minX || giris > maxX) continue; for (float z6 = z - gen + 0.55f; z6 < z + gen - 1; z6++) if (r2.NextDouble() > .3) czY.Ust(Mathf.Min(cx, giris), Mathf.Max(cx, giris), z6, z6 + .5f, 0.012f, ica(1.12f, 1.26f)); }
            }
            // All detail shares one asphalt mesh, drawn 0.008–0.014 m above the ground so it shows
            // on top.
            czY.Yap("yolAyrinti", d.MalzAl("asfalt"), false);
            // Swaps rn so that Kucuk, R and Sans draw from the detail stream, then restores it.
            var onceki = rn; rn = r2;
            for (int i = 0; i < SX.Length; i++) { float z6 = minZ + 5; while (z6 < maxZ - 5) { if (!dzd(z6, 2.5f)) Kucuk(SX[i] + (r2.NextDouble() < .5 ? 1 : -1) * (SXG[i] - ica(.6f, 1f)), z6, 0f); z6 += ica(7f, 15f); } }
            for (int z7 = 0; z7 < SZ.Length; z7++) { float x6 = minX + 5; while (x6 < maxX - 5) { if (!dxd(x6, 2.5f)) Kucuk(x6, SZ[z7] + (r2.NextDouble() < .5 ? 1 : -1) * (SZG[z7] - ica(.6f, 1f)), 0f); x6 += ica(7f, 15f); } }
            rn = onceki;
        }
        // Surfaces are baked only after every block has added to them, and only the curbs cast
        // shadows.
        yKald.Yap("kaldirim", d.MalzAl("kaldirim"), true);
        yAvlu.Yap("avlu", d.MalzAl("avlu"), false);
        yMeydan.Yap("meydan", d.MalzAl("kaldirim2"), false);
        yToprak.Yap("toprak", d.MalzAl("toprak"), false);

        // Pushes the newly placed collider transforms into physics so SiperKur's CheckSphere and
        // Linecast calls see them. NavKur must run before SiperKur because SiperEkle snaps points
        // onto the navmesh.
        Physics.SyncTransforms();
        NavKur();
        SiperKur();
        Debug.Log("SEHIR kutu " + kutular.Count + " siper " + siperler.Count + " kavsak " + kavsaklar.Count + " avlu " + avlular.Count);
    }

    /// <summary>
    /// Handle of the added navmesh data. It is removed before the new data is added so a rebuild
    /// replaces the old one.
    /// </summary>
    static NavMeshDataInstance navOrnek;
    static void NavKur()
    {
        float t0 = Time.realtimeSinceStartup;
        // Starts from agent type 0 and overrides its agent size, step and slope, uses a 0.15 m
        // voxel, and drops regions under 8 m². The build is synchronous inside alan grown by 8 ×
        // 20 × 8.
        var ayar = NavMesh.GetSettingsByID(0);
        ayar.agentRadius = 0.45f; ayar.agentHeight = 1.9f; ayar.agentClimb = 0.35f; ayar.agentSlope = 30f;
        ayar.overrideVoxelSize = true; ayar.voxelSize = .15f; ayar.minRegionArea = 8f;
        var veri = NavMeshBuilder.BuildNavMeshData(ayar, kaynak, new Bounds(alan.center, alan.size + new Vector3(8, 20, 8)), Vector3.zero, Quaternion.identity);
        NavMesh.RemoveNavMeshData(navOrnek);
        navOrnek = NavMesh.AddNavMeshData(veri);
        Debug.Log("NAVMESH " + (Time.realtimeSinceStartup - t0).ToString("0.0") + " sn kaynak " + kaynak.Count);
    }

    // ============================== Uzamsal ızgara ==============================
    public static bool Ferah(Vector3 p, float r) { return !Physics.CheckSphere(p + Vector3.up * (r + 0.5f), r, 1); }
    /// <summary>
    /// Snaps p to the nearest navmesh point within r. On failure y is p unchanged.
    /// </summary>
    public static bool Yer(Vector3 p, out Vector3 y, float r = 3f)
    {
        if (NavMesh.SamplePosition(p, out NavMeshHit h, r, NavMesh.AllAreas)) { y = h.position; return true; }
        y = p; return false;
    }
    /// <summary>
    /// Uses 10 m cells with key cellX * 7919 + cellZ. Flooring sends negatives down: (-3, 25) gives
    /// -1 * 7919 + 2 = -7917.
    /// </summary>
    static int Hucre(float x, float z) { return Mathf.FloorToInt(x / 10f) * 7919 + Mathf.FloorToInt(z / 10f); }
    /// <summary>
    /// A candidate is kept only if it lies inside alan, both points snap within 0.45 m, a 0.3 m
    /// sphere at 1.1 m is clear at each, and the 1 m high line between them is unblocked. Points
    /// within 0.8 m of an existing point in the same cell are dropped as duplicates.
    /// </summary>
    static void SiperEkle(Vector3 p, Vector3 g, float h)
    {
        if (!alan.Contains(new Vector3(p.x, 5f, p.z))) return;
        if (!Yer(p, out Vector3 a, .45f) || !Yer(g, out Vector3 b, .45f)) return;
        if (Physics.CheckSphere(a + Vector3.up * 1.1f, .3f, 1)
            || Physics.CheckSphere(b + Vector3.up * 1.1f, .3f, 1)) return;
        if ((a - b).sqrMagnitude > 0.01f &&
            Physics.Linecast(a + Vector3.up, b + Vector3.up, 1)) return;
        int c = Hucre(a.x, a.z);
        if (!siperIzgara.TryGetValue(c, out var liste)) siperIzgara[c] = liste = new List<int>();
        foreach (int si in liste) if ((siperler[si].p - a).sqrMagnitude < 0.64f) return;
        liste.Add(siperler.Count); siperler.Add(new Siper { p = a, g = b, h = h });
    }

    /// <summary>
    /// Low boxes (0.7–1.32 m) get points 0.55 m beyond each long face, spread between the ends
    /// inset 0.45. Example hesco with a 1.7 and b 0.6: say = round(3.4 / 1.3) = 3, at -1.25, 0 and
    /// 1.25, giving 6 candidates with hide equal to peek.
    /// </summary>
    static void SiperKur()
    {
        foreach (var k in kutular)
        {
            var mer = new Vector3(k.m.x, 0f, k.m.y);
            var ileri = new Vector3(k.u.x, 0f, k.u.y);
            var yan = new Vector3(-k.u.y, 0f, k.u.x);

            // Alçak engel (bariyer / kum torbası / taş duvar): iki uzun yanı boyunca siper noktaları
            if (k.h >= 0.7f && k.h <= 1.32f && Mathf.Max(k.a, k.b) >= 0.5f)
            {
                bool yatay = k.a >= k.b;
                Vector3 boyuna = yatay ? ileri : yan, enine = yatay ? yan : ileri;
                float L = yatay ? k.a : k.b, G = yatay ? k.b : k.a;
                int say = Mathf.Max(1, Mathf.RoundToInt(L * 2f / 1.3f));
                for (int j = 0; j < say; j++)
                {
                    float b = say == 1 ? 0f : Mathf.Lerp(-L + .45f, L - .45f, j / (float)(say - 1));
                    for (int s = -1; s <= 1; s += 2)
                    {
                        Vector3 p = mer + boyuna * b + enine * s * (G + .55f);
                        SiperEkle(p, p, k.h);
                    }
                }
                continue;
            }

            // Yüksek kutular: her köşede iki siper, saklanma noktası ve köşeden bakış noktası
            if (k.h > 2.2f && k.a > 1.5f && k.b > 1.5f)
            for (int si = -1; si <= 1; si += 2) for (int ti = -1; ti <= 1; ti += 2)
            {
                Vector3 kos = mer + ileri * si * k.a + yan * ti * k.b;
                SiperEkle(kos + ileri * si * .6f - yan * ti * 1.0f, kos + ileri * si * .6f + yan * ti * .75f, 0);
                SiperEkle(kos + yan * ti * .6f - ileri * si * 1.0f, kos + yan * ti * .6f + ileri * si * .75f, 0);
            }
        }
        // A fresh all-zero array marks every cover point unclaimed.
        siperSahip = new int[siperler.Count];
    }

    static readonly List<int> aday = new List<int>(64);

    // En yakın (kendi kimliğinin açık olduğu) siper. Dönüş: indeks, -1 yok.
    public static int SiperBul(Vector3 ben, Vector3 tehdit, float enUzak, int kimlik)
    {
        // Collects candidates from a (2r+1)² block of cells: enUzak 25 gives r = 3 and 49 cells.
        aday.Clear();
        int r = Mathf.CeilToInt(enUzak / 10f);
        int bx = Mathf.FloorToInt(ben.x / 10f), bz = Mathf.FloorToInt(ben.z / 10f);
        for (int dx = -r; dx <= r; dx++) for (int dz = -r; dz <= r; dz++)
                if (siperIzgara.TryGetValue((bx + dx) * 7919 + (bz + dz), out var l)) aday.AddRange(l);
        // A cover point must be at least 9 m from the threat and no more than 6 m farther from it
        // than the searcher is.
        const float YAKIN = 9f, TAMPON = 6f;
        float tehUzak = (tehdit - ben).magnitude;
        int en = -1, kontrol = 0;
        float enD = enUzak * enUzak;
        // Each round picks the nearest remaining eligible point within enUzak and removes it with
        // -1. At most 6 points get the costlier line-of-sight test.
        for (int deneme = 0; deneme < 6 && kontrol < 6; deneme++)
        {
            int bulun = -1; float bulD = enD;
            foreach (int si in aday)
            {
                if (si < 0) continue;
                var t = siperler[si];
                // Kendi tuttuğu ya da kimsenin tutmadığı siper
                if (siperSahip[si] != 0 && siperSahip[si] != kimlik) continue;
                float d = (t.p - ben).sqrMagnitude;
                if (d >= bulD) continue;
                // Tehdide çok yakın ya da tehditten fazla uzakta kalanları ele
                float tu = (t.p - tehdit).magnitude;
                if (tu < YAKIN || tu > tehUzak + TAMPON) continue;
                bulun = si; bulD = d;
            }
            if (bulun < 0) break;
            aday[aday.IndexOf(bulun)] = -1;
            kontrol++;
            var s = siperler[bulun];
            var hedef = tehdit + Vector3.up * 1.1f;
            // Bakış noktasından tehdit görünmeli, saklanma noktasından görünmemeli
            if (!Physics.Linecast(s.g + Vector3.up * (s.h == 0f || s.h > 1f ? 1.5f : 1.17f), hedef, 1)
                && Physics.Linecast(s.p + Vector3.up * (s.h == 0f ? 1.4f : 0.5f), hedef, 1))
            {
                en = bulun; break;
            }
        }
        // Returns -1 when no point passes.
        return en;
    }
}
