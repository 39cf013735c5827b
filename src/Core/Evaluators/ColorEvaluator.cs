/*
 * Represents a color that is either fixed or taken from a named variable, and converts colors to
 * and from an rgb() text form whose components run from 0 to 1. Text starting with @ names a
 * variable, which is looked up in a string map each time Evaluate runs. Any other text is parsed
 * once into a Color.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Fenrinix.Core.Utils;

namespace Fenrinix.Core.Evaluators
{
	public class ColorEvaluator
	{
		protected Object value;

		public static ColorEvaluator Parse(String str)
		{
			if (str != null) {
				try {
					return new ColorEvaluator(str);
				} catch (Exception ex){
					Log.Info(ex);
				}
			}
			return null;
		}

		public static Color ParseColor(String str)
		{
			return ParseColor(str, Color.Black);
		}

		public static Color ParseColor(String str, Color def)
		{
			if (str == null)
				return def;
			else if (str.StartsWith("rgb(") && str.EndsWith(")")) {
				String[] comps = str.Substring(4, str.Length - 5).Split(',');
				Int32[] ints = new Int32[comps.Length];
				for (int i = 0; i < comps.Length; i++){
					// Each component is scaled to 0-255, rounded and clamped. For example,
					// rgb(0.5,1,0) gives 128,255,0, because 127.5 rounds to the even 128.
					ints[i] = (Int32) Math.Round(Converter.ToFloat(comps[i].Trim()) * 255d);
					if (ints[i] < 0) ints[i] = 0;
					if (ints[i] > 255) ints[i] = 255;
				}
				// A fourth component is alpha. Any other component count falls through to
				// Color.FromName with the whole string.
				if (ints.Length == 4)
					return Color.FromArgb(ints[3], ints[0], ints[1], ints[2]);
				else if (ints.Length == 3)
					return Color.FromArgb(ints[0], ints[1], ints[2]);
			}
			return Color.FromName(str);
		}

		public static String ToString(Color color)
		{
			if (color.A == 255)
				return String.Format("rgb({0},{1},{2})", Converter.ToString(color.R / 255f),
					Converter.ToString(color.G / 255f), Converter.ToString(color.B / 255f));
			else
				return String.Format("rgb({0},{1},{2},{3})", Converter.ToString(color.R / 255f),
					Converter.ToString(color.G / 255f), Converter.ToString(color.B / 255f),
					Converter.ToString(color.A / 255f));
		}

		public ColorEvaluator(String str)
		{
			if (str.StartsWith("@")) {
				this.value = str.Substring(1, str.Length - 1);
			} else {
				this.value = ParseColor(str);
			}
		}
	
		public ColorEvaluator(Color color)
		{
			this.value = color;
		}

		public Color Evaluate(Color input)
		{
			return Evaluate(input, null);
		}

		public Color Evaluate(Color input, Dictionary<String, String> args)
		{
			if (this.value is Color) {
				return ((Color) this.value);
			}
			else if (this.value is String && args != null) {
				String variable;

				// The variable's text is parsed on each call. When args is null or lacks the
				// variable, the caller's input color is returned.
				if (args.TryGetValue((String) this.value, out variable))
					return ParseColor(variable);
			}
			return input;
		}

		public override Int32 GetHashCode()
		{
			return value.GetHashCode();
		}

		public override Boolean Equals(Object obj)
		{
			if (!(obj is ColorEvaluator))
				return false;
			return Equals(((ColorEvaluator) obj));
		}

		public Boolean Equals(ColorEvaluator obj)
		{
			return Object.Equals(value, obj.value);
		}

		public override String ToString()
		{
			// Writes @name for a variable and the rgb() form otherwise, so the constructor can
			// read the output back.
			if (!(value is String))
				return ToString((Color) value);
			else
				return String.Format("@{0}", value);
		}
	}
}
