/*
 * Abstract base for every unit: it holds team, type, health and display fields, and leaves
 * per-frame behaviour (Kare) and damage handling (Hasar) to subclasses. Its static helpers build
 * unit materials and cache them by name in one shared dictionary, so each name is created once and
 * then reused by every unit that asks for it. Team 0 gets one palette and any other team value
 * gets the other.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tüm birimlerin ortak davranışı: takım, can, hareket, hedefleme, hasar.
/// Asker, tank, silahlı araç ve uçak bunu paylaşır.
/// </summary>
public abstract class Birim : MonoBehaviour
{
    /// <summary>
    /// Team index. Yon, Kamo and AskerMalz treat 0 as one side and any other value as the opposing
    /// side.
    /// </summary>
    public int takim;
    public Tur tur;
    public float can;
    public float canTam;
    public bool canli;
    public string isim = "";
    public string resim = "";
    public float isimT;

    public static readonly Color MAVI = new Color(0.10f, 0.36f, 1.0f);
    public static readonly Color KIRMIZI = new Color(0.95f, 0.10f, 0.07f);

    public abstract void Kare(float dt);
    public abstract void Hasar(float h, Vector3 kaynak, bool patlama);

    /// <summary>
    /// Gives +1 for team 0 and -1 for any other team. For example, takim 1 yields -1, which flips
    /// any forward step multiplied by it.
    /// </summary>
    public float Yon { get { return takim == 0 ? 1f : -1f; } }
    /// <summary>
    /// This relies on Tur's declaration order: Zirhli and every value declared after it count as
    /// vehicles.
    /// </summary>
    public bool Arac { get { return tur >= Tur.Zirhli; } }
    /// <summary>
    /// Default body point sits 1.1 units above the transform position. Subclasses may override it.
    /// </summary>
    public virtual Vector3 Govde { get { return transform.position + Vector3.up * 1.1f; } }
    public virtual bool Siperde { get { return false; } }
    public virtual float Agirlik { get { return 1f; } }

    // --- malzemeler (ada göre paylaşımlı önbellek) ---
    static readonly Dictionary<string, Material> M = new Dictionary<string, Material>();

    /// <summary>Kumaş dokulu ortak birim malzemesi.</summary>
    static Material Yeni(string ad)
    {
        // On a cache hit the existing material is returned as it is. Callers that set extra
        // properties must therefore check the key before calling Yeni, as SilahMalz and the others
        // do.
        if (M.TryGetValue(ad, out var m)) return m;
        m = new Material(Resources.Load<Shader>("Shaders/CepheBirim")) { name = ad, enableInstancing = true };
        m.SetTexture("_Kumas", Dunya.D("rough_linen_n"));
        M[ad] = m;
        return m;
    }

    /// <summary>
    /// Writes three camouflage colours into _K1.._K3 and a team tint into _Takim on the given
    /// material. Team 0 uses one set and every other team uses the second set.
    /// </summary>
    static void Kamo(Material m, int takim, int cesit)
    {
        Color c1, c2, c3;
        if (takim == 0)
        {
            Color[][] camo = {
                new[]{new Color(.36f,.42f,.44f),new Color(.165f,.215f,.245f),new Color(.075f,.10f,.12f)}};
            c1 = camo[0][0]; c2 = camo[0][1]; c3 = camo[0][2];
        }
        else
        {
            Color[][] camo = {
                new[]{new Color(.50f,.39f,.25f),new Color(.31f,.21f,.12f),new Color(.15f,.09f,.05f)}};
            c1 = camo[0][0]; c2 = camo[0][1]; c3 = camo[0][2];
        }
        m.SetColor("_K1", c1); m.SetColor("_K2", c2); m.SetColor("_K3", c3);
        m.SetColor("_Takim", takim == 0 ? new Color(0.04f, .20f, .85f) : new Color(.75f, .045f, .03f));
    }

    public static Material AskerMalz(int takim, int govde, int ten)
    {
        // The key combines team, body and skin numbers. For example, takim 1, govde 2, ten 0 gives
        // "asker1_2_0", so each distinct combination gets its own material.
        string ad = "asker" + takim + "_" + govde + "_" + ten;
        if (M.TryGetValue(ad, out var m)) return m;
        m = new Material(Resources.Load<Shader>("Shaders/CepheAsker")) { name = ad };
        m.SetTexture("_Renk", Dunya.D("asker" + govde + "_d"));
        m.SetTexture("_Nor", Dunya.D("asker" + govde + "_n"));
        if (takim == 0)
        {
            m.SetColor("_K1", new Color(.40f, .46f, .48f)); m.SetColor("_K2", new Color(.165f, .21f, .235f)); m.SetColor("_K3", new Color(.035f, .052f, .068f));
            m.SetColor("_Takim", new Color(.03f, .20f, .95f));
        }
        else
        {
            m.SetColor("_K1", new Color(.64f, .50f, .33f)); m.SetColor("_K2", new Color(.33f, .215f, .12f)); m.SetColor("_K3", new Color(.085f, .046f, .025f));
            m.SetColor("_Takim", new Color(.85f, .045f, .03f));
        }
        m.SetFloat("_Kir", 0.55f);
        M[ad] = m;
        return m;
    }

    public static Material SilahMalz()
    {
        // This check must run before Yeni, because Yeni inserts the key. If it ran afterwards it
        // would always be false and these properties would never be written.
        bool ilk = !M.ContainsKey("silah");
        var m = Yeni("silah");
        if (ilk) { m.SetFloat("_KumasG", 0.04f); m.SetFloat("_Smooth", 0.46f); m.SetFloat("_Metal", 0.3f); m.SetFloat("_Kir", 0f); }
        return m;
    }

    public static Material KumMalz()
    {
        bool ilk = !M.ContainsKey("kum");
        var m = Yeni("kum");
        if (ilk) { m.SetFloat("_KumasO", 6f); m.SetFloat("_KumasG", 1.9f); m.SetFloat("_Smooth", 0.06f); m.SetFloat("_Kir", 0.35f); }
        return m;
    }

    public static Material AracMalz(int takim, bool yanik)
    {
        // Burned and intact vehicles use separate keys, for example "arac1" and "arac1y", so
        // _Kirle lands only on the burned material.
        string ad = "arac" + takim + (yanik ? "y" : "");
        bool ilk = !M.ContainsKey(ad);
        var m = Yeni(ad);
        if (ilk)
        {
            Kamo(m, takim, 0);
            // This replaces the linen texture that Yeni set on _Kumas.
            m.SetTexture("_Kumas", Dunya.D("dirty_concrete_n"));
            m.SetFloat("_KOlcek", 0.95f); m.SetFloat("_KumasO", 0.7f); m.SetFloat("_KumasG", 0.45f);
            m.SetFloat("_Smooth", 0.36f); m.SetFloat("_Metal", 0.1f); m.SetFloat("_Kir", 0.95f);
            if (yanik) m.SetFloat("_Kirle", 0.92f);
        }
        return m;
    }
}
