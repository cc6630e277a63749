// Stand-in of the Unity engine (rendering): the Animator, which keeps its states, parameters and layer weights without animating anything, written from what the game's scripts call.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

    public class RuntimeAnimatorController : Object
    {
        RuntimeAnimatorController() { }
    }

    public struct AnimatorStateInfo
    {
        internal int h;
        internal float nt;
        public int shortNameHash => h;
        public float normalizedTime => nt;
        public bool IsName(string ad) => h != 0 && Animator.StringToHash(ad) == h;
    }

    /// <summary>
    /// States are known only by hash; each lasts one second, so a state's normalizedTime grows by
    /// speed per second of game time. A cross-fade is a transition for its fixed duration.
    /// </summary>
    public class Animator : Behaviour
    {
        static readonly uint[] tablo = Tablo();
        static uint[] Tablo()
        {
            var t = new uint[256];
            for (uint i = 0; i < 256; i++) { uint c = i; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[i] = c; }
            return t;
        }
        /// <summary>CRC-32 of the name, as the engine hashes state and parameter names.</summary>
        public static int StringToHash(string ad)
        {
            uint c = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(ad ?? "")) c = tablo[(c ^ b) & 0xFF] ^ (c >> 8);
            return (int)~c;
        }

        struct Durum { public int h; public float t0, bas; }
        sealed class Katman { public Durum simdi, sonra; public bool gecis; public float gBas, gSure, agirlik; }
        sealed class Hal
        {
            public Dictionary<int, float> sayi = new Dictionary<int, float>();
            public Dictionary<int, Katman> katman = new Dictionary<int, Katman>();
            public Hal Kopya()
            {
                var k = new Hal { sayi = new Dictionary<int, float>(sayi) };
                foreach (var x in katman)
                    k.katman[x.Key] = new Katman { simdi = x.Value.simdi, sonra = x.Value.sonra, gecis = x.Value.gecis, gBas = x.Value.gBas, gSure = x.Value.gSure, agirlik = x.Value.agirlik };
                return k;
            }
        }
        Hal hal;
        int sahip;
        Hal H
        {
            get
            {
                if (hal == null) hal = new Hal();
                else if (sahip != GetInstanceID()) hal = hal.Kopya();
                sahip = GetInstanceID();
                return hal;
            }
        }
        Katman K(int i)
        {
            if (i < 0) i = 0;
            if (!H.katman.TryGetValue(i, out var k)) H.katman[i] = k = new Katman { agirlik = i == 0 ? 1f : 0f };
            if (k.gecis && Time.time >= k.gBas + k.gSure) { k.simdi = k.sonra; k.gecis = false; }
            return k;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public float speed { get; set; } = 1f;
        /// <summary>
        /// Reports one layer whenever any controller is set; Unity reports the controller's real
        /// layer count.
        /// </summary>
        public int layerCount => runtimeAnimatorController != null ? 1 : 0;

        public void Rebind() { hal = new Hal(); sahip = GetInstanceID(); }

        public void SetFloat(string ad, float f) => H.sayi[StringToHash(ad)] = f;
        public void SetFloat(int h, float f) => H.sayi[h] = f;
        public float GetFloat(int h) => H.sayi.TryGetValue(h, out float f) ? f : 0f;
        public void SetLayerWeight(int i, float w) => K(i).agirlik = w;

        /// <summary>NegativeInfinity keeps a state that is already playing where it is.</summary>
        public void Play(int h, int katman = -1, float nt = float.NegativeInfinity)
        {
            var k = K(katman);
            if (float.IsNegativeInfinity(nt) && k.simdi.h == h && !k.gecis) return;
            k.simdi = new Durum { h = h, t0 = Time.time, bas = float.IsNegativeInfinity(nt) ? 0f : nt };
            k.gecis = false;
        }
        public void CrossFadeInFixedTime(int h, float sure, int katman = -1, float bas = 0f)
        {
            var k = K(katman);
            bool surer = float.IsNegativeInfinity(bas);
            if (surer && (k.gecis ? k.sonra.h : k.simdi.h) == h) return;
            var d = new Durum { h = h, t0 = Time.time, bas = surer ? 0f : bas };
            if (sure <= 0f) { k.simdi = d; k.gecis = false; return; }
            if (k.gecis) k.simdi = k.sonra;
            k.sonra = d; k.gecis = true; k.gBas = Time.time; k.gSure = sure;
        }

        public bool IsInTransition(int i) => K(i).gecis;
        AnimatorStateInfo Bilgi(Durum d) => new AnimatorStateInfo { h = d.h, nt = d.h == 0 ? 0f : d.bas + (Time.time - d.t0) * speed };
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int i) => Bilgi(K(i).simdi);
        public AnimatorStateInfo GetNextAnimatorStateInfo(int i) { var k = K(i); return k.gecis ? Bilgi(k.sonra) : default; }
    }
}
