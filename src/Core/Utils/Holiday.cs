/*
 * Represents one holiday entry, read from a holiday XML element or built from a weekday, holding a
 * date evaluator, a type and an optional description.
 */
using System;
using System.Xml;

using Fenrinix.Core.Evaluators;

namespace Fenrinix.Core.Utils
{
	public class Holiday
	{
		public static readonly Holiday Sunday;
		public readonly DateEvaluator ID;
		public readonly HolidayType Type;
		public readonly string Description;
		
		public static Holiday Parse(XmlReader reader)
		{
			if ( reader.NodeType == XmlNodeType.Element && reader.Name.Equals("holiday") )
			{
				DateEvaluator id = DateEvaluator.Parse(reader.GetAttribute("id"));
				HolidayType type = HolidayType.Normal;
				string desc = null;
				
				try
				{
					// A missing or unrecognised type attribute makes Enum.Parse throw, so the type
					// stays Normal. Matching ignores case.
					type = (HolidayType)Enum.Parse(typeof(HolidayType),reader.GetAttribute("type"),true);
				}
				catch ( Exception ) {}
				
				if ( !reader.IsEmptyElement )
				{
					// Reads through to the closing holiday tag. If several text nodes appear, the
					// last one, trimmed, becomes the description.
					while ( reader.Read() && ( reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals("holiday") ) )
					{
						if ( reader.NodeType == XmlNodeType.Text )
							desc = reader.Value.Trim();
					}
				}
				
				return new Holiday(id,type,desc);
			}
			
			return null;
		}
		
		static Holiday()
		{
			Sunday = new Holiday(DayOfWeek.Sunday);
		}
		
		public Holiday(DayOfWeek weekDay) : this(new DateEvaluator(-1,-1,-1,-1,(int)weekDay),HolidayType.Public,null) {}
		
		public Holiday(DateEvaluator id, HolidayType type, string description)
		{
			this.ID = id;
			this.Type = type;
			this.Description = description;
		}
	}
}
