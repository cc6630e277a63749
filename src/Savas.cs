using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tüm sahayı yöneten merkez. Takım motorları:
/// destekler eksilince piyade üretir, esnek cephe çeker, hedef seçip ateş ettirir.
/// Mermi/roket/bomba/topçu simülasyonu ve alan hasarı burada.
///
/// Performans: yakınlık kare hücrelerinde O(1)-ortalama yapılır.
/// </summary>
public class Savas : MonoBehaviour
{
    /// <summary>
    /// Singleton assigned in Awake; other code reaches the battle through Savas.I.
    /// </summary>
    public static Savas I;
    public static readonly System.Globalization.CultureInfo TR = new("tr-TR");
    /// <summary>
    /// Cap on living infantry per team; Dogur stops releasing soldiers while AskerSayi is at or
    /// above 42.
    /// </summary>
    public const int SAHA = 42;
    /// <summary>
    /// Every spawned unit, dead ones included, until departure or round reset; Update ticks each
    /// entry.
    /// </summary>
    public readonly List<Birim> hepsi = new();
    /// <summary>
    /// Living units indexed by team; Oldu and Cikar remove units, so targeting and area damage read
    /// only from here.
    /// </summary>
    public readonly List<Birim>[] canli = { new(), new() };
    /// <summary>
    /// Spawned vehicles. Oldu does not remove a destroyed vehicle, so readers check canli or the
    /// Unity null test.
    /// </summary>
    public readonly List<Birim> araclar = new();
    /// <summary>
    /// Pending infantry requests per team; types from Zirhli upward go to aracYedek instead.
    /// </summary>
    public readonly Queue<Istek>[] yedek = { new(), new() };
    readonly Queue<Istek>[] aracYedek = { new(), new() };
    /// <summary>
    /// zafer counts rounds won, dusurulen counts deaths credited to the opposing team, and destek
    /// sums requested units.
    /// </summary>
    public int[] zafer = new int[2], dusurulen = new int[2], destek = new int[2];
    /// <summary>
    /// kazanan is -1 while a round is running, otherwise the winning team index.
    /// </summary>
    public int tur = 1, kazanan = -1;

    // Cephe — 1 ileri, -1 geri; 62 m e ulaşınca tur biter.
    public const float TUR_SINIR = 62f;
    /// <summary>
    /// F is the front's z position and Fhiz its speed; a positive F favours team 0, which wins at
    /// +62.
    /// </summary>
    public float F, Fhiz;
    /// <summary>
    /// One flag per trench, sized in Kur and cleared each round.
    /// </summary>
    public bool[] siperDolu;
    /// <summary>
    /// turT counts seconds since the round began; bitisT counts down after a win until YeniTur.
    /// </summary>
    public float turT, bitisT;
    public bool basladi; // Magazin sonrası açılır
    public float sonOlayT; // son sunucu desteği
    public Birim takimKaynak;
    // Takım başına üretim sayaçları
    float[] dogT = new float[2];
    /// <summary>
    /// tabanT paces the small base trickle; aracT spaces vehicle arrivals at 2.5 s.
    /// </summary>
    float[] tabanT = new float[2];
    float[] aracT = new float[2];

    /// <summary>
    /// Counts living infantry only, skipping vehicles.
    /// </summary>
    public int AskerSayi(int t)
    {
        int s = 0;
        var l = canli[t];
        for (int i = 0; i < l.Count; i++) if (!l[i].Arac) s++;
        return s;
    }

    /// <summary>
    /// Requests still waiting, infantry and vehicle queues combined.
    /// </summary>
    public int YedekSayi(int t) => yedek[t].Count + aracYedek[t].Count;
    /// <summary>
    /// Kill counts per announced name, used for milestone announcements and cleared each round.
    /// </summary>
    readonly Dictionary<string, int> anSay = new();
    /// <summary>
    /// Departing vehicles are removed from hepsi after the tick loop, which keeps that loop's
    /// indices valid.
    /// </summary>
    readonly List<Birim> cikacak = new();
    /// <summary>
    /// Grid key to the infantry in that 1.6 m cell; rebuilt every frame.
    /// </summary>
    readonly Dictionary<int, List<Birim>> izgara = new();
    readonly Stack<List<Birim>> bosListe = new(); // kova yeniden kullanımı
    /// <summary>
    /// Bullet hits waiting out their flight time.
    /// </summary>
    readonly List<Vurus> vurus = new();
    /// <summary>
    /// Rockets, shells, bombs and falling strikes in flight.
    /// </summary>
    readonly List<Atilan> gulleler = new();
    /// <summary>
    /// Kill counts that trigger an announcement, matched exactly.
    /// </summary>
    static readonly int[] ESIK = { 5, 10, 25, 50, 100, 200 };

    public struct Istek
    {
        /// <summary>
        /// One queued unit: its type, optional display name and picture, and whether the name is
        /// shown.
        /// </summary>
        public Tur tur; public string isim; public string resim; public bool goster;
    }
    /// <summary>
    /// t is the remaining flight time, h the damage, b the target (null for a miss), k the shooter,
    /// n the muzzle and p the impact point.
    /// </summary>
    struct Vurus { public float t, h; public Birim b, k; public Vector3 n, p; }
    class Atilan
    {
        public Vector3 p, v;
        public Birim kim, hedef;
        public string sahip;
        public Transform tr;
        public Vector3 hd;         // iniş noktası
        /// <summary>
        /// guc is damage and r is blast radius. takim supplies the team only for type 3; other
        /// types take it from kim. For rockets iz is a trail timer, and for type 3 it is a
        /// whistle-played flag.
        /// </summary>
        public float guc, r, takim, iz;
        public int tip; // 0 roket, 1 top, 2 bomba, 3 topçu isabeti (gökten iniş)
        public float t;
    }

    /// <summary>
    /// Sets the singleton before any Start or Update runs.
    /// </summary>
    private void Awake() => I = this;

    /// <summary>
    /// Sizes the trench flags to the world's trench count; call after Dunya is set up.
    /// </summary>
    public void Kur()
    {
        siperDolu = new bool[Dunya.I.siperler.Count];
        Asker.Isit(26);
    }

    // ---------------------------------------------------------------
    // Cephe geometrisi

    public static float Genislik(float z) => Dunya.Genislik(z);

