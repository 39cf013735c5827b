/*
 * Describes how a month calendar is styled and laid out, and supplies page margin values.
 * CalendarStyle holds colors, display options, five fonts and a padding, reads them from and
 * writes them to a "style" XML element, and builds variants by copying a base style and overriding
 * one group of values. Every constructor chain ends in the full constructor, which creates new
 * fonts and string formats and calls Invalidate so the formats follow TextAlign. GetCalendarLayout
 * splits a bounding box into title, weekday header, a six-row day grid, mini-calendar slots and
 * grid lines, and GetCalendarCellLayout splits one day cell. Margin is a value type that grows
 * sizes and rectangles by its four sides.
 */
using System;
using System.Drawing;
using System.Xml;
using Fenrinix.Core.Evaluators;

namespace Fenrinix.Core.Utils {
public class CalendarStyle {
  /// <summary>
  /// Built in the static constructor with light gray label and decoration colors, black numbers,
  /// red events, a null font family, font sizes 32, 13, 6, 40 and 6, and padding 3.
  /// </summary>
  public static readonly CalendarStyle Generic;
  /// <summary>
  /// Shared formats built once in the static constructor: both trim at word boundaries and center
  /// vertically; CTextFormat centers horizontally, RTextFormat aligns to the far side.
  /// </summary>
  public static readonly System.Drawing.StringFormat CTextFormat;
  public static readonly System.Drawing.StringFormat RTextFormat;

  public readonly System.Drawing.Color LabelColor;
  public readonly System.Drawing.Color NumberColor;
  public readonly System.Drawing.Color DecoColor;
  public readonly System.Drawing.Color EventColor;

  public readonly CalendarNumberStyle Numbers;
  public readonly CalendarGridStyle Grid;
  public readonly CalendarMiniCalStyle MiniCal;
  public readonly CalendarTitleStyle Title;
  public readonly CalendarTextCaseStyle TextCase;
  public readonly KnobStyle TextAlign;
  public readonly string FontFamily;
  public readonly GraphicFont NumberFont;
  public readonly GraphicFont ColumnFont;
  public readonly GraphicFont EventFont;
  public readonly GraphicFont TitleFont;
  public readonly GraphicFont MiniCalFont;
  public readonly int Padding;

  /// <summary>
  /// Per-instance formats whose alignment Invalidate derives from TextAlign and EventAlign, so each
  /// style needs its own copies.
  /// </summary>
  public readonly System.Drawing.StringFormat NumberFormat;
  public readonly System.Drawing.StringFormat EventFormat;

