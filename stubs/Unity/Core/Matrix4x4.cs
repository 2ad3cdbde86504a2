// Stand-in for Unity's Matrix4x4 (UnityEngine): mRowColumn fields, column vectors (M * point), TRS.
namespace UnityEngine
{
    public struct Matrix4x4
    {
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;
        public float m30, m31, m32, m33;

        public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            var x = rotation * new Vector3(scale.x, 0f, 0f);
            var y = rotation * new Vector3(0f, scale.y, 0f);
            var z = rotation * new Vector3(0f, 0f, scale.z);
            return new Matrix4x4
            {
                m00 = x.x, m01 = y.x, m02 = z.x, m03 = position.x,
                m10 = x.y, m11 = y.y, m12 = z.y, m13 = position.y,
                m20 = x.z, m21 = y.z, m22 = z.z, m23 = position.z,
                m33 = 1f,
            };
        }

        public Matrix4x4 inverse
        {
            get
            {
                System.Numerics.Matrix4x4.Invert(ToNumerics(), out var inv);
                return FromNumerics(inv);
            }
        }

        public Vector3 MultiplyPoint3x4(Vector3 p)
        {
            return new Vector3(
                m00 * p.x + m01 * p.y + m02 * p.z + m03,
                m10 * p.x + m11 * p.y + m12 * p.z + m13,
                m20 * p.x + m21 * p.y + m22 * p.z + m23);
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            // the same layout on both sides, so the product is Unity's a * b
            return FromNumerics(System.Numerics.Matrix4x4.Multiply(a.ToNumerics(), b.ToNumerics()));
        }

        private System.Numerics.Matrix4x4 ToNumerics()
        {
            return new System.Numerics.Matrix4x4(
                m00, m01, m02, m03,
                m10, m11, m12, m13,
                m20, m21, m22, m23,
                m30, m31, m32, m33);
        }

        private static Matrix4x4 FromNumerics(System.Numerics.Matrix4x4 n)
        {
            return new Matrix4x4
            {
                m00 = n.M11, m01 = n.M12, m02 = n.M13, m03 = n.M14,
                m10 = n.M21, m11 = n.M22, m12 = n.M23, m13 = n.M24,
                m20 = n.M31, m21 = n.M32, m22 = n.M33, m23 = n.M34,
                m30 = n.M41, m31 = n.M42, m32 = n.M43, m33 = n.M44,
            };
        }
    }
}
