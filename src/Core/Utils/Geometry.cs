using System;
using System.Drawing;

namespace Fenrinix.Core.Utils
{
    /// <summary>
    /// Point, size and rectangle helpers. Angles are in radians, except Clamp(angle), which works
    /// in degrees like Graphic.Rotation.
    /// </summary>
    public static class Geometry
    {
        #region Mid, Min, Max

        public static PointF Mid(this RectangleF r) { return new PointF(r.X + r.Width * 0.5f, r.Y + r.Height * 0.5f); }
        public static Point Mid(this Rectangle r) { return new Point(r.X + r.Width / 2, r.Y + r.Height / 2); }
        public static PointF Mid(this SizeF s) { return new PointF(s.Width * 0.5f, s.Height * 0.5f); }

        /// <summary>
        /// The average of the points; for the corners of a parallelogram, its centre.
        /// </summary>
        public static PointF Mid(this PointF[] points)
        {
            float x = 0, y = 0;
            foreach (PointF p in points)
            {
                x += p.X;
                y += p.Y;
            }
            return new PointF(x / points.Length, y / points.Length);
        }

        public static PointF Min(this RectangleF r) { return r.Location; }
        public static Point Min(this Rectangle r) { return r.Location; }
        public static PointF Max(this RectangleF r) { return new PointF(r.Right, r.Bottom); }
        public static Point Max(this Rectangle r) { return new Point(r.Right, r.Bottom); }
        public static Size Max(this Size a, Size b) { return new Size(Math.Max(a.Width, b.Width), Math.Max(a.Height, b.Height)); }
        public static SizeF Max(this SizeF a, SizeF b) { return new SizeF(Math.Max(a.Width, b.Width), Math.Max(a.Height, b.Height)); }

        #endregion

        #region Arithmetic

        public static PointF Add(this PointF a, PointF b) { return new PointF(a.X + b.X, a.Y + b.Y); }
        public static Point Add(this Point a, Point b) { return new Point(a.X + b.X, a.Y + b.Y); }
        public static SizeF Add(this SizeF s, float d) { return new SizeF(s.Width + d, s.Height + d); }
        public static PointF Sub(this PointF a, PointF b) { return new PointF(a.X - b.X, a.Y - b.Y); }
        public static Point Sub(this Point a, Point b) { return new Point(a.X - b.X, a.Y - b.Y); }
        public static SizeF Mul(this SizeF s, float f) { return new SizeF(s.Width * f, s.Height * f); }
        public static SizeF Mul(this SizeF a, SizeF b) { return new SizeF(a.Width * b.Width, a.Height * b.Height); }
        public static PointF Mul(this PointF p, float f) { return new PointF(p.X * f, p.Y * f); }

        /// <summary>
        /// Scales location and size alike, as if the origin were the fixed point.
        /// </summary>
        public static RectangleF Mul(this RectangleF r, SizeF f) { return new RectangleF(r.X * f.Width, r.Y * f.Height, r.Width * f.Width, r.Height * f.Height); }
        public static SizeF Div(this SizeF a, SizeF b) { return new SizeF(a.Width / b.Width, a.Height / b.Height); }
        public static SizeF Abs(this SizeF s) { return new SizeF(Math.Abs(s.Width), Math.Abs(s.Height)); }
        public static SizeF Sign(this SizeF s) { return new SizeF(Math.Sign(s.Width), Math.Sign(s.Height)); }
        public static RectangleF Offset(this RectangleF r, PointF d) { return Offset(r, d.X, d.Y); }
        public static RectangleF Offset(this RectangleF r, float dx, float dy) { return new RectangleF(r.X + dx, r.Y + dy, r.Width, r.Height); }
        public static RectangleF Round(this RectangleF r) { return Rectangle.Round(r); }

