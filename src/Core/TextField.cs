/*
 * Models a drawable text box that keeps its text, alignment, colours and font, loads them from a
 * "textField" XML element and writes them back. The alignment is always mirrored into the private
 * StringFormat through Knob.Format, and measuring, painting and substitute-text generation all
 * rely on that format. Property setters record an undo entry and invalidate the graphic only when
 * the value really changes. Paint draws the text, or a placeholder when the text is empty, inside
 * the bounds after applying the graphic's transform.
 */
using System;
using System.Drawing;
using System.Xml;
using Fenrinix.Core.Evaluators;
using Fenrinix.Core.Utils;

namespace Fenrinix.Core
{
	public class TextField : Graphic
	{
		public readonly GraphicFont Font;
		protected KnobStyle alignment;
		protected Color color;
		protected Color background;
		protected StringFormat format;
		protected string substituteText;
		protected string text;

		public static new TextField Parse(XmlReader reader)
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("textField"))
			{
				TextField field = new TextField();
				field.substituteText = reader.GetAttribute("substituteText");
				// An absent or unparsed value keeps the constructor's MidXMidY default.
				field.alignment = Knob.Parse(reader.GetAttribute("alignment"), field.alignment);
				// A missing background stays Color.Empty, which is the same value ToXml omits, so
				// a field with no background survives a round trip.
				field.background = ColorEvaluator.ParseColor(reader.GetAttribute("background"), Color.Empty);
				field.color = ColorEvaluator.ParseColor(reader.GetAttribute("color"));
				field.Font.FromXml2(reader);
				Knob.Format(field.alignment, field.format);
				field.FromXml(reader);
				
				if (!reader.IsEmptyElement)
				{
					// Consumes everything up to the matching end tag; when there are several text
					// nodes, the last one wins.
					while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("textField")))
					{
						if (reader.NodeType == XmlNodeType.Text)
						{
							field.text = reader.Value;
						}
					}
				}
				
				return field;
			}
			
			return null;
		}

		public TextField()
		{
			alignment = KnobStyle.MidXMidY;
			background = Color.Empty;
			color = Color.Black;
			format = new StringFormat();
			format.Trimming = StringTrimming.Word;
			text = null;
			Font = new GraphicFont(this);
			substituteText = null;
			Knob.Format(alignment, format);
		}

		public TextField(TextField template) : base(template)
		{
			alignment = template.alignment;
			background = template.background;
			color = template.color;
			Font = new GraphicFont(this);
			// Builds a fresh StringFormat rather than sharing the template's, so later alignment
			// changes on either copy do not affect the other.
			format = new StringFormat();
			format.Trimming = StringTrimming.Word;
			text = template.text;
			substituteText = template.substituteText;
			template.Font.CopyTo(Font);
			Knob.Format(alignment, format);
		}
		
		public override DocumentValidationResult ValidationResult
		{
			get { return DocumentValidationResult.OK; }
		}

		public virtual bool PreferTinySize
		{
			get { return false; }
		}

		public virtual int MaxFontSize
		{
			get { return 512; }
		}

		public KnobStyle Alignment
		{
			get { return alignment; }
			set
			{
				if (alignment != value)
				{
					RegisterUndo("set_Alignment", true, alignment);
					alignment = value;
					Knob.Format(alignment, format);
					Invalidate();
				}
			}
		}

		public Color Background
		{
			get { return background; }
			set
			{
				if (!background.Equals(value))
				{
					RegisterUndo("set_Background", false, background);
					background = value;
					Invalidate();
				}
			}
		}

		public Color Color
		{
			get { return color; }
			set
			{
				if (!color.Equals(value))
				{
					RegisterUndo("set_Color", true, color);
					color = value;
					Invalidate();
				}
			}
		}

		public string Text
		{
			get { return text; }
			set
			{
				if (!string.Equals(text, value))
				{
					RegisterUndo("set_Text", false, text);
					text = value;
					Invalidate();
				}
			}
		}

		public override bool IsEmpty
		{
			get { return string.IsNullOrEmpty(text); }
		}

		public SizeF TextSize
		{
			get
			{
				SizeF size = bounds.Size;
				
				try
				{
					using (Bitmap bitmap = new Bitmap(1, 1))
					{
						using (Graphics graphics = Graphics.FromImage(bitmap))
						{
							Document document = Document;
							int charactersFitted, linesFilled;
							// The 1x1 bitmap only supplies a Graphics object for measuring. The
							// layout limit is the document's paper size, or Paper.MaxSize when the
							// field belongs to no document.
							size = graphics.MeasureString(text, Font.Data, (document != null) ? (SizeF)document.Paper.Size : Paper.MaxSize, format, out charactersFitted, out linesFilled);
						}
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex);
				}
				
				return size;
			}
		}

		public void SizeToFitText()
		{
			if (!string.IsNullOrEmpty(text))
			{
				RectangleF bounds = Bounds;
				// Keeps the location and passes the current size and the padded text size to
				// Geometry.Max, so fitting is meant to enlarge the box rather than move it. Empty
				// text leaves the bounds untouched.
				Bounds = new RectangleF(bounds.Location, Geometry.Max(bounds.Size, Geometry.Add(TextSize, 2.0f)));
			}
		}

		public override void Paint(Device device)
		{
			if (!bounds.IsEmpty && CanDraw(device))
			{
				Transform transform = Transform;
				object state = null;
				
				// The state is saved only for a non-identity transform, and the matching restore
				// at the end runs only when a state was saved.
				if (!transform.IsIdentity)
				{
					state = device.SaveGState();
					device.Concat(transform);
				}
				
				if (!string.IsNullOrEmpty(text))
				{
					// The background is filled before the string so the text is drawn on top of
					// it.
					if (!background.IsEmpty)
					{
						using (Brush brush = new SolidBrush(background))
						{
							device.FillRectangle(brush, bounds);
						}
					}
					
					using (Brush brush = new SolidBrush(color))
					{
						device.DrawString(text, Font, brush, bounds, format, substituteText);
					}
				}
				else if ((device.Flags & DeviceFlags.PaintPlaceholders) != 0)
				{
					string placeholder = device.GetString(Device.Strings.TextFieldPlaceholder);
					
					if (placeholder != null)
					{
						device.FillRectangle(DeviceBrushes.Placeholder, bounds);
						
						if ((device.Flags & DeviceFlags.PaintHints) != 0)
						{
							device.ShowString(placeholder, DeviceBrushes.PlaceholderText, bounds);
						}
					}
				}
				
				if ((device.Flags & DeviceFlags.PaintBoundingBox) != 0)
				{
					device.DrawRectangle(Pens.Red, bounds, 0f);
				}
				
				device.ShowMarks(this);
				
				if (state != null)
				{
					device.RestoreGState(state);
				}
			}
		}

		public override void ToXml(XmlWriter writer)
		{
			writer.WriteStartElement("textField");
			writer.WriteAttributeString("alignment", alignment.ToString());
			writer.WriteAttributeString("color", ColorEvaluator.ToString(color));
			
			if (!background.IsEmpty)
			{
				writer.WriteAttributeString("background", ColorEvaluator.ToString(background));
			}
			
			Font.ToXml(writer);
			base.ToXml(writer);
			
			if (!string.IsNullOrEmpty(text))
			{
				// XmlWriter needs attributes before element content, so substituteText is written
				// after the font and base attributes but before WriteValue. Parse reads it back
				// for DrawString. It is written only when there is text.
				writer.WriteAttributeString("substituteText", Font.GetSubstituteText(text, bounds, format));
				writer.WriteValue(text);
			}
			
			writer.WriteEndElement();
		}

		public override object Clone()
		{
			return new TextField(this);
		}

		public override string ToString()
		{
			// Returns an empty string for null text, so callers never receive null.
			if (text == null)
			{
				return "";
			}

			return text;
		}
	}
}
