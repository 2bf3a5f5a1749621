/*
 * Parses a license key string into typed fields, throwing Exception with a descriptive message at
 * the first check that fails. The constructor undoes a character swap and verifies a trailing
 * 8-digit hex CRC32. It then reads fields at fixed offsets: the version at the start, then the key
 * type, subtype and a length just before the first '-'. After that '-' come the company name and
 * seat count, and the timeout and two dates are counted back from the CRC. Every property is set
 * only in the constructor.
 */
using System;
using System.Text;

using CyviNo.Cryptography;

namespace CyviNo {
	public class LicenseKey {
		public string EncryptedKey { get; private set; }
		public string DecryptedKey { get; private set; }
		public string DecryptedKeyWithoutCRC { get; private set; }
		public string DecryptedKeyCRC { get; private set; }
		public string RegisteredCompanyName { get; private set; }
		public string DATVersion { get; private set; }
		public int MajorVersion { get; private set; }
		public int MinorVersion { get; private set; }
		public int PartVersion { get; private set; }
		public int BuildVersion { get; private set; }
		public int SeatCount { get; private set; }
		public int TimeoutDays { get; private set; }
		public bool IsTrial {
			get { return (KeyType == KeyTypes.TrialNoTimeout || KeyType == KeyTypes.TrialDeployTimeout || KeyType == KeyTypes.TrialDeployTimeoutAndKillOS); }
		}
		public KeyTypes KeyType { get; private set; }
		public KeySubTypes KeySubType { get; private set; }
		public DateTime ExpirationDate { get; private set; }
		public DateTime UpdateExpirationDate { get; private set; }

