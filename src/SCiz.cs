/*
 * Builds uGUI elements from code, with sprites rasterised at runtime. Ciz turns a shape function
 * into an antialiased, mipmapped sprite cached by name, and Yuv, Levha, Daire and Kenar supply
 * such functions. Im, Yz and Dugme place images, text and buttons at a single anchor point. Tuval
 * creates the overlay canvas they hang under and adds an input-system EventSystem if the scene
 * lacks one.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using System.Collections.Generic;

/// <summary>Vektörel arayüz çizimi: SDF sprite + üst örnekleme ile yumuşak kenar, 9-dilim kenarlık.</summary>
public static class SCiz
{
    private static readonly Dictionary<string, Sprite> S = new();
    public static Font kalin, yari;
    public static readonly Color[] TAKIM = { new Color(0.30f, 0.58f, 1f), new Color(1f, 0.34f, 0.26f) }; // mavi/kırmızı
    public static readonly Color ALTIN = new Color(1f, 0.82f, 0.42f);

    public static void Yukle()
    {
        // Fonts load once; if the load returned nothing, kalin stays null and the load is retried
        // on the next call.
        if (kalin) return;
        kalin = Resources.Load<Font>("Fonts/BarlowCondensed");
        yari = Resources.Load<Font>("Fonts/BarlowCondensedSB");
    }

    private static Sprite Ciz(string ad, int n, System.Func<float, float, Color> f, float kenar)
    {
        // A cached sprite is reused unless Unity has destroyed it, in which case it is rebuilt and
        // replaced in the cache.
        if (S.TryGetValue(ad, out var s) && s) return s;
        var t = new Texture2D(n, n, TextureFormat.RGBA32, true)
        { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Trilinear };
        var px = new Color[n * n]; // 3x3 üst örnekleme → yumuşak kenar
        for (int y = 0; y < n; y++) for (int x = 0; x < n; x++)
        {
            Color acc = Color.clear; float w = 0;
            for (int j = 0; j < 9; j++)
            {
                // Samples at 1/6, 1/2 and 5/6 of the pixel on each axis, a 3x3 grid.
                Color c = f(x + (j % 3 + .5f) / 3f, y + (j / 3 + .5f) / 3f);
                acc.r += c.r * c.a; acc.g += c.g * c.a; acc.b += c.b * c.a; w += c.a; // alfa-ağırlıklı ortalama
            }
            if (w > 0) { acc.r /= w; acc.g /= w; acc.b /= w; }
            // Alpha is the covered fraction: 6 opaque samples out of 9 give 0.667, and fully
            // transparent pixels keep black colour with zero alpha.
            acc.a = w / 9f;
            px[y * n + x] = acc;
        }
        t.SetPixels(px); t.Apply(true, false); // mip'ler piksellerden
        s = Sprite.Create(t, new Rect(0, 0, n, n), new Vector2(.5f, .5f), 100, 0, SpriteMeshType.FullRect, Vector4.one * kenar);
        S[ad] = s; return s;
    }

    /// <summary>
    /// Signed distance to a box of half-size b with corners rounded by r, centred on the origin and
    /// negative inside; at the centre of Yuv, dx = dy = -19, giving -19 - 12 = -31.
    /// </summary>
    private static float Sdf(float x, float y, float b, float r)
    {
        float dx = Mathf.Abs(x) - b + r, dy = Mathf.Abs(y) - b + r;
        return Mathf.Min(Mathf.Max(dx, dy), 0) + new Vector2(Mathf.Max(dx, 0), Mathf.Max(dy, 0)).magnitude - r;
    }

    /// <summary>Yuvarlatılmış dolu dikdörtgen (9-dilim).</summary>
    public static Sprite Yuv()
    {
        // A box of half-size 31 in a 64 pixel texture leaves a one-pixel clear margin, and the 22
        // pixel border spans the 12 pixel corner when sliced.
        return Ciz("s_yuv", 64, (x, y) => Sdf(x - 32f, y - 32f, 31f, 12f) < 0f ? Color.white : new Color(1, 1, 1, 0), 22f);
    }

    /// <summary>Koyu cam levha: açık kenar çizgisi + dikey gradyanlı dolgu.</summary>
    public static Sprite Levha()
    {
        return Ciz("s_levha", 96, (x, y) =>
        {
            float z = Sdf(x - 48f, y - 48f, 47f, 12f);
            if (z > 0f) return new Color(1, 1, 1, 0);
            // h runs from 0 at the bottom row to 1 at the top, so both the rim and the fill
            // brighten upward.
            float h = y / 96f;
            if (z > -2f) return new Color(1, 1, 1, 0.16f + 0.4f * h); // kenar çizgisi
            float c = Mathf.Lerp(0.03f, 0.075f, h);
            return new Color(c, c * 1.12f, c * 1.3f, 0.86f);
        }, 26f);
    }

    public static Sprite Daire()
    {
        // 961 is 31 squared, so this is a circle of radius 31 centred in the 64 pixel texture;
        // with no border, Im keeps it as a simple image.
        return Ciz("s_daire", 64, (x, y) => (x - 32f) * (x - 32f) + (y - 32f) * (y - 32f) < 961f ? Color.white : new Color(1, 1, 1, 0), 0);
    }

    /// <summary>Kenarlara doğru koyulaşan vinyet.</summary>
    public static Sprite Kenar()
    {
        return Ciz("s_kenar", 128, (x, y) =>
        {
            // Alpha is zero up to 0.55 of the radius and full from 1.05; at 0.8, a = 0.5 and the
            // squared alpha is 0.25.
            float a = Mathf.Clamp01((Mathf.Sqrt((x - 64f) * (x - 64f) + (y - 64f) * (y - 64f)) / 64f - 0.55f) / 0.5f);
            return new Color(1, 1, 1, a * a);
        }, 0);
    }

    public static Image Im(Transform p, Sprite s, Color c, Vector2 capa, Vector2 yer, Vector2 boy)
    {
        var i = new GameObject("i").AddComponent<Image>();
        i.transform.SetParent(p, false);
        // Images ignore raycasts so they never block clicks; Dugme turns this back on for its own
        // image.
        i.sprite = s; i.color = c; i.raycastTarget = false;
        if (s && s.border != Vector4.zero) i.type = Image.Type.Sliced;
        var r = i.rectTransform;
        // Both anchors sit on one point, so sizeDelta is the absolute size and yer is the offset
        // from that point.
        r.anchorMin = r.anchorMax = capa;
        r.pivot = new Vector2(.5f, .5f);
        r.anchoredPosition = yer; r.sizeDelta = boy;
        return i;
    }

    public static Text Yz(Transform p, string m, int b, Color c, Vector2 capa, Vector2 yer, Vector2 boy, TextAnchor h, bool k = true, float kontur = 1.6f)
    {
        Yukle();
        var y = new GameObject("y").AddComponent<Text>();
        y.transform.SetParent(p, false);
        y.font = k ? kalin : yari;
        y.fontSize = b; y.color = c; y.text = m; y.alignment = h;
        y.raycastTarget = false;
        y.horizontalOverflow = HorizontalWrapMode.Overflow;
        y.verticalOverflow = VerticalWrapMode.Overflow;
        y.supportRichText = false;
        var r = y.rectTransform;
        r.anchorMin = r.anchorMax = capa;
        r.pivot = new Vector2(.5f, .5f);
        r.anchoredPosition = yer; r.sizeDelta = boy;
        if (kontur > 0f)
        {
            var o = y.gameObject.AddComponent<Outline>();
            o.effectColor = new Color(0.01f, 0.012f, 0.02f, 0.85f);
            // The outline is offset right and down by kontur; a kontur of 0 adds no outline at
            // all.
            o.effectDistance = new Vector2(kontur, -kontur);
        }
        return y;
    }

    public static Button Dugme(Transform p, string m, int b, Vector2 capa, Vector2 yer, Vector2 boy, Color renk, UnityEngine.Events.UnityAction tik, out Text yazi)
    {
        var i = Im(p, Yuv(), renk, capa, yer, boy);
        i.raycastTarget = true;
        var d = i.gameObject.AddComponent<Button>();
        d.targetGraphic = i;
        var c = d.colors;
        c.highlightedColor = new Color(1.25f, 1.25f, 1.25f);
        c.pressedColor = new Color(0.8f, 0.8f, 0.8f);
        c.colorMultiplier = 1f;
        d.colors = c;
        d.onClick.AddListener(tik);
        yazi = Yz(i.transform, m, b, Color.white, new Vector2(.5f, .5f), Vector2.zero, boy, TextAnchor.MiddleCenter, true, 1.2f);
        return d;
    }

    public static Canvas Tuval(string ad, int sira, out RectTransform kok)
    {
        var g = new GameObject(ad);
        var can = g.AddComponent<Canvas>();
        can.renderMode = RenderMode.ScreenSpaceOverlay;
        can.sortingOrder = sira;
        var o = g.AddComponent<CanvasScaler>();
        o.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        o.referenceResolution = new Vector2(1920f, 1080f);
        o.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
        // A match of 1 scales by height only, so the canvas is always 1080 units tall and its
        // width follows the aspect ratio.
        o.matchWidthOrHeight = 1f;
        g.AddComponent<GraphicRaycaster>();
        kok = g.GetComponent<RectTransform>();
        // Buttons need an EventSystem to receive input; one is added only if the scene has none.
        if (!Object.FindFirstObjectByType<EventSystem>())
        {
            var es = new GameObject("ES");
            es.AddComponent<EventSystem>();
            es.AddComponent<InputSystemUIInputModule>();
        }
        return can;
    }
}
