using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Fenrinix.Core.Utils;

namespace Fenrinix.Core {
	/// <summary>
	/// A photobook, calendar, postcard or poster: its pages and covers, paper, calendar and the
	/// photos it uses. Changes are gathered between BeginUpdate and EndUpdate and reported once
	/// through Changed.
	/// </summary>
	public partial class Document : IDisposable, IEnumerable<Page> {
		[Flags]
		public enum DirtyFlags {
			None = 0, Resources = 1, Calendar = 2, Paper = 4, Version = 8, Style = 16, Pages = 32, Metadata = 64, Location = 128, Cover = 256,
			All = Resources | Calendar | Paper | Version | Style | Pages | Metadata | Location | Cover
		}

		public static readonly Random Random = new Random();
		public static IDocumentSynchronizationContext SynchronizationContext { get; set; }
		public static event DocumentSynchronizedHandler Synchronized;

		public event DocumentEventHandler Changed;

		protected readonly DocumentStyle style;
		protected readonly PageCollection pages;
		protected readonly SpecialPageCollection specialPages;
		protected readonly ResourceCollection resources;
		protected readonly UndoManager undoManager;
		protected Calendar calendar;
		protected Paper paper;
		protected DocumentCover cover;
		protected PageTextStyle title;
		protected Metadata metadata;
		protected string description;
		protected string location;
		protected string site;
		protected PointF coverOffset;
		protected DocumentCompression compression;
		protected PhotoCache cache;
		protected bool dirty;
		// The validation stored in the file, reported until the document is opened.
		protected DocumentValidationResult? validation;

		protected int updateLevel;
		protected DirtyFlags dirtyFlags;
		protected readonly List<DirtyRect> dirtyRects = new List<DirtyRect>();

		#region Constructors
		/// <summary>
		/// A new, unsaved document. Photobooks get a photo cover; every other style gets a plain one,
		/// so its pages show their trim guides. Each style starts on its usual paper.
		/// </summary>
		public Document(DocumentStyle style) {
			this.style = style;
			pages = new PageCollection(this, DirtyFlags.Pages);
			specialPages = new SpecialPageCollection(this);
			resources = new ResourceCollection(this);
			undoManager = new UndoManager();
			undoManager.Ungrouped += OnUndoManagerUngrouped;
			calendar = new Calendar();
			calendar.Document = this;
			cover = (style == DocumentStyle.Photobook ? DocumentCover.Photo : DocumentCover.Plain);
			compression = DocumentCompression.TarGZip;
			dirty = true;
			switch(style) {
				case DocumentStyle.Photocalendar: paper = Paper.Cal[0]; break;
				case DocumentStyle.Postcard: paper = Paper.K2; break;
				case DocumentStyle.Poster: paper = Paper.A4; break;
				case DocumentStyle.PosterPaper:
				case DocumentStyle.PosterKapa5:
				case DocumentStyle.PosterKapa10: paper = Paper.PostersPaper[0]; break;
				case DocumentStyle.PosterCanvas: paper = Paper.PostersCanvas[0]; break;
				default: paper = Paper.Default; break;
			}
		}

		/// <summary>
		/// A new, unsaved copy of a template: pages, covers, calendar and photos are copied, the
		/// location and metadata are not.
		/// </summary>
		public Document(Document template) : this(template.style) {
			paper = template.paper;
			cover = template.cover;
			title = template.title;
			description = template.description;
			calendar = new Calendar(template.calendar);
			calendar.Document = this;
			resources.Replace(template.resources.List);
			undoManager.Enabled = false;
			foreach(Page page in template.specialPages)
				specialPages.Add(new Page(page));
			foreach(Page page in template.pages)
				pages.Add(new Page(page));
			undoManager.Enabled = true;
		}
		#endregion

		#region Properties
		public AttributeCollection Attributes {
			get { return new AttributeCollection(this); }
		}

		public PhotoCache Cache {
			get { return cache; }
		}

		public Calendar Calendar {
			get { return calendar; }
		}

		public DocumentCompression Compression {
			get { return compression; }
		}

		public DocumentCover Cover {
			get { return cover; }
			set {
				if(cover != value) {
					undoManager.Invoke(this, "set_Cover", cover);
					cover = value;
					Invalidate(DirtyFlags.Cover);
				}
			}
		}

		/// <summary>Shift applied while the cover title is painted.</summary>
		public PointF CoverOffset {
			get { return coverOffset; }
			set { coverOffset = value; }
		}

		/// <summary>Photo covers are photo, Kapa and Folio are hard, anything else is soft.</summary>
		public DocumentCoverType CoverType {
			get {
				if((cover & DocumentCover.Photo) != 0)
					return DocumentCoverType.Photo;
				if((cover & (DocumentCover.Kapa | DocumentCover.Folio)) != 0)
					return DocumentCoverType.Hard;
				return DocumentCoverType.Soft;
			}
		}

		public string Description {
			get { return description; }
		}

