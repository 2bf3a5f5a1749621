namespace UIUSMS.MDT
{
    partial class TaskSequenceActionControl_DeploymentConfiguration_v2210
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskSequenceActionControl_DeploymentConfiguration_v2210));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.labelLicenseID = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.labelVersion = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.labelOrganization = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonDeploymentSettings = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.linkLabelSupport = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 442);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(398, 50);
            this.pictureBox1.TabIndex = 47;
            this.pictureBox1.TabStop = false;
            // 
            // labelLicenseID
            // 
            this.labelLicenseID.Location = new System.Drawing.Point(101, 174);
            this.labelLicenseID.Name = "labelLicenseID";
            this.labelLicenseID.Size = new System.Drawing.Size(272, 23);
            this.labelLicenseID.TabIndex = 64;
            this.labelLicenseID.Text = "XXX";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(17, 174);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(78, 23);
            this.label1.TabIndex = 63;
            this.label1.Text = "License ID:";
            // 
            // labelVersion
            // 
            this.labelVersion.Location = new System.Drawing.Point(101, 197);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(272, 23);
            this.labelVersion.TabIndex = 62;
            this.labelVersion.Text = "X.X.X.X";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(17, 197);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(78, 23);
            this.label4.TabIndex = 61;
            this.label4.Text = "Version:";
            // 
            // labelOrganization
            // 
            this.labelOrganization.Location = new System.Drawing.Point(101, 151);
            this.labelOrganization.Name = "labelOrganization";
            this.labelOrganization.Size = new System.Drawing.Size(272, 23);
            this.labelOrganization.TabIndex = 60;
            this.labelOrganization.Text = "XXXXXXXX";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(17, 151);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(78, 23);
            this.label2.TabIndex = 59;
            this.label2.Text = "Organization:";
            // 
            // buttonDeploymentSettings
            // 
            this.buttonDeploymentSettings.Location = new System.Drawing.Point(101, 246);
            this.buttonDeploymentSettings.Name = "buttonDeploymentSettings";
            this.buttonDeploymentSettings.Size = new System.Drawing.Size(272, 23);
            this.buttonDeploymentSettings.TabIndex = 58;
            this.buttonDeploymentSettings.Text = "Configure Deployment Settings";
            this.buttonDeploymentSettings.UseVisualStyleBackColor = true;
            this.buttonDeploymentSettings.Click += new System.EventHandler(this.buttonDeploymentSettings_Click);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(17, 220);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(78, 23);
            this.label3.TabIndex = 65;
            this.label3.Text = "Support:";
            // 
            // linkLabelSupport
            // 
            this.linkLabelSupport.Location = new System.Drawing.Point(101, 220);
            this.linkLabelSupport.Name = "linkLabelSupport";
            this.linkLabelSupport.Size = new System.Drawing.Size(272, 23);
            this.linkLabelSupport.TabIndex = 66;
            this.linkLabelSupport.TabStop = true;
            this.linkLabelSupport.Text = "https://support.example";
            this.linkLabelSupport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelSupport_LinkClicked);
            // 
            // TaskSequenceActionControl_DeploymentConfiguration_v2210
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.linkLabelSupport);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.labelLicenseID);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.labelOrganization);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.buttonDeploymentSettings);
            this.Controls.Add(this.pictureBox1);
            this.Name = "TaskSequenceActionControl_DeploymentConfiguration";
            this.Load += new System.EventHandler(this.CALVENIXTaskSequenceActionControl_Load);
            this.Controls.SetChildIndex(this.txtParentActionType, 0);
            this.Controls.SetChildIndex(this.txtParentActionDescription, 0);
            this.Controls.SetChildIndex(this.txtParentActionName, 0);
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            this.Controls.SetChildIndex(this.buttonDeploymentSettings, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.labelOrganization, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.labelVersion, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.labelLicenseID, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.linkLabelSupport, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label labelLicenseID;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelVersion;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label labelOrganization;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button buttonDeploymentSettings;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.LinkLabel linkLabelSupport;
    }
}
