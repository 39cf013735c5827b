/*
 * Parses a holidays XML document into countries, each holding languages, each holding Holiday
 * entries. Each level has its own Parse that advances the shared reader to its own closing tag and
 * ignores nodes it does not recognise. FromFile hands the top-level Parse to Resource, and
 * Country.GetData picks a holiday list for a culture name with an English fallback.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Fenrinix.Core.Evaluators;

namespace Fenrinix.Core.Utils
{
	public class Holidays
	{
		public readonly Country[] Countries;
		
		public static Holidays FromFile(string location)
		{
			return (Holidays)Resource.FromFile(new ResourceParseHandler(Parse),location);
		}
		
		/// <summary>
		/// Yields an instance with no countries when FromFile returns null.
		/// </summary>
		public static Holidays FromFileOrNew(string location)
		{
			Holidays holidays = FromFile(location);
			
			if ( holidays == null )
				holidays = new Holidays();
			
			return holidays;
		}
		
		public static Holidays Parse(XmlReader reader)
		{
			if ( reader.NodeType == XmlNodeType.Element && reader.Name.Equals("holidays") )
			{
				List<Country> countries = new List<Country>();
				
				if ( !reader.IsEmptyElement )
				{
					// Every node read is offered to Country.Parse, which returns null for anything
					// but a country element, so those nodes are skipped.
					while ( reader.Read() && ( reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals("holidays") ) )
					{
						Country country = Country.Parse(reader);
						
						if ( country != null )
							countries.Add(country);
					}
				}
				
				return new Holidays(countries.ToArray());
			}
			
			return null;
		}
		
		public Holidays() : this(new Country[] {}) {}
		
		public Holidays(Country[] countries)
		{
			this.Countries = countries;
		}
		
		/// <summary>
		/// Linear, case-sensitive search where the first matching country wins, and null is
		/// returned when none matches.
		/// </summary>
		public Country Find(string id)
		{
			foreach ( Country country in Countries )
			{
				if ( string.Equals(country.ID,id) )
					return country;
			}
			
			return null;
		}
		
		/* NESTED CLASSES */
		public class Country
		{
			public readonly string ID;
			public readonly Language[] Data;
			
			public static Country Parse(XmlReader reader)
			{
				if ( reader.NodeType == XmlNodeType.Element && reader.Name.Equals("country") )
				{
					List<Language> languages = new List<Language>();
					string id = reader.GetAttribute("id");
					
					if ( !reader.IsEmptyElement )
					{
						while ( reader.Read() && ( reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals("country") ) )
						{
							Language language = Language.Parse(reader);
							
							if ( language != null )
								languages.Add(language);
						}
					}
					
					return new Country(id,languages.ToArray());
				}
				
				return null;
			}
			
			public Country(string id, Language[] data)
			{
				this.ID = id;
				this.Data = data;
			}
			
			public Holiday[] GetData(string id)
			{
				// Keeps only the part before the first hyphen, so "de-AT" is looked up as "de".
				if ( id != null && id.Contains("-") )
					id = id.Split('-')[0];
				
				foreach ( Language language in Data )
				{
					// A null id matches a language whose ID is "en" ignoring case, or one that had
					// no id attribute.
					if ( string.Equals(id,language.ID,StringComparison.CurrentCultureIgnoreCase) || ( id == null && string.Equals(language.ID,"en",StringComparison.CurrentCultureIgnoreCase) ) )
						return language.Data;
				}
				
				// A null or empty id that matched nothing returns null, which also ends the
				// recursion below.
				if ( string.IsNullOrEmpty(id) )
					return null;
				
				// Retries with null, so an unlisted "fr" falls back to the English list.
				return GetData(null);
			}
		}
		
		public class Language
		{
			public readonly string ID;
			public readonly Holiday[] Data;
			
			public static Language Parse(XmlReader reader)
			{
				if ( reader.NodeType == XmlNodeType.Element && reader.Name.Equals("language") )
				{
					List<Holiday> data = new List<Holiday>();
					string id = reader.GetAttribute("id");
					
					if ( !reader.IsEmptyElement )
					{
						while ( reader.Read() && ( reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals("language") ) )
						{
							Holiday holiday = Holiday.Parse(reader);
							
							if ( holiday != null )
								data.Add(holiday);
						}
					}
					
					return new Language(id,data.ToArray());
				}
				
				return null;
			}
			
			public Language(string id, Holiday[] data)
			{
				this.ID = id;
				this.Data = data;
			}
		}
	}
}
