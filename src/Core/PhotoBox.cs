/*
 * Holds a photo's target size, focus point and zoom as a mutable value type. Clamp shrinks the
 * size to a limit in place, while GetClamped works on a copy. GetImageRect passes all three
 * values, with Photo.MinSize, to Geometry.AlignRectangle to place the image.
 */
using System;

using System.Drawing;

using Fenrinix.Core.Utils;

namespace Fenrinix.Core {
	/// <summary>
	/// Egy fotó összetevőinek paramétere.
	/// </summary>
	public struct PhotoBox {
		public static readonly PhotoBox Empty;

		/// <summary>
		/// Empty has zero size, empty focus and zoom 1. IsEmpty looks only at Size, so any box with
		/// an empty Size counts as empty whatever its focus and zoom.
		/// </summary>
		static PhotoBox() { Empty = new PhotoBox(Size.Empty); }

		public Size Size;
		public PointF Focus;
		public float Zoom;

		public PhotoBox(Size size) { Size = size; Focus = PointF.Empty; Zoom = 1.0f; }

		public PhotoBox(Size size, PointF focus, float zoom) { Size = size; Focus = focus; Zoom = zoom; }
		public PhotoBox(SizeF size, PointF focus, float zoom) { Size = Size.Round(size); Focus = focus; Zoom = zoom; }

		public bool IsEmpty { get { return Size.IsEmpty; } }

		/// <summary>
		/// Replaces Size only when it exceeds the limit in width or height; Focus and Zoom stay as
		/// they are.
		/// </summary>
		public void Clamp(Size size) {
			if (this.Size.Width > size.Width || this.Size.Height > size.Height) {
				this.Size = Size.Round(Geometry.Fit(size, SizeF.Empty, this.Size));
			}
		}

		public PhotoBox GetClamped(Size size) {
			// Assigning this struct copies it, so the caller's box is left unchanged.
			PhotoBox result = this;
			result.Clamp(size);
			return result;
		}

		public override int GetHashCode() { return Size.GetHashCode(); }

		public override bool Equals(object obj) {
			if (obj is PhotoBox) {
				return Equals((PhotoBox)obj);
			}

			return false;
		}

		public bool Equals(PhotoBox box) {
			if (!Size.Equals(box.Size)) {
				return false;
			}
			if (!Focus.Equals(box.Focus)) {
				return false;
			}
			if (Zoom != box.Zoom) {
				return false;
			}

			return true;
		}

		public Rectangle GetImageRect(Size imageSize) { return Rectangle.Round(Geometry.AlignRectangle(Size, imageSize, Focus, Zoom, Photo.MinSize)); }

		public override string ToString() { return string.Format("(Size={0}, Focus={1}, Zoom={2}", Size, Focus, Zoom); }
	}
}
