/*
 * Holds string key-value settings in memory and reads and writes them as a properties XML element
 * with property children carrying key and value attributes. FromFile and FromFileOrNew parse
 * through Resource.FromFile with Parse and record the file location, which ToFile later writes
 * back to. IsNew tells whether the list was created rather than loaded. The two-argument indexer
 * layers the list over a defaults list, storing only values that differ from the defaults.
 */
using System.Collections.Generic;
using System.Xml;

using Fenrinix;
using Fenrinix.Core.Utils;

namespace Fenrinix
{
    public class PropertyList
    {
		public string Location;
		public bool IsNew;
        public readonly Dictionary<string, string> Data;

        /// <summary>
        /// Returns null when Resource.FromFile yields no PropertyList; otherwise the result
        /// remembers where it came from.
        /// </summary>
        public static PropertyList FromFile(string location)
        {
            PropertyList props = Resource.FromFile(Parse, location) as PropertyList;
            if(props != null)
            {
                props.Location = location;
                props.IsNew = false;
            }
            return props;
        }

        /// <summary>
        /// Never returns null: when loading fails, the empty list keeps IsNew true and gets the
        /// location, so ToFile targets that path.
        /// </summary>
        public static PropertyList FromFileOrNew(string location)
        {
            PropertyList props = FromFile(location);
            if(props == null)
            {
                props = new PropertyList();
                props.Location = location;
            }
            return props;
        }

        public static PropertyList Parse(XmlReader reader)
        {
            // The reader must be positioned on the properties element; anything else yields null.
            if(reader.NodeType != XmlNodeType.Element || !reader.Name.Equals("properties")) return null;

            PropertyList value = new PropertyList();

            // Reads until the closing properties tag; property elements lacking either attribute
            // are skipped, keys and values are trimmed, and a repeated key keeps the last value.
            while(reader.Read() && (reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals("properties")))
            {
                if(reader.NodeType == XmlNodeType.Element && reader.Name.Equals("property"))
                {
                    string key = reader.GetAttribute("key");
                    string text = reader.GetAttribute("value");
                    if(key != null && text != null) value[key.Trim()] = text.Trim();
                }
            }

            return value;
        }

		public PropertyList()
		{
			Location = null;
			IsNew = true;
			Data = new Dictionary<string, string>();
		}

		/// <summary>
		/// Get returns null for a missing key; setting null removes the key instead of storing it.
		/// </summary>
		public string this[string key]
		{
            get
            {
                string value;
                return Data.TryGetValue(key, out value) ? value : null;
            }
            set
            {
                if(value != null)
                    Data[key] = value;
                else
                    Data.Remove(key);
            }
		}

		public string this[string key, PropertyList defaults]
		{
            get
            {
                string value;
                if(!Data.TryGetValue(key, out value))
                    return defaults == null ? null : defaults[key];
                return value;
            }
            set
            {
                // A value equal to the default is removed, so only overrides are stored: with
                // defaults["Theme"] = "Dark", setting "Dark" deletes the key and reads fall back
                // to the default.
                this[key] = defaults != null && string.Equals(defaults[key], value) ? null : value;
            }
		}

        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartDocument();
            writer.WriteStartElement("properties");
            writer.WriteAttributeString("version", "1.0");
            foreach(KeyValuePair<string, string> pair in Data)
            {
                writer.WriteStartElement("property");
                writer.WriteAttributeString("key", pair.Key);
                writer.WriteAttributeString("value", pair.Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndDocument();
        }

        public void ToFile() { Resource.ToFile(ToXml, Location); }

        public override string ToString() { return Resource.ToString(ToXml); }	}
}
