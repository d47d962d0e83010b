// Stand-in for XNA Framework 3.1's Matrix: row-vector matrices with XNA's conventions; System.Numerics
// (which shares them) does the work.
using System.Numerics;

namespace Microsoft.Xna.Framework
{
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity { get { return From(Matrix4x4.Identity); } }

        public Vector3 Translation { get { return new Vector3(M41, M42, M43); } }
        public Vector3 Up { get { return new Vector3(M21, M22, M23); } }
        public Vector3 Forward { get { return new Vector3(-M31, -M32, -M33); } }

        public static Matrix CreateTranslation(Vector3 position)
        {
            return From(Matrix4x4.CreateTranslation(position.X, position.Y, position.Z));
        }

        public static Matrix CreateScale(float scale) { return From(Matrix4x4.CreateScale(scale)); }

        public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            return From(Matrix4x4.CreateFromYawPitchRoll(yaw, pitch, roll));
        }

        public static Matrix CreateRotationY(float radians) { return From(Matrix4x4.CreateRotationY(radians)); }

        public static Matrix CreateFromAxisAngle(Vector3 axis, float angle)
        {
            return From(Matrix4x4.CreateFromAxisAngle(Numerics(axis), angle));
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 target, Vector3 up)
        {
            return From(Matrix4x4.CreateLookAt(Numerics(cameraPosition), Numerics(target), Numerics(up)));
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float near, float far)
        {
            return From(Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, near, far));
        }

        public static Matrix CreateOrthographic(float width, float height, float near, float far)
        {
            return From(Matrix4x4.CreateOrthographic(width, height, near, far));
        }

        public static Matrix operator *(Matrix a, Matrix b) { return From(a.Numerics() * b.Numerics()); }

        private static System.Numerics.Vector3 Numerics(Vector3 v) { return new System.Numerics.Vector3(v.X, v.Y, v.Z); }

        private Matrix4x4 Numerics()
        {
            return new Matrix4x4(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
        }

        private static Matrix From(Matrix4x4 m)
        {
            return new Matrix
            {
                M11 = m.M11, M12 = m.M12, M13 = m.M13, M14 = m.M14,
                M21 = m.M21, M22 = m.M22, M23 = m.M23, M24 = m.M24,
                M31 = m.M31, M32 = m.M32, M33 = m.M33, M34 = m.M34,
                M41 = m.M41, M42 = m.M42, M43 = m.M43, M44 = m.M44
            };
        }
    }
}
