using System;

namespace Fenrinix.Core.Paginators {
	/// <summary>A paginator built for screen display.</summary>
	public class ScreenPaginator : Paginator {
		#region Fields

		/// <summary>Whether to render cover pages</summary>
		protected bool allowCoverPages;

		/// <summary>How many pages should appear at a given spread index</summary>
		protected int pagesPerIndex;

		#endregion

		#region Initialization

		/// <summary>Initializes a new instance</summary>
		public ScreenPaginator() {
			allowCoverPages = true; // show covers onscreen
			pagesPerIndex = 2; // show two pages per spread
		}

		#endregion

		#region Properties

		/// <summary>Gets and sets whether to render cover pages</summary>
		/// <value>The <i>allowCoverPages</i> field</value>
		public bool AllowCoverPages {
			get {
				return allowCoverPages;
			}
			set {
				if(allowCoverPages != value) {
					allowCoverPages = value;
					if(document != null) {
						OnDocumentChanged(document, new DocumentEventArgs());
					}
				}
			}
		}

		/// <summary>Gets and sets how many pages should be laid out at any one point in the spread</summary>
		/// <value>The <i>pagesPerIndex</i> field</value>
		public int PagesPerIndex {
			get {
				return pagesPerIndex;
			}
			set {
				// Invalidate sizes every spread array by this value and writes to its last slot,
				// so zero or negative values are ignored.
				if(pagesPerIndex != value && value > 0) {
					pagesPerIndex = value;
					if(document != null) {
						OnDocumentChanged(document, new DocumentEventArgs());
					}
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>Sets the <i>count</i> of pages to render</summary>
		/// <param name="count">The number of pages to be drawn</param>
		/// <remarks>If you set the value below the current length, it removes everything above that amount. If you set it above it, extra pages will be appended to the document.</remarks>
		public override void SetPageCount(int count) {
			if(document != null && document.Pages.Count != count) {
				int originalCount = document.Pages.Count;
				// This one list holds both the pages to drop and the new pages. The final loop
				// tells them apart by whether the page already belongs to the document.
				System.Collections.Generic.IList<Page> pages = new System.Collections.Generic.List<Page>();
				document.BeginUpdate();
				// gather up the extra pages to kill
				for(int i = count; i < originalCount; i++) {
					pages.Add(document.Pages[i]);
				}
				if(document.Style == DocumentStyle.Photobook) {
					Page source = document.Pages.Last;
					PageNumberStyle lastNumber = source?.Number;
					PageNumberStyle flippedNumber = lastNumber != null ? Page.FlipNumberStyle(lastNumber) : null;
					for(int i = originalCount; i < count; i++) {
						Page clone = new Page();
						if(source != null) {
							clone.Background = source.Background;
							// New pages with the same parity as the last page (index
							// originalCount-1) reuse its number style, and the others get it
							// mirrored. With 5 pages, new page 5 is flipped and page 6 matches.
							clone.Number = (i % 2 != (originalCount % 2)) ? lastNumber : flippedNumber;
							if(source.Spread != PageSpreadStyle.None) {
								PageSpreadStyle spread = source.Spread;
								// Even-index clones get the last page's spread direction reversed,
								// and odd-index clones keep it.
								if(i % 2 == 0) {
									switch (spread) {
										case PageSpreadStyle.LeftToRight:
											spread = PageSpreadStyle.RightToLeft;
											break;
										case PageSpreadStyle.RightToLeft:
											spread = PageSpreadStyle.LeftToRight;
											break;
									}
								}
								clone.Spread = spread;
							}
						}
						pages.Add(clone);
					}
				}
				else if(document.Style == DocumentStyle.Photocalendar) {
					Fenrinix.Core.Utils.Template template = document.Calendar.Template;
					// Template copies are month-shifted from half the current page count. With 24
					// pages the first copy gets +12 and the next +13.
					int offset = document.Pages.Count / 2;
					// Whole template copies are appended, so the result can overshoot the count.
					// With a 2-page template, going from 24 to 25 gives 26.
					while(originalCount < count) {
						Page[] subPages = template?.Pages;
						if(subPages != null && subPages.Length > 0) {
							foreach(Page page in subPages) {
								foreach(Graphic graphic in page.Graphics) {
									if(graphic is CalendarField field) {
										field.Month += offset;
									}
								}
								pages.Add(page);
							}
							originalCount += subPages.Length;
							offset++;
						}
						else {
							Fenrinix.Core.Utils.Log.Error("No template for calendar!");
							// Ends the loop with nothing appended, so only the removals apply.
							originalCount = count;
						}
					}
				}
				else {
					// No pages are added here, but removals gathered above still apply.
					Fenrinix.Core.Utils.Log.Error("Encountered unexpected document style ({0})", document.Style);
				}
				
				// add or remove pages as needed
				foreach(Page page in pages) {
					if(page.Document == document) {
						document.Pages.Remove(page);
					}
					else {
						document.Pages.Add(page);
					}
				}
				document.EndUpdate();
			}
		}

		/// <summary>Sets the <i>numberStyle</i> to appear on a page</summary>
		/// <param name="numberStyle">The number style to apply</param>
		/// <param name="context">Optional page that we can use to dial in closer to the desired location, e.g. for the front and back pages of a photobook.</param>
		public override void SetPageNumberStyle(PageNumberStyle numberStyle, Page context) {
			Page currentPage = context;
			if(currentPage == null && document != null) {
				currentPage = document.Pages.First;
			}
			// Only regular pages with a non-centred number get the alternating layout. Everything
			// else goes to the base class.
			if(currentPage != null && currentPage.Style == PageStyle.Regular && document != null && numberStyle != null && (numberStyle.Alignment & Fenrinix.Core.Utils.KnobStyle.Xs) != Fenrinix.Core.Utils.KnobStyle.MidX) {
				// centered number looks bad, so the only changes we apply will be flip/nothing
				PageNumberStyle flippedStyle = Page.FlipNumberStyle(numberStyle);
				// Pages with the same index parity as the context page keep the given style, and
				// the rest get the mirrored one. A context at index 3 gives pages 1, 3, 5 the
				// style and 0, 2, 4 the flipped one.
				bool matchAtRight = currentPage.Index % 2 == 0;
				bool isLeftPage = true;
				foreach(Page page in document.Pages) {
					page.Number = ((matchAtRight == isLeftPage) ? numberStyle : flippedStyle);
					isLeftPage = !isLeftPage;
				}
			}
			else {
				base.SetPageNumberStyle(numberStyle, context);
			}
		}

		/// <summary>Invalidates the layout, thus forcing it to be recalculated</summary>
		public override void Invalidate() {
			data.Clear();
			if(document != null) {
				bool horizontal = HorizontalLayout;
				int pageIndex = 0;
				int pageCount = document.Pages.Count;
				Page photo = null;
				Page frontReverse = null;
				Page backReverse = null;
				if(allowCoverPages) {
					if(document.CoverType == DocumentCoverType.Photo) {
						photo = document.SpecialPages[PageStyle.PhotoCover];
						data.Add(new Page[] { photo });
					}
					else {
						frontReverse = document.SpecialPages[PageStyle.FrontCover];
						backReverse = document.SpecialPages[PageStyle.BackCover];
						if(pagesPerIndex == 1) {
							if(frontReverse != null) {
								data.Add(new Page[] { frontReverse });
							}
						}
						else if(frontReverse != null || backReverse != null) {
							if(horizontal) {
								// Back and front covers share one entry, with the back on the
								// left, or the single cover stands alone.
								data.Add((frontReverse != null && backReverse != null) ? new Page[] { backReverse, frontReverse } : new Page[] { frontReverse ?? backReverse }); 
							}
							else {
								// In vertical layout the front cover sits in the last slot, and
								// the back cover is appended after the pages.
								data.Add(new Page[] { null, frontReverse });
							}
						}
					}
				}
				while(pageIndex < pageCount) {
					Page[] dataPages = new Page[pagesPerIndex];
					// Postcards fill spreads strictly in order with no cover-reverse slots, and
					// trailing slots are null.
					if(document.Style == DocumentStyle.Postcard) {
						for(int i = 0; i < pagesPerIndex; i++) {
							dataPages[i] = (pageIndex < pageCount) ? document.Pages[pageIndex] : null;
							pageIndex++;
						}
					}
					else if(pageIndex == 0 && horizontal) {
						// With one page per index this slot is the same as the next one, so page 0
						// overwrites it.
						dataPages[0] = (frontReverse != null || photo != null) ? document.SpecialPages[PageStyle.FrontCoverReverse] : null;
						dataPages[pagesPerIndex - 1] = document.Pages[pageIndex];
						pageIndex++;
					}
					else if(pageIndex + 1 == pageCount && pagesPerIndex != 1) {
						dataPages[0] = document.Pages[pageIndex];
						dataPages[pagesPerIndex - 1] = (backReverse != null || photo != null) ? document.SpecialPages[PageStyle.BackCoverReverse] : null;
						pageIndex++;
					}
					else {
						for(int i = 0; i < pagesPerIndex; i++) {
							dataPages[i] = (pageIndex < pageCount) ? document.Pages[pageIndex] : null;
							pageIndex++;
						}
					}
					data.Add(dataPages);
				}
				// In horizontal layout the back cover already shares the first cover entry.
				if(backReverse != null) {
					if(pagesPerIndex == 1) {
						data.Add(new Page[] { backReverse });
					}
					else if(pagesPerIndex == 2 && !horizontal) {
						data.Add(new Page[] { backReverse, null });
					}
				}
			}
		}

		#endregion
	}
}
