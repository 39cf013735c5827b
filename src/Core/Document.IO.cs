using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using Fenrinix.Core.Utils;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;

namespace Fenrinix.Core {
	/// <remarks>
	/// A document file (.ord) is a tar archive, gzipped for TarGZip: first the entry
	/// "document.xml" holding the document element, then one entry per photo the pages show, named
	/// by its cached location ("@" name). The document element carries style, cover, paper,
	/// validation, description and site, and holds metadata, title, calendar, resources and the
	/// pages, covers included, in the form their own classes write.
	/// </remarks>
	public partial class Document {
		protected const string XmlEntry = "document.xml";

		#region Reading
		/// <summary>Reads the document element of a file, without its photos; null if that fails.</summary>
		public static Document FromFile(string location) {
			try {
				using(FileStream stream = new FileStream(location, FileMode.Open, FileAccess.Read, FileShare.Read)) {
					DocumentCompression compression = GetCompression(stream);
					TarInputStream tar = new TarInputStream(Reader.GetResourcesInputStream(compression, stream), Encoding.UTF8);
					for(TarEntry entry = tar.GetNextEntry(); entry != null; entry = tar.GetNextEntry())
						if(entry.Name.Equals(XmlEntry)) {
							Document document = Resource.FromFile(new ResourceParseHandler(Parse), tar) as Document;
							if(document != null) {
								document.location = location;
								document.compression = compression;
							}
							return document;
						}
				}
			} catch(Exception e) {
				Log.Warning(e);
			}
			return null;
		}

		/// <summary>Returns null unless the reader is on a document element, which it reads through.</summary>
		public static Document Parse(XmlReader reader) {
			if(reader.NodeType != XmlNodeType.Element || !reader.Name.Equals("document"))
				return null;
			DocumentStyle style = DocumentStyle.Undefined;
			try {
				style = (DocumentStyle)Enum.Parse(typeof(DocumentStyle), reader.GetAttribute("style"));
			} catch(Exception) {
			}
			Document document = new Document(style);
			try {
				document.cover = (DocumentCover)Enum.Parse(typeof(DocumentCover), reader.GetAttribute("cover"));
			} catch(Exception) {
			}
			try {
				document.validation = (DocumentValidationResult)Enum.Parse(typeof(DocumentValidationResult), reader.GetAttribute("validation"));
			} catch(Exception) {
			}
			Paper paper = Paper.Parse(reader.GetAttribute("paper"));
			Paper size = Paper.Parse(reader.GetAttribute("size"));
			if(paper != null)
				document.paper = (size != null ? FindPaper(paper.Code, size.Size) : null) ?? paper;
			document.description = reader.GetAttribute("description");
			document.site = reader.GetAttribute("site");
			document.undoManager.Enabled = false;
			if(!reader.IsEmptyElement) {
				while(reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("document"))) {
					Page page;
					Calendar calendar;
					Metadata metadata;
					Resource resource;
					PageTextStyle title;
					if((page = Page.Parse(reader)) != null) {
						if(page.IsCover || page.Style == PageStyle.PhotoCover)
							document.specialPages.Add(page);
						else
							document.pages.Add(page);
					} else if((calendar = Calendar.Parse(reader)) != null) {
						document.calendar = calendar;
						calendar.Document = document;
					} else if((metadata = Metadata.Parse(reader)) != null)
						document.metadata = metadata;
					else if((resource = Resource.Parse(reader)) != null)
						document.resources.List.Add(resource);
					else if((title = PageTextStyle.Parse(reader, "title")) != null)
						document.title = title;
				}
			}
			document.undoManager.Enabled = true;
			document.dirty = false;
			return document;
		}

		public bool Open() {
			return Open(null, null);
		}

		public bool Open(PhotoCache cache) {
			return Open(cache, null);
		}

