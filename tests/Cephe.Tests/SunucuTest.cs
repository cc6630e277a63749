// Tests of the game's server side: the code check, the version offer, gift and viewer pictures and
// the live messages, with the server stand-in (stubs/Sunucu) on a free 127.0.0.1 port.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The server stand-in as a process on 127.0.0.1; its log is one line per request.</summary>
sealed class SunucuSureci : IDisposable
{
    public readonly int port;
    readonly StringBuilder log = new StringBuilder();
    Process p;

    public SunucuSureci()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start(); port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
        Baslat();
    }

    public string Adres => "http://127.0.0.1:" + port;
    /// <summary>Its lines so far; a request's line is written before its answer, and read a moment later.</summary>
    public string Log { get { Thread.Sleep(100); lock (log) return log.ToString(); } }

    /// <summary>Starts it and waits until it listens.</summary>
    public void Baslat()
    {
        var si = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Sunucu.dll") + "\" " + port)
        { RedirectStandardOutput = true, RedirectStandardError = true };
        var hazir = new ManualResetEventSlim();
        p = Process.Start(si);
        // Read on a thread of its own: the game's light volume fills the thread pool while it is computed.
        var q = p;
        new Thread(() => { string l; while ((l = q.StandardOutput.ReadLine()) != null) { lock (log) log.AppendLine(l); if (l.StartsWith("Sunucu ")) hazir.Set(); } }) { IsBackground = true }.Start();
        new Thread(() => { string l; while ((l = q.StandardError.ReadLine()) != null) lock (log) log.AppendLine(l); }) { IsBackground = true }.Start();
        if (!hazir.Wait(30000)) throw new InvalidOperationException("sunucu açılmadı: " + Log);
    }

    public void Durdur()
    {
        if (p == null) return;
        if (!p.HasExited) p.Kill();
        p.WaitForExit();
        p = null;
    }

    public void Dispose() => Durdur();
}

/// <summary>Reaches the game's objects in this process and runs its frames.</summary>
static class Oyunda
{
    const BindingFlags H = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>A field of an object (or of a type, for a static one).</summary>
    public static T Al<T>(object o, string ad)
    {
        var t = o as Type ?? o.GetType();
        return (T)t.GetField(ad, H).GetValue(o is Type ? null : o);
    }

    /// <summary>The game's server address, as -sunucu gives it.</summary>
    public static void Sunucu(string adres) => typeof(Baglanti).GetField("sunucu", H).SetValue(null, adres);

    /// <summary>Runs frames until the condition holds (false after sn seconds of wall time).</summary>
    public static bool Bekle(Func<bool> kosul, double sn = 30)
    {
        var s = Stopwatch.StartNew();
        while (!kosul())
        {
            if (s.Elapsed.TotalSeconds > sn) return false;
            Motor.Kare();
        }
        return true;
    }

    /// <summary>The game's log lines while it runs in this process.</summary>
    public static readonly List<string> log = new List<string>();
    static Oyunda() { Application.logMessageReceived += (s, _, t) => { lock (log) log.Add(t + " " + s); }; }

    /// <summary>No exception and no failed message in the game's log.</summary>
    public static void Temiz()
    {
        lock (log) Assert.DoesNotContain(log, l => l.Contains("Exception") || l.StartsWith("Warning mesaj"));
    }

    public static HashSet<GameObject> Kokler() => Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
        .Where(t => t.parent == null).Select(t => t.gameObject).ToHashSet();

    /// <summary>Starts the game as the engine does and picks a mode on its selection screen.</summary>
    public static void Baslat(int mod)
    {
        var once = Object.FindObjectsByType<ModSecim>(FindObjectsSortMode.None).ToHashSet();
        Dunya.sehir = false;   // as in a new process: what an earlier game here left does not count
        Motor.Baslat(typeof(Oyun).Assembly);
        Oyuncu.Kareler(1);
        lock (log) log.Clear();
        Object.FindObjectsByType<ModSecim>(FindObjectsSortMode.None).Single(m => !once.Contains(m)).Tikla(mod);
    }

    /// <summary>Ends the objects made since: the game of this test leaves nothing running.</summary>
    public static void Bitir(HashSet<GameObject> once)
    {
        foreach (var g in Kokler().Where(g => !once.Contains(g))) if (g) Object.DestroyImmediate(g);
        Motor.Kare();
    }