    /// Koridorda yanal bütünlüğü koruyan x (cephe dolgusu).
    public static float KoridorX(ref float yanal, bool ilk, float z)
    {
        // Every call except the first random-walks yanal by up to ±0.45, clamped to [-1,1].
        // Raising it to the power 1.05 pulls values slightly toward the centre, and the result is
        // scaled by Genislik(z)-0.4. Example: yanal 0.5 with Genislik 10 gives 0.483·9.6 ≈ 4.64.
        if (!ilk) yanal = Mathf.Clamp(yanal + Random.Range(-0.45f, 0.45f), -1f, 1f);
        return Mathf.Sign(yanal) * Mathf.Pow(Mathf.Abs(yanal), 1.05f) * (Genislik(z) - 0.4f);
    }

    // ---------------------------------------------------------------
    // Destek / üretim

    public void Destek(int t, Tur tur, int adet, string isim, string resim = null, bool gizli = false)
    {
        // A null name becomes empty so the Length checks below work.
        isim ??= "";
        for (int i = 0; i < adet; i++)
        {
            // Relies on enum order: Zirhli and every later type go to the vehicle queue.
            var q = tur >= Tur.Zirhli ? aracYedek[t] : yedek[t];
            // Each queue holds at most 900 requests; extras are dropped, yet destek still adds the
            // full adet.
            if (q.Count >= 900) break;
            // The name is shown only for named requests that are not hidden.
            q.Enqueue(new Istek { tur = tur, isim = isim, resim = resim ?? "", goster = isim.Length > 0 && !gizli });
        }
        destek[t] += adet;
        sonOlayT = Time.time;
        // The reinforcement voice line plays only for batches of 10 or more Piyade.
        if (tur == Tur.Piyade && adet >= 10) Seslendirme.I?.Takviye(t);
    }

    void Dogur(int t, float dt)
    {
        // All three timers tick every frame whether or not they fire.
        dogT[t] -= dt;
        tabanT[t] -= dt;
        aracT[t] -= dt;
        int k = AskerSayi(t);
        // Desteklerden bağımsız küçük taban akışı
        if (tabanT[t] <= 0f && k + yedek[t].Count < 6)
        {
            // The trickle adds one soldier every 0.55–1 s while living plus queued infantry is
            // under 6. Each Random.value is drawn separately, so the odds come out near 12%
            // Makineli, 7% Keskin, 5.7% Roketci and 75% Piyade.
            tabanT[t] = Random.Range(0.55f, 1.0f);
            yedek[t].Enqueue(new Istek
            {
                tur = Random.value < 0.12f ? Tur.Makineli
                      : Random.value < 0.08f ? Tur.Keskin
                      : Random.value < 0.07f ? Tur.Roketci : Tur.Piyade
            });
        }
        // Releases one queued soldier once the cooldown has expired and the team is under SAHA.
        if (dogT[t] <= 0f && yedek[t].Count > 0 && k < SAHA)
        {
            bool acil = turT < 0.8f; // tur ilk anı: gecikme olmasın
            // During the round's first 0.8 s the cooldown is zero, so queued soldiers enter one
            // per frame. Afterwards the gap is 0.10 s when more than 25 are queued and 0.24 s
            // otherwise.
            dogT[t] = acil ? 0f : (yedek[t].Count > 25 ? 0.10f : 0.24f);
            var istek = yedek[t].Dequeue();
            // Team 0 advances toward +z, so its rear lies at lower z and team 1's rear at higher
            // z.
            float s = t == 0 ? 1 : -1;
            // Spawn depth behind the front: 9–30 m in the opening moments, then 40–47 m for team 0
            // and 50–60 m for team 1. Example: F=10 for team 1 gives hz between 60 and 70.
            float hz = F - s * (acil ? Random.Range(9f, 30f)
                                     : t == 0 ? Random.Range(40f, 47f) : Random.Range(50f, 60f));
            // Cephenin arkasından gir ve çakışmayan, açık bir şerit bul.
            float yanal = Random.Range(-1f, 1f);
            // Lateral offset from the road centre Dunya.Yol, keeping 1.5 m inside the corridor
            // width.
            float g = Dunya.Yol(hz) + yanal * (Genislik(hz) - 1.5f);
            // Up to 8 tries. A spot is rejected within about 1.26 m of a living teammate, within
            // about 4.47 m of a vehicle (squared limits 1.6 and 20), or where Harita.Acik fails.
            // Each retry picks a new lane and steps 0–1.6 m further back. After 8 failures the
            // last candidate is used anyway.
            for (int deneme = 0; deneme < 8; deneme++)
            {
                bool dolu = false;
                foreach (var b in canli[t])
                {
                    var p = b.transform.position;
                    if ((p.x - g) * (p.x - g) + (p.z - hz) * (p.z - hz) < (b.Arac ? 20f : 1.6f)) { dolu = true; break; }
                }
                if (!dolu && Harita.Acik(g, hz)) break;
                yanal = Random.Range(-1f, 1f);
                hz -= s * Random.Range(0f, 1.6f);
                g = Dunya.Yol(hz) + yanal * (Genislik(hz) - 1.5f);
            }
            Dunya.I.Cik(ref g, ref hz, .5f);
            var a = Asker.Al(t, istek.tur, Dunya.Yere(g, hz), istek.isim);
            // 1e6 marks the name as displayed; IsimDevret treats isimT <= 0 as not displayed.
            a.isimT = istek.goster ? 1e6f : 0f;
            a.resim = istek.resim ?? "";
            Ekle(a);
        }
        // Vehicles have their own timer and a limit of 3 living per team. While 3 are active the
        // timer stays expired, so the check repeats every frame.
        if (aracT[t] <= 0f && aracYedek[t].Count > 0)
        {
            int aktif = 0;
            foreach (var ar in araclar) if (ar.takim == t && ar.canli) aktif++;
            if (aktif < 3)
            {
                aracT[t] = 2.5f;
                var istek = aracYedek[t].Dequeue();
                // Helicopters and ground vehicles come from separate factories.
                Birim ar2 = istek.tur == Tur.Helikopter ? Helikopter.Al(t, istek.isim) : KaraAraci.Al(t, istek.tur, istek.isim);
                ar2.resim = istek.resim ?? "";
                // Only named vehicles get a displayed name.
                if (ar2.isim.Length > 0) ar2.isimT = 1e6f;
                Ekle(ar2);
                araclar.Add(ar2);
                Kamera.I.AracGeldi(ar2);
                Seslendirme.I?.AracGeldi(ar2);
            }
        }
    }

