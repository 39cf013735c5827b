/*
 * Packages a document change notice as a set of Document.DirtyFlags bits plus an array of dirty
 * rectangles. Each DidChange property tests one bit, so a handler can check which parts of the
 * document need refreshing.
 */
using System;

namespace Fenrinix.Core
{
	public class DocumentEventArgs
	{
		public readonly Document.DirtyFlags Flags;
		public readonly Document.DirtyRect[] DirtyRects;

		/// <summary>
		/// Uses DirtyFlags.All with an empty rectangle array, so RectsDidChange is false for events
		/// built this way.
		/// </summary>
		public DocumentEventArgs() : this(Document.DirtyFlags.All, new Document.DirtyRect[0])
		{
		}

		public DocumentEventArgs(Document.DirtyFlags flags, Document.DirtyRect[] dirtyRects)
		{
			Flags = flags;
			DirtyRects = dirtyRects;
		}

		public bool CalendarDidChange
		{
			get { return ((Flags & Document.DirtyFlags.Calendar) != 0); }
		}

		public bool CoverDidChange
		{
			get { return ((Flags & Document.DirtyFlags.Cover) != 0); }
		}

		public bool LocationDidChange
		{
			get { return ((Flags & Document.DirtyFlags.Location) != 0); }
		}

		public bool MetadataDidChange
		{
			get { return ((Flags & Document.DirtyFlags.Metadata) != 0); }
		}

		public bool StyleDidChange
		{
			get { return ((Flags & Document.DirtyFlags.Style) != 0); }
		}

		public bool PagesDidChange
		{
			get { return ((Flags & Document.DirtyFlags.Pages) != 0); }
		}

		public bool PaperDidChange
		{
			get { return ((Flags & Document.DirtyFlags.Paper) != 0); }
		}

		/// <summary>
		/// Reads the array length rather than a flag, so DirtyRects must not be null or this
		/// throws.
		/// </summary>
		public bool RectsDidChange
		{
			get { return (DirtyRects.Length > 0); }
		}

		public bool ResourcesDidChange
		{
			get { return ((Flags & Document.DirtyFlags.Resources) != 0); }
		}

		public bool VersionDidChange
		{
			get { return ((Flags & Document.DirtyFlags.Version) != 0); }
		}
	}
}
