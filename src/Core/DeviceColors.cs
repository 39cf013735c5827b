/*
 * Fixed named colors for grid lines and placeholder text.
 */
using System.Drawing;

namespace Fenrinix.Core {
	public class DeviceColors {
		public static Color Grid {
			get {
				return Color.LightGray;
			}
		}
		public static Color PlaceholderText {
			get {
				return Color.White;
			}
		}
	};
}
