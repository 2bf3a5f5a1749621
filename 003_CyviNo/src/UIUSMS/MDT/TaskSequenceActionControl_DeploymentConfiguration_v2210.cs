/*
 * An alternative action page that shows license and version details and hands all option editing
 * to a DeploymentSettings object built over the same PropertyManager. Both constructors run
 * Initialize, which creates the designer controls and that settings object. The Load handler then
 * fills the labels from the license key, registers a validator requiring a non-empty CommandLine
 * from the settings, and validates once. After the settings dialog returns, ValidateForm reruns
 * validation and sets the dirty flag, while edits to the name or description set it to true.
 */
using CyviNo;
using Microsoft.BDD.Workbench;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using UIUSMS.Properties;

namespace UIUSMS.MDT
{
    public partial class TaskSequenceActionControl_DeploymentConfiguration_v2210 : TaskSequenceActionControl
    {
        private DeploymentSettings deploymentSettings;

        public TaskSequenceActionControl_DeploymentConfiguration_v2210() {
            Initialize();
        }

        public TaskSequenceActionControl_DeploymentConfiguration_v2210(SmsPageData data)
            : base(data)
        {
            Initialize();
        }

        private void Initialize() {
            InitializeComponent();

            // One instance per page; the Load-time validator and the settings dialog both use it,
            // so values the dialog changes are what the validator reads.
            deploymentSettings = new DeploymentSettings(PropertyManager);
        }

        private void CALVENIXTaskSequenceActionControl_Load(object sender, EventArgs e)
        {
            // A missing control is swallowed so the rest of Load still runs.
            try {
                Controls.Find("linkInfo", true).FirstOrDefault().Visible = false;
                Controls.Find("bannerPicture", true).FirstOrDefault().Visible = false;
            } catch(Exception) { }

            txtParentActionType.Text = Properties.Resources.ActionCategoryCALVENIX;
            if (string.IsNullOrEmpty(txtParentActionDescription.Text)) txtParentActionDescription.Text = Properties.Resources.DeploymentConfigurationDescriptionText;
            
            // Attached after the defaults above are written, so filling those defaults does not
            // mark the page dirty.
            txtParentActionName.TextChanged += BaseControl_TextChanged;
            txtParentActionDescription.TextChanged += BaseControl_TextChanged;
            
            try {
                // Any failure while parsing the key, taking its first three characters or reading
                // the file version lands in the catch. There all three labels show Unknown in red
                // and the settings button is disabled.
                var lk = new LicenseKey(deploymentSettings.CALVENIX_LicenseKey);
                labelOrganization.Text = lk.RegisteredCompanyName;
                labelLicenseID.Text = lk.EncryptedKey.Substring(0, 3);

                var vi = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
                labelVersion.Text = vi.ToString(vi.Revision == 0 ? 3 : 4);
            }
            catch (Exception ex) {
                labelOrganization.Text = "Unknown";
                labelOrganization.ForeColor = System.Drawing.Color.Red;

                labelLicenseID.Text = "Unknown";
                labelLicenseID.ForeColor = System.Drawing.Color.Red;

                labelVersion.Text = "Unknown";
                labelVersion.ForeColor = System.Drawing.Color.Red;

                buttonDeploymentSettings.Enabled = false;
                MessageBox.Show(ex.Message);
            }

            // The page counts as valid only when the settings hold a non-empty CommandLine.
            base.ControlsValidator.AddControl(buttonDeploymentSettings,
                () => string.IsNullOrEmpty(deploymentSettings.CommandLine) ? ControlDataState.Invalid : ControlDataState.Valid,
                "The CALVENIX Plug-in requires a CALVENIX Repository Location (either an SCCM Package or a Network Location.)");

            // Runs once so the validator state and dirty flag reflect the loaded settings before
            // any user action.
            ValidateForm();
        }

        private void BaseControl_TextChanged(object sender, EventArgs e)
        {
            // Marks the page dirty whether or not it is valid, unlike ValidateForm.
            SetDirtyFlag(true);
        }
        
        private void buttonDeploymentSettings_Click(object sender, EventArgs e)
        {
            // Whatever the dialog returns, validation reruns so a newly set or cleared CommandLine
            // changes the dirty flag.
            deploymentSettings.ShowDialog();

            // Update state
            ValidateForm();
        }

        private void ValidateForm()
        {
            // Each registered validator is rerun before AllControlsAreValid is read, and the page
            // is repainted afterward.
            base.ControlsValidator.ValidateAll();
            base.SetDirtyFlag(base.ControlsValidator.AllControlsAreValid());
            base.Refresh();
        }

        private void linkLabelSupport_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Opens the support address through the shell. On Win32Exception it tries Internet
                // Explorer, and if that also fails it shows the address in a message box.
                System.Diagnostics.Process.Start("https://support.example");
            }
            catch (System.ComponentModel.Win32Exception)
            {
                try
                {
                    System.Diagnostics.Process.Start("IExplore.exe", "https://support.example");
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    System.Windows.Forms.MessageBox.Show("We were unable to open the default browser as well as Internet Explorer. Please visit us at https://support.example for Support.");
                }
            }
        }
    }
}
