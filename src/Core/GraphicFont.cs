using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using Fenrinix.Core.Utils;


namespace Fenrinix.Core {
  /// <summary>
  /// Represents a vector-outlined font.
  /// </summary>
  public class GraphicFont : Item {

    /// <summary>
    /// Gets the requested size of the font in em units. Value is 18.
    /// </summary>
    public const float DefaultFontSize = 18f;

    /// <summary>
    /// Minimal supported font size.
    /// </summary>
    public const int MinFontSize = 6;
    /// <summary>
    /// Maximal supported font size.
    /// </summary>
    public const int MaxFontSize = 512;

    /// <summary>
    /// Gets the required family name. Value is 'Arial'.
    /// </summary>
    public const string DefaultFontFamily = "Arial";
    /// <summary>
    /// Gets the 'fontFamily' attribute name.
    /// </summary>
    public const string DefaultFontFamilyAttribute = "fontFamily";
    /// <summary>
    /// Gets the 'fontSize' attribute name.
    /// </summary>
    public const string DefaultFontSizeAttribute = "fontSize";
    /// <summary>
    /// Gets the 'fontStyle' attribute name.
    /// </summary>
    public const string DefaultFontStyleAttribute = "fontStyle";

    /// <summary>
    /// <code>FontStyle.Regular</code>.
    /// </summary>
    public static readonly GraphicFont Small;

    /// <summary>
    /// <code>FontStyle.Regular</code>.
    /// </summary>
    public static readonly GraphicFont Normal;

    /// <summary>
    /// Contatins font families.
    /// </summary>
    public static FontManager Manager = new FontManager();

