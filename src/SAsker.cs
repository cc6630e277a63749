/*
 * Drives one pooled soldier on a NavMesh, from being fetched from a per-team pool through moving,
 * taking position, shooting and dying. Al either reuses a pooled instance or builds a new one,
 * then Baslat resets every per-life field. Each frame, Kare lowers recoil and suppression and runs
 * Algila on a distance-dependent timer. It then calls Yuru while moving or Mevzi while holding.
 * Cover points are claimed in the shared SehirDunya.siperSahip table under this soldier's kimlik
 * and released by Birak. LateUpdate bends two spine bones toward the aim after animation, and
 * Hasar moves the soldier into the dead state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class SAsker : Birim
{
    /// <summary>
    /// Layer index given to every soldier GameObject in Yarat.
    /// </summary>
    public const int KATMAN = 9;
    /// <summary>
    /// Incremented once per created instance, so kimlik values start at 1 and stay distinct across
    /// the pool; this leaves 0 free as the "no owner" value that Birak writes into siperSahip.
    /// </summary>
    private static int sayac;

    /// <summary>
    /// Reference speeds for Adim: animation playback rate is smoothed speed divided by the matching
    /// value. For example, running at 2.87 gives 2.87/5.74 = 0.5, which is clamped up to 0.52.
    /// </summary>
    private const float V_YURU = 0.94f, V_KOS = 5.74f, V_DEPAR = 8.56f;

    private SBeden b;
    private NavMeshAgent ag;
    private CapsuleCollider kap;
    private int kimlik;
    public Manga manga;
    public int slotNo;
    /// <summary>
    /// -1 never equals the squad's counter, so Yuru reloads the squad destination on its next pass.
    /// </summary>
    private int surum = -1;
    /// <summary>
    /// Index into SehirDunya.siperler of the cover currently claimed, or -1 for none.
    /// </summary>
    private int siperNo = -1;

    /// <summary>
    /// Git runs Yuru, Mevzi runs Mevzi, and Ol only advances the corpse timer in Kare.
    /// </summary>
    private enum D { Git, Mevzi, Ol }
    /// <summary>
    /// Saklan and Sarjor are the non-aiming poses: Mevzi neither turns the spine nor fires in them.
    /// </summary>
    private enum P { Ayakta, ComelYuk, Comel, Saklan, Sarjor }
    private D d;
    private P poz;

    /// <summary>
    /// Hash of the animator state last requested through Oyna, used to skip repeat requests.
    /// </summary>
    private int durumH;
    private int seri;          // kalan seri mermisi
    /// <summary>
    /// Decremented once per shot, or by 4 for Keskin; at zero or below, Mevzi switches to Sarjor,
    /// which refills it after 2 s.
    /// </summary>
    private int mermi;         // tambur
    private int takilSay;
    /// <summary>
    /// yon is the body heading in degrees that Kare writes to the transform; donHiz is
    /// SmoothDampAngle's velocity; hizS is smoothed ground speed; hizYuru is a per-life multiplier
    /// on agent speed.
    /// </summary>
    private float yon, donHiz, hizS, hizYuru;
    private float algiT, atisT;
    private float oluT;
    private float tepki;         // geri tepme
    private float bastirma;      // ateş altında
    private float pozT;          // pozda geçirilen süre
    private float yerlesT;
    private float dogusT;
    /// <summary>
    /// kovalaT holds an absolute Time.time deadline, while the other fields here count seconds down
    /// or up.
    /// </summary>
    private float takilT, kovalaT, bakT, bakYon;
    /// <summary>
    /// slotKay is an angle offset in degrees added to the slot position; gecT counts down the
    /// period with obstacle avoidance switched off.
    /// </summary>
    private float sipT, pozBekleT, nobetYon, slotKay, gecT;

    private Birim hedef;
    private bool gorus;
    /// <summary>
    /// Starts far in the past so no "recently seen" check passes before a first sighting.
    /// </summary>
    private float sonGorT = -99f;
    private bool donuyor;
    /// <summary>
    /// sipereGit: heading to a cover point or an open spot. siperli: holding at claimed cover.
    /// kose: the claimed cover has height 0.
    /// </summary>
    private bool sipereGit, siperli, kose;
    private bool pozBekle;
    /// <summary>
    /// acikYer is the open spot picked in Karsila; DostYakin reads it so two teammates do not pick
    /// the same place.
    /// </summary>
    private Vector3 sonGor, acikYer;
    private float siperH;

    private static int H(string s) { return Animator.StringToHash(s); }

    /// <summary>
    /// buk* is spine yaw and eg* is spine pitch: *Iste is the target, *S the smoothed value, *H the
    /// SmoothDamp velocity.
    /// </summary>
    float bukIste, bukS, bukH, egIste, egS, egH;

    public bool etiketGor;
    public float etiketT;

    /// <summary>
    /// True only while holding at claimed cover; Atis multiplies accuracy by 0.55 for shots aimed
    /// at such a target.
    /// </summary>
    public override bool Siperde => d == D.Mevzi && siperli;

    // Vuruş noktası adamın göğsünde, poza göre
    public override Vector3 Govde => transform.position + Vector3.up
        * (d == D.Mevzi ? ((poz == P.Saklan && !Yuksek) ? 0.55f : poz == P.Comel ? 0.82f
        : (poz == P.Sarjor && !Yuksek) ? 0.82f : poz == P.ComelYuk ? 1.00f : 1.25f) : 1.15f);

    public float BasY => Govde.y + 0.78f;

    /// <summary>
    /// Cover counts as high when it is corner cover or taller than 1.36. Saklan and Sarjor then use
    /// standing animations, and Govde keeps chest height.
    /// </summary>
    private bool Yuksek => kose || siperH > 1.36f;

    // Gözün yeri de pozlara göre: çömelenin kafası iner
    private float Goz => d == D.Mevzi ? (poz == P.Comel ? 0.95f : poz == P.ComelYuk ? 1.17f : 1.50f) : 1.50f;
    /// <summary>
    /// Fixed weight per weapon type: 3.2 for Makineli, 2.6 for Keskin and 1.0 otherwise.
    /// </summary>
    public override float Agirlik => tur == Tur.Makineli ? 3.2f : tur == Tur.Keskin ? 2.6f : 1.0f;

    // ---- havuz ----
    static readonly Stack<SAsker>[] havuz = { new Stack<SAsker>(), new Stack<SAsker>() };

    /// <summary>
    /// takim must be 0 or 1, because there are only two pool stacks.
    /// </summary>
    public static SAsker Al(int takim, Tur tur, Vector3 yer, string isim, string resim)
    {
        SAsker a;
        // A reused object is moved and reactivated here; Baslat then warps the agent and resets
        // all state.
        if (havuz[takim].Count > 0) { a = havuz[takim].Pop(); a.transform.position = yer; a.gameObject.SetActive(true); }
        else a = Yarat(takim, yer);
        a.Baslat(tur, yer, isim, resim);
        return a;
    }

    /// <summary>
    /// Pre-fills n inactive soldiers per team at a NavMesh point within 6 of that team's
    /// SehirDunya.us entry.
    /// </summary>
    public static void Isit(int n)
    {
        for (int t = 0; t < 2; t++)
        {
            Vector3 s; SehirDunya.Yer(SehirDunya.us[t], out s, 6f);
            for (int i = 0; i < n; i++) { var a = Yarat(t, s); a.gameObject.SetActive(false); havuz[t].Push(a); }
        }
    }

    /// <summary>
    /// Builds the body, collider and agent. The agent stays disabled until Baslat has a position to
    /// warp it to.
    /// </summary>
    static SAsker Yarat(int takim, Vector3 yer)
    {
        var go = new GameObject("sasker" + takim);
        go.transform.position = yer;
        go.layer = KATMAN;
        var a = go.AddComponent<SAsker>();
        a.takim = takim; a.kimlik = ++sayac;
        a.b = SBeden.Kur(go.transform, takim, true);
        a.kap = go.AddComponent<CapsuleCollider>();
        a.kap.radius = 0.32f; a.kap.height = 1.8f; a.kap.center = new Vector3(0, 0.9f, 0);
        a.ag = go.AddComponent<NavMeshAgent>();
        a.ag.radius = 0.3f; a.ag.height = 1.8f; a.ag.acceleration = 10f;
        a.ag.angularSpeed = 0;                 // dönüşü ben yaparım
        // Heading comes only from yon, which Kare writes to the transform every frame.
        a.ag.updateRotation = false;
        a.ag.stoppingDistance = 0.1f;
        a.ag.autoBraking = true;
        a.ag.obstacleAvoidanceType = ObstacleAvoidanceType.LowQualityObstacleAvoidance;
        // Spreads avoidance priority over 30..69 by kimlik; for example, kimlik 45 gives 35.
        a.ag.avoidancePriority = 30 + a.kimlik % 40;
        a.ag.enabled = false;
        return a;
    }

    /// <summary>
    /// Resets every per-life field, so nothing from a previous life carries over to a reused
    /// instance.
    /// </summary>
    private void Baslat(Tur t, Vector3 yer, string ad, string rs)
    {
        tur = t; isim = ad ?? ""; resim = rs ?? "";
        isimT = 0f; canli = true;
        // Health by type: 6.5 for Makineli, 4.2 for Keskin and 5.0 otherwise.
        canTam = t == Tur.Makineli ? 6.5f : t == Tur.Keskin ? 4.2f : 5.0f;
        can = canTam;
        dogusT = Time.time;
        d = D.Git; poz = P.Ayakta;
        hedef = null; gorus = false; sonGorT = -99f;
        // Random first timers keep soldiers spawned together from sensing and firing on the same
        // frame.
        algiT = Random.Range(0.05f, 0.5f); atisT = Random.Range(0.2f, 1.2f); seri = 0;
        mermi = Random.Range(14, 30);
        tepki = bastirma = 0; oluT = 0;
        hizS = 0; hizYuru = Random.Range(V_YURU, 1.07f); takilT = 0; takilSay = 0;
        kovalaT = 0; bakT = 0;
        // surum = -1 makes the first Yuru pass read the squad destination.
        sipereGit = siperli = kose = pozBekle = donuyor = false; siperNo = -1; surum = -1;
        bukS = bukIste = bukH = egS = egIste = egH = 0;
        slotKay = 0;
        etiketGor = false; etiketT = 0f;
        b.silahMF.sharedMesh = SBeden.SilahMesh(t);

        // Team 0 faces 0° and team 1 faces 180°; the idle facing is set within ±50° of that.
        yon = takim == 0 ? 0 : 180;
        nobetYon = yon + Random.Range(-50f, 50f);
        transform.SetPositionAndRotation(yer, Quaternion.Euler(0, yon, 0));
        transform.localScale = Vector3.one * Random.Range(0.97f, 1.04f);
        // Re-enables renderers, rebinds the animator and calls Bez.Kapat to undo the previous
        // life's death handling.
        Bez.Kapat(this, b.silahT, b.kemik);
        foreach (var r in b.kaplama) if (r) r.enabled = true;
        b.an.enabled = true; b.an.Rebind();
        // durumH is cleared first so Oyna does not skip the call; a zero fade uses Play at a
        // random phase, so idles are out of step.
        durumH = 0; Oyna(H_comelyuk, 0f);
        b.an.SetFloat(P_hiz, 1f);

        kap.enabled = true;
        ag.enabled = true;
        // Restores the defaults that Yerles (radius 0.2) and stuck handling (avoidance off) may
        // have changed in a previous life.
        ag.radius = 0.3f;
        gecT = 0;
        ag.obstacleAvoidanceType = ObstacleAvoidanceType.LowQualityObstacleAvoidance;
        // Warp places the agent on the spawn point without pathing there.
        ag.Warp(yer);
        ag.isStopped = false;
    }

    /// <summary>
    /// The agent is disabled before deactivation, and the instance goes back onto its team's stack
    /// for Al.
    /// </summary>
    public void Havuza()
    {
        ag.enabled = false;
        gameObject.SetActive(false);
        havuz[takim].Push(this);
    }

    /// <summary>
    /// Releases any cover claim and clears the squad link before pooling.
    /// </summary>
    public void TurSil()
    {
        Birak(); canli = false; manga = null; d = D.Git;
        Havuza();
    }

    /// <summary>
    /// Forces Yuru to reread the squad destination on its next pass.
    /// </summary>
    public void MangaDegisti() { surum = -1; }

    // ------------------------------------------------------------------
    void Oyna(int h, float gecis = 0.22f)
    {
        // Adim calls this every frame, so without this return the same state would restart over
        // and over.
        if (durumH == h) return;
        durumH = h;
        if (gecis <= 0) b.an.Play(h, 0, Random.value);
        else b.an.CrossFadeInFixedTime(h, gecis, 0, h == H_ol || h == H_sarjor || h == H_sarjordur ? 0f : float.NegativeInfinity);
        // While running or sprinting the weapon sits on kemikHazir, otherwise on kemik, and its
        // local pose is zeroed.
        b.silahT.SetParent(h == H_kos || h == H_depar ? b.kemikHazir : b.kemik, false);
        b.silahT.localPosition = Vector3.zero; b.silahT.localRotation = Quaternion.identity;
    }

    // ------------------------------------------------------------------
    bool Hedefle(Vector3 p, float hiz, float ara = 4f)
    {
        Vector3 y;
        // Snaps p to the NavMesh within ara. On failure it counts yolsuz and returns false,
        // leaving the agent unchanged.
        if (!SehirDunya.Yer(p, out y, ara)) { Sehir.I.yolsuz++; return false; }
        // For example, hiz 3.4 with hizYuru 1.0 gives agent speed 3.4.
        ag.speed = hiz * hizYuru;
        ag.isStopped = false;
        // A fresh destination clears the stuck timer.
        takilT = 0;
        return ag.SetDestination(y);
    }

    Vector3 Slot()
    {
        // Slot 0 with no offset stands exactly on the squad point.
        if (slotNo == 0 && slotKay == 0) return Vector3.zero;
        // Slots sit 72° apart. For example, slot 2 with no offset is at 144° on a 2.4 radius,
        // about (-1.94, 0, 1.41).
        float a = (slotNo * 72 + slotKay) * Mathf.Deg2Rad;
        return new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * (slotNo == 0 ? 1.5f : 2.4f);
    }

    private void Birak()
    {
        if (siperNo >= 0)
        {
            // Clears the table entry only if this soldier still owns it.
            if (SehirDunya.siperSahip[siperNo] == kimlik) SehirDunya.siperSahip[siperNo] = 0;
            siperNo = -1;
        }
    }

    // ---- ateş altında ----
    public void Bastir(float g) { bastirma = Mathf.Min(1.5f, bastirma + g); }

    /// <summary>
    /// Takes dt from the caller rather than reading it here.
    /// </summary>
    public override void Kare(float dt)
    {
        if (d == D.Ol)
        {
            oluT += dt;
            // After 7 s the ragdoll is frozen and sinks 0.22 m/s; at 10 s Sehir removes the
            // soldier, and d is set back to Git so this branch does not run again.
            if (oluT > 7f) { Bez.Dondur(this); transform.position += Vector3.down * dt * 0.22f; }
            if (oluT > 10f) { d = D.Git; Sehir.I.Cikar(this); }
            return;
        }

        // Recoil decays at 7/s, so 1.0 is gone in about 0.14 s. Suppression decays at 0.35/s, so
        // the 1.5 cap clears in about 4.3 s.
        tepki = Mathf.MoveTowards(tepki, 0, dt * 7f);
        bastirma = Mathf.MoveTowards(bastirma, 0, dt * 0.35f);

        algiT -= dt;
        if (algiT <= 0f) Algila();

        if (d == D.Git) Yuru(dt);
        else Mevzi(dt);

        // Recoil pushes the weapon back and down and pitches it, overriding the zero pose set by
        // Oyna.
        transform.rotation = Quaternion.Euler(0, yon, 0);
        b.silahT.localPosition = new Vector3(0, -tepki * 0.035f, tepki * 0.006f);
        b.silahT.localRotation = Quaternion.Euler(tepki * 1.3f, 0, 0);
    }

    void Algila()
    {
        // Sensing interval depends on distance to the camera: 0.22–0.30 s within 45, 0.50–0.65 s
        // within 100, and 1.1–1.4 s beyond.
        float u = (transform.position - Sehir.I.kamYer).sqrMagnitude;
        algiT = u < 45 * 45 ? Random.Range(0.22f, 0.30f) : u < 100 * 100 ? Random.Range(0.50f, 0.65f) : Random.Range(1.1f, 1.4f);
        var dusmanlar = Sehir.I.canli[1 - takim];
        Vector3 goz = transform.position; goz.y += Goz;
        // Forward includes the current spine yaw, so the view cone follows the upper body.
        Vector3 benIleri = Quaternion.Euler(0, yon + bukS, 0) * Vector3.forward;
        float uz = tur == Tur.Keskin ? 95 : 75;

        // These arrays are static and shared by all soldiers; their contents are only valid within
        // one call.
        aday[0] = aday[1] = aday[2] = null;
        adayP[0] = adayP[1] = adayP[2] = float.MaxValue;
        for (int i = 0; i < dusmanlar.Count; i++)
        {
            var o = dusmanlar[i];
            if (!o.canli) continue;
            Vector3 oz = o.transform.position - transform.position; oz.y = 0;
            float u2 = oz.sqrMagnitude; if (u2 > uz * uz) continue;
            float u3 = Mathf.Sqrt(u2);
            // Beyond 14 m, an enemy more than about 70° off forward (dot < 0.34 × distance) is
            // ignored unless it is the current target.
            if (u3 > 14 && o != hedef && Vector3.Dot(oz, benIleri) < u3 * 0.34f) continue;
            // The current target gets an 8 m bonus: at 20 m it scores 12 and beats a newcomer at
            // 15.
            float p = u3 - (o == hedef ? 8 : 0);
            // Insertion into three slots keeps the three lowest scores in ascending order.
            for (int s = 0; s < 3; s++)
                if (p < adayP[s]) { for (int r = 2; r > s; r--) { aday[r] = aday[r - 1]; adayP[r] = adayP[r - 1]; } aday[s] = o; adayP[s] = p; break; }
        }
        Birim bulunan = null;
        // At most three linecasts, on layer mask 1, from the eye to each candidate's chest; the
        // first clear one is chosen.
        for (int i = 0; i < 3 && aday[i] != null; i++)
            if (!Physics.Linecast(goz, aday[i].Govde, 1)) { bulunan = aday[i]; break; }
        if (bulunan != null)
        {
            hedef = bulunan; gorus = true; sonGor = bulunan.transform.position; sonGorT = Time.time;
            // The squad is told of the contact. A soldier still moving, and not already heading to
            // cover, reacts at once.
            manga.Temas(bulunan);
            bakT = 0; ag.isStopped = false;
            if (d == D.Git && !sipereGit) { Karsila(); return; }
        }
        else
        {
            // A burst cut short by lost sight is counted.
            if (seri > 0) Sehir.I.kesilen++;
            seri = 0; gorus = false;
            // A target out of sight is kept for 2.6 s unless it has died.
            if (hedef != null && (!hedef.canli || Time.time - sonGorT > 2.6f)) hedef = null;
            // Leaves position only with no target, after 1.2 s in place, and not while reloading
            // or walking to a pose spot.
            if (hedef == null && d == D.Mevzi && seri <= 0 && poz != P.Sarjor && !pozBekle && yerlesT > 1.2f) Ayril();
        }
    }

    void Karsila()
    {
        // Beyond 9 m, looks for cover within 13 through SiperBul and claims it. Within 0.4 m (0.16
        // squared) it settles at once; otherwise it routes there at 4.3, and a failed route drops
        // the claim.
        float u = (hedef.transform.position - transform.position).magnitude;
        kovalaT = 0;
        if (u > 9f)
        {
            int iy = SehirDunya.SiperBul(transform.position, hedef.transform.position, 13f, kimlik);
            if (iy >= 0)
            {
                var sp = SehirDunya.siperler[iy];
                Birak(); siperNo = iy; SehirDunya.siperSahip[iy] = kimlik;
                if ((sp.g - transform.position).sqrMagnitude < 0.16f) { Yerles(true); return; }
                if (Hedefle(sp.g, 4.3f)) { sipereGit = true; sipT = 0f; return; }
                Birak();
            }
        }
        // If a teammate holds within 1.1 m, tries 6 random points 1.6–3.2 m away that are on the
        // NavMesh, uncrowded and have line of sight from 1.2 m up to the target.
        if (DostYakin(transform.position, 1.1f))
        {
            for (int i = 0; i < 6; i++)
            {
                float a = Random.value * 6.283f, im = Random.Range(1.6f, 3.2f);
                if (SehirDunya.Yer(transform.position + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * im, out var y, 0.6f)
                    && !DostYakin(y, 1.1f) && !Physics.Linecast(y + Vector3.up * 1.2f, hedef.Govde, 1))
                {
                    if (Hedefle(y, 3.4f)) { acikYer = y; sipereGit = true; sipT = 0; return; }
                }
            }
        }
        // Every other case settles in place without cover.
        Yerles(false);
    }

    bool DostYakin(Vector3 p, float r)
    {
        var l = Sehir.I.canli[takim];
        r *= r;
        for (int i = 0; i < l.Count; i++)
        {
            if (l[i] == this) continue;
            SAsker o = l[i] as SAsker; if (o == null) continue;
            // Only SAsker teammates count: holders by position, teammates heading to an open spot
            // by acikYer. All others get a far point that never matches.
            Vector3 v = o.d == D.Mevzi ? o.transform.position
                        : o.sipereGit && o.siperNo < 0 ? o.acikYer : new Vector3(9999, 0, 0);
            if ((v - p).sqrMagnitude < r) return true;
        }
        return false;
    }

    void Yerles(bool sip)
    {
        // The smaller agent radius lets holders stand closer together; the path and velocity are
        // cleared so the agent stops where it is.
        d = D.Mevzi; ag.radius = 0.2f; yerlesT = 0;
        sipereGit = false; pozBekle = false; donuyor = false;
        if (ag.hasPath || ag.pathPending) ag.ResetPath();
        ag.velocity = Vector3.zero;
        // Cover counts only when requested and still claimed; corner cover is marked by height 0.
        // Without cover the claim is released.
        siperli = sip && siperNo >= 0;
        if (siperli) { var sp = SehirDunya.siperler[siperNo]; siperH = sp.h; kose = sp.h == 0; }
        else { siperH = 0; kose = false; Birak(); }
        Poz(AtisPozu());
    }

    void Ayril()
    {
        // Returns to Git with default radius. A target seen within the last 8 s is chased to its
        // last known spot, with a 9 s deadline.
        Birak(); siperli = kose = false; d = D.Git; ag.radius = 0.3f;
        sipereGit = false; pozBekle = false; donuyor = false;
        bukIste = egIste = 0; surum = -1;
        kovalaT = 0;
        if (Time.time - sonGorT < 8f && Hedefle(sonGor, 3.4f)) kovalaT = Time.time + 9f;
    }

    P AtisPozu()
    {
        // Without cover, a target beyond 30 m (900 squared) or suppression above 1 gives Comel,
        // otherwise ComelYuk. With cover, corner cover or height above 1 gives Ayakta, otherwise
        // ComelYuk.
        if (!siperli) return hedef != null && (hedef.transform.position - transform.position).sqrMagnitude > 900f ? P.Comel : bastirma <= 1f ? P.ComelYuk : P.Comel;
        return kose || siperH > 1f ? P.Ayakta : P.ComelYuk;
    }

    void Poz(P p)
    {
        poz = p; pozT = 0; donuyor = false;
        // At corner cover, Saklan and Sarjor use point p and other poses use point g. Farther than
        // 0.3 m away, the soldier walks there at 2, and Mevzi plays the pose after arrival.
        if (kose && siperNo >= 0)
        {
            var sp = SehirDunya.siperler[siperNo];
            Vector3 hd = (p == P.Saklan || p == P.Sarjor) ? sp.p : sp.g;
            if ((hd - transform.position).sqrMagnitude > 0.09f)
            {
                ag.speed = 2f; ag.isStopped = false; ag.SetDestination(hd);
                pozBekle = true; pozBekleT = 0f;
                return;
            }
        }
        PozOyna();
    }

    void PozOyna()
    {
        switch (poz)
        {
            case P.Ayakta: Oyna(H_dur, 0.28f); break;
            case P.ComelYuk: Oyna(H_comelyuk, 0.26f); break;
            case P.Comel: Oyna(H_comel, 0.28f); break;
            // Against high cover, hiding and reloading use standing animations.
            case P.Saklan: Oyna(Yuksek ? H_dur : H_siper, 0.26f); break;
            case P.Sarjor: Oyna(Yuksek ? H_sarjordur : H_sarjor, 0.24f); break;
        }
    }

    // ------------------------------------------------------------------
    void Yuru(float dt)
    {
        // The spine stays straight while moving.
        bukIste = egIste = 0;
        Vector3 vel = ag.velocity; vel.y = 0;
        // Exponential smoothing: at dt 0.02 each frame closes about 18% of the gap to the agent's
        // speed.
        hizS = Mathf.Lerp(hizS, vel.magnitude, 1 - Mathf.Exp(-dt * 10f));
        if (gecT > 0)
        {
            gecT -= dt;
            // Restores avoidance that stuck handling switched off.
            if (gecT <= 0f) ag.obstacleAvoidanceType = ObstacleAvoidanceType.LowQualityObstacleAvoidance;
        }

        // Set by Hasar when hit with no target: stand still and turn toward the source at 260°/s
        // for 2.5 s.
        if (bakT > 0)
        {
            bakT -= dt;
            ag.isStopped = true;
            yon = Mathf.MoveTowardsAngle(yon, bakYon, dt * 260f);
            Adim();
            if (bakT <= 0) ag.isStopped = false;
            return;
        }

        if (sipereGit)
        {
            sipT += dt;
            // Cover approach is dropped if the target is gone.
            if (hedef == null) { Birak(); sipereGit = false; surum = -1; }
            else if (!ag.pathPending && ag.remainingDistance < 0.3f)
            {
                // On arrival within 0.3, cover counts only if within about 0.71 m (0.5 squared) of
                // its point. An open spot gives up after 3 s and cover after 7 s.
                bool sip = siperNo >= 0 && (SehirDunya.siperler[siperNo].g - transform.position).sqrMagnitude < 0.5f;
                if (!sip) Birak();
                Yerles(sip);
                return;
            }
            else if (siperNo < 0 && sipT > 3f) { Yerles(false); return; }
            else if (sipT > 7f) { Birak(); Yerles(false); return; }
        }
        else
        {
            if (kovalaT > 0)
            {
                // A chase ends at its deadline or within 1.5 m; surum = -1 then rereads the squad
                // destination.
                if (Time.time > kovalaT || (!ag.pathPending && ag.remainingDistance < 1.5f)) { kovalaT = 0; surum = -1; }
            }
            else if (surum != manga.surum && manga.hedefVar)
            {
                // A new squad version sends the soldier to the squad point plus kay plus its slot,
                // running at 4.3 beyond 30 m and 3.4 otherwise, with a 12 m snap. This needs manga
                // to be set.
                surum = manga.surum;
                float u = (manga.hedef - transform.position).sqrMagnitude;
                Hedefle(manga.hedef + manga.kay + Slot(), u > 30 * 30 ? 4.3f : 3.4f, 12f);
            }
        }

        // Counts as arrived with no path, within stopping distance plus 0.25, or within 1.8 while
        // almost stationary.
        bool vardi = !ag.pathPending && (!ag.hasPath || ag.remainingDistance <= ag.stoppingDistance + 0.25f
                                         || (ag.remainingDistance < 1.8f && hizS < 0.3f));

        // Stuck time builds while slow and short of the goal, and drains at twice that rate
        // otherwise.
        if (!vardi && !ag.pathPending && hizS < 0.3f) takilT += dt; else takilT = Mathf.Max(0, takilT - dt * 2f);
        if (takilT > 1.6f)
        {
            // When stuck, a cover approach settles in place. Otherwise a new slot angle and a
            // reread are forced; from the second time avoidance is off for 3 s, and the fourth
            // time also clears the squad target and resets the count.
            takilT = 0; Sehir.I.takilma++; takilSay++;
            // Test builds log only the first 40 stuck events city-wide.
            if (Oyun.test && Sehir.I.takilma <= 40) Debug.Log("TAKIL " + kimlik + " yer " + transform.position.ToString("0.0") + " varis " + ag.destination.ToString("0.0") + " kalan " + ag.remainingDistance.ToString("0.0") + " durum " + ag.pathStatus + " siper " + sipereGit + " kovala " + (kovalaT > 0) + " dur " + ag.isStopped + " hiz " + ag.speed.ToString("0.0") + " ist " + ag.desiredVelocity.magnitude.ToString("0.0"));
            if (sipereGit) { Birak(); Yerles(false); return; }
            kovalaT = 0; surum = -1;
            slotKay = Random.Range(20f, 340f);
            if (takilSay >= 2) { ag.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance; gecT = 3f; }
            if (takilSay >= 4) { takilSay = 0; manga.hedefVar = false; manga.dusun = 0; }
        }

        // Faces the direction of travel above 0.45; once arrived and nearly still, turns to the
        // idle facing at 70°/s.
        if (hizS > 0.45f && vel.sqrMagnitude > 0.1f)
            yon = Mathf.SmoothDampAngle(yon, Mathf.Atan2(vel.x, vel.z) * Mathf.Rad2Deg, ref donHiz, 0.13f, 470f, dt);
        else if (vardi && hizS < 0.2f)
            yon = Mathf.MoveTowardsAngle(yon, nobetYon, dt * 70f);

        Adim();
    }

    void Adim()
    {
        float h = hizS;
        // Hysteresis: sprint starts above 6 and holds above 5.3, run 2.8/2.2, walk 0.28/0.16, so
        // states do not flicker at the edges.
        bool depar = durumH == H_depar && h > 5.3f;
        bool kos = durumH == H_kos && h > 2.2f;
        bool yuru = durumH == H_yuru && h > 0.16f;
        int an; float hd;
        if (h > 6f || depar) { an = H_depar; hd = Mathf.Clamp(h / V_DEPAR, 0.7f, 1.05f); }
        else if (h > 2.8f || kos) { an = H_kos; hd = Mathf.Clamp(h / V_KOS, 0.52f, 1.1f); }
        else if (h > 0.28f || yuru) { an = H_yuru; hd = Mathf.Clamp(h / V_YURU, 0.7f, 2.4f); }
        else { an = H_comelyuk; hd = 1f; }
        Oyna(an, an == H_yuru || durumH == H_yuru ? 0.22f : 0.18f);
        b.an.SetFloat(P_hiz, hd);
        // Above speed 4, dust appears at about 1.2 times per second.
        if (h > 4f && Random.value < Time.deltaTime * 1.2f) Efekt.I.AyakTozu(transform.position);
    }

    // ------------------------------------------------------------------
    void Mevzi(float dt)
    {
        yerlesT += dt; pozT += dt;
        Vector3 vel = ag.velocity; vel.y = 0;
        hizS = Mathf.Lerp(hizS, vel.magnitude, 1 - Mathf.Exp(-dt * 10f));

        // Walking to the corner pose spot: finishes within 0.15 m or after 4 s, then stops and
        // plays the pose.
        if (pozBekle)
        {
            pozBekleT += dt;
            bukIste = egIste = 0f;
            if (pozBekleT > 4f || (!ag.pathPending && (!ag.hasPath || ag.remainingDistance < 0.15f)))
            {
                pozBekle = false; if (ag.hasPath) ag.ResetPath();
                ag.velocity = Vector3.zero; hizS = 0f;
                pozT = 0f; PozOyna();
            }
            else
            {
                if (hizS > 0.45f)
                    yon = Mathf.SmoothDampAngle(yon, Mathf.Atan2(vel.x, vel.z) * Mathf.Rad2Deg, ref donHiz, 0.13f, 470f, dt);
                Adim();
                return;
            }
        }

        // iste is the heading to the target's chest, uz the horizontal distance (at least 1, 30
        // with no target), and delta.y the height difference.
        float iste = yon;
        Vector3 delta = Vector3.zero;
        float uz = 30f;
        if (hedef != null)
        {
            Vector3 f = hedef.Govde - (transform.position + Vector3.up * Goz);
            iste = Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg;
            uz = Mathf.Max(1f, new Vector2(f.x, f.z).magnitude);
            delta.y = f.y;
        }

        // More than 38° off while aiming turns the whole body at 190°/s until within 4°; smaller
        // errors are taken up by spine yaw.
        float fark = Mathf.DeltaAngle(yon, iste);
        bool nisan = poz != P.Sarjor && poz != P.Saklan;
        if (donuyor)
        {
            yon = Mathf.MoveTowardsAngle(yon, iste, dt * 190f);
            if (Mathf.Abs(Mathf.DeltaAngle(yon, iste)) < 4f) donuyor = false;
        }
        else if (nisan && Mathf.Abs(fark) > 38f) donuyor = true;

        bukIste = donuyor || !nisan ? 0f : Mathf.Clamp(Mathf.DeltaAngle(yon, iste), -38f, 38f);
        // Pitch is clamped to -34..20. For example, a chest 1 m below the eye at 10 m gives +5.7°.
        egIste = donuyor || !nisan ? 0f : Mathf.Clamp(-Mathf.Atan2(delta.y, uz) * Mathf.Rad2Deg, -34f, 20f);

        switch (poz)
        {
            // Hides for at least 0.9 s plus 1.2 s per unit of suppression, then comes back up at
            // about 2.2 per second.
            case P.Saklan:
                if (pozT > 0.9f + bastirma * 1.2f && Random.value < dt * 2.2f) Poz(AtisPozu());
                return;
            case P.Sarjor:
                if (pozT > 2f)
                {
                    // Refills 60–109 rounds for Makineli and 20–31 otherwise.
                    mermi = tur == Tur.Makineli ? Random.Range(60, 110) : Random.Range(20, 32);
                    Poz(AtisPozu());
                }
                return;
        }

        // No duck or reload decision while turning or in the first 0.5 s of a pose.
        bool mesgul = donuyor || pozT < 0.5f;
        if (siperli && !mesgul && seri <= 0)
        {
            // At cover between bursts, ducks after 3.4 s at about 0.45 per second, or at once when
            // suppression exceeds 0.9.
            if ((pozT > 3.4f && Random.value < dt * 0.45f) || bastirma > 0.9f) { Poz(P.Saklan); return; }
        }
        if (mermi <= 0 && seri <= 0 && !mesgul) { Poz(P.Sarjor); return; }
        if (hedef != null && gorus && !donuyor) Ates(dt, uz, iste);
    }

    /// <summary>
    /// Runs after animation, so these extra rotations stack on the animated pose; it needs at least
    /// three entries in kaplama.
    /// </summary>
    void LateUpdate()
    {
        if (!canli || d == D.Ol || !b.an.enabled) return;

        float dt = Time.deltaTime;
        if (dt <= 0f) return;
        bukS = Mathf.SmoothDampAngle(bukS, bukIste, ref bukH, 0.13f, 320f, dt);
        egS = Mathf.SmoothDamp(egS, egIste, ref egH, 0.14f, 200f, dt);
        // Offsets under 0.15° and a soldier with none of its first three renderers visible skip
        // the bone work.
        if (Mathf.Abs(bukS) < 0.15f && Mathf.Abs(egS) < 0.15f) return;

        bool görünür = false;
        for (int i = 0; i < 3; i++) if (b.kaplama[i] && b.kaplama[i].isVisible) { görünür = true; break; }
        if (!görünür) return;

        // bel1 takes 45% of the yaw. bel2 takes the rest plus the pitch, around the yawed right
        // axis.
        b.bel1.rotation = Quaternion.AngleAxis(bukS * 0.45f, Vector3.up) * b.bel1.rotation;
        b.bel2.rotation = Quaternion.AngleAxis(egS, Quaternion.AngleAxis(bukS, Vector3.up) * transform.right)
                          * Quaternion.AngleAxis(bukS * 0.55f, Vector3.up) * b.bel2.rotation;
    }

    /// <summary>
    /// Point ileri along the weapon's local Y, used as the muzzle.
    /// </summary>
    Vector3 Namlu(float ileri) { return b.silahT.TransformPoint(new Vector3(0, ileri, 0.055f)); }

    bool DostHatta(Vector3 a, Vector3 h)
    {
        var l = Sehir.I.canli[takim];
        Vector3 yn = h - a; float u = yn.magnitude;
        // Shots closer than 0.5 m are never blocked.
        if (u < 0.5f) return false;
        yn /= u;
        for (int i = 0; i < l.Count; i++)
        {
            if (l[i] == this) continue;
            Vector3 f = l[i].Govde - a;
            float t = Vector3.Dot(f, yn);
            // Blocks when a teammate's chest lies within 0.55 m of the line, between 0.4 m and the
            // nearer of the target distance or 28 m.
            if (t < 0.4f || t > Mathf.Min(u, 28f)) continue;
            if ((f - yn * t).sqrMagnitude < 0.55f * 0.55f) return true;
        }
        return false;
    }

    void Ates(float dt, float uz, float iste)
    {
        // Fires only after 0.45 s in place and 0.4 s in the pose, with yaw within 5° and pitch
        // within 6° of the aim.
        if (yerlesT < 0.45f || pozT < 0.4f) return;
        if (Mathf.Abs(Mathf.DeltaAngle(yon + bukS, iste)) > 5f) return;
        if (Mathf.Abs(egS - egIste) > 6f) return;

        atisT -= dt;
        if (atisT > 0) return;

        Vector3 goz = transform.position + Vector3.up * Goz;
        // If sight is lost, the burst ends and sensing is brought forward to within 0.1 s.
        if (!hedef.canli || Physics.Linecast(goz, hedef.Govde, 1))
        {
            if (seri > 0) Sehir.I.kesilen++;
            seri = 0; gorus = false;
            atisT = Random.Range(0.3f, 0.6f); algiT = Mathf.Min(algiT, 0.1f);
            return;
        }
        // Friendly-fire checks happen only when a burst starts.
        if (seri <= 0 && DostHatta(goz, hedef.Govde)) { atisT = Random.Range(0.4f, 0.8f); return; }

        switch (tur)
        {
            case Tur.Makineli:
                // Bursts of 8–17 at 0.085 s with one sound per burst; every other shot has a
                // tracer.
                if (seri <= 0) { seri = Random.Range(8, 18); Sehir.I.SeriSes(Namlu(0.82f), seri); }
                Atis(uz, 0.13f, 1f, seri % 2 == 0, 0.82f);
                seri--; mermi--;
                atisT = seri > 0 ? 0.085f : Random.Range(1.0f, 2f);
                break;
            case Tur.Keskin:
                // Single shot: costs 4 rounds, accuracy 0.62, damage 3 and heavier recoil.
                atisT = Random.Range(2.8f, 4.4f); mermi -= 4;
                Atis(uz, 0.62f, 3f, true, 1.03f);
                tepki = 1.5f;
                break;
            default:
                // Bursts of 2–5 at 0.115 s.
                if (seri <= 0) seri = Random.Range(2, 6);
                Atis(uz, 0.135f, 1f, seri % 2 == 0, 0.66f);
                seri--; mermi--;
                atisT = seri > 0 ? 0.115f : Random.Range(1.4f, 3.2f);
                break;
        }
    }

    void Atis(float uz, float isabet, float hasar, bool izli, float ileri)
    {
        tepki = 1.0f;
        Sehir.I.Mermi(this, Namlu(ileri), hedef,
            (isabet / (1f + uz / 40f)) * (hedef.Siperde ? 0.55f : 1f), hasar, izli);
        if (Random.value < 0.5f)
            Efekt.I.Kovan(b.silahT.TransformPoint(new Vector3(0.03f, 0.05f, 0.07f)), b.silahT.right);
    }

    // ------------------------------------------------------------------
    public override void Hasar(float h, Vector3 kaynakYer, bool patlama)
    {
        if (!canli) return;
        // Named soldiers take only 20% damage during their first 14 s.
        if (isim.Length > 0 && Time.time - dogusT < 14f) h *= 0.20f;
        can -= h; tepki = 1f;
        bastirma = Mathf.Min(1.5f, bastirma + 0.4f);
        if (can > 0)
        {
            // With no target, remembers the source, turns to it if moving freely, and brings
            // sensing forward to within 0.15 s.
            if (hedef == null)
            {
                Vector3 dy = kaynakYer - transform.position;
                sonGor = kaynakYer; sonGorT = Time.time;
                if (d == D.Git && !sipereGit)
                {
                    bakYon = Mathf.Atan2(dy.x, dy.z) * Mathf.Rad2Deg;
                    bakT = 2.5f;
                }
                algiT = Mathf.Min(algiT, 0.15f);
            }
            return;
        }

        canli = false;
        // Velocity is read before the agent is disabled, because it feeds the ragdoll push.
        Vector3 vel = ag.enabled ? ag.velocity : Vector3.zero;
        d = D.Ol; oluT = 0f;
        Birak();
        ag.enabled = false; kap.enabled = false;

        // The push points away from the source; closer than 0.1 m it uses the backward direction.
        // An explosion at 2 m gives 6.5 - 1.6 = 4.9 plus 3 upward.
        Vector3 dir = transform.position - kaynakYer; dir.y = 0;
        float u = dir.magnitude;
        dir = dir.sqrMagnitude > 0.01f ? dir.normalized : -transform.forward;
        // If Bez.Ac succeeds, durumH is only marked as dead; otherwise the death animation plays.
        if (Bez.Ac(this, b.an, b.kalca, b.silahT, vel * 0.8f,
                   patlama ? dir * Mathf.Clamp(6.5f - u * 0.8f, 1.5f, 5.5f) + Vector3.up * 3f : dir * 1.8f + Vector3.up * 0.3f,
                   patlama))
            durumH = H_ol;
        else
            Oyna(H_ol, 0.12f);
        Sehir.I.Oldu(this);
    }

    /// <summary>
    /// Animator hashes are computed once for all soldiers.
    /// </summary>
    static readonly int H_dur = H("dur"), H_kos = H("kos"), H_depar = H("depar");
    static readonly int H_yuru = H("yuru");
    static readonly int H_comel = H("comel"), H_comelyuk = H("comelyuk");
    static readonly int H_siper = H("siper"), H_sarjor = H("sarjor"), H_sarjordur = H("sarjordur");
    static readonly int H_ol = H("ol");
    static readonly int P_hiz = H("hiz");

    /// <summary>
    /// Shared scratch space for Algila's three nearest candidates.
    /// </summary>
    static readonly Birim[] aday = new Birim[3];
    static readonly float[] adayP = new float[3];
}
