// Stand-in of the Unity engine (UI): RectTransform layout, Canvas, CanvasGroup, Sprite, Font, written from what the game's scripts call.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum SpriteMeshType { FullRect, Tight }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    /// <summary>Layout rectangle: anchoredPosition is kept, localPosition follows from the parent's rect.</summary>
    public sealed class RectTransform : Transform
    {
        internal Vector2 amin = new Vector2(.5f, .5f), amax = new Vector2(.5f, .5f), ap, sd = new Vector2(100f, 100f), pv = new Vector2(.5f, .5f);
        Vector2 yaz; // the localPosition last set by layout; a different one was set from outside

        public Vector2 anchorMin { get => amin; set { Al(); amin = value; Yaz(); } }
        public Vector2 anchorMax { get => amax; set { Al(); amax = value; Yaz(); } }
        public Vector2 pivot { get => pv; set { Al(); pv = value; Yaz(); } }
        public Vector2 sizeDelta { get => sd; set { Al(); sd = value; Yaz(); } }
        public Vector2 anchoredPosition
        {
            get { Al(); return ap; }
            set { Al(); ap = value; Yerles(UstRect()); }
        }
        public Vector2 offsetMin
        {
            get { Al(); return ap - sd * pv; }
            set { Al(); Vector2 f = value - (ap - sd * pv); sd -= f; ap += f * (Vector2.one - pv); Yaz(); }
        }
        public Vector2 offsetMax
        {
            get { Al(); return ap + sd * (Vector2.one - pv); }
            set { Al(); Vector2 f = value - (ap + sd * (Vector2.one - pv)); sd += f; ap += f * pv; Yaz(); }
        }
        public Rect rect { get { KokTuval()?.Surt(); return Boyut(UstRect()); } }

        public void GetWorldCorners(Vector3[] k)
        {
            var zincir = new List<Transform>();
            for (Transform t = this; t != null; t = t.parent) zincir.Add(t);
            for (int i = zincir.Count - 1; i >= 0; i--)
                if (zincir[i] is RectTransform r) { var c = r.KokTuval(); if (c != null) c.Surt(); else r.Yerles(r.UstRect()); }
            Rect d = rect;
            k[0] = TransformPoint(new Vector3(d.x, d.y, 0f));
            k[1] = TransformPoint(new Vector3(d.x, d.y + d.height, 0f));
            k[2] = TransformPoint(new Vector3(d.x + d.width, d.y + d.height, 0f));
            k[3] = TransformPoint(new Vector3(d.x + d.width, d.y, 0f));
        }

        Canvas KokTuval()
        {
            var c = gameObject?.GetComponent<Canvas>();
            return c != null && c.Kok ? c : null;
        }
        Rect UstRect()
        {
            var u = parent;
            if (u is RectTransform r) return r.rect;
            var c = u?.gameObject.GetComponent<Canvas>();
            return c != null && c.Kok ? c.RT().rect : default;
        }
        internal Rect Boyut(Rect u)
        {
            Vector2 b = new Vector2(u.width, u.height) * (amax - amin) + sd;
            return new Rect(-pv.x * b.x, -pv.y * b.y, b.x, b.y);
        }
        Vector2 Capa(Rect u) => new Vector2(u.x, u.y) + new Vector2(u.width, u.height) * (amin + (amax - amin) * pv);
        /// <summary>Takes a localPosition set from outside (position, SetParent keeping the world place) into anchoredPosition.</summary>
        void Al()
        {
            var l = localPosition;
            if (l.x != yaz.x || l.y != yaz.y) { ap = (Vector2)l - Capa(UstRect()); yaz = l; }
        }
        internal void Yerles(Rect u)
        {
            var l = localPosition;
            if (l.x != yaz.x || l.y != yaz.y) ap = (Vector2)l - Capa(u);
            yaz = Capa(u) + ap;
            localPosition = new Vector3(yaz.x, yaz.y, l.z);
        }
        internal void Kok(Vector2 boy, float s)
        {
            amin = amax = Vector2.zero; pv = new Vector2(.5f, .5f); sd = boy / s;
            ap = yaz = new Vector2(boy.x * .5f, boy.y * .5f);
            localPosition = new Vector3(yaz.x, yaz.y, localPosition.z);
            localScale = new Vector3(s, s, s);
        }
        /// <summary>Places this rect and everything under it after its rect changed.</summary>
        void Yaz()
        {
            var c = KokTuval();
            if (c != null) { c.Tazele(); return; }
            var u = UstRect();
            Yerles(u);
            var b = Boyut(u);
            foreach (var t in cocuklar.ToArray()) Agac(t, b);
        }
        internal static void Agac(Transform t, Rect u)
        {
            Rect b = default;
            if (t is RectTransform r) { r.Yerles(u); b = r.Boyut(u); }
            foreach (var c in t.cocuklar.ToArray()) Agac(c, b);
        }
    }

    public sealed class Canvas : Behaviour
    {
        static readonly List<Canvas> hepsi = new List<Canvas>();
        static Canvas() { Motor.KareBasi += Kare; }
        public Canvas() { hepsi.Add(this); }

        float olcek = 1f;
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public float scaleFactor
        {
            get => olcek;
            set { if (olcek == value) return; olcek = value; if (Kok) Tazele(); }
        }

        internal bool Kok
        {
            get
            {
                if (go == null || yok || renderMode == RenderMode.WorldSpace) return false;
                for (var t = transform.parent; t != null; t = t.parent) if (t.gameObject.GetComponent<Canvas>() != null) return false;
                return true;
            }
        }
        internal RectTransform RT() => transform as RectTransform ?? go.AddComponent<RectTransform>();
        /// <summary>A root canvas covers the screen: its size is the screen's divided by scaleFactor.</summary>
        internal void Surt() => RT().Kok(new Vector2(Screen.width, Screen.height), Math.Max(olcek, 1e-4f));
        internal void Tazele()
        {
            Surt();
            var r = RT();
            var b = r.rect;
            foreach (var t in r.cocuklar.ToArray()) RectTransform.Agac(t, b);
        }
        static void Kare()
        {
            hepsi.RemoveAll(c => c.yok || c.go == null || c.go.yok);
            foreach (var c in hepsi.ToArray()) if (c.Kok) c.Tazele();
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class Sprite : Object
    {
        internal Texture2D doku;
        internal Rect alan;
        internal Vector2 merkez;
        internal float ppu;
        Vector4 kenar;
        public Vector4 border => kenar;
        /// <summary>
        /// The extrude and mesh type arguments are dropped here, since no sprite mesh is built;
        /// Unity uses both to generate the sprite's geometry.
        /// </summary>
        public static Sprite Create(Texture2D t, Rect r, Vector2 p, float ppu, uint ek, SpriteMeshType m, Vector4 kenar)
            => new Sprite { doku = t, alan = r, merkez = p, ppu = ppu, kenar = kenar };
    }

    public sealed class Font : Object { }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }
}
