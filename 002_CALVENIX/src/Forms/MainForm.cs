using System;
using System.Windows.Forms;
using CALVENIX.Controls;
using CALVENIX.Controls.Utilities;

namespace CALVENIX.Forms
{
    /// <summary>
    /// The main window: Repository Management and WinPE Boot+, one page each, the Licensing menu
    /// option, and a status line with the Controller's progress.
    /// </summary>
    public class MainForm : Form
    {
        private Controller Controller => Controller.Instance;

        private readonly ToolStripStatusLabel statusLabel = new ToolStripStatusLabel { Name = "statusLabel", Spring = true, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
        private readonly ToolStripProgressBar progressBar = new ToolStripProgressBar { Name = "progressBar" };

        public MainForm()
        {
            var menu = new MenuStrip();
            var licensing = new ToolStripMenuItem("Licensing") { Name = "menuLicensing" };
            licensing.Click += Licensing_Click;
            menu.Items.Add(licensing);

            var tabs = new TabControl { Name = "tabs", Dock = DockStyle.Fill };
            var repositories = new TabPage("Repository Management");
            repositories.Controls.Add(new RepositoryManagementControl2());
            var winPEBootPlus = new TabPage("WinPE Boot+");
            winPEBootPlus.Controls.Add(new WinPEBootPlus());
            tabs.TabPages.Add(repositories);
            tabs.TabPages.Add(winPEBootPlus);

            var status = new StatusStrip();
            status.Items.Add(statusLabel);
            status.Items.Add(progressBar);

            Controls.Add(tabs);
            Controls.Add(status);
            Controls.Add(menu);
            MainMenuStrip = menu;
            ClientSize = new System.Drawing.Size(1180, 640);
            Text = "Universal Imaging Utility Plug-in Manager " + Controller.Version;

            Controller.ProgressChanged += Controller_ProgressChanged;
            FormClosed += (sender, e) => Controller.ProgressChanged -= Controller_ProgressChanged;
        }

        private void Controller_ProgressChanged(long current, long total, bool indeterminate, string message)
        {
            if (!IsHandleCreated || IsDisposed) return;
            BeginInvoke((MethodInvoker)(() =>
            {
                statusLabel.Text = message;
                progressBar.Style = indeterminate ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
                progressBar.Maximum = 100;
                progressBar.Value = total > 0 ? (int)(Math.Min(current, total) * 100 / total) : 0;
            }));
        }

        /// <summary>
        /// Registers the licence key typed in; an invalid key shows why LicenseKey refuses it.
        /// </summary>
        private void Licensing_Click(object sender, EventArgs e)
        {
            using (var dialog = new Form { Text = "Licensing", FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, ClientSize = new System.Drawing.Size(440, 90), MaximizeBox = false, MinimizeBox = false })
            {
                var key = new TextBox { Name = "textBoxLicenseKey", Left = 10, Top = 25, Width = 420, Text = Controller.BbRegistry.LicenseKey };
                var ok = new Button { Name = "buttonOK", Text = "OK", Left = 274, Top = 55, DialogResult = DialogResult.OK };
                var cancel = new Button { Text = "Cancel", Left = 355, Top = 55, DialogResult = DialogResult.Cancel };
                dialog.Controls.Add(new Label { Text = "License Key:", Left = 10, Top = 6, AutoSize = true });
                dialog.Controls.Add(key);
                dialog.Controls.Add(ok);
                dialog.Controls.Add(cancel);
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    Controller.LicenseKey = new CyviNo.LicenseKey(key.Text.Trim());
                    MessageBox.Show(this, $"The License Key is registered to {Controller.LicenseKey.RegisteredCompanyName}.", "Licensing", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, "Licensing", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }
    }
}
