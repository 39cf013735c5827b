/*
 * Reads a "repeater" XML element holding pages, switches and template references plus a repeat
 * count, expands it into a flat list of pages, and writes it back as XML. Parse builds the
 * instance, and ToXml writes the parts in the same order Parse reads them. GetPages makes Count
 * passes over the parts in order: it copies each page, takes a page from each switch for that
 * pass, and adds template pages found by ID. On each pass after the first, the calendar fields on
 * the added pages have their month moved forward by the pass index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Fenrinix.Core.Utils
{
    public class Repeater
    {
        public readonly object[] Data;
        public readonly int Count;

        /// <summary>
        /// Returns null unless the reader sits on a repeater element, and a missing or non-numeric
        /// count falls back to 1.
        /// </summary>
        public static Repeater Parse(XmlReader reader)
        {
            if(reader.NodeType == XmlNodeType.Element && reader.Name.Equals("repeater"))
            {
                var data = new List<object>();
                int count;
                if(!Int32.TryParse(reader.GetAttribute("count"), out count))
                    count = 1;
                
                if(!reader.IsEmptyElement)
                {                
                    // Reads until the matching end tag, trying each node as a Page, then a Switch,
                    // then a TemplateRef; the first non-null result wins, and nodes that match
                    // none are skipped.
                    while( reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("repeater")))
                    {
                        object part = null;
                        if ((part = Page.Parse(reader)) != null ||
                            (part = Switch.Parse(reader)) != null ||
                            (part = TemplateRef.Parse(reader)) != null)
                            data.Add(part);
                    }
                }
                
                // A count of zero or less, or no recognised parts, gives null instead of an empty
                // repeater.
                return (count > 0 && data.Count > 0) ? new Repeater(data.ToArray(), count) : null;
            }
            return null;
        }
        
        public Repeater(object[] data, int count)
        {
            Data = data;
            Count = count;
        }
        
        /// <summary>
        /// For example, a count of 3 with the parts [page, switch] yields up to six pages: the page
        /// and the switch result for pass 0, then the same for pass 1 and pass 2.
        /// </summary>
        public Page[] GetPages(Dictionary<string, Template> templates)
        {
            var pages = new List<Page>();
            for(int i=0; i<Count; i++)
            {
                for(int j=0; j<Data.Length; j++)
                {
                    var part = Data[j];
                    Page[] parts = null;
                    if(part as Page != null)
                    {
                        parts = new Page[] { new Page((Page)part) };
                    }
                    else if (part as Switch != null)
                    {
                        // The switch indexer gets the pass index and the total count, and a null
                        // result adds no page for that pass.
                        var p = ((Switch)part)[i, Count];
                        if (p != null)
                            parts = new Page[] { new Page(p) };
            
                    }
                    else
                    {
                        Template t;
                        // A reference whose ID is not in templates adds nothing, and the
                        // template's own Pages array is used without copying.
                        if (part as TemplateRef != null && templates.TryGetValue(((TemplateRef)part).ID, out t))
                            parts = t.Pages;
                    }
                    
                    if (parts != null)
                    {
                        foreach (var p in parts)
                        {
                            // On pass i each calendar field's month goes up by i, so with a count
                            // of 3 the passes shift months by 0, 1 and 2.
                            if (i > 0)
                            foreach (var graphic in p.Graphics)
                                if (graphic is CalendarField)
                                    ((CalendarField)graphic).Month += i;
                
                            pages.Add(p);
                        }
                    }
                }
            }
            return pages.ToArray();
        }
        
        /// <summary>
        /// Hashes Count alone, which Equals also requires to match, so equal repeaters share a
        /// hash.
        /// </summary>
        public override int GetHashCode() { return Count.GetHashCode(); }
        public override bool Equals(object obj) { return Equals(obj as Repeater); }
        public bool Equals(Repeater repeater)
        {
            if (ReferenceEquals(this, repeater))
                return true;
            if (repeater == null)
                return false;
            if (Count != repeater.Count)
                return false;
            return Object.Equals(Data, repeater.Data);
        }
        
        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("repeater");
            writer.WriteAttributeString("count", Count.ToString());
            foreach(var part in Data)
            {
                if (part as Page != null)
                    ((Page)part).ToXml(writer);
                else if (part as Switch != null)
                    ((Switch)part).ToXml(writer);
                else if (part as TemplateRef != null)
                    ((TemplateRef)part).ToXml(writer);
            }
            writer.WriteEndElement();
        }
    }
}
