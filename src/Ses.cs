/*
 * Plays the game's sound effects through pools of 2D AudioSources split into eight lines, plus two
 * ambience loops, engine loops and one-off 2D cues. It also holds two audio-filter components: one
 * records the audio passing through it to a WAV file, and one compresses and soft-clips that
 * audio. Kur must run once before Cal or Cal2D can play anything. Cal fills the pools by taking
 * free channels or stealing less important ones. Cal, Cal2D and the speech level konusma set
 * ducking values that Update eases back each frame and applies to playing channels, the ambience
 * and the engine loops.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tum oyun sesleri. Klipler Resources/Ses/<ad>1..4 altindan yuklenir, uzak varyant <ad>_u1..4.
///
/// Mimari:
///  - 8 HAT, her birinin kendi kanal sayisi var; hat doluysa onemi dusuk / en eski ses yerini verir
///  - Patlama ve top sesleri diger hatlari kisar (duck); anlik olaylar ve spiker konusmasi da kisar
///  - Tufek sesleri jetonla sinirlanir, uzaktaki ates daha pahalidir
/// </summary>
public class Ses : MonoBehaviour
{
    public static Ses I;
    public static float genel = 0.8f;
    /// <summary>
    /// Seslendirme.Update ramps this toward 1 while the announcer talks. Update here then lowers
    /// each line by up to 38% and the ambience by up to 30%.
    /// </summary>
    public static float konusma; // 0..1, spiker konusurken muzik ve ortam alcak gelsin

    /// <summary>
    /// The numeric value of each line indexes KANAL, DUCK and hat, so this order must stay aligned
    /// with those arrays. Olay, at index 7, is the line that event ducking skips.
    /// </summary>
    enum Hat { Silah, Agir, Keskin, Patlama, Top, Roket, Kucuk, Olay }
    /// <summary>
    /// guc is the base loudness, and ara is the minimum number of seconds between two plays of the
    /// same name. uzaklik is the distance from the camera beyond which Cal treats the sound as
    /// background, so 999 in practice means never.
    /// </summary>
    class Tanim { public Hat hat; public float guc, ara, uzaklik; }
    static readonly Dictionary<string, Tanim> T = new Dictionary<string, Tanim>
    {
        { "tufek",     new Tanim { hat = Hat.Silah,   guc = 0.34f, ara = 0.085f, uzaklik = 24 } },
        { "makineli",  new Tanim { hat = Hat.Silah,   guc = 0.42f, ara = 0.35f,  uzaklik = 26 } },
        { "agir",      new Tanim { hat = Hat.Agir,    guc = 0.50f, ara = 0.45f, uzaklik = 32 } },
        { "keskin",    new Tanim { hat = Hat.Keskin,  guc = 0.50f, ara = 0.35f, uzaklik = 34 } },
        { "patlama",   new Tanim { hat = Hat.Patlama, guc = 0.95f, ara = 0.11f, uzaklik = 46 } },
        { "top",       new Tanim { hat = Hat.Top,     guc = 0.85f, ara = 0.22f, uzaklik = 46 } },
        { "roket",     new Tanim { hat = Hat.Roket,   guc = 0.46f, ara = 0.18f, uzaklik = 999 } },
        { "islik",     new Tanim { hat = Hat.Kucuk,   guc = 0.26f, ara = 0.50f, uzaklik = 999 } },
        { "sek",       new Tanim { hat = Hat.Kucuk,   guc = 0.12f, ara = 0.50f, uzaklik = 999 } },
        { "vizilti",   new Tanim { hat = Hat.Kucuk,   guc = 0.16f, ara = 0.70f, uzaklik = 999 } },
        { "moloz",     new Tanim { hat = Hat.Kucuk,   guc = 0.30f, ara = 0.45f, uzaklik = 999 } },
        { "cokme",     new Tanim { hat = Hat.Patlama, guc = 0.80f, ara = 0.40f, uzaklik = 999 } },
    };

    /// <summary>
    /// KANAL gives the number of simultaneous voices per line, for example 5 for Silah. DUCK gives
    /// how much a full duck cuts each line: 0.62 leaves Silah at 38%, and Patlama and Olay are 0,
    /// so explosions never duck their own line.
    /// </summary>
    static readonly int[] KANAL = { 5, 2, 2, 4, 2, 2, 3, 2 };
    static readonly float[] DUCK = { 0.62f, 0.55f, 0.35f, 0, 0.15f, 0.35f, 0.5f, 0 };
    /// <summary>
    /// taban is the unducked volume chosen by Cal, and t0 is the unscaled start time. onem is the
    /// importance the sound was started with; Cal compares t0 and onem when it must steal a
    /// channel.
    /// </summary>
    class Kanal { public AudioSource s; public float taban, t0; public int onem; }
    Kanal[][] hat;
    readonly Dictionary<string, AudioClip[]> klip = new Dictionary<string, AudioClip[]>();
    readonly Dictionary<string, int> sonKlip = new Dictionary<string, int>(); // ayni klibin arka arkaya calinmasini onle
    /// <summary>
    /// Records the last unscaled time each sound name actually got a channel, and Cal uses it for
    /// the ara gap.
    /// </summary>
    readonly Dictionary<string, float> son = new Dictionary<string, float>();
    AudioSource iki, ruzgar, uzak;
    /// <summary>
    /// Token bucket for "tufek": it holds at most 4 tokens and Update refills 6.5 per second.
    /// </summary>
    float jeton = 4f;

    void Awake() { I = this; }

    public void Kur()
    {
        // Each channel gets its own child object, set to 2D with no doppler, so all left/right
        // placement is done by hand through panStereo.
        hat = new Kanal[KANAL.Length][];
        for (int i = 0; i < KANAL.Length; i++)
        {
            hat[i] = new Kanal[KANAL[i]];
            for (int j = 0; j < KANAL[i]; j++)
            {
                var gf = new GameObject("ses" + i + "_" + j);
                var s = gf.AddComponent<AudioSource>();
                gf.transform.SetParent(transform); s.spatialBlend = 0; s.playOnAwake = false;
                s.dopplerLevel = 0;
                hat[i][j] = new Kanal { s = s };
            }
        }
        // iki carries Cal2D one-shots. It belongs to no line, so Update's ducking never changes
        // it.
        iki = gameObject.AddComponent<AudioSource>(); iki.spatialBlend = 0; iki.playOnAwake = false;
        ruzgar = gameObject.AddComponent<AudioSource>();
        // ruzgar and uzak loop for the whole session, and Update overwrites these starting volumes
        // from its first frame on.
        ruzgar.clip = Klip("ruzgar"); ruzgar.loop = true; ruzgar.volume = 0.07f; ruzgar.Play();
        uzak = gameObject.AddComponent<AudioSource>();
        uzak.clip = Klip("uzak"); uzak.loop = true; uzak.volume = 0.06f; uzak.Play();
    }



    /// <summary>Klip sec — ayni klibin art arda gelmesini onler</summary>
    AudioClip Klip(string ad, int sec = -1)
    {
        // On the first request for a name, up to four numbered clips are loaded. The result is
        // cached even when it is empty, so a missing sound is not searched for again.
        if (!klip.TryGetValue(ad, out var liste))
        {
            var l = new List<AudioClip>();
            for (int i = 1; i <= 4; i++) { var c = Resources.Load<AudioClip>("Ses/" + ad + i); if (c) l.Add(c); }
            liste = l.ToArray(); klip[ad] = liste;
        }
        if (liste.Length == 0) return null;
        // A fixed pick is clamped to the last clip: asking for 7 with three clips returns the
        // third.
        if (sec >= 0) return liste[Mathf.Min(sec, liste.Length - 1)];
        // An unseen name reads its previous index as 0, so when several clips exist the first
        // random pick also moves off index 0. Example: with 3 clips, a previous index of 2 and a
        // roll of 2, the pick becomes 0.
        sonKlip.TryGetValue(ad, out int onceki);
        int r = Random.Range(0, liste.Length);
        if (liste.Length > 1 && r == onceki) r = (r + 1) % liste.Length;
        sonKlip[ad] = r;
        return liste[r];
    }

    // ====================================================================================
    // Catisma yogunlugu ve kisma (duck)
    // ====================================================================================
    float yogun, duck, duckH, olayDuck;
    readonly List<AudioSource> motorlar = new List<AudioSource>();
    readonly List<float> motorGuc = new List<float>();

    void Update()
    {
        AudioListener.volume = genel;
        float dt = Time.unscaledDeltaTime;
        // An empty bucket refills to 4 in about 0.62 s.
        jeton = Mathf.Min(4f, jeton + dt * 6.5f);
        // Density fades faster when it is high: at 30 it drops 24 per second, and below 5 it drops
        // 4 per second.
        yogun = Mathf.MoveTowards(yogun, 0, dt * Mathf.Max(4f, yogun * 0.8f));
        duckH = Mathf.MoveTowards(duckH, 0, dt * 1.5f);
        // duck climbs toward duckH at 22 per second and falls at 1.8 per second, so a blast ducks
        // almost at once and then releases gradually.
        duck = Mathf.MoveTowards(duck, duckH, dt * (duckH > duck ? 22f : 1.8f));
        // Anlik olaylar da diger sesleri alcaltsin
        olayDuck = Mathf.MoveTowards(olayDuck, 0, dt * 0.9f);
        for (int i = 0; i < hat.Length; i++)
        {
            float p = (1 - duck * DUCK[i]) * (i == 7 ? 1 : (1 - Mathf.Min(1, olayDuck) * 0.42f)) * (1 - konusma * 0.38f);
            foreach (var k in hat[i]) if (k.s.isPlaying) k.s.volume = k.taban * p;
        }
        float pu = (1 - duck * 0.55f) * (1 - Mathf.Min(1, olayDuck) * 0.3f) * (1 - konusma * 0.3f);
        // The distant-battle bed rises with density, from 0.045 at 0 to 0.175 at 30 or more,
        // before ducking. It is smoothed over roughly a third of a second.
        uzak.volume = Mathf.Lerp(uzak.volume, (0.045f + 0.13f * Mathf.Clamp01(yogun / 30f)) * pu, dt * 3);
        ruzgar.volume = 0.06f * pu;

        // Motor sesleri: kameraya uzakliga gore kisilir, ekrandaki konuma gore saga/sola verilir
        var kam = Camera.main; Vector3 l = kam ? kam.transform.position : Vector3.zero;
        // Destroyed sources are removed from both parallel lists at the same index, walking
        // backwards so later indices stay valid.
        for (int i = motorlar.Count - 1; i >= 0; i--) if (!motorlar[i])
        { motorlar.RemoveAt(i); motorGuc.RemoveAt(i); }
        int N = motorlar.Count;
        for (int i = 0; i < N; i++)
        {
            Vector3 p = motorlar[i].transform.position;
            float d = (p - l).magnitude;
            // Dividing by the square root of the engine count keeps many engines from adding up
            // too loud. Example: stored 0.62, 4 engines, 26 units away gives 0.62 / 2 / 2 = 0.155
            // before ducking.
            motorlar[i].volume = motorGuc[i] / Mathf.Sqrt(Mathf.Max(1, N))
                / (1 + Mathf.Pow(d / 26f, 1.4f)) * (1 - duck * 0.5f);
            Vector3 vp = kam ? kam.WorldToViewportPoint(p) : new Vector3(0.5f, 0, 1);
            // Behind the camera the viewport x is mirrored, so the sign is flipped to keep left
            // and right correct.
            motorlar[i].panStereo = Mathf.Clamp((vp.x - 0.5f) * (vp.z > 0 ? 1.1f : -1.1f), -0.6f, 0.6f);
        }
    }

    // ====================================================================================
    // Oyun kodundan cal
    // ====================================================================================
    public static void Cal(string ad, Vector3 p, float guc, float ton, int onem, int sec = -1)
    {
        var I = Ses.I;
        // Returns silently until Awake and Kur have run, and for names that have no entry in T.
        if (!I || I.hat == null || !T.TryGetValue(ad, out var ti)) return;
        float s = Time.unscaledTime;
        // Density is counted before any throttling, so suppressed shots still raise the
        // distant-battle bed: "tufek" adds 1 and other Silah or Agir sounds add 4.
        if (ti.hat == Hat.Silah || ti.hat == Hat.Agir) I.yogun += ad == "tufek" ? 1 : 4;
        // The per-name gap uses unscaled time. For example, 0.085 s for "tufek" allows about 11
        // plays per second.
        if (I.son.TryGetValue(ad, out float k) && s - k < ti.ara) return;
        var cam = Camera.main;
        float uz = cam ? (p - cam.transform.position).magnitude : 20;
        var v = cam ? cam.WorldToViewportPoint(p) : new Vector3(0.5f, 0.5f, 10);
        bool arkaPlan = uz > ti.uzaklik;

        // Jeton: tufek seslerinin sikligini sinirlar, uzaktaki ates daha pahali
        if (ad == "tufek")
        {
            // A near shot costs 1 token and a background shot costs 1.6. After the first burst,
            // this allows roughly 6.5 near or 4 background shots per second.
            float jetonGider = arkaPlan ? 1.6f : 1f;
            if (I.jeton < jetonGider) return;
            I.jeton -= jetonGider;
        }

        // Uzaktaysa _u varyanti varsa onu cal
        var ac = arkaPlan ? I.Klip(ad + "_u", sec) : null;
        var c = ac ? ac : I.Klip(ad, sec);
        if (!c) return;
        var hatlar = I.hat[(int)ti.hat];
        Kanal secilen = null;
        // A free channel is taken first. Otherwise Cal steals one whose importance is at most the
        // requested one and that is at least 0.12 s old, preferring the lowest importance and then
        // the oldest. If none qualifies, the sound is dropped and son is left unchanged, so its
        // gap does not start.
        foreach (var h in hatlar) if (!h.s.isPlaying) { secilen = h; break; }
        if (secilen == null)
            foreach (var h in hatlar)
                if (h.onem <= onem && s - h.t0 >= 0.12f)
                    if (secilen == null || h.onem < secilen.onem || (h.onem == secilen.onem && h.t0 < secilen.t0)) secilen = h;
        if (secilen == null) return;
        // Sinema receives a level without the background factor or clamp, plus the pitch and a pan
        // in -1..1.
        if (Sinema.acik) Sinema.SesYaz(c.name, ti.guc * guc * 1.55f / (1 + Mathf.Pow(uz / 30f, 1.25f)), ton, v.x * 2 - 1);
        I.son[ad] = s;
        // Falloff is 1.55 at the camera and 0.775 at 30 units. Example: a "patlama" at guc 1 and
        // 30 units gets 0.95 × 0.775 ≈ 0.74.
        float mesafe = 1.55f / (1 + Mathf.Pow(uz / 30f, 1.25f));
        secilen.taban = Mathf.Clamp01(ti.guc * guc * mesafe * (arkaPlan ? 0.85f : 1));
        secilen.onem = onem; secilen.t0 = s;
        secilen.s.Stop(); secilen.s.clip = c;
        secilen.s.pitch = ton;
        secilen.s.panStereo = Mathf.Clamp((v.x - 0.5f) * (v.z > 0 ? 1.35f : -1.35f), -0.72f, 0.72f);
        // Only the current duck is applied here; the event and speech factors are added on the
        // next Update.
        secilen.s.volume = secilen.taban * (1 - I.duck * DUCK[(int)ti.hat]);
        secilen.s.Play();
        // Explosions and cannon raise the duck target to 1.15 times their level, capped at 1, so a
        // 0.74 blast gives 0.85.
        if (ti.hat == Hat.Patlama || ti.hat == Hat.Top) I.duckH = Mathf.Max(I.duckH, Mathf.Clamp01(secilen.taban * 1.15f));
    }

    /// <summary>
    /// Plays the clip once on iki at guc. It then pushes event ducking to at least 2.4 for "zafer",
    /// 0.9 for "jet" and 0.6 for anything else.
    /// </summary>
    public static void Cal2D(string ad, float guc)
    {
        if (!I || !I.iki) return;
        var c = I.Klip(ad);
        if (!c) return;
        if (Sinema.acik) Sinema.SesYaz(c.name, guc, 1, 0);
        I.iki.PlayOneShot(c, guc);
        float d = ad == "zafer" ? 2.4f : ad == "jet" ? 0.9f : 0.6f;
        I.olayDuck = Mathf.Max(I.olayDuck, d);
    }

    /// <summary>
    /// Adds a looping source to go, starting at a random offset so that several loops of one clip
    /// do not play in phase. Its volume starts at 0 and Update sets it from guc × 0.62. Destroying
    /// the returned source unregisters it on the next Update.
    /// </summary>
    public static AudioSource Dongu(GameObject go, string ad, float guc, float ton = 1f)
    {
        if (!I) return null;
        var c = I.Klip(ad);
        if (!c) return null;
        var s = go.AddComponent<AudioSource>();
        s.clip = c; s.loop = true; s.spatialBlend = 0; s.dopplerLevel = 0; s.volume = 0; s.pitch = ton;
        s.time = Random.value * Mathf.Max(0.01f, c.length - 0.05f);
        s.Play();
        I.motorlar.Add(s); I.motorGuc.Add(guc * 0.62f);
        return s;
    }
}

/// <summary>
/// Ses ciktisini kaydeder ve WAV olarak yazar (OnAudioFilterRead, 16 bit PCM)
/// </summary>
public class SesKayit : MonoBehaviour
{
    /// <summary>
    /// Holds raw 16-bit PCM. It is locked because OnAudioFilterRead runs on the audio thread while
    /// Yaz runs on the caller's thread.
    /// </summary>
    readonly System.IO.MemoryStream ms = new System.IO.MemoryStream();
    /// <summary>
    /// kanal stays 2 until the first callback reports the real count.
    /// </summary>
    int kanal = 2, hiz;
    bool acik = true;

    void Awake() { hiz = AudioSettings.outputSampleRate; }

    /// <summary>
    /// Each sample is clamped to ±1 and stored as 16-bit little-endian. For example, 0.5 becomes
    /// 16383, written as bytes 0xFF then 0x3F.
    /// </summary>
    void OnAudioFilterRead(float[] d, int k)
    {
        if (!acik) return;
        kanal = k;
        var b = new byte[d.Length * 2];
        for (int i = 0; i < d.Length; i++)
        {
            int s = (int)(Mathf.Clamp(d[i], -1, 1) * 32767);
            b[i * 2] = (byte)s; b[i * 2 + 1] = (byte)(s >> 8);
        }
        lock (ms) ms.Write(b, 0, b.Length);
    }

    /// <summary>
    /// acik is cleared here and nothing sets it back, so capture ends after the first write. The
    /// header is 44 bytes; at 48000 Hz stereo the byte rate is 192000 and the block align is 4.
    /// </summary>
    public void Yaz(string yol)
    {
        // Yazmadan once kaydi durdur
        acik = false;

        lock (ms)
        using (var w = new System.IO.BinaryWriter(System.IO.File.Create(yol)))
        {
            int n = (int)ms.Length;
            w.Write(System.Text.Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + n);
            w.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt ")); w.Write(16);
            w.Write((short)1); w.Write((short)kanal); w.Write(hiz);
            w.Write(hiz * kanal * 2); w.Write((short)(kanal * 2)); w.Write((short)16);
            w.Write(System.Text.Encoding.ASCII.GetBytes("data")); w.Write(n);
            // GetBuffer can be longer than the data, so only n bytes are written.
            w.Write(ms.GetBuffer(), 0, n);
        }
    }
}

/// <summary>
/// Ses sonu sinirlayici — tum son ciktiyi sikistirir, tepeleri yumusak keser.
/// </summary>
public class SesSinir : MonoBehaviour
{
    int hiz = 48000;
    float env, kaz = 1;
    const float ESIK = 0.17f, ORAN = 0.66f;
    /// <summary>
    /// Input trim applied to every sample before compression.
    /// </summary>
    public static float on = 0.6f;

    void Awake() { hiz = AudioSettings.outputSampleRate; }

    void OnAudioFilterRead(float[] d, int k)
    {
        // One-pole coefficients from time constants of 3 ms attack, 220 ms release and 2.5 ms gain
        // smoothing. At 48000 Hz the attack coefficient is about 0.0069.
        float aN = 1 - Mathf.Exp(-1f / (0.003f * hiz));
        float yN = 1 - Mathf.Exp(-1f / (0.22f * hiz));
        float gN = 1 - Mathf.Exp(-1f / (0.0025f * hiz));
        // Only whole frames are processed; a partial trailing frame is left untouched.
        for (int f = 0; f + k <= d.Length; f += k)
        {
            float p = 0;
            // Trims and writes back each sample while tracking the loudest channel, so every
            // channel of a frame gets the same gain.
            for (int c = 0; c < k; c++) { float x = d[f + c] * on; d[f + c] = x; float a = x < 0 ? -x : x; if (a > p) p = a; }
            env += (p - env) * (p > env ? aN : yN);
            // Above the 0.17 threshold the gain is (0.17 / env)^0.66, so an envelope of 0.34 gives
            // about 0.63.
            float g = env > ESIK ? Mathf.Pow(ESIK / env, ORAN) : 1f;
            kaz += (g - kaz) * gN;
            for (int c = 0; c < k; c++)
            {
                // Adds 1.35 of makeup gain, then bends magnitudes above 0.62 with tanh so the
                // output never exceeds 0.88.
                float x = d[f + c] * kaz * 1.35f;
                float a = x < 0 ? -x : x;
                if (a > 0.62f) { a = 0.62f + 0.26f * (float)System.Math.Tanh((a - 0.62f) / 0.26f); x = x < 0 ? -a : a; }
                d[f + c] = x;
            }
        }
    }
}
