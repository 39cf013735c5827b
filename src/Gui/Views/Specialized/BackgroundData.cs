/*
 * Wraps a Background value; Convert unwraps any object and returns null when it is not a
 * BackgroundData.
 */
using System;
using Fenrinix.Core;

namespace Fenrinix.Gui.Views.Specialized
{
	public class BackgroundData
	{
		public readonly Background Value;

		public static Background Convert(object data)
		{
			BackgroundData backgroundData = data as BackgroundData;

			return((backgroundData != null) ? backgroundData.Value : null);
		}

		public BackgroundData(Background value)
		{
			this.Value = value;
		}
	}
}
