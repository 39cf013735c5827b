/*
 * Paints the main tool strip with a vertical gradient derived from MainWindow.TintColor, with the
 * strip's BackgroundImage laid along its bottom edge. Button backgrounds and the border are left
 * unpainted. Each button's image is chosen by its state, and HighlightImageAttributes gives
 * ButtonView its pressed look.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Fenrinix.Gui.ToolStripRenderers
{
	public class MainToolStripRenderer: ToolStripSystemRenderer
	{
		public static readonly ImageAttributes HighlightImageAttributes;
		
		static MainToolStripRenderer()
		{
			HighlightImageAttributes = new ImageAttributes();
			// Scales red, green and blue by 0.7 and leaves alpha alone, e.g. a pixel (200, 100,
			// 50) becomes (140, 70, 35).
			HighlightImageAttributes.SetColorMatrix(new ColorMatrix(new float[][]
			{
				new float[]{0.7f, 0f, 0f, 0f, 0f},
				new float[]{0f, 0.7f, 0f, 0f, 0f},
				new float[]{0f, 0f, 0.7f, 0f, 0f},
				new float[]{0f, 0f, 0f, 1f, 0f},
				new float[]{0f, 0f, 0f, 0f, 1f}
			}));
		}
		
		public MainToolStripRenderer()
		{
		}
		
		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
		{
			Color backColor = ControlPaint.LightLight(MainWindow.TintColor);
			Image backgroundImage = e.ToolStrip.BackgroundImage;
			
			using(Brush brush = new LinearGradientBrush(e.AffectedBounds, ControlPaint.Light(backColor), backColor, LinearGradientMode.Vertical))
			   	e.Graphics.FillRectangle(brush, e.AffectedBounds);
			
			if(backgroundImage != null)
			{
				Rectangle clientRectangle = e.ToolStrip.ClientRectangle;
				Size backgroundSize = backgroundImage.Size;
			
				// The image keeps its own height, is stretched to the strip width and sits flush
				// with the bottom, e.g. a 40-pixel strip and an 8-pixel image draw it at y = 32.
				e.Graphics.DrawImage(backgroundImage, new Rectangle(0, clientRectangle.Height - backgroundSize.Height, clientRectangle.Width, backgroundSize.Height));
			}
		}

		protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
		{
			// Buttons stay transparent.
		}

		protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e)
		{
			ToolStripButton button = e.Item as ToolStripButton;
			
			if(button != null)
			{
				// Checked or selected buttons show Image, and others show BackgroundImage as their
				// idle picture.
				Image image = (button.Checked || button.Selected ? button.Image : button.BackgroundImage);
				
				// Falls back to whichever image exists when the preferred one is null; items that
				// are not ToolStripButtons get no image drawn at all.
				if(image == null) image = (button.Image != null ? button.Image : button.BackgroundImage);
			
				if(image != null)
				{
					if(e.Item.Selected)
					{
						// A selected image is drawn from its full pixel size into the item's image
						// rectangle, shifted one pixel right while pressed.
						Rectangle imageRectangle = e.ImageRectangle;
						Size imageSize = image.Size;
					
						// Give the "clicked" effect.
						
						if(button.Pressed) imageRectangle.X++;
						
						// End.
						
						e.Graphics.DrawImage(image, imageRectangle, 0, 0, imageSize.Width, imageSize.Height, GraphicsUnit.Pixel);
					}
					
					else e.Graphics.DrawImage(image, e.ImageRectangle);
				}
			}
		}

		protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
		{
			// ToolStrip stays without a border.
		}
	}
}
