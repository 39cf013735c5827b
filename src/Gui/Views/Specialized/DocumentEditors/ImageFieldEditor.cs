/*
 * Lets the user pan and zoom the photo inside one image field while the rest of the page is
 * dimmed. Construction opens an undo group and enables the photo's hot cache. Complete closes the
 * group with the commit flag, restores the photo settings and reselects the field. Mouse drags,
 * the wheel, arrow and zoom keys and a context menu all end in changes to the field's Focus and
 * Zoom. OnZoom and OnFocus keep stepping until the visible crop actually changes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Collections.Generic;

using Fenrinix.Core;
using Fenrinix.Core.Utils;

namespace Fenrinix.Gui.Views.Specialized.DocumentEditors {

  public class ImageFieldEditor : DocumentView.Editor {

    protected ImageField imageField;
    /// <summary>
    /// Pointer positions and the starting focus of the current drag, in converted view coordinates;
    /// OnMouseUp resets them.
    /// </summary>
    protected PointF firstPoint;
    protected PointF lastPoint;
    protected PointF firstFocus;
    protected bool dragging;

    protected Photo photo;

    public ImageFieldEditor(DocumentView owner, ImageField imageField) : base(owner) {
      this.imageField = imageField;
      firstPoint = PointF.Empty;
      lastPoint = PointF.Empty;
      firstFocus = PointF.Empty;
      dragging = false;
      // The group stays open for the whole edit, so Complete keeps or undoes every focus and zoom
      // change together.
      UndoManager.Group(true);
      photo = imageField.Photo;
      Selection = null;
      if (photo != null) {
        // Complete sets these back to false and zero.
        photo.AllowHotCache = true;
        photo.RefreshDelay = Fenrinix.Core.Photo.DefaultRefreshDelay;
      }
      Focus(null);
      Invalidate();
    }

    public override bool IsPersistent {
      get {
        return true;
      }
    }

    public override void Complete(bool commit) {
      UndoManager.Ungroup(commit);
      if (Graphic.TestEditable(imageField)) {
        Selection = imageField;
      }
      if (photo != null) {
        photo.AllowHotCache = false;
        photo.RefreshDelay = 0;
      }
      Invalidate();
    }

    /// <summary>
    /// OnKeyDown acts on each key listed here; other keys fall back to the base decision.
    /// </summary>
    public override bool IsInputKey(Keys key) {
      switch (key) {
      case Keys.Cancel:
      case Keys.Back:
      case Keys.Enter:
      case Keys.Escape:
      case Keys.Left:
      case Keys.Up:
      case Keys.Right:
      case Keys.Down:
      case Keys.Delete:
      case Keys.X:
      case Keys.Z:
      case Keys.Add:
      case Keys.Subtract:
        return true;
      }
      return base.IsInputKey(key);
    }

    /// <summary>
    /// With actions false, only the close item is offered; this is the menu for clicks outside the
    /// image.
    /// </summary>
    protected ContextMenuStrip GetContextMenu(bool actions) {
      ContextMenuStrip menu = new ContextMenuStrip();
      if (actions) {
        menu.Items.Add(new ToolStripMenuItem(Localized.String["ZoomInImage.Action"], Localized.Image["ZoomIn.Small"], new EventHandler(OnZoomInClicked)));
        menu.Items.Add(new ToolStripMenuItem(Localized.String["ZoomOutImage.Action"], Localized.Image["ZoomOut.Small"], new EventHandler(OnZoomOutClicked)));
        menu.Items.Add(new ToolStripMenuItem(Localized.String["CenterImageFocus.Action"], null, new EventHandler(OnCenterFocusClicked)));
        menu.Items.Add(new ToolStripMenuItem(Localized.String["ResetImageFocusAndZoom.Action"], null, new EventHandler(OnResetFocusAndZoomClicked)));
        menu.Items.Add(new ToolStripSeparator());
      }
      menu.Items.Add(new ToolStripMenuItem(Localized.String["CloseImageFieldEditor.Action"], null, new EventHandler(OnCloseClicked)));
      return menu;
    }

    protected void OnZoomInClicked(object sender, EventArgs e) {
      // Zooming in lowers Zoom, and OnZoom stops negative steps once the crop has reached the
      // minimum photo size.
      OnZoom(-0.1f);
    }

    protected void OnZoomOutClicked(object sender, EventArgs e) {
      OnZoom(0.1f);
    }

    protected void OnCenterFocusClicked(object sender, EventArgs e) {
      imageField.Focus = PointF.Empty;
    }

    protected void OnResetFocusAndZoomClicked(object sender, EventArgs e) {
      // Zoom 1 with an empty focus is the default framing; BeginUpdate and EndUpdate wrap both
      // assignments.
      BeginUpdate();
      imageField.Zoom = 1.0f;
      imageField.Focus = PointF.Empty;
      EndUpdate();
    }

    protected void OnCloseClicked(object sender, EventArgs e) {
      Commit();
    }

    public override void OnMouseDown(MouseEventArgs e) {
      Point p = ConvertPoint(e.Location);
      List<Graphic> list = GetGraphics(p);
      // Only hits on this editor's field start a drag or show the full menu; a double click
      // elsewhere commits the edit.
      if (list != null && list.Contains(imageField)) {
        if (e.Button == MouseButtons.Right) {
          GetContextMenu(true).Show(Owner, e.Location);
        } else {
          firstPoint = p;
          lastPoint = firstPoint;
          // Keeping the starting focus lets each move recompute the focus from the whole drag
          // rather than adding up small steps.
          firstFocus = imageField.Focus;
          dragging = true;
        }
      } else {
        if (e.Button == MouseButtons.Right) {
          GetContextMenu(false).Show(Owner, e.Location);
        } else if (e.Clicks > 1) {
          Commit();
        }
      }
    }

    public override void OnMouseMove(MouseEventArgs e) {
      if (dragging) {
        Point p = ConvertPoint(e.Location);
        if (!lastPoint.Equals(p)) {
          Photo photo = imageField.Photo;
          lastPoint = p;
          if (photo != null && photo.State == PhotoState.Valid) {
            SizeF imageSize = photo.Size;
            RectangleF bounds = imageField.Bounds;
            RectangleF align = Geometry.AlignRectangle(bounds.Size, imageSize, imageField.Focus, imageField.Zoom, Fenrinix.Core.Photo.MinSize);
            PointF focus0, focus1;

            // The transform maps view points to page units, then maps the field bounds onto the
            // visible crop in image pixels, then scales by -2 over the image size. A drag across a
            // full image width therefore changes focus by 2 in the opposite direction. For a photo
            // 1000 pixels wide, a drag covering 250 image pixels to the right moves focus X by
            // -0.5.
            Transform t = imageField.GetD2U(GetPageRect(imageField.Page));
            t.Append(new Transform(bounds, align));
            t.Scale(-2.0f / imageSize.Width, -2.0f / imageSize.Height);

            focus0 = t.Apply(firstPoint);
            focus1 = t.Apply(lastPoint);

            imageField.Focus = Geometry.Add(firstFocus, Geometry.Sub(focus1, focus0));
          }
        }
      }
    }

    public override void OnMouseUp(MouseEventArgs e) {
      firstPoint = PointF.Empty;
      lastPoint = firstPoint;
      dragging = false;
    }

    public override void OnMouseWheel(MouseEventArgs e) {
      if (!dragging) {
        // One standard wheel notch of 120 gives 120 / -3600, about -0.033, so rolling forward
        // zooms in by a small step; the wheel is ignored during a drag.
        OnZoom(e.Delta / (120.0f * -30.0f));
      }
    }

    public override void OnKeyDown(KeyEventArgs e) {
      // Keys are ignored during a drag, but base.OnKeyDown still runs for every key.
      if (!dragging) {
        switch (e.KeyCode) {
        case Keys.Cancel:
        case Keys.Escape:
          Rollback();
          break;
        case Keys.Return:
          Commit();
          break;
        case Keys.Back:
        case Keys.Delete:
          // Backspace and Delete reset to the default framing rather than removing anything.
          OnResetFocusAndZoomClicked(null, null);
          break;
        case Keys.Left:
          OnFocus(new PointF(-0.05f, 0.0f));
          break;
        case Keys.Up:
          OnFocus(new PointF(0.0f, -0.05f));
          break;
        case Keys.Right:
          OnFocus(new PointF(0.05f, 0.0f));
          break;
        case Keys.Down:
          OnFocus(new PointF(0.0f, 0.05f));
          break;
        case Keys.X:
        case Keys.Add:
          OnZoomInClicked(null, null);
          break;
        case Keys.Z:
        case Keys.Subtract:
          OnZoomOutClicked(null, null);
          break;
        }
      }
      base.OnKeyDown(e);
    }

    public override void OnPaint(ScrollViewPaintFrameEventArgs e) {
      Device gfx = new BitmapDevice(e.Graphics, DeviceFlags.PaintHints | DeviceFlags.PaintPlaceholders, e.DirtyRect);
      // A half-transparent black fill dims everything in the dirty area, and then only this field
      // is painted over it.
      using (Brush brush = new SolidBrush(Color.FromArgb(128, 0, 0, 0))) {
        e.Graphics.FillRectangle(brush, e.DirtyRect);
      }
      if (gfx.BeginPage(imageField.Document.Paper.GetLayoutSize(imageField.Page), GetPageRect(imageField.Page))) {
        imageField.Paint(gfx);
        gfx.EndPage();
        gfx.ShowMarks();
      }
    }

    void OnZoom(float v) {
      Photo photo = imageField.Photo;
      if (photo != null && photo.State == PhotoState.Valid) {
        Size imageSize = photo.Size;
        RectangleF bounds0 = imageField.Bounds;
        RectangleF align0 = Geometry.AlignRectangle(bounds0.Size, imageSize, imageField.Focus, imageField.Zoom, Fenrinix.Core.Photo.MinSize);

        // Zooming out is skipped once either crop dimension equals the photo's, and zooming in is
        // skipped once either equals the minimum photo size.
        if ((v > 0 && !align0.Width.Equals(imageSize.Width) && !align0.Height.Equals(imageSize.Height)) ||
            (v < 0 && !align0.Width.Equals(Fenrinix.Core.Photo.MinSize.Width) && !align0.Height.Equals(Fenrinix.Core.Photo.MinSize.Height))) {
          float zoom = imageField.Zoom;
          RectangleF align1;
          do {
            zoom += v;
            RectangleF bounds1 = imageField.Bounds;
            align1 = Geometry.AlignRectangle(bounds1.Size, imageSize, imageField.Focus, zoom, Fenrinix.Core.Photo.MinSize);
          } while (align1.Equals(align0) && (v > 0 && v <= 1));
          imageField.Zoom = zoom;
        }
      }
    }

    void OnFocus(PointF v) {
      Photo photo = imageField.Photo;
      if (photo != null && photo.State == PhotoState.Valid) {
        Size imageSize = photo.Size;
        PointF focus = imageField.Focus;
        RectangleF align0;
        RectangleF bounds = imageField.Bounds;
        align0 = Geometry.AlignRectangle(bounds.Size, imageSize, focus, imageField.Zoom, Fenrinix.Core.Photo.MinSize);
        // A horizontal or vertical step is dropped when the crop already touches the image edge in
        // that direction, for example moving right with a crop that ends at the image's right
        // edge.
        if (!(v.X > 0 && align0.X + align0.Width < imageSize.Width) && !(v.X < 0 && align0.X > 0)) {
          v.X = 0;
        }
        if (!(v.Y > 0 && align0.Y + align0.Height < imageSize.Height) && !(v.Y < 0 && align0.Y > 0)) {
          v.Y = 0;
        }
        if (!v.IsEmpty) {
          RectangleF align1;
          do {
            focus = Geometry.Add(focus, v);
            RectangleF bounds1 = imageField.Bounds;
            align1 = Geometry.AlignRectangle(bounds1.Size, imageSize, focus, imageField.Zoom, Fenrinix.Core.Photo.MinSize);
          } while (align1.Equals(align0) && focus.X >= -1.0f && focus.X < 1.0f && focus.Y >= -1.0f && focus.Y <= 1.0f);
          imageField.Focus = focus;
        }
      }
    }
  }
}
