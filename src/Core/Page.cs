/*
 * Models one page of a document: its graphics, style, background, spread, page-number style and a
 * link to the owning document. Most properties and methods fall back to defaults or do nothing
 * while the page is detached, that is, while document is null. When attached, each change
 * registers undo, is wrapped in the document's BeginUpdate/EndUpdate and invalidates a dirty
 * rectangle. Background and Spread changes on a front or back cover are copied onto the matching
 * reverse special page. Paint draws the layers in a fixed order, and ToXml/Parse round-trip the
 * page. The nested GraphicCollection keeps each graphic's Page back-reference in step with the
 * list that holds it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Fenrinix.Core.Utils;
using System.Xml.Serialization;

namespace Fenrinix.Core {
	/// <summary>
	/// Страница документа
	/// </summary>
	public class Page : Item, IEnumerable, IPhotoClient {
		/// <summary>
		/// Created in the constructor with this page as owner, so every graphic added through it
		/// gets Page set to this page; enumerating the page enumerates this collection.
		/// </summary>
		public readonly GraphicCollection Graphics;
		public readonly PageStyle Style;
		/// <summary>
		/// Raw stored value; the Background property may replace it with a copy whose location has
		/// been resolved through the document's resources.
		/// </summary>
		protected Background background;
		/// <summary>
		/// Passed to DrawPhoto when a bitmap background is painted; the reverse cover and the
		/// second page of an inserted sheet receive the flipped value.
		/// </summary>
		protected PageSpreadStyle spread;
		/// <summary>
		/// Set only through the Document property; null means detached, and most members then
		/// return defaults or skip invalidation.
		/// </summary>
		protected Document document;
		protected PageNumberStyle number;

		#region Статические методы
		/// <summary>
		/// Same layout as the full overload, using the page's own Bounds and Margin and dropping
		/// the text area.
		/// </summary>
		public static void GetCoverLayout(Page page, out Rectangle backCover, out Rectangle frontCover) {
			Rectangle textArea;
			GetCoverLayout(page.Bounds, page.Margin, out backCover, out frontCover, out textArea);
		}

		/// <summary>
		/// Splits the width into two equal covers with a 24-unit spine between them, and places the
		/// title area inside the spine, inset 3 units on each side. Example: bounds 0,0,1024x500
		/// with Outer 40 and Top/Bottom 10 give backCover (20,10,480,480), frontCover X =
		/// 1024-480-20 = 524, and textArea X = 503 with width 524-20-480-6 = 18. Integer division
		/// truncates odd widths.
		/// </summary>
		public static void GetCoverLayout(RectangleF bounds, Fenrinix.Core.Utils.Margin margin, out Rectangle backCover, out Rectangle frontCover, out Rectangle textArea) {
			Rectangle bounds2 = Rectangle.Round(bounds);
			backCover = new Rectangle(
				bounds2.X + margin.Outer / 2,
				bounds2.Y + margin.Top,
				(bounds2.Width - margin.Outer - 24) / 2,
				bounds2.Height - margin.Top - margin.Bottom
				);
			frontCover = new Rectangle(
				bounds2.X + bounds2.Width - backCover.Width - margin.Outer / 2,
				backCover.Y,
				backCover.Width,
				backCover.Height
				);
			textArea = new Rectangle(
				backCover.X + backCover.Width + 3,
				backCover.Y,
				frontCover.X - backCover.X - backCover.Width - 6,
				backCover.Height
				);
		}

		/// <summary>
		/// Only LeftToRight and RightToLeft are swapped; any other value, None included, comes back
		/// unchanged.
		/// </summary>
		public static PageSpreadStyle FlipSpreadStyle(PageSpreadStyle spread) {
			if(spread == PageSpreadStyle.LeftToRight)
				return PageSpreadStyle.RightToLeft;
			if(spread == PageSpreadStyle.RightToLeft)
				return PageSpreadStyle.LeftToRight;
			return spread;
		}

		/// <summary>
		/// Builds a new style rather than changing the argument: the alignment goes through
		/// Knob.Flip, color, font and format are copied, and the last constructor argument is null.
		/// A null input gives null.
		/// </summary>
		public static PageNumberStyle FlipNumberStyle(PageNumberStyle numberStyle) {
			if(numberStyle == null)
				return null;
			return new PageNumberStyle(
				Knob.Flip(numberStyle.Alignment, true, false),
				numberStyle.Color,
				numberStyle.Font,
				numberStyle.Format,
				null
				);
		}

		/// <summary>
		/// Получйте ссылку на первую страницу со стилем PageStyle.Regular в коллекции
		/// страниц документа.
		/// </summary>
		/// <returns>Ссылка либо null, если такой страницы нет.</returns>
		public static Page FindRegular(Page[] pages) {
			// A null array or an array without a Regular page gives null; null entries are
			// skipped.
			if(pages != null)
				foreach(Page page in pages) {
					if(page != null && page.Style == PageStyle.Regular)
						return page;
				}
			return null;
		}

		/// <summary>
		/// Проверьте наличие регулярных страниц в коллекции страниц документа.
		/// </summary>
		public static bool ContainsRegular(Page[] pages) {
			if(pages != null)
				foreach(Page page in pages) {
					if(page != null && page.Style == PageStyle.Regular)
						return true;
				}
			return false;
		}
		#endregion

		#region Статические проверки
		/// <summary>
		/// Является ли страница редактируемой?
		/// </summary>
		/// <remarks>В выражении учитывается тот факт, что обложка из прозрачного пластика не содержит ничего редактируемого.</remarks>
		public static bool TestEditable(Page page) {
			// False for a null or detached page, for a page that is not Editable, and for any
			// cover page when the document's cover has the Plain flag.
			if(page == null || page.document == null || !page.Editable || ((page.document.Cover & DocumentCover.Plain) == DocumentCover.Plain && page.IsCover))
				return false;
			return true;
		}

		/// <summary>
		/// Является ли страница преобразуемой?
		/// </summary>
		/// <remarks>В выражении учитывается тот факт, что обложка из прозрачного пластика не содержит ничего преобразуемого.</remarks>
		public static bool TestTransformable(Page page) {
			// Same conditions as TestEditable, but checks Transformable.
			if(page == null || page.document == null || !page.Transformable || ((page.document.Cover & DocumentCover.Plain) == DocumentCover.Plain && page.IsCover))
				return false;
			return true;
		}
		#endregion

		#region Конструкторы
		public Page() : this(PageStyle.Regular) { }

		/// <summary>
		/// Starts with every field empty and detached. The two reverse-cover styles are marked
		/// Disabled at once.
		/// </summary>
		public Page(PageStyle style) {
			Style = style;
			Graphics = new GraphicCollection(this);
			background = null;
			spread = PageSpreadStyle.None;
			document = null;
			number = null;
			// форзац не может быть включен
			if(style == PageStyle.FrontCoverReverse || style == PageStyle.BackCoverReverse)
				Flags |= ItemFlags.Disabled;
		}

		public Page(Page template) : this(template, template.Style) { }

		/// <summary>
		/// Background, spread, flags and number are shared by reference, while graphics are cloned
		/// so the template keeps its own. The new page is detached. Assigning Flags replaces
		/// whatever this(style) set, including the Disabled flag.
		/// </summary>
		public Page(Page template, PageStyle style) : this(style) {
			this.background = template.background;
			this.spread = template.spread;
			this.Flags = template.Flags;
			this.number = template.number;
			foreach(Graphic graphic in template.Graphics)
				Graphics.Add((Graphic)graphic.Clone());
		}
		#endregion

		#region Свойства
		public Background Background {
			get {
				// защита от несинхронизированности документа и страниц при удалении
				Document document = Document;
				if(background != null && document != null) {
					string location = background.Location;
					// When resources map the location to a different string, the stored background
					// is replaced, so later reads skip the rewrite.
					string resolved = this.document.Resources.Resolve(location);
					if(!String.Equals(location, resolved))
						background = new Background(resolved);
				}
				return background;
			}
			// Normalises the value first: an empty background becomes null, and a bitmap on an
			// attached page is rebuilt with its resolved location. The comparison uses the
			// resolved getter, so a value that differs only in its unresolved location counts as
			// no change.
			set {
				if(value != null && value.IsEmpty)
					value = null;
				if(value != null && document != null && value.IsBitmap)
					value = new Background(document.Resources.Resolve(value.Location));
				if(!Equals(Background, value)) {
					Page reverse = ReversePage;
					// очистим фото фона
					if(background != null && background.IsBitmap) {
						Photo photo = GetPhoto(background.Location);
						if(photo != null)
							photo.Clear(this);
					}

					// The old value is captured before assignment, so undo restores what was
					// there.
					RegisterUndo("set_Background", false, background);
					background = value;

					// Covers copy the new background to their reverse page inside one update
					// batch. The recursion stops there because a reverse page's ReversePage is
					// null.
					if(reverse != null) {
						BeginUpdate();
						reverse.Background = background;
						Invalidate(Document.DirtyFlags.Resources);
						EndUpdate();
					} else {
						Invalidate(Document.DirtyFlags.Resources);
					}
				}
			}
		}

		/// <summary>
		/// Page-local coordinates: origin at (0,0), size from Size, margins included.
		/// </summary>
		public Rectangle Bounds {
			get {
				return new Rectangle(Point.Empty, Size);
			}
		}

		/// <summary>
		/// Four cover styles; PhotoCover is not one of them.
		/// </summary>
		public bool IsCover {
			get {
				switch(Style) {
					case PageStyle.FrontCover:
					case PageStyle.FrontCoverReverse:
					case PageStyle.BackCover:
					case PageStyle.BackCoverReverse:
						return true;
				}
				return false;
			}
		}

		public bool IsCoverReverse {
			get {
				switch(Style) {
					case PageStyle.FrontCoverReverse:
					case PageStyle.BackCoverReverse:
						return true;
				}
				return false;
			}
		}

		public bool IsEmpty {
			get {
				foreach(Graphic graphic in Graphics)
					if(!graphic.IsEmpty)
						return false;
				return true;
			}
		}

		public Page ReversePage {
			get {
				// Only FrontCover and BackCover have a reverse; it is looked up by the matching
				// reverse style in the document's SpecialPages.
				if(document == null || (Style != PageStyle.FrontCover && Style != PageStyle.BackCover))
					return null;
				return document.SpecialPages[(Style == PageStyle.FrontCover ? PageStyle.FrontCoverReverse : PageStyle.BackCoverReverse)];
			}
		}

		public Margin Margin {
			get {
				// A detached page is treated as having a Photo cover type. PhotoCover pages then
				// get the PhotoCover margin, Soft cover documents get no margin, and everything
				// else gets Regular.
				DocumentCoverType cover = (document != null ? document.CoverType : DocumentCoverType.Photo);
				PageStyle style = Style;
				if(style == PageStyle.PhotoCover && cover == DocumentCoverType.Photo)
					return Margin.PhotoCover;
				if(cover == DocumentCoverType.Soft)
					return Margin.Empty;
				return Margin.Regular;
			}
		}

		/// <summary>
		/// Размер страницы в единицах документа, включает все отступы
		/// </summary>
		public Size Size {
			get {
				// A detached page uses Size.Empty as paper, so the result is only the margins plus
				// any PhotoCover spine.
				return GetSize(document != null ? document.Paper.Size : Size.Empty);
			}
		}

		/// <summary>
		/// Unlike Size, this adds only the outer margin horizontally, not the inner. Example: paper
		/// 1000x700 on a PhotoCover gives width 2*1000+24 = 2024 plus Outer, and height 700 plus
		/// Top and Bottom. Detached pages give Size.Empty.
		/// </summary>
		public Size PrintSize {
			get {
				if(document != null) {
					Size paperSize = document.Paper.Size;
					Margin margin = Margin;
					if(Style == PageStyle.PhotoCover) {
						paperSize.Width *= 2;
						paperSize.Width += 24;
					}
					paperSize.Width += margin.Outer;
					paperSize.Height += margin.Top + margin.Bottom;
					return paperSize;
				}
				return Size.Empty;
			}
		}

		public PageSpreadStyle Spread {
			get {
				return spread;
			}
			set {
				// A reference or value-equal spread does nothing, so no undo is recorded.
				if(spread != value) {
					Page reverse = ReversePage;
					RegisterUndo("set_Spread", false, spread);
					spread = value;
					// Looks up the reverse page the same way ReversePage does; its spread is set
					// to the flipped value, so the reverse mirrors the cover.
					if((Style == PageStyle.FrontCover || Style == PageStyle.BackCover) && document != null) {
						reverse = document.SpecialPages[(Style == PageStyle.FrontCover ? PageStyle.FrontCoverReverse : PageStyle.BackCoverReverse)];
					}
					if(reverse != null) {
						BeginUpdate();
						reverse.Spread = FlipSpreadStyle(spread);
						Invalidate();
						EndUpdate();
					} else {
						Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Pages is checked before SpecialPages; null when detached or when the page is in neither
		/// collection.
		/// </summary>
		public Document.PageCollection Container {
			get {
				if(document != null) {
					if(document.Pages.Contains(this))
						return document.Pages;
					if(document.SpecialPages.Contains(this))
						return document.SpecialPages;
				}
				return null;
			}
		}

		public int ContainerSize {
			get {
				Document.PageCollection container = Container;
				return container == null ? 0 : container.Count;
			}
		}

		public override Document Document {
			get {
				return document;
			}
			set {
				document = value;
			}
		}

		/// <summary>
		/// Returns the non-blank ImageField locations in collection order, or null rather than an
		/// empty array.
		/// </summary>
		public string[] Images {
			get {
				if(Graphics.Count > 0) {
					List<string> list = new List<string>();
					ImageField field;
					string location;
					foreach(Graphic graphic in Graphics) {
						field = graphic as ImageField;
						if(field != null) {
							location = field.Location;
							if(!String.IsNullOrEmpty(location))
								list.Add(location);
						}
					}
					if(list.Count > 0)
						return list.ToArray();
				}
				return null;
			}
			// Assigns values by ImageField position, blank fields included, so reading and writing
			// back shifts values when blank fields sit between filled ones. Extra fields get null
			// and extra values are ignored; a null array blanks every field.
			set {
				int index = 0;
				BeginUpdate();
				for(int i = 0; i < Graphics.Count; i++) {
					ImageField field = Graphics[i] as ImageField;
					if(field != null) {
						field.Location = (value != null && index < value.Length ? value[index] : null);
						index++;
					}
				}
				EndUpdate();
			}
		}

		/// <summary>
		/// Counts the same fields the Images getter returns, so it equals that array's length, or 0
		/// when the getter gives null.
		/// </summary>
		public int ImageCount {
			get {
				int num = 0;
				ImageField field;
				string location;
				foreach(Graphic graphic in Graphics) {
					field = graphic as ImageField;
					if(field != null) {
						location = field.Location;
						if(!String.IsNullOrEmpty(location))
							num++;
					}
				}
				return num;
			}
		}

		/// <summary>
		/// -1 when the page has no container.
		/// </summary>
		public int Index {
			get {
				Document.PageCollection container = Container;
				return container == null ? -1 : container.IndexOf(this);
			}
		}

		public int TextCount {
			get {
				int num = 0;
				TextField field;
				foreach(Graphic graphic in Graphics) {
					field = graphic as TextField;
					if(field != null && !String.IsNullOrEmpty(field.Text))
						num++;
				}
				return num;
			}
		}

		public PageNumberStyle Number {
			get {
				return number;
			}
			set {
				// Compared by reference, so an equal but distinct style object still records undo
				// and invalidates.
				if(!ReferenceEquals(number, value)) {
					RegisterUndo("set_Number", true, number);
					number = value;
					Invalidate();
				}
			}
		}

		public Paper Paper {
			get {
				return document == null ? Paper.Default : document.Paper;
			}
		}

		/// <summary>
		/// ORs together each graphic's result. BlankPages is added only when no graphic is
		/// non-empty (an empty collection qualifies), the page is transformable and editable, the
		/// document is a Photobook and there is no usable background.
		/// </summary>
		public DocumentValidationResult ValidationResult {
			get {
				DocumentValidationResult result = DocumentValidationResult.OK;
				bool empty = true;
				foreach(Graphic graphic in Graphics) {
					if(!graphic.IsEmpty)
						empty = false;
					result |= graphic.ValidationResult;
				}
				if(empty && Transformable && Editable && Document != null && document.Style == DocumentStyle.Photobook)
				{
					if(Background == null || Background.IsEmpty)
						result |= DocumentValidationResult.BlankPages;
				}
				return result;
			}
		}

		public override UndoManager UndoManager {
			get {
				// Null for a detached page; GraphicCollection forwards to this one.
				return Document == null ? null : Document.UndoManager;
			}
		}
		#endregion

		#region Методы
		/// <summary>
		/// A null paper is treated as Size.Empty, leaving only margins.
		/// </summary>
		public Size GetSize(Paper paper) {
			return GetSize(paper == null ? Size.Empty : paper.Size);
		}

		public Size GetSize(Size size) {
			return GetSize(size, Margin);
		}

		/// <summary>
		/// Size is a struct, so the argument is changed only locally. Example: 1000x700 with Inner
		/// 20, Outer 30, Top and Bottom 10 on a PhotoCover page gives width 2*1000+24+50 = 2074 and
		/// height 720.
		/// </summary>
		public Size GetSize(Size size, Margin margin) {
			if(Style == PageStyle.PhotoCover) {
				size.Width *= 2;
				size.Width += 24;
			}
			size.Width += margin.Inner + margin.Outer;
			size.Height += margin.Top + margin.Bottom;
			return size;
		}

		/// <summary>
		/// Adds one reference to the count for a bitmap background, then lets each graphic add its
		/// own. Reads the resolving getter, so the counted key is the resolved location.
		/// </summary>
		public void GetResources(Dictionary<string, int> resources) {
			Background background = Background;
			if(background != null && background.IsBitmap) {
				string location = background.Location;
				int value;
				if(resources.TryGetValue(location, out value))
					resources[location] = value + 1;
				else
					resources[location] = 1;
			}
			foreach(Graphic graphic in Graphics)
				graphic.GetResources(resources);
		}

		public virtual Photo GetPhoto(string location) {
			if(Document == null) return null;
			return Document.GetPhoto(location);
		}

		/// <summary>
		/// Repaints the whole paper area; nothing happens when detached.
		/// </summary>
		public override void Invalidate() {
			if(document != null)
				Invalidate(document.Paper.Bounds);
		}

		/// <summary>
		/// Sends the dirty flags and a whole-paper dirty rect inside one document update, so
		/// listeners see a single change.
		/// </summary>
		public virtual void Invalidate(Document.DirtyFlags flags) {
			if(document != null) {
				document.BeginUpdate();
				document.Invalidate(flags);
				document.Invalidate(new Document.DirtyRect(this, null, document.Paper.Bounds));
				document.EndUpdate();
			}
		}

		public virtual void Invalidate(RectangleF dirtyRect) {
			if(document != null)
				document.Invalidate(new Document.DirtyRect(this, null, dirtyRect));
		}

		/// <summary>
		/// Must be paired with EndUpdate; both do nothing when the page is detached.
		/// </summary>
		public void BeginUpdate() {
			if(Document != null)
				Document.BeginUpdate();
		}

		public void EndUpdate() {
			if(Document != null)
				Document.EndUpdate();
		}

		/// <summary>
		/// A null location collects every CalendarField; otherwise only those whose
		/// ContainsPhotoLocation accepts it.
		/// </summary>
		public void FindCalendarFields(List<CalendarField> calendarFields, string location) {
			foreach(Graphic graphic in Graphics) {
				if(graphic is CalendarField) {
					if(location == null || ((CalendarField)graphic).ContainsPhotoLocation(location))
						calendarFields.Add((CalendarField)graphic);
				}
			}
		}

		/// <summary>
		/// With includeBlanks false, fields with a null or empty Location are skipped.
		/// </summary>
		public List<ImageField> FindImageFields(bool includeBlanks) {
			List<ImageField> list = new List<ImageField>();
			foreach(Graphic graphic in Graphics) {
				if(graphic is ImageField) {
					if(includeBlanks || !String.IsNullOrEmpty(((ImageField)graphic).Location))
						list.Add((ImageField)graphic);
				}
			}
			return list;
		}

		/// <summary>
		/// A null location matches every ImageField; otherwise an exact string match on Location.
		/// </summary>
		public void FindImageFields(List<ImageField> imageFields, string location) {
			foreach(Graphic graphic in Graphics) {
				if(graphic is ImageField) {
					if(location == null || String.Equals(((ImageField)graphic).Location, location))
						imageFields.Add((ImageField)graphic);
				}
			}
		}

		public void FindOrnamentFields(List<OrnamentField> ornamentFields, string location) {
			foreach(Graphic graphic in Graphics) {
				if(graphic is OrnamentField) {
					if(location == null || String.Equals(((OrnamentField)graphic).Location, location))
						ornamentFields.Add((OrnamentField)graphic);
				}
			}
		}

		public List<TextField> FindTextFields(bool includeBlanks) {
			List<TextField> list = new List<TextField>();
			foreach(Graphic graphic in Graphics) {
				if(graphic is TextField) {
					if(includeBlanks || !String.IsNullOrEmpty(((TextField)graphic).Text))
						list.Add((TextField)graphic);
				}
			}
			return list;
		}

		/// <summary>
		/// Matches the exact runtime type, not subclasses; returns the first in collection order.
		/// </summary>
		public Graphic FindMatch(Type type) {
			foreach(Graphic graphic in Graphics)
				if(graphic.GetType() == type)
					return graphic;
			return null;
		}

		public Graphic FindGraphic(PointF point) {
			return FindGraphic(point, null);
		}

		/// <summary>
		/// Walks from the last graphic to the first, because Paint draws in collection order and
		/// later graphics are on top, so the topmost editable hit wins. A null filter accepts any
		/// type, otherwise the type must match exactly.
		/// </summary>
		public Graphic FindGraphic(PointF point, Type filter) {
			for(int i = Graphics.Count; i > 0; i--) {
				Graphic graffic = Graphics[i - 1];
				if(Graphic.TestEditable(graffic))
					if(filter == null || graffic.GetType() == filter)
						if(graffic.HitTest(point))
							return graffic;
			}
			return null;
		}

		/// <summary>
		/// All editable graphics under the point, topmost first; null rather than an empty list
		/// when nothing is hit.
		/// </summary>
		public List<Graphic> FindGraphics(PointF point) {
			List<Graphic> list = null;
			for(int i = Graphics.Count; i > 0; i--) {
				Graphic graphic = Graphics[i - 1];
				if(Graphic.TestEditable(graphic) && graphic.HitTest(point)) {
					if(list == null)
						list = new List<Graphic>();
					list.Add(graphic);
				}
			}
			return list;
		}

		/// <summary>
		/// A graphic counts only when its DrawingBounds lie entirely inside rect; results are in
		/// collection order, or null when none match.
		/// </summary>
		public List<Graphic> FindGraphics(RectangleF rect) {
			List<Graphic> list = null;
			foreach(Graphic graphic in Graphics) {
				if(Graphic.TestEditable(graphic) && rect.Contains(graphic.DrawingBounds)) {
					if(list == null)
						list = new List<Graphic>();
					list.Add(graphic);
				}
			}
			return list;
		}

		/// <summary>
		/// Works only for pages in document.Pages, not special pages, and only while the count
		/// after insertion stays at or below 310. New pages copy background, spread and number but
		/// no graphics. The second page gets a flipped spread and number.
		/// </summary>
		public void InsertSheet() {
			Document document = this.document;
			if(document != null) {
				int index = document.Pages.IndexOf(this);
				if(index != -1 && (document.Pages.Count + 2) <= 310) {
					Page page1 = new Page(Style);
					Page page2 = new Page(Style);
					// The new pages are still detached here, so the document-dependent branches of
					// these setters are skipped.
					page1.Background = background;
					page1.Spread = spread;
					page1.Number = number;
					page2.Background = background;
					page2.Spread = FlipSpreadStyle(spread);
					page2.Number = FlipNumberStyle(number);
					document.BeginUpdate();
					// Inserting page2 first and then page1 at the same index leaves page1 before
					// page2. Example: this page at 4 gives page1 at 4, page2 at 5, and this page
					// at 6.
					document.Pages.Insert(index, page2);
					document.Pages.Insert(index, page1);
					document.EndUpdate();
				}
			}
		}

		public void RemoveSheet() {
			Document document = this.document;
			if(document != null) {
				int index = document.Pages.IndexOf(this);
				// Rounds an odd index down to the first page of its pair. Example: index 5 becomes
				// 4, and removing at 4 twice drops pages 4 and 5. In C#, -1 % 2 is -1, so a
				// missing page keeps -1 and is rejected below.
				if((index % 2) == 1)
					index--;
				// The document must hold at least 12 pages before a pair is removed.
				if(index != -1 && document.Pages.Count >= 12) {
					document.BeginUpdate();
					document.Pages.RemoveAt(index);
					document.Pages.RemoveAt(index);
					document.EndUpdate();
				}
			}
		}

		public Transform GetD2U(RectangleF bounds) {
			// Passes the given rectangle first and Bounds second; GetU2D swaps them. Both give
			// Identity when detached.
			return Document == null ? Transform.Identity : new Transform(bounds, Bounds);
		}

		public Transform GetU2D(RectangleF bounds) {
			return Document == null ? Transform.Identity : new Transform(Bounds, bounds);
		}

		public void TransformDoc(Size toSize, DocumentReformatStyle style) {
			TransformDoc(toSize, toSize, style);
		}

		/// <summary>
		/// Both rectangles are full page sizes from GetSize, so margins and spine count. SizeToFit
		/// rescales every graphic's bounds between them. DeleteOutOfBounds collects graphics whose
		/// DrawingBounds miss the target. Other styles change nothing.
		/// </summary>
		public void TransformDoc(Size fromSize, Size toSize, DocumentReformatStyle style) {
			RectangleF fromBounds = new RectangleF(PointF.Empty, GetSize(fromSize));
			RectangleF toBounds = new RectangleF(PointF.Empty, GetSize(toSize));
			List<Graphic> deleted = null;
			BeginUpdate();
			foreach(Graphic graphic in Graphics) {
				switch(style) {
					case DocumentReformatStyle.SizeToFit:
						graphic.Bounds = Geometry.ConvertRect(graphic.Bounds, fromBounds, toBounds);
						break;
					case DocumentReformatStyle.DeleteOutOfBounds:
						if(!Geometry.HitTest(toBounds, graphic.DrawingBounds)) {
							if(deleted == null)
								deleted = new List<Graphic>();
							deleted.Add(graphic);
						}
						break;
				}
			}
			// Removal happens after the loop, because changing the underlying List while
			// enumerating it throws InvalidOperationException.
			if(deleted != null)
				foreach(Graphic graphic in deleted)
					Graphics.Remove(graphic);
			EndUpdate();
		}
		#endregion

		#region IPhotoClient members
		public void OnPhotoLoaded(Photo photo) {
			// Only the background is drawn from a photo here, so a page without one does not
			// repaint.
			if(background != null) Invalidate();
		}
		#endregion

		#region Overrides
		public void Paint(Device device) {
			// Hidden pages draw nothing, including shadow, number and marks.
			if((Flags & ItemFlags.Hidden) != 0) return;

			// A detached page uses the default cover.
			DocumentCover cover = (document != null ? document.Cover : DocumentCover.Default);
			bool backgroundPainted = false;

			// Special cover painting runs only when the cover lacks the Plain flag; otherwise
			// covers fall through to the ordinary background branch.
			if((cover & DocumentCover.Plain) == 0 && IsCover) // это обложка
			{
				if(Style == PageStyle.FrontCoverReverse || Style == PageStyle.BackCoverReverse) { // задняя обложка
					backgroundPainted = true;
					// Only the back-colour bits of the cover decide between black and the device
					// background fill.
					DocumentCoverBack back = (DocumentCoverBack)(cover & DocumentCover.BackSmartMask);
					if(back == DocumentCoverBack.Black)
						device.FillRectangle(Brushes.Black, device.BackgroundRect);
					else if((device.Flags & DeviceFlags.PaintBackground) != 0)
						device.FillRectangle(DeviceBrushes.Background, device.BackgroundRect);
					if((device.Flags & DeviceFlags.PaintBackground) != 0) {
						var coverImage = device.GetImage(document.Cover);

						Rectangle rect = Rectangle.Round(device.BackgroundRect);
						object state = device.SaveGState();
						// Shrinks the outline by 15 at top and bottom and by 15 in width. Even
						// device indexes also move it right, so the 15-unit gap falls on the left.
						// Excluding it from the clip means the image or colour below fills only
						// the band outside the outline.
						rect.Y += 15;
						rect.Width -= 15;
						rect.Height -= 30;
						if(device.Index % 2 == 0)
							rect.X += 15;
						device.DrawRectangle(Pens.Gray, rect);
						device.ClipRectangleExclude(rect);
						if(coverImage != null)
							device.DrawImage(coverImage, device.BackgroundRect, new RectangleF(PointF.Empty, coverImage.Size));
						else if(document != null) {
							// Without a cover image, the PhotoCover special page's background
							// supplies the band: a solid colour, or its photo drawn mirrored. The
							// spread is chosen by the parity of the device index.
							Page reverse = document.SpecialPages[PageStyle.PhotoCover];
							if(reverse != null) {
								Background background = reverse.Background;
								if(background != null) {
									if(background.IsColor) {
										using(Brush brush = new SolidBrush(background.Color))
											device.FillRectangle(brush, device.BackgroundRect);
									} else if(background.IsBitmap) {
										device.Concat(-1, 0, 0, 1, device.BackgroundRect.Right, 0);
										device.DrawPhoto(GetPhoto(background.Location), device.BackgroundRect,
											(device.Index % 2 == 0 ? PageSpreadStyle.RightToLeft : PageSpreadStyle.LeftToRight), this);
									}
								}
							}
						}
						// Restores the clip and transform saved before the outline, so the
						// graphics are not clipped or mirrored.
						device.RestoreGState(state);
					}
				} else { // передняя обложка
					// A front cover paints only a cover image; without one, backgroundPainted
					// stays false and the fallback fill below applies.
					Image cover1 = device.GetImage(document.Cover);
					if(cover1 != null) {
						device.DrawImage(cover1, device.BackgroundRect, new RectangleF(PointF.Empty, cover1.Size));
						backgroundPainted = true;
					}
				}
			} else if(this.Background != null) {
				if(this.Background.IsColor) {
					using(Brush brush = new SolidBrush(this.Background.Color))
					device.FillRectangle(brush, device.BackgroundRect);
					backgroundPainted = true;
				} else if(this.Background.IsBitmap) {
					Photo pb = GetPhoto(this.Background.Location);
					// DrawPhoto's result decides whether the fallback fill runs, so an unloaded
					// photo still leaves a filled background.
					if(device.DrawPhoto(pb, device.BackgroundRect, spread, this))
						backgroundPainted = true;
				}
			}
			if((device.Flags & DeviceFlags.PaintBackground) != 0 && !backgroundPainted)
				device.FillRectangle(DeviceBrushes.Background, device.BackgroundRect);

			// Graphics are drawn shifted by the device offset; the same shift is undone straight
			// after so later layers use unshifted coordinates.
			if(!device.Offset.IsEmpty)
				device.Translate(device.Offset);

			device.BeforeGraphics(this);
			foreach(Graphic graphic in Graphics)
				graphic.Paint(device);
			device.AfterGraphics(this);

			if(!device.Offset.IsEmpty)
				device.UndoTranslate(device.Offset);

			#region Тень
			// Shadows appear only on Regular pages of a Photobook, and only when the device paints
			// both background and shadow.
			if((device.Flags & DeviceFlags.PaintBackground) != 0 && (device.Flags & DeviceFlags.PaintShadow) != 0
			  && Style == PageStyle.Regular && document != null && document.Style == DocumentStyle.Photobook)
			{
				Image img = device.GetImage((DeviceImage)(device.Index % 2 == 0 ? (int)DeviceImage.ShadowRight : (int)DeviceImage.ShadowLeft));
				if(img != null) {
					// The shadow is 10% of the background width, rounded. Example: width 1000
					// gives 100; even indexes use the right shadow at X = 1000-100-24-14+3 = 865,
					// odd indexes the left one at X = 23.
					float width = (float)Math.Round(device.BackgroundRect.Width * 0.1f);
					device.DrawImage(img, new RectangleF(
						device.Index % 2 == 0 ? device.BackgroundRect.Width - width - 24 - 14 + 3 : 23,
						device.BackgroundRect.Y,
						width,
						device.BackgroundRect.Height
						), new RectangleF(PointF.Empty, img.Size));
				}
			}
			#endregion
			#region Нумерация страниц
			// Only Regular pages are numbered. Index and count are -1 without a container. Even
			// indexes widen the text rectangle to the left by the Regular inner margin. Example: X
			// 0, width 1000, inner 20 gives X = 12 and width 956 on even pages and X = 32 on odd
			// pages.
			if(number != null && Style == PageStyle.Regular) {
				Document.PageCollection container = Container;
				int index = container == null ? -1 : container.IndexOf(this);
				using(Brush brush = new SolidBrush(number.Color))
					device.DrawString(PageNumberStyle.Evaluate(number.Format,
						index,
						container == null ? -1 : container.Count),
						number.Font,
						brush,
						new RectangleF(
							device.BackgroundRect.X + 32 + (index % 2 == 0 ? -Margin.Regular.Inner : 0),
							device.BackgroundRect.Y + 24,
							device.BackgroundRect.Width - 64 + Margin.Regular.Inner,
							device.BackgroundRect.Height - 48),
						number.Formatter);
			}
			#endregion
			#region Плейсхолдеры
			if((device.Flags & DeviceFlags.PaintPlaceholders) != 0) {
				// Hints appear on reverse covers, disabled pages, and covers of a non-Plain
				// document. Plain cover documents and White back covers get black text; the others
				// use the placeholder brush.
				if(Style == PageStyle.FrontCoverReverse || Style == PageStyle.BackCoverReverse || (Flags & ItemFlags.Disabled) != 0 || ((cover & DocumentCover.Plain) == 0 && IsCover)) {
					if((device.Flags & DeviceFlags.PaintHints) != 0) {
						string hint = null;
						switch(Style) {
							case PageStyle.FrontCover:
								hint = device.GetString(Device.Strings.FrontCover);
								break;
							case PageStyle.BackCover:
								hint = device.GetString(Device.Strings.BackCover);
								break;
							case PageStyle.FrontCoverReverse:
								hint = device.GetString(Device.Strings.FrontCoverReverse);
								break;
							case PageStyle.BackCoverReverse:
								hint = device.GetString(Device.Strings.BackCoverReverse);
								break;
							default:
								hint = device.GetString(Device.Strings.DisabledPage);
								break;
						}
						if(hint != null) {
							if((cover & DocumentCover.Plain) != 0)
								device.ShowString(hint, Brushes.Black, device.DocumentRect);
							else {
								DocumentCoverBack back = (DocumentCoverBack)(cover & DocumentCover.BackSmartMask);
								if(back == DocumentCoverBack.White)
									device.ShowString(hint, Brushes.Black, device.DocumentRect);
								else
									device.ShowString(hint, DeviceBrushes.PlaceholderText, device.DocumentRect);
							}
						}
					}
				}
			}
			#endregion
			#region Оформление задней обложки, если не применены текстуры
			// The spread cover gets its layout from the background rect with the device offset
			// removed and shrunk by 8 on each side, using the PhotoCover margin, and is then drawn
			// with the offset applied.
			if(Style == PageStyle.PhotoCover) {
				PageTextStyle title = (document == null ? null : document.Title);
				RectangleF rect = device.BackgroundRect;
				rect.X -= device.Offset.X;
				rect.Y -= device.Offset.Y;
				Rectangle backCover, frontCover, textArea;
				Page.GetCoverLayout(RectangleF.Inflate(rect, -8, -8), Margin.PhotoCover, out backCover, out frontCover, out textArea);
				if(!device.Offset.IsEmpty)
					device.Translate(device.Offset);
				if(title != null)
					title.Paint(device, textArea, true, document);
				// Fills everything outside the two covers and the title area with the placeholder
				// brush, then restores the clip before drawing the cover borders. A dummy title is
				// painted when the document has none.
				if((device.Flags & DeviceFlags.PaintPlaceholders) != 0) {
					object state = device.SaveGState();
					// задняя обложка 
					device.ClipRectangleExclude(backCover);
					device.ClipRectangleExclude(frontCover);
					if(title != null)
						device.ClipRectangleExclude(textArea);
					device.FillRectangle(DeviceBrushes.Placeholder, device.BackgroundRect);
					device.RestoreGState(state);
					device.DrawRectangle(DevicePens.Border, backCover);
					device.DrawRectangle(DevicePens.Border, frontCover);
					if(title == null)
						PageTextStyle.Dummy.Paint(device, textArea, true, document);
				}
				if(!device.Offset.IsEmpty)
					device.UndoTranslate(device.Offset);
			}
			#endregion

			#region Обрезные поля
			// Trim and hole marks appear only on Plain cover documents when the background is
			// painted.
			if((cover & DocumentCover.Plain) != 0
			  && (device.Flags & DeviceFlags.PaintBackground) != 0
			  && document != null) {
				RectangleF rect = device.BackgroundRect;
				int pageNumber = document.IndexOfPage(this);
				// Number of spiral holes, one per two spiral widths minus one. Example: width 1000
				// and spiral width 10 give 1000/20-1 = 49 holes, starting at X = (1000-20*49)/2 =
				// 10 and 20 apart.
				int dots = (int)(rect.Width / (Paper.SpiralSize.Width * 2)) - 1;
				Brush brush = (device.Flags & DeviceFlags.PaintPlaceholders) == 0 ?
					Brushes.LightGray : DeviceBrushes.Placeholder;
				if(document.Style == DocumentStyle.Photocalendar) {
					RectangleF holeRect = Geometry.Round(new RectangleF
					(
						(rect.Width - Paper.SpiralSize.Width * 2 * dots) * 0.5f,
						pageNumber % 2 == 1 ? rect.Y * 2 + rect.Height - Paper.SpiralSize.Height * 1.5f : Paper.SpiralSize.Height * 0.5f,
						Paper.SpiralSize.Width,
						Paper.SpiralSize.Height
					));
					for(int i = 0; i < dots; i++) {
						device.FillRectangle(brush, holeRect);
						holeRect.X += (int)Math.Round(Paper.SpiralSize.Width * 2);
					}
					if(document != null && document.Style == DocumentStyle.Photocalendar) {
						holeRect = rect;
						// One hole centred horizontally, placed one hole height below the top on
						// odd pages and two hole heights above the bottom on even pages.
						holeRect.X = (int)Math.Round(holeRect.X + (holeRect.Width - Paper.HoleSize.Width) * 0.5f);
						holeRect.Width = Paper.HoleSize.Width;
						holeRect.Y = (int)Math.Round(holeRect.Y + (pageNumber % 2 == 1 ?
							Paper.HoleSize.Height : holeRect.Height - Paper.HoleSize.Height * 2));
						holeRect.Height = Paper.HoleSize.Height;
						device.FillEllipse(brush, holeRect);
					}
				} else if(document.Style == DocumentStyle.Postcard) {
					// Folded postcards get a 2-unit fold line through the centre: vertical for
					// landscape paper or square code K6, horizontal for portrait paper or square
					// code K5.
					if(document.IsFolded) {
						if(document.Paper.IsLandscape || (document.Paper.IsSquare && document.Paper.Code.Equals("K6"))) {
							device.FillRectangle(brush, new RectangleF(
								rect.Location.X + (int)Math.Round(rect.Size.Width / 2 - 1), 0,
								2, rect.Size.Height));
						} else if(document.Paper.IsPortrait || (document.Paper.IsSquare && document.Paper.Code.Equals("K5"))) {
							device.FillRectangle(brush, new RectangleF(
								0, rect.Location.Y + (int)Math.Round(rect.Size.Height / 2 - 1),
								rect.Size.Width, 2));
						}
					}
				} else if(document.Style == DocumentStyle.PosterCanvas) {
					// Poster canvas bands are 85 units wide; the right and bottom bands start 101
					// units from the far edge, so they stop 16 units short of it.
					device.FillRectangle(brush, new RectangleF(0, 0, 85, rect.Size.Height));						// left
					device.FillRectangle(brush, new RectangleF(0, 0, rect.Size.Width, 85));							// top
					device.FillRectangle(brush, new RectangleF(rect.Size.Width - 101, 0, 85, rect.Size.Height));	// right
					device.FillRectangle(brush, new RectangleF(0, rect.Size.Height - 101, rect.Size.Width, 85));	// bottom
				}
			}
			#endregion
			#region Границы страницы
			// Only the pen is handed to the device; the device draws the border itself.
			if((device.Flags & DeviceFlags.PaintBorder) != 0)
				device.Border = DevicePens.Border;
			#endregion
			#region Обрезные и рабочие морки
			device.ShowMarks(this);
			#endregion
		}

		/// <summary>
		/// A background whose location is not yet resolved is registered for clean-up with the new
		/// document; each graphic then gets the same notice.
		/// </summary>
		public override void OnAddedToDocument(Document document) {
			if(background != null && !background.IsResolved)
				document.MarkForCleanUp(this, background.Location);
			foreach(Graphic graphic in Graphics)
				graphic.OnAddedToDocument(document);
		}

		/// <summary>
		/// Any bitmap background is registered for clean-up with the document it leaves; graphics
		/// are told too.
		/// </summary>
		public override void OnRemovedFromDocument(Document document) {
			if(background != null && background.IsBitmap)
				document.MarkForCleanUp(this, background.Location);
			foreach(Graphic graphic in Graphics)
				graphic.OnRemovedFromDocument(document);
		}

		/// <summary>
		/// Style, background and spread attributes are omitted when they hold their defaults. The
		/// base item's output comes after them and before the number and graphics children. An
		/// empty collection writes no graphics element.
		/// </summary>
		public override void ToXml(XmlWriter writer) {
			writer.WriteStartElement("page");
			if(Style != PageStyle.Regular)
				writer.WriteAttributeString("style", Style.ToString());
			if(background != null)
				writer.WriteAttributeString("background", background.ToString());
			if(spread != PageSpreadStyle.None)
				writer.WriteAttributeString("spread", spread.ToString());
			base.ToXml(writer);
			if(number != null)
				number.ToXml(writer);
			if(Graphics.Count > 0) {
				writer.WriteStartElement("graphics");
				foreach(Graphic graphic in Graphics)
					graphic.ToXml(writer);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return Graphics.GetEnumerator();
		}
		#endregion

		/// <summary>
		/// Returns null unless the reader is on a page element, and leaves the reader on the
		/// closing page tag for non-empty elements.
		/// </summary>
		public static Page Parse(XmlReader reader) {
			if(reader.NodeType == XmlNodeType.Element && reader.Name.Equals("page")) {
				PageStyle style = PageStyle.Regular;
				try {
					// A missing or unknown attribute makes Enum.Parse throw; the catch keeps the
					// defaults, Regular here and None for spread.
					style = (PageStyle)Enum.Parse(typeof(PageStyle), reader.GetAttribute("style"));
				} catch(Exception) {
				}
				// Built through the style constructor, so reverse-cover pages start out Disabled
				// before FromXml runs.
				Page page = new Page(style);
				page.background = Background.Parse(reader.GetAttribute("background"));
				try {
					page.spread = (PageSpreadStyle)Enum.Parse(typeof(PageSpreadStyle), reader.GetAttribute("spread"));
				} catch(Exception) {
				}
				page.FromXml(reader);
				if(!reader.IsEmptyElement) {
					while(reader.Read()) {
						if(reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("page"))
							break;
						if(reader.NodeType == XmlNodeType.Element) {
							// Each node inside graphics is offered to the image, text, calendar
							// and ornament parsers in turn; nodes no parser accepts are skipped.
							if(reader.Name.Equals("graphics")) {
								if(!reader.IsEmptyElement) {
									while(reader.Read()) {
										if(reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("graphics"))
											break;
										Graphic graphic;
										if((graphic = ImageField.Parse(reader)) != null
										  || (graphic = TextField.Parse(reader)) != null
										  || (graphic = CalendarField.Parse(reader)) != null
										  || (graphic = OrnamentField.Parse(reader)) != null)
											page.Graphics.Add(graphic);
									}
								}
							} else {
								// Any other child element of page is tried as a page-number style;
								// the last one that parses wins.
								PageNumberStyle number;
								if((number = PageNumberStyle.Parse(reader)) != null)
									page.Number = number;
							}
						}
					}
				}
				return page;
			}
			return null;
		}

		/// <summary>
		/// Tries only the image, text and calendar parsers, in that order, and returns the first
		/// result.
		/// </summary>
		public static Graphic ParseGraphic(XmlReader reader) {
			Graphic graphic;
			if((graphic = ImageField.Parse(reader)) != null
			  || (graphic = TextField.Parse(reader)) != null
			  || (graphic = CalendarField.Parse(reader)) != null
			  )
				return graphic;
			return null;
		}


		#region Вложенные классы
		/// <summary>
		/// Owned list of a page's graphics. Adding a graphic that belongs to another page first
		/// removes it from that page, so a graphic is in one collection at a time. Adds and
		/// removals record the inverse operation for undo.
		/// </summary>
		public class GraphicCollection : Item, IList<Graphic>, IEnumerable {
			protected List<Graphic> data;
			protected Page owner;

			public GraphicCollection(Page owner) {
				data = new List<Graphic>();
				this.owner = owner;
			}

			#region IList<Graphic> Members
			public bool IsReadOnly {
				get { return false; }
			}

			public int Count {
				get { return data.Count; }
			}

			public override UndoManager UndoManager {
				get { return owner.UndoManager; }
			}

			public Graphic this[int index] {
				get {
					return data[index];
				}
				// Null removes the slot. The same item, or a graphic already on this page, changes
				// nothing. Otherwise the old item is invalidated, detached and notified before the
				// new one takes its index, all in one owner update.
				set {
					if(value == null) RemoveAt(index);
					else {
						Graphic item = data[index];
						if(!ReferenceEquals(value, item) && !ReferenceEquals(value.Page, owner)) {
							if(value.Page != null)
								value.Container.Remove(value);
							owner.BeginUpdate();
							item.Invalidate();
							item.Page = null;
							if(owner.Document != null)
								item.OnRemovedFromDocument(owner.Document);
							RegisterUndo(this, "set_Item", index, data[index]);
							data[index] = value;
							value.Page = owner;
							value.Invalidate();
							if(owner.Document != null)
								value.OnAddedToDocument(owner.Document);
							owner.EndUpdate();
						}
					}
				}
			}

			public void Add(Graphic value) {
				// A graphic already on this page is ignored, so duplicates cannot be added. Undo
				// records Remove as the inverse.
				if(!ReferenceEquals(value.Page, owner)) {
					if(value.Page != null)
						value.Container.Remove(value);
					RegisterUndo(this, "Remove", value);
					data.Add(value);
					value.Page = owner;
					value.Invalidate();
					if(owner.Document != null)
						value.OnAddedToDocument(owner.Document);
				}
			}

			/// <summary>
			/// Adds clones, so the source collection keeps its graphics.
			/// </summary>
			public void Add(GraphicCollection values) {
				owner.BeginUpdate();
				foreach(Graphic graphic in values)
					Add((Graphic)graphic.Clone());
				owner.EndUpdate();
			}

			public void Add(GraphicCollection values, RectangleF fromRect, RectangleF toRect) {
				owner.BeginUpdate();
				foreach(Graphic template in values) {
					Graphic graphic = (Graphic)template.Clone();
					// Scales each clone's bounds by toRect's size divided by fromRect's size, then
					// offsets them by toRect's location; fromRect's location is not used.
					RectangleF newBounds = Geometry.Mul(graphic.Bounds, Geometry.Div(toRect.Size, fromRect.Size));
					newBounds.Location = Geometry.Add(newBounds.Location, toRect.Location);
					graphic.Bounds = newBounds;
					Add(graphic);
				}
				owner.EndUpdate();
			}

			public void Clear() {
				if(data.Count > 0) {
					// The list is swapped out first, so the collection is already empty while the
					// detached graphics invalidate and get their removal notices.
					List<Graphic> clone = data;
					data = new List<Graphic>();
					owner.BeginUpdate();
					foreach(Graphic graphic in clone) {
						RegisterUndo(this, "Insert", 0, graphic);
						graphic.Invalidate();
						graphic.Page = null;
						if(owner.Document != null)
							graphic.OnRemovedFromDocument(owner.Document);
					}
					owner.EndUpdate();
				}
			}

			public bool Contains(Graphic value) {
				return data.Contains(value);
			}

			public void CopyTo(Graphic[] array, int arrayIndex) {
				data.CopyTo(array, arrayIndex);
			}

			public global::System.Collections.Generic.IEnumerator<Graphic> GetEnumerator() {
				return data.GetEnumerator();
			}

			public int IndexOf(Graphic value) {
				return data.IndexOf(value);
			}

			public void Insert(int index, Graphic value) {
				// Like Add, a graphic already on this page is ignored; Move depends on RemoveAt
				// clearing Page first so the re-insert is not skipped.
				if(!ReferenceEquals(value.Page, owner)) {
					// если мы переносим графический объект в пределах документа, то просто удалим его
					// из исходной коллекции
					if(value.Page != null)
						value.Container.Remove(value);
					data.Insert(index, value);
					value.Page = owner;
					RegisterUndo(this, "Remove", value);
					value.Invalidate();
					if(owner.Document != null)
						value.OnAddedToDocument(owner.Document);
				}
			}

			/// <summary>
			/// change 2 moves to the end, -2 to the front, +1 and -1 one step; other values and
			/// moves past either end do nothing. Example: five items, value at 1, change 2 gives to
			/// = 4; after removal Insert(4) appends it last.
			/// </summary>
			public void Move(Graphic value, int change) {
				int index = data.IndexOf(value);
				if(index != -1) {
					int to = index;
					switch(change) {
						case 2:
							to = data.Count - 1;
							break;
						case +1:
							to = to + 1;
							break;
						case -1:
							to = to - 1;
							break;
						case -2:
							to = 0;
							break;
					}
					if(to != index && to >= 0 && to < data.Count) {
						owner.BeginUpdate();
						RemoveAt(index);
						Insert(to, value);
						owner.EndUpdate();
					}
				}
			}

			public bool Remove(Graphic value) {
				// Only graphics whose Page is this owner are removed; others return false
				// untouched.
				if(ReferenceEquals(value.Page, owner)) {
					RemoveAt(data.IndexOf(value));
					return true;
				}
				return false;
			}

			public void RemoveAt(int index) {
				// -1 is ignored, which covers Remove of an item missing from the list.
				if(index != -1) {
					Graphic graphic = data[index];
					owner.BeginUpdate();
					// Invalidated before Page is cleared and the item leaves the list.
					graphic.Invalidate();
					RegisterUndo(this, "Insert", index, graphic);
					data.RemoveAt(index);
					graphic.Page = null;
					if(owner.Document != null)
						graphic.OnRemovedFromDocument(owner.Document);
					owner.EndUpdate();
				}
			}
			#endregion

			#region IEnumerable Members	
			IEnumerator IEnumerable.GetEnumerator() {
				return data.GetEnumerator();
			}
			#endregion
		}
		#endregion
	}
}
