/*
 * Keeps a customer order as a list of items, each pointing at a document by location, together
 * with delivery and payment details. Orders round-trip through XML: Parse rebuilds an Order and
 * its items from an XmlReader, and ToXml writes the same attribute names back. GetTotal prices the
 * items against a WebProducts catalogue, then adds express and shipping costs, quantity discounts
 * and a web code, and returns a Total. An Order made with the parameterless constructor listens to
 * Document.Synchronized so its items follow saved documents, and Dispose must be called to detach
 * it.
 */
namespace Fenrinix
{
	using System;
	using System.Collections.Generic;
	using System.Xml;

	using Fenrinix.Core;
	using Fenrinix.Core.Net;
	using Fenrinix.Core.Utils;

	/// <summary>
	/// Is both the item list and the order header. Because the handler is attached to the static
	/// Document.Synchronized event, a subscribed instance stays reachable through that event until
	/// Dispose removes the handler.
	/// </summary>
	public class Order : List<Order.DataItem>, ICloneable, IDisposable
	{
        // events

        public event EventHandler Invalidated;

		// BEGIN xml data

        static public Order FromFile(string location)
        {
            // Parse is passed as the reader callback. The as cast gives null whenever the result
            // is not an Order, and FromFileOrNew relies on that null to fall back.
            return Resource.FromFile(Parse, location) as Order;
        }

        static public Order FromFileOrNew(string location)
        {
            Order item = FromFile(location);
            // The fallback goes through the public constructor, so the new empty order is
            // subscribed to document synchronization like any other.
            if (item == null)
            {
                item = new Order();
            }
            return item;
        }

		/// <summary>
		/// The reader must already be positioned on an &lt;order&gt; element; any other node
		/// returns null without reading further. Header attributes are read first, then child nodes
		/// are consumed up to the matching end element.
		/// </summary>
		static public Order Parse(XmlReader reader)
		{
            if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("order"))
            {
                Order item = new Order();
                item.ID = reader.GetAttribute("id");
                item.CountryCode = reader.GetAttribute("country");
                item.CustomCode = reader.GetAttribute("custom");

                try
                {
                    // Enum.Parse throws on a missing attribute or an unknown name, and the empty
                    // catch then keeps the field default, Custom here and FtpUpload for the
                    // transfer type below.
                    item.DeliveryType = (OrderDeliveryType) Enum.Parse(typeof(OrderDeliveryType), reader.GetAttribute("deliveryType"));
                }
                catch (Exception) { }

                try
                {
                    item.TransferType = (OrderTransferType) Enum.Parse(typeof(OrderTransferType), reader.GetAttribute("transferType"));
                }
                catch (Exception) { }

                item.DeliveryFirstName = reader.GetAttribute("delivery_firstname");
                item.DeliveryLastName = reader.GetAttribute("delivery_lastname");
                item.DeliveryCountry = reader.GetAttribute("delivery_country");
                item.DeliveryCounty = reader.GetAttribute("delivery_county");
                item.DeliveryCity = reader.GetAttribute("delivery_city");
                item.DeliveryStreet = reader.GetAttribute("delivery_street");
                item.DeliveryApartment = reader.GetAttribute("delivery_apartment");
                item.DeliveryBuilding = reader.GetAttribute("delivery_building");
                item.DeliveryZipCode = reader.GetAttribute("delivery_zipcode");
                item.DeliveryComments = reader.GetAttribute("delivery_comments");

                // A missing or non-boolean express attribute leaves the order as not express.
                if (!bool.TryParse(reader.GetAttribute("express"), out item.IsExpressOrder))
                {
                    item.IsExpressOrder = false;
                }

                // An empty <order/> has no children and no end element, so reading on would move
                // past the order into the surrounding content.
                if (!reader.IsEmptyElement)
                {
                    // Stops at the </order> end element. Child nodes that are not a valid <item>
                    // make DataItem.Parse return null and are skipped.
                    while (reader.Read() && (reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals("order")))
                    {
                        Order.DataItem dataItem = Order.DataItem.Parse(reader);
                        if (dataItem != null)
                        {
                            item.Add(dataItem);

                            // An item whose location could not be turned into product data is
                            // still kept in the list, but it is also recorded in Errors. GetTotal
                            // later leaves such items out and logs them.
                            if (dataItem.Data == null)
                            {
                                item.Errors.Add(dataItem);
                            }
                        }
                    }
                }

                return item;
            }
            else
            {
                return null;
            }
		}

