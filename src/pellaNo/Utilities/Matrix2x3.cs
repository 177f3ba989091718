/*
 * Holds a 2D affine transform as three Vector2 columns. Cx and Cy form the linear part and Cw the
 * translation, like a 3x3 matrix whose bottom row is implicitly (0, 0, 1). Points are transformed
 * with operator * or Vector2Multiply, and transforms are combined with operator * or
 * Matrix2x3Multiply; in a * b, b is applied first and then a. The ref methods write into an
 * existing struct instead of returning a new one, and each static property builds a fresh value on
 * every access.
 */
using System;
using UnityEngine;

namespace pellaNo.Utilities
{
    /// <summary>
    /// A 2x3 matrix. (based off of the 3x3 from http://wiki.unity3d.com/index.php?title=Matrix3x3) 
    /// </summary>
    [Serializable]
    public struct Matrix2x3
    {
        /// <summary>
        /// Image of the unit x axis before translation.
        /// </summary>
        public Vector2 Cx;
        public Vector2 Cy;
        /// <summary>
        /// Translation, added to every transformed point.
        /// </summary>
        public Vector2 Cw;

        public Matrix2x3(Vector2 cx, Vector2 cy, Vector3 cw)
        {
            this.Cx = cx;
            this.Cy = cy;
            this.Cw = cw;
        }

        public Matrix2x3(Matrix2x3 matrix)
        {
            Cx = matrix.Cx;
            Cy = matrix.Cy;
            Cw = matrix.Cw;
        }

        #region properties

        /// <summary>
        /// Each of these has zero translation: inverseY negates y, inverseX negates x, inverse
        /// negates both, and zero maps every point to the origin.
        /// </summary>
        public static Matrix2x3 inverseY { get { return new Matrix2x3(new Vector2(1.0F, 0), new Vector2(0, -1.0F), new Vector2(0, 0)); } }
        public static Matrix2x3 inverseX { get { return new Matrix2x3(new Vector2(-1.0F, 0), new Vector2(0, 1.0F), new Vector2(0, 0)); } }
        public static Matrix2x3 identity { get { return new Matrix2x3(new Vector2(1.0F, 0), new Vector2(0, 1.0F), new Vector2(0, 0)); } }
        public static Matrix2x3 inverse { get { return new Matrix2x3(new Vector2(-1.0F, 0), new Vector2(0, -1.0F), new Vector2(0, 0)); } }
        public static Matrix2x3 zero { get { return new Matrix2x3(new Vector2(0, 0), new Vector2(0, 0), new Vector2(0, 0)); } }

        #endregion

        /// <summary>
        /// A fast way to multiply a Vector2 with a Matrix2x3
        /// </summary>
        /// <param name="ret"></param>
        /// <param name="a"></param>
        /// <param name="b"></param>
        public static void Vector2Multiply(ref Vector2 ret, Matrix2x3 a, Vector2 b)
        {
            // Computes ret = a * b for a point. For example, an identity linear part with Cw (2,
            // 3) moves (1, 1) to (3, 4).
            ret.x = a.Cx.x * b.x +
                    a.Cy.x * b.y +
                    a.Cw.x;
            ret.y = a.Cx.y * b.x +
                    a.Cy.y * b.y +
                    a.Cw.y;
        }

        /// <summary>
        /// A fast way to multiply two Matices together
        /// </summary>
        /// <param name="ret"></param>
        /// <param name="a"></param>
        /// <param name="b"></param>
        public static void Matrix2x3Multiply(ref Matrix2x3 ret, Matrix2x3 a, Matrix2x3 b)
        {
            // The result applies b and then a, so b.Cw passes through a's linear part before a.Cw
            // is added. For example, if both have identity linear parts with a.Cw (1, 2) and b.Cw
            // (3, 0), the result has Cw (4, 2). Because a and b are struct copies, ret may be the
            // same variable as either input.
            ret.Cx.x = a.Cx.x * b.Cx.x + a.Cy.x * b.Cx.y;
            ret.Cx.y = a.Cx.y * b.Cx.x + a.Cy.y * b.Cx.y;

            ret.Cy.x = a.Cx.x * b.Cy.x + a.Cy.x * b.Cy.y;
            ret.Cy.y = a.Cx.y * b.Cy.x + a.Cy.y * b.Cy.y;

            ret.Cw.x = a.Cx.x * b.Cw.x + a.Cy.x * b.Cw.y + a.Cw.x;
            ret.Cw.y = a.Cx.y * b.Cw.x + a.Cy.y * b.Cw.y + a.Cw.y;
        }

