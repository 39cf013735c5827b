/*
 * Edits the picture of one calendar event inside a calendar field, reusing the image editor on the
 * image field that the calendar field returns for that event. Hit testing accepts only fragments
 * tagged with this event. The edited focus and zoom are copied back onto the event when editing
 * ends.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;

using Fenrinix.Core;
using Fenrinix.Core.Utils;

namespace Fenrinix.Gui.Views.Specialized.DocumentEditors {
  public class CalendarFieldEditor : ImageFieldEditor {

    protected CalendarField calendarField;
    protected CalendarEvent calendarEvent;

    public CalendarFieldEditor(DocumentView owner, CalendarField calendarField, CalendarEvent calendarEvent) : base(owner, calendarField.GetImageField(calendarEvent)) {
      this.calendarEvent = calendarEvent;
      this.calendarField = calendarField;
    }
    
    public CalendarEvent CalendarEvent {
      get {
        return calendarEvent;
      }
    }
    
    /// <summary>
    /// Assignments are ignored, so the base editor's selection changes at start and completion
    /// leave the selection as it was.
    /// </summary>
    protected override Graphic Selection {
      set {
      }
    }
    
    protected override Graphic GetGraphic(Point point) {
      GraphicFragment tag = GetGraphicFragment(point);
      // Hits on other fields, or on other events of this calendar, return null, which the base
      // editor treats as a click outside the image.
      if (tag == null || tag.Graphic != calendarField || calendarField.GetFragmentEvent(tag.Tag) != calendarEvent) {
        return null;
      }
      return imageField;
    }

    protected override List<Graphic> GetGraphics(Point point) {
      Graphic graphic = GetGraphic(point);
      List<Graphic> list = null;
      if (graphic != null) {
        list = new List<Graphic>();
        list.Add(graphic);
      }
      return list;
    }

    public override void Complete(bool commit) {
      calendarEvent.Focus = imageField.Focus;
      calendarEvent.Zoom = imageField.Zoom;
      base.Complete(commit);
    }
  }
}
