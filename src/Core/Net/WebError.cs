/*
 * Represents an error element, read from XML, that carries an id attribute; instances compare and
 * hash by that id alone.
 */
using System;
using System.Xml;

namespace Fenrinix.Core.Net
{
    public class WebError
    {
        public string ID;

        /// <summary>
        /// Looks only at the reader's current node and does not advance it. Any other node gives
        /// null, and an error element without an id attribute makes the constructor throw.
        /// </summary>
        public static WebError Parse(XmlReader reader)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("error"))
                return new WebError(reader.GetAttribute("id"));

            return null;
        }

        public WebError(string id)
        {
            if (id == null) throw new ArgumentNullException("id");

            ID = id;
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as WebError);
        }

        public bool Equals(WebError error)
        {
            if (error == null) return false;
            if (error == this) return true;

            return String.Equals(ID, error.ID);
        }

        public override string ToString()
        {
            return string.Format("ERROR {0}", ID);
        }
    }
}
