/*
 * Holds the layouts read from a "layouts" XML element, sorts them by Layout.CompareTo, and finds
 * the ones that suit a paper and page style. FromFile parses a file and keeps its path in Location
 * so that ToFile writes the list back to the same place. FindMatch returns the first match in list
 * order, and FindMatches groups matches by image rule count.
 */
namespace Fenrinix.Core
{
    using Fenrinix.Core.Utils;
    using Fenrinix.Core.Evaluators;
    using System.Collections.Generic;
    using System.Xml;

    public class Layouts : List<Layout>
    {
        /// <summary>
        /// Set by FromFile and used by ToFile as the target path; null for a list created directly.
        /// </summary>
        public string Location;

        public static Layouts FromFile(string location)
        {
            Layouts result = (Layouts)Resource.FromFile(Parse, location);
            if (result != null)
            {
                result.Location = location;
            }
            return result;
        }

        /// <summary>
        /// Each child goes through Layout.Parse, which returns null for nodes that are not layouts,
        /// so those are dropped. Sorting afterwards puts the list in CompareTo order. The version
        /// attribute written by ToXml is not read.
        /// </summary>
        public static Layouts Parse(XmlReader reader)
        {
            if ((reader.NodeType == XmlNodeType.Element) && reader.Name.Equals("layouts"))
            {
                Layouts result = new Layouts();
                while (reader.Read() && ((reader.NodeType != XmlNodeType.EndElement) || !reader.Name.Equals("layouts")))
                {
                    Layout layout = Layout.Parse(reader);
                    if (layout != null)
                    {
                        result.Add(layout);
                    }
                }
                result.Sort();
                return result;
            }
            else
            {
                return null;
            }
        }

        public Layouts()
        {
            this.Location = null;
        }

        /// <summary>
        /// On a list straight from Parse, the first hit is the lowest in CompareTo order, so among
        /// otherwise equal layouts a universal one is found first.
        /// </summary>
        public Layout FindMatch(Paper paper, PageStyle style)
        {
            foreach (Layout layout in this)
            {
                if (layout.Match(paper, style))
                {
                    return layout;
                }
            }
            return null;
        }

        /// <summary>
        /// Restricts the search to one exact image rule count.
        /// </summary>
        public Dictionary<int, List<Layout>> FindMatches(Paper paper, PageStyle style, int mid)
        {
            return FindMatches(paper, style, mid, mid);
        }

        public Dictionary<int, List<Layout>> FindMatches(Paper paper, PageStyle style, int min, int max)
        {
            return this.FindMatches(paper, style, min, max, false);
        }

        /// <summary>
        /// Keys are image rule counts within min..max inclusive, and only counts with at least one
        /// match get a key. For example, min 1 and max 3 with matching layouts of 2 and 5 image
        /// rules gives a single key, 2. With onlyUniversal set, non-universal layouts are skipped
        /// before matching.
        /// </summary>
        public Dictionary<int, List<Layout>> FindMatches(Paper paper, PageStyle style, int min, int max, bool onlyUniversal)
        {
            Dictionary<int, List<Layout>> result = new Dictionary<int, List<Layout>>();
            foreach (Layout layout in this)
            {
                if (!onlyUniversal || layout.Universal)
                {
                    if (layout.Match(paper, style))
                    {
                        int total = layout.ImageRuleCount;
                        if ((min <= total) && (total <= max))
                        {
                            List<Layout> set;
                            if (!result.TryGetValue(total, out set))
                            {
                                set = new List<Layout>();
                                result[total] = set;
                            }
                            set.Add(layout);
                        }
                    }
                }
            }
            return result;
        }

        public void ToFile()
        {
            Resource.ToFile(this.ToXml, Location);
        }

        public override string ToString()
        {
            return Resource.ToString(this.ToXml);
        }

        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartDocument();
            writer.WriteStartElement("layouts");
            writer.WriteAttributeString("version", "1.0");
            foreach (Layout layout in this)
            {
                layout.ToXml(writer);
            }
            writer.WriteEndElement();
            writer.WriteEndDocument();
        }
    }
}
