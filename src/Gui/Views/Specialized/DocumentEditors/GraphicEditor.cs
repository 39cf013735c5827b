/*
 * Base for editors that change the selected graphic during one mouse drag. The constructor takes
 * the selection and opens an undo group, subclasses update the graphic on each mouse move, and
 * OnMouseUp closes the group, reselects the graphic and clears any guide lines. ConvertPoint snaps
 * points to the grid on request, and InvalidateGrid rebuilds the snap guides.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Fenrinix.Core;
using Fenrinix.Core.Utils;
using Fenrinix.Gui.Dialogs;

namespace Fenrinix.Gui.Views.Specialized.DocumentEditors {

    public abstract class GraphicEditor: DocumentView.Editor {

        protected Graphic graphic;
        /// <summary>
        /// Guide line positions painted by OnPaint; null means no line on that axis.
        /// </summary>
        protected float? gx;
        protected float? gy;

        public GraphicEditor(DocumentView owner): base(owner) {
            gx = gy = null;
            graphic = Selection;
            // Paired with the Ungroup calls in OnMouseUp, which end the group on either outcome.
            UndoManager.Group(true);
        }

        public override void OnMouseUp(MouseEventArgs e) {
            Rectangle bounds = graphic.Page.Bounds;
            RectangleF graphicBounds = graphic.DrawingBounds;

            // When the drawing bounds no longer touch the page, Cancel ends the undo group with
            // false and returns without reselecting; OK removes the graphic from its container
            // before the group is closed.
            if (Geometry.HitTest(bounds, graphicBounds) == false) {
                DialogResult result = AlertDialog.Show(Localized.String["ConfirmItemOutsideBoundsDialog.Message"], Localized.String["ConfirmItemOutsideBoundsDialog.Title"], MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

                if (result == DialogResult.Cancel) {
                    UndoManager.Ungroup(false);
                    return;
                }
                graphic.Container.Remove(graphic);
            }
            UndoManager.Ungroup();
            Select(graphic);
            if (gx != null || gy != null) {
                gx = gy = null;
                Owner.InvalidateFrame();
            }
        }

        public override void OnPaint(ScrollViewPaintFrameEventArgs e) {
            if (gx != null) {
                int x = (int) Math.Round(gx.Value);

                // The dirty rectangle is widened by one pixel on each side: with DirtyRect.X 100
                // and width 50, a guide at x 99 or 151 is still drawn.
                if (x + 1 >= e.DirtyRect.X && x - 1 <= e.DirtyRect.X + e.DirtyRect.Width) {
                    e.Graphics.DrawLine(DevicePens.Guide, x, e.DirtyRect.Y, x, e.DirtyRect.Y + e.DirtyRect.Height);
                }
            }
            if (gy != null) {
                int y = (int) Math.Round(gy.Value);

                if (y + 1 >= e.DirtyRect.Y && y - 1 <= e.DirtyRect.Y + e.DirtyRect.Height) {
                    e.Graphics.DrawLine(DevicePens.Guide, e.DirtyRect.X, y, e.DirtyRect.X + e.DirtyRect.Width, y);
                }
            }
        }

        protected virtual Point[] GetSnapPoints(Point point) {
            return new Point[] {point};
        }

        protected Point ConvertPoint(Point point, bool adjust) {
            point = ConvertPoint(point);

            if (adjust) {
                Grid grid = Owner.Grid;

                // Snapping needs both the grid shown and snap enabled. The offset from MidPoint is
                // rounded to whole grid cells in view units: mid 100, grid 10, scale 1, point 127
                // gives 2.7 cells, rounded to 3, so 130. Math.Round rounds halves to even, so 2.5
                // cells becomes 2.
                if (grid.ShowGrid && grid.SnapToGrid) {
                    Point mid = Owner.MidPoint;
                    float unit = grid.Size * Owner.ScaleFactor;

                    point.X = mid.X + (int) (Math.Round((point.X - mid.X) / unit) * unit);
                    point.Y = mid.Y + (int) (Math.Round((point.Y - mid.Y) / unit) * unit);
                }
            }
            return point;
        }

        protected void InvalidateGrid() {
            Grid grid = Owner.Grid;

            if (grid.SnapToGuides) {
                Page[] pages = Owner.Paginator.SelectedItem;
                Page page = graphic.Page;

                // Guides are rebuilt from scratch, first from the graphic's own page, then from
                // each other selected page; null entries and the own page are skipped so no page
                // is added twice.
                grid.ClearGuides();
                grid.AddGuides(page, graphic);
                foreach (Page item in pages) {
                    if (item != null && item != page) {
                        grid.AddGuides(item, graphic, true, false);
                    }
                }
            }
        }
    }
}
