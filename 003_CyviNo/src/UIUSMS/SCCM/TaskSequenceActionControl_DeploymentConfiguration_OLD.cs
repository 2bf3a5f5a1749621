/*
 * Backs a task sequence editor page that syncs the step's Name and Description with the
 * PropertyManager and gates completion on a name and a settings command line. It also shows
 * license details. On load it parses the license key held in DeploymentSettings. Success fills the
 * organization, license ID and version labels; any failure shows "Unknown" in red, disables the
 * settings button and displays the error text. InitializeComponent builds the whole layout in
 * code, and Dispose releases the component container.
 */
using Microsoft.ConfigurationManagement.AdminConsole;
using Microsoft.ConfigurationManagement.AdminConsole.TaskSequenceEditor;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Management;
using System.Windows.Forms;
using UIUSMS.Properties;

namespace UIUSMS.SCCM
{
    public class TaskSequenceActionControl_DeploymentConfiguration_OLD : SmsOsdEditorPageControl
    {
        DeploymentSettings deploymentSettings;

        private Label labelLicenseID;
        private Label label1;
        private Label labelVersion;
        private Label label4;
        private Label labelOrganization;
        private Label label2;
        private Button buttonDeploymentSettings;
        private PictureBox pictureBox1;
        private TaskSequenceEditorHeaderControl taskSequenceEditorHeaderControl;
        private Label label3;
        private LinkLabel linkLabelSupport;
        private IContainer components = null;


        public TaskSequenceActionControl_DeploymentConfiguration_OLD(SmsPageData data)
            : base(data)
        {
            // The controls must exist before the Load handler fills them.
            InitializeComponent();

            deploymentSettings = new DeploymentSettings(this.PropertyManager);
        }

        public override void InitializePageControl()
        {
            base.InitializePageControl();
        }

        private void CALVENIXTaskSequenceActionControl_Load(object sender, EventArgs e)
        {
            this.taskSequenceEditorHeaderControl.TypeText = Resources.ActionCategoryCALVENIX;
            this.taskSequenceEditorHeaderControl.NameText = this.PropertyManager["Name"].StringValue;
            this.taskSequenceEditorHeaderControl.DescriptionText = this.PropertyManager["Description"].StringValue;

            if (string.IsNullOrEmpty(this.taskSequenceEditorHeaderControl.DescriptionText))
                this.taskSequenceEditorHeaderControl.DescriptionText = Resources.DeploymentConfigurationDescriptionText;

            this.taskSequenceEditorHeaderControl.NameTextChanged += new EventHandler(this.TaskSequenceEditorHeaderControl_TextChanged);
            this.taskSequenceEditorHeaderControl.DescriptionTextChanged += new EventHandler(this.TaskSequenceEditorHeaderControl_TextChanged);

            // Any exception from parsing, including a null or empty key, lands in the catch, so
            // the page still loads and the validation rules below are still registered.
            try
            {
                CyviNo.LicenseKey licenseKey = new CyviNo.LicenseKey(this.deploymentSettings.CALVENIX_LicenseKey);

                this.labelOrganization.Text = licenseKey.RegisteredCompanyName;
                // The ID is the first three characters of the key as entered, not of the
                // unscrambled text; LicenseKey's length check guarantees at least 35 characters.
                this.labelLicenseID.Text = licenseKey.EncryptedKey.Substring(0, 3);
                // Shows the file version of the running assembly, not a version taken from the
                // license.
                this.labelVersion.Text = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
            }
            catch (Exception ex)
            {
                this.labelOrganization.Text = "Unknown";
                this.labelOrganization.ForeColor = Color.Red;
                this.labelLicenseID.Text = "Unknown";
                this.labelLicenseID.ForeColor = Color.Red;
                // With the button disabled the settings dialog cannot be opened from this page
                // while the key fails to parse.
                this.buttonDeploymentSettings.Enabled = false;
                MessageBox.Show(ex.Message);
            }

            // The anonymous delegates run each time the inspector checks the page and read the
            // current name and command line.
            base.ControlsInspector.AddControl(this.taskSequenceEditorHeaderControl,
                delegate
                {
                    return String.IsNullOrEmpty(this.taskSequenceEditorHeaderControl.NameText) ?
                        ControlDataState.Incomplete : ControlDataState.Complete;

                },
                "The Task Sequence Name field cannot be empty.");

            base.ControlsInspector.AddControl(this.buttonDeploymentSettings,
                delegate
                {
                    return String.IsNullOrEmpty(this.deploymentSettings.CommandLine) ?
                        ControlDataState.Incomplete : ControlDataState.Complete;

                },
                "A Primary CALVENIX Package must be selected for the CALVENIX Plug-in to execute.");

            ValidateForm();
        }

        private void TaskSequenceEditorHeaderControl_TextChanged(object sender, EventArgs e)
        {
            base.PropertyManager["Name"].StringValue = this.taskSequenceEditorHeaderControl.NameText;
            base.PropertyManager["Description"].StringValue = this.taskSequenceEditorHeaderControl.DescriptionText;

            this.SetDirty();
        }

        private void buttonDeploymentSettings_Click(object sender, EventArgs e)
        {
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

        /// <summary>
        /// Any Win32Exception, whatever its error code, triggers the Internet Explorer retry, and a
        /// second one shows the message.
        /// </summary>
        private void linkLabelSupport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://support.vendor.example");
            }
            catch (System.ComponentModel.Win32Exception)
            {
                try
                {
                    System.Diagnostics.Process.Start("IExplore.exe", "https://support.vendor.example");
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    MessageBox.Show("We were unable to open the default browser as well as Internet Explorer. Please visit us at https://support.vendor.example for Support.");
                }
            }
        }

