// Stand-in for Unity's Matrix4x4 (UnityEngine): own code for the headless run, not Unity's.
using System;
using System.Globalization;
using System.Text;

namespace UnityEngine
{
    // 4x4 matrix stored column by column; mRC is row R, column C. Points are column vectors (M * v).
    [Serializable]
    public struct Matrix4x4 : IEquatable<Matrix4x4>
    {
        public float m00;
        public float m10;
        public float m20;
        public float m30;
        public float m01;
        public float m11;
        public float m21;
        public float m31;
        public float m02;
        public float m12;
        public float m22;
        public float m32;
        public float m03;
        public float m13;
        public float m23;
        public float m33;

        public float this[int row, int column]
        {
            get
            {
                return this[row + column * 4];
            }
            set
            {
                this[row + column * 4] = value;
            }
        }

        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return m00;
                    case 1: return m10;
                    case 2: return m20;
                    case 3: return m30;
                    case 4: return m01;
                    case 5: return m11;
                    case 6: return m21;
                    case 7: return m31;
                    case 8: return m02;
                    case 9: return m12;
                    case 10: return m22;
                    case 11: return m32;
                    case 12: return m03;
                    case 13: return m13;
                    case 14: return m23;
                    case 15: return m33;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: m00 = value; break;
                    case 1: m10 = value; break;
                    case 2: m20 = value; break;
                    case 3: m30 = value; break;
                    case 4: m01 = value; break;
                    case 5: m11 = value; break;
                    case 6: m21 = value; break;
                    case 7: m31 = value; break;
                    case 8: m02 = value; break;
                    case 9: m12 = value; break;
                    case 10: m22 = value; break;
                    case 11: m32 = value; break;
                    case 12: m03 = value; break;
                    case 13: m13 = value; break;
                    case 14: m23 = value; break;
                    case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
        }

        public static Matrix4x4 zero
        {
            get { return new Matrix4x4(); }
        }

        public static Matrix4x4 identity
        {
            get
            {
                Matrix4x4 m = new Matrix4x4();
                m.m00 = 1f;
                m.m11 = 1f;
                m.m22 = 1f;
                m.m33 = 1f;
                return m;
            }
        }

        public bool isIdentity
        {
            get
            {
                for (int r = 0; r < 4; r++)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        if (this[r, c] != (r == c ? 1f : 0f))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        public Matrix4x4 inverse
        {
            get { return Inverse(this); }
        }

        public Vector4 GetColumn(int index)
        {
            return new Vector4(this[0, index], this[1, index], this[2, index], this[3, index]);
        }

        public Vector4 GetRow(int index)
        {
            return new Vector4(this[index, 0], this[index, 1], this[index, 2], this[index, 3]);
        }

        // Affine transform of a point (the bottom row is taken as 0 0 0 1).
        public Vector3 MultiplyPoint3x4(Vector3 point)
        {
            return new Vector3(
                m00 * point.x + m01 * point.y + m02 * point.z + m03,
                m10 * point.x + m11 * point.y + m12 * point.z + m13,
                m20 * point.x + m21 * point.y + m22 * point.z + m23);
        }

        public Vector3 MultiplyVector(Vector3 vector)
        {
            return new Vector3(
                m00 * vector.x + m01 * vector.y + m02 * vector.z,
                m10 * vector.x + m11 * vector.y + m12 * vector.z,
                m20 * vector.x + m21 * vector.y + m22 * vector.z);
        }

        public static Matrix4x4 Translate(Vector3 vector)
        {
            Matrix4x4 m = identity;
            m.m03 = vector.x;
            m.m13 = vector.y;
            m.m23 = vector.z;
            return m;
        }

        public static Matrix4x4 Scale(Vector3 vector)
        {
            Matrix4x4 m = new Matrix4x4();
            m.m00 = vector.x;
            m.m11 = vector.y;
            m.m22 = vector.z;
            m.m33 = 1f;
            return m;
        }

        /// <summary>
        /// Unity's Matrix4x4.Rotate assumes a unit quaternion and uses a factor of 2 as is. This
        /// stub goes through TRS, which divides by the squared length, so a non-unit q still gives
        /// a pure rotation here, where Unity's result would also be scaled or skewed.
        /// </summary>
        public static Matrix4x4 Rotate(Quaternion q)
        {
            return TRS(Vector3.zero, q, Vector3.one);
        }

        // Translation * Rotation * Scale.
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            double x = q.x;
            double y = q.y;
            double z = q.z;
            double w = q.w;
            double n = x * x + y * y + z * z + w * w;
            double k = n > 0.0 ? 2.0 / n : 0.0;

            double xx = x * x * k;
            double yy = y * y * k;
            double zz = z * z * k;
            double xy = x * y * k;
            double xz = x * z * k;
            double yz = y * z * k;
            double wx = w * x * k;
            double wy = w * y * k;
            double wz = w * z * k;

            Matrix4x4 m = new Matrix4x4();
            m.m00 = (float)((1.0 - (yy + zz)) * s.x);
            m.m10 = (float)((xy + wz) * s.x);
            m.m20 = (float)((xz - wy) * s.x);
            m.m01 = (float)((xy - wz) * s.y);
            m.m11 = (float)((1.0 - (xx + zz)) * s.y);
            m.m21 = (float)((yz + wx) * s.y);
            m.m02 = (float)((xz + wy) * s.z);
            m.m12 = (float)((yz - wx) * s.z);
            m.m22 = (float)((1.0 - (xx + yy)) * s.z);
            m.m03 = pos.x;
            m.m13 = pos.y;
            m.m23 = pos.z;
            m.m33 = 1f;
            return m;
        }

        // OpenGL-style projection: camera looks down -Z, clip z in [-w, w]. fov is vertical, in degrees.
        public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
        {
            double f = 1.0 / Math.Tan(fov * Math.PI / 360.0);
            double depth = zNear - zFar;
            Matrix4x4 m = new Matrix4x4();
            m.m00 = (float)(f / aspect);
            m.m11 = (float)f;
            m.m22 = (float)((zFar + zNear) / depth);
            m.m23 = (float)(2.0 * zFar * zNear / depth);
            m.m32 = -1f;
            return m;
        }

        public static Matrix4x4 Ortho(float left, float right, float bottom, float top, float zNear, float zFar)
        {
            Matrix4x4 m = identity;
            m.m00 = 2f / (right - left);
            m.m11 = 2f / (top - bottom);
            m.m22 = -2f / (zFar - zNear);
            m.m03 = -(right + left) / (right - left);
            m.m13 = -(top + bottom) / (top - bottom);
            m.m23 = -(zFar + zNear) / (zFar - zNear);
            return m;
        }

        // General inverse by cofactors; a singular matrix gives the zero matrix.
        public static Matrix4x4 Inverse(Matrix4x4 m)
        {
            double[] inv;
            double det;
            if (!Invert(m, out inv, out det))
            {
                return zero;
            }
            Matrix4x4 r = new Matrix4x4();
            for (int i = 0; i < 16; i++)
            {
                r[i] = (float)inv[i];
            }
            return r;
        }

        // Works on a row-major copy: a[r * 4 + c].
        private static bool Invert(Matrix4x4 m, out double[] result, out double det)
        {
            double[] a = new double[16];
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    a[r * 4 + c] = m[r, c];
                }
            }

