/*
 * Holds the settings for one FTP connection, all set once in a constructor and read-only after.
 * The shorter constructor chains to the full one with port 21 and binary mode on.
 */
namespace Fenrinix.Core.Net {
	public class FtpInfo {
		public const int DefaultPort = 21;
		
		public readonly string Host;
		public readonly int Port;
		public readonly string Path;
		public readonly string Username;
		public readonly string Password;
		public readonly bool UseBinary;
		public FtpInfo(string host, string path, string username, string password)
			: this(host, path, username, password, DefaultPort, true) {
		}
		public FtpInfo(string host, string path, string username, string password, int port, bool useBinary) {
			this.Host = host;
			this.Path = path;
			this.Username = username;
			this.Password = password;
			this.Port = port;
			this.UseBinary = useBinary;
		}
		/// <summary>
		/// Gives host:port@user and leaves out the password and path, so host ftp.local, port 21
		/// and user bob give ftp.local:21@bob.
		/// </summary>
		public override string ToString() {
			return string.Format("{0}:{1}@{2}", this.Host, this.Port, this.Username);
		}
	}
	
}
