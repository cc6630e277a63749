// Tests of the game's sound: effects (Ses), voice-over (Seslendirme) and the sound recording (SesKayit, SesSinir).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class SesTest
{
    // ---------------------------------------------------------------- jobs

    /// <summary>Voice-over: the round start, the streamer's key 1 (at once) and a queued air strike line.</summary>
    [Fact]
    public void SpikerTurBasiniYayinciyiVeHavaSaldirisiniSoyler()
    {
        string k = Oyuncu.Klasor();
        // One input line a frame: 360 empty lines wait 6 s, then the streamer presses 1.
        string girdi = string.Concat(Enumerable.Repeat("\n", 360)) + "Digit1\n";
        string log = Oyuncu.Calis(k, "-mod 0 -test 1 -sure 20 -hizli 0 -olay \"8:1:HavaSaldirisi\" -cikti out", girdi);
        Assert.DoesNotContain("Exception", log);
        var sp = Regex.Matches(log, @"SPIKER (\S+)_\d+ t=([\d.]+)")
            .Select(m => (g: m.Groups[1].Value, t: float.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture))).ToList();
        Assert.Equal(3, sp.Count);
        Assert.Contains(sp[0].g, new[] { "sp_tur_bas", "sp_ogle" });
        Assert.InRange(sp[0].t, 2.5f, 3.5f);
        Assert.Equal("sp_hosgeldin", sp[1].g);
        Assert.InRange(sp[1].t, 5.5f, 7f);
        Assert.Equal("sp_hava_kirmizi", sp[2].g);
        Assert.InRange(sp[2].t - sp[1].t, 12.8f, 13.3f);
    }

    /// <summary>Recording: -seskayit 1 writes ses.wav, 16-bit PCM at the output's rate and channels, as long as the run.</summary>
    [Fact]
    public void SesKaydiKosuBoyuncaWavYazar()
    {
        string k = Oyuncu.Klasor();
        string log = Oyuncu.Calis(k, "-mod 0 -test 1 -sure 6 -hizli 0 -seskayit 1 -cikti out");
        Assert.DoesNotContain("Exception", log);
        Assert.Contains("OLCUM", log);
        var w = Wav(File.ReadAllBytes(Path.Combine(k, "out", "ses.wav")));
        Assert.Equal((1, 2, 48000, 16), (w.bicim, w.kanal, w.hiz, w.bit));
        Assert.InRange(w.sn, 5.9, 6.3);
    }

    /// <summary>Effects: lane and channel, the far variant, volume and pan by distance, ducking, the engine loop.</summary>
    [Fact]
    public void SesEfektleriHatlardaCalar()
    {
        var (ses, kam, temizle) = SesKur();
        try
        {
            Vector3 c = kam.transform.position, f = kam.transform.forward, r = kam.transform.right;

            // Engine loop: louder and to the right when near on the right, quieter and left when far on the left.
            var arac = new GameObject("arac");
            arac.transform.position = c + f * 15 + r * 8;
            var m = Ses.Dongu(arac, "motor", 0.5f, 0.8f);
            Assert.True(m.loop && m.isPlaying && m.clip.name.StartsWith("motor") && m.pitch == 0.8f);
            Oyuncu.Kareler(1);
            float yakinSes = m.volume;
            Assert.True(yakinSes > 0 && m.panStereo > 0.1f);
            arac.transform.position = c + f * 80 - r * 50;
            Oyuncu.Kareler(1);
            Assert.True(m.volume < yakinSes / 3 && m.panStereo < -0.1f);
            UnityEngine.Object.DestroyImmediate(arac);

            // A machine gun on the gun lane; a flat event sound (zafer) cuts it, an explosion ducks it further.
            Ses.Cal("makineli", c + f * 12, 0.62f, 1f, 3);
            var mk = Yeni(ses, 0, "makineli");
            Assert.StartsWith("makineli", mk.clip.name);
            Oyuncu.Kareler(1);
            float v0 = mk.volume;
            Ses.Cal2D("zafer", 0.8f);
            Oyuncu.Kareler(1);
            float v1 = mk.volume;
            Assert.InRange(v1 / v0, 0.55f, 0.6f);

            // Near explosion: its own lane, the near clip, centred and loud.
            Ses.Cal("patlama", c + f * 10, 1f, 1f, 5);
            var yakin = Yeni(ses, 3, "patlama");
            float yakinV = yakin.volume;
            Assert.Matches("^patlama\\d$", yakin.clip.name);
            Assert.InRange(yakin.panStereo, -0.05f, 0.05f);
            Oyuncu.Kareler(10);
            Assert.True(mk.volume < v1 * 0.8f);

            // Far explosion to the left: the _u variant on another channel, quieter, panned left.
            Ses.Cal("patlama", c + f * 60 - r * 40, 1f, 1f, 5);
            var uzak = Yeni(ses, 3, "patlama");
            Assert.NotSame(yakin, uzak);
            Assert.Matches("^patlama_u\\d$", uzak.clip.name);
            Assert.True(uzak.volume < yakinV / 2 && uzak.panStereo < -0.1f);
        }
        finally { temizle(); }
    }

    // ---------------------------------------------------------------- rules: effects

    [Fact]
    public void KanalSecimiVeCalma()
    {
        var (ses, kam, temizle) = SesKur();
        try
        {
            Vector3 p = kam.transform.position + kam.transform.forward * 8;
            // Small lane (3 channels): three sounds take the three free channels.
            Ses.Cal("islik", p, 1f, 1f, 3); var a = Yeni(ses, 6, "islik");
            Ses.Cal("sek", p, 1f, 1f, 1); var b = Yeni(ses, 6, "sek");
            Ses.Cal("vizilti", p, 1f, 1f, 3); var d = Yeni(ses, 6, "vizilti");
            Assert.Equal(3, new[] { a, b, d }.Distinct().Count());
            // Full lane: nothing is taken before a channel has played 0.12 s.
            Ses.Cal("moloz", p, 1f, 1f, 5);
            Assert.Null(Yeni(ses, 6, "moloz"));
            Oyuncu.Kareler(9);
            // Then the least important one (sek, 1) gives way, not a more important one.
            Ses.Cal("moloz", p, 1f, 1f, 2);
            Assert.Same(b, Yeni(ses, 6, "moloz"));
            Assert.StartsWith("islik", a.clip.name);

            // Sniper lane (2 channels): of equal importance the oldest gives way; a less important sound is dropped.
            Ses.Cal("keskin", p, 1f, 1f, 3); var k1 = Yeni(ses, 2, "keskin");
            Oyuncu.Kareler(24);
            Ses.Cal("keskin", p, 1f, 1f, 3); var k2 = Yeni(ses, 2, "keskin");
            Assert.NotSame(k1, k2);
            Oyuncu.Kareler(24);
            Ses.Cal("keskin", p, 1f, 1f, 2);
            Assert.Null(Yeni(ses, 2, "keskin"));
            Ses.Cal("keskin", p, 1f, 1f, 3);
            Assert.Same(k1, Yeni(ses, 2, "keskin"));
            Assert.True(k2.isPlaying && k2.time > 0.3f);
        }
        finally { temizle(); }
    }

    [Fact]
    public void TekrarSiniriVaryantVeTufekJetonu()
    {
        var (ses, kam, temizle) = SesKur();
        try
        {
            Vector3 c = kam.transform.position, f = kam.transform.forward;
            // Repeat limit: a second explosion within 0.11 s is dropped, after it plays; no variant twice in a row.
            Ses.Cal("patlama", c + f * 8, 1f, 1f, 5);
            string onceki = Yeni(ses, 3, "patlama").clip.name;
            Oyuncu.Kareler(1);
            Ses.Cal("patlama", c + f * 8, 1f, 1f, 5);
            Assert.Null(Yeni(ses, 3, "patlama"));
            for (int i = 0; i < 6; i++)
            {
                Oyuncu.Kareler(7);
                Ses.Cal("patlama", c + f * 8, 1f, 1f, 5);
                string ad = Yeni(ses, 3, "patlama").clip.name;
                Assert.NotEqual(onceki, ad);
                onceki = ad;
            }

            // Rifle tokens: 30 shots 0.1 s apart; a far shot costs more than a near one and plays the _u variant.
            int Atis(Vector3 p, string on)
            {
                Oyuncu.Kareler(60);
                int n = 0;
                for (int i = 0; i < 30; i++)
                {
                    Ses.Cal("tufek", p, 0.62f, 1f, 2);
                    var s = Yeni(ses, 0, "tufek");
                    if (s != null) { n++; Assert.Matches("^" + on + "\\d$", s.clip.name); }
                    Oyuncu.Kareler(6);
                }
                return n;
            }
            Assert.InRange(Atis(c + f * 10, "tufek"), 21, 23);
            Assert.InRange(Atis(c + f * 60, "tufek_u"), 13, 15);
        }
        finally { temizle(); }
    }

    // ---------------------------------------------------------------- rules: voice-over

    [Fact]
    public void SpikerOnceligiSirasiVeSuresi()
    {
        var (sp, _, spiker, temizle) = SpikerKur();
        try
        {
            // Priority 3 plays at once.
            spiker.Spiker("sp_ev", 3);
            Assert.True(sp.isPlaying);
            Assert.StartsWith("sp_ev_", sp.clip.name);
            Oyuncu.Kareler(360);
            // Queued lines: the newest of equal priority replaces the older; a lower one is not queued behind it.
            spiker.Spiker("sp_tank_mavi", 2);
            spiker.Spiker("sp_hava_kirmizi", 2);
            spiker.Spiker("sp_basabas", 0);
            // The queue waits 13 s after the last line began.
            Oyuncu.Kareler(414);
            Assert.StartsWith("sp_ev_", sp.clip.name);
            Oyuncu.Kareler(12);
            Assert.True(sp.isPlaying);
            Assert.StartsWith("sp_hava_kirmizi_", sp.clip.name);
            // A queued line of priority 2 lasts 10 s: queued 1 s later it has expired when the 13 s are over.
            Oyuncu.Kareler(60);
            spiker.Spiker("sp_tank_mavi", 2);
            Oyuncu.Kareler(12 * 60 + 30);
            Assert.False(sp.isPlaying);
            Assert.StartsWith("sp_hava_kirmizi_", sp.clip.name);
        }
        finally { temizle(); }
    }

    [Fact]
    public void TelsizSpikerSusunca()
    {
        var (sp, tz, spiker, temizle) = SpikerKur();
        try
        {
            spiker.Spiker("sp_ev", 3);
            Oyuncu.Kareler(6);
            // Not while the announcer talks, nor within 3 s of its end.
            spiker.Telsiz(0, 7);
            Assert.False(tz.isPlaying);
            int bitis = Mathf.CeilToInt(sp.clip.length * 60);
            Oyuncu.Kareler(bitis + 170);
            spiker.Telsiz(0, 7);
            Assert.False(tz.isPlaying);
            Oyuncu.Kareler(15);
            spiker.Telsiz(0, 7);
            Assert.True(tz.isPlaying);
            Assert.Equal("tz_m_7", tz.clip.name);
            Assert.True(tz.panStereo < 0);
            // A line of the announcer stops the radio; the next radio line waits 10 s.
            spiker.Spiker("sp_tesekkur", 3);
            Assert.False(tz.isPlaying);
            Oyuncu.Kareler(Mathf.CeilToInt(sp.clip.length * 60) + 190);
            spiker.Telsiz(1, 7);
            Assert.False(tz.isPlaying);
        }
        finally { temizle(); }
    }

    /// <summary>The SESLENDİRME setting (its cycle and saving are the menu's): YALNIZ SPİKER silences the radio, KAPALI the announcer too.</summary>
    [Fact]
    public void SeslendirmeKipiSusturur()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Oyuncu.Klasor(), "ayar"));
        var (sp, tz, spiker, temizle) = SpikerKur();
        try
        {
            spiker.Telsiz(1, 3);
            Assert.True(tz.isPlaying);
            Seslendirme.KipDegis();
            Assert.False(tz.isPlaying);
            spiker.Spiker("sp_ev", 3);
            Assert.True(sp.isPlaying);
            Seslendirme.KipDegis();
            Assert.False(sp.isPlaying);
            spiker.Spiker("sp_tesekkur", 3);
            Assert.False(sp.isPlaying);
            Seslendirme.KipDegis();
            spiker.Spiker("sp_tesekkur", 3);
            Assert.True(sp.isPlaying);
        }
        finally { temizle(); }
    }

    // ---------------------------------------------------------------- rules: recording and limiter

    [Fact]
    public void WavBaslikVeUzunluk()
    {
        var go = new GameObject("kayit");
        try
        {
            var sk = go.AddComponent<SesKayit>();
            Oyuncu.Kareler(30);
            // One block as the audio thread hands it: clamped, 16-bit, little-endian.
            Besle(sk, new[] { 0.5f, -0.5f, 2f, -2f }, 2);
            string yol = Path.Combine(Oyuncu.Klasor(), "ses.wav");
            sk.Yaz(yol);
            Oyuncu.Kareler(10);
            var b = File.ReadAllBytes(yol);
            var w = Wav(b);
            Assert.Equal((1, 2, 48000, 16), (w.bicim, w.kanal, w.hiz, w.bit));
            Assert.Equal((48000 * 2 * 2, 4), (BitConverter.ToInt32(b, 28), BitConverter.ToInt16(b, 32)));
            int n = (30 * 800 + 2) * 2 * 2;
            Assert.Equal((n, 36 + n, 44 + n), (w.veri, BitConverter.ToInt32(b, 4), b.Length));
            var son = Enumerable.Range(0, 4).Select(i => BitConverter.ToInt16(b, b.Length - 8 + i * 2)).ToArray();
            Assert.Equal(new short[] { 16383, -16383, 32767, -32767 }, son);
            Assert.All(Enumerable.Range(0, 30 * 800 * 2), i => Assert.Equal(0, BitConverter.ToInt16(b, 44 + i * 2)));
            // Nothing more is recorded once written.
            sk.Yaz(yol);
            Assert.Equal(44 + n, new FileInfo(yol).Length);
        }
        finally { UnityEngine.Object.DestroyImmediate(go); }
    }

    [Fact]
    public void SinirlayiciTepeyiKeser()
    {
        var go = new GameObject("sinir");
        try
        {
            var sn = go.AddComponent<SesSinir>();
            // Quiet sound passes at the output level (0.6) times the make-up gain (1.35).
            var d = Blok(0.1f, 800);
            Besle(sn, d, 2);
            Assert.Equal(0.1f * 0.6f * 1.35f, d.Max(), 3);
            // A loud sine over 1 s: never above 0.88, both channels alike, the sign kept, and pressed down once settled.
            float tepe = 0, sonTepe = 0;
            for (int i = 0; i < 60; i++)
            {
                var x = Blok(1.5f, 800);
                var y = (float[])x.Clone();
                Besle(sn, y, 2);
                for (int j = 0; j < y.Length; j += 2)
                {
                    Assert.Equal(y[j], y[j + 1]);
                    Assert.True(x[j] == 0 || Math.Sign(x[j]) == Math.Sign(y[j]));
                }
                tepe = Math.Max(tepe, y.Max(Math.Abs));
                if (i == 59) sonTepe = y.Max(Math.Abs);
            }
            Assert.True(tepe < 0.88f);
            Assert.True(sonTepe < 0.5f);
        }
        finally { UnityEngine.Object.DestroyImmediate(go); }
    }

    // ---------------------------------------------------------------- setup

    /// <summary>The sound system as the game builds it (Ses.Kur), with a main camera; undone afterwards.</summary>
    static (GameObject, Camera, Action) SesKur()
    {
        var onceki = Ses.I;
        var kam = Camera.main;
        GameObject kg = null;
        if (!kam) { kg = new GameObject("kamera") { tag = "MainCamera" }; kam = kg.AddComponent<Camera>(); }
        var go = new GameObject("sesler");
        go.AddComponent<Ses>().Kur();
        Oyuncu.Kareler(1);
        return (go, kam, () => { UnityEngine.Object.DestroyImmediate(go); if (kg) UnityEngine.Object.DestroyImmediate(kg); Ses.I = onceki; });
    }

    /// <summary>The channel of lane <paramref name="hat"/> that started <paramref name="ad"/> in this frame, or null.</summary>
    static AudioSource Yeni(GameObject ses, int hat, string ad) =>
        ses.GetComponentsInChildren<AudioSource>().FirstOrDefault(s => s.gameObject.name.StartsWith("ses" + hat + "_") && s.isPlaying && s.time == 0f && s.clip.name.StartsWith(ad));

    /// <summary>The voice-over on a started village battle (a bare Savas, its Update off), before its first frame; undone afterwards.</summary>
    static (AudioSource, AudioSource, Seslendirme, Action) SpikerKur()
    {
        var (oncekiSavas, oncekiSes, oncekiKip) = (Savas.I, Seslendirme.I, Seslendirme.kip);
        var sg = new GameObject("savas");
        var sv = sg.AddComponent<Savas>();
        sv.enabled = false; sv.basladi = true;
        var go = new GameObject("seslendirme");
        var s = go.AddComponent<Seslendirme>();
        Seslendirme.kip = 2;
        var k = go.GetComponents<AudioSource>();
        return (k[0], k[1], s, () =>
        {
            UnityEngine.Object.DestroyImmediate(go); UnityEngine.Object.DestroyImmediate(sg);
            (Savas.I, Seslendirme.I, Seslendirme.kip) = (oncekiSavas, oncekiSes, oncekiKip);
        });
    }

    /// <summary>Hands a block of samples to a filter as the audio thread does.</summary>
    static void Besle(MonoBehaviour m, float[] d, int k) =>
        m.GetType().GetMethod("OnAudioFilterRead", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(m, new object[] { d, k });

    /// <summary>A stereo 440 Hz sine block, both channels alike.</summary>
    static float[] Blok(float genlik, int kare)
    {
        var d = new float[kare * 2];
        for (int i = 0; i < kare; i++) d[i * 2] = d[i * 2 + 1] = genlik * MathF.Sin(i * 2 * MathF.PI * 440 / 48000);
        return d;
    }

    static (int bicim, int kanal, int hiz, int bit, int veri, double sn) Wav(byte[] b)
    {
        Assert.Equal("RIFF", Encoding.ASCII.GetString(b, 0, 4));
        Assert.Equal("WAVEfmt ", Encoding.ASCII.GetString(b, 8, 8));
        Assert.Equal("data", Encoding.ASCII.GetString(b, 36, 4));
        int kanal = BitConverter.ToInt16(b, 22), hiz = BitConverter.ToInt32(b, 24), veri = BitConverter.ToInt32(b, 40);
        return (BitConverter.ToInt16(b, 20), kanal, hiz, BitConverter.ToInt16(b, 34), veri, veri / 2.0 / kanal / hiz);
    }
}
