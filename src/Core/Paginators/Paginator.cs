/*
 * Groups a document's pages into an ordered list of page arrays and tracks which group is
 * selected. Assigning a Document subscribes to its Changed event. When pages or the cover change,
 * the abstract Invalidate is called, then the selection is pulled back into range before
 * DocumentChanged is raised again. Lookups match pages by reference. Layout sizes and rectangles
 * are passed on to the document's paper, in horizontal mode unless the document is a photo
 * calendar. Dispose detaches the document and drops every listener.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Fenrinix.Core.Paginators
{
    #region Paginator
    public abstract class Paginator : IDisposable, IEnumerable
    {
        /// <summary>
        /// Set through the Document property so that subscribing to and unsubscribing from Changed
        /// stay paired.
        /// </summary>
        protected Document document = null;
        /// <summary>
        /// -1 means nothing is selected. The SelectedIndex setter accepts only indices inside data,
        /// so it can never set this back to -1.
        /// </summary>
        protected int selectedIndex = -1;
        /// <summary>
        /// One entry per selectable index. Groups may hold null slots, which enumeration, numbering
        /// and lookups skip.
        /// </summary>
        protected List<Page[]> data = new List<Page[]>();

        /// <summary>
        /// OnDocumentChanged calls this before it clamps the selection against data.Count.
        /// </summary>
        public abstract void Invalidate();

        #region Events
        public event EventHandler SelectedIndexChanged;
        public event DocumentEventHandler DocumentChanged;
        #endregion

        #region Constructor / Destructor / Dispose
        public Paginator()
        {
        }

        ~Paginator()
        {
            // Passing false skips the managed cleanup in Dispose(bool), which runs only from an
            // explicit Dispose.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Properties
        public Document Document
        {
            get
            {
                return document;
            }
            set
            {
                // Assigning the same instance again does nothing. Otherwise the handler moves from
                // the old document to the new one, and OnDocumentChanged runs once with fresh
                // default args.
                if (!ReferenceEquals(document, value))
                {
                    if (document != null)
                    {
                        document.Changed -= OnDocumentChanged;
                    }

                    document = value;

                    if (document != null)
                    {
                        document.Changed += OnDocumentChanged;
                    }

                    OnDocumentChanged(document, new DocumentEventArgs());
                }
            }
        }

        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                // Values that are unchanged or out of range are ignored without an event. For
                // example, with 3 groups, setting 3 or -1 leaves the selection as it is.
                if (selectedIndex != value && value >= 0 && value < data.Count)
                {
                    selectedIndex = value;
                    OnSelectedIndexChanged(EventArgs.Empty);
                }
            }
        }

        public Page[] SelectedItem
        {
            get
            {
                // Returns null rather than throwing when nothing is selected or when data has
                // shrunk below the index.
                if (selectedIndex < 0 || selectedIndex >= data.Count)
                {
                    return null;
                }

                return data[selectedIndex];
            }
        }

        public Page[] this[int index]
        {
            get
            {
                if (index < 0 || index >= data.Count)
                {
                    return null;
                }

                return data[index];
            }
        }

        public int Count
        {
            get
            {
                return data.Count;
            }
        }
        #endregion

        #region Public
        /// <summary>
        /// Returns the first group holding this exact instance. A null page yields -1.
        /// </summary>
        public int IndexOf(Page page)
        {
            if (page != null)
            {
                for (int i = 0; i < data.Count; i++)
                {
                    foreach (Page p in data[i])
                    {
                        if (ReferenceEquals(p, page))
                        {
                            return i;
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the first group that shares any non-null page with the given pages. The scan
        /// runs over groups first, so for {a, b} with b in group 0 and a in group 2, the result is
        /// 0.
        /// </summary>
        public int IndexOf(Page[] pages)
        {
            Page[] group;

            for (int index = 0, count = data.Count; index < count; index++)
            {
                group = data[index];

                foreach (Page page in pages)
                {
                    if (page != null)
                    {
                        foreach (Page item in group)
                        {
                            if (ReferenceEquals(page, item))
                            {
                                return index;
                            }
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Resizes the document's page list to count, all inside one BeginUpdate/EndUpdate pair.
        /// </summary>
        public virtual void SetPageCount(int count)
        {
            if (document != null && document.Pages.Count != count)
            {
                Page template = document.Pages.Last;
                int origCnt = document.Pages.Count;

                List<Page> list = new List<Page>();

                document.BeginUpdate();

                // Pages past the new count are queued for removal. For example, 10 pages with
                // count 7 queues indices 7 to 9.
                for (int i = count; i < origCnt; i++)
                {
                    list.Add(document.Pages[i]);
                }

                // New pages copy background, number style and spread from the last page as it was
                // before the resize. For example, going from 7 to 10 adds three copies.
                for (int j = origCnt; j < count; j++)
                {
                    Page page = new Page();

                    if (template != null)
                    {
                        page.Background = template.Background;
                        page.Number = template.Number;
                        page.Spread = template.Spread;
                    }

                    list.Add(page);
                }

                // Since count differs from origCnt, only one of the loops above added anything.
                // Pages already owned by the document are removed, and freshly built ones are
                // added.
                foreach (Page page in list)
                {
                    if (ReferenceEquals(page.Document, document))
                    {
                        document.Pages.Remove(page);
                    }
                    else
                    {
                        document.Pages.Add(page);
                    }
                }

                document.EndUpdate();
            }
        }

        public void SetPageNumberStyle(PageNumberStyle numberStyle)
        {
            SetPageNumberStyle(numberStyle, null);
        }

        public bool HorizontalLayout
        {
            get
            {
                // True whenever there is no document or the document is not a photo calendar.
                if (document == null || document.Style != DocumentStyle.Photocalendar)
                {
                    return true;
                }

                return false;
            }
        }

        public string LocalizedItem
        {
            get
            {
                List<KeyValuePair<string, Page[]>> localizedData = LocalizedData;

                // LocalizedData is read at selectedIndex, so its entries are taken to line up with
                // data.
                if (localizedData == null || selectedIndex < 0 || selectedIndex >= localizedData.Count)
                {
                    return null;
                }

                return localizedData[selectedIndex].Key;
            }
        }

        public Size GetLayoutSize(Page page)
        {
            // A single page is measured with zoom 0 and no spacing.
            return GetLayoutSize(
                new Page[] { page },
                0,
                Size.Empty
            );
        }

        public virtual Size GetLayoutSize(Page[] pages, int zoom100, Size spacing)
        {
            if (document == null)
            {
                return Size.Empty;
            }

            return document.Paper.GetLayoutSize(pages, zoom100, spacing, HorizontalLayout);
        }

        public virtual Rectangle[] GetLayoutRects(Page[] pages, Rectangle bounds, Size spacing)
        {
            if (document == null)
            {
                // Returns one empty rectangle per page so that callers can still index the result
                // in step with pages.
                Rectangle[] rects = new Rectangle[pages.Length];

                for (int i = 0; i < pages.Length; i++)
                {
                    rects[i] = Rectangle.Empty;
                }

                return rects;
            }

            return document.Paper.GetLayoutRects(pages, bounds, spacing, HorizontalLayout);
        }

        public virtual List<KeyValuePair<string, Page[]>> LocalizedData
        {
            get
            {
                // Without an override, LocalizedItem is always null.
                return null;
            }
        }

        public virtual void SetPageNumberStyle(PageNumberStyle numberStyle, Page context)
        {
            foreach (Page[] group in data)
            {
                foreach (Page page in group)
                {
                    // Only regular pages take the new numbering; all other pages
                    // keep theirs.
                    if (page != null && page.Style == PageStyle.Regular)
                    {
                        // Only pages currently held in data are renumbered, not every page of the
                        // document.
                        page.Number = numberStyle;
                    }
                }
            }
        }
        #endregion

        #region Protected
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Going through the property unsubscribes from Changed and runs OnDocumentChanged
                // once more before the listeners below are cleared.
                Document = null;

                // reset listeners
                DocumentChanged = null;
                SelectedIndexChanged = null;
            }
        }

        protected void OnSelectedIndexChanged(EventArgs e)
        {
            if (SelectedIndexChanged != null)
            {
                SelectedIndexChanged(this, e);
            }
        }

        protected void OnDocumentChanged(Document document, DocumentEventArgs e)
        {
            // Only page or cover changes trigger re-paging. For example, if data shrinks from 5
            // groups to 3 with 4 selected, the selection becomes 2. If nothing was selected and
            // data is non-empty, the selection becomes 0. If data becomes empty, the setter
            // rejects -1 and the old index stays, so SelectedItem returns null.
            if (e.PagesDidChange || e.CoverDidChange)
            {
                Invalidate();

                if (selectedIndex >= data.Count)
                {
                    SelectedIndex = data.Count - 1;
                }
                else if (selectedIndex < 0 && data.Count > 0)
                {
                    SelectedIndex = 0;
                }
            }

            if (DocumentChanged != null)
            {
                // The document is passed on as the sender, not the paginator.
                DocumentChanged(document, e);
            }
        }
        #endregion

        #region IEnumerable
        IEnumerator IEnumerable.GetEnumerator()
        {
            // Builds a flat list of the non-null pages in group order. Changes to data during
            // enumeration do not affect that list.
            List<Page> l = new List<Page>();

            foreach (Page[] group in data)
            {
                foreach (Page page in group)
                {
                    if (page != null)
                    {
                        l.Add(page);
                    }
                }
            }

            return l.GetEnumerator();
        }
        #endregion
    }
    #endregion
}
