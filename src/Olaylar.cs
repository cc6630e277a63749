/*
 * Turns incoming comments and gifts into team changes, per-round tallies and game actions. Hediye
 * resolves a gift to a TABLO row: first by id, then by mapped name or the bilinmeyen fallback when
 * sunucuEsleme is loaded, then by normalized name, then by coin value. It then settles the
 * sender's team, records the tally in oneCikan and the picture in kisiResim, and passes the result
 * to Sehir.I or else to Uygula and Arayuz. Team membership lives in takim and the uye counts,
 * which Takim, Yorum and Hediye all update; TurTemizle clears the tallies between rounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Olaylar
{
    /// <summary>
    /// e is the action, hediye the gift name compared through Sade, jeton the coin value used for
    /// fallback matching and tallies, and ek the extra infantry added per unit of adet in Uygula.
    /// </summary>
    public class Satir { public Etki e; public string hediye, yazi; public int jeton, ek; }

    /// <summary>
    /// Rows run in non-decreasing jeton order; Demo picks indexes 0–9 directly, and the
    /// unknown-gift fallback relies on TABLO[0] being cheapest and TABLO[9] dearest.
    /// </summary>
    public static readonly Satir[] TABLO = {
        new Satir { e = Etki.Piyade,         hediye = "Rose",                 yazi = "PİYADE",            jeton = 1,   ek = 0 },
        new Satir { e = Etki.Bombaci,        hediye = "GG",                   yazi = "BOMBACI",           jeton = 1,   ek = 0 },
        new Satir { e = Etki.Makineli,       hediye = "Rosa",                 yazi = "MAKİNELİ",          jeton = 10,  ek = 1 },
        new Satir { e = Etki.Keskin,         hediye = "Perfume",              yazi = "KESKİN NİŞANCI",    jeton = 20,  ek = 2 },
        new Satir { e = Etki.Topcu,          hediye = "G.O.A.T. Busker",     yazi = "TOPÇU ATIŞI",       jeton = 20,  ek = 1 },
        new Satir { e = Etki.Roketci,        hediye = "Doughnut",             yazi = "ROKETÇİ",           jeton = 30,  ek = 3 },
        new Satir { e = Etki.Zirhli,         hediye = "Hand Heart",           yazi = "ZIRHLI ARAÇ",       jeton = 100, ek = 4 },
        new Satir { e = Etki.Helikopter,     hediye = "Confetti",             yazi = "HELİKOPTER",        jeton = 100, ek = 4 },
        new Satir { e = Etki.Tank,           hediye = "Game Controller",      yazi = "TANK",              jeton = 100, ek = 4 },
        new Satir { e = Etki.HavaSaldirisi,  hediye = "Kiss",                 yazi = "HAVA SALDIRISI",    jeton = 150, ek = 6 },
    };

    // TikTok hediye adı eşlemesi
    public static Dictionary<string, string> sunucuEsleme;
    /// <summary>
    /// When set while sunucuEsleme is loaded, any gift missed by both id and name takes this action
    /// name.
    /// </summary>
    public static string bilinmeyen;

    /// <summary>
    /// Folds Turkish letters to ASCII, lowercases, and keeps only letters and digits, so "Kırmızı!"
    /// becomes "kirmizi" and "G.O.A.T. Busker" becomes "goatbusker"; null or empty gives "".
    /// </summary>
    public static string Sade(string s)
    {
        if (string.IsNullOrEmpty(s)) return "";
        var b = new System.Text.StringBuilder(s.Length);
        foreach (char c in s)
        {
            char d = (c == 'I' || c == 'İ' || c == 'ı') ? 'i'
                   : (c == 'Ş' || c == 'ş') ? 's'
                   : (c == 'Ğ' || c == 'ğ') ? 'g'
                   : (c == 'Ü' || c == 'ü') ? 'u'
                   : (c == 'Ö' || c == 'ö') ? 'o'
                   : (c == 'Ç' || c == 'ç') ? 'c' : c;
            d = char.ToLowerInvariant(d);
            if (char.IsLetterOrDigit(d)) b.Append(d);
        }
        return b.ToString();
    }

    // Takım kimlik bağı: aynı kişiden gelen tüm olaylar aynı takıma yazılır.
    public static readonly Dictionary<string, int> takim = new Dictionary<string, int>();
    /// <summary>
    /// Member counts per team, index 0 blue and 1 red, kept in step with takim.
    /// </summary>
    private static int[] uye = new int[2];
    /// <summary>
    /// Numeric gift id to action name, tried before any name lookup in Hediye.
    /// </summary>
    public static readonly Dictionary<long, string> sunucuKimlik = new Dictionary<long, string>();

    /// <summary>
    /// Returns the stored team; for a new sender with sec true it joins the smaller team (ties go
    /// to 0) and counts it, otherwise it returns -1.
    /// </summary>
    private static int Takim(string kimlik, bool sec)
    {
        if (takim.TryGetValue(kimlik, out int t)) return t;
        if (!sec) return -1;
        t = uye[0] <= uye[1] ? 0 : 1;
        takim[kimlik] = t;
        uye[t]++;
        return t;
    }

    // Yorumda "mavi"/"kırmızı" yazanın takımı değişir
    public static void Yorum(string kimlik, string ad, string metin)
    {
        string m = Sade(metin);
        int yeni = -1;
        // Only prefixes matter: "mavi takım" becomes "mavitakim" and still picks 0, "kirmiz" or
        // longer picks 1, and any other text leaves the team alone.
        if (m == "mavi" || m.StartsWith("mavi")) yeni = 0;
        else if (m.StartsWith("kirmizi") || m == "kirmizi" || m.StartsWith("kirmiz")) yeni = 1;
        if (yeni < 0) return;
        if (takim.TryGetValue(kimlik, out int eski))
        {
            if (eski == yeni) return;
            // The old team is decremented before the new one is incremented, so both counts stay
            // matched to takim.
            uye[eski]--;
        }
        takim[kimlik] = yeni;
        uye[yeni]++;
        if (Sehir.I) { Sehir.I.Katildi(Kisa(ad), yeni); return; }
        Arayuz.I.Satir(Kisa(ad) + (yeni == 0 ? " mavi takımda" : " kırmızı takımda"), yeni);
    }

    /// <summary>
    /// Per-team sums of coin value keyed by the Kisa short name, filled in Hediye and cleared by
    /// TurTemizle.
    /// </summary>
    private static readonly Dictionary<string, int>[] oneCikan = { new Dictionary<string, int>(), new Dictionary<string, int>() };

    public static void TurTemizle() { oneCikan[0].Clear(); oneCikan[1].Clear(); }

    // Bu tur verici olan kişilerin profil resmi
    private static readonly Dictionary<string, string> kisiResim = new Dictionary<string, string>();
    /// <summary>
    /// Keys are Kisa short names; null or unknown names give "".
    /// </summary>
    public static string Resim(string ad) => ad != null && kisiResim.TryGetValue(ad, out var r) ? r : "";

    /// <summary>
    /// Merges both teams' tallies and returns the top three with @ prefixes, or "" when fewer than
    /// three entries exist; a name tallied in both teams can appear twice. Names longer than 13
    /// chars keep 12 plus an ellipsis.
    /// </summary>
    public static string EnIyiler()
    {
        var hepsi = new List<KeyValuePair<string, int>>();
        foreach (var d in oneCikan) hepsi.AddRange(d);
        if (hepsi.Count < 3) return "";
        hepsi.Sort((x, y) => y.Value.CompareTo(x.Value));
        var sb = new System.Text.StringBuilder();
        for (int i = 0; i < 3; i++) { if (i > 0) sb.Append("  ·  "); sb.Append("@" + (hepsi[i].Key.Length > 13 ? hepsi[i].Key.Substring(0, 12) + "…" : hepsi[i].Key)); }
        return sb.ToString();
    }

    /// <summary>
    /// Up to three highest names of team t, which must be 0 or 1.
    /// </summary>
    public static string OneCikanlar(int t)
    {
        var l = new List<KeyValuePair<string, int>>(oneCikan[t]);
        l.Sort((x, y) => y.Value.CompareTo(x.Value));
        var sb = new System.Text.StringBuilder();
        for (int i = 0; i < Mathf.Min(3, l.Count); i++)
        {
            if (i > 0) sb.Append("   ·   ");
            sb.Append(l[i].Key.Length > 13 ? l[i].Key.Substring(0, 12) + "…" : l[i].Key);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Null becomes ""; names over 18 chars keep 17 and gain an ellipsis, and this short form is
    /// the key for kisiResim and oneCikan.
    /// </summary>
    public static string Kisa(string s)
    {
        s = s ?? "";
        return s.Length > 18 ? s.Substring(0, 17) + "…" : s;
    }

    public static void Hediye(string kimlik, string ad, string hediye, int adet, int jeton, long hediyeId = 0, string resim = null)
    {
        Etki etki; int ek = 0; Satir s = null; string hs = Sade(hediye);
        bool bilinmeyenHediye = false, bulundu = false;
        // Önce sunucu eşlemesindeki kimliğe bak — isim eşleşmezse bile doğru çalışsın
        if (sunucuEsleme != null)
        {
            string aksiyon;
            // The id map is tried only for a nonzero id, then the normalized name; if both miss
            // and bilinmeyen is set, the assignment inside the condition makes it the action.
            if ((hediyeId != 0 && sunucuKimlik.TryGetValue(hediyeId, out aksiyon)) || sunucuEsleme.TryGetValue(hs, out aksiyon)
                || (bilinmeyen != null && (aksiyon = bilinmeyen) != null))
            {
                // The last TABLO row with the parsed Etki becomes s; an action name that does not
                // parse falls through to the name lookup below.
                if (Enum.TryParse(aksiyon, out etki))
                {
                    foreach (var x in TABLO) if (x.e == etki) s = x;
                    bulundu = true;
                }
            }
        }
        if (!bulundu)
        {
            foreach (var x in TABLO) if (Sade(x.hediye) == hs) s = x;
            if (s == null)
            {
                bilinmeyenHediye = true;
                s = TABLO[0];
                // Unknown gifts over 150 coins use the top row plus one extra infantry per 25
                // coins above 150, capped at 30; 400 coins gives 250 / 25 = 10.
                if (jeton > 150) { s = TABLO[9]; ek = Mathf.Min(30, (jeton - 150) / 25); }
                else if (jeton > 0) foreach (var x in TABLO) if (x.jeton <= jeton && x.jeton >= s.jeton) s = x;
            }
        }
        // In a Sehir round a known gift of the six actions listed in SehirTakim sets the team; a
        // sender not yet in takim is then recorded, while an existing entry is left unchanged.
        int t = Sehir.I && !bilinmeyenHediye ? SehirTakim(s.e) : -1;
        if (t < 0) t = Takim(kimlik, true);
        else if (!takim.ContainsKey(kimlik)) { takim[kimlik] = t; uye[t]++; }
        if (adet < 1) adet = 1; if (adet > 999) adet = 999;
        string kisa = Kisa(ad);
        if (kisa.Length > 0 && !string.IsNullOrEmpty(resim))
        {
            // The picture cache is emptied whole once it passes 500 entries.
            if (kisiResim.Count > 500) kisiResim.Clear();
            kisiResim[kisa] = resim;
        }
        if (kisa.Length > 0)
        {
            oneCikan[t].TryGetValue(kisa, out int m);
            // Adds coins times count, using the row's jeton when none was given and at least 1;
            // five Roses with jeton 0 add 1 × 5 = 5.
            oneCikan[t][kisa] = m + Math.Max(1, jeton > 0 ? jeton : s.jeton) * adet;
        }
        // eylemAcik gates only the game action; team assignment and tallies above still happen,
        // and outside Sehir the Arayuz display runs either way.
        if (Sehir.I) { if (eylemAcik) Sehir.I.Hediye(t, s, adet, kisa, ek, resim); return; }
        if (eylemAcik) Uygula(t, s, adet, kisa, ek, resim);
        Arayuz.I.Destek(t, kisa, s, adet, resim);
    }

    public static bool eylemAcik = true;

    // Şehir turunda hediye hangi takıma yazılır
    public static int SehirTakim(Etki e)
    {
        switch (e)
        {
            case Etki.Piyade: case Etki.Keskin: case Etki.Zirhli:
                return 0; // mavi
            case Etki.Bombaci: case Etki.Topcu: case Etki.Helikopter:
                return 1; // kırmızı
            default:
                return -1;
        }
    }

    private static void Uygula(int t, Satir s, int adet, string ad, int ek, string resim = null)
    {
        Savas b = Savas.I;
        // Extra infantry is the row's ek per unit plus the caller's extra, capped at 700; ten
        // Doughnuts give 3 × 10 = 30.
        int art = Mathf.Min(700, s.ek * adet + ek);
        switch (s.e)
        {
            case Etki.Piyade:        b.Destek(t, Tur.Piyade, adet, ad, resim, false); break;
            case Etki.Bombaci:       b.Destek(t, Tur.Bombaci, adet, ad, resim, false); break;
            case Etki.Makineli:      b.Destek(t, Tur.Makineli, adet, ad, resim, false); break;
            case Etki.Keskin:        b.Destek(t, Tur.Keskin, adet, ad, resim, false); break;
            // Roketci sends two units per gift.
            case Etki.Roketci:       b.Destek(t, Tur.Roketci, adet * 2, ad, resim, false); break;
            // Topcu fires at most 6 times and HavaSaldirisi at most 3, whatever adet is.
            case Etki.Topcu:         for (int i = 0; i < Mathf.Min(adet, 6); i++) b.Topcu(t, ad); break;
            case Etki.Zirhli:        b.Destek(t, Tur.Zirhli, Mathf.Min(adet, 12), ad, resim, false); break;
            case Etki.Tank:          b.Destek(t, Tur.Tank, Mathf.Min(adet, 12), ad, resim, false); break;
            case Etki.Helikopter:    b.Destek(t, Tur.Helikopter, Mathf.Min(adet, 12), ad, resim, false); break;
            case Etki.HavaSaldirisi: for (int i = 0; i < Mathf.Min(adet, 3); i++) b.HavaSaldirisi(t, ad); break;
        }
        // Ek birimler piyade olarak
        if (art > 0) b.Destek(t, Tur.Piyade, art, ad, resim, true);
        // Only rows of 10 coins or more play the sound, so Rose and GG stay silent.
        if (s.jeton >= 10) Ses.Cal2D("destek", 0.45f);
    }
}
