/*
 * Checks a game code with the server over HTTP, then keeps a WebSocket open on a background task
 * and passes live gift, chat and settings messages to the game. The socket task never calls Unity
 * APIs. It puts received texts and close codes into two concurrent queues, and Update drains them
 * on the main thread. Update dispatches texts through Isle and close codes to the UI or to
 * DurumSor. Awake must run first to set I. Start then launches the code check (Akis) and the
 * separate version check. The hazir flag gates gifts and chat until HazirGonder is called.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Sunucuya bağlanır, oyun kodunu doğrular ve canlı yayındaki hediye ile yorumları dinler.
/// Kod önce -kod argümanından, yoksa PlayerPrefs'ten okunur.
/// </summary>
public class Baglanti : MonoBehaviour
{
    public static Baglanti I;
    /// <summary>
    /// True while the code is unverified or no longer checked (YerelDemo), or when the server marks
    /// it as a trial (demo).
    /// </summary>
    public bool Demo_ => YerelDemo || demo;

    /// <summary>
    /// hazir is only ever set to true, by HazirGonder. demo is set by Akis after a check and by
    /// "lisans" messages.
    /// </summary>
    private bool hazir, demo;
    public bool YerelDemo { get; private set; } = true;
    private string kod = "";
    private CancellationTokenSource iptal;
    public static string Sunucu
    {
        // Read once from the -sunucu argument and cached. Trailing slashes are trimmed so the
        // "/path" concatenations produce a single slash.
        get { if (sunucu == null) sunucu = (Oyun.Arg("-sunucu") ?? "https://oyun-sunucu.example").TrimEnd('/');
            return sunucu; }
    }
    private static string sunucu;
    /// <summary>
    /// Written by the socket task and read on the main thread by HazirGonder, hence volatile.
    /// </summary>
    private volatile ClientWebSocket ws;
    /// <summary>
    /// Complete text messages from the socket task, consumed in Update.
    /// </summary>
    private readonly ConcurrentQueue<string> gelen = new ConcurrentQueue<string>();
    /// <summary>
    /// Close codes of each ended connection, 0 when none was received. Consumed in Update.
    /// </summary>
    private readonly ConcurrentQueue<int> kapanis = new ConcurrentQueue<int>();
    private Coroutine akis;
    private static string cihaz;
    private static string Cihaz
    {
        get
        {
            // Computed once: a SHA-256 of a fixed prefix plus the device identifier, cut to its
            // first 16 bytes, giving 32 lowercase hex characters.
            if (cihaz == null)
                using (var sha = SHA256.Create())
                {
                    byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes("cp-cihaz|" + SystemInfo.deviceUniqueIdentifier));
                    var sb = new StringBuilder();
                    for (int i = 0; i < 16; i++) sb.Append(h[i].ToString("x2"));
                    cihaz = sb.ToString();
                }
            return cihaz;
        }
    }

    /// <summary>Kodu büyük harfe çevirir, ayraçları atar ve 10 karakterse tireli biçime getirir.</summary>
    public static string KodDuzelt(string k)
    {
        // Example: "cp abcd-efgh" becomes "CPABCDEFGH", which has 10 characters, so it returns
        // "CP-ABCD-EFGH". Non-ASCII letters are dropped. Null gives "". Any other length is
        // returned without dashes.
        var sb = new StringBuilder();
        string ham = (k ?? "").ToUpperInvariant();
        for (int i = 0; i < ham.Length; i++)
        {
            char c = ham[i];
            if (char.IsLetterOrDigit(c) && c < 128) sb.Append(c);
        }
        string d = sb.ToString();
        return d.Length == 10 ? d.Substring(0, 2) + "-" + d.Substring(2, 4) + "-" + d.Substring(6) : d;
    }

    /// <summary>
    /// Shows the message on Arayuz if present, otherwise on SArayuz, otherwise nowhere.
    /// </summary>
    static void Durum(string m) { if (Arayuz.I) Arayuz.I.MenuDurum(m); else if (SArayuz.I) SArayuz.I.MenuDurum(m); }
    static void Serit(string y, bool ok, string durum)
    {
        // The SArayuz path only receives the text; ok and durum are ignored.
        if (Arayuz.I) Arayuz.I.Serit(y, ok, durum); else if (SArayuz.I) SArayuz.I.Bildir(y);
    }
    static void YeniSurum(string s, string adres) { if (Arayuz.I) Arayuz.I.YeniSurum(s, adres); }

    void Awake() => I = this;

    void Start()
    {
        // In test mode without an explicit server nothing connects, and YerelDemo stays true.
        if (Oyun.test && Oyun.Arg("-sunucu") == null) return;
        YenidenBasla();
        StartCoroutine(SurumSor());
    }

    /// <summary>Hesap değişince oyun kapanmadan yeni kodla bağlanır.</summary>
    public void YenidenBasla()
    {
        // Cancels the old socket task before restarting the coroutine, so two connections never
        // run at once.
        Durdur();
        if (akis != null) StopCoroutine(akis);
        akis = StartCoroutine(Akis());
    }

    void OnDestroy() => Durdur();

    void Durdur()
    {
        // Exceptions from Cancel are swallowed. Clearing ws stops HazirGonder from sending on the
        // old socket.
        try { iptal?.Cancel(); } catch (Exception) { }
        iptal = null;
        ws = null;
    }

    IEnumerator Akis()
    {
        YerelDemo = true;                       // kod doğrulanana dek yerel demo
        demo = false;
        // The -kod argument takes precedence over the stored code.
        kod = KodDuzelt(Oyun.Arg("-kod") ?? PlayerPrefs.GetString("kod", ""));
        if (kod.Length == 0) { Durum("Kod girilmedi: demo oyun"); yield break; }
        // Only CP- and TO- prefixed codes are sent to the server.
        if (!kod.StartsWith("CP-") && !kod.StartsWith("TO-"))
        { Durum("Oyun kodu CP- ile başlar"); yield break; }

        // Repeats only when there is no usable answer. Both a valid and a rejected code leave
        // through the break.
        while (true)                            // ağ hatası olursa tekrar dene
        {
            Dictionary<string, object> c = null;
            bool sunucuYanit = false;
            using (var r = UnityWebRequest.Get(Sunucu + "/durum?kod=" + Uri.EscapeDataString(kod)
                                               + "&oyun=cephe&cihaz=" + Cihaz + "&surum=1.2.0"))
            {
                r.timeout = 10;
                yield return r.SendWebRequest();
                // Sunucu hatasında (5xx) ya da yanıt yokken kodu geçersiz sayma; yeniden dene.
                sunucuYanit = r.responseCode > 0 && r.responseCode < 500;
                if (sunucuYanit) c = MiniJson.Nesne(r.downloadHandler.text);
            }
            // Real-time wait, so the retry is not affected by Time.timeScale.
            if (!sunucuYanit || c == null) { Durum("İnternet bağlantısı yok, yeniden deneniyor…"); yield return new WaitForSecondsRealtime(10f); continue; }
            if (MiniJson.Bool(c, "ok"))
            {
                demo = MiniJson.Bool(c, "demo");
                YerelDemo = false;
                Durum(demo ? "Deneme kodu" : (MiniJson.Metin(c, "kullanici").Length > 0 ? "@" + MiniJson.Metin(c, "kullanici") + " ✓" : "Kod geçerli ✓"));
                // The socket is only opened after the server accepts the code.
                Baglan();
            }
            else
            {
                Durum(MiniJson.Metin(c, "mesaj").Length > 0 ? MiniJson.Metin(c, "mesaj") : "Oyun kodu geçersiz");
            }
            break;
        }
    }

    /// <summary>Yeni sürüm var mı? Yalnız yönlendirme önerisi, zorla indirme değil.</summary>
    IEnumerator SurumSor()
    {
        using (var r = UnityWebRequest.Get(Sunucu + "/indir/cephe/surum.json"))
        {
            r.timeout = 10;
            yield return r.SendWebRequest();
            if (r.result != UnityWebRequest.Result.Success) yield break;
            var c = MiniJson.Nesne(r.downloadHandler.text);
            if (c == null || !MiniJson.Bool(c, "ok")) yield break;
            string s = MiniJson.Metin(c, "surum");
            if (Surum(s) > Surum("1.2.0"))
                YeniSurum(s, Sunucu + (MiniJson.Metin(c, "adres").Length > 0 ? MiniJson.Metin(c, "adres") : "/indir/cephe"));
        }
    }
    /// <summary>
    /// Packs up to three parts into one comparable number. For example, "2.10.3" becomes 2010003.
    /// Missing or unparsable parts count as 0, each part is capped at 999, and parts beyond the
    /// third are ignored.
    /// </summary>
    static long Surum(string s)
    {
        long sonuc = 0;
        string[] p = (s ?? "").Split('.');
        for (int i = 0; i < 3; i++)
        {
            long d = 0;
            if (i < p.Length) long.TryParse(p[i], out d);
            sonuc = sonuc * 1000 + Math.Min(999, d);
        }
        return sonuc;
    }

    void Baglan()
    {
        iptal = new CancellationTokenSource();
        CancellationToken tok = iptal.Token;
        string http = Sunucu;
        string url = (http.StartsWith("https://") ? "wss://" + http.Substring(8) : "ws://" + http.Substring(7))
                     + "/ws?kod=" + Uri.EscapeDataString(kod) + "&cihaz=" + Cihaz + "&oyun=cephe&surum=1.2.0";
        // Runs off the main thread. It touches only the queues, ws and hazir.
        Task.Run(async () =>
        {
            // Reconnect delay: 1 s, doubled after each failure up to 15 s (1, 2, 4, 8, 15 s). It
            // is reset to 1 s after each successful connect.
            int bekle = 1000;
            while (!tok.IsCancellationRequested)
            {
                int kk = 0;
                try
                {
                    using (var w = new ClientWebSocket())
                    {
                        await w.ConnectAsync(new Uri(url), tok);
                        bekle = 1000;
                        ws = w;
                        // If the game was already ready before this (re)connection, readiness is
                        // announced again on the new socket. HazirGonder covers becoming ready
                        // while connected.
                        if (hazir) await Gonder(w, "{\"type\":\"hazir\"}", tok);
                        // Fragments are collected in ms until EndOfMessage and then decoded as
                        // UTF-8. Any frame type other than Close is decoded this way.
                        var t = new byte[64 * 1024];
                        var ms = new MemoryStream();
                        while (w.State == WebSocketState.Open && !tok.IsCancellationRequested)
                        {
                            WebSocketReceiveResult r = await w.ReceiveAsync(new ArraySegment<byte>(t), tok);
                            if (r.MessageType == WebSocketMessageType.Close) break;
                            ms.Write(t, 0, r.Count);
                            if (r.EndOfMessage) { gelen.Enqueue(Encoding.UTF8.GetString(ms.ToArray())); ms.SetLength(0); }
                        }
                        // kk stays 0 when connecting or receiving threw, or when the peer sent no
                        // close status.
                        if (w.CloseStatus.HasValue) kk = (int)w.CloseStatus.Value;
                    }
                }
                catch (Exception) { }                // sessiz yeniden dene
                ws = null;
                if (tok.IsCancellationRequested) break;
                // Posted even when 0, so Update shows a disconnection message for every drop.
                kapanis.Enqueue(kk);
                // The loop ends for good. Update then runs DurumSor to fetch the reason.
                if (kk == 4001) break;               // geçersiz kod: yeniden deneme
                // Cancellation during the wait is swallowed; the loop condition then ends the
                // task.
                try { await Task.Delay(kk == 4002 ? 30000 : bekle, tok); } catch (Exception) { }   // 4002: kod başka cihazda açık
                bekle = Math.Min(bekle * 2, 15000);
            }
        }, tok);
    }

    static async Task Gonder(ClientWebSocket w, string m, CancellationToken tok)
    {
        // Send failures are ignored; a broken socket shows up in the receive loop instead.
        try { await w.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(m)), WebSocketMessageType.Text, true, tok); }
        catch (Exception) { }
    }

    /// <summary>Oyun hediyeleri işlemeye hazır; bağlıysa sunucuya bildirir.</summary>
    public void HazirGonder()
    {
        hazir = true;
        // Local copy, because the socket task may set ws to null at any moment.
        var w = ws;
        if (w != null && w.State == WebSocketState.Open) Task.Run(() => Gonder(w, "{\"type\":\"hazir\"}", CancellationToken.None));
    }

    void Update()
    {
        int n = 0;
        // At most 60 messages per frame; the rest wait for later frames. A failing message is
        // logged and does not block the others.
        while (n++ < 60 && gelen.TryDequeue(out string j))
        {
            try { Isle(j); }
            catch (Exception e) { Debug.LogWarning("mesaj " + e.Message); }
        }
        while (kapanis.TryDequeue(out int kk))
        {
            if (kk == 4001)                          // kod artık geçersiz: nedenini sor
            { if (akis != null) StopCoroutine(akis); akis = StartCoroutine(DurumSor()); }
            else
            { string bm = kk == 4002 ? "Bu kod başka bir cihazda açık" : "Bağlantı koptu, yeniden deneniyor…"; Durum(bm); Serit(bm, false, "koptu"); }
        }
    }

    /// <summary>
    /// Fetches the rejection reason without the device hash. The default text is kept if there is
    /// no parsable answer, the answer says ok, or it has no mesaj.
    /// </summary>
    IEnumerator DurumSor()
    {
        string ya = "Oyun kodu geçersiz ya da süresi doldu";
        using (var r = UnityWebRequest.Get(Sunucu + "/durum?kod=" + Uri.EscapeDataString(kod) + "&oyun=cephe&surum=1.2.0"))
        {
            r.timeout = 10;
            yield return r.SendWebRequest();
            var c = MiniJson.Nesne(r.downloadHandler.text);
            if (c != null && !MiniJson.Bool(c, "ok"))
            {
                string ms = MiniJson.Metin(c, "mesaj");
                if (ms.Length > 0) ya = ms;
            }
        }
        Durum(ya);
        Serit(ya, false, "kod");
    }

    private void Isle(string json)
    {
        var m = MiniJson.Nesne(json);
        if (m == null) return;
        string tur = MiniJson.Metin(m, "type");
        // user is optional. The name and id fill in for each other, so one present value serves as
        // both.
        var u = m.TryGetValue("user", out var uo) ? uo as Dictionary<string, object> : null;
        string ad = MiniJson.Metin(u, "name"); string kim = MiniJson.Metin(u, "id");
        if (ad.Length == 0) ad = kim; if (kim.Length == 0) kim = ad;
        if (tur == "status")
        {
            string s = MiniJson.Metin(m, "text");
            if (s.Length > 0) { Durum(s); Serit(s, MiniJson.Bool(m, "ok"), MiniJson.Metin(m, "durum")); }
        }
        else if (tur == "lisans")
            demo = MiniJson.Bool(m, "demo");
        else if (tur == "gift" && hazir)
            Olaylar.Hediye(kim, ad, MiniJson.Metin(m, "giftName"), Mathf.Max(1, (int)MiniJson.Sayi(m, "count", 1)),
                (int)MiniJson.Sayi(m, "diamonds", MiniJson.Sayi(m, "coins", 0)), (long)MiniJson.Sayi(m, "giftId", 0),
                MiniJson.Metin(u, "avatar"));
        else if (tur == "chat" && hazir)
        { string yt = MiniJson.Metin(m, "text"); if (yt.Length == 0) yt = MiniJson.Metin(m, "comment");
          Olaylar.Yorum(kim, ad, yt); }
        else if (tur == "ayarlar")
        {
            // Sunucudan gelen hediye eşlemesi; yenisi gelince eskisi silinir.
            Olaylar.sunucuEsleme = null;
            Olaylar.sunucuKimlik.Clear();
            Olaylar.bilinmeyen = null;
            var a = m.TryGetValue("ayarlar", out var ao) ? ao as Dictionary<string, object> : null;
            if (a != null && a.TryGetValue("hediyeler", out var dizi) && dizi is List<object> kalemler)
            {
                Olaylar.sunucuEsleme = new Dictionary<string, string>();
                foreach (var kalem in kalemler)
                {
                    if (!(kalem is Dictionary<string, object> ke)) continue;
                    string hediye = Olaylar.Sade(MiniJson.Metin(ke, "hediye"));
                    string aksiyon = MiniJson.Metin(ke, "aksiyon");
                    long gid = (long)MiniJson.Sayi(ke, "hediyeId", 0);
                    // Mappings by gift id and by normalized name are kept side by side. A later
                    // item with the same key overwrites an earlier one.
                    if (gid != 0) Olaylar.sunucuKimlik[gid] = aksiyon;
                    if (hediye.Length > 0) Olaylar.sunucuEsleme[hediye] = aksiyon;
                }
                string bilinmeyen = MiniJson.Metin(a, "bilinmeyenHediye");
                if (bilinmeyen.Length > 0) Olaylar.bilinmeyen = bilinmeyen;
            }
        }
    }
}