		// END Xml
        // BEGIN CustomProperties

        public OrderDeliveryType DeliveryType = OrderDeliveryType.Custom;
        /// <summary>
        /// These defaults apply to orders built in code and to parsed orders whose delivery or
        /// transfer attribute could not be parsed.
        /// </summary>
        public OrderTransferType TransferType = OrderTransferType.FtpUpload;

        public string DeliveryFirstName;
        public string DeliveryLastName;
        public string DeliveryCountry;
        public string DeliveryCounty;
        public string DeliveryCity;
        public string DeliveryStreet;
        public string DeliveryApartment;
        public string DeliveryBuilding;
        public string DeliveryZipCode;
        public string DeliveryComments;

        public bool IsExpressOrder = false;

        public string CountryCode = null;

        public string CustomCode = null;
        /// <summary>
        /// Only GetTotal reads Code. It is neither read by Parse nor written by ToXml, so it does
        /// not survive a round-trip through a file.
        /// </summary>
        public WebCode Code = null;

        /// <summary>
        /// Only Parse fills this list, and the copy constructor does not carry it over.
        /// </summary>
        public List<DataItem> Errors = new List<DataItem>();

        public string ID = null;

		// END CustomProperties

        protected Order(bool reg)
            : base()
        {
            // Only the public parameterless constructor passes true. Copies made by the copy
            // constructor or Clone never subscribe, so they do not follow document synchronization
            // and their Dispose has nothing to detach.
            if (reg)
            {
                Document.Synchronized += OnDocumentSynchronized;
            }
        }

		public Order()
            : this(true)
        { }

		/// <summary>
		/// Header fields are copied by value and Code by reference. Each item goes through
		/// DataItem.Clone, which shares its Data array and Attributes with the source. Errors and
		/// Invalidated handlers are not copied.
		/// </summary>
		public Order(Order order)
            : this(false)
        {
            if (order != null)
            {
                this.DeliveryType = order.DeliveryType;
                this.TransferType = order.TransferType;
                this.ID = order.ID;
                this.CountryCode = order.CountryCode;
                this.CustomCode = order.CustomCode;
                this.IsExpressOrder = order.IsExpressOrder;
                this.Code = order.Code;
                this.DeliveryFirstName = order.DeliveryFirstName;
                this.DeliveryLastName = order.DeliveryLastName;
                this.DeliveryCountry = order.DeliveryCountry;
                this.DeliveryCounty = order.DeliveryCounty;
                this.DeliveryCity = order.DeliveryCity;
                this.DeliveryStreet = order.DeliveryStreet;
                this.DeliveryApartment = order.DeliveryApartment;
                this.DeliveryBuilding = order.DeliveryBuilding;
                this.DeliveryZipCode = order.DeliveryZipCode;
                this.DeliveryComments = order.DeliveryComments;

                foreach (DataItem item in order)
                {
                    Add((DataItem)item.Clone());
                }
            }
        }

        /// <summary>
        /// Passes false so the finalizer never touches the event subscription.
        /// </summary>
        ~Order()
        {
            Dispose(false);
        }

        public bool IsEmpty
        {
            get
            {
                if (this.Count == 0)
                {
                    return true;
                }
                return false;
            }
        }

        public object Clone()
        {
            return new Order(this);
        }

        /// <summary>
        /// Detaches the synchronization handler. Once that is done, finalization is no longer
        /// needed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Builds a string from each item in list order, made of its quantity, its location and
        /// "/quantity+id" for every data entry, and returns its SHA-1 checksum. For example,
        /// quantity 2 at location "a" with one entry (1, "X") gives "2a/1+X". The result depends on
        /// item order, and items with null Data add only quantity and location.
        /// </summary>
        public string GID()
        {
            string gid = "";

            foreach (Order.DataItem dataItem in this)
            {
                gid += dataItem.Quantity.ToString();
                gid += dataItem.Attributes.Location;
                if (dataItem.Data != null)
                {
                    foreach (WebOrder.Data d in dataItem.Data)
                    {
                        gid += string.Format("/{0}+{1}", d.Quantity, d.ID);
                    }
                }
            }

            return Checksum.Sha1.Compute(gid);
        }

