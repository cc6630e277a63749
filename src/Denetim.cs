/*
 * Once the battle has started and turT has reached 1.5, each LateUpdate checks every living Asker
 * in Savas.I.canli. It compares the soldier's position, facing and animation state against a
 * per-soldier snapshot from the previous frame. From the horizontal speed it derives, it adds
 * seconds to anomaly totals and counts notes keyed by kind plus the first word of DurumYaz. Rapor
 * turns the totals into percentages of the summed soldier-seconds in top.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Otomatik denetleyici: askerlerin hareketini ölçer — kayma,
/// yerinde koşu, ters yüze koşu, engelin içine girme, üst üste binme, titreme,
/// hızlı dönüş. Her kareden sonra çalışır (LateUpdate), sürelerini toplar;
/// özet Rapor ile okunur.
/// </summary>
public class Denetim : MonoBehaviour
{
    /// <summary>
    /// Per-soldier snapshot from the previous measured frame.
    /// </summary>
    readonly Dictionary<Asker, K> k = new Dictionary<Asker, K>();
    readonly Dictionary<string, int> notlar = new Dictionary<string, int>();
    /// <summary>
    /// Hashed animation states that count as standing still. They are matched against AnimDurum.
    /// </summary>
    static readonly int[] DURAN = { Animator.StringToHash("dur"), Animator.StringToHash("comel"),
        Animator.StringToHash("comelyuk"), Animator.StringToHash("siper"), Animator.StringToHash("yat"),
        Animator.StringToHash("sarjor"), Animator.StringToHash("sarjordur"), Animator.StringToHash("roket") };
    static readonly int KOS = Animator.StringToHash("kos"), DEPAR = Animator.StringToHash("depar");

    class K
    {
        public Vector3 yer;
        /// <summary>
        /// kosT is continuous time spent running while slow. degisT and degis are the one-second
        /// window timer and the count of state changes within it.
        /// </summary>
        public float yon, kosT, degisT;
        public int durum, degis;
        public float hiz;
    }

    float top;
    float kayma, yerinde, ters, icinde, ust, titrek, hizliDon, duranAcik;

    int ornek;

    void Not(string s)
    {
        // A missing key leaves n at 0, so a first note is stored as 1.
        notlar.TryGetValue(s, out int n);
        notlar[s] = n + 1;
    }

    void LateUpdate()
    {
        if (!Savas.I || !Savas.I.basladi || Savas.I.turT < 1.5f) return;
        float dt = Time.deltaTime;
        if (dt <= 0f) return;
        foreach (var takim in Savas.I.canli)
            foreach (var b in takim)
            {
                if (!(b is Asker a) || !a.canli) continue;
                var p = a.transform.position;
                // On first sighting the code only stores the snapshot, so measurement starts on
                // the next frame.
                if (!k.TryGetValue(a, out var s)) { k[a] = new K { yer = p, yon = a.YuzYon, durum = a.AnimDurum }; continue; }
                // Planar speed only. For example, moving 0.05 in a dt of 0.02 gives 2.5 per
                // second.
                float hiz = new Vector2(p.x - s.yer.x, p.z - s.yer.z).magnitude / dt;
                // Anything above 14 per second is treated as a jump. Only the position is
                // resynced; smoothing, time and every check are skipped for that frame.
                if (hiz > 14f) { s.yer = p; continue; } // ilk kare sıçraması / ışınlanma
                // The blend weight is dt × 8, capped at 1. At 60 fps that is about 0.13 per frame.
                s.hiz = Mathf.Lerp(s.hiz, hiz, Mathf.Min(1f, dt * 8f));
                // top counts soldier-seconds. For example, 10 soldiers measured for 1 s add 10.
                top += dt;

                // kayma: duruş animasyonunda ama yer değiştiriyor
                bool durmaKare = System.Array.IndexOf(DURAN, a.AnimDurum) >= 0;
                if (durmaKare && s.hiz > 0.45f) { kayma += dt; Not("kayma " + a.DurumYaz().Split(' ')[0]); }
                // yerinde koşu: koşu animasyonunda ama ilerlemiyor
                bool kosu = a.AnimDurum == KOS || a.AnimDurum == DEPAR;
                // Running in place counts only after more than 0.4 s of continuous slow running.
                if (kosu && s.hiz < 1f)
                { if ((s.kosT += dt) > 0.4f) { yerinde += dt; Not("yerinde kosu " + a.DurumYaz().Split(' ')[0]); } }
                else s.kosT = 0f;
                // ters yüze koşu: yüz bir yöne, hareket başka yöne
                if (a.Kosuyor && s.hiz > 1.5f)
                {
                    Vector2 v = new Vector2(p.x - s.yer.x, p.z - s.yer.z);
                    // The heading is measured from +z towards +x in degrees and compared with
                    // YuzYon. A gap of more than 60° counts as moving against the facing.
                    if (Mathf.Abs(Mathf.DeltaAngle(a.YuzYon, Mathf.Atan2(v.x, v.y) * Mathf.Rad2Deg)) > 60f) ters += dt;
                }
                // engelin içine girme
                float x = p.x, z = p.z;
                // x and z are local copies, so whatever Cik writes back does not move the soldier.
                if (Dunya.I.Cik(ref x, ref z, -0.04f)) { icinde += dt; Not("engel icinde " + a.DurumYaz().Split(' ')[0]); }
                // üst üste binme
                foreach (var b2 in takim)
                    if (b2 != a && b2 is Asker && b2.canli)
                    {
                        Vector3 d = b2.transform.position - p;
                        // A squared distance below 0.2 means closer than about 0.45. The break
                        // makes each soldier count at most once per frame.
                        if (d.x * d.x + d.z * d.z < 0.2f) { ust += dt; Not("ust uste " + a.DurumYaz().Split(' ')[0]); break; }
                    }
                // titreme: saniyede çok durum değişimi
                if (a.AnimDurum != s.durum) { s.durum = a.AnimDurum; s.degis++; }
                // titrek grows by one for each one-second window with more than 4 state changes,
                // not by dt.
                if ((s.degisT += dt) > 1f) { if (s.degis > 4) { titrek++; Not("titrek " + a.DurumYaz().Split(' ')[0]); } s.degisT = 0; s.degis = 0; }
                // anlık dönüş hızı
                if (Mathf.Abs(Mathf.DeltaAngle(s.yon, a.YuzYon)) / dt > 420f) hizliDon += dt;
                // The snapshot is updated after all checks, so the next frame's speed uses this
                // frame's position.
                s.yon = a.YuzYon; s.yer = p;
            }
    }

    /// <summary>Toplanan oranları ve en sık sekiz notu metin olarak döndürür.</summary>
    public string Rapor()
    {
        // Converts an accumulator into a percent of top. Max(1) avoids dividing by zero. For
        // example, 3 over a top of 600 gives "0.50".
        string Y(float i) { return (i / Mathf.Max(1f, top) * 100f).ToString("0.00"); }
        var liste = new List<KeyValuePair<string, int>>(notlar);
        // Notes are sorted by descending count, and the eight most frequent are appended.
        liste.Sort((a, b) => b.Value.CompareTo(a.Value));
        string dokum = "";
        for (int i = 0; i < Mathf.Min(8, liste.Count); i++) dokum += " [" + liste[i].Key + " " + liste[i].Value + "]";
        return "DENETIM asker-sn " + top.ToString("0") + " | kayma %" + Y(kayma) + " yerinde kosu %" + Y(yerinde) +
               " ters yuz %" + Y(ters) + " engel icinde %" + Y(icinde) + " ust uste %" + Y(ust) +
               " titrek %" + Y(titrek) + " hizli donus %" + Y(hizliDon) + dokum;
    }
}
