/*
 * Keeps a collection of effects that is loaded from and saved to an XML file, and shows a filtered
 * view through the list it derives from. The protected data list holds every parsed effect. The
 * inherited list starts with a null entry, followed by the effects that pass the current Filter.
 * Setting Filter rebuilds that view and then raises FilterChanged. Find and ToXml work on data, so
 * they ignore the filter.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Fenrinix.Core.Utils;

namespace Fenrinix.Core
{
	public class Effects : List<Effect>
	{
		public String Location;

		protected List<Effect> data;
		protected String filter;

		public event EventHandler FilterChanged;

		public static Effects FromFile(String location)
		{
			// Resource.FromFile reads the file through Parse. A null result means nothing usable
			// was loaded, so Location is only set when loading succeeds.
			Effects effs = (Effects) Resource.FromFile(Parse, location);
			if (effs != null)
				effs.Location = location;
			return effs;
		}
		public static Effects FromFileOrNew(String location)
		{
			Effects effs = FromFile(location);
			if (effs == null) {
				effs = new Effects();
				effs.Location = location;
			}
			return effs;
		}

		public static Effects Parse(XmlReader reader)
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("effects")) {
				Effects eff = new Effects();
				// The leading null entry matches what Invalidate builds. Because no filter is set
				// yet, an effect enters the view only if it has a Kind.
				eff.Add(null);

				if (!reader.IsEmptyElement) {
					while (reader.Read() && (reader.NodeType != XmlNodeType.EndElement ||
						!reader.Name.Equals("effects"))) {
						Effect e = Effect.Parse(reader);
						if (e != null) {
							eff.data.Add(e);

							if (!String.IsNullOrEmpty(e.Kind))
								eff.Add(e);
						}
					}
				}

				return eff;
			}
			return null;
		}

		public Effects()
		{
			Location = null;
			this.data = new List<Effect>();
			this.filter = null;
		}

		public String Filter
		{
			get { return filter; }
			set
			{
				if (!String.Equals(filter, value)) {
					filter = value;
					Invalidate();
					OnFilterChanged(EventArgs.Empty);
				}
			}
		}

		public String[] Filters
		{
			get
			{
				List<String> filters = new List<String>();

				foreach (Effect effect in this.data) {
					String filter = effect.Kind;
					if (!String.IsNullOrEmpty(filter) && !filters.Contains(filter))
						filters.Add(filter);
				}
				filters.Sort();

				// Null at index 0 stands for no filter, and the sorted kinds follow it. For
				// example, kinds B, A, B give [null, A, B].
				filters.Insert(0, null);
				return filters.ToArray();
			}
		}

		public Effect Find(String id)
		{
			foreach (Effect e in this.data){
				if (e != null && String.Equals(e.ID, id))
					return e;
			}
			return null;
		}

		public void ToXml(XmlWriter writer)
		{
			writer.WriteStartDocument();
			writer.WriteStartElement("effects");
			writer.WriteAttributeString("version", "1.0");

			foreach (Effect effect in this.data){
				if (effect != null)
					effect.ToXml(writer);
			}
			writer.WriteEndElement();
			writer.WriteEndDocument();
		}

		public void ToFile()
		{
			Resource.ToFile(ToXml, Location);
		}

		public override String ToString()
		{
			return Resource.ToString(ToXml);
		}

		protected void Invalidate()
		{
			Clear();
			Add(null);
			foreach (Effect effect in this.data){
				if ((filter == null && !String.IsNullOrEmpty(effect.Kind)) ||
					(filter != null && String.Equals(filter, effect.Kind)))
					Add(effect);
			}
		}
	
		protected void OnFilterChanged(EventArgs e)
		{
			if (FilterChanged != null)
				FilterChanged(this, e);
		}
	}
}
