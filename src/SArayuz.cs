/*
 * Builds and runs the city-mode HUD on one canvas, entirely from code. Kur creates every element
 * once: a pool of name labels, the HUD layer, a death overlay and the menu. Update then rewrites
 * those elements each frame from Sehir.I and its player, and LateUpdate places labels over the
 * nearest living soldiers. Other code sends events in through public methods such as Akis, Bildir,
 * Hasar, Vurus, YeniTur and Zafer; most of these just set a text and a timer that Update counts
 * down into a fade. Portraits and gift icons are fetched through the game server's /img route by
 * coroutines, and the feed and the labels share one cache of round portraits. The layout switches
 * between landscape and portrait when the screen shape flips, unless ReklamHud has frozen it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.InputSystem;

/// <summary>Şehir modu arayüzü, kodla kurulur: üstte takım sayıları ve şehir
/// hakimiyeti çubuğu, ortada tur ve zafer yazıları, altta can/mermi, solda
/// akış, askerlerin üstünde isim etiketleri ve ortada nişan.</summary>
public class SArayuz : MonoBehaviour
{
    /// <summary>
    /// Static handle set in Awake; if several instances wake, the last one to do so is kept.
    /// </summary>
    public static SArayuz I;
    Canvas tuval;
    /// <summary>
    /// Starts true so the menu is up before the first match; Imlec and the Escape handling read it
    /// to decide whether the cursor is locked.
    /// </summary>
    public bool menuAcik = true;
    RectTransform kok;
    GameObject menu, hud, olum;
    Text menuDurum, baslaY, takimY, kaliteY, sesY, spikerY, fareY, ekranY, mermiY, mermiAlt,
        kipY, bildirY, ipucuY, demoY, kunyeY;
    InputField kodAlan;
    Image mermiDolu, canDolu, hasarIm, nisan, olumKarart, olumDolu;
    const string IPUCU = "WASD yürü  ·  Shift koş  ·  Sol tık ateş  ·  Sağ tık nişan  ·  R şarjör  ·  V kamera  ·  E ileri ışınlan  ·  Q çatışmaya git  ·  Esc menü";
    /// <summary>
    /// In every two-element team array here, index 0 is the blue team and 1 the red, matching the 1
    /// - takim flip in the menu.
    /// </summary>
    Text[] sayiY = new Text[2], siraY = new Text[2];
    /// <summary>
    /// nisanC are the four arms of the crosshair; vurusC are the four strokes of the hit-marker X.
    /// </summary>
    Image[] nisanC = new Image[4], vurusC = new Image[4];
    /// <summary>
    /// Counted down in Update, which sets the alpha to ipucuT × 0.5, so the hint stays fully
    /// visible until 2 seconds remain and then fades over those 2 seconds.
    /// </summary>
    float ipucuT = 22f;              // denetim özeti bu kadar saniye sonra söner
    /// <summary>
    /// A ring of five feed rows that are reused in turn; Akis shows how the write index moves.
    /// </summary>
    readonly List<AkisS> akis = new List<AkisS>();
    static readonly Vector2 O = new Vector2(0.5f, 0.5f), UST = new Vector2(0.5f, 1f),
        ALT = new Vector2(0.5f, 0f), SOLALT = new Vector2(0f, 0f), SAGALT = new Vector2(1f, 0f),
        SOLUST = new Vector2(0f, 1f);
    /// <summary>
    /// yas starts at 99 so an unused row is already past its 6-second life and stays invisible.
    /// </summary>
    class AkisS { public RectTransform r; public CanvasGroup g; public Image serit, disk;
        public RawImage yuz; public Text t, harf; public float yas = 99f; }
    class Etiket { public RectTransform r; public CanvasGroup g; public Text t, harf; public Image disk; public RawImage yuz; }
    /// <summary>
    /// Size of the label pool and of the sorting buffers, so LateUpdate shows at most this many
    /// names.
    /// </summary>
    const int ETIKET = 40;
    readonly List<Etiket> etiketler = new List<Etiket>();
    /// <summary>
    /// yakin and yakinU are parallel buffers holding a soldier and its squared distance. LateUpdate
    /// keeps them sorted nearest first and clears each slot as it uses it.
    /// </summary>
    readonly SAsker[] yakin = new SAsker[ETIKET];
    readonly float[] yakinU = new float[ETIKET];
    Text turY, turAlt, zaferY, zaferA, zaferO; Image zaferS;
    CanvasGroup turG, zaferG; float turT, zaferT;
    /// <summary>
    /// hakC are the two domination fill bars and esikC the two win-threshold ticks.
    /// </summary>
    readonly Image[] hakC = new Image[2], esikC = new Image[2];
    /// <summary>
    /// hediyeIm and hediyeAd are parallel lists: the same index gives an icon and the gift name
    /// used to look up its picture.
    /// </summary>
    readonly List<RawImage> hediyeIm = new List<RawImage>();
    readonly List<string> hediyeAd = new List<string>();

    void Awake() { I = this; }

    /// <summary>
    /// Creates every object in sibling order. The label layer is added to kok first, so it draws
    /// behind the HUD, while the death overlay and the menu, added later, draw on top. Update and
    /// LateUpdate write into these fields without null checks, so this has to run before a match
    /// starts.
    /// </summary>
    public void Kur()
    {
        SCiz.Yukle();
        tuval = SCiz.Tuval("STuval", 10, out kok);

        //── Etiketler + baş yüzleri: en arkada çizilir
        RectTransform eK = new GameObject("etiketler").AddComponent<RectTransform>();
        eK.SetParent(kok, false);
        // The bottom-left anchor and pivot with zero offset make a label's anchoredPosition equal
        // to its screen pixel position divided by the canvas scale factor, which LateUpdate relies
        // on.
        eK.anchorMin = eK.anchorMax = Vector2.zero;
        eK.pivot = Vector2.zero;
        eK.anchoredPosition = Vector2.zero;
        for (int i = 0; i < ETIKET; i++)
        {
            Etiket e = new Etiket();
            e.r = new GameObject("e").AddComponent<RectTransform>();
            e.r.SetParent(eK, false);
            e.r.anchorMin = e.r.anchorMax = Vector2.zero;
            e.r.sizeDelta = new Vector2(10, 10);
            e.g = e.r.gameObject.AddComponent<CanvasGroup>();
            // Labels never catch clicks.
            e.g.blocksRaycasts = false;
            e.t = SCiz.Yz(e.r, "", 26, Color.white, O, Vector2.zero, new Vector2(300, 34),
                TextAnchor.MiddleLeft, true, 1.4f);
            e.disk = SCiz.Im(e.r, SCiz.Daire(), Color.white, O, Vector2.zero, new Vector2(34, 34));
            e.harf = SCiz.Yz(e.disk.transform, "", 24, Color.white, O, Vector2.zero, new Vector2(34, 34),
                TextAnchor.MiddleCenter, true, 0f);
            e.yuz = new GameObject("yuz").AddComponent<RawImage>();
            e.yuz.transform.SetParent(e.disk.transform, false);
            e.yuz.raycastTarget = false;
            e.yuz.rectTransform.sizeDelta = new Vector2(31, 31);
            // The portrait stays hidden until a cached face exists; the letter shows instead.
            e.yuz.enabled = false;
            // Each slot starts inactive, and LateUpdate activates only the slots it fills.
            e.r.gameObject.SetActive(false);
            etiketler.Add(e);
        }

        hud = new GameObject("hud");
        RectTransform hR = hud.AddComponent<RectTransform>();
        hR.SetParent(kok, false);
        hR.anchorMin = Vector2.zero;
        hR.anchorMax = Vector2.one;
        hR.offsetMax = Vector2.zero;
        hR.offsetMin = Vector2.zero;
        Transform p = hud.transform;

        //── Hasar: ekranın kenarında kırmızı kenarlık
        hasarIm = SCiz.Im(p, SCiz.Kenar(), new Color(0.75f, 0.04f, 0.02f, 0), O,
            Vector2.zero, Vector2.zero);
        // Stretched over the whole screen and created fully transparent; Hasar and Update drive
        // its alpha.
        RectTransform haR = hasarIm.rectTransform;
        haR.anchorMin = Vector2.zero;
        haR.anchorMax = Vector2.one;
        haR.offsetMax = haR.offsetMin = Vector2.zero;

        //── Nişan: ortada nokta, yayılmaya göre açılan dört çizgi; vuruşta çapraz işaret
        nisan = SCiz.Im(p, SCiz.Daire(), new Color(1, 1, 1, 0.9f), O, Vector2.zero, new Vector2(5, 5));
        for (int i = 0; i < 4; i++)
        {
            // Arms 0 and 1 are horizontal 10×2 bars that Update places left and right; arms 2 and
            // 3 are vertical 2×10 bars placed above and below, each at distance ara.
            nisanC[i] = SCiz.Im(nisan.transform, null, new Color(1, 1, 1, 0.8f), O,
                Vector2.zero, i < 2 ? new Vector2(10, 2) : new Vector2(2, 10));
            // Offsets are (9,9), (-9,9), (9,-9) and (-9,-9) for i = 0 to 3. Strokes 0 and 3 turn
            // +45° and 1 and 2 turn −45°, so each points at the centre and together they form an
            // X. The alpha stays at 0 until Vurus.
            vurusC[i] = SCiz.Im(p, null, new Color(1, 1, 1, 0), O,
                new Vector2(i % 2 == 0 ? 9 : -9, i < 2 ? 9 : -9), new Vector2(11, 2.5f));
            RectTransform vR = vurusC[i].rectTransform;
            vR.localRotation = Quaternion.Euler(0, 0, i == 0 || i == 3 ? 45 : -45);
            vurusC[i].raycastTarget = false;
        }

        //── Takımlar: üstte asker sayıları ve yoldakiler
        Image takim = SCiz.Im(p, SCiz.Levha(), Color.white, UST, new Vector2(0, -44), new Vector2(430, 68));
        for (int t = 0; t < 2; t++)
        {
            // yon is -1 for the blue half on the left and +1 for the red half on the right.
            float yon = t == 0 ? -1 : 1;
            SCiz.Im(takim.transform, SCiz.Yuv(), SCiz.TAKIM[t], O, new Vector2(yon * 196, 0), new Vector2(8, 44));
            SCiz.Yz(takim.transform, t == 0 ? "MAVİ" : "KIRMIZI", 24, SCiz.TAKIM[t], O, new Vector2(yon * 130, 12), new Vector2(110, 28),
                t == 0 ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight, false, 1f);
            siraY[t] = SCiz.Yz(takim.transform, "", 19, new Color(1, 1, 1, 0.62f), O, new Vector2(yon * 130, -14), new Vector2(110, 22),
                t == 0 ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight, false, 1f);
            sayiY[t] = SCiz.Yz(takim.transform, "0", 50, Color.white, O, new Vector2(yon * 44, 0), new Vector2(80, 56),
                TextAnchor.MiddleCenter, true, 1.6f);
        }
        SCiz.Im(takim.transform, null, new Color(1, 1, 1, 0.25f), O, Vector2.zero, new Vector2(2, 40));

        //── Şehir hakimiyeti çubuğu ve kazanma eşiği
        SCiz.Im(p, SCiz.Yuv(), new Color(0, 0, 0, 0.6f), UST, new Vector2(0, -92), new Vector2(408, 16));
        for (int t = 0; t < 2; t++)
        {
            // The blue bar sits at x = -202 with a left pivot and grows rightward; the red bar
            // sits at +202 with a right pivot and grows leftward. Both fill from the ends of the
            // 404-wide track toward the middle, and Update sets their widths.
            hakC[t] = SCiz.Im(p, SCiz.Yuv(), SCiz.TAKIM[t], UST,
                new Vector2(t == 0 ? -202 : 202, -92), new Vector2(200, 12));
            hakC[t].rectTransform.pivot = new Vector2(t == 0 ? 0 : 1, 0.5f);
            // Both ticks start at the centre; Update moves each one to its team's threshold.
            esikC[t] = SCiz.Im(p, null, new Color(1, 1, 1, 0.85f), UST, new Vector2(0, -92), new Vector2(3, 18));
        }
        SCiz.Yz(p, "ŞEHİR HAKİMİYETİ", 18, new Color(1, 1, 1, 0.7f), UST, new Vector2(0, -117), new Vector2(400, 22),
            TextAnchor.MiddleCenter, true, 1f);

        //── Tur yazısı: ortada, büyük
        turY = SCiz.Yz(p, "", 84, Color.white, O, new Vector2(0, 150), new Vector2(1000, 100),
            TextAnchor.MiddleCenter, true, 2f);
        turAlt = SCiz.Yz(turY.transform, "Şehrin çoğunu tutan takım kazanır", 32, new Color(1, 0.93f, 0.78f),
            O, new Vector2(0, -70), new Vector2(1000, 40), TextAnchor.MiddleCenter, true, 1.4f);
        // Invisible until YeniTur sets turT.
        turG = turY.gameObject.AddComponent<CanvasGroup>();
        turG.alpha = 0;

        //── Zafer panosu: kazanan takım ve öne çıkanlar
        Image zp = SCiz.Im(p, SCiz.Levha(), Color.white, O, new Vector2(0, 120), new Vector2(900, 260));
        // Hidden until Zafer sets zaferT.
        zaferG = zp.gameObject.AddComponent<CanvasGroup>();
        zaferG.alpha = 0;
        zaferS = SCiz.Im(zp.transform, SCiz.Yuv(), Color.white, O, new Vector2(0, 112), new Vector2(820, 10));
        zaferY = SCiz.Yz(zp.transform, "", 92, Color.white, O, new Vector2(0, 40), new Vector2(880, 104),
            TextAnchor.MiddleCenter, true, 2f);
        zaferA = SCiz.Yz(zp.transform, "ŞEHRİ ALDI", 46, Color.white, O, new Vector2(0, -36), new Vector2(880, 54),
            TextAnchor.MiddleCenter, true, 1.4f);
        zaferO = SCiz.Yz(zp.transform, "", 28, new Color(1, 0.93f, 0.78f), O, new Vector2(0, -92), new Vector2(880, 36),
            TextAnchor.MiddleCenter, false, 1.2f);

        //── Can / Mermi: alttaki uzun piller
        Image can = SCiz.Im(p, SCiz.Levha(), Color.white, SOLALT, new Vector2(196, 58), new Vector2(340, 60));
        SCiz.Yz(can.transform, "CAN", 24, new Color(1, 1, 1, 0.7f), O, new Vector2(-132, 0), new Vector2(60, 30),
            TextAnchor.MiddleCenter, false, 1f);
        SCiz.Im(can.transform, SCiz.Yuv(), new Color(0, 0, 0, 0.55f), O, new Vector2(26, 0), new Vector2(240, 18));
        canDolu = SCiz.Im(can.transform, SCiz.Yuv(), new Color(0.42f, 0.86f, 0.46f), O, new Vector2(26, 0), new Vector2(240, 18));
        canDolu.rectTransform.pivot = new Vector2(0, 0.5f);
        // The background is centred at 26 and is 240 wide, so its left edge is at 26 − 120 = −94.
        // With a left pivot there, a shrinking fill keeps its left end fixed and empties from the
        // right.
        canDolu.rectTransform.anchoredPosition = new Vector2(-94, 0);

        Image mer = SCiz.Im(p, SCiz.Levha(), Color.white, SAGALT, new Vector2(-126, 58), new Vector2(200, 60));
        mermiY = SCiz.Yz(mer.transform, "30", 46, Color.white, O, new Vector2(-38, 0), new Vector2(80, 50),
            TextAnchor.MiddleCenter, true, 1.6f);
        mermiAlt = SCiz.Yz(mer.transform, "TÜFEK", 22, new Color(1, 1, 1, 0.65f), O, new Vector2(40, 0), new Vector2(100, 30),
            TextAnchor.MiddleCenter, false, 1f);
        mermiY.rectTransform.anchoredPosition += new Vector2(0, 5);
        mermiAlt.rectTransform.anchoredPosition += new Vector2(0, 5);
        SCiz.Im(mer.transform, SCiz.Yuv(), new Color(0, 0, 0, 0.55f), O, new Vector2(0, -21), new Vector2(164, 6));
        mermiDolu = SCiz.Im(mer.transform, SCiz.Yuv(), Color.white, O, new Vector2(0, -21), new Vector2(164, 6));
        mermiDolu.rectTransform.pivot = new Vector2(0, 0.5f);
        // -82 is the left edge of the 164-wide track centred at 0, so the ammo fill also empties
        // from the right.
        mermiDolu.rectTransform.anchoredPosition = new Vector2(-82, -21);

        //── Sol üst: kamera, demo durumu (tek satır; 9:16'da aşağı alınır)
        kipY = SCiz.Yz(p, "", 28, Color.white, SOLUST, new Vector2(190, -40), new Vector2(340, 34),
            TextAnchor.MiddleLeft, true, 1.6f);
        // Update sets this group's alpha from kipT.
        kipG = kipY.gameObject.AddComponent<CanvasGroup>();
        demoY = SCiz.Yz(p, "DEMO", 22, SCiz.ALTIN, SOLUST, new Vector2(190, -72), new Vector2(340, 26),
            TextAnchor.MiddleLeft, false, 1f);
        bildirY = SCiz.Yz(p, "", 34, Color.white, UST, new Vector2(0, -150), new Vector2(900, 44),
            TextAnchor.MiddleCenter, true, 1.6f);
        // Update sets this group's alpha from bildirT.
        bildirG = bildirY.gameObject.AddComponent<CanvasGroup>();
        bildirG.alpha = 0;

        //── Denetim özeti: altta, 22 sn sonra söner
        ipucuY = SCiz.Yz(p, IPUCU,
            22, new Color(1, 1, 1, 0.85f), ALT, new Vector2(0, 26), new Vector2(1500, 30),
            TextAnchor.MiddleCenter, false, 1.2f);
        ipucuG = ipucuY.gameObject.AddComponent<CanvasGroup>();

        //── Hediye tablosu: iki yanda dikey sütun, her takıma beş hediye ve karşılığı
        string[][] hAd = new string[][] {
            new string[] { "Rose", "Perfume", "Hand Heart", "Rosa", "Doughnut" },
            new string[] { "GG", "G.O.A.T. Busker", "Confetti", "Game Controller", "Kiss" } };
        // The captions follow the same order as hAd, so row i of both arrays describes the same
        // slot.
        string[][] hAc = new string[][] {
            new string[] { "ASKER", "MANGA", "HELİKOPTER", "MAKİNELİ", "ROKETLER" },
            new string[] { "ASKER", "MANGA", "HELİKOPTER", "TOPÇU", "JETLER" } };
        for (int t = 0; t < 2; t++)
        {
            float yon = t == 0 ? 1 : -1;
            // The anchor (t, 0.5) pins the column to the left edge for blue and the right edge for
            // red; yon flips the 40-unit offset inward. The holder image itself is transparent.
            Image s = SCiz.Im(p, null, new Color(0, 0, 0, 0), new Vector2(t, 0.5f), new Vector2(yon * 40, 40), new Vector2(70, 266));
            SCiz.Im(s.transform, SCiz.Yuv(), SCiz.TAKIM[t], new Vector2(0.5f, 1), new Vector2(-yon * 34, -76), new Vector2(3, 148));
            SCiz.Yz(s.transform, t == 0 ? "MAVİ" : "KIRMIZI", 15, SCiz.TAKIM[t], new Vector2(0.5f, 1), new Vector2(0, -9), new Vector2(70, 18),
                TextAnchor.MiddleCenter, true, 1.2f);
            SCiz.Im(s.transform, null, new Color(1, 1, 1, 0.3f), new Vector2(0.5f, 1), new Vector2(0, -158), new Vector2(50, 1));
            SCiz.Yz(s.transform, "TAKIMINA", 11, SCiz.ALTIN, new Vector2(0.5f, 1), new Vector2(0, -168), new Vector2(70, 14),
                TextAnchor.MiddleCenter, true, 1f);
            for (int i = 0; i < 5; i++)
            {
                Olaylar.Satir hediye = null;
                // The last table row whose gift name matches wins; hediye stays null when none
                // matches.
                foreach (Olaylar.Satir sy in Olaylar.TABLO) if (sy.hediye == hAd[t][i]) hediye = sy;
                // Rows 0–2 sit at -34, -78 and -122, and rows 3–4 at -190 and -234. The gap holds
                // the divider at -158 and the caption at -168.
                float y = i < 3 ? -34 - i * 44 : -190 - (i - 3) * 44;
                RawImage hRI = new GameObject("hediye").AddComponent<RawImage>();
                hRI.transform.SetParent(s.transform, false);
                hRI.raycastTarget = false;
                RectTransform hrR = hRI.rectTransform;
                hrR.anchorMin = hrR.anchorMax = new Vector2(0.5f, 1);
                hrR.pivot = O;
                hrR.anchoredPosition = new Vector2(0, y);
                hrR.sizeDelta = new Vector2(28, 28);
                // The placeholder from Arayuz.YerTutucu stays until HediyeResim swaps in the
                // downloaded picture.
                hRI.texture = Arayuz.YerTutucu(hediye);
                hediyeIm.Add(hRI);
                hediyeAd.Add(hAd[t][i]);
                // Captions longer than 8 characters drop to size 11: "HELİKOPTER" (10 characters)
                // gets 11, while "ASKER" gets 13.
                SCiz.Yz(s.transform, hAc[t][i], hAc[t][i].Length > 8 ? 11 : 13, new Color(1, 1, 1, 0.9f), new Vector2(0.5f, 1), new Vector2(0, y - 21), new Vector2(70, 16),
                    TextAnchor.MiddleCenter, true, 1.1f);
            }
        }

        // Hediyelerin gerçek resimleri sunucudan sonradan yüklenir
        StartCoroutine(HediyeResim());

        //── Akış: sol altta beş satır, süreyle söner
        for (int i = 0; i < 5; i++)
        {
            AkisS s = new AkisS();
            s.r = new GameObject("akis").AddComponent<RectTransform>();
            s.r.SetParent(p, false);
            s.r.anchorMin = s.r.anchorMax = new Vector2(0, 0);
            s.r.pivot = new Vector2(0, 0.5f);
            s.r.sizeDelta = new Vector2(420, 40);
            s.g = s.r.gameObject.AddComponent<CanvasGroup>();
            s.g.alpha = 0;
            // Arrow line and disk are tinted with the team colour by Akis.
            s.serit = SCiz.Im(s.r, null, Color.white, new Vector2(0, 0.5f), new Vector2(3, 0), new Vector2(5, 34));
            s.disk = SCiz.Im(s.r, SCiz.Daire(), Color.white, new Vector2(0, 0.5f), new Vector2(32, 0), new Vector2(34, 34));
            s.harf = SCiz.Yz(s.disk.transform, "", 24, Color.white, O, Vector2.zero, new Vector2(34, 34),
                TextAnchor.MiddleCenter, true, 0f);
            s.yuz = new GameObject("yuz").AddComponent<RawImage>();
            s.yuz.transform.SetParent(s.disk.transform, false);
            s.yuz.raycastTarget = false;
            s.yuz.rectTransform.sizeDelta = new Vector2(31, 31);
            s.yuz.enabled = false;
            s.t = SCiz.Yz(s.r, "", 27, Color.white, new Vector2(0, 0.5f), new Vector2(262, 0), new Vector2(400, 34),
                TextAnchor.MiddleLeft, false, 1.4f);
            akis.Add(s);
        }

        //── Can biterse
        olum = new GameObject("olum");
        // Full-screen overlay shown by Update only while the player is dead.
        RectTransform lR = olum.AddComponent<RectTransform>();
        lR.SetParent(kok, false);
        lR.anchorMin = Vector2.zero;
        lR.anchorMax = Vector2.one;
        lR.offsetMax = lR.offsetMin = Vector2.zero;
        olumKarart = SCiz.Im(olum.transform, null, new Color(0.05f, 0, 0, 0.45f), O,
            Vector2.zero, Vector2.zero);
        RectTransform kR = olumKarart.rectTransform;
        kR.anchorMin = Vector2.zero;
        kR.anchorMax = Vector2.one;
        kR.offsetMax = kR.offsetMin = Vector2.zero;
        SCiz.Yz(olum.transform, "VURULDUN", 84, Color.white, O, new Vector2(0, 70), new Vector2(900, 100),
            TextAnchor.MiddleCenter, true, 1.6f);
        SCiz.Yz(olum.transform, "Kendi tarafında yeniden doğuyorsun", 30, new Color(1, 1, 1, 0.8f), O,
            new Vector2(0, 4), new Vector2(900, 40), TextAnchor.MiddleCenter, false, 1.6f);
        SCiz.Im(olum.transform, SCiz.Yuv(), new Color(0, 0, 0, 0.6f), O, new Vector2(0, -48), new Vector2(420, 14));
        // The fill starts at -210, the left edge of the 420-wide track; Update sets its width from
        // OlumOrani.
        olumDolu = SCiz.Im(olum.transform, SCiz.Yuv(), Color.white, O, new Vector2(-210, -48), new Vector2(420, 14));
        olumDolu.rectTransform.pivot = new Vector2(0, 0.5f);
        olum.SetActive(false);

        // The menu is built open and the HUD is hidden until Basla.
        MenuKur();
        KipGoster();
        hud.SetActive(false);
    }

    //──── Menü ─────────────────────────────────────────────
    void Satir(Transform m, string ad, float y, UnityEngine.Events.UnityAction tik, out Text deger)
    {
        // A left-hand caption with a button on the right. The button's text is returned through
        // deger so that Yenile can write the current value onto it.
        SCiz.Yz(m, ad, 28, new Color(1, 1, 1, 0.75f), O, new Vector2(-150, y), new Vector2(240, 40),
            TextAnchor.MiddleLeft, false, 0);
        SCiz.Dugme(m, "", 28, O, new Vector2(140, y), new Vector2(250, 46), new Color(0.17f, 0.21f, 0.28f), tik, out deger);
    }

    void MenuKur()
    {
        menu = new GameObject("menu");
        RectTransform mR = menu.AddComponent<RectTransform>();
        mR.SetParent(kok, false);
        mR.anchorMin = Vector2.zero; mR.anchorMax = Vector2.one;
        mR.offsetMin = mR.offsetMax = Vector2.zero;
        Image karart = SCiz.Im(menu.transform, null, new Color(0.01f, 0.015f, 0.025f, 0.62f), O, Vector2.zero, Vector2.zero);
        karart.rectTransform.anchorMin = Vector2.zero; karart.rectTransform.anchorMax = Vector2.one;
        karart.rectTransform.offsetMin = karart.rectTransform.offsetMax = Vector2.zero;
        // The dark backdrop catches raycasts, so clicks made while the menu is open do not reach
        // the HUD behind it.
        karart.raycastTarget = true;
        Image panel = SCiz.Im(menu.transform, SCiz.Levha(), Color.white, O, Vector2.zero, new Vector2(600, 860));
        Transform m = panel.transform;

        SCiz.Yz(m, "CEPHE HATTI", 66, Color.white, O, new Vector2(0, 372), new Vector2(560, 76),
            TextAnchor.MiddleCenter, true, 1.6f);
        SCiz.Yz(m, "ŞEHİR MODU", 28, SCiz.ALTIN, O, new Vector2(0, 322), new Vector2(560, 34),
            TextAnchor.MiddleCenter, false, 0);

        Image kodFon = SCiz.Im(m, SCiz.Yuv(), new Color(0, 0, 0, 0.55f), O, new Vector2(0, 252), new Vector2(500, 70));
        kodFon.raycastTarget = true;
        kodAlan = kodFon.gameObject.AddComponent<InputField>();
        Text kodY = SCiz.Yz(kodFon.transform, "", 40, Color.white, O, Vector2.zero, new Vector2(460, 60),
            TextAnchor.MiddleCenter, true, 0);
        Text ipY = SCiz.Yz(kodFon.transform, "Oyun kodu  (CP-XXXX-XXXX)", 30, new Color(1, 1, 1, 0.3f), O,
            Vector2.zero, new Vector2(460, 60), TextAnchor.MiddleCenter, false, 0);
        kodAlan.textComponent = kodY;
        kodAlan.placeholder = ipY;
        // Restores the last code saved under "kod".
        kodAlan.text = PlayerPrefs.GetString("kod", "");
        // When editing ends, the code is normalised by Baglanti.KodDuzelt, written back into the
        // field, saved, and the connection is restarted if one exists.
        kodAlan.onEndEdit.AddListener(v =>
        {
            v = Baglanti.KodDuzelt(v);
            kodAlan.text = v;
            PlayerPrefs.SetString("kod", v);
            Baglanti.I?.YenidenBasla();
        });
        menuDurum = SCiz.Yz(m, "Kod girilmedi: demo oyun", 24, new Color(1, 0.93f, 0.78f), O,
            new Vector2(0, 198), new Vector2(540, 30), TextAnchor.MiddleCenter, false, 0);

        SCiz.Dugme(m, "BAŞLA", 44, O, new Vector2(0, 128), new Vector2(500, 80),
            new Color(0.86f, 0.56f, 0.12f), Basla, out baslaY);

        Satir(m, "Takımın", 46, () =>
        {
            // 1 - takim flips between 0 and 1.
            int yeni = 1 - Sehir.I.oyuncu.takim;
            Sehir.I.oyuncu.TakimDegis(yeni);
            Yenile();
        }, out takimY);
        // Cycles through four quality levels, wrapping from 3 back to 0.
        Satir(m, "Görüntü", -10, () => { Oyun.Kalite((Oyun.kalite + 1) % 4, true); Yenile(); }, out kaliteY);
        Satir(m, "Ses", -66, () =>
        {
            // Rounds to the nearest fifth, then adds 0.2, wrapping past 1 to 0. For example 0.73
            // becomes 0.8 + 0.2 = 1.0, and 1.0 becomes 1.2, which wraps to 0.
            float v = Mathf.Round(Ses.genel * 5) / 5 + 0.2f;
            if (v > 1.01f) v = 0;
            Ses.genel = v;
            PlayerPrefs.SetFloat("ses", v);
            Yenile();
        }, out sesY);
        Satir(m, "Fare hızı", -122, () =>
        {
            // Steps from 0.5 to 2.0 in quarter steps, starting from 1. After 2.0 comes 2.25, which
            // wraps to 0.5.
            float v = PlayerPrefs.GetFloat("sFare", 1) + 0.25f;
            if (v > 2.01f) v = 0.5f;
            PlayerPrefs.SetFloat("sFare", v);
            Yenile();
        }, out fareY);
        Satir(m, "Tam ekran", -178, () =>
        {
            // Toggles between a 1600×900 window and a borderless full screen at the desktop size.
            if (Screen.fullScreen) Screen.SetResolution(1600, 900, FullScreenMode.Windowed);
            else Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, FullScreenMode.FullScreenWindow);
            StartCoroutine(Sonra());
        }, out ekranY);
        Satir(m, "Spiker", -234, () => { Seslendirme.KipDegis(); Yenile(); }, out spikerY);

        SCiz.Yz(m, "WASD yürü · Shift koş · Boşluk zıpla · Sol tık ateş · Sağ tık nişan · R şarjör\n" +
            "V kamera: birinci şahıs → omuz üstü → serbest\n" +
            "E baktığın yöne ışınlan · Q en yakın çatışmaya git\n" +
            "1 hoş geldiniz · 2 teşekkürler (spiker söyler)\n" +
            "İzleyici: yorumda mavi / kırmızı yazıp takım seçer", 20, new Color(1, 1, 1, 0.62f), O,
            new Vector2(0, -310), new Vector2(560, 120), TextAnchor.MiddleCenter, false, 0);

        kunyeY = SCiz.Yz(m, "Tüfek modeli: tufekci3d (Sketchfab), CC BY 4.0, değiştirildi  ·  " +
            "Ses: Deniz Sesçi (sesatolyesi.example), ezgici – CC BY 3.0  ·  " +
            "Asker gövdesi: Microsoft Rocketbox, MIT", 17, new Color(1, 1, 1, 0.34f), O,
            new Vector2(0, -456), new Vector2(1500, 26), TextAnchor.MiddleCenter, false, 0);
        SCiz.Dugme(m, "ÇIK", 28, O, new Vector2(0, -396), new Vector2(220, 50),
            new Color(0.3f, 0.12f, 0.1f), () => Application.Quit(), out _);
        Yenile();
    }

    /// <summary>
    /// Waits two frames so that Screen.fullScreen reports the newly requested mode before Yenile
    /// writes the label.
    /// </summary>
    IEnumerator Sonra()
    {
        yield return null;
        yield return null;
        Yenile();
    }

    void Yenile()
    {
        // Rewrites every menu button label from the current settings. It is called after each
        // change and whenever the menu opens.
        int t = Sehir.I.oyuncu.takim;
        takimY.text = t == 0 ? "MAVİ" : "KIRMIZI";
        takimY.color = SCiz.TAKIM[t];
        kaliteY.text = Oyun.KALITE[Oyun.kalite];
        sesY.text = "%" + Mathf.RoundToInt(Ses.genel * 100);
        spikerY.text = Seslendirme.KIP_AD[Seslendirme.kip];
        fareY.text = PlayerPrefs.GetFloat("sFare", 1).ToString("0.00");
        ekranY.text = Screen.fullScreen ? "AÇIK" : "KAPALI";
        // Reads DEVAM once the match has started.
        baslaY.text = Sehir.I.basladi ? "DEVAM" : "BAŞLA";
    }

    /// <summary>
    /// Does nothing until MenuKur has created the status text.
    /// </summary>
    public void MenuDurum(string m) { if (menuDurum) menuDurum.text = m; }

    public void Basla()
    {
        // Hides the menu and shows the HUD, then starts the city before the player. The
        // connection, if present, is told it is ready, and the cursor is locked last because Imlec
        // reads menuAcik.
        menuAcik = false;
        menu.SetActive(false);
        hud.SetActive(true);
        Sehir.I.Basla();
        Sehir.I.oyuncu.Basla();
        Baglanti.I?.HazirGonder();
        Imlec();
    }

    void MenuAc()
    {
        menuAcik = true;
        menu.SetActive(true);
        Yenile();
        Imlec();
    }

    void Imlec()
    {
        // In test mode the cursor is left as it is.
        if (Oyun.test) return;
        Cursor.lockState = menuAcik ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = menuAcik;
    }

    public void Bildir(string y)
    {
        bildirY.text = y;
        // The alpha is bildirT × 2 clamped to 0–1, so the message stays fully visible until its
        // last half second.
        bildirT = 2.6f;
    }

    public void KipGoster()
    {
        // Skipped until both the label and the player exist.
        if (!kipY || !Sehir.I || !Sehir.I.oyuncu) return;
        kipY.text = "KAMERA  ·  " + SOyuncu.KIP[Sehir.I.oyuncu.kip];
        // The alpha is clamped kipT × 0.9, so the label holds for 3 seconds and fades over the
        // last one.
        kipT = 4f;
    }

    // ──── Hasar / vuruş ──────────────────────────────────
    float vurusA;
    /// <summary>
    /// vurusA is the hit-marker alpha: Vurus sets it to 1 and Update drains it at 4 per second, so
    /// the marker lasts 0.25 s. A true flag tints it red-orange instead of white.
    /// </summary>
    bool vurusOldu;

    public void Vurus(bool oldu) { vurusA = 1; vurusOldu = oldu; }

    /// <summary>Hasar alınca ekranın kenarı kırmızılaşır, sonra yavaşça söner.</summary>
    public void Hasar() { hasarA = Mathf.Min(1f, hasarA + 0.45f); }

    /// <summary>
    /// Each Hasar call adds 0.45 to hasarA, capped at 1, so two quick hits give 0.9. Update drains
    /// it at 0.9 per second and draws the border at hasarA × 0.75 alpha.
    /// </summary>
    float bildirT, kipT, hasarA;
    CanvasGroup kipG, bildirG, ipucuG;
    /// <summary>
    /// Index of the newest feed row.
    /// </summary>
    int akisI = 0;

    /// <summary>
    /// Starts the 4.5-second round banner and cancels any victory panel still showing.
    /// </summary>
    public void YeniTur(int tur) { turY.text = tur + ". TUR"; turT = 4.5f; zaferT = 0f; }

    public void Zafer(int t)
    {
        // Starts the 8.2-second victory panel and cancels the round banner, so the two never
        // overlap.
        zaferT = 8.2f;
        turT = 0f;
        zaferY.text = t == 0 ? "MAVİ TAKIM" : "KIRMIZI TAKIM";
        zaferY.color = t == 0 ? new Color(0.7f, 0.86f, 1f) : new Color(1f, 0.76f, 0.7f);
        zaferS.color = SCiz.TAKIM[t];
        zaferO.text = Olaylar.OneCikanlar(t);
    }

    public void Akis(int takim, string ad, string yazi, string resim, bool katilim = false)
    {
        // Advances the ring index before using it, so the newest entry is always at akisI and
        // overwrites the oldest row. With five rows, after writing rows 1, 2, 3 and 4, the next
        // entry goes to 0.
        AkisS s = akis[akisI = (akisI + 1) % akis.Count];
        s.yas = 0;
        s.serit.color = s.disk.color = SCiz.TAKIM[takim];
        s.t.text = katilim ? ad + "  " + yazi : "@" + ad + "   →   " + yazi;
        s.harf.text = Harf(ad);
        s.yuz.enabled = false;
        // As the last sibling, the newest row draws over the older ones.
        s.r.SetAsLastSibling();
        if (!string.IsNullOrEmpty(resim))
        {
            // A cache hit needs a non-null texture, because null entries mark downloads still in
            // flight. On a miss a download starts; this row keeps its letter, and the portrait
            // only reaches later rows and labels.
            if (yuzler.TryGetValue(resim, out Texture2D t) && t)
            {
                s.yuz.texture = t;
                s.yuz.enabled = true;
            }
            else StartCoroutine(Yuz(resim));
        }
    }

    /// <summary>Dairede yüz yerine konan harf: adın ilk harfi.</summary>
    static string Harf(string ad) => string.IsNullOrEmpty(ad) ? "" : ad.Substring(0, 1).ToUpper(Savas.TR);

    /// <summary>Resmi ortadan kare kırpıp n×n boyutunda, kenarı yumuşak bir
    /// daireye çevirir.</summary>
    static Texture2D Yuvarlak(Texture2D k, int n)
    {
        // The output is mipmapped RGBA32 of n×n pixels.
        Texture2D t = new Texture2D(n, n, TextureFormat.RGBA32, true);
        Color[] r = new Color[n * n];
        // en is the side of the largest square centred in the source.
        float en = Mathf.Min(k.width, k.height);
        for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++)
            {
                // dx and dy are the centre of output pixel (x, y) in 0–1.
                float dx = (x + 0.5f) / n, dy = (y + 0.5f) / n;
                // uzak is 0 at the centre and 1 on the edge of the inscribed circle.
                float uzak = Mathf.Sqrt((dx - 0.5f) * (dx - 0.5f) + (dy - 0.5f) * (dy - 0.5f)) * 2;
                // Scaling the offsets by en over each side crops the centre square. For a 200×100
                // source, en is 100, so u spans 0.25–0.75 and v spans the full height.
                Color renk = k.GetPixelBilinear(
                    0.5f + (dx - 0.5f) * en / k.width,
                    0.5f + (dy - 0.5f) * en / k.height);
                // (1 − uzak) × n / 2 is the distance inside the circle edge measured in output
                // pixels, so alpha ramps from 0 to 1 across the outermost pixel. With n = 96, a
                // pixel 0.5 px inside the edge gets 0.5.
                renk.a = Mathf.Clamp01((1 - uzak) * n * 0.5f);
                r[y * n + x] = renk;
            }
        t.SetPixels(r);
        // Uploads the pixels and rebuilds the mipmaps from them.
        t.Apply(true);
        return t;
    }

    /// <summary>Yüz önbelleği: 96px daire yüzler; 80'i aşınca en eskisi silinir.</summary>
    readonly Dictionary<string, Texture2D> yuzler = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Holds keys in the order they finished successfully, for eviction; failed downloads are never
    /// queued.
    /// </summary>
    readonly Queue<string> yuzSira = new Queue<string>();
    /// <summary>
    /// Number of portrait downloads currently running.
    /// </summary>
    int yuzInen;
    IEnumerator Yuz(string u)
    {
        // Only https URLs that are neither cached nor already downloading go ahead.
        if (!(u.StartsWith("https://") && !yuzler.ContainsKey(u))) yield break;
        if (yuzInen > 4) yield break;       // aynı anda en fazla beş indirme
        // When the limit is hit, the line above returns without touching the cache, so a later
        // call can try again.
        yuzInen++;
        // A null placeholder marks the URL as in flight, so the check above and the ContainsKey
        // test in LateUpdate start no second download.
        yuzler[u] = null;
        Texture2D son = null;
        // Fetched through the server's /img route with the original URL escaped as the query
        // value.
        using (UnityWebRequest w = UnityWebRequestTexture.GetTexture(Baglanti.Sunucu + "/img?u=" + System.Uri.EscapeDataString(u)))
        {
            w.timeout = 8;
            yield return w.SendWebRequest();
            if (w.result == UnityWebRequest.Result.Success)
            {
                Texture2D gelen = DownloadHandlerTexture.GetContent(w);
                if (gelen)
                {
                    son = Yuvarlak(gelen, 96);
                    // The source texture is destroyed once its round copy exists.
                    Destroy(gelen);
                }
            }
        }
        // Decremented on both success and failure.
        yuzInen--;
        if (!son) { yuzler.Remove(u); yield break; }    // sonra yeniden denenebilir
        yuzler[u] = son;
        yuzSira.Enqueue(u);
        // Past 80 successful entries, the one that finished earliest is removed and its texture
        // destroyed.
        if (yuzSira.Count > 80)
        {
            string eski = yuzSira.Dequeue();
            if (yuzler.TryGetValue(eski, out Texture2D et))
            {
                yuzler.Remove(eski);
                if (et) Destroy(et);
            }
        }
    }

    // ──── Yatay / dikey: dikey ekranda (9:16) sol üst yazılar, denetim özeti,
    //    tur alt yazısı ve künye yeniden yerleşir
    int dikeyK = -1;
    /// <summary>
    /// Portrait mode means height is greater than width. dikeyK starts at -1 so the first call
    /// always applies a layout; after that it only acts on a change, and never once reklam is set.
    /// </summary>
    void Yerlesim()
    {
        int k = Screen.height > Screen.width ? 1 : 0;
        if (k == dikeyK || reklam) return;
        dikeyK = k;
        bool dik = k == 1;
        kipY.rectTransform.anchoredPosition = dik ? new Vector2(190, -150) : new Vector2(190, -40);
        demoY.rectTransform.anchoredPosition = dik ? new Vector2(190, -180) : new Vector2(190, -72);
        // Dikeyde denetim özeti iki satıra bölünür
        ipucuY.text = dik
            ? IPUCU.Replace("  ·  R şarjör  ·  ", "  ·  R şarjör\n")
            : IPUCU;
        // In portrait the hint moves up to 76 and narrows to 600 wide to fit its two lines.
        ipucuY.rectTransform.anchoredPosition = new Vector2(0, dik ? 76 : 26);
        ipucuY.rectTransform.sizeDelta = dik ? new Vector2(600, 60) : new Vector2(1500, 30);
        ipucuY.fontSize = dik ? 20 : 22;
        if (turAlt) { turAlt.text = dik ? "Şehrin çoğunu tutan\ntakım kazanır" : "Şehrin çoğunu tutan takım kazanır";
            turAlt.rectTransform.anchoredPosition = new Vector2(0, dik ? -90 : -70); }
        // In portrait the credits wrap inside a 590-wide box instead of overflowing one line.
        if (kunyeY) { kunyeY.horizontalOverflow = dik ? HorizontalWrapMode.Wrap : HorizontalWrapMode.Overflow;
            kunyeY.rectTransform.sizeDelta = dik ? new Vector2(590, 48) : new Vector2(1500, 26); }
    }

    void Update()
    {
        // Unscaled time keeps fades and timers running even when the time scale is 0.
        float dt = Time.unscaledDeltaTime;
        Sehir s = Sehir.I;
        // Nothing runs until the city and its player exist.
        if (!s || !s.oyuncu) return;
        SOyuncu o = s.oyuncu;
        var klav = Keyboard.current;
        Yerlesim();

        // Escape toggles the menu only after the match has started; before that, the menu closes
        // only through BAŞLA.
        if (klav != null && klav.escapeKey.wasPressedThisFrame && s.basladi)
        {
            if (menuAcik) { menuAcik = false; menu.SetActive(false); Imlec(); }
            else MenuAc();
        }
        // Re-locks the cursor whenever the window has focus, the menu is closed and the cursor is
        // not locked.
        if (!Oyun.test && !menuAcik && Cursor.lockState != CursorLockMode.Locked && Application.isFocused)
            Imlec();

        // Everything below runs only during a started match.
        if (!s.basladi) return;

        // Yayıncı kısayolları: 1 = hoş geldiniz, 2 = teşekkürler
        if (klav != null && !menuAcik)
        {
            if (klav.digit1Key.wasPressedThisFrame || klav.numpad1Key.wasPressedThisFrame)
            { Bildir("HOŞ GELDİNİZ"); Seslendirme.I?.Yayinci("1"); }
            else if (klav.digit2Key.wasPressedThisFrame || klav.numpad2Key.wasPressedThisFrame)
            { Bildir("TEŞEKKÜRLER"); Seslendirme.I?.Yayinci("2"); }
        }
        for (int t = 0; t < 2; t++)
        {
            int sayi = s.Sayi(t);
            sayiY[t].text = sayi.ToString();
            int yolda = s.SiraSay(t);
            // Left empty when no soldiers are on the way.
            siraY[t].text = yolda > 0 ? "+" + yolda + " yolda" : "";
        }
        for (int t = 0; t < 2; t++)
        {
            RectTransform hR = hakC[t].rectTransform;
            // Exponential smoothing moves each bar a fraction 1 − e^(−3·dt) toward 404 × Oran per
            // frame, about 5% at 60 fps.
            hR.sizeDelta = new Vector2(Mathf.Lerp(hR.sizeDelta.x, 404 * s.Oran(t), 1 - Mathf.Exp(-dt * 3)), 12);
            // Ticks sit at -202 + 404 × Esik for blue and 202 − 404 × Esik for red. With Esik 0.6
            // they land at 40.4 and −40.4, marking how far each team's bar must reach.
            esikC[t].rectTransform.anchoredPosition = new Vector2(
                (t == 0 ? -202 : 202) + (t == 0 ? 1 : -1) * 404 * s.Esik, -92);
        }
        turT -= dt;
        // The second factor fades in from 0.4 to 1 during the first 0.15 s after the 4.5 start.
        // The first factor fades out over the last 0.67 s, and once turT goes negative the banner
        // stays at 0.
        turG.alpha = Mathf.Clamp01(turT * 1.5f) * Mathf.Clamp01((4.6f - turT) * 4f);
        zaferT -= dt;
        // The same envelope applies to the victory panel, measured from its 8.2 start.
        zaferG.alpha = Mathf.Clamp01(zaferT * 1.5f) * Mathf.Clamp01((8.3f - zaferT) * 4f);

        // With canTam 100 and can 25, the bar is 60 px wide and red, since 25 is below 30% of full
        // health.
        canDolu.rectTransform.sizeDelta = new Vector2(240 * Mathf.Clamp01(o.can / o.canTam), 18);
        canDolu.color = o.can < o.canTam * 0.3f ? new Color(0.95f, 0.3f, 0.22f) : new Color(0.42f, 0.86f, 0.46f);
        mermiY.text = o.mermi.ToString();
        mermiAlt.text = o.sarjorT > 0 ? "ŞARJÖR" : "TÜFEK";
        float sOran = o.SarjorOran;
        // While reloading (SarjorOran ≥ 0), the bar shows reload progress in dim white. Otherwise
        // it shows mermi / 30 and turns orange at 8 or fewer rounds: 6 rounds give 164 × 0.2 ≈
        // 32.8 px.
        float bar = sOran >= 0 ? sOran : o.mermi / 30f;
        bool azKaldi = sOran < 0 && o.mermi <= 8;
        Color barRenk = sOran >= 0 ? new Color(1, 1, 1, 0.55f) :
            (azKaldi ? new Color(1f, 0.52f, 0.22f) : new Color(1, 1, 1, 0.92f));
        mermiDolu.rectTransform.sizeDelta = new Vector2(164 * Mathf.Clamp01(bar), 6);
        mermiDolu.color = barRenk;
        mermiY.color = azKaldi ? new Color(1f, 0.62f, 0.32f) : Color.white;

        // The crosshair is hidden when the player is dead, in kip 2, or in kip 0 while nisanK is
        // above 0.35.
        bool nisanGoster = !o.olu && o.kip != 2 && !(o.kip == 0 && o.nisanK > 0.35f);
        nisan.enabled = nisanGoster;
        Camera cm = Camera.main;
        // Spread becomes pixels by dividing by tan(half FOV) and scaling by 540, on top of a 9 px
        // base. With FOV 60 and yayilma 0.02: 0.02 / 0.577 × 540 ≈ 18.7, so ara ≈ 27.7. Without a
        // main camera only the 9 px base remains.
        float ara = 9 + (cm ? o.yayilma / Mathf.Tan(cm.fieldOfView * 0.5f * Mathf.Deg2Rad) * 540 : 0);
        for (int i = 0; i < 4; i++)
        {
            nisanC[i].gameObject.SetActive(nisanGoster);
            RectTransform rt = nisanC[i].rectTransform;
            rt.anchoredPosition = i == 0 ? new Vector2(ara, 0) : i == 1 ? new Vector2(-ara, 0) : i == 2 ? new Vector2(0, ara) : new Vector2(0, -ara);
        }

        vurusA = Mathf.MoveTowards(vurusA, 0, dt * 4);
        for (int i = 0; i < 4; i++)
            vurusC[i].color = vurusOldu ? new Color(1, 0.35f, 0.25f, vurusA) : new Color(1, 1, 1, vurusA * 0.9f);

        // DEMO shows when there is no connection or the connection reports demo mode.
        demoY.enabled = Baglanti.I == null || Baglanti.I.Demo_;

        kipT -= dt;
        kipG.alpha = Mathf.Clamp01(kipT) * 0.9f;
        bildirT -= dt;
        bildirG.alpha = Mathf.Clamp01(bildirT * 2);
        ipucuT -= dt;
        ipucuG.alpha = Mathf.Clamp01(ipucuT * 0.5f);
        hasarA = Mathf.MoveTowards(hasarA, 0, dt * 0.9f);       // ~1 sn'de söner
        hasarIm.color = new Color(0.75f, 0.04f, 0.02f, hasarA * 0.75f);

        olum.SetActive(o.olu);
        // The respawn bar fills as OlumOrani grows, out of a 420-wide track.
        if (o.olu) olumDolu.rectTransform.sizeDelta = new Vector2(420 * o.OlumOrani, 14);

        // alt counts the visible rows so far, to stack them.
        int alt = 0;
        for (int i = 0; i < akis.Count; i++)
        {
            // Walks the rows newest first; the double modulo keeps the index non-negative. For
            // example akisI 1 and i 3 give (-2 % 5 + 5) % 5 = 3.
            AkisS a = akis[((akisI - i) % akis.Count + akis.Count) % akis.Count];
            a.yas += dt;
            // A row fades in over 0.2 s, stays full until 5 s, fades over its last second and is
            // hidden beyond 6 s.
            float g = a.yas > 6 ? 0 : Mathf.Clamp01(a.yas * 5) * Mathf.Clamp01(6 - a.yas);
            a.g.alpha = g;
            if (g > 0)
            {
                // Visible rows stack upward from y = 150 in 46-unit steps, newest lowest. A
                // brand-new row (yas < 0.05) snaps into its slot; the others glide there at rate
                // 12.
                a.r.anchoredPosition = Vector2.Lerp(a.r.anchoredPosition, new Vector2(22, 150 + alt * 46), a.yas < 0.05f ? 1 : 1 - Mathf.Exp(-dt * 12));
                alt++;
            }
        }
    }

    /// <summary>Hediye resimleri sunucudan bir kez yüklenir.</summary>
    IEnumerator HediyeResim()
    {
        Dictionary<string, object> liste = null;
        using (UnityWebRequest r = UnityWebRequest.Get(Baglanti.Sunucu + "/api/hediye-resimleri"))
        {
            r.timeout = 10;
            yield return r.SendWebRequest();
            // liste stays null on a failed request; otherwise it holds whatever MiniJson.Nesne
            // returns for the body.
            if (r.result == UnityWebRequest.Result.Success) liste = MiniJson.Nesne(r.downloadHandler.text);
        }
        if (liste == null) yield break;
        var sade = new Dictionary<string, string>();
        // Keeps only https string values and stores them under keys passed through Olaylar.Sade,
        // the same step applied to the icon names below.
        foreach (var kv in liste) if (kv.Value is string ss && ss.StartsWith("https://")) sade[Olaylar.Sade(kv.Key)] = ss;
        for (int i = 0; i < hediyeIm.Count; i++)
        {
            if (!sade.TryGetValue(Olaylar.Sade(hediyeAd[i]), out string url)) continue;
            // Icons download one at a time in table order; a failure leaves that icon's
            // placeholder in place.
            using (UnityWebRequest r = UnityWebRequestTexture.GetTexture(
                Baglanti.Sunucu + "/img?u=" + System.Uri.EscapeDataString(url)))
            {
                r.timeout = 10;
                yield return r.SendWebRequest();
                if (r.result == UnityWebRequest.Result.Success)
                {
                    Texture2D t = DownloadHandlerTexture.GetContent(r);
                    // Also checks that the icon still exists after the wait.
                    if (t && hediyeIm[i]) hediyeIm[i].texture = t;
                }
            }
        }
    }

    // ──── Reklam görüntüsü: ipucu, kamera ve demo yazıları ekran dışına itilir;
    //    istenirse bütün HUD gizlenir. Yerleşim bundan sonra değişmez.
    bool reklam;
    /// <summary>
    /// Applies the layout for the current screen shape first, then sets reklam so Yerlesim stops
    /// changing it. The texts are pushed 9000 units up off-screen. With hepsi, the HUD is scaled to
    /// zero but stays active, so Update keeps writing to it.
    /// </summary>
    public void ReklamHud(bool hepsi)
    {
        Yerlesim();
        reklam = true;
        foreach (Text y in new Text[] { ipucuY, kipY, demoY })
            if (y) y.rectTransform.anchoredPosition += new Vector2(0, 9000);
        if (hepsi && hud) hud.transform.localScale = Vector3.zero;
    }

    void LateUpdate()
    {
        Sehir s = Sehir.I;
        Camera cam = Camera.main;
        if (!s || !cam || !s.basladi) return;
        // sf converts between screen pixels and canvas units.
        float sf = tuval.scaleFactor;
        Vector3 ben = cam.transform.position;

        // En yakın 40 canlı asker (130 m içinde) uzaklığa göre sıralanır
        int n = 0;
        for (int i = 0; i < s.hepsi.Count; i++)
        {
            SAsker b = s.hepsi[i];
            // Dead or nameless soldiers get no label.
            if (!b.canli || b.isim.Length == 0) continue;
            float u = (b.transform.position - ben).sqrMagnitude;
            // Compares squared distances against 130² = 16900 to avoid a square root.
            if (u > 130 * 130) continue;
            int k;
            // Until the buffer is full, a new entry starts at the end. Once it is full, only a
            // soldier nearer than the current 40th replaces that slot. The loop below then shifts
            // farther entries up: with [4, 9, 25] and u = 16, 25 moves to slot 3 and 16 takes slot
            // 2.
            if (n < ETIKET) k = n++;
            else if (u < yakinU[ETIKET - 1]) k = ETIKET - 1;
            else continue;
            while (k > 0 && yakinU[k - 1] > u) { yakin[k] = yakin[k - 1]; yakinU[k] = yakinU[k - 1]; k--; }
            yakin[k] = b;
            yakinU[k] = u;
        }

        for (int i = 0; i < ETIKET; i++)
        {
            Etiket e = etiketler[i];
            // Slots beyond the number of candidates are hidden.
            if (i >= n)
            {
                if (e.r.gameObject.activeSelf) e.r.gameObject.SetActive(false);
                yakin[i] = null;
                continue;
            }
            SAsker b = yakin[i];
            // Cleared so the buffer holds no soldier reference after this frame.
            yakin[i] = null;
            // The label anchors 0.22 above BasY.
            Vector3 da = new Vector3(b.transform.position.x, b.BasY + 0.22f, b.transform.position.z);
            Vector3 ey = cam.WorldToScreenPoint(da);
            // Hidden when the point is behind or nearly at the camera (z < 0.5), or more than 80
            // px off-screen sideways or 40 px vertically.
            if (ey.z < 0.5f || ey.x < -80 || ey.x > Screen.width + 80 || ey.y < -40 || ey.y > Screen.height + 40)
            {
                if (e.r.gameObject.activeSelf) e.r.gameObject.SetActive(false);
                continue;
            }
            bool cakisik = false;                                // üst üste binen etiket gizlenir
            // Only labels already placed this frame (j < i), which are all nearer, are checked, so
            // the nearer soldier keeps its label. The 70 × 24 canvas-unit box is scaled to pixels
            // to compare with ey.
            for (int j = 0; j < i && !cakisik; j++)
            {
                Etiket d = etiketler[j];
                if (d.r.gameObject.activeSelf && Mathf.Abs(d.r.anchoredPosition.x * sf - ey.x) < 70 * sf &&
                    Mathf.Abs(d.r.anchoredPosition.y * sf - ey.y) < 24 * sf)
                    cakisik = true;
            }
            if (cakisik)
            {
                if (e.r.gameObject.activeSelf) e.r.gameObject.SetActive(false);
                continue;
            }
            float mes = Mathf.Sqrt(yakinU[i]);
            // Line of sight is refreshed per soldier at random 0.3–0.5 s intervals, which spreads
            // the Linecast calls over frames. Layer mask 1 tests only layer 0.
            if (Time.time > b.etiketT)
            {
                b.etiketT = Time.time + Random.Range(0.3f, 0.5f);
                b.etiketGor = !Physics.Linecast(ben, da, 1);
            }
            // A soldier within 30 m with a clear line gets the full-size label with disk.
            bool yakinda = mes < 30 && b.etiketGor;
            if (!e.r.gameObject.activeSelf) e.r.gameObject.SetActive(true);
            e.r.anchoredPosition = new Vector2(ey.x, ey.y) / sf;
            e.t.text = b.isim;
            e.t.color = SCiz.TAKIM[b.takim];
            // Font size is 27 when near, 22 under 60 m and 19 beyond. Alpha is 1 near, 0.85 when
            // farther but visible, and 0.55 when blocked.
            e.t.fontSize = yakinda ? 27 : (mes < 60 ? 22 : 19);
            e.g.alpha = yakinda ? 1 : (b.etiketGor ? 0.85f : 0.55f);
            // The measured width is capped at the 300-wide text box.
            float yaz = Mathf.Min(300, e.t.preferredWidth);
            e.disk.enabled = yakinda;
            e.harf.enabled = yakinda;
            // Shifts the box by half the measured width so the text is centred over the head. The
            // extra 20 leaves room for the disk, placed just left of where the text starts.
            e.t.rectTransform.anchoredPosition = new Vector2(150 - yaz * 0.5f + (yakinda ? 20 : 0), 0);
            if (yakinda)
            {
                e.disk.rectTransform.anchoredPosition = new Vector2(-yaz * 0.5f - 2, 0);
                e.disk.color = SCiz.TAKIM[b.takim];
                e.harf.text = Harf(b.isim);
                bool yuzVar = false;
                if (b.resim.Length > 0)
                {
                    // As in Akis, null in-flight entries do not count as cached, and only a
                    // missing key starts a download.
                    if (yuzler.TryGetValue(b.resim, out Texture2D t) && t) { e.yuz.texture = t; yuzVar = true; }
                    else if (!yuzler.ContainsKey(b.resim)) StartCoroutine(Yuz(b.resim));
                }
                e.yuz.enabled = yuzVar;
            }
            else e.yuz.enabled = false;
        }
    }
}
