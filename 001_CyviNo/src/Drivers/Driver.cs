/*
 * Loads a driver INF from disk and derives an analysis from it: distinct hardware and compatible
 * IDs, whether the package counts as universal, extension or firmware, which Windows versions,
 * architectures and build ranges it targets, whether SetupAPI finds it signed for each platform,
 * and which of its source files exist. The constructor runs the analysis steps once, in a fixed
 * order, because later steps read earlier results. Problems found during analysis are gathered as
 * text in Warnings and Errors. The report, log and rank methods then read only this stored state.
 */
using CyviNo.Cryptography;
using CyviNo.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using CyviNo.Win32.WinNT;


namespace CyviNo.Drivers
{
    public class Driver
    {
        /// <summary>
        /// Printed as the Version line at the top of GetAnalysisReport's output. It is separate
        /// from INF.Version, which the report prints further down.
        /// </summary>
        public const string DriverRevision = "0.0.0.5";
        public string Path { get; private set; }

        /// <summary>
        /// Parsed once by the constructor from Path. Every analysis step and the report read
        /// manufacturers, sections, catalog names and source-disk entries from this object.
        /// </summary>
        public INF INF { get; private set; }


        /// <summary>
        /// Set by AnalyzeSupportedPlatforms when any model's target carries a ProductType or a
        /// SuiteMask. It stays false otherwise and is not printed in the report.
        /// </summary>
        public bool HasProductTypeAndOrSuiteMaskFlags { get; private set; }
        /// <summary>
        /// Result of AnalyzeDriverIsUniversal. It starts true there, and any disqualifying section,
        /// targeting flag, directive or destination directory clears it.
        /// </summary>
        public bool IsUniversalDriver { get; private set; }
        /// <summary>
        /// True only for a universal driver whose class name is Extension, whose class GUID matches
        /// the fixed value and whose INF has an extension ID.
        /// </summary>
        public bool IsExtensionDriver { get; private set; }
        /// <summary>
        /// True only when the class name is Firmware and the class GUID matches the fixed value
        /// checked in AnalyzeDriverHasFirmwarePayload.
        /// </summary>
        public bool HasFirmwarePayload { get; private set; }

        /// <summary>
        /// Holds analysis-level findings. The INF parser keeps its own Warnings and Errors, and the
        /// report prints the two sets under separate headings. Entries carry the "[Driver]" prefix
        /// and can repeat, because several checks run once per section, directive or platform.
        /// </summary>
        public List<string> Warnings { get; private set; } = new List<string>();
        public List<string> Errors { get; private set; } = new List<string>();


        /// <summary>
        /// Holds one entry per distinct Windows version and architecture pair. Entries are created
        /// through AddSupportedPlatform, so a repeat reuses the same object.
        /// AnalyzeSupportedPlatforms replaces the list with a sorted copy, and
        /// AnalyzeDriverSignature then fills Signed and DigitalSigner on each entry.
        /// </summary>
        public List<SupportedPlatform> SupportedPlatforms { get; private set; } = new List<SupportedPlatform>();
        /// <summary>
        /// The first entry is the INF itself. After it come only the source-disk files that were
        /// found on disk, in INF order. Files that could not be found appear in Errors instead.
        /// </summary>
        public List<SourceFile> SourceFiles { get; private set; } = new List<SourceFile>();

        /// <summary>
        /// Distinct, sorted hardware IDs from every device of every model. CompatibleIDs is filled
        /// the same way from the devices' compatible IDs. GetWindowsDriverRank searches both lists
        /// ignoring case.
        /// </summary>
        public List<string> HardwareIDs { get; private set; } = new List<string>();
        public List<string> CompatibleIDs { get; private set; } = new List<string>();

        /// <summary>
        /// A Windows version and architecture that the driver targets. For version values of 64 or
        /// above, the entry also tracks build numbers. Lower versions leave the build sets and
        /// ranges empty.
        /// </summary>
        public class SupportedPlatform
        {
            public CyviNo.Enumerations.Platforms.Architectures Architecture { get; set; }
            public CyviNo.Enumerations.Platforms.WindowsVersions WindowsVersion { get; set; }

            public bool Signed { get; set; }


            /// <summary>
            /// Builds at which support starts. Each comes from a model target, or is 0 when the
            /// model gives no build. The set is sorted ascending, so range construction can walk it
            /// in order.
            /// </summary>
            public SortedSet<int?> SupportedBuilds { get; set; } = new SortedSet<int?>();
            /// <summary>
            /// Builds named by prohibited models for this platform, with 0 when a model gives none.
            /// Each one ends any supported range that starts below it.
            /// </summary>
            public SortedSet<int?> ProhibitedBuilds { get; set; } = new SortedSet<int?>();
            /// <summary>
            /// Inclusive build ranges derived from the two sets above. A null upper bound means the
            /// range is open and is printed as "*". Example: supported {0, 17763} with prohibited
            /// {22000} gives 0 to 17762 and 17763 to 21999.
            /// </summary>
            public List<KeyValuePair<int /*lower*/, int? /*upper*/>> BuildRanges { get; set; } = new List<KeyValuePair<int, int?>>();


            /// <summary>
            /// Holds the signer name reported by SetupAPI when Signed is set. After a failed
            /// verification it holds the Win32 error message instead. It stays empty when no
            /// catalog exists or no error code was returned.
            /// </summary>
            public string DigitalSigner { get; set; } = string.Empty;
        }

        /// <summary>
        /// A package file that was located on disk. Its size and hashes are measured from the
        /// actual file rather than taken from INF records.
        /// </summary>
        public class SourceFile
        {
            public string Name { get; set; } = string.Empty;

            public long Size { get; set; }

            /// <summary>
            /// Path relative to the INF's folder, made by combining the source disk path with the
            /// file's own subdirectory. It is empty for the INF itself.
            /// </summary>
            public string SubDirectory { get; set; } = string.Empty;
            public CyviNo.Enumerations.Platforms.Architectures Architecture { get; set; }

            /// <summary>
            /// Checksum computed by BBCRC32.Hash over the file's contents. The report prints it in
            /// decimal and as eight hex digits.
            /// </summary>
            public uint BBCRC32 { get; set; }
            public string MD5B64 { get; set; }
        }

        /// <summary>
        /// Validates the path, parses the INF and runs every analysis step before returning, so a
        /// constructed Driver is fully populated. There is no try/catch, so exceptions from
        /// parsing, hashing or SetupAPI interop propagate out of the constructor.
        /// </summary>
        public Driver(string infPath)
        {
            if (string.IsNullOrEmpty(infPath))
            {
                // A null or empty path is reported as NullReferenceException rather than as an
                // argument exception, so callers catching by type must expect this one.
                throw new NullReferenceException("The provided INF path was NULL or empty.");
            }

            if (!System.IO.File.Exists(infPath))
            {
                throw new System.IO.FileNotFoundException("The provided INF was not found: " + infPath);
            }

            this.Path = infPath;
            this.INF = new INF(this.Path);

            // The order matters. AnalyzeDriverIsExtension reads IsUniversalDriver, which is set
            // just before it. AnalyzeDriverSignature only checks platforms that
            // AnalyzeSupportedPlatforms has already added. Moving either step earlier would leave
            // it working on default values.
            this.AggregateDeviceIDs();
            this.AnalyzeDriverIsUniversal();
            this.AnalyzeDriverIsExtension();
            this.AnalyzeDriverHasFirmwarePayload();
            this.AnalyzeSupportedPlatforms();
            this.AnalyzeDriverSignature();
            this.VerifySourceFiles();
            // Called only after every analysis step has finished reading the INF.
            // GetAnalysisReport still reads INF properties afterwards.
            this.INF.Cleanup();
        }

        /*
         * Analysis and reporting functions.
         */