    /// <summary>
    /// Registers a unit for ticking and for its team's living list; vehicles are also added to
    /// araclar by the caller.
    /// </summary>
    void Ekle(Birim b) { hepsi.Add(b); canli[b.takim].Add(b); }

    /// Anons: vuran birimin ismi, yoksa sahibin adı; araç vuruşlarında ve 5·10·25·50·100·200
    /// eşiklerinde duyurulur.
    public void Vurdu(Birim kim, Birim olen, string sahip)
    {
        // Nothing is announced for a null victim or once the round has a winner.
        if (olen == null || kazanan >= 0) return;
        bool uz = kim != null;
        // The speaker is the shooter's own name if it has one, else the owner name. Without a
        // shooter the credited team is the victim's opponent.
        string dil = uz && kim.isim.Length > 0 ? kim.isim : sahip;
        if (string.IsNullOrEmpty(dil)) return;
        int ben = uz ? kim.takim : 1 - olen.takim;
        // Kills on one's own team are never announced.
        if (olen.takim == ben) return;
        string res = uz && kim.resim.Length > 0 ? kim.resim : Olaylar.Resim(dil);
        string renk = olen.takim == 0 ? "mavi" : "kırmızı";
        // Vehicle kills are announced every time and are not counted toward milestones.
        if (olen.Arac)
        {
            string ad = olen.tur == Tur.Tank ? "tankı" : olen.tur == Tur.Helikopter ? "helikopteri" : "zırhlı aracı";
            Arayuz.I.An(dil, res, ben, renk + " " + ad + " vurdu", true);
            return;
        }
        // The count is per name across the round; the announcement fires only when it equals a
        // threshold, such as the 25th kill.
        anSay.TryGetValue(dil, out int c);
        anSay[dil] = ++c;
        if (System.Array.IndexOf(ESIK, c) >= 0)
            Arayuz.I.An(dil, res, ben, c + " düşmanı durdurdu", false);
    }

    /// İsim taşıyan birim düşerse aynı isimli, ismi gösterilmeyen ilk piyadeye devredilir.
    public void IsimDevret(Birim o)
    {
        // Hands the displayed name to the first living infantryman carrying the same name whose
        // name is not yet displayed.
        if (o.isim.Length == 0) return;
        foreach (var b in canli[o.takim])
            if (b != o && b.canli && !b.Arac && b.isimT <= 0f && b.isim == o.isim)
            { b.isimT = 1e6f; return; }
    }

    /// Sahneyi terk eden araç
    public void Cikar(Birim b) { cikacak.Add(b); canli[b.takim].Remove(b); araclar.Remove(b); }

    /// <summary>
    /// The unit stays in hepsi until the round resets. Every death counts toward the other team's
    /// tally, and vehicle deaths also get a log line, a camera event and a voice cue.
    /// </summary>
    public void Oldu(Birim b)
    {
        canli[b.takim].Remove(b); // ölü hedef olmasın
        dusurulen[1 - b.takim]++; // piyadeyi de sayar (tur sonucu)
        if (b.Arac)
        {
            Arayuz.I.Satir((b.takim == 0 ? "Mavi " : "Kırmızı ") + Ad(b.tur).ToLower(TR) + " vuruldu", 1 - b.takim);
            Kamera.I.Olay(b.transform.position, 1, 3.6f);
            Seslendirme.I?.AracVuruldu();
        }
    }

    /// <summary>
    /// Any type not listed, including values outside the enum, maps to Helikopter.
    /// </summary>
    public static string Ad(Tur t) => t switch
    {
        Tur.Piyade => "Piyade",
        Tur.Bombaci => "Bombacı",
        Tur.Makineli => "Makineli",
        Tur.Keskin => "Keskin nişancı",
        Tur.Roketci => "Roketçi",
        Tur.Zirhli => "Zırhlı araç",
        Tur.Tank => "Tank",
        _ => "Helikopter"
    };

    // ---------------------------------------------------------------
    // Ana döngü

    void Update()
    {
        // Clamps a long frame to 50 ms so the front and projectiles never jump further than that
        // in one step.
        float dt = Mathf.Min(Time.deltaTime, 0.05f);
        // Nothing advances before the start, timers included.
        if (!basladi) return;
        // Spawning stops once a winner is decided.
        if (kazanan < 0) { Dogur(0, dt); Dogur(1, dt); }

        // Units tick before the grid rebuild, so grid queries made inside Kare see positions from
        // the previous frame's build.
        for (int i = 0; i < hepsi.Count; i++) hepsi[i].Kare(dt);
        if (cikacak.Count > 0) { foreach (var c in cikacak) hepsi.Remove(c); cikacak.Clear(); }

        Harita.Kare();
        IzgaraKur();
        CepheKare(dt);
        MermiKare(dt);

        // After a win, bitisT runs down from 9 s and then starts the next round.
        if (kazanan >= 0)
        {
            bitisT -= dt;
            if (bitisT <= 0f) YeniTur();
        }
    }

    void CepheKare(float dt)
    {
        // turT keeps counting after a win; the front itself is frozen.
        turT += dt;
        if (kazanan >= 0) return; // tur biterken cephe durur
        // Çekişme: cepheye yakın birimlerin ağırlıkları karşılaştırılır
        float[] val = new float[2];
        // Each unit adds its Agirlik scaled by distance to the front: full weight within 24 m,
        // half at 35 m and none beyond 46 m.
        for (int t = 0; t < 2; t++)
            foreach (var b in canli[t])
            {
                float az = Mathf.Abs(b.transform.position.z - F);
                val[t] += b.Agirlik * Mathf.Clamp01((46f - az) / 22f);
            }
        // The constant 8 damps swings when few units are near; b2 stays within (-1, 1).
        float tot = val[0] + val[1] + 8f;
        float b2 = (val[0] - val[1]) / tot;
        // Dominance gain is 1 until 120 s, then rises linearly to 2.6 at 300 s.
        float hak = 1f + Mathf.Clamp01((turT - 120f) / 180f) * 1.6f; // yavaş yavaş hakimiyet
        // A 0.03 dead zone, then gain 2.6·hak. Example: weights 30 and 20 give b2 = 10/58 ≈ 0.172,
        // so the target is (0.172−0.03)·2.6 ≈ 0.37 m/s at hak 1.
        float hedef = Mathf.Sign(b2) * Mathf.Max(0f, Mathf.Abs(b2) - 0.03f) * 2.6f * hak;
        // The target speed is clamped to ±1.7, and Fhiz eases toward it at 0.5 m/s².
        Fhiz = Mathf.MoveTowards(Fhiz, Mathf.Clamp(hedef, -1.7f, 1.7f), dt * 0.5f);
        F += Fhiz * dt;
        // Reaching ±62 clamps F and ends the round; a positive front means team 0 won.
        if (Mathf.Abs(F) >= TUR_SINIR) { F = Mathf.Sign(F) * TUR_SINIR; Bitti(F > 0 ? 0 : 1); }
    }

