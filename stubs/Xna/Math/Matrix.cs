// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Matrix (real maths: right-handed, row vectors, v' = v * M).
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Matrix : IEquatable<Matrix>
    {
        public float M11;
        public float M12;
        public float M13;
        public float M14;
        public float M21;
        public float M22;
        public float M23;
        public float M24;
        public float M31;
        public float M32;
        public float M33;
        public float M34;
        public float M41;
        public float M42;
        public float M43;
        public float M44;

        public Matrix(float m11, float m12, float m13, float m14,
            float m21, float m22, float m23, float m24,
            float m31, float m32, float m33, float m34,
            float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        public static Matrix Identity
        {
            get
            {
                return new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
            }
        }

        public Vector3 Up
        {
            get { return new Vector3(M21, M22, M23); }
            set { M21 = value.X; M22 = value.Y; M23 = value.Z; }
        }

        public Vector3 Down
        {
            get { return new Vector3(-M21, -M22, -M23); }
            set { M21 = -value.X; M22 = -value.Y; M23 = -value.Z; }
        }

        public Vector3 Right
        {
            get { return new Vector3(M11, M12, M13); }
            set { M11 = value.X; M12 = value.Y; M13 = value.Z; }
        }

        public Vector3 Left
        {
            get { return new Vector3(-M11, -M12, -M13); }
            set { M11 = -value.X; M12 = -value.Y; M13 = -value.Z; }
        }

        public Vector3 Forward
        {
            get { return new Vector3(-M31, -M32, -M33); }
            set { M31 = -value.X; M32 = -value.Y; M33 = -value.Z; }
        }

        public Vector3 Backward
        {
            get { return new Vector3(M31, M32, M33); }
            set { M31 = value.X; M32 = value.Y; M33 = value.Z; }
        }

        public Vector3 Translation
        {
            get { return new Vector3(M41, M42, M43); }
            set { M41 = value.X; M42 = value.Y; M43 = value.Z; }
        }

        public static Matrix CreateTranslation(float xPosition, float yPosition, float zPosition)
        {
            Matrix m = Identity;
            m.M41 = xPosition;
            m.M42 = yPosition;
            m.M43 = zPosition;
            return m;
        }

        public static Matrix CreateTranslation(Vector3 position)
        {
            return CreateTranslation(position.X, position.Y, position.Z);
        }

        public static void CreateTranslation(ref Vector3 position, out Matrix result)
        {
            result = CreateTranslation(position.X, position.Y, position.Z);
        }

        public static Matrix CreateScale(float xScale, float yScale, float zScale)
        {
            Matrix m = Identity;
            m.M11 = xScale;
            m.M22 = yScale;
            m.M33 = zScale;
            return m;
        }

        public static Matrix CreateScale(Vector3 scales)
        {
            return CreateScale(scales.X, scales.Y, scales.Z);
        }

        public static Matrix CreateScale(float scale)
        {
            return CreateScale(scale, scale, scale);
        }

        public static void CreateScale(float scale, out Matrix result)
        {
            result = CreateScale(scale, scale, scale);
        }

        public static Matrix CreateRotationX(float radians)
        {
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            Matrix m = Identity;
            m.M22 = c;
            m.M23 = s;
            m.M32 = -s;
            m.M33 = c;
            return m;
        }

        public static void CreateRotationX(float radians, out Matrix result)
        {
            result = CreateRotationX(radians);
        }

        public static Matrix CreateRotationY(float radians)
        {
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            Matrix m = Identity;
            m.M11 = c;
            m.M13 = -s;
            m.M31 = s;
            m.M33 = c;
            return m;
        }

        public static void CreateRotationY(float radians, out Matrix result)
        {
            result = CreateRotationY(radians);
        }

        public static Matrix CreateRotationZ(float radians)
        {
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            Matrix m = Identity;
            m.M11 = c;
            m.M12 = s;
            m.M21 = -s;
            m.M22 = c;
            return m;
        }

        public static void CreateRotationZ(float radians, out Matrix result)
        {
            result = CreateRotationZ(radians);
        }

        public static Matrix CreateFromAxisAngle(Vector3 axis, float angle)
        {
            float x = axis.X;
            float y = axis.Y;
            float z = axis.Z;
            float s = (float)Math.Sin(angle);
            float c = (float)Math.Cos(angle);
            float xx = x * x;
            float yy = y * y;
            float zz = z * z;
            float xy = x * y;
            float xz = x * z;
            float yz = y * z;
            Matrix m = Identity;
            m.M11 = xx + c * (1.0f - xx);
            m.M12 = xy - c * xy + s * z;
            m.M13 = xz - c * xz - s * y;
            m.M21 = xy - c * xy - s * z;
            m.M22 = yy + c * (1.0f - yy);
            m.M23 = yz - c * yz + s * x;
            m.M31 = xz - c * xz + s * y;
            m.M32 = yz - c * yz - s * x;
            m.M33 = zz + c * (1.0f - zz);
            return m;
        }

        public static void CreateFromAxisAngle(ref Vector3 axis, float angle, out Matrix result)
        {
            result = CreateFromAxisAngle(axis, angle);
        }

        public static Matrix CreateFromQuaternion(Quaternion quaternion)
        {
            float xx = quaternion.X * quaternion.X;
            float yy = quaternion.Y * quaternion.Y;
            float zz = quaternion.Z * quaternion.Z;
            float xy = quaternion.X * quaternion.Y;
            float zw = quaternion.Z * quaternion.W;
            float zx = quaternion.Z * quaternion.X;
            float yw = quaternion.Y * quaternion.W;
            float yz = quaternion.Y * quaternion.Z;
            float xw = quaternion.X * quaternion.W;
            Matrix m = Identity;
            m.M11 = 1.0f - 2.0f * (yy + zz);
            m.M12 = 2.0f * (xy + zw);
            m.M13 = 2.0f * (zx - yw);
            m.M21 = 2.0f * (xy - zw);
            m.M22 = 1.0f - 2.0f * (zz + xx);
            m.M23 = 2.0f * (yz + xw);
            m.M31 = 2.0f * (zx + yw);
            m.M32 = 2.0f * (yz - xw);
            m.M33 = 1.0f - 2.0f * (yy + xx);
            return m;
        }

        public static void CreateFromQuaternion(ref Quaternion quaternion, out Matrix result)
        {
            result = CreateFromQuaternion(quaternion);
        }

        public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            return CreateFromQuaternion(Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll));
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            Vector3 z = Vector3.Normalize(cameraPosition - cameraTarget);
            Vector3 x = Vector3.Normalize(Vector3.Cross(cameraUpVector, z));
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix(
                x.X, y.X, z.X, 0.0f,
                x.Y, y.Y, z.Y, 0.0f,
                x.Z, y.Z, z.Z, 0.0f,
                -Vector3.Dot(x, cameraPosition), -Vector3.Dot(y, cameraPosition), -Vector3.Dot(z, cameraPosition), 1.0f);
        }

        public static void CreateLookAt(ref Vector3 cameraPosition, ref Vector3 cameraTarget, ref Vector3 cameraUpVector, out Matrix result)
        {
            result = CreateLookAt(cameraPosition, cameraTarget, cameraUpVector);
        }

        public static Matrix CreateWorld(Vector3 position, Vector3 forward, Vector3 up)
        {
            Vector3 z = Vector3.Normalize(-forward);
            Vector3 x = Vector3.Normalize(Vector3.Cross(up, z));
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix(
                x.X, x.Y, x.Z, 0.0f,
                y.X, y.Y, y.Z, 0.0f,
                z.X, z.Y, z.Z, 0.0f,
                position.X, position.Y, position.Z, 1.0f);
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            // This stub checks none of its arguments and computes straight from them, so a near
            // distance equal to the far distance divides by zero. XNA throws
            // ArgumentOutOfRangeException when fieldOfView is not strictly between 0 and Pi, when
            // either plane distance is not positive, or when the near distance is not less than
            // the far distance.
            float yScale = 1.0f / (float)Math.Tan(fieldOfView * 0.5f);
            float xScale = yScale / aspectRatio;
            Matrix m = new Matrix();
            m.M11 = xScale;
            m.M22 = yScale;
            m.M33 = farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
            m.M34 = -1.0f;
            m.M43 = nearPlaneDistance * farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
            return m;
        }

        public static void CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance, out Matrix result)
        {
            result = CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance);
        }

        public static Matrix CreatePerspective(float width, float height, float nearPlaneDistance, float farPlaneDistance)
        {
            Matrix m = new Matrix();
            // The stub accepts any plane distances here and builds the matrix from them as given.
            // XNA throws ArgumentOutOfRangeException when nearPlaneDistance or farPlaneDistance is
            // not positive, or when the near distance is not less than the far distance.
            m.M11 = 2.0f * nearPlaneDistance / width;
            m.M22 = 2.0f * nearPlaneDistance / height;
            m.M33 = farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
            m.M34 = -1.0f;
            m.M43 = nearPlaneDistance * farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
            return m;
        }

        public static Matrix CreatePerspectiveOffCenter(float left, float right, float bottom, float top, float nearPlaneDistance, float farPlaneDistance)
        {
            Matrix m = new Matrix();
            // The stub has no range check on the plane distances, unlike XNA, which throws
            // ArgumentOutOfRangeException when either distance is not positive or the near
            // distance is not less than the far distance.
            m.M11 = 2.0f * nearPlaneDistance / (right - left);
            m.M22 = 2.0f * nearPlaneDistance / (top - bottom);
            m.M31 = (left + right) / (right - left);
            m.M32 = (top + bottom) / (top - bottom);
            m.M33 = farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
            m.M34 = -1.0f;
            m.M43 = nearPlaneDistance * farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
            return m;
        }

        public static Matrix CreateOrthographic(float width, float height, float zNearPlane, float zFarPlane)
        {
            Matrix m = Identity;
            m.M11 = 2.0f / width;
            m.M22 = 2.0f / height;
            m.M33 = 1.0f / (zNearPlane - zFarPlane);
            m.M43 = zNearPlane / (zNearPlane - zFarPlane);
            return m;
        }

        public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane)
        {
            Matrix m = Identity;
            m.M11 = 2.0f / (right - left);
            m.M22 = 2.0f / (top - bottom);
            m.M33 = 1.0f / (zNearPlane - zFarPlane);
            m.M41 = (left + right) / (left - right);
            m.M42 = (top + bottom) / (bottom - top);
            m.M43 = zNearPlane / (zNearPlane - zFarPlane);
            return m;
        }

        public static void CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane, out Matrix result)
        {
            result = CreateOrthographicOffCenter(left, right, bottom, top, zNearPlane, zFarPlane);
        }

        /// <summary>Flattens geometry onto the plane along the light direction (the direction the light comes from).</summary>
        public static Matrix CreateShadow(Vector3 lightDirection, Plane plane)
        {
            Plane p = Plane.Normalize(plane);
            float dot = p.Normal.X * lightDirection.X + p.Normal.Y * lightDirection.Y + p.Normal.Z * lightDirection.Z;
            float a = -p.Normal.X;
            float b = -p.Normal.Y;
            float c = -p.Normal.Z;
            float d = -p.D;
            Matrix m = new Matrix();
            m.M11 = a * lightDirection.X + dot;
            m.M21 = b * lightDirection.X;
            m.M31 = c * lightDirection.X;
            m.M41 = d * lightDirection.X;
            m.M12 = a * lightDirection.Y;
            m.M22 = b * lightDirection.Y + dot;
            m.M32 = c * lightDirection.Y;
            m.M42 = d * lightDirection.Y;
            m.M13 = a * lightDirection.Z;
            m.M23 = b * lightDirection.Z;
            m.M33 = c * lightDirection.Z + dot;
            m.M43 = d * lightDirection.Z;
            m.M44 = dot;
            return m;
        }

        public static void CreateShadow(ref Vector3 lightDirection, ref Plane plane, out Matrix result)
        {
            result = CreateShadow(lightDirection, plane);
        }

        public static Matrix CreateReflection(Plane value)
        {
            Plane p = Plane.Normalize(value);
            float a = -2.0f * p.Normal.X;
            float b = -2.0f * p.Normal.Y;
            float c = -2.0f * p.Normal.Z;
            return new Matrix(
                a * p.Normal.X + 1.0f, b * p.Normal.X, c * p.Normal.X, 0.0f,
                a * p.Normal.Y, b * p.Normal.Y + 1.0f, c * p.Normal.Y, 0.0f,
                a * p.Normal.Z, b * p.Normal.Z, c * p.Normal.Z + 1.0f, 0.0f,
                a * p.D, b * p.D, c * p.D, 1.0f);
        }

        public static Matrix Transpose(Matrix matrix)
        {
            return new Matrix(
                matrix.M11, matrix.M21, matrix.M31, matrix.M41,
                matrix.M12, matrix.M22, matrix.M32, matrix.M42,
                matrix.M13, matrix.M23, matrix.M33, matrix.M43,
                matrix.M14, matrix.M24, matrix.M34, matrix.M44);
        }

        public static void Transpose(ref Matrix matrix, out Matrix result)
        {
            result = Transpose(matrix);
        }

        public float Determinant()
        {
            float s0 = M33 * M44 - M34 * M43;
            float s1 = M32 * M44 - M34 * M42;
            float s2 = M32 * M43 - M33 * M42;
            float s3 = M31 * M44 - M34 * M41;
            float s4 = M31 * M43 - M33 * M41;
            float s5 = M31 * M42 - M32 * M41;
            return M11 * (M22 * s0 - M23 * s1 + M24 * s2)
                - M12 * (M21 * s0 - M23 * s3 + M24 * s4)
                + M13 * (M21 * s1 - M22 * s3 + M24 * s5)
                - M14 * (M21 * s2 - M22 * s4 + M23 * s5);
        }

        public static Matrix Invert(Matrix matrix)
        {
            Matrix result;
            Invert(ref matrix, out result);
            return result;
        }

        public static void Invert(ref Matrix matrix, out Matrix result)
        {
            // Inverse by the 2x2 sub-determinants of the top and bottom row pairs (Laplace expansion).
            float a0 = matrix.M11 * matrix.M22 - matrix.M12 * matrix.M21;
            float a1 = matrix.M11 * matrix.M23 - matrix.M13 * matrix.M21;
            float a2 = matrix.M11 * matrix.M24 - matrix.M14 * matrix.M21;
            float a3 = matrix.M12 * matrix.M23 - matrix.M13 * matrix.M22;
            float a4 = matrix.M12 * matrix.M24 - matrix.M14 * matrix.M22;
            float a5 = matrix.M13 * matrix.M24 - matrix.M14 * matrix.M23;
            float b0 = matrix.M31 * matrix.M42 - matrix.M32 * matrix.M41;
            float b1 = matrix.M31 * matrix.M43 - matrix.M33 * matrix.M41;
            float b2 = matrix.M31 * matrix.M44 - matrix.M34 * matrix.M41;
            float b3 = matrix.M32 * matrix.M43 - matrix.M33 * matrix.M42;
            float b4 = matrix.M32 * matrix.M44 - matrix.M34 * matrix.M42;
            float b5 = matrix.M33 * matrix.M44 - matrix.M34 * matrix.M43;
            float det = a0 * b5 - a1 * b4 + a2 * b3 + a3 * b2 - a4 * b1 + a5 * b0;
            float inv = 1.0f / det;
            Matrix r;
            r.M11 = (matrix.M22 * b5 - matrix.M23 * b4 + matrix.M24 * b3) * inv;
            r.M12 = (-matrix.M12 * b5 + matrix.M13 * b4 - matrix.M14 * b3) * inv;
            r.M13 = (matrix.M42 * a5 - matrix.M43 * a4 + matrix.M44 * a3) * inv;
            r.M14 = (-matrix.M32 * a5 + matrix.M33 * a4 - matrix.M34 * a3) * inv;
            r.M21 = (-matrix.M21 * b5 + matrix.M23 * b2 - matrix.M24 * b1) * inv;
            r.M22 = (matrix.M11 * b5 - matrix.M13 * b2 + matrix.M14 * b1) * inv;
            r.M23 = (-matrix.M41 * a5 + matrix.M43 * a2 - matrix.M44 * a1) * inv;
            r.M24 = (matrix.M31 * a5 - matrix.M33 * a2 + matrix.M34 * a1) * inv;
            r.M31 = (matrix.M21 * b4 - matrix.M22 * b2 + matrix.M24 * b0) * inv;
            r.M32 = (-matrix.M11 * b4 + matrix.M12 * b2 - matrix.M14 * b0) * inv;
            r.M33 = (matrix.M41 * a4 - matrix.M42 * a2 + matrix.M44 * a0) * inv;
            r.M34 = (-matrix.M31 * a4 + matrix.M32 * a2 - matrix.M34 * a0) * inv;
            r.M41 = (-matrix.M21 * b3 + matrix.M22 * b1 - matrix.M23 * b0) * inv;
            r.M42 = (matrix.M11 * b3 - matrix.M12 * b1 + matrix.M13 * b0) * inv;
            r.M43 = (-matrix.M41 * a3 + matrix.M42 * a1 - matrix.M43 * a0) * inv;
            r.M44 = (matrix.M31 * a3 - matrix.M32 * a1 + matrix.M33 * a0) * inv;
            result = r;
        }

        public bool Decompose(out Vector3 scale, out Quaternion rotation, out Vector3 translation)
        {
            translation = new Vector3(M41, M42, M43);
            Vector3 right = new Vector3(M11, M12, M13);
            Vector3 up = new Vector3(M21, M22, M23);
            Vector3 back = new Vector3(M31, M32, M33);
            scale = new Vector3(right.Length(), up.Length(), back.Length());
            if (Determinant() < 0.0f)
            {
                scale.X = -scale.X;
            }
            if (scale.X == 0.0f || scale.Y == 0.0f || scale.Z == 0.0f)
            {
                rotation = Quaternion.Identity;
                return false;
            }
            right /= scale.X;
            up /= scale.Y;
            back /= scale.Z;
            Matrix r = Identity;
            r.Right = right;
            r.Up = up;
            r.Backward = back;
            rotation = Quaternion.CreateFromRotationMatrix(r);
            return true;
        }

        public static Matrix Lerp(Matrix matrix1, Matrix matrix2, float amount)
        {
            return matrix1 + (matrix2 - matrix1) * amount;
        }

        public static void Lerp(ref Matrix matrix1, ref Matrix matrix2, float amount, out Matrix result)
        {
            result = matrix1 + (matrix2 - matrix1) * amount;
        }

        public static Matrix Multiply(Matrix matrix1, Matrix matrix2)
        {
            Matrix result;
            Multiply(ref matrix1, ref matrix2, out result);
            return result;
        }

        public static void Multiply(ref Matrix matrix1, ref Matrix matrix2, out Matrix result)
        {
            Matrix a = matrix1;
            Matrix b = matrix2;
            Matrix r;
            r.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
            r.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
            r.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
            r.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
            r.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
            r.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
            r.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
            r.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
            r.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
            r.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
            r.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
            r.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
            r.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
            r.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
            r.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
            r.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
            result = r;
        }

        public static Matrix Multiply(Matrix matrix1, float scaleFactor)
        {
            return matrix1 * scaleFactor;
        }

        public static Matrix Add(Matrix matrix1, Matrix matrix2)
        {
            return matrix1 + matrix2;
        }

        public static Matrix Subtract(Matrix matrix1, Matrix matrix2)
        {
            return matrix1 - matrix2;
        }

        public static Matrix Negate(Matrix matrix)
        {
            return -matrix;
        }

        public static Matrix Divide(Matrix matrix1, float divider)
        {
            return matrix1 * (1.0f / divider);
        }

        public static Matrix operator *(Matrix matrix1, Matrix matrix2)
        {
            Matrix result;
            Multiply(ref matrix1, ref matrix2, out result);
            return result;
        }

        public static Matrix operator *(Matrix matrix, float scaleFactor)
        {
            return new Matrix(
                matrix.M11 * scaleFactor, matrix.M12 * scaleFactor, matrix.M13 * scaleFactor, matrix.M14 * scaleFactor,
                matrix.M21 * scaleFactor, matrix.M22 * scaleFactor, matrix.M23 * scaleFactor, matrix.M24 * scaleFactor,
                matrix.M31 * scaleFactor, matrix.M32 * scaleFactor, matrix.M33 * scaleFactor, matrix.M34 * scaleFactor,
                matrix.M41 * scaleFactor, matrix.M42 * scaleFactor, matrix.M43 * scaleFactor, matrix.M44 * scaleFactor);
        }

        public static Matrix operator *(float scaleFactor, Matrix matrix)
        {
            return matrix * scaleFactor;
        }

        public static Matrix operator /(Matrix matrix, float divider)
        {
            return matrix * (1.0f / divider);
        }

        public static Matrix operator +(Matrix matrix1, Matrix matrix2)
        {
            return new Matrix(
                matrix1.M11 + matrix2.M11, matrix1.M12 + matrix2.M12, matrix1.M13 + matrix2.M13, matrix1.M14 + matrix2.M14,
                matrix1.M21 + matrix2.M21, matrix1.M22 + matrix2.M22, matrix1.M23 + matrix2.M23, matrix1.M24 + matrix2.M24,
                matrix1.M31 + matrix2.M31, matrix1.M32 + matrix2.M32, matrix1.M33 + matrix2.M33, matrix1.M34 + matrix2.M34,
                matrix1.M41 + matrix2.M41, matrix1.M42 + matrix2.M42, matrix1.M43 + matrix2.M43, matrix1.M44 + matrix2.M44);
        }

        public static Matrix operator -(Matrix matrix1, Matrix matrix2)
        {
            return matrix1 + (-matrix2);
        }

        public static Matrix operator -(Matrix matrix)
        {
            return matrix * -1.0f;
        }

        public static bool operator ==(Matrix matrix1, Matrix matrix2)
        {
            return matrix1.M11 == matrix2.M11 && matrix1.M12 == matrix2.M12 && matrix1.M13 == matrix2.M13 && matrix1.M14 == matrix2.M14
                && matrix1.M21 == matrix2.M21 && matrix1.M22 == matrix2.M22 && matrix1.M23 == matrix2.M23 && matrix1.M24 == matrix2.M24
                && matrix1.M31 == matrix2.M31 && matrix1.M32 == matrix2.M32 && matrix1.M33 == matrix2.M33 && matrix1.M34 == matrix2.M34
                && matrix1.M41 == matrix2.M41 && matrix1.M42 == matrix2.M42 && matrix1.M43 == matrix2.M43 && matrix1.M44 == matrix2.M44;
        }

        public static bool operator !=(Matrix matrix1, Matrix matrix2)
        {
            return !(matrix1 == matrix2);
        }

        public bool Equals(Matrix other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Matrix && this == (Matrix)obj;
        }

        public override int GetHashCode()
        {
            return M11.GetHashCode() + M12.GetHashCode() + M13.GetHashCode() + M14.GetHashCode()
                + M21.GetHashCode() + M22.GetHashCode() + M23.GetHashCode() + M24.GetHashCode()
                + M31.GetHashCode() + M32.GetHashCode() + M33.GetHashCode() + M34.GetHashCode()
                + M41.GetHashCode() + M42.GetHashCode() + M43.GetHashCode() + M44.GetHashCode();
        }

        public override string ToString()
        {
            CultureInfo c = CultureInfo.CurrentCulture;
            return string.Format(c, "{{ {{M11:{0} M12:{1} M13:{2} M14:{3}}} {{M21:{4} M22:{5} M23:{6} M24:{7}}} {{M31:{8} M32:{9} M33:{10} M34:{11}}} {{M41:{12} M42:{13} M43:{14} M44:{15}}} }}",
                M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
        }
    }
}