		/// <summary>
		/// Gives the document its photos: the cache (a new one when null) takes the photos of the
		/// file, if there is one, and copies of the photos added before. Opening twice does nothing.
		/// </summary>
		public bool Open(PhotoCache cache, DocumentIOEventHandler handler) {
			if(this.cache != null)
				return true;
			try {
				this.cache = (cache != null ? cache : new PhotoCache());
				this.cache.Format = OnCacheFormat;
				this.cache.Reformat();
				if(Exists) {
					using(FileStream stream = new FileStream(location, FileMode.Open, FileAccess.Read, FileShare.Read)) {
						DocumentCompression compression = GetCompression(stream);
						long length = GetDataLength(stream, compression);
						TarArchive archive = TarArchive.CreateInputTarArchive(Reader.GetResourcesInputStream(compression, stream), Encoding.UTF8);
						if(handler != null)
							archive.ProgressMessageEvent += new IOProgressTracker(this, handler, length).OnTarArchiveProgressed;
						archive.ExtractContents(this.cache.Location);
						archive.Close();
					}
					File.Delete(Path.Combine(this.cache.Location, XmlEntry));
					foreach(string file in Directory.GetFiles(this.cache.Location))
						this.cache.OnResourceManagerChanged(file, file, true);
				}
				this.cache.Changed += OnCacheChanged;
				foreach(string item in pending)
					Include(item);
				pending.Clear();
				validation = null;
				return true;
			} catch(Exception e) {
				Log.Error(e);
				Close();
				return false;
			}
		}
		#endregion

		#region Writing
		public void ToXml(XmlWriter writer) {
			writer.WriteStartElement("document");
			writer.WriteAttributeString("style", style.ToString());
			writer.WriteAttributeString("cover", cover.ToString());
			writer.WriteAttributeString("paper", paper.ToString());
			// Some codes name two sizes, so a coded paper also keeps its size.
			if(paper.Code != null)
				writer.WriteAttributeString("size", String.Format("{0},{1}", paper.Width, paper.Height));
			writer.WriteAttributeString("validation", ValidationResult.ToString());
			if(description != null)
				writer.WriteAttributeString("description", description);
			if(site != null)
				writer.WriteAttributeString("site", site);
			if(metadata != null)
				metadata.ToXml(writer);
			if(title != null) {
				Page photoCover = specialPages[PageStyle.PhotoCover];
				Rectangle backCover, frontCover, textArea = Rectangle.Empty;
				if(photoCover != null)
					Page.GetCoverLayout(photoCover.Bounds, Margin.PhotoCover, out backCover, out frontCover, out textArea);
				title.ToXml(writer, "title", true, textArea);
			}
			calendar.ToXml(writer);
			foreach(Resource resource in resources.List)
				if(resources.IsIncluded(resource.Location))
					resource.ToXml(writer);
			foreach(Page page in this)
				page.ToXml(writer);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the document and the photos it shows to its location, through a file beside it
		/// that replaces the old one only when complete. Opens the document first if needed.
		/// </summary>
		public bool ToFile(DocumentCompression compression, DocumentIOEventHandler handler) {
			if(String.IsNullOrEmpty(location) || (cache == null && !Open()))
				return false;
			try {
				foreach(string key in resources.GetUsed().Keys)
					if(!Resource.IsResolved(key))
						Include(key);
				cache.BlockUntilDone();
				string xml = Path.Combine(cache.Location, XmlEntry);
				if(!Resource.ToFile(new ResourceWriteHandler(WriteXml), xml))
					return false;
				List<string> files = new List<string>();
				files.Add(xml);
				long length = new FileInfo(xml).Length;
				foreach(Resource resource in resources.List) {
					string file = Path.Combine(cache.Location, resource.Location);
					if(resources.IsIncluded(resource.Location) && File.Exists(file)) {
						files.Add(file);
						length += new FileInfo(file).Length;
					}
				}
				string temp = location + "~";
				using(FileStream stream = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None)) {
					TarArchive archive = TarArchive.CreateOutputTarArchive(Reader.GetResourcesOutputStream(compression, stream), TarBuffer.DefaultBlockFactor, Encoding.UTF8);
					if(handler != null)
						archive.ProgressMessageEvent += new IOProgressTracker(this, handler, length).OnTarArchiveProgressed;
					foreach(string file in files) {
						TarEntry entry = TarEntry.CreateEntryFromFile(file);
						entry.Name = Path.GetFileName(file);
						archive.WriteEntry(entry, false);
					}
					archive.Close();
				}
				File.Delete(xml);
				Item.Replace(temp, location, null);
				this.compression = compression;
				SetDirty(false);
				return true;
			} catch(Exception e) {
				Log.Error(e);
				return false;
			}
		}

