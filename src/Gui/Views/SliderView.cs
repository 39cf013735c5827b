using System;
using System.Drawing;
using System.Windows.Forms;

namespace Fenrinix.Gui.Views {
    /// <summary>
    /// Horizontal slider that draws itself: a sunken track and a knob. Pressing the left button
    /// moves the knob to the mouse, and dragging keeps it there. Value stays within minimum and
    /// maximum, 0 to 100 unless a subclass sets another range.
    /// </summary>
    public class SliderView : Control {
        protected const int KnobWidth = 8;

        protected int minimum;
        protected int maximum;
        protected int current;
        protected bool dragging;

        public event EventHandler ValueChanged;

        public SliderView() {
            minimum = 0;
            maximum = 100;
            current = 0;
            dragging = false;
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        /// <summary>
        /// A value outside the range is clamped to it. ValueChanged is raised only when the
        /// clamped value differs.
        /// </summary>
        public int Value {
            get { return current; }
            set {
                value = Math.Max(minimum, Math.Min(maximum, value));
                if(current != value) {
                    current = value;
                    Invalidate();
                    OnValueChanged(EventArgs.Empty);
                }
            }
        }

        protected override Size DefaultSize {
            get { return new Size(100, 20); }
        }

        /// <summary>
        /// The track runs between the knob's centres at the two ends, so the knob never leaves the
        /// control.
        /// </summary>
        protected Rectangle TrackRectangle {
            get {
                Rectangle r = ClientRectangle;
                return new Rectangle(r.X + KnobWidth / 2, r.Y + r.Height / 2 - 2, Math.Max(1, r.Width - KnobWidth), 4);
            }
        }

        protected Rectangle KnobRectangle {
            get {
                Rectangle track = TrackRectangle;
                int range = maximum - minimum;
                int x = track.X + (range > 0 ? (current - minimum) * track.Width / range : 0);
                return new Rectangle(x - KnobWidth / 2, ClientRectangle.Y + 2, KnobWidth, Math.Max(4, ClientRectangle.Height - 4));
            }
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            if(e.Button == MouseButtons.Left) {
                dragging = true;
                Capture = true;
                SetValueAt(e.X);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            if(dragging) {
                SetValueAt(e.X);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);
            if(dragging) {
                dragging = false;
                Capture = false;
            }
        }

        protected override void OnPaint(PaintEventArgs e) {
            using(Brush background = new SolidBrush(BackColor)) {
                e.Graphics.FillRectangle(background, ClientRectangle);
            }
            ControlPaint.DrawBorder3D(e.Graphics, TrackRectangle, Border3DStyle.Sunken);
            ControlPaint.DrawButton(e.Graphics, KnobRectangle, Enabled ? ButtonState.Normal : ButtonState.Inactive);
            base.OnPaint(e);
        }

        protected virtual void OnValueChanged(EventArgs e) {
            if(ValueChanged != null) {
                ValueChanged(this, e);
            }
        }

        /// <summary>
        /// Maps an x position on the track to the nearest value. With a 100 px control and range
        /// 0 to 100, x = 50 gives 50.
        /// </summary>
        protected void SetValueAt(int x) {
            Rectangle track = TrackRectangle;
            Value = minimum + (int)Math.Round((double)(x - track.X) * (maximum - minimum) / track.Width);
        }
    }
}
