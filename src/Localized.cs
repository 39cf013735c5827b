/*
 * Supplies the application's localization. A static constructor picks the culture, the list of
 * calendar locales and the automatically matched calendar, then creates three lookups for images,
 * strings and objects. All three read embedded resources in that culture. The helper methods turn
 * money amounts, document validation flags, resolutions, time spans, file sizes and paper sizes
 * into display text built from localized unit strings. All members are static and the culture
 * fields are readonly, so the choice made in the constructor holds for the rest of the process.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

using Fenrinix.Core;
using Fenrinix.Core.Utils;
using static Fenrinix.Core.Utils.Calendar;

namespace Fenrinix
{
	public class Localized
	{
		/// <summary>
		/// Culture used by every resource lookup below: the thread's culture, unless the
		/// Global.UI.Culture preference names a valid one.
		/// </summary>
		public static readonly CultureInfo Culture;
		public static readonly Locale AutoCalendar;
		public static readonly Locale[] Calendars; 
		public static readonly Images Image;
		public static readonly Strings String;
		public static readonly Objects Object;

		static Localized()
		{
		    LocaleList cal = LocaleList.FromFile(Preferences.Locations.CalendarLocales);
            Image = new Images();
			String = new Strings();
			Object = new Objects();

			Culture = Thread.CurrentThread.CurrentCulture;

			// The thread UI culture is set here, before the preference override is read, so it
			// follows the thread culture rather than the override.
			Thread.CurrentThread.CurrentUICulture = Culture;

			string override_code = Preferences.Current["Global.UI.Culture"];

			if(override_code != null)
            {
				// An unknown culture name makes the CultureInfo constructor throw; the error is
				// logged and the thread culture is kept.
				try
                {
					Culture = new CultureInfo(override_code);
                }
                catch(Exception e) { Log.Error(e); }
            }

			// A missing or empty calendar locale list still leaves Calendars with one entry, the
			// invariant locale, so it is never empty.
			if(cal != null && cal.Count > 0)
				Calendars = cal.ToArray();
			else
			{
				Calendars = new Locale[1];
				Calendars[0] = Locale.Invariant;
			}

			AutoCalendar = Locale.Invariant;

			// Picks the first calendar whose code is a prefix of the culture's two-letter language
			// name, e.g. culture de-DE gives "de", which matches a locale coded "de"; with no
			// match the invariant locale stays.
			foreach(Locale l in Calendars)
			{
				if(l.Code != null && Culture.TwoLetterISOLanguageName.StartsWith(l.Code))
				{
					AutoCalendar = l;
					break;
				}
			}
		}
		#region Auxiliary functions
		public static string FractionToMoney(int fraction, string currency)
		{
			return FractionToMoney(fraction, currency, false);
		}

		public static string FractionToMoney(int fraction, string currency, bool truncate)
		{
			// The decimal is built from the absolute value with scale 2, so fraction counts
			// hundredths: -1250 becomes -12.50, printed with the current thread culture's
			// separator, which may differ from Culture.
			string value = new decimal(
                fraction > 0 ? fraction : -fraction,
                0,
                0,
                fraction >= 0 ? false : true,
                2
                ).ToString();

			// Truncation only drops a zero fraction, in either separator style: 300 gives "3.00"
			// and then "3", while 350 stays "3.50".
			if(truncate)
				if(value.EndsWith(",00") || value.EndsWith(".00"))
					value = value.Substring(0, value.Length - 3);
			
			if(!string.IsNullOrEmpty(currency))
				value += ' ' + currency;

			return value;
		}

		/// <summary>
		/// Shows only the file name of the location, or the localized untitled text when there is
		/// none.
		/// </summary>
		public static string DocumentTitle(string location, bool isDirty)
		{
			string title =
				!string.IsNullOrEmpty(location) ?
				Path.GetFileName(location)
				: String["UntitledDocument.Info"];
			return title;
		}

		/// <summary>
		/// Builds a list such as "A, B and C" in the order of the checks below; separator holds the
		/// most recent phrase, which is appended only when the next flag arrives or at the end.
		/// </summary>
		public static string DocumentWarnings(DocumentValidationResult attributes)
		{
			string value = "";
			string separator = "";

			if((attributes & DocumentValidationResult.BlankPages) != 0)
			{
				if(value.Length > 0) value += ", ";
				value += separator;
				
				separator = Localized.String["DocumentContainsBlankPages.Info"];
			}

			if((attributes & DocumentValidationResult.BlankPhotos) != 0)
			{
				if(value.Length > 0) value += ", ";
				value += separator;
				separator = Localized.String["DocumentContainsBlankPhotos.Info"];
			}

			if((attributes & DocumentValidationResult.BlankTexts) != 0)
			{
				if(value.Length > 0) value += ", ";
				value += separator;
				separator = Localized.String["DocumentContainsBlankTexts.Info"];
			}

			if((attributes & DocumentValidationResult.InvalidPhotos) != 0)
			{
				if(value.Length > 0) value += ", ";
				value += separator;
				separator = Localized.String["DocumentContainsInvalidPhotos.Info"];
			}

			if((attributes & DocumentValidationResult.LowQualityPhotos) != 0)
			{
				if(value.Length > 0) value += ", ";
				value += separator;
				separator = Localized.String["DocumentContainsLowQualityPhotos.Info"];
			}

			// Trace with BlankPages, BlankTexts and InvalidPhotos: value is "P, T" and separator
			// "I" here, giving "P, T and I"; one flag yields just its phrase and no flags yield an
			// empty string.
			if(value.Length > 0) value += " " + Localized.String["and.Info"] + " ";

			return value + separator;
		}

		/// <summary>
		/// Gives e.g. "300 dpi", or "300/600 dpi" when horizontal and vertical resolution differ.
		/// </summary>
		public static string Resolution(Size dpi)
		{
			return string.Format("{0} {1}",
				dpi.Width.ToString() + (dpi.Width != dpi.Height ? "/" + dpi.Height : ""),
				Localized.String["dpi.Unit"]);
		}

		public static string TimePeriod(TimeSpan span)
		{
			// Decompose period
			int days = span.Days;
			int hours = span.Hours;
			int minutes = span.Minutes;
			int seconds = span.Seconds;

			string value = "";
			// f counts the units still allowed; weeks, days and hours each use one, and minutes
			// and seconds appear only while some remain, so no more than three units are shown.
			int f = 3;

			// Weeks split off only above seven days, so exactly seven days reads as "7 days"; 10
			// days, 5 hours and 30 minutes gives "1 week 3 days 5 hours" with no minutes.
			if(days > 7)
			{
				int weeks = days / 7;
				value += string.Format("{0} {1}", weeks, Localized.String[weeks > 1 ? "week.Plural.Unit" : "week.Unit"]);
				days -= weeks * 7;
				--f;
			}

			if(days > 0)
			{
				if(value.Length > 0) value += " ";
				value += string.Format("{0} {1}", days, Localized.String[days > 1 ? "day.Plural.Unit" : "day.Unit"]);
				--f;
			}

			if(hours > 0)
			{
				if(value.Length > 0) value += " ";
				value += string.Format("{0} {1}", hours, Localized.String[hours > 1 ? "hour.Plural.Unit" : "hour.Unit"]);
				--f;
			}

			// Minutes and seconds are written even when zero and take the plural for zero, so an
			// empty span gives "0 minutes 0 seconds".
			if(f > 0)
			{
				if(value.Length > 0) value += " ";
				value += string.Format("{0} {1}", minutes, Localized.String[minutes != 1 ? "minute.Plural.Unit" : "minute.Unit"]);
				--f;
			}

			if(f > 0)
			{
				if(value.Length > 0) value += " ";
				value += string.Format("{0} {1}", seconds, Localized.String[seconds != 1 ? "second.Plural.Unit" : "second.Unit"]);
				--f;
			}

			return value;
		}

		/// <summary>
		/// Divides by 1000, not 1024, at most twice, so large values stay in megabytes: 1,536,000
		/// becomes 1.536 and prints as 1.54 with the megabyte unit.
		/// </summary>
		public static string FileSize(long value)
		{
			decimal num = new decimal(value);
			string unit = null;

			if(num >= new decimal(1000))
			{
				num /= new decimal(1000);

				if(num >= new decimal(1000))
				{
					num /= new decimal(1000);
					unit = Localized.String["mb.Unit"];
				}
				else
					unit = Localized.String["kb.Unit"];
			}
			else
				unit = Localized.String["b.Unit"];

			return string.Format("{0} {1}", Math.Round((double)num, 2), unit);
		}

		/// <summary>
		/// The paper code is looked up with a ".Paper" suffix; with a code the text reads "Name (W
		/// x H unit)", without one argument 0 is empty and only "W x H unit" remains, in the
		/// preferred measurement units.
		/// </summary>
		public static string Paper(Paper paper)
		{
			Length.Units units = Preferences.Current.MeasurementUnits;
			string unit = Localized.String[Length.GetAbbreviation(units) + ".Unit"];
			int fraction = Length.GetSignificantFraction(units);
			string code = string.IsNullOrEmpty(paper.Code) ? "" : Localized.String[paper.Code + ".Paper"].Trim();

			return string.Format(code.Length > 0 ? "{0} ({1} x {2} {3})" : "{0}{1} x {2} {3}",
				code,
				Preferences.UI.ConvertLength((float)paper.Width, units, fraction),
				Preferences.UI.ConvertLength((float)paper.Height, units, fraction),
				unit);
		}
		#endregion

        #region Image
        /// <summary>
        /// Bitmap lookup in the embedded image resources, using Localized.Culture.
        /// </summary>
        public class Images
        {
			protected ResourceManager resources;
			public Images() { resources = new ResourceManager("Fenrinix.Resources.Image", Assembly.GetExecutingAssembly()); }

			/// <summary>
			/// Returns null when the key is missing, null or not a bitmap, since lookup exceptions
			/// are swallowed; a found bitmap has its resolution set to 96 dpi.
			/// </summary>
			public Bitmap this[string key]
			{
				get
				{
					Bitmap value = null;
					try { value = resources.GetObject(key, Localized.Culture) as Bitmap; }
                    catch(Exception) { }
					if(value != null) value.SetResolution(96, 96);
					return value;
				}
			}

			/// <summary>
			/// With site set, the key suffixed by "." and the current site id is tried first, so
			/// key "Logo" with site "s1" looks up "Logo.s1" before falling back to "Logo".
			/// </summary>
			public Bitmap this[string key, bool site]
			{
                get {
                    if(site && key != null) {
                        string siteid = Preferences.Current.Site;
                        if(!string.IsNullOrEmpty(siteid)) {
                            Bitmap b = this[key + '.' + siteid];
                            if(b != null) return b;
                        }
                    }
                    return this[key];
                }
			}
		}
		#endregion

		#region Strings
		public class Strings
		{
            protected ResourceManager resources;

            public Strings() { resources = new ResourceManager("Fenrinix.Resources.String", Assembly.GetExecutingAssembly()); }
            /// <summary>
            /// Month names are keyed by the enum member name plus ".Month".
            /// </summary>
            public string this[CalendarMonth month] { get { return Localized.String[month.ToString() + ".Month"]; } }
            /// <summary>
            /// Never returns null: a missing resource yields the key itself, and a null key yields
            /// an empty string.
            /// </summary>
            public string this[string key]
            {
                get
                {
                    string s = null;
                    try { if(key != null) s = resources.GetString(key, Localized.Culture); }
                    catch(Exception) { }
                    if(s == null) s = key;
                    if(s == null) return "";
                    return s;
                }
            }

			/// <summary>
			/// Because a miss echoes the key, the site-specific result is accepted only when it
			/// differs from the composite key; otherwise the plain key is looked up.
			/// </summary>
			public string this[string key, bool site]
			{
                get {
                    if(site && key != null) {
                        string siteid = Preferences.Current.Site;
                        if(!string.IsNullOrEmpty(siteid)) {
                            string s = this[key + '.' + siteid];
                            if(s != null && !string.Equals(key + '.' + siteid, s)) return s;
                        }
                    }
                    return this[key];
                }
			}
        }
		#endregion

		#region Objects
		public class Objects
		{
			protected ResourceManager resources;

			public Objects() { resources = new ResourceManager("Fenrinix.Resources.Object", Assembly.GetExecutingAssembly()); }

			/// <summary>
			/// Same fallback as the strings: a missing object returns the key string and a null key
			/// returns an empty string, so a miss never shows up as null.
			/// </summary>
			public object this[string key]
			{
				get
				{
					object o = null;
					try { if(key != null) o = resources.GetObject(key, Localized.Culture); }
					catch(Exception) { }
					if(o == null) o = key; 
					if(o == null) return "";
					return o;
				}
			}

			/// <summary>
			/// Mirrors the string version, treating a result equal to the composite key as a miss.
			/// </summary>
			public object this[string key, bool site]
			{
				get
				{
					if(site && key != null)
					{
						string siteid = Preferences.Current.Site;

						if(!string.IsNullOrEmpty(siteid))
						{
							object o = this[key + '.' + siteid];
							if(o != null && !object.Equals(key + '.' + siteid, o)) return o;
						}
					}

					return this[key];
				}
			}
		}

		#endregion
	}
}