        public string GetAnalysisReport()
        {
            // Build the Analysis Report.
            var analysis = new StringBuilder();

            // Sections are written in a fixed order: header, INF properties, catalog names, IDs,
            // platforms, manufacturer tree, raw SourceDisks records, located files, then INF and
            // Driver warnings and errors. The method reads only stored state, so it can be called
            // any number of times after construction.
            analysis.AppendLine("Next-Generation Driver Parsing & Analysis");
            analysis.AppendLine("Version: " + DriverRevision);
            analysis.AppendLine();




            analysis.AppendLine("Path:\t\t\t" + this.Path);
            analysis.AppendLine("Provider:\t\t" + this.INF.Provider);
            analysis.AppendLine("Signature:\t\t" + this.INF.Signature);
            analysis.AppendLine($"INF Style:\t\t{this.INF.Style}");
            // A null INF date falls back to DateTime(0), so the report shows 1 January of year 1
            // in the current culture's short date format rather than throwing.
            analysis.AppendLine("Date:\t\t\t" + (this.INF.Date ?? new DateTime(0)).ToShortDateString());
            analysis.AppendLine($"Version:\t\t{this.INF.Version}");
            analysis.AppendLine("Class:\t\t\t" + this.INF.ClassName);
            analysis.AppendLine($"Class Version:\t\t{this.INF.ClassVersion}");
            analysis.AppendLine($"Class GUID:\t\t{this.INF.ClassGUID}");
            analysis.AppendLine($"Universal:\t\t{this.IsUniversalDriver}");
            analysis.AppendLine($"Has Firmware Payload:\t{this.HasFirmwarePayload}");
            analysis.AppendLine($"Extension:\t\t{this.IsExtensionDriver}");
            analysis.AppendLine($"Extension ID:\t\t{this.INF.ExtensionID}");
            analysis.AppendLine();




            analysis.AppendLine("Catalog Files:");
            analysis.AppendLine();
            analysis.AppendLine("\tCatalog File:\t\t" + this.INF.CatalogFiles.CatalogFile);
            analysis.AppendLine("\tCatalog File (NT):\t" + this.INF.CatalogFiles.CatalogFile_NT);
            analysis.AppendLine("\tCatalog File (NTX86):\t" + this.INF.CatalogFiles.CatalogFile_NTX86);
            analysis.AppendLine("\tCatalog File (AMD64):\t" + this.INF.CatalogFiles.CatalogFile_NTAMD64);
            analysis.AppendLine("\tCatalog File (NTIA64):\t" + this.INF.CatalogFiles.CatalogFile_NTIA64);
            analysis.AppendLine("\tCatalog File (NTARM):\t" + this.INF.CatalogFiles.CatalogFile_NTARM);
            analysis.AppendLine("\tCatalog File (NTARM64):\t" + this.INF.CatalogFiles.CatalogFile_NTARM64);
            analysis.AppendLine();




            analysis.AppendLine("Hardware IDs:");
            analysis.AppendLine();

            foreach (string hardwareID in this.HardwareIDs)
            {
                analysis.AppendLine("\t" + hardwareID);
            }

            analysis.AppendLine();




            analysis.AppendLine("Compatible IDs:");
            analysis.AppendLine();

            foreach (string compatibleID in this.CompatibleIDs)
            {
                analysis.AppendLine("\t" + compatibleID);
            }

            analysis.AppendLine();




            analysis.AppendLine("Supported Platforms:");
            analysis.AppendLine();

            foreach (SupportedPlatform sp in this.SupportedPlatforms)
            {
                // Shows the enum value's descriptive text from GetDescription, followed by the raw
                // enum name in parentheses.
                analysis.AppendLine($"\tWindows Version:\t{CyviNo.Enumerations.Utilities.GetDescription(sp.WindowsVersion)} ({sp.WindowsVersion})");
                analysis.AppendLine($"\tArchitecture:\t\t{sp.Architecture}");

                // Only platforms with a version value of 64 or above get BuildRanges, so only
                // those print this line. An open upper bound prints as "*", giving output such as
                // "0 - 17762, 17763 - *".
                if (sp.BuildRanges.Count > 0)
                {
                    analysis.Append("\tBuild Range(s):\t\t");

                    for (var i = 0; i < sp.BuildRanges.Count; i++)
                    {
                        var lower = sp.BuildRanges[i].Key.ToString();
                        var upper = (sp.BuildRanges[i].Value.HasValue ? sp.BuildRanges[i].Value.Value.ToString() : "*");

                        analysis.Append(lower + " - " + upper);

                        if (i + 1 < sp.BuildRanges.Count)
                        {
                            analysis.Append(", ");
                        }
                    }

                    analysis.AppendLine();
                }

                analysis.AppendLine($"\tDigitally Signed:\t{sp.Signed}");
                // When the platform is unsigned, DigitalSigner holds the Win32 error message from
                // a failed verification. Otherwise it is empty, and the Error label is followed by
                // nothing.
                analysis.AppendLine((sp.Signed ? "\tDigital Signer:\t\t" : "\tError:\t\t\t") + sp.DigitalSigner);
                analysis.AppendLine();
            }




            analysis.AppendLine("Manufacturers:");
            analysis.AppendLine();

            // The manufacturer tree prints every device as parsed, including devices from
            // prohibited models and repeated IDs. This differs from the distinct ID lists above.
            foreach (INF.Manufacturer manufacturer in this.INF.Manufacturers)
            {
                analysis.AppendLine("\tName:\t\t\t" + manufacturer.Name);
                analysis.AppendLine("\tModels Section Name:\t" + manufacturer.ModelsSectionName);
                analysis.AppendLine();

                analysis.AppendLine("\tModels:");
                analysis.AppendLine();

                foreach (INF.Model model in manufacturer.Models)
                {
                    analysis.AppendLine($"\t\tArchitecture:\t\t{model.Architecture}");
                    analysis.AppendLine($"\t\tOS Major Version:\t{model.TargetOSVersion.OSMajorVersion}");
                    analysis.AppendLine($"\t\tOS Minor Version:\t{model.TargetOSVersion.OSMinorVersion}");
                    analysis.AppendLine($"\t\tProduct Type:\t\t{model.TargetOSVersion.ProductType}");
                    analysis.AppendLine($"\t\tSuite Mask:\t\t{model.TargetOSVersion.SuiteMask}");
                    analysis.AppendLine($"\t\tBuild Number:\t\t{model.TargetOSVersion.BuildNumber}");
                    analysis.AppendLine($"\t\tProhibited:\t\t{model.Prohibited}");
                    analysis.AppendLine();

                    analysis.AppendLine("\t\tDevices:");
                    analysis.AppendLine();

                    foreach (INF.Device device in model.Devices)
                    {
                        analysis.AppendLine("\t\t\tDescription:\t\t" + device.Description);
                        analysis.AppendLine("\t\t\tInstall Section Name:\t" + device.InstallSectionName);
                        analysis.AppendLine("\t\t\tHardware ID:\t\t" + device.HardwareID);

                        foreach (string compatibleID in device.CompatibleIDs)
                        {
                            analysis.AppendLine("\t\t\tCompatible ID:\t\t" + compatibleID);
                        }

                        analysis.AppendLine();
                    }
                }
            }



            analysis.AppendLine("Source Disks Names: (Parsed from the INF)");
            analysis.AppendLine();

            foreach (INF.SourceDisksName sdn in this.INF.SourceDisksNames)
            {
                analysis.AppendLine($"\tDisk ID:\t\t{sdn.DiskID}");
                analysis.AppendLine($"\tDisk Description:\t{sdn.DiskDescription}");
                analysis.AppendLine($"\tArchitecture:\t\t{sdn.Architecture}");
                analysis.AppendLine("\tPath:\t\t\t" + sdn.Path);
                analysis.AppendLine();
            }



            analysis.AppendLine("Source Disks Files: (Parsed from the INF)");
            analysis.AppendLine();

            foreach (INF.SourceDisksFile sdf in this.INF.SourceDisksFiles)
            {
                // These are the raw INF records. Size is the INF's own value and prints empty when
                // the INF gives none.
                analysis.AppendLine("\tFile Name:\t" + sdf.FileName);
                analysis.AppendLine("\tSub-directory:\t" + sdf.SubDirectory);
                analysis.AppendLine("\tSize:\t\t" + sdf.Size);
                analysis.AppendLine("\tArchitecture:\t" + sdf.Architecture);
                analysis.AppendLine("\tDisk ID:\t" + sdf.DiskID);
                analysis.AppendLine();
            }



            // Unlike the two raw INF sections above, this lists only the files that
            // VerifySourceFiles found, with their measured sizes and hashes. Its first entry is
            // the INF file.
            analysis.AppendLine("Source Files: (As interpretted from the INF's Source Disks Names and Source Disks Files Sections)");
            analysis.AppendLine("[Only Source Files that were able to be located are included here. Review the Warnings/Errors below for missing Source Files.]");
            analysis.AppendLine();

            foreach (SourceFile sf in this.SourceFiles)
            {
                analysis.AppendLine("\tFile Name:\t" + sf.Name);
                analysis.AppendLine("\tSub-directory:\t" + sf.SubDirectory);
                // Prints a human-readable size from CalculateBytesSuffix next to the exact byte
                // count. The "n0" format uses the current culture's group separators.
                analysis.AppendLine("\tSize:\t\t" + IO.Utilities.CalculateBytesSuffix(sf.Size) + " (" + sf.Size.ToString("n0") + " bytes)");
                analysis.AppendLine("\tArchitecture:\t" + sf.Architecture);
                // The checksum appears twice: in decimal, then as eight lowercase hex digits. For
                // example, 305419896 prints with (0x12345678).
                analysis.AppendLine("\tBBCRC-32:\t" + sf.BBCRC32 + " (" + string.Format("0x{0:x8}", sf.BBCRC32) + ")");
                analysis.AppendLine("\tMD5 (Base64):\t" + sf.MD5B64);
                analysis.AppendLine();
            }



            analysis.AppendLine("INF (Parsing) Warnings:");
            analysis.AppendLine();

            foreach (string warning in this.INF.Warnings)
            {
                analysis.AppendLine("\t" + warning);
            }

            analysis.AppendLine();




            analysis.AppendLine("Driver (Analysis) Warnings:");
            analysis.AppendLine();

            foreach (string warning in this.Warnings)
            {
                analysis.AppendLine("\t" + warning);
            }

            analysis.AppendLine();




            analysis.AppendLine("INF (Parsing) Errors:");
            analysis.AppendLine();

            foreach (string error in this.INF.Errors)
            {
                analysis.AppendLine("\t" + error);
            }

            analysis.AppendLine();




            analysis.AppendLine("Driver (Analysis) Errors:");
            analysis.AppendLine();

            foreach (string error in this.Errors)
            {
                analysis.AppendLine("\t" + error);
            }

            analysis.AppendLine();

            return analysis.ToString();
        }

