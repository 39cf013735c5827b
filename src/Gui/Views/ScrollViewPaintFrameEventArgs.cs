/*
 * Carries the graphics surface, the rectangle to repaint, the visible rectangle and the total
 * content size to a scroll view's frame-painting handler.
 */
using System.Drawing;

namespace Fenrinix.Gui.Views
{
	public class ScrollViewPaintFrameEventArgs
	{
		public Graphics Graphics;
		public Rectangle DirtyRect;
		public Rectangle VisibleRect;
		public Size ContentSize;

		public ScrollViewPaintFrameEventArgs(Graphics graphics, Rectangle dirtyRect, Rectangle visibleRect, Size contentSize)
		{
			this.Graphics = graphics;
			this.DirtyRect = dirtyRect;
			this.VisibleRect = visibleRect;
			this.ContentSize = contentSize;
		}
	}
}