  /// <summary>
  /// Returns null unless the reader sits on a "style" element. Missing or unparsable numbers fall
  /// back to 12 for the base font size, to that base size for each specific font size, and to 3 for
  /// padding.
  /// </summary>
  public static CalendarStyle Parse(XmlReader reader) {
    if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("style")) {
      string family = reader.GetAttribute("font-family");
      CalendarNumberStyle numbers = CalendarNumberStyle.Min;
      CalendarGridStyle grid = CalendarGridStyle.None;
      CalendarMiniCalStyle miniCal = CalendarMiniCalStyle.None;
      CalendarTitleStyle title = CalendarTitleStyle.None;
      CalendarTextCaseStyle textCase = CalendarTextCaseStyle.Capitalized;
      KnobStyle textAlign = KnobStyle.MidXMidY;

      int fontSize;
      if (!Int32.TryParse(reader.GetAttribute("font-size"), out fontSize)) fontSize = 12;
      int numberFontSize;
      if (!Int32.TryParse(reader.GetAttribute("font-size-numbers"), out numberFontSize)) numberFontSize = fontSize;
      int columnFontSize;
      if (!Int32.TryParse(reader.GetAttribute("font-size-columns"), out columnFontSize)) columnFontSize = fontSize;
      int eventFontSize;
      if (!Int32.TryParse(reader.GetAttribute("font-size-events"), out eventFontSize)) eventFontSize = fontSize;
      int titleFontSize;
      if (!Int32.TryParse(reader.GetAttribute("font-size-title"), out titleFontSize)) titleFontSize = fontSize;
      int miniCalFontSize;
      if (!Int32.TryParse(reader.GetAttribute("font-size-mini-cal"), out miniCalFontSize)) miniCalFontSize = fontSize;
      int padding;
      if (!Int32.TryParse(reader.GetAttribute("padding"), out padding)) padding = 3;

      // The "color" attribute is only a shared fallback, defaulting to black; each specific color
      // falls back to it when its own attribute is missing or unparsable.
      Color color = ColorEvaluator.ParseColor(reader.GetAttribute("color"), System.Drawing.Color.Black);
      Color labelColor = ColorEvaluator.ParseColor(reader.GetAttribute("color-label"), color);
      Color numberColor = ColorEvaluator.ParseColor(reader.GetAttribute("color-number"), color);
      Color decoColor = ColorEvaluator.ParseColor(reader.GetAttribute("color-deco"), color);
      Color eventColor = ColorEvaluator.ParseColor(reader.GetAttribute("color-events"), color);

      // GetAttribute returns null for a missing attribute, Enum.Parse then throws, and the empty
      // catch keeps the default set above; names match without regard to case.
      try { numbers = (CalendarNumberStyle)Enum.Parse(typeof(CalendarNumberStyle), reader.GetAttribute("numbers"), true); } catch (Exception) {}
      try { grid = (CalendarGridStyle)Enum.Parse(typeof(CalendarGridStyle), reader.GetAttribute("grid"), true); } catch (Exception) {}
      try { miniCal = (CalendarMiniCalStyle)Enum.Parse(typeof(CalendarMiniCalStyle), reader.GetAttribute("mini-cal"), true); } catch (Exception) {}
      try { title = (CalendarTitleStyle)Enum.Parse(typeof(CalendarTitleStyle), reader.GetAttribute("title"), true); } catch (Exception) {}
      try { textCase = (CalendarTextCaseStyle)Enum.Parse(typeof(CalendarTextCaseStyle), reader.GetAttribute("text-case"), true); } catch (Exception) {}
      try { textAlign = (KnobStyle)Enum.Parse(typeof(KnobStyle), reader.GetAttribute("text-align"), true); } catch (Exception) {}

      // Reads past any child content up to the closing style tag, so the caller resumes after this
      // element; an empty element has no end tag to consume.
      if (!reader.IsEmptyElement)
        while (reader.Read() && (reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals("style"))) {}

      return new CalendarStyle(labelColor, numberColor, decoColor, eventColor, numbers, grid, miniCal, title, textCase, textAlign, family, numberFontSize, columnFontSize, eventFontSize, titleFontSize, miniCalFontSize, padding);
    }
    return null;
  }

