/*
 * Base for text decorations drawn on a page. It holds alignment, color, font, a string format
 * built once from the alignment, and optional replacement text that ToXml writes out.
 */
using System;
using System.Drawing;
using System.Xml;

using Fenrinix.Core.Evaluators;
using Fenrinix.Core.Utils;

namespace Fenrinix.Core
{
	public abstract class PageDecoration
	{
		public readonly KnobStyle Alignment;

		public readonly Color Color;

		public readonly GraphicFont Font;

		public readonly StringFormat Formatter;

		public string SubstituteText;

		public PageDecoration(KnobStyle alignment, Color color, GraphicFont font, string substituteText)
		{
			Alignment = alignment;
			Color = color;

			// A null font becomes a default GraphicFont, so Equals and ToXml can rely on Font
			// being set.
			Font = (font != null) ? font : new GraphicFont();

			Formatter = new StringFormat();
			Formatter.Trimming = StringTrimming.Word;

			SubstituteText = substituteText;

			Knob.Format(Alignment, Formatter);
		}

		#region Comparing

		public bool Equals(PageDecoration decoration)
		{
			// SubstituteText is not compared, so decorations differing only in it count as equal.
			if (!Alignment.Equals(decoration.Alignment))
				return false;

			if (!Color.Equals(decoration.Color))
				return false;

			if (!object.Equals(Font, decoration.Font))
				return false;

			return true;
		}

		#endregion

		#region Xml

		public virtual void ToXml(XmlWriter writer)
		{
			// Only attributes are written, so the writer must already be inside an open element.
			writer.WriteAttributeString("color", ColorEvaluator.ToString(Color));
			writer.WriteAttributeString("alignment", Alignment.ToString());

			if (!String.IsNullOrEmpty(SubstituteText))
				writer.WriteAttributeString("substituteText", SubstituteText);

			Font.ToXml(writer);
		}

		#endregion
	}
}