        public static float Length(PointF a, PointF b)
        {
            float dx = b.X - a.X, dy = b.Y - a.Y;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// The direction from center to p, in radians from the x axis.
        /// </summary>
        public static float Angle(PointF center, PointF p) { return (float)Math.Atan2(p.Y - center.Y, p.X - center.X); }

        /// <summary>
        /// Moves p by dist in the direction angle (radians).
        /// </summary>
        public static PointF Rotate(PointF p, float dist, float angle)
        {
            return new PointF(p.X + dist * (float)Math.Cos(angle), p.Y + dist * (float)Math.Sin(angle));
        }

        #endregion

        #region Conversions

        /// <summary>
        /// Maps r from the space of rectangle from onto the space of rectangle to.
        /// </summary>
        public static RectangleF ConvertRect(this RectangleF r, RectangleF from, RectangleF to)
        {
            float sx = to.Width / from.Width, sy = to.Height / from.Height;
            return new RectangleF(to.X + (r.X - from.X) * sx, to.Y + (r.Y - from.Y) * sy, r.Width * sx, r.Height * sy);
        }

        public static PointF ConvertPoint(this PointF p, RectangleF from, RectangleF to)
        {
            return new PointF(to.X + (p.X - from.X) * to.Width / from.Width, to.Y + (p.Y - from.Y) * to.Height / from.Height);
        }

        /// <summary>
        /// The corners clockwise from the top left, a closed polygon.
        /// </summary>
        public static PointF[] ToPoints(this RectangleF r)
        {
            return new PointF[] { new PointF(r.Left, r.Top), new PointF(r.Right, r.Top), new PointF(r.Right, r.Bottom), new PointF(r.Left, r.Bottom) };
        }

        public static Rectangle RectangleFromPoints(Point a, Point b)
        {
            return new Rectangle(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Abs(a.X - b.X), Math.Abs(a.Y - b.Y));
        }

        /// <summary>
        /// Each side rounded up to a power of two: 100 x 300 gives 128 x 512.
        /// </summary>
        public static Size ToNearestBase2(this SizeF s) { return new Size(ToNearestBase2(s.Width), ToNearestBase2(s.Height)); }

        static int ToNearestBase2(float v)
        {
            int n = 1;
            while (n < v)
                n <<= 1;
            return n;
        }

        #endregion

        #region Hit testing

        /// <summary>
        /// True when the rectangles overlap; rectangles that only share an edge do not.
        /// </summary>
        public static bool HitTest(this RectangleF a, RectangleF b) { return a.IntersectsWith(b); }
        public static bool HitTest(this Rectangle a, Rectangle b) { return a.IntersectsWith(b); }

        /// <summary>
        /// True when a reaches the frame between b and b inflated by inflate, i.e. overlaps b
        /// without lying wholly inside the inflated rectangle.
        /// </summary>
        public static bool HitTest(this Rectangle a, Rectangle b, int inflate)
        {
            return HitTest(a, b) && !Rectangle.Inflate(b, inflate, inflate).Contains(a);
        }

        /// <summary>
        /// Even-odd test of p against the polygon.
        /// </summary>
        public static bool HitTest(this PointF[] polygon, PointF p)
        {
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                PointF a = polygon[i], b = polygon[j];
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }

        #endregion

        #region Clamping and fitting

        /// <summary>
        /// An angle in degrees brought into [0, 360): -90 gives 270, 360 gives 0.
        /// </summary>
        public static float Clamp(float angle)
        {
            angle %= 360;
            if (angle < 0)
                angle += 360;
            return angle < 360 ? angle : 0;
        }

        public static float Clamp(float v, float min, float max) { return Math.Max(min, Math.Min(max, v)); }
        public static PointF Clamp(PointF v, float min, float max) { return new PointF(Clamp(v.X, min, max), Clamp(v.Y, min, max)); }

        /// <summary>
        /// The largest size with the aspect of size inside area, grown where needed to cover min.
        /// The side that decides takes the exact length of area or min.
        /// </summary>
        public static SizeF Fit(SizeF area, SizeF min, SizeF size)
        {
            if (size.Width <= 0 || size.Height <= 0)
                return area;
            SizeF result = area.Width * size.Height <= area.Height * size.Width
                ? new SizeF(area.Width, size.Height * area.Width / size.Width)
                : new SizeF(size.Width * area.Height / size.Height, area.Height);
            if (result.Width < min.Width || result.Height < min.Height)
                result = min.Width * size.Height >= min.Height * size.Width
                    ? new SizeF(min.Width, size.Height * min.Width / size.Width)
                    : new SizeF(size.Width * min.Height / size.Height, min.Height);
            return result;
        }

        /// <summary>
        /// The largest rectangle with the aspect of size, centred in bounds.
        /// </summary>
        public static RectangleF FitRectangle(RectangleF bounds, SizeF size)
        {
            return AlignAndFitRectangle(bounds, ContentAlignment.MiddleCenter, size);
        }

        public static RectangleF AlignAndFitRectangle(RectangleF bounds, ContentAlignment alignment, SizeF size)
        {
            return AlignRectangle(bounds, alignment, Fit(bounds.Size, SizeF.Empty, size));
        }

        /// <summary>
        /// Places size unscaled in bounds; a size larger than bounds overhangs it.
        /// </summary>
        public static RectangleF AlignRectangle(RectangleF bounds, ContentAlignment alignment, SizeF size)
        {
            const ContentAlignment center = ContentAlignment.TopCenter | ContentAlignment.MiddleCenter | ContentAlignment.BottomCenter;
            const ContentAlignment right = ContentAlignment.TopRight | ContentAlignment.MiddleRight | ContentAlignment.BottomRight;
            const ContentAlignment middle = ContentAlignment.MiddleLeft | ContentAlignment.MiddleCenter | ContentAlignment.MiddleRight;
            const ContentAlignment bottom = ContentAlignment.BottomLeft | ContentAlignment.BottomCenter | ContentAlignment.BottomRight;
            RectangleF r = new RectangleF(bounds.Location, size);

            if ((alignment & center) != 0)
                r.X += (bounds.Width - size.Width) * 0.5f;
            else if ((alignment & right) != 0)
                r.X += bounds.Width - size.Width;
            if ((alignment & middle) != 0)
                r.Y += (bounds.Height - size.Height) * 0.5f;
            else if ((alignment & bottom) != 0)
                r.Y += bounds.Height - size.Height;
            return r;
        }

        /// <summary>
        /// The centred crop of an image of the given size that fills bounds.
        /// </summary>
        public static RectangleF AlignRectangle(SizeF bounds, SizeF size)
        {
            return AlignRectangle(bounds, size, PointF.Empty, 1.0f, SizeF.Empty);
        }

        /// <summary>
        /// The crop, in image pixels, of an image of the given size that fills bounds. Zoom 1 is
        /// the largest crop of the bounds' aspect (it spans the image's full width or height);
        /// smaller zooms scale it down, but never below minSize. Focus -1..1 places the crop's
        /// centre from the image's left/top edge to its right/bottom edge, 0 being the middle;
        /// the crop is then kept inside the image.
        /// </summary>
        public static RectangleF AlignRectangle(SizeF bounds, SizeF size, PointF focus, float zoom, SizeF minSize)
        {
            SizeF full = Fit(size, SizeF.Empty, bounds);
            SizeF crop = full;

            if (zoom < 1)
            {
                crop = Fit(Mul(full, Math.Max(zoom, 0)), minSize, bounds);
                if (crop.Width > full.Width || crop.Height > full.Height)
                    crop = full;
            }
            float x = Clamp(size.Width * (1 + focus.X) * 0.5f - crop.Width * 0.5f, 0, size.Width - crop.Width);
            float y = Clamp(size.Height * (1 + focus.Y) * 0.5f - crop.Height * 0.5f, 0, size.Height - crop.Height);
            return new RectangleF(x, y, crop.Width, crop.Height);
        }

        #endregion
    }
}
