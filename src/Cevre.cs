/*
 * Builds the scene's ambient effects once in Kur, switches them by theme in Tema, and drives them
 * every frame in Update. Barrel fires are lit in themes 1 and 2. Horizon flashes add a directional
 * light pulse only in theme 2. Flares and quiet distant explosions appear while the battle is
 * running, leaves drift around the z position Savas.I.F, and dust spawns near the camera. Kur must
 * run before Tema or Update, because ufukL[0], yaprak and zerre are created there.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sahnenin çevresi: yaprak akışı, toz zerreleri, yol kenarı varil ateşleri,
/// sakin patlamalar, gece aydınlatma fişekleri ve ufuk parlamaları.
/// </summary>
public class Cevre : MonoBehaviour
{
    /// <summary>
    /// Static access point, set in Awake. If several instances wake, the last one to wake wins.
    /// </summary>
    public static Cevre I;
    void Awake() { I = this; }

    /// <summary>
    /// One barrel fire. l is its light, p is where flames and embers spawn, t counts down to the
    /// next flame start, and faz is a Perlin row, so the barrels flicker out of step with each
    /// other.
    /// </summary>
    class Ates { public Light l; public Vector3 p; public float t, faz; }
    readonly List<Ates> atesler = new List<Ates>();
    readonly List<GameObject> variller = new List<GameObject>();

    ParticleSystem yaprak, zerre;
    float yaprakT, sakinT = 4f, ufukT = 4f, fisekT = 9f;
    int tema;

    public void Kur()
    {
        // varil ateşleri: yolun iki yanında sırayla
        float[][] yerler = { new[] { -1f, -52f }, new[] { 1f, -30f }, new[] { -1f, -10f },
                             new[] { 1f, 12f }, new[] { -1f, 32f }, new[] { 1f, 52f } };
        // Each pair is a side (-1 or +1) and a z along the road. For example, {-1, -52} places the
        // barrel at Yol(-52) - (Genislik(-52) + 0.5).
        foreach (var y in yerler)
        {
            float z = y[1], x = Dunya.Yol(z) + y[0] * (Dunya.Genislik(z) + 0.5f);
            var fici = Dunya.I.KoyDis("ph_fici", Dunya.Yere(x, z, -0.02f), Random.value * 360f, 1f);
            // Barrels stay hidden until Tema shows them. The light below is still created even
            // when no barrel object comes back.
            if (fici) { variller.Add(fici); fici.SetActive(false); }
            var lg = new GameObject("varilates").AddComponent<Light>();
            lg.transform.SetParent(transform);
            lg.transform.position = Dunya.Yere(x, z, 1.7f);
            // Intensity starts at 0. Only Update raises it, and only in themes 1 and 2.
            lg.type = LightType.Point; lg.range = 11f; lg.intensity = 0f; lg.color = new Color(1f, .56f, .22f);
            lg.shadows = LightShadows.None;
            atesler.Add(new Ates { l = lg, p = Dunya.Yere(x, z, 0.82f), faz = Random.value * 10f });
        }
        // ufuk parlamaları
        var ul = new GameObject("ufukisik").AddComponent<Light>();
        ul.transform.SetParent(transform);
        ul.type = LightType.Directional;
        ul.transform.rotation = Quaternion.Euler(24f, 180f, 0f);
        ul.color = new Color(1f, .74f, .46f);
        // The light starts disabled. Update enables it only while ufukP is above 0.005.
        ul.intensity = 0f; ul.shadows = LightShadows.None; ul.enabled = false;
        ufukL[0] = ul;

        // yaprak akışı
        yaprak = Sistem("yaprak", Doku((x, y) =>
        {
            // Leaf mask: alpha is 1 where r < 0.72, and x is weighted more heavily, so the shape
            // is narrower across. For example, (0.5, 0) gives r 0.65 (opaque), while (0.6, 0)
            // gives 0.936 (clear).
            float r = x * x * 2.6f + y * y + Mathf.Abs(x) * Mathf.Abs(y) * 0.6f;
            return new Color(1, 1, 1, r < 0.72f ? 1f : 0f);
        }), 90, 1f);
        var ym = yaprak.main; ym.gravityModifier = 0.045f;
        var yn = yaprak.noise; yn.enabled = true; yn.strength = 0.9f; yn.frequency = 0.35f;
        var yr = yaprak.rotationOverLifetime; yr.enabled = true; yr.separateAxes = true;
        yr.z = yr.y = yr.x = new ParticleSystem.MinMaxCurve(-4f, 4f);
        // Particles are aligned to their velocity, and the random 3D start rotation set below
        // spins them.
        yaprak.GetComponent<ParticleSystemRenderer>().alignment = ParticleSystemRenderSpace.Velocity;
        var yl = yaprak.main; yl.startRotation3D = true;

        // zerre: yakın, soluk, neredeyse seçilmez
        zerre = Sistem("zerre", Doku((x, y) =>
        {
            // Alpha is the square of the falloff from the centre: 1 at the centre, 0.25 halfway
            // out, 0 at the edge.
            float d = Mathf.Clamp01(1f - Mathf.Sqrt(x * x + y * y));
            return new Color(1, 1, 1, d * d);
        }), 160, 0f);
        var zn = zerre.noise; zn.enabled = true; zn.strength = 0.35f; zn.frequency = 0.4f;
        var zc = zerre.colorOverLifetime; zc.enabled = true;
        var g = new Gradient();
        // Alpha fades in over the first quarter of each particle's life and fades out after 70% of
        // it.
        g.SetKeys(new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) },
                  new[] { new GradientAlphaKey(0, 0), new GradientAlphaKey(1, 0.25f), new GradientAlphaKey(1, 0.7f), new GradientAlphaKey(0, 1) });
        zc.color = g;
    }

    static Texture2D Doku(System.Func<float, float, Color> f)
    {
        // Samples are taken at pixel centres mapped to -1..1. For example, x = 0 gives -0.984 and
        // x = 63 gives 0.984.
        const int n = 64;
        var t = new Texture2D(n, n, TextureFormat.RGBA32, true);
        var a = new Color[n * n];
        for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++)
                a[y * n + x] = f((x + 0.5f) / n * 2 - 1, (y + 0.5f) / n * 2 - 1);
        // Apply(true) rebuilds the mip chain that the texture was created with.
        t.SetPixels(a); t.Apply(true);
        return t;
    }

    ParticleSystem Sistem(string ad, Texture d, int en, float isik)
    {
        var go = new GameObject(ad); go.transform.SetParent(transform);
        // With the system stopped, looping off and emission disabled, particles appear only
        // through the explicit Emit calls in Update.
        var p = go.AddComponent<ParticleSystem>(); p.Stop();
        var m = p.main; m.loop = false; m.playOnAwake = false; m.maxParticles = en;
        m.simulationSpace = ParticleSystemSimulationSpace.World; m.startSpeed = 0f;
        var e = p.emission; e.enabled = false;
        var sh = p.shape; sh.enabled = false;
        var r = go.GetComponent<ParticleSystemRenderer>();
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        var mt = new Material(Resources.Load<Shader>("Shaders/CepheParca"));
        mt.SetTexture("_BaseMap", d); mt.SetFloat("_Isik", isik);
        // An isik above 0.5 gives _Parla 1, otherwise 0.9. Leaves pass 1 and dust passes 0.
        mt.SetFloat("_Parla", isik > 0.5f ? 1f : 0.9f);
        mt.SetFloat("_Yumusak", 0f);
        r.sharedMaterial = mt;
        return p;
    }

    public void Tema(int t)
    {
        tema = t;
        bool gece = t == 2;
        // Barrels show in themes 1 and 2 and hide in every other theme.
        foreach (var g in variller) g.SetActive(gece || t == 1);
        foreach (var a in atesler)
        {
            // A random 0–2 s offset staggers the first flame start of each barrel.
            a.t = Random.Range(0f, 2f);
            // Lights are zeroed only for the other themes. In themes 1 and 2, Update overwrites
            // the intensity every frame anyway.
            if (!gece && t != 1) a.l.intensity = 0f;
        }
        // Resetting to 7 s delays the first flare after a theme change.
        fisekT = 7f;
        if (!gece)
        {
            ufukL[0].enabled = false;
            ufukP = 0f;
        }
        // The global _CpGece is 1 in theme 2, 0.28 in theme 1 and 0 otherwise.
        Shader.SetGlobalFloat("_CpGece", gece ? 1f : t == 1 ? 0.28f : 0f);
    }

    float ufukP;

    void Update()
    {
        float dt = Time.deltaTime;
        var cam = Camera.main;
        // All effects pause when there is no main camera, when time is stopped (dt 0), or when
        // Savas.I is absent.
        if (!cam || dt <= 0f || !Savas.I) return;
        Vector3 cp = cam.transform.position;
        // cz anchors flares, quiet explosions and leaves along z.
        float cz = Savas.I.F;

        // sönük / gece ateşleri
        if (tema == 1 || tema == 2)
            foreach (var a in atesler)
            {
                a.t -= dt;
                if (a.t <= 0f)
                {
                    // Each barrel restarts its fire every 13 s after the first start.
                    a.t = 13f;
                    Efekt.I.YanginBaslat(a.p, 14.5f, 0.2f);
                }
                // Flicker factor: a base of 0.75, plus a slow noise term of up to 0.25, plus a
                // fast term of ±0.09. This gives roughly 0.66–1.09, multiplied by 15 in theme 2 or
                // 5 in theme 1.
                float v = 0.75f + 0.25f * Mathf.PerlinNoise(Time.time * 7f, a.faz) +
                          0.18f * (Mathf.PerlinNoise(Time.time * 19f, a.faz) - 0.5f);
                a.l.intensity = (tema == 2 ? 15f : 5f) * v;
                // Chance per frame of dt × 0.9 gives about 0.9 embers per second per barrel.
                if (Random.value < dt * 0.9f) Efekt.I.Kor(a.p + Vector3.up * 0.4f);
            }

        // ufuk parlaması
        ufukT -= dt;
        if (ufukT <= 0f)
        {
            // The next flash comes in 3.5–9 s and is placed far out, at z 290–380.
            ufukT = Random.Range(3.5f, 9f);
            Efekt.I.UfukParla(new Vector3(Random.Range(-150f, 150f), Random.Range(8f, 22f), Random.Range(290f, 380f)),
                              tema == 2 ? 1f : 0.35f);
            // Only theme 2 produces a light pulse. It decays at 0.8 per second, so a pulse of 0.22
            // lasts about 0.28 s.
            if (tema == 2) ufukP = Random.Range(0.10f, 0.22f);
        }
        ufukP = Mathf.MoveTowards(ufukP, 0f, dt * 0.8f);
        ufukL[0].enabled = ufukP > 0.005f;
        // Intensity flickers between 60% and 100% of ufukP.
        ufukL[0].intensity = ufukP * (0.6f + 0.4f * Mathf.PerlinNoise(Time.time * 30f, 0f));

        // gece savaşında ara ara aydınlatma fişekleri
        if (tema == 2 && Savas.I.basladi && Savas.I.kazanan < 0)
        {
            // Flares fire only in theme 2 while the battle has started and no winner is set
            // (kazanan < 0).
            fisekT -= dt;
            if (fisekT <= 0f)
            {
                // After the first flare, further flares come every 13–18 s.
                fisekT = Random.Range(13f, 18f);
                Efekt.I.Aydinlatma(new Vector3(Dunya.Yol(cz) + Random.Range(-7f, 7f), 25f, cz + Random.Range(-3f, 8f)));
            }
        }

        // sakin patlamalar: uzun süre olay olmazsa cephenin ilerisinde, yolun yanlarında
        if (Savas.I.basladi && Savas.I.kazanan < 0 && Time.time - Savas.I.sonOlayT > 16f)
        {
            // This counts down only after more than 16 s without an event (sonOlayT).
            sakinT -= dt;
            if (sakinT <= 0f)
            {
                sakinT = Random.Range(5.5f, 9.5f);
                // Blasts land 26–52 units ahead of cz and 16–34 units to a random side of the
                // road, leaving a mark through Dunya.I.Iz.
                float pz = cz + Random.Range(26f, 52f);
                Vector3 pp = Dunya.Yere(Dunya.Yol(pz) + (Random.value < 0.5f ? -1f : 1f) * Random.Range(16f, 34f), pz, 0.2f);
                Efekt.I.Patlama(pp, Random.Range(1.3f, 2.0f), true);
                Dunya.I.Iz(pp, 3.2f, 0.7f);
                Ses.Cal("patlama", pp, 0.6f, Random.Range(0.8f, 1.0f), 4);
            }
        }

        // yaprak — cepheyi takip eden vadi akışı
        yaprakT -= dt;
        if (yaprakT <= 0f)
        {
            // One leaf every 0.42 s is about 2.4 per second. With 5–9 s lifetimes that is at most
            // about 21 alive, under the cap of 90.
            yaprakT = 0.42f;
            // Spawns 3–12 units on the -x side of the road, with +x velocity, so leaves drift
            // across it.
            Vector3 p = new Vector3(Dunya.Yol(cz) - 9f + Random.Range(-3f, 6f), 0f, cz + Random.Range(-18f, 22f));
            p.y = Dunya.H(p.x, p.z) + Random.Range(0.4f, 3.2f);
            // About 22% of leaves are larger and pale; the rest blend between two browns and
            // greens.
            bool buyuk = Random.value < 0.22f;
            var emv = new ParticleSystem.EmitParams
            {
                position = p,
                velocity = new Vector3(Random.Range(1.4f, 3f), Random.Range(-0.1f, 0.5f), Random.Range(0.4f, 1.6f)),
                startSize = buyuk ? Random.Range(0.10f, 0.17f) : Random.Range(0.055f, 0.10f),
                startLifetime = Random.Range(5f, 9f),
                startColor = buyuk
                    ? (Color32)new Color(0.72f, 0.70f, 0.64f)
                    : (Color32)Color.Lerp(new Color(0.36f, 0.27f, 0.10f), new Color(0.22f, 0.25f, 0.08f), Random.value),
                rotation3D = new Vector3(Random.value * 360f, Random.value * 360f, Random.value * 360f)
            };
            yaprak.Emit(emv, 1);
        }

        // toz zerreleri
        if (Random.value < dt * 16f)
        {
            Vector3 f = cam.transform.forward;
            // Motes spawn in a box 1.5–7 units in front of the camera, up to ±2.6 to the side and
            // ±3 vertically.
            Vector3 p = cp + f * Random.Range(1.5f, 7f) + cam.transform.right * Random.Range(-2.6f, 2.6f) + cam.transform.up * Random.Range(-3f, 3f);
            var emv = new ParticleSystem.EmitParams
            {
                position = p, velocity = new Vector3(0.25f, 0.05f, 0.12f),
                startSize = Random.Range(0.010f, 0.026f), startLifetime = Random.Range(2.5f, 5f),
                startColor = (Color32)(tema == 2 ? new Color(0.5f, 0.6f, 0.8f, 0.16f) : new Color(1f, 0.9f, 0.7f, 0.30f))
            };
            zerre.Emit(emv, 1);
        }
    }

    /// <summary>
    /// Holds the horizon light created in Kur.
    /// </summary>
    readonly Light[] ufukL = new Light[1];
}
