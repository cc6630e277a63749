/*
 * Runs the game through the shared Oyuncu helper and checks the files and logs it leaves behind.
 * The Kosular fixture starts six runs at once, each as a long-running task in its own folder. Each
 * test takes the Result of its run's task, so it waits only for that run. Temiz rejects a run that
 * did not quit by itself or that logged an exception, and Boyut reads picture sizes from the file
 * header. Dispose deletes the folders of the runs that finished.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// The game's capture runs: screenshots in the timed runs, the cinematic (Sinema), shot capture in the
/// city, the motion audit, the pose sheet and the camera test controls. The runs start together in
/// the fixture; each test reads the files and the log of its own run.
/// </summary>
public class CekimTest : IClassFixture<CekimTest.Kosular>
{
    /// <summary>
    /// The result of one player run: its folder, the player's log, and whether it ended before the
    /// time limit.
    /// </summary>
    public class Kosu
    {
        public string klasor, log;
        public bool bitti;   // the player quit by itself within its time limit
        /// <summary>
        /// Output files are read from the "out" folder, which every run names with "-cikti out".
        /// </summary>
        public string Yol(string ad) => Path.Combine(klasor, "out", ad);
    }

    public class Kosular : IDisposable
    {
        /// <summary>
        /// At 10 frames a second each plan gives sure × 10 frames: cephe 3 s → 30, takip 1 s → 10,
        /// ev 1 s → 10, oyun 0.5 s → 5, the counts SinemaPlanlariKareKareCeker expects.
        /// </summary>
        public const string PLAN = @"{""fps"": 10, ""boyut"": 2, ""isinma"": 2, ""planlar"": [
  {""ad"": ""cephe"", ""tip"": ""nokta"", ""sure"": 3, ""olay"": ""topcu1@0.5"", ""ofs"": [0, 6, -18], ""bak"": [0, 1, 10], ""kay"": [0.5, 0, 0], ""yavas"": [[0, 1], [0.5, 0.4], [1, 1]]},
  {""ad"": ""takip"", ""tip"": ""takip"", ""hedef"": ""asker:1"", ""sure"": 1, ""olay"": ""jet0"", ""fov"": 40, ""ofs"": [1, 2, -5]},
  {""ad"": ""ev"", ""tip"": ""ev"", ""hedef"": ""arka"", ""sure"": 1, ""olay"": ""evcok@0.2"", ""ofs"": [0, 4, -14]},
  {""ad"": ""oyun"", ""tip"": ""oyun"", ""oyunPlan"": 3, ""sure"": 0.5}]}";

        /// <summary>
        /// Each test reads only the task of its own run, so a failing or slow run affects only the
        /// tests that read it.
        /// </summary>
        public readonly Task<Kosu> koy, sehir, secim, sinema, denetim, poz;

        public Kosular()
        {
            koy = Baslat("-mod 0 -test 1 -sure 7 -ara 2 -bas 2 -kat 2 -menu 1 -izle 0:2 -cikti out");
            sehir = Baslat("-mod 1 -test 1 -sure 11 -ara 5 -cikti out");
            secim = Baslat("-mod sec -test 1 -cekim cek -isin 2 -cs 0.5 -kip serbest -kamera 0,3,-8,1,0,0 -plan \"0-0.5:ileri;0.1-0.4:ates\" -cikti out");
            // The plan file has to be in the run folder before the player starts, so it is written
            // in the setup step that Baslat runs before Calis.
            sinema = Baslat("-mod 0 -test 1 -sinema plan.json -cikti out", k => File.WriteAllText(Path.Combine(k, "plan.json"), PLAN));
            denetim = Baslat("-mod 0 -test 1 -sure 14 -ara 100 -denetim 1 -plan 3 -cikti out");
            poz = Baslat("-mod 0 -test 1 -poz 30 -cikti out");
        }

        public void Dispose()
        {
            // Only folders of runs whose task completed are deleted; if a task faulted, nothing
            // gets deleted for it.
            foreach (var t in new[] { koy, sehir, secim, sinema, denetim, poz })
                if (t.IsCompletedSuccessfully) Directory.Delete(t.Result.klasor, true);
        }

        /// <summary>
        /// LongRunning gives each run its own thread, so six blocking player runs do not hold
        /// threads from the shared pool.
        /// </summary>
        static Task<Kosu> Baslat(string arg, Action<string> hazirla = null) => Task.Factory.StartNew(() =>
        {
            var k = new Kosu { klasor = Oyuncu.Klasor() };
            hazirla?.Invoke(k.klasor);
            var sw = Stopwatch.StartNew();
            k.log = Oyuncu.Calis(k.klasor, arg, null, 150);
            // An elapsed time under 149 s, just below the 150 passed to Calis, counts as the
            // player quitting by itself.
            k.bitti = sw.Elapsed.TotalSeconds < 149;
            return k;
        }, TaskCreationOptions.LongRunning);
    }

    readonly Kosular kos;
    public CekimTest(Kosular kos) { this.kos = kos; }

    /// <summary>
    /// Blocks until the run finishes; the word "Exception" anywhere in the log fails the test, and
    /// the log is printed in the failure message.
    /// </summary>
    static Kosu Temiz(Task<Kosu> t)
    {
        var k = t.Result;
        Assert.True(k.bitti, "run did not end by itself:\n" + k.log);
        Assert.DoesNotContain("Exception", k.log);
        return k;
    }

    /// <summary>
    /// StbImageSharp reads only the header here, so the width and height come back without decoding
    /// the picture.
    /// </summary>
    static (int w, int h) Boyut(string dosya)
    {
        Assert.True(File.Exists(dosya), dosya + " missing");
        using var s = File.OpenRead(dosya);
        var i = StbImageSharp.ImageInfo.FromStream(s);
        Assert.NotNull(i);
        return (i.Value.Width, i.Value.Height);
    }

    [Fact]
    public void ZamanliKosularEkranGoruntusuYazar()
    {
        var koy = Temiz(kos.koy);
        // 1920×1080 is the size with no multiplier; the -kat 2 pictures below are twice as large
        // in each dimension.
        Assert.Equal((1920, 1080), Boyut(koy.Yol("menu.png")));
        // -bas 2 delays the first of the -ara 2 pictures to 4 s, so a 7 s run takes two, at -kat 2
        Assert.Equal((3840, 2160), Boyut(koy.Yol("k00.png")));
        Assert.Equal((3840, 2160), Boyut(koy.Yol("k01.png")));
        Assert.False(File.Exists(koy.Yol("k02.png")));
        Assert.True(File.Exists(koy.Yol("olcum.txt")));

        var sehir = Temiz(kos.sehir);
        // The city run (-sure 11 -ara 5) has no -kat, so every picture, the timed k00 and k01
        // included, is at the base size.
        foreach (var ad in new[] { "menu", "a_tps", "y1_ileri", "y2_sag", "y3_geri", "y4_capraz", "y5_depar", "b_isin", "c_serbest", "d_fps", "k00", "k01" })
            Assert.Equal((1920, 1080), Boyut(sehir.Yol(ad + ".png")));
        Assert.StartsWith("ort ", File.ReadAllText(sehir.Yol("olcum.txt")));

        Assert.Equal((1920, 1080), Boyut(Temiz(kos.secim).Yol("modsec.png")));
    }

    [Fact]
    public void SinemaPlanlariKareKareCeker()
    {
        var k = Temiz(kos.sinema);
        var kare = new[] { ("cephe", 30), ("takip", 10), ("ev", 10), ("oyun", 5) };
        foreach (var (ad, n) in kare)
        {
            Assert.Contains("SINEMA plan " + ad + " " + n + " kare", k.log);
            var dosyalar = Directory.GetFiles(k.Yol(ad)).Select(Path.GetFileName).OrderBy(x => x).ToArray();
            // File names are padded to five digits, so sorting them as text gives frame order:
            // k_00000 … k_00029 for cephe.
            Assert.Equal(Enumerable.Range(0, n).Select(i => "k_" + i.ToString("00000") + ".jpg"), dosyalar);
        }
        // The plan's "boyut": 2 doubles the picture size, giving 3840×2160 for the last cephe
        // frame.
        Assert.Equal((3840, 2160), Boyut(k.Yol("cephe/k_00029.jpg")));
        Assert.Contains("SINEMA bitti", k.log);

        var ses = File.ReadAllLines(k.Yol("ses.csv"));
        Assert.Equal("plan;kare;klip;guc;ton;yan", ses[0]);
        Assert.True(ses.Length > 3);
        foreach (var s in ses.Skip(1))
        {
            var q = s.Split(';');
            Assert.Equal(6, q.Length);
            // Each sound row's frame index must be below its plan's frame count, for example under
            // 10 for takip.
            Assert.True(int.Parse(q[1]) < kare.Single(x => x.Item1 == q[0]).Item2, s);
        }
        // the jet passes at the takip plan's first frame, the house falls 0.2 s into the ev plan
        Assert.Contains(ses, s => s.StartsWith("takip;0;jet"));
        // 0.2 s into the ev plan at 10 fps is frame 2.
        Assert.Contains(ses, s => s.StartsWith("ev;2;cokme"));
    }

    [Fact]
    public void SehirCekimiKareleriYazar()
    {
        var k = Temiz(kos.secim);
        Assert.Contains("CEKIM cek kare 30", k.log);
        var dosyalar = Directory.GetFiles(k.Yol("cek")).Select(Path.GetFileName).OrderBy(x => x).ToArray();
        // Here the frame names have no "k_" prefix; 30 frames are expected, matching the "kare 30"
        // line in the log.
        Assert.Equal(Enumerable.Range(0, 30).Select(i => i.ToString("00000") + ".jpg"), dosyalar);
        Assert.Equal((3840, 2160), Boyut(k.Yol("cek/00029.jpg")));
    }

    [Fact]
    public void DenetimRaporuOlcumeEklenir()
    {
        var k = Temiz(kos.denetim);
        string olcum = File.ReadAllText(k.Yol("olcum.txt"));
        // Group 1 captures the whole DENETIM section, and group 2 captures the soldier-second
        // count inside it.
        var m = Regex.Match(olcum, @"^ort .* ## (DENETIM asker-sn (\d+) \| kayma %[\d.]+ yerinde kosu %[\d.]+ ters yuz %[\d.]+ engel icinde %[\d.]+ ust uste %[\d.]+ titrek %[\d.]+ hizli donus %[\d.]+.*)$");
        Assert.True(m.Success, olcum);
        Assert.True(int.Parse(m.Groups[2].Value) > 100, olcum);
        // The same DENETIM text has to appear in the log as well as in olcum.txt.
        Assert.Contains(m.Groups[1].Value, k.log);
    }

    [Fact]
    public void PozSayfasiIkiKatBoyutta()
    {
        var k = Temiz(kos.poz);
        Assert.Equal((3840, 2160), Boyut(k.Yol("poz.png")));
        // The pose-sheet run writes only poz.png, not olcum.txt.
        Assert.False(File.Exists(k.Yol("olcum.txt")));
    }

    [Fact]
    public void KameraDenetimleri()
    {
        // -izle holds the camera on one soldier, so no shot ever takes it from the wide view
        Assert.Contains("ana kamera %100 ", File.ReadAllText(Temiz(kos.koy).Yol("olcum.txt")));
        // -plan 3 forces the high shot over the front once the round is past 7 s and the camera is free
        Assert.Contains("PLAN 3 True", Temiz(kos.denetim).log);
    }
}
