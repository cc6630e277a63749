// Stand-in of the game's server, on this machine only (http://127.0.0.1:PORT/, port from the first
// argument, 8787 by default). GET /durum always refuses the game code, whatever is sent; /ws is not
// served. It also serves the version file, the gift picture list and the pictures (/img?u=ADDRESS)
// from the veri folder beside the binary. Every other path is 404. Each request is printed as a line.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

static class Sunucu
{
    const string RET = "Bu sunucu oyun kodlarını doğrulamaz: kod geçersiz sayıldı";
    static readonly string veri = Path.Combine(AppContext.BaseDirectory, "veri");

    static int Main(string[] args)
    {
        int port = 8787;
        if (args.Length > 0 && (!int.TryParse(args[0], out port) || port < 1 || port > 65535))
        { Console.Error.WriteLine("port 1..65535 olmalı: " + args[0]); return 2; }
        var d = new HttpListener();
        d.Prefixes.Add("http://127.0.0.1:" + port + "/");
        try { d.Start(); }
        catch (HttpListenerException e) { Console.Error.WriteLine("127.0.0.1:" + port + " açılamadı: " + e.Message); return 1; }
        Console.WriteLine("Sunucu 127.0.0.1:" + port);
        while (true)
        {
            HttpListenerContext c;
            try { c = d.GetContext(); } catch (HttpListenerException) { break; }
            try { Isle(c); }
            catch (ObjectDisposedException) { }   // dinleyici yanıtı kendisi vermiş (ör. 411)
            catch (Exception e) { Console.Error.WriteLine(c.Request.Url?.AbsolutePath + ": " + e.Message); try { c.Response.Abort(); } catch (Exception) { } }
        }
        return 0;
    }

    static void Isle(HttpListenerContext c)
    {
        var q = c.Request; var y = c.Response;
        string yol = q.Url.AbsolutePath;
        Console.WriteLine(q.HttpMethod + " " + q.RawUrl);
        // Kod ne olursa olsun reddedilir; oyun "mesaj"ı gösterir.
        if (yol == "/durum") { Yaz(y, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes("{\"ok\":false,\"mesaj\":\"" + RET + "\"}")); return; }
        if (q.HttpMethod != "GET" && q.HttpMethod != "HEAD") { Yok(y, 405); return; }
        if (yol == "/indir/cephe/surum.json") Dosya(y, Path.Combine(veri, "surum.json"), "application/json; charset=utf-8");
        else if (yol == "/api/hediye-resimleri") Dosya(y, Path.Combine(veri, "hediye-resimleri.json"), "application/json; charset=utf-8");
        else if (yol == "/img") Dosya(y, Resim(q.QueryString["u"]), "image/png");
        else Yok(y, 404);
    }

    /// <summary>Adresin son parçası veri/resim içindeki bir dosyaysa onun yolu, değilse null.</summary>
    static string Resim(string u)
    {
        if (string.IsNullOrEmpty(u) || !Uri.TryCreate(u, UriKind.Absolute, out var a) || (a.Scheme != "https" && a.Scheme != "http")) return null;
        string ad = a.Segments.Last();
        string kl = Path.Combine(veri, "resim");
        // Yalnız klasörde gerçekten olan adlar; "..", alt klasör ya da başka uzantı geçmez.
        return Directory.Exists(kl) ? Directory.GetFiles(kl, "*.png").FirstOrDefault(f => Path.GetFileName(f) == ad) : null;
    }

    static void Dosya(HttpListenerResponse y, string f, string tur)
    {
        if (f == null || !File.Exists(f)) { Yok(y, 404); return; }
        Yaz(y, 200, tur, File.ReadAllBytes(f));
    }

    static void Yok(HttpListenerResponse y, int kod) => Yaz(y, kod, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(kod == 404 ? "bulunamadı\n" : "izin yok\n"));

    static void Yaz(HttpListenerResponse y, int kod, string tur, byte[] b)
    {
        y.StatusCode = kod;
        y.ContentType = tur;
        y.ContentLength64 = b.Length;
        y.Headers["Cache-Control"] = "no-store";
        y.OutputStream.Write(b, 0, b.Length);
        y.Close();
    }
}
