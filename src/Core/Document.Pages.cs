using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Fenrinix.Core.Utils;

namespace Fenrinix.Core {
	public partial class Document {
		#region Photos
		/// <summary>
		/// The photo of a location, once the document is open and its copy is cached. A location
		/// from outside is copied in, and shows once the copy has arrived.
		/// </summary>
		public Photo GetPhoto(string location) {
			if(cache == null || location == null)
				return null;
			string resolved = resources.Resolve(location);
			if(!Resource.IsResolved(resolved))
				Include(resolved);
			return cache[resources.Resolve(location)];
		}

		/// <summary>
		/// Called by a photo client as it joins or leaves the document. A location outside the
		/// document is copied into its cache, at once or when the document opens. A cached one
		/// releases the client's representation of the photo.
		/// </summary>
		public void MarkForCleanUp(IPhotoClient client, string location) {
			if(location == null)
				return;
			if(!Resource.IsResolved(location)) {
				if(cache != null)
					Include(location);
				else if(!pending.Contains(location))
					pending.Add(location);
			} else {
				Photo photo = GetPhoto(location);
				if(photo != null)
					photo.Clear(client);
			}
		}

		protected readonly List<string> pending = new List<string>();

		/// <summary>Queues the copy of a location into the cache and records it as a resource.</summary>
		protected void Include(string location) {
			if(File.Exists(location))
				try {
					cache.Resolve(location, resources.List);
					Invalidate(DirtyFlags.Resources);
				} catch(Exception e) {
					Log.Warning(e);
				}
		}

		/// <summary>Cached photos are keyed by their file name, the name the document uses.</summary>
		protected static string OnCacheFormat(string inLocation, string outLocation) {
			return Path.GetFileName(outLocation);
		}

		/// <summary>Repaints the pages that show a photo that has just arrived in the cache.</summary>
		protected void OnCacheChanged(PhotoList sender, string[] files) {
			BeginUpdate();
			Invalidate(DirtyFlags.Resources);
			foreach(Page page in this) {
				Dictionary<string, int> used = new Dictionary<string, int>();
				page.GetResources(used);
				foreach(string key in used.Keys)
					if(files == null || Array.IndexOf(files, key) != -1) {
						page.Invalidate();
						break;
					}
			}
			EndUpdate();
		}
		#endregion

		#region Nested classes
		/// <summary>
		/// An ordered list of pages. Adding a page sets its document, removing one clears it, and
		/// every change is recorded for undo.
		/// </summary>
		public class PageCollection : IEnumerable<Page> {
			protected readonly Document owner;
			protected readonly DirtyFlags flags;
			protected readonly List<Page> data = new List<Page>();

			internal PageCollection(Document owner, DirtyFlags flags) {
				this.owner = owner;
				this.flags = flags;
			}

			public int Count {
				get { return data.Count; }
			}

			public Page this[int index] {
				get { return data[index]; }
			}

			public Page First {
				get { return data.Count > 0 ? data[0] : null; }
			}

			public Page Last {
				get { return data.Count > 0 ? data[data.Count - 1] : null; }
			}

			public int EmptyCount {
				get { return Empty.Length; }
			}

			/// <summary>The pages without content, in order.</summary>
			public Page[] Empty {
				get { return data.FindAll(page => page.IsEmpty).ToArray(); }
			}

			public void Add(Page page) {
				Insert(data.Count, page);
			}

			public void Insert(int index, Page page) {
				data.Insert(index, page);
				page.Document = owner;
				owner.undoManager.Invoke(this, "Remove", page);
				page.OnAddedToDocument(owner);
				owner.Invalidate(flags);
			}

			public bool Remove(Page page) {
				int index = data.IndexOf(page);
				if(index == -1)
					return false;
				RemoveAt(index);
				return true;
			}

			public void RemoveAt(int index) {
				Page page = data[index];
				data.RemoveAt(index);
				owner.undoManager.Invoke(this, "Insert", index, page);
				page.OnRemovedFromDocument(owner);
				page.Document = null;
				owner.Invalidate(flags);
			}

			public bool Contains(Page page) {
				return data.Contains(page);
			}

			public int IndexOf(Page page) {
				return data.IndexOf(page);
			}

			/// <summary>Moves a page of the collection to the index.</summary>
			public void Move(int index, Page page) {
				int from = data.IndexOf(page);
				if(from != -1 && from != index) {
					data.RemoveAt(from);
					data.Insert(index, page);
					owner.undoManager.Invoke(this, "Move", from, page);
					owner.Invalidate(flags);
				}
			}

			public void Swap(Page page1, Page page2) {
				int index1 = data.IndexOf(page1);
				int index2 = data.IndexOf(page2);
				if(index1 != -1 && index2 != -1 && index1 != index2) {
					data[index1] = page2;
					data[index2] = page1;
					owner.undoManager.Invoke(this, "Swap", page1, page2);
					owner.Invalidate(flags);
				}
			}

			public IEnumerator<Page> GetEnumerator() {
				return data.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator() {
				return GetEnumerator();
			}
		}

		/// <summary>The cover pages, at most one of each style.</summary>
		public class SpecialPageCollection : PageCollection {
			internal SpecialPageCollection(Document owner) : base(owner, DirtyFlags.Cover) {
			}

			public Page this[PageStyle style] {
				get { return data.Find(page => page.Style == style); }
			}

			public void AddStyle(PageStyle style) {
				AddStyle(new Page(style));
			}

			/// <summary>Adds the page in place of the page of its style.</summary>
			public void AddStyle(Page page) {
				Page old = this[page.Style];
				if(old != null)
					Remove(old);
				Add(page);
			}

			/// <summary>Adds the missing inner sides of the covers.</summary>
			public void CreateReversePages() {
				if(Count > 0) {
					if(this[PageStyle.FrontCoverReverse] == null)
						Add(new Page(PageStyle.FrontCoverReverse));
					if(this[PageStyle.BackCoverReverse] == null)
						Add(new Page(PageStyle.BackCoverReverse));
				}
			}
		}

		/// <summary>
		/// The photos copied into the document: each cached location ("@" name) with the original
		/// it came from.
		/// </summary>
		public class ResourceCollection {
			protected readonly Document owner;
			internal List<Resource> List = new List<Resource>();
			/// <summary>Use counts of the locations the pages show; rebuilt after any change.</summary>
			internal Dictionary<string, int> Used;

			internal ResourceCollection(Document owner) {
				this.owner = owner;
			}

			public Resource this[string location] {
				get {
					location = Resolve(location);
					return List.Find(resource => String.Equals(resource.Location, location));
				}
			}

			public Resource this[Photo photo] {
				get { return this[photo.FileName]; }
			}

			/// <summary>The cached location of an original, or the location itself.</summary>
			public string Resolve(string location) {
				if(Resource.IsResolved(location))
					return location;
				Resource resource = List.Find(item => String.Equals(item.Original, location));
				return resource != null ? resource.Location : location;
			}

			/// <summary>Whether a page of the document shows the location or its copy.</summary>
			public bool IsIncluded(string location) {
				return GetUsed().ContainsKey(Resolve(location));
			}

			internal Dictionary<string, int> GetUsed() {
				if(Used == null) {
					Dictionary<string, int> used = new Dictionary<string, int>();
					foreach(Page page in owner)
						page.GetResources(used);
					Used = used;
				}
				return Used;
			}

			public void Replace(List<Resource> resources) {
				List = new List<Resource>(resources);
				owner.Invalidate(DirtyFlags.Resources);
			}
		}
		#endregion
	}
}
