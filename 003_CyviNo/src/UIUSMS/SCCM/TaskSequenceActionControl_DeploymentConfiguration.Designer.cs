using Microsoft.ConfigurationManagement.AdminConsole.TaskSequenceEditor;
using System.ComponentModel;
using System.Windows.Forms;

namespace UIUSMS.SCCM
{
    /// <summary>
    /// The designer half of the page, laid out as in TaskSequenceActionControl_DeploymentConfiguration_OLD
    /// (the same page), with only the controls this page's code uses.
    /// </summary>
    partial class TaskSequenceActionControl_DeploymentConfiguration
    {
        private Button buttonDeploymentSettings;
        private PictureBox pictureBox1;
        private TaskSequenceEditorHeaderControl taskSequenceEditorHeaderControl;
        private Label label3;
        private LinkLabel linkLabelSupport;
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskSequenceActionControl_DeploymentConfiguration));
            this.buttonDeploymentSettings = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.taskSequenceEditorHeaderControl = new Microsoft.ConfigurationManagement.AdminConsole.TaskSequenceEditor.TaskSequenceEditorHeaderControl();
            this.label3 = new System.Windows.Forms.Label();
            this.linkLabelSupport = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonDeploymentSettings
            // 
            this.buttonDeploymentSettings.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDeploymentSettings.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonDeploymentSettings.Location = new System.Drawing.Point(134, 140);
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
            this.label3.Location = new System.Drawing.Point(3, 117);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(110, 23);
            this.label3.TabIndex = 74;
            this.label3.Text = "   Support:";
            // 
            // linkLabelSupport
            // 
            this.linkLabelSupport.AutoSize = true;
            this.linkLabelSupport.Location = new System.Drawing.Point(131, 117);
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
            this.Controls.Add(this.taskSequenceEditorHeaderControl);
            this.Controls.Add(this.pictureBox1);
            this.Name = "TaskSequenceActionControl_DeploymentConfiguration";
            this.Load += new System.EventHandler(this.CALVENIXTaskSequenceActionControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
