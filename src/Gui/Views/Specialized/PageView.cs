/*
 * Paints a single page, at a given paper size, into a non-scrolling view, leaving Spacing as a
 * margin on every side. Changing Page, Paper or Spacing to a different value repaints the whole
 * frame.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Fenrinix.Core;

namespace Fenrinix.Gui.Views.Specialized
{
  public class PageView : ScrollView
  {
    #region Interface
    public PageView()
    {
      page = null;
      paper = Paper.Default;
      spacing = new Size(15, 15);

      // Properties
      this.AllowDrop = false;
      this.AutoScroll = false;
      this.HasHorizontalScroller = false;
      this.HasVerticalScroller = false;
      this.Opaque = true;
    }

    public Page Page
    {
      get
      {
        return page;
      }
      set
      {
        if (!object.ReferenceEquals(page, value))
        {
          page = value;
          InvalidateFrame();
        }
      }
    }

    public Paper Paper
    {
      get
      {
        return paper;
      }
      set
      {
        if (!paper.Equals(value))
        {
          paper = value;
          InvalidateFrame();
        }
      }
    }

    public Size Spacing
    {
      get
      {
        return spacing;
      }
      set
      {
        if (!spacing.Equals(value))
        {
          spacing = value;
          InvalidateFrame();
        }
      }
    }

    protected override void OnPaintFrame(ScrollViewPaintFrameEventArgs e)
    {
      // The dirty area is cleared first so nothing of an earlier page remains when Page becomes
      // null.
      using (Brush brush = new SolidBrush(this.BackColor))
      {
        e.Graphics.FillRectangle(brush, e.DirtyRect);
      }
      if (page != null)
      {
        Device device = new BitmapDevice(e.Graphics,
          DeviceFlags.PaintBackground |
          DeviceFlags.PaintBorder |
          DeviceFlags.PaintPlaceholders |
          DeviceFlags.PaintShadow,
          e.DirtyRect);
        // The page fits into the content area shrunk by Spacing on each side. For example, 400 by
        // 300 with spacing 15 gives 370 by 270 at 15,15.
        if (device.BeginPage(page.GetSize(paper),
          Rectangle.Inflate(new Rectangle(Point.Empty, e.ContentSize), -spacing.Width, -spacing.Height)))
        {
          page.Paint(device);
          device.EndPage();
          // Marks are drawn only if BeginPage accepted the page, and after EndPage.
          device.ShowMarks();
        }
      }
    }
    #endregion

    #region Implementation
    protected Page page;
    protected Size spacing;
    protected Paper paper;
    #endregion
  }
}
