/*
 * Moves a graphic by dragging, also onto another page. Each move recomputes the bounds from the
 * position, page and bounds recorded at the start, so the graphic can leave its page and come back
 * without drift. OnMouseUp clears the page focus before the base class ends the drag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Fenrinix.Core;
using Fenrinix.Core.Utils;

namespace Fenrinix.Gui.Views.Specialized.DocumentEditors {

    public class GraphicMoveEditor: GraphicEditor {

        protected Point firstPoint;
        protected Point lastPoint;
        protected RectangleF bounds;
        protected int index;
        protected Page page;
        protected bool warp;

        public GraphicMoveEditor(DocumentView owner, Point location): base(owner) {
            // Ctrl held when the drag starts turns grid snapping on for the whole drag.
            warp = (Control.ModifierKeys & Keys.Control) != 0;
            location = ConvertPoint(Owner.UnconvertPoint(location), warp);
            page = graphic.Page;
            bounds = graphic.Bounds;
            firstPoint = location;
            lastPoint = location;
            // Lets a graphic that returns to its first page regain its stacking position.
            index = graphic.Container.IndexOf(graphic);
        }

        public override void OnMouseMove(MouseEventArgs e) {
            Point location = ConvertPoint(e.Location, warp);

            if (!lastPoint.Equals(location)) {
                PointF[] points = new PointF[] {firstPoint, location};
                Page target = GetPage(location);

                // A page that cannot be transformed counts as no page, which sends the graphic
                // back to its starting page.
                if (!Page.TestTransformable(target)) {
                    target = null;
                }
                lastPoint = location;
                Select(null);
                BeginUpdate();

                Transform transform;

                // Changing page removes the graphic and inserts it into the destination, at the
                // old index when that is the starting page and at the end otherwise, then rebuilds
                // the guides.
                if (target != graphic.Page) {
                    Page destination = target != null ? target : page;

                    transform = destination.GetD2U(GetPageRect(destination));
                    graphic.Container.Remove(graphic);
                    if (destination == page) {
                        destination.Graphics.Insert(index, graphic);
                    } else {
                        destination.Graphics.Add(graphic);
                    }
                    InvalidateGrid();
                } else {
                    transform = graphic.Page.GetD2U(GetPageRect(graphic.Page));
                }
                if (target != null && page != graphic.Page) {
                    // On another page the start point is shifted by the offset between the two
                    // page rectangles, so the delta is measured against the new page.
                    PointF offset = Geometry.Sub(GetPageRect(target).Location, GetPageRect(page).Location);

                    points[0] = Geometry.Add(points[0], offset);
                }
                points = transform.Apply(points);
                // New bounds are the start bounds moved by the transformed delta: start (10,10)
                // and pointer (30,25) with an identity transform move it by (20,15).
                graphic.Bounds = new RectangleF(Geometry.Add(bounds.Location, Geometry.Sub(points[1], points[0])), bounds.Size);
                if (SnapToPoint) {
                    graphic.Round();
                }
                EndUpdate();
                Focus(target != null && page != target ? target: null);
            }
        }

        public override void OnMouseUp(MouseEventArgs e) {
            Focus(null);
            base.OnMouseUp(e);
        }
    }
}
