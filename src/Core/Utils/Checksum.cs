/*
 * Produces text fingerprints of files and strings: a CRC-32 over a file's bytes, optionally only a
 * leading portion, returned as a decimal number, and MD5 or SHA-1 digests returned as lowercase
 * hex. The static constructor builds the CRC lookup table once, before any Compute call, and every
 * CRC computation then reads that shared table.
 */
using System.IO;
using System.Text;
using System.Security.Cryptography;
namespace Fenrinix.Core.Utils
{
	public class Checksum
	{
		public class Crc32
		{
			public const int DefaultLimit = 102800;
			/// <summary>
			/// Entry i holds the CRC remainder of byte value i, so the main loop handles a whole
			/// byte per lookup instead of eight single-bit steps.
			/// </summary>
			public static readonly uint[] Table;


			static Crc32()
			{
				// Reflected form of the standard CRC-32 polynomial, which is why bits shift right
				// and the low bit decides whether to XOR.
				const uint polynomial = 0xEDB88320;
				Table = new uint[256];
				for(uint i = 0; i < Table.Length; i++)
				{
					uint value = i;
					for (int j = 8; j > 0; j--)
					{
						if ((value & 1) == 1) value = (value >> 1) ^ polynomial;
						else value = value >> 1;
					}
					Table[i] = value;
				}
			}
			

			public static string Compute(FileInfo fi)
			{
				// A limit of 0 turns off the cut-off, so the whole file is hashed.
				return Compute(fi, 0);
			}


			public static string Compute(FileInfo fi, int limit)
			{
				// The register starts as all ones and is inverted at the end, as in common CRC-32;
				// the ASCII bytes of "123456789" give 3421780262 (0xCBF43926).
				uint value = uint.MaxValue;
				using (Stream stream = fi.Open(FileMode.Open, FileAccess.Read))
				 {
					 int readBytes = 0;
					 byte[] buffer = new byte[1024];
					 int totalBytes = 0;
					 while ((readBytes = stream.Read(buffer, 0, buffer.Length)) > 0)
					 {
						 for (int i = 0; i < readBytes; i++)
						 {
							 byte index = (byte)((value & 0xFF) ^ buffer[i]);
							 value = (value >> 8) ^ Table[index];
						 }
						 totalBytes += readBytes;
						 // The limit is checked only after a whole read, so hashing stops on a
						 // block boundary past it: with full 1024-byte reads and limit 102800, 100
						 // blocks (102400 bytes) continue and the 101st (103424 total) ends the
						 // loop.
						 if (limit > 0 && totalBytes > limit) break;
					 }
				 }
				// The unformatted uint gives decimal digits, not hex.
				return (~value).ToString();
			}
		}



		public class Md5
		{
			public static string Compute(string str)
			{
				MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
				// Text is hashed as UTF-8, and each of the 16 digest bytes becomes two lowercase
				// hex digits.
				byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
				StringBuilder builder = new StringBuilder();
				foreach (byte chr in hash)
				{
					builder.Append(chr.ToString("x2"));
				}
				return builder.ToString();
			}


			public static string Compute(FileInfo fi)
			{
				MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
 				StringBuilder builder = new StringBuilder();
   				byte[] hash = null;
				using (Stream stream = fi.Open(FileMode.Open, FileAccess.Read))
				{
					// The stream is hashed from start to end in one call, and the file is closed
					// before formatting.
					hash = md5.ComputeHash(stream);
				}
				foreach (byte chr in hash)
 				{
 					builder.Append(chr.ToString("x2"));
 				}
  				return builder.ToString();
 			}



		}

		public class Sha1
		{
			public static string Compute(string str)
			{
				SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
				// Uses the same UTF-8 and lowercase hex scheme as Md5, giving 40 characters for
				// the 20-byte digest.
				byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(str));
				StringBuilder builder = new StringBuilder();
				foreach (byte chr in hash)
				{
					builder.Append(chr.ToString("x2"));
				}
				return builder.ToString();
			}
		}
	}
}