    void Bitti(int t)
    {
        // Setting kazanan here stops spawning, front movement and further kill announcements.
        kazanan = t;
        zafer[t]++;
        bitisT = 9f;
        Arayuz.I.Zafer(t);
        Seslendirme.I?.Zafer(t);
        Ses.Cal2D(t == 0 ? "zafer" : "zafer", 0.8f);
        Kamera.I.Bitis();
        // Tur temizliği: kaybedenlerin bir kısmı düşer, kalanı tur sonuna geçer
        for (int i = canli[1 - t].Count - 1; i >= 0; i--)
        {
            var b = canli[1 - t][i];
            // Every losing vehicle and about 45% of losing infantry take 999 damage from a point
            // 10 m along their Yon. The remaining infantry get TurBitti(false).
            if (Random.value < 0.45f || b.Arac) b.Hasar(999f, b.transform.position + Vector3.forward * b.Yon * 10f, true);
            else if (b is Asker z) z.TurBitti(false);
        }
        // Winning soldiers get TurBitti(true).
        foreach (var b2 in canli[t]) if (b2 is Asker z2) z2.TurBitti(true);
        // Kazanan cepheden havai fişeklerle
        float s = t == 0 ? 1 : -1;
        // Five fireworks staggered 0.75 s apart, scattered from 4 m ahead of the front to 12 m
        // behind it on the winner's side.
        for (int i = 0; i < 5; i++)
            Efekt.I.Fisek(Dunya.Yere(Dunya.Yol(F) + Random.Range(-8f, 8f),
                                      F - s * Random.Range(-4f, 12f), 1.4f), t, 0.4f + i * 0.75f);
        for (int i = 0; i < 4; i++)
        {
            // Four smoke columns behind the front, alternating sides of the road.
            float h = F - s * Random.Range(2f, 13f); // cephe ardı duman perdesi
            Efekt.I.TakimDumani(Dunya.Yere(Dunya.Yol(h) + (i % 2 == 0 ? -1 : 1) * Random.Range(2.5f, 7f), h, 0.2f), t, 7.5f, 0.3f + i * 0.35f);
        }
    }

    void YeniTur()
    {
        // Advances the round counter, which also selects the world theme below.
        tur++;
        kazanan = -1;
        turT = 0; F = 0; Fhiz = 0;
        // Soldiers go through Temizle and every other unit is destroyed; the lists are emptied
        // afterwards.
        foreach (Birim b in new List<Birim>(hepsi))
            if (b is Asker a) a.Temizle(); else Destroy(b.gameObject); // havuzlu olanlar geri döner
        hepsi.Clear(); canli[0].Clear(); canli[1].Clear(); araclar.Clear();
        // Every trench flag starts free again.
        System.Array.Clear(siperDolu, 0, siperDolu.Length);
        // Kalan fırlatılmış nesneleri temizle
        foreach (var f in FindObjectsByType<Firla>(FindObjectsSortMode.None))
            Destroy(f.gameObject);
        Olaylar.TurTemizle();
        // Milestone counts restart each round.
        anSay.Clear();
        Arayuz.I.AnTemizle();
        Yikim.I.Sifirla();
        Dunya.I.IzTemizle();
        Dunya.I.Tema(tur - 1);
        Efekt.I.Temizle();
        Arayuz.I.YeniTur();
        Kamera.I.Sifirla();
        // Pending projectiles are dropped. Each team then queues ten soldiers (the first a
        // Makineli), which Dogur releases with no delay during the first 0.8 s.
        gulleler.Clear();
        // Her tur taze askerlerle başla
        for (int t = 0; t < 2; t++)
            for (int i = 0; i < 10; i++)
                yedek[t].Enqueue(new Istek { tur = i == 0 ? Tur.Makineli : Tur.Piyade });
    }

    // ---------------------------------------------------------------
    // Sorgular / savaş

    /// <summary>Görüş denetimli hedef seçimi.</summary>
    public Birim HedefBul(Birim b, float menzil, Vector3 goz)
    {
        // Candidates are only the opponent's living units; an empty list returns null immediately.
        var liste = canli[1 - b.takim];
        if (liste.Count == 0) return null;
        Birim en = null;
        float skor = 1e9f;
        // p and fw are the shooter's position and facing, used for distance and the angle penalty.
        Vector3 p = b.transform.position, fw = b.transform.forward;
        // Roketçi düşman aracına öncelik verir
        if (b.tur == Tur.Roketci && Random.value < 0.85f)
            foreach (var r in araclar)
                if (r.takim != b.takim && r.canli)
                {
                    // With 85% chance a rocketeer returns the first enemy vehicle in araclar order
                    // within range+30 m that has a clear shot.
                    Vector3 dr = r.transform.position - p;
                    if (dr.sqrMagnitude < (menzil + 30) * (menzil + 30)
                        && Harita.Atis(goz, r.Govde, 1.6f, b, r)) return r;
                }
        // Görüş ~12 örnek; saha dardayken tümü taranır
        int n = Mathf.Min(12, liste.Count);
        // With 12 or fewer enemies every one is checked in order; otherwise 12 random picks are
        // made, and they may repeat.
        for (int i = 0; i < n; i++)
        {
            var x = liste[liste.Count <= 12 ? i : Random.Range(0, liste.Count)];
            // Keskin shooters ignore helicopters.
            if (!x.canli || x is Helikopter && b.tur == Tur.Keskin) continue;
            Vector3 d = x.transform.position - p;
            float u = d.magnitude;
            // Targets beyond range or closer than 0.5 m are skipped.
            if (u > menzil || u < 0.5f) continue;
            // Score is distance plus 0–9 of noise, plus 14 for a vehicle unless the shooter is a
            // rocketeer, plus 0.1 per degree off facing. Example: infantry 20 m away at 30° with
            // noise 4 scores 27.
            float sk = u + Random.Range(0f, 9f) + (x.Arac && b.tur != Tur.Roketci ? 14 : 0) + Vector3.Angle(fw, d) * 0.1f;
            // The line-of-sight test runs only for a candidate that would beat the current best.
            if (sk < skor && Harita.Atis(goz, x.Govde, goz.y - p.y + 0.1f, b, x)) { skor = sk; en = x; }
        }
        return en;
    }

