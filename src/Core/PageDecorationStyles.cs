/*
 * Two page decoration styles built on PageDecoration, each read from and written to XML.
 * PageNumberStyle turns a zero-based page index and a page count into display text through a
 * format template. PageTextStyle holds fixed text and flip flags, and paints the text as
 * side-by-side columns, one per CRLF-separated line. On saving, it recomputes SubstituteText from
 * the same column layout, so the semicolon-separated list matches what Paint splits apart. Each
 * Parse reads attributes first and then consumes the element's content up to its matching end tag;
 * Equals compares each class's own fields before deferring to the base.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Text.RegularExpressions;

using Fenrinix.Core;
using Fenrinix.Core.Utils;
using Fenrinix.Core.Evaluators;

namespace Fenrinix.Core {
	public class PageNumberStyle : PageDecoration {
		// Our canonical instances
		public static readonly PageNumberStyle	Default;
		public static readonly KnobStyle		AlignmentDefault = KnobStyle.MidXMinY;

		public const string						IndexOnlyFormat
												= "@index";
		/// <summary>
		/// Evaluates to the one-based number and the total: index 2 of 12 gives "3/12".
		/// </summary>
		public const string						IndexAndCountFormat
												= IndexOnlyFormat + "/@count";

		/// <summary>
		/// Template for Evaluate; null shows the page number alone.
		/// </summary>
		public readonly string					Format;

		public static string Evaluate(string format, int index, int count) {
			string value;
			if (format != null) {
				format	= format.Replace(IndexOnlyFormat, index != -1 ? (index + 1).ToString() : "?");
				format	= format.Replace("@count", count.ToString());
				value	= format;
			} else {
				value	= (index != -1 ? (index + 1).ToString() : "?");
			}
			return value;
		}

		static PageNumberStyle() {
			Default = new PageNumberStyle(KnobStyle.MinXMidY, Color.Black, null, null, null);
		}

		/// <summary>
		/// Returns null unless the reader sits on a numberStyle element. Attributes and the font
		/// are read while the reader is still on that element. Afterwards the reader is left on the
		/// matching end tag, and the last text node met, trimmed, becomes the format.
		/// </summary>
		public static PageNumberStyle Parse(XmlReader reader) {
			if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("numberStyle")) {
				KnobStyle alignment				= Knob.Parse(reader.GetAttribute("alignment"), KnobStyle.MidXMinY);
				Color color						= ColorEvaluator.ParseColor(reader.GetAttribute("color"));
				string substituteText			= reader.GetAttribute("substituteText");
				GraphicFont font				= new GraphicFont(reader);
				string format					= null;

				// An empty element has no end tag, so reading on would swallow the following
				// siblings; its format stays null.
				if (!reader.IsEmptyElement) {
					while (reader.Read() &&
						(reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals("numberStyle"))) {
						if (reader.NodeType == XmlNodeType.Text) {
							format					= reader.Value.Trim();
						}
					}
				}
				return new PageNumberStyle(alignment, color, font, format, substituteText);
			}
			return null;
		}

		public PageNumberStyle()
			: this(KnobStyle.MidXMinY, Color.Black, null, null, null)
		{
		}

		/// <summary>
		/// Copies every property of baseStyle except the alignment, which is replaced.
		/// </summary>
		public PageNumberStyle(PageNumberStyle baseStyle, KnobStyle alignment)
			: this(alignment, baseStyle.Color, baseStyle.Font, baseStyle.Format, baseStyle.SubstituteText)
		{

		}

		/// <summary>
		/// Copies baseStyle with only the color replaced.
		/// </summary>
		public PageNumberStyle(PageNumberStyle baseStyle, Color color)
			: this(baseStyle.Alignment, color, baseStyle.Font, baseStyle.Format, baseStyle.SubstituteText)
		{

		}

		public PageNumberStyle(KnobStyle alignment, Color color, GraphicFont font, string format, string substituteText)
			: base(alignment, color, font, substituteText)
		{
			Format						= format;
		}

		/// <summary>
		/// Hashes Alignment alone, so styles that differ only in color, font or format land in the
		/// same bucket.
		/// </summary>
		public override int GetHashCode() {
			return Alignment.GetHashCode();
		}

		public override bool Equals(object obj) {
			return Equals(obj as PageNumberStyle);
		}

		/// <summary>
		/// Format is compared with string.Equals, so two null formats match; the remaining fields
		/// are left to base.Equals.
		/// </summary>
		public bool Equals(PageNumberStyle style) {
			if (style == null) {
				return false;
			} else if (style == this) {
				return true;
			} else if (!string.Equals(Format, style.Format)) {
				return false;
			}
			return base.Equals(style);
		}
		
		/// <summary>
		/// Format is written as the element's text, where Parse reads it back; a null Format leaves
		/// the element without text.
		/// </summary>
		public override void ToXml(XmlWriter writer) {
			writer.WriteStartElement("numberStyle");
			base.ToXml(writer);
			if (Format != null) {
				writer.WriteValue(Format);
			}
			writer.WriteEndElement();
		}
	}

	public class PageTextStyle : PageDecoration {
		/// <summary>
		/// A centred placeholder with no text, in the device's placeholder color and font.
		/// </summary>
		public static readonly PageTextStyle	Dummy;
		
		public readonly bool					FlipHorizontally;
		public readonly bool					FlipVertically;
		public readonly string					Text;

		static PageTextStyle() {
			Dummy = new PageTextStyle(KnobStyle.MidXMidY, DeviceColors.PlaceholderText, Device.Font, null, false, false, null);
		}

		public static PageTextStyle Parse(XmlReader reader, string tag) {
			if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals(tag)) {
				KnobStyle alignment				= Knob.Parse(reader.GetAttribute("alignment"), KnobStyle.MidXMidY);
				Color color						= ColorEvaluator.ParseColor(reader.GetAttribute("color"));
				// Only the exact value "yes" sets a flip; ToXml writes no attribute for false.
				bool flipH						= string.Equals(reader.GetAttribute("flipH"), "yes");
				bool flipV						= string.Equals(reader.GetAttribute("flipV"), "yes");
				string substituteText			= reader.GetAttribute("substituteText");
				GraphicFont font				= new GraphicFont(reader);
				string text						= null;

				// As in PageNumberStyle.Parse, an empty element is not read into, and the last
				// text node before the matching end tag becomes the text.
				if (!reader.IsEmptyElement) {
					while (reader.Read() &&
						(reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals(tag))) {
						if (reader.NodeType == XmlNodeType.Text) {
							text						= reader.Value.Trim();
						}
					}
				}
				return new PageTextStyle(alignment, color, font, text, flipH, flipV, substituteText);
			}
			return null;
		}

		public PageTextStyle(PageTextStyle baseStyle, string text)
			: this(baseStyle.Alignment, baseStyle.Color, baseStyle.Font, text, baseStyle.FlipHorizontally,
					baseStyle.FlipVertically, baseStyle.SubstituteText)
		{

		}

		public PageTextStyle(KnobStyle alignment, Color color, GraphicFont font, string text, bool flipHorizontally,
				bool flipVertically, string substituteText)
			: base(alignment, color, font, substituteText)
		{
			Text						= text;
			FlipHorizontally			= flipHorizontally;
			FlipVertically				= flipVertically;
		}

		public override int GetHashCode() {
			return Alignment.GetHashCode();
		}

		public override bool Equals(object obj) {
			return Equals(obj as PageTextStyle);
		}

		public bool Equals(PageTextStyle style) {
			if (style == null) {
				return false;
			} else if (style == this) {
				return true;
			} else if (FlipHorizontally != style.FlipHorizontally) {
				return false;
			} else if (FlipVertically != style.FlipVertically) {
				return false;
			} else if (!string.Equals(Text, style.Text)) {
				return false;
			}
			return base.Equals(style);
		}

		/// <summary>
		/// Draws each line in its own equal-width column, left to right across rect, turned a
		/// quarter turn about the rectangle's centre when vertical.
		/// </summary>
		public void Paint(Device device, Rectangle rect, bool vertical, Document document) {
			// With no Text, a device flagged PaintHints draws its placeholder string; any other
			// device draws nothing.
			string text						= (Text != null
											? Text
											: ((device.Flags & DeviceFlags.PaintHints) == 0
											? null
											: device.GetString(Device.Strings.TextFieldPlaceholder)));

			if (text != null) {
				// Only CRLF separates lines; a lone LF stays inside its line.
				string[] parts				= Regex.Split(text, "\r\n");
				string[] substituteTexts	= null;
				object oldTransform			= null;


				// Used only when the device has the SubstituteText flag. Entries match lines by
				// position, so entry i goes to line i, and lines past the end of the list get
				// null.
				if ((device.Flags & DeviceFlags.SubstituteText) != 0 && !string.IsNullOrEmpty(SubstituteText)) {
					substituteTexts		= SubstituteText.Split(';');
				}
				// The rectangle is rotated a quarter turn about its centre, and the same rotation
				// is added to the device after its state is saved. The column split below then
				// runs along the rotated rectangle.
				if (vertical) {
					Transform transform			= Transform.Identity;
					transform.Rotate((float)Math.PI / 2.0f, Geometry.Mid(rect));
					rect						= Rectangle.Round(transform.Apply(rect));
					oldTransform				= device.SaveGState();
					device.Concat(transform);
				}
				// Integer division: width 300 over 3 lines gives columns of 100; width 100 over 3
				// gives 33, leaving 1 unit unused at the right.
				rect.Width						= rect.Width / parts.Length;

				Brush brush						= new SolidBrush(Color);
				try {
					// The document's CoverOffset is set to empty while the lines are drawn and
					// restored after the loop.
					PointF oldOffset			= (document != null ? document.CoverOffset : PointF.Empty);

					if (document != null) {
						document.CoverOffset		= PointF.Empty;
					}
					for (int i = 0; i < parts.Length; i++) {
						string substituteText		= (substituteTexts != null && i < substituteTexts.Length
													? substituteTexts[i]
													: null);
						string part					= parts[i];

						device.DrawString(part.Trim(), Font, brush, rect, Formatter, substituteText);
						rect.X						+= rect.Width;
					}
					if (document != null) {
						document.CoverOffset		= oldOffset;
					}
				} finally {
					// The brush is disposed even when DrawString throws.
					if (brush != null) {
						brush.Dispose();
					}
				}
				// Restores the state saved in the vertical case; otherwise oldTransform stays null
				// and nothing is restored.
				if (oldTransform != null) {
					device.RestoreGState(oldTransform);
				}
			}
		}

		/// <summary>
		/// Before writing, recomputes SubstituteText line by line, using the same rotation and
		/// column widths as Paint. The results are joined with ';' in line order, which is how
		/// Paint splits them back: two lines in a 200-wide rect are each measured in a 100-wide
		/// column. An empty rect keeps the current SubstituteText; empty or null Text clears it.
		/// </summary>
		public void ToXml(XmlWriter writer, string tag, bool vertical, Rectangle rect) {
			writer.WriteStartElement(tag);
			if (!string.IsNullOrEmpty(Text)) {
				if (!rect.IsEmpty) {
					string[] parts				= Regex.Split(Text, "\r\n");
					string substituteText		= "";

					if (vertical) {
						Transform transform			= Transform.Identity;
						transform.Rotate((float)Math.PI / 2.0f, Geometry.Mid(rect));
						rect						= Rectangle.Round(transform.Apply(rect));
					}
					rect.Width						= rect.Width / parts.Length;
					foreach (string part in parts) {
						if (substituteText.Length > 0) {
							substituteText				+= ";";
						}
						substituteText				+= Font.GetSubstituteText(part.Trim(), rect, Formatter);
						rect.X						+= rect.Width;
					}
					SubstituteText				= substituteText;
				}
			} else {
				SubstituteText				= null;
			}
			// SubstituteText is assigned above, so this call sees the new value.
			ToXml(writer);
			// These attributes must be written before the text content below, since XmlWriter
			// accepts no attributes once content has started.
			if (FlipHorizontally) {
				writer.WriteAttributeString("flipH", "yes");
			}
			if (FlipVertically) {
				writer.WriteAttributeString("flipV", "yes");
			}
			if (!string.IsNullOrEmpty(Text)) {
				writer.WriteValue(Text);
			}
			writer.WriteEndElement();
		}
	}
}
