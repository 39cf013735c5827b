/*
 * CalendarEvent holds one styled calendar entry: its holiday type, text, colour, alignment, an
 * optional photo location with zoom and focus, and an optional effect. It is read from and written
 * to a "data" XML element. Each property setter acts only on a real change: it records the old
 * value with RegisterUndo, stores the new one and invalidates the owning document. Document and
 * UndoManager come from the owning Calendar, so while Calendar is null, invalidation and photo
 * lookup do nothing. The nested TitleField is a temporary editor that writes its edits back
 * through the event's setters.
 */
namespace Fenrinix.Core.Utils {
    using Fenrinix.Core.Evaluators;
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Xml;

    public class CalendarEvent : Item, IPhotoClient {

        /// <summary>
        /// Owning calendar. Every constructor sets it to null, so it must be assigned before
        /// Document, UndoManager or invalidation have any effect.
        /// </summary>
        public Calendar Calendar;
        /// <summary>
        /// Created with this event as owner in every constructor. Copies go through CopyTo, so two
        /// events never share a GraphicFont instance.
        /// </summary>
        public readonly GraphicFont Font;
        protected HolidayType type;
        protected KnobStyle alignment;
        protected Color color;
        protected Effect effect;
        protected string text;
        protected string location;
        protected float zoom;
        protected PointF focus;
        /// <summary>
        /// Each instance owns its own StringFormat. Knob.Format keeps it in step with alignment
        /// whenever alignment changes.
        /// </summary>
        protected StringFormat format;
        protected bool textOverImage;
        protected bool dayNumber;
        protected bool fitToBounds;

