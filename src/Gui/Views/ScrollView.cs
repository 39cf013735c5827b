using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows.Forms;
using Fenrinix.Core.Utils;

namespace Fenrinix.Gui.Views
{
    /// <summary>
    /// The content lives in its own coordinates, starting at (0,0) and as large as ContentSize.
    /// Scrollbars are created and removed on demand. Content is drawn through PaintFrameBackground
    /// and PaintFrame, with the Graphics already clipped and translated.
    /// </summary>
    public class ScrollView : Control, IToolTipSource
    {
        #region • Constructors & Event/Callback methods

        /// <summary>
        /// Initializes a new instance of the <see cref="ScrollView"/> class.
        /// </summary>
        public ScrollView()
        {
            this.autoScroll = true;
            this.autoScrollDelta = Point.Empty;
            this.autoScrollTimer = null;
            this.autoScrollEventArgs = null;
            this.borderStyle = BorderStyle.Fixed3D;
            this.contentSize = Size.Empty;
            this.horizontalScroller = null;
            this.horizontalWidget = null;
            this.tooltip = null;
            this.tooltips = new List<ToolTipData>();
            this.tooltipIndex = -1;
            this.verticalScroller = null;
            Padding = new Padding(0);
        }

        /// <summary>
        /// Elapsed is raised by System.Timers.Timer on a thread-pool thread, so the work is
        /// marshalled to the UI thread with Invoke, and the timer thread waits until it finishes.
        /// Every 100 ms the view moves by autoScrollDelta. The last mouse position is replayed only
        /// when the view actually moved.
        /// </summary>
        protected void OnAutoScrollTimeElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.Invoke(new MethodInvoker(() => {
                if (!this.autoScrollDelta.IsEmpty) {
                    Rectangle r = VisibleRectangle;
                    Rectangle s = r;
                    s.Offset(autoScrollDelta);
                    // The shifted rectangle has the view's size but a different position, so it is
                    // never inside the current view. ScrollFrame therefore moves by exactly the
                    // delta, clamped to the content bounds.
                    ScrollFrame(s);
                    if (this.autoScrollEventArgs != null) {
                        // At a content edge ScrollFrame leaves the view where it was, so there is
                        // nothing to replay or repaint.
                        if (!VisibleRectangle.Equals(r)) {
                            // This goes through virtual dispatch, so a derived override sees the
                            // same location against the new scroll position. The check above stops
                            // this class from handling the replay a second time.
                            this.OnMouseMove(this.autoScrollEventArgs);
                            Invalidate();
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Raised only by user interaction with a scroller. Focus is taken back from the scrollbar
        /// so later wheel input reaches this control.
        /// </summary>
        protected void OnHandleScroll(object sender, ScrollEventArgs e)
        {
            InvalidateFrame();
            Focus();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The timer replays the stored MouseEventArgs instance. Because the reference matches,
            // this class skips its own handling on a replay: MouseMove is not raised again and
            // tooltips are not re-evaluated. Overrides in derived classes still receive the
            // replayed call.
            if (!object.ReferenceEquals(this.autoScrollEventArgs, e)) {
                base.OnMouseMove(e);
                this.autoScrollEventArgs = e;
                // Without a ToolTip object, regions are never consulted. Points over the border or
                // scrollbars fail ConvertPoint, leave the index at -1, and deactivate the tooltip.
                if (this.tooltip != null && this.tooltips.Count > 0)
                {
                    // The previous index is kept so text is requested only on entering a different
                    // region. Moving within the same region leaves the tooltip alone.
                    int index = this.tooltipIndex;
                    this.tooltipIndex = -1;
                    Point p;
                    // convert the position to frame coordinates:
                    if (ConvertPoint(e.Location, out p))
                    {
                        // Regions are tested in the order they were added, and the first one
                        // containing the point wins. Overlapping or duplicate regions therefore
                        // resolve to the earliest.
                        for (int j = this.tooltips.Count, i = 0; i < j; i++)
                        {
                            ToolTipData tooltipdata = this.tooltips[i];
                            // check if coordinates are within a tooltips region:
                            if (tooltipdata.Rect.Contains(p))
                            {
                                if (index != i)
                                {
                                    // request the object-id's tooltip:
                                    string s = GetToolTip(tooltipdata.ID);
                                    // A null text leaves the current tooltip object unchanged, but
                                    // the region still becomes the current index.
                                    if (s != null)
                                    {
                                        // if one was returned, we must re-create
                                        // the tooltip object to beat Windows caching
                                        // or just suppressing tooltips that hasn't
                                        // changed area/rect:
                                        this.tooltip.Active = false;
                                        this.tooltip.Dispose();
                                        this.tooltip = new ToolTip();
                                        // Delays are in milliseconds: the tip appears after 1 s
                                        // and hides after 5 s. A new ToolTip starts active, so it
                                        // shows without further setup.
                                        this.tooltip.AutoPopDelay = 5000;
                                        this.tooltip.InitialDelay = 1000;
                                        this.tooltip.SetToolTip(this, s);
                                    }
                                }
                                // store our new index as current:
                                this.tooltipIndex = i;
                                break;
                            }
                        }
                    }
                    
                    // check if no tooltip region was hit:
                    if (this.tooltipIndex == -1)
                    {
                        // make the tooltip inactive:
                        this.tooltip.Active = false;
                    }
                }
            }
        }

        /// <summary>
        /// Only vertical scrolling is handled; the wheel does nothing while no vertical scroller
        /// exists.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // check if a vertical scroller exist:
            if (this.verticalScroller != null)
            {
                // update scrollpos:
                Rectangle r = VisibleRectangle;
                // A positive Delta, conventionally 120 per notch, means the wheel rolled away from
                // the user, so the view moves up. Example: Y 300 with Delta 120 proposes Y 180,
                // clamped at 0 by ScrollFrame.
                r.Y -= e.Delta;
                // update our position:
                ScrollFrame(r);
            }

            base.OnMouseWheel(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle r = ClientRectangle;
            Rectangle d = e.ClipRectangle;
            Point p = Point.Empty;

            // call the base control implementation first:
            base.OnPaint(e);

            // check what type border to use - 3d sunken:
            switch (this.borderStyle)
            {
            case BorderStyle.Fixed3D:
                // check if border is visible:
                if (Geometry.HitTest(d, r, -2)) {
                    // draw the border around our view:
                    ControlPaint.DrawBorder3D(e.Graphics, r, Border3DStyle.Sunken);
                }

                // exclude the border size now:
                r.Inflate(-2, -2);
                break;

            // check if the border is 1pt - thin line - only used by controls without
            // a broder of their own:
            case BorderStyle.FixedSingle:
                // check if border is visible:
                if (Geometry.HitTest(d, r, -1)) {
                    // draw the border around our view:
                    ControlPaint.DrawBorder3D(e.Graphics, r, Border3DStyle.Flat);
                }

                // exclude the border size now:
                r.Inflate(-1, -1);
                break;
            }

            // check if horizontal scrollbar exist:
            if (this.horizontalScroller != null)
            {
                // exclude the horizontal scrollbar from the frame:
                r.Height -= this.horizontalScroller.Height;
            }

            // check if vertical scrollbar exist:
            if (this.verticalScroller != null)
            {
                // exclude the vertical scrollbar from the frame:
                r.Width -= this.verticalScroller.Width;
            }

            // check if a horizontal scrollbar is enabled:
            if (this.horizontalScroller != null && this.horizontalScroller.Enabled)
            {
                // update horizontal position:
                p.X = this.horizontalScroller.Value;

                // check if position requires any fix-up:
                if (p.X > 0 && p.X > this.contentSize.Width - r.Width)
                {
                    // User dragging stops at Maximum - LargeChange + 1, one pixel past content
                    // minus view, and Value set from code can reach Maximum. Example with content
                    // 1000 and view 400: a value of 601 is drawn as 600, so the view never shows
                    // space past the content.
                    p.X = this.contentSize.Width - r.Width;
                }
            }

            // check if a vertical scrollbar is enabled:
            if (this.verticalScroller != null && this.verticalScroller.Enabled)
            {
                // update vertical position:
                p.Y = this.verticalScroller.Value;

                // check if position requires any fix-up:
                if (p.Y > 0 && p.Y > this.contentSize.Height - r.Height)
                {
                    p.Y = this.contentSize.Height - r.Height;
                }
            }

            // check if a horizontal/vertical scrollbar is available:
            if (this.horizontalScroller != null && this.verticalScroller != null)
            {
                // This is the corner square between the two scrollers. Neither scroller covers it
                // because CalculateLayout shortens each bar by the other's thickness, so it is
                // filled with BackColor here.
                Rectangle br = new Rectangle(
                    r.X + r.Width, r.Y + r.Height, this.verticalScroller.Width, this.horizontalScroller.Height);

                // check if clipping-frame intersects the scrollbar-joiner area:
                if (Geometry.HitTest(d, br))
                {
                    Brush b = new SolidBrush(this.BackColor);
                    e.Graphics.FillRectangle(b, br);
                    b.Dispose();
                }
            }

            // check if the content-area intersects the clipping-frame:
            // this is also a clipping-frame check because the following
            // calculation of our clipping-frame - excluding the client-
            // frame border - expand the rectangle to 1,1, which will make
            // this check pass almost always - no matter if we actually 
            // should be painting the frame!
            if (Geometry.HitTest(r, d))
            {
                // clip our graphics instance - excluding the scrollers, tooltips etc.:
                e.Graphics.IntersectClip(r);

                // move the graphics instance coordinate-system to keep our origo aligned:
                e.Graphics.TranslateTransform(r.X - p.X, r.Y - p.Y);

                // update clipping-frame - excluding the client-frame border, if any:
                d.Intersect(r);
                // After IntersectClip, which takes r in client coordinates because it runs before
                // the translation, content point (0,0) is drawn at the frame origin minus the
                // scroll offset. d and r are moved into content coordinates the same way. Example
                // with frame at (2,2) and scroll (0,150): dirty client y 50 becomes content y 198,
                // which the transform draws back at 50.
                d.Offset(p.X - r.X, p.Y - r.Y);

                // update the content-frame based on scrollpositions:
                r.Offset(p.X, p.Y);

                // produce our eventargs:
                ScrollViewPaintFrameEventArgs e2 = new ScrollViewPaintFrameEventArgs(e.Graphics,
                    d, r, Geometry.Max(contentSize, FrameRectangle.Size));

                // paint child content background:
                OnPaintFrameBackground(e2);

                // paint child content:
                OnPaintFrame(e2);
            }
        }

        /// <summary>
        /// Handles the Dispose event.
        /// </summary>
        /// <param name="disposing">
        /// True if managed and/or unmanaged resources should be disposed of; otherwise,
        /// if false, only unmanaged resources will undergo disposal.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Handlers are dropped so subscribers are no longer referenced. The timer is stopped
            // so no further ticks call Invoke on this control.
            if (disposing)
            {
                this.PaintFrame = null;
                this.PaintFrameBackground = null;

                // check if a autoscroll-timer exist:
                if (this.autoScrollTimer != null)
                {
                    // stop timer:
                    this.autoScrollTimer.Stop();

                    // make timer available for garbage collection:
                    this.autoScrollTimer.Close();
                    this.autoScrollTimer = null;
                }
            }
            base.Dispose(disposing);
        }

        public event ScrollViewPaintFrameEventHandler PaintFrame;
        public event ScrollViewPaintFrameEventHandler PaintFrameBackground;

        #endregion

        #region • Methods

        /// <summary>
        /// rect is in content coordinates, the same space ConvertPoint produces. Duplicates are
        /// accepted, and among overlaps the earliest added wins.
        /// </summary>
        public void AddToolTip(object id, Rectangle rect)
        {
            this.tooltips.Add(new ToolTipData(id, rect));
        }

        /// <summary>
        /// location is compared with VisibleRectangle, so it must be in content coordinates.
        /// ConvertPoint(Point) gives them even outside the frame. A null location, no enabled
        /// scroller, a point inside the view, or a view already at the content edge all stop the
        /// autoscroll.
        /// </summary>
        public void BeginScrollEvents(Point? location)
        {
            bool stop = true;

            // check if a coordinate has been passed:
            if (location != null)
            {
                // check if either scroller is available
                // and are enabled:
                if ((this.horizontalScroller != null && this.horizontalScroller.Enabled) ||
                    (this.verticalScroller != null && this.verticalScroller.Enabled))
                {
                    // fetch our visible rectangle:
                    Rectangle r = VisibleRectangle;
                    Point l = location.Value;

                    // check if the current location is outside client-area:
                    if (!r.Contains(l))
                    {
                        // The delta is the distance past the visible edge, applied on every 100 ms
                        // tick. Example with visible X 100..500 in content 1000 wide: a point at X
                        // 530 gives 30 px per tick. A point further out scrolls faster.
                        this.autoScrollDelta = Point.Empty;

                        // check if out of bounds and positive:
                        if (l.X > r.X + r.Width)
                        {
                        // check if our scroller-position isn't at max - in that case
                        // there is no value in scrolling further in positive x:
                            if (r.X + r.Width < this.contentSize.Width)
                            {
                                // update our delta:
                                this.autoScrollDelta.X = l.X - (r.X + r.Width);
                            }
                        }
                        else if (l.X < r.X && r.X > 0)
                        {
                            // update our delta:
                            this.autoScrollDelta.X = l.X - r.X;
                        }

                        if (l.Y > r.Y + r.Height)
                        {
                        // check if our scroller-position isn't at max - in that case
                        // there is no value in scrolling further in positive y:
                            if (r.Y + r.Height < this.contentSize.Height)
                            {
                                this.autoScrollDelta.Y =  l.Y - (r.Y + r.Height);
                            }
                        }
                        else if (l.Y < r.Y && r.Y > 0)
                        {
                            // update our delta:
                            this.autoScrollDelta.Y =  l.Y - r.Y;
                        }

                        // check if our delta is updated:
                        if (!this.autoScrollDelta.IsEmpty)
                        {
                            // make sure we continue:
                            stop = false;
                        }
                    }
                }
            }

            // check if we should stop:
            if (stop)
            {
                // A cleared delta also stops any tick that was already queued from moving the
                // view.
                this.autoScrollDelta = Point.Empty;
                
                // check if there is a running autoscroll:
                if (this.autoScrollTimer != null)
                {
                    // stop our timer:
                    this.autoScrollTimer.Stop();
                    this.autoScrollTimer.Close();
                    this.autoScrollTimer = null;
                }
            }
            else
            {
                // create an autoscroll-timer if not created:
                if (this.autoScrollTimer == null)
                {
                    // The timer is created once. While it runs, later calls only update
                    // autoScrollDelta, which each tick reads again.
                    this.autoScrollTimer = new System.Timers.Timer();
                    this.autoScrollTimer.Interval = 100;
                    this.autoScrollTimer.Elapsed += OnAutoScrollTimeElapsed;
                    this.autoScrollTimer.Start();
                }
            }
        }

        public void EndScrollEvents()
        {
            BeginScrollEvents(null);
        }

        /// <summary>
        /// Client to content coordinates with no bounds check, so points outside the frame map
        /// outside the view. Example with frame at (2,2) and scroll (0,150): (10,20) becomes
        /// (8,168).
        /// </summary>
        public Point ConvertPoint(Point p)
        {
            // fetch our drawing rectangle:
            Rectangle r = FrameRectangle;

            // fetch scroll viewpoint:
            Point s = GetScrollLocation(r);

            // convert to internal coordinates:
            return new Point(p.X - r.X + s.X, p.Y - r.Y + s.Y);
        }

        /// <summary>
        /// This variant returns false and Point.Empty for points over the border, the scrollbars or
        /// outside the control.
        /// </summary>
        public bool ConvertPoint(Point p, out Point r)
        {
            // fetch our drawing rectangle:
            Rectangle s = FrameRectangle;

            // check if the passed point is within the frame:
            if (s.Contains(p))
            {
                // fetch scroll viewpoint:
                Point t = GetScrollLocation(s);

                // convert to internal coordinates:
                r = new Point(p.X - s.X + t.X, p.Y - s.Y + t.Y);
                return true;
            }

            // mark the point empty:
            r = Point.Empty;
            return false;
        }

        /// <summary>
        /// This is the inverse of ConvertPoint and maps content coordinates back to client
        /// coordinates.
        /// </summary>
        public Point UnconvertPoint(Point p)
        {
            // fetch our drawing rectangle:
            Rectangle r = FrameRectangle;
            Point s = GetScrollLocation(r);
            return new Point(p.X + r.X - s.X, p.Y + r.Y - s.Y);
        }

        public void InvalidateFrame()
        {
            Invalidate(this.FrameRectangle);
        }

        /// <summary>
        /// rect is in content coordinates. It is moved to client coordinates and clipped to the
        /// frame, so parts scrolled out of view cause no repaint. An empty rect does nothing.
        /// </summary>
        public void InvalidateFrame(Rectangle rect)
        {
            if (!rect.IsEmpty)
            {
                // fetch our drawing frame:
                Rectangle r = FrameRectangle;

                // update scroll viewpoint:
                Point s = GetScrollLocation(r);

                // compensate for scrolling:
                rect.X += r.X - s.X;
                rect.Y += r.Y - s.Y;

                // check if the rectangle hittes the frame:
                if (rect.IntersectsWith(r) || r.Contains(rect))
                {
                    // restrict it:
                    rect.Intersect(r);

                    // invalidate it:
                    Invalidate(rect);
                }
            }
        }

        /// <summary>
        /// proposedRect is in content coordinates. If it is already fully visible, nothing moves,
        /// so this also serves as "make visible". Setting ScrollBar.Value from code does not raise
        /// Scroll, so OnHandleScroll is not called and this method does its own repaint.
        /// </summary>
        public void ScrollFrame(Rectangle proposedRect)
        {
            // check if either scroller is available
            // and are enabled:
            if ((this.horizontalScroller != null && this.horizontalScroller.Enabled) ||
                (this.verticalScroller != null && this.verticalScroller.Enabled))
            {
                // get our visual rectangle:
                Rectangle r = FrameRectangle;

                // get our current scroll viewpoint:
                Point p = GetScrollLocation(r);

                // convert to a rectangle:
                Rectangle s = new Rectangle(p, r.Size);

                // check if our new scroll rectangle contains the old one - in that case
                // we should not update our scroll viewpoint:
                if (!s.Contains(proposedRect))
                {                    
                    // restrict our rect:
                    Rectangle i = new Rectangle(Point.Empty, Geometry.Max(this.contentSize, s.Size));

                    // The new view keeps its current size and is shifted by the difference between
                    // the two Geometry.Mid results.
                    proposedRect = new Rectangle(Geometry.Add(s.Location, Geometry.Sub(Geometry.Mid(proposedRect), Geometry.Mid(s))), s.Size);

                    // check if proposed rectangle hittests the content and its frame:
                    if (i.Contains(proposedRect) || i.IntersectsWith(proposedRect))
                    {
                        // assume no update so far:
                        bool updated = false;

                        // restrict frame rect to content size:
                        proposedRect.Intersect(i);

                        // check if our rect has been clipped:
                        if (proposedRect.Width != s.Width || proposedRect.Height != s.Height)
                        {
                            // Only a clipped axis needs work here; on an axis that was not clipped
                            // the width already equals s.Width. Example with content 1000 wide and
                            // view 400: a proposed X of -100 clips to X 0, width 300, and only the
                            // width is restored. A proposed X of 800 clips to X 800, width 200,
                            // and becomes X 600, width 400.
                            if (proposedRect.X == 0)
                            {
                                proposedRect.Width = s.Width;
                            }
                            else
                            {
                                // Clipping at the far edge removes the missing width, so X moves
                                // back by that amount to keep the view ending at the content edge.
                                proposedRect.X -= s.Width - proposedRect.Width;
                                proposedRect.Width = s.Width;
                            }
                            if (proposedRect.Y == 0)
                            {
                                proposedRect.Height = s.Height;
                            }
                            else
                            {
                                // This is the same far-edge correction as for X, applied to the
                                // vertical axis.
                                proposedRect.Y -= s.Height - proposedRect.Height;
                                proposedRect.Height = s.Height;
                            }
                        }

                        // check if horizontal scroller is available and if its
                        // position differs from proposed rectangle:
                        if (this.horizontalScroller != null && this.horizontalScroller.Enabled && this.horizontalScroller.Value != proposedRect.X)
                        {
                            // update scroller poisition:
                            try
                            {
                                // A Value outside Minimum..Maximum throws
                                // ArgumentOutOfRangeException. The exception is swallowed and the
                                // frame is still marked for repaint.
                                this.horizontalScroller.Value = proposedRect.X;
                            }
                            catch(Exception)
                            {
                            }
                            // update assumption:
                            updated = true;
                        }

                        // check if vertical scroller is available and if its
                        // position differs from proposed rectangle:
                        if (this.verticalScroller != null && this.verticalScroller.Enabled && this.verticalScroller.Value != proposedRect.Y)
                        {
                            // update scroller poisition:
                            try
                            {
                                // This uses the same swallow-and-repaint rule as the horizontal
                                // scroller.
                                this.verticalScroller.Value = proposedRect.Y;
                            }
                            catch(Exception)
                            {
                            }
                            // update assumption:
                            updated = true;
                        }

                        // check if we are currently updated:
                        if (updated)
                        {
                            // repaint the old frame:
                            Invalidate(r);
                        }
                    }
                }
            }
        }

        #endregion

        #region • Properties

        /// <summary>
        /// Turning AutoScroll off leaves the current scrollers as they are. From then on
        /// HasHorizontalScroller and HasVerticalScroller control them.
        /// </summary>
        public bool AutoScroll
        {
            get
            {
                return this.autoScroll;
            }
            set
            {
                if (this.autoScroll != value)
                {
                    this.autoScroll = value;
                    CalculateLayout(false);
                }
            }
        }

        public BorderStyle BorderStyle
        {
            get
            {
                return this.borderStyle;
            }
            set
            {
                if (this.borderStyle != value)
                {
                    this.borderStyle = value;
                    // A different border changes the frame size, so the scrollers must be moved.
                    CalculateLayout(true);
                }
            }
        }

        public bool DoubleBuffer
        {
            get
            {
                return GetStyle(ControlStyles.DoubleBuffer);
            }
            set
            {
                SetStyle(ControlStyles.DoubleBuffer, value);
            }
        }

        /// <summary>
        /// This is the content viewport in client coordinates: the client area less 2 px (Fixed3D)
        /// or 1 px (FixedSingle) per side, less the thickness of each present scroller. Example: a
        /// 300x200 client with Fixed3D and both bars at 17 gives (2,2,279,179).
        /// </summary>
        public Rectangle FrameRectangle
        {
            get
            {
                Rectangle r = ClientRectangle;

                // check what type of border is used - if any:
                switch (this.borderStyle)
                {
                // adjust drawing area, excluding the
                // border itself:
                case BorderStyle.Fixed3D:
                    r.Inflate(-2, -2);
                    break;
                case BorderStyle.FixedSingle:
                    r.Inflate(-1, -1);
                    break;
                }

                // check if a horizontal scroller is set:
                if (this.horizontalScroller != null)
                {
                    // exclude the horizontal scroller from the drawing area:
                    r.Height -= this.horizontalScroller.Height;
                }

                // check if a vertical scroller is set:
                if (this.verticalScroller != null)
                {
                    // exclude the vertical scroller from the drawing area:
                    r.Width -= this.verticalScroller.Width;
                }
                return r;
            }
        }

        public bool HasHorizontalScroller
        {
            get
            {
                if (this.horizontalScroller == null)
                {
                    return false;
                }
                return true;
            }
            // The setter is ignored while AutoScroll is on, because CalculateLayout would override
            // it.
            set
            {
                // check if autoscroll isn't turned on and that our state differs:
                if (!this.autoScroll && HasHorizontalScroller != value)
                {
                    // hault layouting until everything is setup:
                    SuspendLayout();

                    // update our horizontal scroller state:
                    SetHorizontalScroller(value);

                    // calculate our layout:
                    CalculateLayout(true);

                    // ok - update our layout:
                    ResumeLayout(false);
                }
            }
        }

        public bool HasVerticalScroller
        {
            get
            {
                if (this.verticalScroller == null)
                {
                    return false;
                }
                return true;
            }
            set
            {
                // check if autoscroll isn't turned on and that our state differs:
                if (!this.autoScroll && HasVerticalScroller != value)
                {
                    // hault layouting until everything is setup:
                    SuspendLayout();

                    // update our vertical scroller state:
                    SetVerticalScroller(value);

                    // calculate our layout:
                    CalculateLayout(true);

                    // ok - update our layout:
                    ResumeLayout(false);
                }
            }
        }

        public bool Opaque
        {
            get
            {
                return GetStyle(ControlStyles.Opaque);
            }
            set
            {
                SetStyle(ControlStyles.Opaque, value);
            }
        }

        public Point ScrollLocation
        {
            get
            {
                return GetScrollLocation(this.FrameRectangle);
            }
        }

        /// <summary>
        /// A newly created ToolTip starts inactive and is activated by OnMouseMove when a region is
        /// hit.
        /// </summary>
        public bool ShowToolTips
        {
            get
            {
                if (this.tooltip == null)
                {
                    return false;
                }
                return true;
            }
            set
            {
                // check if state has changed:
                if (ShowToolTips != value)
                {
                    // check if a tooltip object needs creation:
                    if (this.tooltip == null)
                    {
                        // create a tooltip object:
                        this.tooltip = new ToolTip();
                        // let it peek for changes:
                        this.tooltip.Active = false;
                    }
                    else
                    {
                        // cleanup resources:
                        this.tooltip = null;
                    }
                }
            }
        }

        /// <summary>
        /// This is the visible part of the content, in content coordinates.
        /// </summary>
        public Rectangle VisibleRectangle
        {
            get
            {
                // assume outside client-area:
                Rectangle r = FrameRectangle;
                return new Rectangle(GetScrollLocation(r), r.Size);
            }
        }

        /// <summary>
        /// Override to return false to skip the BackColor fill and the image. PaintFrameBackground
        /// is still raised.
        /// </summary>
        protected virtual bool CanDrawBackground
        {
            get
            {
                return true;
            }
        }

        protected virtual void OnPaintFrameBackground(ScrollViewPaintFrameEventArgs e)
        {
            if (CanDrawBackground)
            {
                Image background = base.BackgroundImage;

                // uphold our background with solid color:
                using (Brush b = new SolidBrush(this.BackColor))
                {
                    // Graphics is already translated here, so DirtyRect is in content coordinates
                    // and only the damaged part is filled.
                    e.Graphics.FillRectangle(b, e.DirtyRect);
                }

                // continue with populating background:
                if (background != null)
                {
                    // The image is laid out against VisibleRect, the visible area, not the full
                    // content size.
                    SmartBackgroundPanel.DrawImage(e.Graphics, background, e.VisibleRect, this.BackgroundImageLayout);
                }
            }

            // check if anyone is interested in our painting:
            if (this.PaintFrameBackground != null)
            {
                // relay to eventhandlers:
                this.PaintFrameBackground(this, e);
            }
        }

        /// <summary>
        /// This is raised after the background, so content handlers draw on top of it.
        /// </summary>
        protected virtual void OnPaintFrame(ScrollViewPaintFrameEventArgs e)
        {
            // check if anyone is interested in our painting:
            if (this.PaintFrame != null)
            {
                // relay to eventhandlers:
                this.PaintFrame(this, e);
            }
        }

        /// <summary>
        /// With AutoScroll on, scroller visibility is re-evaluated and layout is forced only when a
        /// scroller appears or disappears. Otherwise the scrollers' anchors keep them at the edges.
        /// With AutoScroll off, layout is always forced.
        /// </summary>
        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize(e);
            CalculateLayout(!this.autoScroll);

            // recalculate the tooltips available:
            CalculateToolTips();

            // invalidate the view:
            Invalidate();
        }

        /// <summary>
        /// Setting an equal size is ignored. An empty size means no scrollers are needed under
        /// AutoScroll.
        /// </summary>
        protected Size ContentSize
        {
            get
            {
                return this.contentSize;
            }
            set
            {
                if (!this.contentSize.Equals(value))
                {
                    this.contentSize = value;
                    CalculateLayout(false);
                }
            }
        }

        /// <summary>
        /// The widget sits left of the horizontal scroller and is in Controls only while that
        /// scroller exists. SetHorizontalScroller adds and removes it along with the bar.
        /// </summary>
        protected Control HorizontalWidget
        {
            get
            {
                return this.horizontalWidget;
            }
            set
            {
                if (this.horizontalWidget != value)
                {
                    SuspendLayout();

                    // check if the widget is added:
                    if (this.horizontalScroller != null && this.horizontalWidget != null)
                    {
                        Controls.Remove(this.horizontalWidget);
                    }

                    this.horizontalWidget = value;

                    // add the widget as a control, if any:
                    if (this.horizontalScroller != null && this.horizontalWidget != null)
                    {
                        Controls.Add(this.horizontalWidget);

                        // recalculate layout and show the scroller again:
                        CalculateLayout(true);
                    }

                    ResumeLayout(false);
                }
            }
        }

        protected virtual string GetToolTip(object id)
        {
            return null;
        }

        protected virtual int GetHorizontalSmallChange(int bounds, int contentSize)
        {
            // This is one tenth of the hidden extent. Example: content 1000 and bounds 400 give
            // 60. A difference under 10 gives 0.
            return (contentSize - bounds) / 10;
        }

        protected virtual int GetVerticalSmallChange(int bounds, int contentSize)
        {
            return (contentSize - bounds) / 10;
        }

        /// <summary>
        /// This runs after the region list was cleared. Derived classes call AddToolTip here with
        /// content-coordinate rectangles.
        /// </summary>
        protected virtual void InvalidateToolTips(IToolTipSource source)
        {
            
        }

        /// <summary>
        /// Regions are rebuilt only while ShowToolTips is on. The index is reset so the next mouse
        /// move requests text again.
        /// </summary>
        protected void CalculateToolTips()
        {
            // check if a tooltip object has been created:
            if (this.tooltip != null)
            {
                // clear our tooltip data:
                this.tooltips.Clear();
                this.tooltipIndex = -1;

                // tell our frame-data to calculate its tooltips:
                InvalidateToolTips(this);
            }
        }

        #endregion

        #region • Types

        private struct ToolTipData
        {
            public object ID;
            public Rectangle Rect;

            public ToolTipData(object id, Rectangle rect)
            {
                this.ID = id;
                this.Rect = rect;
            }
        }

        #endregion

        #region • Non-public definitions

        /// <summary>
        /// Recalculates our layout.
        /// </summary>
        private void CalculateLayout(bool forceLayout)
        {
            int horizontalSize = SystemInformation.HorizontalScrollBarHeight; // default = 17pt
            int verticalSize = SystemInformation.VerticalScrollBarWidth; // default = 17pt
            Rectangle r = this.ClientRectangle;
            Size s = this.contentSize;

            // hault layouting until everything is setup:
            SuspendLayout();

            // based on border-style:
            switch (this.borderStyle)
            {
            case BorderStyle.Fixed3D:
                // exclude border from drawing frame:
                r.Inflate(-2, -2);
                break;
            case BorderStyle.FixedSingle:
                // exclude border from drawing frame:
                r.Inflate(-1, -1);
                break;
            }

            // check if autoscroll is enabled:
            if (this.autoScroll)
            {
                // check if we need to display the horizontal scrollbar:
                if (SetHorizontalScroller(s.Width > r.Width))
                {
                    // check if the unaccounted vertical scrollbar should be on:
                    SetVerticalScroller(s.Height > r.Height - horizontalSize);

                    // redo the layout:
                    forceLayout = true;
                }

                // check if we need to display the vertical scrollbar:
                if (SetVerticalScroller(s.Height > r.Height - (this.horizontalScroller != null ? horizontalSize : 0)))
                {
                    // check if the unaccounted horizontal scrollbar should be on:
                    SetHorizontalScroller(s.Width > r.Width - verticalSize);

                    // redo the layout:
                    forceLayout = true;
                }
            }

            // check if the scrollers must be laid out:
            if (forceLayout)
            {
                if (this.horizontalScroller != null)
                {
                    // The widget keeps its own width, takes the bar's height, and pushes the bar
                    // right by that width.
                    int width = 0;

                    // check if a widget is specified:
                    if (this.horizontalWidget != null)
                    {
                        // fetch its size:
                        width = this.horizontalWidget.Size.Width;

                        // update bounds of widget:
                        this.horizontalWidget.Location = new Point(r.X, r.Y + r.Height - horizontalSize);
                        this.horizontalWidget.Size = new Size(width, horizontalSize);
                    }

                    // update bounds of scroller:
                    this.horizontalScroller.Location = new Point(r.X + width, r.Y + r.Height - horizontalSize);
                    // The horizontal bar fills the frame width minus the widget and the corner
                    // square. Example: 296 - 80 widget - 17 = 199.
                    this.horizontalScroller.Size = new Size(r.Width - width - (this.verticalScroller != null ? verticalSize : 0),
                        horizontalSize);
                }

                if (this.verticalScroller != null)
                {
                    // update bounds of scroller:
                    this.verticalScroller.Location = new Point(r.X + r.Width - verticalSize, r.Y);
                    // The vertical bar stops above the horizontal one, leaving the corner square
                    // to OnPaint.
                    this.verticalScroller.Size = new Size(verticalSize, this.horizontalScroller != null ? r.Height - horizontalSize : r.Height);
                }
            }

            // check if a horizontal scrollbar is set:
            if (this.horizontalScroller != null)
            {
                // exclude the horizontal scroller from the drawing area:
                r.Height -= this.horizontalScroller.Height;
            }

            // check if a vertical scrollbar is set:
            if (this.verticalScroller != null)
            {
                // exclude the vertical scroller from the drawing area:
                r.Width -= this.verticalScroller.Width;
            }

            // check if the horizontal scroller is visible:
            if (this.horizontalScroller != null)
            {
                // check for negative bounds on drawing-area:
                if (r.Width < 0)
                {
                    // LargeChange rejects negative values, and a tiny control makes the frame
                    // smaller than the scroller thickness.
                    r.Width = 0;
                }

                // check if our scrollbar container is visible:
                if (s.Width > r.Width)
                {
                    // enable scrollbar:
                    this.horizontalScroller.Enabled = true;
                    this.horizontalScroller.Minimum = 0;
                    // Maximum is the content size and LargeChange the visible size, so the thumb
                    // is proportional. GetScrollLocation clamps the extra pixel the user can
                    // reach.
                    this.horizontalScroller.Maximum = s.Width;
                    this.horizontalScroller.LargeChange = r.Width;
                    this.horizontalScroller.SmallChange = GetHorizontalSmallChange(r.Width, s.Width);
                }
                else
                {
                    // turn off scrollbar:
                    this.horizontalScroller.Enabled = false;
                    // Disabled bars are ignored by GetScrollLocation. Resetting Value makes the
                    // bar start at 0 when it is enabled again.
                    this.horizontalScroller.Value = 0;
                }
            }

            // check if the vertical scroller is visible:
            if (this.verticalScroller != null)
            {
                // check for negative bounds on drawing-area:
                if (r.Height < 0)
                {
                    r.Height = 0;
                }

                // check if our scrollbar container is visible:
                if (s.Height > r.Height)
                {
                    // enable scrollbar:
                    this.verticalScroller.Enabled = true;
                    this.verticalScroller.Minimum = 0;
                    this.verticalScroller.Maximum = s.Height;
                    this.verticalScroller.LargeChange = r.Height;
                    this.verticalScroller.SmallChange = GetVerticalSmallChange(r.Height, s.Height);
                }
                else
                {
                    // turn off scrollbar:
                    this.verticalScroller.Enabled = false;
                    this.verticalScroller.Value = 0;
                }
            }

            // ok - update our layout:
            ResumeLayout(false);
        }

        /// <summary>
        /// Gets the scroll location.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <returns>a <see cref="Point"/> struct representing the scroll location.</returns>
        private Point GetScrollLocation(Rectangle frame)
        {
            // assume inside scroller extents:
            Point p = Point.Empty;

            // check if a horizontal scroller is enabled:
            if (this.horizontalScroller != null && this.horizontalScroller.Enabled)
            {
                // fetch horizontal position:
                p.X = this.horizontalScroller.Value;

                // check if position requires any fixup:
                if (p.X > 0 && p.X > this.contentSize.Width - frame.Width)
                {
                    // The clamp keeps the view inside the content when Value exceeds content size
                    // minus frame size.
                    p.X = this.contentSize.Width - frame.Width;
                }
            }

            // check if a vertical scroller is enabled:
            if (this.verticalScroller != null && this.verticalScroller.Enabled)
            {
                // fetch vertical position:
                p.Y = this.verticalScroller.Value;

                // check if position requires any fixup:
                if (p.Y > 0 && p.Y > this.contentSize.Height - frame.Height)
                {
                    p.Y = this.contentSize.Height - frame.Height;
                }
            }
            return p;
        }

        /// <summary>
        /// Sets up the horizontal scroller.
        /// </summary>
        /// <param name="value">if set to <c>true</c> to create a horizontal scroller; otherwise to dispose it.</param>
        /// <returns><c>true</c> if any changes was made to the current horizontal scroller state; otherwise <c>false</c>.</returns>
        private bool SetHorizontalScroller(bool value)
        {
            // check if horizontal scroller visibility has to be changed:
            if ((this.horizontalScroller != null) != value)
            {
                // check if visibility is to be deactivated:
                if (this.horizontalScroller != null)
                {
                    // remove and discard our scrollbar:
                    Controls.Remove(this.horizontalScroller);
                    this.horizontalScroller = null;

                    // check if a widget is available:
                    if (this.horizontalWidget != null)
                    {
                        // remove the widget as well:
                        Controls.Remove(this.horizontalWidget);
                    }
                }
                else
                {
                    // create it from scratch:
                    this.horizontalScroller = new HScrollBar();
                    // Anchoring to left, right and bottom lets the bar follow resizes that do not
                    // force a layout pass.
                    this.horizontalScroller.Anchor = AnchorStyles.Left |
                        AnchorStyles.Right | AnchorStyles.Bottom;
                    this.horizontalScroller.Scroll += new ScrollEventHandler(OnHandleScroll);

                    // add it as a control:
                    Controls.Add(this.horizontalScroller);

                    // check if a widget is available:
                    if (this.horizontalWidget != null)
                    {
                        // add the widget as a control:
                        Controls.Add(this.horizontalWidget);
                    }
                }
                // The return value reports a change of state, not visibility. CalculateLayout uses
                // it to decide whether to force layout.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets up the vertical scroller.
        /// </summary>
        /// <param name="value">if set to <c>true</c> to create a vertical scroller; otherwise to dispose it.</param>
        /// <returns><c>true</c> if any changes was made to the current vertical scroller state; otherwise <c>false</c>.</returns>
        private bool SetVerticalScroller(bool value)
        {
            // check if vertical scroller visibility has to be changed:
            if ((this.verticalScroller != null) != value)
            {
                // check if visibility is to be deactivated:
                if (this.verticalScroller != null)
                {
                    // remove and discard our scrollbar:
                    Controls.Remove(this.verticalScroller);
                    this.verticalScroller = null;
                }
                else
                {
                    // create it from scratch:
                    this.verticalScroller = new VScrollBar();
                    // Top, right and bottom anchoring keeps the vertical bar on the right edge
                    // across resizes.
                    this.verticalScroller.Anchor = AnchorStyles.Top |
                        AnchorStyles.Right | AnchorStyles.Bottom;
                    this.verticalScroller.Scroll += new ScrollEventHandler(OnHandleScroll);

                    // add it as a control:
                    Controls.Add(this.verticalScroller);
                }
                return true;
            }
            return false;
        }
        #endregion

        #region • Members

        private bool autoScroll;
        private System.Windows.Forms.BorderStyle borderStyle;
        private System.Drawing.Size contentSize;
        private System.Windows.Forms.HScrollBar horizontalScroller;
        private System.Windows.Forms.Control horizontalWidget;
        private ToolTip tooltip;
        private List<ToolTipData> tooltips;
        private int tooltipIndex; // the tooltip index -1 if empty, otherwise above zero starting from zero.
        private System.Windows.Forms.VScrollBar verticalScroller;
        private System.Timers.Timer autoScrollTimer;
        /// <summary>
        /// Pixels added to the scroll position on each timer tick. Empty means no autoscroll.
        /// </summary>
        private Point autoScrollDelta;
        /// <summary>
        /// The last mouse event seen. OnAutoScrollTimeElapsed replays it and OnMouseMove recognises
        /// it by reference.
        /// </summary>
        private MouseEventArgs autoScrollEventArgs;

        #endregion
    };
};
