/*
 * Bundles what an effect receives when it paints: the target Device, the draw command being
 * rendered, its float bounds and a map of named string variables.
 */
using System.Drawing;
using System.Collections.Generic;
using Fenrinix.Core.Utils;

namespace Fenrinix.Core
{
	public class EffectPaintEventArgs
	{
		public readonly Device Device;
		public readonly Device.DrawCommand Command;
		public readonly RectangleF Bounds;
		public readonly Dictionary<string, string> Variables;
	
		public EffectPaintEventArgs(Device device, Device.DrawCommand command, RectangleF bounds, Dictionary<string, string> variables)
		{
			Device = device;
			Command = command;
			Bounds = bounds;
			Variables = variables;
		}
	}
}
