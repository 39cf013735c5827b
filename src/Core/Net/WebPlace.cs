/*
 * Represents a place read from or written to an XML place element, with each attribute mapped to a
 * read-only string field. Parse and ToXml mirror each other: absent attributes become null fields,
 * and null fields are left out when writing, so a round trip keeps them null. Places sort by title
 * and are equal only when all seven fields match.
 */
using System;
using System.Xml;

namespace Fenrinix.Core.Net
{
    public class WebPlace : IComparable
    {
        public readonly string ID;
        public readonly string Country;
        public readonly string City;
        public readonly string Address;
        public readonly string Title;
        public readonly string Description;
        public readonly string Company;

        /// <summary>
        /// Reads the attributes of the current node without advancing the reader; any node that is
        /// not a place element gives null.
        /// </summary>
        public static WebPlace Parse(XmlReader reader)
        {
            if (reader.NodeType != XmlNodeType.Element || !reader.Name.Equals("place"))
                return null;

            return new WebPlace(
                reader.GetAttribute("id"),
                reader.GetAttribute("country"),
                reader.GetAttribute("city"),
                reader.GetAttribute("address"),
                reader.GetAttribute("title"),
                reader.GetAttribute("description"),
                reader.GetAttribute("company"));
        }

        public WebPlace(string id, string country, string city, string address, string title, string description, string company)
        {
            ID = id;
            Country = country;
            City = city;
            Address = address;
            Title = title;
            Description = description;
            Company = company;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as WebPlace);
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        /// <summary>
        /// Each field is compared with String.Equals, so two null values count as equal and case
        /// matters.
        /// </summary>
        public bool Equals(WebPlace place)
        {
            if (place == null) return false;
            if (place == this) return true;

            if (!String.Equals(ID, place.ID)) return false;
            if (!String.Equals(Country, place.Country)) return false;
            if (!String.Equals(City, place.City)) return false;
            if (!String.Equals(Address, place.Address)) return false;
            if (!String.Equals(Title, place.Title)) return false;
            if (!String.Equals(Description, place.Description)) return false;
            if (!String.Equals(Company, place.Company)) return false;
            return true;
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as WebPlace);
        }

        /// <summary>
        /// Only Title is compared, in the current culture's order. A null title or a null place
        /// counts as the empty string, so untitled places sort before titled ones.
        /// </summary>
        public int CompareTo(WebPlace place)
        {
            string t1 = Title != null ? Title : "";
            string t2 = place != null && place.Title != null ? place.Title : "";
            return t1.CompareTo(t2);
        }

        /// <summary>
        /// Writes one self-contained place element at the writer's current position, leaving the
        /// surrounding document to the caller.
        /// </summary>
        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("place");
            if (ID != null) writer.WriteAttributeString("id", ID);
            if (Country != null) writer.WriteAttributeString("country", Country);
            if (City != null) writer.WriteAttributeString("city", City);
            if (Address != null) writer.WriteAttributeString("address", Address);
            if (Title != null) writer.WriteAttributeString("title", Title);
            if (Description != null) writer.WriteAttributeString("description", Description);
            if (Company != null) writer.WriteAttributeString("company", Company);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Formats as "Title - Address, City"; null fields show as empty text.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} - {1}, {2}", Title, Address, City);
        }
    }
}
