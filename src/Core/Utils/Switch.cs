/*
 * Picks one of several Page entries for a given position, either by a NumberEvaluator expression
 * or by cycling through them. It reads and writes itself as a switch element with an optional func
 * attribute and Page children.
 */
using System.Collections.Generic;
using System.Xml;
using System;
using Fenrinix.Core.Evaluators;

namespace Fenrinix.Core.Utils 
{

	public class Switch 
	{
		public readonly NumberEvaluator Func;
		public readonly Page[] Data;

		/// <summary>
		/// Expects the reader on a switch start tag and reads children until the matching end tag,
		/// keeping every non-null result of Page.Parse. Returns null for any other node or when no
		/// page was found.
		/// </summary>
		public static Switch Parse(XmlReader reader)
		{
			if(reader.NodeType == XmlNodeType.Element && reader.Name.Equals("switch"))
			{	
				NumberEvaluator ne = NumberEvaluator.Parse(reader.GetAttribute("func"));
				List<Page> pages = new List<Page>();
				if(!reader.IsEmptyElement)
				{
					while(reader.Read() && (reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals("switch")))
					{
						Page page = Page.Parse(reader);
						if(page != null)
						{
							pages.Add(page);
						}
					}
				}
				if(pages.Count > 0)
				{
					return new Switch(ne, pages.ToArray());
				}
			}
			return null;
		}
		
		public Switch(NumberEvaluator func, Page[] data)
		{
			Func = func;
			Data = data;
		}
		
		public Page this[int index, int count]
		{
			get
			{
				if(Data.Length > 0)
				{
					if(Func != null)
					{
						Dictionary<String, String> mappings = new Dictionary<string, string>();
						mappings["i"] = index.ToString();
						mappings["c"] = count.ToString();
						mappings["n"] = Data.Length.ToString();
						mappings["r"] = Document.Random.Next(0, Data.Length).ToString();
						// The expression gets i, c, n and r as variables, and its result is
						// rounded to the nearest index.
						index = (int)Math.Round(Func.Evaluate(count, mappings));
					}
					else index %= Data.Length;
					
					if(index >= 0 && index < Data.Length)
					{
						return Data[index];
					}
				}
				return null;
			}
		}

		public override int GetHashCode()
		{
			return Data.GetHashCode();
		}
		
		public override bool Equals(object obj)
		{
			return Equals(obj as Switch);
		}
		
		public bool Equals(Switch _switch)
		{
			if(this == _switch) return true;
			if(_switch == null) return false;
			if(!Equals(Func, _switch.Func)) return false;
			return Equals(Data, _switch.Data);
		}
		
		public void ToXml(XmlWriter writer)
		{
			writer.WriteStartElement("switch");
			if(Func != null)
			{
				writer.WriteAttributeString("func", Func.ToString());
			}
			foreach(Page page in Data)
			{
				page.ToXml(writer);
			}
			writer.WriteEndElement();
		}
	}
}