  static CalendarStyle() {
    Generic = new CalendarStyle(System.Drawing.Color.LightGray, System.Drawing.Color.Black, System.Drawing.Color.LightGray, System.Drawing.Color.Red, CalendarNumberStyle.Min, CalendarGridStyle.None, CalendarMiniCalStyle.None, CalendarTitleStyle.None, CalendarTextCaseStyle.Capitalized, KnobStyle.MidXMidY, null, 32, 13, 6, 40, 6, 3);

    CTextFormat = new System.Drawing.StringFormat();
    CTextFormat.Trimming = System.Drawing.StringTrimming.Word;
    CTextFormat.Alignment = System.Drawing.StringAlignment.Center;
    CTextFormat.LineAlignment = System.Drawing.StringAlignment.Center;

    RTextFormat = new System.Drawing.StringFormat();
    RTextFormat.Trimming = System.Drawing.StringTrimming.Word;
    RTextFormat.Alignment = System.Drawing.StringAlignment.Far;
    RTextFormat.LineAlignment = System.Drawing.StringAlignment.Center;
  }
  /// <summary>
  /// Copies the base style, then overrides only the sizes that were given. IntSize is set on the
  /// new GraphicFont objects the full constructor created, so the base style's fonts are untouched.
  /// </summary>
  public CalendarStyle(CalendarStyle baseStyle, int? numberFont, int? columnFont, int? eventFont, int? titleFont, int? miniCalFont, int? padding) : this(baseStyle) {
    if (numberFont != null) NumberFont.IntSize = (int)numberFont;
    if (columnFont != null) ColumnFont.IntSize = (int)columnFont;
    if (eventFont != null) EventFont.IntSize = (int)eventFont;
    if (titleFont != null) TitleFont.IntSize = (int)titleFont;
    if (miniCalFont != null) MiniCalFont.IntSize = (int)miniCalFont;
    if (padding != null) Padding = (int)padding;
  }
  /// <summary>
  /// Formats need no refresh here, since Invalidate depends only on TextAlign.
  /// </summary>
  public CalendarStyle(CalendarStyle baseStyle, System.Drawing.Color? labelColor, System.Drawing.Color? numberColor, System.Drawing.Color? decoColor, System.Drawing.Color? eventColor) : this(baseStyle) {
    if (labelColor != null) LabelColor = (System.Drawing.Color)labelColor;
    if (numberColor != null) NumberColor = (System.Drawing.Color)numberColor;
    if (decoColor != null) DecoColor = (System.Drawing.Color)decoColor;
    if (eventColor != null) EventColor = (System.Drawing.Color)eventColor;
  }
  public CalendarStyle(CalendarStyle baseStyle, CalendarNumberStyle numbers) : this(baseStyle) { Numbers = numbers; }
  public CalendarStyle(CalendarStyle baseStyle, CalendarGridStyle grid) : this(baseStyle) { Grid = grid; }
  public CalendarStyle(CalendarStyle baseStyle, CalendarMiniCalStyle miniCal) : this(baseStyle) { MiniCal = miniCal; }
  public CalendarStyle(CalendarStyle baseStyle, CalendarTitleStyle title) : this(baseStyle) { Title = title; }
  public CalendarStyle(CalendarStyle baseStyle, CalendarTextCaseStyle textCase) : this(baseStyle) { TextCase = textCase; }
  /// <summary>
  /// The chained constructor already ran Invalidate with the base alignment, so it must run again
  /// once TextAlign is replaced.
  /// </summary>
  public CalendarStyle(CalendarStyle baseStyle, KnobStyle textAlign) : this(baseStyle) {
    TextAlign = textAlign;
    Invalidate();
  }
  /// <summary>
  /// Passes the base's integer font sizes, so the copy gets fonts of the same family and sizes but
  /// not the same font objects.
  /// </summary>
  public CalendarStyle(CalendarStyle baseStyle) : this(baseStyle.LabelColor, baseStyle.NumberColor, baseStyle.DecoColor, baseStyle.EventColor, baseStyle.Numbers, baseStyle.Grid, baseStyle.MiniCal, baseStyle.Title, baseStyle.TextCase, baseStyle.TextAlign, baseStyle.FontFamily, baseStyle.NumberFont.IntSize, baseStyle.ColumnFont.IntSize, baseStyle.EventFont.IntSize, baseStyle.TitleFont.IntSize, baseStyle.MiniCalFont.IntSize, baseStyle.Padding) {}

  public CalendarStyle(System.Drawing.Color labelColor, System.Drawing.Color numberColor, System.Drawing.Color decoColor, System.Drawing.Color eventColor, CalendarNumberStyle numbers, CalendarGridStyle grid, CalendarMiniCalStyle miniCal, CalendarTitleStyle title, CalendarTextCaseStyle textCase, KnobStyle textAlign, String fontFamily, int numberFontSize, int columnFontSize, int eventFontSize, int titleFontSize, int miniCalFontSize, int padding) {
    LabelColor = labelColor;
    NumberColor = numberColor;
    DecoColor = decoColor;
    EventColor = eventColor;
    Numbers = numbers;
    Grid = grid;
    MiniCal = miniCal;
    Title = title;
    TextCase = textCase;
    TextAlign = textAlign;
    FontFamily = fontFamily;
    NumberFont = new GraphicFont(fontFamily, (float)numberFontSize);
    ColumnFont = new GraphicFont(fontFamily, (float)columnFontSize);
    EventFont = new GraphicFont(fontFamily, (float)eventFontSize);
    TitleFont = new GraphicFont(fontFamily, (float)titleFontSize);
    MiniCalFont = new GraphicFont(fontFamily, (float)miniCalFontSize);
    Padding = padding;
    NumberFormat = new System.Drawing.StringFormat();
    NumberFormat.Trimming = System.Drawing.StringTrimming.Word;
    EventFormat = new System.Drawing.StringFormat();
    EventFormat.Trimming = System.Drawing.StringTrimming.Word;
    Invalidate();
  }

  /// <summary>
  /// Keeps only the vertical part of TextAlign: the result is bit 0x0200 combined with 4 when that
  /// part equals MaxY and with 1 otherwise.
  /// </summary>
  public KnobStyle EventAlign { get { return (KnobStyle)(0x0200 | ((TextAlign & KnobStyle.Ys) == KnobStyle.MaxY ? 4 : 1)); } }

