/*
 * Builds an outdoor scene around a winding road and keeps parts of it updating every frame. Kur
 * runs a fixed build order: lighting, a terrain mesh from the height function H, placed prefabs
 * that also register rectangular obstacles (engeller) and cover points (siperler), a control
 * texture, road and curb meshes, vegetation, and finally colliders. KurSehir instead sets up
 * lighting and hands the rest of the build to SehirDunya. Most placement draws from one seeded
 * System.Random, so the layout repeats, but any added or reordered draw shifts everything placed
 * after it. Tema switches between four lighting presets, and Update fades and uploads the trail
 * texture and draws instanced grass and stone cells.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class Dunya : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently woken instance; the public members here are reached
    /// through it.
    /// </summary>
    public static Dunya I;
    /// <summary>
    /// Oriented rectangles: centre m in xz, unit axis u, half-extent a along u and b across it, and
    /// height h. Entries are addressed by index: Ev hands Yikim the index its house will get,
    /// EngelKapat and EngelYuk write by index, and engelCarp is parallel to this list. Removing or
    /// reordering entries after placement would misalign all three.
    /// </summary>
    public readonly List<Engel> engeller = new();
    /// <summary>
    /// Each entry starts with h = 0. Kur fills h in from Harita.SiperYuk once every obstacle
    /// exists. yon is written as +1 for the low-z side of an object and -1 for its high-z side.
    /// </summary>
    public readonly List<Siper> siperler = new();
    /// <summary>
    /// Material cache keyed by the name given to Yapi or Bitki. The first call with a given name
    /// fixes the material, and later calls with that name get it back whatever other arguments they
    /// pass.
    /// </summary>
    readonly Dictionary<string, Material> malz = new();
    /// <summary>
    /// Circles packed as (x, z, radius, strength). Houses, walls, sandbags and rocks add them, and
    /// KontrolYaz reads them, so they must all be added before KontrolYaz runs.
    /// </summary>
    readonly List<Vector4> toprakLeke = new();
    /// <summary>
    /// Prefab cache that also stores failed loads. A missing model is therefore logged once, and
    /// later lookups return null from the cache without loading again.
    /// </summary>
    readonly Dictionary<string, GameObject> onbellek = new();
    /// <summary>
    /// Fixed seed 11 keeps the layout repeatable. Every R call and rn.Next call consumes a value,
    /// so inserting one anywhere in Koy, Esya or Bitkiler moves every later placement.
    /// </summary>
    System.Random rn = new(11);

    // Alan: (-160..160, -240..240) → 320x480 m
    static readonly Vector2 ALAN0 = new(-160, -240);
    /// <summary>
    /// Together these map world xz onto 0..1 texture space as u = (x - ALAN0.x) / ALANB.x. For
    /// example, x = 0 gives 160/320 = 0.5, and z = -240 gives v = 0.
    /// </summary>
    static readonly Vector2 ALANB = new(320, 480);

    Material zemin, yolM;
    /// <summary>
    /// iz is the trail texture shaders read as _CpIz. kontrol is the control texture built by
    /// KontrolYaz and kept CPU-readable.
    /// </summary>
    Texture2D iz, kontrol;
    /// <summary>
    /// CPU copy of iz, one byte per texel, row-major at index v * IW + u. Iz, IzTemizle and the
    /// fade in Update change this array; the texture sees changes only on upload.
    /// </summary>
    byte[] izVeri;
    /// <summary>
    /// izKirli marks that izVeri changed since the last upload. izT counts down to the next allowed
    /// upload.
    /// </summary>
    bool izKirli;
    float izT;
    const int IW = 512, IH = 768; // 0.625 m hücre — 320x480 alan için

    public Light gunes;
    Volume hacim;
    ColorAdjustments renk;
    Bloom parilti;
    WhiteBalance denge;
    Material gok;
    IsikHacmi isik;
    ReflectionProbe yansima;
    public static bool sehir;
    static readonly Dictionary<string, Texture2D> dokuOn = new();
    static Texture2D duzN;
    static Texture2D beyaz;

    /// <summary>
    /// Settings for one lighting preset. sh holds 27 floats, nine coefficients with three colour
    /// channels interleaved per coefficient, and shK scales them all. hacim is passed unchanged to
    /// the shader global _CpHacim.
    /// </summary>
    class TemaA
    {
        public string hdri;
        public float psi, pitch, rot, pozlama, sisY, sisB, zeminSis;
        public Color gunes, sis, gunesSis, filtre;
        public float guc, gokGuc, beyaz, doy, kontrast;
        public float[] sh;
        public float shK;
        public Vector4 hacim;
    }
    // psi: güneşin azimutu, pitch: yatayla açısı.
    static readonly TemaA[] TEMA =
    {
        new() // gün
        {
            // The array index is the theme number Tema takes. hdri names a texture loaded from
            // Resources/Doku, and rot is written to the skybox _Rotation.
            hdri = "kloofendal_48d_partly_cloudy_puresky", psi = 35, pitch = 40, rot = 269.2f,
            gunes = new Color(1.000f, 0.945f, 0.840f), guc = 2.95f, gokGuc = 1.15f,
            pozlama = 0.3f, sis = new Color(0.55f, 0.64f, 0.72f), sisY = 0.003f, sisB = 34, zeminSis = 0.9f,
            gunesSis = new Color(0.92f, 0.85f, 0.72f), filtre = Color.white, beyaz = 1, doy = 9, kontrast = 9,
            shK = 1.4f,
            hacim = new(0.0016f, 0.07f, 80, 0.45f),
            sh = new[]{0.293f,0.3065f,0.3768f, 0.0672f,0.1207f,0.2552f, -0.067f,-0.086f,-0.1259f,
                -0.0436f,-0.0544f,-0.0762f, -0.0369f,-0.045f,-0.0636f, -0.0557f,-0.0714f,-0.107f,
                -0.0025f,-0.0012f,0.0006f, 0.0313f,0.0378f,0.0533f, -0.0074f,-0.0077f,-0.0105f},
        },
        new() // altın
        {
            hdri = "kloppenheim_06_puresky", psi = 22, pitch = 22, rot = 288.3f,
            gunes = new Color(1.000f, 0.800f, 0.570f), guc = 3.2f, gokGuc = 0.70f,
            pozlama = 0.48f, sis = new Color(0.62f, 0.59f, 0.6f), sisY = 0.0027f, sisB = 34, zeminSis = 0.9f,
            gunesSis = new Color(1.15f, 0.80f, 0.50f), filtre = new Color(1, 0.99f, 0.975f), beyaz = 0, doy = 10, kontrast = 10,
            shK = 0.8f,
            hacim = new(0.0032f, 0.06f, 90, 0.5f),
            sh = new[]{0.4836f,0.5398f,0.6267f, 0.1879f,0.2944f,0.4651f, -0.1772f,-0.1449f,-0.0861f,
                -0.0285f,-0.0277f,-0.0234f, -0.0287f,-0.0317f,-0.0303f, -0.1359f,-0.1245f,-0.0916f,
                0.0423f,0.0396f,0.031f, 0.0451f,0.055f,0.0603f, 0.0258f,0.0239f,0.0165f},
        },
        new() // gece
        {
            hdri = "qwantani_moon_noon_puresky", psi = -24, pitch = 46, rot = 330.5f,
            gunes = new Color(0.58f, 0.74f, 1f), guc = 1.75f, gokGuc = 0.60f,
            pozlama = 0.66f, sis = new Color(0.085f, 0.125f, 0.2f), sisY = 0.0036f, sisB = 30, zeminSis = 1f,
            gunesSis = new Color(0.26f, 0.36f, 0.56f), filtre = new Color(0.97f, 1f, 1.05f), beyaz = -5, doy = 6, kontrast = 8,
            shK = 0.82f,
            hacim = new(0.0028f, 0.08f, 85, 0.45f),
            sh = new[]{0.2003f,0.2214f,0.2523f, -0.0442f,0.0194f,0.1161f, -0.0319f,-0.0458f,-0.0618f,
                0.0141f,0.0214f,0.0293f, 0.0123f,0.019f,0.0272f, -0.0262f,-0.0397f,-0.0567f,
                0.0049f,0.0049f,0.0044f, -0.0092f,-0.0125f,-0.016f, 0.0051f,0.0034f,-0.0003f},
        },
        new() // sisli sabah
        {
            hdri = "kloofendal_misty_morning_puresky", psi = -30, pitch = 33, rot = 341.3f,
            gunes = new Color(1f, 0.930f, 0.800f), guc = 2.70f, gokGuc = 0.66f,
            pozlama = 0.30f, sis = new Color(0.63f, 0.68f, 0.73f), sisY = 0.0052f, sisB = 26, zeminSis = 1.3f,
            gunesSis = new Color(0.92f, 0.90f, 0.84f), filtre = new Color(0.985f, 1f, 1.01f), beyaz = -4, doy = 8, kontrast = 10,
            shK = 0.5f,
            hacim = new(0.0030f, 0.09f, 85, 0.45f),
            sh = new[]{0.6495f,0.6619f,0.7060f, 0.4451f,0.5138f,0.6441f, -0.0306f,-0.0337f,-0.0339f,
                0.0831f,0.0734f,0.0545f, 0.0755f,0.0657f,0.0471f, -0.0217f,-0.0256f,-0.0274f,
                -0.0033f,-0.0077f,-0.0147f, -0.0137f,-0.0144f,-0.0157f, -0.0148f,-0.0263f,-0.045f},
        },
    };

    /// <summary>
    /// Only sets the static instance. Building waits for an explicit Kur or KurSehir call.
    /// </summary>
    void Awake() { I = this; }

    /// <summary>
    /// Alternative build without the terrain path. Arazi, KontrolYaz and IsikBaslat are not called
    /// here, so iz, izVeri and kontrol stay unset on this path.
    /// </summary>
    public void KurSehir()
    {
        isik = gameObject.AddComponent<IsikHacmi>();
        IsikKur();
        // Iz gerekmiyor burada, boş dokuyla kapatıyoruz
        var bos = new Texture2D(1, 1, TextureFormat.R8, false, true);
        bos.SetPixel(0, 0, Color.clear);
        bos.Apply();
        Shader.SetGlobalTexture("_CpIz", bos);
        Shader.SetGlobalFloat("_CpYakinKapali", 1);
        SehirDunya.Kur(this);
        // The theme comes from the -tema argument, defaulting to 1. int.Parse throws on text that
        // is not an integer, and Tema wraps any integer into range.
        Tema(Oyun.Arg("-tema") != null ? int.Parse(Oyun.Arg("-tema")) : 1);
    }

    /// <summary>
    /// The call order is load-bearing. isik must exist before Koy and Bitkiler add boxes and
    /// canopies to it. Arazi creates zemin before KontrolYaz sets its _Kontrol texture. Koy and
    /// Esya fill toprakLeke and engeller before KontrolYaz and Kaldirim read them. KontrolYaz
    /// creates kontrol before Bitkiler and IsikBaslat sample it. Carpisma runs last among the
    /// builders so every obstacle, trees included, gets a collider.
    /// </summary>
    public void Kur()
    {
        isik = gameObject.AddComponent<IsikHacmi>();
        IsikKur();
        Arazi();
        Koy();
        Esya();
        KontrolYaz();
        YolKur();
        Kaldirim();
        Bitkiler();
        Carpisma();
        // Siperlerin yüksekliğini engeller kurulduktan sonra kendisi bulsun
        for (int i = 0; i < siperler.Count; i++)
        {
            var s = siperler[i];
            s.h = Harita.SiperYuk(s.p, s.yon);
            siperler[i] = s;
        }
        Harita.Kur();
        // Records the pose of each direct child as it stands right after building, before
        // Yikim.I.Kur runs. IlkYer later answers from this map. Deeper descendants are not
        // recorded.
        foreach (Transform t in transform) ilkYerler[t.gameObject] = new Pose(t.position, t.rotation);
        Yikim.I.Kur(transform);
        if (Cevre.I) Cevre.I.Kur();
        // Needs kontrol from KontrolYaz and the IsikHacmi added at the start of Kur.
        IsikBaslat();
        // Runs after IsikBaslat because Tema calls isik.Uygula with the theme index.
        Tema(0);
        // Goes through the PH_ branch of Malz, which yields a CepheYapi material keyed and
        // textured by the name with a lower-case ph_ prefix.
        Efekt.I.ParcaMalz(Malz("PH_namaqualand_stones_01"));
    }

    /// <summary>
    /// Returns a new array, so the preset tables in TEMA are never scaled in place.
    /// </summary>
    static float[] Olc(float[] s, float k) { var r = new float[s.Length]; for (int i = 0; i < s.Length; i++) r[i] = s[i] * k; return r; }
    /// <summary>
    /// Uses the same Euler rotation Tema gives the sun light, then negates its forward vector to
    /// point from the ground toward the light. With pitch = 90 the forward vector is straight down,
    /// so the result is straight up.
    /// </summary>
    static Vector3 GunesYon(TemaA t) { return -(Quaternion.Euler(t.pitch, t.psi, 0) * Vector3.forward); }

    //
    // IŞIK ve ATMOSFER
    //

    void IsikKur()
    {
        // GÜNEŞ
        gunes = new GameObject("Gunes").AddComponent<Light>();
        gunes.type = LightType.Directional;
        gunes.shadows = LightShadows.Soft;
        gunes.shadowStrength = 1f;
        gunes.shadowNormalBias = 0.35f;
        gunes.shadowBias = 0.04f;
        // Registering the light as RenderSettings.sun lets the skybox and lighting code pick it as
        // the sun.
        RenderSettings.sun = gunes;

        // GÖKYÜZÜ — panoramik HDRI
        gok = new Material(Shader.Find("Skybox/Panoramic")) { };
        // The float and the keyword both select latitude-longitude mapping: the keyword picks the
        // compiled shader variant and the float mirrors it in the material inspector.
        gok.SetFloat("_Mapping", 1);
        gok.EnableKeyword("_MAPPING_LATITUDE_LONGITUDE_LAYOUT");
        RenderSettings.skybox = gok;

        // Ambient probe'dan gelsin
        RenderSettings.ambientMode = AmbientMode.Custom;
        RenderSettings.defaultReflectionMode = DefaultReflectionMode.Skybox;
        RenderSettings.reflectionIntensity = 0.8f;
        RenderSettings.fog = true;
        RenderSettings.fogMode = FogMode.Exponential;

        // URP VOLUME
        hacim = new GameObject("Hacim").AddComponent<Volume>();
        hacim.isGlobal = true;
        hacim.priority = 10;
        var p = ScriptableObject.CreateInstance<VolumeProfile>();
        hacim.profile = p;

        // ACES tonemapping lets bright HDR sky and sun values roll off instead of clipping.
        p.Add<Tonemapping>(true).mode.Override(TonemappingMode.ACES);
        renk = p.Add<ColorAdjustments>(true);
        parilti = p.Add<Bloom>(true);
        parilti.threshold.Override(1.1f);
        parilti.intensity.Override(0.32f);
        parilti.scatter.Override(0.62f);
        parilti.highQualityFiltering.Override(true);
        var vig = p.Add<Vignette>(true);
        vig.intensity.Override(0.22f);
        vig.smoothness.Override(0.55f);
        denge = p.Add<WhiteBalance>(true);
        var lgg = p.Add<LiftGammaGain>(true);
        // Gölgeleri hafif maviye kaydırıyoruz
        lgg.lift.Override(new Vector4(0.990f, 1.000f, 1.015f, 0));
        lgg.gamma.Override(new Vector4(1f, 1f, 1f, 0.025f));
        lgg.gain.Override(new Vector4(1.000f, 1.000f, 0.985f, 0));

        // Set once here and not touched by Tema, so every theme shares the same wind vector.
        Shader.SetGlobalVector("_CpRuzgar", new Vector4(0.8f, 0.6f, 1.0f, 0));

        // A realtime probe set to ViaScripting renders only when RenderProbe is called, which
        // happens at the end of Tema. Its 400×120×400 box centred 6 m up covers the whole play
        // area.
        var yGo = new GameObject("Yansima");
        yGo.transform.position = new Vector3(0, 6, 0);
        yansima = yGo.AddComponent<ReflectionProbe>();
        yansima.mode = ReflectionProbeMode.Realtime;
        yansima.refreshMode = ReflectionProbeRefreshMode.ViaScripting;
        yansima.timeSlicingMode = ReflectionProbeTimeSlicingMode.AllFacesAtOnce;
        yansima.size = new Vector3(400, 120, 400);
        yansima.resolution = 256;
        yansima.hdr = true;
        yansima.intensity = 1;
        yansima.cullingMask = 1;    // sadece Default katmanı
        yansima.importance = 1;
    }

    public void Tema(int t)
    {
        // Wraps any integer into 0..TEMA.Length-1, negatives included. With four presets, t = -1
        // gives ((-1 % 4) + 4) % 4 = 3, and t = 5 gives 1.
        t = ((t % TEMA.Length) + TEMA.Length) % TEMA.Length;
        var s = TEMA[t];

        // Same rotation that GunesYon inverts, so the light and the data handed to IsikHacmi agree
        // on the sun direction.
        gunes.transform.rotation = Quaternion.Euler(s.pitch, s.psi, 0);
        gunes.color = s.gunes;
        gunes.intensity = s.guc;

        // Loads from Resources on every call. Only D caches textures, and this line does not go
        // through it.
        gok.SetTexture("_MainTex", Resources.Load<Texture>("Doku/" + s.hdri));
        gok.SetFloat("_Exposure", s.gokGuc);
        gok.SetFloat("_Rotation", s.rot);
        gok.SetColor("_Tint", new Color(.5f, .5f, .5f));
        var sh = new SphericalHarmonicsL2();
        // Unpacks the interleaved table: channel c of coefficient l sits at l * 3 + c. For the
        // first preset, coefficient 0 becomes (0.293, 0.3065, 0.3768) × 1.4 = (0.410, 0.429,
        // 0.528).
        for (int c = 0; c < 3; c++)
            for (int l = 0; l < 9; l++)
                sh[c, l] = s.sh[l * 3 + c] * s.shK;
        // Adds a warm term along Vector3.down to the ambient probe. Its strength scales with sun
        // power and with sin(pitch) × 1.5, clamped to 0.5..1. For the first preset, sin 40° × 1.5
        // = 0.964, giving 0.16 × 2.95 × 0.964 ≈ 0.455. For the third, sin 46° × 1.5 clamps to 1,
        // giving 0.16 × 1.75 = 0.28.
        sh.AddDirectionalLight(Vector3.down, new Color(.38f, .32f, .24f) * s.gunes, .16f * s.guc * Mathf.Clamp(Mathf.Sin(s.pitch * Mathf.Deg2Rad) * 1.5f, .5f, 1));
        RenderSettings.ambientProbe = sh;

        RenderSettings.fogColor = s.sis;
        RenderSettings.fogDensity = s.sisY;
        // Packs fog density, sisB, zeminSis and a fixed 0.1 into one vector so shaders get all fog
        // parameters through one global.
        Shader.SetGlobalVector("_CpSisP", new Vector4(s.sisY, s.sisB, s.zeminSis, 0.1f));
        Shader.SetGlobalVector("_CpGunes", s.gunesSis);
        Shader.SetGlobalVector("_CpHacim", s.hacim);

        renk.postExposure.Override(s.pozlama);
        // Oyun.mod == 1 adds 7 to contrast and 5 to saturation on top of the preset values.
        renk.contrast.Override(s.kontrast + (Oyun.mod == 1 ? 7 : 0));
        renk.saturation.Override(s.doy + (Oyun.mod == 1 ? 5 : 0));

        isik.Uygula(t);
        if (Cevre.I) Cevre.I.Tema(t);
        // Preset 2 maps to 1, preset 1 to 0.35, and every other preset to 0.
        Efekt.gece = t == 2 ? 1 : t == 1 ? .35f : 0;
        // Comes last so the probe captures the sky texture, fog and sun that were just set.
        yansima.RenderProbe();
    }

    /// <summary>
    /// Converts every preset up front into IsikHacmi.Tema records: sun direction, sun colour
    /// multiplied by intensity, and SH scaled by shK. It then hands isik a callback that returns a
    /// ground colour for any world xz.
    /// </summary>
    void IsikBaslat()
    {
        var tm = new IsikHacmi.Tema[TEMA.Length];
        for (int i = 0; i < TEMA.Length; i++)
        {
            var s = TEMA[i];
            tm[i] = new IsikHacmi.Tema
            {
                gunesYon = GunesYon(s),
                gunes = new Vector3(s.gunes.r, s.gunes.g, s.gunes.b) * s.guc,
                sh = Olc(s.sh, s.shK)
            };
        }
        // Copies the top mip of kontrol once; the callback then reads this array instead of the
        // texture.
        var kp = kontrol.GetPixels32();
        int kw = kontrol.width, kh = kontrol.height;
        isik.Baslat((x, z) =>
        {
            // World to pixel with clamping. x = 0 maps to (0 + 160) / 320 × 640 = 320. z = 240
            // maps to 960, which clamps to 959.
            int px = Mathf.Clamp((int)((x - ALAN0.x) / ALANB.x * kw), 0, kw - 1);
            int py = Mathf.Clamp((int)((z - ALAN0.y) / ALANB.y * kh), 0, kh - 1);
            var k = kp[py * kw + px];
            // The channels are bytes, so the result is a weighted mix of four fixed colours. The
            // +1 keeps an all-zero pixel from dividing by zero. For example, k = (255, 0, 0, 0)
            // gives t = 256 and a colour of (0.170, 0.155, 0.080) × 255/256.
            float t = k.r + k.g + k.b + k.a + 1;
            // Points within 3.4 m of the road centreline return a fixed road colour in place of
            // the mix.
            bool yol = Mathf.Abs(x - Yol(z)) < 3.4f;
            var ort = (new Vector3(.170f, .155f, .080f) * k.r + new Vector3(.340f, .290f, .215f) * k.g
                + new Vector3(.260f, .235f, .200f) * k.b + new Vector3(.360f, .310f, .240f) * k.a) / t;
            return yol ? new Vector3(.220f, .205f, .185f) : ort;
        }, tm);
    }

    //
    // ARAZİ
    //

    static float G(float x, float z, float s) { return Mathf.PerlinNoise(x * s + 371.3f, z * s + 129.7f) - .5f; }

    /// <summary>
    /// Road centreline x as a function of z. The sum of two sines stays within ±3.4 m. For example,
    /// z = 0 gives 0 + sin(1) × 0.8 ≈ 0.673.
    /// </summary>
    public static float Yol(float z) { return Mathf.Sin(z * .021f) * 2.6f + Mathf.Sin(z * .053f + 1) * .8f; }

    /// <summary>
    /// Terrain height at any world xz. Callers everywhere rely on it matching the meshes, since
    /// Izgara, YolKur and Kaldirim all sample it.
    /// </summary>
    public static float H(float x, float z)
    {
        // With sehir set, the ground is flat at 0 and none of the noise below runs.
        if (sehir) return 0;
        // Three noise octaves at decreasing amplitude: 2.2 m, 0.6 m and 0.14 m.
        float h = G(x, z, .018f) * 2.2f + G(x, z, .06f) * .6f + G(x, z, .21f) * .14f;
        float ax = Mathf.Abs(x), az = Mathf.Abs(z);
        // kx ramps 0→1 as |x| goes from 40 to 86 m, and kz as |z| goes from 132 to 202 m. dis
        // takes the larger of the two, so it measures closeness to the edge of the play area.
        float kx = Mathf.Clamp01((ax - 40) / 46), kz = Mathf.Clamp01((az - 132) / 70);
        float dis = Mathf.Max(kx, kz);
        // Smoothstep removes the kink where the ramp starts and ends.
        dis = dis * dis * (3 - 2 * dis);
        // Interior noise is halved where dis = 0 and scaled by 1.4 where dis = 1.
        h *= .5f + dis * .9f;
        // dag grows linearly past |x| = 46, or past |z| = 140 at one third the rate. It feeds the
        // hills outside the play area.
        float dag = Mathf.Max(0, Mathf.Max(ax - 46, (az - 140) * .34f));
        // 1 - |noise| × k peaks where the noise crosses zero, giving ridge lines. Their added
        // heights are capped at 52 m and 9 m further down.
        float sirt1 = 1 - Mathf.Abs(G(x, z, .0065f)) * 2.6f;
        float sirt2 = 1 - Mathf.Abs(G(x + 90, z, .017f)) * 2.4f;
        h += dis * (dag * .1f + Mathf.Max(0, sirt1) * Mathf.Min(dag * .22f, 52) + Mathf.Max(0, sirt2) * Mathf.Min(dag * .06f, 9));
        float yolU = Mathf.Abs(x - Yol(z));
        // duz is 1 within 3.2 m of the centreline and falls to 0 at 5.4 m, and it is zero at the
        // outer edge. For example, 4.3 m from the road gives 1 - 1.1/2.2 = 0.5.
        float duz = Mathf.Clamp01(1 - (yolU - 3.2f) / 2.2f) * (1 - dis);
        // The road target samples noise at the centreline rather than at x, so the road surface is
        // level across its width and sits 0.1 m lower. Blending is capped at 85%.
        return Mathf.Lerp(h, G(Yol(z), z, .018f) * 2.2f * .5f - .1f, duz * .85f);
    }

    public static Vector3 N(float x, float z)
    {
        // Central differences 0.6 m each way. The y term 1.2 equals the x and z sample spacing, so
        // the vector is the surface normal; flat ground gives (0, 1, 0).
        return new Vector3(H(x - .6f, z) - H(x + .6f, z), 1.2f, H(x, z - .6f) - H(x, z + .6f)).normalized;
    }

    /// <summary>
    /// ek raises the point above the ground; Koy passes a negative ek to sink models.
    /// </summary>
    public static Vector3 Yere(float x, float z, float ek = 0) { return new Vector3(x, H(x, z) + ek, z); }

    // Sıkışık merkez, uzaklaşınca aralık büyüyor
    static float[] Eksen(float yari, float adim, float uzak)
    {
        var ust = new List<float>();
        // Evenly spaced from 0 to yari. The 0.01 slack keeps float accumulation from dropping the
        // last step.
        for (float s = 0; s <= yari + .01f; s += adim) ust.Add(s);
        float a = adim, s2 = yari;
        // Beyond yari each step is 7.5% longer than the previous one until the positions pass
        // uzak. With yari 56, step 1 and uzak 1700, that takes 66 growth steps.
        while (s2 < uzak) { a *= 1.075f; s2 += a; ust.Add(s2); }
        var tam = new List<float>();
        // Mirrors to negative values while skipping index 0, so 0 appears once. Eksen(56, 1, 1700)
        // yields about 245 values.
        for (int i = ust.Count - 1; i > 0; i--) tam.Add(-ust[i]);
        tam.AddRange(ust);
        return tam.ToArray();
    }

    static Mesh Izgara(float[] X, float[] Z, string ad)
    {
        int nx = X.Length, nz = Z.Length;
        var v = new Vector3[nx * nz];
        var n = new Vector3[nx * nz];
        // Two triangles per grid quad, with vertex (i, j) stored at j * nx + i.
        var tri = new int[(nx - 1) * (nz - 1) * 6];
        for (int j = 0; j < nz; j++) for (int i = 0; i < nx; i++)
        {
            v[j * nx + i] = new Vector3(X[i], H(X[i], Z[j]), Z[j]);
            n[j * nx + i] = N(X[i], Z[j]);
        }
        int q = 0;
        for (int j = 0; j < nz - 1; j++) for (int i = 0; i < nx - 1; i++)
        {
            int a = j * nx + i, b = a + nx;
            tri[q++] = a; tri[q++] = b; tri[q++] = a + 1;
            tri[q++] = a + 1; tri[q++] = b; tri[q++] = b + 1;
        }
        // UInt32 indices are required because the terrain grid (about 245 × 435 ≈ 106,000
        // vertices) exceeds the 65,535 limit of 16-bit indices.
        var m = new Mesh { name = ad, indexFormat = IndexFormat.UInt32 };
        // Normals come from N instead of RecalculateNormals, so they match the analytic surface
        // even where the grid is coarse.
        m.vertices = v; m.normals = n; m.triangles = tri;
        m.RecalculateBounds();
        return m;
    }

    void Arazi()
    {
        // Dense 1 m spacing across the play area, coarser further out to 1.7 km.
        var m = Izgara(Eksen(56, 1f, 1700), Eksen(152, 1f, 1700), "arazi");

        zemin = new Material(Resources.Load<Shader>("Shaders/CepheZemin"));
        var zemDoku = new[] { "grass_path_3", "grass_path_2", "rocky_terrain_02", "gravel_ground_01" };
        // Binds four diffuse/normal pairs as _D0.._D3 and _N0.._N3.
        for (int k = 0; k < 4; k++) { zemin.SetTexture("_D" + k, D(zemDoku[k] + "_d")); zemin.SetTexture("_N" + k, D(zemDoku[k] + "_n")); }
        // The same area rectangle the C# side uses, so the shader maps world xz to the control and
        // trail textures identically.
        zemin.SetVector("_Alan", new Vector4(ALAN0.x, ALAN0.y, ALANB.x, ALANB.y));

        var go = new GameObject("Arazi");
        go.transform.SetParent(transform);
        go.AddComponent<MeshFilter>().sharedMesh = m;
        go.AddComponent<MeshRenderer>().sharedMaterial = zemin;

        // The array starts all zero, so the first upload is a blank trail map. Linear R8 without
        // mipmaps and with clamped edges.
        izVeri = new byte[IW * IH];
        iz = new Texture2D(IW, IH, TextureFormat.R8, false, true)
        {
            wrapMode = TextureWrapMode.Clamp
        };
        iz.LoadRawTextureData(izVeri);
        iz.Apply(false);
        Shader.SetGlobalTexture("_CpIz", iz);
    }

    void KontrolYaz()
    {
        // Twice the trail resolution: 640×960 pixels over 320×480 m gives 0.5 m per pixel. Each
        // pixel is sampled at its centre (i + 0.5).
        int w = 640, h = 960;
        var px = new Color32[w * h];
        for (int j = 0; j < h; j++)
        {
            for (int i = 0; i < w; i++)
            {
                float x = ALAN0.x + ALANB.x * (i + .5f) / w, z = ALAN0.y + ALANB.y * (j + .5f) / h;
                float yolU = Mathf.Abs(x - Yol(z));
                // A band around 3.8 m from the centreline: full strength (0.95) within ±0.65 m and
                // gone at ±1.95 m. It fades out as |z| goes from 140 to 165.
                float cep = Mathf.Clamp01(1.5f - Mathf.Abs(yolU - 3.8f) / 1.3f) * 0.95f * Mathf.Clamp01((165 - Mathf.Abs(z)) / 25);
                // Fades out as |z| goes from 62 to 72, and across the road as yolU goes from 9.5
                // to 12.5 m.
                float serit = Mathf.Clamp01((72 - Mathf.Abs(z)) / 10) * Mathf.Clamp01((12.5f - yolU) / 3); // sade kum
                // A wavy band following z = 6 + 5 sin(0.05x). It is full within 0.26 m of that
                // line and reaches zero at 2.86 m.
                float nehir = Mathf.Clamp01(1.1f - Mathf.Abs(z - 6 - Mathf.Sin(x * 0.05f) * 5) / 2.6f) * 0.95f;
                float toz = Mathf.Clamp01((G(x, z, .035f) + G(x, z, .13f) * 0.5f) * 2.2f - 0.05f);
                float l = Mathf.Max(serit * (0.75f + G(x, z, .3f)), nehir);
                // Each circle adds a cone peaking at 2 × strength in its centre. A circle of
                // strength 0.8 gives 1.6 at the centre and 0.8 at half radius before the clamp
                // below. This loop runs for every pixel, so build time grows with the number of
                // circles.
                foreach (var a in toprakLeke)
                {
                    float d2 = (x - a.x) * (x - a.x) + (z - a.y) * (z - a.y);
                    if (d2 < a.z * a.z) l = Mathf.Max(l, (1 - Mathf.Sqrt(d2) / a.z) * 2 * a.w);
                }
                l = Mathf.Clamp01(Mathf.Max(l, toz * 0.8f));
                // Slope weight: 0 where the normal's y is 0.9 or more, reaching 1 at y ≈ 0.757.
                float t = Mathf.Clamp01((0.9f - N(x, z).y) * 7);
                float b = Mathf.Max(cep, serit * Mathf.Clamp01(G(x + 40, z, .09f) * 3));
                // R holds what is left after l, b and t; G is l reduced where b is present; B is
                // slope; A is b.
                px[j * w + i] = new Color(Mathf.Clamp01(1 - l * 0.95f - b - t), l * (1 - b * 0.8f), t, b);
            }
        }
        kontrol = new Texture2D(w, h, TextureFormat.RGBA32, true, true) { wrapMode = TextureWrapMode.Clamp };
        // Generates mipmaps but keeps the texture readable. IsikBaslat and Bitkiler both read its
        // pixels on the CPU after this.
        kontrol.SetPixels32(px); kontrol.Apply(true, false);
        zemin.SetTexture("_Kontrol", kontrol);
    }

    void YolKur()
    {
        // 321 rows, one per metre of z from -160 to 160, each with 17 vertices across.
        const int seg = 320;
        var v = new List<Vector3>(); var n = new List<Vector3>();
        var uv = new List<Vector2>(); var col = new List<Color>(); var tri = new List<int>();
        float kum = 0;
        for (int s = 0; s <= seg; s++)
        {
            float z = -160 + s;                 // yolu Z ekseni boyunca, x = Yol(z)
            float cx = Yol(z), dd = Yol(z + .5f) - Yol(z - .5f);
            // Approximates arc length per 1 m of z as sqrt(1 + dx²). The V coordinate is therefore
            // metres along the curve, so the texture does not stretch in bends.
            if (s > 0) kum += Mathf.Sqrt(1 + dd * dd);
            for (int i = 0; i <= 16; i++)
            {
                // ±3.6 m
                float t = (i / 16f * 2 - 1) * 3.6f;
                float x = cx + t;
                // Crown of 5 cm at the centre falling to 0 at the edges. The whole strip sits 2.5
                // cm above the terrain.
                float kenar = 0.05f * (1 - t * t / (3.6f * 3.6f));
                v.Add(new Vector3(x, H(x, z) + 0.025f + kenar, z));
                // Tilts normals sideways in proportion to t, so the crown also reads in the
                // lighting.
                n.Add((N(x, z) + new Vector3(t * .012f, 0, 0)).normalized);
                uv.Add(new Vector2(t, kum));
                // Red holds distance from the edge: 0.9 at the centre and 0 at ±3.6 m.
                col.Add(new Color((3.6f - Mathf.Abs(t)) / 4, 0, 0));
            }
        }
        for (int s = 0; s < seg; s++) for (int i = 0; i < 16; i++)
        {
            // Vertex (s, i) sits at s × 17 + i, so b is the same column one row further.
            int a = s * 17 + i, b = a + 17;
            tri.Add(a); tri.Add(b); tri.Add(a + 1);
            tri.Add(a + 1); tri.Add(b); tri.Add(b + 1);
        }
        var m = new Mesh { indexFormat = IndexFormat.UInt32 };
        m.SetVertices(v); m.SetNormals(n); m.SetUVs(0, uv); m.SetColors(col); m.SetTriangles(tri, 0);
        m.RecalculateBounds();

        yolM = new Material(Resources.Load<Shader>("Shaders/CepheYol"));
        yolM.SetTexture("_D0", D("asphalt_04_d")); yolM.SetTexture("_N0", D("asphalt_04_n"));
        yolM.SetTexture("_D1", D("gravel_ground_01_d")); yolM.SetTexture("_N1", D("gravel_ground_01_n"));
        yolM.SetVector("_Alan", new Vector4(ALAN0.x, ALAN0.y, ALANB.x, ALANB.y));

        var go = new GameObject("Yol");
        go.transform.SetParent(transform);
        go.AddComponent<MeshFilter>().sharedMesh = m;
        var r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = yolM;
        r.shadowCastingMode = ShadowCastingMode.Off; // zemin zaten alıyor
    }

    //
    // İZ — top-down texture
    //

    // Dünya koordinatlarından iz texeline boya
    public void Iz(Vector3 p, float r, float guc)
    {
        // Converts to texel coordinates. The radius is scaled by 1.15 in texels: r = 1 m gives
        // 1/320 × 512 × 1.15 ≈ 1.84, so k = 3 and a 7×7 window is checked.
        float cu = (p.x - ALAN0.x) / ALANB.x * IW, cv = (p.z - ALAN0.y) / ALANB.y * IH;
        float rad = r / ALANB.x * IW * 1.15f;
        int k = Mathf.CeilToInt(rad) + 1;
        for (int dy = -k; dy <= k; dy++) for (int dx = -k; dx <= k; dx++)
        {
            // Texels outside the map are skipped, so stamps near the border are clipped instead of
            // wrapping.
            int u = (int)cu + dx, v = (int)cv + dy;
            if (u < 0 || v < 0 || u >= IW || v >= IH) continue;
            float dist = Mathf.Sqrt((u - cu) * (u - cu) + (v - cv) * (v - cv)) / rad;
            // Perlin jitter of up to ±0.225 roughens the edge of the stamp.
            dist += (Mathf.PerlinNoise(u * .55f, v * .55f) - .5f) * .45f;
            if (dist > 1) continue;
            dist = Mathf.Max(0, dist);
            int idx = v * IW + u;
            // Adds 200 × guc × (1 - d²) and caps at 255. With guc = 1 the centre gains 200, and a
            // texel at d = 0.5 gains 150.
            izVeri[idx] = (byte)Mathf.Min(255, izVeri[idx] + (int)(200 * guc * (1 - dist * dist)));
        }
        // Only marks the data dirty; Update does the upload.
        izKirli = true;
    }

    public void IzTemizle()
    {
        // Zeroes the CPU copy; the cleared map reaches the GPU on the next throttled upload in
        // Update.
        System.Array.Clear(izVeri, 0, izVeri.Length);
        izKirli = true;
    }

    void Update()
    {
        // With sehir set, there is no trail fade, no upload and no grass drawing.
        if (sehir) return;
        // İz yavaş yavaş siliniyor (saniyede 2 birim)
        izSol -= Time.deltaTime;
        // Runs once per second and lowers each nonzero byte by 2, so a fresh value of 200 fades
        // out in 100 s.
        if (izSol <= 0)
        {
            izSol = 1f;
            bool k = false;
            for (int j = 0; j < izVeri.Length; j++)
                if (izVeri[j] > 0) { izVeri[j] = (byte)(izVeri[j] > 2 ? izVeri[j] - 2 : 0); k = true; }
            if (k) izKirli = true;
        }
        izT -= Time.deltaTime;
        // Uploads at most once every 0.12 s and only when something changed, however often Iz is
        // called in between.
        if (izKirli && izT <= 0)
        {
            izT = .12f;
            izKirli = false;
            iz.LoadRawTextureData(izVeri);
            iz.Apply(false);
        }
        // Runs every frame after the trail work.
        OtCiz();
    }
    /// <summary>
    /// Starts at 0, so the first Update performs a fade pass right away.
    /// </summary>
    float izSol;

    //
    // ŞEHİR
    //

    GameObject Kaynak(string ad)
    {
        // Null results are stored too, so the error for a missing model is logged once.
        if (!onbellek.TryGetValue(ad, out var g))
        {
            g = Resources.Load<GameObject>("Model/" + ad);
            onbellek[ad] = g;
            if (!g) Debug.LogError("model yok " + ad);
        }
        return g;
    }

    /// <summary>
    /// Instantiates under this transform so Kur's pose snapshot and Yikim see it. Returns null when
    /// the prefab is missing.
    /// </summary>
    GameObject Koy(string ad, Vector3 p, float aci, float olcek = 1, bool egim = false, bool golge = true)
    {
        var kaynak = Kaynak(ad);
        if (!kaynak) return null;
        var go = Object.Instantiate(kaynak, transform);
        go.name = ad;
        go.transform.position = p;
        // With egim set, the model first tilts so its up axis matches the ground normal, then yaws
        // by aci around its own up axis.
        go.transform.rotation =
            (egim ? Quaternion.FromToRotation(Vector3.up, N(p.x, p.z)) : Quaternion.identity) *
            Quaternion.Euler(0, aci, 0);
        go.transform.localScale = Vector3.one * olcek;
        foreach (var mr in go.GetComponentsInChildren<MeshRenderer>())
        {
            var mats = mr.sharedMaterials;
            for (int i = 0; i < mats.Length; i++)
                mats[i] = Malz(mats[i] ? mats[i].name : "genel");
            mr.sharedMaterials = mats;
            if (!golge) mr.shadowCastingMode = ShadowCastingMode.Off;
        }
        return go;
    }

    /// <summary>
    /// Places at ground height minus batik, so a positive batik sinks the model into the terrain.
    /// </summary>
    GameObject Koy(string ad, float x, float z, float aci,
                   float olcek = 1, float batik = 0, bool egim = false, bool golge = true) =>
        Koy(ad, Yere(x, z, -batik), aci, olcek, egim, golge);

    void EngelEkle(float x, float z, float aci, float a, float b, float h)
    {
        // Quaternion.Euler(0, aci, 0) maps local x to (cos, 0, -sin), so u is the model's local x
        // axis after Koy rotates it. a then runs along local x and b along local z. For example,
        // aci = 90 gives u = (0, -1).
        float r = aci * Mathf.Deg2Rad;
        engeller.Add(new Engel
        {
            m = new Vector2(x, z), u = new Vector2(Mathf.Cos(r), -Mathf.Sin(r)),
            a = a, b = b, h = h
        });
    }

    void SiperEkle(float x, float z, float yon, bool ayakta) =>
        siperler.Add(new Siper { p = Yere(x, z), yon = yon, ayakta = ayakta });

    void IsikKutu(float x, float z, float aci, float a, float b, float y1, Vector3 duvar, Vector3 cati)
    {
        // Same axis convention as EngelEkle. The box runs from 2 m below the ground at the centre
        // up to y1 above it.
        float r = aci * Mathf.Deg2Rad;
        float taban = H(x, z);
        isik.kutular.Add(new IsikHacmi.Kutu
        {
            cx = x, cz = z, ux = Mathf.Cos(r), uz = -Mathf.Sin(r), a = a, b = b,
            y0 = taban - 2f, y1 = taban + y1, renk = duvar, cati = cati
        });
    }

    /// <summary>
    /// Uniform in [a, b) from the shared generator, so every call moves the sequence on.
    /// </summary>
    float R(float a, float b) { return a + (float)rn.NextDouble() * (b - a); }

    // Yolun yarı genişliği: ortada dar, ±62 m'den sonra 15,5 m'ye açılıyor
    public static float Genislik(float z)
    {
        // Example: z = 0 gives t = 0 and a half width of 7 + 3.6 = 10.6. At z = 68, t = 0.5, which
        // smoothsteps to 0.5, giving about 11.25. From |z| ≥ 74 on, the half width is 15.5.
        float t = Mathf.Clamp01((Mathf.Abs(z) - 62f) / 12f); t = t * t * (3 - 2 * t);
        return Mathf.Lerp(7f + 3.6f * Mathf.Exp(-z * z / 130f), 15.5f, t);
    }

    /// <summary>
    /// s = ±1 picks the side; the façade line sits 1.4 m beyond the road's half width. Example: z =
    /// 0, s = 1 gives 0.673 + 12.0 ≈ 12.67.
    /// </summary>
    float CepheX(float z, int s) { return Yol(z) + s * (Genislik(z) + 1.4f); }

    void Ev(EvT e, float x, float z, float aci, float olc = 1)
    {
        // All houses are sunk 0.3 m so their bases do not float on uneven ground.
        var go = Koy(e.ad, x, z, aci, olc, .3f);

        // Taken before EngelEkle below, so ei is the index this house's obstacle is about to get.
        // Yikim relies on that index.
        int ei = engeller.Count;
        // Only intact, unscaled houses within 20 m of the road get the companion "_y" model and a
        // Yikim registration.
        if (!e.yikik && olc == 1 && Mathf.Abs(x - Yol(z)) < 20)
        {
            var ym = Koy(e.ad + "_y", x, z, aci, 1, .3f);
            Yikim.I.EvEkle(go, e.ad, x, z, aci, e.W, e.D, ei, ym);
        }
        // Footprint padded 0.15 m per side. Height is 3.5 m for yikik types and 6 m otherwise.
        EngelEkle(x, z, aci, (e.W / 2 + 0.15f) * olc, (e.D / 2 + 0.15f) * olc, e.yikik ? 3.5f : 6);
        IsikKutu(x, z, aci, e.W / 2 * olc, e.D / 2 * olc, (e.duvar + e.cati) * olc,
            DUVARR, e.ad == "ev_c" ? TASR : CATIR);
        // The dirt patch radius is 0.85 × the longer side, at strength 0.8.
        toprakLeke.Add(new Vector4(x, z, Mathf.Max(e.W, e.D) * 0.85f, 0.8f));
    }

    static readonly Vector3 DUVARR = new(.58f, .52f, .43f), CATIR = new(.36f, .19f, .13f), TASR = new(.42f, .37f, .30f);

    struct EvT { public string ad; public float W, D, duvar, cati; public bool yikik; }
    /// <summary>
    /// Indexed by the sequences in Koy. Reordering entries changes which house each slot produces.
    /// </summary>
    static readonly EvT[] EVLER =
    {
        new() { ad="ev_a", W=9,  D=7,   duvar=6.25f, cati=1.1f },
        new() { ad="ev_g", W=10, D=7,   duvar=6.25f, cati=1.1f },
        new() { ad="ev_d", W=8,  D=6.5f,duvar=4.2f,  cati=.4f,  yikik=true },
        new() { ad="ev_c", W=11, D=8,   duvar=7.3f,  cati=0 },
        new() { ad="ev_b", W=7,  D=6,   duvar=3.3f,  cati=1 },
        new() { ad="ev_f", W=8,  D=7.5f,duvar=6.25f, cati=1.2f },
        new() { ad="ev_e", W=12, D=7,   duvar=3.3f,  cati=1.1f },
    };

    void Koy()
    {
        // Yolun iki yanındaki ev sıraları
        int[][] sira = { new[]{3, 0, 5, 2, 1, 6, 0, 4}, new[]{1, 4, 3, 0, 2, 5, 6, 0} };
        // s = 0 builds the row on the -x side of the road (yon -1), and s = 1 the +x side. Their
        // starting z values are offset by 3 m.
        for (int s = 0; s < 2; s++)
        {
            int yon = s == 0 ? -1 : 1;
            float z = -66 + s * 3;
            // z steps by half a width before placing and again after. The 40-iteration cap only
            // matters if the steps never reach 64.
            for (int i = 0; z < 64 && i < 40; i++)
            {
                var e = EVLER[sira[s][i % 8]];
                float gen = e.W / 2 + 0.4f;
                z += gen;
                if (z > 66) break;
                // Keeps a gap around z = 6. Any house whose centre falls within gen + 2.2 of it is
                // moved so its near edge sits at 8.4. For example, W = 9 gives gen = 4.9, so
                // centres between 1.1 and 10.9 jump to 13.3.
                if (Mathf.Abs(z - 6) < gen + 2.2f) z = 8.4f + gen;
                float x = CepheX(z, yon) + yon * (e.D / 2 + R(0, 0.9f));
                // ±90 turns the house to face the road; the atan2 term adds the road's heading
                // over 4 m of z, plus up to ±2.5° of jitter.
                float aci = (yon > 0 ? -90 : 90)
                    + Mathf.Atan2(Yol(z + 2) - Yol(z - 2), 4) * Mathf.Rad2Deg + R(-2.5f, 2.5f);
                Ev(e, x, z, aci);

                // Evin iki yanına siper
                float xi = CepheX(z, yon);
                // Cover points at both ends of the frontage, 0.35 m toward the road from the
                // façade line.
                SiperEkle(xi - yon * .35f, z - e.W / 2 - .5f, 1, true);
                SiperEkle(xi - yon * .35f, z + e.W / 2 + .5f, -1, true);

                if (e.yikik)
                {
                    Koy("moloz_a", xi - yon * .6f, z + R(-2, 2), R(0, 360), 1, .05f);
                    EngelEkle(xi - yon * .6f, z, 0, 1.5f, 1.5f, .9f);
                    SiperEkle(xi - yon * .6f, z - 2.1f, 1, false);
                    SiperEkle(xi - yon * .6f, z + 2.1f, -1, false);
                    Koy("moloz_b", xi - yon * 2.6f, z + R(-3, 3), R(0, 360), .8f, .08f);
                }
                var rot = Quaternion.Euler(0, aci, 0);
                // House centre at its sunk height; local offsets rotated by rot turn into world
                // positions from here.
                var fx = Yere(x, z, -.3f);
                // Ön duvara klima
                if (!e.yikik) for (int sa = 0; sa < 2; sa++)
                {
                    // Each of the two units is skipped with 45% chance. The second unit goes up to
                    // 3.9 m on walls taller than 5 m.
                    if (R(0, 1) >= .55f) continue;
                    float yu = e.duvar > 5 && sa == 1 ? 3.9f : 1;
                    var yr = new Vector3(R(-.42f, .42f) * e.W, yu, e.D / 2 + .2f);
                    // Skips units that land within 0.9 m of the centre of the front.
                    if (Mathf.Abs(yr.x) <= .9f) continue;
                    Koy("ph_klima", fx + rot * yr, aci + 180, 1, false, true);
                }
                if (R(0, 1) < .5f)
                {
                    var kr = new Vector3(R(-.4f, .4f) * e.W, 0, e.D / 2 + .55f);
                    string[] esyalar = { "ph_copkutu", "ph_pano", "ph_bank", "ph_coptorba", "ph_tup", "ph_koli" };
                    var kp = fx + rot * kr;
                    // Half of the houses get one prop 0.55 m in front of the façade, turned up to
                    // ±25° from the house angle.
                    Koy(esyalar[rn.Next(esyalar.Length)], Yere(kp.x, kp.z, .02f), aci + R(-25, 25), 1, false, true);
                }

                // Every third house gets a wider gap of 2.6–3.6 m; the others get 0.2–0.9 m.
                z += gen + ((i + 1) % 3 == 0 ? R(2.6f, 3.6f) : R(.2f, .9f));
            }
        }

        // Yoldan uzaktaki evler
        for (int i = 0; i < 16; i++)
        {
            var kalik = EVLER[new[]{0, 5, 4, 1, 6, 3, 0, 5}[i % 8]];
            int yon = i % 2 == 0 ? 1 : -1;
            float z = -66 + i * 8.6f + R(-2, 2);
            float x = Yol(z) + yon * R(26, 31);
            // The R calls for z and x above run before this skip, so skipped slots still advance
            // the generator.
            if (Mathf.Abs(z - 6) < 6) continue;
            Ev(kalik, x, z, (yon > 0 ? -90 : 90) + R(-22, 22));
        }

        // En dıştaki evler
        for (int i = 0; i < 12; i++)
        {
            var kalik = EVLER[i % 7];
            int yon = i % 2 == 0 ? 1 : -1;
            float z = -80 + i * 14 + R(-4, 4);
            float x = Yol(z) + yon * R(41, 50);
            // Outermost houses are placed only as models, with no obstacle, light box or dirt
            // patch.
            Koy(kalik.ad, x, z, R(0, 360), 1, .5f);
        }

        // Kule
        Koy("kule", -27, 84, 0, 1, .4f);
        EngelEkle(-27, 84, 0, 3.2f, 3.2f, 12);
        IsikKutu(-27, 84, 0, 3, 3, 13, TASR, CATIR);

        // SUR
        Koy("ph_surkule",   88, 168,  30, 1.25f, 1.5f);
        Koy("ph_surduvar",  76, 160,  60, 1.25f, 1.0f);
        Koy("ph_surduvar2", 98, 160, -30, 1.25f, 1.0f);
        Koy("ph_surkule",  -96, 205,  80, 1.15f, 2.0f);
        Koy("ph_surduvar", -84, 199,  20, 1.15f, 1.2f);

        // TAŞ DUVARLAR
        var duvIk = new[]
        {
            new float[]{-4.6f, -20, 4}, new float[]{4.8f, -13, -3}, new float[]{-4.8f, 23, 3}, new float[]{4.7f, 31, -4},
            new float[]{ .8f, -72, 0}, new float[]{-9, -78, 3}, new float[]{9, -84, -3},
            new float[]{ -1, 74, 0}, new float[]{-9, 80, 3}, new float[]{9, 86, -4},
            new float[]{-14, -70, 8}, new float[]{14, -72, -6}, new float[]{-14, 72, -8}, new float[]{14, 70, 6},
            new float[]{-6.2f, 5, 0}, new float[]{ 6.4f, -4, 0},
            new float[]{-4.4f, 50, 4}, new float[]{ 4.6f, -49, -4}, new float[]{ 3.6f, 56, 2}, new float[]{-3.8f, -58, 2}
        };
        // Each row is {offset from road x, z, yaw}. Every third wall uses the short model and
        // half-length 1.7 m instead of 3.
        for (int i = 0; i < duvIk.Length; i++)
        {
            var p = duvIk[i];
            bool kisa = i % 3 == 2;
            string ad = kisa ? "tasduvar_b" : "tasduvar";
            float b = kisa ? 1.7f : 3f;
            float x = p[0] + Yol(p[1]);
            Koy(ad, x, p[1], p[2], 1, .1f);
            EngelEkle(x, p[1], p[2], b + .05f, .36f, 1.2f);
            toprakLeke.Add(new Vector4(x, p[1], 3.4f, .7f));
            // Three pairs of cover points spaced 0.62 × half-length along the wall, each 0.95 m in
            // front of and behind it.
            for (int k = -1; k <= 1; k++)
            {
                var d = k * b * .62f;
                SiperEkle(x + d, p[1] - .95f, 1, false);
                SiperEkle(x + d, p[1] + .95f, -1, false);
            }
        }

        // KUM TORBASI
        var kt = new[]
        {
            new float[]{-2.6f, -30, 1}, new float[]{3.2f, -38, 0}, new float[]{2.6f, -8, 1}, new float[]{-2.8f, 14, 1},
            new float[]{3.2f, 39, 0}, new float[]{-3.2f, 45, 1}, new float[]{5.4f, -26, 2}, new float[]{-5.6f, -40, 2},
            new float[]{5.6f, 20, 2}, new float[]{-5.4f, 34, 2}, new float[]{0, -64, 1}, new float[]{.5f, 65, 1},
            new float[]{-5f, -92, 1}, new float[]{5, -96, 0}, new float[]{-5, 94, 1}, new float[]{5, 98, 0},
            new float[]{-12, -95, 0}, new float[]{12, -91, 1}, new float[]{-12, 91, 0}, new float[]{12, 96, 1}
        };
        foreach (var p in kt)
        {
            float x = p[0] + Yol(p[1]);
            // Type-1 bags on the +z half turn 180°.
            float aci = R(-8, 8) + (p[2] == 1 && p[1] > 0 ? 180 : 0);
            Koy(p[2] == 2 ? "kumtorbasi_c" : p[2] == 1 ? "kumtorbasi_b" : "kumtorbasi", x, p[1], aci, 1, .05f);
            // Half-length per type; it sizes both the obstacle and the spacing of the cover
            // points.
            float gen = p[2] == 2 ? 1.15f : p[2] == 1 ? 1.9f : 1.65f;
            EngelEkle(x, p[1], aci, gen, .32f, .9f);
            for (int i = -1; i <= 1; i += 2)
            {
                SiperEkle(x + i * gen * .5f, p[1] - .9f, 1, false);
                SiperEkle(x + i * gen * .5f, p[1] + .9f, -1, false);
            }
            toprakLeke.Add(new Vector4(x, p[1], 3.2f, 1f));
        }

        // Kirpi engelleri
        foreach (float hz in new[] { -54f, -18f, 26f, 58f })
            for (int i = -1; i <= 1; i += 2)
            {
                // Each of the four z positions gets one item on each side, 4.2–5.4 m off the
                // centreline.
                float hx = Yol(hz) + i * R(4.2f, 5.4f), hy = hz + R(-1, 1);
                Koy("kirpi", hx, hy, KirpiAci() + R(-9, 9), 1, .05f);
                EngelEkle(hx, hy, 0, .6f, .6f, 1);
            }

        // DİKENLİ TEL
        foreach (var p in new[] {
            new[]{-10f, -66, 8f}, new[]{10f, -67, -8f}, new[]{-10f, 67, -6f}, new[]{10f, 66, 8f},
            new[]{-15f, -88, 0f}, new[]{15f, 88, 0f} })
        {
            Koy("dikenli", p[0] + Yol(p[1]), p[1], p[2], 1, .02f);
            EngelEkle(p[0] + Yol(p[1]), p[1], p[2], 2.5f, .4f, .9f);
        }

        // HESCO
        foreach (float az in new[] { -104f, 104f })
            for (int x = -2; x <= 2; x++)
            {
                if (x == 0) continue;
                float px = Yol(az) + x * 5.2f;
                Koy("hesco", px, az, 0, 1, .05f);
                EngelEkle(px, az, 0, 1.7f, .6f, 1.3f);
                IsikKutu(px, az, 0, 1.6f, .55f, 1.3f, TASR, TASR);
            }

        // ELEKTRİK DİREKLERİ ve teller
        Vector3[] dt = null;
        for (int i = 0; i < 12; i++)
        {
            // 12 poles every 21 m from z = -118 to 113, set 0.95 m beyond the road edge.
            float z = -118 + i * 21;
            float x = Yol(z) + Genislik(z) + .95f;
            Koy("direk", x, z, 90, 1, .1f, egim: false);
            EngelEkle(x, z, 0, 0.2f, .2f, 6);

            var ust = Yere(x, z, -.1f);
            var pin = new Vector3[5];
            // Four pins at 7.44 m spread 1.7 m across x, plus a fifth lower pin offset 0.3 m.
            for (int c = 0; c < 4; c++) pin[c] = ust + new Vector3(0, 7.44f, 0) + new Vector3((c / 3f - .5f) * 1.7f, 0, 0);
            pin[4] = ust + new Vector3(.3f, 6.70f, 0);
            // The first pole has no predecessor. Each later pole connects matching pins to the
            // previous pole with a random sag.
            if (dt != null)
                for (int c = 0; c < 5; c++) Tel(dt[c], pin[c], R(.5f, .9f));
            dt = pin;
        }

        // ÇAMAŞIR
        foreach (var p in new[] { new[]{-1f, -36}, new[]{ 1f, 49}, new[]{ 1f, -8}, new[]{-1f, 22} })
        {
            float edge = Yol(p[1]) + p[0] * (Genislik(p[1]) + 5.2f);
            // Placed 5.2 m beyond the road edge and raised 0.5 m above the ground, then narrowed
            // to 0.62 on local x.
            Koy("camasir", new Vector3(edge, H(edge, p[1]) + .5f, p[1]), 90 + R(-14, 14)).transform.localScale = new Vector3(.62f, 1, 1);
        }
    }

    /// <summary>
    /// NaN marks "not yet computed".
    /// </summary>
    float kirpiA = float.NaN;

    // Kirpi modelinin en yüksek ucuna göre açı
    float KirpiAci()
    {
        // Computed once from the prefab asset. It finds the highest vertex in the prefab's own
        // space and returns 60° minus that vertex's horizontal bearing.
        if (float.IsNaN(kirpiA))
        {
            float top = -9; kirpiA = 0;
            foreach (var f in Kaynak("kirpi").GetComponentsInChildren<MeshFilter>())
                foreach (var vv in f.sharedMesh.vertices)
                {
                    var d = f.transform.localToWorldMatrix.MultiplyPoint3x4(vv);
                    if (d.y > top) { top = d.y; kirpiA = 60 - Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg; }
                }
        }
        return kirpiA;
    }

    Material telM;

    void Tel(Vector3 a, Vector3 b, float sark)
    {
        // One material shared by every wire.
        if (!telM) telM = Malz("demir");
        var v = new List<Vector3>(); var tri = new List<int>(); var nrm = new List<Vector3>();
        const int seg = 12;
        for (int i = 0; i <= seg; i++)
        {
            float t = i / (float)seg;
            var p = Vector3.Lerp(a, b, t);
            // Parabolic sag: the offset is sark × 4t(1 - t), which is 0 at both ends and equals
            // sark at mid-span.
            p.y -= sark * 4 * t * (1 - t);   // sarkma
            // Four points per sample, 1.4 cm above, below, right and left of the curve.
            v.Add(p + Vector3.up * .014f); v.Add(p - Vector3.up * .014f);
            v.Add(p + Vector3.right * .014f); v.Add(p - Vector3.right * .014f);
            for (int k = 0; k < 4; k++) nrm.Add(Vector3.up);
        }
        for (int i = 0; i < seg; i++) for (int k = 0; k < 2; k++)
        {
            int s = i * 4 + k * 2;
            // For each segment, one vertical and one horizontal strip, each listed in both
            // windings so they show from either side.
            tri.AddRange(new[] { s, s + 4, s + 1, s + 1, s + 4, s + 5, s, s + 1, s + 4, s + 1, s + 5, s + 4 });
        }
        var m = new Mesh(); m.SetVertices(v); m.SetNormals(nrm); m.SetTriangles(tri, 0); m.RecalculateBounds();
        var go = new GameObject("tel"); go.transform.SetParent(transform);
        go.AddComponent<MeshFilter>().sharedMesh = m;
        var r = go.AddComponent<MeshRenderer>(); r.sharedMaterial = telM;
        r.shadowCastingMode = ShadowCastingMode.Off;
    }

    //
    // KALDIRIM: üst plakalar + dış yan yüz + üst pah
    //
    void Kaldirim()
    {
        var vs = new List<Vector3>(); var ns = new List<Vector3>();
        var us = new List<Vector2>(); var cs = new List<Color>(); var tri = new List<int>();
        // A separate generator with seed 4 keeps curb randomness from moving placements that use
        // rn.
        var r2 = new System.Random(4);
        float r(float a, float b) { return a + (float)r2.NextDouble() * (b - a); }

        void Dort(Vector3 a, Vector3 b, Vector3 c2, Vector3 d, Color k)
        {
            int i = vs.Count;
            vs.Add(a); vs.Add(b); vs.Add(c2); vs.Add(d);
            // Flat normal from two edges. The winding of a, b, c2 and d decides which way it
            // faces, and the callers below flip the corner order per side.
            var nm = Vector3.Cross(b - a, d - a).normalized;
            for (int q = 0; q < 4; q++) { ns.Add(nm); cs.Add(k); }
            // UV düzlem yönünden: yatay ya da dikey
            bool top = Mathf.Abs(nm.y) > .5f;
            // Planar UVs: xz for faces that point mostly up, and (z + x, y) for the others.
            foreach (var v in new[] { a, b, c2, d }) us.Add(top ? new Vector2(v.x, v.z) : new Vector2(v.z + v.x, v.y));
            tri.AddRange(new[] { i, i + 1, i + 2, i, i + 2, i + 3 });
        }

        for (int i = -1; i <= 1; i += 2)
        {
            var c = 1.35f;
            // Each slab is 0.775 m long on a 0.8 m pitch, leaving hairline gaps. The gap around z
            // = 6 matches the one left in the house rows.
            for (float z = -62; z < 62; z += .8f)
            {
                if (Mathf.Abs(z - 6) < 3.2f) continue;
                // x is 1.35 m from the façade line toward the road.
                var x = CepheX(z, i) - i * c;
                // Slabs are skipped where a low obstacle (h ≤ 2.5) already stands.
                if (AlcakCakis(x, z)) continue;
                // %3 eksik plaka
                if (r(0, 1) < 0.03f) continue;
                // Slab tops sit 13 cm above the ground at the slab's start, with up to ±0.8 cm of
                // jitter.
                float e = H(x, z) + .13f + r(-.008f, .008f);
                // Üst plakalar
                for (int j = 0; j < 2; j++)
                {
                    // Two slabs across, each 0.765 m wide on a 0.78 m pitch, stepping away from
                    // the road.
                    float x0 = x + i * j * .78f, x1 = x0 + i * .765f;
                    var t = r(.82f, 1.12f);
                    // RGB carries a tint; alpha is 0.85 on the second slab and 1 on the first.
                    var k = new Color(t, t * r(.97f, 1f), t * r(.93f, 1f), j == 1 ? 0.85f : 1f);
                    float on = r(-.008f, .008f), arka = r(-.008f, .008f);
                    var a = new Vector3(x0, e + on, z + .01f);
                    var b = new Vector3(x0, e + arka, z + .785f);
                    var c4 = new Vector3(x1, e + arka + .010f, z + .785f);
                    var d = new Vector3(x1, e + on + .010f, z + .01f);
                    Dort(i > 0 ? a : d, i > 0 ? b : c4, i > 0 ? c4 : b, i > 0 ? d : a, k);
                }
                // Yan yüz
                var bas = H(x, z) - .10f;
                float gri = r(.78f, 1.05f); var g = new Color(gri, gri, gri * .97f, .95f);
                // The side face stands 0.16 m road-side of the slabs and runs from 10 cm below the
                // ground to just under the bevel.
                float x2 = x - i * .16f, y2 = e + .015f;
                var P = new[] { new Vector3(x2, bas, z + .01f), new Vector3(x2, bas, z + .79f),
                                new Vector3(x2, y2 - .02f, z + .79f), new Vector3(x2, y2 - .02f, z + .01f) };
                if (i > 0) Dort(P[0], P[3], P[2], P[1], g); else Dort(P[1], P[2], P[3], P[0], g);
                // Üst pah
                var K = new[] { new Vector3(x2, y2 - .02f, z + .01f),
                                new Vector3(x2, y2 - .02f, z + .79f),
                                new Vector3(x - i * .01f, y2, z + .79f),
                                new Vector3(x - i * .01f, y2, z + .01f) };
                if (i > 0) Dort(K[0], K[1], K[2], K[3], g); else Dort(K[3], K[2], K[1], K[0], g);
            }
        }

        var m = new Mesh { indexFormat = IndexFormat.UInt32 };
        m.SetVertices(vs); m.SetNormals(ns); m.SetUVs(0, us); m.SetColors(cs); m.SetTriangles(tri, 0);
        // Tangents are recalculated because the kaldirim material uses normal maps and the UVs
        // here are generated.
        m.RecalculateTangents(); m.RecalculateBounds();
        var go = new GameObject("Kaldirim");
        go.transform.SetParent(transform);
        go.AddComponent<MeshFilter>().sharedMesh = m;
        go.AddComponent<MeshRenderer>().sharedMaterial = Malz("kaldirim");
    }

    bool AlcakCakis(float x, float z)
    {
        foreach (var e in engeller)
        {
            // Only obstacles up to 2.5 m tall count here.
            if (e.h > 2.5f) continue;
            var d = new Vector2(x - e.m.x, z - e.m.y);
            // Projects the offset onto the rectangle's axes and tests each half-extent plus a 0.2
            // m margin.
            if (Mathf.Abs(d.x * e.u.x + d.y * e.u.y) < e.a + .2f && Mathf.Abs(-d.x * e.u.y + d.y * e.u.x) < e.b + .2f) return true;
        }
        return false;
    }

    //
    // EŞYA
    //

    void Esya()
    {
        // KAYA
        string[] kaya = { "ph_kaya1", "ph_kaya2", "ph_kaya3", "ph_kaya4" };
        float[] kRad = { .75f, .9f, 1.2f, 1.15f };
        // 110 attempts; rejected attempts still consume random values.
        for (int i = 0; i < 110; i++)
        {
            float z = R(-128, 128);
            float x = (rn.Next(2) == 0 ? 1 : -1) * R(5, 55);
            if (Cakis(x, z, 1.6f) || Mathf.Abs(x - Yol(z)) < 4.6f) continue;
            // Keeps rocks more than 10 m from the road inside |z| < 64.
            if (Mathf.Abs(z) < 64 && Mathf.Abs(x - Yol(z)) < 10) continue;
            int k = rn.Next(4);
            float olc = R(.40f, 1.05f);
            // Rocks more than 30 m out are scaled up 1.7×.
            if (Mathf.Abs(x) > 30) olc *= 1.7f;
            Koy(kaya[k], x, z, R(0, 360), olc, .14f * olc, true);
            float r = kRad[k] * olc;
            toprakLeke.Add(new Vector4(x, z, r * 2, .6f));
            // Sadece yola yakın kayalar engel
            if (Mathf.Abs(x) < 24)
            {
                EngelEkle(x, z, 0, r, r, 1.1f);
                SiperEkle(x, z - r - .5f, 1, false);
                SiperEkle(x, z + r + .5f, -1, false);
            }
        }

        // ARAÇ
        foreach (var g in new[] { new[]{-4.9f, -23f, 8f}, new[]{5f, 19f, 188f}, new[]{-4.9f, 41f, 174f}, new[]{4.9f, -45f, 5f}, new[]{-7.8f, -3f, 64f} })
        {
            float x = g[0] + Yol(g[1]);
            Koy("ph_arabaortu", x, g[1], g[2], 1f, .02f);
            EngelEkle(x, g[1], g[2], 1f, 2.25f, 1.4f);
            IsikKutu(x, g[1], g[2], .9f, 2.1f, 1.3f, new Vector3(.40f, .38f, .34f), new Vector3(.40f, .38f, .34f));
            SiperEkle(x, g[1] - 2.8f, 1, false);
            SiperEkle(x, g[1] + 2.8f, -1, false);
        }

        // DAĞINIK MÜHİMMAT VE SAVAŞ ARTIĞI
        string[] esyalar = { "ph_askersandik", "ph_askersandik2", "ph_varil1", "ph_varil2", "ph_sandik1", "ph_sandik2",
            "ph_bidon", "ph_cephane", "ph_lastik", "ph_jant", "ph_cimento", "ph_koli", "ph_fici", "ph_ficiparca" };
        for (int i = 0; i < 90; i++)
        {
            // x is placed 4.3 m to half-width - 0.4 m from the centreline on a random side.
            float z = R(-104, 104), g = Genislik(z);
            float x = Yol(z) + (rn.Next(2) == 0 ? 1 : -1) * R(4.3f, g - .4f);
            if (Cakis(x, z, .7f)) continue;
            int k = rn.Next(esyalar.Length);
            Koy(esyalar[k], x, z, R(0, 360), 1, 0, true);
            // Radius by index: 0–1 get 0.7, 2–3 get 0.32, 4–5 get 0.5, and the rest 0.25. Only
            // indices below 6 and index 12 get obstacles.
            float r = k < 2 ? .7f : k < 4 ? .32f : k < 6 ? .5f : .25f;
            if (k < 6 || k == 12) EngelEkle(x, z, 0, r, r, .6f);
            // Indices 2 and 3 get two more of the same model 0.62 m away in random directions.
            if (k == 2 || k == 3)
                for (int c = 0; c < 2; c++)
                {
                    float ax = R(0, 6.28f);
                    Koy(esyalar[k], x + Mathf.Cos(ax) * .62f, z + Mathf.Sin(ax) * .62f, R(0, 360));
                }
        }

        // Yol uçlarında sandık yığınları
        foreach (float az in new[] { -99f, 99f })
            for (int q = 0; q < 16; q++)
            {
                float x = Yol(az) + R(-12, 12), z = az + R(-4, 4);
                if (Cakis(x, z, .8f) || Mathf.Abs(x - Yol(z)) < 3.5f) continue;
                string[] sandik = { "ph_askersandik", "ph_askersandik2", "ph_sandik2", "ph_varil1", "ph_bidon" };
                int k = rn.Next(5);
                Koy(sandik[k], x, z, R(0, 360));
                // For the first three kinds, a second copy of the first model is stacked on top,
                // at 0.46 m for kind 0 and 0.3 m otherwise.
                if (k < 3) Koy(sandik[0], Yere(x, z, k == 0 ? .46f : .3f), R(0, 360), 1, false, true);
                EngelEkle(x, z, 0, .7f, .7f, .8f);
            }

        // BARİYER
        foreach (float bz in new[] { -26f, 2f, 27f, -66f, 67f })
            for (int k = -1; k <= 1; k += 2)
            {
                // Each of the five z positions gets a pair on each side, offset 2.3 m in x and
                // staggered 1.3 m in z.
                var x = Yol(bz) + k * 2.3f;
                var z = bz + k * 1.3f;
                for (int i = 0; i < 2; i++)
                    Koy("ph_bariyer", x + (i - .5f) * 1.72f, z + R(-.15f, .15f), R(-8, 8), 1.12f, .02f);
                EngelEkle(x, z, 0, 1.7f, .4f, .9f);
                for (int i = -1; i <= 1; i += 2)
                {
                    SiperEkle(x + i * .8f, z - .95f, 1, false);
                    SiperEkle(x + i * .8f, z + .95f, -1, false);
                }
            }

        // ENKAZ
        foreach (var p in new[] {
            new[]{-5.6f, -14f},
            new[]{ 5.5f,  9f},
            new[]{-5.2f, 57f},
            new[]{ 5.2f, -60f} })
        {
            float x = p[0] + Yol(p[1]);
            Koy("moloz_b", x, p[1], R(0, 360), 1, .06f);
            EngelEkle(x, p[1], 0, 1.0f, 1.0f, .7f);
            SiperEkle(x, p[1] - 1.5f, 1, false);
            SiperEkle(x, p[1] + 1.5f, -1, false);
        }
    }

    /// <summary>
    /// Tests against each rectangle grown by r on every side, with square corners. An obstacle
    /// shrunk by EngelKapat still catches points within about r of its centre.
    /// </summary>
    public bool Cakis(float x, float z, float r)
    {
        foreach (var e in engeller)
        {
            var d = new Vector2(x - e.m.x, z - e.m.y);
            float u = Mathf.Abs(d.x * e.u.x + d.y * e.u.y), v = Mathf.Abs(-d.x * e.u.y + d.y * e.u.x);
            if (u < e.a + r && v < e.b + r) return true;
        }
        return false;
    }

    // Noktayı, yüksekliği hEn'den az olmayan engellerin dışına itiyor
    public bool Cik(ref float x, ref float z, float r, float hEn = 0)
    {
        bool d = false;
        for (int i = 0; i < engeller.Count; i++)
        {
            var e = engeller[i];
            // With hEn > 0, obstacles disabled by EngelKapat (h = 0) are ignored.
            if (e.h < hEn) continue;
            float dx = x - e.m.x, dz = z - e.m.y;
            float A = e.a + e.b + r;
            if (dx > A || dx < -A || dz > A || dz < -A) continue;
            float u = dx * e.u.x + dz * e.u.y;
            float v = -dx * e.u.y + dz * e.u.x;
            float OA = e.a + r - Mathf.Abs(u), OB = e.b + r - Mathf.Abs(v);
            if (OA <= 0 || OB <= 0) continue;
            // Example: a = 1, b = 2, r = 0.5 and a point at u = 0.9, v = 0. OA = 0.6 is less than
            // OB = 2.5, so u moves to 1.5. Unity's Mathf.Sign returns 1 for 0, so a point exactly
            // on the axis is pushed to the positive side.
            if (OA < OB) u += Mathf.Sign(u) * OA;
            else v += Mathf.Sign(v) * OB;
            // Rotates back from rectangle axes to world xz with the inverse of the projection
            // above.
            x = e.m.x + u * e.u.x - v * e.u.y;
            z = e.m.y + u * e.u.y + v * e.u.x;
            d = true;
        }
        return d;
    }

    readonly Dictionary<GameObject, Pose> ilkYerler = new();
    /// <summary>
    /// Returns null for objects that were not direct children when Kur took its snapshot.
    /// </summary>
    public Pose? IlkYer(GameObject g)
    { return ilkYerler.TryGetValue(g, out var p) ? p : null; }

    public Material MalzAl(string ad) => Malz(ad);
    public GameObject KoyDis(string ad, Vector3 p, float aci, float o) => Koy(ad, p, aci, o);

    public void EngelKapat(int i, bool kapat, Engel ilk = default)
    {
        // Disabling shrinks the rectangle to 1 mm and sets its height to 0 instead of removing it,
        // so indices stay valid. Re-enabling writes ilk back, and the default is an all-zero
        // Engel.
        if (kapat)
        {
            var e = engeller[i];
            e.a = e.b = 0.001f;
            e.h = 0;
            engeller[i] = e;
        }
        else engeller[i] = ilk;
        // engelCarp is null before Carpisma, and its entries are null for obstacles with |m.x| >
        // 36.
        if (engelCarp != null && engelCarp[i]) engelCarp[i].enabled = !kapat;
    }

    /// <summary>
    /// Only the list entry changes; the box collider keeps the size Carpisma gave it.
    /// </summary>
    public void EngelYuk(int i, float h)
    {
        var e = engeller[i];
        e.h = h;
        engeller[i] = e;
    }

    BoxCollider[] engelCarp;

    void Carpisma()
    {
        // A 2 m grid over x from -34 to 34 and z from -124 to 124 (35 × 125 vertices), coarser
        // than the visible terrain.
        var xs = new List<float>(); for (float x = -34; x <= 34; x += 2) xs.Add(x);
        var zs = new List<float>(); for (float z = -124; z <= 124; z += 2) zs.Add(z);
        var cm = Izgara(xs.ToArray(), zs.ToArray(), "carp");
        var zg = new GameObject("carp");
        zg.transform.SetParent(transform);
        zg.AddComponent<MeshCollider>().sharedMesh = cm;

        engelCarp = new BoxCollider[engeller.Count];
        for (int i = 0; i < engeller.Count; i++)
        {
            var e = engeller[i];
            // Obstacles more than 36 m out get no collider; their engelCarp slot stays null.
            if (Mathf.Abs(e.m.x) > 36) continue;
            var go = new GameObject("k");
            go.transform.SetParent(zg.transform);
            // The centre sits at ground + h/2 - 0.3, and the box's half height is h/2 + 0.3. The
            // box therefore runs from 0.6 m below the ground to h above it.
            go.transform.position = Yere(e.m.x, e.m.y, e.h * .5f - .3f);
            // With u = (cos r, -sin r), atan2(-u.y, u.x) gives back r, the original yaw.
            go.transform.rotation = Quaternion.Euler(0, Mathf.Atan2(-e.u.y, e.u.x) * Mathf.Rad2Deg, 0);
            var bc = go.AddComponent<BoxCollider>();
            bc.size = new Vector3(e.a * 2, e.h + .6f, e.b * 2);
            engelCarp[i] = bc;
        }

        // Turns off collisions between objects on the layer Bez.KATMAN.
        Physics.IgnoreLayerCollision(Bez.KATMAN, Bez.KATMAN, true);
    }

    //
    // OT ve TAŞ — hücrelere bölünmüş instanced çizim
    //
    Mesh[] otMesh;
    /// <summary>
    /// Three mesh levels per grass type; OtCiz picks one by distance.
    /// </summary>
    Mesh[,] otKademe;       // ot kümeleri, 3 kademe
    Material[] otMalz;
    const int OTT = 8; // 0-3 ot, 4-7 taş
    /// <summary>
    /// Grass cells farther than otUzak + 14 m from the camera are not drawn.
    /// </summary>
    public static float otUzak = 70f;
    public static bool otGolge = true;
    /// <summary>
    /// a and b are half-extents along u and across it; m is the centre in xz.
    /// </summary>
    public struct Engel { public Vector2 m, u; public float a, b, h; }
    public struct Siper { public Vector3 p; public float yon, h; public bool ayakta, yok; }

    /// <summary>
    /// Single entry point for materials by name. Koy routes every prefab slot through it, so a name
    /// matching no case or prefix falls through to the grey genel material.
    /// </summary>
    public Material Malz(string ham)
    {
        // .001/.002/.003 varyantı malzemeyi ayırmıyor
        string ad = ham;
        int nokta = ad.LastIndexOf('.');
        // Strips a numbered suffix: the last dot must sit within the final four characters and not
        // at position 0. For example, "duvar1.002" has its dot at index 6 of 10 and becomes
        // "duvar1".
        if (nokta > 0 && nokta >= ad.Length - 4) ad = ad.Substring(0, nokta);
        ad = ad.Trim();
        switch (ad)
        {
            // DUVAR
            case "duvar1": return Alt(Yapi("duvar1", "worn_plaster_wall", new Color(1.120f,1.040f,0.900f), .42f,.8f,1,1),
                "rustic_stone_wall_02", .22f, .30f, .5f);
            case "duvar2": return Alt(Yapi("duvar2", "white_plaster_rough_01", new Color(1.380f,1.280f,1.120f), .4f,.8f,1,1),
                "stone_wall_04", .24f, .30f, .5f);
            case "duvar3": return Alt(Yapi("duvar3", "yellow_plaster", new Color(1.160f,1.020f,0.840f), .42f,.8f,1,1),
                "damaged_plaster", .20f, .34f, .45f);
            case "duvar5": return Alt(Yapi("duvar5", "dirty_concrete", new Color(1.060f,1.020f,0.960f), .3f,.75f,1,1),
                "damaged_plaster", .16f, .30f, .45f);

            // These three cases write _AO = 0 onto the cached material on every lookup.
            case "asfalt": var ast = Yapi("asfalt", "asphalt_04", new Color(.86f,.84f,.82f), .22f, 0); ast.SetFloat("_AO",0); return ast;
            case "avlu":   var avu = Yapi("avlu", "gravel_ground_01", new Color(.98f,.92f,.82f), .3f, 0); avu.SetFloat("_AO",0); return avu;
            case "kaldirim2": var kld = Yapi("kaldirim2", "dirty_concrete", new Color(1f,.96f,.88f), .45f, 0); kld.SetFloat("_AO",0); return kld;
            case "duvar4": return Alt(Yapi("duvar4", "rough_plaster_broken", new Color(1.100f,0.960f,0.840f), .4f,.8f,1,1),
                "rustic_stone_wall", .18f, .30f, .5f);

            case "icduvar": return Alt(Yapi("icduvar", "plaster_stone_wall_01", new Color(.95f,.92f,.86f), .5f,.5f),
                "damaged_plaster", .55f, .2f, .5f);
            case "kiremit": var kr = Yapi("kiremit", "dirty_concrete", new Color(.86f,.50f,.36f), .9f, 0); kr.SetFloat("_Smooth",.55f); kr.SetFloat("_Bump",.8f); return kr;
            case "tas":     return Yapi("tas", "yellow_stone_wall", new Color(.86f,.86f,.84f), .55f, .55f);
            case "orgutas": return Yapi("orgutas", "rustic_stone_wall", new Color(1.120f,1.060f,0.980f), .8f, .45f);

            case "ahsap": return Yapi("ahsap", "brown_planks_05", new Color(.8f,.68f,.56f), .9f, .2f);
            case "dograma": return Yapi("dograma", "brown_planks_05", new Color(.62f,.44f,.30f), 1.1f, .1f);
            case "kapi": return Alt(Yapi("kapi", "brown_planks_05", new Color(.34f,.5f,.56f), .8f,.5f,1,1),
                "brown_planks_05", .35f, 0, .9f);
            case "kepenk": return Alt(Yapi("kepenk", "brown_planks_05", new Color(.28f,.56f,.66f), 1.1f, .2f,1,1),
                "brown_planks_05", .30f, 0, .9f);

            case "demir": return Yapi("demir", "green_metal_rust", new Color(.100f,.0950f,.09f), 1f, .1f);
            case "paslidemir": return Yapi("paslidemir", "green_metal_rust", new Color(.55f,.40f,.32f), .9f,.3f);
            case "teneke": var tn = Yapi("teneke", "green_metal_rust", new Color(.85f,.86f,.88f), .8f, .2f); tn.SetFloat("_Metal",.4f); return tn;

            case "kumas": return Yapi("kumas", "rough_linen", new Color(1.05f,1.02f,.98f), 1.6f, .1f, 1f, .6f);
            case "cuval":
                // The first call decides which version the cache keeps, because both versions
                // share the key cuval.
                if (sehir) { var cuv = Yapi("cuval", "rough_linen", new Color(1.18f,.84f,.47f), 3.2f, .18f); cuv.SetFloat("_Bump",1.9f); return cuv; }
                return Yapi("cuval", "rough_linen", new Color(.86f,.72f,.52f), 2.2f, .75f);

            // ZEMIN
            case "toprak": return Yapi("toprak", "gravel_ground_01", new Color(1f,.93f,.82f), .6f, 0);
            case "betonzemin": return Yapi("betonzemin", "dirty_concrete", new Color(.9f,.86f,.8f), .4f, .3f);
            case "kaldirim": return Yapi("kaldirim", "dirty_concrete", new Color(1f,.95f,.86f), .55f, 0);

            // PENCERE
            case "cam": var cm = Yapi("cam", null, new Color(.028f,.034f,.04f), 1f, 0f); cm.SetFloat("_Smooth",4.4f); cm.SetFloat("_Cam",1); return cm;
            case "karanlik": return Yapi("karanlik", null, new Color(.010f,.009f,.008f), 1f, 0f, 1, 1);

            // BİTKİ
            case "ot": return Bitki("ot", "beyaz", new Color(1f, .98f, .95f), .13f, 1.5f, 70, null, null, .45f, .34f, .5f);
        }
        // The key is the full name; the texture is the part after the prefix with _kab appended.
        if (ad.StartsWith("kabuk_")) { var d = ad.Substring(6); return Yapi(ad, d+"_kab", new Color(1.05f,1,.94f), 1, .2f); }
        if (ad.StartsWith("yaprak_"))
        {
            var d = ad.Substring(7);
            // Leaf materials pick their tint from the suffix and use Bitki with a normal map named
            // after it.
            return Bitki(ad, d + "_yap",
                d == "zeytin" ? new Color(1.35f,1.38f,1.30f) : d == "cinar" ? new Color(1.28f,1.25f,1.1f) : new Color(1.08f,1.06f,0.98f),
                d == "cinar" ? .16f : .1f, .22f, 1e3f, d + "_yap_n", null, .35f, .38f, 1.1f);
        }
        // OT_pirinc and OT_nokta get fixed colours, the latter with an emissive colour. Other OT_
        // names load a lower-case ot_ texture and set _Metal to 1.
        if (ad.StartsWith("OT_"))
        {
            if (ad == "OT_pirinc") return Yapi(ad, null, new Color(.46f,.37f,.19f), 1, 0, 2, 0);
            if (ad == "OT_nokta") { var emm = Yapi(ad, null, Color.black, 1, 0, 0, 0); emm.SetColor("_Emis", new Color(7, .28f, .16f)); return emm; }
            var mt = Yapi(ad, "ot_" + ad.Substring(3), Color.white, 1, 0, 1, 0);
            mt.SetFloat("_Metal", 1f); return mt;
        }
        if (ad.StartsWith("PH_"))
        {
            // Lower-cases only the prefix; the rest of the name serves as both the cache key and
            // the texture base name.
            string d = "ph_" + ad.Substring(3);
            if (d.Contains("shrub") || d.Contains("rooibos"))
                return Bitki(d, d+"_d", new Color(1.20f,1.15f,1.00f), .05f, .8f, 1e3f, null, d+"_al", .3f, .4f, .7f);
            // Names containing boulder get 0.12, names containing fort get 0.25, and all others
            // 0.35. _TozY is 2.5 for fort names and 0.45 otherwise.
            float tz = d.Contains("boulder") ? .12f : d.Contains("fort") ? .25f : .35f;
            var tp = Yapi(d, d, Color.white, 1, tz, 1, 0);
            tp.SetFloat("_TozY", d.Contains("fort") ? 2.5f : .45f);
            if (d.Contains("boulder"))
            {
                tp.SetColor("_Color", new Color(.98f,.92f,.84f));
            }
            return tp;
        }
        return Yapi("genel", null, Color.gray, .5f);
    }

    Material Yapi(string ad, string doku, Color c, float doseme = .5f, float toz = .6f, float smooth = 1, float ao = 1)
    {
        // Cached by ad, so the texture and colour arguments matter only on the first call for a
        // name.
        if (malz.TryGetValue(ad, out var m)) return m;
        m = new Material(Resources.Load<Shader>("Shaders/CepheYapi")) { name = ad, enableInstancing = true };
        if (doku != null)
        {
            var d = D(doku + "_d"); if (d) m.SetTexture("_BaseMap", d);
            // Missing normal or ARM textures fall back to the 1×1 defaults below. A missing
            // diffuse leaves _BaseMap unset.
            var n = D(doku + "_n"); m.SetTexture("_BumpMap", n ? n : DuzN());
            var a = D(doku + "_a"); m.SetTexture("_ARMMap", a ? a : PuruzluARM());
        }
        else { m.SetTexture("_BumpMap", DuzN()); m.SetTexture("_ARMMap", PuruzluARM()); }
        // Alt later replaces this flat second normal where a second layer exists.
        m.SetTexture("_Bump2", DuzN());   // ikinci katman bağlı değilse düz normal
        m.SetColor("_Color", c);
        m.SetFloat("_Doseme", doseme); m.SetFloat("_Toz", toz);
        m.SetFloat("_Smooth", smooth); m.SetFloat("_AO", ao);
        malz[ad] = m; return m;
    }

    // İkinci malzeme katmanı
    Material Alt(Material m, string doku, float soy, float delik, float doseme2 = .5f)
    {
        // Changes the material it is given, which is the shared cached one, so every user of that
        // name sees the second layer.
        m.SetTexture("_Base2", D(doku + "_d"));
        m.SetTexture("_Bump2", D(doku + "_n"));
        m.SetFloat("_Doseme2", doseme2); m.SetFloat("_Soy", soy);
        m.SetFloat("_Delik", delik);
        return m;
    }

    Material Bitki(string ad, string doku, Color c, float salin, float salinY, float uzak, string normal = null, string alfa = null, float kuru = .5f, float kes = .4f, float ark = 1)
    {
        if (malz.TryGetValue(ad, out var m)) return m;
        m = new Material(Resources.Load<Shader>("Shaders/CepheBitki")) { name = ad, enableInstancing = true };
        m.SetTexture("_BaseMap", D(doku));
        m.SetColor("_Color", c);
        m.SetFloat("_Salin", salin); m.SetFloat("_SalinY", salinY); m.SetFloat("_Uzak", uzak);
        m.SetFloat("_KuruO", kuru); m.SetFloat("_Kes", kes); m.SetFloat("_Ark", ark);
        // Normal and alpha maps are bound only when their textures load. D caches, so the repeated
        // calls are lookups.
        if (normal != null && D(normal)) { m.SetTexture("_BumpMap", D(normal)); m.SetFloat("_NorG", .75f); }
        if (alfa != null && D(alfa)) { m.SetTexture("_AlfaMap", D(alfa)); m.SetFloat("_AyriAlfa", 1); }
        malz[ad] = m; return m;
    }

    public static Texture2D D(string ad)
    {
        // Failed loads are cached as null too, so a missing texture is looked up once.
        if (!dokuOn.TryGetValue(ad, out var t)) dokuOn[ad] = t = Resources.Load<Texture2D>("Doku/" + ad);
        return t;
    }

    static Texture2D DuzN()
    {
        // (0.5, 0.5, 1) in a linear texture encodes an unperturbed tangent-space normal.
        if (!duzN) { duzN = new Texture2D(1, 1, TextureFormat.RGBA32, false, true); duzN.SetPixel(0, 0, new Color(.5f, .5f, 1f)); duzN.Apply(); }
        return duzN;
    }
    static Texture2D PuruzluARM() // AO=1, rough=0.8, metal=0
    {
        if (!beyaz) { beyaz = new Texture2D(1, 1, TextureFormat.RGBA32, false, true); beyaz.SetPixel(0, 0, new Color(1, 0.8f, 0)); beyaz.Apply(); }
        return beyaz;
    }

    void OtCiz()
    {
        var kam = Camera.main;
        // Returns early until Bitkiler has built the meshes, or when there is no main camera.
        if (!kam || otMesh == null) return;
        GeometryUtility.CalculateFrustumPlanes(kam, duzlem);
        Vector3 k = kam.transform.position;
        const float GERI = 40f;
        foreach (var hucre in otlar)
        {
            // Distances are compared squared. With otUzak = 70, cells beyond (70 + 14)² = 7,056 m²
            // are skipped.
            float mes = (hucre.m - k).sqrMagnitude;
            if (mes > (otUzak + 14) * (otUzak + 14)) continue;
            // The 18×8×18 box is slightly larger than the 16 m cell and spans ±4 m around the cell
            // centre's ground height.
            var sinir = new Bounds(hucre.m, new Vector3(18, 8, 18));
            if (!GeometryUtility.TestPlanesAABB(duzlem, sinir)) continue;
            for (int n = 0; n < OTT; n++)
            {
                // Stones (types 4–7) are drawn only within 40 m.
                if (n >= 4 && mes > GERI * GERI) continue;
                var rp = new RenderParams(otMalz[n])
                {
                    shadowCastingMode = otGolge && n < 4 && mes < 38 * 38 ? ShadowCastingMode.On : ShadowCastingMode.Off,
                    receiveShadows = true, worldBounds = sinir
                };
                const float KUM = 1156; // 34 m
                // Grass level 0 within 34 m, level 1 within 49 m, and level 2 beyond. Stones have
                // a single mesh.
                var mesh = n < 4 ? otKademe[n, mes < KUM ? 0 : mes < 49 * 49 ? 1 : 2] : otMesh[n];
                // Each cell stores prebuilt matrix arrays of up to 500 entries, one draw call
                // each.
                foreach (var b in hucre.gruplar[n])
                    Graphics.RenderMeshInstanced(ref rp, mesh, 0, b);
            }
        }
    }
    readonly List<OtHucre> otlar = new();
    Plane[] duzlem = new Plane[6];

    /// <summary>
    /// m is the cell centre on the ground; gruplar holds matrix batches per type, indexed 0..OTT-1.
    /// </summary>
    class OtHucre { public Vector3 m; public List<Matrix4x4[]>[] gruplar; }

    void Bitkiler()
    {
        int sayac = 0;

        // Yolun iki yanında elle dikilmiş iki çınar
        foreach (var p in new[] { new[]{-16.5f, 11f}, new[]{17f, -10f} })
        {
            float x = p[0] + Yol(p[1]);
            Koy("cinar", x, p[1], R(0, 360), R(.72f, .82f), .15f);
            EngelEkle(x, p[1], 0, .45f, .45f, 2);
            // Each canopy goes to isik.taclar with a centre 6.4 m above the ground and a 3.8 m
            // radius.
            isik.taclar.Add(new IsikHacmi.Tac { m = Yere(x, p[1], 6.4f), r = 3.8f, gec = .35f });
            SiperEkle(x + .72f, p[1] - .45f, 1, true);
            SiperEkle(x - .72f, p[1] + .45f, -1, true);
        }

        // AĞAÇLAR
        for (int i = 0; i < 2400 && sayac < 620; i++)
        {
            float z = R(-200, 330);
            float yan = R(9, 170);
            float x = rn.Next(2) == 0 ? yan : -yan;
            // yan is distance from x = 0, not from the road, so this keeps a 22 m band clear
            // inside |z| < 68.
            if (Mathf.Abs(z) < 68 && yan < 22) continue;
            if (Cakis(x, z, 2.4f) || Mathf.Abs(x - Yol(z)) < 7) continue;
            // Beyond 45 m, noise thins trees into clumps. Ground with normal y under 0.76 is
            // rejected as too steep.
            if (yan > 45 && Mathf.PerlinNoise(x * .03f + 9, z * .03f + 4) < .4f) continue;
            if (N(x, z).y < .76f) continue;
            if (Mathf.Abs(z) > 68 && yan < 18 && rn.NextDouble() < .75) continue;
            // Far trees use a different model scaled 2.3×. Big trees need to be near, beyond 20 m,
            // and pass a 13% roll.
            bool uzak = yan > 62 || Mathf.Abs(z) > 150;
            bool buyuk = !uzak && rn.NextDouble() < .13 && yan > 20;
            float olc = buyuk ? R(.65f, .95f) : R(.8f, 1.35f);
            // Trees cast shadows only within 60 m sideways and |z| < 150.
            Koy(buyuk ? "cinar" : uzak ? "cali1" : "zeytin", x, z, R(0, 360), uzak ? olc * 2.3f : olc, .12f, false, yan < 60 && Mathf.Abs(z) < 150);
            sayac++;
            if (yan < 30)
            {
                EngelEkle(x, z, 0, .4f, .4f, 3);
                SiperEkle(x + .68f, z - .4f, 1, true);
                SiperEkle(x - .68f, z + .4f, -1, true);
            }
            // Canopy volumes are added only within 52 m sideways and |z| < 118, sized by the model
            // type and scale.
            if (yan < 52 && Mathf.Abs(z) < 118)
                isik.taclar.Add(new IsikHacmi.Tac { m = Yere(x, z, buyuk ? 8 * olc : 3.4f * olc), r = buyuk ? 4.6f * olc : 2.3f * olc, gec = .4f });
        }

        // ÇALILAR
        for (int i = 0; i < 900; i++)
        {
            float z = R(-170, 170);
            float yan = R(6.5f, 90);
            float x = rn.Next(2) == 0 ? yan : -yan;
            if (Cakis(x, z, .8f) || Mathf.Abs(x - Yol(z)) < 5.5f) continue;
            if (Mathf.Abs(z) < 66 && Mathf.Abs(x - Yol(z)) < Genislik(z) + .2f) continue;
            if (Mathf.PerlinNoise(x * .07f + 2, z * .07f + 8) < .4f) continue;
            double sec = rn.NextDouble();
            // Cumulative thresholds set the mix: 34% cali1, 28% cali2, then 10%, 8%, 10% and 10%
            // for the four ph_ models.
            string ad = sec < .34 ? "cali1" : sec < .62 ? "cali2" : sec < .72 ? "ph_funda_b" : sec < .8 ? "ph_funda_a" : sec < .9 ? "ph_calicik" : "ph_funda_c";
            float olc = ad == "ph_calicik" ? R(1.2f, 2.2f) : R(.7f, 1.3f);
            // Beyond 48 m, ph_ models are replaced by cali2.
            if (ad.StartsWith("ph_") && yan > 48) ad = "cali2";
            Koy(ad, x, z, R(0, 360), olc, .06f, true, yan < 45);
        }

        var m = Malz("ot");
        otMesh = new Mesh[OTT];
        otMalz = new Material[OTT];
        otKademe = new Mesh[Ot.TUR, 3];
        // Ot.Kume fills three levels for each of Ot.TUR types; level 0 also goes into otMesh. All
        // grass types share the ot material.
        for (int i = 0; i < Ot.TUR; i++)
        {
            for (int k = 0; k < 3; k++) otKademe[i, k] = Ot.Kume(i, k);
            otMesh[i] = otKademe[i, 0];
            otMalz[i] = m;
        }
        string[] tasAd = { "ph_tas_a", "ph_tas_b", "ph_tas_c", "ph_tas_e" };
        for (int i = 0; i < 4; i++)
        {
            // Each stone type uses the first MeshFilter in its prefab, with its material remapped
            // through Malz.
            var v = Kaynak(tasAd[i]).GetComponentInChildren<MeshFilter>();
            otMesh[4 + i] = v.sharedMesh;
            otMalz[4 + i] = Malz(v.GetComponent<MeshRenderer>().sharedMaterial.name);
        }

        // OT ve TAŞ: 16 m'lik hücreler, kontrol haritası + gürültü ile
        for (float hz = -160; hz < 160; hz += 16)
            for (float hx = -64; hx < 64; hx += 16)
            {
                var kumler = new List<Matrix4x4>[OTT];
                for (int i = 0; i < OTT; i++) kumler[i] = new List<Matrix4x4>();
                int deneme = 665;
                for (int k = 0; k < deneme; k++)
                {
                    float x = hx + R(0, 16), z = hz + R(0, 16);
                    // Samples kontrol bilinearly in the same 0..1 space as ALAN0/ALANB, which
                    // needs the texture to stay readable.
                    var c = kontrol.GetPixelBilinear((x-ALAN0.x) / ALANB.x, (z-ALAN0.y) / ALANB.y);
                    if (Mathf.Abs(x - Yol(z)) < 3.3f) continue;
                    float perlin = Mathf.PerlinNoise(x * 0.13f + 3, z * 0.13f + 5);
                    // Acceptance chance combines red and a little green, scaled by noise from 0.15
                    // to 1.5. For example, r = 1, g = 0 and perlin = 0.5 give 0.825.
                    float ot = (c.r * 1f + c.g * 0.13f) * (.15f + 1.35f * perlin);
                    if (rn.NextDouble() > ot) continue;
                    if (Cakis(x, z, .05f)) continue;
                    float rutube = Mathf.PerlinNoise(x * .04f + 60, z * .04f);
                    // 42% become type 3; the rest split by a coarse noise field into type 2 or 0,
                    // or type 1 or 0.
                    int tur = rn.NextDouble() < .42 ? 3 : rutube > .52f ? (rn.NextDouble() < .7 ? 2 : 0) : (rn.NextDouble() < .6 ? 1 : 0);
                    float olc = R(0.7f, 1.35f) * (0.65f + 0.6f * perlin);
                    // Blades are shrunk to 75% where red is below 0.4.
                    if (c.r < .4f) olc *= .75f;
                    // Yüzeye hizalanıyor
                    kumler[tur].Add(Matrix4x4.TRS(Yere(x, z), Quaternion.FromToRotation(Vector3.up, N(x, z))
                        * Quaternion.Euler(0, R(0, 360), 0), Vector3.one * olc));
                }

                deneme = 140;
                for (int k = 0; k < deneme; k++)
                {
                    float x = hx + R(0, 16), z = hz + R(0, 16);
                    var c = kontrol.GetPixelBilinear((x - ALAN0.x) / ALANB.x, (z - ALAN0.y) / ALANB.y);
                    // Stones favour alpha, then blue and green. A pixel with a = 1 is accepted 90%
                    // of the time.
                    if (rn.NextDouble() > c.a * .9f + c.g * .45f + c.b * .5f) continue;
                    if (Cakis(x, z, 0)) continue;
                    float olc = R(0.5f, 1.4f);
                    // 6% of stones are enlarged 2.6×. Each gets up to ±20° of tilt.
                    if (rn.NextDouble() < .06) olc *= 2.6f;
                    kumler[4 + rn.Next(4)].Add(Matrix4x4.TRS(Yere(x,z,-.01f), Quaternion.Euler(R(-20, 20), R(0, 360), R(-20, 20)), Vector3.one * olc));
                }

                var hucre = new OtHucre { m = Yere(hx + 8, hz + 8), gruplar = new List<Matrix4x4[]>[OTT] };
                for (int i = 0; i < OTT; i++)
                {
                    hucre.gruplar[i] = new List<Matrix4x4[]>();
                    // Splits each type's list into arrays of at most 500 matrices; OtCiz draws
                    // each array as one instanced call.
                    for (int j = 0; j < kumler[i].Count; j += 500)
                        hucre.gruplar[i].Add(kumler[i].GetRange(j, Mathf.Min(500, kumler[i].Count - j)).ToArray());
                }
                otlar.Add(hucre);
            }
    }
}
