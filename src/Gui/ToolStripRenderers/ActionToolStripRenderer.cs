/*
 * Paints a tool strip with a ControlLightLight background and a sunken 3D border. A button gets a
 * Control-colored background only while selected, so unselected buttons stay see-through.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Fenrinix.Gui.ToolStripRenderers
{
	public class ActionToolStripRenderer: ToolStripSystemRenderer
	{
		public ActionToolStripRenderer()
		{
		}
		
		protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
		{
			// The fill uses item-local coordinates, starting at Point.Empty.
			if(e.Item.Selected) e.Graphics.FillRectangle(SystemBrushes.Control, new Rectangle(Point.Empty, e.Item.Size));
		}

		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
		{
			Brush brush = SystemBrushes.ControlLightLight;

		   	e.Graphics.FillRectangle(brush, e.AffectedBounds);
		}

		protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
		{
			ControlPaint.DrawBorder3D(e.Graphics, e.ToolStrip.ClientRectangle, Border3DStyle.Sunken);
		}
	}
}
