/*
 * Drives the configuration manager plugin's task sequence action pages through their real
 * controls, on the single UI thread that UiDriver keeps for the whole run. The first test edits
 * the page header and checks that the edits land in the page data. It then answers the deployment
 * settings dialog, checks that a command line carrying the license key is written, and follows
 * IsComplete as the name is set and cleared. The second test shows the older page with a key that
 * does not validate, closes the message box that appears, and checks the disabled state left
 * behind. Each dialog handler is armed with OnNextModal before the action that opens the dialog.
 */
using System.Linq;
using System.Windows.Forms;
using Microsoft.ConfigurationManagement.AdminConsole;
using Microsoft.ConfigurationManagement.AdminConsole.TaskSequenceEditor;
using Xunit;

namespace CALVENIX.Tests
{
    public class SccmPluginTests
    {
        [Fact]
        public void Page_HeaderEditsReachThePropertiesAndDeploymentSettingsCompletesIt()
        {
            // Page, window and dialogs are all created inside this body, so their timers and
            // message loops run on UiDriver's one thread.
            UiDriver.OnUiThread(() =>
            {
                var data = new SmsPageData();
                data.Properties["CALVENIX_LicenseKey"] = "KEY-FROM-THE-TEST";
                // The page takes the key from data.Properties, and the test expects it to appear
                // unchanged at the end of the command line.
                var page = new UIUSMS.SCCM.TaskSequenceActionControl_DeploymentConfiguration(data);
                using (var window = new Form())
                {
                    window.Controls.Add(page);
                    window.Show();
                    page.InitializePageControl();
                    var header = UiDriver.Find<TaskSequenceEditorHeaderControl>(page, "taskSequenceEditorHeaderControl");
                    Assert.Equal("Universal Imaging Utility", header.TypeText);

                    header.NameText = "Add drivers";
                    header.DescriptionText = "Boot-critical drivers";
                    // The header setters write straight into data.Properties, with no separate
                    // commit step.
                    Assert.Equal("Add drivers", data.Properties["Name"]);
                    Assert.Equal("Boot-critical drivers", data.Properties["Description"]);
                    // No command line yet.
                    Assert.False(page.IsComplete);

                    // Armed before the click: PerformClick opens the dialog modally and does not
                    // return until it closes. The handler's 50 ms timer ticks inside the dialog's
                    // own loop, fills the path and presses OK.
                    UiDriver.OnNextModal(dialog =>
                    {
                        UiDriver.Find<TextBox>(dialog, "textBoxRepositoryPath").Text = @"\\server\share";
                        UiDriver.Find<Button>(dialog, "buttonOK").PerformClick();
                    });
                    UiDriver.Find<Button>(page, "buttonDeploymentSettings").PerformClick();
                    // Only the ending is checked: the -run and -licensekey switches, followed by
                    // the key from the page data in quotes.
                    Assert.EndsWith("uiuprep.exe\" -run -licensekey \"KEY-FROM-THE-TEST\"", data.Properties["CommandLine"]);
                    Assert.True(page.IsComplete);

                    // A command line alone is not enough: with an empty name the page is
                    // incomplete, and the inspector reports exactly one message.
                    header.NameText = string.Empty;
                    Assert.False(page.IsComplete);
                    Assert.Equal(new[] { "The Task Sequence Name field cannot be empty." }, page.ControlsInspector.IncompleteMessages());
                }
            });
        }

        [Fact]
        public void OldPage_ShowsUnknownAndDisablesDeploymentSettingsForAnInvalidKey()
        {
            UiDriver.OnUiThread(() =>
            {
                var data = new SmsPageData();
                data.Properties["CALVENIX_LicenseKey"] = "NOT-A-KEY";
                data.Properties["Name"] = "Add drivers";
                // With a key that does not validate, this older page opens a message box while it
                // is being shown.
                var page = new UIUSMS.SCCM.TaskSequenceActionControl_DeploymentConfiguration_OLD(data);
                string message = null;
                using (var window = new Form())
                {
                    window.Controls.Add(page);
                    // Armed before Show. It records the box's Text and closes the box so the test
                    // can go on.
                    UiDriver.OnNextModal(box => { message = box.Text; box.Close(); });
                    window.Show();
                    // Pumps messages for up to 2000 ms in case the box only opens after Show
                    // returns.
                    UiDriver.WaitFor(() => message != null, 2000);
                    Assert.Equal("Unknown", UiDriver.Find<Label>(page, "labelOrganization").Text);
                    Assert.Equal("Unknown", UiDriver.Find<Label>(page, "labelLicenseID").Text);
                    Assert.False(UiDriver.Find<Button>(page, "buttonDeploymentSettings").Enabled);
                    // The name from the page data still reaches the header, even though the key
                    // failed.
                    Assert.Equal("Add drivers", UiDriver.Find<TaskSequenceEditorHeaderControl>(page, "taskSequenceEditorHeaderControl").NameText);
                }
                Assert.NotNull(message);
            });
        }
    }
}