  /// <summary>
  /// Returns false with every output left empty or null when bounds has no positive width and
  /// height. cellZero is the index in cellRects of day 1, and grid holds point arrays, one per line
  /// or outline.
  /// </summary>
  public bool GetCalendarLayout(System.Drawing.RectangleF bounds, int dayOffset, int dayCount, out System.Drawing.RectangleF titleRect, out System.Drawing.RectangleF prevMonthRect, out System.Drawing.RectangleF nextMonthRect, out System.Drawing.RectangleF[] columnRects, out int cellZero, out System.Drawing.RectangleF[] cellRects, out System.Drawing.PointF[][] grid) {
    titleRect = System.Drawing.RectangleF.Empty;
    prevMonthRect = System.Drawing.RectangleF.Empty;
    nextMonthRect = System.Drawing.RectangleF.Empty;
    columnRects = null;
    cellZero = 0;
    cellRects = null;
    grid = null;

    if (bounds.Width > 0 && bounds.Height > 0) {
      // The list exists only when some grid is requested; later steps test it for null, except the
      // Rectangle branch, which is reached only when the list exists.
      System.Collections.Generic.List<System.Drawing.PointF[]> gridList = Grid != CalendarGridStyle.None ? new System.Collections.Generic.List<System.Drawing.PointF[]>() : null;
      System.Drawing.RectangleF colRect = System.Drawing.RectangleF.Empty;

      // With no day numbers the whole box is the title area, optionally outlined.
      if (Numbers == CalendarNumberStyle.None) {
        titleRect = bounds;
        if (gridList != null && Grid == CalendarGridStyle.Rectangle) gridList.Add(Geometry.ToPoints(bounds));
        return true;
      }

      // Example with Generic sizes and bounds 700 by 600: the title strip is 3 * 2 + 40 = 46 high,
      // then the header row 3 * 2 + 13 = 19 high, leaving 535 for six rows of about 89.2 each,
      // each column 100 wide.
      if (Title == CalendarTitleStyle.TopCenter) {
        titleRect = bounds;
        titleRect.Height = Padding * 2 + TitleFont.IntSize;
        bounds.Y += titleRect.Height;
        bounds.Height -= titleRect.Height;
      }

      colRect.Location = bounds.Location;
      colRect.Width = bounds.Width/7;
      colRect.Height = Padding * 2 + ColumnFont.IntSize;
      bounds.Y += colRect.Height;
      bounds.Height -= colRect.Height;

      columnRects = new System.Drawing.RectangleF[7];
      for (int i = 0; i < 7; i++) {
        columnRects[i] = colRect;
        colRect.X += colRect.Width;
      }

      colRect.Location = bounds.Location;
      colRect.Width = bounds.Width/7;
      colRect.Height = bounds.Height/6;

      // Adds a horizontal line at the top of each of the six rows; the bottom edge comes only from
      // the outline added for the Rectangle style.
      if (gridList != null)
        for (int i = 0; i < 6; i++) {
          gridList.Add(new System.Drawing.PointF[] {new System.Drawing.PointF(bounds.X, bounds.Y + i * colRect.Height), new System.Drawing.PointF(bounds.X + bounds.Width, bounds.Y + i * colRect.Height)});
        }

      int miniCol, miniRow;
      switch (MiniCal) {
      case CalendarMiniCalStyle.Left:
        miniCol = 0;
        // 1 + 6 + 6 + 13 + 4 + 4 is 34. With dayOffset -3 and dayCount 31 the difference is 34, so
        // the slots go in row 0, where days -3 to 0 leave columns 0 to 3 free; otherwise they use
        // row 5.
        miniRow = dayCount - dayOffset >= 1 + 6 + 6 + 13 + 4 + 4 ? 0 : 5;
        break;
      default:
      // Also taken when MiniCal is None; the position then only affects which leading cells are
      // skipped, and no mini-calendar rectangles are produced.
      case CalendarMiniCalStyle.BottomRight:
        miniCol = 5;
        miniRow = 5;
        break;
      }

      // Spans the last four columns, 3 to 6, of row 5.
      if (Title == CalendarTitleStyle.BottomRight) {
        titleRect.X = colRect.X + colRect.Width * 3f;
        titleRect.Y = colRect.Y + colRect.Height * 5f;
        titleRect.Width = colRect.Width * 4f;
        titleRect.Height = colRect.Height;
      }

      // The enum's zero value gets one rectangle per day, indexed by day - 1; cells with day below
      // 1 or above dayCount are dropped.
      if (Numbers == default(CalendarNumberStyle)) {
        cellRects = new System.Drawing.RectangleF[dayCount];
        for (int row = 0; row < 6; row++) {
          colRect.X = bounds.X;
          for (int col = 0; col < 7; col++) {
            // dayOffset shifts day 1 to cell 1 - dayOffset in row-major order, so a negative
            // offset leaves leading cells before the first day.
            int day = row * 7 + col + dayOffset;
            if (day > 0 && day <= dayCount) cellRects[day - 1] = colRect;
            colRect.X += colRect.Width;
          }
          colRect.Y += colRect.Height;
        }
      }
      else {
        // Other number styles also keep some cells outside the month. Days 1 to dayCount are all
        // added in order, so day d always lands at cellZero + d - 1.
        System.Collections.Generic.List<System.Drawing.RectangleF> rectList = new System.Collections.Generic.List<System.Drawing.RectangleF>();
        for (int row = 0; row < 6; row++) {
          colRect.X = bounds.X;
          for (int col = 0; col < 7; col++) {
            int day = row * 7 + col + dayOffset;
            if (day == 1) cellZero = rectList.Count;
            if (day <= 0) {
              // Leading cells are kept except the two that hold the previous and next month slots.
              if (row != miniRow || (col != miniCol && col != miniCol + 1)) rectList.Add(colRect);
            }
            else if (day > dayCount) {
              // Trailing cells are kept in row 4, in columns 0 to 2 of row 5 when the 34-day test
              // holds, and in columns 0 to 4 of row 5 for the BottomRight mini calendar.
              if (row == 4 || ((row == 5 && col < 3 && dayCount - dayOffset >= 1 + 6 + 6 + 13 + 4 + 4) || (row == 5 && col < 5 && MiniCal == CalendarMiniCalStyle.BottomRight))) rectList.Add(colRect);
            }
            else
              rectList.Add(colRect);
            colRect.X += colRect.Width;
          }
          colRect.Y += colRect.Height;
        }
        cellRects = rectList.ToArray();
      }

      if (MiniCal != CalendarMiniCalStyle.None) {
        // Uses bounds and the cell size rather than colRect's position, which the loops left past
        // the last row; each slot is shrunk by Padding on every side.
        prevMonthRect = System.Drawing.RectangleF.Inflate(new System.Drawing.RectangleF(bounds.X + colRect.Width * miniCol, bounds.Y + colRect.Height * miniRow, colRect.Width, colRect.Height), -Padding, -Padding);
        nextMonthRect = System.Drawing.RectangleF.Inflate(new System.Drawing.RectangleF(bounds.X + colRect.Width * (miniCol + 1), bounds.Y + colRect.Height * miniRow, colRect.Width, colRect.Height), -Padding, -Padding);
      }

      if (Grid == CalendarGridStyle.Rectangle) {
        colRect.Width = bounds.Width/7;
        // Extends the box upward to include the weekday header row, but not a top title strip, so
        // the vertical lines and outline cover header and days.
        bounds = System.Drawing.RectangleF.Union(columnRects[0], bounds);
        for (int i = 1; i < 7; i++) gridList.Add(new System.Drawing.PointF[] {new System.Drawing.PointF(bounds.X + i * colRect.Width, bounds.Y), new System.Drawing.PointF(bounds.X + i * colRect.Width, bounds.Y + bounds.Height)});
        gridList.Add(Geometry.ToPoints(bounds));
      }

      if (gridList != null) grid = gridList.ToArray();
      return true;
    }
    return false;
  }

