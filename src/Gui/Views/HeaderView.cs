/*
 * Header bar control that paints its text bold, centred and ellipsis-trimmed over a vertical
 * gradient that runs from a lightened MainWindow.TintColor down to the tint itself. The text brush
 * is rebuilt when system colours change. The gradient brush is sized to the display rectangle, so
 * it is rebuilt on every size change, and both changes trigger a repaint.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Fenrinix.Gui.Views
{
	public class HeaderView: UserControl
	{
		private SolidBrush foreBrush;
		private LinearGradientBrush gradientBrush;
		private StringFormat format;

		public HeaderView()
		{
			this.SuspendLayout();

			this.format = new StringFormat();

			this.format.Alignment = StringAlignment.Center;
			this.format.FormatFlags = StringFormatFlags.NoWrap;
			this.format.LineAlignment = StringAlignment.Center;
			this.format.Trimming = StringTrimming.EllipsisCharacter;
			this.Font = new Font(this.Font.FontFamily, 9.0f, FontStyle.Bold);

			this.Height = 20;
			this.Size = new Size(160, 20);

			this.ResumeLayout(false);
		
			// With user painting and double buffering, OnPaint draws the whole control itself.
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			this.InvalidateFore();
			this.InvalidateGradient();
		}

		public override Font Font
		{
			get
			{
				return(base.Font);
			}
			set
			{
				base.Font = value;
				this.Invalidate();
			}
		}

		public override string Text
		{
			get
			{
				return(base.Text);
			}
			set
			{
				if(string.Equals(base.Text, value) == false)
				{
					base.Text = value;
					this.Invalidate();
				}
			}
		}

		protected void DrawText(Graphics g, string text, Rectangle rect)
		{
			// Non-centred text gets a 10-pixel left inset; the constructor sets centred alignment,
			// so o is 0 here.
			int o = (this.format.Alignment != StringAlignment.Center) ? 10 : 0;

			g.FillRectangle(this.gradientBrush, rect);
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
			g.DrawString(text, this.Font, this.foreBrush, new RectangleF(rect.X + o, rect.Y, rect.Width - o, rect.Height), this.format);
		}

		protected override void OnSystemColorsChanged(EventArgs e)
		{
			base.OnSystemColorsChanged(e);

			this.InvalidateFore();
			this.InvalidateGradient();
			this.Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			this.DrawText(e.Graphics, this.Text, this.DisplayRectangle);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);

			this.InvalidateGradient();
			this.Invalidate();
		}

		private void InvalidateFore()
		{
			this.foreBrush = new SolidBrush(SystemColors.ActiveCaptionText);
		}

		private void InvalidateGradient()
		{
			// A LinearGradientBrush cannot be built on an empty rectangle, so the old brush is
			// kept until the control has area.
			if((this.Width > 0) && (this.Height > 0))
			{
				if(this.gradientBrush != null)
				{
					this.gradientBrush.Dispose();
				}

				this.gradientBrush = new LinearGradientBrush(this.DisplayRectangle, ControlPaint.LightLight(MainWindow.TintColor), MainWindow.TintColor, LinearGradientMode.Vertical);
			}
		}
	}
}
