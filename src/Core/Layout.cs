/*
 * Captures how the image and text fields on a page are arranged as a list of position rules,
 * recreates that arrangement on other pages, and stores it as XML. A layout comes either from a
 * live page, where each graphic's bounds become absolute or percentage rules depending on the
 * LayoutKind, or from a "layout" XML element through Parse. Match decides whether the layout suits
 * a paper and page style. Apply evaluates every rule against a target size, creating or reusing
 * graphics by index, and then copies content from detached fields into the result; ApplyMatch runs
 * Match before Apply. CompareTo supplies the sort order that lists of layouts rely on.
 */
namespace Fenrinix.Core
{
    using Fenrinix.Core.Evaluators;
    using Fenrinix.Core.Utils;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Xml;

    public class Layout : IComparable
    {
        /// <summary>
        /// Short codes written in the requiredFormat attribute for orientation-only requirements;
        /// Parse turns them back into zero-sided Paper placeholders.
        /// </summary>
        public const string Landscape = "LS";
        public const string Portrait = "PT";
        public const string Square = "SQ";
        /// <summary>
        /// Page style the layout is meant for; Match rejects any other style, and CompareTo sorts
        /// on it first.
        /// </summary>
        protected PageStyle style;

        #region Fields

        /// <summary>
        /// Null accepts any paper. A Paper with a zero width or height fixes only the orientation,
        /// and a Paper with both sides non-zero must be matched exactly. The Kind property and
        /// Match both read this field by those same rules.
        /// </summary>
        protected Paper requiredFormat;

        /// <summary>
        /// Only set from the "universal" attribute in Parse; FindMatches can filter on it, and
        /// CompareTo puts universal layouts first.
        /// </summary>
        protected bool universal;

        /// <summary>
        /// Rules in page order; Apply uses each rule's position in this list as the index of the
        /// graphic it builds or reuses, so the order must be kept when adding or parsing.
        /// </summary>
        protected List<Rule> rules;

        #endregion Fields 

        #region Constructors

        /// <summary>
        /// Empty default: regular style, no paper requirement (so Kind is Any), not universal and
        /// no rules.
        /// </summary>
        public Layout()
        {
            this.universal = false;
            this.style = PageStyle.Regular;
            this.requiredFormat = null;
            this.rules = new List<Rule>();
        }

        public Layout(Page page) : this(page, LayoutKind.Exact)
        {
        }

        /// <summary>
        /// If the page has no Document, nothing is captured and the layout keeps the empty defaults
        /// from the parameterless constructor.
        /// </summary>
        public Layout(Page page, LayoutKind kind)
            : this()
        {
            Document document = page.Document;
            if (document != null)
            {
                SizeF pageSize = (SizeF)page.Size;
                switch (kind)
                {
                    case LayoutKind.Any:
                        this.requiredFormat = null;
                        break;
                    case LayoutKind.Similar:
                        // Orientation placeholders Paper(1,0), Paper(0,1) and Paper(0,0) have a
                        // zero side, so Kind reports Similar and Match compares only their Kind. A
                        // document paper kind outside these three cases leaves requiredFormat
                        // null.
                        switch (document.Paper.Kind)
                        {
                            case PaperKind.Landscape:
                                this.requiredFormat = new Paper(1, 0);
                                break;
                            case PaperKind.Portrait:
                                this.requiredFormat = new Paper(0, 1);
                                break;
                            case PaperKind.Square:
                                this.requiredFormat = new Paper(0, 0);
                                break;
                        }
                        break;
                    case LayoutKind.Exact:
                        this.requiredFormat = document.Paper;
                        break;
                }
                // Only image and text fields become rules; calendar fields and any other graphic
                // type are dropped, so the layout can hold fewer rules than the page has graphics.
                foreach (Graphic graphic in page.Graphics)
                {
                    Rule rule = null;
                    if (graphic is ImageField)
                    {
                        rule = new ImageRule();
                    }
                    else if (graphic is TextField)
                    {
                        TextField textField = (TextField)graphic;
                        TextRule textRule = new TextRule();
                        textRule.Alignment = textField.Alignment;
                        textRule.Background = textField.Background;
                        textRule.Color = textField.Color;
                        // The rule's Font field is readonly, so the field's font settings are
                        // copied into it rather than the field's font being assigned.
                        textField.Font.CopyTo(textRule.Font);
                        rule = textRule;
                    }
                    else if (graphic is CalendarField)
                    {
                        Log.Warning("Cannot save calendar fields");
                    }
                    if (rule != null)
                    {
                        RectangleF bounds = graphic.Bounds;
                        // For Any and Similar the bounds are kept as percentages of the page size
                        // so they scale to other papers; for example, X = 50 on a 200-wide page is
                        // stored as 25. Exact layouts keep the raw values, since Match only
                        // accepts a paper equal to the recorded one.
                        if (kind != LayoutKind.Exact)
                        {
                            rule.X = new NumberEvaluator((bounds.X / pageSize.Width) * 100, true);
                            rule.Y = new NumberEvaluator((bounds.Y / pageSize.Height) * 100, true);
                            rule.Width = new NumberEvaluator((bounds.Width / pageSize.Width) * 100, true);
                            rule.Height = new NumberEvaluator((bounds.Height / pageSize.Height) * 100, true);
                        }
                        else
                        {
                            rule.X = new NumberEvaluator(bounds.X);
                            rule.Y = new NumberEvaluator(bounds.Y);
                            rule.Width = new NumberEvaluator(bounds.Width);
                            rule.Height = new NumberEvaluator(bounds.Height);
                        }
                        // Rotation is taken over unchanged in both cases.
                        rule.Rotation = graphic.Rotation;
                        this.rules.Add(rule);
                    }
                }
            }
        }