  /// <summary>
  /// Always returns true. Example: a 100 by 89 cell with padding 3 shrinks to 94 by 83; with MinY
  /// set and number size 32 the number strip is 38 high at the top and events get the remaining 45.
  /// </summary>
  public bool GetCalendarCellLayout(RectangleF bounds, out RectangleF numberRect, out RectangleF eventRect) {
    bounds.Inflate(-Padding, -Padding);
    if ((TextAlign & KnobStyle.MinY) != 0) {
      numberRect = bounds;
      numberRect.Height = Padding * 2 + NumberFont.IntSize;
      eventRect = bounds;
      eventRect.Y += numberRect.Height;
      eventRect.Height -= numberRect.Height;
    }
    else if ((TextAlign & KnobStyle.MaxY) != 0) {
      numberRect = bounds;
      numberRect.Height = Padding * 2 + NumberFont.IntSize;
      numberRect.Y += bounds.Height - numberRect.Height;
      eventRect = bounds;
      eventRect.Height -= numberRect.Height;
    }
    else {
      // When TextAlign sets neither MinY nor MaxY, numbers take the upper half and events the
      // lower half.
      numberRect = bounds;
      numberRect.Height *= 0.5f;
      eventRect = numberRect;
      eventRect.Y += numberRect.Height;
    }

    return true;
  }