    /// <summary>Hands one message to Baglanti's receive queue, which its socket loop fills.</summary>
    public static void Gelen(Baglanti b, string json) => Al<ConcurrentQueue<string>>(b, "gelen").Enqueue(json);

    /// <summary>Handles one message at once, as Update does with each one it takes from the queue.</summary>
    public static void Isle(Baglanti b, string json) => typeof(Baglanti).GetMethod("Isle", H).Invoke(b, new object[] { json });

    public static string Hediye(string id, string ad, string hediye, int adet, int elmas, string avatar = null, long hid = 0) =>
        "{\"type\":\"gift\",\"user\":{\"id\":\"" + id + "\",\"name\":\"" + ad + "\"" + (avatar != null ? ",\"avatar\":\"" + avatar + "\"" : "")
        + "},\"giftName\":\"" + hediye + "\",\"giftId\":" + hid + ",\"count\":" + adet + ",\"diamonds\":" + elmas + "}";

    public static string Yorum(string id, string ad, string metin) =>
        "{\"type\":\"chat\",\"user\":{\"id\":\"" + id + "\",\"name\":\"" + ad + "\"},\"comment\":\"" + metin + "\"}";
}

/// <summary>The village (mode 0) started in this process with the server stand-in answering.</summary>
public sealed class KoySunucu : IDisposable
{
    internal readonly SunucuSureci sunucu = new SunucuSureci();
    readonly HashSet<GameObject> once;

    public KoySunucu()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Oyuncu.Klasor(), "ayar"));
        PlayerPrefs.SetString("kod", "");
        PlayerPrefs.SetInt("yazilar", 1);
        PlayerPrefs.SetInt("eylem", 1);
        Oyunda.Sunucu(sunucu.Adres);
        once = Oyunda.Kokler();
        Oyunda.Baslat(0);
        // The table's pictures come in one after another, and the version offer with them.
        if (!Oyunda.Bekle(() => SunucuTest.Tablo().All(r => r.texture && r.texture.width == 8)
                           && Oyunda.Al<GameObject>(Arayuz.I, "surumDugme").activeSelf, 90))
            throw new Exception("tablo resimleri gelmedi; sunucu: " + sunucu.Log + " oyun: " + string.Join("|", Oyunda.log));
    }

    public void Dispose()
    {
        sunucu.Dispose();
        Oyunda.Bitir(once);
        PlayerPrefs.SetString("kod", "");
    }
}

public class SunucuTest : IClassFixture<KoySunucu>
{
    const string RET = "Bu sunucu oyun kodlarını doğrulamaz: kod geçersiz sayıldı";
    const string YOK = "İnternet bağlantısı yok, yeniden deneniyor…";
    readonly KoySunucu k;
    public SunucuTest(KoySunucu k) { this.k = k; }

    internal static IEnumerable<RawImage> Tablo() => Oyunda.Al<IList>(Arayuz.I, "ogeler").Cast<object>().Select(o => Oyunda.Al<RawImage>(o, "resim"));
    static string Durum() => Oyunda.Al<Text>(Arayuz.I, "menuDurum").text;
    /// <summary>The newest row of the feed: name, gift text, face picture.</summary>
    static (string ad, string hediye, RawImage yuz) SonSatir()
    {
        var s = Oyunda.Al<IList>(Arayuz.I, "satirlar")[Oyunda.Al<int>(Arayuz.I, "satirI")];
        return (Oyunda.Al<Text>(s, "t").text, Oyunda.Al<Text>(s, "t2").text, Oyunda.Al<RawImage>(s, "yuz"));
    }
    static void Yaz(InputField f, string v) { f.text = v; f.onEndEdit.Invoke(f.text); }
    static int Say(string log, string s) { int n = 0; for (int i = log.IndexOf(s); i >= 0; i = log.IndexOf(s, i + 1)) n++; return n; }

