using System;
using System.Text;

namespace CyviNo {
	public class Converters {
		/// <summary>
		/// Copies raw memory, so the bytes follow the machine's byte order, four per value.
		/// </summary>
		public static byte[] ConvertToByteArray(uint[] value) {
			byte[] bytes = new byte[value.Length * 4];
			Buffer.BlockCopy(value, 0, bytes, 0, bytes.Length);
			return bytes;
		}
		public static uint[] ConvertToUInt32Array(byte[] value) {
			// Trailing bytes that do not fill a whole value are dropped; 10 bytes give 2 values
			// and the last 2 bytes are ignored.
			uint[] ints = new uint[value.Length / 4];
			Buffer.BlockCopy(value, 0, ints, 0, ints.Length * 4);
			return ints;
		}
		public static byte[] DateToByte(DateTime date) {
			return BitConverter.GetBytes(date.ToBinary());
		}
		/// <summary>
		/// A null array maps to DateTime.MinValue; otherwise the first 8 bytes are read as the
		/// ToBinary form that DateToByte writes, which keeps the Kind.
		/// </summary>
		public static DateTime BytesToDate(byte[] bytes) {
			if (bytes == null) {
				return DateTime.MinValue;
			}
			return DateTime.FromBinary(BitConverter.ToInt64(bytes, 0));
		}
		public static byte[] DelimitedNumberListToByteArray(string numberString, char delimiter) {
			string[] stringNumbers;
			byte[] numberBytes;
			int numberCount;
			if (delimiter == '\0') {
				return null;
			}
			if (String.IsNullOrEmpty(numberString)) {
				return null;
			}

			stringNumbers = numberString.Split(delimiter);					// Split the delimited string into an array of strings
			numberBytes = new byte[stringNumbers.Length];                   // Create an array of bytes with the same number of items as the string array
																			// Parse the straings and place the resulting numbers into the bytes array
			numberCount = 0;
			// Each entry must parse as 0 to 255; an empty entry, as in "1,,2" or after a trailing
			// delimiter, makes byte.Parse throw.
			foreach (string v in stringNumbers)
				numberBytes[numberCount++] = byte.Parse(v);

			return numberBytes;
		}
		public static string ByteArrayToDelimitedList(byte[] bytesIn, char delimiter) {
			StringBuilder deviceStringBuilder;
			if (bytesIn == null || bytesIn.Length < 1) {
				return String.Empty;
			}
			deviceStringBuilder = new StringBuilder(bytesIn.Length * 4);
			foreach (byte b in bytesIn) {
				deviceStringBuilder.AppendFormat("{0}{1}", b, delimiter);
			}
			// Drops the trailing delimiter, so {1, 20} with ',' gives "1,20".
			deviceStringBuilder.Remove((deviceStringBuilder.Length - 1), 1);
			return deviceStringBuilder.ToString();
		}
	}
}
