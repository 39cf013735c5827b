using System.Drawing;
using Fenrinix.Core;

namespace Fenrinix
{
    /// <summary>
    /// Screen paginator of the preview: a photo cover shown two to a view fills both halves, back
    /// cover on the left and front cover on the right, as the book lies open. Views are named as
    /// in the editor, for the preview's navigator and page menu.
    /// </summary>
    public class DocumentPreviewPaginator : DocumentViewPaginator
    {
        public override void Invalidate()
        {
            base.Invalidate();
            if (pagesPerIndex == 2 && data.Count > 0 && data[0].Length == 1 && data[0][0] != null && data[0][0].Style == PageStyle.PhotoCover)
                data[0] = new Page[] { data[0][0], data[0][0] };
        }

        public override Size GetLayoutSize(Page[] pages, int zoom100, Size spacing)
        {
            return base.GetLayoutSize(GetHalves(pages), zoom100, spacing);
        }

        public override Rectangle[] GetLayoutRects(Page[] pages, Rectangle bounds, Size spacing)
        {
            return base.GetLayoutRects(GetHalves(pages), bounds, spacing);
        }

        /// <summary>
        /// Each half of a photo cover is laid out at the paper's size, as an empty slot is.
        /// </summary>
        protected static Page[] GetHalves(Page[] pages)
        {
            Page[] result = (Page[])pages.Clone();
            for (int i = 0; i < result.Length; i++)
                if (result[i] != null && result[i].Style == PageStyle.PhotoCover)
                    result[i] = null;
            return result;
        }
    }
}
