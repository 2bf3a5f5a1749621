using System.IO;

namespace CALVENIX.Tests
{
    /// <summary>
    /// Builds a repository in a temporary folder: AMD64, X86, Components, Discovery Tool and
    /// Repository folders, a Settings.ini, one Discovery Tool analysis, and driver databases of
    /// the given versions (minor numbers of 5.x) with the files of TestUdb.Standard in place.
    /// </summary>
    public static class TestRepository
    {
        public static string Create(params int[] databaseMinors)
        {
            string root = TestEnvironment.NewFolder();
            foreach (var folder in new[] { "AMD64", "X86", Path.Combine("Components", "AMD64"), Path.Combine("Components", "X86"), "Discovery Tool", "Repository" })
                Directory.CreateDirectory(Path.Combine(root, folder));
            File.WriteAllLines(Path.Combine(root, "Settings.ini"), new[]
            {
                "[Repository Settings]", "LASTEDIT=DOMAIN\\ADMIN,1/2/2024 10:00:00 AM", "",
                "[Supported Platforms]", "WIN810AMD64=TRUE", "WIN810X86=FALSE", "",
                "[Updating]", "RELEASECHANNEL=TEST", "COMPONENTS=TRUE", "DATABASE=TRUE", "DISCOVERYTOOL=FALSE", "CRCVALIDATION=TRUE"
            });
            File.WriteAllLines(Path.Combine(root, "Discovery Tool", "DELL - LATITUDE 7490 - 2024-01-02.uiudt"), new[]
            {
                "<Analysis>", "\t<HardwareIDs>PCI\\VEN_8086&amp;DEV_15D7</HardwareIDs>", "\t<HardwareIDs>PCI\\VEN_8086&amp;DEV_9D03</HardwareIDs>", "\t<HardwareIDs>PCI\\VEN_8086&amp;DEV_15D7</HardwareIDs>", "</Analysis>"
            });
            foreach (int minor in databaseMinors)
                TestUdb.Standard(Path.Combine(root, "Repository", $"drivers-5.{minor}.udb"), 5, minor);
            for (int driver = 1; driver <= 3; driver++)
            {
                Directory.CreateDirectory(Path.Combine(root, "Drivers", driver.ToString()));
                File.WriteAllText(Path.Combine(root, "Drivers", driver.ToString(), $"driver{driver}.inf"), $"[Version]\r\nClass={driver}\r\n");
                File.WriteAllText(Path.Combine(root, "Drivers", driver.ToString(), $"driver{driver}.sys"), "binary");
            }
            return root;
        }
    }
}
