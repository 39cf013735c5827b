/*
 * Converts between strings, digits, hex text and fixed-width integers, and parses and formats
 * numbers, points and rectangles in the invariant culture. Integer byte conversions are big-endian
 * unless the method name ends in LE. Hex text produced here is uppercase, with two digits per
 * byte. The string parsers (ToDecimal, ToFloat, ToInt, ToPointF, ToRectangleF) return 0, Empty or
 * a caller-supplied fallback instead of throwing on bad text.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Text;

namespace Fenrinix.Core.Utils
{
	public class Converter
	{
		public static string Capitalize(string str)
		{
			// Null, empty text, or text not starting with a lowercase letter comes back unchanged;
			// "abc" becomes "Abc".
			if(string.IsNullOrEmpty(str) || !char.IsLower(str[0])) return str;
			return char.ToUpper(str[0]) + str.Substring(1, str.Length-1);
		}



		public static char DigitToChar(int digit)
		{
			// Out-of-range values map to '0'; 7 becomes '7' by adding it to the code of '0'.
			if(digit < 0 || digit > 9) digit = 0;
			return Convert.ToChar(Convert.ToInt32('0') + digit);
		}


		public static int CharToDigit(char ch)
		{
			// Hex digits of either case are accepted, so 'c' gives 12; any other character gives 0
			// rather than an error.
			if(ch >= '0' && ch <= '9') return ch - '0';
			else if(ch >= 'A' && ch <= 'F') return ch - 'A' + 10;
			else if(ch >= 'a' && ch <= 'f') return ch - 'a' + 10;
			return 0;
		}



		public static bool IsBase2(int v)
		{
			// True only when exactly one of the 32 bits is set: 8 gives true, 6 returns false at
			// its second set bit, and 0 ends with bitSet false. The sign bit counts too, so
			// int.MinValue gives true.
			int numberOfBits = 32;
			bool bitSet = false;
			for(int i = 0; i < numberOfBits; i++)
			{
				if((v >> i & 1) != 0)
				{
					if(bitSet) return false;
					else bitSet = true;
				}
			}
			return bitSet;

		}



		public static bool IsHexDigit(char c)
		{
			int numChar;
			int numA = Convert.ToInt32('A');
			int num1 = Convert.ToInt32('0');
			// Upper-casing first lets one A–F range cover both cases.
			c = Char.ToUpper(c);
			
			numChar = Convert.ToInt32 (c);
			if (numChar >= numA && numChar < (numA + 6))
				return true;
			if (numChar >= num1 && numChar < (num1 + 10))
				return true;
			return false;
		}
			

		public static byte[] GetBytes(string str)
		{
			return GetBytes(str, 0, str.Length);
		}


		public static byte[] GetBytes(string str, int loIndex)
		{
			// The rest of the string from loIndex is decoded.
			return GetBytes(str, loIndex, str.Length);
		}


		public static byte[] GetBytes(string str, int loIndex, int hiIndex)
		{
			// Each pair of hex characters between loIndex and hiIndex becomes one byte, and
			// integer division drops an odd trailing character. "0A1F" gives {0x0A, 0x1F}, and
			// non-hex characters count as 0 through CharToDigit.
			byte[] bytes = new byte[(hiIndex-loIndex)/2];
			for(int i = 0; i < bytes.Length; i++)
			{
				bytes[i] = (byte)(CharToDigit(str[loIndex+i*2])*16+CharToDigit(str[loIndex+i*2+1]));
			}
			return bytes;
		}


		public static byte[] GetBytes(short int16)
		{
			// Most significant byte first: 0x1234 gives {0x12, 0x34}; the int and long overloads
			// use the same order.
			return new byte[]
				{
					(byte)(int16 >> 8 & 0xFF),
					(byte)(int16 & 0xFF)
				};
		}


		public static byte[] GetBytes(int int32)
		{
			return new byte[]
				{
					(byte)(int32 >> 24 & 0xFF),
					(byte)(int32 >> 16 & 0xFF),
					(byte)(int32 >> 8 & 0xFF),
					(byte)(int32 & 0xFF)
				};
		}


		public static byte[] GetBytes(long int64)
		{
			return new byte[]
			          	{
			          		(byte) (int64 >> 56 & 0xFF),
							(byte) (int64 >> 48 & 0xFF),
							(byte) (int64 >> 40 & 0xFF),
							(byte) (int64 >> 32 & 0xFF),
							(byte) (int64 >> 24 & 0xFF),
							(byte) (int64 >> 16 & 0xFF),
							(byte) (int64 >> 8 & 0xFF),
							(byte) (int64 & 0xFF)
						};
		}


		public static decimal ToDecimal(string str)
		{
			decimal dec;
			// NumberStyles.Number allows a sign, invariant thousands separators and a '.' decimal
			// point, but no exponent, so "1,234.5" parses to 1234.5; failure gives 0.
			if (!decimal.TryParse(str, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out dec)) dec = new decimal(0);
			return dec;
		}


		public static decimal ToDecimal(string str, decimal dec)
		{
			decimal temp;
			// The passed value is returned unchanged when parsing fails.
			if(decimal.TryParse(str, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out temp)) dec = temp;
			return dec;
		}


		public static float ToFloat(string str)
		{
			float flt;
			// Unlike ToDecimal, exponents are accepted, so "1e3" gives 1000.
			if (!float.TryParse(str, NumberStyles.Number | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out flt)) flt = 0F;
			return flt;
		}


		public static float ToFloat(string str, float fl)
		{
			float temp;
			if(float.TryParse(str, NumberStyles.Number | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out temp)) fl = temp;
			return fl;
		}


		public static int ToInt(string str)
		{
			int num;
			// NumberStyles.Integer permits only whitespace and a leading sign, so "1,000" fails
			// and gives 0.
			if(!int.TryParse(str, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out num)) num = 0;
			return num;
		}


		public static PointF ToPointF(string str)
		{
			return ToPointF(str, PointF.Empty);
		}


		public static PointF ToPointF(string str, PointF pointF)
		{
			if(str != null)
			{
				// The comma separates the coordinates, so a coordinate written with thousands
				// separators splits into extra parts. "1.5,2" gives (1.5, 2), while a wrong part
				// count or a bad number returns the fallback.
				string[] parts = str.Split(new char[] {','});
				float xCoord, yCoord;
				if(parts.Length == 2 &&
					float.TryParse(parts[0], NumberStyles.Number | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out xCoord) &&
					float.TryParse(parts[1], NumberStyles.Number | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out yCoord)) return new PointF(xCoord, yCoord);
			}
			return pointF;
		}

		public static RectangleF ToRectangleF(string str)
		{
			return ToRectangleF(str, RectangleF.Empty);
		}


		public static RectangleF ToRectangleF(string str, RectangleF rectangleF)
		{
			if(str != null)
			{
				// Expects exactly x,y,width,height in that order, which is the format
				// ToString(RectangleF) writes.
				string[] parts = str.Split(new char[] {','});
				float x, y, width, height;
				if(parts.Length == 4 &&
					float.TryParse(parts[0], NumberStyles.Number | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out x) &&
					float.TryParse(parts[1], NumberStyles.Number | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out y) &&
					float.TryParse(parts[2], NumberStyles.Number | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out width) &&
					float.TryParse(parts[3], NumberStyles.Number | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out height)) return new RectangleF(x, y, width, height);
			}
			return rectangleF;
		}


		public static string ToString(PointF point)
		{
			// Invariant formatting keeps '.' as the decimal mark, so the output splits and parses
			// back through ToPointF on any machine culture.
			return string.Format("{0},{1}", ToString(point.X), ToString(point.Y));
		}


		public static string ToString(RectangleF rect)
		{
			return string.Format("{0},{1},{2},{3}", ToString(rect.X), ToString(rect.Y), ToString(rect.Width), ToString(rect.Height));
		}


		public static string ToString(decimal dec)
		{
			return dec.ToString(NumberFormatInfo.InvariantInfo);
		}


		public static string ToString(float float32)
		{
			return float32.ToString(NumberFormatInfo.InvariantInfo);
		}


		public static string ToString(short int16)
		{
			// Gives hex of the big-endian bytes, not decimal: 258 gives "0102".
			return Converter.ToString(Converter.GetBytes(int16));
		}


		public static string ToString(int int32)
		{
			// Always eight hex digits: 258 gives "00000102".
			return Converter.ToString(Converter.GetBytes(int32));
		}


		public static string ToString(byte[] bytes)
		{
			return ToString(bytes, 0, bytes.Length);
		}


		public static string ToString(byte[] bytes, int offset, int length)
		{
			string str = "";
			// Reads from offset up to but not including index length, so length acts as an end
			// position; bytes 0x0A, 0xFF give "0AFF".
			for(int i = offset; i < length; i++)
			{
				str += bytes[i].ToString("X2");
			}
			return str;
		}
		


		public static short ToInt16(byte[] bytes)
		{
			return ToInt16(bytes, 0);
		}


		public static short ToInt16(byte[] bytes, int offset)
		{
			short hi = bytes[offset];
			short lo = bytes[offset+1];
			// Big-endian: {0x01, 0x02} gives 258.
			return (short)(hi * 256 + lo);
		}


		public static ushort ToUInt16LE(byte[] bytes)
		{
			return ToUInt16LE(bytes, 0);
		}


		public static ushort ToUInt16LE(byte[] bytes, int offset)
		{
			// Little-endian: the byte at offset+1 is the high byte, so {0x34, 0x12} gives 0x1234.
			return Convert.ToUInt16(bytes[offset+1] << 8 | bytes[offset]); 
		}


		public static int ToInt32(byte[] bytes)
		{
			return ToInt32(bytes, 0);
		}


		public static int ToInt32(byte[] bytes, int offset)
		{
			byte b1 = bytes[offset];
			byte b2 = bytes[offset+1];
			byte b3 = bytes[offset+2];
			byte b4 = bytes[offset+3];
			// Big-endian: {0, 0, 1, 2} gives 258.
			return b1*256*256*256 + b2*256*256 + b3*256 + b4;
		}



		public static int ToInt32LE(byte[] bytes)
		{
			return ToInt32LE(bytes, 0);
		}


		public static int ToInt32LE(byte[] bytes, int offset)
		{
			// Same arithmetic as ToInt32 with the four bytes read in reverse, so {2, 1, 0, 0}
			// gives 258.
			byte b1 = bytes[offset+3];
			byte b2 = bytes[offset+2];
			byte b3 = bytes[offset+1];
			byte b4 = bytes[offset];
			return Convert.ToInt32(b1*256*256*256 + b2*256*256 + b3*256 + b4);
		}

		public static uint ToUInt32LE(byte[] bytes)
		{
			return ToUInt32LE(bytes, 0);
		}

		public static uint ToUInt32LE(byte[] bytes, int offset)
		{
			byte b1 = bytes[offset + 3];
			byte b2 = bytes[offset + 2];
			byte b3 = bytes[offset + 1];
			byte b4 = bytes[offset];
			// Unsigned multipliers keep the sum in uint, so a high byte of 0x80 or more gives a
			// value above int.MaxValue.
			return Convert.ToUInt32(b1 * 256u * 256u * 256u + b2 * 256u * 256u + b3 * 256u + b4);
		}



		public static long ToInt64(byte[] bytes)
		{
			return ToInt64(bytes, 0);
		}


		public static long ToInt64(byte[] bytes, int offset)
		{
			long i64 = 0L;
			for(int i = 0; i < 8; i++)
			{
				// Each step shifts the running value up one byte, so bytes[offset] ends up most
				// significant.
				i64 = i64 * 256 + bytes[offset + i];
			}
			return i64;
		}


		public static string EncodeBase16String(string input)
		{
				// Encodes the UTF-8 bytes as uppercase hex, so "A" gives "41"; null and empty
				// input both produce an empty string.
				if(!string.IsNullOrEmpty(input)) return ToString(Encoding.UTF8.GetBytes(input));
				return ToString(new byte[0]);
		}


		public static string DecodeBase16String(string input)
		{
				if(input == null) return null;
				// Reverses EncodeBase16String, and CharToDigit ignores the case of the hex digits.
				return Encoding.UTF8.GetString(GetBytes(input));
		}
	}
}