		protected void WriteXml(XmlWriter writer) {
			writer.WriteStartDocument();
			ToXml(writer);
			writer.WriteEndDocument();
		}
		#endregion

		#region Life cycle
		/// <summary>Releases the photos; the temporary cache goes with them.</summary>
		public void Close() {
			if(cache != null) {
				cache.Changed -= OnCacheChanged;
				cache.Dispose();
				cache = null;
			}
		}

		/// <summary>Closes the document and deletes its file.</summary>
		public void Delete() {
			Close();
			try {
				if(Exists)
					File.Delete(location);
			} catch(Exception e) {
				Log.Error(e);
			}
		}

		public void Dispose() {
			Close();
			Changed = null;
		}
		#endregion

		#region Helpers
		/// <summary>The summed file lengths of the documents.</summary>
		public static long GetLength(List<Document> documents) {
			long length = 0;
			foreach(Document document in documents)
				if(document.Exists)
					length += new FileInfo(document.Location).Length;
			return length;
		}

		/// <summary>Gzip data starts with 1F 8B; the stream is rewound.</summary>
		protected static DocumentCompression GetCompression(Stream stream) {
			int b1 = stream.ReadByte();
			int b2 = stream.ReadByte();
			stream.Position = 0;
			return (b1 == 0x1F && b2 == 0x8B) ? DocumentCompression.TarGZip : DocumentCompression.None;
		}

		/// <summary>The length of the tar data; gzip keeps it in its last four bytes.</summary>
		protected static long GetDataLength(Stream stream, DocumentCompression compression) {
			if(compression != DocumentCompression.TarGZip)
				return stream.Length;
			byte[] size = new byte[4];
			stream.Seek(-4, SeekOrigin.End);
			stream.Read(size, 0, 4);
			stream.Position = 0;
			return BitConverter.ToUInt32(size, 0);
		}

		/// <summary>The listed paper with both the code and the size, or null.</summary>
		protected static Paper FindPaper(string code, Size size) {
			foreach(Paper[] list in new Paper[][] { Paper.List, Paper.Cal, Paper.Postcards, Paper.Posters, Paper.PostersPaper, Paper.PostersCanvas })
				foreach(Paper paper in list)
					if(String.Equals(paper.Code, code) && paper.Size == size)
						return paper;
			return null;
		}
		#endregion

		#region Nested classes
		/// <summary>Reports tar progress as bytes of the entries passed against a total length.</summary>
		public class IOProgressTracker {
			protected readonly Document document;
			protected readonly DocumentIOEventHandler handler;
			protected readonly long length;
			protected long index;

			public IOProgressTracker(Document document, DocumentIOEventHandler handler, long length) {
				this.document = document;
				this.handler = handler;
				this.length = length;
			}

			/// <summary>Raised as each entry starts, so the entries before it are done.</summary>
			public void OnTarArchiveProgressed(TarArchive archive, TarEntry entry, string message) {
				handler(document, Math.Min(index, length), length);
				index += entry.Size;
			}
		}

		/// <summary>The streams of document files and packages.</summary>
		public static class Reader {
			public static Stream GetResourcesOutputStream(DocumentCompression compression, Stream stream) {
				return compression == DocumentCompression.TarGZip ? new GZipOutputStream(stream) : stream;
			}

			public static Stream GetResourcesInputStream(DocumentCompression compression, Stream stream) {
				return compression == DocumentCompression.TarGZip ? new GZipInputStream(stream) : stream;
			}

			/// <summary>Extracts a tar stream into the folder.</summary>
			public static bool Unarchive(Stream stream, string destination) {
				TarArchive archive = TarArchive.CreateInputTarArchive(stream, Encoding.UTF8);
				archive.ExtractContents(destination);
				archive.Close();
				return true;
			}
		}
		#endregion
	}
}
