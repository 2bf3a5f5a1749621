/*
 * Parses a license key entirely in the constructor. It first swaps the first eight characters with
 * positions near the end. It then checks a trailing eight-hex-digit checksum over the rest and
 * reads version, key type, subtype, company name, seat count, timeout and two dates at fixed
 * offsets. Offsets are counted from the start, from the first dash or from the end of the
 * checksum-free text. Every property is set privately during that single pass, and any malformed
 * input throws, so an instance that exists has passed every check. IsTrial is derived from the
 * parsed KeyType.
 */
using CyviNo.Cryptography;
using System;
using System.Linq;
using System.Text;

namespace CyviNo
{
    public class LicenseKey
    {
        /// <summary>
        /// True for the three trial key types; every other KeyTypes value counts as a full license.
        /// </summary>
        public bool IsTrial
        {
            get
            {
                return KeyType == KeyTypes.Trial30Days ||
                       KeyType == KeyTypes.TrialDeployTimeout ||
                       KeyType == KeyTypes.TrialDeployTimeoutAndKillOS ? true : false;
            }
        }

        /// <summary>
        /// The key exactly as passed in, before the character swap; the version-marker check at the
        /// end of the constructor runs on this raw form.
        /// </summary>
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

        public KeyTypes KeyType { get; private set; }
        public KeySubTypes KeySubType { get; private set; }
        public DateTime ExpirationDate { get; private set; }
        public DateTime UpdateExpirationDate { get; private set; }
        