    /// <summary>Görüş denetimsiz hedef seçimi.</summary>
    public Birim HedefBul(Birim b, float menzil)
    {
        // A cheaper variant without sight checks.
        var liste = canli[1 - b.takim];
        if (liste.Count == 0) return null;
        Birim en = null;
        float skor = 1e9f;
        Vector3 p = b.transform.position;
        // Rocketeers and tanks return, with 85% chance, any enemy vehicle within range+30 m.
        if ((b.tur == Tur.Roketci || b.tur == Tur.Tank) && Random.value < 0.85f)
            foreach (var r in araclar)
                if (r.takim != b.takim && r.canli && (r.transform.position - p).sqrMagnitude < (menzil + 30) * (menzil + 30))
                    return r;
        // Nine random picks whatever the list size, with 0–14 of noise and no angle term.
        int n = Mathf.Min(9, liste.Count);
        for (int i = 0; i < n; i++)
        {
            var x = liste[Random.Range(0, liste.Count)];
            if (!x.canli || x is Helikopter && b.tur == Tur.Keskin) continue;
            float u = (x.transform.position - p).magnitude;
            if (u > menzil) continue;
            float sk = u + Random.Range(0f, 14f) + (x.Arac && b.tur != Tur.Roketci ? 14 : 0);
            if (sk < skor) { skor = sk; en = x; }
        }
        return en;
    }

    // Kare hücreli ızgara
    static int Anahtar(float x, float z) =>
        Mathf.FloorToInt(x / 1.6f) * 7919 + Mathf.FloorToInt(z / 1.6f);

    /// <summary>
    /// Keys come from Anahtar: floor(x/1.6)·7919 + floor(z/1.6). Example: x=3.3, z=-0.5 gives cells
    /// 2 and -1, so key 15837.
    /// </summary>
    void IzgaraKur()
    {
        // Last frame's lists are emptied and pooled in bosListe so rebuilding allocates nothing
        // once the pool is warm.
        foreach (var kv in izgara)
        {
            kv.Value.Clear();
            bosListe.Push(kv.Value);
        }
        izgara.Clear();
        for (int t = 0; t < 2; t++)
            foreach (var b in canli[t])
            {
                if (b.Arac) continue; // piyade engeli; araçlar AracCik'te ayrı
                var p = b.transform.position;
                int k = Anahtar(p.x, p.z);
                if (!izgara.TryGetValue(k, out var liste))
                { liste = bosListe.Count > 0 ? bosListe.Pop() : new List<Birim>(); izgara[k] = liste; }
                liste.Add(b);
            }
    }

    /// <summary>İtme: komşu kareler, 1.45 m yarıçap; sonuç x,z düzleminde.</summary>
    public Vector2 Itme(Birim b, float x, float z)
    {
        // Scans the 3×3 cells around (x,z); cells are 1.6 m wide, which covers the 1.45 m radius.
        // Each neighbour adds a push away from itself of strength 1.45−d, and the sum is clamped
        // to length 1. Example: a neighbour 0.45 m away pushes with strength 1.
        Vector2 it = Vector2.zero;
        for (int dx = -1; dx <= 1; dx++)
            for (int dz = -1; dz <= 1; dz++)
            {
                if (!izgara.TryGetValue(Anahtar(x + dx * 1.6f, z + dz * 1.6f), out var liste)) continue;
                foreach (var o in liste)
                {
                    if (o == b) continue;
                    Vector3 q = o.transform.position;
                    float ax = x - q.x, az = z - q.z, d2 = ax * ax + az * az;
                    // Coincident points are skipped to avoid dividing by zero.
                    if (d2 > 1.45f * 1.45f || d2 < 1e-5f) continue;
                    float d = Mathf.Sqrt(d2);
                    it += new Vector2(ax, az) / d * (1.45f - d);
                }
            }
        return Vector2.ClampMagnitude(it, 1f);
    }

    /// <summary>0.6 m'den yakın yürüyenleri yanlara ayırır (x,z düzleminde).</summary>
    public void Ayikla(Birim b, ref float x, ref float z)
    {
        // Within 0.6 m (0.36 squared), the point moves directly by 0.55·(0.6−d). Example: d=0.2
        // moves it 0.22 m. x and z update as neighbours are processed, so later distances are
        // measured from the moved point.
        for (int dx = -1; dx <= 1; dx++)
            for (int dz = -1; dz <= 1; dz++)
            {
                if (!izgara.TryGetValue(Anahtar(x + dx * 1.6f, z + dz * 1.6f), out var liste)) continue;
                foreach (var o in liste)
                {
                    if (o == b) continue;
                    Vector3 q = o.transform.position;
                    float ax = x - q.x, az = z - q.z, d2 = ax * ax + az * az;
                    if (d2 > 0.36f) continue;
                    float d = Mathf.Sqrt(d2);
                    // An exact overlap gets a random direction so the pair can separate.
                    if (d < 0.01f) { ax = Random.value - 0.5f; az = Random.value - 0.5f; d = Mathf.Max(0.01f, Mathf.Sqrt(ax * ax + az * az)); }
                    float push = (0.6f - Mathf.Min(0.6f, Mathf.Sqrt(d2))) * 0.55f;
                    x += ax / d * push;
                    z += az / d * push;
                }
            }
    }

