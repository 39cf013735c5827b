/*
 * Paints the wizard tool strip with a vertical gradient from a lightened InactiveCaption color,
 * with the strip's BackgroundImage laid along the bottom and no border or button backgrounds. Item
 * images are darkened when selected or checked: SelectedImageAttributes scales RGB by 0.7, and
 * HighlightImageAttributes scales it further, by 0.5, while a button is pressed. Alpha is kept by
 * both, so transparent edges stay transparent.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Fenrinix.Gui.ToolStripRenderers
{
	public class WizardToolStripRenderer: ToolStripSystemRenderer
	{
		public static readonly ImageAttributes SelectedImageAttributes;
		public static readonly ImageAttributes HighlightImageAttributes;
		
		static WizardToolStripRenderer()
		{
			SelectedImageAttributes = new ImageAttributes();
			SelectedImageAttributes.SetColorMatrix(new ColorMatrix(new float[][]
			{
				new float[]{0.7f, 0f, 0f, 0f, 0f},
				new float[]{0f, 0.7f, 0f, 0f, 0f},
				new float[]{0f, 0f, 0.7f, 0f, 0f},
				new float[]{0f, 0f, 0f, 1f, 0f},
				new float[]{0f, 0f, 0f, 0f, 1f}
			}));

			HighlightImageAttributes = new ImageAttributes();
			// Halves each color channel, e.g. (200, 100, 50) becomes (100, 50, 25).
			HighlightImageAttributes.SetColorMatrix(new ColorMatrix(new float[][]
			{
				new float[]{0.5f, 0f, 0f, 0f, 0f},
				new float[]{0f, 0.5f, 0f, 0f, 0f},
				new float[]{0f, 0f, 0.5f, 0f, 0f},
				new float[]{0f, 0f, 0f, 1f, 0f},
				new float[]{0f, 0f, 0f, 0f, 1f}
			}));
		}
		
		public WizardToolStripRenderer()
		{
		}
		
		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
		{
			Color backColor = ControlPaint.LightLight(SystemColors.InactiveCaption);
			Image backgroundImage = e.ToolStrip.BackgroundImage;
			
			using(Brush brush = new LinearGradientBrush(e.AffectedBounds, ControlPaint.Light(backColor), backColor, LinearGradientMode.Vertical))
			   	e.Graphics.FillRectangle(brush, e.AffectedBounds);
			
			if(backgroundImage != null)
			{
				Rectangle clientRectangle = e.ToolStrip.ClientRectangle;
				Size backgroundSize = backgroundImage.Size;
			
				// Same bottom alignment as the main renderer: native height, strip width, placed
				// at client height minus image height.
				e.Graphics.DrawImage(backgroundImage, new Rectangle(0, clientRectangle.Height - backgroundSize.Height, clientRectangle.Width, backgroundSize.Height));
			}
		}

		protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
		{
			// Buttons stay transparent.
		}

		protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e)
		{
			// Items without an image draw nothing here.
			if(e.Image != null)
			{
				ToolStripButton button = e.Item as ToolStripButton;

				// Non-button items can only be darkened by selection, since only ToolStripButton
				// has Checked.
				if(e.Item.Selected || (button != null && button.Checked))
				{
					Size imageSize = e.Image.Size;

					// Pressed wins over plain selection, so a pressed button gets the darker 0.5
					// matrix.
					e.Graphics.DrawImage(e.Image, e.ImageRectangle, 0, 0, imageSize.Width, imageSize.Height, GraphicsUnit.Pixel, (button != null && button.Pressed ? HighlightImageAttributes : SelectedImageAttributes));
				}
			
				else e.Graphics.DrawImage(e.Image, e.ImageRectangle);
			}
		}

		protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
		{
			// ToolStrip stays without a border.
		}
	}
}
