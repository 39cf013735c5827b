/*
 * Holds a price catalogue of products keyed by ID, plus currency, version, timestamp and a list of
 * places, and reads and writes it as XML. Loading goes through Resource.FromFile with Parse as the
 * callback, and saving goes through Resource.ToFile with ToXml. Parse walks the children of a
 * "products" element, tries each node as a product and then as a place, and ignores anything else.
 * The pricing helpers sum unit price or weight times quantity over an order. The lookup helpers
 * pick discount, shipping and express products by codes built into their IDs.
 */
using System;
using System.Collections.Generic;   
using System.Xml;
using Fenrinix.Core.Utils;


namespace Fenrinix.Core.Net
{
    public class WebProduct
    {
        /// <summary>
        /// Reserved ID codes. A coupon ID is "AH" followed by a count, 'H' and a discount, so
        /// "AH5H10" means a discount of 10 from a count of 5.
        /// </summary>
        public class Reserved
        {
            // Nézet
            public const string GiftCard = "GC";

            // Nézetazonosítók
            public const string Photobook = "FR";
            public const string Photocalendar = "FK";
            public const string Postcard = "PS";
            public const string Poster = "PT";
            public const string PosterPaper = "PA";
            public const string PosterKapa5 = "KA5";
            public const string PosterKapa10 = "KA1";
            public const string PosterCanvas = "CA";

            // Terméktípusok
            public const string Photocover = "F";
            public const string Hardcover = "K";
            public const string Softcover = "L";
            public const string CarrierCost = "KK";
            public const string PostalCost = "PK";
            public const string CustomCost = "TK"; // posta + vám
            public const string ExpressDelivery = "KT";

            // Kuponterméktípusok
            public const string Discount = "AH";
            public const char DiscountSeparator = 'H';
        }

        /// <summary>
        /// Price and Weight are 0 when their attribute was missing or not an integer.
        /// </summary>
        public readonly string Description;
        public readonly String ID;
        public readonly int Price;
        public readonly int Weight;


        /// <summary>
        /// Returns null unless the reader is on a "product" element with an id attribute. It reads
        /// only attributes and does not move the reader, so the caller's loop advances it.
        /// </summary>
        public static WebProduct Parse(XmlReader reader)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("product"))
            {
                String id = reader.GetAttribute("id");

                if (id != null)
                {
                    int weight = 0;
                    int price = 0;

                    // TryParse writes 0 on failure, so a missing or malformed price or weight
                    // becomes 0 rather than an error.
                    Int32.TryParse(reader.GetAttribute("price"), out price);
                    Int32.TryParse(reader.GetAttribute("weight"), out weight);

                    return new WebProduct(id, price, weight, reader.GetAttribute("description"));
                }
            }

