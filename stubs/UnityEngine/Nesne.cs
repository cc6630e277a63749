// Stand-in of the Unity engine: objects, components, the Transform hierarchy and MonoBehaviour,
// written from what the game's scripts call. It draws nothing; see Motor.cs for the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }
    public enum Space { World, Self }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType;
        public RuntimeInitializeOnLoadMethodAttribute() { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType t) { loadType = t; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrderAttribute : Attribute
    {
        public int order;
        public DefaultExecutionOrderAttribute(int o) { order = o; }
    }

    public class Object
    {
        static int sayac;
        internal bool yok;
        int kimlik = ++sayac;
        /// <summary>A copy for Instantiate, with its own id; types owning arrays copy them.</summary>
        internal virtual Object Klon() { var k = (Object)MemberwiseClone(); k.kimlik = ++sayac; return k; }
        public virtual string name { get; set; } = "";
        public int GetInstanceID() => kimlik;
        public override int GetHashCode() => kimlik;
        public override bool Equals(object o) => o is Object b ? this == b : o == null && yok;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool Bos(Object o) => (object)o == null || o.yok;
        public static bool operator ==(Object a, Object b)
        {
            if (Bos(a) || Bos(b)) return Bos(a) && Bos(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Bos(o);

        public static void Destroy(Object o) => Destroy(o, 0f);
        public static void Destroy(Object o, float t)
        {
            if (Bos(o)) return;
            if (t > 0f) Motor.Sonra(t, () => Destroy(o));
            else Motor.silinecek.Add(o);
        }
        public static void DestroyImmediate(Object o) { if (!Bos(o)) o.Yoket(); }
        internal virtual void Yoket() { yok = true; }
        /// <summary>
        /// Does nothing, where Unity moves the object into a scene that survives scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }

        public static T Instantiate<T>(T o) where T : Object => (T)Kaynak.Al(o, null, false);
        public static T Instantiate<T>(T o, Transform ust) where T : Object => (T)Kaynak.Al(o, ust, false);
        public static T Instantiate<T>(T o, Transform ust, bool dunyada) where T : Object => (T)Kaynak.Al(o, ust, dunyada);
        public static T Instantiate<T>(T o, Vector3 p, Quaternion r) where T : Object => Instantiate(o, p, r, null);
        public static T Instantiate<T>(T o, Vector3 p, Quaternion r, Transform ust) where T : Object
        {
            T k = (T)Kaynak.Al(o, ust, false);
            Transform t = k is GameObject g ? g.transform : (k as Component)?.transform;
            t?.SetPositionAndRotation(p, r);
            return k;
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode s) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, s);
        public static T[] FindObjectsByType<T>(FindObjectsInactive i, FindObjectsSortMode s) where T : Object
        {
            var l = new List<T>();
            foreach (var g in Motor.nesneler.ToArray())
                if (!g.yok && (i == FindObjectsInactive.Include || g.activeInHierarchy))
                    foreach (var c in g.bilesen) if (c is T x && !c.yok) l.Add(x);
            if (s == FindObjectsSortMode.InstanceID) l.Sort((a, b) => a.GetInstanceID().CompareTo(b.GetInstanceID()));
            return l.ToArray();
        }
        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T FindFirstObjectByType<T>() where T : Object
        {
            var a = FindObjectsByType<T>(FindObjectsSortMode.None);
            return a.Length > 0 ? a[0] : null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> bilesen = new List<Component>();
        internal bool acik = true, varlik;
        Transform tr;
        /// <summary>
        /// Any value is accepted here, while Unity rejects layers outside 0 to 31 and tags not
        /// defined in its tag list.
        /// </summary>
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string ad, params Type[] turler)
        {
            name = ad;
            varlik = Kaynak.yukleniyor;
            if (!varlik) Motor.nesneler.Add(this);
            tr = typeof(RectTransform).IsAssignableFrom(Array.Find(turler, t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform))
                ? new RectTransform() : new Transform();
            Bagla(tr);
            foreach (var t in turler) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        public bool activeSelf => acik;
        public bool activeInHierarchy => !yok && acik && (tr.parent == null || tr.parent.gameObject.activeInHierarchy);
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool a)
        {
            if (acik == a) return;
            bool once = activeInHierarchy;
            acik = a;
            if (once != activeInHierarchy) Motor.Etkinlik(this, !once);
        }

        void Bagla(Component c) { c.go = this; bilesen.Add(c); }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (typeof(Transform).IsAssignableFrom(t))
            {
                if (t.IsInstanceOfType(tr)) return tr;
                var y = (Transform)Activator.CreateInstance(t);
                y.Devral(tr);
                bilesen.Remove(tr);
                tr.yok = true;
                tr = y;
                Bagla(y);
                return y;
            }
            var c = (Component)Activator.CreateInstance(t);
            Bagla(c);
            if (!varlik) Motor.Eklendi(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t)
        {
            foreach (var c in bilesen) if (!c.yok && t.IsInstanceOfType(c)) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T c) { c = GetComponent<T>(); return c != null; }
        public T[] GetComponents<T>() { var l = new List<T>(); Topla(l, false, true, false); return l.ToArray(); }
        public T GetComponentInChildren<T>(bool pasif = false)
        {
            var l = new List<T>(); Topla(l, true, pasif, true);
            return l.Count > 0 ? l[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool pasif = false) { var l = new List<T>(); Topla(l, true, pasif, false); return l.ToArray(); }
        internal void Topla<T>(List<T> l, bool cocuk, bool pasif, bool ilk)
        {
            if (!pasif && !activeInHierarchy && !varlik) return;
            if (!pasif && varlik && !acik) return;
            foreach (var c in bilesen) if (!c.yok && c is T x) { l.Add(x); if (ilk) return; }
            if (cocuk) foreach (var t in tr.cocuklar.ToArray()) { t.gameObject.Topla(l, true, pasif, ilk); if (ilk && l.Count > 0) return; }
        }

        public static GameObject Find(string ad)
        {
            // Matches the whole name only, where Unity also resolves a '/'-separated path through
            // the hierarchy.
            foreach (var g in Motor.nesneler) if (!g.yok && g.name == ad && g.activeInHierarchy) return g;
            return null;
        }
        public static GameObject CreatePrimitive(PrimitiveType p)
        {
            var g = new GameObject(p.ToString());
            // Without the Motor.ilkel hook the primitive is a bare object with only its Transform,
            // while Unity adds a mesh filter, a renderer and a matching collider.
            Motor.ilkel?.Invoke(g, p);
            return g;
        }

        internal override void Yoket()
        {
            if (yok) return;
            foreach (var t in tr.cocuklar.ToArray()) t.gameObject.Yoket();
            foreach (var c in bilesen.ToArray()) if (c != tr) c.Yoket();
            yok = tr.yok = true;
            tr.parent?.cocuklar.Remove(tr);
            Motor.nesneler.Remove(this);
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go?.name; set { if (go != null) go.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.tag == t;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type t) => go.GetComponent(t);
        public bool TryGetComponent<T>(out T c) => go.TryGetComponent(out c);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool pasif = false) => go.GetComponentInChildren<T>(pasif);
        public T[] GetComponentsInChildren<T>(bool pasif = false) => go.GetComponentsInChildren<T>(pasif);
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        internal override void Yoket()
        {
            if (yok) return;
            if (this is Transform && go != null && !go.yok) { go.Yoket(); return; }
            Motor.Cikti(this);
            yok = true;
            go?.bilesen.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        bool ac = true;
        public bool enabled
        {
            get => ac;
            set
            {
                if (ac == value) return;
                ac = value;
                if (this is MonoBehaviour m && go != null && go.activeInHierarchy && !go.varlik) Motor.Acildi(m, value);
            }
        }
        public bool isActiveAndEnabled => ac && go != null && go.activeInHierarchy;
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float s;
        public WaitForSeconds(float sn) { s = sn; }
    }
    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal float s;
        public WaitForSecondsRealtime(float sn) { s = sn; }
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> yigin = new Stack<IEnumerator>();
        internal MonoBehaviour sahip;
        internal object bekle;
        internal float sure;
        internal bool bitti;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool uyandi, basladi;

        /// <summary>
        /// Starts even when the game object is inactive, where Unity refuses with an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator e)
        {
            var c = new Coroutine { sahip = this };
            c.yigin.Push(e);
            Motor.eslik.Add(c);
            Motor.Ilerle(c);
            return c;
        }
        public void StopCoroutine(Coroutine c) { if (c != null) c.bitti = true; }
        public void StopAllCoroutines() { foreach (var c in Motor.eslik) if (c.sahip == this) c.bitti = true; }

        public void Invoke(string ad, float t) => Motor.Cagir(this, ad, t);
        public void CancelInvoke() => Motor.cagri.RemoveAll(c => c.m == this);
        public void CancelInvoke(string ad) => Motor.cagri.RemoveAll(c => c.m == this && c.ad == ad);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform ust;
        internal readonly List<Transform> cocuklar = new List<Transform>();
        Vector3 lp, ls = Vector3.one;
        Quaternion lr = Quaternion.identity;

        internal void Devral(Transform t)
        {
            lp = t.lp; lr = t.lr; ls = t.ls; ust = t.ust;
            cocuklar.AddRange(t.cocuklar);
            foreach (var c in cocuklar) c.ust = this;
            if (ust != null) ust.cocuklar[ust.cocuklar.IndexOf(t)] = this;
        }

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => ust == null ? lp : ust.TransformPoint(lp);
            set => lp = ust == null ? value : ust.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => ust == null ? lr : ust.rotation * lr;
            set => lr = ust == null ? value : Quaternion.Inverse(ust.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => ust == null ? ls : Vector3.Scale(ust.lossyScale, ls);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        /// <summary>
        /// Built from world position, rotation and lossyScale, so under a rotated, non-uniformly
        /// scaled parent it loses the skew that Unity's product of parent and local matrices keeps.
        /// </summary>
        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);

        public Vector3 TransformPoint(Vector3 v)
        {
            Vector3 p = lp + lr * Vector3.Scale(ls, v);
            return ust == null ? p : ust.TransformPoint(p);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 y = Quaternion.Inverse(lr) * ((ust == null ? p : ust.InverseTransformPoint(p)) - lp);
            return new Vector3(Bol(y.x, ls.x), Bol(y.y, ls.y), Bol(y.z, ls.z));
        }
        static float Bol(float a, float b) => b == 0f ? 0f : a / b;
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { rotation = r; position = p; }
        public void Rotate(Vector3 e, Space s = Space.Self)
        {
            var q = Quaternion.Euler(e);
            if (s == Space.Self) lr = lr * q; else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space s = Space.Self) => Rotate(new Vector3(x, y, z), s);
        public void RotateAround(Vector3 nokta, Vector3 eksen, float aci)
        {
            var q = Quaternion.AngleAxis(aci, eksen);
            position = nokta + q * (position - nokta);
            rotation = q * rotation;
        }

        public Transform parent { get => ust; set => SetParent(value, true); }
        public Transform root => ust == null ? this : ust.root;
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool dunyada)
        {
            Vector3 wp = position, wsc = lossyScale; Quaternion wr = rotation;
            ust?.cocuklar.Remove(this);
            bool once = go.activeInHierarchy;
            ust = p;
            p?.cocuklar.Add(this);
            if (dunyada)
            {
                rotation = wr; position = wp;
                if (p != null) { var u = p.lossyScale; ls = new Vector3(Bol(wsc.x, u.x), Bol(wsc.y, u.y), Bol(wsc.z, u.z)); }
                else ls = wsc;
            }
            if (once != go.activeInHierarchy) Motor.Etkinlik(go, !once);
        }
        public int childCount => cocuklar.Count;
        public Transform GetChild(int i) => cocuklar[i];
        public void SetAsLastSibling() { if (ust != null) { ust.cocuklar.Remove(this); ust.cocuklar.Add(this); } }
        public Transform Find(string yol)
        {
            Transform t = this;
            foreach (var ad in yol.Split('/'))
            {
                t = t.cocuklar.Find(c => c.name == ad);
                if (t == null) return null;
            }
            return t;
        }
        public IEnumerator GetEnumerator() => cocuklar.ToArray().GetEnumerator();
    }
}
