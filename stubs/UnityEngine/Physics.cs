// Stand-in for the Unity engine: Physics.Raycast against mesh colliders, and the 3D colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Carries only point, normal and distance, unlike Unity's RaycastHit, which also reports the
    /// collider, transform, triangle index and texture coordinates.
    /// </summary>
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }

    public static class Physics
    {
        // Nearest front face of an enabled MeshCollider on a layer in layerMask.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            // Only MeshColliders are tested, so box and other colliders are never hit here, unlike
            // Unity, where every collider type can be.
            foreach (var mc in Object.FindObjectsOfType<MeshCollider>())
            {
                if (!mc.enabled || (layerMask & (1 << mc.gameObject.layer)) == 0)
                    continue;
                if (mc.Raycast(ray, maxDistance, out RaycastHit h))
                {
                    hitInfo = h;
                    maxDistance = h.distance;
                    found = true;
                }
            }
            return found;
        }
    }

    public class Collider : Component
    {
        /// <summary>
        /// Always true and read-only here, unlike Unity, where enabled can be set to switch the
        /// collider off.
        /// </summary>
        public bool enabled { get; } = true;
    }

    public class BoxCollider : Collider
    {
    }

    public class MeshCollider : Collider
    {
        Mesh mesh;
        Vector3[] bakedV;
        int[] tris;

        // The collider keeps the mesh data of the moment it is assigned, as Unity bakes it then.
        public Mesh sharedMesh
        {
            get => mesh;
            set { mesh = value; bakedV = value?.rawVertices; tris = value?.rawTriangles; }
        }

        public bool inflateMesh { get; set; }

        // World-space triangles, bucketed on an x/z grid; rebuilt when the mesh or the transform changes.
        Vector3[] cacheV;
        Matrix4x4 cacheMatrix;
        Vector3[] wv;
        Vector3 min, max;
        int nx, nz;
        List<int>[] cells;
        bool flip;

        void Build()
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            if (cacheV == bakedV && cacheMatrix == m)
                return;
            cacheV = bakedV;
            cacheMatrix = m;
            flip = m.determinant < 0;
            Vector3[] v = bakedV;
            wv = new Vector3[v.Length];
            min = Vector3.one * float.MaxValue;
            max = Vector3.one * float.MinValue;
            for (int i = 0; i < v.Length; i++)
            {
                wv[i] = m.MultiplyPoint3x4(v[i]);
                min = Vector3.Min(min, wv[i]);
                max = Vector3.Max(max, wv[i]);
            }
            int n = tris.Length / 3;
            nx = nz = Math.Max(1, (int)Math.Sqrt(n / 2));
            cells = new List<int>[nx * nz];
            for (int t = 0; t < n; t++)
            {
                Vector3 a = wv[tris[t * 3]], b = wv[tris[t * 3 + 1]], c = wv[tris[t * 3 + 2]];
                Cell(Math.Min(a.x, Math.Min(b.x, c.x)), Math.Min(a.z, Math.Min(b.z, c.z)), out int x0, out int z0);
                Cell(Math.Max(a.x, Math.Max(b.x, c.x)), Math.Max(a.z, Math.Max(b.z, c.z)), out int x1, out int z1);
                for (int z = z0; z <= z1; z++)
                    for (int x = x0; x <= x1; x++)
                        (cells[z * nx + x] ??= new List<int>()).Add(t);
            }
        }

        void Cell(float x, float z, out int cx, out int cz)
        {
            cx = Math.Clamp((int)((x - min.x) / (max.x - min.x + 1e-6f) * nx), 0, nx - 1);
            cz = Math.Clamp((int)((z - min.z) / (max.z - min.z + 1e-6f) * nz), 0, nz - 1);
        }

        internal bool Raycast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            if (mesh == null)
                return false;
            Build();
            if (tris.Length < 3)
                return false;
            // Clip the ray to the mesh's world box, then test the triangles of the cells under that part.
            Vector3 o = ray.origin, d = ray.direction.normalized;
            float t0 = 0f, t1 = maxDistance;
            for (int k = 0; k < 3; k++)
            {
                if (Math.Abs(d[k]) < 1e-9f)
                {
                    if (o[k] < min[k] || o[k] > max[k])
                        return false;
                    continue;
                }
                float ta = (min[k] - o[k]) / d[k], tb = (max[k] - o[k]) / d[k];
                t0 = Math.Max(t0, Math.Min(ta, tb));
                t1 = Math.Min(t1, Math.Max(ta, tb));
            }
            if (t0 > t1)
                return false;
            Vector3 p0 = o + d * t0, p1 = o + d * t1;
            Cell(Math.Min(p0.x, p1.x), Math.Min(p0.z, p1.z), out int x0, out int z0);
            Cell(Math.Max(p0.x, p1.x), Math.Max(p0.z, p1.z), out int x1, out int z1);
            float best = maxDistance;
            int bestTri = -1;
            for (int z = z0; z <= z1; z++)
            {
                for (int x = x0; x <= x1; x++)
                {
                    var list = cells[z * nx + x];
                    if (list == null)
                        continue;
                    foreach (int t in list)
                    {
                        float dist = Intersect(o, d, wv[tris[t * 3]], wv[tris[t * 3 + 1]], wv[tris[t * 3 + 2]]);
                        if (dist >= 0 && dist <= best)
                        {
                            best = dist;
                            bestTri = t;
                        }
                    }
                }
            }
            if (bestTri < 0)
                return false;
            Vector3 ta3 = wv[tris[bestTri * 3]], tb3 = wv[tris[bestTri * 3 + 1]], tc3 = wv[tris[bestTri * 3 + 2]];
            hit = new RaycastHit
            {
                point = o + d * best,
                normal = Face(ta3, tb3, tc3),
                distance = best
            };
            return true;
        }

        Vector3 Face(Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 n = Vector3.Cross(b - a, c - a).normalized;
            return flip ? -n : n;
        }

        // Distance along the ray to a front face (Moller-Trumbore), or -1.
        float Intersect(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 e1 = b - a, e2 = c - a;
            float nd = Vector3.Dot(Vector3.Cross(e1, e2), d);
            if (flip ? nd <= 0 : nd >= 0)
                return -1;
            Vector3 p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (Math.Abs(det) < 1e-12f)
                return -1;
            float inv = 1f / det;
            Vector3 s = o - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0 || u > 1)
                return -1;
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(d, q) * inv;
            if (v < 0 || u + v > 1)
                return -1;
            float t = Vector3.Dot(e2, q) * inv;
            return t >= 0 ? t : -1;
        }
    }
}
