using System;
using System.Collections.Generic;
using System.Linq;
using Fenrinix.Core;
using Fenrinix.Core.Paginators;

namespace Fenrinix
{
    /// <summary>
    /// Screen paginator of the editor; names every view for the navigator and the page menu.
    /// </summary>
    public class DocumentViewPaginator : ScreenPaginator
    {
        /// <summary>
        /// Covers by name ("FrontCover.Info"; with side, a card's "FrontSide.Info"), other pages by
        /// number, null for number 0. A photo cover names its back and front, on two lines unless
        /// singleLine.
        /// </summary>
        public static string GetLocalizedString(PageStyle style, bool singleLine, bool side, int number)
        {
            switch (style)
            {
                case PageStyle.FrontCover:
                    return Localized.String[side ? "FrontSide.Info" : "FrontCover.Info"];
                case PageStyle.BackCover:
                    return Localized.String[side ? "BackSide.Info" : "BackCover.Info"];
                case PageStyle.FrontCoverReverse:
                case PageStyle.BackCoverReverse:
                    return Localized.String[style.ToString() + ".Info"];
                case PageStyle.PhotoCover:
                    return GetLocalizedString(PageStyle.BackCover, singleLine, side, 0) + (singleLine ? " / " : "\r\n")
                        + GetLocalizedString(PageStyle.FrontCover, singleLine, side, 0);
            }
            return number > 0 ? number.ToString() : null;
        }

        /// <summary>
        /// Names a page by its style and its 1-based place among the document's pages; postcard
        /// covers are named as sides.
        /// </summary>
        public static string GetLocalizedString(Page page, bool singleLine)
        {
            Document document = page.Document;
            return GetLocalizedString(page.Style, singleLine,
                document != null && document.Style == DocumentStyle.Postcard,
                document != null ? document.Pages.IndexOf(page) + 1 : 0);
        }

        /// <summary>
        /// One entry per view, named by its pages joined with " - "; a page shown twice (the
        /// preview's photo cover) is named once.
        /// </summary>
        public override List<KeyValuePair<string, Page[]>> LocalizedData
        {
            get
            {
                List<KeyValuePair<string, Page[]>> list = new List<KeyValuePair<string, Page[]>>();
                foreach (Page[] pages in data)
                {
                    string text = null;
                    foreach (Page page in pages.Distinct())
                    {
                        string name = page != null ? GetLocalizedString(page, true) : null;
                        if (name != null)
                            text = text == null ? name : text + " - " + name;
                    }
                    list.Add(new KeyValuePair<string, Page[]>(text, pages));
                }
                return list;
            }
        }
    }
}
