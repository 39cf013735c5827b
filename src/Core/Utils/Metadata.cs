/*
 * Holds string key/value metadata as a dictionary and moves it to and from the attributes of a
 * metadata XML element. The typed constructor turns order, pricing, credential and user details
 * into strings. It passes them, with a version label and the current UTC tick count, to the string
 * constructor, which stores each under a fixed key. Parse reads attributes back, and ToXml writes
 * them out after a "v" attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Fenrinix.Core.Utils
{
	public class Metadata : Dictionary<string, string>
	{
		public const float CurrentVersion = 1f;

		/// <summary>
		/// The reader must be on the element itself; any other node gives null. Every attribute,
		/// including "v", becomes an entry, and MoveToElement returns the reader to the element so
		/// the caller continues from there.
		/// </summary>
		public static Metadata Parse(XmlReader reader)
		{
			if (reader.NodeType == XmlNodeType.Element
				&& reader.Name.Equals("metadata"))
			{
				Metadata metadata = new Metadata();
				if (reader.HasAttributes)
				{
					while (reader.MoveToNextAttribute())
					{
						metadata[reader.Name] = reader.Value;
					}
					reader.MoveToElement();
				}
				return metadata;
			}
			return null;
		}

		/// <summary>
		/// Passes nulls to the string constructor, so even an empty instance holds all 22 keys with
		/// null values.
		/// </summary>
		public Metadata() : this(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null){}
		/// <summary>
		/// credential and user must be non-null because their members are read; the date entry is
		/// DateTime.UtcNow.Ticks as decimal text.
		/// </summary>
		public Metadata(string id, int part, string deliveryType, string transferType, string platform, int quantity, int price, int shippingCost, int total, string currency, string language, string site, Net.WebCredential credential, Net.WebUser user) :
			this(
				id,
				part.ToString(),
				string.Format("Evleno v{0}", Net.WebVersion.CurrentVersion),
				deliveryType,
				transferType,
				platform,
				DateTime.UtcNow.Ticks.ToString(),
				language,
				quantity.ToString(),
				price.ToString(),
				shippingCost.ToString(),
				total.ToString(),
				currency,
				credential.Username,
				user.FirstName,
				user.LastName,
				user.Phone,
				user.Email,
				user.ZipCode,
				user.City,
				user.Street,
				site)
		{}

		/// <summary>
		/// Keys are case-sensitive as written, for example "shippingcost" and "zipCode", and ToXml
		/// uses them as attribute names.
		/// </summary>
		public Metadata(string id, string part, string version, string deliveryType, string transferType, string platform, string date, string language, string quantity, string price, string shippingCost, string total, string currency, string username, string firstname, string lastname, string phone, string email, string zipcode, string city, string street, string site)
		{
			this["id"] = id;
			this["part"] = part;
			this["version"] = version;
			this["deliveryType"] = deliveryType;
			this["transferType"] = transferType;
			this["platform"] = platform;
			this["date"] = date;
			this["language"] = language;
			this["quantity"] = quantity;
			this["price"] = price;
			this["shippingcost"] = shippingCost;
			this["total"] = total;
			this["currency"] = currency;
			this["username"] = username;
			this["firstname"] = firstname;
			this["lastname"] = lastname;
			this["email"] = email;
			this["phone"] = phone;
			this["zipCode"] = zipcode;
			this["city"] = city;
			this["street"] = street;
			this["site"] = site;
		}

		public string ID
		{
			get
			{
				string value;
				// Returns null both when the key is absent and when it is stored with a null
				// value.
				if(TryGetValue("id", out value)) return value;
				return null;
			}
		}


		public string Part
		{
			get
			{
				string value;
				if (TryGetValue("part", out value)) return value;
				return null;
			}
		}


		public void ToXml(XmlWriter writer)
		{
			writer.WriteStartElement("metadata");
			writer.WriteAttributeString("v", CurrentVersion.ToString());
			foreach (KeyValuePair<string, string> kvp in this)
			{
				// A stored "v" entry, such as the one Parse keeps, is skipped so the attribute
				// isn't written twice and the version always comes from CurrentVersion.
				if (!string.Equals(kvp.Key, "v"))
				{
					writer.WriteAttributeString(kvp.Key, kvp.Value);
				}
			}
			writer.WriteEndElement();
		}
	}
}
