using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>The city (mode 1): its timed runs and a hand-played round through the player, then the rules
/// behind them on a city built in this process.</summary>
public class SehirTest : IClassFixture<SehirTest.Kurulu>
{
    readonly Kurulu k;
    public SehirTest(Kurulu k) { this.k = k; }

    // ---------------- the game as a user starts it ----------------

    /// <summary>A local address nobody listens on, so the gift pictures and the version check fail at once.</summary>
    static string Sunucu()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int p = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return " -sunucu http://127.0.0.1:" + p;
    }

    static string Olcum(string kl, string log)
    {
        Assert.Contains("SEHIR kutu", log);
        Assert.Contains("NAVMESH", log);
        Assert.DoesNotContain("model yok", log);
        Assert.DoesNotContain("Exception", log);
        string f = Path.Combine(kl, "out", "olcum.txt");
        Assert.True(File.Exists(f), log);
        return File.ReadAllText(f);
    }

    static float Sayi(string metin, string desen) =>
        float.Parse(Regex.Match(metin, desen).Groups[1].Value, CultureInfo.InvariantCulture);

    [Fact]
    public void OlcumKosusuSavasiVeOyuncuyuYurutur()
    {
        string kl = Oyuncu.Klasor();
        string a = Olcum(kl, Oyuncu.Calis(kl, "-mod 1 -test 1 -sure 40 -cikti out" + Sunucu()));
        Assert.StartsWith("ort ", a);
        Assert.Contains(" hata 0 ", a);
        // squads spawned, fought and were counted
        Assert.True(Sayi(a, @"dogan (\d+)") >= 24, a);
        Assert.True(Sayi(a, @" atis (\d+)") > 0, a);
        Assert.True(Sayi(a, @"catisma (\d+)") > 0, a);
        Assert.True(Sayi(a, @"dusen (\d+)/") + Sayi(a, @"dusen \d+/(\d+)") > 0, a);
        // the soldier: walk, E, V through the three cameras, Q beside a clash, fire, death and respawn
        Assert.True(Sayi(a, @"yuru ([\d.]+)") > 4f, a);
        Assert.True(Sayi(a, @"\| E ([\d.]+) m") > 2f, a);
        Assert.Contains("V->2 V->0", a);
        Assert.Matches(@"\| Q \d+ m, catismaya \d+ m", a);
        Assert.True(Sayi(a, @"omuz rY [-\d.]+ rX [-\d.]+ seri (\d+)") > 0, a);
        Assert.Contains("ates nisan True", a);
        Assert.Contains("olum ok dogus ok", a);
    }

    [Fact]
    public void TurKosusuKazananVeYeniTurGosterir()
    {
        string kl = Oyuncu.Klasor();
        string a = Olcum(kl, Oyuncu.Calis(kl, "-mod 1 -test 1 -turdene 1 -esik 0.45 -cikti out" + Sunucu()));
        Assert.StartsWith("TUR hata 0 ", a);
        Assert.Matches(@"\| zafer (mavi|kirmizi) \d+ sn", a);
        Assert.True(Sayi(a, @"\| tur (\d+)") >= 2, a);
        Assert.Contains("oyuncu canli", a);
    }

    [Fact]
    public void DestekKosusuSaldirilarlaOldurur()
    {
        string kl = Oyuncu.Klasor();
        string a = Olcum(kl, Oyuncu.Calis(kl, "-mod 1 -test 1 -destek 1 -cikti out" + Sunucu()));
        Assert.StartsWith("DESTEK ", a);
        Assert.Contains(" hata 0", a);
        foreach (var s in new[] { "roket", "heli", "topcu", "hava" }) Assert.True(Sayi(a, " " + s + @" (\d+)") >= 1, a);
        Assert.True(Sayi(a, @"dusen \+(\d+)") > 0, a);
        Assert.True(Regex.Matches(a, @"oldurdu (\d+)").Sum(m => int.Parse(m.Groups[1].Value)) > 0, a);
    }

    /// <summary>Without -test the game runs paced to the clock; the lines are typed with pauses, as a user does,
    /// and the player prints what each brings on the screen.</summary>
    [Fact]
    public void ElleSehirTuruBaslarVeOynanir()
    {
        string kl = Oyuncu.Klasor();
        string l = Oyuncu.Calis(kl, Sunucu().Trim(), sn: 15, surucu: (w, log) =>
        {
            void Yaz(double sn, string satir) { Thread.Sleep(TimeSpan.FromSeconds(sn)); w.WriteLine(satir); w.Flush(); }
            Yaz(1, "tikla SEÇ 2");
            for (int i = 0; i < 100 && !log().Contains("SEHIR kutu"); i++) Thread.Sleep(100);
            Yaz(0.5, "tikla BAŞLA");
            Yaz(1, "W 2");
            Yaz(2.5, "LeftButton 1");
            Yaz(1.5, "R");
            Yaz(1, "V");
            Yaz(1, "Escape");
            Yaz(1, "tikla DEVAM");
        });
        Assert.Contains("SEHIR kutu", l);
        foreach (var y in new[] { "dugme yok", "tus yok", "model yok", "Exception" }) Assert.DoesNotContain(y, l);
        Assert.Contains("mod=1", File.ReadAllText(Path.Combine(kl, "ayar", "unity3d", "Cephe", "prefs")));
        Assert.Contains("ekran: 1. TUR", l);                    // the round began and squads came in
        Assert.Contains("sahne: sasker0", l);
        Assert.Contains("ekran: ŞARJÖR", l);                    // R reloads only a magazine the shots emptied
        Assert.Contains("ekran: KAMERA  ·  SERBEST KAMERA", l);
        Assert.Contains("ekran: DEVAM", l);                     // Escape: the menu of a running round
    }

    // ---------------- the rules, on the game's classes ----------------

    static object Cagir(object o, string ad, params object[] a) =>
        o.GetType().GetMethod(ad, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, a);
    static T Alan<T>(object o, string ad) =>
        (T)o.GetType().GetField(ad, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
    static Olaylar.Satir Satir(string hediye) => Olaylar.TABLO.First(x => x.hediye == hediye);

    /// <summary>A city of its own for one test: its queues and squads start empty; the world is the built one.</summary>
    static Sehir YeniSehir() => new GameObject("Sehir").AddComponent<Sehir>();

    static SAsker Asker(Sehir s, int t, Vector3 p)
    {
        var a = SAsker.Al(t, Tur.Piyade, p, "", "");
        s.canli[t].Add(a);
        return a;
    }

    [Fact]
    public void KavsakTekTakimlaAlinirVeEsikteTurBiter()
    {
        var s = k.s; Sehir.I = s;
        var eski = s.canli.Select(l => l.ToList()).ToArray();
        try
        {
            s.Basla();
            var K = SehirDunya.kavsaklar;
            s.canli[0].Clear(); s.canli[1].Clear();
            s.kazanan = -1; s.turT = 0; Sehir.esikTest = 0;
            Array.Clear(Alan<float[]>(s, "alT"));
            // of the 41: red holds 0, 1 and 2 (well apart on x = -106), blue 29 others (0.71), the rest are neutral
            int n = K.Count, mavi = 0;
            for (int i = 0; i < n; i++) s.sahip[i] = i <= 2 ? 1 : mavi++ < n - 12 ? 0 : -1;
            Asker(s, 0, K[0]);                                        // one alone: 8 ticks
            Asker(s, 0, K[1]); Asker(s, 1, K[1] + Vector3.right);    // contested: nobody takes it
            for (int i = 0; i < 3; i++) Asker(s, 0, K[2] + Vector3.forward * i); // three: 3 ticks
            int zafer0 = s.zafer[0];
            void Tik(int kez) { for (int i = 0; i < kez; i++) Cagir(s, "HakimiyetKare", 0.5f); }

            Tik(3);
            Assert.Equal(new[] { 1, 1, 0 }, s.sahip.Take(3));
            Assert.Equal(-1, s.kazanan);
            Tik(4);
            Assert.Equal(1, s.sahip[0]);
            Assert.True(s.Oran(0) < s.Esik);
            Tik(1);
            Assert.Equal(new[] { 0, 1, 0 }, s.sahip.Take(3));
            Assert.True(s.Oran(0) >= 0.75f);
            Assert.Equal(0, s.kazanan);
            Assert.Equal(zafer0 + 1, s.zafer[0]);

            // the win share eases from 0.75 to 0.62 between 240 s and 600 s; -esik overrides it
            s.turT = 420f; Assert.Equal(0.685f, s.Esik, 3);
            Sehir.esikTest = 0.45f; Assert.Equal(0.45f, s.Esik);
            Sehir.esikTest = 0f;

            // when the victory time runs out the next round starts from the even split
            int tur = s.tur;
            s.bitisT = 0f;
            Cagir(s, "Update");
            Assert.Equal(tur + 1, s.tur);
            Assert.Equal(-1, s.kazanan);
            Assert.Equal(n / 2, s.sahip.Count(x => x == 0));
            Assert.Equal(n / 2, s.sahip.Count(x => x == 1));
            Assert.DoesNotContain(s.canli[0].Concat(s.canli[1]), b => b is SAsker);
            for (int t = 0; t < 2; t++) Assert.True(s.SiraSay(t) >= Sehir.TABAN);
        }
        finally
        {
            Sehir.esikTest = 0f;
            for (int t = 0; t < 2; t++) { s.canli[t].Clear(); s.canli[t].AddRange(eski[t].Where(b => b && !(b is SAsker))); }
        }
    }

    [Fact]
    public void DogusHediyeVeSiraSinirlarinaUyar()
    {
        int taban = Sehir.TABAN, encok = Sehir.ENCOK;
        try
        {
            Sehir.TABAN = 0; Sehir.ENCOK = 10;
            var s = YeniSehir();
            // a gift brings at most 40 units and 60 extra infantry; a team queues at most 400
            s.Hediye(0, Satir("Rose"), 100, "Zeynep", 0, "");
            Assert.Equal(40, s.SiraSay(0));
            s.Hediye(0, Satir("Rosa"), 70, "Zeynep", 0, "");
            Assert.Equal(140, s.SiraSay(0));
            for (int i = 0; i < 30; i++) s.Hediye(0, Satir("Rose"), 100, "Zeynep", 0, "");
            Assert.Equal(400, s.SiraSay(0));

            // groups of up to five leave the queue one squad at a time, 0.7 s apart, never above ENCOK
            Cagir(s, "Dogur", 0.01f);
            Assert.Equal(5, s.Sayi(0));
            Assert.Equal(395, s.SiraSay(0));
            Assert.Single(s.mangalar);
            Assert.Equal(5, s.mangalar[0].uye.Count);
            Assert.Equal(0, s.Sayi(1));
            Cagir(s, "Dogur", 0.3f); Cagir(s, "Dogur", 0.3f);
            Assert.Equal(5, s.Sayi(0));
            Cagir(s, "Dogur", 0.3f);
            Assert.Equal(10, s.Sayi(0));
            Cagir(s, "Dogur", 0.8f);                 // due, but 10 + 5 > ENCOK: the head group waits
            Assert.Equal(10, s.Sayi(0));
            Sehir.ENCOK = 15;
            Cagir(s, "Dogur", 0.01f);
            Assert.Equal(15, s.Sayi(0));
            Assert.Equal(3, s.mangalar.Count);

            // below TABAN a team is topped up four at a time until alive plus queued reach it
            Sehir.TABAN = 12;
            for (int i = 0; i < 4; i++) Cagir(s, "Dogur", 0.01f);
            Assert.Equal(4, s.Sayi(1));
            Assert.Equal(12, s.Sayi(1) + s.SiraSay(1));
        }
        finally { Sehir.TABAN = taban; Sehir.ENCOK = encok; Sehir.I = k.s; }
    }

    [Fact]
    public void HediyeBirimeVeDestegeDoner()
    {
        // the city gives a known gift to a side by its kind
        var takim = new Dictionary<Etki, int>
        {
            [Etki.Piyade] = 0, [Etki.Keskin] = 0, [Etki.Zirhli] = 0, [Etki.Bombaci] = 1, [Etki.Topcu] = 1, [Etki.Helikopter] = 1,
            [Etki.Makineli] = -1, [Etki.Roketci] = -1, [Etki.Tank] = -1, [Etki.HavaSaldirisi] = -1
        };
        foreach (var x in takim) Assert.Equal(x.Value, Olaylar.SehirTakim(x.Key));
        int taban = Sehir.TABAN;
        try
        {
            Sehir.TABAN = 0;
            var s = YeniSehir();
            Olaylar.Hediye("sehirtest_rose", "Zeynep", "Rose", 3, 1);
            Olaylar.Hediye("sehirtest_gg", "Can", "GG", 1, 1);
            Assert.Equal(3, s.SiraSay(0));
            Assert.Equal(1, s.SiraSay(1));

            // the giver's kind leads the squad, named; the extra infantry follows unnamed
            s = YeniSehir();
            s.Hediye(0, Satir("Perfume"), 1, "Elif", 0, "");
            s.Hediye(1, Satir("Rosa"), 1, "Mert", 0, "");
            Cagir(s, "Dogur", 0.01f);
            Assert.Equal((Tur.Keskin, "Elif"), (s.hepsi[0].tur, s.hepsi[0].isim));
            Assert.Equal((Tur.Makineli, "Mert"), (s.hepsi[1].tur, s.hepsi[1].isim));
            Cagir(s, "Dogur", 0.7f);
            Assert.Equal(new[] { Tur.Piyade, Tur.Piyade, Tur.Piyade }, s.hepsi.Skip(2).Select(a => a.tur));
            Assert.All(s.hepsi.Skip(2), a => Assert.Equal("", a.isim));

            // strike gifts call their support, with their escort queued
            var D = SDestek.I;
            int roket = D.sayRoket, topcu = D.sayTopcu, hava = D.sayHava, heli = D.sayHeli;
            s = YeniSehir();
            s.Hediye(0, Satir("Doughnut"), 5, "A", 0, "");           // rockets, 5 + 15
            Assert.Equal((roket + 1, 20), (D.sayRoket, s.SiraSay(0)));
            s.Hediye(0, Satir("Game Controller"), 1, "A", 0, "");    // artillery, 2 + 6
            Assert.Equal((topcu + 1, 28), (D.sayTopcu, s.SiraSay(0)));
            s.Hediye(0, Satir("Kiss"), 1, "A", 0, "");               // air strike, 3 + 9
            Assert.Equal((hava + 1, 40), (D.sayHava, s.SiraSay(0)));
            s.Hediye(1, Satir("Confetti"), 3, "B", 0, "");           // at most two helicopters a side
            Assert.Equal((heli + 2, 6 + 18), (D.sayHeli, s.SiraSay(1)));
            s.Hediye(1, Satir("Confetti"), 1, "B", 0, "");           // the side is full: one artillery salvo instead
            Assert.Equal((heli + 2, topcu + 2), (D.sayHeli, D.sayTopcu));
            Assert.Equal(2, UnityEngine.Object.FindObjectsByType<SHeli>(FindObjectsSortMode.None).Count(h => h.takim == 1));
        }
        finally { Sehir.TABAN = taban; SDestek.I.Temizle(); Sehir.I = k.s; }
    }

    [Fact]
    public void MangaHedefiniSirayaGoreSecer()
    {
        int taban = Sehir.TABAN;
        try
        {
            Sehir.TABAN = 0;
            var s = YeniSehir();
            s.Basla();
            var K = SehirDunya.kavsaklar;
            // blue owns every intersection but the one at (0, 6); a red soldier stands there
            int j = K.FindIndex(p => p.x == 0f && p.z == 6f), b = K.FindIndex(p => p.x == 0f && p.z == -88f);
            for (int i = 0; i < s.sahip.Length; i++) s.sahip[i] = i == j ? 1 : 0;
            var dus = Asker(s, 1, K[j]);
            var a = Asker(s, 0, K[b]);
            var m = new Manga { takim = 0 };
            m.uye.Add(a); a.manga = m; s.mangalar.Add(m);
            var m2 = new Manga { takim = 0, dusun = 99f };
            s.mangalar.Add(m2);
            void Kare() { m.dusun = 0f; Cagir(s, "MangaKare", 0.01f); }
            Vector3 c = K[b] + new Vector3(30f, 0f, 0f);

            // 1. a contact under 6 s old
            m.Temas(dus);
            Kare();
            Assert.Equal(dus.transform.position, m.hedef);
            int surum = m.surum;
            // a new goal within 3 m of the current one changes nothing
            m.Hedef(m.hedef + Vector3.right * 2f);
            Assert.Equal(surum, m.surum);

            // 2. a clash of at least 3 shots within 60 m; one of 2 shots, or farther, is passed over
            m.temasT = Time.time - 7f;
            var cat = new Sehir.Catisma { p = c, t = Time.time, atis = 2 };
            s.catismalar.Add(cat);
            Kare();
            Assert.Equal(surum, m.surum);                      // 3. the current goal: far and fresh
            cat.atis = 3;
            Kare();
            Assert.Equal(c, m.hedef);
            cat.p = K[b] + new Vector3(70f, 0f, 0f);
            Kare();
            Assert.Equal(c, m.hedef);

            // 4. a stale goal: a fresh pick, the front intersection or the one by an enemy (both at j here)
            s.catismalar.Clear();
            m.hedefT = Time.time - 50f;
            Kare();
            Assert.InRange((m.hedef - K[j]).magnitude, 0f, 2.9f);
            // with no enemy and nothing left to take: the enemy base
            s.canli[1].Clear();
            s.sahip[j] = 0;
            m.hedefT = Time.time - 50f;
            Kare();
            Assert.InRange((m.hedef - SehirDunya.us[1]).magnitude, 0f, 2.9f);

            // a lone survivor joins the nearest small squad of his side within 25 m
            foreach (var y in new[] { 4f, 6f })
            {
                var u = Asker(s, 0, K[b] + Vector3.forward * y);
                u.manga = m2; m2.uye.Add(u);
            }
            Kare();
            Assert.Same(m2, a.manga);
            Assert.Equal(2, a.slotNo);
            Assert.DoesNotContain(m, s.mangalar);
        }
        finally { Sehir.TABAN = taban; Sehir.I = k.s; }
    }

    /// <summary>A soldier whose target falls mid-burst drops the burst at his next look round, so he can reload,
    /// duck or move again.</summary>
    [Fact]
    public void AskerHedefDusunceSeriyiBirakir()
    {
        try
        {
            var s = YeniSehir();
            s.Basla();
            var a = Asker(s, 0, SehirDunya.us[0]);
            var dus = Asker(s, 1, SehirDunya.us[0] + Vector3.forward * 3f);
            void Ata(string ad, object v) => typeof(SAsker).GetField(ad, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(a, v);
            Ata("hedef", dus); Ata("gorus", true); Ata("seri", 5);
            dus.canli = false;
            int kesilen = s.kesilen;
            Cagir(a, "Algila");
            Assert.Null(Alan<Birim>(a, "hedef"));
            Assert.Equal(0, Alan<int>(a, "seri"));
            Assert.Equal(kesilen + 1, s.kesilen);
        }
        finally { Sehir.I = k.s; }
    }

    [Fact]
    public void OyuncuHasarlaOlmezYalnizOlumSinamasindaOlur()
    {
        var s = k.s; Sehir.I = s;
        s.Basla();
        var o = k.o;
        var ui = new GameObject("SArayuz").AddComponent<SArayuz>();   // the HUD's damage flash
        try
        {
            o.Basla();
            if (!s.canli[o.takim].Contains(o)) s.canli[o.takim].Add(o);
            o.can = o.canTam; o.dokunulmazT = 3f;
            var p = o.transform.position + Vector3.forward * 5f;

            o.Hasar(30f, p, false);                 // just spawned: untouchable
            Assert.Equal(42f, o.can);
            o.dokunulmazT = 0f;
            o.Hasar(30f, p, false);                 // a bullet: 5 %
            Assert.Equal(40.5f, o.can, 3);
            o.Hasar(30f, p, true);                  // a blast: 10 %
            Assert.Equal(37.5f, o.can, 3);
            for (int i = 0; i < 50; i++) o.Hasar(9999f, p, true);
            Assert.Equal(42f * 0.12f, o.can, 3);    // never below 12 %
            Assert.True(o.canli && !o.olu);

            int dusen = s.dusen[o.takim];
            o.testOlum = true;
            o.Hasar(9999f, p, false);
            o.testOlum = false;
            Assert.True(o.olu && !o.canli);
            Assert.DoesNotContain(o, s.canli[o.takim]);
            Assert.Equal(dusen + 1, s.dusen[o.takim]);

            // three seconds later he is back at his base with full health
            o.oluT = 3f;
            Cagir(o, "Update");
            Assert.True(o.canli && !o.olu);
            Assert.Equal(42f, o.can);
            Assert.Contains(o, s.canli[o.takim]);
            Assert.InRange((o.transform.position - SehirDunya.us[o.takim]).magnitude, 0f, 10f);
        }
        finally { UnityEngine.Object.DestroyImmediate(ui.gameObject); }
    }

    /// <summary>The city built in this process as Oyun builds mode 1 (without its menu and connection),
    /// removed again after the class.</summary>
    public sealed class Kurulu : IDisposable
    {
        public readonly Sehir s;
        public readonly SOyuncu o;
        readonly HashSet<Transform> once;

        static IEnumerable<Transform> Kokler() =>
            UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None).Where(t => t.parent == null);

        public Kurulu()
        {
            once = new HashSet<Transform>(Kokler());
            Dunya.sehir = true;
            var d = new GameObject("Dunya").AddComponent<Dunya>();
            new GameObject("Efekt").AddComponent<Efekt>().Kur();
            new GameObject("Ses").AddComponent<Ses>().Kur();
            d.KurSehir();
            s = new GameObject("Sehir").AddComponent<Sehir>();
            s.Kur();
            o = s.oyuncu;
        }

        public void Dispose()
        {
            foreach (var t in Kokler().Where(t => !once.Contains(t)).ToList()) UnityEngine.Object.DestroyImmediate(t.gameObject);
            foreach (var h in (Stack<SAsker>[])typeof(SAsker).GetField("havuz", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)) h.Clear();
            Dunya.sehir = false;
            Sehir.I = null; SDestek.I = null; SArayuz.I = null; Efekt.I = null; Dunya.I = null; Ses.I = null;
        }
    }
}