    [Fact]
    public void KodSunucuyaSorulurRetMenudeGorunurSunucuYoksaOnSaniyedeYenidenDenenir()
    {
        var alan = Oyunda.Al<InputField>(Arayuz.I, "kodAlan");
        Yaz(alan, "cp 1234 abcd");
        Assert.Equal("CP-1234-ABCD", alan.text);
        Assert.True(Oyunda.Bekle(() => Durum() == RET), Durum());
        Assert.Contains("GET /durum?kod=CP-1234-ABCD&oyun=cephe&cihaz=", k.sunucu.Log);
        Assert.True(Baglanti.I.YerelDemo);

        k.sunucu.Durdur();
        Yaz(alan, "CP-1234-ABCD");
        Assert.True(Oyunda.Bekle(() => Durum() == YOK), Durum());
        float t0 = Time.realtimeSinceStartup;
        k.sunucu.Baslat();
        Assert.True(Oyunda.Bekle(() => Time.realtimeSinceStartup > t0 + 9.5f));
        Assert.Equal(YOK, Durum());
        Assert.DoesNotContain("/durum", k.sunucu.Log.Split("Sunucu 127.0.0.1").Last());
        Assert.True(Oyunda.Bekle(() => Durum() == RET), Durum());
        Assert.True(Time.realtimeSinceStartup - t0 >= 10f);
        // The first new try after the 10 s found the server.
        Assert.Equal(1, Say(k.sunucu.Log.Split("Sunucu 127.0.0.1").Last(), "GET /durum?"));
        Assert.True(Baglanti.I.YerelDemo && Baglanti.I.Demo_);
        Oyunda.Temiz();
    }

    [Fact]
    public void SurumDugmesiIndirmeAdresiniAcar()
    {
        using var s = new SunucuSureci();
        string log = Oyuncu.Calis(Oyuncu.Klasor(), "-mod 0 -sunucu " + s.Adres + " -kod CP-1234-ABCD",
            "bekle 3\ntikla YENİ SÜRÜM\ntikla OYUNDAN ÇIK\n", 80).Replace("\r", "");
        Assert.Contains("ekran: " + RET + "\n", log);
        Assert.Contains("ekran: YENİ SÜRÜM VAR: 1.3.0   İNDİR\n", log);
        Assert.Contains("OpenURL " + s.Adres + "/indir/cephe\n", log);
        Assert.DoesNotContain("dugme yok", log);
        Assert.DoesNotContain("Exception", log);
        Assert.Contains("GET /durum?kod=CP-1234-ABCD&", s.Log);
        Assert.Contains("GET /indir/cephe/surum.json", s.Log);
    }

    [Fact]
    public void NasilOynanirTablosununResimleriSunucudanGelir()
    {
        var tablo = Tablo().ToList();
        Assert.Equal(Olaylar.TABLO.Length, tablo.Count);
        // The picture files are 8×8; the drawn placeholder they replace is 64×64.
        foreach (var r in tablo) Assert.Equal((8, 8), (r.texture.width, r.texture.height));
        string log = k.sunucu.Log;
        Assert.Contains("GET /api/hediye-resimleri", log);
        foreach (var s in Olaylar.TABLO)
        {
            string ad = new string(s.hediye.ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray());
            Assert.Contains("GET /img?u=" + Uri.EscapeDataString("https://resim.example.com/hediye/" + ad + ".png"), log);
        }
        Oyunda.Temiz();
    }

    [Fact]
    public void IzleyiciResmiImgUzerindenInerSaklanirAyniAndaEnCokBes()
    {
        var b = Baglanti.I;
        b.HazirGonder();
        string A(int i) => "https://cdn.example.com/izleyici" + i + "/avatar.png";
        for (int i = 0; i < 7; i++) Oyunda.Gelen(b, Oyunda.Hediye("iz" + i, "İzleyici" + i, "Rose", 1, 1, A(i)));
        Motor.Kare();
        var yuzler = Oyunda.Al<Dictionary<string, Texture2D>>(Arayuz.I, "yuzler");
        var benim = yuzler.Keys.Where(u => u.StartsWith("https://cdn.example.com/izleyici")).ToList();
        Assert.Equal(Enumerable.Range(0, 5).Select(A), benim.Order());
        Assert.True(Oyunda.Bekle(() => Enumerable.Range(0, 5).All(i => yuzler.TryGetValue(A(i), out var t) && t)));
        Assert.Equal((96, 96), (yuzler[A(0)].width, yuzler[A(0)].height));

        // The same viewer again: the kept picture shows at once, with no new download.
        Oyunda.Gelen(b, Oyunda.Hediye("iz0", "İzleyici0", "Rose", 1, 1, A(0)));
        Motor.Kare();
        var s = SonSatir();
        Assert.Equal("@İzleyici0", s.ad);
        Assert.True(s.yuz.enabled);
        Assert.Same(yuzler[A(0)], s.yuz.texture);
        Assert.Equal(1, Say(k.sunucu.Log, "GET /img?u=" + Uri.EscapeDataString(A(0))));
        Oyunda.Temiz();
    }

