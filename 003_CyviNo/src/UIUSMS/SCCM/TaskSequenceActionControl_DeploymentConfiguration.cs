/*
 * Backs a task sequence editor page. On load it copies the step's Name and Description from the
 * PropertyManager into the header control, and it writes them back on every header edit. A
 * DeploymentSettings object built from the same PropertyManager is edited through a modal dialog.
 * Two rules registered with the ControlsInspector mark the page incomplete while the name or the
 * settings' command line is empty.
 */
using Microsoft.ConfigurationManagement.AdminConsole;
using Microsoft.ConfigurationManagement.AdminConsole.TaskSequenceEditor;

using System;
using System.ComponentModel;
using System.Windows.Forms;

using UIUSMS.Properties;

namespace UIUSMS.SCCM
{
    public partial class TaskSequenceActionControl_DeploymentConfiguration : SmsOsdEditorPageControl
    {
        /// <summary>
        /// Created once per page from the page's PropertyManager and reused each time the dialog
        /// opens.
        /// </summary>
        DeploymentSettings deploymentSettings;


        public TaskSequenceActionControl_DeploymentConfiguration(SmsPageData data) : base(data)
        {
            InitializeComponent();
            this.deploymentSettings = new DeploymentSettings(this.PropertyManager);
        }

        public override void InitializePageControl()
        {
            base.InitializePageControl();
        }

        /// <summary>
        /// The change handlers are attached only after the header is filled, so populating it does
        /// not echo the values back into the properties.
        /// </summary>
        private void CALVENIXTaskSequenceActionControl_Load(object sender, EventArgs e)
        {
            this.taskSequenceEditorHeaderControl.TypeText = Resources.ActionCategoryCALVENIX;
            this.taskSequenceEditorHeaderControl.NameText = this.PropertyManager["Name"].StringValue;
            this.taskSequenceEditorHeaderControl.DescriptionText = this.PropertyManager["Description"].StringValue;

            // A step with no stored description shows a default text; that text reaches the
            // properties only once a later header edit fires the change handler.
            if (string.IsNullOrEmpty(this.taskSequenceEditorHeaderControl.DescriptionText))
                this.taskSequenceEditorHeaderControl.DescriptionText = Resources.DeploymentConfigurationDescriptionText;

            this.taskSequenceEditorHeaderControl.NameTextChanged += new EventHandler(this.TaskSequenceEditorHeaderControl_TextChanged);
            this.taskSequenceEditorHeaderControl.DescriptionTextChanged += new EventHandler(this.TaskSequenceEditorHeaderControl_TextChanged);

            // Each rule is a lambda that reads the header and settings when it is called, so it
            // sees current values rather than those present at load.
            base.ControlsInspector.AddControl(
                this.taskSequenceEditorHeaderControl,
                () => String.IsNullOrEmpty(this.taskSequenceEditorHeaderControl.NameText) ? 
                         ControlDataState.Incomplete : 
                         ControlDataState.Complete,
                "The Task Sequence Name field cannot be empty.");

            base.ControlsInspector.AddControl(this.buttonDeploymentSettings,
                () => String.IsNullOrEmpty(this.deploymentSettings.CommandLine) ?
                         ControlDataState.Incomplete :
                         ControlDataState.Complete,
                "A Primary CALVENIX Package must be selected for the CALVENIX Plug-in to execute.");

            ValidateForm();
        }

        private void TaskSequenceEditorHeaderControl_TextChanged(object sender, EventArgs e)
        {
            // Both fields are written back whichever one changed, because one handler serves both
            // events.
            base.PropertyManager["Name"].StringValue = this.taskSequenceEditorHeaderControl.NameText;
            base.PropertyManager["Description"].StringValue = this.taskSequenceEditorHeaderControl.DescriptionText;

            this.SetDirty();
        }

        private void buttonDeploymentSettings_Click(object sender, EventArgs e)
        {
            // ShowDialog blocks until the dialog closes, so the command-line rule sees the
            // settings as the dialog left them.
            this.deploymentSettings.ShowDialog();

            this.ValidateForm();
            this.SetDirty();
        }


        private void SetDirty()
        {

        }

        private void ValidateForm()
        {

        }

        private void linkLabelSupport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // A bare URL makes the shell open it in the default browser. Only a failure with
                // this specific error code retries with Internet Explorer; any other
                // Win32Exception is swallowed without a message.
                System.Diagnostics.Process.Start("https://support.vendor.example");
            }
            catch (System.ComponentModel.Win32Exception noBrowser)
            {
                if (noBrowser.ErrorCode == -2147467259)
                {
                    try
                    {
                        System.Diagnostics.Process.Start("IExplore.exe", "https://support.vendor.example");
                    }
                    catch (System.ComponentModel.Win32Exception noBrowserIE)
                    {
                        if (noBrowserIE.ErrorCode == -2147467259)
                        {
                            MessageBox.Show("We were unable to open the default browser as well as Internet Explorer. Please visit us at https://support.vendor.example for Support.");
                        }
                    }
                }
            }
        }
    }
}
