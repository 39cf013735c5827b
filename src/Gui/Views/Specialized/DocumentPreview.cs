/*
 * Shows a document read-only as a page preview, one spread at a time, with a navigator overlay and
 * an optional editor painted on top. Clicking the left or right page, or pressing the arrow keys,
 * moves the paginator back or forward. Frame painting picks a layout for each page style. Cover
 * spreads share a cover layout and reverse covers appear only for soft covers. With other cover
 * types, interior pages are drawn inset within their margins over the cover reverse pages.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using Fenrinix.Core;
using Fenrinix.Core.Utils;

namespace Fenrinix.Gui.Views.Specialized {

  public class DocumentPreview : DocumentView {
    
    public DocumentPreview() {
      // No horizontal gap between pages, and 16 vertically.
      spacing = new Size(0, 16);
    }

    protected override bool CanClose {
      get {
        return true;
      }
    }

    protected override bool IsReadOnly {
      get {
        return true;
      }
    }

    protected override void OnPaginatorDocumentChanged(Document document, DocumentEventArgs e) {
      base.OnPaginatorDocumentChanged(document, e);
      // Repaints the whole frame only when page rectangles moved; other changes are left to the
      // base handler.
      if (e.RectsDidChange) {
        InvalidateFrame();
      }
    }

    protected override void OnMouseDown(MouseEventArgs e) {
      Focus();
      // The navigator gets the click first, and pages are checked only when it does not take the
      // click.
      if (navigator == null || !navigator.OnMouseDown(ConvertPoint(e.Location))) {
        Point p;
        if (e.Button == MouseButtons.Left && paginator != null && ConvertPoint(e.Location, out p)) {
          for (int i = 0; i < pages.Length; i++) {
            if (pages[i] != null && pageRects[i].Contains(p)) {
              if (pages[i] != null) {
                int index = paginator.IndexOf(pages[i]);
                if (index != -1) {
                  // Clicking the second page of a spread advances the paginator and clicking the
                  // first page moves it back; the early return keeps page clicks from reaching the
                  // base handler.
                  paginator.SelectedIndex += (i > 0 ? 1 : -1);
                }
              }
              return;
            }
          }
        }
        base.OnMouseDown(e);
      }
    }

    protected override void OnPaintFrame(ScrollViewPaintFrameEventArgs e) {
      DeviceFlags flags = DeviceFlags.PaintBackground | DeviceFlags.PaintBorder | DeviceFlags.PaintShadow;
      Document document = Document;
      // Thumbnails are skipped in fast mode, and in optimized temporary mode while the client size
      // still equals the recorded resize size.
      if (drawMode != DrawMode.Fast && (drawMode != DrawMode.OptimizedTemporary || !resize.Equals(ClientRectangle.Size))) {
        flags |= DeviceFlags.PaintThumbnails;
      }
      if (document != null) {
        Device gfx = new BitmapDevice(e.Graphics, flags, e.DirtyRect);
        bool first = false;
        RectangleF rect = RectangleF.Empty;
        int count = 0;
        for (int i = 0; i < pages.Length; i++) {
          Rectangle imageRect = pageRects[i];
          Page page = pages[i];
          if (page != null) {
            switch (page.Style) {
            case PageStyle.PhotoCover: {
              Rectangle pageRect = page.Bounds;
              Rectangle rect0, rect1;
              Page.GetCoverLayout(page, out rect0, out rect1);
              gfx.BeginPage(rect0.Size, imageRect);
              // Both halves of a photo cover are painted from the same page, shifted so that index
              // 1 shows the rect1 part and other indices show the rect0 part.
              if (i == 1) {
                gfx.Offset = new PointF(-rect1.X, -rect1.Y);
              } else {
                gfx.Offset = new PointF(-rect0.X, -rect0.Y);
              }
              // The background reaches 8 units beyond the page on every side and is shifted by the
              // same offset as the page content.
              gfx.BackgroundRect = Rectangle.Inflate(pageRect, 8, 8);
              gfx.BackgroundRect.Offset(gfx.Offset);
              page.Paint(gfx);
              gfx.EndPage();
            } break;
            case PageStyle.FrontCover:
            case PageStyle.BackCover:
              gfx.BeginPage(page.Size, imageRect);
              page.Paint(gfx);
              gfx.EndPage();
              break;
            case PageStyle.FrontCoverReverse:
            case PageStyle.BackCoverReverse:
              // Reverse cover pages appear in the preview only for soft covers.
              if (document.CoverType == DocumentCoverType.Soft) {
                gfx.BeginPage(page.Size, imageRect);
                page.Paint(gfx);
                gfx.EndPage();
              }
              break;
            default:
              if (document.CoverType == DocumentCoverType.Soft) {
                gfx.BeginPage(page.Size, imageRect);
                page.Paint(gfx);
                gfx.EndPage();
              } else {
                // Other cover types draw interior pages inset. The margin-adjusted paper rectangle
                // is shifted horizontally by the inner margin, positive at index 1 and negative
                // otherwise, then scaled from paper to view coordinates.
                RectangleF pageRect0 = Geometry.Offset(page.Margin.Adjust(document.Paper.Bounds, i, true), i == 1 ? page.Margin.Inner : -page.Margin.Inner, 0);
                RectangleF pageRect1 = Rectangle.Round(Geometry.ConvertRect(pageRect0, document.Paper.Bounds, imageRect));
                // The first flag makes the cover reverse backdrop paint once per frame, before any
                // inset page, and only when both reverse pages exist and two pages are shown.
                if (!first) {
                  Page frontCoverReverse = document.SpecialPages[PageStyle.FrontCoverReverse];
                  Page backCoverReverse = document.SpecialPages[PageStyle.BackCoverReverse];
                  if (frontCoverReverse != null && backCoverReverse != null && pages.Length == 2) {
                    Device gfx1 = new BitmapDevice(e.Graphics, DeviceFlags.PaintBackground, e.DirtyRect);
                    Rectangle shadowRect = Rectangle.Union(pageRects[0], pageRects[1]);
                    Shadow.Generic.Paint(e.Graphics, shadowRect);
                    gfx1.BeginPage(frontCoverReverse.Size, pageRects[0], 0);
                    frontCoverReverse.Paint(gfx1);
                    gfx1.EndPage();
                    gfx1.ShowMarks();
                    gfx1.BeginPage(backCoverReverse.Size, pageRects[1], 1);
                    backCoverReverse.Paint(gfx1);
                    gfx1.EndPage();
                    gfx1.ShowMarks();
                    e.Graphics.DrawRectangle(DevicePens.Border, Rectangle.Inflate(Rectangle.Round(shadowRect), -1, -1));
                  }
                  first = true;
                }
                // Clipping to the page slot keeps the shifted page from drawing into its
                // neighbour, and the graphics state is restored right after.
                GraphicsState state0 = e.Graphics.Save();
                e.Graphics.IntersectClip(imageRect);
                gfx.BeginPage(pageRect0.Size, pageRect1, i);
                if (i == 1) {
                  gfx.Offset = new PointF(-page.Margin.Inner, 0);
                }
                page.Paint(gfx);
                gfx.EndPage();
                e.Graphics.Restore(state0);
                rect.Width += imageRect.Width - pageRect1.Width;
                ++count;
                if (count == 1) {
                  rect.X = imageRect.X + imageRect.Width - rect.Width / 2;
                  rect.Y = pageRect1.Y;
                  rect.Height = pageRect1.Height;
                }
              }
              break;
            }
          }
        }
        // Marks are shown once after all pages, and the editor paints last so that it sits over
        // the preview.
        gfx.ShowMarks();
        if (editor != null) {
          editor.OnPaint(e);
        }
      }
      if (navigator != null) {
        // The navigator is anchored 32 pixels in from the bottom-left corner of the visible area,
        // so it stays in place while scrolling.
        navigator.Location = new Point(e.VisibleRect.X + 32, e.VisibleRect.Y + e.VisibleRect.Height - navigator.Size.Height - 32);
        navigator.OnPaint(e.Graphics, e.DirtyRect);
      }
    }

    protected override void OnKeyDown(KeyEventArgs e) {
      switch (e.KeyCode) {
      case Keys.Left:
        OnPrevPageClicked(this, EventArgs.Empty);
        break;
      case Keys.Right:
        OnNextPageClicked(this, EventArgs.Empty);
        break;
      default:
        base.OnKeyDown(e);
        break;
      }
    }

    protected override ContextMenuStrip GetContextMenu() {
      ContextMenuStrip menu = GetContextMenu(true, false, false, false, false, false);
      menu.Items.Add(new ToolStripSeparator());
      // Ctrl+X is shown as the shortcut for closing the preview.
      menu.Items.Add(new ToolStripMenuItem(Localized.String["ClosePreview.Action"], Localized.Image["Close.Small"], new EventHandler(OnCloseClicked), Keys.Control | Keys.X));
      return menu;
    }

    /// <summary>
    /// Splits rect into count equal horizontal bands and draws a background-coloured hole centred
    /// in each, 0.7 by 0.33 of bind; with bind 20 the holes are 14 by 6.6.
    /// </summary>
    protected void PaintSpiralBinding(Graphics graphics, RectangleF rect, float bind, int count) {
      using (Brush brush = new SolidBrush(BackColor)) {
        SizeF size = new SizeF(bind * 0.7f, bind * 0.33f);
        RectangleF r = new RectangleF(rect.X, rect.Y, rect.Width, rect.Height / count);
        for (int i = 0; i < count; i++) {
          RectangleF r1 = Geometry.AlignRectangle(r, ContentAlignment.MiddleCenter, size);
          graphics.FillRectangle(brush, r1);
          graphics.DrawRectangle(DevicePens.Border, r1.X, r1.Y, r1.Width, r1.Height);
          r.Y += r.Height;
        }
      }
    }

    protected override void InvalidateNavigator() {
      if (navigator != null) {
        navigator.Text = (paginator != null ? paginator.LocalizedItem : null);
      }
    }
  }
}
