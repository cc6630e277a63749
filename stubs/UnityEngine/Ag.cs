// Stand-in of the Unity engine: web requests over HttpClient, written from what the game's scripts call.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>An HTTP request; it runs in the background and a coroutine waits on its operation.</summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient istemci = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        sealed class Yanit { public long kod; public byte[] veri; public string hata; public Result sonuc; }

        readonly Dictionary<string, string> baslik = new Dictionary<string, string>();
        readonly string adres, yontem;
        Task<Yanit> gorev;
        CancellationTokenSource iptal;
        bool bitti, kesildi;
        Result sonuc = Result.InProgress;
        long kod;
        string hata;

        internal UnityWebRequest(string url, string method, DownloadHandler d) { adres = url; yontem = method; downloadHandler = d; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandler());

        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get { Yokla(); return sonuc; } }
        public long responseCode { get { Yokla(); return kod; } }
        public string error { get { Yokla(); return hata; } }
        public bool isDone => Yokla();

        public void SetRequestHeader(string name, string value)
        {
            if (gorev != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            baslik[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (gorev != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            iptal = new CancellationTokenSource();
            if (timeout > 0) iptal.CancelAfter(TimeSpan.FromSeconds(timeout));
            var ct = iptal.Token;
            // Its own thread, as the engine's requests don't share the game's thread pool (IsikHacmi fills it).
            var ts = new TaskCompletionSource<Yanit>();
            new Thread(() => ts.SetResult(Gonder(ct))) { IsBackground = true }.Start();
            gorev = ts.Task;
            return new UnityWebRequestAsyncOperation(this);
        }

        Yanit Gonder(CancellationToken ct)
        {
            var y = new Yanit();
            try
            {
                if (!Uri.TryCreate(adres, UriKind.Absolute, out var u) || (u.Scheme != "http" && u.Scheme != "https"))
                    return Hata(y, "Malformed URL");
                using var m = new HttpRequestMessage(new HttpMethod(yontem), u);
                foreach (var b in baslik) m.Headers.TryAddWithoutValidation(b.Key, b.Value);
                using var r = istemci.Send(m, HttpCompletionOption.ResponseContentRead, ct);
                y.kod = (long)r.StatusCode;
                using var a = new System.IO.MemoryStream();
                r.Content.ReadAsStream(ct).CopyTo(a);
                y.veri = a.ToArray();
                if (y.kod >= 400) { y.sonuc = Result.ProtocolError; y.hata = "HTTP/1.1 " + y.kod + " " + r.ReasonPhrase; }
                else y.sonuc = Result.Success;
            }
            catch (OperationCanceledException) { Hata(y, kesildi ? "Request aborted" : "Request timeout"); }
            catch (HttpRequestException e) when (e.InnerException is SocketException s && s.SocketErrorCode == SocketError.HostNotFound)
            { Hata(y, "Cannot resolve destination host"); }
            catch (HttpRequestException e) when (e.InnerException is System.Security.Authentication.AuthenticationException)
            { Hata(y, "Unable to complete SSL connection"); }
            catch (Exception) { Hata(y, "Cannot connect to destination host"); }
            return y;
        }
        static Yanit Hata(Yanit y, string s) { y.kod = 0; y.veri = null; y.sonuc = Result.ConnectionError; y.hata = s; return y; }

        /// <summary>On the main thread: takes the finished answer over once; true when done.</summary>
        internal bool Yokla()
        {
            if (bitti) return true;
            if (gorev == null || !gorev.IsCompleted) return false;
            bitti = true;
            iptal.Dispose();
            var y = gorev.Result;
            kod = y.kod; sonuc = y.sonuc; hata = y.hata;
            if (downloadHandler == null) return true;
            downloadHandler.veri = y.veri;
            string h = sonuc == Result.Success ? downloadHandler.Bitir() : null;
            if (h != null) { sonuc = Result.DataProcessingError; hata = "Data Processing Error: " + h; }
            return true;
        }

        public void Dispose()
        {
            if (gorev != null && !gorev.IsCompleted) { kesildi = true; iptal.Cancel(); }
            downloadHandler?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        readonly UnityWebRequest r;
        internal UnityWebRequestAsyncOperation(UnityWebRequest w) { r = w; }
        public override bool isDone => r.Yokla();
    }

    /// <summary>Holds the body of the answer.</summary>
    public class DownloadHandler : IDisposable
    {
        internal byte[] veri;
        internal DownloadHandler() { }
        public byte[] data => veri;
        public string text => veri == null ? "" : Encoding.UTF8.GetString(veri);
        /// <summary>Work on the finished body; an error text when it cannot be used.</summary>
        internal virtual string Bitir() => null;
        public virtual void Dispose() { }
    }

    /// <summary>Decodes the answer (PNG, JPEG, ...) into a Texture2D, bottom row first as Unity keeps it.</summary>
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D doku;
        internal DownloadHandlerTexture() { }
        public Texture2D texture => doku;
        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (!www.isDone) throw new InvalidOperationException("Cannot get content from an unfinished UnityWebRequest object");
            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
                throw new InvalidOperationException("Cannot get content: " + www.error);
            return (www.downloadHandler as DownloadHandlerTexture)?.doku;
        }
        internal override string Bitir()
        {
            if (veri == null || veri.Length == 0) return "no image data";
            StbImageSharp.ImageResult r;
            try { r = StbImageSharp.ImageResult.FromMemory(veri, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception e) { return e.Message; }
            int w = r.Width, h = r.Height;
            var p = new Color32[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int i = ((h - 1 - y) * w + x) * 4;
                    p[y * w + x] = new Color32(r.Data[i], r.Data[i + 1], r.Data[i + 2], r.Data[i + 3]);
                }
            doku = new Texture2D(w, h, TextureFormat.RGBA32, false);
            doku.SetPixels32(p);
            doku.Apply();
            return null;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerTexture());
    }
}
