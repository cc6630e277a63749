/*
 * Bootstraps the game without any scene. After the first scene loads, it creates a persistent
 * object whose Awake reads command-line flags and saved preferences. It then either builds one of
 * two game modes through Kur or shows a mode-selection screen that calls Kur back. Kalite turns a
 * 0–3 level into render pipeline, shadow, LOD and renderer-feature settings, and OtoOlcek, run
 * from Update, adjusts render scale and quality from measured frame times. In test runs,
 * coroutines take screenshots, record frame times, fire scripted events, write a summary file and
 * quit.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using System.Reflection;

public class Oyun : MonoBehaviour
{
    /// <summary>
    /// Stays -1 until Kur runs; Update does nothing while it is negative.
    /// </summary>
    public static int mod = -1;        // 0 köy-düşman, 1 şehir-asker

    public static bool test;
    public static int kalite = 2; // 0 düşük 1 orta 2 yüksek 3 ultra
    public static readonly string[] KALITE = {"DÜŞÜK", "ORTA", "YÜKSEK", "ULTRA"};
    /// <summary>
    /// Upper and lower render-scale bounds for OtoOlcek; Kalite overwrites them for each level.
    /// </summary>
    static float olcekUst = 1f, olcekAlt = 0.55f;
    /// <summary>
    /// OtoOlcek window state: olT is elapsed time, olTop sums frame deltas and gpuTop sums GPU
    /// milliseconds, with olN and gpuN as their sample counts; kotuSay and iyiSay count consecutive
    /// bad and good windows.
    /// </summary>
    float olT, olTop, gpuTop;
    int olN, gpuN, kotuSay, iyiSay;
    /// <summary>
    /// Set once quality has been lowered automatically, and never cleared, so render scale is not
    /// raised again for the rest of the run.
    /// </summary>
    bool otoDustu;
    /// <summary>
    /// One-element buffer reused on every frame-timing query.
    /// </summary>
    readonly FrameTiming[] ft = new FrameTiming[1];

    /// <summary>
    /// PencereKare state: a one-second timer, a count of stable samples and the last seen window
    /// size.
    /// </summary>
    float pencereT;
    int pencereSay;
    int pencereW, pencereH;

    // ---------------- ARGÜMANLAR (test) ----------------
    public static string Arg(string ad)
    {
        // Returns the value after the first matching flag; element 0 is the executable, and a flag
        // given as the very last argument counts as absent, so even presence-only flags need
        // something after them.
        string[] a = System.Environment.GetCommandLineArgs();
        for (int i = 0; i < a.Length - 1; i++)
            if (a[i] == ad) return a[i + 1];
        return null;
    }

    // ---------------- BAŞLAT: hiç sahnesiz Oyun nesnesi ----------------
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void Basla()
    {
        // Runs once after the first scene loads; DontDestroyOnLoad keeps this object alive across
        // later scene loads.
        GameObject go = new GameObject("Oyun");
        DontDestroyOnLoad(go);
        go.AddComponent<Oyun>();
    }

    void Awake()
    {
        test = Arg("-test") != null;
        // No frame-rate cap; in normal play VSync limits the rate, while test runs leave it
        // uncapped so frame times are measured raw.
        Application.targetFrameRate = -1;
        // Ölçüm modunda VSync kapalı, gerçek oyunda açık.
        QualitySettings.vSyncCount = test ? 0 : 1;
        if (test)
            Random.InitState(5); // hata ayıklama yeniden üretilebilir
        Ses.genel = PlayerPrefs.GetFloat("ses", 0.8f);
        Seslendirme.kip = PlayerPrefs.GetInt("seslendirme", 2); // the menus show it before Seslendirme is added
        // Without a saved level the choice follows video memory, e.g. 8192 MB gives 3, 4096 MB
        // gives 2 and 2048 MB gives 1, so level 0 is never picked by default.
        kalite = PlayerPrefs.HasKey("kalite") ? PlayerPrefs.GetInt("kalite") :
                 SystemInfo.graphicsMemorySize >= 7000 ? 3 :
                 SystemInfo.graphicsMemorySize >= 3500 ? 2 : 1;
        // Overrides the level without clamping it here; Kalite clamps it later, and a non-numeric
        // value throws.
        if (Arg("-kalite") != null) kalite = int.Parse(Arg("-kalite"));

        // "-mod 1" builds the city mode and "-mod 0" the village mode; any test run without "-mod
        // sec" also goes to mode 0, and every other case shows the selection screen, which calls
        // Kur with the choice.
        string m = Arg("-mod");
        if (m == "1") { Kur(1); return; }
        if (m == "0" || (test && m != "sec")) { Kur(0); return; }

        ModSecim ms = ModSecim.Goster(Kur);
        if (test) StartCoroutine(SecimTest(ms));
    }

    IEnumerator SecimTest(ModSecim ms)
    {
        string cik = Arg("-cikti") ?? Path.Combine(Application.dataPath, "..", "..", "Kayit", "test");
        Directory.CreateDirectory(cik);
        // The first wait lets the menu render; the second gives the capture time to be written
        // before option 1 is clicked.
        yield return new WaitForSecondsRealtime(1.2f);
        ScreenCapture.CaptureScreenshot(Path.Combine(cik, "modsec.png"));
        yield return new WaitForSecondsRealtime(0.5f);
        ms.Tikla(1);
    }

    void Kur(int m)
    {
        // Setting mod here lets Update start running mode logic from the next frame.
        mod = m;
        if (m == 1)
        {
            if (!test) PencereSehir();
            // Set before Dunya is created and KurSehir runs.
            Dunya.sehir = true;
            Dunya d = new GameObject("Dunya").AddComponent<Dunya>();
            new GameObject("Efekt").AddComponent<Efekt>().Kur();
            new GameObject("Ses").AddComponent<Ses>().Kur();
            d.KurSehir();
            Sehir s = new GameObject("Sehir").AddComponent<Sehir>();
            s.Kur();
            new GameObject("SArayuz").AddComponent<SArayuz>().Kur();
            new GameObject("Baglanti").AddComponent<Baglanti>();
            gameObject.AddComponent<Seslendirme>();
            // Applies the loaded or detected level without writing it back to preferences.
            Kalite(kalite, false);
            if (test) StartCoroutine(s.Test());
            return;
        }

        if (!test) PencereSigdir(true); // ilk açılış hep 9:16
        new GameObject("Kamera").AddComponent<Kamera>();
        new GameObject("Yikim").AddComponent<Yikim>();
        new GameObject("Cevre").AddComponent<Cevre>();
        Dunya dunya = new GameObject("Dunya").AddComponent<Dunya>();
        new GameObject("Efekt").AddComponent<Efekt>().Kur();
        new GameObject("Ses").AddComponent<Ses>().Kur();
        dunya.Kur();
        new GameObject("Savas").AddComponent<Savas>().Kur();
        new GameObject("Arayuz").AddComponent<Arayuz>().Kur();
        new GameObject("Baglanti").AddComponent<Baglanti>();
        new GameObject("Isaret").AddComponent<Isaret>();
        gameObject.AddComponent<Yayinci>();
        gameObject.AddComponent<Seslendirme>();
        Kalite(kalite, false);

        if (test) StartCoroutine(Test());
    }

    // ---------------- KALİTE (sadece motor ayarları) ----------------
    public static void Kalite(int k, bool kaydet = true)
    {
        // Out-of-range input is pulled into 0–3, e.g. "-kalite 7" becomes 3.
        k = Mathf.Clamp(k, 0, 3);
        kalite = k;
        if (kaydet) PlayerPrefs.SetInt("kalite", k);
        // p is null when the active pipeline is not URP; then only the settings outside the asset
        // are applied, and Ozellik returns at once.
        UniversalRenderPipelineAsset p = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
        if (p)
        {
            // Each table is indexed by level. For k = 2 the scale bounds are 0.85–1.25, render
            // scale starts at 1.00, and MSAA is 4 with 115 m shadows, 4 cascades and a 4096 shadow
            // map.
            olcekUst = new[] {0.85f, 1.00f, 1.25f, 1.50f}[k];
            olcekAlt = new[] {0.55f, 0.72f, 0.85f, 1f}[k];
            p.renderScale = new[] {0.77f, 0.90f, 1.00f, 1.15f}[k];
            // FSR upscaling on low and medium, where render scale starts below 1.
            p.upscalingFilter = k <= 1 ? UpscalingFilterSelection.FSR : UpscalingFilterSelection.Auto;
            p.fsrOverrideSharpness = true;
            p.fsrSharpness = 0.92f;
            p.msaaSampleCount = new[] {1, 2, 4, 4}[k];
            p.shadowDistance = new[] {65f, 90f, 115f, 150f}[k];
            p.shadowCascadeCount = new[] {2, 2, 4, 4}[k]; // ultrada 4, gerisinde 2
            p.cascade2Split = 0.28f;
            p.mainLightShadowmapResolution = new[] {2048, 2048, 4096, 8192}[k];
        }
        // These apply whether or not a URP asset was found.
        Dunya.otUzak = new[] {40f, 55f, 70f, 95f}[k];
        Dunya.otGolge = k >= 2;
        QualitySettings.lodBias = new[] {1f, 1.5f, 2f, 3f}[k];
        QualitySettings.anisotropicFiltering = k >= 1 ? AnisotropicFiltering.ForceEnable : AnisotropicFiltering.Enable;
        Bez.enCok = new[] {18, 24, 30, 42}[k];
        // Ambient occlusion is enabled from high upward; the "HacimIsik" feature from medium
        // upward.
        Ozellik(p, "ScreenSpaceAmbientOcclusion", k >= 2, k == 3);
        Ozellik(p, "HacimIsik", k >= 1, false);
    }

    static void Ozellik(UniversalRenderPipelineAsset p, string ad, bool ac, bool ultra)
    {
        if (!p) return;
        try
        {
            // The renderer list is not public, so it is read through reflection; if the field is
            // missing, the null-conditional gives null and nothing changes.
            ScriptableRendererData[] liste = typeof(UniversalRenderPipelineAsset)
                .GetField("m_RendererDataList", BindingFlags.Instance | BindingFlags.NonPublic)?
                .GetValue(p) as ScriptableRendererData[];
            if (liste == null) return;
            foreach (ScriptableRendererData rd in liste)
            {
                if (!rd) continue;
                foreach (ScriptableRendererFeature f in rd.rendererFeatures)
                {
                    // Matches by substring, so every feature whose name contains ad is toggled,
                    // across all renderers.
                    if (!f || !f.name.Contains(ad)) continue;
                    f.SetActive(ac);
                    if (ad == "ScreenSpaceAmbientOcclusion")
                    {
                        // For ambient occlusion, the private settings object gets Downsample off
                        // and AOMethod set to enum value 1; a missing field is skipped rather than
                        // thrown on.
                        object s = f.GetType().GetField("m_Settings", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(f);
                        if (s != null)
                        {
                            System.Type t = s.GetType();
                            t.GetField("Downsample")?.SetValue(s, false);
                            FieldInfo m = t.GetField("AOMethod");
                            if (m != null) m.SetValue(s, System.Enum.ToObject(m.FieldType, 1));
                        }
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            // Failures are only logged, so a quality change still finishes when a renderer feature
            // cannot be adjusted.
            Debug.Log("ozellik " + ad + ": " + e.Message);
        }
    }

    // ---------------- OTO ÖLÇEK ----------------
    void OtoOlcek()
    {
        // Accumulates every frame; the decision is made once per 1.5-second window.
        olTop += Time.unscaledDeltaTime; olN++;
        FrameTimingManager.CaptureFrameTimings();
        // GPU samples of 0.1 ms or less are treated as unavailable readings and skipped.
        if (FrameTimingManager.GetLatestTimings(1, ft) > 0 && ft[0].gpuFrameTime > 0.1)
        {
            gpuTop += (float)ft[0].gpuFrameTime; gpuN++;
        }
        olT += Time.unscaledDeltaTime;
        if (olT < 1.5f) return;
        // cms is the average frame time in ms; gms is the average GPU time, or -1 when no GPU
        // samples arrived.
        float cms = olTop / olN * 1000f, gms = gpuN > 0 ? gpuTop / gpuN : -1f;
        olT = olTop = gpuTop = 0; olN = gpuN = 0;
        UniversalRenderPipelineAsset p = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
        // Counters are already reset, so a window spent unfocused outside test runs is simply
        // thrown away.
        if (!p || (!Application.isFocused && !test)) return;
        float r = p.renderScale;
        // Judged by GPU time when it is available, otherwise by whole-frame time.
        bool kotu = gms > 0 ? gms > 15.2f : cms > 20.5f;
        // The good threshold shrinks with scale: at r = 1.0 it is 8.2·1/1.21·1.25 ≈ 8.47 ms, at r
        // = 0.8 it is 8.2·0.64/0.81·1.25 ≈ 8.10 ms; good also needs GPU timing.
        bool iyi = gms > 0 && gms < 8.2f * r * r / ((r + 0.1f) * (r + 0.1f)) * 1.25f && cms < 18.5f;
        // A window that does not qualify resets its streak, so only consecutive windows count.
        kotuSay = kotu ? kotuSay + 1 : 0;
        iyiSay = iyi ? iyiSay + 1 : 0;
        // Two bad windows in a row lower scale by 0.10 down to the floor, e.g. 1.00 → 0.90 → 0.85
        // at level 2. At the floor the first branch no longer fires, so the streak grows to 4 and
        // a whole quality level is dropped; Kalite then resets scale and bounds for that level.
        if (kotuSay >= 2 && r > olcekAlt + 0.01f)
        {
            kotuSay = 0;
            p.renderScale = Mathf.Max(olcekAlt, r - 0.10f);
            Debug.Log("OLCEK " + p.renderScale.ToString("0.00") + " gpu " + gms.ToString("0.0"));
        }
        else if (kotuSay >= 4 && kalite > 0)
        {
            kotuSay = 0;
            Kalite(kalite - 1, false);
            otoDustu = true;
            Debug.Log("KALITE " + KALITE[kalite] + " (otomatik)");
        }
        else if (!otoDustu && iyiSay >= 4 && r < olcekUst - 0.01f)
        {
            iyiSay = 0;
            p.renderScale = Mathf.Min(olcekUst, r + 0.10f);
            Debug.Log("OLCEK " + p.renderScale.ToString("0.00") + " gpu " + gms.ToString("0.0"));
        }
    }

    static void PencereSehir()
    {
        // Leaves fullscreen windows alone, and windows already wider than 1.3:1.
        if (Screen.fullScreen || Screen.width >= Screen.height * 1.3f) return;
        int cH = Display.main.systemHeight, cW = Display.main.systemWidth;
        if (cH < 400) return;
        // 80% of screen height at 16:9, capped at 94% of screen width. On 1920×1080 that gives h =
        // 864 and w = 1536, under the 1804.8 cap.
        int h = Mathf.RoundToInt(cH * 0.8f);
        int w = Mathf.RoundToInt(h * 16f / 9f);
        if (w > cW * 0.94f) { w = Mathf.RoundToInt(cW * 0.94f); h = Mathf.RoundToInt(w * 9f / 16f); }
        // Both sides are rounded down to even numbers.
        w -= w % 2; h -= h % 2;
        Screen.SetResolution(w, h, FullScreenMode.Windowed);
        Debug.Log("PENCERE (sehir) " + w + "x" + h);
    }

    // Pencere 9:16'ya zorlanır
    static void PencereSigdir(bool acilis)
    {
        // The first launch (no "pencere" preference) uses 90% of screen height. Later calls resize
        // only when the window is too large or strays from 9:16.
        if (Screen.fullScreen) return; // Tam Ekran'da dokunma
        int cH = Display.main.systemHeight, cW = Display.main.systemWidth;
        if (cH < 400) return; // çözüm değeri hazır değilse bekle
        int p = Mathf.RoundToInt(cH * 0.9f);
        int kc = Screen.height, gn = Screen.width;
        bool ilkAcilis = acilis && !PlayerPrefs.HasKey("pencere");
        // Too large means taller than 93% of the screen or wider than 98% of it.
        bool asiri = kc > cH * 0.93f || gn > cW * 0.98f;
        // The aspect tolerance is 0.012 around 0.5625.
        bool alt = Mathf.Abs((float)gn / Mathf.Max(1, kc) - 9f / 16f) > 0.012f;
        if (!ilkAcilis && !asiri && !alt) return;
        // On a 1080-pixel screen p = 972, so the first launch gives 972 tall and round(546.75) =
        // 547, made even as 546 wide; later fixes keep the current height within 480..p.
        kc = ilkAcilis ? p : Mathf.Clamp(kc, 480, p);
        kc -= kc % 2;
        gn = Mathf.RoundToInt(kc * 9f / 16f);
        gn -= gn % 2;
        // Marked only once, so later launches skip the first-launch sizing and only correct the
        // window.
        if (ilkAcilis) PlayerPrefs.SetInt("pencere", 1);
        Screen.SetResolution(gn, kc, FullScreenMode.Windowed);
        Debug.Log("PENCERE " + gn + "x" + kc + " (ekran " + cW + "x" + cH + (ilkAcilis ? ", ilk acilis)" : ")"));
    }

    /// <summary>
    /// Samples the size once a second; a size unchanged since the previous sample means resizing
    /// has stopped, and only then is the window fitted back to 9:16.
    /// </summary>
    void PencereKare()
    {
        pencereT += Time.unscaledDeltaTime;
        if (pencereT < 1f) return;
        pencereT = 0f;
        bool ayni = Screen.width == pencereW && Screen.height == pencereH;
        pencereW = Screen.width; pencereH = Screen.height;
        pencereSay = ayni ? pencereSay + 1 : 0;
        if (pencereSay >= 1) { PencereSigdir(false); pencereSay = 0; }
    }
    private void Update()
    {
        if (mod < 0) return;
        if (mod == 1)
        {
            if (!test || Arg("-oto") != null) OtoOlcek();
            if (Sehir.I && Sehir.I.basladi)
            {
                // The local demo step runs only with no connection object or when that connection
                // is in local demo mode.
                if (Baglanti.I == null || Baglanti.I.YerelDemo) Demo.Kare(Time.deltaTime);
            }
            return;
        }
        KoyKare();
    }
    void KoyKare()
    {
        if (!test) PencereKare();
        if (!test || Arg("-oto") != null) OtoOlcek();
        // Also paused while Sinema is open.
        if (Savas.I.basladi && !Sinema.acik)
            if (Baglanti.I == null || Baglanti.I.YerelDemo) Demo.Kare(Time.deltaTime);
    }


    /// <summary>
    /// Set by the "-ceset 0" test flag.
    /// </summary>
    public static bool cesetYok;

    // ---------------- FPS-ÖLÇÜM ----------------
    const int KARE = 200000;
    /// <summary>
    /// Holds up to KARE frame times; samples beyond that are dropped.
    /// </summary>
    float[] kare = new float[KARE];
    int kn;
    IEnumerator Test()
    {
        string cik = Arg("-cikti") ?? Path.Combine(Application.dataPath, "..", "..", "Kayit", "test");
        Directory.CreateDirectory(cik);
        // Invariant culture keeps "." as the decimal separator on any system locale.
        float sure = float.Parse(Arg("-sure") ?? "40", System.Globalization.CultureInfo.InvariantCulture);
        float ara = float.Parse(Arg("-ara") ?? "5", System.Globalization.CultureInfo.InvariantCulture);
        Demo.hizli = float.Parse(Arg("-hizli") ?? "1", System.Globalization.CultureInfo.InvariantCulture);
        bool menuKare = Arg("-menu") != null;

        // Two frames let the newly built objects initialize before a theme is applied.
        yield return null; yield return null;
        if (Arg("-tema") != null) Dunya.I.Tema(int.Parse(Arg("-tema")));
        yield return new WaitForSecondsRealtime(1.5f);
        if (menuKare) { ScreenCapture.CaptureScreenshot(Path.Combine(cik, "menu.png")); yield return new WaitForSecondsRealtime(0.5f); }
        SesKayit kayit = Arg("-seskayit") != null ? Kamera.I.gameObject.AddComponent<SesKayit>() : null;

        // Poz modu: animasyonları yan yana dizip tek kare yakalar
        string poz = Arg("-poz");
        // Pose mode lays 14 animations out in two rows of 7, 1.65 apart with rows 3.2 apart; the
        // "-poz" value is the yaw in degrees. It captures at twice the resolution and quits.
        if (poz != null)
        {
            Arayuz.I.tuval.enabled = false;
            string[] ad = {"dur","comel","comelyuk","siper","roket","sarjor","sarjordur","yat",
                           "yuru","kos","depar","comelyuru","bomba","zafer"};
            Kamera ku = Kamera.I; ku.enabled = false;
            ku.transform.position = new Vector3(Dunya.Yol(-6) - 0.5f, Dunya.H(0, -6) + 3.4f, -14.5f);
            ku.transform.rotation = Quaternion.Euler(12f, 0f, 0f);
            Camera.main.fieldOfView = 46f;
            Tur[] t = {Tur.Piyade,Tur.Piyade,Tur.Piyade,Tur.Piyade,Tur.Roketci,Tur.Piyade,
                       Tur.Piyade,Tur.Makineli,Tur.Piyade,Tur.Piyade,Tur.Piyade,Tur.Piyade,
                       Tur.Piyade,Tur.Piyade};
            for (int i = 0; i < ad.Length; i++)
            {
                float x = Dunya.Yol(-6) - 5.4f + (i % 7) * 1.65f, z = -7.5f + (i / 7) * 3.2f;
                Asker a = Asker.Al(0, t[i], Dunya.Yere(x, z, 0), "");
                a.transform.rotation = Quaternion.Euler(0, float.Parse(poz, System.Globalization.CultureInfo.InvariantCulture), 0);
                a.Oyna(Animator.StringToHash(ad[i]), 0f);
            }
            yield return new WaitForSecondsRealtime(1.2f);
            ScreenCapture.CaptureScreenshot(Path.Combine(cik, "poz.png"), 2);
            yield return new WaitForSecondsRealtime(0.6f);
            Application.Quit();
            yield break;
        }

        Denetim dn = Arg("-denetim") != null ? gameObject.AddComponent<Denetim>() : null;
        Arayuz.I.Basla();
        if (Arg("-hud") == "0") Arayuz.I.tuval.enabled = false;
        Arayuz.sade = Arg("-hud") == "sade";
        Arayuz.reklam = Arg("-hud") == "reklam";
        if (Arg("-F") != null) Savas.I.F = float.Parse(Arg("-F"), System.Globalization.CultureInfo.InvariantCulture);

        // Başlangıç destek (test): -asker adet, -askerad ad (yok=boş)
        for (int s = 0; s < 2; s++)
            Savas.I.Destek(s, Tur.Piyade, int.Parse(Arg("-asker") ?? "26"),
                Arg("-askerad") == "yok" ? "" : (Arg("-askerad") ?? "Deneme"));
        if (Arg("-olay") != null) StartCoroutine(Ozel(Arg("-olay")));
        cesetYok = Arg("-ceset") == "0";

        // Sinema takes over from here; this coroutine ends without measuring or quitting.
        if (Arg("-sinema") != null) { Sinema.Baslat(Arg("-sinema"), cik); yield break; }

        int izT = -1, izI = 0;
        // -izle takım:sıra — canlı listeden i-ninci hayatta olanı izle
        string iz = Arg("-izle");
        // "-izle 1:3" follows the fourth live non-vehicle unit of team 1, hides the UI and fixes
        // the camera; a new unit is picked whenever the current one is gone or dead.
        if (iz != null) { string[] q = iz.Split(':'); izT = int.Parse(q[0]); izI = q.Length > 1 ? int.Parse(q[1]) : 0; Arayuz.I.tuval.enabled = false; Kamera.I.sabit = true; }
        if (Arg("-plan") != null) Kamera.I.zorPlan = int.Parse(Arg("-plan"));

        // The memory line is logged after 5 s, then every 30 s.
        float bellek = 5f;
        float b = Time.realtimeSinceStartup, sk = ara;
        int n = 0;
        // The first screenshot comes at ara plus the "-bas" offset, then every ara seconds.
        sk += Arg("-bas") != null ? float.Parse(Arg("-bas"), System.Globalization.CultureInfo.InvariantCulture) : 0f;
        while (Time.realtimeSinceStartup - b < sure)
        {
            if (izT >= 0 && (Kamera.I.izleTest == null || !Kamera.I.izleTest.canli))
            {
                int s = 0;
                foreach (Birim w in Savas.I.canli[izT])
                    if (!w.Arac) { if (s++ == izI) { Kamera.I.izleTest = w; break; } }
            }
            if (Time.realtimeSinceStartup - b > bellek)
            {
                bellek += 30f;
                Debug.Log("BELLEK " + (Time.realtimeSinceStartup - b).ToString("0") + " sn  ayrilan "
                    + (Profiler.GetTotalReservedMemoryLong() / 1048576) + " MB kullanilan "
                    + (Profiler.GetTotalAllocatedMemoryLong() / 1048576) + " MB  gc "
                    + (System.GC.GetTotalMemory(false) / 1048576) + " MB  fps "
                    + (1f / Mathf.Max(0.0001f, Time.smoothDeltaTime)).ToString("0")
                    + " nesne " + Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None).Length
                    + " tur " + Savas.I.tur);
            }
            yield return null;
            // Read after the yield, so it is the frame just finished; the first 4 s are skipped as
            // warm-up.
            if (Time.realtimeSinceStartup - b > 4f && kn < kare.Length)
                kare[kn++] = Time.unscaledDeltaTime * 1000f;
            if (Time.realtimeSinceStartup - b > sk)
            {
                // Files are named k00, k01 and so on, with "-kat" as the resolution multiplier;
                // the two extra frames afterwards are not recorded, which keeps capture frames out
                // of the statistics.
                ScreenCapture.CaptureScreenshot(Path.Combine(cik, "k" + (n++).ToString("00") + ".png"),
                    int.Parse(Arg("-kat") ?? "1"));
                sk += ara;
                yield return null; yield return null;
            }
        }
        if (kayit) kayit.Yaz(Path.Combine(cik, "ses.wav"));
        // Sorted ascending, so index 0.95·kn is the 95th-percentile frame time, e.g. kare[950] of
        // 1000 samples, shown as "worst 5%" fps.
        System.Array.Sort(kare, 0, kn);
        float toplam = 0;
        for (int i = 0; i < kn; i++) toplam += kare[i];
        string f = "ort " + (1000f / (toplam / Mathf.Max(1, kn))).ToString("0.0")
            + " fps, en kotu %5 " + (1000f / kare[(int)(kn * 0.95f)]).ToString("0.0")
            + ", en kotu %1 " + (1000f / kare[(int)(kn * 0.99f)]).ToString("0.0")
            + " | asker " + Savas.I.AskerSayi(0) + "/" + Savas.I.AskerSayi(1)
            + " yedek " + Savas.I.YedekSayi(0) + "/" + Savas.I.YedekSayi(1)
            + " F " + Savas.I.F.ToString("0.0") + " dusen " + Savas.I.dusurulen[0] + "/" + Savas.I.dusurulen[1]
            + " ana kamera %" + (Kamera.I.AnaOran * 100).ToString("0") + " tur " + Savas.I.tur
            + " " + SystemInfo.graphicsDeviceName + " " + Screen.width + "x" + Screen.height
            + " kalite " + kalite;
        Debug.Log("OLCUM " + f);
        if (dn) { f += " ## " + dn.Rapor(); Debug.Log(dn.Rapor()); }
        // The same summary as the log line, plus the Denetim report when present.
        File.WriteAllText(Path.Combine(cik, "olcum.txt"), f);
        yield return new WaitForSecondsRealtime(0.3f);
        Application.Quit();
    }

    // Test olayları: "süre:takım:olay[:adet[:ad]]" veya "süre:Y:komut", virgülle ayrılır
    IEnumerator Ozel(string s)
    {
        foreach (string parca in s.Split(','))
        {
            string[] q = parca.Split(':');
            yield return new WaitForSeconds(float.Parse(q[0], System.Globalization.CultureInfo.InvariantCulture));
            if (q[1] == "Y")
            {
                // Y commands go to Yayinci; "1", "T" and "E" also trigger a greeting, the 8-second
                // table or Yikim's test.
                GetComponent<Yayinci>().Yap(q[2]);
                if (q[2] == "1") Arayuz.I.Selam("TEŞEKKÜRLER");
                if (q[2] == "T") Arayuz.I.TabloGoster(8f);
                if (q[2] == "E") Yikim.I.DenemeCok();
            }
            else
            {
                int takim = int.Parse(q[1]);
                string nm = q.Length > 4 ? q[4] : (takim == 0 ? "Elif" : "Mert");
                string id = "t" + takim + nm;
                // Every table row whose event matches is applied, so duplicate rows fire more than
                // once.
                foreach (Olaylar.Satir r in Olaylar.TABLO)
                    if (r.e.ToString() == q[2])
                    {
                        Olaylar.takim[id] = takim;
                        Olaylar.Hediye(id, nm, r.hediye, q.Length > 3 ? int.Parse(q[3]) : 1, r.jeton);
                    }
            }
        }
    }
}