        public void LogDriver(string path)
        {
            // Writes the full report to path through a StreamWriter, which creates the file or
            // overwrites an existing one with UTF-8 text. The using block closes the file even if
            // writing throws.
            using (StreamWriter sw = new StreamWriter(path))
            {
                sw.Write(this.GetAnalysisReport());
            }
        }

        /// <summary>
        /// Scores this driver for one concrete platform and device ID; a smaller value is a better
        /// match. Several fields are packed into one uint: bit 31 is the unsigned penalty,
        /// FeatureScore starts at bit 16, a match kind from 0 to 3 sits at bit 12, and a position
        /// modifier of up to 12 bits fills the low bits. isHardwareID tells whether the caller's
        /// deviceID is a hardware ID or a compatible ID.
        /// </summary>
        public uint GetWindowsDriverRank(CyviNo.Enumerations.Platforms.WindowsVersions windowsVersion, CyviNo.Enumerations.Platforms.Architectures architecture, string deviceID, bool isHardwareID)
        {
            // Ranking needs one specific version and architecture, so both zero and the All
            // wildcard are rejected with InvalidEnumArgumentException.
            if (windowsVersion == 0 || windowsVersion == CyviNo.Enumerations.Platforms.WindowsVersions.All)
            {
                throw new InvalidEnumArgumentException("windowsVersion", (int)windowsVersion, typeof(CyviNo.Enumerations.Platforms.WindowsVersions));
            }

            if (architecture == 0 || architecture == CyviNo.Enumerations.Platforms.Architectures.All)
            {
                throw new InvalidEnumArgumentException("architecture", (int)architecture, typeof(CyviNo.Enumerations.Platforms.Architectures));
            }

            bool considerUnsignedPenalty = true;
            uint combinedRank = 0x00000000;

            /* Preliminary Rank Considerations
             *
             * If the driver is not signed for the Supported Platform, a penalty of 2^31 (2147483648) applies.
            */

            foreach (SupportedPlatform sp in this.SupportedPlatforms)
            {
                // A platform entry counts when it equals the requested version and architecture,
                // or uses All for either one. The first signed match clears the penalty and ends
                // the search.
                if (windowsVersion == sp.WindowsVersion || sp.WindowsVersion == CyviNo.Enumerations.Platforms.WindowsVersions.All)
                {
                    if (architecture == sp.Architecture || sp.Architecture == CyviNo.Enumerations.Platforms.Architectures.All)
                    {
                        if(sp.Signed)
                        {
                            considerUnsignedPenalty = false;
                            break;
                        }
                    }
                }
            }

            if (considerUnsignedPenalty)
            {
                // Math.Pow returns the double 2147483648, which casts to 0x80000000. This sets
                // only the top bit of the rank.
                combinedRank |= (uint)Math.Pow(2, 31);
            }

            /* First Consideration (Features) 
             * 
             * Extract the FeatureScore value (hexadecimal) from the install section of the matching device.
             */

            uint sc = 0xFF;
            bool scoreFound = false;

            foreach (INF.Manufacturer m in this.INF.Manufacturers)
            {
                foreach (INF.Model model in m.Models)
                {
                    foreach (INF.Device d in model.Devices)
                    {
                        if (!scoreFound && (d.HardwareID.Equals(deviceID) || d.CompatibleIDs.Contains(deviceID)))
                        {
                            // The first device whose hardware ID or compatible IDs match deviceID
                            // exactly (case-sensitive here) supplies the score; later matches in
                            // another model or manufacturer are skipped. If no device matches, or
                            // FeatureScore is absent or not hex, sc stays 0xFF.
                            if (!uint.TryParse(this.INF.Sections[d.InstallSectionName].Find(k => k.Key.Equals("FeatureScore", StringComparison.InvariantCultureIgnoreCase)).Value?.FirstOrDefault(), NumberStyles.HexNumber, null, out sc))
                                sc = 0xFF;
                            scoreFound = true;
                            break;
                        }
                    }
                }
            }

            // * Now, shift the ‘sc’ value 16 bits to the left.
            sc <<= 16;
            // Example: FeatureScore = 80 parses as hex 0x80, shifts to 0x00800000 and is ORed in.
            // With no score, the default 0xFF becomes 0x00FF0000, which ranks worse than any
            // smaller explicit score when the other fields are equal.
            combinedRank |= sc;

            // Second Consideration (Device ID matching)

            bool matchIsHardware = false;
            uint primaryRank;
            // The four branches cross the caller's kind of ID with where this INF lists it. 0 is a
            // hardware ID found among the hardware IDs, 1 a hardware ID found among the compatible
            // IDs, 2 a compatible ID found among the hardware IDs, and 3 a compatible ID found
            // among the compatible IDs. The lookups ignore case and use the aggregated lists.
            if (isHardwareID && this.HardwareIDs.Contains(deviceID, StringComparer.InvariantCultureIgnoreCase))
            {
                primaryRank = 0;
            }
            else if (isHardwareID && this.CompatibleIDs.Contains(deviceID, StringComparer.InvariantCultureIgnoreCase))
            {
                primaryRank = 1;
            }
            else if (!isHardwareID && this.HardwareIDs.Contains(deviceID, StringComparer.InvariantCultureIgnoreCase))
            {
                primaryRank = 2;
            }
            else if (!isHardwareID && this.CompatibleIDs.Contains(deviceID, StringComparer.InvariantCultureIgnoreCase))
            {
                primaryRank = 3;
                matchIsHardware = true;
            }
            else
            {
                // An ID the INF does not list gets the worst possible rank value.
                return uint.MaxValue; // This should not be possible, but just in case...
            }

            // Determine the primaryModifier from the matching device entry in the INF.

            uint primaryModifier = 0;
            // modCounter counts the devices before the first match, across every model and
            // manufacturer.
            uint modCounter = 0;
            bool modifierFound = false;

            foreach (INF.Manufacturer m in this.INF.Manufacturers)
            {
                foreach (INF.Model model in m.Models)
                {
                    foreach (INF.Device d in model.Devices)
                    {
                        // Unlike the FeatureScore search, this comparison ignores case, so a
                        // deviceID that differs only in case still gets a position here. Example:
                        // a match on the third device listed overall gives primaryModifier 2.
                        if (!modifierFound && (d.HardwareID.Equals(deviceID, StringComparison.InvariantCultureIgnoreCase) || d.CompatibleIDs.Contains(deviceID, StringComparer.InvariantCultureIgnoreCase)))
                        {
                            primaryModifier = modCounter;
                            modifierFound = true;
                            break;
                        }

                        modCounter++;
                    }
                }
            }

            // Only primaryRank 3 (a compatible ID passed as a compatible ID) sets matchIsHardware.
            if (matchIsHardware)
            {
                // Example: for rank 3 with five devices before the match, the modifier is 5 × 3 =
                // 15, and the low bits end up as (3 << 12) | 15 = 0x300F. Ranks 0 to 2 keep the
                // plain position.
                primaryModifier *= primaryRank;
            }

            // Cap the primaryModifier value at 4095.
            if (primaryModifier > 4095)
            {
                // The cap keeps the modifier inside the low 12 bits, so it cannot reach the match
                // kind above it. For example, a position of 5000 becomes 0xFFF.
                primaryModifier = 4095;
            }

            // Now, shift the primaryRank twelve bits to the left.
            primaryRank <<= 12;

            // Add the primaryModifier to the primaryRank value.
            primaryRank |= primaryModifier;

            // Finally, combine the primaryRank value into the combined rank.
            combinedRank |= primaryRank;



            // Return the combined ranking.

            return combinedRank;
        }

