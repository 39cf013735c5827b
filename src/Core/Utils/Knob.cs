using System;
using System.Drawing;

namespace Fenrinix.Core.Utils
{
   /// <summary>
   /// A structure that provides operation with a knob.
   /// </summary>
   public struct Knob
   {
      /// <summary>
      /// An empty knob.
      /// </summary>
      public static readonly Knob Empty;
      /// <summary>
      /// Knob size coefficient. It's used to determine the size of the knob.
      /// </summary>
      public static readonly float Size;
      /// <summary>
      /// Distance between a rotate knob and the center of a rotation.
      /// </summary>
      public static readonly float RotDist;
      /// <summary>
      /// A knob style.
      /// </summary>
      public KnobStyle Style;
      /// <summary>
      /// A knob location.
      /// </summary>
      public PointF Location;

      /// <summary>
      /// Returns the knob style and the specified default value.
      /// </summary>
      /// <param name="str">Text presentation of a knob style.</param>
      /// <param name="style">Default value.</param>
      public static KnobStyle Parse(string str, KnobStyle style)
      {
         // Null, empty or unknown names, and styles missing either an X or a Y flag, all fall back
         // to the given default.
         if (!string.IsNullOrEmpty(str))
         {
            try
            {
               // Enum.Parse also accepts a number or a comma-separated list of names, so "MinX,
               // MaxY" yields a combined style; a failed parse throws and is swallowed below.
               KnobStyle aStyle = (KnobStyle)Enum.Parse(typeof(KnobStyle), str);
               // Both axes must carry a flag, so a style such as MinX alone is rejected.
               if ((aStyle & KnobStyle.Xs) != KnobStyle.Undefined &&
                   (aStyle & KnobStyle.Ys) != KnobStyle.Undefined)
               {
                  return aStyle;
               }
            }
            catch (Exception) { }
         }
         return style;
      }

      /// <summary>
      /// Reinitializes the text alignment in the DrawString.Format to match the style of a knob location.
      /// </summary>
      /// <param name="style">Knob style with information about horizontal and vertical message layout.</param>
      /// <param name="format">Text format properties.</param>
      public static void Format(KnobStyle style, StringFormat format)
      {
         // Horizontal layout information:
         switch (style & KnobStyle.Xs)
         {
            // An axis with no flag leaves that alignment of the format unchanged.
            case KnobStyle.MinX: format.Alignment = StringAlignment.Near; break;
            case KnobStyle.MidX: format.Alignment = StringAlignment.Center; break;
            case KnobStyle.MaxX: format.Alignment = StringAlignment.Far; break;
         }
         // Vertical layout information:
         switch (style & KnobStyle.Ys)
         {
            case KnobStyle.MinY: format.LineAlignment = StringAlignment.Near; break;
            case KnobStyle.MidY: format.LineAlignment = StringAlignment.Center; break;
            case KnobStyle.MaxY: format.LineAlignment = StringAlignment.Far; break;
         }
      }

