// Stand-in of the Unity engine (rendering): particle systems and their renderer, written from what the game's scripts call.
// The modules keep what is set on them; Emit counts particles until their lifetime ends; nothing is simulated or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }
    public enum ParticleSystemSortMode { None, Distance, OldestInFront, YoungestInFront, Depth }
    public enum ParticleSystemRenderSpace { View, World, Local, Facing, Velocity }
    public enum ParticleSystemAnimationType { WholeSheet, SingleRow }
    public enum ParticleSystemAnimationTimeMode { Lifetime, Speed, FPS }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemCollisionType { Planes, World }
    public enum ParticleSystemCollisionMode { Collision3D, Collision2D }
    public enum ParticleSystemCollisionQuality { High, Medium, Low }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
    public enum ParticleSystemVertexStream
    {
        Position, Normal, Tangent, Color, UV, UV2, UV3, UV4, AnimBlend, AnimFrame, Center, VertexID,
        SizeX, SizeXY, SizeXYZ, Rotation, Rotation3D, RotationSpeed, RotationSpeed3D, Velocity, Speed,
        AgePercent, InvStartLifetime, StableRandomX
    }

    public class ParticleSystemRenderer : Renderer
    {
        List<ParticleSystemVertexStream> akis = new List<ParticleSystemVertexStream> { ParticleSystemVertexStream.Position, ParticleSystemVertexStream.Normal, ParticleSystemVertexStream.Color, ParticleSystemVertexStream.UV };
        public ParticleSystemRenderMode renderMode { get; set; }
        public ParticleSystemSortMode sortMode { get; set; }
        public ParticleSystemRenderSpace alignment { get; set; }
        public float sortingFudge { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
        public float velocityScale { get; set; }
        public float lengthScale { get; set; } = 2f;
        public Vector3 pivot { get; set; }
        public Vector3 flip { get; set; }
        public bool allowRoll { get; set; } = true;
        public bool enableGPUInstancing { get; set; } = true;
        public Mesh mesh { get; set; }
        public void SetActiveVertexStreams(List<ParticleSystemVertexStream> l) => akis = new List<ParticleSystemVertexStream>(l);
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            ParticleSystemCurveMode k;
            float cMin, cMax, carp;
            AnimationCurve eMin, eMax;
            public MinMaxCurve(float c) : this() { k = ParticleSystemCurveMode.Constant; cMax = c; carp = 1f; }
            public MinMaxCurve(float min, float max) : this() { k = ParticleSystemCurveMode.TwoConstants; cMin = min; cMax = max; carp = 1f; }
            public MinMaxCurve(float m, AnimationCurve e) : this() { k = ParticleSystemCurveMode.Curve; carp = m; eMax = e; }
            public MinMaxCurve(float m, AnimationCurve a, AnimationCurve b) : this() { k = ParticleSystemCurveMode.TwoCurves; carp = m; eMin = a; eMax = b; }
            public ParticleSystemCurveMode mode { get => k; set => k = value; }
            public float constant { get => cMax; set => cMax = value; }
            public float constantMin { get => cMin; set => cMin = value; }
            public float constantMax { get => cMax; set => cMax = value; }
            public float curveMultiplier { get => carp; set => carp = value; }
            public AnimationCurve curve { get => eMax; set => eMax = value; }
            public AnimationCurve curveMin { get => eMin; set => eMin = value; }
            public AnimationCurve curveMax { get => eMax; set => eMax = value; }
            public float Evaluate(float t) => Evaluate(t, 1f);
            public float Evaluate(float t, float l) => k switch
            {
                ParticleSystemCurveMode.Constant => cMax,
                ParticleSystemCurveMode.TwoConstants => Mathf.Lerp(cMin, cMax, l),
                ParticleSystemCurveMode.Curve => (eMax?.Evaluate(t) ?? 0f) * carp,
                _ => Mathf.Lerp(eMin?.Evaluate(t) ?? 0f, eMax?.Evaluate(t) ?? 0f, l) * carp
            };
            public static implicit operator MinMaxCurve(float c) => new MinMaxCurve(c);
        }

        public struct MinMaxGradient
        {
            ParticleSystemGradientMode k;
            Color rMin, rMax;
            Gradient gMin, gMax;
            public MinMaxGradient(Color c) : this() { k = ParticleSystemGradientMode.Color; rMax = c; }
            public MinMaxGradient(Color a, Color b) : this() { k = ParticleSystemGradientMode.TwoColors; rMin = a; rMax = b; }
            public MinMaxGradient(Gradient g) : this() { k = ParticleSystemGradientMode.Gradient; gMax = g; }
            public MinMaxGradient(Gradient a, Gradient b) : this() { k = ParticleSystemGradientMode.TwoGradients; gMin = a; gMax = b; }
            public ParticleSystemGradientMode mode { get => k; set => k = value; }
            public Color color { get => rMax; set => rMax = value; }
            public Color colorMin { get => rMin; set => rMin = value; }
            public Color colorMax { get => rMax; set => rMax = value; }
            public Gradient gradient { get => gMax; set => gMax = value; }
            public Gradient gradientMin { get => gMin; set => gMin = value; }
            public Gradient gradientMax { get => gMax; set => gMax = value; }
            public Color Evaluate(float t) => Evaluate(t, 1f);
            public Color Evaluate(float t, float l) => k switch
            {
                ParticleSystemGradientMode.Color => rMax,
                ParticleSystemGradientMode.TwoColors => Color.Lerp(rMin, rMax, l),
                ParticleSystemGradientMode.TwoGradients => Color.Lerp(gMin?.Evaluate(t) ?? Color.white, gMax?.Evaluate(t) ?? Color.white, l),
                _ => gMax?.Evaluate(t) ?? Color.white
            };
            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c);
            public static implicit operator MinMaxGradient(Gradient g) => new MinMaxGradient(g);
        }

        public struct EmitParams
        {
            Vector3 p, v, r3; float boy, omur, aci; Color32 renk;
            bool pV, vV, r3V, boyV, omurV, aciV, renkV;
            public Vector3 position { get => p; set { p = value; pV = true; } }
            public Vector3 velocity { get => v; set { v = value; vV = true; } }
            public float startSize { get => boy; set { boy = value; boyV = true; } }
            public float startLifetime { get => omur; set { omur = value; omurV = true; } }
            public Color32 startColor { get => renk; set { renk = value; renkV = true; } }
            public float rotation { get => aci; set { aci = value; aciV = true; } }
            public Vector3 rotation3D { get => r3; set { r3 = value; r3V = true; } }
            public bool applyShapeToPosition { get; set; }
            internal bool OmurVar => omurV;
        }

        // Modüllerin değerleri: yapı olarak, Instantiate kopyası kendi değerlerini taşısın
        internal struct AnaV
        {
            public bool loop, uyan, d3; public int max;
            public MinMaxCurve omur, hiz, boy, gravity;
            public ParticleSystemSimulationSpace uzay; public ParticleSystemScalingMode olcek;
        }
        internal struct YayV { public bool ac; }
        internal struct SekilV { public bool ac; }
        internal struct DefterV { public bool ac; public int nx, ny, dongu; public float fps; public ParticleSystemAnimationType tur; public ParticleSystemAnimationTimeMode zaman; public MinMaxCurve bas, kare; }
        internal struct BoyV { public bool ac; public MinMaxCurve boy; }
        internal struct RenkV { public bool ac; public MinMaxGradient renk; }
        internal struct EksenV { public bool ac, ayri; public ParticleSystemSimulationSpace uzay; public MinMaxCurve x, y, z; }
        internal struct SinirV { public bool ac; public MinMaxCurve sinir; public float sond; }
        internal struct GurultuV { public bool ac; public MinMaxCurve guc; public float frekans; }
        internal struct CarpV
        {
            public bool ac; public ParticleSystemCollisionType tur; public ParticleSystemCollisionMode kip; public int maske;
            public MinMaxCurve sek, sond, kayip; public ParticleSystemCollisionQuality nitelik; public float yaricap;
        }

        internal AnaV ana = new AnaV
        {
            loop = true, uyan = true, max = 1000, omur = 5f, hiz = 5f, boy = 1f, olcek = ParticleSystemScalingMode.Local
        };
        internal YayV yay = new YayV { ac = true };
        internal SekilV sekil = new SekilV { ac = true };
        internal DefterV defter = new DefterV { nx = 1, ny = 1, dongu = 1, fps = 30f, kare = new MinMaxCurve(1f, AnimationCurve.Linear(0, 0, 1, 1)) };
        internal BoyV boyO = new BoyV { boy = new MinMaxCurve(1f, AnimationCurve.Linear(0, 0, 1, 1)) };
        internal RenkV renkO = new RenkV { renk = Color.white };
        internal EksenV hizO, donO = new EksenV { z = 45f * Mathf.Deg2Rad };
        internal SinirV sinirO = new SinirV { sinir = 1f, sond = 1f };
        internal GurultuV gurultu = new GurultuV { guc = 1f, frekans = 0.5f };
        internal CarpV carpisma = new CarpV { maske = -1, sek = 1f, yaricap = 1f, nitelik = ParticleSystemCollisionQuality.High };

        /// <summary>
        /// The system starts out playing whatever playOnAwake holds and without Play ever being
        /// called. In Unity, a system with playOnAwake off reports isPlaying false until Play is
        /// called.
        /// </summary>
        bool calisiyor = true, hazir;
        float[] olum = new float[0];
        int adet, sahip;

        /// <summary>The engine adds a ParticleSystemRenderer with the system; here on first use.</summary>
        void Hazirla()
        {
            if (hazir || go == null) return;
            hazir = true;
            if (go.GetComponent<ParticleSystemRenderer>() == null) go.AddComponent<ParticleSystemRenderer>();
        }
        /// <summary>Live particles: their death times, pruned as time passes.</summary>
        void Ayikla()
        {
            if (sahip != GetInstanceID()) { olum = (float[])olum.Clone(); sahip = GetInstanceID(); }
            float t = Time.time; int j = 0;
            for (int i = 0; i < adet; i++) if (olum[i] > t) olum[j++] = olum[i];
            adet = j;
        }

        public MainModule main { get { Hazirla(); return new MainModule(this); } }
        public EmissionModule emission { get { Hazirla(); return new EmissionModule(this); } }
        public ShapeModule shape { get { Hazirla(); return new ShapeModule(this); } }
        public TextureSheetAnimationModule textureSheetAnimation { get { Hazirla(); return new TextureSheetAnimationModule(this); } }
        public SizeOverLifetimeModule sizeOverLifetime { get { Hazirla(); return new SizeOverLifetimeModule(this); } }
        public ColorOverLifetimeModule colorOverLifetime { get { Hazirla(); return new ColorOverLifetimeModule(this); } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { Hazirla(); return new VelocityOverLifetimeModule(this); } }
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime { get { Hazirla(); return new LimitVelocityOverLifetimeModule(this); } }
        public RotationOverLifetimeModule rotationOverLifetime { get { Hazirla(); return new RotationOverLifetimeModule(this); } }
        public NoiseModule noise { get { Hazirla(); return new NoiseModule(this); } }
        public CollisionModule collision { get { Hazirla(); return new CollisionModule(this); } }

        public bool isPlaying { get { Hazirla(); return calisiyor; } }
        public int particleCount { get { Hazirla(); Ayikla(); return adet; } }

        public void Play() => Play(true);
        /// <summary>
        /// The cocuk argument is ignored here and in Stop and Clear, so child systems are left
        /// alone. Unity also plays, stops or clears the children when it is true.
        /// </summary>
        public void Play(bool cocuk) { Hazirla(); calisiyor = true; }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool cocuk) => Stop(cocuk, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool cocuk, ParticleSystemStopBehavior d)
        {
            Hazirla();
            calisiyor = false;
            if (d == ParticleSystemStopBehavior.StopEmittingAndClear) Clear();
        }
        public void Clear() => Clear(true);
        public void Clear(bool cocuk) { Hazirla(); Ayikla(); adet = 0; }

        /// <summary>
        /// The lifetime comes only from startLifetime's constantMax. With TwoConstants it is always
        /// the maximum. In a curve mode it is 0 unless constantMax was set, so Emit adds nothing.
        /// Unity instead picks a random value between the two constants or evaluates the curve.
        /// </summary>
        public void Emit(int n) => Yay(n, ana.omur.constantMax);
        public void Emit(EmitParams e, int n) => Yay(n, e.OmurVar ? e.startLifetime : ana.omur.constantMax);
        void Yay(int n, float omur)
        {
            Hazirla(); Ayikla();
            n = Math.Min(n, ana.max - adet);
            if (n <= 0 || omur <= 0f) return;
            if (olum.Length < adet + n) Array.Resize(ref olum, Math.Max(adet + n, olum.Length * 2));
            float t = Time.time + omur;
            for (int i = 0; i < n; i++) olum[adet++] = t;
        }

        public struct MainModule
        {
            readonly ParticleSystem p;
            internal MainModule(ParticleSystem s) { p = s; }
            public bool loop { get => p.ana.loop; set => p.ana.loop = value; }
            public bool playOnAwake { get => p.ana.uyan; set => p.ana.uyan = value; }
            public int maxParticles { get => p.ana.max; set => p.ana.max = Math.Max(0, value); }
            public MinMaxCurve startLifetime { get => p.ana.omur; set => p.ana.omur = value; }
            public MinMaxCurve startSpeed { get => p.ana.hiz; set => p.ana.hiz = value; }
            public MinMaxCurve startSize { get => p.ana.boy; set => p.ana.boy = value; }
            public bool startRotation3D { get => p.ana.d3; set => p.ana.d3 = value; }
            public MinMaxCurve gravityModifier { get => p.ana.gravity; set => p.ana.gravity = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => p.ana.uzay; set => p.ana.uzay = value; }
            public ParticleSystemScalingMode scalingMode { get => p.ana.olcek; set => p.ana.olcek = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem p;
            internal EmissionModule(ParticleSystem s) { p = s; }
            public bool enabled { get => p.yay.ac; set => p.yay.ac = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem p;
            internal ShapeModule(ParticleSystem s) { p = s; }
            public bool enabled { get => p.sekil.ac; set => p.sekil.ac = value; }
        }

        public struct TextureSheetAnimationModule
        {
            readonly ParticleSystem p;
            internal TextureSheetAnimationModule(ParticleSystem s) { p = s; }
            public bool enabled { get => p.defter.ac; set => p.defter.ac = value; }
            public int numTilesX { get => p.defter.nx; set => p.defter.nx = value; }
            public int numTilesY { get => p.defter.ny; set => p.defter.ny = value; }
            public int cycleCount { get => p.defter.dongu; set => p.defter.dongu = value; }
            public float fps { get => p.defter.fps; set => p.defter.fps = value; }
            public ParticleSystemAnimationType animation { get => p.defter.tur; set => p.defter.tur = value; }
            public ParticleSystemAnimationTimeMode timeMode { get => p.defter.zaman; set => p.defter.zaman = value; }
            public MinMaxCurve startFrame { get => p.defter.bas; set => p.defter.bas = value; }
            public MinMaxCurve frameOverTime { get => p.defter.kare; set => p.defter.kare = value; }
        }

        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem p;
            internal SizeOverLifetimeModule(ParticleSystem s) { p = s; }
            public bool enabled { get => p.boyO.ac; set => p.boyO.ac = value; }
            public MinMaxCurve size { get => p.boyO.boy; set => p.boyO.boy = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem p;
            internal ColorOverLifetimeModule(ParticleSystem s) { p = s; }
            public bool enabled { get => p.renkO.ac; set => p.renkO.ac = value; }
            public MinMaxGradient color { get => p.renkO.renk; set => p.renkO.renk = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem p;
            internal VelocityOverLifetimeModule(ParticleSystem s) { p = s; }
            public bool enabled { get => p.hizO.ac; set => p.hizO.ac = value; }
            public ParticleSystemSimulationSpace space { get => p.hizO.uzay; set => p.hizO.uzay = value; }
            public MinMaxCurve x { get => p.hizO.x; set => p.hizO.x = value; }
            public MinMaxCurve y { get => p.hizO.y; set => p.hizO.y = value; }
            public MinMaxCurve z { get => p.hizO.z; set => p.hizO.z = value; }
        }

        public struct LimitVelocityOverLifetimeModule
        {
            readonly ParticleSystem p;
            internal LimitVelocityOverLifetimeModule(ParticleSystem s) { p = s; }
            public bool enabled { get => p.sinirO.ac; set => p.sinirO.ac = value; }
            public MinMaxCurve limit { get => p.sinirO.sinir; set => p.sinirO.sinir = value; }
            public float dampen { get => p.sinirO.sond; set => p.sinirO.sond = value; }
        }

        public struct RotationOverLifetimeModule
        {
            readonly ParticleSystem p;
            internal RotationOverLifetimeModule(ParticleSystem s) { p = s; }
            public bool enabled { get => p.donO.ac; set => p.donO.ac = value; }
            public bool separateAxes { get => p.donO.ayri; set => p.donO.ayri = value; }
            public MinMaxCurve x { get => p.donO.x; set => p.donO.x = value; }
            public MinMaxCurve y { get => p.donO.y; set => p.donO.y = value; }
            public MinMaxCurve z { get => p.donO.z; set => p.donO.z = value; }
        }

        public struct NoiseModule
        {
            readonly ParticleSystem p;
            internal NoiseModule(ParticleSystem s) { p = s; }
            public bool enabled { get => p.gurultu.ac; set => p.gurultu.ac = value; }
            public MinMaxCurve strength { get => p.gurultu.guc; set => p.gurultu.guc = value; }
            public float frequency { get => p.gurultu.frekans; set => p.gurultu.frekans = value; }
        }

        public struct CollisionModule
        {
            readonly ParticleSystem p;
            internal CollisionModule(ParticleSystem s) { p = s; }
            public bool enabled { get => p.carpisma.ac; set => p.carpisma.ac = value; }
            public ParticleSystemCollisionType type { get => p.carpisma.tur; set => p.carpisma.tur = value; }
            public ParticleSystemCollisionMode mode { get => p.carpisma.kip; set => p.carpisma.kip = value; }
            public int collidesWith { get => p.carpisma.maske; set => p.carpisma.maske = value; }
            public MinMaxCurve bounce { get => p.carpisma.sek; set => p.carpisma.sek = value; }
            public MinMaxCurve dampen { get => p.carpisma.sond; set => p.carpisma.sond = value; }
            public MinMaxCurve lifetimeLoss { get => p.carpisma.kayip; set => p.carpisma.kayip = value; }
            public ParticleSystemCollisionQuality quality { get => p.carpisma.nitelik; set => p.carpisma.nitelik = value; }
            public float radiusScale { get => p.carpisma.yaricap; set => p.carpisma.yaricap = value; }
        }
    }
}
