namespace CALVENIX.Controls.Utilities
{
    partial class WinPEBootPlus
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WinPEBootPlus));
            this.panel = new System.Windows.Forms.Panel();
            this.checkBoxClearDriverStore = new System.Windows.Forms.CheckBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.textBoxWIMImagePath = new System.Windows.Forms.TextBox();
            this.buttonBrowseWIMImagePath = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.buttonStart = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label10 = new System.Windows.Forms.Label();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.AutoSize = true;
            this.panel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel.BackColor = System.Drawing.Color.White;
            this.panel.Controls.Add(this.checkBoxClearDriverStore);
            this.panel.Controls.Add(this.buttonCancel);
            this.panel.Controls.Add(this.textBoxWIMImagePath);
            this.panel.Controls.Add(this.buttonBrowseWIMImagePath);
            this.panel.Controls.Add(this.label6);
            this.panel.Controls.Add(this.buttonStart);
            this.panel.Controls.Add(this.label1);
            this.panel.Controls.Add(this.groupBox1);
            this.panel.Controls.Add(this.label10);
            this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.Margin = new System.Windows.Forms.Padding(0);
            this.panel.Name = "panel";
            this.panel.Padding = new System.Windows.Forms.Padding(10);
            this.panel.Size = new System.Drawing.Size(1156, 392);
            this.panel.TabIndex = 1;
            // 
            // checkBoxClearDriverStore
            // 
            this.checkBoxClearDriverStore.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.checkBoxClearDriverStore.AutoSize = true;
            this.checkBoxClearDriverStore.Location = new System.Drawing.Point(194, 214);
            this.checkBoxClearDriverStore.Name = "checkBoxClearDriverStore";
            this.checkBoxClearDriverStore.Size = new System.Drawing.Size(106, 17);
            this.checkBoxClearDriverStore.TabIndex = 22;
            this.checkBoxClearDriverStore.Text = "Clear DriverStore";
            this.checkBoxClearDriverStore.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.Enabled = false;
            this.buttonCancel.Location = new System.Drawing.Point(1026, 359);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(3, 3, 10, 10);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(120, 23);
            this.buttonCancel.TabIndex = 21;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // textBoxWIMImagePath
            // 
            this.textBoxWIMImagePath.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.textBoxWIMImagePath.Location = new System.Drawing.Point(194, 188);
            this.textBoxWIMImagePath.Name = "textBoxWIMImagePath";
            this.textBoxWIMImagePath.Size = new System.Drawing.Size(804, 20);
            this.textBoxWIMImagePath.TabIndex = 20;
            this.textBoxWIMImagePath.TextChanged += new System.EventHandler(this.textBoxWIMImagePath_TextChanged);
            // 
            // buttonBrowseWIMImagePath
            // 
            this.buttonBrowseWIMImagePath.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.buttonBrowseWIMImagePath.Location = new System.Drawing.Point(158, 186);
            this.buttonBrowseWIMImagePath.Name = "buttonBrowseWIMImagePath";
            this.buttonBrowseWIMImagePath.Size = new System.Drawing.Size(30, 23);
            this.buttonBrowseWIMImagePath.TabIndex = 19;
            this.buttonBrowseWIMImagePath.Text = "...";
            this.buttonBrowseWIMImagePath.UseVisualStyleBackColor = true;
            this.buttonBrowseWIMImagePath.Click += new System.EventHandler(this.buttonBrowseWIMImagePath_Click);
            // 
            // label6
            // 
            this.label6.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(191, 170);
            this.label6.Margin = new System.Windows.Forms.Padding(3, 20, 3, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(227, 13);
            this.label6.TabIndex = 18;
            this.label6.Text = "Select the Windows PE .WIM image to modify:";
            // 
            // buttonStart
            // 
            this.buttonStart.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonStart.Location = new System.Drawing.Point(900, 359);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new System.Drawing.Size(120, 23);
            this.buttonStart.TabIndex = 10;
            this.buttonStart.Text = "Start";
            this.buttonStart.UseVisualStyleBackColor = true;
            this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(13, 77);
            this.label1.Margin = new System.Windows.Forms.Padding(3, 0, 3, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(1130, 53);
            this.label1.TabIndex = 9;
            this.label1.Text = resources.GetString("label1.Text");
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Location = new System.Drawing.Point(13, 55);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(3, 10, 3, 20);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(1130, 2);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "groupBox1";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label10.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(60)))), ((int)(((byte)(102)))), ((int)(((byte)(176)))));
            this.label10.Location = new System.Drawing.Point(13, 20);
            this.label10.Margin = new System.Windows.Forms.Padding(3, 10, 3, 0);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(195, 25);
            this.label10.TabIndex = 7;
            this.label10.Text = "Windows PE Boot+";
            // 
            // WinPEBootPlus
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel);
            this.Name = "WinPEBootPlus";
            this.Size = new System.Drawing.Size(1156, 392);
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Panel panel;
        private System.Windows.Forms.Button buttonStart;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox textBoxWIMImagePath;
        private System.Windows.Forms.Button buttonBrowseWIMImagePath;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.CheckBox checkBoxClearDriverStore;
    }
}