        /// <summary>
        /// Uses string.Equals(string, string), which is ordinal and case-sensitive. A null location
        /// matches items whose Location is null.
        /// </summary>
        public bool Contains(string location)
        {
            foreach (DataItem item in this)
            {
                if (string.Equals(item.Attributes.Location, location))
                {
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// Returns the first matching position, or -1 if none matches. OnDocumentSynchronized uses
		/// it to find the item to refresh.
		/// </summary>
		public int IndexOf(string location)
		{
			for (int i = 0; i < Count; i++)
			{
				DataItem item = this[i];
                
				if (string.Equals(item.Attributes.Location, location))
				{
					return i;
				}
			}

			return (-1);
		}

		/// <summary>
		/// Adds a document at most once per location, with quantity 1, then re-sorts by item name
		/// through DataItem.CompareTo and raises Invalidated. A duplicate returns false and raises
		/// nothing.
		/// </summary>
		public bool Drop(Document document)
		{
			if (!Contains(document.Location))
			{
				Add(new DataItem(document));
                Sort();
				Invalidate();
				return true;
			}
			return false;
		}

        /// <summary>
        /// All amounts are integers in the catalogue's price units. With null products the Total is
        /// empty, every amount is zero and the currency is null.
        /// </summary>
        public Total GetTotal(WebProducts products)
        {
            List<Total.DataItem> items = new List<Total.DataItem>();

            string shippingComment = null;
            string currency = null;
            int discountPercentage = 0;
            int discountQuantity = 0;
            int discountablePrice = 0;
            int discountTotal = 0;
            int expressCost = 0;
            int shippingCost = 0;
            int weight = 0;
            int itemsTotal = 0;

            if (products != null)
            {
                currency = products.Currency;

                foreach (Order.DataItem orderItem in this)
                {
                    // Items without Data get no row in the Total and add nothing to price or
                    // weight.
                    if (orderItem.Data != null)
                    {
                        int unitWeight = 0;
                        int unitPrice = 0;
                        int unitTotal = 0;

                        foreach (WebOrder.Data itemData in orderItem.Data)
                        {
                            WebProduct product;

                            if (products.TryGetValue(itemData.ID, out product))
                            {
                                // unitTotal is the price of one copy, while unitPrice and
                                // unitWeight are multiplied by the item quantity. For example, one
                                // entry priced 100 with data quantity 2 on an item of quantity 3
                                // gives unitTotal 200 and unitPrice 600.
                                unitTotal += product.Price * itemData.Quantity;
                                unitPrice += product.Price * itemData.Quantity * orderItem.Quantity;
                                unitWeight += product.Weight * itemData.Quantity * orderItem.Quantity;
                            }
                            else
                            {
                                Log.Error("Couldn't find product for ID ('{0}')", itemData.ID);
                            }
                        }

                        weight += unitWeight;
                        itemsTotal += unitPrice;

                        // Only priced items whose data passes WebOrder.Data.IsDocument count
                        // toward the quantity discount. discountQuantity sums their item
                        // quantities and discountablePrice sums their prices.
                        if (unitPrice > 0 && WebOrder.Data.IsDocument(orderItem.Data) > 0)
                        {
                            discountQuantity += orderItem.Quantity;
                            discountablePrice += unitPrice;
                        }

                        items.Add(new Order.Total.DataItem(orderItem, unitTotal, unitPrice, unitWeight));
                    }
                    else
                    {
                        Log.Error("Item was discarded because it couldn't be located ('{0}')", orderItem.Attributes.Location);
                    }
                }

                {
                    WebProduct product;

                    // BEGIN ExpressCostInfo

                    if (IsExpressOrder && weight > 0)
                    {
                        // The express cost is added once per order, looked up by CountryCode, and
                        // only when something in the order has weight.
                        product = products.FindExpressCost(CountryCode);

                        if (product != null)
                        {
                            expressCost = product.Price;
                            itemsTotal += expressCost;
                        }
                    }

                    // END ExpressCostInfo
                    // BEGIN ShippingCostInfo

                    if (HasShippingCost && weight > 0)
                    {
                        // The shipping product is chosen by total weight and ShippingCostPrefix.
                        // If no product matches, shipping stays zero.
                        product = products.FindShippingCost(weight, ShippingCostPrefix);

                        if (product != null)
                        {
                            shippingCost = product.Price;
                            itemsTotal += shippingCost;
                        }
                    }

                    // END ShippingCostInfo
                    // BEGIN GetTotalsNow

                    {
                        {
                            // items holds only entries with Data, so an order whose items all
                            // failed to resolve gets no discounts.
                            if (items.Count > 0)
                            {
                                // itemTotal leaves out shipping but still includes any express
                                // cost. preTotal keeps that figure from before discounts for the
                                // percentage calculation below.
                                int itemTotal = itemsTotal - shippingCost;
                                int preTotal = itemTotal;

                                // FindDiscount is keyed by the discounted quantity, after which
                                // discountQuantity is reused to hold the product's discount
                                // percent. For example, 10 percent on a discountablePrice of 2345
                                // gives Math.Round(234.5), which rounds to even, so 234 is taken
                                // off.
                                product = products.FindDiscount(discountQuantity);

                                if (product != null)
                                {
                                    discountQuantity = product.Discount;

                                    if (discountQuantity > 0)
                                    {
                                        discountPercentage = discountQuantity;
                                        discountTotal = -((int)Math.Round((double)discountQuantity * discountablePrice * 0.01));
                                        itemsTotal += discountTotal;
                                        itemTotal += discountTotal;
                                    }
                                }

                                // A web code applies only when it is present, positive and Valid.
                                // Without one, discountPercentage keeps the quantity-discount
                                // percent.
                                if (Code != null && Code.Amount > 0 && Code.Status == WebCodeStatus.Valid)
                                {
                                    if (Code.IsPercentage)
                                    {
                                        // The percentage is taken from itemTotal after the
                                        // quantity discount, so the two discounts compound. For
                                        // example, Amount 1000 and itemTotal 5000 give 1000 × 0.01
                                        // × 5000 × 0.01 = 500 taken off.
                                        int discountAmount = -((int)Math.Round(Code.Amount * 0.01 * itemTotal * 0.01));
                                        discountTotal += discountAmount;
                                        itemsTotal += discountAmount;
                                        itemTotal += discountAmount;
                                    }
                                    else
                                        if (string.Equals(Code.Currency, currency))
                                        {
                                            itemsTotal -= Code.Amount;
                                            itemTotal -= Code.Amount;
                                            discountTotal -= Code.Amount;
                                        }

                                    // The totals never go below zero once a code has been applied.
                                    if (itemsTotal < 0)
                                    {
                                        itemsTotal = 0;
                                    }

                                    if (itemTotal < 0)
                                    {
                                        itemTotal = 0;
                                    }

                                    // When the accumulated discount is larger than preTotal, it is
                                    // replaced by the negative of preTotal plus shippingCost.
                                    if (discountTotal < (-preTotal))
                                    {
                                        discountTotal = -preTotal - shippingCost;
                                    }

                                    // Replaces the quantity percent with the overall reduction of
                                    // itemTotal. For example, preTotal 5000 and itemTotal 4000
                                    // give (1 − 0.8) × 100 = 20.
                                    if (preTotal > 0)
                                    {
                                        discountPercentage = (int)Math.Round((1.0 - ((double)itemTotal / (double)preTotal)) * 100.0);
                                    }
                                }
                            }
                        }
                    }

                    // END GetTotalsNow
                }
            }

            // shippingComment is never assigned in this method, so it is always null here.
            return new Total(weight, itemsTotal, shippingCost, shippingComment, expressCost, discountTotal, discountPercentage, currency, items.ToArray());
        }

		// START DELIVERY RELATED INFO

		public bool HasCarrierCost
		{
			get
			{
				if (this.DeliveryType != OrderDeliveryType.Carrier)
				{
					return false;
				}
				return true;
			}
		}

        public bool HasCustomCost
        {
            get
            {
                if (this.DeliveryType != OrderDeliveryType.Custom)
                {
                    return false;
                }
                return true;
            }
        }

		/// <summary>
		/// Carrier and Postal map to the fixed prefixes below. Custom maps to CustomCode when that
		/// is non-empty. Every other case, including None, returns null.
		/// </summary>
		public string ShippingCostPrefix
		{
			get
			{
				switch (DeliveryType)
				{
					case OrderDeliveryType.Carrier :
						return "KK";

					case OrderDeliveryType.Postal :
						return "PK";

					case OrderDeliveryType.Custom :
						if (!string.IsNullOrEmpty(CustomCode))
						{
							return CustomCode;
						}
						break;
				}
				return null;
			}
		}

		/// <summary>
		/// Custom with an empty but non-null CustomCode still counts as having a shipping cost,
		/// while ShippingCostPrefix returns null in that case.
		/// </summary>
		public bool HasShippingCost
		{
			get
			{
				if (DeliveryType == OrderDeliveryType.None || (DeliveryType == OrderDeliveryType.Custom && this.CustomCode == null))
				{
					return false;
				}
				return true;
			}
		}

		// END DELIVERY RELATED INFO
		// START EXTENDED DATA

        public class Total : List<Total.DataItem>
        {
            /// <summary>
            /// One priced row per resolved order item. Unit is the price of a single copy, and
            /// Price and Weight include the item quantity.
            /// </summary>
            public class DataItem
            {
                public readonly Order.DataItem Context;
                public readonly int Unit;
                public readonly int Price;
                public readonly int Weight;

                public DataItem(Order.DataItem context, int unit, int price, int weight)
                {
                    this.Context = context;
                    this.Unit = unit;
                    this.Price = price;
                    this.Weight = weight;
                }
            }

            /// <summary>
            /// Price is the final amount, including shipping and express and after discounts.
            /// Discount is zero or negative.
            /// </summary>
            public readonly int Weight;
            public readonly int Price;
            public readonly int ShippingCost;
            public readonly string ShippingComment;
            public readonly int ExpressCost;
            public readonly int Discount;
            public readonly int DiscountPercentage;
            public readonly string Currency;

            public Total(int weight, int price, int shippingCost, string shippingComment, int expressCost, int discount, int discountPercentage, string currency, DataItem[] items)
            {
                this.Weight = weight;
                this.Price = price;
                this.ShippingCost = shippingCost;
                this.ShippingComment = shippingComment;
                this.ExpressCost = expressCost;
                this.Discount = discount;
                this.DiscountPercentage = discountPercentage;
                this.Currency = currency;
                AddRange(items);
            }

            /// <summary>
            /// Rows are laid out as data items, then Discount, ShippingCost and ExpressOrder. This
            /// differs from the declaration order here.
            /// </summary>
            public enum LogicalItem
            {
                Data, ShippingCost, ExpressOrder, Discount, OutOfRange
            }

            /// <summary>
            /// Maps a row index onto that layout, counting a summary row only when its amount is
            /// set. For example, with 2 items, Discount −100, ShippingCost 0 and ExpressCost 300,
            /// indices 0–1 are Data, 2 is Discount, 3 is ExpressOrder and 4 is OutOfRange. A
            /// negative index returns Data.
            /// </summary>
            public LogicalItem GetLogicalItem(int index)
            {
                int count = Count;

                if (index < count)
                {
                    return LogicalItem.Data;
                }
                else
                {
                    index -= count;
                }

                if (Discount < 0)
                {
                    if (index == 0)
                    {
                        return LogicalItem.Discount;
                    }
                    else
                    {
                        --index;
                    }
                }

                if (ShippingCost > 0)
                {
                    if (index == 0)
                    {
                        return LogicalItem.ShippingCost;
                    }
                    else
                    {
                        --index;
                    }
                }

                if (ExpressCost > 0)
                {
                    if (index == 0)
                    {
                        return LogicalItem.ExpressOrder;
                    }
                    else
                    {
                        --index;
                    }
                }

                return LogicalItem.OutOfRange;
            }

            /// <summary>
            /// Counts the same optional rows GetLogicalItem checks, so valid indices run from 0 to
            /// LogicalCount − 1. This gives 4 in the example above.
            /// </summary>
            public int LogicalCount
            {
                get
                {
                    int count = Count;

                    if (Discount < 0)
                    {
                        ++count;
                    }

                    if (ShippingCost > 0)
                    {
                        ++count;
                    }

                    if (ExpressCost > 0)
                    {
                        ++count;
                    }

                    return count;
                }
            }
        }

        /// <summary>
        /// Items sort by Attributes.Name. Comparing with anything that is not a DataItem returns 0.
        /// </summary>
        public class DataItem : ICloneable, IComparable
        {
            // BEGIN xml Data

            static public DataItem Parse(XmlReader reader)
            {
                // Requires an <item> element with an integer quantity attribute. A missing or
                // invalid quantity returns null, and Order.Parse then drops the item.
                if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("item"))
                {
                    string location = reader.GetAttribute("location");
                    int quantity;

                    if (int.TryParse(reader.GetAttribute("quantity"), out quantity))
                    {
                        return new DataItem(location, quantity);
                    }
                }
                return null;
            }

            // END Xml

            public DataItem(Document document)
            {
                // A newly dropped document always starts with quantity 1.
                this.Attributes = document.Attributes;
                this.Data = WebOrder.Data.Create(document);
                this.Quantity = 1;
            }

            /// <summary>
            /// Used when a synchronized document replaces an existing item, so the user's quantity
            /// is kept while Attributes and Data are rebuilt.
            /// </summary>
            public DataItem(Document document, DataItem baseItem)
                : this(document)
            {
                if (baseItem != null)
                {
                    this.Quantity = baseItem.Quantity;
                }
            }

            /// <summary>
            /// location must not be null, because StartsWith is called on it first. Locations
            /// starting with "GC" are never loaded from a file and get one data entry with the
            /// location as its ID and quantity 1. Other locations are loaded, copied from and
            /// disposed. If loading returns null, Data stays null, which Order.Parse reports in
            /// Errors.
            /// </summary>
            public DataItem(string location, int quantity)
            {
                Document document = location.StartsWith("GC") ? null : Document.FromFile(location);
                this.Data = null;
                this.Quantity = quantity;

                if (document != null)
                {
                    this.Attributes = document.Attributes;
                    this.Data = WebOrder.Data.Create(document);
                    document.Dispose();
                }
                else
                {
                    this.Attributes = new Document.AttributeCollection(location);

                    if (location != null && location.StartsWith("GC"))
                    {
                        Data = new WebOrder.Data[] { new WebOrder.Data(location, 1) };
                    }
                }
            }

            /// <summary>
            /// Builds an item from an amount alone, with no document, and quantity 1.
            /// </summary>
            public DataItem(int amount)
            {
                this.Data = WebOrder.Data.Create(amount);
                this.Quantity = 1;
                this.Attributes = new Document.AttributeCollection(amount);
            }

            /// <summary>
            /// Shallow copy. The Data array and Attributes are shared with the source item.
            /// </summary>
            public DataItem(DataItem item)
            {
                this.Data = item.Data;
                this.Quantity = item.Quantity;
                this.Attributes = item.Attributes;
            }

            public WebOrder.Data[] Data;
            public Document.AttributeCollection Attributes;
            public int Quantity;

            /// <summary>
            /// Returns the first data entry's ID, or null when there is no data. For Photobook
            /// style it is cut to at most six characters, so "ABCDEFGH" becomes "ABCDEF".
            /// </summary>
            public string BaseID
            {
                get
                {
                    if (Data != null && Data.Length > 0)
                    {
                        switch (Attributes.Style)
                        {
                            case DocumentStyle.Photobook:
                                if (Data[0].ID.Length > 6)
                                {
                                    return Data[0].ID.Substring(0, 6);
                                }
                                return Data[0].ID;

                            default:
                                return Data[0].ID;
                        }
                    }
                    return null;
                }
            }

            /// <summary>
            /// Computes the same single-copy figure as unitTotal in GetTotal and ignores Quantity.
            /// products must be non-null whenever Data is set.
            /// </summary>
            public int GetUnitPrice(WebProducts products)
            {
                int price = 0;

                if (Data != null)
                {
                    WebProduct product;

                    foreach (WebOrder.Data itemData in Data)
                    {
                        if (products.TryGetValue(itemData.ID, out product))
                        {
                            price += product.Price * itemData.Quantity;
                        }
                        else
                        {
                            Log.Error("Couldn't find product for ID ('{0}')", itemData.ID);
                        }
                    }
                }

                return price;
            }

            public object Clone()
            {
                return new DataItem(this);
            }

            public int CompareTo(object obj)
            {
                DataItem data = obj as DataItem;

                if (data == null)
                {
                    return 0;
                }
                else
                {
                    return this.Attributes.Name.CompareTo(data.Attributes.Name);
                }
            }

            /// <summary>
            /// Only quantity and location are written. Data and Attributes are rebuilt from the
            /// location when the file is parsed again.
            /// </summary>
            public void ToXml(XmlWriter writer)
            {
                writer.WriteStartElement("item");
                writer.WriteAttributeString("quantity", Quantity.ToString());
                writer.WriteAttributeString("location", Attributes.Location);
                writer.WriteEndElement();
            }
        }

		// END EXTENDED DATA
		// START SYSTEM

		public bool ToFile(string location)
		{
			return Resource.ToFile(ToXml, location);
		}

		/// <summary>
		/// Writes the whole document, so the writer must be at its start. Attribute names mirror
		/// Parse, and empty or null strings are left out and read back as null. The version
		/// attribute is written but not read by Parse.
		/// </summary>
		public void ToXml(XmlWriter writer)
		{
			writer.WriteStartDocument();
			writer.WriteStartElement("order");
			writer.WriteAttributeString("version", "1.0");
			writer.WriteAttributeString("deliveryType", DeliveryType.ToString());
			writer.WriteAttributeString("transferType", TransferType.ToString());
			writer.WriteAttributeString("express", IsExpressOrder.ToString());

            if (!string.IsNullOrEmpty(ID))
            {
                writer.WriteAttributeString("id", ID);
            }
			if (!string.IsNullOrEmpty(CountryCode))
			{
				writer.WriteAttributeString("country", CountryCode);
			}
            if (!string.IsNullOrEmpty(CustomCode))
            {
                writer.WriteAttributeString("custom", CustomCode);
            }
			if (!string.IsNullOrEmpty(this.DeliveryFirstName))
			{
				writer.WriteAttributeString("delivery_firstname", this.DeliveryFirstName);
			}
			if (!string.IsNullOrEmpty(this.DeliveryLastName))
			{
				writer.WriteAttributeString("delivery_lastname", this.DeliveryLastName);
			}
			if (!string.IsNullOrEmpty(this.DeliveryCountry))
			{
				writer.WriteAttributeString("delivery_country", this.DeliveryCountry);
			}
            if (!string.IsNullOrEmpty(this.DeliveryCounty))
            {
                writer.WriteAttributeString("delivery_county", this.DeliveryCounty);
            }
			if (!string.IsNullOrEmpty(this.DeliveryCity))
			{
				writer.WriteAttributeString("delivery_city", this.DeliveryCity);
			}
			if (!string.IsNullOrEmpty(this.DeliveryStreet))
			{
				writer.WriteAttributeString("delivery_street", this.DeliveryStreet);
			}
			if (!string.IsNullOrEmpty(this.DeliveryApartment))
			{
				writer.WriteAttributeString("delivery_apartment", this.DeliveryApartment);
			}
			if (!string.IsNullOrEmpty(this.DeliveryBuilding))
			{
				writer.WriteAttributeString("delivery_building", this.DeliveryBuilding);
			}
			if (!string.IsNullOrEmpty(this.DeliveryZipCode))
			{
				writer.WriteAttributeString("delivery_zipcode", this.DeliveryZipCode);
			}
			if (!string.IsNullOrEmpty(this.DeliveryComments))
			{
				writer.WriteAttributeString("delivery_comments", this.DeliveryComments);
			}

			foreach (Order.DataItem item in (List<Order.DataItem>)this)
			{
				item.ToXml(writer);
			}

			writer.WriteEndElement();
			writer.WriteEndDocument();
		}

		public override string ToString()
		{
			return Resource.ToString(ToXml);
		}

		/// <summary>
		/// Raises Invalidated with EventArgs.Empty. Drop and synchronization call it after the list
		/// changes.
		/// </summary>
		public void Invalidate()
		{
			OnInvalidated(EventArgs.Empty);
		}

        // END System.Events

		protected void Dispose(bool disposing)
		{
			// Only the explicit Dispose path detaches from Document.Synchronized.
			if (disposing)
			{
                Document.Synchronized -= OnDocumentSynchronized;
			}
		}

        /// <summary>
        /// Handlers may receive null as e, because OnDocumentSynchronized passes null.
        /// </summary>
        protected void OnInvalidated(EventArgs e)
        {
            if (Invalidated != null)
            {
                Invalidated(this, e);
            }
        }
        /// <summary>
        /// Refreshes only the first item whose location matches the synchronized document, keeping
        /// its quantity, and then raises Invalidated. Documents without a location are ignored.
        /// </summary>
        protected void OnDocumentSynchronized(Document document)
        {
            if (!string.IsNullOrEmpty(document.Location))
            {
                int index = IndexOf(document.Location);

                if (index != -1)
                {
                    this[index] = new Order.DataItem(document, this[index]);
                    OnInvalidated(null);
                }
            }
        }

		// END SYSTEM

	}
}
