/*
 * Resizes a graphic by one of its knobs. The start bounds, the opposite knob's position and the
 * pointer-to-knob offset are recorded once; each move rebuilds the bounds from them, mirrors the
 * graphic when a side goes negative, and puts the opposite knob back. Photos get hot caching and a
 * refresh delay during the drag, undone in Complete.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Fenrinix.Core;
using Fenrinix.Core.Utils;

namespace Fenrinix.Gui.Views.Specialized.DocumentEditors {

    public class GraphicResizeEditor: GraphicEditor {

        protected Point firstPoint;
        protected Point lastPoint;
        protected Point delta;
        protected RectangleF bounds;
        protected RectangleF pageBounds;
        protected KnobStyle type;
        protected PointF magnet;
        protected Photo photo;
        protected bool warp;
        protected bool altMode;
        protected bool forceAspectRatio;

        public GraphicResizeEditor(DocumentView owner, Point location, Knob knob, bool altMode): base(owner) {
            // With warp false, ConvertPoint never snaps to the grid here.
            warp = false;
            bounds = graphic.Bounds;
            pageBounds = GetPageRect(graphic.Page);
            firstPoint = Point.Round(knob.Location);
            // Offset from pointer to knob, added to each pointer position so the knob does not
            // jump: knob at x 100 and pointer at 97 give delta 3, so pointer 107 puts the knob at
            // 110.
            delta = Geometry.Sub(Owner.UnconvertPoint(firstPoint), Owner.UnconvertPoint(location));
            lastPoint = ConvertPoint(Geometry.Add(Owner.UnconvertPoint(location), delta), warp);
            type = knob.Style;
            // Written back after each resize so the side opposite the dragged knob stays put.
            magnet = graphic[Knob.Flip(type)];
            photo = graphic is IPhotoGraphic ? ((IPhotoGraphic) graphic).Photo : null;
            // Corner knobs on an ornament field keep the aspect ratio; edge knobs stretch freely.
            forceAspectRatio = !Knob.IsEdge(knob.Style) && (graphic is OrnamentField);
            this.altMode = altMode;
            InvalidateGrid();
            if (photo != null) {
                photo.AllowHotCache = true;
                photo.RefreshDelay = Photo.DefaultRefreshDelay;
            }
        }

        public override void OnMouseMove(MouseEventArgs e) {
            Point location = ConvertPoint(Geometry.Add(e.Location, delta), warp);

            if (!lastPoint.Equals(location)) {
                SizeF min = new SizeF(Graphic.PreferredMinSize, Graphic.PreferredMinSize);
                PointF[] points = new PointF[] {firstPoint, location};
                Transform transform = graphic.GetD2U(pageBounds);
                RectangleF temp = bounds;

                lastPoint = location;
                points = transform.Apply(points);
                temp = Knob.Resize(temp, type, Geometry.Sub(points[1], points[0]), min);
                // Edge drags on photos without altMode fit the size between the minimum and the
                // start size; Sign and Abs keep the direction so a flip still shows.
                if (graphic is IPhotoGraphic && !altMode && Knob.IsEdge(type)) {
                    temp.Size = Geometry.Mul(Geometry.Sign(temp.Size), Geometry.Fit(Geometry.Abs(temp.Size), min, Geometry.Abs(bounds.Size)));
                }
                if (SnapToPoint) {
                    temp = (RectangleF) Rectangle.Round(temp);
                }
                Select(null);
                BeginUpdate();
                // A negative width means the knob crossed the opposite side: width -20 becomes 20
                // with X moved 20 left, the stored width is negated and the horizontal flip
                // toggled.
                if (temp.Width < 0) {
                    temp.Width = -temp.Width;
                    temp.X = temp.X - temp.Width;
                    bounds.Width = -bounds.Width;
                    graphic.FlipHorizontally = !graphic.FlipHorizontally;
                }
                if (temp.Height < 0) {
                    temp.Height = -temp.Height;
                    temp.Y = temp.Y - temp.Height;
                    bounds.Height = -bounds.Height;
                    graphic.FlipVertically = !graphic.FlipVertically;
                }
                if (forceAspectRatio) {
                    temp.Size = Geometry.Fit(temp.Size, min, Geometry.Abs(bounds.Size));
                }
                graphic.Bounds = temp;
                graphic[Knob.Flip(type)] = magnet;
                EndUpdate();
            }
        }

        public override void Complete(bool commit) {
            // Puts the photo back to its normal settings before the base class completes.
            if (photo != null) {
                photo.AllowHotCache = false;
                photo.RefreshDelay = 0;
            }
            base.Complete(commit);
        }
    }
}
