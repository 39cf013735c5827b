/*
 * Holds a 2D affine transform as the six elements of a System.Drawing Matrix. Values come from a
 * comma-separated string, a Matrix, a rectangle-to-rectangle fit or raw numbers, and ToString and
 * ToMatrix turn them back. Append, Translate, Scale, Rotate and the skews each add a step that
 * runs before the existing mapping, so the call made last acts first on a point.
 */
using System;
using System.Globalization;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Fenrinix.Core.Utils
{
	public struct Transform
	{
        public static readonly Transform Identity = new Transform(1f, 0f, 0f, 1f, 0f, 0f);
        public static readonly Transform Null     = new Transform(0f, 0f, 0f, 0f, 0f, 0f);

        #region Types and properties

        /// <summary>
        /// A point maps to x' = A·x + C·y + X and y' = B·x + D·y + Y, in Matrix.Elements order.
        /// </summary>
        public float
            A,	// Represents element (1, 1) in the transform matrix
            B,	// Represents element (1, 2) in the transform matrix
            C,	// Represents element (2, 1) in the transform matrix
            D,	// Represents element (2, 2) in the transform matrix
            X,	// Represents element (3, 1) in the transform matrix
            Y;	// Represents element (3, 2) in the transform matrix

        #endregion

        #region Static methods

        /// <summary>
        /// Needs exactly six comma-separated invariant-culture numbers, e.g. "1,0,0,1,10,20" for a
        /// shift of (10, 20); null, another count or a bad number returns false with Identity in
        /// the output.
        /// </summary>
        public static bool TryParse(string str, out Transform transform)
        {
            transform = Identity;
            if (str == null)
                return false;
            string[] elements = str.Split(new char[] {','});
            if (elements.Length == 6)
            {
                float a, b, c, d, x, y;
                if (float.TryParse(elements[0], NumberStyles.Number | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out a) &&
                    float.TryParse(elements[1], NumberStyles.Number | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out b) &&
                    float.TryParse(elements[2], NumberStyles.Number | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out c) &&
                    float.TryParse(elements[3], NumberStyles.Number | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out d) &&
                    float.TryParse(elements[4], NumberStyles.Number | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out x) &&
                    float.TryParse(elements[5], NumberStyles.Number | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out y))
                {
                    transform = new Transform(a, b, c, d, x, y);
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Constructors

        public Transform(Matrix m)
        {
            float[] elements = m.Elements;
            A = elements[0];
            B = elements[1];
            C = elements[2];
            D = elements[3];
            X = elements[4];
            Y = elements[5];
        }

        /// <summary>
        /// Fits rectangle a onto b without rotation: for a = (0, 0, 10, 10) and b = (5, 5, 20, 20),
        /// A = D = 2 and X = Y = 5, so (10, 10) lands on (25, 25). A zero-sized a gives infinite or
        /// NaN elements, not an exception.
        /// </summary>
        public Transform(RectangleF a, RectangleF b)
        {
            A = b.Width / a.Width;
            B = 0;
            C = 0;
            D = b.Height / a.Height;
            X = -a.X * b.Width / a.Width + b.X;
            Y = -a.Y * b.Height / a.Height + b.Y;
        }

        public Transform(PointF p) : this(1, 0, 0, 1, p.X, p.Y)
        {
        }

        public Transform(float a, float b, float c, float d, float x, float y)
        {
            A = a;
            B = b;
            C = c;
            D = d;
            X = x;
            Y = y;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Inverts a copy, so this value is unchanged; a singular transform yields Identity.
        /// </summary>
        public Transform Inverse
        {
            get
            {
                Transform result = this;
                result.Invert();
                return result;
            }
        }

        /// <summary>
        /// True for a positive scale on each axis with no rotation or skew; translation may be
        /// anything.
        /// </summary>
        public bool IsPrimitive
        {
            get
            {
                return A > 0 && B == 0 && C == 0 && D > 0;
            }
        }

        /// <summary>
        /// Three or more zeros among A, B, C, D leaves at most one non-zero linear term; Identity,
        /// with two zeros, does not count.
        /// </summary>
        public bool IsInvalid
        {
            get
            {
                int r = 0;
                if (A == 0) ++r;
                if (B == 0) ++r;
                if (C == 0) ++r;
                if (D == 0) ++r;
                return r >= 3;
            }
        }

        public bool IsIdentity
        {
            get
            {
                return A == 1 &&
                    B == 0 &&
                    C == 0 &&
                    D == 1 &&
                    X == 0 &&
                    Y == 0;
            }
        }

        public bool IsNull
        {
            get
            {
                return A == 0 &&
                    B == 0 &&
                    C == 0 &&
                    D == 0 &&
                    X == 0 &&
                    Y == 0;
            }
        }

        #endregion

        #region Public methods

        public PointF Apply(float x, float y)
        {
            return Apply(new PointF(x, y));
        }

        /// <summary>
        /// The original X is saved because p.X is overwritten before the Y formula needs it.
        /// </summary>
        public PointF Apply(PointF p)
        {
            float x = p.X;

            p.X = A * p.X + C * p.Y + X;
            p.Y = B * x + D * p.Y + Y;

            return p;
        }

        /// <summary>
        /// Changes the array in place and returns that same array.
        /// </summary>
        public PointF[] Apply(PointF[] p)
        {
            for (int i = 0; i < p.Length; ++i)
            {
                float x = p[i].X;
                float y = p[i].Y;

                p[i].X = A * x + C * y + X;
                p[i].Y = B * x + D * y + Y;
            }

            return p;
        }

        /// <summary>
        /// Returns the bounds of the four transformed corners; rotating (0, 0, 2, 1) by π/2 moves
        /// them to about (0, 0), (-1, 0), (-1, 2), (0, 2), giving (-1, 0, 1, 2).
        /// </summary>
        public RectangleF Apply(RectangleF r)
        {
            PointF[] points = Apply(new PointF[] {
                new PointF(r.X, r.Y),
                new PointF(r.X, r.Y + r.Height),
                new PointF(r.X + r.Width, r.Y + r.Height),
                new PointF(r.X + r.Width, r.Y)
            });
            PointF minp = points[0];
            PointF maxp = points[0];
            for (int i = 1; i < 4; ++i)
            {
                PointF p = points[i];
                // Min and max start at the same corner, so a value can beat only one of them.
                if (p.X < minp.X)
                    minp.X = p.X;
                else if (p.X > maxp.X)
                    maxp.X = p.X;
                if (p.Y < minp.Y)
                    minp.Y = p.Y;
                else if (p.Y > maxp.Y)
                    maxp.Y = p.Y;
            }
            return new RectangleF(minp.X, minp.Y, maxp.X - minp.X, maxp.Y - minp.Y);
        }

        /// <summary>
        /// That runs first and the current mapping second: the new A is that.A·A + that.B·C, and
        /// the new offset is that's offset run through this mapping. Locals hold all six results
        /// because each formula reads the old fields.
        /// </summary>
        public void Append(Transform that)
        {
            float _A = that.A * A + that.B * C;
            float _B = that.A * B + that.B * D;
            float _C = that.C * A + that.D * C;
            float _D = that.C * B + that.D * D;
            float _X = that.X * A + that.Y * C + X;
            float _Y = that.X * B + that.Y * D + Y;

            A = _A;
            B = _B;
            C = _C;
            D = _D;
            X = _X;
            Y = _Y;
        }

        public void Append(float a, float b, float c, float d, float x, float y)
        {
            Append(new Transform(a, b, c, d, x, y));
        }

        /// <summary>
        /// Angle is in radians; the step maps (x, y) to (cos·x − sin·y, sin·x + cos·y), so π/2
        /// turns (1, 0) into (0, 1).
        /// </summary>
        public void Rotate(float angle)
        {
            float sin = (float)Math.Sin(angle);
            float cos = (float)Math.Cos(angle);

            Append(new Transform(cos, sin, -sin, cos, 0, 0));
        }

        /// <summary>
        /// Since later calls act first, a point is shifted by −c, rotated, then shifted back by c.
        /// </summary>
        public void Rotate(float angle, PointF c)
        {
            Translate(c.X, c.Y);
            Rotate(angle);
            Translate(-c.X, -c.Y);
        }

        public void RotateInDegrees(float angle)
        {
            Rotate(angle * (float)Math.PI / 180f);
        }

        public void RotateInDegrees(float angle, PointF c)
        {
            Rotate(angle * (float)Math.PI / 180f, c);
        }

        /// <summary>
        /// Scaling A, B (the x terms) and C, D (the y terms) while X and Y stay equals a scale step
        /// run before the existing mapping.
        /// </summary>
        public void Scale(float v)
        {
            A *= v;
            B *= v;
            C *= v;
            D *= v;
        }

        public void Scale(SizeF s)
        {
            A *= s.Width;
            B *= s.Width;
            C *= s.Height;
            D *= s.Height;
        }

        public void Scale(float w, float h)
        {
            A *= w;
            B *= w;
            C *= h;
            D *= h;
        }

        /// <summary>
        /// Angle in radians; x gains tan(angle)·y, so π/4 maps (0, 1) to (1, 1).
        /// </summary>
        public void SkewX(float angle)
        {
            float arg = (float)Math.Tan(angle);

            Append(new Transform(1, 0, arg, 1, 0, 0));
        }

        public void SkewY(float angle)
        {
            float arg = (float)Math.Tan(angle);

            Append(new Transform(1, arg, 0, 1, 0, 0));
        }

        /// <summary>
        /// The shift is pushed through the linear part first: with a scale of 2, a shift of (1, 0)
        /// moves X by 2.
        /// </summary>
        public void Translate(PointF p)
        {
            X = p.X * A + p.Y * C + X;
            Y = p.X * B + p.Y * D + Y;
        }

        public void Translate(float x, float y)
        {
            X = x * A + y * C + X;
            Y = x * B + y * D + Y;
        }

        /// <summary>
        /// For A = D = 2 and X = 4, the inverse has A = D = 0.5 and X = −2, sending 4 back to 0. A
        /// zero determinant resets the transform to Identity.
        /// </summary>
        public void Invert()
        {
            float d = A * D - B * C;

            if (d != 0)
            {
                float s = 1 / d;
                float _A = D * s;
                float _B = -B * s;
                float _C = -C * s;
                float _D = A * s;
                float _X = -X * _A - Y * _C;
                float _Y = -X * _B - Y * _D;

                A = _A;
                B = _B;
                C = _C;
                D = _D;
                X = _X;
                Y = _Y;
            }
            else
            {
                A = 1;
                B = 0;
                C = 0;
                D = 1;
                X = 0;
                Y = 0;
            }
        }

        #endregion

        #region Overrides

        public override bool Equals(object obj)
        {
            if (obj is Transform)
                return Equals((Transform)obj);
            return false;
        }

        public bool Equals(Transform that)
        {
            // Exact float comparison: a NaN element makes a transform unequal even to itself.
            if (A == that.A && B == that.B && C == that.C && D == that.D && X == that.X && Y == that.Y)
                return true;
            return false;
        }

        /// <summary>
        /// Equal transforms hash alike; different ones with the same element sum collide.
        /// </summary>
        public override int GetHashCode()
        {
            return (A + B + C + D + X + Y).GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(NumberFormatInfo.InvariantInfo, "{0},{1},{2},{3},{4},{5}", A, B, C, D, X, Y);
        }

        #endregion

        #region Transform methods

        public Matrix ToMatrix()
        {
            return new Matrix(A, B, C, D, X, Y);
        }

        #endregion

    }
}
