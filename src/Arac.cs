/*
 * Runs the battlefield vehicles and one UI text effect. KaraAraci drives a ground vehicle each
 * frame in Kare: it advances toward a point set from the front line Savas.I.F, steers around
 * blockers through Engel, turns its turret toward a target from Savas.I.HedefBul and fires.
 * Helikopter hovers near the front, fires rocket salvos and machine-gun bursts, then pulls back
 * once its omur runs out. On death both types report through Hasar to Savas.I.Oldu, and later
 * remove themselves with Savas.I.Cikar and Destroy. Firla moves a tank turret thrown clear on
 * death, and Gradyan tints UI vertices from bottom to top.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// ============ KARA ARACI (zırhlı ya da tank) ============
// Kendi içinde kule dönüşü + namlu geri tepmesi + otomatik atış. Ölünce Savas'a bildirir.
public class KaraAraci : Birim
{
    Transform kule, namlu;
    Transform[] teker;
    Renderer[] kaplama;
    /// <summary>
    /// x and z hold the vehicle's own ground position, kept apart from the transform, and yon is
    /// its heading in degrees. omur counts down to withdrawal, and atisT and makT are the cannon
    /// and machine-gun countdowns.
    /// </summary>
    float x, z, yon, hiz, atisT, makT, hedefT, kuleYon, omur;
    /// <summary>
    /// serit is the current sideways offset from the road centre, and sallan and sallanH are the
    /// pitch sway and its rate. dumanT is shared by the exhaust dust and the burning smoke.
    /// </summary>
    float yanT, geri, serit, sallan, sallanH, dumanT;
    float gerile;           // tank: namlu geri tepmesi
    Birim hedef;
    bool yandi;
    int seri;               // makineli atış
    AudioSource motor;
    /// <summary>
    /// Velocity state for SmoothDampAngle, kept between frames.
    /// </summary>
    float yonH;
    Vector3 namluYer;
    /// <summary>
    /// The barrel's rest local position is captured once, so recoil is always measured from it.
    /// </summary>
    bool namluAlindi;

    // Önündeki araca yaklaşınca: boş olan yan şeride açıl; olmuyorsa frene bas
    float seritHedef;
    /// <summary>
    /// Takes the desired speed ist and returns it, possibly lowered. It finds the nearest ground
    /// unit ahead in either its own lane or the target lane, then either picks a free neighbouring
    /// lane or brakes.
    /// </summary>
    float Engel(float ist)
    {
        float en = 99f; Birim eng = null;
        foreach (Birim b in Savas.I.araclar)
        {
            if (b == this || !b || b is Helikopter) continue;
            Vector3 bp = b.transform.position;
            // m is the distance ahead along the direction of travel. With z=10 and Yon=1, a unit
            // at z=20 gives m=10 and counts, while one at z=5 gives m=-5 and is skipped.
            float m = (bp.z - z) * Yon; if (m < -3f || m > 17f) continue;
            if (Mathf.Abs(bp.x - x) > 4f && Mathf.Abs(bp.x - (Dunya.Yol(bp.z) + seritHedef)) > 4f) continue;
            if (m < en) { en = m; eng = b; }
        }
        if (eng == null)
        {
            // With nothing ahead, a vehicle parked on an outer lane (offset beyond 2.2) rarely, at
            // 0.004 per frame, picks a new central offset.
            if (Mathf.Abs(seritHedef) > 2.2f && Random.value < 0.004f) seritHedef = Random.Range(-1.8f, 1.8f);
            return ist;
        }
        Vector3 ep = eng.transform.position;
        float yol = Dunya.Yol(ep.z), best = 99f, bx = 0f; bool ok = false;
        // The candidate lanes lie 4.15 either side of the blocker's offset, and any beyond ±4.9
        // are dropped. A blocker at offset 1.0 gives -3.15 and 5.15, and only -3.15 stays.
        foreach (float x0 in new float[] { ep.x - yol - 4.15f, ep.x - yol + 4.15f })
        {
            if (Mathf.Abs(x0) > 4.9f) continue;
            bool bos = true;
            foreach (Birim o in Savas.I.araclar)
            {
                if (o == this || o == eng || !o || o is Helikopter) continue;
                Vector3 op = o.transform.position; float dz = (op.z - z) * Yon;
                // A lane is taken if any other ground unit from 5 behind to 20 ahead is within
                // 3.95 of it.
                if (dz > -5f && dz < 20f && Mathf.Abs(op.x - (Dunya.Yol(op.z) + x0)) < 3.95f) bos = false;
            }
            // Of the free lanes, the one closest to the current serit wins.
            if (bos && Mathf.Abs(x0 - serit) < best) { best = Mathf.Abs(x0 - serit); bx = x0; ok = true; }
        }
        if (ok)                                  // en yakın boş şeride geç
        {
            seritHedef = bx;
            // Ancak aynı şeride gerçekten inince ileri teklemeden frenle; uzakken kararlı yaklaşsın
            if (Mathf.Abs(x - ep.x) > 3.75f) return ist;
            // Once in line with it: at en=7.0 the speed is capped at 0.8, and at en=6.0 it stops.
            if (en < 7.4f) return Mathf.Min(ist, en < 6.6f ? 0f : 0.8f);
            return Mathf.Min(ist, 3.2f);
        }
        // With no free lane it stops inside 9.2, though a negative (reversing) ist passes through.
        // Farther out it crawls at 2.5.
        if (en < 9.2f) return Mathf.Min(0f, ist);
        return Mathf.Min(ist, 2.5f);
    }

    public float Hiz => canli ? hiz : 0f;
    public override Vector3 Govde => transform.position + Vector3.up * 1.5f;
    public override float Agirlik => tur == Tur.Tank ? 16f : 11f;

    /// <summary>
    /// Builds the vehicle from its model and finds parts by child name: "kule", "namlu" and every
    /// "teker…". It spawns 62 units behind the front, clamped to ±150, and the health and lifetime
    /// depend on the type.
    /// </summary>
    public static KaraAraci Al(int takim, Tur tur, string isim)
    {
        GameObject go = new GameObject(tur.ToString());
        KaraAraci a = go.AddComponent<KaraAraci>();
        a.takim = takim; a.tur = tur; a.isim = isim ?? ""; a.isimT = 60f;

        GameObject model = Object.Instantiate(Resources.Load<GameObject>(tur == Tur.Tank ? "Model/arac_tank" : "Model/arac_zirhli"), go.transform);
        model.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
        a.kaplama = model.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in a.kaplama) r.sharedMaterial = AracMalz(takim, false);
        var tlist = new List<Transform>();
        foreach (Transform t in model.GetComponentsInChildren<Transform>())
        {
            if (t.name == "kule") a.kule = t;
            else if (t.name == "namlu") a.namlu = t;
            else if (t.name.StartsWith("teker")) tlist.Add(t);
        }
        a.teker = tlist.ToArray();

        a.canTam = tur == Tur.Tank ? 46f : 28f; a.can = a.canTam; a.canli = true;
        a.serit = a.seritHedef = Random.Range(-1.8f, 1.8f);
        a.z = Savas.I.F - a.Yon * 62f;                 // doğuş cephenin gerisinde
        a.z = Mathf.Clamp(a.z, -150f, 150f);
        a.x = Dunya.Yol(a.z) + a.serit;
        a.yon = takim == 0 ? 0f : 180f;
        // atisT=1.5 holds back the first cannon shot.
        a.omur = tur == Tur.Tank ? 75f : 65f; a.atisT = 1.5f;
        a.kuleYon = 0f;
        a.transform.SetPositionAndRotation(Dunya.Yere(a.x, a.z), Quaternion.Euler(0f, a.yon, 0f));
        // Döngüsel motor sesi: 0.5 ses, tankta 0.8, zırhlıda 1.05 perde.
        a.motor = Ses.Dongu(go, "motor", 0.5f, tur == Tur.Tank ? 0.8f : 1.05f);
        return a;
    }

    /// <summary>
    /// Each frame this either plays out burning, or runs in order: advance, lane, heading, sway,
    /// withdrawal removal, then targeting and fire.
    /// </summary>
    public override void Kare(float dt)
    {
        isimT -= dt;

        if (yandi)                                       // yanan araç
        {
            yanT += dt; dumanT -= dt;
            // Smoke is spawned every 0.09 s for 16 s, and its strength fades as 1 - yanT/20, down
            // to 0.2 at 16 s.
            if (dumanT <= 0f && yanT < 16f) { dumanT = 0.09f; Efekt.I.Yangin(transform.position + Vector3.up * 1.6f, 1f - yanT / 20f); }
            // After 14 s the wreck sinks at 0.5 per second, and it is removed at 19 s.
            if (yanT > 14f) transform.position += Vector3.down * dt * 0.5f;        // batarak
            if (yanT > 19f) { Savas.I.Cikar(this); Destroy(gameObject); }
            return;
        }
        omur -= dt;                                     // ömrü bitince geri çekilir

        // İLERLEME: cepheye yaklaştıkça yavaşlar
        float G = Savas.I.F;
        bool cekil = omur <= 0f;
        // A tank holds 7.5 behind the front and an armoured car 9.5. When withdrawing, the goal is
        // 80 behind.
        float cephe = cekil ? G - Yon * 80f : (G - Yon * (tur == Tur.Tank ? 7.5f : 9.5f));
        float m = (cephe - z) * Yon;
        // The speed goal is proportional to the distance left. m=5 gives 4, m=20 is capped at 6.5,
        // and an overshoot of m=-10 gives -4.5, which means reversing.
        float ist = Mathf.Clamp(m * 0.8f, -4.5f, cekil ? 6f : 6.5f);
        bool bitti = Savas.I.kazanan >= 0;
        // Within 0.7 of the goal the vehicle counts as arrived.
        if (Mathf.Abs(m) < 0.7f || bitti) ist = 0f;   // cepheye gelmiş ya da savaş bitmiş: dursun
        ist = Engel(ist);
        // Yumuşak hızlanma ve frenleme.
        hiz = Mathf.MoveTowards(hiz, ist, dt * 3.2f);
        float ivme = ist - hiz;
        z += Yon * hiz * dt;
        // Sideways moves scale with |hiz|, so a stopped vehicle never slides to the side.
        serit = Mathf.MoveTowards(serit, seritHedef, dt * Mathf.Abs(hiz) * 0.42f);
        float oncekiX = x;
        float hedefX = Dunya.Yol(z) + serit;
        x = Mathf.MoveTowards(x, hedefX, dt * Mathf.Abs(hiz) * 0.46f);

        Vector3 yerPos = Dunya.Yere(x, z);
        // Sideways velocity comes from the actual x change, and Max keeps dt=0 from dividing by
        // zero.
        float ix = (x - oncekiX) / Mathf.Max(dt, 0.0001f);
        float iz = Yon * hiz;

        // Yalnız hareket ederken gidiş doğrultusuna döner; geri giderken burnu ileri bakar.
        if (Mathf.Abs(hiz) > 0.35f)
        {
            // When reversing, the velocity is negated, so the nose keeps facing forward.
            float hedefYon = (hiz > 0f ? Mathf.Atan2(ix, iz) : Mathf.Atan2(-ix, -iz)) * Mathf.Rad2Deg;
            yon = Mathf.SmoothDampAngle(yon, hedefYon, ref yonH, 0.55f, 34f, dt);
        }

        // HAFİF YAYLANMA: hızlanma ve frenleme gövdeyi öne-arkaya hafifçe sallar.
        sallanH += (-sallan * 60f - sallanH * 7f + Mathf.Clamp(-ivme, -2f, 2f) * 1.0f) * dt;
        sallan += sallanH * dt * 10f;
        sallan = Mathf.Clamp(sallan, -4f, 4f);

        // Tilts the body to the ground normal, then applies sway pitch, heading and a small
        // speed-scaled roll. The roll is phased by serit so vehicles don't rock in step.
        transform.SetPositionAndRotation(yerPos, Quaternion.FromToRotation(Vector3.up, Dunya.N(x, z)) *
            Quaternion.Euler(sallan, yon, Mathf.Sin(Time.time * 3f + serit * 9f) * Mathf.Abs(hiz) * 0.06f));

        Yikim.I.Ez(transform, hiz);

        // Wheel spin in degrees equals distance divided by 0.55, treated as the wheel radius.
        foreach (var tk in teker) tk.Rotate(-hiz * dt / 0.55f * Mathf.Rad2Deg, 0f, 0f, Space.Self);

        if (Mathf.Abs(hiz) > 1.2f)
        {
            dumanT -= dt;
            if (dumanT <= 0f) { dumanT = 0.1f; Efekt.I.Toz(yerPos - transform.forward * 2.6f + transform.right * Random.Range(-1.3f, 1.3f), 1f); }
        }
        if (motor) motor.pitch = Mathf.Lerp(motor.pitch, (tur == Tur.Tank ? 0.75f : 1f) + Mathf.Abs(hiz) * 0.05f, dt * 3f);

        // A withdrawing vehicle is removed once it is more than 72 from the front.
        if (cekil && Mathf.Abs(G - z) > 72f) { canli = false; Savas.I.Cikar(this); Destroy(gameObject); return; }

        // HEDEF + KULE DÖNÜŞÜ (tankın kulesi daha yavaş döner)
        hedefT -= dt;
        // The target is picked again every 0.8–1.6 s, or as soon as it is lost or dead, within
        // range 85.
        if (hedefT <= 0f || hedef == null || !hedef.canli) { hedefT = Random.Range(0.8f, 1.6f); hedef = Savas.I.HedefBul(this, 85f); }

        float hedefAci = 0f;
        if (hedef != null)
        {
            // The target is taken into the hull's local frame, so kuleYon is relative to the body.
            Vector3 lp = transform.InverseTransformPoint(hedef.transform.position);
            hedefAci = Mathf.Atan2(lp.x, lp.z) * Mathf.Rad2Deg;
        }
        // The tank turret turns at 46 degrees per second and the armoured car's at 80.
        kuleYon = Mathf.MoveTowardsAngle(kuleYon, hedefAci, dt * (tur == Tur.Tank ? 46f : 80f));
        if (kule) kule.localRotation = Quaternion.Euler(0f, kuleYon, 0f);
        // A 0.42 recoil returns in about 0.38 s at 1.1 per second.
        gerile = Mathf.MoveTowards(gerile, 0f, dt * 1.1f);
        if (namlu)
        {
            if (!namluAlindi) { namluYer = namlu.localPosition; namluAlindi = true; }
            namlu.localPosition = namluYer + new Vector3(0f, 0f, gerile);
        }

        // The fire timers only run while the turret is within 5 degrees of the target, the vehicle
        // isn't withdrawing and the battle isn't decided.
        if (hedef == null || cekil || Savas.I.kazanan >= 0 || Mathf.Abs(Mathf.DeltaAngle(kuleYon, hedefAci)) > 5f) return;

        atisT -= dt; makT -= dt;
        if (tur == Tur.Tank && atisT <= 0f)
        {
            // A cannon shot also kicks the barrel back and jolts the sway rate.
            atisT = Random.Range(3.2f, 4.6f); gerile = 0.42f; sallanH = -5.5f;
            Vector3 tuk = NamluUc(4.35f);
            Efekt.I.TopNamlu(tuk, NamluYon());
            Ses.Cal("top", tuk, 1f, 0.95f, 6);
            Savas.I.Gulle(this, tuk, hedef);
            Kamera.I.Sars(tuk, 0.55f);
        }
        if (makT <= 0f)
        {
            // A burst of 7–16 rounds is announced once, at its start, to SeriSes.
            if (seri <= 0) { seri = Random.Range(7, 17); Savas.I.SeriSes(transform.position + Vector3.up * 2f, seri, true); }
            seri--;
            // Rounds come 0.098 s apart, with a 0.9–1.9 s pause after the burst.
            makT = seri > 0 ? 0.098f : Random.Range(0.9f, 1.9f);
            float me = (hedef.transform.position - transform.position).magnitude;
            Vector3 cu = tur == Tur.Tank
                ? transform.TransformPoint(Quaternion.Euler(0f, kuleYon, 0f) * new Vector3(0f, 2.55f, 0.55f))
                : NamluUc(2.75f);
            // The third value falls with distance. For a tank at me=45 it is 0.13/2 = 0.065, and
            // 0.7 of that if the target is in cover. Every other round passes true.
            Savas.I.Mermi(this, cu, hedef, (tur == Tur.Tank ? 0.13f : 0.24f) / (1f + me / 45f) * (hedef.Siperde ? 0.7f : 1f),
                tur == Tur.Tank ? 1.2f : 1.8f, seri % 2 == 0, true);
        }
    }

    Vector3 NamluYon() => kule ? -kule.forward : transform.forward;
    /// <summary>
    /// The muzzle lies u units along the barrel direction. With no barrel, the point starts 1.8
    /// above the pivot.
    /// </summary>
    Vector3 NamluUc(float u) => (namlu ? namlu.position : transform.position + Vector3.up * 1.8f) + NamluYon() * u;

    /// <summary>
    /// Non-explosive hits count for 12%. A 5-damage bullet takes 0.6, an explosion takes the full
    /// value. The canli guard makes the death steps and Oldu run once.
    /// </summary>
    public override void Hasar(float h, Vector3 kaynak, bool patlama)
    {
        if (!canli) return;
        can -= patlama ? h : h * 0.12f;
        if (can > 0f) return;

        canli = false; yandi = true; yanT = 0f;
        if (motor) motor.Stop();
        // Swaps every part to the burnt material.
        foreach (Renderer r in kaplama) r.sharedMaterial = AracMalz(takim, true);
        Efekt.I.Patlama(transform.position + Vector3.up * 0.6f, 2.4f, true);
        Efekt.I.YanginBaslat(transform.position + Vector3.up * 0.9f, 15f, tur == Tur.Tank ? 0.62f : 0.55f);
        Ses.Cal("patlama", transform.position, 1f, 0.85f, 8);
        Dunya.I.Iz(transform.position, 5f, 1f);
        Kamera.I.Sars(transform.position, 1.1f);
        Yikim.I.Patla(transform.position, 1.6f);
        if (kule && tur == Tur.Tank)               // tankın kulesi havaya savrulur
        {
            // The turret is detached with its world pose kept and handed to Firla. kule and namlu
            // are set to null, so Kare stops moving them.
            kule.SetParent(null, true);
            var f = kule.gameObject.AddComponent<Firla>();
            f.hiz = new Vector3(Random.Range(-2f, 2f), 9f, Random.Range(-2f, 2f));
            f.don = new Vector3(Random.Range(-160, 160), 60f, Random.Range(-160, 160));
            kule = null; namlu = null;
        }
        Savas.I.Oldu(this);
    }
}

// Tank kulesinin havaya savrularak uçma fiziği
public class Firla : MonoBehaviour
{
    /// <summary>
    /// hiz is velocity, and don is spin in degrees per second in world axes.
    /// </summary>
    public Vector3 hiz, don;
    float t;
    bool yerde;

    void Update()
    {
        t += Time.deltaTime;
        if (!yerde)
        {
            // Gravity of 12.
            hiz.y -= 12f * Time.deltaTime;
            transform.position += hiz * Time.deltaTime;
            transform.Rotate(don * Time.deltaTime, Space.World);
            float zemin = Dunya.H(transform.position.x, transform.position.z) + 0.3f;
            // Landing is checked only while falling, so the launch is never cut short by the
            // ground.
            if (transform.position.y < zemin && hiz.y < 0f)
            {
                yerde = true;
                Vector3 p = transform.position; p.y = zemin; transform.position = p;
                Efekt.I.Toz(p, 2.5f);
            }
        }
        // After 12 s it sinks, and it is destroyed at 16 s whether it landed or not.
        if (t > 12f) transform.position += Vector3.down * Time.deltaTime * 0.6f;
        if (t > 16f) Destroy(gameObject);
    }
}

// ============ HELİKOPTER (yatışlı uçuş, roket+makineli) ============
public class Helikopter : Birim
{
    Transform perv, kuyruk;
    Renderer[] kaplama;
    Vector3 yer;
    /// <summary>
    /// seri is a float here, counting the rounds left in the burst. yat is roll and oneg is pitch.
    /// </summary>
    float yon, omur, t, atisT, makT, hedefT, seri, yat, oneg;
    int salvo;
    Birim hedef;
    bool dusuyor;
    float dusH;
    AudioSource ses;
    /// <summary>
    /// Chooses the side it enters from: ±0.75 to 1.
    /// </summary>
    float yanX;
    /// <summary>
    /// Velocity, kept across frames and reused as the drift while crashing.
    /// </summary>
    Vector3 hizV;

    public override Vector3 Govde => transform.position + Vector3.up * 1.8f;
    public override float Agirlik => 13f;

    /// <summary>
    /// Enters 14*yanX to the side, 34 up and 120 behind the front.
    /// </summary>
    public static Helikopter Al(int takim, string isim)
    {
        GameObject go = new GameObject("Helikopter");
        Helikopter h = go.AddComponent<Helikopter>();
        h.takim = takim; h.tur = Tur.Helikopter; h.isim = isim ?? ""; h.isimT = 60f;
        h.canTam = h.can = 24f; h.canli = true; h.omur = 34f;

        GameObject model = Object.Instantiate(Resources.Load<GameObject>("Model/arac_helikopter"), go.transform);
        model.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
        h.kaplama = model.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in h.kaplama) r.sharedMaterial = AracMalz(takim, false);
        foreach (Transform t in model.GetComponentsInChildren<Transform>())
        {
            if (t.name == "pervane") h.perv = t;
            else if (t.name == "kuyrukpervane") h.kuyruk = t;
        }

        // Sahnenin bir yanından, cephenin gerisinden ve yüksekten girer.
        h.yanX = (Random.value < 0.5f ? -1f : 1f) * Random.Range(0.75f, 1f);
        float G = Savas.I.F; h.yer = new Vector3(h.yanX * 14f, 34f, G - h.Yon * 120f);
        h.yon = takim == 0 ? 0f : 180f;
        h.transform.SetPositionAndRotation(h.yer, Quaternion.Euler(0f, h.yon, 0f));
        h.ses = Ses.Dongu(go, "heli", 0.9f, 1f);
        h.atisT = 4f;
        return h;
    }

    public override void Kare(float dt)
    {
        isimT -= dt;
        t += dt;

        // The rotor slows while falling.
        if (perv) perv.Rotate(0f, (dusuyor ? 500f : 1300f) * dt, 0f, Space.Self);
        if (kuyruk) kuyruk.Rotate(1700f * dt, 0f, 0f, Space.Self);

        // A crash falls faster by 7 per second squared, spins at 150 degrees per second and drifts
        // at 60% of its last velocity. Within 0.6 of the ground it explodes, deals area damage and
        // is removed.
        if (dusuyor)
        {
            dusH += 7f * dt; yon += dt * 150f;
            yer += (hizV * 0.6f + Vector3.down * dusH) * dt;
            transform.SetPositionAndRotation(yer, Quaternion.Euler(18f, yon, Mathf.Sin(t * 5f) * 14f));
            Efekt.I.Yangin(transform.position + Vector3.up * 2f, 0.8f);
            if (yer.y < Dunya.H(yer.x, yer.z) + 0.6f)
            {
                Efekt.I.Patlama(transform.position + Vector3.up, 3f, true);
                Ses.Cal("patlama", transform.position, 1f, 0.8f, 9); Dunya.I.Iz(yer, 6f, 1f);
                Kamera.I.Sars(yer, 1.3f);
                Savas.I.AlanHasar(this, yer, 5f, 3f);
                Yikim.I.Patla(yer, 2.4f);
                Savas.I.Cikar(this); Destroy(gameObject);
            }
            return;
        }

        omur -= dt;                                     // ömrü bitince sahneden çekilir
        float G = Savas.I.F;
        bool cekil = omur <= 0f;
        // The hover post sways sideways and bobs at 4.9±0.45 high. It sits 2.5 or 8.5 behind the
        // front depending on the team, plus or minus 1.2.
        float ilerleme = Mathf.Sin(t * 0.33f + yanX * 3f) * 1.6f;
        float yanalim = Mathf.Sin(t * 0.22f) * 1.2f;
        float cepheg = takim == 0 ? 2.5f + yanalim : 8.5f + yanalim;
        Vector3 hedefPos = cekil
            ? new Vector3(yanX * 60f, 46f, G - Yon * 170f)
            : new Vector3(Dunya.Yol(G) + ilerleme + yanX * 6f, 4.9f + Mathf.Sin(t * 0.5f) * 0.45f, G - Yon * cepheg);
        // Ana uçuş: cephenin gerisinde alçak hover + sağa-sola salınma.
        Vector3 fark = hedefPos - yer;
        // The speed goal is 0.55 times the offset, so 10 away gives 5.5, capped at 21 (24 when
        // withdrawing). hizV approaches it at 9 per second squared.
        Vector3 hedefHiz = Vector3.ClampMagnitude(fark * 0.55f, cekil ? 24f : 21f);
        hizV = Vector3.MoveTowards(hizV, hedefHiz, dt * 9.0f);
        yer += hizV * dt;

        hedefT -= dt;
        if (hedefT <= 0f || hedef == null || !hedef.canli) { hedefT = 1.4f; hedef = Savas.I.HedefBul(this, 95f); }
        float hedefY = takim == 0 ? 0f : 180f;
        // The helicopter faces its target only within 25 of its post. When withdrawing it faces
        // its velocity, otherwise the team's default heading.
        if (hedef != null && !cekil && fark.magnitude < 25f)
        {
            Vector3 d = hedef.transform.position - yer;
            hedefY = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
        }
        else if (cekil)
        {
            hedefY = Mathf.Atan2(hizV.x, hizV.z) * Mathf.Rad2Deg;
        }
        yon = Mathf.MoveTowardsAngle(yon, hedefY, dt * 45f);

        // Velocity is turned into the heading's frame: forward speed pitches the nose (with a +4
        // bias) and sideways speed rolls it, both eased at rate 2.
        Vector3 yerel = Quaternion.Euler(0f, -yon, 0f) * hizV;
        oneg = Mathf.Lerp(oneg, Mathf.Clamp(yerel.z * 1.0f, -10f, 20f) + 4f, dt * 2f);
        yat = Mathf.Lerp(yat, Mathf.Clamp(-yerel.x * 2f, -18f, 18f), dt * 2f);

        transform.SetPositionAndRotation(yer + new Vector3(0f, Mathf.Sin(t * 1.7f) * 0.15f, 0f), Quaternion.Euler(oneg, yon, yat));

        // Below 20 above the ground it raises dust under itself, about 14 puffs per second.
        if (yer.y - Dunya.H(yer.x, yer.z) < 20f && Random.value < dt * 14f)
            Efekt.I.Toz(Dunya.Yere(yer.x, yer.z) + Quaternion.Euler(0f, Random.value * 360f, 0f) * Vector3.forward * Random.Range(2f, 8f), 1.5f);

        // Once the battle is decided it keeps flying but neither fires nor gets removed.
        if (Savas.I.kazanan >= 0) return;

        if (cekil)
        {
            // It is removed near the withdrawal point, or once t passes 70 s.
            if ((yer - hedefPos).magnitude < 8f || t > 70f) { canli = false; Savas.I.Cikar(this); Destroy(gameObject); }
            return;
        }

        // It fires only within 22 of its post.
        if (hedef == null || fark.magnitude > 22f) return;      // konumuna varmadan ateş etmez

        atisT -= dt; makT -= dt;

        if (atisT <= 0f)                         // roket salvosu
        {
            // Six rockets 0.22 s apart, alternating sides at ±1.42, then a 3.8–5.2 s pause.
            if (salvo <= 0) salvo = 6;
            salvo--;
            atisT = salvo > 0 ? 0.22f : Random.Range(3.8f, 5.2f);
            Vector3 o = transform.TransformPoint(new Vector3(salvo % 2 == 0 ? 1.42f : -1.42f, 1.4f, 1.1f));
            Savas.I.Roket(this, o, hedef, 0.8f);
        }
        if (makT <= 0f)
        {
            if (seri <= 0f) { seri = Random.Range(8, 17); Savas.I.SeriSes(transform.position, (int)seri, true); }
            seri--;
            makT = seri > 0f ? 0.098f : Random.Range(0.8f, 1.6f);
            Vector3 u = transform.TransformPoint(new Vector3(0f, 0.85f, 3.75f));
            Savas.I.Mermi(this, u, hedef, 0.16f, 1.6f, seri % 2f == 0f, true);
        }
    }

    /// <summary>
    /// Non-explosive hits count for 16%. On death it only starts falling, and Kare removes it on
    /// impact.
    /// </summary>
    public override void Hasar(float h, Vector3 kaynak, bool patlama)
    {
        if (!canli) return;
        can -= patlama ? h : h * 0.16f;
        if (can > 0f) return;

        canli = false; dusuyor = true;
        foreach (Renderer r in kaplama) r.sharedMaterial = AracMalz(takim, true);
        Efekt.I.Patlama(transform.position + Vector3.up * 2f, 1.4f, true);
        Ses.Cal("patlama", transform.position, 0.8f, 1.1f, 7);
        Savas.I.Oldu(this);
    }
}

// ============ ORTAK ============
// Arayüz yazıları için dikey renk geçişi — alttan üste tonları karıştırır.
public class Gradyan : BaseMeshEffect
{
    public Color ust = Color.white, alt = Color.gray;
    /// <summary>
    /// One list shared by all instances, cleared on each call.
    /// </summary>
    static readonly List<UIVertex> v = new List<UIVertex>();

    /// <summary>
    /// Reads the triangle stream and finds the y range. It then blends each vertex from alt to ust
    /// by height, multiplies that into the vertex colour and rebuilds the mesh.
    /// </summary>
    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive()) return;
        v.Clear(); vh.GetUIVertexStream(v);
        if (v.Count == 0) return;
        float min = float.MaxValue, max = float.MinValue;
        foreach (var ver in v) { if (ver.position.y < min) min = ver.position.y; if (ver.position.y > max) max = ver.position.y; }
        for (int i = 0; i < v.Count; i++)
        {
            var ver = v[i];
            // With min 0 and max 20, a vertex at y=5 gets t=0.25. A flatter range than 0.01 takes
            // ust.
            float t = max - min < 0.01f ? 1f : (ver.position.y - min) / (max - min);
            Color k = Color.Lerp(alt, ust, t) * (Color)ver.color;
            ver.color = k; v[i] = ver;
        }
        // Written back as a triangle stream, matching how it was read.
        vh.Clear(); vh.AddUIVertexTriangleStream(v);
    }
}
