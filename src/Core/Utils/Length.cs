/*
 * Represents a typographic length as a number plus one of five units, and converts between the
 * units by way of points at 72 points per inch. Parse or the string constructor splits text such
 * as "12.5mm" into a number and a trailing unit abbreviation, and assumes points when no
 * abbreviation matches. GetUnit and GetAbbreviation map between the abbreviations and Units in
 * both directions, and ToString writes the same abbreviations, so its output can be parsed again.
 */
using System;
using System.Globalization;

namespace Fenrinix.Core.Utils 
{
	
	public struct Length
	{
		public readonly Units Unit;
		public readonly float Value;
		
		/// <summary>
		/// Based on 2.54 centimeters per inch, so one centimeter is about 28.35 points.
		/// </summary>
		public const float PointsPerCentimeter = 72f / 2.54f;
		public const float PointsPerInch = 72f;
		public const float PointsPerMillimeter = PointsPerCentimeter / 10f;
		public const float PointsPerPica = 12f;
		
		public static readonly Length Empty;

		/// <summary>
		/// Only a unit abbreviation is parsed here, not a number. On null or an unknown
		/// abbreviation, result is left unchanged and false is returned. Matching is exact and
		/// case-sensitive because nothing is trimmed or lowercased.
		/// </summary>
		public static bool TryParse(String str, ref Units result)
		{
			if(str != null)
			{
				try
				{
					result = GetUnit(str);
					return true;
				}
				catch(Exception) {}
			}
			return false;
		}
		
		/// <summary>
		/// Removes every space and lowercases, so " 12 PT " becomes "12pt" before the constructor
		/// splits off the unit. A null string gives zero points.
		/// </summary>
		public static Length Parse(String str)
		{
			if(str != null)
			{
				str = str.Trim();
				str = str.Replace(" ", "");
				str = str.ToLower();
			}
			return new Length(str);
		}
		
		public static float CM(float value)
		{
			return Convert(value, Units.Centimeters, Units.Points);
		}
		
		public static float IN(float value)
		{
			return Convert(value, Units.Inches, Units.Points);
		}
		
		public static float MM(float value)
		{
			return Convert(value, Units.Millimeters, Units.Points);
		}
		
		public static float PC(float value)
		{
			return Convert(value, Units.Picas, Units.Points);
		}
		
		/// <summary>
		/// Points are the pivot: the first switch scales into points and the second scales out, and
		/// Points matches no case in either. For example, 1 inch to centimeters is 1 * 72 = 72,
		/// then 72 / 28.35 ≈ 2.54.
		/// </summary>
		public static float Convert(float inValue, Units inUnit, Units outUnit)
		{
			float outValue = inValue;
			if(inUnit != outUnit)
			{
				switch(inUnit)
				{
					case Units.Centimeters: outValue *= PointsPerCentimeter; break;
					case Units.Inches: outValue *= PointsPerInch; break;
					case Units.Millimeters: outValue *= PointsPerMillimeter; break;
					case Units.Picas: outValue *= PointsPerPica; break;
				}
				switch(outUnit)
				{
					case Units.Centimeters: outValue /= PointsPerCentimeter; break;
					case Units.Inches: outValue /= PointsPerInch; break;
					case Units.Millimeters: outValue /= PointsPerMillimeter; break;
					case Units.Picas: outValue /= PointsPerPica; break;
				}
			}
			return outValue;
		}
		
		public static Units GetUnit(String abbreviation)
		{
			switch(abbreviation)
			{
				case "cm": return Units.Centimeters;
				case "mm": return Units.Millimeters;
				case "pc": return Units.Picas;
				case "pt": return Units.Points;
				case "in": return Units.Inches;
			}
			throw new ArgumentException();
		}

		public static int GetSignificantFraction(Units unit)
		{
			switch(unit)
			{
				case Units.Centimeters: return 2;
				case Units.Inches: return 10;
				case Units.Millimeters: return 1;
				case Units.Picas: return 10;
				case Units.Points: return 1;
			}
			throw new ArgumentException();
		}
		
		public static String GetAbbreviation(Units unit)
		{
			switch(unit)
			{
				case Units.Centimeters: return "cm";
				case Units.Millimeters: return "mm";
				case Units.Picas: return "pc";
				case Units.Points: return "pt";
				case Units.Inches: return "in";
			}
			throw new ArgumentException();
		}
		
		static Length()
		{
			Empty = new Length(0);
		}
		
		/// <summary>
		/// Tries each unit's abbreviation as a suffix in enum order; the first match sets the unit,
		/// and the text before it is the number. Matching is case-sensitive, so Parse lowercases
		/// the text first.
		/// </summary>
		public Length(String str)
		{
			if(str != null)
			{
				foreach(Units unit in (Units[])Enum.GetValues(typeof(Units)))
				{
					String abbr = GetAbbreviation(unit);
					if(str.EndsWith(abbr))
					{
						Value = Converter.ToFloat(str.Substring(0, str.Length - abbr.Length));
						Unit = unit;
						return;
					}
				}
				// No suffix matched, so the whole string is read as the number and the unit falls
				// through to points.
				Value = Converter.ToFloat(str);
			}
			else Value = 0;
			
			Unit = Units.Points;
		}

		public Length(float value) : this(value, Units.Points)
		{
			
		}

		public Length(float value, Units unit)
		{
			Unit = unit;
			Value = value;
		}

		public String Abbreviation
		{
			get
			{
				return GetAbbreviation(Unit);
			}
		}
		
		public float ValueInPoints
		{
			get
			{
				return Convert(Value, Unit, Units.Points);
			}
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public override bool Equals(Object obj)
		{
			if(!(obj is Length)) return false;
			return Equals((Length)obj);
		}

		public bool Equals(Length length)
		{
			if(Unit != length.Unit) return false;
			if(Value != length.Value) return false;
			return true;
		}

		public override String ToString()
		{
			return ToString(true);
		}
		
		public String ToString(bool compact)
		{
			return String.Format("{0}{1}{2}", Value.ToString(NumberFormatInfo.InvariantInfo), compact ? "" : " ", Abbreviation);
		}
		
		public enum Units
		{
			Centimeters,
			Inches,
			Millimeters,
			Picas,
			Points
		}
	}
}
