/*
 * Starts the engine from the game's assembly, advances three frames, then checks that the
 * selection canvas shows its texts and version and has two cards, one left and one right, with the
 * stored mode's button highlighted.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BaslangicTest
{
    [Fact]
    public void OyunModSecimEkraniylaAcilir()
    {
        // Points the config folder at a directory under Oyuncu.Klasor().
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Oyuncu.Klasor(), "ayar"));
        Screen.SetResolution(1920, 1080, FullScreenMode.Windowed); // other tests in this process may have set a portrait window
        // This snapshot is handed to Oyunda.Bitir at the end.
        var once = Oyunda.Kokler();
        Motor.Baslat(typeof(Oyun).Assembly);
        Oyuncu.Kareler(3);
        var tuval = GameObject.Find("SecimTuval");
        Assert.NotNull(tuval);
        var yazilar = tuval.GetComponentsInChildren<Text>().Select(t => t.text).ToList();
        foreach (var s in new[] { "CEPHE HATTI", "OYUN MODUNU SEÇ", "KÖY CEPHESİ", "ŞEHİR" }) Assert.Contains(s, yazilar);
        Assert.Contains(yazilar, s => s.Contains("Sürüm 1.2.0"));
        var secler = tuval.GetComponentsInChildren<Button>();
        Assert.Equal(2, secler.Length);
        // Reads each button's parent card position relative to its anchor.
        var kartlar = secler.Select(b => ((RectTransform)b.transform.parent).anchoredPosition.x).ToArray();
        Assert.True(kartlar[0] < 0 && kartlar[1] > 0);
        // With no saved "mod", the index defaults to 0, so the first button must carry this
        // colour.
        Assert.Equal(new Color(.86f, .56f, .12f), secler[PlayerPrefs.GetInt("mod", 0)].GetComponent<Image>().color);
        Oyunda.Bitir(once);
    }
}
