/*
 * Fills the strip with its own BackColor, using a brush disposed after each paint, and draws no
 * border; items are rendered by the system renderer.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Fenrinix.Gui.ToolStripRenderers
{
	public class SimpleToolStripRenderer: ToolStripSystemRenderer
	{
		public SimpleToolStripRenderer()
		{
		}
		
		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
		{
			using(Brush brush = new SolidBrush(e.BackColor))
			   	e.Graphics.FillRectangle(brush, e.AffectedBounds);
		}

		protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
		{
			// ToolStrip stays without a border.
		}
	}
}