        #endregion Constructors 

        #region Properties

        /// <summary>
        /// Derived from requiredFormat alone: null gives Any, both sides non-zero gives Exact, and
        /// any zero side gives Similar, so Paper(0,0) for square also counts as Similar.
        /// </summary>
        public LayoutKind Kind
        {
            get
            {
                if (this.requiredFormat != null)
                {
                    if ((this.requiredFormat.Width != 0) && (this.requiredFormat.Height != 0))
                    {
                        return LayoutKind.Exact;
                    }
                    else
                    {
                        return LayoutKind.Similar;
                    }
                }
                else
                {
                    return LayoutKind.Any;
                }
            }
        }

        public bool Universal
        {
            get { return this.universal; }
        }

        public PageStyle Style
        {
            get { return this.style; }
        }

        /// <summary>
        /// Counts ImageRule entries only; text rules are not included. FindMatches groups layouts
        /// by this number, and CompareTo sorts on it.
        /// </summary>
        public int ImageRuleCount
        {
            get
            {
                int total = 0;
                foreach (Rule rule in this.rules)
                {
                    if (rule is ImageRule)
                    {
                        total++;
                    }
                }
                return total;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// A non-Layout argument becomes null, which the typed overload treats as equal (0).
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo(obj as Layout);
        }

        /// <summary>
        /// Order: style, then universal, then fewer image rules first, then Kind in enum order, and
        /// for two Similar layouts their placeholder papers. A null argument or the same instance
        /// gives 0.
        /// </summary>
        public int CompareTo(Layout layout)
        {
            int result = 0;
            if ((layout != null) && (layout != this))
            {
                result = style.CompareTo(layout.style);
                if (result == 0)
                {
                    // The subtraction reverses the bool order. A universal layout against a
                    // non-universal one gives true.CompareTo(false) = 1, so the result becomes -1
                    // and the universal layout sorts first.
                    result -= this.Universal.CompareTo(layout.Universal);
                }
                if (result == 0)
                {
                    result = this.ImageRuleCount.CompareTo(layout.ImageRuleCount);
                }
                if (result == 0)
                {
                    LayoutKind kind = this.Kind;
                    result = kind.CompareTo(layout.Kind);
                    if ((result == 0) && (kind == LayoutKind.Similar))
                    {
                        // Only reached when both layouts are Similar, which implies both
                        // requiredFormat values are non-null.
                        result = this.requiredFormat.CompareTo(layout.requiredFormat);
                    }
                }
            }
            return result;
        }

        public bool Match(Paper paper)
        {
            return this.Match(paper, PageStyle.Regular);
        }

        /// <summary>
        /// True only when paper is non-null, the style is equal, and requiredFormat is null, or a
        /// placeholder whose Kind equals the paper's Kind, or a full Paper that Equals the given
        /// one. A layout of kind Any therefore matches every paper of its style.
        /// </summary>
        public bool Match(Paper paper, PageStyle style)
        {
            bool result;
            if (paper == null)
            {
                result = false;
            }
            else if (this.style != style)
            {
                result = false;
            }
            else if (((this.requiredFormat != null) && ((this.requiredFormat.Width == 0) || (this.requiredFormat.Height == 0))) && (this.requiredFormat.Kind != paper.Kind))
            {
                result = false;
            }
            else if (((this.requiredFormat != null) && (this.requiredFormat.Width != 0) && (this.requiredFormat.Height != 0)) && !this.requiredFormat.Equals(paper))
            {
                result = false;
            }
            else
            {
                result = true;
            }
            return result;
        }

        public void Apply(Page page, Size size)
        {
            Apply(page, size, null);
        }

        public void Apply(Page page, Size size, Effect effect)
        {
            // The page's current image and text fields are captured before the graphics change;
            // fields among them whose Page is null later supply content to the fields the rules
            // produce.
            List<ImageField> fields = page.FindImageFields(false);
            List<TextField> foreigns = page.FindTextFields(false);
            page.BeginUpdate();
            // When the counts differ, the page starts empty and each rule builds a new graphic at
            // its index. When they are equal, rules reuse the graphic already at that index if its
            // type fits. With no rules, a page that has graphics is simply cleared.
            if (this.rules.Count != page.Graphics.Count)
            {
                page.Graphics.Clear();
            }
            if (this.rules.Count > 0)
            {
                // Gives rule expressions the target size as the variables paper.width and
                // paper.height, formatted with the current culture.
                Dictionary<string, string> variables = new Dictionary<string, string>();
                variables.Add("paper.width", size.Width.ToString());
                variables.Add("paper.height", size.Height.ToString());
                int i = 0;
                for (i = 0; i < this.rules.Count; i++)
                {
                    Rule rule = this.rules[i];
                    rule.Apply(page, i, (SizeF)size, variables, effect);
                }
                // Pairs the n-th image field on the page with the n-th captured field whose Page
                // is null, copying location, focus, zoom and effect. Captured fields still on a
                // page are skipped. The shared index i means each captured field is used at most
                // once, and the loop stops when the captured list runs out.
                if (fields.Count > 0)
                {
                    i = 0;
                    foreach (Graphic graphic in page.Graphics)
                    {
                        if (graphic is ImageField)
                        {
                            ImageField field = (ImageField)graphic;
                            ImageField foreign = null;
                            while ((foreign == null) && (i < fields.Count))
                            {
                                foreign = fields[i];
                                if (foreign.Page != null)
                                {
                                    foreign = null;
                                }
                                i++;
                            }
                            if (foreign != null)
                            {
                                field.Location = foreign.Location;
                                field.Focus = foreign.Focus;
                                field.Zoom = foreign.Zoom;
                                field.Effect = foreign.Effect;
                            }
                            if (i >= fields.Count)
                            {
                                break;
                            }
                        }
                    }
                }
                // Same pairing for text fields, copying text, alignment, colors, flips and font.
                if (foreigns.Count > 0)
                {
                    i = 0;
                    foreach (Graphic graphic in page.Graphics)
                    {
                        if (graphic is TextField)
                        {
                            TextField field = (TextField)graphic;
                            TextField foreign = null;
                            while ((foreign == null) && (i < foreigns.Count))
                            {
                                foreign = foreigns[i];
                                if (foreign.Page != null)
                                {
                                    foreign = null;
                                }
                                i++;
                            }
                            if (foreign != null)
                            {
                                field.Alignment = foreign.Alignment;
                                field.Background = foreign.Background;
                                field.Color = foreign.Color;
                                field.FlipHorizontally = foreign.FlipHorizontally;
                                field.FlipVertically = foreign.FlipVertically;
                                field.Text = foreign.Text;
                                foreign.Font.CopyTo(field.Font);
                            }
                            if (i >= foreigns.Count)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            // Closes the BeginUpdate above; every path through Apply that does not throw reaches
            // this call.
            page.EndUpdate();
        }

        public bool ApplyMatch(Page page, Paper paper)
        {
            return this.ApplyMatch(page, paper, null);
        }

        /// <summary>
        /// Match is called with the regular style only, so layouts for other styles never apply
        /// here. Returns false without touching the page when the paper doesn't match.
        /// </summary>
        public bool ApplyMatch(Page page, Paper paper, Effect effect)
        {
            bool result;
            if (Match(paper))
            {
                Apply(page, page.GetSize(paper), effect);
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Default values (regular style, not universal, no paper requirement) are left out, which
        /// agrees with the defaults Parse assumes when an attribute is missing.
        /// </summary>
        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("layout");
            if (style != PageStyle.Regular)
            {
                writer.WriteAttributeString("type", style.ToString());
            }
            if (this.universal)
            {
                writer.WriteAttributeString("universal", "yes");
            }
            if (this.requiredFormat != null)
            {
                // A placeholder is written as LS, PT or SQ according to its Kind. A full paper is
                // written with its ToString, which Parse reads back through Paper.Parse.
                if ((this.requiredFormat.Width == 0) || (this.requiredFormat.Height == 0))
                {
                    switch (this.requiredFormat.Kind)
                    {
                        case PaperKind.Landscape:
                            writer.WriteAttributeString("requiredFormat", Landscape);
                            break;
                        case PaperKind.Portrait:
                            writer.WriteAttributeString("requiredFormat", Portrait);
                            break;
                        case PaperKind.Square:
                            writer.WriteAttributeString("requiredFormat", Square);
                            break;
                    }
                }
                else
                {
                    writer.WriteAttributeString("requiredFormat", this.requiredFormat.ToString());
                }
            }
            foreach (Rule rule in this.rules)
            {
                rule.ToXml(writer);
            }
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            // XML text of this layout, produced by ToXml.
            return Resource.ToString(this.ToXml);
        }

        /// <summary>
        /// Expects the reader on a "layout" element and returns null otherwise. Rules are read from
        /// the child elements up to the matching end tag.
        /// </summary>
        public static Layout Parse(XmlReader reader)
        {
            if ((reader.NodeType == XmlNodeType.Element) && reader.Name.Equals("layout"))
            {
                string requiredFormat = reader.GetAttribute("requiredFormat");
                string type = reader.GetAttribute("type");

                Layout result = new Layout();
                // A missing attribute or any value other than "yes" leaves the layout
                // non-universal.
                result.universal = string.Equals(reader.GetAttribute("universal"), "yes");

                // retrieve style
                if (type != null)
                {
                    try
                    {
                        // Enum.Parse here is case-sensitive and throws on an unknown name; the
                        // exception is only logged, and the style stays Regular.
                        result.style = (PageStyle)Enum.Parse(typeof(PageStyle), type);
                    }
                    catch (Exception ex)
                    {
                        Log.Info(ex);
                        // ignore
                    }
                }
                // retrieve requiredFormat
                if (requiredFormat != null)
                {
                    switch (requiredFormat)
                    {
                        case Landscape:
                            result.requiredFormat = new Paper(1, 0);
                            break;
                        case Portrait:
                            result.requiredFormat = new Paper(0, 1);
                            break;
                        case Square:
                            result.requiredFormat = new Paper(0, 0);
                            break;
                        default:
                            // Any other value is treated as an exact paper.
                            result.requiredFormat = Paper.Parse(requiredFormat);
                            break;
                    }
                }
                // parse nested rules
                if (!reader.IsEmptyElement)
                {
                    // Stops at the layout end tag or when the input ends. Children that are
                    // neither "image" nor "text" elements are skipped, and rules are added in
                    // document order, which Apply treats as graphic index order.
                    while (reader.Read() && ((reader.NodeType != XmlNodeType.EndElement) || !reader.Name.Equals("layout")))
                    {
                        Rule rule;
                        if ((rule = ImageRule.ParseXml(reader)) != null)
                        {
                            result.rules.Add(rule);
                        }
                        else if ((rule = TextRule.ParseXml(reader)) != null)
                        {
                            result.rules.Add(rule);
                        }
                    }
                }
                return result;
            }
            else
            {
                return null;
            }
        }

        #endregion Methods

        #region Nested Types

        /// <summary>
        /// One graphic slot: evaluators for position and size plus a rotation. A null evaluator
        /// counts as zero when the bounds are evaluated.
        /// </summary>
        protected abstract class Rule
        {
            public NumberEvaluator X;
            public NumberEvaluator Y;
            public NumberEvaluator Width;
            public NumberEvaluator Height;
            public float Rotation;

            public Rule()
            {
                X = null;
                Y = null;
                Width = null;
                Height = null;
                Rotation = 0;
            }

            /// <summary>
            /// Does nothing in the base; the subclasses create or reuse the graphic at index.
            /// </summary>
            public virtual void Apply(Page page, int index, SizeF size, Dictionary<string, string> variables, Effect effect)
            {
            }

            /// <summary>
            /// Reads the geometry attributes of the current element.
            /// </summary>
            public virtual void ReadXml(XmlReader reader)
            {
                this.X = NumberEvaluator.Parse(reader.GetAttribute("x"));
                this.Y = NumberEvaluator.Parse(reader.GetAttribute("y"));
                this.Width = NumberEvaluator.Parse(reader.GetAttribute("width"));
                this.Height = NumberEvaluator.Parse(reader.GetAttribute("height"));
                this.Rotation = Converter.ToFloat(reader.GetAttribute("rotation"));
            }

			/// <summary>
			/// Null evaluators and a zero rotation are not written.
			/// </summary>
			public virtual void ToXml(XmlWriter writer)
            {
                if (this.X != null)
                {
                    writer.WriteAttributeString("x", this.X.ToString());
                }
                if (this.Y != null)
                {
                    writer.WriteAttributeString("y", this.Y.ToString());
                }
                if (this.Width != null)
                {
                    writer.WriteAttributeString("width", this.Width.ToString());
                }
                if (this.Height != null)
                {
                    writer.WriteAttributeString("height", this.Height.ToString());
                }
                if (this.Rotation != 0)
                {
                    writer.WriteAttributeString("rotation", Converter.ToString(this.Rotation));
                }
            }

            /// <summary>
            /// X and Width are evaluated against the target width, and Y and Height against the
            /// target height, then rounded to whole units; for example, a width evaluating to 120.6
            /// becomes 121. A result with zero or negative width or height counts as empty, and
            /// Apply then skips the rule.
            /// </summary>
            protected RectangleF EvaluateBounds(SizeF size, Dictionary<string, string> variables)
            {
                return new RectangleF(
                    this.X != null ? (float)Math.Round(this.X.Evaluate(size.Width, variables)) : 0,
                    this.Y != null ? (float)Math.Round(this.Y.Evaluate(size.Height, variables)) : 0,
                    this.Width != null ? (float)Math.Round(this.Width.Evaluate(size.Width, variables)) : 0,
                    this.Height != null ? (float)Math.Round(this.Height.Evaluate(size.Height, variables)) : 0);
            }
        }

        protected class ImageRule : Rule
        {
            #region Methods

            /// <summary>
            /// An empty rectangle leaves the graphic at index as it is. Otherwise an ImageField at
            /// index is reused, any other graphic there is replaced, and past the end a new field
            /// is appended. Only newly created fields receive the effect.
            /// </summary>
            public override void Apply(Page page, int index, SizeF size, Dictionary<string, string> variables, Effect effect)
            {
                RectangleF rect = EvaluateBounds(size, variables);
                if (!rect.IsEmpty)
                {
                    ImageField field = null;
                    if (index < page.Graphics.Count)
                    {
                        Graphic graphic = page.Graphics[index];
                        if (graphic is ImageField)
                        {
                            field = (ImageField)graphic;
                        }
                        else
                        {
                            field = new ImageField();
                            field.Effect = effect;
                            page.Graphics[index] = field;
                        }
                    }
                    else
                    {
                        field = new ImageField();
                        field.Effect = effect;
                        page.Graphics.Add(field);
                    }
                    field.Bounds = rect;
                    field.Rotation = Rotation;
                }
            }

            /// <summary>
            /// Returns null when the reader is not on an "image" element, so Layout.Parse tries
            /// TextRule next.
            /// </summary>
            public static ImageRule ParseXml(XmlReader reader)
            {
                if ((reader.NodeType == XmlNodeType.Element) && reader.Name.Equals("image"))
                {
                    ImageRule result = new ImageRule();
                    result.ReadXml(reader);
                    return result;
                }
                else
                {
                    return null;
                }
            }

			/// <summary>
			/// Repeats the element check, so calling it on any other element reads nothing.
			/// </summary>
			public override void ReadXml(XmlReader reader)
            {
                if ((reader.NodeType == XmlNodeType.Element) && reader.Name.Equals("image"))
                {
                    base.ReadXml(reader);
                }
            }

			public override void ToXml(XmlWriter writer)
            {
                writer.WriteStartElement("image");
                base.ToXml(writer);
                writer.WriteEndElement();
            }

            #endregion Methods 
        }

        protected class TextRule : Rule
        {
            #region Methods

            /// <summary>
            /// Uses the same slot logic as ImageRule, but ignores effect. A reused TextField keeps
            /// its own alignment, colors and font; only a newly created one gets the rule's
            /// styling.
            /// </summary>
            public override void Apply(Page page, int index, SizeF size, Dictionary<string, string> variables, Effect effect)
            {
                RectangleF rect = EvaluateBounds(size, variables);
                if (!rect.IsEmpty)
                {
                    TextField field = null;
                    bool applied = false;
                    if (index < page.Graphics.Count)
                    {
                        Graphic graphic = page.Graphics[index];
                        if (graphic is TextField)
                        {
                            field = (TextField)graphic;
                            applied = true;
                        }
                        else
                        {
                            field = new TextField();
                            page.Graphics[index] = field;
                        }
                    }
                    else
                    {
                        field = new TextField();
                        page.Graphics.Add(field);
                    }
                    field.Bounds = rect;
                    field.Rotation = Rotation;
                    if (!applied)
                    {
                        field.Alignment = Alignment;
                        field.Background = Background;
                        field.Color = Color;
                        Font.CopyTo(field.Font);
                    }
                }
            }

            /// <summary>
            /// The alignment falls back to the constructor default and the background to Empty when
            /// missing. The font is read through FromXml2, then the geometry through ReadXml.
            /// </summary>
            public static TextRule ParseXml(XmlReader reader)
            {
                if ((reader.NodeType == XmlNodeType.Element) && reader.Name.Equals("text"))
                {
                    TextRule result = new TextRule();
                    result.Alignment = Knob.Parse(reader.GetAttribute("alignment"), result.Alignment);
                    result.Background = ColorEvaluator.ParseColor(reader.GetAttribute("background"), Color.Empty);
                    result.Color = ColorEvaluator.ParseColor(reader.GetAttribute("color"));
                    result.Font.FromXml2(reader);
                    result.ReadXml(reader);
                    return result;
                }
                else
                {
                    return null;
                }
            }

			/// <summary>
			/// Alignment and color are always written. The background is written only when it is
			/// not empty, and Parse restores Empty when the attribute is absent.
			/// </summary>
			public override void ToXml(XmlWriter writer)
            {
                writer.WriteStartElement("text");
                writer.WriteAttributeString("alignment", this.Alignment.ToString());
                writer.WriteAttributeString("color", ColorEvaluator.ToString(this.Color));
                if (!this.Background.IsEmpty)
                {
                    writer.WriteAttributeString("background", ColorEvaluator.ToString(this.Background));
                }
                Font.ToXml(writer);
                base.ToXml(writer);
                writer.WriteEndElement();
            }

            #endregion Methods 

            #region Constructors

            /// <summary>
            /// Defaults used when attributes are missing or when the constructor from a page builds
            /// the rule: MidXMidY alignment, empty background, black text and a new font.
            /// </summary>
            public TextRule()
            {
                Alignment = KnobStyle.MidXMidY;
                this.Background = Color.Empty;
                this.Color = Color.Black;
                this.Font = new GraphicFont();
            }

            #endregion Constructors 

            #region Fields

            /// <summary>
            /// Readonly, so settings move in and out of this one instance through CopyTo.
            /// </summary>
            public readonly GraphicFont Font;

            public KnobStyle Alignment;
            public Color Background;
            public Color Color;

            #endregion Fields 
        }

        #endregion Nested Types
    }
}
