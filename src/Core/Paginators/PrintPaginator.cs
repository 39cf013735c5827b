/*
 * Rebuilds the paginator's `data` as an ordered list of printed sheets, each an array of pages.
 * The cover type decides what goes in: a lone photo cover, front and back cover sheets, and cover
 * reverse pages. Reverse pages sit at the ends of the run of document pages, and every sheet takes
 * two slots.
 */
namespace Fenrinix.Core.Paginators {
	/// <summary>A paginator built for printed output.</summary>
	public class PrintPaginator : Paginator {
		#region Initialization

		/// <summary>Initializes a new instance</summary>
		public PrintPaginator() {
		}

		#endregion

		#region Methods

		/// <summary>Invalidates the layout, thus forcing it to be recalculated</summary>
		public override void Invalidate() {
			// Clearing first stops repeated calls from appending sheets to the previous layout.
			data.Clear();
			if(document != null) {
				int pageIndex = 0;
				int pageCount = document.Pages.Count;
				Page front = null;
				Page back = null;
				Page frontReverse = null;
				Page backReverse = null;
				bool noCoverFaces = false;
				switch(document.CoverType) {
					case DocumentCoverType.Photo:
						Page photo = document.SpecialPages[PageStyle.PhotoCover];
						if(photo != null) {
							data.Add(new Page[] { photo });
						}
						frontReverse = document.SpecialPages[PageStyle.FrontCoverReverse];
						backReverse = document.SpecialPages[PageStyle.BackCoverReverse];
						// Photo and hard covers still reserve the reverse slots, but those slots
						// are printed empty.
						noCoverFaces = true;
						break;
					case DocumentCoverType.Soft:
						front = document.SpecialPages[PageStyle.FrontCover];
						back = document.SpecialPages[PageStyle.BackCover];
						frontReverse = (front != null) ? document.SpecialPages[PageStyle.FrontCoverReverse] : null;
						backReverse = (back != null) ? document.SpecialPages[PageStyle.BackCoverReverse] : null;
						break;
					case DocumentCoverType.Hard:
						frontReverse = document.SpecialPages[PageStyle.FrontCoverReverse];
						backReverse = document.SpecialPages[PageStyle.BackCoverReverse];
						noCoverFaces = true;
						break;
				}
				if(front != null) {
					data.Add(new Page[] { null, front });
				}
				// Each reverse page takes one extra slot in the two-per-sheet sequence, so it
				// widens the count the loop walks.
				if(frontReverse != null) {
					pageCount += 1;
				}
				if(backReverse != null) {
					pageCount += 1;
				}
				while(pageIndex < pageCount) {
					Page[] sheet = new Page[2];
					for(int i = 0; i < 2; i++) {
						if(pageIndex == 0 && frontReverse != null) {
							sheet[i] = noCoverFaces ? null : frontReverse;
						}
						else if(pageIndex + 1 == pageCount && backReverse != null) {
							sheet[i] = noCoverFaces ? null : backReverse;
							backReverse = null;
						}
						else if(pageIndex < pageCount) {
							// Example with three pages and both reverses: pageCount is 5, giving
							// {frontReverse, P0}, {P1, P2}, {backReverse, null}.
							sheet[i] = document.Pages[frontReverse != null ? pageIndex - 1 : pageIndex];
						}
						pageIndex++;
					}
					data.Add(sheet);
				}
				if(back != null) {
					data.Add(new Page[] { back, null });
				}
			}
		}

		#endregion
	}
}
