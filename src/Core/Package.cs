/*
 * Bundles document files into one gzip-compressed tar archive, and unpacks such an archive into a
 * directory that a Package then refers to. Each document's file becomes an entry named after its
 * metadata part or its file name. Reading extracts first and builds the Package only on success. A
 * directory the package creates itself is flagged temporary and deleted on disposal, and failures
 * are logged and returned as false or null.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Fenrinix.Core;
using Fenrinix.Core.Utils;

using ICSharpCode.SharpZipLib.Tar;

namespace Fenrinix.Core {
	public class Package : IDisposable {
		public const string FileExtension		= "orz";
		public const string FileFilter			= " (*.orz)|*.orz";
		public const DocumentCompression FileCompression
												= DocumentCompression.TarGZip;

		public readonly List<Document>	Documents;
		public readonly bool			IsTemporary;
		// This location refers to the source package that this Package object represents
		public string					Location;

		/// <summary>
		/// Directory the archive was extracted into, whereas Location is the archive file.
		/// </summary>
		protected string				_location;

		/*
		 * Static methods
		 */
		public static bool ToFile(string path, List<Document> documents, DocumentIOEventHandler progressHandler) {
			Dictionary<string, bool> partSet = new Dictionary<string, bool>();
			bool rc = false;
			try {
				using (FileStream ofstream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None)) {
					// OpenOrCreate keeps an existing file's bytes, so it is truncated first to
					// stop old data trailing the new archive.
					ofstream.SetLength(0);
					using (Stream ostream = Document.Reader.GetResourcesOutputStream(FileCompression, ofstream)) {
						TarArchive archive = null;
						try {
							if ((archive = TarArchive.CreateOutputTarArchive(ostream, 20)) != null) {
								archive.SetKeepOldFiles(true);
								Document.IOProgressTracker tracker = null;
								if (progressHandler != null) {
									// Tar progress messages are reported against the combined
									// length of all documents.
									tracker = new Document.IOProgressTracker(null, progressHandler, Document.GetLength(documents));
									archive.ProgressMessageEvent += new ProgressMessageHandler(tracker.OnTarArchiveProgressed);
								}
								foreach (Document document in documents) {
									TarEntry entry	= TarEntry.CreateEntryFromFile(document.Location);
									string name		= ((document.Metadata != null && document.Metadata.Part != null)
													? string.Format("Part.{0}.{1}", document.Metadata.Part, "ord")
													: null);
									// Each part name is used only once. With two documents of part
									// 1, the first becomes Part.1.ord and a second whose file is
									// a.txt becomes a.txt.ord.
									if (name != null) {
										if (!partSet.ContainsKey(name)) {
											partSet[name] = true;
										} else {
											name = null;
										}
									}
									if (name == null) {
										name = Path.GetFileName(document.Location);
										if (!name.EndsWith("ord")) {
											name += ".ord";
										}
									}
									entry.Name	= name;
									archive.WriteEntry(entry, true);
								}
							} else {
								throw new Exception("Couln't create a tar archive object");
							}
						} finally {
							if (archive != null) {
								archive.Close();
							}
						}
					}
					// Reached only after the archive and compressed stream have closed without
					// error.
					rc = true;
				}
			} catch(Exception e) {
				Log.Error(e);
			}
			return rc;
		}

		public static Package FromFile(string src) {
			// Extracts into a fresh directory that this package owns and deletes on disposal.
			return FromFile(src, Resource.CreateDirectory(), true);
		}

		public static Package FromFile(string src, string dst) {
			return FromFile(src, dst, false);
		}

		protected static Package FromFile(string src, string dst, bool isTemporary) {
			Package package = null;
			try {
				using (FileStream fstream = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.None)) {
					using (Stream stream = Document.Reader.GetResourcesInputStream(FileCompression, fstream)) {
						// Otherwise the Package stays null and null is returned.
						if (Document.Reader.Unarchive(stream, dst)) {
							package = new Package(src, dst, isTemporary);
						}
					}
				}
			} catch(Exception e) {
				Log.Error(e);
			}
			return package;
		}

		/*
		 * Constructors, destructor and methods
		 */
		public Package(string src, string dst, bool isTemporary) {
			Documents = new List<Document>();
			Location = src;
			_location = dst;
			IsTemporary = isTemporary;
		}

		~Package() {
			Dispose(false);
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public bool ToFile() {
			return false;
		}

		/*
		 * We want to make sure any temporary resources are cleaned up
		 * in case caller forgets to call Dispose().
		 */
		protected void Dispose(bool disposing) {
			// Runs from Dispose and from the finalizer, which Dispose suppresses so deletion
			// happens once; a caller-supplied directory is never deleted.
			if (IsTemporary) {
				Resource.DeleteDirectory(_location);
			}
		}
	}
}
