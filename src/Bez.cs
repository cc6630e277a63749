/*
 * Turns a dying character into a physics ragdoll. It adds a Rigidbody, a collider and, except for
 * the root part, a CharacterJoint to named bones found under the hip, gives them starting
 * velocities and lets a held weapon fall loose. Update watches the body and calls Donsun, which
 * strips the physics when the body stops, falls through the ground, tears apart or times out. A
 * static list caps the number of open bodies at enCok. Kapat and Dondur undo everything for a
 * character being reused.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ölen insansı düşmanın kemiklerine geçici rigidbody, collider ve eklem ekleyerek bedeni ve
/// silahını fizikle düşürür; beden durunca, koparsa ya da süre dolunca fizik sökülür.
/// </summary>
public class Bez : MonoBehaviour
{
    /// <summary>
    /// Bodies whose physics is currently open. Entries are removed in Donsun and OnDestroy.
    /// </summary>
    static readonly List<Bez> etkin = new List<Bez>();

    /// <summary>
    /// Returns true only when the ragdoll was built. Without an explosion, about 22% of deaths are
    /// skipped.
    /// </summary>
    public static bool Ac(Component a, Animator an, Transform kalca, Transform silah, Vector3 hiz, Vector3 itki, bool patlama)
    {
        if (!kalca) return false;
        // Patlama dışındaki ölümlerin bir kısmında beden fizikle düşürülmez.
        if (!patlama && Random.value < 0.22f) return false;
        var b = a.GetComponent<Bez>();
        if (!b) b = a.gameObject.AddComponent<Bez>();
        // p is non-empty only while physics parts are attached.
        if (b.p.Count > 0) return false;                         // beden zaten açık; tekrar kurma
        if (etkin.Count >= enCok) return false;                  // aynı anda en fazla enCok beden
        // The animator is turned off before bodies are added so it does not drive the bones. It is
        // turned back on if building fails.
        an.enabled = false;
        b.Kur(kalca);
        // Eleven bones are tried; with fewer than 8 found, everything added is removed again.
        if (b.p.Count < 8) { b.Sok(); an.enabled = true; return false; }

        b.acik = true; b.t = 0; b.enabled = true;
        etkin.Add(b);
        for (int i = 0; i < b.p.Count; i++)
        {
            // The upper spine gets the full push, the pelvis 0.85 and the other parts 0.75. For
            // example, with zero hiz and itki (0,0,10), the speeds are 10, 8.5 and 7.5.
            b.p[i].r.linearVelocity = hiz + itki * (b.p[i].t.name == "spine_02" ? 1f : (b.p[i].t.name == "pelvis" ? 0.85f : 0.75f));
            b.p[i].r.angularVelocity = Random.insideUnitSphere * (patlama ? 2.5f : 0.8f);
        }
        if (silah)
        {
            // The weapon's Rigidbody and collider are created once and reused on later deaths.
            if (!b.silahR)
            {
                b.silahR = silah.gameObject.AddComponent<Rigidbody>();
                b.silahR.mass = 3f; b.silahR.maxLinearVelocity = 12f;
                b.silahC = silah.gameObject.AddComponent<BoxCollider>();
                b.silahC.size = new Vector3(0.05f, 0.8f, 0.16f);
                b.silahC.center = new Vector3(0, 0.2f, 0.02f);
                silah.gameObject.layer = KATMAN;
            }
            // Keeps the weapon's world pose while changing its parent.
            silah.SetParent(a.transform, true);                  // silah kemikten ayrılıp düşmanın köküne geçer
            b.silahC.enabled = true;
            // Half of the push plus one unit per second upward.
            b.silahR.isKinematic = false; b.silahR.linearVelocity = hiz + itki * 0.5f + Vector3.up;
            b.silahR.angularVelocity = Random.insideUnitSphere * 4f;
        }
        return true;
    }

    private Rigidbody silahR;
    private BoxCollider silahC;

    /// <summary>Hızlıca yeniden canlandırılan düşmanın önceki ölü bedeni kalmasın.</summary>
    public static void Dondur(Component a)
    {
        var b = a.GetComponent<Bez>();
        // Donsun does nothing unless the body is open.
        if (b) b.Donsun();
    }

    public static void Kapat(Asker a)
    {
        Kapat(a, a.Silah, a.SilahKemik);
    }

    /// <summary>Bedenin fiziğini kapatır, gizlenen görüntüyü geri açar ve silahı kemiğine geri takar.</summary>
    public static void Kapat(Component a, Transform silah, Transform silahKemik)
    {
        var b = a.GetComponent<Bez>();
        if (b)
        {
            b.Donsun();
            // Includes inactive renderers, so the hiding done in Update is undone.
            foreach (var r in a.GetComponentsInChildren<SkinnedMeshRenderer>(true)) r.enabled = true;
            // Snaps the weapon back onto the bone with no local offset.
            if (silah && silahKemik) { silah.SetParent(silahKemik, false); silah.localPosition = Vector3.zero; silah.localRotation = Quaternion.identity; }
        }
    }

    /// <summary>Beden zeminin altına düşer, koparsa ya da durursa fiziği kapatır.</summary>
    void Update()
    {
        // Seconds since Ac opened the body.
        t += Time.deltaTime;
        if (p.Count == 0)
        {
            Donsun();
            return;
        }
        // Zeminin altına düşen ya da parçaları birbirinden kopan beden gizlenir.
        Vector3 g = p[0].t.position;
        // Collapse test on the first found part (the pelvis when present): a NaN position, the
        // third part more than 1.6 m away, or more than 1 m below the terrain height from Dunya.H.
        bool dusme = float.IsNaN(g.x) || (p.Count > 2 && (p[2].t.position - g).sqrMagnitude > 1.6f * 1.6f) || g.y < Dunya.H(g.x, g.z) - 1f;
        // Renderers hidden here stay hidden until Kapat.
        if (dusme) { Donsun(); foreach (var r in GetComponentsInChildren<SkinnedMeshRenderer>()) r.enabled = false; }
        else if (t > 5.5f || (t > 2.2f && p[0].r && p[0].r.linearVelocity.sqrMagnitude < 0.02f && p[1].r && p[1].r.linearVelocity.sqrMagnitude < 0.02f)) Donsun();
    }

    /// <summary>
    /// Makes Donsun run its cleanup once per opening.
    /// </summary>
    private bool acik;
    private float t;

    void OnDestroy() { etkin.Remove(this); }

    // ---- kurulum ----
    class Parca { public Transform t; public Rigidbody r; public Collider c; public CharacterJoint j; }
    readonly List<Parca> p = new List<Parca>();

    public static int KATMAN = 8;   // fizik parçalarının katmanı
    public static int enCok = 30;
    /// <summary>
    /// One physics material shared by all parts, created on first use. High friction with the
    /// Maximum combine and zero bounce make bodies settle.
    /// </summary>
    static PhysicsMaterial mal;

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    struct KurBilgi { public Transform kalca; public Bez sahip; }

    /// <summary>
    /// Depth-first search by exact name, starting with k itself; the first match in child order
    /// wins.
    /// </summary>
    static Transform Bul(Transform k, string ad)
    {
        if (k.name == ad) return k;
        for (int i = 0; i < k.childCount; i++) { var d = Bul(k.GetChild(i), ad); if (d) return d; }
        return null;
    }

    void Kur(Transform kalca)
    {
        KurBilgi a;
        a.kalca = kalca;
        a.sahip = this;
        if (!mal) mal = new PhysicsMaterial() { dynamicFriction = 0.9f, staticFriction = 1f, bounciness = 0f, frictionCombine = PhysicsMaterialCombine.Maximum };

        p.Clear();
        // Parents must be added before their children, because ParcaEkle looks up the joint parent
        // among parts already in p.
        ParcaEkle("pelvis", "spine_01", 0.14f, 14f, null, 0, 0, false, ref a);
        ParcaEkle("spine_02", "neck_01", 0.15f, 18f, "pelvis", 26, 16, false, ref a);
        ParcaEkle("Head", null, 0.12f, 5f, "spine_02", 32, 25, true, ref a);
        foreach (string y in new[] { "_l", "_r" })
        {
            ParcaEkle("upperarm" + y, "lowerarm" + y, 0.05f, 3f, "spine_02", 68, 35, false, ref a);
            ParcaEkle("lowerarm" + y, "hand" + y, 0.045f, 2.2f, "upperarm" + y, 45, 20, false, ref a);
            ParcaEkle("thigh" + y, "calf" + y, 0.075f, 8f, "pelvis", 45, 20, false, ref a);
            ParcaEkle("calf" + y, "foot" + y, 0.06f, 5f, "thigh" + y, 38, 8f, false, ref a);
        }
    }

    /// <summary>Kemiğe rigidbody ve collider ekler; üst parçası varsa ona eklemle bağlar.</summary>
    void ParcaEkle(string ad, string uc, float yar, float kutle, string bag, float aci, float burgu, bool kure, ref KurBilgi a)
    {
        // Only bones under the hip are searched; a missing bone is silently skipped.
        Transform t = Bul(a.kalca, ad);
        if (!t) return;
        GameObject o = t.gameObject;
        o.layer = KATMAN;
        var r = o.AddComponent<Rigidbody>();
        r.mass = kutle;
        r.linearDamping = 0.08f;
        r.angularDamping = 0.9f;
        r.interpolation = RigidbodyInterpolation.Interpolate;
        r.maxAngularVelocity = 9f;
        r.maxLinearVelocity = 13f;
        // iç içe geçen parçalar birbirini sert itmesin
        r.maxDepenetrationVelocity = 1.5f;
        r.solverIterations = 14;
        r.solverVelocityIterations = 4;

        Collider c;
        Vector3 son = Vector3.up * 0.25f;
        // son is the end bone's position in this bone's local space, or 0.25 up when no end bone
        // is found.
        if (uc != null) { Transform u2 = Bul(t, uc); if (u2) son = t.InverseTransformPoint(u2.position); }
        if (kure)
        {
            var s = o.AddComponent<SphereCollider>();
            s.radius = yar;
            s.center = new Vector3(0, 0.1f, 0);
            c = s;
        }
        else
        {
            var cap = o.AddComponent<CapsuleCollider>();
            cap.radius = yar;
            // The capsule lies along the axis of son's largest component. For example, (0.02, 0.4,
            // 0.05) selects y (1), and the height is the length plus 0.9 times the radius.
            int d = Mathf.Abs(son.x) > Mathf.Abs(son.y) ? (Mathf.Abs(son.x) > Mathf.Abs(son.z) ? 0 : 2)
                : (Mathf.Abs(son.y) > Mathf.Abs(son.z) ? 1 : 2);
            cap.direction = d;
            cap.height = son.magnitude + yar * 0.9f;
            cap.center = son * 0.5f;
            c = cap;
        }
        c.sharedMaterial = mal;

        var pp = new Parca { t = t, r = r, c = c };
        if (bag != null)
        {
            // If the named parent part is missing, this part becomes a free body with no joint.
            Parca b = p.Find(k => k.t.name == bag);
            if (b != null)
            {
                var j = o.AddComponent<CharacterJoint>();
                j.connectedBody = b.r;
                j.enablePreprocessing = false;
                j.enableProjection = true; j.projectionDistance = 0.03f; j.projectionAngle = 15f;
                j.axis = Vector3.up; j.swingAxis = Vector3.right;
                // burgu sınırı iki yöne simetrik
                var lo = j.lowTwistLimit; lo.limit = -burgu; j.lowTwistLimit = lo;
                var hi = j.highTwistLimit; hi.limit = burgu; j.highTwistLimit = hi;
                // Both swing limits use aci. For an upper arm, that is 68° of swing with ±35° of
                // twist.
                var l1 = j.swing1Limit; l1.limit = aci; j.swing1Limit = l1;
                var l2 = j.swing2Limit; l2.limit = aci; j.swing2Limit = l2;
                pp.j = j;
            }
        }
        p.Add(pp);
    }

    void Sok()
    {
        // Önce eklemler, sonra hızı sıfırlanan rigidbody'ler ve collider'lar sökülür.
        foreach (var k in p) { if (k.j) Destroy(k.j); }
        // Velocities are zeroed only on non-kinematic bodies, since kinematic bodies do not take
        // velocity.
        foreach (var k in p) { if (k.r) { if (!k.r.isKinematic) { k.r.linearVelocity = Vector3.zero; k.r.angularVelocity = Vector3.zero; } k.r.isKinematic = true; Destroy(k.r); } }
        foreach (var k in p) { if (k.c) Destroy(k.c); }
        p.Clear();
    }

    void Donsun()
    {
        if (!acik) return;
        acik = false;
        etkin.Remove(this);
        Sok();
        // The weapon's body is kept but frozen, and its collider is disabled, so a later Ac can
        // reuse them.
        if (silahR) { if (!silahR.isKinematic) { silahR.linearVelocity = Vector3.zero; silahR.angularVelocity = Vector3.zero; } silahR.isKinematic = true; silahC.enabled = false; }
        // Stops Update until the next Ac enables it.
        enabled = false;
    }
}
