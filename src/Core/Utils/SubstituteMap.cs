using System;
using System.Xml;
using System.Collections.Generic;

namespace Fenrinix.Core.Utils
{
   /// <summary>
   /// Substitute map.
   /// </summary>
   public class SubstituteMap : Dictionary<int, string>
   {
      /// <summary>
      /// Parses XmlReader that reads the substitute map from
      /// an XML file.
      /// </summary>
      /// <param name="reader">
      /// Source reader.
      /// </param>
      /// <returns>
      /// Substitute map.
      /// </returns>
      public static SubstituteMap Parse(XmlReader reader)
      {
         // The reader must already be on the smap start element; anything else returns null
         // without reading.
         if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("smap"))
         {
            SubstituteMap res = new SubstituteMap();
            // An empty smap element yields an empty map.
            if (!reader.IsEmptyElement)
            {
               while (reader.Read())
               {
                  if (reader.NodeType == XmlNodeType.EndElement &&
                      reader.Name.Equals("smap"))
                  {
                     // Parsing stops at the closing smap tag, or at the end of input if none
                     // comes.
                     break;
                  }
                  if (reader.NodeType == XmlNodeType.Element &&
                      reader.Name.Equals("value"))
                  {
                     // A value element with no text stays null and is not added; a repeated id
                     // overwrites the earlier entry.
                     string value = null;
                     int key = 0;
                     // A missing or non-numeric id leaves the key at 0.
                     int.TryParse(reader.GetAttribute("id"), out key);
                     // Value:
                     if (!reader.IsEmptyElement)
                     {
                        while (reader.Read())
                        {
                           if (reader.NodeType == XmlNodeType.EndElement &&
                               reader.Name.Equals("value"))
                           {
                              break;
                           }
                           // If a value holds several text nodes, only the last is kept, trimmed;
                           // nested elements are passed over.
                           if (reader.NodeType == XmlNodeType.Text)
                           {
                              value = reader.Value.Trim();
                           }
                        }
                     }
                     // Applies a new substitute value:
                     if (value != null)
                        res[key] = value;
                  }
               }
            }
            return res;
         }
         return null;
      }

      /// <summary>
      /// Returns the value with the corresponding key.
      /// </summary>
      /// <param name="key">Key</param>
      /// <returns>The corresponding value.</returns>
      public string GetValue(int key)
      {
         string value;
         // Returns null for a missing key.
         if (!TryGetValue(key, out value))
            return null;
         return value;
      }

      /// <summary>
      /// Writes a substitute map section to the specified output stream.
      /// </summary>
      /// <param name="writer">An output stream.</param>
      public void ToXml(XmlWriter writer)
      {
         writer.WriteStartElement("smap");
         foreach (KeyValuePair<int, string> item in this)
         {
            // Null values are not written. Text is written escaped, and surrounding whitespace is
            // lost when read back because Parse trims it.
            if (item.Value != null)
            {
               writer.WriteStartElement("value");
               writer.WriteAttributeString("id", item.Key.ToString());
               writer.WriteValue(item.Value);
               writer.WriteEndElement();
            }
         }
         writer.WriteEndElement();
      }
   }
}
