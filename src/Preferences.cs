/*
 * Holds the application's settings as one shared instance. String values are read and written
 * through an indexer that pairs the user's property list with a default list. Typed properties
 * turn those strings into colors, dates, units, credentials and id lists. Larger data sets such as
 * backgrounds, fonts, layouts, products and the order are created on first access and cached in
 * fields. The nested UI class builds captioned lists for controls and rebuilds paper captions when
 * the measurement unit changes. ToFile writes the settings to disk, and Save calls it after
 * raising Saving.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Core.Evaluators;
using Fenrinix.Core.Net;
using Fenrinix.Core.Utils;
using Fenrinix.Gui.Views;

namespace Fenrinix
{
	public class Preferences
	{
		/// <summary>
		/// Created during type initialization, so the constructor reads the settings files and
		/// Site.osi once. The static members in this file reach settings through this instance.
		/// </summary>
		public static readonly Preferences Current = new Preferences();

		#region UI Data Source

		/// <summary>
		/// Static data sources for list controls: each entry pairs a caption (Key) with a value
		/// (Value).
		/// </summary>
		public class UI
		{
			/// <summary>
			/// Captions are looked up once, when UI is first initialized, so they stay in the
			/// language active at that moment.
			/// </summary>
			public static readonly ArrayList Alignments	= new ArrayList( new Duple<string,KnobStyle>[] { 
				new Duple<string,KnobStyle>(Localized.String["MinXMaxY.Info"],	KnobStyle.MinXMaxY),
				new Duple<string,KnobStyle>(Localized.String["MidXMaxY.Info"],	KnobStyle.MidXMaxY),
				new Duple<string,KnobStyle>(Localized.String["MaxXMaxY.Info"],	KnobStyle.MaxXMaxY),
				new Duple<string,KnobStyle>(Localized.String["MinXMidY.Info"],	KnobStyle.MinXMidY),
				new Duple<string,KnobStyle>(Localized.String["MaxXMidY.Info"],	KnobStyle.MaxXMidY),
				new Duple<string,KnobStyle>(Localized.String["MinXMinY.Info"],	KnobStyle.MinXMinY),
				new Duple<string,KnobStyle>(Localized.String["MidXMinY.Info"],	KnobStyle.MidXMinY),
				new Duple<string,KnobStyle>(Localized.String["MaxXMinY.Info"],	KnobStyle.MaxXMinY) }  );

			/// <summary>
			/// The static constructor adds one entry per paper with an empty caption, and
			/// Invalidate then writes the captions.
			/// </summary>
			public static readonly ArrayList Papers = new ArrayList();
			public static readonly ArrayList Posters = new ArrayList();
			/// <summary>
			/// Filled by the static constructor, but Invalidate does not touch these lists, so
			/// their captions keep their initial value.
			/// </summary>
			public static readonly ArrayList PostersPaper = new ArrayList();
			public static readonly ArrayList PostersKapa5 = new ArrayList();
			public static readonly ArrayList PostersKapa10 = new ArrayList();
			public static readonly ArrayList PostersCanvas = new ArrayList();

			/// <summary>
			/// Each entry pairs a localized language name with its two-letter code.
			/// </summary>
			public static readonly ArrayList Languages = new ArrayList( new Duple<string,string>[] {
				new Duple<string,string>(Localized.String["et.Language"], "et"),
				new Duple<string,string>(Localized.String["en.Language"], "en"),
				new Duple<string,string>(Localized.String["de.Language"], "de"),
				new Duple<string,string>(Localized.String["ru.Language"], "ru") }  );

			/// <summary>
			/// Each read builds a new brush from two shades of the inactive caption color, with 16
			/// as the checker size, so the caller owns the returned brush.
			/// </summary>
			public static Brush CreateCheckerBrush
			{
				get
				{
					Color dark		= SystemColors.GradientInactiveCaption;
					Color bright	= ControlPaint.LightLight(SystemColors.GradientInactiveCaption);
					return Device.CreateCheckerBrush(dark, bright, 16);
				}
			}

			/// <summary>
			/// Built once, on first read. It holds the fixed common families that exist on the
			/// system, then FontManager families not yet present, sorted by name. Later reads
			/// return the same list, so fonts that reach the manager afterwards do not appear.
			/// </summary>
			public static ArrayList FontFamilies
			{
				get
				{
					if(FONT_FAMILIES == null)
					{
						FONT_FAMILIES = new ArrayList();
						FontFamilyInsert("Arial");
						FontFamilyInsert("Comic Sans MS");
						FontFamilyInsert("Courier");
						FontFamilyInsert("Helvetica");
						FontFamilyInsert("Impact");
						FontFamilyInsert("Georgia");
						FontFamilyInsert("Times New Roman");
						FontFamilyInsert("Verdana");

						// Reading FontManager creates the manager on first use and assigns it to
						// GraphicFont.Manager.
						foreach(KeyValuePair<string,FontFamily> pair in (IEnumerable) Preferences.Current.FontManager)
						{
							if(!FontFamilyContains(pair.Key))
								FONT_FAMILIES.Add(new DictionaryEntry(pair.Key, pair.Value));
						}

						FONT_FAMILIES.Sort(new FontFamilyComparer());
					}
					return FONT_FAMILIES;
				}
			}

			/// <summary>
			/// Uses the unit's significant fraction as the rounding step.
			/// </summary>
			public static float ConvertLength(float value, Length.Units unit)
			{ return ConvertLength(value, unit, Length.GetSignificantFraction(unit)); }
			/// <summary>
			/// Converts points to unit, rounded to steps of 1/fract. The value is scaled by fract
			/// before conversion, rounded to a whole number, then divided back. Example with fract
			/// 10: if value * 10 converts to 29.7, it rounds to 30 and returns 3.0. A fract of 0
			/// returns 0 instead of dividing by zero.
			/// </summary>
			public static float ConvertLength(float value, Length.Units unit, int fract)
			{
				if(fract == 0) return 0;
				return (float) Math.Round(Length.Convert(value * fract, Length.Units.Points, unit)) / fract;
			}

			/// <summary>
			/// Same rounding as ConvertLength, tagged with the unit.
			/// </summary>
			public static Length ConvertToLength(float value, Length.Units unit)
			{ return new Length(ConvertLength(value, unit, Length.GetSignificantFraction(unit)), unit); }

			/// <summary>
			/// Caption is the localized cover name, " - ", then the paper name with its rounded
			/// size in the current unit. When the paper has no localized name, the size stands
			/// alone, as in "21 x 29.7" plus the unit abbreviation.
			/// </summary>
			public static string FindTitle(Paper paper, DocumentCover cover)
			{
				Length.Units unit	= Preferences.Current.MeasurementUnits;
				string unitStr		= Localized.String[Length.GetAbbreviation(unit) + ".Unit"];
				int frac			= Length.GetSignificantFraction(unit);

				string record		= Localized.String[paper.Code + ".Paper"].Trim();
				record				= String.Format((record.Length > 0) ? "{0} ({1} x {2} {3})" : "{0}{1} x {2} {3}",  
					record, ConvertLength(paper.Width, unit, frac), ConvertLength(paper.Height, unit, frac), unitStr);
				return String.Format("{0} - {1}", Localized.String[cover.ToString() + ".Cover"], record);
			}

			/// <summary>
			/// Rewrites each caption in Papers and Posters for the current measurement unit. The
			/// static constructor calls it once, and the MeasurementUnits setter calls it on every
			/// change.
			/// </summary>
			public static void Invalidate()
			{
				Length.Units unit	= Preferences.Current.MeasurementUnits;
				string unitStr		= Localized.String[Length.GetAbbreviation(unit) + ".Unit"];
				int frac			= Length.GetSignificantFraction(unit);

				foreach(Duple<string,Paper> item in Papers)
				{
					// A null Code gives an empty name, which selects the format that starts with
					// the size.
					string record = (item.Value.Code != null) ? Localized.String[item.Value.Code + ".Paper"].Trim() : "";
					string info = "";
					// A paper that is neither landscape nor portrait is captioned as square.
					if(item.Value.IsLandscape)
						info = Localized.String["Landscape.Info"];
					else if(item.Value.IsPortrait)
						info = Localized.String["Portrait.Info"];
					else
						info = Localized.String["Square.Info"];

					// Only the format for unnamed papers contains {4}, so named papers show no
					// orientation text.
					item.Key = String.Format((record.Length > 0) ? "{0} ({1} x {2} {3})" : "{0}{1} x {2} {3}, {4}",  record,
						ConvertLength(item.Value.Width, unit, frac), ConvertLength(item.Value.Height, unit, frac), unitStr, info);
				}

				// Same captioning as for Papers.
				foreach(Duple<string,Paper> item in Posters)
				{
					string record = (item.Value.Code != null) ? Localized.String[item.Value.Code + ".Paper"].Trim() : "";
					string info = "";
					if(item.Value.IsLandscape)
						info = Localized.String["Landscape.Info"];
					else if(item.Value.IsPortrait)
						info = Localized.String["Portrait.Info"];
					else
						info = Localized.String["Square.Info"];

					item.Key = String.Format((record.Length > 0) ? "{0} ({1} x {2} {3})" : "{0}{1} x {2} {3}, {4}",  record,
						ConvertLength(item.Value.Width, unit, frac), ConvertLength(item.Value.Height, unit, frac), unitStr, info);
				}
			}

			/// <summary>
			/// Null until FontFamilies first builds it. Each entry is a DictionaryEntry keyed by
			/// family name, with the FontFamily as its value.
			/// </summary>
			protected static ArrayList FONT_FAMILIES = null;

			/// <summary>
			/// The FontFamily constructor throws for a family that is not installed; the name is
			/// then logged and skipped.
			/// </summary>
			private static void FontFamilyInsert(string name)
			{
				try
				{
					FontFamilyInsert(new FontFamily(name));
				}
				catch(Exception ex)
				{
					Log.Warning(ex);
				}
			}

			/// <summary>
			/// Linear search with case-sensitive ordinal comparison of the name keys.
			/// </summary>
			private static bool FontFamilyContains(string key)
			{
				foreach(DictionaryEntry entry in FONT_FAMILIES)
					if(String.Equals((string) entry.Key, key))
						return true;
				return false;
			}

			private static void FontFamilyInsert(FontFamily fontFamily)
			{
				if(!FontFamilyContains(fontFamily.Name))
					FONT_FAMILIES.Add(new DictionaryEntry(fontFamily.Name, fontFamily));
			}
		
			/// <summary>
			/// Sorts entries by name key using string.CompareTo, which compares by the current
			/// culture.
			/// </summary>
			private class FontFamilyComparer : IComparer
			{
				public int Compare(object a, object b)
				{
					DictionaryEntry entryA = (DictionaryEntry) a;
					DictionaryEntry entryB = (DictionaryEntry) b;
					return ((string) entryA.Key).CompareTo((string) entryB.Key);
				}
			}

			/// <summary>
			/// Wraps each paper list into caption/paper pairs, then calls Invalidate. Invalidate
			/// reads Preferences.Current.MeasurementUnits, so Preferences must already be
			/// constructible when UI is first touched.
			/// </summary>
			static UI()
			{
				foreach(Paper paper in Paper.List) Papers.Add(new Duple<string,Paper>("", paper));
				foreach(Paper paper in Paper.Posters) Posters.Add(new Duple<string, Paper>("", paper));

				foreach(Paper paper in Paper.PostersPaper) PostersPaper.Add(new Duple<string, Paper>("", paper));
				foreach(Paper paper in Paper.PostersKapa5) PostersKapa5.Add(new Duple<string, Paper>("", paper));
				foreach(Paper paper in Paper.PostersKapa10) PostersKapa10.Add(new Duple<string, Paper>("", paper));
				foreach(Paper paper in Paper.PostersCanvas) PostersCanvas.Add(new Duple<string, Paper>("", paper));

				Invalidate();
			}
		}

		#endregion UI Data Source

		/// <summary>
		/// Raised by Save before the settings file is written.
		/// </summary>
		public event PreferencesEventHandler Saving;
		/// <summary>
		/// Raised after the new unit is stored and the UI captions are rebuilt.
		/// </summary>
		public event PreferencesEventHandler MeasurementUnitsChanged;
		/// <summary>
		/// Raised by the Products setter after the new list has been saved.
		/// </summary>
		public event PreferencesEventHandler ProductsChanged;
		/// <summary>
		/// Raised by AddToRecents after the stored string has been updated.
		/// </summary>
		public event PreferencesEventHandler RecentsChanged;

		/// <summary>
		/// Each read extracts a new icon from the executable; returns null, after logging, if
		/// extraction fails.
		/// </summary>
		public static Icon Icon
		{
			get
			{
				Icon icon = null;
				try
				{
					icon = Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);
				}
				catch(Exception ex) { Log.Error(ex); }
				return icon;
			}
		}

		#region Platform data

		/// <summary>
		/// Directory of the executing assembly with a trailing separator, so callers can append
		/// file names by plain concatenation.
		/// </summary>
		public static string AppFolder
		{ get { return System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + System.IO.Path.DirectorySeparatorChar; } }
		public static string AssetsFolder
		{ get { return Preferences.AppFolder; } }
		public static string AppDataFolder
		{ get { return Preferences.Folder; } }
		/// <summary>
		/// Per-user local application data folder plus the product name, with a trailing separator.
		/// Settings.xml, Order.xml, Products.xml and Upload live here; this getter does not create
		/// the folder.
		/// </summary>
		public static string Folder
		{ get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + System.IO.Path.DirectorySeparatorChar + Application.ProductName + System.IO.Path.DirectorySeparatorChar; } }
		/// <summary>
		/// File holding the user's settings, loaded by the constructor.
		/// </summary>
		public static string Location
		{ get { return Preferences.Folder + "Settings.xml"; } }

		/// <summary>
		/// Fixed styling for highlighted text; these values are not read from settings.
		/// </summary>
		public static Color ImportantBackground
		{ get { return Color.Yellow; } }
		public static Color ImportantColor
		{ get { return Color.Black; } }
		public static float ImportantSize
		{ get { return 12f; } }

		#endregion Platform data

        #region Locations

		/// <summary>
		/// Data file paths. Values that start with '@' are handed unchanged to the FromFile
		/// loaders.
		/// </summary>
		public class Locations
		{
			public static string Backgrounds
			{ get { return Preferences.AppFolder + "Backgrounds"; } }

			/// <summary>
			/// Backgrounds subfolder under the user's My Pictures folder; the Backgrounds property
			/// merges it with the bundled folder.
			/// </summary>
			public static string UserBackgrounds
			{ get { return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures), "Evleno" + System.IO.Path.DirectorySeparatorChar + "Backgrounds"); } }

			/// <summary>
			/// Each read returns a new FtpInfo describing a fixed remote folder.
			/// </summary>
			public static FtpInfo RemoteBackgrounds
			{ get { return new FtpInfo("ftp.photobooks.example", "/Outgoing/Backgrounds", "<ftp-user>", "<ftp-password>"); } }

			public static string CalendarLocales	
			{ get { return "@Calendar.Locales"; } }

			public static string Effects
			{
				get
				{
					string str = Preferences.Current["Global.Effects.Path"];
					return (str == null || str.Length == 0) ? "@Effects" : Path.Combine(Preferences.Folder, str);
				}
			}

			public static string Fonts
			{ get { return Preferences.AppFolder + "Fonts"; } }

			public static string Holidays
			{ get { return "@Holidays"; } }

			public static string Phones
			{ get { return "@Phones"; } }

			/// <summary>
			/// Same rule as Effects, using the layouts path setting.
			/// </summary>
			public static string Layouts
			{
				get
				{
					string str = Preferences.Current["Global.Layouts.Path"];
					return (str == null || str.Length == 0) ? "@Layouts" : Path.Combine(Preferences.Folder, str);
				}
			}

			public static string Order
			{ get { return Preferences.Folder + "Order.xml"; } }

			public static string Ornaments
			{ get { return Preferences.AppFolder + "Ornaments"; } }

			/// <summary>
			/// Ornaments subfolder under My Pictures, merged with the bundled folder by the
			/// Ornaments property.
			/// </summary>
			public static string UserOrnaments
			{ get { return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures), "Evleno" + System.IO.Path.DirectorySeparatorChar + "Ornaments"); } }

			public static FtpInfo RemoteOrnaments
			{ get { return new FtpInfo("ftp.photobooks.example", "/Outgoing/Ornaments", "<ftp-user>", "<ftp-password>"); } }
			
			public static string Products
			{ get { return Preferences.Folder + "Products.xml"; } }

			public static string Settings
			{ get { return "@Settings"; } }

			public static string Templates
			{ get { return "@Templates"; } }

			/// <summary>
			/// System temporary folder, with a trailing separator.
			/// </summary>
			public static string Temporary
			{ get { return System.IO.Path.GetTempPath(); } }

			/// <summary>
			/// LocationFromID appends an id and ".orz" to this folder.
			/// </summary>
			public static string Upload
			{ get { return Folder + "Upload" + System.IO.Path.DirectorySeparatorChar; } }
		}

		/// <summary>
		/// Setting names for the indexer. The properties below repeat these strings as literals, so
		/// renaming a constant here does not change what they read.
		/// </summary>
		public class Keys
		{
			public const string AutoUpdateFrequency	= "Global.AutoUpdate.Frequency";
			public const string Effects				= "Global.Effects.Path";
			public const string FirstLaunch			= "Global.FirstLaunch";
			public const string FtpServiceURL		= "Global.FtpService.URL";
			public const string FtpServiceUsername	= "Global.FtpService.User";
			public const string FtpServicePassword	= "Global.FtpService.Pass";
			public const string GridColor			= "Global.Grid.Color";
			public const string GridInFront			= "Global.Grid.InFront";
			public const string GridSize			= "Global.Grid.Size";
			public const string ImageExtensions		= "Global.Image.Extensions";
			public const string ImageLibrary		= "Global.Image.Library";
			public const string LastUpdate			= "Global.Update.LastDate";
			public const string Ornaments			= "Global.Ornaments.Path";
			public const string PrevVersion			= "Global.Update.PrevVersion";
			public const string Layouts				= "Global.Layouts.Path";
			public const string WebServiceUsername	= "Global.WebService.User";
			public const string WebServicePassword	= "Global.WebService.Pass";
			public const string WebServicePhone		= "Global.WebService.Phone";
			public const string WebServiceEncryption = "Global.WebService.Encryption";
			public const string WebServiceURL		= "Global.WebService.URL";
			public const string WebUploads			= "Global.WebUploads";

			public const string UICulture			= "Global.UI.Culture";
			public const string MeasurementUnits	= "Global.UI.MeasurementUnits";

			public const string HotFix_0_91        = "Global.HotFix.0.91";

            //user working set
            public const string Recents             = "Global.Recents";

		}

		#endregion Locations

		/// <summary>
		/// Bit flags naming the cached data sets, tested by IsLoaded. All is (1 &lt;&lt; 8) - 1 =
		/// 255, which covers all eight single bits.
		/// </summary>
		[Flags] public enum Properties
		{
			None		= 0,
			Backgrounds	= 1 << 0,
			Effects		= 1 << 1,
			Fonts		= 1 << 2,
			Layouts		= 1 << 3,
			Order		= 1 << 4,
			Products	= 1 << 5,
			Policy		= 1 << 6,
			Templates	= 1 << 7,

			/// <summary>
			/// Data sets the editor works with; ShoppingCart below covers order and products.
			/// </summary>
			Editor		= (Backgrounds | Effects | Fonts | Layouts | Products),
			ShoppingCart= (Order | Products), 
			All			= (1 << 8) - 1
		}

		/// <summary>
		/// Cached data sets: null until their getters load them.
		/// </summary>
		protected Backgrounds			backgrounds;
		protected Effects				effects;
		protected Holidays				holidays;
		protected FontManager			fontManager;
		protected Layouts				layouts;
		protected PhotoLibrary			photoLibrary;
		protected Order					order;
		protected Ornaments				ornaments;
		protected WebPolicy				policy;
		protected WebProducts			products;
		/// <summary>
		/// Credentials held only in memory. SCredentials falls back to them, and the WebCredential
		/// setter clears them on any change.
		/// </summary>
		protected WebCredential			pCredentials;
		protected DocumentList			templates;
		/// <summary>
		/// User settings, read and written by the indexer together with defaultSettings, the
		/// bundled defaults.
		/// </summary>
		protected PropertyList			currentSettings;
		protected PropertyList			defaultSettings;
		/// <summary>
		/// Parsed from settings in the constructor; the setter keeps the field and the stored
		/// abbreviation in step.
		/// </summary>
		protected Length.Units			measurementUnits;
		protected CSVList				phones;
        /// <summary>
        /// Recent file paths, newest first, loaded from the '\r'-separated setting.
        /// </summary>
        protected List<string>          recents;

		/// <summary>
		/// Grid values mirror their settings; each setter writes the text form back through the
		/// indexer.
		/// </summary>
		protected Color gridColor;
		protected bool gridInFront;
		protected float gridSize;

		/// <summary>
		/// Lower-cased contents of Site.osi in the app folder, or null when the file is missing or
		/// blank. It selects the site-specific products files and is passed to WebService.
		/// </summary>
		protected string site;

		/// <summary>
		/// Writes the setting only when the color changes, and only in memory until ToFile.
		/// </summary>
		public Color GridColor
		{
			get { return gridColor; }
			set
			{
				if (!Equals(gridColor, value))
				{
					gridColor = value;
					this["Global.Grid.Color"] = ColorEvaluator.ToString(value);
				}
			}
		}

		public bool GridInFront
		{
			get { return gridInFront; }
			set
			{
				if (gridInFront != value)
				{
					gridInFront = value;
					this["Global.Grid.InFront"] = value.ToString();
				}
			}
		}

		public float GridSize
		{
			get { return gridSize; }
			set
			{
				if (gridSize != value)
				{
					gridSize = value;
					this["Global.Grid.Size"] = Converter.ToString(value);
				}
			}
		}

		/// <summary>
		/// Reads false when the setting is missing or is not a boolean.
		/// </summary>
		public bool HotFix_0_91
		{
			get {
				bool result;
				if (bool.TryParse(this["Global.HotFix.0.91"], out result))
					return result;
				return false;
			}
			set { this["Global.HotFix.0.91"] = value.ToString(); }
		}



        /// <summary>
        /// Two-letter code of the current region in lower case; returns "ee" if the lookup throws.
        /// </summary>
        public static string Country
		{
			get
			{
				string country = null;
				try
				{ country = RegionInfo.CurrentRegion.TwoLetterISORegionName.ToLower(); }
				catch(Exception ex) { Log.Error(ex); }
				return (country == null) ? "ee" : country;
            }
        }

		/// <summary>
		/// Reads the setting named by local as a long. Returns 0 when the value is missing or
		/// unparsable, because TryParse leaves 0 on failure.
		/// </summary>
		public static long GetPV(string local)
		{
			long version = 0;
			long.TryParse(Preferences.Current[local], out version);
			return version;
		}

		/// <summary>
		/// Changes memory only; SyncPV writes the settings file.
		/// </summary>
		public static void SetPV(string local, long version)
		{ Preferences.Current[local] = version.ToString(); }

		public static void SyncPV()
		{ Current.ToFile(); }

		/// <summary>
		/// Upload path for an order: the Upload folder, the id, then ".orz".
		/// </summary>
		public static string LocationFromID(string id)
		{ return Locations.Upload + id + ".orz"; }

		public static bool DeleteOrder(string id)
		{ return DeleteOrder(id, LocationFromID(id)); }

		/// <summary>
		/// Removes every copy of id from WebUploads, deletes the file if it exists, and writes the
		/// settings. Always returns true; a failed delete is only logged.
		/// </summary>
		public static bool DeleteOrder(string id, string location)
		{
			string[] webUploads = Current.WebUploads;
			if(webUploads != null)
			{
				List<string> webList = new List<string>();
				foreach(string wid in webUploads)
					if(!String.Equals(wid, id))
						webList.Add(wid);
				// An empty result makes the WebUploads setter remove the key.
				Current.WebUploads = webList.ToArray();
			}

			try
			{
				if(File.Exists(location))
					File.Delete(location);
			}
			catch(Exception ex) { Log.Error(ex); }

			// Written even when nothing changed, so the removal reaches disk at once.
			Current.ToFile();
			return true;
		}

		/// <summary>
		/// True when the settings file was new at load, in which case the constructor records
		/// FirstLaunch.
		/// </summary>
		public bool IsFirstLauch
		{
			get { return currentSettings.IsNew; }
		}

		/// <summary>
		/// Stored as ticks and read back as UTC; a missing or bad value gives DateTime.MinValue.
		/// The setter stores value.Ticks without converting, so the value passed in should be UTC.
		/// </summary>
		public DateTime FirstLaunch
		{
			get
			{
				string tickString = this["Global.FirstLaunch"];
				long ticks;
				if(!long.TryParse(tickString, out ticks))
					return DateTime.MinValue;
				return new DateTime(ticks, DateTimeKind.Utc);
			}
			set { this["Global.FirstLaunch"] = value.Ticks.ToString(); }
		}

		/// <summary>
		/// Defaults to EveryDay when the setting is missing. An unparsable value is logged and also
		/// yields EveryDay. Enum.Parse accepts numeric strings too.
		/// </summary>
		public AutoUpdateFrequency AutoUpdateFrequency
		{
			get
			{
				AutoUpdateFrequency frequency = AutoUpdateFrequency.EveryDay;
				string frequencyString = this["Global.AutoUpdate.Frequency"];
				if(frequencyString != null)
				{
					try
					{ frequency = (AutoUpdateFrequency) Enum.Parse(typeof(AutoUpdateFrequency), frequencyString); }
					catch(Exception ex) { Log.Error(ex); }
				}
				return frequency;
			}
			set
			{
				// Compares with the parsed value, so assigning the current default writes nothing.
				if(AutoUpdateFrequency != value)
					this["Global.AutoUpdate.Frequency"] = value.ToString();
			}
		}

		/// <summary>
		/// Combines the bundled and user folders; built on first read and cached.
		/// </summary>
		public Backgrounds Backgrounds
		{
			get
			{
				if(backgrounds == null)
					backgrounds = new Backgrounds(new string[] { Locations.Backgrounds, Locations.UserBackgrounds });
				return backgrounds;
			}
		}

		/// <summary>
		/// The first read creates the manager from the Fonts folder and installs it as
		/// GraphicFont.Manager.
		/// </summary>
		public FontManager FontManager
		{
			get
			{
				if(fontManager == null)
				{
					fontManager = new FontManager(Locations.Fonts);
					GraphicFont.Manager = fontManager;
				}
				return fontManager;
			}
		}

		/// <summary>
		/// Loaded or created on first read, then cached.
		/// </summary>
		public Holidays Holidays
		{
			get
			{ return (holidays == null) ? (holidays = Holidays.FromFileOrNew(Locations.Holidays)) : holidays; }
		}

		public Ornaments Ornaments
		{
			get
			{
				if(ornaments == null)
					ornaments = new Ornaments(new string[] { Locations.Ornaments, Locations.UserOrnaments });
				return ornaments;
			}
		}

		/// <summary>
		/// Caches the result of CSVList.FromFile; a null result is retried on the next read.
		/// </summary>
		public CSVList Phones
		{ get { return (phones == null) ? phones = CSVList.FromFile(Locations.Phones) : phones; } }

		/// <summary>
		/// Built once from the "Certificate" entry of the embedded "Bin" resource set, then
		/// activated. 'as byte[]' yields null if that entry is not a byte array. The resource
		/// manager is released after use.
		/// </summary>
		public WebPolicy Policy
		{
			get
			{
				if(policy == null)
				{
					ResourceManager resources = new System.Resources.ResourceManager("Fenrinix.Resources.Bin", Assembly.GetExecutingAssembly());
					policy = new WebPolicy(resources.GetObject("Certificate") as byte[]);
					policy.Activate();
					resources.ReleaseAllResources();
				}
				return policy;
			}
		}

		/// <summary>
		/// Goes through Current rather than this instance.
		/// </summary>
		public string Culture
		{
			get { return Current["Global.UI.Culture"]; }
			set { Current["Global.UI.Culture"] = value; }
		}

		public Effects Effects
		{
			get
			{ return (effects == null) ? effects = Effects.FromFileOrNew(Locations.Effects) : effects; }
		}

		/// <summary>
		/// Built from the FTP service URL setting. A missing or malformed URL makes the Uri
		/// constructor throw, so the result is null after logging. Uri.Port gives 21 for an ftp URL
		/// with no port.
		/// </summary>
		public FtpInfo FtpInfo
		{
			get 
			{
				FtpInfo info = null;
				try
				{
					Uri uri = new Uri(this["Global.FtpService.URL"]);
					info = new FtpInfo(uri.Host, uri.PathAndQuery,
					   this["Global.FtpService.User"], this["Global.FtpService.Pass"], uri.Port, true);
				}
				catch(Exception ex) { Log.Error(ex); }
				return info;
			}
		}

		/// <summary>
		/// Falls back to an empty Layouts when loading fails, so this getter never returns null.
		/// </summary>
		public Layouts Layouts
		{
			get
			{
                if (layouts == null)
                {
                    layouts = Layouts.FromFile(Locations.Layouts);

                    if (layouts == null)
                        layouts = new Layouts();
                }

                return layouts;
			}
		}

		/// <summary>
		/// Stored as ticks and read back as UTC; a missing or bad value gives DateTime.MinValue.
		/// </summary>
		public DateTime LastUpdate
		{
			get
			{
				string tickString = this["Global.Update.LastDate"];
				long ticks;
				if(!long.TryParse(tickString, out ticks))
					return DateTime.MinValue;
				return new DateTime(ticks, DateTimeKind.Utc);
			}
			set { this["Global.Update.LastDate"] = value.Ticks.ToString(); }
		}

		public WebVersion PrevVersion
		{
			get
			{
				WebVersion version;
				WebVersion.TryParse(this["Global.Update.PrevVersion"], out version);
				return version;
			}
			set { this["Global.Update.PrevVersion"] = value.ToString(); }
		}

		/// <summary>
		/// Order of steps: the field, then the stored abbreviation, then UI.Invalidate, then the
		/// event, so handlers already see the rebuilt captions.
		/// </summary>
		public Length.Units MeasurementUnits
		{
			get { return measurementUnits; }
			set
			{
				if(measurementUnits != value)
				{
					measurementUnits = value;
					this["Global.UI.MeasurementUnits"] = Length.GetAbbreviation(measurementUnits);

					UI.Invalidate();
					OnMeasurementUnitsChanged();
				}
			}
		}

		/// <summary>
		/// Opens the stored library path and subscribes to changes, so a new location is written
		/// back to the setting.
		/// </summary>
		public PhotoLibrary PhotoLibrary
		{
			get
			{
                if (photoLibrary == null)
                {
                    photoLibrary = new PhotoLibrary(this["Global.Image.Library"]);
                    photoLibrary.Changed += new FolderViewDataSourceEventHandler(OnPhotoLibraryChanged);
                }

                return photoLibrary;
			}
		}

		/// <summary>
		/// Loaded once. Each later Invalidated event with non-null args saves the order file.
		/// </summary>
		public Order Order
		{
			get
			{
                if (order == null)
                {
                    order = Order.FromFileOrNew(Locations.Order);
                    order.Invalidated += new EventHandler(OnOrderInvalidated);
                }

                return order;
			}
		}

		/// <summary>
		/// Tries the user file first: Products.xml plus ".site", such as Products.xml.abc for site
		/// "abc". It is kept if it loads and is not older than WebVersion.Current.
		/// </summary>
		public WebProducts Products
		{
			get
			{
				if(products == null)
				{
					string siteExt = (site != null) ? "." + site : "";
					products = WebProducts.FromFile(Locations.Products + siteExt);
					if(products == null || products.Version < WebVersion.Current)
					{
						// With a site, the site-specific bundle replaces the loaded file; the
						// generic "@Products" bundle is used if the result is still null.
						if(siteExt.Length > 0)
							products = WebProducts.FromFile("@Products" + siteExt);
						if(products == null)
							products = WebProducts.FromFileOrNew("@Products");
					}
				}
				return products;
			}
			// Saves the new list to the site-specific user file and raises ProductsChanged. Null
			// clears the cache without writing, so the next read loads again.
			set
			{
				if(!Equals(products, value))
				{
					string siteExt = (site != null) ? "." + site : "";
					products = value;
					if(products != null) products.ToFile(Locations.Products + siteExt);
					OnProductsChanged();
				}
			}
		}

		public DocumentList Templates
		{
			get 
			{ return (templates == null) ? (templates = DocumentList.FromFileOrNew(Locations.Templates)) : templates; }
		}

		public string Site
		{
			get { return site; }
		}

		/// <summary>
		/// Credentials stored in settings take precedence; the in-memory pCredentials are used only
		/// when none are stored or they fail to parse.
		/// </summary>
		public WebCredential SCredentials
		{
			get
			{
				WebCredential credential = WebCredential;
				return (credential == null) ? pCredentials : credential;
			}
		}

		public WebCredential PCredentials
		{
			get { return pCredentials; }
			set { pCredentials = value; }
		}

		/// <summary>
		/// Built on each read from four settings. User, password and encryption must all be
		/// present, and phone is true only for the exact string "true". A bad encryption name is
		/// logged and gives null.
		/// </summary>
		public WebCredential WebCredential
		{
			get
			{
				string user			= this["Global.WebService.User"];
				string pass			= this["Global.WebService.Pass"];
				string phone		= this["Global.WebService.Phone"];
				string encryption	= this["Global.WebService.Encryption"];

				WebCredential cred = null;
				if(user != null && pass != null && encryption != null)
				{
					try
					{ cred = new WebCredential(user, pass, phone == "true", (WebCredential.Encryptions) Enum.Parse(typeof(WebCredential.Encryptions), encryption)); }
					catch(Exception ex) { Log.Error(ex); }
				}
				return cred;
			}
			// Compares against the credential parsed from settings. Any change clears
			// pCredentials, then writes all four keys, or sets them to null.
			set
			{
				if(!Equals(WebCredential, value))
				{
					pCredentials = null;
					if(value != null)
					{
						this["Global.WebService.User"]		= value.Username;
						this["Global.WebService.Pass"]		= value.Password;
						this["Global.WebService.Phone"]		= (value.Phone) ? "true" : "false";
						this["Global.WebService.Encryption"]= value.Encryption.ToString();
					}
					else
					{
						this["Global.WebService.User"]		= null;
						this["Global.WebService.Pass"]		= null;
						this["Global.WebService.Phone"]		= null;
						this["Global.WebService.Encryption"]= null;
					}
				}
			}
		}

		/// <summary>
		/// Returns, as a new array, only the stored paths that still exist on disk. An exception
		/// during the scan ends it and returns what was collected so far.
		/// </summary>
		public string[] Recents
		{
			get
            {
                List<string> temp = new List<string>();

                try
                {
                    foreach (string s in recents)
                    {
                        if (File.Exists(s))
                            temp.Add(s);
                    }
                }
                catch (Exception)
                { }

                return temp.ToArray();
			}
		}
		/// <summary>
		/// Puts recent first, then up to three older entries that differ from it. Example: old
		/// [a,b,c,d] and recent c give [c,a,b], stored as "c\ra\rb". Old entries come from Recents,
		/// so paths that no longer exist are dropped.
		/// </summary>
		public void AddToRecents(string recent)
		{
		    string[] old = Recents;
            string joined = recent ?? "";
            recents.Clear();
            recents.Add(recent);
            // count is min(3, old.Length), which caps the list at four paths.
            for (int i = 0, count = old.Length > 2 ? 3 : old.Length; i < count; i++)
                if (!old[i].Equals(recent))
                {
                    recents.Add(old[i]);
                    // Adds '\r' only between entries; with a null or empty recent, the first kept
                    // old path starts the string.
                    if (joined.Length > 0)
                        joined += '\r';
                    joined += old[i];
                }
            this["Global.Recents"] = joined;
            if(RecentsChanged != null) RecentsChanged.Invoke(this); 
		}

		/// <summary>
		/// Each id is stored through Converter.EncodeBase16String, joined by ';'. The getter splits
		/// on ';' and decodes each part, and returns null when the key is absent.
		/// </summary>
		public string[] WebUploads
		{
			get
			{
				string id = this["Global.WebUploads"];
				if(id != null)
				{
					string[] ids = id.Split(';');
					for(int i = 0; i < ids.Length; i++)
						ids[i] = Converter.DecodeBase16String(ids[i]);
					return ids;
				}
				return null;
			}
			set
			{
				// A null or empty array removes the key rather than storing an empty string.
				if(value != null && value.Length > 0)
				{
					string id = "";
					foreach(string wid in value)
					{
						if(id.Length > 0) id += ";";
						id += Converter.EncodeBase16String(wid);
					}
					this["Global.WebUploads"] = id;
				}
				else
					this["Global.WebUploads"] = null;
			}
		}

		/// <summary>
		/// Loads and activates Policy first if it is not cached yet. Each read then returns a new
		/// WebService built from the service URL setting, the current UI culture name and site.
		/// </summary>
		public WebService WebService
		{
			get
			{
				if(policy == null)
				{
					object store = Policy;
					if(store != null)
						Log.Debug("Loaded web policy");
				}
				return new WebService(this["Global.WebService.URL"], Localized.Culture.Name, site);
			}
		}

		/// <summary>
		/// Every setting access passes through here, pairing the user list with the default list.
		/// Writes change memory only until ToFile.
		/// </summary>
		public string this[string key]
		{
			get { return currentSettings[key, defaultSettings]; }
			set { currentSettings[key, defaultSettings] = value; }
		}

		public PropertyList DefaultProperties
		{ get { return defaultSettings; } }

		#region Constructor

		/// <summary>
		/// Both property lists are loaded first, because every typed value read below goes through
		/// the indexer.
		/// </summary>
		public Preferences()
		{
			currentSettings		= PropertyList.FromFileOrNew(Location);
			defaultSettings		= PropertyList.FromFileOrNew(Locations.Settings);

			backgrounds			= null;
			effects				= null;
			fontManager			= null;
			holidays			= null;
			layouts				= null;
			measurementUnits	= Length.Units.Centimeters;
			order				= null;
			ornaments			= null;
			photoLibrary		= null;
			products			= null;
			policy				= null;
			pCredentials			= null;
            templates           = null;
			phones				= null;

            recents             = new List<string>();
            gridColor           = ColorEvaluator.ParseColor(this["Global.Grid.Color"], Color.LightGray);
            // Defaults to 1 cm when the setting is missing.
            gridSize            = Converter.ToFloat(this["Global.Grid.Size"], Length.CM(1));

			site				= null;

            string sRecents     = this["Global.Recents"];
            if (!String.IsNullOrEmpty(sRecents))
            {
                // Splits on '\r', matching the separator AddToRecents writes.
                string[] asRecent = sRecents.Split('\r');
                foreach (string s in asRecent)
                    recents.Add(s);
            }


            try
			{
                // A missing Site.osi is normal and ignored; other read errors are logged and leave
                // site null.
                StreamReader sr = new StreamReader(AppFolder + "Site.osi");
                site = sr.ReadToEnd().Trim().ToLower();
                if (site.Length == 0)
                    site = null;
                sr.Close();
			}
			catch(FileNotFoundException)
			{}
			catch(Exception ex)
			{
				Log.Warning(ex);
			}

			if(!bool.TryParse(this["Global.Grid.InFront"], out gridInFront))
				gridInFront = false;

			// Passes in, by ref, the Centimeters value set above.
			Length.TryParse(this["Global.UI.MeasurementUnits"], ref measurementUnits);

			// Only in memory here; it reaches disk with the next ToFile.
			if(IsFirstLauch) FirstLaunch = DateTime.UtcNow;
		}

		#endregion Constructor

		/// <summary>
		/// Raises Saving first so handlers can push their state into settings before the file is
		/// written.
		/// </summary>
		public void Save()
		{
			OnSaving();
			ToFile();
		}

		public void ToFile()
		{
			currentSettings.ToFile();
		}

		#region Private Methods

		/// <summary>
		/// True when every requested set that has a check here is loaded. The Fonts and Policy bits
		/// are never tested, so IsLoaded(None) is true.
		/// </summary>
		public bool IsLoaded(Properties properties)
		{
			if((properties & Properties.Backgrounds)	!= 0 && backgrounds == null)	{ return false; }
			if((properties & Properties.Effects)		!= 0 && effects == null)		{ return false; }
			if((properties & Properties.Layouts)		!= 0 && layouts == null)		{ return false; }
			if((properties & Properties.Order)			!= 0 && order == null)			{ return false; }
			if((properties & Properties.Products)		!= 0 && products == null)		{ return false; }
			if((properties & Properties.Templates)		!= 0 && templates == null)		{ return false; }

			return true;
		}

		protected void OnPhotoLibraryChanged(FolderViewDataSource photoLibrary, FolderViewDataSourceEventArgs e)
		{
			// Only a location change is stored, and only in memory.
			if(e.LocationChanged)
				this["Global.Image.Library"] = photoLibrary.Location;
		}

		protected void OnOrderInvalidated(object sender, EventArgs e)
		{
			// A null EventArgs skips saving the order.
			if(e != null) { order.ToFile(Locations.Order); }
		}

		/// <summary>
		/// Handlers receive this instance as their only argument; the other raisers below work the
		/// same way.
		/// </summary>
		protected void OnMeasurementUnitsChanged()
		{
			if(MeasurementUnitsChanged != null) MeasurementUnitsChanged(this);
		}
		
		protected void OnProductsChanged()
		{
			if(ProductsChanged != null) ProductsChanged(this);
		}

		protected void OnSaving()
		{
			if(Saving != null) Saving(this);
		}

		#endregion Private Methods
	}
}