        /// <summary>
        /// Releases the component container only on explicit disposal, then lets the base class
        /// dispose the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control, sets fixed positions and sizes between SuspendLayout and
        /// ResumeLayout, adds the controls to the page and hooks the Load, Click and LinkClicked
        /// handlers. The picture's image is loaded from this class's resource file.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskSequenceActionControl_DeploymentConfiguration_OLD));
            this.labelLicenseID = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.labelVersion = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.labelOrganization = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonDeploymentSettings = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.taskSequenceEditorHeaderControl = new Microsoft.ConfigurationManagement.AdminConsole.TaskSequenceEditor.TaskSequenceEditorHeaderControl();
            this.label3 = new System.Windows.Forms.Label();
            this.linkLabelSupport = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // labelLicenseID
            // 
            this.labelLicenseID.Location = new System.Drawing.Point(131, 140);
            this.labelLicenseID.Name = "labelLicenseID";
            this.labelLicenseID.Size = new System.Drawing.Size(241, 23);
            this.labelLicenseID.TabIndex = 71;
            this.labelLicenseID.Text = "XXX";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(3, 140);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(110, 23);
            this.label1.TabIndex = 70;
            this.label1.Text = "   License ID:";
            // 
            // labelVersion
            // 
            this.labelVersion.Location = new System.Drawing.Point(131, 163);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(241, 23);
            this.labelVersion.TabIndex = 69;
            this.labelVersion.Text = "X.X.X.X";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(3, 163);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(110, 23);
            this.label4.TabIndex = 68;
            this.label4.Text = "   Version:";
            // 
            // labelOrganization
            // 
            this.labelOrganization.Location = new System.Drawing.Point(131, 117);
            this.labelOrganization.Name = "labelOrganization";
            this.labelOrganization.Size = new System.Drawing.Size(241, 23);
            this.labelOrganization.TabIndex = 67;
            this.labelOrganization.Text = "XXXXXXXX";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(3, 117);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(110, 23);
            this.label2.TabIndex = 66;
            this.label2.Text = "   Organization:";
            // 
            // buttonDeploymentSettings
            // 
            this.buttonDeploymentSettings.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDeploymentSettings.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonDeploymentSettings.Location = new System.Drawing.Point(134, 209);
            this.buttonDeploymentSettings.Margin = new System.Windows.Forms.Padding(3, 10, 3, 3);
            this.buttonDeploymentSettings.Name = "buttonDeploymentSettings";
            this.buttonDeploymentSettings.Size = new System.Drawing.Size(229, 23);
            this.buttonDeploymentSettings.TabIndex = 65;
            this.buttonDeploymentSettings.Text = "Configure Deployment Settings";
            this.buttonDeploymentSettings.UseVisualStyleBackColor = true;
            this.buttonDeploymentSettings.Click += new System.EventHandler(this.buttonDeploymentSettings_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(-20, 304);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(398, 50);
            this.pictureBox1.TabIndex = 72;
            this.pictureBox1.TabStop = false;
            // 
            // taskSequenceEditorHeaderControl
            // 
            this.taskSequenceEditorHeaderControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.taskSequenceEditorHeaderControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.taskSequenceEditorHeaderControl.ControlType = Microsoft.ConfigurationManagement.AdminConsole.TaskSequenceEditor.TseHeaderControlType.ActionTaskSequence;
            this.taskSequenceEditorHeaderControl.DescriptionText = "";
            this.taskSequenceEditorHeaderControl.Location = new System.Drawing.Point(0, 6);
            this.taskSequenceEditorHeaderControl.Margin = new System.Windows.Forms.Padding(0);
            this.taskSequenceEditorHeaderControl.Name = "taskSequenceEditorHeaderControl";
            this.taskSequenceEditorHeaderControl.NameText = "";
            this.taskSequenceEditorHeaderControl.Size = new System.Drawing.Size(378, 106);
            this.taskSequenceEditorHeaderControl.TabIndex = 73;
            this.taskSequenceEditorHeaderControl.TypeText = "";
            this.taskSequenceEditorHeaderControl.ValidateType = false;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(3, 186);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(110, 23);
            this.label3.TabIndex = 74;
            this.label3.Text = "   Support:";
            // 
            // linkLabelSupport
            // 
            this.linkLabelSupport.AutoSize = true;
            this.linkLabelSupport.Location = new System.Drawing.Point(131, 186);
            this.linkLabelSupport.Name = "linkLabelSupport";
            this.linkLabelSupport.Size = new System.Drawing.Size(114, 13);
            this.linkLabelSupport.TabIndex = 75;
            this.linkLabelSupport.TabStop = true;
            this.linkLabelSupport.Text = "https://support.vendor.example";
            this.linkLabelSupport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelSupport_LinkClicked);
            // 
            // TaskSequenceActionControl_DeploymentConfiguration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.linkLabelSupport);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.buttonDeploymentSettings);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.taskSequenceEditorHeaderControl);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.labelLicenseID);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.labelOrganization);
            this.Name = "TaskSequenceActionControl_DeploymentConfiguration";
            this.Load += new System.EventHandler(this.CALVENIXTaskSequenceActionControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
