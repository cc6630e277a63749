// Tests of the village front (mode 0): world, battle, gifts, chat, demo, rounds, destruction, HUD and camera
// through the player, and the rules behind them on the game's own classes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class KoyTest
{
    // ---------------------------------------------------------------- jobs

    /// <summary>A village test run with the player; the log, with "\r" dropped.</summary>
    static string Kos(string k, string arg, string girdi) =>
        Oyuncu.Calis(k, "-mod 0 -test 1 -cikti out " + arg, girdi).Replace("\r", "");

    /// <summary>A pair "ad a/b" of olcum.txt, e.g. asker 42/37.</summary>
    static (float a, float b) Cift(string olcum, string ad)
    {
        var m = Regex.Match(olcum, ad + @" (-?[\d.]+)/(-?[\d.]+)");
        Assert.True(m.Success, ad + " yok: " + olcum);
        return (float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture));
    }

    static float Sayi(string olcum, string ad) =>
        float.Parse(Regex.Match(olcum, ad + @" ?(-?[\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);

    /// <summary>
    /// World, battle, gifts, HUD and camera in one night-theme run: 50 soldiers a side named Ali, a blue giver's five
    /// tanks and artillery, a red giver's snipers, helicopter and air strike, and the how-to-play table; the screen is
    /// read at 3, 9 and 15 s.
    /// </summary>
    [Fact]
    public void SavasHediyelerArayuzVeKamera()
    {
        string k = Oyuncu.Klasor();
        string log = Kos(k, "-sure 16 -asker 50 -askerad Ali -tema 2 -olay \"1:0:Tank:5:Kaan,0.5:1:Keskin:4:Lale,0.5:0:Topcu:1:Kaan,"
            + "0.5:1:Helikopter:1:Lale,0.5:Y:T,4:1:HavaSaldirisi:1:Lale,1:0:Roketci:2:Kaan\"", "bekle 3\nbekle 6\nbekle 6\n");
        Assert.DoesNotContain("Exception", log);
        string olcum = File.ReadAllText(Path.Combine(k, "out", "olcum.txt"));
        var sahne = string.Join(", ", Regex.Matches(log, "^sahne: (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value));
        void Ekranda(string desen) => Assert.Matches(new Regex("^ekran: " + desen + "$", RegexOptions.Multiline), log);

        // World: every model placed, a full scene; the night theme shows the barrel fires and the illumination flares.
        Assert.DoesNotContain("model yok", log);
        Assert.True(int.Parse(Regex.Match(log, @"BELLEK .* nesne (\d+)").Groups[1].Value) > 3000);
        Assert.Contains("ph_fici x6", sahne);
        Assert.Contains("aydinlatma", sahne);

        // Battle: both sides on the field (at most 42 each, the rest waiting), kills on both sides, the front moved.
        var asker = Cift(olcum, "asker");
        Assert.InRange(asker.a, 1, 42); Assert.InRange(asker.b, 1, 42);
        Assert.True(Cift(olcum, "yedek").a > 0);
        var dusen = Cift(olcum, "dusen");
        Assert.True(dusen.a > 0 && dusen.b > 0, olcum);
        Assert.NotEqual(0f, Sayi(olcum, "F"));
        Assert.Matches(@"asker0 x\d+.*asker1 x\d+", sahne);

        // Gifts: the big announcements, and the units they sent.
        Ekranda("@Kaan"); Ekranda("5×  TANK");
        Ekranda("@Lale"); Ekranda("HAVA SALDIRISI");
        foreach (var b in new[] { "Tank", "Helikopter", "Jet" }) Assert.Matches(@"(^|, )" + b + @"( x\d+)?(,|$)", sahne);
        // Blasts broke props: debris thrown and rubble left.
        Assert.Contains("parca x", sahne);
        Assert.Contains("moloz_b", sahne);

        // HUD: scores, field and reserve counts, round banner and theme, name labels, the table, feed and kill lines.
        Ekranda("0"); Ekranda(@"42   \+\d+ yedek");
        Ekranda(@"1\. TUR"); Ekranda("ÖĞLE");
        Ekranda("Ali");
        Ekranda("PİYADE"); Ekranda("HAVA / SALDIRISI");
        Ekranda(@"@\S+"); Ekranda(@"→  \S.*");
        Ekranda(@"(Mavi|Kırmızı) .+ vuruldu");
        Ekranda(@"@\S+    .*(vurdu|durdurdu)");

        // Camera: short shots took part of the time from the wide shot.
        Assert.InRange(Sayi(olcum, "ana kamera %"), 1, 99);
    }

    /// <summary>Demo and chat: with no code the demo sends gifts and team picks (ten times as fast here); the picks show
    /// as chat lines. A giver's 30 blue infantry push the front toward red.</summary>
    [Fact]
    public void DemoHediyeVeTakimSecimiGonderir()
    {
        string k = Oyuncu.Klasor();
        string log = Kos(k, "-sure 8 -asker 6 -hizli 10 -olay \"0:0:Piyade:30:Kaan\"",
            "bekle 2\n" + string.Concat(Enumerable.Repeat("bekle 1\n", 6)));
        Assert.DoesNotContain("Exception", log);
        Assert.Contains("ekran: DEMO\n", log);
        // Gifts from the demo's made-up viewers (not the -olay giver).
        var verenler = Regex.Matches(log, @"^ekran: @(\S+)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).Where(a => a != "Kaan").Distinct();
        Assert.True(verenler.Count() >= 3, log);
        // Team picks written in chat: "<name> mavi takımda" / "<name> kırmızı takımda", both teams.
        Assert.Matches(new Regex(@"^ekran: \S+ mavi takımda$", RegexOptions.Multiline), log);
        Assert.Matches(new Regex(@"^ekran: \S+ kırmızı takımda$", RegexOptions.Multiline), log);
        Assert.True(Sayi(File.ReadAllText(Path.Combine(k, "out", "olcum.txt")), "F") > 1f);
    }

    /// <summary>Rounds and destruction: a house is brought down at once; -F 61.5 and a blue push win the round (score,
    /// "KÖYÜ ALDI", fireworks); the next round starts 9 s later with the next theme.</summary>
    [Fact]
    public void TurBiterYeniTurBaslarEvCoker()
    {
        string k = Oyuncu.Klasor();
        string log = Kos(k, "-sure 14 -asker 8 -F 61.5 -olay \"0:0:Piyade:20:Kaan,0.5:Y:E\"", "bekle 5\nbekle 8\n");
        Assert.DoesNotContain("Exception", log);
        int i = log.IndexOf("\nsahne: ");
        Assert.True(i > 0, log);
        string ilk = log[..log.IndexOf('\n', i + 1)], sonra = log[log.IndexOf('\n', i + 1)..];

        // The first 5 s: the collapsed house's rubble, the victory band, blue's score and fireworks; no new round yet.
        Assert.Matches(@"sahne: .*moloz_a x3", ilk);
        foreach (var y in new[] { "MAVİ TAKIM", "KÖYÜ ALDI", "1" }) Assert.Contains("ekran: " + y + "\n", ilk);
        Assert.Contains("fisek x5", ilk);
        Assert.DoesNotContain("ekran: 2. TUR", ilk);
        // Then the second round, on the sunset theme.
        Assert.Contains("ekran: 2. TUR\n", sonra);
        Assert.Contains("ekran: GÜN BATIMI\n", sonra);
        string olcum = File.ReadAllText(Path.Combine(k, "out", "olcum.txt"));
        Assert.Contains(" tur 2 ", olcum);
        Assert.InRange(Math.Abs(Sayi(olcum, "F")), 0f, 20f);
    }

    // ---------------------------------------------------------------- rules

    /// <summary>
    /// Pieces of the village made in this process as Oyun.Kur(0) makes them, with no frame run (their own updates off),
    /// the HUD quiet (Arayuz.sade) and the viewer tables empty; removed afterwards and the game's statics put back.
    /// </summary>
    sealed class Kurgu : IDisposable
    {
        readonly HashSet<Transform> once = Kokler();
        readonly (Savas, Arayuz, Kamera, Efekt, Dunya, Yikim, IsikHacmi, Seslendirme, bool) onceki =
            (Savas.I, Arayuz.I, Kamera.I, Efekt.I, Dunya.I, Yikim.I, IsikHacmi.I, Seslendirme.I, Arayuz.sade);

        static HashSet<Transform> Kokler() => new HashSet<Transform>(
            Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None).Where(t => t.parent == null));

        public Kurgu()
        {
            Seslendirme.I = null;
            Arayuz.sade = true;
            Olaylar_();
        }

        public T Ekle<T>() where T : MonoBehaviour
        {
            var m = new GameObject(typeof(T).Name).AddComponent<T>();
            m.enabled = false;
            return m;
        }

        /// <summary>The battle, HUD and camera that a gift reaches.</summary>
        public Savas Savas_() { Ekle<Arayuz>(); Ekle<Kamera>(); return Ekle<Savas>(); }

        static void Olaylar_()
        {
            Olaylar.sunucuEsleme = null; Olaylar.bilinmeyen = null; Olaylar.sunucuKimlik.Clear();
            Olaylar.takim.Clear(); Olaylar.TurTemizle(); Olaylar.eylemAcik = true;
            typeof(Olaylar).GetField("uye", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new int[2]);
        }

        public void Dispose()
        {
            foreach (var t in Kokler().Where(t => !once.Contains(t)).ToList()) Object.DestroyImmediate(t.gameObject);
            Olaylar_();
            (Savas.I, Arayuz.I, Kamera.I, Efekt.I, Dunya.I, Yikim.I, IsikHacmi.I, Seslendirme.I, Arayuz.sade) = onceki;
        }
    }

    /// <summary>The requests an action adds to team t's queues: infantry first, then vehicles.</summary>
    static List<Savas.Istek> Yeni(Savas s, int t, Action a)
    {
        var arac = ((Queue<Savas.Istek>[])typeof(Savas).GetField("aracYedek", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s))[t];
        int n0 = s.yedek[t].Count, n1 = arac.Count;
        a();
        return s.yedek[t].Skip(n0).Concat(arac.Skip(n1)).ToList();
    }

    /// <summary>Shown units by kind, then the hidden extra infantry: e.g. "Tank, 4 gizli".</summary>
    static string Ozet(List<Savas.Istek> l)
    {
        var p = l.Where(i => i.goster).GroupBy(i => i.tur).Select(g => (g.Count() > 1 ? g.Count() + " " : "") + g.Key).ToList();
        int gizli = l.Count(i => !i.goster && i.tur == Tur.Piyade);
        if (gizli > 0) p.Add(gizli + " gizli");
        return string.Join(", ", p);
    }

    static int Jetler() => Object.FindObjectsByType<JetGecis>(FindObjectsSortMode.None).Length;

    /// <summary>
    /// Gift mapping: the server's id, then its name table, then its unknown-gift key; else the local table by folded name;
    /// else the price (the priciest row not above it, a later row winning a tie; over 150 an air strike plus one infantry
    /// per 25 coins). Each gift adds its row's extra infantry, hidden.
    /// </summary>
    [Fact]
    public void HediyeEslemesiSiraVeYedekler()
    {
        using var kur = new Kurgu();
        var s = kur.Savas_();
        Olaylar.takim["v"] = 0;
        string Ver(string hediye, int jeton, long id = 0, int adet = 1) =>
            Ozet(Yeni(s, 0, () => Olaylar.Hediye("v", "Ada", hediye, adet, jeton, id)));

        Assert.Equal("Tank, 4 gizli", Ver("game controller", 100));
        Assert.Equal("Tank, 4 gizli", Ver("Mystery Box", 100));
        Assert.Equal("Makineli, 1 gizli", Ver("Mystery Box", 15));
        Assert.Equal("Piyade", Ver("Mystery Box", 0));
        Assert.Equal("Piyade", Ver("Rose", 1, adet: 0));
        int j = Jetler();
        Assert.Equal("16 gizli", Ver("Mystery Box", 400));
        Assert.Equal(j + 1, Jetler());
        Assert.All(s.yedek[0], i => Assert.Equal("Ada", i.isim));

        Olaylar.sunucuEsleme = new Dictionary<string, string> { { "rose", "Tank" }, { "lily", "Zirhli" } };
        Olaylar.sunucuKimlik[77] = "Makineli";
        Olaylar.bilinmeyen = "Bombaci";
        Assert.Equal("Tank, 4 gizli", Ver("Rose", 1));
        Assert.Equal("Makineli, 1 gizli", Ver("Lily", 10, id: 77));
        Assert.Equal("Bombaci", Ver("Perfume", 20));
        Olaylar.bilinmeyen = "yok";
        Assert.Equal("Keskin, 2 gizli", Ver("Perfume", 20));
        Assert.Equal("2 Roketci, 3 gizli", Ver("Mystery Box", 30));
    }

    /// <summary>
    /// Queues and caps: 900 requests a queue (the support count still grows by all), vehicles in their own queue, a name
    /// shown unless hidden; per gift two rockets each, at most 12 vehicles, 3 air strikes, 700 extra infantry, 999 gifts.
    /// </summary>
    [Fact]
    public void DestekKuyruklariVeSinirlari()
    {
        using var kur = new Kurgu();
        var s = kur.Savas_();
        s.Destek(1, Tur.Piyade, 1000, "Ada");
        Assert.Equal(900, s.yedek[1].Count);
        Assert.Equal(1000, s.destek[1]);
        Assert.Equal(900, s.YedekSayi(1));

        var l = Yeni(s, 0, () =>
        {
            s.Destek(0, Tur.Zirhli, 1, "Ada"); s.Destek(0, Tur.Helikopter, 2, "");
            s.Destek(0, Tur.Keskin, 1, "Ada", gizli: true); s.Destek(0, Tur.Bombaci, 1, "Ada");
        });
        Assert.Equal(new[] { "Keskin -", "Bombaci +", "Zirhli +", "Helikopter -", "Helikopter -" },
            l.Select(i => i.tur + (i.goster ? " +" : " -")));
        Assert.Equal(5, s.YedekSayi(0));

        Olaylar.takim["v"] = 0;
        string Ver(string hediye, int adet) => Ozet(Yeni(s, 0, () => Olaylar.Hediye("v", "Ada", hediye, adet, 0)));
        Assert.Equal("6 Roketci, 9 gizli", Ver("Doughnut", 3));
        Assert.Equal("12 Zirhli, 80 gizli", Ver("Hand Heart", 20));
        int j = Jetler();
        Assert.Equal("700 gizli", Ver("Kiss", 200));
        Assert.Equal(j + 3, Jetler());
        int d = s.destek[0];
        Ver("Rose", 5000);
        Assert.Equal(d + 999, s.destek[0]);
    }

    /// <summary>
    /// Teams: a new viewer joins the smaller team (blue on a tie) and stays there for every later gift; writing "mavi" or
    /// "kırmızı" (any case, with more after it, "kirmiz" too) moves a viewer, which the balance then counts.
    /// </summary>
    [Fact]
    public void TakimBagiVeDegisimi()
    {
        using var kur = new Kurgu();
        kur.Savas_();
        int Ver(string v) { Olaylar.Hediye(v, v, "Rose", 1, 1); return Olaylar.takim[v]; }

        Assert.Equal(new[] { 0, 1, 0, 0, 1 }, new[] { Ver("a"), Ver("b"), Ver("c"), Ver("a"), Ver("d") });
        Olaylar.Yorum("a", "A", "Kırmızı takım!");          // 1 blue, 3 red
        Assert.Equal(1, Olaylar.takim["a"]);
        Assert.Equal(new[] { 0, 0, 0 }, new[] { Ver("e"), Ver("f"), Ver("g") });
        Olaylar.Yorum("b", "B", "MAVİ");
        Olaylar.Yorum("c", "C", "merhaba");
        Olaylar.Yorum("e", "E", "kirmiz");
        Olaylar.Yorum("h", "H", "mavi takım");              // unbound: joins by writing
        Assert.Equal(new[] { 1, 0, 0, 1, 1, 0, 0, 0 }, "abcdefgh".Select(c => Olaylar.takim[c.ToString()]));
        Assert.Equal(1, Ver("i"));                            // 5 blue, 3 red
    }

    /// <summary>
    /// Destruction: a stone wall (84) breaks on the 4th heavy blast (22 each): its obstacle opens, it hides and leaves
    /// rubble. A house (78) ignores blasts under 1.1 and falls on the 5th heavy blast (18 each at its middle); a second
    /// house brought to zero within 7 s waits. Sifirla restores both, their health and the wait.
    /// </summary>
    [Fact]
    public void YikimCanlariVeSifirla()
    {
        using var kur = new Kurgu();
        var d = kur.Ekle<Dunya>();
        kur.Ekle<Efekt>().Kur();
        kur.Ekle<Arayuz>(); kur.Ekle<Kamera>();
        var kok = new GameObject("kok").transform;
        GameObject Koy(string ad, float z, float a, float b, float h)
        {
            d.engeller.Add(new Dunya.Engel { m = new Vector2(Dunya.Yol(z), z), u = new Vector2(1, 0), a = a, b = b, h = h });
            var g = new GameObject(ad);
            g.transform.SetParent(kok);
            g.transform.position = new Vector3(Dunya.Yol(z), 0, z);
            return g;
        }
        var duvar = Koy("tasduvar", 20, 3.05f, .36f, 1.2f);
        var y = kur.Ekle<Yikim>();
        foreach (var z in new[] { -20f, -60f })
            y.EvEkle(Koy("ev_a", z, 4.65f, 3.65f, 6), "ev_a", Dunya.Yol(z), z, 0, 9, 7, d.engeller.Count - 1, new GameObject("ev_a_y"));
        y.Kur(kok);
        Vector3 P(float z) => new Vector3(Dunya.Yol(z), 0, z);
        void Vur(float z, float b, int kez) { for (int i = 0; i < kez; i++) y.Patla(P(z), b); }

        Vur(20, 2, 3);
        Assert.True(duvar.activeSelf); Assert.Equal(1.2f, d.engeller[0].h);
        Vur(20, 2, 1);
        Assert.False(duvar.activeSelf); Assert.Equal(0f, d.engeller[0].h);
        Assert.NotNull(d.transform.Find("moloz_b"));

        Vur(-20, 1, 30);
        Vur(-20, 2, 4);
        Assert.Equal(-20f, y.EvSec(-20).m.z);
        Vur(-20, 2, 1);
        Assert.Equal(-60f, y.EvSec(-20).m.z);
        Vur(-60, 2, 6);
        Assert.Equal(-60f, y.EvSec(-60).m.z);

        y.Sifirla();
        Assert.True(duvar.activeSelf); Assert.Equal(1.2f, d.engeller[0].h);
        Assert.Equal(-20f, y.EvSec(-20).m.z);
        Vur(20, 2, 3);
        Assert.True(duvar.activeSelf);
        Vur(-20, 2, 4);
        Assert.Equal(-20f, y.EvSec(-20).m.z);
        Vur(-20, 2, 1);
        Assert.Equal(-60f, y.EvSec(-20).m.z);
    }

    /// <summary>
    /// Pathfinding: a wall across the road blocks the straight line; the path goes round its end in straight open legs to
    /// the goal. No line of fire passes the wall, except above it.
    /// </summary>
    [Fact]
    public void HaritaEngelinEtrafindanYolBulur()
    {
        using var kur = new Kurgu();
        kur.Savas_();
        var d = kur.Ekle<Dunya>();
        float yc = Dunya.Yol(0);
        d.engeller.Add(new Dunya.Engel { m = new Vector2(yc, 0), u = new Vector2(1, 0), a = 6, b = .5f, h = 2 });
        Harita.Kur();
        var a = new Vector2(Dunya.Yol(-12), -12);
        var b = new Vector2(Dunya.Yol(12), 12);
        Assert.False(Harita.Duz(a, b));
        var yol = new List<Vector2>();
        Assert.True(Harita.Yol(a, b, yol));
        Assert.Equal(b, yol[^1]);
        var onceki = a;
        foreach (var p in yol) { Assert.True(Harita.Duz(onceki, p)); onceki = p; }
        Assert.Contains(yol, p => Mathf.Abs(p.x - yc) > 6f && Mathf.Abs(p.y) < 2f);
        Assert.False(Harita.Atis(new Vector3(a.x, 1, a.y), new Vector3(b.x, 1, b.y), 1.5f, null, null));
        Assert.True(Harita.Atis(new Vector3(a.x, 1, a.y), new Vector3(b.x, 1, b.y), 2.5f, null, null));
    }

    static object Cagir(object o, string ad, params object[] a) =>
        o.GetType().GetMethod(ad, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, a);
    static void Ata(object o, string ad, object v) =>
        o.GetType().GetField(ad, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, v);

    /// <summary>
    /// Traffic: with a vehicle ahead and both side lanes taken, a tank keeps creeping at 2.5 until the gap is under 9.2,
    /// then stops; backing up is kept.
    /// </summary>
    [Fact]
    public void AracOnundekiAracaYaklasipDurur()
    {
        using var kur = new Kurgu();
        var s = kur.Savas_();
        KaraAraci Arac(float x, float z)
        {
            var a = kur.Ekle<KaraAraci>();
            a.takim = 0; a.canli = true;
            a.transform.position = new Vector3(Dunya.Yol(z) + x, 0, z);
            s.araclar.Add(a);
            return a;
        }
        var ben = Arac(0, 0);
        Ata(ben, "x", Dunya.Yol(0));
        var on = Arac(0, 12);
        Arac(-4.15f, 12); Arac(4.15f, 12);
        Assert.Equal(2.5f, (float)Cagir(ben, "Engel", 6f));
        on.transform.position = new Vector3(Dunya.Yol(5), 0, 5);
        Assert.Equal(0f, (float)Cagir(ben, "Engel", 6f));
        Assert.Equal(-3f, (float)Cagir(ben, "Engel", -3f));
    }

    /// <summary>A soldier whose target falls mid-burst drops the burst, so he can reload and duck again.</summary>
    [Fact]
    public void AskerHedefDusunceSeriyiBirakir()
    {
        using var kur = new Kurgu();
        kur.Savas_();
        kur.Ekle<Dunya>();
        Harita.Kur();
        var a = Asker.Al(0, Tur.Makineli, new Vector3(Dunya.Yol(-20), 0, -20), "");
        var dus = Asker.Al(1, Tur.Piyade, new Vector3(Dunya.Yol(-10), 0, -10), "");
        dus.canli = false;
        Ata(a, "hedef", dus); Ata(a, "seri", 5);
        Cagir(a, "HedefKare", .1f);
        Assert.Equal(0, (int)a.GetType().GetField("seri", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(a));
    }

    /// <summary>
    /// Ragdolls: at most Bez.enCok bodies fall at once; a body whose soldier is destroyed while it settles frees its
    /// place.
    /// </summary>
    [Fact]
    public void BezSiniriYokEdileniSaymaz()
    {
        using var kur = new Kurgu();
        int enCok = Bez.enCok;
        GameObject Beden()
        {
            var g = new GameObject("dusman");
            var an = g.AddComponent<Animator>();
            Transform Kemik(string ad, Transform ust) { var t = new GameObject(ad).transform; t.SetParent(ust); t.localPosition = Vector3.up * .3f; return t; }
            var kalca = Kemik("pelvis", g.transform);
            var sirt = Kemik("spine_02", Kemik("spine_01", kalca));
            Kemik("Head", Kemik("neck_01", sirt));
            foreach (var y in new[] { "_l", "_r" })
            {
                Kemik("hand" + y, Kemik("lowerarm" + y, Kemik("upperarm" + y, sirt)));
                Kemik("foot" + y, Kemik("calf" + y, Kemik("thigh" + y, kalca)));
            }
            return g;
        }
        bool Ac(GameObject g) => Bez.Ac(g.transform, g.GetComponent<Animator>(), g.transform.Find("pelvis"), null, Vector3.zero, Vector3.up, true);
        try
        {
            Bez.enCok = 1;
            var a = Beden();
            Assert.True(Ac(a));
            var b = Beden();
            Assert.False(Ac(b));
            Object.DestroyImmediate(a);
            Assert.True(Ac(b));
            Bez.Kapat(b.transform, null, null);
        }
        finally { Bez.enCok = enCok; }
    }

    /// <summary>The curb leaves a gap where a low obstacle stands on its line.</summary>
    [Fact]
    public void KaldirimEngeldeBoslukBirakir()
    {
        using var kur = new Kurgu();
        var d = kur.Ekle<Dunya>();
        float z = 20, x = (float)Cagir(d, "CepheX", z, 1) - 1.35f + .4f;
        d.engeller.Add(new Dunya.Engel { m = new Vector2(x, z), u = new Vector2(1, 0), a = 1, b = 1, h = 1 });
        Cagir(d, "Kaldirim");
        var vs = d.transform.Find("Kaldirim").GetComponent<MeshFilter>().sharedMesh.vertices;
        Assert.Contains(vs, v => Mathf.Abs(v.x - x) < 1 && Mathf.Abs(v.z - z - 4) < 1);
        Assert.DoesNotContain(vs, v => Mathf.Abs(v.x - x) < .9f && Mathf.Abs(v.z - z - .4f) < .7f);
    }

    /// <summary>
    /// The light volume: Baslat returns at once and the theme is computed in the background; a cell beside a dark house
    /// gets less sky than one in the open; the next frame uploads the three textures on the main thread.
    /// </summary>
    [Fact]
    public void IsikHacmiArkadaHesaplanirKarede()
    {
        using var kur = new Kurgu();
        var ih = kur.Ekle<IsikHacmi>();
        ih.enabled = true;
        float h = Dunya.H(0, 0);
        ih.kutular.Add(new IsikHacmi.Kutu { cx = 0, cz = 0, ux = 1, uz = 0, a = 4, b = 4, y0 = h - 2, y1 = h + 8, renk = Vector3.one * .05f, cati = Vector3.one * .05f });
        var sh = new float[27];
        sh[0] = sh[1] = sh[2] = .3f;
        var t = new IsikHacmi.Tema { gunesYon = Vector3.up, gunes = Vector3.zero, sh = sh };
        // A crown of radius 6, half see-through, spans several 4 m cells; a ray through its middle loses 0.6 of the half once.
        ih.taclar.Add(new IsikHacmi.Tac { m = new Vector3(-30, Dunya.H(-30, 60) + 12, 60), r = 6, gec = .5f });
        ih.Baslat((x, z) => Vector3.one * .2f, new[] { t });
        Assert.False(t.hazir);
        var isin = new object[] { ih.taclar[0].m - Vector3.right * 20, Vector3.right, 40f, null, null, null, null };
        Assert.Equal(0, (int)Cagir(ih, "Isin", isin));
        Assert.Equal(.7f, (float)isin[6], 3);
        var sure = System.Diagnostics.Stopwatch.StartNew();
        while (!t.hazir && sure.Elapsed.TotalSeconds < 120) System.Threading.Thread.Sleep(100);
        Assert.True(t.hazir);
        // Cells at 0.8 m (slice 2): 2 m from the house's side (x 6, z 0) and in the open (x 6, z -40).
        float Ort(int i, int k) => t.veri[0][(k * 11 + 2) * 51 + i].w;
        Assert.True(Ort(28, 57) < Ort(28, 37) * .9f, Ort(28, 57) + " " + Ort(28, 37));
        Assert.Null(t.doku);
        Motor.Kare();
        Assert.True(ih.Bitti);
        Assert.Null(t.veri);
        Assert.Equal((51, 11, 115), (t.doku[2].width, t.doku[2].height, t.doku[2].depth));
    }
}
