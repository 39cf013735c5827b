/*
 * Builds a compact text key that describes a set of documents by cover type and paper size. Each
 * Item stores a cover plus a width and height rounded to whole centimetres. WebHint.ToString joins
 * the items' cover_width_height strings with "@".
 */
using System.Text;
using Fenrinix.Core.Utils;

namespace Fenrinix.Core.Net {

	public class WebHint {
		
		public readonly Item[] Items;
		public class Item {
			public readonly DocumentCover Cover;
			public readonly int Width;
			public readonly int Height;
			public Item(Document document) {
				this.Cover = document.Cover;
				// Math.Round rounds halves to even by default, so 20.5 cm becomes 20 and 21.5 cm
				// becomes 22.
				this.Width = (int) System.Math.Round(Length.Convert(document.Paper.Width, Length.Units.Points, Length.Units.Centimeters));
				this.Height = (int) System.Math.Round(Length.Convert(document.Paper.Height, Length.Units.Points, Length.Units.Centimeters));
			}
			public Item(DocumentCover cover, int width, int height) {
				this.Cover = cover;
				this.Width = width;
				this.Height = height;
			}
			public override string ToString() {
				// The cover is written as its enum number, so value 2 with a size of 21 by 30
				// gives 2_21_30.
				return string.Format("{0}_{1}_{2}", (int) this.Cover, this.Width, this.Height);
			}
		}
		
		public WebHint(Item[] items) {
			this.Items = items;
		}
		public override string ToString() {
			var str = new StringBuilder();
			// Two items give, for example, 2_21_30@1_15_21. An empty array gives an empty string,
			// and a null array throws.
			foreach(var item in this.Items) {
				if(str.Length > 0)
					str.Append("@");
				str.Append(item.ToString());
			}
			return str.ToString();
		}
	}
	
}
