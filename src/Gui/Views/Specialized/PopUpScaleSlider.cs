/*
 * A small button drawn as a down arrow that opens a drop-down holding a ScaleSlider. Each click
 * builds a new slider from the data source's range and value, and each change of the slider is
 * written back to DataSource.Value. Hover only changes how the arrow is drawn.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Fenrinix.Gui.Views.Specialized {

    public class PopUpScaleSlider: Button {

        public readonly PopUpScaleSliderDataSource DataSource;

        protected ScaleSlider slider;
        protected bool hover;

        public PopUpScaleSlider(): this(new PopUpScaleSliderDataSource(64, 192)){}

        public PopUpScaleSlider(PopUpScaleSliderDataSource dataSource) {
            if (dataSource == null) {
                throw new ArgumentNullException("dataSource");
            }
            slider = null;
            hover = false;
            DataSource = dataSource;
            Text = "";
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && slider != null) {
                slider.ValueChanged -= OnValueChanged;
                slider = null;
            }
            base.Dispose(disposing);
        }

        protected override void OnClick(EventArgs e) {
            // Drop-down position starts at the button's bottom-left in screen coordinates and is
            // pulled back into the working area: left when past the right edge, above the button
            // when past the bottom.
            Rectangle bounds = ClientRectangle;
            Point location = PointToScreen(new Point(bounds.Left, bounds.Top + bounds.Height));
            Rectangle area = Screen.FromControl(this).WorkingArea;
            ToolStripDropDown host = new ToolStripDropDown();

            if (location.X + Size.Width > area.Left + area.Width) {
                location.X = (area.Left + area.Width) - Size.Width;
            }
            if (location.Y + Size.Height > area.Top + area.Height) {
                location.Y = location.Y - (Size.Height + bounds.Height);
            }
            // Show with a control takes a position relative to that control, hence the conversion
            // back.
            location = PointToClient(location);
            // The previous slider's handler is detached so an older drop-down no longer writes to
            // the data source.
            if (slider != null) {
                slider.ValueChanged -= OnValueChanged;
                slider = null;
            }

            slider = new ScaleSlider();
            slider.Location = Point.Empty;
            // Equal minimum and maximum sizes pin the slider at its default size.
            slider.MinimumSize = slider.Size;
            slider.MaximumSize = slider.Size;
            slider.Minimum = DataSource.Minimum;
            slider.Maximum = DataSource.Maximum;
            slider.Value = DataSource.Value;
            slider.ValueChanged += OnValueChanged;

            ToolStripControlHost item = new ToolStripControlHost(slider);
            item.Margin = Padding.Empty;
            item.Padding = Padding.Empty;

            host.SuspendLayout();
            host.Margin = Padding.Empty;
            // Padding of 3 on every side, so the host is the slider size plus 6 each way and fixed
            // at that size.
            host.Padding = new Padding(3);
            host.AutoSize = false;
            host.Items.Add(item);
            host.Size = new Size(slider.Width + 6, slider.Height + 6);
            host.MinimumSize = host.Size;
            host.MaximumSize = host.Size;
            host.ResumeLayout();
            host.Show(this, location, ToolStripDropDownDirection.BelowRight);
        }

        protected override void OnMouseEnter(EventArgs e) {
            base.OnMouseEnter(e);
            hover = true;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e) {
            base.OnMouseLeave(e);
            hover = false;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e) {
            Rectangle bounds = ClientRectangle;

            // The control paints itself fully under UserPaint and AllPaintingInWmPaint, so the
            // background is filled before the arrow.
            using (Brush foreground = new SolidBrush(BackColor)) {
                e.Graphics.FillRectangle(foreground, new Rectangle(Point.Empty, bounds.Size));
            }
            // Hover draws the arrow in the checked state.
            ControlPaint.DrawScrollButton(e.Graphics, bounds, ScrollButton.Down, hover ? ButtonState.Flat | ButtonState.Checked : ButtonState.Flat);
        }

        protected void OnValueChanged(object sender, EventArgs e) {
            ScaleSlider slider = sender as ScaleSlider;

            if (slider != null) {
                DataSource.Value = slider.Value;
            }
        }
    }
}
