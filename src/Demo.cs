/*
 * Drives fake events on a countdown: once t runs out it is reset to 3.2–6.5 and a random name
 * sends either an 18% team comment or a gift via Olaylar.
 */
using UnityEngine;

// TikTok bağlantısı olmadan oynamak için test verisi.
public static class Demo
{
    static float t = 2f;
    static readonly string[] AD = { "Elif", "Mert", "Zeynep", "Can", "Ayşe", "Emre", "Defne", "Kerem", "Selin", "Burak",
                                    "İrem", "Oğuz", "Nehir", "Çağla", "Yusuf", "Ece", "Tuna", "Deniz" };
    public static float hizli = 1f;

    public static void Kare(float dt)
    {
        t -= dt * hizli;
        if (t > 0) return;
        t = Random.Range(3.2f, 6.5f);
        string ad = AD[Random.Range(0, AD.Length)];

        if (Random.value < 0.18f) { Olaylar.Yorum("d" + ad, ad, Random.value < 0.5f ? "mavi" : "kırmızı"); return; }
        // Ucuz hediyeler daha sık gelir
        int idx = Mathf.Min(9, (int)(Mathf.Pow(Random.value, 1.55f) * 10f));
        var s = Olaylar.TABLO[idx];
        int adet = s.jeton <= 1 ? Random.Range(3, 16) : 1;
        Olaylar.Hediye("d" + ad, ad, s.hediye, adet, s.jeton);
    }
}