    /// <summary>
    /// 13.5 rounds to even, so Small gets size 14 (Math.Round(12.5) would give 12). Both statics
    /// have no owner, so changing them registers no undo and redraws nothing.
    /// </summary>
    static GraphicFont() {
      Small = new GraphicFont((float)Math.Round(13.5));
      Normal = new GraphicFont();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GraphicFont" /> class.
    /// </summary>
    /// <remarks>
    /// Required font family is <code>Arial</code> and size is <code>18</code> em units.
    /// </remarks>
    public GraphicFont() : this(null, DefaultFontFamily, DefaultFontSize, FontStyle.Regular) { }
    /// <summary>
    /// Initializes a new instance of the <see cref="GraphicFont" /> class
    /// within the specified <code>owner</code>.
    /// </summary>
    /// <param name="owner">The object which is having this font.</param>
    /// <remarks>
    /// Required font family is <code>Arial</code> and size is <code>18</code> em units.
    /// </remarks>
    public GraphicFont(Item owner) : this(owner, DefaultFontFamily, DefaultFontSize, FontStyle.Regular) { }
    /// <summary>
    /// Initializes a new instance of the <see cref="GraphicFont" /> class.
    /// </summary>
    /// <param name="size">The required size in em units. Minimal value is
    ///   <see cref="MinFontSize" />. Maximal value is <see cref="MaxFontSize" />.</param>
    /// <remarks>
    /// Required font family is <code>Arial</code> and style is <code>FontStyle.Regular</code>.
    /// </remarks>
    public GraphicFont(float size) : this(size, FontStyle.Regular) { }
    /// <summary>
    /// Initializes a new instance of the <see cref="GraphicFont" /> class.
    /// </summary>
    /// <param name="size">The required size in em units. Minimal value is
    ///   <see cref="MinFontSize" />. Maximal value is <see cref="MaxFontSize" />.</param>
    /// <param name="style">The required combination of font styles.</param>
    /// <remarks>
    /// Required font family is <code>Arial</code>.
    /// </remarks>
    public GraphicFont(float size, FontStyle style) : this(null, DefaultFontFamily, size, style) { }
    /// <summary>
    /// Initializes a new instance of the <see cref="GraphicFont" /> class using the specified
    /// native <code>font</code>.
    /// </summary>
    /// <param name="data">The native font. The name, the size and the style will be copied,
    ///   and the font will be used as the system font of this instance.</param>
    public GraphicFont(Font data) {
      // The null check has to come first, because data.FontFamily is read right below.
      if (data == null) {
        throw new ArgumentNullException("font");
      }
      this.name = data.FontFamily.Name;
      this.size = data.Size;
      this.style = data.Style;
      // Marking the font as loaded makes Data return this exact Font object instead of resolving
      // the family through Manager. The new instance has no owner.
      this.loaded = true;
      this.data = data;
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="GraphicFont" /> class as a copy of
    /// the specified <code>font</code>.
    /// </summary>
    /// <param name="font">The font to copy.</param>
    public GraphicFont(GraphicFont font) : this(font, font.Style) { }
    /// <summary>
    /// Initializes a new instance of the <see cref="GraphicFont" /> class using specified
    /// <code>reader</code>.
    /// </summary>
    /// <param name="reader">The xml reader.</param>
    public GraphicFont(XmlReader reader) : this() {
      // this() first sets the default family, size and style. FromXml then overwrites them. Since
      // owner is still null here, the setters record no undo entries.
      FromXml(reader);
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="GraphicFont" /> using the specified
    /// <code>baseFont</code> and the desired <code>size</code>.
    /// </summary>
    /// <param name="baseFont">The base font styles and style will be copied.</param>
    /// <param name="size">The required size in em units. Minimal value is
    /// <see cref="MinFontSize" />. Maximal value is <see cref="MaxFontSize" />.</param>
    public GraphicFont(GraphicFont baseFont, float size) {
      if (baseFont == null) {
        throw new ArgumentNullException("basefont");
      }
      // Owner and the resolved system font are not copied. loaded stays false, so Data resolves
      // the font again on first access.
      this.name = baseFont.name;
      this.size = size;
      this.style = baseFont.style;
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="GraphicFont" /> using the specified
    /// <code>baseFont</code> and the desired <code>style</code>.
    /// </summary>
    /// <param name="baseFont">The styles will be copied.</param>
    /// <param name="style">The combination of font styles.</param>
    public GraphicFont(GraphicFont baseFont, FontStyle style) {
      if (baseFont == null) {
        throw new ArgumentNullException("basefont");
      }
      this.name = baseFont.name;
      this.size = baseFont.size;
      this.style = style;
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="GraphicFont" /> using the specified
    /// <code>name</code> and <code>size</code>.
    /// </summary>
    /// <param name="name">The family name.</param>
    /// <param name="size">The required size in em units. Minimal value is
    /// <see cref="MinFontSize" />. Maximal value is <see cref="MaxFontSize" />.</param>
    public GraphicFont(string name, float size) : this(null, name, size, FontStyle.Regular) { }
    /// <summary>
    /// Initializes a new instance of the <see cref="GraphicFont" /> using the specified
    /// <code>name</code>, <code>size</code> and <code>style</code>.
    /// </summary>
    /// <param name="name">The family name.</param>
    /// <param name="size">The required size in em units. Minimal value is
    /// <see cref="MinFontSize" />. Maximal value is <see cref="MaxFontSize" />.</param>
    /// <param name="style">The combination of supported font styles.</param>
    public GraphicFont(string name, float size, FontStyle style) : this(null, name, size, style) { }
    /// <summary>
    /// Initializes a new instance of the <see cref="GraphicFont" /> using the specified
    /// <code>name</code>, <code>size</code> and <code>style</code>, which belongs to
    /// the specified <code>owner</code>.
    /// </summary>
    /// <param name="owner">The object which is using this font.</param>
    /// <param name="name">The family name.</param>
    /// <param name="size">The required size in em units. Minimal value is
    /// <see cref="MinFontSize" />. Maximal value is <see cref="MaxFontSize" />.</param>
    /// <param name="style">The combination of font styles.</param>
    public GraphicFont(Item owner, string name, float size, FontStyle style) {
      this.owner = owner;
      // A null name is replaced here, so name is never null after construction. The Name setter
      // relies on this when it calls name.Equals.
      this.name = name ?? DefaultFontFamily;
      this.size = size;
      this.style = style;
    }


    protected override void FromXml(XmlReader reader) {
      FromXml(reader, DefaultFontFamilyAttribute, DefaultFontSizeAttribute, DefaultFontStyleAttribute);
    }
    /// <summary>
    /// This is a public entry point to the protected override, using the default attribute names.
    /// </summary>
    public void FromXml2(XmlReader reader) {
      FromXml(reader);
    }
    /// <summary>
    /// Retrieves this graphic font from the given xml reader. If any of the values are invalid, then
    /// default values will be used for this specific value.
    /// </summary>
    /// <param name="reader">The xml reader to retrieve this font from..</param>
    /// <param name="fontFamilyAttr">Font family attribute name.</param>
    /// <param name="fontSizeAttr">Font size attribute name.</param>
    /// <param name="fontStyleAttr">Font style attribute name.</param>
    public void FromXml(XmlReader reader, string fontFamilyAttr,
        string fontSizeAttr, string fontStyleAttr) {
      // 'fontSize'
      float size = Converter.ToFloat(reader.GetAttribute(fontSizeAttr),
        GraphicFont.DefaultFontSize);
      // 'fontFamily'
      string name = reader.GetAttribute(fontFamilyAttr);
      // 'fontStyle'
      string modifier = reader.GetAttribute(fontStyleAttr);
      // Regular is zero, so the style starts empty and each token adds its flag. For example,
      // "Bold,Italic" gives Bold | Italic.
      FontStyle style = FontStyle.Regular;
      if (modifier != null) {
        string[] styles = modifier.Split(',');
        foreach (string i in styles) {
          try {
            // Unknown tokens are skipped silently, and so is the single empty token an empty
            // attribute produces. The style then stays Regular.
            style |= (FontStyle)Enum.Parse(typeof(FontStyle), i);
          } catch (Exception) { }
        }
      }
      // apply
      Name = name;
      // Each setter only acts on a changed value. Each one registers its own undo entry and
      // invalidates the owner when there is one.
      Size = size;
      Style = style;
    }
    /// <summary>
    /// Stores this graphic font into the specified xml writer.
    /// </summary>
    /// <param name="writer">The xml writer.</param>
    public override void ToXml(XmlWriter writer) {
      ToXml(writer, DefaultFontFamilyAttribute, DefaultFontSizeAttribute, DefaultFontStyleAttribute);
    }
    /// <summary>
    /// Stores this graphic font into the specified xml writer.
    /// </summary>
    /// <param name="writer">The xml writer.</param>
    /// <param name="fontFamilyAttr">Font family attribute name.</param>
    /// <param name="fontSizeAttr">Font size attribute name.</param>
    /// <param name="fontStyleAttr">Font style attribute name.</param>
    public void ToXml(XmlWriter writer, string fontFamilyAttr, string fontSizeAttr, string fontStyleAttr) {
      // family
      string family = name ?? GraphicFont.DefaultFontFamily;
      // style
      string modifier = "";
      // Flags are written in a fixed order (Bold, Italic, Strikeout, Underline) and joined by
      // commas without spaces. This matches the Split(',') in FromXml.
      if ((style & FontStyle.Bold) != 0) {
        modifier += FontStyle.Bold.ToString();
      }
      if ((style & FontStyle.Italic) != 0) {
        if (modifier.Length > 0) {
          modifier += ",";
        }
        modifier += FontStyle.Italic.ToString();
      }
      if ((style & FontStyle.Strikeout) != 0) {
        if (modifier.Length > 0) {
          modifier += ",";
        }
        modifier += FontStyle.Strikeout.ToString();
      }
      if ((style & FontStyle.Underline) != 0) {
        if (modifier.Length > 0) {
          modifier += ",";
        }
        modifier += FontStyle.Underline.ToString();
      }
      // write
      writer.WriteAttributeString(fontSizeAttr, Converter.ToString(size));
      // Regular writes no style attribute. FromXml then falls back to Regular, so the round trip
      // still holds.
      if (!string.IsNullOrEmpty(modifier)) {
        writer.WriteAttributeString(fontStyleAttr, modifier);
      }
      writer.WriteAttributeString(fontFamilyAttr, family);
    }
    /// <summary>
    /// Computes the string which represents the given <code>text</code> with this font. The string is produced
    /// via <see cref="Bezier.ToString" />, that means that this is a mini-program in this format.
    /// </summary>
    /// <param name="text">The text to examine.</param>
    /// <param name="rect">The rectangle where that text will be placed.</param>
    /// <param name="format">The text formatting. This is very important object!</param>
    /// <returns>The compiled text fragment.</returns>
    public string GetSubstituteText(string text, RectangleF rect, StringFormat format) {
      // Null or empty text returns an empty string and never touches Data.
      string value = "";
      if (!string.IsNullOrEmpty(text)) {
        // graphic path
        using (GraphicsPath path = new GraphicsPath()) {
          using (Bitmap dummy = new Bitmap(1, 1))
          using (Graphics gr = Graphics.FromImage(dummy))
          {
            // Data.Style is used rather than style, so a family without Regular gets the Italic or
            // Bold that Data added. The em size passed is the raw size.
            path.AddString(text, Data.FontFamily, (int)Data.Style, size, rect, format);
          }
          // serialize its data
          value = Bezier.ToString(path);
        }
      }
      // done
      return value;
    }
    /// <summary>
    /// Copies the values (size, name and style) from this font into the given one.
    /// </summary>
    /// <param name="font">The target font where to copy the values.</param>
    public bool CopyTo(GraphicFont font) {
      // A null target or this font itself returns false and changes nothing. Setting the target's
      // properties records undo on the target's owner.
      if (font != null && font != this) {
        font.Name = name;
        font.Size = size;
        font.Style = style;
        return true;
      }
      return false;
    }
    /// <summary>
    /// Gets the manager of the undoable operations.
    /// </summary>
    public override UndoManager UndoManager {
      get {
        // A font without an owner has no undo manager.
        if (owner == null) {
          return null;
        }
        return owner.UndoManager;
      }
    }
    /// <summary>
    /// Gets or sets the family name.
    /// </summary>
    public string Name {
      get { return name; }
      set {
        // apply
        if (value == null) {
          value = DefaultFontFamily;
        }
        // Assigning an equal name does nothing. This keeps redundant undo entries and redraws out.
        if (!name.Equals(value)) {
          // undo support
          if (owner != null) {
            // The old name must be recorded before it is overwritten, so undo restores the
            // previous value.
            RegisterUndo("set_Name", true, name);
          }
          name = value;
          // Clearing loaded makes the next read of Data build a new system font with the new
          // values.
          loaded = false;
          // notify
          if (owner != null) {
            owner.Invalidate();
          }
        }
      }
    }
    /// <summary>
    /// Gets or sets the size in em units.
    /// </summary>
    public float Size {
      get { return size; }
      set {
        // apply
        if (size != value) {
          // undo support
          if (owner != null) {
            RegisterUndo("set_Size", true, size);
          }
          size = value;
          loaded = false;
          // notify
          if (owner != null) {
            owner.Invalidate();
          }
        }
      }
    }
    /// <summary>
    /// Gets or sets the size in em units as integer.
    /// </summary>
    public int IntSize {
      get {
        // Rounding is to even: a size of 12.5 reads as 12, and 13.5 reads as 14.
        return (int)Math.Round(size);
      }
      set {
        // Assigning here goes through Size, so undo and invalidation still apply.
        Size = value;
      }
    }
    /// <summary>
    /// Gets or sets the required combination of font styles.
    /// </summary>
    public FontStyle Style {
      get { return style; }
      set {
        // apply
        if (style != value) {
          // undo support
          if (owner != null) {
            RegisterUndo("set_Style", true, style);
          }
          style = value;
          loaded = false;
          // notify
          if (owner != null) {
            owner.Invalidate();
          }
        }
      }
    }
    /// <summary>
    /// Gets or sets the italic style flag.
    /// </summary>
    public bool Italic {
      get {
        // This is true only when the Italic bit is set, whatever other flags are present.
        return (style & FontStyle.Italic) != FontStyle.Italic ? false : true;
      }
      set {
        SetStyleFlags(FontStyle.Italic, value);
      }
    }
    /// <summary>
    /// Gets or sets the bold style flag.
    /// </summary>
    public bool Bold {
      get {
        return (style & FontStyle.Bold) != FontStyle.Bold ? false : true;
      }
      set {
        SetStyleFlags(FontStyle.Bold, value);
      }
    }
    /// <summary>
    /// Gets or sets the underline style flag.
    /// </summary>
    public bool Underline {
      get {
        return (style & FontStyle.Underline) != FontStyle.Underline ? false : true;
      }
      set {
        SetStyleFlags(FontStyle.Underline, value);
      }
    }
    /// <summary>
    /// Gets or sets the strikeout style flag.
    /// </summary>
    public bool Strikeout {
      get {
        return (style & FontStyle.Strikeout) != FontStyle.Strikeout ? false : true;
      }
      set {
        SetStyleFlags(FontStyle.Strikeout, value);
      }
    }
    /// <summary>
    /// Gets the internally allocated system font.
    /// </summary>
    public Font Data {
      get {
        if (!loaded) {
          // loaded is set before the attempt, so a failing resolution is tried once per change,
          // not on every read.
          loaded = true;
          try {
            FontFamily family = Manager.Resolve(name ?? GraphicFont.DefaultFontFamily);
            FontStyle newstyle = style;
            // If Manager cannot resolve the name, the default family is used and a warning is
            // logged.
            if (family == null) {
              family = new FontFamily(DefaultFontFamily);
              Log.Warning("Encountered unknown font '{0}'. Using '{1}' instead.", name, GraphicFont.DefaultFontFamily);
            }
            // A family without a Regular face gets Italic, or else Bold, added. This gives the
            // Font constructor a style the family offers.
            if (!family.IsStyleAvailable(FontStyle.Regular)) {
              if (family.IsStyleAvailable(FontStyle.Italic)) {
                newstyle |= FontStyle.Italic;
              } else if (family.IsStyleAvailable(FontStyle.Bold)) {
                newstyle |= FontStyle.Bold;
              }
            }
            // The size is taken as pixels, not points.
            data = new Font(family, size, newstyle, GraphicsUnit.Pixel);
          } catch (Exception e) {
            Log.Warning(e);
          }
          if (data == null) {
            try {
              // This last-resort font uses the default family with the requested style, not the
              // adjusted one.
              data = new Font(new FontFamily(DefaultFontFamily), size, style, GraphicsUnit.Pixel);
            } catch (Exception e) {
              // If this also fails, Data can return null.
              Log.Fatal(e);
            }
          }
        }
        return data;
      }
    }
    /// <inherit />
    public override int GetHashCode() {
      // The hash uses only the name. Fonts that are equal by Equals share a name, so they share a
      // hash. Sizes and styles of one family collide.
      if (name == null) {
        return DefaultFontFamily.GetHashCode();
      }
      return name.GetHashCode();
    }
    /// <inherit />
    public override bool Equals(object obj) {
      return Equals(obj as GraphicFont);
    }
    /// <summary>
    /// Determines whether both fonts are logically equivalent (equal by name,
    /// equal size, equal style).
    /// </summary>
    /// <param name="font">The object to compare.</param>
    public bool Equals(GraphicFont font) {
      if ((object)font == null) {
        return false;
      }
      if (font == this) {
        return true;
      }
      // Size is compared exactly, so 13.5 and 14 are different fonts even though IntSize is 14 for
      // both.
      if (size != font.size) {
        return false;
      }
      if (style != font.style) {
        return false;
      }
      // Names are compared ordinally and are case-sensitive. The owner is never part of equality.
      if (!String.Equals(name, font.name)) {
        return false;
      }
      return true;
    }
    /// <inherit />
    public override string ToString() {
      return string.Format("Name = '{0}', Size = {1}, Style = {2}", name, size, style);
    }


    /// <summary>
    /// Add or remove a flag from the style.
    /// </summary>
    /// <param name="flags">The flags to modify.</param>
    /// <param name="value">The value of the flag. If its <code>true</code>, then the flags
    /// are added. Otherwise the flags will be removed.</param>
    protected void SetStyleFlags(FontStyle flags, bool value) {
      if (value) {
        Style = style | flags;
      } else {
        // The mask of the four style flags XOR flags keeps every flag except those given. For
        // Bold, 15 ^ 1 = 14, so style & 14 drops only Bold.
        Style = style & ((FontStyle.Bold | FontStyle.Italic | FontStyle.Underline
          | FontStyle.Strikeout) ^ flags);
      }
    }


    /// <summary>
    /// Represents an owner of this font.
    /// </summary>
    protected Item owner;
    /// <summary>
    /// The family name.
    /// </summary>
    protected string name;
    /// <summary>
    /// The size in pixels.
    /// </summary>
    protected float size;
    /// <summary>
    /// The required combination of font styles.
    /// </summary>
    protected FontStyle style;
    /// <summary>
    /// The system font.
    /// </summary>
    protected Font data;
    /// <summary>
    /// Determines whether the system font is obtained.
    /// </summary>
    protected bool loaded;


  }
}