    /// <summary>Kara araçlarının gövdesi içine düşen noktayı en yakın kenara taşır.</summary>
    public bool AracCik(ref float x, ref float z)
    {
        // Helicopters are ignored. A vehicle whose centre is more than 5.2 m away on either axis
        // is rejected cheaply before the local-space test.
        bool ite = false;
        foreach (var o in araclar)
        {
            if (!o || o is Helikopter) continue;
            var tr = o.transform;
            Vector3 p = tr.position;
            if (Mathf.Abs(x - p.x) > 5.2f || Mathf.Abs(z - p.z) > 5.2f) continue;
            Vector3 l = tr.InverseTransformPoint(new Vector3(x, p.y, z));
            const float gx = 2.15f, gz = 4.05f; // gövde + pay
            // The body box has half-extents 2.15 by 4.05 in the vehicle's local frame.
            if (Mathf.Abs(l.x) >= gx || Mathf.Abs(l.z) >= gz) continue;
            // En sığ eksene it
            if (gx - Mathf.Abs(l.x) < gz - Mathf.Abs(l.z)) l.x = Mathf.Sign(l.x) * (gx + 0.010f);
            else l.z = Mathf.Sign(l.z) * (gz + 0.010f);
            // The point leaves along the axis with the smaller overlap, 1 cm past the edge.
            // Example: local (1.9, 1.0) has gaps 0.25 and 3.05, so x becomes 2.16.
            Vector3 w = tr.TransformPoint(l);
            x = w.x; z = w.z; ite = true;
        }
        return ite;
    }

    /// <summary>Nokta, yaklaşan ya da duran bir kara aracının yolunda mı?</summary>
    public bool AracGeliyor(float x, float z)
    {
        // Tests the point in each ground vehicle's local frame: lateral under 2.7 m, from 4.2 m
        // behind to 4.2 + Hiz·2.3 + 1.5 ahead. Example: Hiz 2 reaches 10.3 m ahead.
        foreach (var b in araclar)
        {
            if (!(b is KaraAraci ka) || !b) continue;
            Vector3 l = ka.transform.InverseTransformPoint(new Vector3(x, ka.transform.position.y, z));
            float gid = ka.Hiz * 2.3f + 1.5f;
            if (Mathf.Abs(l.x) < 2.7f && l.z > -4.2f && l.z < 4.2f + Mathf.Max(0, gid))
                if (Mathf.Abs(ka.Hiz) > 0.4f || Mathf.Abs(l.x) < 2.0f && Mathf.Abs(l.z) < 4.0f) return true;
        }
        return false;
    }

    /// <summary>
    /// Takım arkadaşlarıyla yumuşak ayrışma ve araçların yayayı yana itmesi; x,z düzleminde.
    /// </summary>
    public void Ayir(Birim b, ref float x, ref float z, float dt)
    {
        // The grid holds infantry of both teams, so any neighbour within about 0.975 m pushes. The
        // step is (0.97−d)·2.6·dt, making separation gradual rather than instant like Ayikla.
        for (int dx = -1; dx <= 1; dx++)
            for (int dz = -1; dz <= 1; dz++)
            {
                if (!izgara.TryGetValue(Anahtar(x + dx * 1.6f, z + dz * 1.6f), out var liste)) continue;
                foreach (var o in liste)
                {
                    if (o == b) continue;
                    Vector3 q = o.transform.position;
                    float ax = x - q.x, az = z - q.z, d2 = ax * ax + az * az;
                    if (d2 > 0.95f || d2 < 1e-5f) continue;
                    float d = Mathf.Sqrt(d2), over = (0.97f - d) * 2.6f * dt;
                    x += ax / d * over;
                    z += az / d * over;
                }
            }
        // Araçlar yayayı kenarına iter
        foreach (var c in araclar)
        {
            // A point inside a ground vehicle's 2.3 by 4.1 box slides sideways toward 2.4 m at 5
            // m/s, staying on its own side.
            if (c is Helikopter || !c) continue;
            Vector3 l = c.transform.InverseTransformPoint(new Vector3(x, c.transform.position.y, z));
            if (Mathf.Abs(l.x) < 2.3f && Mathf.Abs(l.z) < 4.1f)
            {
                l.x = Mathf.Sign(l.x) * Mathf.MoveTowards(Mathf.Abs(l.x), 2.4f, dt * 5f);
                Vector3 w = c.transform.TransformPoint(l);
                x = w.x; z = w.z;
            }
        }
    }

    /// <summary>Menzilli atış: isabet olasılığıyla vurur, ıskalayan mermi hedefin ardında zemine düşer.</summary>
    public void Mermi(Birim kim, Vector3 n, Birim hedef, float isabet, float hasar, bool izli, bool agir = false)
    {
        // One roll decides the hit. A hit lands within 0.2 m of the body centre; a miss scatters
        // 1.1 m (1.6 m on vehicles) plus -0.6 to 0.7 m vertically.
        if (hedef == null) return;
        bool vurur = Random.value < isabet;
        Vector3 h = hedef.Govde + (vurur
            ? Random.insideUnitSphere * 0.2f
            : Random.insideUnitSphere * (hedef.Arac ? 1.6f : 1.1f) + Vector3.up * Random.Range(-0.6f, 0.7f));
        Vector3 dir = (h - n).normalized;
        Efekt.I.Namlu(n, dir, agir ? 1.5f : 1f);
        if (izli) Efekt.I.Iz(n, h, agir ? 1.3f : 1f);
        if (kim.tur == Tur.Keskin) Ses.Cal("keskin", n, 0.9f, Random.Range(0.95f, 1.06f), 3);
        else if (!agir && kim.tur != Tur.Makineli) Ses.Cal("tufek", n, 0.62f, Random.Range(0.93f, 1.08f), 2);
        // Flight time at 420 m/s; 42 m takes 0.1 s before damage lands in MermiKare.
        float u = (h - n).magnitude / 420f;
        if (vurur)
        {
            vurus.Add(new Vurus { t = u, b = hedef, h = hasar, n = n, p = h, k = kim });
            return;
        }
        // A miss lands 0.5–6 m past the aim point. If that spot is over 2.2 m above the ground, no
        // ground hit is made, only Bastir on a soldier target.
        Vector3 p = h + dir * Random.Range(0.5f, 6f);
        float yp = Dunya.H(p.x, p.z);
        if (p.y > yp + 2.2f) { if (hedef is Asker za0) za0.Bastir(0.1f); return; } // mermi hedefin üstünden geçer
        p.y = yp;
        if (hedef is Asker za) { za.Bastir(0.12f); if (Random.value < 0.25f) Ses.Cal("vizilti", hedef.Govde, 0.7f, Random.Range(0.85f, 1.2f), 1); } // yakın ıska vızıltısı
        vurus.Add(new Vurus { t = u, p = p, n = n });
    }

