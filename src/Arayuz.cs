/*
 * Builds a portrait screen-space overlay entirely from code and animates it each frame. It draws
 * procedural sprites cached by key, a top score and front-line panel, a side table of gift items,
 * pooled feed rows, name tags over units, a big-gift announcement panel, a short notice strip,
 * victory and round banners, a status strip and the main menu with saved settings. Kur must run
 * once to load fonts and create every element; Update returns until the canvas exists. Public
 * calls such as Satir, Destek, An, Zafer, YeniTur and Serit only set timers, queues and texts, and
 * Update turns those into fades, scales and positions using unscaled time. Profile photos come
 * through the server's /img bridge, are cropped round, and are cached in yuzler up to 80 entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.InputSystem.UI;
using UnityEngine.InputSystem;

// Kök Arayüz — izleyici akışı, etiketler, zafer ekranı, menü, duyuru panosu.
public class Arayuz : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the latest instance; other code reaches the UI through this field.
    /// </summary>
    public static Arayuz I;
    /// <summary>
    /// When set, Satir, Destek and An return at once, AnKare keeps the notice strip hidden, and the
    /// DEMO label stays off.
    /// </summary>
    public static bool sade; // sahne önizlemesi — hiçbir arayüz çıkmaz
    /// <summary>
    /// Only hides the DEMO label; every other element behaves as usual.
    /// </summary>
    public static bool reklam; // tanıtım görüntüsü — DEMO etiketi çıkmaz
    private Font kalin, yari;

    /// <summary>
    /// kok is the canvas rect. oyun is a full-stretch child holding the in-game elements, and
    /// Update deactivates it while the menu is open.
    /// </summary>
    private RectTransform kok, oyun;
    public Canvas tuval;
    private RectTransform ustPanel;
    private GameObject demoYazi, seritO;
    private Text seritY;
    /// <summary>
    /// Remaining seconds for the status strip. Serit sets it to 3, 4 or 1e9, so some states stay up
    /// until the next call.
    /// </summary>
    private float seritT;
    private CanvasGroup seritG;
    private GameObject surumDugme;
    private Text skorM, skorK, sahaM, sahaK, yedM, yedK, turYazi;
    private Image cubukM, cubukK, parilti;
    private RawImage okM, okK;
    private RectTransform cizgi;
    /// <summary>
    /// Running time that scrolls the arrow textures inside both team bars.
    /// </summary>
    private float okT;
    public CanvasGroup kenarGrup;
    /// <summary>
    /// Mode of the how-to-play table: 0, 1 or 2, labelled KAPALI, KISA and SABİT in the menu. Mode
    /// 2 keeps the table visible; mode 1 shows it only while kenarT is positive.
    /// </summary>
    public int kenarKip;
    /// <summary>
    /// Countdown for the table in mode 1. TabloGoster only lengthens it, and Update lowers it every
    /// frame.
    /// </summary>
    private float kenarT;
    /// <summary>
    /// Index of the feed row used most recently. Yeni advances it and Update walks backwards from
    /// it.
    /// </summary>
    private int satirI;
    private RectTransform ipucuR;
    private CanvasGroup ipucuG;
    private CanvasScaler olcekci;
    private RectTransform zaferP, zaferSol, zaferSag;
    private Text zaferY, zaferA, zaferO;
    private GameObject zaferOk;
    private CanvasGroup zaferG;
    private Image zaferS;
    /// <summary>
    /// Victory band countdown. Zafer sets it to 7.2 and YeniTur clears it. While it is positive the
    /// table hides and the top panel stays expanded.
    /// </summary>
    private float zaferT;
    private GameObject menu;
    private InputField kodAlan;
    private Text menuDurum, yonerge;
    private CanvasGroup yonergeG;
    private RectTransform duyuru;
    private CanvasGroup duyuruG;
    private Text duyuruAd, duyuruYazi;
    private RawImage duyuruResim;
    private Image duyuruPlaka;
    /// <summary>
    /// Announcement countdown. It keeps falling below zero: the next queued item starts at -0.25,
    /// and Kapali and the join hint treat the panel as gone only below -0.3.
    /// </summary>
    private float duyuruT;
    private RawImage duyuruYuz;
    private RectTransform turP;
    private CanvasGroup turG;
    private Text turB, turAlt;
    /// <summary>
    /// Round or greeting banner countdown. Selam will not overwrite the banner while this or the
    /// victory timer is positive.
    /// </summary>
    private float turT;
    /// <summary>
    /// Arrow texture shared by both bars and built once by OkDoku.
    /// </summary>
    private static Texture2D okD;
    /// <summary>
    /// Number of photo downloads in flight. Yuz refuses new ones when more than 4 are already
    /// running, so at most 5 run together.
    /// </summary>
    private int yuzInen;
    private RectTransform anP;
    private CanvasGroup anG;
    private Text anY;
    private RawImage anYuz;
    private Image anSerit, anZemin;
    private GameObject menuKarart;

    /// <summary>
    /// Smoothed fraction of the 880-px bar given to the blue side; 0.5 means an even split.
    /// </summary>
    float cubuk = 0.5f;
    /// <summary>
    /// Starts at -1 so the first score written in Update does not trigger the pop animation.
    /// </summary>
    int[] skorEski = { -1, -1 };
    /// <summary>
    /// Per-team score pop amount, set to 1 on a change and decayed to 0 in Update.
    /// </summary>
    float[] skorZ = new float[2];
    readonly List<Oge> ogeler = new List<Oge>();
    readonly List<SatirO> satirlar = new List<SatirO>();
    readonly List<Etiket> etiketler = new List<Etiket>();
    /// <summary>
    /// Starts true, so the menu is the first thing shown and Update skips all game UI until it
    /// closes.
    /// </summary>
    public bool menuAcik = true;
    float yonergeT = 18;
    /// <summary>
    /// Pending big-gift announcements. Destek stops adding once six are waiting, so extra gifts
    /// beyond that are not announced.
    /// </summary>
    readonly Queue<DuyuruB> duyuruSira = new Queue<DuyuruB>();
    /// <summary>
    /// Photo URL to round texture. A key holding null means the download is still running, and a
    /// missing key means it was never requested or it failed.
    /// </summary>
    readonly Dictionary<string, Texture2D> yuzler = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Insertion order of finished photos, used to evict the oldest once more than 80 are cached.
    /// </summary>
    readonly Queue<string> yuzSira = new Queue<string>();
    /// <summary>
    /// Pending notices. Index 0 is shown next, and An and AnKare trim the list to two entries.
    /// </summary>
    readonly List<AnS> anSira = new List<AnS>();
    /// <summary>
    /// Time each name was last shown, used to ignore the same name for 40 seconds.
    /// </summary>
    readonly Dictionary<string, float> anSon = new Dictionary<string, float>();
    /// <summary>
    /// anT starts far in the past so the first notice can show at once. panoT counts down to the
    /// first highlights notice, then restarts at 180.
    /// </summary>
    float anT = -99, panoT = 150;

    static readonly Color MAVI = new Color(0.18f, 0.5f, 1f), KIRMIZI = new Color(1f, 0.27f, 0.2f);
    static readonly Color ALTIN = new Color(1f, 0.84f, 0.48f);
    /// <summary>
    /// Team colours by index: 0 is blue, 1 is red. TAKIMK holds darker shades of the same order for
    /// gradients.
    /// </summary>
    static readonly Color[] TAKIM = { MAVI, KIRMIZI };
    static readonly Color[] TAKIMK = { new Color(0.030f, 0.140f, 0.420f), new Color(0.400f, 0.035f, 0.020f) };
    /// <summary>
    /// Sprite cache shared by all instances, keyed by the names passed to Al.
    /// </summary>
    static readonly Dictionary<string, Sprite> S = new Dictionary<string, Sprite>();
    /// <summary>
    /// Anchor points: UST is the top centre of the parent and ORT its centre.
    /// </summary>
    static readonly Vector2 UST = new Vector2(0.5f, 1f), ORT = new Vector2(0.5f, 0.5f);

    void Awake() { I = this; }

    // ---------------- Ortak parlak 3D görünüm için prosedürel spritelar ----------------
    static Sprite Ciz(int w, int h, Func<float, float, Color> f, Vector4 kenar)
    {
        // Builds a mipmapped texture with clamped wrap, so sliced edges do not pick up pixels from
        // the opposite side.
        var t = new Texture2D(w, h, TextureFormat.RGBA32, true);
        t.wrapMode = TextureWrapMode.Clamp;
        t.filterMode = FilterMode.Trilinear;
        var px = new Color[w * h];
        // Each pixel averages a 3×3 grid of samples, which smooths the edge of every shape f
        // describes.
        int n = 3;
        for (int y = 0; y < h; y++) for (int x = 0; x < w; x++)
        {
            // yumuşak kenar için 3×3 örnek ortalaması
            var s = Color.clear; float alfa = 0f;
            for (int j = 0; j < n * n; j++)
            {
                // The sub-sample offsets are (k+0.5)/3, i.e. 1/6, 1/2 and 5/6 of a pixel along
                // each axis.
                var c = f(x + (j % n + 0.5f) / n, y + (j / n + 0.5f) / n);
                // Colour is accumulated weighted by alpha, so transparent samples do not darken
                // the colour of a half-covered edge pixel.
                s.r += c.r * c.a; s.g += c.g * c.a; s.b += c.b * c.a; alfa += c.a;
            }
            // When all nine samples are transparent the colour stays clear rather than dividing by
            // zero.
            if (alfa > 0) { s.r /= alfa; s.g /= alfa; s.b /= alfa; }
            // Alpha is the mean coverage. For example, a pixel with 6 of 9 samples inside an
            // opaque shape gets alpha 0.67 and the full inside colour.
            s.a = alfa / (n * n); px[y * w + x] = s;
        }
        t.SetPixels(px); t.Apply(true);
        // The pivot is centred, with 100 pixels per unit and a FullRect mesh. kenar is the
        // nine-slice border in pixels, and zero means not sliced.
        return Sprite.Create(t, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, kenar);
    }
    static float KutuSdf(float x, float y, float bx, float by, float r)
    {
        // Signed distance to a rounded box of half-size bx by by with corner radius r: negative
        // inside, positive outside. At the centre with bx=by=31 and r=16, dx=dy=-15 and the result
        // is -15+0-16=-31, the distance to the nearest side.
        float dx = Mathf.Abs(x) - bx + r, dy = Mathf.Abs(y) - by + r;
        return Mathf.Min(Mathf.Max(dx, dy), 0f) + new Vector2(Mathf.Max(dx, 0), Mathf.Max(dy, 0)).magnitude - r;
    }
    /// <summary>
    /// Grey of brightness v with alpha a.
    /// </summary>
    static Color G(float v, float a = 1f) { return new Color(v, v, v, a); }

    static Sprite Al(string ad, Func<Sprite> y)
    {
        // Builds a sprite on first request, or again when the cached one has been destroyed
        // (Unity's null check), and stores it under ad.
        if (!S.TryGetValue(ad, out var s) || !s) S[ad] = s = y();
        return s;
    }
    static Sprite Yuv() // yuvarlatılmış dikdörtgen — 9 dilimli spritelar için
    {
        // A 64-px rounded square with radius 16 and a one-pixel margin; the 24-px border lets it
        // stretch to any size as a nine-slice.
        return Al("yuv", () => Ciz(64, 64, (x, y) => KutuSdf(x - 32, y - 32, 31, 31, 16) < 0 ? G(1, 1) : G(1, 0), new Vector4(24, 24, 24, 24)));
    }
    static Sprite Levha() // camsı üst plaka — üstü aydınlık, altı derin
    {
        return Al("levha", () => Ciz(96, 96, (x, y) =>
        {
            // Glass plate: transparent outside the rounded box, and the 2.2-px rim is white with
            // alpha rising from 0.2 at the bottom to 0.75 at the top.
            float d = KutuSdf(x - 48, y - 48, 47, 47, 14); if (d > 0) return G(1, 0);
            float v = y / 96f; // 0 alt — 1 üst
            // kenar vurgusu
            if (d > -2.2f) return new Color(1, 1, 1, 0.2f + 0.55f * v);
            // The interior brightens from 0.030 to 0.085 toward the top, and blue is scaled most,
            // giving a cool tint at alpha 0.8.
            float g = Mathf.Lerp(0.030f, 0.085f, v); return new Color(g, g * 1.12f, g * 1.30f, 0.80f);
        }, new Vector4(26, 26, 26, 26)));
    }
    static Sprite Egik(int yon) // yan açılı plaka — kenarları eğik
    {
        // The cache key includes yon, so the two lean directions are separate sprites.
        return Al("egik" + yon, () => Ciz(160, 96, (x, y) =>
        {
            // Shifting x by (y-48)*0.34*yon shears the box, so the sides slope; yon 1 and -1
            // mirror each other.
            float d = KutuSdf(x - 80 + (y - 48) * 0.34f * yon, y - 48, 62, 46, 7); if (d > 0) return G(1, 0);
            float v = y / 96f;
            // White rim; the body below is grey for tinting and darkens toward the bottom, with an
            // extra 0.9 step below 52% height.
            if (d > -2.6f) return G(1, 1);
            return G(Mathf.Lerp(0.6f, 1f, v) * (v > 0.52f ? 1 : 0.9f), 1);
        }, new Vector4(52, 12, 52, 12)));
    }
    static Sprite Cubuk() // takım alanı — yuvarlak sol ve sağ
    {
        return Al("cubuk", () => Ciz(64, 48, (x, y) =>
        {
            float d = KutuSdf(x - 32, y - 24, 31, 23, 10); if (d > 0) return G(1, 0);
            float v = y / 48f;
            // Brightness rises from 0.52 at the bottom to 0.86 at 55% height, then from 0.95 to 1
            // at the top, giving a lit upper half.
            float b = v > 0.55f ? Mathf.Lerp(0.95f, 1f, (v - 0.55f) / 0.45f) : Mathf.Lerp(0.52f, 0.86f, v / 0.55f);
            // The 2-px rim is brightened by 0.25, capped at 1.
            if (d > -2) b = Mathf.Min(1, b + 0.25f);
            return G(b, 1);
        }, new Vector4(16, 14, 16, 14)));
    }
    static Sprite Daire()
    {
        return Al("daire", () => Ciz(128, 128, (x, y) =>
        {
            // Distance from the centre of a 128-px disc.
            float d = Mathf.Sqrt((x - 64) * (x - 64) + (y - 64) * (y - 64));
            if (d > 62) return G(1, 0);
            // A thin ring between radius 58.5 and 62 is translucent white.
            if (d > 58.5f) return new Color(1, 1, 1, 0.42f);
            float v = Mathf.Clamp01(d / 58f);
            // Alpha grows with the square of the normalised radius, from 0.30 at the centre to
            // 0.62 at the ring.
            return new Color(0.020f, 0.025f, 0.035f, Mathf.Lerp(0.30f, 0.62f, v * v)); // kenara doğru koyulaşır
        }, Vector4.zero));
    }
    static Sprite Isilti()
    {
        return Al("isilti", () => Ciz(128, 128, (x, y) =>
        {
            // Radial glow: alpha (1-d)², full at the centre and zero at radius 64.
            float d = Mathf.Sqrt((x - 64) * (x - 64) + (y - 64) * (y - 64)) / 64f;
            float a = Mathf.Clamp01(1 - d);
            return G(1, a * a);
        }, Vector4.zero));
    }
    static Sprite Gecis() // yatay belirgin sınır; uçlara çözülür
    {
        // Alpha ramps from 0 to 1 over the first and last 40 pixels; for example x=20 gives 0.5.
        // The 44-px border keeps those ramps fixed while the middle stretches.
        return Al("gecis", () => Ciz(128, 8, (x, y) => G(1, Mathf.Clamp01(Mathf.Min(x, 128 - x) / 40f)),
            new Vector4(44, 0, 44, 0)));
    }
    static Sprite GecisSag() // soldan belirgin — sağa çözülür (takım şeridi arka planı)
    {
        return Al("gecissag", () => Ciz(128, 16, (x, y) =>
        {
            // Fully opaque up to x=40, then fades to zero at x=128 through smoothstep; x=84 gives
            // t=0.5 and alpha 0.5.
            float t = 1f - Mathf.Clamp01((x - 40f) / 88f);
            return G(1, t * t * (3 - 2 * t));
        }, Vector4.zero));
    }

    // --- Amblemler ---
    static Sprite Elmas() // elmas biçimli sınır işareti
    {
        return Al("elmas", () => Ciz(64, 96, (x, y) =>
        {
            // Diamond from the L1 distance: v>1 is outside, 0.8–1 is a dark outline, and the
            // inside brightens toward the top.
            float v = Mathf.Abs(x - 32) / 24f + Mathf.Abs(y - 48) / 46f;
            if (v > 1) return G(1, 0); if (v > 0.8f) return G(0.12f, 1);
            return G(Mathf.Lerp(0.8f, 1f, y / 96f), 1);
        }, Vector4.zero));
    }
    static Sprite Amblem(int t) // takım amblemi — sancak biçiminde
    {
        return Al("amblem" + t, () => Ciz(128, 128, (x, y) =>
        {
            // Coordinates normalised to -1..1 around the centre.
            float dx = (x - 64) / 64f, dy = (y - 64) / 64f;
            // sancak kırpısı — üstte düz, altta yarım daire
            float sp = dy > -0.1f ? 0.8f : 0.8f * Mathf.Sqrt(Mathf.Clamp01(1 - Mathf.Pow((-0.1f - dy) / 0.86f, 2)));
            if (Mathf.Abs(dx) > sp || dy > 0.88f || dy < -0.96f) return G(1, 0);
            // A white band 0.11 wide inside the outline forms the border of the emblem.
            if (Mathf.Abs(dx) > sp - 0.11f || dy > 0.77f || dy < -0.84f) return G(1, 1); // beyaz kenar şeridi
            bool cizgi;
            if (t == 0)
            {
                // mavi — eğik kollar
                float a = dy - 0.28f + Mathf.Abs(dx) * 0.75f, b = dy + 0.16f + Mathf.Abs(dx) * 0.75f;
                // Team 0 draws two chevrons: bands 0.24 wide where dy plus 0.75×|dx| sits near
                // 0.28 or -0.16.
                cizgi = (a > -0.12f && a < 0.12f || b > -0.12f && b < 0.12f) && Mathf.Abs(dx) < 0.56f;
            }
            else cizgi = Mathf.Repeat(dx + dy * 0.9f + 2, 0.46f) < 0.20f && Mathf.Abs(dx) < 0.60f && dy < 0.62f && dy > -0.62f; // kırmızı — eğik çizgiler
            // Cells not on a line are black at alpha 0.38, so the emblem colour passed by callers
            // shows through as a shaded field.
            if (!cizgi) return G(0, 0.38f); // mikro-gölge
            return G(1, 1);
        }, Vector4.zero));
    }
    static Sprite Migfer() // migfer simgesi — ortalanmış
    {
        return Al("migfer", () => Ciz(64, 64, (x, y) =>
        {
            float X = x - 32, Y = y - 20;
            // A dome of radius 22 (484 = 22²) above Y=0, a 54-px brim band, and a narrower block
            // below forming the shape.
            bool kubbe = X * X + Y * Y < 484 && Y > 0, silme = Mathf.Abs(X) < 27 && Y > -4 && Y < 3, burun = Mathf.Abs(X) < 13 && Y > -13 && Y <= -4;
            if (!(kubbe || silme || burun)) return G(1, 0);
            return G(1, 1);
        }, Vector4.zero));
    }
    static Texture2D OkDoku() // şeridin üzerinde akan yönlü oklar
    {
        if (okD) return okD;
        // Not mipmapped and repeat-wrapped, so uvRect widths above 1 tile the pattern along a bar.
        okD = new Texture2D(64, 32, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Repeat };
        for (int y = 0; y < 32; y++) for (int x = 0; x < 64; x++)
        {
            float d = Mathf.Abs(y - 15.5f);
            // Shifting each row by 1.1 × its distance from the middle row bends the 18-px band
            // into a chevron.
            float t = Mathf.Repeat(x + d * 1.1f, 64); // sol uçtan sağ uca akan
            // Pixels inside the band are white at alpha 0.22; the rest are transparent.
            okD.SetPixel(x, y, new Color(1, 1, 1, t < 18 ? 0.22f : 0));
        }
        okD.Apply();
        return okD;
    }

    /// <summary>
    /// Creates an Image with both anchors at capa, so yer is an offset from that point and boy is
    /// an absolute size.
    /// </summary>
    Image Im(Transform p, Sprite s, Color c, Vector2 capa, Vector2 yer, Vector2 boy, bool dilim = true)
    {
        var g = new GameObject("i").AddComponent<Image>();
        g.transform.SetParent(p, false);
        g.sprite = s;
        g.color = c;
        g.raycastTarget = false; // tıklamaları yalnız düğmeler alır
        // Only sprites that have a border are sliced; dilim false keeps emblems and glows
        // unstretched.
        if (dilim && s && s.border != Vector4.zero) g.type = Image.Type.Sliced;
        var r = g.rectTransform;
        r.anchorMin = r.anchorMax = capa;
        r.pivot = new Vector2(0.5f, 0.5f);
        r.anchoredPosition = yer;
        r.sizeDelta = boy;
        return g;
    }
    /// <summary>
    /// Adds a Gradyan component, assigns its ust and alt colours, and returns the same graphic so
    /// calls can be nested.
    /// </summary>
    static T Gr<T>(T g, Color ust, Color alt) where T : Graphic
    {
        var gz = g.gameObject.AddComponent<Gradyan>();
        gz.ust = ust;
        gz.alt = alt;
        return g;
    }

    /// <summary>
    /// Every label is built here. k picks the bold or semibold font loaded in Kur, so Kur must load
    /// fonts before any label is created.
    /// </summary>
    Text Yz(Transform p, string m, int b, Color c, Vector2 capa, Vector2 yer, Vector2 boy, TextAnchor h, bool k = true, float kontur = 2.2f, bool grad = false)
    {
        var g = new GameObject("y").AddComponent<Text>();
        g.transform.SetParent(p, false);
        g.font = k ? kalin : yari;
        g.fontSize = b;
        g.color = c;
        g.text = m;
        g.alignment = h;
        g.raycastTarget = false;
        // Overflow in both directions means text never wraps or clips; the box only sets alignment
        // and position.
        g.horizontalOverflow = HorizontalWrapMode.Overflow;
        g.verticalOverflow = VerticalWrapMode.Overflow;
        var r = g.rectTransform;
        r.anchorMin = r.anchorMax = capa;
        r.pivot = new Vector2(0.5f, 0.5f);
        r.anchoredPosition = yer;
        r.sizeDelta = boy;
        // grad adds a white-to-blue-grey vertical gradient.
        if (grad) Gr(g, Color.white, new Color(0.80f, 0.84f, 0.92f));
        // Any positive kontur adds a dark outline plus a shadow dropped twice as far below.
        if (kontur > 0)
        {
            var o = g.gameObject.AddComponent<Outline>();
            o.effectColor = new Color(0.010f, 0.012f, 0.020f, 0.88f);
            o.effectDistance = new Vector2(kontur, -kontur);
            var s = g.gameObject.AddComponent<Shadow>();
            s.effectColor = new Color(0, 0, 0, 0.55f);
            s.effectDistance = new Vector2(0, -kontur * 2);
        }
        return g;
    }

    /// <summary>
    /// Empty RectTransform stretched to fill its parent with zero offsets.
    /// </summary>
    RectTransform Kutu(Transform p, string ad)
    {
        var r = new GameObject(ad).AddComponent<RectTransform>();
        r.SetParent(p, false);
        r.anchorMin = Vector2.zero;
        r.anchorMax = Vector2.one;
        r.offsetMin = r.offsetMax = Vector2.zero;
        return r;
    }

    public void Kur()
    {
        // Fonts load first because every later Yz call reads kalin or yari.
        kalin = Resources.Load<Font>("Fonts/BarlowCondensed");
        yari = Resources.Load<Font>("Fonts/BarlowCondensedSB");

        var tg = new GameObject("Tuval");
        tuval = tg.AddComponent<Canvas>();
        tuval.renderMode = RenderMode.ScreenSpaceOverlay;
        // Sort order 10 draws above the darkening canvas created in Menu with order 9.
        tuval.sortingOrder = 10;
        var sc = tg.AddComponent<CanvasScaler>();
        olcekci = sc;
        sc.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        sc.referenceResolution = new Vector2(1080, 1920);
        // Matches height first for the 1080×1920 reference; Update switches the match per aspect
        // ratio every frame.
        sc.matchWidthOrHeight = 1; // 9:16 sabit düzen, yatayda kayan yok
        tg.AddComponent<GraphicRaycaster>();
        kok = tg.GetComponent<RectTransform>();

        // An EventSystem with the Input System UI module is created only when the scene has none,
        // so existing ones are kept.
        if (!FindFirstObjectByType<EventSystem>())
        {
            var es = new GameObject("ES");
            es.AddComponent<EventSystem>();
            es.AddComponent<InputSystemUIInputModule>();
        }

        // Later siblings draw on top. Tags come first under oyun and sit under every panel;
        // victory, round, status strip and menu go on kok after oyun, so they cover all in-game
        // elements.
        oyun = Kutu(kok, "oyun");
        EtiketKur();
        Ust();
        Kenar();
        SatirKur();
        DuyuruKur();
        ZaferKur();
        TurKur();
        SeritKur();
        AnKur();
        Menu();
        // Started after Kenar has filled ogeler, since the download replaces those item images.
        StartCoroutine(Resimler());
    }

    void Ust()
    {
        // Fills a bar with the arrow texture, inset 4 px on every side; Update scrolls it through
        // uvRect.
        RawImage Ok(Image ust, bool ters)
        {
            var h = new GameObject("ok").AddComponent<RawImage>();
            h.transform.SetParent(ust.transform, false);
            h.texture = OkDoku();
            h.raycastTarget = false;
            var r = h.rectTransform;
            r.anchorMin = Vector2.zero;
            r.anchorMax = Vector2.one;
            r.offsetMin = new Vector2(4, 4);
            r.offsetMax = new Vector2(-4, -4);
            return h;
        }

        // Üstte takım alanı ve skor
        var plaka = Im(oyun, Levha(), Color.white, UST, new Vector2(0, -352), new Vector2(934, 168));
        var ptp = plaka.transform;
        ustPanel = plaka.rectTransform;
        // Sakin sıra ipucu — maçtan önce sohbete "MAVİ"/"KIRMIZI" yazılacak
        var ib = Im(ptp, Duz(), new Color(0.02f, 0.025f, 0.04f, 0.80f), ORT, new Vector2(0, -114), new Vector2(640, 48));
        ipucuR = ib.rectTransform;
        ipucuG = ib.gameObject.AddComponent<CanvasGroup>();
        ipucuG.alpha = 0;
        ipucuG.blocksRaycasts = false;
        Yz(ib.transform, "Katılmak için sohbete  <color=#62A8FF>MAVİ</color>  ya da  <color=#FF6F5E>KIRMIZI</color>  yaz", 30, new Color(1, 1, 1, 0.92f), ORT, new Vector2(0, 1), new Vector2(640, 48), TextAnchor.MiddleCenter, true, 0);
        // With the pivot at the top edge, the shrinking in Update keeps the plate's top fixed.
        ustPanel.pivot = new Vector2(0.5f, 1f);
        ustPanel.anchoredPosition = new Vector2(0, -268);
        // DEMO etiketi — demo bağlantısında görünür
        var dm = Im(oyun, Duz(), new Color(0.95f, 0.72f, 0.24f, 0.92f), UST, new Vector2(0, -234), new Vector2(118, 36));
        Yz(dm.transform, "DEMO", 26, new Color(0.08f, 0.06f, 0.02f), ORT, new Vector2(0, 1), new Vector2(118, 36), TextAnchor.MiddleCenter, true, 0);
        demoYazi = dm.gameObject;
        // İki takım başlığı
        for (int t = 0; t < 2; t++)
        {
            // s puts blue on the left (-1) and red on the right (+1); the lean of Egik is mirrored
            // to match.
            int s = t == 0 ? -1 : 1;
            Gr(Im(ptp, Egik(t == 0 ? 1 : -1), Color.white, ORT, new Vector2(s * 306, 32), new Vector2(330, 84)), TAKIM[t] * 1.08f, TAKIMK[t] * 1.6f + new Color(0, 0, 0, 1)); // takım şapkası
            Im(ptp, Amblem(t), Color.white, ORT, new Vector2(s * 408, 34), new Vector2(60, 60), false);
            Yz(ptp, t == 0 ? "MAVİ" : "KIRMIZI", t == 0 ? 60 : 56, Color.white, ORT, new Vector2(s * (t == 0 ? 296 : 284), 32), new Vector2(220, 70), TextAnchor.MiddleCenter, true, 2.4f, true);
        }
        // Skor — tek satır; ince çizgi mavi tarafı kırmızı taraftan ayırır
        Gr(Im(ptp, Yuv(), Color.white, ORT, new Vector2(0, 32), new Vector2(264, 92)), new Color(0.100f, 0.115f, 0.150f, 0.96f), new Color(0.020f, 0.025f, 0.040f, 0.96f));
        // Scores sit 70 px either side of centre on a dark rounded plate.
        skorM = Yz(ptp, "0", 96, Color.white, ORT, new Vector2(-70, 32), new Vector2(110, 96), TextAnchor.MiddleCenter, true, 2.5f, true);
        skorK = Yz(ptp, "0", 96, Color.white, ORT, new Vector2(70, 32), new Vector2(110, 96), TextAnchor.MiddleCenter, true, 2.5f, true);
        Im(ptp, Yuv(), new Color(1, 1, 1, 0.55f), ORT, new Vector2(0, 30), new Vector2(26, 8)); // ince tebeşir çizgisi
        // Gold plate above the score; turYazi on it is rewritten every frame from the round
        // number.
        Gr(Im(ptp, Yuv(), Color.white, ORT, new Vector2(0, 92), new Vector2(150, 40)), ALTIN, new Color(0.72f, 0.46f, 0.12f));
        turYazi = Yz(ptp, "1. TUR", 28, new Color(0.10f, 0.06f, 0.01f), ORT, new Vector2(0, 93), new Vector2(150, 40), TextAnchor.MiddleCenter, true, 0);
        // Saha — koyu oluk, içinde iki takımın çubukları
        Im(ptp, Yuv(), new Color(0, 0, 0, 0.72f), ORT, new Vector2(0, -44), new Vector2(890, 54));
        cubukM = Im(ptp, Cubuk(), MAVI, ORT, Vector2.zero, new Vector2(10, 44));
        cubukK = Im(ptp, Cubuk(), KIRMIZI, ORT, Vector2.zero, new Vector2(10, 44));
        // Blue pivots at its left end and red at its right end, so changing widths in Update makes
        // both grow toward the middle and meet at the marker.
        cubukM.rectTransform.pivot = new Vector2(0, 0.5f);
        cubukK.rectTransform.pivot = new Vector2(1, 0.5f);
        cubukM.rectTransform.anchoredPosition = new Vector2(-440, -44);
        cubukK.rectTransform.anchoredPosition = new Vector2(440, -44);
        okM = Ok(cubukM, false);
        okK = Ok(cubukK, true);
        Im(ptp, Migfer(), new Color(1, 1, 1, 0.95f), ORT, new Vector2(-414, -43), new Vector2(34, 34), false); // saha ucunda migfer
        Im(ptp, Migfer(), new Color(1, 1, 1, 0.95f), ORT, new Vector2(414, -43), new Vector2(34, 34), false);
        // Left-aligned for blue and right-aligned for red, so counts stay at the outer ends of the
        // track.
        sahaM = Yz(ptp, "", 38, Color.white, ORT, new Vector2(-222, -44), new Vector2(340, 44), TextAnchor.MiddleLeft, true, 1.8f);
        sahaK = Yz(ptp, "", 38, Color.white, ORT, new Vector2(222, -44), new Vector2(340, 44), TextAnchor.MiddleRight, true, 1.8f);
        // Glow and diamond marker both follow the meeting point of the bars, set in Update.
        parilti = Im(ptp, Isilti(), new Color(1, 1, 1, 0.7f), ORT, new Vector2(0, -44), new Vector2(120, 150), false); // sınırın geçtiği yerde parıltı
        var elm = Im(ptp, Elmas(), Color.white, ORT, new Vector2(0, -44), new Vector2(46, 78), false); // sınır işareti
        cizgi = elm.rectTransform;
    }

    void Kenar()
    {
        // Nasıl oynanır tablosu — ekranın iki kenarında
        var ko = Kutu(oyun, "kenar");
        // Table group; Update fades its alpha depending on kenarKip, kenarT and the victory timer.
        kenarGrup = ko.gameObject.AddComponent<CanvasGroup>();
        kenarGrup.blocksRaycasts = false;
        for (int i = 0; i < Olaylar.TABLO.Length; i++)
        {
            var s = Olaylar.TABLO[i];
            // Kayıtlar sırayla sol ve sağ kenara yerleşir.
            bool sag = i % 2 == 1;
            int sira = i / 2;
            // Rows are 152 px apart starting at -548; for example entry 5 lands on the right in
            // row 2 at -852.
            float dikey = -548 - sira * (140 + 12);
            var r = new GameObject("oge").AddComponent<RectTransform>();
            r.SetParent(ko, false);
            r.anchorMin = r.anchorMax = new Vector2(sag ? 1 : 0, 1);
            r.pivot = new Vector2(0.5f, 0.5f);
            r.anchoredPosition = new Vector2(sag ? -84 : 84, dikey);
            r.sizeDelta = new Vector2(160, 140);
            // Glow starts at zero alpha; Update sets it from the item's pulse value v.
            var isik = Im(r, Isilti(), new Color(1f, 0.8f, 0.4f, 0), ORT, new Vector2(0, 20), new Vector2(250, 250), false);
            var halka = Im(r, Daire(), Color.white, ORT, new Vector2(0, 28), new Vector2(98, 98));
            var resim = new GameObject("resim").AddComponent<RawImage>();
            resim.transform.SetParent(r, false);
            resim.raycastTarget = false;
            resim.rectTransform.anchoredPosition = new Vector2(0, 28);
            resim.rectTransform.sizeDelta = new Vector2(76, 76);
            // Gift-box placeholder until Resimler replaces the texture.
            resim.texture = YerTutucu(s);
            // iki kelimeli adlar iki satıra bölünür.
            string yazi = s.yazi; int bosluk = yazi.IndexOf(' ');
            // Only the first space becomes a line break, so a three-word name keeps its last two
            // words together; two-line labels sit 10 px lower.
            if (bosluk > 0) yazi = yazi.Substring(0, bosluk) + "\n" + yazi.Substring(bosluk + 1);
            Yz(r, yazi, 29, Color.white, ORT, new Vector2(0, bosluk > 0 ? -48 : -38), new Vector2(170, 60), TextAnchor.MiddleCenter).lineSpacing = 0.8f;
            ogeler.Add(new Oge { s = s, r = r, resim = resim, isik = isik, halka = halka });
        }
    }

    // Henüz yüklenmemiş armağan simgesi — hediye kutusu
    public static Texture2D YerTutucu(Olaylar.Satir s)
    {
        // Draws a 64-px gift box used as an icon until a real image arrives.
        var t = new Texture2D(64, 64, TextureFormat.RGBA32, true);
        var px = new Color[64 * 64];
        // Hue spreads from the integer cast of s.e times 0.37, wrapped to 0..1; a cast value of 3
        // gives 1.11, so hue 0.11.
        float h = ((int)s.e * 0.37f) % 1f;
        var ana = Color.HSVToRGB(h, 0.55f, 0.85f);
        var acik = Color.HSVToRGB((h + 0.08f) % 1f, 0.35f, 1f);
        for (int y = 0; y < 64; y++) for (int x = 0; x < 64; x++)
        {
            // Box body, wider lid above it, a vertical ribbon 9 px wide, and two rings (squared
            // distance 18–60) forming a bow.
            bool kutu = x > 9 && x < 55 && y > 8 && y < 40;
            bool kapak = x > 6 && x < 58 && y >= 40 && y < 50;
            bool serit = Mathf.Abs(x - 32) < 5 && y > 8 && y < 50;
            bool fiyonk = ((x - 24) * (x - 24) + (y - 54) * (y - 54) < 60f && (x - 24) * (x - 24) + (y - 54) * (y - 54) > 18f)
                       || ((x - 40) * (x - 40) + (y - 54) * (y - 54) < 60f && (x - 40) * (x - 40) + (y - 54) * (y - 54) > 18f);
            // Background pixels keep the box colour at zero alpha, so filtering does not pull a
            // dark fringe into the edges.
            px[y * 64 + x] = serit || fiyonk ? acik : kapak ? ana * 1.15f : kutu ? ana * 0.9f : new Color(ana.r, ana.g, ana.b, 0);
            // Multiplying a colour by 1.15 or 0.9 also scales its alpha, so every drawn pixel is
            // reset to fully opaque here.
            if (kutu || kapak || serit || fiyonk) px[y * 64 + x].a = 1;
        }
        t.SetPixels(px);
        t.Apply(true);
        return t;
    }

    IEnumerator Resimler()
    {
        // Fetches a JSON object of gift image URLs; on timeout, error or unparsable text the
        // placeholders stay.
        var adres = Baglanti.Sunucu + "/api/hediye-resimleri";
        Dictionary<string, object> liste = null;
        using (var r = UnityWebRequest.Get(adres))
        {
            r.timeout = 10; yield return r.SendWebRequest();
            if (r.result == UnityWebRequest.Result.Success) liste = MiniJson.Nesne(r.downloadHandler.text);
        }
        if (liste == null) yield break;
        var sade = new Dictionary<string, string>();
        // Keys are normalised through Olaylar.Sade so they match the item's hediye field whatever
        // its form; only https values are kept, and when two keys normalise the same the later one
        // wins.
        foreach (var kv in liste) if (kv.Value is string u && u.StartsWith("https://")) sade[Olaylar.Sade(kv.Key)] = u; // yalnız https görsel yolları
        // Images download one at a time in table order, each through the server's /img bridge with
        // the URL escaped.
        foreach (var o in ogeler)
            if (sade.TryGetValue(Olaylar.Sade(o.s.hediye), out string url))
                using (var r = UnityWebRequestTexture.GetTexture(Baglanti.Sunucu + "/img?u=" + Uri.EscapeDataString(url))) // sunucu köprüsü üzerinden
                {
                    r.timeout = 10; yield return r.SendWebRequest();
                    // Only the table item is replaced. Feed rows and queued announcements copied
                    // the old texture when created, so those already shown keep the placeholder.
                    if (r.result == UnityWebRequest.Result.Success && DownloadHandlerTexture.GetContent(r) is Texture2D t) o.resim.texture = t;
                }
    }

    void SatirKur()
    {
        // Three pooled feed rows, reused in turn by Yeni instead of being created per message.
        for (int i = 0; i < 3; i++)
        {
            var r = new GameObject("satir").AddComponent<RectTransform>();
            r.SetParent(oyun, false);
            r.anchorMin = r.anchorMax = UST;
            r.pivot = ORT;
            r.sizeDelta = new Vector2(640, 62);
            var g = r.gameObject.AddComponent<CanvasGroup>();
            g.alpha = 0;
            // Background solid on the left and fading out to the right; the rounded stripe on its
            // left edge takes the team colour in Yeni.
            Im(r, GecisSag(), new Color(0.015f, 0.020f, 0.030f, 0.8f), ORT, Vector2.zero, new Vector2(640, 58), false);
            var serit = Im(r, Yuv(), MAVI, ORT, new Vector2(-315, 0), new Vector2(12, 58)); // soldan belirgin sınır — taraf rengi
            var t = Yz(r, "", 35, Color.white, ORT, Vector2.zero, new Vector2(600, 50), TextAnchor.MiddleLeft, true, 1.5f);
            // Name text pivots at its left end, so Destek can measure its width and place the icon
            // right after it.
            t.rectTransform.pivot = new Vector2(0, 0.5f);
            t.rectTransform.anchoredPosition = new Vector2(-294, 0);
            // Armağan ikonu — adın sağına yerleşir.
            var im = new GameObject("im").AddComponent<RawImage>();
            im.transform.SetParent(r, false);
            im.raycastTarget = false;
            im.rectTransform.pivot = new Vector2(0, 0.5f);
            im.rectTransform.sizeDelta = new Vector2(52, 52);
            // Gold second text for the gift line; Destek places it after the icon.
            var t2 = Yz(r, "", 35, ALTIN, ORT, Vector2.zero, new Vector2(400, 50), TextAnchor.MiddleLeft, true, 1.5f);
            t2.rectTransform.pivot = new Vector2(0, 0.5f);
            var yuz = new GameObject("yuz").AddComponent<RawImage>();
            yuz.transform.SetParent(r, false);
            yuz.raycastTarget = false;
            yuz.rectTransform.pivot = new Vector2(0, 0.5f);
            yuz.rectTransform.sizeDelta = new Vector2(48, 48);
            // Photo slot at the left edge; when shown, Destek moves the name 58 px to the right.
            yuz.rectTransform.anchoredPosition = new Vector2(-298, 0);
            yuz.enabled = false; // yalnız profil fotoğrafı geldiğinde görünür
            satirlar.Add(new SatirO { r = r, t = t, im = im, t2 = t2, g = g, serit = serit, s = 0, yuz = yuz });
        }
        yonerge = Yz(oyun, "Yaz:  mavi  ·  kırmızı", 38, new Color(1, 1, 1, 0.95f), UST, new Vector2(0, -474), new Vector2(500, 50), TextAnchor.MiddleCenter, true, 2f);
        yonergeG = yonerge.gameObject.AddComponent<CanvasGroup>();
        yonergeG.alpha = 0;
    }

    SatirO Yeni(int takim, float sure)
    {
        // Rotates through the pool, so with three rows the oldest is overwritten: index 0, 1, 2,
        // then 0 again.
        var s = satirlar[satirI = (satirI + 1) % satirlar.Count];
        // sure is the display time in seconds: 3.2 for chat lines and 5 for gift lines.
        s.s = sure;
        s.serit.color = TAKIM[takim];
        s.im.enabled = false;
        s.yuz.enabled = false;
        s.yas = 0;
        // Clearing kisa stops the delayed text swap in Update from firing for the reused row.
        s.kisa = null;
        s.t.rectTransform.anchoredPosition = new Vector2(-294, 0); // ad sola yaslanır
        s.t2.text = "";
        // Moving it to the last sibling draws the new row above the other rows.
        s.r.SetAsLastSibling();
        // Starts 60 px left of its slot; Update slides it in toward x 0 at the bottom slot.
        s.r.anchoredPosition = new Vector2(-60, -1180);
        return s;
    }

    public void Satir(string m, int takim)
    {
        // Chat lines respect both the preview flag and the screen-text setting.
        if (sade || !yazilarAcik) return;
        var s = Yeni(takim, 3.2f);
        s.t.text = m;
    }

    public void Destek(int takim, string ad, Olaylar.Satir st, int adet, string resim = null)
    {
        if (sade) return;
        Oge o = null;
        // Finds the table item matching st; if several match, the last one is used.
        foreach (var e in ogeler) if (e.s == st) o = e;
        // Starting the pulse at 1 makes Update swell and light up that table item.
        o.v = 1;
        // Önemli armağanın bildirimi yazı ayarlarından bağımsız çıkar.
        if (st.jeton >= 100)
        {
            // Çok hızlı gelen armağanlar sıraya alınır.
            if (duyuruSira.Count < 6) duyuruSira.Enqueue(new DuyuruB { t = takim, ad = ad, yazi = (adet > 1 ? adet + "×  " : "") + st.yazi, im = o.resim.texture, resim = resim });
            // The photo is requested now; the panel shows it only if it has finished by the time
            // the item leaves the queue.
            if (!string.IsNullOrEmpty(resim)) StartCoroutine(Yuz(resim, null)); // profil fotoğrafı arka planda indirilir
            return;
        }
        // Smaller gifts make a feed row only when screen texts are on.
        if (!yazilarAcik) return;
        var y = Yeni(takim, 5);
        y.t.text = "@" + ad;
        // Width of "@name" in pixels, used to place the icon and gift text after it.
        float ew = y.t.preferredWidth;
        float x = -294f; // sol kenar — serit
        // Uses the photo only when it is already cached; otherwise the download starts, and the
        // photo appears on that sender's later lines.
        if (!string.IsNullOrEmpty(resim) && yuzler.TryGetValue(resim, out var yuz) && yuz) // profil fotoğrafı hazırsa gösterilir
        {
            y.yuz.texture = yuz;
            y.yuz.enabled = true;
            x += 58;
            y.t.rectTransform.anchoredPosition = new Vector2(x, 0);
        }
        else if (!string.IsNullOrEmpty(resim)) StartCoroutine(Yuz(resim, null));
        y.im.enabled = true;
        y.im.texture = o.resim.texture;
        // Icon 14 px after the name and gift text 78 px after it, leaving room for the 52-px icon.
        // With no photo and a 200-px name, the icon sits at -80 and the text at -16.
        y.im.rectTransform.anchoredPosition = new Vector2(x + ew + 14, 0);
        // kisa holds the text without the count; after 2.5 s Update swaps it in, so the "×3"
        // prefix is visible only at first.
        y.kisa = "→  " + Duz(st.yazi);
        y.t2.text = (adet > 1 ? "×" + adet + "  " : "") + y.kisa;
        y.t2.rectTransform.anchoredPosition = new Vector2(x + ew + 78, 0);
    }

    IEnumerator Yuz(string u, Action<Texture2D> bitti)
    {
        // Non-https URLs and URLs already known, including downloads in progress, are skipped.
        if (!u.StartsWith("https://") || yuzler.ContainsKey(u)) yield break;
        // When five downloads are running the request is dropped without being recorded, so a
        // later call can try again.
        if (yuzInen > 4) yield break; // çok hızlı desteklerde indirme yığılmasın
        yuzInen++;
        // The null marker makes other calls for the same URL stop during this download.
        yuzler[u] = null; // en fazla bir kez indirilir
        Texture2D son = null;
        using (var r = UnityWebRequestTexture.GetTexture(Baglanti.Sunucu + "/img?u=" + Uri.EscapeDataString(u)))
        {
            r.timeout = 8;
            yield return r.SendWebRequest();
            if (r.result == UnityWebRequest.Result.Success)
            {
                if (DownloadHandlerTexture.GetContent(r) is Texture2D ham)
                {
                    // Stored as a 96-px round copy; the downloaded texture is destroyed at once.
                    son = Yuvarlak(ham, 96);
                    Destroy(ham);
                }
            }
        }
        yuzInen--;
        // On failure the marker is removed, so YuzAl may request the URL again.
        if (!son) { yuzler.Remove(u); yield break; }
        yuzler[u] = son;
        yuzSira.Enqueue(u);
        // Beyond 80 cached photos the oldest is removed and its texture destroyed.
        if (yuzSira.Count > 80) // gönderen adedi sınırsızdır — eski fotoğraflar bellekten de düşsün
        {
            var eski = yuzSira.Dequeue();
            if (yuzler.TryGetValue(eski, out var t)) { yuzler.Remove(eski); if (t) Destroy(t); }
        }
        // The callback runs only on success; callers in this class pass null.
        bitti?.Invoke(son);
    }
    static Texture2D Yuvarlak(Texture2D k, int n) // profil fotoğrafını yuvarlak kırp
    {
        var t = new Texture2D(n, n, TextureFormat.RGBA32, true);
        var px = new Color[n * n];
        // Takes the centred square of side min(width, height); a 200×100 image is sampled from u
        // 0.25 to 0.75.
        float ol = Mathf.Min(k.width, k.height);
        for (int y = 0; y < n; y++) for (int x = 0; x < n; x++)
        {
            float fx = (x + 0.5f) / n, fy = (y + 0.5f) / n;
            // d is 0 at the centre and 1 at the edge of the inscribed circle.
            float d = Mathf.Sqrt((fx - 0.5f) * (fx - 0.5f) + (fy - 0.5f) * (fy - 0.5f)) * 2f;
            var c = k.GetPixelBilinear(0.5f + (fx - 0.5f) * ol / k.width, 0.5f + (fy - 0.5f) * ol / k.height);
            // Pixels beyond 0.9 of the radius are white, forming a frame.
            if (d > 0.9f) c = Color.white; // beyaz çerçeve
            // Alpha falls from 1 to 0 over about one pixel at the rim: with n=96 it is 1 while d ≤
            // 0.979.
            c.a = Mathf.Clamp01((1f - d) * n * 0.5f);
            px[y * n + x] = c;
        }
        t.SetPixels(px);
        t.Apply(true);
        return t;
    }

    void SeritKur()
    {
        var st = new GameObject("serit").AddComponent<RectTransform>();
        // Placed on kok, not oyun, so it stays visible while the menu is open.
        st.SetParent(kok, false);
        st.anchorMin = st.anchorMax = new Vector2(0.5f, 0);
        st.sizeDelta = new Vector2(900, 70);
        st.anchoredPosition = new Vector2(0, 470);
        seritO = st.gameObject;
        seritG = seritO.AddComponent<CanvasGroup>();
        seritG.alpha = 0;
        seritG.blocksRaycasts = false;
        var gz = Im(st, Gecis(), new Color(0.010f, 0.015f, 0.025f, 0.82f), ORT, Vector2.zero, new Vector2(1000, 66));
        // The background doubles as the click target and resends the ready message; it receives
        // clicks only when Update enables blocksRaycasts for certain states.
        gz.raycastTarget = true;
        var b = gz.gameObject.AddComponent<Button>();
        b.transition = Selectable.Transition.None;
        b.onClick.AddListener(() => { Baglanti.I?.HazirGonder(); seritY.text = "Yayın aranıyor…"; });
        seritY = Yz(st, "", 34, new Color(1f, 0.93f, 0.78f), ORT, Vector2.zero, new Vector2(900, 60), TextAnchor.MiddleCenter, false, 1.4f);
    }

    public void Serit(string y, bool ok, string durum)
    {
        if (!seritY) return;
        // The click hint is added only for the yayinYok and uyku states.
        seritY.text = y + (durum == "yayinYok" || durum == "uyku" ? "   (yeniden aramak için tıkla)" : "");
        seritD = durum ?? "";
        // Success shows for 3 s and demo for 4 s; any other state stays until the next call,
        // because 1e9 seconds never runs out.
        seritT = ok ? 3 : (seritD == "demo" ? 4 : 1e9f);
    }

    string seritD = "";
    bool yazilarAcik = true;
    public void YeniSurum(string s, string adres)
    {
        // The address is stored even before the menu exists; the button label updates only once
        // Menu has created it.
        surumAdres = adres;
        if (surumDugme)
        {
            surumDugme.GetComponentInChildren<Text>(true).text = "YENİ SÜRÜM VAR: " + s + "   İNDİR";
            surumDugme.SetActive(true);
        }
    }

    public void Selam(string y)
    {
        // The round banner doubles as a greeting display and is not overwritten while a round or
        // victory banner is up.
        if (turT > 0 || zaferT > 0) return; // geçiş ve zafer ekranlarının üstünde gösterme
        turT = 2.6f;
        turB.text = y;
        turAlt.text = "";
    }

    public void Sarsinti() { }

    float ustV = 1, ustT = 6;
    /// <summary>
    /// Only lengthens the remaining time, never shortens it.
    /// </summary>
    public void TabloGoster(float sn) { kenarT = Mathf.Max(kenarT, sn); }

    string surumAdres;

    /// <summary>
    /// Lower-cases with Savas.TR and capitalises the first letter; the input must not be empty,
    /// since k[0] is read.
    /// </summary>
    static string Duz(string s) { var k = s.ToLower(Savas.TR); return char.ToUpper(k[0], Savas.TR) + k.Substring(1); }

    // ---------------- Büyük armağan duyuru paneli ----------------
    // Gönderenin profil fotoğrafı varsa sağda gösterilir.

    void DuyuruKur()
    {
        // Takım renginde eğik pankart
        duyuru = new GameObject("duyuru").AddComponent<RectTransform>();
        // Announcement panel inside oyun; Update positions and fades it from duyuruT.
        duyuru.SetParent(oyun, false);
        duyuru.anchorMin = duyuru.anchorMax = UST;
        duyuru.sizeDelta = new Vector2(760, 130);
        duyuruG = duyuru.gameObject.AddComponent<CanvasGroup>();
        duyuruG.alpha = 0;
        // Tinted with the team colour when each item is shown; the gradient darkens its lower
        // part.
        duyuruPlaka = Im(duyuru, Egik(1), Color.white, ORT, Vector2.zero, new Vector2(700, 122)); // takım renginde zemin
        Gr(duyuruPlaka, Color.white, new Color(0.45f, 0.45f, 0.50f));
        // Round frame on the left holds the gift icon; the right slot holds the sender photo when
        // available.
        Im(duyuru, Daire(), Color.white, ORT, new Vector2(-262, 0), new Vector2(128, 128), false); // armağan yuvası
        duyuruResim = new GameObject("im").AddComponent<RawImage>();
        duyuruResim.transform.SetParent(duyuru, false);
        duyuruResim.raycastTarget = false;
        duyuruResim.rectTransform.anchoredPosition = new Vector2(-262, 0);
        duyuruResim.rectTransform.sizeDelta = new Vector2(98, 98);
        duyuruYuz = new GameObject("yuz").AddComponent<RawImage>();
        duyuruYuz.transform.SetParent(duyuru, false);
        duyuruYuz.raycastTarget = false;
        duyuruYuz.rectTransform.anchoredPosition = new Vector2(262, 0);
        duyuruYuz.rectTransform.sizeDelta = new Vector2(104, 104);
        duyuruYuz.enabled = false;
        duyuruAd = Yz(duyuru, "", 38, new Color(1, 1, 1, 0.95f), ORT, new Vector2(60, 34), new Vector2(480, 44), TextAnchor.MiddleLeft, true, 1.8f);
        duyuruYazi = Yz(duyuru, "", 72, Color.white, ORT, new Vector2(60, -18), new Vector2(480, 80), TextAnchor.MiddleLeft, true, 2.6f, true);
    }

    // ---------------- Kısa bildirim şeridi ----------------

    void AnKur()
    {
        anP = new GameObject("an").AddComponent<RectTransform>();
        anP.SetParent(oyun, false);
        anP.anchorMin = anP.anchorMax = UST;
        anP.sizeDelta = new Vector2(760, 64);
        // Notice strip sits at a fixed height; AnKare sets its width and slides it horizontally.
        anP.anchoredPosition = new Vector2(0, -968);
        anG = anP.gameObject.AddComponent<CanvasGroup>();
        anG.alpha = 0;
        anG.blocksRaycasts = false;
        // The background width changes per message; Kapali tests points against it.
        anZemin = Im(anP, Duz(), new Color(0.025f, 0.03f, 0.045f, 0.9f), ORT, Vector2.zero, new Vector2(760, 64));
        anSerit = Im(anP, Duz(), ALTIN, ORT, new Vector2(-370, 0), new Vector2(8, 46));
        anYuz = new GameObject("yuz").AddComponent<RawImage>();
        anYuz.transform.SetParent(anP, false);
        anYuz.raycastTarget = false;
        anYuz.rectTransform.sizeDelta = new Vector2(46, 46);
        anYuz.enabled = false;
        anY = Yz(anP, "", 33, Color.white, ORT, Vector2.zero, new Vector2(900, 56), TextAnchor.MiddleCenter, true, 0);
        // Clears queues and sets the first highlights delay.
        AnTemizle();
    }

    public void AnTemizle()
    {
        anSira.Clear();
        anSon.Clear();
        // The highlights board first appears after 150 s, or 12 s in test mode with -pano on the
        // command line.
        panoT = Oyun.test && Oyun.Arg("-pano") != null ? 12 : 150;
    }

    public void An(string ad, string res, int t, string yazi, bool oncelik)
    {
        // Empty names are ignored, so only highlights entries use an empty name.
        if (sade || string.IsNullOrEmpty(ad)) return;
        if (anSon.TryGetValue(ad, out float t0) && Time.unscaledTime - t0 < 40) return; // aynı ad 40 sn içinde dönüp durmasın
        // A name already waiting is not queued twice.
        foreach (var x in anSira) if (x.ad == ad) return;
        var a = new AnS { ad = ad, res = res, yazi = yazi, t = t };
        // Priority entries go to the front, and the list is cut back to two from the end: [A, B]
        // plus priority C becomes [C, A].
        if (oncelik) anSira.Insert(0, a); else anSira.Add(a);
        while (anSira.Count > 2) anSira.RemoveAt(anSira.Count - 1);
    }

    void AnKare(float dt)
    {
        if (sade) { anG.alpha = 0; return; }
        var s = Savas.I;
        // maç sürerken belirli aralıklarla en iyiler gösterilir
        if (s.basladi && s.kazanan < 0)
        {
            panoT -= dt;
            if (panoT <= 0)
            {
                panoT = 180; // 3 dk'da bir
                string t = Olaylar.EnIyiler();
                if (t.Length > 0)
                { anSira.Insert(0, new AnS { ad = "", res = "", yazi = t, t = -1 }); while (anSira.Count > 2) anSira.RemoveAt(anSira.Count - 1); }
            }
        }
        float gecen = Time.unscaledTime - anT;
        // A new notice shows only 7 s after the previous one, with screen texts on, no winner, and
        // the victory band faded.
        if (gecen > 7 && anSira.Count > 0 && yazilarAcik && s.kazanan < 0 && zaferG.alpha < 0.05f)
        {
            var oge = anSira[0];
            anSira.RemoveAt(0);
            // Records the time for the 40-second name cooldown checked in An.
            if (oge.ad.Length > 0) anSon[oge.ad] = Time.unscaledTime;
            anT = Time.unscaledTime;
            gecen = 0;
            // Uses only an already cached photo; a missing one starts downloading for next time.
            var yuz = oge.ad.Length > 0 ? YuzAl(oge.res) : null; // önce önbellekten bak
            bool yuzVar = yuz != null;
            anY.text = oge.t < 0 ? "<color=#FFD67A>ÖNE ÇIKANLAR</color>     " + oge.yazi : "<color=#FFD67A>@" + oge.ad + "</color>    " + oge.yazi;
            // Width is the text plus 100 px with a photo or 44 without, clamped to 360–1000; a
            // 500-px text with a photo gives 600, stripe at -288 and photo at -254.
            float gw = Mathf.Clamp(anY.preferredWidth + (yuzVar ? 100 : 44), 360, 1000);
            anZemin.rectTransform.sizeDelta = new Vector2(gw, 64);
            anSerit.rectTransform.anchoredPosition = new Vector2(-gw / 2 + 12, 0);
            anSerit.color = oge.t < 0 ? ALTIN : TAKIM[oge.t];
            anYuz.texture = yuz;
            anYuz.enabled = yuzVar;
            anYuz.rectTransform.anchoredPosition = new Vector2(-gw / 2 + 46, 0);
            anY.rectTransform.anchoredPosition = new Vector2(yuzVar ? 34 : 4, 0); // yüz varken yazı sağa kayar
        }
        // Fades in over 0.25 s, holds until 4 s, fades out by 4.4 s, and stays hidden until the
        // 7-second gap has passed.
        float v = gecen < 0.25f ? gecen / 0.25f : gecen < 4 ? 1 : Mathf.Clamp01(1 - (gecen - 4) / 0.4f);
        // After a winner is decided the alpha can only fall, at 4 per second.
        if (s.kazanan >= 0) v = Mathf.Min(v, anG.alpha - dt * 4); // zaferle birlikte sadece söner
        anG.alpha = Mathf.Max(0, v);
        // Slides in from 30 px left during the 0.25-second fade-in.
        anP.anchoredPosition = new Vector2(-30 * (1 - Mathf.Clamp01(gecen / 0.25f)), -968);
    }

    void EtiketKur()
    {
        var e = Kutu(oyun, "etiket");
        // 24 pooled tags anchored at the bottom-left corner, so anchoredPosition is in the canvas
        // coordinates EtiketKare computes.
        for (int i = 0; i < 24; i++)
        {
            var r = new GameObject("e").AddComponent<RectTransform>();
            r.SetParent(e, false);
            r.anchorMin = r.anchorMax = Vector2.zero;
            r.sizeDelta = new Vector2(200, 34);
            var zemin = Im(r, Gecis(), new Color(0, 0, 0, 0.42f), ORT, Vector2.zero, new Vector2(150, 34));
            // Thin underline that EtiketKare tints with the unit's team colour.
            var im = Im(r, Gecis(), MAVI, ORT, new Vector2(0, -19), new Vector2(110, 5));
            var t = Yz(r, "", 28, Color.white, ORT, Vector2.zero, new Vector2(260, 34), TextAnchor.MiddleCenter, true, 1.6f);
            var yuz = new GameObject("yuz").AddComponent<RawImage>();
            yuz.transform.SetParent(r, false);
            yuz.raycastTarget = false;
            yuz.rectTransform.sizeDelta = new Vector2(40, 40);
            yuz.enabled = false;
            etiketler.Add(new Etiket { r = r, t = t, im = im, zemin = zemin, yuz = yuz, res = "" });
            r.gameObject.SetActive(false);
        }
    }

    Texture2D YuzAl(string u)
    {   // önbellekteki yuvarlak fotoğrafı verir
        if (string.IsNullOrEmpty(u)) return null;
        // A stored null means the download is running, so repeated calls every frame do not start
        // it again.
        if (yuzler.TryGetValue(u, out var hazir)) return hazir; // null: indiriliyor
        StartCoroutine(Yuz(u, null)); // yoksa indir
        return null;
    }

    // Nokta açık bir panelin altında mı
    bool Kapali(Vector2 p)
    {
        foreach (var m in satirlar)
            if (m.g.alpha > 0.05f && Icinde(m.r, p)) return true;
        // Any visible victory band hides every tag, wherever the point is.
        if (zaferG && zaferG.alpha > 0.05f) return true;
        if (ipucuG && ipucuG.alpha > 0.05f && Icinde(ipucuR, p)) return true;
        if (anG && anG.alpha > 0.05f && Icinde(anZemin.rectTransform, p)) return true;
        if (turG && turG.alpha > 0.05f && Icinde(turP, p)) return true;
        // The announcement panel counts until 0.3 s after its timer ends, matching its fade-out.
        if (duyuru && duyuruT > -0.3f) return Icinde(duyuru, p);
        return false;
    }
    bool Icinde(RectTransform q, Vector2 p)
    {
        // World corners are converted into kok space and shifted to a bottom-left origin, the same
        // frame as the tag positions.
        q.GetWorldCorners(kose);
        // kenarlara pay bırakılır
        var a = (Vector2)kok.InverseTransformPoint(kose[0]) - kok.rect.min;
        var c = (Vector2)kok.InverseTransformPoint(kose[2]) - kok.rect.min;
        // The box is widened by 120 px left and right and 26 px up and down, so tags near a panel
        // are hidden too.
        return p.x > a.x - 120 && p.x < c.x + 120 && p.y > a.y - 26 && p.y < c.y + 26;
    }
    readonly Vector3[] kose = new Vector3[4];
    readonly List<Vector2> dolu = new List<Vector2>();

    void EtiketKare()
    {
        var kamera = Camera.main;
        int k = 0;
        dolu.Clear();
        // No tags while the menu is open, texts are off, or there is no main camera; the loop at
        // the end then hides them all.
        if (kamera && !menuAcik && yazilarAcik)
            for (int i = Savas.I.hepsi.Count - 1; i >= 0; i--)
            {
                var bir = Savas.I.hepsi[i];
                if (k >= etiketler.Count) break;
                // Skips units whose isimT is not positive, units without a name, and dead units.
                if (bir.isimT <= 0 || bir.isim.Length == 0 || !bir.canli) continue; // yalnız adı olan canlı birimler
                // The label sits higher over helicopters (5) and vehicles (3.6) than over soldiers
                // (2.45).
                float hv = bir.tur == Tur.Helikopter ? 5f : bir.Arac ? 3.6f : 2.45f;
                var p = kamera.WorldToViewportPoint(bir.transform.position + Vector3.up * hv);
                // Drops points closer than 4 or farther than 70 along the view, and those outside
                // the central band of the screen.
                if (p.z < 4f || p.z > 70 || p.x < 0.17f || p.x > 0.83f || p.y < 0.37f || p.y > 0.735f) continue;
                // Viewport fractions times the canvas rect size give a position from the
                // bottom-left corner.
                var sp = new Vector2(p.x * kok.rect.width, p.y * kok.rect.height);
                if (Kapali(sp)) continue;
                bool cakis = false;
                foreach (var d in dolu)
                    if (Mathf.Abs(d.x - sp.x) < 150 && Mathf.Abs(d.y - sp.y) < 40) cakis = true;
                if (cakis) continue;
                dolu.Add(sp);
                var e = etiketler[k++];
                e.r.gameObject.SetActive(true);
                e.r.anchoredPosition = sp;
                var yz = YuzAl(bir.resim);
                bool yuzVar = yz != null;
                // Layout is rebuilt only when the name or photo state changes, avoiding a width
                // measurement every frame.
                if (e.t.text != bir.isim || e.res != (yuzVar ? bir.resim : ""))
                {
                    e.t.text = bir.isim;
                    e.res = yuzVar ? bir.resim : "";
                    // Width is max(90, text+50) plus 40 for a photo; a 120-px name with a photo
                    // gives 210, photo centre at -83 and text shifted 20.
                    float w = Mathf.Max(90, e.t.preferredWidth + 50) + (yuzVar ? 40 : 0);
                    e.zemin.rectTransform.sizeDelta = new Vector2(w, 40);
                    e.im.rectTransform.sizeDelta = new Vector2(w * 0.8f, 5);
                    e.im.rectTransform.anchoredPosition = new Vector2(0, -22);
                    e.t.rectTransform.anchoredPosition = new Vector2(yuzVar ? 20 : 0, 0);
                    e.yuz.rectTransform.anchoredPosition = new Vector2(-w / 2 + 22, 0);
                    e.yuz.texture = yz;
                    e.yuz.enabled = yuzVar;
                }
                e.im.color = TAKIM[bir.takim];
                // Scale 26/depth, clamped to 0.62–1.05: depth 20 gives 1.05 (1.3 clamped), depth
                // 40 gives 0.65.
                float u = Mathf.Clamp(26f / p.z, 0.62f, 1.05f); // uzaktakiler küçülür — kalabalıkta binmesin
                e.r.localScale = Vector3.one * u;
            }
        // Tags beyond the last one used this frame are deactivated.
        for (; k < etiketler.Count; k++)
            if (etiketler[k].r.gameObject.activeSelf) etiketler[k].r.gameObject.SetActive(false);
    }

    void ZaferKur()
    {
        // Zafer bandı ekranın üst yarısında
        zaferP = new GameObject("zafer").AddComponent<RectTransform>();
        zaferP.SetParent(kok, false);
        // Anchored 60% up the screen and hidden until Zafer sets its timer.
        zaferP.anchorMin = zaferP.anchorMax = new Vector2(0.5f, 0.6f);
        zaferP.sizeDelta = new Vector2(1080, 300);
        zaferG = zaferP.gameObject.AddComponent<CanvasGroup>();
        zaferG.alpha = 0;
        zaferG.blocksRaycasts = false;
        Im(zaferP, Gecis(), new Color(0.010f, 0.015f, 0.025f, 0.8f), ORT, Vector2.zero, new Vector2(1240, 250));
        zaferS = Im(zaferP, Gecis(), MAVI, ORT, new Vector2(0, 122), new Vector2(1240, 10)); // takım renginde ince ışık çizgisi
        Im(zaferP, Gecis(), new Color(1, 1, 1, 0.4f), ORT, new Vector2(0, -122), new Vector2(1240, 4));
        // Side plates are moved by Update from ±760 toward ±470 as the band fades in.
        zaferSol = Im(zaferP, Egik(1), Color.white, ORT, new Vector2(-560, 0), new Vector2(260, 200)).rectTransform; // yanlardan yaklaşan plakalar
        zaferSag = Im(zaferP, Egik(-1), Color.white, ORT, new Vector2(560, 0), new Vector2(260, 200)).rectTransform;
        zaferY = Yz(zaferP, "", 138, Color.white, ORT, new Vector2(0, 30), new Vector2(1000, 140), TextAnchor.MiddleCenter, true, 4, true);
        zaferA = Yz(zaferP, "", 54, ALTIN, ORT, new Vector2(0, -70), new Vector2(900, 60), TextAnchor.MiddleCenter, true, 2.4f);

        var ok = new GameObject("onecikan").AddComponent<RectTransform>();
        ok.SetParent(zaferP, false);
        ok.sizeDelta = new Vector2(1080, 116);
        ok.anchoredPosition = new Vector2(0, -190);
        zaferOk = ok.gameObject;
        // Highlights sub-panel; Zafer shows it only when there is text to show.
        Im(ok, Gecis(), new Color(0.010f, 0.015f, 0.025f, 0.78f), ORT, Vector2.zero, new Vector2(1000, 112));
        Yz(ok, "ÖNE ÇIKANLAR", 30, ALTIN, ORT, new Vector2(0, 30), new Vector2(800, 36), TextAnchor.MiddleCenter, true, 2f); // panonun kendi başlığı
        zaferO = Yz(ok, "", 48, Color.white, ORT, new Vector2(0, -16), new Vector2(980, 60), TextAnchor.MiddleCenter, true, 2.4f);
    }

    public void Zafer(int t)
    {
        // Keeps the band up for 7.2 s; Update fades it at 3 per second.
        zaferT = 7.2f;
        zaferY.text = t == 0 ? "MAVİ TAKIM" : "KIRMIZI TAKIM";
        zaferY.color = t == 0 ? new Color(0.7f, 0.86f, 1f) : new Color(1f, 0.76f, 0.7f);
        zaferA.text = "KÖYÜ ALDI";
        zaferO.text = Olaylar.OneCikanlar(t);
        // Hidden when Olaylar.OneCikanlar returns an empty string.
        zaferOk.SetActive(zaferO.text.Length > 0);
        zaferS.color = TAKIM[t];
        zaferSol.GetComponent<Image>().color = zaferSag.GetComponent<Image>().color = TAKIM[t];
    }

    void TurKur()
    {
        turP = new GameObject("tur").AddComponent<RectTransform>();
        turP.SetParent(kok, false);
        // Anchored 62% up, just above the victory band.
        turP.anchorMin = turP.anchorMax = new Vector2(0.5f, 0.62f);
        turP.sizeDelta = new Vector2(1080, 200);
        turG = turP.gameObject.AddComponent<CanvasGroup>();
        turG.alpha = 0;
        turG.blocksRaycasts = false;
        Im(turP, Gecis(), new Color(0.010f, 0.015f, 0.025f, 0.62f), ORT, Vector2.zero, new Vector2(1000, 176));
        turB = Yz(turP, "", 108, Color.white, ORT, new Vector2(0, 24), new Vector2(900, 110), TextAnchor.MiddleCenter, true, 3f, true);
        turAlt = Yz(turP, "", 42, ALTIN, ORT, new Vector2(0, -52), new Vector2(900, 50), TextAnchor.MiddleCenter, true, 2f);
    }

    public void YeniTur()
    {
        Seslendirme.I?.TurBasi(Savas.I.tur);
        // Starting a round ends any victory band at once.
        zaferT = 0;
        turT = 3.2f;
        // Expands the top panel again for six seconds.
        ustT = 6;
        turB.text = Savas.I.tur + ". TUR";
        // Theme names cycle by round: round 5 gives index (5-1)%4 = 0.
        turAlt.text = TEMA_AD[(Savas.I.tur - 1) % TEMA_AD.Length];
    }

    static readonly string[] TEMA_AD = { "ÖĞLE", "GÜN BATIMI", "GECE", "SABAH" };

    // ---------------- Ana menü ----------------
    void Menu()
    {
        menu = Kutu(kok, "menu").gameObject;
        var m = menu.transform;

        // Menü arkasını karartan katman
        var kg = new GameObject("MenuKarart");
        // A separate overlay canvas with sort order 9 darkens the game behind the menu and below
        // the UI canvas; Basla and Escape toggle it with the menu.
        var c = kg.AddComponent<Canvas>();
        c.renderMode = RenderMode.ScreenSpaceOverlay;
        c.sortingOrder = 9;
        var bl = new GameObject("k").AddComponent<Image>();
        bl.transform.SetParent(kg.transform, false);
        bl.sprite = Karart();
        bl.raycastTarget = false;
        var rr = bl.rectTransform;
        rr.anchorMin = Vector2.zero;
        rr.anchorMax = Vector2.one;
        rr.offsetMin = rr.offsetMax = Vector2.zero;
        menuKarart = kg;
        // Menü açıkken arkadaki tıklamaları tutar
        Im(m, null, new Color(0, 0, 0, 0), ORT, Vector2.zero, new Vector2(4000, 4000)).raycastTarget = true;

        Color soluk = new Color(0.64f, 0.69f, 0.77f), ayrac = new Color(1, 1, 1, 0.18f);
        Color satirR = new Color(0.085f, 0.095f, 0.125f, 0.96f); // bütün menü satırları aynı zemin
        float sy;

        // Adds a button row at the current sy and moves sy down 76. A click runs degis, then
        // rereads deger to refresh the label, so the order of calls sets the order on screen.
        void Ayar(string ad, Func<string> deger, Action degis)
        {
            var zemin = Im(m, Duz(), satirR, ORT, new Vector2(0, sy), new Vector2(680, 68));
            zemin.raycastTarget = true;
            var btn = zemin.gameObject.AddComponent<Button>();
            Renk(btn);
            sy -= 76;
            Yz(zemin.transform, ad, 30, soluk, ORT, new Vector2(-10, 0), new Vector2(620, 60), TextAnchor.MiddleLeft, true, 0);
            var v = Yz(zemin.transform, deger() + "   ›", 32, Color.white, ORT, new Vector2(10, 0), new Vector2(620, 60), TextAnchor.MiddleRight, true, 0);
            btn.onClick.AddListener(() => { degis(); v.text = deger() + "   ›"; });
        }

        {
            Im(m, Amblem(0), MAVI, ORT, new Vector2(-128, 772), new Vector2(104, 104), false);
            Im(m, Amblem(1), KIRMIZI, ORT, new Vector2(128, 772), new Vector2(104, 104), false);
            Yz(m, "VS", 50, new Color(1, 1, 1, 0.85f), ORT, new Vector2(0, 772), new Vector2(160, 70), TextAnchor.MiddleCenter, true, 1.5f);

            Yz(m, "CEPHE HATTI", 176, Color.white, ORT, new Vector2(0, 612), new Vector2(1060, 190), TextAnchor.MiddleCenter, true, 3, true);
            Im(m, Duz(), ayrac, ORT, new Vector2(-336, 502), new Vector2(160, 3));
            Im(m, Duz(), ayrac, ORT, new Vector2(336, 502), new Vector2(160, 3));
            Yz(m, "İKİ TAKIM  ·  TEK CEPHE", 40, ALTIN, ORT, new Vector2(0, 502), new Vector2(500, 50), TextAnchor.MiddleCenter, true, 0);
            Im(m, Duz(), MAVI, ORT, new Vector2(-121, 458), new Vector2(238, 5));
            Im(m, Duz(), KIRMIZI, ORT, new Vector2(121, 458), new Vector2(238, 5));

            // ---------------- Ana panel ----------------
            Im(m, Kart(), Color.white, ORT, new Vector2(0, -50), new Vector2(760, 882));

            Yz(m, "OYUN KODU", 28, soluk, ORT, new Vector2(0, 352), new Vector2(600, 36), TextAnchor.MiddleCenter, true, 0); // buton değil yönerge
            var al = Im(m, Levha(), Color.white, ORT, new Vector2(0, 284), new Vector2(680, 96)); // kod yuvası
            al.raycastTarget = true;
            // Code field; the Levha plate is its click area.
            kodAlan = al.gameObject.AddComponent<InputField>();
            var gorsel = Yz(al.transform, "", 52, Color.white, ORT, Vector2.zero, new Vector2(600, 84), TextAnchor.MiddleCenter, true, 0);
            gorsel.supportRichText = false;
            var ipucu = Yz(al.transform, "CP-XXXX-XXXX", 52, new Color(1, 1, 1, 0.25f), ORT, Vector2.zero, new Vector2(600, 84), TextAnchor.MiddleCenter, true, 0);
            kodAlan.textComponent = gorsel;
            kodAlan.placeholder = ipucu;
            kodAlan.text = PlayerPrefs.GetString("kod", "");
            // On end of edit the code is normalised, written back, saved, and the connection
            // restarted.
            kodAlan.onEndEdit.AddListener(v => { v = Baglanti.KodDuzelt(v); kodAlan.text = v; PlayerPrefs.SetString("kod", v); Baglanti.I?.YenidenBasla(); });

            // Status line written by MenuDurum.
            menuDurum = Yz(m, "", 32, ALTIN, ORT, new Vector2(0, 212), new Vector2(700, 44), TextAnchor.MiddleCenter, false, 0);

            // Büyük yeşil onay — tek ana hareket
            var bs = Im(m, Duz(), Color.white, ORT, new Vector2(0, 124), new Vector2(680, 118));
            bs.raycastTarget = true;
            Gr(bs, new Color(0.33f, 0.55f, 0.27f), new Color(0.15f, 0.31f, 0.14f));
            Im(bs.transform, Duz(), new Color(1, 1, 1, 0.32f), ORT, new Vector2(0, 56), new Vector2(660, 2));
            var b = bs.gameObject.AddComponent<Button>();
            Renk(b);
            // The large button starts the game through Basla.
            b.onClick.AddListener(Basla);
            Yz(bs.transform, "YAYINA HAZIRIM", 60, Color.white, ORT, new Vector2(0, 2), new Vector2(680, 118), TextAnchor.MiddleCenter, true, 1.2f);

            // --- Ayarlar: her biri basılabilir düğme ---
            sy = 20; // ayar satırları 20'den aşağı, eşit aralıkla
            // Saved mode is clamped to 0–2; a -tablo argument replaces it when present.
            kenarKip = Mathf.Clamp(PlayerPrefs.GetInt("tablo3", 0), 0, 2);
            if (Oyun.Arg("-tablo") != null) kenarKip = int.Parse(Oyun.Arg("-tablo"));
            yazilarAcik = PlayerPrefs.GetInt("yazilar", 1) == 1;
            Olaylar.eylemAcik = PlayerPrefs.GetInt("eylem", 1) == 1;
            // Quality cycles through four levels: 3 wraps back to 0.
            Ayar("GÖRÜNTÜ KALİTESİ", () => Oyun.KALITE[Oyun.kalite], () => Oyun.Kalite((Oyun.kalite + 1) % 4, true));
            Ayar("SES", () => "%" + Mathf.RoundToInt(Ses.genel * 100), () =>
            {
                // Volume rises in steps of 0.2 up to 1, and from above 0.95 goes back to 0, then
                // is saved.
                Ses.genel = Ses.genel > 0.95f ? 0 : Mathf.Min(1, Ses.genel + 0.2f);
                PlayerPrefs.SetFloat("ses", Ses.genel);
            });
            Ayar("NASIL OYNANIR TABLOSU", () => kenarKip == 2 ? "SABİT" : kenarKip == 1 ? "KISA" : "KAPALI", () =>
            {
                // Cycles 0→1→2→0; choosing mode 1 shows the table for 8 s at once, while the
                // others clear the timer.
                kenarKip = (kenarKip + 1) % 3;
                PlayerPrefs.SetInt("tablo3", kenarKip);
                kenarT = kenarKip == 1 ? 8 : 0;
            });
            Ayar("EKRAN YAZILARI", () => yazilarAcik ? "AÇIK" : "KAPALI", () =>
            {
                yazilarAcik = !yazilarAcik;
                PlayerPrefs.SetInt("yazilar", yazilarAcik ? 1 : 0);
            });
            Ayar("EYLEMLER", () => Olaylar.eylemAcik ? "AÇIK" : "KAPALI", () =>
            {
                Olaylar.eylemAcik = !Olaylar.eylemAcik;
                PlayerPrefs.SetInt("eylem", Olaylar.eylemAcik ? 1 : 0);
            });
            Ayar("SESLENDİRME", () => Seslendirme.KIP_AD[Seslendirme.kip], Seslendirme.KipDegis);
        }
        // Çıkış
        {
            var db = Im(m, Duz(), satirR, ORT, new Vector2(0, sy + 4), new Vector2(680, 58));
            db.raycastTarget = true;
            var b = db.gameObject.AddComponent<Button>();
            Renk(b);
            b.onClick.AddListener(Application.Quit);
            Yz(db.transform, "OYUNDAN ÇIK", 30, new Color(1f, 0.47f, 0.42f), ORT, Vector2.zero, new Vector2(680, 58), TextAnchor.MiddleCenter, true, 0);
        }

        Yz(m, "YAYINCI TUŞLARI", 26, ALTIN, ORT, new Vector2(0, -540), new Vector2(600, 34), TextAnchor.MiddleCenter, true, 0);
        var tus = new[] { "F", "D", "S", "J", "1", "2", "T", "ESC" };
        var ne = new[] { "İşaret fişeği", "Drone çekimi", "Sis", "Jet geçişi", "Hoş geldiniz", "Teşekkürler", "Nasıl oynanır", "Menü" };
        // iki sütun: tuş ve açıklaması yan yana
        for (int i = 0; i < tus.Length; i++)
        {
            // Two columns at x -330 and 30, with rows every 54 px starting at -594.
            float x = i % 2 == 0 ? -330f : 30f, yt = -594 - (i / 2) * 54;
            // Multi-character keys such as ESC get an 82-px cap, single letters 52 px.
            float gen = tus[i].Length > 1 ? 82f : 52f;
            Im(m, Tus(), Color.white, ORT, new Vector2(x + gen / 2, yt), new Vector2(gen, 46));
            Yz(m, tus[i], 26, Color.white, ORT, new Vector2(x + gen / 2, yt + 1), new Vector2(gen, 46), TextAnchor.MiddleCenter, true, 0);
            // The 300-px label box is centred so its left edge sits 16 px after the key cap.
            Yz(m, ne[i], 29, new Color(1, 1, 1, 0.86f), ORT, new Vector2(x + gen + 16 + 150, yt), new Vector2(300, 46), TextAnchor.MiddleLeft, false, 0);
        }

        // Yeni sürüm çıkınca görünür — tıklayınca indirme sayfasına gider
        surumDugme = Dugme(m, "", new Vector2(0, -918), new Vector2(680, 64), new Color(0.95f, 0.72f, 0.24f), new Color(0.60f, 0.36f, 0.06f), 32, () => { if (!string.IsNullOrEmpty(surumAdres)) Application.OpenURL(surumAdres); }).gameObject;
        surumDugme.SetActive(false);

        Yz(m, "sürüm 1.2.0    ·    ObneRex", 26, new Color(1, 1, 1, 0.45f), ORT, new Vector2(0, -836), new Vector2(800, 36), TextAnchor.MiddleCenter, false, 0);
        Yz(m, "Ses: Ayla Örnek (ses-ornek.example), ornekses – CC BY 3.0    ·    Asker gövdesi: Microsoft Rocketbox, MIT", 21, new Color(1, 1, 1, 0.32f), ORT, new Vector2(0, -870), new Vector2(1000, 32), TextAnchor.MiddleCenter, false, 0);
    }

    static void Renk(Button b)
    {
        var c = b.colors;
        // A highlight above 1 brightens the button; selected stays white so a clicked button does
        // not keep a tint.
        c.highlightedColor = new Color(1.25f, 1.25f, 1.25f); c.pressedColor = new Color(0.78f, 0.78f, 0.78f); c.selectedColor = Color.white; c.colorMultiplier = 1;
        c.fadeDuration = 0.08f;
        b.colors = c;
    }

    // ---------------- Prosedürel parlak cam/ışık yüzey spritelar ----------------
    static Sprite Duz() // ince düz plaka — kenarları SDF örneklemesiyle yumuşatılan
    {
        // Small rounded square with radius 8 and a 12-px border, used for most flat plates and
        // bars.
        return Al("duz", () => Ciz(48, 48, (x, y) => KutuSdf(x - 24, y - 24, 23, 23, 8) < 0 ? G(1, 1) : G(1, 0), new Vector4(12, 12, 12, 12)));
    }

    static Sprite Kart() // üstü aydınlık, alta derinleşen cam panel — 9 dilimli
    {
        return Al("kart", () => Ciz(96, 96, (x, y) =>
        {
            float d = KutuSdf(x - 48, y - 48, 47, 47, 14);
            if (d > 0) return G(1, 0);
            // Faint 1.6-px rim; the body is dark blue-grey at alpha 0.84, slightly lighter toward
            // the top.
            if (d > -1.6f) return new Color(1, 1, 1, 0.16f); // kenar vurgusu
            float v = y / 96f; // 0 alt — 1 üst
            return new Color(0.030f + 0.012f * v, 0.036f + 0.014f * v, 0.050f + 0.016f * v, 0.84f);
        }, new Vector4(24, 24, 24, 24)));
    }

    static Sprite Tus() // yuvarlatılmış tuş spritesı — açık kenarlı
    {
        return Al("tus", () => Ciz(48, 48, (x, y) =>
        {
            float d = KutuSdf(x - 24, y - 24, 23, 23, 7);
            if (d > 0) return G(1, 0);
            // 2-px light rim around a dark key face.
            if (d > -2f) return new Color(1, 1, 1, 0.62f);
            return new Color(0.10f, 0.115f, 0.15f, 0.92f);
        }, new Vector4(12, 12, 12, 12)));
    }

    static Sprite Karart() // menü arkası karartma — dikey geçişli
    {
        return Al("karart", () => Ciz(8, 256, (x, y) =>
        {
            // göz hizası bandı biraz daha açık kalır
            float d = Mathf.Abs(y / 256f - 0.56f) / 0.56f;
            // Alpha is 0.72 at that band and 0.96 at the bottom; at the top d≈0.79 gives about
            // 0.90.
            return new Color(0.008f, 0.012f, 0.022f, Mathf.Clamp01(0.72f + 0.24f * Mathf.Pow(d, 1.3f)));
        }, Vector4.zero));
    }

    Button Dugme(Transform p, string m, Vector2 yer, Vector2 boy, Color c, Color c2, int b, Action a)
    {
        // Gradient-tinted pill button with its own highlight and press colours; a is optional.
        var r = Im(p, Cubuk(), Color.white, ORT, yer, boy);
        r.raycastTarget = true;
        Gr(r, c, c2);
        var btn = r.gameObject.AddComponent<Button>();
        var cl = btn.colors;
        cl.highlightedColor = new Color(1.2f, 1.2f, 1.2f);
        cl.pressedColor = new Color(0.75f, 0.75f, 0.75f);
        cl.colorMultiplier = 1;
        btn.colors = cl;
        if (a != null) btn.onClick.AddListener(() => a());
        Yz(r.transform, m, b, Color.white, ORT, Vector2.zero, boy, TextAnchor.MiddleCenter, true, 1.8f, true);
        return btn;
    }

    public void Basla()
    {
        // Hides the menu and darkening. Escape in Update only toggles visibility and never reaches
        // this method.
        menuAcik = false;
        menu.SetActive(false);
        if (menuKarart) menuKarart.SetActive(false);
        // The first round banner and the mode-1 table show only the first time the battle starts.
        if (!Savas.I.basladi)
        {
            YeniTur();
            if (kenarKip == 1) TabloGoster(11);
        }
        Savas.I.basladi = true;
        // Reports ready to the connection each time, even when the battle was already running.
        Baglanti.I?.HazirGonder();
    }

    public void MenuDurum(string m)
    {
        if (menuDurum) menuDurum.text = m;
    }

    /// <summary>
    /// Pulse scale 1 + 0.22·sin(πt): 1 at t=0 and t=1 and 1.22 at t=0.5, so as v falls from 1 an
    /// item swells and settles.
    /// </summary>
    static float Yay(float t) { return 1f + Mathf.Sin(Mathf.Clamp01(t) * Mathf.PI) * 0.22f; }

    void Update()
    {
        // Nothing runs before Kur has created the canvas.
        if (!tuval) return;
        float dt = Time.unscaledDeltaTime;
        var s = Savas.I;

        var k = Keyboard.current;
        // Escape toggles the menu except in test mode.
        if (k != null && k.escapeKey.wasPressedThisFrame && !Oyun.test)
        {
            menuAcik = !menuAcik;
            menu.SetActive(menuAcik);
            if (menuKarart) menuKarart.SetActive(menuAcik);
        }
        oyun.gameObject.SetActive(!menuAcik);
        // While the menu is open every timer below is frozen, since none of them advance.
        if (menuAcik) return;

        // Taraf alanları ucuna dayanmasın
        cubuk = Mathf.Lerp(cubuk, 0.5f + s.F / Savas.TUR_SINIR * 0.5f, dt * 3);
        const float iz = 880; // şeridin içi
        // Keeps each side at least 104 px: a fraction of 0.75 gives blue 660 and red 220.
        float mW = Mathf.Clamp(iz * cubuk, 104, iz - 104);
        cubukM.rectTransform.sizeDelta = new Vector2(mW - 2, 44);
        cubukK.rectTransform.sizeDelta = new Vector2(iz - mW - 2, 44);
        // The marker sits where the bars meet; with blue at 660 it is at x 220.
        cizgi.anchoredPosition = new Vector2(-440 + mW, -44);
        parilti.rectTransform.anchoredPosition = cizgi.anchoredPosition;
        // The sign of z picks the tint colour and its size the strength, mixed into a white glow
        // pulsing at about 0.64 Hz.
        float z = Mathf.Clamp(s.Fhiz * 1.6f, -1, 1);
        parilti.color = Color.Lerp(new Color(1, 1, 1, 0.35f + 0.15f * Mathf.Sin(Time.unscaledTime * 4)), z > 0 ? MAVI : KIRMIZI, Mathf.Abs(z) * 0.7f);
        okT += dt;
        // A uv width of (width-10)/46 keeps the arrows at a fixed 46-px pitch at any bar length;
        // the scroll speed grows with positive z.
        okM.uvRect = new Rect(-okT * (0.25f + Mathf.Max(0, z) * 1.4f), 0, (mW - 10) / 46, 1);
        // Red uses a negative uv width, mirroring the texture so its arrows point the other way,
        // and speeds up with negative z.
        okK.uvRect = new Rect(okT * -(0.25f + Mathf.Max(0, -z) * 1.4f), 0, -(iz - mW - 10) / 46, 1);

        for (int t = 0; t < 2; t++)
        {
            var sk = t == 0 ? skorM : skorK;
            if (skorEski[t] != s.zafer[t])
            {
                // A change sets the pop to 1 and brings back the full top panel for 5 s; the pop
                // then decays in about 0.83 s to 1.6× scale at most.
                if (skorEski[t] >= 0) { skorZ[t] = 1; ustT = 5; } // ilk atamada büyütme yok
                skorEski[t] = s.zafer[t]; sk.text = s.zafer[t].ToString();
            }
            skorZ[t] = Mathf.MoveTowards(skorZ[t], 0, dt * 1.2f);
            sk.transform.localScale = Vector3.one * (1f + skorZ[t] * 0.6f);
        }
        int ma = s.AskerSayi(0), ka = s.AskerSayi(1), ym = s.YedekSayi(0), yk = s.YedekSayi(1);
        // Reserve counts appear only when that team's side of the bar is wider than 320 px.
        sahaM.text = ma + (ym > 0 && mW > 320 ? "   <size=30>+" + ym + " yedek</size>" : "");
        sahaK.text = (yk > 0 && (iz - mW) > 320 ? "<size=30>+" + yk + " yedek</size>   " : "") + ka;
        turYazi.text = s.tur + ". TUR";

        kenarT -= dt;
        // The table shows in fixed mode or while its timer runs, but never during a victory band.
        kenarGrup.alpha = Mathf.MoveTowards(kenarGrup.alpha, (kenarKip == 2 || kenarT > 0) && zaferT <= 0 ? 1 : 0, dt * 3);
        ustT -= dt;
        // The victory band keeps the top panel expanded.
        if (zaferT > 0) ustT = 4;
        ustV = Mathf.MoveTowards(ustV, ustT > 0 ? 1 : 0, dt * 1.6f);
        bool karsilama = yazilarAcik && s.basladi && s.kazanan < 0 && duyuruT < -0.3f && zaferG.alpha < 0.05f;
        ipucuG.alpha = Mathf.MoveTowards(ipucuG.alpha, karsilama ? 1 : 0, dt * 3);
        // Scale goes from 0.66 to 1 and the top edge from -296 to -268 as ustV eases between 0 and
        // 1.
        ustPanel.localScale = Vector3.one * Mathf.Lerp(0.66f, 1f, Mathf.SmoothStep(0, 1, ustV));
        ustPanel.anchoredPosition = new Vector2(0, Mathf.Lerp(-296, -268, ustV));
        // The DEMO label shows when there is no connection object or it reports demo.
        demoYazi.SetActive(!sade && !reklam && (!Baglanti.I || Baglanti.I.Demo_));

        seritT -= dt;
        bool gorun = seritT > 0;
        seritG.alpha = Mathf.MoveTowards(seritG.alpha, gorun && yazilarAcik ? 1 : 0, dt * 3);
        // Clicks reach the strip only while it is timed visible in the yayinYok, uyku or
        // bulunamadi state.
        seritG.blocksRaycasts = gorun && (seritD == "yayinYok" || seritD == "uyku" || seritD == "bulunamadi");

        foreach (var o in ogeler)
        {
            // Each item's pulse decays over 1.25 s from a new gift.
            o.v = Mathf.MoveTowards(o.v, 0, dt * 0.8f);
            o.isik.color = new Color(1f, 0.8f, 0.4f, o.v * 0.9f);
            o.r.localScale = Vector3.one * Yay(o.v);
        }

        int y = 0;
        for (int i = 0; i < satirlar.Count; i++)
        {
            // Visits rows newest first with a non-negative modulo: with satirI 0 the order is 0,
            // 2, 1.
            var m = satirlar[((satirI - i) % satirlar.Count + satirlar.Count) % satirlar.Count];
            m.s -= dt;
            m.yas += dt;
            // After 2.5 s the gift line drops its count prefix.
            if (m.kisa != null && m.yas > 2.5f) { m.t2.text = m.kisa; m.kisa = null; }
            float h = m.s > 0 ? 1 : 0;
            m.g.alpha = Mathf.MoveTowards(m.g.alpha, h, dt * 4);
            // Live rows stack upward from -1180 in 66-px steps, newest at the bottom; expired rows
            // fade at 4 per second while sliding.
            m.r.anchoredPosition = Vector2.Lerp(m.r.anchoredPosition, new Vector2(0f, -1180 + y * 66), dt * 12);
            if (m.s > 0) y++;
        }

        AnKare(dt);

        duyuruT -= dt;
        // The next queued item starts 0.25 s after the previous one ended.
        if (duyuruT <= -0.25f && duyuruSira.Count > 0) // duyuru panosu: büyük armağanı gösterir; art arda gelenler sıraya girer
        {
            var d = duyuruSira.Dequeue();
            // When more than one item is still waiting, each shows for 1.8 s instead of 2.8 s.
            duyuruT = duyuruSira.Count > 1 ? 1.8f : 2.8f; // sıra uzunsa süre kısalır
            duyuruAd.text = "@" + d.ad; duyuruYazi.text = d.yazi;
            duyuruResim.texture = d.im;
            duyuruYuz.enabled = false;
            if (!string.IsNullOrEmpty(d.resim) && yuzler.TryGetValue(d.resim, out var sp) && sp)
            {
                duyuruYuz.texture = sp;
                duyuruYuz.enabled = true;
            }
            duyuruPlaka.color = TAKIM[d.t];
            // Enters from the team's side at ±500 and 1.25× scale, then eases to the centre.
            duyuru.anchoredPosition = new Vector2(d.t == 0 ? -500 : 500, -540);
            duyuru.localScale = Vector3.one * 1.25f;
        }
        duyuruG.alpha = Mathf.MoveTowards(duyuruG.alpha, duyuruT > 0 ? 1 : 0, dt * 5);
        // 1 - exp(-dt·k) makes the easing the same at any frame rate.
        duyuru.anchoredPosition = Vector2.Lerp(duyuru.anchoredPosition, new Vector2(0, -540), 1 - Mathf.Exp(-dt * 11f));
        duyuru.localScale = Vector3.Lerp(duyuru.localScale, Vector3.one, 1 - Mathf.Exp(-dt * 8f)); // üstel yaklaşım aşmaz

        // CanvasScaler ölçüsü yalnız oranla değişir.
        float oran = (float)Screen.width / Mathf.Max(1, Screen.height);
        // Narrower than 9:16 (0.5625) matches width, so the 1080-px layout fits across; otherwise
        // it matches height.
        olcekci.matchWidthOrHeight = oran < 0.5624f ? 0 : 1;
        zaferT -= dt;
        bool gosterZafer = zaferT > 0;
        zaferG.alpha = Mathf.MoveTowards(zaferG.alpha, gosterZafer ? 1 : 0, dt * 3);
        // The band starts at 1.18× and shrinks to 1× as it fades in.
        zaferP.localScale = Vector3.one * (1f + (1 - zaferG.alpha) * 0.18f);
        // Side plates move in from ±760 to ±470 as the band's alpha rises.
        float ayir = Mathf.Lerp(760, 470, zaferG.alpha);
        zaferSol.anchoredPosition = new Vector2(-ayir, 0);
        zaferSag.anchoredPosition = new Vector2(ayir, 0);
        turT -= dt;
        turG.alpha = Mathf.MoveTowards(turG.alpha, turT > 0 ? 1 : 0, dt * 2.5f);
        turP.localScale = Vector3.one * (1f + (1 - turG.alpha) * 0.12f);

        // The instruction label is held invisible every frame.
        yonergeG.alpha = 0;

        // Tags update last, so Kapali sees this frame's panel alphas.
        EtiketKare();
    }

    /// <summary>
    /// Table entry: its Olaylar row, graphics, and pulse value v set by Destek and decayed in
    /// Update.
    /// </summary>
    class Oge
    {
        public Olaylar.Satir s;
        public RectTransform r;
        public RawImage resim;
        public Image isik;
        public Image halka;
        public float v;
    }

    /// <summary>
    /// Pooled feed row: s is the remaining display time, yas the age, and kisa the pending gift
    /// text swapped in after 2.5 s.
    /// </summary>
    class SatirO
    {
        public RectTransform r;
        public Text t;
        public RawImage im;
        public Text t2;
        public CanvasGroup g;
        public Image serit;
        public float s;
        public float yas;
        public string kisa;
        public RawImage yuz;
    }

    /// <summary>
    /// Pooled name tag; res holds the photo URL currently shown, or an empty string when none is
    /// shown.
    /// </summary>
    class Etiket
    {
        public RectTransform r;
        public Text t;
        public Image im;
        public Image zemin;
        public RawImage yuz;
        public string res;
    }

    /// <summary>
    /// Queued notice: t is the team index, or -1 for a highlights entry with an empty name.
    /// </summary>
    class AnS
    {
        public string ad;
        public string res;
        public string yazi;
        public int t;
    }

    /// <summary>
    /// Queued announcement: the team, name and text, plus the icon texture taken when queued and
    /// the photo URL looked up when shown.
    /// </summary>
    struct DuyuruB
    {
        public int t;
        public string ad;
        public string yazi;
        public string resim;
        public Texture im;
    }
}
