/*
 * Runs destructible scenery. Kur groups scene children into breakable props, each tied to one
 * Dunya obstacle and to nearby cover points, and fills a 150-piece debris pool. EvEkle registers
 * Ev records and must run before Kur, or ph_klima props will not be attached to them. Patla
 * (blasts) and Ez (vehicle contact) wear down or break props through Kir, and blasts of strength
 * 1.1 or more also damage Ev records and start a timed collapse through Cok. Update advances
 * debris lifetimes, the short topple animations in duren and each collapse in CokKare, and Sifirla
 * restores all of it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Yikim : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it refers to the instance that woke last.
    /// </summary>
    public static Yikim I;

    /// <summary>
    /// Ev record: intact and destroyed models, centre m and a W by D footprint turned aci degrees,
    /// obstacle index, health, intact pose for reset, and t, which is -1 when idle and counts
    /// seconds while collapsing.
    /// </summary>
    class Ev { public GameObject saglam, yikik; public Vector3 m, ilk, yIlk; public Quaternion don;
               public float aci, W, D, can; public int engel; public bool yikildi;
               public readonly List<GameObject> ek = new List<GameObject>();   // klima vb. evle birlikte çöker
               public float t = -1f; }
    /// <summary>
    /// Breakable prop made of every scene object inside one obstacle's box; ilkE keeps the obstacle
    /// data for geometry and for reopening it on reset, and siper holds indices of cover points
    /// that fall with it.
    /// </summary>
    class Esya { public int engel; public string ad; public float can, canTam; public bool kirik;
                 public Dunya.Engel ilkE;
                 public readonly List<GameObject> go = new List<GameObject>(); public readonly List<int> siper = new List<int>(); }
    /// <summary>
    /// Pooled debris piece; t is seconds since it was thrown.
    /// </summary>
    class Parca { public GameObject g; public Rigidbody r; public MeshFilter mf; public MeshRenderer mr; public Collider c; public float t; }
    /// <summary>
    /// Copy of an Ev's placement handed to callers; e carries the internal record so EvCokert can
    /// act on that same Ev.
    /// </summary>
    public class EvBilgi { public Vector3 m; public float aci, W, D; public object e; }

    readonly List<Ev> evler = new List<Ev>();
    readonly List<Esya> esyalar = new List<Esya>();
    readonly List<Parca> parcalar = new List<Parca>();
    readonly List<GameObject> kalinti = new List<GameObject>();
    /// <summary>
    /// Starting at -99 lets the first collapse pass the 7-second gap check even at time zero.
    /// </summary>
    float sonCokme = -99f;

    void Awake() { I = this; }

    /// <summary>
    /// Registers an Ev at full health 78 and hides its destroyed model; a call with either object
    /// missing is ignored.
    /// </summary>
    public void EvEkle(GameObject saglam, string ad, float x, float z, float aci, float W, float D, int engel, GameObject yikik)
    {
        if (!saglam || !yikik) return;
        yikik.SetActive(false);
        evler.Add(new Ev { saglam = saglam, yikik = yikik, yIlk = yikik.transform.position,
            m = new Vector3(x, 0, z), aci = aci, W = W, D = D, engel = engel, can = 78f,
            ilk = saglam.transform.position, don = saglam.transform.rotation });
    }

    public void Kur(Transform kok)
    {
        var S = Dunya.I;
        // Full health per model name; only children of kok named exactly as a key can become
        // breakable.
        var kir = new Dictionary<string, float>
        {
            { "tasduvar", 84f }, { "tasduvar_b", 58f },
            { "kumtorbasi", 56f }, { "kumtorbasi_b", 62f }, { "kumtorbasi_c", 42f },
            { "ph_bariyer", 120f },
            { "ph_varil1", 5f }, { "ph_varil2", 9f },
            { "ph_sandik1", 12f }, { "ph_sandik2", 12f }, { "ph_askersandik", 16f }, { "ph_askersandik2", 16f },
            { "ph_fici", 9f }, { "ph_arabaortu", 70f }, { "kirpi", 90f },
        };
        var adaylar = new List<Transform>();
        foreach (Transform t in kok) if (kir.ContainsKey(t.name)) adaylar.Add(t);
        for (int i = 0; i < S.engeller.Count; i++)
        {
            var e = S.engeller[i];
            // Obstacles taller than 1.6, or more than Dunya.Genislik plus 3 sideways from
            // Dunya.Yol at their z, stay unbreakable; the obstacle's m is a 2D point whose y is
            // world z.
            if (e.h > 1.6f || Mathf.Abs(e.m.x - Dunya.Yol(e.m.y)) > Dunya.Genislik(e.m.y) + 3f) continue;
            Esya esya = null;
            foreach (var a in adaylar)
            {
                float dx = a.position.x - e.m.x, dz = a.position.z - e.m.y;
                // Offset is projected onto the obstacle axis u and its perpendicular, then checked
                // against half-extents a and b with small margins; every child inside joins one
                // prop, whose name and health come from the first match.
                float u = dx * e.u.x + dz * e.u.y, v = -dx * e.u.y + dz * e.u.x;
                if (Mathf.Abs(u) > e.a + 0.25f || Mathf.Abs(v) > e.b + 0.35f) continue;
                if (esya == null) esya = new Esya { engel = i, ad = a.name, canTam = kir[a.name], ilkE = e };
                esya.go.Add(a.gameObject);
            }
            if (esya != null) { esya.can = esya.canTam;
                // Cover points inside a wider box (a+0.9 by b+1.5) are tied to the prop so
                // breaking it removes them.
                for (int s2 = 0; s2 < S.siperler.Count; s2++)
                { var sp = S.siperler[s2].p;
                  float dx = sp.x - e.m.x, dz = sp.z - e.m.y;
                  float lu = Mathf.Abs(dx * e.u.x + dz * e.u.y), lv = Mathf.Abs(-dx * e.u.y + dz * e.u.x);
                  if (lu < e.a + 0.9f && lv < e.b + 1.5f) esya.siper.Add(s2); }
                esyalar.Add(esya); }
        }
        // A ph_klima within an Ev footprint plus 1 unit, measured in that Ev's own frame, is
        // attached to it; one inside two footprints is attached to both.
        foreach (Transform c in kok) if (c.name == "ph_klima")
                foreach (var ev in evler)
                {
                    var yl = Quaternion.Euler(0f, -ev.aci, 0f) * (c.position - ev.m);
                    if (Mathf.Abs(yl.x) < ev.W / 2f + 1f && Mathf.Abs(yl.z) < ev.D / 2f + 1f) ev.ek.Add(c.gameObject);
                }

        // Meshes and materials used by At, so At must not run before Kur.
        tasM = new Mesh[4];
        var adlar = new[] { "ph_tas_a", "ph_tas_b", "ph_tas_c", "ph_tas_e" };
        for (int i = 0; i < 4; i++)
            tasM[i] = Resources.Load<GameObject>("Model/" + adlar[i]).GetComponentInChildren<MeshFilter>().sharedMesh;
        tasMalz = Dunya.I.MalzAl("orgutas"); torbaMalz = Dunya.I.MalzAl("cuval");
        // The primitive exists only to borrow its built-in cube mesh.
        var k = GameObject.CreatePrimitive(PrimitiveType.Cube); kupM = k.GetComponent<MeshFilter>().sharedMesh; Destroy(k);
        // Fixed pool of 150 inactive pieces; At cycles through them, so once more than 150 are out
        // the oldest is taken back.
        for (int i = 0; i < 150; i++)
        {
            var g = new GameObject("parca"); g.transform.SetParent(transform); g.layer = Bez.KATMAN;
            var p = new Parca { g = g, mf = g.AddComponent<MeshFilter>(), mr = g.AddComponent<MeshRenderer>(),
                                r = g.AddComponent<Rigidbody>() };
            var bc = g.AddComponent<BoxCollider>(); bc.size = Vector3.one * 0.8f; p.c = bc;
            // Low maxDepenetrationVelocity keeps pieces spawned inside geometry from being shot
            // out.
            p.r.mass = 12f; p.r.maxDepenetrationVelocity = 2f; p.r.linearDamping = 0.05f; p.r.angularDamping = 0.3f;
            g.SetActive(false);
            parcalar.Add(p);
        }
    }

    Mesh[] tasM; Material tasMalz, torbaMalz; Mesh kupM; int parcaI;

    void At(Vector3 p, Vector3 v, Vector3 boy, Material m, bool tas)
    {
        // The index advances before use, so the piece thrown longest ago is reused even if still
        // flying.
        var q = parcalar[parcaI = (parcaI + 1) % parcalar.Count];
        q.g.SetActive(true); q.t = 0f;
        q.mf.sharedMesh = tas ? tasM[Random.Range(0, 4)] : kupM;
        q.mr.sharedMaterial = m;
        var lb = q.mf.sharedMesh.bounds.size; float bt = Mathf.Max(lb.x, Mathf.Max(lb.y, lb.z));
        q.g.transform.position = p; q.g.transform.rotation = Random.rotation;
        // Rock meshes are scaled so their largest bound becomes boy: a mesh 2 units long with boy
        // 0.4 gets scale 0.2; the cube takes boy as is.
        q.g.transform.localScale = tas ? boy / Mathf.Max(0.01f, bt) : boy;
        ((BoxCollider)q.c).size = lb * 0.85f; ((BoxCollider)q.c).center = q.mf.sharedMesh.bounds.center;
        q.c.enabled = true; q.r.isKinematic = false; q.r.linearVelocity = v; q.r.angularVelocity = Random.insideUnitSphere * 9f;
    }

    void Update()
    {
        float dt = Time.deltaTime;
        foreach (var q in parcalar)
        {
            if (!q.g.activeSelf) continue;
            q.t += dt;
            // At 4.5 s the piece freezes and loses its collider, from 26 s it sinks 0.12 units per
            // second, and at 30 s it returns to the pool.
            if (q.t > 4.5f && !q.r.isKinematic) { q.r.linearVelocity = Vector3.zero; q.r.isKinematic = true; q.c.enabled = false; }
            if (q.t > 26f) q.g.transform.position += Vector3.down * dt * 0.12f;
            if (q.t > 30f) q.g.SetActive(false);
        }
        // Runs backward so finished entries can be removed in place; t gains 2.1 per second, so
        // each topple lasts about 0.48 s.
        for (int i = duren.Count - 1; i >= 0; i--)
        {
            var d = duren[i]; float onceki = d.t; d.t += dt * 2.1f;
            float o = Mathf.Min(1f, d.t), onc = Mathf.Min(1f, onceki);
            // Rotation is applied as the step in eased o squared times hedef, so the total turn is
            // exactly hedef degrees whatever the frame timing; the slide kay is spread linearly.
            if (d.g) { d.g.transform.RotateAround(d.g.transform.position, d.eks, (o * o - onc * onc) * d.hedef);
                       d.g.transform.position += d.kay * (o - onc); }
            // Duren is a struct, so the advanced copy must be written back.
            if (d.t >= 1f) duren.RemoveAt(i); else duren[i] = d;
        }
        // Only Ev records with t at least 0, that is mid-collapse, are advanced.
        foreach (var v in evler) if (v.t >= 0f) CokKare(v, dt);
    }

    /// <summary>
    /// Point-in-rectangle test in the obstacle's frame, with both half-extents widened by r.
    /// </summary>
    static bool Kutuda(Dunya.Engel e, float x, float z, float r)
    {
        float dx = x - e.m.x, dz = z - e.m.y;
        float u = dx * e.u.x + dz * e.u.y, v = -dx * e.u.y + dz * e.u.x;
        return Mathf.Abs(u) < e.a + r && Mathf.Abs(v) < e.b + r;
    }

    /// <summary>
    /// Breaks a prop once: closes its obstacle, dirties the map, marks its cover points gone and
    /// calls SiperYikildi on each Asker in both sides' canli lists, then picks an effect by name;
    /// yon is the horizontal push and guc scales debris speed and slide.
    /// </summary>
    void Kir(Esya q, Vector3 yon, float guc)
    {
        if (q.kirik) return; q.kirik = true;
        var S = Dunya.I; var en = q.ilkE; Vector3 merkez = Dunya.Yere(en.m.x, en.m.y, 0f);
        Vector3 acri = new Vector3(en.u.x, 0f, en.u.y);
        S.EngelKapat(q.engel, true);
        Harita.Kirli();
        foreach (int s2 in q.siper) { var sp = S.siperler[s2]; sp.yok = true; S.siperler[s2] = sp;
                                       for (int taraf = 0; taraf < 2; taraf++)
                                           for (int j = Savas.I.canli[taraf].Count - 1; j >= 0; j--)
                                           { var asker = Savas.I.canli[taraf][j] as Asker;
                                             if (asker != null) asker.SiperYikildi(s2); } }
        Efekt.I.YikimTozu(merkez, en.a, acri, 1.0f);
        Ses.Cal("moloz", merkez, 1f, Random.Range(0.9f, 1.1f), 3);
        if (q.ad.StartsWith("tasduvar"))
        {
            foreach (var g in q.go) g.SetActive(false);
            // Debris count follows half-length: a = 2 gives 14 pieces.
            int say = Mathf.RoundToInt(en.a * 7f);
            for (int i = 0; i < say; i++)
                At(merkez + acri * Random.Range(-en.a, en.a) + Vector3.up * Random.Range(0.15f, en.h),
                    yon * Random.Range(1f, 4.5f) * guc + Vector3.up * Random.Range(0.5f, 4f) * guc + Random.insideUnitSphere * 1.6f,
                    Vector3.one * Random.Range(0.22f, 0.46f), tasMalz, true);
            // Props with a over 2 leave two rubble heaps instead of one.
            Kalinti("moloz_b", merkez + acri * en.a * 0.4f, en.a > 2f ? 0.95f : 0.75f);
            if (en.a > 2f) Kalinti("moloz_b", merkez - acri * en.a * 0.45f, 0.8f);
        }
        else if (q.ad.StartsWith("kumtorbasi"))
        {
            foreach (var g in q.go) g.SetActive(false);
            int say = Mathf.RoundToInt(en.a * 7f);
            for (int i = 0; i < say; i++)
                At(merkez + acri * Random.Range(-en.a, en.a) + Vector3.up * Random.Range(0.1f, 0.9f),
                    yon * Random.Range(0.6f, 3.2f) * guc + Vector3.up * Random.Range(0.4f, 2.6f) * guc + Random.insideUnitSphere,
                    new Vector3(0.58f, 0.24f, 0.36f) * Random.Range(0.85f, 1.1f), torbaMalz, true);
        }
        else if (q.ad == "ph_varil1")
        {
            foreach (var g in q.go) g.SetActive(false);
            StartCoroutine(VarilPatla(merkez));
            return;
        }
        else
        {
            foreach (var g in q.go)
            {
                // Names starting ph_varil, ph_sandik, ph_fici or ph_asker tip 82 to 96 degrees and
                // slide further; others tip 64 to 84, ph_arabaortu only 8. The axis is horizontal
                // and perpendicular to yon, so tops fall along the push.
                if (q.ad.StartsWith("ph_varil") || q.ad.StartsWith("ph_sandik") || q.ad.StartsWith("ph_fici") || q.ad.StartsWith("ph_asker"))
                    duren.Add(new Duren { g = g, eks = Vector3.Cross(Vector3.up, yon).normalized,
                        hedef = Random.Range(82f, 96f), kay = yon * Random.Range(0.8f, 1.8f) * guc + Vector3.up * 0.12f });
                else
                    duren.Add(new Duren { g = g, eks = Vector3.Cross(Vector3.up, yon).normalized,
                        hedef = q.ad == "ph_arabaortu" ? 8f : Random.Range(64f, 84f),
                        kay = yon * Random.Range(0.5f, 1.2f) });
            }
        }
    }

    IEnumerator VarilPatla(Vector3 m)
    {
        // Random delay staggers chained explosions.
        yield return new WaitForSeconds(Random.Range(0.06f, 0.3f));
        Efekt.I.Patlama(m + Vector3.up * 0.5f, 1.15f, true);
        Ses.Cal("patlama", m, 0.75f, Random.Range(1f, 1.15f), 5);
        // Patla at 1.1 can break nearby props, including other ph_varil1, and meets the threshold
        // for Ev damage.
        Kamera.I.Sars(m, 0.35f); Savas.I.CevreHasar(m, 3.6f, 5f); Patla(m, 1.1f);
    }

    void Kalinti(string ad, Vector3 p, float o)
    {
        // Sunk slightly and randomly turned; kept in kalinti so Sifirla can destroy it.
        var g = Dunya.I.KoyDis(ad, p + Vector3.down * 0.08f, Random.value * 360f, o);
        if (g) kalinti.Add(g);
    }

    public void Patla(Vector3 p, float b)
    {
        // Reach added around each prop's box: b = 1 gives 2.35.
        float y = 1.1f + b * 1.25f;
        foreach (var e in esyalar)
        {
            // Cheap 9-unit square reject before the oriented box test.
            if (e.kirik || Mathf.Abs(e.ilkE.m.x - p.x) > 9f || Mathf.Abs(e.ilkE.m.y - p.z) > 9f) continue;
            if (!Kutuda(e.ilkE, p.x, p.z, y)) continue;             // patlamaya girmiyor
            // 11 damage per unit of b: a 5-health prop breaks from b of about 0.46 up, while 120
            // health needs b near 11 or repeated blasts.
            e.can -= b * 11f;
            if (e.can > 0) continue;
            var yn = new Vector3(e.ilkE.m.x - p.x, 0, e.ilkE.m.y - p.z);
            // Push runs from the blast to the obstacle centre, or forward when the blast sits on
            // it.
            yn = yn.sqrMagnitude > .01f ? yn.normalized : Vector3.forward;
            Kir(e, yn, 0.7f + b * 0.35f);
        }
        // Weaker blasts never reach Ev records.
        if (b < 1.1f) return;
        foreach (var v in evler)
        {
            // Skips Ev records already fallen or mid-collapse.
            if (v.yikildi || v.t >= 0f) continue;
            var yl = Quaternion.Euler(0f, -v.aci, 0f) * (p - v.m);
            // r is distance from the blast to the footprint rectangle, zero inside it.
            float dx = Mathf.Max(0f, Mathf.Abs(yl.x) - v.W / 2f), dz = Mathf.Max(0f, Mathf.Abs(yl.z) - v.D / 2f);
            float r = Mathf.Sqrt(dx * dx + dz * dz);
            if (r > 2.2f + b * 1.1f) continue;
            // Linear falloff: with b = 2 the cutoff is 4.4 and the scale 6.2, so r = 0 removes 18
            // health and r = 4.4 about 5.2; five direct hits fell a full-health Ev.
            v.can -= b * 9f * (1f - r / (3.4f + b * 1.4f));
            // At most one collapse per 7 seconds; an Ev left at zero or below falls on the next
            // blast in range after the gap.
            if (v.can <= 0 && Time.time - sonCokme > 7f) { sonCokme = Time.time; Cok(v); }
        }
    }

    /// <summary>
    /// Breaks every prop the moving Transform touches, whatever its health, except kirpi. Three
    /// probe points 3.9 ahead along travel, at -1.45, 0 and 1.45 sideways, are tested against each
    /// box widened by 0.25.
    /// </summary>
    public void Ez(Transform t, float hiz)
    {
        if (Mathf.Abs(hiz) < 0.25f) return;
        var dir = t.forward * Mathf.Sign(hiz);
        foreach (var e in esyalar)
        {
            if (e.kirik || e.ad == "kirpi" || Mathf.Abs(e.ilkE.m.x - t.position.x) > 9f || Mathf.Abs(e.ilkE.m.y - t.position.z) > 9f) continue;
            bool ok = false;
            for (int k = -1; k <= 1 && !ok; k++)
            {
                var n = t.position + dir * 3.9f + t.right * k * 1.45f;
                ok = Kutuda(e.ilkE, n.x, n.z, 0.25f);
            }
            if (!ok) continue;
            Kir(e, dir, 0.75f);
            // ph_varil1 shakes the camera through its own explosion.
            if (e.ad != "ph_varil1") Kamera.I.Sars(t.position, 0.18f);
        }
    }

    void Cok(Ev v)
    {
        // t = 0 lets Update start CokKare; yikildi shields the Ev from further damage and from
        // selection.
        v.t = 0; v.yikildi = true;
        foreach (var k in v.ek) if (k) k.SetActive(false);
        Seslendirme.I?.EvCokuyor();
        Ses.Cal("cokme", v.m, 1f, Random.Range(0.9f, 1.05f), 8); Kamera.I.Sars(v.m, 0.9f); Kamera.I.EvCok(v.m);
        Arayuz.I.Sarsinti();
        var Ro = Quaternion.Euler(0f, v.aci, 0f);
        // Eighteen dust puffs in six columns across 1.05 W; the first eight sit on the front edge
        // at 0.56 D, the rest at random depth.
        for (int i = 0; i < 18; i++)
            Efekt.I.CokmeTozu(v.m + Ro * new Vector3((i % 6 / 5f - 0.5f) * v.W * 1.05f, 0,
                                                      i < 8 ? v.D * 0.56f : Random.Range(-0.6f, 0.6f) * v.D)
                                  + Vector3.up * Random.Range(0.4f, 4.6f), 1f);
    }

    void CokKare(Ev v, float dt)
    {
        float onc = v.t; v.t += dt;
        var T = v.saglam.transform;
        var Ro = Quaternion.Euler(0f, v.aci, 0f);
        // Runs once as t crosses 0.18: lowers the obstacle to 2.6, throws 34 stones forward and
        // damages the area just past the front face.
        if (onc < 0.18f && v.t >= 0.18f)
        {
            Dunya.I.EngelYuk(v.engel, 2.6f);
            var ileri = Ro * Vector3.forward;
            for (int i = 0; i < 34; i++)
                At(v.m + Ro * new Vector3(Random.Range(-.5f, .5f) * v.W, Random.Range(1.5f, 5f), Random.Range(.1f, .52f) * v.D),
                    ileri * Random.Range(1f, 6f) + Vector3.up * Random.Range(-1f, 4f) + Random.insideUnitSphere * 2f,
                    Vector3.one * Random.Range(.25f, .62f), tasMalz, true);
            Savas.I.CevreHasar(v.m + ileri * (v.D / 2f + 1f), 2.6f, 4f);
        }
        // c rises from 0 at t = 0.12 to 1 at 1.37, so the model drops c squared times 7.4 with
        // jitter that fades as c grows, tilting up to 5 and -4 degrees.
        float c = Mathf.Clamp01((v.t - 0.12f) / 1.25f);
        T.position = v.ilk + Vector3.down * (c * c * 7.4f)
                     + new Vector3(Mathf.PerlinNoise(v.t * 30, 0) - .5f, 0, Mathf.PerlinNoise(0, v.t * 30) - .5f) * .12f * (1 - c);
        T.rotation = v.don * Quaternion.Euler(c * 5, 0, c * -4);
        if (Random.value < dt * 22 && v.t < 1.9f)
            Efekt.I.CokmeTozu(v.m + Ro * new Vector3(Random.Range(-.6f, .6f) * v.W, 0, Random.Range(-.6f, .7f) * v.D) + Vector3.up * Random.Range(0f, 2.5f), .8f);
        // After 1.45 s: hides the intact model, sets t to -1 to stop updates, lowers the obstacle
        // to 1.4, places five rubble heaps at fixed footprint fractions and marks the ground by
        // the larger side.
        if (v.t > 1.45f)
        {
            v.saglam.SetActive(false); v.t = -1f;
            Dunya.I.EngelYuk(v.engel, 1.4f);
            var modl = new[] { "moloz_a", "moloz_b", "moloz_a", "moloz_b", "moloz_a" };
            var o = new[] { new Vector2(-.26f, -.22f), new Vector2(.24f, -.18f), new Vector2(0, .05f), new Vector2(-.12f, .32f), new Vector2(.3f, .3f) };
            for (int i = 0; i < 5; i++)
            {
                var q = v.m + Ro * new Vector3(o[i].x * v.W, 0, o[i].y * v.D);
                var g = Dunya.I.KoyDis(modl[i], Dunya.Yere(q.x, q.z, -0.1f), Random.Range(0f, 360f), Random.Range(2f, 2.5f));
                if (g) kalinti.Add(g);
            }
            Dunya.I.Iz(Dunya.Yere(v.m.x, v.m.z, 0), Mathf.Max(v.W, v.D) * .62f, .55f);
            for (int i = 0; i < 8; i++)
                Efekt.I.CokmeTozu(v.m + Ro * new Vector3(Random.Range(-.5f, .5f) * v.W, 0, Random.Range(-.5f, .55f) * v.D) + Vector3.up * Random.Range(.3f, 2.2f), .9f);
        }
    }

    public EvBilgi EvSec(float z)
    {
        Ev en = null;
        // Standing Ev whose centre z is nearest to z; ties keep the earlier one, and null comes
        // back when none stand.
        foreach (var v in evler) if (!v.yikildi && (en == null || Mathf.Abs(v.m.z - z) < Mathf.Abs(en.m.z - z))) en = v;
        return en == null ? null : new EvBilgi { m = en.m, aci = en.aci, W = en.W, D = en.D, e = en };
    }

    public void EvCokert(EvBilgi b)
    {
        // Collapses at once, skipping health and the 7-second gap; null or fallen entries are
        // ignored.
        var v = b?.e as Ev;
        if (v != null && !v.yikildi) Cok(v);
    }

    public void DenemeCok()
    {
        Ev en = null;
        // Target is 7 units past Savas.I.F; like EvCokert it skips health and the gap.
        foreach (var v in evler) if (!v.yikildi && (en == null || Mathf.Abs(v.m.z - Savas.I.F - 7) < Mathf.Abs(en.m.z - Savas.I.F - 7))) en = v;
        if (en != null) Cok(en);
    }

    public void Sifirla()
    {
        // Stopping coroutines cancels pending ph_varil1 explosions; toppled objects are
        // repositioned below with their props.
        StopAllCoroutines(); duren.Clear();
        foreach (var q in parcalar) q.g.SetActive(false);
        foreach (var g in kalinti) if (g) Destroy(g);
        kalinti.Clear();
        var S = Dunya.I;
        // Broken props reopen their obstacle from saved data, regain cover points and return to
        // Dunya's recorded pose when it has one.
        foreach (var q in esyalar)
        {
            q.can = q.canTam;
            if (q.kirik)
            {
                q.kirik = false; S.EngelKapat(q.engel, false, q.ilkE);
                foreach (int s2 in q.siper) { var sp = S.siperler[s2]; sp.yok = false; S.siperler[s2] = sp; }
                foreach (var g in q.go)
                {
                    g.SetActive(true);
                    var yer = S.IlkYer(g);
                    if (yer != null) g.transform.SetPositionAndRotation(yer.Value.position, yer.Value.rotation);
                }
            }
        }
        foreach (var v in evler)
        {
            // t = -1 also halts a collapse in progress; fallen Ev records get the intact model
            // back at its first pose and obstacle height 6.
            v.can = 78f; v.t = -1f;
            if (!v.yikildi) continue;
            v.yikildi = false;
            v.saglam.SetActive(true); v.saglam.transform.SetPositionAndRotation(v.ilk, v.don);
            v.yikik.SetActive(false);
            S.EngelYuk(v.engel, 6f);
            foreach (var k in v.ek) if (k) k.SetActive(true);
        }
        // Clearing the cooldown lets the next collapse happen at once.
        Harita.Kirli(); sonCokme = -99f;
    }

    readonly List<Duren> duren = new List<Duren>();
    /// <summary>
    /// t is progress from 0 to 1, hedef the total degrees about eks, kay the total slide.
    /// </summary>
    struct Duren { public GameObject g; public Vector3 eks; public float t, hedef; public Vector3 kay; }
}
