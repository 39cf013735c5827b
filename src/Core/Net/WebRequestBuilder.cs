/*
 * Collects form fields as a name/value collection and turns them into a URL-encoded POST request.
 * ToRequest serializes the fields with ToString, sets the method, content type and length, then
 * writes the body at once, so the caller only needs to call GetResponse on the returned request.
 */
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace Fenrinix.Core.Net {

	public class WebRequestBuilder : NameValueCollection {
		
		public WebRequestBuilder() {
		}
		public WebRequestBuilder(params string[] data) {
			// Arguments are read as key, value pairs. A trailing odd item is dropped, a pair with
			// either side null is skipped, and a repeated key keeps its last value.
			for(int i = 0; i + 1 < data.Length; i += 2) {
				var key = data[i];
				var value = data[i + 1];
				if(key != null && value != null)
					this[key] = value;
			}
		}
		
		public HttpWebRequest ToRequest(string url) {
			var request = (HttpWebRequest) (WebRequest.Create(url));
			var postData = Encoding.UTF8.GetBytes(ToString());
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			// The length must be set before GetRequestStream opens the body, because headers
			// cannot change after that.
			request.ContentLength = postData.Length;
			using(var stream = request.GetRequestStream()) {
				stream.Write(postData, 0, postData.Length);
			}
			return request;
		}
		
		public override string ToString() {
			var str = new StringBuilder();
			for(int i = 0; i < this.Count; i++) {
				var key = this.GetKey(i);
				var value = this[key];
				if(str.Length > 0)
					str.Append("&");
				str.Append(key);
				str.Append("=");
				// Only values are escaped and keys are written as given, so key a with value x y
				// gives a=x%20y.
				str.Append((value != null) ? System.Uri.EscapeDataString(value) : "");
			}
			return str.ToString();
		}
	}

}
