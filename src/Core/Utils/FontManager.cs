/*
 * Loads every file in a folder into its own private font collection and indexes the resulting
 * families by name, so that Resolve prefers them over installed fonts. Files that fail to load are
 * logged and skipped.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Text;
using System.IO;

namespace Fenrinix.Core.Utils
{
	public class FontManager : IEnumerable
	{
		/// <summary>
		/// Maps each family name to its family. A later file with the same family name replaces the
		/// earlier entry.
		/// </summary>
		protected Dictionary<string,FontFamily> data;
		protected List<PrivateFontCollection> cols;
		
		public FontManager()
		{
			this.data = new Dictionary<string,FontFamily>();
			this.cols = new List<PrivateFontCollection>();
		}
		
		public FontManager(string directory) : this()
		{
			try
			{
				DirectoryInfo di = new DirectoryInfo(directory);
				PrivateFontCollection col;
				
				foreach ( FileInfo fil in di.GetFiles() )
				{
					try
					{
						col = new PrivateFontCollection();
						col.AddFontFile(fil.FullName);
						cols.Add(col);
						
						foreach ( FontFamily family in col.Families )
						{
							data[family.Name] = family;
						}
					}
					catch ( DirectoryNotFoundException ) {}
					catch ( Exception e )
					{
						Log.Warning(e);
					}
				}
			}
			catch ( DirectoryNotFoundException ) {}
			catch ( Exception e )
			{
				Log.Warning(e);
			}
		}
		
		public FontFamily Resolve(string name)
		{
			FontFamily font = null;
			
			try
			{
				// Falls back to an installed family of that name. If that constructor throws, the
				// error is logged and null is returned.
				if ( !data.TryGetValue(name,out font) )
					font = new FontFamily(name);
			}
			catch ( Exception e )
			{
				Log.Error(e);
			}
			
			return font;
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return (IEnumerator)this.data.GetEnumerator();
		}
	}
}
