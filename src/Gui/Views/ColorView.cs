/*
 * Provides a button that shows a colour swatch with a drop-down arrow and lets the user pick a
 * colour. Clicking it opens a private borderless Dialog just below the button. The dialog has a
 * 40-swatch palette, a button that opens the standard ColorDialog, and a hidden cancel button.
 * When the dialog closes with OK, its chosen colour is copied into the Color property. That
 * property repaints the button and raises ColorChanged only when the value differs.
 */
#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace Fenrinix.Gui.Views {
    /// <summary>
    /// Arrow button with expanded menu including 40 standard colors
    /// and standard Color dialog
    /// </summary>
    public class ColorView: Button {
        /// <summary>
        /// Width in pixels of the strip on the right reserved for the separator and the arrow; the
        /// swatch never extends into it.
        /// </summary>
        private const byte RightBorder = 15;
        /// <summary>
        /// Inset in pixels between the button edge and the colour swatch on the left, top and
        /// bottom.
        /// </summary>
        private const byte Border = 4;
        /// <summary>
        /// Backing field for Color; OnPaint fills the swatch with it.
        /// </summary>
        protected Color color;
        
        /// <summary>
        /// Modal pop-up holding the palette; the caller reads Color only after ShowDialog returns
        /// OK.
        /// </summary>
        private class Dialog : Form {
            /// <summary>
            /// Holds the 40 palette swatches, filled by BuildPalette in the same order as its name
            /// list.
            /// </summary>
            protected Panel[] panel;
            protected Button moreColorsButton;
            protected Button cancelButton;
            /// <summary>
            /// Starts as Black and is overwritten only by a swatch click or an OK from the standard
            /// dialog.
            /// </summary>
            protected Color color;

            /// <summary>
            /// x and y are screen coordinates for the top-left corner, normally the bottom-left
            /// corner of the owning ColorView.
            /// </summary>
            public Dialog(int x, int y) {
                panel = new Panel[40];
                
                color = Color.Black;
                Size = new Size(158, 132);
                FormBorderStyle = FormBorderStyle.FixedDialog;
                MinimizeBox = false;
                MaximizeBox = false;
                ControlBox = false;
                ShowInTaskbar = false;
                
                // Manual start position plus an explicit Location makes the form open at (x, y)
                // instead of a system-chosen place.
                CenterToScreen();
                StartPosition = FormStartPosition.Manual;
                Location = new Point(x, y);
                
                BuildPalette();
                
                moreColorsButton = new Button();
                moreColorsButton.Text = Localized.String["Custom.Color"];
                moreColorsButton.Size = new Size(142, 22);
                // y = 99 sits just below the fifth palette row, whose swatches end at y = 93.
                moreColorsButton.Location = new Point(5, 99);
                moreColorsButton.Click += new EventHandler(OnMoreColorsButtonClicked);
                moreColorsButton.FlatStyle = FlatStyle.Popup;
                Controls.Add(moreColorsButton);
                
                // Kept at 5x5 at (-10, -10), outside the client area, so it is invisible. It is
                // registered as CancelButton so that Escape closes the dialog with
                // DialogResult.Cancel.
                cancelButton = new Button();
                cancelButton.Size = new Size(5, 5);
                cancelButton.Location = new Point(-10, -10);
                cancelButton.Click += new EventHandler(OnCancelButtonClicked);
                Controls.Add(cancelButton);
                cancelButton.TabIndex = 0;
                cancelButton.DialogResult = DialogResult.Cancel;
                CancelButton = cancelButton;
            }

            public Color Color {
                get {
                    return color;
                }
            }

            /// <summary>
            /// Closes the palette whatever the standard dialog returns. Only an OK there sets
            /// DialogResult to OK, so a cancelled custom pick leaves the caller's colour unchanged.
            /// </summary>
            protected void OnMoreColorsButtonClicked(object sender, EventArgs e) {
                using(ColorDialog dialog = new ColorDialog()) {
                    dialog.AllowFullOpen = true;
                    dialog.SolidColorOnly = true;
                    dialog.FullOpen = true;
                    if(dialog.ShowDialog() == DialogResult.OK) {
                        color = dialog.Color;
                        DialogResult = DialogResult.OK;
                    }
                }
                Close();
            }

            protected void OnCancelButtonClicked(object sender, EventArgs e) {
                Close();
            }

            /// <summary>
            /// Raised look: light top and left edges, dark right and bottom edges.
            /// </summary>
            protected void OnMouseEnterPanel(object sender, EventArgs e) {
                DrawPanel(sender, SystemPens.ControlLightLight, SystemPens.ControlDarkDark);
            }

            protected void OnMouseLeavePanel(object sender, EventArgs e) {
                DrawPanel(sender, SystemPens.ControlDark, SystemPens.ControlDark);
            }

            /// <summary>
            /// Reversed edges give a pressed look while the mouse button is held.
            /// </summary>
            protected void OnMouseDownPanel(object sender, MouseEventArgs e) {
                DrawPanel(sender, SystemPens.ControlDarkDark, SystemPens.ControlLightLight);
            }

            /// <summary>
            /// Selection happens on mouse-up, not on click: the swatch's BackColor becomes the
            /// result and the dialog closes with OK.
            /// </summary>
            protected void OnMouseUpPanel(object sender, MouseEventArgs e) {
                Panel panel = (Panel)sender;
                color = panel.BackColor;
                DialogResult = DialogResult.OK;
                Close();
            }
            
            /// <summary>
            /// Each repaint resets the border to the resting style, because hover and press edges
            /// are drawn outside the paint cycle and are not kept.
            /// </summary>
            protected void OnPanelPaint(object sender, PaintEventArgs e) {
                OnMouseLeavePanel(sender, null);
            }
            
            /// <summary>
            /// Draws a one-pixel frame inside the panel's client rectangle. pen1 draws the top and
            /// left edges and pen2 the right and bottom edges, so swapping the pens turns a raised
            /// frame into a sunken one. The -1 keeps the right and bottom lines inside the client
            /// area.
            /// </summary>
            private void DrawPanel(object sender, Pen pen1, Pen pen2) {
                Panel panel = (Panel)sender;
                Graphics graphics = panel.CreateGraphics();
                Rectangle rect = panel.ClientRectangle;
                
                Point point1 = new Point(rect.Left, rect.Top);
                Point point2 = new Point(rect.Right - 1, rect.Top);
                Point point3 = new Point(rect.Left, rect.Bottom - 1);
                Point point4 = new Point(rect.Right - 1, rect.Bottom - 1);
                
                graphics.DrawLine(pen1, point1, point2);
                graphics.DrawLine(pen1, point1, point3);
                graphics.DrawLine(pen2, point2, point4);
                graphics.DrawLine(pen2, point3, point4);
            }

            /// <summary>
            /// Names that are not .NET known colours, such as "Rose" or "Gray-50%", get explicit
            /// RGB values here; every other name goes to Color.FromName. Any new palette name must
            /// be either a known colour or added to this switch.
            /// </summary>
            private Color GetColor(string str) {
                switch(str) {
                    case "Rose": return Color.FromArgb(255, 153, 204);
                    case "OliveGreen": return Color.FromArgb(51, 51, 0);
                    case "DarkTeal": return Color.FromArgb(0, 51, 102);
                    case "Blue-Gray": return Color.FromArgb(102, 102, 153);
                    case "LightOrange": return Color.FromArgb(255, 153, 0);
                    case "LightTurquoise": return Color.FromArgb(204, 255, 255);
                    case "BrightGreen": return Color.FromArgb(0, 255, 0);
                    case "DarkYellow": return Color.FromArgb(128, 128,0);
                    case "PaleBlue": return Color.FromArgb(153, 204, 255);
                    case "Gray-80%": return Color.FromArgb(51, 51, 51);
                    case "Gray-50%": return Color.FromArgb(128, 128, 128);
                    case "Gray-40%": return Color.FromArgb(153, 153, 153);
                    case "Gray-25%": return Color.FromArgb(192, 192, 192);
                    default: return Color.FromName(str);
                }
            }

            private void BuildPalette() {
                // Listed row by row, eight per row. Each name also forms the localisation key
                // "<name>.Color" for the swatch tooltip.
                string[] colors = new string[40] 
                    {
                        "Black", "Brown", "OliveGreen", "DarkGreen", "DarkTeal", 
                        "DarkBlue", "Indigo", "Gray-80%",
                        "DarkRed", "Orange", "DarkYellow", "Green", "Teal", "Blue", "Blue-Gray", "Gray-50%", 
                        "Red","LightOrange", "Lime", "SeaGreen", "Aqua", "LightBlue", "Violet", "Gray-40%",
                        "Pink", "Gold", "Yellow", "BrightGreen", "Turquoise", "SkyBlue", "Plum", "Gray-25%",
                        "Rose", "Tan", "LightYellow", "LightGreen", "LightTurquoise", "PaleBlue", "Lavender", "White"
                    };
                
                byte paletteColorWindth = 16, paletteColorHeight = 16,
                    paletteColorInterval = 2,
                    verticalMargin = 5, horizontalMargin = 5;
                // The cursor starts at the margins; each swatch is placed at the current (x, y)
                // before the cursor moves.
                int x = horizontalMargin,
                    y = verticalMargin;
                
                ToolTip ttip = new ToolTip();
                for(int i = 0; i < colors.Length; ++i) {
                    panel[i] = new Panel();
                    panel[i].Height = paletteColorHeight;
                    panel[i].Width = paletteColorWindth;
                    panel[i].Location = new Point(x, y);
                    ttip.SetToolTip(panel[i], Localized.String[colors[i] + ".Color"]);
                    Controls.Add(panel[i]);
                    // Wraps after the eighth swatch. With a step of 18 and a limit of 126, x runs
                    // 5, 23, 41, 59, 77, 95, 113, 131. At 131 the test fails, so x resets to 5 and
                    // y grows by 18, which gives 5 rows at y = 5 to 77.
                    if(x < (paletteColorWindth + paletteColorInterval) * 7) {
                        x += paletteColorWindth + paletteColorInterval;
                    } else {
                        x = horizontalMargin;
                        y += paletteColorHeight + paletteColorInterval;
                    }
                    panel[i].BackColor = GetColor(colors[i]);
                    panel[i].MouseEnter += new EventHandler(OnMouseEnterPanel);
                    panel[i].MouseLeave += new EventHandler(OnMouseLeavePanel);
                    panel[i].MouseDown += new MouseEventHandler(OnMouseDownPanel);
                    panel[i].MouseUp += new MouseEventHandler(OnMouseUpPanel);
                    panel[i].Paint += new PaintEventHandler(OnPanelPaint);
                }
            }
        }
        
        /// <summary>
        /// User-painted and double-buffered, so OnPaint draws the swatch and arrow over the base
        /// button face without flicker.
        /// </summary>
        public ColorView() {
            color = Color.Black;
            Text = "";
            SetStyle (ControlStyles.UserPaint |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.DoubleBuffer, true);
        }
        
        public Color Color {
            get {
                return color;
            }
            set {
                // Color.Equals also compares whether a colour is named, so a named colour and an
                // ARGB colour with the same components count as different and still raise
                // ColorChanged.
                if(!color.Equals(value)) {
                    color = value;
                    Invalidate();
                    OnColorChanged(EventArgs.Empty);
                }
            }
        }
        
        /// <summary>
        /// The screen point of the button's bottom-left corner is captured first so the palette
        /// opens directly beneath it. Click handlers run before the palette appears, and the dialog
        /// is disposed after it closes.
        /// </summary>
        protected override void OnClick(EventArgs e) {
            Point point = PointToScreen(new Point(0, Height));
            base.OnClick(e);
            using(Dialog dialog = new Dialog(point.X, point.Y)) {
                if(dialog.ShowDialog() == DialogResult.OK) {
                    // Assigning through the property, rather than the field, triggers the repaint
                    // and the change event.
                    Color = dialog.Color;
                }
            }
        }
        
        protected void OnColorChanged(EventArgs e) {
            if(ColorChanged != null) {
                ColorChanged(this, e);
            }
        }
        
        /// <summary>
        /// These overrides force a full repaint on hover and release so the swatch and arrow are
        /// redrawn over the base button's changed face.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e) {
            base.OnMouseEnter(e);
            Invalidate();
        }
        
        protected override void OnMouseLeave(EventArgs e) {
            base.OnMouseLeave(e);
            Invalidate();
        }
        
        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e) {
            // For a 60x24 button, colorRect is (4, 4, 40, 15). Width is 60-4-15-1 = 40 and height
            // is 24-8-1 = 15, so its outline spans x 4 to 44 and y 4 to 19.
            Rectangle rect = ClientRectangle,
                colorRect = new Rectangle(rect.Left+Border, rect.Top+Border,
                                          rect.Width-Border-RightBorder-1, rect.Height-2*Border-1);
            
            // The base face is painted before the swatch so the swatch, arrow and separator are
            // drawn on top of it.
            base.OnPaint(e);
            
            using(SolidBrush brush = new SolidBrush(color)) {
                e.Graphics.FillRectangle(brush, colorRect);
            }
            
            using(Pen pen = new Pen(Color.Black)) {
                e.Graphics.DrawRectangle(pen, colorRect);

                // The three lines form a small downward arrow 5, 3 and 1 pixels wide. On the 60x24
                // example, rect.Width-RightBorder is 45, so they are drawn at x 51-55 (y 11), x
                // 52-54 (y 12) and x 53 (y 12-13).
                Point point1 = new Point(rect.Width-RightBorder+6, rect.Height/2-1);
                Point point2 = new Point(rect.Width-RightBorder+10, rect.Height/2-1);
                e.Graphics.DrawLine(pen, point1, point2);
                
                point1 = new Point(rect.Width-RightBorder+7, rect.Height/2);
                point2 = new Point(rect.Width-RightBorder+9, rect.Height/2);
                e.Graphics.DrawLine(pen, point1, point2);
                
                point1 = new Point(rect.Width-RightBorder+8, rect.Height/2);
                point2 = new Point(rect.Width-RightBorder+8, rect.Height/2+1);
                e.Graphics.DrawLine(pen, point1, point2);
            }
            
            // A dark line and a light line one pixel apart give an etched separator between swatch
            // and arrow, at x 48 and 49 in the 60x24 example, running from y 4 to 19.
            using(Pen pen = new Pen(SystemColors.ControlDark)) {
                Point point1 = new Point(rect.Width-RightBorder+3, Border),
                    point2 = new Point(rect.Width-RightBorder+3, rect.Height-Border-1);
                e.Graphics.DrawLine(pen, point1, point2);
            }            
            
            using(Pen pen = new Pen(SystemColors.ControlLightLight)) {
                Point point1 = new Point(rect.Width-RightBorder+4, Border),
                    point2 = new Point(rect.Width-RightBorder+4, rect.Height-Border-1);
                e.Graphics.DrawLine(pen, point1, point2);
            }            
        }
        
        /// <summary>
        /// Raised by OnColorChanged only from the Color setter, after the repaint has been
        /// requested, and only when the value actually changes.
        /// </summary>
        public event EventHandler ColorChanged;
    }
}
