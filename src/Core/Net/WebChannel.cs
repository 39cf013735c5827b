/*
 * Reads one channel element from an XML stream into a read-only record of url, name and image.
 * Parse takes the three values from the element's attributes, then moves the reader past the
 * element's content, so the caller's reader ends on the closing tag.
 */
using System.Xml;

namespace Fenrinix.Core.Net {
	
	public class WebChannel {
		public readonly string Url;
		public readonly string Name;
		public readonly string Image;
		public static WebChannel Parse(XmlReader reader) {
			if(reader.NodeType == XmlNodeType.Element && reader.Name.Equals("channel")) {
				var url = reader.GetAttribute("url");
				var name = reader.GetAttribute("name");
				var image = reader.GetAttribute("image");
				// Attributes are read before this loop because they are no longer available once
				// the reader moves on. The loop stops at the first closing channel tag and leaves
				// the reader there.
				if(!reader.IsEmptyElement) {
					while(reader.Read())
						if(reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("channel"))
							break;
				}
				// These checks run after the skip, so a missing attribute throws with the reader
				// already past the element. The exception's parameter name is the attribute's
				// name.
				if(url == null)
					throw new System.ArgumentNullException("url");
				if(name == null)
					throw new System.ArgumentNullException("name");
				if(image == null)
					throw new System.ArgumentNullException("image");
				return new WebChannel(url, name, image);
			}
			// Any other node gives null, and the reader does not move.
			return null;
		}
		public WebChannel(string url, string name, string image) {
			this.Url = url;
			this.Name = name;
			this.Image = image;
		}
	}
	
}
