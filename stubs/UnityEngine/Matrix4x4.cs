// Stand-in for the Unity engine: Matrix4x4.
using N = System.Numerics;

namespace UnityEngine
{
    public struct Matrix4x4
    {
        // Unity's matrix acts on column vectors; System.Numerics' on row vectors, so n is its transpose.
        N.Matrix4x4 n;
        Matrix4x4(N.Matrix4x4 n) { this.n = n; }

        public static Matrix4x4 identity => new Matrix4x4(N.Matrix4x4.Identity);

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => new Matrix4x4(
            N.Matrix4x4.CreateScale(s.x, s.y, s.z) * N.Matrix4x4.CreateFromQuaternion(new N.Quaternion(q.x, q.y, q.z, q.w)) * N.Matrix4x4.CreateTranslation(pos.x, pos.y, pos.z));

        public Matrix4x4 inverse => new Matrix4x4(N.Matrix4x4.Invert(n, out N.Matrix4x4 r) ? r : default);
        public float determinant => n.GetDeterminant();

        public Vector3 MultiplyPoint3x4(Vector3 p) { N.Vector3 v = N.Vector3.Transform(new N.Vector3(p.x, p.y, p.z), n); return new Vector3(v.X, v.Y, v.Z); }
        public Vector3 MultiplyVector(Vector3 p) { N.Vector3 v = N.Vector3.TransformNormal(new N.Vector3(p.x, p.y, p.z), n); return new Vector3(v.X, v.Y, v.Z); }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4(b.n * a.n);
        /// <summary>
        /// Compares elements exactly, unlike Unity, which compares columns using Vector4's
        /// approximate equality.
        /// </summary>
        public static bool operator ==(Matrix4x4 a, Matrix4x4 b) => a.n == b.n;
        public static bool operator !=(Matrix4x4 a, Matrix4x4 b) => a.n != b.n;
    }
}