            return null;
        }


        public WebProduct(string id, int price, int weight, string description)
        {
            Description = description;
            ID = id;
            Price = price;
            Weight = weight;
        }


        /// <summary>
        /// Gives the discount part of a coupon ID, or 0 when the ID is not a valid coupon.
        /// </summary>
        public int Discount
        {
            get
            {
                int count, discount;

                if (!GetDiscountData(out count, out discount))
                    return 0;

                return discount;
            }
        }


        /// <summary>
        /// Splitting on 'H' also splits the "AH" prefix, so "AH5H10" becomes ["A", "5", "10"]. That
        /// gives count 5 and discount 10. An ID with any other number of pieces yields nothing.
        /// </summary>
        public bool GetDiscountData(out int count, out int discount)
        {
            count = 0;
            discount = 0;

            if (ID.StartsWith(Reserved.Discount))
            {
                string[] values = ID.Split(new char[] { Reserved.DiscountSeparator });

                if (values.Length == 3)
                {
                    // A parse failure is swallowed, so values parsed before it stay. For "AH5Hx",
                    // count stays 5 while discount stays 0.
                    try
                    {
                        count = Int32.Parse(values[1]);
                        discount = Int32.Parse(values[2]);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Both parts must be positive for the ID to count as a coupon, so "AH0H10" and "AH5Hx"
            // return false.
            if (count <= 0 || discount <= 0)
                return false;

            return true;
        }


        public override bool Equals(object obj)
        {
            return Equals(obj as WebProduct);
        }


        /// <summary>
        /// Uses only Price and Weight. Products that are Equal share both, so the hash stays
        /// consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Price ^ Weight;
        }


        /// <summary>
        /// Two products are equal when price, weight, description and ID all match.
        /// </summary>
        public bool Equals(WebProduct product)
        {
            if (product == null)
                return false;

            if ((object)product == (object)this)
                return true;

            if (Price != product.Price)
                return false;

            if (Weight != product.Weight)
                return false;

            if (!string.Equals(Description, product.Description))
                return false;

            if (!string.Equals(ID, product.ID))
                return false;

            return true;
        }


        /// <summary>
        /// Leaves out a null description and a zero price or weight. Parse turns the missing
        /// attributes back into null and 0, so a round trip gives the same values.
        /// </summary>
        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("product");
            writer.WriteAttributeString("id", ID.ToString());

            if (Description != null)
                writer.WriteAttributeString("description", Description);

            if (Price != 0)
                writer.WriteAttributeString("price", Price.ToString());

            if (Weight != 0)
                writer.WriteAttributeString("weight", Weight.ToString());

            writer.WriteEndElement();
        }


        /// <summary>
        /// Passes ToXml to Resource.ToFile as the write callback and returns its success flag.
        /// </summary>
        public bool ToFile(string location)
        {
            return Resource.ToFile(new ResourceWriteHandler(ToXml), location);
        }


        /// <summary>
        /// Wraps this product as an order item with one data entry of quantity 1 and an item
        /// quantity of 1.
        /// </summary>
        public WebOrder.Item ToItem()
        {
            return new WebOrder.Item(new WebOrder.Data[] { new WebOrder.Data(ID, 1) }, 1);
        }


        public override string ToString()
        {
            return string.Format("ID = {0}, Price = {1}, Weight={2}, Description={3}", ID, Price, Weight, Description);
        }
    }

    /// <summary>
    /// Catalogue keyed by product ID. Places are kept in a separate list next to the dictionary
    /// entries.
    /// </summary>
    public class WebProducts : Dictionary<String, WebProduct>
    {
        public readonly string Currency;
        public readonly List<WebPlace> Places;
        public readonly WebVersion Version;
        public readonly DateTime Date;


        /// <summary>
        /// The cast assumes Resource.FromFile returns what Parse produced, or null.
        /// </summary>
        public static WebProducts FromFile(string location)
        {
            return (WebProducts)Resource.FromFile(Parse, location);
        }


        /// <summary>
        /// When loading fails, it falls back to an empty catalogue with the current version, a null
        /// currency and the current UTC time.
        /// </summary>
        public static WebProducts FromFileOrNew(string location)
        {
            WebProducts retval = FromFile(location);

            if (retval == null)
                retval = new WebProducts();

            return retval;
        }


        /// <summary>
        /// Returns null unless the reader is on a "products" element. A version of "current" maps
        /// to WebVersion.Current, and any other value goes through WebVersion.TryParse. A timestamp
        /// is read as UTC ticks and stays DateTime.MinValue when missing or malformed.
        /// </summary>
        public static WebProducts Parse(XmlReader reader)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("products"))
            {
                string currency = reader.GetAttribute("currency");
                DateTime timestamp = DateTime.MinValue;
                long ticks;
                WebProducts retval = null;

                WebVersion ver;

                if (string.Equals(reader.GetAttribute("version"), "current"))
                    ver = WebVersion.Current;
                else
                    WebVersion.TryParse(reader.GetAttribute("version"), out ver);

                if (long.TryParse(reader.GetAttribute("timestamp"), out ticks))
                    timestamp = new DateTime(ticks, DateTimeKind.Utc);

                retval = new WebProducts(ver, currency, timestamp);

                if (!reader.IsEmptyElement)
                {
                    // Reads until the closing "products" element or the end of input. Each node is
                    // tried as a product first and as a place only if that gives null.
                    while (reader.Read() && (reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals("products")))
                    {
                        WebProduct product = WebProduct.Parse(reader);

                        if (product != null)
                        {
                            // Uses the indexer, so a repeated ID replaces the earlier product
                            // instead of throwing.
                            retval[product.ID] = product;
                        }
                        else
                        {
                            WebPlace place = WebPlace.Parse(reader);

                            if (place != null)
                                retval.Places.Add(place);
                        }
                    }

                    // A sort failure is only logged, so the catalogue is still returned with its
                    // products.
                    try
                    {
                        retval.Places.Sort();
                    }
                    catch (Exception x)
                    {
                        Log.Error(x);
                    }
                }

                return retval;
            }
            else
                return null;

        }


        public WebProducts() : this(null)
        {
        }


        /// <summary>
        /// A new catalogue gets the current version and the current UTC time.
        /// </summary>
        public WebProducts(string currency)
            : this(WebVersion.Current, currency, DateTime.UtcNow)
        {
        }


        public WebProducts(WebVersion version, string currency, DateTime date)
        {
            Version = version;
            Currency = currency;
            Date = date;
            Places = new List<WebPlace>();
        }


        /// <summary>
        /// Sums each item's price, and items are weighted by their own quantities.
        /// </summary>
        public int FindPrice(WebOrder order)
        {
            int retval = 0;

            foreach (WebOrder.Item item in order.Items)
                retval += FindPrice(item);

            return retval;
        }


        /// <summary>
        /// The data total is multiplied by the item quantity. Data A (price 100) x2 plus B (price
        /// 50) x1 gives 250, and an item quantity of 3 makes it 750.
        /// </summary>
        public int FindPrice(WebOrder.Item item)
        {
            if (item == null)
                return 0;

            return FindPrice(item.Data) * item.Quantity;
        }


        public int FindPrice(WebOrder.Data[] data)
        {
            int retval = 0;

            if (data != null)
            {
                WebProduct product;

                foreach (WebOrder.Data d in data)
                {
                    // An unknown ID is logged and adds nothing, so the total comes out lower
                    // instead of failing.
                    if (TryGetValue(d.ID, out product))
                        retval += product.Price * d.Quantity;
                    else
                        Log.Error("Couldn't find product for ID ('{0}')", d.ID);
                }
            }

            return retval;
        }


        /// <summary>
        /// Same pattern as FindPrice, but it sums Weight.
        /// </summary>
        public int FindWeight(WebOrder order)
        {
            int retval = 0;

            foreach (WebOrder.Item item in order.Items)
                retval += FindWeight(item);

            return retval;
        }


        public int FindWeight(WebOrder.Item item)
        {
            if (item == null)
                return 0;

            // Example: data totalling 300 in weight with an item quantity of 2 gives 600.
            return FindWeight(item.Data) * item.Quantity;
        }


        public int FindWeight(WebOrder.Data[] data)
        {
            int retval = 0;

            if (data != null)
            {
                WebProduct product;

                foreach (WebOrder.Data d in data)
                {
                    if (TryGetValue(d.ID, out product))
                        retval += product.Weight * d.Quantity;
                    else
                        Log.Error("Couldn't find product for ID ('{0}')", d.ID);
                }
            }

            return retval;
        }


        /// <summary>
        /// Linear search that returns the first place with a matching ID, or null.
        /// </summary>
        public WebPlace FindPlace(string id)
        {
            foreach (WebPlace p in Places)
            {
                if (String.Equals(p.ID, id))
                    return p;

            }

            return null;
        }


        /// <summary>
        /// Picks the coupon with the highest count threshold that does not exceed count, or null if
        /// none qualifies. With AH5H10 and AH10H20 and a count of 7, it returns AH5H10. Here cost
        /// holds the threshold, not a price.
        /// </summary>
        public WebProduct FindDiscount(int count)
        {
            WebProduct discount = null;
            int last = 0;
            int cost;
            int dis;

            foreach (KeyValuePair<string, WebProduct> product in this)
            {
                if (product.Value.GetDiscountData(out cost, out dis))
                {
                    if (discount != null)
                    {
                        // The strict < keeps the first coupon enumerated when two share a
                        // threshold.
                        if (last < cost && cost <= count)
                        {
                            discount = product.Value;
                            last = cost;
                        }
                    }
                    else if (cost <= count)
                    {
                        discount = product.Value;
                        last = cost;
                    }
                }
            }

            return discount;
        }


        /// <summary>
        /// With no country, only the plain "KT" product can be returned.
        /// </summary>
        public WebProduct FindExpressCost()
        {
            return FindExpressCost(null);
        }


        /// <summary>
        /// The result stays null until the product whose ID is exactly "KT" is enumerated. After
        /// that, an entry "KT" plus the upper-cased country replaces it. A country entry enumerated
        /// before the plain one is not taken, and with no plain "KT" product the result is null.
        /// </summary>
        public WebProduct FindExpressCost(string country)
        {
            WebProduct cost = null;

            foreach (KeyValuePair<string, WebProduct> product in this)
            {
                if (product.Value.ID.StartsWith(WebProduct.Reserved.ExpressDelivery))
                {
                    if (cost != null)
                    {
                        if (!string.IsNullOrEmpty(country) && (product.Value.ID == WebProduct.Reserved.ExpressDelivery + country.ToUpper()))
                            cost = product.Value;
                    }
                    else
                    {
                        if (product.Value.ID == WebProduct.Reserved.ExpressDelivery)
                            cost = product.Value;
                    }
                }
            }

            return cost;
        }


        /// <summary>
        /// Among products whose ID starts with prefix ("PK" when null), it picks the one with the
        /// largest Weight not above weight. With brackets of 0, 1000 and 2000 and a weight of 1500,
        /// it picks 1000. It returns null when every bracket is heavier.
        /// </summary>
        public WebProduct FindShippingCost(int weight, string prefix)
        {
            WebProduct product = null;

            if (prefix == null)
                prefix = WebProduct.Reserved.PostalCost;

            foreach (KeyValuePair<string, WebProduct> pair in this)
            {
                if (pair.Value.ID.StartsWith(prefix))
                {
                    if (product != null)
                    {
                        // Only a strictly heavier bracket replaces the current one, so a tie keeps
                        // the bracket enumerated first.
                        if (product.Weight < pair.Value.Weight && pair.Value.Weight <= weight)
                            product = pair.Value;
                    }
                    else
                    {
                        if (pair.Value.Weight <= weight)
                            product = pair.Value;
                    }
                }
            }

            return product;
        }


        /// <summary>
        /// Equal catalogues have the same product and place counts, so this agrees with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Count ^ Places.Count;
        }


        public override bool Equals(object obj)
        {
            return Equals(obj as WebProducts);
        }


        /// <summary>
        /// Compares version, currency, places in list order and products by key. Date is not
        /// compared.
        /// </summary>
        public bool Equals(WebProducts products)
        {
            if (products == null)
                return false;

            if ((object)products == (object)this)
                return true;

            if (!object.Equals(Version, products.Version))
                return false;

            if (!string.Equals(Currency, products.Currency))
                return false;

            if (Places.Count != products.Places.Count)
                return false;

            for (int i = 0; i < Places.Count; i++)
            {
                if (!object.Equals(Places[i], products.Places[i]))
                    return false;
            }

            if (Count != products.Count)
                return false;

            foreach (KeyValuePair<string, WebProduct> pair in this)
            {
                WebProduct other;

                if (!products.TryGetValue(pair.Key, out other) || !object.Equals(pair.Value, other))
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Leaves out a null currency, a version equal to WebVersion.Min and a MinValue date.
        /// Products are written before places. The timestamp is written as ticks, which Parse reads
        /// back as UTC.
        /// </summary>
        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartDocument();
            writer.WriteStartElement("products");

            if (Currency != null)
                writer.WriteAttributeString("currency", Currency);

            if (!Version.Equals(WebVersion.Min))
                writer.WriteAttributeString("version", Version.ToString());

            if (Date != DateTime.MinValue)
                writer.WriteAttributeString("timestamp", Date.Ticks.ToString());

            foreach (KeyValuePair<string, WebProduct> pair in this)
                pair.Value.ToXml(writer);

            foreach (WebPlace place in Places)
                place.ToXml(writer);

            writer.WriteEndElement();
            writer.WriteEndDocument();
        }


        public bool ToFile(string location)
        {
            return Resource.ToFile(new ResourceWriteHandler(ToXml), location);
        }


        /// <summary>
        /// Lists one product or place per line, with products first.
        /// </summary>
        public override string ToString()
        {
            string retval = "";

            foreach (KeyValuePair<string, WebProduct> pair in this)
            {
                if (retval.Length > 0)
                    retval += "\n";

                retval += pair.Value;
            }

            foreach (WebPlace place in Places)
            {
                if (retval.Length > 0)
                    retval += "\n";

                retval += place;
            }

            return retval;
        }
    }
}
