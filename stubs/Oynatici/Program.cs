// The player: the host's part. It starts the game as the engine does and runs the engine stand-in's
// frame loop until Application.Quit. With no window, each line of standard input is one user action:
// "KEY [seconds]" (an Input System key or mouse button), "tikla LABEL [n]", "yaz TEXT", "bekle SECONDS"
// (the user waits; no line is read meanwhile). Half a second after the last action (or at the end of the
// wait) it prints what appeared on the screen: "ekran: TEXT", "sahne: NAME, ...", and "---" to end it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.UI;
using Object = UnityEngine.Object;

static class Oynatici
{
    static readonly ConcurrentQueue<string> satirlar = new ConcurrentQueue<string>();
    static readonly Dictionary<string, float> basili = new Dictionary<string, float>();
    static bool degisti;
    static int rapor = -1; // the frame of the next report of what appeared
    static int bekle; // the frame before which no line is read ("bekle SECONDS")
    static Dictionary<Text, string> onceYazi = new Dictionary<Text, string>(); // the texts of the last report
    static HashSet<Transform> onceNesne;

    static void Main()
    {
        new Thread(() => { string s; while ((s = Console.ReadLine()) != null) satirlar.Enqueue(s); }) { IsBackground = true }.Start();
        Motor.KareSonu += Eylem;
        Motor.Baslat(typeof(Oyun).Assembly);
        Motor.Calis();
    }

    /// <summary>Applies one typed action a frame; key states reach the game at the start of the next frame.</summary>
    static void Eylem()
    {
        foreach (var k in basili.Where(b => b.Value <= Time.unscaledTime).Select(b => b.Key).ToList()) { basili.Remove(k); degisti = true; }
        if (rapor >= 0 && Time.frameCount >= rapor) Rapor();
        if (Time.frameCount >= bekle && satirlar.TryDequeue(out var s) && (s = s.Trim()).Length > 0)
        {
            if (rapor < 0) onceNesne = new HashSet<Transform>(Object.FindObjectsByType<Transform>(FindObjectsSortMode.None));
            rapor = Time.frameCount + 30;
            try { Uygula(s); }
            catch (Exception e) { Debug.LogException(e); }
        }
        if (!degisti) return;
        degisti = false;
        var tuslar = basili.Keys.Where(k => Enum.TryParse<Key>(k, out _)).Select(Enum.Parse<Key>).ToArray();
        InputSystem.QueueStateEvent(Keyboard.current, new KeyboardState(tuslar));
        MouseState f = default;
        if (basili.ContainsKey("LeftButton")) f = f.WithButton(MouseButton.Left);
        if (basili.ContainsKey("RightButton")) f = f.WithButton(MouseButton.Right);
        InputSystem.QueueStateEvent(Mouse.current, f);
    }

    /// <summary>The texts on the screen: active, on an enabled canvas, not faded out by their canvas groups.</summary>
    static Dictionary<Text, string> Yazilar()
    {
        var d = new Dictionary<Text, string>();
        foreach (var t in Object.FindObjectsByType<Text>(FindObjectsSortMode.InstanceID))
        {
            if (!t.isActiveAndEnabled || t.text.Length == 0) continue;
            float a = t.color.a;
            for (var x = t.transform; x != null && a > 0.01f; x = x.parent)
            {
                var g = x.GetComponent<CanvasGroup>();
                if (g) a *= g.alpha;
                var c = x.GetComponent<Canvas>();
                if (c && !c.enabled) a = 0;
            }
            if (a > 0.01f) d[t] = (t.supportRichText ? Regex.Replace(t.text, "<[^<>]*>", "") : t.text).Replace("\n", " / ");
        }
        return d;
    }

    /// <summary>Prints the texts that showed or changed since the last report, and the objects new since the action (each new subtree by its top's name).</summary>
    static void Rapor()
    {
        rapor = -1;
        var simdi = Yazilar();
        foreach (var y in simdi)
            if (!onceYazi.TryGetValue(y.Key, out var e) || e != y.Value) Console.WriteLine("ekran: " + y.Value);
        onceYazi = simdi;
        var yeni = Object.FindObjectsByType<Transform>(FindObjectsSortMode.InstanceID)
            .Where(t => !onceNesne.Contains(t) && (t.parent == null || onceNesne.Contains(t.parent)))
            .GroupBy(t => t.name).Select(g => g.Count() > 1 ? g.Key + " x" + g.Count() : g.Key).ToList();
        if (yeni.Count > 0) Console.WriteLine("sahne: " + string.Join(", ", yeni));
        Console.WriteLine("---");
    }

    static void Uygula(string s)
    {
        int i = s.IndexOf(' ');
        string bas = i < 0 ? s : s[..i], geri = i < 0 ? "" : s[(i + 1)..].Trim();
        if (bas == "bekle")
        {
            float sn = float.TryParse(geri, NumberStyles.Float, CultureInfo.InvariantCulture, out float w) ? w : 0f;
            bekle = rapor = Time.frameCount + Math.Max(30, (int)Math.Round(sn / Time.unscaledDeltaTime));
        }
        else if (bas == "tikla")
        {
            int n = 1, j = geri.LastIndexOf(' ');
            if (j > 0 && int.TryParse(geri[(j + 1)..], out int m)) { n = m; geri = geri[..j]; }
            var b = Object.FindObjectsByType<Button>(FindObjectsSortMode.InstanceID)
                .Where(d => d.isActiveAndEnabled && d.GetComponentsInChildren<Text>().Any(t => t.text != null && t.text.Contains(geri)))
                .ElementAtOrDefault(n - 1);
            if (b == null) { Debug.Log("tikla: dugme yok: " + geri); return; }
            b.onClick.Invoke();
        }
        else if (bas == "yaz")
        {
            var f = Object.FindObjectsByType<InputField>(FindObjectsSortMode.InstanceID).FirstOrDefault(d => d.isActiveAndEnabled);
            if (f == null) { Debug.Log("yaz: alan yok"); return; }
            f.text = geri;
            f.onEndEdit.Invoke(f.text);
        }
        else
        {
            if (bas != "LeftButton" && bas != "RightButton" && !Enum.TryParse<Key>(bas, out _)) { Debug.Log("tus yok: " + bas); return; }
            float sn = float.TryParse(geri, NumberStyles.Float, CultureInfo.InvariantCulture, out float x) ? x : 0f;
            basili[bas] = Time.unscaledTime + sn;
            degisti = true;
        }
    }
}
