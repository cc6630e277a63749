// Stand-in of the Unity engine: audio (sources, clips, listener, settings), written from what the game's scripts call. It mixes no sound.
using System;

namespace UnityEngine
{
    /// <summary>A clip: name and length only, no samples.</summary>
    public sealed class AudioClip : Object
    {
        float uz;
        internal AudioClip(string ad, float uzunluk) { name = ad; uz = Mathf.Max(0f, uzunluk); }
        public float length => uz;
        public int frequency => 44100;
        public int channels => 1;
        public int samples => (int)Math.Round(uz * frequency);
    }

    /// <summary>Keeps what is set on it; isPlaying follows the clip's length in unscaled time (sound ignores timeScale), scaled by |pitch|.</summary>
    public class AudioSource : Behaviour
    {
        float ses = 1f, ton = 1f, yan, uzay, dop = 1f;
        int onc = 128;
        bool calar;
        float bas, konum; // bas: Time.unscaledTime at the last (re)start of the count; konum: clip position then

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get => ses; set => ses = Mathf.Clamp01(value); }
        public float panStereo { get => yan; set => yan = Mathf.Clamp(value, -1f, 1f); }
        public float spatialBlend { get => uzay; set => uzay = Mathf.Clamp01(value); }
        public float dopplerLevel { get => dop; set => dop = Mathf.Clamp(value, 0f, 5f); }
        public int priority { get => onc; set => onc = Mathf.Clamp(value, 0, 256); }
        public float pitch
        {
            get => ton;
            set { if (calar) { konum = Konum(); bas = Time.unscaledTime; } ton = Mathf.Clamp(value, -3f, 3f); }
        }

        float Konum() => konum + (Time.unscaledTime - bas) * Mathf.Abs(ton);
        bool Bitti() => clip == null || (!loop && Konum() >= clip.length);
        void Sustur() { if (calar && (Bitti() || !isActiveAndEnabled)) { calar = false; konum = 0f; } }

        public bool isPlaying { get { Sustur(); return calar; } }
        public float time
        {
            get
            {
                Sustur();
                if (!calar) return konum;
                float k = Konum(), u = clip.length;
                return loop && u > 0f ? k % u : k;
            }
            set { konum = Mathf.Max(0f, value); bas = Time.unscaledTime; }
        }

        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            Sustur();
            if (calar) konum = 0f;
            calar = clip != null;
            bas = Time.unscaledTime;
        }
        public void Stop() { calar = false; konum = 0f; }
        public void Pause()
        {
            Sustur();
            if (!calar) return;
            konum = Konum(); calar = false;
        }
        /// <summary>Plays over whatever plays; isPlaying is not changed.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }

    public class AudioListener : Behaviour
    {
        static float ses = 1f;
        public static float volume { get => ses; set => ses = Mathf.Clamp01(value); }
    }

    public static class AudioSettings
    {
        public static int outputSampleRate => 48000;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object { }
    public class AudioMixerGroup : Object { }
}
