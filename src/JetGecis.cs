/*
 * Spawns a two-jet flyover for a team. Baslat creates the host object and calls Yap, which builds
 * both jet models and plays the sound; unless in show mode, Yap also queues a line of bombs ahead
 * of front position F. Update then flies the pair past F each frame and removes the whole object
 * after 5.5 seconds.
 */
using UnityEngine;
/// <summary>Cephe hattı boyunca bomba bırakan iki jetin geçişi.</summary>
public class JetGecis : MonoBehaviour
{
    private int takim; private float t, yon, F; private bool birak, gosteri; private string sahip;
    private Transform[] j = new Transform[2];

    public static void Baslat(int takim, bool gosteri = false, string sahip = null)
    {
        JetGecis g = new GameObject("Jet").AddComponent<JetGecis>();
        g.takim = takim; g.gosteri = gosteri; g.sahip = sahip;
        // yon is +1 for team 0 and -1 otherwise, so every forward offset below mirrors for the
        // other team; F is read once here and never refreshed.
        g.yon = takim == 0 ? 1 : -1; g.F = Savas.I.F; g.Yap();
    }

    private void Yap()
    {
        for (int i = 0; i < 2; i++) // iki jet
        {
            GameObject k = new GameObject("jet"); k.transform.SetParent(transform);
            GameObject m = Instantiate(Resources.Load<GameObject>("Model/arac_jet"), k.transform);
            m.transform.localRotation = Quaternion.Euler(0, 180, 0);
            foreach (Renderer r in m.GetComponentsInChildren<Renderer>()) r.sharedMaterial = Birim.AracMalz(takim, false);
            j[i] = k.transform;
        }
        Ses.Cal2D("jet", 0.95f);
        if (gosteri) return; // deneme modunda oyun mantığına karışmaz
        // Saldırı: cephe boyunca bomba bırakır.
        Kamera.I.Olay(Dunya.Yere(Dunya.Yol(F), F + yon * 14, 0), 3, 5.4f);
        for (int i = 0; i < 22; i++)
        {
            // Bombs step 1.15 along the front starting at F + 5 * yon, so bomb 21 sits at F +
            // 29.15 * yon, and its third Dusen argument has risen from 2.6 to 4.385.
            float f = F + yon * (5f + i * 1.15f);
            float x = Dunya.Yol(f) + Mathf.Sin(i * 2.4f) * 10f + Random.Range(-2f, 2f);
            Savas.I.Dusen(takim, Dunya.Yere(x, f, 0), 2.6f + i * 0.085f, 14, 6, sahip);
        }
    }

    private void Update()
    {
        t += Time.deltaTime;
        // At t = 0 the jets start 230 units behind F and cross it near t = 1.7; when they are
        // removed at 5.5 seconds they are 512.5 past it, while the squared term has lifted them
        // 61.25 units.
        float f = F + yon * (-230f + t * 135f);
        for (int i = 0; i < 2; i++)
        {
            Vector3 p = new Vector3(Dunya.Yol(F) + (i == 0 ? -7 : 8), 30 + i * 3 + Mathf.Pow(Mathf.Max(0, t - 2f), 2) * 5, f - yon * i * 14);
            j[i].position = p;
            j[i].rotation = Quaternion.Euler(-Mathf.Max(0, t - 2f) * 9f, yon > 0 ? 0 : 180, Mathf.Sin(t * 2 + i) * 6f);
            Efekt.I.JetAtes(p - j[i].forward * 6.4f, -j[i].forward);
        }
        if (t > 5.5f) Destroy(gameObject);
    }
}
