using System.Collections.Generic;
using UnityEngine;

// Roket, topçu, hava saldırısı ve helikopter desteği.
public class SDestek : MonoBehaviour
{
    public static SDestek I;
    /// <summary>
    /// sayRoket, sayTopcu and sayHava rise once per request call and sayHeli once per helicopter
    /// spawned. oldurdu rises when a Patla hit turns a live unit dead.
    /// </summary>
    public int sayRoket, sayHeli, sayTopcu, sayHava, oldurdu;
    public Vector3 sonHedef;
    private readonly List<Dusen> dusen = new();
    private readonly List<Roket> roket = new();
    private readonly List<Jet> jet = new();
    private readonly List<SHeli> heli = new();
    /// <summary>
    /// Indexed by team 0 or 1. It holds the Time.time at which that team's queued artillery and air
    /// strikes end. Topcu and Hava share it, so new orders start after earlier ones.
    /// </summary>
    private readonly float[] havaT = new float[2];
    /// <summary>
    /// t counts down to impact. b is the blast size passed to Patla, r the damage radius and guc
    /// the damage. iz records that the whistle has played.
    /// </summary>
    private class Dusen { public Vector3 hd; public float t, guc, r, b; public int takim; public bool iz; }
    /// <summary>
    /// izT starts negative as a launch delay, then serves as the trail-effect timer.
    /// </summary>
    private class Roket { public Vector3 p, v, hd; public float guc, r, izT; public int takim; }
    /// <summary>
    /// j stays null until the pass begins. t counts up from a negative delay, then measures flight
    /// time. a is the target point and y the horizontal heading.
    /// </summary>
    private class Jet { public Transform[] j; public Vector3 a, y; public float t; public int takim; }
    private void Awake() { I = this; }
    public void Temizle()
    {
        dusen.Clear(); roket.Clear();
        // Both jets of a pass share one parent, so destroying it removes both. Jets still waiting
        // have j null and are only dropped.
        foreach (var j in jet) if (j.j != null && j.j[0]) Destroy(j.j[0].parent.gameObject);
        jet.Clear();
        foreach (var h in heli) if (h) Destroy(h.gameObject);
        heli.Clear();
        for (int i = 0; i < 2; i++) havaT[i] = 0;
    }
    // Hedef: düşmanın canlıları arasından kamp/insan yakınlığına göre en tehlikelisi (+rastgele sapma).
    public Vector3 Hedef(int t)
    {
        var liste = Sehir.I.canli[1 - t];
        Vector3 kam = Sehir.I.kamYer, hedef = SehirDunya.us[1 - t];
        float enIyi = float.MaxValue;
        for (int i = 0; i < liste.Count; i++)
        {
            Birim b = liste[i];
            if (!(b is SAsker) || !b.canli) continue;
            Vector3 p = b.transform.position;
            float kam_u = (p - kam).magnitude;
            int yigin = 0;
            for (int j = 0; j < liste.Count; j++)
                if (j != i && (liste[j].transform.position - p).sqrMagnitude < 100f) yigin++;
            float puan = (kam_u < 20 ? (20 - kam_u) * 4 : (kam_u > 110 ? (kam_u - 110) * 0.8f : 0)) + Mathf.Abs(kam_u - 55) * 0.25f - yigin * 7 + Random.Range(0, 8f);
            // The line-of-sight cast runs only when the 45-point bonus could beat the current
            // best, which skips most casts.
            if (puan - 45 < enIyi && !Physics.Linecast(kam, b.Govde + Vector3.up * 0.6f, 1)) puan -= 45f; // KAMA açıkta olanı öncelikle
            if (puan < enIyi) { enIyi = puan; hedef = p; }
        }
        sonHedef = hedef;
        return hedef;
    }
    /// <summary>
    /// Returns the ground point found by SehirDunya.Yer, or p unchanged if none is found.
    /// </summary>
    private static Vector3 Yere(Vector3 p, float ara = 4f) { return SehirDunya.Yer(p, out var q, ara) ? q : p; }
    public void Roketler(int t, int salvo)
    {
        sayRoket++; Seslendirme.I?.Roket(t);
        // yon points horizontally from the target toward the firing team's base, so rockets arrive
        // from their own side. It falls back to Vector3.back when the two points nearly coincide.
        Vector3 hedef = Hedef(t), yon = SehirDunya.us[t] - hedef; yon.y = 0;
        yon = yon.sqrMagnitude > 1 ? yon.normalized : Vector3.back;
        for (int s = 0; s < salvo; s++)
            for (int i = 0; i < 4; i++) // 4'lü tüp
            {
                Vector3 hd = Yere(hedef + new Vector3(Random.Range(-6f, 6f), 0, Random.Range(-6f, 6f)));
                // Tubes sit at sideways offsets of -6, -2, 2 and 6 m, 60 m back from the target
                // and 70 m up.
                Vector3 p = hedef + yon * 60f + Vector3.Cross(Vector3.up, yon) * (i - 1.5f) * 4f + Vector3.up * 70;
                // Negative izT delays each launch by s*2.2 + i*0.28 seconds. For example, s=1 and
                // i=3 gives 3.04 s.
                roket.Add(new Roket { p = p, hd = hd, v = (hd - p).normalized * 48, guc = 8, r = 4.2f, takim = t, izT = -(s * 2.2f + i * 0.28f) });
            }
    }
    public void Heli(int t, string ad, int adet)
    {
        int say = 0;
        foreach (var h in heli) if (h && h.takim == t) say++;
        // At most two live helicopters per team. With one alive and adet=3, only one spawns.
        adet = Mathf.Min(adet, 2 - say);
        if (adet <= 0) { Topcu(t, 1); return; } // helikopter limiti doluysa artileri 1 salvo'ya düşür, komut boşa ATLANMASIN
        Seslendirme.I?.Heli(t);
        for (int i = 0; i < adet; i++)
        {
            sayHeli++;
            // Each helicopter gets a fresh Hedef pick. i offsets its spawn point and its orbit
            // phase.
            var h = SHeli.Al(t, ad, Hedef(t), i);
            heli.Add(h);
        }
    }
    public void Topcu(int t, int kez) // salvo sayısı
    {
        sayTopcu++; Seslendirme.I?.Topcu(t);
        // baslangic is the seconds left on this team's earlier orders, or 0 if they have finished.
        // Each salvo then extends the queue by 3 s.
        float baslangic = Mathf.Max(0, havaT[t] - Time.time);
        havaT[t] = Time.time + baslangic + 3 * kez;
        for (int k = 0; k < kez; k++)
        {
            Vector3 hedef = Hedef(t);
            // A shell lands after baslangic + 3k + 1 + 0.38i seconds plus up to 0.15. With
            // baslangic 0, k=1 and i=7 that is 6.66 to 6.81 s.
            for (int i = 0; i < 8; i++) // 8 top, 0.38 sn arayla + patlama başına küçük sapma
                dusen.Add(new Dusen { hd = Yere(hedef + new Vector3(Random.Range(-9f, 9f), 0, Random.Range(-9f, 9f))), t = baslangic + k * 3f + 1 + i * 0.38f + Random.Range(0, 0.15f), guc = 9, r = 5, b = 1.5f, takim = t });
        }
    }
    public void Hava(int t, int kez) // geçiş sayısı
    {
        sayHava++; Seslendirme.I?.HavaSaldirisi(t);
        float baslangic = Mathf.Max(0, havaT[t] - Time.time);
        havaT[t] = Time.time + baslangic + 4.5f * kez;
        for (int k = 0; k < kez; k++)
        {
            Vector3 a = Hedef(t), y = SehirDunya.us[1 - t] - SehirDunya.us[t]; y.y = 0;
            // Heading runs from the firing base toward the enemy base, turned randomly by up to 35
            // degrees.
            y = Quaternion.Euler(0, Random.Range(-35f, 35), 0) * y.normalized;
            // t is stored as a negative delay; Update counts it up to zero and then calls
            // JetBasla.
            jet.Add(new Jet { a = a, y = y, t = -(baslangic + k * 4.5f), takim = t });
        }
    }
    /// <summary>
    /// Only the opposing team is hit. Damage falls from full at the centre to 35% at distance r and
    /// is cut to 60% for units in cover. For example, guc 9, r 5 and a unit 2.5 m away gives
    /// 9*(1-0.5*0.65) = 6.075. SAsker units between r and 2.2r are only suppressed.
    /// </summary>
    public void Patla(int takim, Vector3 p, float b, float r, float guc)
    {
        Efekt.I.Patlama(p, b, true);
        Ses.Cal("patlama", p, 0.55f + b * 0.2f, Random.Range(0.9f, 1.12f) / (0.8f + b * 0.18f), 5);
        var o = Sehir.I.oyuncu;
        if (o) o.Sars(p, b * 0.45f);
        var liste = Sehir.I.canli[1 - takim];
        for (int i = liste.Count - 1; i >= 0; i--) // patlama birimleri ölüme itebilir
        {
            // Hasar can remove more than one entry, so the index is rechecked against the list's
            // current size.
            if (i >= liste.Count) continue;
            Birim b2 = liste[i];
            if (!b2 || !b2.canli) continue;
            float u = (b2.Govde - p).magnitude;
            if (u > r) { if (u < r * 2.2f && b2 is SAsker a) a.Bastir(0.5f); continue; }
            float h = guc * (1 - Mathf.Clamp01(u / r) * 0.65f) * (b2.Siperde ? 0.6f : 1); b2.Hasar(h, p, true);
            if (!b2.canli) oldurdu++;
        }
    }
    void Update()
    {
        if (!Sehir.I || !Sehir.I.basladi) return;
        // One long frame advances every projectile by at most 0.05 s.
        float dt = Mathf.Min(Time.deltaTime, 0.05f);
        for (int i = dusen.Count - 1; i >= 0; i--)
        {
            var d = dusen[i]; d.t -= dt;
            if (d.t <= 0.55f && !d.iz)
            {
                d.iz = true;
                Ses.Cal("islik", d.hd, 0.5f, Random.Range(0.9f, 1.15f), 3);
            }
            // The shell is removed before Patla runs, so the explosion cannot affect this list
            // traversal.
            if (d.t <= 0) { dusen.RemoveAt(i); Patla(d.takim, d.hd, d.b, d.r, d.guc); }
            else if (d.t < 0.5f)
            {
                // During the last 0.5 s a streak falls from 70 m above the impact point. At t=0.25
                // it is 35 m up.
                Vector3 g = Vector3.Lerp(d.hd, d.hd + Vector3.up * 70, d.t / 0.5f);
                Efekt.I.Iz(g + Vector3.up * 3, g, 1.6f);
            }
        }
        for (int i = roket.Count - 1; i >= 0; i--)
        {
            var r = roket[i];
            // While izT is negative the rocket waits in place. The frame it crosses zero plays the
            // launch effects, and flight begins on the next frame.
            if (r.izT < 0) // sıra geldiğinde çıkış patlaması
            {
                r.izT += dt;
                if (r.izT >= 0f) { Efekt.I.RoketCikis(r.p, r.v.normalized); Ses.Cal("roket", r.p, 0.9f, Random.Range(0.95f, 1.1f), 4); }
                continue;
            }
            // Velocity steers toward 70 m/s along the line to the target, changing by at most 60
            // m/s per second.
            Vector3 onceki = r.p; r.v = Vector3.MoveTowards(r.v, (r.hd - r.p).normalized * 70f, dt * 60); r.p += r.v * dt; r.izT -= dt;
            if (r.izT <= 0) { r.izT = 0.016f; Efekt.I.RoketIz(r.p, r.v); }
            // A non-positive dot product means the rocket passed its target point this frame. A
            // layer-1 hit also ends the flight.
            if (Vector3.Dot(r.hd - r.p, r.hd - onceki) <= 0 || Physics.Linecast(onceki, r.p, 1))
            {
                roket.RemoveAt(i);
                // On a hit it explodes at the contact point, otherwise at the planned target.
                if (Physics.Linecast(onceki, r.p, out var rh, 1)) r.p = rh.point; else r.p = r.hd;
                Patla(r.takim, r.p, 1.2f, r.r, r.guc);
            }
        }
        for (int i = jet.Count - 1; i >= 0; i--)
        {
            var jt = jet[i];
            if (jt.j == null) { jt.t += dt; if (jt.t >= 0) { JetBasla(jt); jt.t = 0; } continue; }
            // ofs is the position along the heading relative to a. It starts at -260 m and grows
            // by 140 m/s, so it passes a after about 1.86 s.
            jt.t += dt; float ofs = -260f + jt.t * 140f;
            for (int m = 0; m < 2; m++)
            {
                // The second jet flies 14 m behind and on the other side. After 2.4 s both climb
                // quadratically, so at t=4.4 they are 24 m higher.
                Vector3 p = jt.a + jt.y * (ofs - m * 14) + Vector3.Cross(Vector3.up, jt.y) * (m == 0 ? -7 : 8) + Vector3.up * (62 + m * 3 + Mathf.Pow(Mathf.Max(0, jt.t - 2.4f), 2) * 6);
                jt.j[m].SetPositionAndRotation(p, Quaternion.LookRotation(jt.y) * Quaternion.Euler(-Mathf.Max(0, jt.t - 2.4f) * 9, 0, Mathf.Sin(jt.t * 2 + m) * 6));
                Efekt.I.JetAtes(p - jt.j[m].forward * 6.4f, -jt.j[m].forward);
            }
            // At 5.5 s ofs has reached 510 m and the pass is removed.
            if (jt.t > 5.5f) { Destroy(jt.j[0].parent.gameObject); jet.RemoveAt(i); }
        }
        // Helicopters destroy themselves, so null entries are pruned to keep Heli's per-team count
        // correct.
        for (int i = heli.Count - 1; i >= 0; i--) if (!heli[i]) heli.RemoveAt(i);
    }
    private void JetBasla(Jet j)
    {
        // Builds both jets under one parent, 300 m behind a. On the next frame Update places them
        // on the flight path.
        Transform gov = new GameObject("Jet").transform; j.j = new Transform[2];
        for (int m = 0; m < 2; m++)
        {
            Transform j2 = new GameObject("jet").transform; j2.SetParent(gov);
            var m2 = Instantiate(Resources.Load<GameObject>("Model/arac_jet"), j2); m2.transform.localRotation = Quaternion.Euler(0, 180, 0);
            foreach (var r in m2.GetComponentsInChildren<Renderer>()) r.sharedMaterial = Birim.AracMalz(j.takim, false);
            j.j[m] = j2; j2.position = j.a - j.y * 300 + Vector3.up * 62;
        }
        Ses.Cal2D("jet", 0.95f);
        for (int i = 0; i < 14; i++) // bomba serisi — uçuş yönü boyunca sıralı
        {
            float ofs = -24 + i * 3.6f;
            Vector3 h = Yere(j.a + j.y * ofs + Vector3.Cross(Vector3.up, j.y) * (Mathf.Sin(i * 2.4f) * 6f + Random.Range(-1.5f, 1.5f)), 5f);
            // The fuse equals the time the jet reaches ofs, plus 1.1 s. For i=0, (-24+260)/140 +
            // 1.1 ≈ 2.79 s, so the bombs land in order along the path.
            dusen.Add(new Dusen { hd = h, t = (ofs + 260) / 140f + 1.1f, guc = 12, r = 6, b = 2, takim = j.takim });
        }
    }
}

