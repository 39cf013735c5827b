/*
 * Panel that paints its own background: a fill in BackColor, then the background image, then its
 * Text centred in ForeColor. The static DrawImage handles only Stretch and Center layouts; None,
 * Tile, Zoom and any other layout draw nothing.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Core.Utils;

namespace Fenrinix.Gui.Views
{
	public class SmartBackgroundPanel : Panel
	{
		public static void DrawImage(Graphics graphics, Image image, Rectangle rect, ImageLayout layout)
		{
			if(image != null)
			{
				switch(layout)
				{
					case ImageLayout.None:
					case ImageLayout.Tile:
					case ImageLayout.Zoom:
					default:
					return;

					case ImageLayout.Stretch:
					// Draws into the full destination rect, taking a source region that
					// Geometry.AlignRectangle derives from the two sizes.
					graphics.DrawImage(image, rect, Geometry.AlignRectangle(rect.Size, image.Size), GraphicsUnit.Pixel);
					return;

					case ImageLayout.Center:
					graphics.DrawImage(image, Geometry.AlignAndFitRectangle(rect, ContentAlignment.MiddleCenter, image.Size));
					return;
				}
			}
		}

		public SmartBackgroundPanel()
		{
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			Image image = this.BackgroundImage;
			string text = this.Text;

			using(Brush b = new SolidBrush(this.BackColor))
			{
				// Only the clip rectangle is filled, while image and text are laid out against the
				// full client rectangle.
				e.Graphics.FillRectangle(b, e.ClipRectangle);
			}

			if(image != null)
			{
				DrawImage(e.Graphics, image, this.ClientRectangle, this.BackgroundImageLayout);
			}

			if(string.IsNullOrEmpty(text) == false)
			{
				StringFormat format = new StringFormat();

				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;

				using(Brush b = new SolidBrush(this.ForeColor))
				{
					e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
					e.Graphics.DrawString(text, this.Font, b, this.ClientRectangle, format);
				}
			}
		}
	}
}
