/*
 * Shows a paginator's pages as thumbnails, one list entry per paginator index, where an entry may
 * hold several pages laid out side by side or stacked. The single column reads Value, which hands
 * back DrawCell as a draw handler. DrawCell paints the entry whose number GetCellItem stored in
 * index, so that call has to come first. Selection is mirrored between the list and the paginator
 * in both directions. The paginator's DocumentChanged event picks between a full refresh and a
 * partial repaint, and dragging one normal page onto another swaps them in the document.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Core.Paginators;

namespace Fenrinix.Gui.Views.Specialized
{
  public class PageDataView : DataView, IDataViewSource
  {
    #region IDataViewSource interface
    public int Count
    {
      get
      {
        // One list entry per paginator index, not per page.
        return paginator == null ? 0 : paginator.Count;
      }
    }

    public object Value
    {
      get
      {
        // The column has no plain value; it receives a delegate that paints the cell itself.
        return new DataViewDrawCellHandler(this.DrawCell);
      }
    }

    public bool HorizontalLayout
    {
      get
      {
        // With no paginator the layout counts as horizontal, so every page would get its own
        // label.
        return paginator == null || paginator.HorizontalLayout;
      }
    }

    public int PagesPerIndex
    {
      get
      {
        ScreenPaginator screenPaginator = paginator as ScreenPaginator;
        // Only a ScreenPaginator can group pages per index. Every other paginator counts as one
        // page per index.
        return screenPaginator == null ? 1 : screenPaginator.PagesPerIndex;
      }
    }

    public Rectangle GetCellRect(int index, Rectangle rect)
    {
      return rect;
    }

    public object GetCellItem(int index)
    {
      // Reset first so an out-of-range request leaves no stale entry behind for DrawCell.
      this.index = -1;

      if (paginator != null)
      {
        if (index >= 0 && index < paginator.Count)
        {
          this.index = index;
          return this;
        }
      }
      return null;
    }

    public object GetDataItem(int index)
    {
      // Returns the Page array of the entry, or null outside the range.
      return paginator == null || index < 0 || index >= paginator.Count ? null : paginator[index];
    }

    public object GetDragItem(int index)
    {
      return null;
    }
    #endregion

    public PageDataView()
    {
      index = -1;
      paginator = null;

      // Properties
      this.AllowEmptySelection = false;
      this.AllowSelection = true;
      this.AutoScroll = false;
      this.DataSource = this;
      this.DoubleBuffer = true;
      this.HasVerticalScroller = true;

      // Columns
      this.Columns.Add(new DataViewColumn("Value"));
    }

    public Page GetPageAtPoint(Point point)
    {
      // The point is in content coordinates, as the drag handlers pass it after ConvertPoint. The
      // geometry repeats DrawCell exactly: 4 pixels off each side, one text line reserved at the
      // bottom, and a 2-pixel gap between pages. Both places must change together or hits will
      // miss the drawn pages.
      int index = this.GetItemIndex(point);
      if (index != -1)
      {
        Document document = paginator != null ? paginator.Document : null;
        if (document != null)
        {
          Rectangle itemRect = this.GetItemRect(index);
          Page[] pages = paginator[index];
          int lineHeight = Font.Height;
          Rectangle pageRect = Rectangle.Inflate(Rectangle.Round(itemRect), -4, 0);
          pageRect.Height -= lineHeight;
          // A null slot can still own a rect; a hit there returns null.
          Rectangle[] pageRects = document.Paper.GetLayoutRects(pages, pageRect, new Size(2, 0), paginator.HorizontalLayout);
          for (int i = 0; i < pages.Length; i++)
          {
            if (pageRects[i].Contains(point))
            {
              return pages[i];
            }
          }
        }
      }
      return null;
    }

    #region Interface
    public Paginator Paginator
    {
      get { return paginator; }
      set
      {
        if (!object.ReferenceEquals(paginator, value))
        {
          if (paginator != null)
          {
            paginator.DocumentChanged -= this.OnPaginatorDocumentChanged;
            paginator.SelectedIndexChanged -= this.OnPaginatorSelectedIndexChanged;
          }
          paginator = value;
          // After the refresh the row height ratio is derived from the new document, if it has
          // one.
          this.RefreshDataSource();
          if (paginator != null)
          {
            Document document = paginator.Document;
            paginator.DocumentChanged += this.OnPaginatorDocumentChanged;
            paginator.SelectedIndexChanged += this.OnPaginatorSelectedIndexChanged;
            if (document != null)
            {
              this.InvalidateRatio(document.Style, document.Paper);
            }
          }
        }
      }
    }
    #endregion

    #region Paint methods
    protected void DrawCell(DataViewColumn column, Graphics graphics, RectangleF bounds, bool highlight)
    {
      Document document = paginator != null ? paginator.Document : null;
      if (document != null)
      {
        Device device = new BitmapDevice(graphics, 
          DeviceFlags.PaintBackground |
          DeviceFlags.PaintBorder |
          DeviceFlags.PaintThumbnails | 
          DeviceFlags.PaintPlaceholdersWithoutImages,
          bounds);
        // index was set by GetCellItem for this cell.
        Page[] pages = paginator[index];
        bool horizontalLayout = this.HorizontalLayout;
        int lineHeight = Font.Height;
        Rectangle pageRect = Rectangle.Inflate(Rectangle.Round(bounds), -4, 0);
        pageRect.Height -= lineHeight;
        Rectangle[] pageRects = document.Paper.GetLayoutRects(pages, pageRect, new Size(2, 0), horizontalLayout);
        int pageIndex;
        for (int i = 0; i < pages.Length; i++)
        {
          Page page = pages[i];
          // A null slot still goes through BeginPage and EndPage; only the Paint call is skipped.
          if (device.BeginPage(document.Paper.GetLayoutSize(page), pageRects[i]))
          {
            if (page != null)
            {
              page.Paint(device);
            }
            device.EndPage();
          }
          // In horizontal layout every page gets a label. Stacked, only the last page does, or the
          // first one when a two-slot entry has an empty second slot.
          if (horizontalLayout || i + 1 == pages.Length || (pages.Length == 2 && pages[1] == null))
          {
            // A page missing from document.Pages gives 0, and then the label comes from the page
            // style instead.
            pageIndex = document.Pages.IndexOf(pages[i]) + 1;
            String text = null;
            if (pageIndex > 0)
            {
              if (document.Style == DocumentStyle.Photocalendar && PagesPerIndex == 2)
              {
                int add;
                // Pages 1 and 2 get offset 0, pages 3 and 4 offset 1, and so on, from the start
                // month. The carry returned in add is added to the start year.
                int month = Fenrinix.Core.Utils.Calendar.Concat(document.Calendar.Month, (pageIndex - 1) / 2, out add);
                int year = document.Calendar.Year + add;
                text = string.Format("{0} {1}", Localized.String[(Core.Utils.CalendarMonth)month], year);
              } else if (document.Style == DocumentStyle.Postcard)
              {
                // Page 1 is the outside or front, every later page the inside or back.
                if (pageIndex == 1)
                {
                  text = document.IsFolded ? 
                    Localized.String["Outside.Info"] : 
                    DocumentViewPaginator.GetLocalizedString(PageStyle.FrontCover, true, true, 0);
                }
                else
                {
                  text = document.IsFolded ?
                    Localized.String["Inside.Info"] :
                    DocumentViewPaginator.GetLocalizedString(PageStyle.BackCover, true, true, 0);
                }
              }
              else
              {
                text = pageIndex.ToString();
              }
            }
            else if (page != null)
            {
              // Reverse cover pages get no label.
              if (page.Style != PageStyle.BackCoverReverse && page.Style != PageStyle.FrontCoverReverse)
              {
                text = DocumentViewPaginator.GetLocalizedString(page, true);
              }
            }
            if (text != null)
            {
              // The label starts under the page. Its height is half the space left below the last
              // page rect plus one text line.
              Rectangle textRect = new Rectangle(pageRects[i].X, pageRects[i].Y + pageRects[i].Height,
                pageRects[i].Width, ((pageRect.Y + pageRect.Height) - pageRects[pages.Length - 1].Y - pageRects[pages.Length - 1].Height) / 2 + lineHeight);
              // Multi-line labels are laid out side by side, each line getting an equal share of
              // the width. For example, 120 pixels with two lines gives 60 each.
              String[] lines = Regex.Split(text, "\r\n");
              textRect.Width /= lines.Length;
              foreach (var line in lines)
              {
                graphics.DrawString(line.Trim(), this.Font, highlight ?
                  SystemBrushes.HighlightText : new SolidBrush(this.ForeColor), textRect, column.TextFormat);
                textRect.X += textRect.Width;
              }
            }
          }
        }
      }
    }
    #endregion

    #region Handle events
    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      Point point;
      // A left-button drag over a transformable normal page starts a move with that page as the
      // data.
      if (e.Button == MouseButtons.Left && ConvertPoint(e.Location, out point))
      {
        Page page = GetPageAtPoint(point);
        if (Page.TestTransformable(page) && page.Style == PageStyle.Normal)
        {
          DoDragDrop(page, DragDropEffects.Move);
        }
      }
    }

    public override bool AllowDrop
    {
      get { return true; }
    }

    protected override void OnDragDrop(DragEventArgs e)
    {
      base.OnDragDrop(e);
      // Drops are accepted with the same checks as OnDragOver.
      if (e.Data.GetDataPresent(typeof(Page).FullName))
      {
        Point point = ConvertPoint(this.PointToClient(new Point(e.X, e.Y)));
        Page page1 = (Page)e.Data.GetData(typeof(Page).FullName);
        Page page2 = GetPageAtPoint(point);

        if (Page.TestTransformable(page2) && page2.Style == PageStyle.Normal)
        {
          if (!object.ReferenceEquals(page1, page2))
          {
            if (paginator != null)
            {
              Document document = paginator.Document;
              // The swap happens only when both pages belong to the document now shown.
              if (object.ReferenceEquals(page1.Document, page2.Document) &&
                  object.ReferenceEquals(page1.Document, document))
              {
                document.BeginUpdate();
                document.Pages.Swap(page1, page2);
                document.EndUpdate();
              }
            }
          }
        }
      }
    }

    protected override void OnDragEnter(DragEventArgs e)
    {
      base.OnDragEnter(e);
    }

    protected override void OnDragLeave(EventArgs e)
    {
      base.OnDragLeave(e);
    }

    protected override void OnDragOver(DragEventArgs e)
    {
      base.OnDragOver(e);
      if (e.Data.GetDataPresent(typeof(Page).FullName))
      {
        Point point = ConvertPoint(this.PointToClient(new Point(e.X, e.Y)));
        Page page1 = (Page)e.Data.GetData(typeof(Page).FullName);
        Page page2 = GetPageAtPoint(point);

        // Move is offered only over a different, transformable, normal page. Covers and the
        // dragged page itself refuse the drop.
        e.Effect = Page.TestTransformable(page2) && page2.Style == PageStyle.Normal
          && !object.ReferenceEquals(page1, page2) ? DragDropEffects.Move : DragDropEffects.None;
      }
    }

    protected void OnPaginatorSelectedIndexChanged(object sender, EventArgs e)
    {
      // Mirrors the paginator's selection in the list. OnSelectedIndexChanged writes list changes
      // back.
      this.SelectedIndex = paginator.SelectedIndex;
    }

    protected void OnPaginatorDocumentChanged(Document document, DocumentEventArgs e)
    {
      if (paginator != null && document != null)
      {
        this.InvalidateRatio(document.Style, document.Paper);
        // Structural changes rebuild the list; a paper change repaints everything; a rect change
        // repaints only the visible entries that contain dirty pages.
        if (e.PagesDidChange || e.CalendarDidChange || e.CoverDidChange)
        {
          this.RefreshDataSource();
        }
        else if (e.PaperDidChange)
        {
          this.InvalidateFrame();
        }
        else if (e.RectsDidChange)
        {
          // Assumes the visible indexes are ascending and contiguous, with rects in the same
          // order. For example, visible 10 to 14 and a dirty page at index 12 gives rects[2].
          int[] indexes = this.VisibleItemIndexes;
          if (indexes.Length > 0)
          {
            Rectangle[] rects = this.GetItemRects(indexes);
            Rectangle dirtyRect = Rectangle.Empty;

            int itemIndex;
            Rectangle rect;
            foreach (var dirtyRectEntry in e.DirtyRects)
            {
              itemIndex = paginator.IndexOf(dirtyRectEntry.Page);
              if (itemIndex >= indexes[0] && itemIndex <= indexes[indexes.Length - 1])
              {
                rect = rects[itemIndex - indexes[0]];
                dirtyRect = dirtyRect.IsEmpty ? rect : Rectangle.Union(rect, dirtyRect);
              }
            }
            if (!dirtyRect.IsEmpty)
            {
              this.InvalidateFrame(dirtyRect);
            }
          }
        }
      }
      else
      {
        // Without a paginator or document the selection falls back to the first entry.
        SelectedIndex = 0;
      }
    }

    protected override void OnSelectedIndexChanged(EventArgs e)
    {
      if (paginator != null)
      {
        // Keeps the paginator following the list selection.
        paginator.SelectedIndex = SelectedIndex;
      }
      base.OnSelectedIndexChanged(e);
    }
    #endregion

    #region Helper methods
    protected void InvalidateRatio(DocumentStyle style, Paper paper)
    {
      // Portrait gives 1, square 3/4, anything else 3/5. Two-page calendars multiply by 5/2, so a
      // landscape calendar gets 3/5 × 5/2 = 1.5.
      float ratio = 1.0F;
      if (paper.IsPortrait)
      {
        ratio = 1.0f;
      }
      else if (paper.IsSquare)
      {
        ratio = 3 / 4f;
      }
      else
      {
        ratio = 3 / 5f;
      }

      // Adjust for photocalendars
      if (style == DocumentStyle.Photocalendar && PagesPerIndex == 2)
      {
        ratio *= 5 / 2f;
      }
      
      RowHeightRatio = ratio;
    }
    #endregion

    #region Implementation
    /// <summary>
    /// The paginator is the only data source; index is the entry DrawCell paints.
    /// </summary>
    protected Paginator paginator;
    protected int index;
    #endregion
  }
}
