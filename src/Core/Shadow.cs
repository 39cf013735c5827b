/*
 * Draws a simple drop shadow below and to the right of a rectangle as one-pixel strips that fade
 * outward; Generic is half-transparent black and five pixels deep.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Fenrinix.Core
{
    public class Shadow    
    {
        public static readonly Shadow Generic;
        
        public readonly Color Color;
        public readonly ShadowStyle Style;
        public readonly int Size;
        
        static Shadow()
        {
            Generic= new Shadow(ShadowStyle.Generic, Color.FromArgb(128, 0, 0, 0), 5);
        }
        
        public Shadow(ShadowStyle style, Color color, int size)
        {
            Color= color;
            Style= style;
            Size= size;
        }
        
        public void Paint(Graphics graphics, RectangleF bounds)
        {            
            int alpha= Color.A;
                        
            // Alpha halves with each strip, and the loop stops after Size strips or when alpha
            // reaches 0: Generic draws alphas 128, 64, 32, 16 and 8. Each strip lies one pixel
            // further out than the last and starts one pixel in from the corner.
            for(int a= 0; a< Size && alpha> 0; alpha/= 2, a++)
            {
                using(SolidBrush brush= new SolidBrush(Color.FromArgb(alpha, Color)))
                {
                    // Bottom
                    graphics.FillRectangle(brush, bounds.X+ a+ 1.0f, bounds.Y+ bounds.Height+ a,
                        bounds.Width, 1.0f);
                    
                    // Right
                    graphics.FillRectangle(brush, bounds.X+ bounds.Width+ a, bounds.Y + 1.0f+ a,
                        1.0f, bounds.Height- 1.0f);
                }
            }
        }
    }
}
