/*
 * Holds a two-part version number and compares versions field by field, with Major taking
 * precedence over Minor. It also parses and prints versions in "major.minor" form. The running
 * assembly's own version, cut down to these two parts, is published as Current.
 */
using System;
using System.Net.NetworkInformation;

namespace Fenrinix.Core.Net {
	// A struct containing a major and a minor version number
	// i.e. a bit like System.Version, except that System.Version includes
	// more than just a major and a minor version number
	public struct WebVersion {
		/// <summary>
		/// Declared before the public fields below because static initializers run in textual
		/// order, so those fields see this one already set.
		/// </summary>
		static readonly System.Version current	= System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

		public static readonly WebVersion Current	= new WebVersion(current.Major, current.Minor);
		public static readonly WebVersion Min		= new WebVersion(0, 0);
		public static readonly int CurrentMajor		= current.Major;
		public static readonly int CurrentMinor		= current.Minor;
		public static readonly int CurrentRevision	= 0;
		public static readonly string CurrentVersion	= string.Format("{0}.{1}", CurrentMajor, CurrentMinor);

		public readonly int Major, Minor;

		/*
		 * public operator overloads for WebVersion
		 */
		public static bool operator ==(WebVersion v1, WebVersion v2) {
			if (v1.Major != v2.Major || v1.Minor != v2.Minor) {
				return false;
			}
			return true;
		}

		public static bool operator !=(WebVersion v1, WebVersion v2) {
			if (v1.Major == v2.Major && v1.Minor == v2.Minor) {
				return false;
			}
			return true;
		}

		public static bool operator >(WebVersion v1, WebVersion v2) {
			// Major decides first and Minor only breaks a tie, so 2.0 > 1.9 and 2.3 > 2.1.
			if (v1.Major > v2.Major || (v1.Major == v2.Major && v1.Minor > v2.Minor)) {
				return true;
			}
			return false;
		}

		public static bool operator <(WebVersion v1, WebVersion v2) {
			if (v1.Major < v2.Major || (v1.Major == v2.Major && v1.Minor < v2.Minor)) {
				return true;
			}
			return false;
		}

		public static bool operator >=(WebVersion v1, WebVersion v2) {
			// Same ordering as > but with equality allowed on Minor, so 2.3 >= 2.3 is true while
			// 1.9 >= 2.0 is false.
			if (v1.Major > v2.Major || (v1.Major == v2.Major && v1.Minor >= v2.Minor)) {
				return true;
			}
			return false;
		}

		public static bool operator <=(WebVersion v1, WebVersion v2) {
			if (v1.Major < v2.Major || (v1.Major == v2.Major && v1.Minor <= v2.Minor)) {
				return true;
			}
			return false;
		}

		public WebVersion(int major, int minor) {
			Major = major;
			Minor = minor;
		}

		public static bool TryParse(string str, out WebVersion result) {
			// Min (0.0) is the result whenever false is returned, including for null or empty
			// input.
			result = Min;

			if (!string.IsNullOrEmpty(str)) {
				string[] v = str.Split('.');
				int major, minor;
				if (int.TryParse(v[0], out major)) {
					// Only the first two dot-separated parts are read. "3.7.1" gives 3.7 and "4"
					// gives 4.0, and a non-numeric minor as in "4.x" also gives 4.0. A non-numeric
					// major as in "x.1" returns false.
					if (v.Length <= 1 || !int.TryParse(v[1], out minor)) {
						minor = 0;
					}
					result = new WebVersion(major, minor);
					return true;
				}
			}
			return false;
		}

		public override int GetHashCode() {
			// Versions that are equal under Equals always get the same hash, since it depends only
			// on the sum of both fields.
			return (Major + Minor).GetHashCode();
		}

		public override bool Equals(object obj) {
			if (!(obj is WebVersion)) {
				return false;
			}
			return Equals((WebVersion)obj);
		}

		public bool Equals(WebVersion version) {
			if (Major != version.Major || Minor != version.Minor) {
				return false;
			}
			return true;
		}

		public override string ToString() {
			return string.Format("{0}.{1}", Major, Minor);
		}
	}
}
