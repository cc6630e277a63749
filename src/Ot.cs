/*
 * Builds grass-tuft meshes procedurally: Kume seeds System.Random from tur, so the same tur and
 * kademe always give the same mesh, then picks per-kind counts, sizes and palette. Each blade is a
 * tapered strip of seg quads ending in a single tip vertex, shaded dark to light with alpha rising
 * toward the tip. kademe 1 and 2 cut the blade count and segments and widen the blades, and kind 2
 * may add a small seed head at blade tips.
 */
using UnityEngine;

// Ot kümesi mesh'i — tohum sabit.
public static class Ot
{
    /// <summary>
    /// Kume has three explicit cases and a default, giving four settings.
    /// </summary>
    public const int TUR = 4;

    /// <summary>
    /// Uniform float between a and b.
    /// </summary>
    static float R(System.Random r, float a, float b) { return a + (float)r.NextDouble() * (b - a); }
    static Color C(float r, float g, float b) { return new Color(r, g, b, 1f); }

    public static Mesh Kume(int tur, int kademe)
    {
        var r = new System.Random(71 + tur * 13);
        // boy–yay bound blade height, ince is the tuft radius, rulo–egim the bend as a fraction of
        // height, boyT the half-width and oran the chance of the menek palette.
        int adet; float boy, yay, ince, rulo, egim, boyT, oran;
        Color koyu, acik, menek, menekAcik;
        switch (tur)
        {
            case 0:
                adet = 40; boy = 0.22f; yay = 0.46f; ince = 0.17f; rulo = 0.12f; egim = 0.62f;
                boyT = 0.011f; oran = 0.42f;
                break;
            case 1:
                adet = 52; boy = 0.12f; yay = 0.27f; ince = 0.27f; rulo = 0.10f; egim = 0.7f;
                boyT = 0.010f; oran = 0.30f;
                break;
            case 2:
                adet = 34; boy = 0.38f; yay = 0.72f; ince = 0.15f; rulo = 0.10f; egim = 0.42f;
                boyT = 0.009f; oran = 0.88f;
                break;
            default:
                adet = 46; boy = 0.08f; yay = 0.18f; ince = 0.34f; rulo = 0.35f; egim = 0.95f;
                boyT = 0.013f; oran = 0.38f;
                break;
        }
        koyu = C(0.115f, 0.12f, 0.05f); acik = C(0.255f, 0.27f, 0.105f); menek = C(0.215f, 0.175f, 0.095f); menekAcik = C(0.50f, 0.42f, 0.235f);
        float spT = 1f; int seg = 3;
        // Lower detail keeps 55% or 28% of blades with integer division (40 becomes 22 or 11),
        // widens them by spT and uses fewer segments.
        if (kademe == 1) { adet = adet * 55 / 100; spT = 1.75f; seg = 2; }
        else if (kademe == 2) { adet = adet * 28 / 100; spT = 3.1f; seg = 1; }

        var v = new System.Collections.Generic.List<Vector3>();
        var nrm = new System.Collections.Generic.List<Vector3>();
        var col = new System.Collections.Generic.List<Color>();
        var uv = new System.Collections.Generic.List<Vector2>();
        var tri = new System.Collections.Generic.List<int>();

        for (int i = 0; i < adet; i++)
        {
            float aci = R(r, 0f, Mathf.PI * 2f);
            // The square root of a uniform value spreads roots evenly over the disc instead of
            // bunching them at the centre.
            float rad = Mathf.Sqrt((float)r.NextDouble()) * ince;
            var kok = new Vector3(Mathf.Cos(aci) * rad, -0.02f, Mathf.Sin(aci) * rad);
            float dAci = aci + R(r, -0.9f, 0.9f);
            var d = new Vector3(Mathf.Cos(dAci), 0f, Mathf.Sin(dAci));
            var sag = new Vector3(-d.z, 0f, d.x);
            // Blades are tallest at the centre, factor 1.12 falling to 0.70 at the rim, while the
            // bend factor rises from 0.55 to 1.15.
            float bT = R(r, boy, yay) * (1.12f - 0.42f * rad / ince);
            float bM = R(r, rulo, egim) * (0.55f + 0.6f * rad / ince) * bT;
            float ge = boyT * spT * R(r, 0.75f, 1.25f);
            bool pembe = r.NextDouble() < oran;
            float knt = R(r, 0.78f, 1.18f);
            var cK = (pembe ? menek : koyu) * knt;
            var acMax = (pembe ? menekAcik : acik) * knt;
            int baz = v.Count;
            for (int s = 0; s <= seg; s++)
            {
                float t = s / (float)seg;
                // The point rises with t and drifts along d by t squared, with the rise trimmed
                // near the top in proportion to the bend, curving the blade.
                var m = kok + Vector3.up * bT * (t - 0.18f * t * t * (bM / bT)) + d * bM * t * t;
                // Width tapers from ge to 62% of it and is zero at the tip, which gets one vertex.
                float gen = ge * (s == seg ? 0f : Mathf.Lerp(1f, 0.62f, t));
                var nm = (Vector3.up * 0.95f + d * 0.28f * (1f - t)).normalized;
                var rK = Color.Lerp(cK, acMax, Mathf.Pow(t, 0.8f));
                // Alpha goes from 0.36 at the root to 1 from t = 2/3 upward.
                rK.a = 0.36f + 0.64f * Mathf.Min(1f, t * 1.5f);
                if (s == seg) { v.Add(m); nrm.Add(nm); col.Add(rK); uv.Add(new Vector2(0.5f, 1f)); }
                else
                {
                    v.Add(m - sag * gen); v.Add(m + sag * gen);
                    nrm.Add((nm - sag * 0.35f).normalized); nrm.Add((nm + sag * 0.35f).normalized);
                    col.Add(rK); col.Add(rK);
                    uv.Add(new Vector2(0f, t)); uv.Add(new Vector2(1f, t));
                }
            }
            for (int s = 0; s < seg; s++)
            {
                // Each segment's pair sits at baz + 2s; the last segment joins its pair to the
                // lone tip at k + 2, so it needs one triangle instead of two.
                int k = baz + s * 2;
                if (s == seg - 1) tri.AddRange(new[] { k, k + 2, k + 1 });
                else tri.AddRange(new[] { k, k + 2, k + 1, k + 1, k + 2, k + 3 });
            }
            // Kind 2 at detail 0 or 1 gets a seed head on about 55% of blades: four vertices from
            // the tip along ye, spread sideways by san.
            if (tur == 2 && kademe < 2 && r.NextDouble() < 0.55)
            {
                var uc = v[v.Count - 1];
                var ye = (d * 0.35f + Vector3.up).normalized;
                float uzun = R(r, 0.05f, 0.09f);
                float san = 0.011f * spT; int tb = v.Count;
                var cS = C(0.56f, 0.47f, 0.28f) * knt; cS.a = 1f;
                v.Add(uc - ye * 0.01f); v.Add(uc + ye * uzun * 0.45f - sag * san);
                v.Add(uc + ye * uzun * 0.45f + sag * san); v.Add(uc + ye * uzun);
                for (int s = 0; s < 4; s++) { nrm.Add(Vector3.up); col.Add(cS); uv.Add(new Vector2(0.5f, 1f)); }
                tri.AddRange(new[] { tb, tb + 1, tb + 2, tb + 1, tb + 3, tb + 2 });
            }
        }

        var mesh = new Mesh();
        mesh.name = "ot" + tur + "_" + kademe;
        mesh.SetVertices(v);
        mesh.SetNormals(nrm);
        mesh.SetColors(col);
        mesh.SetUVs(0, uv);
        mesh.SetTriangles(tri, 0);
        mesh.RecalculateBounds();
        // Passing true frees the CPU-side copy, so the returned mesh's vertex data can no longer
        // be read or edited from script.
        mesh.UploadMeshData(true);
        return mesh;
    }
}