		public LicenseKey(string licenseKey) {
			byte[] keyBytes;
			uint checksum;
			bool failure;
			int validationDelimiter;

			if (licenseKey.Length == 0)  {
				throw new Exception("License Key is empty.");
			}
			// With 35 or more characters, the swap's front range (indexes 0-7) and back range
			// (Length-15 to Length-1) cannot overlap.
			if (licenseKey.Length < 35) {
				throw new Exception("License Key length is not sufficient.");
			}
			
			this.EncryptedKey = licenseKey;

			int licenseKeyLength = licenseKey.Length;
			char[] licenseKeyArray = licenseKey.ToCharArray();
			// Swaps character i with character Length-1-2i for i = 0..7, reading from the
			// untouched EncryptedKey; with length 40, index 0 trades with 39, 1 with 37 and 7 with
			// 25.
			for (int i = 0; i < 8; i++) {
				licenseKeyArray[(licenseKeyLength - (1 + (i * 2)))] = this.EncryptedKey[i];
				licenseKeyArray[i] = this.EncryptedKey[(licenseKeyLength - (1 + (i * 2)))];
			}
			this.DecryptedKey = (new string(licenseKeyArray));
			// The last 8 characters are the CRC in hex, and every end-relative offset below is
			// counted from the text before them.
			this.DecryptedKeyWithoutCRC = DecryptedKey.Substring(0, DecryptedKey.Length - 8);
			this.DecryptedKeyCRC = DecryptedKey.Substring(DecryptedKey.Length - 8);

			// Decode
			keyBytes = (new UTF8Encoding(true)).GetBytes(DecryptedKeyWithoutCRC);
			checksum = BBCRC32.Hash(0, keyBytes);
			// Convert.ToUInt32 with base 16 throws FormatException on non-hex text rather than
			// reaching the CRC message.
			if (Convert.ToUInt32(DecryptedKeyCRC, 16) != checksum)
				throw new Exception("License Key CRC is invalid.");

			failure = false;
			try {
				string versionString;
				versionString = DecryptedKey.Substring(0, 8);
				if (versionString[0] == '0') {
					if (Int32.TryParse(versionString.Substring(0, 2), out validationDelimiter) == false)
						failure = true;
					MajorVersion = validationDelimiter;
					if (Int32.TryParse(versionString.Substring(2, 2), out validationDelimiter) == false)
						failure = true;
					MinorVersion = validationDelimiter;
					if (Int32.TryParse(versionString.Substring(4, 4), out validationDelimiter) == false)
						failure = true;
					PartVersion = validationDelimiter;
					DATVersion = string.Format("{0}.{1}.{2}", MajorVersion.ToString("00"), MinorVersion.ToString("00"), PartVersion.ToString("0000"));
				} else {
					if (Int32.TryParse(versionString.Substring(0, 1), out validationDelimiter) == false)
						failure = true;
					MajorVersion = validationDelimiter;
					if (Int32.TryParse(versionString.Substring(1, 1), out validationDelimiter) == false)
						failure = true;
					MinorVersion = validationDelimiter;
					if (Int32.TryParse(versionString.Substring(2, 2), out validationDelimiter) == false)
						failure = true;
					BuildVersion = validationDelimiter;
					if (Int32.TryParse(versionString.Substring(4, 2), out validationDelimiter) == false)
						failure = true;
					PartVersion = validationDelimiter;
					DATVersion = string.Format("{0}.{1}.{2}.{3}", MajorVersion.ToString("0"), MinorVersion.ToString("0"), BuildVersion.ToString("00"), PartVersion.ToString("00"));
				}
				
				if (failure)
					throw new Exception();
			} catch (Exception ex) {
				// Rewraps any exception, including the bare one thrown for a failed TryParse, and
				// keeps it as InnerException.
				throw new Exception("Error parsing License Key.", ex);
			}
			int firstDelimiter;
			// The key type is the single digit three characters before the first '-', and it must
			// be a defined KeyTypes value.
			firstDelimiter = DecryptedKey.IndexOf('-');

			if (Int32.TryParse(DecryptedKey.Substring(firstDelimiter - 3, 1), out validationDelimiter)) {
				if (!Enum.IsDefined(typeof(KeyTypes), validationDelimiter)) {
					throw new Exception("License Key Type is invalid.");
				} else {
					KeyType = (KeyTypes)validationDelimiter;
				}
			} else {
				throw new Exception("Error parsing KeyType.");
			}

			// When Major is at most 4, Minor at most 6 and BuildVersion below 2, the key carries
			// no subtype character and defaults to Standard. Otherwise the subtype is the raw
			// character code four places before the '-', so 'A' would need a KeySubTypes value of
			// 65.
			if (MajorVersion <= 4 && MinorVersion <= 6 && BuildVersion < 2) {
				KeySubType = KeySubTypes.Standard;
			} else {
				//    Will ALWAYS only be a single valid 7-bit character, so we can use a ushort even for UTF8 or ASCII Strings
				ushort keySubTypeInt;
				if (!Enum.IsDefined(typeof(KeySubTypes), (int)(keySubTypeInt = DecryptedKey[firstDelimiter - 4]))) {
					throw new Exception("License Key SubType is invalid.");
				}
				KeySubType = (KeySubTypes)keySubTypeInt;
			}

			// The two digits right before the '-' give a length n. The company name is n-4
			// characters starting 5 past the '-', and the 4-digit seat count starts n+2 past it;
			// with n=12, the name sits at offsets 5-12 and the seats at 14-17.
			Int32.TryParse(DecryptedKey.Substring(firstDelimiter - 2, 2), out validationDelimiter);
			RegisteredCompanyName = DecryptedKey.Substring(firstDelimiter + 5, (validationDelimiter - 4));

			// [Seat Count]
			if (Int32.TryParse(DecryptedKey.Substring(firstDelimiter + validationDelimiter + 2, 4), out validationDelimiter)) {
				SeatCount = validationDelimiter;
			} else {
				throw new Exception("Error parsing Seat Count.");
			}

			// [License Expires On]
			string expiresDateS;

			// The 6 characters before the CRC hold the expiration as two-digit month, day and
			// year, with the year taken as 2000-based. An impossible month or day makes the
			// DateTime constructor throw ArgumentOutOfRangeException.
			expiresDateS = DecryptedKeyWithoutCRC.Substring(DecryptedKeyWithoutCRC.Length - 6, 6);
			failure = false;
			if (Int32.TryParse(expiresDateS.Substring(0, 2), out validationDelimiter) == false)
				failure = true;
			int month = validationDelimiter;
			if (Int32.TryParse(expiresDateS.Substring(2, 2), out validationDelimiter) == false)
				failure = true;
			int day = validationDelimiter;
			if (Int32.TryParse(expiresDateS.Substring(4, 2), out validationDelimiter) == false)
				failure = true;
			int year = validationDelimiter;
			if (failure == true)
				throw new Exception("Error parsing License Key Expiration.");
			
			ExpirationDate = new DateTime(year + 2000, month, day);

			// [Update Expires On]
			string updateExpiresDateS;

			// The update expiration uses the same layout in the 6 characters before the
			// expiration, and the timeout days sit in the 2 characters before those.
			updateExpiresDateS = DecryptedKeyWithoutCRC.Substring(DecryptedKeyWithoutCRC.Length - 12, 6);
			failure = false;
			if (Int32.TryParse(updateExpiresDateS.Substring(0, 2), out validationDelimiter) == false)
				failure = true;
			month = validationDelimiter;
			if (Int32.TryParse(updateExpiresDateS.Substring(2, 2), out validationDelimiter) == false)
				failure = true;
			day = validationDelimiter;
			if (Int32.TryParse(updateExpiresDateS.Substring(4, 2), out validationDelimiter) == false)
				failure = true;
			year = validationDelimiter;
			if (failure == true)
				throw new Exception("Error parsing License Key Update Expiration.");

			UpdateExpirationDate = new DateTime(year + 2000, month, day);

			if (Int32.TryParse(DecryptedKeyWithoutCRC.Substring(DecryptedKeyWithoutCRC.Length - 14, 2), out validationDelimiter) == false) {
				throw new Exception("Error parsing License Key TimeOut.");
			}
			TimeoutDays = validationDelimiter;

			// This is terrible, but has to be done for older CALVENIX versions
			if (DATVersion == "3.0.00.00")
				throw new Exception("License Key is invalid.");

			// More validation
			if(!EncryptedKey.Contains("!v3!") && !EncryptedKey.Contains("!v4!")) {
				// The marker test runs on EncryptedKey, the text as received, not on the swapped
				// DecryptedKey.
				throw new Exception("License Key is invalid.");
			}
		}
	}
}
