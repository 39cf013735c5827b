/*
 * Parses a code element's attributes into a read-only record of amount, currency, id and status. A
 * missing or non-numeric amount or status falls back to 0. Status is cast straight to
 * WebCodeStatus, so a number outside the enum passes through unchanged.
 */
using System.Xml;

namespace Fenrinix.Core.Net {
	
	public class WebCode {
		public readonly string ID;
		public readonly int Amount;
		public readonly string Currency;
		public readonly WebCodeStatus Status;
		public static WebCode Parse(XmlReader reader) {
			if(reader.NodeType == XmlNodeType.Element && reader.Name.Equals("code")) {
				int amount = 0;
				int status = 0;
				int.TryParse(reader.GetAttribute("amount"), out amount);
				int.TryParse(reader.GetAttribute("status"), out status);
				// The reader is not advanced, so the caller must move past the element.
				return new WebCode(amount, reader.GetAttribute("currency"), reader.GetAttribute("id"), (WebCodeStatus) status);
			}
			return null;
		}
		public WebCode() {
			this.Amount = 0;
			this.Currency = null;
			this.ID = null;
			this.Status = WebCodeStatus.Unknown;
		}
		public WebCode(int amount, string currency, string id, WebCodeStatus status) {
			this.Amount = amount;
			this.Currency = currency;
			this.ID = id;
			this.Status = status;
		}
		/// <summary>
		/// True only when Currency is exactly "%", so a null currency gives false.
		/// </summary>
		public bool IsPercentage {
			get { return string.Equals(this.Currency, "%"); }
		}
		public override string ToString() {
			return string.Format("Amount = {0}, Currency = {1}, ID = {2}, Status = {3}", this.Amount, this.Currency, this.ID, this.Status);
		}
	}
	
}
