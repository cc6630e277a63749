// Stand-in of the Unity engine (UI): uGUI graphics, buttons, input fields, canvas scaler, events, written from what the game's scripts call.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> dinle = new List<UnityAction>();
        public void AddListener(UnityAction a) => dinle.Add(a);
        public void Invoke() { foreach (var a in dinle.ToArray()) a(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> dinle = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> a) => dinle.Add(a);
        public void Invoke(T0 arg0) { foreach (var a in dinle.ToArray()) a(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        /// <summary>UI parts live on a RectTransform (Unity's RequireComponent).</summary>
        internal virtual bool Dik => true;
        protected virtual void Awake() { if (Dik && !(transform is RectTransform)) gameObject.AddComponent<RectTransform>(); }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour { internal override bool Dik => false; }
    public abstract class BaseInputModule : UIBehaviour { internal override bool Dik => false; }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule { }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform ?? gameObject.AddComponent<RectTransform>();
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        static readonly Regex etiket = new Regex("<[^<>]*>");
        string yazi = "";
        public virtual string text { get => yazi; set => yazi = value ?? ""; }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public float lineSpacing { get; set; } = 1f;
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        /// <summary>An estimate: half the font size per character of the longest line.</summary>
        public virtual float preferredWidth
        {
            get
            {
                string s = supportRichText ? etiket.Replace(yazi, "") : yazi;
                int n = 0;
                foreach (var l in s.Split('\n')) n = Math.Max(n, l.TrimEnd('\r').Length);
                return 0.5f * fontSize * n;
            }
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    public struct ColorBlock
    {
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = new ColorBlock
        {
            highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f), pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f),
            selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f), colorMultiplier = 1f, fadeDuration = 0.1f
        };
        public Graphic targetGraphic { get; set; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        string yazi = "";
        Text gorsel;
        Graphic ipucu;
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public string text { get => yazi; set { yazi = value ?? ""; Goster(); } }
        public Text textComponent { get => gorsel; set { gorsel = value; Goster(); } }
        public Graphic placeholder { get => ipucu; set { ipucu = value; Goster(); } }
        /// <summary>Shows the text in its Text, and the placeholder only while the text is empty.</summary>
        void Goster()
        {
            if (gorsel) gorsel.text = yazi;
            if (ipucu) ipucu.enabled = yazi.Length == 0;
        }
    }

    public class VertexHelper
    {
        readonly List<UIVertex> kose = new List<UIVertex>();
        public void Clear() => kose.Clear();
        public void GetUIVertexStream(List<UIVertex> l) { l.Clear(); l.AddRange(kose); }
        public void AddUIVertexTriangleStream(List<UIVertex> l) => kose.AddRange(l);
    }

    /// <summary>Nothing is drawn, so no mesh is built and ModifyMesh is not called.</summary>
    public abstract class BaseMeshEffect : UIBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
        /// <summary>
        /// Leaves the vertices as they are. Unity's Shadow adds a copy of each vertex, shifted by
        /// effectDistance and tinted with effectColor.
        /// </summary>
        public override void ModifyMesh(VertexHelper vh) { }
    }

    /// <summary>
    /// Inherits the empty ModifyMesh. Unity's Outline adds four shifted copies instead of one.
    /// </summary>
    public class Outline : Shadow { }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        ScaleMode kip;
        ScreenMatchMode es;
        Vector2 ref_ = new Vector2(800f, 600f);
        float oran;
        public ScaleMode uiScaleMode { get => kip; set { kip = value; Uygula(); } }
        public Vector2 referenceResolution { get => ref_; set { ref_ = value; Uygula(); } }
        public ScreenMatchMode screenMatchMode { get => es; set { es = value; Uygula(); } }
        public float matchWidthOrHeight { get => oran; set { oran = value; Uygula(); } }

        void OnEnable() => Uygula();
        void Update() => Uygula();
        void OnDisable() { var c = GetComponent<Canvas>(); if (c) c.scaleFactor = 1f; }

        /// <summary>Sets the canvas's scaleFactor from the screen size, as Unity's CanvasScaler does.</summary>
        void Uygula()
        {
            if (!isActiveAndEnabled) return;
            var c = GetComponent<Canvas>();
            if (!c || !c.Kok) return;
            // ConstantPixelSize and ConstantPhysicalSize both leave the factor at 1. Unity uses
            // the scaler's scaleFactor for the first and the screen DPI for the second.
            float s = 1f;
            if (kip == ScaleMode.ScaleWithScreenSize && ref_.x > 0f && ref_.y > 0f)
            {
                double w = Screen.width / (double)ref_.x, h = Screen.height / (double)ref_.y;
                s = es switch
                {
                    ScreenMatchMode.Expand => (float)Math.Min(w, h),
                    ScreenMatchMode.Shrink => (float)Math.Max(w, h),
                    _ => (float)Math.Pow(2, Math.Log2(w) + (Math.Log2(h) - Math.Log2(w)) * Mathf.Clamp01(oran)),
                };
            }
            c.scaleFactor = s;
        }
    }

    public class GraphicRaycaster : UIBehaviour { }
}
