// Tests of the keyboard, clicks and menus: mode choice, the village and city menus, the streamer keys, the status strip.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class MenuTest
{
    /// <summary>One input line and what the screen then shows (a pattern of the log); tried again up to Tekrar times.</summary>
    record Adim(string Satir, string Bekle = null, int Tekrar = 1);

    /// <summary>
    /// Runs the player without -test (paced to the wall clock), typing each line once the report of what the one before
    /// brought to the screen is out, as a user reads before typing on. Returns the log and, per step, the log after its line.
    /// </summary>
    static (string log, string[] parca) Oyna(string klasor, params Adim[] adimlar)
    {
        var bas = new int[adimlar.Length + 1];
        string log = Oyuncu.Calis(klasor, "-sunucu http://127.0.0.1:" + BosPort(), sn: 120, surucu: (w, oku) =>
        {
            for (int i = 0; i < adimlar.Length; i++)
            {
                var a = adimlar[i];
                for (int n = 0; n < a.Tekrar; n++)
                {
                    bas[i] = oku().Length;
                    w.WriteLine(a.Satir);
                    var sure = Stopwatch.StartNew();
                    while (sure.Elapsed.TotalSeconds < 60 && !Regex.IsMatch(oku()[bas[i]..], "^---$", RegexOptions.Multiline)) Thread.Sleep(50);
                    if (a.Bekle == null || Regex.IsMatch(oku()[bas[i]..], a.Bekle, RegexOptions.Multiline)) break;
                }
            }
        });
        bas[adimlar.Length] = log.Length;
        var parca = new string[adimlar.Length];
        for (int i = 0; i < adimlar.Length; i++) parca[i] = bas[i] <= bas[i + 1] && bas[i + 1] <= log.Length ? log[bas[i]..bas[i + 1]] : "";
        return (log, parca);
    }

    /// <summary>A port on this machine where nothing listens: the server calls fail at once.</summary>
    static int BosPort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int p = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return p;
    }

    static string Ayar(string klasor) => File.ReadAllText(Path.Combine(klasor, "ayar", "unity3d", "Cephe", "prefs"));

    static void Ekranda(string parca, params string[] yazilar)
    {
        foreach (var y in yazilar) Assert.Contains("ekran: " + y + "\n", parca.Replace("\r", ""));
    }

    // ---------------------------------------------------------------- jobs

    /// <summary>Mode choice under -mod sec -test 1: the screen is captured, ŞEHİR is clicked by itself, saved, and the city runs.</summary>
    [Fact]
    public void ModSecimTestteSehriKendiSecer()
    {
        string k = Oyuncu.Klasor();
        string log = Oyuncu.Calis(k, "-mod sec -test 1 -sure 12 -cikti out -sunucu http://127.0.0.1:" + BosPort());
        Assert.DoesNotContain("Exception", log);
        Assert.True(File.Exists(Path.Combine(k, "out", "modsec.png")));
        Assert.Contains("mod=1", Ayar(k));
        Assert.Contains("SEHIR kutu", log);
        Assert.Contains("OLCUM", log);
    }

    /// <summary>Village menu: SEÇ opens it, the code field, every settings row, start, Escape, quit; the next start shows the saved values.</summary>
    [Fact]
    public void KoyMenusuKodAyarlarVeKayit()
    {
        string k = Oyuncu.Klasor();
        var (log, p) = Oyna(k,
            new Adim("tikla SEÇ", "^ekran: YAYINA HAZIRIM"),
            new Adim("yaz 1234", "^ekran: Oyun kodu CP- ile başlar"),
            new Adim("yaz cp 1234 abcd", "^ekran: CP-1234-ABCD$"),
            new Adim("tikla GÖRÜNTÜ", "^ekran: ULTRA"),
            new Adim("tikla GÖRÜNTÜ", "^ekran: DÜŞÜK"),
            new Adim("tikla SES", "^ekran: %100"),
            new Adim("tikla SES", "^ekran: %0"),
            new Adim("tikla NASIL OYNANIR", "^ekran: KISA"),
            new Adim("tikla NASIL OYNANIR", "^ekran: SABİT"),
            new Adim("tikla EKRAN YAZILARI", "^ekran: KAPALI"),
            new Adim("tikla EYLEMLER", "^ekran: KAPALI"),
            new Adim("tikla SESLENDİRME", "^ekran: YALNIZ SPİKER"),
            new Adim("tikla YAYINA HAZIRIM", @"^ekran: 1\. TUR"),
            new Adim("Escape", "^ekran: YAYINA HAZIRIM"),
            new Adim("tikla OYUNDAN ÇIK"));
        Assert.DoesNotContain("Exception", log);
        Ekranda(p[0], "OYUN KODU", "Kod girilmedi: demo oyun", "GÖRÜNTÜ KALİTESİ", "YÜKSEK   ›", "%80   ›", "KAPALI   ›", "AÇIK   ›", "SPİKER + TELSİZ   ›", "OYUNDAN ÇIK");
        Ekranda(p[2], "CP-1234-ABCD");
        Ekranda(p[3], "ULTRA   ›"); Ekranda(p[4], "DÜŞÜK   ›");
        Ekranda(p[5], "%100   ›"); Ekranda(p[6], "%0   ›");
        Ekranda(p[7], "KISA   ›"); Ekranda(p[8], "SABİT   ›");
        Ekranda(p[9], "KAPALI   ›"); Ekranda(p[10], "KAPALI   ›"); Ekranda(p[11], "YALNIZ SPİKER   ›");
        Ekranda(p[13], "OYUNDAN ÇIK");
        var ayar = Ayar(k);
        foreach (var s in new[] { "mod=0", "kod=CP-1234-ABCD", "kalite=0", "ses=0", "tablo3=2", "yazilar=0", "eylem=0", "seslendirme=1" })
            Assert.Contains(s + "\n", ayar.Replace("\r", ""));

        // The next start: the field and every row show the saved values.
        (log, p) = Oyna(k, new Adim("tikla SEÇ", "^ekran: YAYINA HAZIRIM"), new Adim("tikla OYUNDAN ÇIK"));
        Assert.DoesNotContain("Exception", log);
        Ekranda(p[0], "CP-1234-ABCD", "DÜŞÜK   ›", "%0   ›", "SABİT   ›", "YALNIZ SPİKER   ›");
        Assert.Equal(2, Regex.Matches(p[0], "^ekran: KAPALI   ›", RegexOptions.Multiline).Count);
    }

    /// <summary>Streamer keys in the village: nothing before the start; J, F with their cooldowns, D, S, 2, T; Escape toggles the menu.</summary>
    [Fact]
    public void KoyYayinciTuslari()
    {
        string k = Oyuncu.Klasor();
        var (log, p) = Oyna(k,
            new Adim("tikla SEÇ", "^ekran: YAYINA HAZIRIM"),
            new Adim("F"),
            new Adim("tikla YAYINA HAZIRIM", @"^ekran: 1\. TUR"),
            new Adim("J", @"^sahne: .*\bJet\b"),
            new Adim("J"),
            new Adim("F", @"^sahne: .*\bfisek x3\b"),
            new Adim("F"),
            new Adim("D"),
            new Adim("S"),
            // The greeting waits until the round's title (3.2 s) is gone: pressed again until it shows.
            new Adim("Digit2", "^ekran: TEŞEKKÜRLER", 12),
            new Adim("T", "^ekran: PİYADE"),
            new Adim("Escape", "^ekran: YAYINA HAZIRIM"),
            new Adim("Escape"),
            new Adim("tikla EYLEMLER", "tikla: dugme yok: EYLEMLER"),
            new Adim("Escape", "^ekran: YAYINA HAZIRIM"),
            new Adim("tikla OYUNDAN ÇIK"));
        Assert.DoesNotContain("Exception", log);
        Assert.DoesNotContain("fisek", p[1]);
        Assert.Matches(new Regex(@"^sahne: .*\bJet\b", RegexOptions.Multiline), p[3]);
        Assert.DoesNotContain("Jet", p[4]);
        Assert.Matches(new Regex(@"^sahne: .*\bfisek x3\b", RegexOptions.Multiline), p[5]);
        Assert.DoesNotContain("fisek", p[6]);
        Ekranda(p[9], "TEŞEKKÜRLER");
        Ekranda(p[10], "PİYADE", "HELİKOPTER", "TANK");
        Ekranda(p[11], "YAYINA HAZIRIM");
        Assert.Contains("tikla: dugme yok: EYLEMLER", p[13]);
        Ekranda(p[14], "OYUNDAN ÇIK");
    }

    /// <summary>City menu: SEÇ 2 opens it; the code field, every row, no keys before BAŞLA, then 2 and 1, Escape, DEVAM, ÇIK.</summary>
    [Fact]
    public void SehirMenusu()
    {
        string k = Oyuncu.Klasor();
        var (log, p) = Oyna(k,
            new Adim("tikla SEÇ 2", "^ekran: BAŞLA$"),
            new Adim("yaz 1234", "^ekran: Oyun kodu CP- ile başlar"),
            new Adim("yaz cp 1234 abcd", "^ekran: CP-1234-ABCD$"),
            new Adim("tikla YÜKSEK", "^ekran: ULTRA$"),
            new Adim("tikla MAVİ", "^ekran: KIRMIZI$"),
            new Adim("tikla %80", "^ekran: %100$"),
            new Adim("tikla 1.00", @"^ekran: 1\.25$"),
            new Adim("tikla KAPALI", "^ekran: AÇIK$"),
            new Adim("tikla AÇIK", "^ekran: KAPALI$"),
            new Adim("tikla SPİKER + TELSİZ", "^ekran: YALNIZ SPİKER$"),
            new Adim("Escape"),
            new Adim("Digit2"),
            new Adim("tikla BAŞLA", "^ekran: ŞEHİR HAKİMİYETİ"),
            new Adim("Digit2", "^ekran: TEŞEKKÜRLER"),
            new Adim("Digit1", "^ekran: HOŞ GELDİNİZ"),
            new Adim("Escape", "^ekran: DEVAM$"),
            new Adim("tikla DEVAM"),
            new Adim("Escape", "^ekran: DEVAM$"),
            new Adim("tikla ÇIK"));
        Assert.DoesNotContain("Exception", log);
        Ekranda(p[0], "ŞEHİR MODU", "Kod girilmedi: demo oyun", "Görüntü", "YÜKSEK", "MAVİ", "%80", "1.00", "KAPALI", "SPİKER + TELSİZ", "ÇIK");
        Ekranda(p[2], "CP-1234-ABCD");
        Ekranda(p[3], "ULTRA"); Ekranda(p[4], "KIRMIZI"); Ekranda(p[5], "%100");
        Ekranda(p[6], "1.25"); Ekranda(p[7], "AÇIK"); Ekranda(p[8], "KAPALI"); Ekranda(p[9], "YALNIZ SPİKER");
        Assert.DoesNotContain("ekran: ", p[10] + p[11]);
        Ekranda(p[12], "1. TUR", "CAN");
        Ekranda(p[13], "TEŞEKKÜRLER"); Ekranda(p[14], "HOŞ GELDİNİZ");
        Ekranda(p[15], "DEVAM", "ULTRA", "KIRMIZI", "%100", "1.25", "KAPALI", "YALNIZ SPİKER");
        Ekranda(p[17], "DEVAM");
        var ayar = Ayar(k).Replace("\r", "");
        foreach (var s in new[] { "mod=1", "kod=CP-1234-ABCD", "kalite=3", "sTakim=1", "ses=1", "sFare=1.25", "seslendirme=1" })
            Assert.Contains(s + "\n", ayar);
    }

    /// <summary>
    /// The status strip behind the code check: a status handed to Arayuz.Serit shows on the strip, which takes clicks only
    /// for no stream, sleep and not found; a click calls Baglanti.HazirGonder and says the search is on.
    /// </summary>
    [Fact]
    public void SeritTiklanincaHazirGonderir()
    {
        var once = Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None).ToHashSet();
        // The table's pictures are asked of the server as the overlay is built: a port where nothing listens.
        var adres = typeof(Baglanti).GetField("sunucu", BindingFlags.NonPublic | BindingFlags.Static);
        if (adres.GetValue(null) == null) adres.SetValue(null, "http://127.0.0.1:" + BosPort());
        try
        {
            Baglanti.I = null;
            var sv = new GameObject("Savas").AddComponent<Savas>();
            sv.enabled = false;
            var ar = new GameObject("Arayuz").AddComponent<Arayuz>();
            ar.Kur();
            ar.Basla();
            var bg = new GameObject("Baglanti").AddComponent<Baglanti>();
            bg.enabled = false;
            Oyuncu.Kareler(2);
            var serit = ar.tuval.GetComponentsInChildren<Transform>(true).Single(t => t.name == "serit");
            var g = serit.GetComponent<CanvasGroup>();
            var yazi = serit.GetComponentsInChildren<Text>().Single();
            var hazir = typeof(Baglanti).GetField("hazir", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.False(hazir.GetValue(bg) is true);
            Assert.True(g.alpha == 0 && !g.blocksRaycasts);

            foreach (var d in new[] { "koptu", "yayinYok", "uyku", "bulunamadi" })
            {
                ar.Serit("Durum " + d, false, d);
                Oyuncu.Kareler(30);
                Assert.True(g.alpha > 0.4f);
                Assert.Equal(d != "koptu", g.blocksRaycasts);
                Assert.Equal(d == "yayinYok" || d == "uyku" ? "Durum " + d + "   (yeniden aramak için tıkla)" : "Durum " + d, yazi.text);
            }
            serit.GetComponentInChildren<Button>().onClick.Invoke();
            Assert.True(hazir.GetValue(bg) is true);
            Assert.Equal("Yayın aranıyor…", yazi.text);

            // Success shows for 3 s without taking clicks, then the strip fades.
            ar.Serit("Yayına bağlandı", true, "bagli");
            Oyuncu.Kareler(60);
            Assert.True(g.alpha > 0.9f && !g.blocksRaycasts);
            Oyuncu.Kareler(180);
            Assert.Equal(0f, g.alpha);
        }
        finally
        {
            foreach (var t in Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                if (t && t.parent == null && !once.Contains(t)) Object.DestroyImmediate(t.gameObject);
            Savas.I = null; Arayuz.I = null; Baglanti.I = null;
        }
    }

    // ---------------------------------------------------------------- rules

    /// <summary>Settings cycles: quality steps 0..3 and wraps, clamped and saved; the voice-over goes 2, 1, 0, 2 and is saved.</summary>
    [Fact]
    public void AyarDonguleri()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Oyuncu.Klasor(), "ayar"));
        int kalite = Oyun.kalite, kip = Seslendirme.kip;
        try
        {
            Oyun.Kalite(2);
            var adim = Enumerable.Range(0, 4).Select(_ => { Oyun.Kalite((Oyun.kalite + 1) % 4, true); return Oyun.kalite; }).ToArray();
            Assert.Equal(new[] { 3, 0, 1, 2 }, adim);
            Assert.Equal(2, PlayerPrefs.GetInt("kalite"));
            Oyun.Kalite(7, false);
            Assert.Equal(3, Oyun.kalite);
            Assert.Equal(2, PlayerPrefs.GetInt("kalite"));
            Oyun.Kalite(-1);
            Assert.Equal(0, Oyun.kalite);
            Assert.Equal(0, PlayerPrefs.GetInt("kalite"));

            Seslendirme.kip = 2;
            var kipler = Enumerable.Range(0, 3).Select(_ => { Seslendirme.KipDegis(); return (Seslendirme.kip, PlayerPrefs.GetInt("seslendirme")); }).ToArray();
            Assert.Equal(new[] { (1, 1), (0, 0), (2, 2) }, kipler);
            Assert.Equal("YALNIZ SPİKER", Seslendirme.KIP_AD[1]);
        }
        finally { Oyun.Kalite(kalite); Seslendirme.kip = kip; PlayerPrefs.SetInt("seslendirme", kip); }
    }

    /// <summary>Key cooldowns: each effect has its own slot; a press within the wait is refused, after it taken (unscaled time).</summary>
    [Fact]
    public void YayinciBeklemeleri()
    {
        var y = new GameObject("Yayinci").AddComponent<Yayinci>();
        var hazir = typeof(Yayinci).GetMethod("Hazir", BindingFlags.NonPublic | BindingFlags.Instance);
        bool H(int i, float ara) => (bool)hazir.Invoke(y, new object[] { i, ara });
        try
        {
            Assert.True(H(0, 6));
            Assert.False(H(0, 6));
            Assert.True(H(1, 12));
            Time.captureFramerate = 1;
            Time.timeScale = 0.1f;
            Oyuncu.Kareler(6); // 6 s unscaled, 0.6 s scaled
            Assert.True(H(0, 6));
            Assert.False(H(1, 12));
            Assert.True(H(2, 9));
            Assert.True(H(3, 12));
            Assert.False(H(3, 12));
        }
        finally { Time.captureFramerate = 0; Time.timeScale = 1; Object.DestroyImmediate(y.gameObject); }
    }

    /// <summary>The mode screen shows the saved mode's SEÇ orange; a click saves the mode, removes the screen and hands the mode on.</summary>
    [Fact]
    public void ModSecimKayitliKartVeTiklama()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Oyuncu.Klasor(), "ayar"));
        int eski = PlayerPrefs.GetInt("mod", 0);
        var once = Object.FindObjectsByType<Button>(FindObjectsSortMode.None).ToHashSet();
        int secilen = -1;
        try
        {
            PlayerPrefs.SetInt("mod", 1);
            var m = ModSecim.Goster(i => secilen = i);
            var secler = Object.FindObjectsByType<Button>(FindObjectsSortMode.InstanceID).Where(b => !once.Contains(b)).ToArray();
            Assert.Equal(2, secler.Length);
            Assert.Equal(new Color(.2f, .25f, .33f), secler[0].GetComponent<Image>().color);
            Assert.Equal(new Color(.86f, .56f, .12f), secler[1].GetComponent<Image>().color);
            m.Tikla(0);
            Assert.Equal(0, secilen);
            Assert.Equal(0, PlayerPrefs.GetInt("mod"));
            Oyuncu.Kareler(1);
            Assert.True(secler.All(b => b == null));
            Assert.True(m == null);
        }
        finally { PlayerPrefs.SetInt("mod", eski); }
    }
}
