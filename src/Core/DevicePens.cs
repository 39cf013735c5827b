/*
 * Stock pens by role: Highlight marks focus and page borders, Knob outlines selections and knobs,
 * and Guide uses the same red.
 */
using System.Drawing;

using Fenrinix.Core.Utils;

namespace Fenrinix.Core {
	public class DevicePens {
		public static Pen Border {
			get {
				return Pens.Gray;
			}
		}
		public static Pen Highlight {
			get {
				return Pens.Red;
			}
		}
		public static Pen Guide {
			get {
				return Pens.Red;
			}
		}
		public static Pen Knob {
			get {
				return Pens.Magenta;
			}
		}
		public static Pen PlaceholderText {
			get {
				return Pens.White;
			}
		}
	};
};