        /// <summary>
        /// A fast way to scale a Matrix using the components of a Vector2
        /// </summary>
        /// <param name="ret"></param>
        /// <param name="a"></param>
        /// <param name="v"></param>
        public static void Vector2Multiply(ref Matrix2x3 ret, Matrix2x3 a, Vector2 v)
        {

            // Multiplies every x component by v.x and every y component by v.y, Cw included, so
            // the output of a is scaled. For example, v (2, 1) doubles the x of each transformed
            // point.
            ret.Cx.x = a.Cx.x * v.x;
            ret.Cx.y = a.Cx.y * v.y;

            ret.Cy.x = a.Cy.x * v.x;
            ret.Cy.y = a.Cy.y * v.y;

            ret.Cw.x = a.Cw.x * v.x;
            ret.Cw.y = a.Cw.y * v.y;
                                
        }
        /// <summary>
        /// A fast way to get the rotation Matrix2x3 that represents the satuption of an angle and a translation
        /// </summary>
        /// <param name="ret"></param>
        /// <param name="angle"></param>
        /// <param name="pos"></param>
        public static void Matrix2x3Rotation(ref Matrix2x3 ret, float angle, Vector2 pos)
        {
            // The angle is in radians and the rotation is counterclockwise: π/2 sends (1, 0) to
            // (0, 1), and then pos is added as the translation.
            float c = Mathf.Cos(angle);
            float s = Mathf.Sin(angle);

            ret.Cx.x = c;
            ret.Cy.x = -s;

            ret.Cx.y = s;
            ret.Cy.y = c;

            ret.Cw.x = pos.x;
            ret.Cw.y = pos.y;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 23 + Cx.GetHashCode();
            hash = hash * 23 + Cy.GetHashCode();
            hash = hash * 23 + Cw.GetHashCode();
            return hash;
        }

        public override bool Equals(System.Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj is Matrix2x3)
            {
                Matrix2x3 m = (Matrix2x3)obj;
                // Agrees with operator ==, comparing all three columns with Vector2 equality.
                return (Cx == m.Cx) && (Cy == m.Cy) && (Cw == m.Cw);
            }

            return false;
        }

        public override string ToString()
        {
            return "Matrix2x3(cx: " + Cx + " | cy: " + Cy + " | cw: " + Cw + ")";
        }


        #region operators

        public static bool operator == (Matrix2x3 a, Matrix2x3 b)
        {
            if (a.Cx != b.Cx)
            {
                return false;
            }
            if (a.Cy != b.Cy)
            {
                return false;
            }
            if (a.Cw != b.Cw)
            {
                return false;
            }

            return true;
        }

        public static bool operator != (Matrix2x3 a, Matrix2x3 b)
        {
            return !(a == b);
        }

        public static Vector2 operator *(Matrix2x3 a, Vector2 b)
        {
            return new Vector2 {
                x = a.Cx.x * b.x +
                    a.Cy.x * b.y +
                    a.Cw.x,

                y = a.Cx.y * b.x +
                    a.Cy.y * b.y +
                    a.Cw.y
            };
        }

        public static Matrix2x3 operator *(Matrix2x3 a, float f)
        {
            // Also scales the translation, not only the linear part.
            Matrix2x3 ret = new Matrix2x3();
            ret.Cx.x = a.Cx.x * f;
            ret.Cx.y = a.Cx.y * f;

            ret.Cy.x = a.Cy.x * f;
            ret.Cy.y = a.Cy.y * f;

            ret.Cw.x = a.Cw.x * f;
            ret.Cw.y = a.Cw.y * f;

            return ret;
        }


        public static Matrix2x3 operator *(Matrix2x3 a, Matrix2x3 b)
        {
            // Same composition as Matrix2x3Multiply, but it returns a new value.
            Matrix2x3 ret = new Matrix2x3();

            ret.Cx.x = a.Cx.x * b.Cx.x + a.Cy.x * b.Cx.y;
            ret.Cx.y = a.Cx.y * b.Cx.x + a.Cy.y * b.Cx.y;

            ret.Cy.x = a.Cx.x * b.Cy.x + a.Cy.x * b.Cy.y;
            ret.Cy.y = a.Cx.y * b.Cy.x + a.Cy.y * b.Cy.y;

            ret.Cw.x = a.Cx.x * b.Cw.x + a.Cy.x * b.Cw.y + a.Cw.x;
            ret.Cw.y = a.Cx.y * b.Cw.x + a.Cy.y * b.Cw.y + a.Cw.y;

            return ret;
        }
        #endregion
    }
}
