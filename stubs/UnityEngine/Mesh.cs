// Stand-in for the Unity engine: meshes kept as data, mesh filters, primitive shapes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Cube = 3
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Vector3[] _normals = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        int[] _triangles = new int[0];
        internal Object owner;

        public Mesh()
        {
        }

        internal Mesh(Mesh source)
        {
            name = source.name + " Instance";
            _vertices = source._vertices;
            _normals = source._normals;
            _uv = source._uv;
            _triangles = source._triangles;
            bounds = source.bounds;
        }

        public Bounds bounds { get; private set; }

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set { _vertices = (Vector3[])value.Clone(); RecalculateBounds(); }
        }

        /// <summary>
        /// Any length is accepted for normals and uv here, unlike Unity, which rejects arrays whose
        /// size differs from the vertex count.
        /// </summary>
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])_uv.Clone(); set => _uv = (Vector2[])value.Clone(); }

        /// <summary>
        /// Indices are not checked against the vertex count here, unlike Unity, which refuses
        /// triangles that reference out-of-range vertices.
        /// </summary>
        public int[] triangles
        {
            get => (int[])_triangles.Clone();
            set => _triangles = (int[])value.Clone();
        }

        // Read-only views for the stand-in's own use (raycasts).
        internal Vector3[] rawVertices => _vertices;
        internal int[] rawTriangles => _triangles;

        public void Clear()
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _uv = new Vector2[0];
            _triangles = new int[0];
            bounds = default(Bounds);
        }

        public void MarkDynamic()
        {
        }

        /// <summary>
        /// Does nothing here, unlike Unity, which computes tangents from the vertices, normals and
        /// UVs.
        /// </summary>
        public void RecalculateTangents()
        {
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = default(Bounds);
                return;
            }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (var v in _vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < _triangles.Length; i += 3)
            {
                int a = _triangles[i], b = _triangles[i + 1], c = _triangles[i + 2];
                Vector3 f = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                n[a] += f;
                n[b] += f;
                n[c] += f;
            }
            for (int i = 0; i < n.Length; i++)
                n[i] = n[i].normalized;
            _normals = n;
        }

        /// <summary>
        /// mergeSubMeshes is ignored and the result has one index list, unlike Unity, which keeps a
        /// submesh per instance when it is false.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();
            foreach (var ci in combine)
            {
                if (ci.mesh == null)
                    continue;
                Mesh m = ci.mesh;
                Matrix4x4 t = useMatrices ? ci.transform : Matrix4x4.identity;
                int offset = verts.Count;
                foreach (var v in m._vertices)
                    verts.Add(t.MultiplyPoint3x4(v));
                for (int i = 0; i < m._vertices.Length; i++)
                    norms.Add(i < m._normals.Length ? t.MultiplyVector(m._normals[i]).normalized : Vector3.zero);
                for (int i = 0; i < m._vertices.Length; i++)
                    uvs.Add(i < m._uv.Length ? m._uv[i] : Vector2.zero);
                foreach (var i in m._triangles)
                    tris.Add(i + offset);
            }
            _vertices = verts.ToArray();
            _normals = norms.ToArray();
            _uv = uvs.ToArray();
            _triangles = tris.ToArray();
            RecalculateBounds();
        }

        // Geometry of GameObject.CreatePrimitive: a unit cube centred on the origin, 24 vertices.
        internal static Mesh CreatePrimitiveMesh(PrimitiveType type)
        {
            // Any type other than Cube throws here, unlike Unity, which also builds spheres,
            // capsules, cylinders, planes and quads.
            if (type != PrimitiveType.Cube)
                throw new NotSupportedException("Primitive " + type + " is not in the stand-in");
            var m = new Mesh { name = "Cube" };
            Vector3[] axes = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            var verts = new Vector3[24];
            var norms = new Vector3[24];
            var uvs = new Vector2[24];
            var tris = new int[36];
            for (int f = 0; f < 6; f++)
            {
                Vector3 n = axes[f];
                Vector3 u = f < 2 ? Vector3.forward : Vector3.right;
                Vector3 v = Vector3.Cross(n, u);
                for (int k = 0; k < 4; k++)
                {
                    float su = (k == 1 || k == 2) ? 0.5f : -0.5f, sv = k >= 2 ? 0.5f : -0.5f;
                    verts[f * 4 + k] = n * 0.5f + u * su + v * sv;
                    norms[f * 4 + k] = n;
                    uvs[f * 4 + k] = new Vector2(su + 0.5f, sv + 0.5f);
                }
                int[] q = { 0, 1, 2, 0, 2, 3 };
                for (int k = 0; k < 6; k++)
                    tris[f * 6 + k] = f * 4 + q[k];
            }
            m._vertices = verts;
            m._normals = norms;
            m._uv = uvs;
            m._triangles = tris;
            m.RecalculateBounds();
            return m;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get
            {
                if (sharedMesh != null && sharedMesh.owner != this)
                    sharedMesh = new Mesh(sharedMesh) { owner = this };
                return sharedMesh;
            }
            set => sharedMesh = value;
        }
    }
}
