using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

/// <summary>Savaş kamerası: cepheyi genel planla izler, araya kotalı kısa planlar (asker, araç, olay, kapanış) serpiştirir.</summary>
public class Kamera : MonoBehaviour
{
    static public Kamera I;
    Camera k;
    float Fy;
    float sars;
    int plan;
    float planT;
    Vector3 pP, pB, pV, bV;
    Vector3 anaP, anaB;          // genel plan
    Birim izle;
    public bool sabit;
    public Birim izleTest;           // editörden: kamera bu birimi izlesin (test)
    bool gBekle;
    RenderTexture gRT;
    RawImage gIm;

    // Dönüşün yumuşatılması: plan anında bütün sahne o anda çekilip görüntü olarak donduruluyor.
    // Böylece plan hangi anda değişirse değişsin dönüş bir an için bile görünmüyor; görüntü alttan çözülüyor.
    System.Collections.IEnumerator Yakala()
    {
        // Capture only after the frame has finished rendering, so the frozen image is the last
        // complete frame of the outgoing shot.
        yield return new WaitForEndOfFrame();
        // The texture is reused and only reallocated when missing or when the screen size changed;
        // the old one is released and destroyed first.
        if (!gRT || gRT.width != Screen.width || gRT.height != Screen.height)
        {
            if (gRT) { gRT.Release(); Destroy(gRT); }
            gRT = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32);
        }
        ScreenCapture.CaptureScreenshotIntoRenderTexture(gRT);
        gIm.texture = gRT;
        // Where the UV origin is at the top, the capture comes out upside down, so the rect
        // starting at y 1 with height -1 flips it back.
        gIm.uvRect = SystemInfo.graphicsUVStartsAtTop ? new Rect(0, 1, 1, -1) : new Rect(0, 0, 1, 1);
        gIm.color = Color.white;
        gIm.enabled = true;
        // LateUpdate lowers this by unscaled time, so the fade lasts 0.9 s even when time scale is
        // zero.
        gA = 1f;                     // 0.9 sn'de keskin plana iner
        // Clearing the flag lets the next cut start a capture of its own.
        gBekle = false;
    }
    float gA;

    void GecisKur()
    {
        Canvas c = new GameObject("Gecis").AddComponent<Canvas>();
        c.renderMode = RenderMode.ScreenSpaceOverlay;
        c.sortingOrder = 5;
        gIm = new GameObject("g").AddComponent<RawImage>();
        gIm.transform.SetParent(c.transform, false);
        // The frozen image must not swallow clicks meant for the UI underneath.
        gIm.raycastTarget = false;
        RectTransform rt = gIm.rectTransform;
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.offsetMin = rt.offsetMax = Vector2.zero;
        gIm.enabled = false;
    }

    void Awake()
    {
        // The overlay exists before anything can start a capture that writes to gIm.
        GecisKur();
        I = this;
        k = gameObject.AddComponent<Camera>();
        gameObject.tag = "MainCamera";
        gameObject.AddComponent<AudioListener>();
        gameObject.AddComponent<SesSinir>();
        k.nearClipPlane = 0.2f;
        k.farClipPlane = 1900f;       // ufuk çizgisi silüetlerinin uzak tarafı da çizilsin
        k.allowHDR = true;
        var a = gameObject.AddComponent<UniversalAdditionalCameraData>();
        a.renderPostProcessing = true;
        a.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
        a.antialiasingQuality = AntialiasingQuality.High;
        a.renderShadows = true;
        a.dithering = true;
    }

    public void Sifirla()
    {
        // acilis 0 replays the opening move, and araT with sonPlan hold off the first short shot
        // for 12 s.
        Fy = 0; plan = 0; izle = null; acilis = 0; araT = 12f; sonPlan = Time.time;
    }

    /// <summary>Patlama/ses darbesi: kamerayı uzaklığa göre sallar.</summary>
    public void Sars(Vector3 p, float g)
    {
        float m = (p - transform.position).magnitude;
        // The hit is divided by 1 + m/20: strength 1 at 20 units adds 0.5, at 60 units 0.25, and
        // the total is capped at 1.3.
        sars = Mathf.Min(1.3f, sars + g / (1f + m / 20f));
    }

    /// <summary>
    /// True only when no shot is running and the last one ended more than ara seconds ago.
    /// </summary>
    bool Hazir(float ara) => plan == 0 && Time.time - sonPlan > ara;
    float sonPlan, anaSure, planSure, planBas;
    /// <summary>
    /// Returns 1 until more than a second is recorded; 30 s wide and 10 s in shots gives 0.75,
    /// which blocks vehicle shots needing 0.78.
    /// </summary>
    public float AnaOran { get { float t = anaSure + planSure; return t > 1f ? anaSure / t : 1f; } }   // genel planda geçen sürenin oranı

    /// <summary>Araç geldi: kamera hazırsa hemen izler, değilse kısa bir süre bekletir.</summary>
    public void AracGeldi(Birim b)
    {
        if (sabit || AnaOran < 0.78f) return;
        if (Hazir(9f)) { bekleyen = null; izle = b;
            Plan(1, b is Helikopter ? 6.5f : 6f); }
        else
        {   // yakın zamanda plan var: atlanmasın, kamera rahatlayınca gösterilsin
            // A busy camera keeps the vehicle for 7 s; LateUpdate takes it up once the camera is
            // free.
            bekleyen = b; bekleyenT = Time.time + 7f;
        }
    }
    Birim bekleyen;              // aracı geldi ama o an plan yok: kamera rahatlayınca izlenir (atlanma)
    float bekleyenT;             // aracın izlenme penceresi
    float acilis = 1f;
    float yfP = 36f;
    float araT = 12f;            // küçük plan zamanlayıcısı
    int sonTur = -1;            // son plan türü (hepsi dönsün)
    /// <summary>Test: >=0 ise bu plan türü zorla denenir.</summary>
    public int zorPlan = -1;
    float sonKey = -1f;          // plan geçişinde ekran fotoğrafı için anahtar
    string red = "";             // plan reddedilirse nedeni (test günlüğü)
    readonly System.Collections.Generic.List<Asker> aday = new System.Collections.Generic.List<Asker>();
    Asker konuA;                 // plandaki asker ölürse plan kısalır

    /// <summary>Olay (patlama vb.): önem 3 ve üstü daha kolay çekilir; önem 2 ve üstü daha yüksekten.</summary>
    public void Olay(Vector3 p, int onem, float sure = 2.6f)
    {
        // Importance 3 and up needs a share of 0.745 and 6 s since the last shot; lower importance
        // needs 0.80 and 15 s.
        if (sabit || (onem >= 3 ? AnaOran < 0.745f || !Hazir(6f) : AnaOran < 0.80f || !Hazir(15f))) return;
        izle = null; pB = p + Vector3.up * 1.5f; Plan(onem >= 2 ? 3 : 2, sure);
    }

    /// <summary>Ev çökünce yakından kısa bir plan.</summary>
    public bool EvCok(Vector3 m)
    {
        // A house collapse never interrupts a running or closing shot and needs 4 s since the last
        // one.
        if (sabit || plan == 4 || AnaOran < 0.745f || Time.time - sonPlan < 4f || plan != 0) return false;
        float tz = m.z - 15f, tx = Mathf.LerpUnclamped(Dunya.Yol(tz), m.x, -0.12f);
        pP = Dunya.Yere(tx, tz, 7.2f); pB = m + Vector3.up * 0.6f; pV = new Vector3(0f, 0.25f, 0.55f); bV = Vector3.zero; yfP = 39f;
        // Positions are set above, so Baslat is used rather than Plan.
        Baslat(6, 5.4f); return true;
    }

    /// <summary>Cephenin üstünden yükselen drone planı.</summary>
    public void Drone()
    {
        // Only the closing shot is protected; any other running shot is replaced.
        if (sabit || plan == 4) return;
        izle = null; Plan(5, 5.5f);
    }
    /// <summary>Savaş bitince uzun kapanış planı.</summary>
    public void Bitis() { izle = null; Plan(4, 8.8f); }

    // olay, drone ve kapanış planları
    void Plan(int n, float sure)
    {
        // bV is zeroed so the target stays fixed unless a case sets it.
        plan = n; planT = sure; planBas = Time.time; bV = Vector3.zero;
        float F = Savas.I.F;
        float s = Random.value < .5f ? -1 : 1;
        switch (n)
        {
            case 2:  // küçük olay: yandan ve yukarıdan, görüş açık olan taraftan
                yfP = 33f;
                // The chosen side is tried, then the mirrored one; if both are blocked the
                // mirrored position is kept.
                for (int i = 0; i < 2; i++)
                {
                    pP = pB + new Vector3(s * 8f, 6.5f, -13f);
                    pV = new Vector3(-s * .8f, 0, .5f);
                    if (Temiz(pP, pB)) break;
                    s = -s;
                }
                break;
            case 3:  // büyük olay: daha yüksekten ve uzaktan
                yfP = 36f;
                for (int i = 0; i < 2; i++)
                {
                    pP = pB + new Vector3(s * 3.5f, 13.5f, -24f);
                    pV = new Vector3(0, .1f, .8f);
                    if (Temiz(pP, pB)) break;
                    s = -s;
                }
                break;
            case 5:  // drone: cephenin üstünden yükselir
            {
                yfP = 36f;
                float y = Dunya.Yol(F);
                pB = new Vector3(y, Dunya.H(y, F) + 1f, F + 3f);
                pP = pB + new Vector3(s * 5f, 11f, -25f);
                pV = new Vector3(-s * .5f, 2.4f, .9f);
                break;
            }
            case 4:  // kapanış: kazananın tarafına bakar
            {
                yfP = 36f;
                // Winner 0 gets a target 7.5 behind the front in z, any other result 7.5 ahead.
                float z = F + (Savas.I.kazanan == 0 ? -7.5f : 7.5f);
                pB = new Vector3(Dunya.Yol(z), Dunya.H(Dunya.Yol(z), z) + .6f, z);
                pP = pB + new Vector3(0, 11.5f, -19f);
                pV = new Vector3(0, .25f, -.55f);
                break;
            }
        }
    }

    /// <summary>
    /// Callers set pP, pB, pV, bV and yfP before this; konuA is cleared here, so it must be
    /// assigned after the call.
    /// </summary>
    void Baslat(int n, float sure) { plan = n; planT = sure; planBas = Time.time; izle = null; konuA = null; }
    void AraPlan()
    {
        // Starts at a random type and walks all six in turn, skipping the previous type.
        int t0 = Random.Range(0, 6);
        for (int i = 0; i < 6; i++)
        {
            int t = (t0 + i) % 6;                 // aynı tür art arda gelmesin
            if (t == sonTur) continue;
            // On success the next short shot waits 16 to 24 s.
            if (Dene(t)) { sonTur = t; araT = Random.Range(16f, 24f); return; }
        }
        araT = 4f;        // hepsi olamadıysa birkaç sn sonra tekrar sorar
    }
    bool Dene(int tur)
    {
        float F = Savas.I.F;
        // Up to nine attempts per type, each with a new random side and, where used, a new
        // soldier.
        for (int i = 0; i < 9; i++)
        {
            float s = Random.value < .5f ? -1 : 1;
            Vector3 g, d, yanA;
            Asker a;
            switch (tur)
            {
                case 0:   // askerin yanından, baktığı yöne
                    a = Sec(false, 13f);
                    if (a && !a.Yatiyor)
                    {
                        // d is the flat unit direction to the target and yanA is d turned 90° in
                        // the ground plane.
                        g = a.transform.position; d = Duz(a.HedefYeri - g); yanA = new Vector3(d.z, 0, -d.x);
                        pP = g + yanA * s * .82f - d * 2.45f + Vector3.up * (a.BasYuk + .22f);   // göz seviyesi çekimi
                        pB = g + d * 15f - Vector3.up * 1.7f;
                        pV = d * .26f; bV = Vector3.zero; yfP = 37f;
                        if (!YerUygun(pP, a)) red = "yer";
                        else if (!OnBos(pP, g + d * 3f + Vector3.up * a.BasYuk, a, .55f)) red = "on";
                        else { Baslat(6, 7.4f); konuA = a; return true; }
                    }
                    break;
                case 2:   // askerin önünden, ona doğru
                    a = Sec(false, 12f);
                    if (a && !a.Yatiyor)
                    {
                        g = a.transform.position; d = Duz(a.HedefYeri - g); yanA = new Vector3(d.z, 0, -d.x);
                        pP = g + d * 5f + yanA * s * 1.9f + Vector3.up * 1.75f;
                        pB = g + Vector3.up * (a.BasYuk - 1.3f); yfP = 33f;
                        if (YerUygun(pP, a) && OnBos(pP, g + Vector3.up * 1.2f, a, .6f) && Harita.Atis(pP, g + Vector3.up * 1.2f, 1.45f, null, a)) { pV = -yanA * s * .3f; bV = Vector3.zero; Baslat(6, 6.6f); konuA = a; return true; }
                    }
                    break;
                case 1:   // siperdeki asker, yandan geniş açı
                    a = Sec(true, 13f);
                    if (a && !a.Yatiyor)
                    {
                        // Trench soldiers face along z, so d is ±z and yanA is ±x.
                        g = a.transform.position; d = new Vector3(0, 0, a.Yon); yanA = new Vector3(a.Yon, 0, 0);
                        pP = g - yanA * s * 3.4f - d * 2.6f + Vector3.up * 1.75f;
                        pB = g + yanA * s * 1.6f + d * 5f - Vector3.up * .25f;
                        pV = yanA * s * .75f + d * .1f; bV = yanA * s * .55f; yfP = 40f;
                        if (YerUygun(pP, a) && OnBos(pP, g + Vector3.up, a, .6f) && Temiz(pP, g + Vector3.up * 1.4f)) { Baslat(6, 7.4f); konuA = a; return true; }
                    }
                    break;
                case 3:   // yüksekten cephenin üstü
                {
                    float y = Dunya.Yol(F);
                    pB = new Vector3(y, Dunya.H(y, F), F + 1.5f);
                    pP = pB + new Vector3(s * 3f, 23f, -10.5f);
                    pV = new Vector3(-s * 0.7f, 0, 0.9f); bV = new Vector3(0, 0, 0.9f); yfP = 38f;
                    // No checks here, so this type always succeeds; AraPlan falls back to 4 s only
                    // when it was the previous type.
                    Baslat(6, 7.4f); return true;
                }
                case 4:   // yol kenarından, alçaktan cepheye
                {
                    // The camera stands 12 to 16 units behind the front and 3.8 to 5.6 units off
                    // the road.
                    float qz = F - Random.Range(12f, 16f);
                    float qx = Dunya.Yol(qz) + s * Random.Range(3.8f, 5.6f);
                    pP = Dunya.Yere(qx, qz, 1.15f);
                    pB = new Vector3(Dunya.Yol(F + 4f) - s * .6f, Dunya.H(Dunya.Yol(F + 4f), F + 4f) - 1.5f, F + 4f);
                    // Only the first 22% of the sight line is checked for soldiers.
                    if (YerUygun(pP, null) && OnBos(pP, pP + (pB - pP) * .22f, null, .7f))
                    { pV = Duz(pB - pP) * .7f; bV = Vector3.zero; yfP = 38f; Baslat(6, 7.4f); return true; }
                    break;
                }
                case 5:   // cephedeki bir aracı izle
                {
                    Birim ar = null;
                    foreach (var b in Savas.I.araclar)
                        if (b.canli && Mathf.Abs(b.transform.position.z - F) < 26f && (ar == null || Random.value < .5f)) ar = b;
                    // With no vehicle near the front, all nine attempts fail and the next type is
                    // tried.
                    if (ar == null) continue;
                    izle = ar; Plan(1, 6f); return true;
                }
            }
        }
        return false;
    }
    Asker Sec(bool siperli, float yakin)   // cepheye yakın, mevzideki canlı asker
    {
        // The list is shared and reused; the test log also reads its count.
        aday.Clear();
        for (int t = 0; t < 2; t++)
            foreach (var b in Savas.I.canli[t])
                if (b is Asker a && a.Mevzide && a.HedefVar)
                    if ((!siperli || a.Siperde) && Mathf.Abs(a.transform.position.z - Savas.I.F) < yakin)
                    { aday.Add(a); if (t == 0) aday.Add(a); }   // 0. takımın askerleri iki kat ağırlıklı
        return aday.Count == 0 ? null : aday[Random.Range(0, aday.Count)];
    }
    static Vector3 Duz(Vector3 v) { v.y = 0; return v.normalized; }
    bool YakinVar(Vector3 p) { foreach (var b in Savas.I.hepsi)
        {   // kamera plandaki asker dışında bir askerin ya da aracın içine girmesin
            // Squared distance 1.45 is a radius of about 1.2 around the body point; the shot's own
            // soldier is ignored.
            if (b is Asker sa) { if (sa != konuA && (sa.GovdeYer - p).sqrMagnitude < 1.45f) return true; continue; }
            if (b is Helikopter) continue;
            // Box in the vehicle's local space: 2.3 to each side, 4.4 front and back, and anything
            // below 3.2 high.
            var l = b.transform.InverseTransformPoint(p); if (Mathf.Abs(l.x) < 2.3f && Mathf.Abs(l.z) < 4.4f && l.y < 3.2f) return true; } return false; }
    // kamera yeri: yapılara, cesetlere, birimlere fazla yakın olmasın
    static bool YerUygun(Vector3 p, Birim konu)
    {
        // z is the camera height above the ground.
        float z = p.y - Dunya.H(p.x, p.z);
        float x = p.x, zz = p.z;
        // A true result from Cik rejects the spot.
        if (Dunya.I.Cik(ref x, ref zz, .45f, z - .15f)) return false;
        foreach (var b in Savas.I.hepsi)
            if (b is Asker a && a.Vucut)
            {
                Vector3 d = b.transform.position - p; d.y = 0;
                // Squared 30 keeps the camera about 5.5 units from any soldier with Vucut set.
                if (d.sqrMagnitude < 30f) return false;
                // With a subject, a Vucut soldier within about 2.45 of it also rejects the shot.
                if (konu) { d = b.transform.position - konu.transform.position; d.y = 0; if (d.sqrMagnitude < 6f) return false; }
            }
        foreach (var liste in Savas.I.canli)
            foreach (var b in liste)
                if (b != konu)
                {   // araçlar için daha geniş pay
                    Vector3 d = b.transform.position - p; d.y = 0;
                    // Radius 4.6 for vehicles and 1 for others; the subject itself is skipped.
                    float r = b.Arac ? 4.6f : 1f;
                    if (d.sqrMagnitude < r * r) return false;
                }
        return true;
    }
    static bool OnBos(Vector3 a, Vector3 b, Birim konu, float r)
    {
        // a and b must be different points; len is the segment length and d its unit direction.
        Vector3 d = b - a; float len = d.magnitude; d /= len;
        foreach (var liste in Savas.I.canli)
            foreach (var b2 in liste)
            {
                if (b2 == konu || b2.Arac) continue;
                // Each unit is tested at a point 1 above its origin.
                Vector3 q = b2.transform.position + Vector3.up - a;
                float t = Vector3.Dot(q, d);
                if (t < 0 || t > len) continue;
                // Halving the vertical offset makes the tube twice as tall as wide: r 0.6 rejects
                // 0.6 sideways or 1.2 vertically.
                q -= d * t; q.y *= .5f;
                if (q.sqrMagnitude < r * r) return false;
            }
        return true;
    }
    /// <summary>
    /// The mask hits every layer except Bez.KATMAN.
    /// </summary>
    static bool Temiz(Vector3 a, Vector3 b) => !Physics.Linecast(a, b, ~(1 << Bez.KATMAN));

    /// <summary>
    /// Converts horizontal to vertical field of view: 66° at 16:9 gives tan 33° 0.649 / 1.778 =
    /// 0.365, so about 40.1°.
    /// </summary>
    static float Dikey(float yatay, float oran) => 2f * Mathf.Atan(Mathf.Tan(yatay * .5f * Mathf.Deg2Rad) / oran) * Mathf.Rad2Deg;

    void LateUpdate()
    {
        if (gA > 0)  // geçiş: önceki planın görüntüsü 0.9 sn'de smoothstep ile kaybolur
        {
            // Unscaled time keeps the fade running while the game is paused.
            gA -= Time.unscaledDeltaTime / .9f;
            float t = Mathf.Clamp01(gA);
            gIm.color = new Color(1, 1, 1, t * t * (3 - 2 * t));
            if (gA <= 0) gIm.enabled = false;
        }
        float dt = Time.deltaTime;
        // With time stopped the camera holds still, though the fade above still finishes.
        if (dt <= 0) return;
        Savas s = Savas.I;
        // Frame-rate independent smoothing: about 55% of the gap to the front closes each second.
        Fy = Mathf.Lerp(Fy, s.F, 1f - Mathf.Exp(-dt * 0.8f));
        float yol = Dunya.Yol(Fy);
        float zam = Time.time;
        // acilis reaches 1 in 3.2 s; at 0 the wide shot starts 7 higher and 9 further back.
        acilis = Mathf.MoveTowards(acilis, 1f, dt / 3.2f);
        float ara = 1f - Mathf.SmoothStep(0f, 1f, acilis);   // açılışta genel plan daha yüksekten ve geriden başlar
        float pan = Mathf.Sin(zam * 0.052f) * 3.9f;
        float tmk = Dunya.H(yol, Fy - 27f);
        anaP = new Vector3(yol + pan, tmk + 11.6f + Mathf.Sin(zam * 0.07f) * 0.6f + ara * 7f, Fy - 27.2f + Mathf.Sin(zam * 0.043f + 1) * 1.1f - ara * 9f);
        anaB = new Vector3(Dunya.Yol(Fy + 18f) * 0.5f + yol * 0.5f + pan * 0.12f, tmk - 0.9f + ara * 5f, Fy - 0.5f + ara * 8f);
        bool heli = false; foreach (var b in s.araclar) if (b is Helikopter && b.canli && Mathf.Abs(b.transform.position.z - s.F) < 34f) heli = true;
        // At 0.35 per second the lift takes about 2.9 s to fully rise or fall.
        heliA = Mathf.MoveTowards(heliA, heli ? 1f : 0f, dt * 0.35f);   // helikopter yakındayken genel plan yükselir
        {   float ha = Mathf.SmoothStep(0f, 1f, heliA);
            anaP.y += 3.4f * ha; anaP.z -= 2.3f * ha; anaB.y += 1.0f * ha; }

        Vector3 hP = anaP, hB = anaB; float hf = 33f;
        // bekleyen araç: kamera boşalınca izlenir
        if (bekleyen && plan == 0) { if (sabit || !bekleyen.canli || zam > bekleyenT || s.kazanan >= 0) bekleyen = null;
            else if (zam - sonPlan > 3.5f && acilis >= 1f && AnaOran >= 0.78f) { izle = bekleyen; bekleyen = null;
                Plan(1, izle is Helikopter ? 6.5f : 6f); } }
        // Short shots start only once the battle is running, undecided and turT is past 7.
        if (!sabit && plan == 0 && s.basladi && s.kazanan < 0 && s.turT > 7f)
        {
            araT -= dt;
            if (zorPlan >= 0 && zam - sonPlan > 1.2f)
            {   // test: istenen plan türü zorla denenir
                bool ok = Dene(zorPlan);
                // Logs every 60 frames or on a success.
                if (Time.frameCount % 60 == 0 || ok) Debug.Log("PLAN " + zorPlan + " " + ok + " aday " + aday.Count + " red " + red);
            }
            else if (araT <= 0f && AnaOran > 0.64f && Hazir(8f)) AraPlan();
        }
        if (plan != 0)
        {
            planT -= dt; planSure += dt;
            float elapsed = Time.time - planBas;
            // Leaving the position only counts after 1.4 s, so a brief move does not cut the shot.
            if (plan == 6 && konuA && (!konuA.canli || (!konuA.Mevzide && elapsed > 1.4f)))
            {   // plandaki asker öldü ya da mevziden çıktı: plan kısalır
                // A short 0.45 s tail is kept rather than cutting at once.
                planT = Mathf.Min(planT, .45f); konuA = null;
            }
            if (plan == 1)
            {
                if (izle == null || !izle) planT = 0f;
                else
                {
                    Vector3 q = izle.transform.position;
                    float side = izle.Yon;
                    bool heliI = izle is Helikopter;
                    // The side comes from the instance ID parity, so one vehicle is always filmed
                    // from the same side.
                    float s2 = (izle.GetInstanceID() % 2 == 0) ? 1f : -1f;
                    hB = q + new Vector3(0, heliI ? 1.6f : 1.5f, side * (heliI ? 1f : 2f));
                    // The camera moves forward by 0.35 units per second in the unit's direction.
                    hP = q + new Vector3(s2 * (heliI ? 8f : 5.6f), heliI ? 3.6f : 4f, -side * (heliI ? 15f : 11.5f) + side * elapsed * 0.35f);
                    hf = 35f;
                }
            }
            else
            {
                float kay = (plan == 5 || plan == 4) ? elapsed : elapsed * 0.35f;   // drone ve kapanış planı tam hızla kayar
                hP = pP + pV * kay; hB = pB + bV * kay; hf = yfP;
                // On a collision the shot ends and this frame already shows the wide view.
                if (plan == 6 && YakinVar(hP)) { planT = 0f; hP = anaP; hB = anaB; hf = 33f; }
            }
            float z = (plan == 6) ? 0.75f : 2.2f;          // zeminden en az yükseklik
            // The ground margin drops to zero while a close shot is ending.
            if (planT <= 0f && plan == 6) z = 0f;
            float ac = Dunya.H(hP.x, hP.z) + z;
            if (hP.y < ac) hP.y = ac;                      // tepeden baksa da kamera zemine dalmasın
            if (plan != 6)
            {   // kamera yapıların içine girmesin
                float cx = hP.x, cz = hP.z;
                // Only below a height of 10; the camera is lifted to at least 8.5 above the
                // ground.
                if (Dunya.I.Cik(ref cx, ref cz, 1.2f, 2f) && hP.y < 10f) hP.y = Mathf.Max(hP.y, ac + 8.5f);
            }
            // The closing shot never ends by time, only once kazanan is back below 0; afterwards
            // the next short shot waits at least 12 s.
            if ((planT <= 0f && plan != 4) || (plan == 4 && s.kazanan < 0)) { plan = 0; sonPlan = zam; izle = null; araT = Mathf.Max(araT, 12f); }
        }
        else anaSure += dt;
        // Overrides every shot, closing included.
        if (izleTest != null)   // editör testi: kamera olduğu gibi bir birimi izler
        {
            Vector3 q = izleTest.transform.position;
            float side = izleTest.takim == 0 ? 1f : -1f;
            hP = q + new Vector3(2.6f * side, 2f, -3.6f * side);
            hB = q + new Vector3(0, 0.95f, 0.6f * side);
            hf = 40f;
            float ac = Dunya.H(hP.x, hP.z) + 0.6f;
            if (hP.y < ac) hP.y = ac;
        }
        // Decays at 1.6 per second, so the 1.3 maximum fades in about 0.8 s.
        sars = Mathf.MoveTowards(sars, 0f, dt * 1.6f);
        // sarsıntı bir noktayı sarsmak değil, yumuşak dalga
        float amp = sars * sars * ((plan == 6) ? .09f : .17f);   // yakın planda daha az
        float exA = Time.time * 15f;
        Vector3 salla = new Vector3(Mathf.PerlinNoise(exA, 0f) - .5f, Mathf.PerlinNoise(0, exA) - .5f, 0) * amp * 2f;
        // hafif el kamerası titremesi
        float exK = Time.time * .6f;
        float tA = (plan == 6) ? .03f : .06f;
        salla += new Vector3(Mathf.PerlinNoise(exK, 3f) - .5f, Mathf.PerlinNoise(7, exK) - .5f, 0) * tA;
        // The key is -1 in the wide view and the start time in a shot, so starting, ending or
        // switching a shot all trigger a capture.
        float tekK = (plan == 0) ? -1f : planBas;
        if (tekK != sonKey) { sonKey = tekK;        // yeni plan: önce donuk görüntü, yeni plan altından çözülür
            // Returning leaves the camera on the old shot for this frame, so the end-of-frame
            // capture shows it; no capture happens in the first 10 frames, in the cinematic, with
            // the menu open, or while one is pending.
            if (!gBekle && Time.frameCount > 10 && !Sinema.acik && (!Arayuz.I || !Arayuz.I.menuAcik)) { gBekle = true; StartCoroutine(Yakala()); return; } }
        transform.position = hP + salla;
        transform.rotation = Quaternion.LookRotation(hB - hP, Vector3.up);
        transform.Rotate((Mathf.PerlinNoise(exA, 9f) - .5f) * amp * 2f, (Mathf.PerlinNoise(9f, exA) - .5f) * amp * 2f, 0f, Space.Self);
        float rA = Screen.width / (float)Screen.height;
        // In landscape hf is widened by 1.9 and capped at 52° vertical: hf 33 at 16:9 gives about
        // 37.8°; portrait uses hf as is.
        k.fieldOfView = rA > 1f ? Mathf.Min(52f, Dikey(hf * 1.9f, rA)) : Dikey(hf, rA);   // yatay görüş açısından dikeye çevrilir
    }
    float heliA;
}