/// <summary>
/// Fights for 26 s around a moving centre and then flies home. Its Kare and Hasar overrides are
/// empty, so Patla explosions do not reduce its health.
/// </summary>
public class SHeli : Birim
{
    Transform perv, kuyruk;
    Vector3 merkez, yer, hizV;
    /// <summary>
    /// atisT is the delay before the first rocket. yukseklik is the smoothed flight altitude.
    /// </summary>
    float t, aci, yon, yat, oneg, makT, atisT = 3, omur = 26, hedefT, seri, yukseklik = 30;
    int salvo;
    Birim hedef;
    AudioSource ses;
    public override Vector3 Govde => transform.position + Vector3.up * 1.8f;
    public static SHeli Al(int takim, string ad, Vector3 merkez, int sira)
    {
        var g = new GameObject("SHeli");
        var h = g.AddComponent<SHeli>();
        h.takim = takim; h.tur = Tur.Helikopter; h.isim = ad ?? ""; h.canTam = h.can = 24; h.canli = true; h.merkez = merkez;
        var m = Instantiate(Resources.Load<GameObject>("Model/arac_helikopter"), g.transform);
        m.transform.localRotation = Quaternion.Euler(0, 180, 0);
        foreach (var r in m.GetComponentsInChildren<Renderer>()) r.sharedMaterial = AracMalz(takim, false);
        foreach (var t in m.GetComponentsInChildren<Transform>())
        {
            if (t.name == "pervane") h.perv = t;
            if (t.name == "kuyrukpervane") h.kuyruk = t;
        }
        Vector3 us = SehirDunya.us[takim];
        h.yer = us + Vector3.up * 55f + new Vector3(sira * 18, 0, 0);
        // aci is the orbit angle pointing from merkez back toward the base. The second helicopter
        // (sira 1) starts half a lap away.
        Vector3 d = merkez - us; h.aci = Mathf.Atan2(-d.z, -d.x) + sira * Mathf.PI;
        h.yon = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
        h.transform.SetPositionAndRotation(h.yer, Quaternion.Euler(0, h.yon, 0));
        h.ses = Ses.Dongu(g, "heli", 0.9f);
        return h;
    }
    public override void Kare(float dt) { }
    public override void Hasar(float h, Vector3 kaynak, bool patlama) { }
    void Update()
    {
        float dt = Mathf.Min(Time.deltaTime, 0.05f);
        t += dt;
        omur -= dt;
        // Once omur runs out the helicopter stops fighting and returns to base.
        bool donus = omur <= 0;
        if (perv) perv.Rotate(0, 1300 * dt, 0, Space.Self);
        if (kuyruk) kuyruk.Rotate(1700 * dt, 0, 0, Space.Self);
        hedefT -= dt;
        if (hedefT <= 0) // hedef takibi (1.2 sn) — merkez kayar
        {
            hedefT = 1.2f;
            hedef = Bul();
            if (hedef != null)
            {
                // Each retarget moves the orbit centre 35% of the way toward the chosen target.
                merkez = Vector3.Lerp(merkez, hedef.transform.position, 0.35f);
            }
        }
        aci += dt * 0.16f;
        // Orbit radius is 20 m. At 0.16 rad/s one lap takes about 39 s.
        Vector3 dair = merkez + new Vector3(Mathf.Cos(aci), 0, Mathf.Sin(aci)) * 20;
        Vector3 us = SehirDunya.us[takim];
        Vector3 v = donus ? us + Vector3.up * 80 : dair;
        if (!donus)
        {
            // The ground is probed on layer 1 straight down from 160 m. Altitude eases toward the
            // higher of merkez.y+24 and ground+11.
            float zemin = Physics.Raycast(new Vector3(v.x, 160, v.z), Vector3.down, out var zh, 200, 1) ? zh.point.y : merkez.y;
            yukseklik = Mathf.Lerp(yukseklik, Mathf.Max(merkez.y + 24, zemin + 11), dt * 0.8f);
            v.y = yukseklik;
        }
        Vector3 d = v - yer;
        // Velocity heads for half the remaining offset, capped at 18 m/s (26 when returning), and
        // changes by at most 8 m/s per second.
        hizV = Vector3.MoveTowards(hizV, Vector3.ClampMagnitude(d * 0.5f, donus ? 26 : 18), dt * 8);
        yer += hizV * dt;
        float hy = yon; if (!donus && hedef != null)
        {
            var hd = hedef.transform.position - yer; hy = Mathf.Atan2(hd.x, hd.z) * Mathf.Rad2Deg;
        }
        else if (hizV.sqrMagnitude > 4) hy = Mathf.Atan2(hizV.x, hizV.z) * Mathf.Rad2Deg;
        yon = Mathf.MoveTowardsAngle(yon, hy, dt * 50);
        // Velocity in local axes drives the tilt: forward speed pitches the nose and sideways
        // speed banks the body.
        Vector3 yerel = Quaternion.Euler(0, -yon, 0) * hizV;
        oneg = Mathf.Lerp(oneg, Mathf.Clamp(yerel.z, -10, 20) + 4, dt * 2);
        yat = Mathf.Lerp(yat, Mathf.Clamp(-yerel.x * 2, -18, 18), dt * 2);
        transform.SetPositionAndRotation(yer + new Vector3(0, Mathf.Sin(t * 1.7f) * 0.15f, 0), Quaternion.Euler(oneg, yon, yat));
        if (donus)
        {
            // The helicopter disappears within 10 m of the point 80 m above its base, or after 60
            // s.
            if (t > 60 || (yer - v).magnitude < 10) Destroy(gameObject);
            return;
        }
        // It fires only with a target, within 24 m of its orbit point, and at least 4 s after
        // spawning.
        if (hedef == null || d.magnitude > 24 || t < 4) return;
        atisT -= dt; makT -= dt;
        if (atisT <= 0)
        {
            // Rockets fly in salvos of four, 0.25 s apart, alternating sides. Each salvo is
            // followed by a 4 to 5.5 s pause.
            if (salvo <= 0) salvo = 4;
            salvo--; atisT = salvo > 0 ? 0.25f : Random.Range(4f, 5.5f);
            Vector3 n = transform.TransformPoint(new Vector3(salvo % 2 == 0 ? 1.42f : -1.42f, 1.4f, 1.1f));
            RoketAt(n, hedef.transform.position);
        }
        if (makT <= 0)
        {
            // A burst lasts 8 to 15 rounds, since the integer Random.Range excludes 16. Its length
            // picks the sound variant.
            if (seri <= 0) { seri = Random.Range(8, 16); Ses.Cal("agir", transform.position, 0.75f, Random.Range(0.95f, 1.06f), 4, seri < 10 ? 0 : seri < 14 ? 1 : 2); }
            seri--; makT = seri > 0 ? 0.098f : Random.Range(0.8f, 1.5f);
            Sehir.I.Mermi(this, transform.TransformPoint(new Vector3(0, 0.85f, 3.75f)), hedef, 0.3f, 1.6f, seri % 2 == 0);
        }
    }
    void RoketAt(Vector3 n, Vector3 hd)
    {
        Efekt.I.RoketCikis(n, (hd - n).normalized); Ses.Cal("roket", n, 0.9f, Random.Range(0.95f, 1.1f), 4);
        StartCoroutine(Ucus(n, hd + new Vector3(Random.Range(-2.5f, 2.5f), 0, Random.Range(-2.5f, 2.5f))));
    }
    System.Collections.IEnumerator Ucus(Vector3 p, Vector3 hd)
    {
        Vector3 v = (hd - p).normalized * 40; float iz = 0, s = 0;
        while (s < 4)
        {
            Vector3 onceki = p; v = Vector3.MoveTowards(v, (hd - p).normalized * 70, Time.deltaTime * 60); p += v * Time.deltaTime; iz -= Time.deltaTime;
            if (iz <= 0) { iz = 0.016f; Efekt.I.RoketIz(p, v); }
            if (Physics.Linecast(onceki, p, out var rh, 1)) { SDestek.I.Patla(takim, rh.point, 1.1f, 3.8f, 6); yield break; }
            if (Vector3.Dot(hd - p, hd - onceki) <= 0) { SDestek.I.Patla(takim, hd, 1.1f, 3.8f, 6); yield break; }
            yield return null;
            s += Time.deltaTime;
        }
    }
    Birim Bul()
    {
        var liste = Sehir.I.canli[1 - takim];
        Birim b = null; float en = 70 * 70;
        Vector3 rd = transform.position + Vector3.down * 1.5f;
        foreach (var o in liste)
        {
            if (!o || !o.canli) continue;
            float u = (o.transform.position - merkez).sqrMagnitude + Random.Range(0, 60f);
            if (u < en && !Physics.Linecast(rd, o.Govde, 1)) { en = u; b = o; }
        }
        return b;
    }
}
