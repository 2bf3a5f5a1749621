/*
 * A task-sequence action page that edits three stored properties (repository path,
 * signed-drivers-only flag and advanced switches) and, on apply, turns them into the step's
 * command line. The constructor loads the properties into the controls, hides two base-class
 * controls, sets tooltips and registers validators for the action name and the repository path.
 * Every edit then runs ValidateForm, which sets the dirty flag only while all validators pass.
 * ApplyChanges writes the controls back and rebuilds CommandLine from the stored values, and the
 * browse button fills the path box with a UNC path.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.BDD.Workbench;
using CyviNo.Network;
using UIUSMS.Properties;


namespace UIUSMS.MDT
{
	public class TaskSequenceActionControl_DeploymentConfiguration : TaskSequenceActionControl
	{
		private PictureBox pictureBox;
		private TextBox textBoxCALVENIXRepositoryPath;
		private Label label1;
		private Button buttonBrowseCALVENIXRepositoryPath;
		private TextBox textBoxAdvancedSwitches;
		private Label label2;
		private CheckBox checkBoxSignedDriversOnly;
		private ToolTip toolTip;
		private Label label3;
		private Panel panel1;
		private System.ComponentModel.IContainer components = null;

		public TaskSequenceActionControl_DeploymentConfiguration(SmsPageData data) : base(data)
		{
			InitializeComponent();
	
			Controls.Find("linkInfo", true).FirstOrDefault().Visible = false;
			Controls.Find("bannerPicture", true).FirstOrDefault().Visible = false;

			txtParentActionType.Text = Resources.ActionCategoryCALVENIX;
			
			// Defaults fill only an empty name or description, so text the user stored earlier is
			// kept.
			if (string.IsNullOrEmpty(txtParentActionName.Text)) txtParentActionName.Text = Resources.DeploymentConfigurationText;
			if (string.IsNullOrEmpty(txtParentActionDescription.Text)) txtParentActionDescription.Text = Resources.DeploymentConfigurationDescriptionText;

			this.textBoxCALVENIXRepositoryPath.Text		 = base.PropertyManager["CALVENIX_RepositoryPath"].StringValue;
            this.checkBoxSignedDriversOnly.Checked	 = base.PropertyManager["CALVENIX_SignedDriversOnly"].BooleanValue;
			this.textBoxAdvancedSwitches.Text		 = base.PropertyManager["CALVENIX_AdvancedSwitches"].StringValue;

			// AutoPopDelay is in milliseconds, so Int16.MaxValue keeps the long tooltips up for
			// about 33 seconds.
			toolTip.AutoPopDelay = Int16.MaxValue;
			toolTip.SetToolTip(this.textBoxCALVENIXRepositoryPath, "Enter the path to the CALVENIX Repository.\r\n\r\nThis path must be " +
				"accessible to machines during deployment in order to access CALVENIX drivers.");
			toolTip.SetToolTip(this.checkBoxSignedDriversOnly, "Select this option to only include digitally signed drivers in this deployment.");
			toolTip.SetToolTip(this.textBoxAdvancedSwitches, "Advanced Switches adjust CALVENIX behavior during deployment.\r\n\r\nFor more information, see the User Guide.");

			var vi = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);

			toolTip.SetToolTip(pictureBox, "CALVENIX Plug-in Version: " + vi.ToString(vi.Revision == 0 ? 3 : 4));

			base.ControlsValidator.AddControl(txtParentActionName.Parent,
				() => string.IsNullOrEmpty(txtParentActionName.Text) ? ControlDataState.Invalid : ControlDataState.Valid,
				"Input a valid name for this action.");
			
			base.ControlsValidator.AddControl(textBoxCALVENIXRepositoryPath,
				() => string.IsNullOrEmpty(textBoxCALVENIXRepositoryPath.Text) ? ControlDataState.Invalid : ControlDataState.Valid,
				"A CALVENIX Repository Path is required.");
			
			Initialized = true;
		}

		/// <summary>
		/// Wired to TextChanged of the text boxes and Click of the checkbox. The dirty flag takes
		/// the result of AllControlsAreValid, so it is false while any validator fails.
		/// </summary>
		private void ValidateForm(object sender, EventArgs e) {
			SetDirtyFlag(base.ControlsValidator.AllControlsAreValid());
		}

		protected override bool ApplyChanges(out System.Windows.Forms.Control errorControl, out bool showError)
		{
			base.PropertyManager["CALVENIX_RepositoryPath"].StringValue		= this.textBoxCALVENIXRepositoryPath.Text;
            base.PropertyManager["CALVENIX_SignedDriversOnly"].BooleanValue	= this.checkBoxSignedDriversOnly.Checked;
			// Curly double quotes, em dashes and en dashes are stored as the ASCII '"' and '-'
			// characters.
			base.PropertyManager["CALVENIX_AdvancedSwitches"].StringValue	= this.textBoxAdvancedSwitches.Text
				.Replace('“', '"')
				.Replace('”', '"')
				.Replace('—', '-')
				.Replace('–', '-');

			// Clearing first means an empty repository path leaves no command from an earlier
			// apply.
			base.PropertyManager["CommandLine"].StringValue = string.Empty;

			if (!string.IsNullOrEmpty(this.textBoxCALVENIXRepositoryPath.Text)) {
				var sb = new StringBuilder();

				sb.AppendFormat("\"{0}\"", Path.Combine(this.textBoxCALVENIXRepositoryPath.Text, "%PROCESSOR_ARCHITECTURE%\\uiuprep.exe"));
				sb.Append(" -run");
				sb.AppendFormat(" -licensekey \"{0}\"", base.PropertyManager["CALVENIX_LicenseKey"].StringValue);

				// The flag and switches are read back from the properties just stored, so the
				// command matches the saved values.
				if (base.PropertyManager["CALVENIX_SignedDriversOnly"].BooleanValue)
					sb.Append(" -signeddriversonly");
				
				if (!string.IsNullOrEmpty(base.PropertyManager["CALVENIX_AdvancedSwitches"].StringValue))
					sb.AppendFormat(" {0}", base.PropertyManager["CALVENIX_AdvancedSwitches"].StringValue);

				// Multi-line switches collapse to one line. CRLF is replaced before lone CR and
				// LF, so each line break becomes one space rather than two, and tabs also become
				// spaces.
				base.PropertyManager["CommandLine"].StringValue = sb.ToString()
					.Replace("\r\n", " ")
					.Replace("\r", " ")
					.Replace("\n", " ")
					.Replace("\t", " ");
			}
			
			return base.ApplyChanges(out errorControl, out showError);
		}

		private void ButtonBrowseCALVENIXRepositoryPath_Click(object sender, EventArgs e)
		{
			var fbd = new FolderBrowserDialog();
			fbd.ShowNewFolderButton = false;
            fbd.RootFolder			= Environment.SpecialFolder.Desktop;
            fbd.Description			= "Select the Directory where the CALVENIX Package is located:";

			if (fbd.ShowDialog() == DialogResult.OK) {
				string selectedPath = fbd.SelectedPath;

				// Only drive-letter paths such as D:\Repo are rewritten; a path already in UNC
				// form is kept as chosen. On a local drive, D:\Repo becomes \\host.fqdn\Repo,
				// using the folder path below the drive as the share path.
				if (selectedPath.Substring(1, 2).Equals(":\\")) {
					var path = selectedPath.Substring(3, selectedPath.Length - 3);
					
					// A mapped network drive stands for its remote share, a local drive for this machine.
					selectedPath = new DriveInfo(selectedPath).DriveType == DriveType.Network ? NetworkUtilities.ConvertPathToUNC(selectedPath) : string.Format("\\\\{0}\\{1}", NetworkUtilities.GetLocalFQDN(), path); 
				}
				
                this.textBoxCALVENIXRepositoryPath.Text = selectedPath; 
			}
		}

		#region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
				if (components != null) {
					components.Dispose();
				}
			}

			base.Dispose(disposing);
        }

		/// <summary>
		/// Besides layout, this wires ValidateForm to edits of the base name and description boxes
		/// and to the page's own inputs. Each SetChildIndex(…, 0) call moves a control to the
		/// front, so the last one called ends up on top.
		/// </summary>
		private void InitializeComponent() {
			this.components			 = new System.ComponentModel.Container();
			this.pictureBox			 = new System.Windows.Forms.PictureBox();
			this.textBoxCALVENIXRepositoryPath = new System.Windows.Forms.TextBox();
			this.label1				 = new System.Windows.Forms.Label();
			this.buttonBrowseCALVENIXRepositoryPath = new System.Windows.Forms.Button();
			this.textBoxAdvancedSwitches	 = new System.Windows.Forms.TextBox();
			this.label2				 = new System.Windows.Forms.Label();
            this.checkBoxSignedDriversOnly		 = new System.Windows.Forms.CheckBox();
			this.toolTip			 = new System.Windows.Forms.ToolTip(this.components);
			this.label3				 = new System.Windows.Forms.Label();
			this.panel1				 = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// txtParentActionDescription
			// 
			this.txtParentActionDescription.TextChanged += new EventHandler(ValidateForm);
			// 
			// txtParentActionName
			// 
			this.txtParentActionName.TextChanged += new EventHandler(ValidateForm);
			// 
			// pictureBox
			// 
			this.pictureBox.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.pictureBox.Image = global::UIUSMS.Properties.Resources.calvenix_plugin_banner;
			this.pictureBox.Location = new System.Drawing.Point(101, 440);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(297, 52);
			this.pictureBox.TabIndex = 2;
			this.pictureBox.TabStop = false;
			// 
			// textBoxCALVENIXRepositoryPath
			// 
			this.textBoxCALVENIXRepositoryPath.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
			this.textBoxCALVENIXRepositoryPath.Location = new System.Drawing.Point(17, 166);
			this.textBoxCALVENIXRepositoryPath.Margin = new System.Windows.Forms.Padding(3, 3, 20, 3);
			this.textBoxCALVENIXRepositoryPath.Name = "textBoxCALVENIXRepositoryPath";
			this.textBoxCALVENIXRepositoryPath.Size = new System.Drawing.Size(356, 20);
			this.textBoxCALVENIXRepositoryPath.TabIndex = 42;
			this.textBoxCALVENIXRepositoryPath.TextChanged += new EventHandler(ValidateForm);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(14, 150);
			this.label1.Margin = new System.Windows.Forms.Padding(3, 10, 3, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(107, 13);
			this.label1.TabIndex = 41;
			this.label1.Text = "CALVENIX Repository Path:";
			// 
			// buttonBrowseCALVENIXRepositoryPath
			// 
			this.buttonBrowseCALVENIXRepositoryPath.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.buttonBrowseCALVENIXRepositoryPath.Location = new System.Drawing.Point(253, 192);
			this.buttonBrowseCALVENIXRepositoryPath.Name = "buttonBrowseCALVENIXRepositoryPath";
			this.buttonBrowseCALVENIXRepositoryPath.Size = new System.Drawing.Size(120, 23);
			this.buttonBrowseCALVENIXRepositoryPath.TabIndex = 43;
			this.buttonBrowseCALVENIXRepositoryPath.Text = "Browse";
			this.buttonBrowseCALVENIXRepositoryPath.UseVisualStyleBackColor = true;
			this.buttonBrowseCALVENIXRepositoryPath.Click += new EventHandler(ButtonBrowseCALVENIXRepositoryPath_Click);
			// 
			// textBoxAdvancedSwitches
			// 
			this.textBoxAdvancedSwitches.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
			this.textBoxAdvancedSwitches.Location = new System.Drawing.Point(17, 271);
			this.textBoxAdvancedSwitches.Multiline = true;
			this.textBoxAdvancedSwitches.Name = "textBoxAdvancedSwitches";
			this.textBoxAdvancedSwitches.ScrollBars = ScrollBars.Both;
			this.textBoxAdvancedSwitches.Size = new System.Drawing.Size(356, 148);
			this.textBoxAdvancedSwitches.TabIndex = 51;
			this.textBoxAdvancedSwitches.TextChanged += new EventHandler(ValidateForm);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(14, 255);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(105, 13);
			this.label2.TabIndex = 50;
			this.label2.Text = "Advanced Switches:";
			// 
			// checkBoxSignedDriversOnly
			// 
			this.checkBoxSignedDriversOnly.AutoSize = true;
			this.checkBoxSignedDriversOnly.Location = new System.Drawing.Point(17, 228);
			this.checkBoxSignedDriversOnly.Margin = new System.Windows.Forms.Padding(10);
			this.checkBoxSignedDriversOnly.Name = "checkBoxSignedDriversOnly";
			this.checkBoxSignedDriversOnly.Size = new System.Drawing.Size(119, 17);
			this.checkBoxSignedDriversOnly.TabIndex = 48;
			this.checkBoxSignedDriversOnly.Text = "Signed Drivers Only";
			this.checkBoxSignedDriversOnly.UseVisualStyleBackColor = true;
			this.checkBoxSignedDriversOnly.Click += new EventHandler(ValidateForm);
			// 
			// label3
			// 
			this.label3.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.label3.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label3.ForeColor = System.Drawing.Color.FromArgb(60, 102, 176);
			this.label3.Location = new System.Drawing.Point(169, 16);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(181, 23);
			this.label3.TabIndex = 52;
			this.label3.Text = "Universal Imaging Utility";
			// 
			// panel1
			// 
			this.panel1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.panel1.AutoSize = true;
			this.panel1.Controls.Add(this.label3);
			this.panel1.Location = new System.Drawing.Point(0, 440);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(348, 52);
			this.panel1.TabIndex = 53;
			// 
			// TaskSequenceActionControl_DeploymentConfiguration
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.pictureBox);
			this.Controls.Add(this.textBoxAdvancedSwitches);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.checkBoxSignedDriversOnly);
			this.Controls.Add(this.buttonBrowseCALVENIXRepositoryPath);
			this.Controls.Add(this.textBoxCALVENIXRepositoryPath);
			this.Controls.Add(this.label1);
			this.Name = "TaskSequenceActionControl_DeploymentConfiguration";
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.textBoxCALVENIXRepositoryPath, 0);
			this.Controls.SetChildIndex(this.buttonBrowseCALVENIXRepositoryPath, 0);
			this.Controls.SetChildIndex(this.checkBoxSignedDriversOnly, 0);
			this.Controls.SetChildIndex(this.label2, 0);
			this.Controls.SetChildIndex(this.textBoxAdvancedSwitches, 0);
			this.Controls.SetChildIndex(this.txtParentActionType, 0);
			this.Controls.SetChildIndex(this.txtParentActionDescription, 0);
			this.Controls.SetChildIndex(this.txtParentActionName, 0);
			this.Controls.SetChildIndex(this.pictureBox, 0);
			this.Controls.SetChildIndex(this.panel1, 0);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