    [Fact]
    public void CanliMesajlarMenuyuSeridiVeOlaylariSurer()
    {
        var b = Baglanti.I;
        Oyunda.Gelen(b, "{\"type\":\"status\",\"text\":\"Yayın bulunamadı\",\"ok\":false,\"durum\":\"yayinYok\"}");
        Oyunda.Gelen(b, "{\"type\":\"lisans\",\"demo\":true}");
        Motor.Kare();
        Assert.Equal("Yayın bulunamadı", Durum());
        Assert.Equal("Yayın bulunamadı   (yeniden aramak için tıkla)", Oyunda.Al<Text>(Arayuz.I, "seritY").text);
        Assert.True(Oyunda.Al<bool>(b, "demo"));

        b.HazirGonder();
        for (int i = 0; i < 70; i++) Oyunda.Gelen(b, Oyunda.Yorum("cm" + i, "Kişi" + i, i % 2 == 0 ? "mavi" : "Kırmızı takım!"));
        Motor.Kare();
        Assert.Equal(60, Olaylar.takim.Keys.Count(x => x.StartsWith("cm")));
        Motor.Kare();
        Assert.Equal(70, Olaylar.takim.Keys.Count(x => x.StartsWith("cm")));
        Assert.Equal((0, 1), (Olaylar.takim["cm68"], Olaylar.takim["cm69"]));

        Oyunda.Gelen(b, Oyunda.Hediye("cg1", "Ayla", "Rosa", 2, 10));
        Oyunda.Gelen(b, "{\"type\":\"lisans\",\"demo\":false}");
        Motor.Kare();
        Assert.Equal(("@Ayla", "×2  →  Makineli"), (SonSatir().ad, SonSatir().hediye));
        Assert.True(Olaylar.takim.ContainsKey("cg1"));
        Assert.False(Oyunda.Al<bool>(b, "demo"));
        Oyunda.Temiz();
    }

    [Fact]
    public void HazirGonderOncesiHediyeVeYorumAtilir()
    {
        // A second receiver, not started, so that HazirGonder has not been called on it.
        var g = new GameObject("alici");
        g.SetActive(false);
        var b = g.AddComponent<Baglanti>();
        try
        {
            Oyunda.Isle(b, Oyunda.Hediye("hz1", "Önce", "Rosa", 1, 10));
            Oyunda.Isle(b, Oyunda.Yorum("hz2", "Önce2", "mavi"));
            Oyunda.Isle(b, "{\"type\":\"status\",\"text\":\"Yayına bağlanıldı\",\"ok\":true}");
            Oyunda.Isle(b, "{bozuk");
            Assert.False(Olaylar.takim.ContainsKey("hz1") || Olaylar.takim.ContainsKey("hz2"));
            Assert.NotEqual("@Önce", SonSatir().ad);
            Assert.Equal("Yayına bağlanıldı", Durum());

            b.HazirGonder();
            Oyunda.Isle(b, Oyunda.Hediye("hz1", "Önce", "Rosa", 1, 10));
            Assert.Equal(("@Önce", "→  Makineli"), (SonSatir().ad, SonSatir().hediye));
            Oyunda.Isle(b, Oyunda.Yorum("hz2", "Önce2", "mavi"));
            Assert.True(Olaylar.takim.ContainsKey("hz1"));
            Assert.Equal(0, Olaylar.takim["hz2"]);
            Oyunda.Temiz();
        }
        finally { Object.DestroyImmediate(g); }
    }

