/*
 * Shared brushes for device drawing. Create makes a tiled texture brush whose pattern origin and
 * angle follow a rectangle's top edge after one or two optional matrices.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using Fenrinix.Core.Utils;

namespace Fenrinix.Core {
	public class DeviceBrushes {
		public readonly static Brush Placeholder;

		/// <summary>
		/// Maps the top-left and top-right corners through a, then b, and rounds them. The tile is
		/// anchored at the first point and rotated to the edge angle; for example, (0,0) to (0,10)
		/// gives 90 degrees. Coinciding points skip the rotation.
		/// </summary>
		public static Brush Create(RectangleF r, Matrix a, Matrix b, Image pattern) {
			TextureBrush result = new TextureBrush(pattern, WrapMode.Tile);
			PointF[] pts = new PointF[2] { new PointF(r.Left, r.Top), new PointF(r.Right, r.Top) };
			if (a != null) {
				a.TransformPoints(pts);
			}
			if (b != null) {
				b.TransformPoints(pts);
			}
			pts[0] = Point.Round(pts[0]);
			pts[1] = Point.Round(pts[1]);
			result.TranslateTransform(pts[0].X, pts[0].Y);
			if (pts[0] != pts[1]) {
				result.RotateTransform((float)(180.0 / Math.PI * Math.Atan2(pts[1].Y - pts[0].Y, pts[1].X - pts[0].X)));
			}
			return result;
		}
		public static Brush Background {
			get {
				return Brushes.White;
			}
		}
		public static Brush PlaceholderText {
			get {
				return Brushes.White;
			}
		}
		public static Brush Knob {
			get {
				return Brushes.Beige;
			}
		}

		static DeviceBrushes() {
			Placeholder = new SolidBrush(Color.FromArgb(128, Color.Gray));
		}
	};
}