      /// <summary>
      /// Determines whether the bounds is following by a knob located on edge.
      /// </summary>
      /// <param name="style">Knob style with information about horizontal and vertical message layout.</param>
      public static bool IsEdge(KnobStyle style)
      {
         // True only when neither axis is the middle, so MinX|MinY qualifies and MidX|MinY does
         // not; an axis with no flag also counts as not middle.
         if ((style & KnobStyle.Xs) != KnobStyle.MidX && (style & KnobStyle.Ys) != KnobStyle.MidY)
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// Opposite direction knob style.
      /// </summary>
      /// <param name="style">Source style.</param>
      public static KnobStyle Flip(KnobStyle style)
      {
         return Flip(style, true, true);
      }

      /// <summary>
      /// Opposite direction knob style.
      /// </summary>
      /// <param name="style">Source style.</param>
      /// <param name="horizontally">If set to true then updates info about horizontal layout.</param>
      /// <param name="vertically">If set to true then updates info about vertical layout.</param>
      public static KnobStyle Flip(KnobStyle style, bool horizontally, bool vertically)
      {
         // Flipping swaps Min and Max and keeps Mid; an axis that has no flag stays without one,
         // since the switches have no default.
         KnobStyle res = KnobStyle.Undefined;
         // Dissolves a knob style for X axis and Y axis:
         if (horizontally)
         {
            switch (style & KnobStyle.Xs)
            {
               case KnobStyle.MinX: res |= KnobStyle.MaxX; break;
               case KnobStyle.MidX: res |= KnobStyle.MidX; break;
               case KnobStyle.MaxX: res |= KnobStyle.MinX; break;
            }
         }
         else
         {
            // An axis that is not flipped keeps its original flag.
            res |= (style & KnobStyle.Xs);
         }
         // Generates a new knob style:
         if (vertically)
         {
            switch (style & KnobStyle.Ys)
            {
               case KnobStyle.MinY: res |= KnobStyle.MaxY; break;
               case KnobStyle.MidY: res |= KnobStyle.MidY; break;
               case KnobStyle.MaxY: res |= KnobStyle.MinY; break;
            }
         }
         else
         {
            res |= (style & KnobStyle.Ys);
         }
         return res;
      }

      /// <summary>
      /// Finds the knob location depending on the "frame" and style.
      /// </summary>
      /// <param name="rect">The rectangle that defines a "frame" which defines a knob location.</param>
      /// <param name="style">Knob style with information about horizontal and vertical message layout.</param>
      public static PointF Find(RectangleF rect, KnobStyle style)
      {
         // Uses the identity transform, so the result is in the rectangle's own coordinates.
         return Find(rect, Transform.Identity, style).Location;
      }

      /// <summary>
      /// Finds a knob that can follow the bounds at the topical location.
      /// </summary>
      /// <param name="rect">The rectangle that defines a "frame" which defines a knob location.</param>
      /// <param name="transform">Transformation matrix that sets location and behavior of the bounds.</param>
      /// <param name="style">Knob style with information about horizontal and vertical message layout.</param>
      public static Knob Find(RectangleF rect, Transform transform, KnobStyle style)
      {
         // Origin point
         PointF offset = PointF.Empty;

         // Finds the "x" value with a KnobStyle.Xs:
         switch (style & KnobStyle.Xs)
         {
            // An axis with no flag leaves that coordinate at 0, not at the rectangle's edge.
            // Example: rect (10, 20, 100, 50) with MaxX|MidY gives (110, 45) before the transform.
            case KnobStyle.MinX: offset.X = rect.X; break;
            case KnobStyle.MidX: offset.X = rect.X + rect.Width * 0.5f; break;
            case KnobStyle.MaxX: offset.X = rect.X + rect.Width; break;
         }

         // Finds the "y" value with a KnobStyle.Ys:
         switch (style & KnobStyle.Ys)
         {
            case KnobStyle.MinY: offset.Y = rect.Y; break;
            case KnobStyle.MidY: offset.Y = rect.Y + rect.Height * 0.5f; break;
            case KnobStyle.MaxY: offset.Y = rect.Y + rect.Height; break;
         }

         // The point is found in untransformed rectangle space and only then mapped, so the knob
         // sits on the moved or rotated frame.
         return new Knob(style, transform.Apply(offset));
      }

      public static Knob[] Find(RectangleF rect, Transform transform, KnobStyle[] styles)
      {
         // One knob per style, in the same order as styles.
         Knob[] knobs = new Knob[styles.Length];
         for (int i = 0; i < styles.Length; ++i)
         {
            knobs[i] = Find(rect, transform, styles[i]);
         }
         return knobs;
      }

      /// <summary>
      /// Finds the location of rotation knob. It's situated above the origin point on the specified value.
      /// </summary>
      /// <param name="rect">Applied rectangle.</param>
      /// <param name="transform">Transformation matrix that sets location and behavior of the rect.</param>
      /// <param name="dist">The specified value.</param>
      public static PointF FindRot(RectangleF rect, Transform transform, float dist)
      {
         // res is the top middle and def a point 100 units below it, both mapped by the transform;
         // the angle from def to res is the frame's upward direction after rotation, so the knob
         // follows the element as it turns.
         PointF res = transform.Apply(rect.X + rect.Width * 0.5f, rect.Y),
                def = transform.Apply(rect.X + rect.Width * 0.5f, rect.Y + 100);
         try
         {
            res = Geometry.Rotate(res, dist, (float)Math.Atan2(res.Y - def.Y, res.X - def.X));
         }
         catch (Exception e) 
         { 
            // On failure the knob stays at the transformed top middle.
            Log.Error(e);
         }
         return res;
      }

      /// <summary>
      /// Changes any side of a rectangle
      /// depending on the knobs style.
      /// </summary>
      /// <param name="b">Rectangle that is going to change it's side.</param>
      /// <param name="style">Generic knob's style.</param>
      /// <param name="vector">Length by which the specified side should be changed.</param>
      public static RectangleF Resize(RectangleF b, KnobStyle style, PointF vector)
      {
         // An empty minimum disables clamping, so any width or height, including zero or negative,
         // can result.
         return Resize(b, style, vector, SizeF.Empty);
      }

      /// <summary>
      /// Changes any side of a rectangle
      /// depending on the knobs style.
      /// </summary>
      /// <param name="b">Rectangle that is going to change it's side.</param>
      /// <param name="style">Generic knob's style.</param>
      /// <param name="v">Length by which the specified side should be changed.</param>
      /// <param name="m">The allowed minimum size of a rectangle.</param>
      public static RectangleF Resize(RectangleF b, KnobStyle style, PointF v, SizeF m)
      {
         // A Min side moves the origin and keeps the opposite edge fixed; a Max side changes only
         // the size; Mid or no flag leaves the axis alone. Example: X=10, Width=100, MinX with
         // v.X=30 gives X=40, Width=70.
         switch (style & KnobStyle.Xs)
         {
            case KnobStyle.MinX:
               // Clamping applies only when the new width falls strictly between -m.Width and
               // m.Width. With Width=100, m.Width=20 and v.X=95, v.X becomes 80, giving X=90,
               // Width=20; v.X=200 is not clamped and gives Width=-100.
               if (!m.IsEmpty && Math.Abs(b.Width - v.X) < m.Width)
               {
                  v.X = b.Width - m.Width;
               }
               b.X += v.X;
               b.Width -= v.X;
               break;
            case KnobStyle.MaxX:
               // Same rule on the far edge: Width=100, m.Width=20, v.X=-95 becomes -80, leaving
               // Width=20.
               if (!m.IsEmpty && Math.Abs(b.Width + v.X) < m.Width)
               {
                  v.X = m.Width - b.Width;
               }
               b.Width += v.X;
               break;
         }

         switch (style & KnobStyle.Ys)
         {
            case KnobStyle.MinY:
               if (!m.IsEmpty && Math.Abs(b.Height - v.Y) < m.Height)
               {
                  v.Y = b.Height - m.Height;
               }
               b.Y += v.Y;
               b.Height -= v.Y;
               break;
            case KnobStyle.MaxY:
               if (!m.IsEmpty && Math.Abs(b.Height + v.Y) < m.Height)
               {
                  v.Y = m.Height - b.Height;
               }
               b.Height += v.Y;
               break;
         }
         return b;
      }

      static Knob()
      {
         // Empty has an Undefined style, which is all IsEmpty checks.
         Empty = new Knob(KnobStyle.Undefined, PointF.Empty);

         Size = 9.0f;
         RotDist = 20.0f;
      }

      public Knob(KnobStyle style, PointF location)
      {
         Style = style;
         Location = location;
      }

      /// <summary>
      /// Identifies the emptiness of the knob.
      /// </summary>
      public bool IsEmpty
      {
         get
         {
            // Only the style decides emptiness; a knob at the origin with a real style is not
            // empty.
            if ((int)Style != 0)
            {
               return false;
            }
            return true;
         }
      }

      /// <summary>
      /// Size of a visible knob's rectangle.
      /// </summary>
      /// <param name="size">Size coefficient.</param>
      public RectangleF GetBounds(float size)
      {
         // Half the size and the location are rounded so the square lands on whole pixels.
         // Math.Round rounds halves to even: size 9 gives s = 4, and a knob at (10.3, 20.7) gets
         // bounds (6, 17, 9, 9).
         float s = (float)Math.Round(size * 0.5f);
         return new RectangleF(
              (float)Math.Round(Location.X) - s,
              (float)Math.Round(Location.Y) - s,
              size, size);
      }

      /// <summary>
      /// Determines whether the knob is hit by a point with the specified size.
      /// </summary>
      /// <param name="point">Current position.</param>
      /// <param name="size">Knob's size.</param>
      public bool HitTest(PointF point, float size)
      {
         // Circular hit area with a 2-unit margin: for size 9 the radius is Math.Round(4.5) + 2 =
         // 6.
         if (Geometry.Length(Location, point) <= (float)Math.Round(size * 0.5f) + 2)
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// Text presentation of a knob.
      /// </summary>
      public override string ToString()
      {
         return string.Format("{0}/{1}", Style.ToString(), Location);
      }
   }

}
