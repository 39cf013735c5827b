/*
 * Reads and writes a templateRef XML element whose only data is its id attribute: Parse consumes
 * one such element from a reader on its start tag, and ToXml writes the same element back.
 */
using System;
using System.Xml;

namespace Fenrinix.Core.Utils
{
	public class TemplateRef
	{
        public readonly string ID;

        #region Constructors

        public static TemplateRef Parse(XmlReader reader)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("templateRef"))
            {
                string id = reader.GetAttribute("id");
                // A non-empty element is read through to its closing templateRef tag, so the
                // reader ends past the element and child content is dropped.
                if (!reader.IsEmptyElement)
                {
                    while (reader.Read())
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("templateRef"))
                            break;
                }
                return new TemplateRef(id);
            }
            return null;
        }

        public TemplateRef(string id)
        {
            ID = id;
        }

        #endregion

        #region Serialization

        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("templateRef");
            if (ID != null)
                writer.WriteAttributeString("id", ID);
            writer.WriteEndElement();
        }

        #endregion

    }
}