        /*
         * Private Driver Analysis functions.
         */

        private void AggregateDeviceIDs()
        {
            // Aggregate Hardware/Compatible IDs.
            var ids = new HashSet<string>();
            // The HashSets drop repeats using ordinal, case-sensitive comparison, so IDs that
            // differ only in case are both kept. An ID can appear in both lists. The sets are then
            // copied into new lists and sorted with the default string comparer, replacing the
            // initial empty lists.
            var compatIDs = new HashSet<string>();
            foreach (INF.Manufacturer m in this.INF.Manufacturers)
            {
                foreach (INF.Model model in m.Models)
                {
                    foreach (INF.Device d in model.Devices)
                    {
                        ids.Add(d.HardwareID);

                        foreach (string compatID in d.CompatibleIDs)
                        {
                            compatIDs.Add(compatID);
                        }
                    }
                }
            }

            this.HardwareIDs = ids.ToList();
            this.CompatibleIDs = compatIDs.ToList();
            this.HardwareIDs.Sort();
            this.CompatibleIDs.Sort();
        }

        private void AnalyzeDriverIsUniversal()
        {
            // Starts true, and every check below can only clear it. All findings are therefore
            // recorded as warnings instead of stopping at the first one.
            bool universal = true;

            // Section names whose presence disqualifies the driver. They are matched against the
            // INF's section names ignoring case, and each matching section adds one warning.
            List<string> unsupportedSections = new List<string>()
            {
                "ClassInstall32",
                "DDInstall.CoInstallers",
                "DDInstall.FactDef",
                "DDInstall.LogConfigOverride",
                "DefaultInstall"
            };

            foreach (string section in unsupportedSections)
            {
                foreach (var genericSection in this.INF.Sections)
                {
                    if (genericSection.Key.Equals(section, StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.Warnings.Add("[Driver] Identified invalid Universal Driver Section: " + section + ", Driver is not Universal.");
                        universal = false;
                    }
                }
            }

            // Any model whose target specifies a ProductType or a SuiteMask disqualifies the
            // driver, with one warning per model and per flag.
            foreach (INF.Manufacturer m in this.INF.Manufacturers)
            {
                foreach (INF.Model model in m.Models)
                {
                    if (model.TargetOSVersion.ProductType != null)
                    {
                        this.Warnings.Add("[Driver] Identified invalid Universal Driver Manufacturer TargetOSVersion ProductType flag. Driver is not Universal.");
                        universal = false;
                    }

                    if (model.TargetOSVersion.SuiteMask != null)
                    {
                        this.Warnings.Add("[Driver] Identified invalid Universal Driver Manufacturer TargetOSVersion SuiteMask flag. Driver is not Universal.");
                        universal = false;
                    }
                }
            }

            // Directives searched for in every section. Most disqualify the driver outright;
            // AddReg and CopyFiles get the finer checks below. The outer loop runs per directive,
            // so the warnings come out grouped by directive, not by section.
            List<string> unsupportedDirectives = new List<string>()
            {
                "BitReg",
                "DelFiles",
                "DelProperty",
                "DelReg",
                "DelService",
                "Ini2Reg",
                "LogConfig",
                "ProfileItems",
                "RegisterDlls",
                "RenFiles",
                "UnregisterDlls",
                "UpdateIniFields",
                "UpdateInis",
                "AddReg",
                "CopyFiles"
            };

            foreach (string directive in unsupportedDirectives)
            {
                foreach (var genericSection in this.INF.Sections)
                {
                    foreach (var genericDirective in genericSection.Value)
                    {
                        if (genericDirective.Key.Equals(directive, StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (genericDirective.Key.Equals("AddReg", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Only the first value of the AddReg directive is examined. It
                                // passes when it equals one of these five strings exactly,
                                // ignoring case; any other value disqualifies the driver.
                                if (!genericDirective.Value[0].Equals("HKCR", StringComparison.InvariantCultureIgnoreCase)
                                 && !genericDirective.Value[0].Equals("HKLM\\SOFTWARE\\Classes", StringComparison.InvariantCultureIgnoreCase)
                                 && !genericDirective.Value[0].Equals("HKLM\\SOFTWARE\\Microsoft\\Windows Media Foundation", StringComparison.InvariantCultureIgnoreCase)
                                 && !genericDirective.Value[0].Equals("HKLM\\SOFTWARE\\WOW6432Node\\Microsoft\\Windows Media Foundation", StringComparison.InvariantCultureIgnoreCase)
                                 && !genericDirective.Value[0].Equals("HKLM\\SOFTWARE\\WOW3232Node\\Microsoft\\Windows Media Foundation", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    this.Warnings.Add("[Driver] Identified [AddReg] Directive: " + genericDirective.Value[0] + ". Driver is not Universal.");
                                    universal = false;
                                }
                            }
                            else if (genericDirective.Key.Equals("CopyFiles", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Without a DestinationDirs section the CopyFiles directive is not
                                // judged at all. The continue moves on to the next directive in
                                // the same section.
                                if (!this.INF.Sections.ContainsKey("DestinationDirs"))
                                {
                                    continue;
                                }

                                // Only the first CopyFiles value is examined. A value containing
                                // '@' is resolved through DefaultDestDir; any other value is
                                // looked up as its own key in DestinationDirs.
                                string srcFile = genericDirective.Value.First();
                                int destDir = 0;
                                bool found = false;

                                if (srcFile.Contains("@"))
                                {
                                    foreach (var item in this.INF.Sections["DestinationDirs"])
                                    {
                                        if (item.Key.Equals("DefaultDestDir", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // An '@filename' entry takes DefaultDestDir; other
                                            // entries take their own DestinationDirs line first.
                                            // A non-numeric value leaves destDir 0, which ends up
                                            // in the default case below.
                                            int.TryParse(item.Value.FirstOrDefault(), out destDir);
                                            found = true;
                                            break;
                                        }
                                    }

                                    if (!found)
                                    {
                                        Errors.Add("[Driver] Directive [CopyFiles] uses the '@filename' syntax, but no [DefaultDestDir] entry exists in the [DestinationDirs] Section.");
                                    }
                                }
                                else
                                {
                                    foreach (var item in this.INF.Sections["DestinationDirs"])
                                    {
                                        if (item.Key.Equals(srcFile, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            int.TryParse(item.Value.FirstOrDefault(), out destDir);
                                            found = true;
                                            break;
                                        }
                                    }

                                    if (!found)
                                    {
                                        Errors.Add("[Driver] Directive [CopyFiles] entry '" + srcFile + "' is listed in the [DestinationDirs] Section, but no entry for the Directory ID is present.");
                                    }

                                    // A destDir of 0 here has three causes: the key was missing,
                                    // its value was not an integer, or the value was literally 0.
                                    // All three fall back to DefaultDestDir. Example: CopyFiles =
                                    // Files.Sys with no Files.Sys entry but DefaultDestDir = 13
                                    // adds an error, then resolves to 13 and only warns below.
                                    if (destDir == 0)
                                    {
                                        found = false;
                                        foreach (var item in this.INF.Sections["DestinationDirs"])
                                        {
                                            if (item.Key.Equals("DefaultDestDir", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                int.TryParse(item.Value.FirstOrDefault(), out destDir);
                                                found = true;
                                                break;
                                            }
                                        }

                                        if (!found)
                                        {
                                            Errors.Add("[Driver] Directive [CopyFiles] entry '" + srcFile + "' is not listed in the [DestinationDirs] Section and no [DefaultDestDir] entry exists in the [DestinationDirs] Section.");
                                        }
                                    }
                                }

                                // Each continue moves on to the next directive. Directories 11 and
                                // 12 pass silently, 10 and 13 warn without clearing the flag, and
                                // any other value clears it. An '@' entry with no DefaultDestDir
                                // reaches this switch as 0 and disqualifies the driver.
                                switch (destDir)
                                {
                                    case 11: // 11	DIRID_DRIVERS	%SystemRoot%\System32\Drivers	Local driver files.
                                        continue;
                                    case 12: // 12	DIRID_IOSUBSYS	%SystemRoot%\System32\Drivers	Local I/O subsystem driver files.
                                        continue;
                                    case 13: // 13	DIRID_DRIVERSTORE	%SystemRoot%\System32\DriverStore\FileRepository	Driver store.
                                        this.Warnings.Add("[Driver] CopyFiles Directive includes Destination Directory 13; may not be Universal.");
                                        continue;
                                    case 10: // 10	DIRID_WINDOWS	%SystemRoot%	Windows directory.
                                        this.Warnings.Add("[Driver] CopyFiles Directive includes Destination Directory 10; may not be Universal.");
                                        continue;
                                    default: // Various/Unknown
                                        this.Warnings.Add($"[Driver] CopyFiles Directive includes Destination Directory {destDir}; Driver is not Universal.");
                                        universal = false;
                                        continue;
                                }
                            }
                            else
                            {
                                // Every other listed directive disqualifies the driver as soon as
                                // it appears in any section.
                                this.Warnings.Add("[Driver] Identified invalid Universal Driver Directive: " + directive + ", Driver is not Universal.");
                                universal = false;
                            }
                        }
                    }
                }
            }

            // Assigned once at the end, so AnalyzeDriverIsExtension sees the final verdict.
            this.IsUniversalDriver = universal;
        }

        /// <summary>
        /// Marks an extension driver only when every condition holds. A non-universal driver, or
        /// one of another class, returns silently. After the class name matches, each failed
        /// condition adds one warning naming the missing part.
        /// </summary>
        private void AnalyzeDriverIsExtension()
        {
            if (!this.IsUniversalDriver || string.IsNullOrWhiteSpace(this.INF.ClassName) || !this.INF.ClassName.Equals("Extension", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }


            if (this.INF.ClassGUID == null || !this.INF.ClassGUID.Equals(new Guid("e2f84ce7-8efa-411c-aa69-97454ca4cb57")))
            {
                this.Warnings.Add("[Driver] Driver Class is Extension, but GUID does not match.");
                return;
            }

            if (this.INF.ExtensionID == null)
            {
                this.Warnings.Add("[Driver] Driver Class is Extension, but INF does not contain an Extension ID.");
                return;
            }

            this.IsExtensionDriver = true;
        }

        /// <summary>
        /// Follows the same pattern as the extension check but has no universal requirement. It
        /// needs the class name Firmware, compared ignoring case, plus the fixed firmware class
        /// GUID.
        /// </summary>
        private void AnalyzeDriverHasFirmwarePayload()
        {
            if (string.IsNullOrWhiteSpace(this.INF.ClassName) || !this.INF.ClassName.Equals("Firmware", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }


            if (this.INF.ClassGUID == null || !this.INF.ClassGUID.Equals(new Guid("f2e7dd72-6468-4e36-b6f1-6488f42c1b52")))
            {
                this.Warnings.Add("[Driver] Driver Class is Firmware, but GUID does not match.");
                return;
            }

            this.HasFirmwarePayload = true;
        }

        /// <summary>
        /// Turns each model's targeting into version, architecture and build tuples and splits them
        /// into supported and prohibited sets. Each supported entry is expanded forward to every
        /// later Windows version until a prohibition. Build numbers are recorded for versions of 64
        /// and above and turned into build ranges. Finally the platforms are sorted by
        /// architecture, then by version.
        /// </summary>
        private void AnalyzeSupportedPlatforms()
        {
            // A HashSet of Tuple compares entries by value, so models that repeat the same
            // version, architecture and build collapse into one entry.
            var compatSupportedPlatforms = new HashSet<Tuple<CyviNo.Enumerations.Platforms.WindowsVersions, CyviNo.Enumerations.Platforms.Architectures, int?>>(); // The supported platforms.
            var proscribedPlatforms = new HashSet<Tuple<CyviNo.Enumerations.Platforms.WindowsVersions, CyviNo.Enumerations.Platforms.Architectures, int?>>(); // The prohibited platforms.

            foreach (INF.Manufacturer m in this.INF.Manufacturers)
            {
                foreach (INF.Model model in m.Models)
                {
                    // If ProductType and SuiteMask are not NULL, indicate that's its not using the only valid targeting flags.

                    if (model.TargetOSVersion.ProductType != null)
                    {
                        this.HasProductTypeAndOrSuiteMaskFlags = true;

                        // Models aimed at a product type other than workstation still raise the
                        // flag but are left out of the platforms entirely. A SuiteMask alone does
                        // not exclude a model.
                        if (model.TargetOSVersion.ProductType != ProductTypes.VER_NT_WORKSTATION)
                        {
                            continue;
                        }
                    }

                    if (model.TargetOSVersion.SuiteMask != null)
                    {
                        this.HasProductTypeAndOrSuiteMaskFlags = true;
                    }

                    // Generate the combos of architecture and targeting.

                    CyviNo.Enumerations.Platforms.WindowsVersions sp = CyviNo.Enumerations.Platforms.WindowsVersions.None;
                    // A target flagged All maps to WIN_5_0, and the forward expansion below then
                    // carries it to every later version. Without both major and minor numbers, sp
                    // keeps None.
                    if (model.TargetOSVersion.All)
                    {
                        sp = CyviNo.Enumerations.Platforms.WindowsVersions.WIN_5_0; // Anything before Windows 2000 is out of scope.
                    }
                    else if (model.TargetOSVersion.OSMajorVersion != null && model.TargetOSVersion.OSMinorVersion != null)
                    {
                        sp = CyviNo.Enumerations.Platforms.Utilities.GetWindowsVersion((int)model.TargetOSVersion.OSMajorVersion, (int)model.TargetOSVersion.OSMinorVersion);
                    }

                    int? bn = model.TargetOSVersion.BuildNumber;

                    if ((int)sp >= 64 && bn == null)
                    {
                        bn = 0;
                    }

                    // The All architecture expands only to X86 and AMD64; any other architecture
                    // must be named by the model to be included. The tuples take the model's raw
                    // BuildNumber, which may be null.
                    if (model.Architecture == CyviNo.Enumerations.Platforms.Architectures.All)
                    {
                        if (model.Prohibited)
                        {
                            proscribedPlatforms.Add(Tuple.Create(sp, CyviNo.Enumerations.Platforms.Architectures.X86, model.TargetOSVersion.BuildNumber));
                            proscribedPlatforms.Add(Tuple.Create(sp, CyviNo.Enumerations.Platforms.Architectures.AMD64, model.TargetOSVersion.BuildNumber));
                        }
                        else
                        {
                            compatSupportedPlatforms.Add(Tuple.Create(sp, CyviNo.Enumerations.Platforms.Architectures.X86, model.TargetOSVersion.BuildNumber));
                            compatSupportedPlatforms.Add(Tuple.Create(sp, CyviNo.Enumerations.Platforms.Architectures.AMD64, model.TargetOSVersion.BuildNumber));
                        }
                    }
                    else
                    {
                        if (model.Prohibited)
                        {
                            proscribedPlatforms.Add(Tuple.Create(sp, model.Architecture, model.TargetOSVersion.BuildNumber));
                        }
                        else
                        {
                            compatSupportedPlatforms.Add(Tuple.Create(sp, model.Architecture, model.TargetOSVersion.BuildNumber));
                        }
                    }
                }
            }

            foreach (var os in compatSupportedPlatforms)
            {
                // Tuples whose version or architecture is the zero value are skipped and produce
                // no platform entry.
                if (os.Item1 != 0 && os.Item2 != 0)
                {
                    var supportedPlatform = this.AddSupportedPlatform(os.Item1, os.Item2);

                    // Only versions of 64 and above carry builds. A null build counts as 0,
                    // meaning support from the first build.
                    if ((int)os.Item1 >= 64)
                    {
                        supportedPlatform.SupportedBuilds.Add(os.Item3 != null ? os.Item3 : 0);
                    }

                    // Enum.GetValues returns the values in ascending order, so this walks every
                    // later version in turn. Example: with versions A < B < C below 64 and a
                    // prohibition on C for x86, x86 support from A adds B, then stops at C. C and
                    // everything after it get no x86 entry from this tuple.
                    foreach (CyviNo.Enumerations.Platforms.WindowsVersions wv in Enum.GetValues(typeof(CyviNo.Enumerations.Platforms.WindowsVersions)))
                    {
                        if (wv != 0 && wv != CyviNo.Enumerations.Platforms.WindowsVersions.All && wv > os.Item1)
                        {
                            // A prohibition of this later version for the same architecture cuts
                            // off it and every version after it.
                            if ((int)wv < 64 && proscribedPlatforms.Any(i => i.Item1 == wv && i.Item2 == os.Item2))
                            {
                                break;
                            }

                            // Later versions of 64 or above are supported from build 0, whatever
                            // build the original model named.
                            supportedPlatform = this.AddSupportedPlatform(wv, os.Item2);

                            if ((int)wv >= 64)
                            {
                                supportedPlatform.SupportedBuilds.Add(0);
                            }
                        }
                    }
                }
            }

            // Prohibitions on versions below 64 only limit the expansion above. Those of 64 and
            // above are stored as prohibited builds, creating the platform entry if no supported
            // model produced it. Such an entry has no supported builds and so gets no ranges.
            foreach (var pp in proscribedPlatforms)
            {
                if ((int)pp.Item1 >= 64 && pp.Item1 != CyviNo.Enumerations.Platforms.WindowsVersions.All)
                {
                    this.AddSupportedPlatform(pp.Item1, pp.Item2).ProhibitedBuilds.Add(pp.Item3 != null ? pp.Item3 : 0);
                }
            }

            // Set up build ranges.

            foreach (SupportedPlatform sp in this.SupportedPlatforms)
            {
                if ((int)sp.WindowsVersion >= 64)
                {
                    // Supported and prohibited builds are merged, so each range ends just before
                    // whichever build comes next: another supported start or a prohibition.
                    SortedSet<int?> combinedBuilds = new SortedSet<int?>(sp.SupportedBuilds);
                    combinedBuilds.UnionWith(sp.ProhibitedBuilds);

                    foreach (var supportedBN in sp.SupportedBuilds)
                    {
                        int lowerBound = supportedBN != null ? (int)supportedBN : 0;
                        int? upperBound = null;

                        foreach (var cb in combinedBuilds)
                        {
                            if (cb > lowerBound)
                            {
                                upperBound = cb != null ? cb - 1 : null;
                                break;
                            }
                        }

                        // When nothing larger exists in the merged set, the range stays open. For
                        // example, supported {17763} alone yields 17763 to null, printed as "17763
                        // - *".
                        sp.BuildRanges.Add(new KeyValuePair<int, int?>(lowerBound, upperBound));
                    }
                }
            }

            // Sort supported platforms.
            this.SupportedPlatforms = this.SupportedPlatforms.OrderBy(sp => sp.Architecture).ThenBy(sp => sp.WindowsVersion).ToList();
        }

        /// <summary>
        /// For each supported platform, confirms that at least one INF-referenced catalog exists
        /// beside the INF. It then asks SetupAPI to verify the INF as if installing on that version
        /// and architecture, and stores the signer or the error text on the platform entry.
        /// </summary>
        private void AnalyzeDriverSignature()
        {
            foreach (var sp in this.SupportedPlatforms)
            {
                bool catalogsExist = false;
                // Catalog names are resolved relative to the folder that contains the INF.
                var driverDirPath = System.IO.Directory.GetParent(this.Path).FullName;

                // Architecture-specific catalogs are checked only for the platform's own
                // architecture. A referenced catalog that is missing on disk adds an error.
                // Because this runs once per platform, the same error can appear several times.
                if (sp.Architecture.HasFlag(CyviNo.Enumerations.Platforms.Architectures.X86)
                 && !string.IsNullOrWhiteSpace(this.INF.CatalogFiles.CatalogFile_NTX86))
                {
                    if (System.IO.File.Exists(System.IO.Path.Combine(driverDirPath, this.INF.CatalogFiles.CatalogFile_NTX86)))
                    {
                        catalogsExist = true;
                    }
                    else
                    {
                        this.Errors.Add("[Driver] INF referenced Catalog file not found: " + this.INF.CatalogFiles.CatalogFile_NTX86);
                    }
                }

                if (sp.Architecture.HasFlag(CyviNo.Enumerations.Platforms.Architectures.AMD64)
                 && !string.IsNullOrWhiteSpace(this.INF.CatalogFiles.CatalogFile_NTAMD64))
                {
                    if (System.IO.File.Exists(System.IO.Path.Combine(driverDirPath, this.INF.CatalogFiles.CatalogFile_NTAMD64)))
                    {
                        catalogsExist = true;
                    }
                    else
                    {
                        this.Errors.Add("[Driver] INF referenced Catalog file not found: " + this.INF.CatalogFiles.CatalogFile_NTAMD64);
                    }
                }

                if (sp.Architecture.HasFlag(CyviNo.Enumerations.Platforms.Architectures.IA64)
                 && !string.IsNullOrWhiteSpace(this.INF.CatalogFiles.CatalogFile_NTIA64))
                {
                    if (System.IO.File.Exists(System.IO.Path.Combine(driverDirPath, this.INF.CatalogFiles.CatalogFile_NTIA64)))
                    {
                        catalogsExist = true;
                    }
                    else
                    {
                        this.Errors.Add("[Driver] INF referenced Catalog file not found: " + this.INF.CatalogFiles.CatalogFile_NTIA64);
                    }
                }

                if (sp.Architecture.HasFlag(CyviNo.Enumerations.Platforms.Architectures.ARM)
                 && !string.IsNullOrWhiteSpace(this.INF.CatalogFiles.CatalogFile_NTARM))
                {
                    if (System.IO.File.Exists(System.IO.Path.Combine(driverDirPath, this.INF.CatalogFiles.CatalogFile_NTARM)))
                    {
                        catalogsExist = true;
                    }
                    else
                    {
                        this.Errors.Add("[Driver] INF referenced Catalog file not found: " + this.INF.CatalogFiles.CatalogFile_NTARM);
                    }
                }

                if (sp.Architecture.HasFlag(CyviNo.Enumerations.Platforms.Architectures.ARM64)
                 && !string.IsNullOrWhiteSpace(this.INF.CatalogFiles.CatalogFile_NTARM64))
                {
                    if (System.IO.File.Exists(System.IO.Path.Combine(driverDirPath, this.INF.CatalogFiles.CatalogFile_NTARM64)))
                    {
                        catalogsExist = true;
                    }
                    else
                    {
                        this.Errors.Add("[Driver] INF referenced Catalog file not found: " + this.INF.CatalogFiles.CatalogFile_NTARM64);
                    }
                }

                // The NT and undecorated catalog names apply to every architecture, so they are
                // checked for each platform.
                if (!string.IsNullOrWhiteSpace(this.INF.CatalogFiles.CatalogFile_NT))
                {
                    if (System.IO.File.Exists(System.IO.Path.Combine(driverDirPath, this.INF.CatalogFiles.CatalogFile_NT)))
                    {
                        catalogsExist = true;
                    }
                    else
                    {
                        this.Errors.Add("[Driver] INF referenced Catalog file not found: " + this.INF.CatalogFiles.CatalogFile_NT);
                    }
                }

                if (!string.IsNullOrWhiteSpace(this.INF.CatalogFiles.CatalogFile))
                {
                    if (System.IO.File.Exists(System.IO.Path.Combine(driverDirPath, this.INF.CatalogFiles.CatalogFile)))
                    {
                        catalogsExist = true;
                    }
                    else
                    {
                        this.Errors.Add("[Driver] INF referenced Catalog file not found: " + this.INF.CatalogFiles.CatalogFile);
                    }
                }

                // With no catalog found, the platform stays unsigned and SetupAPI is not called
                // for it.
                if (!catalogsExist)
                {
                    this.Warnings.Add($"[Driver] Driver does not include a Catalog file for Supported Platform: {sp.WindowsVersion} {sp.Architecture}");
                    continue;
                }

                uint majorVersion = 0;
                uint minorVersion = 0;

                uint processorArchitecture = 0;

                // Maps the platform version to the numbers SetupAPI expects: 5.0, 5.1, 6.0 to 6.3,
                // and anything else falls back to 10.0. WIN_6_0 matches none of the minor branches
                // and keeps minorVersion 0, giving 6.0.
                if (sp.WindowsVersion.HasFlag(CyviNo.Enumerations.Platforms.WindowsVersions.WIN_5_0) // Windows 2000
                 || sp.WindowsVersion.HasFlag(CyviNo.Enumerations.Platforms.WindowsVersions.WIN_5_1)) // Windows XP
                {
                    majorVersion = 5;
                }
                else if (sp.WindowsVersion.HasFlag(CyviNo.Enumerations.Platforms.WindowsVersions.WIN_6_0) // Windows Vista
                      || sp.WindowsVersion.HasFlag(CyviNo.Enumerations.Platforms.WindowsVersions.WIN_6_1) // Windows 7
                      || sp.WindowsVersion.HasFlag(CyviNo.Enumerations.Platforms.WindowsVersions.WIN_6_2) // Windows 8
                      || sp.WindowsVersion.HasFlag(CyviNo.Enumerations.Platforms.WindowsVersions.WIN_6_3)) // Windows 8.1
                {
                    majorVersion = 6;
                }
                else // Windows 10
                {
                    majorVersion = 10;
                }

                if (sp.WindowsVersion.HasFlag(CyviNo.Enumerations.Platforms.WindowsVersions.WIN_5_0) // Windows 2000
                 || sp.WindowsVersion.HasFlag(CyviNo.Enumerations.Platforms.WindowsVersions.WIN_10_0)) // Windows 10
                {
                    minorVersion = 0;
                }
                else if (sp.WindowsVersion.HasFlag(CyviNo.Enumerations.Platforms.WindowsVersions.WIN_5_1) // Windows XP
                      || sp.WindowsVersion.HasFlag(CyviNo.Enumerations.Platforms.WindowsVersions.WIN_6_1)) // Windows 7
                {
                    minorVersion = 1;
                }
                else if (sp.WindowsVersion.HasFlag(CyviNo.Enumerations.Platforms.WindowsVersions.WIN_6_2)) // Windows 8
                {
                    minorVersion = 2;
                }
                else if (sp.WindowsVersion.HasFlag(CyviNo.Enumerations.Platforms.WindowsVersions.WIN_6_3)) // Windows 8.1
                {
                    minorVersion = 3;
                }

                // These are the Windows PROCESSOR_ARCHITECTURE values: 0 for x86, 9 for AMD64, 6
                // for IA64, 5 for ARM and 12 for ARM64.
                if (sp.Architecture.HasFlag(CyviNo.Enumerations.Platforms.Architectures.X86))
                {
                    processorArchitecture = 0;
                }
                else if (sp.Architecture.HasFlag(CyviNo.Enumerations.Platforms.Architectures.AMD64))
                {
                    processorArchitecture = 9;
                }
                else if (sp.Architecture.HasFlag(CyviNo.Enumerations.Platforms.Architectures.IA64))
                {
                    processorArchitecture = 6;
                }
                else if (sp.Architecture.HasFlag(CyviNo.Enumerations.Platforms.Architectures.ARM))
                {
                    processorArchitecture = 5;
                }
                else if (sp.Architecture.HasFlag(CyviNo.Enumerations.Platforms.Architectures.ARM64))
                {
                    processorArchitecture = 12;
                }
                else
                {
                    this.Errors.Add("[Driver] Driver Signature Supported Platform Architecture not recognized: " + sp.Architecture);
                }

                var pSignerInfoPtr = IntPtr.Zero;
                var pAltPlatformPtr = IntPtr.Zero;

                try
                {
                    SetupAPI.SP_INF_SIGNER_INFO signerInfo = new SetupAPI.SP_INF_SIGNER_INFO();
                    // cbSize is set to the marshaled size before the struct is copied to unmanaged
                    // memory, because SetupAPI reads it to recognise the structure version.
                    signerInfo.cbSize = (uint)Marshal.SizeOf(typeof(SetupAPI.SP_INF_SIGNER_INFO));
                    pSignerInfoPtr = Marshal.AllocHGlobal((int)signerInfo.cbSize);
                    Marshal.StructureToPtr(signerInfo, pSignerInfoPtr, false);

                    SetupAPI.SP_ALTPLATFORM_INFO_V2 platformInfo = new SetupAPI.SP_ALTPLATFORM_INFO_V2();
                    platformInfo.cbSize = (uint)Marshal.SizeOf(typeof(SetupAPI.SP_ALTPLATFORM_INFO_V2));
                    // 2 is VER_PLATFORM_WIN32_NT. Together with the version and processor values,
                    // it describes the platform the INF is verified for, independent of the
                    // machine running this code.
                    platformInfo.Platform = 2;
                    platformInfo.MajorVersion = majorVersion;
                    platformInfo.MinorVerson = minorVersion;
                    platformInfo.ProcessorArchitecture = (ushort)processorArchitecture;
                    pAltPlatformPtr = Marshal.AllocHGlobal((int)platformInfo.cbSize);
                    Marshal.StructureToPtr(platformInfo, pAltPlatformPtr, false);

                    // On success, SetupAPI writes signer details into the unmanaged buffer, which
                    // is copied back into signerInfo below.
                    if (SetupAPI.SetupVerifyInfFile(this.Path, pAltPlatformPtr, pSignerInfoPtr))
                    {
                        signerInfo = (SetupAPI.SP_INF_SIGNER_INFO)Marshal.PtrToStructure(pSignerInfoPtr, typeof(SetupAPI.SP_INF_SIGNER_INFO));

                        // Verification success alone is not enough. Signed is set only when the
                        // returned signer version text contains the marker for this platform's own
                        // version, for example "2:10.0" for WIN_10_0.
                        if (sp.WindowsVersion.HasFlag(CyviNo.Enumerations.Platforms.WindowsVersions.WIN_5_0) && signerInfo.DigitalSignerVersion.Contains("2:5.00"))
                        {
                            sp.Signed = true;
                            sp.DigitalSigner = signerInfo.DigitalSigner;
                        }

                        if (sp.WindowsVersion.HasFlag(CyviNo.Enumerations.Platforms.WindowsVersions.WIN_5_1) && signerInfo.DigitalSignerVersion.Contains("2:5.1"))
                        {
                            sp.Signed = true;
                            sp.DigitalSigner = signerInfo.DigitalSigner;
                        }

                        if (sp.WindowsVersion.HasFlag(CyviNo.Enumerations.Platforms.WindowsVersions.WIN_6_0) && signerInfo.DigitalSignerVersion.Contains("2:6.0"))
                        {
                            sp.Signed = true;
                            sp.DigitalSigner = signerInfo.DigitalSigner;
                        }

                        if (sp.WindowsVersion.HasFlag(CyviNo.Enumerations.Platforms.WindowsVersions.WIN_6_1) && signerInfo.DigitalSignerVersion.Contains("2:6.1"))
                        {
                            sp.Signed = true;
                            sp.DigitalSigner = signerInfo.DigitalSigner;
                        }

                        if (sp.WindowsVersion.HasFlag(CyviNo.Enumerations.Platforms.WindowsVersions.WIN_6_2) && signerInfo.DigitalSignerVersion.Contains("2:6.2"))
                        {
                            sp.Signed = true;
                            sp.DigitalSigner = signerInfo.DigitalSigner;
                        }

                        if (sp.WindowsVersion.HasFlag(CyviNo.Enumerations.Platforms.WindowsVersions.WIN_6_3) && signerInfo.DigitalSignerVersion.Contains("2:6.3"))
                        {
                            sp.Signed = true;
                            sp.DigitalSigner = signerInfo.DigitalSigner;
                        }

                        if (sp.WindowsVersion.HasFlag(CyviNo.Enumerations.Platforms.WindowsVersions.WIN_10_0) && signerInfo.DigitalSignerVersion.Contains("2:10.0"))
                        {
                            sp.Signed = true;
                            sp.DigitalSigner = signerInfo.DigitalSigner;
                        }
                    }
                    else
                    {
                        // On failure, the last Win32 error is turned into its system message and
                        // kept in DigitalSigner, which the report prints under Error. An error
                        // code of 0 leaves DigitalSigner empty.
                        int rc = (int)SetupAPI_NET.GetLastError();
                        if (rc != 0)
                        {
                            sp.DigitalSigner = (new System.ComponentModel.Win32Exception(rc)).Message;
                        }
                    }
                }
                finally
                {
                    // FreeHGlobal does nothing for IntPtr.Zero. The finally block therefore also
                    // works when an allocation threw before both pointers were set.
                    Marshal.FreeHGlobal(pAltPlatformPtr);
                    Marshal.FreeHGlobal(pSignerInfoPtr);
                }
            }
        }

        /// <summary>
        /// Builds SourceFiles: the INF first, then each SourceDisksFiles entry, resolved to a path
        /// under the INF's folder through its disk's path and its subdirectory. Each file that is
        /// found gets its measured size and both hashes. A file that cannot be found adds an error
        /// and is skipped.
        /// </summary>
        private void VerifySourceFiles()
        {
            // Add the INF file.
            FileInfo sf = new FileInfo(this.INF.Path);

            // The INF entry uses Architecture All and an empty SubDirectory. It is always present,
            // even when no other file is found.
            SourceFile f = new SourceFile();
            f.Name = sf.Name;
            f.Architecture = CyviNo.Enumerations.Platforms.Architectures.All;
            f.Size = sf.Length;
            f.BBCRC32 = BBCRC32.Hash(sf.FullName);
            f.MD5B64 = MD5.GetHashBase64StringFromFile(sf.FullName);
            this.SourceFiles.Add(f);

            // From the SourceFile entries...
            foreach (INF.SourceDisksFile diskFile in this.INF.SourceDisksFiles)
            {
                // ... and SourceDisk(s) ...
                var driverDir = System.IO.Directory.GetParent(this.Path).FullName;

                var sourcePath = string.Empty;
                foreach (INF.SourceDisksName sn in this.INF.SourceDisksNames)
                {
                    // The first SourceDisksNames entry with the same disk ID supplies the path. If
                    // that path is blank, or no disk matches, sourcePath stays empty and the file
                    // is looked for directly under its subdirectory.
                    if (sn.DiskID.Equals(diskFile.DiskID))
                    {
                        if (string.IsNullOrWhiteSpace(sn.Path))
                        {
                            break;
                        }

                        // Leading spaces, dots and backslashes are stripped so that Path.Combine
                        // treats the value as relative; a rooted "\x86" would otherwise discard
                        // driverDir. Example: ".\x86" and "..\x86" both become "x86".
                        sourcePath = sn.Path.TrimStart(' ', '.', '\\');
                        break;
                    }
                }

                var subDir = string.Empty;

                if (!string.IsNullOrWhiteSpace(diskFile.SubDirectory))
                {
                    subDir = diskFile.SubDirectory.TrimStart(' ', '.', '\\');
                }

                var fullPath = System.IO.Path.Combine(driverDir, sourcePath, subDir, diskFile.FileName);
                // The compressed name replaces the last character with an underscore, so
                // "driver.sys" is also looked for as "driver.sy_". The uncompressed file is
                // preferred.
                var compressedPath = fullPath.Substring(0, fullPath.Length - 1) + "_";

                if (System.IO.File.Exists(fullPath))
                {
                    sf = new FileInfo(fullPath);
                }
                else if (System.IO.File.Exists(compressedPath))
                {
                    sf = new FileInfo(compressedPath);
                }
                else
                {
                    this.Errors.Add("[Driver] Missing Source Disk File: \"" + fullPath + "\"");
                    continue;
                }

                f = new SourceFile();
                f.Name = diskFile.FileName;
                f.SubDirectory = System.IO.Path.Combine(sourcePath, subDir);
                f.Size = sf.Length;
                f.Architecture = diskFile.Architecture;

                // The INF-recorded size is optional. When present, it is compared with the size of
                // whichever file was found, so a compressed copy can differ and produce a warning.
                if (diskFile.Size != null && f.Size != diskFile.Size)
                {
                    this.Warnings.Add($"[Driver] Source Disk File \"{fullPath}\" size: ({f.Size}) does not match INF record size: {diskFile.Size}");
                }

                f.BBCRC32 = BBCRC32.Hash(sf.FullName);
                f.MD5B64 = MD5.GetHashBase64StringFromFile(sf.FullName);
                this.SourceFiles.Add(f);
            }
        }

        /// <summary>
        /// A get-or-create lookup that keeps one entry per version and architecture pair. It
        /// returns the stored instance, so callers add builds or signature results directly to the
        /// shared entry.
        /// </summary>
        private SupportedPlatform AddSupportedPlatform(CyviNo.Enumerations.Platforms.WindowsVersions windowsVersion, CyviNo.Enumerations.Platforms.Architectures architecture)
        {
            if (!this.SupportedPlatforms.Any(sp => sp.WindowsVersion == windowsVersion && sp.Architecture == architecture))
            {
                this.SupportedPlatforms.Add(new SupportedPlatform() { WindowsVersion = windowsVersion, Architecture = architecture });
            }

            return this.SupportedPlatforms.Where(sp => sp.WindowsVersion == windowsVersion && sp.Architecture == architecture).First();
        }
    }
}
