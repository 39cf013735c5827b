/*
 * Rotates a graphic around the centre of its bounds by the angle the pointer sweeps around that
 * centre, added to the rotation it had when the drag began.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Fenrinix.Core;
using Fenrinix.Core.Utils;

namespace Fenrinix.Gui.Views.Specialized.DocumentEditors {

    public class GraphicRotateEditor: GraphicEditor {

        protected Point firstPoint;
        protected Point lastPoint;
        protected PointF centerPoint;
        protected float rotation;

        public GraphicRotateEditor(DocumentView owner, Point location): base(owner) {
            Transform transform = graphic.GetU2D(GetPageRect(graphic.Page));

            rotation = graphic.Rotation;
            // Moved by the GetU2D transform into the space of pointer positions so angles can be
            // measured against it.
            centerPoint = transform.Apply(Geometry.Mid(graphic.Bounds));
            firstPoint = location;
            lastPoint = location;
        }

        public override void OnMouseMove(MouseEventArgs e) {
            Point location = ConvertPoint(e.Location);

            if (!lastPoint.Equals(location) && !centerPoint.Equals(location)) {
                float start = Geometry.Angle(centerPoint, firstPoint);
                float final = Geometry.Angle(centerPoint, location);

                Select(null);
                lastPoint = location;
                // Radians to degrees: a sweep from angle 0 to π/2 adds 90 to the start rotation.
                graphic.Rotation = rotation + (final - start) * 180 / (float) Math.PI;
            }
        }
    }
}