            double s0 = a[0] * a[5] - a[4] * a[1];
            double s1 = a[0] * a[6] - a[4] * a[2];
            double s2 = a[0] * a[7] - a[4] * a[3];
            double s3 = a[1] * a[6] - a[5] * a[2];
            double s4 = a[1] * a[7] - a[5] * a[3];
            double s5 = a[2] * a[7] - a[6] * a[3];

            double c5 = a[10] * a[15] - a[14] * a[11];
            double c4 = a[9] * a[15] - a[13] * a[11];
            double c3 = a[9] * a[14] - a[13] * a[10];
            double c2 = a[8] * a[15] - a[12] * a[11];
            double c1 = a[8] * a[14] - a[12] * a[10];
            double c0 = a[8] * a[13] - a[12] * a[9];

            det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
            result = null;
            if (det == 0.0 || double.IsNaN(det) || double.IsInfinity(det))
            {
                return false;
            }
            double id = 1.0 / det;

            double[] b = new double[16];
            b[0] = (a[5] * c5 - a[6] * c4 + a[7] * c3) * id;
            b[1] = (-a[1] * c5 + a[2] * c4 - a[3] * c3) * id;
            b[2] = (a[13] * s5 - a[14] * s4 + a[15] * s3) * id;
            b[3] = (-a[9] * s5 + a[10] * s4 - a[11] * s3) * id;

            b[4] = (-a[4] * c5 + a[6] * c2 - a[7] * c1) * id;
            b[5] = (a[0] * c5 - a[2] * c2 + a[3] * c1) * id;
            b[6] = (-a[12] * s5 + a[14] * s2 - a[15] * s1) * id;
            b[7] = (a[8] * s5 - a[10] * s2 + a[11] * s1) * id;

            b[8] = (a[4] * c4 - a[5] * c2 + a[7] * c0) * id;
            b[9] = (-a[0] * c4 + a[1] * c2 - a[3] * c0) * id;
            b[10] = (a[12] * s4 - a[13] * s2 + a[15] * s0) * id;
            b[11] = (-a[8] * s4 + a[9] * s2 - a[11] * s0) * id;

            b[12] = (-a[4] * c3 + a[5] * c1 - a[6] * c0) * id;
            b[13] = (a[0] * c3 - a[1] * c1 + a[2] * c0) * id;
            b[14] = (-a[12] * s3 + a[13] * s1 - a[14] * s0) * id;
            b[15] = (a[8] * s3 - a[9] * s1 + a[10] * s0) * id;

            // Back to column-major index order (row + col * 4).
            result = new double[16];
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    result[r + c * 4] = b[r * 4 + c];
                }
            }
            return true;
        }

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            Matrix4x4 res = new Matrix4x4();
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    res[r, c] = lhs[r, 0] * rhs[0, c] + lhs[r, 1] * rhs[1, c] + lhs[r, 2] * rhs[2, c] + lhs[r, 3] * rhs[3, c];
                }
            }
            return res;
        }

        public bool Equals(Matrix4x4 other)
        {
            for (int i = 0; i < 16; i++)
            {
                if (!this[i].Equals(other[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object other)
        {
            return other is Matrix4x4 && Equals((Matrix4x4)other);
        }

        public override int GetHashCode()
        {
            return GetColumn(0).GetHashCode() ^ (GetColumn(1).GetHashCode() << 2) ^ (GetColumn(2).GetHashCode() >> 2) ^ (GetColumn(3).GetHashCode() >> 1);
        }

        public override string ToString()
        {
            return ToString("F5");
        }

        public string ToString(string format)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            StringBuilder sb = new StringBuilder();
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    sb.Append(this[r, c].ToString(format, ci));
                    sb.Append(c < 3 ? "\t" : "\n");
                }
            }
            return sb.ToString();
        }
    }
}