    [Fact]
    public void AyarlarHediyeEslemesiVeGeriDonusleri()
    {
        var g = new GameObject("alici");
        g.SetActive(false);
        var b = g.AddComponent<Baglanti>();
        b.HazirGonder();
        string Ver(string hediye, int elmas, long hid = 0)
        {
            string ad = "Ay" + Guid.NewGuid().ToString("N")[..6];
            Oyunda.Isle(b, Oyunda.Hediye(ad, ad, hediye, 1, elmas, null, hid));
            Assert.Equal("@" + ad, SonSatir().ad);
            return SonSatir().hediye;
        }
        try
        {
            Oyunda.Isle(b, "{\"type\":\"ayarlar\",\"ayarlar\":{\"hediyeler\":["
                + "{\"hediye\":\"Rose\",\"aksiyon\":\"Roketci\"},"
                + "{\"hediye\":\"Şeker Kalp\",\"hediyeId\":7001,\"aksiyon\":\"Keskin\"},"
                + "{\"hediyeId\":7002,\"aksiyon\":\"Piyade\"},"
                + "{\"hediye\":\"GG\",\"aksiyon\":\"Ucak\"},"
                + "\"bozuk\"],\"bilinmeyenHediye\":\"Makineli\"}}");
            Assert.Equal("→  Roketçi", Ver("Rose", 1));                 // by name
            Assert.Equal("→  Keskin nişancı", Ver("seker kalp", 1));     // folded name
            Assert.Equal("→  Keskin nişancı", Ver("Başka Ad", 1, 7001)); // by id, whatever the name
            Assert.Equal("→  Piyade", Ver("Rose", 1, 7002));             // the id before the name
            Assert.Equal("→  Makineli", Ver("Bilinmez", 25));            // the unknown-gift action
            Assert.Equal("→  Bombacı", Ver("GG", 1));                    // action not known: the game's own table

            // An unknown-gift action that is no action: the game's own table, then the price.
            Oyunda.Isle(b, "{\"type\":\"ayarlar\",\"ayarlar\":{\"hediyeler\":[{\"hediye\":\"Rose\",\"aksiyon\":\"Keskin\"}],\"bilinmeyenHediye\":\"Ucak\"}}");
            Assert.Equal("→  Keskin nişancı", Ver("Rose", 1));
            Assert.Equal("→  Bombacı", Ver("GG", 1));
            Assert.Equal("→  Topçu atışı", Ver("Bilinmez", 25));

            // Without a list every earlier mapping goes, the unknown-gift action too.
            Oyunda.Isle(b, "{\"type\":\"ayarlar\",\"ayarlar\":{\"bilinmeyenHediye\":\"Makineli\"}}");
            Assert.Null(Olaylar.sunucuEsleme);
            Assert.Null(Olaylar.bilinmeyen);
            Assert.Equal("→  Piyade", Ver("Rose", 1));
            Assert.Equal("→  Piyade", Ver("Bilinmez", 0));
            Assert.Equal("→  Topçu atışı", Ver("Bilinmez", 25, 7001));
            Oyunda.Temiz();
        }
        finally { Oyunda.Isle(b, "{\"type\":\"ayarlar\"}"); Object.DestroyImmediate(g); }
    }

    [Fact]
    public void KodDuzeltBicimleri()
    {
        foreach (var s in new[] { "cp 1234 abcd", "CP-1234-ABCD", " cp_1234.abcd\t", "Cp12-34aB-cD" })
            Assert.Equal("CP-1234-ABCD", Baglanti.KodDuzelt(s));
        Assert.Equal("TO-1234-5678", Baglanti.KodDuzelt("to12345678"));
        Assert.Equal("CP1234ABC", Baglanti.KodDuzelt("cp-1234-abc"));       // other lengths stay undashed
        Assert.Equal("CP1234ABCDE", Baglanti.KodDuzelt("cp-1234-abcde"));
        Assert.Equal("P1234ABCD", Baglanti.KodDuzelt("çp 1234 abcd"));      // only ASCII letters and digits
        Assert.Equal("", Baglanti.KodDuzelt("ｃｐ１２３４"));
        Assert.Equal("", Baglanti.KodDuzelt(null));
    }

