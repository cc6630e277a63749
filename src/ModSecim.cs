/*
 * Shows a full-screen mode picker with two cards and hands the chosen index to a callback. Goster
 * builds a separate camera that shows only a flat background, then an overlay canvas through SCiz,
 * then one card per mode, each with a SEÇ button. Pressing a button, or calling Tikla in tests,
 * runs Sec. Sec stores the index under the "mod" preference, destroys the picker objects and then
 * calls the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>Maç başında mod seçimi: Köy cephesi mi, Şehir mi?</summary>
public class ModSecim : MonoBehaviour
{
    private Button[] dugme = new Button[2];
    private Action<int> sec;
    private GameObject tuval, kam;

    public static ModSecim Goster(Action<int> sec)
    {
        var m = new GameObject("ModSecim").AddComponent<ModSecim>();
        m.sec = sec;
        // Oyunu arkada göstermeyen sade siyah kamera + tuval.
        m.kam = new GameObject("SecimKamera");
        var c = m.kam.AddComponent<Camera>();
        c.clearFlags = CameraClearFlags.SolidColor;
        c.backgroundColor = new Color(.022f, .027f, .036f);
        // A culling mask of zero draws no scene objects, so behind the canvas the screen shows
        // only the background colour.
        c.cullingMask = 0;
        Canvas can = SCiz.Tuval("SecimTuval", 20, out RectTransform kok);
        m.tuval = can.gameObject;
        var z = new Vector2(.5f, .5f);
        var dikey = Screen.height > Screen.width;
        // Portrait width in canvas units, since the scaler matches height 1080: a 1080x1920 screen
        // gives 607.5, which caps card width at 547.5; landscape uses 1920, so cards stay 560
        // wide.
        var genis = dikey ? 1080f * Screen.width / Screen.height : 1920f;

        SCiz.Im(kok, SCiz.Kenar(), new Color(0, 0, 0, .55f), z, Vector2.zero, new Vector2(2600, 2600));
        SCiz.Yz(kok, "CEPHE HATTI", dikey ? 78 : 96, Color.white, z, new Vector2(0, dikey ? 450 : 380), new Vector2(900, 110), TextAnchor.MiddleCenter, true, 1.6f);
        SCiz.Yz(kok, "OYUN MODUNU SEÇ", dikey ? 30 : 34, SCiz.ALTIN, z, new Vector2(0, dikey ? 385 : 305), new Vector2(900, 50), TextAnchor.MiddleCenter, false, 1.6f);

        var baslik = new[] { "KÖY CEPHESİ", "ŞEHİR" };
        var aciklama = new[] { "İki ordu tek cephe hattında çarpışır.\nKamera yönetmen gibi kendi gezer.\nDikey yayın (9:16).",
                        "Büyük şehirde sokak sokak çatışma.\nSen de sahadasın: klavye + fare.\nÜç kamera, yatay yayın (16:9)." };
        var genisK = Mathf.Min(560f, genis - 60f);
        var boyK = dikey ? 330f : 440f;
        for (int k = 0; k < 2; k++)
        {
            // Copied so each button's lambda keeps its own index; capturing k directly would make
            // both buttons call Sec(2).
            int no = k;
            var konum = dikey ? new Vector2(0, 165 - k * 360) : new Vector2((k - .5f) * (genisK + 50), -40);
            var kart = SCiz.Im(kok, SCiz.Levha(), Color.white, z, konum, new Vector2(genisK, boyK)).transform;
            SCiz.Im(kart, SCiz.Yuv(), SCiz.TAKIM[k == 0 ? 1 : 0], new Vector2(.5f, 1), new Vector2(0, -22), new Vector2(genisK - 60, 6));
            SCiz.Yz(kart, baslik[k], dikey ? 54 : 62, Color.white, new Vector2(.5f, 1), new Vector2(0, dikey ? -70 : -92), new Vector2(genisK - 40, 80), TextAnchor.MiddleCenter);
            SCiz.Yz(kart, aciklama[k], dikey ? 25 : 28, new Color(.82f, .86f, .92f), new Vector2(.5f, .5f), new Vector2(0, dikey ? -4 : 2), new Vector2(genisK - 60, 150), TextAnchor.MiddleCenter, false, 0);
            // The card matching the last stored choice, 0 if none was stored, gets the orange
            // button colour.
            m.dugme[k] = SCiz.Dugme(kart, "SEÇ", dikey ? 36 : 40, new Vector2(.5f, 0), new Vector2(0, dikey ? 52 : 66),
                new Vector2(genisK - 120, dikey ? 64 : 76),
                k == PlayerPrefs.GetInt("mod", 0) ? new Color(.86f, .56f, .12f) : new Color(.2f, .25f, .33f), () => m.Sec(no), out _);
        }
        SCiz.Yz(kok, "Mod her açılışta seçilir.  Sürüm 1.2.0", 22, new Color(1, 1, 1, .45f), new Vector2(.5f, 0), new Vector2(0, 34), new Vector2(900, 30), TextAnchor.MiddleCenter, false, 0);
        return m;
    }

    /// <summary>Test için: seçimi otomatik ver.</summary>
    public void Tikla(int i) => dugme[i].onClick.Invoke();

    private void Sec(int i)
    {
        PlayerPrefs.SetInt("mod", i);
        // The callback is read into a local before the Destroy calls and invoked last, after the
        // picker has been scheduled for removal.
        var s = sec;
        Destroy(tuval); Destroy(kam); Destroy(gameObject);
        s(i);
    }
}
