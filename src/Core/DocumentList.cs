/*
 * Keeps a list of Document objects tied to a file location, loaded from and saved to XML under a
 * "documents" root element. Loading passes Parse to Resource.FromFile, and saving passes ToXml to
 * Resource.ToFile, both using Location. Disposing the list disposes each contained document.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Fenrinix.Core.Utils;

namespace Fenrinix.Core
{
	public class DocumentList : List<Document>, IDisposable
	{
		public string Location;

		public static DocumentList FromFile(string location)
		{
			DocumentList fromFile = (DocumentList)Resource.FromFile(new ResourceParseHandler(Parse), location);
			if (fromFile != null)
			{
				// Location is set only on a successful load, so a later ToFile writes back to the
				// same path.
				fromFile.Location = location;
			}
			return fromFile;
		}

		public static DocumentList FromFileOrNew(string location)
		{
			DocumentList fromFileOrNew = FromFile(location);
			if (fromFileOrNew == null)
			{
				// An unreadable or unparsable file still yields an empty list that remembers the
				// location for a later ToFile.
				fromFileOrNew = new DocumentList();
				fromFileOrNew.Location = location;
			}
			return fromFileOrNew;
		}

		public static DocumentList Parse(XmlReader reader)
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("documents"))
			{
				DocumentList parse = new DocumentList();
				// Reads until the matching end tag or end of input; null results from
				// Document.Parse are skipped.
				while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("documents")))
				{
					Document item;
					item = Document.Parse(reader);
					if (item != null)
					{
						parse.Add(item);
					}
				}
				return parse;
			}
			// Returned when the reader is not on a "documents" start element.
			return null;
		}

		public DocumentList()
		{
			Location = null;
		}

		~DocumentList()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		public Document Find(string str)
		{
			foreach (Document value in this)
			{
				// The first match wins; the comparison is ordinal and case-sensitive, and a null
				// argument matches a null Description.
				if (string.Equals(value.Description, str))
				{
					return value;
				}
			}
			return null;
		}

		public Document[] FindAll(DocumentStyle style)
		{
			List<Document> list = new List<Document>();
			foreach (Document value in this)
			{
				if (value.Style == style)
				{
					list.Add(value);
				}
			}
			return list.ToArray();
		}

		public void ToXml(XmlWriter writer)
		{
			writer.WriteStartDocument(false);
			writer.WriteStartElement("documents");
			foreach (Document value in this)
			{
				value.ToXml(writer);
			}
			writer.WriteEndElement();
		}

		public bool ToFile()
		{
			return Resource.ToFile(new ResourceWriteHandler(ToXml), Location);
		}

		protected void Dispose(bool disposing)
		{
			// The finalizer passes false, so documents are disposed only through an explicit
			// Dispose call.
			if (disposing)
			{
				foreach (Document value in this)
				{
					value.Dispose();
				}
			}
		}
	}
}
