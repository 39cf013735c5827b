/*
 * Models an order as items, each a multiplied bundle of data entries with an ID, quantity, price
 * and weight, which can be read from XML or built from document settings. Parse walks an XmlReader
 * forward from an "order" element and hands each child node to Item.Parse, which hands its
 * children to Data.Parse; each level stops at its own end tag. Totals such as Price and Weight are
 * recomputed on every read by summing down this tree. ToString flattens the tree into text, and
 * Data.Create turns a style, cover, paper and page count into a product ID plus an optional
 * extra-pages entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Fenrinix.Core.Utils;
using Fenrinix.Core.Generators;

namespace Fenrinix.Core.Net
{
	public class WebOrder
	{
		public readonly WebOrder.Item[] Items;
		public readonly WebHint Hint;
		public readonly WebCode Code;
		public readonly string OrderID;
		public readonly string InvoiceID;
		public readonly string CustomerID;
		public readonly string External;
		#region properties
		#region accumulators
		/// <summary>
		/// Summed afresh on every access from the items' own totals; nothing is cached.
		/// </summary>
		public int Price
		{
			get
			{
				int price = 0;
				foreach (WebOrder.Item item in Items)
					price += item.Price;
				return price;
			}
		}
		public int Weight
		{
			get
			{
				int weight = 0;
				foreach (WebOrder.Item item in Items)
					weight += item.Weight;
				return weight;
			}
		}
		/// <summary>
		/// Counts items that hold a document entry, each weighted by its item quantity.
		/// </summary>
		public int DocumentCount
		{
			get
			{
				return WebOrder.Item.GetDocumentCount(Items);
			}
		}
		public int DocumentPrice
		{
			get
			{
				return WebOrder.Item.GetDocumentPrice(Items);
			}
		}
		#endregion
		#endregion
		#region methods
		/// <summary>
		/// Example: an item of quantity 2 with entries (1, "A") and (3, "B") gives "2@1_A_3_B". A
		/// second item is joined with another "@", so the same character separates items and
		/// follows each quantity.
		/// </summary>
		public override string ToString()
		{
			StringBuilder builder;

			builder = new StringBuilder();
			foreach (WebOrder.Item item in Items)
			{
				if (builder.Length > 0)
					builder.Append("@");
				item.ToString(builder);
			}
			return builder.ToString();
		}
		#endregion
		#region statics
		/// <summary>
		/// The reader must already sit on an "order" element; otherwise null is returned without
		/// reading. Missing attributes become null fields, and a self-closing element gives an
		/// empty item array. Every node up to the matching end tag is offered to Item.Parse, and
		/// nodes it rejects (null) are skipped, so whitespace or unknown elements are ignored.
		/// </summary>
		public static WebOrder Parse(XmlReader reader)
		{
			if (reader.NodeType == XmlNodeType.Element
			&& reader.Name.Equals("order"))
			{
				List<WebOrder.Item> l;
				string oid;
				string cid;
				string iid;
				string ex;

				l = new System.Collections.Generic.List<WebOrder.Item>();
				oid = reader.GetAttribute("oid");
				cid = reader.GetAttribute("cid");
				iid = reader.GetAttribute("iid");
				ex = reader.GetAttribute("external");
				if (reader.IsEmptyElement == false)
				{
					while (reader.Read())
					{
						WebOrder.Item item;

						if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("order"))
							break;
						item = WebOrder.Item.Parse(reader);
						if (item != null)
							l.Add(item);
					}
				}
				return(new WebOrder(oid, cid, iid, ex, l.ToArray()));
			}
			return(null);
		}
		#endregion
		#region constructors
		public WebOrder(WebOrder.Item[] items)
			: this(items, null, null)
		{
		}
		/// <summary>
		/// This constructor leaves all four ID strings null, while the string-based one leaves Hint
		/// and Code null, so no constructor sets both groups.
		/// </summary>
		public WebOrder(WebOrder.Item[] items, WebHint hint, WebCode code)
		{
			OrderID = CustomerID = InvoiceID = External = null;
			Items = items;
			Hint = hint;
			Code = code;
		}
		public WebOrder(string orderID, string customerID, string invoiceID, string external, WebOrder.Item[] items)
		{
			OrderID = orderID;
			CustomerID = customerID;
			InvoiceID = invoiceID;
			External = external;
			Items = items;
			Hint = null;
			Code = null;
		}
		#endregion
		#region classes
		public class Item
		{
			public readonly WebOrder.Data[] Data;
			public readonly int Quantity;
			#region properties
			#region boolean
			/// <summary>
			/// True only for an item with exactly one entry whose ID starts with "KK"; the two
			/// checks below follow the same single-entry rule with their own prefixes.
			/// </summary>
			public bool IsCarrierCost
			{
				get
				{
					if (Data.Length != 1)
						return (false);
					if (Data[0].ID.StartsWith("KK") == false)
						return (false);
					return (true);
				}
			}
			public bool IsPostalCost
			{
				get
				{
					if (Data.Length != 1)
						return (false);
					if (Data[0].ID.StartsWith("PK") == false)
						return (false);
					return (true);
				}
			}
			public bool IsDiscount
			{
				get
				{
					if (Data.Length != 1)
						return (false);
					if (Data[0].ID.StartsWith("AH") == false)
						return (false);
					return (true);
				}
			}
			#endregion
			#region accumulators
			/// <summary>
			/// Example: entries (price 150, quantity 2) and (price 50, quantity 1) sum to 350,
			/// which an item quantity of 3 turns into 1050.
			/// </summary>
			public int Price
			{
				get
				{
					int price = 0;
					foreach (WebOrder.Data data in Data)
						price += data.Price * data.Quantity;
					price *= Quantity;
					return price;
				}
			}
			public int Weight
			{
				get
				{
					int weight = 0;

					foreach (WebOrder.Data data in Data)
						weight += data.Weight * data.Quantity;
					weight *= Quantity;
					return weight;
				}
			}
			public int DocumentCount
			{
				get
				{
					// IsDocument yields only 0 or 1, so this is either 0 or the item quantity.
					return WebOrder.Data.IsDocument(Data) * Quantity;
				}
			}
			public int DocumentPrice
			{
				get
				{
					// When any entry is a document, the whole item price counts, including its
					// non-document entries such as extra pages.
					if (WebOrder.Data.IsDocument(Data) <= 0)
						return 0;
					return Price;
				}
			}
			#endregion
			#endregion
			#region methods
			/// <summary>
			/// Writes the quantity, then "@", then the entries joined by "_"; nothing follows the
			/// last entry, so separators between items are left to the caller.
			/// </summary>
			public void ToString(StringBuilder builder)
			{
				builder.AppendFormat("{0}@", Quantity);
				for (int index = 0; index < Data.Length; index++)
				{
					if (index > 0)
						builder.Append("_");
					Data[index].ToString(builder);
				}
			}
			#endregion
			#region statics
			/// <summary>
			/// The quantity attribute is required: int.Parse throws if it is missing or not
			/// numeric. Child scanning mirrors WebOrder.Parse, ending at the "item" end tag.
			/// </summary>
			public static WebOrder.Item Parse(XmlReader reader)
			{
				if (reader.NodeType == XmlNodeType.Element
				&& reader.Name.Equals("item"))
				{
					int quantity;
					List<WebOrder.Data> l;

					quantity = int.Parse(reader.GetAttribute("quantity"));
					l = new System.Collections.Generic.List<WebOrder.Data>();
					if (reader.IsEmptyElement == false)
					{
						while (reader.Read())
						{
							WebOrder.Data data;

							if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("item"))
								break;
							data = WebOrder.Data.Parse(reader);
							if (data != null)
								l.Add(data);
						}
					}
					return new WebOrder.Item(l.ToArray(), quantity);
				}
				return null;
			}
			public static int GetDocumentCount(WebOrder.Item[] items)
			{
				int count;

				count = 0;
				foreach (WebOrder.Item item in items)
					count += item.DocumentCount;
				return count;
			}
			public static int GetDocumentPrice(WebOrder.Item[] items)
			{
				int price;

				price = 0;
				foreach (WebOrder.Item item in items)
					price += item.DocumentPrice;
				return price;
			}
			#endregion
			#region constructors
			public Item(WebOrder.Data[] data, int quantity)
			{
				Data = data;
				Quantity = quantity;
			}
			#endregion
		}

		public class Data
		{
			public readonly string ID;
			public readonly int Quantity;
			public readonly int Price;
			public readonly int Weight;
			#region statics
			/// <summary>
			/// The prefixes match the ones Create assigns per style, so any main entry built there
			/// counts as a document. An int is returned so callers can multiply by it directly.
			/// </summary>
			public static int IsDocument(WebOrder.Data[] data)
			{
				foreach (WebOrder.Data d in data)
				{
					if (d.ID.StartsWith("FR") || d.ID.StartsWith("FK")
					|| d.ID.StartsWith("PS") || d.ID.StartsWith("PT") || d.ID.StartsWith("PA")
					|| d.ID.StartsWith("KA5") || d.ID.StartsWith("KA1") || d.ID.StartsWith("CA"))
						return 1;
				}
				return 0;
			}
			public static bool Contains(WebOrder.Data[] data, WebOrder.Data d)
			{
				foreach (WebOrder.Data d2 in data)
				{
					if (d2.Equals(d))
						return true;
				}
				return false;
			}
			/// <summary>
			/// Order does not matter: arrays match when lengths agree and each entry of d1 is found
			/// in d2 by ID and quantity.
			/// </summary>
			public static bool Equals(WebOrder.Data[] d1, WebOrder.Data[] d2)
			{
				if (d1 == d2)
					return true;
				if (d1 != null && d2 == null)
					return false;
				if (d1 == null && d2 != null)
					return false;
				if (d1.Length != d2.Length)
					return false;
				foreach (WebOrder.Data d in d1)
				{
					if (WebOrder.Data.Contains(d2, d) == false)
						return (false);
				}
				return (true);
			}
			/// <summary>
			/// All three numeric attributes are required and int.Parse throws if any is missing; a
			/// missing id simply becomes null.
			/// </summary>
			public static WebOrder.Data Parse(XmlReader reader)
			{
				if (reader.NodeType == XmlNodeType.Element
				&& reader.Name.Equals("data"))
					return new WebOrder.Data(reader.GetAttribute("id"), int.Parse(reader.GetAttribute("quantity")), int.Parse(reader.GetAttribute("price")), int.Parse(reader.GetAttribute("weight")));
				return (null);
			}
			/// <summary>
			/// Example: 25 gives a single entry "GC25" with quantity 1; zero or negative amounts
			/// give null.
			/// </summary>
			public static WebOrder.Data[] Create(int amount)
			{
				if (amount <= 0)
					return (null);
				return (new WebOrder.Data[]{
					new WebOrder.Data(string.Format("{0}{1}", "GC", amount), 1)});
			}
			public static WebOrder.Data[] Create(Document document)
			{
				if (document == null)
					return (null);
				return WebOrder.Data.Create(document.Style, document.Cover, document.Paper, document.Pages.Count);
			}
			public static WebOrder.Data[] Create(PhotobookGenerator generator)
			{
				if (generator == null)
					return (null);
				return WebOrder.Data.Create(DocumentStyle.Photobook, generator.Cover, generator.Paper, generator.PageCount);
			}
			/// <summary>
			/// Builds the ID as style prefix, then for books and calendars a cover letter, then the
			/// paper code, then for photobooks a size tier. Pages beyond the base become a second
			/// entry under paper.Xpc. Returns null on an undefined style, on paper lacking Code or
			/// Xpc, or on a book or calendar page count outside 10 to 310.
			/// </summary>
			public static WebOrder.Data[] Create(DocumentStyle style, DocumentCover cover,
				Paper paper, int pageCount)
			{
				List<WebOrder.Data> data;

				data = new System.Collections.Generic.List<WebOrder.Data>();
				string id = null;
				if (style == DocumentStyle.Undefined)
				{
					Log.Error("Encountered invalid document style");
					return (null);
				}
				if (paper.Code == null || paper.Xpc == null)
				{
					Log.Error("Encountered unexpected paper format ({0})", paper);
					return (null);
				}
				switch (style)
				{
				case DocumentStyle.Photobook:
					id = "FR";
					break;
				case DocumentStyle.Photocalendar:
					id = "FK";
					break;
				case DocumentStyle.Postcard:
					id = "PS";
					break;
				case DocumentStyle.Poster:
					id = "PT";
					break;
				case DocumentStyle.PosterPaper:
					id = "PA";
					break;
				case DocumentStyle.PosterKapa5:
					id = "KA5";
					break;
				case DocumentStyle.PosterKapa10:
					id = "KA1";
					break;
				case DocumentStyle.PosterCanvas:
					id = "CA";
					break;
				// An unknown style is logged but not rejected here; id stays null, no later case
				// touches it, and the final check returns null.
				default:
					Log.Error("Encountered unexpected document style ('{0}')", style);
					break;
				}
				switch (style)
				{
				case DocumentStyle.Photobook:
				case DocumentStyle.Photocalendar:
					// Folio takes precedence when both flags are set; with neither flag the letter
					// is "L".
					if ((cover & DocumentCover.Folio) != 0)
						id += "F";
					else if ((cover & DocumentCover.Kapa) != 0)
						id += "K";
					else
						id += "L";
					id += paper.Code;
					if (pageCount >= 10 && pageCount <= 310) {
						int size;

						size = 0;
						if (style == DocumentStyle.Photobook)
						{
							// Tiers of ten, capped at 80. Example: 57 pages gives 5, then 50, so
							// "50" is appended and 7 extra pages are added; 120 pages gives 12,
							// capped to 8, then 80, with 40 extra; 10 pages gives 10 and none
							// extra.
							size = pageCount / 10;
							if (size > 8)
								size = 8;
							size *= 10;
							id += size.ToString();
						}
						else
							size = 24;
						if (size < pageCount) {
							data.Add(new WebOrder.Data(paper.Xpc, pageCount - size));
						}
					} else {
						Log.Error("Encountered unexpected number of pages for document ({0})", pageCount);
						return (null);
					}
					break;
				case DocumentStyle.Postcard:
				case DocumentStyle.Poster:
				case DocumentStyle.PosterPaper:
				case DocumentStyle.PosterKapa5:
				case DocumentStyle.PosterKapa10:
				case DocumentStyle.PosterCanvas:
					id += paper.Code;
					break;
				}
				if (string.IsNullOrEmpty(id) == false) {
					// Inserting at index 0 keeps the main product entry ahead of any extra-pages
					// entry.
					data.Insert(0, new WebOrder.Data(id, 1));
					return data.ToArray();
				}
				return (null);
			}
			#endregion
			#region methods
			/// <summary>
			/// Uses only ID, or Quantity when ID is null. Objects equal by Equals (same ID and
			/// quantity) therefore share a hash.
			/// </summary>
			public override int GetHashCode()
			{
				if (ID == null)
					return (Quantity.GetHashCode());
				return (ID.GetHashCode());
			}
			public override bool Equals(object obj)
			{
				return this.Equals(obj as WebOrder.Data);
			}
			/// <summary>
			/// Price and Weight play no part in equality.
			/// </summary>
			public bool Equals(WebOrder.Data data)
			{
				if ((object)data == (object)this)
					return (true);
				if ((object)data == null)
					return (false);
				if (string.Equals(ID, data.ID) == false)
					return (false);
				if (Quantity != data.Quantity)
					return (false);
				return (true);
			}
			public void ToString(StringBuilder builder)
			{
				builder.AppendFormat("{0}_{1}", Quantity, ID);
			}
			#endregion
			#region constructors
			/// <summary>
			/// Price and Weight are zero here, so entries built by Create add nothing to the Price
			/// and Weight totals.
			/// </summary>
			public Data(string id, int quantity)
			{
				ID = id;
				Quantity = quantity;
				Price = 0;
				Weight = 0;
			}
			public Data(string id, int quantity, int price, int weight)
			{
				ID = id;
				Price = price;
				Quantity = quantity;
				Weight = weight;
			}
			#endregion
		}
		#endregion
	}
}
