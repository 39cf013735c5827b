/*
 * Reads an update manifest from XML into read-only objects. WebManifest.Parse, called with the
 * reader on a manifest element, takes the element's attributes. It then walks the child nodes up
 * to the closing manifest tag, passing each one to WebPart.Parse and collecting message elements
 * by language. IsNewer and IsManualUpdate compare the result against WebVersion's current version
 * and revision.
 */
using System;
using System.Collections.Generic;

using System.Xml;

namespace Fenrinix.Core.Net
{
	/// <summary>
	/// This represents a file in the web repository.
	/// </summary>
	public class WebPart
	{
		public readonly string LocalFile;

		public readonly string RemoteFile;

		public readonly long Length;

		public readonly long Timestamp;

		public readonly string Checksum;

		public readonly int Arch;

		/// <summary>
		/// Returns null unless the reader sits on a part element. It reads only attributes and
		/// never advances the reader, so the caller's loop keeps control of the position.
		/// </summary>
		public static WebPart Parse(XmlReader reader)
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("part"))
			{
				long timestamp = 0, length = 0;
				int arch = 0;

				// A missing or non-numeric attribute leaves the value at 0 instead of throwing;
				// for example, timestamp="abc" yields Timestamp 0.
				Int64.TryParse(reader.GetAttribute("timestamp"), out timestamp);
				Int64.TryParse(reader.GetAttribute("length"), out length);
				Int32.TryParse(reader.GetAttribute("arch"), out arch);

				// A missing local or remote attribute makes the constructor throw, and that ends
				// the whole manifest parse.
				return new WebPart(reader.GetAttribute("local"), reader.GetAttribute("remote"), length, timestamp, arch, reader.GetAttribute("checksum"));
			}

			return null;
		}

		public WebPart(string localFile, string remoteFile, long length, long timestamp, int arch, string checksum)
		{
			// Empty paths are rejected just like null ones, while an empty checksum is accepted.
			if (String.IsNullOrEmpty(localFile))
				throw new ArgumentNullException("localFile");

			if (String.IsNullOrEmpty(remoteFile))
				throw new ArgumentNullException("remoteFile");

			if (checksum == null)
				throw new ArgumentNullException("checksum");

			LocalFile = localFile;
			RemoteFile = remoteFile;
			Timestamp = timestamp;
			Length = length;
			Arch = arch;
			Checksum = checksum;
		}

		public bool Validate() {
			return true;
		}
	}

	/// <summary>
	/// This represents a manifest of an update.
	/// </summary>
	public class WebManifest
	{
		public readonly WebVersion Version;

		public readonly long Length;

		public readonly int PartCount;

		public readonly int Revision;

		public readonly string Revlink;

		public readonly WebPart[] Parts;

		public readonly string Checksum;

		public readonly Dictionary<string, string> Messages;

		public static WebManifest Parse(XmlReader reader)
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("manifest"))
			{
				Dictionary<string, string> messages = new Dictionary<string, string>();
				List<WebPart> parts = new List<WebPart>();

				// Int32.Parse throws on an absent or non-numeric major, minor or parts attribute,
				// unlike revision, which falls back to 0.
				int major = Int32.Parse(reader.GetAttribute("major"));
				int minor = Int32.Parse(reader.GetAttribute("minor"));
				int partCount = Int32.Parse(reader.GetAttribute("parts"));
				string checksum = reader.GetAttribute("checksum");
				string revlink = reader.GetAttribute("revlink");

				int revision = 0;
				Int32.TryParse(reader.GetAttribute("revision"), out revision);

				if (!reader.IsEmptyElement)
				{
					while (reader.Read())
					{
						// Stops on the manifest's own end tag and leaves the reader there for the
						// caller.
						if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("manifest"))
							break;

						WebPart part = WebPart.Parse(reader);

						if (part != null)
							parts.Add(part);

						else if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("message"))
						{
							string language = reader.GetAttribute("language");
							string message = reader.GetAttribute("message");

							// A later message for the same language replaces the earlier one.
							if (!String.IsNullOrEmpty(language) && !String.IsNullOrEmpty(message))
								messages[language] = message;
						}
					}
				}

				// PartCount holds the attribute as written and is not compared with the number of
				// parts collected.
				return new WebManifest(new WebVersion(major, minor), revision, revlink, partCount, checksum, parts.ToArray(), messages);
			}

			return null;
		}

		public WebManifest(WebVersion version, int revision, string revlink, int partCount, string checksum, WebPart[] parts, Dictionary<string, string> messages)
		{
			Version = version;
			Revision = revision;
			Revlink = revlink;
			PartCount = partCount;
			Checksum = checksum;
			Parts = parts;
			Messages = messages;
		}

		public bool IsManualUpdate
		{
			// A revision of 0 (absent or unparsable) never counts as manual. For example, revision
			// 5 against a current revision of 3 gives true, and 3 against 3 gives false.
			get { return (Revision > 0 && Revision > Net.WebVersion.CurrentRevision); }
		}

		public bool IsNewer
		{
			get { return (Version > WebVersion.Current); }
		}

		public bool Validate() {
			foreach (WebPart part in Parts) {
				if (!part.Validate()) {
					return false;
				}
			}
			return true;
		}

		public override string ToString()
		{
			return Version.ToString();
		}
	}
}
