using System.Drawing;

namespace Fenrinix.Core
{
	/// <summary>
	/// Encapsulates a proxy photo image, e.g. the 'empty' image
	/// </summary>
	public class PhotoProxy : Photo
	{
		/// <summary>
		/// Being Invalid, it returns the given image as its thumbnail without loading anything.
		/// </summary>
		public PhotoProxy(string location, Image image) : base(location, PhotoState.Invalid)
		{ thumbnail = image; size = image.Size;	dpi = new SizeF(image.HorizontalResolution, image.VerticalResolution); allowRepresentations = false; }
	}
}
