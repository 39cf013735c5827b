/*
 * Draws a floating panel over a view: a rounded, translucent box with close, previous-page and
 * next-page buttons and an optional caption. GetLayout recomputes fixed rectangles from Location,
 * Text and whether CloseClicked is set on every call, so Size, Bounds, hit tests and painting
 * always agree with the current state. A mouse press anywhere on the panel is claimed. A mouse
 * release over a button raises that button's event and reports it handled.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using Fenrinix.Core;
using Fenrinix.Core.Utils;

namespace Fenrinix
{
    public class DocumentNavigator
    {
        /// <summary>
        /// Shared by every instance and created once in the static constructor.
        /// </summary>
        public static Brush BackgroundBrush;
        public static Brush ForegroundBrush;
        public static Pen ForegroundPen;
        public static Image CloseImage;
        public static Image PrevPageImage;
        public static Image NextPageImage;
        public static Font Font;
        public static StringFormat Formatter;
        public Point Location;
        public string Text;
        /// <summary>
        /// Delegate fields. Whether a handler is attached changes both painting and layout.
        /// </summary>
        public EventHandler CloseClicked;
        public EventHandler PrevPageClicked;
        public EventHandler NextPageClicked;

        static DocumentNavigator()
        {
            // Black at roughly half opacity.
            BackgroundBrush = new SolidBrush(Color.FromArgb(128, 0, 0, 0));
            ForegroundBrush = Brushes.White;
            ForegroundPen = Pens.White;
            CloseImage = Localized.Image["Close.Medium"];
            PrevPageImage = Localized.Image["PrevPage.Medium"];
            NextPageImage = Localized.Image["NextPage.Medium"];
            // A 15-pixel bold serif font.
            Font = new Font(FontFamily.GenericSerif, 15, FontStyle.Bold, GraphicsUnit.Pixel);
            Formatter = new StringFormat();
            // Captions are right-aligned, vertically centered and trimmed with an ellipsis.
            Formatter.Alignment = StringAlignment.Far;
            Formatter.LineAlignment = StringAlignment.Center;
            Formatter.Trimming = StringTrimming.EllipsisCharacter;
        }
        public DocumentNavigator()
        {
            Location = Point.Empty;
            Text = null;
        }
        public Size Size
        {
            get
            {
                Rectangle bounds, closeRect, prevRect, nextRect, textRect;
                GetLayout(out bounds, out closeRect, out prevRect, out nextRect, out textRect);
                return bounds.Size;
            }
        }
        public Rectangle Bounds
        {
            get
            {
                Rectangle bounds, closeRect, prevRect, nextRect, textRect;
                GetLayout(out bounds, out closeRect, out prevRect, out nextRect, out textRect);
                return bounds;
            }
        }
        public bool OnMouseDown(Point location)
        {
            Rectangle bounds, closeRect, prevRect, nextRect, textRect;
            GetLayout(out bounds, out closeRect, out prevRect, out nextRect, out textRect);
            // Any press inside the panel returns true, including presses between buttons, so the
            // caller can treat it as consumed.
            return bounds.Contains(location);
        }
        public bool OnMouseMove(Point location)
        {
            return false;
        }
        public bool OnMouseUp(Point location)
        {
            Rectangle bounds, closeRect, prevRect, nextRect, textRect;
            GetLayout(out bounds, out closeRect, out prevRect, out nextRect, out textRect);
            // Close is tested first, then previous, then next. When Text is empty the close
            // rectangle is empty and can never contain a point. A release over a button returns
            // true even if no handler is attached.
            if (closeRect.Contains(location))
            {
                OnCloseClicked(EventArgs.Empty);
                return true;
            }
            if (prevRect.Contains(location))
            {
                OnPrevPageClicked(EventArgs.Empty);
                return true;
            }
            if (nextRect.Contains(location))
            {
                OnNextPageClicked(EventArgs.Empty);
                return true;
            }
            return false;
        }
        public void OnPaint(Graphics graphics, Rectangle dirtyRect)
        {
            Rectangle bounds, closeRect, prevRect, nextRect, textRect;
            GetLayout(out bounds, out closeRect, out prevRect, out nextRect, out textRect);
            // Paints only when the dirty region touches the panel. All mode changes are undone by
            // the restore at the end.
            if (bounds.HitTest(dirtyRect))
            {
                var state = graphics.Save();
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                using (var path = Bezier.Create(bounds, 10, 10))
                {
                    graphics.FillPath(BackgroundBrush, path);
                    graphics.DrawPath(ForegroundPen, path);
                }
                // A button is drawn only when its handler is attached and its image loaded.
                if (CloseClicked != null && CloseImage != null)
                {
                    graphics.DrawImage(CloseImage, closeRect);
                }
                if (PrevPageClicked != null && PrevPageImage != null)
                {
                    graphics.DrawImage(PrevPageImage, prevRect);
                }
                if (NextPageClicked != null && NextPageImage != null)
                {
                    graphics.DrawImage(NextPageImage, nextRect);
                }
                if (!string.IsNullOrEmpty(Text))
                {
                    graphics.DrawString(Text, Font, ForegroundBrush, textRect, Formatter);
                }
                graphics.Restore(state);
            }
        }
        protected void OnCloseClicked(EventArgs e)
        {
            if (CloseClicked != null)
            {
                CloseClicked(this, e);
            }
        }
        protected void OnPrevPageClicked(EventArgs e)
        {
            if (PrevPageClicked != null)
            {
                PrevPageClicked(this, e);
            }
        }
        protected void OnNextPageClicked(EventArgs e)
        {
            if (NextPageClicked != null)
            {
                NextPageClicked(this, e);
            }
        }
        protected void GetLayout(
            out Rectangle bounds,
            out Rectangle closeRect,
            out Rectangle prevPageRect,
            out Rectangle nextPageRect,
            out Rectangle textRect)
        {
            // With a caption, the panel is 217x85. Close sits at offset (10,10), previous at
            // (111,10) and next at (159,10), each 48 square. The caption row starts at (10,60) and
            // is 15 high and 197 wide, from close.X + 10 to next.Right at + 207.
            bounds = new Rectangle(Location, new Size(217, 85));
            closeRect = new Rectangle(Location.X + 10, Location.Y + 10, 48, 48);
            prevPageRect = new Rectangle(Location.X + 111, Location.Y + 10, 48, 48);
            nextPageRect = new Rectangle(Location.X + 159, Location.Y + 10, 48, 48);
            textRect = new Rectangle(Location.X + 10, Location.Y + 60, nextPageRect.Right - closeRect.X, 15);
            // Without a caption, the panel is 68 high and close is hidden. If CloseClicked is also
            // unset, the panel shrinks to 116 wide and previous and next move to offsets 10 and
            // 58. With CloseClicked set, they stay at 111 and 159.
            if (string.IsNullOrEmpty(Text))
            {
                bounds.Height = 68;
                closeRect = Rectangle.Empty;
                if (CloseClicked == null)
                {
                    bounds.Width = 116;
                    prevPageRect.X = Location.X + 10;
                    nextPageRect.X = Location.X + 58;
                }
            }
        }
    }
}
