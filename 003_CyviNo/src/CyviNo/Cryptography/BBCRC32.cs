using System;
using System.Linq;
using System.IO;

namespace CyviNo.Cryptography {
	/// <summary>
	/// Class calculates a table driven CRC32 over byte buffers and files
	/// </summary>
	public static class BBCRC32 {
		/// <summary>
		/// This polynomial is processed MSB-first with no bit reflection, and no final XOR is
		/// applied anywhere.
		/// </summary>
		const UInt32 polynomial = 0x04c11db7;
		static readonly UInt32[] crc_table;

		static BBCRC32() {
			//Create the precalc table for the specified polynomial
			crc_table = new UInt32[256];
			UInt32 crc;
			for (int i = 0; i < 256; ++i) {
				// The table index goes into the top byte, so each entry is that byte shifted
				// through eight polynomial steps.
				crc = (uint)(i << 24);
				for (int j = 0; j < 8; ++j)
					crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ polynomial : crc << 1;
				crc_table[i] = crc;
			}
			crc_table[0] = 0x04c11db7;
		}

		/// <summary>
		/// The crc argument is the running value, so a buffer can be hashed in pieces by passing
		/// back each result. An empty buffer returns crc unchanged.
		/// </summary>
		public static UInt32 Hash(UInt32 crc, byte[] buf) {
			if (buf == null) throw new ArgumentNullException("buf");
			int idx;
			for (int i = 0; i < buf.Length; ++i) {
				// The & binds before ^, so the index is the top byte of crc XOR the input byte,
				// always 0 to 255.
				idx = (int)((crc >> 24) ^ buf[i] & 0xff);
				crc = (crc << 8) ^ crc_table[idx];
			}
			return crc;
		}

		/// <summary>
		/// Open the referenced file and calcualte the CRC32
		/// </summary>
		/// <param name="path">File to hash</param>
		/// <returns>32-bit CRC value</returns>
		public static UInt32 Hash(string path) {
			if (string.IsNullOrWhiteSpace(path))
				throw new ArgumentNullException("Path", "The provided file path cannot be NULL or whitespace.");
			if (File.Exists(path) == false)
				throw new FileNotFoundException("The provided file path does not exist or cannot be found.", path);
			int bufSize = 4096;
			byte[] buf;						//Buffer to temporarly hold read data
			// The seed is 0, so an empty file returns 0.
			uint crc = 0;					//Partial result to pass in
											//Open the file for reading and read it
			using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read)) {
				//Slide to last section of file that is less than our buffer
				if (fs.Length - fs.Position < bufSize) bufSize = (int)(fs.Length - fs.Position);
                //Read from the file setting the CRC value as we go along
                buf = new byte[bufSize];
				// Each read is sized to the bytes left, so the final pass never hashes stale bytes
				// from a longer buffer.
				while (fs.Read(buf, 0, bufSize) > 0) {
					crc = Cryptography.BBCRC32.Hash(crc,buf);
					if (fs.Length - fs.Position < bufSize) {
						bufSize = (int)(fs.Length - fs.Position);
						buf = new byte[bufSize];
					}
				}
				return crc;
			}
		}
	}
}
