// Stand-in of the Unity engine (rendering): the render pipeline (UnityEngine.Rendering and .Universal: volumes, post effects, pipeline asset, camera data), written from what the game's scripts call.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// Only the constructor runs here, through Activator; Unity's CreateInstance also calls the
        /// new object's Awake and OnEnable.
        /// </summary>
        public static ScriptableObject CreateInstance(Type t) => (ScriptableObject)Activator.CreateInstance(t, true);
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum IndexFormat { UInt16, UInt32 }
    public enum ReflectionProbeMode { Baked, Realtime, Custom }
    public enum ReflectionProbeRefreshMode { OnAwake, EveryFrame, ViaScripting }
    public enum ReflectionProbeTimeSlicingMode { AllFacesAtOnce, IndividualFaces, NoTimeSlicing }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum DefaultReflectionMode { Skybox, Custom }

    [InlineArray(27)]
    struct Katsayi27 { float e; }

    /// <summary>Third-order spherical harmonics: 3 colour channels by 9 coefficients.</summary>
    public struct SphericalHarmonicsL2
    {
        Katsayi27 k;
        public float this[int renk, int katsayi]
        {
            get => k[renk * 9 + katsayi];
            set => k[renk * 9 + katsayi] = value;
        }
        public void Clear() => k = default;
        /// <summary>A directional light projected on the basis, with the engine's 16π/17 normalisation.</summary>
        public void AddDirectionalLight(Vector3 d, Color c, float guc)
        {
            const float n = 2.9567930857315701f;
            float[] f =
            {
                0.28209479177387814f, -d.y * 0.48860251190291992f, d.z * 0.48860251190291992f, -d.x * 0.48860251190291992f,
                d.x * d.y * 1.0925484305920790f, -d.y * d.z * 1.0925484305920790f, (d.z * d.z - 1f / 3f) * 0.94617469575756001f,
                -d.x * d.z * 1.0925484305920790f, (d.x * d.x - d.y * d.y) * 0.54627421529603953f
            };
            for (int i = 0; i < 9; i++)
            {
                float s = f[i] * n * guc;
                k[i] += c.r * s; k[9 + i] += c.g * s; k[18 + i] += c.b * s;
            }
        }
    }

    public abstract class VolumeParameter
    {
        public bool overrideState { get; set; }
    }
    public class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;
        public VolumeParameter() { }
        protected VolumeParameter(T v, bool ozel) { m_Value = v; overrideState = ozel; }
        public virtual T value { get => m_Value; set => m_Value = value; }
        public void Override(T v) { overrideState = true; value = v; }
    }
    public class FloatParameter : VolumeParameter<float> { public FloatParameter(float v, bool ozel = false) : base(v, ozel) { } }
    public class MinFloatParameter : FloatParameter
    {
        public float min;
        public MinFloatParameter(float v, float min, bool ozel = false) : base(v, ozel) { this.min = min; }
        public override float value { get => m_Value; set => m_Value = Mathf.Max(value, min); }
    }
    public class ClampedFloatParameter : FloatParameter
    {
        public float min, max;
        public ClampedFloatParameter(float v, float min, float max, bool ozel = false) : base(v, ozel) { this.min = min; this.max = max; }
        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }
    public class BoolParameter : VolumeParameter<bool> { public BoolParameter(bool v, bool ozel = false) : base(v, ozel) { } }
    public class IntParameter : VolumeParameter<int> { public IntParameter(int v, bool ozel = false) : base(v, ozel) { } }
    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color v, bool ozel = false) : base(v, ozel) { }
        public ColorParameter(Color v, bool hdr, bool alfa, bool damla, bool ozel = false) : base(v, ozel) { }
    }
    public class Vector2Parameter : VolumeParameter<Vector2> { public Vector2Parameter(Vector2 v, bool ozel = false) : base(v, ozel) { } }
    public class Vector4Parameter : VolumeParameter<Vector4> { public Vector4Parameter(Vector4 v, bool ozel = false) : base(v, ozel) { } }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
        /// <summary>Every parameter field of the component, in declaration order.</summary>
        public IReadOnlyList<VolumeParameter> parameters
        {
            get
            {
                var l = new List<VolumeParameter>();
                foreach (var f in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (f.GetValue(this) is VolumeParameter p) l.Add(p);
                return l;
            }
        }
        public void SetAllOverridesTo(bool d) { foreach (var p in parameters) p.overrideState = d; }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();
        public T Add<T>(bool ozel = false) where T : VolumeComponent
        {
            if (Has<T>()) throw new InvalidOperationException("Component already exists in the volume");
            var c = CreateInstance<T>();
            c.name = typeof(T).Name;
            c.SetAllOverridesTo(ozel);
            components.Add(c);
            return c;
        }
        public bool Has<T>() where T : VolumeComponent => components.Exists(c => c is T);
        public bool TryGet<T>(out T c) where T : VolumeComponent
        {
            c = (T)components.Find(x => x is T);
            return c != null;
        }
    }

    public class Volume : MonoBehaviour
    {
        /// <summary>
        /// Nothing here blends volumes into the camera's settings, so isGlobal, priority and weight
        /// are only stored; in Unity the volume system mixes profiles by these values.
        /// </summary>
        public bool isGlobal = true;
        public float priority, weight = 1f;
        public VolumeProfile sharedProfile;
        public VolumeProfile profile
        {
            // Reading profile returns sharedProfile itself, creating an empty one only when none
            // is set. Unity instead makes a private copy of sharedProfile on first read, so here
            // changes made through profile also reach every other Volume sharing that profile.
            get { if (sharedProfile == null) sharedProfile = ScriptableObject.CreateInstance<VolumeProfile>(); return sharedProfile; }
            set => sharedProfile = value;
        }
    }

    public abstract class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        /// <summary>
        /// This is always a URP asset and never null; in Unity it is the asset chosen in the
        /// graphics and quality settings, and null under the built-in pipeline.
        /// </summary>
        static RenderPipelineAsset boru = Universal.UniversalRenderPipelineAsset.Varsayilan();
        /// <summary>The game runs on URP: a pipeline asset with the engine's defaults.</summary>
        public static RenderPipelineAsset currentRenderPipeline => boru;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { None, FastApproximateAntialiasing, SubpixelMorphologicalAntiAliasing, TemporalAntiAliasing }
    public enum AntialiasingQuality { Low, Medium, High }
    public enum UpscalingFilterSelection { Auto, Linear, Point, FSR, STP }
    public enum TonemappingMode { None, Neutral, ACES }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing { get; set; }
        public AntialiasingMode antialiasing { get; set; }
        public AntialiasingQuality antialiasingQuality { get; set; } = AntialiasingQuality.High;
        public bool renderShadows { get; set; } = true;
        public bool dithering { get; set; }
    }

    public abstract class ScriptableRendererFeature : ScriptableObject
    {
        bool ac = true;
        public bool isActive => ac;
        public void SetActive(bool a) => ac = a;
    }

    public abstract class ScriptableRendererData : ScriptableObject
    {
        public List<ScriptableRendererFeature> rendererFeatures { get; } = new List<ScriptableRendererFeature>();
    }

    public class UniversalRendererData : ScriptableRendererData { }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        ScriptableRendererData[] m_RendererDataList = new ScriptableRendererData[0];
        internal static UniversalRenderPipelineAsset Varsayilan()
        {
            var a = CreateInstance<UniversalRenderPipelineAsset>();
            a.name = "UniversalRenderPipelineAsset";
            var d = CreateInstance<UniversalRendererData>();
            d.name = "UniversalRendererData";
            a.m_RendererDataList = new ScriptableRendererData[] { d };
            return a;
        }
        /// <summary>
        /// These are plain stored values: Unity clamps renderScale to between 0.1 and 2 and
        /// shadowDistance to at least 0, which none of these setters do.
        /// </summary>
        public float renderScale { get; set; } = 1f;
        public UpscalingFilterSelection upscalingFilter { get; set; }
        public bool fsrOverrideSharpness { get; set; }
        public float fsrSharpness { get; set; } = 0.92f;
        public int msaaSampleCount { get; set; } = 1;
        public float shadowDistance { get; set; } = 50f;
        public int shadowCascadeCount { get; set; } = 1;
        public float cascade2Split { get; set; } = 0.25f;
        public int mainLightShadowmapResolution { get; set; } = 2048;
    }

    public sealed class TonemappingModeParameter : VolumeParameter<TonemappingMode>
    {
        public TonemappingModeParameter(TonemappingMode v, bool ozel = false) : base(v, ozel) { }
    }

    public sealed class Tonemapping : VolumeComponent
    {
        public TonemappingModeParameter mode = new TonemappingModeParameter(TonemappingMode.None);
    }
    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
        public ClampedFloatParameter contrast = new ClampedFloatParameter(0f, -100f, 100f);
        public ColorParameter colorFilter = new ColorParameter(Color.white, true, false, true);
        public ClampedFloatParameter hueShift = new ClampedFloatParameter(0f, -180f, 180f);
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
    }
    public sealed class Bloom : VolumeComponent
    {
        public MinFloatParameter threshold = new MinFloatParameter(0.9f, 0f);
        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f);
        public ClampedFloatParameter scatter = new ClampedFloatParameter(0.7f, 0f, 1f);
        public ColorParameter tint = new ColorParameter(Color.white, false, false, true);
        public BoolParameter highQualityFiltering = new BoolParameter(false);
    }
    public sealed class Vignette : VolumeComponent
    {
        public ColorParameter color = new ColorParameter(Color.black, false, false, true);
        public Vector2Parameter center = new Vector2Parameter(new Vector2(0.5f, 0.5f));
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
        public ClampedFloatParameter smoothness = new ClampedFloatParameter(0.2f, 0.01f, 1f);
        public BoolParameter rounded = new BoolParameter(false);
    }
    public sealed class WhiteBalance : VolumeComponent
    {
        public ClampedFloatParameter temperature = new ClampedFloatParameter(0f, -100f, 100f);
        public ClampedFloatParameter tint = new ClampedFloatParameter(0f, -100f, 100f);
    }
    public sealed class LiftGammaGain : VolumeComponent
    {
        public Vector4Parameter lift = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
        public Vector4Parameter gamma = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
        public Vector4Parameter gain = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
    }
}
