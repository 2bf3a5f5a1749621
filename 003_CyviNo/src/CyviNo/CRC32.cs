/*
 * Computes a 32-bit CRC over byte arrays, strings or file contents, most significant bit first,
 * with polynomial 0x4C11DB7, a starting value of 0 and no final inversion. The static constructor
 * fills a 256-entry lookup table once. Each getCRC overload then consumes one byte per step, and
 * its crc argument lets callers continue a running value across chunks, as GetFileCrc does over 16
 * KB pieces.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace CyviNo
{
	public static class CRC32 {
		/// <summary>
		/// Entry n holds the register value after shifting byte n, placed in the top 8 bits,
		/// through eight polynomial steps.
		/// </summary>
		private static readonly uint[] crc_table;
		
		static CRC32() {
			crc_table = new uint[256];
			
			for (uint i = 0; i < 256; i++) {
				// Each step shifts left and XORs in the polynomial whenever a 1 leaves bit 31. For
				// i = 1 the bit reaches bit 31 after seven shifts, and the eighth shift gives
				// 0x04C11DB7.
				uint bit = (i << 24);
				
				for (uint j = 0; j < 8; j++) {
					if ((bit & 0x80000000) != 0) {
						bit = ((bit << 1) ^ 0x4C11DB7);
					} else {
						bit <<= 1;
					}
				}
				
				crc_table[i] = bit;
			}
			
			crc_table[0] = 0x4C11DB7;
		}
		
		public static uint getCRC(uint crc, byte[] ptr, uint sz) {
			uint hash;
			uint i = 0;
			uint length = sz;
			
			while (length-- != 0) {
				// The top byte of the running CRC XOR the next input byte picks the table entry,
				// which replaces the 8 bits shifted out.
				hash = ((crc >> 24) ^ ptr[i++]) & 0xFF;
				crc = (crc << 8) ^ crc_table[hash];
			}

			return crc;
		}

		public static uint GetCrc(byte[] bytes) {
			return getCRC(0, bytes, (uint)bytes.Length);
		}

		/// <summary>
		/// Only the low 8 bits of each char take part, so characters above U+00FF count as their
		/// low byte.
		/// </summary>
		public static uint getCRC(uint crc, string ptr) {
			int hash;
			int i = 0;
			int length = ptr.Length;
			
			while (length-- > 0) {
				hash = ((int)(crc >> 24) ^ ptr[i++]) & 0xFF;
				crc = (crc << 8) ^ crc_table[hash];
			}

			return crc;
		}

		[Obsolete("Use GetFileCrc() instead.")]
		public static uint getFileCRC(string srcFile) {
			using (FileStream inputStream = new FileStream(srcFile, FileMode.Open, FileAccess.Read)) {
				int length = (int)inputStream.Length;
			    byte[] fileBytes = new byte[length];
		        inputStream.Read(fileBytes, 0, length);
	        	inputStream.Close();

	        	return getCRC(0, fileBytes, (uint)length);
			}
		}

		public static uint GetFileCrc(string srcFile) {
			uint crc = 0;

			// Passing each block's running CRC into the next gives the same value as hashing the
			// whole file in one buffer. A zero-byte read ends the loop early if the file shrinks
			// while it is being read.
			using (FileStream inputStream = new FileStream(srcFile, FileMode.Open, FileAccess.Read, FileShare.Read, 16 * 1024)) {
				byte[] buffer = new byte[16*1024];
				uint bytesRead = 0;
				long bytesLeft = inputStream.Length;

				while (bytesLeft > 0) {
					bytesRead = (uint)inputStream.Read(buffer, 0, 16 * 1024);

					if (bytesRead == 0)
						break;

					bytesLeft -= bytesRead;
                    crc = CRC32.getCRC(crc, buffer, bytesRead);
				}
			}
			
			return crc;
		}
	}
}
