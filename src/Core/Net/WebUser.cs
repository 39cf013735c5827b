/*
 * Holds a user's phone, email and subscription values on top of the name and address data passed
 * to WebDelivery. Static validators each check a length range first, then allowed characters or an
 * email pattern. Parse does not call them: it copies the "user" element's attributes as they are,
 * and absent ones become null.
 */
using System;
using System.Xml;
using System.Text.RegularExpressions;

namespace Fenrinix.Core.Net {
	public class WebUser : WebDelivery {
		public readonly string Phone;
		public readonly string PhoneArea;
		public readonly string Email;
		public readonly string Subscribe;

		public const int MinUsernameLength = 3;
		public const int MaxUsernameLength = 16;
		public static bool ValidateUsername(string str) {
			// A null argument throws NullReferenceException here rather than returning false.
			if (str.Length < MinUsernameLength) return false;
			if (str.Length > MaxUsernameLength) return false;

			foreach (char ch in str) {
				// Only digits and lowercase a–z pass, so "bob12" is accepted and "Bob12" fails on
				// 'B'.
				if (!Char.IsDigit(ch) && (ch < 'a' || ch > 'z')) return false;
			}
			return true;
		}

		public const int MinPhoneLength = 0;
		public const int MaxPhoneLength = 20;
		public static bool ValidatePhone(string str) {
			// With a minimum of 0, an empty string passes.
			if (str.Length < MinPhoneLength) return false;
			if (str.Length > MaxPhoneLength) return false;

			foreach (char ch in str) {
				// "+1 555-0100" passes, but parentheses or dots fail.
				if (!Char.IsDigit(ch) && ch != '+' && ch != '-' && ch != ' ') return false;
			}
			return true;
		}

		public const int MinNameLength = 1;
		public const int MaxNameLength = 64;
		public static bool ValidateName(string str) {
			if (str.Length < MinNameLength) return false;
			if (str.Length > MaxNameLength) return false;

			foreach (char ch in str) {
				// Char.IsLetter accepts non-ASCII letters, so "José" passes, while apostrophes and
				// digits fail.
				if (!Char.IsLetter(ch) && ch != ' ' && ch != '-') return false;
			}
			return true;
		}

		public const int MinEmailLength = 5;
		public const int MaxEmailLength = 255;
		public static bool ValidateEmail(string str) {
			if (str.Length < MinEmailLength) return false;
			if (str.Length > MaxEmailLength) return false;

			return Regex.IsMatch(str, @"^[-_a-zA-Z0-9][-_.a-zA-Z0-9]*@[-_.a-zA-Z0-9]+(\.[-.a-zA-Z0-9]+)*\.(com|edu|info|gov|int|mil|net|org|biz|name|museum|coop|aero|pro|[a-zA-Z]{2})$", RegexOptions.IgnorePatternWhitespace);
		}

		public static WebUser Parse(XmlReader reader) {
			// Returns null unless the reader is on a "user" start element.
			if (reader.NodeType != XmlNodeType.Element || !reader.Name.Equals("user")) return null;
			
			return new WebUser(
				reader.GetAttribute("firstname"),
				reader.GetAttribute("lastname"),
				reader.GetAttribute("phoneArea"),
				reader.GetAttribute("phone"),
				reader.GetAttribute("email"),
				reader.GetAttribute("country"),
				reader.GetAttribute("county"),
				reader.GetAttribute("city"),
				reader.GetAttribute("street"),
				reader.GetAttribute("building"),
				reader.GetAttribute("apartment"),
				reader.GetAttribute("zipcode"),
				reader.GetAttribute("comments"),
				reader.GetAttribute("subscribe")
			);
		}

		/// <summary>
		/// The base fields come from WebDelivery's parameterless constructor.
		/// </summary>
		public WebUser() {
			this.PhoneArea = null;
			this.Phone = null;
			this.Email = null;
			this.Subscribe = null;
		}

		public WebUser(string firstname, string lastname, string phoneArea, string phone, string email, string country, string county, string city, string street, string building, string apartment, string zipcode, string comments, string subscribe)
			: base(firstname, lastname, country, county, city, street, building, apartment, zipcode, comments) {
			this.PhoneArea = phoneArea;
			this.Phone = phone;
			this.Email = email;
			this.Subscribe = subscribe;
		}

		public override string ToString() {
			return String.Format("Phone = {0}, Email = {1}, Subscribe = {2}, PhoneArea = {3}, {4}", Phone, Email, Subscribe, PhoneArea, base.ToString());
		}
	}
}
