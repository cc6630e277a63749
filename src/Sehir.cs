/*
 * Runs a two-team match over a fixed set of junction points. Each frame, Update clamps the time
 * step and, while no team has won, spawns queued squads; it recounts junction ownership every half
 * second, then advances every soldier, retires the ones passed to Cikar, steers squads and
 * resolves delayed bullet impacts. Reinforcements enter through Ekle, which packs soldiers into
 * per-team queue groups of at most five; Dogur later turns one group at a time into a new Manga.
 * Mermi rolls hit or miss, feeds the Catisma shot clusters and schedules the impact, which
 * MermiKare applies after the travel delay. When a team's junction share reaches Esik, Bitti names
 * it the winner and YeniTur resets the round nine seconds later; the Test coroutines drive
 * scripted input, screenshots and a measurement log from command-line arguments.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

/// <summary>
/// Savaşın beyni. Bölgeleri sayar, destek üretir, mermiyi çözer, maç bitince başa döner.
/// </summary>
public class Sehir : MonoBehaviour
{
    /// <summary>
    /// Static slot that Awake points at the most recent instance; the rest of the code reaches this
    /// component through it.
    /// </summary>
    public static Sehir I;
    /// <summary>
    /// Set by Basla so a second call does nothing; until it is true, Update only records the camera
    /// position and returns.
    /// </summary>
    public bool basladi;
    public SOyuncu oyuncu;
    /// <summary>
    /// Camera position copied every Update, even before the match starts; Bitti sorts its
    /// celebration points by distance to it.
    /// </summary>
    public Vector3 kamYer;
    /// <summary>
    /// Counters printed in the Test report. Within this class only atis (one per AtesBildir call)
    /// and dogan (one per spawned soldier) are incremented; takilma, yolsuz and kesilen are only
    /// read here.
    /// </summary>
    public int takilma, yolsuz, atis, kesilen, dogan;
    /// <summary>
    /// Countdown to the next ownership pass; it starts at zero, so the first HakimiyetKare call
    /// runs a pass at once.
    /// </summary>
    private float hakT;
    /// <summary>
    /// When above zero it replaces the time-based Esik threshold; TurTest fills it from -esik, and
    /// being static it keeps that value for the rest of the run.
    /// </summary>
    public static float esikTest;
    /// <summary>
    /// Upper limit on live soldiers per team: Dogur holds back the head group if spawning it would
    /// push Sayi above this. Kur can replace it from -encok.
    /// </summary>
    public static int ENCOK = 75;
    /// <summary>
    /// Minimum soldiers per team, counting queued ones; Basla, YeniTur and Dogur all top the team
    /// up to this level.
    /// </summary>
    public static int TABAN = 12;
    /// <summary>
    /// Live units per team, indexed by team 0 or 1. Spawned soldiers are added in Dogur and removed
    /// through Oldu; YeniTur removes only SAsker entries, so other Birim kinds stay across rounds.
    /// </summary>
    public readonly List<Birim>[] canli =
    {
        new List<Birim>(), new List<Birim>()
    };
    /// <summary>
    /// Every spawned soldier that Update ticks. Removal goes through cikacak, so the Update loop
    /// over this list is not changed while it runs.
    /// </summary>
    public readonly List<SAsker> hepsi = new List<SAsker>();
    /// <summary>
    /// Soldiers queued by Cikar; Update drains this list after the soldier loop, removes each one
    /// from hepsi and hands it to Havuza.
    /// </summary>
    private readonly List<SAsker> cikacak = new List<SAsker>();
    /// <summary>
    /// Active squads; MangaKare walks this list backwards because it removes empty or merged squads
    /// while iterating.
    /// </summary>
    public readonly List<Manga> mangalar = new List<Manga>();
    /// <summary>
    /// Deaths per team, counted in Oldu and never reset between rounds.
    /// </summary>
    public readonly int[] dusen = new int[2];
    /// <summary>
    /// Per-team queue of pending groups, each holding at most five entries. siraSay keeps the total
    /// entry count, so callers do not have to walk the queue.
    /// </summary>
    private readonly Queue<List<Bek>>[] sira =
    {
        new Queue<List<Bek>>(), new Queue<List<Bek>>()
    };
    private readonly int[] siraSay = new int[2];
    /// <summary>
    /// Per-team spawn cooldown; Dogur sets it to 0.7 seconds after each group and only spawns once
    /// it reaches zero.
    /// </summary>
    private readonly float[] dogT = new float[2];

    /// <summary>
    /// A cluster of reported shots: p is its drifting centre, t the time of the latest shot, and
    /// atis the number of shots merged into it. Update drops a cluster after 6 seconds without a
    /// shot.
    /// </summary>
    public class Catisma { public Vector3 p; public float t; public int atis; }
    public readonly List<Catisma> catismalar = new List<Catisma>();

    /// <summary>
    /// Scans every cluster linearly and returns the closest one within uzak that has at least enAz
    /// shots, or null if none qualifies. It compares squared distances, so uzak is squared once:
    /// with uzak 60 the limit is 3600, so a cluster 50 away (2500) qualifies and one 70 away (4900)
    /// does not.
    /// </summary>
    public Catisma EnYakin(Vector3 p, float uzak, int enAz = 3)
    {
        Catisma en = null;
        float en0 = uzak * uzak;
        for (int i = 0; i < catismalar.Count; i++)
        {
            Catisma c = catismalar[i];
            if (c.atis < enAz) continue;
            float d = (c.p - p).sqrMagnitude;
            if (d < en0) { en0 = d; en = c; }
        }
        return en;
    }

    /// <summary>
    /// Owner of each junction, using the same index as SehirDunya.kavsaklar: 0 or 1 for a team, -1
    /// for neutral. It stays empty until HakimiyetKur runs, and Oran returns 0.5 in that case.
    /// </summary>
    public int[] sahip = System.Array.Empty<int>();
    /// <summary>
    /// Capture progress per junction. HakimiyetKare adds to it while a single side stands on a
    /// junction it does not own, and a value of 4 flips ownership.
    /// </summary>
    private float[] alT = System.Array.Empty<float>();
    /// <summary>
    /// kazanan stays -1 while a round is in play and holds the winning team during the post-victory
    /// countdown; tur counts rounds from 1.
    /// </summary>
    public int kazanan = -1, tur = 1;
    /// <summary>
    /// Junctions held per team, rebuilt from sahip by Say after each change.
    /// </summary>
    public readonly int[] tutulan = new int[2];
    public readonly int[] zafer = new int[2];
    /// <summary>
    /// turT is the round's elapsed time, and Esik reads it; bitisT is the countdown from victory to
    /// YeniTur.
    /// </summary>
    public float turT, bitisT;
    /// <summary>
    /// Share of all junctions a team must hold to win. It stays at 0.75 for the first 240 seconds,
    /// then eases to 0.62 by 600 seconds. Example: turT 420 gives (420-240)/360 = 0.5, so the
    /// threshold is 0.685.
    /// </summary>
    public float Esik { get { return esikTest > 0 ? esikTest : Mathf.Lerp(0.75f, 0.62f, Mathf.Clamp01((turT - 240f) / 360f)); } }

    /// <summary>
    /// Counts only SAsker entries, so other Birim kinds in the live list do not count toward TABAN
    /// or ENCOK. Each call walks the list, and Dogur calls it up to twice per team per frame.
    /// </summary>
    public int Sayi(int t)
    {
        int n = 0;
        List<Birim> l = canli[t];
        for (int i = 0; i < l.Count; i++)
        {
            Birim b = l[i];
            if (b is SAsker) n++;
        }
        return n;
    }

    public int SiraSay(int t)
    {
        return siraSay[t];
    }

    /// <summary>
    /// Share of all junctions, neutral ones included in the total, held by team t. Example: 13 of
    /// 20 junctions gives 0.65. Returns 0.5 while there are no junctions.
    /// </summary>
    public float Oran(int t)
    {
        return sahip.Length > 0 ? (float)tutulan[t] / sahip.Length : 0.5f;
    }

    /// <summary>
    /// Impacts waiting for their bullet travel time; MermiKare counts each entry's t down and
    /// resolves it at zero.
    /// </summary>
    private readonly List<Vurus> vurus = new List<Vurus>();
    /// <summary>
    /// Text of the first error-level log message, plus the first line of its stack trace; every
    /// report appends it after the error count hata.
    /// </summary>
    private static string ilkHata = "";
    private static int hata;

    /// <summary>
    /// One scheduled impact. For a hit, b is the target and h the damage; for a miss, b stays null,
    /// p and nr are the surface point and normal, and yer marks a floor-like surface. n is the
    /// muzzle position in both cases.
    /// </summary>
    private struct Vurus
    {
        public float t;
        public float h;
        public Birim b;
        public Vector3 n;
        public Vector3 p;
        public Vector3 nr;
        public bool yer;
    }

    /// <summary>
    /// Log callback that Test registers. It ignores anything below error level and counts every
    /// error, exception or assert. The post-increment test is true only when hata was zero, so only
    /// the first error's text is stored. The trace is cut at its first newline when that newline is
    /// past index 0; otherwise the whole trace is kept.
    /// </summary>
    static void Kayit(string m, string iz, LogType t)
    {
        if (t != LogType.Error && t != LogType.Exception && t != LogType.Assert) return;
        if (hata++ == 0)
        {
            iz = iz ?? "";
            int nl = iz.IndexOf('\n');
            ilkHata = " [" + m + " @ " + (nl > 0 ? iz.Substring(0, nl) : iz) + "]";
        }
    }

    void Awake() { I = this; }

    /// <summary>
    /// One-time setup: disables physics contacts between layer Bez.KATMAN and layers 9 and 10, and
    /// between layer 9 and itself. It reads -encok with int.Parse, which throws on non-numeric
    /// input. It then adds SDestek, creates the player for the team saved in PlayerPrefs (clamped
    /// to 0 or 1) and calls SAsker.Isit(20).
    /// </summary>
    public void Kur()
    {
        Physics.IgnoreLayerCollision(Bez.KATMAN, 9);
        Physics.IgnoreLayerCollision(Bez.KATMAN, 10);
        Physics.IgnoreLayerCollision(9, 9);
        if (Oyun.Arg("-encok") != null)
        {
            ENCOK = int.Parse(Oyun.Arg("-encok"));
        }
        gameObject.AddComponent<SDestek>();
        oyuncu = new GameObject("Oyuncu").AddComponent<SOyuncu>();
        oyuncu.Kur(Mathf.Clamp(PlayerPrefs.GetInt("sTakim", 0), 0, 1));
        SAsker.Isit(20);
    }

    /// <summary>
    /// Starts the first round, and only once. It builds ownership, queues TABAN unnamed infantry
    /// per team and zeroes both spawn timers, so Dogur can release the first group on the next
    /// frame.
    /// </summary>
    public void Basla()
    {
        if (basladi)
        {
            return;
        }
        basladi = true;
        HakimiyetKur();
        for (int t = 0; t < 2; t++)
        {
            Ekle(t, Tur.Piyade, TABAN, "", "", 0);
            dogT[t] = 0f;
        }
        if (SArayuz.I)
        {
            SArayuz.I.YeniTur(tur);
        }
        Seslendirme.I?.TurBasi(tur);
    }

    /// <summary>
    /// Splits the junctions between the teams at the start of each round. It also allocates a fresh
    /// alT, so all capture progress is lost.
    /// </summary>
    private void HakimiyetKur()
    {
        List<Vector3> K = SehirDunya.kavsaklar;
        sahip = new int[K.Count];
        alT = new float[K.Count];
        List<int> sira = new List<int>();
        for (int i = 0; i < K.Count; i++)
        {
            sira.Add(i);
        }
        // Positive when a junction is farther from base 0 than from base 1, negative when it is
        // closer; sorting ascending puts team 0's side first.
        System.Func<int, float> F = i => (K[i] - SehirDunya.us[0]).magnitude - (K[i] - SehirDunya.us[1]).magnitude;
        sira.Sort((a, b) => F(a).CompareTo(F(b)));
        // yari is rounded down. Example with 7 junctions: yari is 3, sorted positions 0-2 go to
        // team 0, 4-6 go to team 1, and position 3 stays neutral. An even count leaves no neutral
        // junction.
        int yari = K.Count / 2;
        for (int i = 0; i < K.Count; i++)
        {
            sahip[sira[i]] = i < yari ? 0 : (i >= K.Count - yari ? 1 : -1);
        }
        Say();
    }

    /// <summary>
    /// Rebuilds tutulan from sahip; neutral entries (-1) count for neither team.
    /// </summary>
    private void Say()
    {
        tutulan[1] = tutulan[0] = 0;
        for (int i = 0; i < sahip.Length; i++)
        {
            int s = sahip[i];
            if (s >= 0) tutulan[s]++;
        }
    }

    /// <summary>
    /// turT grows every frame, including during the post-victory countdown, because Update keeps
    /// calling this method then. The junction scan runs only when hakT expires, every 0.5 seconds.
    /// </summary>
    private void HakimiyetKare(float dt)
    {
        turT += dt;
        hakT -= dt;
        if (hakT > 0f)
        {
            return;
        }
        hakT = 0.5f;
        List<Vector3> K = SehirDunya.kavsaklar;
        for (int k = 0; k < sahip.Length; k++)
        {
            int mavi = 0, kir = 0;
            for (int t = 0; t < 2; t++)
            {
                List<Birim> l = canli[t];
                for (int i = 0; i < l.Count; i++)
                {
                    // 225 is 15 squared, so units within 15 units of the junction count. Every
                    // Birim in the live lists counts, not only soldiers.
                    if ((l[i].transform.position - K[k]).sqrMagnitude < 225f)
                    {
                        if (t == 0) mavi++; else kir++;
                    }
                }
            }
            // n is 0 when only team 0 is present, 1 when only team 1 is present, and -1 when the
            // junction is contested or empty.
            int n = mavi > 0 && kir == 0 ? 0 : (kir > 0 && mavi == 0 ? 1 : -1);
            // When nobody can capture, or the sole side already owns the junction, progress decays
            // by 0.5 per pass and never drops below zero.
            if (n < 0 || n == sahip[k])
            {
                alT[k] = Mathf.Max(0f, alT[k] - 0.5f);
                continue;
            }
            // Each pass adds 0.5 times the side's unit count, counting at most 3 units. Example:
            // one unit adds 0.5 per pass, needing 8 passes (4 s) to reach 4; three or more add
            // 1.5, needing 3 passes (1.5 s).
            alT[k] += 0.5f * Mathf.Min(3, n == 0 ? mavi : kir);
            if (alT[k] >= 4f)
            {
                sahip[k] = n;
                alT[k] = 0f;
            }
        }
        Say();
        // Checked only while no winner exists. Team 0 is tested first, so it wins if both teams
        // reach the threshold on the same pass.
        if (kazanan < 0) for (int t = 0; t < 2; t++) if (Oran(t) >= Esik) { Bitti(t); return; }
    }

    /// <summary>
    /// Ends the round: records the winner, starts the 9-second countdown to YeniTur, and announces
    /// the win.
    /// </summary>
    private void Bitti(int t)
    {
        kazanan = t;
        zafer[t]++;
        bitisT = 9f;
        if (SArayuz.I)
        {
            SArayuz.I.Zafer(t);
        }
        Ses.Cal2D("zafer", 0.8f);
        Seslendirme.I?.Zafer(t);
        // Each enemy soldier has a 45% chance of taking 999 damage. The walk runs backwards, and
        // the bounds check skips an index when a Hasar call has shrunk the list by more than one
        // entry.
        List<Birim> eleme = canli[1 - t];
        for (int i = eleme.Count - 1; i >= 0; i--)
        {
            if (i >= eleme.Count)
            {
                continue;
            }
            Birim b = eleme[i];
            if (b is SAsker && Random.value < 0.45f)
            {
                b.Hasar(999f, b.transform.position + Random.insideUnitSphere * 3f, true);
            }
        }
        // Sets off fireworks and team smoke on up to five winner-owned junctions nearest the
        // camera. The delays are staggered: the nearest gets 0.4 s and each next one 0.75 s more.
        List<Vector3> zap = new List<Vector3>();
        for (int i = 0; i < sahip.Length; i++)
        {
            if (sahip[i] == t)
            {
                zap.Add(SehirDunya.kavsaklar[i]);
            }
        }
        zap.Sort((a, b) => (a - kamYer).sqrMagnitude.CompareTo((b - kamYer).sqrMagnitude));
        for (int q = 0; q < Mathf.Min(5, zap.Count); q++)
        {
            Efekt.I.Fisek(zap[q] + Vector3.up * 1.4f, t, 0.4f + q * 0.75f);
            Efekt.I.TakimDumani(zap[q] + Vector3.up * 0.2f, t, 7.5f, 0.3f + q * 0.35f);
        }
    }

    /// <summary>
    /// Resets the world for the next round. Soldiers get TurSil before the lists holding them are
    /// cleared, and squads, clusters, pending impacts, trench owners, effects and support are all
    /// wiped before HakimiyetKur rebuilds ownership.
    /// </summary>
    private void YeniTur()
    {
        tur++;
        kazanan = -1;
        turT = 0f;
        foreach (SAsker a in hepsi)
        {
            a.TurSil();
        }
        hepsi.Clear();
        cikacak.Clear();
        for (int t = 0; t < 2; t++)
        {
            canli[t].RemoveAll(b => b is SAsker);
        }
        mangalar.Clear();
        catismalar.Clear();
        vurus.Clear();
        System.Array.Clear(SehirDunya.siperSahip, 0, SehirDunya.siperSahip.Length);
        Efekt.I.Temizle();
        if (SDestek.I)
        {
            SDestek.I.Temizle();
        }
        HakimiyetKur();
        Olaylar.TurTemizle();
        oyuncu.TurBasi();
        // Queued groups in sira survive the round change and count toward TABAN. After the purge
        // Sayi is 0, so, for example, 5 queued entries cause 7 more infantry to be queued.
        for (int t = 0; t < 2; t++)
        {
            if (Sayi(t) + siraSay[t] < TABAN)
            {
                Ekle(t, Tur.Piyade, TABAN - siraSay[t], "", "", 0);
            }
            dogT[t] = 0f;
        }
        if (SArayuz.I)
        {
            SArayuz.I.YeniTur(tur);
        }
        Seslendirme.I?.TurBasi(tur);
    }

    /// <summary>
    /// Picks a junction not owned by takim, preferring near ones. A random 0-900 is added to each
    /// squared distance, so junctions within about 30 units of each other compete by chance.
    /// Returns null when the team owns every junction.
    /// </summary>
    private Vector3? CepheKavsak(int takim, Vector3 p)
    {
        Vector3? en = null;
        float d0 = float.MaxValue;
        List<Vector3> K = SehirDunya.kavsaklar;
        for (int i = 0; i < sahip.Length; i++)
        {
            if (sahip[i] == takim)
            {
                continue;
            }
            float d = (K[i] - p).sqrMagnitude + Random.Range(0f, 900f);
            if (d < d0)
            {
                d0 = d;
                en = K[i];
            }
        }
        return en;
    }

    private struct Bek
    {
        public Tur tur;
        public string ad;
        public string resim;
    }

    /// <summary>
    /// Queues n soldiers for team t, capped so the team's queued total never exceeds 400; a cap at
    /// or below zero queues nothing. Each call starts a fresh group rather than filling the last
    /// queued one. Example: n 12 makes groups of 5, 5 and 2. Only the first adli entries carry the
    /// name and picture.
    /// </summary>
    private void Ekle(int t, Tur tur, int n, string ad, string resim, int adli = 0)
    {
        n = Mathf.Min(n, 400 - siraSay[t]);
        List<Bek> grup = null;
        for (int i = 0; i < n; i++)
        {
            if (grup == null || grup.Count >= 5)
            {
                grup = new List<Bek>(5);
                sira[t].Enqueue(grup);
            }
            grup.Add(new Bek { tur = tur, ad = i < adli ? ad : "", resim = i < adli ? resim : "" });
            siraSay[t]++;
        }
    }

    /// <summary>
    /// Turns a gift row into reinforcements: n soldiers of the chosen type plus m extra infantry,
    /// where m starts as adet * st.ek + ek. Some effects also trigger an SDestek strike and set a
    /// headline.
    /// </summary>
    public void Hediye(int t, Olaylar.Satir st, int adet, string ad, int ek, string resim)
    {
        int n = adet;
        int m = adet * st.ek + ek;
        Tur tur = Tur.Piyade;
        string baslik = null;
        SDestek D = SDestek.I;
        switch (st.e)
        {
            case Etki.Makineli: tur = Tur.Makineli; break;
            case Etki.Topcu: tur = Tur.Makineli; m += adet; break;
            case Etki.Roketci:
                tur = Tur.Makineli;
                baslik = "ROKET YAYLIMI";
                D.Roketler(t, Mathf.Min(adet, 3));
                break;
            case Etki.Keskin: tur = Tur.Keskin; break;
            case Etki.Zirhli:
            case Etki.Helikopter:
                tur = Tur.Makineli;
                n = adet * 2;
                m += adet * 2;
                baslik = "HELİKOPTER";
                D.Heli(t, ad, Mathf.Min(adet, 2));
                break;
            case Etki.Tank:
                tur = Tur.Makineli;
                n = adet * 2;
                m += adet * 2;
                baslik = "TOPÇU ATIŞI";
                D.Topcu(t, Mathf.Min(adet, 3));
                break;
            case Etki.HavaSaldirisi:
                tur = Tur.Makineli;
                n = adet * 3;
                m += adet * 3;
                baslik = "HAVA SALDIRISI";
                D.Hava(t, Mathf.Min(adet, 3));
                break;
        }
        // Example: Etki.Tank with adet 1, st.ek 2 and ek 0 gives n 2 and m 4. That queues 2 named
        // Makineli (named because min(3, 2) is 2), then 4 plain infantry, under the headline TOPÇU
        // ATIŞI.
        n = Mathf.Min(n, 40);
        m = Mathf.Min(m, 60);
        Ekle(t, tur, n, ad, resim, Mathf.Min(3, n));
        if (m > 0)
        {
            Ekle(t, Tur.Piyade, m, "", "", 0);
        }
        if (SArayuz.I)
        {
            // Without a headline, n + m is added as integers before the text is appended, so 2 and
            // 4 show as "6 ASKER".
            SArayuz.I.Akis(t, ad, baslik ?? n + m + " ASKER", resim, false);
        }
        if (st.jeton >= 10)
        {
            Ses.Cal2D("destek", 0.45f);
        }
        // The voice line plays only for plain reinforcements (no headline) of 8 or more soldiers.
        if (baslik == null && n + m >= 8)
        {
            Seslendirme.I?.Takviye(t);
        }
    }

    public void Katildi(string ad, int t)
    {
        if (SArayuz.I)
        {
            SArayuz.I.Akis(t, ad, t == 0 ? "mavi takımda" : "kırmızı takımda", null, true);
        }
    }

    /// <summary>
    /// Picks a spawn point for team t. It tries up to 14 random candidates, half from avlular when
    /// any exist, the rest from junctions, and stops after 4 valid ones. Valid means on the team's
    /// side of z (team 0 at z at most 20, team 1 at z at least -8), at least 35 units from every
    /// enemy unit, and with ground within 3.
    /// </summary>
    private Vector3 DogusYeri(int t)
    {
        Vector3 e = SehirDunya.us[t];
        float b = float.MaxValue;
        List<Birim> d = canli[1 - t];
        for (int i = 0, n = 0; i < 14 && n < 4; i++)
        {
            Vector3 f = Random.value < 0.5f && SehirDunya.avlular.Count > 0 ? SehirDunya.avlular[Random.Range(0, SehirDunya.avlular.Count)] : SehirDunya.kavsaklar[Random.Range(0, SehirDunya.kavsaklar.Count)];
            if ((t == 0 ? f.z <= 20f : f.z >= -8f) && UzakTakim(f, d))
            {
                Vector3 g;
                if (SehirDunya.Yer(f, out g, 3f))
                {
                    n++;
                    // Score is random 0-30 plus the distance to the nearest cluster within 400
                    // (any shot count), or else half the z gap to the enemy base; the lowest score
                    // wins, so spawns lean toward active fighting. With no valid candidate the
                    // team's base is returned.
                    float k = Random.Range(0f, 30f);
                    Catisma c = EnYakin(g, 400f, 0);
                    if (c != null)
                    {
                        k += (c.p - g).magnitude;
                    }
                    else
                    {
                        k += Mathf.Abs(g.z - SehirDunya.us[1 - t].z) * 0.5f;
                    }
                    if (k < b)
                    {
                        b = k;
                        e = g;
                    }
                }
            }
        }
        return e;
    }

    private static bool UzakTakim(Vector3 f, List<Birim> d)
    {
        for (int k = 0; k < d.Count; k++)
        {
            // 1225 is 35 squared: a candidate closer than 35 units to any enemy unit is rejected.
            if ((d[k].transform.position - f).sqrMagnitude < 1225f)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Runs each frame while no team has won. Below TABAN (queue included) it queues 4 more
    /// infantry per frame, so the total can overshoot by up to 3.
    /// </summary>
    private void Dogur(float dt)
    {
        for (int t = 0; t < 2; t++)
        {
            if (Sayi(t) + siraSay[t] < TABAN)
            {
                Ekle(t, Tur.Piyade, 4, "", "", 0);
            }
            dogT[t] -= dt;
            // Only the head group is considered; if spawning it would push the team past ENCOK, it
            // blocks every group behind it until soldiers die.
            if (dogT[t] <= 0f && sira[t].Count > 0)
            {
                List<Bek> g = sira[t].Peek();
                if (Sayi(t) + g.Count <= ENCOK)
                {
                    sira[t].Dequeue();
                    siraSay[t] -= g.Count;
                    dogT[t] = 0.7f;
                    Vector3 hedef = DogusYeri(t);
                    float aci = Random.value * 6.283f;
                    // The new squad gets a first think delay of 0.1-0.5 s and a random offset kay
                    // of length 4-14.
                    Manga m = new Manga { takim = t, dusun = Random.Range(0.1f, 0.5f), kay = new Vector3(Mathf.Cos(aci), 0f, Mathf.Sin(aci)) * Random.Range(4f, 14f) };
                    mangalar.Add(m);
                    for (int i = 0; i < g.Count; i++)
                    {
                        // Member 0 stands on the spawn point and the others on a 1.5-unit circle
                        // at 72-degree steps, so up to five members form a pentagon. If no ground
                        // is found within 2, a member falls back to the centre.
                        float a = i * 72f * Mathf.Deg2Rad;
                        Vector3 yer;
                        if (!SehirDunya.Yer(hedef + (i == 0 ? Vector3.zero : new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * 1.5f), out yer, 2f))
                        {
                            yer = hedef;
                        }
                        SAsker s = SAsker.Al(t, g[i].tur, yer, g[i].ad, g[i].resim);
                        s.manga = m;
                        s.slotNo = i;
                        m.uye.Add(s);
                        hepsi.Add(s);
                        canli[t].Add(s);
                        dogan++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes the unit from its team's live list and counts the death; it leaves hepsi untouched,
    /// and only Cikar takes a soldier out of that list.
    /// </summary>
    public void Oldu(Birim b)
    {
        canli[b.takim].Remove(b);
        dusen[b.takim]++;
    }

    public void Cikar(SAsker a)
    {
        cikacak.Add(a);
    }

    /// <summary>
    /// Merges the shot into the first cluster, in list order, found within 18 units (324 is 18
    /// squared). That cluster's centre moves 8% toward the shot and its timer is refreshed. If none
    /// is in range, a new cluster starts with one shot.
    /// </summary>
    public void AtesBildir(Vector3 p, int takim)
    {
        atis++;
        for (int i = 0; i < catismalar.Count; i++)
        {
            Catisma c = catismalar[i];
            if ((c.p - p).sqrMagnitude < 324f)
            {
                c.p = Vector3.Lerp(c.p, p, 0.08f);
                c.t = Time.time;
                c.atis++;
                return;
            }
        }
        catismalar.Add(new Catisma { p = p, t = Time.time, atis = 1 });
    }

    /// <summary>
    /// Re-plans each squad when its think timer runs out, then waits a random 1.2-2 s before the
    /// next time. Members that died or moved to another squad are pruned, and empty squads are
    /// removed; the backwards loop keeps those removals from skipping entries.
    /// </summary>
    private void MangaKare(float dt)
    {
        for (int k = mangalar.Count - 1; k >= 0; k--)
        {
            Manga m = mangalar[k];
            m.dusun -= dt;
            if (m.dusun > 0f)
            {
                continue;
            }
            m.dusun = Random.Range(1.2f, 2f);
            for (int i = m.uye.Count - 1; i >= 0; i--)
            {
                if (!m.uye[i].canli || m.uye[i].manga != m)
                {
                    m.uye.RemoveAt(i);
                }
            }
            if (m.uye.Count == 0)
            {
                mangalar.RemoveAt(k);
                continue;
            }
            // The first member's position stands in for the squad's position in every distance
            // test below.
            Vector3 c = m.uye[0].transform.position;
            // A lone survivor joins the nearest same-team squad with 1-4 members whose first
            // member is within 25 units (625 is 25 squared). Its own squad is then dropped.
            if (m.uye.Count == 1)
            {
                Manga al = null;
                float al0 = 625f;
                foreach (Manga b in mangalar)
                {
                    if (ReferenceEquals(b, m) || b.takim != m.takim)
                    {
                        continue;
                    }
                    if (b.uye.Count == 0 || b.uye.Count >= 5)
                    {
                        continue;
                    }
                    float d = (b.uye[0].transform.position - c).sqrMagnitude;
                    if (d < al0)
                    {
                        al0 = d;
                        al = b;
                    }
                }
                if (al != null)
                {
                    SAsker a = m.uye[0];
                    a.manga = al;
                    a.slotNo = al.uye.Count;
                    al.uye.Add(a);
                    a.MangaDegisti();
                    mangalar.RemoveAt(k);
                    continue;
                }
            }
            // Target priority: recent contact within 6 s, then a cluster of 3 or more shots within
            // 60. Next comes keeping the current target if it is still 8 or more units away and
            // was set at most 45 s ago. Otherwise the squad picks a new one.
            if (Time.time - m.temasT < 6f)
            {
                m.Hedef(m.temasYer);
                continue;
            }
            Catisma e = EnYakin(c, 60f, 3);
            if (e != null)
            {
                m.Hedef(e.p);
                continue;
            }
            if (m.hedefVar && (c - m.hedef).sqrMagnitude >= 64f && Time.time - m.hedefT <= 45f)
            {
                continue;
            }
            List<Birim> dus = canli[1 - m.takim];
            Vector3 hedef = SehirDunya.us[1 - m.takim];
            // New target: half the time the front junction from CepheKavsak. Otherwise it heads
            // for a random enemy's nearest junction, with 0-400 jitter on squared distance, or the
            // enemy base when no enemies live. The final point gets a ±2 offset.
            Vector3? cep = Random.value < 0.5f ? CepheKavsak(m.takim, c) : null;
            if (cep.HasValue)
            {
                hedef = cep.Value;
            }
            else if (dus.Count > 0)
            {
                Birim h = dus[Random.Range(0, dus.Count)];
                float d0 = float.MaxValue;
                foreach (Vector3 k2 in SehirDunya.kavsaklar)
                {
                    float d = (k2 - h.transform.position).sqrMagnitude + Random.Range(0f, 400f);
                    if (d < d0)
                    {
                        d0 = d;
                        hedef = k2;
                    }
                }
            }
            m.hedefVar = false;
            m.Hedef(hedef + new Vector3(Random.Range(-2f, 2f), 0f, Random.Range(-2f, 2f)));
        }
    }

    /// <summary>
    /// Fires one shot. With no target it returns before any effect, sound or cluster report. A hit
    /// aims within 0.2 of the target's Govde; a miss scatters within 1.1 plus a vertical shift of
    /// -0.6 to 0.7.
    /// </summary>
    public void Mermi(Birim kim, Vector3 n, Birim hedef, float isabet, float hasar, bool izli)
    {
        if (hedef == null)
        {
            return;
        }
        bool vur = Random.value < isabet;
        Vector3 nereye = hedef.Govde + (vur ? Random.insideUnitSphere * 0.2f : Random.insideUnitSphere * 1.1f + Vector3.up * Random.Range(-0.6f, 0.7f));
        Vector3 yon = (nereye - n).normalized;
        Efekt.I.Namlu(n, yon, 1f);
        // Keskin shooters play the keskin sound and other non-vehicle, non-Makineli shooters play
        // tufek. Makineli shooters and vehicles get no per-shot sound from this method, and
        // vehicles never feed the clusters.
        if (kim.tur == Tur.Keskin)
        {
            Ses.Cal("keskin", n, 0.9f, Random.Range(0.95f, 1.06f), 3, -1);
        }
        else if (kim.tur != Tur.Makineli && !kim.Arac)
        {
            Ses.Cal("tufek", n, 0.62f, Random.Range(0.93f, 1.08f), 2, -1);
        }
        if (!kim.Arac)
        {
            AtesBildir(n, kim.takim);
        }
        // Hits skip any geometry check: damage is scheduled for distance/420 seconds later.
        // Example: 84 units gives 0.2 s.
        if (vur)
        {
            if (izli)
            {
                Efekt.I.Iz(n, nereye, 1f);
            }
            float mesafe = (nereye - n).magnitude;
            vurus.Add(new Vurus { t = mesafe / 420f, b = hedef, h = hasar, n = n, p = nereye });
            return;
        }
        // Misses suppress a soldier target by 0.11, or give a 30% whiz near any other target. The
        // ray then finds the surface the round strikes on layer mask 1 within 110 units; normals
        // with y above 0.6 count as ground.
        SAsker r = hedef as SAsker;
        if (r != null)
        {
            r.Bastir(0.11f);
        }
        else if (Random.value < 0.3f)
        {
            Ses.Cal("vizilti", hedef.Govde, 0.7f, Random.Range(0.85f, 1.2f), 1, -1);
        }
        RaycastHit carp;
        if (Physics.Raycast(n, yon, out carp, 110f, 1))
        {
            if (izli)
            {
                Efekt.I.Iz(n, carp.point, 1f);
            }
            vurus.Add(new Vurus { t = carp.distance / 420f, p = carp.point, nr = carp.normal, yer = carp.normal.y > 0.6f, n = n });
        }
        else if (izli)
        {
            Efekt.I.Iz(n, n + yon * 110f, 1f);
        }
    }

    /// <summary>
    /// Picks the sound variant from the burst length: 0 below 10 shots, 1 for 10-13, and 2 for 14
    /// or more.
    /// </summary>
    public void SeriSes(Vector3 n, int atisSay)
    {
        Ses.Cal("makineli", n, 0.62f, Random.Range(0.95f, 1.06f), 3, atisSay < 10 ? 0 : (atisSay < 14 ? 1 : 2));
    }

    /// <summary>
    /// Vurus is a struct, so a decremented copy must be written back into the list, or the
    /// countdown would never advance. Entries are resolved and removed once t reaches zero.
    /// </summary>
    private void MermiKare(float dt)
    {
        for (int i = vurus.Count - 1; i >= 0; i--)
        {
            Vurus v = vurus[i];
            v.t -= dt;
            if (v.t > 0f)
            {
                vurus[i] = v;
                continue;
            }
            vurus.RemoveAt(i);
            if (v.b != null)
            {
                // Damage applies only if the target is still alive at impact, and the muzzle
                // position is passed as the damage source.
                if (v.b.canli)
                {
                    v.b.Hasar(v.h, v.n, false);
                    Efekt.I.Isabet(v.p, (v.n - v.p).normalized);
                }
            }
            else if (v.yer)
            {
                Efekt.I.ZeminIsabet(v.p);
                if (Random.value < 0.2f)
                {
                    Ses.Cal("sek", v.p, 0.8f, Random.Range(0.9f, 1.2f), 1, -1);
                }
            }
            else
            {
                Efekt.I.Isabet(v.p + v.nr * 0.05f, v.nr);
                if (Random.value < 0.3f)
                {
                    Efekt.I.Kivilcim(v.p, v.nr);
                }
            }
        }
    }

    void Update()
    {
        Camera c = Camera.main;
        if (c)
        {
            kamYer = c.transform.position;
        }
        // dt is clamped to 50 ms, so a long frame cannot push spawn, capture or squad timers
        // forward by more than that.
        float dt = Mathf.Min(Time.deltaTime, 0.05f);
        if (!basladi)
        {
            return;
        }
        if (kazanan < 0)
        {
            Dogur(dt);
        }
        else
        {
            bitisT -= dt;
            if (bitisT <= 0f)
            {
                YeniTur();
                return;
            }
        }
        // Fixed per-frame order: ownership pass, soldier ticks, deferred removals, squad planning,
        // impacts, then expiry of clusters idle for more than 6 seconds.
        HakimiyetKare(dt);
        for (int i = 0; i < hepsi.Count; i++)
        {
            hepsi[i].Kare(dt);
        }
        if (cikacak.Count > 0)
        {
            foreach (SAsker a in cikacak)
            {
                hepsi.Remove(a);
                a.Havuza();
            }
            cikacak.Clear();
        }
        MangaKare(dt);
        MermiKare(dt);
        for (int i = catismalar.Count - 1; i >= 0; i--)
        {
            if (Time.time - catismalar[i].t > 6f)
            {
                catismalar.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Simulates a key tap by queueing a keyboard state with only k down, holding it for two
    /// frames, then queueing an empty state. Without a keyboard it logs and does nothing.
    /// </summary>
    private static IEnumerator Tus(Key k)
    {
        Keyboard kb = Keyboard.current;
        if (kb == null)
        {
            Debug.Log("KLAVYE YOK");
            yield break;
        }
        InputSystem.QueueStateEvent(kb, new KeyboardState(k));
        yield return null;
        yield return null;
        InputSystem.QueueStateEvent(kb, new KeyboardState());
        yield return null;
    }

    /// <summary>
    /// Requests a screenshot, then yields two frames before the caller continues.
    /// </summary>
    private static IEnumerator KareAl(string yol)
    {
        ScreenCapture.CaptureScreenshot(yol);
        yield return null;
        yield return null;
    }

    /// <summary>
    /// Waits sn seconds of real time and takes one screenshot on the first frame at or after kareT.
    /// </summary>
    private IEnumerator TestSeg(float sn, float kareT, string dosya)
    {
        float b0 = Time.realtimeSinceStartup;
        bool cekildi = false;
        while (Time.realtimeSinceStartup - b0 < sn)
        {
            yield return null;
            if (!cekildi && Time.realtimeSinceStartup - b0 >= kareT)
            {
                cekildi = true;
                ScreenCapture.CaptureScreenshot(dosya);
            }
        }
    }

    /// <summary>
    /// After 18 s it presses V, then triggers four gifts one after another. For each gift it frames
    /// the camera, fires Hediye, aims at SDestek's last target, screenshots at the listed times and
    /// records the kills. At the end it writes frame-rate and support counters to olcum.txt.
    /// </summary>
    private IEnumerator DestekTest(string cik, SOyuncu o)
    {
        System.Globalization.CultureInfo C = System.Globalization.CultureInfo.InvariantCulture;
        float t0 = Time.realtimeSinceStartup;
        List<float> kare = new List<float>(8000);
        AudioListener kulak = FindAnyObjectByType<AudioListener>();
        SesKayit sk = Oyun.Arg("-seskayit") != null && kulak ? kulak.gameObject.AddComponent<SesKayit>() : null;
        yield return new WaitForSeconds(18f);
        yield return Tus(Key.V);
        SDestek D = SDestek.I;
        System.Text.StringBuilder rp = new System.Text.StringBuilder();
        int dusen0 = dusen[0] + dusen[1];
        var liste = new (string ad, int takim, float[] sn, float v)[]
        {
            ("Kiss", 0, new[] { 1.7f, 3.1f, 3.6f }, 46f),
            ("Confetti", 1, new[] { 11f, 16f }, 55f),
            ("Game Controller", 0, new[] { 1.9f, 3.0f }, 46f),
            ("Doughnut", 1, new[] { 1.0f, 1.9f }, 46f)
        };
        foreach (var x in liste)
        {
            Olaylar.Satir st = null;
            // The loop does not stop at the first match, so the last TABLO row with that gift name
            // is used.
            foreach (Olaylar.Satir s in Olaylar.TABLO)
            {
                if (s.hediye == x.ad)
                {
                    st = s;
                }
            }
            Catisma ka = EnYakin(kamYer, 999f, 0);
            Vector3 mer = ka != null ? ka.p : SehirDunya.us[1 - x.takim];
            o.TestSerbest(mer + new Vector3(-x.v * 0.6f, x.v * 0.55f, -x.v * 0.6f), 36f, 45f);
            yield return null;
            yield return null;
            kamYer = Camera.main.transform.position;
            int oldurdu0 = D.oldurdu;
            Hediye(x.takim, st, 1, "Deneme", 0, "");
            Vector3 v = D.sonHedef;
            Vector3 kam = v + new Vector3(-x.v * 0.4f, x.v * 0.85f, -x.v * 0.4f);
            Vector3 bak = v + (x.ad == "Confetti" ? Vector3.up * 14f : Vector3.up * 2f) - kam;
            // Pitch is minus atan2 of height over horizontal distance, and yaw is atan2(x, z).
            // Example: bak (0, -10, 10) gives pitch 45 (looking down) and yaw 0.
            o.TestSerbest(kam, -Mathf.Atan2(bak.y, new Vector2(bak.x, bak.z).magnitude) * Mathf.Rad2Deg, Mathf.Atan2(bak.x, bak.z) * Mathf.Rad2Deg);
            float bas = Time.time;
            int i = 0;
            float son = x.sn[x.sn.Length - 1] + 1.2f;
            while (Time.time - bas < son)
            {
                yield return null;
                kare.Add(Time.unscaledDeltaTime * 1000f);
                if (i < x.sn.Length && Time.time - bas >= x.sn[i])
                {
                    yield return KareAl(Path.Combine(cik, "d_" + x.ad.Replace(" ", "") + "_" + i + ".png"));
                    i++;
                }
            }
            rp.Append(" | " + x.ad + " oldurdu " + (D.oldurdu - oldurdu0));
        }
        // Frame times are sorted ascending, so index 0.99·count is the slowest-1% frame; example:
        // 1000 frames reads index 990. Average fps is 1000 divided by the mean milliseconds.
        kare.Sort();
        float top = 0f;
        foreach (float f in kare)
        {
            top += f;
        }
        int taban = Mathf.Max(1, kare.Count);
        System.Text.StringBuilder sonek = new System.Text.StringBuilder();
        sonek.Append("DESTEK ort " + (1000f / (top / taban)).ToString("0.0", C) + " fps, en kotu %1 " + (1000f / kare[(int)(taban * 0.99f)]).ToString("0.0", C));
        sonek.Append(" | roket " + D.sayRoket + " heli " + D.sayHeli + " topcu " + D.sayTopcu + " hava " + D.sayHava + " | dusen +" + (dusen[0] + dusen[1] - dusen0) + " asker " + Sayi(0) + "/" + Sayi(1));
        sonek.Append(" hata " + hata + ilkHata + rp);
        sonek.Append(" | sure " + (Time.realtimeSinceStartup - t0).ToString("0", C));
        string a = sonek.ToString();
        Debug.Log("OLCUM " + a);
        File.WriteAllText(Path.Combine(cik, "olcum.txt"), a);
        if (sk)
        {
            sk.Yaz(Path.Combine(cik, "ses.wav"));
        }
        yield return new WaitForSecondsRealtime(0.3f);
    }

    /// <summary>
    /// Checks round flow. It optionally overrides the threshold with -esik and queues 70 Makineli
    /// for team 0, then screenshots at 4 s and 30 s. It waits up to 200 s of real time for a winner
    /// and, if one appears, captures the win and the next round.
    /// </summary>
    private IEnumerator TurTest(string cik, SOyuncu o)
    {
        System.Globalization.CultureInfo C = System.Globalization.CultureInfo.InvariantCulture;
        if (Oyun.Arg("-esik") != null)
        {
            esikTest = float.Parse(Oyun.Arg("-esik"), C);
        }
        float t0 = Time.realtimeSinceStartup;
        System.Func<float> T = () => Time.realtimeSinceStartup - t0;
        Ekle(0, Tur.Makineli, 70, "", "", 0);
        System.Text.StringBuilder rp = new System.Text.StringBuilder();
        yield return new WaitForSeconds(4f);
        yield return KareAl(Path.Combine(cik, "t0_basla.png"));
        yield return new WaitForSeconds(26f);
        yield return KareAl(Path.Combine(cik, "t1_cubuk.png"));
        rp.Append(" | 30sn mavi %" + (Oran(0) * 100f).ToString("0", C));
        while (kazanan < 0 && T() < 200f) yield return null;
        float zt = T();
        rp.Append(" | zafer " + (kazanan < 0 ? "YOK" : (kazanan == 0 ? "mavi" : "kirmizi") + " " + zt.ToString("0", C) + " sn"));
        if (kazanan >= 0)
        {
            yield return new WaitForSeconds(2.5f);
            yield return KareAl(Path.Combine(cik, "t2_zafer.png"));
            while (tur < 2 && T() < zt + 15f) yield return null;
            yield return new WaitForSeconds(1.5f);
            yield return KareAl(Path.Combine(cik, "t3_yenitur.png"));
            rp.Append(" | tur " + tur + " asker " + Sayi(0) + "/" + Sayi(1) + " sira " + siraSay[0] + "/" + siraSay[1] + " mavi %" + (Oran(0) * 100f).ToString("0", C));
            yield return new WaitForSeconds(15f);
            yield return KareAl(Path.Combine(cik, "t4_tur2.png"));
            rp.Append(" | 15sn sonra asker " + Sayi(0) + "/" + Sayi(1) + " oyuncu " + (o.canli ? "canli" : "olu"));
        }
        string a = "TUR hata " + hata + ilkHata + rp + " | sure " + T().ToString("0", C);
        Debug.Log("OLCUM " + a);
        File.WriteAllText(Path.Combine(cik, "olcum.txt"), a);
        yield return new WaitForSecondsRealtime(0.3f);
    }

    /// <summary>
    /// Records a frame sequence. -isin sets the warm-up, -cs the length in seconds, -kip the view
    /// mode, and -plan the input timeline. Plan segments use "start-end:action"; segments without a
    /// colon are skipped, and float.Parse throws on malformed numbers.
    /// </summary>
    private IEnumerator Cekim(string ad, string cik, SOyuncu o)
    {
        System.Globalization.CultureInfo C = System.Globalization.CultureInfo.InvariantCulture;
        float a = float.Parse(Oyun.Arg("-isin") ?? "25", C);
        float cs = float.Parse(Oyun.Arg("-cs") ?? "8", C);
        string kipA = Oyun.Arg("-kip") ?? "fps";
        // -plan "10.5-17:ileri;17-25:kos;11.5-15.5:nisan;13-15.5:ates;16-20:hedef"
        var plan = new List<(float s, float e, string f)>();
        foreach (string z in (Oyun.Arg("-plan") ?? "").Split(';'))
        {
            string[] p = z.Split(':');
            if (p.Length < 2)
            {
                continue;
            }
            string[] sn = p[0].Split('-');
            plan.Add((float.Parse(sn[0], C), float.Parse(sn[1], C), p[1].Trim()));
        }
        yield return new WaitForSeconds(a);
        Catisma c = null;
        foreach (Catisma g in catismalar)
        {
            if (c == null || g.atis > c.atis)
            {
                c = g;
            }
        }
        string q = Oyun.Arg("-q");
        // Unless -q is 0, the player is placed 34 units from the busiest cluster, toward its own
        // base, then Q is pressed.
        if (c != null && q != "0")
        {
            Vector3 geri = SehirDunya.us[o.takim] - c.p;
            geri.y = 0f;
            Vector3 nereye;
            if (SehirDunya.Yer(c.p + geri.normalized * 34f, out nereye, 8f))
            {
                o.TestYer(nereye);
            }
            yield return null;
            yield return Tus(Key.Q);
            yield return new WaitForSeconds(0.3f);
        }
        if (kipA == "fps")
        {
            yield return Tus(Key.V);
            yield return Tus(Key.V);
        }
        else if (kipA == "serbest")
        {
            yield return Tus(Key.V);
        }
        SArayuz.I.ReklamHud(Oyun.Arg("-hud") == "0");
        yield return new WaitForSeconds(0.4f);
        float[] km = null;
        if (Oyun.Arg("-kamera") != null)
        {
            // -kamera takes six comma-separated numbers: the start offset along right, up and
            // forward, then per-second rates for each. Example: 0,5,-10,1,0,0 starts 5 up and 10
            // behind, sliding right 1 unit per second.
            km = System.Array.ConvertAll(Oyun.Arg("-kamera").Split(','), x => float.Parse(x, C));
        }
        Vector3 mer = c != null ? c.p : o.transform.position + o.transform.forward * 15f;
        Vector3 f0 = mer - o.transform.position;
        f0.y = 0f;
        f0 = f0.sqrMagnitude > 1f ? f0.normalized : o.transform.forward;
        Vector3 r0 = Vector3.Cross(Vector3.up, f0);
        Vector3 p0 = o.transform.position;
        Mouse ms = Mouse.current;
        // captureFramerate 60 makes game time advance 1/60 s per rendered frame, in step with t,
        // regardless of how long capture takes.
        Time.captureFramerate = 60;
        float t = 0f;
        int kn = 0;
        Directory.CreateDirectory(Path.Combine(cik, ad));
        while (t < cs)
        {
            Vector2 yon = Vector2.zero;
            bool kos = false, nisan = false, ates = false, hedef = false;
            // Several active plan segments can combine; kos also forces forward movement.
            foreach (var pz in plan)
            {
                if (t < pz.s || t >= pz.e)
                {
                    continue;
                }
                if (pz.f == "ileri") yon.y = 1f;
                else if (pz.f == "geri") yon.y = -1f;
                else if (pz.f == "sag") yon.x = 1f;
                else if (pz.f == "sol") yon.x = -1f;
                else if (pz.f == "kos") { yon.y = 1f; kos = true; }
                else if (pz.f == "nisan") nisan = true;
                else if (pz.f == "ates") ates = (t - pz.s) % 0.95f < 0.62f;
                else if (pz.f == "hedef") hedef = true;
            }
            o.testYon = yon;
            o.testKos = kos;
            if (hedef)
            {
                o.TestNisanYumusak(0.0166666675f);
            }
            if (ms != null)
            {
                MouseState d = default;
                if (ates) d = d.WithButton(MouseButton.Left);
                if (nisan) d = d.WithButton(MouseButton.Right);
                InputSystem.QueueStateEvent(ms, d);
            }
            if (kipA == "serbest" && km != null)
            {
                Vector3 ko = p0 + r0 * (km[0] + km[3] * t) + Vector3.up * (km[1] + km[4] * t) + f0 * (km[2] + km[5] * t);
                Vector3 v = mer + Vector3.up * 1.2f - ko;
                o.TestSerbest(ko, -Mathf.Atan2(v.y, new Vector2(v.x, v.z).magnitude) * Mathf.Rad2Deg, Mathf.Atan2(v.x, v.z) * Mathf.Rad2Deg);
            }
            yield return new WaitForEndOfFrame();
            // Captures at twice the screen resolution and writes a JPEG at quality 92. The texture
            // is destroyed right after so one frame's texture is not kept for every captured
            // frame.
            Texture2D tx = ScreenCapture.CaptureScreenshotAsTexture(2);
            File.WriteAllBytes(Path.Combine(cik, ad, kn.ToString("00000") + ".jpg"), tx.EncodeToJPG(92));
            Destroy(tx);
            kn++;
            t += 0.0166666675f;
        }
        // Restores normal timing and stops the scripted movement once capture ends.
        Time.captureFramerate = 0;
        o.testYon = Vector2.zero;
        Debug.Log("CEKIM " + ad + " kare " + kn);
    }

    /// <summary>
    /// Entry point for scripted runs. It hooks Kayit and lets input events apply without window
    /// focus. It parses -cikti, -sure (60), -ara (6) and -hizli, takes a menu shot, starts the
    /// match through SArayuz, and queues -asker infantry plus three named soldiers per team.
    /// </summary>
    public IEnumerator Test()
    {
        Application.logMessageReceived += Kayit;
        InputSystem.settings.backgroundBehavior = InputSettings.BackgroundBehavior.IgnoreFocus;
        System.Globalization.CultureInfo C = System.Globalization.CultureInfo.InvariantCulture;
        string cik = Oyun.Arg("-cikti") ?? Path.Combine(Application.dataPath, "..", "..", "Kayit", "sehir");
        Directory.CreateDirectory(cik);
        float sure = float.Parse(Oyun.Arg("-sure") ?? "60", C);
        float ara = float.Parse(Oyun.Arg("-ara") ?? "6", C);
        Demo.hizli = float.Parse(Oyun.Arg("-hizli") ?? "1", C);
        yield return null;
        yield return null;
        yield return new WaitForSecondsRealtime(1.5f);
        yield return KareAl(Path.Combine(cik, "menu.png"));
        yield return new WaitForSecondsRealtime(0.4f);
        SArayuz.I.Basla();
        SOyuncu o = oyuncu;
        int g = int.Parse(Oyun.Arg("-asker") ?? "0");
        for (int t = 0; t < 2; t++)
        {
            if (g > 0)
            {
                Ekle(t, Tur.Piyade, g, "", "", 0);
            }
            Ekle(t, Tur.Piyade, 3, t == 0 ? "Elif" : "Mert", "", 3);
        }
        // Only one of -cekim, -destek, -turdene or -yakin runs, checked in that order, and each
        // quits the application when done.
        if (Oyun.Arg("-cekim") != null)
        {
            yield return Cekim(Oyun.Arg("-cekim"), cik, o);
            Application.Quit();
            yield break;
        }
        if (Oyun.Arg("-destek") != null)
        {
            yield return DestekTest(cik, o);
            Application.Quit();
            yield break;
        }
        if (Oyun.Arg("-turdene") != null)
        {
            yield return TurTest(cik, o);
            Application.Quit();
            yield break;
        }
        // For each prefix it scans every Transform for exact name or "(Clone)" matches and uses
        // matches 3, 10, 17 and so on (n % 7 == 3). The camera sits 2.6 units behind the object
        // and 1.3 up, and a blocked line of sight skips the object unless its name starts with
        // kum. The shared say counter ends a prefix after every second shot overall.
        if (Oyun.Arg("-yakin") != null)
        {
            yield return new WaitForSeconds(3f);
            yield return Tus(Key.V);
            int say = 0;
            foreach (string on in new[] { "kumtorbasi_b", "kumtorbasi", "moloz_a", "moloz_b" })
            {
                int n = 0;
                foreach (Transform t in FindObjectsByType<Transform>(FindObjectsSortMode.InstanceID))
                {
                    if (!t.name.StartsWith(on))
                    {
                        continue;
                    }
                    if (t.name != on && t.name != on + "(Clone)")
                    {
                        continue;
                    }
                    Vector3 p = t.position;
                    n++;
                    if (n % 7 != 3)
                    {
                        continue;
                    }
                    Vector3 q = t.rotation * Vector3.back;
                    q.y = 0f;
                    q = q.sqrMagnitude > 0.01f ? q.normalized : Vector3.forward;
                    Vector3 r = p + q * 2.6f + Vector3.up * 1.3f;
                    if (Physics.Linecast(r, p + Vector3.up * 0.4f, 1) && !on.StartsWith("kum"))
                    {
                        continue;
                    }
                    Vector3 v = p + Vector3.up * 0.35f - r;
                    o.TestSerbest(r, -Mathf.Atan2(v.y, new Vector2(v.x, v.z).magnitude) * Mathf.Rad2Deg, Mathf.Atan2(v.x, v.z) * Mathf.Rad2Deg);
                    yield return new WaitForSeconds(0.4f);
                    yield return KareAl(Path.Combine(cik, "y_" + on + "_" + n + ".png"));
                    if (++say % 2 == 0)
                    {
                        break;
                    }
                }
            }
            Application.Quit();
            yield break;
        }
        // Default scenario: a step machine (adim) advances on elapsed real time, running at most
        // one step per frame because of the else-if chain. Frame times are collected only after 4
        // s, and a timed screenshot is taken every ara seconds.
        System.Text.StringBuilder rp = new System.Text.StringBuilder();
        float t0 = Time.realtimeSinceStartup;
        float sk = ara;
        int n0 = 0;
        int adim = 0;
        List<float> kare = new List<float>(20000);
        float atesT = -1f, olumT = -1f;
        int oncekiDusen = 0;
        bool olduGordu = false, dogduGordu = false;
        System.Func<float> T = () => Time.realtimeSinceStartup - t0;
        while (T() < sure)
        {
            yield return null;
            if (T() > 4f)
            {
                kare.Add(Time.unscaledDeltaTime * 1000f);
            }
            float an = T();
            // Steps: walking tests at 3 s, E at 4.5 s, V into the free camera at 7 s, and V again
            // at 10 s.
            if (adim == 0 && an > 3f)
            {
                adim++;
                rp.Append("kip0 " + o.kip);
                yield return KareAl(Path.Combine(cik, "a_tps.png"));
                Vector2[] yy = { new Vector2(0f, 1f), new Vector2(1f, 0f), new Vector2(0f, -1f), new Vector2(-1f, 1f), new Vector2(0f, 1f) };
                string[] ac = { "y1_ileri", "y2_sag", "y3_geri", "y4_capraz", "y5_depar" };
                rp.Append(" | yuru");
                for (int id = 0; id < yy.Length; id++)
                {
                    o.testYon = yy[id];
                    o.testKos = id == 4;
                    yield return TestSeg(1.25f, 1.05f, Path.Combine(cik, ac[id] + ".png"));
                    rp.Append(" " + o.TestHiz.ToString("0.0", C));
                }
                o.testYon = Vector2.zero;
                o.testKos = false;
                yield return new WaitForSeconds(0.5f);
            }
            else if (adim == 1 && an > 4.5f)
            {
                adim++;
                Vector3 p0 = o.transform.position;
                yield return Tus(Key.E);
                yield return new WaitForSeconds(0.3f);
                rp.Append(" | E " + (o.transform.position - p0).magnitude.ToString("0.0", C) + " m");
                yield return KareAl(Path.Combine(cik, "b_isin.png"));
            }
            else if (adim == 2 && an > 7f)
            {
                adim++;
                yield return Tus(Key.V);
                rp.Append(" | V->" + o.kip);
                o.TestSerbest(new Vector3(0f, 34f, -150f), 28f, 0f);
                yield return new WaitForSeconds(0.5f);
                yield return KareAl(Path.Combine(cik, "c_serbest.png"));
            }
            else if (adim == 3 && an > 10f)
            {
                adim++;
                yield return Tus(Key.V);
                rp.Append(" V->" + o.kip);
                yield return new WaitForSeconds(0.5f);
                yield return KareAl(Path.Combine(cik, "d_fps.png"));
            }
            else if (adim == 4 && an > Mathf.Min(26f, sure * 0.45f))
            {
                Catisma c = EnYakin(o.transform.position, 999f, 3);
                if (c == null)
                {
                    if (an > sure * 0.7f)
                    {
                        adim++;
                        rp.Append(" | Q catisma yok");
                    }
                }
                else
                {
                    adim++;
                    Vector3 p0 = o.transform.position;
                    yield return Tus(Key.Q);
                    yield return new WaitForSeconds(0.4f);
                    rp.Append(" | Q " + (o.transform.position - p0).magnitude.ToString("0", C) + " m, catismaya " + (o.transform.position - c.p).magnitude.ToString("0", C) + " m");
                    yield return KareAl(Path.Combine(cik, "e_q_fps.png"));
                    yield return Tus(Key.V);
                    yield return new WaitForSeconds(0.4f);
                    yield return KareAl(Path.Combine(cik, "f_q_tps.png"));
                    atesT = T() + 0.2f;
                    oncekiDusen = dusen[1 - o.takim];
                }
            }
            else if (adim == 5 && atesT > 0f && an > atesT)
            {
                adim++;
                Mouse ms = Mouse.current;
                bool nisan = o.TestNisan();
                int mermi0 = o.mermi;
                if (ms != null)
                {
                    // Builds a mouse state with the left and/or right button held; passing two
                    // false values releases both.
                    System.Func<bool, bool, MouseState> D = (sol, sag) => { MouseState ag = default; if (sol) ag = ag.WithButton(MouseButton.Left); if (sag) ag = ag.WithButton(MouseButton.Right); return ag; };
                    System.Func<string, string> Y = ad => Path.Combine(cik, ad + ".png");
                    InputSystem.QueueStateEvent(ms, D(true, false));
                    yield return TestSeg(1.2f, 0.7f, Y("g_ates"));
                    rp.Append(" | omuz " + o.TestTepme());
                    InputSystem.QueueStateEvent(ms, D(false, false));
                    yield return new WaitForSeconds(0.9f);
                    rp.Append(" -> " + o.TestTepme());
                    o.TestNisan();
                    InputSystem.QueueStateEvent(ms, D(false, true));
                    yield return TestSeg(0.55f, 0.45f, Y("g2_omuz_nisan"));
                    InputSystem.QueueStateEvent(ms, D(true, true));
                    yield return TestSeg(0.9f, 0.5f, Y("g3_omuz_nisan_ates"));
                    rp.Append(" | omuz nisan " + o.TestTepme());
                    InputSystem.QueueStateEvent(ms, D(false, false));
                    yield return Tus(Key.R);
                    yield return new WaitForSeconds(2.5f);
                    yield return Tus(Key.V);
                    yield return Tus(Key.V);
                    o.TestNisan();
                    yield return TestSeg(0.5f, 0.4f, Y("g4_fps"));
                    InputSystem.QueueStateEvent(ms, D(true, false));
                    o.testKare = Y("g5b_alev");
                    yield return TestSeg(0.8f, 0.45f, Y("g5_fps_ates"));
                    rp.Append(" | fps " + o.TestTepme());
                    InputSystem.QueueStateEvent(ms, D(false, false));
                    yield return new WaitForSeconds(0.7f);
                    o.TestNisan();
                    InputSystem.QueueStateEvent(ms, D(false, true));
                    yield return TestSeg(0.6f, 0.5f, Y("g6_fps_nisan"));
                    InputSystem.QueueStateEvent(ms, D(true, true));
                    yield return TestSeg(0.9f, 0.5f, Y("g7_fps_nisan_ates"));
                    rp.Append(" | fps nisan " + o.TestTepme() + " k " + o.nisanK.ToString("0.0", C));
                    InputSystem.QueueStateEvent(ms, D(false, false));
                    yield return new WaitForSeconds(0.3f);
                    yield return Tus(Key.R);
                    yield return TestSeg(1f, 0.7f, Y("g8_fps_sarjor"));
                    yield return new WaitForSeconds(1.2f);
                    yield return Tus(Key.V);
                    rp.Append(" | kip " + o.kip);
                }
                rp.Append(" | ates nisan " + nisan + " mermi " + mermi0 + "->" + o.mermi + " dusen +" + (dusen[1 - o.takim] - oncekiDusen));
            }
            else if (adim == 6 && an > sure - 22f)
            {
                adim++;
                Catisma c = EnYakin(o.transform.position, 999f, 3);
                yield return Tus(Key.V);
                rp.Append(" | V->" + o.kip);
                if (c != null)
                {
                    o.TestSerbest(c.p + new Vector3(-16f, 26f, -22f), 46f, 36f);
                }
                yield return new WaitForSeconds(0.6f);
                yield return KareAl(Path.Combine(cik, "h_ust.png"));
                yield return Tus(Key.V);
                yield return Tus(Key.V);
                rp.Append(" V V->" + o.kip);
            }
            else if (adim == 7 && an > sure - 12f)
            {
                adim++;
                o.testOlum = true;
                o.Hasar(9999f, o.transform.position + Vector3.forward * 5f, false);
                o.testOlum = false;
                olumT = T();
            }
            if (olumT > 0f)
            {
                if (!olduGordu && T() - olumT > 2f)
                {
                    olduGordu = true;
                    rp.Append(" | olum " + (o.olu ? "ok" : "YOK"));
                    yield return KareAl(Path.Combine(cik, "i_olum.png"));
                }
                if (!dogduGordu && T() - olumT > 6f)
                {
                    dogduGordu = true;
                    rp.Append(" dogus " + ((!o.olu && o.canli) ? "ok" : "YOK"));
                }
            }
            if (T() > sk)
            {
                yield return KareAl(Path.Combine(cik, "k" + (n0++).ToString("00") + ".png"));
                sk += ara;
            }
        }
        // Same percentile method as the support report, adding the 95th-percentile frame; the
        // soldier, queue and error totals are appended along with the device name, resolution and
        // quality setting.
        kare.Sort();
        float top = 0f;
        foreach (float f in kare)
        {
            top += f;
        }
        int taban = Mathf.Max(1, kare.Count);
        string a = "ort " + (1000f / (top / taban)).ToString("0.0", C) + " fps, en kotu %5 " + (1000f / kare[(int)(taban * 0.95f)]).ToString("0.0", C) + ", en kotu %1 " + (1000f / kare[(int)(taban * 0.99f)]).ToString("0.0", C) + " | asker " + Sayi(0) + "/" + Sayi(1) + " sira " + siraSay[0] + "/" + siraSay[1] + " dogan " + dogan + " dusen " + dusen[0] + "/" + dusen[1] + " atis " + atis + " kesilen seri " + kesilen + " takilma " + takilma + " yolsuz " + yolsuz + " manga " + mangalar.Count + " catisma " + catismalar.Count + " hata " + hata + ilkHata + " | " + rp + " | " + SystemInfo.graphicsDeviceName + " " + Screen.width + "x" + Screen.height + " kalite " + Oyun.kalite;
        Debug.Log("OLCUM " + a);
        File.WriteAllText(Path.Combine(cik, "olcum.txt"), a);
        yield return new WaitForSecondsRealtime(0.3f);
        Application.Quit();
    }
}