		public bool Exists {
			get { return !String.IsNullOrEmpty(location) && File.Exists(location); }
		}

		public Page FrontCover {
			get { return specialPages[PageStyle.FrontCover]; }
			set { specialPages.AddStyle(value); }
		}

		/// <summary>True when no page holds a non-empty graphic.</summary>
		public bool IsBlank {
			get {
				foreach(Page page in this)
					if(!page.IsEmpty)
						return false;
				return true;
			}
		}

		/// <summary>True for a new document and after any recorded change since the last save.</summary>
		public bool IsDirty {
			get { return dirty; }
		}

		/// <summary>The first six postcard formats (K1 to K6) are folded cards.</summary>
		public bool IsFolded {
			get {
				return style == DocumentStyle.Postcard
					&& Array.IndexOf(new Paper[] { Paper.K1, Paper.K2, Paper.K3, Paper.K4, Paper.K5, Paper.K6 }, paper) != -1;
			}
		}

		public string Location {
			get { return location; }
			set {
				if(!String.Equals(location, value)) {
					location = value;
					Invalidate(DirtyFlags.Location);
				}
			}
		}

		public Metadata Metadata {
			get { return metadata; }
			set {
				metadata = value;
				Invalidate(DirtyFlags.Metadata);
			}
		}

		public PageCollection Pages {
			get { return pages; }
		}

		public SpecialPageCollection SpecialPages {
			get { return specialPages; }
		}

		public Paper Paper {
			get { return paper; }
			set {
				if(value != null && !value.Equals(paper)) {
					undoManager.Invoke(this, "set_Paper", paper);
					paper = value;
					Invalidate(DirtyFlags.Paper);
				}
			}
		}

		public ResourceCollection Resources {
			get { return resources; }
		}

		public string Site {
			get { return site; }
			set { site = value; }
		}

		public DocumentStyle Style {
			get { return style; }
		}

		/// <summary>The text on the spine of a photo cover, or null.</summary>
		public PageTextStyle Title {
			get { return title; }
		}

		/// <summary>A detached text field whose edits become the title.</summary>
		public TextField TitleEditor {
			get { return new TitleField(this); }
		}

		public UndoManager UndoManager {
			get { return undoManager; }
		}

		/// <summary>
		/// Every page's own result, plus BlankPhotos and BlankTexts for editable empty fields on
		/// pages that are not blank themselves.
		/// </summary>
		public DocumentValidationResult ValidationResult {
			get {
				if(cache == null && validation.HasValue)
					return validation.Value;
				DocumentValidationResult result = DocumentValidationResult.OK;
				foreach(Page page in this) {
					DocumentValidationResult pageResult = page.ValidationResult;
					result |= pageResult;
					if((pageResult & DocumentValidationResult.BlankPages) == 0)
						foreach(Graphic graphic in page.Graphics)
							if(graphic.IsEmpty && Graphic.TestEditable(graphic)) {
								if(graphic is ImageField)
									result |= DocumentValidationResult.BlankPhotos;
								else if(graphic is TextField)
									result |= DocumentValidationResult.BlankTexts;
							}
				}
				return result;
			}
		}
		#endregion

		#region Change tracking
		/// <summary>What BeginUpdate opens, EndUpdate closes as one undo step.</summary>
		public void BeginUpdate() {
			updateLevel++;
			undoManager.Group();
		}

		public void EndUpdate() {
			if(updateLevel > 0) {
				undoManager.Ungroup();
				if(--updateLevel == 0)
					OnChanged();
			}
		}

		public void Invalidate(DirtyFlags flags) {
			dirtyFlags |= flags;
			resources.Used = null;
			if(updateLevel == 0)
				OnChanged();
		}

		public void Invalidate(DirtyRect rect) {
			dirtyRects.Add(rect);
			if(updateLevel == 0)
				OnChanged();
		}

		/// <summary>Raises Synchronized, on the synchronization context's thread when it has one.</summary>
		public void Synchronize() {
			DocumentSynchronizedHandler handler = Synchronized;
			if(handler != null) {
				IDocumentSynchronizationContext context = SynchronizationContext;
				if(context != null && context.InvokeRequired)
					context.BeginInvoke(handler, new object[] { this });
				else
					handler(this);
			}
		}

		protected void OnChanged() {
			if(dirtyFlags != DirtyFlags.None || dirtyRects.Count > 0) {
				DocumentEventArgs e = new DocumentEventArgs(dirtyFlags, dirtyRects.ToArray());
				dirtyFlags = DirtyFlags.None;
				dirtyRects.Clear();
				if(Changed != null)
					Changed(this, e);
			}
		}

		protected void SetDirty(bool value) {
			if(dirty != value) {
				dirty = value;
				Invalidate(DirtyFlags.Version);
			}
		}

		/// <summary>Every recorded step, undo and redo included, changes the document.</summary>
		protected void OnUndoManagerUngrouped(UndoManager manager) {
			SetDirty(true);
		}
		#endregion