        /// <summary>
        /// Returns null unless the reader is on a "data" element. Otherwise it reads up to the
        /// matching end tag. All attributes are read before the reader moves into the children,
        /// because GetAttribute only works on the element node.
        /// </summary>
        public static CalendarEvent Parse(XmlReader reader) {
            if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("data")) {
                CalendarEvent result = new CalendarEvent();
                try {
                    // A missing or unknown type makes Enum.Parse throw. The exception is swallowed
                    // and the constructor's Custom type stays.
                    result.type = (HolidayType)Enum.Parse(typeof(HolidayType), reader.GetAttribute("type"), true);
                } catch (Exception) { }
                bool value;
                // A missing or invalid boolean falls back to the constructor default. "dnum"
                // defaults to true, which matches ToXml writing it only when it is false.
                result.textOverImage = bool.TryParse(reader.GetAttribute("toi"), out value) ? value : false;
                result.fitToBounds = bool.TryParse(reader.GetAttribute("ftb"), out value) ? value : false;
                result.dayNumber = bool.TryParse(reader.GetAttribute("dnum"), out value) ? value : true;
                // The constructor's MidXMidY is passed as the second argument to Knob.Parse.
                result.alignment = Knob.Parse(reader.GetAttribute("alignment"), result.alignment);
                result.color = ColorEvaluator.ParseColor(reader.GetAttribute("color"));
                result.location = reader.GetAttribute("location");
                // A missing zoom becomes 1, and any value is clamped to 0..1. For example, "1.5"
                // is stored as 1.
                result.zoom = Geometry.Clamp(Converter.ToFloat(reader.GetAttribute("zoom"), 1), 0, 1);
                // Clamped with bounds -1 and 1, the same as the Focus setter.
                result.focus = Geometry.Clamp(Converter.ToPointF(reader.GetAttribute("focus")), -1, 1);
                result.Font.FromXml2(reader);
                // alignment was assigned to the field directly, not through the Alignment setter,
                // so format has to be refreshed here.
                Knob.Format(result.alignment, result.format);
                result.FromXml(reader);
                // An empty element has no children. Reading on would consume the siblings that
                // follow it.
                if (!reader.IsEmptyElement) {
                    // The loop stops at the closing "data" tag or at the end of input. If there
                    // are several text nodes, the last one wins.
                    while (reader.Read() && (reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals("data"))) {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("effect")) {
                            result.effect = Effect.Parse(reader);
                        }
                        if (reader.NodeType == XmlNodeType.Text) {
                            result.text = reader.Value;
                        }
                    }
                }
                return result;
            } else {
                return null;
            }
        }

        public CalendarEvent() {
            Calendar = null;
            fitToBounds = false;
            textOverImage = false;
            type = HolidayType.Custom;
            location = null;
            alignment = KnobStyle.MidXMidY;
            effect = null;
            dayNumber = true;
            color = Color.Black;
            zoom = 1f;
            focus = PointF.Empty;
            text = null;
            Font = new GraphicFont(this);
            format = new StringFormat();
            format.Trimming = StringTrimming.Word;
            Knob.Format(alignment, format);
        }

        /// <summary>
        /// Copies the template and keeps its holiday type.
        /// </summary>
        public CalendarEvent(CalendarEvent template)
            : this(template, template.type) { }

        /// <summary>
        /// Value fields are copied and the font is copied into a fresh instance. The effect
        /// reference itself is shared with the template, and the copy has no calendar.
        /// </summary>
        public CalendarEvent(CalendarEvent template, HolidayType type) {
            Calendar = null;
            this.type = type;
            this.fitToBounds = template.fitToBounds;
            this.textOverImage = template.textOverImage;
            this.alignment = template.alignment;
            this.dayNumber = template.dayNumber;
            this.color = template.color;
            this.effect = template.effect;
            this.location = template.location;
            this.zoom = template.zoom;
            this.focus = template.focus;
            this.text = template.text;
            this.Font = new GraphicFont(this);
            this.format = new StringFormat();
            this.format.Trimming = StringTrimming.Word;
            template.Font.CopyTo(this.Font);
            Knob.Format(alignment, format);
        }

        /// <summary>
        /// Chains to the default constructor and sets the same defaults again. Only type and text
        /// come from the holiday.
        /// </summary>
        public CalendarEvent(Holiday holiday)
            : this() {
            Calendar = null;
            type = holiday.Type;
            fitToBounds = false;
            textOverImage = false;
            alignment = KnobStyle.MidXMidY;
            dayNumber = true;
            color = Color.Black;
            effect = null;
            location = null;
            zoom = 1f;
            focus = PointF.Empty;
            text = holiday.Description;
        }

        public override void Invalidate() {
            Invalidate(Document.DirtyFlags.Calendar);
        }

        /// <summary>
        /// The Calendar flag is always added. For example, Resources from the Location setter
        /// becomes Resources | Calendar. Nothing happens without a document.
        /// </summary>
        public void Invalidate(Document.DirtyFlags flags) {
            Document document = Document;
            if (document != null) {
                document.Invalidate(flags | Document.DirtyFlags.Calendar);
            }
        }

        /// <summary>
        /// Redraws once a requested photo has finished loading.
        /// </summary>
        public void OnPhotoLoaded(Photo photo) {
            Invalidate();
        }

        public override void OnAddedToDocument(Document document) {
            // Marks the location for clean-up when Resource.IsResolved reports it as not resolved.
            if (!Resource.IsResolved(location)) {
                document.MarkForCleanUp(this, location);
            }
        }

        public override void OnRemovedFromDocument(Document document) {
            // On removal, any non-null location is marked for clean-up.
            if (location != null) {
                document.MarkForCleanUp(this, location);
            }
        }

        public HolidayType Type {
            get {
                return type;
            }
        }

        public StringFormat Format {
            get {
                return format;
            }
        }

        public override UndoManager UndoManager {
            get {
                if (Calendar == null) {
                    return null;
                }
                return Calendar.UndoManager;
            }
        }

        public override Document Document {
            get {
                if (Calendar == null) {
                    return null;
                }
                return Calendar.Document;
            }
            set {
                // With no calendar, the assignment is silently ignored.
                if (Calendar != null) {
                    Calendar.Document = value;
                }
            }
        }

        public bool DayNumber {
            get {
                return dayNumber;
            }
            set {
                if (dayNumber != value) {
                    // The undo entry stores the setter's name and the old value. The bool is true
                    // for the value-typed properties and false for Effect, Text and Location.
                    RegisterUndo("set_DayNumber", true, dayNumber);
                    dayNumber = value;
                    Invalidate();
                }
            }
        }

        public bool FitToBounds {
            get {
                return fitToBounds;
            }
            set {
                if (fitToBounds != value) {
                    RegisterUndo("set_FitToBounds", true, fitToBounds);
                    fitToBounds = value;
                    Invalidate();
                }
            }
        }

        public Effect Effect {
            get {
                return effect;
            }
            set {
                // An empty effect is turned into null. This makes "empty" and "none" compare
                // equal, and ToXml then writes no effect child.
                if (value != null && value.IsEmpty) {
                    value = null;
                }
                if (!object.Equals(effect, value)) {
                    RegisterUndo("set_Effect", false, effect);
                    // A copy is stored, so later changes to the caller's object do not reach this
                    // event.
                    effect = value != null ? new Effect(value) : null;
                    Invalidate();
                }
            }
        }

        public bool TextOverImage {
            get {
                return textOverImage;
            }
            set {
                if (textOverImage != value) {
                    RegisterUndo("set_TextOverImage", true, textOverImage);
                    textOverImage = value;
                    Invalidate();
                }
            }
        }

        public KnobStyle Alignment {
            get {
                return alignment;
            }
            set {
                if (alignment != value) {
                    RegisterUndo("set_Alignment", true, alignment);
                    alignment = value;
                    // Keeps format in line with the new alignment, for custom events.
                    Knob.Format(alignment, format);
                    Invalidate();
                }
            }
        }

        public Color Color {
            get {
                return color;
            }
            set {
                if (!color.Equals(value)) {
                    RegisterUndo("set_Color", true, color);
                    color = value;
                    Invalidate();
                }
            }
        }

        public string Text {
            get {
                return text;
            }
            set {
                if (!string.Equals(text, value)) {
                    RegisterUndo("set_Text", false, text);
                    text = value;
                    Invalidate();
                }
            }
        }

        public float Zoom {
            get {
                return zoom;
            }
            set {
                // The value is clamped before the comparison. Setting 2 while zoom is already 1
                // does nothing and records no undo.
                value = Geometry.Clamp(value, 0, 1);
                if (zoom != value) {
                    RegisterUndo("set_Zoom", true, zoom);
                    zoom = value;
                    Invalidate();
                }
            }
        }

        public PointF Focus {
            get {
                return focus;
            }
            set {
                // As with Zoom: the value is clamped first, so an out-of-range value equal to the
                // current one after clamping is a no-op.
                value = Geometry.Clamp(value, -1, 1);
                if (!focus.Equals(value)) {
                    RegisterUndo("set_Focus", true, focus);
                    focus = value;
                    Invalidate();
                }
            }
        }

        public string Location {
            get {
                Document document = Document;
                if (location != null && document != null) {
                    // The resolved path is written back into the field, so reading this property
                    // can change what is stored.
                    location = document.Resources.Resolve(location);
                }
                return location;
            }
            set {
                Document document = Document;
                if (document != null) {
                    // Both paths are resolved first, so two spellings of the same resource compare
                    // equal and cause no change.
                    value = document.Resources.Resolve(value);
                    location = document.Resources.Resolve(location);
                }
                if (!string.Equals(location, value)) {
                    if (location != null) {
                        // Before switching, this client is cleared from the old photo. The
                        // Location getter resolves the path again.
                        Photo photo = GetPhoto(Location);
                        if (photo != null) {
                            photo.Clear(this);
                        }
                    }
                    RegisterUndo("set_Location", false, location);
                    location = value;
                    // Raises Resources together with Calendar, so the document refreshes its
                    // resource state as well as the drawing.
                    Invalidate(Document.DirtyFlags.Resources);
                }
            }
        }

        public TextField TextEditor {
            get {
                // Each access creates a new editor bound to this event.
                return new TitleField(this);
            }
        }

        /// <summary>
        /// National and Public types get eventBrush, and Normal gets numberBrush. Custom and any
        /// other type get a new SolidBrush in the event's own colour, created on every call.
        /// </summary>
        public Brush GetBrush(Brush numberBrush, Brush eventBrush) {
            switch (type) {
                case HolidayType.National:
                case HolidayType.Public:
                    return eventBrush;
                case HolidayType.Normal:
                    return numberBrush;
                default:
                    return new SolidBrush(Color);
            }
        }

        public StringFormat GetFormat(StringFormat format) {
            // Only Custom events use their own format; the other types use the caller's.
            if (type != HolidayType.Custom) {
                return format;
            } else {
                return this.format;
            }
        }

        public GraphicFont GetFont(GraphicFont font) {
            // Only Custom events use their own font, matching GetFormat.
            if (type != HolidayType.Custom) {
                return font;
            } else {
                return Font;
            }
        }

        /// <summary>
        /// Optional attributes are written only when they differ from the defaults Parse assumes,
        /// so leaving them out round-trips. The text goes last as element content, where Parse
        /// reads it back as a text node.
        /// </summary>
        public override void ToXml(XmlWriter writer) {
            writer.WriteStartElement("data");
            writer.WriteAttributeString("type", type.ToString());
            writer.WriteAttributeString("alignment", alignment.ToString());
            writer.WriteAttributeString("color", ColorEvaluator.ToString(color));
            if (!DayNumber) {
                writer.WriteAttributeString("dnum", DayNumber.ToString());
            }
            if (fitToBounds) {
                writer.WriteAttributeString("ftb", fitToBounds.ToString());
            }
            if (textOverImage) {
                writer.WriteAttributeString("toi", textOverImage.ToString());
            }
            if (!string.IsNullOrEmpty(location)) {
                writer.WriteAttributeString("location", location);
            }
            // Zoom 1 is left out, because Parse treats a missing zoom as 1.
            if (zoom != 1) {
                writer.WriteAttributeString("zoom", Converter.ToString(zoom));
            }
            if (!focus.IsEmpty) {
                writer.WriteAttributeString("focus", Converter.ToString(focus));
            }
            Font.ToXml(writer);
            base.ToXml(writer);
            if (effect != null) {
                effect.ToXml(writer);
            }
            if (!string.IsNullOrEmpty(text)) {
                writer.WriteValue(text);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns null when there is no location or no document to hold the photo.
        /// </summary>
        public Photo GetPhoto(string location) {
            if (location == null || this.Document == null) {
                return null;
            }
            return this.Document.GetPhoto(location);
        }

        /// <summary>
        /// Editable text field that mirrors the event's text, colour, horizontal alignment and
        /// font. Its changes are pushed back into the event whenever it invalidates.
        /// </summary>
        protected class TitleField : TextField {
            public readonly CalendarEvent Evt;

            public TitleField(CalendarEvent evt) {
                Evt = evt;
                // Keeps only the horizontal part of the event's alignment and forces the vertical
                // part to MidY.
                alignment = evt.Alignment & KnobStyle.Xs | KnobStyle.MidY;
                color = evt.Color;
                text = evt.Text;
                evt.Font.CopyTo(Font);
                // A private regular page attached to the event's document. It gives the field a
                // Document only when the event has one.
                Page = new Page(PageStyle.Regular);
                Page.Document = evt.Document;
            }

            public override bool PreferTinySize {
                get {
                    return true;
                }
            }

            public override UndoManager UndoManager {
                get {
                    // The field records no undo of its own. The event's setters record each change
                    // instead.
                    return null;
                }
            }

            public override object Clone() {
                // The clone edits the same event.
                return new TitleField(Evt);
            }

            /// <summary>
            /// Copies the field's state into the event between BeginUpdate and EndUpdate. Each
            /// setter records undo only when its value really changes. The alignment write keeps
            /// the event's own vertical bits, so the forced MidY never reaches the event.
            /// </summary>
            public override void Invalidate(Document.DirtyFlags flags) {
                if (Document != null) {
                    BeginUpdate();
                    Evt.Text = text;
                    Evt.Alignment = alignment & KnobStyle.Xs | Evt.Alignment & KnobStyle.Ys;
                    Evt.Color = color;
                    Font.CopyTo(Evt.Font);
                    EndUpdate();
                }
            }

            public override void Invalidate(RectangleF dirtyRect) {
                // A change to any rectangle is treated as a full change and is written back.
                Invalidate(Document.DirtyFlags.Calendar);
            }
        }
    }
}
