/*
 * Owner-draws a Button whose look follows a state kept up to date by the mouse, focus, space-key
 * and enabled handlers, each repainting after a change. Image is treated as a horizontal strip of
 * frames, each one button wide, chosen by the state's numeric value. A BackgroundImage is
 * stretched over the button and darkened while Down. Without an Image, Text is drawn with
 * Core.Device.Formatter.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Fenrinix.Gui.Views
{
	public class ButtonView: Button
	{
		/// <summary>
		/// The numeric values are frame indices into the Image strip, so reordering them changes
		/// which frame each state shows.
		/// </summary>
		private enum States {Up = 0, Down = 1, Focused = 2, MouseEnter = 3, Disabled = 4}
		
		private States buttonState;
		/// <summary>
		/// Tracked apart from buttonState so losing focus can fall back to the hover look while the
		/// pointer is still over the button.
		/// </summary>
		private bool mouseEnter;
		
		public ButtonView()
		{
			buttonState = States.Up;
			mouseEnter = false;
			
			// UserPaint makes OnPaint do all drawing, and the double-buffering flags stop flicker
			// on the frequent Invalidate calls.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		}
		
		protected override void OnPaint(PaintEventArgs e)
		{
			// Store information in local variables.
			
			Brush brush = new System.Drawing.SolidBrush(BackColor);
			Image backgroundImage = BackgroundImage;
			
			// End.
			
			base.OnPaint(e);
			
			// Fill the background.
			
			e.Graphics.FillRectangle(brush, ClientRectangle);
			brush.Dispose();
			
			// End.
			
			// Draw background image.

			if(backgroundImage != null)
				e.Graphics.DrawImage(backgroundImage, new Rectangle(0, 0, Width, Height), 0, 0, backgroundImage.Width, backgroundImage.Height, GraphicsUnit.Pixel, (buttonState == States.Down ? ToolStripRenderers.MainToolStripRenderer.HighlightImageAttributes : null));
			
			// End.
			
			// Image?
			
			Image image = Image;
			
			if(image != null)
			{
				// For example, Width 80 in the Focused state (2) gives x = 160; a 400-wide image
				// uses the frame from 160, but a 150-wide one falls back to frame 0.
				int x = Width * (int)buttonState;
				
				e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
				e.Graphics.DrawImage(image, 0, 0, new Rectangle(image.Width > x ? x : 0, 0, Width, Height), GraphicsUnit.Pixel);
			}
			
			// ...no. Text?
			
			else
			{
				string text = Text;
				
				if(!string.IsNullOrEmpty(text))
				   	e.Graphics.DrawString(Text, Font, new SolidBrush(ForeColor), new Rectangle(0, 0, Width, Height), Core.Device.Formatter);
			}
			
			// End.
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			buttonState = States.Down;
			
			Invalidate();
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			buttonState = States.Focused;
			
			Invalidate();
			base.OnMouseUp(e);
		}

		protected override void OnGotFocus(System.EventArgs e)
		{
			buttonState = States.Focused;
			
			Invalidate();
			base.OnGotFocus(e);
		}

		protected override void OnLostFocus(System.EventArgs e)
		{
			// For example, tabbing away while hovering returns to MouseEnter instead of Up.
			buttonState = (mouseEnter ? States.MouseEnter : States.Up);
			
			Invalidate();
			base.OnLostFocus(e);
		}
		
		protected override void OnMouseEnter(System.EventArgs e)
		{
			// Hover only replaces Up, so it never hides the Down, Focused or Disabled look.
			if(buttonState == States.Up) buttonState = States.MouseEnter;
			
			mouseEnter = true;

			Invalidate();
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(System.EventArgs e)
		{
			// A focused button keeps its look when the pointer leaves, but any other state,
			// including Down, resets to Up.
			if(buttonState != States.Focused) buttonState = States.Up;
			
			mouseEnter = false;
			
			Invalidate();
			base.OnMouseLeave(e);
		}
		
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Compares the exact KeyData, so Space with a modifier such as Shift does not press
			// the button.
			if(e.KeyData == Keys.Space)
			{
				buttonState = States.Down;
			
				Invalidate();
			}

			base.OnKeyDown(e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			if(e.KeyData == Keys.Space)
			{
				buttonState = States.Focused;
			
				Invalidate();
			}

			base.OnKeyUp(e);
		}

		protected override void OnEnabledChanged(System.EventArgs e)
		{
			// Enabling always starts from Up, whatever the focus or hover state is.
			buttonState = (Enabled ? States.Up : States.Disabled);
			
			Invalidate();
			base.OnEnabledChanged(e);
		}
	}
}
