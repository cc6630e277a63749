/*
 * Precomputes indirect light for a fixed 51×11×115 grid of sample points and hands it to shaders
 * as three 3D textures per theme. Baslat samples terrain heights into a 1 m height map, sorts
 * boxes and crowns into a coarse 4 m grid, then starts one background task that runs Hesapla for
 * each theme in turn. Hesapla casts rays through Isin and shades each hit with Sh, Gok and a sun
 * shadow ray, then stores per-cell vectors in Tema.veri before hazir is set. On the main thread,
 * Update turns veri into textures and calls Uygula, which binds the requested theme globally. The
 * kutular and taclar lists must be filled before Baslat, because the grid buckets are built only
 * there.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Task = System.Threading.Tasks.Task;

/// <summary>
/// Işık hacmi: sahnenin dolaylı ışığını 3D ızgarada önceden hesaplar. Her hücreden
/// 72 yönde ışın atılır; zemin, kutular ve taçlar ışını keser. Kaçan ışın gökten,
/// çarpan ışın çarpanın renginden, gökten ve (görüyorsa) güneşten ışık getirir.
/// Her renk kanalı için ortalama ve yön ağırlıklı toplam (x, y, z) ayrı bir 3D dokuya
/// yazılır (51×11×115). Dokular arka planda hesaplanır, ana iş parçacığında yüklenir.
/// </summary>
public class IsikHacmi : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it points to the most recently awoken instance.
    /// </summary>
    public static IsikHacmi I;
    /// <summary>
    /// A box's position in this list is the id stored in kutuH buckets.
    /// </summary>
    public readonly List<Kutu> kutular = new List<Kutu>();
    public readonly List<Tac> taclar = new List<Tac>();
    public Tema[] temalar = new Tema[0];

    // Izgara: 51×115 üstten görünüm düzleminde, 11 yükseklik dilimi
    const float X0 = -50f, Z0 = -114f, ADIM = 2f;
    const float YADIM = 1.6f, Y0 = -2.4f;  // 11 dilim Y0+i*YADIM: -2.4 … 13.6
    /// <summary>
    /// 51·11·115 = 64515 cells; a cell's flat index is (k*NY + j)*NX + i, so x varies fastest, then
    /// y, then z.
    /// </summary>
    const int NX = 51, NZ = 115, NY = 11;
    // Yük ızgarası
    const float GX = -72f, GZ = -150f;
    /// <summary>
    /// 36 cells of 4 m span x from -72 to 72, and 75 cells span z from -150 to 150.
    /// </summary>
    const int GNX = 36, GNZ = 75;
    const float GA = 4f;
    List<int>[] kutuH, tacH;      // (gx + gz*GNX) → oge indeksleri
    float[] yuk;                  // 192×340: (-96,-170)…(95,169)
    const int HX = 192, HZ = 340;
    const float HX0 = -96f, HZ0 = -170f;

    /// <summary>
    /// Cancelled in OnDestroy; the worker checks it between themes, and Parallel.For receives it
    /// through ParallelOptions.
    /// </summary>
    CancellationTokenSource iptal;
    /// <summary>
    /// Update reapplies this index once a theme's textures arrive, so a theme chosen before its
    /// data was ready appears when loading finishes.
    /// </summary>
    int istenen;
    /// <summary>
    /// Invoked from worker threads inside Isin.
    /// </summary>
    Func<float, float, Vector3> zeminRenk;

    void Awake() { I = this; }
    /// <summary>
    /// Any exception from Cancel is ignored.
    /// </summary>
    void OnDestroy() { try { iptal?.Cancel(); } catch (Exception) { } }

    /// <summary>Dünya hazır iken çağrılır: yükseklikler örneklenir, kutu ve taç
    /// ızgarası kurulur ve dokular arka planda hesaplanır.</summary>
    public void Baslat(Func<float, float, Vector3> zr, Tema[] t)
    {
        zeminRenk = zr; temalar = t;
        // Entry (i, j) holds the terrain height at world (-96+i, -170+j), one sample per metre.
        yuk = new float[HX * HZ];
        for (int j = 0; j < HZ; j++)
            for (int i = 0; i < HX; i++)
                yuk[j * HX + i] = Dunya.H(HX0 + i, HZ0 + j);

        // Bucket entries stay null until Isaretle puts an item in them.
        kutuH = new List<int>[GNX * GNZ]; tacH = new List<int>[GNX * GNZ];
        for (int k = 0; k < kutular.Count; k++)
        {
            // a+b is used as the half-size of the square, which covers the rotated rectangle with
            // half-extents a and b, because its corners lie within sqrt(a²+b²) ≤ a+b of the
            // centre.
            var q = kutular[k]; float r = q.a + q.b;
            Isaretle(kutuH, k, q.cx - r, q.cx + r, q.cz - r, q.cz + r);
        }
        for (int k = 0; k < taclar.Count; k++)
        {
            var q = taclar[k];
            Isaretle(tacH, k, q.m.x - q.r, q.m.x + q.r, q.m.z - q.r, q.m.z + q.r);
        }

        iptal = new CancellationTokenSource(); var tok = iptal.Token;
        Task.Run(() =>
        {
            // Themes are computed one after another. If Hesapla throws, veri keeps its previous
            // value, and Update skips any theme whose veri is null.
            foreach (var q in temalar)
            {
                if (tok.IsCancellationRequested) return;
                try { Hesapla(q, tok); } catch (Exception e) { Debug.LogWarning("isik hacmi " + e.Message); }
                q.hazir = true;     // atamadan sonra oku (bellek bariyeri)
            }
        }, tok);
        // A w of zero tells shaders there is no volume yet; Uygula sets w to 1 once textures
        // exist.
        Shader.SetGlobalVector("_CpIs0", Vector4.zero);
    }

    /// <summary>
    /// Converts a world rectangle to a clamped cell range and adds k to each of those cells.
    /// Example: centre 0 with r=3 gives (−3+72)/4 = 17.25 → 17 and (3+72)/4 = 18.75 → 18, so cells
    /// 17 and 18.
    /// </summary>
    static void Isaretle(List<int>[] h, int k, float x0, float x1, float z0, float z1)
    {
        for (int gz = Mathf.Max(0, Mathf.FloorToInt((z0 - GZ) / GA));
             gz <= Mathf.Min(GNZ - 1, Mathf.FloorToInt((z1 - GZ) / GA)); gz++)
            for (int gx = Mathf.Max(0, Mathf.FloorToInt((x0 - GX) / GA));
                 gx <= Mathf.Min(GNX - 1, Mathf.FloorToInt((x1 - GX) / GA)); gx++)
            {
                var L = h[gz * GNX + gx]; if (L == null) h[gz * GNX + gx] = L = new List<int>();
                L.Add(k);
            }
    }

    /// <summary>
    /// Bilinear interpolation of the height map. Example: x=0.5, z=0 gives i=96 with weight 0.5,
    /// the average of the heights at x=0 and x=1. Outside the map it returns 6. Indices stop at
    /// HX−2 and HZ−2, so the k+HX+1 read stays in range.
    /// </summary>
    float Yuk(float x, float z)
    {
        float fx = x - HX0, fz = z - HZ0;
        int i = (int)fx, j = (int)fz;
        if (i < 0 || j < 0 || i >= HX - 1 || j >= HZ - 1) return 6f;
        fx -= i; fz -= j;
        int k = j * HX + i;
        return (yuk[k] * (1 - fx) + yuk[k + 1] * fx) * (1 - fz)
             + (yuk[k + HX] * (1 - fx) + yuk[k + HX + 1] * fx) * fz;
    }

    /// <summary>
    /// Evaluates nine terms per channel from 27 coefficients stored as c[3*term + channel]. The
    /// term order is constant, y, z, x, xy, yz, 3z²−1, xz, x²−y². Negative results are clamped to
    /// 0.
    /// </summary>
    static Vector3 Sh(float[] c, Vector3 n)
    {
        float x = n.x, y = n.y, z = n.z; var o = new Vector3();
        for (int k = 0; k < 3; k++)
        {
            float v = c[k] + c[3 + k] * y + c[6 + k] * z + c[9 + k] * x
                     + c[12 + k] * x * y + c[15 + k] * y * z
                     + c[18 + k] * (3 * z * z - 1) + c[21 + k] * x * z + c[24 + k] * (x * x - y * y);
            o[k] = v < 0 ? 0 : v;
        }
        return o;
    }

    /// <summary>
    /// Uses only the constant and three linear groups, with the linear part scaled by 1.5, and
    /// floors each channel at 0.02. Straight up gives ×1.12, and directions below −0.02 give ×0.35.
    /// </summary>
    static Vector3 Gok(float[] c, Vector3 d)
    {
        var o = new Vector3();
        float yu = d.y < 0 ? 0 : d.y;
        for (int k = 0; k < 3; k++)
        {
            float v = c[k] + 1.5f * (c[3 + k] * d.y + c[6 + k] * d.z + c[9 + k] * d.x);
            v = v < 0.02f ? 0.02f : v;
            o[k] = v;
        }
        return o * (d.y < -0.02f ? 0.35f : (1f + 0.12f * yu)); // ufkun altı karanlık + zayıf üst ton
    }

    /// <summary>En yakın çarpanın ışın boyunca mesafesini (t), normalini ve rengini bulur;
    /// geçilen taçların geçirgenliği gec'te çarpılır.
    /// Dönüş: 0=kaçar, 1=zemin, 2=kutu.</summary>
    int Isin(Vector3 o, Vector3 d, float enUzak,
             out float t, out Vector3 n, out Vector3 renk, out float gec)
    {
        // t starts at enUzak, so hits farther away are never reported; ted becomes the return
        // code.
        t = enUzak; n = Vector3.up; renk = Vector3.zero; gec = 1f; int ted = 0;
        // Zemin: 0.4'ten başlayan adımlarla, bulunca ikili aramayla inceltilir
        float pT = 0.4f, pOnce = 0f, pHay = 0.9f;
        // Rays climbing at d.y ≥ 0.35 skip the ground march; the march takes at most 60 steps.
        if (d.y < 0.35f)
            for (int a = 0; a < 60 && pT < enUzak; a++)
            {
                float x = o.x + d.x * pT, y = o.y + d.y * pT, z = o.z + d.z * pT;
                float h = Yuk(x, z);
                if (y < h)
                {
                    float lo = pOnce, hi = pT;
                    for (int k = 0; k < 4; k++)
                    {
                        float m = (lo + hi) * 0.5f;
                        if (o.y + d.y * m < Yuk(o.x + d.x * m, o.z + d.z * m)) hi = m; else lo = m;
                    }
                    // Four halvings shrink the bracket to 1/16 of the last step, e.g. 0.9 → about
                    // 0.056. Keeping hi places the hit at or below the surface.
                    t = hi; ted = 1; break;
                }
                pOnce = pT; float fark = y - h;
                // Example: 3 m above ground gives a step of 3·0.6+0.4 = 2.2; within 1.2 m the step
                // is 0.9.
                pHay = fark > 1.2f ? fark * 0.6f + 0.4f : 0.9f; // zeminden uzaksa adım büyür
                pT += pHay;
            }
        // Kutular ve taçlar: 4 m'lik hücrelerde ızgara yürüyüşü, kutular kendi yerel eksenlerinde kırpılır
        float fx = (o.x - GX) / GA, fz = (o.z - GZ) / GA;
        int ix = (int)Math.Floor(fx), iz = (int)Math.Floor(fz);
        int sx = d.x > 0 ? 1 : -1, sz = d.z > 0 ? 1 : -1;
        float tx = Math.Abs(d.x) < 1e-5f ? 1e9f : 1f / Math.Abs(d.x), tz = Math.Abs(d.z) < 1e-5f ? 1e9f : 1f / Math.Abs(d.z);
        // tMx is the ray distance to the next x cell boundary. Example: fx=17.25 with d.x>0 gives
        // (18−17.25)·4 = 3 m horizontally, divided by |d.x|. dx is the distance needed to cross a
        // whole cell.
        float tMx = (d.x > 0 ? ix + 1 - fx : fx - ix) * GA * tx;
        float tMz = (d.z > 0 ? iz + 1 - fz : fz - iz) * GA * tz;
        float dx = GA * tx, dz = GA * tz;
        float bas = 0;
        for (int a = 0; a < 64; a++)
        {
            // The walk ignores height. It stops after leaving the grid, after 64 cells, or once a
            // cell starts beyond the nearest hit found so far, so a ground hit also limits the box
            // search.
            if (ix < 0 || iz < 0 || ix >= GNX || iz >= GNZ || bas > t) break;
            var L = kutuH[iz * GNX + ix];
            if (L != null)
                foreach (int k in L)
                {
                    var q = kutular[k];
                    float rx = o.x - q.cx, rz = o.z - q.cz;
                    // (u, v) are the ray origin's coordinates along the box axis (ux, uz) and
                    // across it.
                    float u = rx * q.ux + rz * q.uz, v = -rx * q.uz + rz * q.ux;
                    float du = d.x * q.ux + d.z * q.uz, dv = -d.x * q.uz + d.z * q.ux;
                    // Slab test: girT and cikT are the entry and exit distances. cikT starts at
                    // the current t, so only nearer boxes are accepted. tts records which axis the
                    // entry face lies on, and ncik records the sign of its normal.
                    float girT = 0, cikT = t; int tts = -1; float ncik = 1; bool kas = false;
                    for (int e = 0; e < 3; e++)
                    {
                        float p = e == 0 ? u : e == 1 ? o.y - (q.y0 + q.y1) * 0.5f : v;
                        float dd = e == 0 ? du : e == 1 ? d.y : dv;
                        float s = e == 0 ? q.a : e == 1 ? (q.y1 - q.y0) * 0.5f : q.b;
                        // A ray parallel to a slab misses if its origin lies outside that slab.
                        if (Math.Abs(dd) < 1e-6f) { if (Math.Abs(p) > s) { kas = true; break; } continue; }
                        float t1 = (-s - p) / dd, t2 = (s - p) / dd, sign = -1;
                        // When dd is negative, the roles swap: the ray enters through the +s face,
                        // so the normal sign becomes +1.
                        if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; sign = 1; }
                        if (t1 > girT) { girT = t1; tts = e; ncik = sign; }
                        if (t2 < cikT) cikT = t2;
                        if (girT > cikT) { kas = true; break; }
                    }
                    // tts stays −1 when no slab is entered ahead of the origin, for example from
                    // inside the box; hits closer than 0.02 are ignored.
                    if (kas || tts < 0 || girT < 0.02f) continue;
                    t = girT; ted = 2;
                    // Top and bottom faces take the roof colour; side faces take renk.
                    if (tts == 1) { n = new Vector3(0, ncik, 0); renk = q.cati; }
                    else if (tts == 0) { n = new Vector3(q.ux * ncik, 0, q.uz * ncik); renk = q.renk; }
                    else { n = new Vector3(-q.uz * ncik, 0, q.ux * ncik); renk = q.renk; }
                }
            var TL = tacH[iz * GNX + ix];
            if (TL != null)
                foreach (int k in TL)
                {
                    var q = taclar[k];
                    Vector3 w = q.m - o;
                    float proj = w.x * d.x + w.y * d.y + w.z * d.z;
                    // A crown listed in several cells counts once, in the cell where the ray passes
                    // nearest its centre.
                    if (proj < bas || proj >= Math.Min(tMx, tMz)) continue;
                    // proj is the distance along the ray to the point nearest the crown centre, q2
                    // is the squared miss distance, and h2 is half the chord length.
                    float q2 = w.sqrMagnitude - proj * proj, r2 = q.r * q.r;
                    if (q2 > r2 || proj > t) continue;
                    // Crowns only dim the ray and never stop it. Example: gec=0.5 on a ray through
                    // the centre (h2=r) multiplies the transmittance by 1−0.5·1·0.6 = 0.7.
                    float h2 = (float)Math.Sqrt(r2 - q2);
                    // taç: kısmi geçirgen; zayıflama kesişim derinliğiyle orantılı
                    gec *= 1f - (1f - q.gec) * (h2 / q.r) * 0.6f;
                }
            // sıradaki hücreye geç
            if (tMx < tMz) { bas = tMx; tMx += dx; ix += sx; }
            else { bas = tMz; tMz += dz; iz += sz; }
        }
        // Zemin çarpışmasında normal yükseklik gradyanından, renk zemin renginden
        if (ted == 1)
        {
            float px = o.x + d.x * t, pz = o.z + d.z * t;
            // Central differences 0.6 m either side; flat ground gives (0, 1.2, 0), which
            // normalises to straight up.
            n = new Vector3(Yuk(px - 0.6f, pz) - Yuk(px + 0.6f, pz), 1.2f,
                            Yuk(px, pz - 0.6f) - Yuk(px, pz + 0.6f)).normalized;
            renk = zeminRenk(px, pz);
        }
        return ted;
    }

    void Hesapla(Tema T, CancellationToken tok)
    {
        var dir = new Vector3[72];       // Fibonacci küresi
        for (int i = 0; i < 72; i++)
        {
            // z runs evenly from 1−1/72 to −(1−1/72), and each point turns by the golden angle,
            // about 2.4 rad, spreading the 72 directions over the sphere.
            float z = 1f - 2f * (i + 0.5f) / 72f, r = Mathf.Sqrt(1 - z * z), f = i * 2.399963f;
            dir[i] = new Vector3(Mathf.Cos(f) * r, z, Mathf.Sin(f) * r);
        }
        int N = NX * NY * NZ;
        var R = new Vector4[N]; var G = new Vector4[N]; var B = new Vector4[N];
        var gecerli = new bool[N];
        var ayar = new System.Threading.Tasks.ParallelOptions
            { MaxDegreeOfParallelism = Math.Max(2, Environment.ProcessorCount - 2), CancellationToken = tok };
        // Each z slice writes only its own cell ids, while yuk, kutuH and kutular are only read,
        // so the arrays are shared without locks.
        System.Threading.Tasks.Parallel.For(0, NZ, ayar, k =>
        {
            for (int j = 0; j < NY; j++)
            for (int i = 0; i < NX; i++)
            {
                int id = (k * NY + j) * NX + i;
                var o = new Vector3(X0 + i * ADIM, Y0 + j * YADIM, Z0 + k * ADIM);
                float h = Yuk(o.x, o.z);
                // Example with h=3: y=0.9 is skipped because it is below 1.2, and y=2.5 is lifted
                // to 3.25. Skipped cells stay invalid and are filled later from their neighbours.
                if (o.y < h - 1.8f) continue;         // zeminin çok altında: atla
                if (o.y < h + 0.25f) o.y = h + 0.25f;
                // Kutunun içindeyse atla
                var Lh = kutuH[(int)((o.z - GZ) / GA) * GNX + (int)((o.x - GX) / GA)];
                if (Lh != null) { bool ic = false;
                    foreach (int ki in Lh) { var q = kutular[ki]; float rx = o.x - q.cx, rz = o.z - q.cz;
                        if (Math.Abs(rx * q.ux + rz * q.uz) < q.a && Math.Abs(-rx * q.uz + rz * q.ux) < q.b
                            && o.y < q.y1 && o.y > q.y0) { ic = true; break; } }
                    if (ic) continue; }
                gecerli[id] = true;
                // One of 16 rotations in steps of 0.3927 rad about the vertical axis, chosen from
                // the cell index. Example: i=1, j=k=0 gives 7·0.3927 ≈ 2.75 rad, so neighbouring
                // cells sample different directions.
                float a0 = ((i * 7 + j * 13 + k * 5) % 16) * 0.3927f;  // hücreye göre ışın kümesinin dönüş açısı
                float cos = Mathf.Cos(a0), sin = Mathf.Sin(a0);
                var m0 = new Vector3(); var mx = new Vector3(); var my = new Vector3(); var mz = new Vector3();
                for (int q = 0; q < 72; q++)
                {
                    var dq = dir[q]; var d = new Vector3(dq.x * cos - dq.z * sin, dq.y, dq.x * sin + dq.z * cos);
                    if (Isin(o, d, 46f, out float t, out var n, out var sr, out float geca) == 0)
                    {   // kaçan ışın gökten gelir
                        var cc = Gok(T.sh, d) * geca;
                        m0 += cc;
                        mx += cc * d.x; my += cc * d.y; mz += cc * d.z;
                        continue;
                    }
                    // The 0.06 offset along the normal keeps the shadow ray from hitting the
                    // surface it starts on.
                    var p = o + d * t + n * 0.06f;                  // çarpanın dışı
                    float ne = Vector3.Dot(n, T.gunesYon);
                    Vector3 geb;
                    // Only faces turned toward the sun are lit, and only if the shadow ray escapes
                    // within 60 m; crowns along the way scale the sun by ggg.
                    if (ne > 0 && Isin(p, T.gunesYon, 60f, out _, out _, out _, out float ggg) == 0)
                        geb = T.gunes * (ne * ggg); else geb = new Vector3();
                    // Bounced light is the hit colour times (sky light at the normal ×0.62 plus
                    // sun), dimmed by the crowns passed on the way.
                    var cf = Vector3.Scale(sr, Sh(T.sh, n) * 0.62f + geb) * geca;
                    // The share blocked by crowns, 1−geca, adds a fixed tint times the upward sky
                    // value.
                    if (geca < 0.99f) cf += Vector3.Scale(new Vector3(0.10f, 0.12f, 0.05f), Sh(T.sh, Vector3.up)) * (1f - geca);
                    m0 += cf; mx += cf * d.x; my += cf * d.y; mz += cf * d.z;
                }
                // w is the plain mean over 72 rays. The direction-weighted sums use 1/36, twice
                // the mean weight. If every ray returned 1, w would be 1 and x, y, z would be
                // close to 0.
                float ort = 1f / 72f, yon = 1f / 36f;
                R[id] = new Vector4(mx.x * yon, my.x * yon, mz.x * yon, m0.x * ort);
                G[id] = new Vector4(mx.y * yon, my.y * yon, mz.y * yon, m0.y * ort);
                B[id] = new Vector4(mx.z * yon, my.z * yon, mz.z * yon, m0.z * ort);
            }
        });
        // Geçersiz hücreler komşu geçerli hücrelerin ortalamasını alır (en çok 4 tur)
        for (int tur = 0; tur < 4; tur++)
        {
            // Cells filled in a round are marked valid only after that round, so each round
            // reaches one cell further out. Cells more than 4 steps from valid data keep zero
            // vectors.
            var eklenen = new List<int>();
            for (int k = 0; k < NZ; k++) for (int j = 0; j < NY; j++) for (int i = 0; i < NX; i++)
            {
                int id = (k * NY + j) * NX + i;
                if (gecerli[id]) continue;
                var sr = new Vector4(); var sg = new Vector4(); var sb = new Vector4(); int ns = 0;
                for (int q = 0; q < 6; q++)
                {
                    int ni = i + (q == 0 ? 1 : q == 1 ? -1 : 0), nj = j + (q == 2 ? 1 : q == 3 ? -1 : 0),
                        nk = k + (q == 4 ? 1 : q == 5 ? -1 : 0);
                    if (ni < 0 || nj < 0 || nk < 0 || ni >= NX || nj >= NY || nk >= NZ) continue;
                    int nq = (nk * NY + nj) * NX + ni;
                    if (!gecerli[nq]) continue;
                    sr += R[nq]; sg += G[nq]; sb += B[nq]; ns++;
                }
                // Each filled cell takes the average of its valid face neighbours, up to six.
                if (ns > 0) { R[id] = sr / ns; G[id] = sg / ns; B[id] = sb / ns; eklenen.Add(id); }
            }
            foreach (int id in eklenen) gecerli[id] = true;
            if (eklenen.Count == 0) break;
        }
        // Assigned before the worker sets hazir, so Update sees complete data.
        T.veri = new[] { R, G, B };
    }

    void Update()
    {
        foreach (var T in temalar)
        {
            // Runs once per theme: after loading, doku is set and veri is cleared.
            if (T == null || !T.hazir || T.doku != null || T.veri == null) continue;
            T.doku = new Texture3D[3]; const int N = NX * NY * NZ;
            for (int c = 0; c < 3; c++)
            {
                var d = new Texture3D(NX, NY, NZ, TextureFormat.RGBAHalf, false)
                {
                    wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Trilinear
                };
                var px = new Color[N];
                for (int k = 0; k < NZ; k++)
                    for (int j = 0; j < NY; j++)
                        for (int i = 0; i < NX; i++)
                        {
                            // The source index and the pixel index match: x fastest, then y, then
                            // z, the same order SetPixels uses for a 3D texture.
                            var v = T.veri[c][(k * NY + j) * NX + i];
                            px[(k * NY + j) * NX + i] = new Color(v.x, v.y, v.z, v.w);
                        }
                // Builds no mipmaps and drops the CPU copy of the pixels after upload.
                d.SetPixels(px); d.Apply(false, true); T.doku[c] = d;
            }
            T.veri = null;
            // Rebinds the requested theme in case it is the one that just loaded.
            Uygula(istenen);
        }
    }

    public bool Bitti
    {
        // An empty temalar array counts as finished.
        get { foreach (var T in temalar) if (T == null || T.doku == null) return false; return true; }
    }

    /// <summary>
    /// An index out of range or a theme without textures turns the volume off through w = 0.
    /// </summary>
    public void Uygula(int i)
    {
        istenen = i;
        var T = i < temalar.Length ? temalar[i] : null;
        if (T == null || T.doku == null) { Shader.SetGlobalVector("_CpIs0", Vector4.zero); return; }
        Shader.SetGlobalTexture("_CpIsR", T.doku[0]);
        Shader.SetGlobalTexture("_CpIsG", T.doku[1]);
        Shader.SetGlobalTexture("_CpIsB", T.doku[2]);
        // The origin lies half a cell before the first sample, so x = X0 maps to 1/(2·51), the
        // centre of the first texel.
        Shader.SetGlobalVector("_CpIs0", new Vector4(X0 - ADIM * 0.5f, Y0 - YADIM * 0.5f, Z0 - ADIM * 0.5f, 1f));
        // Reciprocals of the grid extents: 102, 17.6 and 230 metres.
        Shader.SetGlobalVector("_CpIsB_",
            new Vector4(1f / (NX * ADIM), 1f / (NY * YADIM), 1f / (NZ * ADIM), 0f));
    }

    public class Tema
    {
        /// <summary>
        /// gunesYon is used both as the shadow ray direction and in the dot product with normals;
        /// gunes is the sun's colour.
        /// </summary>
        public Vector3 gunesYon, gunes;
        /// <summary>
        /// 27 coefficients in the layout read by Sh and Gok.
        /// </summary>
        public float[] sh;
        public Texture3D[] doku;
        /// <summary>
        /// veri holds R, G and B arrays of one Vector4 per cell. hazir is volatile so that its
        /// write follows the veri assignment.
        /// </summary>
        public Vector4[][] veri; public volatile bool hazir;
    }
    /// <summary>
    /// Centre (cx, cz), local axis (ux, uz), half-extents a and b, height range y0–y1, side colour
    /// renk and roof colour cati.
    /// </summary>
    public struct Kutu { public float cx, cz, ux, uz, a, b, y0, y1; public Vector3 renk, cati; }
    /// <summary>
    /// Centre m, radius r, and transmittance gec, where 1 leaves light unchanged.
    /// </summary>
    public struct Tac { public Vector3 m; public float r, gec; }
}
