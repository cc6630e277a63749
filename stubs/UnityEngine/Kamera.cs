// Stand-in of the Unity engine (rendering): the camera with a real perspective projection, and frustum tests, written from what the game's scripts call.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    /// <summary>
    /// A camera looking along its transform's +z. Viewport (0,0) is bottom-left, (1,1) top-right;
    /// the z of a projected point is its distance along the view axis.
    /// </summary>
    public class Camera : Behaviour
    {
        static readonly List<Camera> tum = new List<Camera>();
        float oran = -1f;

        public Camera() { tum.Add(this); }

        /// <summary>The first enabled camera, in an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                tum.RemoveAll(c => c.yok);
                foreach (var c in tum)
                    if (c.go != null && !c.go.varlik && c.isActiveAndEnabled && c.go.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask { get; set; } = -1;
        public bool allowHDR { get; set; } = true;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        public int pixelWidth => Math.Max(1, (int)Math.Round((targetTexture != null ? targetTexture.width : Screen.width) * rect.width));
        public int pixelHeight => Math.Max(1, (int)Math.Round((targetTexture != null ? targetTexture.height : Screen.height) * rect.height));
        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, pixelWidth, pixelHeight);
            }
        }
        /// <summary>Width over height of the target, unless set.</summary>
        public float aspect { get => oran > 0f ? oran : (float)pixelWidth / pixelHeight; set => oran = value; }

        Vector3 Konum => transform.position;
        Quaternion Yon => transform.rotation;
        float Tan => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 c = Quaternion.Inverse(Yon) * (p - Konum);
            float z = Math.Abs(c.z) < 1e-7f ? (c.z < 0f ? -1e-7f : 1e-7f) : c.z, t = Tan;
            return new Vector3(0.5f + 0.5f * c.x / (z * t * aspect), 0.5f + 0.5f * c.y / (z * t), c.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = WorldToViewportPoint(p); var r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 s)
        {
            var r = pixelRect;
            return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z);
        }
        /// <summary>A ray from the near plane through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 v)
        {
            var d = new Vector3((2f * v.x - 1f) * Tan * aspect, (2f * v.y - 1f) * Tan, 1f);
            Vector3 o = Konum + Yon * (d * nearClipPlane);
            return new Ray(o, Yon * d);
        }
        public Ray ScreenPointToRay(Vector3 s) => ViewportPointToRay(ScreenToViewportPoint(s));
    }

    public static class GeometryUtility
    {
        /// <summary>Left, right, bottom, top, near, far; normals point into the frustum.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera c) { var p = new Plane[6]; CalculateFrustumPlanes(c, p); return p; }
        public static void CalculateFrustumPlanes(Camera c, Plane[] p)
        {
            if (p == null || p.Length != 6) throw new ArgumentException("Planes array must be of length 6.");
            Vector3 o = c.transform.position;
            Quaternion q = c.transform.rotation;
            Vector3 f = q * Vector3.forward, r = q * Vector3.right, u = q * Vector3.up;
            float n = c.nearClipPlane, z = c.farClipPlane;
            float ty = Mathf.Tan(c.fieldOfView * 0.5f * Mathf.Deg2Rad), tx = ty * c.aspect;
            // Her yan düzlem kameranın konumundan geçer; normal, kenar ışınına dik ve içe doğru
            p[0] = new Plane(Vector3.Cross(u, f - r * tx).normalized, o);
            p[1] = new Plane(Vector3.Cross(f + r * tx, u).normalized, o);
            p[2] = new Plane(Vector3.Cross(f - u * ty, r).normalized, o);
            p[3] = new Plane(Vector3.Cross(r, f + u * ty).normalized, o);
            p[4] = new Plane(f, o + f * n);
            p[5] = new Plane(-f, o + f * z);
        }
        /// <summary>False when the box lies wholly outside one of the planes.</summary>
        public static bool TestPlanesAABB(Plane[] p, Bounds b)
        {
            Vector3 m = b.center, e = b.extents;
            foreach (var d in p)
            {
                Vector3 n = d.normal;
                float r = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (Vector3.Dot(n, m) + d.distance + r < 0f) return false;
            }
            return true;
        }
    }
}
