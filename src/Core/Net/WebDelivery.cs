/*
 * Holds a delivery address and the recipient's name as read-only strings. Static length checks let
 * single fields be tested before a WebDelivery is built. The parameterless constructor leaves
 * every field null, and the other one copies its ten arguments without checking them.
 */
namespace Fenrinix.Core.Net {

	public class WebDelivery {
		public const int MinZipCodeLength = 5;
		public const int MaxZipCodeLength = 10;
		public const int MinCityLength = 2;
		public const int MaxCityLength = 50;
		public const int MinStreetLength = 1;
		public const int MaxStreetLength = 100;
		
		public readonly string FirstName;
		public readonly string LastName;
		public readonly string Country;
		public readonly string County;
		public readonly string City;
		public readonly string Street;
		public readonly string Building;
		public readonly string Apartment;
		public readonly string ZipCode;
		public readonly string Comments;
		
		public static bool ValidateZipCode(string str) {
			return true;
		}
		/// <summary>
		/// Accepts lengths from 2 to 50 inclusive, so "Ur" passes and "X" fails. A null str throws
		/// when Length is read.
		/// </summary>
		public static bool ValidateCity(string str) {
			if(str.Length < MinCityLength)
				return false;
			if(str.Length > MaxCityLength)
				return false;
			return true;
		}
		/// <summary>
		/// Accepts 1 to 100 characters, so an empty street fails. A null str throws when Length is
		/// read.
		/// </summary>
		public static bool ValidateStreet(string str) {
			if(str.Length < MinStreetLength)
				return false;
			if(str.Length > MaxStreetLength)
				return false;
			return true;
		}
		public WebDelivery() {
			this.FirstName = null;
			this.LastName = null;
			this.Country = null;
			this.County = null;
			this.City = null;
			this.Street = null;
			this.Building = null;
			this.Apartment = null;
			this.ZipCode = null;
			this.Comments = null;
		}
		/// <summary>
		/// The order is first and last name, then country down to apartment, then zip code and
		/// comments. All ten are strings, so the compiler cannot catch a swapped pair.
		/// </summary>
		public WebDelivery(string firstName, string lastName, string country, string county, string city, string street, string building, string apartment, string zipcode, string comments) {
			this.FirstName = firstName;
			this.LastName = lastName;
			this.Country = country;
			this.County = county;
			this.City = city;
			this.Street = street;
			this.Building = building;
			this.Apartment = apartment;
			this.ZipCode = zipcode;
			this.Comments = comments;
		}
		/// <summary>
		/// Lists the address parts first and the names last, an order that differs from the fields
		/// and the constructor.
		/// </summary>
		public override string ToString() {
			return string.Format("Country = {0}, County = {1}, City = {2}, Street = {3}, Building = {4}, Apartment = {5}, Comments = {6}, ZipCode = {7}, FirstName = {8}, LastName = {9}", this.Country, this.County, this.City, this.Street, this.Building, this.Apartment, this.Comments, this.ZipCode, this.FirstName, this.LastName);
		}
	}

}