        /// <summary>
        /// Callers detect an invalid key by catching the exception thrown here; a null argument
        /// fails at the first Length access with NullReferenceException rather than one of these
        /// messages.
        /// </summary>
        public LicenseKey(string licenseKey)
        {
            if (licenseKey.Length == 0)
                throw new Exception("License Key is empty.");

            // The 35-character floor keeps the two swap regions apart: the tail positions reach
            // down to length-15, which is at least 20, so they never overlap indices 0 to 7.
            if (licenseKey.Length < 35)
                throw new Exception("License Key length is not sufficient.");

            this.EncryptedKey = licenseKey;

            int keyLength = licenseKey.Length;
            char[] chars = licenseKey.ToCharArray();

            // Swaps each of the first eight characters with every second character counting back
            // from the end: for a 35-character key, index 0 trades with 34, 1 with 32 and 7 with
            // 20. Reading from EncryptedKey rather than chars keeps each swap using the original
            // characters.
            for (int index = 0; index < 8; index++)
            {
                chars[keyLength - (1 + (index * 2))] = this.EncryptedKey[index];
                chars[index] = this.EncryptedKey[keyLength - (1 + (index * 2))];
            }

            this.DecryptedKey = new string(chars);
            // The last eight characters of the unscrambled key are the checksum as hex text;
            // everything before them is what it covers and is also where the dates below are read
            // from.
            this.DecryptedKeyWithoutCRC = this.DecryptedKey.Substring(0, this.DecryptedKey.Length - 8);
            this.DecryptedKeyCRC = this.DecryptedKey.Substring(this.DecryptedKey.Length - 8);

            // Check CRC

            Byte[] byteArray = new UTF8Encoding(true).GetBytes(this.DecryptedKeyWithoutCRC);
            UInt32 calculatedCRC = BBCRC32.Hash(0, byteArray);
            // A non-hex checksum throws FormatException here, outside the parsing try block, so it
            // surfaces unwrapped.
            UInt32 keyCRC = Convert.ToUInt32(this.DecryptedKeyCRC, 16);

            if (keyCRC != calculatedCRC)
                throw new Exception("License Key CRC is invalid.");

            // Parse the License Key

            bool error = false;

            int major;
            int minor;
            int part;
            int build;

            try
            {
                string dat = DecryptedKey.Substring(0, 8);

                if (dat[0] != '0')
                {
                    if (!int.TryParse(dat.Substring(0, 1), out major)) error = true;
                    if (!int.TryParse(dat.Substring(1, 1), out minor)) error = true;
                    if (!int.TryParse(dat.Substring(2, 2), out build)) error = true;
                    if (!int.TryParse(dat.Substring(4, 2), out part)) error = true;

                    this.MajorVersion = major;
                    this.MinorVersion = minor;
                    this.BuildVersion = build;
                    this.PartVersion = part;

                    this.DATVersion = String.Format("{0}.{1}.{2}.{3}", this.MajorVersion.ToString("0"),
                                                                       this.MinorVersion.ToString("0"),
                                                                       this.BuildVersion.ToString("00"),
                                                                       this.PartVersion.ToString("00"));
                }
                else
                {
                    // With a leading zero the layout is MM, mm, PPPP: "04060012" gives
                    // "04.06.0012", and BuildVersion stays 0.
                    if (!int.TryParse(dat.Substring(0, 2), out major)) error = true;
                    if (!int.TryParse(dat.Substring(2, 2), out minor)) error = true;
                    if (!int.TryParse(dat.Substring(4, 4), out part)) error = true;

                    this.MajorVersion = major;
                    this.MinorVersion = minor;
                    this.PartVersion = part;

                    this.DATVersion = String.Format("{0}.{1}.{2}", this.MajorVersion.ToString("00"),
                                                                   this.MinorVersion.ToString("00"),
                                                                   this.PartVersion.ToString("0000"));
                }
                

                if (error)
                    throw new Exception();
            }
            catch (Exception e)
            {
                // Wraps both the empty throw above and any out-of-range Substring under one
                // message, keeping the cause as the inner exception.
                throw new Exception("Error parsing License Key.", e);
            }

            // The first dash anchors the next fields: subtype at dash-4, type digit at dash-3,
            // name length at dash-2 and dash-1, company name from dash+5. With no dash the index
            // is -1 and the Substring below throws ArgumentOutOfRangeException.
            int dash2 = DecryptedKey.IndexOf('-');

            int type;
            if (!int.TryParse(DecryptedKey.Substring(dash2-3, 1), out type))
                throw new Exception("Error parsing KeyType.");

            if (!Enum.IsDefined(typeof(KeyTypes), type))
                throw new Exception("License Key Type is invalid.");

            this.KeyType = (KeyTypes)type;

            // Only when all three bounds hold does the key carry no subtype and default to
            // Standard; for the leading-zero layout BuildVersion is 0, so major and minor alone
            // decide.
            if (this.MajorVersion <= 4 && this.MinorVersion <= 6 && this.BuildVersion < 2)
            {
                this.KeySubType = KeySubTypes.Standard;
            }
            else
            {
                // The subtype is the character's code point, not a digit: 'A' yields 65, which
                // must be a defined KeySubTypes value.
                ushort subtype = DecryptedKey[dash2 - 4];
                if (!Enum.IsDefined(typeof(KeySubTypes), (int)subtype))
                    throw new Exception("License Key SubType is invalid.");

                this.KeySubType = (KeySubTypes)subtype;
            }

            int length;
            // The company name takes length-4 characters starting five past the dash, and the
            // four-digit seat count starts at dash+length+2. With length 12 the name spans dash+5
            // to dash+12 and the seats start at dash+14, one character after the name.
            int.TryParse(DecryptedKey.Substring(dash2 + -2, 2), out length);
            this.RegisteredCompanyName = DecryptedKey.Substring(dash2 + 5, length - 4);

            int seats;
            if (!int.TryParse(DecryptedKey.Substring((dash2 + length + 2), 4), out seats))
                throw new Exception("Error parsing Seat Count.");

            this.SeatCount = seats;

            // Read backwards from the end of the checksum-free text: the last six characters are
            // the expiration as MMDDYY, the six before are the update expiration, and the two
            // before those are the timeout days.
            string datePart = this.DecryptedKeyWithoutCRC.Substring(this.DecryptedKeyWithoutCRC.Length - 6, 6);

            // error is still false here, because any earlier failure already threw.
            if (!int.TryParse(datePart.Substring(0, 2), out  major)) error = true;  // Month
            if (!int.TryParse(datePart.Substring(2, 2), out  minor)) error = true;  // Day
            if (!int.TryParse(datePart.Substring(4, 2), out  build)) error = true;  // Year

            if (error)
                throw new Exception("Error parsing License Key Expiration.");

            // The two-digit year is offset from 2000; an impossible month or day throws
            // ArgumentOutOfRangeException from the DateTime constructor instead of the parse
            // message.
            this.ExpirationDate = new DateTime(build + 2000, major, minor);
            
            datePart = this.DecryptedKeyWithoutCRC.Substring(this.DecryptedKeyWithoutCRC.Length - 12, 6);

            if (!int.TryParse(datePart.Substring(0, 2), out  major)) error = true;  // Month
            if (!int.TryParse(datePart.Substring(2, 2), out  minor)) error = true;  // Day
            if (!int.TryParse(datePart.Substring(4, 2), out  build)) error = true;  // Year

            if (error)
                throw new Exception("Error parsing License Key Update Expiration.");

            this.UpdateExpirationDate = new DateTime(build + 2000, major, minor);

            datePart = this.DecryptedKeyWithoutCRC.Substring(this.DecryptedKeyWithoutCRC.Length - 14, 2);

            int timeoutdays;
            if (!int.TryParse(datePart, out timeoutdays))
                throw new Exception("Error parsing License Key TimeOut.");

            this.TimeoutDays = timeoutdays;
            

            // These last checks run only after full parsing succeeds, so a malformed key reports
            // its parse error first.
            if (this.DATVersion == "3.0.00.00")
                throw new Exception("License Key is invalid.");

            // The version marker is searched for anywhere in the raw input, not in the unscrambled
            // text.
            if (!licenseKey.Contains("!v3!") && !licenseKey.Contains("!v4!"))
                throw new Exception("License Key is invalid.");
        }
    }
}
