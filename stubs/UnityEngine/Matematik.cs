// Stand-in of the Unity engine (math types), written from what the game's scripts call.
using System;
using System.Globalization;

namespace UnityEngine
{
    static class Bic
    {
        internal static readonly CultureInfo K = CultureInfo.InvariantCulture;
        internal static string Yaz(string f, params float[] d)
        {
            if (string.IsNullOrEmpty(f)) f = "F2";
            var s = new string[d.Length];
            for (int i = 0; i < d.Length; i++) s[i] = d[i].ToString(f, K);
            return "(" + string.Join(", ", s) + ")";
        }
    }

    public struct Vector2 : IEquatable<Vector2>
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
        public static Vector2 up => new Vector2(0, 1);
        public static Vector2 right => new Vector2(1, 0);
        public float sqrMagnitude => x * x + y * y;
        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public Vector2 normalized { get { var v = this; v.Normalize(); return v; } }
        public void Normalize() { float m = magnitude; this = m > 1e-5f ? this / m : zero; }
        public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) { t = Mathf.Clamp01(t); return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t); }
        public static Vector2 MoveTowards(Vector2 c, Vector2 h, float d)
        {
            Vector2 f = h - c; float k = f.sqrMagnitude;
            if (k == 0 || (d >= 0 && k <= d * d)) return h;
            return c + f / (float)Math.Sqrt(k) * d;
        }
        public static Vector2 ClampMagnitude(Vector2 v, float m) => v.sqrMagnitude > m * m ? v.normalized * m : v;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.x / b.x, a.y / b.y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 9.99999944E-11f;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public bool Equals(Vector2 o) => x.Equals(o.x) && y.Equals(o.y);
        public override bool Equals(object o) => o is Vector2 v && Equals(v);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2);
        public override string ToString() => ToString(null);
        public string ToString(string f) => Bic.Yaz(f, x, y);
    }

    public struct Vector3 : IEquatable<Vector3>
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) { this.x = x; this.y = y; z = 0; }
        public float this[int i]
        {
            get => i == 0 ? x : i == 1 ? y : i == 2 ? z : throw new IndexOutOfRangeException("Invalid Vector3 index!");
            set { if (i == 0) x = value; else if (i == 1) y = value; else if (i == 2) z = value; else throw new IndexOutOfRangeException("Invalid Vector3 index!"); }
        }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 back => new Vector3(0, 0, -1);
        public static Vector3 right => new Vector3(1, 0, 0);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized { get { var v = this; v.Normalize(); return v; } }
        public void Normalize() { float m = magnitude; this = m > 1e-5f ? this / m : zero; }
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Mathf.Clamp01(t); return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t); }
        public static Vector3 MoveTowards(Vector3 c, Vector3 h, float d)
        {
            Vector3 f = h - c; float k = f.sqrMagnitude;
            if (k == 0 || (d >= 0 && k <= d * d)) return h;
            return c + f / (float)Math.Sqrt(k) * d;
        }
        public static Vector3 ClampMagnitude(Vector3 v, float m) => v.sqrMagnitude > m * m ? v.normalized * m : v;
        public static float Angle(Vector3 a, Vector3 b)
        {
            float p = (float)Math.Sqrt(a.sqrMagnitude * b.sqrMagnitude);
            if (p < 1e-15f) return 0;
            return (float)Math.Acos(Mathf.Clamp(Dot(a, b) / p, -1, 1)) * Mathf.Rad2Deg;
        }
        public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            float la = a.magnitude, lb = b.magnitude;
            if (la < 1e-6f || lb < 1e-6f) return Lerp(a, b, t);
            Vector3 an = a / la, bn = b / lb;
            float d = Mathf.Clamp(Dot(an, bn), -1, 1);
            Vector3 dik = bn - an * d;
            if (dik.sqrMagnitude < 1e-12f)
            {
                if (d > 0) return Lerp(a, b, t);
                dik = Cross(an, Math.Abs(an.x) < 0.9f ? right : up);
            }
            dik.Normalize();
            float th = (float)Math.Acos(d) * t;
            return (an * (float)Math.Cos(th) + dik * (float)Math.Sin(th)) * (la + (lb - la) * t);
        }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 9.99999944E-11f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public bool Equals(Vector3 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z);
        public override bool Equals(object o) => o is Vector3 v && Equals(v);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
        public override string ToString() => ToString(null);
        public string ToString(string f) => Bic.Yaz(f, x, y, z);
    }

    public struct Vector4 : IEquatable<Vector4>
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Vector4 zero => new Vector4(0, 0, 0, 0);
        public static Vector4 one => new Vector4(1, 1, 1, 1);
        public float sqrMagnitude => x * x + y * y + z * z + w * w;
        public static Vector4 operator +(Vector4 a, Vector4 b) => new Vector4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        public static Vector4 operator -(Vector4 a, Vector4 b) => new Vector4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
        public static Vector4 operator -(Vector4 a) => new Vector4(-a.x, -a.y, -a.z, -a.w);
        public static Vector4 operator *(Vector4 a, float d) => new Vector4(a.x * d, a.y * d, a.z * d, a.w * d);
        public static Vector4 operator *(float d, Vector4 a) => new Vector4(a.x * d, a.y * d, a.z * d, a.w * d);
        public static Vector4 operator /(Vector4 a, float d) => new Vector4(a.x / d, a.y / d, a.z / d, a.w / d);
        public static bool operator ==(Vector4 a, Vector4 b) => (a - b).sqrMagnitude < 9.99999944E-11f;
        public static bool operator !=(Vector4 a, Vector4 b) => !(a == b);
        public static implicit operator Vector4(Vector3 v) => new Vector4(v.x, v.y, v.z, 0);
        public static implicit operator Vector3(Vector4 v) => new Vector3(v.x, v.y, v.z);
        public bool Equals(Vector4 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w);
        public override bool Equals(object o) => o is Vector4 v && Equals(v);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
        public override string ToString() => ToString(null);
        public string ToString(string f) => Bic.Yaz(f, x, y, z, w);
    }

    public struct Quaternion : IEquatable<Quaternion>
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion Euler(float x, float y, float z)
        {
            float r = Mathf.Deg2Rad * 0.5f;
            float sx = (float)Math.Sin(x * r), cx = (float)Math.Cos(x * r);
            float sy = (float)Math.Sin(y * r), cy = (float)Math.Cos(y * r);
            float sz = (float)Math.Sin(z * r), cz = (float)Math.Cos(z * r);
            // önce Z, sonra X, sonra Y: q = qy * qx * qz
            return new Quaternion(0, sy, 0, cy) * (new Quaternion(sx, 0, 0, cx) * new Quaternion(0, 0, sz, cz));
        }
        public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);

        public Vector3 eulerAngles
        {
            get
            {
                float m12 = 2 * (y * z - x * w);
                float ax, ay, az;
                if (Math.Abs(m12) < 0.99999f)
                {
                    ax = (float)Math.Asin(-m12);
                    ay = (float)Math.Atan2(2 * (x * z + y * w), 1 - 2 * (x * x + y * y));
                    az = (float)Math.Atan2(2 * (x * y + z * w), 1 - 2 * (x * x + z * z));
                }
                else
                {
                    ax = m12 < 0 ? Mathf.PI / 2 : -Mathf.PI / 2;
                    ay = (float)Math.Atan2(-2 * (x * z - y * w), 1 - 2 * (y * y + z * z));
                    az = 0;
                }
                return new Vector3(Aci(ax), Aci(ay), Aci(az));
            }
        }
        static float Aci(float r) { float d = r * Mathf.Rad2Deg; d %= 360f; if (d < 0) d += 360f; return d >= 360f || d == 0 ? 0 : d; }

        public static Quaternion AngleAxis(float aci, Vector3 eksen)
        {
            float m = eksen.magnitude;
            if (m < 1e-6f) return identity;
            eksen /= m;
            float h = aci * Mathf.Deg2Rad * 0.5f, s = (float)Math.Sin(h);
            return new Quaternion(eksen.x * s, eksen.y * s, eksen.z * s, (float)Math.Cos(h));
        }

        public static Quaternion LookRotation(Vector3 ileri) => LookRotation(ileri, Vector3.up);
        public static Quaternion LookRotation(Vector3 ileri, Vector3 ust)
        {
            // A zero forward vector gives identity silently here, while Unity also logs that the
            // look rotation viewing vector is zero.
            if (ileri.sqrMagnitude < 1e-12f) return identity;
            Vector3 z = ileri.normalized;
            Vector3 xx = Vector3.Cross(ust, z);
            if (xx.sqrMagnitude < 1e-12f) return FromToRotation(Vector3.forward, z);
            xx.Normalize();
            Vector3 yy = Vector3.Cross(z, xx);
            return Matristen(xx.x, yy.x, z.x, xx.y, yy.y, z.y, xx.z, yy.z, z.z);
        }
        internal static Quaternion Matristen(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
        {
            float iz = m00 + m11 + m22, s;
            Quaternion q;
            if (iz > 0) { s = (float)Math.Sqrt(iz + 1) * 2; q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s); }
            else if (m00 > m11 && m00 > m22) { s = (float)Math.Sqrt(1 + m00 - m11 - m22) * 2; q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s); }
            else if (m11 > m22) { s = (float)Math.Sqrt(1 + m11 - m00 - m22) * 2; q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s); }
            else { s = (float)Math.Sqrt(1 + m22 - m00 - m11) * 2; q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s); }
            return Norm(q);
        }

        public static Quaternion FromToRotation(Vector3 a, Vector3 b)
        {
            if (a.sqrMagnitude < 1e-12f || b.sqrMagnitude < 1e-12f) return identity;
            a.Normalize(); b.Normalize();
            float d = Vector3.Dot(a, b);
            if (d >= 1 - 1e-6f) return identity;
            if (d <= -1 + 1e-6f)
            {
                Vector3 e = Vector3.Cross(Vector3.right, a);
                if (e.sqrMagnitude < 1e-6f) e = Vector3.Cross(Vector3.up, a);
                return AngleAxis(180, e);
            }
            Vector3 c = Vector3.Cross(a, b);
            return Norm(new Quaternion(c.x, c.y, c.z, 1 + d));
        }

        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
        public static float Angle(Quaternion a, Quaternion b)
        {
            float d = Math.Min(Math.Abs(Dot(a, b)), 1f);
            return d > 1 - 1e-6f ? 0 : (float)Math.Acos(d) * 2 * Mathf.Rad2Deg;
        }
        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float k = Dot(a, b) < 0 ? -t : t, u = 1 - t;
            return Norm(new Quaternion(a.x * u + b.x * k, a.y * u + b.y * k, a.z * u + b.z * k, a.w * u + b.w * k));
        }
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => Kaydir(a, b, Mathf.Clamp01(t));
        static Quaternion Kaydir(Quaternion a, Quaternion b, float t)
        {
            float d = Dot(a, b);
            if (d < 0) { d = -d; b = new Quaternion(-b.x, -b.y, -b.z, -b.w); }
            float ka, kb;
            if (d > 0.9995f) { ka = 1 - t; kb = t; }
            else
            {
                float th = (float)Math.Acos(d), s = (float)Math.Sin(th);
                ka = (float)Math.Sin((1 - t) * th) / s; kb = (float)Math.Sin(t * th) / s;
            }
            return Norm(new Quaternion(a.x * ka + b.x * kb, a.y * ka + b.y * kb, a.z * ka + b.z * kb, a.w * ka + b.w * kb));
        }
        public static Quaternion RotateTowards(Quaternion a, Quaternion b, float azami)
        {
            float aci = Angle(a, b);
            return aci == 0 ? b : Kaydir(a, b, Math.Min(1f, azami / aci));
        }
        static Quaternion Norm(Quaternion q)
        {
            float m = (float)Math.Sqrt(Dot(q, q));
            return m < 1e-6f ? identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float x2 = q.x * 2, y2 = q.y * 2, z2 = q.z * 2;
            float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2, xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
            float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
            return new Vector3(
                (1 - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
                (xy + wz) * v.x + (1 - (xx + zz)) * v.y + (yz - wx) * v.z,
                (xz - wy) * v.x + (yz + wx) * v.y + (1 - (xx + yy)) * v.z);
        }
        public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 1 - 1e-6f;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
        public bool Equals(Quaternion o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w);
        public override bool Equals(object o) => o is Quaternion q && Equals(q);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
        public override string ToString() => ToString(null);
        public string ToString(string f) => Bic.Yaz(string.IsNullOrEmpty(f) ? "F5" : f, x, y, z, w);
    }

    public struct Matrix4x4 : IEquatable<Matrix4x4>
    {
        // satır/sütun: mRS
        public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;
        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };

        public static Matrix4x4 TRS(Vector3 p, Quaternion q, Vector3 s)
        {
            float x = q.x, y = q.y, z = q.z, w = q.w;
            return new Matrix4x4
            {
                m00 = (1 - 2 * (y * y + z * z)) * s.x, m10 = 2 * (x * y + z * w) * s.x, m20 = 2 * (x * z - y * w) * s.x,
                m01 = 2 * (x * y - z * w) * s.y, m11 = (1 - 2 * (x * x + z * z)) * s.y, m21 = 2 * (y * z + x * w) * s.y,
                m02 = 2 * (x * z + y * w) * s.z, m12 = 2 * (y * z - x * w) * s.z, m22 = (1 - 2 * (x * x + y * y)) * s.z,
                m03 = p.x, m13 = p.y, m23 = p.z, m33 = 1
            };
        }

        public static Matrix4x4 Perspective(float fov, float oran, float yakin, float uzak)
        {
            float f = 1f / (float)Math.Tan(fov * Mathf.Deg2Rad * 0.5f), d = yakin - uzak;
            return new Matrix4x4
            {
                m00 = f / oran, m11 = f,
                m22 = (uzak + yakin) / d, m23 = 2 * uzak * yakin / d, m32 = -1
            };
        }

        public Vector3 MultiplyPoint(Vector3 v)
        {
            float w = m30 * v.x + m31 * v.y + m32 * v.z + m33;
            w = 1f / w;
            return new Vector3(
                (m00 * v.x + m01 * v.y + m02 * v.z + m03) * w,
                (m10 * v.x + m11 * v.y + m12 * v.z + m13) * w,
                (m20 * v.x + m21 * v.y + m22 * v.z + m23) * w);
        }
        public Vector3 MultiplyPoint3x4(Vector3 v) => new Vector3(
            m00 * v.x + m01 * v.y + m02 * v.z + m03,
            m10 * v.x + m11 * v.y + m12 * v.z + m13,
            m20 * v.x + m21 * v.y + m22 * v.z + m23);
        public Vector3 MultiplyVector(Vector3 v) => new Vector3(
            m00 * v.x + m01 * v.y + m02 * v.z,
            m10 * v.x + m11 * v.y + m12 * v.z,
            m20 * v.x + m21 * v.y + m22 * v.z);

        float Al(int r, int c) => Dizi()[r + c * 4];
        float[] Dizi() => new[] { m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33 };
        static Matrix4x4 Diziden(float[] a) => new Matrix4x4
        {
            m00 = a[0], m10 = a[1], m20 = a[2], m30 = a[3], m01 = a[4], m11 = a[5], m21 = a[6], m31 = a[7],
            m02 = a[8], m12 = a[9], m22 = a[10], m32 = a[11], m03 = a[12], m13 = a[13], m23 = a[14], m33 = a[15]
        };

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            float[] x = a.Dizi(), y = b.Dizi(), s = new float[16];
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    s[r + c * 4] = x[r] * y[c * 4] + x[r + 4] * y[c * 4 + 1] + x[r + 8] * y[c * 4 + 2] + x[r + 12] * y[c * 4 + 3];
            return Diziden(s);
        }

        public Matrix4x4 inverse
        {
            get
            {
                // Gauss-Jordan, double ile
                var a = new double[4, 8];
                for (int r = 0; r < 4; r++) { for (int c = 0; c < 4; c++) a[r, c] = Al(r, c); a[r, r + 4] = 1; }
                for (int c = 0; c < 4; c++)
                {
                    int p = c;
                    for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
                    if (Math.Abs(a[p, c]) < 1e-30) return new Matrix4x4();
                    if (p != c) for (int k = 0; k < 8; k++) (a[p, k], a[c, k]) = (a[c, k], a[p, k]);
                    double d = a[c, c];
                    for (int k = 0; k < 8; k++) a[c, k] /= d;
                    for (int r = 0; r < 4; r++)
                    {
                        if (r == c) continue;
                        double f = a[r, c];
                        if (f != 0) for (int k = 0; k < 8; k++) a[r, k] -= f * a[c, k];
                    }
                }
                var s = new float[16];
                for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) s[r + c * 4] = (float)a[r, c + 4];
                return Diziden(s);
            }
        }

        public bool Equals(Matrix4x4 o) { float[] a = Dizi(), b = o.Dizi(); for (int i = 0; i < 16; i++) if (!a[i].Equals(b[i])) return false; return true; }
        public override bool Equals(object o) => o is Matrix4x4 m && Equals(m);
        public override int GetHashCode() { int h = 17; foreach (var f in Dizi()) h = h * 31 + f.GetHashCode(); return h; }
        /// <summary>
        /// Every element is compared exactly, unlike Unity, whose == compares the four columns with
        /// the tolerant Vector4 ==, so matrices that differ only by rounding are unequal here.
        /// </summary>
        public static bool operator ==(Matrix4x4 a, Matrix4x4 b) => a.Equals(b);
        public static bool operator !=(Matrix4x4 a, Matrix4x4 b) => !a.Equals(b);
        public override string ToString()
        {
            var s = new System.Text.StringBuilder();
            for (int r = 0; r < 4; r++)
                s.Append(string.Format(Bic.K, "{0:F5}\t{1:F5}\t{2:F5}\t{3:F5}\n", Al(r, 0), Al(r, 1), Al(r, 2), Al(r, 3)));
            return s.ToString();
        }
    }

    public struct Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI * 2f / 360f;
        public const float Rad2Deg = 1f / Deg2Rad;

        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Tan(float f) => (float)Math.Tan(f);
        public static float Atan(float f) => (float)Math.Atan(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Exp(float p) => (float)Math.Exp(p);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int v) => Math.Abs(v);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Sign(float f) => f >= 0 ? 1f : -1f;
        public static float Round(float f) => (float)Math.Round(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => v < 0 ? 0 : v > 1 ? 1 : v;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
        public static float InverseLerp(float a, float b, float v) => a != b ? Clamp01((v - a) / (b - a)) : 0;
        public static float SmoothStep(float a, float b, float t)
        {
            t = Clamp01(t); t = -2f * t * t * t + 3f * t * t;
            return b * t + a * (1f - t);
        }
        public static float MoveTowards(float c, float h, float d) => Math.Abs(h - c) <= d ? h : c + Sign(h - c) * d;
        public static float Repeat(float t, float u) => Clamp(t - (float)Math.Floor(t / u) * u, 0, u);
        public static float DeltaAngle(float c, float h)
        {
            float d = Repeat(h - c, 360f);
            if (d > 180f) d -= 360f;
            return d;
        }
        public static float LerpAngle(float a, float b, float t) => a + DeltaAngle(0, b - a) * Clamp01(t);
        public static float MoveTowardsAngle(float c, float h, float d)
        {
            float f = DeltaAngle(c, h);
            if (-d < f && f < d) return h;
            return MoveTowards(c, c + f, d);
        }
        /// <summary>
        /// Unlike Unity, there are no overloads that default the maximum speed to infinity and the
        /// time step to Time.deltaTime, so every argument must be passed.
        /// </summary>
        public static float SmoothDamp(float c, float h, ref float hiz, float sure, float azami, float dt)
        {
            sure = Max(0.0001f, sure);
            float o = 2f / sure, x = o * dt;
            float e = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            float f = c - h, asil = h, s = azami * sure;
            f = Clamp(f, -s, s);
            h = c - f;
            float g = (hiz + o * f) * dt;
            hiz = (hiz - o * g) * e;
            float r = h + (f + g) * e;
            if (asil - c > 0f == r > asil) { r = asil; hiz = (r - asil) / dt; }
            return r;
        }
        public static float SmoothDampAngle(float c, float h, ref float hiz, float sure, float azami, float dt)
            => SmoothDamp(c, c + DeltaAngle(c, h), ref hiz, sure, azami, dt);

        // Perlin'in iyileştirilmiş gürültüsü (2B), 0..1 aralığında
        static readonly int[] P = Karistir();
        static int[] Karistir()
        {
            int[] t = {151,160,137,91,90,15,131,13,201,95,96,53,194,233,7,225,140,36,103,30,69,142,8,99,37,240,21,10,23,
                190,6,148,247,120,234,75,0,26,197,62,94,252,219,203,117,35,11,32,57,177,33,88,237,149,56,87,174,20,125,136,171,168,
                68,175,74,165,71,134,139,48,27,166,77,146,158,231,83,111,229,122,60,211,133,230,220,105,92,41,55,46,245,40,244,102,
                143,54,65,25,63,161,1,216,80,73,209,76,132,187,208,89,18,169,200,196,135,130,116,188,159,86,164,100,109,198,173,186,
                3,64,52,217,226,250,124,123,5,202,38,147,118,126,255,82,85,212,207,206,59,227,47,16,58,17,182,189,28,42,223,183,170,
                213,119,248,152,2,44,154,163,70,221,153,101,155,167,43,172,9,129,22,39,253,19,98,108,110,79,113,224,232,178,185,112,
                104,218,246,97,228,251,34,242,193,238,210,144,12,191,179,162,241,81,51,145,235,249,14,239,107,49,192,214,31,181,199,
                106,157,184,84,204,176,115,121,50,45,127,4,150,254,138,236,205,93,222,114,67,29,24,72,243,141,128,195,78,66,215,61,156,180};
            var p = new int[512];
            for (int i = 0; i < 512; i++) p[i] = t[i & 255];
            return p;
        }
        static float Yumusat(float t) => t * t * t * (t * (t * 6 - 15) + 10);
        static float Egim(int h, float x, float y)
        {
            switch (h & 7)
            {
                case 0: return x + y;
                case 1: return -x + y;
                case 2: return x - y;
                case 3: return -x - y;
                case 4: return x;
                case 5: return -x;
                case 6: return y;
                default: return -y;
            }
        }
        public static float PerlinNoise(float x, float y)
        {
            double fx = Math.Floor(x), fy = Math.Floor(y);
            int X = (int)(long)fx & 255, Y = (int)(long)fy & 255;
            float xf = (float)(x - fx), yf = (float)(y - fy);
            float u = Yumusat(xf), v = Yumusat(yf);
            int aa = P[P[X] + Y], ab = P[P[X] + Y + 1], ba = P[P[X + 1] + Y], bb = P[P[X + 1] + Y + 1];
            float a = Egim(aa, xf, yf) + (Egim(ba, xf - 1, yf) - Egim(aa, xf, yf)) * u;
            float b = Egim(ab, xf, yf - 1) + (Egim(bb, xf - 1, yf - 1) - Egim(ab, xf, yf - 1)) * u;
            return Clamp01(0.5f + 0.5f * (a + (b - a) * v));
        }
    }

    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public static Color white => new Color(1, 1, 1, 1);
        public static Color black => new Color(0, 0, 0, 1);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1);
        public static Color clear => new Color(0, 0, 0, 0);
        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }
        public static Color HSVToRGB(float H, float S, float V)
        {
            var c = white;
            if (S == 0) { c.r = c.g = c.b = V; return c; }
            if (V == 0) return black;
            float h6 = H * 6f; int i = (int)Math.Floor(h6); float f = h6 - i;
            float p = V * (1 - S), q = V * (1 - S * f), t = V * (1 - S * (1 - f));
            switch (i + 1)
            {
                case 0: c.r = V; c.g = p; c.b = q; break;
                case 1: c.r = V; c.g = t; c.b = p; break;
                case 2: c.r = q; c.g = V; c.b = p; break;
                case 3: c.r = p; c.g = V; c.b = t; break;
                case 4: c.r = p; c.g = q; c.b = V; break;
                case 5: c.r = t; c.g = p; c.b = V; break;
                case 6: c.r = V; c.g = p; c.b = q; break;
                case 7: c.r = V; c.g = t; c.b = p; break;
            }
            return c;
        }
        public static Color operator +(Color x, Color y) => new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
        public static Color operator -(Color x, Color y) => new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a);
        public static Color operator *(Color x, Color y) => new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
        public static Color operator *(Color x, float d) => new Color(x.r * d, x.g * d, x.b * d, x.a * d);
        public static Color operator *(float d, Color x) => new Color(x.r * d, x.g * d, x.b * d, x.a * d);
        public static Color operator /(Color x, float d) => new Color(x.r / d, x.g / d, x.b / d, x.a / d);
        public static bool operator ==(Color x, Color y) => (Vector4)x == (Vector4)y;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);
        public static implicit operator Color(Vector4 v) => new Color(v.x, v.y, v.z, v.w);
        public bool Equals(Color o) => r.Equals(o.r) && g.Equals(o.g) && b.Equals(o.b) && a.Equals(o.a);
        public override bool Equals(object o) => o is Color c && Equals(c);
        public override int GetHashCode() => ((Vector4)this).GetHashCode();
        public override string ToString() => string.Format(Bic.K, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        static byte Bayt(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
        public static implicit operator Color32(Color c) => new Color32(Bayt(c.r), Bayt(c.g), Bayt(c.b), Bayt(c.a));
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public override string ToString() => string.Format(Bic.K, "RGBA({0}, {1}, {2}, {3})", r, g, b, a);
    }

    public struct Bounds : IEquatable<Bounds>
    {
        Vector3 m, y;
        public Bounds(Vector3 center, Vector3 size) { m = center; y = size * 0.5f; }
        public Vector3 center => m;
        public Vector3 size => y * 2f;
        public Vector3 extents => y;
        public Vector3 min => m - y;
        public Vector3 max => m + y;
        void Kur(Vector3 a, Vector3 b) { y = (b - a) * 0.5f; m = a + y; }
        public bool Contains(Vector3 p)
        {
            Vector3 a = min, b = max;
            return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z;
        }
        public bool Intersects(Bounds o)
        {
            Vector3 a = min, b = max, c = o.min, d = o.max;
            return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z;
        }
        public void Encapsulate(Vector3 p)
        {
            Vector3 a = min, b = max;
            Kur(new Vector3(Math.Min(a.x, p.x), Math.Min(a.y, p.y), Math.Min(a.z, p.z)),
                new Vector3(Math.Max(b.x, p.x), Math.Max(b.y, p.y), Math.Max(b.z, p.z)));
        }
        public void Encapsulate(Bounds o) { Encapsulate(o.m - o.y); Encapsulate(o.m + o.y); }
        public bool Equals(Bounds o) => m.Equals(o.m) && y.Equals(o.y);
        public override bool Equals(object o) => o is Bounds b && Equals(b);
        public override int GetHashCode() => m.GetHashCode() ^ (y.GetHashCode() << 2);
        public static bool operator ==(Bounds a, Bounds b) => a.m == b.m && a.y == b.y;
        public static bool operator !=(Bounds a, Bounds b) => !(a == b);
        public override string ToString() => "Center: " + m.ToString() + ", Extents: " + y.ToString();
    }

    public struct Rect : IEquatable<Rect>
    {
        float px, py, pw, ph;
        public Rect(float x, float y, float width, float height) { px = x; py = y; pw = width; ph = height; }
        /// <summary>
        /// x, y, width and height are read-only here, while Unity's Rect lets each be set; it also
        /// has xMin, yMin, position, size and center, which this stub lacks.
        /// </summary>
        public float x => px;
        public float y => py;
        public float width => pw;
        public float height => ph;
        public Vector2 min => new Vector2(Math.Min(px, px + pw), Math.Min(py, py + ph));
        public Vector2 max => new Vector2(Math.Max(px, px + pw), Math.Max(py, py + ph));
        public bool Equals(Rect o) => px.Equals(o.px) && py.Equals(o.py) && pw.Equals(o.pw) && ph.Equals(o.ph);
        public override bool Equals(object o) => o is Rect r && Equals(r);
        public override int GetHashCode() => px.GetHashCode() ^ (pw.GetHashCode() << 2) ^ (py.GetHashCode() >> 2) ^ (ph.GetHashCode() >> 1);
        public static bool operator ==(Rect a, Rect b) => a.Equals(b);
        public static bool operator !=(Rect a, Rect b) => !a.Equals(b);
        public override string ToString() => string.Format(Bic.K, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", px, py, pw, ph);
    }

    public struct Plane
    {
        Vector3 n; float d;
        public Plane(Vector3 inNormal, Vector3 inPoint) { n = inNormal.normalized; d = -Vector3.Dot(n, inPoint); }
        public Plane(Vector3 inNormal, float d) { n = inNormal.normalized; this.d = d; }
        public Vector3 normal => n;
        public float distance => d;
        public float GetDistanceToPoint(Vector3 p) => Vector3.Dot(n, p) + d;
        public override string ToString() => "(normal:" + n.ToString() + ", distance:" + d.ToString("F2", Bic.K) + ")";
    }

    public struct Ray
    {
        Vector3 o, y;
        public Ray(Vector3 origin, Vector3 direction) { o = origin; y = direction.normalized; }
        public Vector3 origin => o;
        public Vector3 direction => y;
        public Vector3 GetPoint(float u) => o + y * u;
        public override string ToString() => "Origin: " + o.ToString() + ", Dir: " + y.ToString();
    }

    public struct Pose
    {
        public Vector3 position;
        public Quaternion rotation;
        public Pose(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
        public override string ToString() => "(" + position.ToString() + ", " + rotation.ToString() + ")";
    }

    public static class Random
    {
        // Xorshift128, Unity'nin tohumlamasıyla
        static uint s0, s1, s2, s3;
        static Random() => InitState(Environment.TickCount ^ (int)DateTime.Now.Ticks);
        public static void InitState(int seed)
        {
            s0 = (uint)seed; s1 = s0 * 1812433253u + 1; s2 = s1 * 1812433253u + 1; s3 = s2 * 1812433253u + 1;
        }
        static uint Sonraki()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            return s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
        }
        public static float value => (Sonraki() & 0x7FFFFFu) / 8388607f;
        public static float Range(float min, float max) { float t = value; return t * max + (1 - t) * min; }
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            long f = (long)max - min;
            return f > 0 ? (int)(min + (long)(Sonraki() % (ulong)f)) : (int)(min - (long)(Sonraki() % (ulong)(-f)));
        }
        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f);
                return v;
            }
        }
        public static Vector2 insideUnitCircle
        {
            get
            {
                Vector2 v;
                do v = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f);
                return v;
            }
        }
        public static Quaternion rotation
        {
            get
            {
                float u1 = value, u2 = value * 2 * Mathf.PI, u3 = value * 2 * Mathf.PI;
                float a = (float)Math.Sqrt(1 - u1), b = (float)Math.Sqrt(u1);
                return new Quaternion(a * (float)Math.Sin(u2), a * (float)Math.Cos(u2), b * (float)Math.Sin(u3), b * (float)Math.Cos(u3));
            }
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        GradientColorKey[] rk = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        GradientAlphaKey[] ak = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            rk = (GradientColorKey[])colorKeys.Clone(); Array.Sort(rk, (p, q) => p.time.CompareTo(q.time));
            ak = (GradientAlphaKey[])alphaKeys.Clone(); Array.Sort(ak, (p, q) => p.time.CompareTo(q.time));
        }
        public Color Evaluate(float t)
        {
            Color c = Color.white;
            if (rk.Length > 0)
            {
                int i = 0; while (i < rk.Length && rk[i].time < t) i++;
                if (i == 0) c = rk[0].color;
                else if (i == rk.Length) c = rk[i - 1].color;
                else { var p = rk[i - 1]; var q = rk[i]; c = Color.Lerp(p.color, q.color, q.time > p.time ? (t - p.time) / (q.time - p.time) : 1); }
            }
            float a = 1;
            if (ak.Length > 0)
            {
                int i = 0; while (i < ak.Length && ak[i].time < t) i++;
                if (i == 0) a = ak[0].alpha;
                else if (i == ak.Length) a = ak[i - 1].alpha;
                else { var p = ak[i - 1]; var q = ak[i]; a = Mathf.Lerp(p.alpha, q.alpha, q.time > p.time ? (t - p.time) / (q.time - p.time) : 1); }
            }
            c.a = a;
            return c;
        }
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value, float inTangent, float outTangent)
        { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    public class AnimationCurve
    {
        Keyframe[] k;
        public AnimationCurve(params Keyframe[] keys)
        {
            k = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
            Array.Sort(k, (p, q) => p.time.CompareTo(q.time));
        }
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1)
        {
            if (t0 == t1) return new AnimationCurve(new Keyframe(t0, v0, 0, 0));
            float e = (v1 - v0) / (t1 - t0);
            return new AnimationCurve(new Keyframe(t0, v0, 0, e), new Keyframe(t1, v1, e, 0));
        }
        public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1)
        {
            if (t0 == t1) return new AnimationCurve(new Keyframe(t0, v0, 0, 0));
            return new AnimationCurve(new Keyframe(t0, v0, 0, 0), new Keyframe(t1, v1, 0, 0));
        }
        public float Evaluate(float t)
        {
            if (k.Length == 0) return 0;
            if (t <= k[0].time) return k[0].value;
            if (t >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 1; while (k[i].time < t) i++;
            Keyframe a = k[i - 1], b = k[i];
            float d = b.time - a.time;
            if (d <= 0) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float s = (t - a.time) / d, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * a.outTangent * d
                 + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * b.inTangent * d;
        }
    }
}
