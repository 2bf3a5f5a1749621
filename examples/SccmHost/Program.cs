using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.ConfigurationManagement.AdminConsole;

namespace SccmHost
{
    /// <summary>
    /// Does the task sequence editor's part for the plug-in: creates the SCCM step page with the
    /// step's properties, shows it, runs InitializePageControl and, on OK, prints the properties
    /// and whether the page is complete.
    /// Usage: SccmHost [licence key] [OLD]
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var data = new SmsPageData();
            data.Properties["CALVENIX_LicenseKey"] = args.Length > 0 ? args[0] : string.Empty;
            data.Properties["CALVENIX_SignedDriversOnly"] = "true";
            data.Properties["SuccessCodes"] = "0 3010";

            SmsOsdEditorPageControl page = args.Length > 1 && args[1] == "OLD"
                ? new UIUSMS.SCCM.TaskSequenceActionControl_DeploymentConfiguration_OLD(data)
                : (SmsOsdEditorPageControl)new UIUSMS.SCCM.TaskSequenceActionControl_DeploymentConfiguration(data);

            using (var window = new Form { Text = "Task Sequence Editor - " + page.GetType().Name })
            {
                var ok = new Button { Text = "OK", Dock = DockStyle.Bottom };
                ok.Click += (sender, e) =>
                {
                    Console.WriteLine(page.IsComplete ? "Complete:" : "Incomplete: " + string.Join(" ", page.ControlsInspector.IncompleteMessages()));
                    foreach (var property in data.Properties.OrderBy(p => p.Key))
                        Console.WriteLine($"  {property.Key} = {property.Value}");
                };
                page.Dock = DockStyle.Fill;
                window.ClientSize = new System.Drawing.Size(page.Width, page.Height + 30);
                window.Controls.Add(page);
                window.Controls.Add(ok);
                window.Shown += (sender, e) => page.InitializePageControl();
                Application.Run(window);
            }
        }
    }
}