    [Fact]
    public void SurumKarsilastirmasi()
    {
        long S(string s) => (long)typeof(Baglanti).GetMethod("Surum", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { s });
        Assert.Equal(1002000, S("1.2.0"));
        Assert.Equal(1010003, S("1.10.3"));
        Assert.True(S("1.3.0") > S("1.2.0") && S("1.2.1") > S("1.2.0") && S("2") > S("1.999.999"));
        Assert.True(S("1.10.0") > S("1.9.9"));                     // by number, not by letter
        Assert.Equal(S("1.2.0"), S("1.2"));                        // a missing part is 0
        Assert.Equal(S("1.2.0"), S("1.2.0.9"));                    // a fourth part is not read
        Assert.Equal(S("1.999.0"), S("1.5000.0"));                 // a part above 999 counts as 999
        Assert.True(S("v1.3.0") < S("1.2.0"));                     // not a number: 0
        Assert.Equal(0, S(null));
    }

    [Fact]
    public void MiniJsonOkur()
    {
        var d = MiniJson.Nesne(" {\"a\": {\"b\": [1, \"x\", true, null, {}]}, \"s\": \"\\\"ç\\u00e7\\n\\/\", \"n\": -1.5e2, \"t\": \"12.5\", \"f\": false}");
        var a = (Dictionary<string, object>)d["a"];
        Assert.Equal(new object[] { 1.0, "x", true, null, new Dictionary<string, object>() }, ((List<object>)a["b"]).ToArray());
        Assert.Equal("\"çç\n/", MiniJson.Metin(d, "s"));
        Assert.Equal(-150.0, MiniJson.Sayi(d, "n", 0));
        Assert.Equal("-150", MiniJson.Metin(d, "n"));
        Assert.Equal(12.5, MiniJson.Sayi(d, "t", 0));              // a number in a string is read too
        Assert.Equal(7, MiniJson.Sayi(d, "f", 7));                 // not a number: the default
        Assert.Equal("", MiniJson.Metin(d, "yok"));
        Assert.False(MiniJson.Bool(d, "f") || MiniJson.Bool(d, "yok"));
        Assert.False(MiniJson.Bool(MiniJson.Nesne("{\"ok\":\"true\"}"), "ok")); // only a real true
        Assert.True(MiniJson.Bool(MiniJson.Nesne("{\"ok\":true}"), "ok"));
        foreach (var s in new[] { "", "[1,2]", "\"x\"", "{\"a\":", "{bozuk", "<html>" }) Assert.Null(MiniJson.Nesne(s));
    }
}

public class SunucuSehirTest
{
    [Fact]
    public void SehirHediyeTablosuVeIzleyiciResimleriSunucudanGelir()
    {
        using var s = new SunucuSureci();
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Oyuncu.Klasor(), "ayar"));
        PlayerPrefs.SetString("kod", "");
        Oyunda.Sunucu(s.Adres);
        Olaylar.eylemAcik = true;   // the EYLEMLER setting as it starts
        var once = Oyunda.Kokler();
        try
        {
            Oyunda.Baslat(1);
            var im = Oyunda.Al<List<RawImage>>(SArayuz.I, "hediyeIm");
            Assert.Equal(10, im.Count);
            Assert.True(Oyunda.Bekle(() => im.All(r => r.texture.width == 8)), string.Join(",", im.Select(r => r.texture.width)));

            const string A = "https://cdn.example.com/sehir/avatar2.png";
            Baglanti.I.HazirGonder();
            Oyunda.Gelen(Baglanti.I, Oyunda.Hediye("sz1", "Deniz", "Rose", 1, 1, A));
            Motor.Kare();
            var yuzler = Oyunda.Al<Dictionary<string, Texture2D>>(SArayuz.I, "yuzler");
            Assert.True(Oyunda.Bekle(() => yuzler.TryGetValue(A, out var t) && t));
            Oyunda.Gelen(Baglanti.I, Oyunda.Hediye("sz1", "Deniz", "Rose", 1, 1, A));
            Motor.Kare();
            var akis = Oyunda.Al<IList>(SArayuz.I, "akis")[Oyunda.Al<int>(SArayuz.I, "akisI")];
            Assert.Equal("@Deniz   →   ", Oyunda.Al<Text>(akis, "t").text[..13]);
            Assert.Same(yuzler[A], Oyunda.Al<RawImage>(akis, "yuz").texture);
            Assert.Equal(1, s.Log.Split('\n').Count(l => l.StartsWith("GET /img?u=" + Uri.EscapeDataString(A))));
            Oyunda.Temiz();
        }
        finally
        {
            Oyunda.Bitir(once);
            Dunya.sehir = false;
        }
    }
}
