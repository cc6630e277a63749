/*
 * Chooses and plays announcer lines and team radio clips on two AudioSources while a Savas or
 * Sehir match has started. Scene hooks call Spiker or Telsiz: announcer lines of priority 3 or
 * more play at once, and the rest wait in a queue that Update plays once both sources have been
 * quiet long enough. Picks are throttled per group, per clip and per radio key so lines do not
 * repeat quickly. Update also drives Ses.konusma so effects duck during speech, and runs timers
 * for round openings, status reports, idle commentary and radio chatter.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spiker + telsiz sesleri. Resources/Ses/Seslendirme altindaki klipler yuklenir;
/// <ad>_<sayi> seklindeki klipler ayni grupta toplanir.
/// Spiker klipleri "sp_<ad>", telsiz klipleri "tz_m_<no>" / "tz_k_<no>".
///
/// Mimari:
///  - Spiker oncelikli siradan calar, telsiz yalniz spiker susarken araya girer
///  - Her sey yalniz oyun basladiginda (Sehir/Savas) calar
/// </summary>
public class Seslendirme : MonoBehaviour
{
    public static Seslendirme I;
    /// <summary>
    /// Stored in PlayerPrefs under "seslendirme" and read back in Awake.
    /// </summary>
    public static int kip = 2; // 0 kapali, 1 yalniz spiker, 2 spiker+telsiz
    public static readonly string[] KIP_AD =
    { "KAPALI", "YALNIZ SPİKER", "SPİKER + TELSİZ" };
    /// <summary>
    /// True only while the announcer source plays; radio does not count.
    /// </summary>
    public bool Konusuyor => sp && sp.isPlaying;

    readonly Dictionary<string, List<AudioClip>> grup = new Dictionary<string, List<AudioClip>>();
    readonly Dictionary<string, AudioClip> ad = new Dictionary<string, AudioClip>();
    /// <summary>
    /// Last start time of each announcer clip, used by Cal's 900 s reuse rule.
    /// </summary>
    readonly Dictionary<AudioClip, float> son = new Dictionary<AudioClip, float>();
    readonly Dictionary<string, float> tzSon = new Dictionary<string, float>();
    readonly List<AudioClip> uygun = new List<AudioClip>();
    readonly Dictionary<string, float> grupSon = new Dictionary<string, float>(); // ayni grup 40 sn'de bir
    /// <summary>
    /// Announcer queue. Spiker keeps it to at most one entry.
    /// </summary>
    readonly List<Is> sira = new List<Is>();
    AudioSource sp, tz;
    int turNo;
    /// <summary>
    /// spBas and spBit hold the start and expected end of the last announcer line, and tzBas holds
    /// the last radio start. Their value of -99 makes them read as long ago at start. durumT,
    /// sohbetT and turT count down to the next status report, radio chatter and round opening; turT
    /// stays at or below 0 when idle.
    /// </summary>
    float spBas = -99, spBit = -99, tzBas = -99, durumT = 30, sohbetT = 14, turT = -1;
    /// <summary>
    /// Team last announced as close to winning, or -1, so the same announcement is not repeated for
    /// it.
    /// </summary>
    int yakinDedi = -1;

    /// <summary>
    /// g is the group, o is the priority, and bitis is the time after which an unplayed entry is
    /// dropped.
    /// </summary>
    struct Is { public string g; public int o; public float bitis; }

    void Awake()
    {
        I = this;
        kip = PlayerPrefs.GetInt("seslendirme", 2);
        foreach (var c in Resources.LoadAll<AudioClip>("Ses/Seslendirme"))
        {
            ad[c.name] = c;
            int us = c.name.LastIndexOf('_');
            // A trailing numeric suffix is stripped to form the group, so "sp_genel_4" joins
            // "sp_genel". A name without such a suffix is its own group. Every clip is also
            // indexed by its full name for radio lookup.
            var g = us > 0 && int.TryParse(c.name.Substring(us + 1), out _) ? c.name.Substring(0, us) : c.name;
            if (!grup.TryGetValue(g, out var l)) grup[g] = l = new List<AudioClip>();
            l.Add(c);
        }
        sp = Kaynak();
        tz = Kaynak();
        if (ad.Count > 0) Debug.Log("SESLENDIRME " + ad.Count + " kayit");
    }

    AudioSource Kaynak()
    {
        var s = gameObject.AddComponent<AudioSource>();
        s.playOnAwake = false; s.spatialBlend = 0; s.priority = 0;
        return s;
    }
    public static void KipDegis()
    {
        // Cycles 2 → 1 → 0 → 2 and saves at once, even when no instance exists.
        kip = (kip + 2) % 3;
        PlayerPrefs.SetInt("seslendirme", kip);
        if (!I) return;
        if (kip == 0) { I.sp.Stop(); I.sira.Clear(); }
        if (kip < 2) I.tz.Stop();
    }

    // ====================================================================================
    // Sahneden cagirilan kancalar (grup yoksa sessiz)
    // ====================================================================================
    /// <summary>o=oncelik; 3 ve ustu sirayi temizleyip hemen calar, digerleri siraya girer</summary>
    public void Spiker(string g, int o)
    {
        if (kip == 0 || g == null || !grup.ContainsKey(g)) return;
        // The 40 s gap counts from when Cal last played the group, not from when it was queued.
        // Priority 3 and above skips it.
        if (o < 3 && grupSon.TryGetValue(g, out float gs) && Time.time - gs < 40f) return; // grup basina 40 sn'de bir
        if (o >= 3) { sira.Clear(); Cal(g); }
        else
        {
            // Queued entries of equal or lower priority are removed, and if any higher one
            // survives the new line is dropped. So a new line replaces a weaker one, and the queue
            // never holds more than one entry. Entries expire after 10 s at priority 2 or more,
            // and after 8 s below that.
            for (int i = sira.Count - 1; i >= 0; i--)
                if (sira[i].o <= o) sira.RemoveAt(i);
            foreach (var i in sira) if (i.o > o) return;
            sira.Add(new Is { g = g, o = o, bitis = Time.time + (o >= 2 ? 10 : 8) });
        }
    }
    /// <summary>
    /// Uses the city-specific group when it loaded, and the common group otherwise.
    /// </summary>
    public void SpikerSehir(string sehir, string ortak, int o) => Spiker(grup.ContainsKey(sehir) ? sehir : ortak, o);

    void Cal(string g)
    {
        // In city mode SEHIR_YASAK names are skipped. Clips unplayed for 900 s count as eligible
        // (never played counts as long ago), and one is chosen at random. If none is eligible, the
        // least recently played allowed clip is used. If every clip is banned, nothing plays.
        if (!grup.TryGetValue(g, out var l) || l.Count == 0) return;
        uygun.Clear();
        AudioClip en = null;
        float en0 = float.MaxValue;
        bool sehirVar = Sehir.I;
        foreach (var c in l)
        {
            if (sehirVar && SEHIR_YASAK.Contains(c.name)) continue;
            float t = son.TryGetValue(c, out float v) ? v : -9999;
            if (Time.time - t >= 900f) uygun.Add(c);
            if (t < en0) { en0 = t; en = c; }
        }
        var sec = uygun.Count > 0 ? uygun[Random.Range(0, uygun.Count)] : en;
        if (sec == null) return;
        grupSon[g] = Time.time; son[sec] = Time.time;
        // Radio is stopped too, so an announcer line always cuts it off. spBit is estimated from
        // the clip length.
        sp.Stop(); tz.Stop();
        sp.clip = sec; sp.volume = 1; sp.Play();
        if (Oyun.test) Debug.Log("SPIKER " + sec.name + " t=" + Time.time.ToString("0.0"));
        spBas = Time.time; spBit = Time.time + sec.length;
    }

    // ====================================================================================
    // Telsiz
    // ====================================================================================
    /// <summary>takim: 0 = mavi, 1 = kirmizi; no = telsiz klibi numarasi. Ayni klip dakikada bir.</summary>
    public void Telsiz(int takim, int no)
    {
        if (kip < 2 || takim < 0) return;
        // Radio is refused while the announcer speaks, and while a queued line waits more than 7 s
        // after the last announcer start. It is also refused during a pending round opening,
        // within 10 s of the last radio start, and within 3 s after the announcer ends.
        if (Konusuyor || (sira.Count > 0 && Time.time - spBas > 7f) || turT > 0 || Time.time - tzBas < 10f ||
            Time.time - spBit < 3f) return;
        // Team 0 uses "tz_m_" and any other team "tz_k_", so team 1 with number 7 gives "tz_k_7".
        // The key is stamped before playing, so its 60 s gap runs from this start.
        string key = "tz_" + (takim == 0 ? "m" : "k") + "_" + no;
        if (!ad.TryGetValue(key, out var c)) return;
        if (tzSon.TryGetValue(key, out float ts) && Time.time - ts < 60f) return;
        tzSon[key] = Time.time;

        tzBas = Time.time;
        tz.clip = c; tz.volume = 0.5f;
        tz.panStereo = takim == 0 ? -0.12f : 0.12f;
        tz.Play();
        if (Oyun.test) Debug.Log("TELSIZ " + key + " t=" + Time.time.ToString("0.0"));
    }

    /// <summary>
    /// Team 0 maps to "mavi" and every other value to "kirmizi".
    /// </summary>
    static string T(int takim) => takim == 0 ? "mavi" : "kirmizi";

    /// <summary>
    /// Update announces the round opening 1.4 s later, and the first status report comes 32 s in.
    /// The queue and the close-to-winning memory are reset.
    /// </summary>
    public void TurBasi(int tur)
    {
        turNo = tur;
        turT = 1.4f;
        yakinDedi = -1;
        durumT = 32f;
        sira.Clear();
    }

    public void AracGeldi(Birim b)
    {
        // Any type other than tank or helicopter uses "zirhli". The radio reply comes from the
        // opposing team.
        string a = b.tur == Tur.Tank ? "tank" : b.tur == Tur.Helikopter ? "heli" : "zirhli";
        Spiker("sp_" + a + "_" + T(b.takim), 2);
        if (b.tur == Tur.Tank) Telsiz(1 - b.takim, 7);
        else if (b.tur == Tur.Helikopter) Telsiz(1 - b.takim, 12);
    }
    public void HavaSaldirisi(int takim) { Spiker("sp_hava_" + T(takim), 2); Telsiz(1 - takim, 2); }
    public void Topcu(int takim) { Spiker("sp_topcu_" + T(takim), 1); Telsiz(1 - takim, 2); }
    public void Takviye(int takim) { Spiker("sp_takviye_" + T(takim), 1); Telsiz(takim, 9); }
    public void AracVuruldu() => Spiker("sp_arac_vuruldu", 1);
    public void EvCokuyor() => Spiker("sp_ev", 1);

    public void Bomba(int hedefTakim) => Telsiz(hedefTakim, 6);

    // Sehir modunda calinmayacak klipler
    static readonly HashSet<string> SEHIR_YASAK = new HashSet<string>
    {
        "sp_tur_bas_3",
        "sp_ogle_2", "sp_mavi_yakin_1", "sp_kirmizi_yakin_1", "sp_ev_2",
        "sp_zafer_mavi_1", "sp_zafer_kirmizi_1",
        "sp_genel_4",
    };
    public void Zafer(int takim) => SpikerSehir("sp_sehir_zafer_" + T(takim), "sp_zafer_" + T(takim), 3);
    public void Heli(int takim) { Spiker("sp_heli_" + T(takim), 2); Telsiz(1 - takim, 12); }
    public void Roket(int takim) { if (grup.ContainsKey("sp_sehir_roket_" + T(takim))) Spiker("sp_sehir_roket_" + T(takim), 1); Telsiz(1 - takim, 2); }
    /// <summary>
    /// Priority 3, so it clears the queue and plays at once: "1" selects the welcome group, "2" the
    /// thanks group, and anything else "sp_nasil".
    /// </summary>
    public void Yayinci(string e) => Spiker(e == "1" ? "sp_hosgeldin" : e == "2" ? "sp_tesekkur" : "sp_nasil", 3);

    // ====================================================================================
    void Update()
    {
        float dt = Time.deltaTime;
        // Konusurken muzik + ortam alcalsin de net okunsun
        Ses.konusma = Mathf.MoveTowards(Ses.konusma, Konusuyor ? 1 : 0, dt * (Konusuyor ? 4f : 1.5f));

        var sav = Savas.I; var seh = Sehir.I;
        if (kip == 0 || ((!sav || !sav.basladi) && (!seh || !seh.basladi))) return;
        // savas means no winner yet. Savas is checked before Sehir when both exist.
        bool savas = sav ? sav.kazanan < 0 : seh.kazanan < 0;

        if (turT > 0)
        {
            turT -= dt;
            if (turT <= 0)
            {
                if (seh)
                {
                    SpikerSehir("sp_sehir_tur_bas", "sp_tur_bas", 2);
                }
                else
                {
                    // Half the time the line is generic. Otherwise turNo 1 selects "sp_ogle", 2
                    // "sp_gunbatimi", 3 "sp_gece", 4 "sp_sabah", and 5 starts over at "sp_ogle".
                    string sk = Random.value < 0.5f ? "sp_tur_bas" : (new[] { "sp_ogle", "sp_gunbatimi", "sp_gece", "sp_sabah" })[(turNo - 1 + 4) % 4];
                    Spiker(sk, 2);
                }
            }
        }

        if (savas)
        {
            durumT -= dt;
            if (durumT <= 0 && seh)
            {
                // Durum raporu: kazanmaya yakin, onde ya da basabas
                durumT = Random.Range(35f, 50f);
                // The leader is the team with the higher Oran, and ties go to team 0. It is
                // announced as close to winning within 0.1 of Esik, unless that team was the last
                // one so announced. Otherwise a gap of 0.15 or more gives a leading line plus
                // radio clip 14 from the trailing team, and anything smaller gives an even line.
                int i = seh.Oran(0) >= seh.Oran(1) ? 0 : 1;
                float f = seh.Oran(i) - seh.Oran(1 - i);
                if (seh.Oran(i) >= seh.Esik - 0.1f && yakinDedi != i)
                {
                    yakinDedi = i;
                    SpikerSehir("sp_sehir_yakin_" + T(i), "sp_" + T(i) + "_yakin", 1);
                }
                else if (f >= 0.15f)
                {
                    Spiker("sp_" + T(i) + "_onde", 0);
                    Telsiz(1 - i, 14);
                }
                else Spiker("sp_basabas", 0);
            }
            else if (durumT <= 0 && sav)
            {
                durumT = Random.Range(35f, 50f);
                // F is scaled by TUR_SINIR, and a positive value favours team 0. Beyond 0.72 the
                // leader is close to winning; otherwise a momentum Fhiz above 0.45 names the team
                // it favours as ahead.
                float f = sav.F / Savas.TUR_SINIR;
                int i = f > 0 ? 0 : 1;
                if (Mathf.Abs(f) > 0.72f && yakinDedi != i)
                {
                    yakinDedi = i;
                    Spiker("sp_" + T(i) + "_yakin", 1);
                }
                else if (Mathf.Abs(sav.Fhiz) > 0.45f)
                {
                    int j = sav.Fhiz > 0 ? 0 : 1;
                    Spiker("sp_" + T(j) + "_onde", 0);
                    Telsiz(1 - j, 14);
                }
                else Spiker("sp_basabas", 0);
            }

            // Uzun sessizlikte genel yorum
            if (Time.time - spBit > 50f && Time.time - spBas > 50f && sira.Count == 0) Spiker("sp_genel", 0);

            // Ara ara telsiz sohbeti
            sohbetT -= dt;
            if (sohbetT <= 0)
            {
                sohbetT = Random.Range(18f, 30f);
                var su = new[] { 1, 3, 4, 5, 8, 10, 11, 13 };
                // Chatter comes every 18 to 30 s from a random team, using a clip from this set,
                // but Telsiz's own checks may still refuse it.
                Telsiz(Random.value < 0.5f ? 0 : 1, su[Random.Range(0, su.Length)]);
            }
        }

        for (int i = sira.Count - 1; i >= 0; i--)
            if (Time.time > sira[i].bitis || (!savas && sira[i].o < 3)) sira.RemoveAt(i);
        // The queue plays only with no round delay pending, both sources silent, at least 1.5 s
        // after the last line's expected end and 13 s after its start.
        if (sira.Count > 0 && turT <= 0 && !Konusuyor && !tz.isPlaying && Time.time - spBit >= 1.5f && Time.time - spBas >= 13f)
        {
            int en = 0;
            for (int i = 1; i < sira.Count; i++) if (sira[i].o > sira[en].o) en = i;
            var t = sira[en];
            // Priority 2 or more plays now. A lower one waits until 20 s after the last start, or
            // until it expires.
            if (t.o >= 2 || Time.time - spBas >= 20f) { sira.RemoveAt(en); Cal(t.g); }
        }
    }
}
