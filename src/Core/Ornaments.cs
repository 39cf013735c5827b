/*
 * Lists ornament images found through a PhotoList and narrows them to one subfolder, called a
 * filter. Ornaments is itself the list: Invalidate clears it and refills it from Find(filter).
 * Find keeps each file whose first subfolder under a photo location equals the filter, or every
 * file when the filter is null. Setting Filter to a new value rebuilds the list and then raises
 * FilterChanged. Filters and CustomFilters supply the subfolder names to choose from.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Fenrinix.Core
{
	/// <summary>
	/// Represents an ornament available in the ornaments folder.
	/// </summary>
	public class Ornament
	{
		public readonly string Location;

		public Ornament()
		{
			Location = null;
		}

		public Ornament(string location)
		{
			Location = location;
		}

		#region Properties

		public string Name {
			// For example, C:\orn\flowers\rose.png gives rose.
			get { return Path.GetFileNameWithoutExtension(Location);  }
		}

		public bool IsResolved
		{
			get { return Utils.Resource.IsResolved(Location); }
		}

		#endregion

		#region Comparing

		public override int GetHashCode()
		{
			return Location.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return Equals((Ornament)obj);
		}

		public bool Equals(Ornament obj)
		{
			// Two ornaments are equal exactly when their location strings match, compared
			// ordinally and case-sensitively.
			if (!string.Equals(Location, obj.Location))
				return false;

			return true;
		}

		#endregion

		#region Overriden

		public override string ToString()
		{
			return Location;
		}

		#endregion
	}

	/// <summary>
	/// List of all available ornaments.
	/// </summary>
	public class Ornaments : List<Ornament>
	{
		protected string filter;

		public event EventHandler FilterChanged;

		public readonly PhotoList Photos;

		#region Construction

		/// <summary>
		/// Leaves Photos null and the list empty.
		/// </summary>
		public Ornaments()
		{
			filter = null;
		}

		public Ornaments(string location)
			: this(new string[] { location })
		{

		}

		public Ornaments(string[] locations)
		{
			filter = null;

			// Only .bmp, .gif and .png files are offered as ornaments.
			Photos = new PhotoList(locations, true, false, new List<string>(new string[] { ".bmp", ".gif", ".png" }));
			Invalidate();
		}

		public Ornaments(PhotoList photos)
		{
			filter = null;

			Photos = photos;
			Invalidate();
		}
		#endregion

		#region Properties

		public string Filter
		{
			get { return filter; }

			set
			{
				if (!string.Equals(filter, value))
				{
					filter = value;

					// The list is rebuilt before listeners are told, so handlers see the new
					// contents.
					Invalidate();
					OnFilterChanged(EventArgs.Empty);
				}
			}
		}

		public string[] Filters
		{
			get
			{
				List<string> names = new List<string>();

				try
				{
					// With a fallback set, the names come from the files' paths through GetFilter;
					// otherwise they come from the subfolders of each existing location, and
					// duplicates are dropped in both cases.
					if (Photos.Fallback != null)
					{
						foreach (string location in Photos.Files)
						{
							string filter = GetFilter(location);

							if (!names.Contains(filter))
								names.Add(filter);
						}
					}

					else
					{
						foreach (string folder in Photos.Locations)
						{
							if (Directory.Exists(folder))
							{
								DirectoryInfo directory = new DirectoryInfo(folder);

								foreach (DirectoryInfo subfolder in directory.GetDirectories())
								{
									if (!names.Contains(subfolder.Name))
										names.Add(subfolder.Name);
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					// On an error, the names gathered so far are still returned.
					Utils.Log.Error(e);
				}

				names.Sort();
				// The leading null stands for no filter, which Find treats as matching every file.
				names.Insert(0, null);

				return names.ToArray();
			}
		}

		public string[] CustomFilters
		{
			get
			{
				List<string> names = new List<string>();

				try
				{
					// Only the single Photos.Location folder is listed here, and no null entry is
					// added.
					DirectoryInfo directory = new DirectoryInfo(Photos.Location);

					foreach (DirectoryInfo subfolder in directory.GetDirectories())
					{
						names.Add(subfolder.Name);
					}
				}
				catch (Exception e)
				{
					Utils.Log.Error(e);
				}

				names.Sort();
				return names.ToArray();
			}
		}
		#endregion

		#region Methods

		public List<Ornament> Find(string filter)
		{
			List<Ornament> result = new List<Ornament>();

			foreach (string location in Photos.Files)
			{
				string locationFilter = GetFilter(location);

				if (filter == null || string.Equals(locationFilter, filter))
					result.Add(new Ornament(location));
			}

			return result;
		}

		public Photo GetPhoto(Ornament ornament)
		{
			return Photos[ornament.Location];
		}

		public void Refresh()
		{
			Photos.Clear();
			Invalidate();
		}

		#endregion

		#region Implementation

		protected void Invalidate()
		{
			Clear();

			foreach (Ornament ornament in Find(filter))
			{
				Add(ornament);
			}
		}

		protected string GetFilter(string location)
		{
			foreach (string folder in Photos.Locations)
			{
				if (location.StartsWith(folder))
				{
					// Skips the folder and its separator. For example, folder C:\orn (length 6)
					// gives position 7, so C:\orn\flowers\rose.png yields flowers.
					int position = folder.Length;

					if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
						position++;

					int next = location.IndexOf(Path.DirectorySeparatorChar, position);

					// A file lying directly in the folder has no later separator, so it gets no
					// filter from that folder.
					if (next >= 0)
						return location.Substring(position, (next - position));
				}
			}

			return null;
		}

		protected void OnFilterChanged(EventArgs e)
		{
			if (FilterChanged != null)
				FilterChanged(this, e);
		}
		#endregion
	}
}
