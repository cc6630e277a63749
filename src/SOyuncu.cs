/*
 * Drives the player-controlled soldier. Kur builds its character controller, nav obstacle, camera,
 * audio sources, first-person weapon view and shell-casing particles, then parks the camera above
 * the team base until Basla puts the player on the field. Each frame, Update reads keyboard and
 * mouse (or the test* fields), moves through the CharacterController, advances reload, recoil,
 * spread and fire timing, and picks the body animation. LateUpdate then places the camera for
 * first-person, over-the-shoulder or death view and adjusts bones after the Animator has posed
 * them. Ates, Hasar, Dogus and the teleport methods change state those loops share, chiefly
 * bakX/bakY, the recoil pairs, sarjorT and canli/olu, and keep membership in Sehir.I.canli matched
 * to canli.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>Oyuncu kontrolü. Kip 0: birinci şahıs. Kip 1: omuz üstü. Kip 2: serbest kamera.
/// [V] kip değiştir; [E] ileri ışınlan; [Q] çatışmanın yanına ışınlan; [R] şarjör.</summary>
public class SOyuncu : Birim
{
    public const int KATMAN = 10;
    /// <summary>
    /// Reference speeds for the body animations: the smoothed speed is divided by these to set the
    /// hiz parameter of the walk, run and sprint states.
    /// </summary>
    private const float V_YURU = 0.94f;
    private const float V_KOS = 5.74f;
    private const float V_DEPAR = 8.56f;
    private const float OLUM_SN = 3f;
    /// <summary>
    /// Target ground speeds in m/s for sprint, forward run and sideways moves, plus the slow speed
    /// used while aiming, firing or backing up.
    /// </summary>
    private const float S_DEPAR = 7f;
    private const float S_KOS = 4.9f;
    private const float S_YAN = 4.4f;
    private const float S_AGIR = 1.8f;
    /// <summary>
    /// Mouse-delta scale in degrees per input unit, multiplied by Hassasiyet and reduced while
    /// aiming.
    /// </summary>
    private const float FARE = 0.05f;
    /// <summary>
    /// Distance in front of the camera at which the sight sits when fully aimed on a landscape
    /// screen; nisanYer is built from it.
    /// </summary>
    private const float NISAN_Z = 0.2f;

    /// <summary>
    /// Display names indexed by kip.
    /// </summary>
    public static readonly string[] KIP = new string[] { "BİRİNCİ ŞAHIS", "OMUZ ÜSTÜ", "SERBEST KAMERA" };

    public bool olu;
    public float oluT;
    /// <summary>
    /// Seconds left of the current reload; while above zero, firing and aiming are blocked.
    /// </summary>
    public float sarjorT;
    /// <summary>
    /// Counts down in Update; while it is above zero, Hasar ignores damage unless testOlum is set.
    /// </summary>
    public float dokunulmazT;

    private SBeden b;
    private NavMeshObstacle engel;
    private CharacterController cc;
    private Camera kam;
    private Transform kamT;                  // kamera (serbest kipte de kullanılır)
    /// <summary>
    /// Hip-fire position of the weapon view in camera space; GorunumKare blends from here to
    /// nisanYer as nisanK goes from 0 to 1.
    /// </summary>
    private static readonly Vector3 KALCA = new Vector3(0.13f, -0.235f, 0.36f);
    private Transform gorunum;
    private Transform gSilah, gNamlu, gNisan, gKovan;
    private AudioSource ses;                 // silahın sesi
    private AudioSource mek;                 // mekanik sesler: adımlar, şarjör, nişan
    private AudioClip[] klip;
    private AudioClip[] kAdim;
    private AudioClip kCik, kTak, kKur, kBos, kNisan;
    private Mesh tufekMesh;
    private Material[] tufekMalz;
    private ParticleSystem kovanP;
    private MeshRenderer kolR;

    /// <summary>
    /// State and parameter hashes are computed once; Oyna compares them with durumH to skip
    /// repeated crossfades into the same state.
    /// </summary>
    private static int H(string s) { return Animator.StringToHash(s); }
    private static readonly int H_dur = H("dur"), H_kos = H("kos"), H_depar = H("depar"),
        H_yuru = H("yuru"), H_sarjordur = H("sarjordur"), H_ol = H("ol"), P_hiz = H("hiz");
    /// <summary>
    /// One arm material per team, created on first use in Beden and then shared, so takim must be 0
    /// or 1.
    /// </summary>
    private static readonly Material[] kolMalz = new Material[2];

    /// <summary>
    /// omuz is the chosen shoulder side (+1 or -1), omuzS slides toward it, omuzT is the earliest
    /// time of the next swap and kamU is the current camera distance.
    /// </summary>
    private float omuzT, omuz = 1f, omuzS = 1f, kamU = 3f;
    private float govYaw, adimA, adimHz;
    private float bakX, bakY;
    /// <summary>
    /// rYh/rXh are recoil targets pushed by each shot and rY/rX the smoothed values applied to the
    /// view; seri counts shots in the current burst and desen is the phase of its side-to-side
    /// pattern.
    /// </summary>
    private float rY, rX, rYh, rXh, seri, bloom, desen;
    private float adimF, adimG;
    private float kosK;
    /// <summary>
    /// Weapon-view kick per shot: backward push, pitch and roll, each eased back to zero every
    /// frame.
    /// </summary>
    private float vz, vp, vr;
    /// <summary>
    /// hizS is the smoothed horizontal speed, dusY the vertical speed and inis a short camera dip
    /// after a hard landing.
    /// </summary>
    private float hizS, dusY, inis;
    private float atT, salX, salY, egS, tepki, isinT;
    private Vector2 fareHiz;
    private Vector3 hiz;
    private Vector3 oluKam;
    private Vector3 nisanYer;
    private int durumH = 0;
    private bool yerde;
    public bool nisanda;
    public float nisanK;
    public int kip = 1; // 0 birinci şahıs / 1 omuz üstü / 2 serbest
    public int mermi = 30;
    public float hasarT = -99f;
    public float yayilma = 0.01f;
    /// <summary>
    /// Starts high so the first frames are not treated as just after a shot.
    /// </summary>
    private float sonAt = 9f;
    private float sarjorSure = 2f;
    private bool nisanOnce, sarjorBos;
    private bool geri;
    private float ustK, kalcaY, kalcaK;

    // otomatik akış modu bu alanları sürer; elle oyunda dokunulmaz
    public Vector2 testYon;
    public bool testKos;
    public string testKare;       // doluysa son ateşte o yola ekran görüntüsü
    public bool testOlum;
    private float zerreT;
    private float sarsG;
    private Birim testHedef;

    /// <summary>
    /// Fraction of the respawn wait that has passed, from 0 at death to 1 at OLUM_SN seconds.
    /// </summary>
    public float OlumOrani { get { return Mathf.Clamp01(oluT / OLUM_SN); } }
    /// <summary>
    /// Reload progress from 0 to 1, or -1 when not reloading; with 1.0 s left of a 1.9 s reload it
    /// gives about 0.47.
    /// </summary>
    public float SarjorOran { get { return sarjorT > 0 ? 1f - sarjorT / sarjorSure : -1f; } }
    public float TestHiz { get { return hizS; } }
    /// <summary>
    /// Read from PlayerPrefs on every access; 1 when the key is absent.
    /// </summary>
    public float Hassasiyet { get { return PlayerPrefs.GetFloat("sFare", 1f); } }

    private static AudioClip Klip(string ad) { return Resources.Load<AudioClip>("Ses/" + ad); }

    /// <summary>
    /// Aim point 1.15 m above the feet, used by the line-of-sight checks in TestNisan and as the
    /// point that sets the third-person shot origin.
    /// </summary>
    public override Vector3 Govde { get { return transform.position + Vector3.up * 1.15f; } }

    public override void Kare(float dt) { }

    /// <summary>
    /// Must run once before Update, because every other method uses the components and transforms
    /// created here. canli stays false, so the player is neither hit nor listed until Basla.
    /// </summary>
    public void Kur(int t)
    {
        takim = t; tur = Tur.Piyade;
        canTam = 42f; can = canTam; canli = false; // canli Basla()'da açılır
        gameObject.layer = KATMAN;

        cc = gameObject.AddComponent<CharacterController>();
        cc.height = 1.8f; cc.radius = 0.34f; cc.center = new Vector3(0f, 0.92f, 0f);
        cc.stepOffset = 0.35f; cc.slopeLimit = 45f; cc.skinWidth = 0.03f;
        // The obstacle starts disabled; Update then keeps it enabled exactly while canli is true.
        engel = gameObject.AddComponent<NavMeshObstacle>();
        engel.shape = NavMeshObstacleShape.Capsule; engel.radius = 0.42f; engel.height = 1.8f;
        engel.center = new Vector3(0f, 0.9f, 0f); engel.carving = false; engel.enabled = false;

        var camGo = new GameObject("Kamera"); kamT = camGo.transform;
        // The camera is a separate root object, not a child of the player, so LateUpdate positions
        // it explicitly every frame.
        kam = camGo.AddComponent<Camera>(); camGo.tag = "MainCamera";
        camGo.AddComponent<AudioListener>(); camGo.AddComponent<SesSinir>();
        kam.nearClipPlane = 0.04f; kam.farClipPlane = 1400f; kam.allowHDR = true; kam.fieldOfView = 62f;
        var uad = camGo.AddComponent<UniversalAdditionalCameraData>();
        uad.renderPostProcessing = true; uad.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
        uad.antialiasingQuality = AntialiasingQuality.High; uad.renderShadows = true; uad.dithering = true;

        var ssGo = new GameObject("silahSes");
        ssGo.transform.SetParent(kamT, false);
        ses = ssGo.AddComponent<AudioSource>();
        ses.spatialBlend = 0f; ses.playOnAwake = false;
        // Four shot variants, each falling back to a second clip name when the first is missing;
        // Ates picks one at random and skips a slot that is still null.
        klip = new AudioClip[4];
        // önce kendi tüfek sesi; eksikse eski tüfek sesi
        for (int i = 0; i < klip.Length; i++)
        {
            klip[i] = Klip("kendi" + (i + 1));
            if (!klip[i]) klip[i] = Klip("tufek" + (i + 1));
        }
        var mkGo = new GameObject("mekanikSes");
        mkGo.transform.SetParent(kamT, false);
        mek = mkGo.AddComponent<AudioSource>();
        mek.spatialBlend = 0f; mek.playOnAwake = false;
        kAdim = new AudioClip[4];
        for (int i = 0; i < 4; i++) kAdim[i] = Klip("adim" + (i + 1));
        kCik = Klip("sarjorcik1"); kTak = Klip("sarjortak1"); kKur = Klip("kurma1");
        kBos = Klip("bos1"); kNisan = Klip("nisan1");

        // The first-person weapon view hangs under the camera, so it follows the view without
        // further transform updates.
        gorunum = new GameObject("gorunum").transform;
        gorunum.SetParent(kamT, false);
        gorunum.localPosition = KALCA;
        var govde = Resources.Load<GameObject>("Model/oyuncu_tufek");
        var mund = govde ? govde.GetComponentInChildren<MeshFilter>() : null;
        gSilah = new GameObject("gSilah").transform;
        gSilah.SetParent(gorunum, false);
        // model namluyu +Y yönünde uzatır; kameranın ilerisine çevir
        gSilah.localRotation = Quaternion.LookRotation(Vector3.up, Vector3.forward);
        var sF = gSilah.gameObject.AddComponent<MeshFilter>();
        var sR = gSilah.gameObject.AddComponent<MeshRenderer>();
        sR.shadowCastingMode = ShadowCastingMode.Off;
        if (mund)
        {
            tufekMesh = mund.sharedMesh; tufekMalz = mund.GetComponent<MeshRenderer>().sharedMaterials;
            // Each imported material is replaced by the one Dunya.I.Malz returns for its name, or
            // for "genel" when the slot is empty.
            for (int i = 0; i < tufekMalz.Length; i++) tufekMalz[i] = Dunya.I.Malz(tufekMalz[i] ? tufekMalz[i].name : "genel");
            sF.sharedMesh = tufekMesh; sR.sharedMaterials = tufekMalz;
            // Muzzle, sight and ejection points are local offsets on gSilah; the values differ
            // between the imported model and the SBeden.SilahMesh fallback below.
            gNamlu = Nokta("namlu", new Vector3(0f, 0.6098f, 0.0506f));
            gNisan = Nokta("nisan", new Vector3(0f, 0.045f, 0.1362f));
            gKovan = Nokta("kovan", new Vector3(-0.0195f, 0.156f, 0.0705f));
        }
        else
        {
            gSilah.localScale = Vector3.one * 0.8f;
            sF.sharedMesh = SBeden.SilahMesh(Tur.Piyade);
            sR.sharedMaterial = Birim.SilahMalz();
            gNamlu = Nokta("namlu", new Vector3(0f, 0.66f, 0.055f));
            gNisan = Nokta("nisan", new Vector3(0f, -0.02f, 0.156f));
            gKovan = Nokta("kovan", new Vector3(-0.03f, 0.14f, 0.07f));
        }
        // Arms are loaded only together with the imported rifle model, so the fallback weapon has
        // no arms and kolR stays null.
        var kolMod0 = mund ? Resources.Load<GameObject>("Model/silah_oyuncu_kol") : null;
        var kolMund = kolMod0 ? kolMod0.GetComponentInChildren<MeshFilter>() : null;
        // Vertex data can be written only on a readable mesh; the instantiated copy leaves the
        // shared asset untouched while every vertex gets the same black color and the same uv2
        // value.
        if (kolMund && kolMund.sharedMesh.isReadable)
        {
            var km = Object.Instantiate(kolMund.sharedMesh);
            int kn = km.vertexCount;
            var olcu = new Color32[kn]; var ofs = new Vector2[kn];
            for (int i = 0; i < kn; i++) { olcu[i] = new Color32(0, 0, 0, 255); ofs[i] = new Vector2(0f, 1.3f); }
            km.colors32 = olcu; km.uv2 = ofs;
            var kolGo = new GameObject("kollar"); kolGo.transform.SetParent(gSilah, false);
            kolGo.AddComponent<MeshFilter>().sharedMesh = km;
            kolR = kolGo.AddComponent<MeshRenderer>();
            kolR.shadowCastingMode = ShadowCastingMode.Off;
        }

        KovanKur();
        // ns is the sight position in gorunum space; negating its x and y and setting z to NISAN_Z
        // minus ns.z means that placing gorunum at nisanYer puts the sight on the camera axis at
        // NISAN_Z, ignoring view sway.
        var ns = gorunum.InverseTransformPoint(gNisan.position);
        nisanYer = new Vector3(-ns.x, -ns.y, (Screen.width < Screen.height ? 0.34f : NISAN_Z) - ns.z); // dikey ekranda nişangah biraz daha uzakta
        Shader.SetGlobalFloat("_CpYakinKapali", 1f);
        // Beden needs takim set; Yerles then places the body at the base and Acilis puts the
        // camera above it and hides the body until the battle starts.
        Beden();
        Yerles();
        Acilis();
    }
    /// <summary>
    /// Builds one casing mesh and a particle system that emits only through KovanAt.
    /// </summary>
    private void KovanKur()
    {
        // 8 kenarlı prizma kovan
        var vs = new Vector3[18]; var nr = new Vector3[18]; var uv = new Vector2[18];
        var ix = new List<int>();
        for (int k = 0; k < 8; k++)
        {
            float a = k * Mathf.PI * 2f / 8; var dir = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f);
            // Ring k is the base at z -0.0195 with radius 0.0057; ring 8+k is the mouth at +0.0195
            // with 82% of that radius.
            vs[k] = dir * 0.0057f + Vector3.forward * -0.0195f; vs[8 + k] = dir * 0.0057f * 0.82f + Vector3.forward * 0.0195f;
            nr[k] = nr[8 + k] = dir;
        }
        vs[16] = Vector3.forward * -0.0195f; nr[16] = Vector3.back;
        vs[17] = Vector3.forward * 0.0195f; nr[17] = Vector3.forward;
        for (int k = 0; k < 8; k++)
        {
            int k1 = (k + 1) % 8;
            // Per edge: two side triangles, one back-cap triangle from vertex 16 and one front-cap
            // triangle from vertex 17, so 12 indices per edge and 96 in all.
            ix.AddRange(new[] { k, 8 + k, k1, k1, 8 + k, 8 + k1, 16, k, k1, 17, 8 + k1, 8 + k });
        }
        var mesh = new Mesh { name = "kovan", vertices = vs, normals = nr, uv = uv }; mesh.SetTriangles(ix, 0); mesh.RecalculateBounds(); mesh.RecalculateTangents();
        var kG = new GameObject("kovanlar");
        kovanP = kG.AddComponent<ParticleSystem>();
        // Emission and shape are off, so casings appear only through Emit in KovanAt.
        kovanP.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var em = kovanP.emission; em.enabled = false;
        var sh = kovanP.shape; sh.enabled = false;
        var main = kovanP.main; main.playOnAwake = false; main.loop = false;
        // World simulation leaves casings where they were thrown when the player moves; no more
        // than 48 exist at once.
        main.simulationSpace = ParticleSystemSimulationSpace.World; main.maxParticles = 48;
        main.gravityModifier = 1.5f; main.startRotation3D = true;
        main.startSpeed = 0f; main.startLifetime = 1.6f; main.startSize = 1f;
        var ros = kovanP.rotationOverLifetime; ros.enabled = true;
        ros.separateAxes = true; ros.x = new ParticleSystem.MinMaxCurve(-14f, 14f); ros.y = new ParticleSystem.MinMaxCurve(-14f, 14f); ros.z = new ParticleSystem.MinMaxCurve(-5f, 5f);
        var col = kovanP.collision;
        col.enabled = true; col.type = ParticleSystemCollisionType.World; col.mode = ParticleSystemCollisionMode.Collision3D;
        // Casings collide with layer mask 1 using bounce 0.32 and damping 0.45, and lose no
        // lifetime on impact.
        col.collidesWith = 1; col.bounce = new ParticleSystem.MinMaxCurve(0.32f); col.dampen = new ParticleSystem.MinMaxCurve(0.45f);
        col.lifetimeLoss = new ParticleSystem.MinMaxCurve(0f); col.quality = ParticleSystemCollisionQuality.Medium;
        col.radiusScale = 0.02f;
        var pr = kG.GetComponent<ParticleSystemRenderer>();
        pr.renderMode = ParticleSystemRenderMode.Mesh; pr.mesh = mesh; pr.alignment = ParticleSystemRenderSpace.World;
        pr.sharedMaterial = Dunya.I.Malz("OT_pirinc"); pr.shadowCastingMode = ShadowCastingMode.Off;
    }
    /// <summary>
    /// Ejects one casing mostly to the right and up with a small forward or backward part, and adds
    /// the player velocity hiz so casings do not trail a running player.
    /// </summary>
    private void KovanAt(Vector3 p, Vector3 sag, Vector3 ust, Vector3 ileri)
    {
        var ep = new ParticleSystem.EmitParams();
        ep.position = p;
        ep.velocity = sag * Random.Range(1.5f, 2.3f) + ust * Random.Range(0.8f, 1.5f) + ileri * Random.Range(-0.35f, 0.25f) + hiz;
        ep.startSize = 1f; ep.startLifetime = 1.6f; ep.startColor = new Color32(255, 255, 255, 255);
        // Orientation follows the weapon axes with up to 20 degrees of random tilt on two axes.
        ep.rotation3D = Quaternion.LookRotation(ileri, ust).eulerAngles + new Vector3(Random.Range(-20f, 20f), Random.Range(-20f, 20f), 0f);
        kovanP.Emit(ep, 1);
    }
    private Transform Nokta(string ad, Vector3 yerel)
    {
        var t = new GameObject(ad).transform; t.SetParent(gSilah, false); t.localPosition = yerel; return t;
    }
    private void Mek(AudioClip c, float guc)
    {
        if (c) mek.PlayOneShot(c, guc);
    }
    /// <summary>
    /// Rebuilds the body for the current team, destroying the previous model first. durumH is reset
    /// to 0 so the next Oyna call always crossfades on the new Animator.
    /// </summary>
    void Beden()
    {
        if (b != null && b.model) Destroy(b.model.gameObject);
        b = SBeden.Kur(transform, takim, false);
        if (tufekMesh) { b.silahMF.sharedMesh = tufekMesh; b.silahR.sharedMaterials = tufekMalz; }
        else b.silahMF.sharedMesh = SBeden.SilahMesh(Tur.Piyade);
        durumH = 0;
        // kollar bedenin kendi malzemesinden türetilir
        if (kolR) { if (!kolMalz[takim]) { var mk = new Material(Birim.AskerMalz(takim, 0, 0)); mk.name = "oyuncuKol" + takim; kolMalz[takim] = mk; kolMalz[takim].SetColor("_Takim", Color.black); } kolR.sharedMaterial = kolMalz[takim]; }
    }
    /// <summary>
    /// Picks a random spot within ±7 m sideways and ±2 m deep of the team base and falls back to
    /// the base point itself when SehirDunya.Yer finds nothing. Team 0 faces yaw 0, team 1 yaw 180;
    /// velocity and fall speed are cleared.
    /// </summary>
    private void Yerles()
    {
        Vector3 y;
        if (!SehirDunya.Yer(SehirDunya.us[takim] + new Vector3(Random.Range(-7f, 7f), 0f, Random.Range(-2f, 2f)), out y, 6f)) y = SehirDunya.us[takim];
        Git(y); bakX = takim == 0 ? 0f : 180f; bakY = 4f; hiz = Vector3.zero; dusY = 0f;
    }
    /// <summary>
    /// A dead player respawns through Dogus; a living one is moved to the base, healed, refilled
    /// and given 3 s of damage immunity.
    /// </summary>
    public void TurBasi() { if (olu) Dogus(); else { Yerles(); can = canTam; mermi = 30; dokunulmazT = 3f; } }
    /// <summary>
    /// The controller is switched off while the transform is moved directly, and SyncTransforms
    /// pushes the new position to physics before any query in the same frame.
    /// </summary>
    private void Git(Vector3 y)
    {
        cc.enabled = false; transform.position = y; cc.enabled = true; Physics.SyncTransforms();
    }
    /// <summary>
    /// Sets up the pre-battle view: the camera is offset from the base, mirrored for team 1, and
    /// the body and weapon view are hidden.
    /// </summary>
    private void Acilis()
    {
        // savaş başlamadan üssün üstünden izler
        var n = SehirDunya.us[takim]; float o = takim == 0 ? 1f : -1f;
        kamT.position = n + new Vector3(-5f * o, 30f, 4f * o);
        kamT.rotation = Quaternion.Euler(20f, takim == 0 ? 3f : 183f, 0f);
        Gorunur(false, false);
    }
    /// <summary>Savaş başlayınca oyuncu sahaya iner.</summary>
    public void Basla()
    {
        // Runs once: later calls return while the player is alive or dead.
        if (canli || olu) return;
        canli = true; can = canTam; kip = 1;
        // Joining the team list makes the player visible to Sehir.I; 3 s of immunity covers the
        // arrival.
        Sehir.I.canli[takim].Add(this); dokunulmazT = 3f;
        Gorunur(true, false);
    }
    /// <summary>
    /// Moves the player to team t: leaves the old list, rebuilds the body, respawns at the new base
    /// and joins the new list only if the battle has begun and the camera is not in free mode.
    /// Before the battle, the opening view is restored instead.
    /// </summary>
    public void TakimDegis(int t)
    {
        if (t == takim) return;
        Sehir.I.canli[takim].Remove(this);
        takim = t; PlayerPrefs.SetInt("sTakim", t);
        // Bez.Kapat runs on the old body before Beden destroys its model.
        Bez.Kapat(this, b.silahT, b.kemik);
        Beden(); Yerles(); can = canTam; olu = false;
        canli = Sehir.I.basladi && kip != 2;
        if (canli && !Sehir.I.canli[takim].Contains(this)) Sehir.I.canli[takim].Add(this);
        if (!Sehir.I.basladi) Acilis(); else { dokunulmazT = 3f; Gorunur(kip == 1, kip == 0); }
    }
    /// <summary>
    /// govde shows the body normally; fps renders body and weapon only as shadows and shows the
    /// weapon view; both false hides all of it.
    /// </summary>
    private void Gorunur(bool govde, bool fps)
    {
        foreach (var r in b.kaplama) if (r) { r.enabled = govde || fps; r.shadowCastingMode = fps ? ShadowCastingMode.ShadowsOnly : ShadowCastingMode.On; }
        b.silahR.enabled = govde || fps; b.silahR.shadowCastingMode = fps ? ShadowCastingMode.ShadowsOnly : ShadowCastingMode.On;
        gorunum.gameObject.SetActive(fps);
    }
    /// <summary>
    /// Crossfades only on a state change; death and reload get offset 0, the others pass negative
    /// infinity. The weapon is reattached to b.kemik with a zero local pose on each change.
    /// </summary>
    private void Oyna(int h, float gecis = 0.2f)
    {
        if (durumH == h) return; durumH = h;
        b.an.CrossFadeInFixedTime(h, gecis, 0, (h == H_ol || h == H_sarjordur) ? 0f : float.NegativeInfinity);
        b.silahT.SetParent(b.kemik, false); b.silahT.localPosition = Vector3.zero; b.silahT.localRotation = Quaternion.identity;
    }
    /// <summary>
    /// Cycles kip 0 → 1 → 2 → 0. Entering free camera takes the player out of the team list and
    /// hides it, so it cannot be hit.
    /// </summary>
    public void KipDegis()
    {
        if (olu || !Sehir.I.basladi) return;
        int eski = kip; kip = (kip + 1) % 3;
        if (kip == 2) { canli = false; Sehir.I.canli[takim].Remove(this); Gorunur(false, false); }
        else if (eski == 2) { canli = true; if (!Sehir.I.canli[takim].Contains(this)) Sehir.I.canli[takim].Add(this); dokunulmazT = 2f;
            // The view returns to where the free camera pointed; DeltaAngle turns a pitch of 350°
            // into -10° before the ±80° clamp.
            Vector3 e = kamT.eulerAngles; bakX = e.y; bakY = Mathf.Clamp(Mathf.DeltaAngle(0f, e.x), -80f, 80f); }
        if (kip != 2) Gorunur(kip == 1, kip == 0);
        SArayuz.I.KipGoster();
    }
    /// <summary>Bakış yönünde ileri ışınlanır; önü kapalıysa engelin berisine.</summary>
    public bool Isinla()
    {
        // Refused while dead, in free camera, before Basla, or within 1 s of the previous
        // teleport.
        if (olu || kip == 2 || !canli || Time.time < isinT) return false;
        Vector3 yon = Quaternion.Euler(0, bakX, 0) * Vector3.forward;
        Vector3 m = transform.position + Vector3.up * 1f;
        float mesafe = 30f;
        // If something blocks the sphere within 30 m, the try starts 1.8 m short of it; for a hit
        // at 10 m it tries 8.2, 6.2 and 4.2 m, then stops below 2.5 m.
        if (Physics.SphereCast(m, 0.38f, yon, out var ray, 30f, 1)) mesafe = ray.distance - 1.8f;
        for (; mesafe >= 2.5f; mesafe -= 2f)
            if (SehirDunya.Yer(transform.position + yon * mesafe, out var y, 1.5f) && !Physics.Linecast(m, y + Vector3.up * 1f, 1))
            {
                Efekt.I.Toz(transform.position, 0.6f); Git(y); Efekt.I.Toz(y, 0.6f);
                isinT = Time.time + 1f; hiz = Vector3.zero;
                return true;
            }
        SArayuz.I.Bildir("Önün kapalı"); return false;
    }
    /// <summary>Çatışmaya değil çatışmanın YANINA ışınlanır.</summary>
    public bool CatismayaGit()
    {
        // Targets whatever Sehir.I.EnYakin returns and refuses when nothing is found or it is
        // already within 22 m.
        if (olu || kip == 2 || !canli) return false;
        var hedef = Sehir.I.EnYakin(transform.position, 9999f, 3);
        if (hedef == null) { SArayuz.I.Bildir("Şu an çatışma yok"); return false; }
        if ((hedef.p - transform.position).sqrMagnitude < 22f * 22f) { SArayuz.I.Bildir("Zaten çatışmanın içindesin"); return false; }
        // Unit direction from the fight toward the own base, flattened; candidates are placed on
        // that side, and Vector3.back is used when the fight sits on the base.
        Vector3 ic = SehirDunya.us[takim] - hedef.p; ic.y = 0; ic = ic.sqrMagnitude > 1f ? ic.normalized : Vector3.back;
        var dus = Sehir.I.canli[1 - takim];
        var y = Vector3.zero; bool bulundu = false;
        for (int k = 0; k < 14; k++)
        {
            // The angle alternates around that direction: k = 0, 1, 2, 3, 4 give 0, -24, 24, -48,
            // 48 degrees, up to ±168; the first 8 tries use 15 m and the rest 19 m.
            float aci = ((k + 1) / 2) * 24f * (k % 2 == 0 ? 1f : -1f);
            var n = hedef.p + Quaternion.Euler(0, aci, 0) * ic * (k < 8 ? 15f : 19f);
            if (!SehirDunya.Yer(n, out var m, 2.5f)) continue;
            if (!SehirDunya.Ferah(m, 1.5f)) continue;
            bool cok = false;
            // Candidates with any enemy within 9 m are skipped.
            for (int i = 0; i < dus.Count; i++) if ((dus[i].transform.position - m).sqrMagnitude < 9f * 9f) { cok = true; break; }
            if (cok) continue;
            if (!bulundu) { bulundu = true; y = m; }
            // The first usable spot is kept as a fallback; a later one with a clear line to the
            // fight wins and ends the search.
            if (!Physics.Linecast(m + Vector3.up * 1.5f, hedef.p + Vector3.up * 1.3f, 1)) { y = m; break; }
        }
        if (!bulundu) { SArayuz.I.Bildir("Çatışmanın yanında uygun yer yok"); return false; }
        Efekt.I.Toz(transform.position, 0.6f); Git(y); Efekt.I.Toz(y, 0.6f);
        // After arriving the player faces the fight, gets 2 s of immunity and loses any velocity.
        var bak = hedef.p - y; bakX = Mathf.Atan2(bak.x, bak.z) * Mathf.Rad2Deg; bakY = 2f; hiz = Vector3.zero;
        dokunulmazT = 2f;
        return true;
    }
    /// <summary>
    /// Starts a reload unless one is running, the magazine is full at 30, or the player is dead. An
    /// empty magazine takes 2.3 s and adds the bolt sound; a partial one takes 1.9 s.
    /// </summary>
    private void Sarjor()
    {
        if (sarjorT > 0 || mermi >= 30 || olu) return;
        sarjorBos = mermi == 0;
        sarjorT = sarjorSure = sarjorBos ? 2.3f : 1.9f;
    }
    /// <summary>
    /// Lets per-frame timers trigger a sound exactly once: with eski 0.14 and yeni 0.19 the 0.16 s
    /// mark fires, and the next frame does not.
    /// </summary>
    private static bool Gecti(float a, float b, float t) { return a < t && b >= t; } // a < t <= b
    /// <summary>
    /// Spread as a radius in view units: hip fire while still gives 0.0022, full aim 0.0003; speed
    /// up to 7 m/s adds up to 0.0065 hip or 0.0015 aimed, being airborne adds 0.02, and bloom from
    /// recent shots is added last.
    /// </summary>
    private float Yayilma()
    {
        float n = nisanK;
        float y = Mathf.Lerp(0.0022f, 0.0003f, n) + Mathf.Clamp01(hizS / 7f) * Mathf.Lerp(0.0065f, 0.0015f, n);
        if (!yerde) y += 0.02f;
        return y + bloom;
    }

    void Update()
    {
        float dt = Mathf.Min(Time.deltaTime, 0.05f); // takılmada kamera/tepme sıçramasın
        if (!Sehir.I || !Sehir.I.basladi) return;
        var kb = Keyboard.current; var fare = Mouse.current;
        // fps here means input is accepted: the menu is closed and a keyboard exists.
        bool fps = !SArayuz.I.menuAcik && kb != null;
        dokunulmazT -= dt;
        tepki = Mathf.MoveTowards(tepki, 0f, dt * 8f);
        // The nav obstacle follows canli, so AI navigation avoids the player only while the player
        // is on the field.
        if (engel.enabled != canli) engel.enabled = canli;

        // While dead, only the respawn timer advances; Dogus runs after OLUM_SN seconds.
        if (olu) { oluT += dt; if (oluT >= OLUM_SN) Dogus(); return; }

        if (fps)
        {
            if (fare != null)
            {
                // Full aim reduces mouse sensitivity to 66%.
                var d = fare.delta.ReadValue() * (FARE * Hassasiyet * Mathf.Lerp(1f, 0.66f, nisanK));
                bakX += d.x;
                float dy = -d.y;
                // ateşten hemen sonra aşağı çekiş önce tepmeyi emer
                if (dy > 0f && rY > 0f && sonAt < 0.25f)
                {
                    // Example: rY 1.2, rYh 1.0 and a downward pull of 0.5 leave rY 0.7 and rYh
                    // 0.5, and the view pitch does not move.
                    float emilen = Mathf.Min(dy, Mathf.Min(rY, rYh));
                    rY -= emilen; rYh -= emilen; dy -= emilen;
                }
                bakY = Mathf.Clamp(bakY + dy, -80f, 80f);
                // Mouse speed per second, smoothed; GorunumKare uses it for weapon sway.
                if (dt > 0f) fareHiz = Vector2.Lerp(fareHiz, d / dt, 1f - Mathf.Exp(-dt * 14f));
            }
            if (kb.vKey.wasPressedThisFrame) KipDegis();
            if (kb.eKey.wasPressedThisFrame) Isinla();
            if (kb.qKey.wasPressedThisFrame) CatismayaGit();
            if (kb.rKey.wasPressedThisFrame) Sarjor();
        }
        // Without mouse input the sway speed eases to zero.
        if (!fps || fare == null) fareHiz = Vector2.Lerp(fareHiz, Vector2.zero, 1f - Mathf.Exp(-dt * 14f));

        // Free camera has no aiming, shooting or walking; Serbest moves the camera alone.
        if (kip == 2) { nisanda = false; nisanK = 0; Serbest(dt, fps ? kb : null); return; }

        bool ates = fps && fare != null && fare.leftButton.isPressed;
        // Aiming is cancelled while reloading; the aim sound plays on every change of nisanda.
        nisanda = fps && fare != null && fare.rightButton.isPressed && sarjorT <= 0;
        if (nisanda != nisanOnce) { nisanOnce = nisanda; Mek(kNisan, 0.3f); }
        // nisanK ramps between 0 and 1 in 0.17 s.
        nisanK = Mathf.MoveTowards(nisanK, nisanda ? 1f : 0f, dt / 0.17f);

        Vector3 hedef = Vector3.zero;
        // A nonzero testYon drives movement even when keyboard input is unavailable; keys are read
        // only when testYon is zero.
        if (fps || testYon != Vector2.zero)
        {
            float kxh = testYon.x, kyh = testYon.y;
            bool kosM = testKos;
            if (fps && testYon == Vector2.zero)
            {
                kxh = (kb.dKey.isPressed ? 1 : 0) - (kb.aKey.isPressed ? 1 : 0);
                kyh = (kb.wKey.isPressed ? 1 : 0) - (kb.sKey.isPressed ? 1 : 0);
                kosM = kb.leftShiftKey.isPressed;
            }
            // Counts as firing while the trigger is held with ammo or for 0.22 s after any shot,
            // which blocks sprint and forces the slow speed.
            bool ateslik = ates && mermi > 0 || sonAt < 0.22f;
            bool depar = kosM && kyh > 0 && !nisanda && !ateslik;
            hedef = Quaternion.Euler(0, bakX, 0) * new Vector3(kxh, 0, kyh);
            if (hedef.sqrMagnitude > 1f) hedef.Normalize();
            // Example: W alone gives S_KOS 4.9 m/s, W with Shift 7, A alone 4.4, S or aiming 1.8;
            // diagonal input is normalised first.
            hedef *= depar ? S_DEPAR : (nisanda || ateslik || kyh < 0 ? S_AGIR : kyh > 0 ? S_KOS : S_YAN);
        }
        // Slows at 17 m/s² and speeds up at 13 m/s² toward the target velocity.
        hiz = Vector3.MoveTowards(hiz, hedef, dt * (hedef.sqrMagnitude < hiz.sqrMagnitude ? 17f : 13f));
        // düşüş
        bool evvel = yerde;
        yerde = cc.isGrounded;
        // A landing faster than 4.5 m/s dips the camera: falling at 8 m/s gives inis 0.048, capped
        // at 0.05, and plays a step.
        if (yerde && !evvel && dusY < -4.5f) { inis = Mathf.Min(0.05f, -dusY * 0.006f); Adim(0.3f); }
        // On the ground, fall speed is held at -2 so the controller stays pressed to slopes and
        // steps.
        if (yerde && dusY < 0) dusY = -2f;
        if (fps && yerde && kb.spaceKey.wasPressedThisFrame) dusY = 5.6f;
        dusY -= 18f * dt;
        cc.Move((hiz + Vector3.up * dusY) * dt);
        var vel = cc.velocity; vel.y = 0;
        // Speed is taken from the controller's resulting velocity, so running into a wall lowers
        // hizS and with it the animation and spread.
        hizS = Mathf.Lerp(hizS, vel.magnitude, 1f - Mathf.Exp(-dt * 12f));
        transform.rotation = Quaternion.Euler(0, bakX, 0);

        // The step phase comes from the target state during a transition, so steps follow the new
        // gait at once.
        var inf = b.an.IsInTransition(0) ? b.an.GetNextAnimatorStateInfo(0) : b.an.GetCurrentAnimatorStateInfo(0);
        float faz = inf.normalizedTime * 2;
        float kat = faz - adimA;
        bool yuru = yerde && hizS > 0.7f && (durumH == H_yuru || durumH == H_kos || durumH == H_depar);
        // Each whole number of faz is one footstep, two per animation cycle. The step rate
        // estimate ignores jumps of half a phase or more, which come from loops and state changes,
        // and is capped at 4.6 per second.
        if (yuru && Mathf.Abs(kat) < 0.5f && dt > 0) { adimHz = Mathf.Lerp(adimHz, Mathf.Min(4.6f, Mathf.Abs(kat) / dt), 0.25f); if (Mathf.FloorToInt(faz) != Mathf.FloorToInt(adimA)) Adim(Mathf.Lerp(0.09f, 0.22f, hizS / S_DEPAR)); }
        else if (!yuru) adimHz = Mathf.MoveTowards(adimHz, 0, dt * 9);
        adimA = faz;
        adimF += dt * adimHz;
        // adimF is the running bob phase that first-person bob and weapon sway read.
        adimG = Mathf.MoveTowards(adimG, yerde ? Mathf.Clamp01(hizS / S_KOS) : 0, dt * 5); // yürüyüş sallantısının ağırlığı hıza göre
        // kosK tracks running above 5.9 m/s when not aiming; it widens the field of view and
        // lowers the weapon.
        kosK = Mathf.MoveTowards(kosK, (hizS > 5.9f && !nisanda) ? 1f : 0f, dt * 5);
        inis = Mathf.Lerp(inis, 0, 1 - Mathf.Exp(-dt * 9));

        // şarjör sesleri (~1.9 s dolu / 2.3 s boş)
        if (sarjorT > 0)
        {
            // Sounds are keyed to elapsed reload time: release at 0.16 s, insert at 56% and, after
            // an empty magazine, the bolt 0.52 s before the end.
            float eski = sarjorSure - sarjorT;
            sarjorT -= dt;
            float yeni = sarjorSure - sarjorT;
            if (Gecti(eski, yeni, 0.16f)) Mek(kCik, 0.62f);
            if (Gecti(eski, yeni, sarjorSure * 0.56f)) Mek(kTak, 0.7f);
            if (sarjorBos && Gecti(eski, yeni, sarjorSure - 0.52f)) Mek(kKur, 0.72f); // yalnızca boş şarjörde
            // The magazine refills only when the timer runs out, so a reload cut short by death
            // leaves mermi unchanged.
            if (sarjorT <= 0) mermi = 30;
        }
        sonAt += dt;
        // 0.3 s after the last shot the burst counter falls by 16 per second, so the next burst
        // starts its pattern again.
        if (sonAt > 0.3f) seri = Mathf.Max(0, seri - dt*16);
        // After 0.12 s without firing, the recoil targets ease to zero both proportionally and at
        // a minimum of 1.2 per second.
        if (sonAt > 0.12f) {
            float Z = 1f - Mathf.Exp(-dt*7);
            rYh = Mathf.MoveTowards(Mathf.Lerp(rYh, 0, Z), 0, dt*1.2f);
            rXh = Mathf.MoveTowards(Mathf.Lerp(rXh, 0, Z), 0, dt*1.2f);
        }
        float kYeni = 1 - Mathf.Exp(-dt * 22);
        // The applied recoil catches up with its target quickly, so each shot shows up over a few
        // frames.
        rY = Mathf.Lerp(rY, rYh, kYeni);
        rX = Mathf.Lerp(rX, rXh, kYeni);
        bloom = Mathf.MoveTowards(bloom, 0, dt*0.03f);
        yayilma = Yayilma();
        float kyeni = 1 - Mathf.Exp(-dt * 13f);
        vz = Mathf.Lerp(vz, 0, kyeni); vp = Mathf.Lerp(vp, 0, kyeni); vr = Mathf.Lerp(vr, 0, kyeni);
        atT -= dt;

        // The fire cooldown atT is also kept by Ates; an empty trigger pull clicks only on the
        // press frame and then starts a reload.
        if (ates && sarjorT <= 0 && atT <= 0)
        {
            if (mermi > 0) Ates();
            else { if (fare.leftButton.wasPressedThisFrame) Mek(kBos, 0.55f); Sarjor(); }
        }
        // Health regenerates at 16 per second once 1.2 s have passed since the last damage.
        if (Time.time - hasarT > 1.2f && can < canTam) can = Mathf.Min(canTam, can + dt * 16f);

        // Standing still while reloading uses the reload state; the order checks sprint above 6
        // m/s before run and walk.
        if (sarjorT > 0 && hizS < 0.5f) Oyna(H_sarjordur, 0.2f);
        else if (hizS > 6f) { Oyna(H_depar, 0.24f); b.an.SetFloat(P_hiz, Mathf.Clamp(hizS / V_DEPAR, 0.74f, 1f)); }
        else if (hedef.sqrMagnitude > 8.4f ? hizS > 0.7f : hizS > 3.4f) { Oyna(H_kos, 0.24f); b.an.SetFloat(P_hiz, Mathf.Clamp(hizS / V_KOS, 0.62f, 1.1f)); }
        else if (hizS > 0.25f) { Oyna(H_yuru, 0.24f); b.an.SetFloat(P_hiz, Mathf.Clamp(hizS / V_YURU, 0.8f, 2.1f) * (geri?-1:1)); }
        else Oyna(H_dur, 0.26f);
        // The upper-body layer fades in over about 1/6 s while moving.
        ustK = Mathf.MoveTowards(ustK, (durumH == H_kos || durumH == H_yuru || durumH == H_depar) ? 1f : 0f, dt * 6); // silah üst katmanı
        if (b.an.layerCount > 1) b.an.SetLayerWeight(1, ustK);
        float saldi = 0f;   // gövdenin hareket yönüne dönüşü; geri yürürken ters
        // saldi turns the lower body toward the movement direction, up to ±55°, measured from
        // behind when backing up.
        if (hizS > 0.6f && hiz.sqrMagnitude > 0.2f) {
            Vector3 yrl = transform.InverseTransformDirection(hiz);
            float yaw = Mathf.Atan2(yrl.x, yrl.z) * Mathf.Rad2Deg;
            // Hysteresis: backward starts past 105° off the view and ends below 75°, so a
            // near-sideways move does not flicker.
            if (geri ? (Mathf.Abs(yaw) < 75) : (Mathf.Abs(yaw) > 105)) geri = !geri;
            saldi = Mathf.Clamp(geri ? Mathf.DeltaAngle(180, yaw) : yaw, -55, 55);
        } else if (hizS < 0.3f) geri = false;
        govYaw = Mathf.LerpAngle(govYaw, saldi, 1f - Mathf.Exp(-dt * 9));
        // The model faces 180° plus the smoothed body turn; LateUpdate turns the spine back so the
        // chest keeps facing the aim.
        if (b.model && !olu) b.model.localRotation = Quaternion.Euler(0, 180 + govYaw, 0);

        // silah tepmesi
        b.silahT.localPosition = new Vector3(0,  -tepki * 0.03f, 0);
        b.silahT.localRotation = Quaternion.identity;
    }
    /// <summary>
    /// Free-flying camera: WASD moves in the view plane, Space and Ctrl move up and down, and Shift
    /// raises the speed from 11 to 28 m/s.
    /// </summary>
    private void Serbest(float dt, Keyboard kb)
    {
        if (kb == null) return;
        var g = new Vector3((kb.dKey.isPressed ? 1 : 0) - (kb.aKey.isPressed ? 1 : 0), (kb.spaceKey.isPressed ? 1 : 0) - (kb.leftCtrlKey.isPressed ? 1 : 0),
            (kb.wKey.isPressed ? 1 : 0) - (kb.sKey.isPressed ? 1 : 0));
        var e = kamT.eulerAngles;
        float pitch = Mathf.DeltaAngle(0f, e.x), yaw = e.y;
        var fare = Mouse.current;
        if (fare != null) { var d = fare.delta.ReadValue() * (FARE * Hassasiyet); yaw += d.x; pitch = Mathf.Clamp(pitch - d.y, -85f, 85f); }
        kamT.rotation = Quaternion.Euler(pitch, yaw, 0f);
        var p = kamT.position + kamT.rotation * new Vector3(g.x, 0, g.z) * (dt * (kb.leftShiftKey.isPressed ? 28f : 11f)) + Vector3.up * g.y * dt * 9f;
        var bb = SehirDunya.alan;
        // The camera stays within 30 m around SehirDunya.alan and between 1.2 and 90 m height.
        p.x = Mathf.Clamp(p.x, bb.min.x - 30, bb.max.x + 30); p.z = Mathf.Clamp(p.z, bb.min.z - 30, bb.max.z + 30);
        p.y = Mathf.Clamp(p.y, 1.2f, 90f);
        kamT.position = p;
    }

    /// <summary>Çatışma/patlama sarsıntısı — uzaklıkla karesel azalır.</summary>
    public void Sars(Vector3 p, float g)
    {
        // Strength falls with the square of the distance: g = 1 at 45 m gives 0.25, and at 90 m or
        // more gives nothing; the strongest recent shake is kept, capped at 1.2.
        float d = 1f - Mathf.Clamp01((p - kamT.position).magnitude / 90f);
        sarsG = Mathf.Min(1.2f, Mathf.Max(sarsG, g * d * d));
    }

    /// <summary>
    /// Runs after the Animator has posed the bones, so the hip and spine changes below take effect
    /// for this frame.
    /// </summary>
    void LateUpdate()
    {
        if (!Sehir.I || !Sehir.I.basladi) return;
        float dt = Time.deltaTime;
        if (olu) // ölü kamera gövdeye bakar
        {
            // While dead the camera eases to oluKam and looks at the hips, or a point 1 m above
            // the feet when there is no hip bone.
            var baş = b.kalca ? b.kalca.position : transform.position + Vector3.up;
            kamT.position = Vector3.Lerp(kamT.position, oluKam, 1f-Mathf.Exp(-dt*3));
            kamT.rotation = Quaternion.Slerp(kamT.rotation, Quaternion.LookRotation(baş-kamT.position), 1f-Mathf.Exp(-dt*4));
            return;
        }
        // havada uçuşan toz zerreleri
        zerreT -= dt; if (zerreT <= 0f)
        {
            // Every 0.06 s one dust mote spawns in a box in front of the camera.
            zerreT = 0.06f; var f = kamT.forward;
            Efekt.I.Zerre(kamT.position + f*Random.Range(1.5f, 8f) + kamT.right*Random.Range(-3.2f,3.2f) + kamT.up*Random.Range(-1.6f,2.6f), new Vector3(0.22f,0.04f,0.1f), Random.Range(0.012f,0.028f), Random.Range(2.5f,5f), new Color(1,0.88f,0.66f,0.22f));
        }
        // Free camera was already placed by Serbest in Update.
        if (kip == 2) return;
        float n = Mathf.SmoothStep(0f, 1f, nisanK);
        // Recoil lifts the pitch by rY and shifts the yaw by rX, clamped to ±86°.
        Quaternion rot = Quaternion.Euler(Mathf.Clamp(bakY - rY, -86f, 86f), bakX + rX, 0f);
        // Shake decays by 1.6 per second and adds Perlin-noise pitch and yaw of up to 1.2 degrees
        // times its strength.
        if (sarsG > 0.001f) { sarsG = Mathf.MoveTowards(sarsG, 0f, dt * 1.6f); float z = Time.time * 31f; rot *= Quaternion.Euler((Mathf.PerlinNoise(z, 1) - 0.5f) * 2.4f * sarsG, (Mathf.PerlinNoise(1, z) - 0.5f) * 2.4f * sarsG, 0); }
        // koşarken kalça sallantısını yumuşat
        if (b.an.enabled && b.kalca)
        {
            // While running on the ground, the hip height is replaced partly (up to 72%) by a
            // slowly following value, which damps the hip bounce.
            float h = b.kalca.position.y - transform.position.y;
            kalcaK = Mathf.MoveTowards(kalcaK, (hizS > 2.5f && yerde) ? 1f : 0f, dt * 4);
            if (kalcaK < 0.01f) kalcaY = h;
            else { kalcaY = Mathf.Lerp(kalcaY, h, 1 - Mathf.Exp(-dt * 3)); b.kalca.position += Vector3.up * ((kalcaY - h) * 0.72f * kalcaK); }
        }
        // gövde dönüşünü bel kemikleriyle geri al
        if (b.an.enabled && Mathf.Abs(govYaw) > 0.1f)
        {
            // The two spine bones undo 45% and 55% of the body turn, 100% together.
            b.bel1.rotation = Quaternion.AngleAxis(-govYaw * 0.45f, Vector3.up) * b.bel1.rotation;
            b.bel2.rotation = Quaternion.AngleAxis(-govYaw * 0.55f, Vector3.up) * b.bel2.rotation;
        }
        if (kip == 0)
        {
            // First-person bob: up to 4 mm, 8 mm when running, cut by 70% at full aim.
            float kos = Mathf.Abs(Mathf.Sin(adimF * Mathf.PI)) * adimG * (1f - 0.7f * n) * Mathf.Lerp(0.004f, 0.008f, kosK);
            kamT.SetPositionAndRotation(transform.position + Vector3.up * (1.62f - inis - kos) + Quaternion.Euler(0, bakX, 0) * Vector3.forward * 0.06f, rot);
            // Field of view goes from 66 at the hip to 46 aimed, plus 3.5 while running, minus a
            // short kick per shot; for example 66 - 0.7 = 65.3 right after a hip shot.
            kam.fieldOfView = Mathf.Lerp(66f, 46f, n) + kosK*3.5f - tepki * Mathf.Lerp(0.7f, 0.35f, n);
            GorunumKare(dt, n);
            return;
        }
        var mil = transform.position + Vector3.up * 1.62f;
        float u = OmuzUz(mil, rot, omuz, n, out _, out float tam);
        // When the current shoulder is blocked and the other side gives at least 0.8 m more room,
        // the camera swaps sides, at most once per 0.7 s.
        if (u < tam - 0.01f && Time.time > omuzT && OmuzUz(mil, rot, -omuz, n, out _, out _) > u + 0.8f) { omuz = -omuz; omuzT = Time.time + 0.7f; }
        omuzS = Mathf.MoveTowards(omuzS, omuz, dt * 5);
        float sonuc = OmuzUz(mil, rot, omuzS, n, out Vector3 yon, out _);
        // The distance shortens at once when a wall gets closer and grows back at 5 m/s.
        kamU = sonuc < kamU ? sonuc : Mathf.MoveTowards(kamU, sonuc, dt * 5);
        kamT.SetPositionAndRotation(mil + yon * kamU, rot);
        kam.fieldOfView = Mathf.Lerp(58f, 40f, n) + kosK*3f - tepki * 0.4f;
        // Below 5.6 m/s the upper spine bends toward the view pitch, limited to -40…30 degrees
        // before the 0.8 scale.
        if (b.an.enabled && hizS < 5.6f) { egS = Mathf.Lerp(egS, Mathf.Clamp(bakY, -40f, 30f) * 0.8f, 1f - Mathf.Exp(-dt * 12f)); b.bel2.rotation = Quaternion.AngleAxis(egS, transform.right) * b.bel2.rotation; }
    }
    /// <summary>Omuz üstü kameranın uzaklığı; duvara çarparsa kısalır.</summary>
    float OmuzUz(Vector3 mil, Quaternion rot, float yan, float nk, out Vector3 yon, out float tam)
    {
        // Offset blends from 3.1 m behind and 0.62 m to the side at the hip to 1.75 m and 0.56 m
        // aimed; yan flips the side.
        var uzak = rot * Vector3.Lerp(new Vector3(0.62f * yan, 0.12f, -3.1f), new Vector3(0.56f * yan, 0.16f, -1.75f), nk);
        float u = uzak.magnitude; tam = u; yon = uzak / u;
        // The sphere cast from the pivot stops 5 cm before a hit, never closer than 0.35 m; tam
        // returns the free length for comparison.
        if (Physics.SphereCast(mil, 0.22f, yon, out var ray, u, 1)) u = Mathf.Max(0.35f, ray.distance - 0.05f);
        return u;
    }
    /// <summary>Birinci şahıs silah görünümünün salınımı, yürüyüşü, koşusu, şarjörü ve tepmesi.</summary>
    void GorunumKare(float dt, float nk)
    {
        float sure = Time.time;
        float sa = 1f - Mathf.Exp(-dt * 10f);
        // Mouse speed tilts and shifts the weapon against the turn, up to 1.3 degrees; the effect
        // drops to 25% at full aim.
        salX = Mathf.Lerp(salX, Mathf.Clamp(-fareHiz.x * 0.006f, -1.3f, 1.3f), sa);
        salY = Mathf.Lerp(salY, Mathf.Clamp(fareHiz.y * 0.006f, -1.3f, 1.3f), sa);
        Vector3 p = Vector3.Lerp(KALCA, nisanYer, nk);
        Vector3 ac = Vector3.zero;
        float etki = 1f - 0.75f * nk;
        ac += new Vector3(salY, salX, salX * 0.5f) * etki;
        p  += new Vector3(salX * 0.0012f, -salY * 0.0012f, 0f) * etki;
        // Slow idle breathing on two frequencies, reduced by 60% at full aim.
        p  += new Vector3(Mathf.Sin(sure * 1.1f) * 0.0012f, Mathf.Sin(sure * 1.9f) * 0.0016f, 0f) * (1f - 0.6f * nk);
        ac.x += Mathf.Sin(sure * 1.9f) * 0.22f * (1f - 0.6f * nk);
        float yg = adimG * (1f - 0.82f * nk);
        float faz = adimF * Mathf.PI;
        // Walking adds side sway and a dip that peaks twice per cycle, weighted by adimG.
        p  += new Vector3(Mathf.Cos(faz) * 0.004f, 0.0025f - Mathf.Abs(Mathf.Sin(faz)) * 0.005f, 0f) * yg;
        ac.z += Mathf.Cos(faz) * 0.45f * yg;
        // Running lowers, pulls back and turns the weapon aside by kosK.
        p  += new Vector3(-0.04f, -0.04f, -0.03f) * kosK;
        ac += new Vector3(5f, -24f, 6f) * kosK;
        if (sarjorT > 0)                                      // şarjör değişirken silah aşağı yatar
        {
            // a ramps up over the first 0.28 s and d down over the last 0.32 s of the reload;
            // their minimum tilts the weapon down in between.
            float a = Mathf.SmoothStep(0f, 1f, (sarjorSure - sarjorT) / 0.28f);
            float d = Mathf.SmoothStep(0f, 1f, sarjorT / 0.32f);
            float tt = Mathf.Min(a, d);
            p  += new Vector3(0f, -0.1f, -0.03f) * tt;
            ac += new Vector3(-14f, 8f, -24f) * tt;
        }
        // Shot kicks and the landing dip go last, on top of the pose.
        p.z -= vz;
        p.y -= inis * 0.6f;
        ac.x -= vp; ac.z += vr;

        gorunum.localPosition = p;
        gorunum.localRotation = Quaternion.Euler(ac);
    }

    private void Adim(float guc)
    {
        // Plays a random step clip, skipping a slot whose clip failed to load.
        var k = kAdim[Random.Range(0, kAdim.Length)];
        if (k) mek.PlayOneShot(k, guc);
    }
    /// <summary>
    /// First-person uses the view muzzle; the other modes use a point on the body-held weapon, with
    /// offsets matching the model or the fallback.
    /// </summary>
    Vector3 Namlu() { return kip == 0 ? gNamlu.position : b.silahT.TransformPoint(tufekMesh ? new Vector3(0f, 0.61f, 0.05f) : new Vector3(0f, 0.66f, 0.055f)); }
    void Ates()
    {
        bool birinci = kip == 0;
        // Adds 0.1 s per shot, ten shots per second, while letting at most 0.03 s of a late frame
        // carry over: atT -0.02 becomes 0.08.
        float n = nisanK; atT = Mathf.Max(atT, -0.03f) + 0.1f; mermi--; tepki = 1f; sonAt = 0f;
        // The spread offset is applied in camera space, perpendicular to the view, before
        // normalising.
        var nisanSac = Random.insideUnitCircle * yayilma;
        var ray = kamT.rotation * new Vector3(nisanSac.x, nisanSac.y, 1f).normalized;
        // In the shoulder camera the ray starts from the camera moved forward to the player's
        // depth, so objects between camera and player are not hit.
        Vector3 s = kamT.position + (kip == 0 ? Vector3.zero : kamT.forward * Mathf.Max(0, Vector3.Dot(Govde - kamT.position, kamT.forward)));
        var no = s + ray * 300f;
        if (Physics.Raycast(s, ray, out var h, 300f, 513))
        {
            no = h.point;
            var asker = h.collider.GetComponent<SAsker>();
            if (asker)
            {
                // Only a living enemy soldier takes damage, 2.2 per hit, and the interface is told
                // whether the hit killed.
                if (asker.takim != takim && asker.canli) { asker.Hasar(2.2f, transform.position, false); SArayuz.I.Vurus(!asker.canli); }
                Efekt.I.Isabet(h.point, h.normal);
            }
            else if (h.normal.y > 0.6f) Efekt.I.ZeminIsabet(h.point);
            else { Efekt.I.Isabet(h.point + h.normal * 0.05f, h.normal); if (Random.value < 0.35f) Efekt.I.Kivilcim(h.point, h.normal); }
        }
        var nam = Namlu(); var yon = (no - nam).normalized;
        Efekt.I.Namlu(nam, yon, birinci ? Mathf.Lerp(0.85f, 0.42f, n) : 1f);
        // The screenshot is taken on one shot only; the path is cleared afterwards.
        if (testKare != null) { ScreenCapture.CaptureScreenshot(testKare); testKare = null; }
        Efekt.I.Iz(nam, no, 1f);
        Efekt.I.Parla(nam + yon * 0.25f, 0.05f, 5.5f, 2.4f);
        // Casings come from the view ejection point in first person, otherwise from the body-held
        // weapon.
        if (birinci) KovanAt(gKovan.position, kamT.right, kamT.up, kamT.forward);
        else KovanAt(b.silahT.TransformPoint(new Vector3(-0.02f, 0.156f, 0.07f)), transform.right, Vector3.up, transform.forward);

        var k = klip[Random.Range(0, klip.Length)];
        // Slight random pitch on each shot varies the repeats.
        if (k) { ses.pitch = Random.Range(0.985f, 1.015f); ses.PlayOneShot(k, 0.62f); }

        // Recoil pattern by burst index: the first shot lifts 0.55, shots 1–8 lift 0.4, later ones
        // 0.13; from the fourth shot sideways recoil follows a sine whose direction is chosen at
        // random at burst start.
        int sira = (int)seri;
        if (sira == 0) desen = Random.value < 0.5f ? 0 : Mathf.PI; // desenin yönü seri başında rastgele
        float dikey = sira < 1 ? 0.55f : sira < 9 ? 0.4f : 0.13f;
        float yatay = sira < 3 ? Random.Range(-0.06f, 0.06f) : Mathf.Sin((sira - 3) * 0.52f + desen) * 0.2f + Random.Range(-0.05f, 0.05f);
        // Aiming scales recoil to 70%, moving above 2.5 m/s adds 15%, and third person uses 80%;
        // the targets are capped at 5.5 up and ±2 sideways.
        float nm = Mathf.Lerp(1f, 0.7f, n) * (hizS > 2.5f ? 1.15f : 1f) * (birinci ? 1f : 0.8f);
        rYh = Mathf.Min(5.5f, rYh + dikey * nm);
        rXh = Mathf.Clamp(rXh + yatay * nm, -2f, 2f);
        seri = sira + 1;
        // Bloom adds 0.0007 per hip shot or 0.00015 aimed, capped at 0.0055.
        bloom = Mathf.Min(0.0055f, bloom + Mathf.Lerp(0.0007f, 0.00015f, n));
        vz = Mathf.Min(0.055f, vz + Mathf.Lerp(0.024f, 0.011f, n));
        vp = Mathf.Min(4, vp + Mathf.Lerp(1.5f, 0.22f, n));
        vr += Random.Range(-0.8f, 0.8f) * Mathf.Lerp(1f, 0.4f, n);

        Sehir.I.AtesBildir(transform.position, takim);
        // The shot that empties the magazine starts a reload right away.
        if (mermi == 0) Sarjor();
    }
    public override void Hasar(float h, Vector3 kaynak, bool patlama)
    {
        // Ignores hits while not on the field, while dead or during immunity, the last unless
        // testOlum.
        if (!canli || olu) return;
        if (dokunulmazT > 0f && !testOlum) return;
        if (!testOlum)
        {
            // Outside testOlum damage is cut to 5%, 10% for explosions, and health never falls
            // below 12% of canTam. With canTam 42 the floor is 5.04, so can 5.3 hit for 0.5 loses
            // only 0.26; the death branch is reached only with testOlum.
            h = Mathf.Min(h, canTam) * (patlama ? 0.1f : 0.05f);
            if (!(can - h >= canTam * 0.12f)) h = Mathf.Max(0, can - canTam * 0.12f);
        }
        can -= h;
        if (!testOlum && !(can > 0)) can = canTam * 0.12f;
        hasarT = Time.time;
        SArayuz.I.Hasar();
        if (can > 0) return;
        can = 0f;
        // On death all aim, recoil and reload state is cleared and the controller is turned off so
        // the body stays put.
        canli = false; olu = true; oluT = 0f; sarjorT = 0f; nisanda = false; nisanK = 0; rY = rYh = rX = rXh = 0f; seri = 0; bloom = 0f;
        Sehir.I.Oldu(this);
        cc.enabled = false;
        Gorunur(true, false);
        // Push direction is away from the damage source on the ground plane, or backward when the
        // source is at the feet.
        var itme = transform.position - kaynak; itme.y = 0;
        itme = itme.sqrMagnitude > 0.01f ? itme.normalized : -transform.forward;
        // If Bez.Ac succeeds durumH is set directly, otherwise the death animation plays.
        if (Bez.Ac(this, b.an, b.kalca, b.silahT, hiz * 0.6f, itme * 1.8f + Vector3.up * 0.3f, false)) durumH = H_ol;
        else Oyna(H_ol, 0.12f);
        var bas = transform.position + Vector3.up * 1.2f;
        // The death camera sits up and back over the right side, 4.6 m away or closer when
        // blocked, but not under 0.8 m.
        var ray = (Quaternion.Euler(0, bakX, 0) * new Vector3(0.5f, 0.75f, -1f)).normalized;
        float u = 4.6f;
        if (Physics.SphereCast(bas, 0.3f, ray, out var rh, u, 1)) u = Mathf.Max(0.8f, rh.distance - 0.1f);
        oluKam = bas + ray * u;
    }
    void Dogus()
    {
        // Restores the body, position, health and ammo, leaves free camera for the shoulder view,
        // rejoins the team list and grants 3 s of immunity.
        olu = false; oluT = 0f;
        Bez.Kapat(this, b.silahT, b.kemik);
        b.an.enabled = true; b.an.Rebind(); durumH = 0;
        Yerles(); can = canTam; mermi = 30;
        if (kip == 2) kip = 1;
        canli = true; if (!Sehir.I.canli[takim].Contains(this)) Sehir.I.canli[takim].Add(this); dokunulmazT = 3f;
        Gorunur(kip == 1, kip == 0);
        SArayuz.I.KipGoster();
    }

    // --- otomatik akış modu ---
    public void TestSerbest(Vector3 p, float egim, float sapma)
    {
        // Places the camera directly, only in free camera mode.
        if (kip != 2) return;
        kamT.position = p; kamT.rotation = Quaternion.Euler(egim, sapma, 0);
    }
    /// <summary>Görüşteki en yakın düşmana anında nişan alır.</summary>
    public bool TestNisan()
    {
        // Picks the nearest enemy within 90 m with a clear line from eye height and turns the view
        // to it at once.
        Birim h = null; float en = 90f * 90f;
        var k = transform.position + Vector3.up * 1.62f;
        foreach (var d in Sehir.I.canli[1 - takim])
        {
            float dd = (d.transform.position - transform.position).sqrMagnitude;
            if (dd < en && !Physics.Linecast(k, d.Govde, 1)) { en = dd; h = d; }
        }
        if (h == null) return false;
        var v = h.Govde - (kip == 0 ? k : kamT.position);
        // Pitch is negated because a positive bakY looks down.
        bakX = Mathf.Atan2(v.x, v.z) * Mathf.Rad2Deg; bakY = -Mathf.Atan2(v.y, new Vector2(v.x, v.z).magnitude) * Mathf.Rad2Deg;
        return true;
    }
    /// <summary>En yakın düşmana yumuşakça döner; mevcut hedefe öncelik verir ve tepmeyi kısmen telafi eder.</summary>
    public void TestNisanYumusak(float dt)
    {
        Birim h = null; float en = 80f * 80f;
        var k = transform.position + Vector3.up * 1.62f;
        foreach (var d in Sehir.I.canli[1 - takim])
        {
            float dd = (d.transform.position - transform.position).sqrMagnitude;
            // The current target's squared distance is scaled by 0.45, about 67% of its distance,
            // so a slightly closer enemy does not take over.
            if (d == testHedef) dd *= 0.45f;
            if (dd < en && !Physics.Linecast(k, d.Govde, 1)) { en = dd; h = d; }
        }
        testHedef = h;
        if (h == null) return;
        var v = h.Govde - (kip == 0 ? k : kamT.position);
        float yaw = Mathf.Atan2(v.x, v.z) * Mathf.Rad2Deg;
        float pitch = -Mathf.Atan2(v.y, new Vector2(v.x, v.z).magnitude) * Mathf.Rad2Deg;
        float z = 1f - Mathf.Exp(-dt * 5.5f);
        // Adding 60% of rY to the pitch aims lower while recoil lifts the view.
        bakX = Mathf.LerpAngle(bakX, yaw, z); bakY = Mathf.Lerp(bakY, pitch + rY * 0.6f, z);
    }
    /// <summary>
    /// Moves the player and stops it.
    /// </summary>
    public void TestYer(Vector3 p) { Git(p); hiz = Vector3.zero; }
    /// <summary>
    /// Recoil targets, burst count and spread (×1000) as text with invariant number formatting.
    /// </summary>
    public string TestTepme() { var c = CultureInfo.InvariantCulture; return "rY " + rYh.ToString("0.0", c)+" rX "+rXh.ToString("0.0", c)+" seri "+((int)seri)+" yay "+(yayilma*1000).ToString("0.0",c); }
}
