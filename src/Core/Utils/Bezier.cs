/*
 * Builds closed GDI+ paths for rectangles, either as a transformed polygon or with rounded corners
 * made of cubic Bezier segments. It also writes any path as an SVG-style command string using M,
 * L, C and Z.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;

namespace Fenrinix.Core.Utils
{
    public class Bezier
    {
        /// <summary>
        /// The rectangle's points pass through m and are then rounded to whole pixels before
        /// forming the polygon, so a rotated rectangle gets integer corners; the Point that
        /// Point.Round returns converts back to PointF.
        /// </summary>
        public static GraphicsPath Create(RectangleF r, Transform m)
        {
            PointF[] points= m.Apply(Geometry.ToPoints(r));
            GraphicsPath gp= new GraphicsPath();
            
            for(int a= 0; a< points.Length; a++)
                points[a]= Point.Round(points[a]);
            
            gp.AddPolygon(points);
            gp.CloseFigure();
            
            return gp;
        }
        
        /// <summary>
        /// Circular corners, with the same radius on both axes.
        /// </summary>
        public static GraphicsPath Create(RectangleF r, float ra)
        {
            return Create(r, ra, ra);
        }

        public static GraphicsPath Create(RectangleF r, float rx, float ry)
        {
            // Device.Arc90 is the usual cubic-Bezier factor for a quarter circle. It is applied to
            // the radius clamped to half the side, so rx 10 on a width of 30 gives ax ≈ 5.52.
            rx= Geometry.Clamp(rx, 0, r.Width* 0.5f);
            ry= Geometry.Clamp(ry, 0, r.Height* 0.5f);
            float ax= (float)(rx* Device.Arc90);
            float ay= (float)(ry* Device.Arc90);
            
            GraphicsPath gp= null;
            
            // A zero radius on either axis, whether passed in or forced by an empty side, makes ax
            // or ay 0, and a plain rectangle is built instead.
            if(ax> 0 && ay> 0)
            {
                // Seventeen points running clockwise on screen from just after the top-left
                // corner. After the start point come four pairs of a straight line and a corner
                // curve; each curve is two control points set ax or ay in from the corner,
                // followed by the end point. The last curve ends back at the start.
                PointF[] points= new PointF[]
                {
                    // Top line
                    new PointF(r.X+ rx, r.Y),
                    new PointF(r.X+ r.Width- rx, r.Y),
                    new PointF(r.X+ r.Width- rx+ ax, r.Y),
                    
                    // Right line
                    new PointF(r.X+ r.Width, r.Y+ ry- ay),
                    new PointF(r.X+ r.Width, r.Y+ ry),
                    new PointF(r.X+ r.Width, r.Y+ r.Height- ry),                    
                    new PointF(r.X+ r.Width, r.Y+ r.Height- ry+ ay),
                    
                    // Bottom line
                    new PointF(r.X+ r.Width- rx+ ax, r.Y+ r.Height),
                    new PointF(r.X+ r.Width- rx, r.Y+ r.Height),
                    new PointF(r.X+ rx, r.Y+ r.Height),
                    new PointF(r.X+ rx- ax, r.Y+ r.Height),

                    // Left line
                    new PointF(r.X, r.Y+ r.Height- ry+ ay),
                    new PointF(r.X, r.Y+ r.Height- ry),
                    new PointF(r.X, r.Y+ ry),
                    new PointF(r.X, r.Y+ ry- ay),


                    new PointF(r.X+ rx- ax, r.Y),
                    new PointF(r.X+ rx, r.Y)
                };
            
                // types must stay one for one with points, 17 entries each: Start, then Line plus
                // three Bezier entries for every corner, with the final Bezier also flagged
                // CloseSubpath to close the outline.
                byte[] types= new byte[]
                {
                    // Top line
                    (byte) PathPointType.Start, (byte) PathPointType.Line,
                    (byte) PathPointType.Bezier, (byte) PathPointType.Bezier,
                    (byte) PathPointType.Bezier,
                
                    // Right line
                    (byte) PathPointType.Line, (byte) PathPointType.Bezier,
                    (byte) PathPointType.Bezier, (byte) PathPointType.Bezier,
    
                    // Bottom line
                    (byte) PathPointType.Line, (byte) PathPointType.Bezier,
                    (byte) PathPointType.Bezier, (byte) PathPointType.Bezier,
    
                    // Left line
                    (byte) PathPointType.Line, (byte) PathPointType.Bezier, 
                    (byte) PathPointType.Bezier,
                    
                    (byte) (PathPointType.Bezier | PathPointType.CloseSubpath)
                };

                gp= new GraphicsPath(points, types);
            }
            else
            {
                gp= new GraphicsPath();
                gp.AddRectangle(r);
            }

            gp.CloseFigure();
            
            return gp;
        }
        
        /// <summary>
        /// A null path gives an empty string. A rounded rectangle from Create prints as M, then L
        /// and C four times each, with Z after the last C, and commands are written with no
        /// separator between them.
        /// </summary>
        public static string ToString(GraphicsPath path)
        {
            StringBuilder builder= new StringBuilder();
            
            if(path!= null)
            {
                PointF[] points= path.PathData.Points;
                byte[] types= path.PathData.Types;
                
                // After each command, the CloseSubpath flag is read from the last point the
                // command consumed, so Z follows the segment that closes the figure; a point of
                // unknown type is skipped one at a time.
                for(int a= 0; a< types.Length;)
                {
                    // Bezier is tested before Line because PathPointType.Bezier (3) contains
                    // Line's bit (1); in the other order every curve point would print as a line.
                    // A curve takes this point and the next two as one C command.
                    PathPointType type= (PathPointType) types[a];

                    // Start of figure?
                    if(type== PathPointType.Start)
                    {
                        builder.Append('M');
                        builder.Append(Converter.ToString(points[a].X));
                        builder.Append(' ');
                        builder.Append(Converter.ToString(points[a].Y));
                        
                        a+= 1;
                    }
                    // Bezier curve?
                    else if((type& PathPointType.Bezier)== PathPointType.Bezier)
                    {
                        builder.Append('C');
                        builder.Append(Converter.ToString(points[a].X));
                        builder.Append(' ');
                        builder.Append(Converter.ToString(points[a].Y));
                        builder.Append(' ');
                        builder.Append(Converter.ToString(points[a+ 1].X));
                        builder.Append(' ');
                        builder.Append(Converter.ToString(points[a+ 1].Y));
                        builder.Append(' ');
                        builder.Append(Converter.ToString(points[a+ 2].X));
                        builder.Append(' ');
                        builder.Append(Converter.ToString(points[a+ 2].Y));
                        
                        a+= 3;
                    }
                    // Line?
                    else if((type& PathPointType.Line)== PathPointType.Line)
                    {
                        builder.Append('L');
                        builder.Append(Converter.ToString(points[a].X));
                        builder.Append(' ');
                        builder.Append(Converter.ToString(points[a].Y));
                        
                        a+= 1;
                    }
                    // Unknown
                    else
                        a+= 1;
                    
                    // Close figure?
                    if((((PathPointType) types[a- 1])& PathPointType.CloseSubpath)!= 0)
                        builder.Append('Z');
                }
            }
            
            return builder.ToString();
        }
    }
}