    /// <summary>Seri atış sesi — atış sayısı arttıkça varyasyon değişir.</summary>
    public void SeriSes(Vector3 n, int atis, bool agir) =>
        Ses.Cal(agir ? "agir" : "makineli", n, agir ? 0.75f : 0.62f, Random.Range(0.95f, 1.06f), agir ? 4 : 3, atis < 10 ? 0 : (atis < 14 ? 1 : 2));

    /// <summary>
    /// Scatter is tighter on vehicles (0.9 m) than on infantry (1.6 m). The rocket leaves at 34
    /// m/s, then MermiKare accelerates it toward 62 m/s; damage 11·guc, radius 3.6.
    /// </summary>
    public void Roket(Birim kim, Vector3 n, Birim hedef, float guc)
    {
        if (hedef == null) return;
        Vector3 h = hedef.Govde + Random.insideUnitSphere * (hedef.Arac ? 0.9f : 1.6f);
        Efekt.I.RoketCikis(n, (h - n).normalized);
        Ses.Cal("roket", n, 0.9f, Random.Range(0.95f, 1.1f), 4);
        gulleler.Add(new Atilan { p = n, v = (h - n).normalized * 34f, kim = kim, guc = 11 * guc, r = 3.6f, tip = 0, hedef = hedef, hd = h });
    }

    /// <summary>
    /// Shell at 150 m/s with damage 13 and radius 4.6; against infantry it aims 0.3 m above the
    /// ground.
    /// </summary>
    public void Gulle(Birim kim, Vector3 n, Birim hedef)
    {
        if (hedef == null) return;
        Vector3 h = hedef.Govde + Random.insideUnitSphere * 1.3f;
        if (!hedef.Arac) h.y = Dunya.H(h.x, h.z) + 0.3f; // piyadede top yere iner
        gulleler.Add(new Atilan { p = n, v = (h - n).normalized * 150f, kim = kim, guc = 13, r = 4.6f, tip = 1, hedef = hedef, hd = h });
    }

    /// <summary>
    /// Target scatter is ±1.8 m. Flight time x = distance/13, clamped to 0.9–2.2 s. An upward 4.9·x
    /// cancels gravity's 4.9·x² drop, so the bomb reaches hd after x seconds, and its fuse adds
    /// 0.25 s. Example: 26 m gives x=2 and an upward speed of 9.8.
    /// </summary>
    public void Bomba(Birim kim, Vector3 n, Vector3 hd)
    {
        hd += new Vector3(Random.Range(-1.8f, 1.8f), 0, Random.Range(-1.8f, 1.8f));
        var off = hd - n;
        float x = Mathf.Clamp(off.magnitude / 13f, 0.9f, 2.2f); // yakına kısa, uzağa uzun uçuş
        Vector3 v = off / x + Vector3.up * 4.9f * x; // parabol
        gulleler.Add(new Atilan { p = n, v = v, kim = kim, guc = 4.5f, r = 3.6f, tip = 2, t = x + 0.25f, hd = hd });
    }

    /// <summary>Gökten inen isabet: gecikmeden sonra hd noktasına düşer.</summary>
    public void Dusen(int takim, Vector3 hd, float gecikme, float guc, float r, string sahip = null)
    {
        // Starts 70 m above hd with ±8 m x offset; the team is stored because no shooter unit
        // exists.
        gulleler.Add(new Atilan
        {
            sahip = sahip, p = hd + new Vector3(Random.Range(-8f, 8f), 70f, 0f), v = Vector3.zero,
            tip = 3, t = gecikme, guc = guc, r = r, hd = hd, takim = takim
        });
    }

    /// <summary>
    /// Topçu isabeti: düşman birimlerinin yakınına, cephenin düşman tarafına gecikmeli dokuz mermi.
    /// </summary>
    public void Topcu(int takim, string isim)
    {
        // Nine shells, each near a random enemy unit ±5 m. Any closer than 4 m to the enemy side
        // of the front is moved 5–15 m past it. Delays are 1.2 + 0.42·i + 0–0.2 s, so the last
        // lands at about 4.6–4.8 s.
        float s = takim == 0 ? 1 : -1;
        for (int i = 0; i < 9; i++)
        {
            Vector3 c = Kume(1 - takim);
            c += new Vector3(Random.Range(-5f, 5f), 0, Random.Range(-5f, 5f));
            // kendi tarafına düşmesin — cephenin düşman tarafına al
            if ((c.z - F) * s < 4f) c.z = F + s * Random.Range(5f, 15f);
            Dusen(takim, Dunya.Yere(c.x, c.z, 0f), 1.2f + i * 0.42f + Random.Range(0f, 0.2f), 9f, 5f, isim);
        }
        Kamera.I.Olay(Dunya.Yere(Dunya.Yol(F), F + s * 10, 0f), 2, 4.2f);
        Seslendirme.I?.Topcu(takim);
    }

    /// <summary>Hava saldırısı: jet geçişi</summary>
    public void HavaSaldirisi(int takim, string isim)
    {
        // Only starts the jet pass and voice cue; no damage is dealt here.
        JetGecis.Baslat(takim, false, isim);
        Seslendirme.I?.HavaSaldirisi(takim);
    }

    /// <summary>Takımdan rastgele bir birimin konumu; takım boşsa cephe noktası.</summary>
    public Vector3 Kume(int takim)
    {
        // Falls back to the road centre at the front when the team has no living units.
        var l = canli[takim];
        if (l.Count == 0) return new Vector3(Dunya.Yol(F), 0, F);
        return l[Random.Range(0, l.Count)].transform.position;
    }

