/*
 * Holds an identified, ordered list of Page and Repeater entries and converts it to and from a
 * template XML element. Parse walks the element's children and keeps whatever Page.Parse or
 * Repeater.Parse accept. ToXml writes the same entries back in their stored order.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Fenrinix.Core.Utils {
    public class Template {
        public static Template Parse(XmlReader reader) {
            // Returns null unless the reader sits on a template element; after a non-empty
            // element, the reader ends on the matching template end element or at the end of
            // input.
            if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("template")) {
                List<object> list = new List<object>();

                string id = reader.GetAttribute("id");

                // An empty template element yields its ID with an empty Data array.
                if (!reader.IsEmptyElement) {
                    while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("template"))) {
                        Page page;
                        object data;
                        // Each node is tried as a Page first, then as a Repeater; a node for which
                        // both return null is skipped.
                        if ((page = Page.Parse(reader)) != null) {
                            data = page;
                        }
                        else {
                            Repeater repeater;
                            if((repeater = Repeater.Parse(reader)) != null) {
                                data = repeater;
                            }
                            else {
                                continue;
                            }
                        }

                        list.Add(data);
                    }
                }

                return new Template(id, list.ToArray());
            }

            return null;
        }

        public readonly string ID;
        public readonly object[] Data;

        public Template(string id, object[] data) {
            ID = id;
            Data = data;
        }

        public int Count {
            get { return Data.Length; }
        }

        /// <summary>
        /// Only Page entries are returned, in Data order, each a new object built through the
        /// Page(Page) constructor rather than the stored instance; Count, by contrast, also
        /// includes Repeaters.
        /// </summary>
        public Page[] Pages {
            get {
                List<Page> list = new List<Page>();
                foreach (object obj in Data) {
                    if (obj is Page) {
                        list.Add(new Page((Page)obj));
                    }
                }
                return list.ToArray();
            }
        }

        public void ToXml(XmlWriter writer) {
            writer.WriteStartElement("template");

            // A null ID omits the attribute, which GetAttribute then reads back as null.
            if (ID != null) {
                writer.WriteAttributeString("id", ID);
            }

            // Entries that are neither Repeater nor Page write nothing.
            foreach (object obj in Data) {
                if (obj is Repeater) {
                    ((Repeater)obj).ToXml(writer);
                }
                else if (obj is Page) {
                    ((Page)obj).ToXml(writer);
                }
            }
            
            writer.WriteEndElement();
        }
    }
}
