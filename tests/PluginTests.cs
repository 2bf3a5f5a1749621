/*
 * Exercises the deployment task-sequence plugin: registering and removing its steps in
 * Actions.xml, and the property pages and settings dialog that turn a repository path, a
 * signed-drivers flag and extra switches into a step's command line. StepData builds the step's
 * property bag from a freshly registered Actions.xml, so the pages start from the declared
 * defaults rather than from hand-made values. The UI tests run inside UiDriver.OnUiThread and
 * answer modal windows through UiDriver.OnNextModal, which must be armed before the action that
 * opens the window.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyviNo.SMS.MDT;
using Microsoft.BDD.Workbench;
using Xunit;

namespace CALVENIX.Tests
{
    public class PluginTests
    {
        /// <summary>The step's properties with their defaults, as Actions.xml declares them.</summary>
        private static SmsPageData StepData(string licenseKey)
        {
            // Starts from an empty actions root, so the only Property elements read below are the
            // ones AddPluginV2Elements writes for the given licence key.
            string path = Path.Combine(TestEnvironment.NewFolder(), "Actions.xml");
            File.WriteAllText(path, "<actions></actions>");
            var parser = new ActionsXmlParser();
            parser.Open(path);
            parser.AddPluginV2Elements(licenseKey);
            var data = new SmsPageData();
            // Each Property's default goes into the bag under its name; if two elements share a
            // name, the later one wins because the indexer overwrites.
            foreach (XmlElement property in parser.Document.SelectNodes("//actions/action/Property"))
                data.Properties[property.GetAttribute("name")] = property.GetAttribute("default");
            return data;
        }

        [Fact]
        public void ActionsXml_RegistersTheStepsAndRemovesThemAgain()
        {
            // One foreign action is present first, so the final check can prove that removing both
            // plugin versions leaves it alone.
            string path = Path.Combine(TestEnvironment.NewFolder(), "Actions.xml");
            File.WriteAllText(path, "<actions><action><Name>Other</Name></action></actions>");
            var parser = new ActionsXmlParser();
            parser.Open(path);
            parser.AddPluginV1Elements();
            parser.AddPluginV2Elements("KEY-FROM-THE-TEST");
            // Saving and reopening with a new parser checks what was written to disk, not just the
            // in-memory document.
            parser.Save(path);

            parser = new ActionsXmlParser();
            parser.Open(path);
            Assert.Equal("KEY-FROM-THE-TEST", parser.GetPluginV2LicenseKey());
            Assert.Equal(4, parser.GetPluginV2SchemaVersion());
            var step = (XmlElement)parser.Document.SelectSingleNode("//actions/action[Assembly='uiusms']");
            Assert.Equal("UIUSMS.MDT.TaskSequenceActionControl_DeploymentConfiguration", step["Class"].InnerText);
            // The Class text must resolve to a real type in the plugin assembly, or the step would
            // name a control that cannot be created.
            Assert.NotNull(typeof(UIUSMS.DeploymentSettings).Assembly.GetType(step["Class"].InnerText));

            // Removing the V2 elements must keep the V1 ones: the CalvenixRepositoryDirectory
            // property still exists afterwards, and the licence key reads back as empty.
            parser.RemovePluginV2Elements();
            Assert.Null(parser.Document.SelectSingleNode("//actions/action[Assembly='uiusms']"));
            Assert.Equal(string.Empty, parser.GetPluginV2LicenseKey());
            Assert.NotNull(parser.Document.SelectSingleNode("//actions/action/Property[@name='CalvenixRepositoryDirectory']"));
            parser.RemovePluginV1Elements();
            // With both versions removed, only the foreign action's Name remains, so the root's
            // whole text is exactly "Other".
            Assert.Equal("Other", parser.Document.SelectSingleNode("//actions").InnerText);
        }

        [Fact]
        public void V1Page_AppliesItsSettingsIntoTheCommandLine()
        {
            UiDriver.OnUiThread(() =>
            {
                var data = StepData("KEY-FROM-THE-TEST");
                var page = new UIUSMS.MDT.TaskSequenceActionControl_DeploymentConfiguration(data);
                // The default from StepData makes the box start checked; unchecking it below is
                // what turns the stored flag into "false".
                Assert.True(UiDriver.Find<CheckBox>(page, "checkBoxSignedDriversOnly").Checked);

                // Without a repository path the page is invalid and there is no command line.
                Assert.False(page.Apply());
                // A failed Apply still leaves CommandLine at the empty default declared for the
                // step.
                Assert.Equal(string.Empty, data.Properties["CommandLine"]);

                UiDriver.Find<TextBox>(page, "textBoxCALVENIXRepositoryPath").Text = @"\\server\share";
                UiDriver.Find<CheckBox>(page, "checkBoxSignedDriversOnly").Checked = false;
                // The switches hold a CR/LF, an en dash and typographic quotes; the expected line
                // below shows Apply joining lines with a space and turning these into "-log" and
                // plain double quotes.
                UiDriver.Find<TextBox>(page, "textBoxAdvancedSwitches").Text = "-debug\r\n–log “x”";
                Assert.True(page.Apply());
                Assert.Equal(@"\\server\share", data.Properties["CALVENIX_RepositoryPath"]);
                Assert.Equal("false", data.Properties["CALVENIX_SignedDriversOnly"]);
                // Expected shape: quoted path to the architecture-specific executable under the
                // repository, then -run, the quoted licence key, and the cleaned switches;
                // -signeddriversonly is absent because the box was unchecked.
                Assert.Equal("\"" + Path.Combine(@"\\server\share", @"%PROCESSOR_ARCHITECTURE%\uiuprep.exe") + "\" -run -licensekey \"KEY-FROM-THE-TEST\" -debug -log \"x\"", data.Properties["CommandLine"]);
                Assert.Equal("CALVENIX Deployment Configuration", data.Properties["Name"]);
            });
        }

        [Fact]
        public void V2210Page_ShowsUnknownAndDisablesDeploymentSettingsForAnInvalidKey()
        {
            UiDriver.OnUiThread(() =>
            {
                string message = null;
                var page = new UIUSMS.MDT.TaskSequenceActionControl_DeploymentConfiguration_v2210(StepData("NOT-A-KEY"));
                using (var window = new Form())
                {
                    window.Controls.Add(page);
                    // The handler keeps the first label's text, or the box title if it has no
                    // label, and closes the box so that showing the window does not block.
                    UiDriver.OnNextModal(box => { message = box.Controls.OfType<Label>().FirstOrDefault()?.Text ?? box.Text; box.Close(); });
                    window.Show();
                    // Waits at most 2000 ms for the box raised by the invalid key; the
                    // Assert.NotNull after the window is disposed reports a timeout.
                    UiDriver.WaitFor(() => message != null, 2000);
                    Assert.Equal("Unknown", UiDriver.Find<Label>(page, "labelOrganization").Text);
                    Assert.Equal("Unknown", UiDriver.Find<Label>(page, "labelLicenseID").Text);
                    Assert.False(UiDriver.Find<Button>(page, "buttonDeploymentSettings").Enabled);
                    // Filling the unknown licence fields must not mark the page as changed.
                    Assert.False(page.IsDirty);
                }
                Assert.NotNull(message);
            });
        }

        [Fact]
        public void DeploymentSettings_OKStoresTheSettingsAndTheCommandLine()
        {
            UiDriver.OnUiThread(() =>
            {
                var data = StepData("KEY-FROM-THE-TEST");
                var page = new TaskSequenceActionControl(data);
                using (var settings = new UIUSMS.DeploymentSettings(page.PropertyManager))
                {
                    Assert.Equal("KEY-FROM-THE-TEST", settings.CALVENIX_LicenseKey);
                    // Armed before ShowDialog so the handler edits the dialog and presses OK while
                    // ShowDialog is blocking.
                    UiDriver.OnNextModal(dialog =>
                    {
                        Assert.True(UiDriver.Find<CheckBox>(dialog, "checkBoxSignedDriversOnly").Checked);
                        UiDriver.Find<TextBox>(dialog, "textBoxRepositoryPath").Text = @"\\server\share";
                        UiDriver.Find<TextBox>(dialog, "textBoxAdvancedSwitches").Text = "-debug";
                        UiDriver.Find<Button>(dialog, "buttonOK").PerformClick();
                    });
                    Assert.Equal(DialogResult.OK, settings.ShowDialog());
                    // The signed-drivers box was left at its checked default, so
                    // -signeddriversonly appears before the extra switch.
                    Assert.Equal("\"" + Path.Combine(@"\\server\share", @"%PROCESSOR_ARCHITECTURE%\uiuprep.exe") + "\" -run -licensekey \"KEY-FROM-THE-TEST\" -signeddriversonly -debug", settings.CommandLine);
                    Assert.Equal(@"\\server\share", page.PropertyManager["CALVENIX_RepositoryPath"].StringValue);
                    Assert.True(page.PropertyManager["CALVENIX_SignedDriversOnly"].BooleanValue);

                    // Emptying the path empties the command line.
                    UiDriver.OnNextModal(dialog =>
                    {
                        // A second run of the same dialog instance with an empty path must clear
                        // the command line rather than keep the earlier one.
                        UiDriver.Find<TextBox>(dialog, "textBoxRepositoryPath").Text = string.Empty;
                        UiDriver.Find<Button>(dialog, "buttonOK").PerformClick();
                    });
                    settings.ShowDialog();
                    Assert.Equal(string.Empty, settings.CommandLine);
                }
            });
        }
    }
}
