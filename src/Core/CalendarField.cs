/*
 * Draws one month of the document's shared calendar as a grid of day cells, along with weekday
 * labels, a title, mini calendars for the months on either side, and grid lines. It also edits the
 * per-day events that hold photos, effects and text. Every public method rebuilds the same layout
 * from scratch. The stored month is combined with the calendar's start month and year, weekdays
 * are ordered from the localized setting, and GetMonthData and the style's GetCalendarLayout then
 * give the cell rectangles and the offset of the 1st. Cells are addressed by tags, where a tag is
 * the cell index plus one, so tag minus one minus offset gives a zero-based day of the month.
 * Parse and ToXml read and write the month, the base data, an explicit style and the
 * substitute-text map.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Fenrinix.Core.Evaluators;
using Fenrinix.Core.Utils;
using Transform = Fenrinix.Core.Utils.Transform;

namespace Fenrinix.Core
{
    public class CalendarField : Graphic, IFragment
    {
        /// <summary>
        /// Month offset passed to Calendar.Concat together with the calendar's own Month. Concat
        /// returns the shown month, and the year carry it reports through diff is added to the
        /// calendar's Year. Zero is the default in both the constructor and Parse.
        /// </summary>
        protected int month;
        /// <summary>
        /// Null means the field has no style of its own. The Style getter then resolves to the
        /// document calendar's style or to CalendarStyle.Generic, and ToXml writes a style only
        /// when this field is non-null.
        /// </summary>
        protected CalendarStyle style;
        /// <summary>
        /// Substitute texts keyed by cell index. InvalidateMap rebuilds it, ToXml writes it when it
        /// is not empty, and Paint passes map.GetValue(i) when drawing an event's text.
        /// </summary>
        protected SubstituteMap map;

        /// <summary>
        /// Returns null when the reader is not on a calendarField element, so a caller can try
        /// other parsers on the same node. A missing or non-numeric month attribute leaves the
        /// month at 0.
        /// </summary>
        public static CalendarField Parse(XmlReader reader)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("calendarField"))
            {
                CalendarField calendarField = new CalendarField();
                if (!Int32.TryParse(reader.GetAttribute("month"), out calendarField.month))
                    calendarField.month = 0;
                // Reads the base Graphic data while the reader is still positioned on the start
                // element, before the child loop begins advancing it.
                calendarField.FromXml(reader);
                // An empty element has no children and no end tag, so entering the loop would read
                // on into the following siblings.
                if (!reader.IsEmptyElement)
                    while (reader.Read() && (reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals("calendarField")))
                    {
                        // Each child node is first tried as a style and then as a substitute map,
                        // and any other node is passed over. A later style or map replaces an
                        // earlier one.
                        CalendarStyle calendarStyle;
                        if ((calendarStyle = CalendarStyle.Parse(reader)) != null)
                            calendarField.style = calendarStyle;
                        else
                        {
                            SubstituteMap substituteMap;
                            if ((substituteMap = SubstituteMap.Parse(reader)) != null)
                                calendarField.map = substituteMap;
                        }
                    }
                return calendarField;
            }
            return null;
        }

        /// <summary>
        /// Starts with no own style, month offset 0 and an empty map, so the field follows the
        /// document calendar's style and starting month.
        /// </summary>
        public CalendarField()
        {
            style = null;
            month = 0;
            map = new SubstituteMap();
        }

        /// <summary>
        /// Copies the template's style and month but creates a fresh, empty map. The substitute
        /// texts are therefore recomputed later rather than carried over from the template.
        /// </summary>
        public CalendarField(CalendarField template)
            : base(template)
        {
            style = template.style;
            month = template.month;
            map = new SubstituteMap();
        }

        /// <summary>
        /// The setter does nothing when the value is unchanged. Otherwise it registers the old
        /// value for undo before assigning, then invalidates so the next paint rebuilds the layout.
        /// </summary>
        public int Month
        {
            get { return month; }
            set
            {
                if (month != value)
                {
                    RegisterUndo("set_Month", false, month);
                    month = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The getter never returns null. It returns the own style if there is one, then the
        /// document calendar's style, then CalendarStyle.Generic.
        /// </summary>
        public CalendarStyle Style
        {
            get
            {
                if (style == null)
                {
                    Document document = Document;
                    return document != null && document.Calendar.Style != null ? document.Calendar.Style : CalendarStyle.Generic;
                }
                else
                    return style;
            }
            // The comparison is made against the effective Style, not the field. Assigning a value
            // equal to the inherited style is therefore ignored and the field stays null. Undo
            // records the raw field, which may be null, so undoing restores inheritance.
            set
            {
                if (!Object.Equals(Style, value))
                {
                    RegisterUndo("set_Style", false, style);
                    style = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// A field not attached to a document uses Calendar.Generic, so every layout method still
        /// has a month, year and weekday order to work from.
        /// </summary>
        public Calendar Calendar
        {
            get { return Document == null ? Calendar.Generic : Document.Calendar; }
        }

        /// <summary>
        /// Always reports OK; this override adds no validation of its own.
        /// </summary>
        public override DocumentValidationResult ValidationResult
        {
            get { return DocumentValidationResult.OK; }
        }

        /// <summary>
        /// Collects the stored events for the days of the shown month only. Cells before the offset
        /// belong to the previous month and cells from offset plus lastCell onward belong to the
        /// next. Example: with offset 3 and lastCell 31, cell 3 is the 1st and cell 33 is the 31st.
        /// This getter does not create events, and it returns an empty array when the layout fails
        /// or has no cells.
        /// </summary>
        public CalendarEvent[] Events
        {
            get
            {
                int diff;
                Calendar _calendar = Calendar;
                CalendarMonth _month = (CalendarMonth)Core.Utils.Calendar.Concat(_calendar.Month, month, out diff);
                int _year = _calendar.Year + diff;
                DayOfWeek[] _weekdays = Core.Utils.Calendar.GetWeekDays(_calendar.Localized.Weekday);
                List<CalendarEvent> events = new List<CalendarEvent>();
                RectangleF _title, _topBar, _bottomBar;
                RectangleF[] _column, _cell;
                int offset;
                int firstCell, lastCell;
                CalendarStyle _style = Style;
                Core.Utils.Calendar.GetMonthData(_year, (int)_month, _weekdays, out firstCell, out lastCell);
                PointF[][] lines;
                if (_style.GetCalendarLayout(bounds, firstCell, lastCell, out _title, out _topBar, out _bottomBar, out _column, out offset, out _cell, out lines) && _cell != null)
                    for (int i = 0; i < _cell.Length; i++)
                    {
                        int day = i - offset;
                        if (day >= 0 && day < lastCell)
                        {
                            CalendarEvent _calendarEvent = _calendar[new DateEvaluator(_year, (int)_month, i - offset)];
                            if (_calendarEvent != null)
                                events.Add(_calendarEvent);
                        }
                    }
                return events.ToArray();
            }
        }

        /// <summary>
        /// Builds a detached EventField placed over the cell of the given event, matched by
        /// reference, and copies that event's photo location, focus, zoom and effect onto it. If no
        /// cell matches, or the event has no location, the field keeps its defaults but still
        /// receives this field's flips, rotation and page.
        /// </summary>
        public ImageField GetImageField(CalendarEvent _evt)
        {
            int diff;
            Calendar _calendar = Calendar;
            CalendarMonth _month = (CalendarMonth)Core.Utils.Calendar.Concat(_calendar.Month, month, out diff);
            int _year = _calendar.Year + diff;
            DayOfWeek[] _weekdays = Core.Utils.Calendar.GetWeekDays(_calendar.Localized.Weekday);
            ImageField field = new EventField();
            RectangleF _title, _topBar, _bottomBar;
            RectangleF[] _column, _cell;
            int offset;
            int firstCell, lastCell;
            CalendarStyle _style = Style;
            Core.Utils.Calendar.GetMonthData(_year, (int)_month, _weekdays, out firstCell, out lastCell);
            PointF[][] lines;
            if (_style.GetCalendarLayout(bounds, firstCell, lastCell, out _title, out _topBar, out _bottomBar, out _column, out offset, out _cell, out lines))
            {
                int _nextDiff, _prevMonthFirstCell, _prevMonthLastCell;
                int _prevMonth = Core.Utils.Calendar.Concat((int)_month, -1, out _nextDiff);
                Core.Utils.Calendar.GetMonthData(_year + _nextDiff, _prevMonth, _weekdays, out _prevMonthFirstCell, out _prevMonthLastCell);
                if (_cell != null)
                    for (int i = 0; i < _cell.Length; i++)
                    {
                        RectangleF _number, _miniCal;
                        // Uses the same filter as Paint: only cells whose style layout gives a
                        // non-empty number area are considered.
                        if (_style.GetCalendarCellLayout(_cell[i], out _number, out _miniCal) && !_number.IsEmpty)
                        {
                            int day = i - offset;
                            if (day >= 0 && day < lastCell)
                            {
                                CalendarEvent _calendarEvent = _calendar.Find(_year, (int)_month, day);
                                // Reference equality is used, so a different event with equal
                                // values does not match.
                                if (_calendarEvent != null && (Object)_calendarEvent == (Object)_evt)
                                {
                                    string location = _calendarEvent.Location;
                                    // Stops the search without placing the field when the matching
                                    // event has no photo location.
                                    if (String.IsNullOrEmpty(location))
                                        break;
                                    field.Location = location;
                                    // The single-argument layout call gives the whole photo area
                                    // of the cell, not the number rectangle used for the filter
                                    // above.
                                    field.Bounds = _style.GetCalendarCellLayout(_cell[i]);
                                    field.Focus = _calendarEvent.Focus;
                                    field.Zoom = _calendarEvent.Zoom;
                                    field.Effect = _calendarEvent.Effect;
                                    break;
                                }
                            }
                        }
                    }
            }
            // These are copied whether or not a cell matched, so the returned field flips and
            // rotates like the calendar it came from.
            field.FlipHorizontally = FlipHorizontally;
            field.FlipVertically = FlipVertically;
            field.Rotation = Rotation;
            field.Page = Page;
            return field;
        }

        /// <summary>
        /// Forwards attachment to each stored event for the shown days. Days that have no stored
        /// event are not visited.
        /// </summary>
        public override void OnAddedToDocument(Document document)
        {
            foreach (CalendarEvent _calendarEvent in Events)
                _calendarEvent.OnAddedToDocument(document);
        }

        /// <summary>
        /// Mirrors OnAddedToDocument for the same set of shown-day events.
        /// </summary>
        public override void OnRemovedFromDocument(Document document)
        {
            foreach (CalendarEvent _calendarEvent in Events)
                _calendarEvent.OnRemovedFromDocument(document);
        }

        /// <summary>
        /// Writes the month attribute first, since attributes must precede child content, then the
        /// base data, then the own style if set, then the map. The map is rebuilt just before it is
        /// written so it matches the current events and layout, and it is omitted when empty.
        /// </summary>
        public override void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("calendarField");
            writer.WriteAttributeString("month", month.ToString());
            base.ToXml(writer);
            if (style != null)
                style.ToXml(writer);
            InvalidateMap();
            if (map.Count > 0)
                map.ToXml(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Uses the copy constructor, so the clone shares the month and style and starts with an
        /// empty map.
        /// </summary>
        public override Object Clone()
        {
            return new CalendarField(this);
        }

        /// <summary>
        /// Adds one use per shown event to the count for its photo location. Example: two days both
        /// pointing at the same location raise that entry by 2, or set it to 2 if it was absent.
        /// Only a null location is skipped.
        /// </summary>
        public override void GetResources(Dictionary<string, int> resources)
        {
            foreach (CalendarEvent _calendarEvent in Events)
            {
                string location = _calendarEvent.Location;
                if (location != null)
                {
                    int val;
                    if (resources.TryGetValue(location, out val))
                        resources[location] = (val + 1);
                    else
                        resources[location] = 1;
                }
            }
        }

        /// <summary>
        /// Uses ordinal String.Equals over the shown events. A null argument matches an event whose
        /// Location is also null.
        /// </summary>
        public bool ContainsPhotoLocation(string location)
        {
            foreach (CalendarEvent _calendarEvent in Events)
                if (String.Equals(location, _calendarEvent.Location))
                    return true;
            return false;
        }

        /// <summary>
        /// A tag is accepted from 1 to offset plus lastCell, and tag minus one minus offset becomes
        /// the day index. Example: with offset 3, tag 4 is day index 0, the 1st. The indexer used
        /// here creates a custom event when the day has none, and the change is made between
        /// BeginUpdate and EndUpdate on the shared calendar.
        /// </summary>
        public void SetPhotoEffect(int tag, Effect effect)
        {
            int diff;
            Calendar _calendar = Calendar;
            CalendarMonth _month = (CalendarMonth)Core.Utils.Calendar.Concat(_calendar.Month, month, out diff);
            int _year = _calendar.Year + diff;
            DayOfWeek[] _weekdays = Core.Utils.Calendar.GetWeekDays(_calendar.Localized.Weekday);
            RectangleF _title, _topBar, _bottomBar;
            RectangleF[] _column, _cell;
            int offset;
            int firstCell, lastCell;
            CalendarStyle _style = Style;
            Core.Utils.Calendar.GetMonthData(_year, (int)_month, _weekdays, out firstCell, out lastCell);
            PointF[][] lines;
            if (_style.GetCalendarLayout(bounds, firstCell, lastCell, out _title, out _topBar, out _bottomBar, out _column, out offset, out _cell, out lines)
                && _cell != null && tag > 0 && tag <= offset + lastCell)
            {
                _calendar.BeginUpdate();
                CalendarEvent _calendarEvent = this[_year, (int)_month, tag - 1 - offset];
                _calendarEvent.Effect = effect;
                _calendar.EndUpdate();
            }
        }

        /// <summary>
        /// Uses the same tag rule and on-demand event creation as SetPhotoEffect. An empty location
        /// shows the day number again and clears the effect. A fitted photo keeps text drawn over
        /// the image. Any other photo hides the day number.
        /// </summary>
        public void SetPhotoLocation(int tag, string location, bool fitToBounds)
        {
            int diff;
            Calendar _calendar = Calendar;
            CalendarMonth _month = (CalendarMonth)Core.Utils.Calendar.Concat(_calendar.Month, month, out diff);
            int _year = _calendar.Year + diff;
            DayOfWeek[] _weekdays = Core.Utils.Calendar.GetWeekDays(_calendar.Localized.Weekday);
            RectangleF _title, _topBar, _bottomBar;
            RectangleF[] _column, _cell;
            int offset;
            int firstCell, lastCell;
            CalendarStyle _style = Style;
            Core.Utils.Calendar.GetMonthData(_year, (int)_month, _weekdays, out firstCell, out lastCell);
            PointF[][] lines;
            if (_style.GetCalendarLayout(bounds, firstCell, lastCell, out _title, out _topBar, out _bottomBar, out _column, out offset, out _cell, out lines)
                && _cell != null && tag > 0 && tag <= offset + lastCell)
            {
                _calendar.BeginUpdate();
                CalendarEvent _calendarEvent = this[_year, (int)_month, tag - 1 - offset];
                _calendarEvent.Location = location;
                _calendarEvent.FitToBounds = fitToBounds;
                if (String.IsNullOrEmpty(location))
                {
                    _calendarEvent.DayNumber = true;
                    _calendarEvent.Effect = null;
                }
                else if (fitToBounds)
                    _calendarEvent.TextOverImage = true;
                else
                    _calendarEvent.DayNumber = false;
                _calendar.EndUpdate();
            }
        }

        /// <summary>
        /// Lookup only: returns null when the day has no event, rather than creating one.
        /// </summary>
        public CalendarEvent GetFragmentEvent(int tag)
        {
            return GetFragmentEvent(tag, false);
        }

        /// <summary>
        /// When createIfNeeded is true, the indexer creates and stores a custom event for the day.
        /// Otherwise Find is used and may return null. A layout failure or an out-of-range tag also
        /// returns null.
        /// </summary>
        public CalendarEvent GetFragmentEvent(int tag, bool createIfNeeded)
        {
            int diff;
            Calendar _calendar = Calendar;
            CalendarMonth _month = (CalendarMonth)Core.Utils.Calendar.Concat(_calendar.Month, month, out diff);
            int _year = _calendar.Year + diff;
            DayOfWeek[] _weekdays = Core.Utils.Calendar.GetWeekDays(_calendar.Localized.Weekday);
            RectangleF _title, _topBar, _bottomBar;
            RectangleF[] _column, _cell;
            int offset;
            int firstCell, lastCell;
            CalendarStyle _style = Style;
            Core.Utils.Calendar.GetMonthData(_year, (int)_month, _weekdays, out firstCell, out lastCell);
            PointF[][] lines;
            if (_style.GetCalendarLayout(bounds, firstCell, lastCell, out _title, out _topBar, out _bottomBar, out _column, out offset, out _cell, out lines)
                && _cell != null && tag > 0 && tag <= offset + lastCell)
            {
                if (!createIfNeeded)
                    return _calendar.Find(_year, (int)_month, tag - 1 - offset);
                return this[_year, (int)_month, tag - 1 - offset];
            }
            return null;
        }

        /// <summary>
        /// Returns the 1-based index of the in-month cell that contains the point, or 0 when no
        /// such cell does. No Transform is applied, so the point must be in the same space as the
        /// layout rectangles. Example: with offset 3, a hit in cell 3 returns 4, which the tag
        /// methods map to day index 0.
        /// </summary>
        public int GetFragmentTag(PointF point)
        {
            int diff;
            Calendar _calendar = Calendar;
            CalendarMonth _month = (CalendarMonth)Core.Utils.Calendar.Concat(_calendar.Month, month, out diff);
            int _year = _calendar.Year + diff;
            DayOfWeek[] _weekdays = Core.Utils.Calendar.GetWeekDays(_calendar.Localized.Weekday);
            RectangleF _title, _topBar, _bottomBar;
            RectangleF[] _column, _cell;
            int offset;
            int firstCell, lastCell;
            CalendarStyle _style = Style;
            Core.Utils.Calendar.GetMonthData(_year, (int)_month, _weekdays, out firstCell, out lastCell);
            PointF[][] lines;
            if (_style.GetCalendarLayout(bounds, firstCell, lastCell, out _title, out _topBar, out _bottomBar, out _column, out offset, out _cell, out lines)
                && _cell != null)
                for (int i = 0; i < _cell.Length; i++)
                {
                    int day = i - offset;
                    if (day >= 0 && day < lastCell && _cell[i].Contains(point))
                        return i + 1;
                }
            return 0;
        }

        /// <summary>
        /// Returns cell tag minus one, in untransformed layout space. RectangleF.Empty is returned
        /// when the layout fails or the tag is outside 1 to offset plus lastCell.
        /// </summary>
        public RectangleF GetFragmentRectangle(int tag)
        {
            int diff;
            Calendar _calendar = Calendar;
            CalendarMonth _month = (CalendarMonth)Core.Utils.Calendar.Concat(_calendar.Month, month, out diff);
            int _year = _calendar.Year + diff;
            DayOfWeek[] _weekdays = Core.Utils.Calendar.GetWeekDays(_calendar.Localized.Weekday);
            RectangleF _title, _topBar, _bottomBar;
            RectangleF[] _column, _cell;
            int offset;
            int firstCell, lastCell;
            CalendarStyle _style = Style;
            Core.Utils.Calendar.GetMonthData(_year, (int)_month, _weekdays, out firstCell, out lastCell);
            PointF[][] lines;
            if (_style.GetCalendarLayout(bounds, firstCell, lastCell, out _title, out _topBar, out _bottomBar, out _column, out offset, out _cell, out lines)
                && _cell != null && tag > 0 && tag <= offset + lastCell)
                return _cell[tag - 1];
            return RectangleF.Empty;
        }

        /// <summary>
        /// Draws in this order: weekday labels, cells with photos, numbers and event text, mini
        /// calendars, grid, title and marks, all under this field's Transform. The previous month's
        /// data is worked out once and reused both for the leading filler numbers and for the top
        /// mini calendar.
        /// </summary>
        public override void Paint(Device device)
        {
            if (CanDraw(device))
            {
                int diff;
                Calendar _calendar = Calendar;
                CalendarMonth _month = (CalendarMonth)Core.Utils.Calendar.Concat(_calendar.Month, month, out diff);
                int _year = _calendar.Year + diff;
                DayOfWeek[] _weekdays = Core.Utils.Calendar.GetWeekDays(_calendar.Localized.Weekday);
                RectangleF _title, _topBar, _bottomBar, _bounds;
                RectangleF[] _column, _cell;
                int offset;
                int firstCell, lastCell;
                CalendarStyle _style = Style;
                Core.Utils.Calendar.GetMonthData(_year, (int)_month, _weekdays, out firstCell, out lastCell);
                PointF[][] lines;
                if (_style.GetCalendarLayout(bounds, firstCell, lastCell, out _title, out _topBar, out _bottomBar, out _column, out offset, out _cell, out lines))
                {
                    Brush _brush = new SolidBrush(_style.NumberColor);
                    Brush _decoBrush = new SolidBrush(_style.DecoColor);
                    Brush _labelBrush = new SolidBrush(_style.LabelColor);
                    Brush _eventBrush = new SolidBrush(_style.EventColor);
                    Transform _xform = Transform;
                    Object _gstate = null;
                    int _nextDiff, _prevMonthFirstCell, _prevMonthLastCell;
                    int _prevMonth = Core.Utils.Calendar.Concat((int)_month, -1, out _nextDiff);
                    Core.Utils.Calendar.GetMonthData(_year + _nextDiff, _prevMonth, _weekdays, out _prevMonthFirstCell, out _prevMonthLastCell);
                    // Graphics state is saved only for a non-identity transform, and _gstate stays
                    // null otherwise. That null is what decides whether the state is restored at
                    // the end.
                    if (!_xform.IsIdentity)
                    {
                        _gstate = device.SaveGState();
                        device.Concat(_xform);
                    }
                    // One label is drawn per weekday in the localized order, with its case changed
                    // according to TextCase. Any other TextCase value leaves the localized text
                    // unchanged.
                    if (_column != null)
                        for (int i = 0; i < _weekdays.Length; i++)
                        {
                            string text = _calendar.Localized[_weekdays[i]];
                            switch (_style.TextCase)
                            {
                                case CalendarTextCaseStyle.Capitalized:
                                    text = Core.Utils.Converter.Capitalize(text);
                                    break;
                                case CalendarTextCaseStyle.Lowercase:
                                    text = text.ToLower();
                                    break;
                                case CalendarTextCaseStyle.Uppercase:
                                    text = text.ToUpper();
                                    break;
                            }
                            device.DrawString(
                                text,
                                _style.ColumnFont,
                                _labelBrush,
                                _column[i],
                                CalendarStyle.CTextFormat, null);
                        }
                    if (_cell != null)
                        for (int i = 0; i < _cell.Length; i++)
                        {
                            RectangleF _number, _miniCal;
                            // Cells whose number area is empty are skipped entirely, including any
                            // photo they would hold.
                            if (_style.GetCalendarCellLayout(_cell[i], out _number, out _miniCal) && !_number.IsEmpty)
                            {
                                CalendarEvent _calendarEvent = null;
                                Brush _cellBrush = _brush;
                                int day = i - offset;
                                string location = null, text = null;
                                // Leading filler cell from the previous month, numbered only when
                                // Numbers is Max. Example: with 30 days in the previous month, day
                                // -1 gives 30 + (-1) + 1 = 30 and day -3 gives 28.
                                if (day < 0)
                                {
                                    if (_style.Numbers == CalendarNumberStyle.Max)
                                    {
                                        // Dias finais do mês anterior

                                        int _prevDay = _prevMonthLastCell + day + 1;
                                        text = _prevDay.ToString();
                                        _cellBrush = _decoBrush;
                                    }
                                }
                                else if (day >= lastCell)
                                {
                                    if (_style.Numbers == CalendarNumberStyle.Max)
                                    {
                                        // Dias iniciais do próximo mês

                                        int _nextDay = day - lastCell + 1;
                                        text = _nextDay.ToString();
                                        _cellBrush = _decoBrush;
                                    }
                                }
                                else
                                {
                                    // Find does not create anything, so a day without an event
                                    // keeps the plain number brush and has no photo location.
                                    _calendarEvent = _calendar.Find(_year, (int)_month, day);
                                    if (_calendarEvent != null)
                                    {
                                        _cellBrush = _calendarEvent.GetBrush(_brush, _eventBrush);
                                        location = _calendarEvent.Location;
                                    }
                                    text = (day + 1).ToString();
                                }
                                // The photo is skipped for the event that the device reports as
                                // being edited. Location is set only from an event, so
                                // _calendarEvent is non-null inside this block.
                                if (!String.IsNullOrEmpty(location) && !Object.ReferenceEquals(device.EditingCalendarEvent, _calendarEvent))
                                {
                                    // A fitted photo is placed inside the cell with its aspect
                                    // ratio kept. The resource's pixel size is used when it is
                                    // known and positive, and the photo's Size otherwise.
                                    // IgnoreSymbols is forced on only for this draw and then
                                    // restored.
                                    if (_calendarEvent.FitToBounds)
                                    {
                                        bool flag = device.IgnoreSymbols;
                                        _bounds = _style.GetCalendarCellLayout(_cell[i]);
                                        Photo photo = _calendarEvent.GetPhoto(location);
                                        if (photo != null)
                                        {
                                            Resource resource = Document != null ? Document.Resources[photo] : null;
                                            _bounds = Geometry.FitRectangle(_bounds, resource != null && resource.Width > 0 && resource.Height > 0 ? new Size(resource.Width, resource.Height) : photo.Size);
                                        }
                                        device.IgnoreSymbols = true;
                                        device.DrawPhoto(
                                            photo,
                                            _calendarEvent.Effect,
                                            _bounds,
                                            _calendarEvent.Focus,
                                            _calendarEvent.Zoom,
                                            _calendarEvent);
                                        device.IgnoreSymbols = flag;
                                    }
                                    else
                                        device.DrawPhoto(
                                            _calendarEvent.GetPhoto(location),
                                            _calendarEvent.Effect,
                                            _style.GetCalendarCellLayout(_cell[i]),
                                            _calendarEvent.Focus,
                                            _calendarEvent.Zoom,
                                            _calendarEvent);
                                }
                                // Text is drawn when the cell has no photo, or when its event
                                // keeps text over the image. The day number additionally requires
                                // either no photo or an event with DayNumber set.
                                if (String.IsNullOrEmpty(location) || _calendarEvent.TextOverImage)
                                {
                                    if (text != null
                                        && (String.IsNullOrEmpty(location)
                                            || _calendarEvent != null && _calendarEvent.DayNumber))
                                        if (_calendarEvent == null || !Object.ReferenceEquals(device.EditingCalendarEvent, _calendarEvent))
                                            device.DrawString(
                                                text,
                                                _style.NumberFont,
                                                _cellBrush,
                                                _number,
                                                _style.NumberFormat, null);
                                    // Event text goes into the cell's mini area, using the map
                                    // entry for this same cell index that InvalidateMap computes.
                                    if (!_miniCal.IsEmpty && _calendarEvent != null && !String.IsNullOrEmpty(_calendarEvent.Text))
                                        device.DrawString(
                                            _calendarEvent.Text,
                                            _calendarEvent.GetFont(_style.EventFont),
                                            _cellBrush,
                                            _miniCal,
                                            _calendarEvent.GetFormat(_style.EventFormat),
                                            map.GetValue(i));
                                }
                            }
                        }
                    // The top bar shows the previous month using the year carry from earlier. This
                    // must happen before _nextDiff is overwritten for the next month below.
                    if (!_topBar.IsEmpty)
                        PaintMiniCal(device, _calendar, _style, _year + _nextDiff, _prevMonth, _weekdays, _topBar);
                    if (!_bottomBar.IsEmpty)
                    {
                        int _nextMonth = Core.Utils.Calendar.Concat((int)_month, 1, out _nextDiff);
                        PaintMiniCal(device, _calendar, _style, _year + _nextDiff, _nextMonth, _weekdays, _bottomBar);
                    }
                    // Two-point entries become open line segments, and longer entries become
                    // closed outlines. All of them go into one path that is stroked with the
                    // decoration colour.
                    if (lines != null)
                    {
                        Pen _grid = new Pen(_style.DecoColor);
                        try
                        {
                            using (System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath())
                            {
                                foreach (PointF[] _line in lines)
                                {
                                    path.StartFigure();
                                    if (_line.Length == 2)
                                        path.AddLine(_line[0], _line[1]);
                                    else
                                    {
                                        path.AddLines(_line);
                                        path.CloseFigure();
                                    }
                                }
                                device.DrawPath(_grid, path, 0.0f);
                            }
                        }
                        finally
                        {
                            if (_grid != null)
                                _grid.Dispose();
                        }
                    }
                    // The title is the localized month name followed by the year. It is
                    // right-aligned for the BottomRight title style and centred otherwise.
                    if (!_title.IsEmpty)
                        device.DrawString(
                            String.Format("{0} {1}", _calendar.Localized[_month], _year),
                            _style.TitleFont,
                            _labelBrush,
                            _title,
                            _style.Title == CalendarTitleStyle.BottomRight ? CalendarStyle.RTextFormat : CalendarStyle.CTextFormat, null);
                    // The bounding box is drawn only when the device flags request it, and it uses
                    // the untransformed bounds under the current transform.
                    if ((device.Flags & DeviceFlags.PaintBoundingBox) != 0)
                        device.DrawRectangle(Pens.Red, bounds, 0.0f);
                    device.ShowMarks(this);
                    if (_gstate != null)
                        device.RestoreGState(_gstate);
                    _labelBrush.Dispose();
                    _brush.Dispose();
                    _decoBrush.Dispose();
                    _eventBrush.Dispose();
                }
            }
        }

        /// <summary>
        /// Splits the bar into 7 columns and 8 rows: a title row, a row of weekday initials, then 6
        /// week rows. Example: a height of 80 gives rows of 10, with weekday initials at Y+10 and
        /// weeks from Y+20 to Y+80.
        /// </summary>
        protected void PaintMiniCal(Device device, Calendar calendar, CalendarStyle style, int year, int month, DayOfWeek[] weekDays, RectangleF bounds)
        {
            RectangleF _cell = bounds;
            _cell.Width /= 7;
            _cell.Height = bounds.Height / 8;
            // The cell starts one row down, on the weekday row, while bounds is cut to the top row
            // so the title is drawn there alone.
            _cell.Y += _cell.Height;
            bounds.Height = _cell.Height;
            int firstCell, lastCell;
            Core.Utils.Calendar.GetMonthData(year, month, weekDays, out firstCell, out lastCell);
            using (Brush _brush = new SolidBrush(style.NumberColor))
            {
                device.DrawString(
                    String.Format("{0} {1}", Core.Utils.Converter.Capitalize(calendar.Localized[(CalendarMonth)month]), year),
                    style.MiniCalFont,
                    _brush,
                    bounds,
                    CalendarStyle.CTextFormat, null);
                foreach (DayOfWeek day in weekDays)
                {
                    string text = calendar.Localized[day];
                    // Longer weekday names are reduced to their first letter in uppercase. A name
                    // of one character is drawn as it is.
                    if (text.Length > 1)
                        text = text.Substring(0, 1).ToUpper();
                    device.DrawString(
                        text,
                        style.MiniCalFont,
                        _brush,
                        _cell,
                        CalendarStyle.CTextFormat, null);
                    _cell.X += _cell.Width;
                }
                for (int i = 0; i < 6; i++)
                {
                    _cell.X = bounds.X;
                    _cell.Y += _cell.Height;
                    for (int k = 0; k < weekDays.Length; k++)
                    {
                        // GetMonthData's firstCell is treated here as the day number of the first
                        // grid cell, and only numbers from 1 to lastCell are drawn. Example: with
                        // firstCell -2, the first row's columns 0 to 2 are blank and column 3
                        // shows 1.
                        int day = firstCell + i * 7 + k;
                        if (day > 0 && day <= lastCell)
                            device.DrawString(day.ToString(), style.MiniCalFont, _brush, _cell, CalendarStyle.CTextFormat, null);
                        _cell.X += _cell.Width;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the map and refills it for in-month cells whose event shows text, meaning
        /// TextOverImage is set or there is no photo, with non-empty Text and a non-empty mini
        /// area. Keys are cell indices, matching map.GetValue(i) in Paint.
        /// </summary>
        protected void InvalidateMap()
        {
            int diff;
            Calendar _calendar = Calendar;
            CalendarMonth _month = (CalendarMonth)Core.Utils.Calendar.Concat(_calendar.Month, month, out diff);
            int _year = _calendar.Year + diff;
            DayOfWeek[] _weekdays = Core.Utils.Calendar.GetWeekDays(_calendar.Localized.Weekday);
            RectangleF _title, _topBar, _bottomBar;
            RectangleF[] _column, _cell;
            int offset;
            int firstCell, lastCell;
            CalendarStyle _style = Style;
            map.Clear();
            Core.Utils.Calendar.GetMonthData(_year, (int)_month, _weekdays, out firstCell, out lastCell);
            PointF[][] lines;
            if (_style.GetCalendarLayout(bounds, firstCell, lastCell, out _title, out _topBar, out _bottomBar, out _column, out offset, out _cell, out lines)
                && _cell != null)
                for (int i = 0; i < _cell.Length; i++)
                {
                    int day = i - offset;
                    if (day >= 0 && day < lastCell)
                    {
                        CalendarEvent _calendarEvent = _calendar.Find(_year, (int)_month, day);
                        if (_calendarEvent != null && (_calendarEvent.TextOverImage || String.IsNullOrEmpty(_calendarEvent.Location)))
                        {
                            RectangleF _number, _miniCal;
                            if (!String.IsNullOrEmpty(_calendarEvent.Text) && _style.GetCalendarCellLayout(_cell[i], out _number, out _miniCal) && !_miniCal.IsEmpty)
                                map[i] = _calendarEvent.GetFont(_style.EventFont).GetSubstituteText(_calendarEvent.Text, _miniCal, _calendarEvent.GetFormat(_style.EventFormat));
                        }
                    }
                }
        }

        /// <summary>
        /// Converts a zero-based day into a DateEvaluator key and goes through the creating indexer
        /// below.
        /// </summary>
        protected CalendarEvent this[int year, int month, int day]
        {
            get { return this[new DateEvaluator(year, month, day)]; }
        }

        /// <summary>
        /// Returns the event stored under the key. If there is none, it builds one, using what Find
        /// returns as a template when available, marks it Custom, styles it, and stores it under
        /// the key so later calls return the same instance. The colour is the style's event colour
        /// only for Local or Public templates and the number colour otherwise.
        /// </summary>
        protected CalendarEvent this[DateEvaluator key]
        {
            get
            {
                Calendar _calendar = Calendar;
                CalendarEvent _calendarEvent = _calendar[key];
                if (_calendarEvent == null)
                {
                    CalendarStyle _style = Style;
                    HolidayType _type = HolidayType.Custom;
                    _calendarEvent = _calendar.Find(key);
                    if (_calendarEvent != null)
                    {
                        _type = _calendarEvent.Type;
                        _calendarEvent = new CalendarEvent(_calendarEvent, HolidayType.Custom);
                    }
                    else
                        _calendarEvent = new CalendarEvent();
                    _calendarEvent.Color = (_type == HolidayType.Local || _type == HolidayType.Public) ? _style.EventColor : _style.NumberColor;
                    _calendarEvent.Alignment = _style.EventAlign;
                    _style.EventFont.CopyTo(_calendarEvent.Font);
                    _calendar[key] = _calendarEvent;
                }
                return _calendarEvent;
            }
        }

        /// <summary>
        /// Image field returned by GetImageField. It reports no undo manager, and Clone preserves
        /// this type.
        /// </summary>
        protected class EventField : ImageField
        {
            public EventField()
            {
            }

            public EventField(EventField template)
                : base(template)
            {
            }

            public override UndoManager UndoManager
            {
                get { return null; }
            }

            public override Object Clone()
            {
                return new EventField(this);
            }
        }
    }
}