    void MermiKare(float dt)
    {
        // Vurus is a struct, so the decremented copy must be written back.
        for (int i = vurus.Count - 1; i >= 0; i--)
        {
            var v = vurus[i];
            v.t -= dt;
            if (v.t > 0) { vurus[i] = v; continue; }
            vurus.RemoveAt(i);
            // A null target marks a miss. The Unity bool test then skips destroyed objects, and
            // Vurdu runs only if this hit killed the target.
            if (v.b != null)
            {
                if (v.b && v.b.canli)
                {
                    if (v.b.Arac)
                        Efekt.I.Kivilcim(v.p, (v.n - v.p).normalized);
                    else
                        Efekt.I.Isabet(v.p, (v.n - v.p).normalized);
                    v.b.Hasar(v.h, v.n, false);
                    if (!v.b.canli) Vurdu(v.k, v.b, null);
                }
            }
            else
            {
                Efekt.I.ZeminIsabet(v.p);
                // About 12% of ground hits play a ricochet sound.
                if (Random.value < 0.12f) Ses.Cal("sek", v.p, 0.35f, Random.Range(0.8f, 1.3f), 1);
            }
        }
        for (int i = gulleler.Count - 1; i >= 0; i--)
        {
            var g = gulleler[i];
            bool bit = false;
            if (g.tip == 3)
            {
                g.t -= dt;
                // The whistle plays once, 0.55 s before impact, with iz as the flag. For the last
                // 0.5 s a streak falls from 70 m to hd.
                if (g.t <= 0.55f && g.iz == 0) { g.iz = 1; Ses.Cal("islik", g.hd, 0.5f, Random.Range(0.9f, 1.15f), 3); } // ıslık geliyor
                if (g.t <= 0) { g.p = g.hd; bit = true; }
                else if (g.t < 0.5f)
                {
                    g.p = Vector3.Lerp(g.hd, g.hd + Vector3.up * 70f, g.t / 0.5f);
                    Efekt.I.Iz(g.p + Vector3.up * 3f, g.p, 1.6f); // gökten inen parlak çizgi
                }
            }
            else
            {
                // Yalnız bomba yerçekimiyle düşer
                if (g.tip == 2) g.v.y -= 9.8f * dt;
                if (g.tip == 0)
                {
                    // Rockets steer their speed toward 62 m/s at 40 m/s² and drop a trail every
                    // 0.016 s.
                    g.v = Vector3.MoveTowards(g.v, g.v.normalized * 62f, dt * 40f);
                    g.iz -= dt;
                    if (g.iz <= 0) { g.iz = 0.016f; Efekt.I.RoketIz(g.p, g.v); }
                }
                // Rockets and shells end when they pass hd (the dot product of the before and
                // after offsets becomes ≤ 0) or drop below ground; then they snap to hd.
                Vector3 onc = g.p;
                g.p += g.v * dt;
                // Only bombs use t, as a fuse counting down.
                g.t += g.tip == 2 ? -dt : 0;
                if (g.tip == 1) Efekt.I.Iz(onc, g.p, 2f);
                if (g.tip == 2)
                {
                    // Bombs stop on touching ground and explode only when the fuse runs out.
                    if (g.p.y < Dunya.H(g.p.x, g.p.z) + 0.05f) g.v = Vector3.zero;
                    if (g.t <= 0) bit = true;
                }
                else if (Vector3.Dot(g.hd - g.p, g.hd - onc) <= 0f || g.p.y < Dunya.H(g.p.x, g.p.z)) { g.p = g.hd; bit = true; }
            }
            if (!bit) continue;
            gulleler.RemoveAt(i);
            // Blast scale: 2 for falling strikes, 1.5 for shells, 1.2 for rockets, 0.8 for bombs.
            float blast = g.tip == 3 ? 2f : g.tip == 1 ? 1.5f : g.tip == 0 ? 1.2f : 0.8f;
            float yer = Dunya.H(g.p.x, g.p.z);
            // Within 1.8 m of the ground counts as a ground burst: smoke rises from the ground and
            // a scorch of radius 0.75·r is left.
            bool zemin = g.p.y < yer + 1.8f;
            var nokta = g.p; if (zemin) nokta.y = yer + 0.2f; // duman yerden
            Efekt.I.Patlama(nokta, blast, zemin);
            if (zemin) Dunya.I.Iz(nokta, g.r * 0.75f, 0.75f);
            Yikim.I.Patla(nokta, blast);
            Ses.Cal("patlama", nokta, 0.55f + blast * 0.2f, Random.Range(0.9f, 1.12f) / (0.8f + blast * 0.18f), 5);
            Kamera.I.Sars(nokta, blast * 0.38f);
            // The falling strike takes its stored team; other types take the shooter's.
            int takim = g.tip == 3 ? (int)g.takim : g.kim.takim;
            AlanHasar(takim, g.p, g.r, g.guc, g.kim, g.sahip);
        }
    }

    /// <summary>Çevre kaynaklı hasar: iki takıma da uygulanır</summary>
    public void CevreHasar(Vector3 p, float r, float guc)
    {
        // AlanHasar damages only the team opposite its argument, so calling it with both indices
        // hits everyone.
        AlanHasar(0, p, r, guc, null, null);
        AlanHasar(1, p, r, guc, null, null);
    }

    public void AlanHasar(Birim kim, Vector3 p, float r, float guc)
    {
        AlanHasar(kim.takim, p, r, guc, kim, null);
    }

    public void AlanHasar(int takim, Vector3 p, float r, float guc, Birim kim = null, string sahip = null)
    {
        // Only the opposing team's living units can be damaged.
        var liste = canli[1 - takim];
        for (int i = liste.Count - 1; i >= 0; i--)
        {
            var o = liste[i];
            // Araçlarda mesafe gövde kenarından ölçülür
            float d = (o.Govde - p).magnitude - (o.Arac ? 1.8f : 0);
            if (d > r) continue;
            // Falloff runs from 1 at the centre to 0.35 at the edge. Infantry take 0.45 of that
            // and units in trenches 0.6 more. Example: guc 11, infantry 1.8 m from centre, r 3.6
            // gives 11·0.675·0.45 ≈ 3.3, or about 2.0 in a trench.
            float z = 1f - Mathf.Clamp01(d / r) * 0.65f;
            // Only units this blast killed are announced, and only when a shooter or owner is
            // known.
            bool oncekiCanli = o.canli;
            o.Hasar(guc * z * (o.Siperde ? 0.6f : 1f) * (o.Arac ? 1f : 0.45f), p, true);
            // yalnız bu patlamayla düşen, atfedilebilir birim anons edilir
            if (oncekiCanli && !o.canli && (kim != null || sahip != null)) Vurdu(kim, o, sahip);
        }
    }
}
