using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as a user does: the player with the game's arguments and input lines.</summary>
static class Oyuncu
{
    /// <summary>A fresh folder for the run's output and PlayerPrefs.</summary>
    public static string Klasor()
    {
        string k = Path.Combine(Path.GetTempPath(), "cephe_" + Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(k);
        return k;
    }

    /// <summary>Runs the player until it quits (or the wall-clock limit), returns its log. A driver, if given, writes the
    /// input lines while the game runs, reading the log so far. The server address is on this machine (nothing
    /// listens on port 9 unless the arguments name another).</summary>
    public static string Calis(string klasor, string argumanlar, string girdi = null, int sn = 120, string sunucu = null,
        Action<TextWriter, Func<string>> surucu = null)
    {
        string dll = Path.Combine(AppContext.BaseDirectory, "Oynatici.dll");
        var p = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + argumanlar
            + (argumanlar.Contains("-sunucu") ? "" : " -sunucu " + (sunucu ?? "http://127.0.0.1:9")))
        { RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true, WorkingDirectory = klasor };
        p.Environment["XDG_CONFIG_HOME"] = Path.Combine(klasor, "ayar");
        var log = new StringBuilder();
        using var s = Process.Start(p);
        s.OutputDataReceived += (_, e) => { if (e.Data != null) lock (log) log.AppendLine(e.Data); };
        s.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (log) log.AppendLine(e.Data); };
        s.BeginOutputReadLine(); s.BeginErrorReadLine();
        if (girdi != null) s.StandardInput.Write(girdi);
        if (surucu != null)
            System.Threading.Tasks.Task.Run(() => { try { surucu(s.StandardInput, () => { lock (log) return log.ToString(); }); } catch (Exception) { } });
        if (!s.WaitForExit(sn * 1000)) s.Kill(true);
        s.WaitForExit();
        lock (log) return log.ToString();
    }

    /// <summary>The game's parts built in this process ask the server on this machine, never the default address.</summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Kur()
    {
        typeof(Baglanti).GetField("sunucu", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
            .SetValue(null, "http://127.0.0.1:9");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Klasor(), "ayar")); // never the user's PlayerPrefs
    }

    /// <summary>The game started in this process, run frame by frame through the stand-in's loop.</summary>
    public static void Kareler(int n) { for (int i = 0; i < n; i++) Motor.Kare(); }
}
