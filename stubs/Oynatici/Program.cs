// The player: the host's part. It starts the game as the engine does and runs the engine stand-in's
// frame loop until Application.Quit. With no window, each line of standard input is one user action:
// "KEY [seconds]" (an Input System key or mouse button), "tikla LABEL [n]", "yaz TEXT".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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

    static void Main()
    {
        new Thread(() => { string s; while ((s = Console.ReadLine()) != null) satirlar.Enqueue(s); }) { IsBackground = true }.Start();
        Motor.KareSonu += Eylem;
        Motor.Baslat(typeof(Oyun).Assembly);
        Motor.Calis();
    }

    /// <summary>Applies the typed actions; key states reach the game at the start of the next frame.</summary>
    static void Eylem()
    {
        foreach (var k in basili.Where(b => b.Value <= Time.unscaledTime).Select(b => b.Key).ToList()) { basili.Remove(k); degisti = true; }
        while (satirlar.TryDequeue(out var s))
            try { Uygula(s.Trim()); }
            catch (Exception e) { Debug.LogException(e); }
        if (!degisti) return;
        degisti = false;
        var tuslar = basili.Keys.Where(k => Enum.TryParse<Key>(k, out _)).Select(Enum.Parse<Key>).ToArray();
        InputSystem.QueueStateEvent(Keyboard.current, new KeyboardState(tuslar));
        MouseState f = default;
        if (basili.ContainsKey("LeftButton")) f = f.WithButton(MouseButton.Left);
        if (basili.ContainsKey("RightButton")) f = f.WithButton(MouseButton.Right);
        InputSystem.QueueStateEvent(Mouse.current, f);
    }

    static void Uygula(string s)
    {
        if (s.Length == 0) return;
        int i = s.IndexOf(' ');
        string bas = i < 0 ? s : s[..i], geri = i < 0 ? "" : s[(i + 1)..].Trim();
        if (bas == "tikla")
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
