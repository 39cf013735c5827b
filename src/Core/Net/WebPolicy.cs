/*
 * Pins HTTPS connections to a fixed set of certificates built from raw bytes. Activate hooks the
 * process-wide ServicePointManager callback. After that, a server certificate is accepted only
 * when it equals a stored one, and the ICertificatePolicy entry point uses the same Contains test.
 */
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Fenrinix.Core.Net {
	
	public class WebPolicy : ICertificatePolicy {
		public readonly X509Certificate[] Certificates;
		
		public WebPolicy(byte[] data) : this(new byte[][] { data }) {
		}
		public WebPolicy(byte[][] data) {
			this.Certificates = new X509Certificate[data.Length];
			for(int i = 0; i < data.Length; i++) {
				var cert = data[i];
				// A null byte array leaves a null slot instead of failing.
				this.Certificates[i] = (cert == null) ? null : new X509Certificate(cert);
			}
		}
		
		public X509Certificate Certificate {
			// Only the first slot counts, so if data[0] was null, Activate returns false even when
			// later certificates exist.
			get { return (this.Certificates.Length > 0) ? this.Certificates[0] : null; }
		}
		
		public bool Activate() {
			if(this.Certificate != null) {
				ServicePointManager.ServerCertificateValidationCallback += ServerCertificateValidationCallback;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Uses X509Certificate equality, so a null slot matches a null certificate.
		/// </summary>
		public bool Contains(X509Certificate certificate) {
			foreach(X509Certificate cert in this.Certificates)
				if(object.Equals(cert, certificate))
					return true;
			return false;
		}
		public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem) {
			return Contains(certificate);
		}
		/// <summary>
		/// The chain and sslPolicyErrors are not consulted, and the answer rests on Contains alone.
		/// </summary>
		protected bool ServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
			return Contains(certificate);
		}
	}
	
}