  public RectangleF GetCalendarCellLayout(RectangleF bounds) {
    bounds.Inflate(-Padding, -Padding);
    return bounds;
  }

  /// <summary>
  /// Only the title and event font sizes feed the hash, so styles differing elsewhere can share a
  /// code; Equals does the full comparison.
  /// </summary>
  public override int GetHashCode() {
    return (TitleFont.Size + EventFont.Size).GetHashCode();
  }

  public override bool Equals(object obj) { return Equals(obj as CalendarStyle); }

  public bool Equals(CalendarStyle style) {
    // The operator is not overloaded for this class, so these are reference comparisons, and the
    // null check must come after the identity check.
    if (style == this) return true;
    if (style == null) return false;

    if (LabelColor != style.LabelColor) return false;
    if (NumberColor != style.NumberColor) return false;
    if (DecoColor != style.DecoColor) return false;
    if (EventColor != style.EventColor) return false;

    if (Numbers != style.Numbers) return false;
    if (Grid != style.Grid) return false;
    if (MiniCal != style.MiniCal) return false;
    if (Title != style.Title) return false;
    if (TextCase != style.TextCase) return false;
    if (TextAlign != style.TextAlign) return false;
    // Fonts are compared only by family and integer size.
    if (NumberFont.IntSize != style.NumberFont.IntSize) return false;
    if (ColumnFont.IntSize != style.ColumnFont.IntSize) return false;
    if (EventFont.IntSize != style.EventFont.IntSize) return false;
    if (TitleFont.IntSize != style.TitleFont.IntSize) return false;
    if (MiniCalFont.IntSize != style.MiniCalFont.IntSize) return false;

    // The static String.Equals compares ordinally and treats two null families as equal.
    if (!String.Equals(FontFamily, style.FontFamily)) return false;

    return true;
  }

  /// <summary>
  /// No base color attribute is written; padding is written so Parse restores it.
  /// </summary>
  public void ToXml(XmlWriter writer) {
    writer.WriteStartElement("style");
    writer.WriteAttributeString("color-label", ColorEvaluator.ToString(LabelColor));
    writer.WriteAttributeString("color-number", ColorEvaluator.ToString(NumberColor));
    writer.WriteAttributeString("color-deco", ColorEvaluator.ToString(DecoColor));
    writer.WriteAttributeString("color-events", ColorEvaluator.ToString(EventColor));

    writer.WriteAttributeString("font-size-numbers", NumberFont.IntSize.ToString());
    writer.WriteAttributeString("font-size-columns", ColumnFont.IntSize.ToString());
    writer.WriteAttributeString("font-size-events", EventFont.IntSize.ToString());
    writer.WriteAttributeString("font-size-title", TitleFont.IntSize.ToString());
    writer.WriteAttributeString("font-size-mini-cal", MiniCalFont.IntSize.ToString());
    writer.WriteAttributeString("padding", Padding.ToString());
    if (!String.IsNullOrEmpty(FontFamily)) writer.WriteAttributeString("font-family", FontFamily);

    writer.WriteAttributeString("numbers", Numbers.ToString());
    writer.WriteAttributeString("grid", Grid.ToString());
    writer.WriteAttributeString("mini-cal", MiniCal.ToString());
    writer.WriteAttributeString("title", Title.ToString());
    writer.WriteAttributeString("text-case", TextCase.ToString());
    writer.WriteAttributeString("text-align", TextAlign.ToString());
    writer.WriteEndElement();
  }