		#region Undo
		// The replay is gathered as one change but opens no undo group: a group closed after the
		// replay would land in the undo list, and UndoManager records the replay as a step itself.
		public void Undo() {
			updateLevel++;
			undoManager.Undo();
			if(--updateLevel == 0)
				OnChanged();
		}

		public void Redo() {
			updateLevel++;
			undoManager.Redo();
			if(--updateLevel == 0)
				OnChanged();
		}

		public void ClearUndo() {
			undoManager.Clear();
		}
		#endregion

		#region Methods
		public CalendarField[] FindCalendarFields() {
			List<CalendarField> list = new List<CalendarField>();
			foreach(Page page in this)
				page.FindCalendarFields(list, null);
			return list.ToArray();
		}

		public ImageField[] FindImageFields() {
			List<ImageField> list = new List<ImageField>();
			foreach(Page page in this)
				list.AddRange(page.FindImageFields(true));
			return list.ToArray();
		}

		public TextField[] FindTextFields() {
			List<TextField> list = new List<TextField>();
			foreach(Page page in this)
				list.AddRange(page.FindTextFields(true));
			return list.ToArray();
		}

		/// <summary>Position of the page in the document's page order, or -1.</summary>
		public int IndexOfPage(Page page) {
			int index = 0;
			foreach(Page item in this) {
				if(ReferenceEquals(item, page))
					return index;
				index++;
			}
			return -1;
		}

		/// <summary>Reformats every page from the current paper to the given one, then takes it.</summary>
		public void TransformDoc(DocumentReformatStyle style, Paper paper) {
			BeginUpdate();
			foreach(Page page in this)
				page.TransformDoc(this.paper.Size, paper.Size, style);
			Paper = paper;
			EndUpdate();
		}

		/// <summary>The regular pages, then the covers.</summary>
		public IEnumerator<Page> GetEnumerator() {
			foreach(Page page in pages)
				yield return page;
			foreach(Page page in specialPages)
				yield return page;
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
		#endregion

		#region Nested classes
		public class DirtyRect {
			public readonly Page Page;
			public readonly Graphic Graphic;
			public readonly RectangleF Data;
			public readonly RectangleF PageBounds;

			public DirtyRect(Page page, Graphic graphic, RectangleF data) {
				Page = page;
				Graphic = graphic;
				Data = data;
				PageBounds = (page != null ? page.Bounds : RectangleF.Empty);
			}
		}

		/// <summary>What the basket shows of a document, taken when it is read.</summary>
		public class AttributeCollection {
			public string Location { get; }
			public string Name { get; }
			public int PageCount { get; }
			public Paper Paper { get; }
			public DocumentCover Cover { get; }
			public DocumentStyle Style { get; }
			public DocumentValidationResult ValidationResult { get; }

			/// <summary>A file that could not be read: only its location and name are known.</summary>
			public AttributeCollection(string location) {
				Location = location;
				Name = Path.GetFileNameWithoutExtension(location);
				Style = DocumentStyle.Undefined;
			}

			/// <summary>A gift card, named "GC" and its amount.</summary>
			public AttributeCollection(int amount) : this(String.Format("GC{0}", amount)) {
			}

			internal AttributeCollection(Document document) : this(document.Location) {
				PageCount = document.Pages.Count;
				Paper = document.Paper;
				Cover = document.Cover;
				Style = document.Style;
				ValidationResult = document.ValidationResult;
			}
		}

		/// <summary>
		/// Edits the cover title like a text field on a page of its own. Its changes go to the
		/// document title, which records them for undo.
		/// </summary>
		protected class TitleField : TextField {
			public readonly Document Owner;

			public TitleField(Document owner) {
				Owner = owner;
				PageTextStyle title = owner.title;
				if(title != null) {
					alignment = title.Alignment;
					color = title.Color;
					text = title.Text;
					title.Font.CopyTo(Font);
					Knob.Format(alignment, format);
				}
				Page = new Page(PageStyle.Regular);
				Page.Document = owner;
			}

			public override UndoManager UndoManager {
				get { return null; }
			}

			public override object Clone() {
				return new TitleField(Owner);
			}

			/// <summary>Sets the title; the previous one is recorded for undo.</summary>
			public void Restore(PageTextStyle title) {
				if(!Equals(Owner.title, title)) {
					Owner.undoManager.Invoke(this, "Restore", Owner.title);
					Owner.title = title;
					Owner.Invalidate(DirtyFlags.Cover);
				}
			}

			/// <summary>Nothing is copied back while the field is being built.</summary>
			public override void Invalidate(DirtyFlags flags) {
				if(Document != null)
					Restore(String.IsNullOrEmpty(text) ? null : new PageTextStyle(alignment, color, new GraphicFont(Font), text, false, false, null));
			}

			public override void Invalidate(RectangleF dirtyRect) {
				Invalidate(DirtyFlags.Cover);
			}
		}
		#endregion
	}
}
