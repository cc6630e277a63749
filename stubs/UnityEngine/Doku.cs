// Stand-in of the Unity engine (rendering): textures, render textures and screenshots, written from what the game's scripts call.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's textures and screen capture in memory. Texture2D keeps its pixels in a
    /// bottom-row-first Color32 array, which SetPixel, raw loading and image decoding fill and
    /// which PNG and JPEG encoding read. Screenshots come out as blank images.
    /// </summary>
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
        BC7 = 25, R8 = 63, RG16 = 62
    }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11, DefaultHDR = 9, R8 = 16 }

    public class Texture : Object
    {
        internal int en, boy;
        public virtual int width { get => en; set => en = value; }
        public virtual int height { get => boy; set => boy = value; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        public virtual bool isReadable => false;
    }

    /// <summary>A texture whose pixels are kept in a Color32 array, row 0 at the bottom as in the engine.</summary>
    public class Texture2D : Texture
    {
        internal Color32[] px;
        bool okunur = true;
        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; } = 1;

        public Texture2D(int w, int h) : this(w, h, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int w, int h, TextureFormat f, bool mip) : this(w, h, f, mip, false) { }
        public Texture2D(int w, int h, TextureFormat f, bool mip, bool dogrusal)
        {
            en = Math.Max(1, w); boy = Math.Max(1, h); format = f;
            px = new Color32[en * boy];
            if (mip) { int m = 1; for (int s = Math.Max(en, boy); s > 1; s >>= 1) m++; mipmapCount = m; }
        }
        internal override Object Klon()
        {
            var k = (Texture2D)base.Klon();
            k.px = (Color32[])px.Clone();
            return k;
        }

        public override bool isReadable => okunur;
        void Oku() { if (!okunur) throw new InvalidOperationException("Texture '" + name + "' is not readable."); }

        /// <summary>
        /// Coordinates outside the texture are dropped here, whereas Unity clamps or repeats them
        /// according to the wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color c)
        {
            if (x < 0 || y < 0 || x >= en || y >= boy) return;
            px[y * en + x] = c;
        }
        int Kenar(int i, int n)
        {
            if (wrapMode == TextureWrapMode.Repeat) { i %= n; return i < 0 ? i + n : i; }
            return i < 0 ? 0 : i >= n ? n - 1 : i;
        }
        public Color GetPixelBilinear(float u, float v)
        {
            Oku();
            float x = u * en - 0.5f, y = v * boy - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color a = px[Kenar(y0, boy) * en + Kenar(x0, en)], b = px[Kenar(y0, boy) * en + Kenar(x0 + 1, en)];
            Color c = px[Kenar(y0 + 1, boy) * en + Kenar(x0, en)], d = px[Kenar(y0 + 1, boy) * en + Kenar(x0 + 1, en)];
            return Color.Lerp(Color.Lerp(a, b, fx), Color.Lerp(c, d, fx), fy);
        }
        public void SetPixels(Color[] c)
        {
            if (c.Length < px.Length) throw new ArgumentException("SetPixels: array too small");
            for (int i = 0; i < px.Length; i++) px[i] = c[i];
        }
        public void SetPixels32(Color32[] c)
        {
            if (c.Length < px.Length) throw new ArgumentException("SetPixels32: array too small");
            Array.Copy(c, px, px.Length);
        }
        public Color32[] GetPixels32() { Oku(); return (Color32[])px.Clone(); }

        /// <summary>Raw bytes in the texture's format (1-byte R8/Alpha8, 3-byte RGB24, 4-byte RGBA32/ARGB32/BGRA32).</summary>
        public void LoadRawTextureData(byte[] d)
        {
            int b = format switch { TextureFormat.R8 or TextureFormat.Alpha8 => 1, TextureFormat.RGB24 => 3, _ => 4 };
            if (d.Length < px.Length * b) throw new InvalidOperationException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < px.Length; i++)
            {
                int k = i * b;
                px[i] = format switch
                {
                    TextureFormat.R8 => new Color32(d[k], 0, 0, 255),
                    TextureFormat.Alpha8 => new Color32(255, 255, 255, d[k]),
                    TextureFormat.RGB24 => new Color32(d[k], d[k + 1], d[k + 2], 255),
                    TextureFormat.ARGB32 => new Color32(d[k + 1], d[k + 2], d[k + 3], d[k]),
                    TextureFormat.BGRA32 => new Color32(d[k + 2], d[k + 1], d[k], d[k + 3]),
                    _ => new Color32(d[k], d[k + 1], d[k + 2], d[k + 3])
                };
            }
        }
        public void Apply() => Apply(true, false);
        public void Apply(bool mip) => Apply(mip, false);
        /// <summary>
        /// Uploads nothing and builds no mip levels. Only releasing the data changes state, by
        /// making the texture unreadable.
        /// </summary>
        public void Apply(bool mip, bool birak) { if (birak) okunur = false; }

        /// <summary>Rows top first, 4 bytes a pixel, as the encoders take them.</summary>
        byte[] Bayt()
        {
            var b = new byte[px.Length * 4];
            for (int y = 0; y < boy; y++)
            {
                int s = (boy - 1 - y) * en * 4;
                for (int x = 0; x < en; x++)
                {
                    var c = px[y * en + x]; int k = s + x * 4;
                    b[k] = c.r; b[k + 1] = c.g; b[k + 2] = c.b; b[k + 3] = c.a;
                }
            }
            return b;
        }
        // Tek renkli dokuların (boş ekran görüntüleri) kodlaması boyut, renk ve kaliteye göre saklanır
        static readonly Dictionary<(int, int, int, uint, int), byte[]> tekKod = new Dictionary<(int, int, int, uint, int), byte[]>();
        byte[] Kodla(int tur, int kalite)
        {
            Oku();
            var c = px[0];
            bool tek = true;
            for (int i = 1; i < px.Length && tek; i++) tek = px[i].r == c.r && px[i].g == c.g && px[i].b == c.b && px[i].a == c.a;
            var k = (tur, en, boy, (uint)(c.r | c.g << 8 | c.b << 16 | c.a << 24), kalite);
            if (tek && tekKod.TryGetValue(k, out var h)) return (byte[])h.Clone();
            using var m = new MemoryStream();
            var w = new StbImageWriteSharp.ImageWriter();
            if (tur == 0) w.WritePng(Bayt(), en, boy, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, m);
            else w.WriteJpg(Bayt(), en, boy, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, m, kalite);
            var b = m.ToArray();
            if (tek) { if (tekKod.Count > 16) tekKod.Clear(); tekKod[k] = (byte[])b.Clone(); }
            return b;
        }
        public byte[] EncodeToPNG() => Kodla(0, 0);
        public byte[] EncodeToJPG() => EncodeToJPG(75);
        public byte[] EncodeToJPG(int kalite) => Kodla(1, Math.Clamp(kalite, 1, 100));
        /// <summary>Decodes a PNG or JPEG into this texture, resizing it; false when the data is no image.</summary>
        public bool LoadImage(byte[] d) => LoadImage(d, false);
        /// <summary>
        /// Decoding goes through StbImageSharp, so formats such as BMP or TGA load as well, where
        /// Unity takes only PNG and JPEG.
        /// </summary>
        public bool LoadImage(byte[] d, bool birak)
        {
            StbImageSharp.ImageResult r;
            try { r = StbImageSharp.ImageResult.FromMemory(d, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (r == null || r.Data == null) return false;
            en = r.Width; boy = r.Height; px = new Color32[en * boy];
            for (int y = 0; y < boy; y++)
            {
                int s = (boy - 1 - y) * en * 4;
                for (int x = 0; x < en; x++) { int k = s + x * 4; px[y * en + x] = new Color32(r.Data[k], r.Data[k + 1], r.Data[k + 2], r.Data[k + 3]); }
            }
            format = TextureFormat.RGBA32;
            okunur = !birak;
            return true;
        }
    }

    public class Texture3D : Texture
    {
        Color32[] px;
        bool okunur = true;
        public int depth { get; }
        public TextureFormat format { get; }
        public Texture3D(int w, int h, int d, TextureFormat f, bool mip)
        {
            en = w; boy = h; depth = d; format = f;
            px = new Color32[w * h * d];
        }
        internal override Object Klon() { var k = (Texture3D)base.Klon(); if (px != null) k.px = (Color32[])px.Clone(); return k; }
        public override bool isReadable => okunur;
        public void SetPixels(Color[] c) { for (int i = 0; i < px.Length && i < c.Length; i++) px[i] = c[i]; }
        public void Apply(bool mip, bool birak) { if (birak) { okunur = false; px = new Color32[0]; } }
    }

    public class RenderTexture : Texture
    {
        bool var;
        public static RenderTexture active { get; set; }
        public RenderTextureFormat format { get; set; }
        public int depth { get; set; }
        public RenderTexture(int w, int h, int d) : this(w, h, d, RenderTextureFormat.Default) { }
        public RenderTexture(int w, int h, int d, RenderTextureFormat f) { en = w; boy = h; depth = d; format = f; }
        public bool Create() => var = true;
        public void Release() => var = false;
    }

    /// <summary>Screenshots are blank images of the screen's size (times superSize).</summary>
    public static class ScreenCapture
    {
        static readonly List<(string yol, int w, int h)> bekleyen = new List<(string, int, int)>();
        static ScreenCapture() => Motor.KareSonu += Yaz;

        public static void CaptureScreenshot(string yol) => CaptureScreenshot(yol, 1);
        public static void CaptureScreenshot(string yol, int kat)
        {
            kat = Math.Max(1, kat);
            bekleyen.Add((yol, Screen.width * kat, Screen.height * kat));
        }
        static void Yaz()
        {
            if (bekleyen.Count == 0) return;
            var l = bekleyen.ToArray();
            bekleyen.Clear();
            foreach (var (yol, w, h) in l)
            {
                try
                {
                    var d = Path.GetDirectoryName(Path.GetFullPath(yol));
                    if (!string.IsNullOrEmpty(d)) Directory.CreateDirectory(d);
                    File.WriteAllBytes(yol, Bos(w, h));
                }
                catch (Exception e) { Debug.LogError("CaptureScreenshot " + yol + ": " + e.Message); }
            }
        }
        static readonly Dictionary<(int, int), byte[]> png = new Dictionary<(int, int), byte[]>();
        /// <summary>An opaque black PNG (RGB), kept per size since it never changes.</summary>
        static byte[] Bos(int w, int h)
        {
            if (png.TryGetValue((w, h), out var b)) return b;
            using var m = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(new byte[w * h * 3], w, h, StbImageWriteSharp.ColorComponents.RedGreenBlue, m);
            return png[(w, h)] = m.ToArray();
        }

        public static Texture2D CaptureScreenshotAsTexture() => CaptureScreenshotAsTexture(1);
        public static Texture2D CaptureScreenshotAsTexture(int kat)
        {
            kat = Math.Max(1, kat);
            var t = new Texture2D(Screen.width * kat, Screen.height * kat, TextureFormat.RGBA32, false);
            Array.Fill(t.px, new Color32(0, 0, 0, 255));
            return t;
        }
        /// <summary>
        /// Leaves the render texture untouched, unlike Unity, which copies the screen into it.
        /// </summary>
        public static void CaptureScreenshotIntoRenderTexture(RenderTexture t) { }
    }
}