  /// <summary>
  /// Must run whenever TextAlign changes, since both formats are derived from it.
  /// </summary>
  protected void Invalidate() {
    Knob.Format(TextAlign, NumberFormat);
    Knob.Format(EventAlign, EventFormat);
  }
}

public struct Margin {
  public const int Bleed = 8;
  public const int Cut = 4;
  public const int CoverBack = 24;
  public const int CoverOffset = 14;
  public const int CoverInside = 15;

  /// <summary>
  /// Set up in the static constructor from values passed through Length.CM and rounded to whole
  /// units.
  /// </summary>
  public static readonly Margin Empty;
  public static readonly Margin PhotoCover;
  public static readonly Margin PhotoCover_Before_1_90;
  public static readonly Margin HardCover;
  public static readonly Margin Regular;

  public int Inner;
  public int Outer;
  public int Top;
  public int Bottom;

  static Margin() {
    Empty = new Margin(0);
    PhotoCover = new Margin(0f, Length.CM(2f), Length.CM(1f));
    PhotoCover_Before_1_90 = new Margin(0f, Length.CM(1.6f), Length.CM(0.7f));
    // Negative sides make Adjust shrink rectangles and sizes instead of growing them.
    Regular = new Margin(Length.CM(-0.8f), Length.CM(-0.5f));
  }
  /// <summary>
  /// Math.Round rounds halves to the nearest even number, so 2.5 becomes 2.
  /// </summary>
  public Margin(float inner)
    : this((int)Math.Round(inner)) {
  }
  public Margin(float inner, float outer)
    : this((int)Math.Round(inner), (int)Math.Round(outer)) {
  }
  /// <summary>
  /// One vertical value is used for both top and bottom.
  /// </summary>
  public Margin(float inner, float outer, float vert)
    : this((int)Math.Round(inner), (int)Math.Round(outer), (int)Math.Round(vert), (int)Math.Round(vert)) {
  }
  public Margin(int inner)
    : this(inner, inner, inner, inner) {
  }
  /// <summary>
  /// The single outer value also sets top and bottom; only the inner side differs.
  /// </summary>
  public Margin(int inner, int outer)
    : this(inner, outer, outer, outer) {
  }
  public Margin(int inner, int outer, int top, int bottom) {
    Inner = inner;
    Outer = outer;
    Top = top;
    Bottom = bottom;
  }

  public System.Drawing.Size Size { get { return new System.Drawing.Size(Inner + Outer, Top + Bottom); } }

  /// <summary>
  /// Grows the size by both horizontal sides and both vertical sides.
  /// </summary>
  public Size Adjust(Size size) {
    size.Width += Outer + Inner;
    size.Height += Top + Bottom;
    return size;
  }
  public Rectangle Adjust(Rectangle rect) {
    return Adjust(rect, 0, false);
  }
  public Rectangle Adjust(RectangleF rect, int index) {
    return Adjust(Rectangle.Round(rect), index, false);
  }
  public Rectangle Adjust(Rectangle rect, int index) {
    return Adjust(rect, index, false);
  }
  /// <summary>
  /// An even index moves the left edge out by Outer and an odd index by the inner amount. Example:
  /// Margin(10, 20) and rect (100, 100, 50, 50) at index 0 gives (80, 80, 80, 90); at index 1 the X
  /// is 90. excludeInner makes the inner amount 0.
  /// </summary>
  public Rectangle Adjust(Rectangle rect, int index, bool excludeInner) {
    int inner = excludeInner ? 0 : Inner;
    rect.X -= (index % 2 == 0 ? Outer : inner);
    rect.Width += Outer + inner;
    rect.Y -= Top;
    rect.Height += Top + Bottom;
    return rect;
  }

  /// <summary>
  /// A plain sum, so margins with the same total share a hash code; Equals compares each side.
  /// </summary>
  public override int GetHashCode() {
    return Inner + Outer + Top + Bottom;
  }

  public override bool Equals(object obj) {
    if (!(obj is Margin)) return false;
    return Equals((Margin)obj);
  }
  public bool Equals(Margin margin) {
    if (Inner != margin.Inner) return false;
    if (Outer != margin.Outer) return false;
    if (Top != margin.Top) return false;
    if (Bottom != margin.Bottom) return false;
    return true;
  }
  public override string ToString() {
    return String.Format("Inner = {0}, Outer = {1}, Top = {2}, Bottom = {3}", Inner, Outer, Top, Bottom);
  }
}
}
